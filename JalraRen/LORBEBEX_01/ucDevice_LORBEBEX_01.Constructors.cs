/*
 * Builds the device control view and, once a device is attached, ties its tabs, charts and combo
 * boxes to that device's data. The constructor that takes a device stores it and shows its
 * address. Initialize must run after that constructor, because each of its steps reads the stored
 * device. It collapses six tab headers, feeds three chart line series from the device's first
 * three series, and sets the master-switch button's visibility from the device address.
 */
using SydaRel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX_01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        DispatcherTimer tmr = new DispatcherTimer();

        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        public ucDevice_LORBEBEX_01()
        {
            InitializeComponent();
        }
        public ucDevice_LORBEBEX_01(Device_LORBEBEX_01 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
        }
        public void Initialize()
        {
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;
            tcDeviceControlTabs.Background = null;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Walking SelectedIndex from 0 to 5 and back to 0 makes each of the six tabs the
            // selected one once before the view settles on the first tab.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;

            cbTabUploadPowerModule.ItemsSource = device.sPowerModuleUpload;
            // Index 3 picks the fourth entry, so the upload module list needs at least four items.
            cbTabUploadPowerModule.SelectedIndex = 3;
            cbTabEepromChimSelectModule.ItemsSource = device.sPowerModuleUploadCalib;
            cbTabEepromChimSelectModule.SelectedIndex = 0;

            // The helper's result is converted to a short and cast to the enum, so 0 gives
            // Visible, 1 Hidden and 2 Collapsed.
            btnTabMonitorSwitchMaster.Visibility = (Visibility)Convert.ToInt16(returnSetMasterVisibilityState(device.bDevAddr));

        }
    }
}
