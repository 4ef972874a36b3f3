/*
 * Hosts each device's own user control in row 1, column 0 of the gDeviceView grid and controls
 * which one is visible and which of its six tabs is shown. Each control is added to the grid's
 * children, and the child index returned by Add is stored on the device as
 * iUserControlDeviceHandle. The show and hide calls use that handle to find the control. Six radio
 * buttons map, in enum order, to tab indices 0 to 5 and forward each choice to SelectTab on the
 * device at DeviceManager.bOnScreenDevIndex. The Debug and Calibration buttons are only visible
 * under a master license.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for ucDeviceView.xaml
    /// </summary>
    public partial class ucDeviceView : UserControl
    {
        // Index of Tabs
        public enum eTabsIdx : int
        {
            /// <summary>
            /// Values run 0 to 5 and match both the order of rbtnaTabControlButtons and the index
            /// each tab button handler passes to SelectTab.
            /// </summary>
            eTabInfo,
            eTabMonitor,
            eTabUpload,
            eTabEeprom,
            eTabCalibration,
            eTabDebug
        }

        public ToggleButton[] tbTabControlButtons;
        public RadioButton[] rbtnaTabControlButtons;

        public ucDeviceView()
        {
            InitializeComponent();
            // The array order must follow eTabsIdx, because ShowDeviceOnScreen indexes it with the
            // device's saved tab number to check the matching button.
            rbtnaTabControlButtons = new RadioButton[6] { rbtnInfoTabShow, rbtnMonitorTabShow, rbtnUploadTabShow, rbtnEepromTabShow, rbtnCalibrationTabShow, rbtnDebugTabShow };
            UpdateControls();
        }

        /// <summary>
        /// Re-reads License.isMasterLicense on each call, so button visibility reflects the license
        /// as of the latest call, from the constructor or from ShowDeviceOnScreen.
        /// </summary>
        public void UpdateControls()
        {
            //set visibility of some control to collapsed
            if(!License.isMasterLicense)
            {
                rbtnDebugTabShow.Visibility = Visibility.Collapsed;
                rbtnCalibrationTabShow.Visibility = Visibility.Collapsed;
            }
            else
            {
                rbtnDebugTabShow.Visibility = Visibility.Visible;
                rbtnCalibrationTabShow.Visibility = Visibility.Visible;
            }
            rbtnEepromTabShow.Visibility = Visibility.Visible;
            rbtnUploadTabShow.Visibility = Visibility.Visible;
        }

        private UserControl ucDevControl;
        
        private void ucDevice_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking the Info button raises its Checked handler, which selects tab 0 on the
            // on-screen device.
            rbtnInfoTabShow.IsChecked = true;
        }

        public void LoadDevice(ushort uiDevIndex)
        {
            // Places one device's control in the grid row below the tab buttons and records its
            // child position as the handle used later to show or hide it.
            ucDevControl = DeviceManager.DevList[uiDevIndex].ucDevice;
          
            Grid.SetColumn(ucDevControl, 0);
            Grid.SetRow(ucDevControl, 1);

            // Children.Add returns the new child's position, which is narrowed to short to fit the
            // handle field.
            DeviceManager.DevList[uiDevIndex].iUserControlDeviceHandle = (short)(gDeviceView.Children.Add(ucDevControl));
            if (DeviceManager.DevList.Count > 0)
            {
                // This resets the device currently on screen to tab 0, which is not necessarily
                // the device just added.
                DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(0);
            }
        }

        public void LoadAllDevices()
        {
            // Starts at 1, so the device at index 0 is not added here, and each added control
            // starts collapsed until ShowDeviceOnScreen makes it visible.
            for (int i = 1; i < DeviceManager.DevList.Count; i++)
            {
                Grid.SetColumn(DeviceManager.DevList[i].ucDevice, 0);
                Grid.SetRow(DeviceManager.DevList[i].ucDevice, 1);
                DeviceManager.DevList[i].iUserControlDeviceHandle = (short)(gDeviceView.Children.Add(DeviceManager.DevList[i].ucDevice));
                DeviceManager.DevList[i].ucDevice.Visibility = Visibility.Collapsed;
            }
        }

        public void UnLoadAllDevices()
        {
            for (int i = 1; i < DeviceManager.DevList.Count; i++)
            {
                // Looks up the control's current position instead of using its stored handle,
                // because each removal shifts later children down. Index 0 is skipped here as
                // well.
                gDeviceView.Children.RemoveAt(gDeviceView.Children.IndexOf(DeviceManager.DevList[i].ucDevice));
            }
        }

        public void RealoadAllDevices()
        {
            // Rebuilds every device's handle by matching Uid against the grid children, because
            // positions shift when children are added or removed. A device with no matching child
            // keeps its old handle.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                for (int j = 0; j < gDeviceView.Children.Count; j++)
                {
                    if(gDeviceView.Children[j].Uid == DeviceManager.DevList[i].ucDevice.Uid)
                    {
                        DeviceManager.DevList[i].iUserControlDeviceHandle = (short)j;
                    }
                }
            }
        }

        public void ShowDeviceOnScreen(byte bIdx)
        {
            this.Visibility = Visibility.Visible;
            // This is set before the buttons are touched so that the tab handlers fired below act
            // on this device.
            DeviceManager.bOnScreenDevIndex = bIdx;
            gDeviceView.Children[DeviceManager.DevList[bIdx].iUserControlDeviceHandle].Visibility = Visibility.Visible;

            // Checking the saved tab's button fires its Checked handler only if that button was
            // unchecked. The explicit SelectTab call that follows applies the tab even when the
            // button was already checked.
            rbtnaTabControlButtons[DeviceManager.DevList[bIdx].GetSelectedTab()].IsChecked = true;
            DeviceManager.DevList[bIdx].SelectTab(DeviceManager.DevList[bIdx].GetSelectedTab());
            UpdateControls();
        }

        public void HideDeviceFromScreen(byte bIdx)
        {
            // Only collapses the control and leaves bOnScreenDevIndex unchanged.
            gDeviceView.Children[DeviceManager.DevList[bIdx].iUserControlDeviceHandle].Visibility = Visibility.Collapsed;
        }

        public void HideDiffDeviceFromScreen(byte bIdx)
        {
            try
            {
                // Collapses every device except bIdx. Any exception, such as a handle outside the
                // children range, ends the loop silently and leaves the remaining controls as they
                // were.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    if (i != bIdx)
                    {
                        gDeviceView.Children[DeviceManager.DevList[i].iUserControlDeviceHandle].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch { }
        }   

        #region TabControls

      
        /// <summary>
        /// Each tab handler passes its fixed eTabsIdx position to the on-screen device. The count
        /// check skips an empty list, and any other failure is swallowed.
        /// </summary>
        private void rbtnInfoTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(0);
                }
            }
            catch { }
        }

        private void rbtnMonitorTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(1);
                }
            }
            catch { }
        }

        private void rbtnUploadTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(2);
                }
            }
            catch { }
        }

        private void rbtnEepromTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(3);
                }
            }
            catch { }
        }

        private void rbtnCalibrationTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(4);
                }
            }
            catch { }
        }

        private void rbtnDebugTabShow_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.DevList.Count > 0)
                {
                    DeviceManager.DevList[DeviceManager.bOnScreenDevIndex].SelectTab(5);
                }
            }
            catch { }
        }

        #endregion
    }
}
