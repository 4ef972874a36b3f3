/*
 * A WPF control that shows and controls one power supply through the Device_LORVOVEL_01 object
 * passed to its four-argument constructor. On Loaded it builds arrays of small structs that bind
 * indicator rectangles and read-back text boxes to properties of device.DevReadBackData. It also
 * fills the combo boxes and places the calibration subcontrol. Click and selection handlers
 * forward to device methods. The read buttons' "Read"/"Stop" captions and the debug button's
 * caption also act as state that later clicks check. Public members such as UpdateChart1Axis,
 * UpdateStatusLog, UpdateProgressBar and SelectTab let other code move chart axes, write the
 * upload log, set the progress bar and switch tabs.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Timers;
using Microsoft.Win32;
using Label = System.Windows.Controls.Label;
using System.IO;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace JalraRen.LORVOVEL_01
{
    // The new_line argument of UpdateStatusLog: eConsole ends the line.
    public enum upLabelLog
    {
        eConsole = 1
    }

    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL_01.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL_01 : UserControl
    {
        public int iLicenseSelector = 0;
        /// <summary>
        /// Ties one indicator rectangle and its caption label to a single bit of a bound property.
        /// The struct fields only hold references: once SetBinding has run, the rectangle stays
        /// bound even if the array entry is later dropped or replaced.
        /// </summary>
        struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public Label lBit;
            public Binding bind;
            /// <summary>
            /// _bBitIdx picks the bit and reaches the converter as its parameter string, so bit 17
            /// becomes "17". _bLogicInverted only chooses between the two converter classes, and
            /// how a bit turns into a colour is up to those classes. _sLabel becomes the label's
            /// content at once.
            /// </summary>
            public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                this.bind = new Binding();

                if (_bLogicInverted == false)
                {
                    this.bind.Converter = new StatusToColor();
                }
                else
                {
                    this.bind.Converter = new StatusToColorInverted();
                }

                this.bind.Path = new PropertyPath(_sBindingSource);
                this.bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay: the rectangle only reflects the source and never writes back to it.
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding has no Source, so its path resolves against the rectangle's
                // inherited DataContext. SetBinding replaces any earlier Fill binding on the same
                // rectangle, so Loaded can build these arrays again without stacking bindings.
                _recBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, bind);
            }
        };
        public Device_LORVOVEL_01 device;
        public ucCalibration_LORVOVEL_01 calib;
        private const int GPIOTOTAL = 1;
        /// <summary>
        /// X spans for the three charts: 60 times the selected minute string, so "10" gives 600.
        /// They stay 0 until a range combo selection sets them.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;
        /// <summary>
        /// Minute strings for the range combos: combo index i maps to entry i. Each must convert to
        /// ushort because the handlers multiply it by 60, and the largest, "60", gives 3600.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[]{"1", "10", "30", "60"};
        /// <summary>
        /// Pairs a read-back text box with its caption. sLabel becomes the Y-axis title when a
        /// chart shows this value. sValueName comes from the device's own value list and is the
        /// text offered in the three chart selection combos.
        /// </summary>
        struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;    //tb je TexBox
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new Binding();
                // The text box Text is bound one-way to the named property of the inherited
                // DataContext. The box only displays what the read-back data object publishes, and
                // text typed into it is not sent anywhere by this binding.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, bind);
            }
        };
        /// <summary>
        /// One calibration constant: the editable value box, a box that shows the default, the
        /// caption and the default itself. Its position in saCalibrationVals is the index passed to
        /// WriteCalibrationConst and WriteCalibrationConstDefault, so reordering the array changes
        /// which index each box is written to.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;
            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;    //tb je TexBox
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once here from the ushort. The Write Default handler
                // sends uiDefaultValue rather than this box's text.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        };

        /// <summary>
        /// Indicator arrays built by Loaded: 64 debug bits, 6 monitor status bits, 9 error bits, 3
        /// warning bits and 42 GPIO bits. saDynGpioStatusBits is filled by newButton_Click instead.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;
        StatusBit[] saGpioStatusBits;
        StatusBit[] saDynGpioStatusBits;
        /// <summary>
        /// Monitor read-back boxes in the order the chart combos offer them: combo index n (n of 1
        /// or more) selects entry n − 1.
        /// </summary>
        ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public, and the calibration subcontrol is handed this control, so code outside this
        /// class can reach these boxes.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// Holds one rectangle that mirrors bit 62 of uiaDebugStatusWords, the same bit the debug
        /// grid shows as calibration mode.
        /// </summary>
        StatusBit[] saCalibrationStatusBits;
        /// <summary>
        /// Describes one GPIO pin with a newly created label and a 10 x 10 rectangle named "GPIO"
        /// plus the pin number. The constructor puts both in grid row 1, column 0 through attached
        /// properties, but adds neither to any panel.
        /// </summary>
        public struct Gpios
        {
            public UInt16 uiPin;
            
            public string sPinName;
            public Label lgpioLabel;
            public string uiPinLabelName;
            public System.Windows.Shapes.Rectangle rcgpioRecntangle;
            public Gpios (string _sPinName, UInt16 _uiPin, int HorizonalShift, int VerticalShift)
            {

                uiPin = _uiPin;
                sPinName = _sPinName;
                uiPinLabelName = _sPinName;
                lgpioLabel = new Label();
                lgpioLabel.Height = 25;
                lgpioLabel.Width = 80;
                lgpioLabel.VerticalContentAlignment = VerticalAlignment.Center;
                lgpioLabel.HorizontalAlignment = HorizontalAlignment.Right;
                System.Windows.Controls.Grid.SetRow(lgpioLabel, 1);
                System.Windows.Controls.Grid.SetColumn(lgpioLabel, 0);
                rcgpioRecntangle = new System.Windows.Shapes.Rectangle();
                rcgpioRecntangle.Width = 10;
                rcgpioRecntangle.Height = 10;
                rcgpioRecntangle.Name = "GPIO" + _uiPin.ToString();
                rcgpioRecntangle.Margin = new Thickness(22, 22, 0, 0);
                System.Windows.Controls.Grid.SetRow(rcgpioRecntangle, 1);
                System.Windows.Controls.Grid.SetColumn(rcgpioRecntangle, 0);
            }
        };
        /// <summary>
        /// Sized for pins 0 to 41, matching the 42 GPIO indicators and the pin combo. The entries
        /// stay default structs until AddToGpiosList fills them.
        /// </summary>
        public Gpios[] saGpiosList = new Gpios[42];
        /// <summary>
        /// Leaves device null. Loaded reads device straight away, so device must be assigned before
        /// the control raises Loaded.
        /// </summary>
        public ucDevice_LORVOVEL_01()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only devTCP is stored; the name, id and address arguments are not read.
        /// tbtabInfoAddr_TextChanged uses device, so device is assigned before the current address
        /// text is set.
        /// </summary>
        public ucDevice_LORVOVEL_01(Device_LORVOVEL_01 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license, the EEPROM write, clear, import and export buttons and
            // both write-target radio buttons are hidden. Hidden keeps their layout space, unlike
            // Collapsed.
            if (License.isMasterLicense == false)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromClear.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        public void Initialize()
        {
            // DataContext for every binding inside the tab control: StatusBit and ReadBackValue
            // paths such as uiaDebugStatusWords and uiVout resolve against this object. Loaded
            // calls Initialize before it builds those arrays.
            this.tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Collapsing all six TabItems hides their headers, so the visible tab is changed
            // through SelectedIndex, as SelectTab does.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;

            // The EEPROM list view binds to device.EepromData. The three chart line series draw
            // from device.saChartSeries[0] to [2], while the device methods that feed them
            // (SetChartSeriesSource, SetSeriesLength) take chart numbers 1 to 3.
            this.lvTabEepromEepromData.DataContext = device.EepromData;

            (this.chartTabMonitorChart1.Series[0] as LineSeries).ItemsSource = device.saChartSeries[0].series;
            (this.chartTabMonitorChart2.Series[0] as LineSeries).ItemsSource = device.saChartSeries[1].series;
            (this.chartTabMonitorChart3.Series[0] as LineSeries).ItemsSource = device.saChartSeries[2].series;

            tcDeviceControlTabs.SelectedIndex = 0;  //bug workaround - if this is not done, those two charts are not shown properly.....
            tcDeviceControlTabs.SelectedIndex = 1;  //bug workaround - if this is not done, those two charts are not shown properly.....
            tcDeviceControlTabs.SelectedIndex = 2;  //bug workaround - if this is not done, those two charts are not shown properly.....
            tcDeviceControlTabs.SelectedIndex = 3;  //bug workaround - if this is not done, those two charts are not shown properly.....
            tcDeviceControlTabs.SelectedIndex = 4;  //bug workaround - if this is not done, those two charts are not shown properly.....
            tcDeviceControlTabs.SelectedIndex = 5;  //bug workaround - if this is not done, those two charts are not shown properly.....
            // After stepping through tabs 0 to 5, the first tab is left selected again.
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        /// <summary>
        /// Fills all 42 entries, each named "GPIO_" plus its index, with the pin number equal to
        /// the index and shift arguments of i × 10 and 0.
        /// </summary>
        private void AddToGpiosList()
        {
            for (int i = 0; i < saGpiosList.Length; i++)
            {
                saGpiosList[i] = new Gpios("GPIO_" + i.ToString(), Convert.ToUInt16(i),(int)(i *10.0),0);
            }
        }

        private void CreateGpiosFromsaGpiosList()
        {
            for (int i = 0; i < saGpiosList.Length-1; i++)
            {               
                var currentGpio = saGpiosList[i];
            }
        }

        /// <summary>
        /// Loaded can run again when the control is re-attached to a visual tree. The GPIO and
        /// chart combos below are filled only while empty.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs on every Loaded, so the DataContext and the chart sources are
            // reassigned each time the control re-enters a visual tree.
            Initialize();
            // The pin combo gets 0 to 41, matching the 42 GPIO indicators, and the value combo
            // offers only 0 and 1. Both hold boxed ints, which btnGPIOsSet_Click converts with
            // Convert.ToUInt16.
            if (cbGpioPin.Items.Count == 0)
            {
                for (int i = 0; i < 42; i++)
                {
                    cbGpioPin.Items.Add(i);

                }
                cbGpioValue.Items.Add(0);
                cbGpioValue.Items.Add(1);
            }
            // Selections are reset on every Loaded, even when the items were already present.
            cbGpioValue.SelectedIndex = 0;
            cbGpioPin.SelectedIndex = 0;

            // The device picture comes from the embedded resource dev_lorvovel_01 through
            // Device_Template.ReturnImage.
            BitmapImage bmpImage = Device_Template.ReturnImage(Properties.Resources.dev_lorvovel_01);
            imgTabInfoDeviceImage.Source = (System.Windows.Media.ImageSource)bmpImage;

            // Setting SelectedIndex raises cbTabMonitorReadInterval_SelectionChanged. If the first
            // item converts to a number, that handler calls SetSeriesLength with the chart ranges.
            // On the first Loaded these are still 0, because the range combos are filled further
            // down.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;

            // The Debug combo gets the same interval list, so the two combos can mirror each other
            // item for item.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;

            // One entry for each bit 0 to 63 of uiaDebugStatusWords, none inverted, with the array
            // position equal to the bit index. Rectangles 32 to 47 also take clicks that send
            // their bit number to ChangeStatusWordBit.
            saDebugStatusBits = new StatusBit[] {
                new StatusBit(this.recTabDebugStatusBit0, this.lTabDebugStatusBit0, "AcDc Prim. Err.Occur.", false, "uiaDebugStatusWords",0),
                new StatusBit(this.recTabDebugStatusBit1, this.lTabDebugStatusBit1, "AcDcPrim. Warn. Occur.", false,"uiaDebugStatusWords",1),
                new StatusBit(this.recTabDebugStatusBit2, this.lTabDebugStatusBit2, "Input AC Undervoltage", false,"uiaDebugStatusWords",2),
                new StatusBit(this.recTabDebugStatusBit3, this.lTabDebugStatusBit3, "Input AC Overvoltage", false,"uiaDebugStatusWords",3),
                new StatusBit(this.recTabDebugStatusBit4, this.lTabDebugStatusBit4, "Input AC L12 UV", false,"uiaDebugStatusWords",4),
                new StatusBit(this.recTabDebugStatusBit5, this.lTabDebugStatusBit5, "Input AC L23 UV", false,"uiaDebugStatusWords",5),
                new StatusBit(this.recTabDebugStatusBit6, this.lTabDebugStatusBit6, "Input AC L31 UV", false,"uiaDebugStatusWords",6),
                new StatusBit(this.recTabDebugStatusBit7, this.lTabDebugStatusBit7, "Input AC L12 OV", false,"uiaDebugStatusWords",7),
                new StatusBit(this.recTabDebugStatusBit8, this.lTabDebugStatusBit8, "Input AC L23 OV", false,"uiaDebugStatusWords",8),
                new StatusBit(this.recTabDebugStatusBit9, this.lTabDebugStatusBit9, "Input AC L31 OV", false,"uiaDebugStatusWords",9),
                new StatusBit(this.recTabDebugStatusBit10, this.lTabDebugStatusBit10, "AcDc Prim. OvT", false,"uiaDebugStatusWords",10),
                new StatusBit(this.recTabDebugStatusBit11, this.lTabDebugStatusBit11, "AcDC Prim. OvT Warn", false,"uiaDebugStatusWords",11),
                new StatusBit(this.recTabDebugStatusBit12, this.lTabDebugStatusBit12, "AcDc Prim. OC", false,"uiaDebugStatusWords",12),
                new StatusBit(this.recTabDebugStatusBit13, this.lTabDebugStatusBit13, "AcDc OTP", false,"uiaDebugStatusWords",13),
                new StatusBit(this.recTabDebugStatusBit14, this.lTabDebugStatusBit14, "AcDC OTP Warning", false,"uiaDebugStatusWords",14),
                new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15, "AcDc Inh By Communicat.", false,"uiaDebugStatusWords",15),
                new StatusBit(this.recTabDebugStatusBit16, this.lTabDebugStatusBit16, "AcDc Secondary Error Occur.", false,"uiaDebugStatusWords",16),
                new StatusBit(this.recTabDebugStatusBit17, this.lTabDebugStatusBit17, "DcDc Out OC - HICCUP", false,"uiaDebugStatusWords",17),
                new StatusBit(this.recTabDebugStatusBit18, this.lTabDebugStatusBit18, "AcDc Out OC - HICCUP", false,"uiaDebugStatusWords",18),
                new StatusBit(this.recTabDebugStatusBit19, this.lTabDebugStatusBit19, "AcDc Output Underoltage", false,"uiaDebugStatusWords",19),
                new StatusBit(this.recTabDebugStatusBit20, this.lTabDebugStatusBit20, "AcDc Output Overvoltage", false,"uiaDebugStatusWords",20),
                new StatusBit(this.recTabDebugStatusBit21, this.lTabDebugStatusBit21, "AcDc Secondary OTP", false,"uiaDebugStatusWords",21),
                new StatusBit(this.recTabDebugStatusBit22, this.lTabDebugStatusBit22, "AcDc OTP Sec.Warn.", false,"uiaDebugStatusWords",22),
                new StatusBit(this.recTabDebugStatusBit23, this.lTabDebugStatusBit23, "AcDc Stand By Mode", false,"uiaDebugStatusWords",23),
                new StatusBit(this.recTabDebugStatusBit24, this.lTabDebugStatusBit24, "Switch Linked (24V DcDc Out)", false,"uiaDebugStatusWords",24),
                new StatusBit(this.recTabDebugStatusBit25, this.lTabDebugStatusBit25, "OVP Relay Linked", false,"uiaDebugStatusWords",25),
                new StatusBit(this.recTabDebugStatusBit26, this.lTabDebugStatusBit26, "Disabled by pin", false,"uiaDebugStatusWords",26),
                new StatusBit(this.recTabDebugStatusBit27, this.lTabDebugStatusBit27, "DcDc Overtemperature", false,"uiaDebugStatusWords",27),
                new StatusBit(this.recTabDebugStatusBit28, this.lTabDebugStatusBit28, "Not Used", false,"uiaDebugStatusWords",28),
                new StatusBit(this.recTabDebugStatusBit29, this.lTabDebugStatusBit29, "Not Used", false,"uiaDebugStatusWords",29),
                new StatusBit(this.recTabDebugStatusBit30, this.lTabDebugStatusBit30, "Not Used", false,"uiaDebugStatusWords",30),
                new StatusBit(this.recTabDebugStatusBit31, this.lTabDebugStatusBit31, "DcDc Input OK", false,"uiaDebugStatusWords",31),
                new StatusBit(this.recTabDebugStatusBit32, this.lTabDebugStatusBit32, "AcDc INRUSH Enabled", false,"uiaDebugStatusWords",32),
                new StatusBit(this.recTabDebugStatusBit33, this.lTabDebugStatusBit33, "AcDc PFC Enabled", false,"uiaDebugStatusWords",33),
                new StatusBit(this.recTabDebugStatusBit34, this.lTabDebugStatusBit34, "AcDc Out(DC-DC St.) Disabled", false,"uiaDebugStatusWords",34),
                new StatusBit(this.recTabDebugStatusBit35, this.lTabDebugStatusBit35, "PSU CtrlWord EEPROM Enabl.", false,"uiaDebugStatusWords",35),
                new StatusBit(this.recTabDebugStatusBit36, this.lTabDebugStatusBit36, "Not Used ", false,"uiaDebugStatusWords",36),
                new StatusBit(this.recTabDebugStatusBit37, this.lTabDebugStatusBit37, "Not Used", false,"uiaDebugStatusWords",37),
                new StatusBit(this.recTabDebugStatusBit38, this.lTabDebugStatusBit38, "Not Used", false,"uiaDebugStatusWords",38),
                new StatusBit(this.recTabDebugStatusBit39, this.lTabDebugStatusBit39, "AcDc OUT OK - SecErr=0", false,"uiaDebugStatusWords",39),
                new StatusBit(this.recTabDebugStatusBit40, this.lTabDebugStatusBit40, "AcDc IN OK", false,"uiaDebugStatusWords",40),
                new StatusBit(this.recTabDebugStatusBit41, this.lTabDebugStatusBit41, "DcDc Out OK", false,"uiaDebugStatusWords",41),
                new StatusBit(this.recTabDebugStatusBit42, this.lTabDebugStatusBit42, "AcDc Err. Reset Requested", false,"uiaDebugStatusWords",42),
                new StatusBit(this.recTabDebugStatusBit43, this.lTabDebugStatusBit43, "Write AcDc Vout Ref. EEPROM N/A.", false,"uiaDebugStatusWords",43),
                new StatusBit(this.recTabDebugStatusBit44, this.lTabDebugStatusBit44, "AcDc Vout Set Ref. Eeprom Fail.", false,"uiaDebugStatusWords",44),
                new StatusBit(this.recTabDebugStatusBit45, this.lTabDebugStatusBit45, "AcDc HW Output OVP ", false,"uiaDebugStatusWords",45),
                new StatusBit(this.recTabDebugStatusBit46, this.lTabDebugStatusBit46, "AcDc PBUS Warning - PBUS NOK", false,"uiaDebugStatusWords",46),
                new StatusBit(this.recTabDebugStatusBit47, this.lTabDebugStatusBit47, "Debug Mode Enabled", false,"uiaDebugStatusWords",47),
                new StatusBit(this.recTabDebugStatusBit48, this.lTabDebugStatusBit48, "CRC of Calib Const EEPROM Fail.", false,"uiaDebugStatusWords",48),
                new StatusBit(this.recTabDebugStatusBit49, this.lTabDebugStatusBit49, "AcDc Pfc Error", false,"uiaDebugStatusWords",49),
                new StatusBit(this.recTabDebugStatusBit50, this.lTabDebugStatusBit50, "Not Used", false,"uiaDebugStatusWords",50),
                new StatusBit(this.recTabDebugStatusBit51, this.lTabDebugStatusBit51, "Not Used", false,"uiaDebugStatusWords",51),
                new StatusBit(this.recTabDebugStatusBit52, this.lTabDebugStatusBit52, "AcDc Primary OK", false,"uiaDebugStatusWords",52),
                new StatusBit(this.recTabDebugStatusBit53, this.lTabDebugStatusBit53, "AcDc Output in Range", false,"uiaDebugStatusWords",53),
                new StatusBit(this.recTabDebugStatusBit54, this.lTabDebugStatusBit54, "2Phase Operation", false,"uiaDebugStatusWords",54),
                new StatusBit(this.recTabDebugStatusBit55, this.lTabDebugStatusBit55, "AcDc Vout Undervoltage", false,"uiaDebugStatusWords",55),
                new StatusBit(this.recTabDebugStatusBit56, this.lTabDebugStatusBit56, "AcDc SW Overvoltage", false,"uiaDebugStatusWords",56),
                new StatusBit(this.recTabDebugStatusBit57, this.lTabDebugStatusBit57, "AcDc Input Volt. SAG Detected", false,"uiaDebugStatusWords",57),
                new StatusBit(this.recTabDebugStatusBit58, this.lTabDebugStatusBit58, "Output Voltage is in Range", false,"uiaDebugStatusWords",58),
                new StatusBit(this.recTabDebugStatusBit59, this.lTabDebugStatusBit59, "AcDc Output OC Warn - HICCUP", false,"uiaDebugStatusWords",59),
                new StatusBit(this.recTabDebugStatusBit60, this.lTabDebugStatusBit60, "DcDC Output OC Warn - HICCUP", false,"uiaDebugStatusWords",60),
                new StatusBit(this.recTabDebugStatusBit61, this.lTabDebugStatusBit61, "Eeprom Write Enabled", false,"uiaDebugStatusWords",61),
                new StatusBit(this.recTabDebugStatusBit62, this.lTabDebugStatusBit62, "Calibr Mode Enabled", false,"uiaDebugStatusWords",62),
                new StatusBit(this.recTabDebugStatusBit63, this.lTabDebugStatusBit63, "Bootlad Enabled", false,"uiaDebugStatusWords",63)
            };

            // GPIO indicators 0 to 41, bound to the matching bits of uiaDebugGpioStatus. Each
            // caption repeats the pin number.
            saGpioStatusBits = new StatusBit[]{
                new StatusBit(this.rectPin0,this.lGPIO0,"GPIO0",false,"uiaDebugGpioStatus",0),
                new StatusBit(this.rectPin1,this.lGPIO1,"GPIO1",false,"uiaDebugGpioStatus",1),
                new StatusBit(this.rectPin2,this.lGPIO2,"GPIO2",false,"uiaDebugGpioStatus",2),
                new StatusBit(this.rectPin3,this.lGPIO3,"GPIO3",false,"uiaDebugGpioStatus",3),
                new StatusBit(this.rectPin4,this.lGPIO4,"GPIO4",false,"uiaDebugGpioStatus",4),
                new StatusBit(this.rectPin5,this.lGPIO5,"GPIO5",false,"uiaDebugGpioStatus",5),
                new StatusBit(this.rectPin6,this.lGPIO6,"GPIO6",false,"uiaDebugGpioStatus",6),
                new StatusBit(this.rectPin7,this.lGPIO7,"GPIO7",false,"uiaDebugGpioStatus",7),
                new StatusBit(this.rectPin8,this.lGPIO8,"GPIO8",false,"uiaDebugGpioStatus",8),
                new StatusBit(this.rectPin9,this.lGPIO9,"GPIO9",false,"uiaDebugGpioStatus",9),
                new StatusBit(this.rectPin10,this.lGPIO10,"GPIO10",false,"uiaDebugGpioStatus",10),
                new StatusBit(this.rectPin11,this.lGPIO11,"GPIO11",false,"uiaDebugGpioStatus",11),
                new StatusBit(this.rectPin12,this.lGPIO12,"GPIO12",false,"uiaDebugGpioStatus",12),
                new StatusBit(this.rectPin13,this.lGPIO13,"GPIO13",false,"uiaDebugGpioStatus",13),
                new StatusBit(this.rectPin14,this.lGPIO14,"GPIO14",false,"uiaDebugGpioStatus",14),
                new StatusBit(this.rectPin15,this.lGPIO15,"GPIO15",false,"uiaDebugGpioStatus",15),
                new StatusBit(this.rectPin16,this.lGPIO16,"GPIO16",false,"uiaDebugGpioStatus",16),
                new StatusBit(this.rectPin17,this.lGPIO17,"GPIO17",false,"uiaDebugGpioStatus",17),
                new StatusBit(this.rectPin18,this.lGPIO18,"GPIO18",false,"uiaDebugGpioStatus",18),
                new StatusBit(this.rectPin19,this.lGPIO19,"GPIO19",false,"uiaDebugGpioStatus",19),
                new StatusBit(this.rectPin20,this.lGPIO20,"GPIO20",false,"uiaDebugGpioStatus",20),
                new StatusBit(this.rectPin21,this.lGPIO21,"GPIO21",false,"uiaDebugGpioStatus",21),
                new StatusBit(this.rectPin22,this.lGPIO22,"GPIO22",false,"uiaDebugGpioStatus",22),
                new StatusBit(this.rectPin23,this.lGPIO23,"GPIO23",false,"uiaDebugGpioStatus",23),
                new StatusBit(this.rectPin24,this.lGPIO24,"GPIO24",false,"uiaDebugGpioStatus",24),
                new StatusBit(this.rectPin25,this.lGPIO25,"GPIO25",false,"uiaDebugGpioStatus",25),
                new StatusBit(this.rectPin26,this.lGPIO26,"GPIO26",false,"uiaDebugGpioStatus",26),
                new StatusBit(this.rectPin27,this.lGPIO27,"GPIO27",false,"uiaDebugGpioStatus",27),
                new StatusBit(this.rectPin28,this.lGPIO28,"GPIO28",false,"uiaDebugGpioStatus",28),
                new StatusBit(this.rectPin29,this.lGPIO29,"GPIO29",false,"uiaDebugGpioStatus",29),
                new StatusBit(this.rectPin30,this.lGPIO30,"GPIO30",false,"uiaDebugGpioStatus",30),
                new StatusBit(this.rectPin31,this.lGPIO31,"GPIO31",false,"uiaDebugGpioStatus",31),
                new StatusBit(this.rectPin32,this.lGPIO32,"GPIO32",false,"uiaDebugGpioStatus",32),
                new StatusBit(this.rectPin33,this.lGPIO33,"GPIO33",false,"uiaDebugGpioStatus",33),
                new StatusBit(this.rectPin34,this.lGPIO34,"GPIO34",false,"uiaDebugGpioStatus",34),
                new StatusBit(this.rectPin35,this.lGPIO35,"GPIO35",false,"uiaDebugGpioStatus",35),
                new StatusBit(this.rectPin36,this.lGPIO36,"GPIO36",false,"uiaDebugGpioStatus",36),
                new StatusBit(this.rectPin37,this.lGPIO37,"GPIO37",false,"uiaDebugGpioStatus",37),
                new StatusBit(this.rectPin38,this.lGPIO38,"GPIO38",false,"uiaDebugGpioStatus",38),
                new StatusBit(this.rectPin39,this.lGPIO39,"GPIO39",false,"uiaDebugGpioStatus",39),
                new StatusBit(this.rectPin40,this.lGPIO40,"GPIO40",false,"uiaDebugGpioStatus",40),
                new StatusBit(this.rectPin41,this.lGPIO41,"GPIO41",false,"uiaDebugGpioStatus",41)
             };
            // Monitor status bits 0 to 4 and 7 of uiStatusWord; bits 5 and 6 have no indicator.
            // All but "SW Linked" use the inverted converter.
            saStatusBits = new StatusBit[] {
                new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0, "Disable Signal", true,"uiStatusWord",0),
                new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1, "PFO 1", true,"uiStatusWord",1),
                new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2, "PFI 1", true,"uiStatusWord",2),
                new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3, "Overload", true,"uiStatusWord",3),
                new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4, "SW Linked", false,"uiStatusWord",4),
                new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7, "OTP B2", true,"uiStatusWord",7)
            };
            // Error bits 0 to 8 of uiErrorIndicator1, all through the inverted converter.
            saErrorBits = new StatusBit[] {
                new StatusBit(this.recTabMonitorErrorBit0, this.lTabMonitorErrorBit0, "AC Vin UV", true,"uiErrorIndicator1",0),
                new StatusBit(this.recTabMonitorErrorBit1, this.lTabMonitorErrorBit1, "AC Vin OV", true,"uiErrorIndicator1",1),
                new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2, "Vout UV", true,"uiErrorIndicator1",2),
                new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3, "Vout OV", true,"uiErrorIndicator1",3),
                new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4, "OCP B1", true,"uiErrorIndicator1",4),
                new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5, "OCP B2", true,"uiErrorIndicator1",5),
                new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6, "AC/DC OCP Prim", true,"uiErrorIndicator1",6),
                new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7, "AC/DC PFC Fail", true,"uiErrorIndicator1",7),
                new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8, "OTP", true,"uiErrorIndicator1",8)
            };
            // Warning bits 0 to 2 of uiWarningIndicator, all through the inverted converter.
            saWarningBits = new StatusBit[] {
                new StatusBit(this.recTabMonitorWarningBit0, this.lTabMonitorWarningBit0, "OCP B1", true,"uiWarningIndicator",0),
                new StatusBit(this.recTabMonitorWarningBit1, this.lTabMonitorWarningBit1, "OCP B2 ", true,"uiWarningIndicator",1),
                new StatusBit(this.recTabMonitorWarningBit2, this.lTabMonitorWarningBit2, "OTP", true,"uiWarningIndicator",2)
            };
            // Sixteen constants, index 0 to 15, each writing its default into its default box.
            // Defaults must fit a ushort (0 to 65535); 50000 for "Vout PWM" does.
            saCalibrationVals = new CalibrationVal[] {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, this.tbTabCalibrationCalibVal0, this.lTabCalibrationCalibVal0, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, this.tbTabCalibrationCalibVal1, this.lTabCalibrationCalibVal1, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, this.tbTabCalibrationCalibVal2, this.lTabCalibrationCalibVal2, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, this.tbTabCalibrationCalibVal3, this.lTabCalibrationCalibVal3, "Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, this.tbTabCalibrationCalibVal4, this.lTabCalibrationCalibVal4, "Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, this.tbTabCalibrationCalibVal5, this.lTabCalibrationCalibVal5, "Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, this.tbTabCalibrationCalibVal6, this.lTabCalibrationCalibVal6, "Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, this.tbTabCalibrationCalibVal7, this.lTabCalibrationCalibVal7, "Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, this.tbTabCalibrationCalibVal8, this.lTabCalibrationCalibVal8, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, this.tbTabCalibrationCalibVal9, this.lTabCalibrationCalibVal9, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, this.tbTabCalibrationCalibVal10, this.lTabCalibrationCalibVal10, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, this.tbTabCalibrationCalibVal11, this.lTabCalibrationCalibVal11, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, this.tbTabCalibrationCalibVal12, this.lTabCalibrationCalibVal12, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, this.tbTabCalibrationCalibVal13, this.lTabCalibrationCalibVal13, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 26555, this.tbTabCalibrationCalibVal14, this.lTabCalibrationCalibVal14, "Vout Set Gain2"),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 115, this.tbTabCalibrationCalibVal15, this.lTabCalibrationCalibVal15, "Vout Set Offset2")
            };
            // A second indicator for bit 62 of uiaDebugStatusWords, so the same bit lights both
            // the debug grid and this rectangle.
            saCalibrationStatusBits = new StatusBit[]{
              new StatusBit(this.recTabDebugStatusBitDebug, this.lTabDebugStatusBitDebug, "Calibration Mode Enabled", false,"uiaDebugStatusWords",62),
            };
            // Twelve monitor values whose names come from device.saMonitorReadBackValues by
            // position. The last entry takes index 13, so device indices 11 and 12 are not
            // offered, and positions past 10 do not equal device indices.
            saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(this.tbTabMonitorVinL1, this.lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1", device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(this.tbTabMonitorVinL2, this.lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2", device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(this.tbTabMonitorVinL3, this.lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3", device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL1, this.lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1", device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL2, this.lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2", device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(this.tbTabMonitorFreqL3, this.lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3", device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(this.tbTabMonitorTamb, this.lTabMonitorTamb, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(this.tbTabMonitorVout, this.lTabMonitorVout, "Vout [V]", "uiVout", device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(this.tbTabMonitorIoutB1, this.lTabMonitorIoutB1, "Iout B1 [A]", "uiIoutB1", device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(this.tbTabMonitorIoutB2, this.lTabMonitorIoutB2, "Iout B2 [A]", "uiIoutB2", device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(this.tbTabMonitorPout, this.lTabMonitorPout, "Pout [W]", "uiPout", device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(this.tbTabMonitorTsec, this.lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[13].sValName)
            };
            // Each range combo is filled once with "1 min" to "60 min" and starts at index 1. That
            // raises its SelectionChanged, which sets the chart's range to 10 × 60 = 600.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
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

            // Item 0 is "Off", followed by each sValueName in saReadBackValues order. The
            // selection handlers undo that order by subtracting one.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting index 0 raises the selection handler, which calls SetChartSeriesSource
                // with source −1 and false, so each chart starts switched off.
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
            // The device information text is fetched from the device each time the control loads.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();            
            // The calibration subcontrol gets this control and sits in row 1, column 1 of the
            // Calibration grid, below the button row. It is created only on the first Loaded.
            if (calib != null) return;
            calib = new ucCalibration_LORVOVEL_01(this);
            System.Windows.Controls.Grid.SetColumn(calib, 1);
            System.Windows.Controls.Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {

        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// ResetAddress is sent only after the user answers Yes. The displayed address box is left
        /// unchanged.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws on empty text, non-digits or values above 65535. The catch turns
        /// any such failure, and any exception from SetAddress itself, into the same prompt.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // The displayed address changes only after SetAddress returns. This assignment
                // runs tbtabInfoAddr_TextChanged, which converts with Convert.ToByte. An address
                // of 300 therefore passes SetAddress, but the conversion in that handler throws
                // and is swallowed.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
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
        /// Keeps the device's GUI-side address in step with the box. Text that is not a number from
        /// 0 to 255 throws in Convert.ToByte and is ignored, so SetAddressForGUI is not called for
        /// it.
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
        /// A save dialog is used so that a new file name can be chosen. File.Create makes the file,
        /// emptying it if it already existed, and the stream is closed at once so the file is not
        /// left open.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog openFileDialog = new SaveFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            bool? bLogFileDialogResult = openFileDialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (bLogFileDialogResult == true)
            {
                try
                {
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A second existence check after creation: only a path that exists ends up in
                // tbTabInfoLogFile, which btnTabInfoEnableLog_Click checks again.
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                tbTabInfoLogFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The button caption is the state: "Enable Log" means logging is off. Enabling needs an
        /// existing file and locks the path box and the Browse button until logging is disabled.
        /// ReadBackEnable also disables this button while endless reading runs.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (((string)btnTabInfoEnableLog.Content) == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    // Logging is always started with the "CSV" format string, whatever extension
                    // the dialog chose.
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
                    return;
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

        /// <summary>
        /// Broadcast is turned off and serial communication is enabled before ReadBackEnable starts
        /// or stops reading.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_LORVOVEL_01.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Items that convert to a number become the read interval, and the three chart series
        /// lengths are applied again. Items that do not convert land in the catch. The first list
        /// entry sets interval 0 and disables the custom box. The last entry sets interval 0 and
        /// enables tbTabMonitorCustomReadInterval, whose value ReadBackEnable then uses.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // The Debug combo mirrors this choice, and its handler copies the item back. The
                // same item is already selected, so no further SelectionChanged follows and the
                // pair does not loop.
                this.cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch //not a number
            {
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                    //read just once
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() ==device.sReadIntervals[(device.sReadIntervals.Length - 1)])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }

            }
            // The mirror is applied again after the catch path, so non-numeric choices also reach
            // the Debug combo. There they set ulReadInterval to 0 and clear bReadEndless.
            this.cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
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
        /// ClearErrors is sent only after Yes; the prompt says it applies to all connected devices.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
           
        }

        /// <summary>
        /// Checking the box fills the port combo from COMport.GetPortNames and preselects the first
        /// port if any exist. It also sets device.bEnable2ndCOM and enables the connect button.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked == true)
            {
                this.cbTabMonitor2ndCOM.IsEnabled = true;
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
        /// The button toggles the second port and copies the first port's baud rate. The caption
        /// becomes "Disconnect" only when connect() returns true, so after a failed connect the
        /// button still offers "Connect".
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
            {
                COMport2.PortName = this.cbTabMonitor2ndCOM.Text;
                COMport2.BaudRate = COMport.BaudRate;
                if (COMport2.connect() == true)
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
        /// Unchecking turns the second port off for the device and closes it if it is still
        /// connected. The caption goes back to "Connect" so the next enable starts from there.
        /// </summary>
        private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndCOMport.IsChecked == false)
            {
                this.cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                this.btnTabMonitoConnect2ndCOM.IsEnabled = false;
                if (COMport2.Connected == true)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// Saves the current inhibit, standby and 2/3 phase state to EEPROM after confirmation. The
        /// Debug tab's Save Config button does the same.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?"+Environment.NewLine+"Next device start-up will follow this settings." ,"Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }

        }

        /// <summary>
        /// Selection index 0 is Off; index n shows saReadBackValues[n − 1]. For example, index 8
        /// picks Vout, so "Vout [V]" becomes the Y title. The X axis restarts at 0 and runs to the
        /// current range, and the Y maximum starts at 10, which UpdateChart1Axis then widens.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0) //0 is Off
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
                // For Off, the source is −1 with the flag false. Only the Y title is cleared here;
                // the axis limits stay as they were.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1, for chart number 2, whose line series draws from
        /// saChartSeries[1].
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0) //0 is Off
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
        /// Same steps as chart 1, for chart number 3, whose line series draws from
        /// saChartSeries[2].
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0) //0 is Off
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
        /// The combo index picks a minute string, which is multiplied by 60: "30" gives 1800. The X
        /// maximum moves to the current minimum plus that span, so a window that has already
        /// scrolled keeps its start. The device series length follows the new span.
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

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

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
        /// Opens one existing .hex file and parses it into a new Bootloader_LORVOVEL_01_Broadcast,
        /// which is assigned to device.BootloaderBroadcast and replaces any earlier one. The parse
        /// log or a failure note goes to the upload log box.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // "Opening file..." is written to the log even when the dialog is cancelled; nothing
            // else happens in that case.
            bool? result = openFileDialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader = new Bootloader_LORVOVEL_01();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(openFileDialog.FileName, out string sParsingLog))
                    {
                        this.tbTabUploadBrowse.Text = openFileDialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sParsingLog);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    device.BootloaderBroadcast = new Bootloader_LORVOVEL_01_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // tbTabUploadBrowse shows the path only after OpenHexFile succeeds. On
                    // failure, the new bootloader object still replaces the old one.
                    if (device.BootloaderBroadcast.OpenHexFile(openFileDialog.FileName, out string sParsingLog))
                    {
                        this.tbTabUploadBrowse.Text = openFileDialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sParsingLog);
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
        /// Upload needs a non-empty upload list. Communication stops on every device in
        /// DeviceManager.DevList and the shared transmit buffer is reset. The thread then sleeps
        /// 100 ms, which blocks the UI. Broadcast is turned on again, as Browse and RunUpload do,
        /// in case Monitor Read turned it off since, and the log box, progress bar and break
        /// button go to the broadcast bootloader Browse created before RunUpload.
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
                        SerialCom_LORVOVEL_01.ResetTxBuffer();
                    }
                    System.Threading.Thread.Sleep(100);
                    device.bBroadCastEnabled = true;
                    if (device.bBroadCastEnabled == false)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = this.btnBreakUpload;
                    }
                    else
                    {
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = this.btnBreakUpload;
                    }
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

        /// <summary>
        /// Breaks the bootloader that matches the current mode, then returns to single-device mode
        /// only when a single-device bootloader exists.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (device.bBroadCastEnabled == false)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// The checkbox state is written straight to device.bBroadCastEnabled. Browse, Upload and
        /// Break set it to true again themselves.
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
        /// The wait cursor is shown for the duration of the ReadEeprom call and set back to the
        /// arrow afterwards.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Passes true when rbTabEepromWriteToCustomerOnly is checked and false otherwise. The
            // result decides between the success and the invalid-data message.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value) == true)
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
        /// Turns a double-click on a row into an edit dialog for that EEPROM byte. Clicks that hit
        /// no item container, such as on a header or empty space, return early.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)   //https://msdn.microsoft.com/en-us/library/system.windows.controls.listboxitem.mousedoubleclick(v=vs.85).aspx
        {
            // Get the ListBox and the item that was clicked
            var lb = sender as ItemsControl;
            var orgSource = e.OriginalSource as DependencyObject;
            if ((lb == null) || (orgSource == null))
            {
                return; // didn't the click on an item
            }

            var item = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if ((item == null) || (item == DependencyProperty.UnsetValue))
            {
                return; // didn't the click on an item
            }

            // The selected index is the EEPROM address: row n edits
            // device.EepromData.EepromContent[n]. A negative index, meaning nothing selected,
            // opens no dialog.
            if ((lb.ItemContainerGenerator.ItemFromContainer(item) != null) && ((short)lvTabEepromEepromData.SelectedIndex > -1))
            {
                short sEepromAddr = (short)lvTabEepromEepromData.SelectedIndex;
                lvTabEepromEepromData.SelectedIndex = -1;   //workaround to not allow selecting a line in list view; in this application row changeing is disabled.
                // The dialog starts with the byte's address string and its decimal, hex and ASCII
                // strings. Only the decimal box is read back when it closes with true.
                winEepromDataChange winChangeVal = new winEepromDataChange(device.EepromData.EepromContent[sEepromAddr].sAddress,
                                                                  device.EepromData.EepromContent[sEepromAddr].sValDec,
                                                                  device.EepromData.EepromContent[sEepromAddr].sValHex,
                                                                  device.EepromData.EepromContent[sEepromAddr].sValAscii);

                winChangeVal.Left = Mouse.GetPosition((Window)Application.Current.MainWindow).X;   //koordinate odnose na gornji levi coze aplikacije
                winChangeVal.Top = Mouse.GetPosition((Window)Application.Current.MainWindow).Y;
                if (winChangeVal.ShowDialog() == true)
                {
                    // tbDec must hold 0 to 255 for Convert.ToByte; other text shows a warning.
                    try
                    {
                        device.UpdateEepromData(Convert.ToByte(winChangeVal.tbDec.Text), (byte)sEepromAddr);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates or empties the chosen CSV file and checks that it exists, then lets
        /// ExportEepromTable write it. A false result shows the same format advice as import.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog openFileDialog = new SaveFileDialog();
            openFileDialog.Title = "Save file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            bool? bLogFileDialogResult = openFileDialog.ShowDialog();
            if (bLogFileDialogResult == true)
            {
                try
                {
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (device.ExportEepromTable(openFileDialog.FileName) == true)
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !"+Environment.NewLine+
                        " - Check if file is not used by another process"+Environment.NewLine+
                        " - Check CSV file format " + Environment.NewLine +
                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                        " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The file must already exist, and the table is reloaded from it only after Yes.
        /// ImportEepromTable reports success or failure through its bool.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            bool? bLogFileDialogResult = openFileDialog.ShowDialog();
            if (bLogFileDialogResult == true)
            {
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDialog.FileName) == true)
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

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Constants are sent in index order. All text boxes are converted first; if one fails
        /// Convert.ToUInt16, the error is shown and nothing is sent.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each uiDefaultValue with its index 0 to 15. Nothing is parsed from the value or
        /// default boxes, so this cannot fail on bad text.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The caption follows the bool returned by EnableCalibrationMode: true shows "Disable
        /// Calibration Mode", false shows "Enable Calibration Mode".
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
        /// Writes constant 0 from its box. The handlers for constants 1 to 15 below do the same
        /// with their own index and box. Text that is not a number from 0 to 65535 shows the error,
        /// and nothing is sent.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(this.tbTabCalibrationCalibVal0.Text));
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
                device.WriteCalibrationConst(1, Convert.ToUInt16(this.tbTabCalibrationCalibVal1.Text));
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
                device.WriteCalibrationConst(2, Convert.ToUInt16(this.tbTabCalibrationCalibVal2.Text));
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
                device.WriteCalibrationConst(3, Convert.ToUInt16(this.tbTabCalibrationCalibVal3.Text));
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
                device.WriteCalibrationConst(4, Convert.ToUInt16(this.tbTabCalibrationCalibVal4.Text));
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
                device.WriteCalibrationConst(5, Convert.ToUInt16(this.tbTabCalibrationCalibVal5.Text));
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
                device.WriteCalibrationConst(6, Convert.ToUInt16(this.tbTabCalibrationCalibVal6.Text));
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
                device.WriteCalibrationConst(7, Convert.ToUInt16(this.tbTabCalibrationCalibVal7.Text));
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
                device.WriteCalibrationConst(8, Convert.ToUInt16(this.tbTabCalibrationCalibVal8.Text));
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
                device.WriteCalibrationConst(9, Convert.ToUInt16(this.tbTabCalibrationCalibVal9.Text));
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
                device.WriteCalibrationConst(10, Convert.ToUInt16(this.tbTabCalibrationCalibVal10.Text));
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
                device.WriteCalibrationConst(11, Convert.ToUInt16(this.tbTabCalibrationCalibVal11.Text));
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
                device.WriteCalibrationConst(12, Convert.ToUInt16(this.tbTabCalibrationCalibVal12.Text));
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
                device.WriteCalibrationConst(13, Convert.ToUInt16(this.tbTabCalibrationCalibVal13.Text));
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
                device.WriteCalibrationConst(14, Convert.ToUInt16(this.tbTabCalibrationCalibVal14.Text));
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
                device.WriteCalibrationConst(15, Convert.ToUInt16(this.tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// ClearEeprom runs without a confirmation prompt; the button is hidden without a master
        /// license.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value) == false)
                {
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unlike the Monitor handler, this sets device.ulReadInterval directly and leaves the
        /// series lengths alone. A non-numeric item sets the interval to 0 and turns endless
        /// reading off.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.ulReadInterval = (Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem));
                this.cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;

            }
            catch //not a number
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
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }
        /// <summary>
        /// Sets the debug button caption from setDebugFlag only on the first call, while
        /// btnAlowDebugFirstStart is still false. The flag is then set, so later reads keep the
        /// caption that btnTabDebugAllow_Click maintains. The caption shows the current state:
        /// "Debug Enable" when setDebugFlag is true.
        /// </summary>
        private void setDebugEnableButton()
        {
            if (device.DevReadBackData.btnAlowDebugFirstStart == false)
            {
                if (device.DevReadBackData.setDebugFlag == true)
                {
                    btnDebugEnableAllow.Content = "Debug Enable";
                }
                else
                {
                    btnDebugEnableAllow.Content = "Debug Disable";
                }
            }
            device.DevReadBackData.btnAlowDebugFirstStart = true;
        }
        /// <summary>
        /// Reading starts or stops first, and then the debug caption is initialised, once, from the
        /// read-back flag.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
            setDebugEnableButton();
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
        /// Each of rectangles 32 to 47 in the debug grid sends its own bit number to
        /// ChangeStatusWordBit when clicked. No other status bit has a click handler here.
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
        /// Reads the Monitor tab's voltage box and save checkbox, parsed with Convert.ToUInt16:
        /// "24" is sent as 24, while "24.5" throws and shows the warning.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(this.tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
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
        /// Toggles continuous reading, using the button captions as state. If either read button
        /// says "Read", reading starts; otherwise, if either says "Stop", it stops. Both buttons
        /// always receive the same caption, so the Monitor and Debug tabs stay in step.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bInterval = false;
            if (((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read"))
            {
                // The custom box is enabled only after the last interval entry was chosen. Its
                // text is taken in whole numbers and multiplied by 1000, so "5" gives 5000. Bad
                // text shows a warning and leads to the non-endless branch below.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bInterval = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        bInterval = false;
                    }
                }
                else
                {
                    try
                    {
                        // Otherwise the combo text is used as it is. Text that is not a number
                        // leaves bInterval false without a message.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bInterval = true;
                    }
                    catch
                    {
                        bInterval = false;
                    }
                }


                // With a valid interval, reading becomes endless and both buttons show "Stop". The
                // series lengths are refreshed from the chart ranges, and log enabling is locked
                // until reading stops.
                if (bInterval)
                {
                    this.cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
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
                    // Without an interval, the device gets interval 0 and non-endless reading, the
                    // captions become "Read", and the read-back bindings are cleared before
                    // ReadDeviceData runs.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    //reset bindings:
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData is called in both branches. A false return is reported as a
                // disconnected utility, and the captions and the log button are restored.
                if (device.ReadDeviceData() == false)   //starts reading back values in separate thread started
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                    return;
                }
            }
            else if (((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop"))
            {
                // Stopping calls ReadDeviceDataStop and releases the log button. The interval and
                // bReadEndless are left as they were.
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
        /// Set2Phase is sent only after Yes. The prompt says that Save Config and a PSU restart are
        /// needed before the new mode applies.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        private void SetOVP()
        {
            device.SetOVP();
        }

        /// <summary>
        /// The index is set at once and again through the dispatcher at Render priority. The second
        /// assignment runs after any queued work of higher priority, so bIdx is applied again just
        /// before rendering.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>tcDeviceControlTabs.SelectedIndex = bIdx), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        /// <summary>
        /// With no tab selected, SelectedIndex is −1, and the byte cast turns it into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)(this.tcDeviceControlTabs.SelectedIndex);
        }

        /// <summary>
        /// Invoke blocks until the empty delegate runs at Background priority. Input and render
        /// work rank higher, so those queued items are processed first, which lets the UI update in
        /// the middle of a long operation on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        /// <summary>
        /// Slides and grows chart 1's axes. X: once uiCount passes the maximum, the window ends at
        /// uiCount and starts one range earlier, so with "10 min" (600) a count of 601 shows 1 to
        /// 601. Y: the maximum only grows, to 1.2 × uiMaxVal when uiMaxVal exceeds it; 50 against a
        /// maximum of 10 gives 60.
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
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same logic as UpdateChart1Axis, for chart 2 and its own range combo.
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
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same logic as UpdateChart1Axis, for chart 3 and its own range combo.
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
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Setting Maximum to null returns the chart's Y axis to automatic scaling, clearing any
        /// value set by the selection handler or UpdateChart1Axis.
        /// </summary>
        public void Chart1Init()
        {
            (((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis as LinearAxis).Maximum = null; //reset chart Y max axis value on init
        }

        public void Chart2Init()
        {
            (((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis as LinearAxis).Maximum = null; //reset chart Y max axis value on init
        }
        
        public void Chart3Init()
        {
            (((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis as LinearAxis).Maximum = null; //reset chart Y max axis value on init
        }

        /// <summary>
        /// new_line 1, the value of upLabelLog.eConsole, ends the text with a newline; any other
        /// value appends the text as it is. The box scrolls to the end after every append.
        /// </summary>
        public void UpdateStatusLog(string text, ushort new_line)
        {
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// Sets the upload progress bar directly. The ProgressBar coerces values outside its
        /// minimum-to-maximum range.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }

        private void btnGPIOsRead_Click(object sender, RoutedEventArgs e)
        {
            device.ReadGPIOData();
        }

        /// <summary>
        /// A pin is set only while the device reports debug mode. The pin (0 to 41) and the value
        /// (0 or 1) come from the combos filled in Loaded. Focus then moves to the debug button in
        /// both cases.
        /// </summary>
        private void btnGPIOsSet_Click(object sender, RoutedEventArgs e)
        {
            if (device.ReturnBoolDebugStatusInfo())
            {
                device.ChangeGpioPinValue(Convert.ToUInt16(cbGpioPin.SelectedValue), Convert.ToUInt16(cbGpioValue.SelectedValue));
            }
            else
            {
                MessageBox.Show("Do enable debug mode","Debug mode is not enabled !",MessageBoxButton.OK,MessageBoxImage.Hand);
            }
            this.btnDebugEnableAllow.Focus();
        }

        /// <summary>
        /// Toggles debug mode from the caption and setDebugFlag together. Flag false with "Debug
        /// Disable" enables it, and flag true with "Debug Enable" disables it. If the two disagree,
        /// nothing is sent. When no endless read is running, all data is read before and after. The
        /// UI thread sleeps 750 ms between the command and the second read.
        /// </summary>
        private void btnTabDebugAllow_Click(object sender, RoutedEventArgs e)
        {
            if (device.bReadEndless == false)
            {
                device.ReadAllData();
            }
            string buttonContent = (string)btnDebugEnableAllow.Content;
            if (device.DevReadBackData.setDebugFlag == false && (string)buttonContent == "Debug Disable")
            {
                device.DevReadBackData.setDebugFlag = true;
                device.EnableDebugMode(device.DevReadBackData.setDebugFlag);
                btnDebugEnableAllow.Content = "Debug Enable";

            }
            else if (device.DevReadBackData.setDebugFlag == true && (string)buttonContent == "Debug Enable")
            {
                device.DevReadBackData.setDebugFlag = false;
                device.EnableDebugMode(device.DevReadBackData.setDebugFlag);
                btnDebugEnableAllow.Content = "Debug Disable";
            }
            Thread.Sleep(750);
            if (device.bReadEndless == false)
            {
                device.ReadAllData();
            }

        }
        /// <summary>
        /// Builds 22 GPIO indicators at run time through Deisgner and adds them to testGrid. Each
        /// click starts a new saDynGpioStatusBits and adds another 22 rectangles and labels to the
        /// grid, next to any added earlier.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            Deisgner newDesigner = new Deisgner();

            saDynGpioStatusBits = new StatusBit[0];
            for (int i = 0; i < 22; i++)
            {
                System.Windows.Shapes.Rectangle rect = newDesigner.SetRectanglePosition(newDesigner.NewRectangle(15, 15, "rectGPIO" + i.ToString()), 10, 15, 1, 1.5 * i);
                Label label = newDesigner.SetLabelPosition(newDesigner.NewLabel(80, 25, "labGPIO" + i.ToString()), rect.Width + 1, 1.25, 1, rect.Height * (i));
                // The array grows by one on each pass, so position i receives the i-th pair. The
                // label's Name becomes its caption, and i is the bit of uiaDebugGpioStatus that
                // the pair shows.
                Array.Resize(ref saDynGpioStatusBits, saDynGpioStatusBits.Length + 1);
                saDynGpioStatusBits[i] = new StatusBit(rect, label, label.Name, false, "uiaDebugGpioStatus", (byte)i);
                testGrid.Children.Add(rect);
                testGrid.Children.Add(label);


            }
        }

    
    }
}
