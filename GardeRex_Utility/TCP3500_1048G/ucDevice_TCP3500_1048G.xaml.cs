/*
 * Hosts the WPF control that shows one TCP3500_1048G device on Info, Monitor, Debug, EEPROM,
 * Calibration and Upload tabs, and turns each user action into a call on the device object. The
 * Loaded handler first runs Initialize, which sets the tab control's DataContext to
 * device.DevReadBackData and connects the three chart series. It then builds the StatusBit,
 * ReadBackValue and CalibrationVal arrays, whose constructors set label text and create one-way
 * bindings from that data to rectangles and text boxes. Most handlers read a text box, convert the
 * text, often ask for confirmation, and call a device method, showing a message box when
 * conversion or the call throws. Timed reading is started and stopped by ReadBackEnable, which the
 * Monitor and Debug Read buttons share and which keeps its state only in the two button captions.
 * The public UpdateChart*Axis, Chart*Init, UpdateStatusLog, UpdateProgressBar, SelectTab and
 * DoEvents methods change only controls, never the device.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace GardeRex_Utility.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_1048G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1048G : UserControl
    {
        /// <summary>
        /// The device every handler calls. The second constructor sets it. With the parameterless
        /// constructor it must be assigned before Loaded, because Initialize reads
        /// device.DevReadBackData straight away and would throw on null.
        /// </summary>
        public Device_TCP3500_1048G device;
        /// <summary>
        /// The calibration sub-panel placed in the Calibration grid. It stays null until the first
        /// Loaded event creates it, and the null check there stops later Loaded events from adding
        /// a second panel to gTabCalibration.
        /// </summary>
        public ucCalibration_TCP3500_1048G calib;
        //chart1 settings
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };
        /// <summary>
        /// Width of chart 1's time window in seconds. It is 0 until the range combo's first
        /// selection, which the Loaded handler forces, sets it to 600. The chart source,
        /// read-interval and ReadBackEnable paths all pass it to device.SetSeriesLength.
        /// </summary>
        public UInt16 uiChart1AxisXRange;
        /// <summary>
        /// Chart 2's window in seconds, kept up to date by cbTabMonitorChart2AxisXRange and always
        /// sent with series number 2.
        /// </summary>
        public UInt16 uiChart2AxisXRange;
        /// <summary>
        /// Chart 3's window in seconds, kept up to date by cbTabMonitorChart3AxisXRange and always
        /// sent with series number 3.
        /// </summary>
        public UInt16 uiChart3AxisXRange;
        //debug register
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// These arrays keep the StatusBit values whose constructors created the rectangle
        /// bindings. No method here reads them back; the bindings on the rectangles do all the
        /// updating.
        /// </summary>
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        /// <summary>
        /// Entry i matches chart selection item i + 1 and device monitor value i. The selection
        /// handlers read sLabel from here for the Y-axis title, and the Loaded handler reads
        /// sValueName for the combo entries.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public, unlike the other arrays. Write All and Write Default loop over its length, so
        /// its 16 entries set both how many constants are sent and their indices, 0 to 15.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        private StatusBit[] saCalibrationStatusBits;


        /// <summary>
        /// The device is not set here, and the Loaded handler uses it, so device must be assigned
        /// before the control loads.
        /// </summary>
        public ucDevice_TCP3500_1048G()
        {
            // Only the XAML tree is built here. No address is shown, device.ID is not set, and the
            // license check that hides the EEPROM write controls does not run on this path.
            InitializeComponent();
        }

        /// <summary>
        /// The address shown comes from device.bDevAddr. The device gets bDevId as its ID.
        /// </summary>
        public ucDevice_TCP3500_1048G(Device_TCP3500_1048G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // InitializeComponent has to come first, because the named controls used on the
            // following lines are null until it runs.
            InitializeComponent();
            device = devTCP;
            // Setting this text raises tbtabInfoAddr_TextChanged, which calls
            // device.SetAddressForGUI. So device must be assigned before this line.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // Index 0 is the Info tab, so the control opens on Info.
            tcDeviceControlTabs.SelectedIndex = 0;
            // Without a master license, EEPROM write, import, export and the write-target choice
            // are hidden. Reading and clearing stay available.
            if (!License.isMasterLicense)
            {
                // Visibility.Hidden keeps each hidden button's layout space, so the remaining
                // EEPROM controls do not shift when these disappear.
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;

            }
            // The ID is set after the address text. So SetAddressForGUI has already run once,
            // through the TextChanged handler, before the device receives its ID.
            device.ID = bDevId;
        }

        /// <summary>
        /// Public and repeatable. The Loaded handler calls it on every load, and each step only
        /// assigns a value, so running it twice leaves the same state as running it once.
        /// </summary>
        public void Initialize()
        {
            // The binding paths built later, such as uiStatusWord or uiVinL1, are looked up on
            // DevReadBackData through this DataContext. Every control inside the tabs inherits it
            // unless it sets its own.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
            // Each tab is made visible here whatever its XAML setting, so all six tabs can be
            // reached once a device is bound.
            tabiInfo.Visibility = Visibility.Visible;
            tabiMonitor.Visibility = Visibility.Visible;
            tabiDebug.Visibility = Visibility.Visible;
            tabiEEPROM.Visibility = Visibility.Visible;
            tabiCalibration.Visibility = Visibility.Visible;
            tabiUpload.Visibility = Visibility.Visible;
            {
                // The braces carry no condition, so this always runs and leaves the tab control
                // with no background brush of its own.
                tcDeviceControlTabs.Background = null;
            }
            // The EEPROM list gets its own DataContext, device.EepromData, which overrides the
            // tab-level one for that list and its children. The double-click handler reads
            // device.EepromData.EepromContent by row index.
            lvTabEepromEepromData.DataContext = device.EepromData;
            // btnTabInfoAddrSet_Click checks whether this ItemsSource is null. While an
            // ItemsSource is set, WPF does not allow Items to be edited directly, so that handler
            // then only refreshes the view.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = (IEnumerable)device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = (IEnumerable)device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = (IEnumerable)device.saChartSeries[2].series;

            //fix to upadate datagrids that have DataContext from different file
            //update data and and controls
            tcDeviceControlTabs.SelectedIndex = 0;
            // The TabControl only shows the selected tab's content, so each tab is selected once
            // in turn. This lets every tab build its content and pick up the DataContext set above
            // before the user sees it. Index 5 is the last tab (Debug), so a new tab needs another
            // step here. The final 0 brings Info back to the front.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;


        }

        /// <summary>
        /// Everything in this handler runs on each Loaded event. The Items.Count guards keep the
        /// combo lists from growing on a second load.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs before the arrays below are built, so the chart series and the
            // DataContext that the bindings resolve against are already in place.
            Initialize();

            //Logo
            System.Windows.Media.Imaging.BitmapImage logoImage;
            // Device_Template.ReturnImage turns the embedded image resource into a BitmapImage,
            // which is shown on the Info tab.
            logoImage = Device_Template.ReturnImage(global::GardeRex_Utility.Properties.Resources.dev_tcp3500_1048g);
            this.imgTabInfoDeviceImage.Source = (System.Windows.Media.ImageSource)logoImage;

            // Both interval boxes share one source list. Setting index 0 raises their
            // SelectionChanged handlers right away.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            // The Debug box gets the same source. Its index 0 runs
            // cbTabDebugReadInterval_SelectionChanged, which writes device.ulReadInterval directly
            // instead of calling SetMonitorReadInterval.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            //debug register
            saDebugStatusBits = new StatusBit[] {  //rectangle,label,labelText, LogicInverted,Bindingsource, idx
                new StatusBit (recTabDebugStatusBit0,  lTabDebugStatusBit0,  "Error Primary"                    , true ,"uiaDebugStatusWords",0 ),
                new StatusBit (recTabDebugStatusBit1,  lTabDebugStatusBit1,  "Warning Primary"                  , true ,"uiaDebugStatusWords",1 ),
                new StatusBit (recTabDebugStatusBit2,  lTabDebugStatusBit2,  "Vin UV"                           , true ,"uiaDebugStatusWords",2 ),
                new StatusBit (recTabDebugStatusBit3,  lTabDebugStatusBit3,  "Vin OV"                           , true ,"uiaDebugStatusWords",3 ),
                new StatusBit (recTabDebugStatusBit4,  lTabDebugStatusBit4,  "L12 Vin UV"                       , true ,"uiaDebugStatusWords",4 ),
                new StatusBit (recTabDebugStatusBit5,  lTabDebugStatusBit5,  "L23 Vin UV"                       , true ,"uiaDebugStatusWords",5 ),
                new StatusBit (recTabDebugStatusBit6,  lTabDebugStatusBit6,  "L31 Vin UV"                       , true ,"uiaDebugStatusWords",6 ),
                new StatusBit (recTabDebugStatusBit7,  lTabDebugStatusBit7,  "L12 Vin OV"                       , true ,"uiaDebugStatusWords",7 ),
                new StatusBit (recTabDebugStatusBit8,  lTabDebugStatusBit8,  "L23 Vin OV"                       , true ,"uiaDebugStatusWords",8 ),
                new StatusBit (recTabDebugStatusBit9,  lTabDebugStatusBit9,  "L31 Vin OV"                       , true ,"uiaDebugStatusWords",9 ),
                new StatusBit (recTabDebugStatusBit10,  lTabDebugStatusBit10,  "OTP Primary Error"              , true ,"uiaDebugStatusWords",10 ),
                new StatusBit (recTabDebugStatusBit11,  lTabDebugStatusBit11,  "OTP Primary Warning"            , true ,"uiaDebugStatusWords",11 ),
                new StatusBit (recTabDebugStatusBit12,  lTabDebugStatusBit12,  "OC Primary"                     , true ,"uiaDebugStatusWords",12 ),
                new StatusBit (recTabDebugStatusBit13,  lTabDebugStatusBit13,  "OTP Ambient Error"              , true ,"uiaDebugStatusWords",13 ),
                new StatusBit (recTabDebugStatusBit14,  lTabDebugStatusBit14,  "OTP Ambient Warning"            , true ,"uiaDebugStatusWords",14 ),
                new StatusBit (recTabDebugStatusBit15,  lTabDebugStatusBit15,  "SW Inhibit"                     , true ,"uiaDebugStatusWords",15 ),
                new StatusBit (recTabDebugStatusBit16,  lTabDebugStatusBit16,  "Error Secondary"                , true ,"uiaDebugStatusWords",16 ),
                new StatusBit (recTabDebugStatusBit17,  lTabDebugStatusBit17,  "Warning Secondary"              , true ,"uiaDebugStatusWords",17 ),
                new StatusBit (recTabDebugStatusBit18,  lTabDebugStatusBit18,  "OC Output"                      , true ,"uiaDebugStatusWords",18 ),
                new StatusBit (recTabDebugStatusBit19,  lTabDebugStatusBit19,  "Vout UV"                        , true ,"uiaDebugStatusWords",19 ),
                new StatusBit (recTabDebugStatusBit20,  lTabDebugStatusBit20,  "Vout OV"                        , true ,"uiaDebugStatusWords",20 ),
                new StatusBit (recTabDebugStatusBit21,  lTabDebugStatusBit21,  "OTP Secondary Error"            , true ,"uiaDebugStatusWords",21 ),
                new StatusBit (recTabDebugStatusBit22,  lTabDebugStatusBit22,  "OTP Secondary Warning"          , true ,"uiaDebugStatusWords",22 ),
                new StatusBit (recTabDebugStatusBit23,  lTabDebugStatusBit23,  "Stand By"                       , true ,"uiaDebugStatusWords",23 ),
                new StatusBit (recTabDebugStatusBit24,  lTabDebugStatusBit24,  "PS Present pin"                 , true ,"uiaDebugStatusWords",24 ),
                new StatusBit (recTabDebugStatusBit25,  lTabDebugStatusBit25,  "Inhibit pin"                    , false,"uiaDebugStatusWords",25 ),
                new StatusBit (recTabDebugStatusBit26,  lTabDebugStatusBit26,  "Enable pin"                     , false,"uiaDebugStatusWords",26 ),
                new StatusBit (recTabDebugStatusBit27,  lTabDebugStatusBit27,  "Asym. Line Warning"             , false,"uiaDebugStatusWords",27 ),
                new StatusBit (recTabDebugStatusBit28,  lTabDebugStatusBit28,  "OT FAIL"                        , false,"uiaDebugStatusWords",28 ),
                new StatusBit (recTabDebugStatusBit29,  lTabDebugStatusBit29,  "OUT OK"                         , false,"uiaDebugStatusWords",29 ),
                new StatusBit (recTabDebugStatusBit30,  lTabDebugStatusBit30,  "IN OK"                          , false,"uiaDebugStatusWords",30 ),
                new StatusBit (recTabDebugStatusBit31,  lTabDebugStatusBit31,  "Vin Asym Line Fail"             , false,"uiaDebugStatusWords",31 ),
                new StatusBit (recTabDebugStatusBit32,  lTabDebugStatusBit32,  "INRUSH"                         , false,"uiaDebugStatusWords",32 ),
                new StatusBit (recTabDebugStatusBit33,  lTabDebugStatusBit33,  "PFC_ENA"                        , false,"uiaDebugStatusWords",33 ),
                new StatusBit (recTabDebugStatusBit34,  lTabDebugStatusBit34,  "DC-DC DIS"                      , false,"uiaDebugStatusWords",34 ),
                new StatusBit (recTabDebugStatusBit35,  lTabDebugStatusBit35,  "NA"                             , false,"uiaDebugStatusWords",35 ),
                new StatusBit (recTabDebugStatusBit36,  lTabDebugStatusBit36,  "OVP RST "                       , false,"uiaDebugStatusWords",36 ),
                new StatusBit (recTabDebugStatusBit37,  lTabDebugStatusBit37,  "DC DC OCP"                      , false,"uiaDebugStatusWords",37 ),
                new StatusBit (recTabDebugStatusBit38,  lTabDebugStatusBit38,  "OT FAIL"                        , false,"uiaDebugStatusWords",38 ),
                new StatusBit (recTabDebugStatusBit39,  lTabDebugStatusBit39,  "OUT OK"                         , false,"uiaDebugStatusWords",39 ),
                new StatusBit (recTabDebugStatusBit40,  lTabDebugStatusBit40,  "IN OK"                          , false,"uiaDebugStatusWords",40 ),
                new StatusBit (recTabDebugStatusBit41,  lTabDebugStatusBit41,  "ACSH_OFF"                       , false,"uiaDebugStatusWords",41 ),
                new StatusBit (recTabDebugStatusBit42,  lTabDebugStatusBit42,  "Address INIT OUT"               , false,"uiaDebugStatusWords",42 ),
                new StatusBit (recTabDebugStatusBit43,  lTabDebugStatusBit43,  "NA"                             , false,"uiaDebugStatusWords",43 ),
                new StatusBit (recTabDebugStatusBit44,  lTabDebugStatusBit44,  "NA"                             , false,"uiaDebugStatusWords",44 ),
                new StatusBit (recTabDebugStatusBit45,  lTabDebugStatusBit45,  "OVP_VO"                         , false,"uiaDebugStatusWords",45 ),
                new StatusBit (recTabDebugStatusBit46,  lTabDebugStatusBit46,  "PBUS FAIL"                      , false,"uiaDebugStatusWords",46 ),
                new StatusBit (recTabDebugStatusBit47,  lTabDebugStatusBit47,  "Address INIT IN"                , false,"uiaDebugStatusWords",47 ),
                new StatusBit (recTabDebugStatusBit59,  lTabDebugStatusBit59,  "Over Load Warning"              , true,"uiaDebugStatusWords",59 ),
                new StatusBit (recTabDebugStatusBit60,  lTabDebugStatusBit60,  "Over Load Error"                , true,"uiaDebugStatusWords",60 ),
                new StatusBit (recTabDebugStatusBit61,  lTabDebugStatusBit61,  "Eeprom WriteEn"                 , true,"uiaDebugStatusWords",61 ),
                new StatusBit (recTabDebugStatusBit62,  lTabDebugStatusBit62,  "Calibr Mode En"                 , false,"uiaDebugStatusWords",62 ),
            };

            // LogicInverted chooses between the two colour converters. "Present" is the only
            // monitor status bit read the other way.
            saStatusBits = new StatusBit[] {  //rectangle,label,labelText, LogicInverted,Bindingsource, idx
                new StatusBit (recTabMonitorStatusBit0,  lTabMonitorStatusBit0,  "Error "    , true,"uiStatusWord",0 ),
                new StatusBit (recTabMonitorStatusBit1,  lTabMonitorStatusBit1,  "Warning "    , true,"uiStatusWord",1 ),
                new StatusBit (recTabMonitorStatusBit2,  lTabMonitorStatusBit2,  "Enable"     , true,"uiStatusWord",2 ),
                new StatusBit (recTabMonitorStatusBit3,  lTabMonitorStatusBit3,  "Inhibit HW"  , true,"uiStatusWord",3 ),
                new StatusBit (recTabMonitorStatusBit4,  lTabMonitorStatusBit4,  "Present"    , false,"uiStatusWord",4 ),
                new StatusBit (recTabMonitorStatusBit5,  lTabMonitorStatusBit5,  "Inhibit SW" , true,"uiStatusWord",5 ),
                new StatusBit (recTabMonitorStatusBit6,  lTabMonitorStatusBit6,  "StandBy"    , true,"uiStatusWord",6 ),
                new StatusBit (recTabMonitorStatusBit7,  lTabMonitorStatusBit7,  "3 Phase"  , true,"uiStatusWord",7 ),



            };
            // Error bits start at bit 2 of uiErrorIndicator1. The last three entries read
            // uiErrorIndicator2 from bit 0.
            saErrorBits = new StatusBit[] {  //rectangle,label,labelText, LogicInverted,Bindingsource, idx
                new StatusBit (recTabMonitorErrorBit2,  lTabMonitorErrorBit2,  "AC Vin UV "    , true,"uiErrorIndicator1",2 ),
                new StatusBit (recTabMonitorErrorBit3,  lTabMonitorErrorBit3,  "AC Vin OV "    , true,"uiErrorIndicator1",3 ),
                new StatusBit (recTabMonitorErrorBit4,  lTabMonitorErrorBit4,  "Vout UV"     , true,"uiErrorIndicator1",4 ),
                new StatusBit (recTabMonitorErrorBit5,  lTabMonitorErrorBit5,  "Vout OV"  , true,"uiErrorIndicator1",5 ),
                new StatusBit (recTabMonitorErrorBit6,  lTabMonitorErrorBit6,  "Over Current"    , true,"uiErrorIndicator1",6 ),
                new StatusBit (recTabMonitorErrorBit7,  lTabMonitorErrorBit7,  "Over Temp" , true,"uiErrorIndicator1",7 ),
                new StatusBit (recTabMonitorErrorBit8,  lTabMonitorErrorBit8,  "Over Power"    , true,"uiErrorIndicator1",8 ),
                new StatusBit (recTabMonitorErrorBit9,  lTabMonitorErrorBit9,  "Over Current"  , true,"uiErrorIndicator1",9 ),
                new StatusBit (recTabMonitorErrorBit10,  lTabMonitorErrorBit10,  "PFC Error"   , true,"uiErrorIndicator1",10 ),
                new StatusBit (recTabMonitorErrorBit11,  lTabMonitorErrorBit11,  "FAN Error"    , true,"uiErrorIndicator1",11 ),
                new StatusBit (recTabMonitorErrorBit12,  lTabMonitorErrorBit12,  "VIN ASM Error"   , true,"uiErrorIndicator1",12 ),

                //error2
                new StatusBit (recTabMonitorError2Bit0,  lTabMonitorError2Bit0,  "Calibration Const Fail"    , true,"uiErrorIndicator2",0 ),
                new StatusBit (recTabMonitorError2Bit1,  lTabMonitorError2Bit1,  "Config Word Fail" , true,"uiErrorIndicator2",1 ),
                new StatusBit (recTabMonitorError2Bit2,  lTabMonitorError2Bit2,  "Vout Setpoint Fail"    , true,"uiErrorIndicator2",2 ),

            };
            // Only bits 7, 8, 11 and 12 of uiWarningIndicator get a rectangle. The other bits of
            // that word are not shown anywhere on the Monitor tab.
            saWarningBits = new StatusBit[] {  //rectangle,label,labelText, LogicInverted,Bindingsource, idx
                new StatusBit (recTabMonitorWarningBit7,  lTabMonitorWarningBit7,  "Over Temp "  , true,"uiWarningIndicator",7 ),
                new StatusBit (recTabMonitorWarningBit8,  lTabMonitorWarningBit8,  "Over Power "  , true,"uiWarningIndicator",8 ),
                new StatusBit (recTabMonitorWarningBit11,  lTabMonitorWarningBit11,  "Vout Setpoint NA "  , true,"uiWarningIndicator",11 ),
                new StatusBit (recTabMonitorWarningBit12,  lTabMonitorWarningBit12,  "ASYM LINE WARN "   , true,"uiWarningIndicator",12 ),

            };


            // Array position is the constant index sent to WriteCalibrationConst. It must stay 0
            // to 15 in step with the per-row Write handlers and the on-screen rows. 0x8000 is
            // 32768.
            saCalibrationVals = new CalibrationVal[] {
                new CalibrationVal( tbTabCalibrationCalibValDefault0,0x8000,tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0,"Vin L12 Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault1,0x8000,tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1,"Vin L23 Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault2,0x8000,tbTabCalibrationCalibVal2,lTabCalibrationCalibVal2,"Vin L31 Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault3,600,   tbTabCalibrationCalibVal3,lTabCalibrationCalibVal3,"Pwm Iprim"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault4,0x8000,tbTabCalibrationCalibVal4,lTabCalibrationCalibVal4,"Vout Set Gain1"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault5,0,     tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5,"Vout Set Offset1"  ),
                new CalibrationVal(tbTabCalibrationCalibValDefault6,0x8000, tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6,"Vint Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault7,0,     tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7,"Vint Offset"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault8,0x8000,tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8,"Vout Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault9,0,     tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9,"Vout Offset"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault10,0x8000,tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10,"Iout Gain"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault11,0,     tbTabCalibrationCalibVal11,lTabCalibrationCalibVal11,"Iout Offset"  ),
                new CalibrationVal(tbTabCalibrationCalibValDefault12,2500,tbTabCalibrationCalibVal12,lTabCalibrationCalibVal12,"Iout PWM"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault13,50000, tbTabCalibrationCalibVal13,lTabCalibrationCalibVal13,"Vout PWM"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault14,0x8000,tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14,"Vout Set Gain2"  ),
                new CalibrationVal( tbTabCalibrationCalibValDefault15,0,     tbTabCalibrationCalibVal15,lTabCalibrationCalibVal15,"Vout Set Offset2"  ),


            };

            // This reads bit 62 of the debug words, the same bit as "Calibr Mode En" on the Debug
            // tab.
            saCalibrationStatusBits = new StatusBit[] {  //rectangle,label,labelText, LogicInverted,Bindingsource, idx
                new StatusBit (recTabCalibrationStatusBit0,  lTabCalibrationStatusBit0,  "Calibr Mode Enabled"    , false,"uiaDebugStatusWords",62 )
            };
            // Array order must match device.saMonitorReadBackValues indices 0 to 12. The chart
            // selection boxes list these entries in the same order and turn a selection back into
            // this index.
            saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(tbTabMonitorVinL1,lTabMonitorVinL1,"VinL12 [Vac]","uiVinL1",device.saMonitorReadBackValues[0].sValName),
                 new ReadBackValue(tbTabMonitorVinL2,lTabMonitorVinL2,"VinL23 [Vac]","uiVinL2",device.saMonitorReadBackValues[1].sValName),
                  new ReadBackValue(tbTabMonitorVinL3,lTabMonitorVinL3,"VinL31 [Vac]","uiVinL3",device.saMonitorReadBackValues[2].sValName),
               new ReadBackValue(tbTabMonitorFreqL1,lTabMonitorFreqL1,"FreqL12 [Hz]","uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                 new ReadBackValue(tbTabMonitorFreqL2,lTabMonitorFreqL2,"FreqL23 [Hz]","uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                  new ReadBackValue(tbTabMonitorFreqL3,lTabMonitorFreqL3,"FreqL31 [Hz]","uiFreqL3",device.saMonitorReadBackValues[5].sValName),
               new ReadBackValue(tbTabMonitorTamb,lTabMonitorTamb,"Tamb [degC]","uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout,lTabMonitorVout,"Vout [V]","uiVout",device.saMonitorReadBackValues[7].sValName),
                 new ReadBackValue(tbTabMonitorIout,lTabMonitorIout,"Iout [A]","uiIout",device.saMonitorReadBackValues[8].sValName),
                  new ReadBackValue(tbTabMonitorPout,lTabMonitorPout,"Pout [W]","uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint,lTabMonitorVint,"Vint [V]","uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref,lTabMonitorVref,"Vref [mV]","uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec,lTabMonitorTsec,"Tsec [degC]","uiTsec",device.saMonitorReadBackValues[12].sValName),
                };
            //chart1
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Adds one entry per element of sAxisXRangeInMinutes, shown as "N min". The range
                // handlers read the minutes back from sAxisXRangeInMinutes by SelectedIndex, not
                // by parsing this text, so the combo order has to match the array.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10 min". Setting it runs the range handler, so uiChart1AxisXRange
                // holds 600 before any chart value is chosen.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Chart 2's range box is filled and set to "10 min" the same way, which puts 600 into
            // uiChart2AxisXRange through its SelectionChanged handler.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Chart 3's range box follows the same steps and ends with 600 in uiChart3AxisXRange.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }


            //chart 1 selection
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" takes index 0, so every value entry sits one above its saReadBackValues
                // position.
                cbTabMonitorChart1Selection.Items.Add("Off");
                // The 13 value names come from device.saMonitorReadBackValues through each
                // ReadBackValue's sValueName, so the entries follow the order of saReadBackValues.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Setting index 0 ("Off") raises SelectionChanged, so the device receives
                // SetChartSeriesSource(1, -1, false) and chart 1 starts with no source.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            //chart 2 selection
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // Chart 2 gets the same "Off" entry and value names. Its index 0 sends
                // SetChartSeriesSource(2, -1, false).
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            //chart 3 selection
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // Chart 3 is filled the same way and starts at "Off", with source -1.
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // The Info text is fetched again on every load, unlike the combo lists, which are
            // filled only once.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration panel sits beside the canvas, in column 1 and row 1 of the
            // calibration grid.
            if (calib == null)
            {
            // The panel receives this control as its constructor argument. Its column and row are
            // set before it is added, so it appears in that grid cell straight away.
            calib = new ucCalibration_TCP3500_1048G(this);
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
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        #region Status and Control Bits and Registers

        #region Tab Info
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {

            // Only a Yes answer resets the address. No, or closing the box, leaves the address as
            // it is.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On success the upload list is reduced to the new address, and the current
                // address box updates, which raises its TextChanged handler.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // SetAddress takes a UInt16, but the TextChanged handler converts to a byte. If
                // SetAddress accepts "300", the box shows 300 while SetAddressForGUI keeps the
                // last address below 256.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                if (lbTabUploadAddresses.ItemsSource == null)
                {
                    // With no ItemsSource, the list's own Items are used: they are cleared and
                    // then hold only the new address text.
                    lbTabUploadAddresses.Items.Clear();
                    lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
                }
                else
                {
                    // Refresh rebuilds the view from the bound list as it now stands. This handler
                    // does not change that list itself.
                    lbTabUploadAddresses.Items.Refresh();
                }

            }
            catch
            {
                // Every exception ends up here: empty text, letters, a number above 65535, or an
                // exception thrown inside SetAddress. In each case the current-address box keeps
                // its old text.
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Text that is not a byte is ignored, so the last valid address stays in use.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only 0 to 255 converts. The catch swallows everything else, including empty text
                // while the user is still typing.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {


            }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog lets the user name a file that does not exist yet, which the steps
            // below then create.
            var OFD = new SaveFileDialog();
            OFD.Title = "Open file";
            OFD.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            bool? bDialogResult = OFD.ShowDialog();
            // This status text goes to the Upload tab's log. It is written before the dialog
            // result is checked, so it also appears when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (bDialogResult == true)
            {
                // Creating and closing the file leaves an empty file on disk, so the later
                // File.Exists check in btnTabInfoEnableLog_Click passes. An existing file chosen
                // here is truncated.
                try
                {
                    File.Create(OFD.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Returning here leaves tbTabInfoLogFile with its previous path.
                    return;
                }
                if (File.Exists(OFD.FileName))
                {
                    // Enable Log later reads the log path from this box and checks it with
                    // File.Exists.
                    tbTabInfoLogFile.Text = OFD.FileName;
                }
                else
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }


            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the only record of the logging state.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {

                // Logging only starts for a file that already exists. Browse creates it.
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // The path is passed with the format "CSV". The disable call below passes the
                    // same format.
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // The path box and Browse stay disabled while logging, so the file given to
                    // EnableLog cannot be swapped before Disable Log.
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    lTabInfoLogEnabled.Content = "Logging enabled...";
                    btnTabInfoLogFileBrowse.IsEnabled = false;

                }
                else
                {
                    // Nothing else changes on this path. The caption stays "Enable Log", so the
                    // next click tries to start logging again.
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                // Disabling passes the same path and format with false. It then restores the
                // caption, the tooltip and the controls locked when logging began.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }
        #endregion

        #region Tab Monitor
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // A Monitor read always runs without broadcast and turns serial communication on
            // first. A Debug read skips both steps.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048G.EnableSerialCom(true);
            // ReadBackEnable decides from the button captions whether to start or stop, so a
            // second click on the button, which now reads "Stop", ends reading.
            ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 accepts a numeric item. Text entries, such as the first and
                // last entries of sReadIntervals, throw and go to the catch.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // The two interval boxes copy their selection to each other. The back-and-forth
                // stops because setting SelectedItem to the value it already holds raises no
                // SelectionChanged.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                // Series lengths are applied again so they follow the interval now in effect. Each
                // chart keeps its own time range in seconds.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                // Any numeric choice disables the custom box, so ReadBackEnable then reads the
                // interval from this combo's text.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // The catch is reached when the selected item is not a number. The first entry of
                // sReadIntervals stops timed reading. The last entry also sets the interval to 0,
                // but enables the custom seconds box that ReadBackEnable reads. Any other
                // non-numeric entry leaves the interval unchanged.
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
            // After the catch, this copy is what moves the Debug box. For a non-numeric item, the
            // Debug handler then sets device.ulReadInterval to 0 and bReadEndless to false. For a
            // numeric item the Debug box already holds this item, so no event is raised.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // The Monitor and Debug Inhibit buttons both go through Inhibit, so they send the same
            // command, with no confirmation.
            Inhibit();

        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // StandBy is shared with the Debug tab's button, and neither asks for confirmation.
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Set2Phase asks for confirmation before it calls the device, unlike Inhibit and
            // StandBy.
            Set2Phase();

        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            // SetOVP is shared with the Debug tab and is sent without a prompt.
            SetOVP();
        }

        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // The prompt states that errors are cleared in all connected devices, not only this
            // one.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {

        }


        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            // The state is checked again inside the handler, so the body runs only while the box
            // is actually checked.
            if (cbTabMonitorEnable2ndCOMport.IsChecked == true)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                // When the combo already lists ports from an earlier check, its DataContext is
                // cleared before the new port list replaces ItemsSource.
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.DataContext = null;
                // The port list is fetched again each time the box is checked.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;

                // The first port is preselected only if the list is not empty. With no ports,
                // nothing is selected.
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                // btnSecondTest reads bEnable2ndCOM, so repeated sending can start only while this
                // box is checked.
                device.bEnable2ndCOM = true;
                // The Connect button is enabled only here and is disabled again when the box is
                // unchecked.
                btnTabMonitoConnect2ndCOM.IsEnabled = true;


            }

        }

        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // Both the action and the new caption follow COMport2.Connected, not the caption text.
            if (!COMport2.Connected)
            {
                // The second port copies the baud rate of the main port.
                COMport2.PortName = (string)cbTabMonitor2ndCOM.Text;
                COMport2.BaudRate = COMport.BaudRate;
                // The caption changes to "Disconnect" only when connect returns true. After a
                // failed attempt it stays "Connect".
                if (COMport2.connect())
                {
                    btnTabMonitoConnect2ndCOM.Content = "Disconnect";
                }

            }
            else
            {
                // This branch always disconnects. The caption is reset before the port is closed.
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        private void btnSecondTest(object sender, RoutedEventArgs e)
        {

            // _bsendRepeatedly is static and shared. One click starts repeated sending on the
            // second port, the next stops it and disconnects.
            if (!SerialCom_TCP3500_1048G._bsendRepeatedly)
            {
                // With the second-port box unchecked, a click while not sending does nothing.
                if (device.bEnable2ndCOM == true)
                {
                    // connect is called on every start, whether or not the Connect button already
                    // opened the port. Sending starts only if connect returns true.
                    if (COMport2.connect())
                    {
                        SerialCom_TCP3500_1048G._bsendRepeatedly = true;
                        // The shared flag is set before the start routine, which is called only on
                        // this path.
                        SerialCom_TCP3500_1048G.outputMessageEachMilisecondSetStart();

                    }
                }
            }
            else
            {
                // The shared flag is cleared before the port is closed. The Connect button caption
                // is not touched here.
                SerialCom_TCP3500_1048G._bsendRepeatedly = false;
                COMport2.disconnect();

            }
        }
        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            // As in the Checked handler, the state is tested again, so the body runs only for an
            // actual unchecked state.
            if (cbTabMonitorEnable2ndCOMport.IsChecked == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                // Clearing bEnable2ndCOM stops btnSecondTest from starting on later clicks. It
                // does not clear a _bsendRepeatedly that is already set.
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                // Turning the second port off also disconnects it if it is connected.
                if (COMport2.Connected)
                {
                    // The caption is reset to match the closed port, as in the Connect handler's
                    // disconnect branch.
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // The saved inhibit, standby and phase settings are used at the next start-up.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // SaveControlConfiguration is called only after Yes. The Debug tab's Save Config
                // button makes the same call after the same prompt.
                device.SaveControlConfiguration();
            }
        }


        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Item 1 onward selects a value. For example, index 8 sends series source 7, the Vout
            // entry, and titles the Y axis "Vout [V]".
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {

                // Item 0 is "Off", so the device series index is SelectedIndex - 1. This is also
                // the position in saReadBackValues.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                (axisTabMonitorChart1AxisX).Minimum = 0;
                (axisTabMonitorChart1AxisX).Maximum = uiChart1AxisXRange;
                (axisTabMonitorChart1AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // Starting at 10 lets UpdateChart1Axis raise the maximum from a small value as
                // samples arrive. This replaces any maximum left over from the previous selection.
                axisTabMonitorChart1AxisY.Maximum = 10;
                // The device then gets chart 1's current window in seconds, for example 600 with
                // "10 min" selected.
                device.SetSeriesLength(1, uiChart1AxisXRange);


            }
            else
            {
                // Only "Off" (index 0) reaches this branch, so -1 is passed with the flag false.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                // Clearing the title is the only axis change for "Off". The axis limits keep their
                // last values.
                axisTabMonitorChart1AxisY.Title = "";

            }
            // GC.Collect forces a full garbage collection on the UI thread after every selection
            // change, whichever branch ran.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same steps as chart 1, with chart number 2 and chart 2's own axes and window.
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (byte)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                (axisTabMonitorChart2AxisX).Minimum = 0;
                (axisTabMonitorChart2AxisX).Maximum = uiChart2AxisXRange;
                (axisTabMonitorChart2AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                // As for chart 1, the Y maximum restarts at 10 for the newly chosen value.
                axisTabMonitorChart2AxisY.Maximum = 10;
                // Chart 2's window in seconds goes to series 2.
                device.SetSeriesLength(2, uiChart2AxisXRange);

            }
            else
            {
                // "Off" for chart 2 sends -1 with false and clears the Y-axis title.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";

            }
            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Chart 3 uses the same pattern, with chart number 3.
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (byte)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);

                (axisTabMonitorChart3AxisX).Minimum = 0;
                (axisTabMonitorChart3AxisX).Maximum = uiChart3AxisXRange;
                (axisTabMonitorChart3AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                // Chart 3's window in seconds goes to series 3.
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
            // SelectedIndex is -1 when nothing is selected. That case is skipped, so
            // sAxisXRangeInMinutes is never indexed with -1.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // The range combo holds minutes and the axis counts seconds. For example, "10"
                // gives 60 * 10 = 600. The product is cast to UInt16, so an entry above 1092
                // minutes would wrap. The largest entry, "60", gives 3600.
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Only the upper bound moves. The window keeps its current start and becomes the
                // new range wide.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // Series 1 length follows the new range, for example 1800 for "30 min".
                device.SetSeriesLength(1, uiChart1AxisXRange);

            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same conversion for chart 2: "60 min" gives 3600.
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                // Only chart 2's upper bound moves. The start of the window stays where it was.
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Same conversion for chart 3: "1 min" gives 60.
                uiChart3AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                // Series 3 length follows chart 3's new range in seconds.
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        #endregion

        #region Tab Upload
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists makes the dialog accept only existing files, and with Multiselect
            // off FileName holds exactly one path.
            var OFD = new OpenFileDialog();
            OFD.Title = "Open file";
            OFD.Multiselect = false;
            OFD.CheckFileExists = true;
            OFD.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? bDialogResult = OFD.ShowDialog();
            // This is written before the result is checked, so a cancelled dialog still leaves the
            // text in the log.
            tbTabUploadStatusLog.AppendText("Opening file...");
            // Broadcast is turned on before the result is checked, so it stays on even when the
            // dialog is cancelled.
            device.bBroadCastEnabled = true;
            if (bDialogResult == true)
            {

                if (!device.bBroadCastEnabled)
                {

                    
                    //Open binary file            
                    device.Bootloader = new Bootloader_TCP3500_1048G();
                    // This success line reports the dialog step. Parsing is reported separately
                    // below.
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + OFD.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    // The parse result is appended on the same line as this text, because no line
                    // break follows it.
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // A parse summary comes back in tsOut and is added to the log only when the
                    // file opens successfully.
                    if (device.Bootloader.OpenHexFile(OFD.FileName,out string tsOut))
                    {
                        //parse file and check
                        tbTabUploadBrowse.Text = OFD.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(tsOut);

                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
                else
                {
                    // Each browse creates a new broadcast bootloader and assigns it to the device.
                    // It replaces the one from an earlier browse even if this file then fails to
                    // parse.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + OFD.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile returns whether the file parsed and hands back a summary text in
                    // tsOut.
                    if (device.BootloaderBroadcast.OpenHexFile(OFD.FileName, out string tsOut))
                    {
                        //parse file and check
                        tbTabUploadBrowse.Text = OFD.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(tsOut);

                    }
                    else
                    {
                        // On failure the log gets the fail marker, and a message box reports the
                        // file as corrupted.
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Uploading needs at least one address in the upload list.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                // Confirmation is asked only when the upload list holds at least one address.
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    //Stop all devices 
                    for (byte i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        // Every device in DeviceManager.DevList is stopped, not only this one, and
                        // ResetTxBuffer is called after each.
                        DeviceManager.DevList[i].StopCommunication();
                        //clear buffer
                        SerialCom_TCP3500_1048G.ResetTxBuffer();
                    }
                    // A 100 ms pause separates stopping the monitor traffic from the start of the
                    // upload.
                    Thread.Sleep(100);
                    // The bootloader object used here is the one Browse created, the broadcast
                    // one, which RunUpload uploads through; broadcast is turned on again in case
                    // it was turned off since. It reports through these three controls, so all
                    // three are assigned before RunUpload.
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
                    // RunUpload starts the upload with the log box, progress bar and break button
                    // assigned just above.
                    device.RunUpload();
                }
            }
            else
            {
                // With an empty list nothing is stopped and no upload starts.
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Only the text box is cleared. The progress bar keeps its value.
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
                device.Bootloader.BreakUpload();
            else
                device.BootloaderBroadcast.BreakUpload();
            // Breaking an upload turns broadcast mode off again, but only when a single-unit
            // bootloader exists, so a later Break never selects one not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        #region upload devices list

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The Upload checkbox sets this flag, but Browse, Upload and Break each set it to true
            // again before they use it.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking sets the flag false. A Monitor Read sets it false as well.
            device.bBroadCastEnabled = false;
        }


        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values above 127 are dropped without a message. Non-numeric or oversized text
                // throws and shows the message.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    // The text is converted again, this time to byte. The UInt16 test above has
                    // already limited it to 0 to 127, so this conversion fits.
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
            // Clears the device's upload list without a confirmation prompt.
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            // SearchBus is called directly, with no prompt and no change to the list here.
            device.SearchBus();
        }
        #endregion

        #region Control Word

        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 0 to 4 and 15 have checkboxes; bits 5 to 14 are always sent as false.
            bool[] bControlBits = new bool[16];
            bControlBits[0] = (bool)cbTabUploadControlWord0.IsChecked;
            bControlBits[1] = (bool)cbTabUploadControlWord1.IsChecked;
            bControlBits[2] = (bool)cbTabUploadControlWord2.IsChecked;
            bControlBits[3] = (bool)cbTabUploadControlWord3.IsChecked;
            bControlBits[4] = (bool)cbTabUploadControlWord4.IsChecked;
            bControlBits[15] = (bool)cbTabUploadControlWord15.IsChecked;

            // "Set to all" decides both whether a prompt appears and which flag is passed to
            // CreateControlWordForAllDevices.
            if (cbTabUploadSetControlWordToAll.IsChecked == true)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {

                    // true is passed only after Yes. Answering No sends nothing.
                    device.CreateControlWordForAllDevices(bControlBits, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                // With "Set to all" unchecked, the same call is made with false, after the notice.
                device.CreateControlWordForAllDevices(bControlBits, false);
            }
        }

        #endregion

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The other two setpoint boxes are updated only if conversion and the call
                // succeed.
                device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), (bool)cbTabUploadSaveVoutToEeprom.IsChecked);
                // The Debug and Monitor boxes are updated only after SetOutputVoltageGlobal
                // returns, so all three boxes then show the same setpoint.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // The 1 adds a line break after this log text.
                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                // Non-numeric text, a number above 65535, or an exception from the device call all
                // show this message, and the other boxes stay unchanged.
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Tab EEPROM
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // ReadEeprom runs on the UI thread, so the wait cursor stays until it returns.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            device.ReadEeprom();
            // Arrow, not null, is assigned afterwards. A non-null OverrideCursor applies to the
            // whole application, so the arrow stays in force until the property is changed again.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }


        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before the write, and the arrow is set only after the result
            // message box closes.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // A checked "Customer only" passes true. A false return means the data was refused,
            // and the warning is shown.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
            {
                // This message is shown only when WriteEeprom returns true.
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

        }

        //eeprom data
        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //winEepromDataChange
            ItemsControl list = sender as ItemsControl;
            DependencyObject obj = e.OriginalSource as DependencyObject;

            // Nothing happens unless the sender is an ItemsControl and the click source is a
            // DependencyObject.
            if (list == null || obj == null) return;
            // This finds the row container under the click. Clicks on the header or on empty space
            // give null or UnsetValue and are ignored.
            System.Windows.DependencyObject item = System.Windows.Controls.ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject); ;
            if (item == null)
                return;

            if (item == DependencyProperty.UnsetValue)
                return;
            // ItemFromContainer maps the container back to its data row. The dialog opens only for
            // a container that has a row.
            if ((list.ItemContainerGenerator.ItemFromContainer(item) != null))
            {
                // A double-click also selects the row, so SelectedIndex is normally set by now. A
                // value of -1 skips the dialog.
                if(lvTabEepromEepromData.SelectedIndex > -1)
                {
                    // The row index is used directly as the index into EepromContent, so list
                    // order must match table order.
                    short sAddress = (short)lvTabEepromEepromData.SelectedIndex;
                    // The selection is cleared so the same row can be opened again and
                    // SelectionChanged fires on the next click.
                    lvTabEepromEepromData.SelectedIndex = -1;
                    // The dialog receives the row's address, decimal, hex and ASCII texts as they
                    // appear in the list.
                    winEepromDataChange winEeprom = new winEepromDataChange(device.EepromData.EepromContent[sAddress].sAddress, device.EepromData.EepromContent[sAddress].sValDec, device.EepromData.EepromContent[sAddress].sValHex, device.EepromData.EepromContent[sAddress].sValAscii);
                    // Left and Top take the pointer position measured from the main window's
                    // top-left corner.
                    winEeprom.Left = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow).X;
                    winEeprom.Top = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow).Y;

                    // ShowDialog blocks until the dialog closes. Cancelling or closing returns
                    // false or null, and nothing is written.
                    if (winEeprom.ShowDialog() == true)
                    {
                        // The value written is the decimal field of the dialog, and only when the
                        // dialog returns true; text that is not 0 to 255 shows a warning.
                        try
                        {
                            // The row index is narrowed to a byte for the address. Row 300, for
                            // example, would give 44.
                            device.UpdateEepromData(Convert.ToByte(winEeprom.tbDec.Text), (byte)sAddress);
                        }
                        catch
                        {
                            MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

            }
        }


        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            var OFD = new SaveFileDialog();
            OFD.Title = "Save file";
            OFD.Filter = "CSV files (*.csv)|*.csv";
            if (OFD.ShowDialog() == true)
            {
                // The file is created empty first, so ExportEepromTable writes into a file that
                // exists. A chosen file that already exists is truncated.
                try
                {
                    File.Create(OFD.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Returning here means no export is attempted and the file chosen is left as
                    // it is.
                    return;
                }
                if (File.Exists(OFD.FileName))
                {
                    // ExportEepromTable returns true on success. A false result shows the
                    // checklist message below.
                    if (device.ExportEepromTable(OFD.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            var OFD = new OpenFileDialog();
            OFD.Title = "Open file";
            OFD.Filter = "CSV files (*.csv)|*.csv";
            if (OFD.ShowDialog() == true)
            {
                // A file removed after the dialog closed takes the read-error branch.
                if (File.Exists(OFD.FileName))
                {
                    // Import replaces the table only after this confirmation.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        if (device.ImportEepromTable(OFD.FileName))
                        {
                            // Shown only after Yes and a true result from ImportEepromTable.
                            // Answering No shows nothing.
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                }
                else
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
            }
        }
        
        #endregion

        #region Tab Calibration
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // All calibration data is requested in one device call.
            device.ReadAllCalibrationData();
        }

   
        #region calibration constants


        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // One slot per calibration row, 16 in all.
            ushort[] uiaCalibVals = new ushort[saCalibrationVals.Length];
            // Every box is converted before anything is sent. One bad box, such as "70000" or
            // empty text, stops the whole write with nothing sent.
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    uiaCalibVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Constants are written in index order from the text in each value box.
                device.WriteCalibrationConst((ushort)i, uiaCalibVals[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Writes the constants to EEPROM in one call, without a prompt.
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // Defaults go out in index order, for example 600 for index 3 and 50000 for index 13.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Only the stored defaults are sent. Text in the value boxes is ignored.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
           
            // The caption follows the return value: true offers "Disable", false offers "Enable".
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
        /// Each per-row button writes one constant with its fixed index, using the same conversion
        /// and message as Write All. A bad value affects only that row.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 is "Vin L12 Gain", whose default is 0x8000 (32768).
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
                // Index 3 is "Pwm Iprim", whose default is 600.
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
                // Index 12 is "Iout PWM", whose default is 2500.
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
                // Index 13 is "Vout PWM". Its default of 50000 still fits a UInt16, and text above
                // 65535 throws and shows the message.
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
                // Index 15 is the last row, "Vout Set Offset2", whose default is 0.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #endregion

        #region Tab Debug
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the EEPROM is sent without a confirmation prompt.
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setpoint is copied to the Upload and Debug boxes only when it was accepted.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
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
                // Unlike the Monitor box, this sets ulReadInterval directly. A non-numeric item
                // sets 0 and ends endless reading.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Copying back raises the Monitor handler, which calls SetMonitorReadInterval and
                // reapplies the three series lengths. Its own copy to this box then holds the same
                // item and raises nothing.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                device.ulReadInterval = 0;
                // Endless reading is turned off, but the Read buttons keep their current captions.
                device.bReadEndless = false;
            }
        }




        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // Calls the device for all connected units directly, without a prompt. It is the only
            // all-units standby button in this control.
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Both Read buttons share ReadBackEnable and change caption together, so Stop on
            // either tab ends reading started on the other.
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


        #region clickable debug rectangles
        /// <summary>
        /// Only the pin bits 32 to 47 are clickable. Each click toggles its bit through
        /// ChangeStatusWordBit.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }
        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(47);
        }

        #endregion

        #endregion

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debug tab has no save checkbox of its own; the Monitor tab's "Save Vout to
                // Eeprom" decides.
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
                // Same call as the Monitor tab's Save Config, after the same prompt.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, separate chart window.
            chart obj = new chart();
            // Show opens the window without blocking, and this control keeps no reference to it.
            obj.Show();
        }

        //Manage Status bits

        private struct StatusBit
        {
            /// <summary>
            /// The rectangle whose Fill shows the bit colour.
            /// </summary>
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            /// <summary>
            /// The Binding is kept here, but the rectangle holds it through SetBinding whether or
            /// not the struct is kept.
            /// </summary>
            public System.Windows.Data.Binding bind;

            /// <summary>
            /// Building one of these is what wires the display. The label text is set and the
            /// rectangle's Fill is bound to a single bit of the named property. The struct only
            /// keeps the pieces.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The label text is set once, at construction, and is not bound.
                lBit.Content = _sLabel;
                bind = new System.Windows.Data.Binding();
                // On the Debug tab, bits 0 to 24 and 59 to 61 take the inverted converter, and
                // bits 25 to 47 and 62 the plain one.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                // The path is relative to the inherited DataContext, which Initialize sets to
                // device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);
                // The converters receive the bit index as a string.
                bind.ConverterParameter = _bBitIdx.ToString();
                // One-way only: the colours follow the data. Clicking a pin rectangle changes the
                // device through ChangeStatusWordBit, not through this binding.
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                // SetBinding attaches the binding to the rectangle's Fill property.
                _recBit.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bind);


            }

        }

        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            /// <summary>
            /// sValueName comes from the device's own value list, not from the label, so a chart
            /// entry and its axis title can read differently.
            /// </summary>
            public string sValueName;
            public System.Windows.Data.Binding bind;
            /// <summary>
            /// The caption with units, such as "Vout [V]". The chart selection handlers use it as
            /// the Y-axis title.
            /// </summary>
            public string sLabel;

            /// <summary>
            /// Construction sets the label and binds the TextBox one way to the named property.
            /// sValueName is the name listed in the chart selection boxes.
            /// </summary>
            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource,string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new System.Windows.Data.Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                // One-way binding: text typed into the box is not sent to the device and is
                // replaced at the next update of the bound property.
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);


            }

        }
        /// <summary>
        /// Public because saCalibrationVals, which holds these values, is public.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;
            public System.Windows.Controls.Label lValue;
            /// <summary>
            /// A ushort, so defaults range from 0 to 65535. The 50000 for "Vout PWM" fits.
            /// </summary>
            public ushort uiDefaultValue;


            /// <summary>
            /// The default is shown in its read-only box once, here. "Write Default" sends
            /// uiDefaultValue, not the box text.
            /// </summary>
            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue, System.Windows.Controls.Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is written only here. A later change to uiDefaultValue would not
                // reach it.
                tbDefaultValue.Text = uiDefaultValue.ToString();


            }

        }
        #endregion

        #region Misc
        /// <summary>
        /// Shared by the Monitor and Debug Read buttons. With a caption of "Read" it sets an
        /// interval and starts reading; with "Stop" it stops reading. Captions and the log button
        /// are kept in step on both paths.
        /// </summary>
        public void ReadBackEnable()
        {

            // Starts false, so any failed conversion below leads to the stop branch.
            bool bIntervalChanged = false;
            // start reading values
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                // The custom box is enabled only when the last interval entry is chosen in the
                // Monitor box.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom box is in seconds and the device takes milliseconds: "5"
                        // becomes 5000. The UInt32 product wraps for inputs above 4294967.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        // Marks the custom interval as accepted, so the start branch runs below.
                        bIntervalChanged = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bIntervalChanged = false;
                    }
                }
                else
                {
                    try
                    {

                        // The combo text is passed as is. Text that is not a number leaves
                        // bIntervalChanged false and takes the stop branch below.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bIntervalChanged = true;

                    }
                    catch
                    {
                        bIntervalChanged = false;
                    }
                }

                if (bIntervalChanged)
                {
                    // The Debug box shows the same interval as the Monitor box. The Monitor box is
                    // the one that decides.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // bReadEndless is true here and false in the other branch, and both are set
                    // before the ReadDeviceData call below.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The three windows in seconds are sent again, so the series lengths match the
                    // ranges when reading starts.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // Logging cannot be toggled while readings are running. Every path that ends
                    // reading enables this button again.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // With no valid interval, the interval is set to 0, bReadEndless to false,
                    // both captions stay "Read", and the displayed values are cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    // ClearBindingData acts on DevReadBackData, which every bound rectangle and
                    // text box on the tabs reads.
                    device.DevReadBackData.ClearBindingData();
                }

                // If the read cannot start, both buttons go back to "Read" even when the interval
                // was accepted above.
                if (!device.ReadDeviceData())
                {
                    // ReadDeviceData is called after both branches, so an invalid interval still
                    // leads to one read attempt.
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    // After a failed start the log button is enabled again, since the start branch
                    // may have disabled it.
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                // Stopping calls ReadDeviceDataStop, sets both captions to "Read" and re-enables
                // logging. The interval setting is left as it is.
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

        private void Set2Phase()
        {
            // The new mode only takes effect after Save Config and a restart of the unit, as the
            // prompt says.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // device.Set2Phase runs only after Yes.
                device.Set2Phase();
            }

        }

        private void SetOVP()
        {
            device.SetOVP();
        }

        public void SelectTab(byte bIdx)
        {
            // The index is set now and again through the dispatcher at Render priority. The second
            // set applies after pending layout, so the selected tab's content is redrawn.
            tcDeviceControlTabs.SelectedIndex = bIdx;
            //refresh tab content
            Application.Current.Dispatcher.BeginInvoke(new Action(() => tcDeviceControlTabs.SelectedIndex = bIdx),
                DispatcherPriority.Render, null);
        }

        public byte GetSelectedTab()
        {
            // SelectedIndex is -1 when no tab is selected. The byte cast turns that into 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }


        /// <summary>
        /// Called on the UI thread, this drains queued work. Called from another thread, Invoke
        /// instead waits for the UI thread to run the empty delegate.
        /// </summary>
        public void DoEvents()
        {
            // Invoking an empty delegate at Background priority returns only after queued work of
            // higher priority has run. This lets the UI repaint and take input during long work on
            // this thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        //chart
        public void UpdateChart1Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // The X window moves only when the sample count passes the current maximum. Until then
            // the axis stays fixed, starting at 0.
            if (uiCount > (axisTabMonitorChart1AxisX).Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // This slides the window so it always spans the selected range and ends at the
                // newest sample. For example, with a 600 s range and a count of 700, the axis
                // shows 100 to 700.
                axisTabMonitorChart1AxisX.Minimum = (axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }
            // With a starting maximum of 10 from the selection handler, a first peak of 230 raises
            // it to 276.
            if (uiMaxVal > (axisTabMonitorChart1AxisY).Maximum)
            {
                // The Y axis only grows, with 20 % headroom: a peak of 250 sets the maximum to
                // 300. Chart1Init clears it back to automatic scaling.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // Chart 2 slides its window the same way, using its own range box.
            if (uiCount > (axisTabMonitorChart2AxisX).Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                // With "30 min", a count of 2000 passes the maximum of 1800, and the axis shows
                // 200 to 2000.
                axisTabMonitorChart2AxisX.Minimum = (axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > (axisTabMonitorChart2AxisY).Maximum)
            {
                // Chart 2's Y axis grows with the same 20 % headroom.
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > (axisTabMonitorChart3AxisX).Maximum)
            {
                // Chart 3 slides its window the same way, using its own range box.
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = (axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > (axisTabMonitorChart3AxisY).Maximum)
            {
                // Chart 3's Y axis grows the same way: a peak of 50 sets the maximum to 60.
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Setting Maximum to null lets the axis choose its own upper limit again. The cast expects
        /// the series' dependent axis to be a LinearAxis.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 2's Y axis.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 3's Y axis.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        //log
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only 1 adds a line break; any other value appends the text on the same line.
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            // Appends to the Upload tab's log, the same box that Browse and the upload use.
            tbTabUploadStatusLog.AppendText(text);
            // ScrollToEnd keeps the newest text in view.
            tbTabUploadStatusLog.ScrollToEnd();
        }

        //progress bar
        public void UpdateProgressBar(UInt16 uiVal)
        {
            // WPF clamps Value to the bar's Minimum and Maximum, so a larger number shows as a
            // full bar.
            pbarTabUploadProgress.Value = uiVal;
        }

        #endregion

    }
}
