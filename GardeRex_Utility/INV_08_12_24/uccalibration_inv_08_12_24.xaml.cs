/*
 * A WPF panel for two-point calibration of a device's output voltage. The Set buttons drive the
 * device to entered setpoints through the owning ucDevice's device. The user types in the measured
 * voltages, and Calculate turns the two pairs into gain and offset constants scaled by default
 * values shown in labels. Write to RAM sends both constants to the device and mirrors them into
 * the owner's calibration value list. A second section reads the voltage back from the device and
 * computes a gain only.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.INV_08_12_24
{
    public partial class ucCalibration_INV_08_12_24 : UserControl
    {
        /// <summary>
        /// Owning control that supplies the device connection and the calibration value display. It
        /// is assigned only in the constructor and used by every device handler.
        /// </summary>
        ucDevice_INV_08_12_24 ucDevice;

        public ucCalibration_INV_08_12_24(ucDevice_INV_08_12_24 dev)
        {
            this.InitializeComponent();
            this.ucDevice = dev;
            // Clearing the tab control's background lets the parent's background show through.
            this.tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double offset;
            try
            {
                // Gain ratio of set span to measured span. Both measured values must differ. Example:
                // set 1000/5000, measured 1100/5300 gives gain = 4.0 / 4.2 ≈ 0.952.
                double gain = (Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000.0 - Convert.ToDouble(this.tbCalibVoutSetSetVout1.Text) / 1000.0) / (Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000.0 - Convert.ToDouble(this.tbCalibVoutSetMeasVout1.Text) / 1000.0);
                // Offset left after applying the gain at the second point. With the example above: 5.0
                // − 5.3 × 0.952 ≈ −0.048.
                offset = Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000.0 - Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000.0 * gain;
                // The gain is scaled by the default gain label and truncated to UInt16. For
                // example, a gain of 0.952 with a default of 10000 gives 9520.
                this.tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(this.lCalibVoutSetGainDefault.Content))).ToString();
                // The offset is scaled by the scale label, truncated toward zero as Int16 and
                // added to the default offset. For example, −0.048 × 1000 gives −48, and with a
                // default of 0 the result is −48.
                this.tbCalibVoutSetOffset.Text = (Convert.ToInt16(this.lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(this.lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // This catches format and overflow errors from the Convert calls on the text boxes
                // and labels.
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
                // The text must parse as UInt16, so negative or non-numeric input throws and shows
                // the error message. The four Set handlers differ only in which text box they
                // read.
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
                // The SetVout boxes used here are the same values the Calculate handler treats as
                // the set points.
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
            try
            {
                // The offset may be negative. It is parsed as Int16 and then reinterpreted as
                // UInt16, so −48 is sent as 65488.
                UInt16 offset = (UInt16)Convert.ToInt16(this.tbCalibVoutSetOffset.Text);
                UInt16 gain = Convert.ToUInt16(this.tbCalibVoutSetGain.Text);
                // Index 9 holds the offset and index 8 the gain, and the mirrored display below
                // uses the same indices. If the gain write throws, the offset has already been
                // sent but neither display is updated.
                this.ucDevice.device.WriteCalibrationConst(9, offset);
                this.ucDevice.device.WriteCalibrationConst(8, gain);
                // This copies the text as typed, not the converted value that was sent.
                this.ucDevice.saCalibrationVals[9].tbValue.Text = this.tbCalibVoutSetOffset.Text;
                this.ucDevice.saCalibrationVals[8].tbValue.Text = this.tbCalibVoutSetGain.Text;
                MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This uses the same span ratio as the Set section, but the numerator comes from
                // voltages read back from the device. No offset is derived here.
                double gain = (Convert.ToDouble(this.tbCalibVoutReadVout2.Text) / 1000.0 - Convert.ToDouble(this.tbCalibVoutReadVout1.Text) / 1000.0) / (Convert.ToDouble(this.tbCalibVoutMeasVout2.Text) / 1000.0 - Convert.ToDouble(this.tbCalibVoutMeasVout1.Text) / 1000.0);
                this.tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(this.lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // This call is not wrapped in try, so an exception from ReadVout is not turned into
            // the error message.
            this.tbCalibVoutReadVout1.Text = this.ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            this.tbCalibVoutReadVout2.Text = this.ucDevice.device.ReadVout();
        }
    }
}
