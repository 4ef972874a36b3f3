/*
 * Code-behind for a WPF user control whose handlers turn button clicks, combo-box changes and
 * rectangle clicks into calls on the shared `device` object, then show the outcome in message
 * boxes or control text. Typed values are parsed first; a value that fails to convert shows an
 * error and reaches the device only where the conversion has already succeeded. The Read/Stop
 * caption on the Monitor and Debug read buttons records whether endless reading is running.
 * Voltage setpoint text is mirrored across three tabs, and read intervals are mirrored between two
 * combo boxes. Public methods select tabs, pump the dispatcher, widen chart axes, append to the
 * upload status log and move the upload progress bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using LineSeries = System.Windows.Controls.DataVisualization.Charting.LineSeries;

namespace GardeRex_Utility.LORVOVEL
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL : UserControl
    {
        /// <summary>
        /// Exports the EEPROM table to a CSV file chosen by the user. The file is created and
        /// closed empty first, so a path that cannot be written fails here with its own message
        /// before `ExportEepromTable` is called. A false return from the export gets the same
        /// format checklist that the import uses.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = "Save file";
            dialog.Filter = "CSV files (*.csv)|*.csv";

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // `File.Create` truncates an existing file at this path, so a previous export
                    // is emptied before the new table is written.
                    var fs = System.IO.File.Create(@dialog.FileName);
                    fs.Close();
                }
                catch (Exception)
                {
                    MessageBox.Show(
                    "Cannot create eeprom file !",
                    "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // This check only confirms that the creation above left a file on disk. If
                // File.Create failed, the handler has already returned.
                if (!System.IO.File.Exists(@dialog.FileName))
                {
                    MessageBox.Show(
                    "Cannot create eeprom file !",
                    "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    // Only the path is passed, and the export opens the file itself. The empty
                    // file left by the creation step is still closed, so nothing in this handler
                    // holds it open.
                    if (device.ExportEepromTable(dialog.FileName))
                    {
                        MessageBox.Show(
                        "Eeprom table has been exported succesfully.",
                        "Info",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(
                        "Wrong file format !" + Environment.NewLine +
                        " - Check if file is not used by another process" + Environment.NewLine +
                        " - Check CSV file format " + Environment.NewLine +
                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                        " - Check data in file",
                        "Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the EEPROM table from a chosen CSV file. Nothing is read until the user answers
        /// Yes. Answering No returns silently with the current table unchanged.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = "Open file";
            dialog.Filter = "CSV files (*.csv)|*.csv";
            if (dialog.ShowDialog() == true)
            {
                // The open dialog normally requires an existing file, so this branch mainly covers
                // a file removed between choosing it and this check.
                if (!System.IO.File.Exists(@dialog.FileName))
                {
                    MessageBox.Show(
                    "Cannot read eeprom file !",
                    "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    // The nested `if` has no braces, so its `else` belongs to the
                    // `ImportEepromTable` result and not to the Yes/No answer. The format error
                    // appears only when the import returns false.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        if (device.ImportEepromTable(dialog.FileName))
                        {
                            MessageBox.Show(
                            "Eeprom table has been imported succesfully.",
                            "Info",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(
                            "Wrong file format !" + Environment.NewLine +
                            " - Check if file is not used by another process" + Environment.NewLine +
                            " - Check CSV file format " + Environment.NewLine +
                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                            " - Check data in file",
                            "Error",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                }
            }
        }

        /// <summary>
        /// Asks the device for all calibration constants. The shown code puts nothing into the text
        /// boxes, so any refresh of them happens inside the device call.
        /// </summary>
        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Calibration index i matches array position i. All values are parsed before any is
            // written, so one that cannot be parsed stops the whole write.
            ushort[] uiValues = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                    uiValues[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Each constant is sent as its own call with the array position as its index, for
            // example position 3 goes to calibration index 3. Return values are not checked.
            for (int i = 0; i < saCalibrationVals.Length; i++)
                device.WriteCalibrationConst((ushort)i, uiValues[i]);
        }
        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }
        /// <summary>
        /// Restores the factory constants from each entry's stored `uiDefaultValue`, not from the
        /// text boxes. What the user has typed is ignored, and there is no confirmation prompt.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
        }

        /// <summary>
        /// The caption follows the device's answer. True shows "Disable Calibration Mode" and false
        /// shows "Enable Calibration Mode", so the button offers the next action.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode())
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            else
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Writes one constant, index 0, from its own text box. `Convert.ToUInt16` throws on an
        /// empty or non-numeric string and on anything outside 0–65535. For example "70000" raises
        /// an overflow and "-1" cannot become a ushort, and both reach the catch, so the device
        /// never sees them. Handlers 1 to 15 follow the same pattern with their own index and text
        /// box.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same single-constant write for index 5. Only the index and the text box change between
        /// these handlers.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)


        {
            try
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Index 6. As with the others, the device call's result is not inspected, so only a parse
        /// error is reported.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Index 12.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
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
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Index 15 is the last handler. It matches the highest index the Write All loop reaches
        /// only if `saCalibrationVals` holds 16 entries.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show(
                "Incorrect calibration value! ",
                "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Clears the device EEPROM straight away, with no confirmation, unlike the clear-errors
        /// and save-configuration handlers.
        /// </summary>
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `(bool)IsChecked` unboxes a `bool?`. A null check state would throw, and that
                // exception also lands in the catch below.
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked))
                {
                    // The other tabs are updated only after the device accepts the value, so all
                    // three text boxes always show the last setpoint that was accepted.
                    tbTabUploadSetVoutVoltage.Text = tbTabMonitorSetVoltage.Text;
                    tbTabDebugSetVoltage.Text = tbTabMonitorSetVoltage.Text;
                }
                else
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }


        /// <summary>
        /// Uses the Debug tab selection as the read interval and copies the same item into the
        /// Monitor tab combo box, keeping the two in step.
        /// </summary>
        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.ulReadInterval = Convert.ToUInt16(cbTabDebugReadInterval.SelectedItem);
                cbTabMonitorReadInterval.SelectedItem = cbTabDebugReadInterval.SelectedItem;
            }
            catch
            {
                // If the selection cannot be converted, the interval is set to 0 and endless
                // reading is switched off, so a bad selection never leaves a stale interval in
                // use.
                device.ulReadInterval = 0;
                device.bReadEndless = false;
            }
        }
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

        /// <summary>
        /// Clearing errors affects every connected device, so it runs only when the user answers
        /// Yes.
        /// </summary>
        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.ClearErrors();
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        /// <summary>
        /// Each status rectangle handler passes a fixed bit number to `ChangeStatusWordBit`.
        /// Sixteen handlers cover bits 32 through 47, one for each rectangle.
        /// </summary>
        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(32);
        }
        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }
        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }
        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }
        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }
        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }
        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }
        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }
        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }
        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }
        /// <summary>
        /// Bit 42. The handlers differ only in the number they pass.
        /// </summary>
        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Bit 47 is the highest bit these handlers can reach.
            device.ChangeStatusWordBit(47);
        }




        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This handler parses the Debug tab text as a double and copies it to the other
                // tabs only after the device accepts it.
                if (device.SetOutputVoltage(Convert.ToDouble(tbTabDebugSetVoltage.Text), (bool)cbTabMonitorSaveVoutToEeprom.IsChecked))
                {
                    tbTabUploadSetVoutVoltage.Text = tbTabDebugSetVoltage.Text;
                    tbTabMonitorSetVoltage.Text = tbTabDebugSetVoltage.Text;
                }
                else
                    MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the inhibit, standby and phase settings as the start-up configuration, but only
        /// when the user answers Yes.
        /// </summary>
        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                device.SaveControlConfiguration();
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        /// <summary>
        /// Switches between starting and stopping continuous reads, choosing the branch from the
        /// read button captions. Both captions are always set together, so checking either one with
        /// `||` gives the same result.
        /// </summary>
        public void ReadBackEnable()
        {
 
            bool bSuccess = false;

            if ((string)btnTabMonitorRead.Content == "Read" || (string)btnTabDebugRead.Content == "Read")
            {
                // An enabled custom box means its value is used. The number typed there is
                // multiplied by 1000 (for example "5" becomes 5000), while the combo box value is
                // passed unscaled.
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bSuccess = true;
                    }
                    catch
                    {
                        // Only the custom-interval failure shows a message. A bad combo-box value
                        // goes silently to the failure branch below.
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bSuccess = false;
                    }
                }
                else
                {
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bSuccess = true;
                    }
                    catch
                    {
                        bSuccess = false;
                    }
                }

                // On success the Debug combo box is given the Monitor interval. Endless reading is
                // then enabled, both buttons become "Stop", the three chart series get their
                // configured X ranges and logging is disabled while streaming.
                if (bSuccess)
                {
                    //Update read interval in Debug tab
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;

                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);

                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // On failure the interval is reset to 0, reading is made non-endless, the
                    // captions return to "Read" and the bound read-back data is cleared.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }


                // `ReadDeviceData` runs after either branch. A false return is taken as a lost
                // connection: the user is told to reconnect, the captions go back to "Read" and
                // logging is enabled again.
                if (!device.ReadDeviceData())
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                }
                else
                {
                }
            }
            else if ((string)btnTabMonitorRead.Content == "Stop" || (string)btnTabDebugRead.Content == "Stop")
            {
                // Stops streaming and puts back the idle captions and the log button that the
                // start branch disabled.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            
                
            }
        }

        /// <summary>
        /// Sends the standby command. The bool result is discarded, and both branches are empty.
        /// </summary>
        private void StandBy()
        {
            if (device.SetStandBy())
            {
            }
            else
            {
            }
        }
        /// <summary>
        /// Sends the inhibit command. Its result is not used.
        /// </summary>
        private void Inhibit()
        {
            if (device.SetInhibit())
            {
            }
            else
            {
            }
        }
        /// <summary>
        /// Asks for confirmation before changing the phase mode. The prompt tells the user that the
        /// change takes effect only after Save Config and a PSU restart.
        /// </summary>
        private void Set2Phase()
        {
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
        /// <summary>
        /// Sends the OVP command. Its result is not used.
        /// </summary>
        private void SetOVP()
        {
            if (device.SetOVP())
            {
            }
            else
            {
            }
        }
        /// <summary>
        /// Sets the tab index at once and again through `BeginInvoke` at Render priority. The
        /// second assignment runs after dispatcher work already queued at higher priority, so
        /// anything that changes the selection during that work is overridden.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);

        }
        /// <summary>
        /// `SelectedIndex` is -1 when no tab is selected. In an unchecked context the byte cast
        /// turns that into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }
        /// <summary>
        /// A synchronous `Invoke` of an empty action at Background priority returns only after the
        /// dispatcher has handled pending higher-priority work such as input, layout and rendering.
        /// This lets the UI repaint during a long operation on the UI thread.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// The X axis grows only forward. When the sample count passes the maximum, the window is
        /// moved to end at that count. For example, count 500 with a 5-minute range gives maximum
        /// 500 and minimum 500 − 300 = 200. The Y axis is raised to 20% above a new peak, so a peak
        /// of 100 gives a maximum of 120.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            // `Maximum` is a nullable double, and comparing with null yields false. While the
            // maximum is unset, the Y axis is therefore not raised here.
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = 1.2 * uiMaxVal;
            }
        }
        /// <summary>
        /// Same window logic for chart 2, using its own range combo box.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = 1.2 * uiMaxVal;
            }
        }
        /// <summary>
        /// Same window logic for chart 3.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = 1.2 * uiMaxVal;
            }
        }
        /// <summary>
        /// Clears the Y maximum of the first series' dependent axis so the chart picks its range
        /// automatically again. The casts throw if series 0 is not a `LineSeries` or its axis is
        /// not a `LinearAxis`.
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
        /// <summary>
        /// Only `new_line == 1` adds a line break, and any other value appends the text as it is.
        /// The log is scrolled after each append so the newest text stays visible.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;
            tbTabUploadStatusLog.AppendText(text);
            tbTabUploadStatusLog.ScrollToEnd();
        }
        /// <summary>
        /// The value is shown against the bar's own Minimum and Maximum, which are not set here.
        /// </summary>
        public void UpdateProgressBar(ushort uiVal)
        {
            pbarTabUploadProgress.Value = uiVal;
        }

        private void btnGPIOsRead_Click(object sender, RoutedEventArgs e)
        {
            device.ReadGPIOData();
        }

        /// <summary>
        /// GPIO writes are sent only while the device reports debug mode. Otherwise an error
        /// appears and nothing is written. Focus moves to the debug-enable button in both cases.
        /// </summary>
        private void btnGPIOsSet_Click(object sender, RoutedEventArgs e)
        {
            if (device.ReturnBoolDebugStatusInfo())
            {
                device.ChangeGpioPinValue(Convert.ToUInt16(cbGpioPin.SelectedValue), Convert.ToUInt16(cbGpioValue.SelectedValue));
            }

            else
                MessageBox.Show("Do enable debug mode", "Debug mode is not enabled !", MessageBoxButton.OK, MessageBoxImage.Error);

            btnDebugEnableAllow.Focus();
        }

        /// <summary>
        /// Flips `setDebugFlag`. `EnableDebugMode` receives the value read before the flip: false
        /// on the click that sets the flag and true on the click that clears it. The thread then
        /// waits 750 ms, during which the UI does not respond, and `ReadAllData` is called.
        /// </summary>
        private void btnTabDebugAllow_Click(object sender, RoutedEventArgs e)
        {
            bool ReadDebug = setDebugFlag;

            if (ReadDebug == false)
            {
                setDebugFlag = true;
                device.EnableDebugMode(ReadDebug);
            }
            else
            {
                setDebugFlag = false;
                device.EnableDebugMode(ReadDebug);
            }
            System.Threading.Thread.Sleep(750);
           device.ReadAllData();
        }
    }
}
