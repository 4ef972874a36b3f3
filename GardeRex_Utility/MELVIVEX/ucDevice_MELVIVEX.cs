using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Interop;	//important !!
using System.Windows.Threading;
using System.Runtime.InteropServices;


using System.IO;


using System.Threading;
using System.Timers;
using Microsoft.Win32;

using GardeRex_Devices;

using Microsoft.Win32.SafeHandles;

using MelroLio;

using System.Reflection;
using System.Diagnostics;

using GardeRex_MonitorControl;
using System.Net.NetworkInformation;
using WPFDL;

using MyDeviceManager;

using WPFOTEDiagnosticLogger;
using GardeRex_Utility.Properties;
namespace GardeRex_Utility.MELVIVEX
{
	/// <summary>
	/// Interaction logic for ucDevice_MELVIVEX.xaml
	/// </summary>
	public partial class ucDevice_MELVIVEX : UserControl
	{
		#region VARIABLES		
		/// <summary>
		/// The device that every handler works on. Only the four-argument constructor assigns it.
		/// Initialize, the Loaded handler and the event handlers all dereference it without a null
		/// check.
		/// </summary>
		public Device_MELVIVEX device;
        /// <summary>
        /// Chart window length in seconds, set to 60 times the chosen entry of sAxisXRangeInMinutes
        /// when a range is picked, so "10" gives 600. It sizes the X axis and is passed to
        /// device.SetSeriesLength for chart 1, and the next two fields do the same for charts 2 and
        /// 3. It stays 0 until its range combo box gets a selection.
        /// </summary>
        public ushort uiChart1AxisXRange;  //visible interval in seconds
        public ushort uiChart2AxisXRange;  //visible interval in seconds
        public ushort uiChart3AxisXRange;  //visible interval in seconds


        /// <summary>
        /// These flags fill the fourth and fifth StatusBit arguments: the fourth selects inverted
        /// logic, and the fifth selects a fault bit over an on/off bit. STATUS_INVERTED and
        /// STATUS_FAULT are both true, and STATUS_NOT_INVERTED and STATUS_ONOFF are both false. A
        /// swapped pair of arguments therefore still compiles and only changes which colour
        /// converter is picked.
        /// </summary>
        private const bool STATUS_INVERTED = true;
		private const bool STATUS_FAULT = true;

		//order from LSB to MSB ONLY for on/OFF bits
		private const bool STATUS_NOT_INVERTED = false;
		private const bool STATUS_ONOFF = false;
		
		/// <summary>
		/// Sixteen debug-tab indicators for bits 0 to 15 of uiShutdownWord, built in the Loaded
		/// handler. Bits 0 to 8 use on/off colouring, and bits 9 to 15 use inverted fault
		/// colouring. Constructing each element binds its rectangle, and nothing else in this class
		/// reads the array.
		/// </summary>
		StatusBit[] saDebugStatusBits;
		/// <summary>
		/// Sixteen monitor-tab indicators for the same uiShutdownWord bits, each with its own label
		/// and flags. Bits 0 to 7 are on/off and bits 8 to 15 are inverted fault bits. Editing an
		/// entry here leaves the debug tab's entry for the same bit unchanged.
		/// </summary>
		StatusBit[] saStatusBits;
		/// <summary>
		/// Twelve monitor-tab indicators on uiErrorIndicator1, where rectangle numbers and bit
		/// indexes differ. Rectangles 0 to 3 show bits 0 to 3 and rectangles 4 to 11 show bits 8 to
		/// 15, so bits 4 to 7 have no indicator.
		/// </summary>
		StatusBit[] saErrorBits;
		StatusBit[] saWarningBits;
		/// <summary>
		/// Entries follow device.saMonitorReadBackValues indexes 0 to 11, not the text box numbers:
		/// positions 8 and 9 use boxes 11 and 12, and positions 10 and 11 use boxes 9 and 10.
		/// Position i is chart combo box item i + 1 and the value index passed to
		/// SetChartSeriesSource, so reordering this array changes what the charts plot.
		/// </summary>
		private ReadBackValue[] saReadBackValues;
		
		/// <summary>
		/// Sixteen calibration constants. The array position is the constant index sent by the
		/// write-all and write-default handlers, and it matches the digit in each single-write
		/// handler's name.
		/// </summary>
		public CalibrationVal[] saCalibrationVals;

		/// <summary>
		/// Holds the calibration tab's single indicator, bound to uiaDebugStatusWords with "62" as
		/// the converter parameter instead of a 0 to 15 bit index.
		/// </summary>
		StatusBit[] saCalibrationStatusBits;
		
        /// <summary>
        /// Chart window choices in minutes. Each entry is parsed with Convert.ToUInt16, so it must
        /// stay a plain integer, and is multiplied by 60 into a ushort, so an entry above 1092
        /// would wrap past 65535 seconds. The range combo box items follow this order, and the
        /// handlers index this array by SelectedIndex.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30" ,"60"};

        #endregion

		/// <summary>
		/// Leaves device null, so Initialize and the Loaded handler, which dereference it, need the
		/// four-argument constructor.
		/// </summary>
		public ucDevice_MELVIVEX()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only devTCP is stored, and the address shown in the info tab is taken from
		/// device.bDevAddr.
		/// </summary>
		public ucDevice_MELVIVEX(Device_MELVIVEX devTCP, string sDevName, byte bDevId, byte bDevAddress)
		{
			InitializeComponent();
            device = devTCP;
			tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
		}

		/// <summary>
		/// Connects the control to the device. The DataContext set here is what the property paths
		/// of every binding built later in the Loaded handler resolve against. Series 0 of charts 1
		/// to 3 takes its items from device.saChartSeries[0] to [2], so chart number n uses array
		/// slot n − 1, while SetChartSeriesSource and SetSeriesLength take the chart number itself.
		/// </summary>
		public void Initialize()
		{

			tcDeviceControlTabs.DataContext = device.DevReadBackData;

			//ENGINEERING
			tabiInfo.Visibility = Visibility.Collapsed;
			// Collapsing these tab headers hides them from the user, but code can still select
			// them by index, as SelectTab and the last steps of this method do.
			tabiMonitor.Visibility = Visibility.Collapsed;
			tabiDebug.Visibility = Visibility.Collapsed;
			tabiEEPROM.Visibility = Visibility.Collapsed;
			tabiCalibration.Visibility = Visibility.Collapsed;
			tabiUpload.Visibility = Visibility.Collapsed;			
			tcDeviceControlTabs.Background = null;

            //initiate chart series source
            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;

            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;

            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

			// A TabControl presents only the selected tab's content, so stepping SelectedIndex
			// from 0 to 5 shows each of these tabs once before tab 0 is left selected.
			tcDeviceControlTabs.SelectedIndex = 0;
			tcDeviceControlTabs.SelectedIndex = 1;
			tcDeviceControlTabs.SelectedIndex = 2;
			tcDeviceControlTabs.SelectedIndex = 3;
			tcDeviceControlTabs.SelectedIndex = 4;
			tcDeviceControlTabs.SelectedIndex = 5;
			tcDeviceControlTabs.SelectedIndex = 0;
		}


