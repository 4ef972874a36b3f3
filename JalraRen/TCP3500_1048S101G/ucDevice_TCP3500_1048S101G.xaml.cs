/*
 * Builds the WPF panel for one TCP3500_1048S101G device and connects its tabs (info, monitor,
 * debug, EEPROM, calibration, upload) to a Device_TCP3500_1048S101G object. The parameterized
 * constructor stores that device. The Loaded handler then calls Initialize to set the DataContext
 * and chart sources, and builds the StatusBit, CalibrationVal and ReadBackValue arrays, whose
 * constructors install the bindings to DevReadBackData as a side effect. Button and combo handlers
 * parse user text and forward it to device methods, usually showing a message box when parsing
 * fails. Several pieces of state are shared: the read state lives in the captions of the two Read
 * buttons, the chart X windows live in the uiChartNAxisXRange fields, and the read interval and
 * voltage setpoint are copied between tabs. Public methods such as UpdateChart1Axis,
 * UpdateStatusLog and UpdateProgressBar let outside code move the chart axes and report upload
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_1048S101G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1048S101G : UserControl
    {
        #region  --- Globals ---

        /// <summary>
        /// Visible X width of chart 1 in seconds, computed as the selected minutes times 60. It
        /// stays 0 until the range combo gets a selection. It is passed to SetSeriesLength and used
        /// as the X Maximum whenever a series is chosen or reading starts.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        /// <summary>
        /// Chart 2's X width in seconds. It follows the same rule as chart 1 and is set only by
        /// chart 2's range handler.
        /// </summary>
        public ushort uiChart2AxisXRange = 0;
        /// <summary>
        /// Chart 3's X width in seconds. It is set only by chart 3's range handler and is reapplied
        /// as a series length when the read interval changes or reading starts.
        /// </summary>
        public ushort uiChart3AxisXRange = 0;

        /// <summary>
        /// Device this panel drives. Only the parameterized constructor assigns it, and Initialize
        /// and the Loaded handler dereference it at once, so it must be set before the control
        /// loads.
        /// </summary>
        public Device_TCP3500_1048S101G device = null;
        /// <summary>
        /// Calibration sub-control. It is created once by the Loaded handler, which skips creation
        /// when this is already non-null, so repeated Loaded events do not add a second copy to the
        /// grid.
        /// </summary>
        public ucCalibration_TCP3500_1048S101G calib = null;

        #region --- Debug And Status Bit Locations ---
        /// <summary>
        /// Debug tab indicators, one per shown bit of uiaDebugStatusWords. Bits 0 to 47, 59 and 60
        /// have entries, and bits 48 to 58 have none.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        #endregion 
        #region --- Monitor And Status Bit Locations ---

        /// <summary>
        /// Minutes offered by the three X-range combos. The range handlers and UpdateChartNAxis
        /// index this array with the combo's SelectedIndex, so the combo items and this array must
        /// stay in the same order. Every entry must also parse as a UInt16, and times 60 it must
        /// stay within the ushort range.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };
        /// <summary>
        /// Monitor tab indicators for bits 0 to 7 of uiStatusWord. Only bit 4 uses the non-inverted
        /// converter.
        /// </summary>
        private StatusBit[] saStatusBits;

        /// <summary>
        /// Error indicators drawn from two properties: bits 2 to 10 of uiErrorIndicator1 and bits 0
        /// to 2 of uiErrorIndicator2. Each entry carries its own binding path.
        /// </summary>
        private StatusBit[] saErrorBits;

        /// <summary>
        /// Warning indicators for bits 7, 8 and 11 of uiWarningIndicator.
        /// </summary>
        private StatusBit[] saWarningBits;

        #endregion
        #region --- Calibration Values ---

        /// <summary>
        /// Public array in which entry i holds the box, label and default for calibration constant
        /// i. Both the write-all and write-default handlers use the array index as the constant
        /// index.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        #endregion
        #region --- Read Back Values ---

        /// <summary>
        /// Monitor value boxes. Their order defines the chart selection combo items (after "Off")
        /// and the Y-axis titles. Entry i takes its name from device.saMonitorReadBackValues[i] and
        /// matches series source index i.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        #endregion 

        #endregion

        #region --- struct ---

        /// <summary>
        /// This ties a rectangle's Fill to one bit of a bound status property through a converter.
        /// The bit index is passed as the converter parameter string, and the inverted flag chooses
        /// StatusToColorInverted.
        /// </summary>
        private struct StatusBit
        {
            /// <summary>
            /// Rectangle, label and Binding of one indicator are kept together, but after
            /// construction nothing in this class reads them again. The indicator keeps working
            /// through the binding installed on the rectangle.
            /// </summary>
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// All wiring happens in the constructor: it sets the label text, picks the converter
            /// and binds Fill. Creating the array entry is therefore the only step an indicator
            /// needs.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The label text is set once here. Labels with trailing spaces, such as "Error ",
                // are shown as given.
                lBit.Content = _sLabel;
                bind = new Binding();
                // Normal entries use StatusToColor and inverted entries use StatusToColorInverted.
                // The colour a set or cleared bit gets is decided inside those converter classes.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index reaches the converter as a string, so bit 59 arrives as "59". The
                // same converter class can then serve every bit of a word-array or single-word
                // property.
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay makes the rectangle reflect the property only. Clicking a debug rectangle
                // goes through a separate mouse handler, never through this binding.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding path resolves against the inherited DataContext, which Initialize
                // sets to DevReadBackData.
                _recBit.SetBinding(Shape.FillProperty, bind);
            }
        };

        /// <summary>
        /// This binds a text box to one read-back property. sValueName is the name the device uses
        /// for that value in chart selection.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            /// <summary>
            /// sLabel and sValueName are stored apart because they serve different readers: the
            /// chart selection handlers read sLabel for Y-axis titles, while the Loaded handler
            /// fills the selection combos with sValueName.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                // Add Text Binding
                bind = new Binding();
                // The path is relative to the inherited DataContext. For example, "uiVout"
                // resolves to the uiVout property of DevReadBackData once Initialize has run.
                bind.Path = new PropertyPath(_sBindingSource);
                // OneWay means text typed into a value box never reaches the read-back data. The
                // next property change notification overwrites it.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        };

        /// <summary>
        /// This pairs a label and editable box with a fixed default. The default is shown in its
        /// read-only box when the entry is built.
        /// </summary>
        public struct CalibrationVal
        {
            /// <summary>
            /// Editable box whose text the calibration write handlers parse as a UInt16. Text
            /// outside 0 to 65535 or text that is not a number is rejected there.
            /// </summary>
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            /// <summary>
            /// The default is kept as a number, so the write-default handler sends it without
            /// reading any text box. What the user types cannot change it.
            /// </summary>
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue,
                string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        };
        #endregion

        #region --- Class Functions And Definitions ---

        #region ---functions

        /// <summary>
        /// Parameterless constructor. It only builds the visual tree and leaves device and calib
        /// null, so device must be assigned before the control's Loaded event.
        /// </summary>
        public ucDevice_TCP3500_1048S101G()
        {
            InitializeComponent();
        }
        /// <summary>
        /// used for intiviual constructor for dynamic instance creation
        /// </summary>
        /// <param name="devTCP"></param>
        /// <param name="sDevName"></param>
        /// <param name="bDevId"></param>
        /// <param name="bDevAddress"></param>
        public ucDevice_TCP3500_1048S101G(Device_TCP3500_1048S101G devTCP,string sDevName,byte bDevId,byte bDevAddress)
        {
            // Only devTCP is stored. The address box is then filled from device.bDevAddr, and the
            // first tab is selected.
            InitializeComponent();
            
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // The first tab is selected before Initialize walks through all the tabs.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Only a master licence sees the EEPROM write, import and export controls.
            if (!License.isMasterLicense)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Public, and called by the Loaded handler each time the control loads. It needs device,
        /// device.DevReadBackData, device.EepromData and the first three entries of
        /// device.saChartSeries to be non-null.
        /// </summary>
        public void Initialize()
        {
            // All tab bindings resolve against DevReadBackData through this DataContext.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // All six tab headers are collapsed, so the user cannot switch tabs by clicking. The
            // visible tab is chosen only through SelectedIndex, for example through SelectTab.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;
            // A null Background removes the TabControl's own fill, so whatever lies behind the
            // control shows through.
            tcDeviceControlTabs.Background = null;
            // The EEPROM list view gets its own DataContext, the device's EepromData, instead of
            // the tab-wide read-back data.
            lvTabEepromEepromData.DataContext = device.EepromData;
            // The upload address list shows DevicesConnectedList directly, so it reflects whatever
            // that collection reports as it changes.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;
            // Go through all tabs once, then back to the first one
            tcDeviceControlTabs.SelectedIndex = 0;
            // Selecting every tab once makes WPF build each tab's content, so the controls on tabs
            // the user has not opened yet are realized. The loop then returns to the first tab.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            // The walk ends on index 0, so after Initialize the first tab is the visible one.
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is removed from and
        /// re-added to the visual tree. Initialize, the image and the indicator arrays are redone
        /// each time. The Items.Count and calib null checks keep combos and the calibration control
        /// from being filled twice.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs first, so the DataContext and chart sources are in place before the
            // indicators below create their bindings.
            Initialize();

            // The cast expects ReturnImage to produce a BitmapImage. Any other ImageSource type
            // would throw InvalidCastException here.
            BitmapImage bi = (BitmapImage)Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048s101g);
            imgTabInfoDeviceImage.Source = bi;

            //Tab Montor Combo Box Initialization
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // Setting index 0 raises SelectionChanged, so the first read interval is applied to
            // the device during load through the monitor handler, which also copies the item to
            // the Debug combo.
            cbTabMonitorReadInterval.SelectedIndex = 0;
            // Both combos take their items from the same GetReadIntervals source. This lets the
            // two handlers copy SelectedItem between them and find the same item.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            // Debug status bits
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
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords", 60)
            };

            // Monitor status bits
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7)
            };

            // Bits 0 and 1 of uiErrorIndicator1 have no indicator. The same array also carries the
            // second error word.
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),

                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
            };

            // Only three warning bits are shown, and all of them use the inverted converter.
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };

            // Calibration values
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
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2")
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
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName)
            };

            // axisX range combobox init.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // The Items.Count guard keeps a repeated Loaded event from adding the range
                // entries a second time.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // Each item is the minute string plus " min", so "10" shows as "10 min". The
                    // range handler never parses this text and indexes sAxisXRangeInMinutes
                    // instead.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Selecting index 1 raises SelectionChanged, which sets uiChart1AxisXRange.
                // Without it the range stays 0 until the user picks a value.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Chart 2's range combo is filled the same way. Its default index 1 also raises
            // SelectionChanged and sets uiChart2AxisXRange to 600.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            // Chart 3's range combo is filled the same way, so uiChart3AxisXRange becomes 600
            // through its handler.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // The selection combos must be filled after saReadBackValues exists, because their
            // items come from its sValueName fields.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Entry 0 is "Off", so entry i+1 maps to saReadBackValues[i]. The selection
                // handlers subtract 1 on this assumption.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Index 0 ("Off") raises SelectionChanged. The else branch of the selection
                // handler then disables chart 1's series and clears its Y title.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            // Chart 2's selection combo gets the same "Off" plus value list and starts on "Off".
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            // Chart 3's selection combo is built the same way. All three combos therefore share
            // one index mapping to saReadBackValues.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            //Tab Info
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            //Calibration tab
            if (calib == null)
            {
            // The calibration control receives this panel as its constructor argument.
            calib = new ucCalibration_TCP3500_1048S101G(this);
            // The calibration control takes the second column and row of the calibration grid,
            // beside the fixed table.
            Grid.SetColumn(calib, 1);
            // Row and column are attached properties, so they must be set before or after Add.
            // Either way, they take effect when the grid arranges its children.
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
           

        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        #endregion

        #endregion

        #region --- GUI Functions ---

        /// <summary>
        /// Address reset asks for confirmation because it changes the device's bus address.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes calls ResetAddress. No, or closing the box, leaves the address unchanged
            // and the address box untouched.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Sets a new bus address, then rebuilds the upload list around it, so uploads target the
        /// device under its new address.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetAddress gets a UInt16 parsed from the new address box. Empty or non-numeric
                // text, or text above 65535, throws before anything is sent and lands in the
                // catch.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // The upload list is replaced by the single new address.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                // Also Change Address In Upload List
                device.ClearDeviceToUploadList();
                // The address box is parsed again, this time as a Byte. A parse failure here shows
                // the same warning as a failure in the UInt16 step above.
                device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            // Only asks the device to read the firmware revision. Where the result appears is
            // decided by the device.
            device.ReadFWrevision();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that does not parse as a byte is ignored, and the device keeps its previous
                // GUI address.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only picks and creates the log file. Logging starts in the Enable Log handler, which
        /// checks the file exists and then passes the path to EnableLog.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set title and filter for file extension
            dlg.Title = "Open file";
            // The filter offers CSV, XLSX and all files, but the Enable Log handler always passes
            // "CSV" as the format, whichever extension is chosen.
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // The text goes to the upload tab's status log and is appended before the dialog
            // result is checked, so it also appears when the user cancels.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                // Creates file sice it doesn't exist
                try
                {
                    // File.Create truncates an existing file to zero length, so choosing an
                    // existing log file empties it. Close releases the handle at once, so the file
                    // can be opened again later.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Only a path that exists after creation is copied into the log path box. Enable
                // Log later checks existence again.
                if (!System.IO.File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The caption is the logging state: "Enable Log" means logging is off. Renaming the
            // caption would break this check.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging needs an existing file, so a path typed by hand must already exist.
                if (System.IO.File.Exists(tbTabInfoLogFile.Text))
                {
                    // After EnableLog starts, the path box and Browse button are disabled so the
                    // path cannot change while logging is on. The else branch turns them back on.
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
                // Disabling passes false with the same path and format, then restores the caption,
                // tooltip and label to their off state.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        /// <summary>
        /// Both Save Config buttons, on Monitor and Debug, show the same prompt and call
        /// SaveControlConfiguration.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo,
                  MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Debug Read, Monitor Read turns broadcast off and enables the static serial
            // communication before ReadBackEnable toggles the read state. It does this on both
            // start and stop.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048S101G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Numeric entries and the named first and last entries of device.sReadIntervals are told
        /// apart by whether Convert.ToUInt16 succeeds. Named entries land in the catch.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected item is converted as is. For example, an item "500" gives 500,
                // which goes to the device unchanged, while the custom box is multiplied by 1000
                // in ReadBackEnable.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Assigning the same item to the other combo raises no further SelectionChanged,
                // so the two handlers do not bounce back and forth.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // Changes Serie Size (Is Function Because Ustimer Must Be Stopped While Changing Chart Series And Axis).
                device.SetSeriesLength(1, uiChart1AxisXRange);
                // Series lengths are reapplied with the current X ranges. A range still at 0 is
                // passed through as 0.
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // A numeric choice locks the custom box, so ReadBackEnable then takes the interval
                // from the combo text.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // Convert.ToUInt16 fails for non-numeric entries. The first and last entries of
                // sReadIntervals are named choices. The first stops periodic reads. The last also
                // enables the custom interval box.
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                // User has selected custom interval enable textbox for selection             
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    // Custom also sends 0 for now. The actual interval comes from the custom box,
                    // in seconds, when Read is pressed.
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }
            // This runs after both the numeric and the named-entry paths, so the Debug combo
            // always follows the Monitor combo.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Monitor and Debug inhibit buttons share this helper, so both tabs send the same
            // command.
            Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // StandBy is reached from this button and from the Debug tab's stand-by button.
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Set2Phase asks for confirmation before it calls the device, unlike the stand-by and
            // inhibit helpers.
            Set2Phase();
        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            // OVP is set without any prompt from either tab.
            SetOVP();
        }
                       
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            //  v1.1.10 - Added the cler error message box
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo,
                  MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // The prompt speaks of all connected devices, but the single call goes to this
                // panel's device object, which decides how far the command reaches.
                device.ClearErrors();
            }
        }

        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value would throw for an indeterminate box. Checked is raised only for
            // true, so this check passes whenever the handler runs.
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                // The combo's DataContext is cleared before its items are refilled from the
                // current port names.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.DataContext = null;
                // The port list is reassigned from COMport.GetPortNames each time the box is
                // checked, rather than kept from load.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                // A first port is preselected only when there is one. With no ports the combo
                // stays empty, but Connect is still enabled.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.SelectedIndex = 0;
                // bEnable2ndCOM tells the device that a second port is in use. It is cleared again
                // on uncheck.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }

        }

        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                // The combo and Connect button are disabled first. An open second port is then
                // closed and its caption reset, so the port is not left open behind disabled
                // controls.
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;

                btnTabMonitoConnect2ndCOM.IsEnabled = false;

                // Closes Com Port If User Uncheckes Enable Check Box
                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }

            }
        }

        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // The button caption follows the port state, but the branch is chosen from
            // COMport2.Connected, so a caption and port out of step still take the right branch.
            if (COMport2.Connected == false)
            {
                // The port name comes from the combo's Text, that is the shown entry. The baud
                // rate is copied from the primary port.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                // The second port always uses the primary port's baud rate.
                COMport2.BaudRate = COMport.BaudRate;

                // The caption becomes "Disconnect" only when connect returns true. A failed
                // connect leaves it at "Connect" without a message.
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

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "Off". Any higher index maps to saReadBackValues[index - 1].
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // For example, picking the third value (combo index 3) passes source 2, and true
                // switches the series on.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                
                // Adds axis to chart if there was no lines from the beginning.
                axisTabMonitorChart1AxisX.Minimum = 0;
                // Resetting the X window to 0..range starts a newly selected series at the left
                // edge.
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                // The Y-axis title comes from the read-back value at the same offset used for the
                // series source. This only works while the combo order matches saReadBackValues.
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // The Y Maximum starts at 10 for every newly chosen series. UpdateChart1Axis
                // raises it only when a larger peak arrives.
                axisTabMonitorChart1AxisY.Maximum = 10;

                // The series length is reapplied with chart 1's current window, so the new series
                // uses the same X width as the axis set just above.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // With "Off" selected the index is 0, so -1 is passed as the source together with
                // false to disable the series. The short cast keeps the -1, which the byte cast in
                // the enabled branch would not.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // GC.Collect forces a blocking full collection on the UI thread after every selection
            // change, including a change back to "Off".
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1's selection handler, applied to chart 2's series, axes and range
        /// field.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                 // Chart 2 casts to short in both branches. For indexes above 0 this gives the
                 // same source number as the byte cast used for chart 1.
                 device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                
                 // Adds axis to chart if there was no lines from the beginning.
                 axisTabMonitorChart2AxisX.Minimum = 0;
                 axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                 // The Y title for chart 2 reads sLabel from the same offset that was just passed
                 // as the source.
                 axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                 axisTabMonitorChart2AxisY.Maximum = 10;

                 device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                // With "Off" selected this passes -1 and false, disabling chart 2's series.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1's selection handler, applied to chart 3.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                // Adds axis to chart if there was no lines from the beginning.
                axisTabMonitorChart3AxisX.Minimum = 0;
                // The X window restarts at 0..uiChart3AxisXRange, so a series chosen mid-run
                // starts at the left edge.
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange; 
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                // "Off" passes -1 with false and clears chart 3's Y title.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. That case is skipped so the minutes
            // array is never indexed with -1.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Minutes become seconds for the X axis. Index 1 ("10") gives 600, which matches
                // the Maximum of 600 set in XAML. The largest entry, "60", gives 3600, which fits
                // in a ushort.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Maximum is set from the current Minimum plus the new width, so a window already
                // scrolled by UpdateChart1Axis keeps its left edge. For example, Minimum 100 with
                // 30 min gives Maximum 1900.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                // The device receives the same width in seconds as the series length for chart 1.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Same conversion for chart 2. For example, "60" gives 3600 seconds.
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                // Chart 2's window keeps its current Minimum and only the width changes.
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Same conversion for chart 3. For example, "1" gives 60 seconds.
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                // Chart 3's window keeps its left edge, and only its right edge moves with the new
                // width.
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        private void tbTabMonitorCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens and parses a hex file into a new bootloader object held by the device. The upload
        /// and break handlers use that object later.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // sErrorMessage is filled by OpenHexFile on both paths. On success its text is
            // appended to the log.
            string sErrorMessage;
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            // CheckFileExists makes the dialog refuse names that do not exist, so the handler only
            // ever gets existing paths.
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // This line is appended even if the dialog is cancelled. A later success or fail
            // message completes it.
            tbTabUploadStatusLog.AppendText("Opening file...");
            // Browse sets bBroadCastEnabled to true itself, whatever the Broadcast checkbox shows.
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1048S101G();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sErrorMessage))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sErrorMessage);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new broadcast bootloader replaces any earlier one, so browsing again
                    // discards a previously parsed file even when the new file fails to parse.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048S101G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile returns true on success and reports through its out string. Only
                    // success updates the path box.
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sErrorMessage))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sErrorMessage);
                    }
                    else
                    {
                        // On failure the status line ends with the fail text, and a message box
                        // follows. tbTabUploadBrowse keeps the last successfully opened path.
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
              
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // An empty upload list stops here, before any confirmation or stopping of traffic.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!",
                    "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Every device stops its traffic and the shared transmit buffer is reset
                    // before the upload. The 100 ms pause lets any bytes still in transit clear.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        // ResetTxBuffer is a static call, so each pass of the loop resets the same
                        // shared buffer. It runs once per device in DevList.
                        SerialCom_TCP3500_1048S101G.ResetTxBuffer();
                    }
                    System.Threading.Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again here in case Monitor Read or
                    // the Broadcast box turned it off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        // The bootloader gets the log box, progress bar and break button so it can
                        // report progress and stop on request.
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

                    // RunUpload is called only after the bootloader has its log box, progress bar
                    // and break button, so it can report from its first step.
                    device.RunUpload();
                }
            }
            else
            {
                // The message is shown when the device reports zero entries in its upload list.
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the on-screen status log. Files and the bootloader are not affected.
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again before
            // BreakUpload chooses, in case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            device.BreakUpload();
        }

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox only sets the flag. Browse, Upload and Break set it to true again
            // themselves.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the flag here lasts only until the next Browse, Upload or Break click sets
            // it again.
            device.bBroadCastEnabled = false;
        }
   
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Addresses above 127 are ignored without a message. Non-numeric text and values
                // over 65535 reach the catch.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    // The text is parsed a second time, as a Byte. This handler does not check for
                    // duplicates, so that rule is left to AddDeviceToUploadList.
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            // Empties the device's upload list. The Set Address handler also calls this before
            // adding the new address.
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            // Starts a bus search on the device. Found addresses reach the upload list through
            // DevicesConnectedList if the device adds them there.
            device.SearchBus();
        }

        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 0 to 4 and bit 15 come from checkboxes. All other bits stay false, as the
            // "Unlisted bits are 0" label states.
            bool[] baControlWord = new bool[16];

            // IsChecked.Value throws for an indeterminate checkbox, so these boxes need to stay
            // two-state for the handler to run.
            baControlWord[0] = cbTabUploadControlWord0.IsChecked.Value;
            baControlWord[1] = cbTabUploadControlWord1.IsChecked.Value;
            baControlWord[2] = cbTabUploadControlWord2.IsChecked.Value;
            baControlWord[3] = cbTabUploadControlWord3.IsChecked.Value;
            baControlWord[4] = cbTabUploadControlWord4.IsChecked.Value;
            baControlWord[15] = cbTabUploadControlWord15.IsChecked.Value;

            // With the all-devices box checked, the word is sent only after a Yes answer. No sends
            // nothing.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?",
                        "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreteControlWordForAllDevices(baControlWord, true);
                }
            }
            else
            {
                // The single-device path shows an OK-only box with an Error icon, and then sends
                // the word anyway.
                MessageBox.Show("Control Word set only to one device ",
                          "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                // Passing false sends the control word to one device only.
                device.CreteControlWordForAllDevices(baControlWord, false);
            }
        }

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parse errors, an indeterminate save checkbox (the bool cast throws) and any
                // exception from SetOutputVoltage all land in the same catch with the voltage
                // message.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), (bool)cbTabUploadSaveVoutToEeprom.IsChecked);

                // The setpoint is copied to the other tabs' boxes only after SetOutputVoltage
                // succeeds.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // The other two tabs' setpoint boxes are copied, so all three show the last value
                // sent.
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;


                // Only this tab's Vout handler writes to the status log. The 1 adds a newline
                // after the text.
                UpdateStatusLog("Vout Has Been Set to All Devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers a synchronous read. The UI thread is blocked until ReadEeprom
            // returns.
            Mouse.OverrideCursor = Cursors.Wait;
            // ReadEeprom runs on the UI thread, and the cursor returns to an arrow after it
            // returns.
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The argument is true when the customer-only radio button is checked. The result of
            // WriteEeprom chooses which message follows.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The cursor is restored after either message box closes.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short iSelectedIdx;
            ItemsControl parentItemsControl = sender as ItemsControl;
            // sender is the list view itself, so ContainerFromElement climbs from the clicked
            // element to its row container.
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            // A double click on the header or empty area has no item container and is ignored.
            if (parentItemsControl == null || originalSource == null) return;

            // get the UIElement (container) for the clicked child
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            // ContainerFromElement returns null when the click is not inside a row. The UnsetValue
            // check covers a container that cannot be resolved.
            if (container == null || container == DependencyProperty.UnsetValue) return;

            // ask the container for the actual item
            object item = parentItemsControl.ItemContainerGenerator.ItemFromContainer(container);
            if (item != null)
            {
                // The row used comes from SelectedIndex, not from the item found above. With no
                // selection, the click does nothing.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {

                    iSelectedIdx = (short)lvTabEepromEepromData.SelectedIndex;
                    // The index is saved, then the selection is cleared so the same row can be
                    // double-clicked again.
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // The dialog gets the row's address and its decimal, hex and ASCII strings.
                    // Only its tbDec text is read back afterwards.
                    winEepromDataChange newWin = new winEepromDataChange(device.EepromData.EepromContent[iSelectedIdx].sAddress,
                        device.EepromData.EepromContent[iSelectedIdx].sValDec,
                        device.EepromData.EepromContent[iSelectedIdx].sValHex,
                        device.EepromData.EepromContent[iSelectedIdx].sValAscii);
                    // Position to mouse position
                    newWin.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    newWin.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    Nullable<bool> dialogResult = newWin.ShowDialog();
                    // Only a true result writes. Cancel or closing gives false or null and leaves
                    // the data unchanged.
                    if (dialogResult == true)
                    {
                        // Text that is not 0 to 255 shows a warning.
                        try
                        {
                            // The row index becomes the EEPROM position. For example, editing row
                            // 10 to "200" calls UpdateEepromData(200, 10).
                            device.UpdateEepromData(Convert.ToByte(newWin.tbDec.Text), (byte)iSelectedIdx);
                        }
                        catch
                        {
                            MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the device's EEPROM table to CSV after first creating or truncating the chosen
        /// file.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set filter for file extension and default file extension 
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // Creates file sice it doesn't exist
                try
                {
                    // File.Create truncates an existing file before ExportEepromTable writes it,
                    // so a failed export can leave the file empty.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!System.IO.File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // ExportEepromTable returns false on failure. The message then lists the
                    // likely causes.
                    if (device.ExportEepromTable(dlg.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Set filter for file extension and default file extension 
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {

                // The existence check runs again after the dialog and guards against the file
                // vanishing between selection and read.
                if (!System.IO.File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // A second confirmation is asked before the device's table is replaced from
                    // the file.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(dlg.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }
        
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // Reads all calibration constants from the device. Where they appear is decided by the
            // device.
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every value is checked before any constant is sent.
                for (int idx = 0; idx < saCalibrationVals.Length; idx++)
                {
                    // The parsed value is discarded, because this loop only validates. For
                    // example, one entry of "70000" fails, and none of the 16 constants is sent.
                    Convert.ToUInt16(saCalibrationVals[idx].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int idx = 0; idx < saCalibrationVals.Length; idx++)
            {
                // The array index is the constant index on the device, so saCalibrationVals
                // order must match it.
                device.WriteCalibrationConst((ushort)idx, Convert.ToUInt16(saCalibrationVals[idx].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Writes the constants already on the device to its EEPROM. No text box is read here.
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // The defaults are the fixed values given in the CalibrationVal entries, not what the
            // text boxes show.
            for (int idx = 0; idx < saCalibrationVals.Length; idx++)
            {
                // Sends each fixed default with its array index. For example, constant 3 gets 600
                // and constant 12 gets 2500.
                device.WriteCalibrationConstDefault((ushort)idx, Convert.ToUInt16(saCalibrationVals[idx].uiDefaultValue));
            }
        }
            
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each per-constant button parses only its own box and writes a single constant index.
        /// Text that fails to parse sends nothing and shows a message.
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
                // Constant index 1, same pattern as constant 0.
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
                // Constant index 2, parsed from box 2.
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
                // Constant index 3, parsed from box 3.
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
                // Constant index 4, parsed from box 4.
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
                // Constant index 5, parsed from box 5.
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
                // Constant index 6, parsed from box 6.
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
                // Constant index 7, parsed from box 7.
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
                // Constant index 8, parsed from box 8.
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
                // Constant index 9, parsed from box 9.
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
                // Constant index 10, parsed from box 10.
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
                // Constant index 11, parsed from box 11.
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
                // Constant index 12, parsed from box 12.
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
                // Constant index 13, parsed from box 13.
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
                // Constant index 14, parsed from box 14.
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
                // Constant index 15, the last entry of saCalibrationVals.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // ClearEeprom is called at once, without a confirmation prompt.
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same setpoint call as the Upload tab's, using this tab's save checkbox. No
                // status log line is written.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);

                // After a successful send, the Upload and Debug setpoint boxes are updated to
                // match.
                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo,
                  MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Same prompt and call as the Monitor tab's Save Config button.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // Debug stand-by reaches the same helper as the Monitor tab's button.
            StandBy();
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A non-numeric interval selected here stops endless reading instead of enabling
                // the custom box.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Copying the item to the Monitor combo raises its handler only when the selection
                // actually changes. That handler then applies the interval through
                // SetMonitorReadInterval.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // Unlike the Monitor handler, this path writes ulReadInterval directly and also
                // clears bReadEndless. It does not touch the custom box.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Debug uses the same confirmed Set2Phase helper as Monitor.
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // A single device call puts every connected unit into stand-by, with no confirmation.
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Same inhibit helper as the Monitor button.
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Debug Read goes straight to ReadBackEnable, without the broadcast and serial steps
            // Monitor Read adds.
            ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            //  v1.1.10 - Added the cler error message box
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo,
                  MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Same confirmed ClearErrors call as on the Monitor tab.
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            // Same OVP helper as on the Monitor tab.
            SetOVP();
        }

        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click toggles this bit on the device. Bits below 32 have no handler and are read
            // only.
            device.ChangeStatusWordBit(32);
        }

        /// <summary>
        /// Each handler passes its own bit index. The rectangle's colour changes only when the next
        /// read-back updates uiaDebugStatusWords through the OneWay binding.
        /// </summary>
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
                // Same setpoint call as the other tabs. This one uses an Information icon in its
                // error message.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), (bool)cbTabDebugSaveVoutToEeprom.IsChecked);

                // After a successful send, the Upload and Monitor setpoint boxes are updated to
                // match.
                tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void tbTabDebugCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #endregion

        #region --- Button Read Back Pressed Function ---
        /// <summary>
        /// Toggles continuous reading and is shared by both Read buttons. It starts reading with
        /// the parsed interval, or stops it, and keeps both captions and the log button in step.
        /// </summary>
        public void ReadBackEnable()
        {
            // It starts false, so any parse failure below leads to the single-pass branch.
            bool bEnableRead = false;
            // The button captions hold the read state, and both tabs' buttons always carry the
            // same caption. Changing a caption string breaks this check.
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                // The custom box is enabled only after the custom entry is picked in the interval
                // combo, so its state decides where the interval comes from.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom box is in seconds and is converted to milliseconds, so 5
                        // becomes 5000. Combo entries are passed through unchanged.
                        device.SetMonitorReadInterval((uint)(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000));
                        bEnableRead = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bEnableRead = false;
                    }
                }
                else
                {
                    try
                    {
                        // This uses the combo's Text, not SelectedItem. A named entry such as the
                        // first one fails to parse, so it leads to the single-pass branch.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bEnableRead = true;
                    }
                    catch
                    {
                        bEnableRead = false;
                    }
                }
                if (bEnableRead)
                {
                    // The Debug combo's text is set to match, so both tabs show the interval now
                    // in use.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

                    // bReadEndless true asks the device for continuous reading, and both captions
                    // switch to "Stop".
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Changes Serie Size (Is Function Because Ustimer Must Be Stopped While Changing Chart Series And Axis).
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    // Series lengths are reapplied with chart 2's and chart 3's current windows
                    // before reading begins.
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // The log file cannot be switched on or off while reading runs. It is
                    // re-enabled on stop or on a failed start.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // When the interval cannot be parsed, reading is set to a single pass and the
                    // bound values are cleared. ReadDeviceData below still runs.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    // ClearBindingData empties the bound values before the single read below.
                    device.DevReadBackData.ClearBindingData();
                }
              
                // If ReadDeviceData returns false, the buttons revert to "Read" and logging may be
                // enabled again.
                if (!device.ReadDeviceData())
                {
                    // A failed ReadDeviceData shows this message for both the continuous and
                    // single-pass starts.
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                // Stopping asks the device to stop and re-enables the log button. ClearBindingData
                // is not called, so the bound values keep their last readings.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }
        #endregion
        #region --- Self Defined Functions ---

        private void StandBy()
        {
            // Sends stand-by without any prompt.
            device.SetStandBy();
        }

        private void Inhibit()
        {
            // Sends inhibit without any prompt.
            device.SetInhibit();
        }
        private void Set2Phase()
        {
            // Yes only sends Set2Phase. The prompt tells the user that Save Config and a restart
            // are needed before the mode applies.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine
                + "To apply new operation mode click on Save Config and restart of PSU is needed !",
                "Operation Mode",
                MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }
        private void SetOVP()
        {
            // Sends OVP to the device without any prompt.
            device.SetOVP();
        }
        // Access Functions
        public void SelectTab(byte bIdx)
        {
            // The first, immediate assignment changes the tab at once. The queued repeat below
            // reapplies it.
            tcDeviceControlTabs.SelectedIndex = bIdx;
            // The index is set now and again at Render priority. The queued call reapplies the
            // selection after the dispatcher work already waiting, so a later selection change
            // cannot override it.
            App.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx;}), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        public byte GetSelectedTab()
        {
            // With no tab selected, SelectedIndex -1 casts to 255 in an unchecked context.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invoking an empty delegate at Background priority blocks until every dispatcher item
            // of higher priority has run. This lets pending layout, render and binding updates
            // finish inside a long-running handler.
            App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
            new System.Threading.ThreadStart(delegate { }));
        }
        /// <summary>
        /// Public, for code outside this class to move chart 1's window. uiCount is compared
        /// directly with the X Maximum, and uiMaxVal with the Y Maximum.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The window moves only when the count passes the current right edge. Smaller counts
            // leave both edges unchanged.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                this.axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The X window scrolls once the sample count passes the current maximum. For
                // example, a count of 700 with a 10-minute range gives min 100 and max 700.
                this.axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // The Y maximum only ever grows, with 20% headroom. For example, a new peak of 50
                // sets it to 60. Chart1Init resets it to null so the axis autoscales again.
                axisTabMonitorChart1AxisY.Maximum = (uiMaxVal*1.2);
            }
        }
        /// <summary>
        /// Same scrolling and Y growth as chart 1, applied to chart 2's axes.
        /// </summary>
        public  void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                this.axisTabMonitorChart2AxisX.Maximum = uiCount;
                // Reads chart 2's range combo again. This relies on that combo having a selection,
                // which the Loaded handler provides by selecting index 1.
                this.axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            // For example, a peak of 100 above the current Maximum sets it to 120.
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = (uiMaxVal*1.2);
            }
        }
        /// <summary>
        /// Same logic for chart 3, using chart 3's range combo for the window width.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                this.axisTabMonitorChart3AxisX.Maximum = uiCount;
                // For example, a count of 4000 with "60" selected gives Minimum 400 and Maximum
                // 4000.
                this.axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                // The Y Maximum only grows here. Chart3Init returns it to automatic scaling.
                axisTabMonitorChart3AxisY.Maximum = (uiMaxVal*1.2);
            }
        }
        /// <summary>
        /// A null maximum on the dependent axis returns the chart to automatic Y scaling.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 2, reached through its first series' dependent axis rather than the
        /// named Y axis field.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 3's dependent axis.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        public void UpdateStatusLog(string text, byte new_line)
        {
            // A newline is appended only when new_line is exactly 1.
            if (new_line == 1) text += Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            // ScrollToEnd keeps the newest line in view after each append.
            tbTabUploadStatusLog.ScrollToEnd();
        }
        public void UpdateProgressBar(ushort uiVal)
        {
            // The value is assigned unscaled, so the caller passes it in the progress bar's own
            // range.
            pbarTabUploadProgress.Value = uiVal;
        }
        #endregion
    }
}
