/*
 * Builds the main window of a device tool that talks to up to six devices over a serial bus and
 * restores and saves the port and device list between runs. On load, it fills the port and baud
 * lists, places the bus, single-device and multi-device views into the window's grids, and adds a
 * fixed "Utility" device at list index 0 before restoring saved devices from the user's registry
 * key. Connecting and disconnecting toggle communication on every device together with the port.
 * Closing saves settings to the registry, stops device threads, closes the port and releases the
 * devices. On activation, a license check can trigger a one-time comparison with a newer
 * executable on a shared folder, which may launch a delayed copy over the local file and close the
 * window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Windows.Markup;
using System.Timers;

using Microsoft.Win32;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for WinMainWindow.xaml
    /// </summary>
    public partial class winMainWindow : Window
    {
        #region global constants
        /// <summary>
        /// Upper limit on devices, handed to DeviceManager and to the multi-device view in the
        /// constructor.
        /// </summary>
        public const byte MAX_DEVICE_COUNT = 6;
        #endregion

        #region global variables

        /// <summary>
        /// Created at field initialisation, unlike the bus and multi views, which need the window
        /// reference and are built in the constructor.
        /// </summary>
        public ucDeviceView ucDev = new ucDeviceView();
        public ucBusConnection ucBusRS485;
        public ucDeviceMultiView ucMultiView;
        public ucUtility Utility;
        public UserControl ucBus;

        public bool bSettingsSaved = false;

        const string desturl = @"\\updates.example\Engineering\SW\JalraRen\Bin";

        /// <summary>
        /// Number of saved devices read back from the registry by LoadSettings; it is zero when the
        /// value is absent or cannot be parsed.
        /// </summary>
        public ushort devicecount=0;



        /// <summary>
        /// Set on the first qualifying activation so that the update check runs at most once per
        /// window instance.
        /// </summary>
        private bool NewVersionCheckedFlag { get; set; } = false;
        #endregion

        #region Main window constructor

        public winMainWindow()
        {
            InitializeComponent();

            // The device limit is stored before any control or device is created, so later
            // AddDevice calls see it.
            DeviceManager.bDevCountMax = MAX_DEVICE_COUNT;
            ucBusRS485 = new ucBusConnection(this);
            ucMultiView = new ucDeviceMultiView(this, MAX_DEVICE_COUNT);
        }
        #endregion

        #region Window events

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closing, which saves settings and releases the port and
            // devices.
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failed license read is only reported, and loading continues.
            if (!License.ReadLicenseFile())
            {
                MessageBox.Show("Read License File error ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            JalraRen.Properties.Settings.Default.Reload();

            ViewManager.bCurrentView = 1;  //ŠTANDARD
            // Lets ViewManager reach this window's controls when switching views.
            ViewManager.winMain = this;

            byte i;

            using (Process thisProc = Process.GetCurrentProcess())
            {
                // The whole process runs at high priority; the Process object is disposed here,
                // and the priority setting stays in effect.
                thisProc.PriorityClass = ProcessPriorityClass.High;
            }

            //Zobraz moznosti com portov, ktore sa dostupne v systeme
            if (cbComPort.Items.Count > 0)cbComPort.DataContext = null;

            // The port list is read fresh here and again each time the drop-down opens, so ports
            // added later can appear.
            cbComPort.ItemsSource = COMport.GetPortNames;
            cbBaudRate.ItemsSource = COMport.GetSupportedBaudRates;

            //Nastavenie userControlov do mainWindow-u
            Grid.SetColumn(ucBusRS485.ucBusControl, 0);
            Grid.SetRow(ucBusRS485.ucBusControl, 2);
            gridCanNetwork.Children.Add(ucBusRS485.ucBusControl);

            Grid.SetColumn(ucDev, 0);
            Grid.SetRow(ucDev, 0);
            gPsView.Children.Add(ucDev);
            ucDev.Visibility = Visibility.Hidden;

            // The single and multi views share the same grid cell and both start hidden.
            Grid.SetColumn(ucMultiView, 0);
            Grid.SetRow(ucMultiView, 0);
            gPsView.Children.Add(ucMultiView);
            ucMultiView.Visibility = Visibility.Hidden;

            // The Utility entry is always added first with address 255, so it holds index 0; the
            // registry code, SaveSettings and device removal all treat index 0 as reserved and
            // start real devices at 1.
            DeviceManager.AddDevice(new DeviceType("Utility", null), 255, out i);
            ucDev.LoadDevice(0);
            ucBusRS485.AddDeviceOnBus("Utility", 0, false, DeviceManager.DevList[i].bDevAddr.ToString());
            ucBusRS485.tbtnUtility.IsChecked = false;
            // The Utility device is registered on the bus but kept off the device view.
            ucDev.HideDeviceFromScreen(0);

            // Must run after the Utility entry exists so that restored devices take indices from
            // 1.
            LoadSettings();

            // The bus control binds to the COM port state only after restored devices have been
            // added to it.
            ucBusRS485.ucBusControl.DataContext = COMport.ComBinding;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnConnectCOM_Click(object sender, RoutedEventArgs e)
        {

            // Acts as a toggle: while disconnected, it takes the port name and baud rate currently
            // shown in the combo boxes; otherwise it disconnects.
            if (COMport.Connected == false)
            {
                COMport.PortName = cbComPort.Text;
                COMport.BaudRate = Convert.ToInt32(cbBaudRate.SelectedValue);

                // Connecting is refused when DeviceManager reports devices with different
                // protocols, and the state stays disconnected.
                if (DeviceManager.CheckSameTypeOfAllDevices())
                {
                    Connect();
                }
                else
                {
                    MessageBox.Show("There are devices with different protocols", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                Disconnect();
            }

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Settings are written first, while the combo boxes and device list are still intact.
            SaveSettingsToRegistry();

            // Each device's receive-thread flag is cleared, and errors are ignored so one failing
            // device does not stop the others.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                try
                {
                    DeviceManager.DevList[i].bRxMsgExecuteThreadEnable = false;
                }
                catch { }

            }

            // The 300 ms pause gives anything watching the cleared flags time to stop before the
            // port is closed.
            System.Threading.Thread.Sleep(300);
            try
            {
                COMport.disconnect();
            }
            catch { }

            DeviceManager.CloseAllDevices();

            // Forces a collection once the devices are closed.
            System.GC.Collect();

        }
        #endregion

        #region Control events


        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            // The port is closed before the device-type list is reloaded and the add dialog opens,
            // so the device list changes only while there is no communication.
            Disconnect();
            DeviceManager.LoadDeviceTypesList();

            winAddDevice m_AddDev = new winAddDevice(DeviceManager.AllDeviceTypesList, this);
            m_AddDev.ShowDialog();

            // The device view is refreshed after the modal dialog returns.
            ucDev.UpdateControls();

        }

        private void btnRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            short selectedIndex = ucBusRS485.GetSelectedDeviceIndex();

            // Index 0 is the reserved Utility entry, so only indices from 1 to Count-1 can be
            // removed; anything else, including the -1 range of a short, gives the "No Device"
            // message.
            if (selectedIndex > 0 && selectedIndex < DeviceManager.DevList.Count)
            {
                if (MessageBox.Show("Are you sure you want to remove selected device?.",
                        "Information", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // The UI handle is read before RemoveDevice, while the entry is still in
                    // DevList, and is then used as the child index to remove from the device view.
                    short uidevicehandle = DeviceManager.DevList[selectedIndex].iUserControlDeviceHandle;

                    if (DeviceManager.RemoveDevice((byte)selectedIndex))
                    {
                        ucDev.gDeviceView.Children.RemoveAt(uidevicehandle);
                        ucDev.RealoadAllDevices();
                        ucBusRS485.RefreshBus();

                        MessageBox.Show("Device has been removed", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else { MessageBox.Show("No Device has been selected", "Information", MessageBoxButton.OK, MessageBoxImage.Warning); }

        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            winAbout winAbout = new winAbout();
            winAbout.ShowDialog();
        }


        #endregion

        private void cbComPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The port name is also re-read from the combo box when connecting.
            COMport.PortName = cbComPort.Text;
        }

        private void cbBaudRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The new rate is stored first because every device then recalculates its read
            // interval, in turn, from the current settings.
            COMport.BaudRate = Convert.ToInt32(cbBaudRate.SelectedValue);

            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].UpdateReadInterval();

            }


        }

        private void cbComPort_DropDownOpened(object sender, EventArgs e)
        {
            cbComPort.ItemsSource = COMport.GetPortNames;
            // Refreshing the list resets the selection to the first port, so a previously chosen
            // port has to be picked again.
            cbComPort.SelectedIndex = 0;
        }


        #region Submethod
        public void DoEvents()
        {
            // Blocks until the dispatcher has run an empty delegate at Normal priority, so
            // operations queued ahead of it, such as the size change just requested, are processed
            // before the handler returns.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => { }));
        }

        #endregion

        private void rbtnSimpleView_Checked(object sender, RoutedEventArgs e)
        {
            ViewManager.SimpleView();

            // The window is resized to fit whichever view ViewManager has just laid out.
            this.SizeToContent = SizeToContent.WidthAndHeight;
            DoEvents();


        }

        private void rbtnStandardView_Checked(object sender, RoutedEventArgs e)
        {
            ViewManager.StandardView();

            this.SizeToContent = SizeToContent.WidthAndHeight;
            DoEvents();
        }

        private void rbtnMultiView_Checked(object sender, RoutedEventArgs e)
        {
            ViewManager.MultiView();

            this.SizeToContent = SizeToContent.WidthAndHeight;
            DoEvents();
        }

        #region COM port routines
        /// <summary>
        /// Device communication is stopped before the port closes, and the bus display is then
        /// marked as disconnected.
        /// </summary>
        public void Disconnect()
        {
            btnConnectCOM.Content = "Connect";

            DeviceManager.StopCommunicationAllDevices();
            COMport.disconnect();
            ucBusRS485.ConnectConverter(false);
        }

        public void Connect()
        {

            // Communication is enabled and the button relabelled only when the port actually
            // opens; on failure, nothing else changes.
            if (COMport.connect() == true)
            {
                DeviceManager.EnableCommunicationAllDevices();
                ucBusRS485.ConnectConverter(true);
                btnConnectCOM.Content = "Disconnect";
            }
        }
        #endregion

        #region COM port settings

        public void SaveSettingsToRegistry()
        {
            // If the subkey is missing, it is created; the later writes go through
            // Registry.SetValue with the full path, which also creates the key when needed.
            RegistryKey key = Registry.CurrentUser;
            key = key.OpenSubKey("Software\\Contoso\\JalraRen");

            if (key == null)
            {
                key = Registry.CurrentUser;
                key.CreateSubKey("Software\\Contoso\\JalraRen");
            }

            if (key != null)
            {

                if (cbComPort.SelectedItem != null)
                {
                    // The port is stored by name, while the baud rate below is stored as a
                    // combo-box index, and LoadSettings restores each the same way.
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Contoso\JalraRen", "COM_Port", cbComPort.SelectedItem.ToString());
                }

                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Contoso\JalraRen", "BaudRate", cbBaudRate.SelectedIndex.ToString());
                // The stored count excludes the Utility entry at index 0; for example, a DevList
                // of 3 entries saves "2", with DeviceName1/DeviceAddress1 and
                // DeviceName2/DeviceAddress2.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Contoso\JalraRen", "DeviceCount", (DeviceManager.DevList.Count - 1).ToString());


                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Contoso\JalraRen", "DeviceName" + i.ToString(), DeviceManager.DevList[i].sDevName);

                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\Contoso\JalraRen", "DeviceAddress" + i.ToString(), DeviceManager.DevList[i].bDevAddr.ToString());

                }
                key.Close();
            }
        }

        /// <summary>
        /// Writes the application settings rather than the registry, only after the user confirms,
        /// and holds at most the first four devices after Utility.
        /// </summary>
        public void SaveSettings()
        {
            if (MessageBox.Show("Do you want to save COM port and devices settings ? ", "Information", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {

                if (cbComPort.SelectedIndex > -1)
                {
                    Properties.Settings.Default.sCOMPort = cbComPort.SelectedItem.ToString();
                }
                // Count minus one leaves out the Utility entry; with only Utility present this
                // stores 0.
                Properties.Settings.Default.uiDeviceCount = (ushort)(DeviceManager.DevList.Count - 1);

                if (DeviceManager.DevList.Count > 1)
                {
                    Properties.Settings.Default.sDevice1Name = DeviceManager.DevList[1].sDevName;
                    Properties.Settings.Default.uiDevice1Address = DeviceManager.DevList[1].bDevAddr;
                }
                if (DeviceManager.DevList.Count > 2)
                {
                    Properties.Settings.Default.sDevice2Name = DeviceManager.DevList[2].sDevName;
                    Properties.Settings.Default.uiDevice2Address = DeviceManager.DevList[2].bDevAddr;
                }
                if (DeviceManager.DevList.Count > 3)
                {
                    Properties.Settings.Default.sDevice3Name = DeviceManager.DevList[3].sDevName;
                    Properties.Settings.Default.uiDevice3Address = DeviceManager.DevList[3].bDevAddr;
                }
                if (DeviceManager.DevList.Count > 4)
                {
                    Properties.Settings.Default.sDevice4Name = DeviceManager.DevList[4].sDevName;
                    Properties.Settings.Default.uiDevice4Address = DeviceManager.DevList[4].bDevAddr;
                }

                // Like the registry value, the bit rate is saved as the combo-box index, not as
                // the rate itself.
                Properties.Settings.Default.uiBitRate = (ushort)cbBaudRate.SelectedIndex;

                Properties.Settings.Default.Save();
            }
        }

        public void LoadSettings()
        {
            byte i;

            RegistryKey key = Registry.CurrentUser;
            key = key.OpenSubKey("Software\\Contoso\\JalraRen");



            // When the key does not exist, nothing is selected or restored and devicecount keeps
            // its previous value.
            if (key != null)
            {
                Object objValue = key.GetValue("COM_Port");

                if (objValue != null)
                {
                    try
                    {

                        // The saved name must still be among the currently available ports;
                        // otherwise, or on any error, the first port is selected.
                        if (Array.IndexOf(COMport.GetPortNames, objValue) > -1)
                        {
                            cbComPort.SelectedIndex = Array.IndexOf(COMport.GetPortNames, objValue);
                        }
                        else
                        { cbComPort.SelectedIndex = (int)0; }
                    }
                    catch { cbComPort.SelectedIndex = (int)0; }
                }
                else { cbComPort.SelectedIndex = (int)0; }

                objValue = key.GetValue("BaudRate");

                if (objValue != null)
                {
                    try
                    {
                        // The saved index is applied directly; a value that cannot be converted
                        // falls back to index 0.
                        cbBaudRate.SelectedIndex = Convert.ToInt32(objValue);
                    }

                    catch { cbBaudRate.SelectedIndex = (int)0; }
                }
                else { cbBaudRate.SelectedIndex = (int)0; }

                objValue = key.GetValue("DeviceCount");

                // An empty or unparsable count is treated as zero, so no devices are restored.
                if (objValue != null && objValue.ToString().Length > 0)
                {
                    try
                    {
                        devicecount = Convert.ToUInt16(objValue.ToString());
                    }

                    catch { devicecount = 0; }
                }
                else { devicecount = 0; }



                // Each saved slot is restored only when both its name and its address exist;
                // address strings are converted to a byte, so they must be 0–255.
                if (devicecount > 0)
                {
                    Object obDevName = key.GetValue("DeviceName1");
                    Object obDevAdress = key.GetValue("DeviceAddress1");

                    if (obDevName != null && obDevAdress != null)
                    {
                        string DevName = obDevName.ToString();
                        // AddDevice returns the new list index through i, and that index is then
                        // used for both the bus entry and the view.
                        DeviceManager.AddDevice(new DeviceType(DevName, null), Convert.ToByte(obDevAdress), out i);
                        ucBusRS485.AddDeviceOnBus(DevName, i, true, obDevAdress.ToString());

                        ViewManager.LoadDevice(i);
                    }
                }

                if (devicecount > 1)
                {
                    Object obDevName = key.GetValue("DeviceName2");
                    Object obDevAdress = key.GetValue("DeviceAddress2");

                    if (obDevName != null && obDevAdress != null)
                    {
                        string DevName = obDevName.ToString();
                        DeviceManager.AddDevice(new DeviceType(DevName, null), Convert.ToByte(obDevAdress), out i);
                        ucBusRS485.AddDeviceOnBus(DevName, i, true, obDevAdress.ToString());
                        ViewManager.LoadDevice(i);
                    }
                }

                if (devicecount > 2)
                {

                    Object obDevName = key.GetValue("DeviceName3");
                    Object obDevAdress = key.GetValue("DeviceAddress3");

                    if (obDevName != null && obDevAdress != null)
                    {
                        string DevName = obDevName.ToString();
                        DeviceManager.AddDevice(new DeviceType(DevName, null), Convert.ToByte(obDevAdress), out i);
                        ucBusRS485.AddDeviceOnBus(DevName, i, true, obDevAdress.ToString());
                        ViewManager.LoadDevice(i);
                    }

                }

                if (devicecount > 3)
                {

                    Object obDevName = key.GetValue("DeviceName4");
                    Object obDevAdress = key.GetValue("DeviceAddress4");

                    if (obDevName != null && obDevAdress != null)
                    {
                        string DevName = obDevName.ToString();
                        DeviceManager.AddDevice(new DeviceType(DevName, null), Convert.ToByte(obDevAdress), out i);
                        ucBusRS485.AddDeviceOnBus(DevName, i, true, obDevAdress.ToString());
                        ViewManager.LoadDevice(i);
                    }

                }

                // Restoration reads up to five saved slots, as many as devicecount allows.
                if (devicecount > 4)
                {
                    Object obDevName = key.GetValue("DeviceName5");
                    Object obDevAdress = key.GetValue("DeviceAddress5");

                    if (obDevName != null && obDevAdress != null)
                    {
                        string DevName = obDevName.ToString();
                        DeviceManager.AddDevice(new DeviceType(DevName, null), Convert.ToByte(obDevAdress), out i);
                        ucBusRS485.AddDeviceOnBus(DevName, i, true, obDevAdress.ToString());
                        ViewManager.LoadDevice(i);
                    }
                }
                key.Close();
            }
        }
        #endregion

        private void btnCharts_Click(object sender, RoutedEventArgs e)  //CHART DEBUGER
        {
            chart chart = new chart();
            chart.Show();

        }

        private void Window_Activated(object sender, EventArgs e)
        {

            // Activated fires on every focus change, so the flag limits the update check to the
            // first activation for license user ID 4; later activations for that user hide the
            // chart button.
            if (License.uiCurrentUserLicenseUserID == 4)
            {
                if (NewVersionCheckedFlag == false)
                {
                    NewVersionCheckedFlag = true;
                    Updater(desturl);
                }
                else
                { btnCharts.Visibility = Visibility.Hidden; }

            }

        }

        private void Updater(string _url)
        {
            DirectoryInfo di = new DirectoryInfo(_url);

            if (di.Exists)
            {
                // Only the first .exe found in the folder is checked.
                FileInfo[] fi = di.GetFiles("*.exe");

                if (fi.Count() != 0)
                {
                    FileInfo fii = new FileInfo(fi[0].ToString());

                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fi[0].FullName);

                    short[] versionnumber = new short[4];
                    // The product version string is split on dots and each part parsed as a short;
                    // parts that are missing stay 0, so "2.1" becomes 2.1.0.0.
                    for (int i = 0; i < versionInfo.ProductVersion.Split('.').Length; i++)
                    { versionnumber[i] = Convert.ToInt16(versionInfo.ProductVersion.Split('.')[i]); }

                    Version version = new Version(System.Windows.Forms.Application.ProductVersion);
                    Version serverVersion = new Version(versionnumber[0], versionnumber[1], versionnumber[2], versionnumber[3]);

                    if (version < serverVersion)
                    { InstallerRun(fi[0].FullName); }


                }
            }
        }

        private void InstallerRun(string address)
        {
            string msgText = "New version of GardeRex Utility was found \n Would you like to install new version ? \n \n Note: Works on local - copied version only ";
            string abouttext = " New version found";
            MessageBoxImage abouticon = MessageBoxImage.Information;
            MessageBoxResult result = MessageBoxResult.None;

            result = MessageBox.Show(msgText, abouttext, MessageBoxButton.YesNo, abouticon);

            if (result == MessageBoxResult.Yes)
            {
                // The target is a fixed file name under the current working directory, which is
                // not necessarily the folder the executable was started from.
                string destinationpath = System.Environment.CurrentDirectory + @"\GardeRex_Utility.exe";
                // The ping step delays the copy by roughly ten seconds, so the copy starts after
                // this window has closed and the running file is no longer in use.
                string arg = string.Format("/c ping -n 11 127.0.0.1 > nul &&  copy /y \"{0}\" \"{1}\" ", address, destinationpath);


                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo("cmd.exe");
                info.Arguments = arg;
                info.UseShellExecute = false;
                // Standard input is redirected only so that the two informational lines below can
                // be written to the console.
                info.RedirectStandardInput = true;
                p.StartInfo = info;
                p.Start();
                p.StandardInput.WriteLine(@"echo " + "New exe file will be copied to : ");
                p.StandardInput.WriteLine(destinationpath);
                // Waits at most three seconds and then closes the window whether or not the copy
                // has finished, leaving the command to complete on its own.
                p.WaitForExit(3000);
                this.Close();

            }
            else
            {
                abouticon = MessageBoxImage.Warning;
                MessageBox.Show("Update info will be shown on next start", "Update info", MessageBoxButton.OK, abouticon);
            }

        }


    }
}
