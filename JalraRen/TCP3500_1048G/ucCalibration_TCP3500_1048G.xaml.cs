/*
 * A WPF panel for two-point calibration of a device's output voltage, working through the device
 * control passed to its constructor. In the set-point procedure, the user drives the output to two
 * entered values, types in the measured voltages, and gets a gain and a signed offset scaled by
 * the defaults shown in labels. Write-to-RAM sends both values to the device and copies them into
 * the device control's calibration list. The read-back procedure compares device-reported voltages
 * with measured ones and yields only a gain. Any parse failure shows the incorrect-value message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_1048G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048G : UserControl
    {
        /// <summary>
        /// The owning device control, used to reach both the device and its saCalibrationVals list.
        /// </summary>
        ucDevice_TCP3500_1048G ucDevice;
        public ucCalibration_TCP3500_1048G(ucDevice_TCP3500_1048G dev)
        {
            InitializeComponent();

            ucDevice = dev;
            // A null background lets the parent show through the tab control.
            tcCalibration.Background = null;
        }

        /// <summary>
        /// Fits a line through the two (measured, set) points, with inputs divided by 1000 before
        /// use. For example, set 1000 and 5000 with measured 1010 and 5030 gives gain 4/4.02 ≈
        /// 0.995. With a default gain of 10000 the result is 9950, since the cast to ushort
        /// truncates.
        /// </summary>
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            //Calculate gain        
            double dGain = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000 -
                Convert.ToDouble(tbCalibVoutSetSetVout1.Text)/1000) /
                    (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 -
                    Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)/1000);
            //Calculate offset
            double dOffset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 -
                Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * dGain;

            //Show result
            tbCalibVoutSetGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();

                // The signed offset is default + (Int16)(offset × scale). The cast truncates toward
                // zero. Continuing the example, offset = 5 − 5.03 × 0.995 ≈ −0.005 before scaling.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) +
                    (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // Drives the output to the first test value; the calculation uses the separate
                // SetVout boxes, not this one.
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
                // Sends the first set-point value that the gain and offset calculation also reads.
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
            UInt16 offset, gain;
            try
            {
                // A negative offset keeps its two's-complement bits, so −5 is sent as 65531.
                offset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }

            // Constant 9 is the offset and 8 the gain. The same indices select the entries in
            // saCalibrationVals updated below, keeping the device panel in step.
            ucDevice.device.WriteCalibrationConst(9, offset);
            ucDevice.device.WriteCalibrationConst(8, gain);

            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK,MessageBoxImage.Information );
        }

        /// <summary>
        /// Gain is the span of device-read voltages divided by the span of measured ones, scaled by
        /// the default gain label. For example, read 990 and 4970 against measured 1000 and 5000
        /// gives 3.98/4 = 0.995.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Calculate gain        
                double dGain = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                        (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);
            
                //Show result
                tbCalibVoutGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Shows the device's reading as returned. A non-numeric reading only fails later, when
            // Calculate parses it.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
