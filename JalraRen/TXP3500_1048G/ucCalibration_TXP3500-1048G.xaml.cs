/*
 * Calibrates a device's output voltage with a two-point procedure, working through the device
 * control passed to the constructor. Buttons drive the device to two millivolt setpoints, the user
 * types the voltages measured at each, and the calculate handlers turn each pair of points into a
 * gain and an offset, scaled from default values shown in labels. The write handler sends offset
 * and gain as calibration constants 9 and 8 and copies them into the device control's table, in
 * RAM only. Readback calibration computes only a gain, from voltages the device reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP3500_1048G
{
    public partial class ucCalibration_TXP3500_1048G : UserControl
    {
        private ucDevice_TXP3500_1048G ucDevice;

        public ucCalibration_TXP3500_1048G(ucDevice_TXP3500_1048G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Slope of setpoint against measured voltage, in volts. For example, setpoints
                // 1000 and 5000 mV measured as 1010 and 5030 mV give 4.0 / 4.02 ≈ 0.99502.
                double Scale = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) /
                         (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
                // Offset in volts at the second point: 5.0 - 5.030 × 0.99502 ≈ -0.00495.
                double Offset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 -
                            Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * Scale;

                // Equal measured values divide by zero and give infinity or NaN. Offset is
                // computed first but is discarded on this path.
                if (double.IsNaN(Scale) || double.IsInfinity(Scale))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // Scales the default gain by the slope and truncates the fraction. A default of
                // 1000 with a slope of 0.99502 would give 995.
                tbCalibVoutSetGain.Text = ((UInt16)(Scale * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset times 100 LSB/V is about -0.495, which truncates to 0 and is added to
                // the default offset 0.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(Offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // Convert.ToUInt16 throws on non-numeric text, negative values or values above
                // 65535, and the catch turns that into the error message.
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
            try
            {
                // Both values are parsed up front, so bad text stops the handler before either
                // constant is written.
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The signed offset is sent as its 16-bit two's-complement pattern, so -5 becomes
            // 65531.
            ucDevice.device.WriteCalibrationConst(9, (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8, Convert.ToUInt16(tbCalibVoutSetGain.Text));
            // Keeps the device control's calibration table in step with what was just written.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same slope as the setpoint calibration, but between device-read and externally
                // measured voltages. No NaN check is done here.
                double Scale = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                         (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

                tbCalibVoutGain.Text = ((UInt16)(Scale * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Stores the device's reading as returned, to be parsed later by the calculate
            // handler.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
