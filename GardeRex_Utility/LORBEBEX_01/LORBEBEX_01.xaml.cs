/*
 * Connects the calibration, monitor and EEPROM tabs of a WPF user control to a shared `device`
 * object: clicks and selection changes call device methods, then labels, axes and enabled states
 * are set from what they return or leave in device fields. Several toggles keep their state in the
 * button's Content text ("Read"/"Stop" and the CHIM enable/disable labels), so these literals must
 * match the markup exactly. The CHIM single actions start the shared timer `tmr`, whose Tick polls
 * the device once a second and locks the CHIM buttons until the selected module's flag clears.
 * Chart windows are held in seconds in uiChart1..3AxisXRange and passed to device.SetSeriesLength.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using SydaRel;
using System.Windows.Controls.DataVisualization.Charting;
using ZennoTec;
using System.Globalization;

namespace JalraRen.LORBEBEX_01
{
    public partial class ucDevice_LORBEBEX_01 : System.Windows.Controls.UserControl
    {
        private void btnTabCalibrationDspWriteSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            
            // The device call decides whether the text is accepted; the message text only
            // describes the expected layout to the user.
            if (!device.WriteSerialNumber(tbTabCalibrationDspSerialNumber.Text))
                System.Windows.MessageBox.Show("Incorrect serial number string. " + Environment.NewLine + "8 chars JobID, 5 chars Unit Number", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void btnTabCalibrationDspWriteProductionDate_Click(object sender, RoutedEventArgs e)
        {
            ushort mask = 0xFF;
            try
            {
                // Each part is parsed as a byte, so both stay at or below 255 and the packed value
                // fits in 16 bits.
                UInt16 year = Convert.ToByte(tbTabCalibrationDspProductionYear.Text);
                UInt16 week = Convert.ToByte(tbTabCalibrationDspProductionWeek.Text);
                // The week goes in the low byte and the year in the high byte, so year 24 and week 15
                // pack to (24 << 8) + 15 = 6159 (0x180F). Convert.ToByte accepts only 0 to 255; for other
                // text a message is shown and nothing is written.
                UInt16 data = (UInt16)((week & mask) + (year << 8));
                // Any exception thrown inside this write is caught by the same catch as a parse
                // failure, so it is also reported as a bad production date.
                device.WriteCalibrationConst(4, data,4);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect production date value!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            {
                // Broadcast is switched off and serial communication switched on before every
                // toggle, including the one that stops reading.
                device.bBroadCastEnabled = false;
                SerialCom_LORBEBEX_01.EnableSerialCom(true);
                ReadBackEnable();
            }
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 on a null SelectedItem gives 0 without throwing; an item that
                // cannot be converted goes to the catch, which stops endless reading.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
                // The three series lengths are sent again only when the interval converts; the
                // catch path leaves them as they were.
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }

        private void btnTabMonitorSetModules_Click(object sender, RoutedEventArgs e)
        {
            // Arguments go in the order module 1 input, module 1 output, then modules 2 and 3;
            // each cast needs IsChecked to be true or false.
            device.SetModules((bool)cbTabMonitorModule1Input.IsChecked,
                              (bool)cbTabMonitorModule1Output.IsChecked,
                              (bool)cbTabMonitorModule2Input.IsChecked,
                              (bool)cbTabMonitorModule2Output.IsChecked,
                              (bool)cbTabMonitorModule3Input.IsChecked,
                              (bool)cbTabMonitorModule3Output.IsChecked);
        }

        private void btnTabMonitorClearFaults_Click(object sender, RoutedEventArgs e)
        {
            device.ClearFaults();
        }

        private void btnTabMonitorSwitchMaster_Click(object sender, RoutedEventArgs e)
        {
            // The label follows the returned bool: true shows "Clear Master" and false shows "Set
            // Master".
            if (device.SwitchMaster())
            {
                btnTabMonitorSwitchMaster.Content = "Clear Master";
            }
            else
            {
                btnTabMonitorSwitchMaster.Content = "Set Master";
            }
        }

        private void btnTabMonitorCHIMSineEnable_Click(object sender, RoutedEventArgs e)
        {
            // With endless reading off, the device data is read here so the CHIM fields below are
            // current; with it on, this read is skipped.
            if (!device.bReadEndless)
            {
                device.ReadAllData();
            }
            // Flags are cleared first, then fetched and staged for the module chosen in the combo
            // box (index 0 to 2).
            device.ZeroChimFlagsForMessage();
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            device.SetChimFlagsForMessage(cbTabEepromChimSelectModule.SelectedIndex);

           // The same call switches in both directions, and it is sent only when the device flag
           // and the label agree. Flag 1 with "Sine Disable" sends it and relabels "Sine Enable";
           // flag 0 with "Sine Enable" does the reverse. On a mismatch, such as flag 1 with "Sine
           // Enable", nothing is sent and the label stays.
           if (device.bChimSineEnabled == 1 && (string) btnTabMonitorCHIMSineEnable.Content == "Sine Disable")
            {
                device.CHIMSineEnable((byte) cbTabEepromChimSelectModule.SelectedIndex );
               btnTabMonitorCHIMSineEnable.Content = "Sine Enable";
            }
            else if (device.bChimSineEnabled == 0 && (string) btnTabMonitorCHIMSineEnable.Content == "Sine Enable")
            {
                device.CHIMSineEnable((byte) cbTabEepromChimSelectModule.SelectedIndex );
                btnTabMonitorCHIMSineEnable.Content = "Sine Disable";
            } 
        }

        private void btnTabMonitorCHIM100REnable_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bReadEndless)
            {
                device.ReadAllData();
            }
            device.ZeroChimFlagsForMessage();
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            device.SetChimFlagsForMessage(cbTabEepromChimSelectModule.SelectedIndex);

            // Same agreement rule as the sine toggle, using bChim100REnabled and the labels "Test
            // Enable" and "Test Disable".
            if (device.bChim100REnabled == 1 && (string)btnTabMonitorCHIM100REnable.Content == "Test Disable")
            {
                device.CHIM100REnable((byte)cbTabEepromChimSelectModule.SelectedIndex);
                btnTabMonitorCHIM100REnable.Content = "Test Enable";
            }
            else if (device.bChim100REnabled == 0 && (string)btnTabMonitorCHIM100REnable.Content == "Test Enable")
            {
                device.CHIM100REnable((byte)cbTabEepromChimSelectModule.SelectedIndex);
                btnTabMonitorCHIM100REnable.Content = "Test Disable";
            }
        }

        private void btnTabMonitorCHIMConnect_Click(object sender, RoutedEventArgs e)
        {
            // Here the flags are prepared before the optional data read, while the sine and test
            // handlers read first; the state compared below is bChimConnected.
            device.ZeroChimFlagsForMessage();
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            device.SetChimFlagsForMessage(cbTabEepromChimSelectModule.SelectedIndex);
            if (!device.bReadEndless)
            {
                device.ReadAllData();
            }
            // One CHIMConnect call serves both directions: flag 1 with "Disconnect" relabels
            // "Connect", flag 0 with "Connect" relabels "Disconnect", and any other pairing does
            // nothing.
            if (device.bChimConnected == 1 && (string)btnTabMonitorCHIMConnect.Content == "Disconnect")
            {
                device.CHIMConnect((byte)cbTabEepromChimSelectModule.SelectedIndex);
                btnTabMonitorCHIMConnect.Content = "Connect";
            }
            else if (device.bChimConnected == 0 && (string)btnTabMonitorCHIMConnect.Content == "Connect")
            {
                device.CHIMConnect((byte)cbTabEepromChimSelectModule.SelectedIndex);
                btnTabMonitorCHIMConnect.Content = "Disconnect";
            }
        }

        private void btnTabMonitorCHIMSingle_e_Click(object sender, RoutedEventArgs e)
        {
            device.ZeroChimFlagsForMessage();
            device.CHIMSingleEnable((byte)cbTabEepromChimSelectModule.SelectedIndex);
            // The sleep blocks the UI thread for half a second before the flags are read back.
            Thread.Sleep(500);
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            btnTabMonitorCHIMSingle.Content = "Single Enable";
            // Starts the one-second polling in tmr_Tick, which keeps the CHIM buttons locked while
            // the single flag stays set.
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Interval = new TimeSpan(0, 0, 1);
            tmr.Start();
        }

        private void btnTabMonitorCHIMSingleTest_Click(object sender, RoutedEventArgs e)
        {
            device.ZeroChimFlagsForMessage();
            device.CHIMSingleTestEnable((byte)cbTabEepromChimSelectModule.SelectedIndex);
            // Same sequence as the single action, with a 750 ms pause before the flags are read
            // back.
            Thread.Sleep(750);
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Interval = new TimeSpan(0, 0, 1);
            tmr.Start();
        }
        void tmr_Tick(object sender, EventArgs e)
        {
            // Stays false when no module index 0 to 2 is selected (for example -1), so such a tick
            // unlocks the buttons and stops the timer.
            bool bCheck = false;
            // Each tick reads fresh device data before the flags are taken, so the check reflects
            // the latest readback.
            device.ReadAllData();
            int i = cbTabEepromChimSelectModule.SelectedIndex;
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            if (i == 0)
            {
                // Element 3 of the selected module's flag array is the value that holds the CHIM
                // buttons locked.
                bCheck = device.module1ChimFlags[3];
            }
            else if (i == 1)
            {
                bCheck = device.module2ChimFlags[3];
            }
            else if (i == 2)
            {
                bCheck = device.module3ChimFlags[3];
            }

            if (bCheck)
            {
                // While the flag is set, the CHIM buttons are disabled, the single button reads
                // "Wait" and the progress label is shown.
                btnTabMonitorCHIMSingle.IsEnabled = false;
                btnTabMonitorCHIM100REnable.IsEnabled = false;
                btnTabMonitorCHIMConnect.IsEnabled = false;
                btnTabMonitorCHIMSingle.IsEnabled = false;
                btnTabMonitorCHIMSingleTest.IsEnabled = false;
                btnTabMonitorCHIMSineEnable.IsEnabled = false;
                btnTabMonitorCHIMSingle.Content = "Wait";

                lTimerInfo.Visibility = System.Windows.Visibility.Visible;
                lTimerInfo.Content = "Chim Single In Progress... ";
            }
            else if (!bCheck)
            {
                btnTabMonitorCHIMSingle.IsEnabled = true;
                btnTabMonitorCHIM100REnable.IsEnabled = true;
                btnTabMonitorCHIMConnect.IsEnabled = true;
                btnTabMonitorCHIMSingle.IsEnabled = true;
                btnTabMonitorCHIMSingleTest.IsEnabled = true;
                btnTabMonitorCHIMSineEnable.IsEnabled = true;
                btnTabMonitorCHIMSingle.Content = "Single Enable";

                lTimerInfo.Visibility = System.Windows.Visibility.Hidden;
                // The timer is stopped only once the flag reads false; the flags are then cleared
                // and fetched again before SetButtonsAcccordingly is called.
                tmr.Stop();
                device.ZeroChimFlagsForMessage();
                device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
                SetButtonsAcccordingly();
            }
        }
        public void ReadBackEnable()
        {
            // The label is the state: "Read" starts endless reading, "Stop" ends it, and any other
            // text does nothing.
            if ((string)btnTabMonitorRead.Content == "Read")
            {
                try
                {
                    device.bReadEndless = true;
                    // This takes the combo box Text rather than SelectedItem; empty or non-numeric
                    // text, or a value over 65535, throws and goes to the catch.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // The log button stays disabled while reading runs and is enabled again on
                    // stop or on a failed start.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                catch
                {
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                // ReadDeviceData is called even after the catch has reset the settings; a false
                // result shows the disconnect message and restores the idle label.
                if (!device.ReadDeviceData())
                {
                    System.Windows.MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption,
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    btnTabMonitorRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop")
            {
                // Stopping goes through ReadDeviceDataStop; bReadEndless is not changed in this
                // branch.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }

        }
        public void SelectTab(byte bIdx)
        {
            // The index is set at once and again through BeginInvoke at Render priority, so it is
            // applied a second time after queued work of higher priority has run, overwriting any
            // change made in between.
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => { tcDeviceControlTabs.SelectedIndex = bIdx; }),
                DispatcherPriority.Render);
        }
        public byte GetSelectedTab()
        {
            // With no tab selected, SelectedIndex is -1, which the unchecked cast turns into 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }
        public void DoEvents()
        {
            // The synchronous Invoke of an empty delegate at Background priority returns only
            // after queued work of higher priority, such as rendering and input, has run, so the
            // UI refreshes during long work on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                                  new ThreadStart(() => { }));
        }
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The X axis moves only when the sample count passes its maximum; it then becomes a
            // sliding window of range seconds. With range "5" minutes (300 s) and maximum 300,
            // count 301 sets maximum 301 and minimum 1. A null Maximum makes the comparison false,
            // so the axis is left alone.
            if (uiCount > ((NumericAxis)axisTabMonitorChart1AxisX).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart1AxisX).Maximum = (double)uiCount;
                axisTabMonitorChart1AxisX.Minimum = ((NumericAxis)axisTabMonitorChart1AxisX).Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            // The Y maximum only grows, with 20% headroom: a value of 50 above a maximum of 10
            // sets it to 60. It is brought back down only by the selection handlers, which set it
            // to 10.
            if (uiMaxVal > ((NumericAxis)axisTabMonitorChart1AxisY).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart1AxisY).Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same sliding X window and growing Y maximum as chart 1, using chart 2's axes and
            // range combo box.
            if (uiCount > ((NumericAxis)axisTabMonitorChart2AxisX).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart2AxisX).Maximum = (double)uiCount;
                axisTabMonitorChart2AxisX.Minimum = ((NumericAxis)axisTabMonitorChart2AxisX).Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > ((NumericAxis)axisTabMonitorChart2AxisY).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart2AxisY).Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same sliding X window and growing Y maximum as chart 1, using chart 3's axes and
            // range combo box.
            if (uiCount > ((NumericAxis)axisTabMonitorChart3AxisX).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart3AxisX).Maximum = (double)uiCount;
                axisTabMonitorChart3AxisX.Minimum = ((NumericAxis)axisTabMonitorChart3AxisX).Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > ((NumericAxis)axisTabMonitorChart3AxisY).Maximum)
            {
                ((NumericAxis)axisTabMonitorChart3AxisY).Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clears the maximum of the first series' dependent axis. While it is null, the Y growth
        /// check in UpdateChart1Axis compares false for that axis.
        /// </summary>
        public void Chart1Init()
        {
            ((NumericAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;

        }

        public void Chart2Init()
        {
            ((NumericAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        public void Chart3Init()
        {
            ((NumericAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Item 0 means no series; item n above 0 selects readback value n-1 both for the
            // device source and for the Y title from saReadBackValues.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                // The X axis restarts at 0 with the current window width, and the Y maximum starts
                // at 10 so UpdateChart1Axis can grow it from there.
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                ((NumericAxis)axisTabMonitorChart1AxisX).Minimum = 0;
                ((NumericAxis)axisTabMonitorChart1AxisX).Maximum = (double)uiChart1AxisXRange;
                ((DisplayAxis)axisTabMonitorChart1AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                ((NumericAxis)axisTabMonitorChart1AxisY).Maximum = (double)10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // For item 0, or -1 when nothing is selected, a negative index is passed with
                // false and the Y title is cleared.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                ((DisplayAxis)axisTabMonitorChart1AxisY).Title = "";
            }
            // A full garbage collection is forced after every change of series.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same mapping as chart 1: item 0 is none, item n above 0 is readback value n-1.
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                ((NumericAxis)axisTabMonitorChart2AxisX).Minimum = 0;
                ((NumericAxis)axisTabMonitorChart2AxisX).Maximum = (double)uiChart2AxisXRange;
                ((DisplayAxis)axisTabMonitorChart2AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                ((NumericAxis)axisTabMonitorChart2AxisY).Maximum = (double)10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                ((DisplayAxis)axisTabMonitorChart2AxisY).Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same mapping as chart 1: item 0 is none, item n above 0 is readback value n-1.
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                ((NumericAxis)axisTabMonitorChart3AxisX).Minimum = 0;
                ((NumericAxis)axisTabMonitorChart3AxisX).Maximum = (double)uiChart3AxisXRange;
                ((DisplayAxis)axisTabMonitorChart3AxisY).Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                ((NumericAxis)axisTabMonitorChart3AxisY).Maximum = (double)10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                ((DisplayAxis)axisTabMonitorChart3AxisY).Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 (no selection) is skipped, so the stored range and the axis keep their last
            // values.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Minutes become seconds: the entry "10" gives 600, and the X maximum becomes the
                // current minimum plus 600, so the window keeps its start.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                ((NumericAxis)axisTabMonitorChart1AxisX).Maximum = ((NumericAxis)axisTabMonitorChart1AxisX).Minimum + (double)uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                // Minutes become seconds as for chart 1; the X maximum is moved relative to the
                // current minimum.
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                ((NumericAxis)axisTabMonitorChart2AxisX).Maximum = ((NumericAxis)axisTabMonitorChart2AxisX).Minimum + (double)uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                // Minutes become seconds as for chart 1; the X maximum is moved relative to the
                // current minimum.
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                ((NumericAxis)axisTabMonitorChart3AxisX).Maximum = ((NumericAxis)axisTabMonitorChart3AxisX).Minimum + (double)uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        private void btnTabEEPROMDateRead_Click(object sender, RoutedEventArgs e)
        {
            device.ReadCalVoutAndDatedata();
        }

        double[] calibDataPreparation()
        {
            // Index 0, 1 and 2 hold the voltages for modules 1, 2 and 3.
            double[] calibVoltage = new double[3];
            double cal_volt_one = 0;
            double cal_volt_two = 0;
            double cal_volt_three = 0;
            string cal_volt_one_s;
            try
            {
                // Commas become dots so either decimal mark parses with the invariant culture:
                // "12,5" becomes "12.5" and gives 12.5. A thousands form like "1,234.5" turns into
                // "1.234.5", which fails to parse and gives 0.
                if (tbTabEEPROMDMod1CalVoltage.Text.Contains(','))
                {
                    cal_volt_one_s = tbTabEEPROMDMod1CalVoltage.Text.Replace(',', '.');
                }
                else
                {
                    cal_volt_one_s = tbTabEEPROMDMod1CalVoltage.Text.ToString();
                }

            }
            catch (Exception)
            {
                cal_volt_one_s = "0";
            }
            string cal_volt_two_s;
            try
            {
                if (tbTabEEPROMDMod2CalVoltage.Text.Contains(','))
                {
                    cal_volt_two_s = tbTabEEPROMDMod2CalVoltage.Text.Replace(',', '.');
                }
                else
                {
                    cal_volt_two_s = tbTabEEPROMDMod2CalVoltage.Text.ToString();
                }

            }
            catch (Exception)
            {
                cal_volt_two_s = "0";
            }
            string cal_volt_three_s;
            try
            {
                if (tbTabEEPROMDMod3CalVoltage.Text.Contains(','))
                {
                    cal_volt_three_s = tbTabEEPROMDMod3CalVoltage.Text.Replace(',', '.');
                }
                else
                {
                    cal_volt_three_s = tbTabEEPROMDMod3CalVoltage.Text.ToString();
                }

            }
            catch (Exception)
            {
                cal_volt_three_s = "0";
            }


            try
            {
                // TryParse sets its output to 0 on failure, so each box with empty or unreadable
                // text yields 0 instead of throwing.
                bool isOne = Double.TryParse(cal_volt_one_s, NumberStyles.Any, CultureInfo.InvariantCulture, out cal_volt_one);
                bool isTwo = Double.TryParse(cal_volt_two_s, NumberStyles.Any, CultureInfo.InvariantCulture, out cal_volt_two);
                bool isThree = Double.TryParse(cal_volt_three_s, NumberStyles.Any, CultureInfo.InvariantCulture, out cal_volt_three);
            }
            catch (Exception)
            {
            }
            calibVoltage[0] = cal_volt_one;
            calibVoltage[1] = cal_volt_two;
            calibVoltage[2] = cal_volt_three;

            return calibVoltage;
        }

        private void btnTabEEPROMDatrWrite_Click(object sender, RoutedEventArgs e)
        {
            // Only a checked box passes true; an unchecked or indeterminate one passes false.
            if (cbAlowDebugResetCounters.IsChecked == true)
                device.WriteVouts(calibDataPreparation(),true);
            else
            {
                device.WriteVouts(calibDataPreparation(), false);
            }
        }

        private void btnTabEEPROMtoggleCountersRead_Click(object sender, RoutedEventArgs e)
        {
            device.ReadCountersToggleRelaysData();
        }

        private void btnTabEEPROMtoggleCountersWrite_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTabEEPROMSetv1_Click(object sender, RoutedEventArgs e)
        {
            // The 48 limit is checked on the value that is sent, from calibDataPreparation, which
            // swaps commas for dots and parses with the invariant culture; empty text gives 0.
            double x = calibDataPreparation()[0];
            // Values up to and including 48 are sent; the text is parsed a second time for the
            // value that is sent.
            if (x > 48)
            {
                System.Windows.MessageBox.Show("Please do check calibration values. \n Values will not be set ! ",
                                               "Incorrect voltage was set",
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error);
            }
            else { device.voutOneSet(calibDataPreparation()[0]); }
        }

        private void btnTabEEPROMSetv2_Click(object sender, RoutedEventArgs e)
        {
            double x = calibDataPreparation()[1];
            // Same 48 limit as module 1, applied to element 1 of the prepared voltages.
            if (x > 48)
            {
                System.Windows.MessageBox.Show("Please do check calibration values. \n Values will not be set ! ",
                                               "Incorrect voltage was set",
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error);
            }
            else { device.voutTwoSet(calibDataPreparation()[1]); }
        }

        private void btnTabEEPROMSetv3_Click(object sender, RoutedEventArgs e)
        {
            double x = calibDataPreparation()[2];
            // Same 48 limit as module 1, applied to element 2 of the prepared voltages.
            if (x > 48)
            {
                System.Windows.MessageBox.Show("Please do check calibration values. \n Values will not be set ! ",
                                               "Incorrect voltage was set",
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error);
            }
            else { device.voutThreeSet(calibDataPreparation()[2]); }
        }

        private void btn_new_chart_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, non-modal chart window.
            chart wnd = new chart();
            wnd.Show();
        }

        private void btnTabEEPROMDatrZero_Click(object sender, RoutedEventArgs e)
        {
            // The reset is sent only while bSerialComEnabled is set; otherwise only the prompt is
            // shown.
            if (SerialCom_LORBEBEX_01.bSerialComEnabled)
                device.ResetCountersOnly();
            else  System.Windows.MessageBox.Show("Do enable serial communication first");
        }

        private void btnTabCalibrationModule1WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            // The last argument selects module 1 to 3; every module uses the same constant numbers
            // 33 and 34. Text outside 0 to 65535 shows a message, and then nothing is written.
            WriteCalibVal(33, tbTabCalibrationModule1CalibVal16.Text, 1);
        }

        private void btnTabCalibrationModule1WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(34, tbTabCalibrationModule1CalibVal17.Text, 1);
        }

        /// <summary>
        /// Module 2 uses the same constant numbers as module 1, with module argument 2.
        /// </summary>
        private void btnTabCalibrationModule2WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(33, tbTabCalibrationModule2CalibVal16.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(34, tbTabCalibrationModule2CalibVal17.Text, 2);
        }

        private void btnTabCalibrationModule3WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            // Module 3 uses the same constant numbers as module 1, with module argument 3.
            WriteCalibVal(33, tbTabCalibrationModule3CalibVal16.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(34, tbTabCalibrationModule3CalibVal17.Text, 3);
        }
    }
    
}
