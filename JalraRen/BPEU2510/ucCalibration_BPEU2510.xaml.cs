/*
 * Calibrates a device's output voltage from user-entered and device-read values. The output-set
 * section drives two set-points, takes the externally measured voltages, and fits a straight line
 * through the two points to get a gain and an offset. These are scaled against default values
 * shown in labels and written as calibration constants 8 and 9. The readback section compares two
 * device readings with measured values to get a gain alone. Every device call goes through the
 * ucDevice passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Interaction logic for ucCalibration_BPEU2510.xaml
    /// </summary>
    public partial class ucCalibration_BPEU2510 : UserControl
    {
        private ucDevice_BPEU2510 ucDevice;

        public ucCalibration_BPEU2510(ucDevice_BPEU2510 dev)
        {
            this.InitializeComponent();

            this.ucDevice = dev;
            // With no brush the tab control paints no background of its own.
            this.tcCalibration.Background = null;  
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            Double GainValue;
            Double OffsetValue;

            try
            {
                // Two-point slope: set-point difference over measured difference. Example: set
                // 1000 and 5000, measured 1010 and 5030, gives gain 4 / 4.02 ≈ 0.995.
                GainValue = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
                // For the same numbers, the offset is 5 - 5.03 × 0.995 ≈ -0.005.
                OffsetValue = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * GainValue;
                // The gain becomes a multiple of the default constant, and the cast to UInt16
                // drops the fraction.
                tbCalibVoutSetGain.Text = ((UInt16)(GainValue * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset is scaled by the label factor, truncated toward zero to Int16, and
                // added to the default offset, so it can go below the default.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(OffsetValue * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();      
            }
            catch
            {
                // Any parse or conversion failure from Convert in the fields above ends here, and
                // both results stay unchanged.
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
                // These set-points are the integers that the Calculate handler divides by 1000.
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
                // A negative offset is parsed as Int16 and then reinterpreted bit for bit, so -5
                // is sent as 65531 in the default unchecked context.
                UInt16 uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                UInt16 uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
                // Index 9 holds the offset and index 8 the gain, both here and in
                // ucDevice.saCalibrationVals below. Keep the two sets of indices matched.
                ucDevice.device.WriteCalibrationConst(9, uiOffset);
                ucDevice.device.WriteCalibrationConst(8, uiGain);
                ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
                ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

                // Nothing is written to EEPROM here, so these values are lost when the device
                // restarts.
                MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            Double GainValue;

            try
            {
                // Readback gain is the difference between the device readings divided by the
                // difference between the measured values. Nothing is computed for the offset.
                GainValue = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);
                tbCalibVoutGain.Text = ((UInt16)(GainValue * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // This fills the first reading that the readback Calculate handler uses, and it is not
            // wrapped in error handling.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {            
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }
}
