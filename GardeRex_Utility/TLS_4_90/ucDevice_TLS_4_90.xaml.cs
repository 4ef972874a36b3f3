/*
 * Hosts the control panel for one device made of four power units: it binds each unit's status
 * flags and readings to that unit's entry in the device's readback data, and sends user commands
 * to the shared Device_TLS_4_90 instance. The parameterised constructor wires the bindings, the
 * Loaded handler then calls Initialize and creates the calibration panel once, and after that the
 * button handlers run. Handlers cover CSV logging, firmware upload through a Bootloader_TLS_4_90
 * instance, calibration constants, EEPROM table editing and import/export, and two polling modes.
 * Handlers share state through fields of device, chiefly bBroadCastEnabled, bReadEndless,
 * uiReadInterval, the read timers and Bootloader. Upload needs the Browse handler to run first,
 * because Browse creates the bootloader and loads the hex file.
 */
using WelviNix;
using GardeRex_Devices.TLS_4_90;
using JalraRen;
using JalraRen.TLS_4_90;
using SydaRel;
using GARDEREX_Library;
using MelroLio;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace GardeRex_Utility.TLS_4_90
{
    /// <summary>
    /// Interaction logic for ucDevice_TLS_4_90.xaml
    /// </summary>
    public partial class ucDevice_TLS_4_90 : UserControl
    {
        #region Objects, Variables and Declarations
        /// <summary>
        /// Filled in the constructor with the four content hosts in unit order, so index 0 is the
        /// first unit and index 3 the fourth.
        /// </summary>
        public ContentControl[] contentUnits;
    
        /// <summary>
        /// Four slots, one per unit; creating the array leaves every element null until something
        /// assigns it.
        /// </summary>
        public ucData_TCP4000_H090[] dataUnits = new ucData_TCP4000_H090[4];

        /// <summary>
        /// Every handler goes through this instance. Only the parameterised constructor sets it, so
        /// with the parameterless constructor it stays null and any handler that touches it throws
        /// NullReferenceException.
        /// </summary>
        public Device_TLS_4_90      device;
        /// <summary>
        /// Created on the first Loaded event and kept for later ones, so the calibration panel is
        /// added to the grid only once.
        /// </summary>
        public ucCalibration_TLS_4_90    calib = null;
    
        /// <summary>
        /// Becomes the DataContext of the whole control, so any binding without its own source
        /// resolves against this object.
        /// </summary>
        public GardeRex_Devices.TLS_4_90.BindingData_TLS_4_90 DevReadBackDataTLS;

        /// <summary>
        /// Pairs a rectangle and a label for one status bit. The rectangle's fill is bound so that
        /// it shows the state of one bit of a status word.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;

            public Binding bind;

            /// <summary>
            /// The converter is chosen from two flags. A fault bit uses StatusToColor, or
            /// StatusToColorInverted when its logic is inverted. Any other bit uses the OnOff pair
            /// of converters in the same way.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                this.recBit = _recBit;
                this.lBit = _lBit;
                this.lBit.Content = _sLabel;

                bind = new Binding();
                if (_bFaultbit)
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusToColor();
                    else
                        bind.Converter = new StatusToColorInverted();
                }
                else
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusOnOffToColor();
                    else
                        bind.Converter = new StatusOnOffToColorInverted();
                }

                // The path is resolved against the rectangle's DataContext. The bit index goes to
                // the converter as a string, so bit 3 arrives as "3". OneWay means colour changes
                // never write back to the source.
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }

        /// <summary>
        /// Axis ranges are offered as text, in minutes, with four choices from 1 to 60.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[] { "1", "10", "30", "60" };

        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;
        public uint _ulReadInterval;

        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// Ties a calibration input box to its label and default value; the constructor writes the
        /// label text and shows the default in its own text box.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;
            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                this.tbValue = _tbValue;
                this.tbDefaultValue = _tbDefaultValue;
                this.lValue = _lValue;
                this.lValue.Content = _sLabel;
                this.uiDefaultValue = _uiDefaultValue;

                // The default is shown as a decimal string as soon as the struct is built, so a
                // default of 512 appears as "512".
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

        /// <summary>
        /// Element i stands for calibration constant i in the write-all and write-default handlers,
        /// so the array order must match the device's constant numbering.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;

        #region Constructor
        /// <summary>
        /// Only builds the visual tree; device, DataContext and every binding stay unset.
        /// </summary>
        public ucDevice_TLS_4_90()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wiring order matters: device is assigned before the interval combo boxes get their
        /// items, because selecting an item runs a handler that writes to device. After that the
        /// EEPROM list, the DataContexts and the per-unit flag and value bindings are set up.
        /// </summary>
        public ucDevice_TLS_4_90(Device_TLS_4_90 devTCP, string sDevName, byte bDevId, byte bDevAddress, GardeRex_Devices.TLS_4_90.BindingData_TLS_4_90 DevReadBackData)
        {
            InitializeComponent();

            this.device = devTCP;
            this.DevReadBackDataTLS = DevReadBackData;

            // The GUI address box starts with the device's current address; the upload Browse
            // handler and the address button later parse this same box.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            //
            // Always go to info tab
            tcDeviceControlTabs.SelectedIndex = 0;

            // if License is master then it is possible use tab Upload
            if (!License.isMasterLicense)
            {
                // Hidden keeps the layout space of these controls, so the panel keeps its shape
                // when they are not shown.
                gTabUpload.Visibility = Visibility.Hidden;
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }

            // Read inveral
            cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
            // Selecting index 0 can run cbTabMonitorReadInterval_SelectionChanged, which writes
            // device.uiReadInterval, so device must already be set here.
            cbTabMonitorReadInterval.SelectedIndex = 0;

            cbTabMonitorReadFastInterval.ItemsSource = device.GetReadFastIntervals;
            // The fast-read combo writes the same device.uiReadInterval field, so whichever combo
            // changes its selection last decides the interval both read modes use.
            cbTabMonitorReadFastInterval.SelectedIndex = 0;

            //
            // Tabs which require special treatment / have their owen class instance
            tabiUpload.Content = null;
            // Clearing Content drops whatever the markup put in these four tabs.
            tabiEEPROM.Content = null;
            tabiCalibration.Content = null;
            tabiDebug.Content = null;

            // Fixed order: contentDev1 to contentDev4 become indices 0 to 3.
            contentUnits = new ContentControl[] { contentDev1, contentDev2, contentDev3, contentDev4 };
            // The list shows the device's EEPROM collection itself, so a row index in the list is
            // also an index into device.EepromData.EepromContent, which the double-click handler
            // relies on.
            lvTabEepromEepromData.ItemsSource = device.EepromData.EepromContent;
            // Bindings that name no source, such as the Isum and Psum values below, read from this
            // object.
            this.DataContext = DevReadBackDataTLS;

            // Each overview panel gets its own unit's readback entry, so bindings inside a panel
            // that name no source resolve against that unit's data; entries 0 to 3 match units 1
            // to 4.
            stpOverviewDev1.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[0];
            stpOverviewDev2.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[1];
            stpOverviewDev3.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[2];
            stpOverviewDev4.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[3];

            // All four units use the same source name and the same bit numbers 0 to 6. The calls
            // that follow differ only in which controls they address, and each tooltip is the
            // description text for its bit.
            string sFaultWarningStatusUnitName = "StatusWordsPSUStatus";

            string sFaultWarningStatusBit0Desc = "Error present";
            string sFaultWarningStatusBit1Desc = "Warning present";
            string sFaultWarningStatusBit2Desc = "DC PSU Disabled with using Enable pin";
            string sFaultWarningStatusBit3Desc = "DC PSU Inhibited with using Inhibit pin – Inhibit Mode – Output disabled";
            string sFaultWarningStatusBit4Desc = "DC PSU is connected (presented)";
            string sFaultWarningStatusBit5Desc = "DC PSU Inhibited with using communication – Inhibit Mode – Output disabled (DC-DC Stage off)";
            string sFaultWarningStatusBit6Desc = "DC PSU in Stand By Mode – DC PSU disabled";

            ((ucFlag)recTabMonitorPSUStatusBitErrorDev1).SetMyBindingAndToolTip(0, sFaultWarningStatusUnitName, sFaultWarningStatusBit0Desc);
            ((ucFlag)recTabMonitorPSUStatusBitWarningDev1).SetMyBindingAndToolTip(1, sFaultWarningStatusUnitName, sFaultWarningStatusBit1Desc);
            ((ucFlag)recTabMonitorPSUStatusBitEnableDev1).SetMyBindingAndToolTip(2, sFaultWarningStatusUnitName, sFaultWarningStatusBit2Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitHWDev1).SetMyBindingAndToolTip(3, sFaultWarningStatusUnitName, sFaultWarningStatusBit3Desc);
            ((ucFlag)recTabMonitorPSUStatusBitPresentDev1).SetMyBindingAndToolTip(4, sFaultWarningStatusUnitName, sFaultWarningStatusBit4Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitSWDev1).SetMyBindingAndToolTip(5, sFaultWarningStatusUnitName, sFaultWarningStatusBit5Desc);
            ((ucFlag)recTabMonitorPSUStatusBitStandByDev1).SetMyBindingAndToolTip(6, sFaultWarningStatusUnitName, sFaultWarningStatusBit6Desc);

            // Each unit gets the same three calls: ReadBackValuesTCP element 6 and element 7 with
            // format N2, and element 13 with format N3.
            tbTabMonitorVoutDev1.SetMyBinding(6, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorIoutDev1.SetMyBinding(7, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorPcntDev1.SetMyBinding(13, "ReadBackValuesTCP", true, "N3");

            ((ucFlag)recTabMonitorPSUStatusBitErrorDev2).SetMyBindingAndToolTip(0, sFaultWarningStatusUnitName, sFaultWarningStatusBit0Desc);
            ((ucFlag)recTabMonitorPSUStatusBitWarningDev2).SetMyBindingAndToolTip(1, sFaultWarningStatusUnitName, sFaultWarningStatusBit1Desc);
            ((ucFlag)recTabMonitorPSUStatusBitEnableDev2).SetMyBindingAndToolTip(2, sFaultWarningStatusUnitName, sFaultWarningStatusBit2Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitHWDev2).SetMyBindingAndToolTip(3, sFaultWarningStatusUnitName, sFaultWarningStatusBit3Desc);
            ((ucFlag)recTabMonitorPSUStatusBitPresentDev2).SetMyBindingAndToolTip(4, sFaultWarningStatusUnitName, sFaultWarningStatusBit4Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitSWDev2).SetMyBindingAndToolTip(5, sFaultWarningStatusUnitName, sFaultWarningStatusBit5Desc);
            ((ucFlag)recTabMonitorPSUStatusBitStandByDev2).SetMyBindingAndToolTip(6, sFaultWarningStatusUnitName, sFaultWarningStatusBit6Desc);

            tbTabMonitorVoutDev2.SetMyBinding(6, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorIoutDev2.SetMyBinding(7, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorPcntDev2.SetMyBinding(13, "ReadBackValuesTCP", true, "N3");

            ((ucFlag)recTabMonitorPSUStatusBitErrorDev3).SetMyBindingAndToolTip(0, sFaultWarningStatusUnitName, sFaultWarningStatusBit0Desc);
            ((ucFlag)recTabMonitorPSUStatusBitWarningDev3).SetMyBindingAndToolTip(1, sFaultWarningStatusUnitName, sFaultWarningStatusBit1Desc);
            ((ucFlag)recTabMonitorPSUStatusBitEnableDev3).SetMyBindingAndToolTip(2, sFaultWarningStatusUnitName, sFaultWarningStatusBit2Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitHWDev3).SetMyBindingAndToolTip(3, sFaultWarningStatusUnitName, sFaultWarningStatusBit3Desc);
            ((ucFlag)recTabMonitorPSUStatusBitPresentDev3).SetMyBindingAndToolTip(4, sFaultWarningStatusUnitName, sFaultWarningStatusBit4Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitSWDev3).SetMyBindingAndToolTip(5, sFaultWarningStatusUnitName, sFaultWarningStatusBit5Desc);
            ((ucFlag)recTabMonitorPSUStatusBitStandByDev3).SetMyBindingAndToolTip(6, sFaultWarningStatusUnitName, sFaultWarningStatusBit6Desc);

            tbTabMonitorVoutDev3.SetMyBinding(6, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorIoutDev3.SetMyBinding(7, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorPcntDev3.SetMyBinding(13, "ReadBackValuesTCP", true, "N3");

            ((ucFlag)recTabMonitorPSUStatusBitErrorDev4).SetMyBindingAndToolTip(0, sFaultWarningStatusUnitName, sFaultWarningStatusBit0Desc);
            ((ucFlag)recTabMonitorPSUStatusBitWarningDev4).SetMyBindingAndToolTip(1, sFaultWarningStatusUnitName, sFaultWarningStatusBit1Desc);
            ((ucFlag)recTabMonitorPSUStatusBitEnableDev4).SetMyBindingAndToolTip(2, sFaultWarningStatusUnitName, sFaultWarningStatusBit2Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitHWDev4).SetMyBindingAndToolTip(3, sFaultWarningStatusUnitName, sFaultWarningStatusBit3Desc);
            ((ucFlag)recTabMonitorPSUStatusBitPresentDev4).SetMyBindingAndToolTip(4, sFaultWarningStatusUnitName, sFaultWarningStatusBit4Desc);
            ((ucFlag)recTabMonitorPSUStatusBitInhibitSWDev4).SetMyBindingAndToolTip(5, sFaultWarningStatusUnitName, sFaultWarningStatusBit5Desc);
            ((ucFlag)recTabMonitorPSUStatusBitStandByDev4).SetMyBindingAndToolTip(6, sFaultWarningStatusUnitName, sFaultWarningStatusBit6Desc);

            tbTabMonitorVoutDev4.SetMyBinding(6, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorIoutDev4.SetMyBinding(7, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorPcntDev4.SetMyBinding(13, "ReadBackValuesTCP", true, "N3");

            // These two values come from ReadBackValuesTLS, elements 0 and 1, and not from a
            // per-unit entry. This is why these boxes read from the control's own DataContext.
            tbTabMonitorIsum.SetMyBinding(0, "ReadBackValuesTLS", true, "N2");
            tbTabMonitorPsum.SetMyBinding(1, "ReadBackValuesTLS", true, "N3");

            // A second set of per-unit panels gets the same four entries in the same order as the
            // overview panels.
            stpOverviewPSU_Dev1.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[0];
            stpOverviewPSU_Dev2.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[1];
            stpOverviewPSU_Dev3.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[2];
            stpOverviewPSU_Dev4.DataContext = device.API_TLS_4_90.DevReadBackDataTCPArray[3];

            // Only bits 0 and 1 of the control word are shown for each unit.
            string sStatusWordsPSUControl = "StatusWordsPSUControl";

            string sPSU_ControlBit0Desc = "Set PSU to Stand By Mode – Output Disabled and Primary stage of DC PSU is disabled";
            string sPSU_ControlBit1Desc = "Set DC PSU to Inhibit Mode – Output Disabled";

            ((ucFlag)recTabMonitorPSUControlBit_S_Dev1).SetMyBindingAndToolTip(0, sStatusWordsPSUControl, sPSU_ControlBit0Desc);
            ((ucFlag)recTabMonitorPSUControlBit_I_Dev1).SetMyBindingAndToolTip(1, sStatusWordsPSUControl, sPSU_ControlBit1Desc);

            ((ucFlag)recTabMonitorPSUControlBit_S_Dev2).SetMyBindingAndToolTip(0, sStatusWordsPSUControl, sPSU_ControlBit0Desc);
            ((ucFlag)recTabMonitorPSUControlBit_I_Dev2).SetMyBindingAndToolTip(1, sStatusWordsPSUControl, sPSU_ControlBit1Desc);

            ((ucFlag)recTabMonitorPSUControlBit_S_Dev3).SetMyBindingAndToolTip(0, sStatusWordsPSUControl, sPSU_ControlBit0Desc);
            ((ucFlag)recTabMonitorPSUControlBit_I_Dev3).SetMyBindingAndToolTip(1, sStatusWordsPSUControl, sPSU_ControlBit1Desc);

            ((ucFlag)recTabMonitorPSUControlBit_S_Dev4).SetMyBindingAndToolTip(0, sStatusWordsPSUControl, sPSU_ControlBit0Desc);
            ((ucFlag)recTabMonitorPSUControlBit_I_Dev4).SetMyBindingAndToolTip(1, sStatusWordsPSUControl, sPSU_ControlBit1Desc);
        }
        #endregion

        #endregion

        #region Main Flow
        /// <summary>
        /// Called from the Loaded handler, so it runs each time the control is loaded, for example
        /// after it is removed from the visual tree and added back. Each run collapses the tab
        /// headers again, steps through the tabs and initialises the uploader again.
        /// </summary>
        public void Initialize()
        {
            //
            // Disable tabs
            tabiInfo.Visibility = Visibility.Collapsed;
            tabiMonitor.Visibility = Visibility.Collapsed;
            tabiDebug.Visibility = Visibility.Collapsed;
            tabiEEPROM.Visibility = Visibility.Collapsed;
            tabiCalibration.Visibility = Visibility.Collapsed;
            tabiUpload.Visibility = Visibility.Collapsed;

            // force create
            tcDeviceControlTabs.Background = null;
            // The Background is cleared first. The steps that follow select indices 0 to 5 in turn
            // and end on 0, so the first tab is selected when they finish.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;

            // Hide the unused functions of the bootloader panel;
            btnTabUploadHoldInBootloader.Visibility = Visibility.Hidden;
            btnTabUploadBackUp.Visibility = Visibility.Hidden;
            btnTabUploadRestore.Visibility = Visibility.Hidden;


            // Gives the uploader panel the serial upload object of this device's API. The serial
            // connection object must therefore exist before the control is loaded.
            tabUpload_ucUploader.Init(device.API_TLS_4_90.SerialComRef.uploadObj);
        }

        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs before the image and info text are set; the calibration panel below
            // is made only when calib is still null.
            Initialize();
            //
            // Load device image from resources
            BitmapImage _bmi = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_TLS_4_90);
            // The image comes from embedded resources, so no file on disk is needed.
            imgTabInfoDeviceImage.Source = _bmi;

            // device info
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

            // The calibration panel is created on the first Loaded event and placed in column 1,
            // row 1 of the calibration grid.
            if (calib == null)
            {
            // The calibration panel gets this control as its owner, so it can reach device and the
            // calibration fields.
            calib = new ucCalibration_TLS_4_90(this);
            Grid.SetColumn(calib, 1);
            Grid.SetRow(calib, 1);
            gTabCalibration.Children.Add(calib);
            }

            // Runs after every load, so the device's polling interval is set up again each time
            // the control appears.
            device.UpdateReadInterval();
        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            // Asks the device for its firmware information; any result reaches the screen through
            // the bound readback data.
            device.Read_FW_Informations();
        }

        /// <summary>
        /// Lets the user pick a log file and creates it at once. The path goes into the log box
        /// only when the file exists afterwards.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            //
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Open file";
            // The filter offers CSV, XLSX and all files, but the logging handler below always
            // passes "CSV" to the device.
            dlg.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*"; // Filter files by extension

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            //
            // Process save file dialog box results
            tbTabUploadStatusLog.AppendText("Opening file...");
            // "Opening file..." is appended before this check, so it appears even when the dialog
            // is cancelled.
            if (result == true)
            {
                // Save document
                try
                {
                    // File.Create makes a new empty file, or cuts an existing file down to zero
                    // length, so choosing a log file that already exists erases its contents.
                    // Close releases the handle so that logging can open the file later.
                    File.Create(dlg.FileName).Close(); // Create file
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                //
                // Check if file was created otherwise display error message
                if (!File.Exists(dlg.FileName))
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // The path is stored only in the text box; btnTabInfoEnableLog_Click reads it
                    // from there.
                    tbTabInfoLogFile.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// The button's caption is its state: "Enable Log" means logging is off. Any other caption
        /// takes the disable branch.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            // The compare is exact and case-sensitive, so the captions set below must stay the
            // same strings.
            if ((String)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    // Logging starts only if the path in the box names an existing file, so the
                    // path must have gone through the browse handler or been typed correctly.
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // The path box and the browse button are locked while logging runs, so the
                    // file cannot change under an active log.
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Turning logging off passes the same path and format; the controls unlock
                // afterwards.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        private void btnTabInfoWriteSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTabInfoReadSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The address box must hold a number from 0 to 255. Otherwise a warning is shown
            // here, before the file dialog opens.
            byte bGuiAddr;
            if (!byte.TryParse(tbtabInfoAddr.Text, out bGuiAddr))
            {
                MessageBox.Show("Invalid Address. Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The parsed address goes to the device before the dialog opens, and PSU data is
            // cleared, even if the user then cancels.
            device.SetAddressForGUI(bGuiAddr);

            // Clearing the PSU data at this point means the readings are emptied as soon as Browse
            // is pressed, whether or not a file is picked.
            device.ClearAllPsuData();

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open file";
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            tbTabUploadStatusLog.AppendText("Opening file...");
            // The broadcast flag is cleared here, so the branch below runs whenever the dialog
            // returned true.
            device.bBroadCastEnabled = false;

            // Process open file dialog box results
            if ((result == true) && (!device.bBroadCastEnabled))
            {
                //
                // Create new instance of bootloader
                device.Bootloader = new Bootloader_TLS_4_90();

                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + dlg.FileName + Environment.NewLine);
                tbTabUploadStatusLog.AppendText(Environment.NewLine);
                string _sError;
                tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                // A new bootloader is made for each file picked and replaces the old one. On
                // success the path is shown and the message returned through _sError is added to
                // the log. On failure the path box keeps its old text.
                if (device.Bootloader.OpenHexFile(dlg.FileName, out _sError))
                {
                    tbTabUploadBrowse.Text = dlg.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    // _sError is appended on the success path too, so any notes the parser returns
                    // show up in the log.
                    tbTabUploadStatusLog.AppendText(_sError);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                    MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Communication is turned back on and the Upload button enabled whatever happened
            // above, even after a cancel or a corrupt file.
            device.EnableCommunication();
            btnTabUploadUpload.IsEnabled = true;
        }

        /// <summary>
        /// The serial connection must be up. The Upload and Browse buttons are disabled first and
        /// Browse is enabled again at the end, so Upload stays disabled, even if the user answers
        /// No, until Browse is pressed again.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            //
            // Check ig COM port is enabled
            if (!COM.Connected)
            {
                MessageBox.Show("You are not connected , Please Do Connect Power Supply Unit , Do choose right comport and baudrate, and press Connect button");
                return;
            }
            //
            // Disable buttons so that prev cannot be pressed until current process is over
            btnTabUploadUpload.IsEnabled = false;
            // Browse is disabled too, so the bootloader cannot be replaced while the confirmation
            // is open.
            btnTabUploadBrowse.IsEnabled = false;

            // TLS Ask user to take a final approval ********************************************************************
            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine +
                                   "All communication with unit will be stopped!",
                                   "Upload",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                //
                // Close communication on all devices
                // because devices cannot communication while uploading
                // and some devices may response with medium priority messages so
                // they may disturb uploading process
                // when devices are closed broadcast message may performed 
                // just for sync of bootloader
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    // Every device in the manager's list is stopped, this one included; it is
                    // turned back on after the pause.
                    DeviceManager.DevList[i].StopCommunication();
                }

                // wait untill all other communications are stopped
                Thread.Sleep(100);

                // Then enable communication back for the selected device only
                device.EnableCommunication();

                // The broadcast flag is cleared just before the check, so the upload starts at the
                // device's own address.
                device.bBroadCastEnabled = false;

                if (!device.bBroadCastEnabled)
                {
                    // This uses the bootloader and hex data that the Browse handler loaded, so
                    // Browse must have succeeded first. Mode 0 is passed here; the restore,
                    // back-up and hold handlers pass 2, 1 and 3.
                    device.Bootloader.StartFWUpload(device.bDevAddr, 0);
                }
            }
            // Browse comes back, but Upload stays disabled until a file is picked again.
            btnTabUploadBrowse.IsEnabled = true;

        }

        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// BreakUpload is called on the bootloader that is current at that moment; the broadcast
        /// flag is cleared afterwards either way.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!device.bBroadCastEnabled)
                device.Bootloader.BreakUpload();

            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Same sequence as the upload handler but with a fresh bootloader and no loaded file: stop
        /// all devices, wait 100 ms, turn this one back on and start with mode 2.
        /// </summary>
        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            // TLS Ask user to take a final approval 
            if (MessageBox.Show("Are you sure you want to restore firmware. ",
                                "Restore",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Close communication on all devices
                // because devices cannot communication while uploading
                // and some devices may response with medium priority messages so
                // they may disturb uploading process
                // when devices are closed broadcast message may performed 
                // just for sync of bootloader
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                }

                // wait untill all other communications are stopped
                Thread.Sleep(100);

                // Then enable communication back for the selected device only
                device.EnableCommunication();

                // Reset bootloader device pointer
                device.Bootloader = new Bootloader_TLS_4_90();

                // The flag is cleared without a check, so mode 2 always goes to this device's
                // address.
                device.bBroadCastEnabled = false;

                // Initiate
                device.Bootloader.StartFWUpload(device.bDevAddr, 2);
            }
        }

        /// <summary>
        /// Same stop, wait and restart sequence as restore, with mode 1. Initialize hides this
        /// button, so it is only reachable while the button is visible.
        /// </summary>
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            // TLS Ask user to take a final approval 
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ",
                    "Back-Up",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Close communication on all devices
                // because devices cannot communication while uploading
                // and some devices may response with medium priority messages so
                // they may disturb uploading process
                // when devices are closed broadcast message may performed 
                // just for sync of bootloader
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                }

                // wait untill all other communications are stopped
                Thread.Sleep(100);

                // Then enable communication back for the selected device only
                device.EnableCommunication();

                // Reset bootloader device pointer
                device.Bootloader = new Bootloader_TLS_4_90();

                // As in restore, the broadcast flag is cleared before the start call.
                device.bBroadCastEnabled = false;

                // Initiate
                device.Bootloader.StartFWUpload(device.bDevAddr, 1);

            }
        }

        /// <summary>
        /// Unlike restore and back-up this handler asks for no confirmation. It stops every device,
        /// waits 100 ms, turns this one back on and starts a fresh bootloader with mode 3.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
            }

            // wait untill all other communications are stopped
            Thread.Sleep(100);

            // Then enable communication back for the selected device only
            device.EnableCommunication();

            // Reset bootloader device pointer
            device.Bootloader = new Bootloader_TLS_4_90();

            // The flag is cleared here as in the other bootloader handlers, so the start goes to
            // device.bDevAddr.
            device.bBroadCastEnabled = false;

            // Initiate
            device.Bootloader.StartFWUpload(device.bDevAddr, 3);
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Entry i is written as calibration constant i. All texts are checked first, and if
            // one is empty, non-numeric, negative or above 65535, a message is shown and nothing
            // is written.
            ushort[] uiaCalibValues = new ushort[saCalibrationVals.Length];
            // First pass, parse only. For example, texts "100", "abc" stop at the second entry
            // with a message, and constant 0 is not written either.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                if (!ushort.TryParse(saCalibrationVals[i].tbValue.Text, out uiaCalibValues[i]))
                {
                    MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            // Second pass, reached only when every entry parsed; constant i gets value i in array
            // order.
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                device.WriteCalibrationConst((ushort)i, uiaCalibValues[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Sends the stored default of every entry as the constant with the same index. The text
        /// boxes are not read, so edits made there have no effect on what is sent.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // uiDefaultValue is already a ushort, so Convert.ToUInt16 returns it unchanged.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            // The caption follows the returned state: true shows the disable text and false the
            // enable text, so a failed request leaves "Enable Calibration Mode" on the button.
            if (device.EnableCalibrationMode())
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            else
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
        }
        #endregion

        #region UI Event Handlers
        /// <summary>
        /// Shared by the sixteen per-constant buttons; "70000" or "-1" fails TryParse, shows a
        /// message and sends nothing.
        /// </summary>
        private void WriteCalibVal(ushort uiIdx, string sText)
        {
            ushort uiVal;
            if (!ushort.TryParse(sText, out uiVal))
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            device.WriteCalibrationConst(uiIdx, uiVal);
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each Write button sends its own text box as the constant with the same index.
        /// Empty, non-numeric, negative or above-65535 text shows a message and nothing is
        /// written.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(0, tbTabCalibrationCalibVal0.Text);
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(1, tbTabCalibrationCalibVal1.Text);
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(2, tbTabCalibrationCalibVal2.Text);
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(3, tbTabCalibrationCalibVal3.Text);
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(4, tbTabCalibrationCalibVal4.Text);
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(5, tbTabCalibrationCalibVal5.Text);
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(6, tbTabCalibrationCalibVal6.Text);
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(7, tbTabCalibrationCalibVal7.Text);
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(8, tbTabCalibrationCalibVal8.Text);
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(9, tbTabCalibrationCalibVal9.Text);
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(10, tbTabCalibrationCalibVal10.Text);
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(11, tbTabCalibrationCalibVal11.Text);
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(12, tbTabCalibrationCalibVal12.Text);
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(13, tbTabCalibrationCalibVal13.Text);
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(14, tbTabCalibrationCalibVal14.Text);
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            WriteCalibVal(15, tbTabCalibrationCalibVal15.Text);
        }

        #endregion. 

        #region EEPROM Functionalities
        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
           
        }

       

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lvTabEepromEepromData_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;        
            // Leaves when the sender is not an items control or the click did not come from a
            // visual element.
            if (!(sender is ItemsControl) || originalSource == null)
                return;

            // Walks up from the clicked element to the row container that holds it. Double-clicks
            // on headers or empty space give null and end here.
            DependencyObject control = ItemsControl.ContainerFromElement(sender as ItemsControl, originalSource);      
            if (control == null || control == DependencyProperty.UnsetValue)
                return;

            ItemsControl itemsControl = (ItemsControl)sender;
            // A container that maps to no item also ends the handler, so only double-clicks on a
            // data row open the editor.
            if (itemsControl.ItemContainerGenerator.ItemFromContainer(control) != null)        
            {
                // A selected row is needed; the index is saved before the selection is cleared,
                // because the saved value is used to read and replace the row.
                if (lvTabEepromEepromData.SelectedIndex > -1)        
                {
                    int selectedIndex = lvTabEepromEepromData.SelectedIndex;
                    // A double-click on a row clears the selection and opens the cell editor;
                    // Update replaces the row in the table.
                    lvTabEepromEepromData.SelectedIndex = -1;                
                    // The row is read from the device's collection at the saved index, which
                    // matches the list because the list uses that collection as its source.
                    JalraRen.TLS_4_90.EepromData row = device.EepromData.EepromContent[selectedIndex];
                    // The dialog opens with the row's address and its decimal, hex and ASCII
                    // texts. If the dialog returns true, the three edited texts are stored and the
                    // address is kept; any other result changes nothing.
                    winEepromDataChange winDataChange = new winEepromDataChange(row.sAddress, row.sValDec, row.sValHex, row.sValAscii);
                    if (winDataChange.ShowDialog() == true)
                        device.EepromData.EepromContent[selectedIndex] = new JalraRen.TLS_4_90.EepromData() { sAddress = row.sAddress, sValDec = winDataChange.tbDec.Text, sValHex = winDataChange.tbHex.Text, sValAscii = winDataChange.tbAscii.Text };
                }

            }
        }
        
        /// <summary>
        /// File.Create empties the chosen file before ExportEepromTable writes to it, so if the
        /// export fails, an existing file is left empty.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Save file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // Save document
                try
                {
                    // Creating the file first checks that the path can be written before the table
                    // is exported.
                    File.Create(dlg.FileName).Close(); // Create file
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Check if file was created otherwise display error message
                if (File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (!device.ExportEepromTable(dlg.FileName))
                {
                    // Shown when the file exists but ExportEepromTable returned false.
                    MessageBox.Show("Cannot write eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The table is replaced only after the user confirms; the import result is checked only
        /// then.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Title = "Open file";
            dlg.Filter = "CSV files (*.csv)|*.csv";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                // Check if file exists 
                if (File.Exists(dlg.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // The && stops at a No answer, so ImportEepromTable runs only on Yes, and
                    // "Wrong file format" is shown only when it returns false.
                    if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                        && !device.ImportEepromTable(dlg.FileName))
                    {
                        MessageBox.Show("Wrong file format !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #region Tab Monitor
        /// <summary>
        /// Sets the index now and again through the dispatcher at Render priority. BeginInvoke
        /// returns at once, so the second assignment happens later, after work already queued at
        /// higher priority has run.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            //
            // Force tab refreshing
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // The lambda captures bIdx, so the queued assignment uses the same index as
                    // the first one.
                    tcDeviceControlTabs.SelectedIndex = bIdx;
                }),
                System.Windows.Threading.DispatcherPriority.Render
            );
        }

        /// <summary>
        /// The cast keeps the low 8 bits, so an index of -1 (no tab selected) is returned as 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Invoke waits for an empty delegate at Background priority, so rendering, input and
        /// binding work queued at higher priority runs before the call returns.
        /// </summary>
        public void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                  new System.Threading.ThreadStart(delegate { }));
        }

        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
        }

        public void Chart1Init()
        {
        }


        public void Chart2Init()
        {
        }

        public void Chart3Init()
        {
        }


        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        private void CbDebugExternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void CbDebugExternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }

        private void CbDebugInternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CbDebugInternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void CbDebugEnableCanConector_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CbDebugEnableCanConector_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void BtnClearErrors_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void UcMonitorValue_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void CbDebugTestValues_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CbDebugTestValues_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        private void btnDevAddrForGui_Click(object sender, RoutedEventArgs e)
        {
            try //if user enter invalid character, this function will throw exception
            {
                // Convert.ToByte throws on empty or non-numeric text and on values outside 0 to
                // 255, for example "256". The catch swallows the error, so the address is then
                // left as it was and no message is shown.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {
            }
        }

        private void BtnTabMonitorAddrSet_Click(object sender, RoutedEventArgs e)
        {
            // Parses with NumberStyles.Any and the invariant culture. Surrounding spaces are
            // accepted, and "12.0" becomes 12, but "12.5" and "300" fail and show the warning.
            if (byte.TryParse(tbNewAddress.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out byte address))
            {
                device.SetDeviceAddress(address);
            }
            else
            {
                MessageBox.Show("Invalid Address. Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset address.",
                                   "Upload",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // The reset message is sent only after the user confirms; nothing in this handler
                // updates the address box afterwards.
                device.API_TLS_4_90._TxMsg_Write_AddressReset();
            }
        }

        private void BtnTabInfo_ReadSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void BtnTabDebug_Restart_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void BtnTabDebug_ProprietaryEm_Click(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion

        #region UI Event Handlers
        /// <summary>
        /// Public toggle for the full-read loop that goes by the Read button's caption. A disabled
        /// button makes it do nothing.
        /// </summary>
        public void ReadBackEnable()
        {
            if (btnTabMonitorRead.IsEnabled && (string)btnTabMonitorRead.Content == "Read")
            {
                // The fast-read button is disabled before the try, and neither branch enables it
                // again.
                btnTabMonitorReadFast.IsEnabled = false;
                try
                {
                    device.bReadEndless = true;
                    // Convert.ToUInt16 throws on empty or non-numeric text, which leads to the
                    // catch branch and a single ReadAllData.
                    device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.Text);
                    btnTabMonitorRead.Content = "Stop";

                    // The timer's IsEnabled is set from bReadEndless, which is true at this point,
                    // and the timer is then started.
                    device.tmrRead.IsEnabled = device.bReadEndless;
                    device.tmrRead.Start();
                }
                catch
                {
                    device.bReadEndless = false;
                    device.uiReadInterval = 0;
                    btnTabMonitorRead.Content = "Read";
                    device.tmrRead.IsEnabled = device.bReadEndless;
                    device.ReadAllData();
                }
            }
            else if (btnTabMonitorRead.IsEnabled && (string)btnTabMonitorRead.Content == "Stop")
            {
                // Stops polling and puts the caption back to "Read".
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
            }
        }

        /// <summary>
        /// Toggles continuous full reads. With a numeric interval it polls; with an empty or
        /// non-numeric interval it does one full read instead. Nothing is sent unless the serial
        /// line is enabled.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // Broadcast is cleared before every read request so the reads go to this device's
            // address.
            device.bBroadCastEnabled = false;
            
            if (SerialCom.bSerialComEnabled)
            {
                if ((string)btnTabMonitorRead.Content == "Read")
                {
                    // Marks the request as a full read; the fast handler sets the same field to
                    // false, so whichever mode starts last decides what the timer reads.
                    device.readAllDataRange = true;

                    UInt16 uiReadInterval = 0;
                    if (UInt16.TryParse(cbTabMonitorReadInterval.Text, out uiReadInterval))
                    {
                        // The fast-read controls are locked while this loop runs, so the two modes
                        // cannot poll at the same time.
                        EnableReadFastDataControls(false);
                        device.bReadEndless = true;
                        device.uiReadInterval = uiReadInterval;
           
                        btnTabMonitorRead.Content = "Stop";
                        // Runs one tick at once so the first reading does not wait a full
                        // interval, then starts the read and communication timers.
                        device.tmrReadTickFnc();
                        device.tmrRead.Start();
                        device.tmrCom.Start();
                    }
                    else
                    {
                        // Falls back to a single read. Both timers are stopped and
                        // WaitForOnceMessage is called before ReadAllData, and the caption stays
                        // "Read".
                        device.bReadEndless = false;
                        device.uiReadInterval = 0;

                        btnTabMonitorRead.Content = "Read";
                        device.tmrRead.Stop();
                        device.tmrCom.Stop();

                        device.WaitForOnceMessage(device);

                        device.ReadAllData();
                    }
                }
                else if ((string)btnTabMonitorRead.Content == "Stop")
                {
                    // Stopping unlocks the fast-read controls that were locked when polling
                    // started.
                    device.ReadDeviceDataStop();
                    btnTabMonitorRead.Content = "Read";
                    EnableReadFastDataControls(true);
                }
            }
            else 
            {
                NoCommunicationWarning();
            }
        }

        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Convert.ToUInt16 of a null item returns 0, so a cleared selection sets the
                // interval to 0 without an exception. An item that cannot be converted throws and
                // goes to the catch branch.
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem);
            }
            catch
            {
                // On a bad item both timers stop, the caption goes back to "Read" and the
                // fast-read controls are unlocked.
                device.bReadEndless = false;
                device.uiReadInterval = 0;
                btnTabMonitorRead.Content = "Read";
                device.tmrRead.Stop();
                device.tmrCom.Stop();
                EnableReadFastDataControls(true);
            }
        }

        /// <summary>
        /// Mirror of btnRead_Click for fast data. It clears readAllDataRange, uses the fast
        /// interval box and locks the full-read controls while polling.
        /// </summary>
        private void btnReadFast_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;

            if (SerialCom.bSerialComEnabled)
            {
                if ((string)btnTabMonitorReadFast.Content == "Read")
                {
                    // false selects fast data for the timer ticks; the full-read handler sets
                    // true.
                    device.readAllDataRange = false;

                    UInt16 uiReadInterval = 0;
                    if (UInt16.TryParse(cbTabMonitorReadFastInterval.Text, out uiReadInterval))
                    {
                        // The full-read controls are locked while fast polling runs and unlocked
                        // again when it stops or the interval is bad.
                        EnableReadAllDataControls(false);
                        device.bReadEndless = true;
                        device.uiReadInterval = uiReadInterval;

                        btnTabMonitorReadFast.Content = "Stop";
                        device.tmrReadTickFnc();
                        device.tmrRead.Start();
                        device.tmrCom.Start();
                    }
                    else
                    {
                        device.bReadEndless = false;
                        device.uiReadInterval = 0;

                        btnTabMonitorReadFast.Content = "Read";
                        device.tmrRead.Stop();
                        device.tmrCom.Stop();

                        // As in the full-read handler, a non-numeric interval leads to one wait
                        // and a single ReadFastData call.
                        device.WaitForOnceMessage(device);

                        device.ReadFastData();
                    }
                }
                else if ((string)btnTabMonitorReadFast.Content == "Stop")
                {
                    device.ReadDeviceDataStop();
                    btnTabMonitorReadFast.Content = "Read";
                    EnableReadAllDataControls(true);
                }
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// Same rules as the full-read interval handler, and it writes the same
        /// device.uiReadInterval field.
        /// </summary>
        private void cbTabMonitorReadFastInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = Convert.ToUInt16(cbTabMonitorReadFastInterval.SelectedItem);
            }
            catch
            {
                device.bReadEndless = false;
                device.uiReadInterval = 0;
                btnTabMonitorReadFast.Content = "Read";
                device.tmrRead.Stop();
                device.tmrCom.Stop();
                EnableReadAllDataControls(true);
            }
        }

        /// <summary>
        /// Any exception in the conversions or the call leads to the "Incorrect voltage setpoint"
        /// message. A false return from SetOutputVoltage leads to the out-of-range message.
        /// </summary>
        public void SetVoltage()
        {
            try
            {
                bool bOK;
                if (!(bOK = device.SetOutputVoltage(Convert.ToDouble(tbTabMonitorSetVoltage.Text), (bool)cbVout_Set2Eeprom.IsChecked)))
                {
                    MessageBox.Show("Voltage setpoint is out of range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect voltage setpoint! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                SetVoltage();
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// The standby, inhibit and save flags come from check boxes; the three fixed arguments
        /// between them are always false, true and false.
        /// </summary>
        private void btnTabMonitor_SendPSUControl_Click(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                // The (bool) casts throw InvalidOperationException if a check box is in its
                // indeterminate state.
                device.Write_PSU_Control((bool)cbTLP_StandByMode.IsChecked,                                                                                         
                                         (bool)cbTLP_SwInhibitMode.IsChecked,
                                         false,
                                         true,
                                         false,
                                         (bool)cbTLP_SaveToEeprom.IsChecked);
                device.Read_PSU_Control(device);
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// Same arguments as the single-device handler, sent through the global write, and then
        /// read back with the global read.
        /// </summary>
        private void btnTabMonitor_SendPSUControlGlobal_Click(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                device.Write_PSU_ControlGlobal((bool)cbTLP_StandByMode.IsChecked,
                                         (bool)cbTLP_SwInhibitMode.IsChecked,
                                         false,
                                         true,
                                         false,
                                         (bool)cbTLP_SaveToEeprom.IsChecked);
                device.Read_PSU_ControlGlobal();
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        private void btnTabMonitor_ReadPSUControl_Click(object sender, RoutedEventArgs e)
        {
            //
            // Read PSU Control register and update bits on GUI
            // the same function is called when PSU controls the output
            if (SerialCom.bSerialComEnabled)
            {
                device.Read_PSU_Control(device);
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// The voltage box's text is sent together with the clear command, so the confirmation
        /// shows that value before anything is sent.
        /// </summary>
        private void btnClearErrors_Click_1(object sender, RoutedEventArgs e)
        {
            if (SerialCom.bSerialComEnabled)
            {
                if (MessageBox.Show("Warning!\n" +
                                       "With the Clear errors command will be send to the device the Vout Set parameter too !\n" +
                                       "Value: " + tbTabMonitorSetVoltage.Text + " [mV]\n\n" +
                                       " Are you sure to send it?",
                                       "Clear Errors",
                                       MessageBoxButton.YesNo,
                                       MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // The flag is set only around SetVoltage, so that write is the one that
                    // carries the clear-errors request. SetVoltage handles its own exceptions, so
                    // the flag is reset on the next line even after a failed conversion.
                    device.bClearErrorsAllConnectedPS = true;
                    SetVoltage();
                    device.bClearErrorsAllConnectedPS = false;
                }
            }
            else
            {
                NoCommunicationWarning();
            }
        }

        /// <summary>
        /// Locks or unlocks the full-read button and its interval box together.
        /// </summary>
        private void EnableReadAllDataControls(bool enable)
        {
            btnTabMonitorRead.IsEnabled = enable;
            cbTabMonitorReadInterval.IsEnabled = enable;
        }

        /// <summary>
        /// Locks or unlocks the fast-read button and its interval box together.
        /// </summary>
        private void EnableReadFastDataControls(bool enable)
        {
            btnTabMonitorReadFast.IsEnabled = enable;
            cbTabMonitorReadFastInterval.IsEnabled = enable;
        }

        /// <summary>
        /// Shared warning for every handler that checks SerialCom.bSerialComEnabled before sending.
        /// </summary>
        private void NoCommunicationWarning()
        {
            MessageBox.Show("No connection to the serial line !!!", "Serial communication", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion
    }
}
