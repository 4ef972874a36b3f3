/*
 * Puts one device object on screen as a WPF user control and turns each button click into a call
 * on that object. The Loaded handler first calls Initialize, which sets the data contexts and
 * chart sources. It then builds the StatusBit, ReadBackValue and CalibrationVal tables, which tie
 * named XAML elements to binding paths, captions and default constants, and fills the chart and
 * interval combo boxes. The Monitor and Debug tabs share one reading state, held in the Read/Stop
 * captions of their buttons, and their interval boxes mirror each other. Upload stops
 * communication on every listed device and then hands the log box, progress bar and break button
 * to the bootloader that Browse opened. UpdateChartNAxis, UpdateStatusLog and UpdateProgressBar
 * are public hooks that move the chart windows and the upload display.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.TCP3500_H060G
{
    public partial class ucDevice_TCP3500_H060G : UserControl
    {
        /// <summary>
        /// The device object every handler calls. The four-argument constructor sets it; after the
        /// parameterless constructor it is null, and both Loaded and Initialize dereference it.
        /// </summary>
        public Device_TCP3500_H060G device;

        /// <summary>
        /// Calibration sub-control, created once in the Loaded handler and placed in
        /// gTabCalibration at column 1, row 1. The null check there stops a second Loaded from
        /// adding another copy.
        /// </summary>
        public ucCalibration_TCP3500_H060G calib;

        /// <summary>
        /// Minute choices shared by the three X-range combo boxes. Each combo's selected index is
        /// used as an index into this array, so the combo items and this array must stay in the
        /// same order. The entry "10" at index 1 is the default, which gives a span of 600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };
        /// <summary>
        /// X-axis spans for charts 1 to 3, each 60 times the chosen minutes: 1 min gives 60 and 60
        /// min gives 3600, which fits a ushort. They stay 0 until the range combos raise their
        /// first SelectionChanged during Loaded.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;


        /// <summary>
        /// Ties one indicator rectangle and its caption label to one bit of a bound status value.
        /// The rectangle's Fill is bound one way to the named property, and a converter gets the
        /// bit index as its parameter and turns the bound value into a brush.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;


            /// <summary>
            /// Once SetBinding runs, the rectangle holds the binding itself. The struct copies kept
            /// in the arrays only hold references to the same rectangle, label and binding objects.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;

                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();

                // The flag chooses between StatusToColor and StatusToColorInverted, so the same
                // bit can be shown with either colour sense. Each entry in the tables built by the
                // Loaded handler sets its own sense.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }

                // No Source is set, so the path resolves against the inherited DataContext.
                // Initialize sets that DataContext on the tab control to device.DevReadBackData.
                bind.Path = new PropertyPath(_sBindingSource);
                // The index is passed as text, so bit 12 reaches the converter as the string "12".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;


                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;

        /// <summary>
        /// Binds one read-back property to a text box and keeps two names for it. sLabel is the
        /// caption with units, which later becomes a chart's Y-axis title. sValueName is the
        /// device's name for the value and fills the chart selection combo boxes.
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

                // The binding is one way, so typing in the box never writes anything back to the
                // device data.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds the thirteen monitor values. Position i here is item i+1 in each chart selection
        /// combo, after "Off". It is also the source index passed to SetChartSeriesSource.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        /// <summary>
        /// Pairs the editable box for one calibration constant with a box that shows its default.
        /// The default text is written into tbDefaultValue once, here. Write Default sends
        /// uiDefaultValue, not that box's text.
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

                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Holds sixteen constants. Position i is the index given to WriteCalibrationConst and
        /// WriteCalibrationConstDefault, and the per-constant write buttons 0 to 15 use the same
        /// numbering.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        /// <summary>
        /// Holds one Calibration-tab indicator, bound to bit 62 of uiaDebugStatusWords. It is the
        /// same bit as the last Debug indicator.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// device stays null here. The Loaded handler reads device, so it must be assigned before
        /// this control loads.
        /// </summary>
        public ucDevice_TCP3500_H060G()
        {
            InitializeComponent();           
        }

        public ucDevice_TCP3500_H060G(Device_TCP3500_H060G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            // Assigned before the address text is set below, because setting that text can raise
            // tbtabInfoAddr_TextChanged, which calls into device.
            device = devTCP;

            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Without the master license, the EEPROM write, import and export buttons and the two
            // write-target radio buttons are hidden. Hidden, unlike Collapsed, keeps their layout
            // space.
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
        /// Wires the sources the rest of the control reads: the read-back data as the tabs'
        /// DataContext, the EEPROM table, the connected-device list and the three chart series.
        /// Chart 1 shows saChartSeries[0], chart 2 shows [1] and chart 3 shows [2].
        /// </summary>
        public void Initialize()
        {           
            // Every StatusBit and ReadBackValue binding path built in Loaded resolves against this
            // object.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // The tab headers are collapsed, so the strip is hidden and the visible page is
            // switched from code, as SelectTab and the index changes below do.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;

            lvTabEepromEepromData.DataContext = device.EepromData;

            // ItemsSource is the device's own list object, not a copy.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            (chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;

            (chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;

            (chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series;

            // Selects every tab in turn and then the first one again, so each tab's content is
            // presented once before the first tab is shown.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }


        /// <summary>
        /// Runs each time the control loads. The status and value tables are rebuilt on every run.
        /// The combo boxes are filled only while empty and the calibration control is added only
        /// once, so a repeated Loaded adds no duplicate items.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // The device picture comes from an embedded resource, converted by
            // Device_Template.ReturnImage.
            imgTabInfoDeviceImage.Source = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_h060g);


            // Both interval boxes share one source and start on entry 0. Selecting that entry
            // raises each box's SelectionChanged, which applies the interval to the device.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;


            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;






            // Debug indicators for bits 0 to 47 and 59 to 62 of uiaDebugStatusWords. Each entry
            // gives the rectangle, label, caption, colour sense and bit index. Bits 48 to 58 have
            // no entry, so no rectangle is bound to them here.
            saDebugStatusBits = new StatusBit[] {
                                            new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords",0),
                                            new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords",1),
                                            new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords",2),
                                            new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords",3),
                                            new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords",4),
                                            new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords",5),
                                            new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords",6),
                                            new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords",7),
                                            new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords",8),
                                            new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords",9),
                                            new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10 , "OTP Primary Error", true, "uiaDebugStatusWords",10),
                                            new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11 , "OTP Primary Warning", true, "uiaDebugStatusWords",11),
                                            new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12 , "OC Primary", true, "uiaDebugStatusWords",12),


            new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13 , "OTP Ambient Error", true, "uiaDebugStatusWords",13),
            new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14 , "OTP Ambient Warning", true, "uiaDebugStatusWords",14),
            new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15 , "SW Inhibit", true, "uiaDebugStatusWords",15),
            new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16 , "Error Secondary", true, "uiaDebugStatusWords",16),
            new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17 , "Warning Secondary", true, "uiaDebugStatusWords",17),
            new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18 , "OC Output", true, "uiaDebugStatusWords",18),
            new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19 , "Vout UV", true, "uiaDebugStatusWords",19),
            new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20 , "Vout OV", true, "uiaDebugStatusWords",20),
            new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21 , "OTP Secondary Error", true, "uiaDebugStatusWords",21),
            new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22 , "OTP Secondary Warning", true, "uiaDebugStatusWords",22),
            new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23 , "Stand By", true, "uiaDebugStatusWords",23),
            new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24 , "PS Present pin",  true, "uiaDebugStatusWords",24),
            new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25 , "Inhibit pin",  false, "uiaDebugStatusWords",25),
            new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26 , "Enable pin",  false, "uiaDebugStatusWords",26),
            new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27 , "Address INIT IN", false, "uiaDebugStatusWords",27),
            new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28 , "OT FAIL", false, "uiaDebugStatusWords",28),
            new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29 , "OUT OK", false, "uiaDebugStatusWords",29),

            new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30 , "IN OK", false, "uiaDebugStatusWords",30),
            new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31 , "Address Init OUT", false, "uiaDebugStatusWords",31),
            new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32 , "INRUSH", false, "uiaDebugStatusWords",32),
            new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33 , "PFC_ENA", false, "uiaDebugStatusWords",33),
            new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34 , "DC-DC DIS", false, "uiaDebugStatusWords",34),
            new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35 , "NA", false, "uiaDebugStatusWords",35),
            new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36 , "OVP RST ", false, "uiaDebugStatusWords",36),
            new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37 , "DC DC OCP", false, "uiaDebugStatusWords",37),
            new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38 , "OT FAIL", false, "uiaDebugStatusWords",38),
            new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39 , "OUT OK", false, "uiaDebugStatusWords",39),

            new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40 , "IN OK", false, "uiaDebugStatusWords",40),
            new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41 , "ACSH_OFF", false, "uiaDebugStatusWords",41),
            new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42 , "Address INIT OUT", false, "uiaDebugStatusWords",42),
            new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43 , "NA", false, "uiaDebugStatusWords",43),
            new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44 , "NA", false, "uiaDebugStatusWords",44),
            new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45 , "OVP_VO", false, "uiaDebugStatusWords",45),
            new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46 , "PBUS FAIL", false, "uiaDebugStatusWords",46),
            new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47 , "Address INIT IN", false, "uiaDebugStatusWords",47),

            

            new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59 , "Over Load Warning", true, "uiaDebugStatusWords",59),
            new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60 , "Over Load Error", true, "uiaDebugStatusWords",60),
            new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61 , "Eeprom WriteEn", true, "uiaDebugStatusWords",61),
            new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62 , "Calibr Mode En", false, "uiaDebugStatusWords",62)                                         

                                            };


            // Monitor indicators for bits 0 to 7 of uiStatusWord. Present is the only one that
            // uses the non-inverted colour sense.
            saStatusBits = new StatusBit[] {
                                            new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                                            new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),                                            
                                            new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                                            new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3 , "Inhibit HW", true, "uiStatusWord", 3),
                                            new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4 , "Present", false, "uiStatusWord", 4),
                                            new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                                            new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                                            new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),                                           
                                            };

            // Error indicators read two properties: bits 2 to 10 of uiErrorIndicator1 and bits 0
            // to 2 of uiErrorIndicator2.
            saErrorBits = new StatusBit[] {
                                            new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                                            new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                                            new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                                            new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                                            new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                                            new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                                            new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                                            new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
                                            new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),
                                            new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                                            new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1 , "Config Word Fail", true, "uiErrorIndicator2", 1),
                                            new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2 , "Vout Setpoint Fail", true, "uiErrorIndicator2", 2),
                                            };

            // Warning indicators for bits 7, 8 and 11 of uiWarningIndicator.
            saWarningBits = new StatusBit[] {
                                            new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                                            new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                                            new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11),                                            
                                            };

            //Default Calibration Data
            saCalibrationVals = new CalibrationVal[] {
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault0, 0x8000, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault1, 0x8000, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault2, 0x8000, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault4, 0x8000, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault6, 0x8000, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault8, 0x8000, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault10, 0x8000, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault14, 0x8000, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
                                                    new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2")
                                                };

            saCalibrationStatusBits = new StatusBit[] {
                                            new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords",62)
                                            };


            // Reads device.saMonitorReadBackValues entries 0 to 12, so that array needs at least
            // 13 entries. This table must exist before the chart selection combos below are filled
            // from its sValueName fields.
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
                                                    new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout",device.saMonitorReadBackValues[9].sValName),
                                                    new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint",device.saMonitorReadBackValues[10].sValName),
                                                    new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref",device.saMonitorReadBackValues[11].sValName),
                                                    new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec",device.saMonitorReadBackValues[12].sValName)
                                                    };

            // Filled only once. Setting SelectedIndex to 1 raises SelectionChanged, which sets
            // uiChart1AxisXRange to 60 * 10 = 600 and sends that series length to the device.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Same as chart 1: the default of 10 minutes gives uiChart2AxisXRange = 600.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Same as chart 1: the default of 10 minutes gives uiChart3AxisXRange = 600.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // Item 0 is "Off", so item i+1 names saReadBackValues[i]. Selecting index 0 raises
            // SelectionChanged, which switches chart 1's source off.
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

            // The device description text for the Info tab is read again on each load.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // Passing this gives the calibration control a reference to this control. It goes into
            // row 1, column 1 of the Calibration tab's grid.
            if (calib == null)
            {
            calib = new ucCalibration_TCP3500_H060G(this);

            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);

            gTabCalibration.Children.Add(calib);
            }
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }          
		
		private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Calls device.ResetAddress only after the user answers Yes.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Sends the typed address, copies it into the current-address box and then makes the
        /// upload list hold only that address. Setting the box's text also runs its TextChanged
        /// handler, which passes the address to SetAddressForGUI. Empty or non-numeric text throws
        /// at the first conversion and shows only the warning.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                device.ClearDeviceToUploadList();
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
        /// Keeps the device's GUI address in step with this box. Text that does not parse as a byte
        /// (empty, letters, or above 255) is ignored, and the previous address stays.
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
        /// Picks a log path with a save dialog and creates the file at once, because Enable Log
        /// refuses a path whose file does not exist. File.Create empties an existing file.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fd = new Microsoft.Win32.SaveFileDialog();


            fd.Title = "Open file";
            fd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";



            bool? result = fd.ShowDialog();

            // Written to the Upload tab's status log, even when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                try
                {
                    System.IO.File.Create(fd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Catches the case where Create returned but the file is still absent. Either
                // failure leaves the previous path in the box.
                if (!System.IO.File.Exists(fd.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                tbTabInfoLogFile.Text = fd.FileName;
            }
        }

        /// <summary>
        /// The button caption is the on/off state: "Enable Log" means logging is off. Turning it on
        /// needs an existing file and locks both the path box and Browse, so the path cannot change
        /// while logging runs.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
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
                // Disabling passes the same path and format; only the flag differs.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }



        /// <summary>
        /// Monitor Read first takes the device out of broadcast mode and enables serial
        /// communication, then toggles reading. The Debug tab's Read calls ReadBackEnable without
        /// these two steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_H060G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Numeric entries set the monitor interval, copy the choice into the Debug box and re-send
        /// the three series lengths. Entries that do not convert go to the catch. The first entry
        /// of sReadIntervals sets interval 0 and keeps the custom box disabled. The last entry sets
        /// 0 and enables the custom box, whose seconds value ReadBackEnable then reads.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {        
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));                

                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

                // The device methods number the charts 1 to 3. Each gets the span currently chosen
                // in its range combo.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                tbTabMonitorCustomReadInterval.IsEnabled = false;                
            }
            catch
            {
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval( 0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }         
            // Runs on both paths. Assigning the item the Debug box already shows raises no new
            // SelectionChanged, so the handlers of the two boxes do not call each other without
            // end.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }


        /// <summary>
        /// The Monitor and Debug buttons call the same private helpers, so both tabs send the same
        /// commands.
        /// </summary>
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
        /// Calls ClearErrors only after Yes. The Debug tab's Clear Errors button does the same.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
            
        }

        /// <summary>
        /// Fills the second-port list from COMport.GetPortNames each time the box is checked and
        /// preselects the first port if there is one. The device's bEnable2ndCOM flag and the
        /// Connect button follow the check state.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    cbTabMonitor2ndCOM.DataContext = null;
                }

                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;

                if (cbTabMonitor2ndCOM.Items.Count > 0)
                {
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                }

                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// The caption becomes Disconnect only when connect() returns true, so a failed connect
        /// leaves "Connect". The second port copies the first port's baud rate at connect time.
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
        /// Unchecking also closes an open second-port connection and resets the caption, so the
        /// disabled button never shows Disconnect.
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
        /// Saves the current inhibit, standby and phase settings after the user answers Yes. It
        /// uses the same prompt as the Debug tab's Save Config.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                    "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Combo index 0 is "Off"; any other index i selects saReadBackValues[i-1]. For example,
        /// "Vout" at combo index 8 passes 7, titles the Y axis "Vout [V]" and resets the Y maximum
        /// to 10 so UpdateChart1Axis can grow it to fit the data. The X window restarts from 0 to
        /// the current span.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;

                axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;

                axisTabMonitorChart1AxisY.Maximum = 10;

                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // Off passes -1 with false. The Y title is cleared and the axes keep their last
                // limits.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);

                axisTabMonitorChart1AxisY.Title = "";

            }

            GC.Collect();
        }

        /// <summary>
        /// Same as chart 1, for device chart number 2 and its own axes.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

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

            GC.Collect();
        }

        /// <summary>
        /// Same as chart 1, for device chart number 3 and its own axes.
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

                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3,(short) (cbTabMonitorChart3Selection.SelectedIndex - 1),false);

                axisTabMonitorChart3AxisY.Title = "";

            }
            GC.Collect();
        }

        /// <summary>
        /// Converts the chosen minutes to a span, so "30" gives 60 * 30 = 1800. The X maximum
        /// becomes minimum plus span, keeping the window's left edge, and chart 1's device series
        /// length gets the same span. Index -1, meaning nothing is selected, is skipped.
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
        /// Same steps as chart 1, for chart 2.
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
        /// Same steps as chart 1, for chart 3.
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
        /// Opens a hex file in a new bootloader object, replacing any earlier one. The broadcast
        /// flag is set just before the check, so the broadcast branch runs and BootloaderBroadcast
        /// is the object that gets created.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog();


            fd.Title = "Open file";
            fd.Multiselect = false;
            fd.CheckFileExists = true;
            fd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            bool? result = fd.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");

            device.bBroadCastEnabled = true;
            if (result == true)
            {
                // Open document 
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_H060G();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + fd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    string sErrMsg;
                    // On success the file path goes into the path box, and sErrMsg is appended to
                    // the log after the success marker. On failure the path box keeps the previous
                    // file and a message box appears.
                    if (device.Bootloader.OpenHexFile(fd.FileName, out sErrMsg))
                    {
                        tbTabUploadBrowse.Text = (fd.FileName);
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sErrMsg);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    }

                }
                else
                {
                    device.BootloaderBroadcast = new Bootloader_TCP3500_H060G_Broadcast();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + fd.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    string sErrMsg;
                    if (device.BootloaderBroadcast.OpenHexFile(fd.FileName, out sErrMsg))
                    {
                        tbTabUploadBrowse.Text = (fd.FileName);
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sErrMsg);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    }

                }
            }
        }

        /// <summary>
        /// Runs only when the upload list is not empty. After the user answers Yes, communication
        /// stops on every device in DeviceManager.DevList, with the serial transmit buffer reset
        /// after each one.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine +
                    "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP3500_H060G.ResetTxBuffer();
                    }
                    // Blocks the UI thread for 100 ms between stopping communication and starting
                    // the upload.
                    Thread.Sleep(100);

                    // The broadcast flag picks which bootloader gets the log box, progress bar and
                    // break button. In this control each bootloader object is created only when a
                    // hex file is opened in Browse, which opens it in the broadcast one that
                    // RunUpload uploads through, so broadcast is turned on again in case Monitor
                    // Read turned it off since.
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
                    // The bootloader reports through the log box, progress bar and break button
                    // assigned just above, so those assignments must come before this call.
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
            // Cleared only when a single-unit bootloader exists, so a later Break never
            // selects one that was not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The Broadcast box only sets the flag. Browse, Upload and Break set the flag to true
        /// themselves before they choose a bootloader.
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
        /// Accepts addresses 0 to 127. Text that parses but is above 127, such as "200", is ignored
        /// with no message. Empty, negative or non-numeric text, or a number above 65535, shows the
        /// warning.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) <= 127)
                    device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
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

        /// <summary>
        /// Builds a 16-bit control word as flags: bits 0 to 4 and bit 15 come from their check
        /// boxes, and bits 5 to 14 stay false. With the to-all box checked, the word is sent with
        /// true after the user answers Yes. Otherwise a notice appears and the word is sent with
        /// false.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            bool[] baBits = new bool[16];

            baBits[0] = cbTabUploadControlWord0.IsChecked.Value;
            baBits[1] = cbTabUploadControlWord1.IsChecked.Value;
            baBits[2] = cbTabUploadControlWord2.IsChecked.Value;
            baBits[3] = cbTabUploadControlWord3.IsChecked.Value;
            baBits[4] = cbTabUploadControlWord4.IsChecked.Value;
            baBits[15] = cbTabUploadControlWord15.IsChecked.Value;

            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(baBits,true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                device.CreateControlWordForAllDevices(baBits, false);
            }

        }

        /// <summary>
        /// Sets the global output voltage from text that must parse as a ushort. It then copies the
        /// value into the Debug and Monitor setpoint boxes and writes a log line; new_line 1 adds
        /// the line break.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// The wait cursor shows while ReadEeprom runs on the UI thread.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The radio button picks the target: a checked customer-only button passes true. A false
        /// return is reported as invalid data.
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
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens an edit dialog for the EEPROM row that was double-clicked. ContainerFromElement
        /// walks up from the clicked element to its row container, and clicks outside any row
        /// return early. The dialog opens at the mouse position, measured relative to the main
        /// window.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ItemsControl;
            var src = e.OriginalSource as DependencyObject;
            if (item == null || src == null)
                return;
            var container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
          
            if (container == null || container == DependencyProperty.UnsetValue)
                return;


            if (item.ItemContainerGenerator.ItemFromContainer(container) != null)
            {
                // The row index idx picks the EepromContent entry whose four fields fill the
                // dialog. It is also passed as a byte to UpdateEepromData.
                if ((short)lvTabEepromEepromData.SelectedIndex > -1)
                {
                    short idx = (short)lvTabEepromEepromData.SelectedIndex;

                    // The selection is cleared before the dialog opens.
                    lvTabEepromEepromData.SelectedIndex = -1;

                    winEepromDataChange w = new winEepromDataChange(device.EepromData.EepromContent[idx].sAddress, device.EepromData.EepromContent[idx].sValDec, device.EepromData.EepromContent[idx].sValHex, device.EepromData.EepromContent[idx].sValAscii);

                    w.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    w.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                    if (w.ShowDialog() == true)
                    {
                        // Only the dialog's decimal box is written back, and it must parse as a
                        // byte (0 to 255); other text shows a warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(w.tbDec.Text), (byte)idx);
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
        /// Creates or empties the target file first, then lets ExportEepromTable write it. The
        /// error text lists possible causes but appears for any false return.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fd = new Microsoft.Win32.SaveFileDialog();


            fd.Title = "Save file";
            fd.Filter = "CSV files (*.csv)|*.csv";



            bool? result = fd.ShowDialog();

            if (result == true)
            {
                try
                {
                    System.IO.File.Create(fd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!System.IO.File.Exists(fd.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                if(device.ExportEepromTable(fd.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine +
                        " - Check CSV file format " + Environment.NewLine +
                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                        " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        }

        /// <summary>
        /// Reloads the table from a CSV file only after an existence check and a Yes. A false
        /// return from ImportEepromTable shows the format warning.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog();


            fd.Title = "Open file";
            fd.Filter = "CSV files (*.csv)|*.csv";



            bool? result = fd.ShowDialog();

            if (result == true)
            {
                if (!System.IO.File.Exists(fd.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(fd.FileName))
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine +
                            " - Check CSV file format " + Environment.NewLine +
                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                            " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }





        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Checks all sixteen boxes before sending any value, so one bad entry sends nothing. If
        /// box 5 holds "abc" or "70000", the warning appears and no constant is written. Otherwise
        /// each value is converted again and written in order 0 to 15.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each constant's uiDefaultValue from saCalibrationVals, whatever the boxes show.
        /// For example, the gains send 0x8000 = 32768 and index 3 sends 600.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// A true return from EnableCalibrationMode is taken to mean the mode is on, and the
        /// caption then offers the opposite action. The Calibration-tab indicator shows bit 62 as
        /// the device reports it.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode())
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            else
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";

        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each single-constant button writes the index of its own row. The value must parse as a
        /// ushort (0 to 65535), so "-1" or "65536" shows the warning and sends nothing.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Index 15 is the last entry of saCalibrationVals, labelled "Vout Set Offset2".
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
		/// Calls ClearEeprom at once, with no confirmation prompt.
		/// </summary>
		private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        /// <summary>
        /// The Upload and Debug setpoint boxes are updated only when SetOutputVoltage returns true.
        /// A false return and unparsable text show the same warning. The save-to-EEPROM flag comes
        /// from the Monitor tab's check box.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value))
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

        /// <summary>
        /// Writes ulReadInterval directly, then copies the choice into the Monitor box, whose
        /// handler applies it through SetMonitorReadInterval. A non-numeric entry sets interval 0,
        /// turns endless reading off and leaves the Monitor box unchanged.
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
        /// Sets standby on all connected supplies. The Standby button instead calls
        /// device.SetStandBy.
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
        /// Toggles reading without the broadcast and serial-enable steps that Monitor Read performs
        /// first.
        /// </summary>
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

        /// <summary>
        /// Clicking a Debug rectangle for bits 32 to 47 passes that bit number to
        /// ChangeStatusWordBit. Each of these handlers differs only in the number it passes.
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

        /// <summary>
        /// Takes the save-to-EEPROM flag from the Monitor tab's check box and does not check
        /// SetOutputVoltage's result. The other two setpoint boxes are therefore updated whenever
        /// the text parses.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                    "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }


        /// <summary>
        /// Starts or stops cyclic reading, using the Read/Stop captions of the Monitor and Debug
        /// buttons as shared state; both captions are set together. When the custom box is enabled,
        /// its value counts in seconds, so "5" becomes 5000; otherwise the interval comes from the
        /// Monitor combo text. ReadDeviceData is then called even if the interval did not parse. A
        /// false return shows the disconnected message and restores the Read captions.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bOk = false;

            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bOk = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bOk = false;
                    }
                }
                else
                {
                    // A non-numeric combo entry fails here with no message and leads to the
                    // not-started branch below.
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bOk = true;
                    }
                    catch
                    {
                        bOk = false;
                    }
                }

                // When started, endless reading is switched on, both buttons show Stop and the
                // three series lengths are re-sent.
                if (bOk)
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;                


                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);



                    // Log enabling stays locked while reading runs. The Stop branch and the
                    // disconnected branch both unlock it again.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // When not started, the interval is set to 0, endless reading is switched off
                    // and the bound read-back data is cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    device.DevReadBackData.ClearBindingData();
                }


                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                    return;
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping only calls ReadDeviceDataStop; the interval and the bound data are left
                // as they are.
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
        /// Asks before it switches the phase mode. The prompt says the change needs Save Config and
        /// a supply restart to take effect.
        /// </summary>
        private void Set2Phase()
        {
                if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine +
                    "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    device.Set2Phase();
                }          
        }

        private void SetOVP()
        {
            device.SetOVP();           
        }



        /// <summary>
        /// Sets the index now and again through the dispatcher at Render priority. The choice is
        /// therefore re-applied after work already queued at higher priority has run.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(
                   (Action)(() =>  {  tcDeviceControlTabs.SelectedIndex = bIdx; }), DispatcherPriority.Render);
        }

        /// <summary>
        /// The cast to byte turns -1, meaning no tab is selected, into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// A synchronous Invoke of an empty delegate at Background priority returns only after the
        /// dispatcher has run queued work of higher priority, such as rendering and input. This
        /// lets the UI update during long calls on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }


        /// <summary>
        /// Takes the current sample count and the peak value. Once the count passes the X maximum,
        /// the window slides: with a 10-minute span (600) and uiCount 700, Maximum becomes 700 and
        /// Minimum 100. The Y maximum only grows, to 1.2 times a new peak: a peak of 50 over a
        /// maximum of 10 gives 60. A new chart selection resets it to 10.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if ((double)uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if ((double)uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = (double)uiMaxVal * 1.2;
            }

        }

        /// <summary>
        /// Same sliding X window and growing Y maximum as chart 1, using chart 2's range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if ((double)uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if ((double)uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = (double)uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and growing Y maximum as chart 1, using chart 3's range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if ((double)uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }

            if ((double)uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = (double)uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clears the fixed Maximum on the dependent axis of chart 1's first series, reaching the
        /// axis through that series.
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
        /// Appends text to the Upload log, adds a line break only when new_line is 1, and scrolls
        /// so the newest text is visible.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text = text + Environment.NewLine;
            }
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// Sets the upload progress bar's value directly from the caller's number.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSearch()
        {
        }


    }
}
