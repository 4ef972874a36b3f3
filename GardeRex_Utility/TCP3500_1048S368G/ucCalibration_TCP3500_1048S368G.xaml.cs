/*
 * Runs a two-point calibration of a device's output-voltage setpoint and readback, working through
 * the device panel passed to the constructor. The user drives the output to two voltages, types in
 * what a meter measured, and the calculate handlers turn the two point pairs into a gain and an
 * offset. Those results are scaled by default constants shown in labels. The write handler sends
 * the setpoint constants to the device and copies them into the device panel's calibration list,
 * in RAM only. The read handlers fill the readback fields straight from the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.TCP3500_1048S368G
{
    /// <summary>
    /// Interakční logika pro ucCalibration_TCP3500_1048S368G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048S368G : UserControl
    {
        /// <summary>
        /// Every device call in this control goes through this panel's device member, so it must
        /// not be null.
        /// </summary>
        private ucDevice_TCP3500_1048S368G ucDevice;

        public ucCalibration_TCP3500_1048S368G(ucDevice_TCP3500_1048S368G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null;
        }

        /// <summary>
        /// Worked example: setpoints of 1000 and 2000 with measured values of 990 and 1970 give a
        /// gain of 1/0.98 ≈ 1.0204. The offset is then 2 − 1.97·1.0204 ≈ −0.0102.
        /// </summary>
        private void btnCalibVoutSetCalculate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double dGain, dOffset;

            try
            {
                //a = (xn+1 - xn) / (yn+1 - yn); xn is setpoint, yn is measured
                dGain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) /
                    (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Double division does not throw. Equal measured values give Infinity, or NaN when
                // the setpoints are also equal, so both cases are checked here.
                if (double.IsNaN(dGain) || double.IsInfinity(dGain))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                //OFF = xn - yn. a
                dOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * dGain);

                // The gain is multiplied by the default gain and then truncated. For example, a
                // default of 10000 gives 10204.
                tbCalibVoutSetGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset is converted to counts with the scale label, truncated to Int16 and
                // added to the default offset. For example, a scale of 1000 turns −0.0102 into
                // −10.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + ((Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content)))).ToString();
            }
            catch
            {
                // This catches parse failures from any text field or label, such as empty,
                // non-numeric or out-of-range text.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void ucCalibration_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }    

        private void btnCalibVoutSetVoltage1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // These two buttons set the points for the readback calibration. The SetVout
                // buttons below do the same for the setpoint calibration.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false);
            }
            catch 
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }            
        }

        private void btnCalibVoutSetVoltage2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }      
        }

        private void btnCalibVoutSetSetVoltage1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetSetVoltage2_Click(object sender, System.Windows.RoutedEventArgs e)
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
      
        private void btnCalibVoutSetWriteToRAM_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ushort uOffset, uGain;
            try
            {
                // The offset is parsed as signed and then reinterpreted as ushort, keeping the
                // two's-complement bits, so −10 is sent as 65526. Both values are parsed before
                // anything is written, so bad input sends nothing.
                uOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            ucDevice.device.WriteCalibrationConst((byte)DEVICE_COMMAND.VOUT_SET_DIVIDER_OFFSET, uOffset);
            ucDevice.device.WriteCalibrationConst((byte)DEVICE_COMMAND.VOUT_SET_MAIN_GAIN, uGain);
            //write new settings to calibration values list (temporary to RAM)
            ucDevice.saCalibrationVals[(int)DEVICE_COMMAND.VOUT_SET_DIVIDER_OFFSET].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[(int)DEVICE_COMMAND.VOUT_SET_MAIN_GAIN].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnCalibVoutCalculate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            double dGain;

            try
            {
                //a = (xn+1 - xn) / (yn+1 - yn); xn is read, yn is measured
                dGain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                    (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));

                // Only a gain is derived here, from the device readback against the meter values.
                // No offset is computed.
                tbCalibVoutGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The returned text is parsed later by the calculate handler, which divides it by 1000
            // like the measured values.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
