/*
 * Switches the main window between three views: standard view in ucDev, and simple and multi
 * views, both drawn by ucMultiView. bCurrentView records the active view. Each switch does nothing
 * if that view is already active; otherwise it tears down what the previous view showed before
 * showing the new one. Switching needs DevList to hold more than one entry, otherwise a warning
 * box appears. winMain must be assigned before any of this runs.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;

namespace GardeRex_Utility
{
    static class ViewManager
    {
        #region enumeration

        /// <summary>
        /// Values are kept as bytes in bCurrentView, hence the casts in every comparison.
        /// </summary>
        public enum eView
        {
            eSimpleView = 0,
            eStandardView = 1,
            eMultiView = 2
        }
        #endregion

        #region variable
        public static winMainWindow winMain;

        /// <summary>
        /// Starts at 0, eSimpleView, so the first SimpleView call does nothing and the first
        /// StandardView call calls HideSimpleView.
        /// </summary>
        private static byte _bCurrentView = 0;
        public static byte bCurrentView
        {
            get { return _bCurrentView; }
            set { _bCurrentView = value; }
        }

        #endregion

        #region function

        public static void SimpleView()
        {
            // Simple view also needs a bOnScreenDevIndex other than 0; index 0 shows the same
            // warning.
            if (DeviceManager.DevList.Count > 1 && DeviceManager.bOnScreenDevIndex != 0)
            {
                if (bCurrentView != (byte)eView.eSimpleView)
                {
                    winMain.ucDev.Visibility = Visibility.Hidden;
                    winMain.ucMultiView.Visibility = Visibility.Visible;
                    if (bCurrentView == (byte)eView.eMultiView)
                    {
                        winMain.ucMultiView.HideMultiView();
                    }
                    else if (bCurrentView == (byte)eView.eStandardView)
                    {
                        // Coming from standard view, ucDev drops its loaded devices before
                        // ucMultiView shows one.
                        winMain.ucDev.UnLoadAllDevices();
                    }
                    winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
                    bCurrentView = (byte)eView.eSimpleView;
                }
            }
            else
            {
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Coming from simple view only HideSimpleView is called; coming from standard view ucDev
        /// unloads its devices.
        /// </summary>
        public static void MultiView()
        {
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
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public static void StandardView()
        {
            if (DeviceManager.DevList.Count > 1)
            {
                if (bCurrentView != (byte)eView.eStandardView)
                {
                    // The ucMultiView mode in use is hidden first; ucDev then loads all devices,
                    // shows the on-screen index and only then becomes visible over ucMultiView.
                    if (bCurrentView == (byte)eView.eSimpleView)
                    {
                        winMain.ucMultiView.HideSimpleView();
                    }
                    else if (bCurrentView == (byte)eView.eMultiView)
                    {
                        winMain.ucMultiView.HideMultiView();
                    }
                    winMain.ucDev.LoadAllDevices();
                    winMain.ucDev.ShowDeviceOnScreen(DeviceManager.bOnScreenDevIndex);           
                    winMain.ucDev.Visibility = Visibility.Visible;
                    winMain.ucMultiView.Visibility = Visibility.Hidden;
                    bCurrentView = (byte)eView.eStandardView;
                }
            }
            else
            {
                MessageBox.Show("There is no device on RS485 bus!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region Multi Simple View
        /// <summary>
        /// Routes a device selection to the active view; in simple view it replaces the shown
        /// device and records its index in bOnScreenDevIndex.
        /// </summary>
        public static void LoadDevice(byte bIdx)
        {
            if (bCurrentView == (byte)eView.eStandardView)
            {
                winMain.ucDev.LoadDevice(bIdx);
                // Checks the standard view radio button to match the active view.
                winMain.rbtnStandardView.IsChecked = true;
            }
            else if (bCurrentView == (byte)eView.eMultiView)
            {
                winMain.ucMultiView.LoadDevice(bIdx);
            }
            else
            {
                winMain.ucMultiView.HideSimpleView();
                DeviceManager.bOnScreenDevIndex = bIdx;
                winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
            }
        }
     
        public static bool ShowDeviceOnScreen(byte bIdx)
        {
            switch (bCurrentView)
            {
                case (byte)eView.eStandardView:
                    winMain.ucDev.ShowDeviceOnScreen(bIdx);
                    break;
                // Multi view ignores the request.
                case (byte)eView.eMultiView:
                    break;
                case (byte)eView.eSimpleView:
                    winMain.ucMultiView.HideSimpleView();
                    DeviceManager.bOnScreenDevIndex = bIdx;
                    winMain.ucMultiView.ShowSimpleView(DeviceManager.bOnScreenDevIndex);
                    break;
                default:
                    break;
            }
            // Always returns true, whichever view is active.
            return true;
        }

        #endregion
    }
}
