/*
 * A WPF panel that calibrates a device's output voltage through the ucDevice_LBC passed to its
 * constructor. Buttons drive the output to typed integer values or read the output back, and the
 * user enters what a meter measured. The Calculate handlers turn two set or read points and two
 * measured points into a gain and, for the set path, an offset. Results stay in text boxes until
 * the Write-to-RAM handler parses them, sends them as calibration constants 9 and 8, and mirrors
 * them into the device's calibration list.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace JalraRen.LBC
{
    public partial class ucCalibration_LBC : UserControl
    {
        /// <summary>
        /// Set once in the constructor; every device call and the calibration list refresh go
        /// through it.
        /// </summary>
        ucDevice_LBC ucDevice;
        public ucCalibration_LBC(ucDevice_LBC dev)
        {
            this.InitializeComponent();
            this.ucDevice = dev;
            // Removes the tab control's background brush so nothing is painted behind its tabs.
            this.tcCalibration.Background = null;
        }
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Gain is the set span over the measured span, times the default gain. For Set 1000
            // and 5000 and measured 990 and 4950, the ratio is 4/3.96 ≈ 1.0101. A default of 10000
            // then gives 10101 after the UInt16 cast drops the fraction.
            tbCalibVoutSetGain.Text = ((UInt16)(((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000)) * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();

            // Offset in volts is Set2 - Meas2 * ratio. With the numbers above, 5.000 - 5.0050 =
            // -0.0050.
            double offset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
            // Scaling by 100 and casting to short truncates toward zero, so -0.0050 V becomes 0.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (short)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Reached when a box or label isn't a valid number for its Convert call. If only
                // the offset step fails, the gain box already holds its new value.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }
        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            // The RAM write handler below does not persist values, hence this reminder.
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }


        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends tbCalibVoutSetVout1, a box the calculation never reads. Convert.ToUInt16
                // rejects text outside 0 to 65535, which lands in the catch.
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
                // Drives the output to the value the calculation uses as Set1, so the meter
                // reading taken now belongs in tbCalibVoutSetMeasVout1.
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
                // Parsing as Int16 first keeps negative offsets, and the unchecked cast stores
                // them in two's complement, so -5 is sent as 65531.
                UInt16 offsetVal = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                // Both values are parsed before either write, so a bad gain sends nothing.
                UInt16 gainVal = Convert.ToUInt16(tbCalibVoutSetGain.Text);
                ucDevice.device.WriteCalibrationConst(9, offsetVal);
                ucDevice.device.WriteCalibrationConst(8, gainVal);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                // Skips the list refresh and the confirmation, even when the offset write
                // succeeded but the gain write threw.
                return;
            }
            // Refresh new values
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            // Keeps the device's calibration list showing the same slots that were just written.
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Uses the same gain formula as the set path but is fed by ReadVout values. Readings of
        /// 1.000 and 5.000 V against measurements of 0.990 and 4.950 V give a ratio of about
        /// 1.0101.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Gain = (Vcv2 - Vcv1) / (Vmv2-Vmv1)
            double gain = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);
            /* "New Gain = Gain * current gain value". Calculation of offset is useless*/
            // This uses the device readback in place of the set values. Offset is not applied.
            tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Stores the device's reply text as is. The calculation later divides it by 1000, so
            // it must parse as a number.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }
}
