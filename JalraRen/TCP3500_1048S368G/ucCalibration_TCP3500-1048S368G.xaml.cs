/*
 * Provides a calibration panel for a device's output voltage, attached to a parent device control
 * whose device object and calibration value list it uses. On the set path, buttons drive the
 * device to two chosen voltages and the operator enters the externally measured values. A
 * calculate step then derives gain and offset, and a write step stores them as calibration
 * constants 8 and 9 in device RAM and copies them into the parent's list. A second path reads the
 * device's own voltage reading at two points and derives a readback gain against measured values,
 * which is only shown in a text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S368G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_1048S368G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048S368G : UserControl
    {
        /// <summary>
        /// Parent control through which every device call and the calibration value list are
        /// reached; the constructor sets it before any button can be used.
        /// </summary>
        ucDevice_TCP3500_1048S368G ucDevice;

        public ucCalibration_TCP3500_1048S368G(ucDevice_TCP3500_1048S368G dev)
        {
            InitializeComponent();
            this.ucDevice = dev;
            //Background clear
            tcCalibration.Background = null;
        }


        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double fGain, fOffset;

            try
            {
                // Set and measured values are divided by 1000 before use, so the text boxes hold
                // integer units scaled by 1000. Equal measured values make the divisor zero and the
                // double result infinite or NaN; that and bad text are reported as incorrect values.
                fGain = (double)(Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 -
                        Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) /
                        (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 -
                        Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
                // Offset is the set minus the measured value times gain at point 2. For example set 10
                // and 20, measured 10.2 and 20.4 (after /1000): gain = 10/10.2 ≈ 0.980, offset = 20
                // − 20.4·0.980 ≈ 0.
                fOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) -
                    ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * fGain);

                // Only the gain is checked, and returning here means an offset built from a NaN or
                // infinite gain is never displayed.
                if (double.IsNaN(fGain) || double.IsInfinity(fGain))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // Gain becomes a fixed-point multiple of the default gain in the label, truncated
                // toward zero; for example gain 0.9804 with a default of 10000 gives 9803.
                tbCalibVoutSetGain.Text = ((ushort)(fGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();

                // Offset is converted to device units with the scale label and added to the
                // default offset, so a zero offset leaves the default unchanged.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) +
                    (Int16)(fOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
        /// Drives the device to the first test voltage from its own text box.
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
        /// These buttons use the same set-value boxes that the gain and offset calculation reads,
        /// so the output matches the numbers entered there.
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

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both texts are parsed before anything is written, so a bad entry aborts without
                // the device ending up with a new offset and an old gain.
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The signed offset keeps its bit pattern when cast to UInt16, so -5 is sent as 65531.
            ucDevice.device.WriteCalibrationConst(9,
                (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8,
                Convert.ToUInt16(tbCalibVoutSetGain.Text));

            // The parent list entries at the same indexes as the constants are updated so that its
            // display matches what was written.
            ucDevice.saCalibrationVals[9].tbValue.Text =
                tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text =
                tbCalibVoutSetGain.Text;

            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!",
                "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double fGain;

                // The gain is the ratio of the device-read span to the measured span and is scaled
                // like the set gain; no offset is derived on this path.
                fGain = (double)(Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 -
                        Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                        (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 -
                        Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

                tbCalibVoutGain.Text = ((ushort)(fGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device's reading goes straight into the box and is parsed only when the
            // calculate button runs.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }
}
