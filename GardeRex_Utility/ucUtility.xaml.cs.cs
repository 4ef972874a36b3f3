/*
 * Code-behind for the Utility device's panel. It has an information tab filled from GetUtilityInfo
 * on load and a monitor tab whose list Utility fills, with buttons to freeze scrolling, clear the
 * list and send hex text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GardeRex_Utility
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
            Initialize();
            // Set after Initialize, which does not use it; the Loaded handler that reads it runs
            // later.
            utility = util;
        }

        public void Initialize()
        {
            //hide all tabs
            tabiInfo.Visibility = Visibility.Collapsed;
            // Collapsing the items hides their headers while the selected item's content still
            // shows, so tabs change only through SelectTab.
            tabiMonitor.Visibility = Visibility.Collapsed;
            tcUtilityControlTabs.Background = null;

            //select first tab
            tcUtilityControlTabs.SelectedIndex = 0;
        }

        public void SelectTab(byte bIdx)
        {
            tcUtilityControlTabs.SelectedIndex = bIdx;
        }

        public byte GetSelecteTab()
        {
            // With no tab selected, the index -1 becomes 255 under the default unchecked
            // conversion.
            return (byte)tcUtilityControlTabs.SelectedIndex;
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void tcUtilityControlTabs_Loaded(object sender, RoutedEventArgs e)
        {
            
            UtilityData uData = new UtilityData();
        }

        private void ucUtilityControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbTabInfoDeviceInformation.Text = utility.GetUtilityInfo();
        }

        private void btnTabMonitorHold_Click(object sender, RoutedEventArgs e)
        {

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
            // Clears shown rows only; messages waiting in Utility's ring still appear on later
            // ticks.
            lvTabMonitorBus.Items.Clear();
        }

        private void btnTabMonitorSend_Click(object sender, RoutedEventArgs e)
        {

            // The returned bool is not checked, so text that fails to parse sends nothing without
            // notice.
            utility.WriteMessage(tbTabMonitorTxMessage.Text);
        }


    }
}
