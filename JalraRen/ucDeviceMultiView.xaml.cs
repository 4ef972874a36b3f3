/*
 * Lays device controls out in gDeviceMultiView in one of two ways. The simple view puts one device
 * in row 0, column 0. The multi view gives each list entry from index 1 onward its own 300-pixel
 * column in row 1. Show and Hide must be called in pairs, because HideSimpleView removes the
 * device recorded by the last ShowSimpleView, and HideMultiView removes the columns added by
 * ShowMultiView and LoadDevice. Both views also resize column 1 of the main window's gMain. Only
 * the simple view locks window resizing.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for ucDeviceMultiView.xaml
    /// </summary>
    public partial class ucDeviceMultiView : UserControl
    {
        private winMainWindow winMain;
        private UIElementCollection uicollectionMultiView;
        /// <summary>
        /// Index of the device placed by the last ShowSimpleView, used by HideSimpleView to find it
        /// again.
        /// </summary>
        private byte bSimpleViewDevIdx;

        /****************************************************************************
        * @brief Multi view constructor.
        ****************************************************************************/
        public ucDeviceMultiView(winMainWindow win, ushort uiMaxDeviceCount)
        {
            winMain = win;
            InitializeComponent();
            // NaN is WPF's Auto width, so the grid sizes to its columns.
            gDeviceMultiView.Width = double.NaN;
        }

        /****************************************************************************
        * @brief Shows all devices side by side.
        ****************************************************************************/
        public void ShowMultiView()
        {
            // Entry 0 is never laid out here.
            for (int devIdx = 1; devIdx < DeviceManager.DevList.Count; devIdx++)
            {
                // The first device reuses the grid's existing column 0, and later devices each add
                // one. For example, four list entries give devices 1..3 in columns 0..2.
                if (devIdx > 1)
                {
                    ColumnDefinition column = new ColumnDefinition();
                    column.Width = new GridLength(150, GridUnitType.Pixel);
                    gDeviceMultiView.ColumnDefinitions.Add(column);
                }
                // Overrides the 150-pixel width just set, so every device column ends up 300
                // pixels wide.
                gDeviceMultiView.ColumnDefinitions[devIdx - 1].Width = new GridLength(300, GridUnitType.Pixel);
                gDeviceMultiView.Children.Add((UIElement)DeviceManager.DevList[devIdx].ucDevice);
                DeviceManager.DevList[devIdx].ucDevice.Visibility = Visibility.Visible;
                Grid.SetColumn((UIElement)DeviceManager.DevList[devIdx].ucDevice, devIdx - 1);
                Grid.SetRow((UIElement)DeviceManager.DevList[devIdx].ucDevice, 1);
                DeviceManager.DevList[devIdx].DoEvents();
                // Every device opens on tab index 1.
                DeviceManager.DevList[devIdx].SelectTab(1);
            }
            uicollectionMultiView = gDeviceMultiView.Children;
        }

        /****************************************************************************
        * @brief Removes all devices from the multi view.
        ****************************************************************************/
        public void HideMultiView()
        {
            // Removes all columns but one, taken from the front. With 3 columns, i runs 1..2 and
            // removes two, leaving the single column that ShowMultiView and ShowSimpleView reuse.
            ushort uiColumnCount = (ushort)gDeviceMultiView.ColumnDefinitions.Count;
            for (int i = 1; i < uiColumnCount; i++)
            {
                gDeviceMultiView.ColumnDefinitions.RemoveAt(0);
            }
            for (int devIdx = 1; devIdx < DeviceManager.DevList.Count; devIdx++)
            {
                // Only devices actually in the grid are removed, so IndexOf never passes -1 to
                // RemoveAt.
                if (gDeviceMultiView.Children.IndexOf((UIElement)DeviceManager.DevList[devIdx].ucDevice) >= 0)
                {
                    gDeviceMultiView.Children.RemoveAt(gDeviceMultiView.Children.IndexOf((UIElement)DeviceManager.DevList[devIdx].ucDevice));
                }
            }
            // Returns gMain column 1 to a proportional width after the fixed width of the simple
            // view.
            winMain.gMain.ColumnDefinitions[1].Width = new GridLength(200, GridUnitType.Star);
        }

        /****************************************************************************
        * @brief Shows a single device.
        ****************************************************************************/
        public void ShowSimpleView(byte bIdx)
        {
            // Reuses column 0, so this expects the multi view columns to be gone.
            gDeviceMultiView.ColumnDefinitions[0].Width = new GridLength(300, GridUnitType.Pixel);
            gDeviceMultiView.Children.Add((UIElement)DeviceManager.DevList[bIdx].ucDevice);
            DeviceManager.DevList[bIdx].ucDevice.Visibility = Visibility.Visible;
            Grid.SetColumn((UIElement)DeviceManager.DevList[bIdx].ucDevice, 0);
            Grid.SetRow((UIElement)DeviceManager.DevList[bIdx].ucDevice, 0);
            DeviceManager.DevList[bIdx].SelectTab(1);
            bSimpleViewDevIdx = bIdx;
            // Main column width is the device column plus 40, so 300 + 40 = 340 pixels.
            winMain.gMain.ColumnDefinitions[1].Width = new GridLength(gDeviceMultiView.ColumnDefinitions[0].Width.Value + 40, GridUnitType.Pixel);
            // Fixed width layout, so resizing stays off until HideSimpleView.
            winMain.ResizeMode = ResizeMode.NoResize;
        }

        /****************************************************************************
        * @brief Removes the single device view.
        ****************************************************************************/
        public void HideSimpleView()
        {
            // Expects the device recorded by ShowSimpleView to still be a child of the grid.
            gDeviceMultiView.Children.RemoveAt(gDeviceMultiView.Children.IndexOf((UIElement)DeviceManager.DevList[bSimpleViewDevIdx].ucDevice));
            winMain.gMain.ColumnDefinitions[1].Width = new GridLength(200, GridUnitType.Star);
            winMain.ResizeMode = ResizeMode.CanResize;
        }

        /****************************************************************************
        * @brief Adds a device to the multi view.
        ****************************************************************************/
        public void LoadDevice(byte bIdx)
        {
            // Appends a column after the existing ones and places the device there in row 1, like
            // ShowMultiView.
            ColumnDefinition column = new ColumnDefinition();
            column.Width = new GridLength(150, GridUnitType.Pixel);
            gDeviceMultiView.ColumnDefinitions.Add(column);
            gDeviceMultiView.ColumnDefinitions[gDeviceMultiView.ColumnDefinitions.Count - 1].Width = new GridLength(300, GridUnitType.Pixel);
            gDeviceMultiView.Children.Add((UIElement)DeviceManager.DevList[bIdx].ucDevice);
            DeviceManager.DevList[bIdx].ucDevice.Visibility = Visibility.Visible;
            Grid.SetColumn((UIElement)DeviceManager.DevList[bIdx].ucDevice, gDeviceMultiView.ColumnDefinitions.Count - 1);
            Grid.SetRow((UIElement)DeviceManager.DevList[bIdx].ucDevice, 1);
            DeviceManager.DevList[bIdx].DoEvents();
            DeviceManager.DevList[bIdx].SelectTab(1);
        }
    }
}
