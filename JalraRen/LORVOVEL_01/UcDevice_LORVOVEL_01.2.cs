/*
 * Connects the device panel's calibration, EEPROM, monitor, debug and GPIO controls to the shared
 * device object, and shows each outcome through button captions, message boxes and chart axes.
 * Text typed by the user is parsed with Convert inside try blocks, so a bad entry ends in an error
 * dialog and nothing is sent to the device. Continuous reading is switched on and off by
 * ReadBackEnable. It treats the "Read"/"Stop" captions of the monitor and debug buttons as its
 * state, and it sets the read interval, the endless flag and the chart series lengths before
 * calling ReadDeviceData. The public helpers let other code move the tab control, pump the
 * dispatcher, slide and grow the chart axes, and update the upload log and progress bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Threading;
using System.IO.Ports;
//---------------------------------------
namespace JalraRen.LORVOVEL_01
{
    public partial class ucDevice_LORVOVEL_01 : UserControl
    {
        //------------------------------------
        #region Tab 1 Calibration controls
        //------------------------------------
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The caption follows the bool that EnableCalibrationMode returns. A true result makes
            // the button offer "Disable", and false puts back the "Enable" wording.
            if (device.EnableCalibrationMode())
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }
            else
            {
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 throws on empty or non-numeric text, on a minus sign, and on
                // values above 65535, so "70000" never reaches the device. The catch also takes
                // any exception that WriteCalibrationConst itself throws and shows the same
                // message.
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This handler and the ones below repeat the slot 0 pattern for slots 1 to 15. Only the
        /// constant index and the source text box change, and each button must stay paired with the
        /// text box of the same number.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        //------------------------------------
        #endregion
        //------------------------------------
        
        //------------------------------------
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // The call is forwarded with no confirmation dialog, unlike the error-clear and
            // save-config buttons further down.
            device.ClearEeprom();
        }
        //------------------------------------
        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false return from SetOutputVoltage and a parse failure both show the same
                // dialog. Casting IsChecked (a bool?) to bool throws if the checkbox is
                // indeterminate, and that case also lands in the catch.
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked))
                {
                }
                else
                {
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        //------------------------------------
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16(object) returns 0 for a null SelectedItem, so clearing the
                // selection sets the interval to 0 without throwing. Text that cannot be parsed,
                // or a number above 65535, throws instead and takes the catch path.
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                // Copying the selection to the monitor combo keeps both tabs showing one interval.
                // ReadBackEnable later reads the interval from the monitor combo, so this copy is
                // what makes a debug-tab change take effect.
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // On a bad selection, the interval is set to zero and endless reading is turned
                // off. A later ReadBackEnable still parses the monitor combo again.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }
        //------------------------------------
   
        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Clearing affects every connected device, so the call runs only when the user answers
            // Yes. Any other answer leaves the devices untouched.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }
        
        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each status rectangle passes its own fixed bit index, 32 to 47 across these sixteen
            // handlers. A rectangle must keep the handler whose number matches its name, or clicks
            // will change the wrong bit.
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }
        
        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(47);
        }

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetOutputVoltage(Convert.ToUInt16(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, the inhibit, standby and phase settings are stored so that the
            // next start-up uses them. Declining sends nothing.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        public void ReadBackEnable()
        {
            // Set only when the chosen interval parsed and was passed to the device. It decides
            // whether reading is armed as endless or reset to a stopped state.
            bool bConRes = false;

            // The captions of the two read buttons are the only record of whether reading is
            // running. The start branch is taken when either button shows "Read", so both captions
            // must always be updated together.
            if ((string)(btnTabMonitorRead).Content == (string)"Read" || (string)(btnTabDebugRead).Content == (string)"Read")
            {
                // An enabled custom-interval box takes priority over the combo. Its value is
                // multiplied by 1000 before it is sent, so "5" becomes 5000, while the combo value
                // is sent unscaled.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bConRes = true;
                    }
                    catch
                    {
                        // Only the custom-interval path reports a parse error. A bad combo value
                        // on the other path just leaves bConRes false with no message.
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bConRes = false;
                    }
                }
                else
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bConRes = true;
                    }
                    catch
                    {
                        bConRes = false;
                    }
                }
                //_______________________
                if (bConRes)
                {
                    // Copying the monitor combo text to the debug combo keeps both tabs showing
                    // the interval that was actually applied.
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;  
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";

                    // Each series length is set from its chart's X range before reading starts, so
                    // incoming samples fit the window each chart displays.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    // Logging cannot be toggled while reading runs. It is enabled again on stop or
                    // when ReadDeviceData reports a failure.
                    btnTabInfoEnableLog.IsEnabled = false;                 
                }
                else
                {
                    // When no valid interval was found, the device is put in a stopped state
                    // (interval 0, not endless) and its bound data is cleared. ReadDeviceData is
                    // still called below.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";  
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // A false result from ReadDeviceData is reported as a disconnected utility. The
                // captions go back to "Read" and logging is enabled again, but the endless flag
                // and interval set above are left unchanged.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
             }
            //_______________________           
            else if ((string)(btnTabMonitorRead).Content == (string)"Stop" || (string)(btnTabDebugRead).Content == (string)"Stop")
            {
                // The stop branch runs only when neither caption reads "Read" and at least one
                // reads "Stop". Reading is stopped on the device, then the captions and the log
                // button are reset to match.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";  
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }
        
        private void StandBy()
        {
            if (device.SetStandBy())
            {
            }
            else
            {
            }
        }
        
        private void Inhibit()
        {
            if (device.SetInhibit())
            {
            }
            else
            {
            }
        }
        
        private void Set2Phase()
        {
            // After the user confirms, the phase mode is sent to the device. As the dialog says,
            // the change needs Save Config and a power-supply restart before it applies.
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (device.Set2Phase())
                {
                }
                else
                {
                }
            }
        }

        private void SetOVP()
        {
            if (device.SetOVP())
            {
            }
            else
            {
            }
        }
        //------------------------------------
        //              Helpers
        //------------------------------------

        public void SelectTab(byte bIdx)
        {
            // The index is set at once and then set again from a callback queued at Render
            // priority. Any change to the selection made by dispatcher work that runs before that
            // callback is overwritten.
            tcDeviceControlTabs.SelectedIndex = bIdx;
            
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), DispatcherPriority.Render);
        }
        //------------------------------------
        public byte GetSelectedTab()
        {
            // The cast to byte gives 255 when SelectedIndex is -1 (no tab selected), and it wraps
            // any index above 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invoke blocks until the empty delegate runs at Background priority. By then the
            // dispatcher has processed all pending work of higher priority, such as input and
            // rendering, so the UI can repaint during a long loop on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }
        //------------------------------------
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The X axis moves only forward. When the sample count passes the current maximum, the
            // window's right edge jumps to that count and its left edge is set a fixed width back.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The window width is 60 times the minutes selected in the range combo. For
                // example, 5 minutes with a count of 400 gives a Maximum of 400 and a Minimum of
                // 400 - 300 = 100, while a count of 100 gives a Minimum of -200.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
   
            // The Y axis only grows. A new peak above the current maximum sets the top to 1.2
            // times that peak, so a peak of 500 gives 600 and leaves 20% headroom.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                // Because Maximum is a nullable double, a null Maximum makes the comparison above
                // false. The axis is then left unchanged.
                axisTabMonitorChart1AxisY.Maximum = (uiMaxVal * 1.2);               
            }
        }
        //------------------------------------
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same sliding-window and headroom logic as chart 1, using chart 2's axes and range
            // combo.
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
   
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = (uiMaxVal * 1.2);               
            }
        }
        //------------------------------------
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same sliding-window and headroom logic as chart 1, using chart 3's axes and range
            // combo.
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
   
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = (uiMaxVal * 1.2);               
            }
        }
        //------------------------------------
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }
        //------------------------------------
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }
        //------------------------------------
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        //------------------------------------
        //------------------------------------
        public void UpdateStatusLog(string text, byte new_line)
        {
            // A newline is appended only when new_line is exactly 1. Any other value joins the
            // text straight onto the current log line.
            if (new_line == 1) text += Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            // Scrolling after each append keeps the newest status line in view.
            tbTabUploadStatusLog.ScrollToEnd();
        }
        //------------------------------------
        public void UpdateProgressBar(ushort uiVal)
        {
            // ProgressBar, as a RangeBase, coerces Value between its Minimum and Maximum. A value
            // outside that range is shown at the nearest end.
            pbarTabUploadProgress.Value = uiVal;
        }
        //------------------------------------
        private void btnGPIOsRead_Click(object sender, RoutedEventArgs e)
        {
            device.ReadGPIOData();
        }
        //---------------------------------------
        private void btnGPIOsSet_Click(object sender, RoutedEventArgs e)
        {
            // The pin change is sent only while the device reports debug status as true. A null
            // combo selection converts to 0, so the change is then sent with 0 for that pin or
            // value.
            if (device.ReturnBoolDebugStatusInfo())
                device.ChangeGpioPinValue(Convert.ToUInt16(cbGpioPin.SelectedValue), Convert.ToUInt16(cbGpioValue.SelectedValue));
            else MessageBox.Show("Do enable debug mode","Debug mode is not enabled !", MessageBoxButton.OK, MessageBoxImage.Error);
            // Focus moves to the debug enable button whether or not the pin was changed.
            btnDebugEnableAllow.Focus();
        }
        //--------------------------------------

        //--------------------------------------
        private void btnTabDebugAllow_Click(object sender, RoutedEventArgs e)
        {
            // tempFlag keeps the flag's value from before this click. That older value is what
            // EnableDebugMode receives, while setDebugFlag is flipped, so a click with the flag
            // false calls EnableDebugMode(false) and leaves the flag true.
            bool tempFlag = setDebugFlag;

            if (!tempFlag)
            {              
                setDebugFlag = true;
                device.EnableDebugMode(tempFlag);
            }
            else
            {
                setDebugFlag = false;
                device.EnableDebugMode(tempFlag);
            }
		    // The UI thread is blocked for 750 ms before ReadAllData runs, so the window does not
		    // respond during that pause.
		    Thread.Sleep(750);
            device.ReadAllData();         
        }
        //--------------------------------------       

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
           // The loop creates 22 rectangle and label pairs, named rectGPIO0 to rectGPIO21 and
           // labGPIO0 to labGPIO21. For each pair it passes 1.5 * i to the rectangle's placement
           // and rect.Height * i to the label's, giving offsets 0, 1.5, 3 and so on.
           Deisgner desiner = new Deisgner();
            // The status-bit array starts empty on every click. testGrid is not cleared, so each
            // click adds 22 more rectangles and labels to the grid while the array is rebuilt from
            // nothing.
            saDynGpioStatusBits = new StatusBit[0];
            for (int i = 0; i < 22; i++)
            {
               Rectangle rect = desiner.SetRectanglePosition(desiner.NewRectangle(15, 15, "rectGPIO" + i), 10, 15, 1, 1.5 * i);
                Label lable = desiner.SetLabelPosition(desiner.NewLabel(80,25,"labGPIO" + i), rect.Width+1, 1.25, 1, rect.Height * i);
               // The array grows by one slot before each write, so index i is always its last
               // element and it holds 22 entries after the loop.
               Array.Resize(ref this.saDynGpioStatusBits, this.saDynGpioStatusBits.Length + 1);
                // Each StatusBit links its rectangle and label and carries the loop index as a
                // byte, 0 to 21, together with the name "uiaDebugStatusWord".
                this.saDynGpioStatusBits[i] = new StatusBit(rect,lable,lable.Name, false, "uiaDebugStatusWord", (byte)i);
                testGrid.Children.Add(rect);
                testGrid.Children.Add(lable);
            }
        }
             
    }
}//namespace
