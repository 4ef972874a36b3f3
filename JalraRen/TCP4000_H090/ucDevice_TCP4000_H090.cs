/*
 * Per-device panel for a power supply unit: a tabbed WPF control whose Info, Monitor, Debug,
 * EEPROM, Calibration and Upload tabs turn clicks into calls on a Device_TCP4000_H090 and show
 * what that object reads back. The constructor that takes a device stores it. The Loaded handler
 * then calls Initialize, which points the tab control's DataContext at device.DevReadBackData, and
 * builds the status-bit and readback bindings that resolve against it. Read state lives in the
 * Read/Stop button captions, and chart windows live in three fields shared by the combo handlers
 * and SetSeriesLength. Public methods such as UpdateChart1Axis, UpdateStatusLog and SelectTab let
 * outside code drive the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.DataVisualization.Charting;
using System.Threading;
using System.Windows.Threading;
using JalraRen;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP4000_H090.xaml
    /// </summary>
    public partial class ucDevice_TCP4000_H090 : UserControl
    {
        #region DEVICES
        /// <summary>
        /// The device this panel drives. It is null after the parameterless constructor, and
        /// Initialize, the Loaded handler and most button handlers dereference it, so only the
        /// constructor that takes a device gives a panel that can load.
        /// </summary>
        public Device_TCP4000_H090 device = null;
        #endregion

        /// <summary>
        /// Calibration panel placed in the Calibration tab grid. It stays null until the first
        /// Loaded, which creates it with this control as its argument; later Loaded events find it
        /// set and skip the creation.
        /// </summary>
        public ucCalibration_TCP4000_H090 calib = null;

        /// <summary>
        /// Chart time-window choices as minute counts in text. Each entry is shown with " min"
        /// appended in the three range combos, and the range handlers and UpdateChartNAxis parse
        /// the selected entry and multiply it by 60, so "30" gives 1800. The (ushort) cast keeps
        /// only the low 16 bits, so an entry above 1092 would wrap instead of failing.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// X-axis window of chart 1 as the selected minute count times 60. It is 0 until the chart
        /// 1 range handler runs, and it is passed to device.SetSeriesLength(1, …) and used as the
        /// X-axis maximum when a series is selected for that chart.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Chart 2 counterpart of the chart 1 window field, set only by the chart 2 range combo
        /// handler.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Chart 3 counterpart of the chart 1 window field, set only by the chart 3 range combo
        /// handler.
        /// </summary>
        public ushort uiChart3AxisXRange;

        #region VARIABLES FOR STATUS BITS

        /// <summary>
        /// Ties one rectangle and its label to one bit of a device status value through a WPF
        /// binding. The struct only holds the pieces; the colour is worked out by the converter
        /// each time the bound property raises a change.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            public System.Windows.Data.Binding bind;

            /// <summary>
            /// The binding has no Source, so its path resolves against the rectangle's inherited
            /// DataContext, which Initialize sets to device.DevReadBackData. The bit index travels
            /// as text in ConverterParameter, and _bLogicInverted picks StatusToColorInverted
            /// instead of StatusToColor. For example, the debug entry for bit 25 binds Fill to
            /// uiaDebugStatusWords with parameter "25" and the non-inverted converter.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The caption beside each rectangle comes from this argument, so renaming a bit
                // means editing the lists in the Loaded handler.
                lBit.Content = _sLabel;

                bind = new System.Windows.Data.Binding();
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // SetBinding replaces any earlier binding on the same property, so rebuilding the
                // arrays on a later Loaded rebinds each rectangle instead of stacking bindings.
                recBit.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Debug-tab bits, all read from uiaDebugStatusWords. Bits 0 to 24 and 59 to 61 use the
        /// inverted converter, and bits 25 to 47 and 62 use the plain one. Bits 32 to 47 also have
        /// click handlers further down that call device.ChangeStatusWordBit.
        /// </summary>
        private StatusBit[] saDebugStatusBits;

        /// <summary>
        /// Monitor-tab indicators: status bits from uiStatusWord, error bits from uiErrorIndicator1
        /// and uiErrorIndicator2, and warning bits from uiWarningIndicator.
        /// </summary>
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        #endregion
        #region VARIABLES FOR READBACK DATA
        /// <summary>
        /// Ties one Monitor text box to one readback property and keeps two names for it. sLabel is
        /// the caption with unit, shown in the label and reused as a chart's Y-axis title.
        /// sValueName is taken from the device's readback table and listed in the chart selection
        /// combos.
        /// </summary>
        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            public string sValueName;

            public System.Windows.Data.Binding bind;

            public string sLabel;

            /// <summary>
            /// Binds TextBox.Text to the named property of the inherited DataContext one way. No
            /// converter is set, so WPF's default conversion turns the value into text.
            /// </summary>
            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new System.Windows.Data.Binding();
                bind.Path = new PropertyPath(_sBindingSource);

                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Order matters: entry i pairs with device.saMonitorReadBackValues[i] and with item i + 1
        /// of each chart selection combo, because item 0 there is "Off".
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        #endregion
        #region VARIABLES FOR CALIBRATION TAB
        /// <summary>
        /// One calibration constant row. tbValue holds the text the write handlers parse,
        /// tbDefaultValue displays uiDefaultValue, and uiDefaultValue is what Write Default sends.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;
            public System.Windows.Controls.Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue, System.Windows.Controls.Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue =_uiDefaultValue;

                // The default is written into its box once, at construction. Editing that box
                // later does not change uiDefaultValue, which is the value Write Default uses.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        /// <summary>
        /// Sixteen rows in constant-index order. The array index is the index passed to
        /// device.WriteCalibrationConst and WriteCalibrationConstDefault, so reordering entries
        /// would send values to different constants.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// One indicator on the Calibration tab, bound to bit 62 of uiaDebugStatusWords. The Debug
        /// tab shows the same bit as "Calibr Mode En".
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;
        #endregion

        #region Constructors
        /// <summary>
        /// With this constructor device stays null, and Initialize, the first step of the Loaded
        /// handler, reads device.DevReadBackData.
        /// </summary>
        public ucDevice_TCP4000_H090()
        {
            InitializeComponent();
        }
        public ucDevice_TCP4000_H090(Device_TCP4000_H090 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            // device is stored before the address text is assigned, because setting Text raises
            // TextChanged, and this class's handler for that box passes the text to device.
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
            // Any licence level other than 9 hides the EEPROM write, import and export buttons and
            // both write-target radio buttons. Hidden, unlike Collapsed, keeps their layout space,
            // so the tab's layout is the same at every licence level.
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion

        /// <summary>
        /// Called at the start of every Loaded event. Collapsing the six TabItems hides their
        /// headers, but the tab control still shows content by SelectedIndex, which is how
        /// SelectTab switches tabs from outside.
        /// </summary>
        public void Initialize()
        {
            // Every Binding built in the Loaded handler has no Source, so it resolves against this
            // object through DataContext inheritance.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;
            // The EEPROM list view gets its own DataContext, device.EepromData, so its row
            // bindings read the EEPROM table instead of the readback data.
            lvTabEepromEepromData.DataContext = device.EepromData;
            // The upload address list shows device.DevReadBackData.DevicesConnectedList. Each
            // chart's first LineSeries is fed from device.saChartSeries[0], [1] and [2].series,
            // and the charts redraw from whatever the device adds to those collections.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Selecting tabs 0 to 5 in turn and then 0 again makes the tab control show each tab's
            // content once before the panel settles on the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        #region INITIALIZATION OF TABS
        /// <summary>
        /// Runs on each Loaded. The combo boxes below are filled only while empty and the
        /// calibration panel is added once, so a repeated Loaded does not add duplicates.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs first so the DataContext and the chart and list sources are in place
            // before the bindings and combos below are set up.
            Initialize();

            // ReturnImage turns the embedded device picture resource into a BitmapImage for the
            // Info tab.
            BitmapImage source = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_tcp4000_h090);
            imgTabInfoDeviceImage.Source = source;
            imgTabInfoDeviceImage.Source = source;

            // Both interval combos share the list from device.GetReadIntervals. Setting
            // SelectedIndex to 0 raises SelectionChanged for each of them.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;
            // Debug Status Bits
            #region Debug Status Bits

            saDebugStatusBits = new StatusBit[]{
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary" , true,  "uiaDebugStatusWords", 0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary" , true,  "uiaDebugStatusWords", 1),
            
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV",  true, "uiaDebugStatusWords", 2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV" , true, "uiaDebugStatusWords", 3),
             
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV",  true, "uiaDebugStatusWords", 4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV" , true, "uiaDebugStatusWords", 5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV",  true, "uiaDebugStatusWords", 6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV" , true, "uiaDebugStatusWords", 7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV" , true, "uiaDebugStatusWords", 8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV" , true, "uiaDebugStatusWords", 9),
               
                new StatusBit(recTabDebugStatusBit10,lTabDebugStatusBit10, "OTP Primary Error",  true, "uiaDebugStatusWords", 10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11,"OTP Primary Warning", true, "uiaDebugStatusWords", 11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12,"OC Primary",  true, "uiaDebugStatusWords", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13,"OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14,"OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15,"SW Inhibit",  true, "uiaDebugStatusWords", 15),

                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16,"Error Secondary",  true,  "uiaDebugStatusWords", 16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17,"Warning Secondary", true,  "uiaDebugStatusWords", 17),
            
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18,"OC Output",  true, "uiaDebugStatusWords", 18),
            
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19,"Vout UV",  true, "uiaDebugStatusWords", 19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20,"Vout OV" , true, "uiaDebugStatusWords", 20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21,"OTP Secondary Error" , true, "uiaDebugStatusWords", 21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22,"OTP Secondary Warning" , true, "uiaDebugStatusWords", 22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23,"Stand By" , true,  "uiaDebugStatusWords", 23),

                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24,"PS Present pin" , true,  "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25,lTabDebugStatusBit25,"Inhibit pin" , false, "uiaDebugStatusWords", 25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26,"Enable pin" , false,  "uiaDebugStatusWords", 26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27,"Address INIT IN" , false, "uiaDebugStatusWords", 27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28,"OT FAIL" , false,   "uiaDebugStatusWords", 28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29,"OUT OK" , false,  "uiaDebugStatusWords", 29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30,"IN OK" , false,  "uiaDebugStatusWords", 30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31,"Address Init OUT" , false, "uiaDebugStatusWords", 31),

                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32,"INRUSH" , false,  "uiaDebugStatusWords", 32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33,"PFC_ENA" , false, "uiaDebugStatusWords", 33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34,"DC-DC DIS" , false, "uiaDebugStatusWords", 34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35,"NA" , false,  "uiaDebugStatusWords", 35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36,"OVP RST " , false,  "uiaDebugStatusWords", 36), 
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37,"DC DC OCP" , false,  "uiaDebugStatusWords", 37),

                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38,"OT FAIL" , false,  "uiaDebugStatusWords", 38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39,"OUT OK" , false,  "uiaDebugStatusWords", 39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40,"IN OK" , false,  "uiaDebugStatusWords", 40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41,"ACSH_OFF" , false,  "uiaDebugStatusWords", 41), 
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42,"Address INIT OUT" , false,  "uiaDebugStatusWords", 42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43,"NA" , false,  "uiaDebugStatusWords", 43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44,"NA" , false,  "uiaDebugStatusWords", 44), 
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45,"OVP_VO" , false,  "uiaDebugStatusWords", 45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46,"PBUS FAIL" , false,  "uiaDebugStatusWords", 46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47,"Address INIT IN" , false,  "uiaDebugStatusWords", 47),

                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59,"Over Load Warning" , true,  "uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60,"Over Load Error" , true,  "uiaDebugStatusWords", 60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61,"Eeprom WriteEn" , true,  "uiaDebugStatusWords", 61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62,"Calibr Mode En" , false,  "uiaDebugStatusWords", 62),
            };
            #endregion

            #region MONITOR_TAB

            // Monitor status indicators for bits 0 to 7 of uiStatusWord. Only "Present", bit 4,
            // uses the non-inverted converter.
            saStatusBits = new StatusBit[]{
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0,"Error " , true,  "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1,"Warning " , true,   "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2,"Enable" , true,  "uiStatusWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3,"Inhibit HW" , true,  "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4,"Present" , false,    "uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5,"Inhibit SW" , true,   "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6,"StandBy" , true,  "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7,"3 Phase" , true,  "uiStatusWord", 7),

            };

            // Error indicators for bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of
            // uiErrorIndicator2, all with the inverted converter. Each binding names its own
            // property, so two source values feed one array.
            saErrorBits = new StatusBit[]{
              new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2,"AC Vin UV " , true,  "uiErrorIndicator1", 2),
              new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3,"AC Vin OV " , true,  "uiErrorIndicator1", 3), 
              new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4,"Vout UV" , true,   "uiErrorIndicator1", 4),
              new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5,"Vout OV" , true,  "uiErrorIndicator1", 5),
              new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6,"Over Current" , true,   "uiErrorIndicator1", 6),
              new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7,"Over Temp" , true,   "uiErrorIndicator1", 7),
              new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8,"Over Power" , true,  "uiErrorIndicator1", 8),
              new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9,"Over Current" , true,  "uiErrorIndicator1", 9),
              new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10,"PFC Error" , true,  "uiErrorIndicator1", 10), 

              new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0,"Calibration Const Fail" , true,  "uiErrorIndicator2", 0),
              new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1,"Config Word Fail" , true,  "uiErrorIndicator2", 1),
              new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2,"Vout Setpoint Fail" , true,  "uiErrorIndicator2", 2),
            };

            // Warning indicators for bits 7, 8 and 11 of uiWarningIndicator, all with the inverted
            // converter.
            saWarningBits = new StatusBit[]{
            new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7,"Over Temp " , true,   "uiWarningIndicator", 7),
            new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8,"Over Power " , true,  "uiWarningIndicator", 8),
            new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11,"Vout Setpoint NA " , true,  "uiWarningIndicator", 11),
            };

            #endregion

            #region CALIBRATION_TAB

            // Each default here is shown in its default box and sent by Write Default. The array
            // order fixes each constant's index, from 0 "Vin L12 Gain" to 15 "Vout Set Offset2".
            saCalibrationVals = new CalibrationVal[]{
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

            saCalibrationStatusBits = new StatusBit[]{
             new StatusBit(recTabCalibrationStatusBit0,lTabCalibrationStatusBit0,"Calibr Mode Enabled" , false,  "uiaDebugStatusWords", 62)           
            };
            #endregion

            #region ReadBack Values
            // Thirteen monitor values. Each takes its chart name from the device table at the same
            // index, so device.saMonitorReadBackValues must hold at least 13 entries or this array
            // throws IndexOutOfRangeException during Loaded. sLabel, such as "Vout [V]", later
            // becomes a chart's Y-axis title.
            saReadBackValues = new ReadBackValue[]{
                 new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1",  device.saMonitorReadBackValues[0].sValName),
                 new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName), 
                 new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName), 
                  new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1" , device.saMonitorReadBackValues[3].sValName),
                 new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                 new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                 new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
                 new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
                 new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName), 
                 new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName), 
                 new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName), 
                 new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [V]", "uiVref", device.saMonitorReadBackValues[11].sValName),
                 new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName)
            };
            #endregion

            #region MONITOR TAB -  INIT CHART LEGEND
            // Each range combo is filled only while it is empty and then set to index 1, the "10
            // min" entry. That selection raises SelectionChanged, and the range handler turns it
            // into 60 × 10 = 600 for the chart's window field.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Chart 2 gets the same four choices and the same "10 min" start.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Chart 3 gets the same four choices and the same "10 min" start.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Selection combos list "Off" first and then every readback name, so SelectedIndex − 1
            // is the readback index, and starting at 0 leaves each chart off. These are filled
            // after the range combos, so the window fields hold their values before any series is
            // chosen.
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
            #endregion

            #region INFO TAB - Get Device Information
            // GetDeviceInfo is called again on each Loaded, and its text replaces the Info box
            // contents.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            #endregion

            #region Add calibration tab
            if (calib == null)
            {
                calib = new ucCalibration_TCP4000_H090(this);
                // The panel goes into column 1, row 1 of gTabCalibration and receives this control
                // as its constructor argument.
                calib.SetValue(Grid.ColumnProperty, (int)1);
                calib.SetValue(Grid.RowProperty, (int)1);
                gTabCalibration.Children.Add(calib);
            }
            #endregion
        }
        #endregion

        #region DEBUG STATUS BIT UPDATE AND BTNS HANDLING

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }
        #endregion

        private void TimerTick(Object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        #region TAB: INFO HANDLING

        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // The address reset is sent only when the user answers Yes.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            // Any exception in this block, such as text that is not a whole number or is above
            // 65535, shows the same prompt. Writing tbtabInfoAddr.Text also raises that box's
            // TextChanged handler, which passes the address to device.SetAddressForGUI as a byte.
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                lbTabUploadAddresses.Items.Clear();
                lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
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


        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When user changes address in GUI address is not changed for device communication
            // and user needs to explicitly set address with btn 'Set Address'
            try
            {
                // Convert.ToByte throws on text that is not a number or is above 255. The
                // exception is swallowed, so such text leaves the GUI address unchanged.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            // The progress text goes to the Upload tab's log box and is written even when the
            // dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            // Process save file dialog box results
            if (result == true)
            {
                try
                {
                    // File.Create makes an empty file, or empties an existing one, and Close
                    // releases the handle at once. The Enable Log button later checks that this
                    // file exists.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Only a path that exists at this point is shown. Enable Log reads the path from
                // this box.
                tbTabInfoLogFile.Text = dlg.FileName;
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the on/off state: "Enable Log" means logging is off. Enabling
            // needs an existing file and locks the path box and Browse. Disabling unlocks them.
            // The format argument is "CSV" in both calls.
            if (btnTabInfoEnableLog.Content.ToString() == "Enable Log")
            {
                if (System.IO.File.Exists(tbTabInfoLogFile.Text))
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
        #endregion
        #region TAB: MONITOR HANDLING

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Broadcast mode is turned off and serial communication enabled before the read
            // toggle. The Debug tab's Read button reaches the same toggle without these two steps.
            device.bBroadCastEnabled = false;
            SerialCom_TCP4000_H090.EnableSerialCom(true);

            ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected item is parsed as a number. A numeric choice becomes the read
                // interval, all three series lengths are sent again, and the custom-interval box
                // is disabled.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // A choice that is not a number lands here. The first entry of
                // device.sReadIntervals sets interval 0 and keeps the custom box disabled. The
                // last entry sets interval 0 and enables the custom box, whose text ReadBackEnable
                // multiplies by 1000 when reading starts. Any other non-numeric entry changes
                // nothing.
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
            // The Debug combo is set to the same item. Assigning an item that is already selected
            // raises no SelectionChanged, so the two interval handlers do not keep triggering each
            // other.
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

        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Errors are cleared only after Yes. The Debug tab's Clear Errors button asks the same
            // question.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        #endregion

        #region WRITE CONTROL BTN HANDLING

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
        }
        #endregion

        #region SECONDARY COM PORT
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            // The port combo is filled from COMport.GetPortNames and its first port selected if
            // any exist. Then device.bEnable2ndCOM is set and the Connect button is enabled.
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.DataContext = null;
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.SelectedIndex = 0;
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles the second port. When it is disconnected, the port name comes
            // from the combo text and the baud rate from the primary COMport, and the caption
            // changes to "Disconnect" only if connect() returns true. Otherwise the caption goes
            // back to "Connect" and the port is closed.
            if (COMport2.Connected == false)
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
        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking disables the port controls and clears device.bEnable2ndCOM. If the second
            // port is open, it is disconnected and the caption reset.
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value == false)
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
        #endregion

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // The control configuration is saved only after Yes. The Debug tab has an identical
            // handler.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }
        #region CHART HANDLING

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "Off". For any other index, index − 1 selects both the device series
            // source and the readback whose sLabel becomes the Y title; for example, index 8
            // selects readback 7, "Vout [V]". The X axis is reset to 0..uiChart1AxisXRange and the
            // Y maximum to 10, which UpdateChart1Axis raises as data grows.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;

                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);

            }
            else
            {
                // For "Off" the index sent is −1 with the enable flag false, and the Y title is
                // cleared; the axis limits stay as they were.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }


        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Chart 2 uses the same index mapping and the same axis resets as chart 1.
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

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Chart 3 uses the same index mapping and the same axis resets as chart 1.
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

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A "10 min" choice gives 60 × 10 = 600. The X maximum moves to the current minimum +
            // 600, so the window keeps its left edge, and the device gets the new series length.
            // SelectedIndex −1 means no choice and is ignored.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Chart 2 version: for example, "60 min" gives 3600 and moves the maximum to minimum +
            // 3600.
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Chart 3 version of the same window calculation.
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }
        #endregion

        #region TAB: UPLOAD HANDLING

        /// <summary>
        /// The bootloader object is created here, and which kind depends on bBroadCastEnabled at
        /// this moment. Break Upload and Upload read the same flag later and set it again first,
        /// so they find the object created here.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sUploadInfo;

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = true;

            // Process open file dialog box results
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP4000_H090();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sUploadInfo) == true)
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sUploadInfo);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new broadcast bootloader replaces any earlier one on each successful
                    // browse, so the most recently opened file is the one RunUpload sends.
                    device.BootloaderBroadcast = new Bootloader_TCP4000_H090_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile returns success and fills a text summary through its out
                    // parameter. The path box and the summary are updated only on success; on
                    // failure the log gets the fail text and an error box appears.
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sUploadInfo) == true)
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sUploadInfo);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Upload needs at least one address in the device's upload list.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // After confirmation every device in DeviceManager.DevList stops
                    // communicating, and the serial transmit buffer is reset after each one. A 100
                    // ms pause on the UI thread then comes before the upload starts.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP4000_H090.ResetTxBuffer();
                    }
                    Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case Monitor Read or the
                    // Broadcast box turned it off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        // The bootloader gets this tab's log box, progress bar and break button,
                        // so RunUpload can write progress here and the break button is known to
                        // it.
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

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            // After a break the broadcast flag is cleared only when a single-unit bootloader
            // exists, so a later Break never selects one that was not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The Broadcast box only sets the flag. The Browse, Upload and Break handlers set the
            // flag themselves before they use it.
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
                // Addresses 0 to 127 are accepted. Larger numbers up to 65535 are dropped without
                // a message. Text that is not a number, or a value above 65535, makes Convert
                // throw and shows the error. The second conversion to byte cannot fail once the
                // value is at most 127.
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

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Bits 0 to 4 and 15 come from check boxes, and bits 5 to 14 stay false. With the "to
            // all" box checked, the word goes to every listed device after confirmation, with the
            // flag true. Otherwise a notice is shown and the same call runs with false.
            bool[] baControlWordBits = new bool[16];

            baControlWordBits[0] = cbTabUploadControlWord0.IsChecked.Value;
            baControlWordBits[1] = cbTabUploadControlWord1.IsChecked.Value;
            baControlWordBits[2] = cbTabUploadControlWord2.IsChecked.Value;
            baControlWordBits[3] = cbTabUploadControlWord3.IsChecked.Value;
            baControlWordBits[4] = cbTabUploadControlWord4.IsChecked.Value;
            baControlWordBits[15] = cbTabUploadControlWord15.IsChecked.Value;


            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baControlWordBits, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreateControlWordForAllDevices(baControlWordBits, false);
            }
        }

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parses a whole-number voltage from 0 to 65535 and sends it with the
                // save-to-EEPROM choice. The text is copied to the Debug and Monitor set boxes,
                // and a line plus newline (new_line 1) is logged. Bad text skips all of this and
                // shows the error.
                device.SetOutputVoltageGlobal((ushort)Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;

                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region EEPROM TAB HANDLING
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers ReadEeprom, which runs inside this click handler on the UI
            // thread. The arrow is set again after the call returns.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // WriteEeprom gets true when "customer only" is chosen, and its bool result picks the
            // success or invalid-data message.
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

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            short MyVar;
            ItemsControl parent = sender as ItemsControl;
            DependencyObject obj = e.OriginalSource as DependencyObject;

            // Double-click opens an edit dialog for the clicked row. ContainerFromElement finds
            // the row container that holds the clicked element, so a double-click on empty space
            // finds none and does nothing.
            if (parent != null && obj != null)
            {
                DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

                if (container != null && container != DependencyProperty.UnsetValue)
                {
                    object item = parent.ItemContainerGenerator.ItemFromContainer(container);

                    if (item != null)
                    {
                        if (lvTabEepromEepromData.SelectedIndex > -1)
                        {
                            // SelectedIndex supplies the row and is cleared to −1 before the
                            // dialog opens. The row index is later passed to the device as a byte.
                            MyVar = (short)lvTabEepromEepromData.SelectedIndex;
                            lvTabEepromEepromData.SelectedIndex = -1;

                            // The dialog is prefilled with the row's address and its decimal, hex
                            // and ASCII text. It is placed at the mouse position measured against
                            // the main window.
                            winEepromDataChange winEepromData = new winEepromDataChange(device.EepromData.EepromContent[MyVar].sAddress, device.EepromData.EepromContent[MyVar].sValDec, device.EepromData.EepromContent[MyVar].sValHex, device.EepromData.EepromContent[MyVar].sValAscii);
                            winEepromData.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                            winEepromData.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                            if (winEepromData.ShowDialog() == true)
                            {
                                // The edited value must fit a byte (other text shows a warning),
                                // and the row index is passed as a byte.
                                try
                                {
                                    device.UpdateEepromData(Convert.ToByte(winEepromData.tbDec.Text), (byte)MyVar);
                                }
                                catch
                                {
                                    MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                try
                {
                    // The file is first created empty, then ExportEepromTable writes it. That
                    // method's bool picks the success message or the format-problem message.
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
                    return;
                }

                if (device.ExportEepromTable(dlg.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + System.Environment.NewLine + " - Check if file is not used by another process" + System.Environment.NewLine + " - Check CSV file format " + System.Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Import asks to confirm replacing the table after the existence check.
                // ImportEepromTable's bool picks the message.
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(dlg.FileName))
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + System.Environment.NewLine + " - Check if file is not used by another process" + System.Environment.NewLine + " - Check CSV file format " + System.Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }



        #endregion

        #region CALIBRATION TAB HANDLING

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Writes constants 0–15 in array order. All boxes are parsed first; if any text is not
            // a number, nothing is written and an error is shown.
            try
            {
                ushort[] uiaVals = new ushort[saCalibrationVals.Length];
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    device.WriteCalibrationConst((ushort)i, uiaVals[i]);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // Sends each row's uiDefaultValue under its array index, so index 3 gets 600 and index
            // 13 gets 50000. The values come from the array, not from the default boxes.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The caption follows EnableCalibrationMode's result: true shows "Disable Calibration
            // Mode", false shows "Enable Calibration Mode". The tab's bit 62 indicator shows the
            // mode the device reports, apart from this caption.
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

        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            // Each per-row write parses only its own box as 0..65535 and sends it with that row's
            // fixed index, here 0, "Vin L12 Gain". Bad text shows the shared error and sends
            // nothing. The handlers for rows 1 to 15 work the same way with their own index.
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
                // Index 3 is "Pwm Iprim", whose default in the row table is 600.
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
                // Index 15, "Vout Set Offset2", is the last row of saCalibrationVals.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }
        #endregion

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value))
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

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The Debug choice is applied by writing device.ulReadInterval directly, then
                // mirrored to the Monitor combo. When the item differs there, the Monitor combo's
                // own handler applies it again through SetMonitorReadInterval. A choice that is
                // not a number sets interval 0 and turns endless reading off.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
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
            // Stand-by here goes to all connected units through SetStandByAllConnectedPS. The
            // other stand-by buttons use StandBy(), which acts through SetStandBy.
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as Monitor Read, but it does not turn off broadcast or enable serial
            // communication first.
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

        #region DEBUG STATUS BITS


        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bits 32 to 47 can be clicked on the Debug tab. Each handler passes its own bit
            // number to device.ChangeStatusWordBit.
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
        #endregion

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Debug box is parsed as a whole number, while the Monitor box accepts
                // decimals. The save flag comes from the Monitor tab's save-to-EEPROM check box.
                // The other two boxes are updated whatever SetOutputVoltage returns.
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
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
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // The control configuration is saved only after Yes, as on the Monitor tab.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        public void ReadBackEnable()
        {
            // Toggles continuous reading, using the Read/Stop captions of both tabs' buttons as
            // the state. To start, the interval is the custom box text times 1000 when that box is
            // enabled ("5" gives 5000), or else the Monitor combo text as a number. On success
            // reading becomes endless, both buttons read "Stop", series lengths are sent again,
            // and the log button is locked.
            bool bReadIntOk = false;

            if (btnTabMonitorRead.Content.ToString() == "Read" || btnTabDebugRead.Content.ToString() == "Read")
            {
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        uint iCustomReadInterval = Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000;
                        device.SetMonitorReadInterval(iCustomReadInterval);
                        bReadIntOk = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bReadIntOk = false;
                    }
                }
                else
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bReadIntOk = true;
                    }
                    catch
                    {
                        bReadIntOk = false;
                    }
                }

                if (bReadIntOk)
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
                    // When no interval could be parsed, the interval is zeroed, endless reading is
                    // turned off and the bound readback values are cleared. ReadDeviceData is
                    // still called below.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;

                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    device.DevReadBackData.ClearBindingData();
                }

                // A false result is reported as a disconnected utility. The buttons go back to
                // "Read" and the log button is unlocked, while bReadEndless keeps the value set
                // above.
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
            else if (btnTabMonitorRead.Content.ToString() == "Stop" || btnTabDebugRead.Content.ToString() == "Stop")
            {
                // Stopping calls ReadDeviceDataStop, restores both captions and unlocks the log
                // button. Caption text other than "Read" or "Stop" matches neither branch, and the
                // call does nothing.
                device.ReadDeviceDataStop();

                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";

                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            if (device.SetStandBy())
            {
            }
            else
            {
            }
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

        private void Set2Phase()
        {
            // The mode is changed only after Yes. The prompt tells the user that Save Config and a
            // restart of the unit are needed for the new mode to apply.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + System.Environment.NewLine + System.Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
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

        #region Tab Control Handling

        public void SelectTab(byte bIdx)
        {
            // The index is set now and again later through the dispatcher at Render priority, so
            // bIdx is what remains selected even if other queued work changes the selection in
            // between.
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), DispatcherPriority.Render, null);
        }

        public byte GetSelectedTab()
        {
            // With no tab selected, the index −1 becomes 255 through the byte cast.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invoke waits until the dispatcher has run this empty delegate at Background
            // priority, which comes only after pending work of higher priority, such as layout and
            // rendering, has run.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        #endregion

        #region CHART FUNCTIONS
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Slides the X window once the count passes the current maximum. With a "10 min" range
            // of 600, a count of 601 gives maximum 601 and minimum 1. The range is read again from
            // the combo, not from uiChart1AxisXRange. The Y maximum only grows, to 1.2 times a new
            // peak, so 50 gives 60; selecting a series resets it to 10.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Chart 2 version of UpdateChart1Axis, with the same window and 1.2× growth rules.
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Chart 3 version of UpdateChart1Axis, with the same window and 1.2× growth rules.
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting Maximum to null on the first series' Y axis lets the toolkit axis pick its own
        /// upper limit again.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Chart 2 version of Chart1Init.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Chart 3 version of Chart1Init.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        #endregion

        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only new_line equal to 1 adds a newline; any other value appends the text as it is.
            // ScrollToEnd keeps the newest line visible.
            if (new_line == 1) text += System.Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        public void UpdateProgressBar(ushort uiVal)
        {
            // The value goes straight into the progress bar, and its range is whatever the bar's
            // own Minimum and Maximum allow.
            pbarTabUploadProgress.Value = uiVal;
        }
    }
}
