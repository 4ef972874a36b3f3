/*
 * A WPF panel that calibrates a device's output voltage through the owning device control. The
 * user drives two setpoints onto the device, types the voltages measured at each, and computes a
 * gain and offset from the two points. Write to RAM sends both constants to the device and copies
 * them into the device control's calibration table. A second section compares two device readbacks
 * with measured values to compute a readback gain. Every handler except the readback buttons
 * catches parse failures and shows the shared incorrect-value message.
 */
namespace JalraRen.TXP4000_1110G
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using JalraRen;

	/// <summary>
	/// Interaction logic for ucCalibration_TXP4000-1110G.xaml
	/// </summary>
    public partial class ucCalibration_TXP4000_1110G : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Owning device control; gives access to the device and to the saCalibrationVals table
        /// updated after a write.
        /// </summary>
        private ucDevice_TXP4000_1110G ucDevice;

        public ucCalibration_TXP4000_1110G(ucDevice_TXP4000_1110G dev)
        {
            InitializeComponent();
            this.ucDevice = dev;
            this.tcCalibration.Background = null;            
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            Double dDz, dDrichtig;

            try
            {
                // Two-point gain factor from the ratio of setpoint span to measured span, each
                // value divided by 1000; for example setpoints 1000 and 5000 with measurements
                // 1100 and 5100 give (5-1)/(5.1-1.1) = 1.
                dDz = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
                // Offset is the setpoint error left at point 2 after applying the gain; in the
                // example 5 - 5.1*1 = -0.1.
                dDrichtig = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * dDz;
                // Equal measured values divide by zero, which gives Infinity or NaN instead of an
                // exception, so this is checked explicitly.
                if (double.IsNaN(dDz) || double.IsInfinity(dDz))
                {
                    Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                    return;
                }
                // New gain is the default gain shown in the label scaled by the factor and
                // truncated to UInt16.
                tbCalibVoutSetGain.Text = ((UInt16)(dDz * (Convert.ToUInt16(lCalibVoutSetGainDefault.Content)))).ToString();
                // Offset is scaled by the label's scale factor and added to the default offset;
                // with a scale of 1000 the example adds -100.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dDrichtig * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                // Empty or non-numeric fields make Convert throw and end up here.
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
                // The typed value must fit UInt16 or the conversion throws.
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
                // Both fields are parsed first only to validate them, so neither constant is
                // written unless both are valid.
                Convert.ToInt16(tbCalibVoutSetOffset.Text);
                Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // The signed offset is cast to UInt16 as its raw bit pattern, so -100 is sent as
            // 65436; index 9 holds the offset and index 8 holds the gain.
            ucDevice.device.WriteCalibrationConst(9, (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text));
            ucDevice.device.WriteCalibrationConst(8, Convert.ToUInt16(tbCalibVoutSetGain.Text));
            // Mirrors the written values into the device control's table so its display matches
            // the device.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            Double dDz;

            try
            {
                // Same span ratio, using device readbacks against measured values; only a gain is
                // produced here.
                dDz = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);
                tbCalibVoutGain.Text = ((UInt16)(dDz * (Convert.ToUInt16(lCalibVoutGainDefault.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
                // Stores the device's readback text unparsed; it is parsed later by the calculate
                // handler.
                tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
                tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
