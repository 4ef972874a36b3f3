/*
 * Calculates and applies output-voltage calibration constants for the device held by the
 * ucDevice_TCP3500_24S590 passed to the constructor. Two-point inputs in millivolts become a gain,
 * and in the set-output case also an offset. Both are scaled by default values shown in labels.
 * The write handler sends offset and then gain to the device and copies them into that control's
 * calibration table.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_24S590
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_24S590.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_24S590 : UserControl
    {
        ucDevice_TCP3500_24S590 ucDevice;
        public ucCalibration_TCP3500_24S590(ucDevice_TCP3500_24S590 dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // A null background means the tab control draws no background of its own.
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain;
            double dOffset;

            try
            {
                // Gain is the set-point difference divided by the measured difference, in volts.
                // Example: set points of 1000 and 5000 mV measured as 1020 and 5060 mV give 4 /
                // 4.04 ≈ 0.990.
                dGain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000)));
                // Continuing the example: offset = 5 - 5.06 × 0.990 ≈ -0.010 V.
                dOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * dGain);

                // The cast truncates, so with a default gain of 1000, a gain of 0.990 becomes 990.
                tbCalibVoutSetGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The scaled offset is truncated to Int16 and then added to the default offset. A
                // scale of 100 adds 0.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any conversion failure, such as an empty box, shows a single message. A failure
                // in the offset line occurs after the gain box has already been updated.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            // A negative offset is sent as its 16-bit pattern, so -5 becomes 65531. Both values
            // are converted before either is written.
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
            // Each enum member serves as both the device parameter number and the index into
            // ucDevice.saCalibrationVals.
            ucDevice.device.WriteCalibrationConst((UInt16)YUREX01012_DeviceParam.eYUREX01012_DeviceParam.eSetVoutCalibrationOffset, offset);
            ucDevice.device.WriteCalibrationConst((UInt16)YUREX01012_DeviceParam.eYUREX01012_DeviceParam.eSetVoutCalibrationGain, gain);
            // The table receives the text as typed, for example "-5" rather than 65531.
            ucDevice.saCalibrationVals[(UInt16)YUREX01012_DeviceParam.eYUREX01012_DeviceParam.eSetVoutCalibrationOffset].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[(UInt16)YUREX01012_DeviceParam.eYUREX01012_DeviceParam.eSetVoutCalibrationGain].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain;

            try
            {
                // Read-back gain compares the device's reported voltages with the measured ones.
                // Readings of 1010 and 5050 mV against measured 1000 and 5000 mV give 4.04 / 4 =
                // 1.01.
                dGain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000)));

                // No offset is derived for this case; only the gain is scaled by its default and
                // truncated to UInt16.
                tbCalibVoutGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
