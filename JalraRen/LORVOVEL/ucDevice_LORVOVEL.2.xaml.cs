/*
 * Runs when the device user control loads. It fills the selection lists on the GPIO, monitor,
 * debug and chart parts of the tabs. It builds tables that tie each on-screen rectangle and label
 * to a named status word and bit position, for the debug, GPIO, status, error, warning and
 * calibration-mode indicators. It also builds the calibration parameter and readback value tables.
 * Lists are filled only while empty, and the calibration sub-control is created only once, so a
 * repeated Loaded event adds nothing twice; the StatusBit, CalibrationVal and ReadBackValue
 * arrays, though, are rebuilt on every run. Data flows in from the device object's read intervals,
 * monitor value names and info text, and the chart lists are built from saReadBackValues, so that
 * array must be assigned before them.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Threading;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Windows.Ink;
using WPF.JoshSmith.ServiceProviders.UI;
using JalraRen.JalraRen_CodeFiles.Interface_Standard;
namespace JalraRen.LORVOVEL
{
	public partial class ucDevice_LORVOVEL : UserControl
	{		
		#region INITIALIZATION
		#region LOAD
		/// <summary>
		/// user control load event handler
		/// </summary>
		private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
		{
            // Called first, ahead of every region below; the later regions read device and the
            // named controls, so whatever Initialize does has already run when they do.
            Initialize();            

			#region TAB GPIO
			// WPF can raise Loaded more than once for the same control, for example when it leaves
			// and re-enters the visual tree, and this empty-list check keeps the pin and value
			// lists from being appended to again. Both lists are filled inside this one check, so
			// only the pin list's count is tested.
			if (cbGpioPin.Items.Count == 0)
			{
			// Adds pins 0 through 41, 42 entries, matching the 42 GPIO indicators built in
			// saGpioStatusBits below; a pin's list index equals its number, so SelectedIndex 5
			// means pin 5.
			for (int iPin = 0; iPin < 42; iPin++)
				cbGpioPin.Items.Add(iPin);
			// The value list holds just 0 and 1, at indexes 0 and 1, so its selected index is also
			// the value itself.
			cbGpioValue.Items.Add(0);
			cbGpioValue.Items.Add(1);
			}
			// These two resets sit outside the fill check, so every Loaded event returns both
			// selections to pin 0 and value 0, even if the user chose others before the control
			// was reloaded.
			cbGpioValue.SelectedIndex = 0;
			cbGpioPin.SelectedIndex = 0;			
			#endregion TAB GPIO

            #region TAB INFO
            // The device picture comes from the embedded resource, converted by
            // Device_Template.ReturnImage, and is set again on each load.
            BitmapImage biDevice = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_lorvovel_01);
            imgTabInfoDeviceImage.Source = biDevice;
            #endregion TAB INFO

            #region TAB Monitor
            // The monitor and debug interval lists bind to the same device.GetReadIntervals
            // source; unlike the lists above, the ItemsSource is reassigned and the first interval
            // reselected on every load, with no empty check.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabMonitorReadInterval.SelectedIndex = 0;
            #endregion TAB Monitor

            #region TAB Debug
            // Same source as the monitor interval list, so both lists offer the same choices while
            // keeping separate selections.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            cbTabDebugReadInterval.SelectedIndex = 0;
            #endregion TAB Debug           

            #region DEBUG STATUSBITS BITS
            // Each entry links an indicator rectangle and its label to a bit position in the word
            // named "uiaDebugStatusWords", with a display text and a flag. The flag is true for
            // bits 0 to 24 and 59 to 61 and false for 25 to 47 and for 62. Bits 48 to 58 have no
            // entry, so the array holds 52 items and past bit 47 an index into it no longer equals
            // the bit number: item 48 is bit 59. Some texts repeat, such as "OT FAIL" at bits 28
            // and 38 and "OUT OK" at 29 and 39, so only the bit number tells those entries apart.
            saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0,"Error Primary", true, "uiaDebugStatusWords", 0),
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
                new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12,  "OC Primary", true, "uiaDebugStatusWords", 12),
                new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13, "OTP Ambient Error", true, "uiaDebugStatusWords", 13),
                new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14, "OTP Ambient Warning", true, "uiaDebugStatusWords", 14),
                new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15, "SW Inhibit", true, "uiaDebugStatusWords", 15),
                new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16,  "Error Secondary", true, "uiaDebugStatusWords", 16),
                new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17, "Warning Secondary", true, "uiaDebugStatusWords", 17),
                new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18, "OC Output", true, "uiaDebugStatusWords", 18),
                new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19, "Vout UV", true, "uiaDebugStatusWords", 19),
                new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20, "Vout OV", true, "uiaDebugStatusWords", 20),
                new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21, "OTP Secondary Error", true, "uiaDebugStatusWords", 21),
                new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22, "OTP Secondary Warning", true, "uiaDebugStatusWords", 22),
                new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23, "Stand By", true, "uiaDebugStatusWords",23),
                new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24, "PS Present pin", true, "uiaDebugStatusWords", 24),
                new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25, "Inhibit pin",false, "uiaDebugStatusWords",25),
                new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26, "Enable pin",false, "uiaDebugStatusWords",26),
                new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27, "Address INIT IN",false, "uiaDebugStatusWords",27),
                new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28, "OT FAIL",false, "uiaDebugStatusWords",28),
                new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29, "OUT OK",false, "uiaDebugStatusWords",29),
                new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30, "IN OK",false, "uiaDebugStatusWords",30),
                new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31, "Address Init OUT",false, "uiaDebugStatusWords",31),
                new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32, "INRUSH",false, "uiaDebugStatusWords",32),
                new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33, "PFC_ENA",false, "uiaDebugStatusWords",33),
                new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34, "DC-DC DIS",false, "uiaDebugStatusWords",34),
                new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35, "NA",false, "uiaDebugStatusWords",35),
                new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36, "OVP RST ",false, "uiaDebugStatusWords",36),
                new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37, "DC DC OCP",false, "uiaDebugStatusWords",37),
                new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38, "OT FAIL",false, "uiaDebugStatusWords",38),
                new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39, "OUT OK",false, "uiaDebugStatusWords",39),
                new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40, "IN OK",false, "uiaDebugStatusWords",40),
                new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41, "ACSH_OFF",false, "uiaDebugStatusWords",41),
                new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42, "Address INIT OUT",false, "uiaDebugStatusWords",42),
                new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43, "NA",false, "uiaDebugStatusWords",43),
                new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44, "NA",false, "uiaDebugStatusWords",44),
                new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45, "OVP_VO",false, "uiaDebugStatusWords",45),
                new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46, "PBUS FAIL",false, "uiaDebugStatusWords",46),
                new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47, "Debug Enabled",false, "uiaDebugStatusWords",47),                
                new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59, "Over Load Warning",true, "uiaDebugStatusWords",59),
                new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60, "Over Load Error",true, "uiaDebugStatusWords",60),
                new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61, "Eeprom WriteEn",true, "uiaDebugStatusWords",61),
                new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62, "Calibr Mode En",false, "uiaDebugStatusWords", 62)
            };
            #endregion DEBUG STATUSBITS BITS

            #region GPIO STATUSBITS BITS
            // Holds 42 entries, pins 0 to 41 in order, all reading "uiaDebugGpioStatus" with the
            // flag false. Here the array index, the bit number, the pin number in cbGpioPin and
            // the digit in each control name all match, so entry 17 is rectPin17 with lGPIO17 at
            // bit 17.
            saGpioStatusBits = new StatusBit[]
            {
                new StatusBit(rectPin0, lGPIO0, "GPIO0", false, "uiaDebugGpioStatus", 0),
                new StatusBit(rectPin1, lGPIO1, "GPIO1", false, "uiaDebugGpioStatus", 1),
                new StatusBit(rectPin2, lGPIO2, "GPIO2", false, "uiaDebugGpioStatus", 2),
                new StatusBit(rectPin3, lGPIO3, "GPIO3", false, "uiaDebugGpioStatus", 3),
                new StatusBit(rectPin4, lGPIO4, "GPIO4", false, "uiaDebugGpioStatus", 4),
                new StatusBit(rectPin5, lGPIO5, "GPIO5", false, "uiaDebugGpioStatus", 5),
                new StatusBit(rectPin6, lGPIO6, "GPIO6", false, "uiaDebugGpioStatus", 6),
                new StatusBit(rectPin7, lGPIO7, "GPIO7", false, "uiaDebugGpioStatus", 7),
                new StatusBit(rectPin8, lGPIO8, "GPIO8", false, "uiaDebugGpioStatus", 8),
                new StatusBit(rectPin9, lGPIO9, "GPIO9", false, "uiaDebugGpioStatus", 9),

                new StatusBit(rectPin10, lGPIO10,"GPIO10", false, "uiaDebugGpioStatus", 10),
                new StatusBit(rectPin11, lGPIO11,"GPIO11", false, "uiaDebugGpioStatus", 11),
                new StatusBit(rectPin12, lGPIO12,"GPIO12", false, "uiaDebugGpioStatus", 12),
                new StatusBit(rectPin13, lGPIO13,"GPIO13", false, "uiaDebugGpioStatus", 13),
                new StatusBit(rectPin14, lGPIO14,"GPIO14", false, "uiaDebugGpioStatus", 14),
                new StatusBit(rectPin15, lGPIO15,"GPIO15", false, "uiaDebugGpioStatus", 15),
                new StatusBit(rectPin16, lGPIO16,"GPIO16", false, "uiaDebugGpioStatus", 16),
                new StatusBit(rectPin17, lGPIO17,"GPIO17", false, "uiaDebugGpioStatus", 17),
                new StatusBit(rectPin18, lGPIO18,"GPIO18", false, "uiaDebugGpioStatus", 18),
                new StatusBit(rectPin19, lGPIO19,"GPIO19", false, "uiaDebugGpioStatus", 19),

                new StatusBit(rectPin20, lGPIO20,"GPIO20", false, "uiaDebugGpioStatus", 20),
                new StatusBit(rectPin21, lGPIO21,"GPIO21", false, "uiaDebugGpioStatus", 21),
                new StatusBit(rectPin22, lGPIO22,"GPIO22", false, "uiaDebugGpioStatus", 22),
                new StatusBit(rectPin23, lGPIO23,"GPIO23", false, "uiaDebugGpioStatus", 23),
                new StatusBit(rectPin24, lGPIO24,"GPIO24", false, "uiaDebugGpioStatus", 24),
                new StatusBit(rectPin25, lGPIO25,"GPIO25", false, "uiaDebugGpioStatus", 25),
                new StatusBit(rectPin26, lGPIO26,"GPIO26", false, "uiaDebugGpioStatus", 26),
                new StatusBit(rectPin27, lGPIO27,"GPIO27", false, "uiaDebugGpioStatus", 27),
                new StatusBit(rectPin28, lGPIO28,"GPIO28", false, "uiaDebugGpioStatus", 28),
                new StatusBit(rectPin29, lGPIO29,"GPIO29", false, "uiaDebugGpioStatus", 29),
                

                new StatusBit(rectPin30, lGPIO30,"GPIO30", false, "uiaDebugGpioStatus", 30),
                new StatusBit(rectPin31, lGPIO31,"GPIO31", false, "uiaDebugGpioStatus", 31),
                new StatusBit(rectPin32, lGPIO32,"GPIO32", false, "uiaDebugGpioStatus", 32),
                new StatusBit(rectPin33, lGPIO33,"GPIO33", false, "uiaDebugGpioStatus", 33),
                new StatusBit(rectPin34, lGPIO34,"GPIO34", false, "uiaDebugGpioStatus", 34),
                new StatusBit(rectPin35, lGPIO35,"GPIO35", false, "uiaDebugGpioStatus", 35),
                new StatusBit(rectPin36, lGPIO36,"GPIO36", false, "uiaDebugGpioStatus", 36),
                new StatusBit(rectPin37, lGPIO37,"GPIO37", false, "uiaDebugGpioStatus", 37),
                new StatusBit(rectPin38, lGPIO38,"GPIO38", false, "uiaDebugGpioStatus", 38),
                new StatusBit(rectPin39, lGPIO39,"GPIO39", false, "uiaDebugGpioStatus", 39),

                new StatusBit(rectPin40, lGPIO40,"GPIO40", false, "uiaDebugGpioStatus", 40),
                new StatusBit(rectPin41, lGPIO41,"GPIO41", false, "uiaDebugGpioStatus", 41)
            };
            #endregion GPIO STATUSBITS BITS

            #region STATUSBITS BITS
            // Eight entries for bits 0 to 7 of "uiStatusWord" on the monitor tab, in order, so
            // index equals bit; the flag is true for every one except bit 4, "Present".
            saStatusBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorStatusBit0, lTabMonitorStatusBit0,"Error ", true, "uiStatusWord", 0),
                new StatusBit(recTabMonitorStatusBit1, lTabMonitorStatusBit1,"Warning ", true, "uiStatusWord", 1),
                new StatusBit(recTabMonitorStatusBit2, lTabMonitorStatusBit2,"Enable", true, "uiStatusWord", 2),
                new StatusBit(recTabMonitorStatusBit3, lTabMonitorStatusBit3,"Inhibit HW", true, "uiStatusWord", 3),
                new StatusBit(recTabMonitorStatusBit4, lTabMonitorStatusBit4,"Present", false, "uiStatusWord", 4),
                new StatusBit(recTabMonitorStatusBit5, lTabMonitorStatusBit5,"Inhibit SW", true, "uiStatusWord", 5),
                new StatusBit(recTabMonitorStatusBit6, lTabMonitorStatusBit6,"StandBy", true, "uiStatusWord", 6),
                new StatusBit(recTabMonitorStatusBit7, lTabMonitorStatusBit7,"3 Phase", true, "uiStatusWord", 7)
            };
            #endregion STATUSBITS BITS

            #region ERROR INDICATION
            // Error indicators draw from two words: bits 2 to 10 of "uiErrorIndicator1" and bits 0
            // to 2 of "uiErrorIndicator2", twelve entries, all flagged true. Bits 0 and 1 of the
            // first word have no entry, so array index and bit differ (item 0 is bit 2). "Over
            // Current" appears at both bit 6 and bit 9, so the rectangle names, not the texts,
            // show which bit an indicator reflects.
            saErrorBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorErrorBit2, lTabMonitorErrorBit2,"AC Vin UV ", true, "uiErrorIndicator1", 2),
                new StatusBit(recTabMonitorErrorBit3, lTabMonitorErrorBit3,"AC Vin OV ", true, "uiErrorIndicator1", 3),
                new StatusBit(recTabMonitorErrorBit4, lTabMonitorErrorBit4,"Vout UV", true, "uiErrorIndicator1", 4),
                new StatusBit(recTabMonitorErrorBit5, lTabMonitorErrorBit5,"Vout OV", true, "uiErrorIndicator1", 5),
                new StatusBit(recTabMonitorErrorBit6, lTabMonitorErrorBit6,"Over Current", true, "uiErrorIndicator1", 6),
                new StatusBit(recTabMonitorErrorBit7, lTabMonitorErrorBit7,"Over Temp", true, "uiErrorIndicator1", 7),
                new StatusBit(recTabMonitorErrorBit8, lTabMonitorErrorBit8,"Over Power", true, "uiErrorIndicator1", 8),
                new StatusBit(recTabMonitorErrorBit9, lTabMonitorErrorBit9,"Over Current", true, "uiErrorIndicator1", 9),
                new StatusBit(recTabMonitorErrorBit10, lTabMonitorErrorBit10,"PFC Error", true, "uiErrorIndicator1", 10),
                new StatusBit(recTabMonitorError2Bit0, lTabMonitorError2Bit0,"Calibration Const Fail", true, "uiErrorIndicator2", 0),
                new StatusBit(recTabMonitorError2Bit1, lTabMonitorError2Bit1,"Config Word Fail", true, "uiErrorIndicator2", 1),
                new StatusBit(recTabMonitorError2Bit2, lTabMonitorError2Bit2,"Vout Setpoint Fail", true, "uiErrorIndicator2", 2)
            };
            #endregion ERROR INDICATION

            #region WARNING INDICATION
            // Only bits 7, 8 and 11 of "uiWarningIndicator" get indicators; the control names
            // carry the bit number, so recTabMonitorWarningBit11 shows bit 11 though it is the
            // third entry, at index 2.
            saWarningBits = new StatusBit[]
            {
                new StatusBit(recTabMonitorWarningBit7, lTabMonitorWarningBit7, "Over Temp ", true, "uiWarningIndicator", 7),
                new StatusBit(recTabMonitorWarningBit8, lTabMonitorWarningBit8, "Over Power ", true, "uiWarningIndicator", 8),
                new StatusBit(recTabMonitorWarningBit11, lTabMonitorWarningBit11, "Vout Setpoint NA ", true, "uiWarningIndicator", 11)
            };
            #endregion WARNING INDICATION

            #region CALIBRATION PARAMETERS
            // Sixteen calibration parameters at indexes 0 to 15, each pairing a default text box
            // and a default number with an edit text box, a label and a display name; the digit in
            // every control name equals the position in the array. The defaults given here are
            // 32768 for each gain entry, 0 for each offset entry, and 600, 2500 and 50000 for the
            // three PWM entries.
            saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal(tbTabCalibrationCalibValDefault0, 32768, tbTabCalibrationCalibVal0, lTabCalibrationCalibVal0,"Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault1, 32768, tbTabCalibrationCalibVal1, lTabCalibrationCalibVal1,"Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault2, 32768, tbTabCalibrationCalibVal2, lTabCalibrationCalibVal2,"Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault3,   600, tbTabCalibrationCalibVal3, lTabCalibrationCalibVal3,"Pwm Iprim"),
                new CalibrationVal(tbTabCalibrationCalibValDefault4, 32768, tbTabCalibrationCalibVal4, lTabCalibrationCalibVal4,"Vout Set Gain1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault5,     0, tbTabCalibrationCalibVal5, lTabCalibrationCalibVal5,"Vout Set Offset1"),
                new CalibrationVal(tbTabCalibrationCalibValDefault6, 32768, tbTabCalibrationCalibVal6, lTabCalibrationCalibVal6,"Vint Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault7,     0, tbTabCalibrationCalibVal7, lTabCalibrationCalibVal7,"Vint Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault8, 32768, tbTabCalibrationCalibVal8, lTabCalibrationCalibVal8,"Vout Gain"),
                new CalibrationVal(tbTabCalibrationCalibValDefault9,     0, tbTabCalibrationCalibVal9, lTabCalibrationCalibVal9,"Vout Offset"),
                new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10,"Iout Gain"),
	            new CalibrationVal(tbTabCalibrationCalibValDefault11,     0, tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11,"Iout Offset"),
	            new CalibrationVal(tbTabCalibrationCalibValDefault12,  2500, tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12,"Iout PWM"),
	            new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13,"Vout PWM"),
	            new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14,"Vout Set Gain2"),
	            new CalibrationVal(tbTabCalibrationCalibValDefault15,     0, tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15,"Vout Set Offset2")
            };
            #endregion CALIBRATION PARAMETERS

            #region Calibration STATUSBITS BITS
            // The calibration tab's single indicator reads the same word and bit as the last debug
            // entry, bit 62 of "uiaDebugStatusWords", so both tabs show one source bit; changing
            // the word or bit here without changing the debug table, or the reverse, makes the two
            // indicators disagree.
            saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0,"Calibr Mode Enabled", false, "uiaDebugStatusWords", 62)
            };
            #endregion Calibration STATUSBITS BITS

            #region ReadBackValue PARAMETERS
            // Thirteen values, each taking its name from the same position in
            // device.saMonitorReadBackValues, positions 0 to 12, so that device collection must
            // hold at least 13 entries or the indexing fails here. The order of this array also
            // fixes the order of the chart selection lists built below.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVinL1, lTabMonitorVinL1, "VinL12 [Vac]", "uiVinL1",device.saMonitorReadBackValues[0].sValName),
                new ReadBackValue(tbTabMonitorVinL2, lTabMonitorVinL2, "VinL23 [Vac]", "uiVinL2",device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVinL3, lTabMonitorVinL3, "VinL31 [Vac]", "uiVinL3",device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorFreqL1, lTabMonitorFreqL1, "FreqL12 [Hz]", "uiFreqL1",device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorFreqL2, lTabMonitorFreqL2, "FreqL23 [Hz]", "uiFreqL2",device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorFreqL3, lTabMonitorFreqL3, "FreqL31 [Hz]", "uiFreqL3",device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorTamb, lTabMonitorTamb, "Tamb [degC]", "uiTamb",device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVout, lTabMonitorVout, "Vout [V]", "uiVout",device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorIout, lTabMonitorIout, "Iout [A]", "uiIout",device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorPout, lTabMonitorPout, "Pout [W]", "uiPout",device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVint, lTabMonitorVint, "Vint [V]", "uiVint",device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVref, lTabMonitorVref, "Vref [mV]", "uiVref",device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorTsec, lTabMonitorTsec, "Tsec [degC]", "uiTsec",device.saMonitorReadBackValues[12].sValName)
            };
            #endregion ReadBackValue PARAMETERS
       
            #region Chart Stuff
            // The three axis range lists are filled the same way, each only while empty, with one
            // entry per element of sAxisXRangeInMinutes followed by " min"; an element 5, for
            // instance, would show as "5 min". The list index therefore equals the element index
            // in sAxisXRangeInMinutes.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int iAxisXRange = 0; iAxisXRange < sAxisXRangeInMinutes.Length; iAxisXRange++)
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[iAxisXRange] + " min");
                // The second range is selected only on the first fill, so a later Loaded event
                // keeps whatever range the user picked, unlike the GPIO lists, whose selection is
                // reset on every load.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int iAxisXRange = 0; iAxisXRange < sAxisXRangeInMinutes.Length; iAxisXRange++)
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[iAxisXRange] + " min");
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int iAxisXRange = 0; iAxisXRange < sAxisXRangeInMinutes.Length; iAxisXRange++)
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[iAxisXRange] + " min");
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }
            // Each chart selection list starts with "Off" at index 0, then the sValueName of every
            // readback value in array order, so a list index i above 0 maps to saReadBackValues[i
            // - 1]. For example, index 8 is the eighth readback value, the one tied to
            // tbTabMonitorVout, and with 13 values each list holds 14 entries. On the first load
            // this needs saReadBackValues, which is assigned above; moving this block before that
            // region would read a null array.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Reading the length of saReadBackValues, rather than using a fixed count, keeps
                // all three chart lists in step with that array if entries are added or removed.
                for (int iReadbackVal = 0; iReadbackVal < saReadBackValues.Length; iReadbackVal++)
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[iReadbackVal].sValueName);
                // Index 0 leaves each chart on "Off" after the first load; later loads skip this
                // block and keep the user's choice.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (int iReadbackVal = 0; iReadbackVal < saReadBackValues.Length; iReadbackVal++)
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[iReadbackVal].sValueName);
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (int iReadbackVal = 0; iReadbackVal < saReadBackValues.Length; iReadbackVal++)
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[iReadbackVal].sValueName);
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            #endregion
            #region TAB Lonfiguration          
            // The info text is requested from the device on every load and replaces whatever the
            // text box held before.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
            #endregion TAB Calibration
            #region TAB Calibration            
            // Without this check each Loaded event would add another calibration control to the
            // grid; the field keeps the first instance for the life of this control.
            if (calib == null)
            {
            // The calibration control receives this control as its constructor argument.
            calib = new ucCalibration_LORVOVEL(this);
            // Placed at column 1, row 1 of gTabCalibration; if that grid has fewer columns or
            // rows, WPF places the child in the last one that exists instead.
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            // Adding to Children makes the grid the control's parent, and WPF allows an element
            // only one parent, so adding this same instance again would throw; the null check
            // above ensures it is added once.
            gTabCalibration.Children.Add(calib);
            }
             #endregion TAB Calibration

		}
        #endregion LOAD
		#endregion INITIALIZATION

        #region DeBug_STATUS
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        } 
        #endregion DeBug_STATUS           
    }
}
