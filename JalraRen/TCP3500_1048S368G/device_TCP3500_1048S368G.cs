/*
 * Drives one power-supply unit over a serial protocol and holds the readback state that the UI
 * binds to. User actions send request or write messages through the static
 * SerialCom_TCP3500_1048S368G class. Replies come back as events in a fixed ring buffer filled by
 * AddRxedEvent, and a 10 ms dispatcher timer drains one event per tick in ExecuteRxedMessages.
 * Each event is routed to the status, readback, EEPROM, calibration or bootloader handlers. A
 * second timer repeats ReadAllData for continuous monitoring, which feeds the chart series and the
 * log file, and a third timer walks bus addresses 0 to 127 during a bus search. Several methods
 * block their caller with Thread.Sleep between messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace JalraRen.TCP3500_1048S368G
{
    // device class of the edited REVF device
    public class Device_TCP3500_1048S368G : Device_Template
    {

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Backs bCustomerOnly, which is passed as the last argument of every EEPROM message and,
        /// when true, overrides the per-call choice in WriteEeprom.
        /// </summary>
        private bool _bCustomerOnly;

        /// <summary>
        /// Both ring-buffer indices wrap back to 0 when they reach this value.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Sent as the value in ResetAddress, addressed to bus address 0 on channel 0x14.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;

        /// <summary>
        /// With 32-byte pages this gives 256 / 32 = 8 page requests in ReadEeprom and ClearEeprom;
        /// ImportEepromTable rejects files with more rows than this.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;

        /// <summary>
        /// 1 &lt;&lt; 5 = 32 bytes; WriteEeprom sends half a page, 16 bytes, per message.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = (1 << 5);

        /// <summary>
        /// Assigned by outside code. ExecuteRxedMessages hands bootloader replies to one of the
        /// two, chosen by bBroadCastEnabled, and drops them when both are null.
        /// </summary>
        public Bootloader_TCP3500_1048S368G Bootloader = null;
        public Bootloader_TCP3500_1048S368G_Broadcast BootloaderBroadcast = null;

        # region GUI variables

        bool _bReadEndless = false;
        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }

        uint _ulReadInterval;

        /// <summary>
        /// Read interval in milliseconds. The setter also retimes tmrRead, so a change takes effect
        /// on the next tick. The value 0 means no periodic reading: ReadDeviceData, ClearErrors,
        /// SetSeriesLength and SetMonitorReadInterval all test for it.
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
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }

        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }  // lock write thread until reply has not been received
        bool _bLockThread = true;

        bool _bStandByEn = false; // StandBy en/dis
        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }

        bool _bInhibitEn = false; // Inhibit en/dis
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }

        bool _b2PhaseEn = false;  // mode 2phase enable
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }

        /// <summary>
        /// b2PhaseEn is overwritten from status bit 7 by UpdateStatusWord, but this request flag is
        /// changed only by Set2Phase, and it is what CreateControlWord sends. The two can therefore
        /// differ until the device reports the new mode.
        /// </summary>
        bool _b2PhaseEnRequest = false;  // mode 2phase enable
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }

        bool _bOVPEn = false; // OVP en/dis
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }


        /// <summary>
        /// Toggled by SetStandByAllConnectedPS before sending. Because it starts true, the first
        /// call sends output disabled.
        /// </summary>
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
        bool _bOutputEnAllConnectedPS = true;

        /// <summary>
        /// Set true only for the duration of ClearErrors, so the single set-voltage message sent
        /// there carries the clear request. SetOutputVoltage, SetStandByAllConnectedPS and Read
        /// pass the current value along.
        /// </summary>
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }
        bool _bClearErrorsAllConnectedPS = false;  // clear errors


        /// <summary>
        /// Every LogToFile access in the readback and read paths is guarded by this flag, because
        /// EnableLog replaces LogToFile and sets it to null when logging is turned off.
        /// </summary>
        public bool _bEnableLogToFile = false;
        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }

        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        /// <summary>
        /// Selects the broadcast bootloader, both for routing bootloader replies in
        /// ExecuteRxedMessages and in RunUpload and BreakUpload.
        /// </summary>
        bool _bBroadCastEnabled = false;
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }

        /// <summary>
        /// True from SearchBus until tmrSearch_Tick finishes. It blocks a second search, and it
        /// makes firmware-revision replies add devices to the connected list instead of setting
        /// sFWrev.
        /// </summary>
        bool _bSearchEnabled = false;
        public bool bSearchEnabled { get { return _bSearchEnabled; } set { _bSearchEnabled = value; } }

        /// <summary>
        /// Next address tmrSearch_Tick will query. Values 0 to 127 are sent, 128 to 149 only count
        /// waiting ticks, and 150 lets the search end.
        /// </summary>
        byte bAddressToSearch = 0;
        /// <summary>
        /// Records the address of the latest device that answered the search.
        /// </summary>
        byte bAddressToSearchWithReplyReceived = 0;

        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };

        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }

        public string[] GetChartReadValues { get { return sChartReadValues; } }

        #endregion

        /// <summary>
        /// Runs ReadAllData every ulReadInterval while bReadEndless is set. All three timers are
        /// created on the constructing thread, and their ticks run on that thread's dispatcher, so
        /// tick handlers do not run at the same time as other code on that thread.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Drains at most one received event every 10 ms by calling ExecuteRxedMessages.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Paces the bus search, one address per tick.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrSearch = new System.Windows.Threading.DispatcherTimer();




        public Protocol_TCP3500_1048S368G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S368G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Tail is the consumer index, advanced by ExecuteRxedMessages; head is the producer index,
        /// advanced by AddRxedEvent. Equal values mean no event is waiting.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;
        public byte bDeviceRxMsgEventsBufHead;
        public Thread RxMsgExecuteThread;
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Replaced by EnableLog and set to null when logging is disabled, so it must only be used
        /// behind bEnableLogToFile.
        /// </summary>
        public LogFile_TCP3500_1048S368G LogToFile = new LogFile_TCP3500_1048S368G();

        /// <summary>
        /// Reused by import and export; each call sets sFilePath before opening.
        /// </summary>
        public EepromFile_TCP3500_1048S368G EepromFile = new EepromFile_TCP3500_1048S368G();

        /// <summary>
        /// One series per chart, stored at indexes 0 to 2, while SetChartSeriesSource and
        /// SetSeriesLength take chart numbers 1 to 3. Since ChartSeries is a struct, the code
        /// changes it through saChartSeries[i].field so the array element itself is updated;
        /// copying an element into a local would lose the change.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3]{
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };

        /// <summary>
        /// Holds the display strings, status words, calibration table and connected-device list
        /// that the reply handlers fill.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();

        /// <summary>
        /// Rows are appended in reply order by ReadEeprom and AddEepromData, and UpdateEepromData
        /// treats a row's position as its address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        public bool bEnable2ndCOM = false;

        /// <summary>
        /// Values for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        

        /// <summary>
        /// One queued reply: the sender's bus address, an eRxMsgEvents id, and the raw payload
        /// later decoded by the SerialCom_TCP3500_1048S368G RxMsg_ functions.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// Ids run from 0 to 6, and eEvtRxMsgEventCount is 7. ExecuteRxedMessages has no case for
        /// eEvtGetVout or eEvtBldWrite, so those events are removed from the buffer with no action.
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        }

        /// <summary>
        /// Positions in saMonitorReadBackValues. UpdateReadValue builds channel ids from them: the
        /// first six plus 5 give channels 5 to 0x0a (for example eVinL12 = 0 gives 5 and eFreqL31 =
        /// 5 gives 0x0a), and eVint = 10 plus 1 gives 0x0b.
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

        /// <summary>
        /// uiVal holds a double. This class changes only uiVal, leaving uiChartIdx and bShowInChart
        /// at their constructor values.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public UInt16 uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, UInt16 _uiChartIdx, bool _bShowInChart) : this()
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }

        /// <summary>
        /// The order must match eReadbackValueIdx, because UpdateChart picks a value by its index
        /// and LogDataToFile writes element i into log column i + 1.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[] {
            new MonitorReadBackValue("Vin L12"   ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Vin L23"   ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Vin L31"   ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Freq L12"  ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Freq L23"  ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Freq L31"  ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Tamb"      ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Vout"      ,   0.0   ,0 ,false),       // Output Voltage
            new MonitorReadBackValue("Iout"      ,   0.0   ,0 ,false),       // Output Current
            new MonitorReadBackValue("Pout"      ,   0.0   ,0 ,false),       // Output Power
            new MonitorReadBackValue("Vint"      ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Vref"       ,   0.0   ,0 ,false),
            new MonitorReadBackValue("Tsec"       ,   0.0   ,0 ,false),        // just Debug channel for temperature test setup
        };

        /// <summary>
        /// The control this device drives. Each constructor also stores it in the base field
        /// ucDevice.
        /// </summary>
        ucDevice_TCP3500_1048S368G ucDeviceTCP;

        /// <summary>
        /// The address is set before DeviceInitialize because that method adds bDevAddr to the
        /// connected-device list.
        /// </summary>
        public Device_TCP3500_1048S368G(ucDevice_TCP3500_1048S368G ucDev, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.DeviceInitialize();
            this.ucDeviceTCP = ucDev;
            this.ucDevice = ucDeviceTCP;
        }


        /// <summary>
        /// Builds its own control and passes this device to it, so both hold references to each
        /// other.
        /// </summary>
        public Device_TCP3500_1048S368G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            this.DeviceInitialize();
            this.ucDeviceTCP = new ucDevice_TCP3500_1048S368G(this, sDeviceName, bDevId, bDeviceAddress);
            this.ucDevice = ucDeviceTCP;
        }

        /// <summary>
        /// Must run once per instance: each += adds another handler, so a second call would make
        /// every tick run its handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            this.bMultiViewSupported = true;
            this.bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += tmrRead_Tick;
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the read timer configured but stopped;
            // ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += tmrExecuteRxedData_Tick;
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            // The execute timer keeps running from construction, so replies are processed even
            // when no periodic read is active.
            tmrExecuteRxedData.IsEnabled = true;
            // This raises the priority of the thread that owns the timers' dispatcher, which is
            // the thread that created this object, not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;


            tmrSearch.Tick += tmrSearch_Tick;
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            // Goes through the property setter, so tmrRead's interval is set again, to 1000 ms.
            this.ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // A placeholder point (-1, -1) in each series; SetChartSeriesSource clears it together
            // with the rest of the series.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // The device's own address is entered as selected, so the connected list starts with
            // this device until a search or ClearDeviceToUploadList empties it.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });

        }

        /// <summary>
        /// Also records the tab in the base field bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            this.ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return this.ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// The output-enable argument is fixed at true. The current clear-errors flag and
        /// second-port choice are sent along with the voltage.
        /// </summary>
        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage((ushort)uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        // Globally switch Output Voltage ON and OFF
        public void SetStandByAllConnectedPS()
        {
            // The flag is toggled before the message is built, so the message carries the new
            // state.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage((ushort)0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            // Asks for the status word so that the reply refreshes the standby, inhibit and
            // 2-phase flags through UpdateStatusWord.
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
        }

        /// <summary>
        /// SetInhibit, Set2Phase and SetOVP follow the same pattern: flip a local flag, build the
        /// control word without the save bit, write it to channel 0x16, wait 100 ms, then request
        /// the status word. Writes in this file pass 128 as the last argument and reads pass 0. The
        /// returned flag is the local value, not a confirmation; the next status reply overwrites
        /// standby, inhibit and 2-phase from status bits 6, 5 and 7.
        /// </summary>
        public bool SetStandBy()
        {
            UInt16 uiControlWord = 0;
            bStandByEn = !bStandByEn;
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            // Blocks the calling thread for 100 ms, giving the device time to apply the control
            // word before the status request.
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
            return bStandByEn;
        }
        public bool SetInhibit()
        {
            UInt16 uiControlWord = 0;
            bInhibitEn = !bInhibitEn;
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            UInt16 uiControlWord = 0;
            b2PhaseEn = !b2PhaseEn;
            // Only this request flag reaches the control word; b2PhaseEn is toggled here as a
            // local guess until status bit 7 arrives.
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
            return b2PhaseEn;
        }

        /// <summary>
        /// Resends the current flags with bit 15 set, leaving every flag unchanged, and returns
        /// true whatever the device answers.
        /// </summary>
        public Boolean SaveControlConfiguration()
        {
            UInt16 uiControlWord = 0;
            uiControlWord = CreateControlWord(true);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
            return true;
        }

        public Boolean SetOVP()
        {
            UInt16 uiControlWord = 0;
            // OVP is not decoded from the status word, so bOVPEn changes only through this toggle.
            bOVPEn = !bOVPEn;
            uiControlWord = CreateControlWord(false);
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);
            return bOVPEn;
        }

        /// <summary>
        /// Packs the flags into bits: 0 standby, 1 inhibit, 2 2-phase request, 3 the inverse of bit
        /// 2, 4 OVP, and 15 save. Example: standby on and all other flags off gives 0x0001 | 0x0008
        /// = 0x0009, or 0x8009 with bSave.
        /// </summary>
        UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiControlWord = 0;
            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bit 3 is the complement of bit 2, so exactly one of the two is set in every control
            // word.
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);

            if (bSave)
                uiControlWord |= 0x80_00;
            return uiControlWord;
        }

        public Boolean ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            // this code is with waiting if monitor read is disabled ! recursive function whole PC got stuck an Nothing happens !
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }
            // The stored Vref readback is sent back as the setpoint with saving off, so the
            // message mainly carries the clear-errors flag.
            SetOutputVoltage(Convert.ToUInt16(this.DevReadBackData.uiVref), false);   // no Voltage change
            bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Stores the whole word and copies bit 5 to inhibit, bit 6 to standby and bit 7 to
        /// 2-phase. For example, 0x0020 sets only inhibit and 0x00E0 sets all three. Other bits are
        /// only kept in uiStatusWord. Returns true in every case.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            this.DevReadBackData.uiStatusWord = (UInt16)uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);

            return true;
        }

        /// <summary>
        /// Builds four 16-bit words from the first eight bytes, high byte first; for example bytes
        /// 0x12, 0x34 give 0x1234. A shorter array throws IndexOutOfRangeException.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiaDebugStatusWords = new UInt16[4];

            for (int i = 0; i < 4; i++)
            {
                uiaDebugStatusWords[i] = (UInt16)((UInt16)(baStatus[(i * 2)] << 8) + baStatus[(i * 2) + 1]);
            }

            this.DevReadBackData.uiaDebugStatusWords = uiaDebugStatusWords;
        }

        /// <summary>
        /// Appends one row per byte at consecutive addresses starting at bAddress, with no sorting
        /// or duplicate check, so reading the same page twice adds its rows twice. Example:
        /// bAddress 32 and byte 0x0A give address "32", hex "A" (no padding) and decimal "10". The
        /// sum is an int, so 250 + 10 prints "260" rather than wrapping.
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {
            for (int i = 0; i < baStatus.Length; i++)
            {
                this.EepromData.EepromContent.Add(
                    new EepromData
                    {
                        sAddress = (bAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString(),
                    });

            }
        }

        /// <summary>
        /// Uses the address as a list index, which matches only when rows are stored in address
        /// order from 0; an address at or past Count is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                this.EepromData.EepromContent[bAddress] = new EepromData
                    {
                        sAddress = (bAddress).ToString(),
                        sValHex = bVal.ToString("X"),
                        sValAscii = Convert.ToChar(bVal).ToString(),
                        sValDec = bVal.ToString(),
                    };
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared before opening the file, so every failure path leaves it empty.
            this.EepromData.EepromContent.Clear();
            this.EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();     // reading one line

                // Files with more than 256 entries are rejected before any row is added.
                if (EepromFile.uiDataCount > Device_TCP3500_1048S368G.DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Convert.ToByte throws on non-numeric text or values above 255. The catch
                    // empties the whole table, so an import is all-or-nothing.
                    try
                    {
                        this.EepromData.EepromContent.Add(
                            new EepromData
                            {
                                sAddress = EepromFile.saAddress[i],
                                sValHex = (Convert.ToByte(EepromFile.saValue[i])).ToString("X"),
                                sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                                sValDec = EepromFile.saValue[i],
                            });

                    }
                    catch
                    {
                        this.EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return false;
                    }


                }

                EepromFile.CloseFile();
                return true;
            }
            // Reached when the file cannot be opened.
            this.EepromData.EepromContent.Clear();
            EepromFile.CloseFile();


            return false;

        }

        /// <summary>
        /// Returns false if the file cannot be opened or a write throws, and true after every row
        /// is written.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            this.EepromFile.sFilePath = sFileName;
            int i;
            bool bRetVal;

            if (EepromFile.OpenFile(true))
            {
                try
                {

                    EepromFile.WriteHeader();

                    for (i = 0; i < this.EepromData.EepromContent.Count; i++)
                    {
                        // Only columns 0, 5 and 6 are set for each row; the other columns keep
                        // whatever values the file object already holds.
                        EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[i].sValDec;

                        EepromFile.WriteData();

                    }

                    EepromFile.CloseFile();
                    bRetVal = true;
                }
                catch
                {
                    bRetVal = false;
                }
            }
            else
                return false;
            return bRetVal;
        }

        /// <summary>
        /// Maps a channel id to its slot. Each arm updates the monitor value, the display string
        /// and, when logging, log column monitor-index + 1 together. The parameter bDevAddr is the
        /// sender address from the received event and hides the field of the same name inside this
        /// method.
        /// </summary>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue, byte bDevAddr)
        {

            switch (bChannel)
            {
                // Channel 5 = eVinL12 (0) + 5; the next five arms continue this up to channel
                // 0x0a.
                case (byte)(eReadbackValueIdx.eVinL12 + 5): // address of channel :   Vin L1
                    this.saMonitorReadBackValues[0].uiVal = uiValue;
                    this.DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[1].sVal = uiValue.ToString();
                    break;
                case (byte)(eReadbackValueIdx.eVinL23 + 5): // address of channel :   Vin L2
                    this.saMonitorReadBackValues[1].uiVal = uiValue;
                    this.DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[2].sVal = uiValue.ToString();
                    break;
                case (byte)(eReadbackValueIdx.eVinL31 + 5): // address of channel :   Vin L3
                    this.saMonitorReadBackValues[2].uiVal = uiValue;
                    this.DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[3].sVal = uiValue.ToString();
                    break;
                case (byte)(eReadbackValueIdx.eFreqL12 + 5): // address of channel :   Freq L1
                    this.saMonitorReadBackValues[3].uiVal = uiValue;
                    this.DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[4].sVal = uiValue.ToString();
                    break;
                case (byte)(eReadbackValueIdx.eFreqL23 + 5): // address of channel :   Freq L2
                    this.saMonitorReadBackValues[4].uiVal = uiValue;
                    this.DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[5].sVal = uiValue.ToString();
                    break;
                case (byte)(eReadbackValueIdx.eFreqL31 + 5): // address of channel :    Freq L3
                    this.saMonitorReadBackValues[5].uiVal = uiValue;
                    this.DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[6].sVal = uiValue.ToString();
                    break;
                case 0x01:      // Vout
                    // Integer division runs before the value becomes a double, so the monitor
                    // array and chart keep whole volts: 48250 gives 48 there, while the display
                    // and log strings keep the fraction, 48.25.
                    this.saMonitorReadBackValues[7].uiVal = uiValue / 1000;
                    this.DevReadBackData.uiVout = ((float)uiValue / (float)1000).ToString();
                    if (bEnableLogToFile)                                               
                        this.LogToFile.saFileLogValues[8].sVal = ((float)uiValue / (float)1000).ToString();
                    break;

                case 0x02:      // Iout
                    // Same truncation with a divisor of 100: 7312 gives 73 in the monitor array
                    // and 73.12 in the strings.
                    this.saMonitorReadBackValues[8].uiVal = uiValue / 100;
                    this.DevReadBackData.uiIout = ((float)uiValue / (float)100).ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[9].sVal = ((float)uiValue / (float)100).ToString();
                    break;
                // Channel 0x0b = eVint (10) + 1; it uses the same millivolt scaling as Vout.
                case (byte)(eReadbackValueIdx.eVint + 1):
                    this.saMonitorReadBackValues[10].uiVal = uiValue / 1000;
                    this.DevReadBackData.uiVint = ((float)uiValue / (float)1000).ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[11].sVal = ((float)uiValue / (float)1000).ToString();
                    break;
                case 0x03:      // Pout
                    this.saMonitorReadBackValues[9].uiVal = uiValue;
                    // Pout, Tamb, Tsec and Vref are stored without scaling.
                    this.DevReadBackData.uiPout =  ((float)uiValue).ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[10].sVal = ((float)uiValue).ToString();
                    break;
                case 0x20:      // Tamb
                    this.saMonitorReadBackValues[6].uiVal = uiValue;
                    this.DevReadBackData.uiTamb = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                    break;
                case 0x22:      // Tsecondary
                    this.saMonitorReadBackValues[12].uiVal = uiValue;
                    this.DevReadBackData.uiTsec = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                    break;
                case 0x04:      // Vref
                    this.saMonitorReadBackValues[11].uiVal = uiValue;
                    this.DevReadBackData.uiVref = uiValue.ToString();
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                    break;

                case 0x10:      // error indicator 1
                    // The error, warning and control-word values go only to DevReadBackData and
                    // log columns 15 to 18; column 14 receives the status word in
                    // ExecuteRxedMessages.
                    this.DevReadBackData.uiErrorIndicator1 = uiValue;
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[15].sVal = uiValue.ToString();
                    break;
                case 0x11:      // error indicator 2
                    this.DevReadBackData.uiErrorIndicator2 = uiValue;
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[16].sVal = uiValue.ToString();
                    break;
                case 0x12:      // warning indicator 
                    this.DevReadBackData.uiWarningIndicator = uiValue;
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[17].sVal = uiValue.ToString();
                    break;
                case 0x16:      // control word
                    this.DevReadBackData.uiControlWord = uiValue ;
                    if (bEnableLogToFile)
                        this.LogToFile.saFileLogValues[18].sVal = uiValue.ToString();
                    break;

                case 0x15:     // read fw revision
                    if (!bSearchEnabled)
                    {
                        // Decodes the revision as bits 4–7, then bits 0–3, then the high byte.
                        // Example: 0x0312 gives "1.2.3".
                        DevReadBackData.sFWrev =   ((uiValue & 0x00f0) >> 4) + "."
                                                 + (uiValue & 0x000f) + "."
                                                 + ((uiValue & 0xff00) >> 8);

                    }
                    else
                    {
                        // During a search, each reply is logged and added to the connected list as
                        // unselected, using the sender address carried by the event.
                        ucDeviceTCP.UpdateStatusLog("Device Address : " + bDevAddr
                            + "         Fw Rev: "
                            + ((uiValue & 0x00f0) >> 4) + "."
                            + (uiValue & 0x000f) + "."
                            + ((uiValue & 0xff00) >> 8), 1);
                        DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = uiValue, bSelected = false });
                        bAddressToSearchWithReplyReceived = bDevAddr;
                    }
                    break;

                case 0x1f:  // debug
                    DevReadBackData.sDebug = uiValue.ToString();
                    break;

                case 0x13:  // address
                    if (bDevAddr == (byte)uiValue)
                        bDevAddr = (byte)uiValue;
                    else
                        bDevAddr = 0;
                    break;

                default:
                    break;
            }
        }

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Accepts pointers 0 to 16 and ignores all others, including the 0xff used by
            // WriteCalibrationConstToEeprom. The array is changed in place and then assigned back
            // to the property.
            if (bCalibrPointer < 17)
            {
                UInt16[] uiCalibrData = this.DevReadBackData.uiaCalibrationConstantsValues;
                uiCalibrData[bCalibrPointer] = uiValue;
                this.DevReadBackData.uiaCalibrationConstantsValues = uiCalibrData;
            }

        }

        public Boolean ReadDeviceData()
        {
            // Returns false and sends nothing while serial communication is disabled.
            if (SerialCom_TCP3500_1048S368G.bSerialComEnabled)
            {

                // Continuous mode needs both bReadEndless and a non-zero interval. Otherwise one
                // read is made, and the log is opened and closed around it.
                if (bReadEndless && (ulReadInterval > 0))
                {
                    // The first read happens at once, and tmrRead then repeats it on every tick.
                    tmrRead.IsEnabled = true;

                    if (bEnableLogToFile)
                        LogToFile.OpenFile(true);

                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                        LogToFile.OpenFile(true);

                    // ReadAllData charts and logs before it sends its requests, so a single-shot
                    // log line holds the values stored from earlier replies.
                    ReadAllData();

                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }


                return true;
            }

            return false;
        }

        public void ReadDeviceDataStop()
        {
            // Setting the interval to 0 also sets a zero timer interval. tmrRead_Tick then
            // disables the timer on its next tick, because bReadEndless is false.
            this.ulReadInterval = 0;
            this.bReadEndless = false;
            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }

        public void ReadAllData()
        {
            // The chart axes, chart points and log line use the values stored from the previous
            // cycle. The requests sent below fill in the values for the next call.
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();

            // Sends 18 channel requests plus a status request, in this order; each reply arrives
            // later as an event handled by UpdateReadValue or UpdateStatusWord.
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x05, 0, 0); // Vin L1
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x06, 0, 0); // Vin L2
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x07, 0, 0); // Vin L3
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x08, 0, 0); // Fin L1
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x09, 0, 0); // Fin L2
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x0a, 0, 0); // Fin L3
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x01, 0, 0); // Vout
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x02, 0, 0); // Iout
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x03, 0, 0); // Pout
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x04, 0, 0); // Vref
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x0b, 0, 0); // Vint
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x10, 0, 0); // error indicator 1
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x11, 0, 0); // error indicator 2
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x20, 0, 0); // Tamb
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x22, 0, 0); // Tsecondary
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x12, 0, 0); // warning indicator
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, 0, 0); // control word
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x1f, 0, 0); // debug value
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, 0xff_ff);

        }

        /// <summary>
        /// Requests channel 4, the channel UpdateReadValue stores as Vref, then returns the stored
        /// Vref string once the 200 ms wait ends. The value changes only when ExecuteRxedMessages
        /// has processed the reply.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x04, 0, 0);

            Thread.Sleep(200);

            return DevReadBackData.uiVref;

        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the timestamp, and columns 1 to 13 take the 13 monitor values in
                // saMonitorReadBackValues order.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);

                // Exceptions while filling the row are swallowed, so WriteData still writes a line
                // with whatever was filled.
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

        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {

                // A new log object is created on every enable. Logging is switched on only if
                // ExistFile reports the path, and only then is the header written.
                LogToFile = new LogFile_TCP3500_1048S368G(path, extension);

                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // The flag is cleared before LogToFile is set to null, so guarded callers stop
                // using it first.
                bEnableLogToFile = false;
                this.LogToFile.CloseFile();
                this.LogToFile = null;
            }
        }

        public void ReadFWrevision()
        {
            // Serial communication is enabled before the request so it goes out even after
            // StopCommunication. sFWrev stays empty until the channel 0x15 reply is processed.
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x15, 0, 0);

        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the local address; nothing is sent to the device.
            this.bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            return Environment.NewLine +

                "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                "   Output Current :                    73A         " + Environment.NewLine +
                "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                "                                       0 - 70°C of ambient ";

        }

        public void ChangeStatusWordBit(byte bBit)
        {
            // Packs the bit number as (bit / 16) in the high byte and (bit % 16) in the low byte:
            // bit 21 gives 0x0105, and bit 3 gives 0x0003.
            SerialCom_TCP3500_1048S368G.TxMsg_GetStatusWord(bDevAddr, (ushort)(((bBit / 16) << 8) + (bBit % 16)));
        }

        public void ResetAddress()
        {
            // Sent to bus address 0 on channel 0x14 with the write flag.
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(0, 0x14, DEV_ADDRESS_RESET_KEY, 128);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes before the message is sent, whether or not the device
            // accepts the new address.
            bDevAddr = (byte)uiPSAddr;
            // Sent to bus address 0 with the new address as the channel 0x13 value.
            SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(0, 0x13, (ushort)bDevAddr, 128);
        }

        public void ReadEeprom()
        {
            byte[] baEepromRead = new byte[0];


            // The table is emptied first; replies then append rows in arrival order through
            // AddEepromData.
            this.EepromData.EepromContent.Clear();


            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                // Eight requests, at start addresses 0, 32, …, 224. The count of 16 follows the
                // same halving of the byte count seen in WriteEeprom (8 for 16 bytes) and
                // ClearEeprom (16 for 32 bytes). An empty data array is passed.
                SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), 16, baEepromRead, this.bCustomerOnly);
                // With eight pages, the caller is blocked for about 800 ms.
                System.Threading.Thread.Sleep(100);
            }
    

        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            // 32 / 2 = 16 bytes per message; the same buffer is refilled for every chunk.
            byte[] baEepromWrite = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];
            if (this.EepromData.EepromContent.Count > 0)
            {
                Eeprom VirtualEeprom = new Eeprom();
                VirtualEeprom.EepromContent = this.EepromData.EepromContent;

                // The chunk count uses integer division: 256 rows give 16 messages at offsets 0,
                // 16, …, 240, and rows past the last whole 16 are not sent. An empty table returns
                // false without sending anything.
                for (int j = 0; j < VirtualEeprom.EepromContent.Count / baEepromWrite.Length; j++)
                {
                    for (int i = 0; i < baEepromWrite.Length; i++)
                    {
                        // Convert.ToByte throws on a value that is not a decimal 0 to 255; chunks
                        // already sent stay written.
                        baEepromWrite[i] = Convert.ToByte(VirtualEeprom.EepromContent[i + (baEepromWrite.Length * j)].sValDec);
                    }
                    // The flag sent works out to bCustomerOnly OR bDebugCustomerOnly.
                    if (this.bCustomerOnly)
                        SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(baEepromWrite.Length * j), (UInt16)(baEepromWrite.Length / 2), baEepromWrite, this.bCustomerOnly);
                    else
                        SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(baEepromWrite.Length * j), (UInt16)(baEepromWrite.Length / 2), baEepromWrite, bDebugCustomerOnly);
                    System.Threading.Thread.Sleep(100);
                }

                return true;
            }

            return false;
        }

        public void ClearEeprom()
        {
            byte[] baEepromWrite = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES];

            // fill the page with 0xff for clearing EEPROM
            for (int i = 0; i < baEepromWrite.Length; i++)
                baEepromWrite[i] = 0xff;

            for (int j = 0; j < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); j++)
            {
                // Sends eight 32-byte pages of 0xff with a count of 16, pausing 100 ms between
                // pages.
                SerialCom_TCP3500_1048S368G.TxMsg_GetEepromData(bDevAddr, (byte)(j * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (UInt16)(baEepromWrite.Length / 2), baEepromWrite, this.bCustomerOnly);
                System.Threading.Thread.Sleep(100);
            }
        }

        public void ChartLogInit()
        {

        }

        /// <summary>
        /// uiChartIdx is 1-based, so 0 would index -1 and throw. This resets the time base, points
        /// and maximum. A negative source index also stops plotting, because UpdateChart needs an
        /// index of 0 or more.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;

        }

        public void UpdateChart()
        {

            // The time axis advances by the read interval in seconds on each call: 500 ms adds
            // 0.5. With an interval of 0, points pile up at the same x value.
            double uiTimeElapsed = ((double)ulReadInterval) / (double)1000;
            // A full garbage collection is forced on every chart update.
            GC.Collect();

            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += uiTimeElapsed;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Drops the oldest point once the series reaches its length limit, set by
                // SetSeriesLength.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The maximum grows to the truncated value plus 1, for example 48.7 gives 49. It
                // only rises until SetChartSeriesSource resets it to 0.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }

            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += uiTimeElapsed;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }

            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += uiTimeElapsed;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }

        /// <summary>
        /// Keeps 10 % more points than the visible range needs: range 60 s at 500 ms gives 60 *
        /// 1000 / 500 = 120, then 120 * 110 / 100 = 132. The arithmetic is integer. With an
        /// interval of 0, the old length is kept.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((uiChartRange * 1000) / ulReadInterval) * 110 / 100);
            
            UInt16 uiSeriesCount = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;

            // The count is taken once before the loop, so exactly count − length oldest points are
            // removed; a negative difference removes none.
            for (int i = 0; i < uiSeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }


        }

        /// <summary>
        /// A value type that the chart code changes in place through the array. series is a
        /// reference to the observable collection shown by the chart.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;       // required
            public Int16 iSeriesSourceValIdx;   // required
            public double uiChartTimeBase;  // required
            public bool bSeriesEnabled;    // required
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base is passed as UInt16 and stored as a double; the maximum and length
            /// start at 0.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        public void ReadCalibrationConsts()
        {
        }


        /// <summary>
        /// Writes one constant with the write flag 128; replies to calibration messages update the
        /// table through UpdateCalibrationData.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, (128));
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, (128));
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Pointer 0xff with value 0; a reply carrying this pointer leaves the table unchanged,
            // because UpdateCalibrationData ignores pointers of 17 or more.
            SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, 0xff, 0, (128));
        }

        public void ReadAllCalibrationData()
        {
            // One read per table slot, pointer 0 to Length − 1, sent back to back with no pause,
            // unlike the EEPROM reads.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_1048S368G.TxMsg_GetCalibrationData(bDevAddr, (byte)i, 0, (0));
            }

        }

        // tick event handler tmrRead

        void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer stops itself on the first tick after bReadEndless is cleared, so stopping
            // never needs a direct call to Stop.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        public void Read(UInt16 uiVoltage)
        {
            // With i = 1, the loop body runs once. It sends 200 when given 1024 and 1024 for any
            // other value, and it passes bStandByEn as the output-enable argument.
            uint i = 1;
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;
                SerialCom_TCP3500_1048S368G.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            } while (--i > 0);
        }

        /// <summary>
        /// Ring buffer producer. Head equal to tail means empty, so at most 19 events can wait
        /// between two drains; a twentieth event is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // baData is stored as the same array reference the caller passed, not a copy.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead += 1;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        /// <summary>
        /// When bRxMsgExecuteThreadEnable is false, the timer stops itself; setting the flag again
        /// does not restart it.
        /// </summary>
        void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {

            if (bRxMsgExecuteThreadEnable)
            {
                this.ExecuteRxedMessages();
            }
            else
                tmrExecuteRxedData.Stop();

        }

        public void StopExecuteRxedMessage()
        {
            // Only the execute and read timers are stopped; tmrSearch keeps its state.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most one event per call, so the 10 ms timer processes about 100 events per
        /// second, and a burst of 18 channel replies takes about 180 ms to drain.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bCalibrPtr = 0;
            UInt16 uiValue = 0;
            UInt16 uiStatus = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                switch (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                {
                    case (byte)eRxMsgEvents.eEvtSendStatusWord:
                        // The payload decoder returns the debug bytes and reports the status word
                        // through out.
                        this.UpdateDebugStatusWords(SerialCom_TCP3500_1048S368G.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus));
                        this.UpdateStatusWord(uiStatus);
                        break;
                    case (byte)eRxMsgEvents.eEvtSendChannelVal:
                        // The decoder returns the channel value and reports the status and the
                        // channel id, the latter in bCalibrPtr, which UpdateReadValue uses to
                        // choose the slot.
                        uiValue = SerialCom_TCP3500_1048S368G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalibrPtr);
                        this.UpdateStatusWord(uiStatus);
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[14].sVal = uiStatus.ToString();

                        // Passes the event's sender address, which UpdateReadValue uses for search
                        // results.
                        UpdateReadValue(bCalibrPtr, uiValue, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress);
                        break;
                    case (byte)eRxMsgEvents.eEvtBldReply:

                        if (Bootloader != null || BootloaderBroadcast != null)
                        {
                            // Without broadcast, only the payload goes to the single-device
                            // bootloader; with broadcast, the sender address is passed as well, so
                            // replies can be told apart per unit.
                            if (!bBroadCastEnabled)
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
                    case (byte)eRxMsgEvents.eEvtSendEepromData:
                        // Here bCalibrPtr carries the start address of the EEPROM block that
                        // AddEepromData appends.
                        this.AddEepromData(SerialCom_TCP3500_1048S368G.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalibrPtr), bCalibrPtr);
                        this.UpdateStatusWord(uiStatus);
                        break;
                    case (byte)eRxMsgEvents.eEvtSendCalibrationData:
                        uiValue = SerialCom_TCP3500_1048S368G.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalibrPtr);
                        this.UpdateCalibrationData(uiValue, bCalibrPtr);
                        this.UpdateStatusWord(uiStatus);
                        break;
                }
                // The tail advances for every event, including ids with no case, so unknown events
                // cannot block the buffer.
                bDeviceRxMsgEventsBufTail += 1;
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

        public override void StopCommunication()
        {
            // A running continuous read is stopped first, and the control is told to re-enable its
            // read button.
            if (this.bReadEndless == true)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

            // Disables the port, empties pending transmissions and clears both thread flags.
            SerialCom_TCP3500_1048S368G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S368G.ResetTxBuffer();

            SerialCom_TCP3500_1048S368G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S368G.bWriteThreadEnable = false;
        }

        public override void Close()
        {

            // Unlike StopCommunication, this leaves the transmit buffer and any running read as
            // they are. Log-close errors are swallowed so closing continues.
            SerialCom_TCP3500_1048S368G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S368G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S368G.bWriteThreadEnable = false;
            try
            {
                if (this.bEnableLogToFile)
                    this.LogToFile.CloseFile();
            }
            catch
            { }
        }

        public override void EnableCommunication()
        {
            // The port is enabled before the base class runs its part.
            SerialCom_TCP3500_1048S368G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        public void SearchBus()
        {
            // stop ALL running COM
            if (!bSearchEnabled)
            {
                // Stops every device, this one included, then waits 500 ms before enabling
                // communication again for the search.
                DeviceManager.StopCommunicationAllDevices();

                System.Threading.Thread.Sleep(500);


                this.EnableCommunication();

                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 0;

                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                // The connected list is emptied, so only devices that answer this search end up in
                // it.
                this.DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        void tmrSearch_Tick(object sender, EventArgs e)
        {
            // A request is sent only while bRxEnable is false, so a tick that finds the receiver
            // busy sends nothing and retries on a later tick.
            if (bSearchEnabled && !SerialCom_TCP3500_1048S368G.bRxEnable)
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bAddressToSearch, 0x15, 0, 0);         // Read FW revision
                    bAddressToSearch += 1;

                    // Progress is bAddressToSearch * 100 / 127 in integer math; after address 127
                    // is sent, 128 * 100 / 127 gives 100.
                    ucDeviceTCP.UpdateProgressBar((UInt16)(bAddressToSearch * 100 / (127)));
                }
                else if (bAddressToSearch < 150)
                {
                    // 22 extra ticks, from 128 up to 150, give replies time to arrive before the
                    // end check.
                    bAddressToSearch += 1;

                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so late firmware
                    // replies are still added to the device list before the search ends.
                    if (SerialCom_TCP3500_1048S368G.NoMoreMessagesExpected())                // wait for possibilities the thread is still working
                    {
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;

                        ucDeviceTCP.UpdateStatusLog("", 1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + this.DevReadBackData.DevicesConnectedList.Count, 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }

                }
            }
        }

        public void CreteControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWord = 0;

            // Element i sets bit i, so the array needs at least 16 entries. For example, elements
            // 0 and 3 true gives 0x0009.
            for (int i = 0; i < 16; i++)
                uiControlWord |= (UInt16)(Convert.ToUInt16(bControlWordBits[i]) << i);



            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);

            if (bSetToAllDevices)
            {
                for (int j = 0; j < DevReadBackData.DevicesConnectedList.Count; j++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[j].sAddress, 1);
                    // Each listed address string is parsed with Convert.ToByte and sent the same
                    // control word with the write flag.
                    SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[j].sAddress), 0x16, uiControlWord, 128);

                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr, 1);
                SerialCom_TCP3500_1048S368G.TxMsg_GetChnannelVal(bDevAddr, 0x16, uiControlWord, 128);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Adds an unselected entry with firmware revision 0.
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

        public void RunUpload()
        {
            // Stops every device and empties the shared transmit buffer before the upload starts.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048S368G.ResetTxBuffer();
            }
            // Set before EnableCommunication, so bootloader replies received from then on go to
            // the broadcast bootloader in ExecuteRxedMessages.
            bBroadCastEnabled = true;      // if (bBroadCastEnabled), use Broadcast Bootloader ElseUse ‘normal’ Bootloader)
            this.EnableCommunication();

            if (bBroadCastEnabled == false)
                Bootloader.StartFWUpload(bDevAddr);
            else
            {
                // Addresses are passed to the broadcast bootloader in the order of the connected
                // list; a non-numeric entry makes Convert.ToByte throw.
                byte[] baPSUaddr = new byte[DevReadBackData.DevicesConnectedList.Count];

                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    baPSUaddr[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }


                BootloaderBroadcast.StartFWUpload(baPSUaddr);
            }
        }

        /// <summary>
        /// Communication stops before the bootloader is told to break. The flag is cleared only
        /// when a single-device bootloader exists, so a later Break never selects a missing one.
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

            if (Bootloader != null)
                bBroadCastEnabled = false;
        }

        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            // Assigning through the property retimes tmrRead. A value of 0 ends continuous
            // reading, while a non-zero value does not restart it on its own.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }

        }
}
