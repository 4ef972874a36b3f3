/*
 * Drives one bus-addressed power supply over the serial protocol class. UI actions build request
 * messages, and the replies come back as events in a 20-slot ring buffer. A 10 ms dispatcher timer
 * drains that buffer one event at a time into DevReadBackData, the monitor value table, the chart
 * series and the log fields. A read timer repeats ReadAllData at ulReadInterval; each round first
 * charts and logs the values received since the last round, then requests channel values and the
 * status word. A search timer polls addresses 0 to 127 for firmware revisions to fill the
 * connected-device list, which control-word broadcasts and firmware upload then use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;

using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// One instance stands for one bus address (bDevAddr). Every UI update goes through
    /// ucDeviceTCP, which the constructors set after DeviceInitialize has run.
    /// </summary>
    public class Device_TCP3500_1048S101G : Device_Template
    {
        // Variables and Enums for ReadBackData Display
        public enum eReadbackValueIdx : int
        {
            /// <summary>
            /// Indices into saMonitorReadBackValues. The array's thirteen entries are declared in
            /// this same order, and UpdateReadValue maps each device channel number onto one of
            /// these slots.
            /// </summary>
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

        // Create structure to use them as ChartSorce and Readback value
        public struct ChartSeries
        {
            /// <summary>
            /// Plotted points as (elapsed seconds, value). DeviceInitialize seeds each series with
            /// (-1, -1), and SetChartSeriesSource clears the points when the source changes.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues that feeds this series. UpdateChart skips the
            /// series while this is negative and casts it to byte before indexing.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Elapsed time in seconds, advanced by ulReadInterval / 1000 on each UpdateChart call,
            /// so 250 ms reads step it by 0.25.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Upper axis value handed to the view: the highest value seen plus one, truncated to
            /// UInt16. SetChartSeriesSource resets it to 0.
            /// </summary>
            public UInt16 uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength; it stays 0 until that method runs with a nonzero
            /// read interval.
            /// </summary>
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base arrives as UInt16 and is widened to double; maximum and length start
            /// at zero.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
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
		/// One row of the monitor table: display name and latest scaled value, with a chart index
		/// and show flag carried alongside.
		/// </summary>
		public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public UInt16 uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, UInt16 _uiChartIdx, bool _bShowInChart)
            {
                this.sValName = _sValName;
                this.uiVal = _uiVal;
                this.uiChartIdx = _uiChartIdx;
                this.bShowInChart = _bShowInChart;
            }
        }

     
        /// <summary>
        /// Event IDs stored in queued replies. ExecuteRxedMessages acts on status word, channel
        /// value, bootloader reply, EEPROM data and calibration data, and dequeues the other IDs
        /// without action.
        /// </summary>
        public enum eRxMsgEvents : int
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal = 1,
            eEvtSendStatusWord = 2,
            eEvtBldWrite = 3,
            eEvtBldReply = 4,
            eEvtSendEepromData = 5,
            eEvtSendCalibrationData = 6,
            eEvtRxMsgEventCount = 7
        }

        /// <summary>
        /// One received reply waiting in saDeviceRxMsgEventsBuf: the address it came from, its
        /// event ID and the raw payload that the protocol parser methods decode.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        //Variables for GUI_FOR_CUSTOMER - Feature
        //    This distinction serves for Dialog controls where control access is has to be depend from user level
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Backing field for bCustomerOnly, the flag passed as the last argument of the EEPROM
        /// messages from ReadEeprom and ClearEeprom, and from WriteEeprom when it is set.
        /// </summary>
        private bool _bCustomerOnly = false;
        //Object for ManagementRoot
        public LogFile_TCP3500_1048S101G LogToFile = new LogFile_TCP3500_1048S101G(); 
        /// <summary>
        /// File helper shared by ImportEepromTable and ExportEepromTable; each call replaces its
        /// path before opening.
        /// </summary>
        public EepromFile_TCP3500_1048S101G EepromFile = new EepromFile_TCP3500_1048S101G();

        //Device specific constants  
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Value sent with channel 20 to address 0 by ResetAddress.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;
        /// <summary>
        /// With the 32-byte page size this gives the 8 pages that ReadEeprom and ClearEeprom loop
        /// over.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        //Object for ManagementRoot, worker tasks 
        
        public Bootloader_TCP3500_1048S101G Bootloader;        //Worker Task
        public Bootloader_TCP3500_1048S101G_Broadcast BootloaderBroadcast;       //Worker Task
        public Thread RxMsgExecuteThread;
        //Class specific variables

        //Device specific Windows - > property Monitor
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;
        // Public Data accessible from UI or other classes   
        // UI Updates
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
        /// <summary>
        /// The setter also retimes tmrRead, so a change made during endless reading applies from
        /// the next tick. A value of zero makes ReadDeviceData fall back to a single read.
        /// </summary>
        public UInt32 ulReadInterval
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

        #region ControlWordBits  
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
        /// <summary>
        /// This is the 2-phase flag actually encoded into control word bits 2 and 3.
        /// UpdateStatusWord refreshes b2PhaseEn from the device but leaves this one unchanged, so
        /// the two can differ after a status reply.
        /// </summary>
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
        /// Starts true; SetStandByAllConnectedPS flips it before sending it in a voltage message.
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

        #endregion
        /// <summary>
        /// Set true only for the duration of ClearErrors; every voltage message built in this class
        /// carries its current value.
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
        /// <summary>
        /// Gates every write into LogToFile fields and the log file itself. EnableLog sets it only
        /// once the log file exists.
        /// </summary>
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

        private bool _bReadEndless = false;
        private bool _bLockThread = true;
        private UInt32 _ulReadInterval = 0;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;      //only with this back level it can be enabled!!!!
        private bool _bOVPEn = false;
        public bool _bEnableLogToFile = false;
        /// <summary>
        /// Choices offered for the read interval: millisecond values between the non-numeric
        /// entries "once" and "custom".
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };

        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};        

        private bool _bBroadCastEnabled = false;
        private bool _bSearchEnabled = false;
        /// <summary>
        /// Next address that tmrSearch_Tick polls. Past 127 it keeps counting up to 150 as a wait
        /// period before the search can finish.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;
        public Protocol_TCP3500_1048S101G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S101G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Ring of received replies: AddRxedEvent writes at head and ExecuteRxedMessages reads at
        /// tail. Head equal to tail means empty, so at most 19 of the 20 slots hold events.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        /// Next event to execute; only ExecuteRxedMessages advances it.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Next free slot; only AddRxedEvent advances it.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Repeats ReadAllData while bReadEndless is set; its interval follows ulReadInterval.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Drains the reply ring one event per 10 ms tick, so at most about 100 replies a second
        /// are processed.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// Steps the bus search one address per 10 ms tick while a search runs.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();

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
        /// Chooses between the broadcast and the single-unit bootloader for bootloader replies and
        /// in BreakUpload. RunUpload turns it on.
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

        /// <summary>
        /// True while a bus search runs. It changes how firmware revision replies are used in
        /// UpdateReadValue.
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

        //Member Objects
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Three chart series. SetChartSeriesSource and SetSeriesLength take chart numbers 1 to 3
        /// and index this array with number minus one, so 0 or anything above 3 throws.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[] {    new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false) ,
                                                                    new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false) ,
                                                                    new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false)} ;

        /// <summary>
        /// Values shown by the view, mostly as strings, plus the connected-device list used by
        /// search, control word broadcasts and upload.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();
        private ucDevice_TCP3500_1048S101G ucDeviceTCP;   //<- device specific gets automatically generated from Solution in Device Manager      

        /// <summary>
        /// Latest value of each monitored quantity, ordered as eReadbackValueIdx. LogDataToFile
        /// writes them in this order to log columns 1 to 13, and UpdateChart reads them by series
        /// source index.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[ ] {    
                                                                                                                new MonitorReadBackValue("Vin L12",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Vin L23",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Vin L31",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Freq L12",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Freq L23",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Freq L31",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Tamb",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Vout",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Iout",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Pout",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Vint",0, 0, false) ,
                                                                                                                new MonitorReadBackValue("Vref",0, 0, false) ,

                                                                                                                new MonitorReadBackValue("Tsec",0, 0, false)};

        /// <summary>
        /// This overload links the passed view as ucDeviceTCP; a bare control is made only when
        /// none is passed.
        /// </summary>
        public Device_TCP3500_1048S101G(ucDevice_TCP3500_1048S101G ucDev, byte bDeviceAddress)
        {
            // This overload leaves sDevName unset. DeviceInitialize runs before ucDeviceTCP is
            // assigned, which works because it does not use the view.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();                
            ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_1048S101G();
            ucDevice = ucDeviceTCP;
        }

        //Constructor & Destructor
        public Device_TCP3500_1048S101G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // The view receives this instance, so it is created only after DeviceInitialize has
            // set up the timers and chart seeds.
            ucDeviceTCP = new ucDevice_TCP3500_1048S101G(this, sDeviceName, bDevId, bDeviceAddress);       //<- device specific gets automatically generated from Solution in Device Manager
            ucDevice = ucDeviceTCP;
        }

        public void DeviceInitialize()
        {
            // Core Parameter ( same for all devices )
            bMultiViewSupported = true;
            // tmrExecuteRxedData_Tick executes replies while this is true and stops its own timer
            // once it is cleared.
            bRxMsgExecuteThreadEnable = true;

            // Start followed by IsEnabled = false leaves tmrRead attached but stopped;
            // ReadDeviceData enables it for endless reading.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            // This timer stays running from construction, so queued replies are processed even
            // when no periodic read is active.
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread that created this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            // Left stopped until SearchBus enables it.
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            
            // Application specific Parameters
            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            //init new added Data points with -1.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            //Set default address to control status word for all connected devices
            DevReadBackData.DevicesConnectedList.Add(
                new ConnectedDevice()
                {
                    sAddress = bDevAddr.ToString(),
                    uiFwRevision = 0,
                    bSelected = true
                }
           );
        }

        /// <summary>
        /// The view switches tab first; the index is then kept in bLastSelectedTab.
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

        #region setData
        
        /// <summary>
        /// Sends the voltage with the current clear-errors flag and second-port flag. The second
        /// argument is fixed to true here, whereas SetStandByAllConnectedPS passes its toggled
        /// state in that position.
        /// </summary>
        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM,bSaveToEeprom);           //toggle StandBy
        }

        /// <summary>
        /// Flips the shared output flag and sends it in a voltage message with voltage 0. It then
        /// requests this unit's status word so the view refreshes.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;           
            SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM,false);           //toggle StandBy
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);          //call statusword for refreshing
            
        }
        /// <summary>
        /// Toggles the local standby flag, sends the full control word on channel 22 and asks for
        /// the status word. The return value is the local flag; the device's answer later
        /// overwrites it through UpdateStatusWord (bit 6). SetInhibit, Set2Phase and SetOVP follow
        /// the same steps for their own bit.
        /// </summary>
        public bool SetStandBy()
        {
            UInt16 uiControlWord = 0;
            bStandByEn = !bStandByEn;

            uiControlWord = CreateControlWord(false);
            //send control word to selected device
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);
            Thread.Sleep(100);  //wait until the ControlWord is transmitted before get TxMsg_GetStatusWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);      //call statusword for refreshing the gui status word
            return bStandByEn;
        }

        public bool SetInhibit()
        {
            UInt16 uiControlWord = 0;
            bInhibitEn = !bInhibitEn;

            uiControlWord = CreateControlWord(false);
            //send control word to selected device
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);
            Thread.Sleep(100);  //wait until the ControlWord is transmitted before get TxMsg_GetStatusWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);      //call statusword for refreshing the gui status word
            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            UInt16 uiControlWord = 0;
            // Both flags are flipped. Only b2PhaseEnRequest goes into the control word, while
            // b2PhaseEn is the flag the status reply updates.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;

            uiControlWord = CreateControlWord(false);
            //send control word to selected device
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);
            Thread.Sleep(100);  //wait until the ControlWord is transmitted before get TxMsg_GetStatusWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);      //call statusword for refreshing the gui status word
            return b2PhaseEn;
        }

        /// <summary>
        /// Sends the current control word with bit 15 set through CreateControlWord(true) and
        /// returns true without waiting for a confirmation.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            UInt16 uiControlWord = 0;
            uiControlWord = CreateControlWord(true);
            //send control word to selected device
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);
            Thread.Sleep(100);  //wait until the ControlWord is transmitted before get TxMsg_GetStatusWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);      //call statusword for refreshing the gui status word
            return true;
        }

        public bool SetOVP()
        {
            UInt16 uiControlWord = 0;
            bOVPEn = !bOVPEn;

            uiControlWord = CreateControlWord(false);
            //send control word to selected device
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);
            Thread.Sleep(100);  //wait until the ControlWord is transmitted before get TxMsg_GetStatusWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);      //call statusword for refreshing the gui status word
            return bOVPEn;
        }

        /// <summary>
        /// Packs the local flags into the control word: bit 0 standby, bit 1 inhibit, bit 2 the
        /// 2-phase request, bit 3 its inverse, bit 4 OVP, and bit 15 when bSave is true. Example:
        /// standby and OVP on, request off and saving gives 1 + 8 + 16 + 0x8000 = 0x8019.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bits 2 and 3 are complementary, so exactly one of them is set in every word built
            // here.
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave)
            {
                uiControlWord |= 0x8000;
            }
            return uiControlWord;
        }

        /// <summary>
        /// When no periodic read is running, refreshes Vref first. It then resends that Vref as the
        /// output voltage while bClearErrorsAllConnectedPS is true, so this one voltage message
        /// carries the clear-errors flag.
        /// </summary>
        public bool ClearErrors()
        {
            String sVref = "";
            bClearErrorsAllConnectedPS = true;
            if(ulReadInterval == 0)
            {
                // ReadVout requests channel 4 and waits 200 ms. ExecuteRxedMessages then handles
                // the oldest queued reply, which is not necessarily the Vref one, and a second 200
                // ms pause follows.
                sVref = ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }
            // Convert.ToUInt16 parses the Vref string; text that is not a number from 0 to 65535
            // throws out of this method.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);          //an error was cleared (bClearErrorsAllConnectedPS is true)
            bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Stores the raw word and decodes three flags: bit 5 inhibit, bit 6 standby and bit 7
        /// 2-phase. Example: 0x00A0 sets inhibit and 2-phase and clears standby.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1u);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1u);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1u);
            return true;
        }

        /// <summary>
        /// Builds four words from the first eight bytes, high byte first, so bytes 0x12, 0x34 give
        /// 0x1234. A shorter array throws IndexOutOfRangeException, and bytes after the eighth are
        /// ignored.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiaDebugStatusWords = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                uiaDebugStatusWords[i] = (UInt16)((baStatus[i * 2] << 8) + (baStatus[i * 2 + 1]));
            }
            DevReadBackData.uiaDebugStatusWords = uiaDebugStatusWords;
        }

       
        

        /// <summary>
        /// Appends one row per byte without replacing anything, which is why ReadEeprom clears the
        /// table before requesting pages. Address labels count from bAddress as int, so they do not
        /// wrap at 255. The ASCII column is the byte taken as a character code.
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {
            for (int i = 0; i < baStatus.Length; i++)
            {
                EepromData.EepromContent.Add(
                    new EepromData
                    {
                        sAddress = (bAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString()

                    }
               );
            }
        }

        /// <summary>
        /// Replaces the row at list index bAddress, treating the index as the address. An index at
        /// or past the row count is ignored and nothing is added.
        /// </summary>
        public void UpdateEepromData(byte bVal,byte bAddress)
        {
            
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] =
                new EepromData
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
            
        }

        /// <summary>
        /// Loads the table from a file. It rejects more than 256 rows and clears the table if
        /// opening fails or any value is not a byte from 0 to 255. Example: value text "65" becomes
        /// hex "41", ASCII "A" and decimal "65".
        /// </summary>
        public bool ImportEepromTable(String sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();

                // The table is already cleared at this point, so a rejected file leaves it empty.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        // The decimal column keeps the file text as read; only the hex and ASCII
                        // columns go through Convert.ToByte.
                        EepromData.EepromContent.Add(
                            new EepromData
                            {
                                sAddress = EepromFile.saAddress[i],
                                sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                                sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                                sValDec = EepromFile.saValue[i]
                            }
                       );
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
            else//Error on opening file
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
        /// <summary>
        /// Writes a header, then one line per table row, filling columns 0 (address), 5 (hex) and 6
        /// (decimal) of the line template; the ASCII column is not written. Any exception while
        /// writing returns false.
        /// </summary>
        public bool ExportEepromTable(String sFileName)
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
            else//Error on opening file
            {
                return false;
            }
        }
        /// <summary>
        /// Routes one channel reply into the monitor table, the bound display strings and, when
        /// logging, a log column. The channel numbers match the requests in ReadAllData. In this
        /// method bDevAddr is the parameter, the address of the replying unit, not the field.
        /// </summary>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue, byte bDevAddr)
        {
            switch (bChannel)
            {
                case 5:                      //Vin L12
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL12].uiVal = uiValue;
                    DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[1].sVal = uiValue.ToString();
                    break;
                case 6:                      //Vin L23
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL23].uiVal = uiValue;
                    DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[2].sVal = uiValue.ToString();
                    break;
                case 7:                      //Vin L31
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVinL31].uiVal = uiValue;
                    DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[3].sVal = uiValue.ToString();
                    break;
                case 8:                      //Freq L12
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL12].uiVal = uiValue;
                    DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[4].sVal = uiValue.ToString();
                    break;
                case 9:                      //Freq L23
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL23].uiVal = uiValue;
                    DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[5].sVal = uiValue.ToString();
                    break;
                case 10:                      //Freq L31
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eFreqL31].uiVal = uiValue;
                    DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[6].sVal = uiValue.ToString();
                    break;
                case 1:                      //Vout
                    // Display and log use floating division, so a raw 48250 shows as "48.25".
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVout].uiVal = uiValue / 1000;
                    DevReadBackData.uiVout = ((double)uiValue / 1000).ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[8].sVal = ((double)uiValue / 1000).ToString();
                    break;
                case 2:                      //Iout
                    // Scaled by 100 for display, so a raw 7300 shows as "73".
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eIout].uiVal = uiValue / 100;
                    DevReadBackData.uiIout = ((double)uiValue / 100).ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[9].sVal = ((double)uiValue / 100).ToString();
                    break;
                case 11:                      //Vint
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVint].uiVal = uiValue / 1000;
                    DevReadBackData.uiVint = ((double)uiValue / 1000).ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[11].sVal = ((double)uiValue / 1000).ToString();
                    break;
                case 3:                      //Pout
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.ePout].uiVal = (uiValue);
                    DevReadBackData.uiPout = ((double)uiValue).ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[10].sVal = ((double)uiValue).ToString();
                    break;
                case 32:                      //Tamb
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eTamb].uiVal = uiValue;
                    DevReadBackData.uiTamb = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                    break;
                case 34:                      //Tsec
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eTsec].uiVal = uiValue;
                    DevReadBackData.uiTsec = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                    break;
                case 4:                      //VReference
                    saMonitorReadBackValues[(UInt16)eReadbackValueIdx.eVref].uiVal = uiValue;
                    DevReadBackData.uiVref = uiValue.ToString();
                    if (bEnableLogToFile) LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                    break;
                case 0x10:                      //Error Indicator
                    DevReadBackData.uiErrorIndicator1 = uiValue;
                    if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = uiValue.ToString();
                    break;
                case 0x11:                      //Error Indicator 2
                    DevReadBackData.uiErrorIndicator2 = uiValue;
                    if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = uiValue.ToString();
                    break;
                case 0x12:                      //Warning Indicator
                    DevReadBackData.uiWarningIndicator = uiValue;
                    if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = uiValue.ToString();
                    break;
                case 0x16:                      //Control Word Readback
                    DevReadBackData.uiControlWord = uiValue;
                    if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = uiValue.ToString();
                    break;
                case 0x15:                      //Firmware Version Readback
                    // Decodes the revision as bits 4 to 7, bits 0 to 3 and the high byte, so
                    // 0x0312 gives "1.2.3". Outside a search it updates the shown revision; during
                    // a search each reply instead logs the revision and adds the replying address
                    // to the device list.
                    if (!bSearchEnabled)
                    {
                        DevReadBackData.sFWrev = ((uiValue & 0x00F0) >> 4).ToString() + "." + (uiValue & 0x000F).ToString() + "." + ((uiValue & 0xFF00) >> 8).ToString();
                    }
                    else
                    {
                        ucDeviceTCP.UpdateStatusLog(("Device Address : " + bDevAddr.ToString() + "         Fw Rev: " + ((uiValue & 0x00F0) >> 4).ToString() + "." + (uiValue & 0x000F).ToString() + "." + ((uiValue & 0xFF00) >> 8).ToString()), 1);
                        DevReadBackData.DevicesConnectedList.Add(
                               new ConnectedDevice()
                               {
                                   sAddress = bDevAddr.ToString(),
                                   uiFwRevision = uiValue,
                                   bSelected = false
                               }
                          );
                        bAddressToSearchWithReplyReceived = bDevAddr;

                    }
                    break;

                case 0x1F:                      //Set Debug Mode Readback - Data to print
                    DevReadBackData.sDebug = uiValue.ToString();
                    break;

                case 0x13:                      //by setting the address, the device responds
                    if (bDevAddr == (byte)uiValue)
                        bDevAddr = (byte)uiValue;
                    else
                        bDevAddr = 0;
                    break;
            }
        }
        /// <summary>
        /// Updates element bCalibrPointer of the bound array, then assigns the array back through
        /// the property so its setter runs again. Pointers 17 and above are ignored.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            UInt16[] uiaCalibrationConstantsValues;
            if(bCalibrPointer<17)
            {
                uiaCalibrationConstantsValues = DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibrationConstantsValues[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaCalibrationConstantsValues;
                
            }
        }
        #endregion setData
        #region Read Data
        /// <summary>
        /// Returns false without sending anything when serial communication is disabled. Endless
        /// mode needs bReadEndless and a nonzero interval: it enables tmrRead, opens the log and
        /// performs the first read at once. Otherwise it reads once, opening and closing the log
        /// around that single round.
        /// </summary>
        public bool ReadDeviceData()
        {
            

            if (SerialCom_TCP3500_1048S101G.bSerialComEnabled)
            {
                if(bReadEndless && ulReadInterval !=0)
                {
                    tmrRead.IsEnabled = true;
                    if(bEnableLogToFile)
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
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Setting the interval to zero also zeroes tmrRead.Interval. With bReadEndless false, the
        /// next tick disables the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            if(bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }
        /// <summary>
        /// Performs one read round. Charts and the log are updated first, from values that arrived
        /// since the previous round, because replies to the requests below are handled later by
        /// tmrExecuteRxedData. Channels 5 to 10 are input voltages and frequencies; 1 to 4 and 11
        /// are output values and Vref; 16 to 18 are error and warning indicators; 32 and 34 are
        /// temperatures; 22 is the control word and 31 the debug value. These match the cases in
        /// UpdateReadValue.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 5, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 6, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 7, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 8, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 9, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 10, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 1, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 2, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 3, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 11, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 16, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 17, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 32, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 34, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 18, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, 0, 0);       //ReadControlWord
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 31, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, 0xFFFF);
        }
        /// <summary>
        /// Returns whatever uiVref holds after a 200 ms pause. It changes only once
        /// ExecuteRxedMessages has taken the channel 4 reply from the ring.
        /// </summary>
        public String ReadVout()
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 4, 0,0);
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }
        /// <summary>
        /// Writes one log line: column 0 is the current time and columns 1 to 13 are the monitor
        /// values. An index error from a shorter log array is swallowed and the line is still
        /// written.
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
                        LogToFile.saLogFileData[i+1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch { }
                LogToFile.WriteData();
            }
        }
        #endregion read data
        #region LogData
        /// <summary>
        /// Enabling replaces LogToFile with a new file object and turns logging on only after the
        /// header is written to an existing file. Disabling closes the file and sets LogToFile to
        /// null.
        /// </summary>
        public void EnableLog(bool bEnable, String path, String extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_1048S101G(path, extension);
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
        #endregion logdata
        #region other
        /// <summary>
        /// Enables the serial link, blanks the shown revision and requests channel 21 (0x15); the
        /// reply fills sFWrev in UpdateReadValue.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TCP3500_1048S101G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 21, 0, 0);       //ReadFirmware Version
        }
        /// <summary>
        /// Changes only the address used by later requests; no message is sent.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {            
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns fixed descriptive text; nothing is read from the device.
        /// </summary>
        public String GetDeviceInfo()
        {
            String sDeviceInfo = Environment.NewLine +
                                    
                                    "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine +
                                    Environment.NewLine +
                                    "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                                    "   Output Current :                    73A         " + Environment.NewLine +
                                    "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine +
                                    Environment.NewLine +
                                    "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                                    "                                       0 - 70°C of ambient ";
            return sDeviceInfo;
        }

        /// <summary>
        /// Encodes the bit number as bit / 16 in the high byte and bit % 16 in the low byte, so bit
        /// 21 gives 0x0105. This value is sent in place of the 0xFFFF used when only reading the
        /// status word.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr, (UInt16)(((UInt16)(bBit / 16) << 8) + (UInt16)(bBit % 16)));
        }

        /// <summary>
        /// Sent to address 0 on channel 20, with the reset key as the value.
        /// </summary>
        public void ResetAddress()
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(0, 20, DEV_ADDRESS_RESET_KEY, 128);
        }

        /// <summary>
        /// Stores the new address locally first, then sends it on channel 19 to address 0. The
        /// value is truncated to a byte, so 300 becomes 44.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(0, 19, bDevAddr, 128);
        }

        /// <summary>
        /// Clears the table, then requests eight 32-byte pages at start addresses 0, 32 … 224, each
        /// with a count of 16. The 100 ms pause after each page blocks the calling thread for about
        /// 800 ms in total. Replies arrive as eEvtSendEepromData events and AddEepromData appends
        /// them.
        /// </summary>
        public void ReadEeprom()
        {

            byte[] baTxBuf = new byte[0];
            EepromData.EepromContent.Clear();
            
            
            for(int x=0;x<DEV_EEPROM_LENGTH_IN_BYTES/DEV_EEPROM_PAGE_LENGTH_IN_BYTES;x++)
            {
                SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)(x*DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (UInt16)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2), baTxBuf, bCustomerOnly);
                Thread.Sleep(100);
            }
            
        }

        /// <summary>
        /// Sends the table in 16-byte chunks with start address 16 × chunk and a count of 8, so a
        /// 256-row table gives 16 chunks ending at address 240. Rows after the last full chunk are
        /// not sent; 40 rows send 32. Returns false only for an empty table. A decimal value
        /// outside 0 to 255 throws from Convert.ToByte.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baTxBuf = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            if(EepromData.EepromContent.Count>0)
            {
                Eeprom Data = new Eeprom();
                Data.EepromContent = EepromData.EepromContent;
                
                for (int x = 0; x < Data.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2); x++)
                {
                    for (int i = 0; i < baTxBuf.Length; i++)
                    {
                        baTxBuf[i] = Convert.ToByte(Data.EepromContent[i + (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * x].sValDec);
                    }             
                    
                    // The object's own customer-only flag takes precedence; the parameter is used
                    // only when that flag is false.
                    if(bCustomerOnly)
                    {
                        SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)*x), (UInt16)(baTxBuf.Length/2), baTxBuf, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)*x), (UInt16)(baTxBuf.Length/2), baTxBuf, bDebugCustomerOnly);
                    }
                    Thread.Sleep(100);

                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills a 32-byte buffer with 0xFF and sends it for each of the eight pages with a count
        /// of 16, pausing 100 ms after each page.
        /// </summary>
        public void ClearEeprom()
        {

            byte[] baTxBuf = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES];
            for (int i = 0; i < baTxBuf.Length; i++ )
                baTxBuf[i] = 0xFF;

            for (int x = 0; x < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; x++)
            {
                SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)(x * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (UInt16)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), baTxBuf, bCustomerOnly);
                Thread.Sleep(100);
            }

        }
        #endregion other
        #region Chart
        public void ChartLogInit()
        {
        }
        /// <summary>
        /// Switches chart 1, 2 or 3 to a new source and clears its points, time base and maximum.
        /// The next UpdateChart therefore starts the series at one interval past zero.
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
        /// For each enabled chart whose source index is not negative, adds one point at x =
        /// previous time + ulReadInterval / 1000 and y = the current monitor value. It then trims
        /// the oldest point against uiSeriesLength and raises uiMaxValue. Example: interval 500 and
        /// value 230 on a fresh series give the point (0.5, 230) and a maximum of 231.
        /// </summary>
        public void UpdateChart()
        {
            double dTimeDelta = ((double)ulReadInterval / 1000.0);
            GC.Collect();


            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += dTimeDelta;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)));
                    
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);         //add 1 for entire diagram in range
                }
            }

            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dTimeDelta;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength) saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);         //add 1 for entire diagram in range
                }
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dTimeDelta;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);         //add 1 for entire diagram in range
                }
            }
        }
        /// <summary>
        /// Sizes a chart's window as the range in seconds worth of points plus 10%. Range 60 at 500
        /// ms gives 60000 / 500 = 120, then × 110 / 100 = 132. With interval 0 the length keeps its
        /// old value. Points beyond the length are removed from the oldest end; if there are fewer,
        /// the loop does not run.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval != 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((uiChartRange) * 1000) / ulReadInterval * 110 / 100);
            }
            UInt16 uiEnteriesToRemove = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (uiEnteriesToRemove - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }
        #endregion chart
        public void ReadCalibrationConsts()
        {
        }
        /// <summary>
        /// Sends one calibration value for the given pointer; the pointer is truncated to a byte.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 128);               //<- type special (bResponseFlag = 128  : PS answer PS -> GUi read back)
        }
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 128);                //<- type special (bResponseFlag = 128  : PS answer PS -> GUi read back)
        }
        /// <summary>
        /// Sends pointer 0xFF with data 0, which lies outside the 0 to 16 range that
        /// UpdateCalibrationData stores.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, 0xFF, 0x0000, 128);
        }

        /// <summary>
        /// Requests each calibration value by index with a last argument of 0. Replies come back as
        /// eEvtSendCalibrationData events and land in UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)i, 0, 0);
            }
        }

        /// <summary>
        /// The timer switches itself off on the first tick after bReadEndless is cleared, so
        /// stopping a read needs no direct timer call.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// Sends the output voltage once, toggled between 1024 and 200.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            UInt32 ulTime = 1;

            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;

                SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM,false);
                ulTime = 0;
            }
            while (ulTime == 1);
        }
        #region bootloader
        #endregion
        #region Threading
        /// <summary>
        /// Writes at head and advances it, wrapping at DEV_RX_BUF_SIZE (20). When the ring is full
        /// (19 events waiting) the new event is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // The reference to the payload array is stored, not its contents.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

           

            // Wraps like the tail: head 19 becomes 0.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Once bRxMsgExecuteThreadEnable is cleared, this timer stops itself on its next tick.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();
            }
        }

        /// <summary>
        /// Stops both the reply-processing timer and the read timer. Queued replies stay in the
        /// ring until processing runs again.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }


        /// <summary>
        /// Handles at most one event per call, the one at tail, and does nothing when head equals
        /// tail. The tail advances after the switch whatever the event ID, so unhandled IDs are
        /// dropped.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            UInt16 uiVal = 0;
            byte bCh = 0;
            UInt16 uiSt = 0;

            if (bDeviceRxMsgEventsBufTail != bDeviceRxMsgEventsBufHead)
            {
                switch ((eRxMsgEvents)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                {

                    // Status reply: the parser returns the four debug words as bytes and the
                    // status word through uiSt.
                    case eRxMsgEvents.eEvtSendStatusWord:
                        byte[] baDebugStatusWords = SerialCom_TCP3500_1048S101G.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiSt);
                        UpdateDebugStatusWords(baDebugStatusWords);
                        UpdateStatusWord(uiSt);
                        break;

                    // Channel reply: the status word carried with it is applied and logged in
                    // column 14 before the value is routed by channel.
                    case eRxMsgEvents.eEvtSendChannelVal:
                        uiVal = SerialCom_TCP3500_1048S101G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiSt, out bCh);
                        UpdateStatusWord(uiSt);      //update Status Word
                        if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = uiSt.ToString();
                        UpdateReadValue(bCh, uiVal, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress);
                        break;
                    
                    // Bootloader reply: the broadcast flag picks the single-unit or the broadcast
                    // bootloader, and the broadcast one also receives the sender address.
                    case eRxMsgEvents.eEvtBldReply:
                        if (Bootloader != null || BootloaderBroadcast != null)
                        {
                            if (!bBroadCastEnabled)
                            {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            else
                            {
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                        }
                        break;

                    // EEPROM reply: bCh carries the start address of the returned bytes.
                    case eRxMsgEvents.eEvtSendEepromData:
                        byte[] baData = SerialCom_TCP3500_1048S101G.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiSt, out bCh);
                        AddEepromData(baData, bCh);

                        UpdateStatusWord(uiSt);      //update Status Word
                        break;

                    // Calibration reply: bCh is the calibration pointer.
                    case eRxMsgEvents.eEvtSendCalibrationData:
                        uiVal = SerialCom_TCP3500_1048S101G.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiSt, out bCh);
                        UpdateCalibrationData(uiVal, bCh);
                        UpdateStatusWord(uiSt);      //update Status Word
                        break;
                }

                // The tail wraps at 20, like the head.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }
        }
        #endregion
        #region public
        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
            
        }
        /// <summary>
        /// Stops endless reading first so the view's readback controls are re-enabled. It then
        /// disables the serial link, empties its transmit buffer and clears its read and write
        /// thread flags.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP3500_1048S101G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S101G.ResetTxBuffer();
            SerialCom_TCP3500_1048S101G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S101G.bWriteThreadEnable = false;
            
            
        }
        /// <summary>
        /// Same as StopCommunication except that the transmit buffer is not reset. Errors while
        /// closing the log are swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP3500_1048S101G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S101G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S101G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch { }
            
        }
        /// <summary>
        /// The serial link is enabled before the base class step runs.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TCP3500_1048S101G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Does nothing while a search is running. Otherwise it stops communication on all devices,
        /// waits 500 ms, re-enables this one and starts the search timer at address 0. It also
        /// clears the device list that the replies will refill.
        /// </summary>
        public void SearchBus()
        {
            if ((!bSearchEnabled))
            {
                    DeviceManager.StopCommunicationAllDevices();

                Thread.Sleep(500);
                    this.EnableCommunication();
                    tmrSearch.IsEnabled = true;
                    bSearchEnabled = true;
                    bAddressToSearch = 0;
                    ucDeviceTCP.UpdateStatusLog(String.Format("Searching Bus :"), 1);
                    DevReadBackData.DevicesConnectedList.Clear();
                    ucDeviceTCP.UpdateProgressBar(0);
                
                
            }
            
        }

        /// <summary>
        /// Sends one firmware-revision request (channel 0x15) per tick to addresses 0 to 127, and
        /// only while no reception is in progress. It then waits 22 more ticks and ends once the
        /// serial class reports that no more messages are expected.
        /// </summary>
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            if (bSearchEnabled && !SerialCom_TCP3500_1048S101G.bRxEnable)               //Start new message if no one is in rxing (speed improvement)
            {                
                    if(bAddressToSearch < 128)
                    {
                        SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bAddressToSearch, 0x15, 0, 0);       //ReadFirmware Version
                        bAddressToSearch ++;
                        // Progress in percent: after address 63 the counter is 64, giving 6400 /
                        // 127 = 50; after address 127 it reaches 100.
                        ucDeviceTCP.UpdateProgressBar((UInt16)(((UInt16)bAddressToSearch * 100) / 127));
                    }
                    else if (bAddressToSearch < (128 + 22)) //wait for workerthread to finish all commands
                    {
                        // 22 ticks of about 10 ms each, roughly 220 ms.
                        bAddressToSearch ++;
                    }
                    else
                    {
                        // While messages are still expected the timer keeps ticking and the
                        // search ends on a later tick.
                        if (!SerialCom_TCP3500_1048S101G.NoMoreMessagesExpected()) return;
                        bSearchEnabled = false;
                    tmrSearch.IsEnabled = false;
                    ucDeviceTCP.UpdateStatusLog(String.Format(""), 1);
                    ucDeviceTCP.UpdateStatusLog(String.Format("Search Results :"+ DevReadBackData.DevicesConnectedList.Count), 1);
                    ucDeviceTCP.UpdateStatusLog(String.Format("Searching Finished."), 1);
                    }
                
            }
        }

        /// <summary>
        /// Packs bControlWordBits[i] into bit i for i from 0 to 15, so an array shorter than 16
        /// throws; bits 0 and 4 set give 0x0011. The word goes on channel 22, either to each
        /// address in the device list (parsed from its string) or to this unit only. Status log
        /// lines are written before and after.
        /// </summary>
        public void CreteControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWord = 0;
            for (int i = 0; i < 16; i++)
            {
                uiControlWord = uiControlWord |= (UInt16)(Convert.ToUInt16(bControlWordBits[i]) << i);
            }
            ucDeviceTCP.UpdateStatusLog(String.Format("--------------------"), 1);
            ucDeviceTCP.UpdateStatusLog(String.Format("Setting control word :"), 1);

            if (bSetToAllDevices)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog(String.Format("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress), 1);
                    SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), 22, uiControlWord, 128); 
                }
            }
            else 
            {
                ucDeviceTCP.UpdateStatusLog(String.Format("Device Address :" + bDevAddr), 1);
                SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);       //send to bDevAddr
            }
            ucDeviceTCP.UpdateStatusLog(String.Format("Setting control word done"), 1);
        }

        /// <summary>
        /// Adds an unselected entry with revision 0; an address already in the list is added again.
        /// </summary>
        public void AddDeviceToUploadList(byte bAddress)
        {
            DevReadBackData.DevicesConnectedList.Add(
            new ConnectedDevice()
            {
                sAddress=bAddress.ToString(),
                uiFwRevision = 0,
                bSelected = false
            }
            );
        }

        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            return (UInt16)DevReadBackData.DevicesConnectedList.Count();
        }

        #region WorkerTasks
        /// <summary>
        /// Stops every device and resets the serial transmit buffer, turns broadcast mode on and
        /// re-enables communication. With broadcast mode set, it then passes the addresses of all
        /// listed devices, parsed from their strings, to the broadcast bootloader.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048S101G.ResetTxBuffer();
            }
            bBroadCastEnabled = true;
            EnableCommunication();
            
            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] baData = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    // Convert.ToByte throws on any entry that is not a number from 0 to 255.
                    baData[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(baData);
            }
        }

      


        /// <summary>
        /// Leaves broadcast mode off afterwards only when a single-unit bootloader exists, so a
        /// later Break never selects one that was not created.
        /// </summary>
        public void BreakUpload()
        {
            // StopCommunication runs before the chosen bootloader is told to break.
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
        #endregion



        /// <summary>
        /// Setting 0 also ends endless reading, so the next tmrRead tick disables the timer;
        /// nonzero values leave bReadEndless as it is.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if(ulReadInterval == 0)
            {
                
                    bReadEndless = false;
                
            }
        }

        #endregion

    }
}
