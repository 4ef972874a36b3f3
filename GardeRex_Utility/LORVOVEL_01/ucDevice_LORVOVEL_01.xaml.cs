/*
 * Sets up a WPF device panel each time it loads. It prepares the device object, fills the GPIO,
 * read-interval, chart-range and chart-selection combo boxes, and shows an embedded device image
 * and the device's information text. It also creates a calibration child control, but only the
 * first time. Most of the work builds field arrays that pair an on-screen rectangle or text box
 * and its label with a display name, a named source and an index, for debug status bits, GPIO
 * pins, monitor status, error and warning bits, calibration values and monitor readbacks. Order
 * matters: Initialize runs first because later steps read device, and saReadBackValues is built
 * before the chart selection lists that are filled from it. A timer handler posts a single colour
 * change to the UI thread through the Dispatcher.
 */
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GardeRex_Utility.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL_01.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL_01 : UserControl
    {
        /// <summary>
        /// Runs on every Loaded event, not only the first. The combo box fills and the calibration
        /// control are guarded, but the StatusBit, CalibrationVal and ReadBackValue arrays are
        /// built and assigned again each time, so those fields point at fresh objects after every
        /// load. The debug status array covers bits 0 to 47 and then 59 to 62, so bits 48 to 58
        /// have no indicator. The monitor status array skips bits 5 and 6. Some debug labels
        /// repeat, such as "OT FAIL" at bits 28 and 38 and "IN OK" at 30 and 40, each with its own
        /// index.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs before anything else. The code below reads device (GetReadIntervals,
            // saMonitorReadBackValues, GetDeviceInfo), so device has to be ready by the time
            // Initialize returns.
            Initialize();

            // Fill in combobox items (only while empty, so a repeated Loaded does not duplicate them)
            if (cbGpioPin.Items.Count == 0)
            {
                // Adds the integers 0 through 41, 42 pins in all, which matches the 42 entries
                // rectPin0 to rectPin41 in saGpioStatusBits. The items are boxed int values, not
                // strings, so code reading SelectedItem gets an object holding an int. If pins are
                // added to the GPIO array, this loop bound has to grow with it, or the new pins
                // cannot be chosen.
                for (int i = 0; i < 42; i++) cbGpioPin.Items.Add(i);
                // The value combo box holds only 0 and 1, the two levels a pin can be driven to. Both
                // selections are set after the items are added, so index 0 always exists.
                cbGpioValue.Items.Add(0);
                // With only these two items, index and value coincide: index 0 holds 0 and index 1
                // holds 1. Either SelectedIndex or SelectedItem can therefore be used to read the
                // chosen level.
                cbGpioValue.Items.Add(1);
            }
            // These two assignments sit outside the guard, so every Loaded puts both boxes back on
            // their first item, pin 0 and value 0, and drops any earlier choice. On the first load
            // they also select an item right after the fill, so neither box starts blank.
            cbGpioValue.SelectedIndex = 0;
            // Setting SelectedIndex raises SelectionChanged when the index actually changes. Any
            // handler attached to these boxes therefore runs here, after Initialize but before the
            // status arrays below are built.
            cbGpioPin.SelectedIndex = 0;

            // Device Settings
            System.Windows.Media.Imaging.BitmapImage bimg = Device_Template.ReturnImage(Properties.Resources.dev_lorvovel_01);
            // The image is set once at load and comes from the embedded resource, not from the
            // device.
            this.imgTabInfoDeviceImage.Source = bimg;

            // Both the monitor tab and the debug tab bind to the same read interval source, and
            // each starts at its first entry. GetReadIntervals has to return at least one item, or
            // index 0 does not exist.
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // Each Loaded assigns ItemsSource again and reselects the first interval, so a monitor
            // interval the user chose resets whenever the control reloads. WPF rejects an
            // ItemsSource assignment when items were added directly to Items, so this box must be
            // filled only through this binding.
            cbTabMonitorReadInterval.SelectedIndex = 0;

            // The GetReadIntervals property is read a second time for the debug box. Each box
            // keeps its own SelectedIndex, so changing the interval on one tab leaves the other
            // tab's selection where it was.
            cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
            // The index is set after ItemsSource, because selecting on a box with no items leaves
            // nothing to pick.
            cbTabDebugReadInterval.SelectedIndex = 0;

            // ================================================================================
            // Debug
            //

            this.saDebugStatusBits = new StatusBit[]
            {
                new StatusBit(this.recTabDebugStatusBit0,lTabDebugStatusBit0,"Error Primary",true,"uiaDebugStatusWords",0),
                new StatusBit(this.recTabDebugStatusBit1,lTabDebugStatusBit1,"Warning Primary",true,"uiaDebugStatusWords",1),
                new StatusBit(this.recTabDebugStatusBit2,lTabDebugStatusBit2,"Vin UV",true,"uiaDebugStatusWords",2),
                new StatusBit(this.recTabDebugStatusBit3,lTabDebugStatusBit3,"Vin OV",true,"uiaDebugStatusWords",3),
                new StatusBit(this.recTabDebugStatusBit4,lTabDebugStatusBit4,"L12 Vin UV",true,"uiaDebugStatusWords",4),
                new StatusBit(this.recTabDebugStatusBit5,lTabDebugStatusBit5,"L23 Vin UV",true,"uiaDebugStatusWords",5),
                new StatusBit(this.recTabDebugStatusBit6,lTabDebugStatusBit6,"L31 Vin UV",true,"uiaDebugStatusWords",6),
                new StatusBit(this.recTabDebugStatusBit7,lTabDebugStatusBit7,"L12 Vin OV",true,"uiaDebugStatusWords",7),
                new StatusBit(this.recTabDebugStatusBit8,lTabDebugStatusBit8,"L23 Vin OV",true,"uiaDebugStatusWords",8),
                new StatusBit(this.recTabDebugStatusBit9,lTabDebugStatusBit9,"L31 Vin OV",true,"uiaDebugStatusWords",9),
                new StatusBit(this.recTabDebugStatusBit10,lTabDebugStatusBit10,"OTP Primary Error",true,"uiaDebugStatusWords",10),
                new StatusBit(this.recTabDebugStatusBit11,lTabDebugStatusBit11,"OTP Primary Warning",true,"uiaDebugStatusWords",11),
                new StatusBit(this.recTabDebugStatusBit12,lTabDebugStatusBit12,"OC Primary",true,"uiaDebugStatusWords",12),
                new StatusBit(this.recTabDebugStatusBit13,lTabDebugStatusBit13,"OTP Ambient Error",true,"uiaDebugStatusWords",13),
                new StatusBit(this.recTabDebugStatusBit14,lTabDebugStatusBit14,"OTP Ambient Warning",true,"uiaDebugStatusWords",14),
                new StatusBit(this.recTabDebugStatusBit15,lTabDebugStatusBit15,"SW Inhibit",true,"uiaDebugStatusWords",15),
                new StatusBit(this.recTabDebugStatusBit16,lTabDebugStatusBit16,"Error Secondary",true,"uiaDebugStatusWords",16),
                new StatusBit(this.recTabDebugStatusBit17,lTabDebugStatusBit17,"Warning Secondary",true,"uiaDebugStatusWords",17),
                new StatusBit(this.recTabDebugStatusBit18,lTabDebugStatusBit18,"OC Output",true,"uiaDebugStatusWords",18),
                new StatusBit(this.recTabDebugStatusBit19,lTabDebugStatusBit19,"Vout UV",true,"uiaDebugStatusWords",19),
                new StatusBit(this.recTabDebugStatusBit20,lTabDebugStatusBit20,"Vout OV",true,"uiaDebugStatusWords",20),
                new StatusBit(this.recTabDebugStatusBit21,lTabDebugStatusBit21,"OTP Secondary Error",true,"uiaDebugStatusWords",21),
                new StatusBit(this.recTabDebugStatusBit22,lTabDebugStatusBit22,"OTP Secondary Warning",true,"uiaDebugStatusWords",22),
                new StatusBit(this.recTabDebugStatusBit23,lTabDebugStatusBit23,"Stand By",true,"uiaDebugStatusWords",23),
                new StatusBit(this.recTabDebugStatusBit24,lTabDebugStatusBit24,"PS Present pin",true,"uiaDebugStatusWords",24),
                new StatusBit(this.recTabDebugStatusBit25,lTabDebugStatusBit25,"Inhibit pin",false,"uiaDebugStatusWords",25),
                new StatusBit(this.recTabDebugStatusBit26,lTabDebugStatusBit26,"Enable pin",false,"uiaDebugStatusWords",26),
                new StatusBit(this.recTabDebugStatusBit27,lTabDebugStatusBit27,"Address INIT IN",false,"uiaDebugStatusWords",27),
                new StatusBit(this.recTabDebugStatusBit28,lTabDebugStatusBit28,"OT FAIL",false,"uiaDebugStatusWords",28),
                new StatusBit(this.recTabDebugStatusBit29,lTabDebugStatusBit29,"OUT OK",false,"uiaDebugStatusWords",29),
                new StatusBit(this.recTabDebugStatusBit30,lTabDebugStatusBit30,"IN OK",false,"uiaDebugStatusWords",30),
                new StatusBit(this.recTabDebugStatusBit31,lTabDebugStatusBit31,"Address Init OUT",false,"uiaDebugStatusWords",31),
                new StatusBit(this.recTabDebugStatusBit32,lTabDebugStatusBit32,"INRUSH",false,"uiaDebugStatusWords",32),
                new StatusBit(this.recTabDebugStatusBit33,lTabDebugStatusBit33,"PFC_ENA",false,"uiaDebugStatusWords",33),
                new StatusBit(this.recTabDebugStatusBit34,lTabDebugStatusBit34,"DC-DC DIS",false,"uiaDebugStatusWords",34),
                new StatusBit(this.recTabDebugStatusBit35,lTabDebugStatusBit35,"NA",false,"uiaDebugStatusWords",35),
                new StatusBit(this.recTabDebugStatusBit36,lTabDebugStatusBit36,"OVP RST ",false,"uiaDebugStatusWords",36),
                new StatusBit(this.recTabDebugStatusBit37,lTabDebugStatusBit37,"DC DC OCP",false,"uiaDebugStatusWords",37),
                new StatusBit(this.recTabDebugStatusBit38,lTabDebugStatusBit38,"OT FAIL",false,"uiaDebugStatusWords",38),
                new StatusBit(this.recTabDebugStatusBit39,lTabDebugStatusBit39,"OUT OK",false,"uiaDebugStatusWords",39),
                new StatusBit(this.recTabDebugStatusBit40,lTabDebugStatusBit40,"IN OK",false,"uiaDebugStatusWords",40),
                new StatusBit(this.recTabDebugStatusBit41,lTabDebugStatusBit41,"ACSH_OFF",false,"uiaDebugStatusWords",41),
                new StatusBit(this.recTabDebugStatusBit42,lTabDebugStatusBit42,"Address INIT OUT",false,"uiaDebugStatusWords",42),
                new StatusBit(this.recTabDebugStatusBit43,lTabDebugStatusBit43,"NA",false,"uiaDebugStatusWords",43),
                new StatusBit(this.recTabDebugStatusBit44,lTabDebugStatusBit44,"NA",false,"uiaDebugStatusWords",44),
                new StatusBit(this.recTabDebugStatusBit45,lTabDebugStatusBit45,"OVP_VO",false,"uiaDebugStatusWords",45),
                new StatusBit(this.recTabDebugStatusBit46,lTabDebugStatusBit46,"PBUS FAIL",false,"uiaDebugStatusWords",46),
                new StatusBit(this.recTabDebugStatusBit47,lTabDebugStatusBit47,"Debug Enabled",false,"uiaDebugStatusWords",47),
                new StatusBit(this.recTabDebugStatusBit59,lTabDebugStatusBit59,"Over Load Warning",true,"uiaDebugStatusWords",59),
                new StatusBit(this.recTabDebugStatusBit60,lTabDebugStatusBit60,"Over Load Error",true,"uiaDebugStatusWords",60),
                new StatusBit(this.recTabDebugStatusBit61,lTabDebugStatusBit61,"Eeprom WriteEn",true,"uiaDebugStatusWords",61),
                new StatusBit(this.recTabDebugStatusBit62,lTabDebugStatusBit62,"Calibr Mode En",false,"uiaDebugStatusWords",62)
            };

            // Every GPIO entry is created with the flag set to false, so the GPIO panel shows
            // plain pin states. The warning or error styling used for the true-flagged bits is not
            // applied here. Each entry's bit index is its pin number within uiaDebugGpioStatus.
            this.saGpioStatusBits = new StatusBit[]
            {
                new StatusBit(this.rectPin0,lGPIO0,"GPIO0",false,"uiaDebugGpioStatus",0),
                new StatusBit(this.rectPin1,lGPIO1,"GPIO1",false,"uiaDebugGpioStatus",1),
                new StatusBit(this.rectPin2,lGPIO2,"GPIO2",false,"uiaDebugGpioStatus",2),
                new StatusBit(this.rectPin3,lGPIO3,"GPIO3",false,"uiaDebugGpioStatus",3),
                new StatusBit(this.rectPin4,lGPIO4,"GPIO4",false,"uiaDebugGpioStatus",4),
                new StatusBit(this.rectPin5,lGPIO5,"GPIO5",false,"uiaDebugGpioStatus",5),
                new StatusBit(this.rectPin6,lGPIO6,"GPIO6",false,"uiaDebugGpioStatus",6),
                new StatusBit(this.rectPin7,lGPIO7,"GPIO7",false,"uiaDebugGpioStatus",7),
                new StatusBit(this.rectPin8,lGPIO8,"GPIO8",false,"uiaDebugGpioStatus",8),
                new StatusBit(this.rectPin9,lGPIO9,"GPIO9",false,"uiaDebugGpioStatus",9),
                new StatusBit(this.rectPin10,lGPIO10,"GPIO10",false,"uiaDebugGpioStatus",10),
                new StatusBit(this.rectPin11,lGPIO11,"GPIO11",false,"uiaDebugGpioStatus",11),
                new StatusBit(this.rectPin12,lGPIO12,"GPIO12",false,"uiaDebugGpioStatus",12),
                new StatusBit(this.rectPin13,lGPIO13,"GPIO13",false,"uiaDebugGpioStatus",13),
                new StatusBit(this.rectPin14,lGPIO14,"GPIO14",false,"uiaDebugGpioStatus",14),
                new StatusBit(this.rectPin15,lGPIO15,"GPIO15",false,"uiaDebugGpioStatus",15),
                new StatusBit(this.rectPin16,lGPIO16,"GPIO16",false,"uiaDebugGpioStatus",16),
                new StatusBit(this.rectPin17,lGPIO17,"GPIO17",false,"uiaDebugGpioStatus",17),
                new StatusBit(this.rectPin18,lGPIO18,"GPIO18",false,"uiaDebugGpioStatus",18),
                new StatusBit(this.rectPin19,lGPIO19,"GPIO19",false,"uiaDebugGpioStatus",19),
                new StatusBit(this.rectPin20,lGPIO20,"GPIO20",false,"uiaDebugGpioStatus",20),
                new StatusBit(this.rectPin21,lGPIO21,"GPIO21",false,"uiaDebugGpioStatus",21),
                new StatusBit(this.rectPin22,lGPIO22,"GPIO22",false,"uiaDebugGpioStatus",22),
                new StatusBit(this.rectPin23,lGPIO23,"GPIO23",false,"uiaDebugGpioStatus",23),
                new StatusBit(this.rectPin24,lGPIO24,"GPIO24",false,"uiaDebugGpioStatus",24),
                new StatusBit(this.rectPin25,lGPIO25,"GPIO25",false,"uiaDebugGpioStatus",25),
                new StatusBit(this.rectPin26,lGPIO26,"GPIO26",false,"uiaDebugGpioStatus",26),
                new StatusBit(this.rectPin27,lGPIO27,"GPIO27",false,"uiaDebugGpioStatus",27),
                new StatusBit(this.rectPin28,lGPIO28,"GPIO28",false,"uiaDebugGpioStatus",28),
                new StatusBit(this.rectPin29,lGPIO29,"GPIO29",false,"uiaDebugGpioStatus",29),
                new StatusBit(this.rectPin30,lGPIO30,"GPIO30",false,"uiaDebugGpioStatus",30),
                new StatusBit(this.rectPin31,lGPIO31,"GPIO31",false,"uiaDebugGpioStatus",31),
                new StatusBit(this.rectPin32,lGPIO32,"GPIO32",false,"uiaDebugGpioStatus",32),
                new StatusBit(this.rectPin33,lGPIO33,"GPIO33",false,"uiaDebugGpioStatus",33),
                new StatusBit(this.rectPin34,lGPIO34,"GPIO34",false,"uiaDebugGpioStatus",34),
                new StatusBit(this.rectPin35,lGPIO35,"GPIO35",false,"uiaDebugGpioStatus",35),
                new StatusBit(this.rectPin36,lGPIO36,"GPIO36",false,"uiaDebugGpioStatus",36),
                new StatusBit(this.rectPin37,lGPIO37,"GPIO37",false,"uiaDebugGpioStatus",37),
                new StatusBit(this.rectPin38,lGPIO38,"GPIO38",false,"uiaDebugGpioStatus",38),
                new StatusBit(this.rectPin39,lGPIO39,"GPIO39",false,"uiaDebugGpioStatus",39),
                new StatusBit(this.rectPin40,lGPIO40,"GPIO40",false,"uiaDebugGpioStatus",40),
                new StatusBit(this.rectPin41,lGPIO41,"GPIO41",false,"uiaDebugGpioStatus",41)
            };
            // ================================================================================
            // Monitor
            //
            // Vin::Monitor::StatusWord
            this.saStatusBits = new StatusBit[]
            {
                // fault
                new StatusBit(this.recTabMonitorStatusBit0,lTabMonitorStatusBit0,"Disable Signal",true,"uiStatusWord",0),
                new StatusBit(this.recTabMonitorStatusBit1,lTabMonitorStatusBit1,"PFO 1",true,"uiStatusWord",1),
                new StatusBit(this.recTabMonitorStatusBit2,lTabMonitorStatusBit2,"PFI 1",true,"uiStatusWord",2),
                new StatusBit(this.recTabMonitorStatusBit3,lTabMonitorStatusBit3,"Overload",true,"uiStatusWord",3),
                new StatusBit(this.recTabMonitorStatusBit4,lTabMonitorStatusBit4,"SW Linked",false,"uiStatusWord",4),
                new StatusBit(this.recTabMonitorStatusBit7,lTabMonitorStatusBit7,"OTP B2",true,"uiStatusWord",7)
            };

            // Vin::Monitor::Error indicator
            this.saErrorBits = new StatusBit[]
            {
                new StatusBit(this.recTabMonitorErrorBit0,lTabMonitorErrorBit0,"AC Vin UV",true,"uiErrorIndicator1",0),
                new StatusBit(this.recTabMonitorErrorBit1,lTabMonitorErrorBit1,"AC Vin OV",true,"uiErrorIndicator1",1),
                new StatusBit(this.recTabMonitorErrorBit2,lTabMonitorErrorBit2,"Vout UV",true,"uiErrorIndicator1",2),
                new StatusBit(this.recTabMonitorErrorBit3,lTabMonitorErrorBit3,"Vout OV",true,"uiErrorIndicator1",3),
                new StatusBit(this.recTabMonitorErrorBit4,lTabMonitorErrorBit4,"OCP B1",true,"uiErrorIndicator1",4),
                new StatusBit(this.recTabMonitorErrorBit5,lTabMonitorErrorBit5,"OCP B2",true,"uiErrorIndicator1",5),
                new StatusBit(this.recTabMonitorErrorBit6,lTabMonitorErrorBit6,"AC/DC OCP Prim",true,"uiErrorIndicator1",6),
                new StatusBit(this.recTabMonitorErrorBit7,lTabMonitorErrorBit7,"AC/DC PFC Fail",true,"uiErrorIndicator1",7),
                new StatusBit(this.recTabMonitorErrorBit8,lTabMonitorErrorBit8,"OTP",true,"uiErrorIndicator1",8)
            };

            // Vin::Monitor::Warning indicator
            this.saWarningBits = new StatusBit[]
            {
                new StatusBit(this.recTabMonitorWarningBit0,lTabMonitorWarningBit0,"OCP B1",true,"uiWarningIndicator",0),
                new StatusBit(this.recTabMonitorWarningBit1,lTabMonitorWarningBit1,"OCP B2 ",true,"uiWarningIndicator",1),
                new StatusBit(this.recTabMonitorWarningBit2,lTabMonitorWarningBit2,"OTP",true,"uiWarningIndicator",2)
            };

            // Calibration Indicators

            this.saCalibrationVals = new CalibrationVal[]
            {
                new CalibrationVal( this.tbTabCalibrationCalibValDefault0,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal0,
                                    this.lTabCalibrationCalibVal0,
                                    "Vin L12 Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault1,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal1,
                                    this.lTabCalibrationCalibVal1,
                                    "Vin L23 Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault2,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal2,
                                    this.lTabCalibrationCalibVal2,
                                    "Vin L31 Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault3,
                                    600,
                                    this.tbTabCalibrationCalibVal3,
                                    this.lTabCalibrationCalibVal3,
                                    "Pwm Iprim"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault4,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal4,
                                    this.lTabCalibrationCalibVal4,
                                    "Vout Set Gain1"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault5,
                                    0,
                                    this.tbTabCalibrationCalibVal5,
                                    this.lTabCalibrationCalibVal5,
                                    "Vout Set Offset1"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault6,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal6,
                                    this.lTabCalibrationCalibVal6,
                                    "Vint Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault7,
                                    0,
                                    this.tbTabCalibrationCalibVal7,
                                    this.lTabCalibrationCalibVal7,
                                    "Vint Offset"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault8,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal8,
                                    this.lTabCalibrationCalibVal8,
                                    "Vout Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault9,
                                    0,
                                    this.tbTabCalibrationCalibVal9,
                                    this.lTabCalibrationCalibVal9,
                                    "Vout Offset"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault10,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal10,
                                    this.lTabCalibrationCalibVal10,
                                    "Iout Gain"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault11,
                                    0,
                                    this.tbTabCalibrationCalibVal11,
                                    this.lTabCalibrationCalibVal11,
                                    "Iout Offset"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault12,
                                    2500,
                                    this.tbTabCalibrationCalibVal12,
                                    this.lTabCalibrationCalibVal12,
                                    "Iout PWM"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault13,
                                    50000,
                                    this.tbTabCalibrationCalibVal13,
                                    this.lTabCalibrationCalibVal13,
                                    "Vout PWM"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault14,
                                    0x8000,
                                    this.tbTabCalibrationCalibVal14,
                                    this.lTabCalibrationCalibVal14,
                                    "Vout Set Gain2"),

                new CalibrationVal( this.tbTabCalibrationCalibValDefault15,
                                    0,
                                    this.tbTabCalibrationCalibVal15,
                                    this.lTabCalibrationCalibVal15,
                                    "Vout Set Offset2")
            };

            // This reads the same word and bit, 62 of uiaDebugStatusWords, as the "Calibr Mode En"
            // entry in saDebugStatusBits, so both tabs show the same flag. If the bit moves,
            // update both entries.
            this.saCalibrationStatusBits = new StatusBit[]
            {
                new StatusBit(this.recTabCalibrationStatusBit0,lTabCalibrationStatusBit0,"Calibr Mode Enabled",false,"uiaDebugStatusWords",62)
            };


            // Readback Values

            this.saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(this.tbTabMonitorVinL1,
                                  this.lTabMonitorVinL1,
                                  "VinL12 [Vac]",
                                  "uiVinL1",
                                  this.device.saMonitorReadBackValues[0].sValName),

                new ReadBackValue(this.tbTabMonitorVinL2,
                                  this.lTabMonitorVinL2,
                                  "VinL23 [Vac]",
                                  "uiVinL2",
                                  this.device.saMonitorReadBackValues[1].sValName),

                new ReadBackValue(this.tbTabMonitorVinL3,
                                  this.lTabMonitorVinL3,
                                  "VinL31 [Vac]",
                                  "uiVinL3",
                                  this.device.saMonitorReadBackValues[2].sValName),

                new ReadBackValue(this.tbTabMonitorFreqL1,
                                  this.lTabMonitorFreqL1,
                                  "FreqL12 [Hz]",
                                  "uiFreqL1",
                                  this.device.saMonitorReadBackValues[3].sValName),

                new ReadBackValue(this.tbTabMonitorFreqL2,
                                  this.lTabMonitorFreqL2,
                                  "FreqL23 [Hz]",
                                  "uiFreqL2",
                                  this.device.saMonitorReadBackValues[4].sValName),

                new ReadBackValue(this.tbTabMonitorFreqL3,
                                  this.lTabMonitorFreqL3,
                                  "FreqL31 [Hz]",
                                  "uiFreqL3",
                                  this.device.saMonitorReadBackValues[5].sValName),

                new ReadBackValue(this.tbTabMonitorTamb,
                                  this.lTabMonitorTamb,
                                  "Tamb [degC]",
                                  "uiTamb",
                                  this.device.saMonitorReadBackValues[6].sValName),

                new ReadBackValue(this.tbTabMonitorVout,
                                  this.lTabMonitorVout,
                                  "Vout [V]",
                                  "uiVout",
                                  this.device.saMonitorReadBackValues[7].sValName),

                new ReadBackValue(this.tbTabMonitorIoutB1,
                                  this.lTabMonitorIoutB1,
                                  "Iout B1 [A]",
                                  "uiIoutB1",
                                  this.device.saMonitorReadBackValues[8].sValName),

                new ReadBackValue(this.tbTabMonitorIoutB2,
                                  this.lTabMonitorIoutB2,
                                  "Iout B2 [A]",
                                  "uiIoutB2",
                                  this.device.saMonitorReadBackValues[9].sValName),

                new ReadBackValue(this.tbTabMonitorPout,
                                  this.lTabMonitorPout,
                                  "Pout [W]",
                                  "uiPout",
                                  this.device.saMonitorReadBackValues[10].sValName),

                new ReadBackValue(this.tbTabMonitorTsec,
                                  this.lTabMonitorTsec,
                                  "Tsec [degC]",
                                  "uiTsec",
                                  this.device.saMonitorReadBackValues[13].sValName)
            };

            // The Items.Count guard makes repeat Loaded events (WPF raises Loaded again when a
            // control is re-parented or a tab is shown again) skip the fill, so entries are not
            // duplicated. SelectedIndex 1 picks the second entry of sAxisXRangeInMinutes as the
            // default range, so that array needs at least two entries.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0) { for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++) { cbTabMonitorChart1AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min"); } cbTabMonitorChart1AxisXRange.SelectedIndex = 1; }
            // Chart 2 gets the same range list and default as chart 1. With example entries 1, 5
            // and 10, the box would show "1 min", "5 min" and "10 min" and start on "5 min", index
            // 1. Each box holds its own selection, so the charts' ranges are chosen separately.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0) { for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++) { cbTabMonitorChart2AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min"); } cbTabMonitorChart2AxisXRange.SelectedIndex = 1; }
            // Chart 3 repeats the pattern. All three boxes read sAxisXRangeInMinutes, so editing
            // that array changes every chart's list at once, but only on a first load, since the
            // guard skips later fills. A new chart range box needs its own guarded line like
            // these.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0) { for (int i = 0; i < this.sAxisXRangeInMinutes.Length; i++) { cbTabMonitorChart3AxisXRange.Items.Add(this.sAxisXRangeInMinutes[i] + " min"); } cbTabMonitorChart3AxisXRange.SelectedIndex = 1; }

            // Index 0 of each chart selection is "Off", so the index of a readback value in this
            // list is one more than its index in saReadBackValues. Code that maps the selection
            // back to a value has to subtract one, and a selection of 0 means no chart.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // The list is built from saReadBackValues, assigned just above, so this fill has
                // to stay after that array is built. With 12 readback entries the box holds 13
                // items: index 0 is Off, and index 12 maps to saReadBackValues[11], the Tsec
                // entry. That readback array reads saMonitorReadBackValues up to index 13 and
                // skips 11 and 12, so the device list needs at least 14 entries or the array build
                // throws before this point.
                cbTabMonitorChart1Selection.Items.Add("Off"); for (int i = 0; i < saReadBackValues.Length; i++) { cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName); };
                // This selection is inside the guard, so it is set only on the first fill. Later
                // Loaded events keep whatever chart the user picked, unlike the GPIO and interval
                // selections above, which reset on each load.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // Chart 2 repeats the chart 1 fill. Because the list is filled only on the first load,
            // its names come from the first saReadBackValues array, even though that array is
            // rebuilt on later loads.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // The same order is used here, Off followed by the readbacks, so a given index
                // means the same readback value in all three chart boxes.
                cbTabMonitorChart2Selection.Items.Add("Off"); for (int i = 0; i < saReadBackValues.Length; i++) { cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName); };
                // Chart 2 also starts on Off, index 0.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Chart 3 repeats the pattern once more. Adding an entry to saReadBackValues extends
            // all three lists, but the new name appears only when the lists are first filled,
            // because the guard skips the fill afterwards.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // Items are added one by one to Items, rather than bound through ItemsSource as
                // the interval boxes are. That is what lets Off sit in front of the readback
                // names.
                cbTabMonitorChart3Selection.Items.Add("Off"); for (int i = 0; i < saReadBackValues.Length; i++) { cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName); };
                // Like the other two chart selections, this one is left alone on later loads.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }
            // Documentation

            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // ================================================================================
            // Calibration
            //

            if (this.calib != null) return;
            // The device information text above is set before the early return, so it is refreshed
            // on every load, while everything from here on runs once. The early return skips
            // nothing else, because this is the last section of the handler. The new control is
            // given this panel. By this point saCalibrationVals already holds its 16 entries,
            // whose defaults are 0x8000 (32768) for each gain, 0 for each offset, and 600, 2500
            // and 50000 for the three PWM entries.
            calib = new ucCalibration_LORVOVEL_01(this);
            // Placing the calibration control at column 1, row 1 assumes gTabCalibration defines
            // at least two rows and two columns. The control is created with this panel as its
            // owner before it is added to the grid.
            Grid.SetColumn(this.calib, 1);
            // SetColumn and SetRow only store attached values on the control, and the grid reads
            // them when it lays out its children. Setting both before the Add places the control
            // in the target cell from its first layout pass.
            Grid.SetRow(this.calib, 1);
            // The control is created and added only on the first Loaded event, like the guarded
            // combo box fills above. A control that is already a child elsewhere cannot be added twice.
            gTabCalibration.Children.Add(this.calib);
        }

        /// <summary>
        /// This method takes the raw status bytes and currently leaves the display unchanged.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. Setting Fill from here
        /// touches a WPF element off the UI thread, so that work has to be marshalled through the
        /// Dispatcher.
        /// </summary>
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            // This sets only bit 0 of the debug status panel to red, whatever the elapsed event
            // carries.
            this.Dispatcher.BeginInvoke(new System.Action(() => this.recTabDebugStatusBit0.Fill = Brushes.Red));
        }
    }
}
