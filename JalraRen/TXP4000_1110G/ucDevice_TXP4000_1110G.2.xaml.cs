/*
 * Presents one power supply as a tabbed WPF control (Info, Monitor, Debug, EEPROM, Calibration,
 * Upload) and turns user actions into calls on the Device_TXP4000_1110G held in device. The
 * four-argument constructor stores the device and applies the license check. Loaded then runs
 * Initialize, which points the tab control's DataContext at device.DevReadBackData, and builds the
 * StatusBit, ReadBackValue and CalibrationVal tables that bind rectangles and text boxes to named
 * properties of that object. Live values reach the controls only through these one-way bindings,
 * while commands go back through the click and selection handlers. State shared between handlers
 * lives in the three uiChartNAxisXRange fields, the combo selections, and the Read and Enable Log
 * button captions, which act as on/off flags. Loaded must have run before the chart, calibration
 * and read handlers, because they read the tables and ranges it fills.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.ComponentModel;
using System.Windows.Data;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls.DataVisualization.Charting;
using System.Threading;



namespace JalraRen.TXP4000_1110G
{
    /// <summary>
    /// Interaction logic for ucDevice_TXP4000_1110G.xaml
    /// </summary>
    /// 


    public partial class ucDevice_TXP4000_1110G : UserControl
    {
        /// <summary>
        /// The device every handler forwards to. Only the four-argument constructor assigns it.
        /// Initialize, Loaded and all command handlers dereference it with no null check, so the
        /// control has to be built with that constructor before it is loaded.
        /// </summary>
        public Device_TXP4000_1110G device = null;
        /// <summary>
        /// The calibration sub-control shown on the Calibration tab. It stays null until the first
        /// Loaded creates it. Later Loaded events see it non-null and leave the existing instance
        /// in the grid.
        /// </summary>
        public ucCalibration_TXP4000_1110G calib = null;
        /// <summary>
        /// Chart time-window choices in minutes. The array order is the item order of all three
        /// AxisXRange combos, so index 1 ("10") is the default chosen in Loaded. Every reader
        /// converts an entry with Convert.ToUInt16 and multiplies by 60 to get seconds, so each
        /// entry must stay a whole number whose seconds value fits a ushort.
        /// </summary>
        public String[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// Width in seconds of chart 1's time window, for example 600 for "10 min". It is zero
        /// until cbTabMonitorChart1AxisXRange first selects an item. Its readers pass it to
        /// device.SetSeriesLength for chart 1, and the chart 1 selection handler also uses it as
        /// the new X-axis maximum.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Chart 2's window in seconds, kept by its own AxisXRange combo in the same way as
        /// uiChart1AxisXRange.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Chart 3's window in seconds, with the same rules as the other two fields.
        /// </summary>
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// The 64 Debug tab indicators. Every entry binds to the same property,
        /// uiaDebugStatusWords, and differs only in the bit index 0..63 handed to the converter.
        /// The table and its bindings are rebuilt on each Loaded.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Ten Monitor status indicators, bound to bits 0..9 of uiStatusWord.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Monitor error indicators. Bits 2..10 come from uiErrorIndicator1 and bits 0..2 from
        /// uiErrorIndicator2, so two source properties share one table.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Monitor warning indicators for bits 7, 8, 9 and 11 of uiWarningIndicator. The other bits
        /// of that word have no rectangle.
        /// </summary>
        private StatusBit[] saWarningBits;
        /// <summary>
        /// The 14 Monitor read-back values. Their order ties them to the chart combos and to
        /// device.saMonitorReadBackValues: entry n is chart item n + 1 and takes its value name
        /// from device slot n.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Calibration constants in index order 0..17. An entry's index is the constant number
        /// passed to WriteCalibrationConst and WriteCalibrationConstDefault, so reordering entries
        /// changes which constant each box writes. The array is public, so code outside this class
        /// can reach the boxes and defaults.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// A single Calibration tab indicator for bit 62 of uiaDebugStatusWords, using the
        /// non-inverted converter.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

	    /// <summary>
	    /// Builds only the XAML tree and leaves device null. Initialize, which Loaded calls first,
	    /// reads device, so an instance made this way must not reach Loaded.
	    /// </summary>
	    public ucDevice_TXP4000_1110G()
	    {
            InitializeComponent();   		
	    }
        /// <summary>
        /// Stores the device, shows its address on the Info tab and applies the license check. The
        /// bindings, tables and combo contents are all set up later in Loaded.
        /// </summary>
        public ucDevice_TXP4000_1110G(Device_TXP4000_1110G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            // Assigning Text raises tbtabInfoAddr_TextChanged, which passes the same address back
            // through SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            // Index 0 is the Info tab, the same tab Initialize leaves selected at the end of its
            // walk through the tabs.
            tcDeviceControlTabs.SelectedIndex = 0;
            // Only license level 9 sees the EEPROM write, import and export controls and the
            // write-target radio buttons. They are hidden rather than collapsed, so the layout
            // does not shift.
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
        /// Wires the tab control to the device (DataContext, EEPROM list and the three chart
        /// series), then forces every tab to build. Loaded calls it on each load, so it must be
        /// repeatable. Every step here is a plain assignment, so a second run leaves the same
        /// state.
        /// </summary>
        public void Initialize()
        {
            // All StatusBit and ReadBackValue bindings use paths relative to this DataContext,
            // which the tab controls inherit. Their property names, such as "uiStatusWord" or
            // "uiVout", must exist on DevReadBackData.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;


            // The tab headers are collapsed, so tabs can only be switched from code (see
            // SelectTab). Their content still loads when selected.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // A null background lets whatever lies behind the tab control show through. The
            // headers are collapsed, so only the content area is visible.
            tcDeviceControlTabs.Background = null;

            // The EEPROM list view takes device.EepromData as its DataContext. The row
            // double-click handler relies on list rows being in the same order as
            // EepromData.EepromContent.
            lvTabEepromEepromData.DataContext = device.EepromData;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Selecting every tab in turn makes WPF build each tab's content, because a TabControl
            // only creates the visual tree of the tab it is showing. That way the bindings set up
            // in Loaded resolve on every tab before the user opens it. The sequence ends on index
            // 0 so the Info tab is showing first.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Runs on each load of the control, and the order matters. Initialize comes first, so the
        /// tab contents exist and the DataContext is set. Then come the interval combos, then the
        /// indicator and value tables, then the chart combos, whose handlers read those tables, and
        /// device.UpdateReadInterval last.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // Device_Template.ReturnImage turns the embedded dev_txp4000_1110g resource into a
            // BitmapImage for the Info tab picture.
            BitmapImage btmTabInfoDeviceImage = Device_Template.ReturnImage(Properties.Resources.dev_txp4000_1110g);
            imgTabInfoDeviceImage.Source = btmTabInfoDeviceImage;

            // SelectedIndex is set inside the loop. The net effect is index 0 when there is at
            // least one interval, and no selection when GetReadIntervals is empty. The lists are
            // filled only while empty, so a repeated Loaded does not add the intervals twice.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // The items are the objects from GetReadIntervals themselves. The SelectionChanged
                // handlers turn the selected object back into a number with Convert.ToUInt16, so
                // each entry must be convertible to a ushort.
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // Selecting an item raises cbTabMonitorReadInterval_SelectionChanged, which
                // already pushes the interval to the device.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            // The Debug tab gets the same list. Its SelectionChanged handler copies each choice to
            // the Monitor combo, so both combos end on the same item.
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                // Both combos hold the same objects, so the cross-assignments of SelectedItem
                // between their handlers always find a matching item.
                cbTabDebugReadInterval.SelectedIndex = 0;
            }


            // bind debug status bits
            saDebugStatusBits = new StatusBit[]{new StatusBit(recTabDebugStatusBit0,                        lTabDebugStatusBit0,                          "Error Primary",                   true, "uiaDebugStatusWords", 0), 
                                                new StatusBit(recTabDebugStatusBit1,                        lTabDebugStatusBit1,                          "Warning Primary",                 true, "uiaDebugStatusWords", 1), 
                                                new StatusBit(recTabDebugStatusBit2,                        lTabDebugStatusBit2,                          "Vin UV",                          true, "uiaDebugStatusWords", 2), 
                                                new StatusBit(recTabDebugStatusBit3,                        lTabDebugStatusBit3,                          "Vin OV",                          true, "uiaDebugStatusWords", 3), 
                                                new StatusBit(recTabDebugStatusBit4,                        lTabDebugStatusBit4,                          "L12 Vin UV",                      true, "uiaDebugStatusWords", 4), 
                                                new StatusBit(recTabDebugStatusBit5,                        lTabDebugStatusBit5,                          "L23 Vin UV",                      true, "uiaDebugStatusWords", 5),
                                                new StatusBit(recTabDebugStatusBit6,                        lTabDebugStatusBit6,                          "L31 Vin UV",                      true, "uiaDebugStatusWords", 6),
                                                new StatusBit(recTabDebugStatusBit7,                        lTabDebugStatusBit7,                          "L12 Vin OV",                      true, "uiaDebugStatusWords", 7), 
                                                new StatusBit(recTabDebugStatusBit8,                        lTabDebugStatusBit8,                          "L23 Vin OV",                      true, "uiaDebugStatusWords", 8),
                                                new StatusBit(recTabDebugStatusBit9,                        lTabDebugStatusBit9,                          "L31 Vin OV",                      true, "uiaDebugStatusWords", 9),
                                                new StatusBit(recTabDebugStatusBit10,                       lTabDebugStatusBit10,                         "OTP Primary Error",               true, "uiaDebugStatusWords", 10),
                                                new StatusBit(recTabDebugStatusBit11,                       lTabDebugStatusBit11,                         "OTP Primary Warning",             true, "uiaDebugStatusWords", 11),
                                                new StatusBit(recTabDebugStatusBit12,                       lTabDebugStatusBit12,                         "OC Primary",                      true, "uiaDebugStatusWords", 12),
                                                new StatusBit(recTabDebugStatusBit13,                       lTabDebugStatusBit13,                         "OTP Ambient Error",               true, "uiaDebugStatusWords", 13),
                                                new StatusBit(recTabDebugStatusBit14,                       lTabDebugStatusBit14,                         "OTP Ambient Warning",             true, "uiaDebugStatusWords", 14),
                                                new StatusBit(recTabDebugStatusBit15,                       lTabDebugStatusBit15,                         "SW Inhibit",                      true, "uiaDebugStatusWords", 15),
                                                new StatusBit(recTabDebugStatusBit16,                       lTabDebugStatusBit16,                         "Error Secondary",                 true, "uiaDebugStatusWords", 16),
                                                new StatusBit(recTabDebugStatusBit17,                       lTabDebugStatusBit17,                         "Warning Secondary",               true, "uiaDebugStatusWords", 17),
                                                new StatusBit(recTabDebugStatusBit18,                       lTabDebugStatusBit18,                         "OC Output",                       true, "uiaDebugStatusWords", 18),
                                                new StatusBit(recTabDebugStatusBit19,                       lTabDebugStatusBit19,                         "Vout UV",                         true, "uiaDebugStatusWords", 19),
                                                new StatusBit(recTabDebugStatusBit20,                       lTabDebugStatusBit20,                         "Vout OV",                         true, "uiaDebugStatusWords", 20),
                                                new StatusBit(recTabDebugStatusBit21,                       lTabDebugStatusBit21,                         "OTP Secondary Error",             true, "uiaDebugStatusWords", 21),
                                                new StatusBit(recTabDebugStatusBit22,                       lTabDebugStatusBit22,                         "OTP Secondary Warning",           true, "uiaDebugStatusWords", 22),
                                                new StatusBit(recTabDebugStatusBit23,                       lTabDebugStatusBit23,                         "Stand By",                        true, "uiaDebugStatusWords", 23),
                                                new StatusBit(recTabDebugStatusBit24,                       lTabDebugStatusBit24,                         "PS Present pin",                  true, "uiaDebugStatusWords", 24),
                                                new StatusBit(recTabDebugStatusBit25,                       lTabDebugStatusBit25,                         "Inhibit pin",                     false,"uiaDebugStatusWords", 25),
                                                new StatusBit(recTabDebugStatusBit26,                       lTabDebugStatusBit26,                         "Enable pin",                      false,"uiaDebugStatusWords", 26),
                                                new StatusBit(recTabDebugStatusBit27,                       lTabDebugStatusBit27,                         "Address INIT IN",                 false,"uiaDebugStatusWords", 27),
                                                new StatusBit(recTabDebugStatusBit28,                       lTabDebugStatusBit28,                         "OT FAIL",                         false,"uiaDebugStatusWords", 28),
                                                new StatusBit(recTabDebugStatusBit29,                       lTabDebugStatusBit29,                         "OUT OK",                          false,"uiaDebugStatusWords", 29),
                                                new StatusBit(recTabDebugStatusBit30,                       lTabDebugStatusBit30,                         "IN OK",                           false,"uiaDebugStatusWords", 30),
                                                new StatusBit(recTabDebugStatusBit31,                       lTabDebugStatusBit31,                         "Address Init OUT",                false,"uiaDebugStatusWords", 31),
                                                new StatusBit(recTabDebugStatusBit32,                       lTabDebugStatusBit32,                         "INRUSH",                          false,"uiaDebugStatusWords", 32),
                                                new StatusBit(recTabDebugStatusBit33,                       lTabDebugStatusBit33,                         "PFC_ENA",                         false,"uiaDebugStatusWords", 33),
                                                new StatusBit(recTabDebugStatusBit34,                       lTabDebugStatusBit34,                         "DC-DC DIS",                       false,"uiaDebugStatusWords", 34),
                                                new StatusBit(recTabDebugStatusBit35,                       lTabDebugStatusBit35,                         "NA",                              false,"uiaDebugStatusWords", 35),
                                                new StatusBit(recTabDebugStatusBit36,                       lTabDebugStatusBit36,                         "OVP RST ",                        false,"uiaDebugStatusWords", 36),
                                                new StatusBit(recTabDebugStatusBit37,                       lTabDebugStatusBit37,                         "DC DC OCP",                       false,"uiaDebugStatusWords", 37),
                                                new StatusBit(recTabDebugStatusBit38,                       lTabDebugStatusBit38,                         "OT FAIL",                         false,"uiaDebugStatusWords", 38),
                                                new StatusBit(recTabDebugStatusBit39,                       lTabDebugStatusBit39,                         "OUT OK",                          false,"uiaDebugStatusWords", 39),
                                                new StatusBit(recTabDebugStatusBit40,                       lTabDebugStatusBit40,                         "IN OK",                           false,"uiaDebugStatusWords", 40),
                                                new StatusBit(recTabDebugStatusBit41,                       lTabDebugStatusBit41,                         "ACSH_OFF",                        false,"uiaDebugStatusWords", 41),
                                                new StatusBit(recTabDebugStatusBit42,                       lTabDebugStatusBit42,                         "Address INIT OUT",                false,"uiaDebugStatusWords", 42),
                                                new StatusBit(recTabDebugStatusBit43,                       lTabDebugStatusBit43,                         "NA",                              false,"uiaDebugStatusWords", 43),
                                                new StatusBit(recTabDebugStatusBit44,                       lTabDebugStatusBit44,                         "NA",                              false,"uiaDebugStatusWords", 44),
                                                new StatusBit(recTabDebugStatusBit45,                       lTabDebugStatusBit45,                         "OVP_VO",                          false,"uiaDebugStatusWords", 45),
                                                new StatusBit(recTabDebugStatusBit46,                       lTabDebugStatusBit46,                         "PBUS FAIL",                       false,"uiaDebugStatusWords", 46),
                                                new StatusBit(recTabDebugStatusBit47,                       lTabDebugStatusBit47,                         "Address INIT IN",                 false,"uiaDebugStatusWords", 47),
                                                new StatusBit(recTabDebugStatusBit48,                       lTabDebugStatusBit48,                         "High/Low Line",                   false,"uiaDebugStatusWords", 48),
                                                new StatusBit(recTabDebugStatusBit49,                       lTabDebugStatusBit49,                         "Fan Control Dis",                 false,"uiaDebugStatusWords", 49),
                                                new StatusBit(recTabDebugStatusBit50,                       lTabDebugStatusBit50,                         "Margin Active",                   false,"uiaDebugStatusWords", 50),
                                                new StatusBit(recTabDebugStatusBit51,                       lTabDebugStatusBit51,                         "Primary OK",                      false,"uiaDebugStatusWords", 51),
                                                new StatusBit(recTabDebugStatusBit52,                       lTabDebugStatusBit52,                         "NA",                              false,"uiaDebugStatusWords", 52),
                                                new StatusBit(recTabDebugStatusBit53,                       lTabDebugStatusBit53,                         "Vout UV Detection En",            false,"uiaDebugStatusWords", 53),
                                                new StatusBit(recTabDebugStatusBit54,                       lTabDebugStatusBit54,                         "2Phase Operation",                false,"uiaDebugStatusWords", 54),
                                                new StatusBit(recTabDebugStatusBit55,                       lTabDebugStatusBit55,                         "Vout UV Detection En",            false,"uiaDebugStatusWords", 55),
                                                new StatusBit(recTabDebugStatusBit56,                       lTabDebugStatusBit56,                         "SW OV Detection En",              false,"uiaDebugStatusWords", 56),
                                                new StatusBit(recTabDebugStatusBit57,                       lTabDebugStatusBit57,                         "Vin SAG detected",                false,"uiaDebugStatusWords", 57),
                                                new StatusBit(recTabDebugStatusBit58,                       lTabDebugStatusBit58,                         "Vout in range",                   false,"uiaDebugStatusWords", 58),                                                
                                                new StatusBit(recTabDebugStatusBit59,                       lTabDebugStatusBit59,                         "Over Load Warning",               true, "uiaDebugStatusWords", 59),
                                                new StatusBit(recTabDebugStatusBit60,                       lTabDebugStatusBit60,                         "Over Load Fail",                  true, "uiaDebugStatusWords", 60),
                                                new StatusBit(recTabDebugStatusBit61,                       lTabDebugStatusBit61,                         "Eeprom WriteEn",                  true, "uiaDebugStatusWords", 61),
                                                new StatusBit(recTabDebugStatusBit62,                       lTabDebugStatusBit62,                         "Calibr Mode En",                  false,"uiaDebugStatusWords", 62),
                                                new StatusBit(recTabDebugStatusBit63,                       lTabDebugStatusBit63,                         "Fan Fail",                        true, "uiaDebugStatusWords", 63),
                                                };

            // bind mointor status bits
            saStatusBits = new StatusBit[]{ new StatusBit(    recTabMonitorStatusBit0,                        lTabMonitorStatusBit0,                          "Error ",                           true,  "uiStatusWord", 0), 
                                            new StatusBit(    recTabMonitorStatusBit1,                        lTabMonitorStatusBit1,                          "Warning ",                         true,  "uiStatusWord", 1), 
                                            new StatusBit(    recTabMonitorStatusBit2,                        lTabMonitorStatusBit2,                          "Enable",                           true,  "uiStatusWord", 2), 
                                            new StatusBit(    recTabMonitorStatusBit3,                        lTabMonitorStatusBit3,                          "Inhibit HW",                       true,  "uiStatusWord", 3), 
                                            new StatusBit(    recTabMonitorStatusBit4,                        lTabMonitorStatusBit4,                          "Present",                          false, "uiStatusWord", 4), 
                                            new StatusBit(    recTabMonitorStatusBit5,                        lTabMonitorStatusBit5,                          "Inhibit SW",                       true,  "uiStatusWord", 5),
                                            new StatusBit(    recTabMonitorStatusBit6,                        lTabMonitorStatusBit6,                          "StandBy",                          true,  "uiStatusWord", 6),
                                            new StatusBit(    recTabMonitorStatusBit7,                        lTabMonitorStatusBit7,                          "3 Phase",                          true,  "uiStatusWord", 7),
                                            new StatusBit(    recTabMonitorStatusBit8,                        lTabMonitorStatusBit8,                          "Calib En",                         true,  "uiStatusWord", 8),
                                            new StatusBit(    recTabMonitorStatusBit9,                        lTabMonitorStatusBit9,                          "No comm",                          true,  "uiStatusWord", 9)
                                            };

            // bind mointor error bits
            saErrorBits = new StatusBit[]{  new StatusBit(    recTabMonitorErrorBit2,                         lTabMonitorErrorBit2,                           "AC Vin UV ",                       true,  "uiErrorIndicator1", 2),
                                            new StatusBit(    recTabMonitorErrorBit3,                         lTabMonitorErrorBit3,                           "AC Vin OV ",                       true,  "uiErrorIndicator1", 3),
                                            new StatusBit(    recTabMonitorErrorBit4,                         lTabMonitorErrorBit4,                           "Vout UV",                          true,  "uiErrorIndicator1", 4),
                                            new StatusBit(    recTabMonitorErrorBit5,                         lTabMonitorErrorBit5,                           "Vout OV",                          true,  "uiErrorIndicator1", 5),
                                            new StatusBit(    recTabMonitorErrorBit6,                         lTabMonitorErrorBit6,                           "Over Current",                     true,  "uiErrorIndicator1", 6),
                                            new StatusBit(    recTabMonitorErrorBit7,                         lTabMonitorErrorBit7,                           "Over Temp",                        true,  "uiErrorIndicator1", 7),
                                            new StatusBit(    recTabMonitorErrorBit8,                         lTabMonitorErrorBit8,                           "Over Load",                        true,  "uiErrorIndicator1", 8),
                                            new StatusBit(    recTabMonitorErrorBit9,                         lTabMonitorErrorBit9,                           "OCP Prim",                         true,  "uiErrorIndicator1", 9),
                                            new StatusBit(    recTabMonitorErrorBit10,                        lTabMonitorErrorBit10,                          "PFC Fail",                         true,  "uiErrorIndicator1", 10),
                                            new StatusBit(    recTabMonitorError2Bit0,                        lTabMonitorError2Bit0,                          "Calibration Const Fail",           true,  "uiErrorIndicator2", 0),
                                            new StatusBit(    recTabMonitorError2Bit1,                        lTabMonitorError2Bit1,                          "Config Word Fail",                 true,  "uiErrorIndicator2", 1),
                                            new StatusBit(    recTabMonitorError2Bit2,                        lTabMonitorError2Bit2,                          "Vout Setpoint Fail",               true,  "uiErrorIndicator2", 2),
                                            };

            // bind mointor warning bits
            saWarningBits = new StatusBit[]{ new StatusBit(   recTabMonitorWarningBit7,                       lTabMonitorWarningBit7,                         "Over Temp ",                       true,  "uiWarningIndicator",  7),
                                             new StatusBit(   recTabMonitorWarningBit8,                       lTabMonitorWarningBit8,                         "Over Load ",                       true,  "uiWarningIndicator",  8),
                                             new StatusBit(   recTabMonitorWarningBit9,                       lTabMonitorWarningBit9,                         "Fan Fail ",                        true,  "uiWarningIndicator",  9),
                                             new StatusBit(   recTabMonitorWarningBit11,                      lTabMonitorWarningBit11,                        "Vout Setpoint NA ",                true,  "uiWarningIndicator",  11)
                                            };

            //bind calibration values
            saCalibrationVals = new CalibrationVal[]{new CalibrationVal(  tbTabCalibrationCalibValDefault0 ,  32768 ,  tbTabCalibrationCalibVal0,      lTabCalibrationCalibVal0,       "Vin L12 Gain"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault1 ,  32768 ,  tbTabCalibrationCalibVal1,      lTabCalibrationCalibVal1,       "Vin L23 Gain"),   
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault2 ,  32768 ,  tbTabCalibrationCalibVal2,      lTabCalibrationCalibVal2,       "Vin L31 Gain"),    
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault3 ,    600 ,  tbTabCalibrationCalibVal3,      lTabCalibrationCalibVal3,       "Pwm Iprim"),         
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault4 ,  32768 ,  tbTabCalibrationCalibVal4,      lTabCalibrationCalibVal4,       "Vout Set Gain1"),     
                                     
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault5 ,      0 ,  tbTabCalibrationCalibVal5,      lTabCalibrationCalibVal5,       "Vout Set Offset1"), 
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault6 ,  32768 ,  tbTabCalibrationCalibVal6,      lTabCalibrationCalibVal6,       "Vint Gain"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault7 ,      0 ,  tbTabCalibrationCalibVal7,      lTabCalibrationCalibVal7,       "Vint Offset"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault8,   32768 ,  tbTabCalibrationCalibVal8,      lTabCalibrationCalibVal8,       "Vout Gain"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault9,       0 ,  tbTabCalibrationCalibVal9,      lTabCalibrationCalibVal9,       "Vout Offset"),
                                                                             
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault10,  32768 , tbTabCalibrationCalibVal10,     lTabCalibrationCalibVal10,      "Iout Gain"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault11,      0 , tbTabCalibrationCalibVal11,     lTabCalibrationCalibVal11,      "Iout Offset"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault12,   2500 , tbTabCalibrationCalibVal12,     lTabCalibrationCalibVal12,      "Iout PWM"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault13,  50000 , tbTabCalibrationCalibVal13,     lTabCalibrationCalibVal13,      "Vout PWM"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault14,  32768 , tbTabCalibrationCalibVal14,     lTabCalibrationCalibVal14,      "Vout Set Gain2"),

                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault15,      0 , tbTabCalibrationCalibVal15,     lTabCalibrationCalibVal15,      "Vout Set Offset2"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault16,  32768 , tbTabCalibrationCalibVal16,     lTabCalibrationCalibVal16,      "Vmargin Gain"),
                                                        new CalibrationVal(  tbTabCalibrationCalibValDefault17,      0 , tbTabCalibrationCalibVal17,     lTabCalibrationCalibVal17,      "Vmargin Offset"),

                                                        };
                                                                                          
            // bind calibration status bits                                
            saCalibrationStatusBits = new StatusBit[]{  new StatusBit(    recTabCalibrationStatusBit0,            lTabCalibrationStatusBit0,                      "Calibr Mode Enabled",          false,  "uiaDebugStatusWords", 62)
                        };

            // bind monitor read back values
            saReadBackValues = new ReadBackValue[] {  new ReadBackValue(  tbTabMonitorVinL1,                      lTabMonitorVinL1,                       "VinL12 [Vac]",                     "uiVinL1",                  device.saMonitorReadBackValues[0].sValName),
                                                      new ReadBackValue(  tbTabMonitorVinL2,                      lTabMonitorVinL2,                       "VinL23 [Vac]",                     "uiVinL2",                  device.saMonitorReadBackValues[1].sValName),
                                                      new ReadBackValue(  tbTabMonitorVinL3,                      lTabMonitorVinL3,                       "VinL31 [Vac]",                     "uiVinL3",                  device.saMonitorReadBackValues[2].sValName),
                                                      new ReadBackValue(  tbTabMonitorFreqL1,                     lTabMonitorFreqL1,                      "FreqL12 [Hz]",                     "uiFreqL1",                 device.saMonitorReadBackValues[3].sValName),
                                                      new ReadBackValue(  tbTabMonitorFreqL2,                     lTabMonitorFreqL2,                      "FreqL23 [Hz]",                     "uiFreqL2",                 device.saMonitorReadBackValues[4].sValName),
                                                      new ReadBackValue(  tbTabMonitorFreqL3,                     lTabMonitorFreqL3,                      "FreqL31 [Hz]",                     "uiFreqL3",                 device.saMonitorReadBackValues[5].sValName),
                                                      new ReadBackValue(  tbTabMonitorTamb,                       lTabMonitorTamb,                        "Tamb [degC]",                      "uiTamb",                   device.saMonitorReadBackValues[6].sValName),
                                                      new ReadBackValue(  tbTabMonitorVout,                       lTabMonitorVout,                        "Vout [V]",                         "uiVout",                   device.saMonitorReadBackValues[7].sValName),
                                                      new ReadBackValue(  tbTabMonitorIout,                       lTabMonitorIout,                        "Iout [A]",                         "uiIout",                   device.saMonitorReadBackValues[8].sValName),
                                                      new ReadBackValue(  tbTabMonitorPout,                       lTabMonitorPout,                        "Pout [W]",                         "uiPout",                   device.saMonitorReadBackValues[9].sValName),
                                                      new ReadBackValue(  tbTabMonitorVint,                       lTabMonitorVint,                        "Vint [V]",                         "uiVint",                   device.saMonitorReadBackValues[10].sValName),
                                                      new ReadBackValue(  tbTabMonitorVref,                       lTabMonitorVref,                        "Vref [mV]",                        "uiVref",                   device.saMonitorReadBackValues[11].sValName),
                                                      new ReadBackValue(  tbTabMonitorTsec,                       lTabMonitorTsec,                        "Tsec [degC]",                      "uiTsec",                   device.saMonitorReadBackValues[12].sValName),
                                                      new ReadBackValue(  tbTabMonitorFanSpeed,                   lTabMonitorFanSpeed,                    "Fan [rpm]",                        "uiFanSpeedRpm",            device.saMonitorReadBackValues[13].sValName)
            };

            // add items to chart 1 axis X combobox
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Items.Count == 0 keeps the lists from being filled twice if Loaded fires again
                // when the control is re-added to the visual tree.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // The text is for display only. The AxisXRange handlers go back through
                    // SelectedIndex into sAxisXRangeInMinutes rather than parsing this text, so
                    // the items and the array must keep the same length and order.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10 min". Setting it raises the AxisXRange SelectionChanged handler,
                // which sets uiChart1AxisXRange to 600. This has to happen before the chart
                // selection combos below are filled, because their handlers read that field.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // add items to chart 2 axis X combobox
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                // Chart 2 gets the same four entries, filled only once for the same reason as
                // chart 1.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Selecting "10 min" runs the chart 2 AxisXRange handler, which sets
                // uiChart2AxisXRange to 600 before the chart 2 selection combo is filled.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // add items to chart 3 axis X combobox
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                // Chart 3 follows the same pattern as charts 1 and 2.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Sets uiChart3AxisXRange to 600 through its handler, as for the other charts.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // add items to chart 1 selection combobox
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" takes index 0, so each read-back value sits one place higher in the combo
                // than in saReadBackValues. The chart selection handlers subtract 1 to map back.
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    // The entry shown is sValueName, taken from device.saMonitorReadBackValues.
                    // The Y-axis title later uses the label with units from the same
                    // saReadBackValues entry.
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starting on "Off" leaves the chart without a data source until the user picks a
                // value.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // add items to chart 2 selection combobox
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // Chart 2's list is built the same way, with "Off" first.
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" runs the chart 2 handler's else branch, which passes -1 and
                // false to SetChartSeriesSource and blanks the Y title.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // add items to chart 3 selection combobox
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // Chart 3's list, again starting with "Off" at index 0.
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starts chart 3 switched off, like the other two charts.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            // GetDeviceInfo is called again on every load, so the Info text reflects the device at
            // that moment.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();


            // The calibration control receives this instance and is placed in cell (1,1) of the
            // Calibration grid, to the right of the constants canvas, on the first Loaded only.
            if (calib == null)
            {
            // The new control is handed this instance, through which it can reach public members
            // such as device and saCalibrationVals.
            calib = new ucCalibration_TXP4000_1110G(this);

            // Column 1 and row 1 of gTabCalibration. The Grid reads these attached properties at
            // layout time, so setting them before Add works.
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            // Adding the control to Children places it in the grid. Because of the null check
            // around it, this happens only once even if Loaded fires again.
            gTabCalibration.Children.Add(calib);       
            }
       

            // Called last, after the interval combos have been filled and a default selected.
            device.UpdateReadInterval();
        }
        public void UpdateDebugStatusWords(byte[] baStatus)
        {      
        }
        private void TimerTick(object sender, ElapsedEventArgs e)
        {       
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }
        /// <summary>
        /// Binds one indicator rectangle's Fill to bit _bBitIdx of a status property. The bit index
        /// travels as a string converter parameter and the label text is set at construction.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;
            /// <summary>
            /// _bLogicInverted selects the converter. Everything else about the binding is
            /// identical for both polarities.
            /// </summary>
            public StatusBit(  Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                // The struct only keeps references. The label and rectangle belong to the XAML
                // tree, and the binding is attached to the rectangle itself by SetBinding below.
                recBit = _recBit;
                lBit = _lBit;
                // The label text is set once here and is not bound, so it does not change with the
                // device data.
                lBit.Content = _sLabel;
                // No Source or ElementName is given, so the path resolves against the rectangle's
                // inherited DataContext, which Initialize set to device.DevReadBackData.
                bind = new Binding();
                if (_bLogicInverted == false)
                {
                    // Entries marked false in the tables get StatusToColor, and entries marked
                    // true get StatusToColorInverted. Either converter receives the bound property
                    // value together with the bit index string.
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                // The path is a property name such as "uiStatusWord" or "uiaDebugStatusWords". A
                // name DevReadBackData lacks does not throw. WPF only writes a binding error to
                // its trace output.
                bind.Path = new PropertyPath(_sBindingSource);
                // The index travels as text, for example bit 37 becomes "37", so the converters
                // must parse it back into a number.
                bind.ConverterParameter = _bBitIdx.ToString();
                // One-way: device data drives the rectangle, and nothing flows back into
                // DevReadBackData.
                bind.Mode = BindingMode.OneWay;
                // UpdateSourceTrigger only matters for two-way bindings. With OneWay the rectangle
                // follows the source's change notifications.
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // SetBinding replaces any Fill the rectangle had, so from here on its colour
                // follows the bound property.
                recBit.SetBinding(Shape.FillProperty, bind);
                
            }
        }
        /// <summary>
        /// Binds a read-only text box to one read-back property and keeps the label and value name
        /// for the chart selection list and Y-axis title.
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
                // Like StatusBit, this struct holds references to XAML controls and attaches its
                // binding to the text box as soon as it is constructed.
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                // sLabel keeps the text with units, such as "Vout [V]", for use as the chart
                // Y-axis title.
                sLabel = _sLabel;
                // sValueName comes from the device's own value table and is the text the chart
                // selection combos list.
                sValueName = _sValueName;
                bind = new Binding();
                // The path names a DevReadBackData property such as "uiVout", resolved through the
                // inherited DataContext like the status bits.
                bind.Path = new PropertyPath(_sBindingSource);
                // No converter is set, so the text box shows the property value in WPF's default
                // string form.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding targets TextProperty. Because it is one-way, typing into the box
                // does not change the device data.
                tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// Holds the editable value box, the read-only default box and the default number for one
        /// calibration constant. The struct is public because saCalibrationVals is public.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;
            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, String _sLabel)
            {                
                // tbValue is the editable box parsed by the Write All button and by the
                // per-constant Write buttons.
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                // The label shows the constant's name, such as "Vin L12 Gain". It is set once and
                // is not bound.
                lValue.Content = _sLabel;
                // The default is stored as a ushort, so it must lie in 0..65535. The table uses
                // values such as 0, 600, 2500, 32768 and 50000.
                uiDefaultValue = _uiDefaultValue;
                // The default box shows the stored number once. Editing that box later does not
                // change uiDefaultValue, which is the value Write Default sends.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Parsing the file replaces device.Bootloader with a new instance, so a later Upload uses
        /// the most recently opened file.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The dialog picks one firmware file. Nothing is read until OpenHexFile below.
            Microsoft.Win32.OpenFileDialog myOpenFileDialog = new Microsoft.Win32.OpenFileDialog();
            myOpenFileDialog.Title = "Open file";           
            myOpenFileDialog.Multiselect = false;
            // With CheckFileExists set, the dialog itself rejects names of files that do not
            // exist, so only an existing path comes back.
            myOpenFileDialog.CheckFileExists = true;            
            myOpenFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // ShowDialog returns a nullable bool that is true only when the user confirms a file.
            // Cancel gives false.
            var result = myOpenFileDialog.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            // The broadcast flag is cleared before the check below, so the bootloader branch is
            // always taken here.
            device.bBroadCastEnabled = false;

            if (result == true)            
            {     
                if (!device.bBroadCastEnabled)
                {
                    // A new Bootloader is created before parsing, so the state of any earlier file
                    // is dropped whether or not this parse succeeds.
                    device.Bootloader = new Bootloader_TXP4000_1110G();

                    string sFileOpenResult;
                    // This success text closes the "Opening file..." line, because the dialog has
                    // already returned a file.
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    // Open document 
                    tbTabUploadStatusLog.AppendText("  " + myOpenFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    
                    // OpenHexFile fills sFileOpenResult with a report and returns whether parsing
                    // succeeded. Only on success is the path shown in tbTabUploadBrowse and the
                    // report added to the log.
                    if (device.Bootloader.OpenHexFile(myOpenFileDialog.FileName, out sFileOpenResult))
                        {
                        tbTabUploadBrowse.Text = myOpenFileDialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sFileOpenResult);
                        }
                    else
                        {
                        // On failure the log line is closed with the fail text and a modal error
                        // box appears. tbTabUploadBrowse keeps whatever path it showed before.
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then stops all communication on the bus before handing the upload
        /// to device.Bootloader, which is the instance created by the last Browse.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Every device on the bus is stopped and the transmit buffer reset before
                // uploading. The 100 ms pause gives in-flight traffic time to drain before only
                // this device is re-enabled.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    // StopCommunication is called on every device in DeviceManager.DevList,
                    // including this one. The lines after the loop re-enable only this device.
                    DeviceManager.DevList[i].StopCommunication();
                    // ResetTxBuffer is static and runs once per listed device. With three devices
                    // the same static reset runs three times.
                    SerialCom_TXP4000_1110G.ResetTxBuffer();
                }

                // Thread.Sleep runs on the UI thread, so the window does not respond for these 100
                // ms.
                Thread.Sleep(100);

                // Only this device gets communication back. This handler re-enables none of the
                // other devices it stopped.
                device.EnableCommunication();

                // The flag is cleared just above, so the branch below is always taken here.
                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // The bootloader reports into these controls, so they are handed over before
                    // the upload starts.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    // The Bootloader is given the Upload tab's progress bar alongside the log text
                    // box.
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    // The break button is handed over as well. Its own click handler calls
                    // BreakUpload on this same Bootloader.
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    // The upload targets the address shown on the Info tab.
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the displayed log text. The Bootloader still holds a reference to this
            // same text box.
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// BreakUpload is only called when broadcast is off, and the flag is cleared afterwards
        /// either way.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
            {
                // BreakUpload acts on the Bootloader created by the last Browse.
                device.Bootloader.BreakUpload();
            }
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Only bits 32..47 have click handlers and a hand cursor; the Debug tab label says so.
        /// Each handler passes its own bit number.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes 32, the index recTabDebugStatusBit32 displays from uiaDebugStatusWords, so
            // the rectangle clicked and the bit sent to ChangeStatusWordBit always match.
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 34 is labelled "DC-DC DIS" in saDebugStatusBits.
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
            // Bit 38 is labelled "OT FAIL", the second bit with that label in the debug table.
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
            // Bit 41 is labelled "ACSH_OFF".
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
            // Bit 45 is labelled "OVP_VO".
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 47 is the last clickable bit. Bits 48..63 have no click handler in this class.
            device.ChangeStatusWordBit(47);
        }

        /// <summary>
        /// Sends the Debug tab's voltage text and the Debug tab's own Save-to-EEPROM check box to
        /// SetOutputVoltage.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), (bool)cbTabDebugSaveVoutToEeprom.IsChecked);
                tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before and reset after the call. The call runs on the UI
            // thread, so the window does not repaint while it runs.
            Mouse.OverrideCursor = Cursors.Wait;

            device.ReadEeprom();

            Mouse.OverrideCursor = Cursors.Arrow;
        }
        
        /// <summary>
        /// Writes the EEPROM table to the device and reports the bool result. This button is hidden
        /// for license levels other than 9.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Checked "Customer only" (the XAML default) passes true. "Internal and customer"
            // passes false.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
            {
                // A true result from WriteEeprom is reported as a completed write.
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // False is reported as invalid data. WriteEeprom's result is the only check this
                // handler makes.
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }            

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }
        /// <summary>
        /// This handler and the Monitor tab's set each other's SelectedItem. The second assignment
        /// selects the item that is already selected, so no further event fires and the pair stops
        /// after one round.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // SelectedItem is an entry from GetReadIntervals, and Convert.ToUInt16 turns it
                // into the interval. A null item (no selection) converts to 0 rather than
                // throwing.
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Copying to the Monitor combo runs its handler too, which also resizes the three
                // chart series.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // A conversion failure sets the interval to 0 and clears bReadEndless.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // Acts on all connected supplies with no confirmation prompt, unlike Clear Errors.
            device.SetStandByAllConnectedPS();

        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Debug Read and Monitor Read share ReadBackEnable, so either button toggles the same
            // reading state.
            ReadBackEnable();
        }

        /// <summary>
        /// The confirmation says all connected devices because ClearErrors is presented as
        /// affecting every power supply, not only this one.
        /// </summary>
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // ClearErrors is called once, on this device's object. The wording of the prompt
                // above tells the user the scope.
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 rejects empty, non-numeric, negative or too-large text. For
                // example, "70000" throws OverflowException, and all of these cases reach the
                // catch.
                device.SetFanSpeed(Convert.ToUInt16(tbTabDebugSetFanSpeed.Text));
            }
            catch
            {
                MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            // The Monitor and Debug tabs each have a Disable Fan button, and both call the same
            // DisableFan.
            device.DisableFan();
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // This handler itself writes to no text box. It only calls ReadAllCalibrationData.
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Text boxes are written in index order, 0..17, one WriteCalibrationConst per constant.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is converted first, so a bad box shows a message and nothing is sent.
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // The converted value is thrown away. Only an exception matters in this first
                    // pass.
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning here means no constant at all is written when any box is invalid.
                return;
            }
            for(int i = 0; i < saCalibrationVals.Length; i++)
            {
                // The text is converted again for sending. For example, box 3 holding "620" sends
                // WriteCalibrationConst(3, 620).
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }            
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Calls WriteCalibrationConstToEeprom with no arguments, so nothing from the text
            // boxes is sent here.
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends the fixed defaults from saCalibrationVals, not the text box contents.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Convert.ToUInt16 on a ushort returns it unchanged. For example, constant 3 sends
                // 600 and constant 13 sends 50000.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The button text follows the return value, so true is taken to mean calibration mode is
        /// now on.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // EnableCalibrationMode's result alone sets the caption. The handler keeps no other
            // flag for this mode.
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
        /// Each per-constant Write button uses a fixed index that must match its position in
        /// saCalibrationVals. Non-numeric or out-of-range text (above 65535 or negative) is caught
        /// and reported.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 0 is "Vin L12 Gain" in saCalibrationVals, with default 32768.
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
                // Constant 1 is "Vin L23 Gain", with default 32768.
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
                // Constant 2 is "Vin L31 Gain", with default 32768.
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
                // Constant 3 is "Pwm Iprim", with default 600.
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
                // Constant 4 is "Vout Set Gain1", with default 32768.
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
                // Constant 5 is "Vout Set Offset1", with default 0.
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
                // Constant 6 is "Vint Gain", with default 32768.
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
                // Constant 7 is "Vint Offset", with default 0.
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
                // Constant 8 is "Vout Gain", with default 32768.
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
                // Constant 9 is "Vout Offset", with default 0.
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
                // Constant 10 is "Iout Gain", with default 32768.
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
                // Constant 11 is "Iout Offset", with default 0.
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
                // Constant 12 is "Iout PWM", with default 2500.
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
                // Constant 13 is "Vout PWM", with default 50000, the largest default in the table.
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
                // Constant 14 is "Vout Set Gain2", with default 32768.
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
                // Constant 15 is "Vout Set Offset2", with default 0.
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
                // Constant 16 is "Vmargin Gain", with default 32768.
                device.WriteCalibrationConst(16, Convert.ToUInt16(tbTabCalibrationCalibVal16.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 17 is "Vmargin Offset", the last entry, with default 0.
                device.WriteCalibrationConst(17, Convert.ToUInt16(tbTabCalibrationCalibVal17.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Calls ClearEeprom at once, with no confirmation prompt.
            device.ClearEeprom();

        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            
            
            try
            {               
                // This is the Monitor tab's version. It reads tbSetVoltage and the Monitor tab's
                // Save box, and it parses with the current culture like the Debug tab handler.
                device.SetOutputVoltage(Convert.ToDouble(tbSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
                // The accepted setpoint is copied to the Debug tab box so both tabs show the same
                // value.
                tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
            }
            catch
            {
                // Any failure, from parsing or from SetOutputVoltage, shows this message and
                // leaves tbTabDebugSetVoltage unchanged.
                MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);                
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {

            // Broadcast is cleared and serial communication re-enabled before reading, so a read
            // started here works after an upload stopped communication.
            device.bBroadCastEnabled = false;
            SerialCom_TXP4000_1110G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// The chart buffers are resized on every interval change because SetSeriesLength receives
        /// the window in seconds and the device sizes each series from it.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same conversion as the Debug handler, so a null item gives 0.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                // Each chart's buffer is sized from its current window in seconds. For example,
                // with 10 min on chart 1 this calls SetSeriesLength(1, 600).
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            catch
            {
                // On failure the interval becomes 0 and reading stops being endless. The chart
                // lengths are left as they were.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Same action as the Debug tab's Inhibit button.
            Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // Same action as the Debug tab's Stand By button.
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the same confirmation prompt as the Debug tab's 2-phase button.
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
        /// Works as a toggle that uses the button captions as state. Both Read buttons always carry
        /// the same caption, so either one starts or stops reading for the whole control.
        /// </summary>
        public void ReadBackEnable()
        {
            // Content is cast to string. In this class the captions are only ever set to "Read" or
            // "Stop", and always on both buttons together.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    // The Debug combo is aligned with the Monitor combo's text, and the interval
                    // is parsed from that text.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // bReadEndless is set before the interval is parsed, so a parse failure has to
                    // undo it, which the catch does.
                    device.bReadEndless = true;
                    // For example, the text "1000" gives 1000. Empty or non-numeric text throws
                    // and goes to the catch.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    // Both captions switch together, which keeps the two buttons showing the same
                    // state.
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The chart buffers are resized to the current windows each time reading
                    // starts.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // Log settings are locked while reading runs.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    // On failure the interval, the endless flag and both captions are reset, and
                    // ClearBindingData is called on the bound data object.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                
                // False from ReadDeviceData means no connection. The captions and log button are
                // restored so the next click starts again.
                if (!device.ReadDeviceData())
                {
                    // ReadDeviceData runs after either the try or the catch. On false the message
                    // is the only report, and the log button is enabled again because the try had
                    // disabled it.
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                } 
                
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping ends reading on the device and restores both captions and the log
                // button together.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            if (device.SetStandBy())
            {}
            else
            {}
        }

        private void Inhibit()
        {
            if (device.SetInhibit())
            {                
            }
            else
            {                
            }
        }

        /// <summary>
        /// A mode change needs "Save Config" and a power-supply restart before it takes effect, as
        /// the prompt tells the user.
        /// </summary>
        private void Set2Phase()
        {
            // Nothing is sent to the device unless the user answers Yes.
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
        private void SetOVP()
        {
            if (device.SetOVP())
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
        /// Fires on every keystroke. Text that does not parse as 0..255, including an empty box, is
        /// ignored, and the last valid address stays in use.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Convert.ToByte accepts "0" to "255". "256" throws OverflowException, "" or "a"
                // throws FormatException, and the empty catch discards both.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {}
        }
        /// <summary>
        /// The index is set now and then again at Render priority. If layout or a pending tab
        /// change runs in between and overrides the first assignment, the queued one still leaves
        /// bIdx selected once rendering catches up.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            // The first assignment takes effect now unless something overrides it before
            // rendering.
            tcDeviceControlTabs.SelectedIndex = bIdx;
            // BeginInvoke returns at once, so the second assignment happens after this method has
            // returned.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The lambda captures bIdx, so the queued call selects the same tab that was
                // passed in.
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }),
            System.Windows.Threading.DispatcherPriority.Render);
        }
        public byte GetSelectedTab()
        {
            // SelectedIndex is -1 when no tab is selected. In the default unchecked context the
            // cast turns that into 255, so callers see 255 for no selection.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // SaveControlConfiguration runs only after Yes. The Debug tab's button below asks
                // the same question and makes the same call.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Invoke is synchronous. Queuing an empty delegate at Background priority returns only
        /// after pending work of higher priority, such as input and rendering, has run.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Called per sample with the sample count and the current peak. The X window only slides
        /// forward and the Y maximum only grows. For example, with "10 min" selected and uiCount =
        /// 700, the X axis becomes 100..700, a 600 s window.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The axis moves only when the count passes the current maximum, so older or equal
            // counts leave the window where it is.
            if(uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                // The new maximum is the count itself, and the minimum on the next line is derived
                // from it.
                axisTabMonitorChart1AxisX.Maximum = (double)uiCount;
                // The axis is titled "Time [s]", so the minutes from sAxisXRangeInMinutes are
                // multiplied by 60. The largest entry, 60 min, gives 3600, which fits in ushort.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(   sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

            }
            // Values at or below the current Y maximum cause no change.
            if(uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // 20 % headroom above the new peak. For example, a peak of 250 sets the maximum to
                // 300. The maximum is never lowered here. Chart1Init or a new series selection
                // resets it.
                axisTabMonitorChart1AxisY.Maximum = (double)uiMaxVal * 1.2;

            }
        }
        /// <summary>
        /// Chart 2's version of UpdateChart1Axis, with the window read from
        /// cbTabMonitorChart2AxisXRange. With "30 min" and uiCount 2000, the window becomes
        /// 200..2000.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = (double)uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                // Same 20 % headroom: a peak of 50 gives 60.
                axisTabMonitorChart2AxisY.Maximum = (double)uiMaxVal * 1.2;

            }
        }
        /// <summary>
        /// Chart 3's version. With "1 min" and uiCount 90, the window becomes 30..90.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = (double)uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                // Same headroom rule: a peak of 1000 gives 1200.
                axisTabMonitorChart3AxisY.Maximum = (double)uiMaxVal * 1.2;

            }
        }

        /// <summary>
        /// Setting the Y maximum to null hands the range back to the toolkit's automatic scaling.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same as Chart1Init but for chart 2: the Y maximum goes back to automatic scaling.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same as Chart1Init but for chart 3.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
                     

        /// <summary>
        /// Index 0 is the "Off" entry added in Loaded. Index n maps to saReadBackValues[n - 1] and
        /// to the same slot in device.saMonitorReadBackValues, so both arrays must keep the same
        /// order.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 ("Off") and -1 (no selection) both take the else branch.
            if(cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // The source index is SelectedIndex - 1. For example, item 8 becomes source 7, the
                // "Vout [V]" entry of saReadBackValues.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // A new source restarts the time window at 0..range seconds.
                axisTabMonitorChart1AxisX.Minimum = 0;
                // With 10 min selected, the window becomes 0..600.
                axisTabMonitorChart1AxisX.Maximum = (double)uiChart1AxisXRange;
                // The title uses sLabel with units, for example "Vout [V]", not the combo text.
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // The Y maximum restarts at 10 so UpdateChart1Axis can grow it to fit the new
                // quantity rather than keep the previous one's scale.
                axisTabMonitorChart1AxisY.Maximum = (float)10;
                // The device-side series gets the same length as the visible window.
                device.SetSeriesLength(1, uiChart1AxisXRange);                
            }
            else
            {
                // With "Off" selected the source index passed is -1 and the series is switched off
                // by the false flag.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                // The Y title is blank while the chart is off. The X axis keeps its last range.
                axisTabMonitorChart1AxisY.Title = "";
            }
            
            // A forced collection right after the series source is swapped.
            GC.Collect();
        }

        /// <summary>
        /// Chart 2's version of the selection handler. The source index is cast to short here,
        /// which for indices above 0 gives the same value as chart 1's byte cast.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = (double)uiChart2AxisXRange;                
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                // The Y maximum restarts at 10, as on chart 1, so UpdateChart2Axis can grow it for
                // the new quantity.
                axisTabMonitorChart2AxisY.Maximum = (float)10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                // "Off" passes -1 with false, as on chart 1.
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);          
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Chart 3's version, with the same mapping of item n to source n - 1.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = (double)uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = (float)10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                // "Off" switches chart 3's series off the same way.
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);          
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }
        
        
        
        /// <summary>
        /// SelectedIndex is -1 while the combo is empty or cleared; the guard keeps the array index
        /// valid.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // For example, "30" gives 1800 seconds. The same value sizes the device-side
                // series buffer through SetSeriesLength, so the point count matches the visible
                // window.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

                // The current minimum is kept and only the maximum moves, so the window widens or
                // narrows from its left edge.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // The device buffer follows the new window size. For example, 30 min gives
                // SetSeriesLength(1, 1800).
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Chart 2's version. For example, "60" gives 3600 seconds, the largest window.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

                // The left edge stays put. A window at 100..700 switched to 1 min becomes
                // 100..160.
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }
        /// <summary>
        /// Chart 3's version of the same handler.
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
        /// File.Create creates or truncates the chosen file and closes it at once. This only proves
        /// the path is writable and leaves an empty file for EnableLog, which requires it to exist.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used because the log file may not exist yet. WPF's SaveFileDialog
            // asks before overwriting an existing file by default.
            Microsoft.Win32.SaveFileDialog myOpenFileDialog = new Microsoft.Win32.SaveFileDialog();
            myOpenFileDialog.Title = "Open file";
            // The filter offers .csv, .xlsx and all files. The chosen name goes unchanged into
            // tbTabInfoLogFile.
            myOpenFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            
            var result = myOpenFileDialog.ShowDialog();

            // This status line goes to the Upload tab's log, whichever tab is showing.
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {   
                try
                {
                    // Creating a file that already exists truncates it, so a log chosen twice
                    // starts empty.
                    System.IO.FileStream sf = System.IO.File.Create(myOpenFileDialog.FileName);
                    sf.Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // On failure the path box keeps its previous text.
                    return;
                }

                if (!System.IO.File.Exists(myOpenFileDialog.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Only a path that exists after creation reaches the box that Enable Log
                    // checks.
                    tbTabInfoLogFile.Text = (myOpenFileDialog.FileName);
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the logging state. While logging, the file path and Browse are
            // locked so the target cannot change.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // The path box can be edited by hand, so existence is checked again at this point.
                if (System.IO.File.Exists(tbTabInfoLogFile.Text))
                {
                    // Logging starts with the path from the box and the "CSV" format name.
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
                // Disabling passes the same path with false.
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
        /// ContainerFromElement maps the clicked element to its row. Double-clicks on the header,
        /// the scrollbar or empty space find no container and return early.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // sender is the list view that raised the event. OriginalSource is the element
            // actually clicked, such as a text block inside a row.
            ItemsControl item = sender as ItemsControl;
            DependencyObject obj = e.OriginalSource as DependencyObject;

            if (item == null || obj == null)
                return;

            // Walks up from the clicked element to the row container that holds it, if there is
            // one.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

            if (container == null || container == DependencyProperty.UnsetValue)
                return;


            // ItemFromContainer gives the data item for that row, and a null result ends the
            // handler.
            object o = item.ItemContainerGenerator.ItemFromContainer(container);

            if (o != null)
            { 
               
                // The first click of a double-click has already selected the row, so SelectedIndex
                // normally points at the clicked row.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    // The index is captured and the selection then cleared, so double-clicking the
                    // same row again re-selects it.
                    Int16 i16Selected = (Int16)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;


                    // Row i of the list view is EepromContent[i], because the list's ItemsSource
                    // is bound to EepromContent.
                    winEepromDataChange win = new winEepromDataChange(device.EepromData.EepromContent[i16Selected].sAddress, device.EepromData.EepromContent[i16Selected].sValDec, device.EepromData.EepromContent[i16Selected].sValHex, device.EepromData.EepromContent[i16Selected].sValAscii);


                    // The dialog opens at the pointer position, measured relative to the main
                    // window.
                    win.Left = Mouse.GetPosition(App.Current.MainWindow).X;
                    win.Top = Mouse.GetPosition(App.Current.MainWindow).Y;
                    // ShowDialog blocks until the dialog closes, and only a true result leads to a
                    // write-back.
                    if (win.ShowDialog() == true)
                    {
                        // The dialog's decimal text is written back as one byte (other text shows a
                        // warning), and the row index is passed as the byte address.
                        try
                        {
                            // For example, "255" writes 255 for that row. "256" or "-1" throws and
                            // shows the warning.
                            device.UpdateEepromData(Convert.ToByte(win.tbDec.Text), (byte)i16Selected);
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
            // Export writes the current table to a CSV file chosen here.
            Microsoft.Win32.SaveFileDialog myOpenFileDialog = new Microsoft.Win32.SaveFileDialog();
            myOpenFileDialog.Title = "Save file";
            myOpenFileDialog.Filter = "CSV files (*.csv)|*.csv";

            var result = myOpenFileDialog.ShowDialog();

            if (result == true)
            {
                // The file is created empty first so a path that cannot be written is reported
                // before ExportEepromTable runs.
                try
                {
                    // Create truncates an existing file, so the export starts from an empty file.
                    System.IO.FileStream sf = System.IO.File.Create(myOpenFileDialog.FileName);
                    sf.Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }



                if (!System.IO.File.Exists(myOpenFileDialog.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {                    
                    // ExportEepromTable returns whether the export succeeded. False shows the
                    // format checklist below.
                    if(device.ExportEepromTable(myOpenFileDialog.FileName))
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
            // Import reads a CSV file chosen here and, after confirmation, replaces the table.
            Microsoft.Win32.OpenFileDialog myOpenFileDialog = new Microsoft.Win32.OpenFileDialog();
            myOpenFileDialog.Title = "Open file";
            myOpenFileDialog.Filter = "CSV files (*.csv)|*.csv";

            var result = myOpenFileDialog.ShowDialog();

            if (result == true)
            {                


                // The open dialog checks existence by default. This check also covers a file
                // removed between selection and this line.
                if (!System.IO.File.Exists(myOpenFileDialog.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Import replaces the whole table shown in the list, hence the confirmation.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // ImportEepromTable returns whether the import succeeded. False shows the
                        // same checklist as the export.
                        if (device.ImportEepromTable(myOpenFileDialog.FileName))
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
    }
}
