/*
 * Drives one bus-addressed power unit over the serial link. Setter methods build request frames
 * through SerialCom_TCP3500_H060G. Replies arrive later through AddRxedEvent into a 20-slot ring,
 * and tmrExecuteRxedData drains that ring one event per 10 ms tick in ExecuteRxedMessages. Decoded
 * values land in saMonitorReadBackValues, DevReadBackData and the log-value table, and tmrRead
 * charts and logs them before it sends the next batch of read requests. tmrSearch walks bus
 * addresses 1..127 and collects firmware replies into DevicesConnectedList, which also feeds
 * control-word writes and bootloader uploads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.TCP3500_H060G
{
    public class Device_TCP3500_H060G : Device_Template
    {
        /// <summary>
        /// Declared with new, so it hides the Device_Template member of the same name whenever it
        /// is referenced through this type.
        /// </summary>
        new public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Created anew by each SearchForDevice call, ticks once per second and drives
        /// Searchtimer_Tick; it is separate from tmrSearch, which SearchBus uses.
        /// </summary>
        DispatcherTimer searchtimer;

        private bool _bCustomerOnly;

        /// <summary>
        /// Capacity of the received-event ring. AddRxedEvent keeps one slot free to tell full from
        /// empty, so at most 19 events can wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// ReadEeprom divides this by the 32-byte page size and requests 8 pages. ClearEeprom
        /// divides it by 16 and writes 16 blocks.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Single-target and broadcast bootloaders. ExecuteRxedMessages routes bootloader replies
        /// to one of them by bBroadCastEnabled. This class only reads the two fields, so each stays
        /// null unless it is assigned through its public field.
        /// </summary>
        public Bootloader_TCP3500_H060G Bootloader;
        public Bootloader_TCP3500_H060G_Broadcast BootloaderBroadcast;

        private bool _bReadEndless;
        private uint _ulReadInterval;
        private bool _bStandByEn;
        private bool _bInhibitEn;
        private bool _b2PhaseEn;
        private bool _b2PhaseEnRequest;
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn;
        private bool _bLockThread = true;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call flips it to false before
        /// sending.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        public Protocol_TCP3500_H060G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_H060G.RxMessage[DEV_TX_BUF_SIZE];
        public bool _bEnableLogToFile;

        /// <summary>
        /// Selects which bootloader receives replies. RunUpload sets it and BreakUpload clears it.
        /// </summary>
        private bool _bBroadCastEnabled;

        /// <summary>
        /// While a bus search runs, bAddressToSearch is first the next address that tmrSearch_Tick
        /// queries (1..127) and then a tick counter up to 150.
        /// </summary>
        private bool _bSearchEnabled;
        private byte bAddressToSearch;
        /// <summary>
        /// Written in the FwRev branch of ExecuteRxedMessages while a search is active.
        /// </summary>
        private byte bAddressToSearchWithReplyReceived;

        public byte bDeviceRxMsgEventsBufTail;  //remove tail when message executed
        public byte bDeviceRxMsgEventsBufHead;  //add head when message was received
        /// <summary>
        /// Slots are overwritten in place. Each slot keeps a reference to its event's baData array
        /// until that slot is reused.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        public Thread RxMsgExecuteThread;

        /// <summary>
        /// Passed into every SetOutputVoltage frame that SetOutputVoltage and
        /// SetStandByAllConnectedPS send.
        /// </summary>
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Toggled by EnableCalibrationMode and cleared, without sending anything, by
        /// DisableCalibrationMode.
        /// </summary>
        public bool bCalibrationModeEnabled = false;

        /// <summary>
        /// Named values for the bSaveToEeprom argument of the set-voltage calls.
        /// </summary>
        const bool SAVE_VOUT_TO_EEPROM = true;
        const bool NO_SAVE_VOUT_TO_EEPROM = false;

        private ucDevice_TCP3500_H060G ucDeviceTCP;

        /// <summary>
        /// One chart trace. series holds (time in seconds, value) points and iSeriesSourceValIdx
        /// picks the saMonitorReadBackValues entry to sample; a negative index is skipped by
        /// UpdateChart. uiChartTimeBase is the running x position, uiMaxValue is the y-axis top and
        /// uiSeriesLength is the size of the sliding window.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// A double, so UpdateChart can add fractional steps such as 0.25 s for a 250 ms
            /// interval, even though the constructor takes a ushort.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                this.series = _series;
                this.bSeriesEnabled = _bSeriesEnabled;
                this.iSeriesSourceValIdx = _iSeriesSourceValIdx;
                this.uiChartTimeBase = _uiChartTimeBase;
                this.uiMaxValue = 0;
                this.uiSeriesLength = 0;
            }
        }
        /// <summary>
        /// Latest decoded reading with its display name. uiVal is a double because Vout, Iout and
        /// Vint are stored after division by their channel unit.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public ushort uiChartIdx;
            public bool bShowInChart;
            public MonitorReadBackValue(string _sValName, double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                this.sValName = _sValName;
                this.uiVal = _uiVal;
                this.uiChartIdx = _uiChartIdx;
                this.bShowInChart = _bShowInChart;
            }
        }
        /// <summary>
        /// Indexes into saMonitorReadBackValues, so the member order must match that array's entry
        /// order. LogDataToFile also writes the values to log columns 1..13 in this order.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVinL12,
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
            eTsec
        }

        public enum eRxMsgEvents
        {
            eEvtGetVout,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,

            eEvtRxMsgEventCount,
        }
        /// <summary>
        /// One queued reply: sender address, event id and the raw frame. ExecuteRxedMessages reads
        /// byte 6 of the frame as the channel code, and byte 7 as well for the firmware revision.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set
            {
                _bReadEndless = value;
            }
        }

        /// <summary>
        /// The setter also retimes tmrRead, so 1000 gives one tick per second. ReadDeviceDataStop
        /// and SetMonitorReadInterval use 0 to mean no periodic reading.
        /// </summary>
        public uint ulReadInterval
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
            set
            {
                _bLockThread = value;
            }
        }

        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set
            {
                _bStandByEn = value;
            }
        }

        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set
            {
                _bInhibitEn = value;
            }
        }

        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set
            {
                _b2PhaseEn = value;
            }
        }
        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set
            {
                _b2PhaseEnRequest = value;
            }
        }

        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set
            {
                _bOVPEn = value;
            }
        }

        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set
            {
                _bOutputEnAllConnectedPS = value;
            }
        }

        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set
            {
                _bClearErrorsAllConnectedPS = value;
            }
        }

        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set
            {
                _bEnableLogToFile = value;
            }
        }
        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set
            {
                _bCustomerOnly = value;
            }
        }
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set
            {
                _bBroadCastEnabled = value;
            }
        }
        public bool bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set
            {
                _bSearchEnabled = value;
            }
        }

        /// <summary>
        /// Field initializers have already created the timers and tables, so DeviceInitialize can
        /// wire them before the control is attached. A null control is replaced by a default
        /// ucDevice_TCP3500_H060G, and both ucDeviceTCP and ucDevice then refer to the same
        /// control.
        /// </summary>
        public Device_TCP3500_H060G(ucDevice_TCP3500_H060G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_H060G();
            ucDevice = ucDeviceTCP;
        }
        /// <summary>
        /// Creates a control that is handed this device, then keeps the typed reference in
        /// ucDeviceTCP for the chart, status-log and progress-bar calls.
        /// </summary>
        public Device_TCP3500_H060G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_TCP3500_H060G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP3500_H060G)ucDevice;
        }

        //----------Monitor Read Back values ------------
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
        /// Interval choices offered to the GUI. All entries except the first and last are
        /// millisecond values.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Three traces that SetChartSeriesSource and SetSeriesLength address as charts 1..3 (index
        /// minus one). While uiSeriesLength is still 0, UpdateChart drops the oldest point after
        /// every add, so an enabled trace keeps only its newest point until SetSeriesLength runs.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };

        /// <summary>
        /// Entry order mirrors eReadbackValueIdx. ExecuteRxedMessages overwrites uiVal as replies
        /// arrive, and UpdateChart and LogDataToFile read it.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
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

        /// <summary>
        /// Holds the string and word values shown by the control, plus DevicesConnectedList, which
        /// the search, control-word writes and uploads use.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public LogFile_TCP3500_H060G LogToFile = new LogFile_TCP3500_H060G();
        public EepromFile_TCP3500_H060G EepromFile = new EepromFile_TCP3500_H060G();
        public Eeprom EepromData = new Eeprom();

        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += tmrRead_Tick;
            // Calling Start and then setting IsEnabled to false leaves tmrRead wired but idle
            // until ReadDeviceData enables it. Its interval is set again by the ulReadInterval
            // assignment further down.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            // The only timer left running. It handles one queued reply every 10 ms, so the 19
            // replies of one ReadAllData batch need at least about 190 ms to drain.
            tmrExecuteRxedData.Tick += tmrExecuteRxedData_Tick;
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;

            // A DispatcherTimer binds to the dispatcher of the thread that created it, so this
            // line raises the priority of that creating thread.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Stays idle until SearchBus enables it.
            tmrSearch.Tick += tmrSearch_Tick;
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Seeds each trace with a (-1,-1) point; SetChartSeriesSource clears the series when a
            // source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // The device's own address is listed as selected. SearchBus clears the list before it
            // fills it with the addresses that answer.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
            {
                sAddress = bDevAddr.ToString(),
                uiFwRevision = 0,
                bSelected = true

            }
            );
        }

        /// <summary>
        /// Records the index in bLastSelectedTab after the control has switched tabs.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return (ucDeviceTCP.GetSelectedTab());
        }

        /// <summary>
        /// Sends only values from 19000 to 61000 inclusive. For example, 48000 queues a frame and
        /// returns true, while 62000 sends nothing and returns false. The enable argument is fixed
        /// to true, and bClearErrorsAllConnectedPS is carried in the frame, which ClearErrors
        /// relies on.
        /// </summary>
        public bool SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            if ((uiVoltage >= 19000) && (uiVoltage <= 61000))
            {
                SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Sends to address 255 with no range check, unlike SetOutputVoltage, and without
        /// bEnable2ndCOM.
        /// </summary>
        public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltageGlobal(255, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }
        /// <summary>
        /// Toggles the remembered output-enable flag and sends it with voltage 0 to bDevAddr. It
        /// then requests the state word, whose reply updates the standby, inhibit and 2-phase flags
        /// through UpdateStatusWord.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eStateWrd, 0);
        }

        public bool SetStandBy()
        {
            byte[] baTemp = new byte[2];
            ushort uiCtrlWord = 0;
            // Flipped first, so CreateControlWord encodes the new standby state together with the
            // current inhibit, 2-phase request and OVP flags.
            bStandByEn = !bStandByEn;
            uiCtrlWord = CreateControlWord(false);
            // High byte first, so a control word of 0x0011 goes out as {0x00, 0x11}.
            baTemp[0] = (byte)(uiCtrlWord >> 8);
            baTemp[1] = (byte)(uiCtrlWord & 0xFF);
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
            baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            // Blocks the calling thread for 100 ms between the write and the read-back request.
            // The read-back reply later lands in DevReadBackData.uiControlWord, not in bStandByEn.
            Thread.Sleep(100);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, uiCtrlWord);

            // Returns the locally toggled flag; the next state-word reply may overwrite it from
            // status bit 6.
            return (bStandByEn);
        }

        public bool SetInhibit()
        {
            byte[] baTemp = new byte[2];
            ushort uiControlWordTemp = 0;
            // Same write, pause and read-back sequence as SetStandBy. The next state-word reply
            // sets bInhibitEn again from status bit 5.
            bInhibitEn = !bInhibitEn;
            uiControlWordTemp = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWordTemp >> 8);
            baTemp[1] = (byte)(uiControlWordTemp & 0xFF);
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
            baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            Thread.Sleep(100);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, uiControlWordTemp);
            return (bInhibitEn);
        }

        public bool Set2Phase()
        {
            byte[] baTemp = new byte[2];
            ushort uiControlWordTemp = 0;
            // Both flags flip. The request drives control bits 2 and 3, while b2PhaseEn is later
            // replaced from status bit 7 by UpdateStatusWord, so the two can differ.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWordTemp = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWordTemp >> 8);
            baTemp[1] = (byte)(uiControlWordTemp & 0xFF);
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
            baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            Thread.Sleep(100);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, uiControlWordTemp);
            return (b2PhaseEn);
        }

        public bool SaveControlConfiguration()
        {
            byte[] baTemp = new byte[2];
            ushort uiControlWordTemp = 0;
            // bSave = true adds bit 15 to the current flags without toggling any of them. The
            // method returns true without waiting for the reply.
            uiControlWordTemp = CreateControlWord(true);
            baTemp[0] = (byte)(uiControlWordTemp >> 8);
            baTemp[1] = (byte)(uiControlWordTemp & 0xFF);
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
            baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            Thread.Sleep(100);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, uiControlWordTemp);
            return (true);
        }

        public bool SetOVP()
        {
            byte[] baTemp = new byte[2];
            ushort uiControlWordTemp = 0;
            // UpdateStatusWord does not refresh bOVPEn, so it changes only through this toggle.
            bOVPEn = !bOVPEn;
            uiControlWordTemp = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWordTemp >> 8);
            baTemp[1] = (byte)(uiControlWordTemp & 0xFF);
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
            baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            Thread.Sleep(100);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, uiControlWordTemp);
            return (bOVPEn);
        }
        
        /// <summary>
        /// Example: standby on, inhibit off, 2-phase request on, OVP off and bSave true give 0x0001
        /// | 0x0004 | 0x8000 = 0x8005. With the request off, bit 3 is set instead of bit 2, so
        /// exactly one of those two bits is always set.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort uiCtrlWord = 0;
            uiCtrlWord |= Convert.ToUInt16(bStandByEn);         //BIT 0 -> Standby
            uiCtrlWord |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);   //BIT 1 -> INHIBIT
            uiCtrlWord |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);   //BIT 2 -> EN2Phase/Retry
            uiCtrlWord |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);   //BIT 3 -> inverse of BIT 2
            uiCtrlWord |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);   //BIT 4 -> OVP
            if (bSave)
                uiCtrlWord |= (ushort)(1 << 15);   //BIT 15-> Save
            return (uiCtrlWord);
        }

        public bool ClearErrors()
        {
            // The flag travels in the SetOutputVoltage frame below and is reset right afterwards,
            // so only that one frame asks for errors to be cleared.
            bClearErrorsAllConnectedPS = true;
            // Without periodic reading, uiVref may be stale, so a Vref read is sent and one queued
            // event is processed. ExecuteRxedMessages handles only the event at the tail, which
            // need not be this Vref reply.
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            // Resends the last read reference value as the output voltage. If uiVref parses to a
            // value outside 19000..61000, SetOutputVoltage sends nothing.
            SetOutputVoltage((Convert.ToUInt16(DevReadBackData.uiVref)), NO_SAVE_VOUT_TO_EEPROM);
            bClearErrorsAllConnectedPS = false;

            return (true);
        }

        /// <summary>
        /// Example: 0x00C0 gives inhibit false (bit 5 clear), standby true (bit 6) and 2-phase true
        /// (bit 7). Always returns true.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);

            return (true);
        }

        /// <summary>
        /// Needs at least 8 bytes. Each pair is big-endian, so leading bytes {0x12, 0x34} yield
        /// 0x1234 as the first of the four words.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] uiTemp = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                uiTemp[i] = (ushort)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiTemp;
        }

        /// <summary>
        /// Appends one row per byte at consecutive addresses starting at uiAddress; for example,
        /// byte 0x41 at address 32 gives row "32" with hex "41", char "A" and dec "65". A null
        /// array adds nothing. Rows are appended rather than placed by address, which is why
        /// ReadEeprom clears the table first.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Replaces the row at list position bAddress. That position equals the EEPROM address only
        /// when the table was filled from address 0 in order. Positions past the end are ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
                EepromData.EepromContent[bAddress] = new EepromData()
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
        }


        public bool ImportEepromTable(string sFileName)
        {
            // Cleared first, so every path that returns false leaves an empty table.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // More than 256 entries are rejected before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return (false);

                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Each value must parse as a decimal byte from 0 to 255. For example, "65"
                    // becomes hex "41", char "A" and dec "65", while "300" throws, which aborts
                    // and empties the whole import.
                    try
                    {
                        EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = EepromFile.saAddress[i],
                            sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                            sValDec = EepromFile.saValue[i],
                        });
                    }
                    catch
                    {
                        EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return (false);
                    }
                }
                EepromFile.CloseFile();
                return (true);
            }
            EepromData.EepromContent.Clear();
            EepromFile.CloseFile();
            return (false);
        }

        public bool ExportEepromTable(string sFileName)
        { 
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        // Only columns 0, 5 and 6 of the line template (address, hex, decimal) are
                        // set here for each row before WriteData.
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[i].sValDec;
                        EepromFile.WriteData();
                    }
                    EepromFile.CloseFile();
                    return (true);
                }
                catch
                {
                    // Any exception while writing makes the export return false.
                    return (false);
                }
            }
            else
                return (false);
        }

        /// <summary>
        /// Pointers of 17 and above are ignored. The element is changed, and the array is then
        /// assigned back through the uiaCalibrationConstantsValues property, so the property setter
        /// runs on each update.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                ushort[] uiTemp = DevReadBackData.uiaCalibrationConstantsValues;
                uiTemp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiTemp;
            }
        }

        /// <summary>
        /// Returns false and does nothing when serial communication is disabled. Continuous mode
        /// needs both bReadEndless and a non-zero interval; it enables tmrRead and leaves the log
        /// open. Otherwise one batch is requested, with the log opened before it and closed after
        /// it. ReadAllData charts and logs before it sends requests, so a batch records values
        /// decoded from earlier replies.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TCP3500_H060G.bSerialComEnabled)
            {
                if (bReadEndless == true && ulReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile == true)
                        LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile == true)
                        LogToFile.OpenFile(true);
                    ReadAllData();
                    if (bEnableLogToFile == true)
                        LogToFile.CloseFile();
                }
                return true;
            }
            return false;
        }

        public void ReadDeviceDataStop()
        {
            // Setting the interval to 0 through the property also retimes tmrRead. With
            // bReadEndless false, the next tmrRead_Tick disables the timer.
            ulReadInterval = 0;
            bReadEndless = false;

            if (bEnableLogToFile == true)
                LogToFile.CloseFile();
        }

        public void ReadAllData()
        {
            // Order: refresh the three chart axes from each trace's time base and maximum, append
            // chart points, log a row, then queue 19 read requests. Each reply comes back through
            // AddRxedEvent, and 19 is exactly what the ring holds while none are consumed.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();


            LogDataToFile();

            // Input line voltages and frequencies come first; their replies fill the Vin and Freq
            // entries of saMonitorReadBackValues.
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL1Voltage, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL2Voltage, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL3Voltage, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL1Frequency, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL2Frequency, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eL3Frequency, 0);


            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eVout, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eIout, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.ePout, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eVref, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eVint, 0);
            // Alarm, warning, control and state words go to DevReadBackData. The state-word reply
            // also refreshes the standby, inhibit and 2-phase flags.
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eAlarmWrd, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eAlarmWrd2, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eTprim, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eTsec, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eWarningWrd, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eStateWrd, 0);
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eDebugStatuses, 0);
        }

        /// <summary>
        /// Requests Vref (not Vout), waits 200 ms and returns DevReadBackData.uiVref as it stands.
        /// The reply is copied there only when ExecuteRxedMessages reaches it, so the returned
        /// string may still be the previous value.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eVref, 0);
            System.Threading.Thread.Sleep(200);
            return (DevReadBackData.uiVref);
        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 holds the timestamp and columns 1..13 follow eReadbackValueIdx order.
                // An exception while filling them is swallowed, and the partial row is still
                // written.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);

                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch
                { }
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Enabling builds a new log object and turns logging on only when ExistFile(path) reports
        /// true, after writing the header. Disabling closes the file and sets LogToFile to null.
        /// The other methods that touch LogToFile check bEnableLogToFile first.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                LogToFile = new LogFile_TCP3500_H060G(path, extension);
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
        public void ReadFWrevision()
        {
            SerialCom_TCP3500_H060G.EnableSerialCom(true);
            // Cleared first, so a non-empty value later shows that a reply arrived. Outside search
            // mode, ExecuteRxedMessages fills it from the eFwRev reply.
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eFwRev, 0);
        }

        /// <summary>
        /// Stops normal communication and re-enables the serial link. It starts a fresh one-second
        /// searchtimer only if COMport reports a connection; otherwise it returns false without
        /// starting the timer.
        /// </summary>
        public bool SearchForDevice()
        {
            DevReadBackData.sFWrev = string.Empty;
            StopCommunication();

            searchtimer = new DispatcherTimer();
            searchtimer.Interval = TimeSpan.FromSeconds(1);
            searchtimer.Tick += Searchtimer_Tick;

            SerialCom_TCP3500_H060G.EnableSerialCom(true);

            if (COMport.Connected == true)
            {
                //Start timer for Bus search
                searchtimer.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Next address for Searchtimer_Tick. It starts at 0 and SearchForDevice does not set it
        /// back.
        /// </summary>
        int addressCounter;
        /// <summary>
        /// While no firmware revision has been recorded, one tick sends an FwRev request to every
        /// address from addressCounter to 255 and leaves addressCounter at 256. Later ticks
        /// therefore send nothing more, even if sFWrev stays empty.
        /// </summary>
        private void Searchtimer_Tick(object sender, EventArgs e)
        {
            if (DevReadBackData.sFWrev == string.Empty)
            {
                for (int i = addressCounter; i < 256; i++)
                {
                    SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal((byte)i, (byte)Protocol_TCP3500_H060G.eChannelNbr.eFwRev, 0);
                    addressCounter++;
                }
            }
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the address used in later frames; nothing is sent to the device.
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            // Returns fixed descriptive text without querying the device.
            return(
            System.Environment.NewLine +
            "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + System.Environment.NewLine +
            System.Environment.NewLine +
            "   Output Voltage (adjustable):        19 - 61Vdc " + System.Environment.NewLine +
            "   Output Current :                    73A         " + System.Environment.NewLine +
            "   Nominal Output Power:               3500W (48V/73A) "+ System.Environment.NewLine +
            System.Environment.NewLine +
            "   Operational Temperature:            0 – 55°C of case " + System.Environment.NewLine +
            "                                       0 - 70°C of ambient "
            );
        }
        /// <summary>
        /// Encodes the word number in the high byte and the bit within that word in the low byte;
        /// for example, bit 21 gives (1 &lt;&lt; 8) + 5 = 0x0105.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500_H060G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((bBit / 16 << 8) + (bBit % 16)));
        }

        /// <summary>
        /// Sends the fixed two bytes to channel 15 at address 255, not to bDevAddr, and leaves
        /// bDevAddr unchanged.
        /// </summary>
        public void ResetAddress()
        {
            byte[] baTemp = new byte[2];
            baTemp[0] = 0x33;
            baTemp[1] = 0x55;
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(255, 15, baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eNoFormat);
        }
        /// <summary>
        /// Stores the new address locally, keeping only the low byte (258 becomes 2), and sends it
        /// to address 255 as {0x00, address}. An eAddress reply later keeps bDevAddr only if it
        /// echoes the same value.
        /// </summary>
        public void SetAddress(ushort uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            byte[] baTemp = new byte[2];
            baTemp[0] = 0x00;
            baTemp[1] = bDevAddr;
            SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(255, (byte)Protocol_TCP3500_H060G.eChannelNbr.eAddress, baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
        }

        /// <summary>
        /// Requests 256/32 = 8 pages at offsets 0, 32, ..., 224, each with count 16 (half the page
        /// length). It pauses 240 ms per page, so the caller blocks for about 1.9 s. Replies append
        /// rows through AddEepromData, so the table ends up in reply order.
        /// </summary>
        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                SerialCom_TCP3500_H060G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2, bCustomerOnly);
                Thread.Sleep(200);

                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Sends the table in 16-byte blocks at offset 16*i; 256 rows give 16 blocks ending at
        /// offset 240. Rows beyond the last full block of 16 are not sent, and each sValDec must
        /// parse as a byte. The flag sent is effectively bCustomerOnly || bDebugCustomerOnly. An
        /// empty table sends nothing and returns false.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baTemp = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromDataTemp = new Eeprom();
                EepromDataTemp.EepromContent = EepromData.EepromContent;
                for (int i = 0; i < (EepromDataTemp.EepromContent.Count / 16); i++)
                {
                    for(int j = 0; j < baTemp.Length; j++)
                    {
                        baTemp[j] = Convert.ToByte(EepromDataTemp.EepromContent[j + 16 * i].sValDec);
                    }
                    if(bCustomerOnly == true)
                        SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTemp.Length / 2), baTemp, bCustomerOnly);
                    else
                        SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTemp.Length / 2), baTemp, bDebugCustomerOnly);
                    Thread.Sleep(100);
                }
                return (true);
            }
            return (false);
        }
        
        /// <summary>
        /// Writes 0xFF to all 256 bytes as 16 blocks of 16, with 80 ms between blocks. The local
        /// table is not changed.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baTemp = new byte[16];
            for(int i = 0; i < baTemp.Length; i++)
                baTemp[i] = 0xFF;

            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / 16); i++)
            {
                SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTemp.Length / 2), baTemp, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx is 1-based (1..3). The trace is reset to an empty series at time 0 with
        /// maximum 0, so a new source starts fresh. A negative iReadbackValueIdx leaves the trace
        /// unsampled.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[(uiChartIdx - 1)].uiChartTimeBase = 0;
            saChartSeries[(uiChartIdx - 1)].series.Clear();
            saChartSeries[(uiChartIdx - 1)].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[(uiChartIdx - 1)].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[(uiChartIdx - 1)].uiMaxValue = 0;
        }
        public void UpdateChart()
        {
            // The read interval in seconds is the x step; for example, 500 ms adds 0.5 to each
            // enabled trace's time base per call.
            double dSeriesTimeBaseShift = (uint)ulReadInterval / 1000.0;
            // Forces a full garbage collection on every call, which means once per read interval.
            GC.Collect();
            for (int i = 0; i < (ushort)saChartSeries.Length; i++)
            {
                if ((saChartSeries[i].bSeriesEnabled) && (saChartSeries[i].iSeriesSourceValIdx >= 0))
                {
                    saChartSeries[i].uiChartTimeBase += dSeriesTimeBaseShift;
                    saChartSeries[i].series.Add(new KeyValuePair<double, double>(saChartSeries[i].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[i].iSeriesSourceValIdx].uiVal));

                    // When the series is longer than its set length, the first element is removed.
                    // The series is displayed like a "sliding window". 
                    if ((saChartSeries[i].series.Count > saChartSeries[i].uiSeriesLength) ||
                        ((i == 0) && (saChartSeries[i].series.Count == saChartSeries[i].uiSeriesLength)))
                    {
                        // Trace 0 also drops its oldest point when Count equals uiSeriesLength.
                        // With a length of 132, trace 0 therefore keeps 131 points while traces 1
                        // and 2 keep 132.
                        saChartSeries[i].series.RemoveAt(0);
                    }
                    if(saChartSeries[i].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[i].iSeriesSourceValIdx].uiVal)
                    {
                        // The axis top becomes the truncated value plus one, so 48.7 gives 49. It
                        // only grows until SetChartSeriesSource resets it to 0.
                        saChartSeries[i].uiMaxValue = (ushort)(((ushort)saMonitorReadBackValues[(byte)saChartSeries[i].iSeriesSourceValIdx].uiVal) + 1);
                    }
                }
            }
        }
        /// <summary>
        /// Length = range seconds * 1000 / interval * 110 / 100, in integer steps; 60 s at 500 ms
        /// gives 120, then 132 points. With an interval of 0 the length stays as it was. The count
        /// is captured before trimming, so removals do not shorten the loop, and a shorter series
        /// is left alone.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (ulReadInterval > 0)
                saChartSeries[(uiChartIdx - 1)].uiSeriesLength = (ushort)(((uint)uiChartRange * 1000) / ulReadInterval * (100+10) / (100));
            ushort tempUiSeriesDataCount = (ushort)saChartSeries[(uiChartIdx - 1)].series.Count;
            for (int i = 0; i < tempUiSeriesDataCount - saChartSeries[(uiChartIdx - 1)].uiSeriesLength; i++)
            {
                saChartSeries[(uiChartIdx - 1)].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
        }
        /// <summary>
        /// The pointer is cast to byte, so 256 would go out as 0. The read-back reply later updates
        /// uiaCalibrationConstantsValues through UpdateCalibrationData.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TCP3500_H060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Same write as WriteCalibrationConst, without the read-back request.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Sends pointer 0xFF with data 0 rather than a constant index.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        /// <summary>
        /// Toggles the flag and sends pointer 0xFE with 0xAA55 when turning on, or with 0x0000 when
        /// turning off. Each is followed by a debug-status request, and the new flag is returned.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if(bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eDebugStatuses, 0);
            }
            else if(!bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0x0000);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eDebugStatuses, 0);
            }
            return (bCalibrationModeEnabled);
        }
        /// <summary>
        /// Clears only the local flag; no frame is sent, so the device side is unchanged.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return (bCalibrationModeEnabled);
        }

        /// <summary>
        /// Sends one request per element of uiaCalibrationConstantsValues. Replies with pointers
        /// below 17 are stored by UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_H060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Reads bReadEndless again on every tick, so clearing it stops the timer at the next
            // tick without another batch.
            tmrRead.IsEnabled = bReadEndless;
            if ((bReadEndless == true))
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// The loop body runs exactly once, because uiWhile starts at 1 and --uiWhile reaches 0. It
        /// sends 200 when given 1024 and 1024 for any other value, passing bStandByEn where
        /// SetOutputVoltage passes true.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            uint uiWhile = 1;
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
                SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            } while (--uiWhile > 0);
        }


        //The response from device(s) is not responce to some specific request.
        //It is caused by user interaction with GUI or by auto read. The event is added to buffer
        //which is processed by the execute timer.
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Producer side of the ring: fill the slot at head, then advance head and wrap it at
            // DEV_RX_BUF_SIZE. ExecuteRxedMessages treats head == tail as empty and reads from
            // tail towards head, in arrival order. A new event is dropped when the ring is full.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Once bRxMsgExecuteThreadEnable is false, the timer stops itself, and nothing in this
        /// handler starts it again.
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
        /// Stops both the reply executor and periodic reading. Queued events stay in the ring until
        /// ExecuteRxedMessages is called again.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Consumer side of the ring. Each call or 10 ms tick handles only the event at the tail
        /// and then advances the tail. Frame byte 6 is matched against the first 27 saChannels
        /// entries to find a channel id. Codes below 230 are decoded as channel values, and the
        /// rest as EEPROM, calibration, debug-status or bootloader replies.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bChannelCodeTemp = 0;
            byte bChannelCodeIdxTemp = 0;
            ushort uiChannelValTemp = 0;
            ushort uiChannelValTempTemp = 0;
            double dVoutValTemp = 0;
            //Device has nothing to do
            if (bDeviceRxMsgEventsBufHead == bDeviceRxMsgEventsBufTail)
                return;

            if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
            {
                bChannelCodeTemp = (byte)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                // If no entry matches, bChannelCodeIdxTemp stays 0 and the switch runs with id 0.
                for (int j = 0; j < 27; j++)
                    if (bChannelCodeTemp == Protocol_TCP3500_H060G.saChannels[j].bChannel_code)
                    {
                        bChannelCodeIdxTemp = Protocol_TCP3500_H060G.saChannels[j].bChannel_id;
                        break;
                    }

                switch (bChannelCodeIdxTemp)
                {
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL1Voltage:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiChannelValTemp;
                        DevReadBackData.uiVinL1 = uiChannelValTemp.ToString();
                        if(bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVinL12].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL2Voltage:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiChannelValTemp;
                        DevReadBackData.uiVinL2 = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVinL23].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL3Voltage:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiChannelValTemp;
                        DevReadBackData.uiVinL3 = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVinL31].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL1Frequency:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiChannelValTemp;
                        DevReadBackData.uiFreqL1 = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eFreqL12].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL2Frequency:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiChannelValTemp;
                        DevReadBackData.uiFreqL2 = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eFreqL23].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eL3Frequency:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiChannelValTemp;
                        DevReadBackData.uiFreqL3 = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eFreqL31].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eVout:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        // Vout, Iout and Vint are divided by the unit of their channel id, so a
                        // raw 4800 with uiUnit 100 shows 48. The log gets the raw value for Vout
                        // and Vint but the scaled value for Iout.
                        dVoutValTemp = ((double)uiChannelValTemp / Protocol_TCP3500_H060G.saChannels[bChannelCodeIdxTemp].uiUnit);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dVoutValTemp;
                        DevReadBackData.uiVout = dVoutValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVout].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eIout:
                        dVoutValTemp = (((double)SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp)) / Protocol_TCP3500_H060G.saChannels[bChannelCodeIdxTemp].uiUnit);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = dVoutValTemp;
                        DevReadBackData.uiIout = dVoutValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eIout].sVal = dVoutValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eVint:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        dVoutValTemp = ((double)uiChannelValTemp / Protocol_TCP3500_H060G.saChannels[bChannelCodeIdxTemp].uiUnit);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = dVoutValTemp;
                        DevReadBackData.uiVint = dVoutValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVint].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.ePout:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiChannelValTemp;
                        DevReadBackData.uiPout = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.ePout].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eTprim:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        // The eTprim reply is stored in the eTamb slot and in the eTamb log
                        // column.
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = uiChannelValTemp;
                        DevReadBackData.uiTamb = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eTamb].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eTsec:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = uiChannelValTemp;
                        DevReadBackData.uiTsec = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eTsec].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eVref:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        // A raw 0xFFFF is discarded, which leaves the previous Vref in place
                        // everywhere.
                        if (uiChannelValTemp == 0xFFFF)
                            break;
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiChannelValTemp;
                        DevReadBackData.uiVref = uiChannelValTemp.ToString();
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eVref].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        DevReadBackData.uiControlWord = uiChannelValTemp;
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.ePSUControlWord].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eStateWrd:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        DevReadBackData.uiStatusWord = uiChannelValTemp;
                        ushort uiStatusWord = uiChannelValTemp;
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eStatus].sVal = uiChannelValTemp.ToString();
                        }
                        // Refreshes the standby, inhibit and 2-phase flags from this word.
                        UpdateStatusWord(uiStatusWord);
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eAlarmWrd:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        DevReadBackData.uiErrorIndicator1 = uiChannelValTemp;
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eError1].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eAlarmWrd2:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        DevReadBackData.uiErrorIndicator2 = uiChannelValTemp;
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eError2].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eWarningWrd:
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        DevReadBackData.uiWarningIndicator = uiChannelValTemp;
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eWarning1].sVal = uiChannelValTemp.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eFwRev:
                        // Combined little-endian from bytes 6 and 7, so 0x05 and 0x02 give 0x0205.
                        // The result is stored as the firmware number of a found device.
                        ushort uiAddition = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                        //receive fw rev version
                        if (bSearchEnabled == false)
                            DevReadBackData.sFWrev = SerialCom_TCP3500_H060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        else
                        {
                            // In search mode, each reply is logged and appended to
                            // DevicesConnectedList with the sender's address, so repeated replies
                            // from one address add repeated rows.
                            ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_H060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp), 1);
                            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
                            {
                                sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(),
                                uiFwRevision = uiAddition,
                                bSelected = false
                            }
                            );
                            // Records bDevAddr, not the address of the device that replied.
                            bAddressToSearchWithReplyReceived = bDevAddr;
                        }
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eAddress:
                        ushort uiDataReadbackTemp = 0;
                        uiDataReadbackTemp = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        // The device address is kept only when the echoed value matches. Any
                        // mismatch sets bDevAddr to 0.
                        if (bDevAddr == (byte)uiDataReadbackTemp)
                            bDevAddr = (byte)uiDataReadbackTemp;
                        else
                            bDevAddr = 0;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                bChannelCodeTemp = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                //saChannels is static. No need to create object
                for (int j = 0; j < 27; j++)
                    if (bChannelCodeTemp == Protocol_TCP3500_H060G.saChannels[j].bChannel_code)
                    {
                        bChannelCodeIdxTemp = Protocol_TCP3500_H060G.saChannels[j].bChannel_id;
                        break;
                    }

                switch (bChannelCodeIdxTemp)
                {
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eReadEepromData:
                        // Read and write EEPROM replies both append rows, starting at the address
                        // returned in uiChannelValTempTemp.
                        AddEepromData(SerialCom_TCP3500_H060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp, out uiChannelValTempTemp), uiChannelValTempTemp);
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eWriteEepromData:
                        AddEepromData(SerialCom_TCP3500_H060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp, out uiChannelValTempTemp), uiChannelValTempTemp);
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eReadCalibrationData:
                        // The calibration pointer comes back through bChannelCodeIdxTemp, which
                        // reuses that variable after the switch has already chosen this case.
                        uiChannelValTemp = SerialCom_TCP3500_H060G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp, out bChannelCodeIdxTemp);
                        UpdateCalibrationData(uiChannelValTemp, bChannelCodeIdxTemp);
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eDebugStatuses:
                        DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_H060G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelCodeTemp);
                        break;
                    case (byte)Protocol_TCP3500_H060G.eChannelNbr.eBootloaderLoading:
                        // Replies are dropped when neither bootloader exists. Otherwise
                        // bBroadCastEnabled chooses the handler, and the broadcast handler also
                        // receives the sender's address.
                        if (Bootloader != null || BootloaderBroadcast != null)
                        {
                            if(!bBroadCastEnabled)
                            {
                                if (Bootloader != null)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            else
                            {
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // The tail advances for every event, unknown ones included, so each event is consumed
            // once.
            bDeviceRxMsgEventsBufTail++;
            if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufTail = 0;
        }


        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// An active continuous read is stopped first and the control's read-back is enabled again.
        /// Pending transmit frames are then discarded, and the serial read and write loops are told
        /// to stop.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP3500_H060G.ResetTxBuffer();
            SerialCom_TCP3500_H060G.EnableSerialCom(false);
            SerialCom_TCP3500_H060G.bReadThreadEnable = false;
            SerialCom_TCP3500_H060G.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Unlike StopCommunication, this keeps the transmit buffer, and it closes the log while
        /// ignoring any error from the close.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP3500_H060G.EnableSerialCom(false);
            SerialCom_TCP3500_H060G.bReadThreadEnable = false;
            SerialCom_TCP3500_H060G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            catch{}
        }
        /// <summary>
        /// Enables the serial link first, then runs the base-class enabling.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TCP3500_H060G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Starts only when no search is running. It stops all devices and blocks for 500 ms before
        /// re-enabling the link. The address list is cleared, including the own-address entry from
        /// DeviceInitialize, so it ends up holding only devices that answered.
        /// </summary>
        public void SearchBus()
        {
            if ((bSearchEnabled == false) && (tmrSearch.IsEnabled == false))
            {
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);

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
            // Sends at most one request per 10 ms tick, and skips ticks while
            // SerialCom_TCP3500_H060G.bRxEnable is true.
            if (bSearchEnabled == true && SerialCom_TCP3500_H060G.bRxEnable == false)
            {
#region SearchUART_BUS
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bAddressToSearch, (byte)Protocol_TCP3500_H060G.eChannelNbr.eFwRev, 0);
                    bAddressToSearch++;
                    // Progress after sending to address n is (n+1)*100/127 in integer division:
                    // address 1 gives 1, and addresses 126 and 127 both give 100.
                    ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch * 100) / (127)));
                }
                else if (bAddressToSearch < 150)
                {
                    // delay for receive the last answers
                    bAddressToSearch++;
                }
                else
                {
                    // Ticks 128 to 149 send nothing. The timer keeps ticking while replies are still
                    // expected, so late FwRev replies are still listed before the search ends.
                    if (SerialCom_TCP3500_H060G.NoMoreMessagesExpected())
                    {
                        // Ends the search and reports how many devices are listed.
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", 1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
#endregion SearchUART_BUS
            }
        }

        /// <summary>
        /// Bit i of the word comes from bControlWordBits[i] for i = 0..15, so the array needs at
        /// least 16 entries; only entries 0 and 4 true give 0x0011, sent as {0x00, 0x11}. With
        /// bSetToAllDevices, every listed address (decimal text parsed with Convert.ToByte) gets
        /// the same write; otherwise only bDevAddr does.
        /// </summary>
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiCtrlWord = 0;
            byte[] baTemp = new byte[2];
            for (int i = 0; i < 16; i++)
            {
                // Assigns and ORs the same value, so the net effect is uiCtrlWord |= bit << i.
                uiCtrlWord |= uiCtrlWord = (ushort)(uiCtrlWord | Convert.ToUInt16(bControlWordBits[i])<<i);
            }
            baTemp[0] = (byte)(uiCtrlWord >> 8);
            baTemp[1] = (byte)(uiCtrlWord & 0xFF);
            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            if (bSetToAllDevices)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress),
                                                                  (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
                                                                  baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H060G.eChannelNbr.eCtrlWrd,
                                                              baTemp, (byte)Protocol_TCP3500_H060G.eDataFormat.eufix_16_0);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Appends the address with firmware 0 and not selected. Duplicates are not checked.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }
        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }
        public ushort GetDeviceToUploadListCount()
        {
            return ((ushort)DevReadBackData.DevicesConnectedList.Count());
        }

        public void RunUpload()
        {
            // Stops every managed device and clears the transmit buffer. bBroadCastEnabled is then
            // set just before it is tested, so this method always takes the broadcast path. That
            // path passes every listed address, parsed as a decimal byte, to BootloaderBroadcast,
            // which must already be assigned.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_H060G.ResetTxBuffer();
            }

            bBroadCastEnabled = true;
            this.EnableCommunication();
            if(!bBroadCastEnabled)
                Bootloader.StartFWUpload(bDevAddr);
            else
            {
                byte[] ba = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ba[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(ba);
            }
        }

        public void BreakUpload()
        {
            // Communication is stopped before the active bootloader is told to break. The flag is
            // cleared afterwards, so later bootloader replies go to the single-target handler.
            if(!bBroadCastEnabled)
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

        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            // An interval of 0 also clears bReadEndless, so a running tmrRead stops at its next
            // tick; other values only retime the timer.
            ulReadInterval = ulSetReadInterval;
            if(ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }
    }
}
