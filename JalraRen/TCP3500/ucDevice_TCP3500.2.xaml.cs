/*
 * Code-behind for a WPF user control that drives one TCP3500 unit through a Device_TCP3500 object.
 * The loaded handler builds tables that bind status rectangles, reading boxes and calibration rows
 * to the device's read-back data, then fills the chart and interval combos, whose handlers push
 * series lengths and sources into the device. Button handlers pass monitoring, control modes,
 * calibration constants, EEPROM editing and file exchange, address changes, logging, a second COM
 * port and firmware upload on to device methods. Polling state lives in the Read/Stop button
 * captions. The calibration panel created here gets this control, so it reaches the device and
 * saCalibrationVals through it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Timers;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting;


namespace JalraRen.TCP3500
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500.xaml
    /// </summary>
    public partial class ucDevice_TCP3500 : UserControl
    {
        #region Chart Init
        /// <summary>
        /// Width of each chart's X window in samples, 60 times the chosen minutes. These stay 0
        /// until the matching range combo handler runs. They are passed to SetSeriesLength by the
        /// selection, range and interval handlers and by ReadBackEnable.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;

        /// <summary>
        /// Range choices in minutes, kept as text and parsed with Convert.ToUInt16 wherever they
        /// are used. The three range combos list them in this order, so a combo's SelectedIndex is
        /// also an index into this array. The range and axis methods multiply the entry by 60; "60"
        /// gives 3600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new String[] { "1", "10", "30", "60" };

        #endregion Chart Init

        #region private data

        /// <summary>
        /// Indicator tables filled in the loaded handler. Each StatusBit has already bound its
        /// rectangle when its constructor returns, so the colours follow DevReadBackData from then
        /// on.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        /// <summary>
        /// Monitor readings in the same order as device.saMonitorReadBackValues. The chart
        /// selection handlers index it with combo index minus one to get the Y axis title.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public because the calibration panel writes into entries 8 and 9 after its RAM write.
        /// The array position is the constant number sent to the device.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        #endregion private data

        #region public data
        #region devices
        /// <summary>
        /// The unit this control drives. It must be set before the control loads, because
        /// Initialize and the loaded handler dereference it directly.
        /// </summary>
        public Device_TCP3500 device = null;
        /// <summary>
        /// Created once by the loaded handler. The null check there keeps a later Loaded event from
        /// adding a second panel to the calibration grid.
        /// </summary>
        public ucCalibration_TCP3500 calib = null;
        #endregion devices
        #endregion public data

        #region Init


        /// <summary>
        /// Builds only the XAML, so device stays null and the loaded handler has no unit to read
        /// from.
        /// </summary>
        public ucDevice_TCP3500()
        {
            InitializeComponent();
        }
        /// <summary>
        /// sDevName, bDevId and bDevAddress are not read in this body; the address shown comes from
        /// devTCP.bDevAddr.
        /// </summary>
        public ucDevice_TCP3500(Device_TCP3500 devTCP, String sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            #region init list of LedStatusMonitor
            // device is assigned first because the next line reads its address.
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            // Starts on the first tab. Initialize later steps through the tabs and returns to this
            // one.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Only license level 9 can write, import or export the EEPROM or choose the write
            // area.
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;

                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
            #endregion init list of LedStatusMonitor
        }

        /// <summary>
        /// Called at the start of the loaded handler, before the indicator and reading tables bind
        /// to DevReadBackData. It sets the data contexts, collapses the tab headers, attaches the
        /// three chart series and then steps through the tabs.
        /// </summary>
        public void Initialize()
        {
            // Every binding path in the tabs (StatusBit, ReadBackValue, the Debug text boxes) is
            // resolved against this object, so it must be set before those bindings are evaluated.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // With all six headers collapsed, a tab is chosen by setting SelectedIndex, as
            // Initialize and SelectTab do.
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;

            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;
            
            // A null Background draws no brush, so the parent's background shows through. The
            // calibration panel does the same with its own tab control.
            tcDeviceControlTabs.Background = null;

            // The EEPROM list binds to device.EepromData. The double-click handler later indexes
            // EepromContent with the list's SelectedIndex, so the two must stay in the same order.
            lvTabEepromEepromData.DataContext = device.EepromData;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // The constructor already selected tab 0, so this assignment raises no change; the
            // cycling starts with the next line.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Init activation of tabs, to enable binding
            tcDeviceControlTabs.SelectedIndex = 1;
            // Tab content is only built when a tab is selected, so stepping through every tab once
            // attaches its bindings. This must come after the DataContexts are set above, and it
            // ends back on tab 0.
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;
        }

        #endregion Init

        #region btn and class events
        /// <summary>
        /// Runs on every Loaded event. Initialize and the table building run each time, so the
        /// status, calibration and reading tables are rebuilt and bound again. The combos and the
        /// calibration panel are guarded by Items.Count or null checks. The unit's address is
        /// appended to the upload list on every load.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            // The device picture is a project resource turned into an image source by
            // Device_Template.ReturnImage.
            BitmapImage bmpsrcImage = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_tcp3500_1048g);
            imgTabInfoDeviceImage.Source = bmpsrcImage;

            // Both interval combos are filled from device.GetReadIntervals. Each of their
            // SelectionChanged handlers copies SelectedItem into the other combo.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // Setting this fires its SelectionChanged handler. The chart X ranges are still 0
            // here, because the range combos are filled further down.
            cbTabMonitorReadInterval.SelectedIndex = 0;
            // The Debug combo is filled after the Monitor combo has already selected its first
            // item. Its own selection then goes through the mirroring handler.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;
            // Each entry binds its rectangle as soon as it is built: the fifth argument names the
            // property on DevReadBackData and the sixth is the bit index within it. true selects
            // the inverted colour converter. Bits 48 to 58 have no indicator.
            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit( recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords",0),
                new StatusBit( recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords",1),
                new StatusBit( recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords",2),
                new StatusBit( recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords",3),
                new StatusBit( recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords",4),
                new StatusBit( recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords",5),
                new StatusBit( recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords",6),
                new StatusBit( recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords",7),
                new StatusBit( recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords",8),
                new StatusBit( recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords",9),
                new StatusBit( recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords",10),
                new StatusBit( recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords",11),
                new StatusBit( recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords",12),
                new StatusBit( recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords",13),
                new StatusBit( recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords",14),
                new StatusBit( recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords",15),
                new StatusBit( recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords",16),
                new StatusBit( recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords",17),
                new StatusBit( recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords",18),
                new StatusBit( recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords",19),
                new StatusBit( recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords",20),
                new StatusBit( recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords",21),
                new StatusBit( recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords",22),
                new StatusBit( recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords",23),
                new StatusBit( recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords",24),
                new StatusBit( recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords",25),
                new StatusBit( recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords",26),
                new StatusBit( recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords",27),
                new StatusBit( recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords",28),
                new StatusBit( recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords",29),
                new StatusBit( recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords",30),
                new StatusBit( recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords" ,31),
                new StatusBit( recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords",32),
                new StatusBit( recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords",33),
                new StatusBit( recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords",34),
                new StatusBit( recTabDebugStatusBit35, lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords",35),
                new StatusBit( recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords",36),
                new StatusBit( recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords",37),
                new StatusBit( recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords",38),
                new StatusBit( recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords",39),
                new StatusBit( recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords",40),
                new StatusBit( recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords",41),
                new StatusBit( recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords",42),
                new StatusBit( recTabDebugStatusBit43, lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords",43),
                new StatusBit( recTabDebugStatusBit44, lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords",44),
                new StatusBit( recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords",45),
                new StatusBit( recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords",46),
                new StatusBit( recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords",47),
                new StatusBit( recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords",59),
                new StatusBit( recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords",60)
            };
            // Monitor status indicators for bits 0 to 7 of uiStatusWord. Only Present uses the
            // non-inverted converter.
            saStatusBits = new StatusBit[]
            {
                new StatusBit( recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord",0),
                new StatusBit( recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord",1),
                new StatusBit( recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord",2),
                new StatusBit( recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord",3),
                new StatusBit( recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord",4),
                new StatusBit( recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord",5),
                new StatusBit( recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord",6),
                new StatusBit( recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord",7),
            };
            // Error indicators for bits 2 to 8 of uiErrorIndicator1. Bits 0 and 1 have no
            // rectangle on this tab.
            saErrorBits = new StatusBit[]
            {
                new StatusBit( recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1",2),
                new StatusBit( recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1",3),
                new StatusBit( recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1",4),
                new StatusBit( recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1",5),
                new StatusBit( recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1",6),
                new StatusBit( recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1",7),
                new StatusBit( recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1",8),
            };
            // Only bits 7 and 8 of uiWarningIndicator have indicators.
            saWarningBits = new StatusBit[]
            {
                new StatusBit( recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator",7),
                new StatusBit( recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator",8),
            };
            // The array position is the constant index sent to the device by Write All and Write
            // Default, so the order must match the per-row Write buttons (row 0 writes index 0,
            // and so on). The second argument is the default shown and written by Write Default,
            // e.g. 32768 for the gain entries.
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
            // Each entry takes its value name from device.saMonitorReadBackValues at the same
            // position. The chart selection combos list these in the same order, so combo index
            // minus one is both this array index and the series source index.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3",device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec",device.saMonitorReadBackValues[12].sValName)
            };

            //init Xaxis range
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Each entry is shown with a " min" suffix. The range handlers read
                // sAxisXRangeInMinutes by index and never parse this text.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; ++i)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10" minutes. Selecting it fires the range handler, which sets
                // uiChart1AxisXRange to 600 and the series length.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            // Charts 2 and 3 get the same list and the same 10-minute default.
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
            //init chart selections

            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // Item 0 is "Off", so every reading is shifted by one in this list relative to
                // saReadBackValues.
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Items are the device's value names (sValueName), not the labels with units. The
                // selection handler uses sLabel for the axis title.
                for (int i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" fires the selection handler, which detaches the chart series
                // source.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            // Charts 2 and 3 are filled the same way and also start on "Off".
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; ++i)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            //init Output Data

            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            // The calibration panel receives this control and is placed in column 1, row 1 of the
            // Calibration grid, beside the constants list.
            if (calib == null)
            {
            // The panel keeps this control in its field. Through it, the panel reaches the device
            // via ucDevice.device and updates calibration rows 8 and 9 via saCalibrationVals.
            calib = new ucCalibration_TCP3500(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
            // The upload address list starts with this unit's own address, stored as a byte.
            lbTabUploadAddresses.Items.Add(device.bDevAddr);

        }

        #region Debug/Monitor Tab Stuff


        /// <summary>
        /// The conversion is not caught here, so text that is not a whole number from 0 to 65535
        /// raises an exception out of this handler. btnTabMonitorSetVoltage_Click reads the same
        /// box inside a try.
        /// </summary>
        private void btnSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text));
        }




        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

 

        /// <summary>
        /// Picks a hex file and creates a fresh bootloader, single-unit or broadcast depending on
        /// bBroadCastEnabled. It then parses the file into that bootloader. Upload later uses the
        /// same bootloader object, so Browse must succeed before Upload.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            String errMsg;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // ShowDialog returns true only when a file was chosen; null or false counts as cancel.
            Nullable<bool> result = dlg.ShowDialog();

            // This line is appended before the result is tested, so a cancelled dialog also leaves
            // "Opening file..." in the log with no status after it.
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = true;
            
            if (result == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    // Each Browse replaces the previous bootloader, so a file parsed earlier is
                    // discarded.
                    device.Bootloader = new Bootloader_TCP3500();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // On success, errMsg carries the parse report and is appended to the log.
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out errMsg))
                    {
                        // The path box changes only after a successful parse, so it names the file
                        // that the current bootloader holds.
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(errMsg);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
                else
                {
                    // The broadcast bootloader is replaced the same way on each Browse.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out errMsg))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(errMsg);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }

                }
            }
        }

        /// <summary>
        /// Flashes firmware after confirmation. The bootloader that the last Browse created
        /// receives the log box, progress bar and break button, then StartFWUpload is called with
        /// one address or with the address list.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Communication on every device is stopped and the transmit buffer is reset before
                // the bootloader takes over the bus.
                for (int x = 0; x < DeviceManager.DevList.Count; x++)
                {
                    // ResetTxBuffer is static and is called once per device inside the loop. With
                    // an empty DevList neither call runs, and the 100 ms pause still follows.
                    DeviceManager.DevList[x].StopCommunication();
                    SerialCom_TCP3500.ResetTxBuffer();
                }
                // This gives the bus a 100 ms quiet gap before upload traffic starts.
                System.Threading.Thread.Sleep(100);

                // Broadcast is turned on before the test, matching Browse, which creates the
                // broadcast bootloader.
                device.bBroadCastEnabled = true;

                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload((byte)(device.bDevAddr));
                }
                else
                {
                    // List items may be a byte (added at load), a string (after Set Address) or a
                    // UInt16 (from Add). Convert.ToByte accepts each, but throws for a value above
                    // 255.
                    byte[] bAddrList = new byte[lbTabUploadAddresses.Items.Count];
                    for (int x = 0; x < lbTabUploadAddresses.Items.Count; x++)
                    {
                        bAddrList[x] = Convert.ToByte(lbTabUploadAddresses.Items[x]);
                    }
                    // Each listed address goes to the broadcast upload. An empty list gives an
                    // empty array.
                    device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                    device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                    device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    device.BootloaderBroadcast.StartFWUpload(bAddrList);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// Aborts a running upload through whichever bootloader the flag selects.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (device.bBroadCastEnabled == false)
            {
                // The break goes to whichever bootloader the broadcast flag selects; the flag is
                // then cleared.
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            // After a break the flag stays off until Browse, Upload, Monitor Read or the Broadcast
            // checkbox sets it again. The checkbox itself is not updated.
            device.bBroadCastEnabled = false;

        }

        /// <summary>
        /// ResetAddress is called without changing the address boxes or the upload list, so both
        /// still show the old address.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text box and upload list change only if SetAddress returns without throwing;
                // bad text shows the message.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // The new address is copied into the display box only after SetAddress returns.
                // The box's TextChanged handler passes text that parses as a byte on to
                // SetAddressForGUI.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                lbTabUploadAddresses.Items.Clear();
                // The upload list is reset to just the new address.
                lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
            }
            catch
            {
                // Any exception ends here with the same prompt: bad or empty text, a number above
                // 65535, or one thrown inside SetAddress.
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only bits 32 to 47 react to a click; each click asks the device to change that bit.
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
        /// Same conversion as the Monitor tab, but from the Debug tab's own box. Invalid text only
        /// shows a message and nothing is sent.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text));
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }



        #endregion Debug/Monitor Tab Stuff

        #region Eeprom Tab
        /// <summary>
        /// ReadEeprom runs on the UI thread, so the wait cursor stays until it returns. Setting
        /// Cursors.Arrow keeps an override in place rather than clearing it.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Write is visible only at license level 9 (see the constructor). IsChecked.Value is false
        /// when the customer-only button is not checked, which selects internal and customer.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The checked radio button chooses customer area only (true) or internal and customer
            // (false).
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


        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();

        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The two interval combos mirror each other. Setting the other combo's item fires
                // its handler, but the chain stops because reselecting the same item raises no
                // further change.
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // An interval that cannot be parsed turns polling off.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }


        /// <summary>
        /// The confirmation and the note about Save Config are in Set2Phase, shared with the
        /// Monitor tab button.
        /// </summary>
        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Standby for every connected unit is sent without a confirmation prompt, unlike Clear
        /// Errors.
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
        /// Toggles polling like the Monitor Read button, but it does not turn broadcast off or
        /// enable serial communication first.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Clear Errors affects all connected devices, so it asks first.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        #endregion Eeprom Tab

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// This handler only starts the read and does not fill the calibration boxes itself.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is checked first, so text that does not parse shows a message before any
            // constant is written.
            try
            {
                for (int x = 0; x < saCalibrationVals.Length; x++)
                {
                    Convert.ToUInt16(saCalibrationVals[x].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            for (int x = 0; x < saCalibrationVals.Length; x++)
            {
                // Constants are written in index order.
                device.WriteCalibrationConst((byte)x, Convert.ToUInt16(saCalibrationVals[x].tbValue.Text));
            }
        }

        /// <summary>
        /// Called without arguments and without confirmation. The calibration panel's loaded note
        /// tells the user to use this button to keep values after a restart.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends all 16 defaults in index order. The value boxes are not changed by this handler,
        /// so they keep their previous text.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int x = 0; x < saCalibrationVals.Length; x++)
            {
                // These are the code defaults from saCalibrationVals, not the text boxes.
                device.WriteCalibrationConstDefault((byte)x, Convert.ToUInt16(saCalibrationVals[x].uiDefaultValue));
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each row handler writes one constant at the fixed index of its row. Text that is not a
        /// whole number from 0 to 65535 shows the message and nothing is sent. Rows 1 to 15 repeat
        /// this with their own index.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                device.WriteCalibrationConst((byte)8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                // The calibration panel can put negative text such as "-5" into this row. That
                // text fails Convert.ToUInt16 here and shows the message; the panel sends such
                // values itself as two's-complement ushorts.
                device.WriteCalibrationConst((byte)9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                device.WriteCalibrationConst((byte)10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                device.WriteCalibrationConst((byte)11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((byte)12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                device.WriteCalibrationConst((byte)13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// The EEPROM is cleared with no confirmation prompt.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Same source box as btnSetVoltage_Click, but a parse failure shows a message instead of
        /// raising an exception.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text));
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Turns broadcast off and enables the shared serial link before toggling polling. The
        /// Debug Read button skips both steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500.EnableSerialCom(true);
            ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Changing the interval re-applies the series lengths of all three charts.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                // During load this first runs while the three ranges are still 0, so lengths of 0
                // are set until the range combos select "10 min".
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
        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {
        }

        /// <summary>
        /// Toggles polling. From idle it sets the interval, marks both buttons Stop, re-applies the
        /// series lengths, locks logging and calls ReadDeviceData. From polling it calls
        /// ReadDeviceDataStop and restores the captions.
        /// </summary>
        public void ReadBackEnable()
        {
            // The read state lives in the button captions: "Read" means idle and "Stop" means
            // polling. Both buttons are always changed together, so either caption can be tested.
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                try
                {
                    // Copies the Monitor interval text into the Debug combo so both tabs show the
                    // interval that is used.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    // The interval is taken from the Monitor combo's text. If it cannot be parsed,
                    // the catch resets polling and clears the bound data.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The three series lengths are re-applied with the current X ranges before
                    // reading starts.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // Log enable is locked while polling runs and released when polling stops.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    // The code still goes on to the ReadDeviceData call below after this reset.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                // If this returns false, the captions go back to "Read" and logging can be enabled
                // again.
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
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                // Stopping re-enables Enable Log, which stays locked while polling runs.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }


        /// <summary>
        /// Standby is requested without a prompt, and the returned flag does not change the UI.
        /// Inhibit and SetOVP below follow the same pattern.
        /// </summary>
        private void StandBy()
        {
            if (device.SetStandBy())
            {
            }
            else
            {
            }
        }


        /// <summary>
        /// The inhibit request is shared by the Monitor and Debug tab buttons.
        /// </summary>
        private void Inhibit()
        {
            if (device.SetInhibit())
            {
            }
            else
            {
            }
        }

        private void Set2Phase()
        {
            // A mode change takes effect only after Save Config and a restart of the unit.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase())
                {
                }
                else
                {
                }
            }
        }
        /// <summary>
        /// OVP is requested without a prompt, and the returned flag does not change the UI.
        /// </summary>
        private void SetOVP()
        {

            if (device.SetOVP())
            {
            }
            else
            {
            }

        }


        /// <summary>
        /// This handler does not put the revision into any box.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that is not a byte is ignored, so the device keeps its last address for
                // display.
                device.SetAddressForGUI( Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {

            }
        }
        #region GUI
        /// <summary>
        /// Selects specific tab.
        /// </summary>
        /// <param name="bIdx"> Tab index to be selected </param>
        public void SelectTab(byte bIdx)
        {
            // Option 1
            tcDeviceControlTabs.SelectedIndex = bIdx;

            // Option 2
            Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Render,
            new Action(() =>
            {
                // The index is set once at once and again after queued render work, so it also
                // takes effect when the tab control is not yet ready.
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }));
        }

        /// <summary>
        /// Returns index of selected tab
        /// </summary>
        /// <returns> Selected tab index </returns>
        public byte GetSelectedTab()
        {
            // SelectedIndex is -1 when no tab is selected, and the byte cast turns that into 255.
            return (byte)(tcDeviceControlTabs.SelectedIndex);
        }
        #endregion GUI

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // The saved inhibit, standby and phase state is used at the next start-up.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Debug-tab copy of the same prompt and call.
        /// </summary>
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        public void DoEvents()
        {
            // Invoking an empty delegate at Background priority returns only after all queued work
            // of higher priority, such as rendering and input, has run.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The X window slides only when a new sample passes the current maximum. Its width is
            // 60 × the selected minutes; for example, with "10" and a count of 1000 the axis spans
            // 400 to 1000.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // Maximum is set first, so Minimum is taken from the new maximum. With "1 min" (60
                // samples) and a count of 61, the axis becomes 1 to 61.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            // The Y axis only grows, with 20 % headroom; a maximum value of 250 gives a limit of
            // 300. Choosing a new series resets it to 10.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Same sliding X window and growing Y limit for chart 2, using chart 2's range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and growing Y limit for chart 3.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// A null Maximum on the series' LinearAxis returns its upper bound to automatic.
        /// Chart2Init and Chart3Init do the same for their charts.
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

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // Index minus one skips "Off", so index 1 selects reading 0.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // A newly chosen series starts its X axis at 0 with the window width of the
                // current range.
                axisTabMonitorChart1AxisX.Minimum = 0.0;
                axisTabMonitorChart1AxisX.Maximum = (double)uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // "Off" passes -1 as the source index together with false.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                // Only the title is cleared; the axis limits keep their last values.
                axisTabMonitorChart1AxisY.Title = "";
            }
            // A full garbage collection runs on every selection change, including the "Off"
            // selected during load.
            GC.Collect();
        }

        /// <summary>
        /// Chart 2 handler: the same steps as chart 1, with chart 2's source, axes and range.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0.0;
                axisTabMonitorChart2AxisX.Maximum = (double)uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[cbTabMonitorChart2Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Chart 3 handler: the same steps as chart 1, with chart 3's source, axes and range.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0.0;
                axisTabMonitorChart3AxisX.Maximum = (double)uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[cbTabMonitorChart3Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the combo has no selection, and nothing changes then.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Minutes become samples here, e.g. "30" gives 1800. The largest entry, "60",
                // gives 3600, which fits in a UInt16.
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The window keeps its left edge and changes only its width.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);

            }
        }

        /// <summary>
        /// Chart 2 range handler: the same conversion and width change as chart 1.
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
        /// Chart 3 range handler: the same conversion and width change as chart 1.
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
        /// Chooses and creates the log file. Only a path that exists after creation is put into
        /// tbTabInfoLogFile, which Enable Log checks.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            Nullable<bool> result = dlg.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");            
           
            if (result == true)
            {
                // An empty file is created, overwriting any existing file of that name, so that
                // the File.Exists check in Enable Log passes.
                try
                {
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The existence is checked again after creation; the path box is filled only when
                // the file is present.
                if (System.IO.File.Exists(dlg.FileName) == false)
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
        /// The button caption holds the logging state. ReadBackEnable disables this button while
        /// polling runs.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            

            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging starts only for an existing file; the path box and Browse are locked
                // until logging is disabled.
                if (System.IO.File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    // Logging is always started with the "CSV" format string, whatever extension
                    // the chosen path has.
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
                // Disabling passes the same path with false, then unlocks the path box and Browse.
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
        /// Opens an edit dialog for the double-clicked EEPROM row, then writes the edited decimal
        /// value back through UpdateEepromData.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Both casts use "as", so a sender or source of another type makes the handler return
            // at once.
            ItemsControl item = sender as ItemsControl;
            DependencyObject obj = e.OriginalSource as DependencyObject;
            if (item == null || obj == null)
                return;

            // This is null when the double-click lands outside an item, such as on a header or
            // scroll bar, so nothing opens.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            // ItemFromContainer maps the row container back to its data item.
            object itemObject = item.ItemContainerGenerator.ItemFromContainer(container);



            short iSelectedIndex;
            if (itemObject != null)
            {
                // With no selected row nothing opens, even when an item was hit. The index is
                // saved first because the selection is cleared on the next line.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    iSelectedIndex = (short)(lvTabEepromEepromData.SelectedIndex);
                    lvTabEepromEepromData.SelectedIndex = -1;


                    // The dialog is filled from the row at the selected index, so EepromContent
                    // must be in list order.
                    winEepromDataChange dataWin = new winEepromDataChange(device.EepromData.EepromContent[iSelectedIndex].sAddress,device.EepromData.EepromContent[iSelectedIndex].sValDec, device.EepromData.EepromContent[iSelectedIndex].sValHex,device.EepromData.EepromContent[iSelectedIndex].sValAscii);
                    // The dialog is placed at the mouse position measured relative to the main
                    // window.
                    dataWin.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    dataWin.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                    Nullable<bool> dialogResult = dataWin.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Only the decimal text is written back; it must parse as a byte (0 to
                        // 255), other text shows a warning. The row index is passed as the byte
                        // address.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(dataWin.tbDec.Text), (byte)iSelectedIndex);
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
        /// Exports the EEPROM table to a CSV file. The button is visible only at license level 9.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // The target is created or truncated first, so the file exists before
                // ExportEepromTable writes to it.
                try
                {
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // A false result from ExportEepromTable shows the same list of checks as a
                    // failed import.
                    if (device.ExportEepromTable(dlg.FileName) == true)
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

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Import asks for confirmation because it replaces the table now shown.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The table is reloaded only after the Yes answer, and a false result
                        // shows the format checklist.
                        if (device.ImportEepromTable(dlg.FileName) == true)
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

        /// <summary>
        /// The checkbox sets the broadcast flag directly. Monitor Read, Browse, Upload and Break
        /// also change the flag without updating the checkbox.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;

        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only addresses 0 to 127 are added; a larger number is ignored without a message,
                // and non-numeric text ends in the catch.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    lbTabUploadAddresses.Items.Add(Convert.ToUInt16((tbTabUploadAddAddress.Text)));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// After clearing, Upload passes an empty address array to the broadcast bootloader.
        /// </summary>
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            lbTabUploadAddresses.Items.Clear();
        }

        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is tested again, so the handler does nothing when called while unchecked.
            if (cbTabMonitorEnable2ndComPort.IsChecked == true)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                // The old context is cleared before the list is refilled with the current port
                // names.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.DataContext = null;
                // The port list is taken from COMport.GetPortNames each time the box is checked,
                // and the first name is preselected when there is one.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.SelectedIndex = 0;
                // The device flag is set here, before the second port is connected.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;

            }
        }

        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                // Unchecking also closes the second port if it is open, so the button caption and
                // the port state stay in step.
                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// Connect and Disconnect share one button, and COMport2.Connected decides which action
        /// runs. A failed connect leaves the caption as "Connect" with no message.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
            {
                // The combo's text is used as the port name as it stands.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                // The second port always runs at the first port's baud rate.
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
        #endregion btn and class events

        #region helping structures
        /// <summary>
        /// One status indicator. The binding set on its rectangle drives the colour; the struct
        /// keeps the rectangle, label and binding together.
        /// </summary>
        private struct StatusBit
        {
            #region Bit
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;
            #endregion Bit

            /// <summary>
            /// The binding path is relative to the rectangle's DataContext, which is
            /// DevReadBackData. The bit index is passed to the converter as a string.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, String _sLabel, bool _bLogicInverted, String _sBindingSource, byte _bBitIdx)
            {
                #region Bit
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();
                // The inverted converter is used when the flag is true, so each indicator's sense
                // is set per bit in the tables above.
                if (_bLogicInverted == false)
                    bind.Converter = new StatusToColor();
                else
                    bind.Converter = new StatusToColorInverted();
                // The path names a DevReadBackData property, e.g. "uiStatusWord". The rectangle
                // inherits that DataContext from the tab control set in Initialize.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _recBit.SetBinding(Rectangle.FillProperty, bind);
                #endregion Bit

            }
        }

        /// <summary>
        /// One monitor reading. sLabel (with units) titles chart Y axes, and sValueName fills the
        /// chart selection lists.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public String sValueName;
            public Binding bind;
            public String sLabel;

            /// <summary>
            /// The text box is bound one way, so readings are shown but never written back.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, String _sBindingSource, String _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                //bind for TextBox
                bind = new Binding();
                // The path names a DevReadBackData property, e.g. "uiVout", resolved through the
                // DataContext the tab control passes down.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Public because the calibration panel and the write handlers use tbValue. uiDefaultValue
        /// is what Write Default sends.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;


            /// <summary>
            /// The default is shown in its read-only box as soon as the entry is built.
            /// </summary>
            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        #endregion helping structures
    }
}
