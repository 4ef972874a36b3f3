/*
 * Runs a two-point output-voltage calibration for the device control passed in. Buttons send typed
 * voltages to the device or read its output back, and the user enters the meter readings. The
 * Calculate handlers turn two pairs of entries into a gain, and for the set path also an offset,
 * each relative to the defaults shown in labels. Writing sends the set-path offset and gain as
 * calibration constants 9 and 8, then copies them into the device control's matching fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_1048S101G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048S101G : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Owner control: every hardware call goes through its device, and its saCalibrationVals
        /// fields are updated after a write.
        /// </summary>
        ucDevice_TCP3500_1048S101G ucDevice;

        public ucCalibration_TCP3500_1048S101G(ucDevice_TCP3500_1048S101G dev)
        {
            InitializeComponent();
            
            this.ucDevice = dev;
            this.tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dScale;
            double dOffset;

            try
            {
                // Slope of set against measured, with each entry divided by 1000. For example, set
                // 1000 and 5000 with measured 1010 and 5050 give (5 - 1) / (5.05 - 1.01) =
                // 0.990099.
                dScale = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) /
                         (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);

                // The offset uses only the second point. With the example above it is 5 - 5.05 ×
                // 0.990099 = 0.
                dOffset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * dScale;

                // The new gain is the default gain times the slope, truncated: a default of 10000
                // gives 9900. The offset adds dOffset times the scale label to the default offset,
                // so a zero dOffset leaves the default unchanged.
                tbCalibVoutSetGain.Text = ((UInt16)(dScale * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try 
            {   
                // Sends read-path point 1 as an unsigned 16-bit value. Negative, fractional or
                // non-numeric text fails conversion and shows the error instead.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as point 1, using the read-path point 2 entry.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set-path points use their own entries, which are also the set values fed into
                // the calculation above.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout2.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            ushort uOffset, uGain;
            try
            {
                // Both values are parsed before anything is sent, so one bad entry means nothing
                // is written. The offset may be negative and is reinterpreted bit for bit, so -5
                // becomes 65531.
                uOffset = unchecked((UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Offset goes to constant 9 and gain to constant 8. The fields below use the same
            // indexes, so the device control shows what was sent.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);

            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dScale;

            try
            {
                dScale = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                         (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

                // The read path derives only a gain from the same two-point slope. It computes no
                // offset and writes nothing to the device.
                tbCalibVoutGain.Text = ((UInt16)(dScale * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Stores the device's reply text as is, so it must parse as a number for the read-path
            // Calculate to succeed.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
