/*
 * Switches the main window among three layouts: standard, where ucDev holds the devices, and
 * simple or multi, both hosted by ucMultiView. bCurrentView records the active layout. Each switch
 * first tears down the current layout, then builds the new one, then records it, so later calls
 * know what to undo. A device list with one entry or fewer gets a message box instead of a switch.
 * winMain must be set before any method here runs.
 */
using System.Windows;

namespace JalraRen
{
    internal static class ViewManager
    {
        /// <summary>
        /// Every method dereferences this, so it must be assigned first.
        /// </summary>
        public static winMainWindow winMain;

        /// <summary>
        /// Starts at 0, which is eSimpleView, so before any switch the manager already reports the
        /// simple view and a first SimpleView call does nothing.
        /// </summary>
        private static byte _bCurrentView;
        public static byte bCurrentView
        {
            get { return _bCurrentView; }
            set { _bCurrentView = value; }
        }

        /****************************************************************************
        * @brief Switches to the single device view.
        ****************************************************************************/
        public static void SimpleView()
        {
            // Needs a second list entry and a nonzero on-screen index. An index of 0 also shows
            // the no-device message even when devices exist.
            if (DeviceManager.DevList.Count > 1 && DeviceManager.bOnScreenDevIndex != 0)
            {
                // Switching to the view already shown changes nothing.
                if (bCurrentView != (byte)eView.eSimpleView)
                {
                    winMain.ucDev.Visibility = Visibility.Hidden;
                    winMain.ucMultiView.Visibility = Visibility.Visible;
                    // The previous layout must be removed before ShowSimpleView adds the device,
                    // or its controls would stay in the grid.
                    if (bCurrentView == (byte)eView.eMultiView)
                    {
                        winMain.ucMultiView.HideMultiView();
                    }
                    else if (bCurrentView == (byte)eView.eStandardView)
                    {
                        winMain.ucDev.UnLoadAllDevices();
                    }
                    winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
                    bCurrentView = (byte)eView.eSimpleView;
                }
            }
            else
            {
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /****************************************************************************
        * @brief Switches to the side by side view.
        ****************************************************************************/
        public static void MultiView()
        {
            // Unlike SimpleView, no on-screen index is checked, because the multi view lays out
            // every entry from index 1.
            if (DeviceManager.DevList.Count > 1)
            {
                if (bCurrentView != (byte)eView.eMultiView)
                {
                    winMain.ucDev.Visibility = Visibility.Hidden;
                    winMain.ucMultiView.Visibility = Visibility.Visible;
                    if (bCurrentView == (byte)eView.eSimpleView)
                    {
                        winMain.ucMultiView.HideSimpleView();
                    }
                    else if (bCurrentView == (byte)eView.eStandardView)
                    {
                        winMain.ucDev.UnLoadAllDevices();
                    }
                    winMain.ucMultiView.ShowMultiView();
                    bCurrentView = (byte)eView.eMultiView;
                }
            }
            else
            {
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /****************************************************************************
        * @brief Switches to the standard view.
        ****************************************************************************/
        public static void StandardView()
        {
            if (DeviceManager.DevList.Count > 1)
            {
                if (bCurrentView != (byte)eView.eStandardView)
                {
                    // Tear down whichever ucMultiView layout is active before ucDev takes over.
                    if (bCurrentView == (byte)eView.eSimpleView)
                    {
                        winMain.ucMultiView.HideSimpleView();
                    }
                    else if (bCurrentView == (byte)eView.eMultiView)
                    {
                        winMain.ucMultiView.HideMultiView();
                    }
                    winMain.ucDev.LoadAllDevices();
                    // Restores the device recorded in bOnScreenDevIndex after all devices are
                    // loaded.
                    winMain.ucDev.ShowDeviceOnScreen(DeviceManager.bOnScreenDevIndex);
                    winMain.ucDev.Visibility = Visibility.Visible;
                    winMain.ucMultiView.Visibility = Visibility.Hidden;
                    bCurrentView = (byte)eView.eStandardView;
                }
            }
            else
            {
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /****************************************************************************
        * @brief Loads a device into the current view.
        ****************************************************************************/
        public static void LoadDevice(byte bIdx)
        {
            // In standard view, loading also checks the standard view button and the device's info
            // tab button.
            if (bCurrentView == (byte)eView.eStandardView)
            {
                winMain.ucDev.LoadDevice(bIdx);
                winMain.rbtnStandardView.IsChecked = true;
                winMain.ucDev.rbtnInfoTabShow.IsChecked = true;
            }
            else if (bCurrentView == (byte)eView.eMultiView)
            {
                // In multi view, the device gets a new column next to the others.
                winMain.ucMultiView.LoadDevice(bIdx);
            }
            else
            {
                // Any other value is treated as the simple view: the shown device is swapped for
                // bIdx, and bIdx becomes the on-screen index.
                winMain.ucMultiView.HideSimpleView();
                DeviceManager.bOnScreenDevIndex = bIdx;
                winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
            }
        }

        /****************************************************************************
        * @brief Shows the selected device in the current view.
        ****************************************************************************/
        public static bool ShowDeviceOnScreen(byte bIdx)
        {
            // Values outside eView match no case and change nothing. The result is true in every
            // case.
            switch (bCurrentView)
            {
                case (byte)eView.eMultiView:
                    // Multi view only records the index and redraws nothing.
                    DeviceManager.bOnScreenDevIndex = bIdx;
                    break;
                case (byte)eView.eStandardView:
                    winMain.ucDev.HideDiffDeviceFromScreen(bIdx);
                    winMain.ucDev.ShowDeviceOnScreen(bIdx);
                    break;
                case (byte)eView.eSimpleView:
                    winMain.ucMultiView.HideSimpleView();
                    DeviceManager.bOnScreenDevIndex = bIdx;
                    winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Declared with an int base but stored in a byte by casts, which is safe since all values
        /// are 0..2.
        /// </summary>
        public enum eView : int
        {
            eSimpleView = 0,
            eStandardView = 1,
            eMultiView = 2,
        }
    }
}
