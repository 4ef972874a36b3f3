/*
 * Provides a two-point calibration screen for a device's output voltage. Buttons drive the output
 * to entered millivolt levels, and the user types in meter readings. For the set-point path, the
 * calculate handler derives a gain and an offset and turns them into integer calibration
 * constants. The write handler then sends those constants to the device and mirrors them into the
 * owning device control. A second path derives only a gain, comparing the device's own Vout
 * readback against the meter readings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.LORVOVEL
{
    /// <summary>
    /// Interaction logic for ucCalibration_LORVOVEL.xaml
    /// </summary>
    public partial class ucCalibration_LORVOVEL : UserControl
    {
        /// <summary>
        /// Owning device control; gives access to the device connection and to its
        /// saCalibrationVals list, which the write handler keeps in step with the device.
        /// </summary>
        ucDevice_LORVOVEL ucDevice;

        public ucCalibration_LORVOVEL(ucDevice_LORVOVEL dev)
        {
            InitializeComponent();
            this.ucDevice = dev;
            // A null brush leaves the tab control transparent, so the parent's background shows
            // through.
            this.tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double MeasCorrY, MeasCorrX;
            try
            {
            // Gain is the set span divided by the measured span, with millivolt inputs scaled to
            // volts. Set 1000/5000 and measured 1010/5030 give 4 / 4.02 ≈ 0.995. Equal measured
            // values divide by zero, giving Infinity or NaN rather than an exception.
            MeasCorrY = (Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetMeasVout1.Text) / 1000);
            
            // Offset in volts, taken at the second point. With the example above, 5 − 5.03 × 0.995
            // ≈ −0.005 V.
            MeasCorrX = (Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000 * MeasCorrY);

            // The cast to ushort truncates. For instance, a default gain of 10000 times 0.995
            // gives 9950.
            this.tbCalibVoutSetGain.Text = ((ushort)(MeasCorrY * Convert.ToUInt16(this.lCalibVoutSetGainDefault.Content))).ToString();
            // The offset in volts is multiplied by the displayed scale and truncated to short. It
            // is then added to the default offset as a signed correction.
            this.tbCalibVoutSetOffset.Text = (Convert.ToInt16(this.lCalibVoutSetOffsetDefault.Content) + (short)(MeasCorrX * Convert.ToDouble(this.lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            this.lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";

        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The entry is parsed as UInt16, so text that is negative, above 65535 or
                // non-numeric falls to the error message instead of reaching the device.
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetVout1.Text), false);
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
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetVout2.Text), false);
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
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetSetVout1.Text), false);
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
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetSetVout2.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            ushort offset, gain;
            try
            {
                // The offset is parsed as signed and reinterpreted as ushort in two's complement,
                // so −5 is sent as 65531.
                offset = (ushort)Convert.ToInt16(this.tbCalibVoutSetOffset.Text);
                gain = Convert.ToUInt16(this.tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The indices 9 and 8 match the saCalibrationVals entries updated below.
            this.ucDevice.device.WriteCalibrationConst(9, offset);
            this.ucDevice.device.WriteCalibrationConst(8, gain);

            this.ucDevice.saCalibrationVals[9].tbValue.Text = this.tbCalibVoutSetOffset.Text;
            this.ucDevice.saCalibrationVals[8].tbValue.Text = this.tbCalibVoutSetGain.Text;

            // These values stay only in RAM; the note set on load tells the user to write them to
            // EEPROM to keep them across a restart.
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double MeasCorrY;
            try
            {
            // Readback values replace the set points here, so only a gain relating the device's
            // Vout reading to the meter is computed, with no offset.
            MeasCorrY = (Convert.ToDouble(this.tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(this.tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutMeasVout1.Text) / 1000);

            this.tbCalibVoutGain.Text = ((ushort)(MeasCorrY * Convert.ToUInt16(this.lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Fills the first readback box from the device's current Vout reading, formatted with
            // the current culture.
            this.tbCalibVoutReadVout1.Text = this.ucDevice.device.ReadVout().ToString();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            this.tbCalibVoutReadVout2.Text = this.ucDevice.device.ReadVout().ToString();
        }
    }
}
