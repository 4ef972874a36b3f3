/*
 * A WPF calibration panel for an output-voltage channel. It sends test voltages through the parent
 * device control and turns operator-entered set and measured values, in millivolts, into gain and
 * offset constants that are written back to the device. Two two-point procedures follow the same
 * pattern: the set-voltage procedure computes both gain and offset, and the readback procedure
 * computes gain only. Every handler works through the ucDevice field supplied to the constructor.
 * Written constants go to RAM and to the parent's calibration table, and the note shown on load
 * tells the user to save them to EEPROM separately.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Windows.Interop;

using ZennoTec;

using GardeRex_Devices;
using GardeRex_API;
using MelroLio;

using GardeRex;
using GardeRex.TCP4000_H090;


namespace JalraRen.TCP4000_H090
{
	/// <summary>
	/// Interaction logic for ucCalibration_TCP4000_H090.xaml
	/// </summary>
	public partial class ucCalibration_TCP4000_H090 : UserControl
	{
		/// <summary>
		/// Parent control, set once in the constructor; its device receives every command and its
		/// saCalibrationVals table mirrors the constants written here.
		/// </summary>
		private ucDevice_TCP4000_H090 ucDevice;


		public ucCalibration_TCP4000_H090(ucDevice_TCP4000_H090 dev)
		{
			InitializeComponent();
			this.ucDevice = dev;
			tcCalibration.Background = null;
		}

		/// <summary>
		/// Two-point fit: gain is the set span divided by the measured span, and the offset moves
		/// measured point 2 onto set point 2; both are then scaled by the default labels into
		/// integer constants.
		/// </summary>
		private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
		{
			double gain;
			double offset;
			Double V2, V2s;
			
			try
			{
				V2s = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000;
				V2 = (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);
				// For example, set points of 1000 and 5000 mV measured as 1010 and 5030 mV give 4
				// / 4.02 ≈ 0.995.
				gain = V2s / V2;
				// With gain 0.995 and the example figures, the offset is 5 - 5.03 × 0.995 ≈ -0.005.
				offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 * gain);

				// The gain factor is multiplied by the default gain and truncated, so with a
				// default of 10000 the 0.99502 above becomes 9950.
				tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
				// The offset in volts is multiplied by the scale label, truncated toward zero,
				// then added to the default offset.
				tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * (Convert.ToDouble(lCalibVoutSetVoutSetScale.Content)))).ToString();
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
		/// This handler and the three below differ only in the text box they send; text that is
		/// negative, non-numeric or above 65535 fails the UInt16 conversion and shows the error
		/// message.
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
			// The signed offset is sent as its 16-bit pattern, so -5 goes out as 65531. Both values
			// are converted before either is written; an exception skips the table update below.
			try
			{
				UInt16 uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
				UInt16 uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
				ucDevice.device.WriteCalibrationConst(Cal_Index.Vout_set_offset, uiOffset);
				ucDevice.device.WriteCalibrationConst(Cal_Index.Vout_set_gain, uiGain);

				// The parent's table is updated only after both device writes have returned.
				ucDevice.saCalibrationVals[(int)(Cal_Index.Vout_set_offset)].tbValue.Text = tbCalibVoutSetOffset.Text;
				ucDevice.saCalibrationVals[(int)(Cal_Index.Vout_set_gain)].tbValue.Text = tbCalibVoutSetGain.Text;

				MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch
			{
				Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
			}
		}

		/// <summary>
		/// Gain only: the span read back from the device divided by the span measured externally,
		/// scaled by the default gain label.
		/// </summary>
		private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
		{
			double gain;
			Double V1, V2, V1s, V2s;

			try
			{
				V1s = Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000;
				V2s = Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000; 
				V2s = V2s - V1s;
				V1 = Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000;
				V2 = Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000;
				V2 = V2 - V1;
				gain = V2s / V2;

				tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
			}
			catch
			{
				Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
			}
		}

		private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
		{
			// No try block here, so an exception from ReadVout is not caught by this handler.
			tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout().ToString();
		}

		private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
		{
			tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout().ToString();
		}
	}// end of class
}// end of namespace
