/*
 * Handles the button, text box and timer events of a device panel and forwards each action to the
 * shared device object, with little logic of its own beyond input checks and UI state. The info
 * tab reads the firmware revision and serial number, sets the address, and creates, enables and
 * disables a CSV log file. The upload tab parses a hex file into a bootloader object stored on the
 * device, then stops communication on every entry of DeviceManager.DevList, resets the serial
 * transmit buffer, re-enables this device and starts the upload. Browse must run before Upload,
 * because Upload uses whatever bootloader Browse installed. The calibration tab reads, writes,
 * defaults and stores to EEPROM the constants of modules 1 to 3 and of the DSP block, numbered 4,
 * either all at once from arrays of value boxes or one constant per button.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Threading;
using System.Drawing;


namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for uc_Device_LORBEBEX_01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs on each elapsed interval of a System.Timers timer, using the standard
        /// ElapsedEventArgs signature. Nothing in this handler sets the fill back, so after the
        /// first tick the indicator stays red until something else repaints it.
        /// </summary>
        void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This only sets the status indicator to red. Since System.Timers raises Elapsed on a
            // pool thread, touching the WPF control here requires the timer to marshal to the UI
            // thread, for example through a SynchronizingObject.
            recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;

        }

        #region "info tab click events"
        /// <summary>
        /// Forwards the request to the device and returns at once. No result is read here, so
        /// whatever the request produces is shown outside this handler.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Same shape as the firmware revision button: one forwarding call, with no result read and
        /// no UI state changed here.
        /// </summary>
        private void btnTabInfoReadSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSerialNumber();
        }

        /// <summary>
        /// Fires on every keystroke, so typing "125" applies the addresses 1, 12 and 125 in turn.
        /// Deleting back to an empty box keeps 1, the last value that parsed.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Convert.ToByte throws FormatException for text such as "ab" or an empty box, and
            // OverflowException for "256". The empty catch swallows both.
            try
            {
                // The address must parse as a byte (0 to 255). Any other text, including an empty
                // box while the user is typing, is ignored, and the last valid address is kept.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }

        /// <summary>
        /// Lets the user choose a log file path, creates the file so the path is known to be
        /// writable, and stores it in tbTabInfoLogFile, which the Enable Log handler reads later.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // This is the Microsoft.Win32 dialog, whose ShowDialog returns a nullable bool rather
            // than a Forms DialogResult, hence the comparison with true below.
            SaveFileDialog l_DlgSave = new SaveFileDialog();
            l_DlgSave.Title = "Open file";
            // The filter only affects the dialog. EnableLog is always called with "CSV" later,
            // even when the chosen name ends in .xlsx.
            l_DlgSave.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            // Show save file dialog box
            Nullable<bool> result = l_DlgSave.ShowDialog();
            //adding to log
            tbTabUploadStatusLog.AppendText("Opening file...");
            // Cancelling or closing the dialog gives false or null, so nothing is created and the
            // stored path stays as it was. "Opening file..." has already been appended to the
            // upload log in either case.
            if (result == true)
            {
                // The file is created empty, or truncated if it already exists, and then closed at
                // once. This confirms the path is writable before it is used as the log target.
                try
                {
                    // File.Create returns an open FileStream. Closing it at once releases the
                    // handle, so this process does not keep the new file locked.
                    File.Create(l_DlgSave.FileName).Close();
                }
                catch
                {
                    // Any exception from File.Create, for example a folder without write access,
                    // ends here, and the previous log path is left in the box.
                    System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Selecting an existing file here empties it, because File.Create overwrites it.
                if (!File.Exists(l_DlgSave.FileName))
                {
                    // This second check covers a create that returned without error but left no
                    // file at the chosen path.
                    System.Windows.MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Only a path that exists at this point is stored. The Enable Log handler
                    // checks existence again before it uses the path.
                    tbTabInfoLogFile.Text = l_DlgSave.FileName;
                }
                
            }

        }

        /// <summary>
        /// The enable branch locks the path box and Browse button, and the disable branch unlocks
        /// them. The two branches must stay mirror images, or the controls end up locked while
        /// logging is off.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption serves as the on/off state. Renaming "Enable Log" in the XAML or
            // here would break the toggle.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging starts only for an existing file, which is normally the one created by
                // the Browse handler.
                if (System.IO.File.Exists(tbTabInfoLogFile.Text))
                {
                    // EnableLog receives the path and the fixed format string "CSV". The caption
                    // and locks change right after the call, and nothing the call might report is
                    // inspected.
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    // Changing the caption is what sends the next click down the disable branch.
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // The file path and Browse button stay locked while logging, so the target
                    // cannot change under an open log.
                    tbTabInfoLogFile.IsEnabled = false;
                    // The tooltip follows the caption, so hovering shows what the next click will
                    // do.
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    // A path edited by hand in the box, or a file deleted since Browse, lands
                    // here. The button stays in its Enable state and no device call is made.
                    System.Windows.MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // When disabling, the current path is passed again; it cannot have changed because
                // the box was locked.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                // The text must match the "Enable Log" literal tested at the top exactly, or the
                // next click would take the disable branch again.
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }

        }

        /// <summary>
        /// Forwards to the device without changing any panel state, so the panel itself shows no
        /// sign of the protocol switch.
        /// </summary>
        private void btnTabInfoSwitchToBel_Click(object sender, RoutedEventArgs e)
        {
            device.SwitchToBelProtocol();
        }
        #endregion

        #region "upload tab click events"

        /// <summary>
        /// Lets the user pick the controller hex file, parses it into a new Bootloader_LORBEBEX_01,
        /// and on success installs it as device.Bootloader for the Upload handler to use.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Filled by OpenHexFile. Its text reaches the log only when parsing succeeds.
            string l_sMessage;


            // Multiselect is off, so FileName holds exactly one path after OK.
            OpenFileDialog l_DlgOpenFile = new OpenFileDialog();
            l_DlgOpenFile.Title = "Open file";
            l_DlgOpenFile.Multiselect = false;
            // The dialog refuses names of files that do not exist, so the parser is only given
            // paths the user could actually select.
            l_DlgOpenFile.CheckFileExists = true;
            l_DlgOpenFile.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // Show open file dialog box
            Nullable<bool> result = l_DlgOpenFile.ShowDialog();
            //adding to log
            tbTabUploadStatusLog.AppendText("Opening file...");

            // The upload path runs only when broadcast is off, so the flag is cleared before it is
            // checked.
            device.bBroadCastEnabled = false;

            // A cancelled dialog skips everything below, leaving the previous Bootloader and path
            // box unchanged.
            if (result == true)
            {

                if (!device.bBroadCastEnabled)
                {
                    // A new Bootloader replaces any earlier one only once the file parses. If it
                    // fails, the earlier instance stays in use.
                    Bootloader_LORBEBEX_01 l_Bootloader = new Bootloader_LORBEBEX_01();
                    // This first success message ends the "Opening file..." line. A second status
                    // follows the parse result, so the log shows two status lines per browse.
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + l_DlgOpenFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    // This text is left without a newline, so the parse success or failure text
                    // below lands on the same line.
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");


                    // Open document 
                    if (l_Bootloader.OpenHexFile(l_DlgOpenFile.FileName, out l_sMessage) == true)
                    {
                        // Assigned only after a successful parse, so a Bootloader installed by
                        // this handler always holds a parsed file.
                        device.Bootloader = l_Bootloader;
                        // The path box shows the file that device.Bootloader was built from.
                        tbTabUploadBrowse.Text = l_DlgOpenFile.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(l_sMessage);
                    }
                    else
                    {
                        // On failure the old path text and the old device.Bootloader remain, so a
                        // later Upload uses the previously loaded file, if there is one.
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        // The same message is shown for any false return from OpenHexFile,
                        // whatever the cause. The parser's message text is not displayed in this
                        // case.
                        System.Windows.MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// start firmware update for selected device
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the user answers Yes. No, or closing the box, returns without
            // touching communication or the bootloader.
            if (System.Windows.MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {

                // Every known device stops communicating, and the shared serial transmit buffer is
                // reset, before the bootloader starts. This keeps queued monitor traffic from
                // being sent during the upload.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {

                    // StopCommunication runs for every entry, including the device this panel
                    // controls. That device is turned back on just below with EnableCommunication.
                    DeviceManager.DevList[i].StopCommunication();
                    // ResetTxBuffer is static and is called once per device after each stop, so
                    // with three devices in the list it runs three times. With an empty list it
                    // does not run at all.
                    SerialCom_LORBEBEX_01.ResetTxBuffer();
                }

                // This gives the stopped devices a short pause before communication is re-enabled.
                // It blocks the UI thread for about 100 ms.
                Thread.Sleep(100);


                //start communication with selected device
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // The bootloader reports progress straight into these controls. They must be
                    // assigned before StartFWUpload, and the break button lets the user abort
                    // through BreakUpload.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    // Progress goes to pbarTabUploadProgress, the same bar the power module upload
                    // is given.
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    // This uses the Bootloader created and loaded by the Browse handler. If no hex
                    // file has been opened yet, no Bootloader instance exists for the upload.
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Clears only the displayed log text. The device, the bootloader and any log file are left
        /// as they are.
        /// </summary>
        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            // The bootloader writes into this same text box during an upload, so clearing it
            // mid-upload drops earlier lines but later lines still appear.
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// BreakUpload runs only while the broadcast flag is false, and every handler in this file
        /// sets that flag to false before uploading.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }
            else
            {
            }

            // The flag is cleared after a break whichever branch ran, which leaves it in the same
            // state the upload handlers set.
            device.bBroadCastEnabled = false;

        }

        /// <summary>
        /// Power module counterpart of the controller Browse handler. Unlike that handler, it
        /// installs the new bootloader on the device and on CAN_Master before parsing, not after.
        /// </summary>
        private void btnTabUploadBrowsePowerModule_Click(object sender, RoutedEventArgs e)
        {
            // Receives the parser's summary, which is appended to the log only on success.
            string l_sMessage;

            OpenFileDialog l_DlgOpenFile = new OpenFileDialog();
            l_DlgOpenFile.Title = "Open file";
            l_DlgOpenFile.Multiselect = false;
            l_DlgOpenFile.CheckFileExists = true;
            l_DlgOpenFile.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            // Show open file dialog box
            Nullable<bool> result = l_DlgOpenFile.ShowDialog();
            //adding to log
            tbTabUploadStatusLog.AppendText("Opening file...");

            device.bBroadCastEnabled = false;

            if (result == true)
            {

                if (!device.bBroadCastEnabled)
                {
                    // A new power module bootloader is created for each browse. CAN_Master is
                    // pointed at the same instance, presumably so CAN traffic during the upload
                    // reaches the object that holds the parsed hex file.
                    device.BootloaderPowerModule = new Bootloader_LORBEBEX_01_PowerModule();
                    // From here on the device and CAN_Master refer to the same object. After a
                    // failed parse below, both still refer to this new instance, and the previous
                    // power module bootloader is no longer referenced by either.
                    CAN_Master.bootloader = device.BootloaderPowerModule;

                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + l_DlgOpenFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");


                    // Open document 
                    if (device.BootloaderPowerModule.OpenHexFile(l_DlgOpenFile.FileName, out l_sMessage) == true)
                    {
                        // Only a successful parse updates the power module path box.
                        tbTabUploadBrowsePowerModule.Text = l_DlgOpenFile.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(l_sMessage);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        System.Windows.MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Runs the same confirm, stop, reset, pause and re-enable sequence as the controller
        /// upload, then starts the power module bootloader with the device address and a second
        /// address taken from the combo box selection.
        /// </summary>
        private void btnTabUploadUploadPowerModule_Click(object sender, RoutedEventArgs e)
        {
            // Everything below is gated on Yes, as in the controller upload.
            if (System.Windows.MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {

                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {

                    // Every listed device is stopped and the transmit buffer is reset after each
                    // one, exactly as in the controller upload.
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_LORBEBEX_01.ResetTxBuffer();
                }

                // The same blocking pause of about 100 ms on the UI thread before this device is
                // re-enabled.
                Thread.Sleep(100);

                //start communication with selected device
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // Unlike the controller bootloader, the power module bootloader is given no
                    // break button.
                    device.BootloaderPowerModule.tb_log = tbTabUploadStatusLog;
                    // Only the log box and progress bar are wired here. The controller bootloader
                    // also receives btnBreakUpload.
                    device.BootloaderPowerModule.pbar_log = pbarTabUploadProgress;
                    // The power module target is resolved from the combo box text, so an item must
                    // be selected there. If nothing is selected, SelectedItem is null and ToString
                    // throws.
                    device.BootloaderPowerModule.StartFWUpload(device.bDevAddr, device.GetUploadPowerModuleAddr(cbTabUploadPowerModule.SelectedItem.ToString()));
                }
                else
                {
                }
            }
        }
        private void btnBreakUploadPowerModule_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Unlike the Upload handler, this runs without confirmation and without a browsed file. It
        /// also replaces any Bootloader that Browse installed, so a later Upload uses this
        /// instance, which has no file loaded.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            // Stops every listed device and resets the transmit buffer once per device, as the
            // upload handlers do.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {

                DeviceManager.DevList[i].StopCommunication();
                SerialCom_LORBEBEX_01.ResetTxBuffer();
            }

            // Blocks the UI thread for about 100 ms before this device is re-enabled.
            Thread.Sleep(100);

            //start communication with selected device
            device.EnableCommunication();
            // A fresh Bootloader is created here without opening a hex file, and the upload is
            // started on it straight away. This handler repeats the stop, reset and re-enable
            // sequence but skips the confirmation dialog.
            device.Bootloader = new Bootloader_LORBEBEX_01();
            device.bBroadCastEnabled = false;

            device.Bootloader.tbLog = tbTabUploadStatusLog;
            device.Bootloader.pbarLog = pbarTabUploadProgress;
            device.Bootloader.btnBreakUpload = btnBreakUpload;
            // The log box, progress bar and break button are assigned before the start, so this
            // run reports progress and can be stopped through btnBreakUpload like a normal upload.
            device.Bootloader.StartFWUpload(device.bDevAddr);
        }

        #endregion

        #region "calibration tab events"
        //MODULE 1
        private void btnTabCalibrationModule1ReadData_Click(object sender, RoutedEventArgs e)
        {
            // Modules 1 to 3 are addressed as 1, 2 and 3; number 4 selects the DSP block.
            device.ReadAllCalibrationData(1);
        }

        /// <summary>
        /// Module 1 defaults. The module 2, module 3 and DSP handlers below make the same call with
        /// the numbers 2, 3 and 4.
        /// </summary>
        private void btnTabCalibrationModule1WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            // This writes the module's default constants. Pressing Read Data afterwards shows what
            // the module now holds.
            device.WriteCalibrationConstDefault(1);
        }

        private void btnTabCalibrationModule1WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // This stores the constants currently held by the module into EEPROM. Values written
            // with WriteCalibrationConst are only kept if this is called afterwards.
            device.WriteCalibrationConstToEeprom(1);
        }

        /// <summary>
        /// Writes every module 1 constant from the saCalibrationValsModule1 boxes. Element i of the
        /// array becomes constant index i, so the order of the array decides which constant each
        /// box sets.
        /// </summary>
        private void btnTabCalibrationModule1WriteAll_Click(object sender, RoutedEventArgs e)
        {
            // The buffer is sized from the box array, so adding or removing a box changes how many
            // constants are written without changing this code.
            ushort[] l_aValues = new ushort[saCalibrationValsModule1.Length];
            for (int i = 0; i < saCalibrationValsModule1.Length; i++)
            {
                // Every box is checked first. Empty, non-numeric or out-of-range text (for example
                // "70000" or "-1") stops the write before any constant is sent.
                if (!ushort.TryParse(saCalibrationValsModule1[i].tbValue.Text, out l_aValues[i]))
                {
                    // None of the earlier boxes have been sent either, since sending starts only
                    // in the second loop.
                    System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // With n boxes this makes n calls for indices 0 to n-1. For example, "100" in box 3 is
            // sent as value 100 for constant 3 of module 1.
            for (int i = 0; i < saCalibrationValsModule1.Length; i++)
            {
                // Constants are sent one at a time in index order.
                device.WriteCalibrationConst((ushort)i, l_aValues[i], 1);
            }

        }
        //MODULE 2
        private void btnTabCalibrationModule2ReadData_Click(object sender, RoutedEventArgs e)
        {
            // Same read as for module 1, with module number 2.
            device.ReadAllCalibrationData(2);
        }

        private void btnTabCalibrationModule2WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Stores module 2's current constants in EEPROM. Single writes and write-all for
            // module 2 go to the module only until this runs.
            device.WriteCalibrationConstToEeprom(2);
        }

        /// <summary>
        /// Writes module 2's default constants, as the module 1 handler does for module 1.
        /// </summary>
        private void btnTabCalibrationModule2WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstDefault(2);
        }

        /// <summary>
        /// Identical to the module 1 write-all, except that it reads saCalibrationValsModule2 and
        /// targets module 2. Indices again start at 0.
        /// </summary>
        private void btnTabCalibrationModule2WriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] l_aValues = new ushort[saCalibrationValsModule2.Length];
            for (int i = 0; i < saCalibrationValsModule2.Length; i++)
            {
                // All boxes are validated before any write, so one bad module 2 box blocks the
                // whole module 2 write.
                if (!ushort.TryParse(saCalibrationValsModule2[i].tbValue.Text, out l_aValues[i]))
                {
                    System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            for (int i = 0; i < saCalibrationValsModule2.Length; i++)
            {
                // Box i is sent as constant i of module 2.
                device.WriteCalibrationConst((ushort)i, l_aValues[i], 2);
            }

        }

        //MODULE 3
        private void btnTabCalibrationModule3ReadData_Click(object sender, RoutedEventArgs e)
        {
            // Module 3 read, with the same call shape as modules 1 and 2.
            device.ReadAllCalibrationData(3);
        }

        private void btnTabCalibrationModule3WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom(3);
        }

        private void btnTabCalibrationModule3WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstDefault(3);
        }

        /// <summary>
        /// Module 3 write-all. As for modules 1 and 2, indices start at 0.
        /// </summary>
        private void btnTabCalibrationModule3WriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] l_aValues = new ushort[saCalibrationValsModule3.Length];
            for (int i = 0; i < saCalibrationValsModule3.Length; i++)
            {
                // ushort.TryParse with its default style accepts leading and trailing spaces, so "
                // 12 " parses to 12. Signs other than "+0" and decimals such as "1.5" fail.
                if (!ushort.TryParse(saCalibrationValsModule3[i].tbValue.Text, out l_aValues[i]))
                {
                    System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            for (int i = 0; i < saCalibrationValsModule3.Length; i++)
            {
                // Box i is sent as constant i of module 3, so n boxes cover indices 0 to n-1.
                device.WriteCalibrationConst((ushort)i, l_aValues[i], 3);
            }

        }

        //DSP
        private void btnTabCalibrationDspReadData_Click(object sender, RoutedEventArgs e)
        {
            // The DSP block is addressed as module 4 for reading, as in every other DSP handler.
            device.ReadAllCalibrationData(4);
        }

        private void btnTabCalibrationDspWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            // Stores the DSP constants in EEPROM, including those written from index 5 upward by
            // the write-all and single-value handlers.
            device.WriteCalibrationConstToEeprom(4);
        }

        private void btnTabCalibrationDspWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstDefault(4);
        }

        /// <summary>
        /// Validates the DSP boxes, writes them as constants 5 upward, and then writes the serial
        /// number from its own box.
        /// </summary>
        private void btnTabCalibrationDspWriteAll_Click(object sender, RoutedEventArgs e)
        {
            ushort[] l_aValues = new ushort[saCalibrationValsDsp.Length];
            for (int i = 0; i < saCalibrationValsDsp.Length; i++)
            {
                // This all-or-nothing check covers the DSP value boxes only. The serial number box
                // is checked solely by WriteSerialNumber, after the constants have been sent.
                if (!ushort.TryParse(saCalibrationValsDsp[i].tbValue.Text, out l_aValues[i]))
                {
                    System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            for (int i = 0; i < saCalibrationValsDsp.Length; i++)
            {
                // The DSP block (module 4) writes its constants starting at index 5, so text box 0
                // goes to constant 5, box 1 to constant 6, and so on. This matches the
                // single-value DSP handlers, which write constants 5 and 6.
                device.WriteCalibrationConst((ushort)(i + 5), l_aValues[i], 4);
            }

            // The serial number is written only after every DSP constant has been sent, so a
            // rejected serial string leaves the constants already written. Only the serial string
            // is reported back to the user.
            if (device.WriteSerialNumber(tbTabCalibrationDspSerialNumber.Text) == false)
            {
                // The message gives the user the expected form, 8 characters of JobID and 5 of
                // unit number. The check itself happens inside WriteSerialNumber, and only its
                // false return is seen here.
                System.Windows.MessageBox.Show("Incorrect serial number string. " + Environment.NewLine + "8 chars JobID, 5 chars Unit Number", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule1EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            // The caption follows the state returned by EnableCalibrationMode: true means
            // calibration mode is now on, so the button offers to disable it.
            if (device.EnableCalibrationMode(1) == true)
            {
                btnTabCalibrationModule1EnableCalibMode.Content = "Disable Calib Mode";

            }
            else
            {
                // Any false return lands here, so the caption reads Enable Calib Mode whenever the
                // call reports the mode as off.
                btnTabCalibrationModule1EnableCalibMode.Content = "Enable Calib Mode";
            }

        }

        /// <summary>
        /// Module 2 toggle. The caption follows the returned state in the same way as for module 1.
        /// </summary>
        private void btnTabCalibrationModule2EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode(2) == true)
            {
                btnTabCalibrationModule2EnableCalibMode.Content = "Disable Calib Mode";

            }
            else
            {
                btnTabCalibrationModule2EnableCalibMode.Content = "Enable Calib Mode";
            }
        }

        /// <summary>
        /// Module 3 toggle, same pattern with module number 3.
        /// </summary>
        private void btnTabCalibrationModule3EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode(3) == true)
            {
                btnTabCalibrationModule3EnableCalibMode.Content = "Disable Calib Mode";

            }
            else
            {
                btnTabCalibrationModule3EnableCalibMode.Content = "Enable Calib Mode";
            }
        }

        /// <summary>
        /// DSP toggle, using module number 4 as the other DSP handlers do.
        /// </summary>
        private void btnTabCalibrationDspEnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            if (device.EnableCalibrationMode(4) == true)
            {
                btnTabCalibrationDspEnableCalibMode.Content = "Disable Calib Mode";

            }
            else
            {
                btnTabCalibrationDspEnableCalibMode.Content = "Enable Calib Mode";
            }
        }
        #region OLD Calibration Functions
        //OLD calibration functions
        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            // These are single-constant writes for module 1, using constant indices 0 to 15. Text
            // that is not a value in the 0 to 65535 range shows a message, and nothing is written.
            try
            {
                // Convert.ToUInt16 throws FormatException for non-numbers and OverflowException
                // outside 0 to 65535, for example for "65536". The catch also takes any exception
                // raised inside WriteCalibrationConst and shows the same value message for it.
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationModule1CalibVal0.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Each handler that follows repeats this pattern and differs only in the constant index
        /// and the text box it reads.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationModule1CalibVal1.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationModule1CalibVal2.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationModule1CalibVal3.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationModule1CalibVal4.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Module 1 constant 5 is a different target from DSP constant 5, because the last
                // argument differs (1 against 4).
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationModule1CalibVal5.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 6 here is the same index that element 6 of the module 1 write-all array
                // writes.
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationModule1CalibVal6.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationModule1CalibVal7.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationModule1CalibVal8.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationModule1CalibVal9.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationModule1CalibVal10.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationModule1CalibVal11.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationModule1CalibVal12.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationModule1CalibVal13.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationModule1CalibVal14.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 15 is the highest module 1 constant reachable through these single-value
                // buttons.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationModule1CalibVal15.Text), 1);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }




        /// <summary>
        /// Module 2 single-constant handlers: the same pattern as module 1, but reading the Module2
        /// text boxes and passing module number 2, with indices again 0 to 15.
        /// </summary>
        private void btnTabCalibrationModule2WriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationModule2CalibVal0.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationModule2CalibVal1.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationModule2CalibVal2.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationModule2CalibVal3.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationModule2CalibVal4.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Module 2 constant 5 is separate from module 1 constant 5. Only the final
                // argument tells them apart.
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationModule2CalibVal5.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationModule2CalibVal6.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationModule2CalibVal7.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationModule2CalibVal8.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationModule2CalibVal9.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationModule2CalibVal10.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationModule2CalibVal11.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationModule2CalibVal12.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationModule2CalibVal13.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationModule2CalibVal14.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule2WriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The highest module 2 index reachable through these buttons. As with the other
                // single writes, the value is kept only after the EEPROM store for module 2.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationModule2CalibVal15.Text), 2);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Module 3 single-constant handlers: the same pattern again, with the Module3 text boxes
        /// and module number 3.
        /// </summary>
        private void btnTabCalibrationModule3WriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationModule3CalibVal0.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationModule3CalibVal1.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationModule3CalibVal2.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationModule3CalibVal3.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationModule3CalibVal4.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationModule3CalibVal5.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationModule3CalibVal6.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationModule3CalibVal7.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationModule3CalibVal8.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationModule3CalibVal9.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationModule3CalibVal10.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationModule3CalibVal11.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationModule3CalibVal12.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationModule3CalibVal13.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationModule3CalibVal14.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabCalibrationModule3WriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The last of the module 3 handlers. Like the others, it writes to the module only
                // and leaves storing to the Module 3 EEPROM button.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationModule3CalibVal15.Text), 3);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // This clears the device EEPROM through the device layer. Calibration constants stored
            // earlier with WriteCalibrationConstToEeprom are stored there as well.
            device.ClearEeprom();
        }

        private void btnTabCalibrationDspWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            // A single DSP constant is written at index 5, which is the same slot that DSP text
            // box 0 fills in the write-all handler.
            try
            {
                // The value is converted before the call, so an invalid entry is caught here and
                // never reaches the device.
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationDspCalibVal5.Text), 4);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Constant 6 of the DSP block, the slot that DSP text box 1 fills in the write-all handler
        /// (1 + 5 = 6).
        /// </summary>
        private void btnTabCalibrationDspWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationDspCalibVal6.Text), 4);
            }
            catch
            {
                System.Windows.MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion
    }
}
