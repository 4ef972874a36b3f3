/*
 * Fills, each time the control loads, the class fields that link named device fields to on-screen
 * controls, and prepares the monitor tab's selectors. Status words such as "uiaStatusWords1" or
 * "uiaStatusFaultDspWord" are split into per-bit indicators, "ui" fields such as "uiVout_1" become
 * live read-back values, and EEPROM fields become calibration rows. The tables go into class
 * fields, so any other member of the class that reads them sees the set built by the latest load.
 * The order matters: Initialize runs first, the tables read device.saMonitorReadBackValues while
 * they are built, the chart selectors read saReadBackValues after it exists, and
 * device.UpdateReadInterval runs only after the read-interval selector has a selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.LORBEBEX_01
{
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        #region  Control Functions

        /// <summary>
        /// Loaded handler that builds every table linking device fields to the monitor, test and
        /// calibration controls, then fills the read-interval, chart-range and chart-value
        /// selectors. The tables are rebuilt on every load, while the selectors are filled only
        /// when they are empty.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This is declared without a value and only assigned from the resource lookup further
            // down, so it holds nothing meaningful before that lookup runs.
            string sDeviceText;

            // Initialize runs before anything else in the handler, so everything it sets up is in
            // place before the device members and resources below are read.
            Initialize();

            // This turns the control name into a resource key. The Replace calls are
            // case-sensitive and "ucDeviec" contains a capital letter, so they must run before
            // ToLower; lowercasing first would leave the prefix in place.
            string sControlName = this.Name;
            // String.Replace with an empty replacement deletes every occurrence of the text, not
            // just a leading one, and leaves the string unchanged when it is absent. For example,
            // a name "ucDeviecLORBEBEX-01" becomes "LORBEBEX-01" here, then "LORBEBEX_01" after
            // the hyphen step, and finally "lorbebex_01" as the resource key.
            sControlName = sControlName.Replace("ucDeviec", "");
            // The match is on the literal text, not a pattern, so the dot has no special meaning.
            // A name that doesn't contain this text passes through unchanged.
            sControlName = sControlName.Replace(".xaml.cs", "");
            // Hyphens become underscores so the name matches a resource key.
            sControlName = sControlName.Replace('-', '_');                            // if "-" in name replace with "_"
            // Lowercasing comes last, after every replacement has matched against the original
            // casing.
            sControlName = sControlName.ToLower();                                    // because rm not defined big letters

            // ResourceManager.GetString returns null when no resource has this key, so sDeviceText
            // can be null here.
            sDeviceText = Properties.Resources.ResourceManager.GetString(sControlName);
            // This looks up the same key again as an object, using the culture set on
            // Properties.Resources. ResourceManager.GetObject also yields null when no resource
            // has that key, so oDevImage can be null.
            Object oDevImage = Properties.Resources.ResourceManager.GetObject(sControlName, Properties.Resources.Culture);

            // The device picture comes from one fixed resource, not from the key built above, so
            // renaming the control does not change the image.
            System.Windows.Media.Imaging.BitmapImage uDevImage = Device_Template.ReturnImage((System.Drawing.Bitmap)Properties.Resources.dev_lorbebex_01);
            // The image source is assigned on every load, so it replaces whatever the previous
            // load set. The source comes only from the fixed device picture above, whatever the
            // control's name or key lookup produced.
            imgTabInfoDeviceImage.Source = uDevImage;

            // The read-interval selector lists every entry of device.GetReadIntervals in order and
            // starts on the first one. When that array is empty, nothing is added and nothing is
            // selected.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // The if without braces governs only this for loop, so the Items.Count check
                // decides whether the whole list is added. Items are added in array order, so
                // selector index i always matches device.GetReadIntervals[i].
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // This runs on every pass with the same value. After the first item is added the
                // index changes from -1 to 0, and later passes leave it at 0, so a
                // selection-change notification can come only from that first pass, while the list
                // holds a single item.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            #region GUI Defines

            // Module 1's status indicators each pair a rectangle with a label and read one bit of
            // "uiaStatusWords1". Bit numbers go up to 54, so that source must be at least 55 bits
            // wide. Bits 25, 26, 31, 32, 35 to 38 and 40 to 47 have no indicator here. In the
            // fourth argument, fault-like entries pass true and state entries such as "Hw Enable",
            // "Connected" or "Sine Enabled" pass false.
            saStatusBitsModule1 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule1Bit0,  lTabMonitorStatusModule1Bit0,   "L1 fail",            true,  true,  "uiaStatusWords1",  0),         //Status Bits  
                new StatusBit(recTabMonitorStatusModule1Bit1,  lTabMonitorStatusModule1Bit1,   "Vin12 UV ",         true,  true,  "uiaStatusWords1",  1),
                new StatusBit(recTabMonitorStatusModule1Bit2,  lTabMonitorStatusModule1Bit2,   "Vin12 OV ",         true,  true,  "uiaStatusWords1",  2),
                new StatusBit(recTabMonitorStatusModule1Bit3,  lTabMonitorStatusModule1Bit3,   "Freq12 fail",       true,  true,  "uiaStatusWords1",  3),
                new StatusBit(recTabMonitorStatusModule1Bit4,  lTabMonitorStatusModule1Bit4,   "L2 fail",           true,  true,  "uiaStatusWords1",  4),
                new StatusBit(recTabMonitorStatusModule1Bit5,  lTabMonitorStatusModule1Bit5,   "Vin23 UV",          true,  true,  "uiaStatusWords1",  5),
                new StatusBit(recTabMonitorStatusModule1Bit6,  lTabMonitorStatusModule1Bit6,   "Vin23 OV",          true,  true,  "uiaStatusWords1",  6),
                new StatusBit(recTabMonitorStatusModule1Bit7,  lTabMonitorStatusModule1Bit7,   "Freq23 fail",       true,  true,  "uiaStatusWords1",  7),
                new StatusBit(recTabMonitorStatusModule1Bit8,  lTabMonitorStatusModule1Bit8,   "L3 fail",           true,  true,  "uiaStatusWords1",  8),
                new StatusBit(recTabMonitorStatusModule1Bit9,  lTabMonitorStatusModule1Bit9,   "Vin31 UV",          true,  true,  "uiaStatusWords1",  9),
                new StatusBit(recTabMonitorStatusModule1Bit10,    lTabMonitorStatusModule1Bit10,   "Vin31 OV",          true,  true,  "uiaStatusWords1",  10),
                new StatusBit(recTabMonitorStatusModule1Bit11, lTabMonitorStatusModule1Bit11,   "Freq31 fail",       true,  true,  "uiaStatusWords1",  11),
                new StatusBit(recTabMonitorStatusModule1Bit12, lTabMonitorStatusModule1Bit12,   "Input fail",        true,  true,  "uiaStatusWords1",  12),
                new StatusBit(recTabMonitorStatusModule1Bit13, lTabMonitorStatusModule1Bit13,   "Input OV",          true,  true,  "uiaStatusWords1",  13),
                new StatusBit(recTabMonitorStatusModule1Bit14, lTabMonitorStatusModule1Bit14,   "PBus fail",         true,  true,  "uiaStatusWords1",  14),
                new StatusBit(recTabMonitorStatusModule1Bit15, lTabMonitorStatusModule1Bit15,   "Prim OTP",          true,  true,  "uiaStatusWords1",  15),
                new StatusBit(recTabMonitorStatusModule1Bit16, lTabMonitorStatusModule1Bit16,   "Hw Enable",         false,  true,  "uiaStatusWords1", 16),
                new StatusBit(recTabMonitorStatusModule1Bit17, lTabMonitorStatusModule1Bit17,   "Sec OVP Sw",        true,  true,  "uiaStatusWords1",  17),
                new StatusBit(recTabMonitorStatusModule1Bit18, lTabMonitorStatusModule1Bit18,   "Sec UVP Sw",        true,  true,  "uiaStatusWords1",  18),
                new StatusBit(recTabMonitorStatusModule1Bit19, lTabMonitorStatusModule1Bit19,   "Sec OCP Sw",        true,  true,  "uiaStatusWords1",  19),
                new StatusBit(recTabMonitorStatusModule1Bit20, lTabMonitorStatusModule1Bit20,   "Sec fail",          true,  true,  "uiaStatusWords1",  20),
                new StatusBit(recTabMonitorStatusModule1Bit21, lTabMonitorStatusModule1Bit21,   "Sec OVP Hw",        true,  true,  "uiaStatusWords1",  21),
                new StatusBit(recTabMonitorStatusModule1Bit22, lTabMonitorStatusModule1Bit22,   "Sec OCP Hw",        true,  true,  "uiaStatusWords1",  22),
                new StatusBit(recTabMonitorStatusModule1Bit23, lTabMonitorStatusModule1Bit23,   "Sec OTP",           true,  true,  "uiaStatusWords1",  23),
                new StatusBit(recTabMonitorStatusModule1Bit24, lTabMonitorStatusModule1Bit24,   "TempSensor Fail",   true,  true,  "uiaStatusWords1",  24),
                new StatusBit(recTabMonitorStatusModule1Bit27, lTabMonitorStatusModule1Bit27,   "CAL fail",          true,  true,  "uiaStatusWords1",  27),
                new StatusBit(recTabMonitorStatusModule1Bit28, lTabMonitorStatusModule1Bit28,   "OCP Latch",         true,  true,  "uiaStatusWords1",  28),
                new StatusBit(recTabMonitorStatusModule1Bit29, lTabMonitorStatusModule1Bit29,   "Master Out En",     false,  true,  "uiaStatusWords1", 29),
                new StatusBit(recTabMonitorStatusModule1Bit30, lTabMonitorStatusModule1Bit30,   "OVP Latch",         true,  true,  "uiaStatusWords1",  30),
                new StatusBit(recTabMonitorStatusModule1Bit33, lTabMonitorStatusModule1Bit33,   "Calibration Enabled", false,  true,  "uiaStatusWords1", 33),
                new StatusBit(recTabMonitorStatusModule1Bit34, lTabMonitorStatusModule1Bit34,   "CAN_Silent",         false,  true,  "uiaStatusWords1", 34),
                new StatusBit(recTabMonitorStatusModule1Bit39, lTabMonitorStatusModule1Bit39,   "Settings CRC Fail",  true,  true,  "uiaStatusWords1", 39),
                new StatusBit(recTabMonitorStatusModule1Bit48, lTabMonitorStatusModule1Bit48,   "Connected",          false,  true,  "uiaStatusWords1", 48),
                new StatusBit(recTabMonitorStatusModule1Bit49, lTabMonitorStatusModule1Bit49,   "Sine Enabled",       false,  true,  "uiaStatusWords1", 49),
                new StatusBit(recTabMonitorStatusModule1Bit50, lTabMonitorStatusModule1Bit50,   "Self Test Enabled",  false,  true,  "uiaStatusWords1", 50), 
                new StatusBit(recTabMonitorStatusModule1Bit51, lTabMonitorStatusModule1Bit51,   "Meas. in Process",   false,  true,  "uiaStatusWords1", 51), 
                new StatusBit(recTabMonitorStatusModule1Bit52, lTabMonitorStatusModule1Bit52,   "Measurement Error",  false,  true,  "uiaStatusWords1", 52), 
                new StatusBit(recTabMonitorStatusModule1Bit53, lTabMonitorStatusModule1Bit53,   "Chim Fail",          false,  true,  "uiaStatusWords1", 53), 
                new StatusBit(recTabMonitorStatusModule1Bit54, lTabMonitorStatusModule1Bit54,   "Self Test Fail",     false,  true,  "uiaStatusWords1", 54), 
            };

            // These are the test-layout versions of module 1's status bits, placed in gridOne by
            // the last two arguments, row then column. Bits 0 to 20 take rows 0 to 20 of column 0,
            // bits 21 to 28 take rows 0 to 7 of column 1, and bits 29 and 30 take rows 0 and 1 of
            // column 2. This table lists bits 25 and 26, which the monitor tables leave out, and
            // stops at bit 30.
            saTestStatusBitsModule1 = new StatusBit[]
            {  
                new StatusBit(                              "L1 fail",          true,  true,  "uiaStatusWords1",  0, 0, 0, gridOne, 0, 0),   //Row Column
                new StatusBit(                              "Vin12 UV",         true,  true,  "uiaStatusWords1",  1, 0, 0, gridOne, 1, 0),
                new StatusBit(                              "Vin12 OV",         true,  true,  "uiaStatusWords1",  2, 0, 0, gridOne, 2, 0),
                new StatusBit(                              "Freq12 fail",      true,  true,  "uiaStatusWords1",  3, 0, 0, gridOne, 3, 0),
                new StatusBit(                              "L2 fail",          true,  true,  "uiaStatusWords1",  4, 0, 0, gridOne, 4, 0),
                new StatusBit(                              "Vin23 UV",         true,  true,  "uiaStatusWords1",  5, 0, 0, gridOne, 5, 0),
                new StatusBit(                              "Vin23 OV",         true,  true,  "uiaStatusWords1",  6, 0, 0, gridOne, 6, 0),
                new StatusBit(                              "Freq23 fail",      true,  true,  "uiaStatusWords1",  7, 0, 0, gridOne, 7, 0),
                new StatusBit(                              "L3 fail",          true,  true,  "uiaStatusWords1",  8, 0, 0, gridOne, 8, 0),
                new StatusBit(                              "Vin31 UV",         true,  true,  "uiaStatusWords1",  9, 0, 0, gridOne, 9, 0),
                new StatusBit(                              "Vin31 OV",         true,  true,  "uiaStatusWords1",  10, 0, 0, gridOne, 10, 0),
                new StatusBit(                              "Freq31 fail",      true,  true,  "uiaStatusWords1",  11, 0, 0, gridOne, 11, 0),
                new StatusBit(                              "Input fail",       true,  true,  "uiaStatusWords1",  12, 0, 0, gridOne, 12, 0),
                new StatusBit(                              "Input OV",         true,  true,  "uiaStatusWords1",  13, 0, 0, gridOne, 13, 0),
                new StatusBit(                              "PBus fail",        true,  true,  "uiaStatusWords1",  14, 0, 0, gridOne, 14, 0),
                new StatusBit(                              "Prim OTP",         true,  true,  "uiaStatusWords1",  15, 0, 0, gridOne, 15, 0),
                new StatusBit(                              "Hw Enable",        false,  true,  "uiaStatusWords1", 16, 0, 0, gridOne, 16, 0),
                new StatusBit(                              "Sec OVP Sw",       true,  true,  "uiaStatusWords1",  17, 0, 0, gridOne, 17, 0),
                new StatusBit(                              "Sec UVP Sw",       true,  true,  "uiaStatusWords1",  18, 0, 0, gridOne, 18, 0),
                new StatusBit(                              "Sec OCP Sw",       true,  true,  "uiaStatusWords1",  19, 0, 0, gridOne, 19, 0),
                new StatusBit(                              "Sec fail",         true,  true,  "uiaStatusWords1",  20, 0, 0, gridOne, 20, 0),
                new StatusBit(                              "Sec OVP Hw",       true,  true,  "uiaStatusWords1",  21, 0, 0, gridOne, 0, 1),
                new StatusBit(                              "Sec OCP Hw",       true,  true,  "uiaStatusWords1",  22, 0, 0, gridOne, 1, 1),
                new StatusBit(                              "Sec OTP",          true,  true,  "uiaStatusWords1",  23, 0, 0, gridOne, 2, 1),
                new StatusBit(                              "TempSensor Fail",  true,  true,  "uiaStatusWords1",  24, 0, 0, gridOne, 3, 1),
                new StatusBit(                              "CHIM_fail",        true,  true,  "uiaStatusWords1",  25, 0, 0, gridOne, 4, 1),
                new StatusBit(                              "CHIM_Selftest_fail",        true,  true,  "uiaStatusWords1",  26, 0, 0, gridOne, 5, 1),
                new StatusBit(                              "CAL fail",         true,  true,  "uiaStatusWords1",  27, 0, 0, gridOne, 6, 1),
                new StatusBit(                              "OCP Latch",        true,  true,  "uiaStatusWords1",  28, 0, 0, gridOne, 7, 1),
                new StatusBit(                              "Master Out En",    false,   true,  "uiaStatusWords1", 29, 0, 0, gridOne, 0, 2),
                new StatusBit(                              "OVP Latch",        true,  true,  "uiaStatusWords1",  30, 0, 0, gridOne, 1, 2),
            };

            // This is the same bit layout as module 1, read from "uiaStatusWords2". The three
            // module tables are kept entry for entry in parallel, so a bit added to one module is
            // normally added to all three.
            saStatusBitsModule2 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule2Bit0,  lTabMonitorStatusModule2Bit0,   "L1 fail",            true,  true,  "uiaStatusWords2",  0),         //Status Bits  
                new StatusBit(recTabMonitorStatusModule2Bit1,  lTabMonitorStatusModule2Bit1,   "Vin12 UV ",         true,  true,  "uiaStatusWords2",  1),
                new StatusBit(recTabMonitorStatusModule2Bit2,  lTabMonitorStatusModule2Bit2,   "Vin12 OV ",         true,  true,  "uiaStatusWords2",  2),
                new StatusBit(recTabMonitorStatusModule2Bit3,  lTabMonitorStatusModule2Bit3,   "Freq12 fail",       true,  true,  "uiaStatusWords2",  3),
                new StatusBit(recTabMonitorStatusModule2Bit4,  lTabMonitorStatusModule2Bit4,   "L2 fail",           true,  true,  "uiaStatusWords2",  4),
                new StatusBit(recTabMonitorStatusModule2Bit5,  lTabMonitorStatusModule2Bit5,   "Vin23 UV",          true,  true,  "uiaStatusWords2",  5),
                new StatusBit(recTabMonitorStatusModule2Bit6,  lTabMonitorStatusModule2Bit6,   "Vin23 OV",          true,  true,  "uiaStatusWords2",  6),
                new StatusBit(recTabMonitorStatusModule2Bit7,  lTabMonitorStatusModule2Bit7,   "Freq23 fail",       true,  true,  "uiaStatusWords2",  7),
                new StatusBit(recTabMonitorStatusModule2Bit8,  lTabMonitorStatusModule2Bit8,   "L3 fail",           true,  true,  "uiaStatusWords2",  8),
                new StatusBit(recTabMonitorStatusModule2Bit9,  lTabMonitorStatusModule2Bit9,   "Vin31 UV",          true,  true,  "uiaStatusWords2",  9),
                new StatusBit(recTabMonitorStatusModule2Bit10,    lTabMonitorStatusModule2Bit10,   "Vin31 OV",          true,  true,  "uiaStatusWords2",  10),
                new StatusBit(recTabMonitorStatusModule2Bit11, lTabMonitorStatusModule2Bit11,   "Freq31 fail",       true,  true,  "uiaStatusWords2",  11),
                new StatusBit(recTabMonitorStatusModule2Bit12, lTabMonitorStatusModule2Bit12,   "Input fail",        true,  true,  "uiaStatusWords2",  12),
                new StatusBit(recTabMonitorStatusModule2Bit13, lTabMonitorStatusModule2Bit13,   "Input OV",          true,  true,  "uiaStatusWords2",  13),
                new StatusBit(recTabMonitorStatusModule2Bit14, lTabMonitorStatusModule2Bit14,   "PBus fail",         true,  true,  "uiaStatusWords2",  14),
                new StatusBit(recTabMonitorStatusModule2Bit15, lTabMonitorStatusModule2Bit15,   "Prim OTP",          true,  true,  "uiaStatusWords2",  15),
                new StatusBit(recTabMonitorStatusModule2Bit16, lTabMonitorStatusModule2Bit16,   "Hw Enable",         false,  true,  "uiaStatusWords2", 16),
                new StatusBit(recTabMonitorStatusModule2Bit17, lTabMonitorStatusModule2Bit17,   "Sec OVP Sw",        true,  true,  "uiaStatusWords2",  17),
                new StatusBit(recTabMonitorStatusModule2Bit18, lTabMonitorStatusModule2Bit18,   "Sec UVP Sw",        true,  true,  "uiaStatusWords2",  18),
                new StatusBit(recTabMonitorStatusModule2Bit19, lTabMonitorStatusModule2Bit19,   "Sec OCP Sw",        true,  true,  "uiaStatusWords2",  19),
                new StatusBit(recTabMonitorStatusModule2Bit20, lTabMonitorStatusModule2Bit20,   "Sec fail",          true,  true,  "uiaStatusWords2",  20),
                new StatusBit(recTabMonitorStatusModule2Bit21, lTabMonitorStatusModule2Bit21,   "Sec OVP Hw",        true,  true,  "uiaStatusWords2",  21),
                new StatusBit(recTabMonitorStatusModule2Bit22, lTabMonitorStatusModule2Bit22,   "Sec OCP Hw",        true,  true,  "uiaStatusWords2",  22),
                new StatusBit(recTabMonitorStatusModule2Bit23, lTabMonitorStatusModule2Bit23,   "Sec OTP",           true,  true,  "uiaStatusWords2",  23),
                new StatusBit(recTabMonitorStatusModule2Bit24, lTabMonitorStatusModule2Bit24,   "TempSensor Fail",   true,  true,  "uiaStatusWords2",  24),
                new StatusBit(recTabMonitorStatusModule2Bit27, lTabMonitorStatusModule2Bit27,   "CAL fail",          true,  true,  "uiaStatusWords2",  27),
                new StatusBit(recTabMonitorStatusModule2Bit28, lTabMonitorStatusModule2Bit28,   "OCP Latch",         true,  true,  "uiaStatusWords2",  28),
                new StatusBit(recTabMonitorStatusModule2Bit29, lTabMonitorStatusModule2Bit29,   "Master Out En",     false,  true,  "uiaStatusWords2", 29),
                new StatusBit(recTabMonitorStatusModule2Bit30, lTabMonitorStatusModule2Bit30,   "OVP Latch",         true,  true,  "uiaStatusWords2",  30),
                new StatusBit(recTabMonitorStatusModule2Bit33, lTabMonitorStatusModule2Bit33,   "Calibration Enabled", false,  true,  "uiaStatusWords2", 33),
                new StatusBit(recTabMonitorStatusModule2Bit34, lTabMonitorStatusModule2Bit34,   "CAN_Silent",         false,  true,  "uiaStatusWords2", 34),
                new StatusBit(recTabMonitorStatusModule2Bit39, lTabMonitorStatusModule2Bit39,   "Settings CRC Fail",  true,  true,  "uiaStatusWords2", 39),
                new StatusBit(recTabMonitorStatusModule2Bit48, lTabMonitorStatusModule2Bit48,   "Connected",          false,  true,  "uiaStatusWords2", 48),
                new StatusBit(recTabMonitorStatusModule2Bit49, lTabMonitorStatusModule2Bit49,   "Sine Enabled",       false,  true,  "uiaStatusWords2", 49),
                new StatusBit(recTabMonitorStatusModule2Bit50, lTabMonitorStatusModule2Bit50,   "Self Test Enabled",  false,  true,  "uiaStatusWords2", 50), 
                new StatusBit(recTabMonitorStatusModule2Bit51, lTabMonitorStatusModule2Bit51,   "Meas. in Process",   false,  true,  "uiaStatusWords2", 51), 
                new StatusBit(recTabMonitorStatusModule2Bit52, lTabMonitorStatusModule2Bit52,   "Measurement Error",  false,  true,  "uiaStatusWords2", 52), 
                new StatusBit(recTabMonitorStatusModule2Bit53, lTabMonitorStatusModule2Bit53,   "Chim Fail",          false,  true,  "uiaStatusWords2", 53), 
                new StatusBit(recTabMonitorStatusModule2Bit54, lTabMonitorStatusModule2Bit54,   "Self Test Fail",     false,  true,  "uiaStatusWords2", 54), 
            };

            // This is the same bit layout as modules 1 and 2, read from "uiaStatusWords3".
            saStatusBitsModule3 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule3Bit0,  lTabMonitorStatusModule3Bit0,   "L1 fail",            true,  true, "uiaStatusWords3",     0),         //Status Bits  
                new StatusBit(recTabMonitorStatusModule3Bit1,  lTabMonitorStatusModule3Bit1,   "Vin12 UV ",         true,  true, "uiaStatusWords3",     1),
                new StatusBit(recTabMonitorStatusModule3Bit2,  lTabMonitorStatusModule3Bit2,   "Vin12 OV ",         true,  true, "uiaStatusWords3",     2),
                new StatusBit(recTabMonitorStatusModule3Bit3,  lTabMonitorStatusModule3Bit3,   "Freq12 fail",       true,  true, "uiaStatusWords3",     3),
                new StatusBit(recTabMonitorStatusModule3Bit4,  lTabMonitorStatusModule3Bit4,   "L2 fail",           true,  true, "uiaStatusWords3",     4),
                new StatusBit(recTabMonitorStatusModule3Bit5,  lTabMonitorStatusModule3Bit5,   "Vin23 UV",          true,  true, "uiaStatusWords3",     5),
                new StatusBit(recTabMonitorStatusModule3Bit6,  lTabMonitorStatusModule3Bit6,   "Vin23 OV",          true,  true, "uiaStatusWords3",     6),
                new StatusBit(recTabMonitorStatusModule3Bit7,  lTabMonitorStatusModule3Bit7,   "Freq23 fail",       true,  true, "uiaStatusWords3",     7),
                new StatusBit(recTabMonitorStatusModule3Bit8,  lTabMonitorStatusModule3Bit8,   "L3 fail",           true,  true, "uiaStatusWords3",     8),
                new StatusBit(recTabMonitorStatusModule3Bit9,  lTabMonitorStatusModule3Bit9,   "Vin31 UV",          true,  true, "uiaStatusWords3",     9),
                new StatusBit(recTabMonitorStatusModule3Bit10,    lTabMonitorStatusModule3Bit10,   "Vin31 OV",          true,  true, "uiaStatusWords3",    10),
                new StatusBit(recTabMonitorStatusModule3Bit11, lTabMonitorStatusModule3Bit11,   "Freq31 fail",       true,  true, "uiaStatusWords3",    11),
                new StatusBit(recTabMonitorStatusModule3Bit12, lTabMonitorStatusModule3Bit12,   "Input fail",        true,  true, "uiaStatusWords3",    12),
                new StatusBit(recTabMonitorStatusModule3Bit13, lTabMonitorStatusModule3Bit13,   "Input OV",          true,  true, "uiaStatusWords3",    13),
                new StatusBit(recTabMonitorStatusModule3Bit14, lTabMonitorStatusModule3Bit14,   "PBus fail",         true,  true, "uiaStatusWords3",    14),
                new StatusBit(recTabMonitorStatusModule3Bit15, lTabMonitorStatusModule3Bit15,   "Prim OTP",          true,  true, "uiaStatusWords3",    15),
                new StatusBit(recTabMonitorStatusModule3Bit16, lTabMonitorStatusModule3Bit16,   "Hw Enable",         false,  true, "uiaStatusWords3",   16),
                new StatusBit(recTabMonitorStatusModule3Bit17, lTabMonitorStatusModule3Bit17,   "Sec OVP Sw",        true,  true, "uiaStatusWords3",    17),
                new StatusBit(recTabMonitorStatusModule3Bit18, lTabMonitorStatusModule3Bit18,   "Sec UVP Sw",        true,  true, "uiaStatusWords3",    18),
                new StatusBit(recTabMonitorStatusModule3Bit19, lTabMonitorStatusModule3Bit19,   "Sec OCP Sw",        true,  true, "uiaStatusWords3",    19),
                new StatusBit(recTabMonitorStatusModule3Bit20, lTabMonitorStatusModule3Bit20,   "Sec fail",          true,  true, "uiaStatusWords3",    20),
                new StatusBit(recTabMonitorStatusModule3Bit21, lTabMonitorStatusModule3Bit21,   "Sec OVP Hw",        true,  true, "uiaStatusWords3",    21),
                new StatusBit(recTabMonitorStatusModule3Bit22, lTabMonitorStatusModule3Bit22,   "Sec OCP Hw",        true,  true, "uiaStatusWords3",    22),
                new StatusBit(recTabMonitorStatusModule3Bit23, lTabMonitorStatusModule3Bit23,   "Sec OTP",           true,  true, "uiaStatusWords3",    23),
                new StatusBit(recTabMonitorStatusModule3Bit24, lTabMonitorStatusModule3Bit24,   "TempSensor Fail",   true,  true, "uiaStatusWords3",    24),
                new StatusBit(recTabMonitorStatusModule3Bit27, lTabMonitorStatusModule3Bit27,   "CAL fail",          true,  true, "uiaStatusWords3",    27),
                new StatusBit(recTabMonitorStatusModule3Bit28, lTabMonitorStatusModule3Bit28,   "OCP Latch",         true,  true, "uiaStatusWords3",    28),
                new StatusBit(recTabMonitorStatusModule3Bit29, lTabMonitorStatusModule3Bit29,   "Master Out En",     false,  true, "uiaStatusWords3",   29),
                new StatusBit(recTabMonitorStatusModule3Bit30, lTabMonitorStatusModule3Bit30,   "OVP Latch",         true,  true, "uiaStatusWords3",    30),
                new StatusBit(recTabMonitorStatusModule3Bit33, lTabMonitorStatusModule3Bit33,   "Calibration Enabled", false,  true, "uiaStatusWords3",   33),
                new StatusBit(recTabMonitorStatusModule3Bit34, lTabMonitorStatusModule3Bit34,   "CAN_Silent",         false,  true, "uiaStatusWords3",   34),
                new StatusBit(recTabMonitorStatusModule3Bit39, lTabMonitorStatusModule3Bit39,   "Settings CRC Fail",  true,  true, "uiaStatusWords3",    39),
                new StatusBit(recTabMonitorStatusModule3Bit48, lTabMonitorStatusModule3Bit48,   "Connected",          false,  true, "uiaStatusWords3",   48),
                new StatusBit(recTabMonitorStatusModule3Bit49, lTabMonitorStatusModule3Bit49,   "Sine Enabled",       false,  true, "uiaStatusWords3",   49),
                new StatusBit(recTabMonitorStatusModule3Bit50, lTabMonitorStatusModule3Bit50,   "Self Test Enabled",  false,  true, "uiaStatusWords3",   50), 
                new StatusBit(recTabMonitorStatusModule3Bit51, lTabMonitorStatusModule3Bit51,   "Meas. in Process",   false,  true, "uiaStatusWords3",   51), 
                new StatusBit(recTabMonitorStatusModule3Bit52, lTabMonitorStatusModule3Bit52,   "Measurement Error",  false,  true, "uiaStatusWords3",   52), 
                new StatusBit(recTabMonitorStatusModule3Bit53, lTabMonitorStatusModule3Bit53,   "Chim Fail",          false,  true, "uiaStatusWords3",   53), 
                new StatusBit(recTabMonitorStatusModule3Bit54, lTabMonitorStatusModule3Bit54,   "Self Test Fail",     false,  true, "uiaStatusWords3",   54), 
            };

            // These are DSP status bits 0 to 20 of "uiaStatusWords4". Bits 0 to 16 pass false for
            // both flags and bits 17 to 20 pass true, so the last four are configured like the
            // fault entries of the module tables.
            saStatusBitsDsp1 = new StatusBit[]
            {  
                //Dsp
                new StatusBit(recTabMonitorStatusDsp1Bit0,  lTabMonitorStatusDsp1Bit0,  "ReqModulInput1",  false,  false,  "uiaStatusWords4",  0),  
                new StatusBit(recTabMonitorStatusDsp1Bit1,  lTabMonitorStatusDsp1Bit1,  "ReqModulInput2",  false,  false,  "uiaStatusWords4",  1),  
                new StatusBit(recTabMonitorStatusDsp1Bit2,  lTabMonitorStatusDsp1Bit2,  "ReqModulInput3",  false,  false,  "uiaStatusWords4",  2),  
                new StatusBit(recTabMonitorStatusDsp1Bit3,  lTabMonitorStatusDsp1Bit3,  "ReqModulOut1",    false,  false,  "uiaStatusWords4",  3),   
                new StatusBit(recTabMonitorStatusDsp1Bit4,  lTabMonitorStatusDsp1Bit4,  "ReqModulOut2",    false,  false,  "uiaStatusWords4",  4),   
                new StatusBit(recTabMonitorStatusDsp1Bit5,  lTabMonitorStatusDsp1Bit5,  "ReqModulOut3",    false,  false,  "uiaStatusWords4",  5),   
                new StatusBit(recTabMonitorStatusDsp1Bit6,  lTabMonitorStatusDsp1Bit6,  "ModulInput1",     false,  false,  "uiaStatusWords4",  6),   
                new StatusBit(recTabMonitorStatusDsp1Bit7,  lTabMonitorStatusDsp1Bit7,  "ModulInput2",     false,  false,  "uiaStatusWords4",  7),   
                new StatusBit(recTabMonitorStatusDsp1Bit8,  lTabMonitorStatusDsp1Bit8,  "ModulInput3",     false,  false,  "uiaStatusWords4",  8),   
                new StatusBit(recTabMonitorStatusDsp1Bit9,  lTabMonitorStatusDsp1Bit9,  "ModulOut1",       false,  false,  "uiaStatusWords4",  9),   
                new StatusBit(recTabMonitorStatusDsp1Bit10,  lTabMonitorStatusDsp1Bit10,  "ModulOut2",       false,  false,  "uiaStatusWords4",  10),   
                new StatusBit(recTabMonitorStatusDsp1Bit11, lTabMonitorStatusDsp1Bit11,  "ModulOut3",       false,  false,  "uiaStatusWords4",  11),   
                new StatusBit(recTabMonitorStatusDsp1Bit12, lTabMonitorStatusDsp1Bit12, "Reserved",        false,  false,  "uiaStatusWords4",  12),
                new StatusBit(recTabMonitorStatusDsp1Bit13, lTabMonitorStatusDsp1Bit13,  "MasterCtrl",      false,  false,  "uiaStatusWords4",  13),   
                new StatusBit(recTabMonitorStatusDsp1Bit14, lTabMonitorStatusDsp1Bit14, "MasterCtrlreceiv",false,  false,  "uiaStatusWords4",  14),   
                new StatusBit(recTabMonitorStatusDsp1Bit15,    lTabMonitorStatusDsp1Bit15,  "Master",         false,  false,  "uiaStatusWords4",  15),   
                new StatusBit(recTabMonitorStatusDsp1Bit16, lTabMonitorStatusDsp1Bit16, "NA dsp status bit 16" ,false,  false,  "uiaStatusWords4",  16),
                new StatusBit(recTabMonitorStatusDsp1Bit17, lTabMonitorStatusDsp1Bit17, "NA dsp status bit 17" ,true,  true,  "uiaStatusWords4",  17),
                new StatusBit(recTabMonitorStatusDsp1Bit18, lTabMonitorStatusDsp1Bit18, "NA dsp status bit 18" ,true,  true,  "uiaStatusWords4",  18),
                new StatusBit(recTabMonitorStatusDsp1Bit19, lTabMonitorStatusDsp1Bit19, "NA dsp status bit 19" ,true,  true,  "uiaStatusWords4",  19),
                new StatusBit(recTabMonitorStatusDsp1Bit20, lTabMonitorStatusDsp1Bit20, "NA dsp status bit 20" ,true,  true,  "uiaStatusWords4",  20),
            };

            // The DSP fault word has one indicator for every bit from 0 to 31, so it covers a full
            // 32-bit word. Every entry passes true for both flags, reserved bits included.
            saStatusFaultBitsDsp1 = new StatusBit[]
            {  

                //DspFaultWord
                new StatusBit(recTabMonitorStatusFaultDsp1Bit0,  lTabMonitorStatusFaultDsp1Bit0,   "Reserve B0",              true,  true, "uiaStatusFaultDspWord", 0),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit1,  lTabMonitorStatusFaultDsp1Bit1,   "Reserve B1",              true,  true, "uiaStatusFaultDspWord", 1),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit2,  lTabMonitorStatusFaultDsp1Bit2,   "Reserve B2",              true,  true, "uiaStatusFaultDspWord", 2),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit3,  lTabMonitorStatusFaultDsp1Bit3,   "Reserve B3",             true,  true, "uiaStatusFaultDspWord", 3),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit4,  lTabMonitorStatusFaultDsp1Bit4,   "Reserve B4",              true,  true, "uiaStatusFaultDspWord", 4),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit5,  lTabMonitorStatusFaultDsp1Bit5,   "OTP",                     true,  true, "uiaStatusFaultDspWord", 5),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit6,  lTabMonitorStatusFaultDsp1Bit6,   "I2C Fault",                   true,  true, "uiaStatusFaultDspWord", 6),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit7,  lTabMonitorStatusFaultDsp1Bit7,   "CAN Fault",                 true,  true, "uiaStatusFaultDspWord", 7),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit8,  lTabMonitorStatusFaultDsp1Bit8,   "EEPROM CRC Fault",       true,  true, "uiaStatusFaultDspWord", 8),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit9,  lTabMonitorStatusFaultDsp1Bit9,   "Bad HW Revision",        true,  true, "uiaStatusFaultDspWord", 9),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit10, lTabMonitorStatusFaultDsp1Bit10,  "Reserve B10",             true,  true, "uiaStatusFaultDspWord", 10),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit11, lTabMonitorStatusFaultDsp1Bit11,  "CAN Module 1",            true,  true, "uiaStatusFaultDspWord", 11),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit12, lTabMonitorStatusFaultDsp1Bit12,  "CAN Module 2",            true,  true, "uiaStatusFaultDspWord", 12),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit13, lTabMonitorStatusFaultDsp1Bit13,  "CAN_Module 3",            true,  true, "uiaStatusFaultDspWord", 13),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit14, lTabMonitorStatusFaultDsp1Bit14,  "Opposite DSP Err",        true,  true, "uiaStatusFaultDspWord", 14),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit15, lTabMonitorStatusFaultDsp1Bit15,  "Latched",                 true,  true, "uiaStatusFaultDspWord", 15),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit16, lTabMonitorStatusFaultDsp1Bit16,  "ModuleInput1On",          true,  true, "uiaStatusFaultDspWord", 16),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit17, lTabMonitorStatusFaultDsp1Bit17,  "ModuleInput1Off",         true,  true, "uiaStatusFaultDspWord", 17),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit18, lTabMonitorStatusFaultDsp1Bit18,  "ModuleInput2On",          true,  true, "uiaStatusFaultDspWord", 18),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit19, lTabMonitorStatusFaultDsp1Bit19,  "ModuleInput2Off",         true,  true, "uiaStatusFaultDspWord", 19),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit20, lTabMonitorStatusFaultDsp1Bit20,  "ModuleInput3On",          true,  true, "uiaStatusFaultDspWord", 20),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit21, lTabMonitorStatusFaultDsp1Bit21,  "ModuleInput3Off",         true,  true, "uiaStatusFaultDspWord", 21),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit22, lTabMonitorStatusFaultDsp1Bit22,  "ModuleOut1On",            true,  true, "uiaStatusFaultDspWord", 22),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit23, lTabMonitorStatusFaultDsp1Bit23,  "ModuleOut1Off",           true,  true, "uiaStatusFaultDspWord", 23),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit24, lTabMonitorStatusFaultDsp1Bit24,  "ModuleOut2On",            true,  true, "uiaStatusFaultDspWord", 24),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit25, lTabMonitorStatusFaultDsp1Bit25,  "ModuleOut2Off",           true,  true, "uiaStatusFaultDspWord", 25),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit26, lTabMonitorStatusFaultDsp1Bit26,  "ModuleOut3On",            true,  true, "uiaStatusFaultDspWord", 26),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit27, lTabMonitorStatusFaultDsp1Bit27,  "ModuleOut3Off",           true,  true, "uiaStatusFaultDspWord", 27),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit28, lTabMonitorStatusFaultDsp1Bit28,  "Reserve B28",             true,  true, "uiaStatusFaultDspWord", 28),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit29, lTabMonitorStatusFaultDsp1Bit29,  "Reserve B29",             true,  true, "uiaStatusFaultDspWord", 29),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit30, lTabMonitorStatusFaultDsp1Bit30,  "Reserve B30",             true,  true, "uiaStatusFaultDspWord", 30),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit31, lTabMonitorStatusFaultDsp1Bit31,  "Reserve B31 ",            true,  true, "uiaStatusFaultDspWord", 31),
            };

            // The DSP global word covers bits 0 to 15 only, and every entry passes false for both
            // flags.
            saStatusGlobalBitsDsp1 = new StatusBit[]
            {  
                //DspGlobalWord
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit0,  lTabMonitorStatusGlobalDsp1Bit0,    "AddrDone",           false,  false,  "uiaStatusGlobalDspWord",  0),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit1,  lTabMonitorStatusGlobalDsp1Bit1,    "InAdrDsp",           false,  false,  "uiaStatusGlobalDspWord",  1),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit2,  lTabMonitorStatusGlobalDsp1Bit2,    "EnableUserPin",      false,  false,  "uiaStatusGlobalDspWord",  2),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit3,  lTabMonitorStatusGlobalDsp1Bit3,    "ClrFault1",          false,  false,  "uiaStatusGlobalDspWord",  3),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit4,  lTabMonitorStatusGlobalDsp1Bit4,    "ClrFault2",          false,  false,  "uiaStatusGlobalDspWord",  4),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit5,  lTabMonitorStatusGlobalDsp1Bit5,    "ClrFault3",          false,  false,  "uiaStatusGlobalDspWord",  5),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit6,  lTabMonitorStatusGlobalDsp1Bit6,    "Calib",              false,  false,  "uiaStatusGlobalDspWord",  6),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit7,  lTabMonitorStatusGlobalDsp1Bit7,    "EnableUserPinOppos", false,  false,  "uiaStatusGlobalDspWord",  7),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit8,  lTabMonitorStatusGlobalDsp1Bit8,    "FwVersion1",         false,  false,  "uiaStatusGlobalDspWord",  8),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit9,  lTabMonitorStatusGlobalDsp1Bit9,    "FwVersion2",         false,  false,  "uiaStatusGlobalDspWord",  9),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit10, lTabMonitorStatusGlobalDsp1Bit10,   "FwVersion3",         false,  false,  "uiaStatusGlobalDspWord",  10),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit11, lTabMonitorStatusGlobalDsp1Bit11,   "BslModul1",          false,  false,  "uiaStatusGlobalDspWord",  11),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit12, lTabMonitorStatusGlobalDsp1Bit12,   "BslModul2",          false,  false,  "uiaStatusGlobalDspWord",  12),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit13, lTabMonitorStatusGlobalDsp1Bit13,   "BslModul3",          false,  false,  "uiaStatusGlobalDspWord",  13),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit14, lTabMonitorStatusGlobalDsp1Bit14,   "CAN_SCI",            false,  false,  "uiaStatusGlobalDspWord",  14),  
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit15, lTabMonitorStatusGlobalDsp1Bit15,   "SCI_CAN",            false,  false,  "uiaStatusGlobalDspWord",  15),
            };

            // These are module 1's calibration fields. Each entry links an EEPROM text box, a
            // default value, an edit text box and a label. The EEPROM field numbers jump from 13
            // to 16, so 14 and 15 are never used here. The defaults fall into fixed groups: 32768
            // for gains and several other entries, 0 for the Vin offsets and "Iout PWM", 600 for
            // "Iout Offset", and separate values for the CHIM entries.
            saCalibrationValsModule1 = new CalibrationVal[]
            {  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom0,   32768,   tbTabCalibrationModule1CalibVal0,  lTabCalibrationModule1CalibVal0,  "Vout Gain"              ),  //'Vout Gain = (32768*value)/4096                                       
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom1,   32768,   tbTabCalibrationModule1CalibVal1,  lTabCalibrationModule1CalibVal1,  "Vout Offset"            ),  //'Vout Offset 
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom2,   32768,   tbTabCalibrationModule1CalibVal2,  lTabCalibrationModule1CalibVal2,  "Iout Gain"              ),  //'Iout Gain = (32768*value)/4096  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom3,      600,   tbTabCalibrationModule1CalibVal3,  lTabCalibrationModule1CalibVal3,  "Iout Offset"            ),  //'Iout Offset = /(2.44140625V/81)*1000000/10  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom4,   32768,   tbTabCalibrationModule1CalibVal4,  lTabCalibrationModule1CalibVal4,  "Vin L12 Gain"           ),  //'Vin L12 Gain  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom5,       0,   tbTabCalibrationModule1CalibVal5,  lTabCalibrationModule1CalibVal5,  "Vin L12 Offset"         ),  //'Vin L12 Offset  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom6,   32768,   tbTabCalibrationModule1CalibVal6,  lTabCalibrationModule1CalibVal6,  "Vin L23 Gain"           ),  //'Vin L23 Gain  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom7,       0,   tbTabCalibrationModule1CalibVal7,  lTabCalibrationModule1CalibVal7,  "Vin L23 Offset"         ),  //'Vin L23 Offset  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom8,   32768,   tbTabCalibrationModule1CalibVal8,  lTabCalibrationModule1CalibVal8,  "Vin L31 Gain"           ),  //'Vin L31 Gain  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom9,       0,   tbTabCalibrationModule1CalibVal9,  lTabCalibrationModule1CalibVal9,  "Vin L31 Offset"         ),  //'Vin L31 Offset  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom10,  32768,   tbTabCalibrationModule1CalibVal10, lTabCalibrationModule1CalibVal10, "Vout PWM"     ),  //'Vout Ref  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom11,      0,   tbTabCalibrationModule1CalibVal11, lTabCalibrationModule1CalibVal11, "Iout PWM"     ),  //'Iout Ref  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom12,   2500,   tbTabCalibrationModule1CalibVal12, lTabCalibrationModule1CalibVal12, "CHIM Gain"     ),  //'CHIM Gain  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom13,  50000,   tbTabCalibrationModule1CalibVal13, lTabCalibrationModule1CalibVal13, "CHIM Offset"   ),  //'CHIM Offset  
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom16,   2400,   tbTabCalibrationModule1CalibVal16, lTabCalibrationModule1CalibVal16, "CHIM Treshold"  ),  // CHIM Treshold
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom17,    200,   tbTabCalibrationModule1CalibVal17, lTabCalibrationModule1CalibVal17, "CHIM Selftest Error " ),  // CHIM measured but Selftest active
            };

            // These are calibration-tab indicators for bits that the monitor tab already shows:
            // bit 39, and bits 27 and 33 under other labels. One bit of "uiaStatusWords1"
            // therefore drives two indicators, and the "_Copy" controls must stay on the same bit
            // numbers as their monitor counterparts.
            saCalibrationStatusBitsModule1 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule1Bit39_Copy,  lTabMonitorStatusModule1Bit39_Copy,  "Settings CRC Fail",true,  true, "uiaStatusWords1",  39),  //Status Bits  
                new StatusBit(recTabCalibrationModule1StatusBit0,    lTabCalibrationModule1StatusBit0,    "Calibration CRC Fail",true,true, "uiaStatusWords1",  27),  //Status Bits  
                new StatusBit(recTabCalibrationModule1StatusBit1,    lTabCalibrationModule1StatusBit1,    "Calibration Enabled",false,false, "uiaStatusWords1",  33),  //Status Bits  
            };

            // These are module 2's calibration fields, with the same labels and defaults as module
            // 1, in the same order.
            saCalibrationValsModule2 = new CalibrationVal[]
            {  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom0,   32768,   tbTabCalibrationModule2CalibVal0, lTabCalibrationModule2CalibVal0,  "Vout Gain"             ),  //'Vout Gain = (32768*value)/4096                                       
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom1,   32768,   tbTabCalibrationModule2CalibVal1, lTabCalibrationModule2CalibVal1,  "Vout Offset"           ),  //'Vout Offset 
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom2,   32768,   tbTabCalibrationModule2CalibVal2, lTabCalibrationModule2CalibVal2,  "Iout Gain"             ),  //'Iout Gain = (32768*value)/4096  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom3,      600,   tbTabCalibrationModule2CalibVal3, lTabCalibrationModule2CalibVal3,  "Iout Offset"           ),  //'Iout Offset = /(2.44140625V/81)*1000000/10  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom4,   32768,   tbTabCalibrationModule2CalibVal4, lTabCalibrationModule2CalibVal4,  "Vin L12 Gain"          ),  //'Vin L12 Gain  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom5,       0,   tbTabCalibrationModule2CalibVal5, lTabCalibrationModule2CalibVal5,  "Vin L12 Offset"        ),  //'Vin L12 Offset  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom6,   32768,   tbTabCalibrationModule2CalibVal6, lTabCalibrationModule2CalibVal6,  "Vin L23 Gain"          ),  //'Vin L23 Gain  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom7,       0,   tbTabCalibrationModule2CalibVal7, lTabCalibrationModule2CalibVal7,  "Vin L23 Offset"        ),  //'Vin L23 Offset  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom8,   32768,   tbTabCalibrationModule2CalibVal8, lTabCalibrationModule2CalibVal8,  "Vin L31 Gain"          ),  //'Vin L31 Gain  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom9,       0,   tbTabCalibrationModule2CalibVal9, lTabCalibrationModule2CalibVal9,  "Vin L31 Offset"        ),  //'Vin L31 Offset  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom10,  32768,   tbTabCalibrationModule2CalibVal10,lTabCalibrationModule2CalibVal10, "Vout PWM"              ),  //'Vout Ref  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom11,      0,   tbTabCalibrationModule2CalibVal11,lTabCalibrationModule2CalibVal11, "Iout PWM"              ),  //'Iout Ref  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom12,   2500,   tbTabCalibrationModule2CalibVal12,lTabCalibrationModule2CalibVal12, "CHIM Gain"              ),  //'CHIM Gain  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom13,  50000,   tbTabCalibrationModule2CalibVal13,lTabCalibrationModule2CalibVal13, "CHIM Offset"            ),  //'CHIM Offset  
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom16,   2400,   tbTabCalibrationModule2CalibVal16,lTabCalibrationModule2CalibVal16, "CHIM Treshold"           ),  // CHIM Treshold
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom17,    200,   tbTabCalibrationModule2CalibVal17,lTabCalibrationModule2CalibVal17, "CHIM Selftest Error " ),  // CHIM measured but Selftest active
            };

            // These are module 2's copies of bits 39, 27 and 33, read from "uiaStatusWords2".
            saCalibrationStatusBitsModule2 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule2Bit39_Copy,  lTabMonitorStatusModule2Bit39_Copy,  "Settings CRC Fail",true, true, "uiaStatusWords2", 39),  //Status Bits  
                new StatusBit(recTabCalibrationModule2StatusBit0,    lTabCalibrationModule2StatusBit0,    "Calibration CRC Fail",true, true, "uiaStatusWords2", 27),  //Status Bits  
                new StatusBit(recTabCalibrationModule2StatusBit1,    lTabCalibrationModule2StatusBit1,    "Calibration Enanled",false, false, "uiaStatusWords2", 33),  //Status Bits  
            };

            // These are module 3's calibration fields, with the same labels and defaults as
            // modules 1 and 2.
            saCalibrationValsModule3 = new CalibrationVal[]
            {  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom0,   32768,   tbTabCalibrationModule3CalibVal0, lTabCalibrationModule3CalibVal0,  "Vout Gain"           ),  //'Vout Gain = (32768*value)/4096                                       
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom1,   32768,   tbTabCalibrationModule3CalibVal1, lTabCalibrationModule3CalibVal1,  "Vout Offset"         ),  //'Vout Offset 
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom2,   32768,   tbTabCalibrationModule3CalibVal2, lTabCalibrationModule3CalibVal2,  "Iout Gain"           ),  //'Iout Gain = (32768*value)/4096  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom3,      600,   tbTabCalibrationModule3CalibVal3, lTabCalibrationModule3CalibVal3,  "Iout Offset"         ),  //'Iout Offset = /(2.44140625V/81)*1000000/10 
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom4,   32768,   tbTabCalibrationModule3CalibVal4, lTabCalibrationModule3CalibVal4,  "Vin L12 Gain"        ),  //'Vin L12 Gain 
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom5,       0,   tbTabCalibrationModule3CalibVal5, lTabCalibrationModule3CalibVal5,  "Vin L12 Offset"      ),  //'Vin L12 Offset  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom6,   32768,   tbTabCalibrationModule3CalibVal6, lTabCalibrationModule3CalibVal6,  "Vin L23 Gain"        ),  //'Vin L23 Gain  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom7,       0,   tbTabCalibrationModule3CalibVal7, lTabCalibrationModule3CalibVal7,  "Vin L23 Offset"      ),  //'Vin L23 Offset  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom8,   32768,   tbTabCalibrationModule3CalibVal8, lTabCalibrationModule3CalibVal8,  "Vin L31 Gain"        ),  //'Vin L31 Gain  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom9,       0,   tbTabCalibrationModule3CalibVal9, lTabCalibrationModule3CalibVal9,  "Vin L31 Offset"      ),  //'Vin L31 Offset  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom10,  32768,   tbTabCalibrationModule3CalibVal10,lTabCalibrationModule3CalibVal10, "Vout PWM"            ),  //'Vout Ref  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom11,      0,   tbTabCalibrationModule3CalibVal11,lTabCalibrationModule3CalibVal11, "Iout PWM"            ),  //'Iout Ref  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom12,   2500,   tbTabCalibrationModule3CalibVal12,lTabCalibrationModule3CalibVal12, "CHIM Gain"            ),  //'CHIM Gain  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom13,  50000,   tbTabCalibrationModule3CalibVal13,lTabCalibrationModule3CalibVal13, "CHIM Offset"          ),  //'CHIM Offset  
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom16,   2400,   tbTabCalibrationModule3CalibVal16,lTabCalibrationModule3CalibVal16, "CHIM Treshold"         ),  // CHIM Treshold
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom17,    200,   tbTabCalibrationModule3CalibVal17,lTabCalibrationModule3CalibVal17, "CHIM Selftest Error " ),  // CHIM measured but Selftest active
            };                                                                                                                                                                   

            // These are module 3's copies of bits 39, 27 and 33, read from "uiaStatusWords3".
            saCalibrationStatusBitsModule3 = new StatusBit[]
            {  
                new StatusBit(recTabMonitorStatusModule3Bit39_Copy,  lTabMonitorStatusModule3Bit39_Copy,  "Settings CRC Fail",true,  true, "uiaStatusWords3", 39),  //Status Bits  
                new StatusBit(recTabCalibrationModule3StatusBit0,    lTabCalibrationModule3StatusBit0,    "Calibration CRC Fail",true,  true, "uiaStatusWords3", 27),  //Status Bits  
                new StatusBit(recTabCalibrationModule3StatusBit1,    lTabCalibrationModule3StatusBit1,    "Calibration Enabled",false,  false, "uiaStatusWords3", 33),  //Status Bits  
            };

            // The DSP calibration uses only fields 5 and 6, both with a default of 32768. Fields 0
            // to 4 have no entry in this table.
            saCalibrationValsDsp = new CalibrationVal[]
            {  
                new CalibrationVal(tbTabCalibrationDspCalibValEeprom5,     32768,  tbTabCalibrationDspCalibVal5,  lTabCalibrationDspCalibVal5, "Pt1000 Gain"             ),  //'Pt1000 Gain 
                new CalibrationVal(tbTabCalibrationDspCalibValEeprom6,     32768,  tbTabCalibrationDspCalibVal6,  lTabCalibrationDspCalibVal6, "Pt1000 Offset"           ),  //'Pt1000 Offset 
            };

            #endregion

            // These are the live values on the monitor tab. Each entry names its device field and
            // takes its display name from a fixed position in device.saMonitorReadBackValues.
            // Positions 20 and 21 are not referenced, and the highest one used is 27, so that
            // array needs at least 28 entries or building this table throws
            // IndexOutOfRangeException. The order of this array is also the order of the chart
            // selectors below.
            saReadBackValues = new ReadBackValue[]
            {
                new ReadBackValue(tbTabMonitorVal1,    lTabMonitorVal1,    "Vin12 [V]",        "uiVin12_1",              device.saMonitorReadBackValues[0].sValName),       //Read Back value
                new ReadBackValue(tbTabMonitorVal2,    lTabMonitorVal2,    "Vin23 [A]",        "uiVin23_1",              device.saMonitorReadBackValues[1].sValName),
                new ReadBackValue(tbTabMonitorVal3,    lTabMonitorVal3,    "Vin31 [V]",        "uiVin31_1",              device.saMonitorReadBackValues[2].sValName),
                new ReadBackValue(tbTabMonitorVal4,    lTabMonitorVal4,    "Vout [V]",         "uiVout_1",               device.saMonitorReadBackValues[3].sValName),
                new ReadBackValue(tbTabMonitorVal5,    lTabMonitorVal5,    "Iout [A]",         "uiIout_1",               device.saMonitorReadBackValues[4].sValName),
                new ReadBackValue(tbTabMonitorVal6,    lTabMonitorVal6,    "Tsec [degC]",      "uiTsec_1",               device.saMonitorReadBackValues[5].sValName),
                new ReadBackValue(tbTabMonitorVal7,    lTabMonitorVal7,    "Vin12 [V]",        "uiVin12_2",              device.saMonitorReadBackValues[6].sValName),
                new ReadBackValue(tbTabMonitorVal8,    lTabMonitorVal8,    "Vin23 [A]",        "uiVin23_2",              device.saMonitorReadBackValues[7].sValName),
                new ReadBackValue(tbTabMonitorVal9,    lTabMonitorVal9,    "Vin31 [V]",        "uiVin31_2",              device.saMonitorReadBackValues[8].sValName),
                new ReadBackValue(tbTabMonitorVal10,   lTabMonitorVal10,   "Vout [V]",         "uiVout_2",               device.saMonitorReadBackValues[9].sValName),
                new ReadBackValue(tbTabMonitorVal11,   lTabMonitorVal11,   "Iout [A]",         "uiIout_2",               device.saMonitorReadBackValues[10].sValName),
                new ReadBackValue(tbTabMonitorVal12,   lTabMonitorVal12,   "Tsec [degC]",      "uiTsec_2",               device.saMonitorReadBackValues[11].sValName),
                new ReadBackValue(tbTabMonitorVal13,   lTabMonitorVal13,   "Vin12 [V]",        "uiVin12_3",              device.saMonitorReadBackValues[12].sValName),
                new ReadBackValue(tbTabMonitorVal14,   lTabMonitorVal14,   "Vin23 [A]",        "uiVin23_3",              device.saMonitorReadBackValues[13].sValName),
                new ReadBackValue(tbTabMonitorVal15,   lTabMonitorVal15,   "Vin31 [V]",        "uiVin31_3",              device.saMonitorReadBackValues[14].sValName),
                new ReadBackValue(tbTabMonitorVal16,   lTabMonitorVal16,   "Vout [V]",         "uiVout_3",               device.saMonitorReadBackValues[15].sValName),
                new ReadBackValue(tbTabMonitorVal17,   lTabMonitorVal17,   "Iout [A]",         "uiIout_3",               device.saMonitorReadBackValues[16].sValName),
                new ReadBackValue(tbTabMonitorVal18,   lTabMonitorVal18,   "Tsec [degC]",      "uiTsec_3",               device.saMonitorReadBackValues[17].sValName),
                new ReadBackValue(tbTabMonitorVal19,   lTabMonitorVal19,   "Trtd [degC]",      "uiTrtd_1",               device.saMonitorReadBackValues[18].sValName),
                new ReadBackValue(tbTabMonitorVal20,   lTabMonitorVal20,   "Tcontrol [degC]",  "uiTcontroller_1",        device.saMonitorReadBackValues[19].sValName),
                new ReadBackValue(tbTabMonitorVal21,   lTabMonitorVal21,   "R-CHIM [Ohm]",     "uiRchim1",               device.saMonitorReadBackValues[22].sValName),
                new ReadBackValue(tbTabMonitorVal22,   lTabMonitorVal22,   "R-CHIM [Ohm]",     "uiRchim2",               device.saMonitorReadBackValues[23].sValName),
                new ReadBackValue(tbTabMonitorVal23,   lTabMonitorVal23,   "R-CHIM [Ohm]",     "uiRchim3",               device.saMonitorReadBackValues[24].sValName),
                new ReadBackValue(tbTabMonitorVal26,   lTabMonitorVal26,   "V-CHIM [V]",       "uiVchim1",               device.saMonitorReadBackValues[25].sValName),
                new ReadBackValue(tbTabMonitorVal27,   lTabMonitorVal27,   "V-CHIM [V]",       "uiVchim2",               device.saMonitorReadBackValues[26].sValName),
                new ReadBackValue(tbTabMonitorVal28,   lTabMonitorVal28,   "V-CHIM [V]",       "uiVchim3",               device.saMonitorReadBackValues[27].sValName),
            };

            // This holds the same values as saReadBackValues for the test layout, placed in
            // gridOne by their last two arguments, row then column. Rows 0 to 20 fill column 0,
            // covering everything up to "uiRchim1", and the remaining five entries start again at
            // row 0 of column 1. An entry added to column 0 after row 20 must move the column 1
            // rows, or the cells overlap.
            saTestReadBackValues = new ReadBackValue[] 
            { 
                new ReadBackValue(                              "Vin12 [V]",        "uiVin12_1",              device.saMonitorReadBackValues[0].sValName,            1, 0, gridOne, 0, 0),    //Row Column
                new ReadBackValue(                              "Vin23 [A]",        "uiVin23_1",              device.saMonitorReadBackValues[1].sValName,            1, 0, gridOne, 1, 0),
                new ReadBackValue(                              "Vin31 [V]",        "uiVin31_1",              device.saMonitorReadBackValues[2].sValName,            1, 0, gridOne, 2, 0),
                new ReadBackValue(                              "Vout [V]",         "uiVout_1",               device.saMonitorReadBackValues[3].sValName,            1, 0, gridOne, 3, 0),
                new ReadBackValue(                              "Iout [A]",         "uiIout_1",               device.saMonitorReadBackValues[4].sValName,            1, 0, gridOne, 4, 0),
                new ReadBackValue(                              "Tsec [degC]",      "uiTsec_1",               device.saMonitorReadBackValues[5].sValName,            1, 0, gridOne, 5, 0),
                new ReadBackValue(                              "Vin12 [V]",        "uiVin12_2",              device.saMonitorReadBackValues[6].sValName,            1, 0, gridOne, 6, 0),
                new ReadBackValue(                              "Vin23 [A]",        "uiVin23_2",              device.saMonitorReadBackValues[7].sValName,            1, 0, gridOne, 7, 0),
                new ReadBackValue(                              "Vin31 [V]",        "uiVin31_2",              device.saMonitorReadBackValues[8].sValName,            1, 0, gridOne, 8, 0),
                new ReadBackValue(                              "Vout [V]",         "uiVout_2",               device.saMonitorReadBackValues[9].sValName,            1, 0, gridOne, 9, 0),
                new ReadBackValue(                              "Iout [A]",         "uiIout_2",               device.saMonitorReadBackValues[10].sValName,           1, 0, gridOne, 10, 0),
                new ReadBackValue(                              "Tsec [degC]",      "uiTsec_2",               device.saMonitorReadBackValues[11].sValName,           1, 0, gridOne, 11, 0),
                new ReadBackValue(                              "Vin12 [V]",        "uiVin12_3",              device.saMonitorReadBackValues[12].sValName,           1, 0, gridOne, 12, 0),
                new ReadBackValue(                              "Vin23 [A]",        "uiVin23_3",              device.saMonitorReadBackValues[13].sValName,           1, 0, gridOne, 13, 0),
                new ReadBackValue(                              "Vin31 [V]",        "uiVin31_3",              device.saMonitorReadBackValues[14].sValName,           1, 0, gridOne, 14, 0),
                new ReadBackValue(                              "Vout [V]",         "uiVout_3",               device.saMonitorReadBackValues[15].sValName,           1, 0, gridOne, 15, 0),
                new ReadBackValue(                              "Iout [A]",         "uiIout_3",               device.saMonitorReadBackValues[16].sValName,           1, 0, gridOne, 16, 0),
                new ReadBackValue(                              "Tsec [degC]",      "uiTsec_3",               device.saMonitorReadBackValues[17].sValName,           1, 0, gridOne, 17, 0),
                new ReadBackValue(                              "Trtd [degC]",      "uiTrtd_1",               device.saMonitorReadBackValues[18].sValName,           1, 0, gridOne, 18, 0),
                new ReadBackValue(                              "Tcontrol [degC]",  "uiTcontroller_1",        device.saMonitorReadBackValues[19].sValName,           1, 0, gridOne, 19, 0),
                new ReadBackValue(                              "RCHIM [Ohm]",      "uiRchim1",               device.saMonitorReadBackValues[22].sValName,           1, 0, gridOne, 20, 0),
                new ReadBackValue(                              "RCHIM [Ohm]",      "uiRchim2",               device.saMonitorReadBackValues[23].sValName,           1, 0, gridOne, 0, 1),
                new ReadBackValue(                              "RCHIM [Ohm]",      "uiRchim3",               device.saMonitorReadBackValues[24].sValName,           1, 0, gridOne, 1, 1),
                new ReadBackValue(                              "VCHIM [V]",        "uiVchim1",               device.saMonitorReadBackValues[25].sValName,           1, 0, gridOne, 2, 1),
                new ReadBackValue(                              "VCHIM [V]",        "uiVchim2",               device.saMonitorReadBackValues[26].sValName,           1, 0, gridOne, 3, 1),
                new ReadBackValue(                              "VCHIM [V]",        "uiVchim3",               device.saMonitorReadBackValues[27].sValName,           1, 0, gridOne, 4, 1),

            }; 

            // WPF raises Loaded again each time the control re-enters the visual tree, while the
            // status and value tables above are rebuilt on every load. The Items.Count check fills
            // each selector only once, so repeated loads don't append a second copy of the ranges
            // or names and the user's current choice is kept.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // Each range is shown with a " min" suffix; for example, an entry "10" appears as
                // "10 min". The three range selectors are filled from the same
                // sAxisXRangeInMinutes array, so one index means the same span on every chart.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                // The chart starts on the second range, not the first. This assumes
                // sAxisXRangeInMinutes has at least two entries.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            // Same range list and starting choice as chart 1.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                // The loop runs over sAxisXRangeInMinutes in order, so the chart 2 range selector
                // holds exactly the same texts at the same indexes as the chart 1 selector. The
                // selectors stay in step only while that array is the sole source for all three.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                // The selection is set only after every range has been added, so it refers to the
                // second entry of the complete list, the same starting span chart 1 gets. Because
                // this sits inside the Items.Count check, a later load leaves any range the user
                // has since chosen in place.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            // Same range list and starting choice as charts 1 and 2.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                // The chart 3 range selector is built the same way, one " min" item per array
                // entry in the same order. An entry "5", for example, shows as "5 min" at the same
                // index on all three range selectors.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");

                // As with the other two charts, the starting range is set once, after the list is
                // full, and is not touched on later loads while the selector still holds its
                // items.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // "Off" takes index 0, so the selectors are offset by one from saReadBackValues:
            // selector index n means saReadBackValues[n - 1]. For example, index 1 is the first
            // entry, module 1's "Vin12 [V]". The same label appears once per module, so code
            // reading this choice must go by index, not by the displayed text.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" is added before the loop, so it always sits at index 0, and every value
                // name comes after it. This is where the offset of one between selector index and
                // saReadBackValues position comes from.
                cbTabMonitorChart1Selection.Items.Add("Off");
                // Items are added in the order of saReadBackValues, which was rebuilt earlier in
                // this same handler. On the first load the names come from that fresh table; on
                // later loads the selector keeps the names it already holds and this loop does not
                // run.
                for (int i = 0; i < saReadBackValues.Length; i++)
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);

                // The chart starts on "Off", index 0, rather than on a measured value, so no
                // read-back entry is picked for chart 1 until the user chooses one.
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            // Same layout as chart 1, with "Off" at index 0 and the read-back names after it. The
            // three chart selectors must stay in step so that one index means the same value on
            // every chart.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // Index 0 is "Off" for chart 2 as well, so the rule that index n means
                // saReadBackValues[n - 1] holds on every chart selector.
                cbTabMonitorChart2Selection.Items.Add("Off");
                // Same loop as chart 1, in the same order. With the current 26 read-back entries,
                // each chart selector ends up with 27 items, "Off" plus one per value, and index
                // 26 means the last entry, the third "V-CHIM [V]".
                for (int i = 0; i < saReadBackValues.Length; i++)
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);

                // Chart 2 also starts on "Off". Because this is set only while the selector is
                // empty, a value the user picked before the control was unloaded stays selected
                // after it loads again.
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            // Same layout as charts 1 and 2. Adding a value to saReadBackValues adds it to all
            // three selectors on the next first load.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // The chart 3 selector gets "Off" first, in the same position as on charts 1 and
                // 2.
                cbTabMonitorChart3Selection.Items.Add("Off");
                // This uses the same saReadBackValues order, so an index chosen here refers to the
                // same read-back entry as that index on the other two charts.
                for (int i = 0; i < saReadBackValues.Length; i++)
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);

                // This is the last selector to be prepared. Chart 3 starts on "Off", and every
                // selector already has its starting choice before the read interval is applied.
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // This runs last, after the read-interval selector has been filled and given a
            // selection.
            device.UpdateReadInterval();
        }
        #endregion
    }
}
