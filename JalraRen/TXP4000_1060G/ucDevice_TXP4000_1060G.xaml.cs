/*
 * Shows one device object as a tabbed WPF panel and turns each button, combo box and click into a
 * call on that object. The constructor stores the device. The Loaded handler then calls
 * Initialize, which points the tab control's DataContext at the device's read-back data. It also
 * builds arrays that bind status rectangles and value text boxes to named properties of that data
 * by path, so new readings reach the screen through those bindings. ReadBackEnable starts and
 * stops reading, and the "Read"/"Stop" button captions hold its state. The three chart range
 * fields are written by the range combos and reused whenever series lengths are set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using JalraRen.TXP4000_1060G;

namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// Interaction logic for ucDevice_TXP4000_1060G.xaml
    /// </summary>
    public partial class ucDevice_TXP4000_1060G : UserControl
    {
        /// <summary>
        /// The device that every handler calls into. The parameterised constructor sets it; the
        /// parameterless one leaves it null. It has to be assigned before the control loads,
        /// because Loaded and Initialize dereference it straight away.
        /// </summary>
        public Device_TXP4000_1060G device;
        /// <summary>
        /// Calibration sub-panel. It is created on the first Loaded with this control as its
        /// argument and added to the calibration grid. Once it is non-null, a later Loaded does not
        /// add a second copy.
        /// </summary>
        public ucCalibration_TXP4000_1060G calib;
        /// <summary>
        /// Chart 1's X window: the minutes chosen in its range combo times 60, so "10 min" gives
        /// 600. It stays 0 until that combo's selection handler runs. It is passed to
        /// SetSeriesLength and used as the axis maximum when a chart source is chosen.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Chart 2 and chart 3 keep their windows in this field and the next one, each written only
        /// by its own range combo handler with the same minutes-times-60 rule.
        /// </summary>
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// One status indicator: a rectangle whose fill is bound to a single bit of a status word,
        /// plus the label beside it. The binding does the work; the struct only keeps the
        /// references together so the arrays below hold each set of indicators.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            public Binding bind;

            /// <summary>
            /// Binds _recBit.Fill to the property named by _sBindingSource. The binding has no
            /// explicit source, so the path resolves against the rectangle's inherited DataContext.
            /// Initialize sets that DataContext to the device's read-back data before these structs
            /// are built.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();

                // The converter receives the whole bound word and, as its parameter, the bit
                // index. The tables below choose the inverted converter per bit, for example true
                // for "Vin UV" and false for "Inhibit pin".
                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }

                // The path is a property name such as "uiStatusWord". A misspelt name does not
                // throw; WPF leaves the binding without a value and only writes a trace message.
                bind.Path = new PropertyPath(_sBindingSource);
                // The index travels as text, so for bit 63 the converter receives the string "63",
                // not a number.
                bind.ConverterParameter = _bBitIdx.ToString();
                // One-way: the rectangle only reflects the data and never writes anything back to
                // it.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Calling SetBinding again on the same rectangle and property replaces the earlier
                // binding. That happens each time Loaded rebuilds these arrays.
                _recBit.SetBinding(Shape.FillProperty, bind);
            }
        }

        /// <summary>
        /// Sixty-four debug indicators, where the array index equals the bit index 0 to 63 of
        /// uiaDebugStatusWords.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Ten monitor-tab indicators for bits 0 to 9 of uiStatusWord.
        /// </summary>
        private StatusBit[] saStatusBits;

        /// <summary>
        /// Error indicators spread over two words: bits 2 to 10 of uiErrorIndicator1 and bits 0 to
        /// 2 of uiErrorIndicator2. Array position and bit number therefore differ.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Warning indicators for bits 7, 8, 9 and 11 of uiWarningIndicator, so position 3 holds
        /// bit 11.
        /// </summary>
        private StatusBit[] saWarningBits;

        // Read back and calibration
        private struct ReadBackValue
        {
            /// <summary>
            /// Text box that shows one read-back property through a one-way binding; the label next
            /// to it carries the name and unit text.
            /// </summary>
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            /// <summary>
            /// Name copied from the device's read-back entry with the same index. It becomes the
            /// item text in the three chart-selection combo boxes.
            /// </summary>
            public string sValueName;

            public Binding bind;
            /// <summary>
            /// Same text as the label, for example "Vout [V]". It is reused as the chart's Y-axis
            /// title when this value is charted.
            /// </summary>
            public string sLabel;

            /// <summary>
            /// Binds _tbVal.Text one way to the named property of the inherited DataContext, the
            /// same way StatusBit binds a fill. The box shows whatever text the binding produces
            /// for that property.
            /// </summary>
            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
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
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// One calibration constant row: an editable value box, a box that shows the default, and a
        /// label. The row's position in saCalibrationVals is the constant index sent to
        /// WriteCalibrationConst.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            /// <summary>
            /// The value the Write Default button sends for this row, for example 32768 for the
            /// gain rows and 0 for the offset rows.
            /// </summary>
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once here. The Write Default handler sends
                // uiDefaultValue, not this box's text.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Fourteen read-back rows in chart order. Chart-selection item k+1 and
        /// SetChartSeriesSource index k both refer to entry k.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// Eighteen rows, constant indices 0 to 17. The Write All button and the single-row Write
        /// buttons both use the same index for the same row.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// A single indicator for debug bit 62, shown on the calibration tab.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Minute values shared by all three range combos; item i of each combo is entry i plus "
        /// min". Each entry is parsed with Convert.ToUInt16 and multiplied by 60. The largest, 60,
        /// gives 3600, which fits in a ushort.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        // Constructor without parameters for XAML parser
        public ucDevice_TXP4000_1060G()
        {
            // Only InitializeComponent runs, so device and all the indicator arrays stay null
            // until they are set elsewhere.
            InitializeComponent();
        }

        public ucDevice_TXP4000_1060G(Device_TXP4000_1060G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // InitializeComponent must run first, because it creates the named controls used on
            // the next lines.
            InitializeComponent();

            device = devTCP;
            

            // The address box shows the device's own bDevAddr in decimal.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Without the master license, the EEPROM write, import and export buttons and both
            // write-target radio buttons are collapsed. A collapsed button cannot be clicked, so
            // those handlers are not reachable from this panel.
            if(License.isMasterLicense == false)
            {
                btnTabEepromWrite.Visibility = Visibility.Collapsed;
                btnTabEepromImportEepromTable.Visibility = Visibility.Collapsed;
                btnTabEepromExportEepromTable.Visibility = Visibility.Collapsed;

                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Collapsed;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs again on every Loaded. Setting DataContext on the tab control gives every binding
        /// inside the tabs the device's read-back data as its source. That includes the bindings
        /// the Loaded handler creates right after this call.
        /// </summary>
        public void Initialize()
        {
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Enable all tabs
            tabiInfo.Visibility = Visibility.Visible;
            tabiMonitor.Visibility = Visibility.Visible;
            tabiDebug.Visibility = Visibility.Visible;
            tabiEEPROM.Visibility = Visibility.Visible;
            tabiCalibration.Visibility = Visibility.Visible;
            tabiUpload.Visibility = Visibility.Visible;
            tcDeviceControlTabs.Background = null;

            // The EEPROM list binds to EepromData. The double-click handler indexes
            // EepromData.EepromContent with the list's selected row.
            lvTabEepromEepromData.DataContext = device.EepromData;

            ((LineSeries)this.chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)this.chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)this.chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;
   

            // Selecting indices 0 to 5 in turn and then 0 again makes each of the six tabs the
            // selected one once, and ends on the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;

            tcDeviceControlTabs.SelectedIndex = 1;

            tcDeviceControlTabs.SelectedIndex = 2;

            tcDeviceControlTabs.SelectedIndex = 3;

            tcDeviceControlTabs.SelectedIndex = 4;

            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters a visual tree. The empty-list checks on
        /// the combo boxes below keep those boxes from being filled twice, and the calibration
        /// panel is added on the first Loaded only.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs before the arrays below are built, so their bindings find the
            // DataContext already in place.
            Initialize();
            // The device picture comes from the project resources and is converted to a bitmap by
            // Device_Template.ReturnImage.
            BitmapImage bImg = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_txp4000_1060g);
            imgTabInfoDeviceImage.Source = bImg;

            // Na UI unesi opcije za auto read intervale
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // The items are the device's read-interval values. SelectedIndex is set to 0 on
                // each pass, so the first interval is selected after the loop. If GetReadIntervals
                // is empty, the box stays empty with nothing selected.
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }
            // Na UI unesi opcije za auto read intervale
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // The debug tab's box gets the same list. Their SelectionChanged handlers later
                // keep both boxes on the same item.
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            // Rebuilt on every Loaded, which replaces the bindings on the same 64 rectangles. Bits
            // 0 to 24, 59, 60, 61 and 63 use the inverted converter and the rest use the normal
            // one. Bit 62 is also bound by saCalibrationStatusBits.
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
                new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Fan Fail", true, "uiaDebugStatusWords", 63)
            };

            // Only "Present" (bit 4) uses the normal converter here; bits 0 to 3 and 5 to 9 use
            // the inverted one.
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
                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Calib En", true, "uiStatusWord", 8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "No comm", true, "uiStatusWord", 9)
            };

            // Error bits come from two properties, and bits 0 and 1 of uiErrorIndicator1 have no
            // indicator. Every entry uses the inverted converter.
            saErrorBits = new StatusBit[]
            {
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

            // Only four warning bits have indicators; bit 10 is skipped between positions 2 and 3.
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Load ", true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit9, lTabMonitorWarningBit9, "Fan Fail ", true, "uiWarningIndicator", 9),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };

            // Calibration data
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault16, 32768, tbTabCalibrationCalibVal16, lTabCalibrationCalibVal16, "Vmargin Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault17, 0, tbTabCalibrationCalibVal17, lTabCalibrationCalibVal17, "Vmargin Offset")
            };

            // Shows the same bit 62 of uiaDebugStatusWords as the debug tab's "Calibr Mode En"
            // rectangle, with the same normal converter, so both indicators change together.
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
            };

            // Read back values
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
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName),
                new ReadBackValue(tbTabMonitorFanSpeed, lTabMonitorFanSpeed, "Fan [rpm]", "uiFanSpeedRpm", device.saMonitorReadBackValues[13].sValName)
            };

            #region Monitor Selection Charts
            // Chart 1 selection

            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Each chart range combo gets the four minute entries. Selecting index 1 picks "10
                // min", which the range handler turns into a window of 600.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // The chart 2 and chart 3 boxes get the same entries and the same default, each
            // guarded by its own empty-list check.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Item 0 is "Off" and items 1 to 14 are the read-back names in saReadBackValues order,
            // so the selection handler subtracts 1 to get the read-back index. Selecting index 0
            // here starts every chart switched off.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            #endregion Monitor Selection Charts

            // The device information text is fetched again on each Loaded.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            if (calib == null)
            {
                calib = new ucCalibration_TXP4000_1060G(this);
                Grid.SetColumn(calib, 1);
                Grid.SetRow(calib, 1);
                gTabCalibration.Children.Add(calib);
            }

            device.UpdateReadInterval();
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = (Brushes.Red);
        }

        /// <summary>
        /// Lets the user pick a .hex file and parses it into a new bootloader object.
        /// bBroadCastEnabled is cleared first, so the condition below depends only on the dialog
        /// result.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            String sStatus;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? isOpen = openFileDialog.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            device.bBroadCastEnabled = false;
            if (isOpen == true && device.bBroadCastEnabled == false)
            {
                // A fresh Bootloader replaces any earlier one on every confirmed file choice,
                // before the file is known to parse. The Upload button then works with this
                // object.
                device.Bootloader = new Bootloader_TXP4000_1060G();
                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + System.Environment.NewLine);
                tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                // OpenHexFile returns success as a bool and a status text through sStatus. Only on
                // success is the path put in the browse box and the status text appended to the
                // log.
                if (device.Bootloader.OpenHexFile(openFileDialog.FileName, out sStatus))
                {
                    tbTabUploadBrowse.Text = openFileDialog.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(sStatus);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                    System.Windows.MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Uploads firmware to this device only, after communication has been stopped for every
        /// device in the list.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Each device in DeviceManager.DevList stops communication, and the shared
                // transmit buffer is reset after each stop.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_TXP4000_1060G.ResetTxBuffer();
                }

                // A 100 ms pause on the UI thread between stopping all devices and re-enabling
                // this one.
                System.Threading.Thread.Sleep(100);

                // Only this device is enabled again; nothing in this handler restarts the others.
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (device.bBroadCastEnabled == false)
                {
                    // The bootloader gets the log box, progress bar and break button before the
                    // upload starts. This handler does not create a bootloader, so
                    // device.Bootloader has to come from the Browse handler.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;

                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// BreakUpload is called only while broadcast is disabled, and the flag is cleared
        /// afterwards in either case.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Debug rectangles 32 to 47 are clickable. Each asks the device to change the bit with the
        /// same index that the rectangle is bound to in uiaDebugStatusWords.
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
            // Bit 47 is the last clickable rectangle; bits 0 to 31 and 48 to 63 have no click
            // handler in this class.
            device.ChangeStatusWordBit(47);
        }

        /// <summary>
        /// Convert.ToUInt16 throws for text that is not a whole number from 0 to 65535, and
        /// IsChecked.Value throws if the checkbox is indeterminate. Both arguments are evaluated
        /// before the call, so either failure only shows the message and nothing is sent.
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
        /// Mouse.OverrideCursor applies to the whole application until it is reset, so the wait
        /// cursor covers the whole synchronous ReadEeprom call.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            device.ReadEeprom();

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Convert.ToBoolean of the radio button's bool? is true only when "customer only" is
        /// checked; unchecked or null passes false. The message shown follows WriteEeprom's result.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (device.WriteEeprom(Convert.ToBoolean(rbTabEepromWriteToCustomerOnly.IsChecked)))
            {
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
        /// The selected item is converted to the device interval; if that fails, the interval
        /// becomes 0, endless reading is turned off and the monitor box is left alone. Otherwise
        /// the monitor box moves to the same item. Its handler copies the item back, and the
        /// exchange stops there because assigning the already selected item raises no further
        /// SelectionChanged.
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
        /// Puts all connected supplies into standby, unlike the Stand By button, which goes through
        /// StandBy() to SetStandBy on this device.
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
        /// The prompt speaks of all connected devices; a single ClearErrors call on this device
        /// carries the request.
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
        /// Same conversion rule as the voltage box: text that is not a number from 0 to 65535 shows
        /// a message and sends nothing.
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
        /// The monitor and debug tabs each have a Disable Fan button, and both call the same device
        /// method.
        /// </summary>
        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is converted first, so a bad box shows a message and nothing is sent.
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The array position is the constant index, so i = 3 writes the "Pwm Iprim" box as
            // constant 3. Every text was already converted in the first loop on the UI thread, so
            // the same conversions here do not throw.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each row's uiDefaultValue under its index without reading any text box, for
        /// example index 13 sends 50000. Convert.ToUInt16 of a ushort returns it unchanged.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The button caption follows EnableCalibrationMode's result: true shows "Disable
        /// Calibration Mode", false shows "Enable Calibration Mode".
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode() == true)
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
        /// Each single-row button writes one constant, with the index fixed to its row; index 0 is
        /// "Vin L12 Gain". Bad text shows the same message as Write All and sends nothing for that
        /// row.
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

        /// <summary>
        /// Index 3, "Pwm Iprim", whose default of 600 is the only default that is not 0, 2500,
        /// 32768 or 50000.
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
        /// Index 13, "Vout PWM", whose default of 50000 is the largest of the defaults.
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
        /// Index 17, "Vmargin Offset", the last of the 18 rows.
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

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// The setpoint uses the monitor tab's own save checkbox. Only after the call returns
        /// without throwing is the debug tab's setpoint box set to the same text, so both tabs
        /// match.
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
        /// Unlike the debug tab's Read button, this one clears broadcast and re-enables serial
        /// communication before toggling reading.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TXP4000_1060G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Works like the debug interval handler, but also re-sends the three series lengths with
        /// the current chart windows. A conversion failure stops endless reading and skips the
        /// series updates.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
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
        /// Start/stop toggle shared by both Read buttons, with the captions "Read" and "Stop" as
        /// the state. If either caption is "Read" it starts, even when the other says "Stop"; only
        /// when neither says "Read" does a "Stop" caption stop reading.
        /// </summary>
        public void ReadBackEnable()
        {
            if (Convert.ToString(btnTabMonitorRead.Content) == "Read" || Convert.ToString(btnTabDebugRead.Content) == "Read")
            {
                try
                {
                    // The debug box is given the monitor box's text, and the interval is parsed
                    // from that same text. Text that is not a whole number from 0 to 65535 throws,
                    // and the catch resets everything.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

                    // bReadEndless is set before the interval is parsed, so after a parse failure
                    // the catch is what clears it again.
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // Disable logging controls so we don't have any issues during the read intervals
                    btnTabInfoEnableLog.IsEnabled = false;

                }
                catch
                {
                    // On failure the interval is 0, endless reading is off, both captions go back
                    // to "Read" and the bound read-back data is cleared. ReadDeviceData below
                    // still runs after this path.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
					
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs after both the success and the failure path. A false result
                // is reported as not connected and undoes the caption and logging-button changes.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = ("Read");
                    btnTabDebugRead.Content = ("Read");
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((Convert.ToString(btnTabMonitorRead.Content) == "Stop") || (Convert.ToString(btnTabDebugRead.Content)) == "Stop")
            {
                // ReadDeviceDataStop ends the endless reading, and both captions return to "Read"
                // so the next click starts again.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                // Enable logging controls again after reading has stopped
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shared by the Stand By buttons on the monitor and debug tabs.
        /// </summary>
        private void StandBy()
        {
            device.SetStandBy();
        }

        /// <summary>
        /// Shared by the Inhibit buttons on both tabs.
        /// </summary>
        private void Inhibit()
        {
            device.SetInhibit();
        }

        private void Set2Phase()
        {
            // The mode change needs a Yes. The message says the new mode applies only after Save
            // Config and a restart of the supply.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + System.Environment.NewLine + System.Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        /// <summary>
        /// Shared by the OVP buttons on both tabs.
        /// </summary>
        private void SetOVP()
        {
            device.SetOVP();
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Every text change tries to parse the address as a byte. Anything other than a whole
        /// number from 0 to 255, including an empty box mid-edit, throws and is ignored, and
        /// SetAddressForGUI is not called.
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
        /// Sets the tab now and once more through the dispatcher at Render priority. The queued
        /// assignment runs after this call returns and after any queued work of higher priority, so
        /// it overrides a selection made by that work.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(
              System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
              {
                  tcDeviceControlTabs.SelectedIndex = bIdx;
              }));
        }

        /// <summary>
        /// In the default unchecked context, a SelectedIndex of -1 (no tab) comes back as 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Both Save Config buttons show the same prompt and call SaveControlConfiguration on Yes.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Invokes an empty delegate synchronously at Background priority. The call returns only
        /// after the dispatcher has run all queued work of higher priority, such as rendering and
        /// input.
        /// </summary>
        public void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => { }));
        }

        // Monitor tab charts
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The X axis moves only when the sample count passes its maximum: the maximum becomes
            // the count, and the minimum trails it by the chosen window. With "10 min", a count of
            // 601 against a maximum of 600 makes the axis 1 to 601. A null Maximum makes the
            // comparison false, so nothing changes.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            // The Y maximum only grows: a value above it sets it to 1.2 times that value, so 230
            // against the starting 10 gives 276. This method never lowers it.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same scrolling and growth rule as chart 1, using chart 2's range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same rule again, for chart 3 and its range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting Maximum to null on the series' dependent axis hands its upper bound back to the
        /// charting toolkit's automatic range.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        #region Monitor charts

        /// <summary>
        /// Item k (k ≥ 1) charts read-back value k − 1, so item 8 maps to index 7, the "Vout [V]"
        /// row. The X axis restarts at 0 and ends at the current window. The Y axis takes that
        /// row's label as its title and a starting maximum of 10, which UpdateChart1Axis can raise.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else // Monitor turned off
            {
                // "Off" (item 0) passes source -1 with false, which switches the chart's source
                // off, and clears the axis title. The axes and series length are left as they
                // were.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                // Same as chart 1, for chart 2, with index k − 1 passed as a short.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else // Monitor turned off
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }

            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                // Same as chart 1, for chart 3.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else // Monitor turned off
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }

            GC.Collect();
        }

        /// <summary>
        /// The SelectedIndex check skips the event raised when the selection is cleared. The window
        /// is 60 × minutes, so "30" gives 1800. The X maximum moves to keep the current minimum,
        /// and the device series length changes to match.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + (uiChart1AxisXRange);
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Chart 2 uses the same calculation, so "60 min" gives 3600.
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + (uiChart2AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + (uiChart3AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        #endregion Monitor charts

        /// <summary>
        /// The path is picked in a save dialog and the file is created at once. File.Create makes
        /// an empty file, truncating an existing one, and the handle is closed straight away. Only
        /// a path that then exists goes into the log-file box, which Enable Log requires.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Open file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            bool? isOpen = saveFileDialog.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            if (isOpen == true)
            {

                // Create a file if user selected it
                try
                {
                    System.IO.File.Create(saveFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (System.IO.File.Exists(saveFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                tbTabInfoLogFile.Text = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Toggle keyed on the button caption. Enabling needs the file named in the box to exist
        /// and always logs as "CSV". While logging, the path box and Browse are disabled, so the
        /// path cannot change under a running log; disabling passes the same path with false.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToString(btnTabInfoEnableLog.Content) == "Enable Log")
            {
                if (System.IO.File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    // Log to csv file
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
        /// Opens an edit dialog for the double-clicked EEPROM row. The handler returns early if the
        /// sender is not an items control, or if the click is not inside any row container.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender == null || !(sender is ItemsControl) || e.OriginalSource == null || !(e.OriginalSource is DependencyObject))
                return;

            // get the control that raised this events
            var container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

            //get the item on which the double click event was raised
            if (container == null || container == DependencyProperty.UnsetValue)
            {
                return;
            }

            //add condition for if item is not null or empty and if the double click event was raised on it
            if (((ItemsControl)sender).ItemContainerGenerator.ItemFromContainer(container) != null && (Int16)lvTabEepromEepromData.SelectedIndex > -1)
            {
                // Index of the clicked row, saved before the selection is cleared on the next
                // line.
                Int16 iSelected = (Int16)lvTabEepromEepromData.SelectedIndex;

                // reset the selected item
                lvTabEepromEepromData.SelectedIndex = -1;

                // The dialog receives the row's address and its value as decimal, hex and ASCII
                // strings from EepromData.EepromContent.
                winEepromDataChange winChange = new winEepromDataChange(device.EepromData.EepromContent[iSelected].sAddress, device.EepromData.EepromContent[iSelected].sValDec, device.EepromData.EepromContent[iSelected].sValHex, device.EepromData.EepromContent[iSelected].sValAscii); 

                // Left and Top come from the mouse position measured relative to the main window.
                winChange.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                winChange.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                if (winChange.ShowDialog() == true)
                {
                    // tbDec is parsed as a byte (0 to 255); other text shows a warning. It is
                    // written to the selected row only when the dialog returns true.
                    try
                    {
                        device.UpdateEepromData(Convert.ToByte(winChange.tbDec.Text), (byte)iSelected);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates or truncates the chosen file and checks that it exists, then lets
        /// ExportEepromTable write it. A false result shows the format checklist; cancelling the
        /// dialog returns at once.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

            // Return if user closed file manager without selecting a file
            if (saveFileDialog.ShowDialog() == false)
            {
                return;
            }

            // Create a file if user selected it
            try
            {
                System.IO.File.Create(saveFileDialog.FileName).Close();
            }
            catch
            {
                MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (System.IO.File.Exists(saveFileDialog.FileName) == false)
            {
                MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (device.ExportEepromTable(saveFileDialog.FileName) == true)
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
                return;
            }
        }

        /// <summary>
        /// Import mirrors export, using an open dialog held in a variable named saveFileDialog. It
        /// checks that the file exists and asks Yes/No before ImportEepromTable is called.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.Title = "Open file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

            // Return if user closed file manager without selecting a file
            if (saveFileDialog.ShowDialog() == false)
            {
                return;
            }

            if (System.IO.File.Exists(saveFileDialog.FileName) == false)
            {
                MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show("Do you want to reload eeprom table ?", "Question",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {

                // A false result shows the same checklist as export.
                if (device.ImportEepromTable(saveFileDialog.FileName) == true)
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
                    return;
                }
            }
        }
    }
}
