/*
 * Shows one test device in a WPF user control with tabs for info, monitoring with three live
 * charts, debug status bits, an EEPROM table, calibration constants and firmware upload. The
 * four-argument constructor stores the device and hides master-only EEPROM controls. Each Loaded
 * event calls Initialize to point bindings and chart series at the device's data, then fills the
 * combo boxes and builds the StatusBit, ReadBackValue and CalibrationVal arrays that link
 * rectangles, labels and text boxes to bits and properties of that data. Button handlers parse
 * text box input and forward it to device methods, showing a message box when parsing fails. Read
 * or Stop state lives only in the text of two buttons that ReadBackEnable keeps in step, while the
 * chart range fields and the UpdateChartNAxis methods keep each chart's X window at 60 times the
 * selected minutes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Shapes;
using WPFDL;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Linq.Expressions;

namespace JalraRen.TestDev
{
    /// <summary>
    /// Interaction logic for ucDevice_TestDev.xaml
    /// </summary>
    public partial class ucDevice_TestDev : UserControl
    {
      


        #region Private members

        /// <summary>
        /// Links one rectangle and its label to a single bit of a property on the data context.
        /// Constructing it applies the binding to the rectangle's Fill at once, so the struct only
        /// keeps references and does not need to stay alive for the indicator to update. The bound
        /// property name is a relative path with no explicit Source, so it resolves against the
        /// DataContext inherited from tcDeviceControlTabs, which Initialize sets to
        /// device.DevReadBackData.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            /// <summary>
            /// _bLogicInverted picks which converter turns the bit into a brush. _bBitIdx is the
            /// bit position inside the property named by _sBindingSource, and for the 64-bit debug
            /// array it runs from 0 to 63.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                // Each indicator gets its own Binding object, because converter and parameter
                // differ per bit and a Binding cannot be changed once it is in use.
                bind = new Binding();
                if (!_bLogicInverted)
                {
                    // StatusToColor is used for bits where a set bit is the normal case.
                    // StatusToColorInverted is used for error and warning style bits. Both
                    // converters are defined elsewhere and receive the bit index below.
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                // The converter receives the bit index as text. For example, bit 12 is passed as
                // "12", so the converter has to parse it back to a number.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Binding is applied to the rectangle's Fill property. Setting Fill directly later
                // would replace this binding for that rectangle.
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        /// <summary>
        /// Links one monitor text box and its label to a read-back property through a one-way
        /// binding. It also keeps two strings used elsewhere: sValueName fills the chart-selection
        /// combo boxes, and sLabel becomes the chart's Y-axis title when that value is charted.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            /// <summary>
            /// _sValueName comes from the device's own list of monitor values, so the chart combo
            /// shows the device's names while the label shows the text passed here with its unit.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new Binding();
                // Path is relative, like in StatusBit, so the text only updates once the tab
                // control's DataContext holds the read-back data.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// Holds one calibration constant's editable text box, its read-only default text box, the
        /// label and the default value. The default is written as decimal text when the struct is
        /// built. Write Default sends uiDefaultValue and ignores the box, and Write All reads only
        /// tbValue.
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
                // ushort.ToString prints decimal, so a default given as 0x8000 shows as "32768".
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        #endregion Private members

        #region Private methods

    

        #endregion Private methods

        #region Public members

        /// <summary>
        /// Width of each chart's X window, set by the range combo handlers to 60 times the selected
        /// minutes. For example, "10 min" gives 600. These values are passed to
        /// device.SetSeriesLength and used as the axis span. They stay 0 until a range selection
        /// has been made.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Built in the Loaded handler. Every StatusBit array is null until the first Loaded and is
        /// rebuilt, with fresh bindings, on each later Loaded.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        /// <summary>
        /// Entry order defines the chart selection: combo index n (n&gt;0) charts entry n-1. It
        /// also matches device.saMonitorReadBackValues, whose names fill the combo.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Public, with one entry per calibration constant; array position i is the constant index
        /// sent to WriteCalibrationConst and WriteCalibrationConstDefault.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// The parameterless constructor leaves this null. Initialize and the Loaded handler read
        /// it with no null check, so it must be assigned before the control is loaded.
        /// </summary>
        public Device_TestDev device = null;
        /// <summary>
        /// Created once in the Loaded handler and added to the calibration grid; later Loaded
        /// events reuse it.
        /// </summary>
        public ucCalibration_TestDev calib = null;

        /// <summary>
        /// Each entry is parsed with Convert.ToUInt16 wherever it is used, so it must be a whole
        /// number of minutes. The largest, 60, gives 3600 once multiplied by 60, well inside
        /// ushort. An entry above 1092 would wrap when the product is cast to ushort.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[]{"1","10","30","60"};
        #endregion Public members

        #region Events
        #endregion Events
        #region Public methods
        /// <summary>
        /// Builds only the XAML tree. The device field stays null, so this form is only usable
        /// where the field is assigned before Loaded runs.
        /// </summary>
        public ucDevice_TestDev()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="devTCP">Pointer to device.</param>
        /// <param name="sDevName">Device name.</param>
        /// <param name="bDevId">Device identification number.</param>
        /// <param name="bDevAddress">Device address.</param>
        public ucDevice_TestDev(Device_TestDev devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Named elements such as tbtabInfoAddr exist only after InitializeComponent, so it
            // must come before any of the lines below.
            InitializeComponent();
           
            device = devTCP;

            // Shows the device's bus address from the device object rather than the bDevAddress
            // argument.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Only a master licence sees EEPROM write, import and export and the write-target
            // choice; everyone else can only read and clear.
            if (!License.isMasterLicense)
            {
                // Hidden rather than Collapsed, so the EEPROM tab keeps its layout and the
                // remaining buttons do not shift.
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Device data initialization before tcp connection is established.
        /// </summary>
        public void Initialize()
        {
            // Every StatusBit and ReadBackValue binding path is resolved against this object, so
            // the indicators and monitor boxes show its properties once they are built in the
            // Loaded handler.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
            /* Hide the tab headers of the test device */
            tabiInfo.Visibility = Visibility.Collapsed;
            // With all six headers collapsed the user cannot switch tabs by clicking; the page
            // shown is chosen through SelectTab and read back with GetSelectedTab.
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // Removes the tab control's own background so only the page content is drawn.
            tcDeviceControlTabs.Background = null;
            // The EEPROM list view has its own DataContext, separate from the read-back data used
            // by the other tabs.
            lvTabEepromEepromData.DataContext = device.EepromData;
            
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;
            // Selects each of the six tabs once in turn, then returns to the first, so every page
            // has been the selected item at least once before the user sees tab 0.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every Loaded event, not only the first. Initialize and the status and read-back
        /// arrays are redone each time. The Items.Count == 0 checks and the calib == null check
        /// stop the combo items and the calibration sub-control from being added twice.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            /* Load image */
            BitmapImage bimgTestDevice = Device_Template.ReturnImage(Properties.Resources.Device_default);
            // The device picture comes from the project's embedded resources through a shared
            // helper on Device_Template.
            imgTabInfoDeviceImage.Source = bimgTestDevice;

            // Fills the monitor read-interval combo from the device's list only when it is empty.
            // Selecting index 0 right after the first item is added makes the first interval the
            // default, and later passes set the same index again.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }
            // Debug tab has its own interval combo with the same list. The two SelectionChanged
            // handlers copy each other's selection, so both end up showing the same interval.
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            #region Init Debug StatusBits
            // Holds all 64 bits of uiaDebugStatusWords, one entry per index 0 to 63. Bits 0 to 24,
            // 59, 60, 61 and 63 use the inverted converter and the rest use the normal one.
            // Several labels repeat, such as "OT FAIL" at 28 and 38, so the bit index and not the
            // label identifies an entry. Bits 32 to 47 also have click handlers further down that
            // toggle the same index through device.ChangeStatusWordBit.
            saDebugStatusBits = new StatusBit[]{
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary", true,"uiaDebugStatusWords",0),
                new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary", true,"uiaDebugStatusWords",1),
                new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV", true,"uiaDebugStatusWords",2),
                new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV", true,"uiaDebugStatusWords",3),
                new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV", true,"uiaDebugStatusWords",4),
                new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV", true,"uiaDebugStatusWords",5),
                new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV", true,"uiaDebugStatusWords",6),
                new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV",true,"uiaDebugStatusWords",7),
                new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV", true,"uiaDebugStatusWords",8),
                new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV",true,"uiaDebugStatusWords",9),
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true,"uiaDebugStatusWords",10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true,"uiaDebugStatusWords",11),
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true,"uiaDebugStatusWords",12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true,"uiaDebugStatusWords",13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning",true,"uiaDebugStatusWords",14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true,"uiaDebugStatusWords",15),
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary",true,"uiaDebugStatusWords",16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary",true,"uiaDebugStatusWords",17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output",true,"uiaDebugStatusWords",18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV",true,"uiaDebugStatusWords",19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV",true,"uiaDebugStatusWords",20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error",true,"uiaDebugStatusWords",21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning",true,"uiaDebugStatusWords",22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By",true,"uiaDebugStatusWords",23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin",true,"uiaDebugStatusWords",24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",false,"uiaDebugStatusWords",25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",false,"uiaDebugStatusWords",26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",false,"uiaDebugStatusWords",27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",false,"uiaDebugStatusWords",28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",false,"uiaDebugStatusWords",29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",false,"uiaDebugStatusWords",30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",false,"uiaDebugStatusWords",31),
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH",false,"uiaDebugStatusWords",32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA",false,"uiaDebugStatusWords",33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",false,"uiaDebugStatusWords",34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA",false,"uiaDebugStatusWords",35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ",false,"uiaDebugStatusWords",36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP",false,"uiaDebugStatusWords",37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",false,"uiaDebugStatusWords",38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",false,"uiaDebugStatusWords",39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",false,"uiaDebugStatusWords",40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",false,"uiaDebugStatusWords",41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",false,"uiaDebugStatusWords",42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA",false,"uiaDebugStatusWords",43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA",false,"uiaDebugStatusWords",44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",false,"uiaDebugStatusWords",45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",false,"uiaDebugStatusWords",46),	
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN",false,"uiaDebugStatusWords",47),

                new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48, "High/Low Line",false,"uiaDebugStatusWords",48),
                new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49, "Fan Control Dis",false,"uiaDebugStatusWords",49),
                new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50, "Margin Active",false,"uiaDebugStatusWords",50),
                new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51, "Primary OK",false,"uiaDebugStatusWords",51),
                new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52, "NA",false,"uiaDebugStatusWords",52),
                new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53, "Vout UV Detection En",false,"uiaDebugStatusWords",53),
                new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54, "2Phase Operation",false,"uiaDebugStatusWords",54),	
                new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55, "Vout UV Detection En",false,"uiaDebugStatusWords",55),
                new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56, "SW OV Detection En",false,"uiaDebugStatusWords",56),
                new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57, "Vin SAG detected",false,"uiaDebugStatusWords",57),
                new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58, "Vout in range",false,"uiaDebugStatusWords",58),
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",true,"uiaDebugStatusWords",59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Fail",true,"uiaDebugStatusWords",60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn",true,"uiaDebugStatusWords",61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En",false,"uiaDebugStatusWords",62),	
                new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Fan Fail",true,"uiaDebugStatusWords",63)

            };
            #endregion
            #region Init Status Bits
            // Holds bits 0 to 9 of uiStatusWord on the monitor tab. Only "Present" at bit 4 uses
            // the normal converter, and the other nine use the inverted one.
            saStatusBits = new StatusBit[]{
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ",true,"uiStatusWord",0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ",true,"uiStatusWord",1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable",true,"uiStatusWord",2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW",true,"uiStatusWord",3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present",false,"uiStatusWord",4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW",true,"uiStatusWord",5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy",true,"uiStatusWord",6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase",true,"uiStatusWord",7),
                new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Calib En",true,"uiStatusWord",8),
                new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "No comm",true,"uiStatusWord",9)
            
            };
            #endregion
            #region Init Error Status Bits
            // Holds error bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of uiErrorIndicator2.
            // Bits 0 and 1 of the first word have no indicator. All twelve use the inverted
            // converter.
            saErrorBits = new StatusBit[]{
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ",true,"uiErrorIndicator1",2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ",true,"uiErrorIndicator1",3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV",true,"uiErrorIndicator1",4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV",true,"uiErrorIndicator1",5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current",true,"uiErrorIndicator1",6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp",true,"uiErrorIndicator1",7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Load",true,"uiErrorIndicator1",8),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "OCP Prim",true,"uiErrorIndicator1",9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Fail",true,"uiErrorIndicator1",10),
                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail",true,"uiErrorIndicator2",0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail",true,"uiErrorIndicator2",1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail",true,"uiErrorIndicator2",2)
            };
            #endregion
            #region Init Warning Status Bits
            // Has only four warning indicators, for bits 7, 8, 9 and 11 of uiWarningIndicator, all
            // inverted. Other bits of that word are not shown.
            saWarningBits = new StatusBit[]{
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7,"Over Temp ",true,"uiWarningIndicator",7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Load ",true,"uiWarningIndicator",8),
                new StatusBit(recTabMonitorWarningBit9, lTabMonitorWarningBit9, "Fan Fail ",true,"uiWarningIndicator",9),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ",true,"uiWarningIndicator",11)
            };
            #endregion

            // Defines 18 calibration constants, indexes 0 to 17, each with its default shown in
            // the default box. The array index is the constant number sent to the device by Write
            // All and Write Default. The per-constant Write buttons use the same numbers. Defaults
            // given in hex, such as 0x8000, and in decimal, such as 600, 2500 or 50000, all fit in
            // a ushort.
            saCalibrationVals = new CalibrationVal[]{
                 new CalibrationVal (tbTabCalibrationCalibValDefault0,0x8000,tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0,"Vin L12 Gain"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault1,0x8000,tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1,"Vin L23 Gain"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault2,0x8000,tbTabCalibrationCalibVal2,lTabCalibrationCalibVal2,"Vin L31 Gain"), 
                 new CalibrationVal (tbTabCalibrationCalibValDefault3,   600,tbTabCalibrationCalibVal3,lTabCalibrationCalibVal3,"Pwm Iprim"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault4,0x8000,tbTabCalibrationCalibVal4,lTabCalibrationCalibVal4,"Vout Set Gain1"),      
                 new CalibrationVal (tbTabCalibrationCalibValDefault5,     0,tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5,"Vout Set Offset1"),   
                 new CalibrationVal (tbTabCalibrationCalibValDefault6,0x8000,tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6,"Vint Gain"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault7,     0,tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7,"Vint Offset"),      
                 new CalibrationVal (tbTabCalibrationCalibValDefault8,0x8000,tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8,"Vout Gain"),             
                 new CalibrationVal (tbTabCalibrationCalibValDefault9,     0,tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9,"Vout Offset"), 
                 new CalibrationVal (tbTabCalibrationCalibValDefault10,0x8000,tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10,"Iout Gain"),     
                 new CalibrationVal (tbTabCalibrationCalibValDefault11,    0,tbTabCalibrationCalibVal11,lTabCalibrationCalibVal11,"Iout Offset"),  
                 new CalibrationVal (tbTabCalibrationCalibValDefault12, 2500,tbTabCalibrationCalibVal12,lTabCalibrationCalibVal12,"Iout PWM"),   
                 new CalibrationVal (tbTabCalibrationCalibValDefault13,50000,tbTabCalibrationCalibVal13,lTabCalibrationCalibVal13,"Vout PWM"),     
                 new CalibrationVal (tbTabCalibrationCalibValDefault14,0x8000,tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14,"Vout Set Gain2"),  
                 new CalibrationVal (tbTabCalibrationCalibValDefault15,    0,tbTabCalibrationCalibVal15,lTabCalibrationCalibVal15,"Vout Set Offset2"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault16,0x8000,tbTabCalibrationCalibVal16,lTabCalibrationCalibVal16,"Vmargin Gain"),
                 new CalibrationVal (tbTabCalibrationCalibValDefault17,0x0000,tbTabCalibrationCalibVal17,lTabCalibrationCalibVal17,"Vmargin Offset")

            };
            #region Init Calibration Status Bits
            // Has a single indicator on the calibration tab. It reads bit 62 of
            // uiaDebugStatusWords, the same bit the debug tab labels "Calibr Mode En", so both
            // show the same state.
            saCalibrationStatusBits = new StatusBit[]{
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0,"Calibr Mode Enabled",false,"uiaDebugStatusWords",62)
            };
            #endregion
            // Holds 14 monitor values. Entry i takes its chart name from
            // device.saMonitorReadBackValues[i], so the device list must hold at least 14 entries
            // in the same order or this throws. For example, entry 7 binds tbTabMonitorVout to
            // "uiVout" and its chart name is the device's eighth value name.
            saReadBackValues = new ReadBackValue[]
            { 
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1,"VinL12 [Vac]","uiVinL1",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2,"VinL23 [Vac]","uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3,"VinL31 [Vac]","uiVinL3",device.saMonitorReadBackValues[2].sValName),
                
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1,"FreqL12 [Hz]","uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2,"FreqL23 [Hz]","uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3,"FreqL31 [Hz]","uiFreqL3",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb,"Tamb [degC]","uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout,"Vout [V]","uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout,"Iout [A]","uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout,"Pout [W]","uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint,"Vint [V]","uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref,"Vref [mV]","uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec,"Tsec [degC]","uiTsec",device.saMonitorReadBackValues[12].sValName),
                new ReadBackValue(tbTabMonitorFanSpeed, lTabMonitorFanSpeed,"Fan [rpm]","uiFanSpeedRpm",device.saMonitorReadBackValues[13].sValName)
            
            };

            #region Init Monitor Tab - Set chart combo boxes
            //Chart X axis range selection
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Items read "1 min", "10 min", "30 min" and "60 min". The range handlers look up
                // the number by SelectedIndex in sAxisXRangeInMinutes and do not parse this text.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 makes "10 min" the default, so the range handler sets uiChart1AxisXRange
                // to 600.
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

            //Charts selection
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" takes index 0, which shifts every value by one. The chart handlers
                // subtract 1 to get the saReadBackValues index, and index 0 turns the chart off.
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Starting at "Off" means no chart draws a series until the user picks a value.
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
            #endregion
            
            // The info tab shows whatever text the device builds about itself, read once per
            // Loaded.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration sub-control goes into column 1, row 1 of the calibration grid, next
            // to the canvas of constant rows. It is created only on the first Loaded.
            if (calib == null)
            {
                // The sub-control receives this control as its constructor argument and sits in
                // column 1, row 1 of gTabCalibration.
                calib = new ucCalibration_TestDev(this);
                Grid.SetColumn(calib, 1);
                Grid.SetRow(calib, 1);
                gTabCalibration.Children.Add(calib);
            }
            // Runs last, after the interval combos have been filled and given their first
            // selection.
            device.UpdateReadInterval();
        }


        public void UpdateDebugStatusWords(byte[] baStatus)
        { 
         
        }

        #region Device Info & Update events that are valid for Initial firmware download
        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Browse button click event, to search for firmware directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Receives the text that OpenHexFile returns through its out parameter. It is appended
            // to the log only when parsing succeeds.
            string path = "";

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Open file";
            openFileDialog1.Multiselect = false;
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // ShowDialog returns true only when the user confirms a file. Cancel or close gives
            // false, and the block below is skipped.
            bool? dialogResult = openFileDialog1.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            // Broadcast is switched off before the check below, so the Bootloader branch is the
            // one that runs.
            device.bBroadCastEnabled = false;
            if (dialogResult == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    // A new Bootloader replaces any earlier one on every confirmed browse. The
                    // Upload and Break handlers use device.Bootloader, so they rely on the
                    // instance created here.
                    device.Bootloader = new Bootloader_TestDev();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog1.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // The bootloader parses the hex file itself. True leaves the file name in
                    // tbTabUploadBrowse and the parse text in the log. False logs a failure and
                    // shows an error box, and the new Bootloader stays assigned without a loaded
                    // image.
                    if (device.Bootloader.OpenHexFile(openFileDialog1.FileName, out path))
                    {
                        tbTabUploadBrowse.Text = openFileDialog1.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(path);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {

                }
            }
        }



        /// <summary>
        /// Upload event selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // After the user confirms, the upload goes in order: stop communication on every
            // device in DeviceManager.DevList, clear the shared serial transmit buffer, wait 100
            // ms, re-enable only this device, hand the UI controls to the bootloader, then start
            // the upload at this device's address.
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    // ResetTxBuffer is static on SerialCom_TestDev and is called once per device
                    // in the list. After the loop the shared buffer holds nothing queued by any
                    // device.
                    SerialCom_TestDev.ResetTxBuffer();
                }
                // Blocks the UI thread for 100 ms between stopping communication and re-enabling
                // this device.
                Thread.Sleep(100);
                device.EnableCommunication();
                device.bBroadCastEnabled = false;
                if (!device.bBroadCastEnabled)
                {
                    // Log box, progress bar and break button must be assigned before StartFWUpload
                    // so the bootloader has controls to report to from the start.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
                else
                {

                }
            }
        }
        /// <summary>
        /// Clears upload status text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }
        /// <summary>
        /// Break upload event selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // Broadcast is cleared by Browse and Upload, so after either of them this branch asks
            // the current Bootloader to break the upload. The flag is cleared again afterwards
            // whichever branch ran.
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {

            }
            device.bBroadCastEnabled = false;
        }
        #endregion
        #region Device Info & Update events that are valid for Initial firmware functionality

        /// <summary>
        /// Each click handler for debug bits 32 to 47 passes its own bit index, matching the
        /// saDebugStatusWords entry that draws that rectangle. The display changes only when new
        /// read-back data arrives.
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
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the whole application while ReadEeprom runs on the UI thread.
            // The cursor is then forced to Arrow.
            Mouse.OverrideCursor = Cursors.Wait;
            
                device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;

        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            
            // Checked customer-only radio passes true. Otherwise false is passed, which matches
            // the internal-and-customer choice. The returned bool only selects which message is
            // shown.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !",Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
 	
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// On the debug tab, picking an interval copies it to the monitor combo. The monitor
        /// handler copies back, and setting SelectedItem to the item already selected raises no
        /// further event, so the pair settles after one round. If the item cannot be converted, the
        /// interval becomes 0 and endless reading stops.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 on the selected object. A null selection yields 0, and an item
                // that is not a whole number between 0 and 65535 throws into the catch.
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch 
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        /// <summary>
        /// Applies standby to every connected power supply through the device, not just this one.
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
             // Uses the same toggle as the monitor tab's Read button, so starting on one tab also
             // switches the other tab's button to "Stop".
             ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is only sent after the user confirms with Yes. The question text says it
            // applies to all connected devices.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", 
                                "Clear Errors", 
                                MessageBoxButton.YesNo, 
                                MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
            
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Accepts only whole numbers from 0 to 65535. Negative, larger, decimal or empty
                // text throws and shows the message without sending anything.
                device.SetFanSpeed(Convert.ToUInt16(tbTabDebugSetFanSpeed.Text));
            }
            catch
            {
                MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            // Monitor and debug tabs both have a Disable Fan button, and both make the same device
            // call.
            device.DisableFan();
           

        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        #endregion

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // Reads every calibration constant from the device. This handler does not write the
            // results into the text boxes.
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // All text boxes are converted first; one that does not parse shows the error and
            // nothing is written.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length;i++)
            {
                // Sends constants in index order 0 to 17, one call each, and only after all 18
                // boxes have parsed.
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);

            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Sends a single command to store the calibration constants in EEPROM. It does not
            // read the text boxes, so it saves whatever the device holds at that moment.
            device.WriteCalibrationConstToEeprom();

        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // Sends the built-in default for every constant, indexes 0 to 17, and ignores the text
            // in both the value and the default boxes.
            for (int i = 0; i < saCalibrationVals.Length;i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));

            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The returned bool sets the button text: true means the mode is now on, so the button
            // offers to disable it; false offers to enable it.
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
        /// Writes constant 0, "Vin L23 Gain"'s neighbour "Vin L12 Gain", from its own text box.
        /// Each per-constant handler below follows this pattern: parse its box as 0 to 65535 and,
        /// on failure, show an error and send nothing.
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

        /// <summary>
        /// Writes constant 1, "Vin L23 Gain", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 2, "Vin L31 Gain", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 3, "Pwm Iprim", whose default is 600.
        /// </summary>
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

        /// <summary>
        /// Writes constant 4, "Vout Set Gain1", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 5, "Vout Set Offset1", whose default is 0. Offsets are still parsed as
        /// unsigned, so negative text is rejected.
        /// </summary>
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

        /// <summary>
        /// Writes constant 6, "Vint Gain", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 7, "Vint Offset", whose default is 0.
        /// </summary>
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

        /// <summary>
        /// Writes constant 8, "Vout Gain", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 9, "Vout Offset", whose default is 0.
        /// </summary>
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

        /// <summary>
        /// Writes constant 10, "Iout Gain", whose default is 32768.
        /// </summary>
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

        /// <summary>
        /// Writes constant 11, "Iout Offset", whose default is 0.
        /// </summary>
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

        /// <summary>
        /// Writes constant 12, "Iout PWM", whose default is 2500.
        /// </summary>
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

        /// <summary>
        /// Writes constant 13, "Vout PWM", whose default is 50000, close to the ushort limit of
        /// 65535.
        /// </summary>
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

        /// <summary>
        /// Writes constant 14, "Vout Set Gain2", whose default is 32768.
        /// </summary>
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
        /// Writes constant 15, "Vout Set Offset2", whose default is 0.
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
        /// Writes constant 16, "Vmargin Gain", whose default is 32768.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(16, Convert.ToUInt16(tbTabCalibrationCalibVal16.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes constant 17, "Vmargin Offset", the last index in saCalibrationVals. Its default
        /// is 0.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(17, Convert.ToUInt16(tbTabCalibrationCalibVal17.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            } 
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the device EEPROM with a single click and no confirmation dialog.
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Monitor-tab setpoint. It is copied into the debug tab's voltage box only after
                // SetOutputVoltage returns, so a parse failure leaves both boxes as they were.
                device.SetOutputVoltage(Convert.ToDouble(tbSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the debug Read button, this one first clears the broadcast flag and
            // re-enables serial communication, which Upload may have stopped, before toggling
            // reading.
            device.bBroadCastEnabled = false;
            SerialCom_TestDev.EnableSerialCom(true);

            ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same interval sync as the debug handler. After that it reapplies each chart's
                // current X range to its series with SetSeriesLength.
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
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?",
                                "Clear Errors",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        { 
        }

        /// <summary>
        /// Toggles continuous reading. The state is the text "Read" or "Stop" on the monitor and
        /// debug Read buttons, and both are always set together. Starting disables log enabling, so
        /// a log file can only be switched on or off while reading is stopped.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read"
                || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    // Copies the monitor interval text to the debug combo, then parses it. Empty
                    // text throws, which resets the interval, clears endless reading, puts the
                    // buttons back to "Read" and clears the bound data.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // Each chart's series length is set from its current X range before reading
                    // starts. A range of 0 means that chart's range combo has not fired yet.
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
                // Runs after the try/catch even if that block failed. A false result is treated as
                // no connection: the buttons return to "Read" and log enabling comes back.
                if (!device.ReadDeviceData())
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
            else if ((string)btnTabMonitorRead.Content == "Stop"
                    || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stop is only reached when neither button reads "Read". Any other button text
                // leaves the state unchanged.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";

                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        /// <summary>
        /// The bool from SetStandBy does not change anything on screen. The same holds for Inhibit
        /// and SetOVP below.
        /// </summary>
        private void StandBy()
        {
            if (device.SetStandBy())
            {
               
            }
            else
            {
                
            }
        }
        
        
        private void Inhibit()
        {
            if (device.SetInhibit())
            {
                
            }
            else
            {
                
            }
        }
        private void Set2Phase()
        {
            // Needs a Yes before anything is sent. The dialog tells the user the new mode only
            // takes effect after Save Config and a restart.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine
                            + "To apply new operation mode click on Save Config and restart of PSU is needed !",
                            "Operation Mode",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                    if (device.Set2Phase())
                    {
               
                    }
                    else
                    {
                
                    }
            }
        }
        private void SetOVP()
        {
            if (device.SetOVP())
            {
               
            }
            else
            {
               
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that is not a whole number from 0 to 255 is ignored, and the GUI address
                // stays at its previous value. Each keystroke that forms a valid byte updates it.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the index now and again at Render priority. The queued assignment runs after any
        /// pending dispatcher work of higher priority, such as Normal or DataBind, so a selection
        /// made by that work is overridden.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke((Action)delegate()
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            },
            DispatcherPriority.Render);
        }
        public byte GetSelectedTab()
        {
            // Index is cast to byte. No selection, -1, comes back as 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // Monitor and debug tabs share the same confirm-then-save behaviour. The device stores
            // inhibit, standby and phase mode so they apply at the next start-up.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" 
                                + Environment.NewLine + "Next device start-up will follow this settings.",
                            "Save Configuration",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" 
                                + Environment.NewLine + "Next device start-up will follow this settings.",
                            "Save Configuration",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        public void DoEvents()
        {
            // Queues an empty delegate at Background priority and waits for it. Because Background
            // is lower than input and render priorities, the queued UI work at those levels is
            // processed first. Called on the UI thread, this lets the screen repaint during a long
            // operation.
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Background, new ThreadStart(delegate { }));

        }


        /// <summary>
        /// Slides chart 1's X window once the sample count passes the current maximum: Maximum
        /// becomes the count and Minimum is the count minus 60 times the selected minutes. For
        /// example, with "10 min" and count 601, the axis runs from 1 to 601. The Y maximum only
        /// grows, to 1.2 times a new peak: a peak of 50 over a maximum of 10 gives 60. It comes
        /// back down only when the chart selection resets it to 10.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
            }
            if(uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }
        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 2 and its own
        /// range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * (Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
            }
            if(uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 3 and its own
        /// range combo.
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
        /// Clears the Y-axis maximum of chart 1's first series so the axis scales itself again. The
        /// cast requires that series to be a LineSeries whose dependent axis is a LinearAxis, or it
        /// throws.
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
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index above 0 picks readback entry SelectedIndex minus 1. For example, combo index 8
            // charts entry 7, "Vout [V]", which also becomes the Y title. The X axis resets to run
            // from 0 to the chart's range, and Y starts at a maximum of 10. "Off" passes -1 with
            // false so the device stops feeding this chart.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1),true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = (string)saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1),false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Same selection rules as chart 1, for chart 2.
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1),true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = (string)saReadBackValues[cbTabMonitorChart2Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1),false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same selection rules as chart 1, for chart 3.
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1),true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = (string)saReadBackValues[cbTabMonitorChart3Selection.SelectedIndex - 1].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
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
            // Skips the -1 index raised when the selection is cleared. For example, "30 min" gives
            // 1800. Minimum stays, Maximum moves to Minimum plus the new span, and the device
            // series is resized to the same length.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range handling as chart 1, for chart 2.
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2,uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range handling as chart 1, for chart 3.
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Chooses a log file path. The file is created right away and closed, and the path is
            // kept only if the file exists afterwards, so the Enable Log check later finds it.
            SaveFileDialog openFileDialog1 = new SaveFileDialog();
            openFileDialog1.Title = "Open file";
            openFileDialog1.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            
            bool? dialogResult = openFileDialog1.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (dialogResult == true)
            {
                try
                {
                    // File.Create empties any existing file with that name, so choosing an old log
                    // through this dialog discards its contents.
                    FileStream fs = File.Create(openFileDialog1.FileName);
                    fs.Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(openFileDialog1.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    tbTabInfoLogFile.Text = openFileDialog1.FileName; 
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // Toggles on the button text. Enabling requires the path in tbTabInfoLogFile to point
            // to an existing file, and it locks the path box and browse button until logging is
            // disabled. The format is always passed as "CSV".
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text,"CSV");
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
                device.EnableLog(false, tbTabInfoLogFile.Text,"CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true; 
            }
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short nSelectedIdx;

            // Only double-clicks that land inside a row open the editor. ContainerFromElement
            // walks up from the clicked element to its row container and returns null for the
            // header or empty space, which is ignored.
            ItemsControl listView = sender as ItemsControl;
            DependencyObject src = e.OriginalSource as DependencyObject;
            if (listView == null || src == null)
                return;

            DependencyObject item = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (item == null || item == DependencyProperty.UnsetValue)
                return;
            object thisButton = listView.ItemContainerGenerator.ItemFromContainer(item);
            if (thisButton != null)
            {
                // Row index comes from SelectedIndex rather than the clicked item, then the
                // selection is cleared before the dialog opens.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    nSelectedIdx = (short)(lvTabEepromEepromData.SelectedIndex);

                    lvTabEepromEepromData.SelectedIndex = -1;
                    // Editor starts with the row's address and its value as decimal, hex and ASCII
                    // text, all taken from device.EepromData.EepromContent at the selected index.
                    winEepromDataChange w = new winEepromDataChange(device.EepromData.EepromContent[nSelectedIdx].sAddress,
                                                                    device.EepromData.EepromContent[nSelectedIdx].sValDec,
                                                                    device.EepromData.EepromContent[nSelectedIdx].sValHex,
                                                                    device.EepromData.EepromContent[nSelectedIdx].sValAscii);
                    // Places the dialog at the mouse position measured relative to the main
                    // window.
                    w.Left = Mouse.GetPosition(App.Current.MainWindow).X;
                    w.Top = Mouse.GetPosition(App.Current.MainWindow).Y;
                    if (w.ShowDialog() == true)
                    {
                        // The edit dialog's decimal text must parse as a byte (0..255); other
                        // text shows a warning. The row index is cast to byte, which assumes the
                        // table has no more than 256 rows.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(w.tbDec.Text), (byte)nSelectedIdx);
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

            // Export creates or empties the chosen file first and checks that it exists. Only then
            // does ExportEepromTable write the table, and a false result shows the file-format
            // checklist.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

            bool? dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    FileStream fs = File.Create(saveFileDialog.FileName);
                    fs.Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(saveFileDialog.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (device.ExportEepromTable(saveFileDialog.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine
                            + " - Check if file is not used by another process" + Environment.NewLine
                            + " - Check CSV file format " + Environment.NewLine
                            + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine
                            + " - Check data in file", 
                           "Error",
                           MessageBoxButton.OK, 
                           MessageBoxImage.Warning);

                    }
                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Import needs the file to exist and a Yes to the reload question. ImportEepromTable
            // then replaces the table, and false shows the same checklist as export.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";

            bool? dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {

                if (!File.Exists(openFileDialog.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(openFileDialog.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine
                                + " - Check if file is not used by another process" + Environment.NewLine
                                + " - Check CSV file format " + Environment.NewLine
                                + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine
                                + " - Check data in file", 
                               "Error",
                               MessageBoxButton.OK, 
                               MessageBoxImage.Warning);

                        }
                    }
                }

            }
        }
        #endregion Public methods
    }
}
