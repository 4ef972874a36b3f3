/*
 * A WPF panel for one device: it shows the device's read-back values, status bits and charts, and
 * turns button clicks into calls on the device object passed to the constructor. The constructor
 * stores that device and applies licence-based hiding. The Loaded handler then runs Initialize,
 * which sets data contexts and item sources from the device, and builds arrays that bind each
 * status rectangle and value box to a named property of the read-back data. Most handlers parse a
 * text box, call one device method and mirror the result into the other tabs. ReadBackEnable and
 * the upload handlers share state through the button captions and the device's broadcast and read
 * flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using System.Security;

using System.ComponentModel;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using WPFDL;


namespace JalraRen.TCP3500_H048G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_H048G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_H048G : UserControl
    {
        #region >> DECLARATIONS <<
        /// <summary>
        /// Every handler and the Loaded handler dereference this object, so it must be set before
        /// the control loads. The four-argument constructor is the only place in this class that
        /// sets it.
        /// </summary>
        public Device_TCP3500_H048G device = null;
        /// <summary>
        /// Holds the calibration sub-control that the Loaded handler creates once and places in the
        /// calibration grid. The null check there keeps a second load from adding another copy.
        /// </summary>
        public ucCalibration_TCP3500_H048G calib = null;
        /// <summary>
        /// The status-bit arrays are filled in the Loaded handler. Each StatusBit attaches its
        /// binding while it is constructed, so these arrays only keep the rectangle and label pairs
        /// together.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;
        /// <summary>
        /// The order must match device.saMonitorReadBackValues, because the chart combo boxes list
        /// the entries' sValueName in this order. A chart selection at index k maps to entry k-1
        /// here and to series source k-1 on the device.
        /// </summary>
        ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Index i is both the calibration constant number passed to WriteCalibrationConst and the
        /// digit in the matching tbTabCalibrationCalibVal text box and write button. Reordering the
        /// entries would send values to the wrong constants.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Each chart's visible X-axis span is 60 times the minutes picked in its range combo box.
        /// For example, "10" gives 600, and the largest entry, "60", gives 3600, which still fits a
        /// ushort.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// These strings fill the range combo boxes with " min" appended, and they are parsed again
        /// with Convert.ToUInt16 whenever a range is applied or a chart window scrolls. Each entry
        /// must therefore stay a plain integer string.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };
        #endregion


        /// <summary>
        /// Ties one coloured rectangle and its caption to one bit of a property on the read-back
        /// data. The rectangle's Fill comes from a converter that receives the property value and
        /// the bit number.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;

            public Binding bind;

            /// <summary>
            /// The binding path is resolved against the DataContext the rectangle inherits, which
            /// Initialize sets to device.DevReadBackData on the tab control. The inverted flag
            /// chooses StatusToColorInverted instead of StatusToColor, so for the same bit value
            /// the two lamps show the converters' opposite colours.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;

                lBit.Content = _sLabel;

                bind = new Binding();
                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }


                bind.Path = new PropertyPath(_sBindingSource);
                // The bit number is passed as its decimal string, for example "25" for bit 25. The
                // converter must parse it back from that string form.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // OneWay means the lamp follows the source property; nothing flows back from the
                // rectangle to the device data.
                _recBit.SetBinding(Shape.FillProperty, bind);

            }
        }

        /// <summary>
        /// Pairs a read-only value text box with its caption and binds the box's Text to one
        /// property of the read-back data. It also keeps the display label for the chart Y-axis
        /// title and the device-side value name for the chart selection lists.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;

            /// <summary>
            /// Used as the Y-axis title when this value is charted, for example "Vout [V]".
            /// </summary>
            public string sLabel;

            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;

                lVal.Content = _sLabel;
                sLabel = _sLabel;

                // Comes from the device's monitor read-back table rather than from the caption, so
                // the chart combo boxes show the device's own names.
                sValueName = _sValueName;

                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds a calibration constant's editable box, the box that shows its default and that
        /// default number. No binding is made here; values move to the device only through the
        /// write handlers.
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

                // Only the default box is filled here; the editable value box is left as the XAML
                // or a device read sets it.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        #region >> INITIALIZATION <<

        /// <summary>
        /// Builds only the XAML and leaves device null. The Loaded handler calls Initialize, which
        /// reads device, so a working panel needs the four-argument constructor.
        /// </summary>
        public ucDevice_TCP3500_H048G()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// Only devTCP is used from the parameters here; the address shown comes from the device
        /// object's bDevAddr.
        /// </summary>
        public ucDevice_TCP3500_H048G(Device_TCP3500_H048G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Insert code required on object creation below this point.
            this.InitializeComponent();

            device = devTCP;
              
            // Setting this text fires tbtabInfoAddr_TextChanged, which passes the same address to
            // device.SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            tcDeviceControlTabs.SelectedIndex = 0;

            // Only a master licence may write the EEPROM, import or export the table, or choose the
            // write area. Otherwise those controls are hidden, and the EEPROM write uses
            // whatever radio button is checked by default.
            if (License.isMasterLicense == false) //configure user access
            {
                // Hidden, unlike Collapsed, keeps the layout space of these controls, so the rest
                // of the EEPROM tab does not shift for non-master users.
                btnTabEepromWrite.Visibility       = System.Windows.Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;

                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
                
            }

        }

        /// <summary>
        /// Connects the tabs to the device: the tab control's DataContext becomes the read-back
        /// data that every StatusBit and ReadBackValue binding resolves against, the EEPROM list
        /// gets the EEPROM data, the upload list gets the connected-device list, and each chart's
        /// first line series gets the matching device chart series.
        /// </summary>
        public void Initialize()
        {
            //BINDINGS
            this.tcDeviceControlTabs.DataContext         = device.DevReadBackData;
            // With every TabItem collapsed, the header strip shows no tabs, so pages are changed
            // only by setting SelectedIndex, as SelectTab does.
            this.tabiInfo.Visibility                     = System.Windows.Visibility.Collapsed;
            this.tabiMonitor.Visibility                  = System.Windows.Visibility.Collapsed;
            this.tabiDebug.Visibility                    = System.Windows.Visibility.Collapsed;
            this.tabiEEPROM.Visibility                   = System.Windows.Visibility.Collapsed;
            this.tabiCalibration.Visibility              = System.Windows.Visibility.Collapsed;
            this.tabiUpload.Visibility                   = System.Windows.Visibility.Collapsed;


            // Null background lets whatever lies behind the tab control show through.
            this.tcDeviceControlTabs.Background         = null;
        
            // The EEPROM list view takes its rows from this DataContext; the double-click handler
            // reads the same EepromContent by row index.
            this.lvTabEepromEepromData.DataContext   = device.EepromData;            

            // Devices found on the bus appear here, and the upload handlers check this list
            // through GetDeviceToUploadListCount.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource  = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource  = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource  = device.saChartSeries[2].series;


            // Selecting each of the six pages in turn makes the TabControl generate each page's
            // content once, then the first page is selected again. Any change in the number of
            // tabs must be reflected in this sequence.
            tcDeviceControlTabs.SelectedIndex = 0;

            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
 
            tcDeviceControlTabs.SelectedIndex = 0;



        }

        /// <summary>
        /// Runs Initialize, sets the device image and read intervals, builds all binding arrays,
        /// fills the chart combo boxes and adds the calibration sub-control. Loaded can fire again
        /// when the control re-enters the visual tree. The Items.Count and calib checks stop the
        /// combo boxes and the sub-control being filled twice, while the bindings are simply
        /// rebuilt.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            //Set image of device
            System.Windows.Media.Imaging.BitmapImage bitmSource =  Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_tcp3500_h048g);
            // The image comes from the embedded resource passed through
            // Device_Template.ReturnImage.
            this.imgTabInfoDeviceImage.Source = bitmSource;

            // Both interval combo boxes share the device's list and start on its first entry.
            // Selecting that entry fires the Monitor handler, whose catch branch sets an interval
            // of 0 when the entry is not a number.
            this.cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            this.cbTabMonitorReadInterval.SelectedIndex = 0;

            this.cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            // The Debug array binds bits 0 to 47 and 59 to 62 of uiaDebugStatusWords; bits 48 to
            // 58 have no lamp. Bits 0 to 24 and 59 to 61 use the inverted converter. The Monitor
            // array binds bits 0 to 7 of uiStatusWord, with only bit 4, Present, not inverted.
            this.cbTabDebugReadInterval.SelectedIndex = 0;  

            // Debug
            saDebugStatusBits = new StatusBit[] {
                new StatusBit(
                    recTabDebugStatusBit0, lTabDebugStatusBit0, "Error Primary",true, "uiaDebugStatusWords", 0
                    ),
                new StatusBit(
                    recTabDebugStatusBit1, lTabDebugStatusBit1, "Warning Primary",true, "uiaDebugStatusWords", 1
                    ),
                new StatusBit(
                    recTabDebugStatusBit2, lTabDebugStatusBit2, "Vin UV",true, "uiaDebugStatusWords", 2
                    ),
                new StatusBit(
                    recTabDebugStatusBit3, lTabDebugStatusBit3, "Vin OV",true, "uiaDebugStatusWords", 3
                    ),
                new StatusBit(
                    recTabDebugStatusBit4, lTabDebugStatusBit4, "L12 Vin UV",true, "uiaDebugStatusWords", 4
                    ),
                new StatusBit(
                    recTabDebugStatusBit5, lTabDebugStatusBit5, "L23 Vin UV",true, "uiaDebugStatusWords", 5
                    ),
                new StatusBit(
                    recTabDebugStatusBit6, lTabDebugStatusBit6, "L31 Vin UV",true, "uiaDebugStatusWords", 6
                    ),
                new StatusBit(
                    recTabDebugStatusBit7, lTabDebugStatusBit7, "L12 Vin OV",true, "uiaDebugStatusWords", 7
                    ),
                new StatusBit(
                    recTabDebugStatusBit8, lTabDebugStatusBit8, "L23 Vin OV",true, "uiaDebugStatusWords", 8
                    ),
                new StatusBit(
                    recTabDebugStatusBit9, lTabDebugStatusBit9, "L31 Vin OV",true, "uiaDebugStatusWords", 9
                    ),
                new StatusBit(
                    recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error",true, "uiaDebugStatusWords", 10
                    ),
                new StatusBit(
                    recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning",true, "uiaDebugStatusWords", 11
                    ),
                new StatusBit(
                    recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary",true, "uiaDebugStatusWords", 12
                    ),
                new StatusBit(
                    recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error",true, "uiaDebugStatusWords", 13
                    ),
                new StatusBit(
                    recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning",true, "uiaDebugStatusWords", 14
                    ),
                new StatusBit(
                    recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit",true, "uiaDebugStatusWords", 15
                    ),
                new StatusBit(
                    recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary",true, "uiaDebugStatusWords", 16
                    ),
                new StatusBit(
                    recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary",true, "uiaDebugStatusWords", 17
                    ),
                new StatusBit(
                    recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output",true, "uiaDebugStatusWords", 18
                    ),
                new StatusBit(
                    recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV",true, "uiaDebugStatusWords", 19
                    ),
                new StatusBit(
                    recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV",true, "uiaDebugStatusWords", 20
                    ),
                new StatusBit(
                    recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error",true, "uiaDebugStatusWords", 21
                    ),
                new StatusBit(
                    recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning",true, "uiaDebugStatusWords", 22
                    ),
                new StatusBit(
                    recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By",true, "uiaDebugStatusWords", 23
                    ),
                new StatusBit(
                    recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin",true, "uiaDebugStatusWords", 24
                    ),
                new StatusBit(
                    recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",false, "uiaDebugStatusWords", 25
                    ),
                new StatusBit(
                    recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",false, "uiaDebugStatusWords", 26
                    ),
                new StatusBit(
                    recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",false, "uiaDebugStatusWords", 27
                    ),
                new StatusBit(
                    recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",false, "uiaDebugStatusWords", 28
                    ),
                 new StatusBit(
                    recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",false, "uiaDebugStatusWords", 29
                    ),
                new StatusBit(
                    recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",false, "uiaDebugStatusWords", 30
                    ),
                new StatusBit(
                    recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",false, "uiaDebugStatusWords", 31
                    ),
                new StatusBit(
                    recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH",false, "uiaDebugStatusWords", 32
                    ),
                new StatusBit(
                    recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA",false, "uiaDebugStatusWords", 33
                    ),
                new StatusBit(
                    recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",false, "uiaDebugStatusWords", 34
                    ),
                new StatusBit(
                    recTabDebugStatusBit35, lTabDebugStatusBit35, "NA",false, "uiaDebugStatusWords", 35
                    ),
                new StatusBit(
                    recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ",false, "uiaDebugStatusWords", 36
                    ),
                new StatusBit(
                    recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP",false, "uiaDebugStatusWords", 37
                    ),
                new StatusBit(
                    recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",false, "uiaDebugStatusWords", 38
                    ),
                new StatusBit(
                    recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",false, "uiaDebugStatusWords", 39
                    ),                
                new StatusBit(
                    recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",false, "uiaDebugStatusWords", 40
                    ),
                 new StatusBit(
                    recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",false, "uiaDebugStatusWords", 41
                    ),
                new StatusBit(
                    recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",false, "uiaDebugStatusWords", 42
                    ),
                new StatusBit(
                    recTabDebugStatusBit43, lTabDebugStatusBit43, "NA",false, "uiaDebugStatusWords", 43
                    ),
                new StatusBit(
                    recTabDebugStatusBit44, lTabDebugStatusBit44, "NA",false, "uiaDebugStatusWords", 44
                    ),
                new StatusBit(
                    recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",false, "uiaDebugStatusWords", 45
                    ),
                new StatusBit(
                    recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",false, "uiaDebugStatusWords", 46
                    ),
                new StatusBit(
                    recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN",false, "uiaDebugStatusWords", 47
                    ),
                new StatusBit(
                    recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",true, "uiaDebugStatusWords", 59
                    ),
                new StatusBit(
                    recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error",true, "uiaDebugStatusWords", 60
                    ),
                new StatusBit(
                    recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn",true, "uiaDebugStatusWords", 61
                    ),
                new StatusBit(
                    recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En",false, "uiaDebugStatusWords", 62
                    )

            };


            // Monitor
            saStatusBits = new StatusBit[] 
            {
                new StatusBit(
                    recTabMonitorStatusBit0,lTabMonitorStatusBit0,"Error ",true,"uiStatusWord",0
                    ),
                new StatusBit(
                    recTabMonitorStatusBit1,lTabMonitorStatusBit1,"Warning ",true,"uiStatusWord",1
                    ),
                new StatusBit(
                    recTabMonitorStatusBit2,lTabMonitorStatusBit2,"Enable",true,"uiStatusWord",2
                    ),
                new StatusBit(
                    recTabMonitorStatusBit3,lTabMonitorStatusBit3,"Inhibit HW",true,"uiStatusWord",3
                    ),
                new StatusBit(
                    recTabMonitorStatusBit4,lTabMonitorStatusBit4,"Present",false,"uiStatusWord",4
                    ),
                new StatusBit(
                    recTabMonitorStatusBit5,lTabMonitorStatusBit5,"Inhibit SW",true,"uiStatusWord",5
                    ),
                new StatusBit(
                    recTabMonitorStatusBit6,lTabMonitorStatusBit6,"StandBy",true,"uiStatusWord",6
                    ),
                new StatusBit(
                    recTabMonitorStatusBit7,lTabMonitorStatusBit7,"3 Phase",true,"uiStatusWord",7
                    ),
            };

            // Error lamps come from two properties: bits 2 to 10 of uiErrorIndicator1 and bits 0
            // to 2 of uiErrorIndicator2. Bits 0 and 1 of the first word have no lamp. The bit
            // number given here must match the rectangle's own name.
            saErrorBits = new StatusBit[] 
            {

                new StatusBit(
                    recTabMonitorErrorBit2,lTabMonitorErrorBit2,"AC Vin UV ",true,"uiErrorIndicator1",2
                    ),
                new StatusBit(
                    recTabMonitorErrorBit3,lTabMonitorErrorBit3,"AC Vin OV ",true,"uiErrorIndicator1",3
                    ),
                 new StatusBit(
                    recTabMonitorErrorBit4,lTabMonitorErrorBit4,"Vout UV",true,"uiErrorIndicator1",4
                    ),
                new StatusBit(
                    recTabMonitorErrorBit5,lTabMonitorErrorBit5,"Vout OV",true,"uiErrorIndicator1",5
                    ),
                new StatusBit(
                    recTabMonitorErrorBit6,lTabMonitorErrorBit6,"Over Current",true,"uiErrorIndicator1",6
                    ),
                new StatusBit(
                    recTabMonitorErrorBit7,lTabMonitorErrorBit7,"Over Temp",true,"uiErrorIndicator1",7
                    ),
                new StatusBit(
                    recTabMonitorErrorBit8,lTabMonitorErrorBit8,"Over Power",true,"uiErrorIndicator1",8
                    ),
                new StatusBit(
                    recTabMonitorErrorBit9,lTabMonitorErrorBit9,"Over Current",true,"uiErrorIndicator1",9
                    ),
                new StatusBit(
                    recTabMonitorErrorBit10,lTabMonitorErrorBit10,"PFC Error",true,"uiErrorIndicator1",10
                    ),
                new StatusBit(
                    recTabMonitorError2Bit0,lTabMonitorError2Bit0,"Calibration Const Fail",true,"uiErrorIndicator2",0
                    ),
                new StatusBit(
                    recTabMonitorError2Bit1,lTabMonitorError2Bit1,"Config Word Fail",true,"uiErrorIndicator2",1
                    ),
                new StatusBit(
                    recTabMonitorError2Bit2,lTabMonitorError2Bit2,"Vout Setpoint Fail",true,"uiErrorIndicator2",2
                    ),
       };

            // Only bits 7, 8 and 11 of uiWarningIndicator are shown; the other bits of that word
            // have no lamp.
            saWarningBits = new StatusBit[] 
            {
                new StatusBit(
                    recTabMonitorWarningBit7,lTabMonitorWarningBit7,"Over Temp ",true,"uiWarningIndicator",7
                    ),
                new StatusBit(
                    recTabMonitorWarningBit8,lTabMonitorWarningBit8,"Over Power ",true,"uiWarningIndicator",8
                    ),
                new StatusBit(
                    recTabMonitorWarningBit11,lTabMonitorWarningBit11,"Vout Setpoint NA ",true,"uiWarningIndicator",11
                    ),
            };

         

            // Calibration
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault0,32768, tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0,"Vin L12 Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault1,32768, tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1,"Vin L23 Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault2,32768, tbTabCalibrationCalibVal2,lTabCalibrationCalibVal2,"Vin L31 Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault3,600, tbTabCalibrationCalibVal3,lTabCalibrationCalibVal3,"Pwm Iprim"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault4,32768, tbTabCalibrationCalibVal4,lTabCalibrationCalibVal4,"Vout Set Gain1"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault5,0, tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5,"Vout Set Offset1"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault6,32768, tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6,"Vint Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault7,0, tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7,"Vint Offset"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault8,32768, tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8,"Vout Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault9,0, tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9,"Vout Offset"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault10,32768, tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10,"Iout Gain"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault11,0, tbTabCalibrationCalibVal11,lTabCalibrationCalibVal11,"Iout Offset"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault12,2500, tbTabCalibrationCalibVal12,lTabCalibrationCalibVal12,"Iout PWM"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault13,50000, tbTabCalibrationCalibVal13,lTabCalibrationCalibVal13,"Vout PWM"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault14,32768, tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14,"Vout Set Gain2"
                    ),
                new CalibrationVal(
                    tbTabCalibrationCalibValDefault15,0, tbTabCalibrationCalibVal15,lTabCalibrationCalibVal15,"Vout Set Offset2"
                    ),
            };

            // The calibration tab's single lamp reads bit 62 of the same debug status words as the
            // last Debug entry, with the same non-inverted converter. Both lamps therefore always
            // agree.
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(
                    recTabCalibrationStatusBit0,lTabCalibrationStatusBit0,"Calibr Mode Enabled",false,"uiaDebugStatusWords",62
                    ),
            };

            // Entry i takes its chart name from device.saMonitorReadBackValues[i], so the device
            // table needs at least 13 entries and the same order as these boxes.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1,lTabMonitorVinL1,"VinL12 [Vac]","uiVinL1",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2,lTabMonitorVinL2,"VinL23 [Vac]","uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3,lTabMonitorVinL3,"VinL31 [Vac]","uiVinL3",device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1,lTabMonitorFreqL1,"FreqL12 [Hz]","uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2,lTabMonitorFreqL2,"FreqL23 [Hz]","uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3,lTabMonitorFreqL3,"FreqL31 [Hz]","uiFreqL3",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb,lTabMonitorTamb,"Tamb [degC]","uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout,lTabMonitorVout,"Vout [V]","uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout,lTabMonitorIout,"Iout [A]","uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout,lTabMonitorPout,"Pout [W]","uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint,lTabMonitorVint,"Vint [V]","uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref,lTabMonitorVref,"Vref [mV]","uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec,lTabMonitorTsec,"Tsec [degC]","uiTsec",device.saMonitorReadBackValues[12].sValName),              
            };

            // Each range combo box is filled once from sAxisXRangeInMinutes. Setting SelectedIndex
            // fires the range handler, which computes uiChartNAxisXRange before any chart is
            // started.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is "10 min", so a fresh chart spans 600 on its X axis.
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

            // Item 0 is "Off" and items 1 to 13 are the read-back names. The selection handler
            // subtracts one to reach the read-back index, so the "Off" entry must stay first.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Selecting "Off" here runs the selection handler's else branch, which sets the
                // chart's source inactive with index -1.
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


            //Info tab
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            //***** Calibration Tab *****
            if (calib == null)
            {
            // The sub-control receives this panel, so it can reach the public fields such as
            // device and saCalibrationVals. Grid column 1, row 1 of the calibration grid is where
            // it appears.
            calib = new ucCalibration_TCP3500_H048G(this);
            calib.SetValue(Grid.ColumnProperty, 1);
            calib.SetValue(Grid.RowProperty, 1);
            this.gTabCalibration.Children.Add(calib);
            }


        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }


        private void TimerTick(Object sender, ElapsedEventArgs e)
        {

            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
                  
        }
        #endregion

       

        #region >> INFO TAB FUNCTIONS <<

        /// <summary>
        /// Sends the reset only after the user answers Yes.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// The new address is parsed as a ushort for the device, then copied to the displayed
        /// address. That copy fires tbtabInfoAddr_TextChanged. The upload list is then reset to
        /// hold only this address.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));

                // This assignment triggers SetAddressForGUI through the TextChanged handler before
                // the upload list is changed.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

                // A text that parses as a ushort but is over 255 makes Convert.ToByte throw here.
                // Control then goes to the catch, after SetAddress has already run.
                device.ClearDeviceToUploadList();
                device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));

              
                
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabInfoReadFWrev_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// A text that is empty, not a number or over 255 makes Convert.ToByte throw. That
        /// exception is swallowed, so the GUI address keeps its last valid value.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {

            }
            
        }
        #endregion

        #region >> MONITOR TAB FUNCTIONS <<

        /// <summary>
        /// Picks the CSV or XLSX log path with a save dialog. It then creates or empties the file
        /// to prove it can be written, and stores the path only if the file exists afterwards.
        /// Enable Log later requires that file to exist.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveFileDialog frmOpenFile = new SaveFileDialog();
            frmOpenFile.Title = "Open file";
            frmOpenFile.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            Nullable<bool> DialogResult = frmOpenFile.ShowDialog();
            // The status text goes to the upload tab's log box, and is added whether or not the
            // user confirms the dialog.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (DialogResult == true)
            {
                try
                {
                    // File.Create truncates an existing file, so choosing a previous log erases
                    // its contents at this point.
                    File.Create(frmOpenFile.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (File.Exists(frmOpenFile.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                tbTabInfoLogFile.Text = frmOpenFile.FileName;
            }//if result OK
        }

        /// <summary>
        /// The button's caption is the on/off state: "Enable Log" means logging is off. While
        /// logging is on, the path box and Browse are disabled so the file in use cannot change.
        /// ReadBackEnable also disables this button while endless reading runs.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text ,"CSV");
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

        /// <summary>
        /// Monitor Read turns broadcast off and enables serial communication before toggling the
        /// read. The upload handlers set broadcast back on before they use it.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_H048G.EnableSerialCom(true);

            ReadBackEnable();


        }

        /// <summary>
        /// A numeric entry becomes the device read interval, is mirrored to the Debug combo and
        /// resizes all three chart series. A non-numeric entry makes Convert.ToUInt16 throw and
        /// lands in the catch. The first list entry then sets interval 0, and the last entry sets 0
        /// and opens the custom interval box.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // The Debug handler mirrors back to this combo. Setting a selector to the item it
                // already holds raises no further change, so the two handlers do not loop.
                this.cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem ;

                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange); 
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // These comparisons use the device's sReadIntervals, which must list the same
                // strings as GetReadIntervals in the same order.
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
            // Runs on both paths, so the Debug combo follows even when the catch branch chose
            // interval 0.
            this.cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {           
             Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
             StandBy();
        }

        /// <summary>
        /// The Monitor and Debug tabs share the same helpers for inhibit, standby, 2-phase and OVP,
        /// so changes to those helpers apply to both tabs.
        /// </summary>
        private void btnTabMonitorSet2PhaseMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {            
            Set2Phase();
        }

        private void btnTabMonitorSetOVP_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Clearing errors is described to the user as affecting all connected devices, so it asks
        /// for confirmation first.
        /// </summary>
        private void btnTabMonitorClearErrors_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ( MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors" ,MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
        }

        /// <summary>
        /// Fills the port list from COMport.GetPortNames and selects the first port if any, then
        /// tells the device a second port is in use. The Connect button becomes available only at
        /// this point.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked == true)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                // When items already exist, the DataContext is cleared before ItemsSource is
                // replaced.
                if (cbTabMonitor2ndCOM.Items.Count > 0)     cbTabMonitor2ndCOM.DataContext = null;

                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)      cbTabMonitor2ndCOM.SelectedIndex = 0;
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        /// <summary>
        /// Toggles the second port. It copies the port name from the combo text and the baud rate
        /// from the main port before connecting. The caption changes to "Disconnect" only if
        /// connect returns true.
        /// </summary>
        private void btnTabMonitoConnect2ndCOM_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (COMport2.Connected == false)
            {
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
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
        /// Turning the option off also disconnects the second port if it is connected and resets
        /// the button caption. Leaving it connected would keep a port open that the device flag no
        /// longer uses.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked == false)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;

                if (COMport2.Connected == true)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }

            }
        }

        /// <summary>
        /// Stores the current inhibit, standby and phase settings in EEPROM after confirmation. The
        /// Debug tab's Save Config handler does the same.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
             if ( MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine +
                                 "Next device start-up will follow this settings." , "Save Configuration" ,MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        //CHARTING INTERFACE
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {            
             // A selection k > 0 makes read-back value k-1 the chart source. For example, k = 8
             // picks "Vout [V]", index 7. The X axis is reset to 0..uiChart1AxisXRange, the Y
             // maximum to 10, and the series length to the range, so UpdateChart1Axis can grow
             // them again.
             if(cbTabMonitorChart1Selection.SelectedIndex > 0)
             {
                device.SetChartSeriesSource(1  , (byte)(cbTabMonitorChart1Selection.SelectedIndex-1) , true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex-1)].sLabel;
                // Starting the Y axis at 10 lets UpdateChart1Axis raise it to 1.2 times the
                // largest value as soon as a value exceeds 10.
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);                

             }
             else
             {
                 // "Off" (index 0) sends -1 with false, which marks chart 1 as having no active
                 // source.
                 device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex-1), false);
                 axisTabMonitorChart1AxisY.Title = "";

             }
             // GC.Collect forces a full garbage collection on the UI thread each time the chart
             // selection changes.
             GC.Collect();

        }
        /// <summary>
        /// Same steps as chart 1, for chart 2 and uiChart2AxisXRange.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {            
           if(cbTabMonitorChart2Selection.SelectedIndex > 0)
                {
                    device.SetChartSeriesSource(2  , (short)(cbTabMonitorChart2Selection.SelectedIndex-1) , true);
                    axisTabMonitorChart2AxisX.Minimum = 0;
                    axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;  
                    axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex-1)].sLabel;
                    axisTabMonitorChart2AxisY.Maximum = 10;
                    device.SetSeriesLength(2, uiChart2AxisXRange);                

                }
             else
                 { 
                    device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex-1), false);
                    axisTabMonitorChart2AxisY.Title = "";

                 }
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1, for chart 3 and uiChart3AxisXRange.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {            
             if(cbTabMonitorChart3Selection.SelectedIndex > 0)
                {
                    device.SetChartSeriesSource(3  , (short)(cbTabMonitorChart3Selection.SelectedIndex-1) , true);
                    axisTabMonitorChart3AxisX.Minimum = 0;
                    axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;  
                    axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                    axisTabMonitorChart3AxisY.Maximum = 10;
                    device.SetSeriesLength(3, uiChart3AxisXRange);                
                }
            else
                {
                    device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex-1), false);
                    axisTabMonitorChart3AxisY.Title = "";
                   
                }
            GC.Collect();

        }

        // XAXIS RANGE
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index -1 means nothing is selected and is skipped. Otherwise the range is
            // recomputed, the axis end moves to start plus range, and the device series length
            // follows. For example, with a minimum of 0 and "30 min", the range becomes 1800 and
            // the maximum 1800.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                 uiChart1AxisXRange = (ushort) (60* Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                 axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                    device.SetSeriesLength(1, uiChart1AxisXRange);                

            }

        }
        /// <summary>
        /// Same steps as chart 1's range handler, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                 uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                 axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                 device.SetSeriesLength(2, uiChart2AxisXRange);   
            }

        }
        /// <summary>
        /// Same steps as chart 1's range handler, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                    uiChart3AxisXRange = (ushort) (60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                    axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

                    device.SetSeriesLength(3, uiChart3AxisXRange); 
            }

        }

        #endregion

        #region >> UPLOAD TAB FUNCTIONS <<

        /// <summary>
        /// Opens a HEX file and has a fresh bootloader object parse it, logging each step in the
        /// upload log. Broadcast is set just before the check, so the file is parsed by a new
        /// Bootloader_TCP3500_H048G_Broadcast. The upload and break handlers rely on that object.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string sStatusData;
            
            //Open file to read data from
            OpenFileDialog frmOpenFile = new OpenFileDialog();
            frmOpenFile.Title = "Open file";
            frmOpenFile.Multiselect = false;
            frmOpenFile.CheckFileExists = true;
            frmOpenFile.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            Nullable<bool> DialogResult = frmOpenFile.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            // The flag is set whether or not the user confirms the dialog.
            device.bBroadCastEnabled = true;

            if (DialogResult == true)
            {
                if (device.bBroadCastEnabled == false)
                {
                    device.Bootloader = new Bootloader_TCP3500_H048G();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + frmOpenFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    if (device.Bootloader.OpenHexFile(frmOpenFile.FileName, out sStatusData) == true)
                    {
                        tbTabUploadBrowse.Text = frmOpenFile.FileName;

                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sStatusData);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new object replaces any earlier one on each Browse. Upload then runs
                    // against the last file opened successfully or the last one attempted.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_H048G_Broadcast();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + frmOpenFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    if (device.BootloaderBroadcast.OpenHexFile(frmOpenFile.FileName, out sStatusData) == true)
                    {
                        tbTabUploadBrowse.Text = frmOpenFile.FileName;

                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sStatusData);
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
        /// Needs at least one address in the upload list. After confirmation it stops communication
        /// on every device in DeviceManager.DevList and waits 100 ms. It then gives the broadcast
        /// bootloader the log box, progress bar and Break button, and starts the upload.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", 
                    "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // The transmit buffer is reset after each device is stopped, not once at the
                    // end.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_TCP3500_H048G.ResetTxBuffer();
                    }


                    // The 100 ms wait blocks the UI thread before the bootloader starts.
                    Thread.Sleep(100);

                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case Monitor Read turned it
                    // off since. That bootloader gets the log box, progress bar and Break button,
                    // so it can report progress and be interrupted.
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

                    // RunUpload relies on the bootloader that Browse created, so Browse must have
                    // been run first.
                    device.RunUpload();       

                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void btnTabUploadClearLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, System.Windows.RoutedEventArgs e)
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

            // After a break the broadcast flag is cleared only when a single-unit bootloader
            // exists, so a later Break never selects one that was not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;  

        }

        /// <summary>
        /// The broadcast checkbox writes the shared flag directly. The upload, browse and break
        /// handlers set it back to true before using it.
        /// </summary>
        private void cbTabUploadBroadcastEnable_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Adds one address to the upload list. A number above 127 is ignored with no message. Text
        /// that is empty, not a number or negative makes Convert.ToUInt16 throw and shows
        /// "Incorrect Address". For example, "200" does nothing and "abc" warns.
        /// </summary>
        private void btnTabUploadAddAddress_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToUInt16(tbTabUploadAddAddress.Text) > 127)
                {
                    return;
                }
                device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect Address !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }


        }

        private void btnTabUploadClearAddrList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.SearchBus();
        }

        /// <summary>
        /// Builds a 16-entry bit array from the checkboxes for bits 0 to 4 and bit 15; bits 5 to 14
        /// stay false. Depending on the "to all" checkbox, the device sends it to every listed
        /// device after a Yes, or to one device after an informing message.
        /// </summary>
        private void btnTabUploadSetControlWord_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool[] baWordBits = new bool[16];
   
            baWordBits[0] = cbTabUploadControlWord0.IsChecked.Value;
            baWordBits[1] = cbTabUploadControlWord1.IsChecked.Value;
            baWordBits[2] = cbTabUploadControlWord2.IsChecked.Value;
            baWordBits[3] = cbTabUploadControlWord3.IsChecked.Value;
            baWordBits[4] = cbTabUploadControlWord4.IsChecked.Value;
            baWordBits[15] = cbTabUploadControlWord15.IsChecked.Value;

            // IsChecked.Value assumes a two-state checkbox; a null state would throw here.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value == true)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set",MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.device.CreateControlWordForAllDevices(baWordBits, true);
                }
            }
            else
            {
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                this.device.CreateControlWordForAllDevices(baWordBits, false);
            }

        }

        /// <summary>
        /// Sends a ushort setpoint to all devices, optionally saving it to EEPROM. It then copies
        /// the text into the Debug and Monitor setpoint boxes and logs a line. Text that is not a
        /// number from 0 to 65535 shows the error and changes nothing.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // The 1 asks UpdateStatusLog to add a line break after the text.
                UpdateStatusLog("Vout has been set to all devices !!", 1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            } 
        }

        #endregion
        
        #region >> EEPROM TAB <<
        /// <summary>
        /// The wait cursor stays on the whole time ReadEeprom runs on the UI thread. Afterwards the
        /// cursor is forced to Arrow.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// The customer-only radio button chooses the write area. Non-master users cannot see it,
        /// so its default checked state decides for them. A false result from WriteEeprom shows
        /// "Invalid eeprom data".
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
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
        /// Opens an edit dialog for the double-clicked EEPROM row. Clicks outside a row have no
        /// item container and return early. The row comes from SelectedIndex, which is cleared
        /// again before the dialog opens. On OK, the decimal box is written back to that row.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short sRowIdx;
            ItemsControl item = sender as ItemsControl;
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (item == null || source == null)
                return;

            // ContainerFromElement climbs from the clicked element to the list item that holds it.
            // Clicks on headers or empty space give null and return.
            var container = ItemsControl.ContainerFromElement(sender as ItemsControl,
                                                              e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            object obj = item.ItemContainerGenerator.ItemFromContainer(container);
            if (obj != null)
            {
                if (lvTabEepromEepromData.SelectedIndex  > -1)
                {
                    sRowIdx = (short) lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex  = -1;
                    // The dialog is filled with the row's address and its decimal, hex and ASCII
                    // texts from EepromContent at the same index as the list.
                    winEepromDataChange frmDevvalue = new winEepromDataChange(device.EepromData.EepromContent[sRowIdx].sAddress, device.EepromData.EepromContent[sRowIdx].sValDec,device.EepromData.EepromContent[sRowIdx].sValHex,device.EepromData.EepromContent[sRowIdx].sValAscii);
                    // The mouse position is taken relative to the main window.
                    frmDevvalue.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    frmDevvalue.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    Nullable<bool> dialogResult = frmDevvalue.ShowDialog();
                    if (dialogResult == true)
                    {
                        // The decimal text is written as one byte, 0 to 255, into the row at the
                        // same index; other text shows a warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(frmDevvalue.tbDec.Text), (byte)sRowIdx);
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
        /// Creates or empties the chosen CSV first to prove it is writable, then lets the device
        /// write the table. A false result shows the format checklist message.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveFileDialog frmOpenFile = new SaveFileDialog();
            frmOpenFile.Title = "Save file";
            frmOpenFile.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> DialogResult = frmOpenFile.ShowDialog();
            if (DialogResult == true)
            {
                try
                {
                    File.Create(frmOpenFile.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (File.Exists(frmOpenFile.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                
                if (device.ExportEepromTable(frmOpenFile.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + 
                                    Environment.NewLine + " - Check CSV file format " + 
                                    Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                    " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }//if result OK
        }

        /// <summary>
        /// After checking that the file exists and confirming, the device reloads the table from
        /// the CSV. The list view follows through its DataContext on EepromData.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //Open file to read data from
            OpenFileDialog frmOpenFile = new OpenFileDialog();
            frmOpenFile.Title = "Open file";
            frmOpenFile.Filter = "CSV files (*.csv)|*.csv";

            Nullable<bool> DialogResult = frmOpenFile.ShowDialog();
            if (DialogResult == true)
            {                
                if (File.Exists(frmOpenFile.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (MessageBox.Show("Do you want to reload eeprom table ?" , "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    if (device.ImportEepromTable(frmOpenFile.FileName))
                    {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" +
                                        Environment.NewLine + " - Check CSV file format " +
                                        Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                        " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

            }//if result OK
        }

        #endregion

        #region >> CALIBRATION TAB <<

        private void btnTabCalibrationReadData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// First parses every calibration box without sending anything. One bad value, such as
        /// "70000" (overflow) or "abc", stops before any write. Only then is each value sent with
        /// its array index as the constant number, so the constants are either all sent or none
        /// are.
        /// </summary>
        private void btnTabCalibrationWriteAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                for (ushort i = 0; i < saCalibrationVals.Length; i++)
                {
                    Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (ushort i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst(i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends each entry's uiDefaultValue as constant i, in array order from 0 to 15. The
        /// editable boxes are not changed.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (ushort i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault(i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The returned bool is taken as the new mode: true changes the caption to "Disable…",
        /// false to "Enable…".
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, System.Windows.RoutedEventArgs e)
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
        /// Each single-constant button writes the box with the same digit as constant n. Text
        /// outside 0 to 65535 shows the error and sends nothing.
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
        #endregion

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }



        /// <summary>
        /// SetOutputVoltage reports a rejected setpoint by returning false. Only an accepted value
        /// is copied to the Upload and Debug setpoint boxes. Text that does not parse and a false
        /// result both show the same error.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {  
                if(device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value))
                {
                    tbTabUploadSetVoutVoltage.Text=tbTabMonitorSetVoltage.Text;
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
        /// Writes the interval straight to the device field and mirrors the choice to the Monitor
        /// combo, whose handler also resizes the chart series. A non-numeric entry sets the
        /// interval to 0 and turns endless reading off.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                this.cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;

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
            if ( MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors" ,MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {            
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Clicking a Debug lamp for bits 32 to 47 asks the device to change that bit of its status
        /// word. Each handler passes its own bit number.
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
        /// Uses the Monitor tab's save-to-EEPROM checkbox. The setpoint boxes on the other tabs are
        /// updated whatever SetOutputVoltage returns.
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
             if ( MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + System.Environment.NewLine +
                                 "Next device start-up will follow this settings." , "Save Configuration" ,MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        
        #region >> COMMON PROCEDURES <<

        /// <summary>
        /// Toggles reading based on the button caption, which serves as the state. On "Read" it
        /// sets the interval from the custom box or the list, switches both buttons to "Stop" and
        /// sizes the chart series. On "Stop" it stops reading. The Monitor and Debug buttons always
        /// show the same caption.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bRet=false;

            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // The custom box is enabled only when the last list entry is selected. Its value
                // is multiplied by 1000, so 5 is sent as 5000.
                if (tbTabMonitorCustomReadInterval.IsEnabled == true)
                {
                    try
                    {
                        device.SetMonitorReadInterval((uint)(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000));
                        bRet = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bRet = false;
                    }
                }
                else
                {
                    try
                    {
                        // Text from a non-numeric entry, such as the first list entry, fails here
                        // and leaves bRet false.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bRet = true;
                    }
                    catch
                    {
                        bRet = false;
                    }
                }

                // On success, endless reading is set, both buttons switch to "Stop" and log
                // enabling is locked while reading runs.
                if (bRet == true)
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
                    // On failure, the interval becomes 0, endless reading is cleared and the bound
                    // display values are cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";

                    device.DevReadBackData.ClearBindingData();                    

                }

                // ReadDeviceData is called on both paths. A false return puts both captions back
                // to "Read" and unlocks logging.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);

                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;

                }

        
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping also unlocks the log button that starting locked.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;

            }
        }

        /// <summary>
        /// Shared by the Monitor and Debug standby buttons; the device call's result changes
        /// nothing in the panel.
        /// </summary>
        private void StandBy()
        {
            if (device.SetStandBy() == true)
            {
            }
            else
            {
            }

        }
        private void Inhibit()
        {
            if (device.SetInhibit() == true)
            {
            }
            else
            {
            }

        }
        /// <summary>
        /// Asks first, because the message tells the user the new mode needs Save Config and a PSU
        /// restart before it applies.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + System.Environment.NewLine + System.Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", 
                "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase() == true)
                {
                }
                else
                {
                }
            }
        }
        private void SetOVP()
        {
            if (device.SetOVP() == true)
            {
            }
            else
            {
            }
        }
        #endregion

        #region >> INTERFACE FUNCTIONS <<
        /// <summary>
        /// Sets the page now and again at Render priority. The second assignment is applied after
        /// the work already queued on the dispatcher, so the chosen page holds even if queued work
        /// changes the selection.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }));
        }

        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }
        /// <summary>
        /// Invoke at Background priority waits until the dispatcher has done all work queued at
        /// higher priority, such as layout and rendering. The UI then updates during a long call on
        /// the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(delegate { }));
        }

        /// <summary>
        /// Slides chart 1's X window when the count passes its end. For example, with a 600 range
        /// and a count of 601, the axis becomes 1..601. The Y axis only grows: a maximum value of
        /// 50 over the 10 limit sets it to 60.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The span is recomputed from the selected range entry, so a range combo with no
                // selection would make this indexing throw.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = (double)uiMaxVal * 1.2;

            }
        }



        /// <summary>
        /// Same rule as UpdateChart1Axis, for chart 2's axes and range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = (double)uiMaxVal * 1.2;

            }
        }

        /// <summary>
        /// Same rule as UpdateChart1Axis, for chart 3's axes and range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = (double)uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clears the Y-axis maximum of chart 1's first series to null, which gives that axis
        /// automatic scaling until a selection sets a maximum again.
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
        /// A new_line value of 1 adds a line break after the text; any other value appends it as
        /// is. The box is scrolled to the end so the newest text stays visible.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line )
        {
            if (new_line == 1)
                text += System.Environment.NewLine;

            this.tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd(); // AutoScroll
        }


        /// <summary>
        /// The value is shown as given, so it must fit the range set for the progress bar.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            this.pbarTabUploadProgress.Value = (double)uiVal;
        }
        #endregion





    }//class    
}
