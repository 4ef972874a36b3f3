/*
 * Connects one device object to a tabbed WPF panel. On Loaded it builds arrays of small structs
 * that bind status rectangles and read-back text boxes to device.DevReadBackData through the tab
 * control's DataContext, and it fills the combos. Button and combo handlers then pass settings,
 * logging, calibration, EEPROM, debug-word and chart requests to the device. On the Upload tab,
 * Browse or the restore, back-up and hold handlers create device.Bootloader, and it is started
 * with a mode number. Browse must run before Upload, because it creates the bootloader and enables
 * the Upload button. Reading is switched on and off through ReadBackEnable, which goes by the
 * Read/Stop button text.
 */
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Interaction logic for ucDevice_INV_08_12_24.xaml
    /// </summary>
    public partial class ucDevice_INV_08_12_24 : UserControl
    {
        /// <summary>
        /// Must be set before the control is loaded, because Initialize and the Loaded handler both
        /// read it; only the four-argument constructor assigns it.
        /// </summary>
        public Device_INV_08_12_24 device;
        /// <summary>
        /// Calibration sub-control created in the Loaded handler with a reference back to this
        /// control and placed in gTabCalibration.
        /// </summary>
        public ucCalibration_INV_08_12_24 calib;
        /// <summary>
        /// Chart X spans, each 60 times the minutes picked in the matching axis-range combo, e.g.
        /// 600 for "10 min". Each value is used both as the X-axis span and as the length passed to
        /// device.SetSeriesLength. All three stay 0 until the range combos are filled in Loaded.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Minute choices for the three axis-range combos. The text is parsed again by index
        /// wherever a span is computed, so each entry must be a whole number whose 60-fold fits a
        /// ushort (at most 1092), because larger products are cast down and wrap. Index 1 ("10") is
        /// the default chosen in Loaded.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        #region Status flags struct

        /// <summary>
        /// Argument values for StatusBit: the fourth argument selects inverted logic and the fifth
        /// selects fault colouring. STATUS_INVERTED and STATUS_FAULT are both true, and
        /// STATUS_NOT_INVERTED and STATUS_ONOFF are both false, so in a call these names differ
        /// only in how they read.
        /// </summary>
        const bool STATUS_INVERTED = true;
        const bool STATUS_FAULT = true;
        const bool STATUS_NOT_INVERTED = false;
        const bool STATUS_ONOFF = false;
        /// <summary>
        /// Ties one rectangle and one label to one bit of a read-back property. The label text is
        /// set once, and the rectangle's Fill gets a OneWay binding whose converter receives the
        /// bit index. After construction only that binding keeps working; the struct copies in the
        /// arrays just hold references.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// Argument order is label, inverted flag, fault flag, binding path, bit index; the
            /// constants above are easy to swap between the two boolean slots.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                bind = new Binding();
                // Converter choice: fault and not inverted gives StatusToColor, fault and inverted
                // gives StatusToColorInverted, on/off and not inverted gives StatusOnOffToColor,
                // and on/off and inverted gives StatusOnOffToColorInverted. For example, the error
                // bits pass true for both flags, so they use StatusToColorInverted.
                if (_bFaultbit)
                    if (!_bLogicInverted)
                        bind.Converter = new StatusToColor();
                    else 
                        bind.Converter = new StatusToColorInverted();
                else
                    if (!_bLogicInverted)
                        bind.Converter = new StatusOnOffToColor();
                    else
                        bind.Converter = new StatusOnOffToColorInverted();

                // The binding has a Path but no Source, so it reads the DataContext inherited from
                // tcDeviceControlTabs, which Initialize sets to device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);
                // The converter receives the bit index as text, e.g. bit 12 arrives as "12".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // SetBinding replaces any earlier binding on Fill, so rebuilding the arrays on
                // each Loaded still leaves one binding per rectangle.
                recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;

        #endregion

        #region Read back values

        /// <summary>
        /// Binds one text box's Text OneWay to a read-back property and keeps two strings for the
        /// charts: sValueName fills the chart selection combos, and sLabel becomes the Y-axis title
        /// when that value is charted.
        /// </summary>
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel,  string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Like StatusBit, this binding has only a Path, so it resolves against
                // device.DevReadBackData through the inherited DataContext.
                tbVal.SetBinding(TextBox.TextProperty, bind);
            }

        }
        ReadBackValue[] saReadBackValues;
        #endregion

        #region Calibration struct

        /// <summary>
        /// One calibration row. tbValue holds the text that the Write buttons parse, and
        /// uiDefaultValue is what WriteDefault sends. tbDefaultValue only displays the default;
        /// WriteDefault uses the field, not that box's text.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue; //for external default values

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The constructor overwrites the default box, so each Loaded puts the built-in
                // default back into it.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// A row's position in this array is the calibration index sent to the device, so
        /// reordering the rows changes which constant each box writes.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        StatusBit[] saCalibrationStatusBits;

        #endregion

        /// <summary>
        /// Leaves device null. Initialize and the Loaded handler both read device, so a control
        /// built this way needs device assigned before it is loaded.
        /// </summary>
        public ucDevice_INV_08_12_24()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device, shows device.bDevAddr in the Info address box and opens the first
        /// tab.
        /// </summary>
        public ucDevice_INV_08_12_24(Device_INV_08_12_24 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master licence, the EEPROM write, import and export buttons and both
            // write-target radio buttons are hidden, which leaves their handlers unreachable from
            // the panel.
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
        /// Sets the tab control's DataContext to the read-back data, the EEPROM list's DataContext
        /// to device.EepromData, and the first series of each chart to device.saChartSeries entries
        /// 0 to 2. It collapses every tab header and hides the extra upload controls. It is called
        /// from each Loaded; every step is an assignment, so repeating it gives the same state.
        /// </summary>
        public void Initialize()
        {
            //Load all Flag displays and binding
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            //Hide all tabs
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;

            //Eeprom
            lvTabEepromEepromData.DataContext = device.EepromData;

            //Charts
            (chartTabMonitorChart1.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries).ItemsSource = device.saChartSeries[0].series;
            (chartTabMonitorChart2.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries).ItemsSource = device.saChartSeries[1].series;
            (chartTabMonitorChart3.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries).ItemsSource = device.saChartSeries[2].series;

            //Show all tabs at start 
            tcDeviceControlTabs.SelectedIndex = 0;
            // Steps SelectedIndex through tabs 1 to 5 and ends on 0, so each tab has been selected
            // once before the control is used. The tab headers are collapsed above, so tab changes
            // come from code such as SelectTab.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;

            // These three upload buttons and canvas1 start hidden. Their handlers create a
            // bootloader without loading a hex file.
            btnTabUploadHoldInBootloader.Visibility = Visibility.Hidden;
            btnTabUploadBackUp.Visibility = Visibility.Hidden;
            btnTabUploadRestore.Visibility=Visibility.Hidden;
            canvas1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, e.g. each time the control is attached to the tree
        /// again. The combos are guarded by Items.Count, so their items are added once. The
        /// StatusBit, ReadBackValue and CalibrationVal arrays are rebuilt every time; this binds
        /// the same elements again and resets the default calibration boxes.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // The device picture is an embedded resource turned into a BitmapImage by
            // Device_Template.ReturnImage.
            BitmapImage deviceImage = Device_Template.ReturnImage(Properties.Resources.dev_xxINVyy_230_8G_Quick);
            imgTabInfoDeviceImage.Source = deviceImage;

            //Initialize read intervals
            //Monitor
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // The first pass selects index 0 and raises SelectionChanged, which sends the
                // first interval to device.uiReadInterval. Later passes re-select 0 and raise
                // nothing. The combos are filled on the first Loaded only.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }
            //Debug
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                // Filled the same way as the monitor combo. The first selection raises the debug
                // handler, which copies the item into the monitor combo.
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            //Initialize Debug Status bit struct
                        //Fill Status debug start
            saDebugStatusBits = new StatusBit[]
            {
                //Fill Debug Status 
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "CW Switch ",  STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1,"CCW Switch ", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2,"Enable Motor", STATUS_NOT_INVERTED,STATUS_NOT_INVERTED, "uiShutdownWord", 2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "CW read", STATUS_NOT_INVERTED,STATUS_NOT_INVERTED, "uiShutdownWord", 3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "CCW read", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "Contactor", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "Joystick1", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "Joystick2", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 7),

                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8,  "Fan FailFail ", STATUS_NOT_INVERTED,  STATUS_NOT_INVERTED, "uiShutdownWord", 8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "Input UV ",  STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "Output OV", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "Motor OC", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "Switch Error", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "Driver OTP", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "Motor OTP", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "Fail", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 15),
            };
            
            //Initialize status bit struct
            //Fill Status start
            saStatusBits = new StatusBit[]
            {
                //Fill Monitor Status 
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "CW Switch ",  STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1,"CCW Switch ", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2,"Enable Motor", STATUS_NOT_INVERTED,STATUS_NOT_INVERTED, "uiShutdownWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "CW read", STATUS_NOT_INVERTED,STATUS_NOT_INVERTED, "uiShutdownWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "CCW read", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Contactor", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "Joystick1", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "Joystick2", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiShutdownWord", 7),

                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8,  "Fan Fail ", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "Motor OTP",  STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 9),
                new StatusBit(recTabMonitorStatusBit10, lTabMonitorStatusBit10, "Driver OVP",STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 10),
                new StatusBit(recTabMonitorStatusBit11, lTabMonitorStatusBit11, "Switch Error", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 11),
                new StatusBit(recTabMonitorStatusBit12, lTabMonitorStatusBit12, "Motor OC", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 12),
                new StatusBit(recTabMonitorStatusBit13, lTabMonitorStatusBit13, "Input OV", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 13),
                new StatusBit(recTabMonitorStatusBit14, lTabMonitorStatusBit14, "Input UV", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 14),
                new StatusBit(recTabMonitorStatusBit15, lTabMonitorStatusBit15, "Fail", STATUS_INVERTED,  STATUS_FAULT, "uiShutdownWord", 15),
            };

            // The error rows read uiErrorIndicator1 but skip bits 4 to 7: the twelve rows cover
            // bits 0 to 3 and 8 to 15. The monitor and debug arrays above both read bits 0 to 15
            // of uiShutdownWord in order, each with its own labels and flags.
            saErrorBits = new StatusBit[]
            {
                //Initialize status bit struct
                //Fill Status Error 
                new StatusBit(recTabMonitorErrorBit0, lTabMonitorErrorBit0, "Termistor Fault", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 0),
                new StatusBit(recTabMonitorErrorBit1, lTabMonitorErrorBit1, "Motor error",  STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 1),
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "Fan Fail1",STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "Fan Fail2", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Joystick1 Fault", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Joystick2 Fault ", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Tamb OT", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 10),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Ths OT", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 11),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Tpin OT", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 12),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Comparator SC", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 13),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "I2C Fault", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 14),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11, "Eeprom CRC Fault", STATUS_INVERTED,  STATUS_INVERTED, "uiErrorIndicator1", 15),
                
            };
            //Fill Status end

            //Initialize SetVals Value objects struct
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0,  32768,tbTabCalibrationCalibVal0,  lTabCalibrationCalibVal0,"Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1,  32768,tbTabCalibrationCalibVal1,  lTabCalibrationCalibVal1,"Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2,  32768,tbTabCalibrationCalibVal2,  lTabCalibrationCalibVal2,"Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3,  600,tbTabCalibrationCalibVal3,  lTabCalibrationCalibVal3,"Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4,  32768,tbTabCalibrationCalibVal4,  lTabCalibrationCalibVal4,"Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5,  0,tbTabCalibrationCalibVal5,  lTabCalibrationCalibVal5,"Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6,  32768,tbTabCalibrationCalibVal6,  lTabCalibrationCalibVal6,"Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7,  0,tbTabCalibrationCalibVal7,  lTabCalibrationCalibVal7,"Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8,  32768,tbTabCalibrationCalibVal8,  lTabCalibrationCalibVal8,"Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9,  0,tbTabCalibrationCalibVal9,  lTabCalibrationCalibVal9,"Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768,tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10,"Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0,tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11,"Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500,tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12,"Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13,  50000,tbTabCalibrationCalibVal13,  lTabCalibrationCalibVal13,"Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768,tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14,"Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15,  0,tbTabCalibrationCalibVal15,  lTabCalibrationCalibVal15,"Vout Set Offset2"),
            };

            //Initialize calibration enabled bit
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", STATUS_NOT_INVERTED, STATUS_NOT_INVERTED, "uiaDebugStatusWords", 62),
            };

            //Initialize read back values struct
            saReadBackValues = new ReadBackValue[]
            {
                // Fill read back metering - Readback based
                new ReadBackValue(tbTabMonitorVal1,  lTabMonitorVal1,  "Vout [V]"     , "uiVout"         , device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVal2,  lTabMonitorVal2,  "Iout [A]"     , "uiIout"         , device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVal3,  lTabMonitorVal3,  "Vin [V]"      , "uiVin"          , device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorVal4,  lTabMonitorVal4,  "Vmtr [V]"     , "uiVmtr"         , device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorVal5,  lTabMonitorVal5,  "Tamb [degC]"  , "uiTamb"         , device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorVal6,  lTabMonitorVal6,  "Ths [degC]"   , "uiThs"          , device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorVal7,  lTabMonitorVal7,  "Tmtr [degC]"  , "uiTmtr"         , device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVal8,  lTabMonitorVal8,  "Tint [degC]"  , "uiTint"         , device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorVal9,  lTabMonitorVal9,  "Fan1 [rps]"   , "uiFanSpeedRpm1" , device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVal10, lTabMonitorVal10, "Fan2 [rps]"   , "uiFanSpeedRpm2" , device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorVal11, lTabMonitorVal11, "Jstc1[bit]"   , "uiVjstc1"       , device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorVal12, lTabMonitorVal12, "Jstc2[bit]"   , "uiVjstc2"       , device.saMonitorReadBackValues[9].sValName),
            };

            //Init charts
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Items are the minute strings with " min" appended. The range handlers look up
                // sAxisXRangeInMinutes by SelectedIndex instead of parsing the item text, so both
                // lists must keep the same order.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Choosing index 1 raises the range handler, which sets uiChart1AxisXRange to 60 ×
                // 10 = 600 and passes it to SetSeriesLength; charts 2 and 3 below do the same.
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

            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    // Item 0 is "Off", and item k is saReadBackValues[k-1]. The selection handlers
                    // turn the index back into a series index with this offset.
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" raises the selection handler, which calls SetChartSeriesSource
                // with index -1 and false for this chart.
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
            // Placed in column 1, row 1 of the calibration grid, beside the canvas that spans both
            // rows in column 0. Added on the first Loaded only.
            if (calib == null)
            {
            calib = new ucCalibration_INV_08_12_24(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
            // Called on every Loaded, after the monitor interval combo has pushed its first value
            // into device.uiReadInterval.
            device.UpdateReadInterval();

            // ItemsSource is replaced on each Loaded, so this combo needs no Items.Count guard;
            // the choice goes back to index 0 each time. WriteSettings_new receives the position,
            // not the text.
            cbTabInfoUSEUnetwork.ItemsSource = device.sUsEuNetwrok;
            cbTabInfoUSEUnetwork.SelectedIndex = 0;

            if (cbTabInfoVoltageOutput.Items.Count == 0)
            foreach (Device_INV_08_12_24.Vouts v in device.saVouts)
            {
                // Each item is a nominal voltage. The Write Settings handler sends the selected
                // position, so the order of device.saVouts decides the value written.
                cbTabInfoVoltageOutput.Items.Add(v.uiNominalVoltage);
            }
            // Reset to the first entry on every Loaded, even when the items were already there.
            cbTabInfoVoltageOutput.SelectedIndex = 0;
        }
        #region Common Functions

        /// <summary>
        /// Paints debug status rectangle 0 red. Assigning Fill directly replaces the OneWay binding
        /// that StatusBit set on that rectangle.
        /// </summary>
        void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }
        #endregion


        #region Info tab

        /// <summary>
        /// Order is clear, then product id, firmware revision and hardware revision. Browse on the
        /// Upload tab runs the same sequence before it opens the file dialog.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ClearAllPsuData();
            device.ReadProductID();
            device.ReadFWrevision();
            device.ReadHWRevision();
        }
        #endregion
        
        /// <summary>
        /// Convert.ToByte accepts decimal text from 0 to 255. Empty, non-numeric or out-of-range
        /// text such as "300" throws; the exception is swallowed and the device keeps its previous
        /// address. Each keystroke that forms a valid number is applied at once, so typing "12"
        /// sends 1 and then 12.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                byte address = Convert.ToByte(tbtabInfoAddr.Text);
                device.SetAddressForGUI(address);
            }
            catch
            {
            }
        }
        #region Settings 

        /// <summary>
        /// Picks the log path with a save dialog. File.Create then makes the file, emptying it if
        /// it already exists, and the handle is closed straight away, so only the path is kept. The
        /// "Opening file..." line goes to the upload log box even when the dialog is cancelled.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog openFileDlg = new SaveFileDialog();
            openFileDlg.Title = "Open file";
            openFileDlg.Filter = "CSV files (*.csv)|*.csv" +
                "| XLS files (*.xlsx)|*.xlsx" +
                "| All files (*.*)|*.*";
            bool? result = openFileDlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                try
                {
                    File.Create(openFileDlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // This check runs after creation; both failures show the same message and leave
                // the path box unchanged.
                if (!File.Exists(openFileDlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                tbTabInfoLogFile.Text = openFileDlg.FileName;
            }
        }

        /// <summary>
        /// The logging state is held in the button text: "Enable Log" starts logging and any other
        /// text stops it. Starting needs an existing file, so a path must come from Browse or
        /// already exist on disk. While logging, the path box and Browse are disabled, so the path
        /// cannot change during a log. "CSV" is passed as the format whatever extension was chosen.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

            }
            else
            {
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }

        }

        /// <summary>
        /// vout is the combo position, not the voltage; an empty selection (-1) becomes 255 after
        /// the byte cast, and the network index -1 would likewise become 65535.
        /// </summary>
        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            byte vout = (byte)cbTabInfoVoltageOutput.SelectedIndex;
            device.WriteSettings_new( (ushort)cbTabInfoUSEUnetwork.SelectedIndex, (bool)cbTabInfoSettingsSaveToEeprom.IsChecked, vout);
        }


        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSettings_new();
        }


        #endregion

        #region Upload

        /// <summary>
        /// Sets the address and repeats the identity reads before the file dialog, so the product
        /// id and hardware revision that Upload compares are the ones read here. A new Bootloader
        /// replaces any earlier one and is given the read-back data. OpenHexFile parses the file
        /// and returns a log text, and Upload is enabled only when a chosen file parses.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            byte bAddr;
            // Unparsable text skips SetAddressForGUI, so the last address set stays in use.
            if (byte.TryParse(tbtabInfoAddr.Text, out bAddr))
            {
                device.SetAddressForGUI(bAddr);
            }
            device.ClearAllPsuData();
            device.ReadProductID();
            device.ReadFWrevision();
            device.ReadHWRevision();

            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Title = "Open file";
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            openFileDlg.Filter = "Hex files (*.hex)|*.hex" +
                "|All files (*.*)|*.*";
            bool? result = openFileDlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            string fileLog = "";
            bool bFileLoaded = false;
            // The broadcast flag is cleared just before the check below, so that branch runs
            // whenever a file was chosen.
            device.bBroadCastEnabled = false;

            if (result == true)
            {
                if(!device.bBroadCastEnabled)
                {                    
                    //create instance of bootloader object 
                    device.Bootloader = new Bootloader_INV_08_12_24();
                    device.Bootloader.loadedBindingData = device.DevReadBackData;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(openFileDlg.FileName, out fileLog))
                    {
                        bFileLoaded = true;
                        tbTabUploadBrowse.Text = openFileDlg.FileName;

                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(fileLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                
            }
            // Communication is turned back on whether or not a file was chosen.
            device.EnableCommunication();
            if (result == true)
            {
                // A failed parse disables Upload. The bootloader holding any earlier file has
                // already been replaced, so nothing older is left to send.
                btnTabUploadUpload.IsEnabled = bFileLoaded;
            }
        }

        /// <summary>
        /// Compares the product id parsed from the hex file with the one read from the unit;
        /// EnableCommunication runs first. A stored id of 0 counts as a pass. On a mismatch, a
        /// master licence may confirm and continue, and any other licence is stopped. It needs the
        /// device.Bootloader created by Browse.
        /// </summary>
        private bool testProductIDBeforeUpload()
        {
            device.EnableCommunication();

            if(device.DevReadBackData.uiProductID == 0)
            {
                return true; //read failure can be ignored, as it caused by ack timeout since it is not present 
            }

            if (device.Bootloader.iFWProductID != device.DevReadBackData.uiProductID)
            {
                if (License.isMasterLicense)
                {
                    if (MessageBox.Show("Firmware file product ID does not match PSU product ID, would you like continue ? You can temporary make your device non-functional ", "Product ID does not match", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Firmware file product ID does not match PSU product ID, operation will be stopped ? You can temporary make your device non-functional ", "Product ID does not match", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same pattern as the product id check, for the hardware revision. A master licence that
        /// answers No also re-enables Browse here, which the caller then does again.
        /// </summary>
        private bool testHWRevBeforeUpload()
        {
            device.EnableCommunication();

            if (device.DevReadBackData.bHW_HWRevision == 0) //read failure can be ignored, as it caused by ack timeout since it is not present 
            {
                return true;
            }

            if (device.Bootloader.iFWHWRevFW != device.DevReadBackData.bHW_HWRevision)
            {
                if (License.isMasterLicense)
                {
                    if (MessageBox.Show("Are you going to write firmware with differnet HW Revision , Continue ? ", "HW Revision Difference Found", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        return true;
                    }
                    btnTabUploadBrowse.IsEnabled = true;
                    return false;
                }
                else
                {
                    MessageBox.Show("You are going to write firmware with different HW revision as the device HW revision is. You can permanently damage the device. " + Environment.NewLine +
                        "Action is stopped, please do use correct firmware.", "HW Revision Difference Found", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

            }
            return true;
        }
            
        /// <summary>
        /// Checks run in this order: serial connection, product id, hardware revision, an extra
        /// warning when both ids read 0, and a final confirmation. Any failed check or No
        /// re-enables only Browse. Upload stays disabled, including after the upload starts, so
        /// each attempt needs a new Browse.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!GARDEREX_Library.COM.Connected)
            {

                MessageBox.Show("You are not connected , Please Do Connect Power Supply Unit , Do choose right comport and baudrate, and press Connect button");
                return;
            }

            btnTabUploadUpload.IsEnabled = false;
            btnTabUploadBrowse.IsEnabled = false;

            if (!testProductIDBeforeUpload())
            {
                btnTabUploadBrowse.IsEnabled = true;
                return;
            }

            if (!testHWRevBeforeUpload())
            {
                btnTabUploadBrowse.IsEnabled = true;
                return;
            }

            // With both ids at 0 the two checks above treated them as read failures and passed, so
            // this prompt is the only warning that case gets.
            if ((device.DevReadBackData.bHW_HWRevision == 0) && (device.DevReadBackData.uiProductID == 0))
            {
                if (MessageBox.Show("No HW Revision and Product ID was found, Power Supply Unit cannot be recognized. " + Environment.NewLine +
                "Uploading FW with different HW revision can potentionaly damage your Power Supply Unit ! " + Environment.NewLine + Environment.NewLine + "Do you want to continue ?", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    btnTabUploadBrowse.IsEnabled = true;
                    return;
                }
            }

            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine +
                "All communication with unit will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                //Stop all communication with connected devices
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    // Every device in DeviceManager.DevList is stopped, and the shared transmit
                    // buffer is reset inside the loop, once for each device stopped.
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                // Blocks the UI thread for 100 ms after stopping everything, before only this
                // device's communication is turned back on.
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {

                    // The bootloader writes progress to the log box and the progress bar and is
                    // given the Break button. Upload passes mode 0, while Back-Up, Restore and
                    // Hold pass 1, 2 and 3.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr, 0);
                }
            }
            btnTabUploadBrowse.IsEnabled = true;
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// BreakUpload is called only while the broadcast flag is clear, which each upload path
        /// sets before starting; the flag is then cleared again.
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
        /// Same stop-all and 100 ms wait as Upload, but with a fresh bootloader, no hex file, no id
        /// checks and mode 2.
        /// </summary>
        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                //Stop all communication with connected devices
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.Bootloader = new Bootloader_INV_08_12_24();
                device.bBroadCastEnabled = false;
                if (!device.bBroadCastEnabled)
                {

                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr, 2);
                }
            }
        }

        /// <summary>
        /// Same sequence as Restore, with mode 1.
        /// </summary>
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                //Stop all communication with connected devices
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();
                device.Bootloader = new Bootloader_INV_08_12_24();
                device.bBroadCastEnabled = false;
                if (!device.bBroadCastEnabled)
                {

                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr, 1);
                }
            }
        }

        /// <summary>
        /// Same sequence as Restore with mode 3, but it runs with no confirmation prompt.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
                //Stop all communication with connected devices
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.Bootloader = new Bootloader_INV_08_12_24();
                device.bBroadCastEnabled = false;
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr, 3);
                }
        }

        #endregion

        #region Calibration

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Every row is parsed before anything is sent, so one bad entry writes nothing. For
        /// example, "70000" or an empty box fails ushort.TryParse, the message names that row's
        /// label, and the write loop never runs. Row i is written to calibration index i.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] uiaCalibVals = new ushort[saCalibrationVals.Length];
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                if (!ushort.TryParse(saCalibrationVals[i].tbValue.Text, out uiaCalibVals[i]))
                {
                    MessageBox.Show("Invalid calibration value: " + saCalibrationVals[i].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // Write all calib const
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Write SetVal
                device.WriteCalibrationConst((ushort)i, uiaCalibVals[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends the built-in defaults from the CalibrationVal structs, row i to index i. The
        /// default text boxes are not parsed, so typing in them has no effect here.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Write SetVal
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The returned value sets the label: true shows "Disable Calibration Mode" and false shows
        /// "Enable Calibration Mode", so the text follows the call's result rather than a local
        /// toggle.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode())
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else
            {
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
        }

        /// <summary>
        /// Shared by the sixteen per-row Write buttons. uiIdx is both the row used for the error
        /// label and the calibration index sent. Non-numeric text or values outside 0 to 65535 show
        /// the message and write nothing.
        /// </summary>
        private void WriteCalibVal(ushort uiIdx, string sText)
        {
            ushort uiVal;
            if (!ushort.TryParse(sText, out uiVal))
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[uiIdx].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            device.WriteCalibrationConst(uiIdx, uiVal);
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each per-row button passes its own row number and that row's value box; row 0 is "Vin
        /// L12 Gain", with default 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(0, tbTabCalibrationCalibVal0.Text);
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(1, tbTabCalibrationCalibVal1.Text);
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(2, tbTabCalibrationCalibVal2.Text);
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(3, tbTabCalibrationCalibVal3.Text);
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(4, tbTabCalibrationCalibVal4.Text);
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(5, tbTabCalibrationCalibVal5.Text);
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationCalibVal6.Text);
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(7, tbTabCalibrationCalibVal7.Text);
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(8, tbTabCalibrationCalibVal8.Text);
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(9, tbTabCalibrationCalibVal9.Text);
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(10, tbTabCalibrationCalibVal10.Text);
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(11, tbTabCalibrationCalibVal11.Text);
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(12, tbTabCalibrationCalibVal12.Text);
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(13, tbTabCalibrationCalibVal13.Text);
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(14, tbTabCalibrationCalibVal14.Text);
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(15, tbTabCalibrationCalibVal15.Text);
        }

        #endregion

        #region EEPROM
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        #endregion

        #region Monitor

        /// <summary>
        /// Clears the broadcast flag, then returns without a message if serial communication is
        /// disabled; otherwise ReadBackEnable toggles reading.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            if (!GARDEREX_Library.SerialCom.bSerialComEnabled) return;
            ReadBackEnable();
        }

        private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the device's read interval from the selected item and copies it to the debug combo.
        /// That raises the debug handler, which sets this combo to the same item, so no further
        /// change event follows. Convert.ToUInt16 returns 0 for a null item; an item it cannot
        /// convert throws, and the catch clears the interval and stops endless reading.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                // On the first Loaded this runs before the axis-range combos are filled, so the
                // spans passed are still 0; the range handlers later send 600 for each chart.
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
        #endregion

        #region Eeprom

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // ReadEeprom runs on the UI thread, so the wait cursor covers the whole read and the
            // arrow returns only after it finishes.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // A checked CustomerOnly radio passes true. The boolean result chooses between the
            // success message and the invalid-data message.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens an edit dialog for a double-clicked EEPROM row. ContainerFromElement walks up from
        /// the clicked element to its row container; clicks on headers or empty space find none and
        /// return.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;

            // Get the original element that raised the MouseDoubleClick
            DependencyObject obj = e.OriginalSource as DependencyObject;

            // If any of these are undefined then we cannot
            // identify any data item.
            if (itemsControl == null || obj == null)
            {
                return;
            }

            // Finds the item in the Listview control on which has been double clicked
            DependencyObject item = ItemsControl.ContainerFromElement(
                                              sender as ItemsControl,
                                              e.OriginalSource as DependencyObject);

            // If no item container is found there is nothing to edit
            if (item == null || item == DependencyProperty.UnsetValue)
            {
                return;
            }

            // ItemFromContainer returns the data item of the container,
            // so we need to check it's not null
            if (itemsControl.ItemContainerGenerator.ItemFromContainer(item) != null)
            {
                // The row edited is SelectedIndex, not the container found above; at -1 nothing
                // opens. The selection is cleared before the dialog so the saved index is the only
                // reference to the row.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    short index = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;
                    

                    // The dialog gets the row's address and its value as decimal, hex and ASCII
                    // text; only its decimal box is read back.
                    winEepromDataChange window = new winEepromDataChange(device.EepromData.EepromContent[index].sAddress, 
                                            device.EepromData.EepromContent[index].sValDec, 
                                            device.EepromData.EepromContent[index].sValHex, 
                                            device.EepromData.EepromContent[index].sValAscii);
                    // Left and Top come from the mouse position measured relative to the main
                    // window.
                    window.Left =  Mouse.GetPosition(Application.Current.MainWindow).X;
                    window.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                    if (window.ShowDialog()==true)
                    {
                        // Convert.ToByte accepts only 0–255 decimal text; anything else shows a
                        // warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(window.tbDec.Text), (byte)index);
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
        /// File.Create empties an existing file before the export writes to it. The try and the
        /// existence check cover a create that throws and a file missing afterwards. A false result
        /// from ExportEepromTable shows the format checklist.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog openFileDlg = new SaveFileDialog();

            openFileDlg.Title = "Save file";
            openFileDlg.Filter = "CSV files (*.csv)|*.csv";
                
            if ((bool)openFileDlg.ShowDialog())
            {
                try
                {
                    File.Create(openFileDlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(openFileDlg.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (device.ExportEepromTable(openFileDlg.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" +
                        Environment.NewLine + " - Check if file is not used by another process"+
                        Environment.NewLine + " - Check CSV file format "+
                        Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" +
                        Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The file must exist and the user must confirm before ImportEepromTable reloads the
        /// table. A No returns without calling the import.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Title = "Open file";
            openFileDlg.Filter = "CSV files (*.csv)|*.csv";

            if ((bool)openFileDlg.ShowDialog())
            {
                if (!File.Exists(openFileDlg.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDlg.FileName))
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" +
                            Environment.NewLine + " - Check if file is not used by another process"+
                            Environment.NewLine + " - Check CSV file format "+
                            Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" +
                            Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Mirror of the monitor interval handler. Setting the monitor combo's item raises that
        /// handler, which also refreshes the three series lengths.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }


        /// <summary>
        /// Unlike the Monitor tab's Read button, this one neither checks the serial flag nor clears
        /// the broadcast flag before toggling.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }
        #endregion

        #region Debug Functions


        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }


        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }


        /// <summary>
        /// Packs eight checkboxes into one byte, box n into bit n. Convert.ToByte gives 1 for a
        /// checked box and 0 for an unchecked or null one; for example, boxes 0 and 3 checked give
        /// 0b00001001 = 9.
        /// </summary>
        private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
        {
            byte debugWord = 0;
            debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked)) & 0x01);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked)) & 0x01) << 1);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked)) & 0x01) << 2);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked)) & 0x01) << 3);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked)) & 0x01) << 4);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked)) & 0x01) << 5);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked)) & 0x01) << 6);
            debugWord |= (byte)(((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked)) & 0x01) << 7);
            device.setDebugWord(debugWord);
        }

        #endregion

        /// <summary>
        /// Toggles continuous reading, deciding by the button texts, which both tabs keep equal.
        /// Starting copies the monitor interval into the debug combo, sets endless reading and the
        /// interval, switches both buttons to "Stop", refreshes the series lengths and disables the
        /// log button. Stopping calls ReadDeviceDataStop and restores "Read" and the log button.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    // A non-numeric interval text throws here; the catch clears the interval and
                    // endless flag, resets both buttons and clears the binding data.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                // ReadDeviceData is called after the catch as well. A false return shows the
                // disconnected message and restores the Read state and the log button.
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
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        #region Utility Functions

        /// <summary>
        /// Sets the index now and again from a dispatcher item at Render priority. That item runs
        /// after the current handler returns, so a selection change made in between is replaced by
        /// bIdx.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// A SelectedIndex of -1 (no tab) comes back as 255 after the byte cast.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
            
        }

        /// <summary>
        /// Invoke blocks until the empty delegate runs at Background priority, which is below
        /// Render and Input, so queued work at those priorities is processed first.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Scrolls the X window when the sample count passes the current maximum: the maximum
        /// becomes the count and the minimum trails it by the span of the current range choice.
        /// With "10 min" (600) and a count of 601, the axis shows 1 to 601. The Y maximum only
        /// grows, to 1.2 times a new peak, so a peak of 50 gives 60; selecting a series resets it
        /// to 10.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)((60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same scrolling and Y growth as UpdateChart1Axis, using chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)((60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same scrolling and Y growth as UpdateChart1Axis, using chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)((60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Sets the Y axis Maximum back to null, which lets the charting toolkit size that axis
        /// automatically until UpdateChart1Axis sets a value again.
        /// </summary>
        public void Chart1Init()
        {
            (((chartTabMonitorChart1.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries)).DependentRangeAxis as System.Windows.Controls.DataVisualization.Charting.LinearAxis).Maximum =null;
        }
        public void Chart2Init()
        {
            (((chartTabMonitorChart2.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries)).DependentRangeAxis as System.Windows.Controls.DataVisualization.Charting.LinearAxis).Maximum = null;
        }
        public void Chart3Init()
        {
            (((chartTabMonitorChart3.Series[0] as System.Windows.Controls.DataVisualization.Charting.LineSeries)).DependentRangeAxis as System.Windows.Controls.DataVisualization.Charting.LinearAxis).Maximum = null;
        }
        /// <summary>
        /// Item k &gt; 0 enables series index k-1, resets the X window to 0 through the span,
        /// titles the Y axis with that value's label and starts the Y maximum at 10. For example,
        /// item 9 selects saReadBackValues[8], "Fan1 [rps]". Item 0, "Off", sends -1 with false and
        /// clears the title.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(cbTabMonitorChart1Selection.SelectedIndex>0)
            {
                // In this branch SelectedIndex-1 is at least 0, so the byte cast keeps its value;
                // the Off branch casts to short to carry -1.
                device.SetChartSeriesSource(1,(byte)(cbTabMonitorChart1Selection.SelectedIndex-1),true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
               
            }
            else
            {
                device.SetChartSeriesSource(1,(short)(cbTabMonitorChart1Selection.SelectedIndex-1),false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // A full garbage collection runs on every selection change, including a change to
            // "Off".
            System.GC.Collect();
        }

        /// <summary>
        /// Same as the chart 1 selection handler, for chart 2's series, axes and span.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (byte)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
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
            System.GC.Collect();
        }

        /// <summary>
        /// Same as the chart 1 selection handler, for chart 3's series, axes and span.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (byte)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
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
            System.GC.Collect();
        }

        /// <summary>
        /// The span is 60 × minutes, so index 3 ("60") gives 3600. The X maximum becomes the
        /// current minimum plus the span, and the series length follows. A SelectedIndex of -1,
        /// such as after the items are cleared, is ignored.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(cbTabMonitorChart1AxisXRange.SelectedIndex>-1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same span calculation as chart 1, for chart 2.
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
        /// Same span calculation as chart 1, for chart 3.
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

        #endregion

        private void btnUndervoltagecmdUp_Click(object sender, RoutedEventArgs e)
        {
            // Passes true; the Down button passes false to the same device call.
            device.SetCunterVoltage(true);
        }

        private void btnUndervoltagecmdDown_Click(object sender, RoutedEventArgs e)
        {
            device.SetCunterVoltage(false);
        }

        private void btnCLPMLevelUp_Click(object sender, RoutedEventArgs e)
        {
            // Passes true; the Down button passes false to SetCLPMLevel.
            device.SetCLPMLevel(true);
        }

        private void CLPMLevelDown_Click(object sender, RoutedEventArgs e)
        {
            device.SetCLPMLevel(false);
        }

        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// A comma is accepted as the decimal point, and parsing uses the invariant culture. 0, or
        /// any value from 10 to 22, is stored as typed; anything else stores 10.5. For example,
        /// "12,5" stores 12.5, "25" stores 10.5, and empty text fails to parse, leaving 0, which is
        /// stored.
        /// </summary>
        private void tbUnderVoltage_TextChanged(object sender, TextChangedEventArgs e)
        {
            double ret = 0;
            double.TryParse(tbUnderVoltage.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out ret);
            if ((ret >= 10 && ret <= 22) || ret == 0)
            {
                device.DevReadBackData.CunderVoltage = ret;
            }
            else
            {
                device.DevReadBackData.CunderVoltage = ret = 10.5; // set default on value error.
            }
        }

        /// <summary>
        /// Whole numbers only. "45" stores 45, while "70" or any other value outside 30 to 60
        /// stores 40. Text that ushort.TryParse rejects, such as "12,5" (turned into "12.5"), "-5"
        /// or empty text, leaves 0, which is stored.
        /// </summary>
        private void tbLPMVoltage_TextChanged(object sender, TextChangedEventArgs e)
        {
            ushort ret = 0;
            ushort.TryParse(tbLPMVoltage.Text.Replace(',', '.'), out ret);
            if ((ret >= 30 && ret <= 60) || ret == 0)
            {
                device.DevReadBackData.CLPMLevel = ret;
            }
            else
            {
                device.DevReadBackData.CLPMLevel = 40; // set default on value error.
            }
        }

        private void btnVersionInfo_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
