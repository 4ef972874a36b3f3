/*
 * Two-point calibration panel for a device's output voltage: the user drives the output to two set
 * values, enters what was actually measured, and the calculate handlers turn the two pairs into a
 * gain and, for the set path, an offset, each scaled by defaults shown in labels. The set-path
 * results can then be written to the device's calibration constants and mirrored into the owning
 * device control's list. A second path compares device readbacks with measurements and yields only
 * a gain. Every handler reaches the hardware through the device control passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500 : UserControl
    {
        /// <summary>
        /// Owning device control; it supplies both the device link and the calibration value list
        /// that writes are mirrored into.
        /// </summary>
        private ucDevice_TCP3500 ucDevice;

        #region Constructor
        public ucCalibration_TCP3500(ucDevice_TCP3500 dev)
        {
            InitializeComponent();

            ucDevice = dev;           
            tcCalibration.Background  = null;
        }
        #endregion

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double  dOffset, dGain;

            try
            {
                // Gain is set span over measured span; set 1000 and 5000 against measured 1010 and
                // 5030 gives 4 / 4.02 = 0.995. Any parse failure lands in the catch below and
                // leaves the result boxes unchanged.
                dGain   = (double)((Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text)/1000) /
                          (double)      (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)/1000));

                // Offset is taken at the second point. Example: 5 - 5.03 * 0.995 = -0.005.
                dOffset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 * dGain;

                // Truncating cast: with a default of 10000 the gain 0.995 becomes 9950.
                tbCalibVoutSetGain.Text    = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset is scaled by the label value, cast to short and added to the default
                // offset.
                tbCalibVoutSetOffset.Text  = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (short)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // Text that is not a whole number from 0 to 65535 throws, so nothing is sent and
                // the error message is shown; the catch also covers failures inside the device
                // call.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout2.Text));
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            ushort uOffset, uGain;
            // Both boxes are parsed before any write, so one bad entry writes neither constant.
            try
            {
                // Parsed as signed then reinterpreted, so -5 is sent as 65531.
                uOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);

            // Keeps the device control's list in step with what was just written.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double  dGain;

            try
            {
                // Same ratio as the set path but against the device's own readback, with no
                // offset.
                dGain   = (double)((Convert.ToDouble(tbCalibVoutReadVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text)/1000) /
                          (double)      (Convert.ToDouble(tbCalibVoutMeasVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text)/1000));

                tbCalibVoutGain.Text    = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Not wrapped in try, so a failing read is not caught here.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
