/*
 * Runs a two-point calibration of a device's output voltage from a tab inside the owning device
 * control. For the set-point calibration, buttons drive the output to typed values, the user
 * enters multimeter readings, and a calculation turns the set/measured pairs into gain and offset
 * constants. These can be written to the device's RAM and mirrored into the owner's calibration
 * table. A second calibration compares voltages the device reports with measured ones and derives
 * a gain only. Handlers with a try block show an incorrect-value message on any parse or device
 * error.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TXP4000_1060G.xaml
    /// </summary>
    public partial class ucCalibration_TXP4000_1060G : UserControl
    {
        /// <summary>
        /// The owning control, which supplies both the device connection and its calibration value
        /// table.
        /// </summary>
        private ucDevice_TXP4000_1060G ucDevice;

        public ucCalibration_TXP4000_1060G(ucDevice_TXP4000_1060G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null;
        }

        /// <summary>
        /// Text fields hold millivolts and are divided by 1000, so gain and offset are computed in
        /// volts.
        /// </summary>
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dOffset;
            try
            {
            //Gain_V = (Voltage_1 - Voltage_2) / (ADC_V_1 - ADC_V_2)  
            //Offset_V = Voltage_2 - Gain_V * ADC_V_2
            double dGain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000d - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000d) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000d - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000d));
            // Example: set 1000 and 5000, measured 1010 and 5030 give gain 4/4.02 ≈ 0.995 and
            // offset 5 − 5.03 × 0.995 ≈ −0.005.
            dOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000d - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000d * dGain);
            // The ratio is scaled by the default gain shown in a label and truncated by the cast,
            // e.g. a ratio of 0.995 with a default of 10000 gives 9950.
            tbCalibVoutSetGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // The offset in volts is multiplied by the scale label and added to the default
            // offset, e.g. −0.005 × 1000 adds −5.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
        /// Drives the output to the first test value so it can be measured.
        /// </summary>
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

        /// <summary>
        /// Drives the output to the first set-point, the same field the set-point calculation
        /// reads, so the driven value matches the one used in the formula.
        /// </summary>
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

        /// <summary>
        /// The offset is parsed as signed and cast to UInt16, so a negative offset such as −5 is
        /// sent as its bit pattern, 65531.
        /// </summary>
        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Both values are converted before either is written.
            UInt16 uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
            UInt16 uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            // Offset goes to constant 9 and gain to constant 8.
            ucDevice.device.WriteCalibrationConst(9, uiOffset);
            ucDevice.device.WriteCalibrationConst(8, uiGain);
            // Mirrors the written values into the owner's table at the same indexes so that the
            // displayed constants match the device.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }








        /// <summary>
        /// Compares the voltages the device reports with the measured ones and computes only a
        /// gain, scaled by the default gain label the same way as the set-point calculation.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            //Gain_V = (Voltage_1 - Voltage_2) / (ADC_V_1 - ADC_V_2)  
            double dGain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000d - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000d) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000d - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000d));
            tbCalibVoutGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The reading is shown as returned and becomes the first reported value for the
            // readback calculation.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
}
}
