/*
 * A dialog that lets the user pick a device type and give it a bus address, then registers it with
 * DeviceManager. On success it adds the device to the RS485 bus view, loads its control through
 * ViewManager and closes. If any check fails, a message is shown and the window stays open.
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
        public int iPassedLicence = -1;
        private winMainWindow winMain;
        /// <summary>
        /// These are the device types offered in lbDevList, bound as its ItemsSource when the
        /// window loads.
        /// </summary>
        private ObservableCollection<DeviceType> List;

        public winAddDevice(ObservableCollection<DeviceType> DevList, winMainWindow win)
        {
            List = DevList;
            winMain = win;
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }    

        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            if (lbDevList.SelectedItem != null)
            {
                byte bDevIdx;
                byte bAddress;

                // TryParse fails for non-numeric text or anything above 255, for example "abc" or
                // "256", and those cases get the invalid-address message.
                if (Byte.TryParse(tbAddress.Text, out bAddress))
                {
                    // The lower bound always holds for a byte, so this only rejects 255, which
                    // parses but is reported as out of range.
                    if (bAddress >=0 && bAddress < 255)
                    {
                        // A false result is reported as the device limit being reached. On
                        // success, bDevIdx holds the new device's index, which is passed to the
                        // bus view and to ViewManager.
                        if (DeviceManager.AddDevice((DeviceType)lbDevList.SelectedItem, bAddress, out bDevIdx))
                        {
                            winMain.ucBusRS485.AddDeviceOnBus(((DeviceType)lbDevList.SelectedItem).sDevName, bDevIdx, true, tbAddress.Text);
                            ViewManager.LoadDevice(bDevIdx);
                            Close();
                        }
                        else
                        {
                            MessageBox.Show("Maximum number of devices has been reached." + Environment.NewLine +
                            "It is not possible to add another new device.", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        }
                    }
                    else
                    {
                        MessageBox.Show("Power Supply address is out of range." + Environment.NewLine
                        + "Please set new address", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Power Supply address is invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                MessageBox.Show("No device has been selected.", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lbDevList.ItemsSource = List;
            // Places the caret in the address box so the user can type an address right after
            // picking a device type.
            Keyboard.Focus(tbAddress);            
        }
    }
}
