/*
 * Calibrates a device's output-voltage setting and its voltage readback, each from two measurement
 * points. Buttons drive the device to entered millivolt levels or put its reported output into
 * text boxes. The calculate handlers turn each pair of points into a gain and, for the setting, an
 * offset, scaled against default values shown in labels. The write handler takes its values from
 * the gain and offset text boxes, sends them to the device as calibration constants 9 and 8, and
 * mirrors them into the owning device control's calibration list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TestDev
{
    public partial class ucCalibration_TestDev : UserControl
    {
        /// <summary>
        /// Owning device control, which gives access to the device connection and to its list of
        /// calibration value rows.
        /// </summary>
        ucDevice_TestDev ucDevice;

        public ucCalibration_TestDev(ucDevice_TestDev dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null; 
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            // y2-y1 / x2-x1
            try
            {
            // Gain is the slope of set voltage against measured voltage, with the millivolt
            // entries divided by 1000 to get volts.
            double kSet = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text)/1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)/1000);
            // Offset in volts: set minus measured times gain at point 2. Example: set 1000 and
            // 5000 mV, measured 1010 and 5030 mV, gives k = 4/4.02 ≈ 0.995.
            double qSet = Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 * kSet;
            // Scales the default gain by k and truncates it to UInt16. With k ≈ 0.995 and a
            // default of 1000, this gives 995.
            tbCalibVoutSetGain.Text = ((UInt16)(kSet * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // Converts the volt offset to raw units with the scale label, truncates it toward
            // zero, and adds it to the default offset. With q = 0.02 V and a scale of 1000, this
            // adds 20.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(qSet * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            // Drives the output to the first readback point. Text that is not numeric or is
            // outside the UInt16 range throws, and the catch shows the error message instead.
            try { ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false); }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try { ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text), false); }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            // Drives the output to the first set point, so the user can measure it and enter the
            // result in the matching measured box.
            try { ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text), false); }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try { ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout2.Text), false); }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            // The offset is signed but sent as UInt16. Going through Int16 keeps the
            // two's-complement bit pattern, so -5 is sent as 65531.
            // Both values are converted before either is written.
            UInt16 uiOffset, uiGain;
            try
            {
                uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); return; }
            // Offset goes to constant 9 and gain to constant 8. The rows updated below use the
            // same indices.
            ucDevice.device.WriteCalibrationConst(9, uiOffset);
            ucDevice.device.WriteCalibrationConst(8, uiGain);
            // Keeps the device control's calibration list showing the values that were just
            // written.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            // y2-y1 / x2-x1
            try
            {
            // Readback gain is the slope of the device-reported voltage against the externally
            // measured voltage.
            double kAdc = (Convert.ToDouble(tbCalibVoutReadVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text)/1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text)/1000);
            // Unlike the setting calibration, only a gain is derived here, with no offset.
            tbCalibVoutGain.Text = ((UInt16)(kAdc * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // ReadVout's returned text goes straight into the first readback point box, which the
            // calculate handler later parses.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
