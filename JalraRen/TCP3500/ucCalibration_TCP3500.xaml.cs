//******************************************************************************************************
// ucCalibration_TCP3500
//******************************************************************************************************
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Xml.Serialization;

#if BELSOLAR
using GardeRex.Devices;
#endif
using GardeRex_API.Devices;

using ZennoTec;
using SydaRel;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// Interaction logic for ucCalibration_TCP3500.xaml
    /// </summary>
    public partial class ucCalibration_TCP3500 : UserControl
    {
        //********** variables *********
        ucDevice_TCP3500 ucDevice;

        //********** constructors *********
        public ucCalibration_TCP3500(ucDevice_TCP3500 dev)
        {
            InitializeComponent();

            //initialize device user control
            ucDevice = dev;

            //set background color of tab control
            tcCalibration.Background = null;


        }


        private void btnCalibVoutSetCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain, offset;

            //calculate gain error
            try
            {
            gain = (Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetSetVout1.Text) / 1000) /
                    (Convert.ToDouble(tbCalibVoutSetMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout1.Text) / 1000);

            //calculate offset error
            offset = Convert.ToDouble(tbCalibVoutSetSetVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutSetMeasVout2.Text)/1000 * gain;

            //calculate new calibration values
            tbCalibVoutSetGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutSetGainDefault.Content))).ToString();
            tbCalibVoutSetOffset.Text = (Convert.ToInt16(lCalibVoutSetOffsetDefault.Content) + (Int16)(offset * Convert.ToDouble(lCalibVoutSetVoutSetScale.Content))).ToString();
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout1.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetVout2.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout1.Text));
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
                ucDevice.device.SetOutputVoltage(Convert.ToUInt16(tbCalibVoutSetSetVout2.Text));
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }
        }

        private void btnCalibVoutSetWriteToRAM_Click(object sender, RoutedEventArgs e)
        {
            UInt16 offsetVal, gainVal;
            try
            {
                offsetVal = (UInt16)Convert.ToInt16(tbCalibVoutSetOffset.Text);
                gainVal = Convert.ToUInt16(tbCalibVoutSetGain.Text);
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
                return;
            }
            ucDevice.device.WriteCalibrationConst((int)CalibrationMenuAnalog.CalibVoutSetOffset, offsetVal);
            ucDevice.device.WriteCalibrationConst((int)CalibrationMenuAnalog.CalibVoutSetGain, gainVal);

            ucDevice.saCalibrationVals[(int)CalibrationMenuAnalog.CalibVoutSetOffset].tbValue.Text = tbCalibVoutSetOffset.Text;
            ucDevice.saCalibrationVals[(int)CalibrationMenuAnalog.CalibVoutSetGain].tbValue.Text = tbCalibVoutSetGain.Text;

            MessageBox.Show("Calibration values has been written to RAM only!!", "Calibration", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnCalibVoutCalculate_Click(object sender, RoutedEventArgs e)
        {
            double gain;

            //calculate gain error
            try
            {
            gain = (Convert.ToDouble(tbCalibVoutReadVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutReadVout1.Text) / 1000) /
                    (Convert.ToDouble(tbCalibVoutMeasVout2.Text) / 1000 - Convert.ToDouble(tbCalibVoutMeasVout1.Text) / 1000);

            //calculate new calibration values
            tbCalibVoutGain.Text = ((UInt16)(gain * Convert.ToUInt16(lCalibVoutGainDefault.Content))).ToString();
            }
            catch
            {
                Messages.ShowErrorMessage(Messages.sMessageIncorrectValue);
            }

        }

        private void btnCalibVoutReadVout1_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout1.Text = ucDevice.device.ReadVout();
        }

        private void btnCalibVoutReadVout2_Click(object sender, RoutedEventArgs e)
        {
            tbCalibVoutReadVout2.Text = ucDevice.device.ReadVout();
        }
    }
}
