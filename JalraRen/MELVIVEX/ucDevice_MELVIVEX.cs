/*
 * Shows one device's readback, settings, calibration and firmware-upload controls in a tab
 * control, and forwards every button, slider and combo action to the Device_BPEU2509 held in the
 * device field. The second constructor stores that device. The Loaded handler then runs
 * Initialize, which points the tabs' bindings at device.DevReadBackData, and builds helper structs
 * that bind status rectangles and value textboxes to named properties of that object. The chart
 * range and selection combos feed the uiChart*AxisXRange fields and SetSeriesLength, and the
 * UpdateChart*Axis methods widen the axes as data arrives. Bootloader actions stop communication
 * on every device in DeviceManager.DevList before starting.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using JalraRen;
using JalraRen.Properties;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection;

namespace JalraRen.MELVIVEX
{
    /// <summary>
    /// Interaction logic for UserControl.xaml
    /// </summary>
    public partial class ucDevice_MELVIVEX : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Most handlers dereference this field, so it must be set through the four-argument
        /// constructor before the Loaded event runs. The parameterless constructor leaves it null.
        /// </summary>
        public Device_BPEU2509 device = null;
        /// <summary>
        /// Chart time-range choices in minutes. The combos show each one with " min" appended. The
        /// range handlers and UpdateChart*Axis parse the entry at the selected index and multiply
        /// it by 60, so every entry must parse as a UInt16 and 60 times it must fit in a ushort;
        /// the largest, "60", gives 3600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };
        /// <summary>
        /// Window width for chart 1: 60 times the selected minutes entry, for example 600 for "10".
        /// It sets the X-axis span and is passed to SetSeriesLength. It holds 0 until the chart 1
        /// range combo first selects an entry.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Same role as uiChart1AxisXRange, for chart 2 and its own range combo.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Same role as uiChart1AxisXRange, for chart 3 and its own range combo.
        /// </summary>
        public ushort uiChart3AxisXRange;


        /// <summary>
        /// The four flags share only two values, so only argument position tells them apart.
        /// StatusBit takes the inversion flag before the fault flag. Passing STATUS_FAULT in the
        /// inversion slot would compile and act as STATUS_INVERTED.
        /// </summary>
        private const bool STATUS_INVERTED = true;
        private const bool STATUS_FAULT = true;
        private const bool STATUS_NOT_INVERTED = false;
        private const bool STATUS_ONOFF = false;


        /// <summary>
        /// Links one indicator rectangle and its label to one bit of a readback property. The label
        /// text is set once, and the rectangle's Fill is bound through one of four converters
        /// chosen by the fault and inversion flags. After the constructor runs, updates flow only
        /// through the binding placed on the rectangle, and nothing in this file reads the stored
        /// fields again.
        /// </summary>
        struct StatusBit
        {            
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            public System.Windows.Data.Binding bind;

            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // Overwrites whatever caption the label had, on every Loaded, because the arrays
                // are rebuilt each time.
                lBit.Content = _sLabel;
                bind = new Binding();

                // Fault bits get StatusToColor or its inverted variant, and on/off bits get
                // StatusOnOffToColor or its inverted variant. For example, the Monitor tab's "Fan
                // Fail" entry (inverted, fault) uses StatusToColorInverted, and "Contactor" (not
                // inverted, on/off) uses StatusOnOffToColor.
                if (_bFaultbit)
                {
                    if (_bLogicInverted == false)
                    {
                        this.bind.Converter = new StatusToColor();
                    }
                    else
                    {
                        this.bind.Converter = new StatusToColorInverted();
                    }
                }
                else
                {
                    if (_bLogicInverted == false)
                    {
                        this.bind.Converter = new StatusOnOffToColor();
                    }
                    else
                    {
                        this.bind.Converter = new StatusOnOffToColorInverted();
                    }
                }
               
                // The path is relative, so it resolves against the rectangle's inherited
                // DataContext, which Initialize sets to device.DevReadBackData on
                // tcDeviceControlTabs. The bit index reaches the converter only as a decimal
                // string, for example "11".
                this.bind.Path = new PropertyPath(_sBindingSource);
                this.bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay because the indicator only displays device state; the rectangle's Fill
                // never writes back into the readback object.
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _recBit.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Binds one textbox to a readback property for display and carries two names. sLabel is
        /// the label text with units, which becomes a chart's Y-axis title. sValueName is taken
        /// from the device's monitor list and fills the chart selection combos.
        /// </summary>
        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                this.bind = new Binding();
                // This relative path resolves against the same inherited DataContext as the status
                // bits. No converter is set, so the textbox shows the property through WPF's
                // default conversion to text.
                this.bind.Path = new PropertyPath(_sBindingSource);
   
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Pairs a calibration constant's editable textbox with a second textbox that shows its
        /// default. The write buttons parse tbValue's text, while the Write Default button sends
        /// uiDefaultValue.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default textbox is filled once here. Editing it later does not change
                // uiDefaultValue, which is the number actually sent by Write Default.
                tbDefaultValue.Text = uiDefaultValue.ToString();
      
            }
        }

      
        /// <summary>
        /// Debug-tab indicators for bits 0 to 15 of uiShutdownWord. The Monitor tab's saStatusBits
        /// covers the same word with its own labels and flags.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        /// <summary>
        /// Read after Loaded by the chart selection handlers, which take the Y-axis title from the
        /// entry at selection index minus one.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public and indexed by calibration constant number: position i is written as constant i
        /// by the write-all and write-default loops.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        private StatusBit[] saCalibrationStatusBits;
       
    
        /// <summary>
        /// Leaves device null. Loaded calls Initialize, which dereferences device, so this form is
        /// usable only if device is assigned before the control loads.
        /// </summary>
        public ucDevice_MELVIVEX()
        {
            this.InitializeComponent();
            
        }
     
        /// <summary>
        /// Only devTCP is read; the name, id and address parameters are not used. device is
        /// assigned before the address box is filled because changing that text can raise
        /// tbtabInfoAddr_TextChanged, which calls into device.
        /// </summary>
        public ucDevice_MELVIVEX(Device_BPEU2509 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            this.InitializeComponent();
            device = devTCP;
            this.tbtabInfoAddr.Text = device.bDevAddr.ToString();
            this.tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Must run after device is set. It points every relative binding inside the tabs at
        /// device.DevReadBackData and collapses the six tab items so their headers do not show,
        /// leaving selection to SelectedIndex as SelectTab sets it. It then connects the three
        /// chart line series to the device's series collections and steps the selection through the
        /// tabs.
        /// </summary>
        public void Initialize()
        {

            this.tcDeviceControlTabs.DataContext = device.DevReadBackData;

            this.tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            this.tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            this.tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            this.tabiEEPROM.Visibility= System.Windows.Visibility.Collapsed;
            this.tabiCalibration.Visibility= System.Windows.Visibility.Collapsed;
            this.tabiUpload.Visibility = System.Windows.Visibility.Collapsed;
            // A null background lets the parent show through. The next three lines give each
            // chart's first LineSeries the device's series collection directly, indexes 0 to 2
            // feeding charts 1 to 3, so the charts show whatever those collections hold.
            this.tcDeviceControlTabs.Background = null;

            (chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;
            (chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;
            (chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series;

            // Steps the selection through all six tab indexes, raising a selection change for
            // each, and ends on the first tab.
            this.tcDeviceControlTabs.SelectedIndex = 0;
            this.tcDeviceControlTabs.SelectedIndex = 1;
            this.tcDeviceControlTabs.SelectedIndex = 2;
            this.tcDeviceControlTabs.SelectedIndex = 3;
            this.tcDeviceControlTabs.SelectedIndex = 4;
            this.tcDeviceControlTabs.SelectedIndex = 5;
            this.tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-attached to the visual tree. The
        /// Items.Count checks below keep the combos from being filled twice, but the StatusBit
        /// and ReadBackValue arrays are rebuilt on every load.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs on every load, so the DataContext and chart sources are reassigned
            // each time the control is attached.
            this.Initialize();
            // The device picture comes from the embedded resource dev_melvivex, converted by
            // Device_Template.ReturnImage.
            System.Windows.Media.Imaging.BitmapImage bmp = Device_Template.ReturnImage(Properties.Resources.dev_melvivex);
            this.imgTabInfoDeviceImage.Source = bmp;

            // Filled only when empty, from device.GetReadIntervals in order. SelectedIndex is set
            // to 0 inside the loop, but only the first iteration changes it, so SelectionChanged
            // fires once, right after the first item is added. On the first load the chart range
            // fields still hold 0 at that moment, because the range combos are filled further
            // down.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < this.device.GetReadIntervals.Length; i++)
              {
                  cbTabMonitorReadInterval.Items.Add(this.device.GetReadIntervals[i]);
                  cbTabMonitorReadInterval.SelectedIndex = 0;
              }

              // Same fill for the Debug combo. Its SelectionChanged copies the item to the Monitor
              // combo, which already holds it, so no further event follows.
              if (cbTabDebugReadInterval.Items.Count == 0)
              for (int i = 0; i < this.device.GetReadIntervals.Length; i++)
              {
                  cbTabDebugReadInterval.Items.Add(this.device.GetReadIntervals[i]);
                  cbTabDebugReadInterval.SelectedIndex = 0;
              }

            // Sixteen indicators, one for each bit 0 to 15 of uiShutdownWord. Bits 0 to 8 use
            // on/off colouring, and bits 9 to 15 use inverted fault colouring.
            this.saDebugStatusBits = new StatusBit[] {
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "CW Switch ", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "CCW Switch ", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Enable Motor", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "CW read", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "CCW read", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "Contactor", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "Joystick1", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "Joystick2", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "Fan FailFail ", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "Input UV ", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "Output OV", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "Motor OC", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "Switch Error", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "Driver OTP", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "Motor OTP", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "Fail", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 15)
            };

            // Monitor-tab indicators on the same uiShutdownWord. Bits 0 to 7 use on/off colouring,
            // and bits 8 to 15 use inverted fault colouring.
            this.saStatusBits = new StatusBit[] {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "CW Switch ", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "CCW Switch ", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable Motor", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "CW read", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "CCW read", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Contactor", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "Joystick1", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "Joystick2", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiShutdownWord", 7),
                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Fan Fail ", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "Motor OTP", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 9),
                new StatusBit(recTabMonitorStatusBit10, lTabMonitorStatusBit10, "Driver OVP", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 10),
                new StatusBit(recTabMonitorStatusBit11, lTabMonitorStatusBit11, "Switch Error", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 11),
                new StatusBit(recTabMonitorStatusBit12, lTabMonitorStatusBit12, "Motor OC", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 12),
                new StatusBit(recTabMonitorStatusBit13, lTabMonitorStatusBit13, "Input OV", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 13),
                new StatusBit(recTabMonitorStatusBit14, lTabMonitorStatusBit14, "Input UV", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 14),
                new StatusBit(recTabMonitorStatusBit15, lTabMonitorStatusBit15, "Fail", STATUS_INVERTED, STATUS_FAULT, "uiShutdownWord", 15)
            };

            // Twelve inverted fault indicators on uiErrorIndicator1. The rectangles are numbered 0
            // to 11 but map to bits 0 to 3 and 8 to 15, so bits 4 to 7 have no indicator. For
            // example, recTabMonitorErrorBit4 shows bit 8.
            this.saErrorBits = new StatusBit[] {
                new StatusBit(recTabMonitorErrorBit0, lTabMonitorErrorBit0, "Termistor Fault", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 0),
                new StatusBit(recTabMonitorErrorBit1, lTabMonitorErrorBit1, "Motor Stator Missing", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 1),
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "Fan Fail1", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "Fan Fail2", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Joystick1 Fault", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Joystick2 Fault ", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Tamb OT", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 10),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Ths OT", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 11),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Tpin OT", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 12),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Comparator SC", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 13),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "I2C Fault", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 14),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11, "Eeprom CRC Fault", STATUS_INVERTED, STATUS_FAULT, "uiErrorIndicator1", 15)
            };

            // Sixteen calibration constants. Each array position is the index passed to
            // WriteCalibrationConst and WriteCalibrationConstDefault, and matches the per-row
            // buttons below, where button N writes index N. The defaults only fill the default
            // textboxes here; the device receives them only when Write Default is clicked.
            this.saCalibrationVals = new CalibrationVal[] {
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

            // A single Calibration-tab indicator, bound to uiaDebugStatusWords with 62 as its
            // converter parameter and using non-inverted on/off colouring.
            this.saCalibrationStatusBits = new StatusBit[] {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", STATUS_NOT_INVERTED, STATUS_ONOFF, "uiaDebugStatusWords", 62)
            };

            // The chart combos list these entries in this order, and chart selection index minus
            // one picks from this array, so each position is the index of its device value.
            this.saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(tbTabMonitorVal1, lTabMonitorVal1, "Vout [V]", "uiVout", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVal2, lTabMonitorVal2, "Iout [A]", "uiIout", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVal3, lTabMonitorVal3, "Vin [V]", "uiVin", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorVal4, lTabMonitorVal4, "Vmtr [V]", "uiVmtr", device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorVal5, lTabMonitorVal5, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorVal6, lTabMonitorVal6, "Ths [degC]", "uiThs", device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorVal7, lTabMonitorVal7, "Tmtr [degC]", "uiTmtr", device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVal8, lTabMonitorVal8, "Tint [degC]", "uiTint", device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorVal11, lTabMonitorVal11, "Jstc1[bit]", "uiVjstc1", device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorVal12, lTabMonitorVal12, "Jstc2[bit]", "uiVjstc2", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVal9, lTabMonitorVal9, "Fan1 [rps]", "uiFanSpeedRpm1", device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVal10, lTabMonitorVal10, "Fan2 [rps]", "uiFanSpeedRpm2", device.saMonitorReadBackValues[11].sValName)
            };

            // The three time-range combos are filled once, with "1 min", "10 min", "30 min" and
            // "60 min". Selecting index 1 raises the range handler, which sets that chart's window
            // width to 600 and sends that length to the device.
            if (this.cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is the "10 min" entry. Because this runs only while the combo is empty,
                // a user's later choice survives reloads.
                this.cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            if (this.cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }
                this.cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            if (this.cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }
                this.cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Each chart selection combo gets "Off" at index 0, followed by the value names in
            // saReadBackValues order, so entry k maps to readback index k-1. Selecting 0 changes
            // the selection from -1, which raises the handler and switches the chart's source off.
            if (this.cbTabMonitorChart1Selection.Items.Count == 0)
            {
                this.cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < this.saReadBackValues.Length; i++)
                {
                    this.cbTabMonitorChart1Selection.Items.Add(this.saReadBackValues[i].sValueName);
                }
                this.cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            if (this.cbTabMonitorChart2Selection.Items.Count == 0)
            {
                this.cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < this.saReadBackValues.Length; i++)
                {
                    this.cbTabMonitorChart2Selection.Items.Add(this.saReadBackValues[i].sValueName);
                }
                this.cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            if (this.cbTabMonitorChart3Selection.Items.Count == 0)
            {
                this.cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < this.saReadBackValues.Length; i++)
                {
                    this.cbTabMonitorChart3Selection.Items.Add(this.saReadBackValues[i].sValueName);
                }
                this.cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // The info text is fetched from the device on each load. By this point the
            // read-interval combos have already pushed their first selection into
            // device.uiReadInterval.
            this.tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            device.UpdateReadInterval();

            // The option combos take their lists from the device's string arrays. The interface,
            // CAN speed and three EEPROM options start on their first entry, while temperature
            // sensor and PWM line frequency start on their last. Because this runs on every load,
            // these choices return to these starting entries whenever the control is loaded again.
            this.cbTabInfoInputInterface.ItemsSource = device.sCommunicationIterface;
            this.cbTabInfoInputInterface.SelectedIndex = 0;
            this.cbTabInfoCANBusSpeedSet.ItemsSource = device.sCommunicationCANSpeed;
            this.cbTabInfoCANBusSpeedSet.SelectedIndex = 0;
            this.cbTabInfoConfTempSensor.ItemsSource = device.sConfTempSensor;
            this.cbTabInfoConfTempSensor.SelectedIndex = device.sConfTempSensor.Length - 1;
            this.cbTabInfoConfPwmLineFreq.ItemsSource = device.sConfPwmLineFreq;
            this.cbTabInfoConfPwmLineFreq.SelectedIndex = device.sConfPwmLineFreq.Length - 1;
            this.cbTabEepromEnableStatorVoltage.ItemsSource = device.sConf2EnableStatorMissingError;
            this.cbTabEepromEnableStatorVoltage.SelectedIndex = 0;
            this.cbTabEepromLogicVoltageSourceSelection.ItemsSource = device.sConf2LogicVoltageSourceSelection;
            this.cbTabEepromLogicVoltageSourceSelection.SelectedIndex = 0;
            this.cbTabEepromJoystickEnableInputBehaviour.ItemsSource = device.sConf2JoystickEnableInputBehaviour;
            this.cbTabEepromJoystickEnableInputBehaviour.SelectedIndex = 0;
        }

        private void TimerTick(Object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

  
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
           device.ReadFWrevision();         
        }

        /// <summary>
        /// Runs on every text change. Convert.ToByte throws for empty text, non-numeric text or
        /// values above 255, and the empty catch then skips SetAddressForGUI. For example, typing
        /// "300" leaves the last accepted address in effect.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(this.tbtabInfoAddr.Text));
            }
            catch {}          
        }

        /// <summary>
        /// Uses a save dialog so the user can name a new file. File.Create makes the file, emptying
        /// any existing one, and Close releases the handle at once so the logger can open it later.
        /// The path is shown in tbTabInfoLogFile only if creation did not throw and the file then
        /// exists.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";   
            // ShowDialog returns false or null when cancelled; only true continues.
            bool? file_dialog_results = dlg.ShowDialog();
            this.tbTabUploadStatusLog.AppendText("Opening file...");
       
            if (file_dialog_results == true)
            {
                try
                {
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!File.Exists(dlg.FileName))
                {
                    System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    this.tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// The button caption is the only record of logging state: "Enable Log" means logging is
        /// off. Enabling requires the path in tbTabInfoLogFile to exist, then locks the path box
        /// and Browse button until logging is turned off. Disabling passes the same path and
        /// unlocks them. Both calls pass "CSV" as the format.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)this.btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(this.tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, this.tbTabInfoLogFile.Text, "CSV");
                    this.btnTabInfoEnableLog.Content = "Disable Log";
                    this.tbTabInfoLogFile.IsEnabled = false;
                    this.btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    this.lTabInfoLogEnabled.Content = "Logging enabled...";
                    this.btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    System.Windows.MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                device.EnableLog(false, this.tbTabInfoLogFile.Text, "CSV");
                this.btnTabInfoEnableLog.Content = "Enable Log";
                this.tbTabInfoLogFile.IsEnabled = true;
                this.btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                this.lTabInfoLogEnabled.Content = "Logging disabled...";
                this.btnTabInfoLogFileBrowse.IsEnabled = true;

            }
        }



        /// <summary>
        /// Sends the combo positions, not their texts, so the order of
        /// device.sCommunicationIterface and sCommunicationCANSpeed defines the codes. For example,
        /// the third CAN speed entry is sent as 2. The last argument is fixed at 0.
        /// </summary>
        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            device.WriteSettings((ushort)this.cbTabInfoInputInterface.SelectedIndex, (ushort)this.cbTabInfoCANBusSpeedSet.SelectedIndex,0);

            
        }

        /// <summary>
        /// Packs nine config fields by position, in the order WriteConfig receives them: alarm
        /// timeout, acceleration ramp, deceleration ramp, stop inversion time, temperature sensor,
        /// maximum motor temperature, joystick timeout, PWM line frequency and PWM line duty. The
        /// two combo values are read through SelectedValue.ToString, which relies on Loaded having
        /// selected an entry. The text fields are passed exactly as typed.
        /// </summary>
        private void btnTabInfoWriteConfig_Click(object sender, RoutedEventArgs e)
        {            
            string[] sVar = new string[9];
            sVar[0] = this.tbtabInfoConfTimoutAlarm.Text;
            sVar[1] = this.tbtabInfoConfAccelerationRamp.Text;
            sVar[2] = this.tbtabInfoConfDecelrationRamp.Text;
            sVar[3] = this.tbtabInfoConfStopInversionTime.Text;
            sVar[4] = this.cbTabInfoConfTempSensor.SelectedValue.ToString();
            sVar[5] = this.tbtabInfoConfMaxMotorTemp.Text;
            sVar[6] = this.tbtabInfoConfJoystickTimeout.Text;
            sVar[7] = this.cbTabInfoConfPwmLineFreq.SelectedValue.ToString();
            sVar[8] = this.tbtabInfoConfPwmLineDuty.Text;

            device.WriteConfig(sVar);          
        }
        private void btnTabInfoReadConfig_Click(object sender, RoutedEventArgs e)
        {            
            device.ReadConfig();                       
        }

        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {           
            device.ReadSettings();     
        }

        /// <summary>
        /// Loads a hex file into a new Bootloader_BPEU2509, assigned to device.Bootloader and
        /// replacing any previous one, and reports each step in the upload log. The Upload button
        /// reuses this instance, so a file should be opened successfully here before uploading. A
        /// failed parse still leaves the new instance in place.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? file_dialog_results = dlg.ShowDialog();
            this.tbTabUploadStatusLog.AppendText("Opening file...");

            this.device.bBroadCastEnabled = false;
            if (file_dialog_results == true)
            {
                if (!this.device.bBroadCastEnabled)
                {
                    this.device.Bootloader = new Bootloader_BPEU2509();
                    this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    string sLog;

                    // OpenHexFile returns success and fills sLog with its own report, which is
                    // appended to the log. The path box is updated only on success.
                    if (this.device.Bootloader.OpenHexFile(dlg.FileName, out sLog))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        this.tbTabUploadStatusLog.AppendText(sLog);
                    }
                    else
                    {
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                
                }
            }
        }

      
        /// <summary>
        /// After confirmation, every device in DeviceManager.DevList stops communicating and the
        /// serial transmit buffer is reset. The UI thread then sleeps 100 ms, and only this
        /// device's communication is re-enabled. The bootloader created by Browse receives the log
        /// box, progress bar and break button to report into, and StartFWUpload runs with this
        /// device's address and 0 as its second argument.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // ResetTxBuffer sits inside the loop, so it runs once per listed device; with an
                // empty list neither call happens.
                for (int i = 0; i < DeviceManager.DevList.Count;i++ )
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2509.ResetTxBuffer();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();


                this.device.bBroadCastEnabled = false;

                if (!this.device.bBroadCastEnabled)
                {
                    // The bootloader writes its progress straight into these controls, so they
                    // must be handed over before StartFWUpload begins.
                    this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
                    this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
                    this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                    this.device.Bootloader.StartFWUpload(this.device.bDevAddr, 0);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// Asks the current bootloader to stop. It needs device.Bootloader to exist, which Browse
        /// or the restore, back-up and hold handlers create.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
            {
                this.device.Bootloader.BreakUpload();
            }

            this.device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Same stop-all, pause and re-enable sequence as Upload, but it creates a fresh
        /// Bootloader_BPEU2509 rather than using one loaded by Browse, and passes 2 as
        /// StartFWUpload's second argument.
        /// </summary>
        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2509.ResetTxBuffer();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                this.device.Bootloader = new Bootloader_BPEU2509();
                this.device.bBroadCastEnabled = false;

                this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
                this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
                this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                this.device.Bootloader.StartFWUpload(this.device.bDevAddr, 2);

            }
        }

        /// <summary>
        /// Identical to Restore except that StartFWUpload's second argument is 1.
        /// </summary>
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_BPEU2509.ResetTxBuffer();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                this.device.Bootloader = new Bootloader_BPEU2509();
                this.device.bBroadCastEnabled = false;

                this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
                this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
                this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                this.device.Bootloader.StartFWUpload(this.device.bDevAddr, 1);
            }
        }
        /// <summary>
        /// Same sequence as Restore, but with no confirmation prompt and 3 as StartFWUpload's
        /// second argument.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_BPEU2509.ResetTxBuffer();
            }

            System.Threading.Thread.Sleep(100);
            device.EnableCommunication();

            this.device.Bootloader = new Bootloader_BPEU2509();
            this.device.bBroadCastEnabled = false;

            this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
            this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
            this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
            this.device.Bootloader.StartFWUpload(this.device.bDevAddr, 3);
        }
           
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            this.device.ReadAllCalibrationData();
        }
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Writes run in index order. If any value is non-numeric or outside 0 to 65535, a
            // message is shown and nothing is written.
            for (int i = 0; i < this.saCalibrationVals.Length; i++)
            {
                ushort uiVal;
                if (UInt16.TryParse(this.saCalibrationVals[i].tbValue.Text, out uiVal) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            // Convert.ToUInt16 cannot fail here, because the first loop just accepted the same
            // texts with TryParse, and both parse with the current culture and integer style.
            for (int i = 0; i < this.saCalibrationVals.Length; i++)
            {
                this.device.WriteCalibrationConst((ushort)i, Convert.ToUInt16( this.saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            this.device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each constant's uiDefaultValue by index, not the text in its default box.
        /// Convert.ToUInt16 on a ushort returns it unchanged; for example, index 3 sends 600.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < this.saCalibrationVals.Length; i++)
            {
                this.device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(this.saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The button caption follows EnableCalibrationMode's return value: true shows the disable
        /// caption, false the enable caption.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (this.device.EnableCalibrationMode())
            {
                this.btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else
            {
                this.btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
        }

        /// <summary>
        /// Shared by the sixteen per-row buttons. Text that is empty, non-numeric, negative or
        /// above 65535 shows a message and sends nothing. Otherwise the parsed value goes to
        /// constant uiIdx; for example, "600" on row 3 calls WriteCalibrationConst(3, 600).
        /// </summary>
        private void WriteCalibVal(ushort uiIdx, string sText)
        {
            ushort uiVal;
            if (UInt16.TryParse(sText, out uiVal) == false)
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.device.WriteCalibrationConst(uiIdx, uiVal);
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each row button passes its own index and textbox. The index must equal the row's
        /// position in saCalibrationVals so that a single write and Write All address the same
        /// constant.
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

        /// <summary>
        /// Convert.ToUInt16 throws on non-numeric or out-of-range text, and the bool cast throws if
        /// the check box is indeterminate. Both land in the catch and show the same message as a
        /// false return from SetPwmDuty.
        /// </summary>
        private void btnTabMonitorSetPwm_Click(object sender, RoutedEventArgs e)
        {
            try
             {
                 if (device.SetPwmDuty(Convert.ToUInt16(this.tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked) == false)
                 {
                     MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                 }
             }
            catch 
             {
                 MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);  
             }
        }

        /// <summary>
        /// Uses the typed duty and polarity, as Set PWM does. The bDirection value from
        /// EnableOutput then picks the caption: true gives "Disable Out" and false "Enable Out". On
        /// any failure the caption is left unchanged.
        /// </summary>
        private void btnTabMonitorEnable_Click(object sender, RoutedEventArgs e)
        {
             bool bDirection;
             try
             {
                 if (device.EnableOutput(Convert.ToUInt16(this.tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked, out bDirection) == false)
                 {
                     MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                 }
                 else
                 {
                     if (bDirection)
                     {
                         
                         this.btnTabMonitorEnable.Content = "Disable Out";
                     }
                     else
                     {
                         this.btnTabMonitorEnable.Content = "Enable Out";
                     }     
                 }                 
             }
             catch
             {
                 MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
             }            
        }

        /// <summary>
        /// The text box gets the slider value truncated by the ushort cast, so 37.9 shows as "37".
        /// Copying the value to the Debug slider raises that slider's handler once, which also
        /// calls SetPwmDuty. Its copy back to this slider does not change the value, so no further
        /// ValueChanged follows.
        /// </summary>
        private void sliderTabMonitorSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
             try
             {
                 this.tbTabMonitorPwmDuty.Text = ((ushort)this.sliderTabMonitorSetPwmDuty.Value).ToString();
                 sliderTabDebugSetPwmDuty.Value = sliderTabMonitorSetPwmDuty.Value;
                 if (device.SetPwmDuty(Convert.ToUInt16(this.sliderTabMonitorSetPwmDuty.Value), (bool)cbTabmonitorReversePolarity.IsChecked) == false)
                 {
                     MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                 }
             }
             catch 
             {
                 MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);   
             }
           
        }

        /// <summary>
        /// Clears the broadcast flag and enables the serial link before toggling readback; the
        /// Debug tab's Read button only toggles.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            this.device.bBroadCastEnabled = false;
            SerialCom_BPEU2509.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Mirrors the Monitor polarity box onto the Debug one. The Debug box's own handler copies
        /// back a value that is already set, which raises no event, so the pair settles after one
        /// round.
        /// </summary>
        private void cbTabmonitorReversePolarity_Checked(object sender, RoutedEventArgs e)
        {
            this.cbTabDebugReversePolarity.IsChecked = (bool)this.cbTabmonitorReversePolarity.IsChecked;
        }

        private void cbTabmonitorReversePolarity_Unchecked(object sender, RoutedEventArgs e)
        {
            this.cbTabDebugReversePolarity.IsChecked = (bool)this.cbTabmonitorReversePolarity.IsChecked;
        }

        private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sets the device's read interval from the selected item, mirrors it onto the Debug combo
        /// and re-sends all three chart lengths. If the item does not convert to a UInt16, the
        /// catch sets the interval to 0 and clears bReadEndless.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);             
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabEepromReadConfig2_Click(object sender, RoutedEventArgs e)
        {
            device.ReadConfig2();
        }

        /// <summary>
        /// The three EEPROM option combos contribute their displayed text rather than their index,
        /// followed by four typed values, all passed to WriteConfig2 by position.
        /// </summary>
        private void btnTabEepromWriteConfig2_Click(object sender, RoutedEventArgs e)
        {
            string[] sVar = new string[9];
            sVar[0] = this.cbTabEepromEnableStatorVoltage.Text.ToString();
            sVar[1] = this.cbTabEepromLogicVoltageSourceSelection.Text.ToString(); 
            sVar[2] = this.cbTabEepromJoystickEnableInputBehaviour.Text.ToString();
            sVar[3] = this.tbtabEepromMaximumPermissableRate.Text;
            sVar[4] = this.tbtabEepromMinimumJoystickInputVoltage.Text;
            sVar[5] = this.tbtabEepromDeadBandVoltage.Text;
            sVar[6] = this.tbtabEepromMaximumJoystickInputVoltage.Text;
  
            device.WriteConfig2(sVar); 
        
        }

        /// <summary>
        /// Same as the Monitor interval handler without the chart length updates. Mirroring onto
        /// the Monitor combo raises that handler only when the item differs, and that handler is
        /// what re-sends the chart lengths.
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

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        /// <summary>
        /// Debug-tab copy of Set PWM, using the Debug duty box and polarity box. Failures show the
        /// same message.
        /// </summary>
        private void btnTabDebugSetPwm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetPwmDuty(Convert.ToUInt16(this.tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Debug-tab copy of the enable handler; only the Debug button's caption is updated here.
        /// </summary>
        private void btnTabDebugEnable_Click(object sender, RoutedEventArgs e)
        {
            bool bDirection;
            try
            {
                if (device.EnableOutput(Convert.ToUInt16(this.tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked, out bDirection) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    if (bDirection)
                    {

                        this.btnTabDebugEnable.Content = "Disable Out";
                    }
                    else
                    {
                        this.btnTabDebugEnable.Content = "Enable Out";
                    }
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }           
        }
        /// <summary>
        /// Updates both duty text boxes and the Monitor slider, then sends the Monitor slider's
        /// value with the Monitor polarity. The polarity handlers keep the two boxes equal, so this
        /// matches the Debug settings.
        /// </summary>
        private void sliderTabDebugSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.tbTabDebugPwmDuty.Text = ((ushort)this.sliderTabDebugSetPwmDuty.Value).ToString();
                this.tbTabMonitorPwmDuty.Text = ((ushort)this.sliderTabDebugSetPwmDuty.Value).ToString();                
                sliderTabMonitorSetPwmDuty.Value = sliderTabDebugSetPwmDuty.Value;
                if (device.SetPwmDuty(Convert.ToUInt16(this.sliderTabMonitorSetPwmDuty.Value), (bool)cbTabmonitorReversePolarity.IsChecked) == false)
                {
                    MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch
            {
                MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            } 
        }

        private void cbTabDebugReversePolarity_Checked(object sender, RoutedEventArgs e)
        {
            this.cbTabmonitorReversePolarity.IsChecked = (bool)this.cbTabDebugReversePolarity.IsChecked;
        }

        private void cbTabDebugReversePolarity_Unchecked(object sender, RoutedEventArgs e)
        {
            this.cbTabmonitorReversePolarity.IsChecked = (bool)this.cbTabDebugReversePolarity.IsChecked;
        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Builds the debug byte with check box n as bit n. Convert.ToByte on the boxed nullable
        /// gives 1 for checked and 0 for unchecked or indeterminate, since null converts to 0, and
        /// the &amp; 0x01 keeps one bit before the shift. For example, boxes 0 and 3 checked give
        /// 0x09.
        /// </summary>
        private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
        {
            byte bVal = 0x00;
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked)) & (0x01));
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked) & 0x01) << 1);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked) & 0x01) << 2);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked) & 0x01) << 3);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked) & 0x01) << 4);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked) & 0x01) << 5);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked) & 0x01) << 6);
            bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked) & 0x01) << 7);

            device.setDebugWord(bVal);
        }

        /// <summary>
        /// Toggles continuous readback for both tabs, whose Read buttons are switched together, so
        /// their caption is the state. Starting copies the Monitor interval to the Debug combo,
        /// parses it, switches both captions to "Stop", re-sends the three chart lengths and locks
        /// the log toggle while reading. Stopping calls ReadDeviceDataStop and restores the
        /// captions and the log toggle.
        /// </summary>
        public void ReadBackEnable()
        {
          
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                     cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                     device.bReadEndless = true;                                           
                     device.uiReadInterval = Convert.ToUInt16(this.cbTabMonitorReadInterval.Text);
                     this.btnTabMonitorRead.Content = "Stop";
                     this.btnTabDebugRead.Content = "Stop";
                     device.SetSeriesLength(1, this.uiChart1AxisXRange);
                     device.SetSeriesLength(2, this.uiChart2AxisXRange);
                     device.SetSeriesLength(3, this.uiChart3AxisXRange);
                     this.btnTabInfoEnableLog.IsEnabled = false;
                                  
                }
                catch
                {
                    // Interval text that does not parse reverts what the try set and clears the
                    // bound readback data.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    this.btnTabMonitorRead.Content = "Read";
                    this.btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // The read is requested after either path above. A false return shows the connect
                // prompt and restores both captions and the log toggle.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    this.btnTabMonitorRead.Content = "Read";
                    this.btnTabDebugRead.Content = "Read";
                    this.btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                device.ReadDeviceDataStop();
                this.btnTabMonitorRead.Content = "Read";
                this.btnTabDebugRead.Content = "Read";
                this.btnTabInfoEnableLog.IsEnabled = true;
            }           
        }

        /// <summary>
        /// Sets the tab at once, then again through a Render-priority dispatcher call, which runs
        /// after queued Normal and DataBind work. The index is therefore reapplied if that work
        /// changed the selection.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            this.tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(new Action(delegate()
            {
                this.tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
  
        /// <summary>
        /// An empty selection (-1) comes back as 255 because of the byte cast.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)this.tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Blocks until the dispatcher has run everything queued above Background priority, letting
        /// pending layout, rendering and input finish during a long operation on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                  new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Slides chart 1's X window forward. When the count passes the current maximum, the
        /// maximum becomes the count and the minimum trails it by 60 times the selected minutes;
        /// with "10 min", a count of 601 against a maximum of 600 gives a window of 1 to 601. The Y
        /// maximum only grows, to 1.2 times a new peak; for example, 50 over 10.0 sets 60.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart1AxisX.Maximum)
            {
                this.axisTabMonitorChart1AxisX.Maximum = uiCount;
                this.axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > this.axisTabMonitorChart1AxisY.Maximum)
            {
                this.axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding window and Y growth as UpdateChart1Axis, for chart 2 and its range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart2AxisX.Maximum)
            {
                this.axisTabMonitorChart2AxisX.Maximum = uiCount;
                this.axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > this.axisTabMonitorChart2AxisY.Maximum)
            {
                this.axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding window and Y growth as UpdateChart1Axis, for chart 3 and its range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart3AxisX.Maximum)
            {
                this.axisTabMonitorChart3AxisX.Maximum = uiCount;
                this.axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > this.axisTabMonitorChart3AxisY.Maximum)
            {
                this.axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clears the first series' dependent-axis maximum so that axis picks its own upper bound
        /// again. Chart2Init and Chart3Init do the same for the other two charts.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)(chartTabMonitorChart1.Series[0] as LineSeries).DependentRangeAxis).Maximum = null;
        }

        public void Chart2Init()
        {
            ((LinearAxis)(chartTabMonitorChart2.Series[0] as LineSeries).DependentRangeAxis).Maximum = null;
        }

        public void Chart3Init()
        {
            ((LinearAxis)(chartTabMonitorChart3.Series[0] as LineSeries).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Index 0 ("Off") passes -1 with false and clears the Y title. Any other index k selects
        /// readback k-1, resets the X axis to run from 0 to the current width and titles the Y axis
        /// with that value's label. It also resets the Y maximum to 10.0 so UpdateChart1Axis can
        /// grow it, and re-sends the series length. For example, index 2 plots "Iout [A]".
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            if (this.cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart1AxisX.Minimum = 0;
                this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
                this.axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart1AxisY.Maximum = 10.0;
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart1AxisY.Title = "";
            }
            
            GC.Collect();
        }

        /// <summary>
        /// Same selection logic as chart 1, for chart 2, its axes and series length.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            if (this.cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart2AxisX.Minimum = 0;
                this.axisTabMonitorChart2AxisX.Maximum = this.uiChart2AxisXRange;
                this.axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart2AxisY.Maximum = 10.0;
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart2AxisY.Title = "";
            }

            GC.Collect();
        }

        /// <summary>
        /// Same selection logic as chart 1, for chart 3, its axes and series length.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {          
            if (this.cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart3AxisX.Minimum = 0;
                this.axisTabMonitorChart3AxisX.Maximum = this.uiChart3AxisXRange;
                this.axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart3AxisY.Maximum = 10.0;
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart3AxisY.Title = "";
            }
           
            GC.Collect();
        }
        /// <summary>
        /// A selection of -1 is ignored. Otherwise the window width becomes 60 times the chosen
        /// minutes, for example 1800 for "30". The X maximum moves to the minimum plus that width
        /// while the minimum stays put, and the device is told the new series length.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                this.uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same width update as chart 1, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                this.uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + this.uiChart2AxisXRange;
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same width update as chart 1, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                this.uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + this.uiChart3AxisXRange;
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
        }
    }
}