		/// <summary>
		/// Loaded can be raised again when the control re-enters the visual tree. The Items.Count
		/// checks keep the combo boxes from being filled twice. Initialize and the helper arrays
		/// are rebuilt on every pass, and SetBinding on a rectangle or text box replaces its
		/// earlier binding.
		/// </summary>
		void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();
			// Turns the device picture from the project resources into a BitmapImage through
			// Device_Template.ReturnImage for the info tab.
			BitmapImage BipmapDevice = Device_Template.ReturnImage(GardeRex_Utility.Properties.Resources.dev_melvivex);
			imgTabInfoDeviceImage.Source = BipmapDevice;

			//UPDATE READ INTERVAL
			if (cbTabMonitorReadInterval.Items.Count == 0)
			for (int i = 0; i < device.GetReadIntervals.Length; i++)
			{
				// Items are added exactly as device.GetReadIntervals returns them, and the
				// interval handlers turn SelectedItem back into a number with Convert.ToUInt16, so
				// every entry must convert. Setting index 0 raises SelectionChanged only on the
				// first pass, because later passes set the same index. At that moment the debug
				// box is still empty and the chart windows are still 0.
				cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
				cbTabMonitorReadInterval.SelectedIndex = 0;
			}

			if (cbTabDebugReadInterval.Items.Count == 0)
			for (int i = 0; i < device.GetReadIntervals.Length; i++)
			{
				// This box is filled after the monitor box, so any mirroring into it during the
				// loop above finds no matching item and leaves it without a selection.
				cbTabDebugReadInterval.Items.Add(device.GetReadIntervals[i]);
				cbTabDebugReadInterval.SelectedIndex = 0;
			}

