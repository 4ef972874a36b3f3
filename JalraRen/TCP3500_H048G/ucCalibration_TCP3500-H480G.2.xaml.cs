/*
 * Calibrates a device's output voltage with two-point linear fits, talking to the hardware through
 * the device control passed to the constructor. In the setpoint section the operator drives two
 * voltages, types in what was measured, and a calculation turns slope and intercept into gain and
 * offset constants that can then be written to the device and mirrored into the device control's
 * calibration table. The readback section compares two device readings with measured values and
 * derives a gain only. All voltage fields are divided by 1000 before the fit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_H048G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_H048G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_H048G : UserControl
    {
        private ucDevice_TCP3500_H048G ucDevice;

        public ucCalibration_TCP3500_H048G(ucDevice_TCP3500_H048G dev)
        {
            InitializeComponent();

            // Every button handler reaches the hardware through this reference.
            ucDevice = dev;

            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dM;
            double dA;

            try
            {
                // Slope of set against measured voltage: with set points 10000 and 40000 and
                // measurements 10100 and 40400, dM = 30 / 30.3 ≈ 0.990.
                dM = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000.0) /
                     (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000.0);

                // Offset in volts, taken at the second point. With the numbers above, 40 - 40.4 *
                // 0.990 ≈ 0.
                dA = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000.0) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000.0) * dM;

                // Equal measured values make the denominator zero, giving NaN or infinity, which
                // is rejected before any field is changed.
                if (double.IsNaN(dM) || double.IsInfinity(dM))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // The new gain scales the default gain by the slope; a default of 10000 with dM
                // 0.990 gives 9900, truncated toward zero.
                tbCalibVoutSetGain.Text   = ((UInt16)(dM*Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The volt offset is converted to device units with the scale label, truncated to
                // Int16, and added to the default offset.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dA * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();    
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

        /// <summary>
        /// Drives the output to the typed value; text that is not a whole number from 0 to 65535
        /// shows the error message instead.
        /// </summary>
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
                // Parsing both fields first means a bad value is reported before either constant
                // is sent, so the pair is never half written.
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The signed offset is sent as its two's-complement bit pattern, so -5 goes out as
            // 65531.
            ucDevice.device.WriteCalibrationConst(9, (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8, Convert.ToUInt16(tbCalibVoutSetGain.Text));

            // Keeps the device control's table of constants showing the values just written.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Readback gain from two device readings against two measured values; no offset is derived
        /// here.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dM;

            try
            {
                // Unlike the setpoint fit, a zero denominator here is not checked before the cast
                // below.
                dM = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000.0) /
                     (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000.0);

                tbCalibVoutGain.Text = ((UInt16)(dM * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Fills the first readback field with the device's reading as returned, with no error
            // handling around the call.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();       
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
