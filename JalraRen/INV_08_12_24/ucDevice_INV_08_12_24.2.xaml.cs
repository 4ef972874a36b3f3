/*
 * A WPF user control that shows one device's state and forwards user actions to the
 * Device_INV_08_12_24 object passed to its constructor. On each Loaded it builds tables of status
 * indicators, read-back boxes and calibration entries, and binds them through the tab control's
 * DataContext to device.DevReadBackData. Initialize wires the EEPROM list and three charts to the
 * device's collections. The button and selection handlers call device methods for reading,
 * logging, settings, calibration, EEPROM and firmware upload. ReadBackEnable starts and stops
 * continuous reading and keeps the Monitor and Debug Read buttons in step, while the
 * UpdateChartNAxis methods slide each chart's axes as data arrives.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;

namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Interaction logic for ucDevice_INV_08_12_24.xaml
    /// </summary>
    public partial class ucDevice_INV_08_12_24 : UserControl
    {
        /// <summary>
        /// Pairs one rectangle and its caption label with a one-way binding on the rectangle's
        /// Fill. The two flags choose among four converters: fault bit or on/off bit, each plain or
        /// inverted. The binding has no Source, so its path names a property of the rectangle's
        /// DataContext. The bit index goes to the converter as a string ConverterParameter, so the
        /// converter, not this struct, picks the bit out of the bound word.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label   lBit;
            public Binding bind;

            public StatusBit(System.Windows.Shapes.Rectangle _recBit, System.Windows.Controls.Label _lBit, string _sLabel,
                bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The caption is set here, replacing whatever Content the label had in markup, so
                // the Loaded tables decide every indicator's text.
                lBit.Content = _sLabel;
                bind = new Binding();
                // Example: the Monitor entry "Fan Fail " passes inverted and fault, so it gets
                // StatusToColorInverted; "CW Switch " passes neither flag and gets
                // StatusOnOffToColor.
                if (_bFaultbit)
                {
                    if (_bLogicInverted == false)
                        bind.Converter = new StatusToColor();
                    else
                        bind.Converter = new StatusToColorInverted();
                }
                else
                {
                    if (_bLogicInverted == false)
                        bind.Converter = new StatusOnOffToColor();
                    else
                        bind.Converter = new StatusOnOffToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index travels as text, e.g. bit 11 becomes "11".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Constructing the struct is enough to wire the indicator. Building a table again
                // on a later Loaded calls SetBinding on the same rectangle, and the new binding
                // replaces the old one.
                recBit.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Binds one read-back text box's Text one way to a DataContext property and keeps two
        /// names: sLabel, the caption with its unit, later used as a chart's Y-axis title, and
        /// sValueName, taken from the device's read-back table and listed in the chart selection
        /// boxes.
        /// </summary>
        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, System.Windows.Controls.Label _lVal,
                string _sLabel, string _sBindingSource, string _sValueName)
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
                // Being one-way, text typed into the box is not written back to the bound
                // property.
                tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds a calibration constant's editable value box, a box that shows its default, the
        /// caption and the default itself. The entry's position in saCalibrationVals is the
        /// constant index that the write handlers send, and the calibration control reaches these
        /// entries through the public array.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;
            public System.Windows.Controls.Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue,
                System.Windows.Controls.Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once here. The defaults sent to the device come from
                // uiDefaultValue, not from this box's text, so editing the box changes nothing
                // that is written.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        #region Class level variables
        /// <summary>
        /// Set only by the two-argument constructor. Loaded, Initialize and every handler that
        /// talks to the device dereference it, so it must be set before the control is loaded.
        /// </summary>
        public Device_INV_08_12_24 device = null;
        /// <summary>
        /// Created on the first Loaded and kept for later ones.
        /// </summary>
        public ucCalibration_INV_08_12_24 calib = null;
        /// <summary>
        /// Chart time windows in minutes. The strings fill the three range boxes as "1 min" to "60
        /// min", and a selected index maps back here to get the span as 60 × minutes axis units,
        /// e.g. "10" gives 600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };
        /// <summary>
        /// Current X span of chart 1 in axis units. It is 0 until Loaded selects index 1 in the
        /// range box, whose handler sets it to 600. It is passed to SetSeriesLength whenever the
        /// span, the read interval or the chart selection changes.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;

        /// <summary>
        /// Named booleans for the two positional flags of StatusBit. INVERTED and FAULT are both
        /// true and NOT_INVERTED and ONOFF are both false, so the pairs differ only in how the call
        /// sites read.
        /// </summary>
        private const Boolean STATUS_INVERTED = true;
        private const Boolean STATUS_FAULT = true;
        private const Boolean STATUS_NOT_INVERTED = false;
        private const Boolean STATUS_ONOFF = false;
        /// <summary>
        /// The indicator tables are rebuilt on every Loaded. Each entry keeps the binding that
        /// drives its rectangle.
        /// </summary>
        private StatusBit[] saDebugStatusBits = null;
        private StatusBit[] saStatusBits = null;
        private StatusBit[] saErrorBits = null;
        private StatusBit[] saWarningBits = null;
        private ReadBackValue[] saReadBackValues = null;
        /// <summary>
        /// Built in Loaded in calibration constant order, index 0 to 15; the calibration control
        /// reads it.
        /// </summary>
        public CalibrationVal[] saCalibrationVals = null;
        private StatusBit[] saCalibrationStatusBits = null;
        #endregion

        #region Constructor
        
        /// <summary>
        /// With this constructor device stays null. Loaded and Initialize dereference device, so
        /// the control must not be loaded before it is set.
        /// </summary>
        public ucDevice_INV_08_12_24()
        {
            InitializeComponent();
        }

        public ucDevice_INV_08_12_24(Device_INV_08_12_24 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;
            // Assigning the address text raises tbtabInfoAddr_TextChanged, which hands the
            // device's own address back to SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
            // Any license level other than 9 hides the EEPROM write, import and export buttons and
            // both write-target radio buttons. Reading the table and the double-click editor stay
            // available.
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                btnTabEepromWrite.Visibility = Visibility.Collapsed;
                btnTabEepromImportEepromTable.Visibility = Visibility.Collapsed;
                btnTabEepromExportEepromTable.Visibility = Visibility.Collapsed;

                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Collapsed;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region UserControl events
        /// <summary>
        /// WPF raises Loaded each time the control enters the visual tree, so this can run more
        /// than once. Combo boxes and the calibration control are filled or created only while
        /// empty or null, but the indicator, read-back and calibration tables are rebuilt each time
        /// and rebind the same controls. The order matters: Initialize runs first and needs device,
        /// and saReadBackValues must exist before the chart selection boxes list its names.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // The device picture comes from the application resources and is converted to a
            // BitmapImage for the Info tab.
            System.Windows.Media.Imaging.BitmapImage bi = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_inv_08_12_24);
            imgTabInfoDeviceImage.Source = bi;

            // The same interval list fills both the Monitor and Debug combo boxes. Their handlers
            // keep the two selections equal. They are filled on the first Loaded only.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // Setting index 0 inside the loop raises SelectionChanged once, on the first pass,
                // because later passes leave the selection unchanged. At that point the Debug box
                // is still empty, so the handler's mirroring has nothing to select.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // This selection's handler copies the item to the Monitor box, which already holds
                // it, so no further SelectionChanged follows.
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            // Debug tab indicators for the 16 bits of uiShutdownWord. Bits 0 to 8 use on/off
            // colours and bits 9 to 15 use inverted fault colours.
            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "CW Switch ",    STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "CCW Switch ",   STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Enable Motor",  STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "CW read",       STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "CCW read",      STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "Contactor",     STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "Joystick1",     STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "Joystick2",     STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "Fan FailFail ", STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiShutdownWord",   8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "Input UV ",     STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "Output OV",   STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "Motor OC",    STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "Switch Error",STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "Driver OTP",  STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "Motor OTP",   STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "Fail",        STATUS_INVERTED, STATUS_FAULT,  "uiShutdownWord",   15)
            };

            // Monitor tab indicators over the same 16 bits of uiShutdownWord. Bits 0 to 7 are
            // on/off and bits 8 to 15 are inverted fault, so bit 8 uses fault colours here but
            // on/off colours on the Debug tab.
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "CW Switch ",     STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "CCW Switch ",    STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable Motor",   STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "CW read",        STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "CCW read",       STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Contactor",      STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "Joystick1",      STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "Joystick2",      STATUS_NOT_INVERTED, STATUS_ONOFF,	"uiShutdownWord",  7),
                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Fan Fail ",      STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "Motor OTP",      STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  9),
                new StatusBit(recTabMonitorStatusBit10, lTabMonitorStatusBit10, "Driver OVP",   STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  10),
                new StatusBit(recTabMonitorStatusBit11, lTabMonitorStatusBit11, "Switch Error", STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  11),
                new StatusBit(recTabMonitorStatusBit12, lTabMonitorStatusBit12, "Motor OC",     STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  12),
                new StatusBit(recTabMonitorStatusBit13, lTabMonitorStatusBit13, "Input OV",     STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  13),
                new StatusBit(recTabMonitorStatusBit14, lTabMonitorStatusBit14, "Input UV",     STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  14),
                new StatusBit(recTabMonitorStatusBit15, lTabMonitorStatusBit15, "Fail",         STATUS_INVERTED,		STATUS_FAULT,	 "uiShutdownWord",  15)
            };
            // Twelve indicators over uiErrorIndicator1, using bits 0 to 3 and 8 to 15. Bits 4 to 7
            // have no indicator, and from entry 4 on the array index is not the bit index, e.g.
            // recTabMonitorErrorBit4 shows bit 8.
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit0, lTabMonitorErrorBit0, "Termistor Fault",     STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    0),
                new StatusBit(recTabMonitorErrorBit1, lTabMonitorErrorBit1, "Motor error",         STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    1),
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "Fan Fail1",           STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "Fan Fail2",           STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Joystick1 Fault",     STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    8),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Joystick2 Fault ",    STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    9),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Tamb OT",             STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    10),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Ths OT",              STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    11),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Tpin OT",             STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    12),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Comparator SC",       STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    13),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "I2C Fault",         STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    14),
                new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11, "Eeprom CRC Fault",  STATUS_INVERTED,     STATUS_FAULT,     "uiErrorIndicator1",    15)
            };

            // The sixteen calibration constants. Each entry's position is the index passed to
            // WriteCalibrationConst and WriteCalibrationConstDefault, and the per-value handlers
            // hard-code the same index for each box, so reordering entries changes which constant
            // a box writes.
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0,    "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1,    "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2,    "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3,    "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4,    "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5,    "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6,    "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7,    "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8,    "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9,    "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10,  "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11,  "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12,  "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2")
            };

            // A single on/off indicator bound to uiaDebugStatusWords, with 62 passed as its bit
            // parameter.
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled",	STATUS_NOT_INVERTED, STATUS_ONOFF,  "uiaDebugStatusWords", 62)
            };

            // Twelve read-back boxes. Their order is also the order of the chart selection entries
            // after "Off". Names come from device.saMonitorReadBackValues, which must have at
            // least 12 entries: entries 10 and 11 name the fan rows and 8 and 9 the joystick rows,
            // so for those four the device index and the position here differ.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVal1, lTabMonitorVal1, "Vout [V]",        "uiVout",                   device.saMonitorReadBackValues[0].sValName), 
                new ReadBackValue(tbTabMonitorVal2, lTabMonitorVal2, "Iout [A]",        "uiIout",                   device.saMonitorReadBackValues[1].sValName), 
                new ReadBackValue(tbTabMonitorVal3, lTabMonitorVal3, "Vin [V]",         "uiVin",                    device.saMonitorReadBackValues[2].sValName), 
                new ReadBackValue(tbTabMonitorVal4, lTabMonitorVal4, "Vmtr [V]",        "uiVmtr",                   device.saMonitorReadBackValues[3].sValName), 
                new ReadBackValue(tbTabMonitorVal5, lTabMonitorVal5, "Tamb [degC]",     "uiTamb",                   device.saMonitorReadBackValues[4].sValName), 
                new ReadBackValue(tbTabMonitorVal6, lTabMonitorVal6, "Ths [degC]",      "uiThs",                    device.saMonitorReadBackValues[5].sValName), 
                new ReadBackValue(tbTabMonitorVal7, lTabMonitorVal7, "Tmtr [degC]",     "uiTmtr",                   device.saMonitorReadBackValues[6].sValName),  
                new ReadBackValue(tbTabMonitorVal8, lTabMonitorVal8, "Tint [degC]",     "uiTint",                   device.saMonitorReadBackValues[7].sValName), 
                new ReadBackValue(tbTabMonitorVal9, lTabMonitorVal9, "Fan1 [rps]",      "uiFanSpeedRpm1",           device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVal10, lTabMonitorVal10, "Fan2 [rps]",    "uiFanSpeedRpm2",           device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorVal11, lTabMonitorVal11, "Jstc1[bit]",    "uiVjstc1",                 device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorVal12, lTabMonitorVal12, "Jstc2[bit]",    "uiVjstc2",                 device.saMonitorReadBackValues[9].sValName)
            };

            // Selecting index 1 ("10 min") raises the range handler, which sets uiChart1AxisXRange
            // to 600 and resizes the device's series 1.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // The same fill as chart 1; index 1 sets uiChart2AxisXRange to 600 through its
            // handler.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // The same fill for chart 3, which starts at a 600-unit span.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // "Off" takes index 0, so entry i + 1 means saReadBackValues[i] and the selection
            // handlers subtract 1. Selecting index 0 here runs the handler's Off branch.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // The same list as chart 1; chart 2 starts switched off.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // The same list for chart 3, which also starts switched off.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // The Info tab text is refreshed from the device on every Loaded.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration control is given this control so it can reach saCalibrationVals and
            // the device. It is placed in column 1, row 1 of the Calibration grid, on the first
            // Loaded only.
            if (calib == null)
            {
            calib = new ucCalibration_INV_08_12_24(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }

            // By this point the interval boxes' handlers have already stored the first interval in
            // device.uiReadInterval.
            device.UpdateReadInterval();

            // ItemsSource is reassigned on every Loaded and the selection goes back to the first
            // network entry. Write Settings sends the selected index, not its text.
            cbTabInfoUSEUnetwork.ItemsSource = device.sUsEuNetwrok;
            cbTabInfoUSEUnetwork.SelectedIndex = 0;

            // The voltage list is filled once in saVouts order, so a selected index matches a
            // saVouts position. The selection still returns to 0 on every Loaded.
            if (cbTabInfoVoltageOutput.Items.Count == 0)
            foreach(Device_INV_08_12_24.Vouts vout in device.saVouts)
            {
                cbTabInfoVoltageOutput.Items.Add(vout.uiNominalVoltage);
            }

            cbTabInfoVoltageOutput.SelectedIndex = 0;
        }

        /// <summary>
        /// This function initializes dataContext binding for all monitor items.
        /// </summary>
        public void Initialize()
        {
            // The tab control's DataContext flows down to the indicators and read-back boxes
            // inside it, and their binding paths name properties of DevReadBackData.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
            // Only the tab headers are hidden. The TabControl still shows the selected tab's
            // content, so tabs are switched only by setting SelectedIndex, as SelectTab does.
            tabiInfo.Visibility = Visibility.Hidden;
            tabiMonitor.Visibility = Visibility.Hidden;
            tabiDebug.Visibility = Visibility.Hidden;
            tabiEEPROM.Visibility = Visibility.Hidden;
            tabiCalibration.Visibility = Visibility.Hidden;
            tabiUpload.Visibility = Visibility.Hidden;

            // Clearing the background lets whatever is behind the control show through the tab
            // area.
            tcDeviceControlTabs.Background = null;

            // The list view binds to device.EepromData. Below, each chart's first line series
            // draws straight from the device's series collections 0, 1 and 2, so chart points come
            // only from those collections.
            lvTabEepromEepromData.DataContext = device.EepromData;

            ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // A TabControl places a tab's content in the visual tree only while that tab is
            // selected. Selecting tabs 0 to 5 in turn loads every tab's content once so its
            // bindings attach, and the last step returns to tab 0.
            tcDeviceControlTabs.SelectedIndex = 0;

            tcDeviceControlTabs.SelectedIndex = 1;

            tcDeviceControlTabs.SelectedIndex = 2;

            tcDeviceControlTabs.SelectedIndex = 3;

            tcDeviceControlTabs.SelectedIndex = 4;

            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;

            // The backup, restore and hold-in-bootloader buttons and canvas1 are collapsed on
            // every Initialize, so their handlers run only if these are made visible again.
            btnTabUploadHoldInBootloader.Visibility = Visibility.Collapsed;
            btnTabUploadBackUp.Visibility = Visibility.Collapsed;
            btnTabUploadRestore.Visibility = Visibility.Collapsed;
            canvas1.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Timer events
        /// <summary>
        /// Painting the rectangle directly sets a local Fill value, which takes the place of the
        /// Fill binding made for debug bit 0 in Loaded.
        /// </summary>
        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        #endregion

        #region Dev Info tab methods
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Convert.ToByte throws on empty, non-numeric or out-of-range text such as "256" or "-1".
        /// The empty catch drops those cases, so SetAddressForGUI is called only for text from 0 to
        /// 255.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        /// <summary>
        /// A save dialog picks the log path. A chosen file is created, or truncated to empty if it
        /// exists, and its path is shown only once the file exists, which Enable Log then requires.
        /// The "Opening file..." line goes to the Upload tab's status log.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            Nullable<bool> result = dlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {
                try
                {
                    // Close releases the stream that File.Create opens, so no handle stays on the
                    // file.
                    System.IO.File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if(System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// The button caption holds the state: "Enable Log" means logging is off, and any other
        /// caption turns it off.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {

            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if(System.IO.File.Exists(tbTabInfoLogFile.Text))
                {
                    // The path box and Browse button are locked while logging, so the path passed
                    // here stays the one shown until logging is disabled.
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
                // Disabling passes the same path and format with false.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip="Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sends the network and output voltage choices by index, along with the save-to-EEPROM
        /// check box as the save flag.
        /// </summary>
        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            byte bSelectedVout = (byte)cbTabInfoVoltageOutput.SelectedIndex;
            device.WriteSettings_new((ushort)cbTabInfoUSEUnetwork.SelectedIndex, (Boolean)cbTabInfoSettingsSaveToEeprom.IsChecked, bSelectedVout);
        }

        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSettings_new();
        }
        #endregion

        #region Upload  tab methods
        /// <summary>
        /// Every accepted dialog replaces the device's Bootloader with a new one and asks it to
        /// parse the file. Upload later uses whatever Bootloader this leaves on the device, so
        /// choosing a file here is the step that precedes Upload.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sError;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            Nullable<bool> result = dlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            // Broadcast is cleared before the dialog result is checked, so the branch below runs
            // whenever a file was chosen.
            device.bBroadCastEnabled = false;

            if (result == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader = new Bootloader_INV_08_12_24();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // On success sError still carries text, which is appended to the log. On
                    // failure the fail status and a message box appear, and the new Bootloader
                    // stays assigned.
                    if(device.Bootloader.OpenHexFile(dlg.FileName, out sError))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sError);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ","Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {

                }
            }
        }
        /// <summary>
        /// After confirmation, communication with every device in DeviceManager.DevList stops and
        /// the serial transmit buffer is reset once per device. The UI thread then waits 100 ms,
        /// and only this device is re-enabled. The Bootloader created by Browse then gets the log
        /// box, progress bar and break button and starts with mode 0 for this device's address.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo,MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                // Sleep blocks the UI thread, so nothing else runs on it during these 100 ms.
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.bBroadCastEnabled = false;
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr, 0);
                }
                else
                {

                }
            }
        }
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }
        /// <summary>
        /// Break goes to the current Bootloader, and the broadcast flag is cleared afterwards
        /// either way.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {

            }
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The same stop, wait and re-enable sequence as Upload, but with a fresh Bootloader
        /// started with mode 2, so no file chosen in Browse is involved.
        /// </summary>
        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.Bootloader = new Bootloader_INV_08_12_24();
                device.bBroadCastEnabled = false;
                device.Bootloader.tbLog = tbTabUploadStatusLog;
                device.Bootloader.pbarLog = pbarTabUploadProgress;
                device.Bootloader.btnBreakUpload = btnBreakUpload;
                device.Bootloader.StartFWUpload(device.bDevAddr, 2);
            }
        }
        /// <summary>
        /// The same sequence as Restore, with a fresh Bootloader started with mode 1.
        /// </summary>
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_INV_08_12_24.ResetTxBuffer();
                }
                System.Threading.Thread.Sleep(100);

                device.EnableCommunication();
                device.Bootloader = new Bootloader_INV_08_12_24();
                device.bBroadCastEnabled = false;
                device.Bootloader.tbLog = tbTabUploadStatusLog;
                device.Bootloader.pbarLog = pbarTabUploadProgress;
                device.Bootloader.btnBreakUpload = btnBreakUpload;
                device.Bootloader.StartFWUpload(device.bDevAddr, 1);
            }
        }

        /// <summary>
        /// The same stop, wait and re-enable sequence without any confirmation dialog, with a fresh
        /// Bootloader started with mode 3.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_INV_08_12_24.ResetTxBuffer();
            }
            System.Threading.Thread.Sleep(100);

            device.EnableCommunication();
            device.Bootloader = new Bootloader_INV_08_12_24();
            device.bBroadCastEnabled = false;
            device.Bootloader.tbLog = tbTabUploadStatusLog;
            device.Bootloader.pbarLog = pbarTabUploadProgress;
            device.Bootloader.btnBreakUpload = btnBreakUpload;
            device.Bootloader.StartFWUpload(device.bDevAddr, 3);
        }
        #endregion

        #region Calibration tab methods
        /// <summary>
        /// Asks the device for all calibration data; the value boxes are not filled here.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is checked first, so an invalid text (non-numeric or above 65535) shows a
            // message before anything is sent.
            ushort[] uiaCalibVals = new ushort[saCalibrationVals.Length];
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                if (!ushort.TryParse(saCalibrationVals[i].tbValue.Text, out uiaCalibVals[i]))
                {
                    MessageBox.Show("Invalid calibration value: " + saCalibrationVals[i].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // Writes go out one constant at a time in index order, 16 WriteCalibrationConst calls
            // in all; e.g. index 3 carries the value from the "Pwm Iprim" box.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, uiaCalibVals[i]);
            }
        }
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each entry's uiDefaultValue in index order, e.g. index 3 sends 600 and index 13
        /// sends 50000. The value boxes are left unchanged.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The caption follows the bool that EnableCalibrationMode returns: true shows "Disable
        /// Calibration Mode" and false shows "Enable Calibration Mode".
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

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Writes constant 0 from its own box. Convert.ToUInt16 throws on empty, non-numeric,
        /// negative or above-65535 text, and an exception from the write itself lands in the same
        /// catch, so both show the invalid-value message with entry 0's caption.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[0].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The same pattern for constant 1. The hard-coded index, the box and the caption taken
        /// from saCalibrationVals[1] must all refer to position 1.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[1].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[2].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[3].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Constant 4, "Vout Set Gain1"; like the others it is sent only when its text parses as 0
        /// to 65535.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[4].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[5].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Constant 6, "Vint Gain", written from tbTabCalibrationCalibVal6 alone, with no check on
        /// the other boxes.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[6].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[7].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[8].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[9].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[10].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[11].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[12].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Constant 13, "Vout PWM", whose default of 50000 is still within the ushort range the
        /// conversion accepts.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[13].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[14].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Constant 15, the last entry of saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Invalid calibration value: " + saCalibrationVals[15].lValue.Content, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        #endregion

        #region Eeprom tab methods
        /// <summary>
        /// Clears the EEPROM on the device; there is no confirmation dialog.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }
        #endregion

        #region Monitor tab methods
        /// <summary>
        /// Clears broadcast and turns serial communication on, then toggles reading through
        /// ReadBackEnable, which the Debug tab's Read button also uses.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_INV_08_12_24.EnableSerialCom(true);
            ReadBackEnable();
        }

        private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Stores the chosen interval on the device and mirrors the choice into the Debug box, then
        /// sets the three series lengths again from the current chart spans. If conversion throws,
        /// the interval becomes 0 and endless reading is switched off.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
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

        #region Eeprom Tab
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor shows only while ReadEeprom runs on the UI thread. Afterwards the
            // cursor is forced to Arrow instead of being cleared.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // true means the customer-only radio button is checked; with the internal-and-customer
            // radio button checked, false is passed.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked) == true)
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

        /// <summary>
        /// Only a double click on an actual row opens the editor. If the clicked element has no
        /// item container, as with the header or empty space, the method returns early.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short index;
            //Retrieving Item's Index.
            var item = sender as ItemsControl;
            var src = e.OriginalSource as DependencyObject;
            if (item == null || src == null) return;
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue) return;
            object itemObj = item.ItemContainerGenerator.ItemFromContainer(container);
            if (itemObj != null)
            {
                // The row comes from SelectedIndex, which the first click of the double click set,
                // and the selection is then cleared. The dialog gets the address and the decimal,
                // hex and ASCII texts copied from EepromContent at that index.
                if ((short)lvTabEepromEepromData.SelectedIndex > -1)
                {
                    index = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;

                    //Open pop up windows
                    winEepromDataChange oNewWindow = new winEepromDataChange(device.EepromData.EepromContent[index].sAddress,
                        device.EepromData.EepromContent[index].sValDec,
                        device.EepromData.EepromContent[index].sValHex,
                        device.EepromData.EepromContent[index].sValAscii);

                    // The dialog's Left and Top come from the mouse position measured relative to
                    // the main window.
                    oNewWindow.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    oNewWindow.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                    //if pop up exited succesfully write new value
                    if (oNewWindow.ShowDialog() == true)
                    {
                        // The new value is read from the dialog's decimal box and must be 0 to
                        // 255. The row index is cast to byte, which limits editing to the first
                        // 256 rows. Other text shows a warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(oNewWindow.tbDec.Text), (byte)index);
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
        /// The chosen file is created or emptied first and its existence is confirmed. Only then
        /// does ExportEepromTable write it, and its bool picks the success message or the format
        /// checklist.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                try
                {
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
                }
                else
                {
                    if(device.ExportEepromTable(dlg.FileName))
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
        /// The file must exist, and the user must confirm before ImportEepromTable loads it. A
        /// false return shows the same format checklist as export.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                if (System.IO.File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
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
        }
        #endregion

        #region Debug Tab
        /// <summary>
        /// Mirrors the Monitor handler: it stores the interval and copies the item to the Monitor
        /// box, whose handler then also resets the three series lengths. Setting an item a box
        /// already holds raises nothing further, so the exchange stops after one round.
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
        /// Toggles reading through ReadBackEnable without the broadcast and serial steps that the
        /// Monitor Read button runs first.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Packs check boxes 0 to 7 into one byte, box n at bit n. Convert.ToByte gives 1 for
        /// checked and 0 for unchecked or a null indeterminate state, and the mask keeps one bit.
        /// Example: boxes 0 and 3 checked give 0x01 | 0x08 = 0x09.
        /// </summary>
        private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
        {
            byte bDebugBits = 0x00;

            bDebugBits |= (byte)(Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked) & 0x01);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked) & 0x01) << 1);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked) & 0x01) << 2);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked) & 0x01) << 3);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked) & 0x01) << 4);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked) & 0x01) << 5);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked) & 0x01) << 6);
            bDebugBits |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked) & 0x01) << 7);

            device.setDebugWord(bDebugBits);
        }
        #endregion
        #region Custom methods

        /// <summary>
        /// Toggles continuous reading using the Read and Stop captions of the Monitor and Debug
        /// buttons, which are always set together. While reading runs, the log button is disabled,
        /// so logging can be switched only when reading is stopped.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    // The interval comes from the Monitor box text. A failed conversion lands in
                    // the catch, which switches endless reading off, restores the Read captions
                    // and clears the bound data.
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

                // ReadDeviceData is called even after the catch path. A false return is shown as a
                // disconnected message, and both buttons go back to Read with logging re-enabled.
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
            else

                if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // A "Stop" caption means reading is running: it is stopped, both captions return
                // to Read and the log button is enabled again.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }


        /// <summary>
        /// Selects the tab at once, then queues the same assignment on the dispatcher at Render
        /// priority, so it runs again after work already queued ahead of it.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// With no tab selected SelectedIndex is -1, which the cast turns into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return ((byte)tcDeviceControlTabs.SelectedIndex);
        }

        //This method forces to process all messages in the Dispatcher´s queue.
        public void DoEvents()
        {
            // Invoke blocks until the empty delegate runs. At Background priority it runs after
            // queued work of higher priority, such as rendering and input, so pending UI updates
            // are processed first.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
        }


        /// <summary>
        /// Slides the X window once the sample count passes the axis maximum: the maximum becomes
        /// the count and the minimum trails it by the selected span. Example with "10 min": a count
        /// of 601 over a maximum of 600 gives 601 and 1. The Y maximum only grows, to 1.2 × a
        /// larger peak; e.g. a peak of 50 over 10 gives 60.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = uiCount - (60 * (ushort)Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// The same sliding window and Y growth as chart 1, using chart 2's axes and range box.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = uiCount - (60 * (ushort)Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// The same sliding window and Y growth as chart 1, using chart 3's axes and range box.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = uiCount - (60 * (ushort)Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Sets the first line series' Y axis Maximum to null, which hands the top of the range
        /// back to the axis's automatic scaling. The series' DependentRangeAxis must be a
        /// LinearAxis for the cast to succeed.
        /// </summary>
        public void Chart1Init()
        {
            ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)
                ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis)
                .Maximum = null;
        }
        /// <summary>
        /// The same reset for chart 2's Y axis.
        /// </summary>
        public void Chart2Init()
        {
            ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)
                ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis)
                .Maximum = null;
        }
        /// <summary>
        /// The same reset for chart 3's Y axis.
        /// </summary>
        public void Chart3Init()
        {
            ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)
                ((System.Windows.Controls.DataVisualization.Charting.LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis)
                .Maximum = null;
        }
        #endregion  

        /// <summary>
        /// Index 0 is "Off": the device gets -1 with false and the Y title is cleared. A value k
        /// &gt; 0 selects saReadBackValues[k - 1]: the device series is pointed at it, X restarts
        /// from 0 to the current span, and the Y axis takes that value's caption and a maximum of
        /// 10 for UpdateChart1Axis to grow from. The series length is then reset.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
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
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // A full garbage collection runs after every change of selection.
            GC.Collect();
        }

        /// <summary>
        /// The same as chart 1 for chart 2, with the index passed as a short.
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
        /// The same as chart 1 for chart 3.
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
        /// Turns the chosen minutes into a span, e.g. index 2 ("30") gives 1800. The X maximum
        /// becomes minimum + span, which keeps the window's start, and the device series length
        /// follows. The &gt; -1 test skips the event that fires when the selection is cleared.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// The same span update for chart 2.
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
        /// The same span update for chart 3.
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
        /// Each Up and Down button pair calls one device method, passing true for Up and false for
        /// Down.
        /// </summary>
        private void btnUndervoltagecmdUp_Click(object sender, RoutedEventArgs e)
        {
            device.SetCunterVoltage(true);
        }

        private void btnUndervoltagecmdDown_Click(object sender, RoutedEventArgs e)
        {
            device.SetCunterVoltage(false);
        }

        /// <summary>
        /// The CLPM level pair follows the same pattern: true from Up and false from Down.
        /// </summary>
        private void btnCLPMLevelUp_Click(object sender, RoutedEventArgs e)
        {
            device.SetCLPMLevel(true);
        }

        private void CLPMLevelDown_Click(object sender, RoutedEventArgs e)
        {
            device.SetCLPMLevel(false);
        }
    }
}
