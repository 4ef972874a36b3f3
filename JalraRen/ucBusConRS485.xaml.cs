/*
 * Shows the devices on an RS485 bus as toggle buttons and keeps at most one of them checked. Slot
 * 0 of saDevicesOnBus is the utility and slots 1 to 5 are PS0 to PS4. The converter has its own
 * button outside the array. Checking a button asks ViewManager to show that device and unchecks
 * the others, whose Unchecked handlers ask winMain.ucDev to hide them. AddDeviceOnBus,
 * RemoveDeviceFromBus and RefreshBus bring the slots in line with DeviceManager.DevList.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for ucBusConRS485.xaml
    /// </summary>
    public partial class ucBusConnection : UserControl
    {
        /// <summary>
        /// Values double as slot numbers: Utility is 0 and PS0 to PS4 are 1 to 5, the indexes
        /// passed to ShowDeviceOnScreen and HideDeviceFromScreen. Converter is 6, past the end of
        /// saDevicesOnBus.
        /// </summary>
        public enum eRS485Dev
        {
            Utility = 0,
            PS0, PS1, PS2, PS3, PS4,
            Converter = 6
        }
        /// <summary>
        /// Bundles the controls of one bus slot. enable is set true when the slot is shown and
        /// false when it is collapsed. connection is null for the utility slot, which has no line
        /// drawn.
        /// </summary>
        public class sDeviceBus
        {
            public ToggleButton btn;
            public bool enable;
            public System.Windows.Shapes.Rectangle connection;
            public Label deviceName;
            public Label deviceAddress;

            public sDeviceBus(ToggleButton _btn, Label _deviceName, Label _deviceAddress, bool _enable, System.Windows.Shapes.Rectangle _rec)
            {
                btn = _btn;
                enable = _enable;
                connection = _rec;
                deviceAddress = _deviceAddress;
                deviceName = _deviceName;
            }
        }
        /// <summary>
        /// The order must stay Utility, PS0 to PS4, because callers index this array by eRS485Dev
        /// value.
        /// </summary>
        public sDeviceBus[] saDevicesOnBus;

        private winMainWindow winMain;

        /// <summary>
        /// PS buttons and their lines start collapsed and the converter starts disabled. They
        /// appear only when a device is added, the bus is refreshed or ConnectConverter(true) is
        /// called.
        /// </summary>
        public ucBusConnection(winMainWindow win)
        {
            InitializeComponent();
            winMain = win;
            tbtnPS0.Visibility = Visibility.Collapsed;
            tbtnPS1.Visibility = Visibility.Collapsed;
            tbtnPS2.Visibility = Visibility.Collapsed;
            tbtnPS3.Visibility = Visibility.Collapsed;
            tbtnPS4.Visibility = Visibility.Collapsed;

            recPS0Connection.Visibility = Visibility.Collapsed;
            recPS1Connection.Visibility = Visibility.Collapsed;
            recPS2Connection.Visibility = Visibility.Collapsed;
            recPS3Connection.Visibility = Visibility.Collapsed;
            recPS4Connection.Visibility = Visibility.Collapsed;

            recConverterConnection.Visibility = Visibility.Collapsed;
            tbtnConverter.IsEnabled = false;

            saDevicesOnBus = new sDeviceBus[]{
                new sDeviceBus(tbtnUtility, t485name, t485address, false, null),

                new sDeviceBus(tbtnPS0, ps0name, ps0address, false, recPS0Connection),
                new sDeviceBus(tbtnPS1, ps1name, ps1address, false, recPS1Connection),
                new sDeviceBus(tbtnPS2, ps2name, ps2address, false, recPS2Connection),
                new sDeviceBus(tbtnPS3, ps3name, ps3address, false, recPS3Connection),
                new sDeviceBus(tbtnPS4, ps4name, ps4address, false, recPS4Connection),
            };
        }

        /// <summary>
        /// If ShowDeviceOnScreen fails, the button is set back to unchecked, which raises
        /// tbtnPS0_Unchecked and hides slot 1. On success, the other buttons are unchecked only
        /// after the device is shown. The PS1 to PS4 handlers repeat this for slots 2 to 5.
        /// </summary>
        private void tbtnPS0_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen(1))
                UncheckAllDevices(1);
            else
                tbtnPS0.IsChecked = false;
        }

        private void tbtnPS1_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen(2))
                UncheckAllDevices(2);
            else
                tbtnPS1.IsChecked = false;
        }

        private void tbtnPS2_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen(3))
                UncheckAllDevices(3);
            else
                tbtnPS2.IsChecked = false;
        }

        private void tbtnPS3_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen(4))
                UncheckAllDevices(4);
            else
                tbtnPS3.IsChecked = false;
        }

        private void tbtnPS4_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewManager.ShowDeviceOnScreen(5))
                UncheckAllDevices(5);
            else
                tbtnPS4.IsChecked = false;
        }

        /// <summary>
        /// Adding 1 maps PSn to slot n+1, e.g. PS0 to 1. Any exception thrown by ucDev is caught
        /// and dropped.
        /// </summary>
        private void tbtnPS0_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(0 + 1);
            }
            catch (Exception ex) { };
        }

        private void tbtnPS1_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(1 + 1);
            }
            catch (Exception ex) { };
        }

        private void tbtnPS2_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(2 + 1);
            }
            catch (Exception ex) { };
        }

        private void tbtnPS3_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(3 + 1);
            }
            catch (Exception ex) { };
        }

        private void tbtnPS4_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(4 + 1);
            }
            catch (Exception ex) { };
        }

        private void ucBusControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A name equal to "utility" in any case is written on the button itself. Other names go on
        /// the name and address labels, e.g. address "12" shows as "[12]". Passing bShowDevice
        /// checks the button, which raises its Checked handler, so the device is shown and the rest
        /// are unchecked.
        /// </summary>
        public void AddDeviceOnBus(string sDevName, byte bDevIdx, bool bShowDevice, string bDevAddress)
        {
            if (sDevName.ToLower() == "utility")
            {
                saDevicesOnBus[bDevIdx].btn.Content = sDevName;
            }
            else
            {
                saDevicesOnBus[bDevIdx].deviceName.Content = sDevName;
                saDevicesOnBus[bDevIdx].deviceAddress.Content = "[" + bDevAddress.ToString() + "]";
            }

            saDevicesOnBus[bDevIdx].btn.Visibility = Visibility.Visible;
            saDevicesOnBus[bDevIdx].enable = true;

            if (saDevicesOnBus[bDevIdx].connection != null)
            {
                saDevicesOnBus[bDevIdx].connection.Visibility = Visibility.Visible;
            }
            if (bShowDevice)
                saDevicesOnBus[bDevIdx].btn.IsChecked = true;
        }

        /// <summary>
        /// Only visibility and enable change. IsChecked is left as it is, so no Unchecked handler
        /// runs here.
        /// </summary>
        public void RemoveDeviceFromBus(byte bDevIdx)
        {
            saDevicesOnBus[bDevIdx].btn.Visibility = Visibility.Collapsed;
            saDevicesOnBus[bDevIdx].enable = false;
            if (saDevicesOnBus[bDevIdx].connection != null)
                saDevicesOnBus[bDevIdx].connection.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves only bDevID checked. A PS or utility button going from checked to unchecked
        /// raises its Unchecked handler, which hides that device. For example, bDevID 3 (PS2)
        /// clears PS0, PS1, PS3, PS4, the utility and the converter.
        /// </summary>
        private void UncheckAllDevices(byte bDevID)
        {
            if (bDevID != (byte)eRS485Dev.PS0)
                tbtnPS0.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS1)
                tbtnPS1.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS2)
                tbtnPS2.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS3)
                tbtnPS3.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.PS4)
                tbtnPS4.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.Utility)
                tbtnUtility.IsChecked = false;
            if (bDevID != (byte)eRS485Dev.Converter)
                tbtnConverter.IsChecked = false;

        }

        /// <summary>
        /// Unlike the PS handlers, this unchecks the others first and ignores the result of
        /// ShowDeviceOnScreen. It then hides the EEPROM, calibration and upload tab buttons.
        /// </summary>
        private void tbtnUtility_Checked(object sender, RoutedEventArgs e)
        {
            UncheckAllDevices((byte)eRS485Dev.Utility);
            ViewManager.ShowDeviceOnScreen(0);
            winMain.ucDev.rbtnEepromTabShow.Visibility = Visibility.Collapsed;
            winMain.ucDev.rbtnCalibrationTabShow.Visibility = Visibility.Collapsed;
            winMain.ucDev.rbtnUploadTabShow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// UpdateControls runs even when hiding slot 0 throws, because the exception is caught
        /// first.
        /// </summary>
        private void tbtnUtility_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                winMain.ucDev.HideDeviceFromScreen(0);
            }
            catch (Exception ex) { };
            winMain.ucDev.UpdateControls();
        }

        /// <summary>
        /// Does not call ShowDeviceOnScreen. It only hides four tab buttons and unchecks every
        /// other device.
        /// </summary>
        private void tbtnConverter_Checked(object sender, RoutedEventArgs e)
        {
            winMain.ucDev.rbtnDebugTabShow.Visibility = Visibility.Collapsed;
            winMain.ucDev.rbtnEepromTabShow.Visibility = Visibility.Collapsed;
            winMain.ucDev.rbtnCalibrationTabShow.Visibility = Visibility.Collapsed;
            winMain.ucDev.rbtnUploadTabShow.Visibility = Visibility.Collapsed;
            UncheckAllDevices((byte)eRS485Dev.Converter);
        }

        /// <summary>
        /// The converter is kept outside saDevicesOnBus, so its line and button are switched here
        /// rather than by AddDeviceOnBus or RemoveDeviceFromBus.
        /// </summary>
        public void ConnectConverter(bool bEnable)
        {
            if (bEnable)
            {
                recConverterConnection.Visibility = Visibility.Visible;
                tbtnConverter.IsEnabled = true;
            }
            else
            {
                recConverterConnection.Visibility = Visibility.Collapsed;
                tbtnConverter.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns the first checked slot, or -1 when none is checked. IsChecked is a nullable
        /// bool, so an indeterminate button counts as unchecked.
        /// </summary>
        public short GetSelectedDeviceIndex()
        {
            short index = -1;
            for (short i = 0; i < DeviceManager.bDevCountMax; i++)
            {
                if (saDevicesOnBus[i].btn.IsChecked == true)
                {
                    return i;
                }
            }
            return index;
        }

        /// <summary>
        /// Slots below DevList.Count get that entry's name and address, and the rest are collapsed.
        /// As with the utility in AddDeviceOnBus, slot 0 writes its name on the button. Its null
        /// connection makes the line assignment throw, which the empty catch absorbs. Each present
        /// button is unchecked, so a device that was shown is hidden through its Unchecked handler.
        /// </summary>
        public void RefreshBus()
        {
            for (int i = 0; i < DeviceManager.bDevCountMax; i++)
            {
                if (i < DeviceManager.DevList.Count)
                {
                    if (i == 0)
                        saDevicesOnBus[i].btn.Content = DeviceManager.DevList[i].sDevName;
                    else
                    {
                        saDevicesOnBus[i].deviceName.Content = DeviceManager.DevList[i].sDevName;
                        saDevicesOnBus[i].deviceAddress.Content = "[" + DeviceManager.DevList[i].bDevAddr.ToString() + "]";
                    }

                    saDevicesOnBus[i].btn.Visibility = Visibility.Visible;
                    saDevicesOnBus[i].enable = true;
                    try
                    {
                        saDevicesOnBus[i].connection.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex) { };
                    saDevicesOnBus[i].btn.IsChecked = false;
                }
                else
                {
                    saDevicesOnBus[i].btn.Visibility = Visibility.Collapsed;
                    saDevicesOnBus[i].enable = false;
                    if (saDevicesOnBus[i].connection != null)
                        saDevicesOnBus[i].connection.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void EnableBusForUser(bool bEnable)
        {
        }
    }
}
