/*
 * Handles the actions of a device control panel: most handlers read a WPF control, call the shared
 * device object or the second serial port, and update labels, buttons, axes or message boxes with
 * the outcome. Handlers share state through the device's broadcast flag. Browse uses it to choose
 * which bootloader type to create, and Upload and Break use it to choose which instance to wire to
 * the log controls or stop. They also share the three chart X-axis ranges, which the range,
 * chart-source and read-interval handlers all push to the device as series lengths. Logging can be
 * enabled only after Browse has created the log file, and Upload attaches the log, progress bar
 * and break button to the bootloader that Browse created before calling RunUpload.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;
using RobinTrew;
using System.IO;
using System.Windows.Input;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting.Primitives;


namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL_01.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL_01 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Asks for confirmation and calls ResetAddress only on Yes; No leaves the device
        /// untouched.
        /// </summary>
        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 throws on empty or non-numeric text and on values outside
                // 0..65535, and any exception from SetAddress lands in the same catch. In every
                // such case the warning is shown and the displayed address is left unchanged.
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // Copying the new address into the address box raises that box's TextChanged
                // handler, which passes the value on as the GUI address.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
            }
            catch
            {
                System.Windows.MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Runs on every edit of the address box, including the copy made after Set. Only text that
        /// converts to a byte (0..255) reaches SetAddressForGUI. For example, "300" throws in
        /// Convert.ToByte, the empty catch swallows it, and the GUI address keeps its previous
        /// value.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {

            }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Picks where the log goes and creates the file at once, so the File.Exists check in
            // the Enable Log handler passes afterwards.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            Nullable<bool> result = dlg.ShowDialog();
            // This text is appended to the upload status log before the dialog result is known, so
            // it also appears when the dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");
            if (result == true)
            {
                try
                {
                    // File.Create truncates an existing file to zero length, so choosing an
                    // existing log discards its contents. Close releases the handle so the device
                    // logger can open the file later.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The on/off state of logging lives only in the button caption. The literal here must
            // match the one set when logging is disabled, or the toggle stops switching.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // The format argument is always "CSV", whichever filter was chosen in the
                    // browse dialog.
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // The path box and Browse stay disabled while logging runs, so the target file
                    // cannot change under an active log.
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    lTabInfoLogEnabled.Content = "Logging enabled...";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Reading back works per device, so broadcast is turned off before enabling serial
            // traffic and starting read-back.
            device.bBroadCastEnabled = false;
            SerialCom_LORVOVEL_01.EnableSerialCom(true);
            this.ReadBackEnable();
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Numeric entries convert and become the read interval. Each chart's series length
                // is then sent again with its current X range, and the custom-interval box is
                // disabled. A null selection converts to 0 without throwing.
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // Text entries make Convert throw. The first entry of sReadIntervals sets interval
                // 0 with the custom box disabled. The last entry also sets 0 but enables the
                // custom box for a user value. Any other text changes nothing here.
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }
            }
            // Runs after both paths, so the debug tab's interval box always mirrors the monitor's
            // choice, even when the try block stopped before its own copy.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();
        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();
        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
            
        }


        /// <summary>
        /// Refills the second-port list from the primary port's port names each time the box is
        /// checked and preselects the first entry, if any.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = true;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.DataContext = null;
                cbTabMonitor2ndCOM.ItemsSource = COMport.GetPortNames;
                if (cbTabMonitor2ndCOM.Items.Count > 0)
                    cbTabMonitor2ndCOM.SelectedIndex = 0;
                // The device flag and the Connect button are enabled together. Unchecking clears
                // both and closes the port if it is open.
                device.bEnable2ndCOM = true;
                btnTabMonitoConnect2ndCOM.IsEnabled = true;
            }
        }

        private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
        {
            if (!COMport2.Connected)
            {
                // The second port uses the primary port's baud rate. The caption changes to
                // Disconnect only when connect() returns true, so a failed connect keeps offering
                // Connect.
                COMport2.PortName = cbTabMonitor2ndCOM.Text;
                COMport2.BaudRate = COMport.BaudRate;
                if (COMport2.connect())
                {
                    btnTabMonitoConnect2ndCOM.Content = "Disconnect";
                }
            }
            else
            {
                btnTabMonitoConnect2ndCOM.Content = "Connect";
                COMport2.disconnect();
            }
        }

        /// <summary>
        /// Resets the caption before disconnecting so the button again offers Connect the next time
        /// the box is checked.
        /// </summary>
        private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!cbTabMonitorEnable2ndComPort.IsChecked.Value)
            {
                cbTabMonitor2ndCOM.IsEnabled = false;
                device.bEnable2ndCOM = false;
                btnTabMonitoConnect2ndCOM.IsEnabled = false;
                if (COMport2.Connected)
                {
                    btnTabMonitoConnect2ndCOM.Content = "Connect";
                    COMport2.disconnect();
                }
            }

        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine +
                                 "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 of the chart selector means no series. Index n maps to readback value n-1,
            // so index 3 charts saReadBackValues[2] and uses its label as the Y title.
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(1, (byte)(cbTabMonitorChart1Selection.SelectedIndex - 1), true);
                // The X axis spans 0 to the chart's range in seconds. The Y maximum starts at 10,
                // and the series length is resent so the buffer matches the axis width.
                axisTabMonitorChart1AxisX.Minimum = 0.0;
                axisTabMonitorChart1AxisX.Maximum = (double)(uiChart1AxisXRange);
                axisTabMonitorChart1AxisY.Title = saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex - 1)].sLabel;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                // For index 0 the source becomes -1 with the enable flag false, which turns the
                // chart's series off and clears the Y title.
                device.SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(2, (short)(cbTabMonitorChart2Selection.SelectedIndex - 1), true);
                axisTabMonitorChart2AxisX.Minimum = 0.0;
                axisTabMonitorChart2AxisX.Maximum = (double)(uiChart2AxisXRange);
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
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                device.SetChartSeriesSource(3, (short)(cbTabMonitorChart3Selection.SelectedIndex - 1), true);
                axisTabMonitorChart3AxisX.Minimum = 0.0;
                axisTabMonitorChart3AxisX.Maximum = (double)(uiChart3AxisXRange);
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

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index -1 means nothing is selected, so the range is left alone.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                // Turns the selected minutes entry into seconds, so "5" gives 300. The product is
                // an int cast to ushort, so entries above 1092 minutes wrap around; 1093 gives
                // 65580, which becomes 44.
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                // The maximum is moved relative to the current minimum, which keeps the visible
                // window exactly one range wide.
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
                axisTabMonitorChart2AxisX.Maximum = axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
                axisTabMonitorChart3AxisX.Maximum = axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
        }

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            String sError;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // CheckFileExists makes the dialog refuse names that do not exist, so a true result
            // always points at an existing file.
            Nullable<bool> result = dlg.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            // The broadcast flag is set here and later decides which bootloader instance the
            // upload and break handlers use, so this choice must stay consistent with theirs.
            device.bBroadCastEnabled = true;
            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    // A new bootloader replaces the previous one before parsing. If OpenHexFile
                    // then fails, the device keeps this unloaded instance and not the one from an
                    // earlier successful browse.
                    device.Bootloader = new Bootloader_LORVOVEL_01();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.Bootloader.OpenHexFile(dlg.FileName, out sError))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        // On success the out text from OpenHexFile is appended to the log as the
                        // parser's report.
                        tbTabUploadStatusLog.AppendText(sError);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    device.BootloaderBroadcast = new Bootloader_LORVOVEL_01_Broadcast();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    if (device.BootloaderBroadcast.OpenHexFile(dlg.FileName, out sError))
                    {
                        tbTabUploadBrowse.Text = dlg.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(sError);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is uploaded unless the device reports at least one target in its upload
            // list.
            if (device.GetDeviceToUploadListCount() > 0)
            {
                if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Communication is stopped on every registered device, not only this one, and
                    // the shared serial transmit buffer is cleared after each stop so no queued
                    // monitor frame is sent during the upload.
                    for (int i = 0; i < DeviceManager.DevList.Count; i++)
                    {
                        DeviceManager.DevList[i].StopCommunication();
                        SerialCom_LORVOVEL_01.ResetTxBuffer();
                    }
                    // Blocks the UI thread for 100 ms between stopping traffic and starting the
                    // upload.
                    Thread.Sleep(100);
                    // The bootloader instance that receives the log, progress and break controls
                    // is the broadcast one that the browse step created and RunUpload uploads
                    // through, so broadcast is turned on again in case Monitor Read or the
                    // Broadcast box turned it off since.
                    device.bBroadCastEnabled = true;
                    if (!device.bBroadCastEnabled)
                    {
                        device.Bootloader.tbLog = tbTabUploadStatusLog;
                        device.Bootloader.pbarLog = pbarTabUploadProgress;
                        device.Bootloader.btnBreakUpload = btnBreakUpload;
                    }
                    else
                    {
                        device.BootloaderBroadcast.tbLog = tbTabUploadStatusLog;
                        device.BootloaderBroadcast.pbarLog = pbarTabUploadProgress;
                        device.BootloaderBroadcast.btnBreakUpload = btnBreakUpload;
                    }
                    // The log box, progress bar and break button must be attached before RunUpload
                    // so that the bootloader has controls to report progress to and to react to.
                    device.RunUpload();
                }
            }
            else
            {
                MessageBox.Show("Device list is empty ", "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the text box; parsed hex data and bootloader instances are kept.
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // The break request goes to whichever bootloader matches the current broadcast flag.
            // The flag is then cleared only when a single-device bootloader exists, so a later
            // Break never selects a missing one.
            // Browse creates only the broadcast bootloader, so broadcast is turned on again in
            // case Monitor Read or the Broadcast box turned it off since.
            device.bBroadCastEnabled = true;
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
                device.BootloaderBroadcast.BreakUpload();
            }
            if (device.Bootloader != null)
                device.bBroadCastEnabled = false;
        }

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The broadcast box writes straight to the device flag that Monitor Read also clears.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor replaces every cursor in the application until the call returns; the
            // arrow is then set explicitly rather than restoring the earlier override.
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The radio button passes whether only the customer part of the EEPROM is written. The
            // result decides between the success message and the invalid-data warning.
            if (device.WriteEeprom((bool)rbTabEepromWriteToCustomerOnly.IsChecked))
            {
                System.Windows.MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
        }

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            short sIndex;
            var item = sender as ItemsControl;
            var depObj = e.OriginalSource as DependencyObject;
           
            // Ignores events whose sender is not an items control or whose source is not a visual
            // element.
            if (item == null || depObj == null)
                return;

            // Walks from the clicked element up to its row container, so double clicks on headers
            // or empty space, which have no container, end here.
            var container = ItemsControl.ContainerFromElement(
                                    sender as ItemsControl, e.OriginalSource as DependencyObject);

            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            var pointedItem = item.ItemContainerGenerator.ItemFromContainer(container);
            if (pointedItem != null)
            {
                // The row is taken from SelectedIndex, and the selection is then cleared before
                // the edit dialog opens.
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    sIndex = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;
                    // The dialog is filled from the selected row's address and its decimal, hex
                    // and ASCII values held in the device's EEPROM content.
                    winEepromDataChange winDataChange = new winEepromDataChange(device.EepromData.EepromContent[sIndex].sAddress, device.EepromData.EepromContent[sIndex].sValDec, device.EepromData.EepromContent[sIndex].sValHex, device.EepromData.EepromContent[sIndex].sValAscii);
                    // Mouse coordinates are taken relative to the main window and used as the
                    // dialog's screen position.
                    winDataChange.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    winDataChange.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;
                    if (winDataChange.ShowDialog() == true)
                    {
                        // The edited decimal text must fit in a byte; values outside 0..255 or
                        // non-numeric text show a warning. The row index is also narrowed to byte.
                        try
                        {
                            device.UpdateEepromData(Convert.ToByte(winDataChange.tbDec.Text), (byte)sIndex);
                        }
                        catch
                        {
                            MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    // Creates or truncates the target first, so an unwritable path fails here with
                    // a clear message before any export is attempted.
                    File.Create(dlg.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                else
                {
                    // ExportEepromTable reports success as a bool. On false the user gets the list
                    // of likely file problems instead of an exception.
                    if (device.ExportEepromTable(dlg.FileName))
                    {
                        MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                         " - Check if file is not used by another process" + Environment.NewLine +
                                         " - Check CSV file format " + Environment.NewLine +
                                         " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                         " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {

                // The dialog already checks that the file exists by default, so this branch guards
                // only against the file vanishing between selection and this check.
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Importing replaces the whole table, so it asks first; No leaves the table
                    // untouched.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (device.ImportEepromTable(dlg.FileName))
                        {
                            MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Wrong file format !" + Environment.NewLine +
                                            " - Check if file is not used by another process" + Environment.NewLine +
                                            " - Check CSV file format " + Environment.NewLine +
                                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                                            " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Each text box is written as constant index i. All boxes are converted first; if one
            // fails, the error is shown and nothing is sent.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // Every box must hold an integer in 0..65535; empty or non-numeric text also
                    // fails.
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // The position in saCalibrationVals is the constant index the device receives, so
                // reordering that array changes which constant each box writes.
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Sends no values itself; the device stores the constants it currently holds into
            // EEPROM.
            device.WriteCalibrationConstToEeprom();
        }

        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Writes each entry's own default under the same index as Write All uses; the text
                // boxes are neither read nor refreshed here.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }
    }
}
