/*
 * Gives one TXP3500-1048G device object a tabbed WPF front end for monitoring, debug control,
 * EEPROM editing, calibration and firmware upload. The constructor stores the device and hides the
 * EEPROM write, import and export controls unless the licence level is 9. The Loaded handler then
 * runs Initialize, which makes device.DevReadBackData the tab control's DataContext, and builds
 * arrays that bind rectangles and text boxes to that object's properties by path. Button, combo
 * box and double-click handlers turn user input into calls on the device object. The monitor and
 * debug tabs share one read state, which is kept in the captions of their two Read/Stop buttons.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Timers;
using System.Windows.Threading;

namespace JalraRen.TXP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucDevice_TXP3500-1048G.xaml
    /// </summary>
    public partial class ucDevice_TXP3500_1048G : UserControl
    {
        /// <summary>
        /// The device this control shows and commands. Nearly every handler below reads it or calls
        /// it, so it must be set, as the four-argument constructor does, before the Loaded event
        /// runs.
        /// </summary>
        public Device_TXP3500_1048G device = null;
        /// <summary>
        /// Calibration sub-control, created in the Loaded handler the first time it runs and then
        /// kept, so a later Loaded does not add a second copy to gTabCalibration.
        /// </summary>
        public ucCalibration_TXP3500_1048G calib = null;
        /// <summary>
        /// X-axis ranges offered to each chart, as minute counts in text. Handlers parse an entry
        /// and multiply it by 60: index 1 ("10") gives 600 and index 3 ("60") gives 3600, which
        /// still fits in a ushort.
        /// </summary>
        public string[] sAxisXRangeInMinutes = {"1","10","30","60" };
        /// <summary>
        /// X-axis span of chart 1, equal to 60 times the selected minutes. Its range combo's
        /// handler sets it, and it is passed to SetSeriesLength. It stays 0 until that combo first
        /// gets a selection, and the Loaded handler selects index 1, which makes it 600.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        /// <summary>
        /// Chart 2's span, kept the same way as chart 1's by its own range combo handler.
        /// </summary>
        public ushort uiChart2AxisXRange = 0;
        /// <summary>
        /// Chart 3's span, kept the same way as chart 1's by its own range combo handler.
        /// </summary>
        public ushort uiChart3AxisXRange = 0;
        /// <summary>
        /// 64 entries: entry i binds rectangle and label i of the debug tab to bit i of
        /// uiaDebugStatusWords. Bits 0 to 24, 59 to 61 and 63 use the inverted converter; bits 25
        /// to 58 and 62 use the normal one.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Ten entries for bits 0 to 9 of uiStatusWord. Only bit 4 uses the normal converter; the
        /// other nine use the inverted one.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Nine entries for bits 2 to 10 of uiErrorIndicator1 and three for bits 0 to 2 of
        /// uiErrorIndicator2. Every one of the twelve uses the inverted converter.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Four entries for bits 7, 8, 9 and 11 of uiWarningIndicator, all using the inverted
        /// converter.
        /// </summary>
        private StatusBit[] saWarningBits;
        /// <summary>
        /// 14 entries. Entry i shows one read-back property and takes its value name from
        /// device.saMonitorReadBackValues[i], so the device's array needs at least 14 entries. The
        /// same order sets the chart selection lists.
        /// </summary>
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// 18 entries. The position of an entry is the constant number that the write handlers
        /// send. The defaults are 32768, 600, 0, 2500 or 50000, as listed in the Loaded handler.
        /// Unlike its neighbours, this field is public.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// One entry, bound to bit 62 of uiaDebugStatusWords with the normal converter. This is the
        /// same bit as the debug tab's "Calibr Mode En" entry, so both rectangles follow one value.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;

        /// <summary>
        /// Pairs one indicator rectangle with its caption label and colours the rectangle from one
        /// bit of a bound property. The struct only keeps references. The binding it installs on
        /// the rectangle goes on working after the struct is gone.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            public Binding bind;

            public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                // The caption is written once here and is not bound, so it does not change with
                // the device data.
                lBit.Content = _sLabel;

                bind = new Binding();

                // The flag picks which of two converters turns the bit into a brush. Which colour
                // each converter gives for a set or clear bit is decided inside those converters.
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }

                // The path has no Source, so it resolves against the inherited DataContext.
                // Initialize sets that DataContext to device.DevReadBackData on
                // tcDeviceControlTabs, so the rectangle must sit inside that tab control and
                // Initialize must run first.
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                // The bit index travels as text in ConverterParameter, for example "63" for the
                // last debug entry. How that index selects a bit of the bound value is up to the
                // converter.
                bind.ConverterParameter = _bBitIdx.ToString();
                // OneWay: the device data drives the colour, and nothing flows back from the
                // rectangle.
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // SetBinding replaces any binding already on Fill. When a later Loaded rebuilds
                // the arrays, each rectangle is rebound rather than given a second binding.
                _recBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, bind);
            }
        }

        /// <summary>
        /// Binds one text box to a property of the read-back data. It also keeps the caption, which
        /// becomes a chart's Y-axis title, and the device's name for the value, which fills the
        /// chart selection lists.
        /// </summary>
        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            public ReadBackValue(System.Windows.Controls.TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                // The same caption goes on the label and into sLabel, so the chart axis title
                // matches the text next to the box.
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new Binding();

                // Like the StatusBit paths, this resolves against the tab control's DataContext.
                // No converter is set, so WPF's default conversion to text is used.
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Holds one calibration constant's edit box, its default box, its caption and its default
        /// number. Nothing here is bound: the write handlers read the edit box text, and the Write
        /// Default handler sends uiDefaultValue.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(System.Windows.Controls.TextBox _tbDefaultValue, ushort _uiDefaultValue, System.Windows.Controls.TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once from uiDefaultValue. Later edits to that box are
                // not read by anything in this class.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Leaves device null. The Loaded handler uses device straight away, so this form needs
        /// device assigned before the control is loaded.
        /// </summary>
        public ucDevice_TXP3500_1048G()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the control for devTCP. The binding and list setup waits for the Loaded event,
        /// when Initialize can set the DataContext those bindings use.
        /// </summary>
        public ucDevice_TXP3500_1048G(Device_TXP3500_1048G devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            // device is assigned before the address box is filled. If tbtabInfoAddr_TextChanged is
            // attached to that box, setting Text runs it, and that handler calls
            // device.SetAddressForGUI.
            device = devTCP;

            // The box shows the device's own address, taken from bDevAddr.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();


            // Starts on the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;


            //------------------------ Remove write eeprom buttons
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                // Collapsed rather than Hidden, so the five controls take no layout space. Only
                // licence level 9 keeps them; any other level, 0 included, hides all five.
                btnTabEepromWrite.Visibility = System.Windows.Visibility.Collapsed;
                btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Collapsed;
                btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Collapsed;
                rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Collapsed;
                rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Collapsed;
            }

            //------------------------
        }

        /// <summary>
        /// Sets the data sources for the tab control, the EEPROM list and the three charts. The
        /// Loaded handler calls it before it builds any binding array, because those bindings have
        /// no Source and rely on the DataContext set here.
        /// </summary>
        public void Initialize()
        {
            // Every path-only binding inside the tab control, such as uiVout or
            // uiaDebugStatusWords, is looked up on this object.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // The six tab headers are hidden, not collapsed, so they keep their space without
            // being seen. Switching tabs then goes through SelectedIndex, as SelectTab does.
            tabiInfo.Visibility = System.Windows.Visibility.Hidden;
            tabiMonitor.Visibility = System.Windows.Visibility.Hidden;
            tabiDebug.Visibility = System.Windows.Visibility.Hidden;
            tabiEEPROM.Visibility = System.Windows.Visibility.Hidden;
            tabiCalibration.Visibility = System.Windows.Visibility.Hidden;
            tabiUpload.Visibility = System.Windows.Visibility.Hidden;

            // A null Background lets whatever lies behind the tab control show through.
            tcDeviceControlTabs.Background = null;

            //------------------------
            lvTabEepromEepromData.DataContext = device.EepromData;

            //------------------------
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            //------------------------
            tcDeviceControlTabs.SelectedIndex = 0;

            // Tabs 1 to 5 are selected in turn before the selection returns to tab 0. Selecting a
            // TabItem makes the TabControl present that item's content, so each of the six tabs is
            // presented once during setup.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;


            // The walk ends on tab 0, so the control first appears with that tab selected.
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// WPF can raise Loaded more than once for the same control. Steps that add items are
        /// guarded by empty checks, and calib by a null check, so repeats add nothing twice; the
        /// binding arrays are rebuilt and rebound on each run.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            //----------------------
            BitmapImage imageSource = null;
            // The image resource name is built from this source file's path, which StackTrace gets
            // from the debug symbols. Without symbols GetFileName returns null, the Split on the
            // next line throws, and the catch below leaves the info tab without an image.
            try
            {
                String sClassName = new StackTrace(true).GetFrame(0).GetFileName();
                String[] sClassSplit = sClassName.Split('.');
                // Taking the third part from the end skips the ".xaml.cs" suffix, so dots in
                // folder names further up the path do not move the result.
                sClassName = sClassSplit[sClassSplit.Length - 3];
                sClassSplit = sClassName.Split('\\');
                // Keeps the last path segment and lower-cases it: ucdevice_txp3500-1048g in the
                // example.
                sClassName = sClassSplit[sClassSplit.Length - 1].ToLower();
                sClassName = sClassName.Replace("ucdevice_", "");
                // With the "ucdevice_" prefix removed, the name becomes dev_txp3500-1048g here,
                // and the next step changes it to dev_txp3500_1048g, the resource name looked up
                // below.
                sClassName = "dev_" + sClassName;
                sClassName = sClassName.Replace('-', '_');
                // GetObject returns null when no resource has that name. The cast and conversion
                // below then fail, and the info tab shows no image.
                object devpicture = Properties.Resources.ResourceManager.GetObject(sClassName);
                // The resource object is cast to a GDI+ bitmap and converted by
                // Device_Template.ReturnImage into the BitmapImage that WPF shows.
                imageSource = Device_Template.ReturnImage((System.Drawing.Bitmap)devpicture);
            }
            catch
            {
                imageSource = null;
            }

            // A null Source leaves the image element empty.
            imgTabInfoDeviceImage.Source = imageSource;

            //----------------------

            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // SelectedIndex is set on every pass, but only the first pass changes it, from -1
                // to 0. That single change raises the list's SelectionChanged handler, which sets
                // device.uiReadInterval from the first interval.
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            // Filled only while empty. These are the same intervals as the monitor list, so the
            // two handlers can mirror one selected item between the lists.
            if (cbTabDebugReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // The first selection here also raises the debug handler, which sets the monitor
                // list's SelectedItem to the same item.
                cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabDebugReadInterval.SelectedIndex = 0;
            }
            //----------------------

            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(recTabDebugStatusBit0,lTabDebugStatusBit0, "Error Primary", true, "uiaDebugStatusWords", 0),
                new StatusBit(recTabDebugStatusBit1,lTabDebugStatusBit1, "Warning Primary", true, "uiaDebugStatusWords", 1),
                new StatusBit(recTabDebugStatusBit2,lTabDebugStatusBit2, "Vin UV", true, "uiaDebugStatusWords", 2),
                new StatusBit(recTabDebugStatusBit3,lTabDebugStatusBit3, "Vin OV", true, "uiaDebugStatusWords", 3),
                new StatusBit(recTabDebugStatusBit4,lTabDebugStatusBit4, "L12 Vin UV", true, "uiaDebugStatusWords", 4),
                new StatusBit(recTabDebugStatusBit5,lTabDebugStatusBit5, "L23 Vin UV", true, "uiaDebugStatusWords", 5),
                new StatusBit(recTabDebugStatusBit6,lTabDebugStatusBit6, "L31 Vin UV", true, "uiaDebugStatusWords", 6),
                new StatusBit(recTabDebugStatusBit7,lTabDebugStatusBit7, "L12 Vin OV", true, "uiaDebugStatusWords", 7),
                new StatusBit(recTabDebugStatusBit8,lTabDebugStatusBit8, "L23 Vin OV", true, "uiaDebugStatusWords", 8),
                new StatusBit(recTabDebugStatusBit9,lTabDebugStatusBit9, "L31 Vin OV", true, "uiaDebugStatusWords", 9),
                new StatusBit(recTabDebugStatusBit10,lTabDebugStatusBit10, "OTP Primary Error", true, "uiaDebugStatusWords", 10),
                new StatusBit(recTabDebugStatusBit11,lTabDebugStatusBit11, "OTP Primary Warning", true, "uiaDebugStatusWords", 11),
                new StatusBit(recTabDebugStatusBit12,lTabDebugStatusBit12, "OC Primary", true, "uiaDebugStatusWords", 12),
                new StatusBit(recTabDebugStatusBit13,lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                new StatusBit(recTabDebugStatusBit14,lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                new StatusBit(recTabDebugStatusBit15,lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15),
                new StatusBit(recTabDebugStatusBit16,lTabDebugStatusBit16, "Error Secondary", true, "uiaDebugStatusWords", 16),
                new StatusBit(recTabDebugStatusBit17,lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                new StatusBit(recTabDebugStatusBit18,lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords",  18),
                new StatusBit(recTabDebugStatusBit19,lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                new StatusBit(recTabDebugStatusBit20,lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                new StatusBit(recTabDebugStatusBit21,lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords",21),
                new StatusBit(recTabDebugStatusBit22,lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                new StatusBit(recTabDebugStatusBit23,lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords", 23),
                new StatusBit(recTabDebugStatusBit24,lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25,lTabDebugStatusBit25, "Inhibit pin", false, "uiaDebugStatusWords",25),
                new StatusBit(recTabDebugStatusBit26,lTabDebugStatusBit26, "Enable pin", false, "uiaDebugStatusWords",26),
                new StatusBit(recTabDebugStatusBit27,lTabDebugStatusBit27, "Address INIT IN", false, "uiaDebugStatusWords",27),
                new StatusBit(recTabDebugStatusBit28,lTabDebugStatusBit28, "OT FAIL", false, "uiaDebugStatusWords",28),
                new StatusBit(recTabDebugStatusBit29,lTabDebugStatusBit29, "OUT OK", false, "uiaDebugStatusWords",29),
                new StatusBit(recTabDebugStatusBit30,lTabDebugStatusBit30, "IN OK", false, "uiaDebugStatusWords",30),
                new StatusBit(recTabDebugStatusBit31,lTabDebugStatusBit31, "Address Init OUT", false, "uiaDebugStatusWords", 31),
                new StatusBit(recTabDebugStatusBit32,lTabDebugStatusBit32, "INRUSH", false, "uiaDebugStatusWords", 32),
                new StatusBit(recTabDebugStatusBit33,lTabDebugStatusBit33, "PFC_ENA", false, "uiaDebugStatusWords", 33),
                new StatusBit(recTabDebugStatusBit34,lTabDebugStatusBit34, "DC-DC DIS", false, "uiaDebugStatusWords", 34),
                new StatusBit(recTabDebugStatusBit35,lTabDebugStatusBit35, "NA", false, "uiaDebugStatusWords", 35),
                new StatusBit(recTabDebugStatusBit36,lTabDebugStatusBit36, "OVP RST ", false,"uiaDebugStatusWords", 36),
                new StatusBit(recTabDebugStatusBit37,lTabDebugStatusBit37, "DC DC OCP", false, "uiaDebugStatusWords", 37),
                new StatusBit(recTabDebugStatusBit38,lTabDebugStatusBit38, "OT FAIL", false, "uiaDebugStatusWords", 38),
                new StatusBit(recTabDebugStatusBit39,lTabDebugStatusBit39, "OUT OK", false, "uiaDebugStatusWords", 39),
                new StatusBit(recTabDebugStatusBit40,lTabDebugStatusBit40, "IN OK", false, "uiaDebugStatusWords", 40),
                new StatusBit(recTabDebugStatusBit41,lTabDebugStatusBit41, "ACSH_OFF", false, "uiaDebugStatusWords", 41),
                new StatusBit(recTabDebugStatusBit42,lTabDebugStatusBit42, "Address INIT OUT", false, "uiaDebugStatusWords", 42),
                new StatusBit(recTabDebugStatusBit43,lTabDebugStatusBit43, "NA", false, "uiaDebugStatusWords", 43),
                new StatusBit(recTabDebugStatusBit44,lTabDebugStatusBit44, "NA", false, "uiaDebugStatusWords", 44),
                new StatusBit(recTabDebugStatusBit45,lTabDebugStatusBit45, "OVP_VO", false, "uiaDebugStatusWords", 45),
                new StatusBit(recTabDebugStatusBit46,lTabDebugStatusBit46, "PBUS FAIL", false, "uiaDebugStatusWords", 46),
                new StatusBit(recTabDebugStatusBit47,lTabDebugStatusBit47, "Address INIT IN", false, "uiaDebugStatusWords", 47),
                new StatusBit(recTabDebugStatusBit48,lTabDebugStatusBit48, "High/Low Line", false, "uiaDebugStatusWords", 48),
                new StatusBit(recTabDebugStatusBit49,lTabDebugStatusBit49, "Fan Control Dis", false, "uiaDebugStatusWords", 49),
                new StatusBit(recTabDebugStatusBit50,lTabDebugStatusBit50, "Margin Active", false, "uiaDebugStatusWords", 50),
                new StatusBit(recTabDebugStatusBit51,lTabDebugStatusBit51, "Primary OK", false, "uiaDebugStatusWords", 51),
                new StatusBit(recTabDebugStatusBit52,lTabDebugStatusBit52, "NA", false, "uiaDebugStatusWords", 52),
                new StatusBit(recTabDebugStatusBit53,lTabDebugStatusBit53, "Vout UV Detection En", false, "uiaDebugStatusWords", 53),
                new StatusBit(recTabDebugStatusBit54,lTabDebugStatusBit54, "2Phase Operation", false, "uiaDebugStatusWords", 54),
                new StatusBit(recTabDebugStatusBit55,lTabDebugStatusBit55, "Vout UV Detection En", false, "uiaDebugStatusWords", 55),
                new StatusBit(recTabDebugStatusBit56,lTabDebugStatusBit56, "SW OV Detection En", false, "uiaDebugStatusWords", 56),
                new StatusBit(recTabDebugStatusBit57,lTabDebugStatusBit57, "Vin SAG detected", false, "uiaDebugStatusWords", 57),
                new StatusBit(recTabDebugStatusBit58,lTabDebugStatusBit58, "Vout in range", false, "uiaDebugStatusWords", 58),
                new StatusBit(recTabDebugStatusBit59,lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
                new StatusBit(recTabDebugStatusBit60,lTabDebugStatusBit60, "Over Load Fail", true, "uiaDebugStatusWords", 60),
                new StatusBit(recTabDebugStatusBit61,lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords", 61),
                new StatusBit(recTabDebugStatusBit62,lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords", 62),
                new StatusBit(recTabDebugStatusBit63,lTabDebugStatusBit63, "Fan Fail", true, "uiaDebugStatusWords", 63),
            };


            //----------------------
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0,lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1,lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2,lTabMonitorStatusBit2, "Enable", true, "uiStatusWord",2),
                new StatusBit(recTabMonitorStatusBit3,lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4,lTabMonitorStatusBit4, "Present", false,"uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5,lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6,lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7,lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),
                new StatusBit(recTabMonitorStatusBit8,lTabMonitorStatusBit8, "Calib En", true, "uiStatusWord",8),
                new StatusBit(recTabMonitorStatusBit9,lTabMonitorStatusBit9, "No comm", true, "uiStatusWord", 9),
            };

            //----------------------
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit2,lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3,lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4,lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1",4),
                new StatusBit(recTabMonitorErrorBit5,lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
                new StatusBit(recTabMonitorErrorBit6,lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
                new StatusBit(recTabMonitorErrorBit7,lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
                new StatusBit(recTabMonitorErrorBit8,lTabMonitorErrorBit8, "Over Load", true, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit9,lTabMonitorErrorBit9, "OCP Prim", true, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit10,lTabMonitorErrorBit10, "PFC Fail", true, "uiErrorIndicator1", 10),

                new StatusBit(recTabMonitorError2Bit0,lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(recTabMonitorError2Bit1,lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(recTabMonitorError2Bit2,lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2),
            };
            
            //----------------------
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7,lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8,lTabMonitorWarningBit8, "Over Load ", true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit9,lTabMonitorWarningBit9, "Fan Fail ", true, "uiWarningIndicator", 9),
                new StatusBit(recTabMonitorWarningBit11,lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };

            //----------------------

            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768 ,tbTabCalibrationCalibVal0,lTabCalibrationCalibVal0, "Vin L12 Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768 ,tbTabCalibrationCalibVal1,lTabCalibrationCalibVal1, "Vin L23 Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768 ,tbTabCalibrationCalibVal2,lTabCalibrationCalibVal2, "Vin L31 Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault3, 600 ,tbTabCalibrationCalibVal3,lTabCalibrationCalibVal3, "Pwm Iprim" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768 ,tbTabCalibrationCalibVal4,lTabCalibrationCalibVal4, "Vout Set Gain1" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault5, 0 ,tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5, "Vout Set Offset1" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768 ,tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6, "Vint Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault7, 0 ,tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7, "Vint Offset" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768 ,tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8, "Vout Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault9, 0 ,tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9, "Vout Offset" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768 ,tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10, "Iout Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault11, 0 ,tbTabCalibrationCalibVal11,lTabCalibrationCalibVal11, "Iout Offset" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500 ,tbTabCalibrationCalibVal12,lTabCalibrationCalibVal12, "Iout PWM" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000 ,tbTabCalibrationCalibVal13,lTabCalibrationCalibVal13, "Vout PWM" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768 ,tbTabCalibrationCalibVal14,lTabCalibrationCalibVal14, "Vout Set Gain2" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault15, 0 ,tbTabCalibrationCalibVal15,lTabCalibrationCalibVal15, "Vout Set Offset2" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault16, 32768 ,tbTabCalibrationCalibVal16,lTabCalibrationCalibVal16, "Vmargin Gain" ),
                new CalibrationVal(tbTabCalibrationCalibValDefault17, 0 ,tbTabCalibrationCalibVal17,lTabCalibrationCalibVal17, "Vmargin Offset" ),
            };

            //----------------------
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0,lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62),
            };
            //----------------------

            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1 ,lTabMonitorVinL1 ,"VinL12 [Vac]" , "uiVinL1" ,device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2 ,lTabMonitorVinL2 , "VinL23 [Vac]" ,"uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3 ,lTabMonitorVinL3 , "VinL31 [Vac]" ,"uiVinL3",device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1 ,lTabMonitorFreqL1 , "FreqL12 [Hz]" ,"uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2 ,lTabMonitorFreqL2 , "FreqL23 [Hz]" ,"uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3 ,lTabMonitorFreqL3 , "FreqL31 [Hz]" ,"uiFreqL3",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb ,lTabMonitorTamb , "Tamb [degC]" ,"uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout ,lTabMonitorVout , "Vout [V]" ,"uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout ,lTabMonitorIout , "Iout [A]" , "uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout ,lTabMonitorPout , "Pout [W]" ,"uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint ,lTabMonitorVint , "Vint [V]" ,"uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref ,lTabMonitorVref , "Vref [mV]" ,"uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec ,lTabMonitorTsec , "Tsec [degC]" ,"uiTsec",device.saMonitorReadBackValues[12].sValName),
                new ReadBackValue(tbTabMonitorFanSpeed ,lTabMonitorFanSpeed , "Fan [rpm]" ,"uiFanSpeedRpm",device.saMonitorReadBackValues[13].sValName),
            };

            //----------------------
            {
                // The range list is filled only while empty, and index 1 is then selected. That
                // selection raises the range handler, which sets uiChart1AxisXRange to 60 × 10 =
                // 600 and passes it to SetSeriesLength.
                if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
                {
                    //Add only for first Device
                    for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    {
                        cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                    }
                    cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
                }

            }
            {
                // Same as chart 1: four entries, then index 1, which gives uiChart2AxisXRange =
                // 600.
                if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
                {
                    //Add only for first Device
                    for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    {
                        cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                    }
                    cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
                }
            }
            {
                // Same as chart 1: four entries, then index 1, which gives uiChart3AxisXRange =
                // 600.
                if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
                {
                    //Add only for first Device
                    for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    {
                        cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                    }
                    cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
                }
            }
            

            // Item 0 is "Off" and item k (k ≥ 1) is read-back value k-1, which is why the
            // selection handler subtracts one. Selecting index 0 here runs the handler's Off
            // branch.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                //Add only for first Device
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // Same layout as chart 1: "Off", then the 14 value names in saReadBackValues order.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                //Add only for first Device
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Same layout as chart 1: "Off", then the 14 value names in saReadBackValues order.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                //Add only for first Device
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            //----------------------
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            //----------------------

            //calibration ucontrol
            if (calib == null)
            {
            // The sub-control receives this control as its constructor argument. It is placed in
            // row 1, column 1 of the calibration tab's grid.
            calib = new ucCalibration_TXP3500_1048G(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }

            //----------------------
            device.UpdateReadInterval();
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;

        }

        /// <summary>
        /// Loads a firmware hex file into a new bootloader object on the device. On success the log
        /// gets the file name and OpenHexFile's own log text; on failure it gets the fail status
        /// and an error box appears.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Title = "Open file";

            openFileDialog1.Multiselect = false;
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // ShowDialog returns true only when a file was chosen. A cancelled dialog skips the
            // block below, so the device keeps whatever Bootloader it had.
            Nullable<bool> dialogOk = openFileDialog1.ShowDialog();
            string sLogBuf;

            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = false;

            if (dialogOk == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    // A new bootloader is made for each chosen file, so data parsed from an
                    // earlier file is not carried over.
                    device.Bootloader = new Bootloader_TXP3500_1048G();

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFileDialog1.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

                    // OpenHexFile reports through its return value and fills sLogBuf. The path box
                    // is updated only on success, so it keeps naming the last file that parsed.
                    if (device.Bootloader.OpenHexFile(openFileDialog1.FileName, out sLogBuf))
                    {
                        tbTabUploadBrowse.Text = openFileDialog1.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sLogBuf);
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
        /// After a Yes answer, stops communication with every listed device, re-enables this one,
        /// wires the upload UI into the bootloader and starts the firmware upload.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // StopCommunication runs on every device in DeviceManager.DevList. The static
                // ResetTxBuffer on the serial class is called once for each device in the list.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_TXP3500_1048G.ResetTxBuffer();
                }
                // Blocks the UI thread for 100 ms between stopping all the devices and re-enabling
                // this one.
                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // The log box, progress bar and break button are handed to the bootloader
                    // before StartFWUpload runs, and StartFWUpload gets this device's address.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
                device.Bootloader.BreakUpload();
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Only debug indicators 32 to 47 have click handlers here, each passing its own bit number
        /// to ChangeStatusWordBit. Indicators 0 to 31 and 48 to 63 only show their bits.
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
        /// Convert.ToUInt16 throws on empty text, letters or values above 65535, and
        /// IsChecked.Value throws when the check box is in its null state. Either throw happens
        /// before SetOutputVoltage, so the catch shows a message and no setpoint is sent.
        /// </summary>
        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabDebugSetVoltage.Text), cbTabDebugSaveVoutToEeprom.IsChecked.Value);
                tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// The wait cursor covers the read, which runs on the UI thread. Afterwards the override is
        /// set to Arrow rather than cleared.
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

            // Passes whether the customer-only radio button is checked, and WriteEeprom's result
            // chooses between the success and invalid-data messages.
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

        /// <summary>
        /// Shares StandBy with the monitor tab's button.
        /// </summary>
        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Keeps the debug and monitor interval lists on the same item. Setting the other list's
        /// SelectedItem raises that list's handler, which sets this list back to the item it
        /// already has; WPF raises SelectionChanged only on a real change, so the echo stops there.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 on the selected item turns a null selection into 0 and throws
                // on an item that is not numeric.
                device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;

            }
            catch
            {
                // Any conversion failure zeroes the interval and switches endless reading off.
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        /// <summary>
        /// Shares Set2Phase, with its confirmation box, with the monitor tab's button.
        /// </summary>
        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // Unlike StandBy, which goes through device.SetStandBy, this calls the device's
            // all-connected variant.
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
            // ClearErrors runs only after a Yes answer. The monitor tab has the same handler.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.ClearErrors();
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetFanSpeed(Convert.ToUInt16(tbTabDebugSetFanSpeed.Text));
            }
            catch
            {
                MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The monitor and debug tabs each have a Disable Fan button, and both make the same call.
        /// </summary>
        private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
        {
            device.DisableFan();
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        /// <summary>
        /// Constants are sent in index order, 0 to 17, one WriteCalibrationConst call per entry. Every
        /// box is checked first; a box that does not parse as a ushort shows a message and nothing
        /// is sent.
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
                // This parse cannot fail, because every text was just checked on the same thread.
                // The loop index becomes the constant number: entry 12 ("Iout PWM") goes out as
                // constant 12.
                device.WriteCalibrationConst((ushort)i, Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends uiDefaultValue for all 18 entries in index order, whatever the default boxes now
        /// show.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The caption follows EnableCalibrationMode's result: true shows "Disable Calibration
        /// Mode" and false shows "Enable Calibration Mode". The bit-62 indicators show the mode as
        /// read back from the device.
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
        /// Each single-constant button sends only its own box, with the constant number fixed in
        /// its handler. Handlers 0 to 17 match saCalibrationVals entries 0 to 17, and a box that
        /// does not parse as a ushort shows the same error box as Write All.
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

        /// <summary>
        /// The call goes straight to the device, with no confirmation box.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parsing and IsChecked.Value are both evaluated before the call, so bad text or a
                // null check state sends nothing and goes to the catch.
                device.SetOutputVoltage(Convert.ToUInt16(tbSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value);
                // Copied only after SetOutputVoltage returns, so both tabs show the last setpoint
                // that was sent.
                tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
            }
            catch
            {
                MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Disables broadcast and enables serial communication before ReadBackEnable toggles
        /// reading. The debug tab's Read button goes straight to ReadBackEnable without these two
        /// steps.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_TXP3500_1048G.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// Mirrors the debug list, as its handler does. It also re-sends each chart's current span,
        /// so the series lengths are set again whenever the interval changes.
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
                // A failed conversion stops endless reading and zeroes the interval, as in the
                // debug handler.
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
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.ClearErrors();
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
        }

        /// <summary>
        /// Starts or stops cyclic reading and is the one toggle behind both tabs' Read buttons. The
        /// state lives in the captions: "Read" means idle and "Stop" means reading. Starting
        /// disables the log enable button, so logging can only be switched while idle.
        /// </summary>
        public void ReadBackEnable()
        {
            // Either caption being "Read" counts as idle. Because both captions are always set
            // together, they normally agree.
            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                try
                {
                    // The interval comes from the monitor list's displayed text and is copied to
                    // the debug list first. Empty or non-numeric text makes Convert.ToUInt16
                    // throw, which lands in the catch.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);

                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // The chart series lengths are re-sent with each chart's current span before
                    // reading starts.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    // On failure, reading is switched off, both captions go back to "Read" and
                    // ClearBindingData is called on the read-back data.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;

                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData is called however the try block ended. A false return puts both
                // captions back to "Read" and re-enables the log button.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;

                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stopping calls ReadDeviceDataStop, then restores both captions and the log
                // button.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {
            if (device.SetStandBy()) { }
        }

        private void Inhibit()
        {
            if (device.SetInhibit()) { }
        }

        /// <summary>
        /// Changes the mode only after a Yes answer. The box tells the user that the new mode needs
        /// Save Config and a restart of the PSU.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase())
                { }
            }
        }

        private void SetOVP()
        {
            if (device.SetOVP()) { }
        }


        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Text that is not a byte value from 0 to 255, including empty text while the user is
        /// typing, is ignored, and SetAddressForGUI is not called for it.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));

            }
            catch
            { }
        }

        /// <summary>
        /// Sets the index at once and again through BeginInvoke at Render priority. The queued set
        /// runs after dispatcher work of higher priority that is already pending, so the index is
        /// applied a second time after that work.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            this.tcDeviceControlTabs.SelectedIndex = bIdx;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.tcDeviceControlTabs.SelectedIndex = bIdx; }), DispatcherPriority.Render, null);
        }

        /// <summary>
        /// An index of -1, meaning no selection, casts to 255 in C#'s default unchecked context.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)this.tcDeviceControlTabs.SelectedIndex;
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // Saves the inhibit, standby and 2/3-phase state only after Yes. The debug tab's
            // handler below makes the same call behind the same question.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.SaveControlConfiguration();
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.SaveControlConfiguration();
        }

        /// <summary>
        /// Invoke waits until the empty delegate has run at Background priority. By then the
        /// dispatcher has handled queued work of higher priority, such as input and rendering, so
        /// the UI can update during long work on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
        }

        /// <summary>
        /// Moves chart 1's X window forward only when a new point index passes the current maximum,
        /// and raises the Y maximum only upward. The Y maximum is reset to 10 only when a new value
        /// is chosen in the chart's selection list.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The window keeps the selected span. With "10 min" selected the span is 600, so a
                // count of 601 gives Maximum 601 and Minimum 1. The subtraction is done in int.
                axisTabMonitorChart1AxisX.Minimum = uiCount - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // Leaves 20% headroom: a new maximum of 50 gives an axis maximum of 60.
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and upward-only Y growth as UpdateChart1Axis, for chart 2 and its
        /// range list.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = uiCount - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and upward-only Y growth as UpdateChart1Axis, for chart 3 and its
        /// range list.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = uiCount - (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clears the upper bound of the series' dependent axis. With Maximum null, the axis works
        /// out its upper bound from its own range calculation.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)(chartTabMonitorChart1.Series[0])).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Clears chart 2's upper bound in the same way.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)(chartTabMonitorChart2.Series[0])).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Clears chart 3's upper bound in the same way.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)(chartTabMonitorChart3.Series[0])).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Index k above 0 points chart 1 at read-back value k-1. The X axis is reset to run from 0
        /// to the current span, the Y title becomes that value's caption and the Y maximum is reset
        /// to 10. Index 0 ("Off") passes -1 with false and clears the title.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // For example, selecting "Vout" at list index 8 passes 7, which is the position of
                // the Vout entry in saReadBackValues.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1, (Int16)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }

            // A full garbage collection is run after each change of data source.
            GC.Collect();
        }

        /// <summary>
        /// Same mapping as chart 1: list index k selects value k-1 for chart 2, and "Off" passes -1
        /// with false.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (Int16)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (Int16)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same mapping as chart 1: list index k selects value k-1 for chart 3, and "Off" passes -1
        /// with false.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (Int16)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (Int16)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// A selection of -1, meaning none, is ignored. Otherwise the span is stored, the X maximum
        /// moves to the minimum plus the span, and the same span goes to SetSeriesLength.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // "30 min" at index 2 gives 60 × 30 = 1800. With the minimum at 0, the axis then
                // runs from 0 to 1800.
                uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same steps as chart 1's range handler, for chart 2.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same steps as chart 1's range handler, for chart 3.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        /// <summary>
        /// Picks the log file path. The file is created on the spot and the path is shown only once
        /// the file exists.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Title = "Open file";
            saveFileDialog1.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            Nullable<bool> dialogOk = saveFileDialog1.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (dialogOk == true)
            {
                try
                {
                    // Creating the file and closing it at once leaves an empty file, truncating an
                    // existing one. This is what lets Enable Log's File.Exists check pass for the
                    // chosen path.
                    File.Create(saveFileDialog1.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!File.Exists(saveFileDialog1.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    tbTabInfoLogFile.Text = saveFileDialog1.FileName;
                }
            }
        }

        /// <summary>
        /// Toggles logging by the button's caption. While logging is on, the path box and the
        /// browse button are disabled so the path cannot change under an open log.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging starts only for a path that exists, as the browse step makes sure. A
                // typed path to a missing file shows a warning instead.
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
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Turning logging off passes the same path and format to EnableLog, with false as
                // the first argument.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");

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

        /// <summary>
        /// Opens an editor for the EEPROM row under the mouse. If the editor is confirmed, the new
        /// decimal value is written into the device's EEPROM table at that row.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Int16 i;

            ItemsControl item = sender as ItemsControl;
            DependencyObject obj = e.OriginalSource as DependencyObject;

            if (item == null || obj == null) return;

            // ContainerFromElement returns null when the click is not inside a row, for example on
            // a column header or the empty space below the rows. Only double-clicks on an item
            // reach the editor.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue) return;

            object dataItem = item.ItemContainerGenerator.ItemFromContainer(container);
            if (dataItem != null)
            {
                if ((Int16)lvTabEepromEepromData.SelectedIndex > -1)
                {
                    // The index is copied before the selection is cleared, because clearing makes
                    // SelectedIndex -1.
                    i = (Int16)this.lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;

                    // The editor starts with the row's address and its decimal, hex and ASCII
                    // texts from device.EepromData.
                    winEepromDataChange winEdit = new winEepromDataChange(device.EepromData.EepromContent[i].sAddress, device.EepromData.EepromContent[i].sValDec, device.EepromData.EepromContent[i].sValHex, device.EepromData.EepromContent[i].sValAscii);
                    // Left and Top take the mouse position relative to the main window.
                    winEdit.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    winEdit.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    Nullable<bool> dialogOk = winEdit.ShowDialog();
                    if (dialogOk == true)
                    {
                        // The new value is parsed from the dialog's decimal box as a byte, 0 to
                        // 255; the row index is cast to byte as well. Other text shows a warning.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(winEdit.tbDec.Text), (Byte)i);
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
        /// Creates an empty file first, so a path that cannot be created is reported before
        /// ExportEepromTable runs. The export's own result then picks the success message or the
        /// file-format message.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Title = "Save file";
            saveFileDialog1.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> dialogOk = saveFileDialog1.ShowDialog();

            if (dialogOk == true)
            {
                try
                {
                    File.Create(saveFileDialog1.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!File.Exists(saveFileDialog1.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (device.ExportEepromTable(saveFileDialog1.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Only an existing file followed by a Yes answer reaches ImportEepromTable. Its result
        /// picks the success message or the file-format message.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Title = "Open file";
            openFileDialog1.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> dialogOk = openFileDialog1.ShowDialog();

            if (dialogOk == true)
            {
                if (!File.Exists(openFileDialog1.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(openFileDialog1.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }
    }
}
