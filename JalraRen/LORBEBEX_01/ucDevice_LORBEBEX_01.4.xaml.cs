/*
 * A WPF user control that shows one device across six tabs and three monitor charts. The
 * parameterized constructor stores the device and shows its address. Initialize then points the
 * tab data context, chart series and combo boxes at that device's collections. Initialize must run
 * after a device has been supplied, because it reads device fields directly.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;







using JalraRen;
using JalraRen.LORBEBEX_01;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;



namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX_01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        /// <summary>
        /// Stays null with the parameterless constructor, so Initialize would throw on its first
        /// line in that case.
        /// </summary>
        public Device_LORBEBEX_01 device = null;
        DispatcherTimer tmr = new DispatcherTimer();
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        public ucDevice_LORBEBEX_01()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address shown comes from the device object, so the device must be non-null here.
        /// </summary>
        public ucDevice_LORBEBEX_01(Device_LORBEBEX_01 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        public void Initialize()
        {
            //----------Tabs initialization----------
            tcDeviceControlTabs.DataContext = device.DevReadBackData; 
	        // All six tabs are collapsed, so their headers are hidden, but each remains selectable
	        // through SelectedIndex below.
	        tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;
            tcDeviceControlTabs.Background = null;

	        ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Selecting indexes 0 through 5 in turn makes the TabControl realize each tab's
            // content so its bindings are applied, then returns to the first tab.
            tcDeviceControlTabs.SelectedIndex = 0; 
            tcDeviceControlTabs.SelectedIndex = 1; 
            tcDeviceControlTabs.SelectedIndex = 2; 
            tcDeviceControlTabs.SelectedIndex = 3; 
            tcDeviceControlTabs.SelectedIndex = 4; 
            tcDeviceControlTabs.SelectedIndex = 5; 
            tcDeviceControlTabs.SelectedIndex = 0;  
            
            
            //----------Upload tab controls initialization----------
            cbTabUploadPowerModule.ItemsSource = device.sPowerModuleUpload;
            // Selects the fourth power-module entry by default.
            cbTabUploadPowerModule.SelectedIndex = 3;

            //----------Upload/Monitor tabs controls initialization----------
            cbTabMonitorChimSelectModule.ItemsSource = device.sPowerModuleUploadCalib;
            cbTabMonitorChimSelectModule.SelectedIndex = 0;
        }
        
    }
}
