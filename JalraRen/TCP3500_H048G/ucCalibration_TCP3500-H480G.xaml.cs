/*
 * A WPF panel for two-point calibration of a device's output voltage, working through the owning
 * device control passed to the constructor. For the setpoint, buttons drive the output to two
 * entered voltages, the user types in what they measured, and Calculate derives a gain and offset
 * from those entries and the default labels. Write to RAM sends both constants to the device and
 * copies them into the owner's calibration table. For readback, the device's own Vout readings are
 * set against measured values to derive a gain only. Entries that fail conversion show the
 * incorrect-value message.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_H048G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500_H048G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_H048G : UserControl
    {
        /// <summary>
        /// Owning device control; it supplies the device link and the calibration value table that
        /// Write to RAM updates.
        /// </summary>
        private ucDevice_TCP3500_H048G ucDevice;
        public ucCalibration_TCP3500_H048G(ucDevice_TCP3500_H048G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // The scale is the ratio of set spans to measured spans, and the two divisions by 1000
            // cancel. For example, set values of 1000 and 5000 measured as 1010 and 5030 give 4000
            // / 4020 ≈ 0.995. Equal measured values give infinity or NaN rather than an exception.
            double dScale = (((double)(Convert.ToDouble(tbCalibVoutSetSetVout2.Text) - Convert.ToDouble(tbCalibVoutSetSetVout1.Text)) / 1000.0) / ((double)(Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)) / 1000.0));
            // Offset in volts at point 2: 5.000 - 5.030 * 0.995 ≈ -0.0049.
            double dOffset = (double)Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000.0 - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000.0) * dScale;
            // The gain is the default gain label times the scale, truncated. For example, a
            // default of 1000 and a scale of 0.995 give 995.
            tbCalibVoutSetGain.Text = (((ushort)(dScale * Convert.ToUInt16(lCalibVoutSetGainDefault.Content)))).ToString();
            // Offset volts times the scale label (100) are truncated to a short and added to the
            // default: -0.0049 * 100 = -0.49 gives 0.
            tbCalibVoutSetOffset.Text = ((Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (short)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        #region FEEDBACK_VOLTAGE
        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        /// <summary>
        /// Text that is not a whole number from 0 to 65535 throws in the conversion, so nothing is
        /// sent to the device.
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
        /// The SetVout boxes feed the setpoint calculation, and the Vout boxes above feed the
        /// readback section.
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
            // Both values are converted before either is written.
            ushort uiOffset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
            ushort uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            // The offset was parsed as signed, so casting to ushort sends a negative value in
            // two's complement form: -5 goes out as 65531.
            ucDevice.device.WriteCalibrationConst((int)DCL.cfVoutSetOffset, uiOffset);
            ucDevice.device.WriteCalibrationConst((int)DCL.cfVoutSetGain, uiGain);
            // Copying the texts keeps the owner's calibration table in step with what the device
            // now holds.
            ucDevice.saCalibrationVals[(int)DCL.cfVoutSetOffset].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[(int)DCL.cfVoutSetGain].tbValue.Text = tbCalibVoutSetGain.Text;

            // The values live only in the device's RAM until they are written to EEPROM, as the
            // note set on load says.
            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information); 
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }
        #endregion

        #region VOUT
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Device readings take the place of set values here, so the gain maps measured voltage
            // onto what the device reports.
            double dScale = (((double)(Convert.ToDouble(tbCalibVoutReadVout2.Text) - Convert.ToDouble(tbCalibVoutReadVout1.Text)) / 1000.0) / ((double)(Convert.ToDouble(tbCalibVoutMeasVout2.Text) - Convert.ToDouble(tbCalibVoutMeasVout1.Text)) / 1000.0));

            tbCalibVoutGain.Text = (((ushort)(dScale * Convert.ToUInt16(lCalibVoutGainDefault.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }
        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The reading is stored exactly as the device returns it, and the calculate step later
            // parses it as a number.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }
        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
        #endregion
    }
}
