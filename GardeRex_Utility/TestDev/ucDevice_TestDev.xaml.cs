/*
 * Gives one Device_TestDev a tabbed WPF front end: live read-back values and status indicators,
 * three trend charts, debug commands, EEPROM table editing, calibration constants and a firmware
 * upload from a hex file. The four-argument constructor stores the device. The Loaded handler then
 * runs Initialize, which points the tab control's DataContext at device.DevReadBackData, and
 * builds the StatusBit and ReadBackValue arrays, whose constructors bind each rectangle and text
 * box to a property path on that data. Most handlers parse a text box with Convert, pass the value
 * to a device method, and show a MessageBox when parsing or the call throws. The Monitor and Debug
 * tabs keep their Read buttons, read-interval combos and setpoint boxes in step, and the chart
 * combos tell the device which value and how many points each chart keeps. Upload needs Browse to
 * have opened a hex file first, because Browse is where device.Bootloader is created.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Controls.DataVisualization.Charting;
using System.Runtime;
using System.Windows.Threading;
using GardeRex_Devices.TestDev;

namespace GardeRex_Utility.TestDev
{
    public partial class ucDevice_TestDev : UserControl
    {
        /// <summary>
        /// Set by the four-argument constructor and read everywhere else. Initialize and the Loaded
        /// handler use its DevReadBackData, EepromData, saChartSeries and saMonitorReadBackValues,
        /// so it must be assigned before the control is loaded. Almost every button handler below
        /// only forwards to a method on this object.
        /// </summary>
        public Device_TestDev device;       //All the data and functions for this device
        /// <summary>
        /// Created on the first Loaded with this control passed in, then placed in row 1, column 1
        /// of gTabCalibration. The null test there stops later Loaded events from adding a second
        /// panel to the grid.
        /// </summary>
        public ucCalibration_TestDev calib;


        /// <summary>
        /// Chart X-range choices in minutes, shared by all three range combos. A combo's
        /// SelectedIndex picks the entry here, and the entry is multiplied by 60 to get the axis
        /// span, so "1", "10", "30" and "60" give 60, 600, 1800 and 3600, all of which fit in a
        /// ushort. Reordering this array changes which span each combo item means.
        /// </summary>
        public string[ ] sAxisXRangeInMinutes = new string[ ]{ "1" , "10" , "30", "60" };
        /// <summary>
        /// Span of chart 1's X axis, equal to 60 times the chosen minutes and written by
        /// cbTabMonitorChart1AxisXRange_SelectionChanged. It is 0 until that combo first gets a
        /// selection; the Loaded handler selects index 1, giving 600. It is passed to
        /// SetSeriesLength and becomes the X maximum when a value is picked for chart 1.
        /// </summary>
        public ushort    uiChart1AxisXRange;
        /// <summary>
        /// Same role as uiChart1AxisXRange, for chart 2 and its own range combo.
        /// </summary>
        public ushort    uiChart2AxisXRange;
        /// <summary>
        /// Same role as uiChart1AxisXRange, for chart 3 and its own range combo.
        /// </summary>
        public ushort    uiChart3AxisXRange;

        //Dubug
        private StatusBit[ ] saDebugStatusBits;

        //Monitor
        private StatusBit[ ] saStatusBits;
        /// <summary>
        /// Error indicators read from two words: bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2
        /// of uiErrorIndicator2. Bits that are not listed get no rectangle. Every entry uses the
        /// inverted converter.
        /// </summary>
        private StatusBit[ ] saErrorBits;
        /// <summary>
        /// Four warning indicators, for bits 7, 8, 9 and 11 of uiWarningIndicator. Bit 10 and the
        /// bits below 7 are not shown. All four use the inverted converter.
        /// </summary>
        private StatusBit[ ] saWarningBits;

        /// <summary>
        /// Fourteen read-back text boxes. Their order matters: the chart selection combos list them
        /// in array order after "Off". A combo position minus one indexes this array for the axis
        /// title and is also the source number given to SetChartSeriesSource.
        /// </summary>
        private ReadBackValue[ ] saReadBackValues;

        /// <summary>
        /// Public so the calibration panel can reach it. Position i is calibration constant number
        /// i: WriteAll and WriteDefault send index i, and each per-constant button uses the same
        /// number, so the 18 entries must stay in order 0 to 17.
        /// </summary>
        public CalibrationVal[ ] saCalibrationVals;
        
        /// <summary>
        /// One indicator for bit 62 of uiaDebugStatusWords, the same bit shown on the Debug tab,
        /// repeated on the Calibration tab.
        /// </summary>
        private StatusBit[ ] saCalibrationStatusBits;



        /// <summary>
        /// Only builds the XAML tree. The device field stays unassigned, so device must be set
        /// before the control loads, because Initialize and the Loaded handler dereference it.
        /// </summary>
        public ucDevice_TestDev()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device, shows its address and opens on the first tab. The address shown is
        /// taken from device.bDevAddr. The indicator arrays and bindings are not made here; they
        /// wait for the Loaded event.
        /// </summary>
        public ucDevice_TestDev(Device_TestDev devTCP, string sDevName , byte bDevId , byte bDevAddress)     //Control custructor
        {
            InitializeComponent();
            
            device = devTCP;
            // The address text box is the same one tbtabInfoAddr_TextChanged later parses and
            // passes to SetAddressForGUI, so the value written here is the starting value for that
            // path.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
            
            // Without a master license the EEPROM write, import and export buttons and the two
            // write-target radio buttons are hidden. Read and clear are not touched here. Hidden
            // keeps the controls' layout space, unlike Collapsed.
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
        /// Binds the tab control and the EEPROM list to the device's data, connects the first
        /// series of each chart to one of the device's three chart series, and cycles the selected
        /// tab. The Loaded handler calls it on every load, so repeated calls just assign the same
        /// sources again.
        /// </summary>
        public void Initialize()
        {
            //Assign data context for binding
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Collapsing all six tab items hides their headers, so the user cannot switch tabs by
            // clicking. The visible tab is then set only from code, such as SelectTab or the index
            // changes below.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // A null background lets whatever is behind the tab control show through instead of
            // the default tab panel fill.
            tcDeviceControlTabs.Background = null;
            lvTabEepromEepromData.DataContext = device.EepromData;          //Asign eepromData to eeprom listView

            ((DataPointSeries)(LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[ 0 ].series;
            ((DataPointSeries)(LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[ 1 ].series;
            ((DataPointSeries)(LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[ 2 ].series;

            //Show tabs so they will be initialized
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            // The indices 0 to 5 match the six tab items collapsed above. The last assignment
            // returns to index 0, which is also what the constructor selected.
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs every time WPF loads the control into a visual tree, which can happen more than
        /// once. The Items.Count tests and the calib null test stop combos and the calibration
        /// panel from being filled twice. The indicator and read-back arrays, and the bindings
        /// their constructors make, are rebuilt on every load. Besides the arrays handled further
        /// down, saDebugStatusBits covers bits 0 to 63 of uiaDebugStatusWords (inverted for bits
        /// 0–24, 59–61 and 63), and saStatusBits covers bits 0 to 9 of uiStatusWord (inverted
        /// except bit 4).
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
                      
            //Show device info
            BitmapImage logo = Device_Template.ReturnImage( GardeRex_Utility.Properties.Resources.Device_default );
            // Always shows the same default image from the project resources, whatever the
            // connected device is.
            imgTabInfoDeviceImage.Source = logo;
            
            //Populate read intervals into comboBox
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add( device.GetReadIntervals[ i ] );
                // SelectedIndex is set inside the loop, so it first takes effect after item 0 is
                // added. Later passes set the same index again and raise no further change. The
                // resulting SelectionChanged sends the first interval to device.uiReadInterval.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            // Filled with the same list as the Monitor combo, so the two read-interval handlers
            // can copy SelectedItem from one combo to the other and always find a matching item.
            if (cbTabDebugReadInterval.Items.Count == 0)
            for ( int i = 0; i < device.GetReadIntervals.Length; i++ )
            {
                cbTabDebugReadInterval.Items.Add( device.GetReadIntervals[ i ] );
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            //Dubug
            saDebugStatusBits = new StatusBit[ ]{                           
                new StatusBit( recTabDebugStatusBit0 , lTabDebugStatusBit0 , "Error Primary"           , true, "uiaDebugStatusWords", 0 ),
                new StatusBit( recTabDebugStatusBit1 , lTabDebugStatusBit1 , "Warning Primary"         , true, "uiaDebugStatusWords", 1 ),
                new StatusBit( recTabDebugStatusBit2 , lTabDebugStatusBit2 , "Vin UV"                  , true, "uiaDebugStatusWords", 2 ),
                new StatusBit( recTabDebugStatusBit3 , lTabDebugStatusBit3 , "Vin OV"                  , true, "uiaDebugStatusWords", 3 ),
                new StatusBit( recTabDebugStatusBit4 , lTabDebugStatusBit4 , "L12 Vin UV"              , true, "uiaDebugStatusWords", 4 ),
                new StatusBit( recTabDebugStatusBit5 , lTabDebugStatusBit5 , "L23 Vin UV"              , true, "uiaDebugStatusWords", 5 ),
                new StatusBit( recTabDebugStatusBit6 , lTabDebugStatusBit6 , "L31 Vin UV"              , true, "uiaDebugStatusWords", 6 ),
                new StatusBit( recTabDebugStatusBit7 , lTabDebugStatusBit7 , "L12 Vin OV"              , true, "uiaDebugStatusWords", 7 ),
                new StatusBit( recTabDebugStatusBit8 , lTabDebugStatusBit8 , "L23 Vin OV"              , true, "uiaDebugStatusWords", 8 ),
                new StatusBit( recTabDebugStatusBit9 , lTabDebugStatusBit9 , "L31 Vin OV"              , true, "uiaDebugStatusWords", 9 ),
                new StatusBit( recTabDebugStatusBit10 , lTabDebugStatusBit10, "OTP Primary Error"      , true, "uiaDebugStatusWords", 10 ),
                new StatusBit( recTabDebugStatusBit11 , lTabDebugStatusBit11, "OTP Primary Warning"   , true, "uiaDebugStatusWords", 11 ),
                new StatusBit( recTabDebugStatusBit12 , lTabDebugStatusBit12, "OC Primary"             , true, "uiaDebugStatusWords", 12 ),
                new StatusBit( recTabDebugStatusBit13 , lTabDebugStatusBit13, "OTP Ambient Error"      , true, "uiaDebugStatusWords", 13 ),
                new StatusBit( recTabDebugStatusBit14 , lTabDebugStatusBit14, "OTP Ambient Warning"    , true, "uiaDebugStatusWords", 14 ),
                new StatusBit( recTabDebugStatusBit15 , lTabDebugStatusBit15, "SW Inhibit"             , true, "uiaDebugStatusWords", 15 ),
                new StatusBit( recTabDebugStatusBit16 , lTabDebugStatusBit16, "Error Secondary"        , true, "uiaDebugStatusWords", 16 ),
                new StatusBit( recTabDebugStatusBit17 , lTabDebugStatusBit17, "Warning Secondary"      , true, "uiaDebugStatusWords", 17 ),
                new StatusBit( recTabDebugStatusBit18 , lTabDebugStatusBit18, "OC Output"              , true, "uiaDebugStatusWords", 18 ),
                new StatusBit( recTabDebugStatusBit19 , lTabDebugStatusBit19, "Vout UV"                , true, "uiaDebugStatusWords", 19 ),
                new StatusBit( recTabDebugStatusBit20 , lTabDebugStatusBit20, "Vout OV"                , true, "uiaDebugStatusWords", 20 ),
                new StatusBit( recTabDebugStatusBit21 , lTabDebugStatusBit21, "OTP Secondary Error"    , true, "uiaDebugStatusWords", 21 ),
                new StatusBit( recTabDebugStatusBit22 , lTabDebugStatusBit22, "OTP Secondary Warning"  , true, "uiaDebugStatusWords", 22 ),
                new StatusBit( recTabDebugStatusBit23 , lTabDebugStatusBit23, "Stand By"               , true, "uiaDebugStatusWords", 23 ),
                new StatusBit( recTabDebugStatusBit24 , lTabDebugStatusBit24, "PS Present pin"         , true, "uiaDebugStatusWords", 24 ),
                new StatusBit( recTabDebugStatusBit25 , lTabDebugStatusBit25, "Inhibit pin"            , false, "uiaDebugStatusWords", 25 ),
                new StatusBit( recTabDebugStatusBit26 , lTabDebugStatusBit26, "Enable pin"             , false, "uiaDebugStatusWords", 26 ),
                new StatusBit( recTabDebugStatusBit27 , lTabDebugStatusBit27, "Address INIT IN"        , false, "uiaDebugStatusWords", 27 ),
                new StatusBit( recTabDebugStatusBit28 , lTabDebugStatusBit28, "OT FAIL"                , false, "uiaDebugStatusWords", 28 ),
                new StatusBit( recTabDebugStatusBit29 , lTabDebugStatusBit29, "OUT OK"                 , false, "uiaDebugStatusWords", 29 ),
                new StatusBit( recTabDebugStatusBit30 , lTabDebugStatusBit30, "IN OK"                  , false, "uiaDebugStatusWords", 30 ),
                new StatusBit( recTabDebugStatusBit31 , lTabDebugStatusBit31, "Address Init OUT"       , false, "uiaDebugStatusWords", 31 ),
                new StatusBit( recTabDebugStatusBit32 , lTabDebugStatusBit32, "INRUSH"                 , false, "uiaDebugStatusWords", 32 ),
                new StatusBit( recTabDebugStatusBit33 , lTabDebugStatusBit33, "PFC_ENA"                , false, "uiaDebugStatusWords", 33 ),
                new StatusBit( recTabDebugStatusBit34 , lTabDebugStatusBit34, "DC-DC DIS"              , false, "uiaDebugStatusWords", 34 ),
                new StatusBit( recTabDebugStatusBit35 , lTabDebugStatusBit35, "NA"                     , false, "uiaDebugStatusWords", 35 ),
                new StatusBit( recTabDebugStatusBit36 , lTabDebugStatusBit36, "OVP RST "               , false, "uiaDebugStatusWords", 36 ),
                new StatusBit( recTabDebugStatusBit37 , lTabDebugStatusBit37, "DC DC OCP"              , false, "uiaDebugStatusWords", 37 ),
                new StatusBit( recTabDebugStatusBit38 , lTabDebugStatusBit38, "OT FAIL"                , false, "uiaDebugStatusWords", 38 ),
                new StatusBit( recTabDebugStatusBit39 , lTabDebugStatusBit39, "OUT OK"                 , false, "uiaDebugStatusWords", 39 ),
                new StatusBit( recTabDebugStatusBit40 , lTabDebugStatusBit40, "IN OK"                  , false, "uiaDebugStatusWords", 40 ),
                new StatusBit( recTabDebugStatusBit41 , lTabDebugStatusBit41, "ACSH_OFF"               , false, "uiaDebugStatusWords", 41 ),
                new StatusBit( recTabDebugStatusBit42 , lTabDebugStatusBit42, "Address INIT OUT"       , false, "uiaDebugStatusWords", 42 ),
                new StatusBit( recTabDebugStatusBit43 , lTabDebugStatusBit43, "NA"                     , false, "uiaDebugStatusWords", 43 ),
                new StatusBit( recTabDebugStatusBit44 , lTabDebugStatusBit44, "NA"                     , false, "uiaDebugStatusWords", 44 ),
                new StatusBit( recTabDebugStatusBit45 , lTabDebugStatusBit45, "OVP_VO"                 , false, "uiaDebugStatusWords", 45 ),
                new StatusBit( recTabDebugStatusBit46 , lTabDebugStatusBit46, "PBUS FAIL"              , false, "uiaDebugStatusWords", 46 ),
                new StatusBit( recTabDebugStatusBit47 , lTabDebugStatusBit47, "Address INIT IN"        , false, "uiaDebugStatusWords", 47 ),
                new StatusBit( recTabDebugStatusBit48 , lTabDebugStatusBit48, "High/Low Line"          , false, "uiaDebugStatusWords", 48 ),
                new StatusBit( recTabDebugStatusBit49 , lTabDebugStatusBit49, "Fan Control Dis"        , false, "uiaDebugStatusWords", 49 ),
                new StatusBit( recTabDebugStatusBit50 , lTabDebugStatusBit50, "Margin Active"          , false, "uiaDebugStatusWords", 50 ),
                new StatusBit( recTabDebugStatusBit51 , lTabDebugStatusBit51, "Primary OK"             , false, "uiaDebugStatusWords", 51 ),
                new StatusBit( recTabDebugStatusBit52 , lTabDebugStatusBit52, "NA"                     , false, "uiaDebugStatusWords", 52 ),
                new StatusBit( recTabDebugStatusBit53 , lTabDebugStatusBit53, "Vout UV Detection En"   , false, "uiaDebugStatusWords", 53 ),
                new StatusBit( recTabDebugStatusBit54 , lTabDebugStatusBit54, "2Phase Operation"       , false, "uiaDebugStatusWords", 54 ),
                new StatusBit( recTabDebugStatusBit55 , lTabDebugStatusBit55, "Vout UV Detection En"   , false, "uiaDebugStatusWords", 55 ),
                new StatusBit( recTabDebugStatusBit56 , lTabDebugStatusBit56, "SW OV Detection En"     , false, "uiaDebugStatusWords", 56 ),  
                new StatusBit( recTabDebugStatusBit57 , lTabDebugStatusBit57, "Vin SAG detected"       , false, "uiaDebugStatusWords", 57 ),  
                new StatusBit( recTabDebugStatusBit58 , lTabDebugStatusBit58, "Vout in range"          , false, "uiaDebugStatusWords", 58 ),  
                new StatusBit( recTabDebugStatusBit59 , lTabDebugStatusBit59, "Over Load Warning"     , true, "uiaDebugStatusWords", 59 ),  
                new StatusBit( recTabDebugStatusBit60 , lTabDebugStatusBit60, "Over Load Fail"         , true, "uiaDebugStatusWords", 60 ),  
                new StatusBit( recTabDebugStatusBit61 , lTabDebugStatusBit61, "Eeprom WriteEn"         , true, "uiaDebugStatusWords", 61 ),  
                new StatusBit( recTabDebugStatusBit62 , lTabDebugStatusBit62, "Calibr Mode En"         , false, "uiaDebugStatusWords",62 ),
                new StatusBit( recTabDebugStatusBit63 , lTabDebugStatusBit63, "Fan Fail"               , true, "uiaDebugStatusWords", 63 ), 
                };    

            //Monitor
            saStatusBits = new StatusBit[ ] { 
                new StatusBit( recTabMonitorStatusBit0 , lTabMonitorStatusBit0 , "Error "              , true, "uiStatusWord", 0 ),
                new StatusBit( recTabMonitorStatusBit1 , lTabMonitorStatusBit1 , "Warning "            , true, "uiStatusWord", 1 ),
                new StatusBit( recTabMonitorStatusBit2 , lTabMonitorStatusBit2 , "Enable"              , true, "uiStatusWord", 2 ),
                new StatusBit( recTabMonitorStatusBit3 , lTabMonitorStatusBit3 , "Inhibit HW"          , true, "uiStatusWord", 3 ),
                new StatusBit( recTabMonitorStatusBit4 , lTabMonitorStatusBit4 , "Present"             , false, "uiStatusWord", 4 ),
                new StatusBit( recTabMonitorStatusBit5 , lTabMonitorStatusBit5 , "Inhibit SW"          , true, "uiStatusWord", 5 ),
                new StatusBit( recTabMonitorStatusBit6 , lTabMonitorStatusBit6 , "StandBy"             , true, "uiStatusWord", 6 ),
                new StatusBit( recTabMonitorStatusBit7 , lTabMonitorStatusBit7 , "3 Phase"             , true, "uiStatusWord", 7 ),
                new StatusBit( recTabMonitorStatusBit8 , lTabMonitorStatusBit8 , "Calib En"            , true, "uiStatusWord", 8 ),
                new StatusBit( recTabMonitorStatusBit9 , lTabMonitorStatusBit9 , "No comm"             , true, "uiStatusWord", 9 )};    
            // Each StatusBit constructor sets the label text and binds the rectangle's Fill at
            // once. By the end of this handler every indicator follows the tab control's
            // DataContext, device.DevReadBackData, with no further refresh code needed here.
            saErrorBits = new StatusBit[ ]{
                new StatusBit( recTabMonitorErrorBit2 , lTabMonitorErrorBit2   , "AC Vin UV "          , true, "uiErrorIndicator1", 2 ),
                new StatusBit( recTabMonitorErrorBit3 , lTabMonitorErrorBit3   , "AC Vin OV "          , true, "uiErrorIndicator1", 3 ),
                new StatusBit( recTabMonitorErrorBit4 , lTabMonitorErrorBit4   , "Vout UV"             , true, "uiErrorIndicator1", 4 ),
                new StatusBit( recTabMonitorErrorBit5 , lTabMonitorErrorBit5   , "Vout OV"             , true, "uiErrorIndicator1", 5 ),
                new StatusBit( recTabMonitorErrorBit6 , lTabMonitorErrorBit6   , "Over Current"        , true, "uiErrorIndicator1", 6 ),
                new StatusBit( recTabMonitorErrorBit7 , lTabMonitorErrorBit7   , "Over Temp"           , true, "uiErrorIndicator1", 7 ),
                new StatusBit( recTabMonitorErrorBit8 , lTabMonitorErrorBit8   , "Over Load"           , true, "uiErrorIndicator1", 8 ),
                new StatusBit( recTabMonitorErrorBit9 , lTabMonitorErrorBit9   , "OCP Prim"            , true, "uiErrorIndicator1", 9 ),
                new StatusBit( recTabMonitorErrorBit10, lTabMonitorErrorBit10  , "PFC Fail"            , true, "uiErrorIndicator1", 10 ),
                
                new StatusBit( recTabMonitorError2Bit0, lTabMonitorError2Bit0  , "Calibration Const Fail", true, "uiErrorIndicator2", 0 ),
                new StatusBit( recTabMonitorError2Bit1, lTabMonitorError2Bit1  , "Config Word Fail"      , true, "uiErrorIndicator2", 1 ),
                new StatusBit( recTabMonitorError2Bit2, lTabMonitorError2Bit2  , "Vout Setpoint Fail"    , true, "uiErrorIndicator2", 2 ),

            };
            // Built the same way as the error bits. Labels carry a trailing space, which only
            // affects how the text is shown.
            saWarningBits = new StatusBit[ ] {
                new StatusBit( recTabMonitorWarningBit7, lTabMonitorWarningBit7  , "Over Temp "          , true, "uiWarningIndicator", 7 ),
                new StatusBit( recTabMonitorWarningBit8, lTabMonitorWarningBit8  , "Over Load "          , true, "uiWarningIndicator", 8 ),
                new StatusBit( recTabMonitorWarningBit9, lTabMonitorWarningBit9  , "Fan Fail "           , true, "uiWarningIndicator", 9 ),
                new StatusBit( recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA "   , true, "uiWarningIndicator", 11 ),
            };

            // Each entry writes its default into its default text box as it is built. The numbers
            // here are sent by the Write Default button, and the array index is the constant
            // number used by WriteCalibrationConst.
            saCalibrationVals = new CalibrationVal[ ]{
                new CalibrationVal( tbTabCalibrationCalibValDefault0 , (ushort)32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0 , "Vin L12 Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault1 , (ushort)32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1 , "Vin L23 Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault2 , (ushort)32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2 , "Vin L31 Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault3 , (ushort)600,   tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3 , "Pwm Iprim"),
                new CalibrationVal( tbTabCalibrationCalibValDefault4 , (ushort)32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4 , "Vout Set Gain1"),
                new CalibrationVal( tbTabCalibrationCalibValDefault5 , (ushort)0,     tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5 , "Vout Set Offset1"),
                new CalibrationVal( tbTabCalibrationCalibValDefault6 , (ushort)32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6 , "Vint Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault7 , (ushort)0,     tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7 , "Vint Offset"),
                new CalibrationVal( tbTabCalibrationCalibValDefault8 , (ushort)32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8 , "Vout Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault9 , (ushort)0,     tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9 , "Vout Offset"),
                new CalibrationVal( tbTabCalibrationCalibValDefault10 , (ushort)32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10 , "Iout Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault11 ,  (ushort)0,     tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11 , "Iout Offset"),
                new CalibrationVal( tbTabCalibrationCalibValDefault12 ,  (ushort)2500 , tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12 , "Iout PWM"),
                new CalibrationVal( tbTabCalibrationCalibValDefault13 ,  (ushort)50000 , tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13 , "Vout PWM"),
                new CalibrationVal( tbTabCalibrationCalibValDefault14 , (ushort)32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14 , "Vout Set Gain2"),
                new CalibrationVal( tbTabCalibrationCalibValDefault15 , (ushort)0,     tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15 , "Vout Set Offset2"),
                new CalibrationVal( tbTabCalibrationCalibValDefault16 , (ushort)32768, tbTabCalibrationCalibVal16, lTabCalibrationCalibVal16 , "Vmargin Gain"),
                new CalibrationVal( tbTabCalibrationCalibValDefault17 , (ushort)0,     tbTabCalibrationCalibVal17, lTabCalibrationCalibVal17 , "Vmargin Offset")           
            }; 
        
            // Uses non-inverted logic for bit 62, the same as the Debug tab entry for that bit, so
            // both rectangles get the same converter and the same bound word.
            saCalibrationStatusBits = new StatusBit[ ]{                           
                new StatusBit( recTabCalibrationStatusBit0 , lTabCalibrationStatusBit0 , "Calibr Mode Enabled"   , false, "uiaDebugStatusWords",62 )              };    

            // sLabel, such as "Vout [V]", becomes both the label text and a chart's Y-axis title.
            // The device-side name saMonitorReadBackValues[i].sValName is what the chart selection
            // combos list. Entry i reads device value i, so the device array needs at least 14
            // entries or this throws IndexOutOfRangeException.
            saReadBackValues = new ReadBackValue[ ] {
                new ReadBackValue( tbTabMonitorVinL1  , lTabMonitorVinL1       , "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName  ),
                new ReadBackValue( tbTabMonitorVinL2  , lTabMonitorVinL2       , "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName ),
                new ReadBackValue( tbTabMonitorVinL3  , lTabMonitorVinL3       , "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName  ),
                new ReadBackValue( tbTabMonitorFreqL1 , lTabMonitorFreqL1      , "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName ),
                new ReadBackValue( tbTabMonitorFreqL2 , lTabMonitorFreqL2      , "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName ),
                new ReadBackValue( tbTabMonitorFreqL3 , lTabMonitorFreqL3      , "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName ),
                new ReadBackValue( tbTabMonitorTamb   , lTabMonitorTamb        , "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName      ),
                new ReadBackValue( tbTabMonitorVout   , lTabMonitorVout        , "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName  ),
                new ReadBackValue( tbTabMonitorIout   , lTabMonitorIout        , "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName  ),
                new ReadBackValue( tbTabMonitorPout   , lTabMonitorPout        , "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName ),
                new ReadBackValue( tbTabMonitorVint   , lTabMonitorVint        , "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName ),
                new ReadBackValue( tbTabMonitorVref   , lTabMonitorVref        , "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName ),
                new ReadBackValue( tbTabMonitorTsec   , lTabMonitorTsec        , "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName ),
                new ReadBackValue( tbTabMonitorFanSpeed ,lTabMonitorFanSpeed   , "Fan [rpm]", "uiFanSpeedRpm", device.saMonitorReadBackValues[13].sValName )
            };

            //Populate chart X axis ranges into comboBoxes
            if ( cbTabMonitorChart1AxisXRange.Items.Count == 0 )
            {
                // Items read "1 min", "10 min" and so on. Later code uses only the SelectedIndex,
                // which it looks up in sAxisXRangeInMinutes, never the item text.
                for ( int i = 0; i < sAxisXRangeInMinutes.Length; i++ )
                    cbTabMonitorChart1AxisXRange.Items.Add( sAxisXRangeInMinutes[ i ] + " min" );
                // Index 1 is the 10-minute entry, so the SelectionChanged handler stores 60 × 10 =
                // 600 in uiChart1AxisXRange. Before this runs the field is still 0, so any
                // SetSeriesLength call made earlier in this handler, such as from the interval
                // combo, passed 0.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            if ( cbTabMonitorChart2AxisXRange.Items.Count == 0 )
            {
                for ( int i = 0; i < sAxisXRangeInMinutes.Length; i++ )
                    cbTabMonitorChart2AxisXRange.Items.Add( sAxisXRangeInMinutes[ i ] + " min" );
                // Same default as chart 1: 10 minutes, giving 600 in uiChart2AxisXRange.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            if ( cbTabMonitorChart3AxisXRange.Items.Count == 0 )
            {
                for ( int i = 0; i < sAxisXRangeInMinutes.Length; i++ )
                    cbTabMonitorChart3AxisXRange.Items.Add( sAxisXRangeInMinutes[ i ] + " min" );
                // Same default as chart 1: 10 minutes, giving 600 in uiChart3AxisXRange.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            //Populate chart value selections into comboBoxes
            if ( cbTabMonitorChart1Selection.Items.Count == 0 )
            {
                // Position 0 is "Off". Position k (k ≥ 1) lists saReadBackValues[k − 1], so
                // position 8 names the value whose label is "Vout [V]". The selection handler
                // depends on this one-place offset.
                cbTabMonitorChart1Selection.Items.Add( "Off" );
                for ( int i = 0; i < saReadBackValues.Length; i++ )
                    cbTabMonitorChart1Selection.Items.Add( saReadBackValues[ i ].sValueName );
                // Selecting "Off" runs the handler's else branch, which calls
                // SetChartSeriesSource(1, -1, false) and clears the Y title, so chart 1 starts
                // with no source.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            if ( cbTabMonitorChart2Selection.Items.Count == 0 )
            {
                cbTabMonitorChart2Selection.Items.Add( "Off" );
                for ( int i = 0; i < saReadBackValues.Length; i++ )
                    cbTabMonitorChart2Selection.Items.Add( saReadBackValues[ i ].sValueName );
                // Chart 2 starts at "Off" in the same way, with -1 and false sent for chart 2.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            if ( cbTabMonitorChart3Selection.Items.Count == 0 )
            {
                cbTabMonitorChart3Selection.Items.Add( "Off" );
                for ( int i = 0; i < saReadBackValues.Length; i++ )
                    cbTabMonitorChart3Selection.Items.Add( saReadBackValues[ i ].sValueName );
                // Chart 3 starts at "Off" in the same way, with -1 and false sent for chart 3.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            
            // Plain text from GetDeviceInfo, refreshed on every load rather than bound.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration panel is created only on the first Loaded.
            if (calib == null)
            {
                // The panel gets this control and is added to the Calibration grid only once;
                // later loads reuse the same instance.
                calib = new ucCalibration_TestDev( this );
                Grid.SetColumn( calib , 1 );
                Grid.SetRow( calib , 1 );
                gTabCalibration.Children.Add( calib );
            }

            // Called last, after the combos above have pushed their selections into
            // device.uiReadInterval and the chart span fields.
            device.UpdateReadInterval();
        }

        public void UpdateDebugStatusWords( byte[ ] baStatus )
        {
            return;
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Lets the user pick a .hex file, creates a new Bootloader_TestDev on the device and asks
        /// it to parse the file. Each accepted choice replaces the previous bootloader, so the
        /// image that Upload sends is the last file opened. Cancelling keeps the old bootloader,
        /// though "Opening file..." is still added to the log.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string outText;

            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox 
            tbTabUploadStatusLog.AppendText( "Opening file..." );
            // The broadcast flag is cleared just before the test below, so that branch depends
            // only on whether the dialog returned true.
            device.bBroadCastEnabled = false;
            
            if ( result == true && !device.bBroadCastEnabled)
            {
                // The new bootloader is stored before parsing, so it stays on the device even if
                // OpenHexFile reports a bad file.
                device.Bootloader = new Bootloader_TestDev();
                
                //Show status
                tbTabUploadStatusLog.AppendText( Messages.sStatusSucces + Environment.NewLine );
                tbTabUploadStatusLog.AppendText( "  " + dlg.FileName + Environment.NewLine );
                tbTabUploadStatusLog.AppendText( Environment.NewLine );
                tbTabUploadStatusLog.AppendText( "Reading and parsing binary file..." );

                //Open and verify if file is written properly (checksum)
                if ( device.Bootloader.OpenHexFile( dlg.FileName, out outText ) )
                {
                   // The path is shown only when OpenHexFile returns true. Its out text is
                   // appended to the log as the parse report.
                   tbTabUploadBrowse.Text = dlg.FileName;

                   //Show status
                   tbTabUploadStatusLog.AppendText( Messages.sStatusSucces + Environment.NewLine );
                   tbTabUploadStatusLog.AppendText( outText );
                }
                else
                {
                    //Write status to log box
                    tbTabUploadStatusLog.AppendText( Messages.sStatusFail + Environment.NewLine );
                    // After a failed parse the upload path box keeps whatever it showed before,
                    // while device.Bootloader already holds the object that failed to parse.
                    MessageBox.Show("Binary file is corrupted! ", "Error" , MessageBoxButton.OK, MessageBoxImage.Hand);
                }
             
            }
        }

        /// <summary>
        /// After confirmation, stops communication on every device in DeviceManager.DevList, waits
        /// 100 ms, turns communication back on for this device only, then gives the bootloader the
        /// log box, progress bar and break button and starts the upload at device.bDevAddr. It uses
        /// the bootloader the Browse handler created, so a file must be opened first.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " +
                                Environment.NewLine +
                                "All monitor communication will be stopped!",
                                 "Upload",
                                 MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Stopping every listed device, not just this one, keeps the other devices from
                // using the link while the firmware goes out.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)       //Stop monitoring on all active devices
                {
                    DeviceManager.DevList[ i ].StopCommunication();
                    // ResetTxBuffer is called on the class, not on a device, and runs once for
                    // each entry in the list.
                    SerialCom_TestDev.ResetTxBuffer();
                }

                // Thread.Sleep runs on the UI thread, so the window does not repaint or respond
                // for those 100 ms between stopping all devices and enabling this one.
                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                device.bBroadCastEnabled = false;
                if (!device.bBroadCastEnabled)
                {
                    // The three UI references are set before StartFWUpload so the bootloader has
                    // its log, progress bar and break button in place when the upload starts. The
                    // break button's click handler below calls BreakUpload.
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
        /// Cancels through the bootloader only while the broadcast flag is false, then clears the
        /// flag in every case.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The debug indicators for bits 32 to 47 have click handlers that pass their bit number to
        /// ChangeStatusWordBit. That number is the same index the matching StatusBit binds to in
        /// uiaDebugStatusWords. The rectangle is not changed here; its colour follows the bound
        /// word. No other debug bit has a handler in this control.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 32 );
        }

        /// <summary>
        /// Bit 33, same pattern: the number passed matches the bit its indicator shows.
        /// </summary>
        private void recTabDebugStatusBit33_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 33 );
        }

        /// <summary>
        /// Bit 34, same pattern as bit 32.
        /// </summary>
        private void recTabDebugStatusBit34_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 34 );
        }

        /// <summary>
        /// Bit 35, same pattern as bit 32.
        /// </summary>
        private void recTabDebugStatusBit35_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 35 );
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 36 );
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 37 );
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 38 );
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 39 );
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 40 );
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 41 );
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 42 );
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 43 );
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 44 );
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 45 );
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 46 );
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            device.ChangeStatusWordBit( 47 );
        }
       
        private void btnTabDebugSetVoltage_Click( object sender , RoutedEventArgs e )
        {
            try
            {
                // The checkbox picks whether the new setpoint is also stored in EEPROM;
                // IsChecked.Value passes it as a plain bool.
                device.SetOutputVoltage( Convert.ToDouble( tbTabDebugSetVoltage.Text) , cbTabDebugSaveVoutToEeprom.IsChecked.Value );
                tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Shows a wait cursor around the synchronous ReadEeprom call. The list shows the result
        /// through its DataContext, device.EepromData.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            device.ReadEeprom();
            
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Passes true when "customer only" is checked and false when the other radio button is
        /// chosen. WriteEeprom's bool result picks the success or warning message.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if ( device.WriteEeprom( rbTabEepromWriteToCustomerOnly.IsChecked.Value ) )
            {
                //Message                
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                //Message                
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabDebugSeStandByMode_Click( object sender, RoutedEventArgs e )
        {
            StandBy();
        }

        /// <summary>
        /// Sets the device's read interval from the chosen item and copies the selection to the
        /// Monitor combo. Setting that combo's SelectedItem to the item it already holds raises no
        /// second SelectionChanged, so the two handlers stop after one round trip. Unlike the
        /// Monitor handler, this one does not resend the chart series lengths.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Set read interval
                device.uiReadInterval = Convert.ToUInt16( cbTabDebugReadInterval.SelectedItem );

                //Update comboBoxes on other tabs
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // A conversion failure zeroes the interval and stops endless reading. The combo
                // keeps the item the user picked.
                device.uiReadInterval = 0;
                device.bReadEndless = false;

            }

        }

        /// <summary>
        /// Goes through Set2Phase, which asks for confirmation, just as the Monitor tab's button
        /// does.
        /// </summary>
        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Sent for all connected supplies at once, unlike the StandBy helper, which acts on this
        /// device only.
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
        /// Asks for confirmation first because, as the prompt says, the clear goes to every
        /// connected device, not only this one.
        /// </summary>
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// The text must convert to a ushort, 0 to 65535. Empty, non-numeric, negative or larger
        /// text shows the warning, and nothing is sent.
        /// </summary>
        private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetFanSpeed(Convert.ToUInt16(tbTabDebugSetFanSpeed.Text));
            }
            catch
            {
                MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Same call as the Debug tab's fan button, so both tabs do the same thing.
        /// </summary>
        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        /// <summary>
        /// Same call as the Monitor tab's fan button.
        /// </summary>
        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        /// <summary>
        /// Only starts the read; this handler does not touch any text box itself.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Index i is the constant number. All texts are converted first; one that fails shows
            // the error and nothing is written.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            // For example, "40000" converts, but "70000" or "-1" throws OverflowException and an
            // empty box throws FormatException, so a single bad box stops the whole write.
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Writes go out in index order 0 to 17, one call each. Storing them in EEPROM is a
            // separate step, the Write To Eeprom button.
            for (int i = 0; i < saCalibrationVals.Length; i++)
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);  
        }

        /// <summary>
        /// Commits the constants already written, with no confirmation prompt.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each entry's built-in default, such as 32768 for entries labelled Gain, 0 for
        /// Offset entries, or 600 for "Pwm Iprim". The default text boxes are not read, and
        /// Convert.ToUInt16 only copies the value, which is already a ushort.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
        }

        /// <summary>
        /// The caption follows the bool EnableCalibrationMode returns, not a toggle kept here. A
        /// true result offers "Disable", and anything else offers "Enable" again.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if(device.EnableCalibrationMode())
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            else
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
        }
        
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }


        /// <summary>
        /// Writes constant 0 alone ("Vin L12 Gain"). The index is fixed in code and must match
        /// position 0 in saCalibrationVals. Besides empty text, negative values and values above
        /// 65535 also fail conversion and show the same message.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst( 0 , Convert.ToUInt16( tbTabCalibrationCalibVal0.Text ) );
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 1, "Vin L23 Gain", written on its own with the same checks.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 2, "Vin L31 Gain".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 3, "Pwm Iprim", whose built-in default is 600 rather than 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 4, "Vout Set Gain1".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 5, "Vout Set Offset1", default 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 6, "Vint Gain".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 7, "Vint Offset".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 8, "Vout Gain".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 9, "Vout Offset".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 10, "Iout Gain".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 11, "Iout Offset".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 12, "Iout PWM", default 2500.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 13, "Vout PWM", default 50000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 14, "Vout Set Gain2".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 15, "Vout Set Offset2".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Constant 16, "Vmargin Gain".
        /// </summary>
        private void btnTabCalibrationWriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(16, Convert.ToUInt16(tbTabCalibrationCalibVal16.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        
        /// <summary>
        /// Constant 17, "Vmargin Offset", the last entry in saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try                                                     //Prevent from crush when textbox is empty
            {
                device.WriteCalibrationConst(17, Convert.ToUInt16(tbTabCalibrationCalibVal17.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Calls the device at once, with no confirmation prompt, unlike Clear Errors.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Reads the Monitor tab's setpoint box, with the same culture-dependent parsing as the
        /// Debug version.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click( object sender , RoutedEventArgs e )
        {
            try
            {
                device.SetOutputVoltage( Convert.ToDouble( tbSetVoltage.Text ) , cbTabMonitorSaveVoutToEeprom.IsChecked.Value );
                // Copies the setpoint into the Debug tab's box so both tabs show the last value
                // sent. This runs only if SetOutputVoltage returned without throwing.
                tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
               
        /// <summary>
        /// Clears the broadcast flag and enables serial communication before toggling. A read
        /// started from the Monitor tab therefore runs with serial enabled, while the Debug Read
        /// button calls ReadBackEnable without these two steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TestDev.EnableSerialCom(true);

            ReadBackEnable();
        }

        /// <summary>
        /// Same as the Debug interval handler, and it also resends all three chart spans through
        /// SetSeriesLength after each interval change.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Set read interval
                device.uiReadInterval = Convert.ToUInt16( cbTabMonitorReadInterval.SelectedItem );

                //Update comboBoxes on other tabs
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                
                // On the first load these spans can still be 0, because the range combos are
                // filled after the interval combos.
                device.SetSeriesLength( 1 , uiChart1AxisXRange );
                device.SetSeriesLength( 2 , uiChart2AxisXRange );
                device.SetSeriesLength( 3 , uiChart3AxisXRange );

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
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns( ushort uiControlWord )
        {
            return;
        }

        /// <summary>
        /// Toggles continuous reading, using the captions of the two Read buttons as the state.
        /// Start sets the interval, endless mode, chart lengths and captions, then calls
        /// ReadDeviceData. Stop calls ReadDeviceDataStop. Both captions are always changed
        /// together, and the log button is disabled while reading.
        /// </summary>
        public void ReadBackEnable( )
        {
            // If either button says "Read", a read is started. Because every code path sets both
            // captions to the same text, the two tests normally agree.
            if ( btnTabMonitorRead.Content.ToString( ) == "Read" || btnTabDebugRead.Content.ToString( ) == "Read" )
            {
                
                try
                {
                    //Set read interval
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // The interval is parsed from the Monitor combo's text. If it is not a number,
                    // the catch resets both captions, zeroes the interval and clears the bound
                    // read-back data.
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16( cbTabMonitorReadInterval.Text );
                    //Update button text
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    device.SetSeriesLength( 1, uiChart1AxisXRange );
                    device.SetSeriesLength( 2, uiChart2AxisXRange );
                    device.SetSeriesLength( 3, uiChart3AxisXRange );

                    // Logging cannot be turned on or off while reading. The button comes back on
                    // at stop or when ReadDeviceData fails.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    // Clearing the binding data blanks the bound values so no stale readings stay
                    // on screen after a failed start.
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs after the try/catch whichever way it ended. A false result
                // means the device is not connected, and the captions and log button go back to
                // idle.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if (btnTabMonitorRead.Content.ToString() == "Stop" || btnTabDebugRead.Content.ToString() == "Stop" )
            {
                //Order stopping of monitoring
                device.ReadDeviceDataStop();
                //Update button text
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }



        }

        /// <summary>
        /// Shared by the Monitor and Debug buttons so both tabs send the same stand-by command.
        /// </summary>
        private void StandBy()
        {
            device.SetStandBy();
        }

        /// <summary>
        /// Shared inhibit helper for both tabs' Inhibit buttons.
        /// </summary>
        private void Inhibit()
        {
            device.SetInhibit();
        }

        /// <summary>
        /// Asks for confirmation first. The prompt tells the user that the new mode needs a Save
        /// Config, which is SaveControlConfiguration below, and a restart.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine +
                                "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                device.Set2Phase();

        }

        /// <summary>
        /// Shared OVP helper for both tabs' buttons.
        /// </summary>
        private void SetOVP()
        {
            device.SetOVP();
        }

        /// <summary>
        /// Only starts the firmware revision read; nothing here shows the result.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Runs on every text change, including partial typing. SetAddressForGUI is called only
        /// when the whole text converts to a byte, 0 to 255. Empty text or "300" is ignored
        /// silently.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Update device address
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {}
        }

        /// <summary>
        /// Sets the index now and queues the same assignment at Render priority. The queued call
        /// runs after the current code returns and the dispatcher has handled higher-priority work,
        /// so a selection change made in between is overwritten with bIdx.
        /// </summary>
        public void SelectTab( byte bIdx )
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        /// <summary>
        /// The cast is unchecked, so -1 (no selection) comes back as 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Stores the current inhibit, stand-by and phase settings in EEPROM after confirmation.
        /// The Debug tab has the same button.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                                "Next device start-up will follow this settings.",
                                "Save Configuration",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Same confirmation and call as the Monitor tab's Save Config button.
        /// </summary>
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Invoke waits until the dispatcher has run all queued work above Background priority,
        /// such as input, layout and rendering; the empty delegate does nothing itself. A caller
        /// working on the UI thread can use this to let the screen update.
        /// </summary>
        public void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
        }

        /// <summary>
        /// Slides chart 1's X window forward and grows its Y axis. Example with a 10-minute span
        /// (600): Maximum 600, count 601 → Maximum 601, Minimum 1. The span is recomputed from the
        /// combo and equals uiChart1AxisXRange. Because Maximum starts at the span after a value is
        /// selected, Minimum stays at or above zero.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal )
        {
            
            // Maximum is a nullable double. When it is null, the lifted comparison is false and
            // the window does not move.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum )
            {
                axisTabMonitorChart1AxisX.Maximum = ( uiCount );
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)((double)60 * Convert.ToUInt16(sAxisXRangeInMinutes[ cbTabMonitorChart1AxisXRange.SelectedIndex ]));
            }

            if ( uiMaxVal > axisTabMonitorChart1AxisY.Maximum )
            {
                // The Y maximum only grows, with 20% headroom: with a maximum of 10 and uiMaxVal
                // 50, it becomes 60. Nothing here lowers it.
                axisTabMonitorChart1AxisY.Maximum = ( uiMaxVal * 1.2 );
            }
        }

        /// <summary>
        /// Same sliding window and Y growth as chart 1, using chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum )
            {
                axisTabMonitorChart2AxisX.Maximum = ( uiCount );
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)((double)60 * Convert.ToUInt16(sAxisXRangeInMinutes[ cbTabMonitorChart2AxisXRange.SelectedIndex ]));
            }
        
            if ( uiMaxVal > axisTabMonitorChart2AxisY.Maximum )
            {
                axisTabMonitorChart2AxisY.Maximum = ( uiMaxVal * 1.2 );
            }
        }

        /// <summary>
        /// Same sliding window and Y growth as chart 1, using chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum )
            {
                axisTabMonitorChart3AxisX.Maximum = ( uiCount );
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - ( ushort ) ( ( double ) 60 * Convert.ToUInt16( sAxisXRangeInMinutes[ cbTabMonitorChart3AxisXRange.SelectedIndex ] ) );
            }
        
            if ( uiMaxVal > axisTabMonitorChart3AxisY.Maximum )
            {
                axisTabMonitorChart3AxisY.Maximum = ( uiMaxVal * 1.2 );
            }
        }

        /// <summary>
        /// Sets the Y maximum of the axis used by chart 1's first series back to null, so the chart
        /// chooses the range itself.
        /// </summary>
        public void Chart1Init()
        {
            (((LineSeries)chartTabMonitorChart1.Series[ 0 ]).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset for chart 2's first series.
        /// </summary>
        public void Chart2Init()
        {
            (((LineSeries)chartTabMonitorChart2.Series[ 0 ]).DependentRangeAxis as LinearAxis).Maximum = null;
        }
        
        /// <summary>
        /// Same reset for chart 3's first series.
        /// </summary>
        public void Chart3Init()
        {
            (((LineSeries)chartTabMonitorChart3.Series[ 0 ]).DependentRangeAxis as LinearAxis).Maximum = null;
        }

        /// <summary>
        /// Position k &gt; 0 picks value k − 1. The device is told to feed chart 1 from it, X
        /// restarts at 0 to span, the Y title becomes that value's label, the Y maximum restarts at
        /// 10, and the series length is sent again. "Off" sends -1 with false and clears the title.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged( object sender , SelectionChangedEventArgs e )
        {
            if ( cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // For the 14 entries, positions 1 to 14 become sources 0 to 13.
                device.SetChartSeriesSource( 1 , ( byte )( cbTabMonitorChart1Selection.SelectedIndex - 1 ) , true );

                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;

                axisTabMonitorChart1AxisY.Title  = saReadBackValues[ (byte)(cbTabMonitorChart1Selection.SelectedIndex-1) ].sLabel;
                // Resetting to 10 lets UpdateChart1Axis grow the axis again from a small value for
                // the new quantity.
                axisTabMonitorChart1AxisY.Maximum = 10;

                device.SetSeriesLength( 1 , uiChart1AxisXRange );
            }
            else
            {
                // Cast to short so the -1 from "Off" stays negative; a byte cast would make it
                // 255. A SelectedIndex of -1 gives -2 here.
                device.SetChartSeriesSource( 1 , ( short ) ( cbTabMonitorChart1Selection.SelectedIndex - 1 ) , false );
                axisTabMonitorChart1AxisY.Title = "";
            }

            // Forces a full, blocking collection of all generations after every chart selection
            // change.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged( object sender , SelectionChangedEventArgs e )
        {
            if ( cbTabMonitorChart2Selection.SelectedIndex > 0 )
            {
                device.SetChartSeriesSource( 2 , ( byte )( cbTabMonitorChart2Selection.SelectedIndex - 1 ) , true );

                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;

                axisTabMonitorChart2AxisY.Title = saReadBackValues[ ( byte ) ( cbTabMonitorChart2Selection.SelectedIndex - 1 ) ].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;

                device.SetSeriesLength( 2, uiChart2AxisXRange );
            }
            else
            {
                device.SetChartSeriesSource( 2 , ( short ) ( cbTabMonitorChart2Selection.SelectedIndex - 1 ) , false );
                axisTabMonitorChart2AxisY.Title = "";
            }

            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged( object sender , SelectionChangedEventArgs e )
        {
            if ( cbTabMonitorChart3Selection.SelectedIndex > 0 )
            {
                device.SetChartSeriesSource( 3 , ( byte )( cbTabMonitorChart3Selection.SelectedIndex - 1 ) , true );

                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;

                axisTabMonitorChart3AxisY.Title = saReadBackValues[ ( byte ) ( cbTabMonitorChart3Selection.SelectedIndex - 1 ) ].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength( 3 , uiChart3AxisXRange );
            }
            else
            {
                device.SetChartSeriesSource( 3 , ( short ) ( cbTabMonitorChart3Selection.SelectedIndex - 1 ) , false );
                axisTabMonitorChart3AxisY.Title = "";
            }

            GC.Collect();
        }

        /// <summary>
        /// Keeps the left edge and moves only the right one. With Minimum 1200, choosing "30" gives
        /// a span of 1800, so Maximum becomes 3000. The new length also goes to the device.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // An index of -1 is filtered out above, so the array lookup here always has a
                // valid index into sAxisXRangeInMinutes.
                uiChart1AxisXRange = ( ushort ) ( ( double ) 60 * Convert.ToUInt16( sAxisXRangeInMinutes[ cbTabMonitorChart1AxisXRange.SelectedIndex ] ) );
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength( 1 , uiChart1AxisXRange );
            }
                
        }

        /// <summary>
        /// Same left-edge-preserving update for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1 )
            {
                uiChart2AxisXRange = ( ushort ) ( ( double ) 60 * Convert.ToUInt16( sAxisXRangeInMinutes[ cbTabMonitorChart2AxisXRange.SelectedIndex ] ) );
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

                device.SetSeriesLength( 2 , uiChart2AxisXRange );
            }
        }

        /// <summary>
        /// Same left-edge-preserving update for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = ( ushort ) ( ( double ) 60 * Convert.ToUInt16( sAxisXRangeInMinutes[ cbTabMonitorChart3AxisXRange.SelectedIndex ] ) );
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                device.SetSeriesLength( 3 , uiChart3AxisXRange );
            }
        }

        /// <summary>
        /// Chooses and creates the log file. The path is kept in tbTabInfoLogFile only when
        /// creation succeeds and the file then exists. Enable Log later checks that the file exists
        /// before it uses the path.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension
            dlg.Title = "Open file";
            // The filter offers .csv, .xlsx and all files, but btnTabInfoEnableLog_Click always
            // passes "CSV" as the format.
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
                      
            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");
            

            if (result == true)
            {
                //Create new log file
                try
                {
                    // File.Create makes the file or cuts an existing one to zero length, and Close
                    // frees the handle at once. Choosing an existing file therefore empties it.
                    File.Create( dlg.FileName ).Close();
                }
                catch
                {
                    MessageBox.Show( "Cannot create log file !" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                    return;
                }

                //Check if file really exists and its name
                if ( !File.Exists( dlg.FileName ) )
                {
                    MessageBox.Show( "Cannot create log file !" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                    return;
                }

                // Set only after the file is known to exist.
                tbTabInfoLogFile.Text = dlg.FileName;
            }

        }

        /// <summary>
        /// Toggles logging, using the button caption as the state. Enabling needs an existing file.
        /// While logging, the path box and browse button are disabled so the path cannot change.
        /// Disabling passes the same path with false and re-enables them.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (btnTabInfoEnableLog.Content.ToString() == "Enable Log")
            {
                
                // Checked on every enable, so a file deleted after Browse shows the warning
                // instead of starting the log.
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
        /// Opens an edit popup for the EEPROM row under a double click. It returns early unless the
        /// click lands on an actual list item, then sends the edited decimal value to
        /// UpdateEepromData for that row.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender == null) || !(sender is ItemsControl)) return;

            if ((e.OriginalSource == null) || !(e.OriginalSource is DependencyObject)) return;

            // ContainerFromElement walks up from the clicked element to the list item that holds
            // it. Clicks on a header, a scroll bar or empty space give null and end here.
            DependencyObject pObj = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

            if ((pObj == null) || (pObj == DependencyProperty.UnsetValue)) return;

            ItemsControl pItemsControl = sender as ItemsControl;

            // Confirms that the container belongs to a real data item before the selected index is
            // used.
            if (pItemsControl.ItemContainerGenerator.ItemFromContainer(pObj) != null)
            {
                if (lvTabEepromEepromData.SelectedIndex > -1 )
                {
                    // The selection is cleared right after its index is copied; the popup and the
                    // update both use the copy.
                    short sIdx = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // The popup gets the row's address and its value as decimal, hex and ASCII
                    // text from EepromContent[sIdx].
                    winEepromDataChange popup = new winEepromDataChange(device.EepromData.EepromContent[sIdx].sAddress, device.EepromData.EepromContent[sIdx].sValDec, device.EepromData.EepromContent[sIdx].sValHex, device.EepromData.EepromContent[sIdx].sValAscii );
                    double left = Mouse.GetPosition(Application.Current.MainWindow).X;      // to get popup window on place where mouse is
                    double top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    popup.Left = left;
                    popup.Top = top;
                    // The new value must parse as 0–255; other text shows a warning. The row index
                    // is passed as a byte, so only rows 0–255 map one to one.
                    if (popup.ShowDialog() == true)
                    {
                        try
                        {
                            device.UpdateEepromData( Convert.ToByte( popup.tbDec.Text ), ( byte )sIdx );
                        }
                        catch
                        {
                            MessageBox.Show( "Incorrect eeprom value! " , "Error" , MessageBoxButton.OK , MessageBoxImage.Error );
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Writes the device's EEPROM table to a CSV file. The file is first created or truncated,
        /// then checked, then filled by ExportEepromTable, whose bool result picks the message.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if ( result == true )
            {
                //Create new eeprom file
                try
                {
                    // As with the log file, choosing an existing file truncates it before the
                    // export runs.
                    File.Create( dlg.FileName ).Close();
                }
                catch
                {
                    MessageBox.Show( "Cannot create eeprom file !" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                    return;
                }

                //Check if file really exists and its name
                if ( !File.Exists( dlg.FileName ) )
                {
                    MessageBox.Show( "Cannot create eeprom file !" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                    return;
                }

                // A false result shows a list of possible causes; this handler does not check any
                // of them itself.
                if ( device.ExportEepromTable( dlg.FileName ) )
                    MessageBox.Show( "Eeprom table has been exported succesfully." , "Info" , MessageBoxButton.OK , MessageBoxImage.Information );
                else
                    MessageBox.Show( "Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );

            }

        }

        /// <summary>
        /// Loads an EEPROM table from a CSV file into the device's data after a second
        /// confirmation, because the import replaces the table shown.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if ( result == true )
            {
                //Check if file really exists and its name
                if ( !File.Exists( dlg.FileName ) )
                {
                    // The open dialog already sets CheckFileExists by default; this check covers a
                    // file removed between the dialog closing and this line.
                    MessageBox.Show( "Cannot read eeprom file !" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                    return;
                }

                if ( MessageBox.Show( "Do you want to reload eeprom table ?" , "Question" , MessageBoxButton.YesNo , MessageBoxImage.Question ) == MessageBoxResult.Yes )
                {
                    // ImportEepromTable's bool result picks the success or format warning message.
                    if ( device.ImportEepromTable( dlg.FileName ) )
                        MessageBox.Show( "Eeprom table has been imported succesfully." , "Info" , MessageBoxButton.OK , MessageBoxImage.Information );
                    else
                        MessageBox.Show( "Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file" , "Error" , MessageBoxButton.OK , MessageBoxImage.Warning );
                }
            }
        }

        //Status bit indicator bound to a bit of a status word
        private struct StatusBit
        {
            /// <summary>
            /// Kept for reference only; the binding made in the constructor does the work.
            /// </summary>
            public Rectangle recBit;
            public Label     lBit;
            /// <summary>
            /// The Binding object that was applied to the rectangle's Fill.
            /// </summary>
            public Binding   bind;

            /// <summary>
            /// Sets the label text and binds the rectangle's Fill to one bit of a bound status
            /// property. _bLogicInverted picks the converter, and _bBitIdx is passed to it.
            /// </summary>
            public StatusBit( Rectangle _recBit , Label _lBit , string _sLabel , bool _bLogicInverted , string _sBindingSource , byte _bBitIdx )
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();
                // Non-inverted entries use StatusToColor and inverted ones use
                // StatusToColorInverted. Those converters decide which colour each bit state gets.
                if ( !_bLogicInverted )
                    bind.Converter = new StatusToColor();
                else
                    bind.Converter = new StatusToColorInverted();
                bind.Path = new PropertyPath( _sBindingSource );
                // The converter gets the bit index as a string, such as "62", together with the
                // bound value.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The path is resolved against the inherited DataContext, device.DevReadBackData
                // for controls inside tcDeviceControlTabs. A misspelt property name only produces
                // a binding error trace, not an exception. The rectangle keeps the binding even
                // after the struct is thrown away.
                _recBit.SetBinding( Shape.FillProperty , bind );
            }
        }

        //Read back value shown in a text box
        private struct ReadBackValue
        {
            /// <summary>
            /// The text box showing the bound value; kept for reference after binding.
            /// </summary>
            public TextBox tbVal;
            public Label   lVal;
            /// <summary>
            /// Device-side name from saMonitorReadBackValues, listed in the chart selection combos.
            /// </summary>
            public string  sValueName;
            public Binding bind;
            /// <summary>
            /// Display label, also used as a chart's Y-axis title.
            /// </summary>
            public string  sLabel;

            /// <summary>
            /// Sets the label text, keeps both names, and binds the text box one way to the named
            /// property of the inherited DataContext.
            /// </summary>
            public ReadBackValue( TextBox _tbVal , Label _lVal , string _sLabel , string _sBindingSource , string _sValueName )
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new Binding();
                bind.Path = new PropertyPath( _sBindingSource );
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // One-way binding: the box shows the value, and anything typed into it is never
                // written back to the data.
                _tbVal.SetBinding( TextBox.TextProperty , bind );
            }
        }

        //Calibration constant with its default value
        public struct CalibrationVal
        {
            /// <summary>
            /// Box holding the value that WriteAll and the per-constant buttons parse and send.
            /// </summary>
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label   lValue;
            /// <summary>
            /// Built-in default sent by Write Default, whatever the default text box shows.
            /// </summary>
            public ushort  uiDefaultValue;

            /// <summary>
            /// Sets the label and shows the default in its text box. Only the calibration arrays in
            /// the Loaded handler build these.
            /// </summary>
            public CalibrationVal( TextBox _tbDefaultValue , ushort _uiDefaultValue , TextBox _tbValue , Label _lValue , string _sLabel )
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once and is not bound, so editing it does not change
                // what Write Default sends.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
    }
}
