/*
 * Drives a WPF panel for one TLP7000_H048 power supply. The parameterized constructor stores the
 * device and its BindingData_TLP7000_H048, makes the latter the DataContext, and ties every status
 * indicator and info box to a status-word bit or a readback value. The Loaded handler runs
 * Initialize, which points the three monitor charts at device.saChartSeries, and then fills the
 * interval, axis-range and chart-source combo boxes once. Click and selection handlers turn user
 * actions into calls on device or its API_TLP7000_H048 object, and the chart handlers keep axes
 * and device series lengths in step. The Read/Stop and Enable/Disable Log captions double as
 * state, and firmware work goes through device.Bootloader, which Browse creates before Upload
 * stops every device in DeviceManager.DevList.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Threading;
using GARDEREX_Library;
using GardeRex_Devices.TLP7000_H048;
using SydaRel;

namespace JalraRen.TLP7000_H048
{
    /// <summary>
    /// Interaction logic for ucDevice_TLP7000_H048.xaml
    /// </summary>
    public partial class ucDevice_TLP7000_H048 : UserControl
    {
        /// <summary>
        /// Axis window choices in minutes, shown as "&lt;n&gt; min" in the three range combo boxes.
        /// The handlers multiply the selected entry by 60 after Convert.ToUInt16, so "10" gives 600
        /// and "60" gives 3600. Each entry must be a whole number no larger than 1092 for the
        /// product to fit the ushort cast.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// Set only by the parameterized constructor. Initialize, the Loaded handler and nearly
        /// every handler dereference it, so it must be assigned before the control loads.
        /// </summary>
        public Device_TLP7000_H048 device;
        /// <summary>
        /// Same object as the DataContext. Code here reads ReadBackValues by casting an
        /// eReadbackValue to an index, and reads EepromContent by list-view row.
        /// </summary>
        public BindingData_TLP7000_H048 DevReadBackData;
        private bool changer = false;

        /// <summary>
        /// Source list for the chart selection combo boxes, kept in this order. Entry 0 of each
        /// combo is "Off" and entry i+1 is ChartReadValues[i], so selecting entry 5 charts eVout.
        /// With nine values, each combo holds ten entries.
        /// </summary>
        public Protocol_TLP7000_H048.eReadbackValue[] ChartReadValues = new Protocol_TLP7000_H048.eReadbackValue[] {Protocol_TLP7000_H048.eReadbackValue.eVin12 ,
            Protocol_TLP7000_H048.eReadbackValue.eAcTamb ,
            Protocol_TLP7000_H048.eReadbackValue.eDcTamb ,
            Protocol_TLP7000_H048.eReadbackValue.eFanspeed ,
            Protocol_TLP7000_H048.eReadbackValue.eVout ,
            Protocol_TLP7000_H048.eReadbackValue.eVoutset ,
            Protocol_TLP7000_H048.eReadbackValue.eIout ,
            Protocol_TLP7000_H048.eReadbackValue.eIoutset  ,
            Protocol_TLP7000_H048.eReadbackValue.ePout  };

        /// <summary>
        /// Current X window width per chart: 60 times the selected minutes, or zero until the
        /// matching range handler runs. It is passed to device.SetSeriesLength and used as the
        /// first X maximum when a chart source is picked.
        /// </summary>
        public ushort uiChart1AxisXRange = 0;
        public ushort uiChart2AxisXRange = 0;
        public ushort uiChart3AxisXRange = 0;

        private const bool STATUS_INVERTED = true;             
        private const bool STATUS_FAULT = true;             
        private const bool STATUS_NOT_INVERTED = false;        
        private const bool STATUS_ONOFF = false;            

        private bool _bReadEndless;

        /// <summary>
        /// Creates only the XAML content. device and DevReadBackData stay null, so nothing that
        /// touches the device may run on an instance made this way.
        /// </summary>
        public ucDevice_TLP7000_H048()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Besides storing the device and binding data, this constructor hides master-only
        /// controls, empties the upload and EEPROM tab pages and wires every indicator. It must
        /// complete before Loaded because Initialize uses device.
        /// </summary>
        public ucDevice_TLP7000_H048(Device_TLP7000_H048 devTCP, string sDevName, byte bDevId, byte bDevAddress, BindingData_TLP7000_H048 DevReadBackData)
        {
            InitializeComponent();
            device = devTCP;
            this.DevReadBackData = DevReadBackData;

            // Makes the readback object the binding source both for the XAML and for the named
            // bindings set up below.
            this.DataContext = DevReadBackData;

            // Shows the device's current address. The address text box handler later parses this
            // same text back with Convert.ToByte.
            tbtabInfoAddr.Text = device.bDevAddr.ToString() ;
            tcDeviceControlTabs.SelectedIndex = 0;

            // Without a master license, the upload grid and the EEPROM write, import, export and
            // write-target controls are hidden. Hidden keeps their layout space, unlike Collapsed.
            if (!License.isMasterLicense)
            {
                gTabUpload.Visibility = Visibility.Hidden;
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }

            // Clears the content of both tab pages for every license, so the upload and EEPROM
            // pages show nothing. Initialize also collapses these tab items.
            tabiUpload.Content = null;
            tabiEEPROM.Content = null;

            //PSU STATUS
            ucFlagStatusWordsOverallStatusSigTLP_Running.SetMyBindingAndToolTip(0, "StatusWordsOverallStatusSig", "Unit is running, output nominal");
            // Each indicator gets a bit position counted from 0, the name of the status word it
            // reads, and its tooltip. This group covers bits 1 to 15 of the overall status word;
            // bit 0, the running flag, is set just above.
            ucFlagStatusWordsOverallStatusSigTLP_Error.SetMyBindingAndToolTip(1,"StatusWordsOverallStatusSig","General Error flag");
            ucFlagStatusWordsOverallStatusSigTLP_Warning.SetMyBindingAndToolTip(2,"StatusWordsOverallStatusSig","General Warning flag");
            ucFlagStatusWordsOverallStatusSigTLP_Enabled_HW.SetMyBindingAndToolTip(3,"StatusWordsOverallStatusSig","TLP Enabled using Enable pin (short to SRTN)");
            ucFlagStatusWordsOverallStatusSigTLP_Enabled_SW.SetMyBindingAndToolTip(4,"StatusWordsOverallStatusSig","TLP Enabled using communication ");
            ucFlagStatusWordsOverallStatusSigTLP_Inhibited_HW.SetMyBindingAndToolTip(5,"StatusWordsOverallStatusSig","TLP Inhibited using Inhibit pin (floating)");
            ucFlagStatusWordsOverallStatusSigTLP_Inhibited_SW.SetMyBindingAndToolTip(6,"StatusWordsOverallStatusSig","TLP Inhibited using communication");
            ucFlagStatusWordsOverallStatusSigTLP_2Phase_Op.SetMyBindingAndToolTip(7,"StatusWordsOverallStatusSig","2 phase operation; 0: phase operation");
            ucFlagStatusWordsOverallStatusSigTLP_Margin_Active.SetMyBindingAndToolTip(8,"StatusWordsOverallStatusSig","Vout set by Vmargin; 0: Vout set by comm");
            ucFlagStatusWordsOverallStatusSigAC_Error.SetMyBindingAndToolTip(9,"StatusWordsOverallStatusSig","AC stage reports error");
            ucFlagStatusWordsOverallStatusSigDC_Error.SetMyBindingAndToolTip(10,"StatusWordsOverallStatusSig","DC stage reports error");
            ucFlagStatusWordsOverallStatusSigTLP_Input_OK.SetMyBindingAndToolTip(11,"StatusWordsOverallStatusSig","Input voltage in range");
            ucFlagStatusWordsOverallStatusSigTLP_Output_OK.SetMyBindingAndToolTip(12,"StatusWordsOverallStatusSig","Output voltage in range");
            ucFlagStatusWordsOverallStatusSigTLP_OtpFailure.SetMyBindingAndToolTip(13,"StatusWordsOverallStatusSig","Over-temperature on one of stages");
            ucFlagStatusWordsOverallStatusSigTLP_ResetAddress.SetMyBindingAndToolTip(14,"StatusWordsOverallStatusSig","Reset device address");
            ucFlagStatusWordsOverallStatusSigTLP_SetAddress.SetMyBindingAndToolTip(15, "StatusWordsOverallStatusSig", "Set new device address");

            // Error status word, bits 0 to 19. Bit 10 gets an empty tooltip.
            ucFlagStatusWordsErrorSigOTemp.SetMyBindingAndToolTip(0, "StatusWordsErrorSig", "Ambient temperature too high");
            ucFlagStatusWordsErrorSigUTemp.SetMyBindingAndToolTip(1, "StatusWordsErrorSig", "Ambient temperature too low");
            ucFlagStatusWordsErrorSigStbyOV.SetMyBindingAndToolTip(2, "StatusWordsErrorSig", "Standby output over-voltage");
            ucFlagStatusWordsErrorSigStbyUV.SetMyBindingAndToolTip(3, "StatusWordsErrorSig", "Standby output under-voltage");
            ucFlagStatusWordsErrorSigStbyOC.SetMyBindingAndToolTip(4, "StatusWordsErrorSig", "Standby output over-current");
            ucFlagStatusWordsErrorSigACnoComm.SetMyBindingAndToolTip(5, "StatusWordsErrorSig", "No communication from AC stage detected");
            ucFlagStatusWordsErrorSigDCnoComm.SetMyBindingAndToolTip(6, "StatusWordsErrorSig", "No communication from DC stage detected");
            ucFlagStatusWordsErrorSigEeepromCRCfail.SetMyBindingAndToolTip(7, "StatusWordsErrorSig", "EEPROM data corrupted");
            ucFlagStatusWordsErrorSigCalibCRCfail.SetMyBindingAndToolTip(8, "StatusWordsErrorSig", "Calibration data corrupted");
            ucFlagStatusWordsErrorSigCfgCRCfail.SetMyBindingAndToolTip(9, "StatusWordsErrorSig", "Configuration word corrupted");
            ucFlagStatusWordsErrorSigNa10.SetMyBindingAndToolTip(10, "StatusWordsErrorSig", "");
            ucFlagStatusWordsErrorSigInvalidSetpoint.SetMyBindingAndToolTip(11, "StatusWordsErrorSig", "Invalid value of output setpoint received persistently");
            ucFlagStatusWordsErrorSigHwRevFail.SetMyBindingAndToolTip(12, "StatusWordsErrorSig", "Invalid value of output setpoint received persistently");
            ucFlagStatusWordsErrorSigThermistorFail.SetMyBindingAndToolTip(13, "StatusWordsErrorSig", "Ambient thermistor failure");
            ucFlagStatusWordsErrorSigVMarginOV.SetMyBindingAndToolTip(14, "StatusWordsErrorSig", "Margin input over-voltage detected");
            ucFlagStatusWordsErrorSigVMarginUV.SetMyBindingAndToolTip(15, "StatusWordsErrorSig", "Margin input under-voltage detected");
            ucFlagStatusWordsErrorSigI2CFail.SetMyBindingAndToolTip(16, "StatusWordsErrorSig", "I2C Bus failure");
            ucFlagStatusWordsErrorSigOverload.SetMyBindingAndToolTip(17, "StatusWordsErrorSig", "PS output overloaded");
            ucFlagStatusWordsErrorSigStartUpTimeout.SetMyBindingAndToolTip(18, "StatusWordsErrorSig", "AC or DC stage Start-up timeout");
            ucFlagStatusWordsErrorSigTimer.SetMyBindingAndToolTip(19, "StatusWordsErrorSig", "Internal FW failure");

            // Warning status word, bits 0 to 8.
            ucFlagStatusWordsWarningSigOTemp.SetMyBindingAndToolTip(0, "StatusWordsWarningSig", "Ambient temperature too high");
            ucFlagStatusWordsWarningSigUTemp.SetMyBindingAndToolTip(1, "StatusWordsWarningSig", "Ambient temperature too low");
            ucFlagStatusWordsWarningSigStbyOV.SetMyBindingAndToolTip(2, "StatusWordsWarningSig", "Standby output over-voltage");
            ucFlagStatusWordsWarningSigStbyUV.SetMyBindingAndToolTip(3, "StatusWordsWarningSig", "Standby output under-voltage");
            ucFlagStatusWordsWarningSigStbyOC.SetMyBindingAndToolTip(4, "StatusWordsWarningSig", "Standby output over-current");
            ucFlagStatusWordsWarningSigGridFail.SetMyBindingAndToolTip(5, "StatusWordsWarningSig", "Invalid AC input");
            ucFlagStatusWordsWarningSigMarginOV.SetMyBindingAndToolTip(6, "StatusWordsWarningSig", "Warning Margin >70%");
            ucFlagStatusWordsWarningSigMarginUV.SetMyBindingAndToolTip(7, "StatusWordsWarningSig", "Warning Margin <10%");
            ucFlagStatusWordsWarningSigInvalidSetpoint.SetMyBindingAndToolTip(8, "StatusWordsWarningSig", "Invalid setpoint");

            // Overall status word of the AC stage, bits 0 to 15.
            ucFlagStatusWordsOverallStatusACPFC_Running.SetMyBindingAndToolTip(0, "StatusWordsOverallStatusAC", "Unit is running, output nominal ");
            ucFlagStatusWordsOverallStatusACPFC_Error.SetMyBindingAndToolTip(1, "StatusWordsOverallStatusAC", "General Error flag");
            ucFlagStatusWordsOverallStatusACPFC_Enabled.SetMyBindingAndToolTip(2, "StatusWordsOverallStatusAC", "Unit is enabled");
            ucFlagStatusWordsOverallStatusACPFC_Ready.SetMyBindingAndToolTip(3, "StatusWordsOverallStatusAC", "Unit is ready to start");
            ucFlagStatusWordsOverallStatusACPFC_Initialization.SetMyBindingAndToolTip(4, "StatusWordsOverallStatusAC", "MCU is in initialization phase");
            ucFlagStatusWordsOverallStatusACPFC_ClearErrorCmd.SetMyBindingAndToolTip(5, "StatusWordsOverallStatusAC", "Clear all errors process");
            ucFlagStatusWordsOverallStatusACPFC_TurnOnCmd.SetMyBindingAndToolTip(6, "StatusWordsOverallStatusAC", "Turn On command from master received");
            ucFlagStatusWordsOverallStatusACPFC_DriversEn.SetMyBindingAndToolTip(7, "StatusWordsOverallStatusAC", "Drivers are enabled");
            ucFlagStatusWordsOverallStatusACMcuFail.SetMyBindingAndToolTip(8, "StatusWordsOverallStatusAC", "Internal MCU error");
            ucFlagStatusWordsOverallStatusACCalibrationModeEN.SetMyBindingAndToolTip(9, "StatusWordsOverallStatusAC", "Calibration mode enabled");
            ucFlagStatusWordsOverallStatusACDebugMode.SetMyBindingAndToolTip(10, "StatusWordsOverallStatusAC", "Debug mode activated");
            ucFlagStatusWordsOverallStatusACHighLine_Mode.SetMyBindingAndToolTip(11, "StatusWordsOverallStatusAC", "High line mode active");
            ucFlagStatusWordsOverallStatusACLowLine_Mode.SetMyBindingAndToolTip(12, "StatusWordsOverallStatusAC", "Low line mode active");
            ucFlagStatusWordsOverallStatusACError_Latched.SetMyBindingAndToolTip(13, "StatusWordsOverallStatusAC", "Latched error ");
            ucFlagStatusWordsOverallStatusACError_Recoverable.SetMyBindingAndToolTip(14, "StatusWordsOverallStatusAC", "Recoverable error");
            ucFlagStatusWordsOverallStatusACRelayK1On.SetMyBindingAndToolTip(15, "StatusWordsOverallStatusAC", "Relay enabled, 0 = Relay disabled");

            // Overall status word of the DC stage, bits 0 to 23.
            ucFlagStatusWordsOverallStatusDCDC_Running.SetMyBindingAndToolTip(0, "StatusWordsOverallStatusDC", "Unit is running, output nominal ");
            ucFlagStatusWordsOverallStatusDCDC_Error.SetMyBindingAndToolTip(1, "StatusWordsOverallStatusDC", "General Error flag");
            ucFlagStatusWordsOverallStatusDCDC_Enabled.SetMyBindingAndToolTip(2, "StatusWordsOverallStatusDC", "Unit is enabled");
            ucFlagStatusWordsOverallStatusDCDC_Ready.SetMyBindingAndToolTip(3, "StatusWordsOverallStatusDC", "Unit is ready to start");
            ucFlagStatusWordsOverallStatusDCDC_Initialization.SetMyBindingAndToolTip(4, "StatusWordsOverallStatusDC", "MCU is in initialization phase");
            ucFlagStatusWordsOverallStatusDCDC_ClearErrorCmd.SetMyBindingAndToolTip(5, "StatusWordsOverallStatusDC", "Clear all errors process");
            ucFlagStatusWordsOverallStatusDCDC_TurnOnCmd.SetMyBindingAndToolTip(6, "StatusWordsOverallStatusDC", "Turn On command from master received");
            ucFlagStatusWordsOverallStatusDCDC_DriversEn.SetMyBindingAndToolTip(7, "StatusWordsOverallStatusDC", "Drivers are enabled");
            ucFlagStatusWordsOverallStatusDCMcuFail.SetMyBindingAndToolTip(8, "StatusWordsOverallStatusDC", "Internal MCU error");
            ucFlagStatusWordsOverallStatusDCCalibrationModeEN.SetMyBindingAndToolTip(9, "StatusWordsOverallStatusDC", "Calibration mode enabled");
            ucFlagStatusWordsOverallStatusDCDebugMode.SetMyBindingAndToolTip(10, "StatusWordsOverallStatusDC", "Debug mode enabled, HW protections disabled");
            ucFlagStatusWordsOverallStatusDCExtAdcDisabled.SetMyBindingAndToolTip(11, "StatusWordsOverallStatusDC", "Disable external Sigma Delta ADC");
            ucFlagStatusWordsOverallStatusDCSyncRectifierDIS.SetMyBindingAndToolTip(12, "StatusWordsOverallStatusDC", "Synchronous rectifier is disabled");
            ucFlagStatusWordsOverallStatusDCActiveCurrentShareDIS.SetMyBindingAndToolTip(13, "StatusWordsOverallStatusDC", "Active Current Share is disabled");
            ucFlagStatusWordsOverallStatusDCOut_Inhibit.SetMyBindingAndToolTip(14, "StatusWordsOverallStatusDC", "Output inhibited");
            ucFlagStatusWordsOverallStatusDCVoutSetpointPWM.SetMyBindingAndToolTip(15, "StatusWordsOverallStatusDC", "Use PWM from signal processor as Vout set point");
            ucFlagStatusWordsOverallStatusDCFault.SetMyBindingAndToolTip(16, "StatusWordsOverallStatusDC", "Unit fault ");
            ucFlagStatusWordsOverallStatusDCOV.SetMyBindingAndToolTip(17, "StatusWordsOverallStatusDC", "Output Over Voltage");
            ucFlagStatusWordsOverallStatusDCOC.SetMyBindingAndToolTip(18, "StatusWordsOverallStatusDC", "Output Over Current Primary or Secondary side");
            ucFlagStatusWordsOverallStatusDCOTp.SetMyBindingAndToolTip(19, "StatusWordsOverallStatusDC", "Over temperature fault");
            ucFlagStatusWordsOverallStatusDCCommFault.SetMyBindingAndToolTip(20, "StatusWordsOverallStatusDC", "Communication fault");
            ucFlagStatusWordsOverallStatusDCComparatorFault.SetMyBindingAndToolTip(21, "StatusWordsOverallStatusDC", "DSP latched because of any OV, UV, OC");
            ucFlagStatusWordsOverallStatusDCOverload.SetMyBindingAndToolTip(22, "StatusWordsOverallStatusDC", "DC overloaded");
            ucFlagStatusWordsOverallStatusDCUnused23.SetMyBindingAndToolTip(23, "StatusWordsOverallStatusDC", "Unused");

            // Detailed status word, bits 0 to 2, covering the CAN silent and connector flags.
            ucFlagStatusWordsDetailedStatusSigExtCanSilent.SetMyBindingAndToolTip(0, "StatusWordsDetailedStatusSig", "1: External CAN is silent");
            ucFlagStatusWordsDetailedStatusSigIntCanSilent.SetMyBindingAndToolTip(1, "StatusWordsDetailedStatusSig", "1: Internal CAN is silent");
            ucFlagStatusWordsDetailedStatusSigIntCanOut.SetMyBindingAndToolTip(2, "StatusWordsDetailedStatusSig", "1: Internal CAN is connected to external connector");

            // Info text boxes bind to ReadBackValues entries by casting each eReadbackValue to its
            // int index, the same indexing the chart combo boxes use.
            tbTabInfoSerialNumber.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eSerialNumber, "ReadBackValues", true, String.Empty);
            tbTabInfoSigAppRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eSigAppRev, "ReadBackValues", true, String.Empty);
            tbTabInfoSigBootRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eSigBootRev, "ReadBackValues", true, String.Empty);
            tbTabInfoSigHardwareRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eSigHardwareRev, "ReadBackValues", true, String.Empty);
            tbTabInfoAcAppRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eAcAppRev, "ReadBackValues", true, String.Empty);
            tbTabInfoAcBootRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eAcBootRev, "ReadBackValues", true, String.Empty);
            tbTabInfoAcHardwareRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eAcHardwareRev, "ReadBackValues", true, String.Empty);
            tbTabInfoDcAppRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eDcAppRev, "ReadBackValues", true, String.Empty);
            tbTabInfoDcBootRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eDcBootRev, "ReadBackValues", true, String.Empty);
            tbTabInfoDcHardwareRev.SetMyBinding((int)Protocol_TLP7000_H048.eReadbackValue.eDcHardwareRev, "ReadBackValues", true, String.Empty);
        }

        /// <summary>
        /// Prepares the tab control and charts. It collapses all six tab items, binds each chart's
        /// first line series to the device's series collections, steps through the tabs, hides
        /// three upload buttons and hands the uploader control its upload object. WPF raises Loaded
        /// again whenever the control re-enters the visual tree, so all of this can run more than
        /// once.
        /// </summary>
        public void Initialize()
        {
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

            // Selecting each of the six tab indexes in turn makes the tab control present every
            // tab's content once. Index 0 is then selected again, so the panel opens on the first
            // tab.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
            
            // These three buttons are hidden on every Initialize, whatever the license.
            btnTabUploadHoldInBootloader.Visibility = System.Windows.Visibility.Hidden;
            btnTabUploadBackUp.Visibility = System.Windows.Visibility.Hidden;
            btnTabUploadRestore.Visibility = System.Windows.Visibility.Hidden;
            // Relies on device.API_TLP7000_H048.SerialComRef being in place by the time the
            // control loads.
            tabUpload_ucUploader.Init(device.API_TLP7000_H048.SerialComRef.uploadObj);

        }

        /// <summary>
        /// Runs Initialize and sets the device image. It fills each combo box only while it is
        /// still empty, so a repeated Loaded adds no duplicate entries. It ends by asking the
        /// device to apply its read interval and by attaching the speed lists.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            System.Windows.Media.Imaging.BitmapImage imgNorm = Device_Template.ReturnImage(JalraRen.Properties.Resources.dev_tlp7000_h048);
            imgTabInfoDeviceImage.Source = imgNorm;
            // The unbraced if governs the whole loop. SelectedIndex is reset to 0 on each pass, so
            // the combo ends on the first interval. Its items are whatever GetReadIntervals holds;
            // they are later converted with Convert.ToUInt16 and multiplied by 1000.
            if (cbTabMonitorReadInterval.Items.Count == 0)
            for (int i = 0; i < device.GetReadIntervals.Length; i++)
            {
                cbTabMonitorReadInterval.Items.Add(device.GetReadIntervals[i]);
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            // Index 1 selects "10 min", so each chart starts with a 600-unit window once its range
            // handler has run.
            if (cbTabMonitorChart1AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart1AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 1;
            }

            if (cbTabMonitorChart2AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart2AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart2AxisXRange.SelectedIndex = 1;
            }

            if (cbTabMonitorChart3AxisXRange.Items.Count == 0)
            {
                for (int i = 0; i < sAxisXRangeInMinutes.Length; i++)
                {
                    cbTabMonitorChart3AxisXRange.Items.Add(sAxisXRangeInMinutes[i] + " min");
                }
                cbTabMonitorChart3AxisXRange.SelectedIndex = 1;
            }

            // The enum value is cast to byte to index ReadBackValues, so this relies on the chart
            // values being below 256. The leading "Off" entry keeps combo indexes one above
            // ChartReadValues indexes.
            if (cbTabMonitorChart1Selection.Items.Count == 0)
            {
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (byte i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(DevReadBackData.ReadBackValues[(byte)ChartReadValues[i]].sValueName);
                }
                cbTabMonitorChart1Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart2Selection.Items.Count == 0)
            {
                cbTabMonitorChart2Selection.Items.Add("Off");
                for (byte i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart2Selection.Items.Add(DevReadBackData.ReadBackValues[(byte)ChartReadValues[i]].sValueName);
                }
                cbTabMonitorChart2Selection.SelectedIndex = 0;
            }

            if (cbTabMonitorChart3Selection.Items.Count == 0)
            {
                cbTabMonitorChart3Selection.Items.Add("Off");
                for (byte i = 0; i < ChartReadValues.Length; i++)
                {
                    cbTabMonitorChart3Selection.Items.Add(DevReadBackData.ReadBackValues[(byte)ChartReadValues[i]].sValueName);
                }
                cbTabMonitorChart3Selection.SelectedIndex = 0;
            }

            // Called after the interval combo has been filled and given its first selection.
            device.UpdateReadInterval();

            // The set-speed handlers send SelectedIndex as the speed code, so the order of
            // SCSpeeds and CanSpeeds decides which code each entry sends.
            cbTabMonitorSCSpeedSelection.ItemsSource = Protocol_TLP7000_H048.SCSpeeds;
            cbTabMonitorCANSpeedSelection.ItemsSource = Protocol_TLP7000_H048.CanSpeeds;
        }

        void TimerTick(object sender, ElapsedEventArgs e)
        {
        }


        /// <summary>
        /// Asks the device to read its firmware information. The revision boxes bound in the
        /// constructor show the matching ReadBackValues entries.
        /// </summary>
        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.Read_FW_Informations();
        }

        /// <summary>
        /// Any text that is not a whole number from 0 to 255, such as "", "abc" or "300", makes
        /// Convert.ToByte throw. The empty catch then leaves the device's GUI address as it was.
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch
            {                
            }
        }

        /// <summary>
        /// Uses a save dialog so a new log can be named. "Opening file..." goes to the upload
        /// status log before the dialog result is checked. The path reaches the log-file box only
        /// once the file exists.
        /// </summary>
        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";
            bool? dialogResult = openFileDialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");

            if (dialogResult == true)
            {
                try
                {
                    // File.Create makes the file or truncates an existing one to zero length.
                    // Closing the returned stream at once releases the handle.
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                tbTabInfoLogFile.Text = openFileDialog.FileName;
            }


        }

        /// <summary>
        /// The caption is the state. "Enable Log" starts CSV logging to the chosen path only if
        /// that file exists, then locks the path box and browse button. Any other caption stops
        /// logging with the same path and unlocks them.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if ((String)btnTabInfoEnableLog.Content == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text))
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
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

        /// <summary>
        /// Loads a hex image for a later upload. The address conversion is outside any try, so the
        /// address text must already hold 0 to 255. bBroadCastEnabled is cleared just before the
        /// test, so the test depends only on the dialog result.
        /// </summary>
        private void btnTabUploadBrowse_Click(object sender, RoutedEventArgs e)
        {
            device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            device.ClearAllPsuData();
            string sData;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Filter = "Hex files (*.hex)|*.hex|All files (*.*)|*.*";
            bool? dialogResult = openFileDialog.ShowDialog();
            tbTabUploadStatusLog.AppendText("Opening file...");
            device.bBroadCastEnabled = false;

            if (dialogResult == true && device.bBroadCastEnabled == false)
            {
                // A new bootloader object is made for every accepted file, replacing any earlier
                // one. OpenHexFile returns true on success and fills sData with a summary that is
                // appended to the log.
                device.Bootloader = new Bootloader_TLP7000_H048();
                tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                tbTabUploadStatusLog.AppendText("  " + openFileDialog.FileName + Environment.NewLine);
                tbTabUploadStatusLog.AppendText(Environment.NewLine);
                tbTabUploadStatusLog.AppendText("Reading and parsing binary file...");
                if (device.Bootloader.OpenHexFile(openFileDialog.FileName, out sData))
                {
                    tbTabUploadBrowse.Text = openFileDialog.FileName;
                    tbTabUploadStatusLog.AppendText(Messages.sStatusSucces + Environment.NewLine);
                    tbTabUploadStatusLog.AppendText(sData);
                }
                else
                {
                    tbTabUploadStatusLog.AppendText(Messages.sStatusFail + Environment.NewLine);
                    MessageBox.Show("Binary file is corrupted! ", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
            // Runs on every path, including a cancelled dialog or a failed parse.
            device.EnableCommunication();
            btnTabUploadUpload.IsEnabled = true;
        }

        /// <summary>
        /// Requires a live connection, then asks for confirmation before halting communication and
        /// starting the upload. Upload stays disabled afterwards, on Yes and on No, until the next
        /// Browse enables it; Browse itself is enabled again at the end.
        /// </summary>
        private void btnTabUploadUpload_Click(object sender, RoutedEventArgs e)
        {
            if (!COM.Connected)
            {
                MessageBox.Show("You are not connected , Please Do Connect Power Supply Unit , Do choose right comport and baudrate, and press Connect button");
                return;
            }

            btnTabUploadUpload.IsEnabled = false;
            btnTabUploadBrowse.IsEnabled = false;

            if (MessageBox.Show("Are you sure you want to update firmware. " + Environment.NewLine + "All communication with unit will be stopped!", "Upload", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Stops every device in DeviceManager.DevList, this one included. It then waits
                // 100 ms on the UI thread and re-enables only this device, so the others stay
                // stopped.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();


                // The flag is cleared right before the test, so StartFWUpload always runs. It uses
                // the device.Bootloader created by Browse, with 0 as the second argument; Back-Up,
                // Restore and Hold pass 1, 2 and 3.
                device.bBroadCastEnabled = false;
                if (device.bBroadCastEnabled == false)
                    device.Bootloader.StartFWUpload(device.bDevAddr, 0);
            }
            btnTabUploadBrowse.IsEnabled = true;
        }


        private void btnTabUploadClearLog_Click(object sender, RoutedEventArgs e)
        {
            tbTabUploadStatusLog.Clear();
        }

        /// <summary>
        /// Calls BreakUpload only while bBroadCastEnabled is false, then clears the flag in any
        /// case. device.Bootloader must already exist.
        /// </summary>
        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            if(device.bBroadCastEnabled == false)
                device.Bootloader.BreakUpload();
            device.bBroadCastEnabled = false;
        }

        /// <summary>
        /// Uses the same stop-all, 100 ms wait and re-enable sequence as Upload. It differs by
        /// using a fresh bootloader object with no hex image loaded and by passing 2 as the second
        /// StartFWUpload argument.
        /// </summary>
        private void btnTabUploadRestore_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore firmware. ", "Restore", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                device.Bootloader = new Bootloader_TLP7000_H048();
                device.bBroadCastEnabled = false;
                device.Bootloader.StartFWUpload(device.bDevAddr, 2);                
            }
        }

        /// <summary>
        /// As Restore, with 1 as the second StartFWUpload argument.
        /// </summary>
        private void btnTabUploadBackUp_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to create back-up of current firmware. ", "Back-Up", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                }

                System.Threading.Thread.Sleep(100);
                device.EnableCommunication();

                device.Bootloader = new Bootloader_TLP7000_H048();
                device.bBroadCastEnabled = false;
                device.Bootloader.StartFWUpload(device.bDevAddr, 1);
            }
        }

        /// <summary>
        /// As Restore, but with no confirmation prompt and with 3 as the second StartFWUpload
        /// argument.
        /// </summary>
        private void btnTabUploadHoldInBootloader_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
            }

            System.Threading.Thread.Sleep(100);
            device.EnableCommunication();

            device.Bootloader = new Bootloader_TLP7000_H048();
            device.bBroadCastEnabled = false;
            device.Bootloader.StartFWUpload(device.bDevAddr, 3);
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks both the connection and the serial enable flag before toggling reading. The
        /// broadcast flag is cleared even when that check fails.
        /// </summary>
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
            if (COM.Connected && SerialCom.bSerialComEnabled)
            {
                ReadBackEnable();
            }
            else
            {
                MessageBox.Show("No connection to the serial line !!!", "Serial communication", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void tbTabMonitorPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The selected item is read as whole seconds and multiplied by 1000, so "2" gives 2000.
        /// The int product is cast to ushort, so items up to 65 fit, while 66 would wrap to 464. A
        /// null selection converts to 0. A non-numeric item throws, and the catch sets the interval
        /// to 0 and stops endless reading. The three series lengths are reapplied after every
        /// change.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.uiReadInterval = (ushort)(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem) * 1000);
                device.SetSeriesLength(1, uiChart1AxisXRange);
                device.SetSeriesLength(2, uiChart2AxisXRange);
                device.SetSeriesLength(3, uiChart3AxisXRange);

            }
            catch
            {
                device.uiReadInterval = 0;
                device.bReadEndless = false;
            }
        }



        /// <summary>
        /// The wait cursor covers the synchronous EEPROM read and is set to Arrow afterwards.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.API_TLP7000_H048._EepromRead();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Passes true only when the customer-only radio button is checked.
        /// </summary>
        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._EepromWrite(rbTabEepromWriteToCustomerOnly.IsChecked.Value);
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens an edit dialog for the double-clicked EEPROM row. Clicks whose source is not
        /// inside an item container return early. The row comes from SelectedIndex, which is then
        /// reset to -1 so the same row can be picked again.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemsControl item = sender as ItemsControl;
            DependencyObject ui = e.OriginalSource as DependencyObject;
            if (item == null || ui == null) return;
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject);
            if (container == null || container == DependencyProperty.UnsetValue)
                return;
            var clikedItem = item.ItemContainerGenerator.ItemFromContainer(container);
            if (!(clikedItem is null))
            {               
                if (lvTabEepromEepromData.SelectedIndex > -1)
                {
                    // The index is kept as a short and later cast to byte for UpdateEepromData.
                    // Only rows 0 to 255 therefore map one-to-one to a byte index.
                    short sSelectedIdx = (short)lvTabEepromEepromData.SelectedIndex;
                    lvTabEepromEepromData.SelectedIndex = -1;
                    // The dialog is filled with the row's address and its decimal, hex and ASCII
                    // texts.
                    winEepromDataChange winDataChange = new winEepromDataChange(DevReadBackData.EepromContent[sSelectedIdx].sAddress,
                                DevReadBackData.EepromContent[sSelectedIdx].sValDec,
                                DevReadBackData.EepromContent[sSelectedIdx].sValHex,
                                DevReadBackData.EepromContent[sSelectedIdx].sValAscii);

                    // Places the dialog at the mouse coordinates measured relative to the main
                    // window.
                    winDataChange.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                    winDataChange.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                    // ShowDialog yields true only when the dialog closes with an accepted result.
                    // A cancel or plain close leaves the EEPROM unchanged.
                    Nullable<bool> result = winDataChange.ShowDialog();
                    // The decimal field must parse as 0 to 255; otherwise a warning is shown.
                    if (result == true)
                    {
                        // Write to Eeprom
                        try
                        {
                            device.API_TLP7000_H048.SerialComRef.UpdateEepromData(Convert.ToByte(winDataChange.tbDec.Text), (byte)sSelectedIdx);
                        }
                        catch
                        {
                            MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates or empties the chosen CSV file, confirms it exists, then lets
        /// device.ExportEepromTable write it. A false return shows the format checklist instead of
        /// the success message.
        /// </summary>
        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = "Save file";
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    File.Create(saveFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (File.Exists(saveFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (device.ExportEepromTable(saveFileDialog.FileName))
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine +
                        " - Check if file is not used by another process" + Environment.NewLine +
                        " - Check CSV file format " + Environment.NewLine +
                        " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                        " - Check data in file",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Needs an existing file and a Yes answer before device.ImportEepromTable reloads the
        /// table. Its boolean result picks the message shown.
        /// </summary>
        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";

            if (openFileDialog.ShowDialog() == true)
            {
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDialog.FileName))
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine +
                            " - Check if file is not used by another process" + Environment.NewLine +
                            " - Check CSV file format " + Environment.NewLine +
                            " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine +
                            " - Check data in file",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
        }

        // Debug

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Shares ReadBackEnable with the monitor Read button, so it toggles that button's caption.
        /// It does not make the connection check done there.
        /// </summary>
        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            ReadBackEnable();
        }

        private void btnTabDebugDisableFan_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void tbTabDebugPwmDuty_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles continuous reading, using the monitor Read button caption as the state. On
        /// "Read" it sets endless mode, takes the interval from the combo text times 1000 (so "5"
        /// gives 5000), sets series lengths and starts device.tmrRead. On "Stop" it calls
        /// ReadDeviceDataStop and restores the caption. Any other caption does nothing.
        /// </summary>
        public void ReadBackEnable()
        {
        if ((string)btnTabMonitorRead.Content == "Read")
            {
                try
                {
                    device.bReadEndless = true;
                    device.uiReadInterval = (ushort)(Convert.ToUInt16(cbTabMonitorReadInterval.Text) * 1000);
                    btnTabMonitorRead.Content = "Stop";
                    // Uses the current window widths, which are zero for any chart whose range
                    // handler has not yet run.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // IsEnabled mirrors bReadEndless, which is true at this point, before the
                    // timer is started.
                    device.tmrRead.IsEnabled = device.bReadEndless;
                    device.tmrRead.Start();
                }
                catch
                {
                    // A failed interval parse falls back to one ReadAllData with endless mode off
                    // and the timer disabled.
                    device.bReadEndless = false;
                    device.uiReadInterval = 0;
                    btnTabMonitorRead.Content = "Read";
                    device.tmrRead.IsEnabled = device.bReadEndless;
                    device.ReadAllData();
                    
                }

                // Runs after either branch of the try. On false, the caption returns to Read and
                // the timer is disabled, but uiReadInterval keeps its value.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    device.bReadEndless = false;
                    device.tmrRead.IsEnabled = device.bReadEndless;
                }
            }
            else
               if ((string)btnTabMonitorRead.Content == "Stop")
            {
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
            }
        }
        
        /// <summary>
        /// Sets the index at once and again through BeginInvoke at Render priority. This reapplies
        /// it after any already queued Normal and DataBind work that might change the selection.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            Application.Current.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }),
            DispatcherPriority.Render);
        }

        /// <summary>
        /// A SelectedIndex of -1, meaning no tab is selected, comes back as 255 after the byte
        /// cast.
        /// </summary>
        public byte GetSelectedTab()
        {
            return ((byte)tcDeviceControlTabs.SelectedIndex);
        }

        /// <summary>
        /// Invoke blocks until the empty action runs at Background priority. By then, all queued
        /// work of higher priority, such as input, rendering and data binding, has been processed.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// Slides chart 1's X window: once uiCount passes the current maximum, the maximum becomes
        /// uiCount and the minimum trails it by 60 times the selected minutes. With "10 min", a
        /// count of 601 gives a window from 1 to 601. The Y maximum only grows, to 1.2 times a
        /// larger value, so 50 against 10 gives 60. A null Maximum makes the lifted comparison
        /// false, and that branch is skipped.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 2 and its own
        /// range combo.
        /// </summary>
        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart2AxisX.Maximum)
            {
                axisTabMonitorChart2AxisX.Maximum = uiCount;
                axisTabMonitorChart2AxisX.Minimum = axisTabMonitorChart2AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart2AxisY.Maximum)
            {
                axisTabMonitorChart2AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Same sliding X window and growing Y maximum as UpdateChart1Axis, for chart 3 and its own
        /// range combo.
        /// </summary>
        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart3AxisX.Maximum)
            {
                axisTabMonitorChart3AxisX.Maximum = uiCount;
                axisTabMonitorChart3AxisX.Minimum = axisTabMonitorChart3AxisX.Maximum - (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));
            }
            if (uiMaxVal > axisTabMonitorChart3AxisY.Maximum)
            {
                axisTabMonitorChart3AxisY.Maximum = uiMaxVal * 1.2;
            }
        }

        /// <summary>
        /// Sets the maximum of chart 1's line-series value axis back to null, which lets the
        /// toolkit axis size itself from the data again.
        /// </summary>
        public void Chart1Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart1.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset as Chart1Init, for chart 2's value axis.
        /// </summary>
        public void Chart2Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart2.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// Same reset as Chart1Init, for chart 3's value axis.
        /// </summary>
        public void Chart3Init()
        {
            ((LinearAxis)((LineSeries)chartTabMonitorChart3.Series[0]).DependentRangeAxis).Maximum = null;
        }

        /// <summary>
        /// A selection above 0 charts ChartReadValues[SelectedIndex - 1], so entry 1 charts eVin12.
        /// The X axis restarts at 0 with the current window. The Y axis takes the value's name and
        /// a maximum of 10, which UpdateChart1Axis later raises. The series length is then
        /// reapplied. "Off" passes -1 and false instead.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                Int16 sIdx = (Int16)ChartReadValues[cbTabMonitorChart1Selection.SelectedIndex - 1];
                device.SetChartSeriesSource(1, sIdx, true);
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = DevReadBackData.ReadBackValues[sIdx].sValueName;
                axisTabMonitorChart1AxisY.Maximum = 10;
                device.SetSeriesLength(1, uiChart1AxisXRange);
                
            }
            else
            {
                device.SetChartSeriesSource(1, -1, false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            // Forces a full garbage collection after every change of chart source.
            GC.Collect();
        }

        /// <summary>
        /// Same mapping as the chart 1 handler, for chart 2 with series number 2.
        /// </summary>
        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart2Selection.SelectedIndex > 0)
            {
                Int16 sIdx = (Int16)ChartReadValues[cbTabMonitorChart2Selection.SelectedIndex - 1];
                device.SetChartSeriesSource(2, sIdx, true);
                axisTabMonitorChart2AxisX.Minimum = 0;
                axisTabMonitorChart2AxisX.Maximum = uiChart2AxisXRange;
                axisTabMonitorChart2AxisY.Title = DevReadBackData.ReadBackValues[sIdx].sValueName;
                axisTabMonitorChart2AxisY.Maximum = 10;
                device.SetSeriesLength(2, uiChart2AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(2, -1, false);
                axisTabMonitorChart2AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Same mapping as the chart 1 handler, for chart 3 with series number 3.
        /// </summary>
        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3Selection.SelectedIndex > 0)
            {
                Int16 sIdx = (Int16)ChartReadValues[cbTabMonitorChart3Selection.SelectedIndex - 1];
                device.SetChartSeriesSource(3, sIdx, true);
                axisTabMonitorChart3AxisX.Minimum = 0;
                axisTabMonitorChart3AxisX.Maximum = uiChart3AxisXRange;
                axisTabMonitorChart3AxisY.Title = DevReadBackData.ReadBackValues[sIdx].sValueName;
                axisTabMonitorChart3AxisY.Maximum = 10;
                device.SetSeriesLength(3, uiChart3AxisXRange);
            }
            else
            {
                device.SetChartSeriesSource(3, -1, false);
                axisTabMonitorChart3AxisY.Title = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// Recomputes the window as 60 times the selected minutes and keeps the current left edge,
        /// moving only the maximum. With a minimum of 0, choosing "30 min" gives 0 to 1800. A
        /// SelectedIndex of -1, as in an empty combo, is ignored.
        /// </summary>
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > -1)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));

                this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                device.SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        /// <summary>
        /// Same window recomputation as chart 1, for chart 2, keeping its current minimum.
        /// </summary>
        private void cbTabMonitorChart2AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cbTabMonitorChart2AxisXRange.SelectedIndex > -1)
            {
                uiChart2AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart2AxisXRange.SelectedIndex]));

                this.axisTabMonitorChart2AxisX.Maximum = this.axisTabMonitorChart2AxisX.Minimum + uiChart2AxisXRange;
                device.SetSeriesLength(2, uiChart2AxisXRange);

            }
        }

        /// <summary>
        /// Same window recomputation as chart 1, for chart 3, keeping its current minimum.
        /// </summary>
        private void cbTabMonitorChart3AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart3AxisXRange.SelectedIndex > -1)
            {
                uiChart3AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart3AxisXRange.SelectedIndex]));

                this.axisTabMonitorChart3AxisX.Maximum = this.axisTabMonitorChart3AxisX.Minimum + uiChart3AxisXRange;
                device.SetSeriesLength(3, uiChart3AxisXRange);

            }
        }



        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
                
        
        /// <summary>
        /// Commas become dots and the text is parsed with the invariant culture, so "48,5" and
        /// "48.5" both send 48.5. A value outside 38.4 to 52.8 inclusive, or unparsable text, shows
        /// the error box and sends nothing.
        /// </summary>
        private void btnMonitor_TabVoutSet_Click(object sender, RoutedEventArgs e)
        {
            double td;
            if ((double.TryParse(ucMonitorVoutSetpoint.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out td) &&
                ((td >= 38.4) && (td <= 52.8))) == true)
            {
                device.API_TLP7000_H048._TxMsg_Write_SetVout(td);
            }
            else
            {
                MessageBox.Show(String.Format("Wrong VoutSet value. Value must range from {0} V to {1} V inclusive", 38.4, 52.8), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnMonitorTab_ReadVout_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Read_SetVout();
        }

        /// <summary>
        /// Same parsing as the Vout handler, with an accepted range of 73 to 146 inclusive. So
        /// "100" sends 100 and "150" is rejected.
        /// </summary>
        private void btnMonitorTab_IoutSet_Click(object sender, RoutedEventArgs e)
        {
            double td;
            if ((double.TryParse(ucMonitorIoutSetpoint.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out td) &&
                ((td >= 73.0) && (td <= 146.0))) == true)
            {
                device.API_TLP7000_H048._TxMsg_Write_SetIout(td);
            }
            else
            {
                MessageBox.Show(String.Format("Wrong IoutSet value. Value must range from {0} A to {1} A inclusive", 73.0, 146.0), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
     
        /// <summary>
        /// Sends eight control flags followed by their eight mask flags, in the same order. The
        /// CbTLP click handlers copy each flag into its mask box whenever the flag is clicked,
        /// while a mask box can still be changed on its own.
        /// </summary>
        private void btnTabMonitor_SendPSUControl_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_PSU_Control(cbTLP_SwEnableEn.IsChecked.Value, cbTLP_SwInhibitEn.IsChecked.Value, cbTLP_2PhaseOp.IsChecked.Value, cbTLP_MarginPinEn.IsChecked.Value, cbTLP_HiccupEn.IsChecked.Value, cbTLP_ActiveCurrShare.IsChecked.Value, cbTLP_StandByMode24V.IsChecked.Value, cbTLP_SaveToEeprom.IsChecked.Value,
                cbTLP_SwEnableEnMask.IsChecked.Value, cbTLP_SwInhibitEnMask.IsChecked.Value, cbTLP_2PhaseOpMask.IsChecked.Value, cbTLP_MarginPinEnMask.IsChecked.Value, cbTLP_HiccupEnMask.IsChecked.Value, cbTLP_ActiveCurrShareMask.IsChecked.Value, cbTLP_StandByMode24VMask.IsChecked.Value, cbTLP_SaveToEepromMask.IsChecked.Value);
        }

        /// <summary>
        /// Requests the current PSU control setting from the device.
        /// </summary>
        private void btnTabMonitor_ReadPSUControl_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Read_PSU_Control();
        }

        /// <summary>
        /// The Checked and Unchecked handlers both send the box's current state, so every change
        /// sends the new value. The internal CAN, connector and test-value boxes below are paired
        /// the same way.
        /// </summary>
        private void CbDebugExternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanExtSilent(cbDebugExternalCanSilentEnable.IsChecked.Value);            
        }

        private void CbDebugExternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanExtSilent(cbDebugExternalCanSilentEnable.IsChecked.Value);
        }

        private void CbDebugInternalCanSilentEnable_Checked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanIntSilent(cbDebugInternalCanSilentEnable.IsChecked.Value);            
        }

        private void CbDebugInternalCanSilentEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanIntSilent(cbDebugInternalCanSilentEnable.IsChecked.Value);
        }

        private void CbDebugEnableCanConector_Checked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanIntEnable(cbDebugEnableCanConector.IsChecked.Value);            
        }

        private void CbDebugEnableCanConector_Unchecked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_CanIntEnable(cbDebugEnableCanConector.IsChecked.Value);
        }

        private void BtnClearErrors_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_ClearErrors();
        }

        private void UcMonitorValue_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CbDebugTestValues_Checked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048.SerialComRef.TestValues(cbDebugTestValues.IsChecked.Value);
        }

        private void CbDebugTestValues_Unchecked(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048.SerialComRef.TestValues(cbDebugTestValues.IsChecked.Value);
        }

        /// <summary>
        /// Convert.ToByte rejects text that is not a whole number from 0 to 255. In that case the
        /// warning appears and no message is sent.
        /// </summary>
        private void BtnTabMonitorAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.API_TLP7000_H048._TxMsg_Write_AddressSet(Convert.ToByte(tbNewAddress.Text));                
            }
            catch
            {
                MessageBox.Show("Invalid Address. Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // Sends the address-reset request; unlike the set handler, it needs no input.
            device.API_TLP7000_H048._TxMsg_Write_AddressReset();
        }

        private void CbTabMonitorCANSpeedSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void CbTabMonitorSCSpeedSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// With nothing selected, SelectedIndex is -1, which the byte cast turns into 255.
        /// </summary>
        private void BtnTabMonitorSetCANSpeed_Click(object sender, RoutedEventArgs e)
        {            
            device.API_TLP7000_H048._TxMsg_Write_SetCanSpeed((byte)cbTabMonitorCANSpeedSelection.SelectedIndex);
        }

        /// <summary>
        /// Sends the selected index as the speed code, so -1 with nothing selected becomes 255.
        /// </summary>
        private void BtnTabMonitorSetSCSpeed_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_SetSCSpeed((byte)cbTabMonitorSCSpeedSelection.SelectedIndex);
        }

        /// <summary>
        /// Same parsing and 38.4 to 52.8 range as the Vout set handler, but the value is sent as
        /// the default setpoint.
        /// </summary>
        private void BtnMonitorTab_VoutSetDefault_Click(object sender, RoutedEventArgs e)
        {
            double td;
            if ((double.TryParse(ucMonitorVoutSetpoint.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out td) &&
                ((td >= 38.4) && (td <= 52.8))) == true)
            {
                device.API_TLP7000_H048._TxMsg_Write_SetVoutDefault(td);
            }
            else
            {
                MessageBox.Show(String.Format("Wrong VoutSet value. Value must range from {0} V to {1} V inclusive", 38.4, 52.8), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same parsing and 73 to 146 range as the Iout set handler, but the value is sent as the
        /// default setpoint.
        /// </summary>
        private void BtnMonitorTab_IoutSetDefault_Click(object sender, RoutedEventArgs e)
        {
            double td;
            if ((double.TryParse(ucMonitorIoutSetpoint.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out td) &&
                ((td >= 73.0) && (td <= 146.0))) == true)
            {
                device.API_TLP7000_H048._TxMsg_Write_SetIoutDefault(td);
            }
            else
            {
                MessageBox.Show(String.Format("Wrong IoutSet value. Value must range from {0} A to {1} A inclusive", 73.0, 146.0), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnTabInfo_ReadSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Read_SerialNumber();
        }

        private void BtnTabDebug_Restart_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_RestartUnit();
        }

        private void BtnTabDebug_ProprietaryEm_Click(object sender, RoutedEventArgs e)
        {
            device.API_TLP7000_H048._TxMsg_Write_ProprietaryEnable();
        }

        /// <summary>
        /// Gives the mask box the same state as its flag on each click. The following seven
        /// handlers do the same for the other flags.
        /// </summary>
        private void CbTLP_SwEnableEn_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_SwEnableEnMask.IsChecked = cbTLP_SwEnableEn.IsChecked;
        }

        private void CbTLP_SwInhibitEn_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_SwInhibitEnMask.IsChecked = cbTLP_SwInhibitEn.IsChecked;
        }

        private void CbTLP_2PhaseOp_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_2PhaseOpMask.IsChecked = cbTLP_2PhaseOp.IsChecked;
        }

        private void CbTLP_MarginPinEn_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_MarginPinEnMask.IsChecked = cbTLP_MarginPinEn.IsChecked;
        }

        private void CbTLP_HiccupEn_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_HiccupEnMask.IsChecked = cbTLP_HiccupEn.IsChecked;
        }

        private void CbTLP_ActiveCurrShare_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_ActiveCurrShareMask.IsChecked = cbTLP_ActiveCurrShare.IsChecked;
        }

        private void CbTLP_StandByMode24V_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_StandByMode24VMask.IsChecked = cbTLP_StandByMode24V.IsChecked;
        }

        private void CbTLP_SaveToEeprom_Click(object sender, RoutedEventArgs e)
        {
            cbTLP_SaveToEepromMask.IsChecked = cbTLP_SaveToEeprom.IsChecked;
        }

        private void ucMonitorVoutSetpoint_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                Convert.ToDouble(((TextBox)e.Source).Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                Convert.ToDouble(ucMonitorVoutSetpoint.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                btnMonitorTab_VoutSet.IsEnabled = true;
            }
            catch
            {
                if (btnMonitorTab_VoutSet != null)
                {
                    btnMonitorTab_VoutSet.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Same parse check for the Iout setpoint and its Set button. The default-setpoint buttons
        /// are not touched here.
        /// </summary>
        private void ucMonitorIoutSetpoint_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                Convert.ToDouble(((TextBox)e.Source).Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                Convert.ToDouble(ucMonitorIoutSetpoint.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
                btnMonitorTab_IoutSet.IsEnabled = true;
            }
            catch
            {
                if (btnMonitorTab_IoutSet != null)
                {
                    btnMonitorTab_IoutSet.IsEnabled = false;
                }
            }
        }
    }
}
