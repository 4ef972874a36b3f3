/*
 * Runs a two-point output-voltage calibration for the device held by the parent control. The user
 * drives the output to two set points, enters the voltages measured at each, and the control fits
 * a straight line through them. The slope and intercept are scaled by the default gain, default
 * offset and scale shown in labels to get new gain and offset values. Writing stores them as
 * calibration constants 8 and 9 and copies them into the parent's calibration list. A second
 * section fits only a gain, from two read-back values against two measured ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_1048G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048G : UserControl
    {

        /// <summary>
        /// Parent control; its device object does all device I/O, and its calibration list is
        /// updated after a write.
        /// </summary>
        private ucDevice_TCP3500_1048G ucDevice;

        public ucCalibration_TCP3500_1048G(ucDevice_TCP3500_1048G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // Clears the tab control's background.
            this.tcCalibration.Background = null;
        }



        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double slope;
            double yintercept;

            try
            {
                // Every entry is divided by 1000 before use. Example: set points 1000 and 5000
                // with measured 1020 and 5020 give slope (5 − 1) / (5.02 − 1.02) = 1.
                slope = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000.0) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000.0));
                // Solves set = measured × slope + intercept at the second point; in the example, 5
                // − 5.02 × 1 = −0.02.
                yintercept = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000.0) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000.0) * slope;
                // With slope 1 and a default gain label of 1000, the gain stays 1000; the cast
                // truncates the fraction.
                tbCalibVoutSetGain.Text = ((UInt16)(slope * (Convert.ToUInt16(lCalibVoutSetGainDefault.Content)))).ToString();
                // With a scale of 1000, −0.02 becomes −20, added to the default offset; the Int16
                // cast truncates toward zero.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(yintercept * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any unparsable field or conversion overflow ends up here, and the result boxes
                // keep their old text.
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
                    // Drives the output to the typed value, taken as a whole unsigned 16-bit
                    // number.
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
                // Uses the set-point box that also feeds the calculation, so the voltage measured
                // here matches the value used in the fit.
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
            // The signed offset is sent as its 16-bit pattern, so -5 goes out as 65531. Both
            // fields are parsed before either is written, so a bad field changes nothing.
            UInt16 offset;
            UInt16 gain;
            try
            {
                offset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Sends the values only after both parsed; the offset goes to constant 9, the gain to
            // 8.
            ucDevice.device.WriteCalibrationConst(9, offset);
            ucDevice.device.WriteCalibrationConst(8, gain);
            // Copies the text into the parent's calibration list so its view matches what was
            // sent.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double slope;

            try
            {
                // Same slope as the set-point fit, but from read-back values against measured
                // ones; no offset is derived.
                slope = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000.0) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000.0 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000.0));
                tbCalibVoutGain.Text = ((UInt16)(slope * (Convert.ToUInt16(lCalibVoutGainDefault.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Stores the device's read-back as the first point of the read-back gain fit.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
