/*
 * Drives one BPEU2510 device over the static SerialCom_BPEU2510 link and feeds its readings to a
 * ucDevice_BPEU2510 control, three charts and an optional CSV log. Requests go out as soon as a
 * method is called. Replies are queued by AddRxedEvent into a small ring and drained one per 10 ms
 * tick of tmrExecuteRxedData by ExecuteRxedMessages, which scales each value and stores it in
 * saMonitorReadBackValues, DevReadBackData, the log columns or the EEPROM and calibration tables.
 * Periodic monitoring runs on tmrRead: ReadDeviceData starts it, each tick calls ReadAllData,
 * which charts and logs the values received so far and then sends a new round of read requests,
 * and ReadDeviceDataStop ends it by clearing bReadEndless. Both timers are DispatcherTimers, so
 * their handlers run on the dispatcher thread that created the object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using JalraRen;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization;
using System.IO;
using PropertyGridCollection;
using Forms = System.Windows.Forms;


namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Holds per-device state: address, output and PWM settings, read-back values, EEPROM and
    /// calibration tables, chart series and log file. Every SerialCom_BPEU2510 call it makes is
    /// static, so all instances share one serial link and its enable flags.
    /// </summary>
    public class Device_BPEU2510 : Device_Template
    {
        #region Global Defines
        // select GUI design
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        // buffer size                              
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        // eeprom
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;    //128 bytes
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;                //32 bytes
        // property-variables
        /// <summary>
        /// This is a variable of Bootloader
        /// </summary>
        public Bootloader_BPEU2510 Bootloader;
        /// <summary>
        /// This is a variable of RxMsgExecuteThread
        /// </summary>
        public System.Threading.Thread RxMsgExecuteThread;

        #endregion
        #region Global Variables

        #endregion
        #region Constructor

        // GUI control
        private ucDevice_BPEU2510 ucDeviceTCP;
        /// <summary>
        /// ucDevice_BPEU2510 param
        /// </summary>
        /// <param name="ucDev">bevice custom control as parameter to construct</param>
        /// <param name="bDeviceAddress">bDeviceAddress</param>
        public Device_BPEU2510(ucDevice_BPEU2510 ucDev, byte bDeviceAddress)
        {
            // The address and DeviceInitialize come before the control is assigned.
            // DeviceInitialize only touches timers and chart series, so it does not need the
            // control yet.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            // This constructor keeps ucDev, or builds a new control when none is passed, and sets
            // the typed reference.
            this.ucDevice = ucDev ?? new ucDevice_BPEU2510();
            ucDeviceTCP = (ucDevice_BPEU2510)ucDevice;
        }
        public Device_BPEU2510(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // The control is given this instance along with the name, id and address. It is built
            // after DeviceInitialize, so the timers and series already exist when it is created.
            this.ucDevice = new ucDevice_BPEU2510(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_BPEU2510)ucDevice;
        }
        public void DeviceInitialize()
        {
            this.bMultiViewSupported = true;
            this.bRxMsgExecuteThreadEnable = true;
            //globe public-timer init
            //timer to read change the state of the device
            tmrRead.Tick += new EventHandler(tmrRead_Tick);                //tmrRead_Tick
            // The Tick handler is attached before the interval is set. Start followed by IsEnabled
            // = false leaves tmrRead stopped until ReadDeviceData sets IsEnabled to true.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;                                     //disabled by default (tmrRead_Tick)

            //timer to execute received data (every 10ms)
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            // Unlike tmrRead, this timer runs from construction on and drains one queued reply per
            // tick. That gives roughly 100 replies per second at most.
            tmrExecuteRxedData.IsEnabled = true;
            // A DispatcherTimer belongs to the dispatcher of the thread that created it. This line
            // therefore raises the priority of that whole thread, not of a separate timer thread.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Goes through the property setter, which also sets tmrRead.Interval to 1 s.
            this.uiReadInterval = 1000;
            //init chart series
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            //add a dummy element to the chart
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));            //dummy value: to "enable" chart when it is empty
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));            //dummy value: to "enable" chart when it is empty
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));            //dummy value: to "enable" chart when it is empty

        }

        //How many tabs are per device?
        /// <summary>
        /// Select the Tab on Control
        /// </summary>
        /// <param name="bIdx">Index of tabs.  
        /// Tab INFO index is 0
        /// Tab MONITOR index is 1
        /// Tab STATUS index is 2
        /// Tab CONTROL index is 3
        /// Tab DEBUG index is 4
        /// Tab CONFIGURATION index is 5
        /// Tab CALIBRATION index is 6
        /// Tab BOOTLOADER is not visible for normal user
        /// Tab DEBUG is disabled by default
        /// </param>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            // bLastSelectedTab records only tab changes made through this method. GetSelectedTab
            // asks the control itself.
            this.bLastSelectedTab = bIdx;
        }


        /// <summary>
        /// Get selected Tab on Control
        /// </summary>
        /// <returns>Number of tabs.  
        /// Tab INFO index is 0
        /// Tab MONITOR index is 1
        /// Tab STATUS index is 2
        /// Tab CONTROL index is 3
        /// Tab DEBUG index is 4
        /// Tab CONFIGURATION index is 5
        /// Tab CALIBRATION index is 6
        /// Tab BOOTLOADER is not visible for normal user
        /// </returns>
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
        #endregion
        #region Private & Public Variables

        /// <summary>
        /// Output state mirrored locally. EnableOutput flips it, and both PWM methods send it with
        /// every duty change.
        /// </summary>
        private bool bOutputEnabled = false;
        private bool bReverseDirection = false;
        /// <summary>
        /// Last duty accepted by SetPwmDuty or EnableOutput, from 0 to 100.
        /// </summary>
        private byte bPwmDuty = 0;

        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        //enabled only one consumer
        private bool _bCustomerOnly = false;
        //
        //device log file
        public LogFile_BPEU2510 LogToFile = new LogFile_BPEU2510();
        //device eeprom file
        public EepromFile_BPEU2510 EepromFile = new EepromFile_BPEU2510();
        //serial port settings update
        #region device read parameters
        //do or don't read endless
        private bool _bReadEndless = false;
        /// <summary>
        /// True while periodic monitoring should continue. tmrRead_Tick copies it into
        /// tmrRead.IsEnabled, so clearing it stops the timer at its next tick.
        /// </summary>
        public bool bReadEndless
        {
            get { return this._bReadEndless; }
            set { this._bReadEndless = value; }
        }
        private bool _bLockThread = true;
        public bool bLockThread
        {
            get { return this._bLockThread; }
            set { this._bLockThread = value; }
        }
        //how often to read
        private ushort _uiReadInterval = 0;
        public ushort uiReadInterval
        {
            get { return this._uiReadInterval; }
            set
            {
                this._uiReadInterval = value;
                // Splits milliseconds into the seconds and milliseconds arguments, e.g. 2500 gives
                // TimeSpan(0,0,0,2,500). A value of 0 sets a zero interval, and ReadDeviceData
                // then runs in single-shot mode.
                this.tmrRead.Interval = new TimeSpan(0,0,0, this._uiReadInterval/1000, this._uiReadInterval%1000);
            }
        }

        //standby mode
        private bool _bStandByEn = false;
        public bool bStandByEn
        {
            get { return this._bStandByEn; }
            set { this._bStandByEn = value; }
        }
        //InhibitEn
        private bool _bInhibitEn = false;
        public bool bInhibitEn
        {
            get { return this._bInhibitEn; }
            set { this._bInhibitEn = value; }
        }
        //2PhaseEn
        private bool _b2PhaseEn = false;
        public bool b2PhaseEn
        {
            get { return this._b2PhaseEn; }
            set { this._b2PhaseEn = value; }
        }
        private bool _b2PhaseEnRequest = false;
        public bool b2PhaseEnRequest
        {
            get { return this._b2PhaseEnRequest; }
            set { this._b2PhaseEnRequest = value; }
        }
        //OVPEn
        private bool _bOVPEn = false;
        public bool bOVPEn
        {
            get { return this._bOVPEn; }
            set { this._bOVPEn = value; }
        }
        //FanDisable
        private bool _bDisableFan = false;
        public bool bDisableFan
        {
            get { return this._bDisableFan; }
            set { this._bDisableFan = value; }
        }
        //enable output all mini sw-s on the bus
        private bool _bOutputEnAllConnectedPS = true;
        public bool bOutputEnAllConnectedPS
        {
            get { return this._bOutputEnAllConnectedPS; }
            set { this._bOutputEnAllConnectedPS = value; }
        }
        //clear all errors on the bus
        private bool _bClearErrorsAllConnectedPS = false;
        /// <summary>
        /// Sent with every output voltage command from SetOutputVoltage and Read.
        /// </summary>
        public bool bClearErrorsAllConnectedPS
        {
            get { return this._bClearErrorsAllConnectedPS; }
            set { this._bClearErrorsAllConnectedPS = value; }
        }
        //log to file
        public bool _bEnableLogToFile = false;
        /// <summary>
        /// Guards the log writes made during monitoring and reply handling. EnableLog sets it only
        /// after the log file is reported to exist, and clears it before LogToFile is set to null.
        /// </summary>
        public bool bEnableLogToFile
        {
            get { return this._bEnableLogToFile; }
            set { this._bEnableLogToFile = value; }
        }
        //CUSTOMER special tabs
        public bool bCustomerOnly
        {
            get { return this._bCustomerOnly; }
            set { this._bCustomerOnly = value; }
        }
        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// While true, bootloader replies in ExecuteRxedMessages are not passed to
        /// Bootloader.ReceivedBldReply.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return this._bBroadCastEnabled; }
            set { this._bBroadCastEnabled = value; }
        }
        #endregion
        /// <summary>
        /// READ BACK LABELS
        /// </summary>
        #region Monitor Items
        public string[] sReadIntervals = new string[]{"once", "250", "500", "1000", "2000", "5000"};
        /// <summary>
        /// Index 0 is the text "once" and the rest are millisecond counts. UpdateReadInterval
        /// parses the entries from index 2 on with Convert.ToUInt16, so only numeric strings may
        /// follow the first entry.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        /// <summary>
        /// The 2-bit interface field of the control word, with values 0 to 3, selects among these
        /// four entries.
        /// </summary>
        public string[] sCommunicationIterface = new string[] {"Disable", "CAN", "USB", "ANALOG"};
        public string[] sCommunicationCANSpeed = new string[] { "125", "250", "500" };
        /// <summary>
        /// Indexed by uiTempSensorSelection, the 3-bit temperature sensor field of the control
        /// word.
        /// </summary>
        public string[] sTempSensorList = new string[] { "NC", "PT1000", "KTY83/122", "KTY84/130", "KTY84/150" };
        public string[] sExtendedMessagesModeList = new string[] { "Disabled", "Enabled" };
        /// <summary>
        /// Both timers are created with the object, so they bind to the dispatcher of the
        /// constructing thread. DeviceInitialize wires their Tick handlers and intervals.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        #endregion
        #region Error Indicators
        #endregion
        #region Debug Word
        #endregion
        #region Config
        #endregion
        #region Calibration
        public bool bCalibrationModeEnabled = false;
        #endregion
        #region Bootloader
        #endregion
        #region Input Source Changed
        #endregion
        #region Module Charts
        #endregion
        #region Module Chart Select Combobox
        #endregion
        #endregion



        #region Global Types
        /// <summary>
        /// Kept in the saChartSeries array and always changed through saChartSeries[i].field, which
        /// edits the array element in place. Copying an element into a local and changing that copy
        /// would leave the array unchanged.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues whose dVal is plotted. A negative value keeps
            /// UpdateChart from adding points.
            /// </summary>
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Holds elapsed seconds as a double. UpdateChart advances it by uiReadInterval / 1000
            /// per call and uses it as the x value of each new point.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling passed to the control by ReadAllData. It only grows, to the reading
            /// plus 1 truncated to ushort, until SetChartSeriesSource resets it to 0.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point cap set by SetSeriesLength. While it is 0, UpdateChart removes one point after
            /// each add, so the series cannot grow.
            /// </summary>
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series              = _series;
                bSeriesEnabled      = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase     = _uiChartTimeBase;
                uiMaxValue          = 0;
                uiSeriesLength      = 0;
            }
        }
        /// <summary>
        /// Three charts, addressed 0 to 2 here but 1 to 3 by SetChartSeriesSource and
        /// SetSeriesLength.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] {new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0, false)};

        /// <summary>
        /// The values follow the order of saMonitorReadBackValues, so the enum casts in
        /// ExecuteRxedMessages land on the matching entry. A new reading must be added at the same
        /// position in both.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVout,
            eIout,
            eVin,
            eVmtr,
            eTamb,
            eThs,
            eTmtr,
            eTint, 
            eVjstc1,
            eVjstc2,
            eFanRpm1,
            eFanRpm2,
        }
        /// <summary>
        /// dVal holds the latest scaled reading. UpdateChart plots it and LogDataToFile writes it.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double dVal;
            public ushort uiChartIdx;
            public bool bShowInChart;



            public MonitorReadBackValue(string _sValName, double _dVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                dVal     = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        /// <summary>
        /// Twelve entries in enum order. LogDataToFile writes them to log columns 1 to 12 in this
        /// order.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[] {new MonitorReadBackValue("Vout",     0, 0, false),
                                                                                            new MonitorReadBackValue("Iout",     0, 0, false),
                                                                                            new MonitorReadBackValue("Vin",      0, 0, false),
                                                                                            new MonitorReadBackValue("Vmtr",     0, 0, false),
                                                                                            new MonitorReadBackValue("Tamb",     0, 0, false),
                                                                                            new MonitorReadBackValue("Ths",      0, 0, false),
                                                                                            new MonitorReadBackValue("Tmtr",     0, 0, false),
                                                                                            new MonitorReadBackValue("Tint",     0, 0, false),
                                                                                            new MonitorReadBackValue("Vjstc1",   0, 0, false),
                                                                                            new MonitorReadBackValue("Vjstc2",   0, 0, false),
                                                                                            new MonitorReadBackValue("FanSpeed1",0, 0, false),
                                                                                            new MonitorReadBackValue("FanSpeed2",0, 0, false)};
        #endregion
        #region Read Back
        /// <summary>
        /// Object of Read Back from this device
        /// </summary>
        public BindingData              DevReadBackData    = new BindingData();
        #endregion
        #region Eeprom
        /// <summary>
        /// Object of Eeprom from this device
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        #endregion
        #region Config
        /// <summary>
        /// Sent with each output voltage command.
        /// </summary>
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Combo box indexes that ParseControlWord decodes from uiControlWord and CreateControlWord
        /// encodes back into it.
        /// </summary>
        public ushort uiInputInterfaceSelection = 0;
        public ushort uiExtendedCANMsgEnabled = 0;
        public ushort uiCANBusSpeedSelection = 0;
        public ushort uiTempSensorSelection = 0;
        /// <summary>
        /// The last word parsed from the device or built for WriteSettings. CreateControlWord
        /// rebuilds it from zero each time.
        /// </summary>
        ushort uiControlWord = 0;
        //GlobeBottom
        #endregion

        #region Global Functions
        //ProcessRxedMessages - RxMsgExecuteThread
        public static Protocol_BPEU2510.RxMessage[]            saTxMessageBuf           = new Protocol_BPEU2510.RxMessage[DEV_RX_BUF_SIZE];
        //
        //Process serial port received messages (!Event)
        public sRxMsgEvent[]                             saDeviceRxMsgEventsBuf   = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        //           
        public byte                                      bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Head is the next slot AddRxedEvent writes and tail the next slot ExecuteRxedMessages
        /// reads. Equal indexes mean the ring is empty.
        /// </summary>
        public byte                                      bDeviceRxMsgEventsBufHead = 0;

        //available Received device events by RS-232 messages
        #endregion
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,            //once
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,              //once
            eEvtBldReply,              //once
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        };
        /// <summary>
        /// One queued reply. ExecuteRxedMessages reads byte 6 of the raw message in baData to
        /// choose how to decode it.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        #region Function
        /// <summary>
        /// Set PWM value
        /// </summary>
        /// <param name="uiDuty">PWM 100=100%</param>
        /// <param name="bReverseDir"></param>
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {
            // Duties above 100 are rejected with false and nothing is sent. An accepted duty is
            // sent with the current direction and the output state as it stands, so this call
            // never switches the output on or off.
            if (uiDuty <= 100)
            {
                this.bPwmDuty           = (byte)uiDuty;
                this.bReverseDirection  = bReverseDir;
                SerialCom_BPEU2510.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Button Enable/Disable output
        /// </summary>
        /// <param name="uiDuty">PWM 100=100%</param>
        /// <param name="bReverseDir"></param>
        /// <param name="bOutputEn">return bPwmOn this is the output enabled</param>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            // Each accepted call flips bOutputEnabled and sends the new state with the duty and
            // direction. For example, a first call with duty 40 switches the output on at 40 and
            // the next call switches it off. A duty above 100 leaves the state unchanged and only
            // reports it through bOutputEn.
            if (uiDuty <= 100)
            {
                this.bPwmDuty = (byte)uiDuty;
                this.bReverseDirection = bReverseDir;
                this.bOutputEnabled = !this.bOutputEnabled;
                bOutputEn = bOutputEnabled;
                SerialCom_BPEU2510.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            bOutputEn = bOutputEnabled;
            return false;
        }


        public bool setDebugWord(byte bDebugWord)
        {
            // The result is always true and does not reflect whether the device accepted the word.
            SerialCom_BPEU2510.TxMsg_SetDebugWord(bDevAddr, bDebugWord);
            return true;
        }
        /// <summary>
        /// Sets output voltage value at the current device address
        /// </summary>
        /// <param name="uiVoltage"></param>
        /// <param name="bSaveToEeprom">Save to EEPROM V1.02</param>
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Sends the voltage with a fixed true in the third argument, where Read passes
            // bStandByEn. The bus-wide clear-errors flag, the 2nd-COM flag and the caller's EEPROM
            // save choice go with it.
            SerialCom_BPEU2510.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, this.bClearErrorsAllConnectedPS,this.bEnable2ndCOM, bSaveToEeprom);
        }

        public bool DisableFan()
        {
            // Only reports bDisableFan; no message goes to the device.
            return this.bDisableFan;
        }
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty *= 10;
            byte[] baTemp = new byte[2]
            {
                (byte)(uiDuty >> 8), 
                (byte)(uiDuty & 0xFF)
            };
            return true;
        }



        /// <summary>
        /// Adds received by serial port new device eeprom data to eeprom-property
        /// </summary>
        /// <param name="baStatus">Received data</param>
        /// <param name="uiAddress">Address of Eeprom in memmory</param>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            // Entries are appended, never replaced, which is why ReadEeprom clears EepromContent
            // before requesting pages; a null array adds nothing. Example: uiAddress 32 with bytes
            // 0x41 and 0x0A adds address 32 with hex "41", text "A", decimal "65", and address 33
            // with hex "A" (no leading zero), a newline as text and decimal "10".
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add
                    (
                      new EepromData
                      {
                          sAddress = (uiAddress + i).ToString(),
                          sValHex = baStatus[i].ToString("X"),
                          sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                          sValDec = baStatus[i].ToString()
                      }
                    );
                }
            }
        }
        /// <summary>
        /// Updates the eeprom data which was written to MCU memmory
        /// </summary>
        /// <param name="bVal">value</param>
        /// <param name="bAddress">eeprom address</param>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // The list position is used as the address, which matches only when the entries run
            // from address 0 with no gaps. An index past the end of the list is ignored.
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData
                      {
                          sAddress = bAddress.ToString(),
                          sValHex = bVal.ToString("X"),
                          sValAscii = Convert.ToChar(bVal).ToString(),
                          sValDec = bVal.ToString()
                      };
            }
        }

        /// <summary>
        /// Imports eeprom-file into eeprom-property (CSV to memmory)
        /// </summary>
        /// <param name="sFileName">File name</param>
        public bool ImportEepromTable(string sFileName)
        {
            // Cleared first, so a failed import leaves an empty table rather than a mix of old and
            // new rows.
            EepromData.EepromContent.Clear();
            this.EepromFile.sFilePath = sFileName;
            // OpenFile(false) is the reading mode here; ExportEepromTable passes true to write.
            if (this.EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // More rows than the device EEPROM holds cannot be written back, so the whole
                // import is refused.
                if (this.EepromFile.uiDataCount > Device_BPEU2510.DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    this.EepromFile.CloseFile();
                    return false;
                }
                for (int i = 0; i < this.EepromFile.uiDataCount; i++)
                {
                    // Convert.ToByte throws for text that is not a number from 0 to 255, and the
                    // catch then drops every row read so far. sValDec keeps the file text as it
                    // is, and WriteEeprom converts it again when sending.
                    try
                    {
                        EepromData.EepromContent.Add
                        (
                          new EepromData
                          {
                              sAddress = this.EepromFile.saAddress[i],
                              sValHex = Convert.ToByte(this.EepromFile.saValue[i]).ToString("X"),
                              sValAscii = Convert.ToChar(Convert.ToByte(this.EepromFile.saValue[i])).ToString(),
                              sValDec =  this.EepromFile.saValue[i]
                          }
                        );
                    }
                    catch
                    {
                        this.EepromData.EepromContent.Clear();
                        this.EepromFile.CloseFile();
                        return false;
                    }
                }
                this.EepromFile.CloseFile();
                return true;
            }
            else
            {
                 this.EepromData.EepromContent.Clear();
                 this.EepromFile.CloseFile();
                return false;
            }
        }

        /// <summary>
        /// Exports eeprom (memmory) to eeprom-file (CSV)
        /// </summary>
        /// <param name="sFileName">File name</param>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    // Each row fills only line columns 0, 5 and 6 with address, hex and decimal
                    // text. The sValAscii text is not exported.
                    for (int i = 0; i < this.EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[i].sValDec;
                        EepromFile.WriteData();
                    }
                    EepromFile.CloseFile();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Updates the calibration data which was received by serial port
        /// </summary>
        /// <param name="uiValue"></param>
        /// <param name="bCalibrPointer"></param>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Pointers 17 and above are ignored. The array is taken, changed and assigned back, so
            // the change goes through the uiaCalibrationConstantsValues setter and not only
            // through an element write.
            if (bCalibrPointer < 17)
            {
                ushort[] uiaCalibrationValues = this.DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibrationValues[bCalibrPointer] = uiValue;
                this.DevReadBackData.uiaCalibrationConstantsValues = uiaCalibrationValues;
            }
        }
        /// <summary>
        /// Starts read values- monitor (tab0) (enables timer)
        /// </summary>
        public bool ReadDeviceData()
        {
            // Nothing is sent and false is returned while the serial link is disabled.
            if (SerialCom_BPEU2510.bSerialComEnabled)
            {
                // Endless mode needs both bReadEndless and a nonzero interval. The immediate
                // ReadAllData call gives the first sample without waiting one interval, and the
                // log file stays open until ReadDeviceDataStop.
                if (bReadEndless && (uiReadInterval > 0))
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();
                    //Add charts logging;
                    ReadAllData();
                }
                else
                {
                    // Single shot: the log is opened, one line is written and the log is closed.
                    // ReadAllData logs before it sends its requests, so that line holds values
                    // received earlier, not the replies to this call.
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ReadAllData();
                    if (bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops read values- monitor (tab0) (disables timer)
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Setting the interval through the property also changes tmrRead.Interval. The timer
            // itself is switched off at its next tick, when tmrRead_Tick copies the now false
            // bReadEndless.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Reads all monitor tab values;
        /// </summary>
        public void ReadAllData()
        {
            // Axis limits are set from the time base and maximum left by earlier calls.
            // UpdateChart then adds the newest point and may raise the maximum for the next call.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            UpdateChart();
            //write to log file
            LogDataToFile();
            // Fifteen channel read requests follow. Replies arrive later through AddRxedEvent and
            // are decoded by ExecuteRxedMessages on later timer ticks, so the values charted and
            // logged on one call are those received since earlier calls.
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);//Vin_max from all inputs
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 11, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 10, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 16, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 13, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 14, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 15, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 4, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 5, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 20, 0);
        }

        /// <summary>
        /// Read Vout. This method returns Vout value. It is useful to evaluate Test Report from special automatic tool. 
        /// Isn't used in normal regime. It is used from out of this function.
        /// </summary>
        /// <returns>Vout as string</returns>
        public string ReadVout()
        {
            // Sends no request. It waits 200 ms on the calling thread and then returns the Vout
            // string that ExecuteRxedMessages last stored.
            Thread.Sleep(200);
            return DevReadBackData.uiVout;
        }

        /// <summary>
        /// Fills LogData array and writes a new line to log file.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the local timestamp, and columns 1 to 12 follow the
                // saMonitorReadBackValues order.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);

                try
                {
                    // Any exception while filling the columns is ignored, and the line is still
                    // written below with whatever was filled.
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].dVal.ToString();
                    }
                }
                catch
                {

                }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// method is used to enable/disable device log into CSV file
        /// </summary>
        /// <param name="bEnable">TRUE - enable log; FALSE - stop log</param>
        /// <param name="path">absolute log file path</param>
        /// <param name="extension">CSV</param>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            //create log file
            if (bEnable)
            {
                LogToFile = new LogFile_BPEU2510(path, extension);

                // Logging is only switched on when ExistFile reports the file. Otherwise
                // bEnableLogToFile keeps its previous value, while LogToFile already holds the new
                // object.
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // The flag is cleared before LogToFile becomes null, so code guarded by
                // bEnableLogToFile stops using the object first.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }


        public void ReadFWrevision()
        {
            SerialCom_BPEU2510.EnableSerialCom(true);
            // The serial link is enabled before the request is sent. sFWrev is emptied so that an
            // old revision does not stay shown until a firmware reply sets it again.
            DevReadBackData.sFWrev = "";
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
        }
        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the local address used by later messages; nothing is sent to the
            // device.
            bDevAddr = bAddress;
        }
        public string GetDeviceInfo()
        {
            // Fixed text, independent of any read-back value.
            string sInfo = Environment.NewLine + "   Input Voltage :    8 - 16 Vdc   " +
                            Environment.NewLine +
                            Environment.NewLine +
                            "   Output Current :                    400A         " +
                            Environment.NewLine +
                            "   Nominal Output Power:               4,8kW " +
                            Environment.NewLine +
                            Environment.NewLine +
                            "   Operational Temperature:            -20...70°C of ambient ";
            return sInfo;      
        }

        #region Control Tab functions
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            // Bit layout: bits 0-1 CAN speed, bits 8-9 input interface, bits 10-12 temperature
            // sensor, bit 15 extended CAN messages; the other bits are not kept. Example: 0x8601
            // gives interface 2, sensor (0x8601 >> 10) & 7 = 1, extended 1 and CAN speed 1.
            uiControlWord = uiControlWordReadBack;
            uiInputInterfaceSelection   = (ushort)((uiControlWord >> 8) & 0x3);
            uiExtendedCANMsgEnabled     = (ushort)((uiControlWord >> 15) & 0x1);
            uiCANBusSpeedSelection      = (ushort)((uiControlWord & 0x3));
            uiTempSensorSelection       = (ushort)((uiControlWord >> 10) & 0x7);
            
            // The combo boxes are set directly, and WPF controls may only be touched from the
            // thread that owns them. Callers must therefore run on that thread.
            ucDeviceTCP.cbTabInfoInputInterface.SelectedIndex   = uiInputInterfaceSelection;
            ucDeviceTCP.cbTabInfoTempSensorSelection.SelectedIndex  = uiTempSensorSelection;
            ucDeviceTCP.cbTabInfoCANBusSpeedSet.SelectedIndex   = uiCANBusSpeedSelection;
            ucDeviceTCP.cbTabInfoExtendedMessages.SelectedIndex = uiExtendedCANMsgEnabled;
        }
        public void CreateControlWord()
        {
            // The inverse of ParseControlWord. Each field is masked to its width before shifting,
            // so an index that is too large loses its high bits, e.g. interface 5 becomes 1.
            // Example: interface 2, extended 1, CAN speed 1 and sensor 1 give 0x200 | 0x8000 | 0x1
            // | 0x400 = 0x8601.
            uiControlWord = (ushort)((uiInputInterfaceSelection & 0x3) << 8);
            uiControlWord |= (ushort)((uiExtendedCANMsgEnabled & 0x1) << 15);
            uiControlWord |= (ushort)(uiCANBusSpeedSelection & 0x3);
            uiControlWord |= (ushort)((uiTempSensorSelection & 0x7) << 10);
        }
        public void WriteSettings(ushort uiCommInterfaceId, ushort uiCommCANSpeedId, ushort uiExtendedCANMsgsSelection, ushort uiTempSensorId)
        {
            uiCANBusSpeedSelection      = uiCommCANSpeedId;
            uiInputInterfaceSelection   = uiCommInterfaceId;
            uiExtendedCANMsgEnabled     = uiExtendedCANMsgsSelection;
            uiTempSensorSelection       = uiTempSensorId;
            CreateControlWord();
            // High byte first: 0x8601 is sent as 0x86, 0x01 to channel 7.
            byte[] baSpeed = new byte[2]
            {
                (byte)(uiControlWord >> 8),
                (byte)(uiControlWord & 255)
            };
            SerialCom_BPEU2510.TxMsg_WriteChnannelVal(bDevAddr, 7, baSpeed, 0);
        }
        public void ReadSettings()
        {
            // Requests channel 7, the same channel WriteSettings writes.
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
        }
        public void ChangeStatusWordBit(byte bBit)
        {
            // Puts the word number in the high byte and the bit within that word in the low byte.
            // For example, bit 21 gives (1 << 8) + 5 = 0x105.
            SerialCom_BPEU2510.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((bBit / 16) << 8) + bBit % 16));
        }
        
        #endregion
        #region EEPROM
        public void ReadEeprom()
        {
            byte[] baTxBuf = new byte[0];
            // Old content is cleared because AddEepromData appends each returned page.
            this.EepromData.EepromContent.Clear();
            // 256 / 32 gives eight requests at offsets 0, 32, ..., 224, each passing 16 as the
            // third argument. The calling thread sleeps 240 ms after each request, about 1.9 s in
            // all.
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES/DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                SerialCom_BPEU2510.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32), 16, this.bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep( 40);
            }
        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baTxBuf = new byte[16];
            // Returns false without sending anything when the table is empty.
            if (this.EepromData.EepromContent.Count > 0)
            {
                Eeprom _eepromData = new Eeprom();
                _eepromData.EepromContent = this.EepromData.EepromContent;
                // Only whole blocks of 16 entries are sent, at offsets 16 * i: 256 entries give 16
                // blocks at 0 to 240, and a final part block of fewer than 16 entries is not sent.
                // The length argument is baTxBuf.Length / 2 = 8.
                for (int i = 0; i < _eepromData.EepromContent.Count / 16; i++)
                {
                    for (int j = 0; j < baTxBuf.Length; j++)
                    {
                        // An exception from Convert.ToByte on sValDec stops the loop, and the
                        // blocks sent before it stay written.
                        baTxBuf[j] = Convert.ToByte(_eepromData.EepromContent[j + 16 * i].sValDec);
                    }
                    // In customer-only mode the flag is forced to true; otherwise the caller's
                    // bDebugCustomerOnly decides.
                    if (this.bCustomerOnly)
                    {
                        SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxBuf.Length / 2), baTxBuf, this.bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxBuf.Length / 2), baTxBuf, bDebugCustomerOnly);
                    }
                    // The calling thread pauses 100 ms after each block.
                    Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }

        public void ClearEeprom()
        {
            byte[] baTxBuf = new byte[16];
            for (int j = 0; j < baTxBuf.Length; j++) baTxBuf[j] = 0xFF;
            
            // Sixteen blocks of sixteen 0xFF bytes cover 256 bytes at offsets 0 to 240, with an 80
            // ms pause after each. The length argument is 16 / 2 = 8, as in WriteEeprom.
            for (int i = 0; i < 16; i++)
            {
                SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxBuf.Length / 2), baTxBuf, this.bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(  40);
            }
        }
        #endregion

        #region Monitor tab additional fuctions
        public void ChartLogInit()
        {

        }

        /// <summary>
        /// Update "string" array of Charts series names.
        /// </summary>
        /// <param name="uiChartIdx">starts from 1 - chart1, chart2, chart3</param>
        /// <param name="iReadbackValueIdx">Index of the read back value shown in the chart</param>
        /// <param name="bSeriesEnabled"></param>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based, so 0 gives index -1 and an IndexOutOfRangeException. Clearing
            // the series also removes the dummy point, and resetting the time base and maximum
            // restarts the chart at x = 0.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // Time step in seconds per call, e.g. an interval of 250 ms gives 0.25. With an
            // interval of 0, every new point gets the same x value.
            double dTemp = this.uiReadInterval/1000.0;
            // Forces a full garbage collection on every call, once per read interval during
            // endless reading.
            System.GC.Collect();
            // A series is skipped unless it is enabled and has a non-negative source. The source
            // index is cast to byte for the array access.
            if (saChartSeries[0].bSeriesEnabled && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dTemp;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal));
                // Series 0 removes its oldest point once the count reaches uiSeriesLength, while
                // series 1 and 2 do so only once it exceeds it. With a length of 40, series 0
                // therefore holds 39 points and the others 40.
                if ((saChartSeries[0].series.Count) >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // The maximum only rises. A reading of 12.3 above the current ceiling sets it to
                // (ushort)13.3 = 13, and it does not fall again until SetChartSeriesSource resets
                // it.
                if(saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dTemp;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal));
                if ((saChartSeries[1].series.Count) > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
                }
            }
            if (saChartSeries[2].bSeriesEnabled && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dTemp;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal));
                if ((saChartSeries[2].series.Count) > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal + 1);
                }
            }

        }

        /// <summary>
        /// When read interval is changed - the chart range needs to be adapted too.
        /// </summary>
        /// <param name="uiChartIdx">starts from 1 - chart1, chart2, chart3</param>
        /// <param name="uiChartRange"></param>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            //10%... (if say 2sec read period now in the series 199.. we are fine if we add 1sec more)
            if (uiReadInterval > 0)
            {
                // Example: a 60 s range at 500 ms reads gives 60000 / 500 = 120 points, plus 10% =
                // 132. The arithmetic is done in int before the cast to ushort. With an interval
                // of 0 the old length is kept.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000 / uiReadInterval) * 110 / 100);
            }
            // len is taken once, so the loop removes exactly len minus the cap of the oldest
            // points, or none when the series is already short enough.
            ushort len =(ushort)saChartSeries[uiChartIdx - 1].series.Count;

            for (int i = 0; i < len - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        #endregion
        #region Calibration Tab
        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // The read request right after the write asks the device for the value it now holds,
            // so that the reply can refresh the calibration table.
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_BPEU2510.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // The same write as WriteCalibrationConst, but with no read-back request.
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstToEeprom()
        {
            // Uses pointer 0xFF with data 0 instead of a constant index.
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        public bool EnableCalibrationMode()
        {
            // Each call toggles the mode and tells the device: pointer 0xFE with a fixed value
            // when switching on, 0 when switching off, then a channel 20 read request, the same
            // channel ReadAllData polls last. The new state is returned.
            this.bCalibrationModeEnabled = !this.bCalibrationModeEnabled;

            if (this.bCalibrationModeEnabled)
            {
                SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 43605);
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 20, 0);
            }
            else if (!this.bCalibrationModeEnabled)
            {
                SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0);
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 20, 0);
            }
            return this.bCalibrationModeEnabled;
        }
        public bool DisableCalibrationMode()
        {
            // Clears only the local flag. Unlike EnableCalibrationMode, it sends nothing to the
            // device.
            this.bCalibrationModeEnabled = false;
            return this.bCalibrationModeEnabled;
        }
        public void ReadAllCalibrationData()
        {
            int i;
            // Sends one read request per calibration slot, with pointers 0 to Length - 1 cast to
            // byte. The replies fill the array through UpdateCalibrationData.
            for (i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_BPEU2510.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }
        #endregion
        #region Call Back Functions



        /// <summary>
        /// Read Monitor timer
        /// Executes when read interval is large than 0
        /// Executed in interval - _uiReadInterval
        /// </summary>
        /// <param name="sender">sender of the message</param>
        /// <param name="e">not used instance of the event EventArgs</param>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Copying bReadEndless into IsEnabled is how a stop takes effect: the first tick after
            // ReadDeviceDataStop disables the timer and reads nothing.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }


        public void Read(ushort uiVoltage)
        {
            // uiRepeat = 1 makes the do-while run exactly once. The voltage alternates: 0x400
            // becomes 200 and any other value becomes 0x400, so Read(5) sends 1024, and the
            // command always carries the save flag.
            uint uiRepeat = 1;

            do
            {
                if (uiVoltage == 0x400)
                    uiVoltage = 200;
                else
                    uiVoltage = 0x400;

                SerialCom_BPEU2510.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, this.bStandByEn,this.bClearErrorsAllConnectedPS,this.bEnable2ndCOM, true);
            } while (--uiRepeat > 0);
        }

        /// <summary>
        /// Add event to the queue
        /// </summary>
        /// <param name="bAddr">Received message device address</param>
        /// <param name="bEvent">Type of message. You can find types "eRxMsgEvents"</param>
        /// <param name="baData">Received message data</param>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Writes at the head slot. If 20 events arrive before ExecuteRxedMessages consumes
            // them, the new event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // The array reference is stored as it is, so the caller must not reuse that buffer
            // before ExecuteRxedMessages has handled the event.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            // The byte index is wrapped by hand below. It must stay below DEV_RX_BUF_SIZE because
            // it indexes the 20-slot array.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }



        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Handles one event per tick. When bRxMsgExecuteThreadEnable is false, the timer stops
            // itself and does not start again on its own.
            if (this.bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();
            }
        }

        public void StopExecuteRxedMessage()
        {
            // Stops both timers. Events already queued stay in the ring until the timer runs
            // again.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        public void ExecuteRxedMessages()
        {
            byte     bChannel    = 0;
            byte     bChannelId  = 0;
            ushort   uiTemp      = 0;
            short    iTemp       = 0;
            double   dTemp;
            byte     bDataType;
            byte     bAddress;

            // Handles at most one event, the one at the tail. An empty ring, where head equals
            // tail, does nothing.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
            // Byte 6 of the raw message is the command or channel code. Codes below
            // COMMAND_WRITE_EEPROM are channel value replies, and higher ones carry EEPROM,
            // calibration, debug status or bootloader data.
            if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < (byte)SerialCom_BPEU2510.eSerialCommand.COMMAND_WRITE_EEPROM)
            {
                bChannel = (byte)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                for (int i = 0; i < (byte)Protocol_BPEU2510.eChannelIdx.eChannelCount; i++)
                {
                    if (bChannel == Protocol_BPEU2510.saChannels[i].bChannel_code)
                    {
                        // The channel code is mapped to its channel id through
                        // Protocol_BPEU2510.saChannels, and the id picks the decoder. A code not
                        // found in the table is dropped, but the tail still advances.
                        bChannelId = Protocol_BPEU2510.saChannels[i].bChannel_id;
                        switch (bChannelId)
                        {
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelVin:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                // Raw counts are divided by the channel's uiUnit, e.g. 1234 with a
                                // unit of 100 becomes 12.34. The result is stored for the chart,
                                // the read-back display and log column 3.
                                dTemp = (double)uiTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelVin].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVin].dVal = dTemp;

                                DevReadBackData.uiVin = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[3].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelVout:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                
                                dTemp = (double)uiTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelVout].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].dVal = dTemp;

                                DevReadBackData.uiVout = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[1].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelIout:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                
                                dTemp = (double)uiTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelIout].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].dVal = dTemp;

                                DevReadBackData.uiIout = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[2].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelVmtr:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                dTemp = (double)uiTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelVmtr].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmtr].dVal = dTemp;

                                DevReadBackData.uiVmtr = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[4].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelTamb:
                                // Temperatures are cast to short first, so a raw 0xFFF6 becomes
                                // -10 before scaling and negative readings keep their sign.
                                iTemp = (short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                
                                dTemp = (double)iTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelTamb].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].dVal = dTemp;

                                DevReadBackData.uiTamb = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[5].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelThs:
                                iTemp = (short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                dTemp = (double)iTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelThs].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eThs].dVal = dTemp;

                                DevReadBackData.uiThs = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[6].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelTint:
                                iTemp = (short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                
                                dTemp = (double)iTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelTint].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTint].dVal = dTemp;

                                DevReadBackData.uiTint = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[8].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelTmtr:
                                iTemp = (short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                
                                dTemp = (double)iTemp / Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChannelTamb].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTmtr].dVal = dTemp;

                                DevReadBackData.uiTmtr = dTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[7].sVal = dTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelVjstc1:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                // Vjstc1 and Vjstc2 are stored as raw counts, with no division by
                                // uiUnit.
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVjstc1].dVal = uiTemp;

                                DevReadBackData.uiVjstc1 = uiTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[9].sVal = uiTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eChannelVjstc2:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVjstc2].dVal = uiTemp;

                                DevReadBackData.uiVjstc2 = uiTemp.ToString();
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[10].sVal = uiTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eControlWord:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                DevReadBackData.uiControlWord = uiTemp;
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[11].sVal = uiTemp.ToString();
                                // Besides storing the word, parsing it updates the four settings
                                // combo boxes.
                                ParseControlWord(uiTemp);
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eShutdownWord:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);

                                DevReadBackData.uiShutdownWord = uiTemp;
                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[12].sVal = uiTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eRevFirmware:
                                uiTemp = (ushort)((((ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]) & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8)));
                                // The firmware text is passed to Bootloader only while its status
                                // is eWaitForReply.
                                DevReadBackData.sFWrev = SerialCom_BPEU2510.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                if (Bootloader != null)
                                {
                                    if (Bootloader.eReplyStatus == Bootloader_BPEU2510.eBldMsgStatus.eWaitForReply)
                                    {
                                        Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev);
                                    }
                                }
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eFanSpeedRpm1:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                DevReadBackData.uiFanSpeedRpm1 = uiTemp.ToString();

                                // Fan speeds are stored unscaled, like Vjstc1 and Vjstc2.
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanRpm1].dVal = uiTemp;

                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[13].sVal = uiTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eFanSpeedRpm2:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                DevReadBackData.uiFanSpeedRpm2 = uiTemp.ToString();

                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanRpm2].dVal = uiTemp;

                                if (bEnableLogToFile)
                                    LogToFile.saFileLogValues[14].sVal = uiTemp.ToString();
                                break;
                            case (byte)Protocol_BPEU2510.eChannelIdx.eErrorIndicator1:
                                uiTemp = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                                // The control, shutdown and error indicator words go only to
                                // DevReadBackData and the log, not to saMonitorReadBackValues, so
                                // they cannot be charted.
                                DevReadBackData.uiErrorIndicator1 = uiTemp;

                                if(bEnableLogToFile)
                                    LogToFile.saFileLogValues[15].sVal = uiTemp.ToString();
                                break;
                        }

                        break;
                    }
                }
            }
            else
            {
                // Here the lookup loop only finds the channel id and breaks out; the switch below
                // runs after the loop.
                bChannel = (byte)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                for (int i = 0; i < (byte)Protocol_BPEU2510.eChannelIdx.eChannelCount; i++)
                {
                    if (bChannel == Protocol_BPEU2510.saChannels[i].bChannel_code)
                    {
                        bChannelId = Protocol_BPEU2510.saChannels[i].bChannel_id;
                        break;
                    }
                }
                switch (bChannelId)
                {
                    case (byte)Protocol_BPEU2510.eChannelIdx.eChannelReadEEPROM:
                        ushort uiRxedEepromAddress;
                        // EEPROM pages and debug data both go through AddEepromData, appending to
                        // the same table at the address the reply carries.
                        byte[] baData = SerialCom_BPEU2510.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType, out uiRxedEepromAddress);
                        AddEepromData(baData, uiRxedEepromAddress);
                        break;
                    case (byte)Protocol_BPEU2510.eChannelIdx.eChannelGetDebug:
                        baData = SerialCom_BPEU2510.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType, out uiRxedEepromAddress);
                        AddEepromData(baData, uiRxedEepromAddress);
                        break;
                    case (byte)Protocol_BPEU2510.eChannelIdx.eChannelReadCalibrationConsts:
                        // bAddress is the calibration pointer taken from the reply.
                        uiTemp = SerialCom_BPEU2510.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType, out bAddress);
                        UpdateCalibrationData(uiTemp, bAddress);
                        break;
                    case (byte)Protocol_BPEU2510.eChannelIdx.eChannelReadDebugStatusWord:
                        DevReadBackData.uiaDebugStatusWords = SerialCom_BPEU2510.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataType);
                        break;
                    case (byte)Protocol_BPEU2510.eChannelIdx.eChannelReplyReadStatus:
                        if (Bootloader != null)
                        {
                            // During broadcast writes, replies are not passed to Bootloader.
                            if (!bBroadCastEnabled)
                            {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            else
                            {
                                //DO NOTHING - NO EFFECT FROM BRAODCAST WRITE
                            }
                        }
                        break;
                }
            }
            // The tail moves on for every event that reaches this point, matched or not, and wraps
            // at DEV_RX_BUF_SIZE like the head.
            bDeviceRxMsgEventsBufTail++;
            if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;

        }
        }

       
        /// <summary>
        /// DoEvents for changing read data
        /// </summary>
        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Stop all threads for this device;
        /// </summary>
        public override void StopCommunication()
        {
            // A running endless read is stopped first, and ucDeviceTCP.ReadBackEnable is called.
            // After that the static serial link and its read and write thread flags are turned
            // off.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_BPEU2510.EnableSerialCom(false);
            SerialCom_BPEU2510.bReadThreadEnable = false;
            SerialCom_BPEU2510.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // The same serial shutdown as StopCommunication, but bReadEndless and tmrRead are left
            // as they are. Closing the log is wrapped, so an exception there does not leave Close.
            SerialCom_BPEU2510.EnableSerialCom(false);
            SerialCom_BPEU2510.bReadThreadEnable = false;
            SerialCom_BPEU2510.bWriteThreadEnable = false;
            try
            {
                if (this.bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch
            {
            }
        }

        public override void EnableCommunication()
        {
            // The serial link is enabled before the base class runs its own part.
            SerialCom_BPEU2510.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// <summary>
        /// Updates Combobox items -> read interval values
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort uiCounter = 0;

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;
            
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval  .Items.Clear();

            // uiCounter is incremented twice, so the monitor box starts with "once", the debug box
            // with "250", and the loops below start at index 2.
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiCounter++]);
            ucDeviceTCP.cbTabDebugReadInterval  .Items.Add(sReadIntervals[uiCounter++]);

            // Faster links offer shorter intervals. Above 200000 baud every interval from index 2
            // is added, above 100000 only those of 500 ms and more (with the current list the same
            // set), above 1000 only 2000 and 5000, and otherwise only the first entries. Example:
            // 115200 baud gives monitor entries once, 500, 1000, 2000 and 5000.
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiCounter; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval  .Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiCounter; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval  .Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = uiCounter; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval  .Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Only the monitor box gets a selection here, and index 0 is "once".
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
        #endregion
        #endregion


    }
}
