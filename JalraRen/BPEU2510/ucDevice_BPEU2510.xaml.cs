/*
 * Provides the WPF panel for one Device_BPEU2510. It binds the monitor, debug, calibration and
 * EEPROM views to the device's read-back data, and turns button, slider and combo box actions into
 * calls on the device object. On Loaded it runs Initialize to set data contexts and chart sources,
 * then builds arrays of StatusBit, ReadBackValue and CalibrationVal entries whose constructors
 * attach labels and bindings to named controls. The reading state is held in the captions of the
 * Read/Stop buttons, which ReadBackEnable checks and switches, and the monitor and debug tabs
 * mirror each other's read interval and PWM slider. The four firmware handlers stop every device
 * in DeviceManager.DevList, re-enable this one and hand UI controls to the bootloader before
 * starting it.
 */
using ZennoTec;
using MelroLio;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using WPFDL;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Interaction logic for ucDevice_BPEU2510.xaml
    /// </summary>
    public partial class ucDevice_BPEU2510 : UserControl
    {
        // Device own variables
        public Device_BPEU2510 device;

        // Calibration control object
        public ucCalibration_BPEU2510 calib;
        /// <summary>
        /// Chart X spans in seconds, set to 60 times the chosen minutes by the axis-range handlers
        /// (10 min → 600). They stay 0 until a range is chosen; Loaded selects index 1 on each
        /// range list the first time it fills them.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;
        /// <summary>
        /// Minute choices for the X-range lists, in list order. The range handlers parse the chosen
        /// entry with Convert.ToUInt16 and cast 60 times it to ushort, so entries must be numeric
        /// and at most 1092; 1093 × 60 = 65580 would wrap to 44.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// Named flags passed to StatusBit in its inverted and fault positions. STATUS_INVERTED and
        /// STATUS_FAULT are both true and the other two are both false, so only the argument
        /// position decides what a value means.
        /// </summary>
        Boolean STATUS_INVERTED = true;
        Boolean STATUS_FAULT = true;
        Boolean STATUS_NOT_INVERTED = false;
        Boolean STATUS_ONOFF = false;

        // Structure of status bit
        struct StatusBit
        {
            /// <summary>
            /// Holds one indicator: the rectangle whose fill shows the bit, its label, and the
            /// binding created for it.
            /// </summary>
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// Picks one of four converters from the two flags: fault and not inverted →
            /// StatusToColor, fault and inverted → StatusToColorInverted, and the two on/off
            /// converters in the same way. The binding is set on the rectangle inside the
            /// constructor, so copying the struct into an array does not affect the display.
            /// </summary>
            public StatusBit(Rectangle _recBit,
                             Label _lBit,
                             string _sLabel,
                             bool _bLogicInverted,
                             bool _bFaultbit,
                             string _sBindingSource,
                             byte _bBitIdx)
            {
                //Assign and init
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                //Create binding
                bind = new Binding();

                // If it is fault bit, assign fault converter
                if (_bFaultbit == true)
                {
                    // If status is not inverted, use norml fault
                    if (_bLogicInverted == false)
                        bind.Converter = new StatusToColor();      // Create converter
                    else
                        bind.Converter = new StatusToColorInverted();    // Create converter
                }
                // It is not fault bit...
                else
                {
                    // If status is not inverted
                    if (_bLogicInverted == false)
                        bind.Converter = new StatusOnOffToColor();      // Create converter
                    else
                        bind.Converter = new StatusOnOffToColorInverted();    // Create converter
                }

                // The path has no Source, so it resolves against the inherited DataContext, which
                // Initialize sets on the tab control to device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);          // Source
                 // The bit number reaches the converter as a string, e.g. index 9 becomes "9". The
                 // converter decides how that selects a bit.
                 bind.ConverterParameter = _bBitIdx.ToString();         // Mask
                bind.Mode = BindingMode.OneWay;                         // Mode
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;     // On change

                // SetBinding replaces any earlier binding on Fill. Rebuilding the arrays on a
                // later Loaded therefore rebinds the same rectangles instead of stacking bindings.
                recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        /// <summary>
        /// Filled in Loaded. The debug and monitor sets both read bits 0 to 15 of uiShutdownWord,
        /// each with its own labels and flags.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;

        // Structure of read back value
        struct ReadBackValue
        {
            // UI elements for monitoring
            public TextBox tbVal;
            public Label lVal;
                        
            // Measured value name from device sctructure 
            public string sValueName;
            
            // Binding
            public Binding bind;

            // For chart
            public string sLabel;

            // Initialize
            public ReadBackValue(TextBox _tbVal,
                                 Label _lVal,
                                 string _sLabel,
                                 string _sBindingSource,
                                 string _sValueName
                )
            {
                //Assign and init
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;

                // The label text is kept a second time so the chart selection handlers can use it
                // as the Y axis title, e.g. "Vin [V]" for list position 3.
                sLabel = _sLabel;
                // Device-side value name that the chart selection lists display after "Off".
                sValueName = _sValueName;
               
                // Alloc binding
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);   // Source
                bind.Mode = BindingMode.OneWay;                         // Mode
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;     // On change

                // One-way binding: the text box shows the read-back value, and edits typed into it
                // are not sent back to the source.
                _tbVal.SetBinding(TextBox.TextProperty, bind);     // Bind to TextBox
            }
        }
        ReadBackValue[] saReadBackValues;


        /// <summary>
        /// Pairs an editable constant box with a box that shows the built-in default. The entry's
        /// position in saCalibrationVals is the constant index sent to the device.
        /// </summary>
        public struct CalibrationVal
        {
            // UI elements for monitoring
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            /// <summary>
            /// This is the value the Write Default handler sends. That handler reads this field,
            /// not the text of tbDefaultValue, so editing that box changes nothing that is sent.
            /// </summary>
            public ushort uiDefaultValue;


            public CalibrationVal(TextBox _tbDefaultValue,ushort _uiDefaultValue, TextBox _tbValue,  Label _lValue, string _sLabel)
            {
                //Assign and init
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;

                // The default is shown once, at construction; later edits of the box do not change
                // uiDefaultValue.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        /// <summary>
        /// Sixteen entries, index 0 to 15, matching the per-constant write buttons and the loops in
        /// the write-all and write-default handlers.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        // Status bits
        StatusBit[] saCalibrationStatusBits;


        /// <summary>
        /// Leaves device null. Initialize and the Loaded handler dereference device, so a device
        /// must be assigned before this form of the control loads.
        /// </summary>
        public ucDevice_BPEU2510()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address box is filled from the stored device's bDevAddr.
        /// </summary>
        public ucDevice_BPEU2510(Device_BPEU2510 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license, the EEPROM write, import and export buttons and both
            // write-target radio buttons are hidden. Hidden still keeps their layout space.
            if (License.isMasterLicense == false)
            {
                // Eeprom
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the data contexts and chart item sources. Loaded calls it on every load, so these
        /// are reassigned each time the control enters the tree.
        /// </summary>
        public void Initialize()
        {
            // Do binding for tab mointor elements
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Show and hide tabs depending on device type
            tabiInfo.Visibility = Visibility.Visible;
            tabiMonitor.Visibility = Visibility.Visible;
            tabiDebug.Visibility = Visibility.Visible;
            tabiEEPROM.Visibility = Visibility.Visible;
            tabiCalibration.Visibility = Visibility.Visible;
            tabiUpload.Visibility = Visibility.Visible;

            // Remove background from tab control
            tcDeviceControlTabs.Background = null;

            // Do binding fro eeprom tab
            lvTabEepromEepromData.DataContext = device.EepromData;

            //[0] - Vout       Tri 15   [Y axis][1]
            //[1] - Iout       TPursca  [Y axis][2]
            //[2] - Vin        [Y axis] [Y axis][3]
            //[3] - Vmtr       Tri 18   [3]
            //[4] - Tamb       Tri 11   [8]
            //[5] - Ths        Tri 12   [9]
            //[6] - Tmtr       -        [-]
            //[7] - Tint       -        [-]
            //[8] - Fan rpm1   -        [-]
            //[9] - Fan rpm2   -        [-]
            //[10]- Vjstc1     Tri 15   [11]
            //[11]- Vjstc2     Tri 15   [12]

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Each of the six tabs is selected once, in order. The final assignment returns to the
            // first tab, which is the tab the user sees when loading ends.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree. The Count checks
        /// on the lists and the null check on calib keep them from being filled or added twice.
        /// Steps without such a check run again.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize is the first step on each load. The lists below are filled only while
            // they are empty, but the indicator arrays and bindings are rebuilt every time.
            Initialize();
            BitmapImage bmp = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_bpeu2509);

            imgTabInfoDeviceImage.Source = bmp;

            // Read intervals come from device.GetReadIntervals in its order. The list is filled
            // only while it is empty.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // The selection is set on every pass, but it only changes on the first pass, from
                // -1 to 0.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }
            // Dodat u debug tab read interval
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            //
            // Init status bits
            //
            //
           
            saDebugStatusBits = new StatusBit[]
            {
                //Normal Statuses
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "CW Switch ",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "CCW Switch ",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Enable Motor",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "CW read",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "CCW read",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "Contactor",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "Joystick1",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "Joystick2",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",7),
                //Fault
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "Fan FailFail ",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "Input UV ",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "Output OV",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "Motor OC",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "Switch Error",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "Driver OTP",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "Motor OTP",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "Fail",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",15)
            };

            // The debug set above and this set both read bits 0 to 15 of uiShutdownWord. Here,
            // bits 8 to 15 all use inverted fault colouring. In the debug set, bit 8 uses the
            // on/off converter and bits 9 to 15 use the inverted fault one. Bits 0 to 7 use the
            // plain on/off converter in both sets.
            saStatusBits = new StatusBit[]
            {
                //Normal Statuses
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "CW Switch ",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "CCW Switch ",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable Motor",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "CW read",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "CCW read",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Contactor",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "Joystick1",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "Joystick2",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiShutdownWord",7),
                //Fault
                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Fan Fail ",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "Motor OTP",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",9),
                new StatusBit(recTabMonitorStatusBit10, lTabMonitorStatusBit10, "Driver OVP",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",10),
                new StatusBit(recTabMonitorStatusBit11, lTabMonitorStatusBit11, "Switch Error",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",11),
                new StatusBit(recTabMonitorStatusBit12, lTabMonitorStatusBit12, "Motor OC",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",12),
                new StatusBit(recTabMonitorStatusBit13, lTabMonitorStatusBit13, "Input OV",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",13),
                new StatusBit(recTabMonitorStatusBit14, lTabMonitorStatusBit14, "Input UV",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",14),
                new StatusBit(recTabMonitorStatusBit15, lTabMonitorStatusBit15, "Fail",STATUS_INVERTED,STATUS_FAULT,"uiShutdownWord",15)
            };
            
            // Twelve error indicators on uiErrorIndicator1 use bits 0 to 3 and 8 to 15; bits 4 to
            // 7 have no indicator. Every entry uses the inverted fault converter.
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit0, lTabMonitorErrorBit0,"Termistor Fault",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",0),
                new StatusBit(recTabMonitorErrorBit1, lTabMonitorErrorBit1,"Motor error",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",1),
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2,"Fan Fail1",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3,"Fan Fail2",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4,"Joystick1 Fault",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",8),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5,"Joystick2 Fault ",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",9),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6,"Tamb OT",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",10),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7,"Ths OT",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",11),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8,"Tpin OT",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",12),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9,"Comparator SC",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",13),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10,"I2C Fault",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",14),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11,"Eeprom CRC Fault",STATUS_INVERTED,STATUS_FAULT,"uiErrorIndicator1",15)

            };


            //
            // Alloc calibration values
            //
            //
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0,32768,tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0,"Vin L12 Gain"),     // 0
                new CalibrationVal(tbTabCalibrationCalibValDefault1,32768,tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1,"Vin L23 Gain"),     // 1
                new CalibrationVal(tbTabCalibrationCalibValDefault2,32768,tbTabCalibrationCalibVal2,lTabCalibrationCalibVal2,"Vin L31 Gain"),     // 2
                new CalibrationVal(tbTabCalibrationCalibValDefault3,600,tbTabCalibrationCalibVal3,lTabCalibrationCalibVal3,"Pwm Iprim"),           // 3
                new CalibrationVal(tbTabCalibrationCalibValDefault4,32768,tbTabCalibrationCalibVal4,lTabCalibrationCalibVal4,"Vout Set Gain1"),    // 4
                new CalibrationVal(tbTabCalibrationCalibValDefault5,0,tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5,"Vout Set Offset1"),      // 5
                new CalibrationVal(tbTabCalibrationCalibValDefault6,32768,tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6,"Vint Gain"),          // 6
                new CalibrationVal(tbTabCalibrationCalibValDefault7,0,tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7,"Vint Offset"),            // 7
                new CalibrationVal(tbTabCalibrationCalibValDefault8,32768,tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8,"Vout Gain"),          // 8
                new CalibrationVal(tbTabCalibrationCalibValDefault9,0,tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9,"Vout Offset"),            // 9
                new CalibrationVal(tbTabCalibrationCalibValDefault10,32768,tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10,"Iout Gain"),        // 10
                new CalibrationVal(tbTabCalibrationCalibValDefault11,0,tbTabCalibrationCalibVal11,lTabCalibrationCalibVal11,"Iout Offset"),          // 11
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500,tbTabCalibrationCalibVal12,lTabCalibrationCalibVal12,"Iout PWM"),         // 12
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000,tbTabCalibrationCalibVal13,lTabCalibrationCalibVal13,"Vout PWM"),        // 13
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14,"Vout Set Gain2"), // 14
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15,lTabCalibrationCalibVal15,"Vout Set Offset2")   // 15

            };

            //
            // Status Bits
            //
            saCalibrationStatusBits = new StatusBit[]
            {
               // Calibration Enabled bit
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled",STATUS_NOT_INVERTED,STATUS_ONOFF,"uiaDebugStatusWords",62)
               
            };


            // The chart selection lists show these entries in this order after "Off". The chart
            // handlers pass the list position minus one to SetChartSeriesSource and use it to pick
            // the Y axis title, so each position is the index of its device value.
            saReadBackValues = new ReadBackValue[]
            {
                // Monitor controls              Chart     Binding source
                new ReadBackValue(tbTabMonitorVal1,lTabMonitorVal1,  "Vout [V]"      ,"uiVout",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVal2,lTabMonitorVal2,  "Iout [A]"      ,"uiIout",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVal3,lTabMonitorVal3,  "Vin [V]"       ,"uiVin",device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorVal4,lTabMonitorVal4,  "Vmtr [V]"     ,"uiVmtr",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorVal5,lTabMonitorVal5,  "Tamb [degC]"   ,"uiTamb",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorVal6,lTabMonitorVal6,  "Ths [degC]"    ,"uiThs",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorVal7,lTabMonitorVal7,  "Tmtr [degC]"   ,"uiTmtr",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVal8,lTabMonitorVal8,  "Tint [degC]"   ,"uiTint",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorVal11,lTabMonitorVal11,"Jstc1[bit]"    ,"uiVjstc1",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorVal12,lTabMonitorVal12,"Jstc2[bit]"    ,"uiVjstc2",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVal9,lTabMonitorVal9,  "Fan1 [rps]"    ,"uiFanSpeedRpm1",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVal10,lTabMonitorVal10,"Fan2 [rps]"    ,"uiFanSpeedRpm2",device.saMonitorReadBackValues[11].sValName)
            };


            // Print labels in chart selection for axis X
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Builds "1 min", "10 min", "30 min" and "60 min" from sAxisXRangeInMinutes, so
                // each list position equals its array index. The range handlers and
                // UpdateChart1Axis rely on that.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                // Index 1 selects 10 minutes. The range selection handler then sets
                // uiChart1AxisXRange to 600 and resizes the device series.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Position 0 is "Off". Position n ≥ 1 stands for saReadBackValues[n − 1], a mapping
            // the chart selection handlers undo by subtracting one.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" first means a chart shows nothing until the user picks a value.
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


            // Temporary
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration sub-control is created and added to gTabCalibration only once. A
            // later Loaded finds calib already set and skips this block.
            if (calib == null)
            {
                calib = new ucCalibration_BPEU2510(this);
                // The sub-control is placed at column 1, row 1 of the calibration tab's grid.
                Grid.SetColumn(calib, 1);
                Grid.SetRow(calib, 1);

                gTabCalibration.Children.Add(calib);
            }

            device.UpdateReadInterval();


            // Communication interface parameter
            cbTabInfoInputInterface.ItemsSource = device.sCommunicationIterface;
            // These four settings lists take their entries from the device. They are reset to the
            // first entry on every Loaded, so an earlier selection is not kept across reloads.
            cbTabInfoInputInterface.SelectedIndex = 0;

            // Can bus speed parameter
            cbTabInfoCANBusSpeedSet.ItemsSource = device.sCommunicationCANSpeed;
            cbTabInfoCANBusSpeedSet.SelectedIndex = 0;

            // Temperature sensor selection list parameter
            cbTabInfoTempSensorSelection.ItemsSource = device.sTempSensorList;
            cbTabInfoTempSensorSelection.SelectedIndex = 0;

            cbTabInfoExtendedMessages.ItemsSource = device.sExtendedMessagesModeList;
            cbTabInfoExtendedMessages.SelectedIndex = 0;
         }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Convert.ToByte accepts only 0 to 255. Text such as "300" (overflow), "" or "1a"
                // (format) throws, the exception is ignored, and the device address stays as it
                // was.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog lets the user name a new log file. Its result only fills the path box;
            // logging starts from btnTabInfoEnableLog_Click.
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            bool? result = ofd.ShowDialog();
            // The message goes to the upload tab's log box. It is appended before the dialog
            // result is checked, so it also appears on cancel.
            tbTabUploadStatusLog.AppendText(@"Opening file...");

            if (result == true)
            {
               
                try
                {
                    // File.Create makes the file, or truncates an existing one to zero length.
                    // Close releases the handle at once so the file is not left open.
                    System.IO.File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (System.IO.File.Exists(ofd.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                tbTabInfoLogFile.Text = ofd.FileName;
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the logging state: "Enable Log" means logging is off. Any
            // other caption takes the disable branch, so the captions set below must stay in step
            // with this comparison.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Check if file exists
                if (System.IO.File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    // Enable logging
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    // Change button text
                    btnTabInfoEnableLog.Content = "Disable Log";

                    // Disable report name
                    tbTabInfoLogFile.IsEnabled = false;

                    // Change button tooltip
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";

                    // Change Label text
                    lTabInfoLogEnabled.Content = "Logging enabled...";

                    // Disable button browse
                    btnTabInfoLogFileBrowse.IsEnabled = false;

                }
                else
                {
                    // Only a path that already exists is accepted, such as one created through the
                    // browse button.
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                // Disable logging
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");

                // Change button text
                btnTabInfoEnableLog.Content = "Enable Log";

                // Enable report name
                tbTabInfoLogFile.IsEnabled = true;

                // Change button tooltip
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";

                // Change Label text
                lTabInfoLogEnabled.Content = "Logging disabled...";

                // Disable button browse
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        // InputInterface, Speed, TempSensor
        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            // Arguments go in this order: interface, CAN speed, extended messages, temperature
            // sensor, each as its list's selected index. An empty selection (-1) casts to 65535.
            device.WriteSettings((ushort)cbTabInfoInputInterface.SelectedIndex, (ushort)cbTabInfoCANBusSpeedSet.SelectedIndex, (ushort)cbTabInfoExtendedMessages.SelectedIndex, (ushort)cbTabInfoTempSensorSelection.SelectedIndex);
        }

        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSettings();
        }

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? result = ofd.ShowDialog();
            tbTabUploadStatusLog.AppendText(@"Opening file...");
            // The flag is cleared just before the check below, so the hex file is opened whenever
            // the dialog returns true.
            device.bBroadCastEnabled = false;

            if ((result == true) && (device.bBroadCastEnabled == false))
            {
                string str;

                // A new bootloader is created on each accepted browse, replacing the previous one
                // and whatever file it held.
                device.Bootloader = new Bootloader_BPEU2510();

                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + ofd.FileName + Environment.NewLine);
                tbTabUploadStatusLog.AppendText(Environment.NewLine);
                tbTabUploadStatusLog.AppendText(@"Reading and parsing binary file...");

                // Open and check hex file
                if (device.Bootloader.OpenHexFile(ofd.FileName, out str) == true)
                {
                    // The path box is updated only when the hex file parses. On failure it keeps
                    // the previous path.
                    tbTabUploadBrowse.Text = ofd.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(str);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                    MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Uses the Bootloader created by btnTabUploadBrowse_Click, so a hex file must have been
        /// opened first. The restore, back-up and hold handlers each create their own bootloader
        /// instead.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Stop all devices communication
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    // Every device in DeviceManager.DevList is stopped, this one included.
                    // ResetTxBuffer is called once for each device in the list.
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2510.ResetTxBuffer();
                }

                // The 100 ms pause blocks the UI thread before this device alone is enabled again.
                Thread.Sleep(100);

                // Enable communication on this device only
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (device.bBroadCastEnabled == false)
                {

                    // The bootloader reports into the upload tab's log box and progress bar, and
                    // is given the break button.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;


                    // Mode 0 is passed here; the back-up handler passes 1, restore passes 2 and
                    // hold-in-bootloader passes 3.
                    device.Bootloader.StartFWUpload(device.bDevAddr, 0);  // FW Upload
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // BreakUpload is reached only while the broadcast flag is false. The flag is false
            // after this handler either way.
            if (device.bBroadCastEnabled == false)
                device.Bootloader.BreakUpload();

            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Stop all devices communication
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2510.ResetTxBuffer();
                }

                Thread.Sleep(100);

                // Enable communication on this device only
                device.EnableCommunication();

                // Restore opens no hex file; a new bootloader is created here instead of reusing
                // the one from browsing.
                device.Bootloader = new Bootloader_BPEU2510();

                device.bBroadCastEnabled = false;

                device.Bootloader.tbLog = tbTabUploadStatusLog;
                device.Bootloader.pbarLog = pbarTabUploadProgress;
                device.Bootloader.btnBreakUpload = btnBreakUpload;

                device.Bootloader.StartFWUpload(device.bDevAddr, 2);
            }
            
        }

        // Upload FW Back-up
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Stop all devices communication
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2510.ResetTxBuffer();
                }

                Thread.Sleep(100);

                // Enable communication on this device only
                device.EnableCommunication();

                device.Bootloader = new Bootloader_BPEU2510();

                device.bBroadCastEnabled = false;

                device.Bootloader.tbLog = tbTabUploadStatusLog;
                device.Bootloader.pbarLog = pbarTabUploadProgress;
                device.Bootloader.btnBreakUpload = btnBreakUpload;

                device.Bootloader.StartFWUpload(device.bDevAddr, 1);
            }
        }

        /// <summary>
        /// Runs without a confirmation dialog, unlike upload, restore and back-up. Otherwise it
        /// follows the same stop, pause and re-enable sequence before starting mode 3.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            // Stop all devices communication
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_BPEU2510.ResetTxBuffer();
            }

            System.Threading.Thread.Sleep(100);

            // Enable communication on this device only
            device.EnableCommunication();

            device.Bootloader = new Bootloader_BPEU2510();
            device.bBroadCastEnabled = false;

            device.Bootloader.tbLog = tbTabUploadStatusLog;
            device.Bootloader.pbarLog = pbarTabUploadProgress;
            device.Bootloader.btnBreakUpload = btnBreakUpload;

            device.Bootloader.StartFWUpload(device.bDevAddr, 3);
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();

        }

        /// <summary>
        /// Constants are sent one by one in index order. Each text must parse as 0..65535; if any
        /// text fails, a message is shown and nothing is written.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                ushort uiVal;
                if (UInt16.TryParse(saCalibrationVals[i].tbValue.Text, out uiVal) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // The index is the array position, 0 to 15, cast to ushort. Convert.ToUInt16
                // cannot fail here because every text passed TryParse in the first loop.
                device.WriteCalibrationConst(((ushort)i), Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Sends each uiDefaultValue under its array index, e.g. index 3 sends 600 and
                // index 13 sends 50000. Nothing is parsed, so no warning can appear.
                device.WriteCalibrationConstDefault(((ushort)i), Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            
            // A true return sets the disable caption; false sets the enable caption again.
            if (device.EnableCalibrationMode() == true)
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else
            {
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
            
        }

        /// <summary>
        /// Shared by the sixteen per-constant write buttons. It parses the text as 0 to 65535 and
        /// sends only on success, so "70000" or "-1" shows the warning and nothing is sent.
        /// </summary>
        private void WriteCalibVal(ushort uiIdx, string sText)
        {
            ushort uiVal;
            if (UInt16.TryParse(sText, out uiVal) == false)
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            device.WriteCalibrationConst(uiIdx, uiVal);
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each numbered button sends its own box under the same index, 0 to 15, matching the
        /// positions in saCalibrationVals.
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

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        private void btnTabMonitorSetPwm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Two failure paths show the same warning. One is SetPwmDuty returning false. The
                // other is an exception, from Convert.ToUInt16 on text outside 0 to 65535 or from
                // casting a null IsChecked to bool.
                if(device.SetPwmDuty(Convert.ToUInt16(tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void btnTabMonitorEnable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isEnabled;
                // EnableOutput sends the current duty and polarity and reports through isEnabled
                // which caption the button should show. The caption changes only when the call
                // returns true.
                if (device.EnableOutput(Convert.ToUInt16(tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked,out isEnabled) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    if (isEnabled)
                        btnTabMonitorEnable.Content = "Disable Out";
                    else
                        btnTabMonitorEnable.Content = "Enable Out";
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void sliderTabMonitorSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The box shows the value truncated by the cast (37.8 → 37). Convert.ToUInt16
                // below rounds to nearest with ties to even (37.8 → 38, 36.5 → 36).
                tbTabMonitorPwmDuty.Text = ((ushort)sliderTabMonitorSetPwmDuty.Value).ToString();
                // Copying the value into the debug slider keeps both tabs in step. Once the
                // sliders hold the same value, setting it again raises no ValueChanged, so the two
                // handlers do not echo each other forever.
                sliderTabDebugSetPwmDuty.Value = sliderTabMonitorSetPwmDuty.Value;
                
                // The duty is sent on every value change while the slider moves, using the monitor
                // tab's polarity box.
                if (device.SetPwmDuty(Convert.ToUInt16(sliderTabMonitorSetPwmDuty.Value), (bool)cbTabmonitorReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // When clicking debug or read, the idea is to read all data
            // BroadCast cast enabled, dont read, this is for disabling telemetry
            device.bBroadCastEnabled = false;
            // The monitor Read button also clears the broadcast flag and enables serial
            // communication before toggling reading; the debug Read button only toggles.
            SerialCom_BPEU2510.EnableSerialCom(true);
            ReadBackEnable();
        }

        private void cbTabmonitorReversePolarity_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 returns 0 for a null selected item. An item that cannot be
                // converted throws, and the catch stops endless reading with interval 0.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                // Mirrors the choice into the debug list. The debug handler then mirrors back the
                // same item, which is no change, so the exchange ends there.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // Series lengths use the current X ranges in seconds; before any range has been
                // chosen they are 0.
                device.SetSeriesLength(1,uiChart1AxisXRange);
                device.SetSeriesLength(2,uiChart2AxisXRange);
                device.SetSeriesLength(3,uiChart3AxisXRange);
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // A wait cursor is shown during the read. The call runs on the UI thread, so the
            // window does not repaint until it returns.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Passes true when the customer-only radio button is checked.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked) == true)
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Opens an edit dialog for the double-clicked EEPROM row and sends the edited decimal
        /// value back to the device.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemsControl item = sender as ItemsControl;
            DependencyObject elementHit = e.OriginalSource as DependencyObject;

            if (item == null || elementHit == null)
                return;

            // Finds the row container around the clicked element. A click outside any row gives
            // null and ends the handler.
            DependencyObject container = ItemsControl.ContainerFromElement((ItemsControl)sender, (DependencyObject)e.OriginalSource);

            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            object dataContext = item.ItemContainerGenerator.ItemFromContainer(container);

            if (dataContext != null)
            {
                // The row number comes from SelectedIndex, which the double-click has set, and is
                // used as an index into device.EepromData.EepromContent.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    short l_Index;
                    l_Index = (short)lvTabEepromEepromData.SelectedIndex;

                    // Clearing the selection means a later double-click on the same row selects it
                    // again.
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // Crate window            
                    winEepromDataChange ed = new winEepromDataChange(device.EepromData.EepromContent[l_Index].sAddress, device.EepromData.EepromContent[l_Index].sValDec, device.EepromData.EepromContent[l_Index].sValHex, device.EepromData.EepromContent[l_Index].sValAscii);

                    // GetPosition gives coordinates relative to the main window, and they are
                    // assigned as the dialog's Left and Top.
                    ed.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    ed.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    // Show
                    if (ed.ShowDialog() == true)
                    {
                        // Both the value and the row go as bytes. The edited value must be 0..255,
                        // other text shows a warning, and rows above 255 wrap (260 → 4).
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(ed.tbDec.Text), (byte)l_Index);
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
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Save file";
            ofd.Filter = "CSV files (*.csv)|*.csv";

            if (ofd.ShowDialog() == true)
            {
                try
                {
                    // Creating and closing the file first confirms that the path can be written
                    // before the device writes the table.
                    System.IO.File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (System.IO.File.Exists(ofd.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // On false, a message lists likely causes; the empty file created above is left in
                // place.
                if (device.ExportEepromTable(ofd.FileName) == true)
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process"  + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv";
            if (ofd.ShowDialog() == true)
            {
                if (System.IO.File.Exists(ofd.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The import runs only after a Yes. A No leaves the table untouched and shows
                // nothing.
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(ofd.FileName) == true)
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
           
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Only the monitor handler resizes chart series. A change made here reaches that
                // handler through the mirrored selection.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        /// <summary>
        /// Toggles reading without touching the broadcast flag or the serial enable, unlike
        /// btnTabMonitorRead_Click.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        /// <summary>
        /// The monitor fan button and both debug fan buttons all make the same DisableFan call.
        /// </summary>
        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDebugSetPwm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same rules as the monitor Set button, but using the debug tab's text and
                // polarity box.
                if (device.SetPwmDuty(Convert.ToUInt16(tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        /// <summary>
        /// Debug-tab version of btnTabMonitorEnable_Click. Only this tab's caption is updated, so
        /// the monitor tab's Enable caption can differ afterwards.
        /// </summary>
        private void btnTabDebugEnable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isEnabled;
                if (device.EnableOutput(Convert.ToUInt16(tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked, out isEnabled) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    if (isEnabled)
                        btnTabDebugEnable.Content = "Disable Out";
                    else
                        btnTabDebugEnable.Content = "Enable Out";
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void sliderTabDebugSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                tbTabDebugPwmDuty.Text = ((ushort)sliderTabDebugSetPwmDuty.Value).ToString();
                
                tbTabMonitorPwmDuty.Text = ((ushort)sliderTabDebugSetPwmDuty.Value).ToString();
                // Both duty boxes show the truncated value. Setting the monitor slider keeps the
                // pair in step, with the same no-echo rule as the monitor slider handler.
                sliderTabMonitorSetPwmDuty.Value = sliderTabDebugSetPwmDuty.Value;

                // Uses the debug tab's polarity box. When a change starts on the monitor slider,
                // this handler runs inside that one and sends first; the monitor handler then
                // sends with its own polarity.
                if (device.SetPwmDuty(Convert.ToUInt16(sliderTabDebugSetPwmDuty.Value), (bool)cbTabDebugReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
        }

        private void cbTabDebugReversePolarity_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Packs the eight debug checkboxes into one byte, box n into bit n, and sends it.
        /// </summary>
        private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
        {
            byte l_debugWord = 0x00;

            // Convert.ToByte on a boxed bool? gives 1 for true and 0 for false or null. The & 1
            // keeps only bit 0 before shifting.
            l_debugWord |= (byte)(Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked) & 1);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked) & 1) << 1);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked) & 1) << 2);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked) & 1) << 3);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked) & 1) << 4);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked) & 1) << 5);
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked) & 1) << 6);
            // Example: boxes 0 and 3 checked give 0x01 | 0x08 = 0x09; box 7 alone gives 0x80.
            l_debugWord |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked) & 1) << 7);

            device.setDebugWord(l_debugWord);
        }

        /// <summary>
        /// Toggles endless reading for both tabs. Both Read buttons are switched together, so their
        /// captions normally match when tested here.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // Try to read
                try
                {
                    // Copies the monitor interval text to the debug list, then parses it. Text
                    // outside 0 to 65535 throws, and the catch resets reading.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true; // Start endless reading
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Series lengths are refreshed from the X ranges each time reading starts, and
                    // logging cannot be toggled while reading runs.
                    device.SetSeriesLength(1,uiChart1AxisXRange);
                    device.SetSeriesLength(2,uiChart2AxisXRange);
                    device.SetSeriesLength(3,uiChart3AxisXRange);
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch //If fails, setup parameters
                {
                    // The reset clears the shown values. ReadDeviceData is still attempted after
                    // this catch.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // Read data if can, if something wrong device is disconnected
                if (device.ReadDeviceData() == false)
                {
                    // A false return is treated as a lost connection: both captions go back to
                    // Read and the log button is enabled again.
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;

                    return;
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop") //Stop
            {
                // Stopping restores both captions and re-enables the log button.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }

        }
        public void SelectTab(byte bIdx)
        {
            // The index is set now, and again later at Render priority. The queued assignment runs
            // after the work already pending on the dispatcher at higher priority.
            tcDeviceControlTabs.SelectedIndex = bIdx;

            //Workaround for combobox
            Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Render,
            new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }));
        }

        public byte GetSelectedTab()
        {
            // With no tab selected, the index -1 casts to 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invoke blocks until the empty delegate runs at Background priority, so queued work
            // above that priority, such as rendering and input, is processed first.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        
        #region chart

        //Update chart axis
        public void UpdateChart1Axis(ushort uiCount,ushort uiMaxVal)
        {
            // The X window slides only forward. When the sample count passes the maximum, the
            // maximum becomes the count and the minimum trails it by 60 × the chosen minutes.
            // Example: 10 min, count 601 over a maximum of 600 → Minimum 1, Maximum 601.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = (double)uiCount;
                axisTabMonitorChart1AxisX.Minimum = (double)(axisTabMonitorChart1AxisX.Maximum - 60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            // The Y maximum only grows, with 20 % headroom: a peak of 50 over a maximum of 10 sets
            // 60. Smaller peaks never shrink it.
            if (uiMaxVal > (axisTabMonitorChart1AxisY.Maximum))
            {
                axisTabMonitorChart1AxisY.Maximum = (double)(uiMaxVal * 1.2);
            }
           
        }

        /// <summary>
        /// Same sliding X and growing Y rules as UpdateChart1Axis, using chart 2's axes and range
        /// list.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = (double)uiCount;
                axisTabMonitorChart2AxisX.Minimum = (double)(axisTabMonitorChart2AxisX.Maximum - 60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > (axisTabMonitorChart2AxisY.Maximum))
            {
                axisTabMonitorChart2AxisY.Maximum = (double)(uiMaxVal * 1.2);
            }
        }

        /// <summary>
        /// Same rules as UpdateChart1Axis, using chart 3's axes and range list.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = (double)uiCount;
                axisTabMonitorChart3AxisX.Minimum = (double)(axisTabMonitorChart3AxisX.Maximum - 60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > (axisTabMonitorChart3AxisY.Maximum))
            {
                axisTabMonitorChart3AxisY.Maximum = (double)(uiMaxVal * 1.2);
            }
        }

        /// <summary>
        /// Setting Maximum to null on the series' dependent axis removes its fixed upper bound, so
        /// that axis goes back to automatic range.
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

        #endregion

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Position 0 ("Off") disables the chart with source -1. Any other position n selects
            // device value n − 1, e.g. position 3 → value 2, titled "Vin [V]".
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // Chart 1 casts the index to byte, while charts 2 and 3 cast to short. Both give
                // the same number here because the index is at least 0.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1),true);
                // The X window is reset to start at 0 and span the chosen range. Y starts at 10
                // before UpdateChart1Axis raises it.
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // With "Off", the index passed is -1 and false disables the source; a cleared
                // selection (-1) would pass -2. The axis ranges are left as they were.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1),false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Chart 2 counterpart of the chart 1 selection handler, with the same position-minus-one
        /// mapping.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1),true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum =  uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[cbTabMonitorChart2Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;

                device.SetSeriesLength(2,uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1),false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Chart 3 counterpart of the chart 1 selection handler, with the same position-minus-one
        /// mapping.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1),true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[cbTabMonitorChart3Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;

                device.SetSeriesLength(3,uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1),false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared list (-1) is ignored. Otherwise the span becomes 60 × minutes, e.g. "30" →
            // 1800, and the maximum moves to keep the current minimum.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Only Maximum changes, so a window that UpdateChart1Axis had slid to Minimum 1
                // keeps that start: 1 + 1800 = 1801.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                // The device series for chart 1 is resized to the same number of seconds.
                device.SetSeriesLength(1,uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Chart 2 counterpart of the chart 1 range handler: 60 × minutes, e.g. "60" → 3600.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange  = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

                device.SetSeriesLength(2,uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Chart 3 counterpart of the chart 1 range handler, with the same seconds calculation.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                device.SetSeriesLength(3,uiChart3AxisXRange);
            }
        }
    }
}
