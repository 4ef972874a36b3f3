/*
 * Builds a WPF per-device control panel with Info, Monitor, Debug, EEPROM, Calibration and Upload
 * tabs. It turns button clicks and combo selections into calls on a Device_TCP4000_H090 instance
 * and shows that device's read-back data. The device must be assigned before the control loads.
 * The Loaded handler then calls Initialize, which binds the tab control, the EEPROM list, the
 * upload address list and three chart series to the device's data objects. It also creates
 * StatusBit, ReadBackValue and CalibrationVal entries whose constructors attach labels and
 * bindings to named XAML elements. The Monitor and Debug tabs share one read state, kept in the
 * captions of their Read buttons, and their interval combos mirror each other. Chart X spans are
 * kept in seconds, derived from a minutes table and sent to the device as series lengths. Public
 * methods such as UpdateChart1Axis, UpdateStatusLog and UpdateProgressBar let other code slide
 * axes and report upload progress.
 */
using GardeRex_API;
using JalraRen.TCP4000_H090;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Linq;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Interaction logic for UC_Device.xaml
    /// </summary>
    public partial class ucDevice_TCP4000_H090 : UserControl
    {
        /// <summary>
        /// Device this panel drives. The four-argument constructor sets it, and Initialize, the
        /// Loaded handler and nearly every click handler dereference it. It must therefore be
        /// non-null before the control enters the visual tree.
        /// </summary>
        public Device_TCP4000_H090 device;
        /// <summary>
        /// Calibration sub-control, created on the first Loaded pass and kept afterwards. The null
        /// check in the Loaded handler relies on it, so a later Loaded does not add a second copy
        /// to the calibration grid.
        /// </summary>
        public ucCalibration_TCP4000_H090 calib;
        /// <summary>
        /// X-axis span of chart 1 in seconds: 60 times the minutes entry chosen in its range combo.
        /// For example, index 1 is "10", giving 600. It stays 0 until that combo's SelectionChanged
        /// first runs. It also sets the series length passed to SetSeriesLength for chart 1.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Span of chart 2 in seconds, kept the same way as chart 1's, by
        /// cbTabMonitorChart2AxisXRange_SelectionChanged.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Span of chart 3 in seconds, kept by cbTabMonitorChart3AxisXRange_SelectionChanged. It is
        /// re-sent as a series length whenever reading starts or the read interval changes.
        /// </summary>
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Minutes choices for the three chart range combos. Combo item i is this entry plus "
        /// min", so a combo's SelectedIndex indexes straight into this array. The UpdateChartNAxis
        /// methods read it again to work out each new X minimum, so reordering it changes both
        /// places at once.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        //Status Bits
        StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Monitor-tab status indicators. Each entry's constructor binds one rectangle's Fill to
        /// one bit of the uiStatusWord read-back property.
        /// </summary>
        StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor-tab error indicators. The entries span two properties: bits 2–12 of
        /// uiErrorIndicator1 and bits 0–2 of uiErrorIndicator2.
        /// </summary>
        StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor-tab warning indicators, using only bits 7, 8, 11 and 12 of uiWarningIndicator.
        /// </summary>
        StatusBit[] saWarningBits;
        /// <summary>
        /// Monitor-tab numeric read-backs. Their order matters: chart source combo index n (after
        /// "Off") picks entry n-1 for the Y-axis title.
        /// </summary>
        ReadBackValue[] saReadBackValues;
      

        /// <summary>
        /// Sixteen calibration rows. The array index is the constant number sent by
        /// WriteCalibrationConst and WriteCalibrationConstDefault, so entry order must match the
        /// device's constant numbering.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// Calibration-tab indicator bound to the same bit 62 of uiaDebugStatusWords that the Debug
        /// tab shows as "Calibr Mode Enabled".
        /// </summary>
        StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Designer constructor. The device field stays null here, and Initialize and the Loaded
        /// handler dereference it, so a control built this way needs device set before it loads.
        /// </summary>
        public ucDevice_TCP4000_H090()
        {
            // Creates the XAML-named elements, nothing more.
            InitializeComponent();
        }
        /// <summary>
        /// Runtime constructor. It stores the device, shows its bus address on the Info tab,
        /// selects the first tab and hides the EEPROM write controls when the master license is
        /// off.
        /// </summary>
        public ucDevice_TCP4000_H090(Device_TCP4000_H090 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Must run before any named element is touched, because it creates all of them.
            InitializeComponent();
            // Stored before the address line below, which reads device.bDevAddr.
            device = devTCP;

            // Writing this box can raise tbtabInfoAddr_TextChanged, which forwards the parsed
            // address to SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // Index 0 is the first tab. Initialize later steps through every tab and also ends on
            // index 0.
            tcDeviceControlTabs.SelectedIndex = 0;

            //If master license is not enabled, disable writing of data to EEPROM
            if (License.isMasterLicense == false)
            {
                // Without the master license, five controls are hidden: the EEPROM write button,
                // table import, table export and both write-target radio buttons. Hidden keeps
                // their layout space, unlike Collapsed. Reading the EEPROM and clearing it stay
                // available.
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Method for initialization of the control.
        /// Must be called when new insatnce of UC_Device control is created and added to the control list!
        /// </summary>
        public void Initialize()
        {
            // Bindings built later with relative paths, for status bits and read-back values,
            // resolve against this object for elements inside the tab control, which inherit this
            // DataContext.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
           
            // Each of the six tab items is collapsed here. Selecting them by index below still
            // works, because SelectedIndex does not depend on header visibility.
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;

            // A null Background lets whatever is behind the tab control show through.
            tcDeviceControlTabs.Background = null;

            // The EEPROM list view binds to device.EepromData. The double-click editor indexes
            // EepromData.EepromContent by the selected row number.
            lvTabEepromEepromData.DataContext = device.EepromData;

            // The upload address list shows device.DevReadBackData.DevicesConnectedList. Add
            // Address, Clear List and Set Address change that list through the device.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)this.chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)this.chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)this.chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // A TabControl builds only the selected tab's content. Stepping SelectedIndex through
            // 0 to 5 therefore makes each tab generate its content once, and the last line returns
            // to tab 0. Each step also raises the tab control's own SelectionChanged handlers.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        /// <summary>
        /// Loaded can run again whenever the control re-enters the visual tree. The combobox fills
        /// below are guarded by Items.Count == 0 and calib is created only once. Initialize and the
        /// bit and value arrays with their bindings run again on every pass.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs on every Loaded pass, so the DataContext, the item sources and the
            // tab stepping are redone each time the control re-enters the visual tree.
            Initialize();

            // ReturnImage turns the embedded device picture into an image source for the Info tab.
            var bitmap = JalraRen.Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_tcp4000_h090);
            // Shows the device picture on the Info tab.
            imgTabInfoDeviceImage.Source = bitmap;
           
            // Assigns the same bitmap a second time; the result equals the first assignment.
            imgTabInfoDeviceImage.Source = bitmap;

            // Assigning the source and then SelectedIndex 0 raises
            // cbTabMonitorReadInterval_SelectionChanged. That handler sends the first interval
            // entry to the device and copies it to the Debug combo.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            // The Debug combo gets the same list. Its handler writes ulReadInterval and copies its
            // selection back to the Monitor combo. WPF raises SelectionChanged only when the
            // selection really changes, so the two handlers stop after one round.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            

            //Organize Status bits in array for easier usage in the code
            this.saDebugStatusBits = new StatusBit[]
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
                new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15, "Inhibit By SC", true, "uiaDebugStatusWords", 15),
                new StatusBit(this.recTabDebugStatusBit16, this.lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                new StatusBit(this.recTabDebugStatusBit17, this.lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                new StatusBit(this.recTabDebugStatusBit18, this.lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                new StatusBit(this.recTabDebugStatusBit19, this.lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                new StatusBit(this.recTabDebugStatusBit20, this.lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                new StatusBit(this.recTabDebugStatusBit21, this.lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                new StatusBit(this.recTabDebugStatusBit22, this.lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                new StatusBit(this.recTabDebugStatusBit23, this.lTabDebugStatusBit23, "Stand By Mode ", true, "uiaDebugStatusWords", 23),
                new StatusBit(this.recTabDebugStatusBit24, this.lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(this.recTabDebugStatusBit25, this.lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25),
                new StatusBit(this.recTabDebugStatusBit26, this.lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26),
                new StatusBit(this.recTabDebugStatusBit27, this.lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27),
                new StatusBit(this.recTabDebugStatusBit28, this.lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28),
                new StatusBit(this.recTabDebugStatusBit29, this.lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29),
                new StatusBit(this.recTabDebugStatusBit30, this.lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30),
                new StatusBit(this.recTabDebugStatusBit31, this.lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),
                new StatusBit(this.recTabDebugStatusBit32, this.lTabDebugStatusBit32, "INRUSH Enabled", false, "uiaDebugStatusWords", 32),
                new StatusBit(this.recTabDebugStatusBit33, this.lTabDebugStatusBit33, "PFC_Enabled", false, "uiaDebugStatusWords", 33),
                new StatusBit(this.recTabDebugStatusBit34, this.lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                new StatusBit(this.recTabDebugStatusBit35, this.lTabDebugStatusBit35, "OTP Fail", false, "uiaDebugStatusWords", 35),
                new StatusBit(this.recTabDebugStatusBit36, this.lTabDebugStatusBit36, "OVP Reset ", false, "uiaDebugStatusWords", 36),
                new StatusBit(this.recTabDebugStatusBit37, this.lTabDebugStatusBit37, "DC-DC OCP", false, "uiaDebugStatusWords", 37),
                new StatusBit(this.recTabDebugStatusBit38, this.lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                new StatusBit(this.recTabDebugStatusBit39, this.lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                new StatusBit(this.recTabDebugStatusBit40, this.lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                new StatusBit(this.recTabDebugStatusBit41, this.lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                new StatusBit(this.recTabDebugStatusBit42, this.lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                new StatusBit(this.recTabDebugStatusBit43, this.lTabDebugStatusBit43, "VOUT Ref Set EEPROM N/A", false, "uiaDebugStatusWords", 43),
                new StatusBit(this.recTabDebugStatusBit44, this.lTabDebugStatusBit44, "VOUT Ref Set EEPROM FAIL", false, "uiaDebugStatusWords", 44),
                new StatusBit(this.recTabDebugStatusBit45, this.lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                new StatusBit(this.recTabDebugStatusBit46, this.lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                new StatusBit(this.recTabDebugStatusBit47, this.lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),
                new StatusBit(this.recTabDebugStatusBit48, this.lTabDebugStatusBit48, "CRC Calib.Const.EEPROM Fail", true, "uiaDebugStatusWords", 48),
                new StatusBit(this.recTabDebugStatusBit49, this.lTabDebugStatusBit49, "PFC Error", true, "uiaDebugStatusWords", 49),
                new StatusBit(this.recTabDebugStatusBit50, this.lTabDebugStatusBit50, "Inrush Fail", true, "uiaDebugStatusWords", 50),
                new StatusBit(this.recTabDebugStatusBit51, this.lTabDebugStatusBit51, "VIN Asymmetric Line Fail", true, "uiaDebugStatusWords", 51),
                new StatusBit(this.recTabDebugStatusBit52, this.lTabDebugStatusBit52, "Primary OK", true, "uiaDebugStatusWords", 52),
                new StatusBit(this.recTabDebugStatusBit53, this.lTabDebugStatusBit53, "VIN Asymmetric Line Warn.", true, "uiaDebugStatusWords", 53),
                new StatusBit(this.recTabDebugStatusBit54, this.lTabDebugStatusBit54, "2Phase Operation", true, "uiaDebugStatusWords", 54),
                new StatusBit(this.recTabDebugStatusBit55, this.lTabDebugStatusBit55, "VOUT UV Detection Enabl.", true, "uiaDebugStatusWords", 55),
                new StatusBit(this.recTabDebugStatusBit56, this.lTabDebugStatusBit56, "SW OV Detection Enabl.", true, "uiaDebugStatusWords", 56),
                new StatusBit(this.recTabDebugStatusBit57, this.lTabDebugStatusBit57, "INPUT Volt. Sag Detected", true, "uiaDebugStatusWords", 57),
                new StatusBit(this.recTabDebugStatusBit58, this.lTabDebugStatusBit58, "OUTP. Voltage in Range", true, "uiaDebugStatusWords", 58),
                new StatusBit(this.recTabDebugStatusBit59, this.lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                new StatusBit(this.recTabDebugStatusBit60, this.lTabDebugStatusBit60, "Over Load Fail", true, "uiaDebugStatusWords", 60),
                new StatusBit(this.recTabDebugStatusBit61, this.lTabDebugStatusBit61, "Eeprom Write Enabled", true, "uiaDebugStatusWords", 61),
                new StatusBit(this.recTabDebugStatusBit62, this.lTabDebugStatusBit62, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
                new StatusBit(this.recTabDebugStatusBit63, this.lTabDebugStatusBit63, "Reserved", false, "uiaDebugStatusWords", 63),
            };

            // Eight Monitor status bits from uiStatusWord. Only "Present" (bit 4) passes false, so
            // it uses StatusToColor, while the other seven use StatusToColorInverted.
            this.saStatusBits = new StatusBit[]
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
            //Organize Status bits in array for easier usage in the code
            this.saErrorBits = new StatusBit[]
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
                new StatusBit(this.recTabMonitorErrorBit11, this.lTabMonitorErrorBit11, "Inrush Fail", true, "uiErrorIndicator1", 11),
                new StatusBit(this.recTabMonitorErrorBit12, this.lTabMonitorErrorBit12, "Vin Asym Fail", true, "uiErrorIndicator1", 12),

                new StatusBit(this.recTabMonitorError2Bit0, this.lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(this.recTabMonitorError2Bit1, this.lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(this.recTabMonitorError2Bit2, this.lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2),
            };
            //Organize Status bits in array for easier usage in the code
            this.saWarningBits = new StatusBit[]
            {
                new StatusBit(this.recTabMonitorWarningBit7, this.lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(this.recTabMonitorWarningBit8, this.lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                new StatusBit(this.recTabMonitorWarningBit11, this.lTabMonitorWarningBit11, "EWW ", true, "uiWarningIndicator", 11),
                new StatusBit(this.recTabMonitorWarningBit12, this.lTabMonitorWarningBit12, "Vin Asym Warning ", true, "uiWarningIndicator", 12),
            };

            //Organize read-back values
            this.saCalibrationVals = new CalibrationVal[16]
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
                new CalibrationVal(this.tbTabCalibrationCalibValDefault15, 0, this.tbTabCalibrationCalibVal15, this.lTabCalibrationCalibVal15, "Vout Set Offset2"),
            };
            //Organize Status bits in array for easier usage in the code
            this.saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(this.recTabCalibrationStatusBit0, this.lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
            };

            //Organize read-back values
            this.saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(this.tbTabMonitorVinL1, this.lTabMonitorVinL1, "VinL12 [Vac]","uiVinL1", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(this.tbTabMonitorVinL2, this.lTabMonitorVinL2, "VinL23 [Vac]","uiVinL2", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(this.tbTabMonitorVinL3, this.lTabMonitorVinL3, "VinL31 [Vac]","uiVinL3", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL1, this.lTabMonitorFreqL1, "FreqL12 [Hz]","uiFreqL1", device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL2, this.lTabMonitorFreqL2, "FreqL23 [Hz]","uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL3, this.lTabMonitorFreqL3, "FreqL31 [Hz]","uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(this.tbTabMonitorTamb, this.lTabMonitorTamb, "Tamb [degC]","uiTamb", device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(this.tbTabMonitorVout, this.lTabMonitorVout, "Vout [V]","uiVout", device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(this.tbTabMonitorIout, this.lTabMonitorIout, "Iout [A]","uiIout", device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(this.tbTabMonitorPout, this.lTabMonitorPout, "Pout [W]","uiPout", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(this.tbTabMonitorVint, this.lTabMonitorVint, "Vint [V]","uiVint", device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(this.tbTabMonitorVref, this.lTabMonitorVref, "Vref [V]","uiVref", device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(this.tbTabMonitorTsec, this.lTabMonitorTsec, "Tsec [degC]","uiTsec", device.saMonitorReadBackValues[12].sValName),



            };
            //Configuration for Chart1 X Axis range and ComobBox initialization
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Each combo is filled only when it is still empty. A second Loaded pass keeps the
                // items and the user's current choice instead of adding duplicates.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // Produces "1 min", "10 min", "30 min" and "60 min", in the same order as
                    // sAxisXRangeInMinutes.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10". The handler sets uiChart1AxisXRange to 600, moves the axis
                // maximum to minimum + 600 and passes 600 to SetSeriesLength(1, ...).
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            //Configuration for Chart2 X Axis range and ComobBox initialization
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                // Chart 2 gets the same four choices and the same default, so its initial span is
                // also 600.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Raises cbTabMonitorChart2AxisXRange_SelectionChanged, which sets
                // uiChart2AxisXRange to 600.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            //Configuration for Chart3 X Axis range and ComobBox initialization
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                // Chart 3 uses the same guard and choices as charts 1 and 2.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Raises cbTabMonitorChart3AxisXRange_SelectionChanged, which sets
                // uiChart3AxisXRange to 600.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }
            //ComboBox chart1 source selection initialization
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" sits at index 0 and shifts every value by one. Index 1 is
                // saReadBackValues[0] (VinL12), and index 13 is saReadBackValues[12] (Tsec).
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Items show sValueName, which comes from device.saMonitorReadBackValues. The axis
                // title uses the separate sLabel text instead.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Index 0 raises the selection handler, which disables chart 1's source by passing
                // -1 with false.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            //ComboBox chart2 chart source selection initialization
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // Chart 2's source list has the same layout: "Off" first, then one entry per
                // read-back value.
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starts chart 2 with its source off.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            //ComboBox chart3 chart source selection initialization
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // Chart 3's source list has the same layout as charts 1 and 2.
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starts chart 3 with its source off.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }


            //Insert device info when control is loaded 
            this.tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            //Create Calibration tab UI element and insert it at location 1,1 in Grid in Calibration tab
            if (calib == null)
            {
                // The sub-control receives this panel as its constructor argument and goes into
                // column 1, row 1 of the calibration grid. The calib null check stops repeated
                // Loaded passes from adding more copies.
                calib = new ucCalibration_TCP4000_H090(this);
                Grid.SetColumn(calib, 1);
                Grid.SetRow(calib, 1);
                gTabCalibration.Children.Add(calib);
            }




        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }



        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Paints debug status bit 0's rectangle red.
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        #region TAB_INFO_FUNCTIONS

        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // Needs confirmation; only Yes calls ResetAddress, and the address box is left
            // unchanged.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();

            }
        }
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Order: the typed text goes to the device as a UInt16, is echoed into the current
                // address box (raising its TextChanged handler), and then the upload list is
                // replaced with only this address. Empty or non-numeric text lands in the catch
                // and shows the warning.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                // Clearing first means a later Upload targets only the newly set address, not
                // addresses gathered before.
                device.ClearDeviceToUploadList();
                device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device for its firmware revision. The result is shown by other code, not
            // here.
            device.ReadFWrevision();
        }
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that isn't a whole number from 0 to 255 is dropped silently, so the GUI
                // address keeps its last good value while the user is typing.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The save dialog only picks a path. The file is created here so that Enable Log can
            // later pass its File.Exists check.
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();

            saveFileDlg.Title = "Open file";
            // Three filter entries: CSV, XLSX and all files. The chosen filter does not change the
            // format, because logging is always started as "CSV".
            saveFileDlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            Nullable<bool> _result = saveFileDlg.ShowDialog();

            // This text goes to the Upload tab's log, and it is written even when the dialog is
            // cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (_result == true)
            {
                try
                {
                    // File.Create makes the file or truncates an existing one to zero length.
                    // Close releases the handle so the logger can open the file later.
                    File.Create(saveFileDlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A second check after creation; either failure shows the same message and leaves
                // the path box unchanged.
                if (!System.IO.File.Exists(saveFileDlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The path is kept only in this text box, and btnTabInfoEnableLog_Click reads it
                // back from here.
                tbTabInfoLogFile.Text = saveFileDlg.FileName;

            }
        }
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the logging state. The literals here and in the
            // branches below must match exactly for the toggle to work.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // A hand-typed path that doesn't exist is refused here; Browse is the way to
                // create the file.
                if (!System.IO.File.Exists(tbTabInfoLogFile.Text))
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The format argument is always "CSV", whatever extension the file has.
                device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");

                btnTabInfoEnableLog.Content = "Disable Log";
                // While logging, the path box and Browse are locked so the target can't change
                // mid-log. ReadBackEnable separately disables this button while reading runs.
                tbTabInfoLogFile.IsEnabled = false;
                btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                lTabInfoLogEnabled.Content = "Logging enabled...";
                btnTabInfoLogFileBrowse.IsEnabled = false;
            }
            else
            {
                // Stopping passes the same path with false, then restores the captions and
                // re-enables the path controls.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");

                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        #endregion

        #region UOB_LSXX_MONITOR_PAGE_FUNCTIONS
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Monitor Read turns broadcast off; Upload and Break turn it on again.
            device.bBroadCastEnabled = false;
            //Enable COM port communication if it was kept disable after search bus function execution
            SerialCom_TCP4000_H090.EnableSerialCom(true);
            // ReadBackEnable decides start or stop from the button captions, so this one button
            // both starts and stops reading.
            ReadBackEnable();
        }
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // Convert.ToUInt16 throws for an entry that isn't a number, which sends control to
                // the catch. After a numeric interval, all three chart series lengths are sent
                // again using the current spans.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Mirrors the choice into the Debug combo. Because it is the same item, the Debug
                // handler's echo back here doesn't raise a second change.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // A numeric choice disables the custom interval box, so ReadBackEnable reads the
                // combo value instead of the box.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch {

                // Non-numeric entries are told apart by text. The first entry of sReadIntervals
                // sets interval 0 with the custom box off. The last entry also sets 0 but enables
                // the custom box, whose seconds ReadBackEnable later multiplies by 1000. Any other
                // non-numeric entry changes nothing.
                if(cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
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

            // Runs on both paths, so the Debug combo shows the same choice even when the catch was
            // taken.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }
        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Monitor and Debug Inhibit buttons share this helper, so both send the same
            // device.SetInhibit call.
            Inhibit();
        }
        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // Shares StandBy with the Debug tab's stand-by button.
            StandBy();
        }
        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Shares Set2Phase, including its confirmation box, with the Debug tab.
            Set2Phase();
        }
        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            // Shares SetOVP with the Debug tab.
            SetOVP();
        }
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Needs confirmation; the prompt speaks of every connected device, and only Yes calls
            // ClearErrors.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
        }

        #endregion
        #region TAB_MONITOR_COM_SETTINGS
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            // The port list is taken again each time the box is ticked, so ports plugged in since
            // last time appear.
            if (cbTabMonitorEnable2ndCOMport.IsChecked == true)
            {
                //Enable ComboBox
                cbTabMonitor2ndCOM.IsEnabled = true;

                //Set source and index
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    // Clears the combo's DataContext when it already has items; the list itself
                    // comes from the ItemsSource set next.
                    cbTabMonitor2ndCOM.DataContext = null;
                }
                // Replaces the combo's items with the current port names from
                // COMport.GetPortNames.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    // Selects the first port only when at least one exists; with none, the
                    // selection stays empty and Connect would use empty text.
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                }

                // Tells the device a second port is enabled; the unchecked handler clears it
                // again.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;

            }
        }
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // Toggles on COMport2.Connected. The caption changes to "Disconnect" only when connect
            // returns true; on failure it stays "Connect".
            if (COMport2.Connected == false)
            {
                // The port name comes from the combo's displayed text, not its SelectedItem.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                // The second port always uses the primary port's current baud rate.
                COMport2.BaudRate = COMport.BaudRate;
                if (COMport2.connect() == true)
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

        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            // Disables the port combo and Connect button and clears the device flag.
            if (cbTabMonitorEnable2ndCOMport.IsChecked == false)
            {
                //Clear ComboBox
                cbTabMonitor2ndCOM.IsEnabled = false;

                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;

                // An open second port is closed when the box is unticked, and the caption is reset
                // so the next tick starts from "Connect".
                if (COMport2.Connected == true)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }

            }
        }

        #endregion

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // Same confirmation and call as the Debug tab's Save Config button. The message says
            // the settings apply at the next device start-up.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "Off"; any other index n selects read-back value n-1 as chart 1's source.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // Chart numbers are 1-based here, while device.saChartSeries is 0-based:
                // Initialize binds chart 1 to saChartSeries[0].
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                // The X axis restarts at 0 through the span, for example 0 to 600 for "10 min".
                // UpdateChart1Axis moves it as samples arrive.
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;

                // The Y-axis title uses sLabel of the matching read-back entry, for example "Vout
                // [V]" for index 8.
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(int)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // The Y maximum resets to 10 for a new source. UpdateChart1Axis raises it to 1.2
                // times any larger sample.
                axisTabMonitorChart1AxisY.Maximum = 10;

                // Sends the current span again so the series length matches the X window shown.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // "Off" passes -1 with false and blanks the title; the axis limits stay as they
                // were.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);

                axisTabMonitorChart1AxisY.Title = "";
            }
            // Forces a full garbage collection after every source change.
            GC.Collect();

        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same flow as chart 1, but for chart 2 and saChartSeries[1].
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                // Chart number 2 with the zero-based read-back index.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;

                // Title from sLabel at SelectedIndex - 1.
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(int)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                // Off: -1 with false.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);

                axisTabMonitorChart2AxisY.Title = "";
            }
            // Full collection after each change, as for chart 1.
            GC.Collect();

        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same flow for chart 3, bound to saChartSeries[2].
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                // Chart number 3 with the zero-based read-back index.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;

                // Title from the matching read-back label.
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(int)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                // Off: -1 with false.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);

                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();

        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while no item is selected, which this guard skips so the minutes
            // array is never indexed with -1.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Minutes times 60. For example, "30" gives 1800 and "60" gives 3600, which fits
                // the ushort.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Keeps the window's start and moves only its end, so the visible span becomes the
                // new range even after the window has slid.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // The device gets the same span as chart 1's series length.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Chart 2 span: minutes times 60.
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                // Keeps the start; only the end moves.
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Chart 3 span: minutes times 60.
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                // Keeps the start; only the end moves.
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        #region TAB_UPLOAD_FUNCTIONS

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            String sTempLog;


            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();

            openFileDlg.Title = "Open file";
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            // Hex files first, then all files; CheckFileExists makes the dialog reject names that
            // don't exist.
            openFileDlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            Nullable<bool> _result = openFileDlg.ShowDialog();

            // Written before the result is checked, so a cancelled dialog still leaves "Opening
            // file..." in the log.
            tbTabUploadStatusLog.AppendText("Opening file...");

            //Enable broadcast upload
            device.bBroadCastEnabled = true;

            // On cancel nothing is parsed, and the previously created loader and the path text
            // stay as they were.
            if (_result == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    // Single-unit loader, created fresh for each browse.
                    device.Bootloader = new Bootloader_TCP4000_H090();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile returns false for a file it can't parse. On success, sTempLog
                    // carries its parse report, which is appended to the log.
                    if (device.Bootloader.OpenHexFile(openFileDlg.FileName, out sTempLog) == true)
                    {
                        //Add file in texbox for browse
                        tbTabUploadBrowse.Text = openFileDlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sTempLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Each Browse creates a fresh broadcast loader, which replaces any file parsed
                    // before. Upload uses this instance.
                    device.BootloaderBroadcast = new Bootloader_TCP4000_H090_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // Parses into the broadcast loader; on success, its report is appended and the
                    // path box shows the file.
                    if (device.BootloaderBroadcast.OpenHexFile(openFileDlg.FileName, out sTempLog) == true)
                    {
                        //Add file in texbox for browse
                        tbTabUploadBrowse.Text = openFileDlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sTempLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        // A parse failure leaves the path box unchanged and shows the error box.
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // At least one address must be in the upload list. Set Address and Add Address fill
            // it.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Communication stops on every device in DeviceManager.DevList, not just this
                    // one, and the shared serial TX buffer is reset after each stop.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP4000_H090.ResetTxBuffer();
                    }
                    // Blocks the UI thread for 100 ms between stopping communication and setting
                    // up the upload.
                    System.Threading.Thread.Sleep(100);

                    // The log box, progress bar and break button go to the broadcast loader, the
                    // one Browse created and RunUpload uploads through. Monitor Read clears the
                    // flag, so broadcast is turned on again here.
                    device.bBroadCastEnabled = true;
                    if (device.bBroadCastEnabled == false)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                    }
                    else
                    {
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = this.btnBreakUpload;
                    }
                    // Starts the upload through the loader whose log box, progress bar and break
                    // button were just attached.
                    device.RunUpload();
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the text; the progress bar keeps its value.
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // The loader to stop is chosen by the flag, which is then cleared only when a
            // single-unit loader exists, so a later Break never selects a missing one.
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            //DISABLE BROADCAST UPLOAD
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The broadcast flag is also set by Browse, Upload and Break and cleared by Monitor
            // Read, so this box's check state can differ from the flag.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the flag here is undone the next time Browse, Upload or Break runs.
            device.bBroadCastEnabled = false;
        }
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For example, "100" is added. "200" converts but fails the 127 check and is
                // skipped without any message. "abc" or "70000" throws into the catch and shows
                // the message.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    device.AddDeviceToUploadList((byte)Convert.ToByte(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            // Empties the upload address list; the bound list box updates through
            // DevicesConnectedList.
            device.ClearDeviceToUploadList();
        }
        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device to scan the bus. The comment in btnTabMonitorRead_Click notes that
            // serial communication may stay disabled afterwards until Monitor Read re-enables it.
            device.SearchBus();
        }
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {

            // Only bits 0–4 and 15 come from check boxes; bits 5–14 are always false.
            Boolean[] baTemp = new Boolean[16];

            // The (Boolean) cast needs each box to be checked or unchecked, not in the null third
            // state.
            baTemp[0] = (Boolean)cbTabUploadControlWord0.IsChecked;
            baTemp[1] = (Boolean)cbTabUploadControlWord1.IsChecked;
            baTemp[2] = (Boolean)cbTabUploadControlWord2.IsChecked;
            baTemp[3] = (Boolean)cbTabUploadControlWord3.IsChecked;
            baTemp[4] = (Boolean)cbTabUploadControlWord4.IsChecked;
            baTemp[15] = (Boolean)cbTabUploadControlWord15.IsChecked;

            // With "to all" ticked, the call gets true after confirmation; No sends nothing.
            if (cbTabUploadSetControlWordToAll.IsChecked == true)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baTemp, true);
                }
            }
            else
            {

                // Otherwise the message box is shown first, and then the call always runs with
                // false.
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreateControlWordForAllDevices(baTemp, false);
            }
        }
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text is parsed before anything is sent; bad text jumps to the catch and no
                // boxes are changed. On success the same text is copied to the Debug and Monitor
                // setpoint boxes, and a line ending in a newline goes to the upload log.
                device.SetOutputVoltageGlobal(Convert.ToDouble(tbTabUploadSetVoutVoltage.Text), (Boolean)this.cbTabUploadSaveVoutToEeprom.IsChecked);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                UpdateStatusLog("Vout has been set to all devices !!",1); 
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region TAB_EEPROM_FUNCTIONS
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the blocking ReadEeprom call. The override is then set to
            // Arrow rather than cleared.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;

        }
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // With the customer-only radio checked, true is passed; with the other radio, false.
            // The boolean result chooses which message appears.
            if (device.WriteEeprom((Boolean)rbTabEepromWriteToCustomerOnly.IsChecked) == true)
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

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Is the datagrid empty
            ItemsControl control = sender as ItemsControl;
            // These null checks cover a sender that isn't an ItemsControl and a click source that
            // isn't a DependencyObject.
            DependencyObject obj2 = e.OriginalSource as DependencyObject;
            if ((control == null) || (obj2 == null))
                return;

            // Get the object for the row
            DependencyObject obj3 = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            // ContainerFromElement walks up from the clicked element to its row container. Null or
            // UnsetValue means the click was not on a row, such as empty space below the last row.
            if ((obj3 == null) || (obj3 == DependencyProperty.UnsetValue))
                return;

            // Get row number 
            if (control.ItemContainerGenerator.ItemFromContainer(obj3) != null && (short)lvTabEepromEepromData.SelectedIndex > -1)
            {
                // Set new data in datagrid
                short sIndex = (Int16)lvTabEepromEepromData.SelectedIndex;
                // The selection is cleared before the dialog opens; the saved sIndex alone drives
                // the edit.
                lvTabEepromEepromData.SelectedIndex = -1;
                // The dialog is prefilled with the row's address and its value in decimal, hex and
                // ASCII, all read from EepromContent at that index.
                winEepromDataChange inputWin = new winEepromDataChange(device.EepromData.EepromContent[sIndex].sAddress, device.EepromData.EepromContent[sIndex].sValDec, device.EepromData.EepromContent[sIndex].sValHex, device.EepromData.EepromContent[sIndex].sValAscii);
                // The cursor position relative to the main window is used for the dialog's Left
                // and Top.
                inputWin.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                inputWin.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                // ShowDialog returns a nullable bool; only true applies the edit, so Cancel or
                // closing the window changes nothing.
                if ((bool)inputWin.ShowDialog() == true)
                {
                    // inputWin.tbDec must hold 0 to 255; other text shows a warning. The row index
                    // is passed as a byte, so rows from 256 upward wrap (256 becomes 0).
                    try
                    {
                        device.UpdateEepromData((byte)Convert.ToByte(inputWin.tbDec.Text), (byte)(sIndex));
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }





            }
        }

        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();

            saveFileDlg.Title = "Save file";
            // CSV is the only filter offered for export.
            saveFileDlg.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> _result = saveFileDlg.ShowDialog();

            if (_result == true)
            {
                try
                {
                    // Creates or truncates the target first, so ExportEepromTable writes into an
                    // existing empty file.
                    File.Create(saveFileDlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!System.IO.File.Exists(saveFileDlg.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // An export failure shows the same checklist message as an import failure.
                if (device.ExportEepromTable(saveFileDlg.FileName) == true)
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();

            openFileDlg.Title = "Open file";
            // Import accepts CSV only, matching the export format.
            openFileDlg.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> _result = openFileDlg.ShowDialog();

            if (_result == true)
            {
                // The file is checked again before use, even though the dialog just returned it.
                if (!System.IO.File.Exists(openFileDlg.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The table is replaced only after Yes; No leaves the current table and list view
                // unchanged.
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    // On success, the list view shows the new content through its binding to
                    // device.EepromData.
                    if (device.ImportEepromTable(openFileDlg.FileName) == true)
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

        #endregion
        #region TAB_CALIBRATION_FUNCTIONS

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device for every calibration constant.
            device.ReadAllCalibrationData();
        }
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first pass converts every box only to reach the catch on bad input; its
                // results are discarded.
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
            // Index i is the constant number sent to the device. A box that doesn't parse as
            // UInt16 shows a message before any constant is written.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Constant i goes with box i. For example, i = 13 sends
                // tbTabCalibrationCalibVal13, labelled "Vout PWM".
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Stores the constants currently held by the device into its EEPROM; the text boxes
            // are not read.
            device.WriteCalibrationConstToEeprom();
        }
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Sends each stored default, for example 32768 for constant 0 and 50000 for
                // constant 13. The value and default boxes are neither read nor changed.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The return value sets the caption: true gives "Disable Calibration Mode", false
            // gives "Enable Calibration Mode".
            if (device.EnableCalibrationMode() == true)
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else { btnTabEnableCalibrationMode.Content = "Enable Calibration Mode"; }
        }
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 0 ("Vin L12 Gain"), the same number WriteAll uses for index 0.
                // Non-numeric text or values outside 0–65535 show the message and send nothing.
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
                // Constant 1, "Vin L23 Gain", default 32768.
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
                // Constant 2, "Vin L31 Gain".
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
                // Constant 3, "Pwm Iprim", whose default is 600 rather than 32768.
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
                // Constant 4, "Vout Set Gain1".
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
                // Constant 5, "Vout Set Offset1", default 0.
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
                // Constant 6, "Vint Gain".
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
                // Constant 7, "Vint Offset".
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
                // Constant 8, "Vout Gain".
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
                // Constant 9, "Vout Offset".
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
                // Constant 10, "Iout Gain".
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
                // Constant 11, "Iout Offset".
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
                // Constant 12, "Iout PWM", default 2500.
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
                // Constant 13, "Vout PWM", default 50000.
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
                // Constant 14, "Vout Set Gain2".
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
                // Constant 15, the last, matching saCalibrationVals' top index.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Runs without a confirmation box.
            device.ClearEeprom();
        }
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bad text throws into the catch; a false return shows the same message. The
                // setpoint is copied to the Upload and Debug boxes only when the device accepts
                // it.
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), (Boolean)this.cbTabMonitorSaveVoutToEeprom.IsChecked) == true)
                {
                    tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                    tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
                }
                else { MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The Debug combo writes ulReadInterval directly rather than calling
                // SetMonitorReadInterval, and touches neither the series lengths nor the custom
                // box. A non-numeric entry sets the interval to 0 and turns endless reading off.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Echoes the choice to the Monitor combo. Its handler raises SelectionChanged only
                // if the item differs, so the loop ends.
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
            // Applies stand-by to every connected unit in one device call, unlike StandBy(), which
            // calls SetStandBy.
            device.SetStandByAllConnectedPS();
        }
        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as Monitor's Read, but it neither clears bBroadCastEnabled nor
            // re-enables serial communication.
            ReadBackEnable();
        }
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Same prompt and call as the Monitor tab's Clear Errors.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        #region TAB_DEBUG_STATUSWORD_CHANGE
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bits 32–47 of uiaDebugStatusWords can be clicked. The number sent equals the bit
            // index bound to that rectangle.
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 33, "PFC_Enabled".
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 34, "DC-DC DIS".
            device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 36, "OVP Reset".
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
            // Bit 40, "IN OK".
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
            // Bit 43, "VOUT Ref Set EEPROM N/A".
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
            // Bit 47, the last clickable bit.
            device.ChangeStatusWordBit(47);
        }

        #endregion

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The return value is ignored, and the save flag comes from the Monitor tab's
                // check box. The text is copied to the Upload and Monitor boxes whenever parsing
                // succeeds.
                device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), (Boolean)cbTabMonitorSaveVoutToEeprom.IsChecked);
                tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch (Exception)
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Same call as the Monitor tab's Save Config after the same confirmation.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }
        /// <summary>
        /// Button click event fro read button from Monitor and Debug pages
        /// </summary>
        public void ReadBackEnable()
        {
            // Set only when an interval was sent successfully; it chooses between starting endless
            // reading and turning reading off.
            Boolean bMonitorReadIntervalSet = false;

            // Either caption reading "Read" starts reading. Both captions are always set together
            // below, so they normally agree.
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                // The custom box is enabled only when the last interval entry is picked (see the
                // Monitor combo handler).
                if (tbTabMonitorCustomReadInterval.IsEnabled == true)
                {
                    try
                    {
                        // Custom seconds are multiplied by 1000, so "5" sends 5000. Negative or
                        // non-numeric text fails and shows the message.
                        device.SetMonitorReadInterval((uint)Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bMonitorReadIntervalSet = true;
                    }

                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bMonitorReadIntervalSet = false;
                    }

                }
                else
                {
                    try
                    {
                        // Uses the combo's displayed text. A non-numeric entry fails silently and
                        // falls into the branch that turns reading off.
                        device.SetMonitorReadInterval((ushort)Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bMonitorReadIntervalSet = true;
                    }
                    catch
                    {
                        bMonitorReadIntervalSet = false;
                    }
                }


                if (bMonitorReadIntervalSet == true)
                {
                    // Keeps the Debug combo's text in step with the interval just sent.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

                    // Endless reading on, both captions switched to "Stop", series lengths re-sent
                    // with the current spans, and the log toggle locked while reading runs.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    this.btnTabInfoEnableLog.IsEnabled = false;




                }
                else
                {
                    // After a failed interval: interval 0, endless reading off, "Read" captions
                    // and cleared bound data. The read request below is still sent.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                //Send read request
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    this.btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                //Break reading loop
                device.ReadDeviceDataStop();

                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                this.btnTabInfoEnableLog.IsEnabled = true;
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
        private void Set2Phase()
        {
            // Only Yes calls Set2Phase. The message says the mode needs Save Config and a restart
            // to take effect.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine +
                "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }

        }
        private void SetOVP()
        {
            // Shared by the Monitor and Debug OVP buttons.
            device.SetOVP();
        }

        /// <summary>
        /// Set active tab
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            // Set directly, then set again at Render priority through the dispatcher, so the
            // selection is reapplied after higher-priority dispatcher work already queued has run.
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render);
        }
        /// <summary>
        /// Get active tab information
        /// </summary>
        public byte GetSelectedTab()
        {
            // A SelectedIndex of -1 (nothing selected) casts to 255.
            return (byte)(tcDeviceControlTabs.SelectedIndex);
        }
        /// <summary>
        /// Method for refreshing data and forcing GUI refresh
        /// </summary>
        public void DoEvents()
        {
            // Invoking an empty delegate at Background priority blocks until the dispatcher has
            // processed queued items of higher priority, such as rendering, so pending UI changes
            // appear before the caller continues.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
        }

        /// <summary>
        /// Updates Chart1 axis, check if x-Axis must be moved, if y-Axis must be extended
        /// </summary>
        /// <param name="uiCount">Count of received samples</param>
        /// <param name="uiMaxVal">Maximum received value</param>
        public void UpdateChart1Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // The X window slides only once the sample count passes the current maximum. With "10
            // min" (600) and uiCount 700, the maximum becomes 700 and the minimum 100.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The span is recomputed from the combo rather than read from uiChart1AxisXRange;
                // both give the same value.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            // The Y axis only grows: uiMaxVal 50 against a maximum of 10 sets 60, and smaller
            // samples never shrink it.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Updates Chart2 axis, check if x-Axis must be moved, if y-Axis must be extended
        /// </summary>
        /// <param name="uiCount">Count of received samples</param>
        /// <param name="uiMaxVal">Maximum received value</param>
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // Same sliding rule for chart 2: the window moves once the count passes its maximum.
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            // Chart 2's Y axis grows to 1.2 times a larger sample and never shrinks here.
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Updates Chart3 axis, check if x-Axis must be moved, if y-Axis must be extended
        /// </summary>
        /// <param name="uiCount">Count of received samples</param>
        /// <param name="uiMaxVal">Maximum received value</param>
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // Same sliding rule for chart 3.
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            // Chart 3's Y axis grows to 1.2 times a larger sample.
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Initialize Chart 1 by setting Y axis to auto range
        /// </summary>
        public void Chart1Init()
        {
            ((NumericAxis)((LineSeries)this.chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Initialize Chart 2 by setting Y axis to auto range
        /// </summary>
        public void Chart2Init()
        {
            ((NumericAxis)((LineSeries)this.chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Initialize Chart 3 by setting Y axis to auto range
        /// </summary>
        public void Chart3Init()
        {
            ((NumericAxis)((LineSeries)this.chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Updates status log in textBox object on Upload page
        /// </summary>
        /// <param name="text">Text to update in log</param>
        /// <param name="new_line">New line charaacter</param>
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only a value of 1 adds a newline; 0 or any other value appends the text as it is.
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbTabUploadStatusLog.AppendText(text);
            // Keeps the latest log line visible.
            tbTabUploadStatusLog.ScrollToEnd();
        }
        /// <summary>
        /// Updates values in progress bar on Upload page
        /// </summary>
        /// <param name="uiVal">Value of progress in %</param>
        public void UpdateProgressBar(UInt16 uiVal)
        {
            // The value is applied directly; the bar's own Minimum and Maximum decide how it is
            // drawn.
            pbarTabUploadProgress.Value = uiVal;
        }

        private void recTabDebugStatusBit52_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// All the work happens in the constructor. It sets the label text, builds a OneWay binding
        /// from a property path with the bit index as converter parameter, and attaches it to the
        /// rectangle's Fill. The stored struct only keeps references to these objects.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // Label text comes from the constructor argument and replaces any content set in
                // XAML.
                lBit.Content = _sLabel;

                bind = new Binding();

                //Most status bit logic are positive so we must invert logic
                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else //Status bit logic is negative so no inverion is needed
                {
                    bind.Converter = new StatusToColorInverted();
                }

                // The path is relative, so it resolves against the DataContext the rectangle
                // inherits, which is DevReadBackData for elements inside the tab control.
                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index is passed as a string, for example bit 62 as "62", and the
                // converter receives that string.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // Binding Fill makes the converter's result the rectangle's colour whenever the
                // bound property reports a change.
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Binds one TextBox's Text one way to a read-back property. It keeps sLabel for Y-axis
        /// titles and sValueName for the chart source combos.
        /// </summary>
        private struct ReadBackValue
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
                // The same label text also becomes a chart's Y-axis title when this value is
                // picked as a source.
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // OneWay: edits typed into the box are never written back to the read-back data.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// One calibration row. tbValue holds the value sent by Write buttons, and uiDefaultValue
        /// is what Write Default sends.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled at every construction, which happens on each Loaded
                // pass, so edits in that box are overwritten.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
    }
}
