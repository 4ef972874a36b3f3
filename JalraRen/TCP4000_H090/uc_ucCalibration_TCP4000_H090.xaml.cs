/*
 * Calibrates a TCP4000_H090 device's output voltage in two ways. The set path takes two
 * set-point/measured pairs and derives a gain and an offset. The read-back path takes two
 * read/measured pairs and derives only a gain. Buttons drive the device to each test voltage and
 * fetch read-back values through the shared ucDevice, and the calculate buttons turn the entered
 * millivolt values into constants scaled from the defaults shown in labels. Writing sends the
 * set-path offset and gain to calibration constants 9 and 8 and copies them into the device
 * control's calibration table, so values must be calculated or typed before writing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP4000_H090.xaml
    /// </summary>
    public partial class ucCalibration_TCP4000_H090 : UserControl
    {
        /// <summary>
        /// Owning device control; it supplies the device link and the saCalibrationVals table that
        /// written values are copied into.
        /// </summary>
        ucDevice_TCP4000_H090 ucDevice;

        public ucCalibration_TCP4000_H090(ucDevice_TCP4000_H090 dev)
        {
            InitializeComponent();

            ucDevice = dev;

            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Slope of requested over measured volts, with every box in mV: set 1000/5000 and
                // measured 1010/5030 give 4 / 4.02 ≈ 0.995.
                double M = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
                // The offset comes from point 2: 5.000 - 5.030 * 0.995 ≈ -0.005 V.
                double C = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * M);

                // Equal measured values make the divisor zero; double division then gives infinity
                // or NaN instead of throwing, so it is checked here.
                if (double.IsNaN(M) || double.IsInfinity(M))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // The gain is the default gain scaled by M and truncated, so a default of 10000
                // with M ≈ 0.99502 gives 9950.
                tbCalibVoutSetGain.Text = ((UInt16)(M * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // C is scaled by the "Vout set scale" label and truncated toward zero, so -0.005 * 100
                // gives 0 added to the default offset. The result can be negative.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(C * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Any empty or non-numeric box or label content ends here with an error message; a
                // failure on the offset line leaves the new gain already shown.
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
                // Text that is negative, fractional, non-numeric or above 65535 fails
                // Convert.ToUInt16, and an exception from the device call is reported the same
                // way.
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
                // Drives the first set point, whose value the gain/offset calculation uses as the
                // requested voltage.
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
                // Both boxes are parsed before anything is sent, so a bad value in either stops
                // both writes. The offset must fit Int16 and the gain UInt16, so a calculated
                // offset outside -32768..32767 is rejected here.
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // A negative offset is written with the same bits as UInt16, so -5 is sent as 65531.
            ucDevice.device.WriteCalibrationConst(9, (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8, Convert.ToUInt16(tbCalibVoutSetGain.Text));
            // Keeps the device control's calibration table in step with what was just sent, at the
            // same indices 9 and 8.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read 1000/5000 against measured 1010/5030 gives M ≈ 0.995, which scales the
                // default gain label as on the set path; this path computes no offset.
                double M = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

                tbCalibVoutGain.Text = ((UInt16)(M * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device's read-back text goes into the box unparsed and becomes the first read
            // value for the gain calculation; this call is outside any try block.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
