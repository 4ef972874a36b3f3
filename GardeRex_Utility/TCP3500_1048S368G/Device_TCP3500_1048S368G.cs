/*
 * Drives one power-supply unit over a shared serial link and mirrors its readings, status, EEPROM
 * and calibration data into the device control. Outgoing requests go through static
 * SerialCom_TCP3500_1048S368G calls, so the serial state is shared by every instance. Replies come
 * back through AddRxedEvent into a per-instance ring buffer, which a 10 ms dispatcher timer drains
 * one event at a time through ExecuteRxedMessages. Decoded values land in DevReadBackData,
 * saMonitorReadBackValues, the chart series and optional log fields. A second timer polls all
 * channels for endless monitoring, and a third walks addresses 0 to 127 to search the bus.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using System.Windows.Threading;
using System.Windows;

namespace GardeRex_Utility.TCP3500_1048S368G
{
    /// <summary>
    /// Inherits bDevAddr, sDevName, ucDevice, bLastSelectedTab and bRxMsgExecuteThreadEnable from
    /// Device_Template, none of which are declared in this class.
    /// </summary>
    public class Device_TCP3500_1048S368G : Device_Template
    {
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// The control this device drives; the first constructor receives it, the second creates
        /// it, and both also store it in the inherited ucDevice field.
        /// </summary>
        private ucDevice_TCP3500_1048S368G ucDeviceTCP;

        /// <summary>
        /// Single-device bootloader; ExecuteRxedMessages hands bootloader replies to it while
        /// bBroadCastEnabled is false, and nothing in this class assigns it.
        /// </summary>
        public Bootloader_TCP3500_1048S368G Bootloader;
        /// <summary>
        /// Broadcast bootloader; RunUpload passes it every address in DevicesConnectedList, and it
        /// receives bootloader replies together with the replying address while bBroadCastEnabled
        /// is true.
        /// </summary>
        public Bootloader_TCP3500_1048S368G_Broadcast BootloaderBroadcast;
        public System.Threading.Thread RxMsgExecuteThread;
        /// <summary>
        /// Log writer; EnableLog replaces this instance and disabling logging sets it to null, so
        /// uses elsewhere are guarded by bEnableLogToFile.
        /// </summary>
        public LogFile_TCP3500_1048S368G LogToFile = new LogFile_TCP3500_1048S368G();
        /// <summary>
        /// File reader and writer shared by ImportEepromTable and ExportEepromTable; the same
        /// object is reused, with sFilePath set before each open.
        /// </summary>
        public EepromFile_TCP3500_1048S368G EepromFile = new EepromFile_TCP3500_1048S368G();

        /// <summary>
        /// When true, EEPROM read, write and clear pass true as the last argument of
        /// TxMsg_GetEepromData; WriteEeprom uses its own argument instead only while this is false.
        /// </summary>
        private bool _bCustomerOnly = false;
   
        /// <summary>
        /// Read by tmrRead_Tick on every tick, so clearing it is what actually ends polling.
        /// </summary>
        public bool bReadEndless
        {
            get
            {
                return _bReadEndless;
            }
            set
            {
                _bReadEndless = value;
            }
        }
        private bool _bReadEndless = false;

        /// <summary>
        /// Poll period in milliseconds; 0 also selects single-shot reading in ReadDeviceData and
        /// leaves the chart length unchanged in SetSeriesLength.
        /// </summary>
        public uint ulReadInterval
        {
            get
            {
                return _ulReadInterval;
            }
            set
            {
                _ulReadInterval = value;
                // Keeps the poll timer in step with the stored value; a value of 0 gives a zero
                // interval, which is why stopping relies on bReadEndless rather than on this.
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }

        public bool bLockThread
        {
            get
            {
                return _bLockThread;
            }
            set
            {
                _bLockThread = value;
            }
        }


        public bool bStandByEn
        {
            get
            {
                return _bStandByEn;
            }
            set
            {
                _bStandByEn = value;
            }
        }

        public bool bInhibitEn
        {
            get
            {
                return _bInhibitEn;
            }
            set
            {
                _bInhibitEn = value;
            }
        }

        /// <summary>
        /// Refreshed from status bit 7 by UpdateStatusWord, whereas b2PhaseEnRequest is changed
        /// only by Set2Phase and is the flag CreateControlWord actually encodes.
        /// </summary>
        public bool b2PhaseEn
        {
            get
            {
                return _b2PhaseEn;
            }
            set
            {
                _b2PhaseEn = value;
            }
        }

        public bool b2PhaseEnRequest
        {
            get
            {
                return _b2PhaseEnRequest;
            }
            set
            {
                _b2PhaseEnRequest = value;
            }
        }

        public bool bOVPEn
        {
            get
            {
                return _bOVPEn;
            }
            set
            {
                _bOVPEn = value;
            }
        }

        /// <summary>
        /// Toggled by SetStandByAllConnectedPS and sent as the output-enable flag of its 0
        /// setpoint; starts true.
        /// </summary>
        public bool bOutputEnAllConnectedPS
        {
            get
            {
                return _bOutputEnAllConnectedPS;
            }
            set
            {
                _bOutputEnAllConnectedPS = value;
            }
        }

        /// <summary>
        /// Raised only for the duration of ClearErrors so the setpoint it sends carries the
        /// clear-errors flag; every other setpoint call passes its current value, normally false.
        /// </summary>
        public bool bClearErrorsAllConnectedPS
        {
            get
            {
                return _bClearErrorsAllConnectedPS;
            }
            set
            {
                _bClearErrorsAllConnectedPS = value;
            }
        }
        public bool bEnableLogToFile
        {
            get
            {
                return _bEnableLogToFile;
            }
            set
            {
                _bEnableLogToFile = value;
            }
        }
        public bool bCustomerOnly
        {
            get
            {
                return _bCustomerOnly;
            }
            set
            {
                _bCustomerOnly = value;
            }
        }


        private uint _ulReadInterval = 0;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        /// <summary>
        /// Backing field for bEnableLogToFile; EnableLog sets it true only after a header has been
        /// written.
        /// </summary>
        public bool _bEnableLogToFile = false;

        /// <summary>
        /// Chooses which bootloader ExecuteRxedMessages hands replies to and which one BreakUpload
        /// aborts; RunUpload sets it and BreakUpload clears it.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get
            {
                return _bBroadCastEnabled;
            }
            set
            {
                _bBroadCastEnabled = value;
            }
        }
        private bool _bBroadCastEnabled = false;

        /// <summary>
        /// True while tmrSearch walks the bus; UpdateReadValue then treats firmware-revision
        /// replies as found devices instead of as this unit's revision.
        /// </summary>
        public bool bSearchEnabled
        {
            get
            {
                return _bSearchEnabled;
            }
            set
            {
                _bSearchEnabled = value;
            }
        }

        private bool _bSearchEnabled = false;
        /// <summary>
        /// Passed unchanged into every setpoint message built here.
        /// </summary>
        public bool bEnable2ndCOM = false;
        
        bool _bLockThread = true;
        
        /// <summary>
        /// Next address tmrSearch probes; values 128 to 149 are idle ticks, and from 150 on the
        /// timer waits for outstanding replies.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;
       


        /// <summary>
        /// Ring indices for saDeviceRxMsgEventsBuf: AddRxedEvent advances the head and
        /// ExecuteRxedMessages the tail. Equal indices mean empty, so at most DEV_RX_BUF_SIZE - 1,
        /// that is 19, events can wait at once.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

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

        /// <summary>
        /// Exposed through GetReadIntervals; this class itself takes intervals only as numbers,
        /// through ulReadInterval and SetMonitorReadInterval.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        /// <summary>
        /// Labels exposed through GetChartReadValues; their order differs from eReadbackValueIdx,
        /// for example "Vout" sits at position 3 here while eVout is 7, so a label position is not
        /// a source index for SetChartSeriesSource.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// Poll timer: each tick calls ReadAllData while bReadEndless holds; DeviceInitialize
        /// leaves it stopped.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Drains one queued reply per 10 ms tick; as a DispatcherTimer its handler runs on the
        /// dispatcher thread, where the bound data and control are updated.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Sends one search probe per tick while a search runs.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrSearch = new System.Windows.Threading.DispatcherTimer();

        public static Protocol_TCP3500_1048S368G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S368G.RxMessage[20];
        /// <summary>
        /// Filled by AddRxedEvent and drained by ExecuteRxedMessages; both wrap at DEV_RX_BUF_SIZE.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Sent as the value of the address-reset write in ResetAddress.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;

        /// <summary>
        /// 256 bytes in pages of 32 give the 8 page requests in ReadEeprom and ClearEeprom.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        
        /// <summary>
        /// One chart trace: its points, which saMonitorReadBackValues entry feeds it, the running x
        /// position in seconds, the y-axis maximum and the point limit. Being an array of structs,
        /// its fields are changed in place through saChartSeries[i]; copying an element to a local
        /// would change only the copy.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base argument is UInt16 but is stored in a double field; maximum and length
            /// always start at 0.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx,  UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        /// <summary>
        /// Three traces, passed as index 0, 1 and 2 to the Chart1, Chart2 and Chart3 axis updates
        /// in ReadAllData; SetChartSeriesSource and SetSeriesLength address them 1-based.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] 
        { 
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0,  0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), 
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };
                 
        

        /// <summary>
        /// Values for the save-to-EEPROM argument of TxMsg_SetOutputVoltage.
        /// </summary>
        const bool SAVE_VOUT_TO_EEPROM = true;
        const bool NO_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// One queued reply: sender address, an event ID compared against
        /// Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents, and the raw payload decoded
        /// later in ExecuteRxedMessages.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID; 
            public byte[] baData;
        };

        /// <summary>
        /// Bound readback data; UpdateReadValue stores most readings here as strings, while the
        /// error, warning and control words stay numeric.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// EEPROM table with one row per byte, filled by EEPROM replies, by file import or by
        /// single-byte updates.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Index into saMonitorReadBackValues and the source index of a chart trace; it also fixes
        /// log columns 1 to 13 in LogDataToFile.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVinL12 = 0,
            eVinL23 = 1,
            eVinL31 = 2,
            eFreqL12 = 3,
            eFreqL23 = 4,
            eFreqL31 = 5,
            eTamb = 6,
            eVout = 7,
            eIout = 8,
            ePout = 9,
            eVint = 10,
            eVref = 11,
            eTsec = 12
        }

        /// <summary>
        /// uiVal holds the last scaled reading that the charts and the log row take; it is a double
        /// despite its prefix.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;

            }

        }

        /// <summary>
        /// Entries are in eReadbackValueIdx order so each enum value indexes its own entry; adding
        /// a reading means extending both in the same position.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[13] 
        {
            new MonitorReadBackValue("Vin L12", 0, 0, false),
            new MonitorReadBackValue("Vin L23", 0, 0, false),
            new MonitorReadBackValue("Vin L31", 0, 0, false),
            new MonitorReadBackValue("Freq L12", 0, 0, false),
            new MonitorReadBackValue("Freq L23", 0, 0, false),
            new MonitorReadBackValue("Freq L31", 0, 0, false),
            new MonitorReadBackValue("Tamb", 0, 0, false),
            new MonitorReadBackValue("Vout", 0, 0, false),
            new MonitorReadBackValue("Iout", 0, 0, false),
            new MonitorReadBackValue("Pout", 0, 0, false),
            new MonitorReadBackValue("Vint", 0, 0, false),
            new MonitorReadBackValue("Vref", 0, 0, false),
            new MonitorReadBackValue("Tsec", 0, 0, false)
        };


       #region Enums
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal = 1,
            eEvtSendStatusWord = 2,
            eEvtBldWrite = 3,
            eEvtBldReply = 4,
            eEvtSendEepromData = 5,
            eEvtSendCalibrationData = 6,
            eEvtRxMsgEventCount
        }
        #endregion Enums
        #region public functions
        /// <summary>
        /// Attaches an existing control; the address is stored before DeviceInitialize because that
        /// method puts it into DevicesConnectedList.
        /// </summary>
        public Device_TCP3500_1048S368G(ucDevice_TCP3500_1048S368G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;

            DeviceInitialize();
            ucDeviceTCP = ucDev;
            ucDevice = ucDeviceTCP;

        }
        
        /// <summary>
        /// Stores name and address, initializes, then creates its own control, passing itself, the
        /// name, ID and address.
        /// </summary>
        public Device_TCP3500_1048S368G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDeviceTCP = new ucDevice_TCP3500_1048S368G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDevice = ucDeviceTCP;

        }

        /// <summary>
        /// Wires the three timers, seeds each chart trace with a (-1, -1) point and lists this
        /// device's own address as connected and selected.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += tmrRead_Tick;
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
            // Start sets IsEnabled true, so clearing it right after leaves the poll timer stopped
            // until ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;


            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns this timer's dispatcher, the thread
            // every tick handler here runs on.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            // Goes through the property setter so tmrRead.Interval also becomes 1000 ms.
            ulReadInterval = 1000;


            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));


            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });

        }

        /// <summary>
        /// Forwards to the control and records the index in the inherited bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
        
        /// <summary>
        /// The setpoint message carries no device address; output enable is always sent as true and
        /// clear-errors follows bClearErrorsAllConnectedPS.
        /// </summary>
        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        /// <summary>
        /// Toggles output enable by sending a 0 setpoint with the new flag and never saving it,
        /// then requests this unit's status word.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;

            SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage(0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);
        }
        
        /// <summary>
        /// Toggles stand-by locally, writes the whole control word to channel 0x16, waits 100 ms
        /// and requests the status word. The return is the requested state; bStandByEn is
        /// overwritten from status bit 6 once that reply is processed.
        /// </summary>
        public bool SetStandBy()
        {
            UInt16 uiControlWord = 0;

            bStandByEn = !bStandByEn;
            uiControlWord = CreateControlWord(false);
            // Control-word writes use channel 0x16 with 0x80 as the last argument, the same form
            // as the address writes on 0x13 and 0x14, while plain reads pass 0.
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bStandByEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy for the inhibit flag; status bit 5 later overwrites
        /// bInhibitEn.
        /// </summary>
        public bool SetInhibit()
        {
            UInt16 uiControlWord = 0;
            
            bInhibitEn = !bInhibitEn;
            
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bInhibitEn;
        }

        /// <summary>
        /// Toggles both the reported and the requested 2-phase flags; only the request reaches the
        /// control word, as the complementary pair of bits 2 and 3, and status bit 7 later
        /// refreshes b2PhaseEn.
        /// </summary>
        public bool Set2Phase()
        {
            UInt16 uiControlWord = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return b2PhaseEn;
        }

        /// <summary>
        /// Resends the current flags with bit 15 set; returns true without checking any reply.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            UInt16 uiControlWord = 0;

            uiControlWord = CreateControlWord(true);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return true;
        }

        /// <summary>
        /// Same sequence as SetStandBy for the OVP flag, encoded in bit 4; UpdateStatusWord does
        /// not refresh bOVPEn.
        /// </summary>
        public bool SetOVP()
        {
            UInt16 uiControlWord = 0;

            bOVPEn = !bOVPEn;

            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);
            
            return bOVPEn;
            
        }

        /// <summary>
        /// Packs the flags into bits 0 to 4, bit 3 being the inverse of bit 2, plus bit 15 when
        /// saving. Example: stand-by on, inhibit off, 2-phase request off, OVP on gives 1 + 8 + 16
        /// = 0x0019, and 0x8019 with bSave true.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave == true)
            {
                uiControlWord |= 0x8000;
            }
            return uiControlWord;
        }

        /// <summary>
        /// Sends the last known Vref as setpoint with the clear-errors flag raised, so errors clear
        /// without changing the setpoint. With polling off it first requests Vref, then processes
        /// only the oldest queued reply, which is the Vref answer only if nothing else was waiting.
        /// </summary>
        public bool ClearErrors()
        {
            string test = "";
            bClearErrorsAllConnectedPS =  true;
            if (ulReadInterval == 0)
            {
                test = ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Stores the raw word and derives inhibit, stand-by and 2-phase from bits 5, 6 and 7; for
        /// example 0x00A0 sets inhibit and 2-phase and clears stand-by.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);
            return true;
        }
        /// <summary>
        /// Combines byte pairs big-endian into four words, so baStatus needs at least 8 bytes; a
        /// payload starting 0x12, 0x34 gives 0x1234 as the first word.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] ushDebugStatusWord = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                ushDebugStatusWord[i] = (UInt16)((baStatus[i * 2] << 8) + (baStatus[i * 2 + 1]));
            }

            DevReadBackData.uiaDebugStatusWords = ushDebugStatusWord; 
        }

        /// <summary>
        /// Appends one row per received byte at address bAddress + i, so a reply for address 32
        /// with three bytes adds rows "32", "33" and "34". Hex is unpadded ("A" for 10) and the
        /// ASCII column is the byte taken as a character.
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {
            for (int i = 0; i < baStatus.Length; i++)
            {
                EepromData.EepromContent.Add(new EepromData
                {
                    sAddress = (bAddress + i).ToString(),
                    sValHex = baStatus[i].ToString("X"),
                    sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                    sValDec = baStatus[i].ToString()
                });
            }
        }

        /// <summary>
        /// Replaces the row whose list position equals the address; addresses at or beyond the row
        /// count are ignored, so this relies on rows having been added from address 0 upward.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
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
        /// Replaces the table with the file's rows. Each value string is parsed as a byte for the
        /// hex and ASCII columns while the decimal column keeps the original text; a value that
        /// does not parse into 0 to 255 throws, and the catch empties the table, closes the file
        /// and returns false. More than 256 entries also returns false.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false) == false)
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
            else
            {
                EepromFile.ReadData();
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                for(int i = 0; i <EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        EepromData.EepromContent.Add(new EepromData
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
        }

        /// <summary>
        /// Writes a header, then one line per row, with address, hex and decimal placed in columns
        /// 0, 5 and 6 of saFileEepromLineValues. An open failure or any exception returns false.
        /// </summary>
        public Boolean ExportEepromTable(string sFileName)
        {
            
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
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
            }
            return false;
        }
        /// <summary>
        /// Decodes one channel reply into the monitor array, the bound strings and the optional log
        /// columns. The bDevAddr parameter shadows the field, so cases that use it see the replying
        /// unit's address.
        /// </summary>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue, byte bDevAddr)
        {
            switch (bChannel)
            {
                case 5:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL12].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[1].sVal = uiValue.ToString();
                    break;
                case 6:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL23].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[2].sVal = uiValue.ToString();
                    break;
                case 7:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL31].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[3].sVal = uiValue.ToString();
                    break;
                case 8:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL12].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[4].sVal = uiValue.ToString();
                    break;
                case 9:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL23].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[5].sVal = uiValue.ToString();
                    break;
                case 10:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL31].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[6].sVal = uiValue.ToString();
                    break;
                case 1:
                    // Vout arrives in thousandths; the monitor value uses integer division while
                    // the text keeps decimals, so 48123 gives 48 and "48.123".
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVout].uiVal = uiValue / 1000;
                    DevReadBackData.uiVout = (uiValue / 1000.0).ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[8].sVal = (uiValue / 1000.0).ToString();
                    break;
                case 2:
                    // Iout arrives in hundredths: 7350 gives 73 for the monitor and chart and
                    // "73.5" as text.
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eIout].uiVal = uiValue / 100;
                    DevReadBackData.uiIout = (uiValue / 100.0).ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[9].sVal = (uiValue / 100.0).ToString();
                    break;
                case 11:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVint].uiVal = (UInt16)uiValue / 1000;
                    DevReadBackData.uiVint = (uiValue / 1000.0).ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[11].sVal = (uiValue / 1000.0).ToString();
                    break;
                case 3:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.ePout].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiPout = ((double)uiValue).ToString();  
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[10].sVal = ((double)uiValue).ToString();
                    break;
                case 32:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eTamb].uiVal = uiValue;
                    DevReadBackData.uiTamb = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                    break;
                case 34:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eTsec].uiVal = uiValue;
                    DevReadBackData.uiTsec = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                    break;
                case 4:
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVref].uiVal = Convert.ToUInt16(uiValue);
                    DevReadBackData.uiVref = uiValue.ToString();
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                    break;
                case 16:
                    DevReadBackData.uiErrorIndicator1 = uiValue;
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[15].sVal = uiValue.ToString();
                    break;
                case 17:
                    DevReadBackData.uiErrorIndicator2 = uiValue;
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[16].sVal = uiValue.ToString();

                    
                    break;
                case 18:
                    DevReadBackData.uiWarningIndicator = uiValue;
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[17].sVal = uiValue.ToString();
                    break;
                case 22:
                    DevReadBackData.uiControlWord = uiValue;
                    if (bEnableLogToFile == true)
                        LogToFile.saFileLogValues[18].sVal = uiValue.ToString();
                    break;
                // The firmware revision packs three fields: bits 4 to 7, bits 0 to 3, then bits 8
                // to 15, so 0x0312 reads "1.2.3". Outside a search it becomes this unit's
                // revision; during a search each reply is logged and added to DevicesConnectedList
                // under the replying address.
                case 21:
                    if (bSearchEnabled == false)
                    {
                        DevReadBackData.sFWrev = ((uiValue >> 4) & 0x0F).ToString() + "."
                                               + (uiValue & 0x0F).ToString() + "."
                                               + ((uiValue >> 8) & 0xFF).ToString();
                    }
                    else
                    {
                        ucDeviceTCP.UpdateStatusLog("Device Address : " + bDevAddr.ToString() + "         Fw Rev: " + ((uiValue >> 4) & 0x0F).ToString() + "."
                                               + (uiValue & 0x0F).ToString() + "."
                                               + ((uiValue >> 8) & 0xFF).ToString(),1);
                        DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = uiValue, bSelected = false });

                        bAddressToSearchWithReplyReceived = bDevAddr;
                    }
                    break;
                case 31:
                    DevReadBackData.sDebug = uiValue.ToString();
                    break;
                case 0x13:
                    if (bDevAddr == (Byte)uiValue)
                        bDevAddr = (byte)uiValue;
                    else
                        bDevAddr = 0;
                    break;

            }
        }
        /// <summary>
        /// Accepts pointers 0 to 16; writes into the array read from DevReadBackData and assigns it
        /// back through the property.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                UInt16[] ushCalibrDataTemp = DevReadBackData.uiaCalibrationConstantsValues;
               
                ushCalibrDataTemp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = ushCalibrDataTemp;
            }
        }

        /// <summary>
        /// Returns false and sends nothing while serial communication is disabled. Endless mode
        /// needs both bReadEndless and a non-zero interval; it enables the poll timer, opens the
        /// log and reads once straight away, while single-shot mode wraps one read in opening and
        /// closing the log.
        /// </summary>
        public Boolean ReadDeviceData()
        {
            if (SerialCom_TCP3500_1048S368G.bSerialComEnabled == true)
            {
                if ((bReadEndless == true) && (ulReadInterval != 0))
                {
                   
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();
                    
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ReadAllData();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.CloseFile();
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the interval and the endless flag; the poll timer is not stopped here but
        /// disables itself on its next tick, because it copies bReadEndless.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Refreshes the chart axes, adds chart points and writes a log row from values already
        /// received, then requests every channel and the status word. Replies are applied later by
        /// ExecuteRxedMessages, so each point and log row reflects the previous cycle's answers.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 5, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 6, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 7, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 8, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 9, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 10, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 1, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 2, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 3, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 11, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 16, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 17, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 32, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 34, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 18, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 22, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 31, 0, 0);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xffff);
            
        }

        /// <summary>
        /// Requests channel 4, which UpdateReadValue stores as Vref, waits 200 ms and returns
        /// whatever uiVref holds then; that value changes only after ExecuteRxedMessages has taken
        /// the reply from the ring.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        

        /// <summary>
        /// Column 0 gets the current time and columns 1 to 13 the monitor values in
        /// eReadbackValueIdx order; any exception while filling is ignored and the row is still
        /// written.
        /// </summary>
        public void LogDataToFile()
        {
           
   
            if (bEnableLogToFile == true)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();

                }
                catch
                { 
                
                }
                LogToFile.WriteData();
            }
            

        }

        /// <summary>
        /// Enabling creates a new writer and turns logging on only when ExistFile reports the path
        /// present, after writing a header; disabling closes and drops the writer.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                LogToFile = new LogFile_TCP3500_1048S368G(path, extension);
                if (LogToFile.ExistFile(path) == true)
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
        /// Enables serial traffic, clears the shown revision and requests channel 21;
        /// UpdateReadValue fills the revision in when the reply is processed.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 21, 0, 0);
        }

        /// <summary>
        /// Changes only the local address; nothing is sent.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Fixed text; nothing is read from the unit.
        /// </summary>
        public string GetDeviceInfo()
        {
            string sTemp = Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  "
                                 + Environment.NewLine + Environment.NewLine + "   Output Voltage (adjustable):        10 - 50Vdc "
                                 + Environment.NewLine + "   Output Current :                    73A         "
                                 + Environment.NewLine + "   Nominal Output Power:               3500W (48V/73A) "
                                 + Environment.NewLine + Environment.NewLine + "   Operational Temperature:            0 – 55°C of case "
                                                                                               + Environment.NewLine + "                                       0 - 70°C of ambient ";
            return sTemp;
        }

        /// <summary>
        /// Encodes a bit number as word index in the high byte and bit position in the low byte;
        /// bit 20 gives (1 &lt;&lt; 8) + 4 = 0x0104.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, (UInt16)(((bBit/16) << 8) + (bBit%16)));
        }

        /// <summary>
        /// Sent to address 0 on channel 0x14 with the reset key as value.
        /// </summary>
        public void ResetAddress()
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(0, 0x14, DEV_ADDRESS_RESET_KEY, 0x80);
        }

        /// <summary>
        /// Stores the new address locally, truncated to a byte so 300 becomes 44, then writes it to
        /// channel 0x13 at address 0.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(0, 0x13, bDevAddr, 0x80);
        }

        /// <summary>
        /// Clears the table and requests 8 pages at start addresses 0, 32, ... 224, passing 16 as
        /// the length argument, 100 ms apart; rows arrive later through AddEepromData in reply
        /// order.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baDummy = new byte[0];

            EepromData.EepromContent.Clear();

            for (byte PageIdx = 0; PageIdx < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES);PageIdx++)
            {
                SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES * PageIdx), DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2, baDummy, _bCustomerOnly);
                Thread.Sleep(100);  
            }
        }

        /// <summary>
        /// Sends the table in groups of 16 bytes at addresses 0, 16, 32 and on, passing 8 as the
        /// length argument and waiting 100 ms per group. The group count is Count / 16 rounded
        /// down, so 256 rows give 16 groups and a trailing group of under 16 rows is not sent.
        /// Returns false on an empty table.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baDummy = new byte[16];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromDataToWrite = new Eeprom();
                EepromDataToWrite.EepromContent = EepromData.EepromContent;

                for(int iIterationCount = 0; iIterationCount < EepromDataToWrite.EepromContent.Count/(DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2); iIterationCount++)
                {
                    for (int iByteCount = 0; iByteCount < baDummy.Length; iByteCount ++)
                    {
                        // Convert.ToByte throws out of this method when a decimal column does not
                        // parse as a byte.
                        baDummy[iByteCount] = Convert.ToByte(EepromDataToWrite.EepromContent[iByteCount + DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2 * iIterationCount].sValDec);
                    }
                    if(_bCustomerOnly == true)
                        SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2) * iIterationCount), (UInt16)(baDummy.Length/2), baDummy, _bCustomerOnly);
                    else
                        SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * iIterationCount), (UInt16)(baDummy.Length / 2), baDummy, bDebugCustomerOnly);
                    Thread.Sleep(100);
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends 32 bytes of 0xFF to each of the 8 page start addresses 0, 32, ... 224, passing 16
        /// as the length argument, 100 ms apart.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baDummy = new byte[32];

            for (int i = 0; i < baDummy.Length; i++)
                    baDummy[i] = 0xff;
          

                        
            for (int iLengthCount = 0; iLengthCount < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); iLengthCount++)
            {
                SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES * iLengthCount), (UInt16)(baDummy.Length / 2), baDummy, _bCustomerOnly);
                Thread.Sleep(100);
            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx is 1-based, 1 to 3; this resets the trace's time base, points and axis
        /// maximum. iReadbackValueIdx is an eReadbackValueIdx value, and a negative one keeps the
        /// trace idle in UpdateChart.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Appends one point per enabled trace; at a 250 ms interval x runs 0.25, 0.5, 0.75. A
        /// value above the axis maximum sets it to its whole part plus one, so 48.7 gives 49. The
        /// oldest point is dropped when the count exceeds the series length, or for the first trace
        /// when it reaches it.
        /// </summary>
        public void UpdateChart()
        {

            double dbTemp = (ulReadInterval / 1000.0); // It is the interval between every sample points in Seconds

            System.GC.Collect();


            if (saChartSeries[0].bSeriesEnabled == true)
            {
                if (saChartSeries[0].iSeriesSourceValIdx >= 0)
                {
                    
                    saChartSeries[0].uiChartTimeBase += dbTemp;

                    saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                    if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    {
                        saChartSeries[0].series.RemoveAt(0);
                    }

                    if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[0].uiMaxValue = (UInt16)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }

            if (saChartSeries[1].bSeriesEnabled == true)
            {
                if (saChartSeries[1].iSeriesSourceValIdx >= 0)
                {

                    saChartSeries[1].uiChartTimeBase += dbTemp;

                    saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                    if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                        saChartSeries[1].series.RemoveAt(0);
                    if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[1].uiMaxValue = (UInt16)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }
            if (saChartSeries[2].bSeriesEnabled == true)
            {
                if (saChartSeries[2].iSeriesSourceValIdx >= 0)
                {

                    saChartSeries[2].uiChartTimeBase += dbTemp;

                    saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                    if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                        saChartSeries[2].series.RemoveAt(0);
                    if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[2].uiMaxValue = (UInt16)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }

        }


        /// <summary>
        /// The limit is range seconds times samples per second plus 10 percent: 60 s at 500 ms
        /// gives 60000 / 500 = 120, then 132. With interval 0 the limit stays as it was. The loop
        /// bound is computed as int, so a shorter series removes nothing and a longer one loses its
        /// oldest points at once.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval != 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(uiChartRange * 1000 / ulReadInterval * 110 / 100);
            }
            UInt16 uiLength = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;
            for (int iCount = 0; iCount < uiLength - saChartSeries[uiChartIdx - 1].uiSeriesLength ; iCount++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }
        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // The pointer is truncated to a byte; 0x80 marks this as a write.
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Sends the same message as WriteCalibrationConst.
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);
        }
        public void WriteCalibrationConstToEeprom()
        {
            // Uses pointer 0xFF with value 0, outside the pointers 0 to 16 that
            // UpdateCalibrationData accepts.
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, 0xff, 0, 0x80);
        }

        
        /// <summary>
        /// Requests one constant per array element with value and flag 0; replies fill the array
        /// through UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++ )
            {
                    SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)i, 0, 0);
                
            }
        }
        
        
        #endregion

        #region private functions

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Copies bReadEndless into the timer state, so clearing the flag stops polling at the
            // next tick.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless == true)
            {
                ReadAllData();
            }
        }
        #endregion

        /// <summary>
        /// Sends one setpoint, 0xC8 when given 1024 and 1024 otherwise, without saving to
        /// EEPROM.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            // The pre-decrement in the loop condition ends the loop after a single pass.
            UInt32 uiCnt = 1;
            do
            {
                if (uiVoltage == 1024)
                {
                    uiVoltage = 0xC8;

                }
                else
                {
                   
                    uiVoltage = 1024;
                }
                SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
                
            } while (--uiCnt > 0);
  
        }

        /// <summary>
        /// Called by the receive side to queue a reply for the UI-thread timer. Each instance has
        /// its own 20 slots. The head wraps to 0 at
        /// DEV_RX_BUF_SIZE; when the ring is full the new event is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Leaves one slot empty so full and empty differ; with head 19 and tail 0, (19 + 1) %
            // 20 equals the tail and the event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Stops itself when bRxMsgExecuteThreadEnable is false; otherwise handles one event per
        /// tick.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            
            if (bRxMsgExecuteThreadEnable == true)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();
            }
            
        }

        /// <summary>
        /// Stops both reply processing and polling.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();

        }

        /// <summary>
        /// Handles only the oldest event per call; event IDs not listed are consumed without
        /// action. Bootloader replies are dropped when neither bootloader exists.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            UInt16 uiValue;
            byte bChannel;
            UInt16 uiStatus;
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                switch (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                {
                    case (byte)Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents.eStatusWord:
                        UpdateDebugStatusWords(
                            SerialCom_TCP3500_1048S368G.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus));
                        UpdateStatusWord(uiStatus);
                        break;
                    case (byte)Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents.eChannelValue:
                        // A channel reply also carries a status word, logged in column 14 when
                        // logging is on.
                        uiValue = SerialCom_TCP3500_1048S368G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bChannel);
                        UpdateStatusWord(uiStatus);
                        if (bEnableLogToFile == true)
                            LogToFile.saFileLogValues[14].sVal = uiStatus.ToString();
                        UpdateReadValue(bChannel, uiValue, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress);
                        break;

                    case (byte)Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents.eBootloaderReplyEvent:
                        if (Bootloader != null || BootloaderBroadcast != null)
                        {
                            if (bBroadCastEnabled == false)
                            {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);

                            }
                            else
                            {
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                        }
                        break;
                    // The reply supplies its start address, and its bytes are appended in arrival
                    // order.
                    case (byte)Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents.eEepromDataEvent:
                        byte bReadAddress;
                        AddEepromData(
                            SerialCom_TCP3500_1048S368G.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus,out bReadAddress), bReadAddress);
                        UpdateStatusWord(uiStatus);
                        break;
                    case (byte)Protocol_TCP3500_1048S368G.eSerialProtocolRxMsgsEvents.eCalibrationDataEvent:
                        byte bCalibrationPointer;
                        uiValue = SerialCom_TCP3500_1048S368G.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalibrationPointer);
                        UpdateCalibrationData(uiValue, bCalibrationPointer);
                        UpdateStatusWord(uiStatus);
                        break;

                }


                // Advancing only after handling frees the slot for AddRxedEvent; wraps at
                // DEV_RX_BUF_SIZE.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }
        
        /// <summary>
        /// Ends endless reading and re-enables readback on the control, then stops the static
        /// serial layer, clearing its transmit buffer and thread flags, which affects every device
        /// using it.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless == true)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
               
            SerialCom_TCP3500_1048S368G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S368G.ResetTxBuffer();
            SerialCom_TCP3500_1048S368G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S368G.bWriteThreadEnable = false;
            

        }

        /// <summary>
        /// Stops the serial layer like StopCommunication but leaves the transmit buffer and
        /// polling; closes the log and ignores any error.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP3500_1048S368G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S368G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S368G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            catch
            {
            }
        }

        public override void EnableCommunication()
        {
            // Turns on the serial layer before the base's own enabling.
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            base.EnableCommunication();
            
        }


        /// <summary>
        /// Ignored while a search runs. Stops every device, waits 500 ms, re-enables traffic,
        /// empties DevicesConnectedList and starts probing at address 0; UpdateReadValue refills
        /// the list from firmware-revision replies.
        /// </summary>
        public void SearchBus()
        {
            if (bSearchEnabled == false)
            {
                DeviceManager.StopCommunicationAllDevices();

                System.Threading.Thread.Sleep(500);


                EnableCommunication();

                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 0;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);

                DevReadBackData.DevicesConnectedList.Clear();

                ucDeviceTCP.UpdateProgressBar(0);

            }

        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Probes only while bRxEnable is false. Addresses 0 to 127 each get a channel 21
            // request, with progress as next address over 127, so after address 63 it shows 64 /
            // 127 * 100, which is 50; then come 22 idle ticks.
            if ((bSearchEnabled == true) && (SerialCom_TCP3500_1048S368G.bRxEnable == false))
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bAddressToSearch, 21, 0, 0);
                    bAddressToSearch++;

                    ucDeviceTCP.UpdateProgressBar((UInt16)(((float)bAddressToSearch / 127.0) * 100));

                }
                else if (bAddressToSearch < 150)
                {
                    bAddressToSearch++;
                }
                else if (bAddressToSearch >= 150)
                {
                    // The timer keeps ticking while replies are still expected, so late firmware
                    // replies are still counted as found devices before the search ends.
                    if (SerialCom_TCP3500_1048S368G.NoMoreMessagesExpected() == true)
                    {
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", 1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count, 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a word with bit i taken from element i, so the array needs at least 16 entries;
        /// true at 0 and 3 only gives 0x0009. It goes to channel 0x16 of each listed address,
        /// parsed from sAddress, or only to this unit.
        /// </summary>
        public void CreteControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWord = 0;

            for (int i = 0; i < 16; i++)
            {
                uiControlWord = (UInt16)(uiControlWord | (Convert.ToUInt16(bControlWordBits[i]) << i));
            }

            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);

            if (bSetToAllDevices == true)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), 0x16, uiControlWord, 0x80);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr, 1);
                SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 0x80);  
            }

            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);

            
        }

        /// <summary>
        /// Adds an unselected entry with revision 0.
        /// </summary>
        public void AddDeviceToUploadList(byte bAddress)
        {
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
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
        /// Stops all devices, clearing the shared transmit buffer after each, sets broadcast mode,
        /// re-enables traffic and starts a broadcast upload to every address in
        /// DevicesConnectedList; each sAddress must parse as a byte.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++ )
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048S368G.ResetTxBuffer();

            }
            bBroadCastEnabled = true;
            EnableCommunication();
            
            if (bBroadCastEnabled == false)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] addrs = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    addrs[i] = Convert.ToByte( DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(   addrs);
            }
            
        }

        /// <summary>
        /// Stops traffic first, then aborts the bootloader matching the current mode, and returns
        /// reply routing to the single-device bootloader.
        /// </summary>
        public void BreakUpload()
        {
            if (bBroadCastEnabled == false)
            {
                StopCommunication();
                Bootloader.BreakUpload();
            }
            else
            {
                StopCommunication();
                BootloaderBroadcast.BreakUpload();
            }
            bBroadCastEnabled = false;
        }

        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            // Goes through the property setter, so the poll timer interval follows; an interval of
            // 0 also ends endless reading.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }

       
    }



}
