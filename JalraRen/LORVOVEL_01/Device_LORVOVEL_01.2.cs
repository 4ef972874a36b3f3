/*
 * Models one LORVOVEL_01 power supply on a serial bus. It sends control, read, EEPROM, calibration
 * and address requests through the static SerialCom_LORVOVEL_01 methods, and turns the replies
 * into bound display data, chart points and log lines. Replies do not come back from the send
 * calls: AddRxedEvent queues them in a per-instance ring buffer, and ExecuteRxedMessages consumes
 * them one at a time, driven by a 10 ms dispatcher timer. A second timer repeats ReadAllData while
 * endless reading is on, and a third steps a bus search across addresses. Because of this split,
 * values read from DevReadBackData or saMonitorReadBackValues right after a request may still come
 * from an earlier reply, which is why several methods pause between a write and its read-back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Windows;
using System.Windows.Threading;

using System.Collections.ObjectModel;

namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Members such as bDevAddr, ucDevice, sp_StatusLog and the CHANNEL_ constants are inherited
    /// from Device_Template.
    /// </summary>
    public class Device_LORVOVEL_01 : Device_Template // Device Data Class for LORVOVEL_01
    {
       #region Constants
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Sizes in bytes. DEV_RX_BUF_SIZE also sets the slot count of the receive event ring
        /// buffer. That buffer holds at most 19 pending events, because one slot stays empty so
        /// that full can be told apart from empty.
        /// </summary>
        public const Byte DEV_RX_BUF_SIZE = 20;
        public const Byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Full EEPROM size. ImportEepromTable rejects files with more entries than this, and the
        /// 16 blocks of 16 bytes written by ClearEeprom cover exactly this range.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        private const Boolean SAVE_VOUT_TO_EEPROM = true; // callers of SetOutputVoltage can use this
        private const Boolean NO_SAVE_VOUT_TO_EEPROM = false; // callers of SetOutputVoltage can use this
        #endregion

        #region Variables Properties
        /// <summary>
        /// When true, tmrRead keeps calling ReadAllData. tmrRead_Tick copies this flag into the
        /// timer's IsEnabled, so clearing it stops the timer on its next tick.
        /// </summary>
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        /// <summary>
        /// Poll interval in milliseconds. The setter also retimes tmrRead, so every assignment
        /// takes effect on the timer at once, including the 1000 set in DeviceInitialize and the 0
        /// set by ReadDeviceDataStop. Zero means single-shot reading in ReadDeviceData and
        /// ClearErrors, and it stops the chart time base from advancing.
        /// </summary>
        public UInt32 ulReadInterval
        {
            get { return _ulReadInterval; }
            set
            {
                _ulReadInterval = value;
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }
        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }

        /// <summary>
        /// Local copies of control bits. SetStandBy, SetInhibit and SetOVP toggle them before
        /// CreateControlWord packs them, and status-word replies overwrite standby and inhibit
        /// through UpdateStatusWord.
        /// </summary>
        public bool bStandByEn
        {
            get{return _bStandByEn;}
            set{_bStandByEn = value;}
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
        /// <summary>
        /// Requested 2-phase state as sent in the control word. It is kept apart from b2PhaseEn,
        /// which a status-word reply overwrites with the state the device reports.
        /// </summary>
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
        /// <summary>
        /// Output-enable flag sent with the voltage messages of SetStandByAllConnectedPS, which
        /// also flips it. It starts true.
        /// </summary>
        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        /// <summary>
        /// Sent along with output voltage messages. ClearErrors raises it only for the duration of
        /// its own SetOutputVoltage call.
        /// </summary>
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
        /// Passed to EEPROM read, write and clear requests. When true it also overrides the
        /// argument of WriteEeprom.
        /// </summary>
        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        /// <summary>
        /// Selects which bootloader receives bootloader replies in ExecuteRxedMessages and which
        /// one BreakUpload breaks off. RunUpload sets it.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        /// <summary>
        /// True while SearchBus is scanning. It also changes how firmware-revision replies are
        /// handled: they are logged as search results instead of being stored as this device's
        /// revision.
        /// </summary>
        public bool bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set { _bSearchEnabled = value; }
        }
        /// <summary>
        /// Returns the array itself, so a caller that changes an element changes the list for every
        /// later caller.
        /// </summary>
        public string[] GetReadIntervals
        {
            get
            {
                return sReadIntervals;
            }
        }

        public string[] GetChartReadValues
        {
            get
            {
                return sChartReadValues;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set from outside this class. ExecuteRxedMessages and the upload methods use whichever
        /// one bBroadCastEnabled selects.
        /// </summary>
        public Bootloader_LORVOVEL_01 Bootloader;
        public Bootloader_LORVOVEL_01_Broadcast BootloaderBroadcast;
        public System.Threading.Thread RxMsgExecuteThread;

        private bool _bCustomerOnly = false;

        private bool _bReadEndless = false;
        private bool _bLockThread = true;
        private UInt32 _ulReadInterval = 0;

        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;

        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;

        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;

        private bool _bOVPEn = false;

        public bool _bEnableLogToFile = false;

        private bool _bBroadCastEnabled = false;

        private bool _bSearchEnabled = false;
        /// <summary>
        /// Next bus address that tmrSearch_Tick will query. SearchBus resets it to 1.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;

        /// <summary>
        /// Ring buffer indexes into saDeviceRxMsgEventsBuf. AddRxedEvent writes at head and
        /// advances it, ExecuteRxedMessages reads at tail and advances it, and head equal to tail
        /// means empty. Both wrap to 0 at DEV_RX_BUF_SIZE.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Choices for the poll interval. The numeric entries are milliseconds, in the same unit as
        /// ulReadInterval.
        /// </summary>
        public String[] sReadIntervals = new String[] { "once", "250", "500", "1000", "2000", "5000","custom" };
        public String[] sChartReadValues = new String[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        public LogFile_LORVOVEL_01 LogToFile = new LogFile_LORVOVEL_01();

        public EepromFile_LORVOVEL_01 EepromFile = new EepromFile_LORVOVEL_01();

        /// <summary>
        /// DispatcherTimers tick on the thread that owns their dispatcher, so the three handlers
        /// run on it one after another rather than in parallel.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        public bool bEnable2ndCOM = false;

        public bool bCalibrationModeEnabled = false;
        /// <summary>
        /// Last valid reference-voltage reply, converted to millivolts by ExecuteRxedMessages.
        /// ClearErrors sends it back as the output voltage. It stays 0 until such a reply has been
        /// consumed.
        /// </summary>
        private UInt32 ulVref = 0;

        /// <summary>
        /// Three chart series. Chart numbers 1 to 3, as used by SetChartSeriesSource and
        /// SetSeriesLength, map to indexes 0 to 2.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
               new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
               new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
               new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false)
        };

        public BindingData DevReadBackData = new BindingData();

        public Eeprom EepromData = new Eeprom();
        /// <summary>
        /// Latest scaled readings, in the same order as eReadbackValueIdx. That enum therefore
        /// indexes this array, and LogDataToFile writes the values by position.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]{
                                                new MonitorReadBackValue("Vin L12",0, 0, false),
                                                new MonitorReadBackValue("Vin L23",0, 0, false),
                                                new MonitorReadBackValue("Vin L31",0, 0, false),
                                                new MonitorReadBackValue("Freq L12",0, 0, false),
                                                new MonitorReadBackValue("Freq L23",0, 0, false),
                                                new MonitorReadBackValue("Freq L31",0, 0, false),
                                                new MonitorReadBackValue("Tamb",0, 0, false),
                                                new MonitorReadBackValue("Vout",0, 0, false),
                                                new MonitorReadBackValue("IoutB1",0, 0, false),
                                                new MonitorReadBackValue("IoutB2",0, 0, false),
                                                new MonitorReadBackValue("Pout",0, 0, false),
                                                new MonitorReadBackValue("Vint",0, 0, false),
                                                new MonitorReadBackValue("Vref",0, 0, false),
                                                new MonitorReadBackValue("Tsec",0, 0, false) 
        };

        #endregion

        #region Public Arrays
        public static Protocol_LORVOVEL_01.RxMessage[] saTxMessageBuf = new Protocol_LORVOVEL_01.RxMessage[DEV_RX_BUF_SIZE]; // RX Buffer to store the messages for that USB Handle (~ 8,3 msec worst case/message)
        /// <summary>
        /// Each instance of this class has its own slots, matching its own head and tail indexes.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[Device_LORVOVEL_01.DEV_RX_BUF_SIZE];
        #endregion

        #region Structs
        /// <summary>
        /// Points are pairs of elapsed seconds and reading. iSeriesSourceValIdx indexes
        /// saMonitorReadBackValues, and UpdateChart skips a series that is disabled or has a
        /// negative index. uiMaxValue only grows, and uiSeriesLength caps the point count.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// Maximum and length start at 0. With a length of 0, UpdateChart trims one point for
            /// every point it adds, so the series never grows until SetSeriesLength sets a length.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        public struct MonitorReadBackValue
        {
            public String sValName;
            public Double uiVal;
            public UInt16 uiChartIdx;
            public Boolean bShowInChart;

            /// <summary>
            /// uiVal holds the scaled reading as a double, so fractional results such as a voltage
            /// divided by its channel unit fit.
            /// </summary>
            public MonitorReadBackValue(String _sValName, Double _uiVal, UInt16 _uiChartIdx, Boolean _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        #endregion

        #region Enums
        /// <summary>
        /// Positions in saMonitorReadBackValues. Keep both in the same order when adding a value.
        /// </summary>
        public enum eReadbackValueIdx : int
        {
            eVinL12 = 0,
            eVinL23,
            eVinL31,
            eFreqL12,
            eFreqL23,
            eFreqL31,
            eTamb,
            eVout,
            eIoutB1,
            eIoutB2,
            ePout,
            eVint,
            eVref,
            eTsec
        }

        public enum eRxMsgEvents : int
        {
            eEvtGetVout = 0, // Answer to read Vout
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        };

        /// <summary>
        /// One queued reply: sender address, event id and the raw frame. ExecuteRxedMessages reads
        /// the channel code from baData[6], so every queued frame needs at least seven bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// bDevAddr is set before DeviceInitialize because that method seeds the connected-device
        /// list with this address. A null control is replaced with a new one, and ucDeviceTCP is
        /// the same control typed for the device-specific calls.
        /// </summary>
        public Device_LORVOVEL_01(ucDevice_LORVOVEL_01 ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_LORVOVEL_01();
            ucDeviceTCP = (ucDevice_LORVOVEL_01)ucDevice;
        }

        public Device_LORVOVEL_01(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // This constructor builds its own control and hands it this instance together with the
            // name, id and address.
            ucDevice = new ucDevice_LORVOVEL_01(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_LORVOVEL_01)ucDevice;
        }

        /// <summary>
        /// Initializes the timers, the chart series and the list of connected devices
        /// </summary>
        public void DeviceInitialize()
        {
            // Enables the multi-view display and lets tmrExecuteRxedData keep consuming replies.
            // Clearing the second flag later makes that timer stop itself.
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            // Start followed by IsEnabled = false leaves tmrRead stopped with its handler
            // attached. ReadDeviceData enables it when endless reading starts.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // The reply consumer runs every 10 ms and handles one queued event per tick, so it
            // drains at most about 100 replies per second. The 20 replies of one ReadAllData cycle
            // take about 200 ms to process.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread that created these timers.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // The search timer is prepared but left stopped until SearchBus enables it.
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            // Goes through the property, so tmrRead's interval is set to one second as well.
            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // Each series starts with one placeholder point at (-1, -1). SetChartSeriesSource
            // clears it when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // The list starts with this device alone, marked selected. SearchBus clears it and
            // refills it from replies.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }
        #endregion

        #region Device Specific Functions
        private ucDevice_LORVOVEL_01 ucDeviceTCP;

        /// <summary>
        /// Overwrite the Getter for the Monitor Values Names Property to return list of all available channels
        /// </summary>
        /// <returns> (String[]) returns array containing all available channel names</returns>
        public override String[] GetMonitorReadBackValuesNames()
        {
            // Copies the 14 names in table order, so position i in the result matches
            // eReadbackValueIdx value i.
            String[] retval = new String[saMonitorReadBackValues.Length];
            for (int i = 0; i < retval.Length; i++)
                retval[i] = saMonitorReadBackValues[i].sValName;
            return retval;
        }

        /// <summary>
        /// Derived method for selecting tab by using the latest known settings, this will be called from DeviceManagerf
        /// </summary>
        /// <param name="bIdx"> index of the tab to be selected (not needed in the case of single view)</param>
        public override void SelectTab(byte bIdx)
        {
            // The index is recorded after the control has switched, so bLastSelectedTab holds the
            // last requested tab.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// This is a Control Specific Method. Set Output Voltage. Serial Call: TxMsg_SetOutputVoltage()
        /// </summary>
        /// <param name="dVoltage"> Output Voltage as Double in mV</param>
        /// <param name="bSaveToEeprom"> do also save Output Voltage to eeprom (true) or just Set it (false)</param>
        /// <returns>bool. bool is false, when setting was not possible, e.g. Voltage out of range. bool is true when set was possible</returns>
        public Boolean SetOutputVoltage(double dVoltage, Boolean bSaveToEeprom)
        {
            // The accepted range is 9500 to 36500 mV inclusive. For example, 24000 is sent, while
            // 0 or 40000 returns false and sends nothing.
            const double MAX_VOLTAGE_IN_MV = 36500;
            const double MIN_VOLTAGE_IN_MV = 9500;

            if (dVoltage >= MIN_VOLTAGE_IN_MV && dVoltage <= MAX_VOLTAGE_IN_MV)
            {
                // The third argument is the output-enable flag, the position that
                // SetStandByAllConnectedPS fills from bOutputEnAllConnectedPS. Here it is always
                // true, and the current clear-errors and second-port flags go with it.
                SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return true;
            }
            else
                return false; // out of range values
        }

        /// <summary>
        /// This is a Control Specific Method. Set Output Voltage. Serial Call: TxMsg_SetOutputVoltageGlobal()
        /// </summary>
        /// <param name="uiVoltage">Output Voltage as UInt 16</param>
        /// <param name="bSaveToEeprom">bSaveToEeprom do also save Global Output Voltage to eeprom (true) or just Set it (false)</param>
        public void SetOutputVoltageGlobal(UInt16 uiVoltage, Boolean bSaveToEeprom)
        {
            // Sent to the broadcast address with output enable true. Unlike SetOutputVoltage,
            // there is no range check.
            const Byte BROADCAST_DEV_ADDR = 0xff;

            SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltageGlobal(BROADCAST_DEV_ADDR, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        /// <summary>
        /// This is a Control Specific Method. Set all connected PS to Stand By mode. Serial Call: TxMsg_SetOutputVoltage()
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            // Flips the shared output-enable flag and sends it to this device's address with a
            // voltage of 0 and no EEPROM save. It then requests the status word, whose reply
            // refreshes the standby, inhibit and 2-phase flags.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_STATUS_WORD, 0);
        }

        /// <summary>
        /// This is a Control Specific Method. Enable or disable device. Serial Call: TxMsg_WriteChnannelVal()
        /// Set and read back Stand By bit
        /// </summary>
        /// <returns>(Boolean) Standby state bit value </returns>
        public Boolean SetStandBy()
        {
            Byte[] baData = new Byte[2];
            UInt16 uiTemp = 0;

            // The local flag is toggled first so that CreateControlWord packs the new state. The
            // word goes out high byte first. After a 100 ms pause the control word is requested
            // back, and ExecuteRxedMessages later stores that reply in
            // DevReadBackData.uiControlWord. The value returned is the local flag, not the
            // read-back value.
            bStandByEn = !bStandByEn;

            uiTemp = CreateControlWord(false);

            baData[0] = (Byte)(uiTemp >> 8);
            baData[1] = (Byte)(uiTemp & 0xff);
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, uiTemp);

            return bStandByEn;
        }

        /// <summary>
        /// This is a Control Specific Method. Set and read back inhibit bit. Serial Call: TxMsg_WriteChnannelVal()
        /// </summary>
        /// <returns>(bool) Inhibit state bit value </returns>
        public bool SetInhibit()
        {
            Byte[] baData = new Byte[2];
            UInt16 uiTemp = 0;

            // Same write, wait and read-back sequence as SetStandBy, with only the inhibit bit
            // toggled. The result is again the local flag.
            bInhibitEn = !bInhibitEn;
            uiTemp = CreateControlWord(false);

            baData[0] = (Byte)(uiTemp >> 8);
            baData[1] = (Byte)(uiTemp & 0xff);
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, uiTemp);
            return bInhibitEn;
        }

        /// <summary>
        /// This is a Control Specific Method. Set and read back 2-phase bit. Serial Call: TxMsg_WriteChnannelVal()
        /// </summary>
        /// <returns>(bool) 2Phase state bit value </returns>
        public bool Set2Phase()
        {
            Byte[] baData = new Byte[2];
            UInt16 uiTemp = 0;

            // Both flags flip together. b2PhaseEnRequest drives bits 2 and 3 of the word, while
            // b2PhaseEn is the displayed state, which a later status-word reply may overwrite with
            // what the device reports.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;

            uiTemp = CreateControlWord(false);

            baData[0] = (Byte)(uiTemp >> 8);
            baData[1] = (Byte)(uiTemp & 0xff);
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, uiTemp);
            return b2PhaseEn;
        }

        /// <summary>
        /// This is a Control Specific Method. Write the control word with the save bit and read it back. Serial Call: TxMsg_WriteChnannelVal()
        /// </summary>
        /// <returns>(bool) true</returns>
        public Boolean SaveControlConfiguration()
        {
            Byte[] baData = new Byte[2];
            UInt16 uiTemp = 0;

            // The current bits are sent again with bit 15 set, so 0x0019 becomes 0x8019. No local
            // flag changes, and the method always returns true.
            uiTemp = CreateControlWord(true);

            baData[0] = (Byte)(uiTemp >> 8);
            baData[1] = (Byte)(uiTemp & 0xff);
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, uiTemp);

            return true;
        }


        /// <summary>
        /// This is a Control Specific Method. Enable or disable device. Serial Call: TxMsg_WriteChnannelVal()
        /// Set and read back OVP bit
        /// </summary>
        /// <returns>(Boolean) OVP state bit value </returns>
        public Boolean SetOVP()
        {
            Byte[] baData = new Byte[2];
            UInt16 uiTemp = 0;

            // Toggles bit 4 and follows the same write, wait and read-back sequence as SetStandBy.
            bOVPEn = !bOVPEn;

            uiTemp = CreateControlWord(false);

            baData[0] = (Byte)(uiTemp >> 8);
            baData[1] = (Byte)(uiTemp & 0xff);
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, CHANNEL_CONTROL_WORD, uiTemp);
            return bOVPEn;
        }

        /// <summary>
        /// Create control word value from bool fields
        /// </summary>
        /// <returns>ushort control word</returns>
        private ushort CreateControlWord(Boolean bSave)
        {
            // Bit layout: 0 standby, 1 inhibit, 2 the 2-phase request, 3 the inverse of the
            // request, 4 OVP, and 15 only when bSave is set. Example: standby and OVP on, inhibit
            // and request off gives 0x0001 | 0x0008 | 0x0010 = 0x0019, sent as bytes 0x00 and
            // 0x19. Bits 2 and 3 are never both set or both clear.
            UInt16 uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave)
                uiControlWord |= (0x8000);

            return uiControlWord;
        }

        /// <summary>
        /// This is a Control Specific Method. Clear Errors. Serial Call: ReadVout() and SetOutputVoltage()
        /// </summary>
        /// <returns>(bool) true</returns>
        public Boolean ClearErrors()
        {
            string sVoltageString = "";

            // The flag rides on the next voltage message only and is cleared again before the
            // method returns.
            bClearErrorsAllConnectedPS = true;

            // When no polling runs, a reference-voltage request is sent, one queued reply is
            // consumed at once, and the method waits another 200 ms. When polling is active,
            // ulVref simply holds whatever the poll last delivered.
            if (ulReadInterval == 0)
            {
                sVoltageString = ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            // ulVref is in millivolts. If no valid reference reply has been consumed it is 0,
            // SetOutputVoltage rejects it as out of range, and nothing is sent, although
            // ClearErrors still returns true.
            SetOutputVoltage(Convert.ToDouble(ulVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }

      
        /// <summary>
        /// This is a Control Specific Method. Process the Status Word, interpret the contens of the status words to spcific values (e.g. bool bit values). Used to access the device control directly quick 
        /// </summary>
        /// <param name="uiStatus">UInt16 Status Word sent from the device, processed in ExecuteRxedMessages</param>
        /// <returns>(bool) true</returns>
        public Boolean UpdateStatusWord(UInt16 uiStatus)
        {
            // Status bits decoded here: 5 inhibit, 6 standby, 7 2-phase. For example, 0x00A0 sets
            // inhibit and 2-phase true and standby false. Other bits are kept only in
            // uiStatusWord.
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x1);

            return true;
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            // Packs the first eight bytes into four big-endian words, so bytes 0x12 and 0x34
            // become 0x1234. An array shorter than eight bytes throws.
            UInt16[] uiTemp = new UInt16[4];
            for (int x = 0; x < 4; x++)
            {
                uiTemp[x] = (UInt16)((baStatus[x * 2 + 0] << 8) + baStatus[x * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiTemp;
        }

        /// <summary>
        /// Appends one row per byte, with decimal addresses counting up from uiAddress, so rows
        /// line up with addresses only if replies are consumed in address order. The hex text has
        /// no leading zero: 10 shows as A. A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int x = 0; x < baStatus.Length; x++)
                {
                    EepromData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + x).ToString(),
                        sValHex = baStatus[x].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[x]).ToString(),
                        sValDec = baStatus[x].ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Replaces the row at index bAddress, which assumes rows are stored one per address
        /// starting at 0. An index beyond the table is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData()
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared first, so a failed import leaves it empty. Files with more than
            // 256 entries are refused.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return false; // early return

                int i;
                for (i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Each value is parsed as a decimal byte. Text that is not a number from 0 to
                    // 255, such as 300, throws; the partly built table is then cleared and the
                    // file closed.
                    try
                    {
                        EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = EepromFile.saAddress[i],
                            sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                            sValDec = EepromFile.saValue[i]
                        });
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

        public bool ExportEepromTable(string sFileName)
        {
            // Writes a header, then one line per row. This method fills only columns 0, 5 and 6,
            // with the address, the hex value and the decimal value.
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                // Any exception while writing makes the method return false.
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
                { return false; }
            }
            else
            {
                return false;
            }
        }

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Only pointers 0 to 16 are stored, and replies with a higher pointer are dropped. The
            // array is changed in place and then assigned back to DevReadBackData.
            if (bCalibrPointer < 17)
            {
                UInt16[] uiTemp = DevReadBackData.uiaCalibrationConstantsValues;
                uiTemp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiTemp;
            }
        }


        /// <summary>
        /// This is a Control Specific Method. Read device data. calls ReadAllData()
        /// </summary>
        public bool ReadDeviceData()
        {
            // Returns false without sending anything when serial communication is off.
            if (SerialCom_LORVOVEL_01.bSerialComEnabled)
            {
                // Endless mode needs a non-zero interval. The timer is started, the log file is
                // opened and left open until ReadDeviceDataStop, and one read runs at once.
                // Otherwise a single read runs with the log opened and closed around it.
                if (bReadEndless && ulReadInterval != 0)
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
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ReadAllData();
                    if (bEnableLogToFile) LogToFile.CloseFile();
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// This is a Control Specific Method. Stop reading device data. stops tmrRead
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Zeroing the interval through the property also retimes tmrRead. With bReadEndless
            // false, the next tick disables the timer instead of reading.
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile) LogToFile.CloseFile();
        }

        public void ReadGPIOData()
        {
            // ExecuteRxedMessages stores the reply in DevReadBackData.uiaDebugGpioStatus.
            SerialCom_LORVOVEL_01.TxMsg_ReadGPIOStatusWordValue(bDevAddr,CHANNEL_GPIO_STATUSWORD,0); 
        }

        public void ReadAllData()
        {
            // Charts and log are refreshed first from the values held now, which came from earlier
            // replies. The requests below fill those values for the next call, so on the very
            // first call the charts and log show the initial zeros.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
                  UpdateChart();
            LogDataToFile();

            // Queues 20 channel reads in this order. Each reply is handled later, one per tick of
            // tmrExecuteRxedData, so a full cycle takes about 200 ms to drain.
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VIN_L12, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VIN_L23, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VIN_L31, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_FREQ_L1, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_FREQ_L2, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_FREQ_L3, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VOUT, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_IOUT_B1, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_IOUT_B2, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_POUT, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VREF, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VINT, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_ERRORINDICATOR1, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_ERRORINDICATOR2, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_TAMB, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_TSEC, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_IWARNING, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_CONTROL_WORD, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_STATUS_WORD, (UInt16)0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_DEBUG, (UInt16)0);
        }

        public string ReadVout()
        {
            // After a fixed 200 ms pause, returns the reference voltage text that
            // ExecuteRxedMessages formats with two decimals. If the reply has not been consumed by
            // then, the text from an earlier reply is returned.
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_VREF, (UInt16)0);
            System.Threading.Thread.Sleep(200);

            return this.DevReadBackData.uiVref;
        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // One log line: column 0 holds the current time and columns 1 to 14 the readings
                // in saMonitorReadBackValues order. An exception while copying is swallowed, and
                // the line is still written with whatever was filled.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int x = 0; x < saMonitorReadBackValues.Length; x++)
                    {
                        LogToFile.saLogFileData[x + 1] = saMonitorReadBackValues[x].uiVal.ToString();

                    }
                }
                catch
                { }
                LogToFile.WriteData();
            }
        }

        public void EnableLog(bool bEnable, string path, string extension)
        {
            // Enabling replaces the log object, and logging turns on only when ExistFile reports
            // the path; the header is written first. Disabling closes the file and drops the
            // object, so LogToFile stays null until logging is enabled again.
            if (bEnable)
            { 
                LogToFile = new LogFile_LORVOVEL_01(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            { 
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }

        /// <summary>
        /// Sends a query to the device, reads current firmware version
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_LORVOVEL_01.EnableSerialCom(true); // just a precaution
            // Clearing sFWrev first makes an empty string mean that no reply has been handled yet.
            // The reply fills it in ExecuteRxedMessages unless a search is running.
            DevReadBackData.sFWrev = "";
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_FIRMWARE_REV, (UInt16)0);
        }

        /// <summary>
        /// Sets the device address for the GUI usage
        /// </summary>
        /// <param name="bAddress">Byte address, usually from a combobox</param>
        public void SetAddressForGUI( Byte bAddress)
        {
            // Changes only the local address used by later requests. Unlike SetAddress, nothing is
            // sent to the device.
            this.bDevAddr = bAddress;
        }

        public String GetDeviceInfo()
        {
           // Fixed rating text; nothing is queried from the device.
           String returnS =  Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 360 - 440ac / 47 - 63Hz  " + Environment.NewLine +
                    Environment.NewLine + "   Output Voltage                      28/24 Vdc " + Environment.NewLine +
                    "   Output Current :                    76/10,4 A " + Environment.NewLine +
                    "   Nominal Output Power:               2200/250W " + Environment.NewLine + Environment.NewLine +
                    "   Operational Temperature:            ";

            return returnS;
        }

        public void ChangeGpioPinValue(UInt16 uiPin, UInt16 uiValue)
        {
            // The value is passed before the pin in this serial call.
            SerialCom_LORVOVEL_01.TxMsg_WriteGpioStatusWordValue(bDevAddr,uiValue,uiPin);
        }

        public void EnableDebugMode(Boolean flag)
        {
            SerialCom_LORVOVEL_01.TxMsg_DebugEnable(bDevAddr,flag);
        }

        public Boolean ReturnBoolDebugStatusInfo()
        {
            // The request is only queued. The test reads the debug words stored from an earlier
            // reply and returns true when bit 15 of the third word is set. Before any debug reply
            // the array is null and the result is false.
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (byte)CHANNEL_DEBUG, (UInt16)0);
            if(DevReadBackData.uiaDebugStatusWords != null)
            {
                if (((DevReadBackData.uiaDebugStatusWords[2]) & 0x8000) > 0)
                    return true;
                else return false;
            }
            else return false;

        }

        public void ChangeStatusWordBit(byte bBit)
        {
            // bBit is split at 16: the quotient goes in the high byte and the remainder in the low
            // byte. For example, 35 gives 2 and 3, sent as 0x0203.
            SerialCom_LORVOVEL_01.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)(((bBit/0x10)<<8) + (bBit%0x10)));
        }


        public void ResetAddress()
        {
            Byte[] buf = new Byte[2];

            buf[0] = 0x33;
            buf[1] = 0x55;

           // Writes a fixed two-byte value to channel 16 at broadcast address 0xFF, so every
           // device on the bus receives it. The local bDevAddr is left unchanged.
           SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(0xFF, 16, buf, 0);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes first so that the later set-address reply can be compared
            // with it. Only the low byte is kept, so 300 becomes 44. The request goes to 0xFF with
            // the new address in the second byte.
            bDevAddr = (Byte)uiPSAddr; // Set Local Address to new value
            Byte[] buf = new Byte[2];

            buf[0] = 0x00;
            buf[1] = bDevAddr;

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(0xFF, CHANNEL_DEVICE_SET_ADDRESS, buf, 1);
        }

        public void ReadEeprom()
        {
            byte[] baData = new byte[0];
            // The table is cleared here and rebuilt by AddEepromData as replies are consumed.
            // Eight requests start at addresses 0, 32 and so on up to 224, each followed by a 240
            // ms pause on the calling thread.
            EepromData.EepromContent.Clear();
            for (int i = 0; i < 8; i++)
            {
                SerialCom_LORVOVEL_01.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32), (UInt16)(16), bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }
        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            const int BUFFER_SIZE = 16;

            byte[] baData = new byte[BUFFER_SIZE];

            // Sends the table in 16-byte blocks at start addresses 0, 16, 32 and so on, pausing
            // 100 ms after each; the count argument is 8, half the block size. Only whole blocks
            // go out, so 40 rows send two blocks and leave the last 8 rows unsent. Values are
            // parsed from sValDec, and non-numeric text throws. The method returns false only for
            // an empty table.
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom tempEepromData = new Eeprom();
                // tempEepromData shares the same collection as EepromData; it is not a copy.
                tempEepromData.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < (tempEepromData.EepromContent.Count / 16); i++)
                {
                    for (int j = 0; j < baData.Length; j++)
                        baData[j] = Convert.ToByte(tempEepromData.EepromContent[j + 16 * i].sValDec);

                    // When bCustomerOnly is set it wins; otherwise the caller's flag decides.
                    if(bCustomerOnly)
                    SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)((baData.Length) / 2), baData, bCustomerOnly);
                    else
                        SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)((baData.Length) / 2), baData, bDebugCustomerOnly);
                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }
            else
                return false;
        }

        public void ClearEeprom()
        {
            const int BUFFER_SIZE = 16;

            byte[] baData = new byte[BUFFER_SIZE];
            for (int i = 0; i < baData.Length; i++)
                baData[i] = 0xff;

            // Writes 0xFF into 16 blocks of 16 bytes at addresses 0 to 240, covering all 256
            // bytes, and pauses 80 ms after each block.
            for (int i = 0; i < 16; i++)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)(baData.Length / 2), baData, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }

    
        #endregion

        #region Monitor and Logging
        public void ChartLogInit()
        {
           
        }

        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based, from 1 to 3; 0 or a value above 3 throws
            // IndexOutOfRangeException. Choosing a source restarts the series: time base, points
            // and maximum are reset, while the length cap is kept.
            saChartSeries[uiChartIdx-1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // Each call advances a series by the interval in seconds, so 500 ms adds 0.5. With an
            // interval of 0, every point lands at the same time.
            double currTimeBase = (ulReadInterval / 1000.0);

           System.GC.Collect();

           // Same steps for each of the three series: add a point, drop the oldest once the count
           // passes the cap from SetSeriesLength, and raise the maximum to the reading plus one,
           // truncated. For example, a reading of 24.37 above the current maximum sets it to 25.
           if (saChartSeries[0].bSeriesEnabled && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += currTimeBase;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength) saChartSeries[0].series.RemoveAt(0);
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }

           if (saChartSeries[1].bSeriesEnabled && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += currTimeBase;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }

            if (saChartSeries[2].bSeriesEnabled && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += currTimeBase;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }

        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval != 0)
            {
                // Points needed to cover uiChartRange seconds, plus 10%. For 60 s at 500 ms this
                // is 60000 / 500 = 120, then 132. Integer division truncates, and results over
                // 65535 wrap on the UInt16 cast. With an interval of 0 the old length stays.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((uiChartRange * 1000) / ulReadInterval) * 11 / 10);
            }
            UInt16 temp2 = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;

            // Trims the oldest points down to the length. If the series is already shorter, the
            // loop bound is negative and nothing is removed.
            for (int x = 0; x < (temp2 - saChartSeries[uiChartIdx - 1].uiSeriesLength); x++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);

        }

        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst( UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Only the low byte of the pointer is sent. A read of the same pointer follows at
            // once, and UpdateCalibrationData stores its reply.
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_LORVOVEL_01.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Write only, with no read-back request.
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Uses the fixed pointer 0xFF with data 0 instead of an index into the calibration
            // table.
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr,0xFF, 0);
        }

        public Boolean EnableCalibrationMode()
        {
            // Toggles the mode. Turning it on writes 0xAA55 to pointer 0xFE, turning it off writes
            // 0, and both then request the debug words so that ReturnBoolDebugStatusInfo can see
            // the result. Returns the new local state.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (Byte)CHANNEL_DEBUG, (ushort)0);

            }
            else if(!bCalibrationModeEnabled)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0);
                SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (Byte)CHANNEL_DEBUG, (ushort)0);
            }
            return bCalibrationModeEnabled;
        }

        public Boolean DisableCalibrationMode()
        {
            // Clears only the local flag; nothing is sent to the device.
            bCalibrationModeEnabled =false;
            return bCalibrationModeEnabled;
        }
        public void ReadAllCalibrationData()
        {
            // Sends one read per slot of the calibration array, with the pointer equal to the
            // index. The replies fill the same array through UpdateCalibrationData.
            for(int x = 0;x < DevReadBackData.uiaCalibrationConstantsValues.Length;x++)
                 SerialCom_LORVOVEL_01.TxMsg_ReadCalibrationData(bDevAddr,(byte)x,0);   
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// This is a Control Specific Method, Stepper. timing for tmrReadVoltage if property bReadEndless is enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Copying the flag into IsEnabled lets any code stop polling just by clearing
            // bReadEndless. The tick that sees it false stops the timer without reading.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }


        public override void AddRxedEvent(Byte bAddr, Byte bEvent, byte[] baData)
        {
            // This is the producer side of the ring buffer. When it is full the new event is
            // dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // Only the array reference is stored, so the caller must not reuse baData after
            // queuing it. Example of the full check: with tail 0 and head 19, (19 + 1) % 20 equals
            // 0, so the event is dropped.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            // Head wraps to 0 after slot 19.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }
        /// <summary>
        /// This is a Control Specific Method, Stepper: Timing for tmrExecuteRxedData. if a message is recived execute Rx message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once bRxMsgExecuteThreadEnable is cleared, the timer stops itself, and nothing here
            // starts it again.
            if (bRxMsgExecuteThreadEnable)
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
            // Stops both the reply consumer and the poll timer. Queued events stay in the ring
            // buffer.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// This is a Control Specific Method, Stepper: to Execute Rx Messages, call serial com and free RxedMessage spot
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bCode = 0;
            byte bId = 0;
            UInt16 uiTemp = 0;

            double dTemp = 0;

            // Handles at most one event per call, taken from the tail slot. The tail advances
            // afterwards whatever the outcome, so an event with an unmatched channel code is
            // consumed and discarded.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                // Codes below 230 are handled as measurement and control channels. Codes from 230
                // up go to the EEPROM, calibration, debug, GPIO and bootloader handling in the
                // other branch.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    // write Register Value to local variables to be displayed in GUI
                    bCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // Maps the wire code to the channel id used by the switch through a linear
                    // search of saChannels. If no entry matches, bId stays 0.
                    for (int x = 0; x < (int)Protocol_LORVOVEL_01.eChannel.eChannel_count; x++)
                    {
                        if (bCode == Protocol_LORVOVEL_01.saChannels[x].bChannel_code)
                        {
                            bId = Protocol_LORVOVEL_01.saChannels[x].bChannel_id;
                            break;
                        }
                    }

                    switch (bId)
                    {
                        // Log column indexes follow a fixed layout: 1 to 3 input voltages, 4 to 6
                        // frequencies, 7 Tamb, 8 Vout, 9 and 10 currents, 11 Pout, 12 Vint, 13
                        // Vref, 14 Tsec, 15 status word, 16 and 17 error indicators, 18 warning,
                        // 19 control word.
                        case (Byte)CHANNEL_VIN_L12:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiTemp;
                            DevReadBackData.uiVinL1 = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[1].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_VIN_L23:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiTemp;
                            DevReadBackData.uiVinL2 = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[2].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_VIN_L31:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal =uiTemp;
                            DevReadBackData.uiVinL3 = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[3].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_FREQ_L1:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiTemp;
                            DevReadBackData.uiFreqL1 = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[4].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_FREQ_L2:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiTemp;
                            DevReadBackData.uiFreqL2 = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[5].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_FREQ_L3:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiTemp;
                            DevReadBackData.uiFreqL3 = uiTemp.ToString();
                            if(bEnableLogToFile)
                                LogToFile.saFileLogValues[6].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_VOUT:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            // Scaled channels divide the raw value by the channel's uiUnit for
                            // display, while the log keeps the raw value. If the unit were 100,
                            // raw 2400 would show as 24 and be logged as 2400.
                            dTemp = (double)uiTemp / (double)Protocol_LORVOVEL_01.saChannels[CHANNEL_VOUT].uiUnit;
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dTemp;
                            DevReadBackData.uiVout = dTemp.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[8].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_IOUT_B1:
                            dTemp = (double)((double)SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode) / (double)Protocol_LORVOVEL_01.saChannels[CHANNEL_IOUT_B2].uiUnit);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eIoutB1].uiVal = dTemp;
                            DevReadBackData.uiIoutB1 = dTemp.ToString();
                            if(bEnableLogToFile)LogToFile.saFileLogValues[9].sVal = dTemp.ToString();
                            break;
                        case (Byte)CHANNEL_IOUT_B2:
                            dTemp = (double)((double)SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode) /(double)Protocol_LORVOVEL_01.saChannels[CHANNEL_IOUT_B2].uiUnit);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eIoutB2].uiVal =dTemp;
                            DevReadBackData.uiIoutB2 = dTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[10].sVal = dTemp.ToString();
                            break;
                        case (Byte)CHANNEL_VINT:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            dTemp =(double)uiTemp / (double)Protocol_LORVOVEL_01.saChannels[CHANNEL_VINT].uiUnit;
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = dTemp;
                            DevReadBackData.uiVint = dTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[12].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_POUT:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal =uiTemp;
                            DevReadBackData.uiPout = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[11].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_TAMB:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = uiTemp;
                            DevReadBackData.uiTamb = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[7].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_TSEC:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal =uiTemp;
                            DevReadBackData.uiTsec = uiTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_VREF:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            // A raw 0xFFFF is not applied, so ulVref and the display keep their
                            // last values.
                            if (uiTemp != 0xffff)
                            {
                                // ulVref is raw times (1000 / unit), which gives millivolts. With
                                // a unit of 100, raw 2400 gives 24000 mV, and the display shows
                                // 24.00.
                                ulVref = (UInt32)(uiTemp * (1000 / Protocol_LORVOVEL_01.saChannels[CHANNEL_VREF].uiUnit));
                                dTemp = (double)uiTemp / (double)Protocol_LORVOVEL_01.saChannels[CHANNEL_VREF].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = dTemp;
                                DevReadBackData.uiVref = dTemp.ToString("0.00");
                                if (bEnableLogToFile) LogToFile.saFileLogValues[13].sVal = uiTemp.ToString();
                            }
                            break;
                        case (Byte)CHANNEL_ERRORINDICATOR1:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            DevReadBackData.uiErrorIndicator1 = uiTemp;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_ERRORINDICATOR2:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            DevReadBackData.uiErrorIndicator2 = uiTemp;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_IWARNING:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            DevReadBackData.uiWarningIndicator = uiTemp;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = uiTemp.ToString();
                            break;
                        case (Byte)CHANNEL_CONTROL_WORD:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            DevReadBackData.uiControlWord = uiTemp;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[19].sVal = uiTemp.ToString();
                            break;
                        // The value is stored and then decoded by UpdateStatusWord, which
                        // refreshes the standby, inhibit and 2-phase flags.
                        case (Byte)CHANNEL_STATUS_WORD:  // implemented
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            DevReadBackData.uiStatusWord = uiTemp;
                            UInt16 temp = uiTemp;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = uiTemp.ToString();
                            UpdateStatusWord(temp);
                            break;              
                        case (Byte)CHANNEL_FIRMWARE_REV: // check Tx Step One Message for deeper interpretation, do not change order of channels
                            // Combines baData[6] as the low byte with baData[7] as the high byte.
                            // The result is kept only as the uiFwRevision of a device found by a
                            // search.
                            uiTemp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xff) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // Outside a search, the decoded revision text goes to sFWrev. During a
                            // search, the reply's sender address and revision are logged and added
                            // to the connected-device list, which is how SearchBus collects its
                            // results.
                            if (bSearchEnabled == false)  // normal read firmware operation
                            {
                                DevReadBackData.sFWrev = JalraRen.LORVOVEL_01.SerialCom_LORVOVEL_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            }
                            else              // extra operation for searching device
                            {
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + JalraRen.LORVOVEL_01.SerialCom_LORVOVEL_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode), sp_StatusLog);
                                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiTemp, bSelected = false }); 
                                bAddressToSearchWithReplyReceived = bDevAddr; 
                            } 
                            break;
                        case (Byte)CHANNEL_DEVICE_SET_ADDRESS:  // channel to set address
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            // Keeps bDevAddr only when the reply echoes it; any other reply sets
                            // the local address to 0.
                            if (bDevAddr == (Byte)uiTemp) bDevAddr = (Byte)uiTemp;
                            else bDevAddr = 0x00; 
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    //UP to upper addresses are Bootloader and other messages
                    bCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int x = 0; x < (int)Protocol_LORVOVEL_01.eChannel.eChannel_count; x++)
                    {
                        if (bCode == Protocol_LORVOVEL_01.saChannels[x].bChannel_code)
                        {
                            bId = Protocol_LORVOVEL_01.saChannels[x].bChannel_id;
                            break;
                        }
                    }

                    // Filled by the out parameters of the reply decoders below.
                    byte bTempPointer;
                    UInt16 uiTempAddress;
                    switch (bId)
                    {
                        case (Byte)CHANNEL_READ_EEPROM_CO:
                            // Both EEPROM read channels add rows the same way, starting at the
                            // address the decoder returns.
                            AddEepromData(SerialCom_LORVOVEL_01.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode, out uiTempAddress),uiTempAddress);
                            break;

                        case (Byte)CHANNEL_READ_EEPROM:
                            AddEepromData(SerialCom_LORVOVEL_01.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode, out uiTempAddress),uiTempAddress);
                            break;

                        case (Byte)CHANNEL_READ_CALIBRATION:
                            uiTemp = SerialCom_LORVOVEL_01.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode, out bTempPointer);
                            UpdateCalibrationData(uiTemp, bTempPointer);
                            break;

                        case (Byte)CHANNEL_DEBUG:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_LORVOVEL_01.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            break;

                        case (Byte)CHANNEL_GPIO_STATUSWORD:
                            DevReadBackData.uiaDebugGpioStatus = SerialCom_LORVOVEL_01.RxMsg_ReadGPIOStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCode);
                            break;

                        case (byte)eReturnBootloaderMessageCode.BOOTLOADERREPLY: // this should be the last channel id of this "else" branch, because there are several eBldRetCmd...
                            // Routed by bBroadCastEnabled. The broadcast handler also receives the
                            // sender address, because it tracks several devices.
                            if (Bootloader != null || BootloaderBroadcast != null)
                            {
                                if (bBroadCastEnabled == false)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                else
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }

                            break;

                        default:
                            break;
                    }
                }


                // The tail advances last and wraps at DEV_RX_BUF_SIZE, which frees the slot for
                // AddRxedEvent.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {          
            ucDeviceTCP.DoEvents();
        }

        #endregion

        #region Communication Execution
        public override void StopCommunication()
        {           
            // Active polling is stopped first, and the control's read-back controls are enabled
            // again. Then pending transmissions are discarded, and the serial layer and its read
            // and write thread flags are switched off.
            if(bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_LORVOVEL_01.ResetTxBuffer();
            SerialCom_LORVOVEL_01.EnableSerialCom(false);

            SerialCom_LORVOVEL_01.bReadThreadEnable = false;
            SerialCom_LORVOVEL_01.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Same shutdown as StopCommunication, but it neither discards the transmit buffer nor
            // touches polling. A failure while closing the log is ignored.
            SerialCom_LORVOVEL_01.EnableSerialCom(false);
            SerialCom_LORVOVEL_01.bReadThreadEnable = false;
            SerialCom_LORVOVEL_01.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile) LogToFile.CloseFile();
            }
            catch
            {}
        }

        public override void EnableCommunication()
        {
            // Enables the serial layer first, then runs the base class's own enabling.
            SerialCom_LORVOVEL_01.EnableSerialCom(true);
            base.EnableCommunication();
        }
        #endregion

        #region Search Functions
        public void SearchBus()
        {
            // Ignored while a search is running. All devices are stopped, and after 500 ms this
            // one alone is enabled. Scanning starts at address 1, and the list is cleared so that
            // only devices that answer appear in it.
            if (!bSearchEnabled && !tmrSearch.IsEnabled)
            {
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", sp_StatusLog);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // A tick does nothing while the search is off or while SerialCom_LORVOVEL_01.bRxEnable
            // is set, so each query waits for that flag to clear.
            if (bSearchEnabled&& !SerialCom_LORVOVEL_01.bRxEnable)
            {
                const byte MIN_ADDRESS_TO_BE_SEARCHED = 0x80;
                const byte MAX_ADDRESS_TO_BE_SEARCHED = 0x96;
                // Addresses 1 to 127 are queried, one per tick. Progress is the next address times
                // 100 over 127: after address 1 it shows 1, and after address 127 it shows 100.
                if (bAddressToSearch < MIN_ADDRESS_TO_BE_SEARCHED)
                {
                    SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bAddressToSearch, (Byte)CHANNEL_FIRMWARE_REV, 0);
                    bAddressToSearch++;
                    ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch * 100) / (MIN_ADDRESS_TO_BE_SEARCHED - 1)) );
                }
                else if (bAddressToSearch < MAX_ADDRESS_TO_BE_SEARCHED)
                {
                    // Addresses 0x80 to 0x95 are counted without sending anything, which gives 22
                    // more ticks for late replies.
                    bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so later firmware
                    // replies are still logged as search results before the search ends.
                    if(SerialCom_LORVOVEL_01.NoMoreMessagesExpected())
                    {
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", sp_StatusLog);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count, sp_StatusLog);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", sp_StatusLog);
                    }
                }
            }
        }


        #endregion

        #region BulkWrite
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiControlWord = 0;
            Byte[] baData = new Byte[2];

            // Packs bControlWordBits[x] into bit x for x from 0 to 15, so the array needs at least
            // 16 entries. For example, only entries 0 and 4 true gives 0x0011, sent as 0x00 and
            // 0x11.
            for (byte x = 0; x < 16; x++)
            {
                uiControlWord |= (UInt16)(Convert.ToUInt16(bControlWordBits[x]) << x);
            }
            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);
            ucDeviceTCP.UpdateStatusLog("--------------------", sp_StatusLog);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", sp_StatusLog);
            // The word goes either to every address in the connected-device list, each parsed back
            // from its string, or only to this device.
            if (bSetToAllDevices)
            {
                for (int x = 0; x < DevReadBackData.DevicesConnectedList.Count; x++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[x].sAddress, sp_StatusLog);

                    SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[x].sAddress), (Byte)CHANNEL_CONTROL_WORD, baData, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr, sp_StatusLog);
                SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (Byte)CHANNEL_CONTROL_WORD, baData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", sp_StatusLog);

        }

        public void AddDeviceToUploadList(Byte bAddress)
        {
            // Adds the address unselected with firmware revision 0. Duplicates are not checked.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }

        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            return (ushort)DevReadBackData.DevicesConnectedList.Count();
        }

        public void RunUpload()
        {
            // Every managed device is stopped, and the transmit buffer is reset after each one, so
            // nothing queued earlier mixes with the upload. Then broadcast mode is set and
            // communication is enabled again for this device.
            for (int x = 0; x < DeviceManager.DevList.Count; x++)
            {
                DeviceManager.DevList[x].StopCommunication();
                SerialCom_LORVOVEL_01.ResetTxBuffer();
            }
            bBroadCastEnabled = true;
            EnableCommunication();

            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                // The broadcast upload targets every address in the connected-device list, parsed
                // from its string form. An address that is not a number from 0 to 255 throws.
                byte[] temp = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int x = 0; x < DevReadBackData.DevicesConnectedList.Count; x++)
                {
                    temp[x] = Convert.ToByte(DevReadBackData.DevicesConnectedList[x].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(temp);
            }
        }

        public void BreakUpload()
        {
            // In both branches communication is stopped first, and then the selected bootloader is
            // told to break off.
            if (!bBroadCastEnabled)
            {
                StopCommunication();
                Bootloader.BreakUpload();
            }
            else
            {
                StopCommunication();
                BootloaderBroadcast.BreakUpload();
            }
            // The flag is cleared after either branch only when a single-device bootloader
            // exists, so the next Upload never selects a missing one.
            if (Bootloader != null)
                bBroadCastEnabled = false;
        }

        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            // Sets the interval through the property, which retimes tmrRead. A value of 0 also
            // ends endless reading, so the next tick stops the timer.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0) bReadEndless = false;

        }
        #endregion
    }
}
