/*
 * Drives a WPF user control for one TCP3500_24S590 DC power supply. It binds readback values,
 * status bits and calibration data to on-screen controls, and turns button clicks into calls on
 * one shared Device_TCP3500_24S590 object. The constructor wires the bindings and builds the
 * calibration rows. The Loaded handler runs Initialize, which hooks the three charts to the
 * device's series, and then fills the range and selection combo boxes once. Monitoring runs as
 * either a full or a fast endless read; both share the device's interval and timers, so starting
 * one disables the other's controls. Upload, EEPROM and calibration handlers use the same device
 * object, whose bBroadCastEnabled flag picks the bootloader the upload handlers use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using GardeRex_Devices;
using GardeRex_Devices.TCP3500_24S590;
using GARDEREX_Library;
using System.Globalization;


namespace JalraRen.TCP3500_24S590
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_24S590.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_24S590 : UserControl
    {

        /// <summary>
        /// Choices for the three X-axis range combo boxes, in minutes. A combo index picks a string
        /// here, and 60 times its value gives the range: "10" gives 600, and "60" gives 3600, which
        /// still fits a ushort.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// Device object shared by every handler; all reads, writes, timers, uploads and logging go
        /// through it.
        /// </summary>
        public Device_TCP3500_24S590 device;

        /// <summary>
        /// Calibration sub-control, created in the constructor with a reference back to this
        /// control and added to the calibration tab grid.
        /// </summary>
        public ucCalibration_TCP3500_24S590 calib;
        /// <summary>
        /// Set as this control's DataContext, so bindings without their own source resolve against
        /// it; its ReadBackValues also supply the names listed in the chart combos.
        /// </summary>
        public BindingData_TCP3500_24S590 DevReadBackData;
        /// <summary>
        /// Calibration data, set as the DataContext of the calibration tab only.
        /// </summary>
        public BindingData_Calibration CalReadBackData;

        /// <summary>
        /// Values a chart can plot, in combo order. Chart combo index k (after "Off" at 0) maps to
        /// entry k-1, and that entry cast to int indexes ReadBackValues. Reordering this array
        /// changes the listed names and the plotted values together.
        /// </summary>
        public Protocol_TCP3500_24S590.eReadbackValue[] ChartReadValues = {
            Protocol_TCP3500_24S590.eReadbackValue.eVinL12    ,
            Protocol_TCP3500_24S590.eReadbackValue.eFreqL12    ,
            Protocol_TCP3500_24S590.eReadbackValue.eVout      ,
            Protocol_TCP3500_24S590.eReadbackValue.eIout      ,
            Protocol_TCP3500_24S590.eReadbackValue.eVint      ,
            Protocol_TCP3500_24S590.eReadbackValue.eVref      ,
            Protocol_TCP3500_24S590.eReadbackValue.eTamb  ,
            Protocol_TCP3500_24S590.eReadbackValue.eTsec ,
            Protocol_TCP3500_24S590.eReadbackValue.ePout          };


        /// <summary>
        /// X-axis range of chart 1, as 60 times the selected minutes. It starts at 600, which
        /// matches the "10 min" item that Loaded selects; the next two fields do the same for
        /// charts 2 and 3.
        /// </summary>
        public ushort uiChart1AxisXRange = (10 * 60);
        public ushort uiChart2AxisXRange = (10 * 60);
        public ushort uiChart3AxisXRange = (10 * 60);


        /// <summary>
        /// Pairs a status rectangle and its label with a one-way binding that colours the rectangle
        /// from one bit of a bound status value.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// Two flags pick one of four converters. A fault bit uses StatusToColor or its
            /// inverted form, any other bit uses one of the on/off converters, and _bLogicInverted
            /// chooses the inverted variant. The bit index reaches the converter as a string
            /// parameter.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                this.recBit = _recBit;
                this.lBit = _lBit;
                // Sets the label text as a side effect of construction.
                lBit.Content = _sLabel;
                bind = new Binding();
                if (_bFaultbit == true)
                {
                    if (_bLogicInverted == false)
                    {
                        bind.Converter = new StatusToColor();
                    }
                    else
                    {
                        bind.Converter = new StatusToColorInverted();
                    }
                }
                else
                {
                    if (_bLogicInverted == false)
                    {
                        bind.Converter = new StatusOnOffToColor();
                    }
                    else
                    {
                       bind.Converter = new StatusOnOffToColorInverted();
                    }
                }

                // The path is resolved against the rectangle's inherited DataContext, so the
                // source name must be a property of that data.
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                // Passed as text, so for bit 3 the converter receives "3".
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay: the colour follows the data, and the rectangle never writes back.
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                // Binding Fill replaces any fill set in markup.
                _recBit.SetBinding(Shape.FillProperty, bind);
            }
        }


        public uint _ulReadInterval;


        /// <summary>
        /// One calibration row: the edit box for the value to write, a box showing the default, the
        /// row label and the default number.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;     // Textbox adress with input Text
            public TextBox tbDefaultValue;      // textbox with text from constant reset
            public Label lValue;
            public ushort uiDefaultValue;   // Value with constant reset

            /// <summary>
            /// Construction fills the label and the default box at once, so rows can only be built
            /// after InitializeComponent has created the controls.
            /// </summary>
            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {

                this.tbValue = _tbValue;
                this.tbDefaultValue = _tbDefaultValue;
                this.lValue = _lValue;
                lValue.Content = _sLabel;
                this.uiDefaultValue = _uiDefaultValue;
                 tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Sixteen rows built in the constructor. The array index is the constant number passed to
        /// WriteCalibrationConst, so row i must match text box i.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        StatusBit[] saCalibrationStatusBits;
        

        /// <summary>
        /// Only loads the markup; device and the data fields stay null, so the handlers that use
        /// them rely on the other constructor.
        /// </summary>
        public ucDevice_TCP3500_24S590()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the fully wired control. It stores the device and data, applies the licence
        /// limits, fills the interval lists, sets the DataContexts, binds every value and status
        /// bit, builds the calibration rows and adds the calibration sub-control. sDevName, bDevId
        /// and bDevAddress are not read here; the address box is filled from device.bDevAddr.
        /// </summary>
        public ucDevice_TCP3500_24S590(Device_TCP3500_24S590 devTCP, string sDevName, byte bDevId, byte bDevAddress, BindingData_TCP3500_24S590 devReadBackData, BindingData_Calibration calReadBackData)
        {
            // Runs first because every later line uses controls created by the markup.
            InitializeComponent();

            this.device = devTCP;


            this.DevReadBackData = devReadBackData;
            this.CalReadBackData = calReadBackData;

            // Shows the address the device object currently holds; btnDevAddrForGui reads this box
            // back.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = (int)Controls.info;

            // Without a master licence, the EEPROM write, import and export buttons and the two
            // write-target radio buttons are hidden, and the device is held to customer-only
            // writes.
            if (!License.isMasterLicense)
            {
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;

                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;

                // Set on the passed device, which is the same object stored in device above.
                devTCP._bCustomerOnly = true;
            }

            // Both interval combos start at their first item.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            cbTabMonitorReadFastInterval.ItemsSource = device.GetReadFastIntervals;
            cbTabMonitorReadFastInterval.SelectedIndex = 0;


            // Clears the debug tab's content, so nothing shows on that tab.
            tabiDebug.Content = null;

            // Bindings in this control that have no source of their own, including the
            // SetMyBinding calls below, resolve against DevReadBackData.
            this.DataContext = DevReadBackData;             // bind this ucControl to the MyData

            // Overrides the inherited context for the calibration tab, so paths used inside that
            // tab resolve against CalReadBackData.
            tabiCalibration.DataContext = CalReadBackData;



            // Each monitor box binds one ReadBackValues entry by index. "N0" shows a whole number
            // and "N2" shows two decimals with group separators; for example, 24.5 shows as 24.50.
            tbTabMonitorVinL1.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_Vin_L1, "ReadBackValues", true, "N0");
            tbTabMonitorFreqL1.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_FreqIn, "ReadBackValues", true, "N0");
            tbTabMonitorVout.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_Vout, "ReadBackValues", true, "N2");
            tbTabMonitorIout.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_Iout, "ReadBackValues", true, "N2");
            tbTabMonitorVint.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_Vint, "ReadBackValues", true, "N2");
            tbTabMonitorVref.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Value_Vref, "ReadBackValues", true, "N0");
            tbTabMonitorTamb.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Wert_Over_Temp, "ReadBackValues", true, "N0");
            tbTabMonitorTsec.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Wert_Over_Power, "ReadBackValues", true, "N0");
            tbTabMonitorPout.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.Index_Wert_EWW, "ReadBackValues", true, "N0");

            // The firmware text is bound with no number format; btnReadFwVersion_Click blanks this
            // entry before asking for a new value.
            tbFwVersion.SetMyBinding((int)BinString_TCP3500_24S590_ReadBack.incomingSerialNumber, "ReadBackValues", true, String.Empty);
            // The communication state text passes through ComStateConverter before display.
            txbComState.SetBinding(TextBlock.TextProperty, new Binding("ComState") { Converter = new GardeRex_Utility.TCP3500_24S590.ComStateConverter() });


            /* Status word 0 */
            /* Status Word 0 -> PWM */
            this.recTabMonitorPSUStatusBitError.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Error, "StatusWordsPSUStatus", "Error present");
            // Each status rectangle gets the enum value as int, the property path on the readback
            // data, and a tooltip text; all PSU status bits read StatusWordsPSUStatus.
            this.recTabMonitorPSUStatusBitWarning.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Warning, "StatusWordsPSUStatus", "Warning present");
            this.recTabMonitorPSUStatusBitEnable.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Disabled_OFF, "StatusWordsPSUStatus", "DC PSU Disabled with using Enable pin");
            this.recTabMonitorPSUStatusBitInhibitHW.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Inhibit_Hard, "StatusWordsPSUStatus", "DC PSU Inhibited with using Inhibit pin – Inhibit Mode – Output disabled");
            this.recTabMonitorPSUStatusBitPresent.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.PWM, "StatusWordsPSUStatus", "DC PSU is connected (presented)");
            this.recTabMonitorPSUStatusBitInhibitSW.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Inhibit_Soft, "StatusWordsPSUStatus", "DC PSU Inhibited with using communication – Inhibit Mode – Output disabled (DC-DC Stage off)");
            this.recTabMonitorPSUStatusBitStandBy.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.StandBy, "StatusWordsPSUStatus", "DC PSU in Stand By Mode – DC PSU disabled");
            this.recTabMonitorPSUStatusBit2Phase.SetMyBindingAndToolTip((int)eStatusWord0PSUStatus.Phase_2, "StatusWordsPSUStatus", "2 Phase Operation enabled");


            /* Status Word 1 -> Error flags */
            this.recTabMonitorErrorBitAC_Vin_UV.SetMyBindingAndToolTip((int)eStatusWord1Error.AC_Vin_UV, "StatusWordsError1", "AC line voltage too low (Input AC line undervoltage) – set if UV occur on any phase");
            // Error word 1 bits bind to StatusWordsError1; the word 2 error bits below bind to
            // StatusWordsError2.
            this.recTabMonitorErrorBitAC_Vin_OV.SetMyBindingAndToolTip((int)eStatusWord1Error.AC_Vin_OV, "StatusWordsError1", "AC line voltage too high (Input AC line overvoltage) – set if OV occur on any phase");
            this.recTabMonitorErrorBitVout_UV.SetMyBindingAndToolTip((int)eStatusWord1Error.Vout_UV, "StatusWordsError1", "Output DC line undervoltage");
            this.recTabMonitorErrorBitVout_OV.SetMyBindingAndToolTip((int)eStatusWord1Error.Vout_OV, "StatusWordsError1", "Output DC line overvoltage");
            this.recTabMonitorErrorBitOver_Current.SetMyBindingAndToolTip((int)eStatusWord1Error.Over_Current, "StatusWordsError1", "Output overcurrent error");
            this.recTabMonitorErrorBitOver_Temp.SetMyBindingAndToolTip((int)eStatusWord1Error.Over_Temp, "StatusWordsError1", "Overtemperature error");
            this.recTabMonitorErrorBitOver_Power.SetMyBindingAndToolTip((int)eStatusWord1Error.Over_Power, "StatusWordsError1", "Output overload error");
            this.recTabMonitorErrorBitOver_Current2.SetMyBindingAndToolTip((int)eStatusWord1Error.Over_Current2, "StatusWordsError1", "Overcurrent error on primary stage");
            this.recTabMonitorErrorBitPFC_Error.SetMyBindingAndToolTip((int)eStatusWord1Error.PFC_Error, "StatusWordsError1", "Pfc error on primary stage");
            this.recTabMonitorErrorBitInrush_Fail.SetMyBindingAndToolTip((int)eStatusWord1Error.Inrush_Fail, "StatusWordsError1", "Inrush circuit failure");
            this.recTabMonitorErrorBitVin_Asym_Fail.SetMyBindingAndToolTip((int)eStatusWord1Error.Vin_Asym_Fail, "StatusWordsError1", "Input unsymetrical lines fail");

            /* Status Word 2 -> Error flags */
            this.recTabMonitorErrorBitCalib_Const_Fail.SetMyBindingAndToolTip((int)eStatusWord2Error.Calib_Const_Fail, "StatusWordsError2", "Invalid Calibration constants in Eeprom");
            this.recTabMonitorErrorBitConfig_Word_Fail.SetMyBindingAndToolTip((int)eStatusWord2Error.Config_Word_Fail, "StatusWordsError2", "Invalid PSU Control Word in Eeprom");
            this.recTabMonitorErrorBitVout_Setpoint_Fail.SetMyBindingAndToolTip((int)eStatusWord2Error.Vout_Setpoint_Fail, "StatusWordsError2", "Invalid value of Vout Set reference in Eeprom");


            /* Warning flags */
            this.recTabMonitorWarningBitOver_Temp.SetMyBindingAndToolTip((int)eStatusWord2Warning.Over_Temp, "StatusWordsWarning", "Overtemperature warning");
            // Warning bits bind to StatusWordsWarning.
            this.recTabMonitorWarningBitOver_Power.SetMyBindingAndToolTip((int)eStatusWord2Warning.Over_Power, "StatusWordsWarning", "Output overload warning");
            this.recTabMonitorWarningBitEWW.SetMyBindingAndToolTip((int)eStatusWord2Warning.EWW, "StatusWordsWarning", "Write of Vout Set reference to Eeprom is not available. (write is available only one time after psu startup)");
            this.recTabMonitorWarningBitVin_Asym_Warning.SetMyBindingAndToolTip((int)eStatusWord2Warning.Vin_Asym_Warning, "StatusWordsWarning", "Input unsymetrical lines warning");

            // PSU Control
            this.recTabMonitorPSUControlBit_S.SetMyBindingAndToolTip((int)eStatusWord2Control.Stand_by_command, "StatusWordsPSUControl", "Set PSU to Stand By Mode – Output Disabled and Primary stage of DC PSU is disabled");
            // Control bits bind to StatusWordsPSUControl.
            this.recTabMonitorPSUControlBit_I.SetMyBindingAndToolTip((int)eStatusWord2Control.Inhibit_command, "StatusWordsPSUControl", "Set DC PSU to Inhibit Mode – Output Disabled");
            this.recTabMonitorPSUControlBit_SWOVP.SetMyBindingAndToolTip((int)eStatusWord2Control.SW_OVP_enable, "StatusWordsPSUControl", "The Floating software overvoltage protection enabled");


            // Row order fixes the constant numbers 0..15. The second argument is the default that
            // the default box shows and that Write Default sends; for example, row 3 sends 300 and
            // row 13 sends 28000.
            saCalibrationVals = new CalibrationVal[] {
                    new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1,  32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2,    32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 300, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4,  32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5,  0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6,  32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7,  0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8,  32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9,  0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10,   32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11,  0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12,  400, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13,  28000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14,  32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
               new CalibrationVal(tbTabCalibrationCalibValDefault15,  0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2"),




            };

            /* Calibration mode status */
            recTabCalibModeEnabled.SetMyBindingAndToolTip((int)eCalibrationStatusWords.CalibModeEnabled, "uiaCalDebugStatusWords", "Calibration mode enabled");

            // The sub-control gets a reference to this control and is placed in column 4 of the
            // calibration grid, spanning 18 rows.
            calib = new ucCalibration_TCP3500_24S590(this);
            Grid.SetColumn(calib, 4);
            Grid.SetRowSpan(calib, 18);
            gTabCalibration.Children.Add(calib);
        }

        /// <summary>
        /// Collapsing every tab item hides its header, so tabs can only be switched from code, such
        /// as SelectTab. The method then connects the three charts to the device's first three
        /// chart series.
        /// </summary>
        public void Initialize()
        {
            

            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // Removes the tab control's background.
            tcDeviceControlTabs.Background = null;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            //selection to monitor when development on other tab, fixed crashes when updating property when object is not shown
            tcDeviceControlTabs.SelectedIndex = (int)Controls.info;
            // The walk ends on info, the tab the constructor selected, so after it the info tab is
            // the one shown.
            tcDeviceControlTabs.SelectedIndex = (int)Controls.monitor;
            tcDeviceControlTabs.SelectedIndex = (int)Controls.debug;
            tcDeviceControlTabs.SelectedIndex = (int)Controls.eeprom;
            tcDeviceControlTabs.SelectedIndex = (int)Controls.calibration;
            tcDeviceControlTabs.SelectedIndex = (int)Controls.upload;
            tcDeviceControlTabs.SelectedIndex = (int)Controls.info;
        }

        /// <summary>
        /// Runs on each Loaded event. The Items.Count guards stop a repeat from adding the combo
        /// items twice, while Initialize, the image, the info text and the read interval update run
        /// every time.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            // Loads the device picture from the project resources for the info tab.
            BitmapImage bmp = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_24s590);

            imgTabInfoDeviceImage.Source = bmp;

         

            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }

                // Index 1 is "10 min", which matches the 600 that the uiChart AxisXRange fields
                // start with.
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

            // Item 0 is "Off"; the items after it list ReadBackValues names in ChartReadValues
            // order, which lets the selection handlers use SelectedIndex - 1.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add((this.DevReadBackData.ReadBackValues[(int)ChartReadValues[i]].sValueName));
                }

                // Starting on "Off" means no series is plotted until the user picks one.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add((this.DevReadBackData.ReadBackValues[(int)ChartReadValues[i]].sValueName));
                }

                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");

                for (int i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add((this.DevReadBackData.ReadBackValues[(int)ChartReadValues[i]].sValueName));
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }


            // Fills the info tab text from the device.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            device.UpdateReadInterval();

        }

        /// <summary>
        /// Asks the device to read its firmware information.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.Read_FW_Informations();
        }

        /// <summary>
        /// Lets the user pick a log path. The chosen file is created empty at once, which truncates
        /// an existing file of that name, and the path is kept only if the file then exists.
        /// Cancelling leaves the current path.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            // ShowDialog returns a nullable bool; only true means a file was chosen.
            var dialogresult = ofd.ShowDialog();
            // This status text goes to the upload log box and is written even when the dialog is
            // cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (dialogresult == true)
            {
                //Does a file exist?
                try
                {
                    // Close releases the handle that File.Create returns, so the new file is not
                    // held open.
                    System.IO.File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!(System.IO.File.Exists(ofd.FileName)))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    tbTabInfoLogFile.Text = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// The button text holds the logging state, where "Enable Log" means off. Enabling needs
        /// the path box to name an existing file, and while logging the path box and Browse are
        /// disabled so the path cannot change. Disabling passes the same path and "CSV" with false.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((String)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (System.IO.File.Exists(tbTabInfoLogFile.Text))
                {


                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";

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

                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick a hex file and has a bootloader parse it, writing progress and the
        /// parser's log into the upload log. The path box is set only when parsing succeeds; a
        /// failure shows an error and leaves the previous path.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sLog;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            Nullable<bool> result = ofd.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            // The broadcast flag picks Bootloader or BootloaderBroadcast for loading and break;
            // Upload sets it again. The Read buttons clear it.
            device.bBroadCastEnabled = true;

            // Cancel (false or null) does nothing beyond the status line and the flag set above.
            if (result == true)
            {
                if (device.bBroadCastEnabled == false)
                {

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + ofd.FileName + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");



                    // OpenHexFile returns success and fills sLog with its text, which is appended
                    // on success.
                    if (device.Bootloader.OpenHexFile(ofd.FileName, out sLog) == true)
                    {
                        tbTabUploadBrowse.Text = ofd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);

                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + ofd.FileName + System.Environment.NewLine);

                    tbTabUploadStatusLog.AppendText(System.Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");



                    // With the flag just set to true, this is the branch that runs, so the
                    // broadcast bootloader holds the parsed file.
                    if (device.BootloaderBroadcast.OpenHexFile(ofd.FileName, out sLog) == true)
                    {
                        tbTabUploadBrowse.Text = ofd.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);

                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
            }
        }

        /// <summary>
        /// Stops an upload on whichever bootloader the flag selects, then clears the flag; Upload
        /// sets it again before running.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {

            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }

            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Needs at least one address in the upload list and a Yes answer. It stops communication
        /// on every device in DeviceManager.DevList and waits 100 ms. It then hands the log box,
        /// progress bar and break button to the bootloader and runs the upload.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        // Resets the transmit buffer of the TCP3500_1024G serial class once per
                        // listed device.
                        TCP3500_1024G.SerialCom_TCP3500_1024G.ResetTxBuffer();


                    }
                    // Blocks the UI thread for 100 ms after all devices are stopped.
                    System.Threading.Thread.Sleep(100);
                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case a Read or a Break
                    // turned it off since.
                    device.bBroadCastEnabled = true;
                    if (device.bBroadCastEnabled == false)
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

        /// <summary>
        /// Asks the device to read all calibration constants.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Rows go out in order 0..15. All texts are converted first, so text that
            // Convert.ToUInt16 rejects (empty, non-numeric, negative or above 65535) shows the
            // error box before any row is written.
            try
            {
                // Sized from saCalibrationVals, so it holds 16 entries that match rows 0..15.
                ushort[] uiaValues = new ushort[saCalibrationVals.Length];
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    uiaValues[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // An exception thrown by WriteCalibrationConst partway through also lands in
                    // the catch, after the earlier rows were already sent.
                    device.WriteCalibrationConst((ushort)i, uiaValues[i]);
                }
            }
            catch
            {
                this.ShowCalibrationWriteValueErrorMessage();
            }
        }

        /// <summary>
        /// Asks the device to store the current calibration constants in EEPROM; nothing is checked
        /// or shown here.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {   
             device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each row's default through WriteCalibrationConstDefault, not
        /// WriteCalibrationConst; for example, constant 0 gets 32768 and constant 12 gets 400.
        /// Convert.ToUInt16 on a ushort returns it unchanged.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The button text follows the bool that EnableCalibrationMode returns: true shows the
        /// disable text, and false the enable text.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode() == true)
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
        /// Each single-row handler writes one constant whose number is its row. The text must
        /// convert to 0..65535, and any failure, in parsing or in the write, shows the calibration
        /// error box.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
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
                this.ShowCalibrationWriteValueErrorMessage();
            }
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                this.ShowCalibrationWriteValueErrorMessage();
            }
        }

        /// <summary>
        /// Shared error box for every calibration write handler.
        /// </summary>
        private void ShowCalibrationWriteValueErrorMessage()
        {
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows a wait cursor, clears the EEPROM, reads it back, restores the arrow cursor and
        /// then reports the reset.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            device.ClearEeprom();
            device.API_TCP3500_24S590._EepromRead();

            Mouse.OverrideCursor = Cursors.Arrow;


            MessageBox.Show("Eeprom has been reset to default values!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            device.API_TCP3500_24S590._EepromRead();

            Mouse.OverrideCursor = Cursors.Arrow;

        }

        /// <summary>
        /// Writes the EEPROM table. The customer-only radio passes true when checked and false
        /// otherwise. A false return means the data was rejected and shows a warning.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (device.API_TCP3500_24S590._EepromWrite((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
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
        /// Opens an edit dialog for the double-clicked EEPROM row and sends the new value. Clicks
        /// that do not land inside a row container return early.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemsControl icSource = sender as ItemsControl;
            if (icSource == null)
                return;

            DependencyObject doItemContainer = e.OriginalSource as DependencyObject;
            if (doItemContainer == null)
                return;

            // Walks up from the clicked element to its row container; null or UnsetValue means the
            // click was outside any row.
            DependencyObject source = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if ((source == null) || (source == DependencyProperty.UnsetValue))
                return;

            object item = icSource.ItemContainerGenerator.ItemFromContainer(source);

            if (item != null)
            {
                // The row index comes from SelectedIndex, which the click has already set, and the
                // selection is then cleared so no row stays selected after the dialog.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    short sIdx = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // The dialog is seeded with the row's address, decimal, hex and ASCII texts.
                    winEepromDataChange winData = new winEepromDataChange(DevReadBackData.EepromContent[sIdx].sAddress, DevReadBackData.EepromContent[sIdx].sValDec, DevReadBackData.EepromContent[sIdx].sValHex, DevReadBackData.EepromContent[sIdx].sValAscii);

                    // Places the dialog at the mouse position, measured relative to the main
                    // window.
                    winData.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    winData.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    // ShowDialog returns true only when the dialog confirms; cancelling or closing
                    // sends nothing.
                    if ((bool)winData.ShowDialog())
                    {
                        // The new value must parse as a byte (0..255); other text shows a
                        // warning. The row index is sent as a byte, which covers rows 0..255.
                        try
                        {
                            device.API_TCP3500_24S590.SerialComRef.UpdateEepromData(Convert.ToByte(winData.tbDec.Text), (byte)sIdx);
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
        /// Exports the EEPROM table to a CSV file. The file is first created empty, which truncates
        /// an existing one, and then ExportEepromTable writes it; a false return shows the format
        /// checklist.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Title = "Save file";
            ofd.Filter = "CSV files (*.csv)|*.csv";
            if (ofd.ShowDialog() == true)
            {
                //Does a file exist?

                try
                {
                    System.IO.File.Create(ofd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                if (!(System.IO.File.Exists(ofd.FileName)))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {

                    if (device.ExportEepromTable(ofd.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + System.Environment.NewLine +
                           " - Check if file is not used by another process" + System.Environment.NewLine +
                            " - Check CSV file format " + System.Environment.NewLine +
                        " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine +
                           " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
            }
        }

        /// <summary>
        /// Imports the EEPROM table from a chosen CSV file after a Yes answer; a false return from
        /// ImportEepromTable shows the format checklist.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv";
            if (ofd.ShowDialog() == true)
            {
                // OpenFileDialog checks existence by default, so this mainly covers a file removed
                // after it was picked.
                if (!(System.IO.File.Exists(ofd.FileName)))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(ofd.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {




                            MessageBox.Show("Wrong file format !" + System.Environment.NewLine +
                                " - Check if file is not used by another process" + System.Environment.NewLine +
                                 " - Check CSV file format " + System.Environment.NewLine +
                             " - Check if they are no additional new line characters execpt end of line" + System.Environment.NewLine +
                                " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {


        }



        /// <summary>
        /// Selects a tab at once, then again after the pending dispatcher work at Render priority,
        /// so bIdx wins over any selection change made in between.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(
                  new Action(() =>
                  {
                      tcDeviceControlTabs.SelectedIndex = bIdx;
                  }),
                  System.Windows.Threading.DispatcherPriority.Render
                  , null);
        }

        /// <summary>
        /// A selection of -1, meaning no tab, comes back as 255 after the byte cast.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Invoke with an empty delegate at Background priority returns only after the dispatcher
        /// has run pending work of higher priority, such as rendering and input. This lets the UI
        /// repaint during a long run on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));

        }


        /// <summary>
        /// Slides chart 1's X window when a point count passes the current maximum, and grows the Y
        /// axis when a value passes it. With "10 min" selected, a count of 650 over a maximum of
        /// 600 gives Maximum 650 and Minimum 50. A value of 12 over a Y maximum of 10 sets it to
        /// 14.4; the Y axis never shrinks here.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The window width is recomputed from the combo's current selection, not taken
                // from uiChart1AxisXRange.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same as UpdateChart1Axis, for chart 2 and its range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;

            }
        }

        /// <summary>
        /// Same as UpdateChart1Axis, for chart 3 and its range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
            }

            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;

            }
        }

        /// <summary>
        /// Setting the dependent axis Maximum to null lets the chart choose the Y maximum from the
        /// data again.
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

        /// <summary>
        /// Item 0, "Off", detaches the series (source -1, false) and clears the Y title. Any other
        /// item maps to ChartReadValues[index - 1]; for example, index 3 gives eVout. The X window
        /// restarts at 0 with the current range, the Y maximum resets to 10 for UpdateChart1Axis to
        /// grow, and the device series length is set to the range.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                short sIdx = (short)ChartReadValues[cbTabMonitorChart1Selection.SelectedIndex - 1];
                device.SetChartSeriesSource((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, sIdx, true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;

                axisTabMonitorChart1AxisY.Title = this.DevReadBackData.ReadBackValues[sIdx].sValueName;

                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);

            }
            else
            {
                device.SetChartSeriesSource((byte)(byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, -1, false);

                axisTabMonitorChart1AxisY.Title = "";
            }

            // Forces a garbage collection after the series source changes.
            GC.Collect();



        }

        /// <summary>
        /// Same as chart 1, using the ChartSeriesList_Chart2CurrentOut slot whatever value is
        /// picked.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                short sIdx = (short)ChartReadValues[cbTabMonitorChart2Selection.SelectedIndex - 1];
                device.SetChartSeriesSource((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, sIdx, true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;

                axisTabMonitorChart2AxisY.Title = this.DevReadBackData.ReadBackValues[sIdx].sValueName;

                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);

            }
            else
            {
                device.SetChartSeriesSource((byte)(byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, -1, false);

                axisTabMonitorChart2AxisY.Title = "";
               
            }

            GC.Collect();
        }

        /// <summary>
        /// Same as chart 1, using the ChartSeriesList_Chart3InVoltage slot whatever value is
        /// picked.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                short sIdx = (short)ChartReadValues[cbTabMonitorChart3Selection.SelectedIndex - 1];
                device.SetChartSeriesSource((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, sIdx, true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;

                axisTabMonitorChart3AxisY.Title = this.DevReadBackData.ReadBackValues[sIdx].sValueName;

                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);

            }
            else
            {
                device.SetChartSeriesSource((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, -1, false);

                axisTabMonitorChart3AxisY.Title = "";
               
            }
            GC.Collect();
        }

        /// <summary>
        /// Recomputes the range from the chosen minutes, so "30" gives 1800. It keeps the window
        /// start, moves the end to start plus range, and resizes the device series to the same
        /// length. An index of -1 (no selection) is ignored.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);

            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);

            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);

            }
        }

        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void CbDebugExternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CbDebugExternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CbDebugInternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CbDebugInternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CbDebugEnableCanConector_Checked(object sender, RoutedEventArgs e)
        {



        }

        private void CbDebugEnableCanConector_Unchecked(object sender, RoutedEventArgs e)
        {



        }

        private void BtnClearErrors_Click(object sender, RoutedEventArgs e)
        {

        }

        private void UcMonitorValue_Loaded(object sender, RoutedEventArgs e)
        {

        }


        private void CbDebugTestValues_Checked(object sender, RoutedEventArgs e)
        {
           
        }

        private void CbDebugTestValues_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Passes the address box value to the device as the address the GUI uses; text that does
        /// not convert to 0..255 is ignored without a message.
        /// </summary>
        private void btnDevAddrForGui_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                device.SetAddressForGUI(Convert.ToByte(this.tbtabInfoAddr.Text));

            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses the new address with invariant culture. NumberStyles.Any allows signs, spaces and
        /// separators, but the result must still be a whole number in 0..255, or a warning appears.
        /// </summary>
        private void BtnTabMonitorAddrSet_Click(object sender, RoutedEventArgs e)
        {
            byte btAddr;
            if (byte.TryParse(tbNewAddress.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out btAddr))
            {
                device.SetDeviceAddress(btAddr);
            }
            else
            {
                MessageBox.Show("Invalid Address. Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Sends the address reset message through the API object, only after a Yes answer.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.API_TCP3500_24S590._TxMsg_Write_AddressReset();
            }
        }

        private void BtnTabInfo_ReadSerialNumber_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnTabDebug_Restart_Click(object sender, RoutedEventArgs e)
        {
          
        }




        private void BtnTabDebug_ProprietaryEm_Click(object sender, RoutedEventArgs e)
        {


        }


        /// <summary>
        /// Starts or stops the full-data read, with the button text holding the state. With a
        /// numeric interval such as "2", it reads endlessly: 2000 ms interval, chart lengths reset,
        /// one read at once, then the read and communication timers. Non-numeric text stops the
        /// timers and gives one read. Stop calls ReadDeviceDataStop and re-enables the fast-read
        /// controls.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // After any monitoring read, the upload handlers take the normal bootloader path until
            // Browse or Upload set broadcast again.
            device.bBroadCastEnabled = false;
            if (SerialCom.bSerialComEnabled)
            {
                if ((String)btnTabMonitorRead.Content == "Read")
                {
                    // Selects the full data range for the reads; the fast read sets this to false.
                    device.readAllDataRange = true;
                    UInt16 uiReadInt;
                    if (UInt16.TryParse(cbTabMonitorReadInterval.Text, out uiReadInt))
                    {

                        // Disables the fast-read group while this read runs, since both reads
                        // share device.uiReadInterval and the timers.
                        EnableReadFastDataControls(false);
                        device.bReadEndless = true;
                        device.uiReadInterval = (ushort)(uiReadInt * 1000);
                        btnTabMonitorRead.Content = "Stop";
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);
                        // Calls the tick function directly, so the first read happens now instead
                        // of one interval later.
                        device.tmrReadTickFnc();
                        device.tmrRead.Start();
                        device.tmrCom.Start();
                    }
                    else
                    {
                        device.bReadEndless = false;
                        device.uiReadInterval = 0;
                        btnTabMonitorRead.Content = "Read";
                        device.tmrRead.Stop();
                        device.tmrCom.Stop();
                        // The one-shot path waits on the device before reading once; the button
                        // stays "Read" and the fast-read controls stay enabled.
                        device.WaitForOnceMessage(device);
                        device.ReadAllData();
                    }
                }
                else if ((String)btnTabMonitorRead.Content == "Stop")
                {
                    device.ReadDeviceDataStop();
                    btnTabMonitorRead.Content = "Read";
                    EnableReadFastDataControls(true);

                }
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// Converts the new interval to ms in device.uiReadInterval and resets the chart lengths.
        /// If conversion fails, endless reading and the timers stop, the Read button returns to
        /// "Read" and the fast-read controls are re-enabled.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = (ushort)(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem) * 1000);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);
            }
            catch
            {
                device.bReadEndless = false;
                device.uiReadInterval = 0;
                btnTabMonitorRead.Content = "Read";
                device.tmrRead.Stop();
                device.tmrCom.Stop();
                EnableReadFastDataControls(true);
            }
        }



        /// <summary>
        /// Mirrors btnRead_Click for the fast read: readAllDataRange is false, it uses its own
        /// button and interval combo, ReadFastData does the one-shot read, and the full-read
        /// controls are disabled while it runs.
        /// </summary>
        private void btnReadFast_Click(object sender, RoutedEventArgs e)
        {

            device.bBroadCastEnabled = false;

            if (SerialCom.bSerialComEnabled)
            {
                if ((String)btnTabMonitorReadFast.Content == "Read")
                {
                    device.readAllDataRange = false;
                    UInt16 uiReadInt;
                    if (UInt16.TryParse(cbTabMonitorReadFastInterval.Text, out uiReadInt))
                    {
                        EnableReadAllDataControls(false);
                        device.bReadEndless = true;
                        device.uiReadInterval = (ushort)(uiReadInt * 1000);
                        btnTabMonitorReadFast.Content = "Stop";
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);
                        device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);
                        device.tmrReadTickFnc();
                        device.tmrRead.Start();
                        device.tmrCom.Start();
                    }
                    else
                    {
                        device.bReadEndless = false;
                        device.uiReadInterval = 0;
                        btnTabMonitorReadFast.Content = "Read";
                        device.tmrRead.Stop();
                        device.tmrCom.Stop();
                        device.WaitForOnceMessage(device);
                        device.ReadFastData();
                        
                    }
                }
                else if ((String)btnTabMonitorReadFast.Content == "Stop")
                {
                    device.ReadDeviceDataStop();
                    btnTabMonitorReadFast.Content = "Read";
                    EnableReadAllDataControls(true);

                }
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// Mirrors the full-read interval handler; a failure here re-enables the full-read
        /// controls.
        /// </summary>
        private void cbTabMonitorReadFastInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = (ushort)(Convert.ToUInt16(cbTabMonitorReadFastInterval.SelectedItem) * 1000);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart1VoltageOut, uiChart1AxisXRange);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart2CurrentOut, uiChart2AxisXRange);
                device.SetSeriesLength((byte)ChartsSeriesList.ChartSeriesList_Chart3InVoltage, uiChart3AxisXRange);
            }
            catch
            {
                device.bReadEndless = false;
                device.uiReadInterval = 0;
                btnTabMonitorReadFast.Content = "Read";
                device.tmrRead.Stop();
                device.tmrCom.Stop();
                EnableReadAllDataControls(true);
            }
        }

        /// <summary>
        /// Sends the setpoint text as a ushort, which the clear-errors prompt labels in mV,
        /// together with the EEPROM and global check boxes. A false return from SetOutputVoltage
        /// shows the out-of-range box, and text that fails to convert shows the incorrect-setpoint
        /// box.
        /// </summary>
        public void SetVoltage()
        {
            try
            {
                if (!device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbVout_Set2Eeprom.IsChecked, (bool)cbVout_WriteGlobal.IsChecked))
                {
                    MessageBox.Show("Voltage setpoint is out of range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The command handlers from here on check SerialCom.bSerialComEnabled first and show the
        /// no-connection warning otherwise.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                SetVoltage();
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        private void btnTabMonitor_SendPSUControl_Click(object sender, RoutedEventArgs e)
        {

            if (SerialCom.bSerialComEnabled)
            {
                // Writes the control word from the check boxes, with the fourth and fifth
                // arguments fixed at false and true, then reads it back with the same global flag.
                device.Write_PSU_Control((bool)cbMode_WriteGlobal.IsChecked, (bool)cbTLP_StandByMode.IsChecked, (bool)cbTLP_SwInhibitMode.IsChecked, false, true, (bool)cbTLP_EnableOVP.IsChecked, (bool)cbTLP_SaveToEeprom.IsChecked);
                device.Read_PSU_Control((bool)cbMode_WriteGlobal.IsChecked);
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        private void btnTabMonitor_ReadPSUControl_Click(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                device.Read_PSU_Control((bool)cbMode_WriteGlobal.IsChecked);
            }
            else
            {
                NoCommunicationWarning();
            }
        }


        /// <summary>
        /// Clearing errors sends the voltage setpoint with bClearErrorsAllConnectedPS set, so the
        /// user confirms the mV value first. SetVoltage catches its own exceptions, so the flag is
        /// reset afterwards and is true only during that call.
        /// </summary>
        private void btnClearErrors_Click_1(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                if (MessageBox.Show("Warning!\nWith the Clear errors command will be send to the device the Vout Set parameter too !\nValue: " + tbTabMonitorSetVoltage.Text + " [mV]\n\n Are you sure to send it?", "Clear Errors", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.bClearErrorsAllConnectedPS = true;
                    SetVoltage();
                    device.bClearErrorsAllConnectedPS = false;
                }
            }
            else
            {
                NoCommunicationWarning();
            }
        }


        /// <summary>
        /// Turns the full-read button and interval combo on or off; the fast-read handlers use it
        /// to lock that group.
        /// </summary>
        private void EnableReadAllDataControls(bool enable)
        {
            btnTabMonitorRead.IsEnabled = enable;
            cbTabMonitorReadInterval.IsEnabled = enable;
        }

        private void EnableReadFastDataControls(bool enable)
        {
            btnTabMonitorReadFast.IsEnabled = enable;
            cbTabMonitorReadFastInterval.IsEnabled = enable;
        }

        private void NoCommunicationWarning()
        {
            MessageBox.Show("No connection to the serial line !!!", "Serial communication", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Adds a bus address to the upload list. Values 0..127 are added, 128..65535 are ignored
        /// silently, and text that is not a number in 0..65535 shows the address error. For
        /// example, "5" adds 5, "200" does nothing and "x" warns.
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
                System.Windows.MessageBox.Show("Incorrect Address !", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Empties the upload address list.
        /// </summary>
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        /// <summary>
        /// Asks the device to scan the bus for devices.
        /// </summary>
        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Appends text to the upload log, adding a newline only when new_line is 1 (any other
        /// value appends the text as is), and scrolls to the end so the latest line is visible.
        /// </summary>
        public void UpdateStatusLog(String text, byte new_line = 1)
        {
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// Sets the upload progress bar; the value is measured against the bar's own Minimum and
        /// Maximum.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }

        /// <summary>
        /// Blanks the firmware text so the old value disappears until a reply arrives, raises
        /// change notices for all properties, then sends the read request.
        /// </summary>
        private void btnReadFwVersion_Click(object sender, RoutedEventArgs e)
        {
            DevReadBackData.ReadBackValues[(int)BinString_TCP3500_24S590_ReadBack.incomingSerialNumber].Value = String.Empty;
            DevReadBackData.UpdateAllPropertyChanged();
            device.API_TCP3500_24S590._TxMsg_Read_FW_Revision();
        }

    }






}
