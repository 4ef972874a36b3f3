/*
 * Provides the tabbed WPF view for one power-supply device object, covering address and logging,
 * live monitoring with three charts, debug status bits, an EEPROM table, calibration constants and
 * firmware upload. The Loaded handler first calls Initialize, which binds the tab control to the
 * device's read-back data and realizes every tab. It then builds StatusBit, ReadBackValue and
 * CalibrationVal tables that attach bindings to named XAML controls. Most handlers pass a click or
 * selection on to a device method, and the Read or Stop captions of two buttons record whether
 * endless reading runs. Three range fields link the chart range combos, the chart selection
 * handlers and ReadBackEnable.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Controls.DataVisualization.Charting;
using WPFDL;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_H060G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_H060G : UserControl
    {
        /// <summary>
        /// Set only by the two-argument constructor. Initialize, the Loaded handler and most event
        /// handlers use it without a null test, so it must hold a device before the control's
        /// Loaded event runs.
        /// </summary>
        public Device_TCP3500_H060G device = null;
        /// <summary>
        /// Created during the first Loaded event and then kept. Later Loaded events find it
        /// non-null, so they do not add a second calibration control to the grid.
        /// </summary>
        public ucCalibration_TCP3500_H060G calib = null;
        /// <summary>
        /// Range choices in minutes, held as text. Each range combo is filled from this array in
        /// the same order, so a combo's SelectedIndex indexes it directly. The handlers multiply
        /// the parsed number by 60 to get a sample count: "1" gives 60 and "30" gives 1800.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// The current X width of each chart in samples, derived from that chart's range combo. It
        /// starts at 0 and becomes 600 when Loaded selects the 10-minute entry. The selection
        /// handlers, the read-interval handler and ReadBackEnable all pass it to SetSeriesLength,
        /// so the axis width and the buffer length come from one value.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Each table element attaches its binding inside its own constructor, so building an array
        /// is what wires the LEDs and value boxes. After the Loaded handler, saReadBackValues and
        /// saCalibrationVals are the only arrays this class reads again.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public, and null until the Loaded handler fills it with sixteen entries. Write All,
        /// Write Default and the single-constant buttons all address the constants by the same
        /// positions.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Builds only the XAML tree and leaves device null. device therefore has to be assigned
        /// before the control's Loaded event, because the Loaded handler reads it at once.
        /// </summary>
        public ucDevice_TCP3500_H060G()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device and sets up the parts of the view that do not depend on the tables
        /// built in Loaded: the address display, the first tab and the license gating. The address
        /// shown comes from devTCP.bDevAddr.
        /// </summary>
        public ucDevice_TCP3500_H060G(Device_TCP3500_H060G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            this.device = devTCP;

            this.tbtabInfoAddr.Text=this.device.bDevAddr.ToString();

            // The first tab is selected here, before Initialize collapses the headers and realizes
            // the other tabs. Initialize selects index 0 again at its end.
            this.tcDeviceControlTabs.SelectedIndex = 0;

            // Below license level 9, EEPROM write, import, export and the write-target choice are
            // hidden. Read and Clear stay visible.
            if (License.uiCurrentUserLicenseLevel != WPFDL.User.cLicenseLevels.LEVEL_9)
            {
                // Hidden is used rather than Collapsed, so these controls still take their layout
                // space and the Read and Clear buttons that stay visible keep their positions.
                this.btnTabEepromWrite.Visibility = Visibility.Hidden;
                this.btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                this.btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                this.rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                this.rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs at the start of every Loaded event. Its steps are assignments, so running it again
        /// replaces the DataContext, the item sources and the chart sources rather than adding to
        /// them, and the pass over the tabs is repeated.
        /// </summary>
        public void Initialize()
        {
            // The whole tab control binds to the read-back data, so the plain Binding paths in
            // StatusBit and ReadBackValue resolve against it.
            this.tcDeviceControlTabs.DataContext = this.device.DevReadBackData;

            // The tab headers are collapsed while their content stays selectable, so the host
            // switches tabs through SelectTab.
            this.tabiInfo.Visibility = Visibility.Collapsed;
            this.tabiMonitor.Visibility = Visibility.Collapsed;
            this.tabiDebug.Visibility = Visibility.Collapsed;
            this.tabiEEPROM.Visibility = Visibility.Collapsed;
            this.tabiCalibration.Visibility = Visibility.Collapsed;
            this.tabiUpload.Visibility = Visibility.Collapsed;

            // A null Background makes the tab control's own area transparent. Unlike a Transparent
            // brush, it also leaves that area out of hit testing, so clicks on empty parts reach
            // the elements behind it.
            this.tcDeviceControlTabs.Background = null;
                        
            // Eeprom
            this.lvTabEepromEepromData.DataContext = this.device.EepromData;
            // Upload
            this.lbTabUploadAddresses.ItemsSource = this.device.DevReadBackData.DevicesConnectedList;
            // Monitor
            ((LineSeries)this.chartTabMonitorChart1.Series[0]).ItemsSource = this.device.saChartSeries[0].series;
            ((LineSeries)this.chartTabMonitorChart2.Series[0]).ItemsSource = this.device.saChartSeries[1].series;
            ((LineSeries)this.chartTabMonitorChart3.Series[0]).ItemsSource = this.device.saChartSeries[2].series;
            
            // Force creation of the content of all tabs
            this.tcDeviceControlTabs.SelectedIndex = 0;

            // Selecting each tab in turn makes WPF build that tab's content, so its named controls
            // and their bindings exist before the Loaded handler wires StatusBit and ReadBackValue
            // bindings to them. Without this pass, a tab never opened would hold no live bindings.
            // The final selection returns to the first tab.
            this.tcDeviceControlTabs.SelectedIndex = 1;
            this.tcDeviceControlTabs.SelectedIndex = 2;
            this.tcDeviceControlTabs.SelectedIndex = 3;
            this.tcDeviceControlTabs.SelectedIndex = 4;
            this.tcDeviceControlTabs.SelectedIndex = 5;

            this.tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds every binding table and fills the combos, in an order that matters. Initialize
        /// must run first so the DataContext and the realized tabs exist. saReadBackValues must
        /// exist before the chart selection combos take their names from it. The tables are rebuilt
        /// on each Loaded event, while the combo fills and the sub-control creation are guarded so
        /// they happen only once.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Initialize();
            
            // The device picture is loaded from an embedded resource and decoded again on every
            // Loaded event, where it replaces the image's Source.
            BitmapImage bi3 = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_h060g);
            this.imgTabInfoDeviceImage.Source = bi3; 
            
            // Monitor
            this.cbTabMonitorReadInterval.ItemsSource = this.device.GetReadIntervals;
            // Selecting index 0 raises cbTabMonitorReadInterval_SelectionChanged, which also syncs
            // the Debug combo.
            this.cbTabMonitorReadInterval.SelectedIndex = 0;
            // Debug
            this.cbTabDebugReadInterval.ItemsSource = this.device.GetReadIntervals;
            // The Debug combo gets the same interval list. Selecting its first entry runs
            // cbTabDebugReadInterval_SelectionChanged. That handler stores the parsed number in
            // device.ulReadInterval or, for text that does not parse, sets the interval to 0 and
            // clears bReadEndless.
            this.cbTabDebugReadInterval.SelectedIndex = 0;

            // Debug
            this.saDebugStatusBits = new StatusBit[] { 
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords", 0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords", 1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords", 2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords", 3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords", 4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords", 5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords", 6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords", 7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords", 8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords", 9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords", 10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords", 11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15),
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords", 23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords", 25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords", 26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords", 27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords", 28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords", 29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords", 30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords", 32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords", 33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords", 35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords", 36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords", 37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords", 43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords", 44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords", 60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords", 61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords", 62)
            };

            // Monitor
            this.saStatusBits = new StatusBit[] {
                new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
                new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
                new StatusBit(this.recTabMonitorStatusBit5, this.lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                new StatusBit(this.recTabMonitorStatusBit6, this.lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7)
            };
            
            // The Debug table above covers bits 0 to 47 and 59 to 62 of uiaDebugStatusWords, with
            // no LEDs for bits 48 to 58. It uses the inverted converter only for bits 0 to 24 and
            // 59 to 61. In the Monitor status table, every bit except bit 4 is inverted. This
            // error table draws on two words: bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of
            // uiErrorIndicator2. Bits 6 and 9 share one caption.
            this.saErrorBits = new StatusBit[] {                
                new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
                new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
                new StatusBit(this.recTabMonitorErrorBit9, this.lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
                new StatusBit(this.recTabMonitorErrorBit10, this.lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),
                new StatusBit(this.recTabMonitorError2Bit0, this.lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(this.recTabMonitorError2Bit1, this.lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(this.recTabMonitorError2Bit2, this.lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
            };

            // Only bits 7, 8 and 11 of uiWarningIndicator have LEDs, and each uses the inverted
            // converter. Each StatusBit carries its own bit index as the converter parameter.
            // Adding an LED therefore needs a rectangle and a label in the XAML plus one more
            // entry here.
            this.saWarningBits = new StatusBit[] {      
                new StatusBit(this.recTabMonitorWarningBit7, this.lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(this.recTabMonitorWarningBit8, this.lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                new StatusBit(this.recTabMonitorWarningBit11, this.lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };


            // Positions 0 to 15 are the calibration constant indices used by the write handlers.
            // The second argument is the default written by Write Default.
            this.saCalibrationVals = new CalibrationVal[] {
                new CalibrationVal(this.tbTabCalibrationCalibValDefault0,32768,this.tbTabCalibrationCalibVal0,this.lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault1,32768,this.tbTabCalibrationCalibVal1,this.lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault2,32768,this.tbTabCalibrationCalibVal2,this.lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault3,600,this.tbTabCalibrationCalibVal3,this.lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault4,32768,this.tbTabCalibrationCalibVal4,this.lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault5,0,this.tbTabCalibrationCalibVal5,this.lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault6,32768,this.tbTabCalibrationCalibVal6,this.lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault7,0,this.tbTabCalibrationCalibVal7,this.lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault8,32768,this.tbTabCalibrationCalibVal8,this.lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault9,0,this.tbTabCalibrationCalibVal9,this.lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault10,32768,this.tbTabCalibrationCalibVal10,this.lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault11,0,this.tbTabCalibrationCalibVal11,this.lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault12,2500,this.tbTabCalibrationCalibVal12,this.lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault13,50000,this.tbTabCalibrationCalibVal13,this.lTabCalibrationCalibVal13, "Vout PWM"),              
                new CalibrationVal(this.tbTabCalibrationCalibValDefault14,32768,this.tbTabCalibrationCalibVal14,this.lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(this.tbTabCalibrationCalibValDefault15,0,this.tbTabCalibrationCalibVal15,this.lTabCalibrationCalibVal15, "Vout Set Offset2")          
            };

            // This LED shares bit 62 with the Debug tab's calibration-mode LED.
            this.saCalibrationStatusBits = new StatusBit[] {
                new StatusBit(this.recTabCalibrationStatusBit0, this.lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
            };

            // The order must match device.saMonitorReadBackValues and the chart selection indices,
            // where chart entry i + 1 is element i.
            this.saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(this.tbTabMonitorVinL1,this.lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", this.device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(this.tbTabMonitorVinL2,this.lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", this.device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(this.tbTabMonitorVinL3,this.lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", this.device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL1,this.lTabMonitorFreqL1,"FreqL12 [Hz]", "uiFreqL1", this.device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL2,this.lTabMonitorFreqL2,"FreqL23 [Hz]", "uiFreqL2", this.device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL3,this.lTabMonitorFreqL3,"FreqL31 [Hz]", "uiFreqL3", this.device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(this.tbTabMonitorTamb,this.lTabMonitorTamb,"Tamb [degC]", "uiTamb", this.device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(this.tbTabMonitorVout,this.lTabMonitorVout,"Vout [V]", "uiVout", this.device.saMonitorReadBackValues[7].sValName),                
                new ReadBackValue(this.tbTabMonitorIout,this.lTabMonitorIout,"Iout [A]", "uiIout",this.device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(this.tbTabMonitorPout,this.lTabMonitorPout,"Pout [W]", "uiPout",this.device.saMonitorReadBackValues[9].sValName),                
                new ReadBackValue(this.tbTabMonitorVint,this.lTabMonitorVint,"Vint [V]", "uiVint", this.device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(this.tbTabMonitorVref,this.lTabMonitorVref,"Vref [mV]", "uiVref", this.device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(this.tbTabMonitorTsec,this.lTabMonitorTsec,"Tsec [degC]", "uiTsec", this.device.saMonitorReadBackValues[12].sValName)
            };
            
            // Init ComboBoxes with chart ranges and monitored values
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // These lists are filled only while they are empty, so a second Loaded event on
                // re-parenting does not duplicate the entries.
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                // Index 1 is "10", so each chart starts with a 600-sample range.
                this.cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            
            // Charts 2 and 3 repeat the Chart 1 fill. Setting SelectedIndex to 1 raises that
            // combo's range handler, which sets uiChart2AxisXRange or uiChart3AxisXRange to 600
            // and resizes the matching series. The ranges are therefore set before any value is
            // chosen for a chart.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                this.cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
                {
                    this.cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
                }

                this.cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }
            
            // Entry 0 is Off, and the read-back names follow in table order. Setting SelectedIndex
            // to 0 raises the selection handler, which passes -1 and false to SetChartSeriesSource
            // and blanks the Y title. Each chart therefore starts with no series.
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

            // Info
            this.tbTabInfoDeviceInformation.Text = this.device.GetDeviceInfo();
            
            // The calibration sub-control is created here, after saCalibrationVals exists, so that
            // it can reach that array through this control.
            if (this.calib == null)
            {
            this.calib = new ucCalibration_TCP3500_H060G(this);
            // The sub-control sits in column 1, row 1 of the calibration tab's grid. This block
            // runs only while calib is null, so later Loaded events leave the existing child in
            // place.
            Grid.SetColumn(this.calib, 1);
            Grid.SetRow(this.calib, 1);
            this.gTabCalibration.Children.Add(this.calib);
            }
        }
        #region Evemts

        public void UpdateDebugStatusWords(Byte[] baStatus)
        {
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            this.recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Asks for confirmation, then calls ResetAddress. The address box keeps its old text here,
        /// whereas Set copies the new address into the box.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                this.device.ResetAddress();
            }
        }

        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The displayed address changes only after SetAddress succeeds. The upload list is
                // then replaced by the single new address.
                this.device.SetAddress(Convert.ToUInt16(this.tbtabInfoNewAddr.Text));

                this.tbtabInfoAddr.Text = this.tbtabInfoNewAddr.Text;

                this.device.ClearDeviceToUploadList();
                this.device.AddDeviceToUploadList(Convert.ToByte(this.tbtabInfoAddr.Text));
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Reading the firmware revision is handled entirely by the device call. This handler
        /// displays no result itself.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            this.device.ReadFWrevision();
        }
      
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that does not parse as a byte, while typing or when the value is above 255,
                // is ignored, and the device keeps its previous GUI address.
                this.device.SetAddressForGUI(Convert.ToByte(this.tbtabInfoAddr.Text));
            }
            catch { }
          }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
             // A save dialog lets the user pick a file name that does not exist yet. The filter
             // offers CSV, XLSX and all files, but btnTabInfoEnableLog_Click always passes "CSV"
             // as the format.
             Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();

            sfd.Title = "Open file";
            sfd.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            bool? userClickedOK = sfd.ShowDialog();

            // This text goes to the Upload tab's status log. It is written even when the dialog is
            // cancelled, and no result text follows it.
            this.tbTabUploadStatusLog.AppendText("Opening file...");

            if (userClickedOK == true)
            {
                // Choosing a file truncates it or creates it empty before it is used for logging.
                FileStream fs;
                try
                {
                    fs = File.Create(sfd.FileName);
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The stream is closed at once, so this control holds no handle on the file when
                // EnableLog later receives its path.
                fs.Close();

                // The path is checked again before it is displayed. Only a file that exists
                // reaches tbTabInfoLogFile, and Enable Log repeats the same File.Exists test
                // before it starts.
                if (!File.Exists(sfd.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    this.tbTabInfoLogFile.Text = sfd.FileName;
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption holds the on or off state of logging. The path box and the browse
            // button are locked while logging is on.
            if ((string)this.btnTabInfoEnableLog.Content == "Enable Log")
            {
                // A path typed into the box by hand is accepted as long as the file already
                // exists, so Browse is not required.
                if (File.Exists(this.tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, this.tbTabInfoLogFile.Text, "CSV");

                    this.btnTabInfoEnableLog.Content = "Disable Log";

                    this.tbTabInfoLogFile.IsEnabled = false;
                    this.btnTabInfoEnableLog.ToolTip = "Disable Log To File";

                    this.lTabInfoLogEnabled.Content = "Logging enabled...";

                    this.btnTabInfoLogFileBrowse.IsEnabled=false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Disabling passes the same path and format with false. The device call's result
                // is not read, so the box, the Browse button and the caption always return to
                // their idle state.
                device.EnableLog(false, this.tbTabInfoLogFile.Text, "CSV");

                this.btnTabInfoEnableLog.Content = "Enable Log";

                this.tbTabInfoLogFile.IsEnabled = true;
                this.btnTabInfoEnableLog.ToolTip = "Enable Log To File";

                this.lTabInfoLogEnabled.Content = "Logging disabled...";

                this.btnTabInfoLogFileBrowse.IsEnabled = true;
            }
            
        }

        /// <summary>
        /// Unlike the Debug tab's Read, this button clears bBroadCastEnabled and calls
        /// EnableSerialCom(true) before toggling. Upload and Break set the flag back to true, so
        /// reading from the Monitor tab after an upload clears it again.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_H060G.EnableSerialCom(true);
            ReadBackEnable();
        }
        
        /// <summary>
        /// Numeric entries are passed to the device as an interval. A non-numeric entry makes
        /// Convert throw, and the catch tells apart the first entry in sReadIntervals from the last
        /// entry by their text: both set the interval to 0, and only the last one enables the
        /// custom interval box.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The value passed here is in the combo's own units. ReadBackEnable multiplies the
                // custom seconds by 1000, but does not scale this value.
                this.device.SetMonitorReadInterval(Convert.ToUInt16(this.cbTabMonitorReadInterval.SelectedItem));
                // Copying the item to the Debug combo raises that combo's handler, which stores
                // the same number in device.ulReadInterval. When the copy at the end of this
                // method runs, it finds the item already selected.
                this.cbTabDebugReadInterval.SelectedItem = this.cbTabMonitorReadInterval.SelectedItem;
                
                // After each numeric interval choice, the series lengths are sent again with the
                // current ranges. This includes charts that are set to Off.
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
                device.SetSeriesLength(3, this.uiChart3AxisXRange);

                // A numeric choice switches the custom box off, so ReadBackEnable reads the
                // combo's text instead of the custom seconds.
                this.tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // For the first entry the interval becomes 0 and the custom box stays off. For the
                // last entry the interval is also 0 until Read, when ReadBackEnable uses the
                // seconds typed in the custom box. Any other entry that fails to parse changes
                // nothing.
                if (this.cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    this.device.SetMonitorReadInterval(0);
                    this.tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else  if (this.cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length-1])
                {
                   this.device.SetMonitorReadInterval(0);

                   this.tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }

            // The Debug combo is kept on the same item as the Monitor combo. Its own
            // SelectionChanged handler writes the selection back, and the two converge because the
            // item is unchanged after the first pass.
            this.cbTabDebugReadInterval.SelectedItem = this.cbTabMonitorReadInterval.SelectedItem;
        }
        
        /// <summary>
        /// The Monitor and Debug tabs share Inhibit, StandBy, Set2Phase and SetOVP, so a button on
        /// either tab sends the same device command.
        /// </summary>
        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            this.Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            this.StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            this.Set2Phase();
        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            this.SetOVP();
        }

        /// <summary>
        /// The prompt names all connected devices. The Debug tab's Clear Errors button asks the
        /// same question before making the same call.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                this.device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {
        }

        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            // This handler subscribes to Checked, so the test is true whenever it runs. It resets
            // the port list from COMport.GetPortNames on every check.
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                this.cbTabMonitor2ndCOM.IsEnabled = true;

                if (this.cbTabMonitor2ndCOM.Items.Count > 0)
                    this.cbTabMonitor2ndCOM.DataContext = null;

                this.cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;

                if (this.cbTabMonitor2ndCOM.Items.Count > 0)
                    this.cbTabMonitor2ndCOM.SelectedIndex = 0;

                // This flag follows the check box. It is set here and cleared in the Unchecked
                // handler, along with the enabled state of the port combo and the Connect button.
                this.device.bEnable2ndCOM = true;

                this.btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // COMport2's own Connected flag decides whether a click connects or disconnects. The
            // button caption does not.
            if (!COMport2.Connected)
            {
                COMport2.PortName = this.cbTabMonitor2ndCOM.Text;
                // The second port takes the main port's baud rate, and the button shows Disconnect
                // only if connect succeeds.
                COMport2.BaudRate = COMport.BaudRate;

                if (COMport2.connect())
                {
                    this.btnTabMonitoConnect2ndCOM.Content = "Disconnect";
                }
            }
            else
            {
                // The caption returns to Connect before disconnect is called, and disconnect's
                // result is not read.
                this.btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        /// <summary>
        /// Checked and Unchecked have separate handlers. This one disables the port combo and the
        /// Connect button and clears device.bEnable2ndCOM.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                this.cbTabMonitor2ndCOM.IsEnabled = false;
                this.device.bEnable2ndCOM = false;
                this.btnTabMonitoConnect2ndCOM.IsEnabled = false;

                // Unchecking also closes the second port if it is still open.
                if (COMport2.Connected)
                {
                    this.btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }



        /// <summary>
        /// After a yes, this saves the current inhibit, standby and phase settings. The Debug tab's
        /// Save Config button shows the same prompt and makes the same call.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.",
                                   "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                this.device.SaveControlConfiguration();
            }
        }		

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "Off", so the series index is SelectedIndex - 1. On "Off" that difference
            // is -1, which is passed together with false to disable the series.
            if (this.cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // Chart 1 casts the series index to byte, while charts 2 and 3 cast it to short.
                // For the positive indices used here, 0 to 12, both casts pass the same number.
                device.SetChartSeriesSource(1, (byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), true);             
                this.axisTabMonitorChart1AxisX.Minimum = 0;
                // The X window restarts at 0 with the chart's current range width. This undoes any
                // sliding that UpdateChart1Axis did for the previous value.
                this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
                this.axisTabMonitorChart1AxisY.Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // The Y maximum starts at 10 for every newly selected value. UpdateChart1Axis
                // raises it as larger samples come in.
                this.axisTabMonitorChart1AxisY.Maximum = 10;
                // The series length is sent after the source change, so the newly chosen series
                // gets the size of the current range.
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }
            else
            {
                // If the selection is cleared entirely, SelectedIndex is -1, and -2 is passed
                // together with false.
                device.SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart1AxisY.Title = "";
            }

            // A forced collection follows here because replacing the series source leaves the
            // previous point collection to be freed.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                // The mapping is the same as for chart 1: combo index 5 selects table element 4,
                // FreqL23, and that element's label becomes the Y title.
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart2AxisX.Minimum = 0;
                this.axisTabMonitorChart2AxisX.Maximum = this.uiChart2AxisXRange;
                this.axisTabMonitorChart2AxisY.Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart2AxisY.Title = "";
            }

            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                this.axisTabMonitorChart3AxisX.Minimum = 0;
                this.axisTabMonitorChart3AxisX.Maximum = this.uiChart3AxisXRange;
                this.axisTabMonitorChart3AxisY.Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                this.axisTabMonitorChart3AxisY.Maximum = 10;                
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart3AxisY.Title = "";
            }

            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // The minutes text is turned into seconds. For example, "10" becomes 600 and "60"
                // becomes 3600, which fits in a ushort. The same value sets both the axis width
                // and the length of the series buffer.
                this.uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The new maximum keeps the current start and adds the new width. With the window
                // at 100 to 700 and 30 minutes chosen, the axis becomes 100 to 1900.
                this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;
                device.SetSeriesLength(1, this.uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                this.uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + this.uiChart2AxisXRange;
                device.SetSeriesLength(2, this.uiChart2AxisXRange);
            }
        }
        
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Chart 3 computes the same way from its own combo. For example, "60" gives 3600
                // samples and an axis from the current minimum to that minimum plus 3600.
                this.uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + this.uiChart3AxisXRange;
                device.SetSeriesLength(3, this.uiChart3AxisXRange);
            }
        }

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            string sRes;
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();

            ofd.Title = "Open file";
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            bool? userClickedOK = ofd.ShowDialog();

            this.tbTabUploadStatusLog.AppendText("Opening file...");
            // This flag decides which bootloader object Upload and Break use; both set it again.
            // It has to agree with the object created below, or they dereference a bootloader
            // that was never created.
            device.bBroadCastEnabled = true;
            if (userClickedOK == true)
            {
                // bBroadCastEnabled is set to true just above, so this test is always false here
                // and the broadcast bootloader is the one created. The single-unit branch is
                // reached only if that assignment is changed.
                if(!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_H060G();

                    this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("  " + ofd.FileName + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // OpenHexFile reports through sRes, which is appended to the log after the
                    // success line. On failure only the fail status and a message box appear, and
                    // the path box keeps its previous text.
                    if (device.Bootloader.OpenHexFile(ofd.FileName, out sRes))
                    {
                        this.tbTabUploadBrowse.Text = ofd.FileName;
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        this.tbTabUploadStatusLog.AppendText(sRes);
                    }
                    else
                    {
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new broadcast bootloader is created on every confirmed browse, before the
                    // file is parsed. After a failed browse, the bootloader from an earlier
                    // successful browse is therefore gone.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_H060G_Broadcast();

                    this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("  " + ofd.FileName + Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    if (device.BootloaderBroadcast.OpenHexFile(ofd.FileName, out sRes))
                    {
                        this.tbTabUploadBrowse.Text = ofd.FileName;
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        this.tbTabUploadStatusLog.AppendText(sRes);
                    }
                    else
                    {
                        this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // An empty upload list stops here with an error message, before any prompt or change
            // to communication.
            if (this.device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Every device's communication is stopped and the shared transmit buffer is
                    // cleared before the upload, so that monitor frames already queued are not
                    // interleaved with bootloader traffic on the same bus. The short sleep lets a
                    // frame still in flight finish.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        // ResetTxBuffer is a static call on the serial class made inside the loop,
                        // so the shared buffer is cleared again after each device stops.
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP3500_H060G.ResetTxBuffer();
                    }
                    Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case Monitor Read turned it
                    // off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        // The bootloader reports progress straight into these controls, so they
                        // must be assigned before RunUpload is called. They are assigned only to
                        // the bootloader that matches the current broadcast flag.
                        this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
                        this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
                        this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                    }
                    else
                    {
                        this.device.BootloaderBroadcast.tbLog = this.tbTabUploadStatusLog;
                        this.device.BootloaderBroadcast.pbarLog = this.pbarTabUploadProgress;
                        this.device.BootloaderBroadcast.btnBreakUpload = this.btnBreakUpload;
                    }

                    // The upload runs with the bootloader whose log, progress bar and break button
                    // were just assigned above.
                    this.device.RunUpload();
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            this.tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in case
            // Monitor Read turned it off since.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
            {
                this.device.Bootloader.BreakUpload();
            }
            else
            {
                this.device.BootloaderBroadcast.BreakUpload();
            }

            // After a break the flag is reset to false only when a single-unit bootloader exists,
            // so a later Break never selects a bootloader that was not created.
            if (this.device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Addresses are limited to 0 to 127. Text out of that range is silently ignored,
                // and only text that cannot be parsed shows the warning.
                if(Convert.ToUInt16(this.tbTabUploadAddAddress.Text)<128)
                {
                    // The text is parsed twice. For example, "200" passes ToUInt16 but fails the
                    // limit and adds nothing, while "12" adds address 12.
                    this.device.AddDeviceToUploadList(Convert.ToByte(this.tbTabUploadAddAddress.Text));
                }
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Clears the upload list with no prompt. Set Address on the Info tab also clears the list
        /// before adding the new address.
        /// </summary>
        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            this.device.ClearDeviceToUploadList();
        }

        /// <summary>
        /// Searching the bus is handled entirely by the device. This handler shows no result
        /// itself.
        /// </summary>
        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            this.device.SearchBus();
        }

        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 0 to 4 and bit 15 have check boxes. The other entries of the 16-element
            // array stay false.
            bool[] bSettings = new bool[16];

            bSettings[0] = this.cbTabUploadControlWord0.IsChecked.Value;
            bSettings[1] = this.cbTabUploadControlWord1.IsChecked.Value;
            bSettings[2] = this.cbTabUploadControlWord2.IsChecked.Value;
            bSettings[3] = this.cbTabUploadControlWord3.IsChecked.Value;
            bSettings[4] = this.cbTabUploadControlWord4.IsChecked.Value;
            bSettings[15] = this.cbTabUploadControlWord15.IsChecked.Value;

            // With the to-all box checked, a confirmation is asked and true is passed. If the user
            // answers no, nothing is sent.
            if (this.cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.device.CreateControlWordForAllDevices(bSettings, true);                    
                }
            }
            else
            {
                // Without the to-all box, the notice is shown first and the call still runs, with
                // false as the second argument.
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                this.device.CreateControlWordForAllDevices(bSettings, false);
            }
        }

        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The voltage is applied to all devices. The Debug and Monitor boxes are updated
                // only if the call does not throw.
                this.device.SetOutputVoltageGlobal(Convert.ToUInt16(this.tbTabUploadSetVoutVoltage.Text),this.cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                this.tbTabDebugSetVoltage.Text = this.tbTabUploadSetVoutVoltage.Text;
                this.tbTabMonitorSetVoltage.Text = this.tbTabUploadSetVoutVoltage.Text;
                // The status line goes to the Upload tab log with a line break. UpdateStatusLog
                // adds a break only for a new_line value of 1.
                this.UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before the call and reset after it, so it covers the time
            // ReadEeprom takes to return.
            Mouse.OverrideCursor = Cursors.Wait;
            this.device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            
            // The customer-only radio button chooses the write target. When it is unchecked, false
            // is passed, which is also what happens if neither radio button is checked. Below
            // license level 9 this button and both radio buttons are hidden.
            if (this.device.WriteEeprom(this.rbTabEepromWriteToCustomerOnly.IsChecked.Value))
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
            short sSelected;
            ItemsControl control = sender as ItemsControl;
            DependencyObject visualElement = e.OriginalSource as DependencyObject;

            // Only a double-click that comes from inside the list is handled. If the sender is not
            // an ItemsControl, or the source is not a DependencyObject, the handler ends at once.
            if (control == null || visualElement == null) return;

            // ContainerFromElement walks up from the clicked element to the row container. A
            // double-click on the header or on the empty area below the rows finds no container
            // and does nothing.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

            if (container == null || container == DependencyProperty.UnsetValue) return;
            
            object item = control.ItemContainerGenerator.ItemFromContainer(container);

            if (item != null)
            {
                // The selected index is read, and then the selection is cleared, so that
                // double-clicking the same row again raises a fresh selection. sSelected is the
                // row position in EepromContent and is passed as the byte address to
                // UpdateEepromData.
                if ((short)this.lvTabEepromEepromData.SelectedIndex > -1)
                {
                    sSelected = (short)this.lvTabEepromEepromData.SelectedIndex;                    
                    this.lvTabEepromEepromData.SelectedIndex = -1;

                    // The dialog is filled with the row's address and its decimal, hex and ASCII
                    // texts. After OK, only its decimal box is read back.
                    winEepromDataChange winEepromChange = new winEepromDataChange(this.device.EepromData.EepromContent[sSelected].sAddress, this.device.EepromData.EepromContent[sSelected].sValDec, this.device.EepromData.EepromContent[sSelected].sValHex, this.device.EepromData.EepromContent[sSelected].sValAscii);

                    // The dialog is placed at the pointer position, measured relative to the main
                    // window.
                    winEepromChange.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    winEepromChange.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    if (winEepromChange.ShowDialog() == true)
                    {
                        // Convert.ToByte throws on text outside 0 to 255, and the catch shows a
                        // warning.
                        try
                        {
                            this.device.UpdateEepromData(Convert.ToByte(winEepromChange.tbDec.Text), (byte)(sSelected));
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
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            
            sfd.Title = "Save file";
            // Only CSV is offered, the same filter Import uses, so an exported table can be chosen
            // again by Import.
            sfd.Filter = "CSV files (*.csv)|*.csv";

            bool? userClickedOK = sfd.ShowDialog();

            if (userClickedOK == true)
            {
                // The target file is created empty first. ExportEepromTable then fills it, and a
                // failure leaves an empty file behind.
                try
                {
                    File.Create(sfd.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // As with the log file, the path is checked with File.Exists before the device
                // writes to it.
                if (!File.Exists(sfd.FileName))
                {
                    System.Windows.MessageBox.Show("Cannot create eeprom file !", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    // A false return shows the same checklist message that Import shows.
                    if (this.device.ExportEepromTable(sfd.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                        " - Check if file is not used by another process" + Environment.NewLine +
                                        " - Check CSV file format " + Environment.NewLine +
                                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                        " - Check data in file"
                                        , "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Import asks twice: first the file dialog, then a yes-or-no question before the table is
        /// reloaded from the file.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            
            ofd.Title = "Open file";
            ofd.Filter = "CSV files (*.csv)|*.csv";

            bool? userClickedOK = ofd.ShowDialog();            
            
            if (userClickedOK == true)
            {
                // Microsoft.Win32.OpenFileDialog checks that the file exists by default. This test
                // therefore only catches a file removed between the dialog and this line.
                if (!File.Exists(ofd.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (this.device.ImportEepromTable(ofd.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                        " - Check if file is not used by another process" + Environment.NewLine +
                                        " - Check CSV file format " + Environment.NewLine +
                                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                        " - Check data in file"
                                        , "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads all constants through the device. This handler itself copies nothing into the
        /// value boxes.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            this.device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] uiaVals = new ushort[this.saCalibrationVals.Length];
            try
            {
                // All sixteen boxes must parse as unsigned 16-bit numbers. "70000", "-1" or an
                // empty box throws, the message is shown, and nothing is written.
                for (int i = 0; i < this.saCalibrationVals.Length; i++)
                    uiaVals[i] = Convert.ToUInt16(this.saCalibrationVals[i].tbValue.Text);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < this.saCalibrationVals.Length; i++)
            {
                // Each write uses the position in saCalibrationVals as the constant index, so the
                // array order must match the device's constant numbering. All fields are parsed
                // before any constant is written.
                this.device.WriteCalibrationConst((ushort)i, uiaVals[i]);              
            }
        }

        /// <summary>
        /// Writes the constants to EEPROM with one device call. There is no prompt, and no values
        /// are taken from the boxes.
        /// </summary>
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            this.device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends all defaults without a prompt and without changing the value boxes. For example,
        /// constant 0, Vin L12 Gain, gets 32768, and constant 3, Pwm Iprim, gets 600.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < this.saCalibrationVals.Length; i++)
            {
                // The defaults written here come from the table in the Loaded handler, not from
                // the Default text boxes.
                this.device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(this.saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The returned flag sets the caption: true shows Disable and false shows Enable. The
        /// caption therefore reflects the device call's result rather than flipping on each click.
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
        
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each of the sixteen Write buttons sends one value box to a fixed constant index. That
        /// index must equal the box's position in saCalibrationVals, so single writes and Write All
        /// address the same constant. A value that does not fit an unsigned 16-bit number shows the
        /// warning and writes nothing.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.device.WriteCalibrationConst(0, Convert.ToUInt16(this.tbTabCalibrationCalibVal0.Text));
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
                this.device.WriteCalibrationConst(1, Convert.ToUInt16(this.tbTabCalibrationCalibVal1.Text));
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
                this.device.WriteCalibrationConst(2, Convert.ToUInt16(this.tbTabCalibrationCalibVal2.Text));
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
                this.device.WriteCalibrationConst(3, Convert.ToUInt16(this.tbTabCalibrationCalibVal3.Text));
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
                this.device.WriteCalibrationConst(4, Convert.ToUInt16(this.tbTabCalibrationCalibVal4.Text));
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
                this.device.WriteCalibrationConst(5, Convert.ToUInt16(this.tbTabCalibrationCalibVal5.Text));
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
                this.device.WriteCalibrationConst(6, Convert.ToUInt16(this.tbTabCalibrationCalibVal6.Text));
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
                this.device.WriteCalibrationConst(7, Convert.ToUInt16(this.tbTabCalibrationCalibVal7.Text));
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
                this.device.WriteCalibrationConst(8, Convert.ToUInt16(this.tbTabCalibrationCalibVal8.Text));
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
                this.device.WriteCalibrationConst(9, Convert.ToUInt16(this.tbTabCalibrationCalibVal9.Text));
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
                this.device.WriteCalibrationConst(10, Convert.ToUInt16(this.tbTabCalibrationCalibVal10.Text));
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
                this.device.WriteCalibrationConst(11, Convert.ToUInt16(this.tbTabCalibrationCalibVal11.Text));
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
                this.device.WriteCalibrationConst(12, Convert.ToUInt16(this.tbTabCalibrationCalibVal12.Text));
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
                this.device.WriteCalibrationConst(13, Convert.ToUInt16(this.tbTabCalibrationCalibVal13.Text));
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
                this.device.WriteCalibrationConst(14, Convert.ToUInt16(this.tbTabCalibrationCalibVal14.Text));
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
                this.device.WriteCalibrationConst(15, Convert.ToUInt16(this.tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the EEPROM with no prompt. This button stays visible at every license level.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            this.device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false return means the device rejected the setpoint. In that case the other
                // tabs' Vout boxes are left unchanged.
                if (this.device.SetOutputVoltage(Convert.ToUInt16(this.tbTabMonitorSetVoltage.Text), this.cbTabMonitorSaveVoutToEeprom.IsChecked.Value))
                {
                    // Only an accepted setpoint is copied to the Upload and Debug boxes, so all
                    // three boxes show the last value the device took.
                    this.tbTabUploadSetVoutVoltage.Text = this.tbTabMonitorSetVoltage.Text;
                    this.tbTabDebugSetVoltage.Text = this.tbTabMonitorSetVoltage.Text;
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
        /// Unlike the Monitor handler, this one writes device.ulReadInterval directly instead of
        /// calling SetMonitorReadInterval. For text that does not parse, it also clears
        /// bReadEndless.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.device.ulReadInterval = Convert.ToUInt16(this.cbTabDebugReadInterval.SelectedItem);
                // Copying the item to the Monitor combo raises that combo's handler only when the
                // item differs. That handler then calls SetMonitorReadInterval and copies the item
                // back, which changes nothing the second time.
                this.cbTabMonitorReadInterval.SelectedItem = this.cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                this.device.ulReadInterval = 0;
                this.device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            this.Set2Phase();
        }

        /// <summary>
        /// This is the only standby command that targets every connected supply, and it exists only
        /// on the Debug tab.
        /// </summary>
        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            this.device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            this.Inhibit();
        }

        /// <summary>
        /// Unlike the Monitor tab's Read, this toggles reading without changing bBroadCastEnabled
        /// or calling EnableSerialCom.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            this.ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                this.device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            this.SetOVP();
        }

        /// <summary>
        /// The Debug LEDs for bits 32 to 47 can be clicked. Each handler passes its own bit number
        /// to ChangeStatusWordBit, and the handlers differ only in that number.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(40);
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.device.ChangeStatusWordBit(47);
        }

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This uses the Monitor tab's To Eeprom check box, since the Debug tab has none of
                // its own.
                this.device.SetOutputVoltage(Convert.ToUInt16(this.tbTabDebugSetVoltage.Text), this.cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
                // Unlike the Monitor handler, this one does not check the result of
                // SetOutputVoltage. The Upload and Monitor boxes take the new text whenever it
                // parses.
                this.tbTabUploadSetVoutVoltage.Text = this.tbTabDebugSetVoltage.Text;
                this.tbTabMonitorSetVoltage.Text = this.tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.",
                                   "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                this.device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            this.StandBy();
        }
        
        #endregion

        #region Enviroment
        public void ReadBackEnable()
        {
            bool bReadOk = false;

            // Both read buttons share the same state. Their text, "Read" or "Stop", is the only
            // record of whether endless reading is running, so any new caption must keep these
            // exact strings.
            if ((string)this.btnTabMonitorRead.Content == "Read" || (string)this.btnTabDebugRead.Content == "Read")
            {
                // The custom box is enabled only after the last interval entry is chosen. While
                // that entry is selected, its seconds are used instead of the combo.
                if (this.tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom interval is entered in seconds and multiplied by 1000, so 5
                        // becomes 5000. Convert.ToUInt32 rejects negative or non-numeric text, and
                        // that reaches the catch.
                        this.device.SetMonitorReadInterval(Convert.ToUInt32(this.tbTabMonitorCustomReadInterval.Text) * 1000);
                        bReadOk = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bReadOk = false;
                    }
                }
                else
                {
                    try
                    {
                        // Here the combo's displayed Text is parsed, not SelectedItem. Text that
                        // does not parse sets bReadOk to false without showing a message.
                        this.device.SetMonitorReadInterval(Convert.ToUInt16(this.cbTabMonitorReadInterval.Text));
                        bReadOk = true;
                    }
                    catch
                    {
                        bReadOk = false;
                    }
                }

                if (bReadOk)
                {
                    // The Debug combo is given the same display text, so both tabs show the
                    // interval in use.
                    this.cbTabDebugReadInterval.Text = this.cbTabMonitorReadInterval.Text;
                    this.device.bReadEndless = true;
                    this.btnTabMonitorRead.Content = "Stop";
                    this.btnTabDebugRead.Content = "Stop";
                                        
                    // The series are sized to the current ranges at each start, so their buffer
                    // lengths match the chart axes during reading.
                    this.device.SetSeriesLength(1, this.uiChart1AxisXRange);
                    this.device.SetSeriesLength(2, this.uiChart2AxisXRange);
                    this.device.SetSeriesLength(3, this.uiChart3AxisXRange);

                    // The log file cannot be switched while reading runs. It is enabled again on
                    // Stop or when the read fails.
                    this.btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // On a bad interval, the device is set back to interval 0 with endless reading
                    // off, and ClearBindingData is called on the read-back data the tabs bind to.
                    this.device.SetMonitorReadInterval(0);
                    this.device.bReadEndless = false;
                    this.btnTabMonitorRead.Content = "Read";
                    this.btnTabDebugRead.Content = "Read";

                    this.device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs even when the interval could not be parsed, which gives a
                // single read in that case. When it returns false, the buttons and logging go back
                // to the idle state.
                if(!this.device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    this.btnTabMonitorRead.Content = "Read";
                    this.btnTabDebugRead.Content = "Read";
                    this.btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((string)this.btnTabMonitorRead.Content == "Stop" || (string)this.btnTabDebugRead.Content == "Stop")
            {
                    // Stop ends reading through ReadDeviceDataStop and enables the log button
                    // again. The interval and series lengths stay as they were.
                    this.device.ReadDeviceDataStop();
                    this.btnTabMonitorRead.Content = "Read";
                    this.btnTabDebugRead.Content = "Read";
                    this.btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            if (this.device.SetStandBy())
            {
            }
            else
            {
            }
        }
        private void Inhibit()
        {
            if (this.device.SetInhibit())
            {

            }
            else
            {
                
            }
        }
        private void Set2Phase()
        {
            // This only sends the mode change. The new mode applies after Save Config and a
            // restart of the power supply.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (this.device.Set2Phase())
                {

                }
                else
                {

                }
            }
        }
        private void SetOVP()
        {
            if (this.device.SetOVP())
            {

            }
            else
            {

            }
        }
        #endregion

        #region Other

        public void SelectTab(byte bIdx)
        {
            this.tcDeviceControlTabs.SelectedIndex = (int)bIdx;
            // The selection is set once now and again at Render priority, because a change made
            // while the tab control is still laying out can be overridden. The deferred call
            // repeats the same index after layout has run.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.tcDeviceControlTabs.SelectedIndex = (int)bIdx;
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// The index is cast to byte, so a tab control with no selection, index -1, reports 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)this.tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
         // Runs an empty delegate at Background priority, so pending input and render work is
         // processed before this call returns.
         Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
        }

        public void UpdateChart1Axis(ushort uiCount,ushort uiMaxVal)
        {
            // uiCount is compared with the current right edge, so the window only moves forward;
            // counts at or below that edge change nothing. The width is read from the range combo
            // again rather than from uiChart1AxisXRange, and both hold the same value.
            if (uiCount > this.axisTabMonitorChart1AxisX.Maximum)
            {
                this.axisTabMonitorChart1AxisX.Maximum = uiCount;
                // When a new sample index passes the right edge, the axis slides so it always
                // shows one range width of samples. For example, with a 600-sample range and
                // uiCount 700, the axis shows 100 to 700.
                this.axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > this.axisTabMonitorChart1AxisY.Maximum)
            {
                // The Y axis only grows, with 20 % headroom: a peak of 50 sets the maximum to 60.
                // It never shrinks back until a Chart*Init call or a new selection resets it.
                this.axisTabMonitorChart1AxisY.Maximum = uiMaxVal*1.2;
            }
        }

        /// <summary>
        /// Sliding and growth follow the same rules as chart 1. With a 30-minute range of 1800
        /// samples, a count of 2000 moves the window to 200 to 2000, and a peak of 250 raises the Y
        /// maximum to 300.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart2AxisX.Maximum)
            {
                this.axisTabMonitorChart2AxisX.Maximum = uiCount;
                this.axisTabMonitorChart2AxisX.Minimum = this.axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > this.axisTabMonitorChart2AxisY.Maximum)
            {
                this.axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Chart 3 follows the same rules, using its own range combo and axes.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > this.axisTabMonitorChart3AxisX.Maximum)
            {
                this.axisTabMonitorChart3AxisX.Maximum = uiCount;
                this.axisTabMonitorChart3AxisX.Minimum = this.axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > this.axisTabMonitorChart3AxisY.Maximum)
            {
                this.axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting the Maximum of the series' dependent axis to null lets that axis choose its
        /// maximum automatically again. This lasts until UpdateChart1Axis or a new selection
        /// assigns a number.
        /// </summary>
        public void Chart1Init()
        {            
          ((LinearAxis)((LineSeries)this.chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

         /// <summary>
         /// The same reset applies to chart 2, and Chart3Init below does it for chart 3.
         /// </summary>
         public void Chart2Init()
        {            
          ((LinearAxis)((LineSeries)this.chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

         public void Chart3Init()
         {            
          ((LinearAxis)((LineSeries)this.chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Appends text to the Upload tab log and scrolls so the newest line is in view. A new_line
        /// of 1 adds a line break, and any other value leaves the text unchanged.
        /// </summary>
        public void UpdateStatusLog(string text,byte new_line)
        {
            if(new_line==1)
                text+=Environment.NewLine;
            
            this.tbTabUploadStatusLog.AppendText(text);
            this.tbTabUploadStatusLog.ScrollToEnd();
        }

        public void UpdateProgressBar(ushort uiVal)
        {
            // The value is assigned as given, with no scaling or range check in this method.
            this.pbarTabUploadProgress.Value = uiVal;
        }

        #endregion

        #region Class StatusBit

        /// <summary>
        /// Ties one LED rectangle and its caption to a single bit of a bound status word. The
        /// converter turns that bit into a fill colour, and the inverted converter is used when
        /// _bLogicInverted is true.
        /// </summary>
        struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;

            public Binding bind;

            public StatusBit(Rectangle   _recBit,
                            Label   _lBit,
                            string  _sLabel,
                            bool    _bLogicInverted,
                            string  _sBindingSource, 
                            byte    _bBitIdx)
            {
                this.recBit = _recBit;
                this.lBit = _lBit;
                // The caption is written at construction and overrides any label text set in the
                // XAML.
                this.lBit.Content = _sLabel;

                this.bind = new Binding();

                if(!_bLogicInverted)
                    this.bind.Converter = new StatusToColor();
                else
                    this.bind.Converter = new StatusToColorInverted();

                // The path names a property on the inherited DataContext. With no source named
                // here, the rectangle binds to the read-back data set on the tab control in
                // Initialize.
                this.bind.Path = new PropertyPath(_sBindingSource);
                // The bit index travels as a string converter parameter, so the converters receive
                // text such as "62".
                this.bind.ConverterParameter = _bBitIdx.ToString();
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // SetBinding replaces any earlier binding on Fill. Rebuilding the tables on a
                // later Loaded event therefore still leaves one binding per rectangle.
                this.recBit.SetBinding(Rectangle.FillProperty, this.bind);                
            }         
        }
        /// <summary>
        /// Binds a read-only text box to one read-back property. It also holds the axis title and
        /// the name used in the chart selection list.
        /// </summary>
        struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            /// <summary>
            /// _sLabel becomes both the label text and, through sLabel, the chart's Y title.
            /// _sValueName comes from the device's matching entry and is the text listed in the
            /// chart selection combos.
            /// </summary>
            public ReadBackValue(TextBox _tbVal,
                                 Label   _lVal,
                                 string  _sLabel,                                 
                                 string  _sBindingSource,
                                 string  _sValueName)
            {
                this.tbVal = _tbVal;
                this.lVal = _lVal;
                this.lVal.Content = _sLabel;
                this.sLabel = _sLabel;
                this.sValueName = _sValueName;
                
                this.bind = new Binding();                               
                this.bind.Path = new PropertyPath(_sBindingSource);
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // OneWay binding: the box shows values from the read-back data, and text typed
                // into it is never sent back.
                this.tbVal.SetBinding(TextBox.TextProperty, this.bind);                
            }
        }
       
        /// <summary>
        /// Pairs a calibration constant's default with its editable box. The default is shown as
        /// text when the value is constructed.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;            
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;

            /// <summary>
            /// The argument order is default box, default value, value box, label. Swapping the two
            /// boxes would make Write All read the default box.
            /// </summary>
            public CalibrationVal(TextBox _tbDefaultValue,UInt16 _uiDefaultValue,TextBox _tbValue,Label _lValue, string _sLabel)
            {
                this.tbValue = _tbValue;
                this.tbDefaultValue = _tbDefaultValue;
                this.lValue = _lValue;
                this.lValue.Content = _sLabel;
                this.uiDefaultValue = _uiDefaultValue;
                this.tbDefaultValue.Text = this.uiDefaultValue.ToString(); 
            }
        }
        #endregion
    } 
}
