/*
 * Two-point calibration of a device's output voltage, built on the device control passed to the
 * constructor. In the set-voltage section, the user drives two setpoints, enters what was
 * commanded and what was measured, and the calculation turns the linear fit into gain and offset
 * constants. Those constants are then written to the device's RAM and mirrored in the device
 * control's calibration list. The readback section fits only a gain, comparing the device's own
 * voltage readings against measured ones. Every calculation parses text boxes and reports any
 * parse failure through one error message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Interaction logic for uc_Calibration_TCP3500_H060G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_H060G : UserControl
    {
        /// <summary>
        /// Shared by every handler: it supplies the device link and the calibration value list that
        /// the RAM write keeps in step.
        /// </summary>
        ucDevice_TCP3500_H060G ucDevice;

        public ucCalibration_TCP3500_H060G(ucDevice_TCP3500_H060G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // A null brush leaves the tab control's own background unpainted.
            tcCalibration.Background = null;
        }

        // -----------------------VOUT CALIBRATION--------------------------------------------------------
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain, offset;

            try
            {
                // Volts per volt: (Set2 − Set1) / (Meas2 − Meas1), with mV inputs divided by 1000.
                // Example: set 1000 and 5000, measured 1010 and 5030, gives 4 / 4.02 ≈ 0.995. Equal
                // measured values divide by zero without throwing.
                gain = (((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000))) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000))));
                // Offset in volts at the second point. With the numbers above: 5 − 5.03 × 0.995 ≈
                // −0.005.
                offset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * gain;

                // The volts-per-volt gain is scaled by the default shown in the label and
                // truncated; with a default of 1000, a gain of 0.995 becomes 995.
                tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // The offset in volts is scaled by the setpoint scale label, truncated to Int16,
                // and added to the default offset; with a scale of 1000, −0.005 V adds −5.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // These two buttons drive the outputs from the Vout1 and Vout2 boxes, while the
                // SetVoltage buttons below use the SetVout boxes. Text that is not a whole number
                // from 0 to 65535 throws and shows the error.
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
            ushort uOffset, uGain;
            try
            {
                // The offset is parsed as signed, and its bits are then carried as ushort; for
                // example, −5 becomes 65531.
                uOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Both values are parsed before either write, so a bad entry writes neither constant.
            // Slot 9 takes the offset and slot 8 takes the gain.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);

            // The indices match the slots just written, so the device control shows the values now
            // in RAM.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        //----------------------------- VOUT CALIBRATION ------------------------------------------
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain;

            try
            {
                // This uses the same slope as the set-voltage gain, but it compares the device's
                // own readings with measured values and computes no offset.
                gain = (((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000))) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000))));
                tbCalibVoutGain.Text = ((ushort)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        // read vout 1
        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The reading goes into the box as returned and is parsed later by the calculation.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        // read vout 2
        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
