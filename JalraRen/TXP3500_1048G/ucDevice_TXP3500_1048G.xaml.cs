/*
 * Acts as the WPF front panel for one device object. It binds its tab pages to the device's
 * read-back data and EEPROM data, and when loaded it builds the status-bit lamps, read-back boxes
 * and calibration rows. It then turns button clicks, combo-box changes and text edits into calls
 * on the device. The control must be created with the device constructor, and its Loaded handler
 * must run before the other handlers are used, because Loaded fills the arrays and combo boxes
 * they index into. The read-interval and chart-range combo boxes write shared state:
 * device.uiReadInterval and the three uiChartNAxisXRange fields, which ReadBackEnable and the
 * chart handlers pass to device.SetSeriesLength. Public members such as ReadBackEnable, the
 * UpdateChartNAxis and ChartNInit methods, SelectTab, GetSelectedTab and DoEvents are entry points
 * for code outside the control.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.IO;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls.DataVisualization.Charting;

using JalraRen.Properties;

namespace JalraRen.TXP3500_1048G
{
	/// <summary>
	/// Interaction logic for ucDevice_TXP3500_1048G.xaml
	/// </summary>
	public partial class ucDevice_TXP3500_1048G : UserControl
	{
		/// <summary>
		/// The device that every handler drives. Only the four-argument constructor assigns it, so
		/// with the parameterless constructor it stays null and Initialize throws a
		/// NullReferenceException as soon as Loaded calls it.
		/// </summary>
		public Device_TXP3500_1048G device;
		/// <summary>
		/// Calibration sub-panel, created on the first Loaded only. WPF can raise Loaded again when
		/// the control re-enters a visual tree, and the null check in the Loaded handler keeps that
		/// from adding a second panel to gTabCalibration.
		/// </summary>
		public ucCalibration_TXP3500_1048G calib;

		/// <summary>
		/// Width of chart 1's X window: 60 times the minutes picked in its range combo box, so "10"
		/// gives 600. It stays 0 until that combo box's range handler first runs.
		/// </summary>
		public ushort uiChart1AxisXRange;
		/// <summary>
		/// Same as uiChart1AxisXRange, for chart 2 and its own range combo box.
		/// </summary>
		public ushort uiChart2AxisXRange;
		/// <summary>
		/// Same as uiChart1AxisXRange, for chart 3 and its own range combo box.
		/// </summary>
		public ushort uiChart3AxisXRange;


		//Axis resolution in minutes =
		public string[] sAxisXRangeInMinutes = { "1","10","30","60"};

		/// <summary>
		/// Lamps for bits 0 to 63 of the uiaDebugStatusWords binding path, built in Loaded.
		/// Constructing each element binds its rectangle's fill.
		/// </summary>
		private StatusBit[] saDebugStatusBits;
		/// <summary>
		/// Monitor-tab lamps for bits 0 to 9 of the uiStatusWord binding path.
		/// </summary>
		private StatusBit[] saStatusBits;
		/// <summary>
		/// Monitor-tab error lamps, taken from two words: uiErrorIndicator1 and uiErrorIndicator2.
		/// </summary>
		private StatusBit[] saErrorBits;
		/// <summary>
		/// Monitor-tab warning lamps for four bits of the uiWarningIndicator binding path.
		/// </summary>
		private StatusBit[] saWarningBits;
		/// <summary>
		/// Monitor-tab read-back boxes. Their order matches the chart selection combo boxes after
		/// the leading "Off" entry, so a combo index minus one selects an element here.
		/// </summary>
		private ReadBackValue[] saReadBackValues;
		
		/// <summary>
		/// One row per calibration constant. The array position is the calibration address that the
		/// write-all and write-default handlers send, so reordering rows changes which constant
		/// each value is written to.
		/// </summary>
		public CalibrationVal[] saCalibrationVals;
		/// <summary>
		/// Calibration-tab lamp that shows bit 62 of uiaDebugStatusWords.
		/// </summary>
		private StatusBit[] saCalibrationStatusBits;



		/// <summary>
		/// Runs only InitializeComponent; device, calib and all the arrays stay null.
		/// </summary>
		public ucDevice_TXP3500_1048G()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Stores the device, shows its bDevAddr in the Info tab address box and selects tab 0. The
		/// rest of the setup happens in Loaded.
		/// </summary>
		public ucDevice_TXP3500_1048G(Device_TXP3500_1048G devTCP, string sDevName,byte bDevId, byte bDevAddress)
		{
			this.InitializeComponent();
			this.device = devTCP;
			this.tbtabInfoAddr.Text = this.device.bDevAddr.ToString();
			this.tcDeviceControlTabs.SelectedIndex = 0;

			// Without a master license, the EEPROM write, import and export buttons and both
			// write-target radio buttons are collapsed. btnTabEepromWrite_Click still reads
			// rbTabEepromWriteToCustomerOnly, which then keeps its initial checked state.
			if(!License.isMasterLicense)
			{
				this.btnTabEepromWrite.Visibility = Visibility.Collapsed;
				this.btnTabEepromImportEepromTable.Visibility = Visibility.Collapsed;
				this.btnTabEepromExportEepromTable.Visibility = Visibility.Collapsed;
				this.rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Collapsed;
				this.rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Collapsed;
			}
		}

		public void Initialize()
		{
			// The StatusBit and ReadBackValue bindings built later carry only a Path and no
			// Source. They therefore resolve against this DataContext, which the tab control's
			// pages inherit.
			this.tcDeviceControlTabs.DataContext = this.device.DevReadBackData;

			tabiInfo.Visibility = Visibility.Visible;
			tabiMonitor.Visibility = Visibility.Visible;
			tabiDebug.Visibility = Visibility.Visible;
			tabiEEPROM.Visibility = Visibility.Visible;
			this.tabiCalibration.Visibility = Visibility.Visible;
			tabiUpload.Visibility = Visibility.Visible;


			// Clears the tab control's background brush so whatever lies behind it shows through.
			this.tcDeviceControlTabs.Background = null;

			// The EEPROM list view gets its own context, device.EepromData. The double-click
			// editor reads that object's EepromContent rows by the list's selected index.
			this.lvTabEepromEepromData.DataContext = this.device.EepromData;

			((LineSeries)(this.chartTabMonitorChart1.Series[0])).ItemsSource = device.saChartSeries[0].series;
			((LineSeries)(this.chartTabMonitorChart2.Series[0])).ItemsSource = device.saChartSeries[1].series;
			((LineSeries)(this.chartTabMonitorChart3.Series[0])).ItemsSource = device.saChartSeries[2].series;

			//make initializations on all tabs
			tcDeviceControlTabs.SelectedIndex = 0;
			// Stepping the selection through indices 0 to 5 displays every tab page once, so each
			// page is laid out before use. A tab added or removed needs this sequence changed to
			// match.
			tcDeviceControlTabs.SelectedIndex = 1;
			tcDeviceControlTabs.SelectedIndex = 2;
			tcDeviceControlTabs.SelectedIndex = 3;
			tcDeviceControlTabs.SelectedIndex = 4;
			tcDeviceControlTabs.SelectedIndex = 5;
			// Ends on tab 0, the same tab the constructor selected.
			tcDeviceControlTabs.SelectedIndex = 0;


		}


		/// <summary>
		/// Setup order for the whole control. Initialize binds the data contexts first. Each combo
		/// box is then filled only while it is empty, so a repeated Loaded adds no duplicate items.
		/// The lamp, read-back and calibration arrays are rebuilt on every Loaded, which re-applies
		/// their bindings and rewrites the default calibration texts. The calibration panel is
		/// added once, and device.UpdateReadInterval runs last, after the interval combo boxes have
		/// set device.uiReadInterval.
		/// </summary>
		private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();

			// Device picture taken from the embedded resources and converted to a bitmap by
			// Device_Template.ReturnImage.
			BitmapImage bi = Device_Template.ReturnImage(Properties.Resources.dev_txp3500_1048g);
			this.imgTabInfoDeviceImage.Source = bi;

			//Combo filling
			if (this.cbTabMonitorReadInterval.Items.Count == 0)
			for (int i = 0; i < this.device.GetReadIntervals.Length; i++)
			{
				// The if without braces guards the whole loop. Both interval combo boxes list the
				// same device.GetReadIntervals values. The first assignment of SelectedIndex 0
				// changes the selection and raises SelectionChanged; later assignments of 0 inside
				// the loop change nothing.
				this.cbTabMonitorReadInterval.Items.Add(this.device.GetReadIntervals[i]);
				this.cbTabMonitorReadInterval.SelectedIndex = 0;
			}

			//Combo filling
			if (this.cbTabDebugReadInterval.Items.Count == 0)
			for (int i = 0; i < this.device.GetReadIntervals.Length; i++)
			{
				// The Debug interval combo box is filled the same way. Afterwards the two
				// SelectionChanged handlers keep its selection equal to the Monitor combo box's.
				this.cbTabDebugReadInterval.Items.Add(this.device.GetReadIntervals[i]);
				this.cbTabDebugReadInterval.SelectedIndex = 0;
			}

			// Each StatusBit binds one rectangle's Fill to one bit of uiaDebugStatusWords. The
			// last argument is the bit index, passed as the converter parameter, and the bool
			// chooses StatusToColorInverted (true) or StatusToColor (false). Indices run 0 to 63
			// without gaps. Lamps 32 to 47 also have click handlers below that pass the same
			// number to device.ChangeStatusWordBit, so the element name, the handler and the index
			// here must stay matched.
			this.saDebugStatusBits = new StatusBit[]
			{
				new StatusBit(this.recTabDebugStatusBit0, this.lTabDebugStatusBit0,"Error Primary",true,"uiaDebugStatusWords",0),
				new StatusBit(this.recTabDebugStatusBit1, this.lTabDebugStatusBit1,"Warning Primary",true,"uiaDebugStatusWords",1),
				new StatusBit(this.recTabDebugStatusBit2, this.lTabDebugStatusBit2,"Vin UV",true,"uiaDebugStatusWords",2),
				new StatusBit(this.recTabDebugStatusBit3, this.lTabDebugStatusBit3,"Vin OV",true,"uiaDebugStatusWords",3),
				new StatusBit(this.recTabDebugStatusBit4, this.lTabDebugStatusBit4,"L12 Vin UV",true,"uiaDebugStatusWords",4),
				new StatusBit(this.recTabDebugStatusBit5, this.lTabDebugStatusBit5,"L23 Vin UV",true,"uiaDebugStatusWords",5),
				new StatusBit(this.recTabDebugStatusBit6, this.lTabDebugStatusBit6,"L31 Vin UV",true,"uiaDebugStatusWords",6),
				new StatusBit(this.recTabDebugStatusBit7, this.lTabDebugStatusBit7,"L12 Vin OV",true,"uiaDebugStatusWords",7),
				new StatusBit(this.recTabDebugStatusBit8, this.lTabDebugStatusBit8,"L23 Vin OV",true,"uiaDebugStatusWords",8),
				new StatusBit(this.recTabDebugStatusBit9, this.lTabDebugStatusBit9,"L31 Vin OV",true,"uiaDebugStatusWords",9),
				new StatusBit(this.recTabDebugStatusBit10, this.lTabDebugStatusBit10,"OTP Primary Error",true,"uiaDebugStatusWords",10),
				new StatusBit(this.recTabDebugStatusBit11, this.lTabDebugStatusBit11,"OTP Primary Warning",true,"uiaDebugStatusWords",11),
				new StatusBit(this.recTabDebugStatusBit12, this.lTabDebugStatusBit12,"OC Primary",true,"uiaDebugStatusWords",12),
				new StatusBit(this.recTabDebugStatusBit13, this.lTabDebugStatusBit13,"OTP Ambient Error",true,"uiaDebugStatusWords",13),
				new StatusBit(this.recTabDebugStatusBit14, this.lTabDebugStatusBit14,"OTP Ambient Warning",true,"uiaDebugStatusWords",14),
				new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15,"SW Inhibit",true,"uiaDebugStatusWords",15),
				new StatusBit(this.recTabDebugStatusBit16, this.lTabDebugStatusBit16,"Error Secondary",true,"uiaDebugStatusWords",16), 
				new StatusBit(this.recTabDebugStatusBit17, this.lTabDebugStatusBit17,"Warning Secondary",true,"uiaDebugStatusWords",17),
				new StatusBit(this.recTabDebugStatusBit18, this.lTabDebugStatusBit18,"OC Output",true,"uiaDebugStatusWords",18), 
				new StatusBit(this.recTabDebugStatusBit19, this.lTabDebugStatusBit19,"Vout UV",true,"uiaDebugStatusWords",19),
				new StatusBit(this.recTabDebugStatusBit20, this.lTabDebugStatusBit20,"Vout OV",true,"uiaDebugStatusWords",20),
				new StatusBit(this.recTabDebugStatusBit21, this.lTabDebugStatusBit21,"OTP Secondary Error",true,"uiaDebugStatusWords",21),
				new StatusBit(this.recTabDebugStatusBit22, this.lTabDebugStatusBit22,"OTP Secondary Warning",true,"uiaDebugStatusWords",22),
				new StatusBit(this.recTabDebugStatusBit23, this.lTabDebugStatusBit23,"Stand By",true,"uiaDebugStatusWords",23), 
				new StatusBit(this.recTabDebugStatusBit24, this.lTabDebugStatusBit24,"PS Present pin",true,"uiaDebugStatusWords",24), 
				new StatusBit(this.recTabDebugStatusBit25, this.lTabDebugStatusBit25,"Inhibit pin",false,"uiaDebugStatusWords",25),
				new StatusBit(this.recTabDebugStatusBit26, this.lTabDebugStatusBit26,"Enable pin",false,"uiaDebugStatusWords",26),
				new StatusBit(this.recTabDebugStatusBit27, this.lTabDebugStatusBit27,"Address INIT IN",false,"uiaDebugStatusWords",27),
				new StatusBit(this.recTabDebugStatusBit28, this.lTabDebugStatusBit28,"OT FAIL",false,"uiaDebugStatusWords",28),
				new StatusBit(this.recTabDebugStatusBit29, this.lTabDebugStatusBit29,"OUT OK",false,"uiaDebugStatusWords",29),
				new StatusBit(this.recTabDebugStatusBit30, this.lTabDebugStatusBit30,"IN OK",false,"uiaDebugStatusWords",30), 
				new StatusBit(this.recTabDebugStatusBit31, this.lTabDebugStatusBit31,"Address Init OUT",false,"uiaDebugStatusWords",31),
				new StatusBit(this.recTabDebugStatusBit32, this.lTabDebugStatusBit32,"INRUSH",false,"uiaDebugStatusWords",32), 
				new StatusBit(this.recTabDebugStatusBit33, this.lTabDebugStatusBit33,"PFC_ENA",false,"uiaDebugStatusWords",33),
				new StatusBit(this.recTabDebugStatusBit34, this.lTabDebugStatusBit34,"DC-DC DIS",false,"uiaDebugStatusWords",34), 
				new StatusBit(this.recTabDebugStatusBit35, this.lTabDebugStatusBit35,"NA",false,"uiaDebugStatusWords",35), 
				new StatusBit(this.recTabDebugStatusBit36, this.lTabDebugStatusBit36,"OVP RST ",false,"uiaDebugStatusWords",36), 
				new StatusBit(this.recTabDebugStatusBit37, this.lTabDebugStatusBit37,"DC DC OCP",false,"uiaDebugStatusWords",37),
				new StatusBit(this.recTabDebugStatusBit38, this.lTabDebugStatusBit38,"OT FAIL",false,"uiaDebugStatusWords",38), 
				new StatusBit(this.recTabDebugStatusBit39, this.lTabDebugStatusBit39,"OUT OK",false,"uiaDebugStatusWords",39),
				new StatusBit(this.recTabDebugStatusBit40, this.lTabDebugStatusBit40,"IN OK",false,"uiaDebugStatusWords",40),
				new StatusBit(this.recTabDebugStatusBit41, this.lTabDebugStatusBit41,"ACSH_OFF",false,"uiaDebugStatusWords",41),
				new StatusBit(this.recTabDebugStatusBit42, this.lTabDebugStatusBit42,"Address INIT OUT",false,"uiaDebugStatusWords",42), 
				new StatusBit(this.recTabDebugStatusBit43, this.lTabDebugStatusBit43,"NA",false,"uiaDebugStatusWords",43),
				new StatusBit(this.recTabDebugStatusBit44, this.lTabDebugStatusBit44,"NA",false,"uiaDebugStatusWords",44),
				new StatusBit(this.recTabDebugStatusBit45, this.lTabDebugStatusBit45,"OVP_VO",false,"uiaDebugStatusWords",45),
				new StatusBit(this.recTabDebugStatusBit46, this.lTabDebugStatusBit46,"PBUS FAIL",false,"uiaDebugStatusWords",46), 
				new StatusBit(this.recTabDebugStatusBit47, this.lTabDebugStatusBit47,"Address INIT IN",false,"uiaDebugStatusWords",47), 
				new StatusBit(this.recTabDebugStatusBit48, this.lTabDebugStatusBit48,"High/Low Line",false,"uiaDebugStatusWords",48), 
				new StatusBit(this.recTabDebugStatusBit49, this.lTabDebugStatusBit49,"Fan Control Dis",false,"uiaDebugStatusWords",49),
				new StatusBit(this.recTabDebugStatusBit50, this.lTabDebugStatusBit50,"Margin Active",false,"uiaDebugStatusWords",50),
				new StatusBit(this.recTabDebugStatusBit51, this.lTabDebugStatusBit51,"Primary OK",false,"uiaDebugStatusWords",51),
				new StatusBit(this.recTabDebugStatusBit52, this.lTabDebugStatusBit52,"NA",false,"uiaDebugStatusWords",52), 
				new StatusBit(this.recTabDebugStatusBit53, this.lTabDebugStatusBit53,"Vout UV Detection En",false,"uiaDebugStatusWords",53),
				new StatusBit(this.recTabDebugStatusBit54, this.lTabDebugStatusBit54,"2Phase Operation",false,"uiaDebugStatusWords",54),
				new StatusBit(this.recTabDebugStatusBit55, this.lTabDebugStatusBit55,"Vout UV Detection En",false,"uiaDebugStatusWords",55), 
				new StatusBit(this.recTabDebugStatusBit56, this.lTabDebugStatusBit56,"SW OV Detection En",false,"uiaDebugStatusWords",56), 
				new StatusBit(this.recTabDebugStatusBit57, this.lTabDebugStatusBit57,"Vin SAG detected",false,"uiaDebugStatusWords",57),
				new StatusBit(this.recTabDebugStatusBit58, this.lTabDebugStatusBit58,"Vout in range",false,"uiaDebugStatusWords",58),
				
				new StatusBit(this.recTabDebugStatusBit59, this.lTabDebugStatusBit59,"Over Load Warning",true,"uiaDebugStatusWords",59),
				new StatusBit(this.recTabDebugStatusBit60, this.lTabDebugStatusBit60,"Over Load Fail",true,"uiaDebugStatusWords",60),
				new StatusBit(this.recTabDebugStatusBit61, this.lTabDebugStatusBit61,"Eeprom WriteEn",true,"uiaDebugStatusWords",61),
				new StatusBit(this.recTabDebugStatusBit62, this.lTabDebugStatusBit62,"Calibr Mode En",false,"uiaDebugStatusWords",62),
				new StatusBit(this.recTabDebugStatusBit63, this.lTabDebugStatusBit63,"Fan Fail",true,"uiaDebugStatusWords",63),

			};

			// Monitor lamps for bits 0 to 9 of uiStatusWord. Only Present uses the non-inverted
			// converter.
			this.saStatusBits = new StatusBit[]
			{
				new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0,"Error ",true,"uiStatusWord",0),
				new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1,"Warning ",true,"uiStatusWord",1),
				new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2,"Enable",true,"uiStatusWord",2),
				new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3,"Inhibit HW",true,"uiStatusWord",3),
				new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4,"Present",false,"uiStatusWord",4),
				new StatusBit(this.recTabMonitorStatusBit5, this.lTabMonitorStatusBit5,"Inhibit SW",true,"uiStatusWord",5),
				new StatusBit(this.recTabMonitorStatusBit6, this.lTabMonitorStatusBit6,"StandBy",true,"uiStatusWord",6),
				new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7,"3 Phase",true,"uiStatusWord",7),
				new StatusBit(this.recTabMonitorStatusBit8, this.lTabMonitorStatusBit8,"Calib En",true,"uiStatusWord",8),
				new StatusBit(this.recTabMonitorStatusBit9, this.lTabMonitorStatusBit9,"No comm",true,"uiStatusWord",9),
			};

			// Covers bits 2 to 10 of uiErrorIndicator1 and bits 0 to 2 of uiErrorIndicator2; bits
			// 0 and 1 of the first word have no lamp here. Every entry uses the inverted
			// converter.
			this.saErrorBits = new StatusBit[]
			{
				new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2,"AC Vin UV ",true,"uiErrorIndicator1",2),
				new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3,"AC Vin OV ",true,"uiErrorIndicator1",3),
				new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4,"Vout UV",true,"uiErrorIndicator1",4),
				new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5,"Vout OV",true,"uiErrorIndicator1",5),
				new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6,"Over Current",true,"uiErrorIndicator1",6),
				new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7,"Over Temp",true,"uiErrorIndicator1",7),
				new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8,"Over Load",true,"uiErrorIndicator1",8),
				new StatusBit(this.recTabMonitorErrorBit9, this.lTabMonitorErrorBit9,"OCP Prim",true,"uiErrorIndicator1",9),
				new StatusBit(this.recTabMonitorErrorBit10, this.lTabMonitorErrorBit10,"PFC Fail",true,"uiErrorIndicator1",10),

				new StatusBit(this.recTabMonitorError2Bit0, this.lTabMonitorError2Bit0,"Calibration Const Fail",true,"uiErrorIndicator2",0),
				new StatusBit(this.recTabMonitorError2Bit1, this.lTabMonitorError2Bit1,"Config Word Fail",true,"uiErrorIndicator2",1),
				new StatusBit(this.recTabMonitorError2Bit2, this.lTabMonitorError2Bit2,"Vout Setpoint Fail",true,"uiErrorIndicator2",2),
			};

			// Warning lamps exist only for bits 7, 8, 9 and 11 of uiWarningIndicator.
			this.saWarningBits = new StatusBit[]
			{
				new StatusBit(this.recTabMonitorWarningBit7, this.lTabMonitorWarningBit7,"Over Temp ",true,"uiWarningIndicator",7),
				new StatusBit(this.recTabMonitorWarningBit8, this.lTabMonitorWarningBit8,"Over Load ",true,"uiWarningIndicator",8),
				new StatusBit(this.recTabMonitorWarningBit9, this.lTabMonitorWarningBit9,"Fan Fail ",true,"uiWarningIndicator",9),
				new StatusBit(this.recTabMonitorWarningBit11, this.lTabMonitorWarningBit11,"Vout Setpoint NA ",true,"uiWarningIndicator",11),

			};

			// Eighteen calibration rows, addresses 0 to 17. The second argument is the row's
			// default: it is written at once into the row's default box and is what the
			// write-default handler later sends. Every default fits a ushort, for example 600 for
			// row 3 and 50000 for row 13.
			this.saCalibrationVals = new CalibrationVal[]
			{
				new CalibrationVal(this.tbTabCalibrationCalibValDefault0,32768,this.tbTabCalibrationCalibVal0,this.lTabCalibrationCalibVal0,"Vin L12 Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault1,32768,this.tbTabCalibrationCalibVal1,this.lTabCalibrationCalibVal1,"Vin L23 Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault2,32768,this.tbTabCalibrationCalibVal2,this.lTabCalibrationCalibVal2,"Vin L31 Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault3,600,this.tbTabCalibrationCalibVal3,this.lTabCalibrationCalibVal3,"Pwm Iprim"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault4,32768,this.tbTabCalibrationCalibVal4,this.lTabCalibrationCalibVal4,"Vout Set Gain1"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault5,0,this.tbTabCalibrationCalibVal5,this.lTabCalibrationCalibVal5,"Vout Set Offset1"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault6,32768,this.tbTabCalibrationCalibVal6,this.lTabCalibrationCalibVal6,"Vint Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault7,0,this.tbTabCalibrationCalibVal7,this.lTabCalibrationCalibVal7,"Vint Offset"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault8,32768,this.tbTabCalibrationCalibVal8,this.lTabCalibrationCalibVal8,"Vout Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault9,0,this.tbTabCalibrationCalibVal9,this.lTabCalibrationCalibVal9,"Vout Offset"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault10,32768,this.tbTabCalibrationCalibVal10,this.lTabCalibrationCalibVal10,"Iout Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault11,0,this.tbTabCalibrationCalibVal11,this.lTabCalibrationCalibVal11,"Iout Offset"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault12,2500,this.tbTabCalibrationCalibVal12,this.lTabCalibrationCalibVal12,"Iout PWM"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault13,50000,this.tbTabCalibrationCalibVal13,this.lTabCalibrationCalibVal13,"Vout PWM"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault14,32768,this.tbTabCalibrationCalibVal14,this.lTabCalibrationCalibVal14,"Vout Set Gain2"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault15,0,this.tbTabCalibrationCalibVal15,this.lTabCalibrationCalibVal15,"Vout Set Offset2"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault16,32768,this.tbTabCalibrationCalibVal16,this.lTabCalibrationCalibVal16,"Vmargin Gain"),
				new CalibrationVal(this.tbTabCalibrationCalibValDefault17,0,this.tbTabCalibrationCalibVal17,this.lTabCalibrationCalibVal17,"Vmargin Offset"),

			};

			// Reads bit 62 of uiaDebugStatusWords, the same bit and the same non-inverted
			// converter as debug lamp 62, so the two lamps change together.
			this.saCalibrationStatusBits = new StatusBit[]
			{
				new StatusBit(this.recTabCalibrationStatusBit0,this.lTabCalibrationStatusBit0,"Calibr Mode Enabled",false,"uiaDebugStatusWords",62),
			};


			// Fourteen read-back boxes. The third argument is the label shown beside the box,
			// later reused as a chart's Y-axis title. The fourth is the binding path on
			// DevReadBackData. The fifth is the name taken from device.saMonitorReadBackValues at
			// the same index, which the chart combo boxes list. The device array therefore needs
			// at least 14 entries, and position i here must describe the same value as position i
			// there.
			this.saReadBackValues= new ReadBackValue[] {
				new ReadBackValue (this.tbTabMonitorVinL1, this.lTabMonitorVinL1, "VinL12 [Vac]","uiVinL1",this.device.saMonitorReadBackValues[0].sValName),
				new ReadBackValue (this.tbTabMonitorVinL2, this.lTabMonitorVinL2, "VinL23 [Vac]","uiVinL2",this.device.saMonitorReadBackValues[1].sValName),
				new ReadBackValue (this.tbTabMonitorVinL3, this.lTabMonitorVinL3, "VinL31 [Vac]","uiVinL3",this.device.saMonitorReadBackValues[2].sValName),
				new ReadBackValue (this.tbTabMonitorFreqL1, this.lTabMonitorFreqL1, "FreqL12 [Hz]","uiFreqL1",this.device.saMonitorReadBackValues[3].sValName),
				new ReadBackValue (this.tbTabMonitorFreqL2, this.lTabMonitorFreqL2, "FreqL23 [Hz]","uiFreqL2",this.device.saMonitorReadBackValues[4].sValName),
				new ReadBackValue (this.tbTabMonitorFreqL3, this.lTabMonitorFreqL3, "FreqL31 [Hz]","uiFreqL3",this.device.saMonitorReadBackValues[5].sValName),
				new ReadBackValue (this.tbTabMonitorTamb, this.lTabMonitorTamb, "Tamb [degC]","uiTamb",this.device.saMonitorReadBackValues[6].sValName),
				new ReadBackValue (this.tbTabMonitorVout, this.lTabMonitorVout, "Vout [V]","uiVout",this.device.saMonitorReadBackValues[7].sValName),
				new ReadBackValue (this.tbTabMonitorIout, this.lTabMonitorIout, "Iout [A]","uiIout",this.device.saMonitorReadBackValues[8].sValName),
				new ReadBackValue (this.tbTabMonitorPout, this.lTabMonitorPout, "Pout [W]","uiPout",this.device.saMonitorReadBackValues[9].sValName),
				new ReadBackValue (this.tbTabMonitorVint, this.lTabMonitorVint, "Vint [V]","uiVint",this.device.saMonitorReadBackValues[10].sValName),
				new ReadBackValue (this.tbTabMonitorVref, this.lTabMonitorVref, "Vref [mV]","uiVref",this.device.saMonitorReadBackValues[11].sValName),
				new ReadBackValue (this.tbTabMonitorTsec, this.lTabMonitorTsec, "Tsec [degC]","uiTsec",this.device.saMonitorReadBackValues[12].sValName),
				new ReadBackValue (this.tbTabMonitorFanSpeed, this.lTabMonitorFanSpeed, "Fan [rpm]","uiFanSpeedRpm",this.device.saMonitorReadBackValues[13].sValName),

			};
			//Initalization of chart axis selecection
			if (this.cbTabMonitorChart1AxisXRange.Items.Count == 0)
			{
				// Items read "1 min", "10 min", "30 min" and "60 min". The range handlers index
				// sAxisXRangeInMinutes by SelectedIndex, so item order must match that array.
				for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
				{
					this.cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
				}

				// With index 1 selected, the range handler computes 60 × 10 = 600 for
				// uiChart1AxisXRange and passes it to device.SetSeriesLength(1, 600).
				this.cbTabMonitorChart1AxisXRange.SelectedIndex = 1; //10 min window as Default
			}

			// Chart 2's range list, built the same way as chart 1's.
			if (this.cbTabMonitorChart2AxisXRange.Items.Count == 0)
			{
				for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
				{
					this.cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
				}

				// Same default as chart 1: with index 1 the range handler gives a window of 600.
				this.cbTabMonitorChart2AxisXRange.SelectedIndex = 1; //10 min window as Default
			}

			// Chart 3's range list, built the same way as chart 1's.
			if (this.cbTabMonitorChart3AxisXRange.Items.Count == 0)
			{
				for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
				{
					this.cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
				}

				// Same default as chart 1: with index 1 the range handler gives a window of 600.
				this.cbTabMonitorChart3AxisXRange.SelectedIndex = 1; //10 min window as Default
			}

			//Only on start-up (init)
			if (this.cbTabMonitorChart1Selection.Items.Count == 0)
			{
				// "Off" takes index 0, so every other index minus one is an index into
				// saReadBackValues. The entries listed are the device's value names, not the local
				// labels.
				this.cbTabMonitorChart1Selection.Items.Add("Off");

				for (int i = 0; i < this.saReadBackValues.Length; i++)
				{
					this.cbTabMonitorChart1Selection.Items.Add(this.saReadBackValues[i].sValueName);
				}

				// With index 0 selected, the selection handler takes its Off branch, passing -1
				// and false to SetChartSeriesSource.
				this.cbTabMonitorChart1Selection.SelectedIndex = 0;
			}


			//Only on start-up (init)
			if (this.cbTabMonitorChart2Selection.Items.Count == 0)
			{
				// Chart 2's selection list uses the same Off-first layout as chart 1's.
				this.cbTabMonitorChart2Selection.Items.Add("Off");

				for (int i = 0; i < this.saReadBackValues.Length; i++)
				{
					this.cbTabMonitorChart2Selection.Items.Add(this.saReadBackValues[i].sValueName);
				}

				this.cbTabMonitorChart2Selection.SelectedIndex = 0;
			}

			//Only on start-up (init)
			if (this.cbTabMonitorChart3Selection.Items.Count == 0)
			{
				// Chart 3's selection list uses the same Off-first layout as chart 1's.
				this.cbTabMonitorChart3Selection.Items.Add("Off");

				for (int i = 0; i < this.saReadBackValues.Length; i++)
				{
					this.cbTabMonitorChart3Selection.Items.Add(this.saReadBackValues[i].sValueName);
				}

				this.cbTabMonitorChart3Selection.SelectedIndex = 0;
			}

			//Make Sure to update device.FWrevision !!
			this.tbTabInfoDeviceInformation.Text = this.device.GetDeviceInfo();

			// Created once. The panel receives this control and is placed in row 1, column 1 of
			// the calibration tab's grid.
			if (this.calib == null)
			{
			this.calib = new ucCalibration_TXP3500_1048G(this);
			Grid.SetColumn(this.calib, 1);
			Grid.SetRow(this.calib, 1);

			this.gTabCalibration.Children.Add(this.calib);
			}
			// Runs after the interval combo boxes have been filled and given a selection.
			this.device.UpdateReadInterval();

		}
	
		public void UpdateDebugStatusWords(byte[] baStatus)
		{

		}


		private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.recTabDebugStatusBit0.Fill = Brushes.Red;
		}
			

		/// <summary>
		/// "Opening file..." goes to the upload log whether or not the dialog is confirmed. On OK,
		/// a new Bootloader_TXP3500_1048G replaces any earlier one on the device, so a file parsed
		/// earlier is dropped even if the new one fails. OpenHexFile returns success and hands back
		/// its own log text. That text is appended only on success; a failure logs the fail status
		/// and shows an error box.
		/// </summary>
		private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
		{

			string logFileLog;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Open file";
			openFileDialog.Multiselect = false;
			openFileDialog.CheckFileExists = true;
			openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
			bool? result = openFileDialog.ShowDialog();

			this.tbTabUploadStatusLog.AppendText("Opening file...");

			this.device.bBroadCastEnabled = false;
			if (result == true && device.bBroadCastEnabled == false)
			{

				this.device.Bootloader = new Bootloader_TXP3500_1048G();
				this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
				this.tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
				this.tbTabUploadStatusLog.AppendText(Environment.NewLine);
				this.tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
				if (this.device.Bootloader.OpenHexFile(openFileDialog.FileName, out logFileLog))
				{//binary files is corectly parsed
					this.tbTabUploadBrowse.Text = openFileDialog.FileName;
					this.tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
					this.tbTabUploadStatusLog.AppendText(logFileLog);
				}
				else
				{
					this.tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
					MessageBox.Show("Binary file is corrupted! ", "Error",
						MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// After confirmation, communication stops on every device in DeviceManager.DevList, and
		/// the serial transmit buffer is reset once per device. After a 100 ms sleep only this
		/// device is re-enabled. The bootloader receives the log box, progress bar and break button
		/// before StartFWUpload runs with this device's address. It uses the device.Bootloader
		/// assigned by the browse handler.
		/// </summary>
		private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine +
				"All monitor communication will be stopped!", "Upload",
				MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				for (int i = 0; i < DeviceManager.DevList.Count; i++)
				{
					DeviceManager.DevList[i].StopCommunication();
					SerialCom_TXP3500_1048G.ResetTxBuffer();
				}
			//Both functions need to be called like closing COM without use.
			Thread.Sleep(100);
				device.EnableCommunication();

				this.device.bBroadCastEnabled = false;
				if (device.bBroadCastEnabled == false)
				{
					this.device.Bootloader.tbLog = this.tbTabUploadStatusLog;
					this.device.Bootloader.pbarLog = this.pbarTabUploadProgress;
					this.device.Bootloader.btnBreakUpload = this.btnBreakUpload;
					this.device.Bootloader.StartFWUpload(this.device.bDevAddr);
				}
			}
		}

		/// <summary>
		/// Empties the upload log box only; it does not affect the bootloader.
		/// </summary>
		private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
		{
			this.tbTabUploadStatusLog.Clear();
		}

		/// <summary>
		/// BreakUpload is called only while the broadcast flag is false; the flag is cleared
		/// afterwards in both cases.
		/// </summary>
		private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
		{
			if (this.device.bBroadCastEnabled == false)
			{
				this.device.Bootloader.BreakUpload();
			}
			this.device.bBroadCastEnabled = false;
		}

		/// <summary>
		/// Debug lamps 32 to 47 are clickable. Each handler passes its own bit number to
		/// device.ChangeStatusWordBit, and the lamp's colour follows its binding when the status
		/// words change.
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

		/// <summary>
		/// Convert.ToUInt16 throws for empty text, letters, negatives or values above 65535.
		/// Casting IsChecked to bool throws if the check box is indeterminate. Both land in the
		/// catch, and the message box appears. For example, "48" is sent as 48 together with the
		/// save-to-EEPROM choice.
		/// </summary>
		private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.SetOutputVoltage(Convert.ToUInt16(this.tbTabDebugSetVoltage.Text), (bool)this.cbTabDebugSaveVoutToEeprom.IsChecked);
				this.tbTabDebugSetVoltage.Text = this.tbTabDebugSetVoltage.Text;
			}
			catch
			{
				MessageBox.Show("Voltage value is invalid!", Messages.sMessageBoxCaption,
					MessageBoxButton.OK, MessageBoxImage.Information);
			}

		}

		/// <summary>
		/// The wait cursor applies to the whole application while ReadEeprom runs on the UI thread,
		/// then the arrow is restored.
		/// </summary>
		private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			this.device.ReadEeprom();
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

		}

		/// <summary>
		/// Passes true when the customer-only radio button is checked. WriteEeprom's bool result
		/// chooses between the written message and the invalid-data warning.
		/// </summary>
		private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			if (device.WriteEeprom((bool)this.rbTabEepromWriteToCustomerOnly.IsChecked) == true)
			{
				MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption,
		MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption,
					MessageBoxButton.OK, MessageBoxImage.Warning);
			};
			Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// The Monitor and Debug tabs call the same private helpers (StandBy, Inhibit, Set2Phase,
		/// SetOVP), so each pair of buttons behaves alike.
		/// </summary>
		private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
		{
			StandBy();
		}

		/// <summary>
		/// Copies the selected interval to device.uiReadInterval and then to the Monitor combo box.
		/// That raises the Monitor handler, which copies the same item back here. The Debug
		/// selection already equals that item, so no further SelectionChanged follows and the
		/// exchange ends. An item that fails to convert sets the interval to 0 and turns endless
		/// reading off.
		/// </summary>
		private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				this.device.uiReadInterval = Convert.ToUInt16(this.cbTabDebugReadInterval.SelectedItem);
				this.cbTabMonitorReadInterval.SelectedItem = this.cbTabDebugReadInterval.SelectedItem;
			}
			catch
			{
				this.device.uiReadInterval = 0;
				this.device.bReadEndless = false;
			}
		}

		
		private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
		{
			Set2Phase();
		}
		
		/// <summary>
		/// Stand-by for every connected unit, handled entirely by device.SetStandByAllConnectedPS.
		/// </summary>
		private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
		{
			this.device.SetStandByAllConnectedPS();
		}

		private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
		{
			Inhibit();
		}

		/// <summary>
		/// Same toggle as the Monitor tab's Read button, but without first clearing the broadcast
		/// flag and enabling serial communication.
		/// </summary>
		private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
		{
			this.ReadBackEnable();
		}

		/// <summary>
		/// The prompt names all connected devices; the call made is device.ClearErrors.
		/// </summary>
		private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				this.device.ClearErrors();
			}
		}

		private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
		{
			SetOVP();
		}

		

		/// <summary>
		/// The speed must convert to a ushort from 0 to 65535. Other text, or an exception from the
		/// device call, shows the warning.
		/// </summary>
		private void btnTabDebugSetFanSpeed_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.SetFanSpeed(Convert.ToUInt16(this.tbTabDebugSetFanSpeed.Text));
			}
			catch
			{
				MessageBox.Show("Fan speed value is invalid!", Messages.sMessageBoxCaption,
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		/// <summary>
		/// The Monitor and Debug fan buttons both call device.DisableFan.
		/// </summary>
		private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
		{
			this.device.DisableFan();
		}

		private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
		{
			this.device.DisableFan();
		}

		/// <summary>
		/// Reads every calibration constant through device.ReadAllCalibrationData; the value boxes
		/// are filled only if that call does so.
		/// </summary>
		private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
		{
			this.device.ReadAllCalibrationData();
		}

		private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
		{
			// This first pass only converts each value box to ushort. One bad entry, say row 5
			// holding "abc" or "70000", therefore stops the handler before any of the 18 writes.
			// Without this pass, the rows before the bad one would already be written when the
			// conversion threw.
			try
			{
				for (int uiCaLAddr = 0; uiCaLAddr < this.saCalibrationVals.Length; uiCaLAddr++)
				{
					Convert.ToUInt16(this.saCalibrationVals[uiCaLAddr].tbValue.Text);
				}
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// Constants are sent in address order, once every text converts.
			for (int uiCaLAddr = 0; uiCaLAddr < this.saCalibrationVals.Length; uiCaLAddr++)
			{
				this.device.WriteCalibrationConst((ushort)uiCaLAddr, Convert.ToUInt16(this.saCalibrationVals[uiCaLAddr].tbValue.Text));
			}
		}

		/// <summary>
		/// Asks the device to store the constants it currently holds; the text boxes are not read
		/// here.
		/// </summary>
		private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
		{
			this.device.WriteCalibrationConstToEeprom();
		}

		/// <summary>
		/// Sends each row's uiDefaultValue to addresses 0 to 17 through
		/// WriteCalibrationConstDefault. The text in the default boxes is not read, and the value
		/// boxes are not changed. Convert.ToUInt16 of a ushort returns it unchanged.
		/// </summary>
		private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
		{
			for (int uiCaLAddr = 0; uiCaLAddr < this.saCalibrationVals.Length; uiCaLAddr++)
			{
				this.device.WriteCalibrationConstDefault((ushort)uiCaLAddr, Convert.ToUInt16(this.saCalibrationVals[uiCaLAddr].uiDefaultValue));
			}
		}

		/// <summary>
		/// The button text follows the returned bool: true offers "Disable Calibration Mode", false
		/// offers "Enable Calibration Mode".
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
		/// Single-row write: handler N sends value box N to address N, with the same ushort check
		/// as the write-all handler but for that value only. Handlers 0 to 17 differ only in that
		/// number.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.WriteCalibrationConst(0, Convert.ToUInt16(this.tbTabCalibrationCalibVal0.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
				MessageBoxButton.OK, MessageBoxImage.Error);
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
				MessageBox.Show("Incorrect calibration value! ", "Error",
				MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnTabCalibrationWriteCalibVal16_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.WriteCalibrationConst(16, Convert.ToUInt16(this.tbTabCalibrationCalibVal16.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ", "Error",
				MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnTabCalibrationWriteCalibVal17_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.WriteCalibrationConst(17, Convert.ToUInt16(this.tbTabCalibrationCalibVal17.Text));
			}
			catch
			{
				MessageBox.Show("Incorrect calibration value! ", "Error",
				MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
		{
			this.device.ClearEeprom();
		}

		/// <summary>
		/// After a successful call, the value is also copied into the Debug tab's setpoint box, so
		/// both tabs show the last value sent. The Monitor tab's own save-to-EEPROM box supplies
		/// the flag.
		/// </summary>
		private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				this.device.SetOutputVoltage(Convert.ToUInt16(this.tbSetVoltage.Text), (bool)this.cbTabMonitorSaveVoutToEeprom.IsChecked);
				this.tbTabDebugSetVoltage.Text = this.tbSetVoltage.Text;
			}
			catch
			{
				MessageBox.Show("Incorrect output voltage setpoint! ", "Error",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Unlike the Debug button, this clears the broadcast flag and enables serial communication
		/// before toggling read-back.
		/// </summary>
		private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
		{
			this.device.bBroadCastEnabled = false;
			SerialCom_TXP3500_1048G.EnableSerialCom(true);
			this.ReadBackEnable();
		}

		/// <summary>
		/// Besides copying the interval to the device and to the Debug combo box, this re-sends
		/// each chart's current X range through SetSeriesLength. A failed conversion sets the
		/// interval to 0 and stops endless reading.
		/// </summary>
		private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				this.device.uiReadInterval = Convert.ToUInt16(this.cbTabMonitorReadInterval.SelectedItem);

				this.cbTabDebugReadInterval.SelectedItem = this.cbTabMonitorReadInterval.SelectedItem;

				this.device.SetSeriesLength(1, this.uiChart1AxisXRange);
				this.device.SetSeriesLength(2, this.uiChart2AxisXRange);
				this.device.SetSeriesLength(3, this.uiChart3AxisXRange);
			}
			catch
			{
				this.device.uiReadInterval = 0;
				this.device.bReadEndless = false;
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

		/// <summary>
		/// Same confirmation and call as the Debug tab's clear-errors button.
		/// </summary>
		private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
		{
			if(MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				this.device.ClearErrors();
			}
		}

		public void UpdateControlWordBtns(ushort uiControlWord)
		{
		}


		/// <summary>
		/// The two Read buttons' captions hold the state: "Read" means idle and "Stop" means
		/// reading. Both captions are set together on every path, so checking either is enough.
		/// Changing one of these strings without the others breaks the toggle.
		/// </summary>
		public void ReadBackEnable()
		{
			if (((string)this.btnTabMonitorRead.Content == "Read") || ((string)this.btnTabDebugRead.Content == "Read"))
			{
				try
				{
					// Start path: copies the Monitor interval text to the Debug box, turns endless
					// reading on and parses the interval. It then flips both captions to "Stop",
					// re-sends the three chart ranges and locks the log button. If parsing throws,
					// the captions return to "Read" and the bound read-back data is cleared.
					this.cbTabDebugReadInterval.Text = this.cbTabMonitorReadInterval.Text;
					this.device.bReadEndless = true;
					this.device.uiReadInterval = Convert.ToUInt16(this.cbTabMonitorReadInterval.Text);

					//and change button text to Stop
					this.btnTabMonitorRead.Content = "Stop";
					this.btnTabDebugRead.Content = "Stop";

					this.device.SetSeriesLength(1, this.uiChart1AxisXRange);
					this.device.SetSeriesLength(2, this.uiChart2AxisXRange);
					this.device.SetSeriesLength(3, this.uiChart3AxisXRange);

					this.btnTabInfoEnableLog.IsEnabled = false;
				}
				catch
				{
					this.device.uiReadInterval = 0;
					this.device.bReadEndless = false;
					this.btnTabMonitorRead.Content = "Read";
					this.btnTabDebugRead.Content = "Read";

					this.device.DevReadBackData.ClearBindingData();
				}

				// ReadDeviceData runs after the try in both outcomes. The message treats false as
				// a lost connection, so the captions go back to "Read" and the log button is
				// unlocked.
				if (this.device.ReadDeviceData() == false)
				{
					MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption,
					MessageBoxButton.OK, MessageBoxImage.Information);

					//change button text to Read
					this.btnTabMonitorRead.Content = "Read";
					this.btnTabDebugRead.Content = "Read";
					this.btnTabInfoEnableLog.IsEnabled = true;
				}
			}
			//Stop
			else if (((string)this.btnTabMonitorRead.Content == "Stop") || ((string)this.btnTabDebugRead.Content == "Stop"))
			{
				// Stop path: ReadDeviceDataStop, then both captions back to "Read" and the log
				// button enabled again.
				this.device.ReadDeviceDataStop();

				//change button text to Read
				this.btnTabMonitorRead.Content = "Read";
				this.btnTabDebugRead.Content = "Read";
				this.btnTabInfoEnableLog.IsEnabled = true;
			}
		}

		private void StandBy()
		{
			this.device.SetStandBy();
		}

		private void Inhibit()
		{
			this.device.SetInhibit();
		}

		//2/3 PhaseSwitch. 
		private void Set2Phase()
		{
			// Switches only after confirmation. The message tells the user the mode takes effect
			// after Save Config and a restart.
			if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine +
				Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				this.device.Set2Phase();
			}
		}

		/// <summary>
		/// Both tabs' OVP buttons end here and forward to device.SetOVP.
		/// </summary>
		private void SetOVP()
		{
			this.device.SetOVP();
		}

	
		private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
		{
			this.device.ReadFWrevision();
		}

		/// <summary>
		/// Convert.ToByte accepts "0" to "255". Empty text, letters or "300" throw and are
		/// swallowed, leaving the device address as it was, so a half-typed entry is ignored until
		/// it parses.
		/// </summary>
		private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				byte _bDevAddr = 0;

				_bDevAddr = Convert.ToByte(this.tbtabInfoAddr.Text);
				this.device.SetAddressForGUI(_bDevAddr);
			}
			catch
			{
			}

		}

		public void SelectTab(byte bIdx)
		{
		
			// The index is set at once, and the same assignment is queued at Render priority on
			// the application dispatcher. It is therefore applied again after any higher-priority
			// work already queued, even if that work changed the selection.
			this.tcDeviceControlTabs.SelectedIndex = bIdx;
			Application.Current.Dispatcher.BeginInvoke(
		new Action(() =>
		{
			this.tcDeviceControlTabs.SelectedIndex = bIdx;
		}),
		System.Windows.Threading.DispatcherPriority.Render);

		}

		public byte GetSelectedTab()
		{
			// The cast to byte turns "no selection" (-1) into 255.
			return ((byte)this.tcDeviceControlTabs.SelectedIndex);
		}


		/// <summary>
		/// Asks before device.SaveControlConfiguration stores the inhibit, stand-by and phase
		/// settings; the Debug tab's button below does the same.
		/// </summary>
		private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
				"Next device start-up will follow this settings.", "Save Configuration",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				this.device.SaveControlConfiguration();
			}
		}

		private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
				"Next device start-up will follow this settings.", "Save Configuration",
				MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
			{
				this.device.SaveControlConfiguration();
			}
		}

		public void DoEvents()
		{
			// A synchronous Invoke of an empty delegate at Background priority blocks until the
			// dispatcher has handled all queued work of higher priority, including input and
			// rendering. This lets the UI refresh during a long operation on the UI thread.
			Application.Current.Dispatcher.Invoke(
				System.Windows.Threading.DispatcherPriority.Background,
				new System.Threading.ThreadStart(delegate { }));
		}

		/// <summary>
		/// Slides chart 1's X axis. Once uiCount passes the current Maximum, Maximum becomes
		/// uiCount and Minimum sits one window below it. With "10 min" the window is 600, so a
		/// count of 601 against a maximum of 600 gives 1 to 601. The Y maximum only grows, to 1.2
		/// times a value above it: 12 against 10 gives 14.4.
		/// </summary>
		public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
		{
			//Continuous axis adjustment
			if (uiCount > this.axisTabMonitorChart1AxisX.Maximum)
			{
				this.axisTabMonitorChart1AxisX.Maximum = uiCount;
				this.axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));

			}

			if (uiMaxVal > (this.axisTabMonitorChart1AxisY.Maximum))
			{
				this.axisTabMonitorChart1AxisY.Maximum = (double)(uiMaxVal) * 1.2;
			}


		}


		/// <summary>
		/// Same sliding window and Y growth as chart 1, using chart 2's range combo box.
		/// </summary>
		public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
		{
			//Continuous axis adjustment
			if (uiCount > this.axisTabMonitorChart2AxisX.Maximum)
			{
				this.axisTabMonitorChart2AxisX.Maximum = uiCount;
				this.axisTabMonitorChart2AxisX.Minimum = this.axisTabMonitorChart2AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
			}

			if (uiMaxVal > (this.axisTabMonitorChart2AxisY.Maximum))
			{
				this.axisTabMonitorChart2AxisY.Maximum = (double)(uiMaxVal) * 1.2;
			}
		}
		/// <summary>
		/// Same sliding window and Y growth as chart 1, using chart 3's range combo box.
		/// </summary>
		public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
		{
			//Continuous axis adjustment
			if (uiCount > this.axisTabMonitorChart3AxisX.Maximum)
			{
				this.axisTabMonitorChart3AxisX.Maximum = uiCount;
				this.axisTabMonitorChart3AxisX.Minimum = this.axisTabMonitorChart3AxisX.Maximum - (60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
			}

			if (uiMaxVal > (this.axisTabMonitorChart3AxisY.Maximum))
			{
				this.axisTabMonitorChart3AxisY.Maximum = (double)(uiMaxVal) * 1.2;
			}
		}


		/// <summary>
		/// Removes the fixed upper bound of the value axis used by chart 1's first series.
		/// </summary>
		public void Chart1Init()
		{
			//Reset maximum of the dependent axis
			((LinearAxis)((LineSeries)(this.chartTabMonitorChart1.Series[0])).DependentRangeAxis).Maximum = null;
		}


		/// <summary>
		/// Same reset as Chart1Init, for chart 2's first series.
		/// </summary>
		public void Chart2Init()
		{
			//Reset maximum of the dependent axis
			((LinearAxis)((LineSeries)(this.chartTabMonitorChart2.Series[0])).DependentRangeAxis).Maximum = null;
		}

		/// <summary>
		/// Same reset as Chart1Init, for chart 3's first series.
		/// </summary>
		public void Chart3Init()
		{
			//Reset maximum of the dependent axis
			((LinearAxis)((LineSeries)(this.chartTabMonitorChart3.Series[0])).DependentRangeAxis).Maximum = null;
		}

		private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selection above 0 maps to read-back index SelectedIndex minus 1. Combo index 8
			// picks saReadBackValues[7]: SetChartSeriesSource(1, 7, true) is called and "Vout [V]"
			// becomes the Y title. The X axis restarts at 0 to uiChart1AxisXRange, the Y maximum
			// is set to 10, and the series length is re-sent. "Off" passes -1 with false and
			// clears the title. A full garbage collection follows every change.
			if (this.cbTabMonitorChart1Selection.SelectedIndex > 0)
			{
				this.device.SetChartSeriesSource(1, (byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), true);
				this.axisTabMonitorChart1AxisX.Minimum = 0;
				this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
				((DisplayAxis)this.axisTabMonitorChart1AxisY).Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;

				//Fixed 10V dependent Value 

				this.axisTabMonitorChart1AxisY.Maximum = 10;
				this.device.SetSeriesLength(1, this.uiChart1AxisXRange);

			}
			else
			{
				this.device.SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
				((DisplayAxis)this.axisTabMonitorChart1AxisY).Title = "";
			}
			GC.Collect();
		}

		/// <summary>
		/// Same handling as chart 1's selection, for chart 2.
		/// </summary>
		private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.cbTabMonitorChart2Selection.SelectedIndex > 0)
			{
				this.device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), true);
				this.axisTabMonitorChart2AxisX.Minimum = 0;
				this.axisTabMonitorChart2AxisX.Maximum = this.uiChart2AxisXRange;
				((DisplayAxis)this.axisTabMonitorChart2AxisY).Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
				//Fixed 10V dependent Value 

				this.axisTabMonitorChart2AxisY.Maximum = 10;
				this.device.SetSeriesLength(2, this.uiChart2AxisXRange);

			}
			else
			{
				this.device.SetChartSeriesSource(2, (short)(this.cbTabMonitorChart2Selection.SelectedIndex - 1), false);
				((DisplayAxis)this.axisTabMonitorChart2AxisY).Title = "";
			}
			GC.Collect();
		}

		/// <summary>
		/// Same handling as chart 1's selection, for chart 3.
		/// </summary>
		private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.cbTabMonitorChart3Selection.SelectedIndex > 0)
			{
				this.device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), true);
				this.axisTabMonitorChart3AxisX.Minimum = 0;
				this.axisTabMonitorChart3AxisX.Maximum = this.uiChart3AxisXRange;
				((DisplayAxis)this.axisTabMonitorChart3AxisY).Title = this.saReadBackValues[(byte)(this.cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
				//Fixed 10V dependent Value 

				this.axisTabMonitorChart3AxisY.Maximum = 10;
				this.device.SetSeriesLength(3, this.uiChart3AxisXRange);

			}
			else
			{
				this.device.SetChartSeriesSource(3, (short)(this.cbTabMonitorChart3Selection.SelectedIndex - 1), false);
				((DisplayAxis)this.axisTabMonitorChart3AxisY).Title = "";
			}
			GC.Collect();
		}

		private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A cleared selection (-1) is ignored. Otherwise the window becomes 60 × minutes: "30"
			// gives 1800 and "60" gives 3600, both within ushort. Maximum moves to Minimum plus
			// the window, so the left edge stays put, and the new length goes to SetSeriesLength.
			if (this.cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
			{
				this.uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart1AxisXRange.SelectedIndex]));
			this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;

			this.device.SetSeriesLength(1, this.uiChart1AxisXRange);
		}
		}

		private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same as chart 1's range handler, for chart 2.
			if (this.cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
			{
				this.uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart2AxisXRange.SelectedIndex]));
			this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + this.uiChart2AxisXRange;

			this.device.SetSeriesLength(2, this.uiChart2AxisXRange);
		}
		}

		private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same as chart 1's range handler, for chart 3.
			if (this.cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
			{
				this.uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[this.cbTabMonitorChart3AxisXRange.SelectedIndex]));
			this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + this.uiChart3AxisXRange;

			this.device.SetSeriesLength(3, this.uiChart3AxisXRange);
		}
		}

		private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			// File.Create makes the chosen file, or empties an existing one, and its handle is
			// closed at once so the file is free when logging starts. A creation error, or a file
			// still missing afterwards, shows a warning and leaves the path box unchanged. The
			// "Opening file..." text goes to the upload log box.
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Open file";

			saveFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

			bool? result = saveFileDialog.ShowDialog();

			this.tbTabUploadStatusLog.AppendText("Opening file...");

			if (result == true)
			{//File was selected

				try
				{
					File.Create(saveFileDialog.FileName).Close();
				}
				catch
				{
					MessageBox.Show("Cannot create log file !", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				if (File.Exists(saveFileDialog.FileName) == false)
				{
					MessageBox.Show("Cannot create log file !", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				this.tbTabInfoLogFile.Text = saveFileDialog.FileName;
			}

		}

		private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
		{
			// The caption holds the state. Enabling requires the path in the box to exist; it then
			// starts CSV logging through device.EnableLog and locks the path box and browse
			// button. Disabling passes false with the same path and unlocks them.
			if (((string)this.btnTabInfoEnableLog.Content) == "Enable Log")
			{
				//check if log file is correctly created
				if (File.Exists(this.tbTabInfoLogFile.Text))
				{
					this.device.EnableLog(true, this.tbTabInfoLogFile.Text, "CSV");
					this.btnTabInfoEnableLog.Content = "Disable Log";
					this.tbTabInfoLogFile.IsEnabled = false;
					this.btnTabInfoEnableLog.ToolTip = "Disable Log To File";
					this.lTabInfoLogEnabled.Content = "Logging enabled...";
					this.btnTabInfoLogFileBrowse.IsEnabled = false;
				}
				else
				{
					MessageBox.Show("Log File does not exist !", "Error",
					MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}
			else
			{
				this.device.EnableLog(false, this.tbTabInfoLogFile.Text, "CSV");
				this.btnTabInfoEnableLog.Content = "Enable Log";
				this.tbTabInfoLogFile.IsEnabled = true;
				this.btnTabInfoEnableLog.ToolTip = "Enable Log To File";
				this.lTabInfoLogEnabled.Content = "Logging disabled...";
				this.btnTabInfoLogFileBrowse.IsEnabled = true;
			}

		}

		private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

	
		private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{

			// ContainerFromElement finds the row container holding the clicked element, so clicks
			// on headers or empty space, which give null or UnsetValue, do nothing. The row edited
			// is SelectedIndex, set by the first click of the double-click. It is cleared
			// afterwards, so the next edit needs a fresh selection. The dialog gets the row's
			// address and its decimal, hex and ASCII texts. On OK, the decimal text goes to
			// UpdateEepromData with the row index.
			var originalSource = sender as System.Windows.Controls.ItemsControl;  // the UI object
			var source = e.OriginalSource as DependencyObject; // the object within the cell that was clicked

			if (source == null || originalSource == null)
				return;

			DependencyObject myDo = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);

			if (myDo == null || myDo == DependencyProperty.UnsetValue)
				return;

			object item = originalSource.ItemContainerGenerator.ItemFromContainer(myDo);

			if (item != null)
			{
				//Always select only line to change value
				if (this.lvTabEepromEepromData.SelectedIndex > -1)
				{
					int row = this.lvTabEepromEepromData.SelectedIndex;
					this.lvTabEepromEepromData.SelectedIndex = -1;

					winEepromDataChange winChngEepromData = new winEepromDataChange
						(this.device.EepromData.EepromContent[row].sAddress,
						this.device.EepromData.EepromContent[row].sValDec,
						this.device.EepromData.EepromContent[row].sValHex,
						this.device.EepromData.EepromContent[row].sValAscii);

					winChngEepromData.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
					winChngEepromData.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

					if (winChngEepromData.ShowDialog() == true)
					{
						// The new value must convert to a byte, 0 to 255; other text shows a warning.
						try
						{
							this.device.UpdateEepromData(Convert.ToByte(winChngEepromData.tbDec.Text), (byte)row);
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

			// Creates, or empties, the chosen file first to check it can be written, and only then
			// lets device.ExportEepromTable fill it. A false result shows the format checklist.
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Save file";

			saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

			bool? result = saveFileDialog.ShowDialog();

			if (result == true)
			{//File was selected

				try
				{
					File.Create(saveFileDialog.FileName).Close();
				}
				catch
				{
					MessageBox.Show("Cannot create eeprom file !", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				if (File.Exists(saveFileDialog.FileName) == false)
				{
					MessageBox.Show("Cannot create eeprom file !", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (this.device.ExportEepromTable(saveFileDialog.FileName))
				{
					MessageBox.Show("Eeprom table has been exported succesfully.", "Info",
						MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					MessageBox.Show("Wrong file format !" + Environment.NewLine +
						" - Check if file is not used by another process" + Environment.NewLine +
						" - Check CSV file format " + Environment.NewLine +
						" - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
						" - Check data in file", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
		{

			// The file must exist, and a second prompt asks before reloading the table.
			// ImportEepromTable's result picks the success message or the format checklist.
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Open file";
			openFileDialog.Filter = "CSV files (*.csv)|*.csv";

			bool? result = openFileDialog.ShowDialog();

			if (result == true)
			{//File was selected
				if (File.Exists(openFileDialog.FileName) == false)
				{
					MessageBox.Show("Cannot read eeprom file !", "Error",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (MessageBox.Show("Do you want to reload eeprom table ?", "Question",
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					if (this.device.ImportEepromTable(openFileDialog.FileName))
					{
						MessageBox.Show("Eeprom table has been imported succesfully.", "Info",
							MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						MessageBox.Show("Wrong file format !" + Environment.NewLine +
							" - Check if file is not used by another process" + Environment.NewLine +
							" - Check CSV file format " + Environment.NewLine +
							" - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
							" - Check data in file", "Error",
							MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}
		}


		/// <summary>
		/// The constructor writes the label text and binds the rectangle's Fill one way to
		/// _sBindingSource, with the bit index as a string converter parameter (62 becomes "62").
		/// _bLogicInverted set to true selects StatusToColorInverted, and false selects
		/// StatusToColor. The binding has no Source, so it resolves against the DataContext the
		/// rectangle inherits from the tab control.
		/// </summary>
		private struct StatusBit
		{
			public System.Windows.Shapes.Rectangle recBit;
			public Label lBit;
			public Binding bind;

			public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted,
			string _sBindingSource, byte _bBitIdx)
			{
				this.recBit = _recBit;
				this.lBit = _lBit;
				this.lBit.Content = _sLabel;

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
				this.bind.Mode = BindingMode.OneWay;
				this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

				_recBit.SetBinding(Shape.FillProperty, this.bind);
			}
		}


		/// <summary>
		/// Binds the TextBox's Text one way to _sBindingSource on the inherited DataContext and
		/// shows _sLabel beside it. sLabel is kept for chart Y-axis titles, and sValueName for the
		/// chart selection lists.
		/// </summary>
		private struct ReadBackValue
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

				_tbVal.SetBinding(System.Windows.Controls.TextBox.TextProperty, this.bind);
			}
		}

		/// <summary>
		/// tbValue holds the text the write handlers convert and send. The default is written into
		/// tbDefaultValue at construction, while the write-default handler sends uiDefaultValue
		/// itself.
		/// </summary>
		public struct CalibrationVal
		{
			public TextBox tbValue;
			public TextBox tbDefaultValue;
			public Label lValue;
			public ushort uiDefaultValue;

			public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue,
				Label _lValue, string _sLabel)
			{
				this.tbValue = _tbValue;
				this.tbDefaultValue = _tbDefaultValue;
				this.lValue = _lValue;
				this.lValue.Content = _sLabel;
				this.uiDefaultValue = _uiDefaultValue;

				this.tbDefaultValue.Text = this.uiDefaultValue.ToString();

			}

		}
	}
}