			//construct status bits on debug page
			saDebugStatusBits = new StatusBit[]
		   {
				new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0,   					"CW Switch " 	         ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 0),
				new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1, 						"CCW Switch "       	 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 1),
				new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2,						"Enable Motor"    		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 2),
				new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3,						"CW read"      	 		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 3),
				new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4, 						"CCW read"       	 	 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 4),
				new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5, 						"Contactor"      		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 5),

				new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6,  						"Joystick1"       		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 6),
				new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7,  						"Joystick2"       		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 7),

				new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8, 						"Fan FailFail "   	     ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 8),
				new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9, 						"Input UV "   	 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 9),
				new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10,  					"Output OV"      	 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 10),
				new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11,  					"Motor OC"       	 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 11),
				new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12,  					"Switch Error"       ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 12),
				new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13,    					"Driver OTP"  		 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 13),
				new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14,  					"Motor OTP"       	 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 14),
				new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15,  					"Fail"       	     ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 15)
			
		   };

			//construct status bits for monitor page
			saStatusBits = new StatusBit[]
		   {
				new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0,                   "CW Switch " 	         ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 0),
				new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1, 					"CCW Switch "       	 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 1),
				new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2,					"Enable Motor"    		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 2),
				new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3,					"CW read"      	 		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 3),
				new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4, 					"CCW read"       	 	 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 4),
				new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5, 					"Contactor"      	     ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 5),

				new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6,  					"Joystick1"       		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 6),
				new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7,  					"Joystick2"       		 ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiShutdownWord", 7),

				new StatusBit(recTabMonitorStatusBit8, lTabMonitorStatusBit8, 					"Fan Fail " 	         ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 8),
				new StatusBit(recTabMonitorStatusBit9, lTabMonitorStatusBit9, 					"Motor OTP"  	         ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 9),
				new StatusBit(recTabMonitorStatusBit10, lTabMonitorStatusBit10,  				"Driver OVP"      	     ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 10),
				new StatusBit(recTabMonitorStatusBit11, lTabMonitorStatusBit11,  				"Switch Error"       	 ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 11),
				new StatusBit(recTabMonitorStatusBit12, lTabMonitorStatusBit12,  				"Motor OC"       	     ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 12),
				new StatusBit(recTabMonitorStatusBit13, lTabMonitorStatusBit13,                 "Input OV" 	         ,   STATUS_INVERTED,   	STATUS_FAULT, 	"uiShutdownWord", 13),
				new StatusBit(recTabMonitorStatusBit14, lTabMonitorStatusBit14, 				"Input UV"   	 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 14),
				new StatusBit(recTabMonitorStatusBit15, lTabMonitorStatusBit15,					"Fail"     ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiShutdownWord", 15),
		   };

			//construct error bits on monitor page
			saErrorBits = new StatusBit[]
		   {
				new StatusBit(recTabMonitorErrorBit0, lTabMonitorErrorBit0,   					"Termistor Fault" 	         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 0),
				new StatusBit(recTabMonitorErrorBit1, lTabMonitorErrorBit1, 					"Motor Stator Missing"       ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 1),
				new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2,						"Fan Fail1"    		         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 2),
				new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3,						"Fan Fail2"      	 		 ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 3),
				
				new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4,   					"Joystick1 Fault" 	         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 8),
				new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5, 					"Joystick2 Fault "           ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 9),

				new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6,  					"Tamb OT"       		         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 10),
				new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7,  					"Ths OT"       		         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 11),

				new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8, 					"Tpin OT" 	         ,   STATUS_INVERTED,   STATUS_FAULT, 	"uiErrorIndicator1", 12),
				new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9,  					"Comparator SC"    		 ,   STATUS_INVERTED,    STATUS_FAULT, 	"uiErrorIndicator1", 13),
				new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10,  					"I2C Fault"       		 ,   STATUS_INVERTED,    STATUS_FAULT, 	"uiErrorIndicator1", 14),
				new StatusBit(recTabMonitorErrorBit11, lTabMonitorErrorBit11,  					"Eeprom CRC Fault"       		 ,   STATUS_INVERTED,    STATUS_FAULT, 	"uiErrorIndicator1", 15)
		   };


		   

			//construct calibration default values
			saCalibrationVals = new CalibrationVal[]
		   {
				new CalibrationVal(tbTabCalibrationCalibValDefault0,   	32768	, tbTabCalibrationCalibVal0,  	lTabCalibrationCalibVal0 		, "Vin L12 Gain" 	        ),
				new CalibrationVal(tbTabCalibrationCalibValDefault1 , 	32768	, tbTabCalibrationCalibVal1, 	lTabCalibrationCalibVal1		, "Vin L23 Gain"			),
				new CalibrationVal(tbTabCalibrationCalibValDefault2, 	32768	, tbTabCalibrationCalibVal2,	lTabCalibrationCalibVal2		, "Vin L31 Gain"			),
				new CalibrationVal(tbTabCalibrationCalibValDefault3, 	600 	, tbTabCalibrationCalibVal3,  	lTabCalibrationCalibVal3 		, "Pwm Iprim"				),
				new CalibrationVal(tbTabCalibrationCalibValDefault4,   	32768	, tbTabCalibrationCalibVal4,  	lTabCalibrationCalibVal4 		, "Vout Set Gain1"			),
				new CalibrationVal(tbTabCalibrationCalibValDefault5,   	0		, tbTabCalibrationCalibVal5,  	lTabCalibrationCalibVal5 		, "Vout Set Offset1"		),
				new CalibrationVal(tbTabCalibrationCalibValDefault6, 	32768	, tbTabCalibrationCalibVal6,	lTabCalibrationCalibVal6		, "Vint Gain"	   			),
				new CalibrationVal(tbTabCalibrationCalibValDefault7, 	0		, tbTabCalibrationCalibVal7,	lTabCalibrationCalibVal7		, "Vint Offset"				),
				new CalibrationVal(tbTabCalibrationCalibValDefault8, 	32768	, tbTabCalibrationCalibVal8, 	lTabCalibrationCalibVal8		, "Vout Gain"	            ),
				new CalibrationVal(tbTabCalibrationCalibValDefault9, 	0		, tbTabCalibrationCalibVal9,	lTabCalibrationCalibVal9		, "Vout Offset" 			),
				new CalibrationVal(tbTabCalibrationCalibValDefault10,	32768	, tbTabCalibrationCalibVal10, 	lTabCalibrationCalibVal10		, "Iout Gain" 				),
				new CalibrationVal(tbTabCalibrationCalibValDefault11,	0		, tbTabCalibrationCalibVal11, 	lTabCalibrationCalibVal11		, "Iout Offset" 			),
				new CalibrationVal(tbTabCalibrationCalibValDefault12,   2500	, tbTabCalibrationCalibVal12,  	lTabCalibrationCalibVal12 		, "Iout PWM" 				),
				new CalibrationVal(tbTabCalibrationCalibValDefault13, 	50000	, tbTabCalibrationCalibVal13,	lTabCalibrationCalibVal13		, "Vout PWM"    			),
				new CalibrationVal(tbTabCalibrationCalibValDefault14, 	32768	, tbTabCalibrationCalibVal14, 	lTabCalibrationCalibVal14		, "Vout Set Gain2"  		),
				new CalibrationVal(tbTabCalibrationCalibValDefault15, 	0		, tbTabCalibrationCalibVal15, 	lTabCalibrationCalibVal15		, "Vout Set Offset2" 		)
		   };


			//construct status bits for calibration page
			saCalibrationStatusBits = new StatusBit[]
		   {
				new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0,     		"Calibr Mode Enabled"  	     ,   STATUS_NOT_INVERTED,   STATUS_ONOFF, 	"uiaDebugStatusWords", 62),             
		   };	

		   

			//construct read back values for monitor page
			saReadBackValues = new ReadBackValue[]
		   {
				new ReadBackValue( tbTabMonitorVal1,  lTabMonitorVal1   ,  "Vout [V]"  	         ,  "uiVout"	, device.saMonitorReadBackValues[0].sValName  ),
				new ReadBackValue( tbTabMonitorVal2,  lTabMonitorVal2   ,  "Iout [A]"  	         ,  "uiIout"	, device.saMonitorReadBackValues[1].sValName  ),
				new ReadBackValue( tbTabMonitorVal3,  lTabMonitorVal3   ,  "Vin [V]"  	         ,  "uiVin"		, device.saMonitorReadBackValues[2].sValName  ),
				new ReadBackValue( tbTabMonitorVal4,  lTabMonitorVal4   ,  "Vmtr [V]"  	         ,  "uiVmtr"	, device.saMonitorReadBackValues[3].sValName  ),
				new ReadBackValue( tbTabMonitorVal5,  lTabMonitorVal5   ,  "Tamb [degC]"  	     ,  "uiTamb"	, device.saMonitorReadBackValues[4].sValName  ), 
				new ReadBackValue( tbTabMonitorVal6,  lTabMonitorVal6   ,  "Ths [degC]"  	     ,  "uiThs"		, device.saMonitorReadBackValues[5].sValName  ), 
				new ReadBackValue( tbTabMonitorVal7,  lTabMonitorVal7   ,  "Tmtr [degC]"  	     ,  "uiTmtr"	, device.saMonitorReadBackValues[6].sValName  ), 	
				new ReadBackValue( tbTabMonitorVal8,  lTabMonitorVal8   ,  "Tint [degC]"  	     ,  "uiTint"	, device.saMonitorReadBackValues[7].sValName  ),

				new ReadBackValue( tbTabMonitorVal11, lTabMonitorVal11  ,  "Jstc1[bit]"  	     ,  "uiVjstc1"	, device.saMonitorReadBackValues[8].sValName  ),  
				new ReadBackValue( tbTabMonitorVal12, lTabMonitorVal12  ,  "Jstc2[bit]"  	     ,  "uiVjstc2"	, device.saMonitorReadBackValues[9].sValName  ),
				new ReadBackValue( tbTabMonitorVal9,  lTabMonitorVal9   ,  "Fan1 [rps]"  	     ,  "uiFanSpeedRpm1"	, device.saMonitorReadBackValues[10].sValName  ),
				new ReadBackValue( tbTabMonitorVal10, lTabMonitorVal10  ,  "Fan2 [rps]"  	     ,  "uiFanSpeedRpm2"	, device.saMonitorReadBackValues[11].sValName  ) 
				
		   };
			
			//construct x axis possible range values
		   if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
				{
					// Item text is the minute value plus " min". The range handlers read the
					// number from sAxisXRangeInMinutes by SelectedIndex, not from this text.
					for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
					{
						cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
					}

					// Index 1 is "10 min", which the range handler turns into a 600-second window
					// for chart 1.
					cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
				}

            //construct x axis possible range values
		   if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
				{
					for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
					{
						cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
					}

					// Chart 2 gets the same 10-minute default.
					cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
				}

            //construct x axis possible range values
		   if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
				{
					for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++)
					{
						cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min");
					}

					cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
				}

		   // Item 0 is "Off" and item i + 1 is saReadBackValues[i].sValueName, so the selection
		   // handlers subtract one to get the value index, and index 0 switches that chart's
		   // series off.
		   if (cbTabMonitorChart1Selection.Items.Count == 0)
		   {
			   cbTabMonitorChart1Selection.Items.Add("Off");
			   for (int i = 0; i < saReadBackValues.Length; i++)
			   {
				   cbTabMonitorChart1Selection.Items.Add(this.saReadBackValues[i].sValueName);
			   }
			   // Starting on "Off" means no chart plots until the user picks a value.
			   cbTabMonitorChart1Selection.SelectedIndex = 0;

		   }

		   if (cbTabMonitorChart2Selection.Items.Count == 0)
		   {
			   cbTabMonitorChart2Selection.Items.Add("Off");
			   for (int i = 0; i < saReadBackValues.Length; i++)
			   {
				   cbTabMonitorChart2Selection.Items.Add(this.saReadBackValues[i].sValueName);
			   }
			   cbTabMonitorChart2Selection.SelectedIndex = 0;

		   }

		   if (cbTabMonitorChart3Selection.Items.Count == 0)
		   {
			   cbTabMonitorChart3Selection.Items.Add("Off");
			   for (int i = 0; i < saReadBackValues.Length; i++)
			   {
				   cbTabMonitorChart3Selection.Items.Add(this.saReadBackValues[i].sValueName);
			   }
			   cbTabMonitorChart3Selection.SelectedIndex = 0;
		   }

			//save device infromation
			tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

			device.UpdateReadInterval();

			//show possible interface options
			cbTabInfoInputInterface.ItemsSource = device.sCommunicationIterface;
			// The write-settings handler sends the selected index as a number, so each entry's
			// position in these device arrays is the value that gets written.
			cbTabInfoInputInterface.SelectedIndex = 0;

			//show possible CAN speeds
			cbTabInfoCANBusSpeedSet.ItemsSource = device.sCommunicationCANSpeed;
			cbTabInfoCANBusSpeedSet.SelectedIndex = 0;

			//CONFIG REGISTER
			//show possible temperature sensor settings
			cbTabInfoConfTempSensor.ItemsSource = device.sConfTempSensor;
			// Preselects the last entry, for example index 2 for a three-entry array. An empty
			// array gives -1 and no selection, and the write-config handler then throws a
			// NullReferenceException in SelectedValue.ToString().
			cbTabInfoConfTempSensor.SelectedIndex = (device.sConfTempSensor.Length) - 1;

			cbTabInfoConfPwmLineFreq.ItemsSource = device.sConfPwmLineFreq;
			// The PWM line frequency list uses the same last-entry default.
			cbTabInfoConfPwmLineFreq.SelectedIndex = (device.sConfPwmLineFreq.Length) - 1;


			//EEPROM CONFIGURATION
			cbTabEepromEnableStatorVoltage.ItemsSource = device.sConf2EnableStatorMissingError;
			// The three configuration-2 lists start at their first entry, and the write handler
			// sends their displayed Text rather than an index.
			cbTabEepromEnableStatorVoltage.SelectedIndex = 0;

			cbTabEepromLogicVoltageSourceSelection.ItemsSource = device.sConf2LogicVoltageSourceSelection;
			cbTabEepromLogicVoltageSourceSelection.SelectedIndex = 0;

			cbTabEepromJoystickEnableInputBehaviour.ItemsSource = device.sConf2JoystickEnableInputBehaviour;
			cbTabEepromJoystickEnableInputBehaviour.SelectedIndex = 0;


		}

		/// <summary>
		/// Matches the System.Timers Elapsed signature. Assigning Fill directly gives the rectangle
		/// a local value, which removes the OneWay binding that StatusBit placed on it.
		/// </summary>
		void TimerTick(object sender, ElapsedEventArgs e)
		{
			recTabDebugStatusBit0.Fill = Brushes.Red;
		}


		private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
		{
			device.ReadFWrevision();
		}


		private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Convert.ToByte throws on empty text, non-digits or values above 255, and the empty
			// catch ignores the error. While the user types "300", the device gets 3, then 30, and
			// keeps 30 when the third keystroke fails.
			try
			{
				device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
			}
			catch
			{
			}
		}


		/// <summary>
		/// Chooses the CSV log path. Creating the file right away turns a path that cannot be
		/// written into the error message below, and the path is kept only after File.Exists
		/// confirms the file.
		/// </summary>
		private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			// Create SaveFileDialog 
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

			// Set filter for file extension 
			dlg.Title = "Open file";
			dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

			// Display SaveFileDialog by calling ShowDialog method 
			Nullable<bool> result = dlg.ShowDialog();

			//SHOW MESSAGE OK
			tbTabUploadStatusLog.AppendText("Opening file...");

			// Get the selected file name and display in a TextBox 
			if (result == true)
			{
				try
				{
					// File.Create replaces an existing file with an empty one, so choosing an
					// existing log discards its contents. Close releases the handle at once so the
					// file is not left open.
					File.Create(dlg.FileName).Close();
				}
				catch
				{
					MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				if (!File.Exists(dlg.FileName))
				{
					MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				else
				{
					tbTabInfoLogFile.Text = dlg.FileName;				 	
				}
			}
		}


		private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
		{
			// The button caption holds the logging state, and "Enable Log" means logging is off.
			// Logging starts only for a file that exists, and while it runs the path box and
			// browse button are disabled so the path cannot be edited.
			if ((string)btnTabInfoEnableLog.Content == "Enable Log")
			{
				if (File.Exists(tbTabInfoLogFile.Text))
				{
					// EnableLog is always told "CSV", whatever extension was chosen in the browse
					// dialog.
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
				device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");

				btnTabInfoEnableLog.Content = "Enable Log";
				tbTabInfoLogFile.IsEnabled = true;
				btnTabInfoEnableLog.ToolTip = "Enable Log To File";
				lTabInfoLogEnabled.Content = "Logging disabled...";
				btnTabInfoLogFileBrowse.IsEnabled = true;
			}
		}


		private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
		{
			// Sends the raw SelectedIndex values, and with nothing selected, -1 cast to ushort
			// becomes 65535. The third argument is fixed at 0.
			device.WriteSettings((ushort)cbTabInfoInputInterface.SelectedIndex, (ushort)cbTabInfoCANBusSpeedSet.SelectedIndex, 0);
		}
		
		
		private void btnTabInfoWriteConfig_Click(object sender, RoutedEventArgs e)
		{
			// WriteConfig receives these nine strings in this order. The temperature sensor and
			// PWM frequency entries come from the combo boxes' selected values, which must exist.
			string[] saValues = new string[9] { tbtabInfoConfTimoutAlarm.Text, 
													tbtabInfoConfAccelerationRamp.Text,
													tbtabInfoConfDecelrationRamp.Text,
													tbtabInfoConfStopInversionTime.Text, 
													cbTabInfoConfTempSensor.SelectedValue.ToString(), 
													tbtabInfoConfMaxMotorTemp.Text,
													tbtabInfoConfJoystickTimeout.Text,
													cbTabInfoConfPwmLineFreq.SelectedValue.ToString(),
													tbtabInfoConfPwmLineDuty.Text
													};				
		
			device.WriteConfig(saValues);

		}
		
		
		private void btnTabInfoReadConfig_Click(object sender, RoutedEventArgs e)
		{
			device.ReadConfig();
		}
		
		
		private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
		{
			device.ReadSettings();
		}
		
		/// <summary>
		/// Loads a hex file for the upload handler. A new Bootloader_MELVIVEX replaces
		/// device.Bootloader only when the dialog returns true, and it stays assigned even if
		/// OpenHexFile reports a failure. "Opening file..." is appended to the upload log even when
		/// the dialog is cancelled.
		/// </summary>
		private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
		{
			// Create OpenFileDialog 
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

			// Set filter for file extension 
			dlg.Title = "Open file";
			dlg.Multiselect = false;
			dlg.CheckFileExists = true;
			dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";

			// Display OpenFileDialog by calling ShowDialog method 
			Nullable<bool> result = dlg.ShowDialog();
   
			//SHOW MESSAGE OK
			tbTabUploadStatusLog.AppendText("Opening file...");

			// The flag is cleared just before the test below, so that test depends only on the
			// dialog result.
			device.bBroadCastEnabled = false;

			// Get the selected file name and display in a TextBox 
			if ((result == true) && (!device.bBroadCastEnabled))
			{
				device.Bootloader = new Bootloader_MELVIVEX();

				//SHOW MESSAGE OK
				tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
				tbTabUploadStatusLog.AppendText("  " + dlg.FileName + System.Environment.NewLine); 
				tbTabUploadStatusLog.AppendText(System.Environment.NewLine);

				//SHOW MESSAGE OK
				tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");


				// On success, OpenHexFile's text output is appended to the upload log and the path
				// is shown in the browse box.
				string sHexFileLog;
				// Open document 
				if (device.Bootloader.OpenHexFile(dlg.FileName, out sHexFileLog))
				{
					tbTabUploadBrowse.Text = dlg.FileName;
					tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + System.Environment.NewLine);
					tbTabUploadStatusLog.AppendText(sHexFileLog);
				}
				else
				{
					tbTabUploadStatusLog.AppendText(Messages.sStatusFail + System.Environment.NewLine);

					MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}
		
		
		
		
		/// <summary>
		/// Uploads the file loaded by the browse handler. This handler creates no bootloader, so
		/// device.Bootloader must be the instance OpenHexFile filled. Every device in
		/// DeviceManager.DevList stops communicating, then only this device is re-enabled and given
		/// the log box, progress bar and break button before StartFWUpload runs with mode 0.
		/// </summary>
		private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to update firmware. " + System.Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{

			   //STOP ALL COMMUNICATION ON DISPLAYS
			   for (int i = 0; i < DeviceManager.DevList.Count; i++)
			   {
					// ResetTxBuffer is static and is called once for each listed device, so with
					// an empty DevList it is not called at all.
					DeviceManager.DevList[i].StopCommunication();
					GardeRex_Devices.SerialCom_MELVIVEX.ResetTxBuffer();
			   }
					// Thread.Sleep blocks the UI thread for 100 ms between stopping all devices
					// and re-enabling this one.
					Thread.Sleep(100);

											device.EnableCommunication();

						device.bBroadCastEnabled = false;

						if (!device.bBroadCastEnabled)
						{
							device.Bootloader.tbLog = tbTabUploadStatusLog;
							device.Bootloader.pbarLog = pbarTabUploadProgress; 
							device.Bootloader.btnBreakUpload = btnBreakUpload;

							device.Bootloader.StartFWUpload(device.bDevAddr, (byte)0);//0 for fw upload 
						}

			}
		}
		
		
		private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
		{
			tbTabUploadStatusLog.Clear();
		}
		
		
		/// <summary>
		/// Asks the current bootloader to stop when the broadcast flag is clear, then clears the
		/// flag in either case.
		/// </summary>
		private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
		{
			if (!device.bBroadCastEnabled)
			{
				device.Bootloader.BreakUpload();
			}

			device.bBroadCastEnabled = false;
		}

		
		

		/// <summary>
		/// Follows the same stop, wait and re-enable sequence as the upload handler. It builds a
		/// new Bootloader_MELVIVEX, so no file from the browse handler is involved, and starts it
		/// with mode 2.
		/// </summary>
		private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{

			   //STOP ALL COMMUNICATION ON DISPLAYS
			   for (int i = 0; i < DeviceManager.DevList.Count; i++)
			   {
					DeviceManager.DevList[i].StopCommunication();
					GardeRex_Devices.SerialCom_MELVIVEX.ResetTxBuffer();
			   }
					Thread.Sleep(100);

					device.EnableCommunication();

					device.Bootloader = new Bootloader_MELVIVEX();
						device.bBroadCastEnabled = false;

							device.Bootloader.tbLog = tbTabUploadStatusLog;
							device.Bootloader.pbarLog = pbarTabUploadProgress; 
							device.Bootloader.btnBreakUpload = btnBreakUpload;

							device.Bootloader.StartFWUpload(device.bDevAddr, (byte)2);

			}
		}
		
		
		/// <summary>
		/// Same sequence as the restore handler, with a new bootloader started with mode 1.
		/// </summary>
		private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{

			   //STOP ALL COMMUNICATION ON DISPLAYS
			   for (int i = 0; i < DeviceManager.DevList.Count; i++)
			   {
					DeviceManager.DevList[i].StopCommunication();
					GardeRex_Devices.SerialCom_MELVIVEX.ResetTxBuffer();
			   }
					Thread.Sleep(100);

					device.EnableCommunication();

					device.Bootloader = new Bootloader_MELVIVEX();
						device.bBroadCastEnabled = false;

							device.Bootloader.tbLog = tbTabUploadStatusLog;
							device.Bootloader.pbarLog = pbarTabUploadProgress; 
							device.Bootloader.btnBreakUpload = btnBreakUpload;

							device.Bootloader.StartFWUpload(device.bDevAddr, (byte)1);

			}
		}


		/// <summary>
		/// Same sequence again with mode 3. Unlike the other three, this handler asks for no
		/// confirmation.
		/// </summary>
		private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
		{	 
		   //STOP ALL COMMUNICATION ON DISPLAYS
		   for (int i = 0; i < DeviceManager.DevList.Count; i++)
		   {
				DeviceManager.DevList[i].StopCommunication();
				GardeRex_Devices.SerialCom_MELVIVEX.ResetTxBuffer();
		   }
				Thread.Sleep(100);

										 device.EnableCommunication();

					device.Bootloader = new Bootloader_MELVIVEX();
						device.bBroadCastEnabled = false;

						device.Bootloader.tbLog = tbTabUploadStatusLog;
						device.Bootloader.pbarLog = pbarTabUploadProgress; 
						device.Bootloader.btnBreakUpload = btnBreakUpload;

						device.Bootloader.StartFWUpload(device.bDevAddr, (byte)3);

		}
		
		
		
		private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
		{
			device.ReadAllCalibrationData();
		}
		
		
		
		private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
		{
//just write corresponding textbox value
			{
				// Convert.ToUInt16 throws on empty text, non-numeric text or values above
				// 65535. All values are converted first, so a bad entry writes nothing.
				UInt16[] uiaVals = new UInt16[saCalibrationVals.Length];
				try
				{
					for (int i = 0; i < saCalibrationVals.Length; i++ )
						uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
				}
				catch
				{
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				// Sends the constants in array order: index i, cast to UInt16, with the value
				// converted from saCalibrationVals[i].
				for (int i = 0; i < saCalibrationVals.Length; i++ )
				{
					device.WriteCalibrationConst((UInt16)i, uiaVals[i]);
				}
			} 
		}
		
		
		private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
		{
			device.WriteCalibrationConstToEeprom();
		}
		
		
		/// <summary>
		/// uiDefaultValue is already a ushort, so the conversion cannot throw, and each default is
		/// sent with its array index as the constant number.
		/// </summary>
		private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
		{
//just write corresponding default value
			{
				for (int i = 0; i < saCalibrationVals.Length; i++ )
				{
					device.WriteCalibrationConstDefault((UInt16)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue ));
				}
			} 
		}
		
		
		private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
		{
			if (device.EnableCalibrationMode())
			{
				//CALIBRATION MODE IS ENABLED, CHANGE BUTTON CONTENT: DISABLE CALIBRATION MODE.
				btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
			}
			else
			{
				//CALIBRATION MODE IS DISABLED, CHANGE BUTTON CONTENT: ENABLE CALIBRATION MODE
				btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
			}
		}
		
		private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
		{
		}
		
		/// <summary>
		/// Writes constant 0 only. Convert.ToUInt16 throws on empty text, non-numbers and values
		/// above 65535, and the catch shows the invalid-value message without sending anything. The
		/// fifteen handlers below repeat this for indexes 1 to 15.
		/// </summary>
		private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		
		private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
		{
			device.ClearEeprom();
		}
		
		
		/// <summary>
		/// A false return from SetPwmDuty and an exception show the same message. IsChecked is a
		/// bool?, so the (bool) cast throws if the check box is ever indeterminate, and that
		/// exception is caught here too.
		/// </summary>
		private void btnTabMonitorSetPwm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!device.SetPwmDuty(Convert.ToUInt16(tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		
		
		private void btnTabMonitorEnable_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				bool bEnable;

				// EnableOutput reports success through its return value and the state to display
				// through bEnable, which picks the caption. On failure the caption is left as it
				// was.
				if (!device.EnableOutput(Convert.ToUInt16(tbTabMonitorPwmDuty.Text), (bool)cbTabmonitorReversePolarity.IsChecked, out bEnable))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
				else
				{
					if (bEnable)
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
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}		
		
		
		
		/// <summary>
		/// Moving the monitor slider updates both tabs and sends the duty immediately. The (UInt16)
		/// cast drops the fraction for the text box, so 123.7 shows as 123. Setting the debug
		/// slider raises its ValueChanged, whose handler sets this slider to the value it already
		/// has; that raises nothing more, so the mirroring stops after one round.
		/// </summary>
		private void sliderTabMonitorSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				tbTabMonitorPwmDuty.Text = ((UInt16)sliderTabMonitorSetPwmDuty.Value).ToString();
				sliderTabDebugSetPwmDuty.Value = sliderTabMonitorSetPwmDuty.Value;

				if (!device.SetPwmDuty(Convert.ToUInt16(sliderTabMonitorSetPwmDuty.Value), (bool)cbTabmonitorReversePolarity.IsChecked))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		
		
		
		private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
		{
			// Clears the broadcast flag and enables the shared serial channel before toggling
			// reading. The debug tab's Read button skips both steps.
			device.bBroadCastEnabled = false;
			SerialCom_MELVIVEX.EnableSerialCom(true);

			ReadBackEnable();
		}
		
		
		
		private void cbTabmonitorReversePolarity_Checked(object sender, RoutedEventArgs e)
		{
			// Assigning the value a box already has raises no further event, so the two polarity
			// check boxes mirror each other without looping.
			cbTabDebugReversePolarity.IsChecked = cbTabmonitorReversePolarity.IsChecked;
		}
		
		private void cbTabmonitorReversePolarity_Unchecked(object sender, RoutedEventArgs e)
		{
			cbTabDebugReversePolarity.IsChecked = cbTabmonitorReversePolarity.IsChecked;
		}
		
		private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
		{
			
		}
		
		private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// A missing or non-numeric selection throws in Convert.ToUInt16, and the catch
				// sets the interval to 0 and stops endless reading. Otherwise the series lengths
				// are resent using the current chart windows, which are still 0 for any chart
				// whose range has not been selected.
				device.uiReadInterval = (UInt16)Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
				// The debug box's selection handler sets this box back to the same item, which is
				// no change, so the mirroring ends there.
				cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;

              device.SetSeriesLength(1,uiChart1AxisXRange);
              device.SetSeriesLength(2,uiChart2AxisXRange);
              device.SetSeriesLength(3,uiChart3AxisXRange);

			}
			catch
			{
				device.uiReadInterval = 0x00;
				device.bReadEndless = false;
			}
		}
		
		private void btnTabEepromReadConfig2_Click(object sender, RoutedEventArgs e)
		{
			device.ReadConfig2();
		}
		
		
		private void btnTabEepromWriteConfig2_Click(object sender, RoutedEventArgs e)
		{
			// WriteConfig2 receives nine slots in this order. The combo box entries pass their
			// displayed Text, and the last two slots are null.
			string[] saValues = new string[9] {  cbTabEepromEnableStatorVoltage.Text.ToString(), 
													cbTabEepromLogicVoltageSourceSelection.Text.ToString(), 
													cbTabEepromJoystickEnableInputBehaviour.Text.ToString(), 
													tbtabEepromMaximumPermissableRate.Text,
													tbtabEepromMinimumJoystickInputVoltage.Text,
													tbtabEepromDeadBandVoltage.Text,
													tbtabEepromMaximumJoystickInputVoltage.Text,
													null,
													null
													};				
		
			device.WriteConfig2(saValues);
		}
		
		
		
		
		private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Uses the same conversion and fallback as the monitor handler, but does not
				// resend the chart series lengths.
				device.uiReadInterval = (UInt16)Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
				cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
			}
			catch
			{
				device.uiReadInterval = 0;
				device.bReadEndless = false;
			}
		}
		
		private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
		{
			ReadBackEnable();
		}
		
		private void btnTabMonitorDisableFan_Click(object sender, RoutedEventArgs e)
		{
			device.DisableFan();
		}
		
		private void btnTabDEbugDisableFan_Click(object sender, RoutedEventArgs e)
		{
			device.DisableFan();
		}
		
		private void btnTabDebugSetPwm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same checks as the monitor tab's handler, using the debug tab's text box and
				// polarity box.
				if (!device.SetPwmDuty(Convert.ToUInt16(tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}		
		}
		
		
		private void btnTabDebugEnable_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				bool bEnable;

				if (!device.EnableOutput(Convert.ToUInt16(tbTabDebugPwmDuty.Text), (bool)cbTabDebugReversePolarity.IsChecked, out bEnable))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
				else
				{
					if (bEnable)
					{
						btnTabDebugEnable.Content = "Disable Out";
					}
					else
					{
						btnTabDebugEnable.Content = "Enable Out";
					}
				}
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		
		
		private void sliderTabDebugSetPwmDuty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				// Both tabs' duty text boxes take the truncated slider value before the monitor
				// slider is moved to match.
				tbTabDebugPwmDuty.Text = ((UInt16)sliderTabDebugSetPwmDuty.Value).ToString();
				tbTabMonitorPwmDuty.Text = ((UInt16)sliderTabDebugSetPwmDuty.Value).ToString();

				sliderTabMonitorSetPwmDuty.Value = sliderTabDebugSetPwmDuty.Value;

				// The duty is read from the monitor slider, which now equals this one, with the
				// monitor polarity box, which mirrors the debug one.
				if (!device.SetPwmDuty(Convert.ToUInt16(sliderTabMonitorSetPwmDuty.Value), (bool)cbTabmonitorReversePolarity.IsChecked))
					MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch
			{
				MessageBox.Show(" Value is invalid!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
			}	
		}
		
		
		
		private void cbTabDebugReversePolarity_Checked(object sender, RoutedEventArgs e)
		{
			cbTabmonitorReversePolarity.IsChecked = cbTabDebugReversePolarity.IsChecked;
		}
		
		private void cbTabDebugReversePolarity_Unchecked(object sender, RoutedEventArgs e)
		{
			cbTabmonitorReversePolarity.IsChecked = cbTabDebugReversePolarity.IsChecked;
		}
		
		private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
		{
			device.DisableFan();
		}
		
		private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
		{
			
		}
		
		private void btnTabDebugSetDebugWord_Click(object sender, RoutedEventArgs e)
		{			
			// Packs eight check boxes into one byte, with check box n in bit n. Convert.ToByte on
			// the boxed bool? gives 1 for true and 0 for false or null, so with boxes 0 and 3
			// checked the byte is 0x09.
			byte debugByte=0;

			debugByte |= (byte)(Convert.ToByte(cbTabDebugDebugWordbit0.IsChecked)&0x01);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit1.IsChecked)&0x01) <<1);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit2.IsChecked)&0x01) <<2);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit3.IsChecked)&0x01) <<3);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit4.IsChecked)&0x01) <<4);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit5.IsChecked)&0x01) <<5);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit6.IsChecked)&0x01) <<6);
			debugByte |= (byte)((Convert.ToByte(cbTabDebugDebugWordbit7.IsChecked)&0x01) <<7);

			device.setDebugWord(debugByte);
		}
		
		
		/// <summary>
		/// Starts or stops continuous reading, using the Read captions on the monitor and debug
		/// tabs as the state. This class always sets both captions together, so either one shows
		/// the state. Starting parses the monitor interval text, turns on endless reading, resizes
		/// the three series and disables the log button, so logging cannot be toggled while
		/// reading.
		/// </summary>
		public void ReadBackEnable()
		{
			if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
			{
				try
				{
					cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
					device.bReadEndless = true;
					// A non-numeric interval throws here, and the catch resets the interval,
					// endless reading, captions and bound data. The catch does not return, so
					// ReadDeviceData below still runs with the interval at 0 and endless reading
					// off.
					device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);

					btnTabMonitorRead.Content = "Stop";
					btnTabDebugRead.Content = "Stop";

			               device.SetSeriesLength(1, uiChart1AxisXRange);
                           device.SetSeriesLength(2, uiChart2AxisXRange);
                           device.SetSeriesLength(3, uiChart3AxisXRange);

					btnTabInfoEnableLog.IsEnabled = false;
				}
				catch
				{
					device.uiReadInterval = 0x00;
					device.bReadEndless = false;

					btnTabMonitorRead.Content = "Read";
					btnTabDebugRead.Content = "Read";
					
					device.DevReadBackData.ClearBindingData();
				}

				// A false return from ReadDeviceData puts both captions back to "Read" and
				// re-enables the log button.
				if (!device.ReadDeviceData())
				{
					MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);

					btnTabMonitorRead.Content = "Read";
					btnTabDebugRead.Content = "Read";

					btnTabInfoEnableLog.IsEnabled = true;
					return;
				}
			}
			else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
			{
				// Stopping goes through ReadDeviceDataStop and leaves the interval setting
				// unchanged.
				device.ReadDeviceDataStop();
				btnTabMonitorRead.Content = "Read";
				btnTabDebugRead.Content = "Read";
				btnTabInfoEnableLog.IsEnabled = true;
			}
		}
				
		/// <summary>
		/// Selects given tab.
		/// </summary>
		/// <param name="bIdx">Tab that should be selected.</param>
		public void SelectTab(byte bIdx)
		{
			// Selects the tab now and again through a call queued at Render priority. The index is
			// therefore applied once more after the dispatcher has run any higher-priority work
			// already queued, such as data binding.
			tcDeviceControlTabs.SelectedIndex = bIdx;

			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				tcDeviceControlTabs.SelectedIndex = bIdx;
			}), DispatcherPriority.Render);           
		}
		
		/// <summary>
		/// Returns current selected tab.
		/// </summary>
		/// <returns>Currently selected tab.</returns>
		public byte GetSelectedTab()
		{
			// With no tab selected, SelectedIndex is -1, which the byte cast turns into 255.
			return (byte)tcDeviceControlTabs.SelectedIndex;
		}


		/// <summary>
		/// Refreshes screens.
		/// </summary>
        public void DoEvents()
		{
			// Invoke waits until the empty delegate has run at Background priority, which comes
			// after queued input and render work, so pending screen updates are processed before
			// it returns.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate {}));
        }

        /// <summary>
        /// Slides chart 1's X window forward once a sample count passes the right edge: Maximum
        /// becomes the count and Minimum sits one window length earlier. With "10 min" and a count
        /// of 601 over a Maximum of 600, the window becomes 1 to 601. The Y axis only grows, to 1.2
        /// times a new peak, so a peak of 50 over a Maximum of 10 gives 60.
        /// </summary>
        public void UpdateChart1Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {

                if (uiCount > axisTabMonitorChart1AxisX.Maximum)
                {
                    axisTabMonitorChart1AxisX.Maximum = uiCount;

                    axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - ((UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
                }

                if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
                {
                    axisTabMonitorChart1AxisY.Maximum = uiMaxVal*1.2;
                }
        }



        /// <summary>
        /// Applies the same sliding-window and Y-growth rules as UpdateChart1Axis to chart 2's axes
        /// and range combo box.
        /// </summary>
        public void UpdateChart2Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {

                if (uiCount > axisTabMonitorChart2AxisX.Maximum)
                {
                    axisTabMonitorChart2AxisX.Maximum = uiCount;

                    axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - ((UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
                }


                if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
                {
                    axisTabMonitorChart2AxisY.Maximum = uiMaxVal*1.2;
                }
        }

        /// <summary>
        /// Applies the same rules to chart 3.
        /// </summary>
        public void UpdateChart3Axis(UInt16 uiCount, UInt16 uiMaxVal)
        {

                if (uiCount > axisTabMonitorChart3AxisX.Maximum)
                {
                    axisTabMonitorChart3AxisX.Maximum = uiCount;

                    axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - ((UInt16)(60 * Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
                }


                if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
                {
                    axisTabMonitorChart3AxisY.Maximum = uiMaxVal*1.2;
                }
        }

        /// <summary>
        /// Clearing the Maximum of chart 1's dependent range axis lets that axis pick its upper
        /// bound automatically until a value is assigned again.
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
        /// Choosing a value plots saReadBackValues[index − 1] on chart 1. For example, item 2 is
        /// position 1, "Iout [A]", which becomes the Y title. The X axis restarts at 0 to the
        /// window length, the Y maximum resets to 10, and the series is resized. Choosing "Off"
        /// passes -1 with false.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //add item source to series data
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1,(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);

                axisTabMonitorChart1AxisX.Minimum=0;
                axisTabMonitorChart1AxisX.Maximum=uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = this.saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum=10;

                device.SetSeriesLength(1,uiChart1AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(1,(short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title ="";
            }

            // GC.Collect runs a blocking full collection on the UI thread on every selection
            // change.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Works the same way for chart 2, with the value index cast to short.
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2,(short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);

                axisTabMonitorChart2AxisX.Minimum=0;
                axisTabMonitorChart2AxisX.Maximum=uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = this.saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum=10;

                device.SetSeriesLength(2,uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2,(short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);

                axisTabMonitorChart2AxisY.Title ="";
            }

            GC.Collect();

        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Works the same way for chart 3.
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3,(short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);


                axisTabMonitorChart3AxisX.Minimum=0;
                axisTabMonitorChart3AxisX.Maximum=uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = this.saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum=10;

                device.SetSeriesLength(3,uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3,(short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);

                axisTabMonitorChart3AxisY.Title ="";
            }

            GC.Collect();
        }

        /// <summary>
        /// Converts the chosen minutes to seconds and keeps the window's left edge while changing
        /// its width. With Minimum at 1200, choosing "30 min" gives 1800 seconds and a Maximum of
        /// 3000. The -1 check skips the moment when the selection is cleared.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * (Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex])));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1,uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion for chart 2's window.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * (Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex])));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2,uiChart2AxisXRange);
            }
        }

        /// <summary>
        /// Same conversion for chart 3's window.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * (Convert.ToUInt16(this.sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex])));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3,uiChart3AxisXRange);
            }

        }


		/// <summary>
		/// Status indicator: rectangle whose fill is bound to one bit of a status word.
		/// </summary>
		private struct StatusBit
		{
			/// <summary>
			/// The struct holds references to the controls, so copies of a StatusBit share the same
			/// rectangle, label and binding.
			/// </summary>
			public Rectangle recBit;
			public Label lBit;
			public Binding bind;

			/// <summary>
			/// Labels the indicator and binds the rectangle's Fill to one bit of the named status
			/// property. Fault bits use StatusToColor or StatusToColorInverted, on/off bits use
			/// StatusOnOffToColor or StatusOnOffToColorInverted, and the bit index reaches the
			/// converter as a string. The binding has no Source, so its path resolves against the
			/// rectangle's inherited DataContext.
			/// </summary>
			public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
			{
				recBit = _recBit;
				lBit = _lBit;
				lBit.Content = _sLabel;

				bind = new Binding();

				//select converter by bit type and logic
				if (_bFaultbit)
				{
					if (!_bLogicInverted)
						bind.Converter = new StatusToColor();
					else
						bind.Converter = new StatusToColorInverted();
				}
				else if (!_bLogicInverted)
				{
					bind.Converter = new StatusOnOffToColor();
				}
				else
				{
					bind.Converter = new StatusOnOffToColorInverted();
				}

				bind.Path = new PropertyPath(_sBindingSource);
				bind.ConverterParameter = _bBitIdx.ToString();
				bind.Mode = BindingMode.OneWay;
				bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

				_recBit.SetBinding(Shape.FillProperty, bind);
			}
		}


		/// <summary>
		/// Read back value: text box bound to a value of the read back data.
		/// </summary>
		private struct ReadBackValue
		{
			public TextBox tbVal;
			public Label lVal;
			public string sValueName;
			public Binding bind;
			public string sLabel;

			/// <summary>
			/// Labels the text box and binds its Text one way to the named property of the
			/// inherited DataContext. sLabel later becomes a chart's Y title, and sValueName
			/// becomes the chart combo box text.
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
		/// Calibration constant with its value box, default value and label.
		/// </summary>
		public struct CalibrationVal
		{
			public TextBox tbValue;
			public TextBox tbDefaultValue;
			public Label lValue;
			public ushort uiDefaultValue;

			/// <summary>
			/// Shows the default in its box right away. The write handlers read tbValue for values
			/// typed by the user and uiDefaultValue for defaults.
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


	}
}
