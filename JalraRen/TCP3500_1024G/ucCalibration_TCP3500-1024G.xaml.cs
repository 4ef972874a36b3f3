/*
 * Lets the user calibrate a device's output-voltage setting and its output-voltage readback by
 * two-point measurement, working through the parent device control passed to the constructor. For
 * the set path, the user drives the device to two voltages, types in what was actually measured,
 * and computes a gain and an offset. Those are written to calibration constants 9 and 8 and
 * mirrored into the parent's calibration table. For the readback path, two device readings are
 * compared with measured values to compute a gain only. Any parse failure shows the shared
 * incorrect-value message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1024G
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500-1024G.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500_1024G : UserControl
    {
        /// <summary>
        /// Parent control supplying both the device link and the saCalibrationVals table; every
        /// handler dereferences it, so it must be set before any button is used.
        /// </summary>
        private ucDevice_TCP3500_1024G ucDevice;

        public ucCalibration_TCP3500_1024G(ucDevice_TCP3500_1024G dev)
        {
            InitializeComponent();
            ucDevice = dev;
            tcCalibration.Background = null;
        }

        //Calibration///////////////////////////////
        #region Calibration "Vout set"
        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {

            double dScale, dOffset;

            try
            {
                // Scale is the set-point span over the measured span, with the millivolt entries
                // converted to volts. For example, set 1000 and 5000 with measured 1010 and 5030
                // gives 4 / 4.02 = 0.99502.
                dScale = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / ((Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000));
                // Offset is the correction at point 2, for example 5.000 - 5.030 * 0.99502 = -0.00495 V.
                dOffset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * dScale;

                // Gain is the scale times the default gain label, truncated to an unsigned 16-bit
                // value; with a default of 10000, 0.99502 gives 9950.
                tbCalibVoutSetGain.Text = ((UInt16)(dScale * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
                // Offset is multiplied by the scale label (1000) and truncated toward zero, so -0.00495
                // V gives -4, which is added to the default 0.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(dOffset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
        #endregion
        #region Calibration - Voutset
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The entry must parse as UInt16, so a negative value, a value above 65535 or a
                // fraction throws and lands in the catch.
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text), false);
            }
            catch    //If there is empty string or invalid char.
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
            catch    //If there is empty string or invalid char.
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        /// <summary>
        /// These two buttons drive the device to the SetVout entries, the values the calculation
        /// treats as the intended set points.
        /// </summary>
        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text), false);
            }
            catch    //If there is empty string or invalid char.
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
            catch    //If there is empty string or invalid char.
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
                        
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            ushort uOffset, uGain;
            try
            {
                // The offset is parsed as signed and then reinterpreted as ushort, so -4 is sent
                // as the two's-complement pattern 65532.
                uOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                uGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            // Both values are parsed before anything is written, so a bad entry in either box
            // leaves both constants unchanged; index 9 holds offset and 8 holds gain.
            ucDevice.device.WriteCalibrationConst(9, uOffset);
            ucDevice.device.WriteCalibrationConst(8, uGain);

            // Updates the parent's table at the same indices so its display matches what was just
            // sent.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion
        #region Calibration - Vout
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double dScale;

            try
            {
                // The readback scale is the read span over the measured span; unlike the set path,
                // no offset is derived here.
                dScale = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

                tbCalibVoutGain.Text = ((UInt16)(dScale * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device reading is stored as returned, becoming point 1 of the readback
            // calculation.
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
        #endregion
    }
}
