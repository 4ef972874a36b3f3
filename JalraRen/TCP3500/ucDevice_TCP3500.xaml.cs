/*
 * WPF page for one TCP3500 device. Its Info, Monitor, Debug, EEPROM, Calibration and Upload tabs
 * turn clicks and combo choices into calls on the Device_TCP3500 held in device, and show device
 * data mostly through bindings. The constructor stores the device. The Loaded handler then calls
 * Initialize, which makes device.DevReadBackData the tab control's DataContext and hooks the three
 * charts to device.saChartSeries, and afterwards builds tables that bind status rectangles and
 * read-back text boxes to named properties of that context. Reading is a Read/Stop toggle kept in
 * the button text and shared by Monitor and Debug, which also mirror each other's read interval.
 * Firmware upload takes two steps: Browse loads a hex file into a bootloader object on the device,
 * and Upload stops all device communication and starts that bootloader, with
 * device.bBroadCastEnabled choosing which bootloader both steps use.
 */
using GardeRex_API;
using JalraRen.Properties;
using System;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// Interaction logic for ucDeviceControl.xaml
    /// </summary>
    public partial class ucDevice_TCP3500 : UserControl
    {        
        /// <summary>
        /// Minute choices for the three chart X-range combo boxes. An entry's array position equals
        /// its combo index, and the handlers multiply the parsed text by 60, so "10" becomes 600
        /// and "60" becomes 3600, both of which fit the UInt16 cast used there.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// The device every handler forwards to. Only the parameterized constructor sets it, and
        /// Loaded, Initialize and all handlers dereference it, so it must be set before the control
        /// loads.
        /// </summary>
        public Device_TCP3500 device;
        /// <summary>
        /// Calibration sub-control, created once by the Loaded handler with this page as its
        /// argument and placed in the calibration grid.
        /// </summary>
        public ucCalibration_TCP3500 calib;

        /// <summary>
        /// Width of chart 1's X axis in minutes times 60, for example 600 for "10 min". It stays 0
        /// until the range combo's SelectionChanged handler runs during Loaded, and the same value
        /// is passed to device.SetSeriesLength for series 1.
        /// </summary>
        public UInt16 uiChart1AxisXRange;
        /// <summary>
        /// Same as uiChart1AxisXRange, for chart 2 and series 2.
        /// </summary>
        public UInt16 uiChart2AxisXRange;
        /// <summary>
        /// Same as uiChart1AxisXRange, for chart 3 and series 3.
        /// </summary>
        public UInt16 uiChart3AxisXRange;

        //Debug StatusBits
        private StatusBit[] saDebugStatusBits;
        //Monitor StatusBits
        private StatusBit[] saStatusBits;
        //Monitor ErrorBits
        private StatusBit[] saErrorBits;
        //Monitor WarningBits
        private StatusBit[] saWarningBits;
        //ReadBack
        private ReadBackValue[] saReadBackValues;
        //Calibration values
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// Builds only the XAML content and leaves device unset; the code below expects the
        /// parameterized constructor.
        /// </summary>
        public ucDevice_TCP3500()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the device and fills the controls that do not depend on bindings; tables,
        /// bindings and combo contents are built later in the Loaded handler.
        /// </summary>
        public ucDevice_TCP3500(Device_TCP3500 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            // Stored before the address text is set because tbtabInfoAddr_TextChanged reads
            // device.
            device = devTCP;

            // The shown address comes from the device object, not from the bDevAddress argument.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            // Starts on the first tab; Initialize later cycles through all tabs and returns to
            // index 0.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license the EEPROM write, import, export and write-target controls
            // are hidden, while Read and Clear stay usable. Visibility.Hidden, unlike Collapsed,
            // keeps their layout space, so the tab layout does not shift.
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
        /// Called at the start of the Loaded handler. It must run before the status and read-back
        /// tables are built there, because those bindings use relative property paths such as
        /// "uiStatusWord" that resolve against the DataContext set here.
        /// </summary>
        public void Initialize()
        {
            // Every binding inside the tab control inherits this object as its source, so the
            // read-back, status and error indicators all follow device.DevReadBackData.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;


            // Collapsing the six tab items hides their headers, but selection by index still
            // works, so the page is switched only from code, as in SelectTab and the cycle at the
            // end of this method.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;
            // The EEPROM list view gets its own DataContext, so its bindings read
            // device.EepromData instead of the read-back data.
            lvTabEepromEepromData.DataContext = device.EepromData;

            //Bind chart series to chart
            (chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;
            (chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;
            (chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series;

            //Call all event in order to avoid NullReference
            tcDeviceControlTabs.SelectedIndex = 0;
            // Indices 0 to 5 match the six tab items collapsed above, so each is selected once in
            // turn.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            // Ends on index 0 so that the first tab is the visible one after initialization.
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        /// <summary>
        /// Loaded can run again when the control re-enters the visual tree. The Items.Count guards
        /// and the calib null check keep combo contents and the calibration control from being
        /// added twice, while the binding tables are rebuilt on each run.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // Device picture for the Info tab, converted from an embedded resource by the shared
            // Device_Template helper.
            BitmapImage src = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048g);
            imgTabInfoDeviceImage.Source = src;

            // Selecting index 0 fires cbTabMonitorReadInterval_SelectionChanged, which sets
            // device.uiReadInterval and calls SetSeriesLength with the chart ranges, still 0 at
            // this point because the range combos are filled further down.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;

            // The Monitor handler above tried to copy its selection here before this combo had
            // items. Selecting index 0 now fires the Debug handler, which copies the same item
            // back to Monitor; the item is unchanged, so the two handlers do not keep
            // re-triggering each other.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            // Each entry shows one bit of the uiaDebugStatusWords property on a rectangle and
            // names it on a label. Bits 0 to 24 and 59 to 60 pass true and use the inverted colour
            // converter, bits 25 to 47 pass false, and bits 48 to 58 and above 60 get no
            // indicator.
            saDebugStatusBits = new StatusBit[] {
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

            // Bits 0 to 7 of uiStatusWord on the Monitor tab. Only bit 4, "Present", uses the
            // non-inverted converter; all others pass true.
            saStatusBits = new StatusBit[] {
                    new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                    new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                    new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                    new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                    new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
                    new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                    new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                    new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),
                };

            // Bits 2 to 8 of uiErrorIndicator1, all with the inverted converter; bits 0 and 1 have
            // no indicator.
            saErrorBits = new StatusBit[] {
                    new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                    new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                    new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                    new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                    new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                    new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                    new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                };

            // Only bits 7 and 8 of uiWarningIndicator are shown.
            saWarningBits = new StatusBit[] {
                    new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                    new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                };

            //device values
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
            };

            // Thirteen entries, each binding a Monitor text box to a read-back property and taking
            // its display name from device.saMonitorReadBackValues at the same index, so that
            // array needs at least 13 entries. Entry i appears at index i + 1 in each chart
            // selection combo, after "Off", and is passed to SetChartSeriesSource as series source
            // i.
            saReadBackValues = new ReadBackValue[] {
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


            // Filled only when empty, so a repeated Loaded does not append the four range entries
            // again.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // Item texts are "1 min", "10 min", "30 min" and "60 min"; the handlers read
                    // the minutes from sAxisXRangeInMinutes by SelectedIndex, not from this text.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                // Selecting index 1 fires cbTabMonitorChart1AxisXRange_SelectionChanged, which
                // sets uiChart1AxisXRange to 600, sets the X maximum to the minimum plus 600 and
                // calls SetSeriesLength(1, 600).
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            // Same filling and guard for chart 2.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                // Fires the chart 2 range handler, giving uiChart2AxisXRange = 600.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            // Same filling and guard for chart 3.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                // Fires the chart 3 range handler, giving uiChart3AxisXRange = 600.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }



            // The list is "Off" followed by the 13 read-back names, so the combo index minus one
            // is the read-back index.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (Int32 i = 0; i < saReadBackValues.Length; i++)
                {
                    // The combo shows sValueName, the device's name for the value, while the
                    // unit-bearing sLabel is used later as the Y-axis title.
                    cbTabMonitorChart1Selection.Items.Add((saReadBackValues[i].sValueName));
                }

                // Index 0 fires the selection handler's "Off" branch, which calls
                // SetChartSeriesSource(1, -1, false) and clears the Y title.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            // Same "Off" plus read-back names list for chart 2.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (Int32 i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add((saReadBackValues[i].sValueName));
                }

                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            // Same "Off" plus read-back names list for chart 3.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (Int32 i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add((saReadBackValues[i].sValueName));
                }

                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // Device description text is fetched once per Loaded run and is not bound.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The null check keeps a second Loaded from adding a second calibration control to the
            // grid.
            if (calib == null)
            {
            calib = new ucCalibration_TCP3500(this);
            // Placed in column 1, row 1 of the calibration grid.
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }

            // Seeds the upload address list with this device's address. btnTabUploadUpload_Click
            // converts each list item with Convert.ToByte to build the broadcast address array.
            lbTabUploadAddresses.Items.Add(device.bDevAddr);
        }
        /// <summary>
        /// Click event handler for 'Write Voltage' button in the 'Monitor' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text));
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Debug Tab
        public void UpdateDebugStatusWords(byte[] baStatus)
        {

        }
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }
   #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Upload Tab
        /// <summary>
        /// Upload Tab - Browse Button Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sFileState;
            // Single selection, and the file must already exist; hex files are the first filter
            // choice.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // The success or failure text that ends this log line is appended only after a file
            // has been chosen.
            tbTabUploadStatusLog.AppendText("Opening file...");
             
            // The flag is forced on, so the else branch below runs whatever the Broadcast check
            // box shows, and the parsed file belongs to device.BootloaderBroadcast, the object
            // Upload and Break use.
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // OpenHexFile returns whether parsing worked and gives a status text, which is
                    // appended to the log only on success.
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sFileState))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;

                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sFileState);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new broadcast bootloader replaces any earlier one on every Browse, so a
                    // file loaded by a previous Browse is no longer used.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_Broadcast();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // On success the chosen path is shown in the browse box and the parser's
                    // status text is added to the log; on failure a message box is shown.
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sFileState))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;

                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sFileState);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
        /// <summary>
        /// Upload Tab - Upload button Click Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is stopped or sent unless the user answers Yes.
            if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Communication is stopped on every device in DeviceManager.DevList, not only this
                // one, before the upload starts.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();

                    // The shared transmit buffer is reset after each device is stopped.
                    SerialCom_TCP3500.ResetTxBuffer();
                }

                // The UI thread blocks for 100 ms between stopping traffic and starting the
                // upload.
                Thread.Sleep(100);
                // With the flag forced on, the broadcast branch runs and uses the bootloader that
                // Browse created and loaded, so Browse has to come first.
                device.bBroadCastEnabled = true;

                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
                else
                {
                    // One byte per list entry; an empty list gives a zero-length address array.
                    byte[] addresses = new byte[lbTabUploadAddresses.Items.Count];

                    for (int i = 0; i < lbTabUploadAddresses.Items.Count; i++)
                    {
                        // List items can be the device address added in Loaded, a UInt16 from Add
                        // Address, or a string from the Info tab's Set button; Convert.ToByte
                        // accepts each of these forms.
                        addresses[i] = Convert.ToByte(lbTabUploadAddresses.Items[i]);
                    }
                    
                    // The log box, progress bar and Break button are handed to the bootloader
                    // before StartFWUpload receives the address array.
                    device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                    device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                    device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    device.BootloaderBroadcast.StartFWUpload(addresses);
                }
            }
        }
        /// <summary>
        /// Click event handler for 'Clear Log' button in the 'Upload' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }
        /// <summary>
        /// Click event handler for 'Break Upload' button in the 'Upload' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // The bootloader to stop is chosen from the flag. Browse creates only the broadcast
            // bootloader, so broadcast is turned on again in case Monitor Read or the Broadcast box
            // turned it off since. The flag is then cleared.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }

            device.bBroadCastEnabled = false;
        }
        #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Info Tab
        /// <summary>
        /// Click event handler for 'Reset' button in the 'Info' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // The address reset is sent only after a Yes answer.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }
        /// <summary>
        /// Click event handler for 'Set' button in the 'Info' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 throws on empty text, non-numeric text or values above 65535,
                // and that exception, like any thrown by SetAddress, lands in the catch below,
                // which shows the warning.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));

                // Copying the new address into this box fires tbtabInfoAddr_TextChanged, which
                // parses it again as a byte; a value from 256 to 65535 passes SetAddress here but
                // is ignored by that handler.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                // The upload list is reduced to the single new address, stored as text.
                lbTabUploadAddresses.Items.Clear();
                lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Debug Tab
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit32' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Asks the device to change bit 32 (labelled "INRUSH" in the debug table). The
            // rectangle's colour follows the bound read-back value, so it changes only when new
            // data arrives, not on this click. Only bits 32 to 47 have click handlers here.
            device.ChangeStatusWordBit(32);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit33' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 33, labelled "PFC_ENA" in the debug table.
            device.ChangeStatusWordBit(33);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit34' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 34, labelled "DC-DC DIS".
            device.ChangeStatusWordBit(34);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit35' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 35, labelled "NA".
            device.ChangeStatusWordBit(35);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit36' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 36, labelled "OVP RST ".
            device.ChangeStatusWordBit(36);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit37' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 37, labelled "DC DC OCP".
            device.ChangeStatusWordBit(37);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit38' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 38, labelled "OT FAIL".
            device.ChangeStatusWordBit(38);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit39' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 39, labelled "OUT OK".
            device.ChangeStatusWordBit(39);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit40' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 40, labelled "IN OK".
            device.ChangeStatusWordBit(40);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit41' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 41, labelled "ACSH_OFF".
            device.ChangeStatusWordBit(41);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit42' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 42, labelled "Address INIT OUT".
            device.ChangeStatusWordBit(42);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit43' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 43, labelled "NA".
            device.ChangeStatusWordBit(43);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit44' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 44, labelled "NA".
            device.ChangeStatusWordBit(44);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit45' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 45, labelled "OVP_VO".
            device.ChangeStatusWordBit(45);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit46' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 46, labelled "PBUS FAIL".
            device.ChangeStatusWordBit(46);
        }
        /// <summary>
        /// Click event handler for 'Debug Tab - statusbit47' rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 47, labelled "Address INIT IN", the last bit with a click handler.
            device.ChangeStatusWordBit(47);
        }
        /// <summary>
        /// Click event handler for 'Write Voltage' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debug tab has its own voltage box; text that is empty, non-numeric or above
                // 65535 shows the message instead of being sent.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text));
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Eeprom Tab
        /// <summary>
        /// Click event handler for 'Read Eeprom' button in the 'Eeprom' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor overrides the pointer while ReadEeprom runs on the UI thread, and
            // Arrow is set afterwards.
            Mouse.OverrideCursor = Cursors.Wait;

            device.ReadEeprom();

            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Click event handler for 'Write Eeprom' button in the 'Eeprom' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // The Boolean is the customer-only radio button's state: true writes only the customer
            // area, and false corresponds to the internal-and-customer option. The returned value
            // chooses between the success and invalid-data messages.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            Mouse.OverrideCursor = Cursors.Arrow;
        }
        #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Debug Tab
        /// <summary>
        /// Click event handler for 'Stand By' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // The Monitor tab's Stand By button calls the same helper.
            StandBy();
        }
        /// <summary>
        /// Selection changed event handler for 'Read Interval' combo box in the 'Debug' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Copying the item to the Monitor combo fires the Monitor handler, which also
                // resizes the three chart series with the current ranges.
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // An item that does not convert to 0 to 65535 sets the interval to 0 and turns
                // endless reading off.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }
        /// <summary>
        /// Click event handler for '2 Phase' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Shows a confirmation before the mode change is sent.
            Set2Phase();
        }
        /// <summary>
        /// Click event handler for 'Stand By' button in the 'Debug' tab for all connected PS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // Applies to all connected power supplies through one device call, with no
            // confirmation.
            device.SetStandByAllConnectedPS();
        }
        /// <summary>
        /// Click event handler for 'Inhibit' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }
        /// <summary>
        /// Click event handler for 'Read' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Monitor Read, this does not first clear the broadcast flag or enable serial
            // communication.
            ReadBackEnable();
        }
        /// <summary>
        /// Click event handler for 'Clear Errors' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Clear Errors acts on all connected devices, so it asks first; the Monitor tab has
            // the same dialog.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        /// <summary>
        /// Click event handler for 'Set OVP' button in the 'Debug' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }
        #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Calibration Tab
        /// <summary>
        /// Click event handler for 'Read' button in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // Values read back are shown by the device and calibration objects; this handler only
            // starts the read.
            device.ReadAllCalibrationData();
        }
        /// <summary>
        /// Click event handler for 'Write all' button in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Constants are written in index order 0 to 15. Every box is checked first, so a box
            // that is empty, non-numeric or over 65535 shows a message before anything is sent.
            try
            {
                for (Int32 i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
                for (Int32 i = 0; i < saCalibrationVals.Length; i++)
                {
                    // (UInt16)i is the constant index on the device, so table order in the Loaded
                    // handler fixes which constant each box writes, for example index 3 is "Pwm
                    // Iprim".
                    device.WriteCalibrationConst((UInt16)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write to Eeprom' button in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Sends a single request to store the constants; the text boxes are not read here.
            device.WriteCalibrationConstToEeprom();
        }
        /// <summary>
        /// Click event handler for 'Write default' button in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // Sends the table defaults, not the text box contents, one index at a time, for
            // example index 13 receives 50000 and index 5 receives 0.
            for (Int32 i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((UInt16)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }
        /// <summary>
        /// Text changed event handler for Calibration value 0 text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 0 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0, "Vin L12 Gain", default 32768. The text must parse as 0 to 65535;
                // anything else shows the error instead of writing.
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 1 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 1, "Vin L23 Gain", default 32768.
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 2 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 2, "Vin L31 Gain", default 32768.
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 3 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 3, "Pwm Iprim", default 600.
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 4 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 4, "Vout Set Gain1", default 32768.
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 5 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 5, "Vout Set Offset1", default 0.
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 6 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 6, "Vint Gain", default 32768.
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 7 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 7, "Vint Offset", default 0.
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 8 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 8, "Vout Gain", default 32768.
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 9 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 9, "Vout Offset", default 0.
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 10 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 10, "Iout Gain", default 32768.
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 11 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 11, "Iout Offset", default 0.
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 12 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 12, "Iout PWM", default 2500.
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 13 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 13, "Vout PWM", default 50000.
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 14 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 14, "Vout Set Gain2", default 32768.
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Click event handler for 'Write' button for Calibration value 15 in the 'Calibration' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 15, "Vout Set Offset2", default 0, the last entry of the calibration
                // table.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion


        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Eeprom Tab
        /// <summary>
        /// Click event handler for 'Clear Eeprom' button in the Eeprom tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Sent without a confirmation dialog.
            device.ClearEeprom();
        }
        #endregion

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Monitor Tab
        /// <summary>
        /// Click event handler for 'Write Voltage' button in the 'Monitor' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text that is empty, non-numeric or above 65535 shows the message instead of
                // being sent.
                device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text));
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Click event handler for 'Read' button in the 'Monitor' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Both Read and Stop presses come through here, so each press clears the broadcast
            // flag and enables serial communication before ReadBackEnable decides whether to start
            // or stop.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500.EnableSerialCom(true);

            ReadBackEnable();
        }
        /// <summary>
        /// Selection changed event handler for 'Read Interval' combo box in the 'Monitor' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Copying the item to the Debug combo fires the Debug handler, which copies it
                // back; the item is the same, so no further change occurs.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // Series lengths are reapplied with the current ranges after every interval
                // change.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            catch
            {
                // A non-numeric interval item sets the interval to 0 and stops endless reading.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }
        /// <summary>
        /// Click event handler for 'Inhibit' button in the 'Monitor' tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }
        /// <summary>
        /// Click event handler for 'Stand By' button in the 'Monitor' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }
        /// <summary>
        /// Click event handler for '2 Phase' button in the 'Monitor' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }
        /// <summary>
        /// Click event handler for 'Set OVP' button in the 'Monitor' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }
        /// <summary>
        /// Click event handler for 'Clear Errors' button in the 'Monitor' tab 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        #endregion

        #region Control word
        /// <summary>
        /// Public entry point that takes a control word; it changes no control.
        /// </summary>
        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {
        }
        #endregion

        #region ReadBackEnable
        /// <summary>
        /// The toggle state lives in the two buttons' Content text, which are always set together.
        /// If either button reads "Read", reading starts; otherwise, if either reads "Stop",
        /// reading stops.
        /// </summary>
        public void ReadBackEnable()
        {
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                try
                {
                    // The Debug combo text follows the Monitor combo, and the interval comes from
                    // the Monitor text, so "500" gives uiReadInterval 500; text that is not 0 to
                    // 65535 goes to the catch.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);

                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Each chart's buffer length is set from its X range before reading, for
                    // example 600 for "10 min".
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // The log button is disabled while reading, so logging can be switched on or
                    // off only while stopped.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;

                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    // After a bad interval the bound read-back values are cleared and both buttons
                    // go back to "Read".
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData reports false when no read could start; the buttons and the log
                // button then return to the stopped state.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    btnTabInfoEnableLog.IsEnabled = true;
               }
            }
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                // Stopping re-enables logging and resets both buttons, whichever tab was used.
                device.ReadDeviceDataStop();

                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";

                btnTabInfoEnableLog.IsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Helpers shared by the Monitor and Debug buttons, so both tabs send identical requests.
        /// </summary>
        private void StandBy()
        {
            device.SetStandBy();
        }
        private void Inhibit()
        {
            device.SetInhibit();
        }
        private void Set2Phase()
        {
            // The prompt tells the user that a saved configuration and a restart are needed for
            // the new mode.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + System.Environment.NewLine + System.Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }
        private void SetOVP()
        {
            device.SetOVP();
        }
        /// <summary>
        /// Click event handler for 'Read' button in the 'Info' tab for reading firmware version
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            // Only starts the firmware revision read; the result is shown elsewhere.
            device.ReadFWrevision();
        }
        /// <summary>
        /// Text changed event handler for 'Address for communication' text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Convert.ToByte ignores empty text, non-numeric text and values above 255 through
                // the empty catch, so the GUI address changes only for 0 to 255.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Select tab  
        /// </summary>
        /// <param name="bIdx"></param>
        public void SelectTab(byte bIdx)
        {
            // Applies the index at once and again through the dispatcher at Render priority, so
            // the choice is reapplied after queued work of higher priority, such as data binding,
            // has run.
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Get selected tab
        /// </summary>
        /// <returns></returns>
        public byte GetSelectedTab()
        {
            // With no tab selected, SelectedIndex is -1 and the byte cast returns 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }
        /// <summary>
        /// Save configuration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // Both Save Config buttons call SaveControlConfiguration after the same Yes/No prompt.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }
        /// <summary>
        /// Save configuration from debug tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        #region Chart series
        public void DoEvents()
        {
            // Runs an empty delegate synchronously at Background priority, so the dispatcher first
            // processes all pending work of higher priority, such as layout, rendering and input,
            // before this returns; it must be called from the UI thread.
            Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Grows chart 1's axes and never shrinks them. The X window slides forward to end at the
        /// newest sample count, and the Y maximum jumps to 120% of a new peak.
        /// </summary>
        public void UpdateChart1Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // With "10 min" selected and Maximum 600, a count of 601 gives Maximum 601 and
                // Minimum 1, so the window stays 600 wide.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            else
            {
                // nothing to do
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // From the initial maximum of 10, a value of 230 sets the maximum to 276; later
                // values up to 276 leave it unchanged.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
            else
            {
                // nothing to do
            }
        }
        /// <summary>
        /// Same rules as UpdateChart1Axis, using chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            else
            {
                // nothing to do
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
            else
            {
                // nothing to do
            }
        }
        /// <summary>
        /// Same rules as UpdateChart1Axis, using chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            else
            {
                // nothing to do
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
            else
            {
                // nothing to do
            }
        }
        /// <summary>
        /// A null maximum returns chart 1's Y axis to automatic range until UpdateChart1Axis or the
        /// selection handler sets it again.
        /// </summary>
        public void Chart1Init()
        {
            ((chartTabMonitorChart1.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }
        public void Chart2Init()
        {
            ((chartTabMonitorChart2.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }
        public void Chart3Init()
        {
            ((chartTabMonitorChart3.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }
        /// <summary>
        /// Combo index k greater than 0 selects read-back entry k - 1, so "Vout" at combo index 8
        /// uses series source 7 and the label "Vout [V]".
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // The X window restarts at 0 with the selected width, for example 0 to 600.
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;

                // The Y maximum starts at 10, so the first large value passed to UpdateChart1Axis
                // raises it.
                axisTabMonitorChart1AxisY.Maximum = 10;

                // Re-sends the buffer length after the series source changes.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // "Off" passes source -1 with the enable flag false and clears the axis title.
                device.SetChartSeriesSource(1, (Int16)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }

            // A full garbage collection is forced after every selection change.
            GC.Collect();

        }
        /// <summary>
        /// Same behaviour as the chart 1 handler, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (Int16)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;

                axisTabMonitorChart2AxisY.Maximum = 10;

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (Int16)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }

            GC.Collect();
        }
        /// <summary>
        /// Same behaviour as the chart 1 handler, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (Int16)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;

                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (Int16)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }

            GC.Collect();
        }
        /// <summary>
        /// Ignores the -1 index that occurs when nothing is selected.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // For example, index 2 ("30") gives 1800.
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Keeps the current minimum and moves the maximum, so the window becomes Minimum
                // to Minimum plus 1800.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }
        /// <summary>
        /// Same as the chart 1 range handler, for chart 2.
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
        /// Same as the chart 1 range handler, for chart 3.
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
        #endregion

        /// <summary>
        /// Picks and creates the log file path. The file must exist before the Enable Log button
        /// will accept it.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Title = "Open file";
            // Whichever filter is chosen, btnTabInfoEnableLog_Click always passes "CSV" as the
            // format.
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {
                // Create file 
                try
                {
                    // File.Create makes an empty file or empties an existing one; Close releases
                    // the handle so the device logger can open the file later.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The path is shown only once the file is confirmed to exist.
                if (File.Exists(dlg.FileName))
                {
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
                else
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// The toggle state is the button text "Enable Log" or "Disable Log".
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Any existing path works, including one typed by hand; Browse is not required.
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // While logging, the path box and Browse are disabled so the target cannot
                    // change.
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
                // Disabling passes the same path and format with false, then unlocks the path
                // controls.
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
        /// Opens an edit dialog for the EEPROM row that was double-clicked and sends the edited
        /// decimal value to the device.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Retrieve the ItemsControl and the element the doubleclick occurred on. If either is null, exit
            // Determine the container under the doubleclick. If it is null or the special Value, exit
            // If the container holds no item of the list, exit
            short sSelectedIndex;

            
            var ParentElement = sender as ItemsControl;
            var source = e.OriginalSource as DependencyObject;
            if (ParentElement == null || source == null)
                return;

         

            var ContainerOfOriginalSource = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (ContainerOfOriginalSource == null || ContainerOfOriginalSource == DependencyProperty.UnsetValue)
                return;
            if (ParentElement.ItemContainerGenerator.ItemFromContainer(ContainerOfOriginalSource) == null)
                return;
         
            
            if (lvTabEepromEepromData.SelectedIndex > -1)
            {
                // The index is saved before the selection is cleared; after that sSelectedIndex is
                // the only record of the row.
                sSelectedIndex = (short)lvTabEepromEepromData.SelectedIndex;
                lvTabEepromEepromData.SelectedIndex = -1;
                // The dialog receives the row's address and its decimal, hex and ASCII texts from
                // device.EepromData.
                winEepromDataChange win = new winEepromDataChange(device.EepromData.EepromContent[sSelectedIndex].sAddress, device.EepromData.EepromContent[sSelectedIndex].sValDec, device.EepromData.EepromContent[sSelectedIndex].sValHex, device.EepromData.EepromContent[sSelectedIndex].sValAscii);
                // The dialog is placed at the pointer position measured relative to the main
                // window.
                win.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                win.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                // ShowDialog returns true only when the dialog confirms; cancel leaves the EEPROM
                // data unchanged.
                if (win.ShowDialog() == true)
                {
                    // The Dec text is parsed as a byte, 0 to 255; other text shows a warning. The
                    // row index is passed as the EEPROM position.
                    try
                    {
                        device.UpdateEepromData(Convert.ToByte(win.tbDec.Text), (byte)sSelectedIndex );
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
         /// <summary>
         /// Export eeprom table
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Export creates or empties the chosen CSV file, then asks the device to write the
            // table into it.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // Create file 
                try
                {
                    // Creating the file first empties any previous content before
                    // ExportEepromTable writes to it.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (File.Exists(dlg.FileName))
                {
                    // ExportEepromTable's Boolean result chooses between the success message and
                    // the CSV hint list.
                    if (device.ExportEepromTable(dlg.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
         /// <summary>
         /// Import eeprom table
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Import reads an existing CSV file after a Yes/No prompt; nothing is created or
            // emptied here.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                if (File.Exists(dlg.FileName))
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // ImportEepromTable's Boolean result chooses between the success message
                        // and the CSV hint list.
                        if (device.ImportEepromTable(dlg.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        }

        /// <summary>
        /// Browse, Upload and Break turn this flag on again before they choose a bootloader.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }
        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Browse, Upload and Break turn it on again, so they stay on the broadcast path.
            device.bBroadCastEnabled = false;
        }
        /// <summary>
        /// Adds an address to the broadcast upload list. Values from 0 to 127 are added, 128 to
        /// 65535 are dropped with no message, and empty, non-numeric or larger text shows the
        /// warning.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    // Stored as UInt16 and not checked for duplicates, so the same address can
                    // appear twice in the upload array.
                    lbTabUploadAddresses.Items.Add(Convert.ToUInt16(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            lbTabUploadAddresses.Items.Clear();
        }


        /// <summary>
        /// Listing the ports again on every check refreshes the port list, and the first port is
        /// preselected when any exist.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value)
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

                // The device flag and the Connect button are enabled together; connecting happens
                // only on the button.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unchecking disables the second port, clears the device flag and disconnects the port if
        /// it is open.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!cbTabMonitorEnable2ndCOMport.IsChecked.Value)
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
        /// Toggles the second COM port. Its name comes from the combo text and its baud rate is
        /// copied from the primary port, so both ports run at the same speed.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (!COMport2.Connected)
            {
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                COMport2.BaudRate = COMport.BaudRate;


                // The button switches to "Disconnect" only when connect reports success; a failed
                // attempt leaves it on "Connect".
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

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;
            /// <summary>
            /// Links a rectangle to one bit of a status property. The label gets its text, and the
            /// rectangle's Fill is bound one-way to the named property of the inherited
            /// DataContext, device.DevReadBackData.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                this.recBit = _recBit;
                this.lBit = _lBit;
                this.lBit.Content = _sLabel;
                this.bind = new Binding();

                // The flag picks the converter: false uses StatusToColor and true uses
                // StatusToColorInverted.
                if (!_bLogicInverted)
                    this.bind.Converter = new StatusToColor();
                else
                    this.bind.Converter = new StatusToColorInverted();

                this.bind.Path = new PropertyPath(_sBindingSource);
                // The bit index travels to the converter as a string, for example "59".
                this.bind.ConverterParameter = _bBitIdx.ToString();
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // Once set, the binding lives on the rectangle, so the struct copy in the table
                // only keeps references.
                _recBit.SetBinding(Shape.FillProperty, this.bind);
            }
        }
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            /// <summary>
            /// Links a Monitor text box to one read-back property and stores the display name and
            /// unit label used by the chart combos and axis titles.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                this.tbVal = _tbVal;
                this.lVal = _lVal;
                this.lVal.Content = _sLabel;
                this.sLabel = _sLabel;
                this.sValueName = _sValueName;

                this.bind = new Binding();
                this.bind.Path = new PropertyPath(_sBindingSource);
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // One-way binding, so text typed into the box is not written back to the device
                // data.
                _tbVal.SetBinding(TextBox.TextProperty, this.bind);
            }
        }
        /// <summary>
        /// One calibration constant: a box for the value to write, a read-only-style box showing
        /// the default, a label, and the default used by Write Default. Its index is its position
        /// in saCalibrationVals.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;
            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                this.tbValue = _tbValue;
                this.tbDefaultValue = _tbDefaultValue;
                this.lValue = _lValue;
                this.lValue.Content = _sLabel;
                this.uiDefaultValue = _uiDefaultValue;

                // The default is shown as text once at construction; Write Default sends
                // uiDefaultValue, not this box's text.
                this.tbDefaultValue.Text = this.uiDefaultValue.ToString();
            }

        }
    }
}
