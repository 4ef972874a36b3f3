/*
 * Provides the two-point calibration screen for the parent device control's output voltage
 * setpoint and voltage readout. The operator drives the output to two setpoints through the
 * parent's device, measures the real voltages, and the calculate handlers turn the two point pairs
 * into a gain and offset scaled by defaults shown in labels. The write handler sends the setpoint
 * constants to the device and copies them into the parent's calibration value list. Invalid input
 * is caught and reported through the shared error message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BoP_Tester;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500-H060G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_H060G : UserControl
    {
        /// <summary>
        /// Parent control that owns the device connection and the calibration value list updated
        /// after writing to RAM.
        /// </summary>
        ucDevice_TCP3500_H060G ucDevice;

        public ucCalibration_TCP3500_H060G(ucDevice_TCP3500_H060G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // A null brush leaves the tab control without its own background.
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain, dOffset;

            try
            {

            // Gain is the setpoint span over the measured span, each divided by 1000. Example:
            // setpoints 5000 and 10000 measured as 4900 and 9900 give (10 - 5) / (9.9 - 4.9) =
            // 1.0.
            dGain = (((((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000))) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000))));
            // Offset is set2 - meas2 * gain in the /1000 unit. Example above: 10 - 9.9 * 1.0 =
            // 0.1.
            dOffset = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000)) - ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000)) * dGain;

            // Scales the gain by the default shown in the label and truncates it to an unsigned
            // integer, so a gain of 1.02 with a default of 10000 becomes 10200.
            tbCalibVoutSetGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // The offset is scaled by the label's scale factor, truncated to a short, then added
            // to the default offset rather than replacing it.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (short)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // Drives the output to the point entered as the first setpoint, so the operator
                // can measure the real voltage for the gain and offset calculation.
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
            // Both values are converted before either is written. The signed offset is sent as
            // its 16-bit two's-complement pattern, so -5 is written as 65531.
            ushort uiOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
            ushort uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            // The offset goes to constant 9 and the gain to constant 8; the parent's list uses the
            // same indexes below.
            ucDevice.device.WriteCalibrationConst(9, uiOffset);
            ucDevice.device.WriteCalibrationConst(8, uiGain);
            // Mirrors the written text into the parent's calibration list so its display matches
            // the device.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain;

            try
            {
            // Same two-point gain as the setpoint calibration, but the readout values take the
            // place of the setpoints and no offset is computed.
            dGain = (((((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000))) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000))));

            tbCalibVoutGain.Text = ((ushort)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Not wrapped in a try block, so a failure inside ReadVout is not turned into the
            // error message here.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }

}
