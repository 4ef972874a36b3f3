/*
 * Drives a tabbed WPF control for one BPEU2510 device: settings, live monitoring with three
 * charts, a debug view, an EEPROM table, calibration constants and firmware upload. Status
 * rectangles and readback boxes bind through converters to the device's readback object, which
 * Initialize makes the tab control's DataContext before the Loaded handler builds the bindings.
 * Many handlers forward to the device and show a message when it returns false or input fails to
 * convert. The monitor and debug tabs share one reading state, held in the Read/Stop button texts,
 * and mirror each other's read interval and PWM slider. Firmware actions stop communication on
 * every listed device, then run a Bootloader_BPEU2510 kept on the device.
 */
using JalraRen.Properties;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalraRen.BPEU2510
{
  /// <summary>
  /// Interaction logic for ucDevice_BPEU2510.xaml
  /// </summary>
  public partial class ucDevice_BPEU2510 : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// The device every handler reads from or commands; only the constructor with arguments sets
    /// it, and it must be set before the control loads, since Initialize reads from it at once.
    /// </summary>
    public Device_BPEU2510 device = null;
    /// <summary>
    /// X-axis width for chart 1 (the next two fields do the same for charts 2 and 3), set by its
    /// range combo to 60 times the chosen minutes, so 60, 600, 1800 or 3600. It stays 0 until a
    /// range is chosen and is passed to SetSeriesLength and used as the X maximum when a series is
    /// picked.
    /// </summary>
    public ushort uiChart1AxisXRange = 0;
    public ushort uiChart2AxisXRange = 0;
    public ushort uiChart3AxisXRange = 0;
    /// <summary>
    /// Created on the first Loaded and placed in the calibration grid; the null check keeps later
    /// Loaded events from adding a second one.
    /// </summary>
    public ucCalibration_BPEU2510 calib = null;
    /// <summary>
    /// The range combos list these in this order with " min" appended, and the handlers turn the
    /// combo's SelectedIndex back into an entry here, so each text must parse as a UInt16 and the
    /// order must match the combos.
    /// </summary>
    public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };
    /// <summary>
    /// Maps a chart-selection position (combo index minus one) to the index passed to
    /// SetChartSeriesSource; entry i lines up with saReadBackValues[i], so both arrays must keep 12
    /// entries in the same order.
    /// </summary>
    private static readonly byte[] baChartSeriesDevIdx = { 0, 1, 2, 3, 4, 5, 6, 7, 10, 11, 8, 9 };
    /// <summary>
    /// Binds one status rectangle's Fill to one bit of a status word on the data context through a
    /// colour converter chosen from two flags, and sets the label text.
    /// </summary>
    struct StatusBit
    {
      public Rectangle recBit;
      public Label lBit;
      public Binding bind;

      /// <summary>
      /// The fault flag picks the StatusToColor family, otherwise the OnOff family; the inverted
      /// flag picks that family's Inverted variant, so the four flag combinations give four
      /// converters. BITCONV_NOT_INVERTED and BITCONV_ONOFF are both false, so either one passed as
      /// the fault flag selects the OnOff family.
      /// </summary>
      public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
      {
        this.recBit = _recBit;
        this.lBit = _lBit;
        this.lBit.Content = _sLabel;
        this.bind = new Binding();
        if (_bFaultbit == true)
        {
          if (_bLogicInverted == false)
          {
            this.bind.Converter = new StatusToColor();
          }
          else
          {
            this.bind.Converter = new StatusToColorInverted();
          }
        }
        else
        {
          if (_bLogicInverted == false)
          {
            this.bind.Converter = new StatusOnOffToColor();
          }
          else
          {
            this.bind.Converter = new StatusOnOffToColorInverted();
          }
        }
        // No Source is set, so the path resolves against the inherited DataContext, which
        // Initialize sets to device.DevReadBackData on the tab control; "uiShutdownWord", for
        // example, names a property there.
        this.bind.Path = new PropertyPath(_sBindingSource);
        // The bit index travels as a string, so bit 9 reaches the converter as "9"; picking that
        // bit out of the bound word is the converter's job.
        this.bind.ConverterParameter = _bBitIdx.ToString();
        this.bind.Mode = BindingMode.OneWay;
        this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        // The binding takes effect here, inside the constructor, so creating the struct is what
        // wires the rectangle; the stored Binding is not needed to keep it working.
        this.recBit.SetBinding(Rectangle.FillProperty, this.bind);
      }
    }

    /// <summary>
    /// Pairs a monitor text box, bound one way to a readback property, with its label. sValueName,
    /// taken from the device's value list, is what the chart-selection combos show, and sLabel
    /// becomes a chart's Y-axis title.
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
        this.tbVal = _tbVal;
        this.lVal = _lVal;
        this.lVal.Content = _sLabel;
        this.sLabel = _sLabel;
        this.sValueName = _sValueName;
        this.bind = new Binding();
        this.bind.Path = new PropertyPath(_sBindingSource);
        this.bind.Mode = BindingMode.OneWay;
        this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        // OneWay: device values update the text box; edits typed into the box are not sent back.
        this.tbVal.SetBinding(TextBox.TextProperty, this.bind);
      }
    }

    /// <summary>
    /// One calibration constant row: the value box the write buttons read, the default box, filled
    /// once from uiDefaultValue, and the label. The row's array position is the constant index sent
    /// to the device.
    /// </summary>
    public struct CalibrationVal
    {
      public TextBox tbValue;
      public TextBox tbDefaultValue;
      public Label lValue;
      public ushort uiDefaultValue;
      public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
      {
        this.tbValue = _tbValue;
        this.tbDefaultValue = _tbDefaultValue;
        this.lValue = _lValue;
        this.lValue.Content = _sLabel;
        this.uiDefaultValue = _uiDefaultValue;
        // The default is shown in decimal, so 0x8000 appears as "32768".
        this.tbDefaultValue.Text = this.uiDefaultValue.ToString();
      }
    }

    StatusBit[] saDebugStatusBits;
    StatusBit[] saStatusBits;
    StatusBit[] saErrorBits;
    StatusBit[] saWarningBits;
    /// <summary>
    /// Also the source of the chart-selection entries and the Y-axis titles; position i corresponds
    /// to combo index i + 1.
    /// </summary>
    ReadBackValue[] saReadBackValues;
    /// <summary>
    /// Index i is the constant index that WriteCalibrationConstFromText, the write-all handler and
    /// the write-default handler all send for row i.
    /// </summary>
    public CalibrationVal[] saCalibrationVals;
    /// <summary>
    /// Named flags passed by position to StatusBit: the first bool is the inversion flag, the
    /// second the fault flag.
    /// </summary>
    private const bool BITCONV_INVERTED  = true;
    private const bool BITCONV_FAULT = true;
    private const bool BITCONV_NOT_INVERTED = false;
    private const bool BITCONV_ONOFF = false;
    StatusBit[] saCalibrationStatusBits;

    /// <summary>
    /// Leaves device null, so this instance cannot get through its Loaded handler, which reads
    /// device straight away.
    /// </summary>
    public ucDevice_BPEU2510()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Stores the device, shows its address, starts on the first tab, and hides the EEPROM write,
    /// import and export buttons and the write-target options for any user whose license level is
    /// not 9.
    /// </summary>
    public ucDevice_BPEU2510(Device_BPEU2510 devTCP, String sDevName, Byte bDevId, Byte bDevAddress)
    {
      InitializeComponent();

      this.device = devTCP;

      tbtabInfoAddr.Text = this.device.bDevAddr.ToString();

      tcDeviceControlTabs.SelectedIndex = 0;

      if (License.uiCurrentUserLicenseLevel != 9)
      {
        this.btnTabEepromWrite.Visibility = Visibility.Hidden;
        this.btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
        this.btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
        this.rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
        this.rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Points all bindings under the tab control at the device's readback data, hides the six tab
    /// headers, binds the EEPROM list and gives each chart's first series its device series
    /// collection.
    /// </summary>
    public void Initialize()
    {
      this.tcDeviceControlTabs.DataContext = device.DevReadBackData;
      // Collapsing a TabItem hides only its header; the tab can still be selected by index, as the
      // steps below and SelectTab do.
      this.tabiInfo.Visibility = Visibility.Collapsed;  
      this.tabiMonitor.Visibility = Visibility.Collapsed;
      this.tabiDebug.Visibility = Visibility.Collapsed;
      this.tabiEEPROM.Visibility = Visibility.Collapsed;
      this.tabiCalibration.Visibility = Visibility.Collapsed;
      this.tabiUpload.Visibility = Visibility.Collapsed;
      this.tcDeviceControlTabs.Background = null;
      this.lvTabEepromEepromData.DataContext = this.device.EepromData;
      ((LineSeries)this.chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
      ((LineSeries)this.chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
      ((LineSeries)this.chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

      // Selecting each index in turn and ending on 0 makes every tab the selected one once before
      // the user sees the control.
      this.tcDeviceControlTabs.SelectedIndex = 0;
      this.tcDeviceControlTabs.SelectedIndex = 1;
      this.tcDeviceControlTabs.SelectedIndex = 2;
      this.tcDeviceControlTabs.SelectedIndex = 3;
      this.tcDeviceControlTabs.SelectedIndex = 4;
      this.tcDeviceControlTabs.SelectedIndex = 5;
      this.tcDeviceControlTabs.SelectedIndex = 0;
    }

    /// <summary>
    /// Runs on every Loaded event, which WPF can raise more than once, for example when the control
    /// is added to a tree again. The Items.Count and null checks below stop lists and the
    /// calibration control from being added twice, while Initialize and the binding arrays run
    /// again each time.
    /// </summary>
    private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Initialize runs first so the DataContext is already in place when the bindings below are
      // created.
      Initialize();

      //load image
      BitmapImage pictureSource = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_bpeu2509);
      this.imgTabInfoDeviceImage.Source = pictureSource;
      
      // The if has no braces and covers the whole for loop; SelectedIndex = 0 is set again on each
      // pass, which leaves the first interval selected.
      if (this.cbTabMonitorReadInterval.Items.Count == 0)
      for (int i = 0; i < device.GetReadIntervals.Length; i++)
      {
        this.cbTabMonitorReadInterval.Items.Add(this.device.GetReadIntervals[i]);
        this.cbTabMonitorReadInterval.SelectedIndex = 0;
      }

      if (this.cbTabDebugReadInterval.Items.Count == 0)
      for (int i = 0; i < device.GetReadIntervals.Length; i++)
      {
        this.cbTabDebugReadInterval.Items.Add(this.device.GetReadIntervals[i]);
        this.cbTabDebugReadInterval.SelectedIndex = 0;
      }

     // Each row gives its label, inversion flag, fault flag, source word and bit index; the same
     // word and bit can appear on both the debug and monitor tabs under separate rectangles.
     saDebugStatusBits = new StatusBit[]
      {
        new StatusBit(this.recTabDebugStatusBit0, this.lTabDebugStatusBit0, "CW Switch ", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 0),
        new StatusBit(this.recTabDebugStatusBit1, this.lTabDebugStatusBit1, "CCW Switch ", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 1),
        new StatusBit(this.recTabDebugStatusBit2, this.lTabDebugStatusBit2, "Enable Motor", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 2),
        new StatusBit(this.recTabDebugStatusBit3, this.lTabDebugStatusBit3, "CW read", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 3),
        new StatusBit(this.recTabDebugStatusBit4, this.lTabDebugStatusBit4, "CCW read", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 4),
        new StatusBit(this.recTabDebugStatusBit5, this.lTabDebugStatusBit5, "Contactor", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 5),
        new StatusBit(this.recTabDebugStatusBit6, this.lTabDebugStatusBit6, "Joystick1", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 6),
        new StatusBit(this.recTabDebugStatusBit7, this.lTabDebugStatusBit7, "Joystick2", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 7),
        new StatusBit(this.recTabDebugStatusBit8, this.lTabDebugStatusBit8, "Fan FailFail ", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 8),
        new StatusBit(this.recTabDebugStatusBit9, this.lTabDebugStatusBit9, "Input UV ", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 9),
        new StatusBit(this.recTabDebugStatusBit10, this.lTabDebugStatusBit10, "Output OV", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 10),
        new StatusBit(this.recTabDebugStatusBit11, this.lTabDebugStatusBit11, "Motor OC", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 11),
        new StatusBit(this.recTabDebugStatusBit12, this.lTabDebugStatusBit12, "Switch Error", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 12),
        new StatusBit(this.recTabDebugStatusBit13, this.lTabDebugStatusBit13, "Driver OTP", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 13),
        new StatusBit(this.recTabDebugStatusBit14, this.lTabDebugStatusBit14, "Motor OTP", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 14),
        new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15, "Fail", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 15),
     
      };

      saStatusBits = new StatusBit[]
      {
        new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0, "CW Switch ", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 0),
        new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1, "CCW Switch ", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 1),
        new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2, "Enable Motor", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 2),
        new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3, "CW read", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 3),
        new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4, "CCW read", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 4),
        new StatusBit(this.recTabMonitorStatusBit5, this.lTabMonitorStatusBit5, "Contactor", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 5),
        new StatusBit(this.recTabMonitorStatusBit6, this.lTabMonitorStatusBit6, "Joystick1", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 6),
        new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7, "Joystick2", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiShutdownWord", 7),
        new StatusBit(this.recTabMonitorStatusBit8, this.lTabMonitorStatusBit8, "Fan Fail ", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 8),
        new StatusBit(this.recTabMonitorStatusBit9, this.lTabMonitorStatusBit9, "Motor OTP", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 9),
        new StatusBit(this.recTabMonitorStatusBit10, this.lTabMonitorStatusBit10, "Driver OVP", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 10),
        new StatusBit(this.recTabMonitorStatusBit11, this.lTabMonitorStatusBit11, "Switch Error", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 11),
        new StatusBit(this.recTabMonitorStatusBit12, this.lTabMonitorStatusBit12, "Motor OC", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 12),
        new StatusBit(this.recTabMonitorStatusBit13, this.lTabMonitorStatusBit13, "Input OV", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 13),
        new StatusBit(this.recTabMonitorStatusBit14, this.lTabMonitorStatusBit14, "Input UV", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 14),
        new StatusBit(this.recTabMonitorStatusBit15, this.lTabMonitorStatusBit15, "Fail", BITCONV_INVERTED, BITCONV_FAULT, "uiShutdownWord", 15),
   
      };

      // These rows skip bits 4 to 7 of uiErrorIndicator1: rectangles 0 to 3 show bits 0 to 3, and
      // rectangles 4 to 11 show bits 8 to 15, so from row 4 on, the rectangle number and bit index
      // differ by four.
      saErrorBits = new StatusBit[]
      {
        new StatusBit(this.recTabMonitorErrorBit0, this.lTabMonitorErrorBit0, "Termistor Fault", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 0),
        new StatusBit(this.recTabMonitorErrorBit1, this.lTabMonitorErrorBit1, "Motor error", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 1),
        new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2, "Fan Fail1", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 2),
        new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3, "Fan Fail2", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 3),
        new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4, "Joystick1 Fault", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 8),
        new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5, "Joystick2 Fault ", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 9),
        new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6, "Tamb OT", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 10),
        new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7, "Ths OT", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 11),
        new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8, "Tpin OT", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 12),
        new StatusBit(this.recTabMonitorErrorBit9, this.lTabMonitorErrorBit9, "Comparator SC", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 13),
        new StatusBit(this.recTabMonitorErrorBit10, this.lTabMonitorErrorBit10, "I2C Fault", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 14),
        new StatusBit(this.recTabMonitorErrorBit11, this.lTabMonitorErrorBit11, "Eeprom CRC Fault", BITCONV_INVERTED, BITCONV_FAULT, "uiErrorIndicator1", 15)
      };

 
      // Each default must fit a ushort: 250 * 10 = 2500 and 500 * 100 = 50000 both stay below
      // 65535. The array order is the constant index the device receives.
      saCalibrationVals = new CalibrationVal[]
      {
        new CalibrationVal(this.tbTabCalibrationCalibValDefault0, 0x8000, tbTabCalibrationCalibVal0, this.lTabCalibrationCalibVal0, "Vin L12 Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault1, 0x8000, tbTabCalibrationCalibVal1, this.lTabCalibrationCalibVal1, "Vin L23 Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault2, 0x8000 , tbTabCalibrationCalibVal2, this.lTabCalibrationCalibVal2, "Vin L31 Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, this.lTabCalibrationCalibVal3, "Pwm Iprim"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault4, 0x8000, tbTabCalibrationCalibVal4, this.lTabCalibrationCalibVal4, "Vout Set Gain1"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5, this.lTabCalibrationCalibVal5, "Vout Set Offset1"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault6, 0x8000, tbTabCalibrationCalibVal6, this.lTabCalibrationCalibVal6, "Vint Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7, this.lTabCalibrationCalibVal7, "Vint Offset"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault8, 0x8000, tbTabCalibrationCalibVal8, this.lTabCalibrationCalibVal8, "Vout Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9, this.lTabCalibrationCalibVal9, "Vout Offset"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault10, 0x8000, tbTabCalibrationCalibVal10, this.lTabCalibrationCalibVal10, "Iout Gain"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, this.lTabCalibrationCalibVal11, "Iout Offset"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault12, 250 * 10, tbTabCalibrationCalibVal12, this.lTabCalibrationCalibVal12, "Iout PWM"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault13, 500 * 100, tbTabCalibrationCalibVal13, this.lTabCalibrationCalibVal13, "Vout PWM"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault14, 0x8000, tbTabCalibrationCalibVal14, this.lTabCalibrationCalibVal14, "Vout Set Gain2"),
        new CalibrationVal(this.tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, this.lTabCalibrationCalibVal15, "Vout Set Offset2"),
  

      };


      // The converter gets "62" as its parameter and uiaDebugStatusWords as its value; how 62 is
      // applied to that value is up to StatusOnOffToColor.
      saCalibrationStatusBits = new StatusBit[]
      {
        new StatusBit(this.recTabCalibrationStatusBit0, this.lTabCalibrationStatusBit0, "Calibr Mode Enabled", BITCONV_NOT_INVERTED, BITCONV_NOT_INVERTED, "uiaDebugStatusWords", 62),
      };


      // The order of this array sets the order of the chart selection entries, and baChartSeriesDevIdx
      // maps it to the index for SetChartSeriesSource. Fan and joystick names come from device indices 10, 11, 8, 9, not
      // in sequence, so each row is matched by its binding path rather than by position.
      saReadBackValues = new ReadBackValue[]
      {
        new ReadBackValue(tbTabMonitorVal1, this.lTabMonitorVal1, "Vout [V]", "uiVout", device.saMonitorReadBackValues[0].sValName),
        new ReadBackValue(tbTabMonitorVal2, this.lTabMonitorVal2, "Iout [A]", "uiIout", device.saMonitorReadBackValues[1].sValName),
        new ReadBackValue(tbTabMonitorVal3, this.lTabMonitorVal3, "Vin [V]", "uiVin", device.saMonitorReadBackValues[2].sValName),
        new ReadBackValue(tbTabMonitorVal4, this.lTabMonitorVal4, "Vmtr [V]", "uiVmtr", device.saMonitorReadBackValues[3].sValName),
        new ReadBackValue(tbTabMonitorVal5, this.lTabMonitorVal5, "Tamb [degC]", "uiTamb", device.saMonitorReadBackValues[4].sValName),
        new ReadBackValue(tbTabMonitorVal6, this.lTabMonitorVal6, "Ths [degC]", "uiThs", device.saMonitorReadBackValues[5].sValName),
        new ReadBackValue(tbTabMonitorVal7, this.lTabMonitorVal7, "Tmtr [degC]", "uiTmtr", device.saMonitorReadBackValues[6].sValName),
        new ReadBackValue(tbTabMonitorVal8, this.lTabMonitorVal8, "Tint [degC]", "uiTint", device.saMonitorReadBackValues[7].sValName),
        new ReadBackValue(tbTabMonitorVal9, this.lTabMonitorVal9, "Fan1 [rps]", "uiFanSpeedRpm1", device.saMonitorReadBackValues[10].sValName),
        new ReadBackValue(tbTabMonitorVal10, this.lTabMonitorVal10, "Fan2 [rps]", "uiFanSpeedRpm2", device.saMonitorReadBackValues[11].sValName),
        new ReadBackValue(tbTabMonitorVal11, this.lTabMonitorVal11, "Jstc1[bit]", "uiVjstc1", device.saMonitorReadBackValues[8].sValName),
        new ReadBackValue(tbTabMonitorVal12, this.lTabMonitorVal12, "Jstc2[bit]", "uiVjstc2", device.saMonitorReadBackValues[9].sValName),
      };


      // Index 1 selects "10 min", so each chart starts with a 600-wide X range.
      if (this.cbTabMonitorChart1AxisXRange.Items.Count == 0)
      {
        for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
        {
          this.cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
        }
        this.cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
      }
      if (this.cbTabMonitorChart2AxisXRange.Items.Count == 0)
      {
        for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
        {
          this.cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
        }
        this.cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
      }
      if (this.cbTabMonitorChart3AxisXRange.Items.Count == 0)
      {
        for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
        {
          this.cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
        }
        this.cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
      }


      // Entry 0 is "Off" and entries 1 to 12 are the saReadBackValues names in array order; the
      // selection handlers depend on that offset of one.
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

      // Refilled on every Loaded from the device's description text.
      this.tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
      if (calib == null)
      {
        calib = new ucCalibration_BPEU2510(this);
        Grid.SetColumn(calib, 1);
        Grid.SetRow(calib, 1);
        gTabCalibration.Children.Add(calib);
      }

      // Runs after the interval combos are filled and their first entry selected.
      device.UpdateReadInterval();



      // Each settings combo starts at index 0; the write-settings button sends the selected
      // indices, so the order of these device lists is what the device receives.
      this.cbTabInfoInputInterface.ItemsSource = device.sCommunicationIterface;
      this.cbTabInfoInputInterface.SelectedIndex = 0;

      this.cbTabInfoCANBusSpeedSet.ItemsSource = device.sCommunicationCANSpeed;
      this.cbTabInfoCANBusSpeedSet.SelectedIndex = 0;

      this.cbTabInfoTempSensorSelection.ItemsSource = device.sTempSensorList;
      this.cbTabInfoTempSensorSelection.SelectedIndex = 0;

      this.cbTabInfoExtendedMessages.ItemsSource = device.sExtendedMessagesModeList;
      this.cbTabInfoExtendedMessages.SelectedIndex = 0;
    }


    private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
    {
      this.recTabDebugStatusBit0.Fill = Brushes.Red;
    }

    private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
    {
      device.ReadFWrevision();
    }

    /// <summary>
    /// Convert.ToByte accepts only whole numbers from 0 to 255; other text, such as "300" or an
    /// empty box, throws and is ignored, so the GUI address stays as it was.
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
    /// Picks a log path and creates or empties that file straight away; the path reaches
    /// tbTabInfoLogFile only if the file exists afterwards, which is what enabling the log checks.
    /// </summary>
    private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dialog = new SaveFileDialog();
      // Set filter for file extension and default file extension 
      dialog.Title = "Open file";
      dialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
      bool? result = dialog.ShowDialog();
      // Appended to the upload log before the dialog result is checked, so it shows even when the
      // dialog is cancelled.
      this.tbTabUploadStatusLog.AppendText("Opening file...");
      if (result == true)
      {
        try
        {
          // File.Create empties an existing file; Close releases the handle at once so the file is
          // not left open.
          File.Create(dialog.FileName).Close();
        }
        catch
        {
          System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }
        if (File.Exists(dialog.FileName) == false)
        {
          System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
          this.tbTabInfoLogFile.Text = dialog.FileName;
        }
      }
    }

    /// <summary>
    /// The button text holds the log state, "Enable Log" meaning off. Enabling needs an existing
    /// file and locks the path box and browse button until logging is turned off; ReadBackEnable
    /// also disables this button while reading runs.
    /// </summary>
    private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
    {

      // Any content other than exactly "Enable Log" is handled as a disable.
      if ((string)btnTabInfoEnableLog.Content == "Enable Log")
      {
        if (File.Exists(this.tbTabInfoLogFile.Text) == true)
        {
          device.EnableLog(true,this.tbTabInfoLogFile.Text,"CSV");
          btnTabInfoEnableLog.Content = "Disable Log";
          this.tbTabInfoLogFile.IsEnabled = false;
          btnTabInfoEnableLog.ToolTip = "Disable Log To File";
          this.lTabInfoLogEnabled.Content = "Logging enabled...";
          this.btnTabInfoLogFileBrowse.IsEnabled = false;

        }
        else
        {
           System.Windows.MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
      else
      {
        device.EnableLog(false, this.tbTabInfoLogFile.Text, "CSV");
        btnTabInfoEnableLog.Content = "Enable Log";
        this.tbTabInfoLogFile.IsEnabled = true;
        btnTabInfoEnableLog.ToolTip = "Enable Log To File";
        this.lTabInfoLogEnabled.Content = "Logging disabled...";
        this.btnTabInfoLogFileBrowse.IsEnabled = true;
      }
    }

    private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
    {
       // Each combo's SelectedIndex is sent as a UInt16, so list position is the value; an index
       // of -1 would become 65535 through the unchecked cast, though the combos are set to 0 on
       // load.
       device.WriteSettings((UInt16)cbTabInfoInputInterface.SelectedIndex, (UInt16)cbTabInfoCANBusSpeedSet.SelectedIndex,  (UInt16)cbTabInfoExtendedMessages.SelectedIndex, (UInt16)cbTabInfoTempSensorSelection.SelectedIndex);
      
    }

    private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
    {
      device.ReadSettings();
    }

    /// <summary>
    /// Loads a hex file into a new Bootloader_BPEU2510 stored on the device; the upload handler
    /// later uses that same instance, so a file must be browsed before uploading.
    /// </summary>
    private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      OpenFileDialog dialog = new OpenFileDialog();
      dialog.Title = "Open file";
      dialog.Multiselect = false;
      dialog.CheckFileExists = true;
      dialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

      // Show open file dialog box
      bool? result = dialog.ShowDialog();
      this.tbTabUploadStatusLog.AppendText("Opening file...");

      // Broadcast is cleared right before the check below, so that block runs whenever the dialog
      // returned true.
      device.bBroadCastEnabled = false;

      // Process open file dialog box results 
      if (result == true)
      {
        string sInfo;
        if (!device.bBroadCastEnabled)
        {
          // The new instance replaces any earlier one, so a previously loaded file is dropped even
          // if this one fails to parse.
          device.Bootloader = new Bootloader_BPEU2510();
          this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
          this.tbTabUploadStatusLog.AppendText("  " + dialog.FileName + Environment.NewLine);
          this.tbTabUploadStatusLog.AppendText(Environment.NewLine);
          this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");

          // On success the path is shown and the parse info appended; on failure only the log and
          // a message box report it, and the path box keeps its old text.
          if (device.Bootloader.OpenHexFile(dialog.FileName, out sInfo))
          {
            this.tbTabUploadBrowse.Text = dialog.FileName;
            this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
            this.tbTabUploadStatusLog.AppendText(sInfo);
          }
          else
          {
            this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
            System.Windows.MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      }
    }

    /// <summary>
    /// After confirmation, stops communication on every device, waits 100 ms on the UI thread,
    /// re-enables this device and starts the upload with 0 as the second argument, using the
    /// Bootloader the browse button loaded rather than a new one.
    /// </summary>
    private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
    {
      if (System.Windows.MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
      {
        // ResetTxBuffer is static and runs once per listed device; with an empty list neither call
        // runs.
        for (int i = 0; i < DeviceManager.DevList.Count; i++)
        {
          DeviceManager.DevList[i].StopCommunication();
          SerialCom_BPEU2510.ResetTxBuffer();
        }
  
        // Disable all communication threads and close communication port
        // Ensuere that surrent processes is finished and all resources freed
        System.Threading.Thread.Sleep(100);
        // Start again communication threads
        device.EnableCommunication();

       
        // The flag is cleared right before it is tested, so the upload block always runs once the
        // dialog is confirmed.
        device.bBroadCastEnabled = false;
        if (!device.bBroadCastEnabled)
        {
          // The log box, progress bar and break button are handed over before StartFWUpload so it
          // can report into them.
          device.Bootloader.tbLog = tbTabUploadStatusLog;
          device.Bootloader.pbarLog = pbarTabUploadProgress;
          device.Bootloader.btnBreakUpload = btnBreakUpload;
          device.Bootloader.StartFWUpload(device.bDevAddr, 0);
        }
      }
      
    }

    private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
    {
      tbTabUploadStatusLog.Clear();
    }

    /// <summary>
    /// BreakUpload runs on the current Bootloader whenever broadcast is off; the flag is cleared
    /// afterwards in either case.
    /// </summary>
    private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
    {
      if ((bool)!this.device.bBroadCastEnabled)
      {
        device.Bootloader.BreakUpload();
      }
      device.bBroadCastEnabled = false;
    }

    /// <summary>
    /// Same stop, wait and re-enable sequence as the upload, but with a new Bootloader that has no
    /// hex file loaded and 2 as the second argument to StartFWUpload.
    /// </summary>
    private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
    {
      if (System.Windows.MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
      {
        
        for (int i = 0; i < DeviceManager.DevList.Count; i++)
        {
          DeviceManager.DevList[i].StopCommunication();
          SerialCom_BPEU2510.ResetTxBuffer();
        }
        // Disable all communication threads and close communication port
        // Ensuere that surrent processes is finished and all resources freed
        System.Threading.Thread.Sleep(100);
        // Start again communication threads
        device.EnableCommunication();


        device.Bootloader = new Bootloader_BPEU2510();
        device.bBroadCastEnabled = false;
        device.Bootloader.tbLog = tbTabUploadStatusLog;
        device.Bootloader.pbarLog = pbarTabUploadProgress;
        device.Bootloader.btnBreakUpload = btnBreakUpload;
        device.Bootloader.StartFWUpload(device.bDevAddr, 2);
      }
    }

    /// <summary>
    /// Same sequence as restore, with 1 as the second argument to StartFWUpload.
    /// </summary>
    private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
    {
      if (System.Windows.MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
      {
        for (int i = 0; i < DeviceManager.DevList.Count; i++)
        {
          DeviceManager.DevList[i].StopCommunication();
          SerialCom_BPEU2510.ResetTxBuffer();
        }
        // Disable all communication threads and close communication port
        // Ensuere that surrent processes is finished and all resources freed
        System.Threading.Thread.Sleep(100);
        // Start again communication threads
        device.EnableCommunication();


        device.Bootloader = new Bootloader_BPEU2510();
        device.bBroadCastEnabled = false;
        device.Bootloader.tbLog = tbTabUploadStatusLog;
        device.Bootloader.pbarLog = pbarTabUploadProgress;
        device.Bootloader.btnBreakUpload = btnBreakUpload;
        device.Bootloader.StartFWUpload(device.bDevAddr, 1);
      }
    }

    /// <summary>
    /// Same sequence with 3 as the second argument to StartFWUpload, and no confirmation dialog
    /// first.
    /// </summary>
    private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
    {
      for (int i = 0; i < DeviceManager.DevList.Count; i++)
      {
        DeviceManager.DevList[i].StopCommunication();
        SerialCom_BPEU2510.ResetTxBuffer();
      }
      // Disable all communication threads and close communication port
      // Ensuere that surrent processes is finished and all resources freed
      System.Threading.Thread.Sleep(100);
      // Start again communication threads
      device.EnableCommunication();


      device.Bootloader = new Bootloader_BPEU2510();
      device.bBroadCastEnabled = false;
      device.Bootloader.tbLog = tbTabUploadStatusLog;
      device.Bootloader.pbarLog = pbarTabUploadProgress;
      device.Bootloader.btnBreakUpload = btnBreakUpload;
      device.Bootloader.StartFWUpload(device.bDevAddr, 3);
    }

    private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
    {
      device.ReadAllCalibrationData();   
    }

    private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
    {
      ushort uiVal;
      // Every box is checked first, so a value that does not parse as 0-65535 is reported before
      // any constant is written.
      for (int i = 0; i < this.saCalibrationVals.Length;i++ )
      {
        if (!UInt16.TryParse(this.saCalibrationVals[i].tbValue.Text, out uiVal))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
          return;
        }
      }
      // Every box has already parsed, so each call here writes; the loop index is the constant
      // index.
      for (int i = 0; i < this.saCalibrationVals.Length;i++ )
      {
        WriteCalibrationConstFromText((ushort)i, this.saCalibrationVals[i].tbValue.Text);
      }
    }

    /// <summary>
    /// Parses sText as 0 to 65535 and sends it as constant uiIdx; text such as "-1", "70000" or an
    /// empty box shows a message and returns false without writing. The per-row buttons call it
    /// with fixed indices that match positions in saCalibrationVals.
    /// </summary>
    private bool WriteCalibrationConstFromText(ushort uiIdx, string sText)
    {
      ushort uiVal;
      if (!UInt16.TryParse(sText, out uiVal))
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        return false;
      }
      device.WriteCalibrationConst(uiIdx, uiVal);
      return true;
    }

    private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
    {
      device.WriteCalibrationConstToEeprom();
    }

    /// <summary>
    /// Sends each row's built-in uiDefaultValue, not the text in its value box, so constant 3
    /// always gets 600 here.
    /// </summary>
    private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
    {
      for (int i = 0; i < this.saCalibrationVals.Length; i++)
      {
        device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(this.saCalibrationVals[i].uiDefaultValue));
      }
    }

    /// <summary>
    /// The button text follows the device's return value each time, with no state kept here: true
    /// shows the disable text, false the enable text.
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
    /// The fixed index matches this row's position in saCalibrationVals; the fifteen handlers below
    /// follow the same pattern.
    /// </summary>
    private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(0, this.tbTabCalibrationCalibVal0.Text);
    }

    private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(1, this.tbTabCalibrationCalibVal1.Text);
    }

    private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(2, this.tbTabCalibrationCalibVal2.Text);
    }

    private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(3, this.tbTabCalibrationCalibVal3.Text);
    }

    private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(4, this.tbTabCalibrationCalibVal4.Text);
    }

    private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(5, this.tbTabCalibrationCalibVal5.Text);
    }

    private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(6, this.tbTabCalibrationCalibVal6.Text);
    }

    private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(7, this.tbTabCalibrationCalibVal7.Text);
    }

    private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(8, this.tbTabCalibrationCalibVal8.Text);
    }

    private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(9, this.tbTabCalibrationCalibVal9.Text);
    }

    private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(10, this.tbTabCalibrationCalibVal10.Text);
    }

    private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(11, this.tbTabCalibrationCalibVal11.Text);
    }

    private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(12, this.tbTabCalibrationCalibVal12.Text);
    }

    private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(13, this.tbTabCalibrationCalibVal13.Text);
    }

    private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(14, this.tbTabCalibrationCalibVal14.Text);
    }

    private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
    {
      WriteCalibrationConstFromText(15, this.tbTabCalibrationCalibVal15.Text);
    }

    /// <summary>
    /// Clears the EEPROM through the device with no confirmation step.
    /// </summary>
    private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
    {
      device.ClearEeprom();
    }

    /// <summary>
    /// A false return from SetPwmDuty and a conversion failure, such as "12.5" or "70000", both
    /// show the same message.
    /// </summary>
    private void btnTabMonitorSetPwm_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!device.SetPwmDuty(Convert.ToUInt16(this.tbTabMonitorPwmDuty.Text), (bool)this.cbTabmonitorReversePolarity.IsChecked))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// EnableOutput reports through bOutEnable whether the output is now on, and the button text is
    /// set from that, so the label follows the device's answer rather than toggling locally.
    /// </summary>
    private void btnTabMonitorEnable_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        bool bOutEnable;
        if (!device.EnableOutput(Convert.ToUInt16(this.tbTabMonitorPwmDuty.Text), (bool)this.cbTabmonitorReversePolarity.IsChecked, out bOutEnable))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
          if (bOutEnable)
          {
            btnTabMonitorEnable.Content = "Disable Out";
          }
          else
          {
            btnTabMonitorEnable.Content = "Enable Out";
          }
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Keeps the monitor duty box and the debug slider in step with this slider and sends the duty
    /// at once; the (UInt16) casts drop the fraction, so 37.8 shows as "37".
    /// </summary>
    private void sliderTabMonitorSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      try
      {
        this.tbTabMonitorPwmDuty.Text = ((UInt16)((UInt16)this.sliderTabMonitorSetPwmDuty.Value)).ToString();
        // Setting the debug slider to an equal value raises no further change, so the two slider
        // handlers stop after one round.
        this.sliderTabDebugSetPwmDuty.Value = this.sliderTabMonitorSetPwmDuty.Value;
        if (!device.SetPwmDuty(Convert.ToUInt16(this.sliderTabMonitorSetPwmDuty.Value), (bool)this.cbTabmonitorReversePolarity.IsChecked))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Clears broadcast and switches serial communication on before ReadBackEnable decides between
    /// start and stop from the button text.
    /// </summary>
    private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
    {
      device.bBroadCastEnabled = false;
      SerialCom_BPEU2510.EnableSerialCom(true);
      ReadBackEnable();

    }

    private void cbTabmonitorReversePolarity_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    /// <summary>
    /// Converts the selected interval, mirrors it to the debug combo and recalculates the three
    /// series lengths from the current X ranges; if the item cannot be converted, the interval is
    /// set to 0 and bReadEndless cleared.
    /// </summary>
    private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        device.uiReadInterval = Convert.ToUInt16(this.cbTabMonitorReadInterval.SelectedItem);
        // The debug combo's handler mirrors the same item back, which is already selected, so the
        // exchange ends there.
        this.cbTabDebugReadInterval.SelectedItem = this.cbTabMonitorReadInterval.SelectedItem;
        device.SetSeriesLength(1, this.uiChart1AxisXRange);
        device.SetSeriesLength(2, this.uiChart2AxisXRange);
        device.SetSeriesLength(3, this.uiChart3AxisXRange);

      }
      catch
      {
        device.uiReadInterval = 0;
        device.bReadEndless = false;
      }
    }

    /// <summary>
    /// The wait cursor covers the synchronous ReadEeprom call and is set back to the arrow after it
    /// returns.
    /// </summary>
    private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
      device.ReadEeprom();
      System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
    }

    private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
      // Passes true when the customer-only option is checked; the message shown follows the bool
      // WriteEeprom returns.
      if (this.device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
      {
        System.Windows.MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
      else
      {
        System.Windows.MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
    }

    private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    /// <summary>
    /// Maps the double-clicked element to its row, opens winEepromDataChange filled with that row's
    /// address and decimal, hex and ASCII texts, and on OK writes the new decimal value back.
    /// </summary>
    private void lvTabEepromEepromData_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      var item = sender as ItemsControl;
      var row_clicked = e.OriginalSource as DependencyObject;

      if (item == null || row_clicked == null) return;

      // ContainerFromElement walks up from the clicked element to its row container; clicks on
      // empty space or outside a row give null and return early.
      var container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

      if (container == null || container == DependencyProperty.UnsetValue) return;

      var model = item.ItemContainerGenerator.ItemFromContainer(container);

      if (model != null)
      {

        short iSelectedEepromData;
        // The row used is SelectedIndex, not the model found above; model only has to be non-null.
        if ((short)this.lvTabEepromEepromData.SelectedIndex > -1)
        {
          iSelectedEepromData = (short)this.lvTabEepromEepromData.SelectedIndex;
          // The index is saved before the selection is cleared, and the saved value is used from
          // here on.
          this.lvTabEepromEepromData.SelectedIndex = -1;
          winEepromDataChange w_EeDataChng = new winEepromDataChange(device.EepromData.EepromContent[iSelectedEepromData].sAddress, device.EepromData.EepromContent[iSelectedEepromData].sValDec, device.EepromData.EepromContent[iSelectedEepromData].sValHex, device.EepromData.EepromContent[iSelectedEepromData].sValAscii);
          w_EeDataChng.Left = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow).X;
          w_EeDataChng.Top = System.Windows.Input.Mouse.GetPosition(System.Windows.Application.Current.MainWindow).Y;
          if (w_EeDataChng.ShowDialog() == true)
          {
            // The row index is the EEPROM address. The dialog's decimal text is written as one
            // byte; other text shows a warning.
            try
            {
              device.UpdateEepromData(System.Convert.ToByte(w_EeDataChng.tbDec.Text),(byte) iSelectedEepromData);
            }
            catch
            {
              System.Windows.MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
          }
        }
      }
    }


    /// <summary>
    /// Creates or empties the chosen CSV file first, then ExportEepromTable fills it; its bool
    /// decides which message is shown.
    /// </summary>
    private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dialog = new SaveFileDialog();
      // Set filter for file extension and default file extension 
      dialog.Title = "Save file";
      dialog.Filter = "CSV files (*.csv)|*.csv";

      // Display save file dialog box
      bool? result = dialog.ShowDialog();
      if (result == true)
      {
        try
        {
          File.Create(dialog.FileName).Close();
        }
        catch
        {
          System.Windows.MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }
        if (File.Exists(dialog.FileName) == false)
        {
          System.Windows.MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
          if (device.ExportEepromTable(dialog.FileName))
          {
            System.Windows.MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          else
          {
            System.Windows.MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

          }

        }

      }

    }

    private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      OpenFileDialog dialog = new OpenFileDialog();
      // Set filter for file extension and default file extension 
      dialog.Title = "Open file";
      dialog.Filter = "CSV files (*.csv)|*.csv";

      // Display open file dialog box
      bool? result = dialog.ShowDialog();
      if (result == true)
      {
        // The file is checked for existence, then the user confirms before ImportEepromTable
        // replaces the table; its bool decides between the success message and the format hints.
        if (File.Exists(dialog.FileName) == false)
        {
          System.Windows.MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
          if (System.Windows.MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          {
            if (device.ImportEepromTable(dialog.FileName))
            {
              System.Windows.MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
              System.Windows.MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

            }
          }


        }

      }
    }
    /// <summary>
    /// Same as the monitor interval handler, but without recalculating the series lengths.
    /// </summary>
    private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        device.uiReadInterval = Convert.ToUInt16(this.cbTabDebugReadInterval.SelectedItem);
        this.cbTabMonitorReadInterval.SelectedItem = this.cbTabDebugReadInterval.SelectedItem;
      }
      catch
      {
        device.uiReadInterval = 0;
        device.bReadEndless = false;
      }
    }

    /// <summary>
    /// Shares ReadBackEnable with the monitor tab, so either Read button starts or stops the same
    /// reading for both tabs.
    /// </summary>
    private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
    {
      ReadBackEnable();
    }

    /// <summary>
    /// The monitor button and both debug fan handlers call the same DisableFan.
    /// </summary>
    private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
    {
      device.DisableFan();
    }
    private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
    {
      device.DisableFan();
    }

    /// <summary>
    /// Uses the debug tab's own duty box and polarity checkbox.
    /// </summary>
    private void btnTabDebugSetPwm_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!device.SetPwmDuty(Convert.ToUInt16(this.tbTabDebugPwmDuty.Text), (bool)this.cbTabDebugReversePolarity.IsChecked))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    private void btnTabDebugEnable_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        bool bOutEnable;
        if (!device.EnableOutput(Convert.ToUInt16(this.tbTabMonitorPwmDuty.Text), (bool)this.cbTabmonitorReversePolarity.IsChecked, out bOutEnable))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
          if (bOutEnable)
          {
            btnTabMonitorEnable.Content = "Disable Out";
          }
          else
          {
            btnTabMonitorEnable.Content = "Enable Out";
          }
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Updates both duty boxes and the monitor slider, then sends the duty with the debug tab's
    /// polarity checkbox.
    /// </summary>
    private void sliderTabDebugSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      try
      {
        this.tbTabDebugPwmDuty.Text = ((UInt16)((UInt16)this.sliderTabDebugSetPwmDuty.Value)).ToString();
        this.tbTabMonitorPwmDuty.Text = ((UInt16)((UInt16)this.sliderTabDebugSetPwmDuty.Value)).ToString();
        this.sliderTabMonitorSetPwmDuty.Value = this.sliderTabDebugSetPwmDuty.Value;
        if (!device.SetPwmDuty(Convert.ToUInt16(this.sliderTabDebugSetPwmDuty.Value), (bool)this.cbTabDebugReversePolarity.IsChecked))
        {
          System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch
      {
        System.Windows.MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    private void cbTabDebugReversePolarity_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
    {
      device.DisableFan();
    }

    private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    /// <summary>
    /// Packs the eight checkboxes into one byte, checkbox n going to bit n; with boxes 0 and 3
    /// checked the value is 0x01 | 0x08 = 9. Convert.ToByte on the boxed bool? gives 1 for true and
    /// 0 for false or null.
    /// </summary>
    private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
    {
      byte bVal = 0;
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked)) & 0x01);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked) & 0x01) << 1);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked) & 0x01) << 2);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked) & 0x01) << 3);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked) & 0x01) << 4);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked) & 0x01) << 5);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked) & 0x01) << 6);
      bVal |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked) & 0x01) << 7);


      device.setDebugWord(bVal);
    }

    /// <summary>
    /// Start/stop toggle shared by both tabs, with the button text as the state. Starting turns on
    /// endless reading at the monitor combo's interval, sets both buttons to "Stop", sizes the
    /// series and locks the log button; stopping calls ReadDeviceDataStop and unlocks it.
    /// </summary>
    public void ReadBackEnable()
    {
      // Either button showing "Read" counts as stopped; both buttons are set together wherever
      // they change here, so they agree.
      if (((string)this.btnTabMonitorRead.Content == "Read")||((string)this.btnTabDebugRead.Content == "Read"))
      {
        try
        {
          // The debug combo's text is copied from the monitor's, and the interval is parsed from
          // that text, so "100" gives 100.
          this.cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
          device.bReadEndless = true;
          device.uiReadInterval = Convert.ToUInt16(this.cbTabMonitorReadInterval.Text);
          this.btnTabMonitorRead.Content = "Stop";
          this.btnTabDebugRead.Content = "Stop";
          device.SetSeriesLength(1, this.uiChart1AxisXRange);
          device.SetSeriesLength(2, this.uiChart2AxisXRange);
          device.SetSeriesLength(3, this.uiChart3AxisXRange);
          this.btnTabInfoEnableLog.IsEnabled = false;
        }
        catch
        {
          // If the text does not parse, the reading state is reset and the bound readback data
          // cleared, and ReadDeviceData below is still called.
          device.uiReadInterval = 0;
          device.bReadEndless = false;
          this.btnTabMonitorRead.Content = "Read";
          this.btnTabDebugRead.Content = "Read";
          device.DevReadBackData.ClearBindingData();
        }
        // A false return is shown as a disconnect, and both buttons and the log button are put
        // back to their stopped state.
        if (!device.ReadDeviceData())
        {
          System.Windows.MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
          this.btnTabMonitorRead.Content = "Read";
          this.btnTabDebugRead.Content = "Read";
          this.btnTabInfoEnableLog.IsEnabled = true;
        }
      }
      else
      {
        if ((string)this.btnTabMonitorRead.Content == "Stop" || ((string)this.btnTabDebugRead.Content == "Stop"))
        {
          device.ReadDeviceDataStop();
          this.btnTabMonitorRead.Content = "Read";
          this.btnTabDebugRead.Content = "Read";
          this.btnTabInfoEnableLog.IsEnabled = true;
        }
      }
    }

    /// <summary>
    /// Selects the tab now and again at Render priority, so the requested tab wins over selection
    /// changes queued before rendering.
    /// </summary>
    public void SelectTab(byte bIdx)
    {
      this.tcDeviceControlTabs.SelectedIndex = bIdx;
      (System.Windows.Application.Current).Dispatcher.BeginInvoke(new Action(() =>
      {
        this.tcDeviceControlTabs.SelectedIndex = bIdx; ;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// With no tab selected, SelectedIndex -1 casts to 255.
    /// </summary>
    public byte GetSelectedTab()
    {
      return (byte)this.tcDeviceControlTabs.SelectedIndex;
    }

    /// <summary>
    /// Invoking an empty delegate at Background priority blocks until the dispatcher has worked
    /// through pending items of higher priority, such as rendering and input, so the screen updates
    /// during a long handler.
    /// </summary>
    public void DoEvents()
    {
      (System.Windows.Application.Current).Dispatcher.Invoke(DispatcherPriority.Background,
                                             new ThreadStart(delegate { }));
    }

    /// <summary>
    /// Slides chart 1's X window forward: once the sample count passes the current maximum, the
    /// maximum becomes the count and the minimum trails it by the selected range. The Y maximum
    /// only ever grows here.
    /// </summary>
    public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
    {
      if (uiCount > this.axisTabMonitorChart1AxisX.Maximum)
      {
        this.axisTabMonitorChart1AxisX.Maximum = uiCount;
        // With "10 min" selected the width is 60 * 10 = 600, so a count of 601 gives Maximum 601
        // and Minimum 1.
        this.axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
      }
      if (uiMaxVal > this.axisTabMonitorChart1AxisY.Maximum)
      {
        // The new Y maximum leaves 20% headroom, so a value of 50 sets it to 60; picking a series
        // resets it to 10.
        this.axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
      }
    }
    /// <summary>
    /// Same as UpdateChart1Axis, for chart 2 and its range combo.
    /// </summary>
    public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
    {
      if (uiCount > this.axisTabMonitorChart2AxisX.Maximum)
      {
        this.axisTabMonitorChart2AxisX.Maximum = uiCount;
        this.axisTabMonitorChart2AxisX.Minimum = this.axisTabMonitorChart2AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
      }
      if (uiMaxVal > this.axisTabMonitorChart2AxisY.Maximum)
      {
        this.axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
      }
    }
    /// <summary>
    /// Same as UpdateChart1Axis, for chart 3 and its range combo.
    /// </summary>
    public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
    {
      if (uiCount > this.axisTabMonitorChart3AxisX.Maximum)
      {
        this.axisTabMonitorChart3AxisX.Maximum = uiCount;
        this.axisTabMonitorChart3AxisX.Minimum = this.axisTabMonitorChart3AxisX.Maximum - (UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
      }
      if (uiMaxVal > this.axisTabMonitorChart3AxisY.Maximum)
      {
        this.axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
      }
    }

    /// <summary>
    /// A null Maximum puts the series' dependent axis back on automatic range; the next two methods
    /// do the same for charts 2 and 3.
    /// </summary>
    public void Chart1Init()
    {
      ((LinearAxis)((LineSeries)this.chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
    }

    public void Chart2Init()
    {
      ((LinearAxis)((LineSeries)this.chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
    }

    public void Chart3Init()
    {
      ((LinearAxis)((LineSeries)this.chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
    }

    /// <summary>
    /// Picking a value attaches the mapped device series, resets X to 0 through the range and the Y
    /// maximum to 10, titles Y with the row's label and resizes the series; entry 9 (Fan1) maps to
    /// device index 10. "Off" passes -1 with false and clears the title.
    /// </summary>
    private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Combo index 0 is "Off", so SelectedIndex - 1 is the position in saReadBackValues, and
      // baChartSeriesDevIdx maps it to the index in device.saMonitorReadBackValues.
      if (this.cbTabMonitorChart1Selection.SelectedIndex > 0) //index 0 is "Off"
      {
        device.SetChartSeriesSource(1, baChartSeriesDevIdx[this.cbTabMonitorChart1Selection.SelectedIndex - 1], true);
        this.axisTabMonitorChart1AxisX.Minimum = 0;
        this.axisTabMonitorChart1AxisX.Maximum = (double)this.uiChart1AxisXRange;
        this.axisTabMonitorChart1AxisY.Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
        this.axisTabMonitorChart1AxisY.Maximum = 10;
        device.SetSeriesLength(1, this.uiChart1AxisXRange);
      }
      else
      {
        device.SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
        this.axisTabMonitorChart1AxisY.Title = "";
      }
      GC.Collect();
    }
    /// <summary>
    /// Same as the chart 1 handler, for chart 2.
    /// </summary>
    private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.cbTabMonitorChart2Selection.SelectedIndex > 0) //index 0 is "Off"
      {
        device.SetChartSeriesSource(2, (short)baChartSeriesDevIdx[this.cbTabMonitorChart2Selection.SelectedIndex - 1], true);
        this.axisTabMonitorChart2AxisX.Minimum = 0;
        this.axisTabMonitorChart2AxisX.Maximum = (double)this.uiChart2AxisXRange;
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
    /// <summary>
    /// Same as the chart 1 handler, for chart 3.
    /// </summary>
    private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.cbTabMonitorChart3Selection.SelectedIndex > 0) //index 0 is "Off"
      {
        device.SetChartSeriesSource(3, (short)baChartSeriesDevIdx[this.cbTabMonitorChart3Selection.SelectedIndex - 1], true);
        this.axisTabMonitorChart3AxisX.Minimum = 0;
        this.axisTabMonitorChart3AxisX.Maximum = (double)this.uiChart3AxisXRange;
        this.axisTabMonitorChart3AxisY.Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
        this.axisTabMonitorChart3AxisY.Maximum = 10;
        device.SetSeriesLength(3,this.uiChart3AxisXRange);
      }
      else
      {
        device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex -1), false);
        this.axisTabMonitorChart3AxisY.Title = "";
      }
      GC.Collect();
    }
    /// <summary>
    /// Sets the width to 60 times the chosen minutes and moves only the X maximum, keeping the
    /// minimum: minimum 1 with "30 min" gives maximum 1801. No selection (-1) changes nothing;
    /// otherwise the series length is updated too.
    /// </summary>
    private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
      {
        this.uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
        this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;
        device.SetSeriesLength(1,this.uiChart1AxisXRange);
      }
    }
    /// <summary>
    /// Same as the chart 1 range handler, for chart 2.
    /// </summary>
    private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
      {
        this.uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
        this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + this.uiChart2AxisXRange;
        device.SetSeriesLength(2,this.uiChart2AxisXRange);
      }
    }

    /// <summary>
    /// Same as the chart 1 range handler, for chart 3.
    /// </summary>
    private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this.cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
      {
        this.uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
        this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + this.uiChart3AxisXRange;
        device.SetSeriesLength(3,this.uiChart3AxisXRange);
      }
    }

      
  }
}
