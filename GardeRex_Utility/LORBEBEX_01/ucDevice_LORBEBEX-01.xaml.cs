/*
 * Handles the events of a device control panel and passes each request to the shared `device`
 * object. The calibration handlers parse text boxes into unsigned 16-bit values and write them as
 * numbered constants for a given module. The monitor handlers start and stop continuous reading,
 * switch module and CHIM functions, and keep three charts whose X axes scroll and whose Y axes
 * grow with the data. The EEPROM handlers turn three voltage text boxes into numbers and write,
 * set or read them together with counters. The `uiChartNAxisXRange` fields are shared: the range
 * combo boxes set them, and the read and selection handlers pass them to `SetSeriesLength`.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;

namespace GardeRex_Utility.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX_01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        /// <summary>
        /// When `WriteSerialNumber` returns false, a warning shows the expected layout of the text.
        /// A true result shows nothing.
        /// </summary>
        private void btnTabCalibrationDspWriteSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            if (!device.WriteSerialNumber(tbTabCalibrationDspSerialNumber.Text))
            {
                MessageBox.Show("Incorrect serial number string. " + Environment.NewLine + "8 chars JobID, 5 chars Unit Number", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationDspWriteProductionDate_Click(object sender, RoutedEventArgs e)
        {
            // Writes the production date as calibration constant 4, using module argument 4. Text
            // that is empty, not numeric or outside 0..65535 shows a message, and nothing is sent.
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationDspProductionDate.Text), 4);
            }
            catch
            {
                MessageBox.Show("Incorrect production date value!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Turns broadcasting off and enables serial communication before toggling the read-back.
        /// The same button both starts and stops reading, because `ReadBackEnable` branches on its
        /// caption.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            ReadBackEnable();
        }

        /// <summary>
        /// A new interval is stored, and all three series lengths are set again from the current
        /// chart ranges. If the selected item cannot be converted, the interval drops to 0 and
        /// endless reading is switched off.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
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




        /// <summary>
        /// `IsChecked` is a nullable bool, so `.Value` needs every box to be checked or unchecked;
        /// an indeterminate box would throw here.
        /// </summary>
        private void btnTabMonitorSetModules_Click(object sender, RoutedEventArgs e)
        {
            device.SetModules(cbTabMonitorModule1Input.IsChecked.Value, cbTabMonitorModule1Output.IsChecked.Value,
                cbTabMonitorModule2Input.IsChecked.Value, cbTabMonitorModule2Output.IsChecked.Value,
                cbTabMonitorModule3Input.IsChecked.Value, cbTabMonitorModule3Output.IsChecked.Value);
        }

        private void btnTabMonitorClearFaults_Click(object sender, RoutedEventArgs e)
        {
            device.ClearFaults();
        }

        private void btnTabMonitorSwitchMaster_Click(object sender, RoutedEventArgs e)
        {
            // The return value of `SwitchMaster` decides the caption. A true result means the next
            // click offers "Clear Master", a false result offers "Set Master".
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
            // The module index is cast to byte, so no selection (-1) becomes 255. A result of 1
            // means the sine is now on and the caption offers disabling it, 0 offers enabling it,
            // and any other value leaves the caption unchanged.
            byte bData = device.CHIMSineEnable((byte)cbTabMonitorChimSelectModule.SelectedIndex);

            if (bData == 1)
            {
                btnTabMonitorCHIMSineEnable.Content = "CHIM Sine Disable";
            }
            else if (bData == 0)
            {
                btnTabMonitorCHIMSineEnable.Content = "CHIM Sine Enable";
            }
        }

        private void btnTabMonitorCHIM100REnable_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same result handling as the sine button: 1 switches the caption to
            // "Disable", 0 switches it to "Enable", and other values change nothing.
            byte bData = device.CHIM100REnable((byte)cbTabMonitorChimSelectModule.SelectedIndex);

            if (bData == 1)
            {
                btnTabMonitorCHIM100REnable.Content = "CHIM Test Disable";
            }
            else if (bData == 0)
            {
                btnTabMonitorCHIM100REnable.Content = "CHIM Test Enable";
            }
        }

        private void btnTabMonitorCHIMConnect_Click(object sender, RoutedEventArgs e)
        {

            // A result of 1 means connected, so the caption offers disconnecting; 0 offers
            // connecting.
            byte bData = device.CHIMConnect((byte)cbTabMonitorChimSelectModule.SelectedIndex);

            if (bData == 1)
            {
                btnTabMonitorCHIMConnect.Content = "CHIM Disconnect";
            }
            else if (bData == 0)
            {
                btnTabMonitorCHIMConnect.Content = "CHIM Connect";
            }
        }
        
        private void btnTabMonitorCHIMSingle_e_Click(object sender, RoutedEventArgs e)
        {
            // Starts a single CHIM run, then locks the CHIM buttons and shows a progress label
            // until `tmr_Tick` fires and undoes this.
            byte bData = device.CHIMSingleEnable((byte)cbTabMonitorChimSelectModule.SelectedIndex);

                btnTabMonitorCHIMSingle.Content = "CHIM Single Enable";

            tmr.Tick += new EventHandler(tmr_Tick);
            // The three-argument TimeSpan is hours, minutes, seconds, so the lock lasts 6 seconds.
            tmr.Interval = new TimeSpan(0, 0, 6);
            tmr.Start();
            btnTabMonitorCHIMSingle.IsEnabled = false;
            btnTabMonitorCHIM100REnable.IsEnabled = false;
            btnTabMonitorCHIMConnect.IsEnabled = false;
            btnTabMonitorCHIMSingle.IsEnabled = false;
            btnTabMonitorCHIMSingle.Content = "Wait...";
            lTimerInfo.Visibility = System.Windows.Visibility.Visible;
            lTimerInfo.Content = "Chim Single In Progress... ";
            
        }

        /// <summary>
        /// Stopping the timer first makes the tick a one-shot for each click. It then re-enables
        /// the buttons that the single-run handler disabled, restores the caption and hides the
        /// info label.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e)
        {
            tmr.Stop();
            btnTabMonitorCHIMSingle.IsEnabled = true;
            btnTabMonitorCHIM100REnable.IsEnabled = true;
            btnTabMonitorCHIMConnect.IsEnabled = true;
            btnTabMonitorCHIMSingle.IsEnabled = true;
            btnTabMonitorCHIMSingle.Content = "CHIM Single Enable";
            lTimerInfo.Visibility = System.Windows.Visibility.Hidden;
        }



        /// <summary>
        /// The read button's caption acts as the state: "Read" starts continuous reading and "Stop"
        /// ends it. On start, the interval is parsed from the combo box text, and the chart series
        /// lengths and log button are set before the first read.
        /// </summary>
        public void ReadBackEnable()
        {
            if ((string)btnTabMonitorRead.Content == "Read")
            {
                try
                {
                    device.bReadEndless = true;
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    btnTabInfoEnableLog.IsEnabled = false;

                }
                catch
                {
                    // If parsing fails, the interval, endless flag, caption and bound data are
                    // reset. `ReadDeviceData` below still runs, now with interval 0 and endless
                    // reading off.
                    device.uiReadInterval = 0;
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }
                
                // A false result from `ReadDeviceData` puts the caption and log button back, so
                // the next click starts again.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
                else
                {
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop")
            {
                // Stopping restores the caption and re-enables the log button that the start path
                // disabled.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            // The selection is applied now and again through the dispatcher at Render priority.
            // The second assignment runs after queued work of higher priority, such as data
            // binding.
            Application.Current.Dispatcher.BeginInvoke(
             new Action(() =>
             {
                 tcDeviceControlTabs.SelectedIndex = bIdx;
             }),
             DispatcherPriority.Render);
        }

        public byte GetSelectedTab()
        {
            // A tab control with no selection reports -1, which this cast turns into 255.
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // A synchronous Invoke of an empty delegate at Background priority returns only after
            // the dispatcher has processed queued work of higher priority, such as rendering and
            // input. This lets the window refresh during long work on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                                  new System.Threading.ThreadStart(delegate { }));
        }

        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            // The X axis scrolls. Once the sample count passes the maximum, the window is moved so
            // it ends at the count and spans the selected minutes times 60. Example: with a
            // 5-minute range and maximum 300, count 301 gives maximum 301 and minimum 1.
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum =
                    axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }


            // The Y axis only grows, to 1.2 times a value that exceeds it. Example: maximum 10 and
            // value 50 give a new maximum of 60.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same scrolling as chart 1, using the chart 2 range combo box.
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum =
                axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }


            // Same growth rule as chart 1, to 1.2 times the new peak.
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            // Same scrolling as chart 1, using the chart 3 range combo box.
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum =
                    axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }


            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Clearing Maximum on the first series' dependent axis returns that axis to an automatic
        /// upper bound.
        /// </summary>
        public void Chart1Init()
        {

            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;

        }

        public void Chart2Init()
        {

            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        public void Chart3Init()
        {

            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 means no source. Higher indexes map to `saReadBackValues[index - 1]`, so the
            // list has one extra leading entry. Choosing a source resets the X window to 0..range
            // and the Y maximum to 10, which `UpdateChart1Axis` then grows.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = (double)uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);

            }
            else
            {
                // With no selection, the source index passed is -1 together with false, and the
                // axis title is cleared.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // Forces a full garbage collection after each source switch.
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same mapping as chart 1: index 0 means no source, and index n picks
            // `saReadBackValues[n - 1]`.
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = (double)uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);

            }
            else
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same mapping as chart 1, for the third chart.
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = (double)uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }



        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection of -1, for example while the list is cleared, is skipped. The minutes
            // text times 60 gives the range: "10" gives 600. The left edge is kept and the maximum
            // becomes minimum + 600.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);

            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range calculation as chart 1, applied to chart 2 and its series length.
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);

            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same range calculation as chart 1, applied to chart 3 and its series length.
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);

            }
        }

        

        private void btnTabEEPROMDateRead_Click(object sender, RoutedEventArgs e)
        {
          
            device.ReadCalVoutAndDatedata();
        }

        /// <summary>
        /// Builds the three module voltages for the EEPROM handlers. A decimal comma becomes a
        /// point, and blank text counts as "0". Parsing uses the invariant culture, so "1,25" and
        /// "1.25" both give 1.25 on any system locale.
        /// </summary>
        private double[] calibDataPreparation()
        {
            double[] calibVouts = new double[3];

            String v = "";
            String v1 ="";
            String v2 ="";
           

            if (tbTabEEPROMDMod1CalVoltage.Text.Contains(','))
                v = tbTabEEPROMDMod1CalVoltage.Text.Replace(',', '.');
            else
            {
                v = tbTabEEPROMDMod1CalVoltage.Text;
            }

            if (tbTabEEPROMDMod2CalVoltage.Text.Contains(','))
                v1 = tbTabEEPROMDMod2CalVoltage.Text.Replace(',', '.');
            else
            {
                v1 = tbTabEEPROMDMod2CalVoltage.Text;
            }

            if (tbTabEEPROMDMod3CalVoltage.Text.Contains(','))
                v2 = tbTabEEPROMDMod3CalVoltage.Text.Replace(',', '.');
            else
            {
                v2 = tbTabEEPROMDMod3CalVoltage.Text;
            }

            if (string.IsNullOrWhiteSpace(v)) v = "0";
            if (string.IsNullOrWhiteSpace(v1)) v1 = "0";
            if (string.IsNullOrWhiteSpace(v2)) v2 = "0";


            calibVouts[0] = Convert.ToDouble(v.ToString(), CultureInfo.InvariantCulture);
            calibVouts[1] = Convert.ToDouble(v1.ToString(), CultureInfo.InvariantCulture);
            calibVouts[2] = Convert.ToDouble(v2.ToString(), CultureInfo.InvariantCulture);

           

            

            return calibVouts;
        }


         private void btnTabEEPROMDatrWrite_Click(object sender, RoutedEventArgs e)
        {
            
            // The checkbox state goes to `WriteVouts` as its second argument. Comparing with `==
            // true` treats an indeterminate (null) state as false.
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
            
            // All three fields are parsed but only the first value is sent, so bad text in any of
            // the three boxes also stops this write.
            device.voutOneSet(calibDataPreparation()[0]);
        }

        private void btnTabEEPROMSetv2_Click(object sender, RoutedEventArgs e)
        {
            // Sends the second voltage only, though all three fields must parse.
            device.voutTwoSet(calibDataPreparation()[1]);
        }

        private void btnTabEEPROMSetv3_Click(object sender, RoutedEventArgs e)
        {
            // Sends the third voltage only, though all three fields must parse.
            device.voutThreeSet(calibDataPreparation()[2]);
        }

        private void btn_new_chart_Click(object sender, RoutedEventArgs e)
        {
            // Show opens the chart window without blocking this control, so several windows can be
            // open at once.
            chart c1 = new chart();
            c1.Show();
        }


        

        private void btnTabEEPROMDatrZero_Click(object sender, RoutedEventArgs e)
        {
            device.ResetCountersOnly();
        }

        /// <summary>
        /// Constants 33 and 34 are written to modules 1 to 3; the last argument is the module
        /// number. Text that is empty, not numeric or outside 0..65535 makes Convert.ToUInt16
        /// throw, so the warning appears and nothing is sent.
        /// </summary>
        private void btnTabCalibrationModule1WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(33, Convert.ToUInt16(tbTabCalibrationModule1CalibVal16.Text), 1);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes constant 34 to module 1, with the same parse checks.
        /// </summary>
        private void btnTabCalibrationModule1WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(34, Convert.ToUInt16(tbTabCalibrationModule1CalibVal17.Text), 1);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes constant 33 to module 2, with the same parse checks.
        /// </summary>
        private void btnTabCalibrationModule2WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(33, Convert.ToUInt16(tbTabCalibrationModule2CalibVal16.Text), 2);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes constant 34 to module 2, with the same parse checks.
        /// </summary>
        private void btnTabCalibrationModule2WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(34, Convert.ToUInt16(tbTabCalibrationModule2CalibVal17.Text), 2);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes constant 33 to module 3, with the same parse checks.
        /// </summary>
        private void btnTabCalibrationModule3WriteCalibVal16_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(33, Convert.ToUInt16(tbTabCalibrationModule3CalibVal16.Text), 3);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes constant 34 to module 3, with the same parse checks.
        /// </summary>
        private void btnTabCalibrationModule3WriteCalibVal17_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(34, Convert.ToUInt16(tbTabCalibrationModule3CalibVal17.Text), 3);
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }



    }
}
