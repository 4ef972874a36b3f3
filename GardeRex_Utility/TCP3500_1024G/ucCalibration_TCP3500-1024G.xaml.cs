/*
 * Runs a two-point calibration of a device's output voltage through the device object held by the
 * parent ucDevice_TCP3500_1024G control. For the setpoint, the operator sends two voltages to the
 * device and types in what was measured. The calculate handler turns the two pairs into a gain and
 * offset scaled against default values shown in labels. Writing stores both in the device's
 * calibration constants and mirrors them in the parent's table. For readback, two device readings
 * are paired with two measurements to give a gain only, and bad input in the text boxes is
 * reported through Messages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GardeRex_Utility.TCP3500_1024G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500-1024G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1024G : UserControl
    {
        /// <summary>
        /// Parent control: its device does all the I/O, and its saCalibrationVals table is kept in
        /// step with the constants written here.
        /// </summary>
        ucDevice_TCP3500_1024G ucDevice;
        public ucCalibration_TCP3500_1024G(ucDevice_TCP3500_1024G dev)
        {
            InitializeComponent();
            ucDevice = dev;

            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain, dOffset;

            try
            {
                // Gain is the set span over the measured span. Example: set 1000 and 2000 and
                // measured 990 and 1985 gives 1.0 / 0.995 ≈ 1.005.
                dGain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Offset uses point 2 only: set minus measured times gain, in the same divided-by-1000
                // units.
                dOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * dGain;

                // The ratio scales the default gain label. With a default of 1000, 1.005 truncates
                // to 1005.
                tbCalibVoutSetGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // Offset is scaled by the setpoint scale label and added to the default offset,
                // and the Int16 cast truncates toward zero. Continuing the example, 2 − 1.985 ×
                // 1.005 ≈ 0.005 before scaling.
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
                // Sends the typed value as a whole number. Decimals, negatives or values above
                // 65535 fail conversion and show the error instead.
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
                // Offset is parsed as signed and its bits are reinterpreted, so −5 is sent as
                // 65531 while the text box keeps −5.
                uOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Nothing is written unless both values parsed. Offset goes to constant 9 and gain to
            // 8, and the same indices are updated in the parent's table so it shows what was sent.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain;

            try
            {
                // Readback gain uses the same span-over-span formula as the setpoint gain, with
                // device readings in place of set values and no offset.
                dGain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));

                tbCalibVoutGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Fills the point-1 reading used by the readback calculate handler. A reading is taken
            // at each of the two points before calculating.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }
}
