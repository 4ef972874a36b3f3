/*
 * Models one power supply on a serial bus. It keeps control flags, read-back values, chart series
 * and an EEPROM table, sends requests through static SerialCom_TCP4000_H090 calls, and handles the
 * replies later. AddRxedEvent stores received frames in a fixed ring buffer, and a 10 ms
 * dispatcher timer drains one entry per tick in ExecuteRxedMessages. That method dispatches on the
 * channel code in data byte 6 and updates DevReadBackData, saMonitorReadBackValues, log fields,
 * EEPROM rows, calibration values or the bootloader. While bReadEndless is set, tmrRead repeats
 * ReadAllData every ulReadInterval; each round charts and logs the values already received, then
 * sends new read requests. SearchBus drives a third timer that polls bus addresses, and every
 * control-flag setter resends the whole control word on channel 17.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting;


namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Description of Device_TCP4000_H090.
    /// </summary>
    public class Device_TCP4000_H090 : Device_Template
    {
        #region Constants
        //general configuration GUI.
        public const bool GUI_FOR_CUSTOMER = true; //if true only shows the Customer tab, else shows all.
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Backing field for bCustomerOnly. When true, ReadEeprom and ClearEeprom pass it as the
        /// last argument of every EEPROM request, and WriteEeprom passes it instead of its
        /// bDebugCustomerOnly argument.
        /// </summary>
        private Boolean _bCustomerOnly;

        //initilization
        public const byte DEV_RX_BUF_SIZE = 20; 
        /// <summary>
        /// Sizes saTxMessageBuf. DEV_RX_BUF_SIZE above sets the capacity of the received-event
        /// ring. One ring slot always stays free so that full can be told from empty, so at most 19
        /// events wait at once.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;

        //EEPROM
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// ReadEeprom uses this to split the 256-byte EEPROM into 256 / 32 = 8 page requests, at
        /// offsets 0, 32, ..., 224, each passing 32 / 2 = 16 as its count argument.
        /// </summary>
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        //Bootloader Object
        public Bootloader_TCP4000_H090 Bootloader;
        /// <summary>
        /// This class never assigns either bootloader field. Channel 26 replies go to
        /// BootloaderBroadcast while bBroadCastEnabled is set, otherwise to Bootloader if it is not
        /// null.
        /// </summary>
        public Bootloader_TCP4000_H090_Broadcast BootloaderBroadcast;

        /// <summary>
        /// While true, tmrRead_Tick keeps the timer enabled and calls ReadAllData on every tick.
        /// Clearing it lets the next tick disable the timer without reading.
        /// </summary>
        private Boolean _bReadEndless;
        /// <summary>
        /// Read period in milliseconds. A value of 0 means single reads only: ReadDeviceData then
        /// performs one read, ClearErrors fetches channel 3 itself, and SetSeriesLength keeps the
        /// old series length.
        /// </summary>
        private uint _ulReadInterval;

        /// <summary>
        /// Standby, inhibit and OVP flags are encoded by CreateControlWord as bits 0, 1 and 4.
        /// UpdateStatusWord overwrites standby, inhibit and 2-phase from status bits 6, 5 and 7
        /// whenever a status word arrives.
        /// </summary>
        private Boolean _bStandByEn;
        private Boolean _bInhibitEn;
        private Boolean _b2PhaseEn;
        /// <summary>
        /// Bits 2 and 3 of the control word come from this request flag, not from _b2PhaseEn. Only
        /// _b2PhaseEn is refreshed from the status word, so the two can differ after a read-back.
        /// </summary>
        private Boolean _b2PhaseEnRequest;
        /// <summary>
        /// Set to true only for the length of ClearErrors, so that the output-voltage message sent
        /// there carries it as true. The other output-voltage messages pass its current value,
        /// normally false.
        /// </summary>
        private Boolean _bClearErrorsAllConnectedPS;
        /// <summary>
        /// Starts true. SetStandByAllConnectedPS inverts it before sending, so its first call sends
        /// false in the argument position where SetOutputVoltage always sends true.
        /// </summary>
        private Boolean _bOutputEnAllConnectedPS = true;
        private Boolean _bOVPEn;

        private Boolean _bLockThread = true;
        /// <summary>
        /// Gates every log write in this class. EnableLog sets it only after the log file check
        /// succeeds and the header is written.
        /// </summary>
        public Boolean _bEnableLogToFile;
        /// <summary>
        /// Selects which bootloader object receives channel 26 replies and which one BreakUpload
        /// addresses.
        /// </summary>
        private Boolean _bBroadCastEnabled;
        /// <summary>
        /// While set, channel 16 replies add entries to DevicesConnectedList instead of setting
        /// sFWrev, and SearchBus refuses to start another search.
        /// </summary>
        private Boolean _bSearchEnabled;
        /// <summary>
        /// Next address polled by tmrSearch_Tick. It counts from 1 to 150: addresses 1 to 127 are
        /// polled, and 128 to 149 are idle ticks before the end check.
        /// </summary>
        private Byte bAddressToSearch;
        private Byte bAddressToSearchWithReplyReceived;

        private const Boolean SAVE_VOUT_TO_EEPROM = true;
        private const Boolean NO_SAVE_VOUT_TO_EEPROM = false;
        
        public string[] sReadIntervals = { "once","250","500","1000","2000","5000","custom"};
        /// <summary>
        /// The order and content differ from saMonitorReadBackValues (Vout is 3 here and 7 there),
        /// so an index into this list cannot be used directly as iSeriesSourceValIdx.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint","Freq L12","Freq L23"};
        #endregion Constants

        #region Variables
        
        /// <summary>
        /// Indices of the received-event ring. AddRxedEvent writes at Head and advances it,
        /// ExecuteRxedMessages reads at Tail and advances it, and equal values mean the ring is
        /// empty. Both wrap to 0 at DEV_RX_BUF_SIZE.
        /// </summary>
        public Byte bDeviceRxMsgEventsBufTail;
        public Byte bDeviceRxMsgEventsBufHead;
        public System.Threading.Thread RxMsgExecuteThread;

        /// <summary>
        /// Last valid channel 3 reading, multiplied by 1000 / the channel 3 unit; if that unit were
        /// 100, a raw 5000 would give 50000. ClearErrors resends this as the output voltage. It
        /// stays 0 until a channel 3 reply other than 0xffff is processed.
        /// </summary>
        private UInt32 ulVref;
        private ucDevice_TCP4000_H090 ucDeviceTCP;
        
        public Boolean bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        public UInt32 ulReadInterval
        {
            get { return _ulReadInterval; }
            set { _ulReadInterval = value; 
                // The new interval applies to tmrRead at once. An interval of 0 gives a zero
                // TimeSpan, so the callers that set 0 also clear bReadEndless.
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval); }
        }
        public Boolean bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }
        public Boolean bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }
        public Boolean bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }
        public Boolean b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }
        public Boolean b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }
        public Boolean bOVPEn
        {
            get { return _bOVPEn; }
            set { _bOVPEn = value; }
        }
        public Boolean bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        public Boolean bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }
        public Boolean bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }
        public Boolean bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        public Boolean bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        public Boolean bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set { _bSearchEnabled = value; }
        }
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        /// <summary>
        /// Passed with every single-address output-voltage message. SetOutputVoltageGlobal does not
        /// take it.
        /// </summary>
        public Boolean bEnable2ndCOM;
        /// <summary>
        /// EnableLog(true) replaces this object and EnableLog(false) sets it to null; the other log
        /// calls run only while bEnableLogToFile is set.
        /// </summary>
        public LogFile_TCP4000_H090 LogToFile = new LogFile_TCP4000_H090();
        /// <summary>
        /// Shared by import and export; each of them sets sFilePath before opening the file.
        /// </summary>
        public EepromFile_TCP4000_H090 EepromFile = new EepromFile_TCP4000_H090();
        /// <summary>
        /// EnableCalibrationMode toggles this flag. DisableCalibrationMode only clears it and sends
        /// nothing.
        /// </summary>
        public Boolean bCalibrationModeEnabled;
        /// <summary>
        /// All three timers are DispatcherTimers, so their Tick handlers run one at a time on the
        /// dispatcher of the thread that created this device.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Three chart slots, numbered 1 to 3 by SetChartSeriesSource and SetSeriesLength and 0 to
        /// 2 here. uiSeriesLength is 0 until SetSeriesLength sets it.
        /// </summary>
        public ChartSeries[] saChartSeries = { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) };
        /// <summary>
        /// UI binding target. ExecuteRxedMessages writes the formatted display strings, status
        /// words and the device list into it.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Rows of the EEPROM grid. UpdateEepromData treats a row's position in EepromContent as
        /// its EEPROM address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        /// <summary>
        /// Indexed by eReadbackValueIdx. ExecuteRxedMessages stores the newest value of each
        /// channel here, and UpdateChart and LogDataToFile read these values.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = 
        {
            new MonitorReadBackValue("Vin L12",0,0,false),
            new MonitorReadBackValue("Vin L23",0,0,false),
            new MonitorReadBackValue("Vin L31",0,0,false),
            new MonitorReadBackValue("Freq L12",0,0,false),
            new MonitorReadBackValue("Freq L23",0,0,false),
            new MonitorReadBackValue("Freq L31",0,0,false),
            new MonitorReadBackValue("Tamb",0,0,false),
            new MonitorReadBackValue("Vout",0,0,false),
            new MonitorReadBackValue("Iout",0,0,false),
            new MonitorReadBackValue("Pout",0,0,false),
            new MonitorReadBackValue("Vint",0,0,false),
            new MonitorReadBackValue("Vref",0,0,false),
            new MonitorReadBackValue("Tsec",0,0,false)
        };
        /// <summary>
        /// Channel value identifiers
        /// </summary>
        public enum eReadbackValueIdx
        {
            /// <summary>
            /// The order must match the entries of saMonitorReadBackValues. ExecuteRxedMessages
            /// also uses eVint (10) as an index into Protocol_TCP4000_H090.saChannels to find the
            /// Vint scale.
            /// </summary>
            eVinL12 = 0,
            eVinL23,
            eVinL31,
            eFreqL12,
            eFreqL23,
            eFreqL31,
            eTamb,
            eVout,
            eIout,
            ePout,
            eVint,
            eVref,
            eTsec,
        };

        /// <summary>
        /// Class for Chart Parameters
        /// </summary>
        public struct ChartSeries
        {
            /// <summary>
            /// Plotted points as (elapsed seconds, value) pairs.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues. A negative value keeps the slot from plotting in
            /// UpdateChart.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Running x coordinate in seconds. Each plotted point advances it by ulReadInterval /
            /// 1000, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling: the integer part of the largest value seen, plus 1. It only grows
            /// until SetChartSeriesSource resets it.
            /// </summary>
            public UInt16 uiMaxValue;
            /// <summary>
            /// Maximum number of points to keep, computed by SetSeriesLength.
            /// </summary>
            public UInt16 uiSeriesLength;

            /// <summary>
            /// Class initialize
            /// </summary>
            /// <param name="_series">chart data values</param>
            /// <param name="_iSeriesSourceValIdx">series source value identifier</param>
            /// <param name="_uiChartTimeBase">time base</param>
            /// <param name="_bSeriesEnabled">if series is enabled or not</param>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                // Both limits start at 0, so until SetSeriesLength runs, each UpdateChart call
                // trims straight back down and the series keeps only its newest point.
                uiSeriesLength = 0;
            }
        }
        /// <summary>
        /// Class for  readback values for charts. 
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            /// <summary>
            /// Newest value. Vout, Iout and Vint are already divided by their channel unit; the
            /// other channels, including Vref, hold the raw reading.
            /// </summary>
            public double uiVal;
            public UInt16 uiChartIdx;
            public Boolean bShowInChart;
            /// <summary>
            /// Class initialize
            /// </summary>
            /// <param name="_sValName">value name</param>
            /// <param name="_uiVal">value</param>
            public MonitorReadBackValue(string _sValName, double _uiVal, UInt16 _uiChartIdx, Boolean _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        /// <summary>
        /// Class for Received message events
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount,
        };
        /// <summary>
        /// Class for device message events - FW_Reset, Input_Unpowered, Temperature_Fault
        /// </summary>
        public struct sRxMsgEvent
        {
            public Byte bDevAddress;
            /// <summary>
            /// Stored with each event, but ExecuteRxedMessages dispatches on the channel code in
            /// baData[6], not on this id.
            /// </summary>
            public Byte bEventID;
            public Byte[] baData;
        }
        public Protocol_TCP4000_H090.RxMessage[] saTxMessageBuf =
            new Protocol_TCP4000_H090.RxMessage[DEV_TX_BUF_SIZE];
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        #endregion Variables

        #region Functions

        /// <remarks>
        /// default contructor
        /// </remarks>
        public Device_TCP4000_H090(ucDevice_TCP4000_H090 ucDev, Byte bDeviceAddress)
        {
            // The address must be set before DeviceInitialize, because that method adds it as the
            // first, selected entry of the connected-device list.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            // ucDevice and ucDeviceTCP both refer to the control passed in.
            ucDevice = ucDev;
            ucDeviceTCP = ucDev;
        }
        /// <summary>
        /// Both constructors assign ucDeviceTCP. Methods that call into the control
        /// (SelectTab, ReadAllData, SearchBus, the search tick and others) depend on it.
        /// </summary>
        public Device_TCP4000_H090(string sDeviceName, Byte bDevId, Byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // The control is built after DeviceInitialize, so it receives a device whose timers
            // and data objects already exist.
            ucDevice = new ucDevice_TCP4000_H090(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP4000_H090)ucDevice;
        }

        /// <remarks>
        /// Initialize the Device variables. Default setting will be refresh every 1000ms
        /// Eable Tick events of RxCOM-bufffer and Search-events
        /// </remarks>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;    // support GUI in an tab item
            
            /* Initialize tmrRead */
            tmrRead.Tick += tmrRead_Tick;
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // The timer is started and then disabled at once, so it does not tick until
            // ReadDeviceData sets IsEnabled.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            /* Initialize tmrExecuteRxedData */
            bRxMsgExecuteThreadEnable = true;
            tmrExecuteRxedData.Tick += tmrExecuteRxedData_Tick;
            // Each tick processes at most one queued event, so a full ring of 19 events takes
            // about 190 ms to drain.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns this timer's dispatcher, which is the
            // thread that constructed the device.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;
            
            /* Initialize tmrSearch */
            tmrSearch.Tick += tmrSearch_Tick;
            // While a search runs, one address is polled per 10 ms tick, and only while no reply
            // is pending.
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;
            
            // Set through the property so that tmrRead also gets the 1000 ms interval.
            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // initialize chart with dummy value
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
            
            // add default connected devices to list
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
                {
                    sAddress = bDevAddr.ToString(),
                    uiFwRevision = 0,
                    bSelected = true,
                });
        }

        public override void SelectTab(Byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }

        public override Byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// Accepts 28000 to 102000 inclusive, the scaled form kept in ulVref. For example, 50000 is
        /// sent and the method returns true; 27999 or 0 returns false and nothing is transmitted.
        /// The fourth argument is always true here.
        /// </summary>
        public Boolean SetOutputVoltage(double dVoltage, Boolean bSaveToEeprom)
        {
            if (dVoltage >= 28000 && dVoltage <= 102000)
            {
                SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM,bSaveToEeprom);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends to address 0xff with no range check and without bEnable2ndCOM. ResetAddress and
        /// SetAddress use the same address.
        /// </summary>
        public void SetOutputVoltageGlobal(double dVoltage, Boolean bSaveToEeprom)
        {
            SerialCom_TCP4000_H090.TxMsg_SetOutputVoltageGlobal(0xff, dVoltage, true, bClearErrorsAllConnectedPS,bSaveToEeprom);
        }

        /// <summary>
        /// Flips the shared flag and sends voltage 0 with it. It then requests the status word on
        /// channel 19, whose reply refreshes the standby, inhibit and 2-phase flags through
        /// UpdateStatusWord.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch19, 0);
        }

        /// <summary>
        /// Toggles standby and then writes the complete control word, so inhibit, the 2-phase
        /// request and OVP are resent with their current values. The 100 ms sleep blocks the
        /// calling thread before channel 17 is requested back. The return value is the new local
        /// flag, not a confirmed device state.
        /// </summary>
        public Boolean SetStandBy()
        {
            Byte[] baValue = {0,0};
            UInt16 usData = 0;

            bStandByEn = !bStandByEn;
            usData = CreateControlWord(false);
            // The word goes high byte first. For example, standby and OVP set with no 2-phase
            // request gives 1 + 8 + 16 = 0x0019, sent as {0x00, 0x19}.
            baValue[0] = (byte)(usData >> 8);
            baValue[1] = (byte)(usData & 0x00ff);
            
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, usData);
            
            return bStandByEn;
        }

        /// <summary>
        /// Same write, wait and read-back sequence as SetStandBy, with the inhibit flag (bit 1)
        /// toggled instead.
        /// </summary>
        public Boolean SetInhibit()
        {
            Byte[] baValue = { 0, 0 };
            UInt16 usData = 0;

            bInhibitEn = !bInhibitEn;
            usData = CreateControlWord(false);
            baValue[0] = (byte)(usData >> 8);
            baValue[1] = (byte)(usData & 0x00ff);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, usData);
            
            return bInhibitEn;
        }

        /// <summary>
        /// Toggles both the displayed flag and the request flag. Only the request flag is encoded,
        /// into bits 2 and 3, which always take opposite values.
        /// </summary>
        public Boolean Set2Phase()
        {
            Byte[] baValue = { 0, 0 };
            UInt16 usData = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            usData = CreateControlWord(false);
            baValue[0] = (byte)(usData >> 8);
            baValue[1] = (byte)(usData & 0x00ff);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, usData);
            
            return b2PhaseEn;
        }

        /// <summary>
        /// Resends the current flags unchanged with bit 15 set by CreateControlWord(true). It
        /// returns true regardless of any reply.
        /// </summary>
        public Boolean SaveControlConfiguration()
        {
            Byte[] baValue = { 0, 0 };
            UInt16 usData = 0;

            usData = CreateControlWord(true);
            baValue[0] = (byte)(usData >> 8);
            baValue[1] = (byte)(usData & 0x00ff);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, usData);
            
            return true;
        }

        public Boolean SetOVP()
        {
            Byte[] baValue = { 0, 0 };
            UInt16 usData = 0;

            bOVPEn = !bOVPEn;
            usData = CreateControlWord(false);
            baValue[0] = (byte)(usData >> 8);
            baValue[1] = (byte)(usData & 0x00ff);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, usData);
            
            return bOVPEn;
        }

        /// <summary>
        /// Builds the word from the local flags; bit 3 is the inverse of bit 2, so exactly one of
        /// them is set. For example, inhibit and the 2-phase request set with saving requested
        /// gives 0x0002 | 0x0004 | 0x8000 = 0x8006.
        /// </summary>
        private UInt16 CreateControlWord(Boolean bSave)
        {
            UInt16 usDataBuf = 0;
            
            usDataBuf |= Convert.ToUInt16(this.bStandByEn);
            usDataBuf |= (UInt16)(Convert.ToUInt16(this.bInhibitEn) << 1);
            usDataBuf |= (UInt16)(Convert.ToUInt16(this.b2PhaseEnRequest) << 2);
            usDataBuf |= (UInt16)(Convert.ToUInt16(!this.b2PhaseEnRequest) << 3);
            usDataBuf |= (UInt16)(Convert.ToUInt16(this.bOVPEn) << 4);

            if (bSave)
            {
                usDataBuf |= 0x8000;
            }
            
            return usDataBuf;
        }

        /// <summary>
        /// The clear flag is raised only for the single output-voltage message sent here. With an
        /// interval of 0 there is no polling, so channel 3 is requested and the queue is advanced
        /// here. With polling on, the last polled value is used. Returns false when ulVref lies
        /// outside the accepted range, including 0 before any channel 3 reply; then no clear
        /// request goes out.
        /// </summary>
        public Boolean ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            
            if (ulReadInterval == 0)
            {
                ReadVout();
                // Handles one event from the queue on the calling thread, ahead of the 10 ms
                // timer.
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            /* Reset Output Values */
            Boolean bSent = SetOutputVoltage(Convert.ToDouble(ulVref),false);

            bClearErrorsAllConnectedPS = false;

            return bSent;
        }

        /// <summary>
        /// Stores the raw word and copies bits 5, 6 and 7 into inhibit, standby and 2-phase. For
        /// example, status 0x00A0 sets inhibit and 2-phase and clears standby. The 2-phase request
        /// flag is left alone, so the next control word still uses it.
        /// </summary>
        public Boolean UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;

            bInhibitEn  = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn  = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn   = Convert.ToBoolean((uiStatus >> 7) & 0x01);

            return true;
        }

        /// <summary>
        /// Reads four big-endian 16-bit words from the first eight bytes, so baStatus needs at
        /// least eight entries. For example, {0x12, 0x34, ...} gives 0x1234 as the first word.
        /// </summary>
        public void UpdateDebugStatusWords(Byte[] baStatus)
        {
            UInt16[] uiaValue = { 0, 0, 0, 0 };

            for (int i = 0; i < 4; i++)
            {
                uiaValue[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiaValue;
        }

        /// <remarks>
        /// This function will be called for poppulating EEPROM GRID VIEW
        /// </remarks>
        public void AddEepromData(Byte[] baStatus, UInt16 uiAddress)
        {
            // Appends one row per byte with address uiAddress + i, in hex, decimal and character
            // form; a null array adds nothing. Replies arrive one page at a time, so the rows
            // follow the order in which the replies are processed.
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + i).ToString(),
                        sValHex = (baStatus[i]).ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = (baStatus[i]).ToString()
                    });
                }
            }
        }

        public void UpdateEepromData(Byte bVal, Byte bAddress)
        {
            // Replaces the row at list position bAddress, which matches the EEPROM address only
            // when the table was filled from address 0 in order. Positions past the end are
            // ignored.
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = (new EepromData()
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                });
            }
        }

        /// <summary>
        /// Clears the table first, so a failed import leaves it empty. The import fails when the
        /// file cannot be opened, holds more than 256 entries, or contains a value that does not
        /// convert to a byte. The decimal text is kept exactly as read.
        /// </summary>
        public Boolean ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                if(EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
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

        /// <summary>
        /// Writes one line per row, filling only fields 0, 5 and 6 of the line template with the
        /// address, hex and decimal text. Returns false when opening fails or any write throws.
        /// </summary>
        public Boolean ExportEepromTable(string sFileName)
        {
            Boolean bRtVal = false;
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
                    bRtVal = true;
                }
                catch
                {
                    bRtVal = false;
                }
            }
            else
            {
                return false;
            }
            return bRtVal;
        }

        /// <summary>
        /// Accepts pointers 0 to 16 only; other pointers are dropped. The array is assigned back
        /// through the property after the element changes, so the property setter runs again.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, Byte bCalibrPointer)
        {
            if(bCalibrPointer < 17)
            {
                UInt16[] temp = DevReadBackData.uiaCalibrationConstantsValues;
                temp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = temp;
            }
        }

        /// <summary>
        /// Returns false, sending nothing, while serial communication is disabled. Continuous mode
        /// needs both bReadEndless and a non-zero interval: it enables tmrRead, opens the log and
        /// reads once at once, leaving the file open until ReadDeviceDataStop. Otherwise a single
        /// round is read, with the log opened and closed around it.
        /// </summary>
        public Boolean ReadDeviceData()
        {
            //sending GetVout command to all connected Devices
            if (SerialCom_TCP4000_H090.bSerialComEnabled)
            {
                if (this.bReadEndless && this.ulReadInterval > 0) // if false only one reading procedure performed 
                {
                    this.tmrRead.IsEnabled = true;

                    if(bEnableLogToFile)
                        LogToFile.OpenFile(true);
                    ChartLogInit();

                    ReadAllData();
                }
                else // just perform one time read
                {
                    if (bEnableLogToFile)
                        LogToFile.OpenFile(true);

                    // ReadAllData logs and charts the values already held before it sends its
                    // requests, so a single read logs the results of earlier replies.
                    ReadAllData();

                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Setting the interval to 0 also zeroes tmrRead.Interval. The timer itself is switched off
        /// by its next tick, which sees bReadEndless false.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }

        /// <remarks>
        /// This function will read data of all necessary channels
        /// </remarks>
        public void ReadAllData()
        {
            // Axes, chart points and the log line are updated from the values received so far. The
            // requests below are answered later through the event queue.
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            UpdateChart();
            LogDataToFile();

            // Requests are sent in this order: input voltages (ch4 to ch6), frequencies (ch7 to
            // ch9), Vout, Iout, Pout and Vref (ch0 to ch3), Vint (ch10), error words and
            // temperatures (ch11, ch12, ch20, ch21), warnings (ch13), then control word (ch17),
            // status word (ch19) and debug words (ch24).
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch4, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch5, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch6, 0);
           
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch7, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch8, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch9, 0);

            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch0, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch1, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch2, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch3, 0);

            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch10, 0);
            
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch11, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch12, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch20,0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch21, 0);

            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch13, 0);
            
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch17, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch19, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch24, 0);
        }

        /// <summary>
        /// Requests channel 3 and blocks the calling thread for 200 ms, then returns whatever
        /// uiVref text DevReadBackData holds. The reply changes that text only once
        /// ExecuteRxedMessages has processed it.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr,Protocol_TCP4000_H090.eChannel_ch3, 0);
            
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Column 0 is the current time, and columns 1 to 13 follow the order of
        /// saMonitorReadBackValues. If saLogFileData is shorter, the catch skips the remaining
        /// columns and the line is still written.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch
                {

                }
                LogToFile.WriteData();
            }
        }

        /// <remarks>
        /// opens and closes file for loging
        /// </remarks>
        public void EnableLog(Boolean bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP4000_H090(path, extension);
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

        /// <remarks>
        /// after first time opening the COM-port send ReadFWrevision Command
        /// </remarks>
        public void ReadFWrevision()
        {
            SerialCom_TCP4000_H090.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch16, 0);
        }

        /// <remarks>
        /// for search update GUI has to show the address as well
        /// </remarks>
        public void SetAddressForGUI(Byte bAddress)
        {
            bDevAddr = bAddress;
        }
        /// <summary>
        /// Returns fixed text that does not depend on any read-back value.
        /// </summary>
        public string GetDeviceInfo()
        {
            return
                 Environment.NewLine +
                 "   Input Voltage (Line to Line) :      3 x 180 - 528Vac / 47-63Hz  "+
                 Environment.NewLine + Environment.NewLine +
                 "   Output Voltage (adjustable):        30 - 100Vdc " + 
                 Environment.NewLine + 
                 "   Output Current :                    39A / 45A         " +
                 Environment.NewLine + 
                 "   Nominal Output Power:               3500W – Low Line (90V/39A) " +
                 Environment.NewLine +
                 "                                       4000W – High Line (90V/45A) " +
                 Environment.NewLine +
                 Environment.NewLine +
                 "   Operational Temperature:            0 – 55°C of case " +
                 Environment.NewLine +
                 "                                       0 - 70°C of ambient ";
        }
            
        #region Debug

        /// <summary>
        /// Puts the word index (bit / 16) in the high byte and the bit position (bit % 16) in the
        /// low byte. For example, bit 37 gives (2 &lt;&lt; 8) + 5 = 0x0205.
        /// </summary>
        public void ChangeStatusWordBit(Byte bBit)
        {
            SerialCom_TCP4000_H090.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)(((bBit / 16) << 8) + (bBit % 16)));
        }
        
        /// <summary>
        /// Writes a fixed two-byte value to channel 15 at address 0xff, with 0 as the last
        /// argument. The local address is not changed.
        /// </summary>
        public void ResetAddress()
        {
            byte[] x = { 0x33, 0x55 };
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(0xff, Protocol_TCP4000_H090.eChannel_ch15, x,0);
        }

        /// <summary>
        /// Stores the new address locally first, then writes it as the second data byte to channel
        /// 14 at address 0xff. The byte cast truncates larger values, so 300 becomes 44. A later
        /// channel 14 reply that does not echo this address sets the local address to 0.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            Byte[] x = { 0, 0 };
            bDevAddr = (Byte)uiPSAddr;
            x[0] = 0;// eeprom address byte 0
            x[1] = bDevAddr; // eeprom address byte 1
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(0xff, Protocol_TCP4000_H090.eChannel_ch14, x, 1);
        }
        #endregion Debug     

        /// <summary>
        /// Clears the table, then requests 8 pages of 32 bytes at offsets 0, 32, ..., 224, blocking
        /// 240 ms after each request. Rows appear only as the channel 22 and 23 replies pass
        /// through ExecuteRxedMessages, not inside this loop.
        /// </summary>
        public void ReadEeprom()
        {
            Byte[] baTemp = {};

            EepromData.EepromContent.Clear();
            for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; i++)
            {
                SerialCom_TCP4000_H090.TxMsg_ReadEepromData(
                    bDevAddr, 
                    (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), 
                    (DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2),
                    bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);

            }
        }

        /// <summary>
        /// Sends the table in 16-byte blocks at offsets 16 * i, taking each byte from the decimal
        /// text and waiting 100 ms after each block. Only full blocks are sent, so 40 rows send two
        /// blocks and leave out the last 8. Returns false for an empty table; a decimal entry that
        /// is not a number from 0 to 255 throws.
        /// </summary>
        public Boolean WriteEeprom(Boolean bDebugCustomerOnly)
        {
            Byte[] baTemp = new Byte[16];
            Eeprom wrToEeprom = new Eeprom();
            
            if (EepromData.EepromContent.Count > 0)
            {
                // create copy of Eepromdata
                wrToEeprom.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < (wrToEeprom.EepromContent.Count / 16); i++)
                {
                    for (int j = 0; j < baTemp.Length; j++)
                    {
                        baTemp[j] = Convert.ToByte(wrToEeprom.EepromContent[j + 16 * i].sValDec);
                    }
                    // bCustomerOnly, when set, overrides the caller's argument; otherwise
                    // bDebugCustomerOnly goes out with the block.
                    if (bCustomerOnly)
                    {
                        SerialCom_TCP4000_H090.TxMsg_WriteEepromData(
                        bDevAddr,
                        (byte)(16 * i),
                        (ushort)(baTemp.Length/2),
                        baTemp,
                        bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP4000_H090.TxMsg_WriteEepromData(
                        bDevAddr,
                        (byte)(16 * i),
                        (ushort)(baTemp.Length/2),
                        baTemp,
                        bDebugCustomerOnly);
                    }
                    Thread.Sleep(100);//wait too "program" data in to non volatile memory
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes 0xff to 16 blocks of 16 bytes at offsets 0 to 240, covering all 256 bytes, and
        /// waits 80 ms per block. The local table is not changed.
        /// </summary>
        public void ClearEeprom()
        {
            Byte[] baTemp = new Byte[16];

            for (int i = 0; i < baTemp.Length; i++)
            {
                baTemp[i] = 0xff;
            }

            for (int i = 0; i < 16; i++)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteEepromData(
                    bDevAddr,
                    (byte)(16 * i),
                    (ushort)(baTemp.Length/2),
                    baTemp,
                    bCustomerOnly);
                    Thread.Sleep(40);
                    Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
            
        }

        /// <summary>
        /// uiChartIdx counts from 1; any value outside 1 to 3 throws IndexOutOfRangeException. The
        /// method clears the points, restarts the time axis at 0 and resets the ceiling. A negative
        /// iReadbackValueIdx keeps the slot idle in UpdateChart.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            saChartSeries[uiChartIdx-1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx-1].series.Clear();
            saChartSeries[uiChartIdx-1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx-1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// For each enabled slot with a source index, this advances x by the read period in
        /// seconds, appends the current value, trims the oldest point once the length limit is
        /// reached, and raises the Y ceiling. For example, at a 500 ms period the points fall at
        /// 0.5, 1.0 and 1.5 s.
        /// </summary>
        public void UpdateChart()
        {
            // bring table charttimebase in seconds
            double timebase = (double)ulReadInterval/ 1000.0;

            // collect data after using witing to clear cache
            System.GC.Collect();

            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += timebase;
                // store data in chart structure 
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // restrict series to certain length
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The ceiling only rises. For example, a value of 47.6 is truncated to 47 by the
                // cast, so uiMaxValue becomes 48.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }

            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += (double)timebase;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }

            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += (double)timebase;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }

        /// <summary>
        /// Computes the points needed for uiChartRange seconds at the current period, plus 10%. For
        /// example, a 60 s range at 500 ms gives 60000 / 500 = 120, then 120 * 110 / 100 = 132.
        /// With an interval of 0 the old length is kept. Surplus points are removed at once.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((uint)uiChartRange * 1000) / ulReadInterval * 110 / 100);
            }
            UInt16 resourcecount = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;
            // When fewer points exist than the limit, the difference is negative and nothing is
            // removed.
            for (int i = 0; i < ((resourcecount) - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
            
        }
        
        /// <summary>
        /// Writes one constant and requests it back at once. The channel 25 reply reaches
        /// uiaCalibrationConstantsValues through UpdateCalibrationData. Pointers above 255 are
        /// truncated by the byte cast.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(bDevAddr, (Byte)uiCalibrPointer, uiData);
            SerialCom_TCP4000_H090.TxMsg_ReadCalibrationData(bDevAddr, (Byte)uiCalibrPointer, uiData);
        }
        
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(bDevAddr, (Byte)uiCalibrPointer, uiData);

        }

        /// <summary>
        /// Sends pointer 255 with data 0. That pointer lies outside the 0 to 16 range
        /// UpdateCalibrationData stores, so any reply to it would not update the array.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(bDevAddr, (Byte)255, 0);
        }
        
        /// <summary>
        /// Toggles the mode. Entering sends a fixed value to pointer 254 and leaving sends 0 to the
        /// same pointer; both cases then request channel 24, whose reply updates the debug status
        /// words. Returns the new local state.
        /// </summary>
        public Boolean EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            if(bCalibrationModeEnabled)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(bDevAddr, (Byte)254, 43605);
                /* to read back calibration password */
                SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch24, 0);
            }
            else if(!bCalibrationModeEnabled)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(bDevAddr, (Byte)254, 0);
                /* to read back calibration password */
                SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, Protocol_TCP4000_H090.eChannel_ch24, 0);
            }
            return bCalibrationModeEnabled;
        }

        public Boolean DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }


        /// <summary>
        /// Sends one read request per array element, pointers 0 to Length - 1. The replies fill the
        /// array as they are processed.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                 SerialCom_TCP4000_H090.TxMsg_ReadCalibrationData(bDevAddr, (Byte)i, 0);
            }
        }
        #region Event Handlers

        #region TimerballEvents

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // bReadEndless is checked on every tick, so clearing it stops the timer at the next
            // tick without another read.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }
        /// <summary>
        /// Sends one output-voltage message: an input of 1024 becomes 200 and any other input
        /// becomes 1024. The loop body runs once because a starts at 1 and is decremented to 0. The
        /// standby flag goes where SetOutputVoltage passes true.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
           uint a =1;
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
            else
                    uiVoltage = 1024;
                

                SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM,false);
            } while (--a > 0);
        }
        #endregion TimerballEvents

        public override void AddRxedEvent(Byte bAddr, Byte bEvent, Byte[] baData)
        {
            // Stores the caller's array reference, not a copy. The array must not be reused by the
            // caller until ExecuteRxedMessages has consumed this slot. When the buffer is full the
            // new event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // For example, with head 19 and tail 0 the check (19 + 1) % 20 == 0 holds and the
            // event is dropped. With tail 5 the event is stored in slot 19 and head wraps to 0.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Clearing bRxMsgExecuteThreadEnable stops this timer at its next tick, and nothing in
            // this class restarts it.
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
            // Stops both queue processing and periodic reads; events already queued stay in the
            // ring.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        #endregion Event Handlers

        /// <summary>
        /// Processes at most one event per call, the one at the tail, and always advances the tail,
        /// even for unrecognised channels. Codes below eChannel_ch230_eeprom_ch22_2phase are
        /// single-value channels; the rest are EEPROM, calibration, debug-word and bootloader
        /// replies. The code is turned into a channel id by scanning the first 27 entries of
        /// saChannels, and an unmatched code leaves bEvIdx at 0.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            Byte bChCode = 0;
            Byte bEvIdx = 0;

            UInt16 ValueUint = 0;
            Byte bUnused = 0;
            Byte bCalibrPointer = 0;
            Double ValueDouble = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                // baData needs at least 7 bytes for this check, and channel 16 frames also need
                // bytes 8 and 9.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] 
                    < Protocol_TCP4000_H090.eChannel_ch230_eeprom_ch22_2phase)
                {
                    bChCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 27; i++)
                    {
                        if (bChCode == Protocol_TCP4000_H090.saChannels[i].bChannel_code)
                        {
                            bEvIdx = (Byte)Protocol_TCP4000_H090.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bEvIdx)
                    {
                        case (byte)Protocol_TCP4000_H090.eChannel_ch4:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = ValueUint;
                            // Input voltages and temperatures are shown with one decimal place,
                            // frequencies and power as integers, and the unit-scaled values with
                            // two decimals.
                            DevReadBackData.uiVinL1 = ValueUint.ToString("0.0");
                            if (bEnableLogToFile)
                            {
                                // Log slots 1 to 18 are filled here as replies arrive. They are
                                // separate from saLogFileData, which LogDataToFile writes.
                                LogToFile.saFileLogValues[1].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch5:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = ValueUint;
                            DevReadBackData.uiVinL2 = ValueUint.ToString("0.0");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[2].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch6:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = ValueUint;
                            DevReadBackData.uiVinL3 = ValueUint.ToString("0.0");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[3].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch7:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = ValueUint;
                            DevReadBackData.uiFreqL1 = ValueUint.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[4].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch8:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = ValueUint;
                            DevReadBackData.uiFreqL2 = ValueUint.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[5].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch9:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = ValueUint;
                            DevReadBackData.uiFreqL3 = ValueUint.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[6].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch0:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            // Vout is divided by the unit of saChannels[0], and Iout below by the
                            // unit of saChannels[1].
                            ValueDouble = (double)ValueUint / (Protocol_TCP4000_H090.saChannels[0].uiUnit);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = ValueDouble;
                            DevReadBackData.uiVout = ValueDouble.ToString("0.00");
                            if (bEnableLogToFile)
                            {
                                // The log gets the raw reading while the display and monitor get
                                // the scaled value. Iout is the exception and logs the scaled
                                // value.
                                LogToFile.saFileLogValues[8].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch1:
                            ValueDouble = (double)SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused) / (Protocol_TCP4000_H090.saChannels[1].uiUnit);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = ValueDouble;
                            DevReadBackData.uiIout = ValueDouble.ToString("0.00");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[9].sVal = ValueDouble.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch10:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            // The divisor comes from saChannels[10], the index of eVint.
                            ValueDouble = (double)ValueUint / (Protocol_TCP4000_H090.saChannels[(int)Device_TCP4000_H090.eReadbackValueIdx.eVint].uiUnit);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = ValueDouble;
                            DevReadBackData.uiVint = ValueDouble.ToString("0.00");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[11].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch2:
                            ValueUint  = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = ValueUint;
                            DevReadBackData.uiPout = ValueUint.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[10].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch20:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = ValueUint;
                            DevReadBackData.uiTamb = ValueUint.ToString("0.0");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[7].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch21:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = ValueUint;
                            DevReadBackData.uiTsec = ValueUint.ToString("0.0");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[13].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch3:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            // 0xffff counts as no valid reading and leaves ulVref, the monitor
                            // value and the display unchanged.
                            if (ValueUint != 0xffff)
                            {
                                // ulVref keeps the reading in the scaled form that
                                // SetOutputVoltage range-checks; the monitor value keeps the raw
                                // reading.
                                ulVref = (UInt32)(ValueUint * (1000 / Protocol_TCP4000_H090.saChannels[3].uiUnit));
                                ValueDouble = (double)ValueUint / (double)Protocol_TCP4000_H090.saChannels[3].uiUnit;
                                saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = ValueUint;
                                DevReadBackData.uiVref = ValueDouble.ToString("0.00");
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[12].sVal  = ValueUint.ToString();
                                }
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch11:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            DevReadBackData.uiErrorIndicator1 = ValueUint;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[15].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch12:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            DevReadBackData.uiErrorIndicator2 = ValueUint;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[16].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch13:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            DevReadBackData.uiWarningIndicator = ValueUint;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[17].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch17:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            DevReadBackData.uiControlWord = ValueUint;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[18].sVal = ValueUint.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch19:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            DevReadBackData.uiStatusWord = ValueUint;
                            UInt16 status =  ValueUint;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[14].sVal = ValueUint.ToString();
                            }
                            // Also refreshes the local standby, inhibit and 2-phase flags that the
                            // next control word is built from.
                            UpdateStatusWord(status);
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch16:
                            // Combines data byte 8 as the low byte and byte 9 as the high byte. This
                            // numeric revision is stored only for search results; outside a search
                            // the text from RxMsg_SendFwValue is shown instead.
                            ValueUint = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[8] & Protocol_TCP4000_H090.BIN_00000000_11111111)
                                + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[9] << 8));
                            if (!bSearchEnabled)
                            {
                                DevReadBackData.sFWrev = SerialCom_TCP4000_H090.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                               
                            }
                            else
                            {
                                // Each reply during a search is written to the status log and
                                // listed as an unselected device with its numeric revision.
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP4000_H090.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused), 1);
                                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
                                {
                                    sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(),
                                    uiFwRevision = ValueUint,
                                    bSelected = false,
                                });
                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch14:
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            // Keeps the local address when the reply echoes it; otherwise sets it
                            // to 0, and later messages from this object then go to address 0.
                            if (bDevAddr == (Byte)ValueUint)
                            {
                                bDevAddr = (Byte)ValueUint;
                            }
                            else
                            {
                                bDevAddr = 0;
                            }
                            break;
                    }
                }
                else
                {
                    bChCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 27; i++)
                    {
                        if (bChCode == Protocol_TCP4000_H090.saChannels[i].bChannel_code)
                        {
                            bEvIdx = (Byte)Protocol_TCP4000_H090.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bEvIdx)
                    {
                        case (byte)Protocol_TCP4000_H090.eChannel_ch22:
                            // Channel 22 and 23 replies both append rows at the address the frame
                            // carries.
                            AddEepromData(SerialCom_TCP4000_H090.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused, out ValueUint), ValueUint);
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch23:
                            AddEepromData(SerialCom_TCP4000_H090.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused, out ValueUint), ValueUint);
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch25:
                            // Calibration replies carry both the pointer and the value;
                            // UpdateCalibrationData ignores pointers above 16.
                            ValueUint = SerialCom_TCP4000_H090.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused, out bCalibrPointer);
                            UpdateCalibrationData(ValueUint, bCalibrPointer);
                            break;
                        case (byte)Protocol_TCP4000_H090.eChannel_ch24:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TCP4000_H090.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bUnused);
                            break;
                        case ((byte)Protocol_TCP4000_H090.eChannel_ch26):
                            if(Bootloader != null || BootloaderBroadcast != null)
                            {
                                if(!bBroadCastEnabled)
                                {
                                    if (Bootloader != null)
                                    {
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    }
                                }
                                else
                                {
                                    // In broadcast mode the sender address is passed too, so the
                                    // broadcast loader can tell the replying devices apart.
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;
                    }
                }
                // The slot's array reference stays in place until AddRxedEvent reuses the slot.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Stops continuous reading first and calls the control's ReadBackEnable. It then clears
        /// pending transmissions and turns off the serial layer and its read and write loops.
        /// </summary>
        public override void StopCommunication()
        {
            //stop flags for read/write thread
            if (this.bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP4000_H090.ResetTxBuffer();
            SerialCom_TCP4000_H090.EnableSerialCom(false);
            SerialCom_TCP4000_H090.bReadThreadEnable = false;
            SerialCom_TCP4000_H090.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Unlike StopCommunication, this keeps the transmit buffer and the periodic-read state.
        /// Errors while closing the log are swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP4000_H090.EnableSerialCom(false);
            SerialCom_TCP4000_H090.bReadThreadEnable = false;
            SerialCom_TCP4000_H090.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }
        }

        public override void EnableCommunication()
        {
            // The serial layer is enabled before the base class's own enabling step.
            SerialCom_TCP4000_H090.EnableSerialCom(true);
            base.EnableCommunication();
        }

        public void SearchBus()
        {
            // Runs only when no search is active and the search timer is idle. It stops every
            // device's communication, waits 500 ms, re-enables this device, empties the device
            // list and lets tmrSearch_Tick poll from address 1.
            if (bSearchEnabled == false && tmrSearch.IsEnabled == false)
            {
                
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();

                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Nothing happens on a tick while SerialCom_TCP4000_H090.bRxEnable is true, so polling
            // pauses while a reply is pending.
            if (bSearchEnabled && !SerialCom_TCP4000_H090.bRxEnable)
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bAddressToSearch, Protocol_TCP4000_H090.eChannel_ch16, 0);
                    bAddressToSearch++;
                    // Progress is the next address * 100 / 127. For example, after polling address
                    // 64 the bar shows 65 * 100 / 127 = 51; after address 127 it shows 100.
                    ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch*100)/127));
                }
                else if(bAddressToSearch < 150)
                {
                    bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so later ch16
                    // replies are still added to DevicesConnectedList before the search ends.
                    if(SerialCom_TCP4000_H090.NoMoreMessagesExpected())
                    {
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", 1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a word from 16 flags, element i as bit i, and sends it high byte first. For
        /// example, elements 0 and 15 set give 0x8001, sent as {0x80, 0x01}. bControlWordBits must
        /// hold at least 16 entries.
        /// </summary>
        public void CreateControlWordForAllDevices(Boolean[] bControlWordBits, Boolean bSetToAllDevices)
        {
            UInt16 usDataBuf = 0;
            Byte[] baDataBytes = {0,0};
            for (int i = 0; i < 16; i++)
            {
                usDataBuf = (UInt16)(usDataBuf | (Convert.ToUInt16(bControlWordBits[i]) << i));
            }
            baDataBytes[0] = (byte)(usDataBuf >> 8);
            baDataBytes[1] = (byte)(usDataBuf & 0x00ff);
            ucDeviceTCP.UpdateStatusLog("--------------------",1); 
            ucDeviceTCP.UpdateStatusLog("Setting control word :",1);
            if (bSetToAllDevices)
            {
                 //set to all connected devices
                 for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                 {
                     ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                     SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), Protocol_TCP4000_H090.eChannel_ch17, baDataBytes, 1);
                 }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr,Protocol_TCP4000_H090.eChannel_ch17,baDataBytes,1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done",1);
        }

        /// <summary>
        /// Adds an unselected entry with revision 0 and does not check for duplicates; RunUpload
        /// sends to every entry in the list.
        /// </summary>
        public void AddDeviceToUploadList(byte bAddress)
        {
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
            {
                sAddress = bAddress.ToString(),
                uiFwRevision = 0,
                bSelected = false,
            });
        }
        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }
        public UInt16 GetDeviceToUploadListCount()
        {
            return (UInt16)DevReadBackData.DevicesConnectedList.Count();
        }
        /// <summary>
        /// Stops every managed device and clears the transmit buffer after each one. It then
        /// enables communication in broadcast mode and gives BootloaderBroadcast all listed
        /// addresses, parsed from their text.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP4000_H090.ResetTxBuffer();
            }
            bBroadCastEnabled = true;
            EnableCommunication();
            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] addr = new byte[DevReadBackData.DevicesConnectedList.Count];

                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    addr[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(addr);
            }
                
        }
        /// <summary>
        /// Communication is stopped before the bootloader is told to break. The flag is cleared
        /// afterwards only when a single-device Bootloader exists, so a later Break never
        /// selects a missing one.
        /// </summary>
        public void BreakUpload()
        {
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
            if (Bootloader != null)
                bBroadCastEnabled = false;
        }
        /// <summary>
        /// A value of 0 also clears bReadEndless, so tmrRead disables itself at its next tick.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
                bReadEndless = false;
        }

        #endregion Functions
    }
}
