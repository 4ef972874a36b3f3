/*
 * Drives one addressed power device over the static SerialCom_BPEU2509 link and mirrors its state
 * into a ucDevice_MELVIVEX control. Requests go out at once, while replies come in through
 * AddRxedEvent into a 20-slot ring. A 10 ms DispatcherTimer drains that ring one entry per tick in
 * ExecuteRxedMessages, which scales channel values into DevReadBackData, saMonitorReadBackValues
 * and the log columns, and pushes decoded configuration into the control. A second timer, tmrRead,
 * repeats ReadAllData while endless reading is on. Settings, configuration, EEPROM and calibration
 * data each use a write request and a read request on one channel number, and the reply is decoded
 * when the ring entry is processed.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

using GardeRex_API;

namespace JalraRen.MELVIVEX
{
    /// <summary>
    /// Holds the per-device state, the two timers and the receive ring. It needs a
    /// ucDevice_MELVIVEX, because most methods write straight into that control's combo boxes and
    /// text boxes.
    /// </summary>
    public class Device_BPEU2509 : Device_Template
    {
        /// <summary>
        /// Paired constants meant as values for bCustomerOnly, which WriteEeprom, ReadEeprom and
        /// ClearEeprom pass on to the EEPROM messages.
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        private bool _bCustomerOnly;

        /// <summary>
        /// Size of the receive event ring. One slot always stays empty to tell a full ring from an
        /// empty one, so at most 19 events can wait at a time.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Whole EEPROM size. ImportEepromTable rejects files with more entries than this, and
        /// ReadEeprom divides it into 8 requests of 32 addresses each.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Optional. ExecuteRxedMessages forwards bootloader replies and firmware revisions to it
        /// only when it is not null.
        /// </summary>
        public Bootloader_BPEU2509 Bootloader;
        /// <summary>
        /// While true, tmrRead keeps itself enabled and calls ReadAllData on every tick.
        /// </summary>
        private bool _bReadEndless = false;
        private ushort _uiReadInterval = 0;
        private bool _bLockThread = true;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        private bool _bDisableFan = false;
        private bool _bOutputEnabled = false;
        private bool _bReverseDirection = false;
        private byte _bPwmDuty = 0;
        public bool _bEnableLogToFile = false;
        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// Sized by the receive constant, although it is typed for outgoing messages.
        /// </summary>
        public Protocol_BPEU2509.RxMessage[] saTxMessageBuf = new Protocol_BPEU2509.RxMessage[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Consumer index of the event ring, advanced only by ExecuteRxedMessages. When it equals
        /// the head, the ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Producer index, advanced only by AddRxedEvent. It wraps from 19 back to 0.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;
        /// <summary>
        /// Ring storage. Each slot keeps the reference to the byte array handed to AddRxedEvent, so
        /// a caller that reuses that array changes the queued data too.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];        // Event Buffer for Channel Messages
        public System.Threading.Thread RxMsgExecuteThread = null;

        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        public ushort uiReadInterval        //this value must be 0 to 65535, 0 means won't read channel value repeated
        {
            get { return _uiReadInterval; }
            // Also retimes tmrRead. For example, 2500 becomes 2 s plus 500 ms, and 0 gives a zero
            // interval. ReadDeviceDataStop uses 0 to mark reading as stopped.
            set 
            { 
                _uiReadInterval = value;
                // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so
                // the value is split into whole seconds and the rest in ms.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }
        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }
        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }
        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }
        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }
        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set { _bOVPEn = value; }
        }
        public bool bDisableFan
        {
            get { return _bDisableFan; }
            set { _bDisableFan = value; }
        }
        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }
        /// <summary>
        /// When true, WriteEeprom ignores its own argument and always sends this flag with each
        /// block.
        /// </summary>
        public bool bCustomerOnly           // define functions only available for customers
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        public LogFile_MELVIVEX LogToFile = new LogFile_MELVIVEX();
        public EepromFile_MELVIVEX EepromFile = new EepromFile_MELVIVEX();

        /// <summary>
        /// Index 0 must stay "once": UpdateReadInterval adds it to the lists unparsed and converts
        /// every later entry to a number of milliseconds.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", }; //unit: ms
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] sCommunicationIterface = { "Quick", "CAN (Service Only)", "USB (Service Only)", };
        public string[] sCommunicationCANSpeed = { "125", "250", "500", };
        /// <summary>
        /// Not the list that WriteConfig uses for the temperature sensor; WriteConfig maps against
        /// sConfTempSensor.
        /// </summary>
        public string[] sTempSensorList = { "NC", "PT1000", "KTY83/122", "KTY84/130", "KTY84/150", "NA", "NA", "Not Present"};
        public string[] sExtendedMessagesModeList = { "Disabled", "Enabled" };
        /// <summary>
        /// "No Change" is the first entry here and in the three ramp lists below. It yields 0xFF
        /// because the number conversion fails, not through a list lookup.
        /// </summary>
        public string[] sConfTimeoutAlarm = { "No Change", "50", "100", "150", "200", "250", "300", "350", "400", "450", "500", "550", "600", "650", "700", "750", "800", "850", "900", "950", "1000" };
        /// <summary>
        /// Entries use a comma as the decimal mark. WriteConfig turns typed dots into commas before
        /// parsing.
        /// </summary>
        public string[] sConfAccelerationTime = { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        public string[] sConfDecelerationTime = { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        public string[] sConfStopInversionTime = { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        /// <summary>
        /// Position in this list is the byte sent by WriteConfig. The last entry, "No Change",
        /// sends 0xFF instead of its index.
        /// </summary>
        public string[] sConfTempSensor = { "Not present", "N.C.", "KTY83", "KTY84", "PT1000", "No Change" };
        /// <summary>
        /// The index of the frequency goes into the high nibble of config byte 7. The last entry,
        /// "No Change", becomes nibble 0xF.
        /// </summary>
        public string[] sConfPwmLineFreq = { "200", "250", "300", "350", "400", "480", "No Change" };

        /// <summary>
        /// For these three lists, WriteConfig2 sends the index of the chosen text and 0xFF for the
        /// last entry.
        /// </summary>
        public string[] sConf2EnableStatorMissingError = { "Disabled", "Enabled", "No Change" };
        public string[] sConf2LogicVoltageSourceSelection = { "Mainpower busbar", "External Aux V+", "No Change" };
        public string[] sConf2JoystickEnableInputBehaviour = { "Push button", "N.O. dry contact", "No Change" };

        /// <summary>
        /// Replaced by reference with the array passed to ParseConfigData or ParseConfigData2, so
        /// it holds whichever of the two replies came last.
        /// </summary>
        public byte[] baConfigData= { 0, 0, 0, 0, 0, 0, 0, 0 };
        
        /// <summary>
        /// Registered in DeviceInitialize but left disabled. ReadDeviceData enables it, and each
        /// tick turns it off again once bReadEndless is false.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();         // Timer for cyclical sending of data requests
        /// <summary>
        /// Polls the receive ring. Each tick handles at most one event, so no more than about 100
        /// replies per second are processed.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();  // Timer for executing rxed datagram

        /// <summary>
        /// A value type. The code changes fields through saChartSeries[i].field, which edits the
        /// array element in place. Copying an element into a local first would change only the
        /// copy.
        /// </summary>
        public struct ChartSeries          // structure for each data series available in charts
        {
            /// <summary>
            /// Points are (elapsed seconds, value) pairs. DeviceInitialize seeds each series with a
            /// (-1, -1) point, which SetChartSeriesSource clears.
            /// </summary>
            public ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues, as listed in eReadbackValueIdx. UpdateChart
            /// skips the series while it is negative.
            /// </summary>
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Elapsed time in seconds as a double; UpdateChart advances it by the read interval on
            /// each call.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling passed to the chart axes. It only grows until SetChartSeriesSource
            /// resets it to 0.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Maximum point count, set by SetSeriesLength from the chart range and read interval.
            /// </summary>
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }
        public ChartSeries[] saChartSeries = new ChartSeries[3] {new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
                                                                new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
                                                                new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false)};
        /// <summary>
        /// Bound readback values. ExecuteRxedMessages fills it as replies are processed, and
        /// ReadVout returns from it.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();        // variable to store readback

        public Eeprom EepromData = new Eeprom();

        public struct MonitorReadBackValue
        {
            public String sValName;
            public double dVal;
            public ushort uiChartIdx; //possible values 1..3, assigns the value to given chart
            public bool bShowInChart; //assigns the value to select in open chart  

            public MonitorReadBackValue(String _sValName, double _dVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                dVal = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }

        /// <summary>
        /// Element order must match eReadbackValueIdx. ExecuteRxedMessages writes dVal by these
        /// positions, and LogDataToFile writes them to columns 1 to 12 in this order.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[12] {new MonitorReadBackValue("Vout", 0, 0, false),
                                                                                              new MonitorReadBackValue("Iout", 0, 0, false),
                                                                                              new MonitorReadBackValue("Vin", 0, 0, false),
                                                                                              new MonitorReadBackValue("Vmtr", 0, 0, false),
                                                                                              new MonitorReadBackValue("Tamb", 0, 0, false),
                                                                                              new MonitorReadBackValue("Ths", 0, 0, false),
                                                                                              new MonitorReadBackValue("Tmtr", 0, 0, false),
                                                                                              new MonitorReadBackValue("Tint", 0, 0, false),
                                                                                              new MonitorReadBackValue("Vjstc1", 0, 0, false),
                                                                                              new MonitorReadBackValue("Vjstc2", 0, 0, false),
                                                                                              new MonitorReadBackValue("FanSpeed1", 0, 0, false),
                                                                                              new MonitorReadBackValue("FanSpeed2", 0, 0, false)};

        /// <summary>
        /// An enum value such as eTamb (4) is the array position used by UpdateChart through
        /// iSeriesSourceValIdx.
        /// </summary>
        public enum eReadbackValueIdx : int     // names of available values to display / monitor, index from enum corresponds to the index of monitor values in MonitorReadBackValue []
        {
            eVout = 0, eIout, eVin, eVmtr, eTamb, eThs, eTmtr, eTint, eVjstc1, eVjstc2, eFanRpm1, eFanRpm2 
        }
        private ucDevice_MELVIVEX ucDeviceBPEU;
        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;

        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        public ushort uiInputInterfaceSelection = 0;
        public ushort uiExtendedCANMsgEnabled = 0;
        public ushort uiCANBusSpeedSelection = 0;
        /// <summary>
        /// Packed settings word: interface selection in bits 8–9, extended CAN messages in bit 15,
        /// CAN bus speed in bits 0–1.
        /// </summary>
        private ushort uiControlWord = 0;



        /// <summary>
        /// Uses the given control, or a new default one if null. DeviceInitialize runs before the
        /// control is stored and does not touch it.
        /// </summary>
        public Device_BPEU2509(ucDevice_MELVIVEX ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_MELVIVEX();
            ucDeviceBPEU = (ucDevice_MELVIVEX)ucDevice;
        }

        /// <summary>
        /// Creates its own control, handing it this device, its name, ID and address.
        /// </summary>
        public Device_BPEU2509(String sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_MELVIVEX(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceBPEU = (ucDevice_MELVIVEX)ucDevice;
        }

        public enum eRxMsgEvents : int      // enum for each used rxed message event
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,

            /// <summary>
            /// Keeps its position as the count of event kinds, so new kinds go before it.
            /// </summary>
            eEvtRxMsgEventCount, // !!! must be the last one
        }
        /// <summary>
        /// One queued reply. ExecuteRxedMessages reads byte 6 of baData as the channel code, so
        /// every queued array needs at least 7 bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;    // address of the device which message belongs to
            public byte bEventID;       // event ID of a message
            public byte[] baData;       // rxed data related to event, size or format of this data depends on event
        }
        /// <summary>
        /// Sets up both timers and the chart seeds. It runs from each constructor before the
        /// control is attached.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            // timer initialization for automatic sending of data requests
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the handler registered but stopped until
            // ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            // timer initialization for executing rxed datagram
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest; // high priority so as not to lost any rx-ed message because of GUI drawing

            // Goes through the setter, so tmrRead's interval becomes 1 s, replacing the one set
            // just above.
            uiReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0; //init values
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // A placeholder point so the chart has data before any reading. SetChartSeriesSource
            // clears it.
            saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1)); // empty series with no values
            saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
        }

        public override void SelectTab(byte bIdx)
        {
            // Also records the index in the base class's bLastSelectedTab.
            ucDeviceBPEU.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceBPEU.GetSelectedTab();
        }
        /// <summary>
        /// Accepts a duty of 0 to 100. Anything above returns false without sending or storing. The
        /// current output state is sent unchanged along with the duty.
        /// </summary>
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {
            if (uiDuty <= 100)
            {
                _bPwmDuty = (byte)uiDuty;
                _bReverseDirection = bReverseDir;
                SerialCom_BPEU2509.TxMsg_SetPwmDuty(bDevAddr, uiDuty, _bReverseDirection, _bOutputEnabled);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Toggles the output on each accepted call: the first call enables it, the next disables
        /// it. The new state is returned through bOutputEn. An out-of-range duty leaves the state
        /// unchanged and sends nothing.
        /// </summary>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            if (uiDuty <= 100)
            {
                _bPwmDuty = (byte)uiDuty;
                _bReverseDirection = bReverseDir;
                _bOutputEnabled = !_bOutputEnabled;
                bOutputEn = _bOutputEnabled;
                SerialCom_BPEU2509.TxMsg_SetPwmDuty(bDevAddr, uiDuty, _bReverseDirection, _bOutputEnabled);
                return true;
            }
            else
            {
                bOutputEn = _bOutputEnabled;
                return false;
            }
        }
        public bool setDebugWord(byte bDebugWord)
        {
            SerialCom_BPEU2509.TxMsg_SetDebugWord(bDevAddr, bDebugWord);
            return true;
        }
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Passes the SAVE_VOUT_TO_EEPROM constant in the third slot and the caller's
            // bSaveToEeprom in the last, together with the clear-errors and second-COM flags.
            SerialCom_BPEU2509.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, SAVE_VOUT_TO_EEPROM, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }
        /// <summary>
        /// Only reports the stored flag; no message is sent.
        /// </summary>
        public bool DisableFan()
        {
            return _bDisableFan;
        }
        public bool SetFanSpeed(ushort uiDuty)
        {
            byte[] data = new byte[2];
            // Example: 55 % becomes 550, split MSB first into data[0] = 0x02 and data[1] = 0x26.
            // The method returns true either way.
            uiDuty *= 10; // scale from 0..100% to 0..1000 range
            data[0] = (byte)(uiDuty >> 8); //MSB first
            data[1] = (byte)(uiDuty & 0xFF);
            return true;
        }
        /// <summary>
        /// Appends one table row per byte, starting at uiAddress. For example, byte 65 at address
        /// 16 gives address "16", hex "41", ASCII "A", decimal "65". Hex has no padding, so 10
        /// shows as "A". A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData() { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = (Convert.ToChar(baStatus[i])).ToString(), sValDec = baStatus[i].ToString() });
                }
            }
        }
        /// <summary>
        /// The row index is taken to be the address, so this only works while rows sit at their own
        /// address. Addresses beyond the current row count are ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData() { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = (Convert.ToChar(bVal)).ToString(), sValDec = bVal.ToString() };
            }
        }
        /// <summary>
        /// Clears the table first, so any failure leaves it empty. Each value is parsed as a
        /// decimal byte, 0 to 255. Text that is not a number or is out of range clears everything
        /// and returns false.
        /// </summary>
        public bool ImportEepromTable(String sFileName) // import whole eeprom from file
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        // The address and decimal text are kept exactly as they appear in the
                        // file; only the hex and ASCII columns are rebuilt from the parsed byte.
                        EepromData.EepromContent.Add(new EepromData() { sAddress = EepromFile.saAddress[i], sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), sValAscii = (Convert.ToChar(Convert.ToByte(EepromFile.saValue[i]))).ToString(), sValDec = EepromFile.saValue[i] });
                    }
                    catch
                    {
                        EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return false;
                    }
                }
                EepromFile.CloseFile();
                return true;
            }
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
        /// <summary>
        /// Writes one line per table row after the header. Only columns 0, 5 and 6 (address, hex,
        /// decimal) are filled here. Any exception while writing returns false.
        /// </summary>
        public bool ExportEepromTable(String sFileName) // export whole eeprom into file
        {
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[i].sValDec;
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
        /// Returns false and sends nothing while serial communication is off. Endless mode needs
        /// both bReadEndless and a non-zero interval; it starts the timer and does the first read
        /// at once. Otherwise a single read happens, with the log file opened and closed around it.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_BPEU2509.bSerialComEnabled)
            {
                if (bReadEndless && uiReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();
                    ReadAllData();

                }
                else
                {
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
        /// Clears the flags without stopping the timer; its next tick sees bReadEndless false and
        /// disables itself. The interval goes to 0 through the setter.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }
        /// <summary>
        /// Charts and the log are refreshed first from values already received, and the requests
        /// follow. What they show therefore comes from the previous pass, since replies arrive
        /// later through the event ring.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceBPEU.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceBPEU.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceBPEU.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();

            // The channel numbers requested here also appear as channel cases in
            // ExecuteRxedMessages, where the replies are decoded.
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);
            

            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 13, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 14, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 18, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 15, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 16, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 17, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 4, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 5, 0);
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 22, 0);
        }

        public string ReadVout()
        {
            // Sends nothing. It returns the cached DevReadBackData.uiVout after a fixed 200 ms
            // pause.
            Thread.Sleep(200);
            return DevReadBackData.uiVout;
        }

        /// <summary>
        /// Column 0 is the current time and columns 1 to 12 are the monitor values in
        /// eReadbackValueIdx order. An exception while filling is swallowed, and the row is still
        /// written with whatever the columns already held.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);
                try
                {
                    for (int y = 0; y < saMonitorReadBackValues.Length; y++)
                    {
                        LogToFile.saLogFileData[y + 1] = saMonitorReadBackValues[y].dVal.ToString();
                    }
                }
                catch
                {
                }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enabling creates a new log object, but writes the header and sets the flag only if
        /// ExistFile(path) returns true. Disabling closes the file and drops the object; later log
        /// writes are guarded by the flag.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_MELVIVEX(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    _bEnableLogToFile = true;
                }
            }
            else
            {
                _bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }
        /// <summary>
        /// Turns the link on, then asks for channel 6. The text is cleared first, and case 6 in
        /// ExecuteRxedMessages fills it when the reply is processed.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_BPEU2509.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
        }
        /// <summary>
        /// Every later request uses this address.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }
        public String GetDeviceInfo()
        {
            return System.Environment.NewLine + "   Input Voltage :    8 - 32 Vdc   " + System.Environment.NewLine +
                                                System.Environment.NewLine + "   Output Current :                    800A         " + System.Environment.NewLine +
                                                "   Nominal Output Power:               20kW " + System.Environment.NewLine +
                                                System.Environment.NewLine + "   Operational Temperature:            -20...70°C of ambient ";
        }
        /// <summary>
        /// Example: 0x8102 gives interface 1, extended CAN 1 and bus speed 2. Only interface and
        /// speed are shown in the control's combo boxes.
        /// </summary>
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            uiControlWord = uiControlWordReadBack;
            uiInputInterfaceSelection = (ushort)((uiControlWord >> 8) & 0x3);
            uiExtendedCANMsgEnabled = (ushort)((uiControlWord >> 15) & 0x1);
            uiCANBusSpeedSelection = (ushort)(uiControlWord & 0x3);
            ucDeviceBPEU.cbTabInfoInputInterface.SelectedIndex = uiInputInterfaceSelection;
            ucDeviceBPEU.cbTabInfoCANBusSpeedSet.SelectedIndex = uiCANBusSpeedSelection;
        }
        /// <summary>
        /// Byte layout: [0]×50 timeout, [1]–[3]×0.1 ramp and inversion times, [4] sensor index, [5]
        /// and [6] raw, [7] high nibble frequency index and low nibble duty/10. Example: [7] = 0x35
        /// selects "350" and shows duty 50. Decimals follow the current culture.
        /// </summary>
        public void ParseConfigData(byte[] baData)
        {
            baConfigData = baData;
            ucDeviceBPEU.tbtabInfoConfTimoutAlarm.Text = (baConfigData[0] * 50).ToString();
            ucDeviceBPEU.tbtabInfoConfAccelerationRamp.Text = (baConfigData[1] * 0.1).ToString();
            ucDeviceBPEU.tbtabInfoConfDecelrationRamp.Text = (baConfigData[2] * 0.1).ToString();
            ucDeviceBPEU.tbtabInfoConfStopInversionTime.Text = (baConfigData[3] * 0.1).ToString();
            ucDeviceBPEU.cbTabInfoConfTempSensor.SelectedIndex = baConfigData[4];
            ucDeviceBPEU.tbtabInfoConfMaxMotorTemp.Text = (baConfigData[5]).ToString();
            ucDeviceBPEU.tbtabInfoConfJoystickTimeout.Text = (baConfigData[6]).ToString();
            ucDeviceBPEU.cbTabInfoConfPwmLineFreq.SelectedIndex = baConfigData[7] >> 4;
            ucDeviceBPEU.tbtabInfoConfPwmLineDuty.Text = ((baConfigData[7] & 0xF) * 10).ToString();
        }
        /// <summary>
        /// Bytes 0–2 are combo box indexes, byte 3 is shown as is, and bytes 4–6 are scaled by
        /// 0.02. For example, 225 shows as 4.5.
        /// </summary>
        public void ParseConfigData2(byte[] baData)
        {
            baConfigData = baData;
            ucDeviceBPEU.cbTabEepromEnableStatorVoltage.SelectedIndex = baConfigData[0];
            ucDeviceBPEU.cbTabEepromLogicVoltageSourceSelection.SelectedIndex = baConfigData[1];
            ucDeviceBPEU.cbTabEepromJoystickEnableInputBehaviour.SelectedIndex = baConfigData[2];
            ucDeviceBPEU.tbtabEepromMaximumPermissableRate.Text = (baConfigData[3] * 1).ToString();
            ucDeviceBPEU.tbtabEepromMinimumJoystickInputVoltage.Text = (baConfigData[4] * 0.02).ToString();
            ucDeviceBPEU.tbtabEepromDeadBandVoltage.Text = (baConfigData[5] * 0.02).ToString();
            ucDeviceBPEU.tbtabEepromMaximumJoystickInputVoltage.Text = (baConfigData[6] * 0.02).ToString();
        }

        /// <summary>
        /// Inverse of ParseControlWord. Bits outside each mask are dropped and all other bits end
        /// up 0. Interface 1, extended 1 and speed 2 give 0x8102.
        /// </summary>
        public void CreateControlWord()
        {
            uiControlWord = (ushort)((uiInputInterfaceSelection & 0x3) << 8); // control word - communication source (lineseltrend)
            uiControlWord |= (ushort)((uiExtendedCANMsgEnabled & 0x1) << 15);
            uiControlWord |= (ushort)((uiCANBusSpeedSelection & 0x3)); // communication bus speed
        }
        /// <summary>
        /// Stores the three selections, packs them, and writes the word MSB first to channel 7.
        /// ReadSettings reads it back, and case 7 decodes the reply through ParseControlWord.
        /// </summary>
        public void WriteSettings(ushort uiCommInterfaceId, ushort uiCommCANSpeedId, ushort uiExtendedCANMsgsSelection)  // write settings to parametrization memory 
        {
            uiCANBusSpeedSelection = uiCommCANSpeedId;
            uiInputInterfaceSelection = uiCommInterfaceId;
            uiExtendedCANMsgEnabled = uiExtendedCANMsgsSelection;

            CreateControlWord();
            byte[] baData = new byte[2];
            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xFF);
            SerialCom_BPEU2509.TxMsg_WriteChnannelVal(bDevAddr, 7, baData, 0x00);
        }
        /// <summary>
        /// Builds the 8 bytes that ParseConfigData decodes and writes them to channel 10. A field
        /// that cannot be converted, including any "No Change" choice, is sent as 0xFF, or as
        /// nibble 0xF inside byte 7. saConf needs at least 9 entries, and entries 1 to 3 are
        /// rewritten in place.
        /// </summary>
        public void WriteConfig(string[] saConf)  // write settings to parametrization memory 
        {
            byte[] data = new byte[8];
            // Truncating division: 1000 gives 20, and 120 gives 2, which reads back as 100.
            try { data[0] = (byte)(Convert.ToUInt16(saConf[0]) / 50); }
            catch { data[0] = 0xFF; }
            if (saConf[1].Contains("."))
            {
                saConf[1] = saConf[1].Replace(".", ",");
            }
            // Rounding is needed because the division is inexact. 0.3 / 0.1 is 2.9999999999999996,
            // which a bare cast would cut to 2; rounding gives 3.
            try { data[1] = (byte)Math.Round(Convert.ToDouble(saConf[1]) / 0.1, 1); }            
            catch { data[1] = 0xFF; }
            if (saConf[2].Contains("."))
            {
                saConf[2] = saConf[2].Replace(".", ",");
            }
            try { data[2] = (byte)Math.Round(Convert.ToDouble(saConf[2]) / 0.1); }
            catch { data[2] = 0xFF; }
            if (saConf[3].Contains("."))
            {
                saConf[3] = saConf[3].Replace(".", ",");
            }
            try { data[3] = (byte)Math.Round(Convert.ToDouble(saConf[3]) / 0.1); }
            catch { data[3] = 0xFF; }
            if (saConf[4] != sConfTempSensor[sConfTempSensor.Length - 1])
            {
                // Each mismatch sets 0xFF and a match overwrites it and stops, so text not found
                // in the list ends as 0xFF.
                for (int i = 0; i < sConfTempSensor.Length; i++)
                {
                    if (saConf[4] == sConfTempSensor[i])
                    {
                        data[4] = (byte)i;
                        break;
                    }
                    else
                    {
                        data[4] = 0xFF;
                    }
                }
            }
            else { data[4] = 0xFF; }
            // Parsed as decimal 0 to 255. Anything else, such as "No Change" or "300", becomes
            // 0xFF.
            try { data[5] = Convert.ToByte(saConf[5]); }
            catch { data[5] = 0xFF; }
            try { data[6] = Convert.ToByte(saConf[6]); }
            catch { data[6] = 0xFF; }
            if (saConf[7] != sConfPwmLineFreq[sConfPwmLineFreq.Length - 1])
            {
                for (int i = 0; i < sConfPwmLineFreq.Length; i++)
                {
                    if (saConf[7] == sConfPwmLineFreq[i])
                    {
                        data[7] = (byte)i;
                        break;
                    }
                    else
                    {
                        data[7] = 0x0F;
                    }
                }
            }
            else { data[7] = 0x0F; }
            // Moves the frequency index into the high nibble. "350" is index 3 and becomes 0x30,
            // and "No Change" becomes 0xF0.
            data[7] = (byte)(data[7] << 4);
            // Duty/10 fills the low nibble. "50" gives 5, so 0x30 becomes 0x35. A failed
            // conversion sets the nibble to 0xF.
            try { data[7] = (byte)(data[7] | ((byte)(Convert.ToByte(saConf[8]) / 10))); }
            catch { data[7] = (byte)(data[7] | 0x0F); }
            SerialCom_BPEU2509.TxMsg_WriteChnannelVal(bDevAddr, 10, data, 0x00);

            
        }
        public void ReadConfig()  // read settings from parametrization memory 
        {
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 10, 0x00);
        }
        /// <summary>
        /// Builds the fields that ParseConfigData2 decodes and writes them to channel 11. Byte 7
        /// stays 0. Entries 4 to 6 of saConf are rewritten in place when they contain dots.
        /// </summary>
        public void WriteConfig2(string[] saConf)  // write settings to parametrization memory 
        {
            byte[] data = new byte[8];
            if (saConf[0] != sConf2EnableStatorMissingError[sConf2EnableStatorMissingError.Length - 1])
            {
                for (int i = 0; i < sConf2EnableStatorMissingError.Length; i++)
                {
                    if (saConf[0] == sConf2EnableStatorMissingError[i])
                    {
                        data[0] = (byte)i;
                        break;
                    }
                    else
                    {
                        data[0] = 0xFF;
                    }
                }
            }
            else { data[0] = 0xFF; }
            if (saConf[1] != sConf2LogicVoltageSourceSelection[sConf2LogicVoltageSourceSelection.Length - 1])
            {
                for (int i = 0; i < sConf2LogicVoltageSourceSelection.Length; i++)
                {
                    if (saConf[1] == sConf2LogicVoltageSourceSelection[i])
                    {
                        data[1] = (byte)i;
                        break;
                    }
                    else
                    {
                        data[1] = 0xFF;
                    }
                }
            }
            else { data[1] = 0xFF; }
            if (saConf[2] != sConf2JoystickEnableInputBehaviour[sConf2JoystickEnableInputBehaviour.Length - 1])
            {
                for (int i = 0; i < sConf2JoystickEnableInputBehaviour.Length; i++)
                {
                    if (saConf[2] == sConf2JoystickEnableInputBehaviour[i])
                    {
                        data[2] = (byte)i;
                        break;
                    }
                    else
                    {
                        data[2] = 0xFF;
                    }
                }
            }
            else { data[2] = 0xFF; }
            // Converted as a 16-bit value and then cut to its low byte, so 300 is sent as 44. Text
            // that does not convert sends 0xFF.
            try { data[3] = (byte)(Convert.ToUInt16(saConf[3]) / 1); }
            catch { data[3] = 0xFF; }
            if (saConf[4].Contains("."))
            {
                saConf[4] = saConf[4].Replace(".", ",");
            }
            // 0.02 steps: "4,5" gives 225 after rounding. Rounding protects against inexact
            // quotients such as 0.06 / 0.02.
            try { data[4] = (byte)Math.Round(Convert.ToDouble(saConf[4]) / 0.02, 1); }
            catch { data[4] = 0xFF; }
            if (saConf[5].Contains("."))
            {
                saConf[5] = saConf[5].Replace(".", ",");
            }
            try { data[5] = (byte)Math.Round(Convert.ToDouble(saConf[5]) / 0.02); }
            catch { data[5] = 0xFF; }
            if (saConf[6].Contains("."))
            {
                saConf[6] = saConf[6].Replace(".", ",");
            }
            try { data[6] = (byte)Math.Round(Convert.ToDouble(saConf[6]) / 0.02); }
            catch { data[6] = 0xFF; }

            SerialCom_BPEU2509.TxMsg_WriteChnannelVal(bDevAddr, 11, data, 0x00);
        }
        public void ReadConfig2()  // read settings from parametrization memory 
        {
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 11, 0x00);
        }
        public void ReadSettings()  // read settings from parametrization memory 
        {
            SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
        }
        /// <summary>
        /// Splits a bit number into a high byte bBit/16 and a low byte bBit%16. For example, bit 35
        /// becomes 0x0203.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_BPEU2509.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)((bBit / 16) << 8) + (ushort)(bBit % 16)));
        }
        /// <summary>
        /// Clears the table so that replies, appended by AddEepromData as they are processed,
        /// rebuild it. Requests start at 0, 32, … 224, each sent with the length argument 16. The
        /// thread blocks 240 ms after each request.
        /// </summary>
        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();
            for (int x = 0; x < (DEV_EEPROM_LENGTH_IN_BYTES / 32); x++)
            {
                SerialCom_BPEU2509.TxMsg_ReadEepromData(bDevAddr, (byte)(x * 32), 16, bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }
        /// <summary>
        /// Sends the table in 16-row blocks to address 16·x, with length argument 8. Only whole
        /// blocks are sent: 40 rows send 2 blocks and leave the last 8 rows out. A row whose
        /// decimal text is not a byte throws out of this method. Returns false on an empty table.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baTextValHex = new byte[16];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromDataX = new Eeprom();
                // Shares the same collection rather than copying it, so rows changed during the
                // loop are what gets sent.
                EepromDataX.EepromContent = EepromData.EepromContent;
                for (int x = 0; x < EepromDataX.EepromContent.Count / 16; x++)
                {
                    for (int i = 0; i < baTextValHex.Length; i++)
                        baTextValHex[i] = Convert.ToByte(EepromDataX.EepromContent[i + (16 * x)].sValDec);
                    if (bCustomerOnly)
                        SerialCom_BPEU2509.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baTextValHex.Length / 2), baTextValHex, bCustomerOnly);
                    else
                        SerialCom_BPEU2509.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baTextValHex.Length / 2), baTextValHex, bDebugCustomerOnly);
                    Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends 16 blocks of 16 bytes set to 0xFF, at addresses 0 to 240, covering all 256 bytes.
        /// The thread pauses 80 ms per block.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baTextValHex = new byte[16];

            for (int i = 0; i < baTextValHex.Length; i++)
                baTextValHex[i] = 0xff;
            for (int x = 0; x < (32 / 2); x++)
            {
                SerialCom_BPEU2509.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baTextValHex.Length / 2), baTextValHex, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx is 1 to 3; any other value is outside saChartSeries and throws. Resetting
        /// time, points and ceiling starts the chart from zero with the new source.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled) // associates one of available chart with given value (see eReadbackValueIdx) 
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;              // reset chart horizontal timebase
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx; // set which value will be displayed (source)
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Each enabled series advances by the read interval in seconds; at 500 ms, x grows by 0.5
        /// per call. That matches real time only while calls follow the timer. It also forces a
        /// full garbage collection on every call.
        /// </summary>
        public void UpdateChart()   // updates contents of each chart which has assigned active series. Function must be called cyclically in timer tick.
        {
            double dbTimeIntervalInSeconds = (double)uiReadInterval / 1000;
            GC.Collect();
            if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += dbTimeIntervalInSeconds;
                saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal))); // add point to series 1
                // Keeps the series near its length limit by dropping the oldest point after each
                // add.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)             // check series length for overflow 
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The ceiling rises to the value plus 1, cut to a whole number: 47.3 gives 48. It
                // never falls while the source stays the same.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled == true && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dbTimeIntervalInSeconds;
                saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal))); // add point to series 2
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength) // check series length for overflow 
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
                }

            }
            if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dbTimeIntervalInSeconds;
                saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal))); // add point to series 3
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) // check series length for overflow 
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
        /// The range is in seconds. Example: 60 s at 500 ms gives 120 points, plus 10 %, so 132.
        /// With a zero interval the length stays unchanged. Points beyond the new length are then
        /// removed from the front.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000U / uiReadInterval) * 110 / 100);
            }
            ushort uiCollectionLen = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (uiCollectionLen - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }
        public void ReadCalibrationConsts()
        {
        
        }
        /// <summary>
        /// Writes the constant and then asks for it back, so case 23 in ExecuteRxedMessages stores
        /// the value the device reports. The pointer is cut to one byte.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_BPEU2509.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_BPEU2509.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_BPEU2509.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Sends pointer 0xff with value 0.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_BPEU2509.TxMsg_WriteCalibrationData(bDevAddr, 0xff, 0x00);
        }
        /// <summary>
        /// Toggles the local flag. Entering sends pointer 0xfe with 0xAA55 and leaving sends 0.
        /// Either way, channel 22 is then requested so the debug status words are refreshed.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_BPEU2509.TxMsg_WriteCalibrationData(bDevAddr, 0xfe, 0xAA55);
                SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 22, 0x00);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_BPEU2509.TxMsg_WriteCalibrationData(bDevAddr, 0xfe, 0x00);
                SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 22, 0x00);
            }
            return bCalibrationModeEnabled;
        }
        /// <summary>
        /// Clears only the local flag; nothing is sent to the device.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }
        /// <summary>
        /// One read per element of the calibration array, using the element index as the pointer.
        /// Replies fill the array through case 23.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_BPEU2509.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        // Tick function ........................................................
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Each enabled tick calls ReadAllData, which redraws charts, writes a log row and
            // sends a new round of requests.
            tmrRead.IsEnabled = bReadEndless;   // if user clicked stop (bReadEndless == 0), clear flag
            if (bReadEndless)
            {
                ReadAllData();
            }
        }
        //for Debug purposes only
        public void Read(ushort uiVoltage)
        {
            // Starting at 1, the do/while body runs exactly once before --i reaches 0.
            UInt32 i = 1;
            // Sends once: 200 when given 1024, otherwise 1024.
            do
            {
                if (uiVoltage == 1024)
                {
                    uiVoltage = 200;
                }
                else
                {
                    uiVoltage = 1024;
                }
                SerialCom_BPEU2509.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, SAVE_VOUT_TO_EEPROM);
            } while (--i > 0);
        }
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Producer side of the 20-slot ring drained by ExecuteRxedMessages. The array
            // reference is stored as given. The head wraps from 19 back to 0; when full the new
            // event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        // timer for executing data in read buffer ..............................
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once the flag is false, the timer stops itself and any events still queued stay
            // unprocessed.
            if (bRxMsgExecuteThreadEnable == true)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();   // if comm close, stop timer
            }
        }
        /// <summary>
        /// Stops polling and periodic reading without touching the serial link or the log file.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        /// <summary>
        /// Consumer of the event ring: it handles the event at the tail, if any, then advances the
        /// tail with wraparound. Byte 6 of the data selects the channel by matching the first 25
        /// entries of Protocol_BPEU2509.saChannels. A code with no match is dropped, but the tail
        /// still advances.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bEventID = 0;
            byte bChID = 0;
            ushort uiVal = 0;
            double dbRealVal = 0;
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                byte bLen;
                // Channel codes of 230 and above carry EEPROM, calibration, debug-status and
                // bootloader replies; lower codes carry channel values and configuration.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] >= 230)
                {
                    bEventID = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    int i;
                    for (i = 0; i < 25; i++)
                    {
                        if (bEventID == Protocol_BPEU2509.saChannels[i].bChannel_code)
                        {
                            bChID = Protocol_BPEU2509.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    ushort uiEepromAddress;
                    byte bCalibAddr;
                    // bChID stays 0 when no table entry matches, and 0 has no case here, so such
                    // an event is skipped.
                    switch (bChID)
                    {
                        case 20:
                            // Appends the returned bytes at the address given in the reply. Cases
                            // 20 and 21 are handled the same way.
                            AddEepromData(SerialCom_BPEU2509.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out uiEepromAddress), uiEepromAddress);
                            break;
                        case 21:
                            AddEepromData(SerialCom_BPEU2509.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out uiEepromAddress), uiEepromAddress);
                            break;
                        case 23:
                            uiVal = SerialCom_BPEU2509.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out bCalibAddr);
                            // Kept at its pointer (0..16); the array is assigned back so the property reports the change.
                            if (bCalibAddr < DevReadBackData.uiaCalibrationConstantsValues.Length)
                            {
                                ushort[] uiaCalib = DevReadBackData.uiaCalibrationConstantsValues;
                                uiaCalib[bCalibAddr] = uiVal;
                                DevReadBackData.uiaCalibrationConstantsValues = uiaCalib;
                            }
                            break;
                        case 22:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_BPEU2509.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                            break;
                        case 24:
                            if (Bootloader != null)
                            {
                                // Bootloader replies are ignored while broadcast is enabled.
                                if (!bBroadCastEnabled)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData); // Notify Bootloader that some response to write request was received
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    bEventID = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    int i;
                    for (i = 0; i < 25; i++)
                    {
                        if (bEventID == Protocol_BPEU2509.saChannels[i].bChannel_code)
                        {
                            bChID = Protocol_BPEU2509.saChannels[i].bChannel_id;
                            break;
                        }
                    }
             
                    // Only a matched code is decoded; i reaches 25 when the table has no entry for
                    // it.
                    if (i < 25)
                    {
                        switch (bChID)
                        {
                            case 2: // Vin-L12 channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                // Raw values are divided by the unit of the same table entry; the
                                // result is stored as a monitor value, a readback string and,
                                // while logging, a log column.
                                dbRealVal = (double)uiVal / Protocol_BPEU2509.saChannels[2].uiUnit;
                                saMonitorReadBackValues[2].dVal = dbRealVal;
                                DevReadBackData.uiVin = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[3].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 0: // Vout channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)uiVal / Protocol_BPEU2509.saChannels[0].uiUnit;
                                saMonitorReadBackValues[0].dVal = (double)dbRealVal;
                                DevReadBackData.uiVout = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[1].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 1: // Iout channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)uiVal / Protocol_BPEU2509.saChannels[1].uiUnit;
                                saMonitorReadBackValues[1].dVal = dbRealVal;
                                DevReadBackData.uiIout = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[2].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 13: // Vmtr channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)uiVal / Protocol_BPEU2509.saChannels[13].uiUnit;
                                saMonitorReadBackValues[3].dVal = (double)dbRealVal;
                                DevReadBackData.uiVmtr = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[4].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 12: // Tamb channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                // The cast to Int16 lets temperatures go below zero: 0xFFF6
                                // becomes -10 before the unit division.
                                dbRealVal = (double)((Int16)(uiVal)) / Protocol_BPEU2509.saChannels[12].uiUnit;
                                saMonitorReadBackValues[4].dVal = dbRealVal;
                                DevReadBackData.uiTamb = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[5].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 14: // Ths channel
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)((Int16)(uiVal)) / Protocol_BPEU2509.saChannels[14].uiUnit;
                                saMonitorReadBackValues[5].dVal = dbRealVal;
                                DevReadBackData.uiThs = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[6].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 18: // Tint
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)((Int16)(uiVal)) / Protocol_BPEU2509.saChannels[18].uiUnit;
                                saMonitorReadBackValues[7].dVal = dbRealVal;
                                DevReadBackData.uiTint = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[8].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 15: // Tmtr
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = (double)((Int16)(uiVal)) / Protocol_BPEU2509.saChannels[12].uiUnit;
                                saMonitorReadBackValues[6].dVal = dbRealVal;
                                DevReadBackData.uiTmtr = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[7].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 16: // Vjstc1
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                // Joystick channels are stored raw, with no unit division.
                                dbRealVal = uiVal;
                                saMonitorReadBackValues[8].dVal = dbRealVal;
                                DevReadBackData.uiVjstc1 = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[9].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 17: // Vjstc2
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                dbRealVal = uiVal;
                                saMonitorReadBackValues[9].dVal = dbRealVal;
                                DevReadBackData.uiVjstc2 = dbRealVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[10].sVal = dbRealVal.ToString();
                                }
                                break;
                            case 7: // config word value
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                DevReadBackData.uiControlWord = uiVal;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[11].sVal = uiVal.ToString();
                                }
                                // Also updates the Info tab combo boxes, so this runs on the
                                // timer's dispatcher thread.
                                ParseControlWord(uiVal);
                                break;
                            case 9: // shutdown word value
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                DevReadBackData.uiShutdownWord = uiVal;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[12].sVal = uiVal.ToString();
                                }
                                break;
                            case 10: // config word(s) value
                                // The 8 configuration bytes are decoded straight into the Info tab
                                // fields.
                                ParseConfigData(SerialCom_BPEU2509.RxMsg_ReadConfigWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen));
                                break;
                            case 11: // config word(s) 2 value
                                ParseConfigData2(SerialCom_BPEU2509.RxMsg_ReadConfigWord2Value(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen));
                                break;
                            case 6: // FW Rev
                                uiVal = (ushort)(((ushort)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xff) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                DevReadBackData.sFWrev = SerialCom_BPEU2509.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                if (Bootloader != null)
                                {
                                    // The revision is passed to the bootloader only while it is
                                    // waiting for a reply.
                                    if (Bootloader.eReplyStatus == Bootloader_BPEU2509.eBldMsgStatus.eWaitForReply)
                                        Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev); // Notify Bootloader that FW revision was received
                                }
                                break;
                            case 3: // fan speed 1
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                // The raw value is halved before display: 3000 becomes 1500.
                                uiVal = (ushort)(uiVal / 2);
                                DevReadBackData.uiFanSpeedRpm1 = uiVal.ToString();
                                saMonitorReadBackValues[10].dVal = uiVal;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[13].sVal = uiVal.ToString();
                                }
                                break;
                            case 4: // fan speed 2
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                uiVal = (ushort)(uiVal / 2);
                                DevReadBackData.uiFanSpeedRpm2 = uiVal.ToString();
                                saMonitorReadBackValues[11].dVal = uiVal;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[14].sVal = uiVal.ToString();
                                }
                                break;
                            case 5: // error indicator
                                uiVal = SerialCom_BPEU2509.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                DevReadBackData.uiErrorIndicator1 = uiVal;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[15].sVal = uiVal.ToString();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Advances even when the event was not recognised, so a bad event cannot block the
                // ring.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }
        public override void DoEvents()
        {
            ucDeviceBPEU.DoEvents();
        }
        /// <summary>
        /// Ends endless reading first and re-enables the readback controls, then turns off the link
        /// and both thread flags. The log is not closed here unless ReadDeviceDataStop does it.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceBPEU.ReadBackEnable();
            }
            SerialCom_BPEU2509.EnableSerialCom(false);
            SerialCom_BPEU2509.bReadThreadEnable = false;
            SerialCom_BPEU2509.bWriteThreadEnable = false;
        }
        /// <summary>
        /// Unlike StopCommunication, this leaves the reading timer alone. It closes the log file
        /// and swallows any exception from doing so.
        /// </summary>
        public override void Close()
        {
            SerialCom_BPEU2509.EnableSerialCom(false);
            SerialCom_BPEU2509.bReadThreadEnable = false;
            SerialCom_BPEU2509.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }
        }
        /// <summary>
        /// The link is enabled before the base class takes its own steps.
        /// </summary>
        public override void EnableCommunication() // enable communication - thread and port
        {
            SerialCom_BPEU2509.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// <summary>
        /// Rebuilds both interval lists from the baud rate. Above 200000 all entries are listed;
        /// above 100000 only those of 500 ms or more; above 1000 only 2000 ms or more; otherwise
        /// only "once". At 115200 the list is once, 500, 1000, 2000, 5000.
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort uiEmpty = 0;

            ucDeviceBPEU.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceBPEU.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceBPEU.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceBPEU.cbTabDebugReadInterval.Items.Clear();
            ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiEmpty]);
            // Post-increment adds entry 0 and leaves uiEmpty at 1, so the loops below skip "once",
            // which is not a number.
            ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiEmpty++]);
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiEmpty; i < sReadIntervals.Length; i++)
                {
                    ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiEmpty; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = uiEmpty; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Only the monitor list gets a selection; the debug list keeps index -1.
            ucDeviceBPEU.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
        public override String[] RenameTabs()
        {
            // Six tab titles, in the order the control shows its tabs.
            String[] saTabs = { "Info", "Monitor", "Upload", "Settings", "Calibration", "Debug" };
            return saTabs;
        }
    }
}
