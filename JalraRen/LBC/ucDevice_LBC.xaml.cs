/*
 * Presents one LBC power-supply device as a WPF control with Info, Monitor, Debug, EEPROM,
 * Calibration and Upload tabs, and forwards user actions to the Device_LBC object held in the
 * device field. The four-argument constructor stores that device and hides the EEPROM write,
 * import and export controls without a master license. On Loaded, Initialize points the tab
 * control's DataContext at device.DevReadBackData and hooks the three charts to the device's
 * series. After that, the StatusBit, ReadBackValue and CalibrationVal helpers bind indicator
 * rectangles and value boxes to named read-back properties. The public Update and Init methods let
 * other code move the chart axes, write to the upload log and set the progress bar. The
 * device.bBroadCastEnabled flag is shared state: Browse, Upload and Break choose between the
 * single-unit and the broadcast bootloader objects by reading it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using JalraRen.LBC;
using Microsoft.Win32;

namespace JalraRen.LBC
{
    public partial class ucDevice_LBC : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Choices for the chart X-axis span, in minutes. A range combo's SelectedIndex indexes
        /// straight into this array, and the handlers multiply the entry by 60, so "10" gives a
        /// span of 600. Every entry must parse as a UInt16.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// The device model behind every tab. Only the four-argument constructor sets it, and
        /// Initialize, the Loaded handler and nearly every event handler dereference it.
        /// </summary>
        public Device_LBC device;
        /// <summary>
        /// Calibration sub-view. It is created on the first Loaded only: once it is non-null, later
        /// Loaded events return before adding another copy.
        /// </summary>
        public ucCalibration_LBC calib;
        /// <summary>
        /// X-axis span of chart 1, which is 60 times the selected minutes, for example 600 for
        /// "10". The range handler sets it, and it is passed to SetSeriesLength and used as the
        /// axis maximum when a value is picked.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Same as uiChart1AxisXRange, for chart 2.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Same as uiChart1AxisXRange, for chart 3.
        /// </summary>
        public ushort uiChart3AxisXRange;

        // Debug
        struct StatusBit
        {
            /// <summary>
            /// Links one indicator rectangle, its caption label and the binding that colours the
            /// rectangle from one bit of a read-back property.
            /// </summary>
            public System.Windows.Shapes.Rectangle recBit;
            public Label lBit;
            public Binding bind;
            
            /// <summary>
            /// Sets the label text, then binds the rectangle's Fill to the property named in
            /// _sBindingSource. The converter receives _bBitIdx as its parameter and turns the
            /// property value into a brush for that bit.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                // Bit indicator
                recBit = _recBit;

                // Bit indicator assigned label
                lBit = _lBit;
                // The caption is written once here. A rebuild in a later Loaded writes the same
                // text again.
                lBit.Content = _sLabel;

                // A fresh Binding for each indicator, so each indicator carries its own converter
                // parameter.
                bind = new Binding();
                //Check if input is valid logic or it is inverted
                if (_bLogicInverted == false)
                {
                    // With normal logic, StatusToColor maps the bit to a colour.
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    // With inverted logic, StatusToColorInverted maps the bit instead. Which
                    // colour each state gets depends on the converter classes.
                    bind.Converter = new StatusToColorInverted();
                }
                // The path has no Source, so it resolves against the rectangle's DataContext.
                // Initialize sets that DataContext on the tab control to device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index travels as text: bit 25 arrives in the converter as "25".
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay: the device value drives the colour, and nothing flows back from the
                // rectangle.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Installs the binding on the rectangle itself. Because of this, the indicator
                // keeps updating after the StatusBit value goes out of scope.
                _recBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, bind);
            }
        }

        /// <summary>
        /// Indicators for bits 0 to 63 of uiaDebugStatusWords, built in the Loaded handler. Array
        /// position equals bit index.
        /// </summary>
        private StatusBit[] saDebugStatusBits;

        /// <summary>
        /// Monitor tab indicators for bits 0 to 7 of uiStatusWord.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor tab error indicators across two error words.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor tab warning indicators for four bits of uiWarningIndicator.
        /// </summary>
        private StatusBit[] saWarningBits;

        /// <summary>
        /// Binds one read-back text box to a property and keeps the unit-bearing caption and the
        /// device's value name for later use by the charts.
        /// </summary>
        struct ReadBackValue
        {
            /// <summary>
            /// sLabel becomes a chart's Y-axis title. sValueName is listed in the chart selection
            /// combos.
            /// </summary>
            public TextBox tbVal; public Label lVal; public string sValueName; public System.Windows.Data.Binding bind; public string sLabel;
            /// <summary>
            /// Writes the caption into the label, then binds the box's Text one way to the named
            /// property of the inherited DataContext.
            /// </summary>
            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                // The label shows the same text that sLabel keeps for the axis title.
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                // Comes from device.saMonitorReadBackValues, so the chart combo text matches the
                // device's own name for the value.
                sValueName = _sValueName;
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding lives on the text box, so the box keeps updating whether or not the
                // struct is kept.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// Order is a contract: entry i is chart combo item i+1, the source index i passed to
        /// SetChartSeriesSource, and device.saMonitorReadBackValues[i].
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// One calibration constant: a box for the editable value, a read-only display of the
        /// default, and the caption.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue; public System.Windows.Controls.TextBox tbDefaultValue; public System.Windows.Controls.Label lValue; public ushort uiDefaultValue;
            /// <summary>
            /// Stores the default and shows it at once in the default box. Nothing here reads the
            /// value box.
            /// </summary>
            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue, System.Windows.Controls.Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // For example, a default of 32768 shows as "32768".
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        /// <summary>
        /// Array position is the constant index sent to the device. For example, entry 3 is "Pwm
        /// Iprim", written through WriteCalibrationConst(3, ...).
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// A single indicator that repeats debug bit 62, "Calibr Mode Enabled", on the Calibration
        /// tab.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;
        
        /// <summary>
        /// Builds only the XAML tree. device stays null, so Initialize and the Loaded handler need
        /// the four-argument constructor instead.
        /// </summary>
        public ucDevice_LBC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device, shows its current bus address and selects the first tab. The address
        /// shown comes from device.bDevAddr.
        /// </summary>
        public ucDevice_LBC(Device_LBC devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license, EEPROM write, import, export and the write-target radio
            // buttons are hidden. Hidden still reserves their layout space, unlike Collapsed.
            if (License.isMasterLicense == false)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Wires data sources for the tabs, the EEPROM list, the upload address list and the three
        /// chart series. It then selects every tab once. The Loaded handler calls it first, so the
        /// bindings it creates find their DataContext already set.
        /// </summary>
        public void Initialize()
        {
            // Every path-only binding created in the Loaded handler resolves against this object.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Hide tabs until device info
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // Clearing the background lets the parent's background show through the tab control.
            tcDeviceControlTabs.Background = null;

            // The EEPROM list's own bindings resolve against device.EepromData.
            lvTabEepromEepromData.DataContext = device.EepromData;
            // ItemsSource ties the upload address list to the device's connected-devices
            // collection.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;
            // Index 0 is selected before the cycle so the sequence below always starts from the
            // first tab.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Fix for issue of not showing some controls after connecting device.
            // Select every tab once, then return to the first tab.
            tcDeviceControlTabs.SelectedIndex = 1;
            // Indices 0 to 5 cover six tabs. A tab added to the XAML needs its own step here to
            // get the same treatment.
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            // Ends on tab 0, leaving the first tab visible after initialisation.
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs Initialize, sets the device image and read-interval lists, then rebuilds every
        /// indicator and read-back binding array. The debug array maps bits 0 to 63 of
        /// uiaDebugStatusWords, with inverted logic on most bits except 25 to 47, 62 and 63. Loaded
        /// can fire more than once, so the combo fills and the calibration view are guarded, while
        /// the binding arrays are rebuilt each time.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // Converts the embedded default device picture into a BitmapImage for the Info tab.
            System.Windows.Media.Imaging.BitmapImage bmpEthernetImagePath = Device_Template.ReturnImage(Properties.Resources.Device_default);
            imgTabInfoDeviceImage.Source = bmpEthernetImagePath;

            imgTabInfoDeviceImage.Source = bmpEthernetImagePath;

            // The Monitor and Debug interval combos share the same list, so one item object can be
            // selected in both when the handlers mirror selections.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;

            // Selecting index 0 fires cbTabMonitorReadInterval_SelectionChanged with the first
            // interval entry.
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
      
            cbTabDebugReadInterval.SelectedIndex = 0;
            
            // [0]=Bit indicator, [1]=Label, [2]=Label text, [3]=Logic inverted, [4]=Binding path value, [5]=Bit index
            saDebugStatusBits = new StatusBit[]
            {
                // From Datasheet [Bit 0 – 15]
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
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By Mode ",true, "uiaDebugStatusWords", 23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",false, "uiaDebugStatusWords", 25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",false, "uiaDebugStatusWords", 26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",false, "uiaDebugStatusWords", 27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",false, "uiaDebugStatusWords", 28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",false, "uiaDebugStatusWords", 29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",false, "uiaDebugStatusWords", 30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",false, "uiaDebugStatusWords", 31),

                // From Datasheet [Bit 32 – 47]
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH Enabled",false, "uiaDebugStatusWords", 32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_Enabled", false,"uiaDebugStatusWords", 33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",false, "uiaDebugStatusWords", 34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "OTP Fail",false, "uiaDebugStatusWords", 35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP Reset ",false, "uiaDebugStatusWords", 36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC-DC OCP", false,"uiaDebugStatusWords", 37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",false, "uiaDebugStatusWords", 38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",false, "uiaDebugStatusWords", 39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",false, "uiaDebugStatusWords", 40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",false, "uiaDebugStatusWords", 41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",false, "uiaDebugStatusWords", 42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "VOUT Ref Set EEPROM N/A",false, "uiaDebugStatusWords", 43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "VOUT Ref Set EEPROM FAIL",false, "uiaDebugStatusWords", 44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",false, "uiaDebugStatusWords", 45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",false, "uiaDebugStatusWords", 46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN",false, "uiaDebugStatusWords", 47),

                // From Datasheet [Bit 48 – 62]
                new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48, "CRC Calib.Const.EEPROM Fail",true, "uiaDebugStatusWords", 48),
                new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49, "PFC Error",true, "uiaDebugStatusWords", 49),
                new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50, "Inrush Fail",true, "uiaDebugStatusWords", 50),
                new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51, "VIN Asymmetric Line Fail",true, "uiaDebugStatusWords", 51),
                new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52, "Primary OK", true,"uiaDebugStatusWords", 52),
                new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53, "VIN Asymmetric Line Warn.",true, "uiaDebugStatusWords", 53),
                new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54, "2Phase Operation",true, "uiaDebugStatusWords", 54),
                new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55, "VOUT UV Detection Enabl.",true, "uiaDebugStatusWords", 55),
                new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56, "SW OV Detection Enabl.",true, "uiaDebugStatusWords", 56),
                new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57, "INPUT Volt. Sag Detected",true, "uiaDebugStatusWords", 57),
                new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58, "OUTP. Voltage in Range", true, "uiaDebugStatusWords", 58),
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",true,"uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Fail",true, "uiaDebugStatusWords", 60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom Write Enabled",true, "uiaDebugStatusWords", 61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),

                // From Datasheet [Bit 63]
                new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Reserved", false, "uiaDebugStatusWords", 63),
            };
            
            // [0]=Bit indicator, [1]=Label, [2]=Label text, [3]=Logic inverted, [4]=Binding path value, [5]=Bit index
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ",true, "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ",true, "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable",true, "uiStatusWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW",true, "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present",false, "uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW",true, "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy",true, "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase",true, "uiStatusWord", 7)
            };
            // Error word 1 uses bits 2 to 12, and error word 2 uses bits 0 to 2. Bits 0 and 1 of
            // uiErrorIndicator1 have no indicator.
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ",true, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ",true, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV",true, "uiErrorIndicator1", 4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV",true, "uiErrorIndicator1", 5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current",true, "uiErrorIndicator1", 6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp",true, "uiErrorIndicator1", 7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power",true, "uiErrorIndicator1", 8),        
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current",true, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error",true, "uiErrorIndicator1", 10),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11, "Inrush Fail",true, "uiErrorIndicator1", 11),
                new StatusBit(recTabMonitorErrorBit12, lTabMonitorErrorBit12, "Vin Asym Fail",true, "uiErrorIndicator1", 12),

                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail",true, "uiErrorIndicator2", 0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail",true, "uiErrorIndicator2", 1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail",true, "uiErrorIndicator2", 2)
            };
            // Only bits 7, 8, 11 and 12 of uiWarningIndicator get an indicator.
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ",true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ",true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "EWW ", true, "uiWarningIndicator",11),           
                new StatusBit(recTabMonitorWarningBit12, lTabMonitorWarningBit12, "Vin Asym Warning ", true,"uiWarningIndicator",12)
            };

            // [0]=Default calib.const., [1]=Calib.const label, [2]=Calib.const label name
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600,   tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0,     tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0,     tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0,     tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0,     tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500,  tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0,     tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2")
            };

            // Reads bit 62 of uiaDebugStatusWords with normal logic, like the debug array's entry
            // 62, so both indicators show the same state.
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
            };
            //[0]=Tb name, [1]=Label name, [2]=Label, [3]=Binding path value, [4]=Monitor Value Name
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1,"VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2,"VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3,"VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1,"FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2,"FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3,"FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb,"Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout,"Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout,"Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout,"Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint,"Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [V]", "uiVref", device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec,"Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName),
            };

            // One time init
            if(cbTabMonitorChart1AxisXRange.Items.Count == 0) // Fill Chart 1 axis X range selection
            {
                // Display text is the minutes plus " min", for example "30 min". The handlers read
                // the number back from sAxisXRangeInMinutes by index, not from this text.
                foreach (var item in sAxisXRangeInMinutes)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(item + " min");
                }

                // Index 1 is "10", so chart 1 starts with a span of 60 × 10 = 600.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            // Same one-time fill for chart 2's range combo.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0) // Fill Chart 2 axis X range selection
            {
                foreach (var item in sAxisXRangeInMinutes)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(item + " min");
                }

                // Chart 2 also starts at "10" minutes.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            // Same one-time fill for chart 3's range combo.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0) // Fill Chart 3 axis X range selection
            {
                foreach (var item in sAxisXRangeInMinutes)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(item + " min");
                }

                // Chart 3 also starts at "10" minutes.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }


            // "Off" takes index 0, which shifts every value by one. The selection handlers
            // subtract 1 to get the read-back index.
            if (cbTabMonitorChart1Selection.Items.Count == 0) // Fill Chart 1 selection
            {
                cbTabMonitorChart1Selection.Items.Add("Off");

                // Fill chart combobox selection with readbackvalues
                for (byte i = 0; i < saReadBackValues.Length; i++)
                {
                    // Adds the value names in saReadBackValues order, so combo item i+1 names
                    // read-back value i.
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                // Starting on "Off" makes the handler pass source index -1, so no series is fed at
                // startup.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            // Same one-time fill for chart 2, with "Off" at index 0.
            if (cbTabMonitorChart2Selection.Items.Count == 0) // Fill Chart 2 selection
            {
                cbTabMonitorChart2Selection.Items.Add("Off");

                // Fill chart combobox selection with readbackvalues
                for (byte i = 0; i < saReadBackValues.Length; i++)
                {
                    // Same ordering as chart 1: item i+1 is read-back value i.
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                // Chart 2 starts on "Off".
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            // Same one-time fill for chart 3, with "Off" at index 0.
            if (cbTabMonitorChart3Selection.Items.Count == 0) // Fill Chart 3 selection
            {
                cbTabMonitorChart3Selection.Items.Add("Off");

                // Fill chart combobox selection with readbackvalues
                for (byte i = 0; i < saReadBackValues.Length; i++)
                {
                    // Same ordering as chart 1: item i+1 is read-back value i.
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                // Chart 3 starts on "Off".
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // Fills the Info tab text from the device. This runs on every Loaded, so the text is
            // refreshed each time.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // Add calibration screen, only on the first Loaded
            if (calib != null) return;
            // The view receives this control, then goes into cell (row 1, column 1) of the
            // calibration grid.
            calib = new ucCalibration_LBC(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }
       
        void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Asks for confirmation, then has the device reset its address. The dialog caption is
        /// "Upload".
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Parses the new address as UInt16; text that is not a number, or is above 65535, ends in
        /// the warning. On success, the address box and the upload address list show the new value.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // Changing this text raises tbtabInfoAddr_TextChanged, which passes the value to
                // SetAddressForGUI as a byte.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                lbTabUploadAddresses.Items.Clear();
                lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Keeps the device's GUI-side address in step with the address box. Text outside 0 to 255,
        /// or not a number, makes Convert.ToByte throw, and the empty catch leaves the previous
        /// address in place.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets the user choose a log file path. "Opening file..." goes to the upload status log
        /// even when the dialog is cancelled.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            bool? result = dlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                try
                {
                    // File.Create makes a new file or empties an existing one. Close releases the
                    // handle so the logger can open the file later.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Second check: if the file is still missing after a create without an exception,
                // the path is not accepted.
                if (!System.IO.File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                tbTabInfoLogFile.Text = dlg.FileName;
            }
        }
        /// <summary>
        /// The button's Content text is the only logging state. "Enable Log" starts logging and
        /// anything else stops it, so changing the captions changes the toggle.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging needs an existing file, which Browse creates.
                if (System.IO.File.Exists(tbTabInfoLogFile.Text) == false)
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");

                btnTabInfoEnableLog.Content = "Disable Log";
                // The path box and Browse stay disabled while logging, so the file cannot change
                // under an active log.
                tbTabInfoLogFile.IsEnabled = false;
                btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                lTabInfoLogEnabled.Content = "Logging enabled...";
                btnTabInfoLogFileBrowse.IsEnabled = false;
            }
            else
            {
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");

                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";

                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }
        /// <summary>
        /// Turns off broadcast mode, turns on serial communication, then starts or stops reading.
        /// The Upload and Break buttons set the broadcast flag back on.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
           device.bBroadCastEnabled = false;
           SerialCom_LBC.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Numeric entries set the monitor interval and resize the chart series. The first entry
        /// and "Custom" fail the UInt16 conversion and go to the catch. The selection is copied to
        /// the Debug combo, whose handler copies it back. Setting SelectedItem to the item already
        /// selected raises no change, so the two handlers do not loop.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 of a null selection returns 0 rather than throwing, so a
                // cleared combo sets the interval to 0.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));

                // Mirror selection to debug tab
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // Series lengths are reapplied with the current spans after an interval change.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // The custom box is used only when "Custom" is selected.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // Custom read interval input
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0]) // First combobox item
                {
                    // The first entry sets interval 0 and keeps the custom box disabled.
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1]) // Last combobox item "Custom"
                {
                    device.SetMonitorReadInterval(0);
                    // "Custom" sets interval 0 for now and enables the box. ReadBackEnable reads
                    // that box when reading starts.
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }

            // On error case mirror selection to debug tab 
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        /// <summary>
        /// The Monitor and Debug tabs share these private helpers, so both buttons send the same
        /// device command.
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
        /// Clears errors after confirmation. The prompt says the action covers all connected
        /// devices.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
        }

        /// <summary>
        /// Turns on the second COM port option: fills the port list from COMport.GetPortNames,
        /// selects the first port if there is one, and enables Connect. The device's bEnable2ndCOM
        /// flag is set even when no port is listed.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;

                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    // The DataContext is cleared before ItemsSource is replaced on a re-check.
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
        /// Connects or disconnects COMport2. It uses the port name shown in the combo and the same
        /// baud rate as COMport. The caption changes to "Disconnect" only when connect() reports
        /// success.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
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
                // Close COM port
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        /// <summary>
        /// Disables the second port controls and clears bEnable2ndCOM. An open second port is
        /// disconnected and its button reset.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                if(COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// After confirmation, asks the device to store the current inhibit, standby and phase
        /// settings to EEPROM.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +"Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration(); 
            }
        }

        /// <summary>
        /// Index 0 is "Off", and any other index n feeds the chart from read-back value n-1. For
        /// example, index 3 selects value 2, VinL31, and titles the Y axis "VinL31 [Vac]". A new
        /// source clears the series, resets X to 0..span and starts Y at 10. UpdateChart1Axis then
        /// grows both.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 is the OFF option
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // The byte cast is safe here because SelectedIndex is at least 1, so the source
                // index is at least 0.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true/*clear series*/);

                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // Starting value only; UpdateChart1Axis raises it to 1.2 × any larger value.
                axisTabMonitorChart1AxisY.Maximum = 10;

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // "Off" passes -1, and false keeps the existing points.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false/*do not clear series*/);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // Forces a full, blocking garbage collection on each selection change.
            GC.Collect();
        }

        /// <summary>
        /// Same as chart 1's selection handler, for chart 2 and its axes. Index n above 0 feeds
        /// read-back value n-1.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 is the OFF option
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                // The short cast gives the same result as chart 1's byte cast for these
                // non-negative indices.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true/*clear series*/);

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                // "Off" passes -1 and keeps the existing points.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false/*do not clear series*/);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same as chart 1's selection handler, for chart 3 and its axes.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 is the OFF option
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true/*clear series*/);

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                // "Off" passes -1 and keeps the existing points.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false/*do not clear series*/);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Turns the selected minutes into a span and moves the X maximum to Minimum + span. For
        /// example, "30 min" at index 2 gives 60 × 30 = 1800, so a minimum of 0 shows 0..1800. The
        /// guard skips the -1 index of an empty selection.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // The device series length follows the span, here 1800 points for "30 min".
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same as chart 1's range handler, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same as chart 1's range handler, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        /// <summary>
        /// Picks a hex file and parses it into a new bootloader object. That object replaces any
        /// earlier one, even when parsing fails. OpenHexFile returns false for a bad file and hands
        /// its parse log back through sStatusLog.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sStatusLog;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? result = dlg.ShowDialog();
            // "Opening file..." is written even when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            // Break reads bBroadCastEnabled to choose between Bootloader and
            // BootloaderBroadcast, so the object created below must match the flag set here.
            // Upload and Break set it again.
            device.bBroadCastEnabled = true;
            // Only a confirmed dialog reaches parsing. A cancel leaves the existing bootloader
            // objects untouched.
            if (result == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader = new Bootloader_LBC();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // On failure, the file box keeps its old path.
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sStatusLog) == false)
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sStatusLog);
                    }
                }
                else
                {
                    // The broadcast object is replaced before parsing, so a failed parse leaves a
                    // new object without a loaded file.
                    device.BootloaderBroadcast = new Bootloader_LBC_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // On success, the path and the parser's log are shown. On failure, an error
                    // box appears.
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sStatusLog) == false)
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sStatusLog);
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one address in the upload list. After confirmation it stops communication
        /// on every device in DeviceManager.DevList and clears the serial transmit buffer after
        /// each one. It then blocks the UI thread for 100 ms, enables Break, gives the bootloader
        /// the log, progress bar and Break button, and starts RunUpload.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. "+Environment.NewLine+"All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_LBC.ResetTxBuffer();
                    }
                    // The sleep runs on the UI thread, so the window does not respond for those
                    // 100 ms.
                    Thread.Sleep(100); // Wait for read operation to end.
                    // Break is enabled before the upload starts so it can interrupt the run.
                    btnBreakUpload.IsEnabled = true;

                    try
                    {
                        // The bootloader writes its progress straight into these controls.
                        // bBroadCastEnabled picks which of the two objects gets them, and it must
                        // be the object Browse created, the broadcast one that RunUpload uploads
                        // through, so it is turned on again in case Monitor Read turned it off
                        // since. An exception here is swallowed, and RunUpload still runs.
                        device.bBroadCastEnabled = true;
                        if (device.bBroadCastEnabled == false)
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
                    }
                    catch { }
                    // The progress bar starts from zero for each run.
                    pbarTabUploadProgress.Value = 0;
                    device.RunUpload();
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Empties the upload status log. Bootloader messages appended later start on a clean box.
        /// </summary>
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// Stops an upload in progress through the bootloader object the flag selects.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since. The broadcast package
            // counter is zeroed so a later upload counts from the start. The flag is cleared
            // afterwards only when a single-unit bootloader exists, so a later Break never selects
            // one that was not created.
            device.bBroadCastEnabled = true;
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
                device.BootloaderBroadcast.packageCounter = 0;
            }

            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Sets broadcast mode. Browse, Upload and Break still set the flag on for their own steps,
        /// so this choice can be overridden.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }

        /// <summary>
        /// Clears broadcast mode; the same override by Browse, Upload and Break applies.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The address is parsed as UInt16 first. Values from 0 to 127 are added, 128 to 65535 are
        /// ignored with no message, and text that is not a number or exceeds 65535 shows "Incorrect
        /// Address !". For example, "200" is ignored silently.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Empties the device's list of upload targets, so Upload reports an empty list until
        /// addresses are added again.
        /// </summary>
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        /// <summary>
        /// Asks the device to search the bus. Results reach lbTabUploadAddresses through its bound
        /// DevicesConnectedList.
        /// </summary>
        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Builds a 16-element control word from checkboxes for bits 0 to 4 and 15, so bits 5 to 14
        /// are always false. With "all devices" checked, it confirms and sends with true. Otherwise
        /// it shows a notice and sends with false.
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
            if (cbTabUploadSetControlWordToAll.IsChecked.Value == true)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baControlWord, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreateControlWordForAllDevices(baControlWord, false);
            }

        }

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltageGlobal(Convert.ToDouble(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                // On success, the new setpoint is copied to the Debug and Monitor boxes so all
                // three tabs match.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // Passing 1 adds a line break after the log text.
                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows a wait cursor for the duration of the synchronous ReadEeprom call, then restores
        /// the arrow.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Writes the EEPROM table. The radio button's state chooses customer-only or
        /// internal-and-customer. The result flag picks the success or "Invalid eeprom data"
        /// message.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value) == true)
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        // Enable to change value from Eeprom table
        // Enable to add partnumber for additional device information
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the double-click through ContainerFromElement. Clicks that
            // resolve to no item container, such as on a header or empty space, return early.
            ItemsControl item = sender as ItemsControl;
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (item == null || source == null)
            {
                return;
            }

            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Needs both a row item under the click and a selected index, since the index, not the
            // clicked item, chooses the EEPROM entry.
            if (item.ItemContainerGenerator.ItemFromContainer(container) != null && lvTabEepromEepromData.SelectedIndex > -1)
            {
                short siIdx = (short)lvTabEepromEepromData.SelectedIndex;
                // The selection is cleared before the dialog opens, and siIdx keeps the row to
                // edit.
                lvTabEepromEepromData.SelectedIndex = -1;
                // The dialog receives the address and the decimal, hex and ASCII forms of the
                // selected entry.
                winEepromDataChange wEeprom = new winEepromDataChange(device.EepromData.EepromContent[siIdx].sAddress, device.EepromData.EepromContent[siIdx].sValDec, device.EepromData.EepromContent[siIdx].sValHex, device.EepromData.EepromContent[siIdx].sValAscii);
                // Left and Top take the mouse position measured relative to the main window.
                wEeprom.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                wEeprom.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                if (wEeprom.ShowDialog() == true)
                {
                    // The new value and the row index are both passed as bytes; other text shows
                    // a warning.
                    try
                    {
                        device.UpdateEepromData(Convert.ToByte(wEeprom.tbDec.Text), (byte)siIdx);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the EEPROM table to a chosen CSV. The file is created or emptied first, and its
        /// existence is checked, before ExportEepromTable writes to it. A false result shows a
        /// checklist of likely format problems.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            if(dlg.ShowDialog() == true)
            {
                try
                {
                    // Close releases the handle before ExportEepromTable opens the file.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (device.ExportEepromTable(dlg.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Imports a CSV into the EEPROM table after a reload confirmation. A missing file stops
        /// before the prompt, and a false result from ImportEepromTable shows the format checklist.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            if (dlg.ShowDialog() == true)
            {
                if(System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    if(MessageBox.Show("Do you want to reload eeprom table ?","Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(dlg.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the device to read all calibration constants.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every box is checked first, so a bad one shows the message before anything is sent.
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // The loop index is the constant index. For example, i = 13 writes "Vout PWM".
                    // Any text already failed the check loop above, so nothing is sent when one
                    // box is bad.
                    device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device to store the calibration constants in EEPROM. This handler gives no
            // confirmation or feedback.
            device.WriteCalibrationConstToEeprom();
        }
        /// <summary>
        /// Sends each constant's default in array order, for example 600 for index 3 ("Pwm Iprim").
        /// The value boxes are not changed.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The device's return value chooses the caption. True shows "Disable Calibration
            // Mode".
            if (device.EnableCalibrationMode())
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else
            {
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each per-constant button sends one box's value with that constant's fixed index. Text
        /// that is not a number, is negative or exceeds 65535 fails Convert.ToUInt16 and shows the
        /// error, and nothing is sent.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 1, "Vin L23 Gain", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 2, "Vin L31 Gain", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 3, "Pwm Iprim", default 600.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 4, "Vout Set Gain1", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 5, "Vout Set Offset1", default 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 6, "Vint Gain", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 7, "Vint Offset", default 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 8, "Vout Gain", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 9, "Vout Offset", default 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 10, "Iout Gain", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 11, "Iout Offset", default 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 12, "Iout PWM", default 2500.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 13, "Vout PWM", default 50000, which is within the UInt16 limit of 65535.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 14, "Vout Set Gain2", default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 15, "Vout Set Offset2", default 0, the last entry in saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Calls ClearEeprom directly, with no confirmation prompt.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// A false return from SetOutputVoltage and a parse exception show the same message. Only
        /// success copies the value to the Upload and Debug boxes.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value) == true)
                {
                    tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                    tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
                }
                else
                {
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Debug Device Control tab 1/2
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the Monitor handler, this one writes device.ulReadInterval directly and does
            // not resize the chart series. It mirrors to the Monitor combo on success only. A
            // non-numeric entry sets the interval to 0 and ends endless reading.
            try
            {
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);

                // Mirror selection to monitor tab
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

        /// <summary>
        /// Unlike the Monitor standby button, this one calls the device's all-connected-PS standby
        /// command.
        /// </summary>
        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        /// <summary>
        /// Toggles reading like Monitor Read, but does not change the broadcast flag or serial
        /// communication.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        /// <summary>
        /// Same confirmed clear-errors action as the Monitor tab.
        /// </summary>
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Clicking an indicator for debug bits 32 to 47 asks the device to change that status-word
        /// bit. The new state shows once the bound property changes.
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

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debug tab has no EEPROM checkbox, so the Monitor tab's "Save Vout to Eeprom"
                // choice applies here too. The other boxes are updated only on success.
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value) == true)
                {
                    tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                    tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
                }
                else
                {
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +"Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Starts or stops continuous reading. If either tab's button reads "Read", a start is
        /// attempted; otherwise "Stop" stops. Both buttons always show the same caption, and
        /// logging cannot be toggled while reading.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bCustomEn = false;
            // The button captions hold the read state, so both tabs must keep "Read" and "Stop" in
            // step.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // Try to set custom reading interval first. If there is no valid value, set combobox selection
                if (tbTabMonitorCustomReadInterval.IsEnabled == true)
                {
                    try
                    {
                        // The custom box holds seconds: "5" becomes 5 × 1000 = 5000. The 1000u
                        // keeps the product unsigned.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000u);

                        bCustomEn = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bCustomEn = false;
                    }
                }
                else
                {
                    try
                    {
                        // A combo entry that does not parse, such as the first entry, leaves
                        // bCustomEn false and takes the stop path.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bCustomEn = true;
                    }
                    catch
                    {
                        bCustomEn = false;
                    }
                }

                // Do reading if checkings are ok
                if (bCustomEn == true)
                {
                    // Mirror selection to debug tab
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

                    // Endless reading plus the interval set above drive the repeated reads.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Series lengths are refreshed from the current spans at each start.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // A failed setup stops endless reading and clears the bound read-back data so
                    // stale values are not shown.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs after either path. A false return is treated as a lost
                // connection and resets the captions.
                if (!device.ReadDeviceData()) 
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {               
                // Stops reading and restores both captions and the log button.
                device.ReadDeviceDataStop();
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
        /// Asks for confirmation before changing the phase mode. The prompt says a Save Config and
        /// a PSU restart are needed to apply it.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        private void SetOVP()
        {
            device.SetOVP();
        }

        /// <summary>
        /// Selects the tab now, then queues the same selection at Render priority. The queued step
        /// runs after higher-priority dispatcher work, so it overrides any selection change made in
        /// between.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        public byte GetSelectedTab()
        {
            // A SelectedIndex of -1 (nothing selected) becomes 255 after the byte cast.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invokes an empty delegate at Background priority and waits for it. This lets the
            // dispatcher process queued higher-priority work such as input and rendering before
            // returning.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Scrolls and grows chart 1. When the point count passes the X maximum, the window moves
        /// to end at the count: with a 600 span, count 601 gives 1..601. When a value exceeds the Y
        /// maximum, Y becomes 1.2 × that value, so 50 over 10 gives 60. Neither axis shrinks here.
        /// A range entry must be selected, since its index is used.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The span is recomputed from the range combo rather than taken from
                // uiChart1AxisXRange. Both give 60 × minutes.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - ((ushort)60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same scrolling and Y growth as UpdateChart1Axis, for chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - ((ushort)60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same scrolling and Y growth as UpdateChart1Axis, for chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - ((ushort)60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Sets the dependent axis Maximum of chart 1's first series to null so the chart computes
        /// it again.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = new double?();
        }

        /// <summary>
        /// Same Maximum reset as Chart1Init, for chart 2.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = new double?();
        }

        /// <summary>
        /// Same Maximum reset as Chart1Init, for chart 3.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = new double?();
        }

        /// <summary>
        /// Appends text to the upload log and scrolls to the end. Only new_line == 1 adds a line
        /// break; 0 or any other value leaves the line open.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;

            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// Sets the upload progress bar. The value is compared against the bar's own Maximum.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }

        private void recTabDebugStatusBit52_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
