/*
 * Calibrates the device's output voltage from the user's meter readings. In the setpoint flow, the
 * user commands two voltages and types in what was measured. The gain and offset are then scaled
 * into integer constants and written to device RAM. The readback flow compares the device's own
 * Vout readings with the measured ones and computes a gain only. All device access goes through
 * the parent device control passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using GardeRex_Utility.GardeRex_Utility_device.INV_08;

namespace GardeRex_Utility.INV_08_12_24
{
    /// <summary>
    /// Interaction logic for ucCalibration_INV_08_12_24.xaml
    /// </summary>
    public partial class ucCalibration_INV_08_12_24 : UserControl
    {
        /// <summary>
        /// Parent device control, used for its device link and its table of calibration values.
        /// </summary>
        ucDevice_INV_08_12_24 ucDevice;

        public ucCalibration_INV_08_12_24(ucDevice_INV_08_12_24 dev)
        {
            InitializeComponent();

            ucDevice = dev;

            // A null Background makes the tab control draw no background of its own.
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain;
            double offset;

            try
            {
                // Gain is the setpoint span divided by the measured span, with mV converted to V.
                // For example, setpoints 1000 and 5000 with measurements 1100 and 5100 give (5.0 -
                // 1.0) / (5.1 - 1.1) = 1.
                gain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Offset is set2 - measured2 * gain, in V. With the numbers above, 5.0 - 5.1 * 1 = -0.1
                // V.
                offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * gain;

                // The gain is scaled by the default shown in the label and truncated. With a
                // default of 1000, a gain of 1.02 becomes 1020.
                tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset in V is scaled by the label's scale factor and truncated to Int16,
                // then added to the default. With a scale of 100, -0.1 V adds -10.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any conversion failure, such as an empty, non-numeric or out-of-range entry,
                // lands here.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            // Writing to RAM alone does not survive a restart, so this reminder is shown on load.
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the typed value unchanged as a UInt16 output voltage.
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
                // The setpoint buttons send the same boxes that the gain and offset calculation
                // later reads as setpoints.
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
            // The offset is signed, so the cast keeps a negative value as its two's-complement bit
            // pattern. The offset goes to index 9 and the gain to index 8. Both values are parsed
            // before anything is written, and an invalid entry shows the error message instead.
            UInt16 offsetVal;
            UInt16 gainVal;
            try
            {
                offsetVal = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gainVal = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Offset and gain are both written only after both have parsed.
            ucDevice.device.WriteCalibrationConst(9, offsetVal);
            ucDevice.device.WriteCalibrationConst(8, gainVal);

            // Mirrors the new values into the device control's calibration table so it shows what
            // RAM now holds.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Readback gain compares the span the device reported with the span that was measured. No
        /// offset is computed for this path.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain;

            try
            {
                gain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));

                tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device's reading goes straight into the box, and the calculation later parses it
            // with the same /1000 scaling as the measured entries.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }


    }
}
