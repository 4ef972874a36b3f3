/*
 * Runs the main window of a serial-bus device tool. It builds the bus and device-view controls and
 * registers itself with DeviceManager and ViewManager. On load it puts a Utility entry into
 * DeviceManager.DevList, then restores the saved COM port, baud rate and bus devices from the
 * current user's registry. The Connect button opens the serial link in a way chosen by the
 * concrete type of DevList[1], or through COMport for other devices, and MainWindowBindingData
 * carries the resulting connection state to the other handlers. A background task checks for
 * updates and reports back through CloseAndUpdate, and closing the window saves settings, stops
 * device receive threads and closes the port and devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Interop;
using GARDEREX_Library;
using JalraRen.Properties;
using JalraRen.INV_08_12_24;
using JalraRen.RC_Decade;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for winMainWindow.xaml
    /// </summary>
    public partial class winMainWindow : Window
    {
        /// <summary>
        /// Assigned inside the background task started by CheckForUpdates, so it stays null until
        /// that task has built the updater.
        /// </summary>
        private ZennoTec.Updater updater;

        /// <summary>
        /// Passed both to DeviceManager.bDevCountMax and to the multi-view constructor, so the
        /// device manager and the multi-view work to the same limit.
        /// </summary>
        public const byte MAX_DEVICE_COUNT = 6;
        
        #region Public variables

        public ucBusConnection ucBusRS485;
        public ucDeviceMultiView ucMultiView;
        public ucUtility Utility;
        public UserControl ucBus;
        #endregion

        private bool _NewVersionCheckedFlag;
        public notify_View notify;
        private DispatcherTimer updateTimer;
        public ushort devicecount;
        public bool bSettingsSaved;

        private bool NewVersionCheckedFlag
        {
            get { return _NewVersionCheckedFlag; }
            set { _NewVersionCheckedFlag = value; }
        }

        /// <summary>
        /// Filled in the constructor with five address labels from the bus control; AssignTheBus
        /// reaches them by device id minus one.
        /// </summary>
        private List<Label> buttonsLabelsInBus = new List<Label>();

        /// <summary>
        /// Created at field initialisation but placed in the visual tree only in Window_Loaded,
        /// where it shares grid cell (0,0) of gPsView with ucMultiView.
        /// </summary>
        public ucDeviceView ucDev = new ucDeviceView();

        public winMainWindow()
        {
            // Must run first so that the named XAML controls exist before any code below or in
            // Window_Loaded touches them.
            InitializeComponent();

            // for conditional statements inside sw
            //
            DeviceManager.bDevCountMax           = MAX_DEVICE_COUNT;
            // Set before the bus control and multi-view are constructed, so DeviceManager can
            // already reach this window while they are built.
            DeviceManager.mainWindow             = this;
            ucBusRS485                           = new ucBusConnection(this);
            ucMultiView                          = new ucDeviceMultiView(this, MAX_DEVICE_COUNT);

            // Returns at once: the update check runs on a background task and reports back through
            // CloseAndUpdate.
            CheckForUpdates();
            
            // DeviceManager calls this delegate with a bus address and device id, and AssignTheBus
            // shows the address on the matching bus label.
            DeviceManager.CallBusDel = new CallBusDelegate(AssignTheBus);


            // Create list
            //
            buttonsLabelsInBus.Add(ucBusRS485.ps0address);
            buttonsLabelsInBus.Add(ucBusRS485.ps1address);
            buttonsLabelsInBus.Add(ucBusRS485.ps2address);
            buttonsLabelsInBus.Add(ucBusRS485.ps3address);
            buttonsLabelsInBus.Add(ucBusRS485.ps4address);
        }

        /// <summary>
        /// The id must be between 1 and 5, since it indexes the five-label list at id - 1. For
        /// example, address 12 with id 3 writes "[12]" to the third label, ps2address.
        /// </summary>
        void AssignTheBus(int address, int id)
        {
            // Adding a char to a string concatenates them, so this builds the text "[address]"
            // rather than a numeric sum.
            buttonsLabelsInBus[id - 1].Content = '[' + address.ToString() + ']';

            try           
            {
                SetRS485BusAS();
            }
            catch { } // For INV custom setups must be ignored
        }

        /// <summary>
        /// Ties the converter indicator and its toggle button to the shared IsConnected flag: both
        /// are shown and enabled while connected, and hidden and disabled otherwise.
        /// </summary>
        void SetRS485BusAS()        
        {            
            if (MainWindowBindingData.IsConnected == true)
            {
                ucBusRS485.recConverterConnection.Visibility = Visibility.Visible;
                ucBusRS485.tbtnConverter.IsEnabled = true;
            }
            else
            {
                ucBusRS485.recConverterConnection.Visibility = Visibility.Hidden;
                ucBusRS485.tbtnConverter.IsEnabled = false;
            }
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The order matters: licensing first, then the views and the Utility entry, and only then
        /// the registry devices, so the saved devices follow Utility in DevList.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Binding to the window itself lets the XAML bindings resolve against this class's
            // public members.
            this.DataContext     = this;

            // With no licence file the About dialog opens modally, so loading pauses until it
            // closes and only then reads the licensed device list.
            if (!License.LicenseFileExist())
            {
                winAbout dialog = new winAbout(this, false);
                dialog.ShowDialog();
            }

            License.GetDevListLicensed();
            
            // The title shows the running assembly's version and the licensed user name.
            this.Title = "JalraRen " + string.Format("{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()) + " - Licence " + License.user;

            // Reload discards any unsaved in-memory values of Settings.Default and reads the
            // stored ones again.
            Settings.Default.Reload();
            

            // View 1 is the standard view; btnConnectCOM_Click enables the device add/remove
            // buttons only while this value is 1.
            ViewManager.bCurrentView = 1;

            ViewManager.winMain      = this;

            // Raises the whole process to High priority class, and the using block releases the
            // Process handle right after.
            using (Process    curr = Process.GetCurrentProcess())
                curr.PriorityClass = ProcessPriorityClass.High;

            // Set CustomComm adapter com port collection
            //
            if (cbCOMport.Items.Count > 0) cbCOMport.DataContext = null; // If there are items refresh it
            
            // Both lists come from COMport; LoadSettings later picks entries by index within these
            // lists.
            cbCOMport.ItemsSource      = COMport.GetPortNames;
            cbBaudRate.ItemsSource     = COMport.GetSupportedBaudRates;

            // The bus control goes into column 0, row 2 of gridCanNetwork.
            Grid.SetColumn(ucBusRS485.ucBusControl, 0);
            Grid.SetRow(ucBusRS485.ucBusControl, 2);
            gridCanNetwork.Children.Add(ucBusRS485.ucBusControl);
                        
            // ucDev and ucMultiView are stacked in the same cell, and both start hidden until a
            // view is chosen.
            Grid.SetColumn(ucDev, 0);
            Grid.SetRow(ucDev, 0);
            gPsView.Children.Add(ucDev);
            ucDev.Visibility = Visibility.Hidden; // Initial is Hidden

            Grid.SetColumn(ucMultiView, 0);
            Grid.SetRow(ucMultiView, 0);
            gPsView.Children.Add(ucMultiView);
            ucMultiView.Visibility = Visibility.Hidden; // Initial is Hidden

            // Utility is added with bus address 255, and the resulting id comes back through
            // UtilityId. The save routines skip DevList index 0 and store Count - 1 devices, so
            // this entry is never written to the registry.
            DeviceManager.AddDevice(new DeviceType("Utility", null), 255, out byte UtilityId);
            
            // Index 0 is used directly here and in HideDeviceFromScreen below, the same slot the
            // save routines leave out.
            ucDev.LoadDevice(0);

            // Add Utility as device
            ucBusRS485.AddDeviceOnBus("Utility", 0, false, DeviceManager.DevList[UtilityId].bDevAddr.ToString());
            ucBusRS485.tbtnUtility.IsChecked = false;   // Initial is UNCHECKED
           
            // hide device from the screen manually
            //
            ucDev.HideDeviceFromScreen(0);
                        
            // Load device settings from registry
            //
            LoadSettings();

            // The bus control binds to the shared COM binding object, not to the window.
            ucBusRS485.ucBusControl.DataContext = COMport.ComBinding;

            try
            {
                // Caps the window height at the maximised height of the primary screen; any
                // failure is ignored and the default limit stays.
                this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            }
            catch { }

        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The updater calls this back, possibly off the UI thread. If the updater cannot shut down
        /// yet, the Updates button is enabled through the dispatcher; otherwise the process ends.
        /// </summary>
        private void CloseAndUpdate()
        {
            // Check if there are update files
            //
            if (!updater.CanShutDown)
            {
                // Because we are not in the main thread we have to use dispatcher to update UI
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    btnUpdates.IsEnabled  = true;
                    btnUpdates.Content    = "Updates are available";
                    btnUpdates.ToolTip    = "Updates are available";
                }));                

                return;
            }

            // Exits the process directly instead of closing the window, with exit code 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Toggles the link. When disconnected it connects using the selected port and baud rate;
        /// when connected it disconnects. The button is disabled for the whole run so it can't be
        /// pressed twice, and it is enabled again at the end or on the early-return error path.
        /// </summary>
        private void btnConnectCOM_Click(object sender, RoutedEventArgs e)
        {
            MainWindowBindingData.IsConnectedBtnEnabled = false;

            // IsConnected decides the direction: false means this click opens the link, true means
            // it closes it.
            if (MainWindowBindingData.IsConnected == false)
            {
                try
                {
                    // A missing selection makes SelectedValue null, so ToString throws; the catch
                    // reports it, re-enables the button and leaves without connecting.
                    COMport.PortName = cbCOMport.SelectedValue.ToString();
                    COMport.BaudRate = Convert.ToInt32(cbBaudRate.SelectedValue);                   
                }
                catch { MessageBox.Show("Not selected valid Serial Port or BaudRate", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); MainWindowBindingData.IsConnectedBtnEnabled = true; return; }

                // All devices on the bus must share one protocol, since only one port and one
                // driver path are opened for all of them.
                if (DeviceManager.CheckSameTypeOfAllDevices())
                {
                    int DeviceManagerDevListCount = DeviceManager.DevList.Count;
                    // DevList[0] is the Utility entry, so a count of 1 means no bus device is
                    // present and the click does nothing except re-enable the button.
                    if (DeviceManagerDevListCount > 1)
                    {
                        // If device is TCP3500 new comm class is used, overwrites default one
                        if (DeviceManager.DevList[1].GetType() == typeof(TCP3500_24S590.Device_TCP3500_24S590))
                        {
                            // The first bus device, DevList[1], picks the driver. The same pattern
                            // applies to TLS_4_90 and TLP7000_H048: act only if
                            // GARDEREX_Library.COM is not yet connected, copy the port and baud
                            // rate to it, then let the device API open the port.
                            TCP3500_24S590.Device_TCP3500_24S590 device = ((TCP3500_24S590.Device_TCP3500_24S590)DeviceManager.DevList[1]);

                            // Connect
                            ///////////////////////////////////////////////
                            if (!GARDEREX_Library.COM.Connected)
                            {
                                GARDEREX_Library.COM.PortName = COMport.PortName;
                                GARDEREX_Library.COM.BaudRate = COMport.BaudRate;

                                // The connected state, the bus indicator and the locking of both
                                // combo boxes happen only when the device API reports success, so
                                // a failed open leaves the window disconnected.
                                if (device.API_TCP3500_24S590._ConnectToSerialPort(COMport.BaudRate, COMport.PortName))
                                {
                                    MainWindowBindingData.BtnConnectText    = "Disconnect";
                                    MainWindowBindingData.IsConnected       = true;
                                    ucBusRS485.ConnectConverter(true);

                                    cbBaudRate.IsEnabled = false;
                                    cbCOMport.IsEnabled  = false;
                                }
                            }
                            ///////////////////////////////////////////////
                        }
                        // If device is TLS 4-90 new comm class is used, overwrites default one
                        else if (DeviceManager.DevList[1].GetType() == typeof(TLS_4_90.Device_TLS_4_90))
                        {
                            // Same steps as the TCP3500 branch, through the TLS_4_90 device API.
                            TLS_4_90.Device_TLS_4_90 device = ((TLS_4_90.Device_TLS_4_90)DeviceManager.DevList[1]);

                            // Connect
                            ///////////////////////////////////////////////
                            ///////////////////////////////////////////////
                            if (!GARDEREX_Library.COM.Connected)
                            {
                                GARDEREX_Library.COM.PortName = COMport.PortName;
                                GARDEREX_Library.COM.BaudRate = COMport.BaudRate;

                                if (device.API_TLS_4_90._ConnectToSerialPort(COMport.BaudRate, COMport.PortName))
                                {
                                    MainWindowBindingData.BtnConnectText    = "Disconnect";
                                    MainWindowBindingData.IsConnected       = true;
                                    ucBusRS485.ConnectConverter(true);

                                    cbBaudRate.IsEnabled = false;
                                    cbCOMport.IsEnabled  = false;
                                }
                            }
                            ///////////////////////////////////////////////
                        }
                        // If device is TLP7000_H048 new comm class is used, overwrites default one
                        else if (DeviceManager.DevList[1].GetType() == typeof(TLP7000_H048.Device_TLP7000_H048))
                        {
                            // Same steps as the TCP3500 branch, through the TLP7000_H048 device
                            // API.
                            TLP7000_H048.Device_TLP7000_H048 device = ((TLP7000_H048.Device_TLP7000_H048)DeviceManager.DevList[1]);
                            // Connect
                            ///////////////////////////////////////////////
                            if (!GARDEREX_Library.COM.Connected)
                            {
                                GARDEREX_Library.COM.PortName = COMport.PortName;
                                GARDEREX_Library.COM.BaudRate = COMport.BaudRate;

                                if (device.API_TLP7000_H048._ConnectToSerialPort(COMport.BaudRate, COMport.PortName))
                                {                                    
                                    MainWindowBindingData.BtnConnectText    = "Disconnect";
                                    MainWindowBindingData.IsConnected       = true;
                                    ucBusRS485.ConnectConverter(true);

                                    cbBaudRate.IsEnabled = false;
                                    cbCOMport.IsEnabled  = false;
                                }
                            }
                            ///////////////////////////////////////////////
                        }

                        ///////// Here is connecting to the COM arrangement for INV custom devices /////////////
                        else if (DeviceManager.DevList[1].GetType() == typeof(INV_08_12_24.Device_INV_08_12_24))
                        {
                            // Opens COM with the chosen port and baud rate, sets two SerialCom
                            // timer values, then enables SerialCom. It marks the link as connected
                            // without checking a result and leaves the combo boxes enabled.
                            COM.PortName = COMport.PortName;
                            COM.BaudRate = COMport.BaudRate;
                            COM.connect();

                            // The two timer values are set before EnableSerialCom so that serial
                            // handling starts with them.
                            SerialCom.TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY = 40;
                            SerialCom.TMR_TIMEOUT_VALUE = 10;

                            
                            SerialCom.EnableSerialCom(true);
                            MainWindowBindingData.BtnConnectText = "Disconnect";
                            MainWindowBindingData.IsConnected = true;
                            ucBusRS485.ConnectConverter(true);

                        }
                        ///////// Here is connecting to the COM arrangement for RCD custom devices /////////////
                        else if (DeviceManager.DevList[1].GetType() == typeof(RC_Decade.Device_RC_Decade))
                        {
                            // Same as the INV branch, but it does not set the SerialCom timers or
                            // enable SerialCom.
                            COM.PortName = COMport.PortName;
                            COM.BaudRate = COMport.BaudRate;
                            COM.connect();

                            MainWindowBindingData.BtnConnectText = "Disconnect";
                            MainWindowBindingData.IsConnected = true;                            
                            ucBusRS485.ConnectConverter(true);
                        }                        
                        else  // Connect to another devices                                                    
                            Connect();
                    }
                }
                else
                {
                    MessageBox.Show("There are devices with different protocols", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else // Disconnect
            {
                // If device is TCP3500 new comm class is used, overwrites default one
                if (DeviceManager.DevList[1].GetType() == typeof(TCP3500_24S590.Device_TCP3500_24S590))
                {
                    // Closes the library port, turns off serial handling and clears pending
                    // transmit buffers. It then unlocks the port and baud combo boxes that were
                    // locked on connect.
                    GARDEREX_Library.COM.disconnect();
                    GARDEREX_Library.SerialCom.EnableSerialCom(false);
                    GARDEREX_Library.SerialCom.ClearTxBuffers();

                    MainWindowBindingData.BtnConnectText = "Connect";
                    MainWindowBindingData.IsConnected    = false;
                    cbBaudRate.IsEnabled                 = true;
                    cbCOMport.IsEnabled                  = true;
                }
                // If device is TLS_4_90 new comm class is used, overwrites default one
                if (DeviceManager.DevList[1].GetType() == typeof(TLS_4_90.Device_TLS_4_90))
                {
                    GARDEREX_Library.COM.disconnect();
                    GARDEREX_Library.SerialCom.EnableSerialCom(false);
                    GARDEREX_Library.SerialCom.ClearTxBuffers();

                    MainWindowBindingData.BtnConnectText = "Connect";
                    MainWindowBindingData.IsConnected = false;
                    cbBaudRate.IsEnabled = true;
                    cbCOMport.IsEnabled = true;
                }
                // If device is TLP7000_H048 new comm class is used, overwrites default one
                if (DeviceManager.DevList[1].GetType() == typeof(TLP7000_H048.Device_TLP7000_H048))
                {
                    GARDEREX_Library.COM.disconnect();
                    GARDEREX_Library.SerialCom.EnableSerialCom(false);
                    GARDEREX_Library.SerialCom.ClearTxBuffers();

                    MainWindowBindingData.BtnConnectText = "Connect";
                    MainWindowBindingData.IsConnected = false;
                    cbBaudRate.IsEnabled = true;
                    cbCOMport.IsEnabled = true;
                }                
                ///////// Here is Disconnection from the COM arrangement for INV custom devices /////////////
                if (DeviceManager.DevList[1].GetType() == typeof(INV_08_12_24.Device_INV_08_12_24))
                {
                    // The combo boxes were not locked when this type connected, so only the port,
                    // serial handling and connection state are reset.
                    COM.disconnect();
                    SerialCom.EnableSerialCom(false);

                    MainWindowBindingData.BtnConnectText = "Connect";
                    MainWindowBindingData.IsConnected = false;                    
                }
                ///////// Here is Disconnection from the COM arrangement for RCD custom devices /////////////
                if (DeviceManager.DevList[1].GetType() == typeof(RC_Decade.Device_RC_Decade))
                {
                    COM.disconnect();
                    SerialCom.EnableSerialCom(false);

                    MainWindowBindingData.BtnConnectText = "Connect";
                    MainWindowBindingData.IsConnected = false;
                }
                else // Dis Connect to another devices
                    Disconnect();                                
            }

            // Reached on every path except the invalid-selection return, so the toggle button is
            // usable again.
            MainWindowBindingData.IsConnectedBtnEnabled = true;

            // Do device removing only in standard view
            if (ViewManager.bCurrentView == 1)
            {
                // Adding or removing devices is allowed only in the standard view and only while
                // disconnected.
                DeviceBtnEnable(!MainWindowBindingData.IsConnected);
            }
        }
        /// <summary>
        /// Enables or disables the add and remove device buttons together.
        /// </summary>
        public void DeviceBtnEnable (bool enable)
        {
            btnAddDevice.IsEnabled = enable;
            btnRemoveDevice.IsEnabled = enable;
        }

        /// <summary>
        /// Sets the connected text, flag and bus indicator without opening any port itself.
        /// </summary>
        private void Connect_NewSerialCom()
        {
            MainWindowBindingData.BtnConnectText = "Disconnect";
            MainWindowBindingData.IsConnected = true;
            ucBusRS485.ConnectConverter(true);
        }

        /// <summary>
        /// This function search for updates
        /// </summary>
        private void CheckForUpdates()
        {
            #region Call back from Updater class, this is called when the updater is finished and app needs to be restarted

            // CloseAndUpdate is handed to the updater both through its constructor and through
            // CallBackToCloseMethod below.
            ZennoTec.CallBackDelegate tryToShutThisDown = this.CloseAndUpdate;

            #endregion

            #region Tasks can be used insted of Thread, values can be returned and only way to catch exeption from thread.

            // A Task rather than a raw thread lets the work return a value; here the task is
            // started but never awaited.
            Task<bool> cs = new Task<bool>(() =>
            {
                try
                {
                    updater                         = new ZennoTec.Updater(tryToShutThisDown, 
                        "https://updates.example/software/sc-utility-setup-", 
                        @"\\fileserver.example\Engineering\SW\JalraRen\Bin", 
                        "https://updates.example/otherdocument/sc-utility-update.txt");


                    // Any exception from building the updater or from CheckForSetupAndRemove is
                    // swallowed, so a failed update check does not affect startup.
                    updater.CallBackToCloseMethod   = tryToShutThisDown;                                        
                    updater.CheckForSetupAndRemove();
                }
                catch { }
                
                // The result is true on every path, the catch included.
                return true; // return true if no file is there


            });
            // Change state to run
            cs.Start();

            #endregion
        }

        #region Closing & Saving setings

        /// <summary>
        /// The order matters: save settings, signal each device's receive thread to stop, wait,
        /// close the port, and only then close the devices.
        /// </summary>
        public void OnClosing()
        {
            SaveSettingsToRegistry();

            // Each flag is cleared in its own try, so a failure on one device does not stop the
            // loop for the rest.
            for (int devLstCounter = 0; devLstCounter < DeviceManager.DevList.Count; devLstCounter++)
            {
                try { DeviceManager.DevList[devLstCounter].bRxMsgExecuteThreadEnable = false; }
                catch { }
            }

            // Blocks the UI thread for 300 ms to give the receive threads time to see the cleared
            // flag before the port closes.
            System.Threading.Thread.Sleep(300);

            // A failure while closing the port is ignored so that the devices are still closed
            // below.
            try { COMport.disconnect(); }
            catch { }

            DeviceManager.CloseAllDevices();

            GC.Collect();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OnClosing();
        }

        #endregion

       
            
        /// <summary>
        /// Disconnects first, so the bus is stopped while the device list changes.
        /// </summary>
        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();

            // Load inicial types of devices
            DeviceManager.LoadDeviceTypesList();            

            // Modal dialog that offers the freshly loaded type list; the device controls are
            // updated only after it closes.
            winAddDevice winAdd = new winAddDevice(DeviceManager.AllDeviceTypesList, this);
            winAdd.ShowDialog();

            ucDev.UpdateControls();

        }

        /// <summary>
        /// Removes the device selected on the bus after the user confirms, together with its
        /// control panel.
        /// </summary>
        private void btnRemoveDevice_Click(object sender, RoutedEventArgs e)
        {
            short selectedDeviceIndex = ucBusRS485.GetSelectedDeviceIndex();
            
            // Index 0 is the Utility entry, so it can never be removed; the upper bound keeps the
            // index inside DevList.
            if (selectedDeviceIndex > 0  &&
                selectedDeviceIndex < DeviceManager.DevList.Count)
            {
                // The control's grid position is read before RemoveDevice because the entry is
                // gone afterwards.
                if (MessageBox.Show("Are you sure you want to remove selected device?.", "Information", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                    == MessageBoxResult.Yes)
                {
                    // Save control position in grid where device control panel is placed
                    short handler = DeviceManager.DevList[selectedDeviceIndex].iUserControlDeviceHandle;

                    
                        
                    // DEvice removal
                    if (DeviceManager.RemoveDevice((byte)selectedDeviceIndex))
                    {
                        // Remove device control to the grid
                        ucDev.gDeviceView.Children.RemoveAt(handler);

                        // Realod devices locations
                        ucDev.RealoadAllDevices();

                        // Refresh bus
                        ucBusRS485.RefreshBus();
                    }
                }
            }
            else
            {
                // Shown both when nothing is selected and when the Utility entry is selected.
                MessageBox.Show("No Device has been selected", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            winAbout dialog = new winAbout(this, true);
            dialog.ShowDialog();
        }

        private void cbCOMport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            COMport.PortName = (string)cbCOMport.SelectedItem; // Text still holds the previous port here
        }

        /// <summary>
        /// The read interval of every entry in DevList, Utility included, is recalculated after
        /// each baud rate change.
        /// </summary>
        private void cbBaudRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            COMport.BaudRate = Convert.ToInt32(cbBaudRate.SelectedValue);
            // Change requests interval of all active devices
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].UpdateReadInterval();
            }
        }

        /// <summary>
        /// Each time the list opens, the port list is rebuilt and the first port is selected. This
        /// replaces the user's earlier choice and raises SelectionChanged.
        /// </summary>
        private void cbCOMport_DropDownOpened(object sender, EventArgs e)
        {
            cbCOMport.ItemsSource = COMport.GetPortNames;
            cbCOMport.SelectedIndex = 0;
        }

        #region HMI

        /// <summary>
        /// Invoke is synchronous, so the call returns only after the dispatcher has run the empty
        /// delegate, letting queued work at equal or higher priority run first.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                  new ThreadStart(delegate { }));
        }

        #endregion

        #region Simple View
        /// <summary>
        /// The simple view disables the device buttons and sizes the window to its content.
        /// </summary>
        private void rbtnSimpleView_Checked(object sender, RoutedEventArgs e)
        {            
            DeviceBtnEnable(false); // Device buttons disable
            ViewManager.SimpleView();

            // Also turns off any earlier manual size, since SizeToContent takes over both axes.
            SizeToContent = SizeToContent.WidthAndHeight; // this line fits window to the content in X and Y axis

            DoEvents();
        }
        #endregion

        #region Standard  View
        /// <summary>
        /// The standard view allows the device buttons only while disconnected, matching the rule
        /// in btnConnectCOM_Click.
        /// </summary>
        private void rbtnStandardView_Checked(object sender, RoutedEventArgs e)
        {
            DeviceBtnEnable(!MainWindowBindingData.IsConnected); 
            ViewManager.StandardView();

            DoEvents();
        }
        #endregion

        #region MultiView
        /// <summary>
        /// The multi-view disables the device buttons whatever the connection state.
        /// </summary>
        private void rbtnMultiView_Checked(object sender, RoutedEventArgs e)
        {
            DeviceBtnEnable(false); // Device buttons disable
            ViewManager.MultiView();
            
            DoEvents();
        }
        #endregion

        /// <summary>
        /// The port is closed only after all device communication has stopped, so no device is
        /// still using it when it goes.
        /// </summary>
        public void Disconnect()
        {
            MainWindowBindingData.BtnConnectText = "Connect";

            DeviceManager.StopCommunicationAllDevices();
            COMport.disconnect();
            ucBusRS485.ConnectConverter(false);
            MainWindowBindingData.IsConnected = false;
        }

        /// <summary>
        /// Device communication and the connected state are set only when COMport.connect returns
        /// true; on failure nothing changes.
        /// </summary>
        public void Connect()
        {
            if (COMport.connect() == true)
            {
                DeviceManager.EnableCommunicationAllDevices();
                ucBusRS485.ConnectConverter(true);
                MainWindowBindingData.BtnConnectText = "Disconnect";
                MainWindowBindingData.IsConnected = true;
            }
        }        
        


        #region Save and Load from Registry

        /// <summary>
        /// Writes the selected port name, the baud rate index, the device count and each bus
        /// device's name and address. DevList[0] is skipped, so Utility plus three devices stores
        /// DeviceCount 3 as DeviceName1..3 and DeviceAddress1..3.
        /// </summary>
        public void SaveSettingsToRegistry()
        {
            int devCount;
            // If Obbetix registry folder does not exist, create it
            //
            RegistryKey rkey;
            rkey = Registry.CurrentUser;
            // OpenSubKey opens the key read-only, but Registry.SetValue below addresses the key by
            // its full path, so rkey serves only as the null check before writing.
            rkey = rkey.OpenSubKey("Software\\Obbetix\\JalraRen");
            if (rkey == null)
            {
                rkey = Registry.CurrentUser;
                rkey.CreateSubKey("Software\\Obbetix\\JalraRen");
            }
            //// The end - Creating Obbetix regisry folder

            if (rkey != null)
            {
                if (this.cbCOMport.SelectedItem != null)
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER" + @"\Software\Obbetix\JalraRen", "COM_Port", cbCOMport.SelectedItem.ToString());
                }

                // Saves the combo index rather than the baud rate value, so restoring depends on
                // the order of COMport.GetSupportedBaudRates.
                Registry.SetValue(@"HKEY_CURRENT_USER" + @"\Software\Obbetix\JalraRen", "BaudRate", cbBaudRate.SelectedIndex.ToString());

                // Minus one for the Utility entry at index 0.
                devCount = DeviceManager.DevList.Count - 1;
                Registry.SetValue(@"HKEY_CURRENT_USER" + @"\Software\Obbetix\JalraRen", "DeviceCount", devCount.ToString());

                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER" + @"\Software\Obbetix\JalraRen", "DeviceName" + i.ToString(), DeviceManager.DevList[i].sDevName);
                    Registry.SetValue(@"HKEY_CURRENT_USER" + @"\Software\Obbetix\JalraRen", "DeviceAddress" + i.ToString(), DeviceManager.DevList[i].bDevAddr.ToString());
                }

                rkey.Close();
            }
        }

        /// <summary>
        /// Asks the user first, then stores the port, device count, up to four bus devices and the
        /// baud rate index in application settings instead of the registry.
        /// </summary>
        public void SaveSettings()
        {
            if (MessageBox.Show("Do you want to save COM port and devices settings ? ", "Information", MessageBoxButton.YesNo, MessageBoxImage.Asterisk)
                == MessageBoxResult.Yes)
            {
                if (this.cbCOMport.SelectedIndex > -1)
                {
                    Settings.Default.sCOMPort = this.cbCOMport.SelectedItem.ToString();
                }
                ushort t = 0;
                // The count is stored minus one, which leaves out the Utility entry.
                if (ushort.TryParse(DeviceManager.DevList.Count.ToString(), out t) == true)
                {
                    Settings.Default.uiDeviceCount = (ushort)(DeviceManager.DevList.Count - 1);
                }
                // Each slot is written only if that many bus devices exist; slots beyond the
                // current count keep their earlier stored values.
                if (DeviceManager.DevList.Count > 1)
                {
                    Settings.Default.sDevice1Name = DeviceManager.DevList[1].sDevName;
                    Settings.Default.uiDevice1Address = DeviceManager.DevList[1].bDevAddr;
                    
                }
                if (DeviceManager.DevList.Count > 2)
                {
                    Settings.Default.sDevice2Name = DeviceManager.DevList[2].sDevName;
                    Settings.Default.uiDevice2Address = DeviceManager.DevList[2].bDevAddr;
                    
                }

                if (DeviceManager.DevList.Count > 3)
                {
                    Settings.Default.sDevice3Name = DeviceManager.DevList[3].sDevName;
                    Settings.Default.uiDevice3Address = DeviceManager.DevList[3].bDevAddr;
                    
                }

                if (DeviceManager.DevList.Count > 4)
                {
                    Settings.Default.sDevice4Name = DeviceManager.DevList[4].sDevName;
                    Settings.Default.uiDevice4Address = DeviceManager.DevList[4].bDevAddr;
                    
                }
                // Like the registry copy, this keeps the combo index, not the baud rate itself.
                Settings.Default.uiBitRate = (ushort)cbBaudRate.SelectedIndex;

                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Reads back what SaveSettingsToRegistry wrote. If the key is missing, no combo selection
        /// is made and no devices are added.
        /// </summary>
        public void LoadSettings()
        {
            byte newDeviceId;
            RegistryKey rkey;
            rkey = Registry.CurrentUser;
            rkey = rkey.OpenSubKey("Software\\Obbetix\\JalraRen");
            if (rkey != null)
            {
                object objCOMport;
                object objName;
                object objAddress;

                #region COM port

                // The port is selected only if its saved name is still among the current ports;
                // otherwise, or on any error, the first port is used.
                objCOMport = rkey.GetValue("COM_Port");
                if (objCOMport != null)
                {
                    try
                    {
                        if (Array.IndexOf(COMport.GetPortNames, objCOMport) > -1) cbCOMport.SelectedIndex = Array.IndexOf(COMport.GetPortNames, objCOMport);
                        else cbCOMport.SelectedIndex = 0;
                    }
                    catch { cbCOMport.SelectedIndex = 0; }
                }
                else cbCOMport.SelectedIndex = 0;

                #endregion
                #region COM BaudRate

                objCOMport = rkey.GetValue("BaudRate");
                if (objCOMport != null)
                {
                    // The stored text is the combo index; a value that won't convert falls back to
                    // index 0.
                    try { cbBaudRate.SelectedIndex = Convert.ToInt32(objCOMport); }
                    catch { cbBaudRate.SelectedIndex = 0; }
                }
                else cbBaudRate.SelectedIndex = 0;

                #endregion
                #region Get devices
                
                objCOMport = rkey.GetValue("DeviceCount");
                if (objCOMport != null && objCOMport.ToString().Length > 0)
                {
                    try
                    {
                        // A count that can't be parsed as an unsigned 16-bit value, such as a
                        // negative number, becomes 0 and no devices are loaded.
                        devicecount = Convert.ToUInt16(objCOMport.ToString());
                    }
                    catch
                    {
                        devicecount = 0;
                    }
                }
                else devicecount = 0;

                // Up to five slots are read in order. A slot is skipped if either its name or its
                // address is missing, and the loop never reads past devicecount.
                if (devicecount > 0)
                {
                    objName = rkey.GetValue("DeviceName1");
                    objAddress = rkey.GetValue("DeviceAddress1");
                    if (objName != null && objAddress != null)
                    {
                        // The name selects the device type, and Convert.ToByte parses the stored
                        // address text, so "12" gives 12. The new id then places the device on the
                        // bus and in the view.
                        DeviceManager.AddDevice(new DeviceType(objName.ToString(), null), Convert.ToByte(objAddress), out newDeviceId);
                        ucBusRS485.AddDeviceOnBus(objName.ToString(), newDeviceId, true, objAddress.ToString());
                        ViewManager.LoadDevice(newDeviceId);
                    }
                }

                if (devicecount > 1)
                {
                    objName = rkey.GetValue("DeviceName2");
                    objAddress = rkey.GetValue("DeviceAddress2");
                    if (objName != null && objAddress != null)
                    {
                        DeviceManager.AddDevice(new DeviceType(objName.ToString(), null), Convert.ToByte(objAddress), out newDeviceId);
                        ucBusRS485.AddDeviceOnBus(objName.ToString(), newDeviceId, true, objAddress.ToString());
                        ViewManager.LoadDevice(newDeviceId);
                    }
                }

                if (devicecount > 2)
                {
                    objName = rkey.GetValue("DeviceName3");
                    objAddress = rkey.GetValue("DeviceAddress3");
                    if (objName != null && objAddress != null)
                    {
                        DeviceManager.AddDevice(new DeviceType(objName.ToString(), null), Convert.ToByte(objAddress), out newDeviceId);
                        ucBusRS485.AddDeviceOnBus(objName.ToString(), newDeviceId, true, objAddress.ToString());
                        ViewManager.LoadDevice(newDeviceId);
                    }
                }

                if (devicecount > 3)
                {
                    objName = rkey.GetValue("DeviceName4");
                    objAddress = rkey.GetValue("DeviceAddress4");
                    if (objName != null && objAddress != null)
                    {
                        DeviceManager.AddDevice(new DeviceType(objName.ToString(), null), Convert.ToByte(objAddress), out newDeviceId);
                        ucBusRS485.AddDeviceOnBus(objName.ToString(), newDeviceId, true, objAddress.ToString());
                        ViewManager.LoadDevice(newDeviceId);
                    }
                }

                if (devicecount > 4)
                {
                    objName = rkey.GetValue("DeviceName5");
                    objAddress = rkey.GetValue("DeviceAddress5");
                    if (objName != null && objAddress != null)
                    {
                        DeviceManager.AddDevice(new DeviceType(objName.ToString(), null), Convert.ToByte(objAddress), out newDeviceId);
                        ucBusRS485.AddDeviceOnBus(objName.ToString(), newDeviceId, true, objAddress.ToString());
                        ViewManager.LoadDevice(newDeviceId);
                    }
                }

                #endregion

                // Closes the read-only key opened above.
                rkey.Close();
            }
        }

        #endregion

        /// <summary>
        /// Opens a chart window without an owner; it stays open independently of this window.
        /// </summary>
        private void btnCharts_Click(object sender, RoutedEventArgs e)
        {
            chart ss = new chart();
            ss.Show();
        }

        private void btnUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Starts TelreLio with the update found by CheckForUpdates; CloseAndUpdate then exits.
            updater.StartInstall();
        }
    }
}
