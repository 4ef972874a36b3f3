/*
 * Draws the RS485 bus panel, with a toggle button and a connection rectangle for the utility, five
 * power supply slots and a converter. Checking a device button unchecks the others. Slots are
 * addressed through saDevicesOnBus by eRS485Dev value, while the converter has no table entry and
 * uses its own controls. Checking a supply button asks ViewManager to show that device and undoes
 * the check if it is refused; unchecking hides the device through the main window's device view.
 * AddDeviceOnBus, RemoveDeviceFromBus and RefreshBus show or hide slots as devices come and go,
 * and GetSelectedDeviceIndex reports which slot is checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO.Ports ;

namespace GardeRex_Utility
{
    /// <summary>
    /// User interface that represents connections to the different bus
    /// </summary>
    public partial class ucBusConnection : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Enum that list all possible device on bus
        /// N value of devices corresponds to index N of saDevicesOnBus[]
        /// </summary>
        public enum eRS485Dev : int { Utility, PS0, PS1, PS2, PS3, PS4, Converter }
       
        /// <summary>
        /// Define structure to manage device like button + connections
        /// </summary>
        public struct sDeviceBus
        {
            public ToggleButton btn;                // UI button
            /// <summary>
            /// Set together with the button's visibility by AddDeviceOnBus, RemoveDeviceFromBus and
            /// RefreshBus.
            /// </summary>
            public bool enable;                     // Refresh control that button and connection are visible or not
            /// <summary>
            /// Null for the Utility slot, which is why code touching it is null-checked or wrapped
            /// in try/catch.
            /// </summary>
            public Rectangle connection;            // Connection drawning

            public sDeviceBus(ToggleButton _btn, bool _enable, Rectangle _rec )
            {
                btn = _btn;
                enable = _enable;
                connection = _rec;
            }
        }

        /// <summary>
        /// Six entries in eRS485Dev order, Utility through PS4, filled once in the constructor.
        /// </summary>
        public sDeviceBus[] saDevicesOnBus;         // Table of devices
        /// <summary>
        /// Gives access to the device view (ucDev), used to hide devices and change its tab
        /// buttons.
        /// </summary>
        private winMainWindow winMain;              // Reference to mainmindow

        /// <summary>
        /// Create UI Bus
        /// </summary>
        public ucBusConnection(winMainWindow win)
        {
            InitializeComponent();
            winMain = win;

            // Make all devices invisible
            tbtnPS0.Visibility = System.Windows.Visibility.Hidden;
            tbtnPS1.Visibility = System.Windows.Visibility.Hidden;
            tbtnPS2.Visibility = System.Windows.Visibility.Hidden;
            tbtnPS3.Visibility = System.Windows.Visibility.Hidden;
            tbtnPS4.Visibility = System.Windows.Visibility.Hidden;
            recPS0Connection.Visibility = System.Windows.Visibility.Hidden;
            recPS1Connection.Visibility = System.Windows.Visibility.Hidden;
            recPS2Connection.Visibility = System.Windows.Visibility.Hidden;
            recPS3Connection.Visibility = System.Windows.Visibility.Hidden;
            recPS4Connection.Visibility = System.Windows.Visibility.Hidden;
            recConverterConnection.Visibility = System.Windows.Visibility.Hidden;
            // The converter button stays disabled until ConnectConverter(true) is called.
            tbtnConverter.IsEnabled = false;

            // Messgae to controll screen showing and connection
            saDevicesOnBus = new sDeviceBus[] {
                new sDeviceBus ( tbtnUtility  , false, null         ),
                new sDeviceBus ( tbtnPS0      , false, recPS0Connection),
                new sDeviceBus ( tbtnPS1      , false, recPS1Connection),
                new sDeviceBus ( tbtnPS2      , false, recPS2Connection),    
                new sDeviceBus ( tbtnPS3      , false, recPS3Connection),        
                new sDeviceBus ( tbtnPS4      , false, recPS4Connection)       
            };
        }

        /// <summary>
        /// Asks ViewManager to show PS0. On success every other button is unchecked so only this
        /// one stays selected; otherwise the check is reverted, which raises this button's
        /// Unchecked event. The PS1 to PS4 handlers below follow the same pattern.
        /// </summary>
        private void tbtnPS0_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.PS0))
            {
                UncheckAllDevices((byte)eRS485Dev.PS0);
            }
            else
            {
                tbtnPS0.IsChecked = false;
            }
        }

        private void tbtnPS1_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.PS1))
            {
                UncheckAllDevices((byte)eRS485Dev.PS1);
            }
            else
            {
                tbtnPS1.IsChecked = false;
            }
        }

        private void tbtnPS2_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.PS2))
            {
                UncheckAllDevices((byte)eRS485Dev.PS2);
            }
            else
            {
                tbtnPS2.IsChecked = false;
            }
        }

        private void tbtnPS3_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.PS3))
            {
                UncheckAllDevices((byte)eRS485Dev.PS3);
            }
            else
            {
                tbtnPS3.IsChecked = false;
            }

        }

        private void tbtnPS4_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.PS4))
            {
                UncheckAllDevices((byte)eRS485Dev.PS4);
            }
            else
            {
                tbtnPS4.IsChecked = false;
            }

        }

        /// <summary>
        /// Any exception from the hide call is swallowed, so neither a rollback after a refused
        /// show nor a normal deselection throws here. The PS1 to PS4 handlers below do the same.
        /// </summary>
        private void tbtnPS0_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.PS0);
            }
            catch { }
        }

        private void tbtnPS1_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.PS1);
            }
            catch { }
        }

        private void tbtnPS2_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.PS2);
            }
            catch { }

        }

        private void tbtnPS3_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.PS3);
            }
            catch { }
        }

        private void tbtnPS4_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.PS4);
            }
            catch { }
        }

        private void ucBusControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Add device on bus
        /// </summary>
        /// <param name="sDevName">Device name to show on UI</param>
        /// <param name="bDevIdx">Index in saDevicesOnBus[]</param>
        /// <param name="bShowDevice">Show device on screen at connection</param>
        public void AddDeviceOnBus(string sDevName, byte bDevIdx, bool bShowDevice, string bDevAddress)
        {
            // Utility, in any letter case, keeps its bare name; other devices get the address as a
            // prefix, e.g. sDevName "Supply" with bDevAddress "3" gives "[3] Supply". bDevIdx must
            // be 0 to 5.
            if (sDevName .ToLower () == "utility")
                saDevicesOnBus[bDevIdx].btn.Content = sDevName;
            else
                saDevicesOnBus[bDevIdx].btn.Content = "[" + bDevAddress.ToString () + "] " + sDevName;

            saDevicesOnBus[bDevIdx].btn.Visibility = System.Windows.Visibility.Visible;
            saDevicesOnBus[bDevIdx].enable = true;
            // The Utility slot has a null rectangle, and the exception this raises is swallowed.
            try { saDevicesOnBus[bDevIdx].connection.Visibility = System.Windows.Visibility.Visible; }
            catch { }
           // Checking the button runs its Checked handler, which tries to bring the device on
           // screen.
           if (bShowDevice) saDevicesOnBus[bDevIdx].btn.IsChecked = true;
        }

        /// <summary>
        /// Remove device from bus
        /// </summary>
        /// <param name="bDevIdx">Index in saDevicesOnBus[]</param>
        public void RemoveDeviceFromBus(byte bDevIdx)
        {
            // Only hides the slot; the button's checked state is left unchanged.
            saDevicesOnBus[bDevIdx].btn.Visibility = System.Windows.Visibility.Hidden ;
            saDevicesOnBus[bDevIdx].enable = false;
            // The Utility slot has no connection rectangle.
            if (saDevicesOnBus[bDevIdx].connection != null)
                saDevicesOnBus[bDevIdx].connection.Visibility = System.Windows.Visibility.Hidden;
        }

        public void EnableBusForUser(bool bEnable)
        {
        }

        /// <summary>
        /// Make all devices unselected when a device is showing on screen
        /// </summary>
        /// <param name="bDevID">device to captured</param>
        private void UncheckAllDevices(byte bDevID)
        {
            // Setting IsChecked to false on a checked button raises its Unchecked event, so the
            // views of previously selected devices are hidden through their Unchecked handlers.
            // The button for bDevID is left alone.
            if (bDevID != (byte)eRS485Dev.PS0) tbtnPS0.IsChecked = false ;
            if (bDevID != (byte)eRS485Dev.PS1) tbtnPS1.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS2) tbtnPS2.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS3) tbtnPS3.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS4) tbtnPS4.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.Utility) tbtnUtility.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.Converter) tbtnConverter.IsChecked = false;
        }

        private void tbtnUtility_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike the supply handlers, the other buttons are unchecked before the show call,
            // and the result of the call is ignored.
            UncheckAllDevices((byte)eRS485Dev.Utility);
            ViewManager.ShowDeviceOnScreen((byte)eRS485Dev.Utility);
            // Runs after the show call so these settings take effect last, leaving the Utility
            // view with only the Info and Monitor tab buttons.
            winMain.ucDev.rbtnDebugTabShow.Visibility = System.Windows.Visibility.Hidden;
            winMain.ucDev.rbtnEepromTabShow.Visibility = System.Windows.Visibility.Hidden;
            winMain.ucDev.rbtnCalibrationTabShow.Visibility = System.Windows.Visibility.Hidden;
			winMain.ucDev.rbtnUploadTabShow.Visibility = System.Windows.Visibility.Hidden;
        }

        private void tbtnUtility_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen((byte)eRS485Dev.Utility);
            }
            catch { }
            // Passing an empty array keeps the tab labels and makes the Upload and Eeprom buttons
            // visible again, plus Debug and Calibration when the license level allows. This undoes
            // what tbtnUtility_Checked hid.
            winMain.ucDev.UpdateControls(new string[] { });
        }

        private void tbtnConverter_Checked(object sender, RoutedEventArgs e)
        {
            // Hides the same four tab buttons as the Utility handler but asks ViewManager to show
            // nothing.
            winMain.ucDev.rbtnDebugTabShow.Visibility = System.Windows.Visibility.Hidden;
            winMain.ucDev.rbtnEepromTabShow.Visibility = System.Windows.Visibility.Hidden;
            winMain.ucDev.rbtnCalibrationTabShow.Visibility = System.Windows.Visibility.Hidden;
            winMain.ucDev.rbtnUploadTabShow.Visibility = System.Windows.Visibility.Hidden;

            UncheckAllDevices((byte)eRS485Dev.Converter);
        }

        /// <summary>
        /// Shows or hides the converter link and enables or disables its button at the same time.
        /// </summary>
        public void ConnectConverter(bool bEnable)
        {
            if (bEnable)
            {
                recConverterConnection.Visibility = System.Windows.Visibility.Visible;
                tbtnConverter.IsEnabled = true;
            }
            else
            {
                recConverterConnection.Visibility = System.Windows.Visibility.Hidden;
                tbtnConverter.IsEnabled = false;
            }
        }

        /// <summary>
        /// Usefull function that determine index of device selected
        /// </summary>
        /// <returns>return index value or eRS485Dev</returns>
        public short GetSelectedDeviceIndex()
        {
            // Returns the index of the first checked slot, e.g. 2 when PS1 is checked, or -1 when
            // none is checked. Checking a device unchecks the rest, so the first match is the
            // current selection.
            for (short i = 0; i < DeviceManager.bDevCountMax; i++)
            {
                if (saDevicesOnBus[i].btn.IsChecked == true)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Refresh all iNetBus display
        /// </summary>
        public void RefreshBus()
        {
            // Rebuilds the panel from DeviceManager.DevList. Slot i shows DevList[i] when i is
            // below the list count and is hidden otherwise; e.g. with three devices, slots 0 to 2
            // (Utility, PS0, PS1) are shown. Labels set here carry no address prefix.
            for (int i = 0; i < DeviceManager.bDevCountMax; i++)
            {  
               
               if ( i < DeviceManager.DevList.Count())
               {
                   saDevicesOnBus[i].btn.Content = DeviceManager.DevList[i].sDevName;
                   saDevicesOnBus[i].btn.Visibility = System.Windows.Visibility.Visible;
                   saDevicesOnBus[i].enable = true;
                   try
                   {
                       saDevicesOnBus[i].connection.Visibility = System.Windows.Visibility.Visible;
                   }
                   catch { }
                   // Every shown slot is deselected, which raises Unchecked for any button that
                   // was checked and so hides its view.
                   saDevicesOnBus[i].btn.IsChecked = false;

               }
               else
               {
                   saDevicesOnBus[i].btn.Visibility = System.Windows.Visibility.Hidden;
                   saDevicesOnBus[i].enable = false;
                   // The Utility slot (0) has no connection rectangle.
                   if (saDevicesOnBus[i].connection != null)
                       saDevicesOnBus[i].connection.Visibility = System.Windows.Visibility.Hidden;
               }
            }
        }
    }
}
