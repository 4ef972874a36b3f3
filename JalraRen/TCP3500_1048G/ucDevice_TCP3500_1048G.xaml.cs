/*
 * Provides the device panel for one power supply unit on the bus: info, monitor, debug, EEPROM,
 * calibration and upload tabs. Most buttons forward to the Device_TCP3500_1048G held in device,
 * and the tabs show that object's read-back data through one-way bindings. On each Loaded event
 * the control builds arrays of small records that tie each indicator rectangle or value box to a
 * property path and bit index, fills the chart and interval lists once, and adds the calibration
 * child control once. Read and Stop, and the log state, are tracked through button captions that
 * several handlers read and write, so those texts must stay in step. The device calls back into
 * the public methods to move chart axes, append to the status log, move the progress bar and
 * switch tabs. device must be set, which only the four-argument constructor does, before the
 * control loads, because Initialize and the Loaded handler both use it.
 */
using System.ComponentModel;
using System.Timers;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Resources;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucDevice_TCP3500_1048G.xaml
    /// </summary>
    public partial class ucDevice_TCP3500_1048G : UserControl
    {
        /// <summary>
        /// structure of the status bit 
        /// </summary>
        private struct StatusBit
        {
            /// <summary>
            /// The rectangle whose Fill shows this bit's state; the binding built in the
            /// constructor drives its colour.
            /// </summary>
            public Rectangle recBit;
            /// <summary>
            /// Label beside the rectangle; its Content is set once from the constructor text and is
            /// not bound.
            /// </summary>
            public Label lBit;
            /// <summary>
            /// The binding applied to recBit's Fill, stored with the record after the constructor
            /// sets it on the rectangle.
            /// </summary>
            public Binding bind;
            /// <summary>
            /// Construtor for the status bit structure
            /// </summary>
            /// <param name="_recBit">Rectange element</param>
            /// <param name="_lBit">Label element</param>
            /// <param name="_sLabel">string label element</param>
            /// <param name="_bLogicInverted">invert bit</param>
            /// <param name="_sBindingSource">Source where should be binding pointed - variable form data context in this case</param>
            /// <param name="_bBitIdx">bit index</param>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                // A struct constructor must assign every field before it returns, so recBit, lBit
                // and bind are all set here.
                this.recBit = _recBit;
                this.lBit = _lBit;
                // The label text is written straight into the passed Label, so the caller only
                // supplies the element and the text.
                this.lBit.Content = _sLabel;
                // Each bit gets its own Binding because each carries its own converter parameter
                // and possibly a different converter.
                bind = new Binding();
                // Inverted bits use the other converter, so the same bit state shows the opposite
                // colour.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                // The path names a property on the data context, which Initialize sets to
                // device.DevReadBackData; for example "uiaDebugStatusWords" or "uiStatusWord".
                bind.Path = new PropertyPath(_sBindingSource);
                // The converter receives the bit index as a string and picks that bit from the
                // bound status value.
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay means a change in the source property repaints the rectangle through the
                // converter, while the rectangle never pushes anything back.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The rectangle colour follows the bound status property one way only; the device
                // data context drives it.
                _recBit.SetBinding(Shape.FillProperty, bind);
            }
        }

        /// <summary>
        /// structure of the read back value
        /// </summary>
        private struct ReadBackValue
        {
            /// <summary>
            /// Text box that shows the bound read-back value.
            /// </summary>
            public TextBox tbVal;
            /// <summary>
            /// Label shown beside the value box.
            /// </summary>
            public Label lVal;
            /// <summary>
            /// Name taken from the device's monitor value table; the chart selection lists are
            /// filled with these names in array order.
            /// </summary>
            public string sValueName;
            /// <summary>
            /// The binding applied to the text box's Text, stored with the record.
            /// </summary>
            public Binding bind;
            /// <summary>
            /// Copy of the label text, kept so the chart handlers can use it as the Y axis title
            /// when this value is charted.
            /// </summary>
            public string sLabel;
            /// <summary>
            /// Construtor for the read back value structure
            /// </summary>
            /// <param name="_tbVal">Textbox element</param>
            /// <param name="_lVal">Label element</param>
            /// <param name="_sLabel">string label element</param>
            /// <param name="_sBindingSource">Source where should be binding pointed - variable form data context in this case</param>
            /// <param name="_sValueName">value variable name</param>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                // As with StatusBit, every field of the struct is assigned in the constructor.
                this.tbVal = _tbVal;
                this.lVal = _lVal;
                // The same text is shown in the label and stored in sLabel, so the chart title
                // matches the label beside the box.
                this.lVal.Content = _sLabel;
                this.sLabel = _sLabel;
                this.sValueName = _sValueName;
                bind = new Binding();
                // The path is a property on the device read-back data, for example "uiVout" for
                // the output voltage box.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The text box shows the bound read-back property one way only; typing in it is
                // never written back.
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        /// <summary>
        /// structure for calibration values
        /// </summary>
        public struct CalibrationVal
        {
            /// <summary>
            /// Box the user edits; Write All and the per-row Write handlers parse its text as
            /// UInt16, so only 0 to 65535 is accepted.
            /// </summary>
            public TextBox tbValue;
            /// <summary>
            /// Box that displays uiDefaultValue as text.
            /// </summary>
            public TextBox tbDefaultValue;
            /// <summary>
            /// Label for the calibration row.
            /// </summary>
            public Label lValue;
            /// <summary>
            /// The value Write Default sends for this row, for example 32768 for the gain entries
            /// and 0 for the offsets.
            /// </summary>
            public UInt16 uiDefaultValue;
            /// <summary>
            /// Construtor for the calibration data structure
            /// </summary>
            /// <param name="_tbDefaultValue">Default value Textbow element</param>
            /// <param name="_uiDefaultValue">default value</param>
            /// <param name="_tbValue">Value textbox</param>
            /// <param name="_lValue">Value label</param>
            /// <param name="_sLabel">Label</param>
            public CalibrationVal(TextBox _tbDefaultValue,UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                // Every field is assigned in the constructor, as a struct constructor requires.
                this.tbValue = _tbValue;
                this.tbDefaultValue = _tbDefaultValue;
                this.lValue = _lValue;
                // The row label text is written straight into the passed Label.
                this.lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;

                // The default box is filled once at construction. Write Default uses
                // uiDefaultValue, not this text.
                tbDefaultValue.Text = uiDefaultValue.ToString();                
            }
        }

        /// <summary>
        /// Array of the bits defind in structure
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Array of the bits defind in structure
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Array of the bits defind in structure
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Array of the bits defind in structure
        /// </summary>
        private StatusBit[] saWarningBits;
        /// <summary>
        ///  Array of the read back values defind in structure
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Array of the calibration control values defind in structure
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// Array for the calibration status bits
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;
        /// <summary>
        /// Varaiable for defined x axis range for the plots
        /// </summary>
        public UInt16 uiChart1AxisXRange;
        /// <summary>
        /// Varaiable for defined x axis range for the plots
        /// </summary>
        public UInt16 uiChart2AxisXRange;
        /// <summary>
        /// Varaiable for defined x axis range for the plots
        /// </summary>
        public UInt16 uiChart3AxisXRange;
        /// <summary>
        /// Variable which is array of strings defining the values in the AxisRange for the plots - selection dropbow box 
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };
        /// <summary>
        /// Variable with connected device
        /// </summary>
        public Device_TCP3500_1048G device = null;
        /// <summary>
        /// Variable with connected calibration user control
        /// </summary>
        public ucCalibration_TCP3500_1048G calib = null;
        /// <summary>
        /// Constructor of the device control
        /// </summary>
        public ucDevice_TCP3500_1048G()
        {
            // With this constructor device stays null; Initialize and the Loaded handler both
            // dereference it, so a caller must assign device before the control loads.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor of the device control
        /// </summary>
        /// <param name="devTCP">device</param>
        /// <param name="sDevName">name of the device</param>
        /// <param name="bDevId">device type id</param>
        /// <param name="bDevAddress">device address </param>
        public ucDevice_TCP3500_1048G(Device_TCP3500_1048G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            // Builds the controls first so the named elements used below exist.
            InitializeComponent();
            // device must be set before the control loads, because Initialize binds the tabs to
            // its data.
            device = devTCP;
            // The current-address box starts with the device's own bus address as text.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            // Starts on the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;

            // EEPROM write, import and export, and the write-target options, are shown only for
            // a master licence.
            if (!License.isMasterLicense)
            {
                // Hidden, unlike Collapsed, keeps the buttons' layout space, so the other controls
                // on the EEPROM and upload rows stay where they are.
                btnTabEepromWrite.Visibility = Visibility.Hidden;                 
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// FUnction to initiate controls in device control program part.
        /// </summary>
        public void Initialize()
        {
            // All tabs bind to the device's read-back data; the EEPROM list uses its own data
            // context.
            this.tcDeviceControlTabs.DataContext = device.DevReadBackData;
            // Every tab header is collapsed, so the user cannot switch tabs here; the program
            // chooses the visible tab through SelectTab.
            tabiInfo.Visibility = Visibility.Collapsed;

            // Collapsed headers take no space, so only the content of the selected tab is seen.
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;
            // With no background the tab control lets its parent's background show through.
            tcDeviceControlTabs.Background = null;

            // The EEPROM list view binds to the device's EEPROM data rather than to the read-back
            // data set above.
            lvTabEepromEepromData.DataContext = device.EepromData;
            // The upload address list shows DevicesConnectedList directly; while ItemsSource is
            // set its Items cannot be edited, which is why the address-set handler only refreshes
            // it.
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Visit every tab once so each tab's content is created and bound before it is first
            // used, then return to the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;

            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on every Loaded event: Initialize and the indicator arrays are rebuilt each time,
        /// while the combo box lists and the calibration control are guarded so they are created
        /// only once.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run first, since it sets the data context that the bindings created below
            // resolve against.
            Initialize();
            // Turns the embedded device image resource into a BitmapImage for the info tab.
            BitmapImage bmi = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_1048g);
            imgTabInfoDeviceImage.Source = bmi;

            // Both tabs share the same interval list and start on its first entry.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // The monitor interval list starts on its first entry.
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            // The debug interval list starts on the same first entry.
            cbTabDebugReadInterval.SelectedIndex = 0;

            #region DEBUGBIT MAP CONTROLS
            // Each entry ties bit N of uiaDebugStatusWords to rectangle N, using the index as
            // converter parameter; bits 48 to 58 have no entry. Bits 0 to 24 and 59 to 61 pass
            // true and use StatusToColorInverted, while bits 25 to 47 and bit 62 use
            // StatusToColor. The array holds 52 entries.
            saDebugStatusBits = new StatusBit[]{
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
                new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords",10),
                new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords",11),  
                 new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords",12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords",13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords",14),
                 new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords",15),
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords",16),                
                 new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords",17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords",18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords",19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords",20),
                 new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords",21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords",22),                
                 new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords",23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords",24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords",25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords",26),
                 new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords",27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords",28),                
                 new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords",29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords",30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords",31),
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords",32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords",33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords",34),
                   new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords",35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ", false, "uiaDebugStatusWords",36),                
                 new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords",37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords",38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords",39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords",40),
                  new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords",41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords",42),                
                 new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords",43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords",44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords",45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords",46),
                  new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords",47),
                     new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords",59),
                    new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error", true, "uiaDebugStatusWords",60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords",61),
                   new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords",62),};
            #endregion

            #region STATUSBIT MAP CONTROLS
            // Eight entries for bits 0 to 7 of uiStatusWord; bit 4 (Present) is the only one that
            // uses the non-inverted converter.
            saStatusBits = new StatusBit[] { 
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ",true,"uiStatusWord",0), 
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ",true,"uiStatusWord",1),  
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable",true,"uiStatusWord",2), 
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW",true,"uiStatusWord",3), 
                 new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present",false,"uiStatusWord",4), 
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW",true,"uiStatusWord",5), 
                  new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy",true,"uiStatusWord",6), 
                 new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase",true,"uiStatusWord",7)  };  
           
            #endregion

             #region ERRORBIT MAP CONTROLS
            // Bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of uiErrorIndicator2, all with the
            // inverted converter; bits 0 and 1 of uiErrorIndicator1 have no indicator.
            saErrorBits = new StatusBit[] { 
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ",true,"uiErrorIndicator1",2), 
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ",true,"uiErrorIndicator1",3), 
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV",true,"uiErrorIndicator1",4), 
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV",true,"uiErrorIndicator1",5), 
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current",true,"uiErrorIndicator1",6), 
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp",true,"uiErrorIndicator1",7), 
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power",true,"uiErrorIndicator1",8), 
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current",true,"uiErrorIndicator1",9), 
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error",true,"uiErrorIndicator1",10), 
                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail",true,"uiErrorIndicator2",0) ,
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail",true,"uiErrorIndicator2",1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail",true,"uiErrorIndicator2",2)
                 };
             #endregion


             #region WARNINGTBIT MAP CONTROLS
            // Only bits 7, 8 and 11 of uiWarningIndicator are shown, each with the inverted
            // converter.
            saWarningBits = new StatusBit[] { 
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ",true,"uiWarningIndicator",7), 
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ",true,"uiWarningIndicator",8), 
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ",true,"uiWarningIndicator",11) 
                 };   
             #endregion

            #region CALIBRATION CONST CONTROLS
            // Array position is the calibration constant index used by WriteCalibrationConst, so
            // the order must match the per-row Write handlers 0..15.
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
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2") };

            #endregion

            #region CALIBRATION CONTROLS
            // Shares debug status bit 62 with the debug tab, so both indicators show the same
            // state.
            saCalibrationStatusBits = new StatusBit[] { 
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords",62)
            };
            #endregion

            #region READ BACK VALUES
            // The order of these entries defines the chart selection list and the index into
            // saMonitorReadBackValues.
            saReadBackValues = new ReadBackValue[] { 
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
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName) }; 
            #endregion
            

            #region CHART AXIS RANGE SELECTION
            // The lists are filled only when empty, so a repeated Loaded event does not add
            // duplicate entries.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Builds "1 min", "10 min", "30 min" and "60 min"; the range handlers later read
                // the plain minutes from sAxisXRangeInMinutes by index, not from this item text,
                // so both must keep the same order.
                for(int x=0;x<sAxisXRangeInMinutes.Length;x++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[x]+" min");
                }
                // Index 1 is "10 min".
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Same list and "10 min" default for chart 2.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int x = 0; x < sAxisXRangeInMinutes.Length; x++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[x] + " min");
                }
                // Chart 2 starts at "10 min" as well.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Same list and "10 min" default for chart 3.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int x = 0; x < sAxisXRangeInMinutes.Length; x++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[x] + " min");
                }
                // Chart 3 starts at "10 min" as well.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }
            #endregion

            #region CHART SERIES SELECTION
            // Item 0 is "Off" and items 1 to 13 are the sValueName of each read-back entry, so an
            // item index minus one is the read-back index.
            if (cbTabMonitorChart1Selection .Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Adds one item per read-back entry, in array order.
                for (int x = 0; x < saReadBackValues.Length; x++)
                {                    
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[x].sValueName);
                }
                // Charts start at "Off".
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            // Same list for chart 2, with the same offset of one.
            if (cbTabMonitorChart2Selection .Items.Count == 0)
            {
                cbTabMonitorChart2Selection .Items.Add("Off");
                for (int x = 0; x < saReadBackValues.Length; x++)
                {                   
                    cbTabMonitorChart2Selection .Items.Add(saReadBackValues[x].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Same list for chart 3, with the same offset of one.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int x = 0; x < saReadBackValues.Length; x++)
                {                   
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[x].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            #endregion

            // The device builds the information text; it is read once per Loaded event.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            //Create Calibration user control and activate it inside one grid..
            if (calib == null)
            {
            // The null check means a repeated Loaded adds the child only once; adding the same
            // element to a second panel would throw because it already has a parent.
            calib = new ucCalibration_TCP3500_1048G(this);
            // Places the calibration control in the second row and column of the calibration grid.
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }
            
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }
       

        private void TimerTick(Object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        /// <summary>
        /// Resets the device address after a Yes/No warning prompt.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer calls ResetAddress; No leaves the device untouched.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Parses the new address as UInt16; empty or non-numeric text throws, shows the warning,
        /// and leaves the current-address box unchanged.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // The current-address box is updated only after SetAddress returns without
                // throwing.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
                // With no bound source the list holds plain items, so it is replaced by the single
                // new address; with a bound source only a refresh is allowed.
                if (lbTabUploadAddresses.ItemsSource == null)
                {
                    lbTabUploadAddresses.Items.Clear();
                    lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
                }
                else
                {
                    // Refresh re-reads the bound collection so any change in it is shown.
                    lbTabUploadAddresses.Items.Refresh();
                }
            
            }
            catch
            {
                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The device reads the firmware revision; this handler shows nothing itself.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Partial or invalid text while typing is ignored; only text that parses as a byte
                // reaches the device.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }

        /// <summary>
        /// Lets the user pick the log file path and creates the file at once.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used so a new file name can be entered.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Open file";
            // The filter offers CSV, XLSX or any file; the chosen extension does not change the
            // format passed to EnableLog.
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            // ShowDialog returns a nullable bool, so only an explicit true continues; cancelling
            // gives false.
            Nullable<bool> result = saveFileDialog.ShowDialog();
            //Write to tbTabUploadStatusLog 
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                // Creating the file here makes it exist, which Enable Log requires before logging
                // can start.
                try
                {
                    // File.Create returns an open stream; closing it at once releases the file so
                    // the logger can open it later. An existing file is truncated to zero length.
                    File.Create(saveFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Checks again that the file is now present before its path is taken.
                if (!File.Exists(saveFileDialog.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    // The path is kept only in this text box; Enable Log reads it from here.
                    tbTabInfoLogFile.Text = saveFileDialog.FileName;
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption holds the log state; the caption text must match these literals.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {

                // The file must still exist when logging is switched on; otherwise a message is
                // shown and every caption and control stays as it was.
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // "CSV" is passed as the format whatever extension the chosen file has.
                    device.EnableLog(true, tbTabInfoLogFile.Text,"CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // While logging runs, the file path and Browse button are locked so the target
                    // file cannot change.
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
                // Switching off passes the same path and format with false, then restores the path
                // box, Browse button, tooltip and status text to their idle state.
                device.EnableLog(false, tbTabInfoLogFile.Text,"CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";                 
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Monitor reads always use the non-broadcast mode and enable serial communication
            // first.
            device.bBroadCastEnabled = false;
            SerialCom_TCP3500_1048G.EnableSerialCom(true);
            // ReadBackEnable decides from the button captions whether to start or stop, so a
            // second click on Read stops reading.
            ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Numeric entries set the interval directly and disable the custom box. The series
                // lengths are then reapplied with the current axis ranges.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                // The series lengths come from uiChart1AxisXRange to uiChart3AxisXRange in
                // seconds; these hold 0 until an axis range selection has been handled.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

                // A numeric preset is in use, so the custom box is locked.
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                //if not occured its selection of the first index of the list-Stop was selected
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    // Zero is passed as the interval when Stop is chosen.
                    device.SetMonitorReadInterval(0);
                    
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                //Custom was selected
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length-1])
                {
                    // Custom also passes zero here; the custom interval itself is read from the
                    // text box later, when Read is clicked, in ReadBackEnable.
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }

            }
            // Keeps the debug tab's interval selection in step with the monitor tab whichever path
            // was taken.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same helper as the debug tab's Inhibit button, so both tabs act alike.
            Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same helper as the debug tab's stand-by button.
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Set2Phase asks for confirmation before it calls the device.
            Set2Phase();
        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same helper as the debug tab's OVP button.
            SetOVP();
        }

        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer calls ClearErrors; the prompt says it acts on all connected
            // devices.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?","Clear Errors",MessageBoxButton.YesNo,MessageBoxImage.Information)==MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(UInt16 uiControlWord)
        {
        }
       
        /// <summary>
        /// Turns on the second serial port controls and fills the port list.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is read again, so nothing happens if the box is no longer ticked when the
            // handler runs.
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                // Clears an old data context before the port list is replaced.
                if (cbTabMonitor2ndCOM.Items.Count>0) cbTabMonitor2ndCOM.DataContext = null;
                // The port list comes from COMport.GetPortNames each time the box is ticked.
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                // A first port is selected only when the list is not empty; an empty list leaves
                // no selection.
                if (cbTabMonitor2ndCOM.Items.Count > 0) cbTabMonitor2ndCOM.SelectedIndex = 0;
                // Tells the device that the second port is in use.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles between connecting and disconnecting, depending on the current
            // port state.
            if (!COMport2.Connected)
            {
                // The port name is the combo box's displayed text.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                // The second port uses the primary port's baud rate.
                COMport2.BaudRate = COMport.BaudRate;
                // The caption changes to Disconnect only when connect() returns true; on failure
                // it stays Connect.
                if (COMport2.connect())
                {
                    btnTabMonitoConnect2ndCOM.Content = "Disconnect";

                }
            }
            else
            {
                // The caption is reset before the port is closed.
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                // The port list, the device flag and the Connect button are all switched off
                // together.
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                // Unticking the box also closes the second port if it is open.
                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }
        }

        /// <summary>
        /// Saves the inhibit, stand-by and phase settings to EEPROM after a Yes/No prompt.
        /// </summary>
        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" +
                Environment.NewLine + "Next device start-up will follow this settings."
                , "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Only Yes calls the save; the debug tab's Save Config button asks the same
                // question.
                device.SaveControlConfiguration();
            }
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "Off"; with no selection the index is -1, which also takes the else
            // branch and passes -2 as the source.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // The combo box starts with "Off", so selected index 1 maps to read-back value 0.
                // This works only while the combo box and saReadBackValues keep the same order.
                device.SetChartSeriesSource(1,(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // The X axis restarts at 0 and spans the range in seconds, for example 0 to 600
                // for "10 min".
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                // Takes the Y axis title from the label of the same read-back entry, using the
                // same offset of one.
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                // The Y maximum restarts at 10; UpdateChart1Axis raises it as larger values
                // arrive.
                axisTabMonitorChart1AxisY.Maximum = 10;
                // The series length is reapplied with the same range in seconds.
                device.SetSeriesLength(1, uiChart1AxisXRange); 
            }
            else
            {
                // For "Off" this passes -1 as the source, together with the disabled flag.
                device.SetChartSeriesSource(1,(short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                // An empty title marks the chart as off.
                axisTabMonitorChart1AxisY.Title = "";
            }
           GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1, for chart 2 with its own axes and range.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             // Index 0, "Off", or no selection takes the else branch.
             if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2,(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                // Uses the same offset of one to find the Y axis title.
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange); 
            }
            else
            {
                device.SetChartSeriesSource(2,(short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same steps as chart 1, for chart 3 with its own axes and range.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (byte)(cbTabMonitorChart3Selection.SelectedIndex - 1),true);
                axisTabMonitorChart3AxisX.Minimum =0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                // Uses the same offset of one to find the Y axis title.
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex-1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange); 
            }
            else
             {  
                 device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex-1),false);
                 axisTabMonitorChart3AxisY.Title = "";
             }
            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped with no selection, so the minutes array is never read with an index of -1.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex >-1)
            {
                // Converts the chosen minutes into seconds for the axis and series length. For
                // example, "10" gives 600 and "60" gives 3600, which still fits a UInt16.
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // Keeps the current minimum and moves only the maximum, so the window width equals
                // the range; for example, a minimum of 100 with 600 seconds gives 100 to 700.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                // The series is resized to the same number of seconds.
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion for chart 2: "30" gives 1800 seconds.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Minutes times 60 gives seconds for chart 2.
                uiChart2AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion for chart 3: "1" gives 60 seconds.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Minutes times 60 gives seconds for chart 3.
                uiChart3AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        /// <summary>
        /// Picks a hex file and has a bootloader read and parse it.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Receives the parser's text report, which is appended to the log only on success.
            string sLogString;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            // CheckFileExists makes the dialog refuse names of files that do not exist.
            openFileDialog.CheckFileExists = true;
            // Hex files are offered first, with any file as a second choice.
            openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            Nullable<bool> result = openFileDialog.ShowDialog();
            //Write to tbTabUploadStatusLog 
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    device.Bootloader = new Bootloader_TCP3500_1048G();                    
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(openFileDialog.FileName, out sLogString))
                    {
                        tbTabUploadBrowse.Text = openFileDialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLogString);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // A new broadcast bootloader is created for each chosen file and replaces any
                    // one the device already held.
                    device.BootloaderBroadcast = new Bootloader_TCP3500_1048G_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);

                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    // OpenHexFile reads and parses the file; true puts the path into the upload
                    // box and appends the parser's report to the log.
                    if (device.BootloaderBroadcast.OpenHexFile(openFileDialog.FileName, out sLogString))
                    {
                        tbTabUploadBrowse.Text = openFileDialog.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLogString);
                    }
                    else
                    {
                        // On a parse failure the path box keeps its old text, and the fail status
                        // and a message box are shown.
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// An upload starts only when the upload address list has at least one device and the user
        /// confirms.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // GetDeviceToUploadListCount is the device's count of addresses queued for upload.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine
                    + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // All devices stop their communication, and the transmit buffer is emptied,
                    // before the bootloader takes over the bus.
                    for (int x = 0; x < DeviceManager.DevList.Count; x++)
                    {
                        DeviceManager.DevList[x].StopCommunication();
                        SerialCom_TCP3500_1048G.ResetTxBuffer();
                    }
                    // Short pause so traffic already in flight can finish before the upload
                    // starts.
                    Thread.Sleep(100);
                    // Browse opens the file in the broadcast bootloader and RunUpload uploads
                    // through it, so broadcast is turned on again in case Monitor Read turned it
                    // off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        // The bootloader reports progress, writes its log and uses the break
                        // button through these controls, so they must be set before RunUpload.
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        // The broadcast bootloader reports to the upload log, the progress bar and
                        // the break button through these fields.
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    }
                    // RunUpload runs only after the bootloader's log, progress bar and break
                    // button are set.
                    device.RunUpload();

                }
            }
            else
            {
                // With an empty list no device is stopped and nothing is uploaded.
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the log text; upload state is not touched.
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
                // BreakUpload is called on the broadcast bootloader created by Browse.
                device.BootloaderBroadcast.BreakUpload();
            }

            // After a break the non-broadcast path becomes the default again, but only when a
            // single-unit bootloader exists, so a later Break never selects one not created.
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The Broadcast box sets the flag directly; Monitor Read, Browse, Upload and Break
            // also overwrite it.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking clears the flag; the Browse, Upload and Break handlers set it to true
            // again.
            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Addresses above 127 are ignored without a message. Non-numeric or negative text
                // throws and shows the warning instead.
                if (!(Convert.ToUInt16(tbTabUploadAddAddress.Text) > 127))
                {
                    // The same text is parsed again as a byte; here it is at most 127, so it fits.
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
            // Empties the device's upload address list.
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            // The device searches the bus; this handler shows no result itself.
            device.SearchBus();
        }

        private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
        {
            
            // Only bits 0-4 and 15 come from check boxes; bits 5-14 are always sent as false.
            bool[] bData = new bool[16];
            // Bit 0 of the control word comes from its check box.
            bData[0] = cbTabUploadControlWord0.IsChecked.Value;
            bData[1] = cbTabUploadControlWord1.IsChecked.Value;
            bData[2] = cbTabUploadControlWord2.IsChecked.Value;
            bData[3] = cbTabUploadControlWord3.IsChecked.Value;
            bData[4] = cbTabUploadControlWord4.IsChecked.Value;
            // Bit 15 is the only high bit taken from a check box.
            bData[15] = cbTabUploadControlWord15.IsChecked.Value;

            // With the All box ticked, a Yes/No prompt is shown and only Yes sends the word with
            // true to every device in the list.
            if (cbTabUploadSetControlWordToAll.IsChecked.Value)
            {
                if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    device.CreateControlWordForAllDevices(bData, true);
                }
            }
            else
            {
                // The message is shown before the single-device send, with the error icon.
                MessageBox.Show("Control Word set only to one device ", "Control Word Set", MessageBoxButton.OK, MessageBoxImage.Error);
                // The false flag sends the control word to the current device only.
                device.CreateControlWordForAllDevices(bData, false);
            }
        }

        /// <summary>
        /// Sets one output voltage for all devices and copies it into the other tabs.
        /// </summary>
        private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The value is parsed as UInt16, so empty, negative or non-numeric text goes to
                // the catch; the save-to-EEPROM flag comes from the upload tab's box.
                device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), (bool)cbTabUploadSaveVoutToEeprom.IsChecked);                
                // Copies the accepted setpoint into the other tabs' voltage boxes so all three
                // stay the same.
                tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
                // The argument 1 adds a line break after the message in the upload log.
                UpdateStatusLog("Vout has been set to all devices !!",1);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // ReadEeprom runs on the UI thread, so the wait cursor is shown until it returns.
            Mouse.OverrideCursor = Cursors.Wait;
            // The EEPROM list updates through its binding to device.EepromData.
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Writes the EEPROM table; the customer-only radio button decides the flag, and false
        /// means internal and customer.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // WriteEeprom's return value picks the message: true reports success, false reports
            // invalid data.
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
        /// Opens an edit window for the double-clicked EEPROM row and writes back the edited value.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Holds the row index taken from the list before the selection is cleared.
            Int16 bSelIndex;

            // only do something when we actually clicked on an item
            ItemsControl ic = sender as ItemsControl;
            // The element actually clicked, used to find the row it lies in.
            DependencyObject dep = e.OriginalSource as DependencyObject;

            if (ic == null || dep == null)
                return;

            // Reacts only when the double click lands inside a row container, not on the header or
            // on empty space.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl,
                                                                         e.OriginalSource as DependencyObject);

            // Either null or UnsetValue means the click hit no row, so nothing opens.
            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            // Maps the row container back to its data item; null means the container holds no
            // item.
            object item = ic.ItemContainerGenerator.ItemFromContainer(container);

            if (item != null)
            {
                
                  // The list's SelectedIndex, not the item found above, picks the EEPROM row to
                  // edit.
                  if (lvTabEepromEepromData.SelectedIndex > -1)
                  {
                      // The index is saved and the selection cleared, so double-clicking the same
                      // row again raises a new selection.
                      bSelIndex = (Int16) lvTabEepromEepromData.SelectedIndex;
                      lvTabEepromEepromData.SelectedIndex = -1;
                      // The window is filled with the row's address and its value as decimal, hex
                      // and ASCII text.
                      winEepromDataChange eeprmData = new winEepromDataChange(device.EepromData.EepromContent[bSelIndex].sAddress,
                          device.EepromData.EepromContent[bSelIndex].sValDec,
                          device.EepromData.EepromContent[bSelIndex].sValHex,
                          device.EepromData.EepromContent[bSelIndex].sValAscii);
                      // Opens the edit window at the mouse position relative to the main window.
                      eeprmData.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                      eeprmData.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                      // ShowDialog blocks until the window closes; only a true result writes the
                      // value back.
                      if (eeprmData.ShowDialog() == true)
                      {
                          // Writes the edited decimal value back to the selected EEPROM row index;
                          // text that is not 0 to 255 shows a warning.
                          try
                          {
                              device.UpdateEepromData(Convert.ToByte(eeprmData.tbDec.Text), (byte)bSelIndex);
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
        /// Saves the current EEPROM table to a CSV file chosen by the user.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Save file";
            // Only CSV is offered, matching the format ExportEepromTable writes.
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                // Creates or truncates the target file, so the existence check that follows
                // confirms that it can be written.
                try
                {
                    File.Create(saveFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The file must exist after creation before the table is written into it.
                if (!File.Exists(saveFileDialog.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    // ExportEepromTable returns false on failure; the message lists likely causes
                    // such as a locked file or a bad format.
                    if (device.ExportEepromTable(saveFileDialog.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !"+Environment.NewLine+
                            " - Check if file is not used by another process"+Environment.NewLine+
                            " - Check CSV file format "+Environment.NewLine+
                            " - Check if they are no additional new line characters execpt end of line"+Environment.NewLine+
                            " - Check data in file"
                            , "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the EEPROM table from a CSV file after a confirmation.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {


            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = openFileDialog.ShowDialog();

            if (result == true)
            {

                // Existence is checked again after the dialog closes, before any question is
                // asked.
                if (!File.Exists(openFileDialog.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                     // The user confirms before the table in the device object is replaced from
                     // the file.
                     if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                     {
                    // ImportEepromTable returns false on failure, and the same list of causes is
                    // shown as for export.
                    if (device.ImportEepromTable(openFileDialog.FileName))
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

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            // The device reads every calibration constant; the boxes are not changed here.
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Every box is checked first; a non-numeric box shows a message and nothing is written.
            try
            {
                for (int x = 0; x < saCalibrationVals.Length; x++)
                {
                    // The parsed value is thrown away; this pass only checks, so text such as
                    // 70000 or -1 stops the write before any constant is sent.
                    Convert.ToUInt16(saCalibrationVals[x].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int x = 0; x < saCalibrationVals.Length; x++)
            {
                // The second pass parses again and writes constant x, in index order 0 to 15.
                device.WriteCalibrationConst((UInt16)x, Convert.ToUInt16(saCalibrationVals[x].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the device without asking for confirmation.
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int x = 0; x < saCalibrationVals.Length; x++)
            {
                // Writes the stored defaults by index, in the same order as the calibration table.
                device.WriteCalibrationConstDefault((UInt16)x, (UInt16)saCalibrationVals[x].uiDefaultValue);
            }
        }

        /// <summary>
        /// Toggles calibration mode; the caption follows the device's answer.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // True shows Disable on the button and false shows Enable.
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
        /// Index 0 is Vin L12 Gain; each per-row handler uses a fixed index that must match its row
        /// in saCalibrationVals.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty text, non-numeric text or a value above 65535 throws in Convert.ToUInt16,
                // and only the message is shown.
                device.WriteCalibrationConst((UInt16)0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch 
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 1, Vin L23 Gain.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 2, Vin L31 Gain.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 3, Pwm Iprim, whose stored default is 600.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 4, Vout Set Gain1.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 5, Vout Set Offset1.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 6, Vint Gain.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 7, Vint Offset.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 8, Vout Gain.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 9, Vout Offset.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 10, Iout Gain.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 11, Iout Offset.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 12, Iout PWM, whose stored default is 2500.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 13, Vout PWM, whose stored default is 50000.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 14, Vout Set Gain2.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 15, Vout Set Offset2, the last entry of the table.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst((UInt16)15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the EEPROM without asking for confirmation.
            device.ClearEeprom();
        }

        /// <summary>
        /// Sets Vout on this device only, through SetOutputVoltage rather than the upload tab's
        /// SetOutputVoltageGlobal.
        /// </summary>
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
                // The other two tabs' voltage boxes are updated only after the call returns
                // without throwing.
                tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text; 
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // ulReadInterval is set directly here, without going through
                // SetMonitorReadInterval.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Mirrors the choice to the monitor tab. Its handler then mirrors it back, and the
                // second assignment leaves the selection unchanged.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // A non-numeric debug selection stops endless reading.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            // Same confirmation and mode change as the monitor tab's button.
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the monitor tab's stand-by button, this one calls the device's stand-by for
            // all connected units.
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // Same helper as the monitor tab's Inhibit button.
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
             // Shares the Read and Stop logic with the monitor tab, but leaves bBroadCastEnabled
             // and serial communication as they are.
             ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Only Yes clears errors, as on the monitor tab.
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Clicking a rectangle for bits 32 to 47 asks the device to change that bit of the debug
        /// status word; for example, this one changes bit 32.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The index passed matches the rectangle's bit number.
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 33.
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 34.
            device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 35.
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 36.
            device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 37.
            device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 38.
            device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 39.
            device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 40.
            device.ChangeStatusWordBit(40);
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 41.
            device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 42.
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 43.
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 44.
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 45.
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 46.
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 47, the last one with a click handler.
            device.ChangeStatusWordBit(47);
        }

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               // Uses the monitor tab's save-to-EEPROM check box as well.
               device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
                // The other tabs' boxes are updated only after the voltage was accepted.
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
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" +
                   Environment.NewLine + "Next device start-up will follow this settings."
                   , "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Only Yes saves, as on the monitor tab.
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            // Same helper as the monitor tab's stand-by button.
            StandBy();
        }

        #region AUXIFUNCTIONS
        /// <summary>
        /// Starts or stops periodic reading for both the monitor and debug tabs, using the two Read
        /// buttons' captions as the state.
        /// </summary>
        public void ReadBackEnable()
        {
            // Becomes true only when an interval was parsed and passed to the device.
            bool bSetReadInterval = false;
            // Read and Stop are tracked through the captions of both tab buttons, which are always
            // set together.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // The custom box is enabled only while the last interval list item is chosen.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        // The custom interval is typed in seconds and passed on in milliseconds.
                        // For example, 5 becomes 5000.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bSetReadInterval = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bSetReadInterval = false;
                    }
                }
                else
                {
                    try
                    {
                        // Preset intervals are passed unchanged. A non-numeric entry such as the
                        // first or last list item throws and leaves reading off.
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        // A preset was accepted, so reading can start.
                        bSetReadInterval = true;
                    }
                    catch { bSetReadInterval = false; }
                }

                // On success, endless reading, Stop captions and series lengths are set before
                // ReadDeviceData is called below.
                if (bSetReadInterval)
                {
                    // Copies the interval text into the debug tab so both show the same choice.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    // Set before ReadDeviceData so the read sees endless mode.
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The series lengths use the current X ranges in seconds, for example 600 for
                    // "10 min".
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // Logging cannot be toggled while endless reading runs; it is re-enabled when
                    // reading stops or fails to start.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // With no interval the device gets 0 and endless mode is cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    // When no interval could be set, the bound read-back data is cleared so stale
                    // values are not shown.
                    device.DevReadBackData.ClearBindingData();
                }

                // A false result means no connection, so both buttons return to Read.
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
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // The device stops reading, both captions return to Read and logging can be
                // toggled again.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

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
            // The user confirms first, since the prompt says the new mode needs Save Config and a
            // PSU restart to take effect.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !",
                "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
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
        #endregion

        #region DEVICE CONTROL GUI

        /// <summary>
        /// Function to enable selected tab from program 
        /// </summary>
        public void SelectTab(byte bIdx)
        { 
            tcDeviceControlTabs.SelectedIndex = bIdx; 
            // Set the index now and again after pending work at Render priority, so the selection
            // still holds if later layout or selection changes arrive in the same pass.
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate() { tcDeviceControlTabs.SelectedIndex = bIdx; }), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        /// <summary>
        /// Function to return index of selected tab 
        /// </summary>
        ///  <return>Selected tab</return>
        public byte GetSelectedTab()
        {
            // The index is cast to byte, so -1 (no tab selected) becomes 255.
            return (byte) tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Because during waiting on rxbuffer device api was called computre seems freeze but is still in receiving loop. 
        /// This forwards user input on a windows message queue and carries it on. 
        /// This wouldn't be needed if rxbuffer would not block program.   
        /// </summary>
        public void DoEvents()
        {
            // Runs an empty delegate at Background priority, so queued input and render work is
            // processed before the call returns.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// This functions updates the max value of chart x axis. 
        /// According to value of count.
        /// </summary>
        /// <param name="uiCount">value to be counted</param>
        public void UpdateChart1Axis(UInt16 uiCount,UInt16 uiMaxVal)
        {           
            // The window moves only once the count passes the current maximum, so until then the
            // axis stays at 0 to the range.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = (double)uiCount;
                // Slides the X window so it ends at the newest sample and spans the selected
                // range. For example, a count of 700 with the 10 min range (600) gives an axis of
                // 100..700.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }

            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // Leaves 20 % headroom above the largest value. For example, a peak of 50 sets the
                // maximum to 60. The maximum only grows here and never shrinks.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal*1.2;
            }
        }

        /// <summary>
        /// This functions updates the max value of chart x axis. 
        /// According to value of count.
        /// </summary>
        /// <param name="uiCount">value to be counted</param>
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // Same sliding window as chart 1, using chart 2's range selection.
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = (double)uiCount;
                // Minimum is the new maximum minus the range in seconds.
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }

            // Same 20 % headroom rule as chart 1.
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal*1.2;
            }
        }

        /// <summary>
        /// This functions updates the max value of chart x axis. 
        /// According to value of count.
        /// </summary>
        /// <param name="uiCount">value to be counted</param>
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {
            // Same sliding window as chart 1, using chart 3's range selection.
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = (double)uiCount;
                // Minimum is the new maximum minus the range in seconds.
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            // Same 20 % headroom rule as chart 1.
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal*1.2;
            }
        }

        /// <summary>
        /// This function initiate chart 1
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// This function initiate chart 2
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// This function initiate chart 3
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// This function updates log window and new line if new_line==1. 
        /// </summary>
        /// <param name="text">Text to be send to the status</param>
        /// <param name="new_line">If new_line==1 new line character is added</param>
        public void UpdateStatusLog(string text, byte new_line)
        {
            // A line break is added only when new_line is exactly 1.
            if (new_line == 1) text = text + Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            // Keeps the newest log line in view.
            tbTabUploadStatusLog.ScrollToEnd();
        }

        /// <summary>
        /// Support function to update progress bar
        /// </summary>
        /// <param name="uiVal">Value to be set in progress baar</param>
        public void UpdateProgressBar(UInt16 uiVal)
        {
            // uiVal is used as is; the ProgressBar clamps a value outside its Minimum to Maximum
            // range.
            pbarTabUploadProgress.Value = uiVal;
        }

        #endregion

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Opens a new chart window on each click; nothing here keeps a reference to it.
            chart c = new chart();
            c.Show();
        }
    }
}
