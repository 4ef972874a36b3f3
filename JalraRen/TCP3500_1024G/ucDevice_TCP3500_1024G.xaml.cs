/*
 * Builds the WPF page for one TCP3500_1024G power supply, with Info, Monitor, Debug, EEPROM,
 * Calibration and Upload tabs, and forwards user actions to the Device_TCP3500_1024G held in
 * device. The constructor stores the device. The Loaded handler runs Initialize, which sets the
 * DataContexts that the source-less bindings need, and then builds the status-bit and read-back
 * bindings, the calibration constants, the chart selectors and the calibration child control. Most
 * handlers parse text input with Convert and answer a failed parse with a message box before
 * anything is sent. Button captions such as "Read"/"Stop" carry state between handlers, and three
 * shared chart window lengths in seconds feed the range, selection and read handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using WPFDL.ViewModel;
using System.Windows.Input;
using System.Timers;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.Imaging;

namespace JalraRen.TCP3500_1024G
{
    public partial class ucDevice_TCP3500_1024G : UserControl
    {
        /// <summary>
        /// Chart window lengths in seconds, one for each monitor chart. Each stays 0 until its
        /// range combo is filled in the Loaded handler; selecting index 1 there sets it to 600. The
        /// values go to SetSeriesLength and to the X axis Maximum.
        /// </summary>
        public ushort uiChart1AxisXRange, uiChart2AxisXRange, uiChart3AxisXRange;

        /// <summary>
        /// Debug tab indicators: 52 entries over uiaDebugStatusWords, rebuilt on every Loaded
        /// event. The display itself runs on the bindings these entries put on the rectangles.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Monitor tab indicators for bits 0 to 7 of uiStatusWord.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor tab error indicators. They draw on two properties, uiErrorIndicator1 and
        /// uiErrorIndicator2.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor tab warning indicators for three bits of uiWarningIndicator.
        /// </summary>
        private StatusBit[] saWarningBits;

        /// <summary>
        /// Monitor read-back text boxes. The chart selector combos list their sValueName entries in
        /// this same order.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// Only the parameterized constructor sets this. Initialize, the Loaded handler and nearly
        /// every handler dereference it, so it must be assigned before the control is loaded.
        /// </summary>
        public Device_TCP3500_1024G device = null;
       
        /// <summary>
        /// Created once, in the Loaded handler. The null check there stops a repeated Loaded event
        /// from adding a second calibration control to the grid.
        /// </summary>
        public ucCalibration_TCP3500_1024G calib = null;
        /// <summary>
        /// Public so the calibration child control can read it. The array index is the constant
        /// index that goes to WriteCalibrationConst and WriteCalibrationConstDefault.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// The single indicator on the Calibration tab, rebuilt on each load like the other
        /// StatusBit arrays.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Chart window choices in minutes. The range combos are filled from this array in the same
        /// order, so a combo's SelectedIndex indexes it directly. Each entry is parsed with
        /// Convert.ToUInt16 and multiplied by 60 to give seconds.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// Builds only the XAML tree and leaves device null, so this instance cannot survive its
        /// Loaded event.
        /// </summary>
        public ucDevice_TCP3500_1024G()
        {
            InitializeComponent();

        }
        // Constructor 
        public ucDevice_TCP3500_1024G(Device_TCP3500_1024G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Named controls exist only after InitializeComponent, so it runs before any of them
            // is touched.
            InitializeComponent();

            // device is assigned before the address text is set. Setting that text raises
            // tbtabInfoAddr_TextChanged, which calls device.SetAddressForGUI and needs the device
            // in place.
            device = devTCP;
            // The address shown starts as the device's current bus address, which also primes
            // SetAddressForGUI through the TextChanged handler.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // Starts on the first tab. Initialize later walks every tab and comes back to index 0
            // again.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Only a master licence sees the EEPROM write, import and export controls and the
            // write-area choice; others can read and clear only.
            if (!License.isMasterLicense)
            {
                // Hidden keeps each control's layout space, unlike Collapsed, so the EEPROM tab
                // layout does not shift for other licences.
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
            }
           
        }

        /// <summary>
        /// Runs from the Loaded handler each time the control loads, so every DataContext,
        /// ItemsSource and chart series source below is re-applied then.
        /// </summary>
        public void Initialize()
        {
            // The status-bit and read-back bindings created in the Loaded handler have no Source,
            // so they resolve against this DataContext. It must be set before those bindings are
            // made.
            this.tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // All tab headers are collapsed; the hosting window switches pages through SelectTab,
            // not by header clicks.
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;

            // With a null Background the tab control draws nothing behind its pages, and the
            // host's background shows through.
            this.tcDeviceControlTabs.Background = null;

            // The EEPROM list view binds ItemsSource to EepromContent, which is resolved against
            // this DataContext.
            lvTabEepromEepromData.DataContext = device.EepromData;

            // Once ItemsSource is set, WPF forbids direct edits to Items. That is why the Set
            // address handler checks ItemsSource before it adds to this list.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            //
            // Charts init
            //

            (chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;
            (chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;
            (chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series; 

            //
            // Reset tabs to first tab 
            //
            tcDeviceControlTabs.SelectedIndex = 0; 
            // Selecting every tab once makes WPF build each tab's content now, so the bindings and
            // chart series inside tabs the user has not opened yet are live before the final reset
            // to tab 0.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0; 
        }

        /// <summary>
        /// Runs on each Loaded event. Initialize sets the DataContext first, and only then are the
        /// bindings below created. The Items.Count guards keep repeated loads from adding duplicate
        /// combo entries, while the StatusBit, ReadBackValue and CalibrationVal arrays are rebuilt
        /// every time.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {

            //
            // Do all inicialiazation when control is loaded
            //
            Initialize();

            // The device picture comes from embedded resources, not from a file.
            BitmapImage  img =  Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1024g); 

            // The decoded resource image becomes the Info tab picture.
            imgTabInfoDeviceImage.Source = img;

            // Both interval combos take their items from GetReadIntervals. The SelectedItem
            // mirroring between the two combos depends on that shared list.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // Index 0 is the first interval entry, the one that turns periodic reading off in the
            // interval handler.
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            // Setting SelectedIndex here raises cbTabDebugReadInterval_SelectionChanged at once.
            // If the first entry is not numeric, that handler sets ulReadInterval to 0 and
            // bReadEndless to false.
            cbTabDebugReadInterval.SelectedIndex = 0;


            //
            // Status bit Init
            // 
            saDebugStatusBits = new StatusBit[52];
            
            // The arguments are rectangle, label, caption, inverted-logic flag, read-back property
            // name and bit index. Entries 0 to 15 show bits 0 to 15, all with inverted logic.
            saDebugStatusBits[0] = new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords", 0);
            saDebugStatusBits[1] = new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords", 1);
            saDebugStatusBits[2] = new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords", 2);
            saDebugStatusBits[3] = new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords", 3);
            saDebugStatusBits[4] = new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords", 4);
            saDebugStatusBits[5] = new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords", 5);
            saDebugStatusBits[6] = new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords", 6);
            saDebugStatusBits[7] = new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords", 7);
            saDebugStatusBits[8] = new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords", 8);
            saDebugStatusBits[9] = new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords", 9);
            saDebugStatusBits[10] = new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords", 10);
            saDebugStatusBits[11] = new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords", 11);
            saDebugStatusBits[12] = new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords", 12);
            saDebugStatusBits[13] = new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13);
            saDebugStatusBits[14] = new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14);
            saDebugStatusBits[15] = new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15);

            // Bits 16 to 24 keep inverted logic. From bit 25 up to bit 47, every entry uses
            // StatusToColor instead.
            saDebugStatusBits[16] = new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16);
            saDebugStatusBits[17] = new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17);
            saDebugStatusBits[18] = new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18);
            saDebugStatusBits[19] = new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19);
            saDebugStatusBits[20] = new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20);
            saDebugStatusBits[21] = new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21);
            saDebugStatusBits[22] = new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22);
            saDebugStatusBits[23] = new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords", 23);
            saDebugStatusBits[24] = new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24);
            saDebugStatusBits[25] = new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25);
            saDebugStatusBits[26] = new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26);
            saDebugStatusBits[27] = new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27);
            saDebugStatusBits[28] = new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28);
            saDebugStatusBits[29] = new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29);
            saDebugStatusBits[30] = new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30);
            saDebugStatusBits[31] = new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31);

            // Bits 32 to 47 form the click-toggled group. Captions repeat across groups, for
            // example "OT FAIL" on bits 28 and 38, so the bit index and not the caption identifies
            // the source.
            saDebugStatusBits[32] = new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords", 32);
            saDebugStatusBits[33] = new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords", 33);
            saDebugStatusBits[34] = new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34);
            saDebugStatusBits[35] = new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords", 35);
            saDebugStatusBits[36] = new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords", 36);
            saDebugStatusBits[37] = new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords", 37);
            saDebugStatusBits[38] = new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38);
            saDebugStatusBits[39] = new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39);
            saDebugStatusBits[40] = new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40);
            saDebugStatusBits[41] = new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41);
            saDebugStatusBits[42] = new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42);
            saDebugStatusBits[43] = new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords", 43);
            saDebugStatusBits[44] = new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords", 44);
            saDebugStatusBits[45] = new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45);
            saDebugStatusBits[46] = new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46);
            saDebugStatusBits[47] = new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47);



            // From here on the array index no longer equals the bit index: entries 48 to 51 show
            // bits 59 to 62, and bits 48 to 58 have no indicator.
            saDebugStatusBits[48] = new StatusBit(recTabDebugStatusBit59,lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59);  
            saDebugStatusBits[49] = new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords", 60); 
            saDebugStatusBits[50] = new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords", 61);
            saDebugStatusBits[51] = new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords", 62);

            // Eight monitor indicators on uiStatusWord, with array index equal to bit index. Only
            // bit 4, Present, uses non-inverted logic.
            saStatusBits = new StatusBit[8];
            saStatusBits[0] = new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0); 
            saStatusBits[1] = new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1); 
            saStatusBits[2] = new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2); 
            saStatusBits[3] = new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3); 
            saStatusBits[4] = new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4); 
            saStatusBits[5] = new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5); 
            saStatusBits[6] = new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6); 
            saStatusBits[7] = new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7); 

            // The first nine entries show uiErrorIndicator1 bits 2 to 10, so array index i holds
            // bit i+2 for i up to 8. Bits 0 and 1 have no indicator, and "Over Current" appears on
            // both bit 6 and bit 9.
            saErrorBits = new StatusBit[12];
            saErrorBits[0] = new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2); 
            saErrorBits[1] = new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3);
            saErrorBits[2] = new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4);
            saErrorBits[3] = new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5);
            saErrorBits[4] = new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6);
            saErrorBits[5] = new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7);
            saErrorBits[6] = new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8);
            saErrorBits[7] = new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9);
            saErrorBits[8] = new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10);
            
            // The last three entries switch to uiErrorIndicator2, bits 0 to 2, at array positions
            // 9 to 11.
            saErrorBits[9] = new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0);
            saErrorBits[10] = new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1);
            saErrorBits[11] = new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2);
            // Only bits 7, 8 and 11 of uiWarningIndicator get an indicator. All three use inverted
            // logic.
            saWarningBits = new StatusBit[3];
            saWarningBits[0] = new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7);
            saWarningBits[1] = new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8);
            saWarningBits[2] = new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11);
            
            
            //
            // Calibration Const Init
            //

            saCalibrationVals = new CalibrationVal[16]; 
            // 0x8000 is 32768, the midpoint of the ushort range.
            saCalibrationVals[0] = new CalibrationVal(tbTabCalibrationCalibValDefault0, 0x8000, this.tbTabCalibrationCalibVal0, this.lTabCalibrationCalibVal0, "Vin L12 Gain");
            // Each entry takes its default box, default value, value box, label and caption. Array
            // positions 0 to 15 match both the constant index and the numbered text boxes, so the
            // write handlers use the position directly.
            saCalibrationVals[1] = new CalibrationVal(tbTabCalibrationCalibValDefault1, 0x8000, this.tbTabCalibrationCalibVal1, this.lTabCalibrationCalibVal1, "Vin L23 Gain");
            saCalibrationVals[2] = new CalibrationVal(tbTabCalibrationCalibValDefault2, 0x8000, this.tbTabCalibrationCalibVal2, this.lTabCalibrationCalibVal2, "Vin L31 Gain");
            // Entries 3, 12 and 13 carry defaults other than 0x8000 or 0. Write Default sends
            // these values as they stand.
            saCalibrationVals[3] = new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, this.tbTabCalibrationCalibVal3, this.lTabCalibrationCalibVal3, "Pwm Iprim");
            saCalibrationVals[4] = new CalibrationVal(tbTabCalibrationCalibValDefault4, 0x8000, this.tbTabCalibrationCalibVal4, this.lTabCalibrationCalibVal4, "Vout Set Gain1");
            saCalibrationVals[5] = new CalibrationVal(tbTabCalibrationCalibValDefault5, 0x0000, this.tbTabCalibrationCalibVal5, this.lTabCalibrationCalibVal5, "Vout Set Offset1");
            saCalibrationVals[6] = new CalibrationVal(tbTabCalibrationCalibValDefault6, 0x8000, this.tbTabCalibrationCalibVal6, this.lTabCalibrationCalibVal6, "Vint Gain");
            saCalibrationVals[7] = new CalibrationVal(tbTabCalibrationCalibValDefault7, 0x0000, this.tbTabCalibrationCalibVal7, this.lTabCalibrationCalibVal7, "Vint Offset");
            saCalibrationVals[8] = new CalibrationVal(tbTabCalibrationCalibValDefault8, 0x8000, this.tbTabCalibrationCalibVal8, this.lTabCalibrationCalibVal8, "Vout Gain");
            saCalibrationVals[9] = new CalibrationVal(tbTabCalibrationCalibValDefault9, 0x0000, this.tbTabCalibrationCalibVal9, this.lTabCalibrationCalibVal9, "Vout Offset");
            saCalibrationVals[10] = new CalibrationVal(tbTabCalibrationCalibValDefault10, 0x8000, this.tbTabCalibrationCalibVal10, this.lTabCalibrationCalibVal10, "Iout Gain");
            saCalibrationVals[11] = new CalibrationVal(tbTabCalibrationCalibValDefault11, 0x0000, this.tbTabCalibrationCalibVal11, this.lTabCalibrationCalibVal11, "Iout Offset");
            saCalibrationVals[12] = new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, this.tbTabCalibrationCalibVal12, this.lTabCalibrationCalibVal12, "Iout PWM");
            saCalibrationVals[13] = new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, this.tbTabCalibrationCalibVal13, this.lTabCalibrationCalibVal13, "Vout PWM");
            saCalibrationVals[14] = new CalibrationVal(tbTabCalibrationCalibValDefault14, 0x8000, this.tbTabCalibrationCalibVal14, this.lTabCalibrationCalibVal14, "Vout Set Gain2");
            saCalibrationVals[15] = new CalibrationVal(tbTabCalibrationCalibValDefault15, 0x0000, this.tbTabCalibrationCalibVal15, this.lTabCalibrationCalibVal15, "Vout Set Offset2");

            saCalibrationStatusBits = new StatusBit[1];
            // This shows the same bit 62 of uiaDebugStatusWords as debug entry 51, with the same
            // non-inverted logic.
            saCalibrationStatusBits[0] = new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62);

            //
            // Main Data Read back Monitor Init
            //
            saReadBackValues = new ReadBackValue[13];

            // Entry order here fixes the chart selector order: selector index i+1 is
            // saReadBackValues[i]. It is also paired by index with device.saMonitorReadBackValues.
            saReadBackValues[0] = new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName);
            // Each entry's sValueName is copied from the device's own monitor list at the same
            // index, so device.saMonitorReadBackValues needs at least 13 entries.
            saReadBackValues[1] = new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName);
            saReadBackValues[2] = new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName);
            saReadBackValues[3] = new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName);
            saReadBackValues[4] = new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName);
            saReadBackValues[5] = new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName);
            saReadBackValues[6] = new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName);
            saReadBackValues[7] = new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName);
            saReadBackValues[8] = new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName);
            saReadBackValues[9] = new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName);
            saReadBackValues[10] = new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName);
            saReadBackValues[11] = new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName);
            saReadBackValues[12] = new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName);


            //
            // Chart combo boxes content and selection initialized
            //
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Item i reads sAxisXRangeInMinutes[i] plus " min", giving "1 min" to "60 min".
                // The range handlers rely on that index match.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10 min", the default window of 600 s.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Selecting index 1 raises the chart 2 range handler straight away. It sets
                // uiChart2AxisXRange to 600 and calls SetSeriesLength(2, 600).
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

            // The chart selectors are filled only after saReadBackValues is built, because their
            // items come from its sValueName fields.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");

                // Index 0 is "Off", so every read-back value sits one position higher in the combo
                // than in saReadBackValues.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" raises the selection handler at once. It calls
                // SetChartSeriesSource(1, -1, false) and clears the Y axis title.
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

            //
            // Device Info
            //
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();


            //
            // Control Calibration control init
            //
            if (calib == null)
            {
            // Grid.SetColumn and Grid.SetRow are attached properties. Setting them before
            // Children.Add still places the control when the grid lays it out.
            calib = new ucCalibration_TCP3500_1024G(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            // The calibration control goes in row 1, column 1 of the calibration grid, beside the
            // constants list. It gets this control so it can reach saCalibrationVals and the
            // device.
            gTabCalibration.Children.Add(calib);
            }
        }

        //------------------------------------------------------------------------------------
        //                 Update Debug Tab Status Word Graphic Interface
        //------------------------------------------------------------------------------------
        public void UpdateDebugStatusWords(byte[] baStatus)
        {

        }

        //------------------------------------------------------------------------------------
        //                       Timer Tick for graphic update  
        //------------------------------------------------------------------------------------

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Asks for confirmation before device.ResetAddress. Choosing No leaves the address
        /// untouched.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Convert.ToUInt16 accepts 0 to 65535, and empty or non-numeric text ends in the warning.
        /// A value such as 300 passes here and reaches SetAddress, but the echoed text then fails
        /// Convert.ToByte in tbtabInfoAddr_TextChanged, so SetAddressForGUI keeps its previous
        /// value.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new address is echoed to the current-address box, which goes through
                // tbtabInfoAddr_TextChanged, and it replaces the upload list contents.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                // After Initialize has bound the list to DevicesConnectedList, the else branch
                // runs and Refresh re-reads that collection. The Items branch applies only when no
                // ItemsSource is set.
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
                // Any exception inside the try, including one raised by SetAddress itself, leads
                // to this same prompt.
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Only asks the device for the firmware revision. This handler displays nothing itself.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Fires on every keystroke and on every change made from code, including the changes from
        /// the constructor and from the Set address handler.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that does not parse as a byte (0 to 255) is ignored, so typing part of a
                // number changes nothing.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));

            }
            catch
            {

            }
        }

        /// <summary>
        /// A save dialog lets the user name a new file. The chosen file is then created empty, and
        /// its path is shown for Enable Log to use.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            bool? bDialogResult = ofd.ShowDialog();
            // This text goes to the upload status log before the result is checked, so it is
            // appended even when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (bDialogResult == true)
            {

                // File.Create truncates an existing file of that name, so choosing an old log
                // wipes it.
                try
                {
                    File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Returning here skips the existence check and leaves the path box unchanged.
                    return;
                }

                // The existence check after creation is a second guard. Either failure shows the
                // same message and leaves the path box unchanged.
                if (!File.Exists(ofd.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {

                    tbTabInfoLogFile.Text = ofd.FileName;
                }
            }

        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption holds the logging state, so the strings must match exactly.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // The path box can also be edited by hand, so its file must already exist. A path
                // chosen through Browse has already been created there.
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // While logging, the path box and Browse are disabled so the target file
                    // cannot change under the logger.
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

                // Disabling passes the same path and format, with false as the first argument.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;

            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // A monitor read always clears broadcast mode and re-enables serial traffic before
            // starting.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1024G.EnableSerialCom(true);
            // ReadBackEnable then starts or stops reading, depending on the button captions.
            ReadBackEnable();
        }

        /// <summary>
        /// Runs for user choices, for the initial selection made in the Loaded handler, and for
        /// mirroring from the Debug combo.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Convert.ToUInt16 of a null SelectedItem returns 0 rather than throwing. An emptied
            // selection therefore sets the interval to 0 through the try path.
            try
            {
                // Numeric items convert directly. The catch handles the non-numeric entries: the
                // first entry turns periodic reading off, and the last entry enables the custom
                // seconds box.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Both interval combos mirror each other. Setting the same item again raises no
                // further SelectionChanged, so the two handlers do not loop.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // The series length is re-applied for all three charts after an interval change.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // A numeric choice disables the custom seconds box, so ReadBackEnable then takes
                // the interval from the combo text.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // Only the first and the last list entries are handled here. Any other non-numeric
                // entry leaves the interval and the custom box as they were.
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }

                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    // The custom choice zeroes the interval for now. ReadBackEnable later reads
                    // the seconds from the custom box and converts them.
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }
            // This runs after either branch, so the Debug combo follows non-numeric choices too.
            // For such an item, the Debug handler then sets ulReadInterval to 0 and stops endless
            // reading.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        /// <summary>
        /// The Monitor and Debug buttons share the private helpers StandBy, Inhibit, Set2Phase and
        /// SetOVP, so both tabs send the same commands.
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
        /// After a Yes, ClearErrors is called once. The prompt tells the user it reaches all
        /// connected devices.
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
        /// Checked fires when the box becomes ticked, and the IsChecked test repeats that condition
        /// before the port list is built.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            if ((bool)cbTabMonitorEnable2ndComPort.IsChecked)
            {

                cbTabMonitor2ndCOM.IsEnabled = true;
                // Items already present mean the list was filled before; it is refreshed from the
                // current port names.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.DataContext = null;
                // The port list is read again each time the box is ticked, so ports plugged in
                // since the last tick appear.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                // A port is preselected only if any port was found, so an empty list leaves no
                // selection.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.SelectedIndex = 0;
                // bEnable2ndCOM and the Connect button follow the tick. The port itself opens only
                // through Connect.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// The port's Connected state decides the action, not the caption. The caption changes only
        /// after a successful connect or on disconnect.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
            {
                // The combo's Text is used as the port name, so a typed entry is tried as it
                // stands.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                // The second port always uses the primary port's baud rate.
                COMport2.BaudRate = COMport.BaudRate;
                // If connect returns false, the caption stays "Connect" and nothing else changes.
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

        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking disables the combo and the Connect button and clears bEnable2ndCOM before
            // the port is closed.
            if (!(bool)cbTabMonitorEnable2ndComPort.IsChecked)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                // Unticking also closes the second port if it is open.
                if (COMport2.Connected == true)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// Sends SaveControlConfiguration only after Yes. The Debug tab has an identical button and
        /// prompt.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
 
            // SelectedIndex 0 is "Off". A positive index minus 1 gives the position in
            // saReadBackValues; for example index 3 gives entry 2, VinL31.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // SetChartSeriesSource takes the chart number 1 to 3, the read-back index and an
                // enable flag.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                // Choosing a new value restarts the X window at 0 with the current range length,
                // so the view begins again from the left edge.
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;
                // The Y axis starts at 10; UpdateChart1Axis raises it as larger samples arrive.
                axisTabMonitorChart1AxisY.Maximum = 10;


                // The series length is reset to the window length in seconds, for example 600 for
                // 10 min.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // For "Off", SelectedIndex - 1 passes -1 with the enable flag false.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }

            // A full garbage collection is forced on every selection change. It runs synchronously
            // on the UI thread.
            GC.Collect();

        }

        /// <summary>
        /// Same flow as chart 1, using chart number 2 and chart 2's axes and range.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
 
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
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
        /// Same flow as chart 1, using chart number 3 and chart 3's axes and range.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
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

        /// <summary>
        /// Clearing a combo raises SelectionChanged with index -1. The guard keeps that from
        /// indexing sAxisXRangeInMinutes.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {

                // Minutes become seconds: "10" gives 600 and "60" gives 3600, which still fits a
                // ushort.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The window is kept anchored at the current Minimum, so a chart that is already
                // scrolling keeps its left edge.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                // Sends the new length, such as 1800 for 30 min, so the stored series matches the
                // visible window.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion as chart 1. For example, index 3 gives 60 * 60 = 3600 seconds for chart
        /// 2.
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
        /// Same conversion for chart 3. Index 0 gives 60 seconds.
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
        /// Opens a hex file in a new bootloader object stored on the device. The upload itself
        /// starts from the Upload button.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Multiselect = false;
            // CheckFileExists makes the dialog itself refuse the names of missing files.
            ofd.CheckFileExists = true;
            ofd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            string sLogData;

            bool? bDialogResult = ofd.ShowDialog();
            // The status text is appended before the result check, so it also appears when the
            // dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");
            // The broadcast flag is set here whether or not a file is then chosen.
            device.bBroadCastEnabled = true;

            if (bDialogResult == true)
            {
                // The bootloader object is chosen by the broadcast flag at the moment the file is
                // opened.
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1024G();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + ofd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(ofd.FileName, out sLogData))
                    {
                        tbTabUploadBrowse.Text = ofd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLogData);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {

                    // Each successful dialog builds a fresh broadcast bootloader, so any file
                    // opened earlier is replaced.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1024G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + ofd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile returns success as its result and hands back parse details in
                    // sLogData for the log.
                    if (device.BootloaderBroadcast.OpenHexFile(ofd.FileName, out sLogData))
                    {
                        // The path box is updated only when parsing succeeds, so it names the last
                        // file that parsed.
                        tbTabUploadBrowse.Text = ofd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLogData);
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
        /// Starts a firmware upload to the addresses in the device's upload list, after a
        /// confirmation.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
           

            // Upload needs at least one target address in the device's upload list.
            if (device.GetDeviceToUploadListCount() > 0 )
            {

                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Every device's communication is stopped and the shared transmit buffer is
                    // emptied, so no queued monitor frame reaches the bus during bootloading.
                    foreach (Device_Template dev in DeviceManager.DevList)
                    {
                        // StopCommunication is called on every device in DeviceManager.DevList,
                        // not only on this one.
                        dev.StopCommunication();
                        // ResetTxBuffer is called through the class name inside the loop, so it
                        // runs once for each listed device.
                        SerialCom_TCP3500_1024G.ResetTxBuffer();
                    }

                    // Gives traffic already in flight 100 ms to finish before the bootloader
                    // starts.
                    Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case Monitor Read turned it
                    // off since; the log box, progress bar and break button go to that bootloader.
                    device.bBroadCastEnabled = true;
                    if (device.bBroadCastEnabled != true)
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
                    // RunUpload is called last, after communication has stopped and the bootloader
                    // has its log box, progress bar and break button.
                    device.RunUpload();
                }
            }
            else
            {
                // An empty upload list shows this error and sends nothing.
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears only the on-screen log. UpdateStatusLog keeps appending to the same box
        /// afterwards.
        /// </summary>
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Break goes to the bootloader that matches the current broadcast flag. Broadcast mode
            // is cleared afterwards only when a single-unit bootloader exists, so a later Break
            // never selects one that was not created.
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (device.bBroadCastEnabled != true)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The check box only writes the flag. Browse, Upload, Break and Monitor Read also change
        /// the flag without updating the tick.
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
                // The text is parsed as UInt16 first, so 128 to 255 are silently ignored rather
                // than passed on. Text that is not a number, or is out of UInt16 range, ends in
                // the error message.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    // Only reached for 0 to 127, so Convert.ToByte cannot fail here.
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Empties the device's upload list. The Upload button checks that list through
        /// GetDeviceToUploadListCount.
        /// </summary>
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Builds a 16-entry bool array, one entry per control-word bit, from the check boxes, and
        /// passes it to the device.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 0 to 4 and 15 have check boxes; bits 5 to 14 are always sent as false.
            bool[] baCtrlWord = new bool[16];
            baCtrlWord[0] = (bool)((CheckBox)cbTabUploadControlWord0).IsChecked;   // Control Word 0
            baCtrlWord[1] = (bool)((CheckBox)cbTabUploadControlWord1).IsChecked;   // Control Word 1
            baCtrlWord[2] = (bool)((CheckBox)cbTabUploadControlWord2).IsChecked;   // Control Word 2
            baCtrlWord[3] = (bool)((CheckBox)cbTabUploadControlWord3).IsChecked;   // Control Word 3
            baCtrlWord[4] = (bool)((CheckBox)cbTabUploadControlWord4).IsChecked;   // Control Word 4
            baCtrlWord[15] = (bool)((CheckBox)cbTabUploadControlWord15).IsChecked; // Control Word 15

            // The second argument is true only when "All devices in list" is ticked and the user
            // confirms. Otherwise one device is targeted after the notice.
            if ((bool)cbTabUploadSetControlWordToAll.IsChecked)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baCtrlWord, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreateControlWordForAllDevices(baCtrlWord, false);
            }


        }

        /// <summary>
        /// Sets the output voltage on all devices through SetOutputVoltageGlobal, saving it to
        /// EEPROM if the Upload tab box is ticked.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The value is taken as whole volts. Text that is not a number, or is outside 0 to
                // 65535, lands in the catch before any field is updated.
                device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), (bool)cbTabUploadSaveVoutToEeprom.IsChecked);
                // After the call, the Debug and Monitor setpoint boxes take the same text, which
                // keeps all three setpoint boxes in step.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // The value 1 ends this log entry with a line break.
                UpdateStatusLog("Vout has been set to all devices !!", 1);

            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers a blocking read on the UI thread and is reset to Arrow
            // afterwards.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before the write and reset only after the result message box
            // is closed.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            // A checked "Customer area only" passes true; otherwise both the internal and customer
            // areas are written.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
            {
                // The bool returned by WriteEeprom chooses between the success message and the
                // invalid-data warning.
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

        /// <summary>
        /// Opens an edit window for the double-clicked EEPROM row and writes the edited byte back
        /// through UpdateEepromData.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short siSelectedIndex = 0;

            var listView = sender as ItemsControl;
            var source = e.OriginalSource as DependencyObject;

            // Only double-clicks that land inside a row container open the editor; clicks on
            // headers or blank space return here.
            if (listView == null || source == null)
                return;

            // ContainerFromElement walks up from the clicked element to the row container that
            // holds it. It gives no container when the click is outside every row.
            var container = ItemsControl.ContainerFromElement(sender as ItemsControl,
            e.OriginalSource as DependencyObject);

            if ((container == null) || (container == DependencyProperty.UnsetValue))
                return;

            // ItemFromContainer maps that row container back to its data item. A null item ends
            // the handler.
            var item = listView.ItemContainerGenerator.ItemFromContainer(container);

            if (item != null)
            {
                // The row position comes from SelectedIndex, which is set when the row is selected
                // by the click.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    siSelectedIndex = (short)lvTabEepromEepromData.SelectedIndex;
                    // Selection is cleared so the same row can be double-clicked again later.
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // The editor starts with the row's address and its value as decimal, hex and
                    // ASCII text, all read from EepromContent at that index.
                    winEepromDataChange winEEPROM = new winEepromDataChange(device.EepromData.EepromContent[siSelectedIndex].sAddress, device.EepromData.EepromContent[siSelectedIndex].sValDec, device.EepromData.EepromContent[siSelectedIndex].sValHex, device.EepromData.EepromContent[siSelectedIndex].sValAscii);
                    // Left and Top take the pointer position relative to the main window, in
                    // device-independent units.
                    winEEPROM.Left = Mouse.GetPosition(App.Current.MainWindow).X;
                    winEEPROM.Top = Mouse.GetPosition(App.Current.MainWindow).Y;

                    // A write follows only when the dialog result is true. Closing the window any
                    // other way changes nothing.
                    if (winEEPROM.ShowDialog() == true)
                    {
                        // The edited decimal text must fit a byte (other text shows a warning), and
                        // the row index is passed as the EEPROM position.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(winEEPROM.tbDec.Text), (byte)siSelectedIndex);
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
        /// Exports the EEPROM table to a CSV file, after checking that the chosen path can be
        /// created.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Save file";
            ofd.Filter = "CSV files (*.csv)|*.csv";

            if (ofd.ShowDialog() == true)
            {

                // The empty file is created first to test that the path is writable before
                // exporting.
                try
                {
                    // File.Create truncates an existing file, so an earlier export at that path is
                    // emptied before ExportEepromTable runs.
                    File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!File.Exists(ofd.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {

                    // The bool from ExportEepromTable chooses between the success message and the
                    // checklist of likely causes.
                    if (device.ExportEepromTable(ofd.FileName))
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
        /// Replaces the EEPROM table from a CSV file after a Yes.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv";

            if (ofd.ShowDialog() == true)
            {

                // OpenFileDialog checks that the file exists by default. This test catches a file
                // removed between the dialog and this point.
                if (!File.Exists(ofd.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Nothing is loaded until the user answers Yes.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(ofd.FileName))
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
        /// Hands the read of all calibration constants to the device.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is checked first; a non-numeric or out-of-range box shows a message and
            // nothing is written.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Writing starts only after every box has parsed, with one call per constant in index
            // order 0 to 15.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);
            }
        }

        /// <summary>
        /// Tells the device to store its calibration constants in EEPROM. No values from the text
        /// boxes are passed.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // Writes each constant's built-in default, in index order 0 to 15.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // uiDefaultValue is already a ushort, so the conversion keeps the value: 0x8000
                // stays 32768.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {

            // The caption follows the mode state returned by the device, true meaning calibration
            // mode is now on.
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
        /// Writes constant 0, labelled Vin L12 Gain, from its own box. Text that is not a number,
        /// or lies outside 0 to 65535, shows the message and sends nothing. The handlers below do
        /// the same for indexes 1 to 15.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 1, labelled Vin L23 Gain, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 2, labelled Vin L31 Gain, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 3, labelled Pwm Iprim, whose default is 600.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 4, labelled Vout Set Gain1, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 5, labelled Vout Set Offset1, whose default is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 6, labelled Vint Gain, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 7, labelled Vint Offset, whose default is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 8, labelled Vout Gain, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 9, labelled Vout Offset, whose default is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 10, labelled Iout Gain, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 11, labelled Iout Offset, whose default is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 12, labelled Iout PWM, whose default is 2500.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 13, labelled Vout PWM, whose default is 50000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 14, labelled Vout Set Gain2, whose default is 0x8000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 15, labelled Vout Set Offset2, the last entry in saCalibrationVals. Its
        /// default is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((ushort)15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the EEPROM with no confirmation prompt. Unlike Write, Import and Export, this
        /// button is not hidden for other licences.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Sets this device's output voltage. If the Monitor check box is ticked, the value is also
        /// saved to EEPROM.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // A false return means the device refused the setpoint; the mirror fields are then
                // left as they were.
                if (device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked))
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

        /// <summary>
        /// Unlike the Monitor handler, this writes ulReadInterval directly and does not touch the
        /// chart series lengths or the custom box.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A non-numeric item leaves the interval at 0 and stops endless reading.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }

            catch
            {
                // Here bReadEndless is cleared directly, and the Read/Stop captions are left as
                // they were.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Sends standby to all connected power supplies through the device, with no prompt.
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
        /// Unlike Monitor Read, this neither clears the broadcast flag nor re-enables serial
        /// traffic before starting or stopping reading.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        /// <summary>
        /// Shows the same prompt as the Monitor tab's Clear Errors and makes the same single
        /// ClearErrors call.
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

        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Status Word 2 bits (32 to 47) are the only ones that can be toggled by click; the
            // device flips the bit.
            device.ChangeStatusWordBit(32);
        }

        /// <summary>
        /// Toggles bit 33, shown as PFC_ENA.
        /// </summary>
        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        /// <summary>
        /// Toggles bit 34, shown as DC-DC DIS.
        /// </summary>
        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }

        /// <summary>
        /// Toggles bit 35, shown as NA.
        /// </summary>
        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        /// <summary>
        /// Toggles bit 36, shown as OVP RST.
        /// </summary>
        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }

        /// <summary>
        /// Toggles bit 37, shown as DC DC OCP.
        /// </summary>
        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }

        /// <summary>
        /// Toggles bit 38, shown as OT FAIL.
        /// </summary>
        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }

        /// <summary>
        /// Toggles bit 39, shown as OUT OK.
        /// </summary>
        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }

        /// <summary>
        /// Toggles bit 40, shown as IN OK.
        /// </summary>
        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }

        /// <summary>
        /// Toggles bit 41, shown as ACSH_OFF.
        /// </summary>
        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }

        /// <summary>
        /// Toggles bit 42, shown as Address INIT OUT.
        /// </summary>
        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(42);
        }

        /// <summary>
        /// Toggles bit 43, shown as NA.
        /// </summary>
        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(43);
        }

        /// <summary>
        /// Toggles bit 44, shown as NA.
        /// </summary>
        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(44);
        }

        /// <summary>
        /// Toggles bit 45, shown as OVP_VO.
        /// </summary>
        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(45);
        }

        /// <summary>
        /// Toggles bit 46, shown as PBUS FAIL.
        /// </summary>
        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        /// <summary>
        /// Toggles bit 47, shown as Address INIT IN, the last clickable bit.
        /// </summary>
        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(47);
        }

        /// <summary>
        /// The result of SetOutputVoltage is not checked here, so the Upload and Monitor boxes copy
        /// this text whenever it parses.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This uses the Monitor tab's Save to Eeprom check box, since the Debug tab has
                // none of its own.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);

                tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Enables monitoring of read back values with timer
        /// </summary>
        public void ReadBackEnable()
        {
            // Records whether an interval was set. It decides between starting endless reading and
            // resetting to idle.
            bool bSuccess = false;

            // The button captions double as the read state. "Read" means idle and "Stop" means
            // running, so any caption change must use these exact strings.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // The custom box is enabled only when the Monitor interval combo's last entry is
                // chosen. In that case its seconds take the place of the combo text.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom box is in seconds and the device takes milliseconds: 5
                        // becomes 5000.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bSuccess = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bSuccess = false;
                    }
                }
                else
                {
                    try
                    {

                        // Convert.ToUInt16 throws on the non-numeric combo entries, and that
                        // failure leaves reading stopped.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bSuccess = true;
                    }
                    catch
                    {
                        // A failed combo conversion is silent, unlike the custom-box case, which
                        // shows a message.
                        bSuccess = false;

                    }
                }

                if (bSuccess)
                {

                    // The Debug combo's Text is copied from the Monitor combo, so both show the
                    // interval that reading started with.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // bReadEndless marks continuous reading for the device. The failure branch
                    // below clears it again.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Each chart's series length is sent again with its current window, such as
                    // 600 for 10 min.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // The log file cannot be switched while reading runs.
                    btnTabInfoEnableLog.IsEnabled = false; 

                }
                else
                {
                    // On failure the interval is zeroed and bound read-back values are cleared, so
                    // stale numbers do not stay on screen.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    device.DevReadBackData.ClearBindingData();
                }



                // A false result means no connection, so the Stop caption set above is rolled back
                // to Read.
                if (device.ReadDeviceData() == false)
                {
                    // ReadDeviceData is called whichever way bSuccess went. A false result also
                    // re-enables the Enable Log button.
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true; 
                }


            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping calls ReadDeviceDataStop and puts both captions back to Read.
                // bReadEndless is not changed here.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true; 
            }
        }

        /// <summary>
        /// Sends standby command to device. 
        /// </summary>
        private void StandBy()
        {
            device.SetStandBy();
        }

        /// <summary>
        /// Sends inhibit through the device without a prompt, as StandBy does.
        /// </summary>
        private void Inhibit()
        {
            device.SetInhibit();
        }

        private void Set2Phase()
        {
            // Changing phase mode takes effect only after Save Config and a power-supply restart,
            // as the prompt tells the user.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !",
                "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information)
                == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        private void SetOVP()
        {
            // SetOVP is sent without a prompt.
            device.SetOVP();
        }

        /// <summary>
        /// bIdx comes from the host as a byte. The first assignment takes effect at once for code
        /// that reads SelectedIndex right after the call.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            this.tcDeviceControlTabs.SelectedIndex = bIdx;

            // The index is set a second time at Render priority so that it takes effect after any
            // layout or selection work already queued on the dispatcher.
            App.Current.Dispatcher.BeginInvoke((Action)(() => { this.tcDeviceControlTabs.SelectedIndex = bIdx; }), DispatcherPriority.Render, null);
        }

        public byte GetSelectedTab()
        {
            // When nothing is selected, SelectedIndex is -1, and the cast to byte yields 255.
            return (byte)this.tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Waits until the dispatcher has processed everything queued above Background
            // priority, which lets pending UI updates render during a long operation on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Called with the current sample count and the largest value in series 1; the X axis is in
        /// seconds.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Once the sample count passes the right edge, the window slides so it spans the
            // selected range ending at the newest sample. For example, count 700 with 10 min gives
            // Maximum 700 and Minimum 100.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {

                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            // The Y axis only ever grows, with 20% headroom: a peak of 250 sets the maximum to
            // 300. It never shrinks back while reading continues.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }


        }

        /// <summary>
        /// Same sliding rule as chart 1: count 2000 with 30 min gives Maximum 2000 and Minimum 200.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {

                axisTabMonitorChart2AxisX.Maximum = uiCount;
                // The window length is taken from the combo selection rather than from
                // uiChart2AxisXRange. Once the range handler has run, both come from the same
                // entry.
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                // The Y axis only grows, with 20% headroom: a peak of 50 sets the maximum to 60.
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Chart 3 follows the same rule: count 4000 with 60 min gives Maximum 4000 and Minimum
        /// 400.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {

                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

            }


            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                // A peak of 1000 sets the maximum to 1200.
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting Maximum to null returns the Y axis of chart 1 to automatic range.
        /// </summary>
        public void Chart1Init()
        {
            ((chartTabMonitorChart1.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset for chart 2's Y axis, reached through the series' DependentRangeAxis.
        /// </summary>
        public void Chart2Init()
        {
            ((chartTabMonitorChart2.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset for chart 3's Y axis.
        /// </summary>
        public void Chart3Init()
        {
            ((chartTabMonitorChart3.Series[0] as LineSeries).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        public void UpdateStatusLog(string text, byte new_line)
        {

            // Only the value 1 appends a line break; any other value continues on the same line.
            if (new_line == 1) text += Environment.NewLine;
            // AppendText adds to the existing content without clearing it. Only
            // btnTabUploadClearLog empties the box.
            tbTabUploadStatusLog.AppendText(text);

            // Keeps the newest log line visible.
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// A WPF RangeBase limits Value to its Maximum, so a value above 100 shows as a full bar.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            // The bar runs from 0 to 100 as set in XAML, so callers pass a percentage.
            pbarTabUploadProgress.Value = uiVal;
        }

        /// <summary>
        /// Pairs one coloured rectangle and its label with a single bit of a read-back word. The
        /// binding set on the rectangle outlives this struct copy.
        /// </summary>
        private struct StatusBit
        {
            /// <summary>
            /// The rectangle whose Fill shows the bit's state.
            /// </summary>
            public System.Windows.Shapes.Rectangle recBit;
            /// <summary>
            /// Caption label, whose text is set once in the constructor.
            /// </summary>
            public Label lBit;
            /// <summary>
            /// The Binding that the constructor set on recBit.
            /// </summary>
            public Binding bind;

            /// <summary>
            /// Binds the rectangle's Fill to one bit of the named read-back property. The bit index
            /// travels to the converter as a string in ConverterParameter. _bLogicInverted selects
            /// StatusToColorInverted, so the same bit value shows the opposite colour.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                // No Source is set, so the path resolves through the rectangle's inherited
                // DataContext.
                bind = new Binding();

                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }


                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay means the rectangle follows the read-back data and never writes back to
                // it.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // The binding is set on the rectangle here, so it keeps updating even if the
                // struct copy in the array is never read again.
                _recBit.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Binds a read-only text box to one property of the read-back data. It keeps the display
        /// label for chart axis titles and the device's own value name for the chart selector.
        /// </summary>
        private struct ReadBackValue
        {
            /// <summary>
            /// tbVal receives the bound text, and lVal shows the caption.
            /// </summary>
            public TextBox tbVal;
            public Label lVal;
            /// <summary>
            /// Value name taken from the device's list, shown in the chart selectors.
            /// </summary>
            public string sValueName;
            public Binding bind;
            /// <summary>
            /// Caption with its unit, used as the chart Y axis title.
            /// </summary>
            public string sLabel; 

            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;

                this.sLabel = _sLabel; 
                this.sValueName = _sValueName;

                bind = new Binding();

                // The path names a property of the read-back data, such as uiVout, and is resolved
                // through the inherited DataContext.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // The binding lives on the text box, like the StatusBit bindings, so it keeps
                // working without this struct.
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds the text boxes for one calibration constant. The default goes to the read-only
        /// default box once, at construction.
        /// </summary>
        public struct CalibrationVal
        {
            /// <summary>
            /// The value box that the calibration write handlers read.
            /// </summary>
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            /// <summary>
            /// The value that Write Default sends for this constant.
            /// </summary>
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box shows the number in decimal, so 0x8000 appears as 32768.
                tbDefaultValue.Text = uiDefaultValue.ToString();



            }

        }

    }



}
