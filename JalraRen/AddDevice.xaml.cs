/*
 * Lets the user pick one of the device types passed in by the caller and enter its bus address,
 * then adds that device. DeviceManager registers the device first, then the main window's RS485
 * bus control shows it and ViewManager loads its view. The constructor stores the list and main
 * window, and the list is bound to the list box when the window loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;


namespace JalraRen
{
    /// <summary>
    /// Interaction logic for winAddDevice.xaml
    /// </summary>
    public partial class winAddDevice : Window
    {
        winMainWindow winMain;
        public int iPassedLicence = 0;
        ObservableCollection<DeviceType> List;

        public winAddDevice(ObservableCollection<DeviceType> DevList, winMainWindow win)
        {
            List = DevList;
            winMain = win;
            InitializeComponent();
        }

        /// <summary>
        /// Close a form at once 
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Select device to add to or replace in the list of current devices
        /// </summary>
        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.AppStarting;
            byte RealAddress;
            if (lbDevList.SelectedItem != null)
            {
                try
                {
                    // Convert.ToByte throws on non-numeric text or values above 255, and the catch
                    // reports that as an invalid address. A false result from AddDevice is
                    // reported as the device limit being reached.
                    if (DeviceManager.AddDevice((DeviceType)lbDevList.SelectedItem, Convert.ToByte(tbAddress.Text), out RealAddress))          //if device can be added
                    {
                        // Only addresses 1 to 254 go on to the bus; for example, "12" passes,
                        // while "0" or "255" shows the out-of-range message.
                        if (Convert.ToByte(tbAddress.Text) > 0 && Convert.ToByte(tbAddress.Text) < 255)
                        {
                            // Passes the address returned by DeviceManager as well as the typed
                            // text.
                            winMain.ucBusRS485.AddDeviceOnBus(((DeviceType)lbDevList.SelectedItem).sDevName, RealAddress, true, tbAddress.Text);
                            ViewManager.LoadDevice(RealAddress);
                        }
                        else
                            MessageBox.Show("Power Supply address is out of range." + System.Environment.NewLine +
                                            "Please set new address", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                        MessageBox.Show("Maximum number of devices has been reached." + System.Environment.NewLine +
                            "It is not possible to add another new device.", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch
                {
                    MessageBox.Show("Power Supply address is invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                MessageBox.Show("No device has been selected.", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
            // The cursor is reset and the window closed on every path, including errors, so a
            // failed attempt needs the dialog reopened.
            Cursor = Cursors.Arrow;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbDevList.ItemsSource = List;
            // Puts the caret in the address box so the user can type at once.
            Keyboard.Focus(tbAddress);
        }
    }
}
