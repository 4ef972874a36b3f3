/*
 * Connects this device panel to its device model when the control loads. First comes Initialize,
 * then the change subscriptions and the device image. After that it rebuilds the tables that tie
 * each rectangle, label or text box to a status bit, a calibration default or a monitor value.
 * Each status entry names its read-back word as a string plus a bit number. Each read-back entry
 * takes its name from one entry of device.saMonitorReadBackValues. The chart series lists are
 * filled from saReadBackValues, so that array is built before them. UpdateReadInterval and the
 * master and upload button states come only after every table exists.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Ink;

using System.Windows.Media.Imaging;

namespace JalraRen.LORBEBEX_01
{
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        /// <summary>
        /// Runs when the control enters the visual tree, which WPF can do more than once. The read
        /// interval, chart range and series lists are filled only while they are empty. The bit,
        /// calibration and read-back arrays are rebuilt on every call.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            //First Initalize the Device fields (sensing if it is an upgrade)
            Initialize();
            // Initialize must run first, because it sets up the device and its DevReadBackData
            // before either one is subscribed to.
            device.PropertyChanged += Device_PropertyChanged;
            // One handler serves both the device and its read-back data, so it is reached with
            // either object as sender.
            device.DevReadBackData.PropertyChanged += Device_PropertyChanged;

            //Associate the View with the device name and device image (if available)
            string sTemp = this.Name.Replace("ucDevice", "");
            // The control's Name is reduced to a lowercase key. A Name of "ucDevice_LORBEBEX_01"
            // becomes "_lorbebex_01".
            sTemp = sTemp.Replace(".xaml.cs", "");
            // Hyphens become underscores, so a hyphenated name still yields a valid resource
            // identifier.
            sTemp = sTemp.Replace('-', '_');
            // ToLower follows the current culture, and the key is compared after this step.
            sTemp = sTemp.ToLower();

            JalraRen.Properties.Resources.ResourceManager.GetString(sTemp);
            JalraRen.Properties.Resources.ResourceManager.GetObject(sTemp, JalraRen.Properties.Resources.Culture);
            // The image comes from the dev_lorbebex_01 resource by name, not from the key built
            // above. It is a System.Drawing bitmap, so it is converted to a BitmapImage before WPF
            // can show it.
            BitmapImage bTemp = Device_Template.ReturnImage((Bitmap)JalraRen.Properties.Resources.dev_lorbebex_01);
            // This shows the converted image on the info tab. The XAML element must exist before
            // Loaded, which it does once the control has been built.
            imgTabInfoDeviceImage.Source = bTemp;

            //get read interval selection
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                // Intervals are listed in the order device.GetReadIntervals returns them, so the
                // selected index is also an index into that array.
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                // This runs on every pass, so after the loop the first interval is selected. If
                // GetReadIntervals is empty, nothing is selected and SelectedIndex stays at -1.
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            //TabMonitor
            saStateReadBackValues = new UnitStateValue[] {
                new UnitStateValue( tbTest, lTest, "Unit State", "uiMainStatus", 0),
            };

            //StatusWord Module 1
            saStatusBitsModule1 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule1Bit0, lTabMonitorStatusModule1Bit0 , "L1 fail",true, true, "uiaStatusWords1", 0),
                new StatusBit(recTabMonitorStatusModule1Bit1, lTabMonitorStatusModule1Bit1 , "Vin12 UV ", true, true, "uiaStatusWords1", 1),
                new StatusBit(recTabMonitorStatusModule1Bit2, lTabMonitorStatusModule1Bit2 , "Vin12 OV ", true, true, "uiaStatusWords1", 2),
                new StatusBit(recTabMonitorStatusModule1Bit3, lTabMonitorStatusModule1Bit3 , "Freq12 fail", true, true, "uiaStatusWords1", 3),
                new StatusBit(recTabMonitorStatusModule1Bit4, lTabMonitorStatusModule1Bit4 , "L2 fail", true, true, "uiaStatusWords1", 4),
                new StatusBit(recTabMonitorStatusModule1Bit5, lTabMonitorStatusModule1Bit5 , "Vin23 UV", true, true, "uiaStatusWords1", 5),
                new StatusBit(recTabMonitorStatusModule1Bit6, lTabMonitorStatusModule1Bit6 , "Vin23 OV", true, true, "uiaStatusWords1", 6),
                new StatusBit(recTabMonitorStatusModule1Bit7, lTabMonitorStatusModule1Bit7 , "Freq23 fail", true, true, "uiaStatusWords1", 7),
                new StatusBit(recTabMonitorStatusModule1Bit8, lTabMonitorStatusModule1Bit8 , "L3 fail", true, true, "uiaStatusWords1", 8),
                new StatusBit(recTabMonitorStatusModule1Bit9, lTabMonitorStatusModule1Bit9 , "Vin31 UV", true, true, "uiaStatusWords1", 9),
                new StatusBit(recTabMonitorStatusModule1Bit10, lTabMonitorStatusModule1Bit10 , "Vin31 OV", true, true, "uiaStatusWords1", 10),
                new StatusBit(recTabMonitorStatusModule1Bit11, lTabMonitorStatusModule1Bit11 , "Freq31 fail", true, true, "uiaStatusWords1", 11),
                new StatusBit(recTabMonitorStatusModule1Bit12, lTabMonitorStatusModule1Bit12 , "Input fail", true, true, "uiaStatusWords1", 12),
                new StatusBit(recTabMonitorStatusModule1Bit13, lTabMonitorStatusModule1Bit13 , "Input OV", true, true, "uiaStatusWords1", 13),
                new StatusBit(recTabMonitorStatusModule1Bit14, lTabMonitorStatusModule1Bit14 , "PBus fail", true, true, "uiaStatusWords1", 14),
                new StatusBit(recTabMonitorStatusModule1Bit15, lTabMonitorStatusModule1Bit15 , "Prim OTP", true, true, "uiaStatusWords1", 15),
                new StatusBit(recTabMonitorStatusModule1Bit16, lTabMonitorStatusModule1Bit16 , "Hw Enable", false, true, "uiaStatusWords1", 16),
                new StatusBit(recTabMonitorStatusModule1Bit17, lTabMonitorStatusModule1Bit17 , "Sec OVP Sw", true, true, "uiaStatusWords1", 17),
                new StatusBit(recTabMonitorStatusModule1Bit18, lTabMonitorStatusModule1Bit18 , "Sec UVP Sw", true, true, "uiaStatusWords1", 18),
                new StatusBit(recTabMonitorStatusModule1Bit19, lTabMonitorStatusModule1Bit19 , "Sec OCP Sw", true, true, "uiaStatusWords1", 19),
                new StatusBit(recTabMonitorStatusModule1Bit20, lTabMonitorStatusModule1Bit20 , "Sec fail", true, true, "uiaStatusWords1", 20),
                new StatusBit(recTabMonitorStatusModule1Bit21, lTabMonitorStatusModule1Bit21 , "Sec OVP Hw", true, true, "uiaStatusWords1", 21),
                new StatusBit(recTabMonitorStatusModule1Bit22, lTabMonitorStatusModule1Bit22 , "Sec OCP Hw", true, true, "uiaStatusWords1", 22),
                new StatusBit(recTabMonitorStatusModule1Bit23, lTabMonitorStatusModule1Bit23 , "Sec OTP", true, true, "uiaStatusWords1", 23),
                new StatusBit(recTabMonitorStatusModule1Bit24, lTabMonitorStatusModule1Bit24 , "TempSensor Fail", true, true, "uiaStatusWords1", 24),
                new StatusBit(recTabMonitorStatusModule1Bit27, lTabMonitorStatusModule1Bit27 , "CAL fail", true, true, "uiaStatusWords1", 27),
                new StatusBit(recTabMonitorStatusModule1Bit28, lTabMonitorStatusModule1Bit28 , "OCP Latch", true, true, "uiaStatusWords1", 28),
                new StatusBit(recTabMonitorStatusModule1Bit29, lTabMonitorStatusModule1Bit29 , "Master Out En", false, true, "uiaStatusWords1", 29),
                new StatusBit(recTabMonitorStatusModule1Bit30, lTabMonitorStatusModule1Bit30 , "OVP Latch", true, true, "uiaStatusWords1", 30),
                new StatusBit(recTabMonitorStatusModule1Bit33, lTabMonitorStatusModule1Bit33 , "Calibration Enabled", false, true, "uiaStatusWords1", 33),
                new StatusBit(recTabMonitorStatusModule1Bit34, lTabMonitorStatusModule1Bit34 , "CAN_Silent", false, true, "uiaStatusWords1", 34),
                new StatusBit(recTabMonitorStatusModule1Bit39, lTabMonitorStatusModule1Bit39 , "Settings CRC Fail", true, true, "uiaStatusWords1", 39),
                new StatusBit(recTabMonitorStatusModule1Bit48, lTabMonitorStatusModule1Bit48 , "Connected", false, true, "uiaStatusWords1", 48),
                new StatusBit(recTabMonitorStatusModule1Bit49, lTabMonitorStatusModule1Bit49 , "Sine Enabled", false, true, "uiaStatusWords1", 49),
                new StatusBit(recTabMonitorStatusModule1Bit50, lTabMonitorStatusModule1Bit50 , "Self Test Enabled", false, true, "uiaStatusWords1", 50),
                new StatusBit(recTabMonitorStatusModule1Bit51, lTabMonitorStatusModule1Bit51 , "Meas. in Process", false, true, "uiaStatusWords1", 51),
                new StatusBit(recTabMonitorStatusModule1Bit52, lTabMonitorStatusModule1Bit52 , "Measurement Error", false, true, "uiaStatusWords1", 52),
                new StatusBit(recTabMonitorStatusModule1Bit53, lTabMonitorStatusModule1Bit53 , "Chim Fail", false, true, "uiaStatusWords1", 53),
                new StatusBit(recTabMonitorStatusModule1Bit54, lTabMonitorStatusModule1Bit54 , "Self Test Fail", false, true, "uiaStatusWords1", 54)
            };


            //Self test status bits Module 1 tests
            saTestStatusBitsModule1 = new StatusBit[] {
                new StatusBit("L1 fail" , true, true, "uiaStatusWords1", 0, 0, 0, gridOne, 0, 0),
                new StatusBit("Vin12 UV", true, true, "uiaStatusWords1", 1, 0, 0, gridOne, 1, 0),
                new StatusBit("Vin12 OV", true, true, "uiaStatusWords1", 2, 0, 0, gridOne, 2, 0),
                new StatusBit("Freq12 fail", true, true, "uiaStatusWords1", 3, 0, 0, gridOne, 3, 0),
                new StatusBit("L2 fail", true, true, "uiaStatusWords1", 4, 0, 0, gridOne, 4, 0),
                new StatusBit("Vin23 UV", true, true, "uiaStatusWords1", 5, 0, 0, gridOne, 5, 0),
                new StatusBit("Vin23 OV", true, true, "uiaStatusWords1", 6, 0, 0, gridOne, 6, 0),
                new StatusBit("Freq23 fail", true, true, "uiaStatusWords1", 7, 0, 0, gridOne, 7, 0),
                new StatusBit("L3 fail", true, true, "uiaStatusWords1", 8, 0, 0, gridOne, 8, 0),
                new StatusBit("Vin31 UV", true, true, "uiaStatusWords1", 9, 0, 0, gridOne, 9, 0),
                new StatusBit("Vin31 OV", true, true, "uiaStatusWords1", 10, 0, 0, gridOne, 10, 0),
                new StatusBit("Freq31 fail", true, true, "uiaStatusWords1", 11, 0, 0, gridOne, 11, 0),
                new StatusBit("Input fail", true, true, "uiaStatusWords1", 12, 0, 0,  gridOne, 12, 0),
                new StatusBit("Input OV", true, true, "uiaStatusWords1", 13, 0, 0,  gridOne, 13, 0),
                new StatusBit("PBus fail", true, true, "uiaStatusWords1", 14, 0, 0,  gridOne, 14, 0),
                new StatusBit("Prim OTP", true, true, "uiaStatusWords1", 15, 0, 0, gridOne, 15, 0),
                new StatusBit("Hw Enable", false, true, "uiaStatusWords1", 16, 0, 0, gridOne, 16, 0),
                new StatusBit("Sec OVP Sw", true, true, "uiaStatusWords1", 17, 0, 0, gridOne, 17, 0),
                new StatusBit("Sec UVP Sw", true, true, "uiaStatusWords1", 18, 0, 0, gridOne, 18, 0),
                new StatusBit("Sec OCP Sw", true, true, "uiaStatusWords1", 19, 0, 0, gridOne, 19, 0),
                new StatusBit("Sec fail", true, true, "uiaStatusWords1", 20, 0, 0, gridOne, 20, 0),
                new StatusBit("Sec OVP Hw", true, true, "uiaStatusWords1", 21, 0, 0, gridOne, 0, 1),
                new StatusBit("Sec OCP Hw", true, true, "uiaStatusWords1", 22, 0, 0, gridOne, 1, 1),
                new StatusBit("Sec OTP", true, true, "uiaStatusWords1", 23, 0, 0, gridOne, 2, 1),
                new StatusBit("TempSensor Fail", true, true, "uiaStatusWords1", 24, 0, 0, gridOne, 3, 1),
                new StatusBit("CHIM_fail", true, true, "uiaStatusWords1", 25, 0, 0, gridOne, 4, 1),
                new StatusBit("CHIM_Selftest_fail", true, true, "uiaStatusWords1", 26, 0, 0, gridOne, 5, 1),
                new StatusBit("CAL fail", true, true, "uiaStatusWords1", 27, 0, 0, gridOne, 6, 1),
                new StatusBit("OCP Latch", true, true, "uiaStatusWords1", 28, 0, 0, gridOne, 7, 1),
                new StatusBit("Master Out En", false, true, "uiaStatusWords1", 29, 0, 0, gridOne, 0, 2),
                new StatusBit("OVP Latch", true, true, "uiaStatusWords1", 30, 0, 0, gridOne, 1, 2),
            };

            //StatusWord Module 2
            saStatusBitsModule2 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule2Bit0, lTabMonitorStatusModule2Bit0 , "L1 fail",true, true, "uiaStatusWords2", 0),
                new StatusBit(recTabMonitorStatusModule2Bit1, lTabMonitorStatusModule2Bit1 , "Vin12 UV ", true, true, "uiaStatusWords2", 1),
                new StatusBit(recTabMonitorStatusModule2Bit2, lTabMonitorStatusModule2Bit2 , "Vin12 OV ", true, true, "uiaStatusWords2", 2),
                new StatusBit(recTabMonitorStatusModule2Bit3, lTabMonitorStatusModule2Bit3 , "Freq12 fail", true, true, "uiaStatusWords2", 3),
                new StatusBit(recTabMonitorStatusModule2Bit4, lTabMonitorStatusModule2Bit4 , "L2 fail", true, true, "uiaStatusWords2", 4),
                new StatusBit(recTabMonitorStatusModule2Bit5, lTabMonitorStatusModule2Bit5 , "Vin23 UV", true, true, "uiaStatusWords2", 5),
                new StatusBit(recTabMonitorStatusModule2Bit6, lTabMonitorStatusModule2Bit6 , "Vin23 OV", true, true, "uiaStatusWords2", 6),
                new StatusBit(recTabMonitorStatusModule2Bit7, lTabMonitorStatusModule2Bit7 , "Freq23 fail", true, true, "uiaStatusWords2", 7),
                new StatusBit(recTabMonitorStatusModule2Bit8, lTabMonitorStatusModule2Bit8 , "L3 fail", true, true, "uiaStatusWords2", 8),
                new StatusBit(recTabMonitorStatusModule2Bit9, lTabMonitorStatusModule2Bit9 , "Vin31 UV", true, true, "uiaStatusWords2", 9),
                new StatusBit(recTabMonitorStatusModule2Bit10, lTabMonitorStatusModule2Bit10 , "Vin31 OV", true, true, "uiaStatusWords2", 10),
                new StatusBit(recTabMonitorStatusModule2Bit11, lTabMonitorStatusModule2Bit11 , "Freq31 fail", true, true, "uiaStatusWords2", 11),
                new StatusBit(recTabMonitorStatusModule2Bit12, lTabMonitorStatusModule2Bit12 , "Input fail", true, true, "uiaStatusWords2", 12),
                new StatusBit(recTabMonitorStatusModule2Bit13, lTabMonitorStatusModule2Bit13 , "Input OV", true, true, "uiaStatusWords2", 13),
                new StatusBit(recTabMonitorStatusModule2Bit14, lTabMonitorStatusModule2Bit14 , "PBus fail", true, true, "uiaStatusWords2", 14),
                new StatusBit(recTabMonitorStatusModule2Bit15, lTabMonitorStatusModule2Bit15 , "Prim OTP", true, true, "uiaStatusWords2", 15),
                new StatusBit(recTabMonitorStatusModule2Bit16, lTabMonitorStatusModule2Bit16 , "Hw Enable", false, true, "uiaStatusWords2", 16),
                new StatusBit(recTabMonitorStatusModule2Bit17, lTabMonitorStatusModule2Bit17 , "Sec OVP Sw", true, true, "uiaStatusWords2", 17),
                new StatusBit(recTabMonitorStatusModule2Bit18, lTabMonitorStatusModule2Bit18 , "Sec UVP Sw", true, true, "uiaStatusWords2", 18),
                new StatusBit(recTabMonitorStatusModule2Bit19, lTabMonitorStatusModule2Bit19 , "Sec OCP Sw", true, true, "uiaStatusWords2", 19),
                new StatusBit(recTabMonitorStatusModule2Bit20, lTabMonitorStatusModule2Bit20 , "Sec fail", true, true, "uiaStatusWords2", 20),
                new StatusBit(recTabMonitorStatusModule2Bit21, lTabMonitorStatusModule2Bit21 , "Sec OVP Hw", true, true, "uiaStatusWords2", 21),
                new StatusBit(recTabMonitorStatusModule2Bit22, lTabMonitorStatusModule2Bit22 , "Sec OCP Hw", true, true, "uiaStatusWords2", 22),
                new StatusBit(recTabMonitorStatusModule2Bit23, lTabMonitorStatusModule2Bit23 , "Sec OTP", true, true, "uiaStatusWords2", 23),
                new StatusBit(recTabMonitorStatusModule2Bit24, lTabMonitorStatusModule2Bit24 , "TempSensor Fail", true, true, "uiaStatusWords2", 24),
                new StatusBit(recTabMonitorStatusModule2Bit27, lTabMonitorStatusModule2Bit27 , "CAL fail", true, true, "uiaStatusWords2", 27),
                new StatusBit(recTabMonitorStatusModule2Bit28, lTabMonitorStatusModule2Bit28 , "OCP Latch", true, true, "uiaStatusWords2", 28),
                new StatusBit(recTabMonitorStatusModule2Bit29, lTabMonitorStatusModule2Bit29 , "Master Out En", false, true, "uiaStatusWords2", 29),
                new StatusBit(recTabMonitorStatusModule2Bit30, lTabMonitorStatusModule2Bit30 , "OVP Latch", true, true, "uiaStatusWords2", 30),
                new StatusBit(recTabMonitorStatusModule2Bit33, lTabMonitorStatusModule2Bit33 , "Calibration Enabled", false, true, "uiaStatusWords2", 33),
                new StatusBit(recTabMonitorStatusModule2Bit34, lTabMonitorStatusModule2Bit34 , "CAN_Silent", false, true, "uiaStatusWords2", 34),
                new StatusBit(recTabMonitorStatusModule2Bit39, lTabMonitorStatusModule2Bit39 , "Settings CRC Fail", true, true, "uiaStatusWords2", 39),
                new StatusBit(recTabMonitorStatusModule2Bit48, lTabMonitorStatusModule2Bit48 , "Connected", false, true, "uiaStatusWords2", 48),
                new StatusBit(recTabMonitorStatusModule2Bit49, lTabMonitorStatusModule2Bit49 , "Sine Enabled", false, true, "uiaStatusWords2", 49),
                new StatusBit(recTabMonitorStatusModule2Bit50, lTabMonitorStatusModule2Bit50 , "Self Test Enabled", false, true, "uiaStatusWords2", 50),
                new StatusBit(recTabMonitorStatusModule2Bit51, lTabMonitorStatusModule2Bit51 , "Meas. in Process", false, true, "uiaStatusWords2", 51),
                new StatusBit(recTabMonitorStatusModule2Bit52, lTabMonitorStatusModule2Bit52 , "Measurement Error", false, true, "uiaStatusWords2", 52),
                new StatusBit(recTabMonitorStatusModule2Bit53, lTabMonitorStatusModule2Bit53 , "Chim Fail", false, true, "uiaStatusWords2", 53),
                new StatusBit(recTabMonitorStatusModule2Bit54, lTabMonitorStatusModule2Bit54 , "Self Test Fail", false, true, "uiaStatusWords2", 54)
            };

            //StatusWord Module 3
            saStatusBitsModule3 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule3Bit0, lTabMonitorStatusModule3Bit0 , "L1 fail",true, true, "uiaStatusWords3", 0),
                new StatusBit(recTabMonitorStatusModule3Bit1, lTabMonitorStatusModule3Bit1 , "Vin12 UV ", true, true, "uiaStatusWords3", 1),
                new StatusBit(recTabMonitorStatusModule3Bit2, lTabMonitorStatusModule3Bit2 , "Vin12 OV ", true, true, "uiaStatusWords3", 2),
                new StatusBit(recTabMonitorStatusModule3Bit3, lTabMonitorStatusModule3Bit3 , "Freq12 fail", true, true, "uiaStatusWords3", 3),
                new StatusBit(recTabMonitorStatusModule3Bit4, lTabMonitorStatusModule3Bit4 , "L2 fail", true, true, "uiaStatusWords3", 4),
                new StatusBit(recTabMonitorStatusModule3Bit5, lTabMonitorStatusModule3Bit5 , "Vin23 UV", true, true, "uiaStatusWords3", 5),
                new StatusBit(recTabMonitorStatusModule3Bit6, lTabMonitorStatusModule3Bit6 , "Vin23 OV", true, true, "uiaStatusWords3", 6),
                new StatusBit(recTabMonitorStatusModule3Bit7, lTabMonitorStatusModule3Bit7 , "Freq23 fail", true, true, "uiaStatusWords3", 7),
                new StatusBit(recTabMonitorStatusModule3Bit8, lTabMonitorStatusModule3Bit8 , "L3 fail", true, true, "uiaStatusWords3", 8),
                new StatusBit(recTabMonitorStatusModule3Bit9, lTabMonitorStatusModule3Bit9 , "Vin31 UV", true, true, "uiaStatusWords3", 9),
                new StatusBit(recTabMonitorStatusModule3Bit10, lTabMonitorStatusModule3Bit10 , "Vin31 OV", true, true, "uiaStatusWords3", 10),
                new StatusBit(recTabMonitorStatusModule3Bit11, lTabMonitorStatusModule3Bit11 , "Freq31 fail", true, true, "uiaStatusWords3", 11),
                new StatusBit(recTabMonitorStatusModule3Bit12, lTabMonitorStatusModule3Bit12 , "Input fail", true, true, "uiaStatusWords3", 12),
                new StatusBit(recTabMonitorStatusModule3Bit13, lTabMonitorStatusModule3Bit13 , "Input OV", true, true, "uiaStatusWords3", 13),
                new StatusBit(recTabMonitorStatusModule3Bit14, lTabMonitorStatusModule3Bit14 , "PBus fail", true, true, "uiaStatusWords3", 14),
                new StatusBit(recTabMonitorStatusModule3Bit15, lTabMonitorStatusModule3Bit15 , "Prim OTP", true, true, "uiaStatusWords3", 15),
                new StatusBit(recTabMonitorStatusModule3Bit16, lTabMonitorStatusModule3Bit16 , "Hw Enable", false, true, "uiaStatusWords3", 16),
                new StatusBit(recTabMonitorStatusModule3Bit17, lTabMonitorStatusModule3Bit17 , "Sec OVP Sw", true, true, "uiaStatusWords3", 17),
                new StatusBit(recTabMonitorStatusModule3Bit18, lTabMonitorStatusModule3Bit18 , "Sec UVP Sw", true, true, "uiaStatusWords3", 18),
                new StatusBit(recTabMonitorStatusModule3Bit19, lTabMonitorStatusModule3Bit19 , "Sec OCP Sw", true, true, "uiaStatusWords3", 19),
                new StatusBit(recTabMonitorStatusModule3Bit20, lTabMonitorStatusModule3Bit20 , "Sec fail", true, true, "uiaStatusWords3", 20),
                new StatusBit(recTabMonitorStatusModule3Bit21, lTabMonitorStatusModule3Bit21 , "Sec OVP Hw", true, true, "uiaStatusWords3", 21),
                new StatusBit(recTabMonitorStatusModule3Bit22, lTabMonitorStatusModule3Bit22 , "Sec OCP Hw", true, true, "uiaStatusWords3", 22),
                new StatusBit(recTabMonitorStatusModule3Bit23, lTabMonitorStatusModule3Bit23 , "Sec OTP", true, true, "uiaStatusWords3", 23),
                new StatusBit(recTabMonitorStatusModule3Bit24, lTabMonitorStatusModule3Bit24 , "TempSensor Fail", true, true, "uiaStatusWords3", 24),
                new StatusBit(recTabMonitorStatusModule3Bit27, lTabMonitorStatusModule3Bit27 , "CAL fail", true, true, "uiaStatusWords3", 27),
                new StatusBit(recTabMonitorStatusModule3Bit28, lTabMonitorStatusModule3Bit28 , "OCP Latch", true, true, "uiaStatusWords3", 28),
                new StatusBit(recTabMonitorStatusModule3Bit29, lTabMonitorStatusModule3Bit29 , "Master Out En", false, true, "uiaStatusWords3", 29),
                new StatusBit(recTabMonitorStatusModule3Bit30, lTabMonitorStatusModule3Bit30 , "OVP Latch", true, true, "uiaStatusWords3", 30),
                new StatusBit(recTabMonitorStatusModule3Bit33, lTabMonitorStatusModule3Bit33 , "Calibration Enabled", false, true, "uiaStatusWords3", 33),
                new StatusBit(recTabMonitorStatusModule3Bit34, lTabMonitorStatusModule3Bit34 , "CAN_Silent", false, true, "uiaStatusWords3", 34),
                new StatusBit(recTabMonitorStatusModule3Bit39, lTabMonitorStatusModule3Bit39 , "Settings CRC Fail", true, true, "uiaStatusWords3", 39),
                new StatusBit(recTabMonitorStatusModule3Bit48, lTabMonitorStatusModule3Bit48 , "Connected", false, true, "uiaStatusWords3", 48),
                new StatusBit(recTabMonitorStatusModule3Bit49, lTabMonitorStatusModule3Bit49 , "Sine Enabled", false, true, "uiaStatusWords3", 49),
                new StatusBit(recTabMonitorStatusModule3Bit50, lTabMonitorStatusModule3Bit50 , "Self Test Enabled", false, true, "uiaStatusWords3", 50),
                new StatusBit(recTabMonitorStatusModule3Bit51, lTabMonitorStatusModule3Bit51 , "Meas. in Process", false, true, "uiaStatusWords3", 51),
                new StatusBit(recTabMonitorStatusModule3Bit52, lTabMonitorStatusModule3Bit52 , "Measurement Error", false, true, "uiaStatusWords3", 52),
                new StatusBit(recTabMonitorStatusModule3Bit53, lTabMonitorStatusModule3Bit53 , "Chim Fail", false, true, "uiaStatusWords3", 53),
                new StatusBit(recTabMonitorStatusModule3Bit54, lTabMonitorStatusModule3Bit54 , "Self Test Fail", false, true, "uiaStatusWords3", 54)
            };

            //StatusWord DSP 1
            saStatusBitsDsp1 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusDsp1Bit0, lTabMonitorStatusDsp1Bit0 , "ReqModulInput1",false, false, "uiaStatusWords4", 0),
                new StatusBit(recTabMonitorStatusDsp1Bit1, lTabMonitorStatusDsp1Bit1 , "ReqModulInput2", false, false, "uiaStatusWords4", 1),
                new StatusBit(recTabMonitorStatusDsp1Bit2, lTabMonitorStatusDsp1Bit2 , "ReqModulInput3", false, false, "uiaStatusWords4", 2),
                new StatusBit(recTabMonitorStatusDsp1Bit3, lTabMonitorStatusDsp1Bit3 , "ReqModulOut1", false, false, "uiaStatusWords4", 3),
                new StatusBit(recTabMonitorStatusDsp1Bit4, lTabMonitorStatusDsp1Bit4 , "ReqModulOut2", false, false, "uiaStatusWords4", 4),
                new StatusBit(recTabMonitorStatusDsp1Bit5, lTabMonitorStatusDsp1Bit5 , "ReqModulOut3", false, false, "uiaStatusWords4", 5),
                new StatusBit(recTabMonitorStatusDsp1Bit6, lTabMonitorStatusDsp1Bit6 , "ModulInput1", false, false, "uiaStatusWords4", 6),
                new StatusBit(recTabMonitorStatusDsp1Bit7, lTabMonitorStatusDsp1Bit7 , "ModulInput2", false, false, "uiaStatusWords4", 7),
                new StatusBit(recTabMonitorStatusDsp1Bit8, lTabMonitorStatusDsp1Bit8 , "ModulInput3", false, false, "uiaStatusWords4", 8),
                new StatusBit(recTabMonitorStatusDsp1Bit9, lTabMonitorStatusDsp1Bit9 , "ModulOut1", false, false, "uiaStatusWords4", 9),
                new StatusBit(recTabMonitorStatusDsp1Bit10, lTabMonitorStatusDsp1Bit10 , "ModulOut2", false, false, "uiaStatusWords4", 10),
                new StatusBit(recTabMonitorStatusDsp1Bit11, lTabMonitorStatusDsp1Bit11 , "ModulOut3", false, false, "uiaStatusWords4", 11),
                new StatusBit(recTabMonitorStatusDsp1Bit12, lTabMonitorStatusDsp1Bit12 , "Reserved", false, false, "uiaStatusWords4", 12),
                new StatusBit(recTabMonitorStatusDsp1Bit13, lTabMonitorStatusDsp1Bit13 , "MasterCtrl", false, false, "uiaStatusWords4", 13),
                new StatusBit(recTabMonitorStatusDsp1Bit14, lTabMonitorStatusDsp1Bit14 , "MasterCtrlreceiv", false, false, "uiaStatusWords4", 14),
                new StatusBit(recTabMonitorStatusDsp1Bit15,lTabMonitorStatusDsp1Bit15, "Master", false, false, "uiaStatusWords4", 15),
                new StatusBit(recTabMonitorStatusDsp1Bit16,lTabMonitorStatusDsp1Bit16, "NA dsp status bit 16", false, false, "uiaStatusWords4", 16),
                new StatusBit(recTabMonitorStatusDsp1Bit17,lTabMonitorStatusDsp1Bit17, "NA dsp status bit 17", true, true, "uiaStatusWords4", 17),
                new StatusBit(recTabMonitorStatusDsp1Bit18,lTabMonitorStatusDsp1Bit18, "NA dsp status bit 18", true, true, "uiaStatusWords4", 18),
                new StatusBit(recTabMonitorStatusDsp1Bit19,lTabMonitorStatusDsp1Bit19, "NA dsp status bit 19", true, true, "uiaStatusWords4", 19),
                new StatusBit(recTabMonitorStatusDsp1Bit20 ,lTabMonitorStatusDsp1Bit20, "NA dsp status bit 20", true, true, "uiaStatusWords4", 20)
            };

            //uiaFaultsListNamesDsp
            saStatusFaultBitsDsp1 = new StatusBit[] {
                //uiaFaultsListNamesDsp
                new StatusBit(recTabMonitorStatusFaultDsp1Bit0, lTabMonitorStatusFaultDsp1Bit0 , "Reserve B0",true, true, "uiaStatusFaultDspWord", 0),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit1, lTabMonitorStatusFaultDsp1Bit1 , "Reserve B1", true, true, "uiaStatusFaultDspWord", 1),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit2, lTabMonitorStatusFaultDsp1Bit2 , "Reserve B2", true, true, "uiaStatusFaultDspWord", 2),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit3, lTabMonitorStatusFaultDsp1Bit3 , "Reserve B3", true, true, "uiaStatusFaultDspWord", 3),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit4, lTabMonitorStatusFaultDsp1Bit4 , "Reserve B4", true, true, "uiaStatusFaultDspWord", 4),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit5, lTabMonitorStatusFaultDsp1Bit5 , "OTP", true, true, "uiaStatusFaultDspWord", 5),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit6, lTabMonitorStatusFaultDsp1Bit6 , "I2C Fault", true, true, "uiaStatusFaultDspWord", 6),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit7, lTabMonitorStatusFaultDsp1Bit7 , "CAN Fault", true, true, "uiaStatusFaultDspWord", 7),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit8, lTabMonitorStatusFaultDsp1Bit8 , "EEPROM CRC Fault", true, true, "uiaStatusFaultDspWord", 8),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit9, lTabMonitorStatusFaultDsp1Bit9 , "Bad HW Revision", true, true, "uiaStatusFaultDspWord", 9),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit10, lTabMonitorStatusFaultDsp1Bit10 , "Reserve B10", true, true, "uiaStatusFaultDspWord", 10),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit11, lTabMonitorStatusFaultDsp1Bit11 , "CAN Module 1", true, true, "uiaStatusFaultDspWord", 11),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit12, lTabMonitorStatusFaultDsp1Bit12 , "CAN Module 2", true, true, "uiaStatusFaultDspWord", 12),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit13, lTabMonitorStatusFaultDsp1Bit13 , "CAN_Module 3", true, true, "uiaStatusFaultDspWord", 13),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit14, lTabMonitorStatusFaultDsp1Bit14 , "Opposite DSP Err", true, true, "uiaStatusFaultDspWord", 14),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit15, lTabMonitorStatusFaultDsp1Bit15 , "Latched", true, true, "uiaStatusFaultDspWord", 15),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit16, lTabMonitorStatusFaultDsp1Bit16 , "ModuleInput1On", true, true, "uiaStatusFaultDspWord", 16),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit17, lTabMonitorStatusFaultDsp1Bit17 , "ModuleInput1Off", true, true, "uiaStatusFaultDspWord", 17),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit18, lTabMonitorStatusFaultDsp1Bit18 , "ModuleInput2On", true, true, "uiaStatusFaultDspWord", 18),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit19, lTabMonitorStatusFaultDsp1Bit19 , "ModuleInput2Off", true, true, "uiaStatusFaultDspWord", 19),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit20, lTabMonitorStatusFaultDsp1Bit20 , "ModuleInput3On", true, true, "uiaStatusFaultDspWord", 20),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit21, lTabMonitorStatusFaultDsp1Bit21 , "ModuleInput3Off", true, true, "uiaStatusFaultDspWord", 21),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit22, lTabMonitorStatusFaultDsp1Bit22 , "ModuleOut1On", true, true, "uiaStatusFaultDspWord", 22),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit23, lTabMonitorStatusFaultDsp1Bit23 , "ModuleOut1Off", true, true, "uiaStatusFaultDspWord", 23),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit24, lTabMonitorStatusFaultDsp1Bit24 , "ModuleOut2On", true, true, "uiaStatusFaultDspWord", 24),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit25, lTabMonitorStatusFaultDsp1Bit25 , "ModuleOut2Off", true, true, "uiaStatusFaultDspWord", 25),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit26, lTabMonitorStatusFaultDsp1Bit26 , "ModuleOut3On", true, true, "uiaStatusFaultDspWord", 26),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit27, lTabMonitorStatusFaultDsp1Bit27 , "ModuleOut3Off", true, true, "uiaStatusFaultDspWord", 27),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit28, lTabMonitorStatusFaultDsp1Bit28 , "Reserve B28", true, true, "uiaStatusFaultDspWord", 28),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit29, lTabMonitorStatusFaultDsp1Bit29 , "Reserve B29", true, true, "uiaStatusFaultDspWord", 29),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit30, lTabMonitorStatusFaultDsp1Bit30 , "Reserve B30", true, true, "uiaStatusFaultDspWord", 30),
                new StatusBit(recTabMonitorStatusFaultDsp1Bit31, lTabMonitorStatusFaultDsp1Bit31 , "Reserve B31 ", true, true, "uiaStatusFaultDspWord", 31)
            };

            // All sixteen global DSP bits pass false for both flags, as most DSP status bits do,
            // while the fault word entries above pass true. The word is named by a string, so
            // renaming "uiaStatusGlobalDspWord" is not caught by the compiler.
            saStatusGlobalBitsDsp1 = new StatusBit[] {
                //uiaStatusGlobalDspList
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit0, lTabMonitorStatusGlobalDsp1Bit0 , "AddrDone", false, false, "uiaStatusGlobalDspWord", 0),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit1, lTabMonitorStatusGlobalDsp1Bit1 , "InAdrDsp", false, false, "uiaStatusGlobalDspWord", 1),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit2, lTabMonitorStatusGlobalDsp1Bit2 , "EnableUserPin", false, false, "uiaStatusGlobalDspWord", 2),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit3, lTabMonitorStatusGlobalDsp1Bit3 , "ClrFault1", false, false, "uiaStatusGlobalDspWord", 3),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit4, lTabMonitorStatusGlobalDsp1Bit4 , "ClrFault2", false, false, "uiaStatusGlobalDspWord", 4),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit5, lTabMonitorStatusGlobalDsp1Bit5 , "ClrFault3", false, false, "uiaStatusGlobalDspWord", 5),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit6, lTabMonitorStatusGlobalDsp1Bit6 , "Calib", false, false, "uiaStatusGlobalDspWord", 6),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit7, lTabMonitorStatusGlobalDsp1Bit7 , "EnableUserPinOppos", false, false, "uiaStatusGlobalDspWord", 7),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit8, lTabMonitorStatusGlobalDsp1Bit8 , "FwVersion1", false, false, "uiaStatusGlobalDspWord", 8),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit9, lTabMonitorStatusGlobalDsp1Bit9 , "FwVersion2", false, false, "uiaStatusGlobalDspWord", 9),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit10, lTabMonitorStatusGlobalDsp1Bit10 , "FwVersion3", false, false, "uiaStatusGlobalDspWord", 10),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit11, lTabMonitorStatusGlobalDsp1Bit11 , "BslModul1", false, false, "uiaStatusGlobalDspWord", 11),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit12, lTabMonitorStatusGlobalDsp1Bit12 , "BslModul2", false, false, "uiaStatusGlobalDspWord", 12),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit13, lTabMonitorStatusGlobalDsp1Bit13 , "BslModul3", false, false, "uiaStatusGlobalDspWord", 13),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit14, lTabMonitorStatusGlobalDsp1Bit14 , "CAN_SCI", false, false, "uiaStatusGlobalDspWord", 14),
                new StatusBit(recTabMonitorStatusGlobalDsp1Bit15, lTabMonitorStatusGlobalDsp1Bit15 , "SCI_CAN", false, false, "uiaStatusGlobalDspWord", 15)
            };

            //calibration data
            saCalibrationValsModule1 = new CalibrationVal[] {
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom0 ,32768, tbTabCalibrationModule1CalibVal0, lTabCalibrationModule1CalibVal0, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom1 ,32768, tbTabCalibrationModule1CalibVal1, lTabCalibrationModule1CalibVal1, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom2 ,32768, tbTabCalibrationModule1CalibVal2, lTabCalibrationModule1CalibVal2, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom3 ,600, tbTabCalibrationModule1CalibVal3, lTabCalibrationModule1CalibVal3, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom4 ,32768, tbTabCalibrationModule1CalibVal4, lTabCalibrationModule1CalibVal4, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom5 ,0, tbTabCalibrationModule1CalibVal5, lTabCalibrationModule1CalibVal5, "Vin L12 Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom6 ,32768, tbTabCalibrationModule1CalibVal6, lTabCalibrationModule1CalibVal6, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom7 ,0, tbTabCalibrationModule1CalibVal7, lTabCalibrationModule1CalibVal7, "Vin L23 Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom8 ,32768, tbTabCalibrationModule1CalibVal8, lTabCalibrationModule1CalibVal8, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom9 ,0, tbTabCalibrationModule1CalibVal9, lTabCalibrationModule1CalibVal9, "Vin L31 Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom10 ,32768, tbTabCalibrationModule1CalibVal10, lTabCalibrationModule1CalibVal10, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom11 ,0, tbTabCalibrationModule1CalibVal11, lTabCalibrationModule1CalibVal11, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom12 ,2500, tbTabCalibrationModule1CalibVal12, lTabCalibrationModule1CalibVal12, "CHIM Gain"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom13 ,50000, tbTabCalibrationModule1CalibVal13, lTabCalibrationModule1CalibVal13, "CHIM Offset"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom16 ,2400, tbTabCalibrationModule1CalibVal16, lTabCalibrationModule1CalibVal16, "CHIM Treshold"),
                new CalibrationVal(tbTabCalibrationModule1CalibValEeprom17 ,200, tbTabCalibrationModule1CalibVal17, lTabCalibrationModule1CalibVal17, "CHIM Selftest Error ")
                };

            //calibration status
            saCalibrationStatusBitsModule1 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule1Bit39_Copy,lTabMonitorStatusModule1Bit39_Copy , "Settings CRC Fail", true, true, "uiaStatusWords1", 39),
                new StatusBit(recTabCalibrationModule1StatusBit0, lTabCalibrationModule1StatusBit0 , "Calibration CRC Fail", true, true, "uiaStatusWords1", 27),
                new StatusBit(recTabCalibrationModule1StatusBit1, lTabCalibrationModule1StatusBit1 , "Calibration Enabled", false, false, "uiaStatusWords1", 33)
            };

            //calibration data
            saCalibrationValsModule2 = new CalibrationVal[] {
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom0 ,32768, tbTabCalibrationModule2CalibVal0, lTabCalibrationModule2CalibVal0, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom1 ,32768, tbTabCalibrationModule2CalibVal1, lTabCalibrationModule2CalibVal1, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom2 ,32768, tbTabCalibrationModule2CalibVal2, lTabCalibrationModule2CalibVal2, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom3 ,600, tbTabCalibrationModule2CalibVal3, lTabCalibrationModule2CalibVal3, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom4 ,32768, tbTabCalibrationModule2CalibVal4, lTabCalibrationModule2CalibVal4, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom5 ,0, tbTabCalibrationModule2CalibVal5, lTabCalibrationModule2CalibVal5, "Vin L12 Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom6 ,32768, tbTabCalibrationModule2CalibVal6, lTabCalibrationModule2CalibVal6, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom7 ,0, tbTabCalibrationModule2CalibVal7, lTabCalibrationModule2CalibVal7, "Vin L23 Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom8 ,32768, tbTabCalibrationModule2CalibVal8, lTabCalibrationModule2CalibVal8, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom9 ,0, tbTabCalibrationModule2CalibVal9, lTabCalibrationModule2CalibVal9, "Vin L31 Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom10 ,32768, tbTabCalibrationModule2CalibVal10, lTabCalibrationModule2CalibVal10, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom11 ,0, tbTabCalibrationModule2CalibVal11, lTabCalibrationModule2CalibVal11, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom12 ,2500, tbTabCalibrationModule2CalibVal12, lTabCalibrationModule2CalibVal12, "CHIM Gain"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom13 ,50000, tbTabCalibrationModule2CalibVal13, lTabCalibrationModule2CalibVal13, "CHIM Offset"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom16 ,2400, tbTabCalibrationModule2CalibVal16, lTabCalibrationModule2CalibVal16, "CHIM Treshold"),
                new CalibrationVal(tbTabCalibrationModule2CalibValEeprom17 ,200, tbTabCalibrationModule2CalibVal17, lTabCalibrationModule2CalibVal17, "CHIM Selftest Error ")
                };

            //calibration status
            saCalibrationStatusBitsModule2 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule2Bit39_Copy,lTabMonitorStatusModule2Bit39_Copy , "Settings CRC Fail", true, true, "uiaStatusWords2", 39),
                new StatusBit(recTabCalibrationModule2StatusBit0, lTabCalibrationModule2StatusBit0 , "Calibration CRC Fail", true, true, "uiaStatusWords2", 27),
                new StatusBit(recTabCalibrationModule2StatusBit1, lTabCalibrationModule2StatusBit1 , "Calibration Enanled", false, false, "uiaStatusWords2", 33)
            };

            //calibration data
            saCalibrationValsModule3 = new CalibrationVal[] {
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom0 ,32768, tbTabCalibrationModule3CalibVal0, lTabCalibrationModule3CalibVal0, "Vout Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom1 ,32768, tbTabCalibrationModule3CalibVal1, lTabCalibrationModule3CalibVal1, "Vout Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom2 ,32768, tbTabCalibrationModule3CalibVal2, lTabCalibrationModule3CalibVal2, "Iout Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom3 ,600, tbTabCalibrationModule3CalibVal3, lTabCalibrationModule3CalibVal3, "Iout Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom4 ,32768, tbTabCalibrationModule3CalibVal4, lTabCalibrationModule3CalibVal4, "Vin L12 Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom5 ,0, tbTabCalibrationModule3CalibVal5, lTabCalibrationModule3CalibVal5, "Vin L12 Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom6 ,32768, tbTabCalibrationModule3CalibVal6, lTabCalibrationModule3CalibVal6, "Vin L23 Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom7 ,0, tbTabCalibrationModule3CalibVal7, lTabCalibrationModule3CalibVal7, "Vin L23 Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom8 ,32768, tbTabCalibrationModule3CalibVal8, lTabCalibrationModule3CalibVal8, "Vin L31 Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom9 ,0, tbTabCalibrationModule3CalibVal9, lTabCalibrationModule3CalibVal9, "Vin L31 Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom10 ,32768, tbTabCalibrationModule3CalibVal10, lTabCalibrationModule3CalibVal10, "Vout PWM"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom11 ,0, tbTabCalibrationModule3CalibVal11, lTabCalibrationModule3CalibVal11, "Iout PWM"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom12 ,2500, tbTabCalibrationModule3CalibVal12, lTabCalibrationModule3CalibVal12, "CHIM Gain"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom13 ,50000, tbTabCalibrationModule3CalibVal13, lTabCalibrationModule3CalibVal13, "CHIM Offset"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom16 ,2400, tbTabCalibrationModule3CalibVal16, lTabCalibrationModule3CalibVal16, "CHIM Treshold"),
                new CalibrationVal(tbTabCalibrationModule3CalibValEeprom17 ,200, tbTabCalibrationModule3CalibVal17, lTabCalibrationModule3CalibVal17, "CHIM Selftest Error ")

                };

            //calibration status
            saCalibrationStatusBitsModule3 = new StatusBit[] {
                new StatusBit(recTabMonitorStatusModule3Bit39_Copy,lTabMonitorStatusModule3Bit39_Copy , "Settings CRC Fail", true, true, "uiaStatusWords3", 39),
                new StatusBit(recTabCalibrationModule3StatusBit0, lTabCalibrationModule3StatusBit0 , "Calibration CRC Fail", true, true, "uiaStatusWords3", 27),
                new StatusBit(recTabCalibrationModule3StatusBit1, lTabCalibrationModule3StatusBit1 , "Calibration Enabled", false, false, "uiaStatusWords3", 33)
            };

            //calibration data
            saCalibrationValsDsp = new CalibrationVal[] {
                new CalibrationVal(tbTabCalibrationDspCalibValEeprom5 ,32768, tbTabCalibrationDspCalibVal5, lTabCalibrationDspCalibVal5, "Pt1000 Gain"),
                new CalibrationVal(tbTabCalibrationDspCalibValEeprom6 ,32768, tbTabCalibrationDspCalibVal6, lTabCalibrationDspCalibVal6, "Pt1000 Offset")
                };

            //TabMonitor
            saReadBackValues = new ReadBackValue[] {
                new ReadBackValue(tbTabMonitorVal1, lTabMonitorVal1, "Vin12 [V]", "uiVin12_1", device.saMonitorReadBackValues[ 0].sValName), //0
                new ReadBackValue(tbTabMonitorVal2, lTabMonitorVal2, "Vin23 [A]", "uiVin23_1", device.saMonitorReadBackValues[ 1].sValName), //1
                new ReadBackValue(tbTabMonitorVal3, lTabMonitorVal3, "Vin31 [V]", "uiVin31_1", device.saMonitorReadBackValues[ 2].sValName), //2
                new ReadBackValue(tbTabMonitorVal4, lTabMonitorVal4, "Vout [V]", "uiVout_1", device.saMonitorReadBackValues[3  ].sValName), //3
                new ReadBackValue(tbTabMonitorVal5, lTabMonitorVal5, "Iout [A]", "uiIout_1", device.saMonitorReadBackValues[4  ].sValName), //4
                new ReadBackValue(tbTabMonitorVal6, lTabMonitorVal6, "Tsec [degC]", "uiTsec_1",device.saMonitorReadBackValues[5  ].sValName), //5

                new ReadBackValue(tbTabMonitorVal7, lTabMonitorVal7, "Vin12 [V]", "uiVin12_2", device.saMonitorReadBackValues[ 6].sValName), //6
                new ReadBackValue(tbTabMonitorVal8, lTabMonitorVal8, "Vin23 [A]", "uiVin23_2", device.saMonitorReadBackValues[ 7].sValName), //7
                new ReadBackValue(tbTabMonitorVal9, lTabMonitorVal9, "Vin31 [V]", "uiVin31_2", device.saMonitorReadBackValues[ 8].sValName), //8
                new ReadBackValue(tbTabMonitorVal10, lTabMonitorVal10, "Vout [V]", "uiVout_2", device.saMonitorReadBackValues[ 9].sValName), //9
                new ReadBackValue(tbTabMonitorVal11, lTabMonitorVal11, "Iout [A]", "uiIout_2", device.saMonitorReadBackValues[10 ].sValName), //10
                new ReadBackValue(tbTabMonitorVal12, lTabMonitorVal12, "Tsec [degC]", "uiTsec_2",device.saMonitorReadBackValues[11 ].sValName), //11

                new ReadBackValue(tbTabMonitorVal13, lTabMonitorVal13, "Vin12 [V]", "uiVin12_3", device.saMonitorReadBackValues[12 ].sValName), //12
                new ReadBackValue(tbTabMonitorVal14, lTabMonitorVal14, "Vin23 [A]", "uiVin23_3", device.saMonitorReadBackValues[13 ].sValName), //13
                new ReadBackValue(tbTabMonitorVal15, lTabMonitorVal15, "Vin31 [V]", "uiVin31_3", device.saMonitorReadBackValues[14 ].sValName), //14
                new ReadBackValue(tbTabMonitorVal16, lTabMonitorVal16, "Vout [V]", "uiVout_3", device.saMonitorReadBackValues[15 ].sValName), //15
                new ReadBackValue(tbTabMonitorVal17, lTabMonitorVal17, "Iout [A]", "uiIout_3", device.saMonitorReadBackValues[16 ].sValName), //16
                new ReadBackValue(tbTabMonitorVal18, lTabMonitorVal18, "Tsec [degC]", "uiTsec_3",device.saMonitorReadBackValues[17 ].sValName), //17

                new ReadBackValue(tbTabMonitorVal19, lTabMonitorVal19, "Trtd [degC]", "uiTrtd_1", device.saMonitorReadBackValues[18].sValName), //18
                new ReadBackValue(tbTabMonitorVal20, lTabMonitorVal20, "Tcontrol [degC]", "uiTcontroller_1", device.saMonitorReadBackValues[19].sValName), //19

                new ReadBackValue(tbTabMonitorVal21, lTabMonitorVal21, "R-CHIM [Ohm]", "uiRchim1", device.saMonitorReadBackValues[22].sValName),
                new ReadBackValue(tbTabMonitorVal22, lTabMonitorVal22, "R-CHIM [Ohm]", "uiRchim2", device.saMonitorReadBackValues[23].sValName),
                new ReadBackValue(tbTabMonitorVal23, lTabMonitorVal23, "R-CHIM [Ohm]", "uiRchim3", device.saMonitorReadBackValues[24].sValName),

                new ReadBackValue(tbTabMonitorVal26, lTabMonitorVal26, "V-CHIM [V]", "uiVchim1", device.saMonitorReadBackValues[25].sValName),
                new ReadBackValue(tbTabMonitorVal27, lTabMonitorVal27, "V-CHIM [V]", "uiVchim2", device.saMonitorReadBackValues[26].sValName),
                new ReadBackValue(tbTabMonitorVal28, lTabMonitorVal28, "V-CHIM [V]", "uiVchim3", device.saMonitorReadBackValues[27].sValName)

            };

            //Self test readback Values
            saTestReadBackValues = new ReadBackValue[] {
                new ReadBackValue("Vin12 [V]", "uiVin12_1", device.saMonitorReadBackValues[ 0].sValName, 1, 0, gridOne,  0 , 0), //0
                new ReadBackValue("Vin23 [A]", "uiVin23_1", device.saMonitorReadBackValues[ 1].sValName, 1, 0, gridOne,  1 , 0), //1
                new ReadBackValue("Vin31 [V]", "uiVin31_1", device.saMonitorReadBackValues[ 2].sValName, 1, 0, gridOne,  2 , 0), //2
                new ReadBackValue("Vout [V]", "uiVout_1", device.saMonitorReadBackValues[ 3].sValName, 1, 0, gridOne,  3 , 0), //3
                new ReadBackValue("Iout [A]", "uiIout_1", device.saMonitorReadBackValues[ 4].sValName, 1, 0, gridOne,  4 , 0), //4
                new ReadBackValue("Tsec [degC]", "uiTsec_1", device.saMonitorReadBackValues[ 5].sValName, 1, 0, gridOne,  5 , 0), //5

                new ReadBackValue("Vin12 [V]", "uiVin12_2", device.saMonitorReadBackValues[ 6].sValName, 1, 0, gridOne,  6 , 0), //6
                new ReadBackValue("Vin23 [A]", "uiVin23_2", device.saMonitorReadBackValues[ 7].sValName, 1, 0, gridOne,  7 , 0), //7
                new ReadBackValue("Vin31 [V]", "uiVin31_2", device.saMonitorReadBackValues[ 8].sValName, 1, 0, gridOne,  8 , 0), //8
                new ReadBackValue("Vout [V]", "uiVout_2", device.saMonitorReadBackValues[ 9].sValName, 1, 0,gridOne,  9 , 0), //9
                new ReadBackValue("Iout [A]", "uiIout_2", device.saMonitorReadBackValues[ 10].sValName, 1, 0,gridOne,  10 , 0), //10
                new ReadBackValue("Tsec [degC]", "uiTsec_2", device.saMonitorReadBackValues[ 11].sValName, 1, 0,gridOne,  11 , 0), //11

                new ReadBackValue("Vin12 [V]", "uiVin12_3", device.saMonitorReadBackValues[ 12].sValName, 1, 0,gridOne,  12 , 0), //12
                new ReadBackValue("Vin23 [A]", "uiVin23_3", device.saMonitorReadBackValues[ 13].sValName, 1, 0,gridOne,  13 , 0), //13
                new ReadBackValue("Vin31 [V]", "uiVin31_3", device.saMonitorReadBackValues[ 14].sValName, 1, 0,gridOne,  14 , 0), //14
                new ReadBackValue("Vout [V]", "uiVout_3", device.saMonitorReadBackValues[ 15].sValName, 1, 0,gridOne,  15 , 0), //15
                new ReadBackValue("Iout [A]", "uiIout_3", device.saMonitorReadBackValues[ 16].sValName, 1, 0,gridOne,  16 , 0), //16
                new ReadBackValue("Tsec [degC]", "uiTsec_3", device.saMonitorReadBackValues[ 17].sValName, 1, 0,gridOne,  17 , 0), //17

                new ReadBackValue("Trtd [degC]", "uiTrtd_1", device.saMonitorReadBackValues[ 18].sValName, 1, 0, gridOne,  18 , 0), //18
                new ReadBackValue("Tcontrol [degC]", "uiTcontroller_1", device.saMonitorReadBackValues[ 19].sValName, 1, 0, gridOne,  19 , 0), //19
                new ReadBackValue("RCHIM [Ohm]", "uiRchim1", device.saMonitorReadBackValues[ 22].sValName, 1, 0, gridOne, 20, 0),
                new ReadBackValue("RCHIM [Ohm]", "uiRchim2", device.saMonitorReadBackValues[ 23].sValName, 1, 0, gridOne, 0, 1),
                new ReadBackValue("RCHIM [Ohm]", "uiRchim3", device.saMonitorReadBackValues[ 24].sValName, 1, 0, gridOne, 1, 1),

                new ReadBackValue("VCHIM [V]", "uiVchim1", device.saMonitorReadBackValues[ 25].sValName, 1, 0, gridOne, 2, 1),
                new ReadBackValue("VCHIM [V]", "uiVchim2", device.saMonitorReadBackValues[ 26].sValName, 1, 0, gridOne, 3, 1),
                new ReadBackValue("VCHIM [V]", "uiVchim3", device.saMonitorReadBackValues[ 27].sValName, 1, 0, gridOne, 4, 1)


        }   ;

            //get AxisXRange selection
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                // The same range array fills all three charts, and each list gets one entry per
                // range.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // No entry is added ahead of the ranges, so the selected index of this list is
                    // also the index into sAxisXRangeInMinutes.
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 is the second range in sAxisXRangeInMinutes, so that array needs at
                // least two entries.
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1; //defauld 2 min
            }
            // Each chart has its own range list, so the three charts can show different time
            // windows.
            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                // The range entries are added in array order with " min" appended, so the
                // displayed text is only a label.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // The text is built from the array value plus " min", so the minutes are read
                    // back through the index, not by parsing this text.
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 here too, so all three charts open on the same range.
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1; //defauld 2 min
            }
            // Filled the same way as the first two charts. A change to sAxisXRangeInMinutes
            // reaches all three.
            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                // The ranges are added in the same order as for the other charts, so an index
                // means the same range on each.
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    // These are display strings, like those on the other two charts.
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                // Index 1 again, so the third chart opens on the same range as the other two.
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1; //defauld 2 min
            }

            //get serieses to display
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                // "Off" is inserted at index 0, so every series sits one place higher than in
                // saReadBackValues. Selector index 1 is saReadBackValues[0] ("Vin12 [V]" of module
                // 1), and index 26 is saReadBackValues[25]. With 26 read-back values the list
                // holds 27 items.
                cbTabMonitorChart1Selection.Items.Add("Off");
                // saReadBackValues leaves out device entries 20 and 21. Up to position 19 the list
                // index equals the index into device.saMonitorReadBackValues, but from position 20
                // on it is two lower: position 20 is device entry 22 and position 25 is device
                // entry 27.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    // The same label appears once per module ("Vin12 [V]" three times), so the
                    // entry text does not identify a series. The selection must be mapped back by
                    // index, not by text.
                    cbTabMonitorChart1Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Index 0 is the "Off" entry, so a fresh panel charts no series until one is
                // chosen.
                cbTabMonitorChart1Selection.SelectedIndex = 0; //defauld off
            }

            // The second chart offers the same series in the same order as the first, so a given
            // index means the same series on every chart.
            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                // Every series list starts with "Off", so index 0 always means no series.
                cbTabMonitorChart2Selection.Items.Add("Off");
                // The loop walks saReadBackValues as built above, so reordering that array changes
                // what each chart index points to.
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    // Entries are added in array order, so saReadBackValues[i] sits at index i +
                    // 1, after "Off".
                    cbTabMonitorChart2Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Index 0 is "Off" here as well.
                cbTabMonitorChart2Selection.SelectedIndex = 0; //defauld off
            }

            // The third chart uses the same "Off"-first layout, so the offset of one applies here
            // too.
            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                // "Off" is added first, so the series entries start at index 1.
                cbTabMonitorChart3Selection.Items.Add("Off");
                // This is the same mapping as the first two charts: selector index i + 1 is
                // saReadBackValues[i].
                for (int i = 0; i < saReadBackValues.Length; i++)
                {
                    // Module labels repeat in this list as in the others, so only the index tells
                    // the modules apart.
                    cbTabMonitorChart3Selection.Items.Add(saReadBackValues[i].sValueName);
                }
                // Index 0 is "Off" here as well, so none of the three charts starts with a series.
                cbTabMonitorChart3Selection.SelectedIndex = 0; //defauld off
            }

            //set the timer and the update function!
            device.UpdateReadInterval();
            // Master visibility is set from the device address, not from a status bit. This runs
            // after UpdateReadInterval, so polling is already set up when the controls are
            // adjusted.
            returnSetMasterVisibilityState(device.bDevAddr);
            // The first element of DSP status word 4 is shifted left by 15 places before it is
            // passed on, so its bit 0 arrives at bit 15. A word of 1 is passed as 32768.
            returnSetUploadEnabledButtonState(device.DevReadBackData.uiaStatusWords4[0]<<15);
        }


    }
}
