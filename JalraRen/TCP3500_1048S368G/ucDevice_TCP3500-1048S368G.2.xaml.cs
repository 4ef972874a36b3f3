/*
 * Drives one power-supply device from a tabbed WPF control with Info, Monitor, Upload, EEPROM,
 * Calibration and Debug pages. The four-argument constructor stores the device object, and every
 * handler and binding here then goes through that object. The Loaded handler calls Initialize,
 * which binds the tabs to the device's read-back data, EEPROM data and chart series. It then
 * builds the StatusBit, ReadBackValue and CalibrationVal wrappers, which attach bindings and
 * labels to the named controls. Most handlers parse a text box with Convert, forward the value to
 * a device method and show a message box when parsing throws. Button captions such as Read/Stop,
 * Enable Log/Disable Log and Connect/Disconnect hold toggle state. Public methods such as
 * UpdateChart1Axis, UpdateStatusLog and UpdateProgressBar let other code push values back into the
 * view.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;

using Microsoft.Win32;

namespace JalraRen.TCP3500_1048S368G
{
    public partial class ucDevice_TCP3500_1048S368G : UserControl
    {
        /// <summary>
        /// Width of chart 1's X window in axis units of 60 per minute, for example 600 for "10
        /// min". The X-range combo handler sets it, and it is passed to SetSeriesLength whenever
        /// the read interval, the chart source or the range changes. On the first Loaded the
        /// read-interval combo is selected before the X-range combos are filled, so any
        /// SetSeriesLength call made then still passes 0.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Chart 2's window width. It follows the same rules as chart 1 and is set by
        /// cbTabMonitorChart2AxisXRange_SelectionChanged.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Chart 3's window width. It follows the same rules as chart 1 and is set by
        /// cbTabMonitorChart3AxisXRange_SelectionChanged.
        /// </summary>
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Debug tab indicators, rebuilt on each Loaded. Building an element is what labels its
        /// Label and binds its Rectangle, so the array must be built for the indicators to show
        /// anything.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Monitor tab status-word indicators. They are bound to uiStatusWord bits 0-7.
        /// </summary>
        StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor tab error indicators. They are bound to two error words, as the comment at their
        /// construction explains.
        /// </summary>
        StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor tab warning indicators. They are bound to selected bits of uiWarningIndicator.
        /// </summary>
        StatusBit[] saWarningBits;
        /// <summary>
        /// Monitor tab value boxes. Their order also fixes the order of the three chart selection
        /// combos, where combo item n shows readback n-1 and its label becomes the Y-axis title.
        /// </summary>
        ReadBackValue[] saReadBackValues;
        /// <summary>
        /// One entry per calibration row. It is public, and the array index is the constant number
        /// that Write All and Write Default send to the device.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// Target of every handler in this control. Only the four-argument constructor sets it.
        /// Initialize and the Loaded handler dereference it straight away, so it must be set before
        /// the control is loaded.
        /// </summary>
        public Device_TCP3500_1048S368G device = null;
        /// <summary>
        /// Calibration helper control. It is created on the first Loaded only and kept, so later
        /// Loaded events do not add a second copy to the grid.
        /// </summary>
        public ucCalibration_TCP3500_1048S368G calib = null;

        /// <summary>
        /// Choices for the three X-range combos, where combo item index equals array index. Each
        /// entry is parsed with Convert.ToUInt16 and multiplied by 60 before a ushort cast. An
        /// entry must therefore be numeric and at most 1092 (1092 × 60 = 65520). A value of 1093
        /// would give 65580, which wraps to 44.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] {"1", "10", "30", "60"};

        /// <summary>
        /// Builds only the XAML tree. device stays null here, and Initialize and the Loaded handler
        /// both read it.
        /// </summary>
        public ucDevice_TCP3500_1048S368G()
        {
            InitializeComponent();
        }

        public ucDevice_TCP3500_1048S368G(Device_TCP3500_1048S368G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Must come first, because the assignments below use the named controls that
            // InitializeComponent creates.
            InitializeComponent();

            device = devTCP;
            // Setting this text raises TextChanged, which passes the address on to
            // SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            // Opens on the Info page.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Only license level 9 can see EEPROM write, import and export and the write-target
            // radio buttons. Read and Clear stay visible at every level.
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Public, so other code can run it again. Each call re-points every data context and items
        /// source and repeats the tab cycling, with no guard against running twice.
        /// </summary>
        public void Initialize()
        {
            // Every binding path in the tabs ("uiVout", "uiStatusWord", "uiaDebugStatusWords" and
            // so on) resolves against DevReadBackData through this inherited DataContext.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Collapsing all six tab items hides the tab headers. Pages are then chosen in code
            // through SelectedIndex, as SelectTab does.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // A null background lets whatever is behind the tab control show through.
            tcDeviceControlTabs.Background = null;

            // Overrides the inherited DevReadBackData context for the EEPROM list, so that list's
            // own bindings resolve against device.EepromData instead.
            lvTabEepromEepromData.DataContext = device.EepromData;

            // The Upload address list shows DevicesConnectedList from the read-back data. The
            // three LineSeries below take their points from device.saChartSeries[0], [1] and [2].
            // UI chart n is therefore series n-1, while SetChartSeriesSource and SetSeriesLength
            // take the 1-based chart number.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Selecting every tab in turn makes the TabControl build each tab's content once, so
            // the named controls and their bindings exist before the user first opens a tab. The
            // order follows the XAML: Info 0, Monitor 1, Upload 2, EEPROM 3, Calibration 4, Debug
            // 5. The last step brings the view back to Info.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every Loaded event, not just the first. Each step either replaces earlier state
        /// (items sources, arrays, bindings, the info text) or is guarded by a Count or null check.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the wrappers are built, so the tab DataContext is already
            // DevReadBackData when their bindings are created.
            Initialize();

            // Builds the Info page picture from the project resource through
            // Device_Template.ReturnImage.
            System.Windows.Media.Imaging.BitmapImage src = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048s368g);
            imgTabInfoDeviceImage.Source = src;

            // Selecting index 0 raises cbTabMonitorReadInterval_SelectionChanged. That handler
            // applies the first entry to the device and mirrors it into the Debug combo.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            // Gets the same list as the Monitor combo, so mirroring by SelectedItem always finds a
            // matching entry in both combos.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            #region StatusBit init

            // The last StatusBit argument is the bit number within uiaDebugStatusWords and is
            // passed to the converter as a string parameter. The bool selects the inverted
            // converter. Bits 0-24, 59 and 60 use it (Error/active legend), while bits 25-47 use
            // the plain one (pin high/low legend in the XAML).
            saDebugStatusBits = new StatusBit[]
                    {
                        new StatusBit(this.recTabDebugStatusBit0, this.lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords", 0),
                        new StatusBit(this.recTabDebugStatusBit1, this.lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords", 1),
                        new StatusBit(this.recTabDebugStatusBit2, this.lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords", 2),
                        new StatusBit(this.recTabDebugStatusBit3, this.lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords", 3),
                        new StatusBit(this.recTabDebugStatusBit4, this.lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords", 4),
                        new StatusBit(this.recTabDebugStatusBit5, this.lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords", 5),
                        new StatusBit(this.recTabDebugStatusBit6, this.lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords", 6),
                        new StatusBit(this.recTabDebugStatusBit7, this.lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords", 7),
                        new StatusBit(this.recTabDebugStatusBit8, this.lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords", 8),
                        new StatusBit(this.recTabDebugStatusBit9, this.lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords", 9),
                        new StatusBit(this.recTabDebugStatusBit10, this.lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords", 10),
                        new StatusBit(this.recTabDebugStatusBit11, this.lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords", 11),
                        new StatusBit(this.recTabDebugStatusBit12, this.lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords", 12),
                        new StatusBit(this.recTabDebugStatusBit13, this.lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                        new StatusBit(this.recTabDebugStatusBit14, this.lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                        new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15),
                        new StatusBit(this.recTabDebugStatusBit16, this.lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                        new StatusBit(this.recTabDebugStatusBit17, this.lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                        new StatusBit(this.recTabDebugStatusBit18, this.lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                        new StatusBit(this.recTabDebugStatusBit19, this.lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                        new StatusBit(this.recTabDebugStatusBit20, this.lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                        new StatusBit(this.recTabDebugStatusBit21, this.lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                        new StatusBit(this.recTabDebugStatusBit22, this.lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                        new StatusBit(this.recTabDebugStatusBit23, this.lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords", 23),
                        new StatusBit(this.recTabDebugStatusBit24, this.lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                        new StatusBit(this.recTabDebugStatusBit25, this.lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25),
                        new StatusBit(this.recTabDebugStatusBit26, this.lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26),
                        new StatusBit(this.recTabDebugStatusBit27, this.lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27),
                        new StatusBit(this.recTabDebugStatusBit28, this.lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28),
                        new StatusBit(this.recTabDebugStatusBit29, this.lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29),
                        new StatusBit(this.recTabDebugStatusBit30, this.lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30),
                        new StatusBit(this.recTabDebugStatusBit31, this.lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),
                        new StatusBit(this.recTabDebugStatusBit32, this.lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords", 32),
                        new StatusBit(this.recTabDebugStatusBit33, this.lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords", 33),
                        new StatusBit(this.recTabDebugStatusBit34, this.lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                        new StatusBit(this.recTabDebugStatusBit35, this.lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords", 35),
                        new StatusBit(this.recTabDebugStatusBit36, this.lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords", 36),
                        new StatusBit(this.recTabDebugStatusBit37, this.lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords", 37),
                        new StatusBit(this.recTabDebugStatusBit38, this.lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                        new StatusBit(this.recTabDebugStatusBit39, this.lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                        new StatusBit(this.recTabDebugStatusBit40, this.lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                        new StatusBit(this.recTabDebugStatusBit41, this.lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                        new StatusBit(this.recTabDebugStatusBit42, this.lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                        new StatusBit(this.recTabDebugStatusBit43, this.lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords", 43),
                        new StatusBit(this.recTabDebugStatusBit44, this.lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords", 44),
                        new StatusBit(this.recTabDebugStatusBit45, this.lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                        new StatusBit(this.recTabDebugStatusBit46, this.lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                        new StatusBit(this.recTabDebugStatusBit47, this.lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),
                        new StatusBit(this.recTabDebugStatusBit59, this.lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                        new StatusBit(this.recTabDebugStatusBit60, this.lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords", 60),
                    };

            // Monitor status bits read uiStatusWord. "Present" is the only bit here drawn with the
            // non-inverted converter.
            saStatusBits = new StatusBit[]
                    {
                        new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                        new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                        new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                        new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                        new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
                        new StatusBit(this.recTabMonitorStatusBit5, this.lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                        new StatusBit(this.recTabMonitorStatusBit6, this.lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                        new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),
                    };

            // Error entries span two words: bits 2-10 of uiErrorIndicator1 and bits 0-2 of
            // uiErrorIndicator2. The rectangle names follow that split (ErrorBitN against
            // Error2BitN).
            saErrorBits = new StatusBit[]
                    {
                        new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                        new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                        new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                        new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                        new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                        new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                        new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                        new StatusBit(this.recTabMonitorErrorBit9, this.lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
                        new StatusBit(this.recTabMonitorErrorBit10, this.lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),
                        new StatusBit(this.recTabMonitorError2Bit0, this.lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                        new StatusBit(this.recTabMonitorError2Bit1, this.lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                        new StatusBit(this.recTabMonitorError2Bit2, this.lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2),
                    };

            // Uses bits 7, 8 and 11 of uiWarningIndicator, all drawn with the inverted converter.
            // No other bit of that word gets an indicator in this array.
            saWarningBits = new StatusBit[]
                    {
                        new StatusBit(this.recTabMonitorWarningBit7, this.lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                        new StatusBit(this.recTabMonitorWarningBit8, this.lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                        new StatusBit(this.recTabMonitorWarningBit11, this.lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11),
                    };

            // The array position is the calibration constant number sent to WriteCalibrationConst
            // by Write All and Write Default. It must therefore match the device's constant order
            // and the per-row buttons 0-15. The second argument is the raw default shown in the
            // read-only Default box.
            saCalibrationVals = new CalibrationVal[]
                    {
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault0, 32768, this.tbTabCalibrationCalibVal0, this.lTabCalibrationCalibVal0, "Vin L12 Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault1, 32768, this.tbTabCalibrationCalibVal1, this.lTabCalibrationCalibVal1, "Vin L23 Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault2, 32768, this.tbTabCalibrationCalibVal2, this.lTabCalibrationCalibVal2, "Vin L31 Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault3, 600, this.tbTabCalibrationCalibVal3, this.lTabCalibrationCalibVal3, "Pwm Iprim"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault4, 32768, this.tbTabCalibrationCalibVal4, this.lTabCalibrationCalibVal4, "Vout Set Gain1"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault5, 0, this.tbTabCalibrationCalibVal5, this.lTabCalibrationCalibVal5, "Vout Set Offset1"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault6, 32768, this.tbTabCalibrationCalibVal6, this.lTabCalibrationCalibVal6, "Vint Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault7, 0, this.tbTabCalibrationCalibVal7, this.lTabCalibrationCalibVal7, "Vint Offset"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault8, 32768, this.tbTabCalibrationCalibVal8, this.lTabCalibrationCalibVal8, "Vout Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault9, 0, this.tbTabCalibrationCalibVal9, this.lTabCalibrationCalibVal9, "Vout Offset"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault10, 32768, this.tbTabCalibrationCalibVal10, this.lTabCalibrationCalibVal10, "Iout Gain"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault11, 0, this.tbTabCalibrationCalibVal11, this.lTabCalibrationCalibVal11, "Iout Offset"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault12, 2500, this.tbTabCalibrationCalibVal12, this.lTabCalibrationCalibVal12, "Iout PWM"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault13, 50000, this.tbTabCalibrationCalibVal13, this.lTabCalibrationCalibVal13, "Vout PWM"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault14, 32768, this.tbTabCalibrationCalibVal14, this.lTabCalibrationCalibVal14, "Vout Set Gain2"),
                        new CalibrationVal(this.tbTabCalibrationCalibValDefault15, 0, this.tbTabCalibrationCalibVal15, this.lTabCalibrationCalibVal15, "Vout Set Offset2")
                    };

            // Each readback takes its name from the device table at the same index. The chart
            // combo and SetChartSeriesSource also rely on this index, so entries must not be
            // reordered on only one side.
            saReadBackValues = new ReadBackValue[]
                    {
                        new ReadBackValue(this.tbTabMonitorVinL1, this.lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
                        new ReadBackValue(this.tbTabMonitorVinL2, this.lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
                        new ReadBackValue(this.tbTabMonitorVinL3, this.lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
                        new ReadBackValue(this.tbTabMonitorFreqL1, this.lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName),
                        new ReadBackValue(this.tbTabMonitorFreqL2, this.lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                        new ReadBackValue(this.tbTabMonitorFreqL3, this.lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                        new ReadBackValue(this.tbTabMonitorTamb, this.lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
                        new ReadBackValue(this.tbTabMonitorVout, this.lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
                        new ReadBackValue(this.tbTabMonitorIout, this.lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName),
                        new ReadBackValue(this.tbTabMonitorPout, this.lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),
                        new ReadBackValue(this.tbTabMonitorVint, this.lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName),
                        new ReadBackValue(this.tbTabMonitorVref, this.lTabMonitorVref, "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName),
                        new ReadBackValue(this.tbTabMonitorTsec, this.lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName)
                    };

            #endregion

            // The Loaded event can fire again when the control is re-shown. These Count checks
            // stop the combo items from being added twice.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Item index equals the array index. The X-range handler and UpdateChart1Axis rely
                // on this when they read sAxisXRangeInMinutes[SelectedIndex].
                for (int x = 0; x < sAxisXRangeInMinutes.Length; x++)
                {
                    // The visible text adds " min" to the number. The handlers never parse this
                    // text, only the array entry at the same index.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[x] + " min");
                }
                // Index 1 selects "10 min" as the starting chart window.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Chart 2's range combo is filled the same way and also starts at "10 min".
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int x = 0; x < sAxisXRangeInMinutes.Length; x++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[x] + " min");
                }
                // Raising the chart 2 range handler here sets uiChart2AxisXRange to 600 (60 × 10)
                // and sends that length to the device.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Chart 3's range combo, filled and preselected like the other two.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int x = 0; x < sAxisXRangeInMinutes.Length; x++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[x] + " min");
                }
                // Sets uiChart3AxisXRange to 600 through the chart 3 range handler.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Entry 0 is "Off". Each following entry is the device's value name (sValueName) for
            // readback n-1, in saReadBackValues order.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                // One combo entry per readback. Adding or removing a ReadBackValue therefore
                // shifts every later combo index by the same amount.
                for (int x = 0; x < saReadBackValues.Length; x++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[x].sValueName);
                }
                // Selecting "Off" raises the selection handler, which passes -1 with false and
                // leaves chart 1 with no source.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // Chart 2's selection combo, built the same way with "Off" at index 0.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int x = 0; x < saReadBackValues.Length; x++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[x].sValueName);
                }
                // Starting on "Off" leaves chart 2 disabled until the user picks a value.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Chart 3's selection combo, built the same way with "Off" at index 0.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int x = 0; x < saReadBackValues.Length; x++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[x].sValueName);
                }
                // Starting on "Off" leaves chart 3 disabled until the user picks a value.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // The device info text is fetched again on every Loaded, so it reflects the device
            // state at that moment.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The helper is created only when calib is still null. On later Loaded events the
            // existing control stays in the grid.
            if (calib == null)
            {
            // Receives this control as its constructor argument.
            calib = new ucCalibration_TCP3500_1048S368G(this);
            // Places the helper in column 1, row 1 of the calibration page grid, next to the rows
            // defined in XAML.
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);

            gTabCalibration.Children.Add(calib);
            }
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;           
        }

        /// <summary>
        /// The address is reset only when the user answers Yes. This handler leaves the address
        /// text box unchanged.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Parses the new address, sends it, shows it and rebuilds the upload list. A parse failure
        /// shows the prompt before anything is sent.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-numeric or out-of-range entry throws before anything is sent and falls
                // through to the prompt below.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // Writing this box raises tbtabInfoAddr_TextChanged, which passes the new address
                // to SetAddressForGUI before the upload list is rebuilt below.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                // After a successful set, the upload list is replaced by the new address alone.
                device.ClearDeviceToUploadList();
                device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Forwards to device.ReadFWrevision. This handler displays nothing itself.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Text that is not a number from 0 to 255 fails the byte conversion and is ignored, so the
        /// GUI address stays unchanged.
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
        /// Uses a save dialog so that a new file name can be chosen. The chosen file is then
        /// created empty at once.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Open file";
            sfd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            Nullable<bool> result = sfd.ShowDialog();

            // This text is appended to the Upload page log even when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {
                // Creating the file here (which empties any existing file of that name) lets the
                // File.Exists check in Enable Log pass.
                try
                {
                    File.Create(sfd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only a path that exists reaches the box below. Enable Log checks the same
                // condition again before starting.
                if (File.Exists(sfd.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    // The path is shown only after the file exists. Enable Log reads the path from
                    // this box.
                    tbTabInfoLogFile.Text = sfd.FileName;
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the on/off state, so the caption text and these
            // comparisons must change together.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
               
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // While logging is on, the file path box and Browse are locked, so the path
                    // cannot change under an open log.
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
                // Stopping passes false with the same path and the "CSV" format, then restores the
                // captions and unlocks the path box and Browse.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // Save Config stores the current inhibit, standby and phase mode in EEPROM, and the
            // device uses them at its next start-up.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                                "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Clicking Read here starts polling, and clicking it again while it shows Stop stops
        /// polling, because ReadBackEnable toggles on the caption.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Starting a read from the Monitor tab turns off broadcast mode and enables serial
            // traffic before polling starts.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// The read-interval list mixes numbers and text entries. Numeric items set the interval in
        /// ms and resize the three chart series. A non-numeric item throws and falls into the
        /// catch.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 on the selected item works for numeric entries such as "500".
                // For text entries it throws, and the catch below handles the first and last list
                // entries.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Setting the Debug combo raises its handler, which writes back to this combo.
                // Assigning the item that is already selected raises no SelectionChanged, so the
                // two handlers do not bounce back and forth.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // The three series lengths are sent again after each numeric interval change,
                // using each chart's current window width.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // With a numeric entry chosen, ReadBackEnable takes its interval from the combo
                // and not from the custom seconds box.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // The first list entry stops periodic reading (interval 0).
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    // The last list entry also sets interval 0 but enables the custom box.
                    // ReadBackEnable then reads that box in seconds when Read is clicked.
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }

            // The Debug tab's interval combo is kept on the same item as this one.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        /// <summary>
        /// Inhibit, StandBy and SetOVP send their command with no prompt. Of the four mode buttons,
        /// only Set2Phase asks first.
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
        /// The prompt mentions all connected devices, and the command goes through this control's
        /// device object.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        /// <summary>
        /// Enables the second port choice, refreshes the port names and records the choice in
        /// device.bEnable2ndCOM.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;

                // Old entries are cleared before the port names are re-read, and the first port is
                // preselected when any exist.
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.DataContext = null;

                // Port names are read again each time the box is checked, so ports attached since
                // the last check appear in the list.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;

                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.SelectedIndex = 0;

                // The device object keeps this flag. Unchecking the box sets it back to false.
                device.bEnable2ndCOM = true;

                // Connect is usable only while the second-port box is checked.
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// Disables the port choice and the Connect button, clears device.bEnable2ndCOM and closes
        /// the second port if it is open.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;

                device.bEnable2ndCOM = false;

                btnTabMonitoConnect2ndCOM.IsEnabled = false;

                // Unchecking also closes an open second port and resets its button caption.
                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// The caption is the toggle state. On connect it changes to Disconnect only when connect()
        /// returns true, so a failed attempt leaves it on Connect with no message from this
        /// handler.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
            {
                // Takes the port name from the combo text, which is the selected port name.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;

                // The second port always uses the first port's baud rate.
                COMport2.BaudRate = COMport.BaudRate;

                if (COMport2.connect() == true)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Disconnect";
                }
            }
            else
            {
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                // Disconnecting always resets the caption first, whatever state COMport2 was in.
                COMport2.disconnect();
            }
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item 0 of the selection combo is "Off". Item n maps to saReadBackValues[n-1] and to
            // device series source n-1, so the combo order and the device's readback order must
            // stay aligned.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // SelectedIndex is at least 1 here, so the byte cast and the short cast in the
                // other charts give the same source index. For example, item 8 ("Vout") is
                // readback index 7.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // Turning a chart on resets the X window to start at 0 and the Y top to 10.
                // UpdateChart1Axis then widens the Y axis as data arrives.
                axisTabMonitorChart1AxisX.Minimum = 0;
                // The X window is reset to run from 0 to the current width, for example 0-600 for
                // "10 min".
                axisTabMonitorChart1AxisX.Maximum = (uint)uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex -1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                // The series length is sent again for the newly chosen source, using chart 1's
                // current window width.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // For "Off" this passes -1 as the source, together with false to disable the
                // series.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }

            // A forced collection runs after each change, because switching the series source can
            // release a large point collection at once.
            GC.Collect();
        }

        /// <summary>
        /// Does the same for chart 2: item n selects readback n-1 with chart number 2.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = (uint)uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                // For "Off" this passes -1 with false, and the Y title is cleared.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Does the same for chart 3: item n selects readback n-1 with chart number 3.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = (uint)uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                // For "Off" this passes -1 with false, and the Y title is cleared.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }

            GC.Collect();
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, and that case is skipped. Otherwise the
        /// width, the axis maximum and the device series length are all updated together.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Minutes are converted to axis units of 60 per minute: "1" gives 60 and "60"
                // gives 3600. All four choices fit in a ushort.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The window keeps its current start and only its width changes, so a chart that
                // is already scrolling stays in place.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // The device series length follows the new width. For example, "30 min" sends
                // 1800.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Chart 2 conversion. For example, "60" gives 3600 axis units.
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                // The axis keeps its start and only its width changes, as for chart 1.
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Chart 3 conversion. For example, "1" gives 60 axis units.
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                // The device series length for chart 3 follows the new width.
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        private void tbTabMonitorCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick a hex file, creates a new bootloader object and has it parse the
        /// file, reporting each step in the Upload page log.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sError;
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.Title = "Open file";
            sfd.Multiselect = false;
            // With CheckFileExists set, the dialog only returns a file that exists.
            sfd.CheckFileExists = true;
            sfd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            Nullable<bool> result = sfd.ShowDialog();

            // Appended even when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            device.bBroadCastEnabled = true;

            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1048S368G();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + sfd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    if (device.Bootloader.OpenHexFile(sfd.FileName, out sError) == true)
                    {
                        tbTabUploadBrowse.Text = sfd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sError);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Each Browse puts a new broadcast bootloader object on the device, which then
                    // parses the chosen file.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048S368G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + sfd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // OpenHexFile returns success as a bool and a text through sError. On success
                    // that text is appended after the success marker. On failure only the fail
                    // marker and a message box appear.
                    if (device.BootloaderBroadcast.OpenHexFile(sfd.FileName, out sError) == true)
                    {
                        // The upload path box shows the file only after a successful parse.
                        tbTabUploadBrowse.Text = sfd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sError);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Upload runs only when the device's upload list has at least one address, and only after
        /// a Yes answer to the warning.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Every device's communication is stopped and the transmit buffer is emptied
                    // before upload. The 100 ms pause lets traffic already in flight settle before
                    // the bootloader takes over the bus.
                    for (int x = 0; x < DeviceManager.DevList.Count; x++)
                    {
                        DeviceManager.DevList[x].StopCommunication();
                        SerialCom_TCP3500_1048S368G.ResetTxBuffer();
                    }
                    Thread.Sleep(100);

                    // The log box, progress bar and break button go to the broadcast bootloader,
                    // the one Browse loaded and RunUpload uploads through, so broadcast is turned
                    // on again in case Monitor Read or the Broadcast box turned it off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = this.tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = this.pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                    }
                    else
                    {
                        device.BootloaderBroadcast.tbLog = this.tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = this.pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = this.btnBreakUpload;
                    }
                    

                    // RunUpload is called only after the log box, progress bar and break button
                    // have been handed to the bootloader object.
                    device.RunUpload();
                }
            }
            else
            {
                // With an empty list nothing is stopped or sent, and only this message appears.
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again before
            // BreakUpload chooses, in case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            device.BreakUpload();
        }

        /// <summary>
        /// The check box sets the flag directly. Browse, Upload and Break Upload each set it back
        /// to true when clicked.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }

        /// <summary>
        /// Clearing the box sets the flag false until one of those buttons sets it again.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only addresses 0-127 are added, matching the "Address [0-127]" label. Larger
                // numbers are dropped without a message, and non-numeric or negative text shows
                // the error box.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127 )
                {
                    // The text has already parsed as 0-127 above, so this byte conversion cannot
                    // throw.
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
            // Empties the device's upload list. Set Address also does this before adding its new
            // address.
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to device.SearchBus. This handler shows no result itself.
            device.SearchBus();
        }

        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 0-4 and 15 come from check boxes. All other control word bits are always
            // sent as false.
            bool[] boolaControlWord = new bool[16];

            // Each check box gives one bit at the index shown. IsChecked.Value requires the box to
            // hold true or false, not null.
            boolaControlWord[0]     = cbTabUploadControlWord0.IsChecked.Value;
            boolaControlWord[1]     = cbTabUploadControlWord1.IsChecked.Value;
            boolaControlWord[2]     = cbTabUploadControlWord2.IsChecked.Value;
            boolaControlWord[3]     = cbTabUploadControlWord3.IsChecked.Value;
            boolaControlWord[4]     = cbTabUploadControlWord4.IsChecked.Value;
            boolaControlWord[15]    = cbTabUploadControlWord15.IsChecked.Value;

            // The bool passed on chooses between all listed devices and a single device.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreteControlWordForAllDevices(boolaControlWord, true);
                }
            }
            else
            {
                // With the all-devices box unchecked, a notice (shown with the Error icon) appears
                // first. The word is then sent with false, with no Yes/No choice.
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreteControlWordForAllDevices(boolaControlWord, false);
            }
        }

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setpoint must parse as a whole number of volts from 0 to 65535. After a
                // successful send, the other two Vout boxes are updated to the same text.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                
                // The Debug and Monitor setpoint boxes are kept on the same text as this one, but
                // only after the send succeeds.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;

                // Of the three Set Vout handlers, only this one writes a line to the Upload page
                // log.
                UpdateStatusLog("Vout Has Been Set to All Devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is shown only while this call runs, because ReadEeprom blocks the UI
            // thread.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the WriteEeprom call. The message that follows depends only
            // on its bool result.
            Mouse.OverrideCursor = Cursors.Wait;
            // The radio button chooses between writing only the customer area and writing both the
            // internal and customer areas.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens an edit dialog for the double-clicked EEPROM row and writes the edited decimal
        /// value back through UpdateEepromData.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Holds the row index, because the selection is cleared before the dialog opens.
            short i;

            // Resolves the row under the click, so double-clicks on headers, scroll bars or empty
            // space do nothing.
            ItemsControl control = sender as ItemsControl;

            DependencyObject origin = e.OriginalSource as DependencyObject;

            if ((control == null) || (origin == null)) return;

            DependencyObject element = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

            if ((element == null) || (element == DependencyProperty.UnsetValue)) return;

            object item = control.ItemContainerGenerator.ItemFromContainer(element);

            if (item != null)
            {
                // The row comes from SelectedIndex, which the first click of the double-click has
                // already set on the clicked row.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    i = (short)lvTabEepromEepromData.SelectedIndex;
                    // Clearing the selection lets the same row open the editor again on the next
                    // double-click.
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // Passes the row's address and its value as decimal, hex and ASCII text from
                    // EepromContent[i]. The list rows must follow the same order as that
                    // collection.
                    winEepromDataChange win = new winEepromDataChange(device.EepromData.EepromContent[i].sAddress, device.EepromData.EepromContent[i].sValDec, device.EepromData.EepromContent[i].sValHex, device.EepromData.EepromContent[i].sValAscii);

                    // Left and Top take the mouse position measured inside the main window.
                    win.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    win.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    // ShowDialog blocks until the dialog closes. Only a result of true leads to a
                    // write.
                    Nullable<bool> result = win.ShowDialog();
                    if (result == true)
                    {
                        // The edited decimal value is stored as one byte at the row index; other
                        // text shows a warning.
                        try
                        {
                            // Only tbDec is read back, so the value must be a decimal from 0 to
                            // 255. For example, "300" throws and shows the warning.
                            device.UpdateEepromData(Convert.ToByte(win.tbDec.Text), (byte)i);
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
        /// Lets the user choose a CSV path, creates the file empty, then asks the device to export
        /// the EEPROM table into it.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "Save file";
            sfd.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> result = sfd.ShowDialog();

            if (result == true)
            {
                // The file is created first (emptying any existing file) so that the export writes
                // into an existing path.
                try
                {
                    File.Create(sfd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Re-checks that the file exists before the export runs.
                if (File.Exists(sfd.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    // The success or error message depends only on ExportEepromTable's return
                    // value.
                    if (device.ExportEepromTable(sfd.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                        " - Check if file is not used by another process" + Environment.NewLine +
                                        " - Check CSV file format " + Environment.NewLine +
                                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                        " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user choose a CSV file and, after a Yes answer, asks the device to load the
        /// EEPROM table from it.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.Title = "Open file";
            sfd.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> result = sfd.ShowDialog();

            if (result == true)
            {
                // Re-checks existence after the dialog. A file removed in the meantime ends here
                // with a warning.
                if (File.Exists(sfd.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    // Import replaces the table only after confirmation. The result is reported
                    // from ImportEepromTable's return value.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(sfd.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                            " - Check if file is not used by another process" + Environment.NewLine +
                                            " - Check CSV file format " + Environment.NewLine +
                                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                            " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Sends all 16 constants, each under its array index, but only after every box has parsed.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every box is checked before any constant is written.
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // The parsed value is discarded, because the call is there to throw. For
                    // example, "70000" throws OverflowException and "abc" throws FormatException,
                    // and either one stops the write with the message.
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // The array index is the constant number. For example, element 3, whose default is
                // 600, is sent as constant 3.
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        /// <summary>
        /// Writing to EEPROM is a separate button. Neither Write All nor the row buttons call
        /// WriteCalibrationConstToEeprom.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each stored default with no prompt. For example, constant 13 gets 50000 and
        /// constant 5 gets 0.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Defaults come from the array, not the text boxes, so editing a Default box would
                // have no effect.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each row button sends its own box as constant n. Values must parse as 0-65535, and
        /// anything else shows the error instead of being written.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Row 0's button sends its box as constant 0, the same number Write All uses for
                // element 0.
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
                // Row 1 sends constant 1.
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
                // Constant 15 is the last of the 16. A new row needs its own handler, a new
                // saCalibrationVals entry at the matching index and matching XAML controls.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the EEPROM with no confirmation, unlike Clear Errors and Save Config.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Monitor version of Set Vout. It mirrors the text into the Upload and Debug boxes after a
        /// successful send and writes no log line.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);

                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the same prompt as the Monitor page's Save Config and calls the same device method.
        /// </summary>
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                                "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// A numeric Debug interval is mirrored back to the Monitor combo, whose handler applies it
        /// to the device. A non-numeric one stops endless reading.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // ulReadInterval is written directly. If the Monitor combo already shows this
                // item, no Monitor handler runs and SetMonitorReadInterval is not called again.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // A text entry sets the interval to 0 and turns off endless reading, but leaves
                // the Monitor combo and the Read/Stop captions unchanged.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Sends stand-by to all connected supplies with no prompt.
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
        /// Uses the same toggle as the Monitor Read button, but does not change the broadcast flag
        /// or enable serial traffic first.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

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
        /// Only debug bits 32-47 are clickable. Each click asks the device to flip that status word
        /// bit, as the legend notes.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The number passed to ChangeStatusWordBit is the same bit index that
            // saDebugStatusBits binds from uiaDebugStatusWords.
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
            // Bit 47 is the highest index passed to ChangeStatusWordBit by these handlers.
            device.ChangeStatusWordBit(47);
        }        

        /// <summary>
        /// Debug version of Set Vout. On bad input it uses its own message text and an Information
        /// icon.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);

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

        #region Custom functions

        /// <summary>
        /// Toggles polling, using the Read/Stop captions of both tabs' buttons as the state. Both
        /// buttons are always set together.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bLogicOK = false;

            // When neither caption reads Read or Stop, neither branch runs and the click has no
            // effect.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // The custom box is enabled only when the last read-interval entry is selected, as
                // set by the Monitor interval handler.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom box is in seconds and the device interval is in ms: 5 becomes
                        // 5000.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bLogicOK = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bLogicOK = false;
                    }
                }
                else
                {
                    try
                    {
                        // A non-numeric combo entry leaves bLogicOK false, and the branch below
                        // then resets to a single-shot, non-endless read.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bLogicOK = true;
                    }
                    catch
                    {
                        bLogicOK = false;
                    }
                }

                if (bLogicOK)
                {
                    // Copies the Monitor combo's text into the Debug combo, so both pages show the
                    // same interval.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // Endless reading is switched on together with the Stop captions. Both are
                    // undone on the Stop path or when ReadDeviceData fails.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The three chart series lengths are sent again with the current window widths
                    // before reading begins.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // Logging cannot be toggled while polling runs. It is unlocked again when
                    // reading stops or fails to start.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    // The captions stay on Read, so the next click takes this start path again.
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    // Clears the bound readback values, so the display does not keep showing
                    // values from an earlier poll.
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData is called in both branches. When it returns false, the buttons
                // return to Read and logging is unlocked again.
                if (device.ReadDeviceData() == false)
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
                // The Stop path only stops polling. The interval and series lengths keep their
                // current values.
                device.ReadDeviceDataStop();
                // The Stop path also returns both captions to Read, so the next click starts
                // polling again.
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";

                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        /// <summary>
        /// Calls device.SetStandBy with no prompt. Neither result changes the view.
        /// </summary>
        private void StandBy()
        {
            if (device.SetStandBy() == true)
            {
                
            }
            else
            {
                
            }
        }

        /// <summary>
        /// Calls device.SetInhibit with no prompt. Neither result changes the view.
        /// </summary>
        private void Inhibit()
        {
            if (device.SetInhibit() == true)
            {
   
            }
            else
            {

            }
        }

        private void Set2Phase()
        {
            // A mode change takes effect only after Save Config and a power-supply restart, so the
            // prompt says so before anything is sent.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !",
                                 "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase() == true)
                {

                }
                else
                {

                }
            }
        }

        /// <summary>
        /// Calls device.SetOVP with no prompt. Neither result changes the view.
        /// </summary>
        private void SetOVP()
        {
            if (device.SetOVP() == true)
            {

            }
            else
            {

            }
        }

        /// <summary>
        /// bIdx uses the tab order listed in Initialize, with Info as 0 and Debug as 5.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            // The index is set once now and again at Render priority. The second set wins over any
            // selection change still queued by layout or by the tab-cycling in Initialize.
            Application.Current.Dispatcher.BeginInvoke((Action) (() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        public byte GetSelectedTab()
        {
            // With nothing selected, SelectedIndex is -1, and the byte cast turns that into 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Pumps the dispatcher by queuing an empty delegate at Background priority and waiting
            // for it. Everything of higher priority, including rendering and input, runs first.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Keeps the X axis a sliding window of the selected width and lets the Y axis only grow.
        /// Example with range "10": the width is 600. When the count reaches 650 and the maximum is
        /// 600, the maximum becomes 650 and the minimum 50. A peak of 50 above a Y maximum of 10
        /// sets the Y maximum to 60, giving 20% headroom.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if ((double)uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                // Only a count beyond the current maximum moves the window, so smaller counts
                // leave both X limits where they are.
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The width is recomputed from the combo selection rather than taken from
                // uiChart1AxisXRange. Both give the same value, so the window always matches the
                // combo box.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if ((double)uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // The Y maximum goes down again only when a chart selection resets it to 10 or
                // Chart1Init clears it.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Chart 2 uses the same rule. Example with "60": the width is 3600, so a count of 3601
            // gives a maximum of 3601 and a minimum of 1.
            if ((double)uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if ((double)uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                // The Y axis only grows, with 20% headroom. For example, a peak of 200 sets the
                // maximum to 240.
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Chart 3 uses the same sliding X window, with its width taken from its own range
            // combo.
            if ((double)uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if ((double)uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                // The Y axis only grows, like the other two charts.
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clearing Maximum lets the dependent (Y) axis autoscale again until UpdateChart1Axis sets
        /// a fixed top.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Chart 2 version of Chart1Init. The casts require Series[0] to be a LineSeries whose
        /// dependent axis is a LinearAxis, and otherwise throw InvalidCastException.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Chart 3 version of Chart1Init, with the same cast requirements.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// A new_line value of 1 appends a line break. The log always scrolls to the newest text.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Any other value, such as 0 or 2, appends the text with no line break.
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }

            // Like every control access here, this must run on the UI thread.
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        public void UpdateProgressBar(ushort uiVal)
        {
            // The progress bar clamps the value to its own Minimum and Maximum range.
            pbarTabUploadProgress.Value = uiVal;
        }

        #endregion

        #region Wrapper Structs

        /// <summary>
        /// Wraps one indicator. It labels the Label and binds the Rectangle Fill one way to the
        /// named status word. The converter picks the color from the bit given as
        /// ConverterParameter.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            /// <summary>
            /// The binding is stored on the struct as well as set on the rectangle.
            /// </summary>
            public Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // Rebuilding the array on a later Loaded writes the same label text again.
                lBit.Content = _sLabel;

                // The binding has no Source, so it resolves against the rectangle's inherited
                // DataContext, which Initialize sets to DevReadBackData.
                bind = new System.Windows.Data.Binding();

                // false selects StatusToColor and true selects StatusToColorInverted, matching the
                // bool in each array entry.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                // The bit index is passed as a string. For example, bit 59 is passed as "59".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;

                // SetBinding replaces any earlier binding on Fill, so each rectangle keeps a
                // single binding after repeated Loaded events.
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Wraps one monitor value. The TextBox shows the bound property, and sLabel doubles as the
        /// chart Y-axis title.
        /// </summary>
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            /// <summary>
            /// The device's name for this value, shown as the entry in the chart selection combos.
            /// </summary>
            public string sValueName;
            public Binding bind;
            /// <summary>
            /// Also the text of the value's Label. The chart handlers use it as the Y-axis title.
            /// </summary>
            public string sLabel;

            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new System.Windows.Data.Binding();
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                // The binding is OneWay, so text typed into the box is never written back to
                // DevReadBackData.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds a calibration row's controls and its raw default. Building it writes the default
        /// into the read-only Default box.
        /// </summary>
        public struct CalibrationVal
        {
            /// <summary>
            /// The editable value box. Write All parses and sends its text.
            /// </summary>
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            /// <summary>
            /// The raw default that Write Default sends. For example, it is 32768 for the gain rows
            /// and 0 for the offset rows.
            /// </summary>
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The Default box shows the value as decimal text. For example, row 13 shows
                // "50000".
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        #endregion
    }
}
