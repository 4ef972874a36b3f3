/*
 * Drives the per-device panel for one power supply: it binds tab contents to the device object's
 * read-back data, EEPROM table and chart series, and turns clicks and selections into calls on
 * that device object. The constructor stores the device and hides EEPROM editing controls for
 * non-master licenses. The Loaded handler then runs Initialize, which sets the data contexts, and
 * builds tables of status bits, read-back values and calibration rows, each of which binds or
 * fills WPF elements as it is constructed. Polling starts and stops through ReadBackEnable, whose
 * Read/Stop button captions hold the polling state shared by the Monitor and Debug tabs. Three
 * charts each take a source from a selection box and a time window from a range box, and
 * UpdateChartNAxis widens their axes when given a new sample count and peak value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// Interaction logic for ucDevice_TXP4000_1060G.xaml
    /// </summary>
    public partial class ucDevice_TXP4000_1060G : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Every handler calls into this object without a null check, so this control must be built
        /// through the four-argument constructor; the parameterless one leaves it null and the
        /// Loaded handler's first use of it would throw.
        /// </summary>
        public Device_TXP4000_1060G device = null;
        /// <summary>
        /// Calibration sub-control, created in the Loaded handler with a reference back to this
        /// control; it stays null until the first Loaded.
        /// </summary>
        public ucCalibration_TXP4000_1060G calib = null;

        /// <summary>
        /// Chart time windows in minutes. Each entry is parsed with Convert.ToUInt16 and multiplied
        /// by 60 to give an X-axis span, so "10" gives 600 and "60" gives 3600. Loaded selects
        /// index 1 ("10") in every range box.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] {"1","10", "30", "60"};
        /// <summary>
        /// X-axis spans of the three charts, set by the range selection handlers as 60 times the
        /// chosen minutes and passed to device.SetSeriesLength. They are 0 until a range handler
        /// has run.
        /// </summary>
        public ushort uiChart1AxisXRange, uiChart2AxisXRange, uiChart3AxisXRange;

        /// <summary>
        /// Pairs an indicator rectangle with its caption and a one-way binding from the rectangle's
        /// Fill to a status property of the inherited DataContext. The bit index reaches the
        /// converter as a string parameter, so one property can feed many rectangles.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The caption is written once here; later changes to the status word only affect
                // the rectangle's fill.
                lBit.Content = _sLabel;

                bind = new Binding();

                // The inverted flag only chooses the converter class; the property path and bit
                // index are the same either way.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }

                bind.Path = new PropertyPath(_sBindingSource);
                // For example, bit index 25 is passed to the converter as the string "25".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                
                // The path is resolved against whatever DataContext the rectangle inherits.
                // Initialize puts device.DevReadBackData on the tab control, so names such as
                // "uiStatusWord" and "uiaDebugStatusWords" must be properties there.
                _recBit.SetBinding(Rectangle.FillProperty, bind);                
            }
        }

        /// <summary>
        /// Each array is filled in the Loaded handler. Apart from the constructor calls that set up
        /// the bindings, the arrays are not read anywhere here; the bindings keep the rectangles up
        /// to date.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Binds a text box one-way to a read-back property and sets its caption. It also keeps the
        /// caption text, which becomes a chart's Y-axis title, and the device's value name, which
        /// is listed in the chart selection boxes.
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

                // The text box shows the property value as converted by the binding, with no
                // converter of its own.
                tbVal.SetBinding(TextBox.TextProperty,bind);

            }
        }

        /// <summary>
        /// Order matters here: entry k takes its name from device.saMonitorReadBackValues[k], and
        /// chart selection index k+1 maps back to entry k and to source index k on the device.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// One calibration row: the value box the user edits, the box that shows the default, the
        /// caption, and the default number that Write Default sends. The row's position in
        /// saCalibrationVals is the index passed to the device.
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
                // Only the default box is filled here. The value box is left as it is, so a row
                // starts with an empty or XAML-provided value until the user or other code fills
                // it.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Entry i is calibration constant i. The array built in Loaded has 18 rows, numbered 0 to
        /// 17, matching the 18 per-row write handlers.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;


        /// <summary>
        /// Leaves device null; the rest of the control expects it to be set.
        /// </summary>
        public ucDevice_TXP4000_1060G()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Stores the device, shows its bus address on the Info tab and starts on the first tab.
        /// The bindings and tables are built later, when the Loaded handler runs.
        /// </summary>
        public ucDevice_TXP4000_1060G(Device_TXP4000_1060G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Only a master license sees EEPROM write, import, export and the write-target choice.
            // Other users can still read and clear.
            if (License.isMasterLicense == false)
            { 
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Connects the tab contents to the device's data and shows every tab once. It is called at
        /// the start of every Loaded, so each call reassigns the same data contexts and item
        /// sources.
        /// </summary>
        public void Initialize()
        {

            // A DataContext set on the tab control is inherited by every element inside it, which
            // is what the StatusBit and ReadBackValue bindings resolve against.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Collapsing all six TabItems hides their headers, so the user cannot switch tabs by
            // clicking; tabs change only through SelectTab or code that sets SelectedIndex.
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;

            // The EEPROM list binds against device.EepromData rather than the read-back data. The
            // three charts then take their first series' points from device.saChartSeries[0], [1]
            // and [2], so chart n shows series n-1.
            lvTabEepromEepromData.DataContext = device.EepromData;

            (chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;
            (chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;
            (chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series;

            // WPF puts a tab's content into the visual tree only while that tab is selected. This
            // code selects all six tabs in turn and ends on the first, so each tab's content has
            // been shown once.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Loaded can fire more than once, each time the control is added to a visual tree again.
        /// For that reason, combo boxes are filled only while empty and the calibration control is
        /// created only while null. The indicator, calibration and read-back tables are built again
        /// on every call, which resets the captions, the default boxes and the bindings.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // The device picture comes from the application resources through the shared
            // Device_Template helper.
            BitmapImage bi = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_txp4000_1060g);
            imgTabInfoDeviceImage.Source = bi;

            // Fills the Monitor interval list once. SelectedIndex is set to 0 inside the loop, so
            // the first interval ends up selected; if GetReadIntervals is empty, nothing is
            // selected.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);

                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            // The Debug box gets the same list, in the same order, so the two interval boxes can
            // mirror each other's SelectedItem.
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);

                cbTabDebugReadInterval.SelectedIndex = 0;
            }
            
            // 64 debug indicators over "uiaDebugStatusWords", bit indices 0 to 63. Bits 0 to 24,
            // 59, 60, 61 and 63 use the inverted converter and the rest use the normal one. Bit 62
            // is also shown on the Calibration tab.
            saDebugStatusBits = new StatusBit[]{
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
                    new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15),

                    new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                    new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                    new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                    new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                    new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                    new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                    new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                    new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords", 23),
                    new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                    new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25),
                    new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26),
                    new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27),
                    new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28),
                    new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29),
                    new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30),
                    new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),



                    new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords", 32),
                    new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords", 33),
                    new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                    new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords", 35),
                    new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords", 36),
                    new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords", 37),
                    new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                    new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                    new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                    new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                    new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                    new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords", 43),
                    new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords", 44),
                    new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                    new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                    new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),

                    new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48, "High/Low Line", false, "uiaDebugStatusWords", 48),
                    new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49, "Fan Control Dis", false, "uiaDebugStatusWords", 49),
                    new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50, "Margin Active", false, "uiaDebugStatusWords", 50),
                    new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51, "Primary OK", false, "uiaDebugStatusWords", 51),
                    new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52, "NA", false, "uiaDebugStatusWords", 52),
                    new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53, "Vout UV Detection En", false, "uiaDebugStatusWords", 53),
                    new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54, "2Phase Operation", false, "uiaDebugStatusWords", 54),
                    new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55, "Vout UV Detection En", false, "uiaDebugStatusWords", 55),
                    new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56, "SW OV Detection En", false, "uiaDebugStatusWords", 56),
                    new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57, "Vin SAG detected", false, "uiaDebugStatusWords", 57),
                    new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58, "Vout in range", false, "uiaDebugStatusWords", 58),
                    new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                    new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Fail", true, "uiaDebugStatusWords", 60),
                    new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords", 61),
                    new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords", 62),
                    new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Fan Fail", true, "uiaDebugStatusWords", 63),
            };


            // Monitor tab status: bits 0 to 9 of uiStatusWord. Only bit 4 uses the normal
            // converter; the other nine use the inverted one.
            saStatusBits = new StatusBit[]{
            new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
            new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
            new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
            new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
            new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
            new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
            new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
            new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),
            new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Calib En", true, "uiStatusWord", 8),
            new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "No comm", true, "uiStatusWord", 9)
            };

            // Error indicators: bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of
            // uiErrorIndicator2, all inverted. Bits 0 and 1 of the first word have no indicator.
            saErrorBits = new StatusBit[]{
            new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
            new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
            new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
            new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
            new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
            new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
            new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Load", true, "uiErrorIndicator1", 8),
            new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "OCP Prim", true, "uiErrorIndicator1", 9),
            new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Fail", true, "uiErrorIndicator1", 10),
            new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
            new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
            new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
            };

            // Warning indicators use bits 7, 8, 9 and 11 of uiWarningIndicator, all inverted; the
            // other bits of the word are not shown.
            saWarningBits = new StatusBit[]{
            new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
            new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Load ", true, "uiWarningIndicator", 8),
            new StatusBit(recTabMonitorWarningBit9, lTabMonitorWarningBit9, "Fan Fail ", true, "uiWarningIndicator", 9),
            new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };



            // 18 calibration rows. The array index is the index every write handler sends, so row
            // 3 always goes out as constant 3. The second argument is the default written into the
            // row's default box, for example 600 for row 3 and 50000 for row 13.
            saCalibrationVals = new CalibrationVal[]{
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault16, 32768, tbTabCalibrationCalibVal16, lTabCalibrationCalibVal16, "Vmargin Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault17, 0,tbTabCalibrationCalibVal17, lTabCalibrationCalibVal17, "Vmargin Offset")

            };

            // Shows debug bit 62 again with the same path and normal logic, so the Calibration tab
            // indicator always matches the Debug tab indicator for that bit.
            saCalibrationStatusBits = new StatusBit[]{
                    new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
            };

            // 14 read-back values, indices 0 to 13. Each text box binds its own property, such as
            // uiVinL1, while the name listed for charts comes from device.saMonitorReadBackValues
            // at the same index. This requires that array to have at least 14 entries.
            saReadBackValues = new ReadBackValue[]{
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName ),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName ),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName ),            
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),            
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),            
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName),            
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),            
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName),            
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName),            
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName),            
                new ReadBackValue(tbTabMonitorFanSpeed, lTabMonitorFanSpeed, "Fan [rpm]", "uiFanSpeedRpm", device.saMonitorReadBackValues[13].sValName)
            };

            // Adds "1 min", "10 min", "30 min" and "60 min" once, then selects "10 min". When the
            // range handler runs for that selection, it sets uiChart1AxisXRange to 10 * 60 = 600.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Same list and default as chart 1, for chart 2.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Same list and default as chart 1, for chart 3.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }
            
            
            // "Off" sits at index 0 and one entry follows per read-back value, so a selection
            // index i above 0 means read-back entry i-1. For example, index 8 is entry 7, Vout.
            // Each chart starts at Off.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // Same layout as chart 1's list, so the index mapping is the same for chart 2.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Same layout again for chart 3.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");

                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }

                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
                      
            // The calibration control is built with a reference to this control and placed in row
            // 1, column 1 of the calibration grid, on the first Loaded only.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            if (calib == null)
            {
                calib = new ucCalibration_TXP4000_1060G(this);
                Grid.SetColumn(calib, 1);
                Grid.SetRow(calib, 1);
                gTabCalibration.Children.Add(calib);
            }

            // Called last, after the interval boxes and chart boxes have been filled and given
            // their initial selections.
            device.UpdateReadInterval();
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {         
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        { 
            recTabDebugStatusBit0.Fill=System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Picks a hex file for upload. "Opening file..." is logged even when the dialog is
        /// cancelled, and only an OK result goes on to parse the file.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results 
            tbTabUploadStatusLog.AppendText("Opening file...");
            // The broadcast flag is cleared before the check below, so the branch that builds a
            // bootloader is the one that runs.
            device.bBroadCastEnabled = false;
            if (result == true)
            {
                if (device.bBroadCastEnabled != true)
                {
                    // Each chosen file gets a new Bootloader_TXP4000_1060G, replacing any earlier
                    // one on the device, so nothing parsed from a previous file is kept on this
                    // object.
                    device.Bootloader = new Bootloader_TXP4000_1060G();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    String sReadStatus;

                    // OpenHexFile reports its details through sReadStatus. Only on true is the
                    // path kept in the text box and the status text logged; on false, the log
                    // shows the failure text and an error box appears.
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sReadStatus) == true)
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sReadStatus);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                { 

                }
                
            }
        }

        /// <summary>
        /// After a Yes, this stops communication on every device in DeviceManager.DevList, waits
        /// 100 ms, turns communication back on for this device only, and then starts the upload at
        /// this device's address. It relies on device.Bootloader having been set, as the Browse
        /// handler does once a file is parsed.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine +
                "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {

                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    // ResetTxBuffer is called on the class, not on a device, so the same transmit
                    // buffer is cleared once per device in the list.
                    SerialCom_TXP4000_1060G.ResetTxBuffer();
                }

                // This pause blocks the UI thread for 100 ms between stopping all devices and
                // enabling this one.
                Thread.Sleep(100);
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (device.bBroadCastEnabled != true)
                {
                    // The bootloader reports into these three controls, so they must be handed
                    // over before StartFWUpload runs.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
                else
                { 
                
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// Asks the current bootloader to break off the upload, then clears the broadcast flag
        /// whatever branch ran.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.bBroadCastEnabled != true)
            {
                device.Bootloader.BreakUpload();
            }
            else
            { 
            
            }

            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Debug bits 32 to 47 are clickable. Each handler passes its own fixed bit index to
        /// device.ChangeStatusWordBit, and the indices match the rectangle names. The other debug
        /// bits have no click handler here.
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
        /// Convert.ToUInt16 throws on empty, non-numeric, negative or above-65535 text, and every
        /// such case ends in the one message below. The check box decides whether the device is
        /// told to keep the setpoint in EEPROM.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The wait cursor is shown while ReadEeprom runs on the UI thread, and is then set back to
        /// the arrow.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The argument is true when "customer only" is checked, and false when the
        /// internal-and-customer choice is selected. This button and both radio buttons are hidden
        /// without a master license.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                // The returned bool picks between the two messages; there is no other result.
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);           
            }

            Mouse.OverrideCursor = Cursors.Arrow;

        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Parses the selected interval. Convert.ToUInt16 of a null item gives 0, and unparsable
        /// text throws, which sets the interval to 0 and stops endless reading. The selection is
        /// then copied to the Monitor box; WPF raises SelectionChanged only on a real change, so
        /// the two boxes stop after one round.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Sends standby to all connected supplies through this device object, with no
        /// confirmation.
        /// </summary>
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

        /// <summary>
        /// The prompt speaks of all connected devices, and the call goes through this control's
        /// device object.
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
        /// The speed must convert to 0 to 65535; otherwise the message appears and nothing is sent.
        /// </summary>
        private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetFanSpeed(Convert.ToUInt16(tbTabDebugSetFanSpeed.Text));
            }
            catch
            {
                MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The Monitor and Debug buttons both make the same DisableFan call.
        /// </summary>
        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        /// <summary>
        /// Asks the device to read back all calibration data; no text box is filled here.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Sends each value under its position index. Text that cannot be converted to 0 to 65535
        /// shows a message, and nothing is sent.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // For example, if row 5 holds "70000", this throws OverflowException on the
                    // sixth pass, and rows 0 to 4 are not sent either.
                    Convert.ToUInt16(this.saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The second pass converts the same texts again and sends each one under its row
            // index, cast to ushort.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(this.saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each row's default under its index, for example 600 for index 3. It asks for no
        /// confirmation and does not change the value boxes.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(this.saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The caption follows the bool that EnableCalibrationMode returns: true offers "Disable
        /// Calibration Mode", and false offers "Enable Calibration Mode" again.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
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
        /// Each per-row write handler converts only its own box and sends it under a fixed index,
        /// from 0 here to 17 below. Bad text shows the message, and nothing is sent for that row.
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

        private void btnTabCalibrationWriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(16, Convert.ToUInt16(tbTabCalibrationCalibVal16.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The last row, index 17, matches the 18th entry of saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(17, Convert.ToUInt16(tbTabCalibrationCalibVal17.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        

        /// <summary>
        /// Clears the device EEPROM with no confirmation; this button stays visible without a
        /// master license.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// After a successful set, the text is copied into the Debug tab's box so both tabs show
        /// the same setpoint. A failed conversion leaves the Debug box unchanged.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);                
                tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the broadcast flag and switches serial communication on before toggling polling.
        /// The Debug tab's Read button goes straight to ReadBackEnable without these two steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TXP4000_1060G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Works like the Debug interval handler, and also applies each chart's current span again.
        /// With 10-minute windows, all three charts get SetSeriesLength(n, 600).
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                device.SetSeriesLength(1, this.uiChart1AxisXRange);
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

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
        /// The Monitor tab repeats the Debug tab's confirm-and-clear path.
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
        /// The button captions act as the polling state. If either button reads "Read", polling
        /// starts; if either reads "Stop", it stops. Both captions are always changed together, so
        /// they agree.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    // The Monitor box's text is the source of the interval, and it is copied to
                    // the Debug box first.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    // ComboBox.Text is the shown item's text, so any entry that is not a whole
                    // number from 0 to 65535 ends in the catch below.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);          
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Chart series lengths are set again from the current spans before reading
                    // begins.
                    device.SetSeriesLength(1, this.uiChart1AxisXRange);
                    device.SetSeriesLength(2, this.uiChart2AxisXRange);
                    device.SetSeriesLength(3, this.uiChart3AxisXRange);

                    // Logging cannot be switched on or off while polling; the button is enabled
                    // again on Stop or when reading fails to start.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    device.uiReadInterval =0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    // Clears the bound read-back fields so the text boxes and indicators do not
                    // keep old values.
                    device.DevReadBackData.ClearBindingData();
                }


                // A false result means reading did not start. The user is told to connect, and
                // both captions and the log button are put back to the idle state.
                if (device.ReadDeviceData() != true)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
                else
                {
                }

                
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping resets both captions and enables logging changes again.
                device.ReadDeviceDataStop();
              
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            if (device.SetStandBy() == true)
            {

            }
            else
            {
            }
        }

        private void Inhibit()
        {
            if (device.SetInhibit() == true)
            {

            }
            else
            {
            }
        }

        /// <summary>
        /// The confirmation says the new mode takes effect only after Save Config and a restart of
        /// the supply. Nothing is sent to the device if the user answers No.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + System.Environment.NewLine + System.Environment.NewLine +
                "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase() == true)
                {
                
                }
                else
                {
                }
            }
        }

        private void SetOVP()
        {
            if (device.SetOVP() == true)
            {

            }
            else
            {
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Convert.ToByte accepts "0" to "255". Empty, non-numeric or larger text throws and is
        /// ignored, so SetAddressForGUI is not called for it.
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
        /// Sets the tab at once and queues the same assignment at Render priority. The second
        /// assignment therefore runs after dispatcher work of higher priority that is already
        /// queued, such as data binding.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// The index is cast to byte, so an index of -1 (no tab selected) comes back as 255.
        /// </summary>
        public byte GetSelectedTab()      
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;             
        }

        /// <summary>
        /// Both tabs' Save Config buttons ask the same question and call SaveControlConfiguration.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine +
                "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine +
                "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Invoke blocks until the empty delegate runs at Background priority. By then, the
        /// dispatcher has handled the pending work of higher priority, such as input and rendering,
        /// so the screen can refresh during long work on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Slides chart 1's X window and grows its Y axis. With a 10-minute range, the window is
        /// 600; a count of 601 over a maximum of 600 gives Max 601 and Min 1. For Y, a peak of 50
        /// over a maximum of 10 gives 50 + 10 = 60. Neither axis is ever reduced here.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart1AxisX.Maximum)
            {
                this.axisTabMonitorChart1AxisX.Maximum = (double)uiCount;
                // The window width comes from the range box's current selection: 60 times its
                // minutes, at most 3600, which fits the ushort cast.
                this.axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - (ushort)((double)60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                this.axisTabMonitorChart1AxisY.Maximum = uiMaxVal + (uiMaxVal * 0.20);
            }
        }

        /// <summary>
        /// Same sliding window and 20 % headroom as UpdateChart1Axis, for chart 2.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart2AxisX.Maximum)
            {
                this.axisTabMonitorChart2AxisX.Maximum = (double)uiCount;
                this.axisTabMonitorChart2AxisX.Minimum = this.axisTabMonitorChart2AxisX.Maximum - (ushort)((double)60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                this.axisTabMonitorChart2AxisY.Maximum = uiMaxVal + (uiMaxVal * 0.20);
            }
        }

        /// <summary>
        /// Same sliding window and 20 % headroom as UpdateChart1Axis, for chart 3.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart3AxisX.Maximum)
            {
                this.axisTabMonitorChart3AxisX.Maximum = (double)uiCount;
                this.axisTabMonitorChart3AxisX.Minimum = this.axisTabMonitorChart3AxisX.Maximum - (ushort)((double)60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                this.axisTabMonitorChart3AxisY.Maximum = uiMaxVal + (uiMaxVal * 0.20);
            }
        }

        /// <summary>
        /// A LinearAxis with a null Maximum works out its own maximum from the data. Each
        /// ChartNInit does this for the dependent axis of its chart's first series.
        /// </summary>
        public void Chart1Init()
        {
            (((chartTabMonitorChart1.Series[0]) as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        public void Chart2Init()
        {
            (((chartTabMonitorChart2.Series[0]) as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;

        }

        public void Chart3Init()
        {
            (((chartTabMonitorChart3.Series[0]) as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }


        /// <summary>
        /// A selection above 0 turns on source index-1 for chart 1. It resets the X window to 0
        /// through the current span and sets the Y maximum to 10, which UpdateChart1Axis then
        /// raises as data comes in. "Off" passes -1 with false and clears the title.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart1AxisX.Minimum = 0;
                this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
                // For example, selection 8 gives entry 7, so the Y title becomes "Vout [V]".
                this.axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart1AxisY.Maximum = (double)10;

                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart1AxisY.Title = "";
            }

            // Runs a full blocking garbage collection on the UI thread after every selection
            // change.
            System.GC.Collect();
        }

        /// <summary>
        /// Same mapping as chart 1: selection i above 0 gives source i-1, and "Off" passes -1 with
        /// false.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart2AxisX.Minimum = 0;
                this.axisTabMonitorChart2AxisX.Maximum = this.uiChart2AxisXRange;
                this.axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart2AxisY.Maximum = (double)10;

                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart2AxisY.Title = "";
            }

            System.GC.Collect();
        }

        /// <summary>
        /// Same mapping as chart 1, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart3AxisX.Minimum = 0;
                this.axisTabMonitorChart3AxisX.Maximum = this.uiChart3AxisXRange;
                this.axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart3AxisY.Maximum = (double)10;

                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart3AxisY.Title = "";
            }

            System.GC.Collect();
        }

        /// <summary>
        /// For example, index 2 is "30", so the span is 1800: the X maximum becomes Min + 1800 and
        /// the series length is 1800. An index of -1, which means no selection, changes nothing.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                this.uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;

                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }


        }

        /// <summary>
        /// Same span calculation as chart 1, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                this.uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + this.uiChart2AxisXRange;

                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same span calculation as chart 1, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                this.uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + this.uiChart3AxisXRange;

                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
        }

        /// <summary>
        /// Picks a log file. File.Create followed by Close leaves an empty file and empties an
        /// existing one, so the file exists when Enable Log checks File.Exists.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Open file";

            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results 
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {
                try
                {
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Checks again that the file exists after creating it, and only then shows the
                // path in the log file box.
                if (File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// The caption holds the state. Enabling requires the file in the box to exist and passes
        /// the "CSV" format; while logging is on, the file box and Browse are disabled. Disabling
        /// passes the same path and format with false.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    lTabInfoLogEnabled.Content = "Logging enabled...";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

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

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens an edit dialog for the EEPROM row that was double-clicked. Clicks that are not on
        /// a row return early. The row is taken from SelectedIndex, which the first click of the
        /// double-click has set.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short i;

            ItemsControl item = sender as ItemsControl;
            var originalSender = e.OriginalSource as DependencyObject;

            if (item == null || originalSender == null)
                return;

            
            // ContainerFromElement walks up from the clicked element to the enclosing row
            // container. It gives null when the click was outside every row.
            var container = ItemsControl.ContainerFromElement(sender as ItemsControl,
                                      e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            if (container != null)
            {
                object theClickedItem = item.ItemContainerGenerator.ItemFromContainer(container);

                if (theClickedItem != null)
                {
                    if (this.lvTabEepromEepromData.SelectedIndex > -1)
                    {
                        i = (short)lvTabEepromEepromData.SelectedIndex;
                        // The selection is cleared before the dialog opens. The dialog gets the
                        // row's address and its decimal, hex and ASCII texts, and is placed at the
                        // mouse position measured within the main window.
                        this.lvTabEepromEepromData.SelectedIndex = -1;
                        winEepromDataChange w = new winEepromDataChange(device.EepromData.EepromContent[i].sAddress, device.EepromData.EepromContent[i].sValDec, device.EepromData.EepromContent[i].sValHex, device.EepromData.EepromContent[i].sValAscii);
                        w.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                        w.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                        if (w.ShowDialog() == true)
                        {
                            // The edited decimal text must fit in a byte, 0 to 255; other text
                            // shows a warning. The row index is cast to a byte as the EEPROM cell
                            // index, so only the first 256 rows can be addressed.
                            try
                            {
                                device.UpdateEepromData(Convert.ToByte(w.tbDec.Text), (byte)i);
                            }
                            catch
                            {
                                MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }            
                }                
            }          

        }

        /// <summary>
        /// Creates or empties the chosen CSV file, then asks the device to export into it. A false
        /// result shows a list of things to check in the file. This button is hidden without a
        /// master license.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save file";

            dlg.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results 

            if (result == true)
            {
                try
                {
                    // Create and Close leave an empty file, so a file that cannot be created is
                    // caught here, before any export starts.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {

                    if (device.ExportEepromTable(dlg.FileName) == true)
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + System.Environment.NewLine +
                            " - Check if file is not used by another process" + System.Environment.NewLine +
                            " - Check CSV file format " + System.Environment.NewLine +
                            " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine +
                            " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an EEPROM table from a CSV file only after the file is found and the user confirms
        /// the reload. On false, the same format hints as for export are shown.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";

            dlg.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> result = dlg.ShowDialog();
            
            if (result == true)
            {
                if (File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(dlg.FileName) == true)
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);

                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + System.Environment.NewLine +
                                " - Check if file is not used by another process" + System.Environment.NewLine +
                                " - Check CSV file format " + System.Environment.NewLine +
                                " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine +
                                " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }

        }

       
    }
}
