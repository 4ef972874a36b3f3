/*
 * Code-behind for a WPF user control that shows and drives one TCP3500_1024G power supply through
 * the Device_TCP3500_1024G object held in device. The parametrised constructor stores that device
 * and hides the EEPROM editing controls unless a master license is present. The Loaded handler
 * first calls Initialize to point the tab control, list views and chart series at device-owned
 * data. It then builds arrays of small structs whose bindings have no Source and so resolve
 * against that DataContext. Button and selection handlers parse text box input, forward it to
 * device methods and show a MessageBox when parsing or the call throws. Public methods let callers
 * move chart axes, append upload log text, set progress, switch tabs and pump the dispatcher.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Windows.Controls.DataVisualization.Charting;
using System.Threading;

using GardeRex_Utility.Properties;
using System.Security.Cryptography;

namespace GardeRex_Utility.TCP3500_1024G
{
    /// <summary>
    /// Interaction logic for ucDevice.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1024G : UserControl
    {
        /// <summary>
        /// Device model behind every handler. Only the parametrised constructor sets it; the
        /// parameterless one leaves it null.
        /// </summary>
        public Device_TCP3500_1024G device = null;
        /// <summary>
        /// Calibration sub-view, created with this control as its argument in the Loaded handler.
        /// The null check there stops a repeated Loaded from adding a second copy to the grid.
        /// </summary>
        public ucCalibration_TCP3500_1024G calib;
        /// <summary>
        /// Ties one indicator rectangle and its label to one bit of a readback property. The OneWay
        /// binding set on the rectangle does the live updating, and the struct instances are kept
        /// in the arrays below.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// Sets the label text and builds a Binding from the property path and the bit index.
            /// The index goes to the converter as text, so bit 25 arrives as "25". _bLogicInverted
            /// only chooses between StatusToColor and StatusToColorInverted; the colour a bit
            /// produces is decided inside those converters.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;

                lBit.Content = _sLabel;

                bind = new Binding();
                    if (!_bLogicInverted)
                        bind.Converter = new StatusToColor();
                    else
                        bind.Converter = new StatusToColorInverted();

                // No Source is given, so the path resolves against the DataContext the rectangle
                // inherits. The Loaded handler builds these structs only after Initialize has set
                // tcDeviceControlTabs.DataContext to device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Once SetBinding has attached it to the rectangle, the binding keeps refreshing
                // Fill independently of this struct value.
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        /// <summary>
        /// Debug-tab indicators, one per bit 0–63 of uiaDebugStatusWords.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Monitor-tab indicators for bits 0–7 of uiStatusWord.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor-tab error indicators, drawn from two properties: bits 2–12 of uiErrorIndicator1
        /// and bits 0–2 of uiErrorIndicator2.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor-tab warning indicators for bits 7, 8, 11 and 12 of uiWarningIndicator only.
        /// </summary>
        private StatusBit[] saWarningBits;

        /// <summary>
        /// One readback text box, bound OneWay by path to a value property of the inherited
        /// DataContext. It also keeps two strings used by the charts: sLabel becomes the Y-axis
        /// title and sValueName the entry shown in the chart selection combo boxes.
        /// </summary>
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new Binding();
                    bind.Path = new PropertyPath(_sBindingSource);
                    bind.Mode = BindingMode.OneWay;
                    bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// Thirteen monitored values. Element k names the same value as
        /// device.saMonitorReadBackValues[k], and it is item k+1 in each chart selection combo box.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// One calibration constant: the editable value box, a box that displays the default, the
        /// label, and the default number. The constructor writes the default's text once, and Write
        /// Default sends uiDefaultValue rather than reading that box back.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        /// <summary>
        /// Sixteen calibration constants. The array index is the constant index that
        /// WriteCalibrationConst and WriteCalibrationConstDefault receive, so the order here must
        /// stay aligned with the per-constant write handlers below.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// Single Calibration-tab indicator for bit 62 of uiaDebugStatusWords, the bit the Debug
        /// tab labels Calibr Mode Enabled.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Span of each chart's X axis, computed as 60 times the selected minutes entry, so "10"
        /// gives 600. The value stays 0 until the matching range handler runs. It is used as the
        /// axis Maximum and as the length passed to SetSeriesLength.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;

        /// <summary>
        /// Range choices shown as "&lt;n&gt; min". Combo box item index equals the index into this
        /// array. Each entry must parse with Convert.ToUInt16, and 60 times the value must fit a
        /// UInt16; the largest entry gives 60 × 60 = 3600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// Builds the visual tree only; no device is attached.
        /// </summary>
        public ucDevice_TCP3500_1024G()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the device and shows its current bus address taken from device.bDevAddr. It also
        /// selects the first tab before any data has arrived.
        /// </summary>
        public ucDevice_TCP3500_1024G(Device_TCP3500_1024G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license the EEPROM write, import and export buttons and both
            // write-target radio buttons are hidden. Hidden keeps their layout space, unlike
            // Collapsed.
            if (!License.isMasterLicense)
            {
                this.btnTabEepromWrite.Visibility = Visibility.Hidden;
                this.btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                this.btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                this.rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                this.rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Attaches the view to the device's data. It sets the DataContexts and ItemsSources, hides
        /// the tabs, then selects every tab index once. It has to run before the status and
        /// readback structs are created, because their bindings rely on the DataContext set on the
        /// first line.
        /// </summary>
        public void Initialize()
        {
            //for tab-DataContext
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            //hide all tabs until packet received
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;
            // The EEPROM list gets its own DataContext, so its bindings resolve against
            // device.EepromData instead of DevReadBackData.
            lvTabEepromEepromData.DataContext = device.EepromData;

            // With this ItemsSource set, btnTabInfoAddrSet_Click takes its refresh branch rather
            // than adding items by hand.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            //Force pages to update
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            // Visits indexes 0–5 in turn and ends on 0, so the first tab is the one left selected.
            tcDeviceControlTabs.SelectedIndex = 0;
        }


        /// <summary>
        /// Runs on every Loaded event, and WPF raises one each time the control enters a visual
        /// tree. The Items.Count checks and the calib null check keep combo boxes and the
        /// calibration view from being filled twice, while the indicator arrays and their bindings
        /// are rebuilt each time. The order of steps matters: Initialize sets the DataContext, then
        /// the structs bind to it, then the range combo boxes are filled before the chart selection
        /// ones.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // The device picture comes from the project resources via the shared template helper.
            BitmapImage my_image = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1024g);
            imgTabInfoDeviceImage.Source = my_image;

            // Both read-interval combo boxes list the same entries and start on the first one.
            // Their selection handlers then keep the two selections in step.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            // Sixty-four entries. N is both the control name suffix and the last argument, binding
            // rectangle N to bit N of uiaDebugStatusWords. Bits 0–24 and 48–61 use the inverted
            // converter; bits 25–47, 62 and 63 use the plain one. Rectangles 32–47 also have click
            // handlers further down.
            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords", 0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords", 1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords", 2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords", 3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords", 4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords", 5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords", 6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords", 7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords", 8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords", 9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords", 10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords", 11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "Inhibit By SC", true, "uiaDebugStatusWords", 15),

                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By Mode ", true, "uiaDebugStatusWords", 23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),

                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH Enabled", false, "uiaDebugStatusWords", 32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_Enabled", false, "uiaDebugStatusWords", 33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "OTP Fail", false, "uiaDebugStatusWords", 35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP Reset ", false, "uiaDebugStatusWords", 36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC-DC OCP", false, "uiaDebugStatusWords", 37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "VOUT Ref Set EEPROM N/A", false, "uiaDebugStatusWords", 43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "VOUT Ref Set EEPROM FAIL", false, "uiaDebugStatusWords", 44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),

                new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48, "CRC Calib.Const.EEPROM Fail", true, "uiaDebugStatusWords", 48),
                new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49, "PFC Error", true, "uiaDebugStatusWords", 49),
                new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50, "Inrush Fail", true, "uiaDebugStatusWords", 50),
                new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51, "VIN Asymmetric Line Fail", true, "uiaDebugStatusWords", 51),
                new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52, "Primary OK", true, "uiaDebugStatusWords", 52),
                new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53, "VIN Asymmetric Line Warn.", true, "uiaDebugStatusWords", 53),
                new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54, "2Phase Operation", true, "uiaDebugStatusWords", 54),
                new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55, "VOUT UV Detection Enabl.", true, "uiaDebugStatusWords", 55),
                new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56, "SW OV Detection Enabl.", true, "uiaDebugStatusWords", 56),
                new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57, "INPUT Volt. Sag Detected", true, "uiaDebugStatusWords", 57),
                new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58, "OUTP. Voltage in Range", true, "uiaDebugStatusWords", 58),
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Fail", true, "uiaDebugStatusWords", 60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom Write Enabled", true, "uiaDebugStatusWords", 61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
                new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Reserved", false, "uiaDebugStatusWords", 63),
            };
            // Bit 4 (Present) is the only monitor status bit with the plain converter; the other
            // seven use the inverted one.
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),

            };

            // The first error word starts at bit 2; its bits 0 and 1 get no indicator here. The
            // last three entries read the second error word.
            saErrorBits = new StatusBit[]
            {   new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11, "Inrush Fail", true, "uiErrorIndicator1", 11),
                new StatusBit(recTabMonitorErrorBit12, lTabMonitorErrorBit12, "Vin Asym Fail", true, "uiErrorIndicator1", 12),
                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2),

            };
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "EWW ", true, "uiWarningIndicator", 11),
                new StatusBit(recTabMonitorWarningBit12, lTabMonitorWarningBit12, "Vin Asym Warning ", true, "uiWarningIndicator", 12),

            };


            // Defaults shown beside each box and sent by Write Default: 32768 for every gain, 0
            // for every offset, and 600, 2500 and 50000 for the three PWM entries. The position in
            // this array is the constant index sent to the device.
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, (UInt16)32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, (UInt16)32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, (UInt16)32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, (UInt16)600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),

                new CalibrationVal(tbTabCalibrationCalibValDefault4, (UInt16)32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, (UInt16)0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, (UInt16)32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, (UInt16)0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, (UInt16)32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, (UInt16)0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, (UInt16)32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, (UInt16)0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, (UInt16)2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, (UInt16)50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, (UInt16)32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, (UInt16)0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2"),
            };
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
            };

            // Each box binds to a uiXxx property of DevReadBackData. sValueName is copied from the
            // device's own table at the same index, so entry k here and
            // device.saMonitorReadBackValues[k] must describe the same value; that index is what
            // SetChartSeriesSource receives.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName)
            };


            //Chart Axis X Range initialization
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Filled only when empty, so a repeated Loaded does not append a second set. Items
                // are added in array order, which keeps item index equal to the
                // sAxisXRangeInMinutes index.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; ++i)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10 min". The range selection handler turns that into
                // uiChart1AxisXRange = 600 before the chart selection box below is set up.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; ++i)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; ++i)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            //Chart monitored values initialization
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // Item 0 is "Off", so item k+1 stands for readback value k; the selection handlers
                // subtract 1.
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (byte i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starting on "Off" means the chart begins with no source, and the handler passes
                // -1 with the enable flag false.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (byte i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (byte i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // The device builds the whole Info text as one string.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            //Calibration switching
            if (calib == null)
            {
            // Created once and placed in column 1, row 1 of gTabCalibration; later Loaded events
            // reuse the instance in calib.
            calib = new ucCalibration_TCP3500_1024G(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {

        }
        //here update GUI in real time
        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;

        }
        /// <summary>
        /// Only Yes calls ResetAddress. The address text box is left unchanged here.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                device.ResetAddress();
        }
        /// <summary>
        /// Parses the new address as UInt16; non-digits, empty text or values above 65535 go to the
        /// catch, as does any exception from SetAddress. After a successful send, the text is
        /// copied into the current-address box, which raises that box's TextChanged. The upload
        /// list is refreshed when it has an ItemsSource, or rebuilt by hand with this single
        /// address when it has none.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));

                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                if (lbTabUploadAddresses.ItemsSource == null)
                {
                    lbTabUploadAddresses.Items.Clear();
                    lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
                }
                else
                {
                    lbTabUploadAddresses.Items.Refresh();
                }
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Runs whenever the address text changes, including when code sets it. Convert.ToByte
        /// rejects empty text, non-digits and values above 255. Such input is swallowed and
        /// SetAddressForGUI is simply not called.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }

        /// <summary>
        /// A save dialog, so a file that does not exist yet can be chosen. File.Create makes the
        /// file or empties an existing one, and Close releases the handle at once. The path is
        /// stored only if the file exists afterwards. "Opening file..." is appended to the upload
        /// log before the result is checked, even when the dialog is cancelled.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();

            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            Nullable<bool> result = openFileDialog.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true) // Test result.
            {
                try
                {
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                tbTabInfoLogFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Toggle driven by the button caption: "Enable Log" means logging is currently off.
        /// Enabling requires the path in tbTabInfoLogFile to exist, which Browse ensures by
        /// creating it, and always passes "CSV" as the format. While logging is on, the path box
        /// and Browse are disabled. Disabling passes the same path with false.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (((string)btnTabInfoEnableLog.Content) == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    this.device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    lTabInfoLogEnabled.Content = "Logging enabled...";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                this.device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the broadcast flag the Upload tab uses and enables the serial layer before
        /// toggling reading. The Debug Read button calls ReadBackEnable without these two steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1024G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// A numeric entry sets the monitor interval, copies the selection to the Debug box and
        /// re-sends all three series lengths with the current chart ranges. A non-numeric entry
        /// makes Convert.ToUInt16 throw. In the catch only the first and last entries of
        /// device.sReadIntervals are recognised: both set the interval to 0, but only the last
        /// enables the custom interval box that ReadBackEnable reads.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;

                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }
            // Each interval handler sets the other box's SelectedItem. The exchange ends after one
            // round, because selecting the item that is already selected raises no further
            // SelectionChanged.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }


        /// <summary>
        /// The Monitor and Debug tabs share these private helpers, so the matching buttons on both
        /// tabs do the same thing.
        /// </summary>
        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }
        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Only Yes calls ClearErrors; the Debug tab's Clear Errors button asks the same question.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.ClearErrors();
        }

        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {

        }

        /// <summary>
        /// Each time the box is checked, the port list is rebuilt from COMport.GetPortNames and the
        /// first port is selected if any exist. device.bEnable2ndCOM and the connect button are
        /// enabled along with it.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value == true)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    cbTabMonitor2ndCOM.DataContext = null;
                }
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                }
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// Connect/disconnect toggle driven by COMport2.Connected. The second port takes the name
        /// typed or selected in the combo box and reuses the first port's baud rate. The caption
        /// switches to "Disconnect" only when connect() returns true.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (!COMport2.Connected)
            {
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                COMport2.BaudRate = COMport.BaudRate;

                if (COMport2.connect())
                {
                    btnTabMonitoConnect2ndCOM.Content = "Disconnect";
                }
            }
            else
            {
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        /// <summary>
        /// Unchecking disables the controls, clears bEnable2ndCOM and closes the second port if it
        /// is still connected, resetting the caption to "Connect".
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;

                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// Only Yes calls SaveControlConfiguration; the Debug tab offers the same prompt.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.SaveControlConfiguration();
        }

        /// <summary>
        /// Item k+1 selects readback value k; for example, item 8 picks element 7, Vout. The X axis
        /// restarts at 0 with the current range as Maximum. Y starts with a Maximum of 10, which
        /// UpdateChart1Axis raises as larger values arrive. "Off" passes -1 as a short with the
        /// enable flag false and clears the Y title.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = (UInt16)uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10; //for min value

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Same steps as the chart 1 handler, using series number 2 and chart 2's axes and range.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (byte)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = (UInt16)uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10; //for min value

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Same steps as the chart 1 handler, using series number 3 and chart 3's axes and range.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (byte)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = (UInt16)uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10; //for min value

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Converts the chosen minutes into the span, so "30" gives 60 × 30 = 1800. Maximum is
        /// placed that far above the current Minimum, so a window that has already scrolled keeps
        /// its start. SelectedIndex -1, meaning nothing selected, skips the update.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Chart 2 counterpart of the range handler above.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Chart 3 counterpart of the range handler above.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        /// <summary>
        /// Each Browse sets the broadcast flag and creates a new bootloader object before parsing,
        /// so any file opened earlier is replaced. OpenHexFile returns success plus a text report.
        /// On success the path is shown and the report logged; on failure a message box appears and
        /// the path box keeps its previous text.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sOutput;

            // Configure open file dialog box 
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Show open file dialog box 
            Nullable<bool> result = openFileDialog.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");
            // The flag set here decides which of the two bootloader objects below is created and
            // filled.
            device.bBroadCastEnabled = true;
            // Process open file dialog box results 
            if (result == true)
            {
                
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1024G();

                    tbTabUploadStatusLog.AppendText("" + Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // Open hex / cof file 
                    if (device.Bootloader.OpenHexFile(openFileDialog.FileName, out sOutput))
                    {
                        tbTabUploadBrowse.Text = openFileDialog.FileName;
                        //Log Text
                        tbTabUploadStatusLog.AppendText("" + Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sOutput);
                    }
                    else
                    {
                        //Log Text
                        tbTabUploadStatusLog.AppendText("" + Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("" + "Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1024G_Broadcast();

                    tbTabUploadStatusLog.AppendText("" + Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // Open hex / cof file 
                    if (device.BootloaderBroadcast.OpenHexFile(openFileDialog.FileName, out sOutput))
                    {
                        tbTabUploadBrowse.Text = openFileDialog.FileName;
                        //Log Text
                        tbTabUploadStatusLog.AppendText("" + Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sOutput);
                    }
                    else
                    {
                        //Log Text
                        tbTabUploadStatusLog.AppendText("" + Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("" + "Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }


        /// <summary>
        /// Requires a non-empty upload list and a Yes. Communication is then stopped on every
        /// device in DeviceManager.DevList, and the shared transmit buffer is cleared after each
        /// one. The UI thread then sleeps 100 ms. After that the bootloader receives the log box,
        /// progress bar and break button, and RunUpload starts.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < DeviceManager.DevList.Count; ++i)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        // ResetTxBuffer is static, so every iteration clears the same buffer.
                        SerialCom_TCP3500_1024G.ResetTxBuffer();
                    }

                    Thread.Sleep(100);      //needed 100 (or at least 10) ms after monitoring is stopped !!!
                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case it was turned off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    }
                    device.RunUpload();

                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            //Break bootloader upload, flow break in function FinalizeBlockUpload
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }

            // Cleared only when a single-device bootloader exists, so the flag never selects
            // one that was not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The checkbox only sets the flag; Browse, Upload and Break each set it to true again
        /// themselves.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Accepts addresses 0–127 only. Values 128–65535 are dropped without a message, while
        /// non-numeric text or values above 65535 reach the catch. The text is parsed twice: as
        /// UInt16 for the range check and as Byte for the call.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Builds a 16-entry array from the six checkboxes for bits 0–4 and bit 15; bits 5–14
        /// always stay false. With the all-devices box checked, the call needs confirmation and
        /// passes true. Otherwise an information box is shown and the same method runs with false.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            bool[] baControlWord = new bool[16];
            baControlWord[0] = cbTabUploadControlWord0.IsChecked.Value;
            baControlWord[1] = cbTabUploadControlWord1.IsChecked.Value;
            baControlWord[2] = cbTabUploadControlWord2.IsChecked.Value;
            baControlWord[3] = cbTabUploadControlWord3.IsChecked.Value;
            baControlWord[4] = cbTabUploadControlWord4.IsChecked.Value;
            baControlWord[15] = cbTabUploadControlWord15.IsChecked.Value;

            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baControlWord, true);
                }
            }
            else
            {

                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Hand);
                device.CreateControlWordForAllDevices(baControlWord, false);
            }
        }

        /// <summary>
        /// Parses the setpoint as UInt16 and sends it with the save-to-EEPROM flag. It then copies
        /// the text into the Debug and Monitor setpoint boxes and logs a line, where new_line 1
        /// adds a line break. A parse failure or any exception from the device call shows the error
        /// box and skips the copying.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltageGlobal(Convert.ToUInt16( tbTabUploadSetVoutVoltage.Text) , cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;

                //Log Text
                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                //Log Text
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application while ReadEeprom runs on the UI
        /// thread.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The radio button's state is passed as the write-target flag; the bool result only
        /// chooses which message box appears.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (device.WriteEeprom(this.rbTabEepromWriteToCustomerOnly.IsChecked.Value))
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the row container under the double click from the event's original source. Clicks
        /// that hit no row, or that come with no selection, return early. The chosen entry's
        /// address, decimal, hex and ASCII texts fill the edit dialog, which is placed at the mouse
        /// position measured relative to the main window.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemsControl container = sender as ItemsControl;
            DependencyObject clickedElement = e.OriginalSource as DependencyObject;
            if (container == null || clickedElement == null)
        {
                return;
            }

            DependencyObject item = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (item == null || item == DependencyProperty.UnsetValue)
            {
                return;
            }

            if ((container.ItemContainerGenerator.ItemFromContainer(item) != null) && lvTabEepromEepromData.SelectedIndex > -1)
            {
                // Kept in a local because the next line resets SelectedIndex to -1.
                short sSelectedIndex = (short)lvTabEepromEepromData.SelectedIndex;
                lvTabEepromEepromData.SelectedIndex = -1;
                winEepromDataChange msg =
                    new winEepromDataChange(device.EepromData.EepromContent[sSelectedIndex].sAddress,
                    device.EepromData.EepromContent[sSelectedIndex].sValDec,
                    device.EepromData.EepromContent[sSelectedIndex].sValHex,
                    device.EepromData.EepromContent[sSelectedIndex].sValAscii);
                msg.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                msg.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                // Only a true DialogResult writes. The dialog's decimal text is stored as one
                // byte; text that is not 0–255 shows a warning.
                if (msg.ShowDialog() == true)
                {
                    //user clicked YES
                    try
                    {
                        // The list row index serves as the EEPROM byte index, cast to byte.
                        device.UpdateEepromData(Convert.ToByte(msg.tbDec.Text), (byte)sSelectedIndex);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates or empties the chosen file, closes it and checks that it exists before
        /// ExportEepromTable writes to it. A false result shows the checklist of likely causes.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Save file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    File.Create(saveFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (File.Exists(saveFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (device.ExportEepromTable(saveFileDialog.FileName))
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Only an existing file and a Yes lead to ImportEepromTable, and its bool result chooses
        /// the message.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            if (openFileDialog.ShowDialog() == true)
            {
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDialog.FileName))
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is checked first; a bad box shows a message and nothing is written.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; ++i)
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Each constant is sent in its own call, in index order 0–15.
            for (int i = 0; i < saCalibrationVals.Length; ++i)
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends every stored default in array order; the default text boxes are not read here.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; ++i)
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
        }

        /// <summary>
        /// The caption follows EnableCalibrationMode's result: true shows "Disable Calibration
        /// Mode", false shows "Enable Calibration Mode".
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode())
                this.btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            else
                this.btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Per-constant write. The number in the handler name, the text box and the index passed
        /// all match, 0 here. Text that is not a valid UInt16 shows the error box and nothing is
        /// sent.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// The last of the sixteen per-constant handlers; index 15 matches the last entry of
        /// saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }
        /// <summary>
        /// Copies the setpoint to the Upload and Debug boxes only when SetOutputVoltage returns
        /// true. A false result and a parse error show the same message.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value))
                {
                    tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                    tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
                }
                else
                {
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes the device's interval field directly instead of calling SetMonitorReadInterval,
        /// then mirrors the selection to the Monitor box. A non-numeric entry sets the interval to
        /// 0 and turns endless reading off.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.ClearErrors();
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Only rectangles 32–47 have click handlers. Each one passes its own bit number to
        /// ChangeStatusWordBit.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(47);
        }

        /// <summary>
        /// Ignores SetOutputVoltage's result and always copies the text to the other tabs. The
        /// save-to-EEPROM flag is read from the Monitor tab's checkbox.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
                tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.SaveControlConfiguration();
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Start/stop toggle shared by both Read buttons, driven by their captions "Read" and
        /// "Stop", which this method always changes together. To start, it takes the interval from
        /// the custom box when that box is enabled (value × 1000, so 5 gives 5000), otherwise from
        /// the Monitor combo box text. ReadDeviceData is called whether parsing succeeded or not,
        /// and a false result resets both captions and re-enables the log button.
        /// </summary>
        public void ReadBackEnable()
        {
            //read endless enable
            bool bOkToRead = false;
            if ((((string)btnTabMonitorRead.Content == "Read") ) ||              //also for Debug button click
                (((string)btnTabDebugRead.Content == "Read") ))
            {
                // The custom box is enabled only by selecting the last entry in the Monitor
                // interval list.
                if (tbTabMonitorCustomReadInterval.IsEnabled == true)
                {
                    try
                    {
                        device.SetMonitorReadInterval((UInt32)(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000));
                        bOkToRead = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        bOkToRead = false;
                    }
                }
                else
                {
                    try
                    {
                        device.SetMonitorReadInterval((UInt16)Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bOkToRead = true;
                    }
                    catch
                    {
                        bOkToRead = false;
                    }
                }

                // Success switches both captions to "Stop", copies the interval text to the Debug
                // box, re-sends the chart series lengths and locks the log button while reading
                // runs.
                if (bOkToRead == true)
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    //Return to default values
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                //ReEnable thread-Task
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((((string)btnTabMonitorRead.Content == "Stop")) ||
                (((string)btnTabDebugRead.Content == "Stop")))
            {
                // Stopping only cancels the read; the interval and bReadEndless keep their values.
                device.ReadDeviceDataStop();   //Cancel Task
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            device.SetStandBy();
        }

        private void Inhibit()
        {
            device.SetInhibit();
        }

        /// <summary>
        /// Only Yes sends the change. The prompt tells the user the new mode also needs Save Config
        /// and a restart.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.Set2Phase();
        }

        private void SetOVP()
        {
            device.SetOVP();
        }
        /// <summary>
        /// Sets the tab now, and again from a dispatcher callback at Render priority. That callback
        /// runs after the current call returns, so it overrides any selection change made in
        /// between.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            this.tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke( new Action(() =>
            {
                this.tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// With nothing selected SelectedIndex is -1, which the byte cast turns into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)this.tcDeviceControlTabs.SelectedIndex;
        }
        /// <summary>
        /// Invokes an empty delegate synchronously at Background priority. Invoke returns only
        /// after the dispatcher has run all queued work of higher priority, such as input, layout
        /// and rendering, so the UI repaints during long work on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                  new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Scrolls the X axis once the count passes the current Maximum: Maximum becomes the count
        /// and Minimum sits one range below it. With a 10 min range (600) and a count of 601, the
        /// axis shows 1 to 601. The Y axis only grows, to 1.2 × the new peak, so 50 gives 60,
        /// starting from the 10 set on selection. The range is recomputed from the combo box, so an
        /// item must be selected.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = (UInt16)uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Same sliding window and Y growth as UpdateChart1Axis, for chart 2's axes and range box.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = (UInt16)uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding window and Y growth as UpdateChart1Axis, for chart 3's axes and range box.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = (UInt16)uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }


        /// <summary>
        /// Clears the Maximum of the first series' dependent (Y) axis, which the charting toolkit
        /// treats as an automatic upper bound.
        /// </summary>
        public void Chart1Init()
        {
           ((NumericAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        public void Chart2Init()
        {
            ((NumericAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        public void Chart3Init()
        {
            ((NumericAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Appends text to the upload log. Only new_line == 1 adds a line break; any other value
        /// continues the same line. ScrollToEnd keeps the newest text visible.
        /// </summary>
        public void UpdateStatusLog(String text, byte new_line)
        {
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();  //automatically scroll down if line missed
        }

        /// <summary>
        /// Writes straight into the upload progress bar; the value's meaning depends on the bar's
        /// Minimum and Maximum.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }
    }
}
