/*
 * Runs a two-point calibration of a device's output voltage. The user drives two set voltages,
 * types in the values measured externally, and the code fits a gain and an offset. Those results
 * can then be written to the device's calibration constants and mirrored in the parent control's
 * table. A second section reads the voltage back from the device at two points and computes a
 * readback gain from those readings and the measured values. Every device call goes through the
 * parent control passed to the constructor, and a calculation needs its text boxes filled first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S545G
{
    /// <summary>
    /// Interaction logic for uccalibration_tcp3500-1048s545g.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1048S545G : UserControl
    {
        /// <summary>
        /// Parent device control, through which this panel reaches both the device object and the
        /// calibration value table.
        /// </summary>
        private ucDevice_TCP3500_1048S545G ucDevice;
        public ucCalibration_TCP3500_1048S545G(ucDevice_TCP3500_1048S545G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // A null background paints no brush, so whatever lies behind the tab control shows
            // through.
            tcCalibration.Background = null;
        }
                
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double G;
            double B;
            // Gain is the set span over the measured span, in volts. The two measured values must
            // differ, or the divisor is zero. Example: set 1000 and 5000 mV, measured 1010 and
            // 5050 mV gives G = 4 / 4.04 ≈ 0.990099.
            try
            {
            G = (((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) /1000) - (Convert.ToDouble(tbCalibVoutSetSetVout1.Text) /1000)) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) /1000)));
            // The offset is the intercept that maps measured point 2 onto set point 2, so the
            // fitted line passes exactly through the second point.
            B = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) /1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000)  * G;

            // Scales G by the default gain, so G = 1 gives the default 32768. The cast truncates:
            // 0.990099 × 32768 gives 32443.
            tbCalibVoutSetGain.Text = ((ushort)(G * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // B is in volts, and the scale label turns it into offset counts added to the default.
            // With the example, B ≈ 0, which gives 0 + 0 = 0.
            tbCalibVoutSetOffset.Text = ((Convert.ToInt16(lCalibVoutSetOffsetDefault.Content)) + ((short)(B * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content)))).ToString();
            }
            catch
            {
                // A failed conversion lands here, and since the gain box is written before the
                // offset is converted, a bad offset label can leave a new gain next to an old
                // offset.
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }        
        
        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            // The note warns that values sent by the RAM write do not survive a device restart.
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }
        
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 throws on non-numeric, negative or over 65535 input, so the
                // catch reports those values as incorrect.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }
        /// <summary>
        /// Drives the output to the second requested voltage, the counterpart of the first-point
        /// button.
        /// </summary>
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
        /// Drives the output to the value the set-point calculation uses as set point 1, so the
        /// external meter reading matches what is typed there.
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
        /// <summary>
        /// Same as set point 1, for the second set-point box.
        /// </summary>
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
            // A negative offset keeps its bit pattern as ushort; -5 is sent as 65531.
            ushort uOffset, uGain;
            // Both values are parsed before any device write, so a bad entry in either box sends
            // nothing.
            try
            {
                uOffset = (ushort)(Convert.ToInt16(tbCalibVoutSetOffset.Text));
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The offset goes to constant 9 and the gain to constant 8, with the offset written
            // first.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);
            // Table entries 9 and 8 mirror device constants 9 (offset) and 8 (gain).
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            // These values stay only until the device restarts, as the note set on load states.
            System.Windows.MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double G;
            try
            {
                // Readback gain is the span of the device-reported voltages over the externally
                // measured span. No offset is fitted here, and equal measured values make the
                // divisor zero.
                G = (((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000)) / ((Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000)));
                // The default gain label scales the result and the cast truncates, as in the
                // set-voltage calculation.
                tbCalibVoutGain.Text = ((ushort)(G * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }       
               
        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The reading from the device is shown as text and later parsed as read point 1 by the
            // readback calculation.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            // Stores read point 2 for the readback calculation.
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }

    }

}
