/*
 * Code-behind for one device's control panel, split by tab. It turns button, checkbox and
 * combo-box events into calls on the shared `device` object and copies results back into other
 * controls. The broadcast flag `device.bBroadCastEnabled` is shared state: Monitor Read and the
 * Broadcast checkbox change it, and Browse, Upload and Break read it to pick between the
 * single-unit and broadcast bootloaders. Browse must run before Upload, because Upload only hands
 * UI controls to the bootloader that Browse created. The chart handlers keep each chart's axis
 * range and the device's series length in step through the `uiChartNAxisXRange` fields.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalraRen.Bootloader;

namespace JalraRen.LORVOVEL
{
	/// <summary>
	/// Interaction logic for ucDevice_LORVOVEL.xaml
	/// </summary>
	public partial class ucDevice_LORVOVEL : System.Windows.Controls.UserControl
	{
		private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The elapsed event of `System.Timers` runs on a pool thread, so the fill change is
			// posted to the dispatcher. Nothing here sets the fill back to another colour.
			Dispatcher.BeginInvoke(new Action(() => recTabDebugStatusBit0.Fill=System.Windows.Media.Brushes.Red));
		}

		#region tabInfo Tab

		private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
		{
			if(System.Windows.MessageBox.Show("Are you sure you want to reset address.","Upload",MessageBoxButton.YesNo,MessageBoxImage.Warning)==MessageBoxResult.Yes)
			{
				device.ResetAddress();
			}
		}

		private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// `Convert.ToUInt16` throws on empty, non-numeric or out-of-range text, so the
				// catch below covers typing errors as well as device failures. Setting
				// `tbtabInfoAddr.Text` also fires its TextChanged handler. The upload list is then
				// replaced by this one address.
				device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
				tbtabInfoAddr.Text=tbtabInfoNewAddr.Text;
				lbTabUploadAddresses.Items.Clear();
				lbTabUploadAddresses.Items.Add(tbtabInfoAddr.Text);
			}
			catch
			{
				System.Windows.MessageBox.Show("Insert new address, please!","Address",MessageBoxButton.OK,MessageBoxImage.Warning);
			}

		}

		private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
		{
			device.ReadFWrevision();
		}

		private void tbtabInfoAddr_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			try
			{
				// This runs on every keystroke, including partial or empty text. `Convert.ToByte`
				// rejects anything above 255, so an address such as "300" gets past `SetAddress`
				// but is dropped here without any message.
				device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
			}
			catch
			{
				
			}
		}

		private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.SaveFileDialog dialog=new Microsoft.Win32.SaveFileDialog();

			dialog.Title="Open file";
			dialog.Filter="CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

			Nullable<bool> result=dialog.ShowDialog();
			// The log line is written even when the dialog is cancelled.
			tbTabUploadStatusLog.AppendText("Opening file...");

			if(result==true)
			{
				try
				{
					// The file is created empty and closed at once. An existing file with the same
					// name is truncated. The check below then confirms it exists before its path
					// is accepted.
					File.Create(dialog.FileName).Close();
				}
				catch
				{
					System.Windows.MessageBox.Show("Cannot create log file !","Error",MessageBoxButton.OK,MessageBoxImage.Warning);
					return;
				}
				if(!File.Exists(dialog.FileName))
				{
					System.Windows.MessageBox.Show("Cannot create log file !","Error",MessageBoxButton.OK,MessageBoxImage.Warning);
				}
				else
				{
					tbTabInfoLogFile.Text=dialog.FileName;
				}
			}
		}

		private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
		{
			// The button's caption is the only on/off state. The logging path and the Browse
			// button are locked while logging is on, so the file cannot change under an active
			// log.
			if((string)btnTabInfoEnableLog.Content=="Enable Log")
			{
				// Only a file that already exists can be logged to, so Browse, which creates the
				// file, normally comes first.
				if(File.Exists(tbTabInfoLogFile.Text))
				{
					device.EnableLog(true,tbTabInfoLogFile.Text,"CSV");
					btnTabInfoEnableLog.Content="Disable Log";
					tbTabInfoLogFile.IsEnabled=false;
					btnTabInfoEnableLog.ToolTip="Disable Log To File";
					lTabInfoLogEnabled.Content="Logging enabled...";
					btnTabInfoLogFileBrowse.IsEnabled=false;
				}
				else
				{
					System.Windows.MessageBox.Show("Log File does not exist !","Error",MessageBoxButton.OK,MessageBoxImage.Warning);
				}
			}
			else
			{
				device.EnableLog(false,tbTabInfoLogFile.Text,"CSV");
				btnTabInfoEnableLog.Content="Enable Log";
				tbTabInfoLogFile.IsEnabled=true;
				btnTabInfoEnableLog.ToolTip="Enable Log To File";
				lTabInfoLogEnabled.Content="Logging disabled...";
				btnTabInfoLogFileBrowse.IsEnabled=true;
			}
		}
		#endregion

		#region tabMonitor Tab
		private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
		{
			// Monitor reading clears the broadcast flag that the Upload tab relies on. It then
			// turns the serial link on before readback starts.
			device.bBroadCastEnabled=false;
			SerialCom_LORVOVEL.EnableSerialCom(true);

			ReadBackEnable();
		}



		private void cbTabMonitorReadInterval_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				// Numeric entries parse and set the interval directly. Non-numeric entries throw
				// and are handled in the catch. The series lengths are then set again with each
				// chart's current range.
				device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
				cbTabDebugReadInterval.SelectedItem=cbTabMonitorReadInterval.SelectedItem;

				device.SetSeriesLength(1,uiChart1AxisXRange);
				device.SetSeriesLength(2,uiChart2AxisXRange);
				device.SetSeriesLength(3,uiChart3AxisXRange);

				tbTabMonitorCustomReadInterval.IsEnabled=false;
			}
			catch
			{
				// A non-numeric choice is matched against the first and last entries of
				// `sReadIntervals`. The first sets the interval to 0 and keeps the custom box
				// disabled. The last also sets 0 but enables the custom box for a typed value. Any
				// other non-numeric text changes nothing.
				if(cbTabMonitorReadInterval.SelectedItem.ToString()==device.sReadIntervals[0])
				{
					device.SetMonitorReadInterval(0);
					tbTabMonitorCustomReadInterval.IsEnabled=false;
				}
                else if(cbTabMonitorReadInterval.SelectedItem.ToString()==device.sReadIntervals[device.sReadIntervals.Length-1])
				{
				    device.SetMonitorReadInterval(0);
					tbTabMonitorCustomReadInterval.IsEnabled=true;
				}
			}

			// The Debug tab's interval combo follows this one on both the numeric and non-numeric
			// paths.
			cbTabDebugReadInterval.SelectedItem=cbTabMonitorReadInterval.SelectedItem;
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
			if(System.Windows.MessageBox.Show("Are you sure you want to clear errors in all connected devices?","Clear Errors",MessageBoxButton.YesNo,MessageBoxImage.Question)==MessageBoxResult.Yes)
			{
				device.ClearErrors();
			}
		}

		public void UpdateControlWordBtns(UInt16 uiControlWord)
		{
		}


		private void cbTabMonitorEnable2ndComPort_Checked(object sender, RoutedEventArgs e)
		{
			if(cbTabMonitorEnable2ndComPort.IsChecked.Value)
			{
				cbTabMonitor2ndCOM.IsEnabled=true;
				// The old binding is cleared before the port list is read again, so ports added
				// since the last check appear.
				if(cbTabMonitor2ndCOM.Items.Count>0)
					cbTabMonitor2ndCOM.DataContext=null;
				// The list is filled from `COMport`, the main port object, and the first port is
				// preselected when any exist.
				cbTabMonitor2ndCOM.ItemsSource=COMport.GetPortNames;
				if(cbTabMonitor2ndCOM.Items.Count>0)cbTabMonitor2ndCOM.SelectedIndex=0;
				device.bEnable2ndCOM=true;
				btnTabMonitoConnect2ndCOM.IsEnabled=true;
			}
		}



		private void btnTabMonitoConnect2ndCOM_Click(object sender, RoutedEventArgs e)
		{
			if(!COMport2.Connected)
			{
				// The second port takes its name from the combo text and always uses the main
				// port's baud rate. The caption changes to "Disconnect" only when `connect`
				// reports success.
				COMport2.PortName=cbTabMonitor2ndCOM.Text;
				COMport2.BaudRate=COMport.BaudRate;
				if(COMport2.connect())
				{
					btnTabMonitoConnect2ndCOM.Content="Disconnect";
				}
			}
			else
			{
				btnTabMonitoConnect2ndCOM.Content="Connect";
				COMport2.disconnect();
			}
		}

		private void cbTabMonitorEnable2ndComPort_Unchecked(object sender, RoutedEventArgs e)
		{
			if(!cbTabMonitorEnable2ndComPort.IsChecked.Value)
			{
				cbTabMonitor2ndCOM.IsEnabled=false;
				device.bEnable2ndCOM=false;
				btnTabMonitoConnect2ndCOM.IsEnabled=false;
				// Unchecking the box also closes an open second port, so it does not stay
				// connected while its controls are disabled.
				if(COMport2.Connected)
				{
					btnTabMonitoConnect2ndCOM.Content="Connect";
					COMport2.disconnect();
				}
			}
		}

		private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
		{
			// The settings are written to EEPROM only after the user confirms.
			if(System.Windows.MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?"+Environment.NewLine+"Next device start-up will follow this settings.",
				"Save Configuration",MessageBoxButton.YesNo,MessageBoxImage.Question)==MessageBoxResult.Yes)
			{
				device.SaveControlConfiguration();
			}
		}

		private void cbTabMonitorChart1Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Index 0 means no series. Any index n above 0 selects source n-1, which also indexes
			// `saReadBackValues` for the axis title. For example, index 3 plots source 2 under the
			// label `saReadBackValues[2].sLabel`.
			if(cbTabMonitorChart1Selection.SelectedIndex>0)
			{
				device.SetChartSeriesSource(1,(byte)(cbTabMonitorChart1Selection.SelectedIndex-1),true);

				axisTabMonitorChart1AxisX.Minimum=0;
				axisTabMonitorChart1AxisX.Maximum=uiChart1AxisXRange;
				axisTabMonitorChart1AxisY.Title=saReadBackValues[(byte)(cbTabMonitorChart1Selection.SelectedIndex-1)].sLabel;
				// The Y maximum is reset to 10 on every selection, while the X axis spans 0 to
				// this chart's stored range.
				axisTabMonitorChart1AxisY.Maximum=10;
				device.SetSeriesLength(1,uiChart1AxisXRange);
			}
			else
			{
				// With no series selected, -1 is passed together with `false`.
				device.SetChartSeriesSource(1,(short)(cbTabMonitorChart1Selection.SelectedIndex-1),false);
				axisTabMonitorChart1AxisY.Title=String.Empty;
			}
			GC.Collect();
		}

		private void cbTabMonitorChart2Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(cbTabMonitorChart2Selection.SelectedIndex>0)
			{
				// Same mapping as chart 1: index n above 0 uses source n-1 and the label at n-1.
				device.SetChartSeriesSource(2,(short)(cbTabMonitorChart2Selection.SelectedIndex-1),true);

				axisTabMonitorChart2AxisX.Minimum=0;
				axisTabMonitorChart2AxisX.Maximum=uiChart2AxisXRange;
				axisTabMonitorChart2AxisY.Title=saReadBackValues[(byte)(cbTabMonitorChart2Selection.SelectedIndex-1)].sLabel;
				axisTabMonitorChart2AxisY.Maximum=10;
				device.SetSeriesLength(2,uiChart2AxisXRange);
			}
			else
			{
				device.SetChartSeriesSource(2,(short)(cbTabMonitorChart2Selection.SelectedIndex-1),false);
				axisTabMonitorChart2AxisY.Title=String.Empty;
			}
			GC.Collect();
		}

		private void cbTabMonitorChart3Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(cbTabMonitorChart3Selection.SelectedIndex>0)
			{
				// Same mapping as chart 1, applied to chart 3.
				device.SetChartSeriesSource(3,(short)(cbTabMonitorChart3Selection.SelectedIndex-1),true);

				axisTabMonitorChart3AxisX.Minimum=0;
				axisTabMonitorChart3AxisX.Maximum=uiChart3AxisXRange;
				axisTabMonitorChart3AxisY.Title=saReadBackValues[(byte)(cbTabMonitorChart3Selection.SelectedIndex-1)].sLabel;
				axisTabMonitorChart3AxisY.Maximum=10;
				device.SetSeriesLength(3,uiChart3AxisXRange);
			}
			else
			{
				device.SetChartSeriesSource(3,(short)(cbTabMonitorChart3Selection.SelectedIndex-1),false);
				axisTabMonitorChart3AxisY.Title=String.Empty;
			}
			GC.Collect();
		}

		private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(cbTabMonitorChart1AxisXRange.SelectedIndex>-1)
			{
				// Each entry is a number of minutes, multiplied by 60. For example, "5" gives 300.
				// The product is cast to UInt16, so any entry above 1092 minutes would wrap.
				uiChart1AxisXRange=(UInt16)(60*Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

				// The axis keeps its current Minimum and is widened to Minimum plus the new range.
				// The device series length is set to match.
				axisTabMonitorChart1AxisX.Maximum=(axisTabMonitorChart1AxisX.Minimum+(double)uiChart1AxisXRange);
				device.SetSeriesLength(1,uiChart1AxisXRange);

			}
		}


		private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(cbTabMonitorChart2AxisXRange.SelectedIndex>-1)
			{
				// Same conversion as chart 1: minutes from the table times 60, cast to UInt16.
				uiChart2AxisXRange=(UInt16)(60*Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

				axisTabMonitorChart2AxisX.Maximum=(axisTabMonitorChart2AxisX.Minimum+(double)uiChart2AxisXRange);
				device.SetSeriesLength(2,uiChart2AxisXRange);
			}
		}

		private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if(cbTabMonitorChart3AxisXRange.SelectedIndex>-1)
			{
				// Same conversion as chart 1, for chart 3.
				uiChart3AxisXRange=(UInt16)(60*Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

				axisTabMonitorChart3AxisX.Maximum=(axisTabMonitorChart3AxisX.Minimum+(double)uiChart3AxisXRange);
				device.SetSeriesLength(3,uiChart3AxisXRange);
			}
		}

		#endregion

		#region tabUpload Tab

		private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
		{
			string sDetailErrorMessage;

			Microsoft.Win32.OpenFileDialog dialog=new Microsoft.Win32.OpenFileDialog();

			dialog.Title="Open file";
			dialog.Multiselect=false;
			dialog.CheckFileExists=true;
			dialog.Filter="Hex files (*.hex)|*.hex|All files (*.*)|*.*";

			Nullable<bool> result=dialog.ShowDialog();
			// Like the log browse, this line is written even when the dialog is cancelled.
			tbTabUploadStatusLog.AppendText("Opening file...");
			// The broadcast flag is forced on before the branch below, so the broadcast bootloader
			// is the one that gets built here.
			device.bBroadCastEnabled=true;
			if(result==true)
			{
				if(!device.bBroadCastEnabled)
				{
					device.Bootloader=new Bootloader_LORVOVEL();
					tbTabUploadStatusLog.AppendText(Messages.sStatusSucces+Environment.NewLine);
					tbTabUploadStatusLog.AppendText("  "+dialog.FileName+Environment.NewLine);
					tbTabUploadStatusLog.AppendText(Environment.NewLine);
					tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
					// `OpenHexFile` returns success and fills `sDetailErrorMessage`. That text is
					// appended only on success, and the path box is updated only on success.
					if(device.Bootloader.OpenHexFile(dialog.FileName,out sDetailErrorMessage))
					{
						tbTabUploadBrowse.Text=dialog.FileName;
						tbTabUploadStatusLog.AppendText(Messages.sStatusSucces+Environment.NewLine);
						tbTabUploadStatusLog.AppendText(sDetailErrorMessage);
					}
					else
					{
						tbTabUploadStatusLog.AppendText(Messages.sStatusFail+Environment.NewLine);
						System.Windows.MessageBox.Show("Binary file is corrupted! ","Error",MessageBoxButton.OK,MessageBoxImage.Error);
					}
				}
				else
				{
					// A new broadcast bootloader replaces any earlier one, so each browse parses
					// the chosen file from scratch.
					device.BootloaderBroadcast=new Bootloader_LORVOVEL_Broadcast();
					tbTabUploadStatusLog.AppendText(Messages.sStatusSucces+Environment.NewLine);
					tbTabUploadStatusLog.AppendText("  "+dialog.FileName+Environment.NewLine);
					tbTabUploadStatusLog.AppendText(Environment.NewLine);
					tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
					if(device.BootloaderBroadcast.OpenHexFile(dialog.FileName,out sDetailErrorMessage))
					{
						tbTabUploadBrowse.Text=dialog.FileName;
						tbTabUploadStatusLog.AppendText(Messages.sStatusSucces+Environment.NewLine);
						tbTabUploadStatusLog.AppendText(sDetailErrorMessage);
					}
					else
					{
						tbTabUploadStatusLog.AppendText(Messages.sStatusFail+Environment.NewLine);
						System.Windows.MessageBox.Show("Binary file is corrupted! ","Error",MessageBoxButton.OK,MessageBoxImage.Error);
					}
				}

			}

		}

		private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
		{
			// Upload needs at least one address in the upload list. Otherwise an error is shown
			// and nothing is stopped.
			if(device.GetDeviceToUploadListCount()>0)
			{
				if(System.Windows.MessageBox.Show("Are you sure you want to update firmware. "+Environment.NewLine+"All monitor communication will be stopped!","Upload",MessageBoxButton.YesNo,MessageBoxImage.Warning)==MessageBoxResult.Yes)
				{
					// Communication is stopped on every device in `DeviceManager.DevList`, and the
					// shared serial TX buffer is reset after each one. The thread then blocks for
					// 100 ms before the bootloader is wired up.
					for(int i=0;i<DeviceManager.DevList.Count;i++)
					{
						DeviceManager.DevList[i].StopCommunication();
						SerialCom_LORVOVEL.ResetTxBuffer();
					}
					System.Threading.Thread.Sleep(100);

					// The bootloader chosen by the broadcast flag must be the one built at browse
					// time, the broadcast one that RunUpload uploads through, so broadcast is turned
					// on again in case Monitor Read or the Broadcast box turned it off since. It
					// gets the log box, progress bar and break button so it can report progress
					// and be cancelled.
					device.bBroadCastEnabled=true;
					if(!device.bBroadCastEnabled)
					{
						device.Bootloader.tbLog=tbTabUploadStatusLog;
						device.Bootloader.pbarLog=pbarTabUploadProgress;
						device.Bootloader.btnBreakUpload=btnBreakUpload;
					}
					else
					{
						device.BootloaderBroadcast.tbLog=tbTabUploadStatusLog;
						device.BootloaderBroadcast.pbarLog=pbarTabUploadProgress;
						device.BootloaderBroadcast.btnBreakUpload=btnBreakUpload;
					}
					
					// Upload starts only after the log box, progress bar and break button have
					// been assigned.
					device.RunUpload();
				}
			}
			else
			{
				System.Windows.MessageBox.Show("Device list is empty ","Upload",MessageBoxButton.OK,MessageBoxImage.Error);
			}
		}

		private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
		{
			tbTabUploadStatusLog.Clear();
		}

		private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
		{
			// Browse creates only the broadcast bootloader, so broadcast is turned on again in
			// case Monitor Read or the Broadcast box turned it off since.
			device.bBroadCastEnabled=true;
			if(!device.bBroadCastEnabled)
			{
				device.Bootloader.BreakUpload();
				
			}
			else
			{
				device.BootloaderBroadcast.BreakUpload();
			}
			
			// After a break, the broadcast flag is cleared only when a single-unit bootloader
			// exists, so a later Break never selects one that was not created.
			if(device.Bootloader!=null)
				device.bBroadCastEnabled=false;
		}

		private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
		{
			device.bBroadCastEnabled=true;
		}

		private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
		{
			device.bBroadCastEnabled=false;
		}

		private void btnTabUploadAddAddress_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only addresses 0 to 127 are added. A value such as "200" parses but is ignored
				// without any message. Non-numeric or negative text throws and shows "Incorrect
				// Address".
				if(Convert.ToUInt16(tbTabUploadAddAddress.Text)<=127)
				{
					device.AddDeviceToUploadList(Convert.ToByte(tbTabUploadAddAddress.Text));
				}
			}
			catch
			{
				System.Windows.MessageBox.Show("Incorrect Address !","Error",MessageBoxButton.OK,MessageBoxImage.Warning);
			}
		}

		private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
		{
			device.ClearDeviceToUploadList();
		}

		private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
		{
			device.SearchBus();
		}

		private void btnTabUploadSetControlWord_Click(object sender, RoutedEventArgs e)
		{
			// Only bits 0 to 4 and bit 15 come from checkboxes. Bits 5 to 14 stay false in every
			// word sent.
			bool[] bCntrlWrd=new bool[16];

			bCntrlWrd[0]=cbTabUploadControlWord0.IsChecked.Value;
			bCntrlWrd[1]=cbTabUploadControlWord1.IsChecked.Value;
			bCntrlWrd[2]=cbTabUploadControlWord2.IsChecked.Value;
			bCntrlWrd[3]=cbTabUploadControlWord3.IsChecked.Value;
			bCntrlWrd[4]=cbTabUploadControlWord4.IsChecked.Value;
			bCntrlWrd[15]=cbTabUploadControlWord15.IsChecked.Value;

			// Set Device Control Word
			if(cbTabUploadSetControlWordToAll.IsChecked.Value)
			{
				if(System.Windows.MessageBox.Show("Are you sure you want to set control word for all devices in the list?","Control Word Set",MessageBoxButton.YesNo,MessageBoxImage.Warning)==MessageBoxResult.Yes)
				{
					device.CreateControlWordForAllDevices(bCntrlWrd,true);
				}
			}
			else
			{
				System.Windows.MessageBox.Show("Control Word set only to one device ","Control Word Set",MessageBoxButton.OK,MessageBoxImage.Error);
				device.CreateControlWordForAllDevices(bCntrlWrd,false);
			}
		}

		private void btnTabUploadSetVoutSet_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The text must parse as UInt16. On success the same value is copied to the Debug
				// and Monitor set-voltage boxes, so all three tabs show the same setpoint.
				device.SetOutputVoltageGlobal(Convert.ToUInt16(tbTabUploadSetVoutVoltage.Text),cbTabUploadSaveVoutToEeprom.IsChecked.Value);
				tbTabDebugSetVoltage.Text=tbTabUploadSetVoutVoltage.Text;
				tbTabMonitorSetVoltage.Text=tbTabUploadSetVoutVoltage.Text;
				UpdateStatusLog("Vout has been set to all devices !!", (byte)Messages.eStatus.Succes);
			}
			catch
			{
				System.Windows.MessageBox.Show("Incorrect voltage setpoint! ","Error",MessageBoxButton.OK,MessageBoxImage.Error);
			}
		}
		#endregion

		#region tabEEprom Tab

		private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor=Cursors.Wait;
			// The wait cursor is shown while the read runs on the UI thread.
			device.ReadEeprom();
			Mouse.OverrideCursor=Cursors.Arrow;
		}

		private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor=Cursors.Wait;

			// The radio button picks the customer-only write. `WriteEeprom` returns false for
			// invalid data, and that is reported as a warning.
			if(device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value))
			{
				System.Windows.MessageBox.Show("Eeprom has been write!",Messages.sMessageBoxCaption,MessageBoxButton.OK,MessageBoxImage.Information);
			}
			else
			{
				System.Windows.MessageBox.Show("Invalid eeprom data !",Messages.sMessageBoxCaption,MessageBoxButton.OK,MessageBoxImage.Warning);
			}
			Mouse.OverrideCursor=Cursors.Arrow;
		}

		private void lvTabEepromEepromData_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			short iRow;

			var item=sender as ItemsControl;
			var obj=e.OriginalSource as DependencyObject;

			if(item==null||obj==null)
				return;

			// This finds the row container that holds the clicked element. A double-click on empty
			// space or a header gives no container, or `UnsetValue`, and the handler returns.
			var container=ItemsControl.ContainerFromElement(sender as ItemsControl,e.OriginalSource as DependencyObject);

			if(container==null||container==DependencyProperty.UnsetValue)
				return;

			var data=item.ItemContainerGenerator.ItemFromContainer(container);

			if(data!=null)
			{
				if(lvTabEepromEepromData.SelectedIndex>-1)
				{
					// The selected index is the row into `EepromContent`. The selection is cleared
					// before the dialog opens, so the next double-click must select a row again.
					iRow=(short)lvTabEepromEepromData.SelectedIndex;
					lvTabEepromEepromData.SelectedIndex=-1;
					winEepromDataChange winEepromDataChange=new winEepromDataChange(device.EepromData.EepromContent[iRow].sAddress,device.EepromData.EepromContent[iRow].sValDec,device.EepromData.EepromContent[iRow].sValHex,device.EepromData.EepromContent[iRow].sValAscii);
					// The dialog is placed at the mouse position measured relative to the main
					// window.
					winEepromDataChange.Left=Mouse.GetPosition(Application.Current.MainWindow).X;
					winEepromDataChange.Top=Mouse.GetPosition(Application.Current.MainWindow).Y;

					if(winEepromDataChange.ShowDialog()==true)
					{
						try
						{
							// The decimal box must parse as a byte (0 to 255). The row index is
							// cast to byte for the update. Bad input only shows an error, and the
							// data is left unchanged.
							device.UpdateEepromData(Convert.ToByte((string)winEepromDataChange.tbDec.Text),(byte)iRow);
						}
						catch
						{
							System.Windows.MessageBox.Show("Incorrect eeprom value! ","Error",MessageBoxButton.OK,MessageBoxImage.Error);
						}
					}
				}
			}
		}

		#endregion
	}
}
