using JalraRen;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.TLS_4_90
{
    /// <summary>
    /// Interaction logic for ucCalibration_TLS_4_90.xaml
    /// </summary>
    public partial class ucCalibration_TLS_4_90 : UserControl
    {
        private ucDevice_TLS_4_90 ucDevice;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dev"></param>
        public ucCalibration_TLS_4_90 (ucDevice_TLS_4_90 dev)
        {
			InitializeComponent();
            ucDevice = dev;

            // A null background draws nothing, so the host's background shows through.
            tcCalibration.Background = null;

        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Calculate calibration set variables based on measured voltages and desired set voltages

            try
            {
                // calculate potential Vout gain value ([V_La-V_Lb)/(V_Na-V_Nb))
                double f_Gain = (double) ((Convert.ToDouble (tbCalibVoutSetSetVout2.Text)/1000 - 
                                           Convert.ToDouble (tbCalibVoutSetSetVout1.Text)/1000) / 
                                          (Convert.ToDouble (tbCalibVoutSetMeasVout2.Text)/1000 - 
                                           Convert.ToDouble (tbCalibVoutSetMeasVout1.Text)/1000));
                // calculate Vout offset error (V_La - Gain V_Na)
                double f_Offset = Convert.ToDouble (tbCalibVoutSetSetVout2.Text)/1000 - Convert.ToDouble (tbCalibVoutSetMeasVout2.Text)/1000*f_Gain;
                // calculate calibration constants for Vout
                tbCalibVoutSetGain.Text = ((UInt16)(f_Gain*Convert.ToUInt16 (lCalibVoutSetGainDefault.Content))).ToString();
                // The entries are divided by 1000 before use; this cancels out in the gain and only
                // scales the offset. Example: set 1000/5000 and measured 1010/5030 give a gain of
                // 4/4.02 ≈ 0.995 and an offset of 5 − 5.03×0.995 ≈ −0.0050. With a gain default of
                // 32768, the gain constant is 32604, since the casts truncate toward zero. With a
                // scale of 1000, the offset constant is the default − 4. Equal measured values divide
                // by zero and give no usable constant, and non-numeric text shows an error.
                tbCalibVoutSetOffset.Text = (Convert.ToInt16 (lCalibVoutSetOffsetDefault.Content) + (Int16)(f_Offset*(Convert.ToDouble (lCalibVoutSetVoutSetScale.Content)))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ucCalibration_Loaded(object sender, RoutedEventArgs e)
        {
            lCalibVoutSetNote.Content = "To save data after device restart, click on write to EEPROM button!";
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetSetVoltage1_Click(object sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetSetVoltage2_Click(object sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            // Constant 9 takes the offset and 8 takes the gain. The signed offset is passed as its
            // 16-bit pattern, so −5 is sent as 65531.
            // Both values are converted before either is written.
            ushort offset;
            ushort gain;
            try
            {
                offset = (ushort)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            ucDevice.device.WriteCalibrationConst(
               9, 
               offset);
            ucDevice.device.WriteCalibrationConst(
               8,
               gain);

            // Mirror the written values into the device's calibration list, which uses the same
            // indices as the constant numbers.
            ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

            // Values in RAM are lost on restart, as the note set in ucCalibration_Loaded tells the
            // user.
            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Calculate calibration set variables based on measured voltages and desired set voltages

            try
            {
                // calculate potential Vout gain value ([V_La-V_Lb)/(V_Na-V_Nb))
                double f_Gain = (double) ((Convert.ToDouble (tbCalibVoutReadVout2.Text)/1000 - Convert.ToDouble (tbCalibVoutReadVout1.Text)/1000) / 
                                          (Convert.ToDouble (tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble (tbCalibVoutMeasVout1.Text) / 1000));

                // calculate calibration constants for Vout
                tbCalibVoutGain.Text = ((UInt16)(f_Gain*Convert.ToUInt16 (lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
        }
	}
}
