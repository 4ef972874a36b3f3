/*
 * Shows one device in a WPF tab control. The device-taking constructor stores the device, shows
 * its address and hides the EEPROM write, import and export controls unless the license level is
 * 9. Initialize must run after that, since it reads the device to bind the tabs, the EEPROM list,
 * the upload address list and three monitor charts. The GPIO array is filled separately by
 * AddToGpiosList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.LORVOVEL
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL : UserControl
    {
        /// <summary>
        /// Reads and writes the same public field below, so either name changes the one value.
        /// </summary>
        public bool setDebugFlag { get { return debugallowenabledflag; } set { this.debugallowenabledflag = value; } }
        public bool debugallowenabledflag = false;
        public Device_LORVOVEL device = null;
        public ucCalibration_LORVOVEL calib = null;

        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        /// <summary>
        /// Holds 42 slots, all null until AddToGpiosList fills every index.
        /// </summary>
        public ucDevice_LORVOVEL.Gpios[] saGpiosList = new Gpios[42];

        /// <summary>
        /// Leaves device null, so Initialize would throw a NullReferenceException if called after
        /// this constructor.
        /// </summary>
        public ucDevice_LORVOVEL()
        {
            InitializeComponent();
        }

        public ucDevice_LORVOVEL(Device_LORVOVEL devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            this.device = devTCP;
            // The address comes from the device object, not from the bDevAddress argument.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;
            // Do not allow an EEPROM Write
            if( License.uiCurrentUserLicenseLevel != 9 )
            {
                    btnTabEepromWrite.Visibility = Visibility.Hidden;
                    btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                    btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                    rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                    rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        public void Initialize()
        {
            tcDeviceControlTabs.DataContext = this.device.DevReadBackData;

            // Collapsing the tab items hides only their headers; selecting an index in code still
            // shows that tab's content.
            tabiInfo.Visibility = System.Windows.Visibility.Collapsed;
            tabiMonitor.Visibility = System.Windows.Visibility.Collapsed;
            tabiDebug.Visibility = System.Windows.Visibility.Collapsed;
            tabiEEPROM.Visibility = System.Windows.Visibility.Collapsed;
            tabiCalibration.Visibility = System.Windows.Visibility.Collapsed;
            tabiUpload.Visibility = System.Windows.Visibility.Collapsed;

            tcDeviceControlTabs.Background = null;

            lvTabEepromEepromData.DataContext = device.EepromData;
            lbTabUploadAddresses.ItemsSource = device.DevReadBackData.DevicesConnectedList;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;

            // Just refresh the display 
            tcDeviceControlTabs.SelectedIndex = 0;
            // Stepping through indices 0 to 5 makes WPF build each tab's content once, so its
            // bindings resolve; ending on 0 leaves the first tab showing.
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        private void AddToGpiosList() 
        {
            // there are 42 gpios (0 - 41)
            for (int i = 0; i < saGpiosList.Length; i++)
            {
                    // For i = 5 this gives the name "GPIO_5", the value 5, then 50 and 0.
                    saGpiosList[i] = new Gpios("GPIO_" + i, System.Convert.ToUInt16(i), i * 10, 0);
            }
        }

        private void CreateGpiosFromsaGpiosList()
        {
            foreach (ucDevice_LORVOVEL.Gpios g in saGpiosList)
            {

            }
                
        }
    }
}
