/*
 * Two-point calibration of a device's output voltage in a WPF user control. The Set buttons drive
 * the device to entered voltages, and the user types in what was actually measured. Calculate then
 * fits a gain and offset and scales them into integer constants, using the defaults shown in
 * labels. Write to RAM sends those constants to the device and copies them into the owning device
 * control's calibration list. A second tab fits gain only, from the output voltage read back from
 * the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarvoVel.DataLoggerBPEU;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Interaction logic for ucCalibration_BPEU2510.xaml
    /// </summary>
    public partial class ucCalibration_BPEU2510 : UserControl
    {
        /// <summary>
        /// Owning device control, which supplies both the device link and the calibration value
        /// rows that RAM writes update.
        /// </summary>
        private ucDevice_BPEU2510 ucDevice;

        public ucCalibration_BPEU2510(ucDevice_BPEU2510 dev)
        {
            InitializeComponent();
            ucDevice = dev;
            
            tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Slope of set voltage against measured voltage, with each text value divided by 1000.
            // Example: set 1000 and 5000, measured 1010 and 5030, gives (5-1)/(5.03-1.01) ≈ 0.995.
            double gain = (((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) 
                                            - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000)) /
                                            ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) 
                                            - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000)));
            // Offset uses point 2 only: set minus measured times gain, in the divided units. With
            // the example, 5 - 5.03*0.995 ≈ -0.005.
            double offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * gain;
            // Scales the fitted gain by the default gain label and truncates the result to ushort,
            // so a default of 1000 with gain 0.995 gives 995.
            tbCalibVoutSetGain.Text = ((ushort)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // The offset is scaled by the label's scale factor and truncated to short before it is
            // added to the default offset.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + 
                                        (short)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                // The text must parse as a ushort integer, or the catch shows the incorrect-value
                // message.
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
            try
            {
                // The offset is parsed as signed and then reinterpreted as unsigned, so -5 is sent
                // as 65531.
                UInt16 offsetConst = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                UInt16 gainConst = Convert.ToUInt16(tbCalibVoutSetGain.Text);
                // Constant 9 holds the offset and constant 8 holds the gain, the same indices
                // mirrored below.
                ucDevice.device.WriteCalibrationConst(9, offsetConst);
                ucDevice.device.WriteCalibrationConst(8, gainConst);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                // Returning here leaves the device control's rows unchanged if either parse or
                // write fails.
                return;
            }
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Same fit as the Vout Set tab, but the numerator uses values read back from the unit.
            // Only the gain box is filled.
            try
            {
            double gain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000
                - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000
                - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000));
            // Scales the gain by the default label and truncates it to ushort, as the Vout Set tab
            // does.
            tbCalibVoutGain.Text = ((ushort)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // Stores the device's reading as text unchanged, and the gain calculation parses it
            // later.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
