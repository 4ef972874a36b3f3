/*
 * Drives a WPF user control that monitors, debugs, calibrates and updates the firmware of one
 * power supply through the device object passed to its constructor. Button and selection handlers
 * turn user input into calls on that device object. The device's read-back data, EEPROM table,
 * connected-device list and chart series flow back into the controls through bindings set in
 * Initialize and the Loaded handler. The Read buttons on the monitor and debug tabs share one
 * start/stop state, held in their caption text. Public methods for chart axes, the status log, the
 * progress bar and tab selection let other code drive the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Imaging;
using System.Timers;
using System.Windows.Data;
using System.Windows.Media;
using JalraRen.Properties;
using System.Diagnostics;
using System.CodeDom;

namespace JalraRen.TCP3500_1048S368G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_1048S368G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1048S368G : UserControl
    {
        /// <summary>
        /// Device object that nearly every handler reads or writes through. The parameterised
        /// constructor assigns it, and the Loaded handler reads it at once, so it must be set
        /// before the control loads.
        /// </summary>
        public Device_TCP3500_1048S368G device;
        /// <summary>
        /// Calibration panel hosted in the calibration tab. The Loaded handler creates it only
        /// while this is null, so later Loaded events reuse the same panel instead of adding a
        /// second one to the grid.
        /// </summary>
        public ucCalibration_TCP3500_1048S368G calib;
        /// <summary>
        /// Time-window choices in minutes for the three charts. The axis-range handlers and
        /// UpdateChartNAxis index this array with the selected box index and multiply the entry by
        /// 60, so index 1, "10", gives 600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };
        /// <summary>
        /// Width of chart 1's X window, 60 times the selected minutes entry. It is 0 until the
        /// axis-range box first raises SelectionChanged during Loaded. The largest choice, "60",
        /// gives 3600, which fits a ushort. The value is handed to device.SetSeriesLength whenever
        /// the interval, source or range changes.
        /// </summary>
        public ushort uiChart1AxisXRange;
        /// <summary>
        /// Chart 2's window width, kept the same way as chart 1's from the chart 2 range box.
        /// </summary>
        public ushort uiChart2AxisXRange;
        /// <summary>
        /// Chart 3's window width, kept the same way from the chart 3 range box.
        /// </summary>
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Ties one status rectangle's fill to a single bit of a read-back word. The label text is
        /// set once, and the colour then follows the bound data.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// Bits created with _bLogicInverted true use StatusToColorInverted, so the same bit
            /// value is painted with the opposite meaning. The bit index reaches the converter as
            /// text through ConverterParameter, for example bit 12 becomes "12".
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                bind = new Binding();
                if (!_bLogicInverted)
                    bind.Converter = new StatusToColor();
                else
                    bind.Converter = new StatusToColorInverted();
                // The path names a property resolved against the rectangle's DataContext.
                // Initialize sets the tab control's DataContext to device.DevReadBackData, so
                // names such as "uiStatusWord" refer to members of that object.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding is attached to the rectangle passed in, which is the same reference
                // stored in recBit.
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        /// <summary>
        /// Pairs one monitor text box with a read-back property. It also keeps the display label
        /// and the device-supplied value name: the name fills the chart selection lists and the
        /// label becomes the chart's Y axis title.
        /// </summary>
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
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
                // The text follows the bound property one way, so typing into the box does not
                // change the device data.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// Holds one calibration constant's edit box, its default box and its default number. The
        /// entry's position in saCalibrationVals is the constant index that the write handlers pass
        /// to the device.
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
                // The default is shown at once. uiDefaultValue keeps the number that
                // btnTabCalibrationWriteDefault_Click sends.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        /// <summary>
        /// Bit sets for the debug, monitor status, monitor error and monitor warning panels. The
        /// Loaded handler builds them and builds them again, with fresh bindings, on each later
        /// Loaded event.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;
        /// <summary>
        /// Thirteen read-back values in a fixed order. Chart selection index k picks entry k-1,
        /// because index 0 of each chart box is "Off".
        /// </summary>
        ReadBackValue[] saReadBackValues;

        /// <summary>
        /// Sixteen calibration entries, index 0 to 15. Each matches the per-constant write button
        /// and text box with the same number.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        #region Constructor, Initialize, Loaded
        /// <summary>
        /// Builds the controls but leaves device unassigned. The Loaded handler reads device, so
        /// device must be set before this form of the control is loaded.
        /// </summary>
        public ucDevice_TCP3500_1048S368G()
        {
            InitializeComponent();
        }
        /// <summary>
        /// device is assigned before tbtabInfoAddr.Text is written. That write raises
        /// tbtabInfoAddr_TextChanged, which calls device.SetAddressForGUI.
        /// </summary>
        public ucDevice_TCP3500_1048S368G(Device_TCP3500_1048S368G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // Selects the first tab before Initialize cycles through all of them.
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master licence, the EEPROM write, import and export buttons and both
            // write-target radio buttons are hidden. Hidden keeps their layout space, unlike
            // Collapsed.
            if(!License.isMasterLicense)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Binds the tab control, EEPROM list, upload address list and the three chart series to
        /// the device's data. It also collapses every tab header, so tabs are chosen from code, for
        /// example through SelectTab.
        /// </summary>
        public void Initialize()
        {
            /*Binding for DevReadBackData structure*/
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            /*Turn-off visibility of pages*/
            tabiInfo.Visibility = Visibility.Collapsed;
            // A collapsed TabItem hides its header, but it can still be selected through
            // SelectedIndex, which the cycle below and SelectTab rely on.
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            /*Make tab control background transparent*/
            tcDeviceControlTabs.Background = null;

            /*Binding for eeprom data structure*/
            lvTabEepromEepromData.DataContext = device.EepromData;

            // The upload tab's address list shows device.DevReadBackData.DevicesConnectedList as
            // its items.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Selects each tab from 0 to 5 in turn and then returns to 0. Each tab's content is
            // thereby made the selected content once, and the first tab is left showing.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        /// <summary>
        /// Runs on every Loaded event. The Items.Count checks and the calib null check stop a
        /// second Loaded from adding duplicate combo entries or a second calibration panel. The
        /// status bits, calibration entries and read-back values are rebuilt each time.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            
            /*Load device image*/
            BitmapImage bmp = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048s368g);
            // The device picture comes from an embedded resource, converted by
            // Device_Template.ReturnImage.
            imgTabInfoDeviceImage.Source = bmp;

            // Both read-interval boxes list device.GetReadIntervals and start on entry 0. That
            // selection raises their handlers, which pass the interval to the device before any
            // read is started.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            /*Initialize debug sbt bits*/            
            //Binding status bits
            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary",  true,  "uiaDebugStatusWords", 0 ),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true,  "uiaDebugStatusWords", 1 ),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV",          true,  "uiaDebugStatusWords", 2 ),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV",          true,  "uiaDebugStatusWords", 3 ),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV",      true,  "uiaDebugStatusWords", 4 ),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV",      true,  "uiaDebugStatusWords", 5 ),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV",      true,  "uiaDebugStatusWords", 6 ),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV",      true,  "uiaDebugStatusWords", 7 ),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV",      true,  "uiaDebugStatusWords", 8 ),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV",      true,  "uiaDebugStatusWords", 9 ),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error",  true,  "uiaDebugStatusWords", 10 ),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning",  true,  "uiaDebugStatusWords", 11 ),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary",  true,  "uiaDebugStatusWords", 12 ),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error",  true,  "uiaDebugStatusWords", 13 ),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning",  true,  "uiaDebugStatusWords", 14 ),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit",  true,  "uiaDebugStatusWords", 15 ),
                
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary",  true,  "uiaDebugStatusWords", 16 ),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true,  "uiaDebugStatusWords", 17 ),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output",         true,  "uiaDebugStatusWords", 18 ),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV",           true,  "uiaDebugStatusWords", 19 ),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV",           true,  "uiaDebugStatusWords", 20 ),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error",  true,  "uiaDebugStatusWords", 21 ),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true,  "uiaDebugStatusWords", 22 ),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By",          true,  "uiaDebugStatusWords", 23 ),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin",    true,  "uiaDebugStatusWords", 24 ),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",       false, "uiaDebugStatusWords", 25 ),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",        false, "uiaDebugStatusWords", 26 ),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",   false, "uiaDebugStatusWords", 27 ),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",           false, "uiaDebugStatusWords", 28 ),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",            false, "uiaDebugStatusWords", 29 ),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",             false, "uiaDebugStatusWords", 30 ),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",  false, "uiaDebugStatusWords", 31 ),

                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH",            false, "uiaDebugStatusWords", 32 ),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA",           false, "uiaDebugStatusWords", 33 ),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",         false, "uiaDebugStatusWords", 34 ),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA",                false, "uiaDebugStatusWords", 35 ),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ",                false, "uiaDebugStatusWords", 36 ),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP",                false, "uiaDebugStatusWords", 37 ),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",           false, "uiaDebugStatusWords", 38 ),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",            false, "uiaDebugStatusWords", 39 ),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",             false, "uiaDebugStatusWords", 40 ),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",          false, "uiaDebugStatusWords", 41 ),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",  false, "uiaDebugStatusWords", 42 ),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA",                false, "uiaDebugStatusWords", 43 ),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA",                false, "uiaDebugStatusWords", 44 ),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",                false, "uiaDebugStatusWords", 45 ),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",                false, "uiaDebugStatusWords", 46 ),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN",   false, "uiaDebugStatusWords", 47 ),


                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",  true,  "uiaDebugStatusWords", 59 ),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error",  true,  "uiaDebugStatusWords", 60 ),
        };


            /*Initialize monitor sbt bits*/
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ",  true,  "uiStatusWord", 0 ),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true,  "uiStatusWord", 1 ),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable",          true,  "uiStatusWord", 2 ),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW",          true,  "uiStatusWord", 3 ),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present",      false,  "uiStatusWord", 4 ),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW",      true,  "uiStatusWord", 5 ),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy",          true,  "uiStatusWord", 6 ),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase",          true,  "uiStatusWord", 7 ),
            };
            /*Initialize monitor error bits*/
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ",  true,  "uiErrorIndicator1", 2 ),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true,  "uiErrorIndicator1", 3 ),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV",          true,  "uiErrorIndicator1", 4 ),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV",          true,  "uiErrorIndicator1", 5 ),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current",      true,  "uiErrorIndicator1", 6 ),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp",      true,  "uiErrorIndicator1", 7 ),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power",      true,  "uiErrorIndicator1", 8 ),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current",      true,  "uiErrorIndicator1", 9 ),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error",      true,  "uiErrorIndicator1", 10 ),

                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail",      true,  "uiErrorIndicator2", 0 ),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail",      true,  "uiErrorIndicator2", 1 ),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail",      true,  "uiErrorIndicator2", 2 ),
            };
            /*Initialize monitor warning bits*/
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ",  true,  "uiWarningIndicator", 7 ),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true,  "uiWarningIndicator", 8 ),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true,  "uiWarningIndicator", 11 ),
            };
            
            /*Initialize calibration values storage*/
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 0x8000, tbTabCalibrationCalibVal0,     lTabCalibrationCalibVal0,    "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 0x8000, tbTabCalibrationCalibVal1,     lTabCalibrationCalibVal1,    "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 0x8000, tbTabCalibrationCalibVal2,     lTabCalibrationCalibVal2,    "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600,    tbTabCalibrationCalibVal3,     lTabCalibrationCalibVal3,    "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 0x8000, tbTabCalibrationCalibVal4,    lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0,      tbTabCalibrationCalibVal5,     lTabCalibrationCalibVal5,    "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 0x8000,      tbTabCalibrationCalibVal6,     lTabCalibrationCalibVal6,    "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0,      tbTabCalibrationCalibVal7,     lTabCalibrationCalibVal7,    "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 0x8000, tbTabCalibrationCalibVal8,    lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0,      tbTabCalibrationCalibVal9,     lTabCalibrationCalibVal9,    "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 0x8000, tbTabCalibrationCalibVal10,    lTabCalibrationCalibVal10,   "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0,     tbTabCalibrationCalibVal11,    lTabCalibrationCalibVal11,   "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500,     tbTabCalibrationCalibVal12,    lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000,      tbTabCalibrationCalibVal13,    lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 0x8000,      tbTabCalibrationCalibVal14,    lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0,      tbTabCalibrationCalibVal15,    lTabCalibrationCalibVal15, "Vout Set Offset2"),
   
            };

            /*Initialize read back variables*/
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]",  "uiVinL1",  device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]",  "uiVinL2",  device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]",  "uiVinL3",  device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]",  "uiFreqL1",  device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]",  "uiFreqL2",  device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]",  "uiFreqL3",  device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]",  "uiTamb",  device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]",  "uiVout",  device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]",  "uiIout",  device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]",  "uiPout",  device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]",  "uiVint",  device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]",  "uiVref",  device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]",  "uiTsec",  device.saMonitorReadBackValues[12].sValName),

            };
            /*Monitor charts setup*/
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Each axis-range box is filled once with the minute choices plus " min" and set
                // to index 1. That selection raises the range handler, which sets the chart's
                // width to 600 and applies it to the axis and the series length.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1; ;
            }
            // Chart 2's range box gets the same choices and default as chart 1 and feeds
            // uiChart2AxisXRange.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1; ;
            }
            // Chart 3's range box gets the same choices and default and feeds uiChart3AxisXRange.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1; ;
            }




            // Each chart's source box lists "Off" followed by the thirteen read-back value names,
            // so box index k maps to saReadBackValues[k-1]. Selecting index 0 raises the selection
            // handler, which starts the chart switched off.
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

            // The device information text is read once per Loaded event from device.GetDeviceInfo.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration panel receives this control and is placed in row 1, column 1 of the
            // calibration grid. Later Loaded events skip this block.
            if (calib == null)
            {
            calib = new ucCalibration_TCP3500_1048S368G(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
        }
        #endregion

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }
        #region Debug
        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }
        #endregion

        #region Tab Info
        /// <summary>
        /// device.ResetAddress is called only after a Yes. Choosing No sends nothing.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }
        /// <summary>
        /// Non-numeric or empty text makes the first conversion throw before anything is sent, and
        /// the catch shows the prompt. On success, the new address is copied into tbtabInfoAddr,
        /// which raises its TextChanged handler. The upload list is then cleared and refilled with
        /// just that address.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(System.Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                device.ClearDeviceToUploadList();
                device.AddDeviceToUploadList(System.Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }
        /// <summary>
        /// Runs on every edit, including the constructor's assignment. Text that does not convert
        /// to a byte is ignored, so SetAddressForGUI is not called for it. For example, typing "3"
        /// then "30" sends 3 and then 30, while "300" sends nothing.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(System.Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }
        /// <summary>
        /// Lets the user pick a log path and creates the file there at once. File.Create empties a
        /// file that already exists. "Opening file..." is appended to the upload status log even
        /// when the dialog is cancelled.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Title = "Open file";
            dialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            
            Nullable<bool> result = dialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                try
                {
                    File.Create(dialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The file must exist after creation before its path is stored in
                // tbTabInfoLogFile. btnTabInfoEnableLog_Click checks that path again before
                // logging starts.
                if (!File.Exists(dialog.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    tbTabInfoLogFile.Text = dialog.FileName;

                }
            }
        }
        /// <summary>
        /// Uses the button caption as the logging state. "Enable Log" starts CSV logging to the
        /// chosen file if it exists; any other caption stops logging. While logging, the path box
        /// and the Browse button are disabled, so the target file stays fixed until logging stops.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (btnTabInfoEnableLog.Content.ToString() == "Enable Log")
            {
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
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                // Stopping passes false with the same path and format. The controls are then
                // re-enabled so a new file can be chosen.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }
        #endregion
        #region Tab Monitor /Debug
        #region Control buttons and others(Monitor/Debug)
        /// <summary>
        /// device.SaveControlConfiguration runs only after a Yes. The debug tab's Save Config
        /// button asks the same question before the same call.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }
        /// <summary>
        /// Turns broadcast off and enables serial communication before ReadBackEnable toggles
        /// reading. The debug tab's Read button calls ReadBackEnable without these two steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            ReadBackEnable();
        }
        /// <summary>
        /// A numeric entry sets the interval directly and reapplies the three chart series lengths.
        /// A non-numeric entry throws in Convert and lands in the catch, which compares it with the
        /// first and last strings of device.sReadIntervals. The first sets interval 0 and keeps the
        /// custom box disabled. The last sets 0 and enables the custom box, whose text
        /// ReadBackEnable then uses.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // Copying the selection to the debug box raises that box's handler, which copies
                // it back. Setting the item that is already selected raises no further change, so
                // the two handlers stop there.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;//synch intervals in tabs debug and monitor
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                // A listed interval replaces any custom one, so the custom box is disabled.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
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

            // Repeated after the catch, so the debug box also follows a non-numeric choice.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;//synch intervals in tabs debug and monitor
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
        /// device.ClearErrors runs only after a Yes. The debug tab's Clear Errors button asks the
        /// same question.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        /// <summary>
        /// Enables the second-port selector, fills it from COMport.GetPortNames and picks the first
        /// name if there is one. It then sets device.bEnable2ndCOM and enables the connect button.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.DataContext = null;

                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.SelectedIndex = 0;


                device.bEnable2ndCOM = true;

                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }
        /// <summary>
        /// Disables the selector and the connect button and clears device.bEnable2ndCOM. If
        /// COMport2 is connected, it disconnects it and resets the caption, so a later enable
        /// starts from "Connect".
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
        /// Toggles COMport2 by its Connected state. Connecting uses the selected port name and
        /// copies COMport's baud rate, so both ports use the same rate. If connect returns false,
        /// the caption stays "Connect".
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
        #endregion

        #region Charts (Monitor)
        /// <summary>
        /// Index 0 is "Off". Any index k above 0 makes read-back value k-1 the source of chart 1:
        /// the X axis is reset to run from 0 to the current width, the Y title becomes that value's
        /// label, and the Y maximum starts at 10, which UpdateChart1Axis later raises. For example,
        /// index 8 selects entry 7, "Vout [V]".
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
                // "Off" passes -1 with false and clears the Y title.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }
        /// <summary>
        /// Uses the same index mapping as chart 1, applied to chart 2 and uiChart2AxisXRange.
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
        /// Uses the same index mapping as chart 1, applied to chart 3 and uiChart3AxisXRange.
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
        /// Converts the chosen minutes to seconds, for example index 3, "60", gives 3600. The
        /// maximum is set relative to the current minimum, so a window that has already slid keeps
        /// its start. The -1 check skips events raised while the box has no selection.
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
        /// Same conversion for chart 2, for example index 0, "1", gives 60.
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
        /// Same conversion for chart 3.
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
        #endregion

        #region Device Upload(Monitor)
        /// <summary>
        /// Lets the user pick a HEX file and parses it into a new bootloader object, logging each
        /// step in the upload status box. "Opening file..." is appended even when the dialog is
        /// cancelled, and nothing else happens in that case.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            string sUploadInfoText;

            dialog.Title = "Open file";
            dialog.Multiselect = false;
            dialog.CheckFileExists = true;
            dialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            Nullable<bool> result = dialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1048S368G();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    if (device.Bootloader.OpenHexFile(dialog.FileName, out sUploadInfoText))
                    {
                        tbTabUploadBrowse.Text = dialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sUploadInfoText);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    // The new bootloader object replaces any earlier one before parsing. A
                    // previously parsed file is therefore dropped even when this one fails to
                    // parse.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048S368G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // OpenHexFile returns false for a file it cannot parse and fills
                    // sUploadInfoText with a summary on success. Only a successful parse writes
                    // the path into tbTabUploadBrowse.
                    if (device.BootloaderBroadcast.OpenHexFile(dialog.FileName, out sUploadInfoText))
                    {
                        tbTabUploadBrowse.Text = dialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sUploadInfoText);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }
        /// <summary>
        /// Needs a non-empty upload list and the broadcast bootloader loaded by Browse, which
        /// RunUpload uploads through.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // The upload list must hold at least one address, for example one added on this tab or
            // set on the Info tab.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Stops communication on every device in DeviceManager.DevList, resetting the
                    // serial transmit buffer after each stop.
                    for (byte i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP3500_1048S368G.ResetTxBuffer();
                    }

                    // Blocks the UI thread for 100 ms between stopping traffic and starting the
                    // upload.
                    Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader, so broadcast is turned on
                    // again in case Monitor Read or the Broadcast box turned it off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        // Hands the bootloader the status log box, progress bar and break button
                        // that it uses during RunUpload.
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    }
                    // Starts the upload to the addresses in the upload list.
                    device.RunUpload();
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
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
        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }
        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }
        /// <summary>
        /// Accepts 0 to 127. Larger numbers up to 65535 are ignored without a message, while
        /// non-numeric, negative or larger text throws in Convert and shows "Incorrect Address !".
        /// For example, "42" is added, "200" is ignored and "abc" warns.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                {
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
        /// <summary>
        /// Builds a 16-entry control word in which only bits 0 to 4 and 15 come from check boxes,
        /// and the rest stay false.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            bool[] bReadValues = new bool[16];

            bReadValues[0] = cbTabUploadControlWord0.IsChecked.Value;
            bReadValues[1] = cbTabUploadControlWord1.IsChecked.Value;
            bReadValues[2] = cbTabUploadControlWord2.IsChecked.Value;
            bReadValues[3] = cbTabUploadControlWord3.IsChecked.Value;
            bReadValues[4] = cbTabUploadControlWord4.IsChecked.Value;
            bReadValues[15] = cbTabUploadControlWord15.IsChecked.Value;

            // With "set to all" checked, a Yes sends the word with true. Otherwise an information
            // box is shown first and the word is sent with false.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {

                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    device.CreteControlWordForAllDevices(bReadValues, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Hand);
                device.CreteControlWordForAllDevices(bReadValues, false);
            }

        }
        /// <summary>
        /// Sends the setpoint with the save-to-EEPROM choice, copies the text into the monitor and
        /// debug setpoint boxes, and writes a status log line. Text that is not a whole number from
        /// 0 to 65535 throws in Convert, so nothing is sent and the error box appears.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                UpdateStatusLog("Vout Has Been Set to All Devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        #region Eeprom routines (Monitor)
        /// <summary>
        /// Shows the wait cursor while device.ReadEeprom runs on the UI thread, then sets the arrow
        /// cursor.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// WriteEeprom receives true when "customer only" is chosen and false for "internal and
        /// customer". Its result picks the message shown.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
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
        /// Opens an edit window for the double-clicked EEPROM row. A click that does not land
        /// inside an item container, such as on the column header or empty space, returns early. A
        /// row must also be selected.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short iSelectedIndex;
            ItemsControl itemsControl = (sender as ItemsControl);
            DependencyObject original_object = (e.OriginalSource as DependencyObject);
            if (itemsControl == null || original_object == null)
                return;

            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;
            if (itemsControl.ItemContainerGenerator.ItemFromContainer(container) != null && (short)lvTabEepromEepromData.SelectedIndex > -1)
            {
                iSelectedIndex = (short)lvTabEepromEepromData.SelectedIndex;
                // The index is saved before the selection is cleared. The window then shows that
                // row's address and its decimal, hex and ASCII value.
                lvTabEepromEepromData.SelectedIndex = -1;

                var winFlag = new winEepromDataChange(device.EepromData.EepromContent[iSelectedIndex].sAddress, device.EepromData.EepromContent[iSelectedIndex].sValDec,
                    device.EepromData.EepromContent[iSelectedIndex].sValHex, device.EepromData.EepromContent[iSelectedIndex].sValAscii);

                // The window is placed at the mouse position measured relative to the main window.
                winFlag.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                winFlag.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                if (winFlag.ShowDialog().GetValueOrDefault())
                {
                    // Text that is not 0 to 255 shows a warning.
                    try
                    {
                        // Only the decimal box is read, and the row index is passed as a byte.
                        device.UpdateEepromData(Convert.ToByte(winFlag.tbDec.Text), (byte)iSelectedIndex);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
        /// <summary>
        /// File.Create makes or empties the chosen file before ExportEepromTable writes it. A
        /// creation failure returns with a message, and a false result from the export shows the
        /// format checklist.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.Title = "Save file";
            dialog.Filter = "CSV files (*.csv)|*.csv";

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    File.Create(dialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (!File.Exists(dialog.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    if (device.ExportEepromTable(dialog.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                        " - Check if file is not used by another process" + Environment.NewLine +
                                        " - Check CSV file format " + Environment.NewLine +
                                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                        " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
        }
        /// <summary>
        /// Asks before replacing the table from the chosen CSV file. A false result from
        /// ImportEepromTable shows the same checklist as export.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = "Open file";
            dialog.Filter = "CSV files (*.csv)|*.csv";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                if (!File.Exists(dialog.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(dialog.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                            " - Check if file is not used by another process" + Environment.NewLine +
                                            " - Check CSV file format " + Environment.NewLine +
                                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                            " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }
        }
        #endregion

        #region Calibration Routine
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Checks that every box converts to 0..65535 before sending any value, so one bad box
        /// stops the whole write. For example, "abc" in box 7 means constants 0 to 6 are not sent
        /// either.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    System.Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The second pass writes constant i from box i, in index order.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, System.Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each entry's stored default without reading the edit boxes, for example 600 to
        /// constant 3 and 50000 to constant 13. Converting the ushort to UInt16 keeps the value
        /// unchanged.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, System.Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Each per-constant button writes one value. The constant index matches the box number and
        /// the saCalibrationVals entry, so button 0 writes the "Vin L12 Gain" box to constant 0.
        /// Text outside 0 to 65535 shows the message and sends nothing.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, System.Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, System.Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, System.Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 3 is "Pwm Iprim", whose default is 600.
                device.WriteCalibrationConst(3, System.Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, System.Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(5, System.Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, System.Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, System.Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 8 is "Vout Gain", with default 0x8000.
                device.WriteCalibrationConst(8, System.Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, System.Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, System.Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, System.Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 12 is "Iout PWM", whose default is 2500.
                device.WriteCalibrationConst(12, System.Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Constant 13 is "Vout PWM", whose default of 50000 sits within the 65535 ceiling
                // of the conversion.
                device.WriteCalibrationConst(13, System.Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, System.Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, System.Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Clears the EEPROM without a confirmation box, unlike the EEPROM write and import
        /// buttons.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// Follows the same setpoint path as the upload tab's button and copies the text into the
        /// other two tabs' boxes. This button writes no status log line.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(System.Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion
        #endregion

        #region Tab Debug
        #region Debug Control Buttons and Others
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }
        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }
        /// <summary>
        /// Sets device.ulReadInterval directly and mirrors the item to the monitor box. When the
        /// item differs, the monitor box's handler then applies the interval through
        /// SetMonitorReadInterval. A non-numeric item sets the interval to 0 and turns endless
        /// reading off.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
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
        /// <summary>
        /// Sends standby to all connected supplies in one call, unlike the single-device StandBy
        /// wrapper.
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
        #endregion

        #region Manual Control of Error Indicators
        /// <summary>
        /// Bits 32 to 47 respond to clicks, and each handler passes its bit number to
        /// device.ChangeStatusWordBit. The rectangle's colour comes only from its binding to
        /// uiaDebugStatusWords, so the click shows once that data changes.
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
            device.ChangeStatusWordBit(47);
        }




        #endregion

        /// <summary>
        /// Like the monitor setpoint button, but with its own message for a bad value. The other
        /// tabs' boxes are updated only after the device call returns without throwing.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(System.Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);
                tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void tbTabDebugCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion

        #region Global Functions for page and routines control
        /// <summary>
        /// Start measurements
        /// </summary>
        public void ReadBackEnable()
        {
            // The two Read buttons carry the same caption, which holds the start/stop state:
            // "Read" starts reading and "Stop" stops it.
            bool bMesSet = false;

            if (btnTabMonitorRead.Content.ToString() == "Read" || btnTabDebugRead.Content.ToString() == "Read")
            {
                // With the custom box enabled, its text is read as a whole number and multiplied
                // by 1000, for example "5" gives 5000. Otherwise the monitor combo's text must
                // convert to 0..65535.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        device.SetMonitorReadInterval(System.Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bMesSet = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        bMesSet = false;
                    }
                }
                else
                {
                    try
                    {
                        device.SetMonitorReadInterval(System.Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bMesSet = true;
                    }
                    catch
                    {
                        bMesSet = false;
                    }

                }

                // A valid interval turns on endless reading, switches both captions to "Stop",
                // reapplies the chart series lengths and locks the log button. An invalid one sets
                // interval 0, turns endless reading off and clears the bound read-back data.
                if (bMesSet)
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
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                // ReadDeviceData is called in both cases. When it returns false, a message asks
                // the user to connect, and both captions and the log button are restored.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if (btnTabMonitorRead.Content.ToString() == "Stop" || btnTabDebugRead.Content.ToString() == "Stop")
            {
                // Stop path: ReadDeviceDataStop is called, both captions return to "Read", and the
                // log button is unlocked.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        /// <summary>
        /// These small wrappers are shared by the monitor and debug tab buttons, so both tabs make
        /// the same device call.
        /// </summary>
        private void StandBy()
        {
            device.SetStandBy();
        }
        private void Inhibit()
        {
            device.SetInhibit();
        }
        /// <summary>
        /// The operation mode changes only after a Yes. The message states that Save Config and a
        /// power supply restart are needed for the new mode to apply.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine +
                                Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }
        private void SetOVP()
        {
            device.SetOVP();
        }

        /// <summary>
        /// Sets the index now and queues the same assignment at Render priority. The tab is
        /// therefore selected again after dispatcher work of higher priority that was already
        /// queued has run.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke((Action)delegate ()
            {
                tcDeviceControlTabs.SelectedIndex = (byte)bIdx;
            }
            , System.Windows.Threading.DispatcherPriority.Render, null);
        }
        /// <summary>
        /// With no tab selected, SelectedIndex -1 is returned as 255.
        /// </summary>
        public Byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }
        #endregion

        #region Region for GUI update
        /// <summary>
        /// Invoke waits until the empty delegate runs at Background priority. That happens after
        /// the dispatcher has processed pending work of higher priority, such as input, layout and
        /// rendering, so the screen refreshes during a long task on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        /// <summary>
        /// Slides chart 1's X window once the count passes the current maximum. The maximum becomes
        /// the count and the minimum becomes that maximum minus the selected width in seconds, for
        /// example width 600 and count 601 give 1 to 601.
        /// </summary>
        public void UpdateChart1Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = (axisTabMonitorChart1AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }
            // The Y maximum only grows, to 1.2 times a larger value, for example 50 above 10 gives
            // 60, so the newest point stays below the top edge.
            if( uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = (uiMaxVal * 1.2);
            }
        }
        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, applied to chart 2 and
        /// its range box.
        /// </summary>
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = (axisTabMonitorChart2AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = (uiMaxVal * 1.2);
            }
        }
        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, applied to chart 3 and
        /// its range box.
        /// </summary>
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = (axisTabMonitorChart3AxisX.Maximum - (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = (uiMaxVal * 1.2);
            }
        }
        /// <summary>
        /// Clearing Maximum on the series' dependent axis returns that axis's upper bound to
        /// automatic range.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 2's dependent axis.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Same reset for chart 3's dependent axis.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        /// <summary>
        /// Appends text to the upload status log, adding a line break only when new_line is 1. It
        /// then scrolls to the end so the newest text is visible.
        /// </summary>
        public void UpdateStatusLog(String text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }
        /// <summary>
        /// Sets the upload progress bar. The bar limits the value to its own Minimum and Maximum.
        /// </summary>
        public void UpdateProgressBar(UInt16 uiVal)
        {
            pbarTabUploadProgress.Value = (double)uiVal;
        }
        #endregion
    }
}
