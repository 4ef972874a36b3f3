/*
 * A WPF panel for calibrating a device's output voltage with two points, working through the
 * device object held by the parent ucDevice_TestDev. The user drives the output to two set points,
 * types in the voltages measured there, and gets a gain and an offset computed from those pairs.
 * These can then be written as calibration constants 9 and 8 to device RAM, and the parent's
 * calibration list is updated to match. A second section reads Vout back twice and computes a
 * readback gain the same way. Unparsable or out-of-range input shows an error message.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using TorriTec;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;

namespace JalraRen.TestDev
{    
    public partial class ucCalibration_TestDev : UserControl
    {
        /// <summary>
        /// Parent control that supplies both the device connection and the saCalibrationVals list
        /// that is updated after writing.
        /// </summary>
        ucDevice_TestDev ucDevice;
    public ucCalibration_TestDev(ucDevice_TestDev dev)
    {
        InitializeComponent();

        ucDevice = dev;
        tcCalibration.Background = null; 
    }
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain, dOffset;
            try
            {
            // Gain is the set-voltage span divided by the measured span, each value divided by 1E3
            // first. For example, set 1000 and 5000 with measured 1010 and 5050 gives 4/4.04 ≈
            // 0.990.
            dGain = ((Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1E3 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1E3) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1E3 - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text)/1E3)));
            // Offset is the error left at the second point once gain is applied. Using the numbers
            // above, 5 − 5.05 × 0.990 ≈ 0.
            dOffset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1E3 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1E3 * dGain);
            // The default gain from the label is scaled by the ratio and truncated. With a default
            // of 1000, the example gives 990.
            tbCalibVoutSetGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            // The offset is scaled into device units by the label's scale factor and truncated to
            // Int16. It is then added to the default offset rather than replacing it.
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {        
                // Negative, fractional or non-numeric text fails the UInt16 conversion, so nothing
                // is sent.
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
        /// These set points come from the same boxes the calculation reads as set values, so the
        /// device output matches what the formula assumes.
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
            // Unchecked cast, so a negative offset keeps its bit pattern: -5 is sent as 65531.
            // Constant 9 is the offset and 8 is the gain. Both values are converted before either
            // is written.
            UInt16 uiOffset, uiGain;
            try
            {
                uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); return; }
            // Neither value is written unless both parsed. The writes go to RAM only and are lost
            // on restart unless saved to EEPROM.
            ucDevice.device.WriteCalibrationConst(9, uiOffset);
            ucDevice.device.WriteCalibrationConst(8, uiGain);

            // Mirrors the new values into the parent's list at the same indices, so its view
            // matches the device.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dGain;
            try
            {
            // Same span ratio as the set-voltage gain, using read-back against measured values. No
            // offset is derived here.
            dGain = ((Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1E3 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1E3) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1E3 - (Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1E3)));
            tbCalibVoutGain.Text = ((UInt16)(dGain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch { Messages.ShowErrorMessage(Messages.sMessageIncorrectValue); }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device's string reply goes straight into the box that the readback gain
            // calculation parses.
            tbCalibVoutReadVout1.Text = (ucDevice.device).ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
             tbCalibVoutReadVout2.Text = (ucDevice.device).ReadVout();
        }
    }
}
