/*
 * WPF control for the Utility device. It keeps its tab headers hidden and lets Utility switch tabs
 * by index. On load it fills the info tab and calls InitializeCharts. Its Freeze, Clear and Send
 * buttons act on the owning Utility.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for ucUtility.xaml
    /// </summary>
    public partial class ucUtility : UserControl
    {
        public Utility utility;

        public ucUtility(Utility util)
        {
            InitializeComponent();
            // Initialize touches only controls, so it can run before utility is assigned. The
            // Loaded handler needs utility, and it is set here first.
            Initialize();
            utility = util;
        }

        #region Public Methods

        /****************************************************************************
        * @brief Hides the tabs and selects the first one.
        ****************************************************************************/
        public void Initialize()
        {
            // With the headers collapsed, tabs can only be changed through SelectTab.
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tcUtilityControlTabs.Background = null;
            tcUtilityControlTabs.SelectedIndex = 0;
        }

        public void SelectTab(byte bIdx)
        {
            tcUtilityControlTabs.SelectedIndex = bIdx;
        }

        public byte GetSelecteTab()
        {
            // A SelectedIndex of -1, when nothing is selected, casts to 255.
            return (byte)tcUtilityControlTabs.SelectedIndex;
        }

        #endregion Public Methods

        #region WPF controls event handling

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void tcUtilityControlTabs_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ucUtilityControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbTabInfoDeviceInformation.Text = utility.GetUtilityInfo();
            utility.InitializeCharts();
        }

        private void btnTabMonitorFreeze_Click(object sender, RoutedEventArgs e)
        {
            utility.bFreezeMonitor = !utility.bFreezeMonitor;
            if (utility.bFreezeMonitor)
            {
                btnTabMonitorFreeze.Content = "Unfreeze";
            }
            else
            {
                btnTabMonitorFreeze.Content = "Freeze";
            }
        }

        private void btnTabMonitorClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the shown rows, so messages still buffered appear on the next ticks.
            lvTabMonitorBus.Items.Clear();
        }

        private void btnTabMonitorSend_Click(object sender, RoutedEventArgs e)
        {
            // The false result for bad hex input is ignored, so nothing tells the user.
            utility.WriteMessage(tbTabMonitorTxMessage.Text);
        }

        #endregion WPF controls event handling
    }
}
