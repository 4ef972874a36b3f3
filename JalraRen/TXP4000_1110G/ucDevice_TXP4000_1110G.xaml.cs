/*
 * Shows one power supply device in a tab control with info, monitor, debug, EEPROM, calibration
 * and firmware upload pages. Most indicators are WPF bindings against the device's read back data.
 * The Loaded handler first calls Initialize, which sets the data contexts and chart sources. It
 * then builds the StatusBit, ReadBackValue and CalibrationVal tables, whose constructors set label
 * texts and create those bindings, fills the interval, axis range and chart selection combo boxes,
 * and adds a calibration child control once. Button and selection handlers mostly convert text box
 * input and pass it to the device, showing a message box when conversion fails. ReadBackEnable
 * starts and stops continuous reading using the shared Read/Stop caption of the Monitor and Debug
 * buttons as its state.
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
using System.Threading;
using System.IO;
using Microsoft.Win32;

using MelroLio;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.TXP4000_1110G
{
  /// <summary>
  /// Interaction logic for ucDevice_TXP4000_1110G.xaml
  /// </summary>
  public partial class ucDevice_TXP4000_1110G : UserControl
  {
    /// <summary>
    /// Device this page controls, set only by the four-argument constructor; Loaded and every
    /// handler dereference it, so it must be assigned before the control is loaded.
    /// </summary>
    public Device_TXP4000_1110G device;
    /// <summary>
    /// Calibration child control, created on the first Loaded and kept so that later Loaded events,
    /// which can happen when the control is re-added to the visual tree, do not insert a second one
    /// into the grid.
    /// </summary>
    public ucCalibration_TXP4000_1110G calib;
    /// <summary>
    /// X axis range choices in minutes, shared by all three charts; range handlers multiply the
    /// chosen entry by 60, so "10" becomes a span of 600 on the X axis and "60" becomes 3600.
    /// </summary>
    public string[] sAxisXRangeInMinutes = new string[4] { "1", "10", "30", "60" };
    /// <summary>
    /// Current X span of chart 1 in axis units (minutes times 60), written by its range handler and
    /// passed both to the axis maximum and to device.SetSeriesLength for series 1.
    /// </summary>
    public ushort uiChart1AxisXRange;
    /// <summary>
    /// Same as the chart 1 span, for chart 2 and series 2.
    /// </summary>
    public ushort uiChart2AxisXRange;
    /// <summary>
    /// Same as the chart 1 span, for chart 3 and series 3.
    /// </summary>
    public ushort uiChart3AxisXRange;

    /// <summary>
    /// Each StatusBit table is rebuilt on every Loaded; every entry binds one rectangle's Fill to
    /// one bit of a read back property through a colour converter.
    /// </summary>
    private StatusBit[] saDebugStatusBits;
    private StatusBit[] saStatusBits;
    private StatusBit[] saErrorBits;
    private StatusBit[] saWarningBits;
    /// <summary>
    /// Monitor values in a fixed order that also defines the chart selection lists: combo index i+1
    /// maps to entry i because index 0 is "Off", and the entry's sLabel becomes that chart's Y axis
    /// title.
    /// </summary>
    private ReadBackValue[] saReadBackValues;
    /// <summary>
    /// Calibration constants in index order: write-all and write-default send entry i as constant
    /// number i, the same numbers the per-constant buttons 0 to 17 use.
    /// </summary>
    public CalibrationVal[] saCalibrationVals;
    private StatusBit[] saCalibrationStatusBits;

    /// <summary>
    /// Only builds the XAML tree; device stays null, so this instance must not be loaded with
    /// handlers relying on it.
    /// </summary>
    public ucDevice_TXP4000_1110G()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Keeps the device, shows its address on the info tab and, without a master license, hides the
    /// EEPROM write, import and export buttons and both write-target radio buttons.
    /// </summary>
    public ucDevice_TXP4000_1110G(Device_TXP4000_1110G devTCP, string sDevName, byte bDevId, byte bDevAddress)
    {
      
      InitializeComponent();
      device = devTCP;
      // Setting this text raises TextChanged, whose handler calls device.SetAddressForGUI; device
      // is assigned just before so that handler finds it.
      tbtabInfoAddr.Text = device.bDevAddr.ToString();
      tcDeviceControlTabs.SelectedIndex = 0;

      // Hidden rather than Collapsed keeps the buttons' layout space, so the rest of the EEPROM
      // tab does not shift for non-master users.
      if (License.isMasterLicense == false)
      {
        btnTabEepromWrite.Visibility = System.Windows.Visibility.Hidden;
        btnTabEepromImportEepromTable.Visibility = System.Windows.Visibility.Hidden;
        btnTabEepromExportEepromTable.Visibility = System.Windows.Visibility.Hidden;
        rbTabEepromWriteToCustomerOnly.Visibility = System.Windows.Visibility.Hidden;
        rbTabEepromWriteToInternalAndCustomer.Visibility = System.Windows.Visibility.Hidden;
      }
      

    }


    #region Public Methods Initialization methods

    /// <summary>
    /// Sets the data contexts that the bindings resolve against, collapses all six tab headers and
    /// points each chart's first line series at the device's series collection with the same index
    /// (chart 1 to saChartSeries[0]). Runs again on every Loaded, so it also returns the page to
    /// tab 0.
    /// </summary>
    public void Initialize()
    {
      // Bindings built later in Loaded use only a path such as uiStatusWord or uiVout, so they
      // take their values from this data context inherited by the elements inside the tabs.
      tcDeviceControlTabs.DataContext = this.device.DevReadBackData;
      // With every header collapsed the user cannot click between tabs; the selected tab changes
      // only when code sets SelectedIndex, as SelectTab does.
      tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
      tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
      tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
      tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
      tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
      tabiUpload.Visibility = System.Windows.Visibility.Collapsed;
      this.tcDeviceControlTabs.Background = null;
      // The EEPROM list view gets its own data context from device.EepromData instead of the read
      // back data set on the tab control.
      lvTabEepromEepromData.DataContext = device.EepromData;

      ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
      ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
      ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

      // Selecting each index from 0 to 5 in turn makes the tab control present every tab's content
      // once, then index 0 is selected again so the page opens on the first tab.
      tcDeviceControlTabs.SelectedIndex = 0;
      tcDeviceControlTabs.SelectedIndex = 1;
      tcDeviceControlTabs.SelectedIndex = 2;
      tcDeviceControlTabs.SelectedIndex = 3;
      tcDeviceControlTabs.SelectedIndex = 4;
      tcDeviceControlTabs.SelectedIndex = 5;
      tcDeviceControlTabs.SelectedIndex = 0;
    }

    /// <summary>
    /// Fills the selection lists, creates the status bit and read back bindings and adds the calibration control.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Initialize runs on each Loaded; the Items.Count and calib checks below keep combo lists
      // and the calibration child from being filled twice, while the status, value and calibration
      // tables are recreated every time.
      Initialize();
      // Device picture from the application resources, converted by the shared template helper
      // into an image source for the info tab.
      BitmapImage image = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_txp4000_1110g);
      imgTabInfoDeviceImage.Source = image;

      // The if has no braces, so it guards the whole for loop and intervals are added only to an
      // empty box. SelectedIndex = 0 is set on every pass, but only the first pass changes the
      // selection, raising the handler that stores the interval on the device.
      if (cbTabMonitorReadInterval.Items.Count == 0)
      for (int i = 0; i < device.GetReadIntervals.Length; i++)
      {
        // Items are added in the order of device.GetReadIntervals, so index 0, the one selected
        // here, is the first interval the device reports.
        cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
        cbTabMonitorReadInterval.SelectedIndex = 0;
      }

      // Same one-time fill for the debug interval box; its selection handler copies the choice to
      // the monitor box, and selecting the same item there raises no further change.
      if (cbTabDebugReadInterval.Items.Count == 0)
      for (int i = 0; i < device.GetReadIntervals.Length; i++)
      {
        cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
        cbTabDebugReadInterval.SelectedIndex = 0;
      }

      // 64 entries, bits 0 to 63 of uiaDebugStatusWords; true selects the inverted colour
      // converter, used for bits 0 to 24 and 59 to 61 and 63, and bit 62 is also shown on the
      // calibration tab.
      saDebugStatusBits = new StatusBit[]
      {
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
        new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48, "High/Low Line", false, "uiaDebugStatusWords", 48),
        new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49, "Fan Control Dis", false, "uiaDebugStatusWords", 49),
        new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50, "Margin Active", false, "uiaDebugStatusWords", 50),
        new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51, "Primary OK", false, "uiaDebugStatusWords", 51),
        new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52, "NA", false, "uiaDebugStatusWords", 52),
        new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53, "Vout UV Detection En", false, "uiaDebugStatusWords", 53),
        new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54, "2Phase Operation", false, "uiaDebugStatusWords", 54),
        new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55, "Vout UV Detection En", false, "uiaDebugStatusWords", 55),
        new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56, "SW OV Detection En", false, "uiaDebugStatusWords", 56),
        new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57, "Vin SAG detected", false, "uiaDebugStatusWords", 57),
        new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58, "Vout in range", false, "uiaDebugStatusWords", 58),
        new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning", true, "uiaDebugStatusWords", 59),
        new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Fail", true, "uiaDebugStatusWords", 60),
        new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn", true, "uiaDebugStatusWords", 61),
        new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En", false, "uiaDebugStatusWords", 62),
        new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63, "Fan Fail", true, "uiaDebugStatusWords", 63)
      };

      // Monitor status word bits 0 to 9; every entry except "Present" (bit 4) uses the inverted
      // converter.
      saStatusBits = new StatusBit[]
      {
        new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
        new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
        new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
        new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
        new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
        new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
        new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
        new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7),
        new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, "Calib En", true, "uiStatusWord", 8),
        new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, "No comm", true, "uiStatusWord", 9)
      };

      // Error indicators cover bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of
      // uiErrorIndicator2, all with the inverted converter; bits 0 and 1 of the first word have no
      // rectangle.
      saErrorBits = new StatusBit[]
      {
        new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
        new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
        new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
        new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
        new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
        new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
        new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Load", true, "uiErrorIndicator1", 8),
        new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "OCP Prim", true, "uiErrorIndicator1", 9),
        new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Fail", true, "uiErrorIndicator1", 10),
        new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
        new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
        new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
      };

      // Warning indicators for bits 7, 8, 9 and 11 of uiWarningIndicator; bit 10 has no rectangle.
      saWarningBits = new StatusBit[]
      {
        new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
        new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Load ", true, "uiWarningIndicator", 8),
        new StatusBit(recTabMonitorWarningBit9, lTabMonitorWarningBit9, "Fan Fail ", true, "uiWarningIndicator", 9),
        new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
      };

      // 18 constants, index 0 to 17. The number is the default that the constructor writes into
      // the default box and that Write Default sends; each gain entry defaults to 32768 and each
      // offset entry to 0.
      saCalibrationVals = new CalibrationVal[]
      {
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
        new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2"),
        new CalibrationVal(tbTabCalibrationCalibValDefault16, 32768, tbTabCalibrationCalibVal16, lTabCalibrationCalibVal16, "Vmargin Gain"),
        new CalibrationVal(tbTabCalibrationCalibValDefault17, 0, tbTabCalibrationCalibVal17, lTabCalibrationCalibVal17, "Vmargin Offset")
      };

      // Calibration tab copy of debug bit 62, with the non-inverted converter like the debug
      // entry, so both rectangles show the same colour.
      saCalibrationStatusBits = new StatusBit[]
      {
        new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
      };

      // Fourth argument is the bound property; fifth is stored as sValueName and becomes the chart
      // selection text, taken from the device's monitor value table at the same index, so that
      // table needs at least 14 entries in this order.
      saReadBackValues = new ReadBackValue[]
      {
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
        new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec", device.saMonitorReadBackValues[12].sValName),
        new ReadBackValue(tbTabMonitorFanSpeed, lTabMonitorFanSpeed, "Fan [rpm]", "uiFanSpeedRpm", device.saMonitorReadBackValues[13].sValName)
      };

      // Each range box is filled once with "1 min" to "60 min"; selecting index 1 raises the range
      // handler, which sets that chart's span to 60 * 10 = 600 and resizes the device series.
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

      // Chart selection lists start with "Off" followed by the 14 value names; selecting index 0
      // runs the handler's Off branch, which passes source -1 with false to the device.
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

      // Static device description text for the info tab, taken from the device once per Loaded.
      tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

      // The calibration control receives this page and is added to the Calibration tab's grid
      // on the first Loaded only.
      if (calib == null)
      {
        calib = new ucCalibration_TXP4000_1110G(this);
        Grid.SetColumn(calib, 1);
        Grid.SetRow(calib, 1);
        gTabCalibration.Children.Add(calib);
      }

      // Runs after the interval and chart selections above have stored the read interval and
      // series lengths on the device.
      device.UpdateReadInterval();
    }

    #endregion




    #region Public Methods
    public void UpdateDebugStatusWords(byte[] baStatus)
    {
      
    }

    private void TimerTick(object sender, ElapsedEventArgs e)
    {
      recTabDebugStatusBit0.Fill = Brushes.Red;
    }

    #endregion


    #region Tab Firmware_Upload
    /// <summary>
    /// Button browse hex file for upload new firmware.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Single existing file only; the filter offers hex files first and all files second.
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Title = "Open file";
      // Set filter for file extension
      dlg.Multiselect = false;
      dlg.CheckFileExists = true;
      dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
      // Display OpenFile dialog by calling ShowDialog method 
      Nullable<bool> result = dlg.ShowDialog();

      // Written before the dialog result is checked, so a cancelled dialog leaves "Opening
      // file..." in the log without a status after it.
      tbTabUploadStatusLog.AppendText("Opening file...");
      // bBroadCastEnabled is cleared first, so the check below passes whenever the dialog returned
      // true.
      device.bBroadCastEnabled = false;
      if(result == true)
      {
        string sOut;
        if (device.bBroadCastEnabled == false)
        {
          // A new Bootloader replaces any earlier one, so a later Upload click uses the file
          // parsed here and a previously loaded file is dropped.
          device.Bootloader = new Bootloader_TXP4000_1110G();
          // Open document 
          tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
          tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
          tbTabUploadStatusLog.AppendText(Environment.NewLine);
          tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

          // OpenHexFile returns its parse summary in sOut, appended only on success; on failure
          // the path box keeps the previously loaded file name.
          if (device.Bootloader.OpenHexFile(dlg.FileName, out sOut) == true)
          {
            tbTabUploadBrowse.Text = dlg.FileName;
            tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
            tbTabUploadStatusLog.AppendText(sOut);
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
    /// Button start firmware upload procedure.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
    {
      // After confirmation, communication of every device in DeviceManager.DevList is stopped, and
      // after a 100 ms pause only this device's communication is enabled again before the upload
      // starts.
      if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
      {
        for (int i = 0; i < DeviceManager.DevList.Count; i++)
        {
          DeviceManager.DevList[i].StopCommunication();
          // Static reset of the shared serial transmit buffer, repeated once per device in the
          // list.
          SerialCom_TXP4000_1110G.ResetTxBuffer();
        }

        // Blocks the UI thread for 100 ms between stopping all devices and re-enabling this one.
        System.Threading.Thread.Sleep(100);
        device.EnableCommunication();
        device.bBroadCastEnabled = false;

        if (device.bBroadCastEnabled == false)
        {
          // Gives the bootloader this page's log box, progress bar and break button for reporting;
          // it uses the Bootloader the browse handler created, so a hex file must be loaded first.
          device.Bootloader.tbLog = tbTabUploadStatusLog;
          device.Bootloader.pbarLog = pbarTabUploadProgress;
          device.Bootloader.btnBreakUpload = btnBreakUpload;
          // Upload targets this device's own address, not the value typed in the info tab.
          device.Bootloader.StartFWUpload(device.bDevAddr);
        } 
      }
    }

    /// <summary>
    /// Button to clear upload status box
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
    {
      tbTabUploadStatusLog.Clear();
    }

    /// <summary>
    /// Button to break upload process.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
    {
      // BreakUpload goes to the current Bootloader, the one created by the last successful browse.
      if (device.bBroadCastEnabled == false)
      {
        device.Bootloader.BreakUpload();
      }
      device.bBroadCastEnabled = false;
    }
    #endregion

    #region Tab Debug
    public void UpdateControlWordBtns(ushort uiControlWord)
    {
    }


    #region Bits in Debug Status Registers Controls
    /// <summary>
    /// Each rectangle handler in this group passes its own bit number of the debug status words to
    /// ChangeStatusWordBit; the displayed colour follows from the next read back through the
    /// binding.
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
    #endregion



    #region Tab Monitor


    #region Set Controls
    private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), (bool)cbTabDebugSaveVoutToEeprom.IsChecked);
        tbTabDebugSetVoltage.Text = tbTabDebugSetVoltage.Text;
      }
      catch
      {
        MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    #endregion

    #region EEPROM Methods
    /// <summary>
    /// OverrideCursor changes the cursor for the whole application while ReadEeprom runs
    /// synchronously on the UI thread, and is set back to Arrow afterwards.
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
      // Passes true when the customer-only radio button is checked and false for the
      // internal-and-customer choice; both radios and this button are hidden without a master
      // license.
      if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked) == true)
      {
        MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      else
      {
        MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      Mouse.OverrideCursor = Cursors.Arrow;
    }

    private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
    {
      StandBy();
    }


    /// <summary>
    /// Copying the item to the monitor box raises its handler, which copies it back here; that
    /// second assignment selects the same item, so no further change event follows.
    /// </summary>
    private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        device.uiReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
        cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
      }
      catch
      {
        // Any conversion failure stops continuous reading by zeroing the interval and clearing
        // bReadEndless.
        device.uiReadInterval = 0;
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

    #endregion

    private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
    {
      ReadBackEnable();
    }

    /// <summary>
    /// Confirmation text says the clear applies to all connected devices; the call is made on this
    /// device object.
    /// </summary>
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

    private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Convert.ToUInt16 accepts 0 to 65535; negative, too large or non-numeric text lands in
        // the catch and shows the message.
        device.SetFanSpeed(Convert.ToUInt16(this.tbTabDebugSetFanSpeed.Text));
      }
      catch
      {
        MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    /// <summary>
    /// Monitor and debug tabs each have a Disable Fan button calling the same device method.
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
    /// Every text box is parsed first and the parsed values are thrown away, so one bad entry
    /// aborts before any constant is written.
    /// </summary>
    private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        for (int i = 0; i < this.saCalibrationVals.Length; i++)
        {
          Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
        }
      }
      catch
      {
        MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      for (int i = 0; i < this.saCalibrationVals.Length; i++)
      {
        // Sends each box with its array index as the constant number; for example box 3 ("Pwm
        // Iprim") holding "600" becomes WriteCalibrationConst(3, 600).
        device.WriteCalibrationConst((ushort)(i), Convert.ToUInt16(saCalibrationVals[i].tbValue.Text));
      }
    }

    private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
    {
      // Write to EEPROM is a separate step from the writes above and is not called by them.
      device.WriteCalibrationConstToEeprom();
    }

    /// <summary>
    /// Sends the defaults stored in the table, not the text of the default boxes, so editing a
    /// default box has no effect on what is written here.
    /// </summary>
    private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
    {
      for (int i = 0; i < this.saCalibrationVals.Length; i++)
      {
        device.WriteCalibrationConstDefault((ushort)(i), Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
      }
    }

    /// <summary>
    /// The returned bool is taken as the new mode: true relabels the button to offer disabling,
    /// false to offer enabling.
    /// </summary>
    private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
    {
      if(device.EnableCalibrationMode() == true)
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
    /// Each per-constant handler writes one box with a fixed index equal to its position in
    /// saCalibrationVals; non-numeric text or a value outside 0 to 65535 shows the message and
    /// writes nothing.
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
    /// Clears the device EEPROM without asking for confirmation.
    /// </summary>
    private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
    {
      device.ClearEeprom();
    }

    /// <summary>
    /// Same voltage command as the debug tab but with the monitor tab's input box and save
    /// checkbox.
    /// </summary>
    private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        device.SetOutputVoltage(Convert.ToDouble(tbSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
        // Mirrors the accepted setpoint into the debug tab's box so both tabs show the last value
        // sent; skipped when the conversion or the call throws.
        tbTabDebugSetVoltage.Text = tbSetVoltage.Text;
      }
      catch
      {
        MessageBox.Show("Incorrect output voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    #region Read Data & Enable Buttons
    /// <summary>
    /// Enables the shared serial communication before toggling read back, since upload stops all
    /// communication.
    /// </summary>
    private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
    {
      device.bBroadCastEnabled = false;

      SerialCom_TXP4000_1110G.EnableSerialCom(true);
      ReadBackEnable();
    }

    /// <summary>
    /// Stores the new interval, syncs the debug box and reapplies all three charts' series lengths
    /// with their current spans.
    /// </summary>
    private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
        cbTabDebugReadInterval.SelectedItem = this.cbTabMonitorReadInterval.SelectedItem;
        device.SetSeriesLength(1, this.uiChart1AxisXRange);
        device.SetSeriesLength(2, this.uiChart2AxisXRange);
        device.SetSeriesLength(3, this.uiChart3AxisXRange);

      }
      catch
      {
        // A non-numeric selection stops continuous reading, as in the debug handler.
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
      if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
      {
        device.ClearErrors();
      }
    }

    /// <summary>
    /// Uses the button captions as state: if either the Monitor or the Debug button says "Read",
    /// continuous reading starts; otherwise, if either says "Stop", it stops. Every caption change
    /// in this class sets both buttons together, so they stay in agreement.
    /// </summary>
    public void ReadBackEnable()
    {
      if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
      {
        try
        {
          // The interval is parsed from the monitor box text; the debug box text is set to match
          // before that.
          cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
          device.bReadEndless = true;
          device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
          
          btnTabMonitorRead.Content = "Stop";
          btnTabDebugRead.Content = "Stop";
          // Series lengths are reapplied with the current chart spans each time reading starts.
          device.SetSeriesLength(1, this.uiChart1AxisXRange);
          device.SetSeriesLength(2, this.uiChart2AxisXRange);
          device.SetSeriesLength(3, this.uiChart3AxisXRange);

          // The log toggle is disabled while reading runs and re-enabled when the Stop branch runs
          // or when ReadDeviceData fails.
          this.btnTabInfoEnableLog.IsEnabled = false;
        }
        catch
        {
          // Parsing failure resets the captions and clears the bound read back values shown on the
          // page.
          device.uiReadInterval = 0;
          device.bReadEndless = false;
          btnTabMonitorRead.Content = "Read";
          btnTabDebugRead.Content = "Read";
          device.DevReadBackData.ClearBindingData();
        }
        // Called after either outcome of the try block; a false result is reported as a
        // disconnected utility and puts both captions back to "Read".
        if (device.ReadDeviceData() == false)
        {
          MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
          btnTabMonitorRead.Content = "Read";
          btnTabDebugRead.Content = "Read";
          this.btnTabInfoEnableLog.IsEnabled = true;
        }
      }
      else if((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
      {
        // Stop branch: ends device reading, restores both captions and unlocks the log toggle.
        device.ReadDeviceDataStop();
        btnTabMonitorRead.Content = "Read";
        btnTabDebugRead.Content = "Read";
        this.btnTabInfoEnableLog.IsEnabled = true;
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

    private void Set2Phase()
    {
      // Changing the phase mode needs confirmation; the message states that Save Config and a
      // restart of the PSU are needed for the new mode to apply.
      if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
      {
        device.Set2Phase();
      }
    }

    private void SetOVP()
    {
      device.SetOVP();
    }

    #endregion
    #endregion


    #region Tab Info

    /// <summary>
    /// Button by which reads Firmware revision.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
    {
      // Asks the device for its firmware revision; the result reaches the page through its
      // bindings or the device, not through this handler.
      device.ReadFWrevision();
    }


    /// <summary>
    /// Fires on every keystroke; text that is not a number from 0 to 255 is ignored silently and
    /// SetAddressForGUI is not called.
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
    #endregion

    /// <summary>
    /// Sets the index at once and queues the same assignment at Render priority, so it is applied
    /// again after the dispatcher's current work has run.
    /// </summary>
    public void SelectTab(byte bIdx)
    {
      tcDeviceControlTabs.SelectedIndex = bIdx;
      System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate { tcDeviceControlTabs.SelectedIndex = bIdx; }));
    }

    /// <summary>
    /// The cast is unchecked, so no selection (index -1) is returned as 255.
    /// </summary>
    public byte GetSelectedTab()
    {
      return (byte)tcDeviceControlTabs.SelectedIndex;
    }

    /// <summary>
    /// Same confirmation and SaveControlConfiguration call as the debug tab's button.
    /// </summary>
    private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
      {
        device.SaveControlConfiguration();
      }
    }

    private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
      {
        device.SaveControlConfiguration();
      }
    }

    /// <summary>
    /// Invoke with an empty delegate at Background priority returns only after the dispatcher has
    /// processed higher-priority work such as input and rendering, letting the UI update during a
    /// long loop on the UI thread.
    /// </summary>
    public void DoEvents()
    {
        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { ; }));
    }


    #region Charts

    /// <summary>
    /// Slides the X window once a point index passes the current maximum: maximum becomes uiCount
    /// and minimum that minus the span, e.g. count 601 with "10 min" gives maximum 601 and minimum
    /// 1. The Y maximum grows to 1.2 times a new peak (50 gives 60) and is not lowered here.
    /// </summary>
    public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
    {
      

      if (uiCount > axisTabMonitorChart1AxisX.Maximum)
      {
        axisTabMonitorChart1AxisX.Maximum = uiCount;
        axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex])));
      }

      if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
      {
        axisTabMonitorChart1AxisY.Maximum = (uiMaxVal * 1.2);
      }
    }

    /// <summary>
    /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 2 and its range
    /// box.
    /// </summary>
    public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
    {
      if (uiCount > axisTabMonitorChart2AxisX.Maximum)
      {
        axisTabMonitorChart2AxisX.Maximum = uiCount;
        axisTabMonitorChart2AxisX.Minimum = this.axisTabMonitorChart2AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex])));
      }

      if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
      {
        axisTabMonitorChart2AxisY.Maximum = (uiMaxVal * 1.2);
      }
    }

    /// <summary>
    /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 3 and its range
    /// box.
    /// </summary>
    public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
    {
      
      if (uiCount > axisTabMonitorChart3AxisX.Maximum)
      {
        axisTabMonitorChart3AxisX.Maximum = uiCount;
        axisTabMonitorChart3AxisX.Minimum = this.axisTabMonitorChart3AxisX.Maximum - ((ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex])));
      }

      if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
      {
        axisTabMonitorChart3AxisY.Maximum = (uiMaxVal * 1.2);
      }
    }

    /// <summary>
    /// Setting the first series' dependent axis Maximum to null returns that axis to automatic
    /// range.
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
    /// Index above 0 selects read back value index - 1 as the series source, e.g. index 8 picks
    /// entry 7, "Vout [V]", which also becomes the Y title. The X axis restarts at 0 to the chart
    /// span and the Y maximum starts at 10 for UpdateChart1Axis to raise.
    /// </summary>
    private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart1Selection.SelectedIndex > 0)
      {
        device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
        axisTabMonitorChart1AxisX.Minimum = 0;
        axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
        axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
        axisTabMonitorChart1AxisY.Maximum = 10;
        device.SetSeriesLength(1, this.uiChart1AxisXRange);
      }
      else
      {
        // Off branch passes -1 with false to detach the series and clears the Y title.
        device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
        axisTabMonitorChart1AxisY.Title = "";
      }
      // Forces a full garbage collection after every selection change.
      System.GC.Collect();
    }

    /// <summary>
    /// Same as the chart 1 selection handler, for chart 2, series 2 and uiChart2AxisXRange.
    /// </summary>
    private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart2Selection.SelectedIndex > 0)
      {
        device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
        axisTabMonitorChart2AxisX.Minimum = 0;
        axisTabMonitorChart2AxisX.Maximum = this.uiChart2AxisXRange;
        axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
        axisTabMonitorChart2AxisY.Maximum = 10;
        device.SetSeriesLength(2, this.uiChart2AxisXRange);
      }
      else
      {
        device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
        axisTabMonitorChart2AxisY.Title = "";
      }
      System.GC.Collect();
    }

    /// <summary>
    /// Same as the chart 1 selection handler, for chart 3, series 3 and uiChart3AxisXRange.
    /// </summary>
    private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart3Selection.SelectedIndex > 0)
      {
        device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
        axisTabMonitorChart3AxisX.Minimum = 0;
        axisTabMonitorChart3AxisX.Maximum = this.uiChart3AxisXRange;
        axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
        axisTabMonitorChart3AxisY.Maximum = 10;
        device.SetSeriesLength(3, this.uiChart3AxisXRange);
      }
      else
      {
        device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
        axisTabMonitorChart3AxisY.Title = "";
      }
      System.GC.Collect();
    }

    /// <summary>
    /// Skips a cleared selection (-1). Keeps the current minimum and sets maximum = minimum + span;
    /// for example minimum 1 with "30 min" gives span 1800 and maximum 1801, then the device series
    /// length follows.
    /// </summary>
    private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
      {
        uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
        axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
        device.SetSeriesLength(1, this.uiChart1AxisXRange);
      }
    }

    /// <summary>
    /// Same range handling as chart 1, for chart 2.
    /// </summary>
    private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
      {
        uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
        axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
        device.SetSeriesLength(2, this.uiChart2AxisXRange);
      }
    }

    /// <summary>
    /// Same range handling as chart 1, for chart 3.
    /// </summary>
    private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
      {
        uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
        axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
        device.SetSeriesLength(3, this.uiChart3AxisXRange);
      }
    }
    #endregion

    #region Log
    /// <summary>
    /// Save dialog picks the log path; File.Create creates or empties the file, so the Enable Log
    /// check for an existing file passes afterwards. A creation failure shows a message and keeps
    /// the previous path.
    /// </summary>
    private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.Title = "Open file";
      // Set filter for file extension
      dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
      // Display dialog by calling ShowDialog method 
      Nullable<bool> result = dlg.ShowDialog();

      // This status text goes to the upload tab's log box, not to the info tab.
      tbTabUploadStatusLog.AppendText("Opening file...");

      if (result == true)
      {
        try
        {
          File.Create(dlg.FileName).Close();
        }
        catch
        {
          MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          return;
        }
        // Existence is checked again after creation before the path is shown in the info tab.
        if (!File.Exists(dlg.FileName))
        {
          MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        else
        {
          tbTabInfoLogFile.Text = dlg.FileName;
        }
      }
    }

    /// <summary>
    /// Caption-driven toggle: enabling needs an existing file at the typed path and locks the path
    /// box and browse button while logging runs; disabling unlocks them. Both calls pass "CSV"
    /// whatever extension the file has.
    /// </summary>
    private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
    {
      if ((string)btnTabInfoEnableLog.Content == "Enable Log")
      {
        if (File.Exists(tbTabInfoLogFile.Text))
        {
          device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
          btnTabInfoEnableLog.Content = "Disable Log";
          tbTabInfoLogFile.IsEnabled = false;
          btnTabInfoEnableLog.ToolTip = "Disable Log To File";
          this.lTabInfoLogEnabled.Content = "Logging enabled...";
          this.btnTabInfoLogFileBrowse.IsEnabled = false;
        }
        else
        {
          MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
      else
      {
        device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
        btnTabInfoEnableLog.Content = "Enable Log";
        tbTabInfoLogFile.IsEnabled = true;
        btnTabInfoEnableLog.ToolTip = "Enable Log To File";
        this.lTabInfoLogEnabled.Content = "Logging disabled...";
        this.btnTabInfoLogFileBrowse.IsEnabled = true;
      }
    }
    #endregion

    private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      
    }

    /// <summary>
    /// Open window for eeprom data change by double click on its value
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Get ItemsControl
      ItemsControl item = sender as ItemsControl;
      DependencyObject source = e.OriginalSource as DependencyObject;

      if (item == null || source == null)
      {
        return;
      }

      // Get ListViewItem that was clicked from sender
      DependencyObject dependencyObject = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

      if (dependencyObject == null || dependencyObject == DependencyProperty.UnsetValue)
      {
        return;
      }
      // ItemFromContainer must yield an item and a row must be selected; otherwise the
      // double-click is ignored.
      if (item.ItemContainerGenerator.ItemFromContainer(dependencyObject) != null && this.lvTabEepromEepromData.SelectedIndex > -1)
      {
        short eepromIndex = (short)lvTabEepromEepromData.SelectedIndex;

        lvTabEepromEepromData.SelectedIndex = -1;
        // The dialog receives the row's address and its decimal, hex and ASCII texts from
        // device.EepromData.EepromContent at the selected index.
        winEepromDataChange winEep = new winEepromDataChange(device.EepromData.EepromContent[eepromIndex].sAddress, device.EepromData.EepromContent[eepromIndex].sValDec, device.EepromData.EepromContent[eepromIndex].sValHex, device.EepromData.EepromContent[eepromIndex].sValAscii);
        // Dialog is placed at the mouse position measured relative to the main window.
        winEep.Left = Mouse.GetPosition(System.Windows.Application.Current.MainWindow).X;
        winEep.Top = Mouse.GetPosition(System.Windows.Application.Current.MainWindow).Y;
        if (winEep.ShowDialog() == true)
        {
          // The new value is read from the dialog's decimal box and must fit a byte; other text
          // shows a warning.
          try
          {
            device.UpdateEepromData(Convert.ToByte(winEep.tbDec.Text), (byte)eepromIndex);
          }
          catch
          {
            MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      }
    }

    /// <summary>
    /// The target file is created or emptied first; ExportEepromTable then writes it, and a false
    /// result shows the list of format checks.
    /// </summary>
    private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      saveFileDialog.Title = "Save file";
      // Set filter for file extension
      saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

      if (saveFileDialog.ShowDialog() == true)
      {
        try
        {
          File.Create(saveFileDialog.FileName).Close();
        }
        catch
        {
          MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          return;
        }

        if (!File.Exists(saveFileDialog.FileName))
        {
          MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        else
        {
          if (device.ExportEepromTable(saveFileDialog.FileName) == true)
          {
            MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          }
          else
          {
            MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
        }
      }
    }

    /// <summary>
    /// Import asks for confirmation before ImportEepromTable reloads the table; a false result
    /// shows the same format check list as export.
    /// </summary>
    private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Title = "Open file";
      // Set filter for file extension
      dlg.Filter = "CSV files (*.csv)|*.csv";

      if (dlg.ShowDialog() == true)
      {
        if (!File.Exists(dlg.FileName))
        {
          MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        else
        {
          if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          {
            if (device.ImportEepromTable(dlg.FileName) == true)
            {
              MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
              MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
          }
        }
      }
    }

    #region Binding helpers
    /// <summary>
    /// Status indicator bound to one bit of a read back status word.
    /// </summary>
    private struct StatusBit
    {
      /// <summary>
      /// Rectangle whose Fill is bound to the status bit.
      /// </summary>
      public Rectangle recBit;
      public Label lBit;
      /// <summary>
      /// Binding kept with the entry; the rectangle holds its own reference after SetBinding.
      /// </summary>
      public Binding bind;

      /// <summary>
      /// Sets the label text and binds the rectangle's Fill one way to the named property, passing
      /// the bit index as a string converter parameter (bit 62 passes "62"); _bLogicInverted true
      /// selects StatusToColorInverted, false StatusToColor.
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
        bind.ConverterParameter = _bBitIdx.ToString();
        bind.Mode = BindingMode.OneWay;
        bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        _recBit.SetBinding(Shape.FillProperty, bind);
      }
    }

    /// <summary>
    /// Read back value text box bound to a property of the read back data.
    /// </summary>
    private struct ReadBackValue
    {
      /// <summary>
      /// Text box whose Text is bound to the read back property.
      /// </summary>
      public TextBox tbVal;
      public Label lVal;
      /// <summary>
      /// Name offered in the chart selection lists.
      /// </summary>
      public string sValueName;
      public Binding bind;
      /// <summary>
      /// Display label with unit, reused as the chart's Y axis title.
      /// </summary>
      public string sLabel;

      /// <summary>
      /// Shows _sLabel in the label and keeps it for chart titles, keeps _sValueName for the chart
      /// lists and binds the text box one way to _sBindingSource, e.g. uiVout.
      /// </summary>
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
        _tbVal.SetBinding(TextBox.TextProperty, bind);
      }
    }

    /// <summary>
    /// Calibration constant with its input box and default value.
    /// </summary>
    public struct CalibrationVal
    {
      /// <summary>
      /// User-editable value read by the write-all and per-constant write handlers.
      /// </summary>
      public TextBox tbValue;
      public TextBox tbDefaultValue;
      public Label lValue;
      /// <summary>
      /// Default sent by Write Default, independent of any later edits to tbDefaultValue.
      /// </summary>
      public ushort uiDefaultValue;

      /// <summary>
      /// Shows the label and writes the default into its box once; tbValue is left as it is for the
      /// user to fill.
      /// </summary>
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
    #endregion
  }
}
