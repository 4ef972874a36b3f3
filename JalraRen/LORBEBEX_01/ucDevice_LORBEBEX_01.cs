/*
 * Code-behind for a WPF device panel. It relays button clicks to the shared `device` object for
 * reading info, logging, firmware upload and calibration, and reacts to property changes by
 * switching the upload button and the switch-master button. Upload and calibration actions first
 * stop communication on every device in DeviceManager.DevList, reset the serial transmit buffer,
 * wait 100 ms and then re-enable only this panel's device before sending. Hex files are parsed in
 * the browse handlers and stored as device.Bootloader or device.BootloaderPowerModule. The upload
 * handlers then use whatever instance the device holds. Calibration targets modules 1 to 3 and the
 * DSP, which is passed as module index 4.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Timers;	
using System.Windows.Threading;
using GardeRex_API;
using ZennoTec;
using Microsoft.Win32;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX_01.xaml
    /// </summary>
    /// 
    #region ucDevice

    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        #region Routes

        /// <summary>
        /// Reacts only to the two property names tested below and ignores any other name. The two
        /// branches may be triggered by different senders, so a change to one property never
        /// touches the other button.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {             
            // change information when device address is changed
            if (e.PropertyName == "bDevAddr")
            {
                // Address changes are expected from a Device_LORBEBEX_01 sender, while status words
                // come from a BindingData sender. Each branch casts to its own type.
                Device_LORBEBEX_01 dev_tmp = sender as Device_LORBEBEX_01;
                // The switch-master button is re-evaluated from the new address only. Upload
                // button state is left as it was.
                returnSetMasterVisibilityState(dev_tmp.bDevAddr);
            }

            // change settings of upload enabled button
            if (e.PropertyName == "uiaStatusWords4")
            {
                // The sender supplies bit 15, while the zero check inside
                // returnSetUploadEnabledButtonState reads device.DevReadBackData. Both reads
                // should refer to the same data object for the result to be consistent.
                BindingData dev_tmp = sender as BindingData;
                try
                {
                    // Shifting right by 15 moves bit 15 to the lowest position. For example,
                    // 0x8001 yields 1 (master) and 0x7FFF yields 0. Any exception, such as one
                    // from an empty array, is discarded and the button keeps its previous state.
                    returnSetUploadEnabledButtonState((int)((dev_tmp.uiaStatusWords4[0] >> 15)));
                }
                catch { }
            }
        }

        /// <summary>
        /// Chooses one of three states. A zero first status word disables upload and shows the
        /// connection notice. A nonzero word with iIsMaster equal to 1 disables upload and shows
        /// the slave-only notice. Anything else enables upload and hides the notice. Always returns
        /// true.
        /// </summary>
        bool returnSetUploadEnabledButtonState(int iIsMaster)
        {
            if (device.DevReadBackData.uiaStatusWords4[0] == 0)
            {
                
                tabUploadNotice.Text = "Data cannot be loaded please chcek if device is in state connected !";
                btnTabUploadUpload.IsEnabled = false;
                tabUploadNotice.Visibility = Visibility.Visible;
            }
            else
            {
                // The notice text is set in both non-zero cases, but it is only shown when the
                // device reports itself as master.
                tabUploadNotice.Text = "DSP Firmware can be only uploaded if device is set as Slave. For enabling  do set device with opposite address device as Master.";

                if (iIsMaster == 1 && device.DevReadBackData.uiaStatusWords4[0] != 0)
                {
                    btnTabUploadUpload.IsEnabled = false;
                    tabUploadNotice.Visibility = Visibility.Visible;
                }
                else
                {
                    btnTabUploadUpload.IsEnabled = true;
                    tabUploadNotice.Visibility = Visibility.Hidden;
                }
            }

            return true;
        }

        /// <summary>
        /// Hides the switch-master button for addresses 33 through 40 inclusive and shows it for
        /// every other address. For example, 33 and 40 hide it, while 32 and 41 show it. Always
        /// returns true.
        /// </summary>
        bool returnSetMasterVisibilityState(int iActualAddress)
        {
            if (iActualAddress > 32 && iActualAddress < 41)
            {
                btnTabMonitorSwitchMaster.Visibility = Visibility.Hidden;
            }
            else
            {
                btnTabMonitorSwitchMaster.Visibility = Visibility.Visible;
            }

            return true;
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on each elapse of a System.Timers timer and only ever paints the rectangle red.
            // Nothing shown here resets it to another colour.
            this.recTabDebugStatusBit0.Fill = System.Windows.Media.Brushes.Red;
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        private void btnTabInfoReadSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSerialNumber();
        }

        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Convert.ToByte throws for empty text, non-numeric text, or values outside 0..255.
            // Those exceptions are swallowed, so text such as "300" or a half-typed value leaves
            // the previous address in place.
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used so that a new file name can be chosen for the log, not just an
            // existing file.
            SaveFileDialog openFile = new SaveFileDialog();
            openFile.Title = "Open file";
            openFile.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            Nullable<bool> result = openFile.ShowDialog();
            // This text is appended before the result is checked, so it also appears when the
            // dialog is cancelled.
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (result == true)
            {
                try
                {
                    // File.Create creates the file or truncates an existing one to zero length.
                    // Close releases the handle so the device can open the file later when logging
                    // is enabled.
                    File.Create(openFile.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // A second existence check guards the case where creation returned without error
                // but no file is present. The path box is only filled once the file exists.
                if (!File.Exists(openFile.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                tbTabInfoLogFile.Text = openFile.FileName;                
            }           
        }

        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the toggle state. "Enable Log" means logging is off;
            // any other caption is treated as on and takes the disable branch.
            if ((string)btnTabInfoEnableLog.Content == "Enable Log")
            {
                // Logging can only start on a file that already exists, which is why the browse
                // handler creates it first.
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // While logging, the path box and browse button are disabled so the active log
                    // file cannot be changed underneath the device.
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                // Disabling passes the same path and format, then unlocks the path controls again.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabInfoSwitchToObbetix_Click(object sender, RoutedEventArgs e)
        {
            device.SwitchToObbetixProtocol();
        }

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = "Open file";
            openFile.Multiselect = false;
            openFile.CheckFileExists = true;
            openFile.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            Nullable<bool> result = openFile.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            // Broadcast mode is cleared before the file is handled. The test below then gates
            // parsing on that flag.
            device.bBroadCastEnabled = false;

            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    // A new bootloader is made for each selected file and replaces the earlier
                    // one only once the file parses. The upload and hold handlers use whatever
                    // instance device.Bootloader holds at that time.
                    Bootloader_LORBEBEX_01 bootloader = new Bootloader_LORBEBEX_01();
                    // The success text completes the "Opening file..." line written above.
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    string strInfoTmp;
                    // OpenHexFile reports success through its return value and gives back
                    // descriptive text through strInfoTmp. That text is appended to the log only
                    // on success.
                    if (bootloader.OpenHexFile(openFile.FileName, out strInfoTmp))
                    {
                        device.Bootloader = bootloader;
                        tbTabUploadBrowse.Text = openFile.FileName;
                        tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                        tbTabUploadStatusLog.AppendText(strInfoTmp);
                    }
                    else
                    {
                        tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                        // On a parse failure, device.Bootloader and the path box keep their
                        // earlier values.
                        MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is stopped or sent unless the user answers Yes.
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!",
                "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Every device's communication is stopped, and the static transmit buffer is reset
                // once per device. With an empty list, no reset happens.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_LORBEBEX_01.ResetTxBuffer();
                }

                // The 100 ms pause sits between stopping all devices and re-enabling this one.
                // Only this panel's device is restarted, so the other devices stay stopped.
                Thread.Sleep(100);
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // The bootloader receives the log box, progress bar and break button before
                    // starting, so it can report progress into this panel.
                    device.Bootloader.tbLog = tbTabUploadStatusLog;
                    device.Bootloader.pbarLog = pbarTabUploadProgress;
                    device.Bootloader.btnBreakUpload = btnBreakUpload;
                    // The target address is the device's current bDevAddr, which is the same value
                    // that drives the switch-master button visibility.
                    device.Bootloader.StartFWUpload(device.bDevAddr);
                }
            }
        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // BreakUpload is only called while broadcast mode is off. Afterwards the flag is
            // cleared in either case.
            if (!device.bBroadCastEnabled)
            {
                device.Bootloader.BreakUpload();
            }

            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadBrowsePowerModule_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = "Open file";
            openFile.Multiselect = false;
            openFile.CheckFileExists = true;
            openFile.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            Nullable<bool> result = openFile.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            // Same flow as the main browse handler, except the parsed file goes to the
            // power-module bootloader.
            device.bBroadCastEnabled = false;

            if (result == true)
            {
                if (!device.bBroadCastEnabled)
                {
                    // Power module uploads use a separate bootloader instance from the main
                    // controller one. It replaces the earlier one only once the file parses.
                    Bootloader_LORBEBEX_01_PowerModule bootloader = new Bootloader_LORBEBEX_01_PowerModule();
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("  " + openFile.FileName + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(Environment.NewLine);
                    tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                    string strInfoTmp;
                    {
                        if (bootloader.OpenHexFile(openFile.FileName, out strInfoTmp))
                        {
                            device.BootloaderPowerModule = bootloader;
                            // CAN_Master keeps its own reference. It is reassigned each time a new
                            // file is loaded so both point to the same instance.
                            CAN_Master.bootloader = device.BootloaderPowerModule;
                            tbTabUploadBrowsePowerModule.Text = openFile.FileName;
                            tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                            tbTabUploadStatusLog.AppendText(strInfoTmp);
                        }
                        else
                        {
                            // A failed parse leaves both device.BootloaderPowerModule and
                            // CAN_Master.bootloader on their earlier instance.
                            tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                            MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }
        }

        private void btnTabUploadUploadPowerModule_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All monitor communication will be stopped!",
                "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_LORBEBEX_01.ResetTxBuffer();
                }

                Thread.Sleep(100);
                device.EnableCommunication();

                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // The power-module bootloader gets the log box and progress bar but no break
                    // button, unlike the main bootloader.
                    device.BootloaderPowerModule.tb_log = tbTabUploadStatusLog;
                    device.BootloaderPowerModule.pbar_log = pbarTabUploadProgress;
                    // The power-module target address is looked up from the text of the selected
                    // combo item. It is passed along with the device's own address.
                    device.BootloaderPowerModule.StartFWUpload(device.bDevAddr, device.GetUploadPowerModuleAddr(cbTabUploadPowerModule.SelectedItem.ToString()));
                }
            }
        }

        private void btnBreakUploadPowerModule_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the upload button, this handler asks for no confirmation. It replaces
        /// device.Bootloader with a new instance that has opened no hex file, so a previously
        /// browsed file is no longer held by the device.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_LORBEBEX_01.ResetTxBuffer();
            }

            Thread.Sleep(100);
            device.EnableCommunication();

            device.Bootloader = new Bootloader_LORBEBEX_01();
            device.bBroadCastEnabled = false;
            device.Bootloader.tbLog = tbTabUploadStatusLog;
            device.Bootloader.pbarLog = pbarTabUploadProgress;
            device.Bootloader.btnBreakUpload = btnBreakUpload;
            device.Bootloader.StartFWUpload(device.bDevAddr);
        }

        private void btnTabCalibrationModule1ReadData_Click(object sender, RoutedEventArgs e)
        {
            // Module index 1 here, 2 and 3 in the following groups, and 4 for the DSP. Every read,
            // default write and EEPROM write first runs StopAllCommunication.
            StopAllCommunication();

            device.ReadAllCalibrationData(1);
        }

        private void btnTabCalibrationModule1WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstDefault(1);
        }

        private void btnTabCalibrationModule1WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstToEeprom(1);
        }

        private void btnTabCalibrationModule1WriteAll_Click(object sender, RoutedEventArgs e)
        {
            UInt16[] uiaVals;
            // All boxes are parsed before communication is stopped. An invalid entry therefore
            // leaves the other devices running and writes nothing.
            if (!GetCalibrationValues(saCalibrationValsModule1, out uiaVals))
                return;
            StopAllCommunication();

            // Text box i is written as constant index i, so the array order must match the
            // constant order.
            for (int i = 0; i < saCalibrationValsModule1.Length; i++)
                device.WriteCalibrationConst((UInt16)i, uiaVals[i], 1);
        }

        private void btnTabCalibrationModule2ReadData_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.ReadAllCalibrationData(2);
        }

        private void btnTabCalibrationModule2WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstToEeprom(2);
        }

        private void btnTabCalibrationModule2WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstDefault(2);
        }

        private void btnTabCalibrationModule2WriteAll_Click(object sender, RoutedEventArgs e)
        {
            UInt16[] uiaVals;
            // Same as module 1: box i is written as constant i of module 2.
            if (!GetCalibrationValues(saCalibrationValsModule2, out uiaVals))
                return;
            StopAllCommunication();

            for (int i = 0; i < saCalibrationValsModule2.Length; i++)
                device.WriteCalibrationConst((UInt16)i, uiaVals[i], 2);
        }

        private void btnTabCalibrationModule3ReadData_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.ReadAllCalibrationData(3);
        }

        private void btnTabCalibrationModule3WriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstToEeprom(3);
        }

        private void btnTabCalibrationModule3WriteDefault_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstDefault(3);
        }

        private void btnTabCalibrationModule3WriteAll_Click(object sender, RoutedEventArgs e)
        {
            UInt16[] uiaVals;
            // Same as module 1: box i is written as constant i of module 3.
            if (!GetCalibrationValues(saCalibrationValsModule3, out uiaVals))
                return;
            StopAllCommunication();

            for (int i = 0; i < saCalibrationValsModule3.Length; i++)
                device.WriteCalibrationConst((UInt16)i, uiaVals[i], 3);
        }

        private void btnTabCalibrationDspReadData_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.ReadAllCalibrationData(4);
        }

        private void btnTabCalibrationDspWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstToEeprom(4);
        }

        private void btnTabCalibrationDspWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.WriteCalibrationConstDefault(4);
        }

        private void btnTabCalibrationDspWriteAll_Click(object sender, RoutedEventArgs e)
        {
            UInt16[] uiaVals;
            // All DSP boxes are validated before any stop or write happens.
            if (!GetCalibrationValues(saCalibrationValsDsp, out uiaVals))
                return;
            StopAllCommunication();

            for (int i = 0; i < saCalibrationValsDsp.Length; i++)
            {
                // Each DSP value is written to two consecutive constant indices. For i = 0, value
                // 0 goes to indices 5 and 6. For i = 1, value 1 goes to 6 and 7, so index 6 ends
                // up holding the later value.
                device.WriteCalibrationConst((UInt16)((UInt16)i+5), uiaVals[i], 4);
                device.WriteCalibrationConst((UInt16)((UInt16)i+6), uiaVals[i], 4);
            }

            // A rejected serial number string only shows a message. The production date and output
            // voltage writes below still run.
            if (!device.WriteSerialNumber(tbTabCalibrationDspSerialNumber.Text))
            {
                MessageBox.Show("Incorrect serial number string. " + Environment.NewLine + "8 chars JobID, 5 chars Unit Number"
                            , "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Reuses the production-date click handler, passing this handler's sender and
            // arguments.
            btnTabCalibrationDspWriteProductionDate_Click(sender, e);

            // calibDataPreparation is called once per output. Each call supplies only the element
            // for its own output: 0, 1 and 2.
            device.voutOneSet(calibDataPreparation()[0]);
            device.voutTwoSet(calibDataPreparation()[1]);
            device.voutThreeSet(calibDataPreparation()[2]);
        }

        /// <summary>
        /// Parses every value box before anything is written, so an empty, non-numeric or
        /// out-of-range box (outside 0..65535) writes no constant at all.
        /// </summary>
        private bool GetCalibrationValues(CalibrationVal[] saVals, out UInt16[] uiaVals)
        {
            uiaVals = new UInt16[saVals.Length];
            for (int i = 0; i < saVals.Length; i++)
            {
                // TryParse writes straight into slot i. On the first bad box the method returns
                // false, leaving later slots at zero, and the caller discards the array.
                if (!UInt16.TryParse(saVals[i].tbValue.Text, out uiaVals[i]))
                {
                    MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses one text box and writes a single constant. Text that is empty, non-numeric,
        /// negative or above 65535 shows one message and sends nothing.
        /// </summary>
        private void WriteCalibVal(UInt16 uiIdx, string sText, byte bModuleIdx)
        {
            UInt16 uiVal;
            if (!UInt16.TryParse(sText, out uiVal))
            {
                MessageBox.Show("Incorrect calibration value.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            device.WriteCalibrationConst(uiIdx, uiVal, bModuleIdx);
        }

        /// <summary>
        /// Shared pre-step for calibration actions. It leaves every other device in
        /// DeviceManager.DevList stopped and re-enables only this panel's device after a 100 ms
        /// pause.
        /// </summary>
        private void StopAllCommunication()
        {
            for (int i=0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_LORBEBEX_01.ResetTxBuffer();
            }

            Thread.Sleep(100);
            device.EnableCommunication();
        }

        private void btnTabCalibrationModule1EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            // Calibration mode is switched per module index, 1 to 3 or 4 for the DSP. Each switch
            // first stops all communication.
            StopAllCommunication();

            device.EnableCalibrationMode(1, true);
        }

        private void btnTabCalibrationModule2EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(2, true);
        }

        private void btnTabCalibrationModule3EnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(3, true);
        }

        private void btnTabCalibrationDspEnableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(4, true);
        }

        private void btnTabCalibrationModule1DisableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            // Passing false turns calibration mode off for the same module index.
            StopAllCommunication();

            device.EnableCalibrationMode(1, false);
        }

        private void btnTabCalibrationModule2DisableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(2, false);
        }

        private void btnTabCalibrationModule3DisableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(3, false);
        }

        private void btnTabCalibrationDspDisableCalibMode_Click(object sender, RoutedEventArgs e)
        {
            StopAllCommunication();

            device.EnableCalibrationMode(4, false);
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Single-constant writes do not stop other devices' communication, unlike the bulk
        /// handlers. Text that is not a number from 0 to 65535 shows a message and is not written.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            // Module 1 box n is written as constant index n, for n from 0 to 15.
            WriteCalibVal(0, tbTabCalibrationModule1CalibVal0.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(1, tbTabCalibrationModule1CalibVal1.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(2, tbTabCalibrationModule1CalibVal2.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(3, tbTabCalibrationModule1CalibVal3.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(4, tbTabCalibrationModule1CalibVal4.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(5, tbTabCalibrationModule1CalibVal5.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationModule1CalibVal6.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(7, tbTabCalibrationModule1CalibVal7.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(8, tbTabCalibrationModule1CalibVal8.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(9, tbTabCalibrationModule1CalibVal9.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(10, tbTabCalibrationModule1CalibVal10.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(11, tbTabCalibrationModule1CalibVal11.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(12, tbTabCalibrationModule1CalibVal12.Text, 1);
        }
        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(13, tbTabCalibrationModule1CalibVal13.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(14, tbTabCalibrationModule1CalibVal14.Text, 1);
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(15, tbTabCalibrationModule1CalibVal15.Text, 1);
        }

        private void btnTabCalibrationModule2WriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            // Module 2 uses the same layout: box n is written as constant n with module index 2.
            WriteCalibVal(0, tbTabCalibrationModule2CalibVal0.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(1, tbTabCalibrationModule2CalibVal1.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(2, tbTabCalibrationModule2CalibVal2.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(3, tbTabCalibrationModule2CalibVal3.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(4, tbTabCalibrationModule2CalibVal4.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(5, tbTabCalibrationModule2CalibVal5.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationModule2CalibVal6.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(7, tbTabCalibrationModule2CalibVal7.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(8, tbTabCalibrationModule2CalibVal8.Text, 2);
        }
        
        private void btnTabCalibrationModule2WriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(9, tbTabCalibrationModule2CalibVal9.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(10, tbTabCalibrationModule2CalibVal10.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(11, tbTabCalibrationModule2CalibVal11.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(12, tbTabCalibrationModule2CalibVal12.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(13, tbTabCalibrationModule2CalibVal13.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(14, tbTabCalibrationModule2CalibVal14.Text, 2);
        }

        private void btnTabCalibrationModule2WriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(15, tbTabCalibrationModule2CalibVal15.Text, 2);
        }

        private void btnTabCalibrationModule3WriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            // Module 3 uses the same layout: box n is written as constant n with module index 3.
            WriteCalibVal(0, tbTabCalibrationModule3CalibVal0.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(1, tbTabCalibrationModule3CalibVal1.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(2, tbTabCalibrationModule3CalibVal2.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(3, tbTabCalibrationModule3CalibVal3.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(4, tbTabCalibrationModule3CalibVal4.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(5, tbTabCalibrationModule3CalibVal5.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationModule3CalibVal6.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(7, tbTabCalibrationModule3CalibVal7.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(8, tbTabCalibrationModule3CalibVal8.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(9, tbTabCalibrationModule3CalibVal9.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(10, tbTabCalibrationModule3CalibVal10.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(11, tbTabCalibrationModule3CalibVal11.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(12, tbTabCalibrationModule3CalibVal12.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(13, tbTabCalibrationModule3CalibVal13.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(14, tbTabCalibrationModule3CalibVal14.Text, 3);
        }

        private void btnTabCalibrationModule3WriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(15, tbTabCalibrationModule3CalibVal15.Text, 3);
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the device EEPROM directly, without stopping other devices' communication
            // first.
            device.ClearEeprom();
        }

        private void btnTabCalibrationDspWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            // The DSP single writes use constant indices 5 and 6 with module index 4, the same
            // indices the bulk DSP write starts from.
            WriteCalibVal(5, tbTabCalibrationDspCalibVal5.Text, 4);
        }

        private void btnTabCalibrationDspWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationDspCalibVal6.Text, 4);
        }
        #endregion

    }
    #endregion
}
