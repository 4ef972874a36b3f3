/*
 * Hosts each device's own user control in the grid gDeviceView and drives that device's tabs
 * through a row of six radio buttons. Device controls are added to the grid, and each device's
 * iUserControlDeviceHandle stores its child index so ShowDeviceOnScreen and HideDeviceFromScreen
 * can change visibility without searching. DeviceManager.bOnScreenDevIndex records which device is
 * shown, and each tab radio button handler forwards its tab to that device's SelectTab.
 * UpdateControls renames the tab buttons for each device and shows Debug and Calibration only at
 * license level 9.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GardeRex_Utility
{
    public partial class ucDeviceView : System.Windows.Controls.UserControl
    {
         /// <summary>
         /// Order matches rbtnaTabControlButtons and the name array UpdateControls expects, so one
         /// value indexes both.
         /// </summary>
         public enum eTabsIdx : int { eTabInfo, eTabMonitor, eTabUpload, eTabEeprom, eTabCalibration, eTabDebug }

         public ToggleButton[] tbTabControlButtons;
         /// <summary>
         /// Filled in the constructor in eTabsIdx order.
         /// </summary>
         public RadioButton[] rbtnaTabControlButtons; 
        /// <summary>
         /// Constructor
        /// </summary>
        public ucDeviceView()
        {
            InitializeComponent();
            
            // Fill button table
            rbtnaTabControlButtons = new RadioButton[] { rbtnInfoTabShow, rbtnMonitorTabShow, rbtnUploadTabShow, rbtnEepromTabShow , rbtnCalibrationTabShow, rbtnDebugTabShow };

            // Update control
            UpdateControls( new string[] { });

        }



        /// <summary>
        /// Update control content and states
        /// </summary>
        public void UpdateControls(string[] saTabNames)
        {
            // An empty array keeps the current labels and only resets visibility; a non-empty
            // array must hold at least six names in eTabsIdx order.
            if ( saTabNames.Count() != 0 )
            {
                // Rename tabs
                rbtnInfoTabShow.Content = saTabNames[(byte)eTabsIdx.eTabInfo];
                rbtnMonitorTabShow.Content = saTabNames[(byte)eTabsIdx.eTabMonitor] ;
                rbtnUploadTabShow.Content = saTabNames[(byte)eTabsIdx.eTabUpload ];
                rbtnEepromTabShow.Content = saTabNames[(byte)eTabsIdx.eTabEeprom ];
                rbtnCalibrationTabShow.Content = saTabNames[(byte)eTabsIdx.eTabCalibration];
                rbtnDebugTabShow.Content = saTabNames[(byte)eTabsIdx.eTabDebug];
            }

            // Display debug and calibration buttons only for license level 9
            if (License.uiCurrentUserLicenseLevel != 9  )
            {
                // Make calibration and debug invisible
                rbtnDebugTabShow.Visibility = System.Windows.Visibility.Hidden;
                rbtnCalibrationTabShow.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Make calibration and debug visible
                rbtnDebugTabShow.Visibility = System.Windows.Visibility.Visible;
                rbtnCalibrationTabShow.Visibility = System.Windows.Visibility.Visible;
            }
            // Upload and Eeprom are made visible on every call, which undoes any hiding done by
            // the bus panel.
            rbtnEepromTabShow.Visibility = System.Windows.Visibility.Visible;
            rbtnUploadTabShow.Visibility = System.Windows.Visibility.Visible;
        }


        /// <summary>
        /// Checking Info raises its Checked handler, which selects tab 0 on the on-screen device
        /// when any device exists.
        /// </summary>
        private void ucDevice_Loaded(object sender, RoutedEventArgs e)
        {
            // Select tab zero by default
            rbtnInfoTabShow.IsChecked = true ;
        }

        private System.Windows.Controls.UserControl ucDevControl;
        /// <summary>
        /// Load device and add it to the container grid
        /// </summary>
        public void LoadDevice(UInt16 uiDevIndex)
        {
                // The control is placed in column 0, row 1 of gDeviceView.
                ucDevControl = DeviceManager.DevList[(uiDevIndex)].ucDevice;

                // Tableau de controle des users controles
                Grid.SetColumn(ucDevControl, 0);
                Grid.SetRow(ucDevControl, 1);
                // Children.Add returns the new child's index, which is kept as the handle. It
                // stays valid only while earlier children stay in place. The Info selection that
                // follows goes to the on-screen device, which is not necessarily uiDevIndex.
                DeviceManager.DevList[uiDevIndex].iUserControlDeviceHandle = (short)gDeviceView.Children.Add(ucDevControl);
                       

            // Select Info tab
                if (DeviceManager.DevList.Count > 0)
                    DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab(0);

        }

        public void LoadAllDevices()
        {
            // Starts at 1, so DevList[0] is not added here. Each control is added hidden and is
            // shown later by ShowDeviceOnScreen.
            for (int i = 1; i < DeviceManager.DevList.Count; i++)
            {
                // Tableau de controle des users controles
                Grid.SetColumn(DeviceManager.DevList[i].ucDevice, 0);
                Grid.SetRow(DeviceManager.DevList[i].ucDevice, 1);
                DeviceManager.DevList[i].iUserControlDeviceHandle = (short)gDeviceView.Children.Add(DeviceManager.DevList[i].ucDevice);
                DeviceManager.DevList[i].ucDevice.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void UnLoadAllDevices()
        {
            for (int i = 1; i < DeviceManager.DevList.Count; i++)
            {
                // Looks up each control's current position because each removal shifts the indices
                // of later children. Every control from entry 1 onward must be in the grid.
                gDeviceView.Children.RemoveAt(gDeviceView.Children.IndexOf(DeviceManager.DevList[i].ucDevice));
            }
        }

        public void RealoadAllDevices()
        {
            // Matches grid children to devices by Uid and stores the index found; a device with no
            // match keeps its old handle. Call this after the grid's children change so the stored
            // handles are correct again.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                for (int e = 0; e < gDeviceView.Children.Count ; e++)
                {
                    if ( gDeviceView.Children[e].Uid == DeviceManager.DevList[i].ucDevice.Uid )
                    {
                        DeviceManager.DevList[i].iUserControlDeviceHandle = (short)e;
                    }
                }
            }
        }


        /// <summary>
        /// Show device on screen
        /// </summary>
        public void ShowDeviceOnScreen(byte bIdx)
        {
            this.Visibility = System.Windows.Visibility.Visible;

            // Save device Index
            DeviceManager.bOnScreenDevIndex = (byte)(bIdx);
            // bOnScreenDevIndex is set first because checking the radio button below raises its
            // Checked handler, which selects the tab on the on-screen device.
            gDeviceView.Children[DeviceManager.DevList[(bIdx)].iUserControlDeviceHandle].Visibility = System.Windows.Visibility.Visible;
            // If that radio button is already checked, no Checked event is raised, so the tab is
            // also selected explicitly just below.
            rbtnaTabControlButtons[(int)(DeviceManager.DevList[bIdx].GetSelectedTab())].IsChecked = true;

            // Reselect current tab of device
            DeviceManager.DevList[bIdx].SelectTab(DeviceManager.DevList[bIdx].GetSelectedTab());

            // Applies the device's own tab names and resets tab button visibility.
            UpdateControls(DeviceManager.DevList[bIdx].RenameTabs());


        }

        public void HideDeviceFromScreen(byte bIdx)
        {
            // Relies on the stored handle matching the control's current child index.
            gDeviceView.Children[DeviceManager.DevList[(bIdx)].iUserControlDeviceHandle].Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// TAB Control System
        /// </summary>
        #region TabSelection
        private void rbtnInfoTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Info in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabInfo );
        }

        /// <summary>
        /// Like the Info handler, each tab handler forwards its eTabsIdx value to the on-screen
        /// device and does nothing while DevList is empty.
        /// </summary>
        private void rbtnMonitorTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Monitor in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabMonitor );
        }

        private void rbtnUploadTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Upload in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabUpload );
        }

        private void rbtnEepromTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Eeprom in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabEeprom );
        }

        private void rbtnCalibrationTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Calibration in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabCalibration );
        }

        private void rbtnDebugTabShow_Checked(object sender, RoutedEventArgs e)
        {
            // Select Debug in Tab control
            if (DeviceManager.DevList.Count > 0)
                DeviceManager.DevList[(DeviceManager.bOnScreenDevIndex)].SelectTab((byte)eTabsIdx.eTabDebug );
        }
        #endregion
    }


}
