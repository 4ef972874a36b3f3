/*
 * A WPF panel for two-point calibration of a device's output voltage set point and of its voltage
 * readback. The operator drives the device to two set points, measures the real output and types
 * in the readings. The Calculate buttons then turn the two points into a gain, and for the set
 * point also an offset, scaled by the default values shown in the labels. Writing to RAM sends the
 * set-point constants to the device and copies them into the parent's calibration table. Every
 * conversion failure shows the incorrect-value message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GardeRex_Devices;
using GardeRex_API;

namespace JalraRen.PULSE_LOAD
{
  /// <summary>
  /// Interaction logic for ucCalibration_PULSE_LOAD.xaml
  /// </summary>
  public partial class ucCalibration_PULSE_LOAD : UserControl
  {
    /// <summary>
    /// Parent device control: its device object receives every command here, and its
    /// saCalibrationVals table mirrors the constants after a RAM write.
    /// </summary>
    private ucDevice_PULSE_LOAD ucDevice;

    public ucCalibration_PULSE_LOAD(ucDevice_PULSE_LOAD dev)
    {
      InitializeComponent();

      ucDevice = dev;


      tcCalibration.Background = null;

    }

    private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
    {
      double gain, offset;

      try
      {
      // Gain is the span of the set points divided by the span of the measured points. Example:
      // set 1000 and 2000, measured 990 and 1985, gives 1.0 / 0.995 ≈ 1.005.
      gain = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);

      // Offset is taken at point 2, in the /1000 units: 2.0 - 1.985 * 1.005 ≈ 0.005.
      offset = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000) - (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000) * gain;


      // The ratio is scaled by the default gain label and truncated to an integer, so a default of
      // 10000 with gain 1.005 gives 10050.
      tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();

      // The offset is scaled by the label factor, truncated to Int16 and added to the default
      // offset. For example, 0.005 × 1000 gives 5, so a default of 0 becomes 5.
      tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
      }
      catch
      {
        // If only the offset line fails, the gain box has already been updated.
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
        // Convert.ToUInt16 rejects negative, fractional or too-large text before anything reaches
        // the device.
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
        // These set points are the same boxes that the set-point calculation reads.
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

      // The signed offset goes out as its 16-bit pattern, so -25 is sent as 65511. Constant 9 is
      // the offset, 8 the gain.
      // Both values are converted before either is written.
      UInt16 uiOffset = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
      UInt16 uiGain = Convert.ToUInt16(tbCalibVoutSetGain.Text);
      // Both device writes come before the table update, so a write that throws leaves the
      // parent's table untouched.
      ucDevice.device.WriteCalibrationConst(9, uiOffset);

      ucDevice.device.WriteCalibrationConst(8, uiGain);

      ucDevice.saCalibrationVals[9].tbValue.Text = tbCalibVoutSetOffset.Text;
      ucDevice.saCalibrationVals[8].tbValue.Text = tbCalibVoutSetGain.Text;

      MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch
      {
        Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
      }


    }

    private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
    {
      double gain;

      try
      {
      // Readback gain uses the device-reported span over the measured span. No offset is derived
      // for the readback.
      gain = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) / (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

      tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
      }
      catch
      {
        Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
      }

    }

     private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
    {
      // Both read buttons make the same call. This control does not use the returned reading.
      ucDevice.device.ReadVout();
    }

    private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
    {
      ucDevice.device.ReadVout();
    }



  }
}
