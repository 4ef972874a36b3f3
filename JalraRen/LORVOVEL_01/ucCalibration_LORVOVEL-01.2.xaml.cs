/*
 * Calibrates a device's output voltage from a WPF tab control bound to the parent device control
 * passed to the constructor. The buttons drive the device to typed voltages, the user measures the
 * real output, and the two calculate handlers turn the set or read-back values and the measured
 * values into gain and offset text. Writing to RAM sends that text as calibration constants 9
 * (offset) and 8 (gain), then copies it into the parent's calibration rows. Handlers that parse
 * input catch any exception and show the incorrect-value message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for ucCalibration_LORVOVEL-01.xaml
    /// </summary>
    public partial class ucCalibration_LORVOVEL_01 : UserControl
    {
        /// <summary>
        /// Set once in the constructor. Every device call and every calibration-row update goes
        /// through it.
        /// </summary>
        private ucDevice_LORVOVEL_01 ucDevice;
        public ucCalibration_LORVOVEL_01(ucDevice_LORVOVEL_01 dev)
        {
            InitializeComponent();
            this.ucDevice = dev;
            // A null background draws nothing, so whatever lies behind the tab control shows
            // through.
            this.tcCalibration.Background = null;
        }

        /// <summary>
        /// Two-point correction: slope maps the measured span onto the set span, and offset is what
        /// remains at point 2. Inputs are divided by 1000, so set 1000/5000 and measured 1010/5030
        /// give slope 4/4.02, about 0.995. Unparsable text shows the incorrect-value message.
        /// </summary>
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dblSetVout1, dblMeasuredVout1, dblSetVout2, dblMeasuredVout2, dblSlope, dblOffset;
            try
            {
            dblSetVout1 = Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000;
            dblSetVout2 = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000;
            dblMeasuredVout1 = Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000;
            dblMeasuredVout2 = Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000;

            // Both spans carry the same /1000 scale, so the slope does not depend on it. From the
            // summary's example, offset is 5 - 5.03 × 0.99502 ≈ -0.004975.
            dblSlope = (dblSetVout2 - dblSetVout1) / (dblMeasuredVout2 - dblMeasuredVout1);
            dblOffset = dblSetVout2 - dblMeasuredVout2 * dblSlope;
            // The slope scales the default gain shown in the label and is truncated to UInt16.
            // With a default of 10000, 0.99502 gives 9950.
            tbCalibVoutSetGain.Text = ((UInt16)(dblSlope * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // The offset is multiplied by the scale label, truncated toward zero and added to the
            // default offset. With a scale of 1000, -0.004975 becomes -4.975 and then -4.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dblOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // This catch also handles overflow when the label contents are converted to UInt16
                // or Int16.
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
                // The text is sent unscaled as a UInt16, so fractional, negative or over-65535
                // input ends in the catch.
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
                // Drives the output to set point 1, the same text the set-point calculation reads,
                // so the measured value pairs with it.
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
                // Parsed as a signed Int16, then reinterpreted as UInt16 bits, so -4 is sent as
                // 65532.
                offset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Both values are parsed before either write, so nothing is sent unless both texts are
            // valid.
            ucDevice.device.WriteCalibrationConst(9, offset);
            ucDevice.device.WriteCalibrationConst(8, gain);
            // Rows 9 and 8 mirror the constants just sent and take the text unchanged.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            // RAM values are lost on restart, as the note set on load explains.
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The slope here compares the read-back span with the measured span. Only the gain
        /// reaches the screen.
        /// </summary>
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dblSlope;

            try
            {
            dblSlope = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text)/1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text)/1000));

            // The read-back slope scales the default gain the same way the set-point calculation
            // does.
            tbCalibVoutGain.Text = ((UInt16)(dblSlope * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The reading is shown as text and is first parsed when the slope is calculated.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }
}
