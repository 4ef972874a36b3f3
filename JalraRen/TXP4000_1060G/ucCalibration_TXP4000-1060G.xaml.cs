/*
 * A two-point calibration panel for a device's output voltage, hosted by a parent device control.
 * The operator drives the output to two voltages and enters the measured values. The calculate
 * handler turns the two pairs into a gain and offset, both scaled by default values shown in
 * labels. Write-to-RAM sends the offset and gain to the device as constants 9 and 8 and copies
 * them into the parent's calibration list. A second section computes a gain alone, from voltages
 * read back from the device against measured ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP4000_1060G 
{
    public partial class ucCalibration_TXP4000_1060G : UserControl
    {
        /// <summary>
        /// Parent control that supplies both the device used for every command and the shared
        /// calibration value list updated after writes.
        /// </summary>
        ucDevice_TXP4000_1060G ucDevice;
        public ucCalibration_TXP4000_1060G(ucDevice_TXP4000_1060G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // With a null background the tab control paints nothing, so whatever lies behind it
            // shows through.
            tcCalibration.Background = null;      
        }

        // Voltage Out
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double GAIN, OFFSET;

            try
            {
                // Gain is the set-voltage difference over the measured difference, converted from
                // millivolts to volts. Set 1000 and 5000 with measured 1010 and 5030 gives 4 /
                // 4.02 ≈ 0.995.
                GAIN = (double)((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000)));

                // Offset in volts from point 2: set minus measured times gain. From the example: 5
                // - 5.030 * 0.995 ≈ -0.005.
                OFFSET = (double)((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * GAIN);

                // Equal measured values divide by zero and give NaN or infinity rather than an
                // exception, so they are caught here before any field changes.
                if (double.IsNaN(GAIN) || double.IsInfinity(GAIN))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // The cast drops the fraction: with a default of 10000, a gain of 0.995 becomes
                // 9950.
                tbCalibVoutSetGain.Text = ((UInt16)(GAIN * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // Offset is scaled, truncated to Int16 and added to the default. With scale 1, -0.005
                // becomes 0.
                tbCalibVoutSetOffset.Text = ((Convert.ToInt16(lCalibVoutSetOffsetDefault.Content)) + (Int16)(OFFSET * (Convert.ToDouble(lCalibVoutSetVoutSetScale.Content)))).ToString();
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
        /// Text is parsed as UInt16, so non-numeric, negative or above-65535 input ends in the
        /// catch and nothing is sent.
        /// </summary>
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            UInt16 aux;
            try
            {
                aux = Convert.ToUInt16(tbCalibVoutSetVout1.Text);
                ucDevice.device.SetOutputVoltage(aux, false);

            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            UInt16 aux;
            try
            {
                aux = Convert.ToUInt16(tbCalibVoutSetVout2.Text);
                ucDevice.device.SetOutputVoltage(aux, false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        /// <summary>
        /// Sends the value the calculation reads as setpoint 1, so the output matches that
        /// setpoint.
        /// </summary>
        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            UInt16 aux;
            try
            {
                aux = Convert.ToUInt16(tbCalibVoutSetSetVout1.Text);
                ucDevice.device.SetOutputVoltage(aux, false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            UInt16 aux;
            try
            {
                aux = Convert.ToUInt16(tbCalibVoutSetSetVout2.Text);
                ucDevice.device.SetOutputVoltage(aux, false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {

            // Both fields are parsed first only to validate them, so neither constant is written
            // if either one is bad.
            try
            {
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // A negative offset is reinterpreted bit for bit as UInt16, so -5 is sent as 65531.
            // These writes are outside any try block.
            ucDevice.device.WriteCalibrationConst(9, (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8, Convert.ToUInt16(tbCalibVoutSetGain.Text));
            // Mirrors the new values into the parent's list at the same indices used for the
            // device writes.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        
        }
        // Voltage Out

        // Voltage Out from Sense
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double GAIN;

            try
            {
                // Same ratio as the set calibration, but the numerator comes from device readback.
                // Readback 1000 and 5000 with measured 1000 and 4980 gives 4 / 3.98 ≈ 1.005.
                GAIN = (double)((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000)));

                tbCalibVoutGain.Text = ((UInt16)(GAIN * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }
       private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The string from the device is shown as is and is later parsed by the calculate
            // handler as reading 1.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

        
                // Voltage Out from Sense
    }
}
