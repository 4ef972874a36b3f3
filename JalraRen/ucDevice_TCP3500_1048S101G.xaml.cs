/*
 * Drives the WPF panel for one power-supply device object: XAML controls get their data through
 * bindings and direct collection links to the device, and the buttons, check boxes and combo boxes
 * forward to calls on that device. The device must be set before Loaded. The Loaded handler runs
 * Initialize, which makes DevReadBackData the tabs' DataContext, and then builds the status-lamp
 * and read-back structures whose bindings resolve against it. The Monitor and Debug tabs share one
 * read loop, one interval and one voltage setpoint, so their handlers copy values into each
 * other's controls. The public chart, log and progress methods let outside code move chart axes
 * and report upload progress, while upload runs through a bootloader object that Browse creates
 * and Upload starts.
 */
using System; using System.IO.Ports; using System.Timers; using System.IO; using System.Globalization; using System.Windows; using System.Windows.Controls; using System.Windows.Controls.DataVisualization.Charting; using System.Windows.Data; using Microsoft.Win32; using System.Windows.Media; using System.Windows.Input; using System.Windows.Shapes; using System.Windows.Threading; using System.Windows.Media.Imaging; namespace JalraRen.TCP3500_1048S101G { 
public partial class ucDevice_TCP3500_1048S101G : UserControl 
{ 
    /// <summary>
    /// The device object behind every binding and handler here. Only the four-argument constructor
    /// sets it, and Loaded reads it at once, so it has to be assigned before the control is loaded.
    /// </summary>
    public Device_TCP3500_1048S101G device;
    /// <summary>
    /// Calibration sub-control, created once in the Loaded handler with this control passed in;
    /// null until then.
    /// </summary>
    public ucCalibration_TCP3500_1048S101G calib;
    /// <summary>
    /// Visible X span of chart 1: the selected minutes times 60, so "10" gives 600. The range combo
    /// handler sets it, it is zero until a range is chosen, and the same number is sent to the
    /// device as series 1's length.
    /// </summary>
    public ushort uiChart1AxisXRange;
    /// <summary>
    /// Chart 2 counterpart of uiChart1AxisXRange.
    /// </summary>
    public ushort uiChart2AxisXRange;
    /// <summary>
    /// Chart 3 counterpart of uiChart1AxisXRange.
    /// </summary>
    public ushort uiChart3AxisXRange;
    /// <summary>
    /// Minute choices shared by the three X-range combo boxes. A combo's SelectedIndex indexes this
    /// array directly, so the combo items must stay in this order. The largest, 60, gives 3600,
    /// which fits in a ushort.
    /// </summary>
    public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" }; 
    /// <summary>
    /// Pairs a coloured rectangle and its label with one bit of a read-back value. The rectangle's
    /// Fill is bound through a converter, so the lamp follows the data with no further code in this
    /// control.
    /// </summary>
    private struct StatusBit 
    { 
    public Rectangle recBit; 
    public Label lBit; 
    public Binding bind; 
    /// <summary>
    /// _bBitIdx reaches the converter as its string parameter, e.g. 25 becomes "25", and
    /// _bLogicInverted chooses which of the two converters reads that bit.
    /// </summary>
    public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx) 
    { 
    recBit = _recBit; lBit = _lBit; lBit.Content = _sLabel;
    bind = new Binding(); if (!_bLogicInverted) { bind.Converter = new StatusToColor(); } else { bind.Converter = new StatusToColorInverted(); }
    // The path is resolved against the DataContext the rectangle inherits, which Initialize sets
    // on the tab control to DevReadBackData; the binding is one-way, so data only flows toward the
    // rectangle.
    bind.Path = new PropertyPath(_sBindingSource); bind.ConverterParameter = _bBitIdx.ToString(); bind.Mode = BindingMode.OneWay; bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    _recBit.SetBinding(Rectangle.FillProperty, bind); 
    }
    } 
    /// <summary>
    /// Pairs a read-back text box and label with a DevReadBackData property. sValueName is the
    /// device-side name that later fills the chart selection lists, and sLabel becomes a chart's
    /// Y-axis title.
    /// </summary>
    private struct ReadBackValue 
    { 
        public TextBox tbVal; 
        public Label lVal; 
        public string sValueName;
        public Binding bind;
        public string sLabel;
        /// <summary>
        /// sLabel is kept as well as shown on the label, so the chart handlers can reuse it without
        /// reading the Label control.
        /// </summary>
        public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName) 
        { 
        tbVal = _tbVal; lVal = _lVal;  lVal.Content = _sLabel; sLabel = _sLabel; sValueName = _sValueName;
        bind = new Binding();
        bind.Path = new PropertyPath(_sBindingSource);
        bind.Mode = BindingMode.OneWay;
        bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        _tbVal.SetBinding(TextBox.TextProperty, bind); 
        }
    } 
    /// <summary>
    /// Holds one calibration constant's edit box, the box that shows its default, and its label.
    /// Its position in saCalibrationVals is the constant index sent to the device, so reordering
    /// entries changes which constant each box writes.
    /// </summary>
    public struct CalibrationVal
    {
        public TextBox tbValue;
        public TextBox tbDefaultValue;
        public Label lValue;
        public ushort uiDefaultValue;
        public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue ,TextBox _tbValue, Label _lValue, string _sLabel)
        {
            tbValue = _tbValue;  tbDefaultValue = _tbDefaultValue; lValue = _lValue; lValue.Content = _sLabel; 
            // The default text is filled in at construction, while tbValue is left untouched and
            // keeps whatever it held.
            uiDefaultValue = _uiDefaultValue; tbDefaultValue.Text = uiDefaultValue.ToString();
        }
    }
    /// <summary>
    /// Rebuilt on every Loaded event. The bindings themselves live on the rectangles and text
    /// boxes; saReadBackValues is read again by the chart selection handlers for titles.
    /// </summary>
    StatusBit[] saDebugStatusBits; StatusBit[] saStatusBits; StatusBit[] saErrorBits; StatusBit[] saWarningBits; ReadBackValue[] saReadBackValues;
    /// <summary>
    /// Index i is the constant index used by WriteCalibrationConst and
    /// WriteCalibrationConstDefault, and the Write All and Write Default handlers walk it from 0
    /// upward.
    /// </summary>
    public CalibrationVal[] saCalibrationVals; 

    /// <summary>
    /// Builds the XAML only. device stays null, so a control made this way needs device assigned
    /// before it is loaded.
    /// </summary>
    public ucDevice_TCP3500_1048S101G() { InitializeComponent(); } 

    //Additional constructor from main form to copy later properties from the form.
    public ucDevice_TCP3500_1048S101G(Device_TCP3500_1048S101G devTCP, string sDevName, byte bDevId, byte bDevAddress)
    {
        InitializeComponent(); //No control crreation here - will be crwated one UC is loaded.
        // Stored before anything else runs, because the address box below and Initialize both read
        // it.
        device = devTCP;
        // Shows the device's current address as the starting value of the address box.
        tbtabInfoAddr.Text = device.bDevAddr.ToString();
        tcDeviceControlTabs.SelectedIndex = 0;
        // Without the master license, the EEPROM write, import and export buttons and both
        // write-target radio buttons are hidden. Hidden still reserves their layout space, so the
        // tab keeps its shape.
        if (!License.isMasterLicense) //If not portable license then these functions note visible.
        {
            //Visibility
            btnTabEepromWrite.Visibility = Visibility.Hidden;
            btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
            btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
            rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
            rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Wires data sources onto XAML elements. Loaded calls it before any lamp or read-back
    /// structure is built, so the DataContext those bindings resolve against already exists when
    /// they are created.
    /// </summary>
    public void Initialize() 
    { 
        //Setting binding properties
        tcDeviceControlTabs.DataContext = device.DevReadBackData; //Tabs contains parameter and needds bining for all rall values;
        //Disabling unessesarry tabs...
        tabiInfo.Visibility = Visibility.Collapsed;  // Hide Info tab
        // Collapsing the tab items hides their headers only. The pages are still switched by index
        // through SelectTab, so the hosting code chooses which page is shown.
        tabiMonitor.Visibility = Visibility.Collapsed; //Hide Monitor tab
        tabiDebug.Visibility = Visibility.Collapsed; //Hide Debug tab
        tabiEEPROM.Visibility = Visibility.Collapsed; //Hide EEPROM tab
        tabiCalibration.Visibility = Visibility.Collapsed; //Hide Calibration tab
        tabiUpload.Visibility = Visibility.Collapsed; //Hide Upload tab
        // With a null background the tab control paints nothing behind its pages.
        tcDeviceControlTabs.Background = null;  //Make background transparent;

        //Add other bindings... 
        lvTabEepromEepromData.DataContext = device.EepromData;
        // The upload address list and the three chart series read collections the device owns, so
        // changes the device makes to those collections appear here without further code.
        lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;
        //Adding chart series binding to be able to use ItemSource property...
        ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
        ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
        ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

        //Switching tabs to initialize all GUI parts...
        tcDeviceControlTabs.SelectedIndex = 0;
        // Together with the next line this visits indices 1 to 5 in turn and ends on 0, leaving
        // the first page shown.
        tcDeviceControlTabs.SelectedIndex = 1; tcDeviceControlTabs.SelectedIndex = 2; tcDeviceControlTabs.SelectedIndex = 3; tcDeviceControlTabs.SelectedIndex = 4; tcDeviceControlTabs.SelectedIndex = 5;
        tcDeviceControlTabs.SelectedIndex = 0;
    } 
    
    /// <summary>
    /// WPF can raise Loaded more than once, for example when the control is removed and added
    /// again. The Items.Count and calib null checks below keep a repeat from adding duplicate
    /// entries, while the lamp and read-back arrays are rebuilt.
    /// </summary>
    private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
    {
        Initialize(); //Application specific initialization of comboboxes and sc GUI elements.
        //set device icon...
        BitmapImage bitimgDevIcon = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048s101g);
        imgTabInfoDeviceImage.Source = bitimgDevIcon;

        //Settin combobox list for monitor read interval.
        cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals; cbTabMonitorReadInterval.SelectedIndex = 0; //SelectedIndex_changed event crreated event for recording read interval - preset value causes event.
        //Call copy function for readinginterval from monitor to debug tab...
        cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals; cbTabDebugReadInterval.SelectedIndex = 0; //SelectedIndex_changed event crreated event for recording read interval - preset value causes event.

//enumerating statusword bits - creating StatusBit structures...

            saDebugStatusBits = new StatusBit[] {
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
            };


        //Status bits for monitor tab
        //These two tabs needs customising since, there will be no need to monitor all statuswords for some devices.
        saStatusBits = new StatusBit[]{
            new StatusBit(recTabMonitorStatusBit0,lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
            new StatusBit(recTabMonitorStatusBit1,lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
            new StatusBit(recTabMonitorStatusBit2,lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
            new StatusBit(recTabMonitorStatusBit3,lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
            new StatusBit(recTabMonitorStatusBit4,lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
            new StatusBit(recTabMonitorStatusBit5,lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
            new StatusBit(recTabMonitorStatusBit6,lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
            new StatusBit(recTabMonitorStatusBit7,lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7)
        };

        // Each array here, like the debug and monitor arrays above, binds one lamp per entry: the
        // string names the DevReadBackData property and the byte is the bit within it. Debug
        // entries cover bits 0 to 47 plus 59 and 60 of uiaDebugStatusWords, using the inverted
        // converter for bits 0 to 24, 59 and 60. The error lamps read bits 2 to 10 of
        // uiErrorIndicator1 and bits 0 to 2 of uiErrorIndicator2, so two words feed one group of
        // lamps.
        saErrorBits = new StatusBit[]{
            new StatusBit(recTabMonitorErrorBit2,lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
            new StatusBit(recTabMonitorErrorBit3,lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
            new StatusBit(recTabMonitorErrorBit4,lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
            new StatusBit(recTabMonitorErrorBit5,lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
            new StatusBit(recTabMonitorErrorBit6,lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
            new StatusBit(recTabMonitorErrorBit7,lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
            new StatusBit(recTabMonitorErrorBit8,lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
            new StatusBit(recTabMonitorErrorBit9,lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
            new StatusBit(recTabMonitorErrorBit10,lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),

            new StatusBit(recTabMonitorError2Bit0,lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
            new StatusBit(recTabMonitorError2Bit1,lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
            new StatusBit(recTabMonitorError2Bit2,lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)

        }; 
        // Warnings use only bits 7, 8 and 11 of uiWarningIndicator, and no other bit of that word
        // has a lamp here.
        saWarningBits = new StatusBit[]{
            new StatusBit(recTabMonitorWarningBit7,lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
            new StatusBit(recTabMonitorWarningBit8,lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
            new StatusBit(recTabMonitorWarningBit11,lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
        };

        //Make structure with calibration parameters...
        saCalibrationVals = new CalibrationVal[] {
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


        // Entry order must match device.saMonitorReadBackValues, because entry i takes its name
        // from element i there, and the chart selection lists built from these names hand index i
        // back to the device. For example, "Vout [V]" is entry 7 and is listed eighth after "Off",
        // so choosing it gives SelectedIndex 8 and series source 7. The calibration array above
        // follows the same rule: entry i is constant i.
        saReadBackValues = new ReadBackValue[]{
            new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
            new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
            new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
            new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName),
            new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
            new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
            new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
            new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
            new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout", device.saMonitorReadBackValues[8].sValName),
            new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[9].sValName),
            new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint", device.saMonitorReadBackValues[10].sValName),
            new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref", device.saMonitorReadBackValues[11].sValName),
            new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName)
        };

        //Chart axis X range...
        if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
        {
            // The list is filled only while empty, so a repeated Loaded adds nothing. Each item is
            // the minute string plus " min", e.g. "30 min".
            for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
            {
                cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
            }

            // Selecting index 1 ("10 min") raises the range handler, which sets uiChart1AxisXRange
            // to 600 before any chart is switched on.
            cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
        }

        // Same fill and default as chart 1's range combo.
        if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
        {
            for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
            {
                cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
            }
            cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
        }

        // Same fill and default as chart 1's range combo.
        if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
        {
            for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
            {
                cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
            }
            cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
        }

        //Chart series selection
        if (cbTabMonitorChart1Selection.Items.Count == 0)
        {
            // Item 0 is "Off", so each later item sits one above its saReadBackValues index, and
            // the selection handlers subtract 1 to get the source index.
            cbTabMonitorChart1Selection.Items.Add("Off");
            for (byte i = 0; i < saReadBackValues.Length; i++)
            {
                cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
            }
            // Starting on "Off" raises the selection handler with index 0, which passes the off
            // flag to the device for this chart.
            cbTabMonitorChart1Selection.SelectedIndex = 0;
        }

        if (cbTabMonitorChart2Selection.Items.Count == 0)
        {
            cbTabMonitorChart2Selection.Items.Add("Off");
            for (byte i = 0; i < saReadBackValues.Length; i++)
            {
                cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
            }
            cbTabMonitorChart2Selection.SelectedIndex = 0;
        }

        if (cbTabMonitorChart3Selection.Items.Count == 0)
        {
            cbTabMonitorChart3Selection.Items.Add("Off");
            for (byte i = 0; i < saReadBackValues.Length; i++)
            {
                cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
            }
            cbTabMonitorChart3Selection.SelectedIndex = 0;
        }

        //Device info...
        tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

        // Created once and kept, so a repeated Loaded reuses the same sub-control instead of
        // adding a second copy to the grid.
        if (calib == null)
        {
            calib = new ucCalibration_TCP3500_1048S101G(this); //Creating calibration control
            // Placed in row 1, column 1 of the calibration tab's grid.
            Grid.SetColumn(calib, 1); Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
        }

    }
    public void UpdateDebugStatusWords(byte[] baStatus)
    {
    }
    private void TimerTick(object sender, ElapsedEventArgs e)
    {
        recTabDebugStatusBit0.Fill = Brushes.Red;
    }
    #region Info
    private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e) //Reset address button - changes address to broadcast address 0.
    {
        if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            device.ResetAddress();
        }
    }
    /// <summary>
    /// Conversion accepts 0 to 65535. Empty or non-numeric text, and any exception from SetAddress
    /// or the list update that follows, all land in the catch with the same prompt.
    /// </summary>
    private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e) 
    {
        try
        {
            device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
            // The shown address and the upload list change only after SetAddress returned without
            // an exception.
            tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
            lbTabUploadAddresses.Items.Clear(); lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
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
    /// Keeps the device's GUI-side address in step with the box. Text that is empty, non-numeric or
    /// above 255 fails Convert.ToByte and is ignored, so SetAddressForGUI is not called and the
    /// device keeps the last accepted value.
    /// </summary>
    private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e) 
    {
        try { device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text)); }
        catch {}
    }
    /// <summary>
    /// Picks a log path and makes sure a file exists there before the path is shown, since Enable
    /// Log refuses a path whose file is missing.
    /// </summary>
    private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e) 
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Title = "Open file";
        saveFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

        bool? result = saveFileDialog.ShowDialog();
        // This line is written to the upload status log whether or not the dialog was confirmed.
        tbTabUploadStatusLog.AppendText("Opening file...");
        if (result == true)
        {
            try
            {
                // File.Create makes an empty file, overwriting any file that exists, and Close
                // releases its handle at once, leaving the file free for later opens.
                File.Create(saveFileDialog.FileName).Close();
            }
            catch
            {
                MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Existence is checked again after the create. Either failure returns early and leaves
            // tbTabInfoLogFile unchanged.
            if (File.Exists(saveFileDialog.FileName) == false)
            {
                MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            tbTabInfoLogFile.Text = saveFileDialog.FileName;
        }

    }

    /// <summary>
    /// Toggles logging by the button's own caption, so the caption is the state: "Enable Log" means
    /// logging is off. While logging is on, the path box and Browse are disabled, so the path shown
    /// stays the one passed to EnableLog.
    /// </summary>
    private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
    {
        if ((string)btnTabInfoEnableLog.Content == "Enable Log")
        {
            if (File.Exists(tbTabInfoLogFile.Text) == true)
            {
                // The path is passed with the format tag "CSV", whatever extension was picked in
                // Browse.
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
            // Disabling passes the same path and format, and only the flag differs.
            device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
            btnTabInfoEnableLog.Content = "Enable Log";
            tbTabInfoLogFile.IsEnabled = true;
            btnTabInfoEnableLog.ToolTip = "Enable Log To File";
            lTabInfoLogEnabled.Content = "Logging disabled...";
            btnTabInfoLogFileBrowse.IsEnabled = true;
        }

    }
    #endregion

    #region Monitor
    private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e) //Save Config button for Monitoring tab.
    {
        if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            device.SaveControlConfiguration();
        }
    }
    private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
    {
        device.bBroadCastEnabled = false; SerialCom_TCP3500_1048S101G.EnableSerialCom(true); ReadBackEnable(); //Additional functionality for enabling serial communications since terminal is not accessable to disable main thread - deadlock situation.
    }
    /// <summary>
    /// Item text that converts to a number sets the read interval directly, mirrors the choice to
    /// the debug combo, resends the three series lengths and locks the custom box. Text that does
    /// not convert falls to the catch. There, the first sReadIntervals entry sets interval 0 with
    /// the custom box off, and the last sets 0 with the custom box on, so ReadBackEnable later
    /// takes the custom value instead. Any other non-numeric entry changes nothing, and a null
    /// selection converts to 0 without an exception.
    /// </summary>
    private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
            // Mirroring raises the debug handler, which sets this combo back to the same item. WPF
            // raises no SelectionChanged for an unchanged selection, so the pair does not loop.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem; //Update also debug tab... 
            // The three series lengths are sent again with the current ranges after each interval
            // change.
            device.SetSeriesLength(1, uiChart1AxisXRange); device.SetSeriesLength(2, uiChart2AxisXRange); device.SetSeriesLength(3, uiChart3AxisXRange);
            tbTabMonitorCustomReadInterval.IsEnabled = false;
        }
        catch //If item read from drop down list does not have convertable number then it is custom string value...
        {
            //Check if it is custom string...
            if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
            {
                device.SetMonitorReadInterval(0);
                tbTabMonitorCustomReadInterval.IsEnabled = false; //Disable custom textbox input...
            }
            else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
            {
                device.SetMonitorReadInterval(0);
                tbTabMonitorCustomReadInterval.IsEnabled = true;
            }
        }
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
        if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            device.ClearErrors();
        }
    }
    /// <summary>
    /// Fills the second-port combo from COMport.GetPortNames and preselects the first entry when
    /// there is one. With no ports the combo stays empty, and its Text, which Connect later uses as
    /// the port name, is empty.
    /// </summary>
    private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
    {
        if (cbTabMonitorEnable2ndCOMport.IsChecked == true)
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

            // The device flag and the Connect button are enabled even when no port is listed.
            device.bEnable2ndCOM = true;
            btnTabMonitoConnect2ndCOM.IsEnabled = true;
        }
    }
    /// <summary>
    /// Turning the option off also closes the second port if it is open, so unchecking never leaves
    /// it connected behind a disabled button.
    /// </summary>
    private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
    {
        if (cbTabMonitorEnable2ndCOMport.IsChecked == false)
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
    /// The second port takes its name from the combo text and its baud rate from the primary
    /// COMport, so both ports run at the same speed. The caption changes to Disconnect only when
    /// connect returns true, and a failed connect leaves it on Connect.
    /// </summary>
    private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
    {
        if (COMport2.Connected == false)
        {
            COMport2.PortName = cbTabMonitor2ndCOM.Text;
            COMport2.BaudRate = COMport.BaudRate;
            if (COMport2.connect()) { btnTabMonitoConnect2ndCOM.Content = "Disconnect"; }
        }
        else
        {
            btnTabMonitoConnect2ndCOM.Content = "Connect"; COMport2.disconnect();
        }
    }
    /// <summary>
    /// A positive index turns the series on with source SelectedIndex - 1. It then resets X to
    /// start at 0 over the chosen range, titles Y from the matching read-back label and starts Y at
    /// 10, which UpdateChart1Axis later raises. Index 0 ("Off") passes -1 with the off flag and
    /// clears the title. A cleared selection (-1) also takes the off path, passing -2.
    /// </summary>
    private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbTabMonitorChart1Selection.SelectedIndex > 0)
        {
            device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
            // Example: with "10 min" chosen, X runs from 0 to 600.
            axisTabMonitorChart1AxisX.Minimum = 0; axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
            axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
            axisTabMonitorChart1AxisY.Maximum = 10;
            device.SetSeriesLength(1, uiChart1AxisXRange); //Update axis X length...
        }
        else
        {
            device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
            axisTabMonitorChart1AxisY.Title = "";
        }
        GC.Collect();  //Garbage collectot to release memory from removed series..
    }
    /// <summary>
    /// Same steps as chart 1, applied to chart 2's axes and series 2.
    /// </summary>
    private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbTabMonitorChart2Selection.SelectedIndex > 0)
        {
            device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
            axisTabMonitorChart2AxisX.Minimum = 0; axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
            axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
            axisTabMonitorChart2AxisY.Maximum = 10;
            device.SetSeriesLength(2, uiChart2AxisXRange); //Update axis X length...
        }
        else
        {
            device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
            axisTabMonitorChart2AxisY.Title = "";
        }
        GC.Collect();
    }
    /// <summary>
    /// Same steps as chart 1, applied to chart 3's axes and series 3.
    /// </summary>
    private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbTabMonitorChart3Selection.SelectedIndex > 0)
        {
            device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
            axisTabMonitorChart3AxisX.Minimum = 0; axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
            axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
            axisTabMonitorChart3AxisY.Maximum = 10;
            device.SetSeriesLength(3, uiChart3AxisXRange); //Update axis X length...
        }
        else
        {
            device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);

            axisTabMonitorChart3AxisY.Title = "";
        }
        GC.Collect();
    }
    /// <summary>
    /// Converts the chosen minutes to the stored range and keeps the current left edge, so Maximum
    /// becomes Minimum plus range: Minimum 1200 with "30 min" gives 1200 to 3000. The new range is
    /// then sent as series 1's length. Index -1, a cleared selection, is skipped.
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
    /// Chart 2 counterpart of the chart 1 range handler.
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
    /// Chart 3 counterpart of the chart 1 range handler.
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
	
    #region Upload
    /// <summary>
    /// Loads a hex file into a new bootloader object held by the device. The Upload and Break
    /// handlers use that object afterwards, so Browse has to run before either of them.
    /// </summary>
    private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
    {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Title = "Open file";
        // Only one file can be picked, and the dialog itself rejects paths that do not exist.
        dlg.Multiselect = false; dlg.CheckFileExists = true;
        dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

        bool? result = dlg.ShowDialog();
        // Appended before the result is checked, so it also appears when the dialog is cancelled.
        tbTabUploadStatusLog.AppendText("Opening file...");


        // Broadcast is switched on before the check below, so the file is opened in the broadcast
        // bootloader, the object the Upload and Break handlers later use.
        device.bBroadCastEnabled = true;
        if (result == true)
        {
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader = new Bootloader_TCP3500_1048S101G();

                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                tbTabUploadStatusLog.AppendText(Environment.NewLine);
                tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                if (device.Bootloader.OpenHexFile(dlg.FileName, out string sLogString) == true)
                {
                    tbTabUploadBrowse.Text = dlg.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(sLogString);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                    MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            else
            {
                // A new broadcast bootloader is created on every confirmed Browse, replacing any
                // file loaded before.
                device.BootloaderBroadcast = new Bootloader_TCP3500_1048S101G_Broadcast();

                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                tbTabUploadStatusLog.AppendText(Environment.NewLine);
                tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                // OpenHexFile returns its parse report through sLogString, which is appended only
                // on success. On failure the path box keeps its old text and a stop message is
                // shown.
                if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out string sLogString) == true)
                {
                    tbTabUploadBrowse.Text = dlg.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(sLogString);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                    MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }

        }
    }
    /// <summary>
    /// Needs at least one address in the device's upload list. After confirmation, every device in
    /// DeviceManager.DevList is told to stop communicating and the serial transmit buffer is reset.
    /// The UI thread then sleeps 100 ms before the bootloader is given its log box, progress bar
    /// and break button and the upload starts.
    /// </summary>
    private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
    {
        if (device.GetDeviceToUploadListCount() > 0)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    // The transmit buffer is reset once for each listed device, inside the loop.
                    SerialCom_TCP3500_1048S101G.ResetTxBuffer();
                }

                System.Threading.Thread.Sleep(100); //Time for additional thread stop....

                // Browse opens the file in the broadcast bootloader and RunUpload uploads
                // through it, so broadcast is turned on again here in case Monitor Read or
                // the Broadcast box turned it off since.
                device.bBroadCastEnabled = true;
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;  //Handle to progress bar..
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                }
                else
                {
                    device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                    device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;  //Handle to progress bar..
                    device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                }
                // The log box, progress bar and break button are handed over before RunUpload
                // starts. UpdateStatusLog and UpdateProgressBar below write to the same two
                // controls.
                device.RunUpload();
            }
        }
        else { MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error); }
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
    /// Only addresses 0 to 127 are added. A number from 128 to 65535 is dropped with no message,
    /// while empty, non-numeric or larger text shows the warning: "200" does nothing and "abc"
    /// warns.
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
    /// Builds a 16-entry flag array in which only entries 0 to 4 and 15 come from check boxes, and
    /// entries 5 to 14 stay false. The to-all box sets the second argument: true after a
    /// confirmation, false after a message box.
    /// </summary>
    private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
    {
        bool[] abcw = new bool[16];

        abcw[0] = (bool)cbTabUploadControlWord0.IsChecked;
        abcw[1] = (bool)cbTabUploadControlWord1.IsChecked;
        abcw[2] = (bool)cbTabUploadControlWord2.IsChecked;
        abcw[3] = (bool)cbTabUploadControlWord3.IsChecked;
        abcw[4] = (bool)cbTabUploadControlWord4.IsChecked;
        abcw[15] = (bool)cbTabUploadControlWord15.IsChecked;

        if (cbTabUploadSetControlWordToAll.IsChecked == true)
        {
            if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            { device.CreteControlWordForAllDevices(abcw, true); }
        }
        else
        {
            MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
            device.CreteControlWordForAllDevices(abcw, false);
        }
    }
    /// <summary>
    /// Sets Vout from the Upload tab. On success the same text is copied to the Debug and Monitor
    /// voltage boxes and a line is logged. Empty, non-numeric or above-65535 text, or an exception
    /// from SetOutputVoltage, shows the error instead and leaves the other boxes as they were.
    /// </summary>
    private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // IsChecked.Value reads the save-to-EEPROM box as a plain bool.
            device.SetOutputVoltage(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
            tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text; tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text; // Updating also other tabs.... 
            UpdateStatusLog("Vout Has Been Set to All Devices !!", 1); //Update feedback....
        }
        catch
        {
            MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    #endregion
	
    #region Eeprom
    /// <summary>
    /// The wait cursor is shown for the length of the ReadEeprom call, then replaced by the arrow.
    /// </summary>
    private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;

        device.ReadEeprom();

        Mouse.OverrideCursor = Cursors.Arrow;
    }
    /// <summary>
    /// Passes the customer-only radio state to WriteEeprom, and the bool it returns picks the
    /// success or the warning message.
    /// </summary>
    private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
    {
        Mouse.OverrideCursor = Cursors.Wait;

        bool bEepromWrited = device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value);

        if (bEepromWrited == true) { MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information); }
        else { MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning); }

        Mouse.OverrideCursor = Cursors.Arrow;
    }
    private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    /// <summary>
    /// Opens the edit dialog for the row under a double-click. ContainerFromElement climbs from the
    /// clicked element to its row container, so clicks on headers or blank space give null and
    /// return early. On OK the dialog's decimal text is written back through UpdateEepromData at
    /// the saved row index.
    /// </summary>
    private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ItemsControl listView = sender as ItemsControl;
        DependencyObject source = e.OriginalSource as DependencyObject;
        if (listView == null || source == null)
            return;

        DependencyObject item = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

        if (item == null || item == DependencyProperty.UnsetValue)
            return;

        if (listView.ItemContainerGenerator.ItemFromContainer(item) != null)
        {
            if (lvTabEepromEepromData.SelectedIndex > -1)
            {
                // The index is saved first because clearing the selection on the next line sets
                // SelectedIndex to -1.
                Int16 iIndex = (Int16)lvTabEepromEepromData.SelectedIndex;
                lvTabEepromEepromData.SelectedIndex = -1; //Descect to block next event...

                winEepromDataChange eepromDataChangeWin = new winEepromDataChange(device.EepromData.EepromContent[iIndex].sAddress, device.EepromData.EepromContent[iIndex].sValDec, device.EepromData.EepromContent[iIndex].sValHex, device.EepromData.EepromContent[iIndex].sValAscii);
                // The dialog is placed at the mouse position measured relative to the main window.
                eepromDataChangeWin.Left = Mouse.GetPosition(Application.Current.MainWindow).X; eepromDataChangeWin.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                // Convert.ToByte accepts only 0 to 255 from the dialog's decimal box; other text
                // shows a warning.
                if (eepromDataChangeWin.ShowDialog() == true)
                {
                    try { device.UpdateEepromData(Convert.ToByte(eepromDataChangeWin.tbDec.Text), (byte)iIndex); }
                    catch { MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
                }
            }
        }
    }
    /// <summary>
    /// Export eeprom table to csv file. Row format: Address - Dec - Hex - Ascii
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
    {
        // Export first creates or truncates the chosen file so that its existence can be checked,
        // then leaves the writing to ExportEepromTable, whose bool picks the success or the format
        // message.
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Title = "Save file";
        saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

        if (saveFileDialog.ShowDialog() == true)
        {
            try
            {
                File.Create(saveFileDialog.FileName).Close();
            }
            catch
            {
                MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (File.Exists(saveFileDialog.FileName) == false)
            {
                MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (device.ExportEepromTable(saveFileDialog.FileName) == true) { MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            else { MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        }
    }

    /// <summary>
    /// Import checks that the file exists and asks for confirmation before calling
    /// ImportEepromTable. Answering No returns with nothing loaded.
    /// </summary>
    private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Title = "Open file";
        openFileDialog.Filter = "CSV files (*.csv)|*.csv";

        if (openFileDialog.ShowDialog() == true)
        {
            if (File.Exists(openFileDialog.FileName) == false)
            {
                MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                MessageBoxResult mbResult = MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbResult == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDialog.FileName) == true) { MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information); return; }
                    else { MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                }
            }
        }

    }
    #endregion
	
    #region Calibration
    /// <summary>
    /// Asks the device for all calibration data. This handler itself writes nothing into the edit
    /// boxes.
    /// </summary>
    private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
    {
        device.ReadAllCalibrationData();
    }
    private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
    {
        // Every box is checked first: empty, non-numeric or above-65535 text shows a message
        // before any constant is sent.
        try
        {
            for (byte i = 0; i < saCalibrationVals.Length; i++)
                Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
        }
        catch
        {
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            return;
        }
        for (byte i = 0; i < saCalibrationVals.Length; i++)
        {
            // Constants are written in index order.
            device.WriteCalibrationConst(i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
        }
    }
    /// <summary>
    /// Sends no box values. It only calls WriteCalibrationConstToEeprom on the device.
    /// </summary>
    private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
    {
        device.WriteCalibrationConstToEeprom();
    }
    /// <summary>
    /// Writes each entry's stored default in array order without reading any text box, so edits in
    /// the value or default boxes are ignored. For example, entry 3 sends 600.
    /// </summary>
    private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
    {
        for (byte i = 0; i < saCalibrationVals.Length; i++)
        {
            device.WriteCalibrationConstDefault(i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
        }
    }
    private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
    /// <summary>
    /// Each single-constant button converts its own box and writes only that index. Invalid text,
    /// such as empty or above 65535, shows the stop message and sends nothing. The buttons for
    /// constants 1 to 15 below repeat this with their own index.
    /// </summary>
    private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
        }
        catch
        {
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
            MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
        }
    }
    #endregion
	
    #region Debug
    /// <summary>
    /// Clears the EEPROM with no confirmation, unlike the error-clear and config-save buttons.
    /// </summary>
    private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
    { device.ClearEeprom(); }
    /// <summary>
    /// A successful set copies the text to the Upload and Debug voltage boxes, while a failure
    /// leaves them unchanged.
    /// </summary>
    private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e) //Set output voltage, if there is no devices in device listbox then onli selected device is affected. If there are some then devices in list are affected.
    {
        try
        {
            device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
            tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text; tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text; // Updating also other tabs.... 
        }
        catch
        {
            MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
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
    /// Unlike the monitor handler, this writes ulReadInterval on the device directly. For text that
    /// does not convert, it also turns endless reading off.
    /// </summary>
    private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
            // Mirroring back to the monitor combo raises its handler, which calls
            // SetMonitorReadInterval with the same item.
            cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
        }
        catch
        {
            device.ulReadInterval = 0; device.bReadEndless = false;
        }
    }
    private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
    {
        Set2Phase();
    }
    /// <summary>
    /// Calls SetStandByAllConnectedPS on the device with no confirmation.
    /// </summary>
    private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
    {
        device.SetStandByAllConnectedPS();
    }
    private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
    {
        Inhibit();
    }
    private void btnTabDebugRead_Click(object sender, RoutedEventArgs e) //This button in monitging tab is different becouse monitoring tab updates device based on serialcom callbacks.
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
    /// Clicking the lamp for bits 32 to 47 asks the device to change that status-word bit, while
    /// the lamp's colour still comes only from its binding. The handlers down to bit 47 follow this
    /// pattern with their own bit number.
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
    /// Debug counterpart of the voltage setters. On bad text it shows an information message rather
    /// than an error.
    /// </summary>
    private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);
            tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text; tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text; // Updating also other tabs.... 
        }
        catch
        {
            MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
    private void tbTabDebugCustomReadInterval_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
    #endregion
	
    /// <summary>
    /// Starts or stops the shared read loop, choosing by the Read/Stop captions of the Monitor and
    /// Debug buttons, which it always sets to the same text. Starting takes the interval from the
    /// custom box when that box is enabled, otherwise from the monitor combo text, and then calls
    /// ReadDeviceData. Stopping calls ReadDeviceDataStop.
    /// </summary>
    public void ReadBackEnable()
    { 
        bool success = false;

        if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
        {
            // The custom box holds a whole number that is multiplied by 1000 before use, so "5"
            // gives 5000, whereas combo values are passed unscaled.
            if (tbTabMonitorCustomReadInterval.IsEnabled)
            {
                try { device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000); success = true; }
                catch { MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Stop); success = false; }
            }
            else
            {
                // Combo text that does not convert to a number sets success to false, which takes
                // the reset path below.
                try { device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text)); success = true; } catch { success = false; }
            }

            if (success == true)
            {
                // On success the debug combo gets the same text, endless reading is switched on,
                // the series lengths are resent and logging is locked while reading runs.
                cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                device.bReadEndless = true;
                btnTabMonitorRead.Content = "Stop"; btnTabDebugRead.Content = "Stop";
                device.SetSeriesLength(1, uiChart1AxisXRange); device.SetSeriesLength(2, uiChart2AxisXRange); device.SetSeriesLength(3, uiChart3AxisXRange); //Update axis X length...
                btnTabInfoEnableLog.IsEnabled = false; //Disable logging option when monitoring is enabled..
            }
            else
            {
                // On failure the interval and the endless flag are cleared and the bound data is
                // reset. ReadDeviceData below runs in both cases.
                device.SetMonitorReadInterval(0);
                device.bReadEndless = false;
                btnTabMonitorRead.Content = "Read"; btnTabDebugRead.Content = "Read";
                device.DevReadBackData.ClearBindingData(); //Reseting
            }

            // A false result is treated as no connection: both buttons return to Read and logging
            // is unlocked again.
            if (device.ReadDeviceData() == false)
            {
                MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                btnTabMonitorRead.Content = "Read"; btnTabDebugRead.Content = "Read"; btnTabInfoEnableLog.IsEnabled = true;
            }
        }
        else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
        {
            //Stopping monitoring functionality.

            device.ReadDeviceDataStop();

            btnTabMonitorRead.Content = "Read"; btnTabDebugRead.Content = "Read";
            btnTabInfoEnableLog.IsEnabled = true; //Enable enabling logging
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
    /// Of the four mode helpers, only the 2/3-phase change asks for confirmation; standby, inhibit
    /// and OVP go straight to the device.
    /// </summary>
    private void Set2Phase()
    {
        if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine +
                            Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode",
                            MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            device.Set2Phase();
        }
    }
    private void SetOVP()
    {
        device.SetOVP();
    }
    #region Public methods
    /// <summary>
    /// Selects a page by index twice: once now, and again through the dispatcher at Render
    /// priority, so the same index is applied again after queued work of higher priority has run.
    /// Indexes follow the tab order that Initialize cycles through, 0 to 5.
    /// </summary>
    public void SelectTab(byte bIdx) {
        tcDeviceControlTabs.SelectedIndex = bIdx; 
        Application.Current.Dispatcher.BeginInvoke(new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }), DispatcherPriority.Render);
    }

    /// <summary>
    /// The index is cast to byte, so no selection (-1) reads as 255.
    /// </summary>
    public byte GetSelectedTab() { return (byte)tcDeviceControlTabs.SelectedIndex; }
    /// <summary>
    /// Runs an empty delegate synchronously at Background priority. The dispatcher handles higher
    /// priorities first, so pending layout, render and input work is done before this returns.
    /// </summary>
    public void DoEvents()
    {
        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
    }

    /// <summary>
    /// Slides chart 1's X window and raises its Y axis as samples arrive. It touches WPF axes, so
    /// it has to run on the UI thread. When uiCount passes the right edge, the window moves to end
    /// at uiCount: with "10 min" chosen and count 601, X becomes 1 to 601.
    /// </summary>
    public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
    {  //Update chart ( party in GUI thread)
        if (Convert.ToDouble(uiCount) > axisTabMonitorChart1AxisX.Maximum)
        {
            axisTabMonitorChart1AxisX.Maximum = uiCount;
            axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
        }
        //Expand axis Y if Max value of current parameter is crossed...
        if (Convert.ToDouble(uiMaxVal) > axisTabMonitorChart1AxisY.Maximum)
        {
            // Y is raised to 120% of the new peak, so a peak of 50 over the starting 10 gives 60.
            // This method never lowers it.
            axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
        } 
    }
    /// <summary>
    /// Same window and growth rules as chart 1, applied to chart 2.
    /// </summary>
    public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
    {
        if (Convert.ToDouble(uiCount) > axisTabMonitorChart2AxisX.Maximum)
        {
            axisTabMonitorChart2AxisX.Maximum = uiCount;
            axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
        }
        //Expand axis Y if Max value of current parameter is crossed...
        if (Convert.ToDouble(uiMaxVal) > axisTabMonitorChart2AxisY.Maximum)
        {
            axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
        }
    }
    /// <summary>
    /// Same window and growth rules as chart 1, applied to chart 3.
    /// </summary>
    public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
    {//Update chart ( party in GUI thread)
        if (Convert.ToDouble(uiCount) > axisTabMonitorChart3AxisX.Maximum)
        {
            axisTabMonitorChart3AxisX.Maximum = uiCount;
            axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
        }
        //Expand axis Y if Max value of current parameter is crossed...
        if (Convert.ToDouble(uiMaxVal) > axisTabMonitorChart3AxisY.Maximum)
        {
            axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
        }
    }
    /// <summary>
    /// Clearing Maximum on the series' dependent axis hands that axis back to automatic range.
    /// Chart2Init and Chart3Init do the same for their own charts.
    /// </summary>
    public void Chart1Init() { ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null; }
    public void Chart2Init() { ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null; }
    public void Chart3Init() { ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null; }

    /// <summary>
    /// Appends text to the upload status log and scrolls to the end. Only new_line equal to 1 adds
    /// a line break, and any other value appends the text as it is.
    /// </summary>
    public void UpdateStatusLog(string text, byte new_line)
    {
        if (new_line == 1) { text += Environment.NewLine; }
        tbTabUploadStatusLog.AppendText(text);
        tbTabUploadStatusLog.ScrollToEnd();
    }
    /// <summary>
    /// Sets the upload progress bar's value, which WPF coerces into the bar's Minimum to Maximum
    /// range.
    /// </summary>
    public void UpdateProgressBar(ushort uiVal)
    {
        pbarTabUploadProgress.Value = uiVal;
    }
    #endregion
} }
