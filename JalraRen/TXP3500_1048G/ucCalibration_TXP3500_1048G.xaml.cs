/*
 * A WPF control for calibrating a device's output voltage set point and its output voltage
 * readback. The buttons use the parent control's device to set an output voltage or read Vout
 * back, while the user types in the values measured on an external meter. From two points, the
 * calculate handlers derive a gain and, for the set point, an offset. They scale the results by
 * the default constants shown in labels and display them as integers. The write handler then sends
 * offset and gain to calibration slots 9 and 8 and mirrors them into the parent's calibration
 * list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucCalibration.xaml
    /// </summary>
    public partial class ucCalibration_TXP3500_1048G : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Parent control: its device member carries all device traffic, and its saCalibrationVals
        /// entries are updated after a write.
        /// </summary>
        ucDevice_TXP3500_1048G ucDevice;

        public ucCalibration_TXP3500_1048G(ucDevice_TXP3500_1048G dev)
        {
            this.InitializeComponent();
            ucDevice = dev;

            // A null brush means the tab control paints no background of its own.
            tcCalibration.Background = null;
        }

        #region Vset calibration
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain, offset;

            try
            {
                // Gain is the set span over the measured span, with millivolts converted to volts;
                // e.g. set 1000 and 5000, measured 1010 and 5030, gives 4.000 / 4.020 ≈ 0.99502.
                gain = ((double)(Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Offset is the set point 2 minus the gain-corrected measured point 2, in volts.
                // Example: 5.000 − 5.030 × 0.99502 ≈ −0.0050 V.
                offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * gain);

                // The ratio scales the default raw gain and is truncated; a default of 10000 gives
                // 9950.
                tbCalibVoutSetGain.Text = ((ushort)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset in volts is scaled, truncated toward zero, and added to the default;
                // a scale of 1000 and a default of 0 turn −0.004975 into −4.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (short)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any non-numeric box or label ends here, and the result boxes keep their old
                // text.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        /// <summary>
        /// The text must parse as a UInt16 (0–65535), so negative, decimal or empty input shows the
        /// error message.
        /// </summary>
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucDevice.device.SetOutputVoltage((UInt16)Convert.ToUInt16(tbCalibVoutSetVout1.Text), false);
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
                ucDevice.device.SetOutputVoltage((UInt16)Convert.ToUInt16(tbCalibVoutSetVout2.Text), false);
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
                ucDevice.device.SetOutputVoltage((UInt16)Convert.ToUInt16(tbCalibVoutSetSetVout1.Text), false);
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
                ucDevice.device.SetOutputVoltage((UInt16)Convert.ToUInt16(tbCalibVoutSetSetVout2.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            UInt16 uiOffset, uiGain;
            try
            {
                // The offset is parsed as signed, then its bits are reused as unsigned in the
                // default unchecked context, so −4 is sent as 65532.
                uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Nothing is sent unless both values parsed; slot 9 holds the offset and slot 8 the
            // gain.
            ucDevice.device.WriteCalibrationConst((byte)9, uiOffset);
            ucDevice.device.WriteCalibrationConst((byte)8, uiGain);

            // Keeps the parent's calibration list showing the values just sent.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        #region Vout calibration
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain;

            try
            {
                // Same two-point ratio as the set point, but from read-back against measured
                // values; no offset is derived here.
                gain = ((double)(Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));

                tbCalibVoutGain.Text = ((ushort)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The read text goes straight into the box, and Calculate later parses it as
            // millivolts.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
        #endregion
    }
}
