/*
 * A WPF user control that shows one Device_TCP3500_1048S545G across Info, Monitor, Debug, EEPROM,
 * Calibration and Upload tabs, and passes its buttons, combo boxes and check boxes on to methods
 * of that device object. Data comes back mostly through WPF binding: Initialize sets
 * device.DevReadBackData as the tab control's DataContext, and the Loaded handler builds StatusBit
 * and ReadBackValue entries that bind rectangles and text boxes to named properties of that
 * object. The chart lines take their points from device.saChartSeries. The public Update/Init
 * chart methods, UpdateStatusLog and UpdateProgressBar let other code push values back into the
 * view. Button captions such as "Read"/"Stop" and "Enable Log"/"Disable Log" double as the on/off
 * state of their features. The device field has to be set, through the four-argument constructor,
 * before Loaded runs.
 */
using Microsoft.Win32;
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

namespace JalraRen.TCP3500_1048S545G
{ 
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_1048S545G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1048S545G : System.Windows.Controls.UserControl
        {
        
                 
        /// <summary>
        /// The device object that every handler forwards to; the parameterless constructor leaves
        /// it null, and Initialize and the Loaded handler dereference it without a check.
        /// </summary>
        public Device_TCP3500_1048S545G device;
        /// <summary>
        /// Calibration sub-control placed in the calibration tab's grid; the Loaded handler creates
        /// it only while this is still null, so a repeated Loaded does not add a second copy.
        /// </summary>
        public ucCalibration_TCP3500_1048S545G calib;

        
        /// <summary>
        /// Visible X-axis width of each chart, in seconds, set by the range handlers as 60 times
        /// the chosen minute string (for example "10" gives 600). Each stays 0 until its range
        /// combo gets a selection, and it is passed to device.SetSeriesLength as the series length.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;
        /// <summary>
        /// The range combos list these entries in this order, and their SelectedIndex indexes back
        /// into this array. Each entry must parse as UInt16, and 60 times it must fit a ushort,
        /// which allows at most 1092 minutes.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

       

        /// <summary>
        /// Status-bit tables for the Debug tab and for the Monitor status, error and warning
        /// groups. The Loaded handler rebuilds all four, and each entry keeps the binding it
        /// created.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;

        /// <summary>
        /// Monitor read-back rows. Their order is also the order of the chart selection items,
        /// shifted by one for "Off", and the source index given to device.SetChartSeriesSource.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public so other code, such as the calibration sub-control that receives this control,
        /// can reach the sixteen calibration rows. The array index of a row is the constant index
        /// used in WriteCalibrationConst.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// Pairs a rectangle and a label with one bit of a bound property: the rectangle's Fill is
        /// computed by a converter from the bit chosen by index.
        /// </summary>
        private struct StatusBit
        {
            /// <summary>
            /// Graphical represenzation of status bit
            /// </summary>
            public System.Windows.Shapes.Rectangle recBit;
            
            /// <summary>
            /// Represent label of status bit 
            /// </summary>
			public System.Windows.Controls.Label lBit;

            /// <summary>
            /// Bind payload to sValue of status bit
            /// </summary>
            public System.Windows.Data.Binding bind;
            
            /// <summary>
            /// Puts the label text on the Label, then binds the rectangle's Fill to
            /// _sBindingSource. The path has no explicit Source, so it resolves against the
            /// rectangle's inherited DataContext, which Initialize sets to device.DevReadBackData
            /// on the tab control.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                //Bind 
                bind = new System.Windows.Data.Binding();
                // _bLogicInverted selects StatusToColorInverted in place of StatusToColor, so the
                // same bit value gives the opposite colour on inverted rows.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                // Several rows can share one path, such as "uiaDebugStatusWords" for every Debug
                // entry; the bit index is what tells them apart.
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                // The bit index reaches the converter as a decimal string, so bit 25 arrives as
                // "25" and the converter has to parse it back.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                // The binding sits on the Fill dependency property, so setting Fill in code later
                // replaces it with a local value.
                _recBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, bind);
                
            }        
        }

        /// <summary>
        /// One monitor value: a text box bound to a read-back property, its caption label, the
        /// device-side name used in the chart selection combos, and the caption text used as a
        /// chart Y-axis title.
        /// </summary>
        private struct ReadBackValue
        {
            /// <summary>
            /// TextBox containing value
            /// </summary>
            public System.Windows.Controls.TextBox tbVal;

            /// <summary>
            /// Label containing value
            /// </summary>
            public System.Windows.Controls.Label lVal;

            /// <summary>
            /// Unique value name
            /// </summary>
            public string sValueName;

            /// <summary>
            /// Bind payload to sValue of ReadBack class
            /// </summary>
            public System.Windows.Data.Binding bind;

            /// <summary>
            /// Label representing name of read vaulue
            /// </summary>
            public string sLabel;

            /// <summary>
            /// Copies the caption into both the Label and sLabel. sLabel later becomes a chart's
            /// Y-axis title, and _sValueName, taken from device.saMonitorReadBackValues, becomes
            /// the chart selection item text.
            /// </summary>
            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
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
                // With OneWay mode, text the user types into the box is not pushed back into the
                // read-back object; the box only mirrors the source.
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);               
            }
        }

        /// <summary>
        /// One calibration constant: tbValue is the box the write handlers parse, tbDefaultValue
        /// only displays uiDefaultValue, and uiDefaultValue is what Write Default sends.
        /// </summary>
        public struct CalibrationVal
        {
            /// <summary>
            /// TextBox containing value
            /// </summary>
            public System.Windows.Controls.TextBox tbValue;

      

            /// <summary>
            /// TextBox containing default value
            /// </summary>
            public System.Windows.Controls.TextBox tbDefaultValue;

            /// <summary>
            /// Label for label in calibration tab
            /// </summary>
            public System.Windows.Controls.Label lValue;

            /// <summary>
            /// Default calibration value
            /// </summary>
            public ushort uiDefaultValue;

            /// <summary>
            /// The constructor fills the default box once from _uiDefaultValue. Later edits to that
            /// box do not change uiDefaultValue, so Write Default still sends the value given here.
            /// </summary>
            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue, System.Windows.Controls.Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
            
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }        

        /// <summary>
        /// User control communication interface
        /// </summary>
        public ucDevice_TCP3500_1048S545G()
        {
            // Leaves device null, so this instance can only be loaded after device has been
            // assigned some other way.
            InitializeComponent();
        }
         
        /// <summary>
        /// Only devTCP is stored. The address box is filled from the device's own bDevAddr, not
        /// from the bDevAddress argument.
        /// </summary>
        public ucDevice_TCP3500_1048S545G(Device_TCP3500_1048S545G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            //Copy device specific data pointers to new object
            this.device = devTCP;

            // Shows the device's current bus address in the Info tab; the Set and Reset handlers
            // change it later.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            //Default tab after initialization
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license the EEPROM write, import and export buttons and both
            // write-target radio buttons are hidden. Visibility.Hidden keeps their layout space,
            // so the tab layout does not shift.
            if (!License.isMasterLicense)// check license
            {
                // Hide EEprom comamnds
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Initialize user control
        /// </summary>
        public void Initialize()
        {
            //ReadBack tab initialization
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
          
            //Hide tabs if should be
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            // Collapsed removes these tab headers from the layout, so the user cannot click
            // between pages; the page shown is the one chosen by SelectedIndex, which SelectTab
            // sets.
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;
   

     

            // With a null Background the tab control paints no fill, so the background of the
            // parent shows through.
            tcDeviceControlTabs.Background = null;

            //Eeprom tab initialization
            lvTabEepromEepromData.DataContext = device.EepromData;
         
            //Upload tab initialization
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

          

          
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;



            // A WPF TabControl only puts the selected tab's content into the visual tree. Stepping
            // SelectedIndex through 0 to 5 has each page's content built once before the control
            // returns to the first page.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;

            // Returns to the first page after the pass over all pages.
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles Loaded: runs Initialize, then fills the info image, interval lists and all
        /// binding tables. The Debug table holds 50 rows, for bits 0 to 47, 59 and 60 of
        /// uiaDebugStatusWords; bits 0 to 24, 59 and 60 use inverted colouring and bits 25 to 47 do
        /// not. WPF can raise Loaded more than once, so the tables are rebuilt each time, while the
        /// combo fills and the calibration sub-control are guarded.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
          
            // Device_Template.ReturnImage turns the embedded resource into a BitmapImage for the
            // Info tab picture.
            BitmapImage myBitmapImage = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048s101g);

            imgTabInfoDeviceImage.Source = myBitmapImage;

            // Both interval combos share the same device list and start on its first entry.
            // Choosing an item raises the interval handlers, which copy the selection between the
            // two combos.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;

            // The Debug combo is filled after the Monitor one, so the Monitor handler's attempt to
            // copy its selection to the Debug combo can only match once this list exists.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            //DEBUG tab

            saDebugStatusBits = new StatusBit[]
            {

                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary",true, "uiaDebugStatusWords",0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary",true, "uiaDebugStatusWords",1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV",true, "uiaDebugStatusWords",2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV",true, "uiaDebugStatusWords",3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV",true, "uiaDebugStatusWords",4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV",true, "uiaDebugStatusWords",5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV",true, "uiaDebugStatusWords",6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV",true, "uiaDebugStatusWords",7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV",true, "uiaDebugStatusWords",8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV",true, "uiaDebugStatusWords",9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error",true, "uiaDebugStatusWords",10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning",true, "uiaDebugStatusWords",11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary",true, "uiaDebugStatusWords",12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error",true, "uiaDebugStatusWords",13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning",true, "uiaDebugStatusWords",14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit",true, "uiaDebugStatusWords",15),
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary",true, "uiaDebugStatusWords",16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary",true, "uiaDebugStatusWords",17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output",true, "uiaDebugStatusWords",18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV",true, "uiaDebugStatusWords",19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV",true, "uiaDebugStatusWords",20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error",true, "uiaDebugStatusWords",21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning",true, "uiaDebugStatusWords",22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By",true, "uiaDebugStatusWords",23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin",true, "uiaDebugStatusWords",24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",false, "uiaDebugStatusWords",25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",false, "uiaDebugStatusWords",26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",false, "uiaDebugStatusWords",27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",false, "uiaDebugStatusWords",28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",false, "uiaDebugStatusWords",29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",false, "uiaDebugStatusWords",30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",false, "uiaDebugStatusWords",31),
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH",false, "uiaDebugStatusWords",32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA",false, "uiaDebugStatusWords",33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",false, "uiaDebugStatusWords",34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA",false, "uiaDebugStatusWords",35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ",false, "uiaDebugStatusWords",36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP",false, "uiaDebugStatusWords",37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",false, "uiaDebugStatusWords",38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",false, "uiaDebugStatusWords",39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",false, "uiaDebugStatusWords",40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",false, "uiaDebugStatusWords",41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",false, "uiaDebugStatusWords",42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA",false, "uiaDebugStatusWords",43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA",false, "uiaDebugStatusWords",44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",false, "uiaDebugStatusWords",45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",false, "uiaDebugStatusWords",46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN",false, "uiaDebugStatusWords",47),
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",true, "uiaDebugStatusWords",59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error",true, "uiaDebugStatusWords",60),
            };

            //MONITOR tab

            saStatusBits = new StatusBit[]
            {
               
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ",true, "uiStatusWord",0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ",true, "uiStatusWord",1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable",true, "uiStatusWord",2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW",true, "uiStatusWord",3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present",false, "uiStatusWord",4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW",true, "uiStatusWord",5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy",true, "uiStatusWord",6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase",true, "uiStatusWord",7)
 
            };
            // Rows for bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of uiErrorIndicator2, all
            // with inverted colouring. The Monitor status table just above covers bits 0 to 7 of
            // uiStatusWord, and only bit 4, "Present", is not inverted there.
            saErrorBits = new StatusBit[]
           {

                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ",true, "uiErrorIndicator1",2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ",true, "uiErrorIndicator1",3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV",true, "uiErrorIndicator1",4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV",true, "uiErrorIndicator1",5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current",true, "uiErrorIndicator1",6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp",true, "uiErrorIndicator1",7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power",true, "uiErrorIndicator1",8),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current",true, "uiErrorIndicator1",9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error",true, "uiErrorIndicator1",10),
                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail",true, "uiErrorIndicator2",0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail",true, "uiErrorIndicator2",1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail",true, "uiErrorIndicator2",2),
           
           };
            // Only bits 7, 8 and 11 of uiWarningIndicator get a row, all with inverted colouring.
            saWarningBits = new StatusBit[]
          {
                
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ",true, "uiWarningIndicator",7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ",true, "uiWarningIndicator",8),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ",true, "uiWarningIndicator",11)
              
          };

            //CALIBRATION TAB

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

            //Bind read back values to gui items
            //MONITOR TAB



            saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3",device.saMonitorReadBackValues[2].sValName),

                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3",device.saMonitorReadBackValues[5].sValName),

                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec",device.saMonitorReadBackValues[12].sValName)

        };

    

            // Each range combo is filled only while empty, so a repeated Loaded does not duplicate
            // items. Selecting index 1 ("10 min") raises the range handler, which sets the chart's
            // width to 600 seconds.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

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


            // Each chart selection list is "Off" followed by the 13 read-back names in
            // saReadBackValues order, so item k maps to read-back row k-1. For example, item 8 is
            // row 7, "Vout [V]", and source index 7 is sent to the device.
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



            // Device information text is read once per Loaded and is not refreshed by any handler
            // here.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration sub-control receives this control and sits in cell row 1, column 1
            // of the calibration grid. The null check keeps a repeated Loaded from adding it
            // twice.
            if (calib == null)
            {
            calib = new ucCalibration_TCP3500_1048S545G(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }



        }


        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

      

        /// <summary>
        /// Setting Fill directly gives the bit-0 rectangle a local value, which replaces the
        /// StatusBit binding on it.
        /// </summary>
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Address reset is sent only after the user confirms; the address box is left unchanged.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Reads the new address box, sends it, copies it into the current address box and makes it
        /// the only entry of the upload list.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Convert.ToUInt16 throws on empty, non-numeric or out-of-range text (above
                // 65535), and the catch turns any of these into the "Insert new address" message.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                //add address to list
                device.ClearDeviceToUploadList();
                // ToByte accepts only 0 to 255. A value such as 300 passes SetAddress and the list
                // clear, then throws here, so the warning appears after the address was already
                // sent and the list emptied.
                device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Passes every parseable change of the address box to the device as the address the GUI
        /// works with. Text that is not a byte, such as an empty box while typing or "256", is
        /// ignored by the empty catch.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }

        }

        /// <summary>
        /// Lets the user pick a log file path. The file is created right away so that Enable Log,
        /// which checks that the file exists, can accept it.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Open file";

            // Available file extensions
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            // Show open file dialog box
            var result = dlg.ShowDialog();
            // The status text is appended to the Upload tab's log whether or not the dialog was
            // confirmed.
            this.tbTabUploadStatusLog.AppendText("Opening file...");

            // Process open file dialog box results
            if (result == true)
            {
                // Show file in textbox
                try
                {
                    // File.Create truncates an existing file of that name to zero length; Close
                    // releases the handle at once so the device's logger can open the file later.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A second existence check after creation; either failure leaves the log path box
                // unchanged.
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                tbTabInfoLogFile.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// The button caption is the logging state: "Enable Log" means logging is off. Turning
        /// logging on requires the path in the box to exist, and it locks the path box and Browse
        /// until logging is turned off.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Only an existing file is accepted, which the Browse handler makes sure of by
                // creating it.
                if (File.Exists(tbTabInfoLogFile.Text))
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
                // Logging is turned off with the same path and "CSV" format, and the path controls
                // are unlocked again.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks before telling the device to store its inhibit, standby and phase settings, which
        /// the prompt says apply at the next start-up.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Monitor Read turns broadcast off and enables serial communication before starting or
        /// stopping the read loop. The Upload handlers turn broadcast back on before they use the
        /// loader.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048S545G.EnableSerialCom(true);
            ReadBackEnable();
          
        }

        /// <summary>
        /// Numeric interval items are sent to the device, copied to the Debug combo, and the three
        /// chart lengths are sent again. Non-numeric items make Convert throw and go to the catch,
        /// which compares them with the device's first and last interval strings.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SetSeriesLength is called with the current widths right after the interval
                // changes.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Copying the selection raises the Debug combo's handler, which copies it back;
                // because the item is then the same, SelectionChanged does not fire again and the
                // two handlers do not loop.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // A numeric preset always disables the custom interval box.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // The first interval string stops periodic reading (interval 0) with the custom
                // box disabled. The last string also sets 0 but enables the custom box, whose
                // seconds value ReadBackEnable uses at the next Read. Any other non-numeric item
                // changes nothing here.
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
            // Runs on both paths, so the Debug combo follows the Monitor combo even when the item
            // was not numeric.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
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

        /// <summary>
        /// The prompt says all connected devices are cleared; the same call is made from the Debug
        /// tab.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        /// <summary>
        /// When the second-port box is checked, the port list is loaded from COMport.GetPortNames,
        /// the first port is preselected, the device is told a second port is used, and Connect is
        /// enabled.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    // This clears the combo's DataContext only; the list itself is replaced by the
                    // ItemsSource assignment that follows.
                    cbTabMonitor2ndCOM.DataContext = null;
                }
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)//Make default selection of first port
                {
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                }
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unchecking disables the second-port controls, tells the device, and disconnects the port
        /// if it is open, resetting the button caption to "Connect".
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
        /// Toggles the second port. Connect takes the port name from the combo's text and the baud
        /// rate from the primary port, and the caption only becomes "Disconnect" when connect()
        /// returns true.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {


            if (!COMport2.Connected)
            {
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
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
    
        /// <summary>
        /// Any item after "Off" selects read-back row SelectedIndex-1 as chart 1's source and
        /// resets the axes: X from 0 to the current width, Y title from the row's sLabel, and Y
        /// maximum back to 10, which UpdateChart1Axis then raises as data arrives.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // For example, item 3 ("FreqL31" row 2 is item 3) sends source index 2 with
                // enabled true.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // "Off" (index 0) sends -1 as the source with enabled false and clears the Y
                // title; the X axis keeps its last range.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // Forces a full garbage collection on every selection change, after the old series
            // source is released.
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1, for chart 2 with its own axes and uiChart2AxisXRange.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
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
        /// Same steps as chart 1, for chart 3 with its own axes and uiChart3AxisXRange.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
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
        /// Converts the chosen minutes to seconds, widens or narrows the X axis from its current
        /// minimum, and sends the new length for series 1. Index -1 (no selection) is skipped so
        /// the array is not indexed with it.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // For example, index 2 ("30") gives 60 × 30 = 1800; index 3 ("60") gives 3600.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The window keeps its left edge: a minimum of 120 with width 600 gives a maximum
                // of 720.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion as chart 1, for chart 2.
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
        /// Same conversion as chart 1, for chart 3.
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

        private void tbTabMonitorCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens a hex file and parses it into a fresh bootloader object, reporting each step in
        /// the upload log. Each successful browse replaces the previously created loader.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;

            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            var result = dlg.ShowDialog();
            // Written before the dialog result is checked, so it also appears when the user
            // cancels.
            this.tbTabUploadStatusLog.AppendText("Opening file...");
            // Broadcast mode selects which loader field is created below; BreakUpload and the
            // Upload handler read the same flag.
            device.bBroadCastEnabled = true;
            // Process open file dialog box results
            if (result == true)
            {               // Open document

                // Not taken while the line above turns broadcast on, as Upload and RunUpload do.
                if (!device.bBroadCastEnabled)
                {
                    // Creates the single-device loader, which the Upload handler uses only when
                    // broadcast is off.
                    device.Bootloader = new Bootloader_TCP3500_1048S545G();
                    this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out string sInfoMessage))
                    {
                        // Show file in textbox
                        tbTabUploadBrowse.Text = dlg.FileName;
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        this.tbTabUploadStatusLog.AppendText(sInfoMessage);
                    
                    }
                    else
                    {
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // The broadcast loader is the one Upload uses.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048S545G_Broadcast();
                    this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile reports through its out string. On success the path box and log
                    // are updated; on failure nothing except the log and a message box changes,
                    // and the newly created loader stays assigned.
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out string sInfoMessage))
                    {
                        // Show file in textbox
                        tbTabUploadBrowse.Text = dlg.FileName;
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        this.tbTabUploadStatusLog.AppendText(sInfoMessage);

                    }
                    else
                    {
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                
            }
        }

        /// <summary>
        /// Needs at least one address in the upload list. After confirmation it stops communication
        /// on every device in DeviceManager.DevList, waits, hands the log, progress bar and break
        /// button to the loader, and starts RunUpload. Browse must have created BootloaderBroadcast
        /// first, since that is the loader wired here.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    //FIRST stop all device communication
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        // ResetTxBuffer is called once per device inside the loop, so the shared
                        // transmit buffer is also emptied after the last device stops.
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP3500_1048S545G.ResetTxBuffer();
                    }

                    // Sleep blocks the UI thread for 100 ms so that bus transfers already in
                    // progress can finish before the upload starts.
                    Thread.Sleep(100); //wait for last bus accesses

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again here in case Monitor Read,
                    // the Broadcast box or a Break turned it off since.
                    device.bBroadCastEnabled = true;
                    // The flag was set true on the line above, so this branch is skipped and only
                    // the broadcast loader receives the controls.
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        // The loader writes its progress into these controls, so they have to be
                        // assigned before RunUpload.
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    }
                    device.RunUpload();

                    
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears only the text of the upload log, not the progress bar or the upload list.
        /// </summary>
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
        /// These two handlers are the Upload tab's only direct switch for broadcast; Monitor Read,
        /// Browse, Upload and Break also set the flag.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Adds one bus address to the upload list. Numbers 0 to 127 are added; larger numbers up
        /// to 65535 are ignored without a message; empty or non-numeric text shows "Incorrect
        /// Address".
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The ToUInt16 check comes before ToByte, so 200 is dropped by the range test
                // instead of being accepted as a byte.
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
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
            device.ClearDeviceToUploadList();
        }

        /// <summary>
        /// SearchBus fills device.DevReadBackData.DevicesConnectedList, which Initialize bound to
        /// the address list box.
        /// </summary>
        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Builds a 16-entry bit array from the check boxes. Only bits 0 to 4 and 15 come from the
        /// UI, and bits 5 to 14 are always sent as false.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            bool[] baVal = new bool[16];
            baVal[0] = cbTabUploadControlWord0.IsChecked.Value;
            baVal[1] = cbTabUploadControlWord1.IsChecked.Value;
            baVal[2] = cbTabUploadControlWord2.IsChecked.Value;
            baVal[3] = cbTabUploadControlWord3.IsChecked.Value;
            baVal[4] = cbTabUploadControlWord4.IsChecked.Value;
            baVal[15] = cbTabUploadControlWord15.IsChecked.Value;
        
            // The all-devices flag passed to the device comes from the "to all" box; only that
            // path asks for confirmation.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreteControlWordForAllDevices(baVal, true);
                }
            }
            else
            {
                // The single-device path shows its message first and then sends with false.
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreteControlWordForAllDevices(baVal, false);
            }
        }

        /// <summary>
        /// Sends the Upload tab's voltage setpoint, optionally stored in EEPROM, then copies the
        /// text to the Debug and Monitor setpoint boxes so all three tabs agree.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                
                    // Text that is not a UInt16, such as "12.5" or "-1", throws before anything is
                    // sent or copied, and the catch shows the setpoint error.
                    device.SetOutputVoltage(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);

                    //copy values to text boexes on monitor and debug tabs
                    tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                    tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                    // The 1 asks UpdateStatusLog to end the line.
                    UpdateStatusLog("Vout Has Been Set to All Devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// The wait cursor is set for the whole synchronous read and put back to the arrow
        /// afterwards.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The customer-only radio button chooses the write target, and WriteEeprom's boolean
        /// result chooses the success or "Invalid eeprom data" message.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens an edit dialog for the double-clicked EEPROM row and sends the edited value.
        /// Double clicks on headers or empty space inside the list are ignored.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            ItemsControl icSender = sender as ItemsControl;
            DependencyObject doSource = e.OriginalSource as DependencyObject;

            if (icSender == null || doSource == null)
                return;

            // ContainerFromElement walks up from the clicked element to the list item that
            // contains it, and gives null when the click was outside any item.
            DependencyObject doItemSource = ItemsControl.ContainerFromElement(sender as ItemsControl,
                e.OriginalSource as DependencyObject);


            // UnsetValue is also treated as no container, so the method stops without changing the
            // selection.
            if (doItemSource == null || doItemSource == DependencyProperty.UnsetValue)
            {
                return;
            }

            // ItemFromContainer gives the data item behind the container, so only clicks on real
            // rows go on.
            if (icSender.ItemContainerGenerator.ItemFromContainer(doItemSource) != null)
            {

                // SelectedIndex is -1 when no row is selected, which the check filters out before
                // the index is used on EepromContent.
                if ((short)lvTabEepromEepromData.SelectedIndex > -1)
                {
                    // The row index is kept before the selection is cleared, because the later
                    // update and the dialog data both need it.
                    short sSelectedIndex = (short)(lvTabEepromEepromData.SelectedIndex);

                    // Selection is cleared before the dialog opens; the stored index, not the
                    // list, decides which row is updated.
                    lvTabEepromEepromData.SelectedIndex = -1;
                    // The dialog starts with the row's address and its decimal, hexadecimal and
                    // ASCII value strings.
                    winEepromDataChange eedCh = new winEepromDataChange(device.EepromData.EepromContent[sSelectedIndex].sAddress,
                                                                                device.EepromData.EepromContent[sSelectedIndex].sValDec,
                                                                                device.EepromData.EepromContent[sSelectedIndex].sValHex,
                                                                                device.EepromData.EepromContent[sSelectedIndex].sValAscii);
                    // The dialog's Left and Top are taken from the mouse position measured
                    // relative to the main window.
                    eedCh.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    eedCh.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    // ShowDialog returns a nullable bool. The cast treats true as confirm, and
                    // only a confirmed dialog sends the value.
                    if ((bool)eedCh.ShowDialog())
                    {
                        // The edited decimal value is sent as one byte (0 to 255), and the row
                        // index serves as the EEPROM address byte; other text shows a warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(eedCh.tbDec.Text), (byte)sSelectedIndex);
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
        /// Lets the user pick a CSV path, creates or empties the file, then asks the device to
        /// export the table there; the device's boolean result chooses the message.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Save file";

            // Available file extensions
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Show save file dialog box
            if ((bool)dlg.ShowDialog())
            {



                try
                {
                    // File.Create truncates an existing file, and Close releases it so
                    // ExportEepromTable can open the path.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The error text lists possible causes, such as the file being in use or a bad CSV
                // layout.
                if (device.ExportEepromTable(dlg.FileName))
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

        /// <summary>
        /// Reads a chosen CSV into the device's EEPROM table after the user confirms;
        /// ImportEepromTable's result chooses the message. The path must still exist when the
        /// dialog closes.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";

            // Available file extensions
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Show open file dialog box
            if ((bool)dlg.ShowDialog())
            {
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Open document
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(dlg.FileName))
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

        /// <summary>
        /// Reading calibration data is left to the device; this handler does not write the result
        /// into the calibration boxes itself.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Writes all sixteen boxes in order, the array index being the constant index. A parse
        /// failure in the first loop shows the message before any write.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every box is checked first, so a bad box stops the write before anything is sent.
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {                
                        // The text is parsed a second time here; the first loop only proved it
                        // parses.
                        device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stores the constants already in the device into EEPROM; it does not read the boxes.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each row's uiDefaultValue (for example 32768 for row 0, 600 for row 3, 50000 for
        /// row 13) with its index. The default boxes and value boxes are not read or changed.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // uiDefaultValue is already a ushort, so this Convert returns it unchanged.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each single-write button N parses box N and writes constant N; text outside 0 to 65535
        /// or non-numeric shows the calibration error and writes nothing. Buttons 1 to 15 below
        /// follow the same pattern.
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
        /// Constant 1, from box 1.
        /// </summary>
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
        /// Constant 3 uses default 600 in the calibration table built on Loaded.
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
        /// Constant 12 uses default 2500 in the calibration table built on Loaded.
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
        /// Constant 13 uses default 50000 in the calibration table built on Loaded.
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

        /// <summary>
        /// Constant 15 is the last entry of the sixteen-row calibration table.
        /// </summary>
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

        /// <summary>
        /// Runs without confirmation, unlike the clear-errors and EEPROM import actions.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Same flow as the Upload tab's setpoint button, with the Monitor tab's EEPROM check box,
        /// and it copies the text to the Upload and Debug boxes. It does not write to the upload
        /// log.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {               
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);

                //copy values to text boexes on upload and debug tabs
                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same confirmation and device call as the Monitor tab's save button.
        /// </summary>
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
        /// A numeric item is written straight into device.ulReadInterval, unlike the Monitor
        /// handler, which calls SetMonitorReadInterval and resends the chart lengths. Either way
        /// the other combo is then set to the same item.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only bReadEndless is touched on the failure path; a numeric item leaves it as it
                // was.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // A non-numeric item sets the interval to 0 and turns off endless reading.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Unlike the single-device StandBy helper, this asks the device to put every connected
        /// unit into standby.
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
        /// Unlike Monitor Read, the Debug Read button does not change the broadcast flag or enable
        /// serial communication before toggling.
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
        /// Clicking one of the Debug bit rectangles 32 to 47 asks the device to change that bit of
        /// the status word. No other Debug bits have click handlers here. The handlers below differ
        /// only in the bit number.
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
            // Bit 47 is the last clickable Debug bit; bits 59 and 60 are displayed only.
            device.ChangeStatusWordBit(47);
        }

        /// <summary>
        /// Same flow as the other setpoint buttons, using the Debug tab's EEPROM check box and
        /// copying the text to the Upload and Monitor boxes. Its failure message is an information
        /// box, not an error box.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);

                //copy values to text boexes on upload and monitor tabs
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

        /// <summary>
        /// Toggles periodic reading, with the Read/Stop captions of the Monitor and Debug buttons
        /// as the state. Starting picks the interval, arms endless reading, resends the chart
        /// lengths and locks Enable Log. Stopping calls ReadDeviceDataStop and unlocks Enable Log.
        /// </summary>
        public void ReadBackEnable()
        {

            bool ok = false;
            // Either button showing "Read" is taken as "not reading"; the start branch sets both
            // captions together, so they change in step.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {



                // The custom box is enabled only while the last interval string is selected. Its
                // text is whole seconds and is multiplied by 1000, so "5" sends 5000.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // ToUInt32 accepts values up to 4294967295, but the multiplication is
                        // unchecked and wraps for texts above 4294967.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        ok = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        ok = false;
                    }
                }
                else
                {
                    try
                    {
                        // Preset items are sent unscaled; a non-numeric text such as the first
                        // interval string throws, and ok stays false without a message.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        ok = true;
                    }
                    catch
                    {
                        ok = false;
                    }
                }

                // When the interval was accepted, both captions become "Stop", the Debug combo
                // copies the Monitor text, and chart lengths are sent again with the current
                // widths.
                if (ok)
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // Otherwise reading is set to interval 0, endless reading is turned off,
                    // captions stay "Read" and the bound read-back data is cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs after either branch above. A false result shows the
                // not-connected message and resets both captions and the log button.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping does not clear the bound data, so the last read values stay visible.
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

        /// <summary>
        /// Asks first, because the prompt says the new mode needs Save Config and a PSU restart to
        /// take effect.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        private void SetOVP()
        {
            device.SetOVP();
        }


        /// <summary>
        /// Select tab on this control (version 2)
        /// </summary>
        /// <param name="bIdx"></param>
        public void SelectTab(byte bIdx)
        {

            // Sets the tab index at once and again through the dispatcher at Render priority. Any
            // change to the selection made by other handlers in between is overwritten when the
            // queued call runs.
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Get selected tab on this control (version 2)
        /// </summary>
        public byte GetSelectedTab()
        {
            // SelectedIndex is -1 when no tab is selected, and the unchecked cast turns that into
            // 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;

        }

        /// <summary>
        /// Queues an empty delegate at Background priority and waits for it, so the dispatcher
        /// first runs every pending item of higher priority, such as layout, rendering and input,
        /// letting the UI redraw during long synchronous work on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                  new ThreadStart(() => { }));
        }

        /// <summary>
        /// Called with the sample count and the largest value seen. Once the count passes the X
        /// maximum, the window slides so its right edge is the count and its width is the chosen
        /// range. The Y maximum grows to 1.2 times a value that exceeds it and never shrinks here.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // For example, with "10 min" selected and a count of 601, Maximum becomes 601 and
                // Minimum becomes 601 − 600 = 1.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // For example, a maximum value of 50 against the reset maximum of 10 gives 60.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same window and Y logic as chart 1, using chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same window and Y logic as chart 1, using chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting the line series' dependent axis Maximum to null lets the chart pick the Y
        /// maximum automatically again.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset as Chart1Init, for chart 2.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset as Chart1Init, for chart 3.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Appends text to the upload log and scrolls to the end so the newest line is visible.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {

            // Only 1 ends the line; 0 or any other value leaves the next text on the same line.
            if (new_line == 1)
            {
                text = text + Environment.NewLine;
            }
            this.tbTabUploadStatusLog.AppendText(text);

            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// The value is copied straight into the progress bar, so it has to fall inside the bar's
        /// Minimum and Maximum to be shown as expected.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            this.pbarTabUploadProgress.Value = uiVal;
        }
    }

}
