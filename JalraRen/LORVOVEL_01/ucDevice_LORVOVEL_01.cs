/*
 * A WPF user control for one device, split across partial class files. The constructor that takes
 * a device stores it and shows its address. Unless the current license level is 9, it also
 * collapses the EEPROM write, clear, import and export buttons and the two write-target radio
 * buttons. Initialize must run after that constructor because it reads device fields. It binds the
 * tab control, the EEPROM list and three monitor charts to device data, hides the six tabs, then
 * selects each tab in turn.
 */
#region using statements

using System;
using System.ComponentModel;

using System.Net.Sockets;
using System.Threading; // allows thread sleeping
using System.Diagnostics.Contracts;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;

using System.Windows.Forms; // for showing message boxes and save/load dialogs..  
using Microsoft.Win32;  // file save/load dialog
using System.Windows.Controls.DataVisualization.Charting;  //For debug chart

#endregion using statements

namespace JalraRen.LORVOVEL_01
{
    // **********************************************
    public partial class ucDevice_LORVOVEL_01
    {
         /// <summary>
         /// Property wrapper over the public debugallowenabledflag field, so reading or writing
         /// either one gives the same value.
         /// </summary>
         public bool setDebugFlag { get { return debugallowenabledflag; } set { debugallowenabledflag = value; } }

        public bool debugallowenabledflag = false;

        public int iLicenseSelector = 0;

        /// <summary>
        /// Stays null when the parameterless constructor is used, so Initialize can only run after
        /// the device-taking constructor has set it.
        /// </summary>
        public Device_LORVOVEL_01 device = null;

        public ucCalibration_LORVOVEL_01 calib = null;

        public string[] sAxisXRangeInMinutes = {"1", "10", "30", "60"};

        public ucDevice_LORVOVEL_01()
        {
            InitializeComponent();
        }

        public ucDevice_LORVOVEL_01(
            Device_LORVOVEL_01 devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;
            
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            
            tcDeviceControlTabs.SelectedIndex = 0;

            // Only license level 9 keeps the EEPROM editing controls visible; every other level,
            // including 0, hides them.
            if (License.uiCurrentUserLicenseLevel != 9)
            {
                btnTabEepromWrite.Visibility = Visibility.Collapsed;
                btnTabEepromClear.Visibility = Visibility.Collapsed;
                btnTabEepromImportEepromTable.Visibility = Visibility.Collapsed;
                btnTabEepromExportEepromTable.Visibility = Visibility.Collapsed;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Collapsed;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Collapsed;
            }
        }

        public void Initialize()
        {
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            // Hidden rather than Collapsed, so each tab header still keeps its layout space.
            tabiInfo.Visibility   = Visibility.Hidden;
            tabiMonitor.Visibility = Visibility.Hidden;
            tabiDebug.Visibility  = Visibility.Hidden;
            tabiEEPROM.Visibility = Visibility.Hidden;
            tabiCalibration.Visibility = Visibility.Hidden;
            tabiUpload.Visibility = Visibility.Hidden;

            // Clearing the background lets whatever is behind the tab control show through.
            tcDeviceControlTabs.Background = null;

            // Update control data contexts to the device values:
            lvTabEepromEepromData.DataContext = device.EepromData;

            ((LineSeries)chartTabMonitorChart1.Series[0]).ItemsSource = device.saChartSeries[0].series;
            ((LineSeries)chartTabMonitorChart2.Series[0]).ItemsSource = device.saChartSeries[1].series;
            ((LineSeries)chartTabMonitorChart3.Series[0]).ItemsSource = device.saChartSeries[2].series;
            
            // Force the monitor tab to get initalized by jiggling it:
            tcDeviceControlTabs.SelectedIndex = 0; // select an un-initialized tab..
            // Selecting indexes 0 to 5 once each makes the TabControl build every tab's content.
            // Ending on index 0 leaves the first tab shown.
            tcDeviceControlTabs.SelectedIndex = 1; // select an un-initialized tab..
            tcDeviceControlTabs.SelectedIndex = 2; // select an un-initialized tab..
            tcDeviceControlTabs.SelectedIndex = 3; // select an un-initialized tab..
            tcDeviceControlTabs.SelectedIndex = 4; // select an un-initialized tab..
            tcDeviceControlTabs.SelectedIndex = 5; // select an un-initialized tab..
            tcDeviceControlTabs.SelectedIndex = 0; // select an un-initialized tab..
        }

#region TimerTickData_Upload_ProgressBar

        /// <summary>
        /// Forty-two slots, all null until AddToGpiosList fills them.
        /// </summary>
        public Gpios[] saGpiosList = new Gpios[42];

        private void AddToGpiosList()
        {
            //Add_gpios_to_the_bindings_list:
            for (int i = 0 ; i < saGpiosList.Length ; i++)
            {
                // For i = 3 this passes the name "GPIO_3", 3 as a UInt16, 30 (ten times the index)
                // and 0. Convert.ToUInt16 would only overflow past 65535, far beyond this array's
                // 42 entries.
                saGpiosList[i] = new Gpios(("GPIO_" + i), Convert.ToUInt16(i), (i*10), 0);
            }
        }

        private void CreateGpiosFromsaGpiosList()
        {
            Gpios gp; // use to change values...

            for ( int i = 0 ; i < (saGpiosList.Length - 1) ; i++ )
            {
                gp = saGpiosList[i];

            }

        }


#endregion TimerTickData_Upload_ProgressBar

    }

}
