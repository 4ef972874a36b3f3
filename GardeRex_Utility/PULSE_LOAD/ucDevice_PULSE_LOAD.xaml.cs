/*
 * A WPF user control for one pulse-load device, driven through the Device_PULSE_LOAD object in
 * device. Most handlers read a control's text or check state, convert it, call one device method,
 * and show a message box when the conversion or the call throws. Live values reach the screen
 * through bindings: the tab control's DataContext is device.DevReadBackData, and the Loaded
 * handler binds status-bit rectangles to its uiaDebugStatusWords through bit-index converters.
 * ReadBackEnable starts and stops polling, and it keeps that state in the text of the Monitor and
 * Debug Read buttons, which always hold the same text. The device-taking constructor must run
 * before Loaded, which calls Initialize and then builds the binding tables.
 */
using SydaRel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Interaction logic for ucDevice_PULSE_LOAD.xaml
    /// </summary>
    public partial class ucDevice_PULSE_LOAD : UserControl
    {

        /// <summary>
        /// The device every handler talks to. Its DevReadBackData and EepromData objects become the
        /// binding sources in Initialize, so it must be set before the control loads.
        /// </summary>
        public Device_PULSE_LOAD device;

        public ucCalibration_PULSE_LOAD calib;

        /// <summary>
        /// Series lengths for charts 1, 2 and 3. ReadBackEnable passes them to
        /// device.SetSeriesLength each time it starts continuous reading.
        /// </summary>
        public ushort uiChart1AxisXRange;
        public ushort uiChart2AxisXRange;
        public ushort uiChart3AxisXRange;

        /// <summary>
        /// Axis range choices in minutes, kept as strings.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "1", "10", "30", "60" };

        /// <summary>
        /// Each StatusBit ties one rectangle and label to one bit of a status word. The binding
        /// lives on the rectangle itself, so these arrays only keep the records that the Loaded
        /// handler builds.
        /// </summary>
        StatusBit[] saDebugStatusBits;
        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;
        StatusBit[] saOutputBits;

        ReadBackValue[] saReadBackValues;

        /// <summary>
        /// Public. An entry's position is the constant index that the write-all and write-default
        /// handlers send to the device, so the order here matters.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        StatusBit[] saCalibrationStatusBits;


        /// <summary>
        /// Only builds the XAML tree. device stays null, so the device-taking constructor is the
        /// one that attaches a device.
        /// </summary>
        public ucDevice_PULSE_LOAD()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device, shows its address and selects the first tab. Without a master
        /// license, the EEPROM write, import and export buttons and both write-target radio buttons
        /// are hidden.
        /// </summary>
        public ucDevice_PULSE_LOAD(Device_PULSE_LOAD devTCP, string sDevName, byte bDevId, byte bDevAddress)
        {
            InitializeComponent();

            device = devTCP;
            // Setting this text raises tbtabInfoAddr_TextChanged, which passes the same address on
            // to device.SetAddressForGUI.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();
            tcDeviceControlTabs.SelectedIndex = 0;

            // Hidden, unlike Collapsed, keeps each control's layout space. The EEPROM tab
            // therefore keeps its arrangement when these buttons are not shown.
            if (License.isMasterLicense == false)
            {
                btnTabEepromWrite.Visibility = Visibility.Hidden;
                btnTabEepromImportEepromTable.Visibility = Visibility.Hidden;
                btnTabEepromExportEepromTable.Visibility = Visibility.Hidden;
                rbTabEepromWriteToCustomerOnly.Visibility = Visibility.Hidden;
                rbTabEepromWriteToInternalAndCustomer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Binds the tab control to the device's read-back data and the EEPROM list to its EEPROM
        /// data. It then makes all six tabs visible, clears the tab control background and steps
        /// the selection through every tab.
        /// </summary>
        public void Initialize()
        {
            // Elements inside the tab control inherit this object as their DataContext. Path-only
            // bindings there, such as the status-bit rectangles, therefore read from
            // DevReadBackData.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;

            tabiInfo.Visibility = Visibility.Visible;
            tabiMonitor.Visibility = Visibility.Visible;
            tabiDebug.Visibility = Visibility.Visible;
            tabiEEPROM.Visibility = Visibility.Visible;
            tabiCalibration.Visibility = Visibility.Visible;
            tabiUpload.Visibility = Visibility.Visible;

            tcDeviceControlTabs.Background = null;
            
            lvTabEepromEepromData.DataContext = device.EepromData;
            // A TabControl presents only the selected tab's content. Stepping through indexes 0 to
            // 5 puts each tab's content into the visual tree once, and the final 0 leaves the
            // first tab showing. A seventh tab would need another step here.
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Loaded can fire again when the control is shown again, so Initialize and the table
        /// building repeat each time. The interval combo boxes are filled only while their
        /// ItemsSource is still null, which keeps the user's chosen interval across reloads.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            // Converts the embedded device picture resource into an image source for the Info tab.
            var x = Device_Template.ReturnImage(Properties.Resources.dev_PULSE_LOAD);
            imgTabInfoDeviceImage.Source = x;

            if (cbTabMonitorReadInterval.ItemsSource == null)
            {
                // Setting SelectedIndex raises cbTabMonitorReadInterval_SelectionChanged. That
                // applies the first interval entry to the device and mirrors it into the Debug
                // combo box.
                cbTabMonitorReadInterval.ItemsSource = device.GetReadIntervals;
                cbTabMonitorReadInterval.SelectedIndex = 0;
            }

            if (cbTabDebugReadInterval.ItemsSource == null)
            {
                cbTabDebugReadInterval.ItemsSource = device.GetReadIntervals;
                cbTabDebugReadInterval.SelectedIndex = 0;
            }

            // Sixty-four entries cover bits 0 to 63 of uiaDebugStatusWords, and each bit index
            // matches the number in its rectangle and label names. The bool selects the converter:
            // true uses StatusToColorInverted and false uses StatusToColor. Each constructor call
            // writes the label text and binds the rectangle at once, so the display is wired as
            // the array is built.
            saDebugStatusBits = new StatusBit[]
            {
                 new StatusBit(recTabDebugStatusBit0, lTabDebugStatusBit0	, "Error Primary"                  	    ,true 	, "uiaDebugStatusWords" 	    , 0  ),
                 new StatusBit(recTabDebugStatusBit1, lTabDebugStatusBit1	, "Warning Primary"			        , true 	, "uiaDebugStatusWords" 	    , 1  ),
                 new StatusBit(recTabDebugStatusBit2, lTabDebugStatusBit2	, "Vin UV"				,true 	, "uiaDebugStatusWords" 	    , 2  ),
                 new StatusBit(recTabDebugStatusBit3, lTabDebugStatusBit3	, "Vin OV"				, true 	, "uiaDebugStatusWords" 	    , 3  ),
                 new StatusBit(recTabDebugStatusBit4, lTabDebugStatusBit4	, "L12 Vin UV"				, true 	, "uiaDebugStatusWords" 	    , 4  ),
                 new StatusBit(recTabDebugStatusBit5, lTabDebugStatusBit5	, "L23 Vin UV"				, true 	, "uiaDebugStatusWords" 	    , 5  ),
                 new StatusBit(recTabDebugStatusBit6, lTabDebugStatusBit6	, "L31 Vin UV"				, true 	, "uiaDebugStatusWords" 	    , 6  ),
                 new StatusBit(recTabDebugStatusBit7, lTabDebugStatusBit7	,"L12 Vin OV"				,true 	, "uiaDebugStatusWords" 	    , 7  ),
                 new StatusBit(recTabDebugStatusBit8, lTabDebugStatusBit8	, "L23 Vin OV"				,true 	, "uiaDebugStatusWords" 	    , 8  ),
                 new StatusBit(recTabDebugStatusBit9, lTabDebugStatusBit9	,"L31 Vin OV"				,true 	, "uiaDebugStatusWords" 	    , 9  ),
                 new StatusBit(recTabDebugStatusBit10, lTabDebugStatusBit10	,"OTP Primary Error"			,true 	, "uiaDebugStatusWords" 	    , 10 ),
                 new StatusBit(recTabDebugStatusBit11, lTabDebugStatusBit11	,"OTP Primary Warning"			,true 	, "uiaDebugStatusWords" 	    , 11 ),
                 new StatusBit(recTabDebugStatusBit12, lTabDebugStatusBit12	,"OC Primary"				,true 	, "uiaDebugStatusWords" 	    , 12 ),
                 new StatusBit(recTabDebugStatusBit13, lTabDebugStatusBit13	,"OTP Ambient Error"			,true 	, "uiaDebugStatusWords" 	    , 13 ),
                 new StatusBit(recTabDebugStatusBit14, lTabDebugStatusBit14	,"OTP Ambient Warning"			,true 	, "uiaDebugStatusWords" 	    , 14 ),
                 new StatusBit(recTabDebugStatusBit15, lTabDebugStatusBit15	,"Inhibit By SC"			,true 	, "uiaDebugStatusWords" 	    , 15 ),
                 new StatusBit(recTabDebugStatusBit16, lTabDebugStatusBit16	,"Error Secondary"			,true 	, "uiaDebugStatusWords" 	    , 16 ),
                 new StatusBit(recTabDebugStatusBit17, lTabDebugStatusBit17	,"Warning Secondary"			,true 	, "uiaDebugStatusWords" 	    , 17 ),
                 new StatusBit(recTabDebugStatusBit18, lTabDebugStatusBit18	,"OC Output"				,true 	, "uiaDebugStatusWords" 	    , 18 ),
                 new StatusBit(recTabDebugStatusBit19, lTabDebugStatusBit19	,"Vout UV"				,true 	, "uiaDebugStatusWords" 	    , 19 ),
                 new StatusBit(recTabDebugStatusBit20, lTabDebugStatusBit20	,"Vout OV"				,true 	, "uiaDebugStatusWords" 	    , 20 ),
                 new StatusBit(recTabDebugStatusBit21, lTabDebugStatusBit21	,"OTP Secondary Error"			,true 	, "uiaDebugStatusWords" 	    , 21 ),
                 new StatusBit(recTabDebugStatusBit22, lTabDebugStatusBit22	,"OTP Secondary Warning"		,true 	, "uiaDebugStatusWords" 	    , 22 ),
                 new StatusBit(recTabDebugStatusBit23, lTabDebugStatusBit23	,"Stand By Mode "			,true 	, "uiaDebugStatusWords" 	    , 23 ),
                 new StatusBit(recTabDebugStatusBit24, lTabDebugStatusBit24	,"PS Present pin"			,true 	, "uiaDebugStatusWords" 	    , 24 ),
                 new StatusBit(recTabDebugStatusBit25, lTabDebugStatusBit25	,"Inhibit pin"			,false 	, "uiaDebugStatusWords" 	    , 25 ),
                 new StatusBit(recTabDebugStatusBit26, lTabDebugStatusBit26	,"Enable pin"			,false  , "uiaDebugStatusWords" 	    , 26 ),
                 new StatusBit(recTabDebugStatusBit27, lTabDebugStatusBit27	,"Address INIT IN"			,false	, "uiaDebugStatusWords" 	    , 27 ),
                 new StatusBit(recTabDebugStatusBit28, lTabDebugStatusBit28	,"OT FAIL"				,false	, "uiaDebugStatusWords" 	    , 28 ),
                 new StatusBit(recTabDebugStatusBit29, lTabDebugStatusBit29	,"OUT OK"				,false	, "uiaDebugStatusWords" 	    , 29 ),
                 new StatusBit(recTabDebugStatusBit30, lTabDebugStatusBit30	,"IN OK"				,false	, "uiaDebugStatusWords" 	    , 30 ),
                 new StatusBit(recTabDebugStatusBit31, lTabDebugStatusBit31	,"Address Init OUT"			,false  , "uiaDebugStatusWords" 	    , 31 ),
                 new StatusBit(recTabDebugStatusBit32, lTabDebugStatusBit32	,"INRUSH Enabled"			,false  , "uiaDebugStatusWords" 	    , 32 ),
                 new StatusBit(recTabDebugStatusBit33, lTabDebugStatusBit33	,"PFC_Enabled"				,false  , "uiaDebugStatusWords" 	    , 33 ),
                 new StatusBit(recTabDebugStatusBit34, lTabDebugStatusBit34	,"DC-DC DIS"				,false  , "uiaDebugStatusWords" 	    , 34 ),
                 new StatusBit(recTabDebugStatusBit35, lTabDebugStatusBit35	,"OTP Fail"				,false	, "uiaDebugStatusWords" 	    , 35 ),
                 new StatusBit(recTabDebugStatusBit36, lTabDebugStatusBit36	,"OVP Reset "				,false  , "uiaDebugStatusWords" 	    , 36 ),
                 new StatusBit(recTabDebugStatusBit37, lTabDebugStatusBit37	,"DC-DC OCP"				,false  , "uiaDebugStatusWords" 	    , 37 ),
                 new StatusBit(recTabDebugStatusBit38, lTabDebugStatusBit38	,"OT FAIL"				,false	, "uiaDebugStatusWords" 	    , 38 ),
                 new StatusBit(recTabDebugStatusBit39, lTabDebugStatusBit39	,"OUT OK"				,false	, "uiaDebugStatusWords" 	    , 39 ),
                 new StatusBit(recTabDebugStatusBit40, lTabDebugStatusBit40	,"IN OK"				,false	, "uiaDebugStatusWords" 	    , 40 ),
                 new StatusBit(recTabDebugStatusBit41, lTabDebugStatusBit41	,"ACSH_OFF"                             ,false  , "uiaDebugStatusWords" 	    , 41 ),
                 new StatusBit(recTabDebugStatusBit42, lTabDebugStatusBit42	,"Address INIT OUT"                     ,false  , "uiaDebugStatusWords" 	    , 42 ),
                 new StatusBit(recTabDebugStatusBit43, lTabDebugStatusBit43	,"VOUT Ref Set EEPROM N/A"              ,false  , "uiaDebugStatusWords" 	    , 43 ),
                 new StatusBit(recTabDebugStatusBit44, lTabDebugStatusBit44	,"VOUT Ref Set EEPROM FAIL"             ,false  , "uiaDebugStatusWords" 	    , 44 ),
                 new StatusBit(recTabDebugStatusBit45, lTabDebugStatusBit45	,"OVP_VO"                               ,false  , "uiaDebugStatusWords" 	    , 45 ),
                 new StatusBit(recTabDebugStatusBit46, lTabDebugStatusBit46	,"PBUS FAIL"                  	        ,false  , "uiaDebugStatusWords" 	    , 46 ),
                 new StatusBit(recTabDebugStatusBit47, lTabDebugStatusBit47	,"Address INIT IN"                      ,false	, "uiaDebugStatusWords" 	    , 47 ),
                 new StatusBit(recTabDebugStatusBit48, lTabDebugStatusBit48	,"CRC Calib.Const.EEPROM Fail"          ,true	, "uiaDebugStatusWords" 	    , 48 ),
                 new StatusBit(recTabDebugStatusBit49, lTabDebugStatusBit49	,"PFC Error"                            ,true	, "uiaDebugStatusWords" 	    , 49 ),
                 new StatusBit(recTabDebugStatusBit50, lTabDebugStatusBit50	,"Inrush Fail"                          ,true   , "uiaDebugStatusWords" 	    , 50 ),
                 new StatusBit(recTabDebugStatusBit51, lTabDebugStatusBit51	,"VIN Asymmetric Line Fail"             ,true	, "uiaDebugStatusWords" 	    , 51 ),
                 new StatusBit(recTabDebugStatusBit52, lTabDebugStatusBit52	,"Primary OK"                           ,true	, "uiaDebugStatusWords" 	    , 52 ),
                 new StatusBit(recTabDebugStatusBit53, lTabDebugStatusBit53	,"VIN Asymmetric Line Warn."            ,true	, "uiaDebugStatusWords" 	    , 53 ),
                 new StatusBit(recTabDebugStatusBit54, lTabDebugStatusBit54	,"2Phase Operation"                     ,true	, "uiaDebugStatusWords" 	    , 54 ),
                 new StatusBit(recTabDebugStatusBit55, lTabDebugStatusBit55	,"VOUT UV Detection Enabl."             ,true  	, "uiaDebugStatusWords" 	    , 55 ),
                 new StatusBit(recTabDebugStatusBit56, lTabDebugStatusBit56	,"SW OV Detection Enabl."               ,true   , "uiaDebugStatusWords" 	    , 56 ),
                 new StatusBit(recTabDebugStatusBit57, lTabDebugStatusBit57	,"INPUT Volt. Sag Detected"             ,true	, "uiaDebugStatusWords" 	    , 57 ),
                 new StatusBit(recTabDebugStatusBit58, lTabDebugStatusBit58	,"OUTP. Voltage in Range"               ,true	, "uiaDebugStatusWords" 	    , 58 ),
                 new StatusBit(recTabDebugStatusBit59, lTabDebugStatusBit59	,"Over Load Warning"                    ,true   , "uiaDebugStatusWords" 	    , 59 ),
                 new StatusBit(recTabDebugStatusBit60, lTabDebugStatusBit60	,"Over Load Fail"                       ,true	, "uiaDebugStatusWords" 	    , 60 ),
                 new StatusBit(recTabDebugStatusBit61, lTabDebugStatusBit61	,"Eeprom Write Enabled"                 ,true	, "uiaDebugStatusWords" 	    , 61 ),
                 new StatusBit(recTabDebugStatusBit62, lTabDebugStatusBit62	,"Calibr Mode Enabled"                  ,false  , "uiaDebugStatusWords" 	    , 62 ),
                 new StatusBit(recTabDebugStatusBit63, lTabDebugStatusBit63    ,"Reserved"                             ,false, "uiaDebugStatusWords"           ,63),
            };

            saOutputBits = new StatusBit[]
            {
            };

            // Sixteen calibration constants, indexes 0 to 15. The second argument is the default:
            // it is shown in the default box and sent by the write-default handler. Reordering
            // entries changes which constant receives a box's value in the write-all and
            // write-default handlers. The per-box buttons keep their fixed indexes.
            saCalibrationVals = new CalibrationVal[]
            {
                 new CalibrationVal(tbTabCalibrationCalibValDefault0 , 32768, tbTabCalibrationCalibVal0 , lTabCalibrationCalibVal0 , "Vin L12 Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault1 , 32768, tbTabCalibrationCalibVal1 , lTabCalibrationCalibVal1 , "Vin L23 Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault2 , 32768, tbTabCalibrationCalibVal2 , lTabCalibrationCalibVal2 , "Vin L31 Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault3 , 600  , tbTabCalibrationCalibVal3 , lTabCalibrationCalibVal3 , "Pwm Iprim" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault4 , 32768, tbTabCalibrationCalibVal4 , lTabCalibrationCalibVal4 , "Vout Set Gain1" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault5 , 0    , tbTabCalibrationCalibVal5 , lTabCalibrationCalibVal5 , "Vout Set Offset1" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault6 , 32768, tbTabCalibrationCalibVal6 , lTabCalibrationCalibVal6 , "Vint Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault7 , 0    , tbTabCalibrationCalibVal7 , lTabCalibrationCalibVal7 , "Vint Offset" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault8 , 32768, tbTabCalibrationCalibVal8 , lTabCalibrationCalibVal8 , "Vout Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault9 , 0    , tbTabCalibrationCalibVal9 , lTabCalibrationCalibVal9 , "Vout Offset" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault10, 32768, tbTabCalibrationCalibVal10, lTabCalibrationCalibVal10, "Iout Gain" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault11, 0    , tbTabCalibrationCalibVal11, lTabCalibrationCalibVal11, "Iout Offset" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault12, 2500 , tbTabCalibrationCalibVal12, lTabCalibrationCalibVal12, "Iout PWM" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault13, 50000, tbTabCalibrationCalibVal13, lTabCalibrationCalibVal13, "Vout PWM" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault14, 32768, tbTabCalibrationCalibVal14, lTabCalibrationCalibVal14, "Vout Set Gain2" ),
                 new CalibrationVal(tbTabCalibrationCalibValDefault15, 0    , tbTabCalibrationCalibVal15, lTabCalibrationCalibVal15, "Vout Set Offset2" )
            };

            // Binds recTabCalibrationStatusBit0 to bit 62 of uiaDebugStatusWords with the
            // non-inverted converter. That is the same bit and converter as debug entry 62, so
            // both rectangles show the same state.
            saCalibrationStatusBits = new StatusBit[]
{
                 new StatusBit(recTabCalibrationStatusBit0, lTabCalibrationStatusBit0	, "Calibr Mode Enabled"                  ,false, "uiaDebugStatusWords"           , 62)
};

            saReadBackValues = new ReadBackValue[]
            {
            };

            // The device information text is fetched again on every Loaded event.
            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();

        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {

            return;
        }

        private void TimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            recTabDebugStatusBit0.Fill = Brushes.Red;
        }

        private void btnTabInfoAddrReset_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer reaches device.ResetAddress. The displayed address text is left
            // unchanged either way.
            if (MessageBox.Show("Are you sure you want to reset address.", "Upload", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                device.ResetAddress();
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws for empty, non-numeric or out-of-range text, for example "abc"
        /// or "70000". Any exception from SetAddress lands in the same catch. Both cases show the
        /// warning, and the displayed address then stays as it was.
        /// </summary>
        private void btnTabInfoAddrSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.SetAddress(Convert.ToUInt16(tbtabInfoNewAddr.Text));
                // The displayed address changes only after SetAddress returns. Writing it raises
                // tbtabInfoAddr_TextChanged, which narrows the value to a byte: "25" reaches
                // SetAddressForGUI as 25, and values outside 0 to 255 do not reach it.
                tbtabInfoAddr.Text = tbtabInfoNewAddr.Text;
            }
            catch
            {

                MessageBox.Show("Insert new address, please!", "Address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void btnTabInfoReadFWrev_Click(object sender, RoutedEventArgs e)
        {
            device.ReadFWrevision();
        }

        /// <summary>
        /// Runs on every edit, including the programmatic ones from the constructor and the address
        /// Set handler. Text that Convert.ToByte rejects, such as an empty box mid-edit or "256",
        /// is ignored, so typing never raises an error.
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

        private void btnTabInfoLogFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used so the user can name a file that does not exist yet. Only the
            // path is kept; nothing is logged until Enable Log is pressed.
            SaveFileDialog openFileDialog = new SaveFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv| XLS files (*.xlsx)|*.xlsx| All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // File.Create makes the file, or cuts an existing one to zero length. Close
                    // releases the handle at once so the device's logger can open the path later.
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The second check catches a path that still does not exist after Create returned.
                // Only a confirmed path is copied into tbTabInfoLogFile.
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create log file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                tbTabInfoLogFile.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The button's own text holds the on/off state: "Enable Log" means logging is off. Turning
        /// it on requires the path in tbTabInfoLogFile to exist. "CSV" is always passed as the
        /// format, whichever extension was chosen.
        /// </summary>
        private void btnTabInfoEnableLog_Click(object sender, RoutedEventArgs e)
        {
            if (btnTabInfoEnableLog.Content.ToString() == "Enable Log")
            {
                if (File.Exists(tbTabInfoLogFile.Text) == true)
                {
                    device.EnableLog(true, tbTabInfoLogFile.Text, "CSV");
                    btnTabInfoEnableLog.Content = "Disable Log";
                    // The path box and Browse button are disabled while logging, so the path
                    // cannot be edited while the device writes to it. The disable branch below
                    // enables them again.
                    tbTabInfoLogFile.IsEnabled = false;
                    btnTabInfoEnableLog.ToolTip = "Disable Log To File";
                    lTabInfoLogEnabled.Content = "Logging enabled...";

                    btnTabInfoLogFileBrowse.IsEnabled = false;
                }
                else
                {
                    MessageBox.Show("Log File does not exist !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // Stopping passes the same path with false.
                device.EnableLog(false, tbTabInfoLogFile.Text, "CSV");
                btnTabInfoEnableLog.Content = "Enable Log";
                tbTabInfoLogFile.IsEnabled = true;
                btnTabInfoEnableLog.ToolTip = "Enable Log To File";
                lTabInfoLogEnabled.Content = "Logging disabled...";

                btnTabInfoLogFileBrowse.IsEnabled = true;
            }
        }

        /* MONITOR FUNCTIONS */
        private void btnTabMonitorRead_Click(object sender, RoutedEventArgs e)
        {
            // Monitor Read clears the broadcast flag and enables the serial link through the
            // static SerialCom_PULSE_LOAD before toggling polling. The Debug Read button goes
            // straight to ReadBackEnable without these two steps.
            device.bBroadCastEnabled = false;

            SerialCom_PULSE_LOAD.EnableSerialCom(true);

            ReadBackEnable();
            
            return;
        }

        /// <summary>
        /// Numeric entries go straight to SetMonitorReadInterval and lock the custom box. Entries
        /// that fail ushort conversion are matched by text instead. The first entry of
        /// device.sReadIntervals sets interval 0 and keeps the custom box locked. The last entry
        /// sets 0 and unlocks the custom box for ReadBackEnable to read. Any other non-numeric
        /// entry changes nothing.
        /// </summary>
        private void cbTabMonitorReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.SelectedItem));
                // cbTabDebugReadInterval_SelectionChanged is empty, so mirroring the selection
                // into the Debug combo box does not call back into this handler.
                cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
                tbTabMonitorCustomReadInterval.IsEnabled = false;
            }
            catch
            {
                // SelectedItem cannot be null here: Convert.ToUInt16 turns a null object into 0
                // without throwing, so a null selection sets interval 0 in the try block instead.
                if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[0])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = false;
                }
                else if (cbTabMonitorReadInterval.SelectedItem.ToString() == device.sReadIntervals[device.sReadIntervals.Length - 1])
                {
                    device.SetMonitorReadInterval(0);
                    tbTabMonitorCustomReadInterval.IsEnabled = true;
                }

            }

            // Mirrors again after the catch path, so the Debug combo box shows the Monitor entry
            // whichever branch ran.
            cbTabDebugReadInterval.SelectedItem = cbTabMonitorReadInterval.SelectedItem;
        }

        private void btnTabMonitorSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            // The Inhibit, StandBy, Set2Phase and SetOVP helpers are shared with the matching
            // Debug tab buttons, so both tabs send the same commands.
            Inhibit();


        }

        private void btnTabMonitorSetStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();
        }

        private void btnTabMonitorSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {
            Set2Phase();

        }

        private void btnTabMonitorSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void btnTabMonitorClearErrors_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer calls ClearErrors. The Debug tab's clear button asks the same
            // question.
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        public void UpdateControlWordBtns(ushort uiControlWord)
        {
            return;
        }

        private void btnTabMonitorSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            // After a Yes, the device stores its current inhibit, stand-by and phase settings
            // through SaveControlConfiguration. The Debug tab has the same handler.
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        /// <summary>
        /// Each chart selection change forces a full garbage collection and does nothing else.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GC.Collect();
        }

        private void cbTabMonitorChart2Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GC.Collect();
        }

        private void cbTabMonitorChart3Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GC.Collect();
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

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            // The broadcast flag selects which bootloader object receives BreakUpload.
            if (device.bBroadCastEnabled == false)
            { device.Bootloader.BreakUpload(); }
            else
            { device.BootloaderBroadcast.BreakUpload(); }

            // The flag is cleared whichever bootloader ran.
            device.bBroadCastEnabled = false;
        }

        private void cbTabUploadBroadcastEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox handlers set and clear the same flag that Monitor Read and the break
            // handler also clear.
            device.bBroadCastEnabled = true;
        }

        private void cbTabUploadBroadcastEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            device.bBroadCastEnabled = false;
        }

        private void btnTabUploadClearAddrList_Click(object sender, RoutedEventArgs e)
        {
            device.ClearDeviceToUploadList();
        }

        private void btnTabUploadSearchDevices_Click(object sender, RoutedEventArgs e)
        {
            device.SearchBus();
            return;
        }

        /// <summary>
        /// ReadEeprom runs synchronously on the UI thread, so the wait cursor stays up for its
        /// whole duration.
        /// </summary>
        private void btnTabEepromRead_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            device.ReadEeprom();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnTabEepromWrite_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // WriteEeprom gets true when the customer-only radio button is checked and false for
            // internal-and-customer. Its bool result selects the success or invalid-data message.
            if (device.WriteEeprom(rbTabEepromWriteToCustomerOnly.IsChecked.Value) == true)
            {
                MessageBox.Show("Eeprom has been write!", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Invalid eeprom data !", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            return;
        }

        private void lvTabEepromEepromData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens an edit dialog for one EEPROM row and writes the entered decimal value back
        /// through device.UpdateEepromData.
        /// </summary>
        private void lvTabEepromEepromData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemsControl item = sender as ItemsControl;
            DependencyObject src = e.OriginalSource as DependencyObject;

            if (item == null || src == null)
                return;

            // ContainerFromElement walks up from the clicked element to its row container.
            // Double-clicks on empty space or headers find no container and return.
            DependencyObject container = ItemsControl.ContainerFromElement(sender as ItemsControl, e.OriginalSource as DependencyObject) as DependencyObject;

            if (container == null || container == DependencyProperty.UnsetValue)
                return;

            // A selected index is also required. That index, not the clicked container, picks the
            // EepromContent row.
            if (item.ItemContainerGenerator.ItemFromContainer(container) != null && lvTabEepromEepromData.SelectedIndex > -1)
            {
                short sIdx = (short)lvTabEepromEepromData.SelectedIndex;
                // The index is saved in sIdx before the selection is cleared, because the rest of
                // the handler still needs it.
                lvTabEepromEepromData.SelectedIndex = -1;
               
                // The dialog is filled with the row's address and its decimal, hex and ASCII
                // texts. Only its tbDec box is read back.
                winEepromDataChange winEepromDataChange = new winEepromDataChange(device.EepromData.EepromContent[sIdx].sAddress,
                                                                                  device.EepromData.EepromContent[sIdx].sValDec,
                                                                                  device.EepromData.EepromContent[sIdx].sValHex,
                                                                                  device.EepromData.EepromContent[sIdx].sValAscii
                                                                                 );

                // The dialog opens at the mouse position, measured relative to the main window.
                winEepromDataChange.Left = Mouse.GetPosition(Application.Current.MainWindow).X;
                winEepromDataChange.Top = Mouse.GetPosition(Application.Current.MainWindow).Y;

                if (winEepromDataChange.ShowDialog() == true)
                {
                    // Convert.ToByte accepts 0 to 255; other text shows a warning.
                    try
                    {
                        // Any exception from UpdateEepromData lands in the same catch and shows
                        // the same message as a conversion failure.
                        device.UpdateEepromData(Convert.ToByte(winEepromDataChange.tbDec.Text), (byte)sIdx);
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect eeprom value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void btnTabEepromExportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog openFileDialog = new SaveFileDialog();
            openFileDialog.Title = "Save file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Creating or emptying the chosen file first reports an unwritable path before
                    // ExportEepromTable runs.
                    File.Create(openFileDialog.FileName).Close();
                }
                catch
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot create eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A false result from ExportEepromTable shows the same format checklist as a
                // failed import.
                if (device.ExportEepromTable(openFileDialog.FileName) == true)
                {
                    MessageBox.Show("Eeprom table has been exported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void btnTabEepromImportEepromTable_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open file";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";

            if (openFileDialog.ShowDialog() == true)
            {
                if (File.Exists(openFileDialog.FileName) == false)
                {
                    MessageBox.Show("Cannot read eeprom file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The existing table is only reloaded after a Yes answer. A false result from
                // ImportEepromTable shows the format checklist.
                if (MessageBox.Show("Do you want to reload eeprom table ?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (device.ImportEepromTable(openFileDialog.FileName) == true)
                    {
                        MessageBox.Show("Eeprom table has been imported succesfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Wrong file format !" + Environment.NewLine + " - Check if file is not used by another process" + Environment.NewLine + " - Check CSV file format " + Environment.NewLine + " - Check if they are no additional new line characters execpt end of line" + Environment.NewLine + " - Check data in file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        private void btnTabCalibrationReadData_Click(object sender, RoutedEventArgs e)
        {
            device.ReadAllCalibrationData();
        }

        private void btnTabCalibrationWriteAll_Click(object sender, RoutedEventArgs e)
        {
            // Constants are sent one by one in index order. All boxes are converted first; if one
            // fails to convert, the error is shown and nothing is sent.
            ushort[] uiaVals = new ushort[saCalibrationVals.Length];
            try
            {
                for (int i = 0; i < saCalibrationVals.Length; i++)
                {
                    // Convert.ToUInt16 accepts 0 to 65535. Input such as "-1", "65536" or an empty
                    // box throws here, before any constant has been sent.
                    uiaVals[i] = Convert.ToUInt16(saCalibrationVals[i].tbValue.Text);
                }
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // The loop counter is the constant number, matching the fixed indexes used by the
                // per-box write buttons.
                device.WriteCalibrationConst((ushort)i, uiaVals[i]);
            }
        }

        private void btnTabCalibrationWriteToEeprom_Click(object sender, RoutedEventArgs e)
        {
            device.WriteCalibrationConstToEeprom();
        }

        /// <summary>
        /// Writes every entry's default value to the device under its array index.
        /// </summary>
        private void btnTabCalibrationWriteDefault_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < saCalibrationVals.Length; i++)
            {
                // Sends the stored uiDefaultValue, not the text in the default box, so editing a
                // default box does not change what is written. Converting a ushort returns it
                // unchanged.
                device.WriteCalibrationConstDefault((ushort)i, Convert.ToUInt16(saCalibrationVals[i].uiDefaultValue));
            }
        }

        /// <summary>
        /// The button text follows EnableCalibrationMode's result: true shows "Disable Calibration
        /// Mode" and false shows "Enable Calibration Mode". The same state is labelled at bit 62 of
        /// the status words, which recTabCalibrationStatusBit0 is bound to.
        /// </summary>
        private void btnTabEnableCalibrationMode_Click(object sender, RoutedEventArgs e)
        {
            if(device.EnableCalibrationMode() == true)
            {
                btnTabEnableCalibrationMode.Content = "Disable Calibration Mode";
            }else
            {
                btnTabEnableCalibrationMode.Content = "Enable Calibration Mode";
            }
        }

        private void tbTabCalibrationCalibVal0_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each of the sixteen per-box buttons converts only its own box and writes it under a
        /// fixed index from 0 to 15. That index is the box's position in saCalibrationVals.
        /// Non-numeric text or a value outside 0 to 65535 shows the error and sends nothing.
        /// </summary>
        private void btnTabCalibrationWriteCalibVal0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(0, Convert.ToUInt16(tbTabCalibrationCalibVal0.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(1, Convert.ToUInt16(tbTabCalibrationCalibVal1.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(2, Convert.ToUInt16(tbTabCalibrationCalibVal2.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(3, Convert.ToUInt16(tbTabCalibrationCalibVal3.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(4, Convert.ToUInt16(tbTabCalibrationCalibVal4.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 5 is "Vout Set Offset1", whose default is 0.
                device.WriteCalibrationConst(5, Convert.ToUInt16(tbTabCalibrationCalibVal5.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal6_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(6, Convert.ToUInt16(tbTabCalibrationCalibVal6.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(7, Convert.ToUInt16(tbTabCalibrationCalibVal7.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(8, Convert.ToUInt16(tbTabCalibrationCalibVal8.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal9_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(9, Convert.ToUInt16(tbTabCalibrationCalibVal9.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(10, Convert.ToUInt16(tbTabCalibrationCalibVal10.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(11, Convert.ToUInt16(tbTabCalibrationCalibVal11.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal12_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 12 is "Iout PWM", whose default is 2500.
                device.WriteCalibrationConst(12, Convert.ToUInt16(tbTabCalibrationCalibVal12.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal13_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(13, Convert.ToUInt16(tbTabCalibrationCalibVal13.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal14_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                device.WriteCalibrationConst(14, Convert.ToUInt16(tbTabCalibrationCalibVal14.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabCalibrationWriteCalibVal15_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 15, "Vout Set Offset2", is the last entry of saCalibrationVals.
                device.WriteCalibrationConst(15, Convert.ToUInt16(tbTabCalibrationCalibVal15.Text));
            }
            catch
            {
                MessageBox.Show("Incorrect calibration value! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTabEepromClear_Click(object sender, RoutedEventArgs e)
        {
            // ClearEeprom runs without a confirmation, unlike the clear-errors buttons.
            device.ClearEeprom();
        }

        private void btnTabMonitorSetVoltage_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cbTabDebugReadInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnTabDebugSet2PhaseMode_Click(object sender, RoutedEventArgs e)
        {

            // Uses the same confirming Set2Phase helper as the Monitor tab.
            Set2Phase();

        }

        private void btnTabDebugSeStandByModeAllPS_Click(object sender, RoutedEventArgs e)
        {
            // The other stand-by buttons use the StandBy helper; this one calls the device's
            // all-connected stand-by command directly.
            device.SetStandByAllConnectedPS();
        }

        private void btnTabDebugSetInhibitMode_Click(object sender, RoutedEventArgs e)
        {
            Inhibit();

        }

        private void btnTabDebugRead_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the same polling state as Monitor Read, but skips its broadcast reset and
            // serial enable.
            ReadBackEnable();
        }

        private void btnTabDebugClearErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clear errors in all connected devices?", "Clear Errors", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.ClearErrors();
            }
        }

        private void btnTabDebugSetOVP_Click(object sender, RoutedEventArgs e)
        {
            SetOVP();
        }

        private void recTabDebugStatusBit32_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bits 32 to 47 are the only status bits with click handlers. Each handler passes its
            // own bit number to ChangeStatusWordBit; that number is also the bit its rectangle is
            // bound to in saDebugStatusBits.
            device.ChangeStatusWordBit(32);
        }

        private void recTabDebugStatusBit33_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(33);
        }

        private void recTabDebugStatusBit34_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(34);
        }

        private void recTabDebugStatusBit35_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(35);
        }

        private void recTabDebugStatusBit36_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(36);
        }

        private void recTabDebugStatusBit37_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(37);
        }

        private void recTabDebugStatusBit38_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(38);
        }

        private void recTabDebugStatusBit39_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(39);
        }

        private void recTabDebugStatusBit40_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(40);
        }

        private void recTabDebugStatusBit41_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(41);
        }

        private void recTabDebugStatusBit42_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(42);
        }

        private void recTabDebugStatusBit43_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(43);
        }

        private void recTabDebugStatusBit44_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(44);
        }

        private void recTabDebugStatusBit45_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(45);
        }

        private void recTabDebugStatusBit46_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            device.ChangeStatusWordBit(46);
        }

        private void recTabDebugStatusBit47_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Bit 47, labelled "Address INIT IN", is the last clickable bit.
            device.ChangeStatusWordBit(47);
        }

        private void btnTabDebugSetVoltage_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnTabDebugSaveConfigMode_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to save inhibit, standby and 2/3 phase opartion status to Eeprom?" + Environment.NewLine + "Next device start-up will follow this settings.", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.SaveControlConfiguration();
            }
        }

        private void btnTabDebugSeStandByMode_Click(object sender, RoutedEventArgs e)
        {
            StandBy();

        }

        /// <summary>
        /// Toggles continuous reading. The Read path sets the read interval, switches both Read
        /// buttons to "Stop", sizes the chart series, locks the log button and calls
        /// ReadDeviceData. The Stop path calls ReadDeviceDataStop and restores the buttons.
        /// </summary>
        public void ReadBackEnable()
        {
            bool bAllok = false;

            // Both buttons always get the same text, so either one showing "Read" means polling is
            // off and this branch starts it.
            if (btnTabMonitorRead.Content.ToString() == "Read" || btnTabDebugRead.Content.ToString() == "Read")
            {
                // The custom box is enabled only after the last read-interval entry was selected.
                // Its text is read as seconds.
                if (tbTabMonitorCustomReadInterval.IsEnabled == true)
                {

                    try
                    {
                        // Seconds become the device interval by multiplying by 1000: "5" becomes
                        // 5000. Convert.ToUInt32 rejects negative and non-numeric text.
                        device.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        bAllok = true;
                    }
                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        bAllok = false;
                    }
                }
                else
                {
                    // Otherwise the combo box text is parsed as a ushort and passed unscaled. A
                    // non-numeric entry sets bAllok to false without a message.
                    try
                    {
                        device.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorReadInterval.Text));
                        bAllok = true;
                    }
                    catch
                    {
                        bAllok = false;
                    }
                }

                // On success the Debug combo box mirrors the Monitor text and continuous reading
                // is switched on.
                if (bAllok == true)
                {
                    cbTabDebugReadInterval.Text = cbTabMonitorReadInterval.Text;
                    device.bReadEndless = true;
                    btnTabMonitorRead.Content = "Stop";
                    btnTabDebugRead.Content = "Stop";
                    // Chart series lengths are set again at every start, so changes to the uiChart
                    // range fields take effect on the next Read.
                    device.SetSeriesLength(1, uiChart1AxisXRange);
                    device.SetSeriesLength(2, uiChart2AxisXRange);
                    device.SetSeriesLength(3, uiChart3AxisXRange);
                    // Logging cannot be toggled while polling runs. The Stop path and a failed
                    // read re-enable the log button.
                    btnTabInfoEnableLog.IsEnabled = false;
                }
                else
                {
                    // A failed interval parse resets the interval and continuous flag, and clears
                    // the bound read-back data.
                    device.SetMonitorReadInterval(0);
                    device.bReadEndless = false;
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    device.DevReadBackData.ClearBindingData();
                }

                // ReadDeviceData runs in both branches; after a failed parse it runs with interval
                // 0 and bReadEndless false. A false result is reported as a lost connection, and
                // the buttons and log button return to their idle state.
                if (device.ReadDeviceData() == false)
                {
                    MessageBox.Show("Utility si disconnected. Please click 'Connect'", Messages.sMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                    btnTabMonitorRead.Content = "Read";
                    btnTabDebugRead.Content = "Read";
                    btnTabInfoEnableLog.IsEnabled = true;
                    return;
                }
            }
            else if (btnTabMonitorRead.Content.ToString() == "Stop" || btnTabDebugRead.Content.ToString() == "Stop")
            {
                // Stopping goes through ReadDeviceDataStop; bReadEndless is not changed on this
                // path.
                device.ReadDeviceDataStop();
                btnTabMonitorRead.Content = "Read";
                btnTabDebugRead.Content = "Read";
                btnTabInfoEnableLog.IsEnabled = true;
            }
        }

        private void StandBy()
        {           
            device.SetStandBy();
        }

        private void Inhibit()
        {
            device.SetInhibit();
        }

        /// <summary>
        /// StandBy, Inhibit and SetOVP send their commands at once. Set2Phase asks first, because
        /// the new mode needs Save Config and a restart to apply.
        /// </summary>
        private void Set2Phase()
        {
            if (MessageBox.Show("Are you sure you want to change operation mode?" + Environment.NewLine + Environment.NewLine + "To apply new operation mode click on Save Config and restart of PSU is needed !", "Operation Mode", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                device.Set2Phase();
            }
        }

        private void SetOVP()
        {
            device.SetOVP();
        }

        /// <summary>
        /// Sets the index at once, then queues the same assignment at Render priority.
        /// </summary>
        public void SelectTab(byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;

            // The queued assignment runs after work already queued at higher dispatcher priority,
            // such as DataBind, so the tab chosen here is still the one shown once that work is
            // done.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                tcDeviceControlTabs.SelectedIndex = bIdx;


            }), System.Windows.Threading.DispatcherPriority.Render, null);
        }

        /// <summary>
        /// SelectedIndex is -1 when no tab is selected, and the byte cast turns that into 255.
        /// </summary>
        public byte GetSelectedTab()
        {
            return (byte)tcDeviceControlTabs.SelectedIndex;
        }

        /// <summary>
        /// Invoke blocks until the dispatcher reaches Background priority, so all queued work above
        /// it, such as input, data binding and rendering, runs first. The empty delegate only marks
        /// that point, which lets the window repaint in the middle of a long handler.
        /// </summary>
        public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate { }));
        }

        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            return;
        }

        public void UpdateChart2Axis(ushort uiCount, ushort uiMaxVal)
        {
            return;
        }

        public void UpdateChart3Axis(ushort uiCount, ushort uiMaxVal)
        {
            return;
        }

        public void Chart1Init()
        {
            return;
        }

        public void Chart2Init()
        {
            return;
        }

        public void Chart3Init()
        {
            return;
        }

        #region Monitor

        private void btnTabMonitorReadFrequency_Click(object sender, RoutedEventArgs e)
        {
            // Each Monitor region button sends one read request to the device and waits for
            // nothing more.
            device.ReadFreq();
        }

        private void btnTabMonitorReadVoltage_Click(object sender, RoutedEventArgs e)
        {
            device.ReadVout();
        }

        private void btnTabMonitorReadTemp1_Click(object sender, RoutedEventArgs e)
        {
            device.ReadTempSensor1();
        }

        private void btnTabMonitorReadTemp2_Click(object sender, RoutedEventArgs e)
        {
            device.ReadTempSensor2();
        }

        private void btnTabMonitorReadDuty_Click(object sender, RoutedEventArgs e)
        {
            device.ReadDuty();
        }

        private void btnTabMonitorOutputs_Click(object sender, RoutedEventArgs e)
        {
            device.ReadOutputs();
        }

        private void btnTabMonitorSUStatus_Click(object sender, RoutedEventArgs e)
        {
            device.ReadSUStatus();
        }

        /// <summary>
        /// Steps uiOutputWord through 0 to 255: 0xFF wraps to 0, and any other value is
        /// incremented, so 3 becomes 4.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (device.DevReadBackData.uiOutputWord != 0xFF)
            {
                device.DevReadBackData.uiOutputWord++;
            }
            else
            {
                device.DevReadBackData.uiOutputWord = 0;
            }
        }
        #endregion


        #region Pulse Load
        /// <summary>
        /// Writes OutputsSet as it stands, without rebuilding it from the checkboxes first.
        /// </summary>
        private void btnUploadAddToList(object sender, RoutedEventArgs e)
        {
            device.WriteSUControl();
        }

        /// <summary>
        /// Rebuilds the output mask, writes it, then reads back status, outputs, frequency and
        /// duty.
        /// </summary>
        private void btnWriteSUControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions from the rebuild are swallowed, so the write still goes out with
                // whatever OutputsSet held before.
                CheckBox_Checked(null, null);
            }
            catch{}
            
            device.WriteSUControl();
            // Each Thread.Sleep(50) blocks the UI thread. The whole sequence holds the window for
            // about 200 ms plus the time of the five device calls.
            Thread.Sleep(50);
            device.ReadSUStatus();
            Thread.Sleep(50);
            device.ReadOutputs();
            Thread.Sleep(50);
            device.ReadFreq();
            Thread.Sleep(50);
            device.ReadDuty();
        }

        /// <summary>
        /// Builds the OutputsSet mask. Checkbox n sets bit n-1 for outputs 1 to 10, bits 10 to 14
        /// stay 0, and bit 15 carries GlobalSetPulseLoadOn. For example, outputs 1 and 3 with the
        /// global flag on give 0x0001 | 0x0004 | 0x8000 = 0x8005.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            device.DevReadBackData.OutputsSet = 0x0;
            // Convert.ToUInt16 of a boxed bool? gives 1 for true and 0 for false or a null
            // (indeterminate) state. This plain assignment sets bit 0, and every later line ORs in
            // one shifted bit.
            device.DevReadBackData.OutputsSet = Convert.ToUInt16(checkBox_SetOut1.IsChecked);
            device.DevReadBackData.OutputsSet |= (UInt16)(Convert.ToUInt16(checkBox_SetOut2.IsChecked) << 1);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut3.IsChecked)) << 2);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut4.IsChecked)) << 3);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut5.IsChecked)) << 4);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut6.IsChecked)) << 5);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut7.IsChecked)) << 6);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut8.IsChecked)) << 7);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut9.IsChecked)) << 8);
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(checkBox_SetOut10.IsChecked)) << 9);
            // Bit 15 is taken from the bound global flag rather than from a checkbox on this
            // control.
            device.DevReadBackData.OutputsSet |= (UInt16)((Convert.ToUInt16(device.DevReadBackData.GlobalSetPulseLoadOn)) << 15);
        }

        /// <summary>
        /// Builds a 16-entry bool array with the same layout as OutputsSet and adds it to the
        /// device's sequence list.
        /// </summary>
        private void btnAddToSequencer_Click(object sender, RoutedEventArgs e)
        {
            bool[] bArSelectedOutput = new bool[] { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false };

            bArSelectedOutput[0] = checkBox_SetOut1.IsChecked.GetValueOrDefault();
            bArSelectedOutput[1] = checkBox_SetOut2.IsChecked.GetValueOrDefault();
            bArSelectedOutput[2] = checkBox_SetOut3.IsChecked.GetValueOrDefault();
            bArSelectedOutput[3] = checkBox_SetOut4.IsChecked.GetValueOrDefault();
            bArSelectedOutput[4] = checkBox_SetOut5.IsChecked.GetValueOrDefault();
            bArSelectedOutput[5] = checkBox_SetOut6.IsChecked.GetValueOrDefault();
            bArSelectedOutput[6] = checkBox_SetOut7.IsChecked.GetValueOrDefault();
            bArSelectedOutput[7] = checkBox_SetOut8.IsChecked.GetValueOrDefault();
            bArSelectedOutput[8] = checkBox_SetOut9.IsChecked.GetValueOrDefault();
            bArSelectedOutput[9] = checkBox_SetOut10.IsChecked.GetValueOrDefault();
            // Indexes 0 to 9 come from the checkboxes, with indeterminate counted as false. Index
            // 15 is the global flag, and indexes 10 to 14 stay false.
            bArSelectedOutput[15] = (bool)device.DevReadBackData.GlobalSetPulseLoadOn;
            device.addToSequence(bArSelectedOutput);
            // Setting ItemsSource to null and back makes the grid read the sequence list again, so
            // it shows the entry just added.
            dg_sequencesGrid.ItemsSource = null;
            dg_sequencesGrid.ItemsSource = device.DevReadBackData.Sequences;
            device.DevReadBackData.OnPropertyChanged("");

            // IsNotEmpty is only set to true here. Mi_Click sets it back to false once the list is
            // empty.
            if (device.DevReadBackData.Sequences != null && device.DevReadBackData.Sequences.Count != 0)
            {
                device.DevReadBackData.IsNotEmpty = true;
            }
        }

        private void btnSequenceStart_Click(object sender, RoutedEventArgs e)
        {
            device.SequenceGo();
        }

        private void btnExportSequence_Copy_Click(object sender, RoutedEventArgs e)
        {
            // The file name is read before the result check, but it is only used when the dialog
            // returns true.
            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                FileName = "sequence.csv", // Default file name
                Title = "Open Sequence CSV File",
                Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*", // Filter files by extension
            };

            // Show save file dialog box
            bool? result = dialog.ShowDialog();

            // Process save file dialog box results
            string fileName = dialog.FileName;

            // Any exception from ExportSequenceToCSV shows the "Cannot create sequence file"
            // warning.
            if (result == true)
            {
                try
                {
                    device.ExportSequenceToCSV(fileName);
                }
                catch
                {
                    MessageBox.Show("Cannot create sequence file !", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }



        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// A right-button release over the grid with a row selected attaches a new context menu.
        /// Without a selection, any menu attached earlier stays on the grid.
        /// </summary>
        private void DataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dg_sequencesGrid.SelectedItem != null)
            {
                CreateContextMenu();
            }
        }

        private void CreateContextMenu()
        {
            // A fresh single-item menu is built on each call and replaces the previous one, so
            // Mi_Click is wired once per menu.
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();

            mi.Header = "Remove";
            mi.Click += Mi_Click;
            cm.Items.Add(mi);

            dg_sequencesGrid.ContextMenu = cm;
        }

        /// <summary>
        /// Deletes the selected sequence row and refreshes the grid.
        /// </summary>
        private void Mi_Click(object sender, RoutedEventArgs e)
        {

            // The grid's selected item is cast to Sequence and removed from the list it is bound
            // to.
            device.DevReadBackData.Sequences.Remove((Sequence)dg_sequencesGrid.SelectedItem);
            dg_sequencesGrid.ItemsSource = null;
            dg_sequencesGrid.ItemsSource = device.DevReadBackData.Sequences;
            device.DevReadBackData.OnPropertyChanged("");

            // IsNotEmpty returns to false only when the list is left with no entries.
            if (device.DevReadBackData.Sequences != null && device.DevReadBackData.Sequences.Count == 0)
            {
                device.DevReadBackData.IsNotEmpty = false;
            }

        }

        /// <summary>
        /// Loads sequences from a CSV file into the list shown in the grid.
        /// </summary>
        private void btnImportSequence_Click(object sender, RoutedEventArgs e)
        {

            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                FileName = "sequence.csv", // Default file name
                Title = "Open Sequence CSV File",
                Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*", // Filter files by extension
            };

            // Show open file dialog box
            bool? result = dialog.ShowDialog();

            // Process open file dialog box results
            string fileName = dialog.FileName;

            if (result == true)
            {
                // Without append, the list is replaced by an empty one before reading the file.
                if (chb_append.IsChecked.GetValueOrDefault() == false)
                {
                    device.DevReadBackData.Sequences = new List<Sequence>();
                }
                List<Sequence> fromFile = new List<Sequence>();

                fromFile = device.ImportSequenceFromCSV(fileName);

                // Concat places the file's sequences after the current ones and ToList builds a
                // new list, so with append checked the imported rows follow the existing rows.
                device.DevReadBackData.Sequences = device.DevReadBackData.Sequences.Concat(fromFile).ToList();
                dg_sequencesGrid.ItemsSource = null;
                dg_sequencesGrid.ItemsSource = device.DevReadBackData.Sequences;
            }
        }

        private void btnSequenceStop_Click(object sender, RoutedEventArgs e)
        {
            // Stops the running sequence first, then drives all outputs low with the same
            // SetAllLow that the Set All Low button calls on its own.
            device.SequenceStop();
            device.SetAllLow();
        }

        private void btnSetAllLow_Click(object sender, RoutedEventArgs e)
        {
            device.SetAllLow();
        }

        #endregion //PulseLoad

        /// <summary>
        /// Sets the label text and binds the rectangle's Fill one-way to a path on its DataContext,
        /// passing the bit index as a string converter parameter. A true _bLogicInverted selects
        /// StatusToColorInverted. The binding stays on the rectangle, so the display keeps updating
        /// without this struct copy.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public Label lBit;
            public Binding bind;

            public StatusBit(System.Windows.Shapes.Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();
                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index is passed as text, for example "62" for bit 62.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _recBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, bind);
            }
        }

        /// <summary>
        /// Works like StatusBit for a text box: it sets the label text and binds Text one-way to
        /// the given path. sLabel and sValueName are only stored.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Public. Holds the value box, default box, label and default number for one calibration
        /// constant.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default box is filled once at construction. Later edits in that box do not
                // change uiDefaultValue.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
    }

}
