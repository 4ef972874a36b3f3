/*
 * Two-step calibration of the device's output voltage, driven through the owning device control.
 * In the set-output section, buttons drive the output to two typed set points. The user then
 * enters the voltages measured at those points, and the calculate step turns them into gain and
 * offset counts scaled by the defaults shown in labels. Writing sends both counts to the device as
 * calibration constants and mirrors them into the owner's calibration table. The read-back section
 * fetches the device's own voltage reading at two points and derives a gain only. Every result
 * stays in RAM unless it is later written to EEPROM.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for UCCalibration_LORVOVEL-01.xaml
    /// </summary>
    public partial class ucCalibration_LORVOVEL_01 : UserControl
    {
        /// <summary>
        /// Owning device control, set once in the constructor; every device call and every
        /// calibration table update goes through it.
        /// </summary>
        private ucDevice_LORVOVEL_01 ucDevice;
        public ucCalibration_LORVOVEL_01(ucDevice_LORVOVEL_01 dev)
        {
            InitializeComponent();
            ucDevice = dev;
            // A null brush leaves the tab control unpainted, so whatever lies behind it shows
            // through.
            this.tcCalibration.Background = null;
        }

        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Calculate set Vout calibration constants
            double fGain, fTemp;

            // Two-point fit in volts: gain = (set2 − set1) / (meas2 − meas1). For example, set
            // 1000 and 5000 mV and measured 1010 and 5030 mV give 4 / 4.02 ≈ 0.99502. The two
            // measured values must differ. Non-numeric text shows an error message.
            try
            {
            fGain = (Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetSetVout1.Text) / 1000) /
                (Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetMeasVout1.Text) / 1000);
            // Residual at point 2 in volts: 5 − 5.03 × 0.99502 ≈ −0.0050.
            fTemp = Convert.ToDouble(this.tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutSetMeasVout2.Text) / 1000 * fGain;
            // The unitless gain is scaled by the default gain count and truncated by the cast,
            // e.g. 0.99502 × 10000 → 9950.
            this.tbCalibVoutSetGain.Text = ((UInt16)(fGain * Convert.ToUInt16(this.lCalibVoutSetGainDefault.Content))).ToString();
            // Scale turns the volt residual into counts added to the default, e.g. −0.0050 × 1000 →
            // −4 (truncated).
            this.tbCalibVoutSetOffset.Text = (Convert.ToInt16(this.lCalibVoutSetOffsetDefault.Content) +
                (Int16)(fTemp * Convert.ToDouble(this.lCalibVoutSetVoutSetScale.Content))).ToString();
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }
        private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            // Set on every load, reminding the user that the write button below reaches RAM only.
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

        #region Device Specific
        /// <summary>
        /// The typed value is sent as an unsigned 16-bit number, in the millivolt units the
        /// calculation assumes; negative or non-numeric text fails conversion and shows the error
        /// instead.
        /// </summary>
        private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetVout1.Text), false);
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }
        private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetVout2.Text), false);
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }
        /// <summary>
        /// These two buttons send the same set points that the set-output calculation uses as its
        /// set values. This lets the output be driven there before the voltages are measured.
        /// </summary>
        private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetSetVout1.Text), false);
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }
        private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ucDevice.device.SetOutputVoltage(Convert.ToUInt16(this.tbCalibVoutSetSetVout2.Text), false);
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }
        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            // The unchecked cast stores a negative offset as two's complement, e.g. −54 → 65482.
            // Index 9 is the offset and 8 is the gain, matching saCalibrationVals below.
            // Both values are converted before either is written.
            ushort uiOffset, uiGain;
            try
            {
                uiOffset = (ushort)(Convert.ToInt16(this.tbCalibVoutSetOffset.Text));
                uiGain = Convert.ToUInt16(this.tbCalibVoutSetGain.Text);
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
                return;
            }
            // Offset goes to the device first, then gain. The owner's table is updated only after
            // both calls return, using the typed text, so it shows the signed offset rather than
            // its unsigned form.
            this.ucDevice.device.WriteCalibrationConst(9, uiOffset);
            this.ucDevice.device.WriteCalibrationConst(8, uiGain);
            this.ucDevice.saCalibrationVals[9].tbValue.Text = this.tbCalibVoutSetOffset.Text;
            this.ucDevice.saCalibrationVals[8].tbValue.Text = this.tbCalibVoutSetGain.Text;
            // Reminds the user that nothing survives a restart until it is written to EEPROM.
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        //////////////////////////////////////////////////////////////////
        ////////////  Calibrate Vout
        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Calculate Vout calibration constants
            double fGain;

            try
            {
            // Gain maps measured voltages onto the device's read-back values, e.g. read 1000 and
            // 5000 mV against measured 1005 and 5020 mV gives 4 / 4.015 ≈ 0.99626. The two
            // measured values must differ, and no offset is derived in this section.
            fGain = (Convert.ToDouble(this.tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutReadVout1.Text) / 1000) /
                (Convert.ToDouble(this.tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(this.tbCalibVoutMeasVout1.Text) / 1000);
            this.tbCalibVoutGain.Text = ((UInt16)(fGain * Convert.ToUInt16(this.lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                JalraRen.Messages.ShowErrorMessage(JalraRen.Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            // The device's reading is shown as returned and becomes read point 1 of the gain
            // calculation above; the second button fills point 2 the same way.
            this.tbCalibVoutReadVout1.Text = this.ucDevice.device.ReadVout();
        }
        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            this.tbCalibVoutReadVout2.Text = this.ucDevice.device.ReadVout();
        }
        #endregion
    }
}
