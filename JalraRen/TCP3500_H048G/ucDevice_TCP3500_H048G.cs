/*
 * A WPF user control that serves as the operator panel for one TCP3500_H048G device. The second
 * constructor receives the Device_TCP3500_H048G instance, and the Loaded handler then calls
 * Initialize. Initialize points the tab control's DataContext at device.DevReadBackData, and
 * Loaded then creates the status lamps, readback boxes, calibration rows and chart choices, all
 * bound to that object. Button and selection handlers turn operator input into calls on the device
 * object. Polling, charting, logging, firmware upload through the bootloader objects, EEPROM
 * editing and calibration all go through those calls. Several controls also act as shared state.
 * The Read and Stop button captions, the chart range fields and the device's broadcast flag decide
 * which branch later handlers take.
 */
using GardeRex_API.CAN_TCP3500_API;
using GardeRex_API.TCP3500_H048G;
using GardeRex_API.TCP3500_H048G.TCP_DataStructures;
using GardeRex_Devices;
using JalraRen.TCP3500_H048G;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalraRen.TCP3500_H048G
{
	/// <summary>
	/// Interaction logic for ucDevice.xaml
	/// </summary>
	public partial class ucDevice_TCP3500_H048G : UserControl
	{
		/// <summary>
		/// Almost every handler and Loaded dereference this, so the control has to be built with
		/// the second constructor. The parameterless one leaves it null.
		/// </summary>
		public Device_TCP3500_H048G device = null;
		/// <summary>
		/// Created only once, on the first Loaded, and placed in the calibration grid. The null
		/// check in Loaded keeps it from being added twice.
		/// </summary>
		public ucCalibration_TCP3500_H048G calib = null;

		/// <summary>
		/// Time window choices in minutes, offered in each chart's range box. Their order matters:
		/// the range handlers and UpdateChartNAxis index this array with the box's SelectedIndex.
		/// </summary>
		public string[] sAxisXRangeInMinutes = new string[]{"1", "10", "30", "60" };
		/// <summary>
		/// Window of chart 1 in seconds, computed as 60 times the chosen minutes. For example, "10"
		/// gives 600. It stays 0 until the range box's selection changes, and it is passed to
		/// device.SetSeriesLength whenever reading starts or the chart choice changes.
		/// </summary>
		public UInt16 uiChart1AxisXRange = 0;
		public UInt16 uiChart2AxisXRange = 0;
		public UInt16 uiChart3AxisXRange = 0;

		//Debug
		private StatusBit[] saDebugStatusBits = null;

		//Status
		private StatusBit[] saStatusBits = null;
		/// <summary>
		/// Error and warning lamps of the Monitor tab. Loaded builds them from uiErrorIndicator1,
		/// uiErrorIndicator2 and uiWarningIndicator.
		/// </summary>
		private StatusBit[] saErrorBits = null;
		private StatusBit[] saWarningBits = null;

		/// <summary>
		/// Pairs a lamp rectangle with its caption label. The constructor binds the rectangle's
		/// Fill to one bit of a numeric property in the inherited DataContext. The bit number
		/// travels as the ConverterParameter string, for example "5", and the chosen converter
		/// turns the word plus that index into a brush.
		/// </summary>
		struct StatusBit
		{
			public Rectangle recBit;
			public Label lBit;
			public Binding bind;
			public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
			{
				recBit = _recBit;
				lBit = _lBit;
				lBit.Content = _sLabel;

				bind = new Binding();
				// The inverted flag only decides which converter class is used. Both receive the
				// same path and bit index.
				if (_bLogicInverted == false)
				{
					bind.Converter = new StatusToColor();
				}
				else
				{
					bind.Converter = new StatusToColorInverted();
				}
				// No Source is set, so the path resolves against the DataContext the rectangle
				// inherits. Initialize sets that to device.DevReadBackData before Loaded creates
				// any StatusBit.
				bind.Path = new PropertyPath(_sBindingSource);
				bind.ConverterParameter = _bBitIdx.ToString();
				bind.Mode = BindingMode.OneWay;
				bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

				// Attaching the binding to the rectangle's Fill is what makes the lamp follow
				// later changes of the source property.
				recBit.SetBinding(Rectangle.FillProperty, bind);
			}
		}

		//Monitor
		private ReadBackValue[] saReadBackValues = null;
		/// <summary>
		/// One Monitor readout. The text box is bound OneWay to a DevReadBackData property. sLabel
		/// becomes a chart's Y axis title, and sValueName is the text listed in the chart selection
		/// boxes.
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
				tbVal = _tbVal;
				lVal = _lVal;
				lVal.Content = _sLabel;
				sLabel = _sLabel;
				sValueName = _sValueName;

				bind = new Binding();
				bind.Path = new PropertyPath(_sBindingSource);
				bind.Mode = BindingMode.OneWay;
				bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

				// OneWay, so text typed into the box is never written back to the device data.
				tbVal.SetBinding(TextBox.TextProperty, bind);
			}
		}

		//Calibration
		public CalibrationVal[] saCalibrationVals = null;
		/// <summary>
		/// One calibration constant row: the editable value box, a box showing the default, and the
		/// caption. Its position in saCalibrationVals is the constant index passed to
		/// device.WriteCalibrationConst and WriteCalibrationConstDefault.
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
				// The default box is filled once here. The write-default handler sends
				// uiDefaultValue itself and does not read this text back.
				tbDefaultValue.Text = uiDefaultValue.ToString();
			}
		}

		/// <summary>
		/// Holds a single lamp on the calibration tab. It mirrors bit 62 of uiaDebugStatusWords,
		/// the same bit as the last debug lamp, but it is bound non-inverted.
		/// </summary>
		private StatusBit[] saCalibrationStatusBits = null;

		/// <summary>
		/// Parameterless form, for instance for the XAML designer. It sets no device, so Loaded
		/// cannot run usefully with it.
		/// </summary>
		public ucDevice_TCP3500_H048G()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stores the device and shows its current bus address from device.bDevAddr. sDevName,
		/// bDevId and bDevAddress are not read here.
		/// </summary>
		public ucDevice_TCP3500_H048G(Device_TCP3500_H048G devTCP, string sDevName, byte bDevId, byte bDevAddress)
		{
			InitializeComponent();

			device = devTCP;
			tbtabInfoAddr.Text = device.bDevAddr.ToString();
			tcDeviceControlTabs.SelectedIndex = 0;

			//Hide Buttons for customer
			if (License.isMasterLicense == false)
			{
				btnTabEepromWrite.Visibility = Visibility.Hidden;
				btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
				btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;

				rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
				rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Wires the data sources and runs only through Loaded. It must come before the lamp and
		/// readback objects are built, because their bindings have no Source and depend on the
		/// DataContext set first here.
		/// </summary>
		public void Initialize()
		{
			// Setting the DataContext on the tab control lets every tab's content inherit it. That
			// is how the paths "uiStatusWord", "uiVinL1" and the rest find their values.
			tcDeviceControlTabs.DataContext = device.DevReadBackData;

			// The six tab headers are collapsed, so the user cannot pick a tab by clicking it.
			// Selection comes from code, as in SelectTab.
			tabiInfo.Visibility = Visibility.Collapsed;
			tabiMonitor.Visibility = Visibility.Collapsed;
			tabiDebug.Visibility = Visibility.Collapsed;
			tabiEEPROM.Visibility = Visibility.Collapsed;
			tabiCalibration.Visibility = Visibility.Collapsed;
			tabiUpload.Visibility = Visibility.Collapsed;

			tcDeviceControlTabs.Background = null;

			lvTabEepromEepromData.DataContext = device.EepromData;
			// The upload address list shows the bus devices collected in DevicesConnectedList,
			// which SearchBus and the address buttons act on.
			lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

			((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
			((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
			((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

			// Selects each of the six tabs in turn, indices 0 to 5, and then returns to the first.
			tcDeviceControlTabs.SelectedIndex = 0;
			tcDeviceControlTabs.SelectedIndex = 1;
			tcDeviceControlTabs.SelectedIndex = 2;
			tcDeviceControlTabs.SelectedIndex = 3;
			tcDeviceControlTabs.SelectedIndex = 4;
			tcDeviceControlTabs.SelectedIndex = 5;
			tcDeviceControlTabs.SelectedIndex = 0;
		}

		/// <summary>
		/// Runs when the control is loaded. It calls Initialize first, then creates the lamp,
		/// readback and calibration arrays. After that it fills the interval, range and
		/// chart-selection boxes and the info text. Last, it adds the calibration sub-control once.
		/// </summary>
		private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();

			//Load device template image
			imgTabInfoDeviceImage.Source = Device_Template.ReturnImage(Properties.Resources.dev_tcp3500_h048g);
			
			// Selecting index 0 here also raises the box's SelectionChanged handler, which applies
			// that first interval to the device and copies it to the Debug box.
			cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
			cbTabMonitorReadInterval.SelectedIndex = 0;

			cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
			cbTabDebugReadInterval.SelectedIndex = 0;

			//Debug information
			saDebugStatusBits = new StatusBit[]{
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

			// Status word lamps on the Monitor tab. Bit 4 "Present" is the only one bound
			// non-inverted.
			saStatusBits = new StatusBit[]{
				new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0, "Error ", true, "uiStatusWord", 0),
				new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, "Warning ", true, "uiStatusWord", 1),
				new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2, "Enable", true, "uiStatusWord", 2),
				new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3, "Inhibit HW", true, "uiStatusWord", 3),
				new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, "Present", false, "uiStatusWord", 4),
				new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, "Inhibit SW", true, "uiStatusWord", 5),
				new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6, "StandBy", true, "uiStatusWord", 6),
				new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7, "3 Phase", true, "uiStatusWord", 7)
			};

			// Bits 2 to 10 come from uiErrorIndicator1, and the last three lamps come from bits 0
			// to 2 of uiErrorIndicator2.
			saErrorBits = new StatusBit[]{
				new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2, "AC Vin UV ", true, "uiErrorIndicator1", 2),
				new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3, "AC Vin OV ", true, "uiErrorIndicator1", 3),
				new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4, "Vout UV", true, "uiErrorIndicator1", 4),
				new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, "Vout OV", true, "uiErrorIndicator1", 5),
				new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6, "Over Current", true, "uiErrorIndicator1", 6),
				new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7, "Over Temp", true, "uiErrorIndicator1", 7),
				new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, "Over Power", true, "uiErrorIndicator1", 8),
				new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9, "Over Current", true, "uiErrorIndicator1", 9),
				new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10, "PFC Error", true, "uiErrorIndicator1", 10),
				new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0, "Calibration Const Fail", true, "uiErrorIndicator2", 0),
				new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1, "Config Word Fail", true, "uiErrorIndicator2", 1),
				new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2, "Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
			};

			// Only bits 7, 8 and 11 of uiWarningIndicator get a lamp.
			saWarningBits = new StatusBit[]{
				new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
				new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
				new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
			};

			//Calibration
			saCalibrationVals = new CalibrationVal[]
			{
				new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0, "Vin L12 Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1, "Vin L23 Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2, "Vin L31 Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault3, 600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3, "Pwm Iprim"),
				new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4, "Vout Set Gain1"),
				new CalibrationVal(tbTabCalibrationCalibValDefault5, 0, tbTabCalibrationCalibVal5,lTabCalibrationCalibVal5, "Vout Set Offset1"),
				new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6,lTabCalibrationCalibVal6, "Vint Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault7, 0, tbTabCalibrationCalibVal7,lTabCalibrationCalibVal7, "Vint Offset"),
				new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8,lTabCalibrationCalibVal8, "Vout Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault9, 0, tbTabCalibrationCalibVal9,lTabCalibrationCalibVal9, "Vout Offset"),
				new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10,lTabCalibrationCalibVal10, "Iout Gain"),
				new CalibrationVal(tbTabCalibrationCalibValDefault11, 0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset"),
				new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM"),
				new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM"),
				new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2"),
				new CalibrationVal(tbTabCalibrationCalibValDefault15, 0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2")
			};

			// Bound to the same word and bit as the "Calibr Mode En" debug lamp, so both reflect
			// one device flag.
			saCalibrationStatusBits = new StatusBit[]{
				new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0, "Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
			};

			///////////////Monitor page//////////////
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

			//Initial Chart settings
			//Chart Range AXIS
			if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
			{
				for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
				{
					cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
				}
				// Index 1 is "10 min". Its range handler sets the window to 600 seconds.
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

			//Chart Selection
			if (cbTabMonitorChart1Selection.Items.Count == 0)
			{
				cbTabMonitorChart1Selection.Items.Add("Off");
				for (int i = 0; i < saReadBackValues.Length; i++)
				{
					cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
				}
				// Starting on "Off" makes the selection handler take its else branch, with source
				// -1 and disabled.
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


			//////////////Info////////////////
			tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

			///Calibration
			if (calib == null)
			{
			// The calibration sub-control gets this control, so it can reach device and
			// saCalibrationVals. It goes into row 1, column 1 of the calibration grid.
			calib = new ucCalibration_TCP3500_H048G(this);
			Grid.SetColumn(calib, 1);
			Grid.SetRow(calib, 1);
			gTabCalibration.Children.Add(calib);
			}
		}

		public void UpdateDebugStatusWords(Byte[] baStatus)
		{
		}

		private void TimerTick(object sender, ElapsedEventArgs e)
		{
			recTabDebugStatusBit0.Fill = Brushes.Red;
		}

		/// <summary>
		/// Asks for confirmation before sending the address reset through the device object.
		/// </summary>
		private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to reset address.", "Upload",
				MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{
				device.ResetAddress();
			}
		}

		/// <summary>
		/// Sends the new address as a UInt16, then shows it as the current address. It replaces the
		/// upload list with just that address, converted to a byte. Empty or non-numeric text, or a
		/// number too large for either conversion, lands in the catch and the prompt appears.
		/// </summary>
		private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
				// Changing this text also raises tbtabInfoAddr_TextChanged, which passes the same
				// value to SetAddressForGUI.
				tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;

				device.ClearDeviceToUploadList();
				device.AddDeviceToUploadList(Convert.ToByte(tbtabInfoAddr.Text));
			}
			catch
			{
				MessageBox.Show("Insert new address, please!", "Address",
				MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}

		private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
		{
			device.ReadFWrevision();
		}

		/// <summary>
		/// Keeps the device's GUI-side address in step with the address box. Text that is not a
		/// byte, for example "" or "300", is ignored silently.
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
		/// Chooses a log file and creates it immediately. If the file exists, File.Create truncates
		/// it to empty. Only a file that exists afterwards is put in the path box, and the Enable
		/// Log button checks that again.
		/// </summary>
		private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Title = "Open file";
			dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
			Nullable<bool> result = dlg.ShowDialog();

			// This note is appended to the upload log whether or not the dialog was confirmed.
			tbTabUploadStatusLog.AppendText("Opening file...");

			if (result == true)
			{
				try
				{
					File.Create(dlg.FileName).Close();
				}
				catch
				{
					MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (!File.Exists(dlg.FileName))
				{
					MessageBox.Show("Cannot create log file !",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);

					return;
				}
				else
				{
					tbTabInfoLogFile.Text = dlg.FileName;
				}
			}

		}

		/// <summary>
		/// Toggles logging, using the button's own caption as the state. Enabling requires the file
		/// in the path box to exist, and it locks the path box and Browse button until logging is
		/// disabled. ReadBackEnable disables this button while reading, so logging can only be
		/// switched while polling is stopped.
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
					lTabInfoLogEnabled.Content = "Logging enabled...";
					btnTabInfoLogFileBrowse.IsEnabled = false;
				}
				else
				{
					MessageBox.Show("Log File does not exist !",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);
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
		/// Monitor Read turns broadcast off and serial communication on before toggling polling.
		/// Debug Read calls ReadBackEnable without these two steps.
		/// </summary>
		private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
		{
			device.bBroadCastEnabled = false;
			SerialCom_TCP3500_H048G.EnableSerialCom(true);

			ReadBackEnable();
		}

		/// <summary>
		/// Numeric entries convert directly. The interval is applied, the Debug box follows, and
		/// all three chart series are resized for it. A non-numeric entry throws and goes to the
		/// catch, where it is compared with the first and the last of device.sReadIntervals. The
		/// first stops interval reading, and the last enables the custom interval box. Any other
		/// non-numeric entry changes nothing there.
		/// </summary>
		private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
				// Setting the other box to the item it already shows changes no selection, so the
				// two interval handlers do not keep calling each other.
				cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

				device.SetSeriesLength(1, uiChart1AxisXRange);
				device.SetSeriesLength(2, uiChart2AxisXRange);
				device.SetSeriesLength(3, uiChart3AxisXRange);

				tbTabMonitorCustomReadInterval.IsEnabled = false;
			}
			catch
			{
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
			// Repeated after the try so the Debug box also follows the non-numeric entries handled
			// in the catch.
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

		/// <summary>
		/// Clear errors is sent only after the user confirms it, and the prompt warns that it
		/// concerns all connected devices.
		/// </summary>
		private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				device.ClearErrors();
			}
		}

		public void UpdateControlWordBtns(UInt16 uiControlWord)
		{
		}

		/// <summary>
		/// Enabling the second port fills its list from COMport.GetPortNames and picks the first
		/// port if there is one. It then sets device.bEnable2ndCOM and unlocks the connect button.
		/// The port is not opened until Connect is pressed.
		/// </summary>
		private void cbTabMonitorEnable2ndCOMport_Checked(object sender, RoutedEventArgs e)
		{
			if (cbTabMonitorEnable2ndCOMport.IsChecked.Value == true)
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

				device.bEnable2ndCOM = true;
				btnTabMonitoConnect2ndCOM.IsEnabled = true;
			}
		}

		/// <summary>
		/// Connect and Disconnect on one button, decided by COMport2.Connected. The second port
		/// copies the first port's baud rate, and the caption becomes "Disconnect" only if
		/// connect() reports success.
		/// </summary>
		private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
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
		/// Unchecking clears the device flag, locks the controls and closes the second port if it
		/// is open.
		/// </summary>
		private void cbTabMonitorEnable2ndCOMport_Unchecked(object sender, RoutedEventArgs e)
		{
			if (cbTabMonitorEnable2ndCOMport.IsChecked.Value == false)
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
		/// Saves the current inhibit, standby and phase settings to EEPROM through the device after
		/// confirmation.
		/// </summary>
		private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
				"Next device start-up will follow this settings.", "Save Configuration",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				device.SaveControlConfiguration();
			}
		}

		/// <summary>
		/// Index 0 ("Off") turns the chart source off with index -1. Any other index n selects
		/// readback value n - 1, as the flag true. Choosing a value resets the X axis to start at 0
		/// and span the current window. It titles the Y axis with the value's label and restarts
		/// the Y maximum at 10, which UpdateChart1Axis then raises as data arrive. It also resizes
		/// the series.
		/// </summary>
		private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart1Selection.SelectedIndex > 0)
			{
				//Use Offset when getting value selected
				device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
				axisTabMonitorChart1AxisX.Minimum = 0;
				axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
				axisTabMonitorChart1AxisY.Title = saReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].sLabel;

				//Update y axis
				axisTabMonitorChart1AxisY.Maximum = 10;

				device.SetSeriesLength(1, uiChart1AxisXRange);
			}
			else
			{
				device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
				axisTabMonitorChart1AxisY.Title = "";
			}

			// A full collection is requested after each switch of the chart source.
			GC.Collect();
		}

		/// <summary>
		/// Same as chart 1, for chart 2 and device.saChartSeries[1].
		/// </summary>
		private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart2Selection.SelectedIndex > 0)
			{
				device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
				axisTabMonitorChart2AxisX.Minimum = 0;
				axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
				axisTabMonitorChart2AxisY.Title = saReadBackValues[cbTabMonitorChart2Selection.SelectedIndex - 1].sLabel;

				//Update y axis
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
		/// Same as chart 1, for chart 3 and device.saChartSeries[2].
		/// </summary>
		private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart3Selection.SelectedIndex > 0)
			{
				device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
				axisTabMonitorChart3AxisX.Minimum = 0;
				axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
				axisTabMonitorChart3AxisY.Title = saReadBackValues[cbTabMonitorChart3Selection.SelectedIndex - 1].sLabel;

				//Update y axis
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
		/// The selection index picks the minutes string. For example, index 2 gives "30", so the
		/// window is 1800. The window is applied to the visible X span, keeping the current
		/// Minimum, and to the device's series length. An index of -1, meaning no selection, is
		/// skipped.
		/// </summary>
		private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
			{
				// The largest choice, 60 minutes, gives 3600, which fits in UInt16.
				uiChart1AxisXRange = (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

				axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;

				device.SetSeriesLength(1, uiChart1AxisXRange);
			}
		}

		/// <summary>
		/// Same as chart 1, for chart 2's range box.
		/// </summary>
		private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
			{
				uiChart2AxisXRange = (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

				axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;

				device.SetSeriesLength(2, uiChart2AxisXRange);
			}
		}

		/// <summary>
		/// Same as chart 1, for chart 3's range box.
		/// </summary>
		private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
			{
				uiChart3AxisXRange = (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

				axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;

				device.SetSeriesLength(3, uiChart3AxisXRange);
			}
		}

		/// <summary>
		/// Picks a hex file and parses it into a fresh bootloader object, logging each step in the
		/// upload log. On success the path box shows the file and the log gets the version text
		/// that OpenHexFile returns through its out parameter. On failure the log shows the fail
		/// status and a message box appears.
		/// </summary>
		private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Title = "Open file";
			dlg.Multiselect = false;
			dlg.CheckFileExists = true;
			dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

			Nullable<bool> result = dlg.ShowDialog();

			tbTabUploadStatusLog.AppendText("Opening file...");

			// Broadcast is switched on just before the test below, so the file is parsed into a
			// new Bootloader_TCP3500_H048G_Broadcast object.
			device.bBroadCastEnabled = true;

			if (result == true)
			{
				if (device.bBroadCastEnabled == false)
				{
					device.Bootloader = new Bootloader_TCP3500_H048G();

					string sVersion;

					tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
					tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);

					tbTabUploadStatusLog.AppendText(Environment.NewLine);
					tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
					if (device.Bootloader.OpenHexFile(dlg.FileName, out sVersion) == true)
					{
						tbTabUploadBrowse.Text = dlg.FileName;
						tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
						tbTabUploadStatusLog.AppendText(sVersion);
					}
					else
					{
						tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
						MessageBox.Show("Binary file is corrupted! ",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
				{
					device.BootloaderBroadcast = new Bootloader_TCP3500_H048G_Broadcast();

					string sVersion;

					tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
					tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);

					tbTabUploadStatusLog.AppendText(Environment.NewLine);
					tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
					if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sVersion) == true)
					{
						tbTabUploadBrowse.Text = dlg.FileName;
						tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
						tbTabUploadStatusLog.AppendText(sVersion);
					}
					else
					{
						tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
						MessageBox.Show("Binary file is corrupted! ",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		}

		/// <summary>
		/// Uploads only when at least one address is listed. After confirmation, every device in
		/// DeviceManager.DevList stops communicating, and the shared serial transmit buffer is
		/// reset on each pass. The UI thread then sleeps 100 ms so reading can stop. Last, the
		/// bootloader gets the log box, progress bar and break button before RunUpload.
		/// </summary>
		private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
		{
			if (device.GetDeviceToUploadListCount() > 0)
			{
				if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload",
				MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
				{
					//Stop all before upload
					for (int i = 0; i < DeviceManager.DevList.Count; i++)
					{
						DeviceManager.DevList[i].StopCommunication();

						SerialCom_TCP3500_H048G.ResetTxBuffer();
					}
					//Wait until read is stopped
					System.Threading.Thread.Sleep(100);

					// The bootloader object used here is the broadcast one Browse created, which
					// RunUpload uploads through, so broadcast is turned on again in case Monitor
					// Read or the Broadcast box turned it off since.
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
				MessageBox.Show("Device list is empty ",
				"Upload",
				MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Clears only the upload log text box. The bootloader objects and the address list stay as
		/// they are.
		/// </summary>
		private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
		{
			tbTabUploadStatusLog.Clear();
		}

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
			// After a break, the control is back in addressed mode if a single-unit bootloader
			// exists, so a later Break never selects one that was not created.
			if (device.Bootloader != null)
				device.bBroadCastEnabled = false;
		}

		/// <summary>
		/// Checking or unchecking the box sets the device's broadcast flag directly. Browse, Upload
		/// and Break later overwrite it, as shown in those handlers.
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
		/// Accepts addresses 0 to 127. A larger number, such as "200", is skipped without a
		/// message. Text that is not a UInt16, such as "-1" or "abc", shows the warning.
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
				MessageBox.Show("Incorrect Address !",
						"Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Empties the device's upload address list, so Upload reports an empty list until
		/// addresses are added again.
		/// </summary>
		private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
		{
			device.ClearDeviceToUploadList();
		}

		/// <summary>
		/// Asks the device to search the bus; the upload address list shows DevicesConnectedList.
		/// </summary>
		private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
		{
			device.SearchBus();
		}

		/// <summary>
		/// Builds a 16-entry control word. Only bits 0 to 4 and 15 come from checkboxes, and bits 5
		/// to 14 stay false. The second argument to CreateControlWordForAllDevices is true only
		/// when "to all" is checked and confirmed. Otherwise a notice is shown first and false is
		/// passed.
		/// </summary>
		private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
		{
			Boolean[] baControlWord = new Boolean[16];
			baControlWord[0] = cbTabUploadControlWord0.IsChecked.Value;
			baControlWord[1] = cbTabUploadControlWord1.IsChecked.Value;
			baControlWord[2] = cbTabUploadControlWord2.IsChecked.Value;
			baControlWord[3] = cbTabUploadControlWord3.IsChecked.Value;
			baControlWord[4] = cbTabUploadControlWord4.IsChecked.Value;
			baControlWord[15] = cbTabUploadControlWord15.IsChecked.Value;

			if (cbTabUploadSetControlWordToAll.IsChecked.Value == true)
			{
				if (MessageBox.Show("Are you sure you want to set control word for all devices in the list?", "Control Word Set",
				MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
				{
					device.CreateControlWordForAllDevices(baControlWord, true);
				}
			}
			else
			{
				MessageBox.Show("Control Word set only to one device ",
				"Control Word Set",
				MessageBoxButton.OK, MessageBoxImage.Error);
				device.CreateControlWordForAllDevices(baControlWord, false);
			}
		}

		/// <summary>
		/// Sends one setpoint, parsed as UInt16, to all devices, together with the save-to-EEPROM
		/// choice. The same text is copied into the Debug and Monitor setpoint boxes. Unparseable
		/// text shows the error, and nothing is sent.
		/// </summary>
		private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text), cbTabUploadSaveVoutToEeprom.IsChecked.Value);

				tbTabDebugSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;
				tbTabMonitorSetVoltage.Text = tbTabUploadSetVoutVoltage.Text;

				UpdateStatusLog("Vout has been set to all devices !!", 1);
			}
			catch
			{
				MessageBox.Show("Incorrect voltage setpoint! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The wait cursor covers the synchronous EEPROM read and is then reset to the arrow.
		/// </summary>
		private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			device.ReadEeprom();
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// The customer-only radio button decides which EEPROM area WriteEeprom writes. Its bool
		/// result picks the message that is shown.
		/// </summary>
		private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;

			if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value) == false)
			{
				MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			else
			{
				MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}

			Mouse.OverrideCursor = Cursors.Arrow;
		}

		private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// Opens an edit dialog for the EEPROM row that was double-clicked. ContainerFromElement
		/// maps the clicked element to its row container. A null or unset result, for example from
		/// a click outside any row, returns early. Otherwise the row index is taken from the
		/// selection, and the dialog shows that row's address and value in decimal, hex and ASCII.
		/// </summary>
		private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Get the dependency object that was clicked on.
			ItemsControl itemsControl;
			itemsControl = sender as ItemsControl;
			DependencyObject originalSourceAsDependencyObject;
			originalSourceAsDependencyObject = e.OriginalSource as DependencyObject;
			if ((object)itemsControl == null)
				return;
			if ((object)originalSourceAsDependencyObject == null)
				return;

			// Get the specific item that was clicked on.
			DependencyObject ItemClicked;
			ItemClicked = ItemsControl.ContainerFromElement(
						sender as ItemsControl,
						e.OriginalSource as DependencyObject);
			if ((object)ItemClicked == null)
				return;
			else if ((object)ItemClicked == DependencyProperty.UnsetValue)
				return;


			// Get the item.               
			if (((ItemsControl)sender).ItemContainerGenerator.ItemFromContainer(
						  ItemClicked) != null && (short)lvTabEepromEepromData.SelectedIndex > -1)
			{
				short siAddrIdx = (short)lvTabEepromEepromData.SelectedIndex;
				lvTabEepromEepromData.SelectedIndex = -1;	//Unsuported update action in property changed in model data

				var msg = new winEepromDataChange(device.EepromData.EepromContent[siAddrIdx].sAddress, device.EepromData.EepromContent[siAddrIdx].sValDec, device.EepromData.EepromContent[siAddrIdx].sValHex, device.EepromData.EepromContent[siAddrIdx].sValAscii);
				// The dialog opens at the mouse position measured relative to the main window.
				msg.Left = System.Windows.Input.Mouse.GetPosition(Application.Current.MainWindow).X;
				msg.Top = System.Windows.Input.Mouse.GetPosition(Application.Current.MainWindow).Y;
				if (msg.ShowDialog() == true)
				{
					// The dialog's decimal field must parse as a byte (0 to 255); it is written to
					// the clicked row's index. Other text shows a warning.
					try
					{
						device.UpdateEepromData(Convert.ToByte(msg.tbDec.Text), (Byte)siAddrIdx);
					}
					catch
					{
						MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		}
		/// <summary>
		/// Creates or truncates the chosen CSV file first, then lets the device fill it. The hints
		/// in the failure message come from the same text used for import.
		/// </summary>
		private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Title = "Save file";
			dlg.Filter = "CSV files (*.csv)|*.csv";

			Nullable<bool> result = dlg.ShowDialog();

			if (result == true)
			{
				try
				{
					File.Create(dlg.FileName).Close();
				}
				catch
				{
					MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (!File.Exists(dlg.FileName))
				{
					MessageBox.Show("Cannot create eeprom file !",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);

					return;
				}
				else
				{
					if (device.ExportEepromTable(dlg.FileName) == true)
					{
						MessageBox.Show("Eeprom table has been exported succesfully.",
								"Info",
								MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						MessageBox.Show("Wrong file format !" + Environment.NewLine +
							" - Check if file is not used by another process" + Environment.NewLine +
							" - Check CSV file format " + Environment.NewLine +
							" - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
							" - Check data in file",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}
		}

		/// <summary>
		/// Import needs an existing file and a confirmation. Then ImportEepromTable reloads the
		/// table, which the EEPROM list shows through device.EepromData.
		/// </summary>
		private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Title = "Open file";
			dlg.Filter = "CSV files (*.csv)|*.csv";

			Nullable<bool> result = dlg.ShowDialog();

			if (result == true)
			{
				if (!File.Exists(dlg.FileName))
				{
					MessageBox.Show("Cannot read eeprom file !",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);

					return;
				}
				else
				{
					if (MessageBox.Show("Do you want to reload eeprom table ?", "Question",
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						if (device.ImportEepromTable(dlg.FileName) == true)
						{
							MessageBox.Show("Eeprom table has been imported succesfully.",
									"Info",
									MessageBoxButton.OK, MessageBoxImage.Information);
						}
						else
						{
							MessageBox.Show("Wrong file format !" + Environment.NewLine +
								" - Check if file is not used by another process" + Environment.NewLine +
								" - Check CSV file format " + Environment.NewLine +
								" - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
								" - Check data in file",
								"Error",
								MessageBoxButton.OK, MessageBoxImage.Warning);
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks the device to read back every calibration constant; the calibration sub-control
		/// built in Loaded also works on these rows.
		/// </summary>
		private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
		{
			device.ReadAllCalibrationData();
		}

		/// <summary>
		/// Parses all 16 boxes before sending anything, so one bad entry, for example an empty box,
		/// aborts the whole write. Each value is then written under its array index, so index 5 is
		/// "Vout Set Offset1".
		/// </summary>
		private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
		{
			UInt16[] uiaVals = new UInt16[saCalibrationVals.Length];
			try
			{
				for (int i = 0; i < saCalibrationVals.Length; i++)
				{
					uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
				}
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			for (int i = 0; i < saCalibrationVals.Length; i++)
			{
				device.WriteCalibrationConst((UInt16)i, uiaVals[i]);
			}
		}

		/// <summary>
		/// Stores the calibration constants through the device's EEPROM write, separate from the
		/// per-constant writes that only send values.
		/// </summary>
		private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
		{
			device.WriteCalibrationConstToEeprom();
		}

		/// <summary>
		/// Sends the fixed defaults from saCalibrationVals, not the text in the default boxes. For
		/// example, index 3 gets 600 and the gain rows get 32768.
		/// </summary>
		private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < saCalibrationVals.Length; i++)
			{
				device.WriteCalibrationConstDefault((UInt16)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
			}
		}

		/// <summary>
		/// The button caption follows the bool returned by EnableCalibrationMode. True shows the
		/// disable caption.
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
		/// Writes only constant 0, "Vin L12 Gain", from its own box. Each of the following handlers
		/// does the same for the index in its name.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Constant 1, "Vin L23 Gain". A value outside 0 to 65535 or non-numeric text shows the
		/// error instead.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Constant 3, "Pwm Iprim", whose default is 600.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Constant 9, "Vout Offset", whose default is 0.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Constant 15, "Vout Set Offset2", the last entry in saCalibrationVals.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Forwards the EEPROM clear to the device without a confirmation prompt.
		/// </summary>
		private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
		{
			device.ClearEeprom();
		}

		/// <summary>
		/// Applies the setpoint to this device. Only when SetOutputVoltage returns true is the text
		/// copied to the Upload and Debug setpoint boxes. A false result or unparseable text shows
		/// the same error.
		/// </summary>
		private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), cbTabMonitorSaveVoutToEeprom.IsChecked.Value) == true)
				{
					tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
					tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
				}
				else
				{
					MessageBox.Show("Incorrect voltage setpoint! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch
			{
				MessageBox.Show("Incorrect voltage setpoint! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Stores the interval in device.ulReadInterval directly, unlike the Monitor handler, and
		/// mirrors the choice back to the Monitor box. A non-numeric entry sets 0 and stops endless
		/// reading.
		/// </summary>
		private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
				cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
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

		/// <summary>
		/// This button calls SetStandByAllConnectedPS on the device, while the other standby button
		/// goes through StandBy, which calls SetStandBy.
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
			ReadBackEnable();
		}

		private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				device.ClearErrors();
			}
		}

		private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
		{
			SetOVP();
		}

		/// <summary>
		/// Clicking debug lamps 32 to 47 asks the device to change that bit, with the same number
		/// as the lamp. The handlers down to bit 47 differ only in that number.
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
		/// Uses the Monitor tab's save-to-EEPROM checkbox. It does not look at SetOutputVoltage's
		/// return value, and it copies the text to the other two setpoint boxes whenever parsing
		/// succeeds.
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
				MessageBox.Show("Incorrect voltage setpoint! ",
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
				 "Next device start-up will follow this settings.", "Save Configuration",
				 MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				device.SaveControlConfiguration();
			}
		}

		private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
		{
			StandBy();
		}

		/// <summary>
		/// Starts or stops polling, using the Read/Stop captions of both buttons as the shared
		/// state. If either says "Read", the start branch runs. Otherwise, if either says "Stop",
		/// polling stops. Both buttons are always given the same caption, so the Monitor and Debug
		/// tabs stay in step.
		/// </summary>
		public void ReadBackEnable()
		{
			Boolean bValidDataSet = false;
			if ((((string)btnTabMonitorRead.Content == "Read") || ((string)btnTabDebugRead.Content == "Read")))
			{
				// The custom box is enabled only after the last read-interval entry is chosen. Its
				// text is multiplied by 1000, so "5" becomes 5000.
				if (tbTabMonitorCustomReadInterval.IsEnabled == true)
				{
					try
					{
						device.SetMonitorReadInterval((UInt32)(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000));
						bValidDataSet = true;
					}
					catch
					{
						MessageBox.Show("Incorrect custom read interval! ",
							"Error",
							MessageBoxButton.OK, MessageBoxImage.Error);
						bValidDataSet = false;
					}
				}
				else
				{
					try
					{
						// This uses the combo box text. A non-numeric entry throws and leaves
						// bValidDataSet false, which resets reading in the else branch.
						device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
						bValidDataSet = true;
					}
					catch
					{
						bValidDataSet = false;
					}
				}

				if (bValidDataSet == true)
				{
					cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

					// A valid interval switches on endless reading, resizes the three chart series
					// to their windows and locks the log button until reading stops.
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
					device.SetMonitorReadInterval(0);
					device.bReadEndless = false;
					btnTabMonitorRead.Content = "Read";
					btnTabDebugRead.Content = "Read";

					// On an invalid interval the bound readback data are cleared, so the lamps and
					// boxes drop their old values.
					device.DevReadBackData.ClearBindingData();
				}

				// ReadDeviceData is called in both cases. A false result is reported as a lost
				// connection, and the captions and log button go back to idle.
				if (device.ReadDeviceData() == false)
				{
					MessageBox.Show("Utility si disconnected. Please click 'Connect'",
					Messages.sMessageBoxCaption,
					MessageBoxButton.OK, MessageBoxImage.Information);

					btnTabMonitorRead.Content = "Read";
					btnTabDebugRead.Content = "Read";
					btnTabInfoEnableLog.IsEnabled = true;
				}
			}
			else if ((((string)btnTabMonitorRead.Content == "Stop") || ((string)btnTabDebugRead.Content == "Stop")))
			{
				// The stop branch halts reading, restores both Read captions and unlocks the log
				// button.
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
		/// The mode change goes to the device only after confirmation. The prompt says it takes
		/// effect after Save Config and a restart.
		/// </summary>
		private void Set2Phase()
		{
			if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine +
				"To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				device.Set2Phase();
			}
		}

		private void SetOVP()
		{
			device.SetOVP();
		}

		/// <summary>
		/// Select Desired tab
		/// </summary>
		/// <param name="bIdx"></param>
		public void SelectTab(byte bIdx)
		{
			// The index is set now, and again through a BeginInvoke queued at Render priority. The
			// second assignment runs after work that is already queued at higher priority and
			// applies the same tab once more.
			tcDeviceControlTabs.SelectedIndex = bIdx;

			Application.Current.Dispatcher.BeginInvoke(
					new Action(() =>
					{
						tcDeviceControlTabs.SelectedIndex = bIdx;
					}
					), System.Windows.Threading.DispatcherPriority.Render);
		}

		/// <summary>
		/// Return current selected tab
		/// </summary>
		/// <returns></returns>
		public byte GetSelectedTab()
		{
			// A SelectedIndex of -1, meaning no tab selected, becomes 255 after the byte cast.
			return (byte)tcDeviceControlTabs.SelectedIndex;
		}


		/// <summary>
		/// Invokes an empty delegate synchronously at Background priority. The call returns only
		/// after the dispatcher has handled the queued work of higher priority, such as input and
		/// rendering, so the UI can refresh during a long operation on this thread.
		/// </summary>
		public void DoEvents()
		{
			Application.Current.Dispatcher.Invoke(
					System.Windows.Threading.DispatcherPriority.Background,
					new System.Threading.ThreadStart(delegate { }));
		}

		/// <summary>
		/// Slides the X axis once the sample count passes the current maximum. With a 10-minute
		/// window (600) and count 601, Maximum becomes 601 and Minimum becomes 1. The Y axis only
		/// grows: with Maximum 10 and a new peak of 50, it becomes 60, which is 1.2 times the peak.
		/// Choosing a new chart value resets it to 10.
		/// </summary>
		public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
		{
			//X Axis update
			if (uiCount > axisTabMonitorChart1AxisX.Maximum)
			{
				axisTabMonitorChart1AxisX.Maximum = uiCount;
				axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
			}

			if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
			{
				axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
			}
		}

		/// <summary>
		/// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 2.
		/// </summary>
		public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
		{
			//X Axis update
			if (uiCount > axisTabMonitorChart2AxisX.Maximum)
			{
				axisTabMonitorChart2AxisX.Maximum = uiCount;
				axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
			}

			if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
			{
				axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
			}
		}

		/// <summary>
		/// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 3.
		/// </summary>
		public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
		{
			//X Axis update
			if (uiCount > axisTabMonitorChart3AxisX.Maximum)
			{
				axisTabMonitorChart3AxisX.Maximum = uiCount;
				axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (UInt16)((60) * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
			}

			if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
			{
				axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
			}
		}

		/// <summary>
		/// Initialise Chart1
		/// Force axis to max from data
		/// </summary>
		public void Chart1Init()
		{
			((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
		}

		/// <summary>
		/// Initialise Chart2
		/// Force axis to max from data
		/// </summary>
		public void Chart2Init()
		{
			((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
		}

		/// <summary>
		/// Initialise Chart3
		/// Force axis to max from data
		/// </summary>
		public void Chart3Init()
		{
			((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
		}

		/// <summary>
		/// Appends to the upload log and scrolls to the end. A newline is added only when new_line
		/// is 1, and any other value keeps the next text on the same line.
		/// </summary>
		public void UpdateStatusLog(string text, byte new_line)
		{
			if (new_line == 1)
			{
				text += Environment.NewLine;
			}

			tbTabUploadStatusLog.AppendText(text);
			tbTabUploadStatusLog.ScrollToEnd();
		}

		public void UpdateProgressBar(ushort uiVal)
		{
			// Sets the upload progress bar directly to the given value; the bar's range is set
			// elsewhere.
			pbarTabUploadProgress.Value = (double)uiVal;
		}
	}
}
