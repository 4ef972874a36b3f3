/*
 * A WPF panel for calibrating a device's output voltage through the device control passed to the
 * constructor. For the setpoint, the user drives two output voltages, measures them with an
 * external meter, and computes a gain constant and an offset constant from the defaults shown in
 * labels. Writing to RAM parses both constants before sending them as calibration constants 9 and
 * 8, and copies them into the device control's calibration table. For the readback, two device
 * readings are compared with two meter readings to compute a gain constant only.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// Interaction logic for ucCalibration.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048S101G : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Device control that owns this panel; every device call and the calibration table update
        /// go through it.
        /// </summary>
        private ucDevice_TCP3500_1048S101G ucDevice;

        public ucCalibration_TCP3500_1048S101G(ucDevice_TCP3500_1048S101G dev)
        {
            InitializeComponent();

            ucDevice = dev;

            //set background color of tab control
            tcCalibration.Background = null;
        }

        /// <summary>
        /// Gain is (set2 - set1) / (meas2 - meas1) and offset is set2 - meas2 * gain, both in
        /// volts. For example, set 1000 and 5000 mV with measured 1010 and 5030 mV gives a gain of
        /// 4 / 4.02 ≈ 0.995 and an offset of 5.000 - 5.030 * 0.995 ≈ -0.005 V.
        /// </summary>
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double temp;
            // Gain constant = gain × default gain, truncated to UInt16. Offset constant = default
            // offset + offset volts × scale, truncated to Int16. For example, with a default gain
            // of 10000, a gain of 0.995 gives 9950; with a scale of 1000, an offset of -0.005 V
            // adds -5 to the default offset.
            try
            {
            //calculate gain
            temp = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text)/1000) - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text)/1000)) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)/1000)); 
            //calculate offset
            double offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * temp;
            
            //calculate gain constant
            tbCalibVoutSetGain.Text = ((UInt16)(temp * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            //calculate offset constant
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // A parse failure stops the calculation at that step, so only the boxes filled
                // before it are updated.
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
                // Convert.ToUInt16 rejects text that is not a number or is outside 0–65535 before
                // anything reaches the device.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false); //voltage is in mV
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text), false); //voltage is in mV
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout2.Text), false);    //voltage is in mV
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes are parsed before anything is written, so a bad entry in either one sends
            // neither constant.
            ushort uOffset, uGain;
            try
            {
                // The offset may be negative, so its Int16 bits are reused as UInt16; for example,
                // -5 is sent as 65531.
                uOffset = unchecked((UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Index 9 holds the offset and 8 the gain; the same indices select the rows updated in
            // the calibration table below.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);

            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            // These values take effect only until restart; the note set on load tells the user to
            // write them to EEPROM.
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Gain = (read2 - read1) / (meas2 - meas1). For example, reads of 1000 and 5000 with
            // measured values of 1010 and 5030 give 4 / 4.02 ≈ 0.995. No offset is computed here.
            double temp;
            try
            {
            //calculate gain
            temp = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));

            //calculate gain constant
            tbCalibVoutGain.Text = ((UInt16)(temp * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The returned text is stored as-is; Calculate later parses it and divides it by 1000,
            // like the measured mV values.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
