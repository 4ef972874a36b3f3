/*
 * Provides a two-point output-voltage calibration screen for the device owned by the parent device
 * control. Typed values are millivolts; the calculate handlers turn two set/measured pairs into a
 * gain ratio and a volt offset, then scale them by defaults shown in labels into gain and offset
 * constants. The write handler sends those constants to calibration slots 9 (offset) and 8 (gain)
 * and mirrors them into the parent's calibration list. The voltage buttons drive the device to
 * each typed point so it can be measured, and the read buttons fill the readback boxes used for a
 * separate readback-gain calculation. Calculate must run, or the boxes be filled by hand, before
 * writing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GardeRex_Misc;

namespace GardeRex_Utility.TXP4000_1110G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TXP4000-1110G.xaml
    /// </summary>
    public partial class ucCalibration_TXP4000_1110G : UserControl
    {
        /// <summary>
        /// Parent control, used for its device link and its saCalibrationVals display list.
        /// </summary>
        ucDevice_TXP4000_1110G ucDevice;

        public ucCalibration_TXP4000_1110G(ucDevice_TXP4000_1110G dev)
        {
            InitializeComponent();
            ucDevice = dev;

            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double VoutSetGainError;
            double VoutSetOffsetError;
            try
            {
                // Gain is the set span over the measured span, in volts: set 1000 and 5000 mV,
                // measured 1010 and 5030 mV give 4.0 / 4.02 ≈ 0.995. Equal measured values make
                // the denominator zero.
                VoutSetGainError = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Offset in volts at the second point: 5.000 − 5.030 × 0.995 ≈ −0.005.
                VoutSetOffsetError = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * VoutSetGainError);
                // The constant is the default scaled by the gain and truncated: a default of 10000
                // gives 9950.
                tbCalibVoutSetGain.Text = ((UInt16)(VoutSetGainError * (Convert.ToUInt16(lCalibVoutSetGainDefault.Content)))).ToString();
                // The offset correction is truncated to Int16 and added to the default, so the
                // result can be negative.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(VoutSetOffsetError * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any unparsable, empty or out-of-range box shows an error and leaves the result
                // boxes unchanged.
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
                // The box text must parse as a UInt16, so negative or fractional entries hit the
                // error path.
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
            UInt16 offsetConst;
            UInt16 gainConst;
            try
            {
                // The offset is parsed signed and reinterpreted as UInt16 bits, so -5 is sent as
                // 65531.
                offsetConst = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gainConst = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Nothing is written unless both constants parsed; offset goes to slot 9 and gain to
            // slot 8.
            ucDevice.device.WriteCalibrationConst(9, offsetConst);
            ucDevice.device.WriteCalibrationConst(8, gainConst);
            // Keeps the parent's calibration list showing the values just sent.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            double VoutGainError;
            // Readback gain is the device-read span over the measured span, using the same
            // millivolt-to-volt scaling as the set calibration.
            VoutGainError = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));
            tbCalibVoutGain.Text = ((UInt16)(VoutGainError * (Convert.ToUInt16(lCalibVoutGainDefault.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Not wrapped in try/catch, so a failure inside ReadVout propagates from this handler.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
