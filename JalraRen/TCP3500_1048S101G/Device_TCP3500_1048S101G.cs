/*
 * Models one power supply on a serial bus and drives it through static SerialCom_TCP3500_1048S101G
 * calls addressed by bDevAddr. Replies arrive as events that AddRxedEvent stores in a per-instance
 * ring buffer. A 10 ms dispatcher timer takes one event per tick through ExecuteRxedMessages,
 * which decodes it into DevReadBackData, the monitor value array, the log fields and the control
 * flags. For endless reading, tmrRead calls ReadAllData, which plots and logs the last received
 * values and then sends a fresh round of requests. A search timer walks the bus addresses, and
 * other methods handle control words, EEPROM tables, calibration registers and firmware upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.Collections.ObjectModel;

using JalraRen.TCP3500_1048S101G;

namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// bDevAddr, sDevName, ucDevice, bLastSelectedTab, bMultiViewSupported and
    /// bRxMsgExecuteThreadEnable are not declared here and are used as inherited state.
    /// </summary>
    public class Device_TCP3500_1048S101G : Device_Template
    {

        #region Constants

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;        
        
        //limits of TX/RX communication
        public const byte DEV_RX_BUF_SIZE = 20;     //event buffer to communication thread
        /// <summary>
        /// Only used to size saTxMessageBuf in this class.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;     //max size of one message - 8 bytes now

        /// <summary>
        /// ResetAddress sends this value unchanged as the data of channel 20, addressed to bus
        /// address 0.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;

        /// <summary>
        /// ImportEepromTable rejects files with more rows than this. ReadEeprom and ClearEeprom
        /// each cover the same span as 8 blocks starting 32 bytes apart (8 × 32 = 256).
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// Equals the 32-byte step between block start addresses in ReadEeprom and ClearEeprom.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        #endregion
        /// <summary>
        /// Single-device uploader, which may stay null. ExecuteRxedMessages tests it for null
        /// before forwarding bootloader replies to it.
        /// </summary>
        public Bootloader_TCP3500_1048S101G Bootloader;
        /// <summary>
        /// Used in place of Bootloader while bBroadCastEnabled is true. Unlike Bootloader, it
        /// receives each reply together with the address of the device that sent it.
        /// </summary>
        public Bootloader_TCP3500_1048S101G_Broadcast BootloaderBroadcast;
        //Formular Settings
        private bool _bReadEndless = false;                        //read values as long as checkbox is checked  default value false
        private UInt32 _ulReadInterval;                            //time interval between reads                 default value 1000
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        public UInt32 ulReadInterval
        {
            get { return _ulReadInterval; }
            set 
            {
                _ulReadInterval = value;
                // Every assignment also retimes tmrRead. This includes the 1000 set in
                // DeviceInitialize and the 0 set by ReadDeviceDataStop, so a value of 250 gives a
                // 250 ms tick.
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }
        private bool _bLockThread = true;//Formular update after thread End             default value true

        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }

        //Device control
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        /// <summary>
        /// Drives bits 2 and 3 of the control word. Unlike b2PhaseEn, UpdateStatusWord never
        /// overwrites it, so it keeps the last state the user asked for.
        /// </summary>
        private bool _b2PhaseEnRequest = false;
        /// <summary>
        /// ClearErrors raises it only for the one SetOutputVoltage message it sends. Otherwise
        /// SetOutputVoltage and SetStandByAllConnectedPS pass it as false.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        /// <summary>
        /// Every write to LogToFile in this class is guarded by this flag. EnableLog sets it only
        /// after the file exists and its header is written.
        /// </summary>
        public bool _bEnableLogToFile = false;
        private bool _bBroadCastEnabled = false;
        private bool _bSearchEnabled = false;

        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call flips it to false before
        /// anything is sent.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;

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
        /// Forwarded unchanged as the fourth argument of every TxMsg_SetOutputVoltage call in this
        /// class.
        /// </summary>
        public bool bEnable2ndCOM = false;

        //Access to eeprom and calibration data (GUI version / internal equipment version)
        private bool _bCustomerOnly = false; //GUI version = false

        /// <summary>
        /// Next bus address the search timer probes. It counts 0 to 127 while requests go out, then
        /// keeps counting to 150 as a waiting period.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;

        /// <summary>
        /// Ring buffer indices: AddRxedEvent writes at head and ExecuteRxedMessages reads at tail.
        /// Head equal to tail means the buffer is empty, and both indices wrap from DEV_RX_BUF_SIZE
        /// back to 0.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread;

        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        public bool bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set { _bSearchEnabled = value; }
        }

        #region TX RX Messages Buffers
        public static Protocol_TCP3500_1048S101G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S101G.RxMessage[DEV_TX_BUF_SIZE];
        
        //Rx events buffer to execute
        public enum eRxMsgEvents : int
        {
            /// <summary>
            /// ExecuteRxedMessages compares these values with sRxMsgEvent.bEventID. eEvtGetVout and
            /// eEvtBldWrite have no case there, so such events are dequeued without any effect.
            /// </summary>
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,

            eEvtRxMsgEventCount
        }
        /// <summary>
        /// Held per device instance, like the head and tail indices.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        /// One queued reply. The matching RxMsg_ decoder in SerialCom parses baData. bDevAddress is
        /// the replying address, which goes to UpdateReadValue and to the broadcast bootloader.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;    
            public byte bEventID;
            public byte[] baData;
        }

        #endregion

        /// <summary>
        /// EnableLog replaces this object and sets it to null when logging is disabled. Code must
        /// therefore test bEnableLogToFile before touching it.
        /// </summary>
        public LogFile_TCP3500_1048S101G LogToFile = new LogFile_TCP3500_1048S101G();
        /// <summary>
        /// Shared by import and export. Each of those sets sFilePath before opening the file, so
        /// the last call decides which file is used.
        /// </summary>
        public EepromFile_TCP3500_1048S101G EepromFile = new EepromFile_TCP3500_1048S101G();
               
        //extend form template       
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" }; //update FormularSettings.Item_List
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
                                                                 
        private ucDevice_TCP3500_1048S101G ucDeviceTCP;              // Access to overlapping/polymorph member fuctions in Device_RsvpCompensated.ucDevice           
                
        #region Control Variables      
        public DispatcherTimer tmrRead = new DispatcherTimer();     //tmrRead = timer to read endlessly
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();     //tmrExecuteRxedData = timer to Execute RxedMessage Buffer
        public DispatcherTimer tmrSearch = new DispatcherTimer();   //tmrSearch = timer to scan all device addresses                    

        public string[] GetReadIntervals
        {
            get { return this.sReadIntervals; }
        }
        public string[] GetChartReadValues
        {
            get { return this.sChartReadValues; }
        }
        
        /// <summary>
        /// Because this is a struct held in an array, every update goes through
        /// saChartSeries[i].field. Changing a local copy would leave the chart unchanged.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Running x position in seconds. UpdateChart adds ulReadInterval / 1000 on each call,
            /// so a 500 ms interval advances it by 0.5; SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public UInt16 uiMaxValue;    //contains current maximum value and is used to calculate scale in chart
            public UInt16 uiSeriesLength;   //contains current maximum length of chart series and is used to cut tail of chart

            /// <summary>
            /// The time base argument is a UInt16 that is widened into the double field. uiMaxValue
            /// and uiSeriesLength start at 0 until UpdateChart and SetSeriesLength set them.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled) //constructor
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        // Chart logging series source ID
        public enum eReadbackValueIdx
        {
            /// <summary>
            /// This order matches the entries of saMonitorReadBackValues, so a value of this enum
            /// can index that array directly.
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
            eTsec
        }
        /// <summary>
        /// Callers number the charts 1 to 3, and SetChartSeriesSource and SetSeriesLength subtract
        /// 1 to reach index 0 to 2.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3]   // array of charts;
        {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),  //Chart1
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),  //Chart2
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)   //Chart3
        };        

        //Storage of last readbackvalues
        public struct MonitorReadBackValue
        {
            public string sValName;
            /// <summary>
            /// Holds the scaled value that UpdateChart plots and LogDataToFile writes, e.g. Vout in
            /// whole units after integer division by 1000.
            /// </summary>
            public double uiVal;        //value
            public UInt16 uiChartIdx;    // if chart is selected, it marks the chart series it is plotted in, otherwise zero
            public bool bShowInChart;   // can be more chart values in one chart -> plot multiple seriess
            public MonitorReadBackValue(String _sValName, double _uiVal, UInt16 _uiChartIdx, bool _bShowInChart)          //constructor
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }

        /// <summary>
        /// Display copy of the readbacks. Most values are stored as strings formatted in
        /// UpdateReadValue, and ClearErrors parses uiVref back into a number.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();

        /// <summary>
        /// Rows are kept in address order, so a row's index equals its EEPROM address.
        /// UpdateEepromData relies on this when it replaces a row by index.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// iSeriesSourceValIdx in ChartSeries indexes this array, and LogDataToFile writes entry i
        /// into log column i + 1. Inserting an entry shifts both mappings.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues =    // array of monitor channel read back values
        {
            // Name              Value  ChartNo  ShowInChart
            new MonitorReadBackValue("Vin L12",            0.0d,   0,    false),
            new MonitorReadBackValue("Vin L23",            0.0d,   0,    false),
            new MonitorReadBackValue("Vin L31",            0.0d,   0,    false),
            new MonitorReadBackValue("Freq L12",           0.0d,   0,    false),
            new MonitorReadBackValue("Freq L23",           0.0d,   0,    false),
            new MonitorReadBackValue("Freq L31",           0.0d,   0,    false),
            new MonitorReadBackValue("Tamb",               0.0d,   0,    false),
            new MonitorReadBackValue("Vout",               0.0d,   0,    false),
            new MonitorReadBackValue("Iout",               0.0d,   0,    false),
            new MonitorReadBackValue("Pout",               0.0d,   0,    false),
            new MonitorReadBackValue("Vint",               0.0d,   0,    false),
            new MonitorReadBackValue("Vref",               0.0d,   0,    false),
            new MonitorReadBackValue("Tsec",               0.0d,   0,    false),                       
        };
        #endregion
        #region Constructor      
        /// <summary>
        /// Keeps the control it is given (a new one when null) as both ucDevice and ucDeviceTCP.
        /// </summary>
        public Device_TCP3500_1048S101G(ucDevice_TCP3500_1048S101G ucDev, Byte bDeviceAddress)                               //object construction
        {          
            // DeviceInitialize runs before ucDeviceTCP is assigned, so nothing in it may use the
            // control.
            bDevAddr = bDeviceAddress;

            DeviceInitialize();
            ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_1048S101G();
            this.ucDevice = ucDeviceTCP;   // preset the overlapping member ucDevice of ucDevice_Template        
        }
        // Constructor for ucDevice_TCP3500_1048S101G
        public Device_TCP3500_1048S101G(string sDeviceName, Byte bDevId, Byte bDeviceAddress)                //object construction
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            DeviceInitialize();
            // Passes this instance to the new control, so the control and the device refer to each
            // other.
            this.ucDeviceTCP = new ucDevice_TCP3500_1048S101G(this, sDeviceName, bDevId, bDeviceAddress);   // preset the overlapping member ucDevice of ucDevice_Template    
            this.ucDevice = ucDeviceTCP;
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Must run exactly once per instance. Each call subscribes the tick handlers again, and a
        /// second call would run every handler twice per tick.
        /// </summary>
        public void DeviceInitialize() 
        {            
            //tmrRead
            this.bMultiViewSupported = true;
            this.bRxMsgExecuteThreadEnable = true;
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // This one-second interval is replaced moments later when ulReadInterval = 1000 goes
            // through its setter.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the timer stopped with its handler
            // attached. ReadDeviceData later sets IsEnabled to true to start it.
            tmrRead.Start();
            tmrRead.IsEnabled = false; //do not start timer until user wanna start

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            // The drain timer runs from construction on, so replies are processed even when no
            // read is active.
            tmrExecuteRxedData.IsEnabled = true; 
            // Raises the priority of the thread that owns the timers' dispatcher, not of a
            // separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;
            
            //tmr for search each device address            
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            // SearchBus enables this timer later by setting IsEnabled; until then it stays idle.
            tmrSearch.Start();
            tmrSearch.IsEnabled = false; //do not start timer until user wanna start

            //Device Control
            ulReadInterval = 1000;      //default read interval
                        
            //Chart init
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            //Reseving boudaries for axsis
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // Add to the list of devices connected the own device
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }

        #endregion
        #region Formular (device tab) reaction on user interaction

        /// <summary>
        /// Forwards the tab choice to the control and records the index in the inherited
        /// bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
       
        #endregion
        #region Device function

        /// <summary>
        /// Only the voltage and the save flag vary here. The second argument, which
        /// SetStandByAllConnectedPS fills with its output flag, is fixed to true.
        /// </summary>
        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        /// <summary>
        /// Toggles the output flag first, then sends voltage 0 with the new flag and without
        /// saving, and finally asks this device for its status word so the reply refreshes the
        /// flags.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(0, this.bOutputEnAllConnectedPS, this.bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
        }
        /// <summary>
        /// Toggle-and-write sequence shared by SetInhibit, Set2Phase and SetOVP: flip the local
        /// flag, rebuild the whole control word from all flags, write it to register 22, wait, then
        /// request the status word.
        /// </summary>
        public bool SetStandBy()
        {
            UInt16 uiControlWord = 0;
            this.bStandByEn = !this.bStandByEn;
            uiControlWord = CreateControlWord(false);

            // Register 22 is the control word; ReadAllData reads it and UpdateReadValue decodes it
            // as case 0x16. The final 0x80 argument also appears on the other register writes in
            // this class, while reads pass 0.
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            // This blocks the calling thread. If that is the dispatcher thread owning the timers,
            // no tick runs during the wait, including the 10 ms reply drain.
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
            // Returns the locally toggled flag. When the status reply is processed,
            // UpdateStatusWord overwrites bStandByEn with status bit 6.
            return this.bStandByEn;
        }

        public bool SetInhibit()
        {
            UInt16 uiControlWord = 0;
            // Same sequence as SetStandBy. The toggled flag lands in bit 1 of the control word,
            // and the status reply later resets it from status bit 5.
            this.bInhibitEn = !this.bInhibitEn;
            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
            return this.bInhibitEn;
        }

        public bool Set2Phase()
        {
            UInt16 uiControlWord = 0;
            // Both flags flip together. The control word uses only the request flag, while the
            // status reply later sets b2PhaseEn from status bit 7.
            this.b2PhaseEn = !this.b2PhaseEn;
            this.b2PhaseEnRequest = !this.b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
            return this.b2PhaseEn;
        }

        /// <summary>
        /// Sends the current flags unchanged, with bit 15 set through CreateControlWord(true). It
        /// returns true regardless of how the device responds.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            UInt16 uiControlWord = 0;
            uiControlWord = CreateControlWord(true);

            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
            return true;
        }

        public bool SetOVP()
        {
            UInt16 uiControlWord = 0;
            // OVP goes to bit 4 of the control word. UpdateStatusWord does not touch bOVPEn, so it
            // keeps the toggled value.
            this.bOVPEn = !this.bOVPEn;
            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr);
            return this.bOVPEn;
        }

        /// <summary>
        /// Packs the flags into a 16-bit word. Example: standby on, inhibit off, 2-phase request
        /// off, OVP on gives bit 0 (1) + bit 3 (8) + bit 4 (16) = 0x0019, and with bSave the result
        /// is 0x8019.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);           // Bit 0 of control word
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);           // Bit 1 of control word
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);     // Bit 2 of control word
            // Bit 3 is the inverse of bit 2, so exactly one of the two is set in every word built
            // here.
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest == false) << 3);    // Bit 3 of control word
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);               // Bit 4 of control word
            if (bSave) uiControlWord = (UInt16)(uiControlWord | 0x8000); //only save parameters the most significant bit is 1

            return uiControlWord;
        }

        /// <summary>
        /// Sets the clear flag, re-sends the last known Vref as the output voltage, then drops the
        /// flag, so only that one message carries the clear request.
        /// </summary>
        public bool ClearErrors()
        {
            this.bClearErrorsAllConnectedPS = true;

            if (this.ulReadInterval == 0)          //Read Vout to prevent app overflow but it was causing an error when reading with a real supply. It should work reading Vout without Vout write because Bit 7 will be set to 1
            {
                ReadVout();
                // Handles only the event at the buffer tail, which may be an older reply rather
                // than the Vref reply just requested.
                ExecuteRxedMessages();

                Thread.Sleep(200);         //wait a little and execute possible replies in read thread
            }

            // Convert.ToUInt16 parses the uiVref string that UpdateReadValue stored for register
            // 0x04. A non-numeric string makes it throw before anything is sent.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            this.bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Stores the raw word and refreshes three flags from bits 5, 6 and 7. Example: 0x00A0 sets
        /// bit 5 and bit 7, giving inhibit true, standby false and 2-phase true.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            
            //Update in device view
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);

            return true;
        }

        /// <summary>
        /// Builds four words from eight big-endian bytes, e.g. 0x12, 0x34 becomes 0x1234. baStatus
        /// must hold at least 8 bytes or the indexing throws.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiaDbgStatusWords = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                uiaDbgStatusWords[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
          
            DevReadBackData.uiaDebugStatusWords = uiaDbgStatusWords;
        }

        /// <summary>
        /// Appends one row per byte with address bAddress + i. Replies must therefore arrive in
        /// ascending order for row index and address to stay equal.
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {                  
            for (int i = 0; i < baStatus.Length; i++)
            {
                // Convert.ToChar turns the byte into the character with that code, including
                // non-printable ones, for the ASCII column.
                EepromData.EepromContent.Add(new EepromData
                {
                    sAddress = (bAddress + i).ToString(),
                    sValHex = baStatus[i].ToString("X"),
                    sValAscii = Convert.ToChar((baStatus[i])).ToString(),
                    sValDec = ((baStatus[i])).ToString()
                });
            }
        }

        /// <summary>
        /// Replaces the row whose index equals bAddress. An address at or beyond the current row
        /// count is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar((bVal)).ToString(),
                    sValDec = ((bVal)).ToString()
                };
            }
        }

        /// <summary>
        /// Clears the table first, so a failed import leaves it empty rather than holding the
        /// previous contents.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // Files with more than 256 values are rejected before any row is added.
                if (EepromFile.uiDataCount > Device_TCP3500_1048S101G.DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Convert.ToByte accepts only decimal text from 0 to 255. Any other text
                    // aborts the whole import, empties the table and closes the file.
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
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        /// <summary>
        /// Writes a header, then one line per table row in table order. Any exception while writing
        /// returns false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {            
            EepromFile.sFilePath = sFileName;          
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    int i = 0;
                    EepromFile.WriteHeader();
                    for (i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        // Only line fields 0, 5 and 6 (address, hex and decimal) are filled. The
                        // other fields keep whatever values they already held.
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[i].sValDec;
                        EepromFile.WriteData();
                    }
                    EepromFile.CloseFile();
                    return true;
                }
                catch { return false; }
            }
            else
            {
                return false;
            }
        }

        // Update value from DeviceRxMsgEventsBuf executed by execute message thread
        public void UpdateReadValue(byte bChannel, UInt16 uiValue, byte bDevAddr)
        {
            // Each case stores a reply in up to three places: the monitor array, a display string
            // in DevReadBackData, and a log field. Channels that match no case are ignored.
            // bDevAddr inside this switch is the parameter, taken from the queued event, and it
            // hides the field of the same name.
            switch (bChannel)
            {
                case 0x05:          //Vin L12 = ADC for SYNC PIN 2 Feedback
                    // Monitor index i pairs with log field i + 1 here. For example, Vin L12 is
                    // monitor 0 and log 1, and Tsec is monitor 12 and log 13.
                    saMonitorReadBackValues[0].uiVal = uiValue;              //no conversion needed
                    DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[1].sVal = uiValue.ToString();
                    }
                    break;
                case 0x06:          //Vin L23 = ADC for SYNC PIN 3 Feedback
                    saMonitorReadBackValues[1].uiVal = uiValue;              //no conversion needed
                    DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[2].sVal = uiValue.ToString();
                    }
                    break;
                case 0x07:          //Vin L31 = ADC for SYNC PIN 4 Feedback
                    saMonitorReadBackValues[2].uiVal = uiValue;              //no conversion needed
                    DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[3].sVal = uiValue.ToString();
                    }
                    break;
                case 0x08:          //Freq ADC for SYNC PIN 3 Feedback
                    saMonitorReadBackValues[3].uiVal = uiValue;
                    DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[4].sVal = uiValue.ToString();
                    }
                    break;
                case 0x09:          //Freq ADC for SYNC PIN 4 Feedback
                    saMonitorReadBackValues[4].uiVal = uiValue;
                    DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[5].sVal = uiValue.ToString();
                    }
                    break;
                case 0x0A:          //Freq ADC for SYNC PIN 5 Feedback
                    saMonitorReadBackValues[5].uiVal = uiValue;
                    DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[6].sVal = uiValue.ToString();
                    }
                    break;
                case 0x01:          //Vout
                    // The monitor value uses integer division, while the display and log use
                    // double division. For example, 48123 gives monitor 48 and display "48.123".
                    saMonitorReadBackValues[7].uiVal = (uiValue / 1000);
                    DevReadBackData.uiVout = (uiValue / 1000.0).ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[8].sVal = (uiValue / 1000.0).ToString();
                    }
                    break;
                case 0x02:          //Iout
                    // The same split applies with a divisor of 100: 7350 gives monitor 73 and
                    // display "73.5".
                    saMonitorReadBackValues[8].uiVal = (uiValue / 100);
                    DevReadBackData.uiIout = (uiValue / 100.0).ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[9].sVal = (uiValue / 100.0).ToString();
                    }
                    break;
                case 0x0B:          //Vint
                    saMonitorReadBackValues[10].uiVal = (uiValue / 1000);
                    DevReadBackData.uiVint = (uiValue / 1000.0).ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[11].sVal = (uiValue / 1000.0).ToString();
                    }
                    break;
                case 0x03:          //Pout
                    // Pout is stored unscaled, and the display string is the raw number formatted
                    // as a double.
                    saMonitorReadBackValues[9].uiVal = uiValue;
                    DevReadBackData.uiPout = ((double)uiValue).ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[10].sVal = ((double)uiValue).ToString();
                    }
                    break;
                case 0x20:          //Tamb
                    saMonitorReadBackValues[6].uiVal = uiValue;
                    DevReadBackData.uiTamb = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                    }
                    break;
                case 0x22:          // Tsec
                    saMonitorReadBackValues[12].uiVal = uiValue;
                    DevReadBackData.uiTsec = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                    }
                    break;
                case 0x04:          //Vref
                    saMonitorReadBackValues[11].uiVal = uiValue;
                    DevReadBackData.uiVref = uiValue.ToString();
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                    }
                    break;
                case 0x10:
                    // Error and warning registers and the control word (cases 0x10, 0x11, 0x12,
                    // 0x16) go only to DevReadBackData and log fields 15 to 18. They never enter
                    // the monitor array or the charts.
                    DevReadBackData.uiErrorIndicator1 = uiValue;
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[15].sVal = uiValue.ToString();
                    }
                    break;
                case 0x11:
                    DevReadBackData.uiErrorIndicator2 = uiValue;
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[16].sVal = uiValue.ToString();
                    }
                    break;
                case 0x12:
                    DevReadBackData.uiWarningIndicator = uiValue;
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[17].sVal = uiValue.ToString();
                    }
                    break;
                case 0x16:
                    DevReadBackData.uiControlWord = uiValue;
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.saFileLogValues[18].sVal = uiValue.ToString();
                    }
                    break;
                case 0x15:
                    // Formats the firmware revision from the two nibbles of the low byte and then
                    // the high byte. For example, 0x0312 gives "1.2.3".
                    if (bSearchEnabled == false)        //if not looking for devices on bus it is normally read of firmware revision register
                    {
                        DevReadBackData.sFWrev = ((((uiValue) & 0x00F0) >> 4).ToString() + "." + ((uiValue) & 0x000F).ToString() + "." + (((uiValue) & 0xFF00) >> 8).ToString());
                    }
                    else                                //if looking for devices on bus it is automated reading of firmware revision registers
                    {
                        ucDeviceTCP.UpdateStatusLog("Device Address : " + bDevAddr.ToString() + "         Fw Rev: " + ((((uiValue) & 0x00F0) >> 4).ToString() + "." + ((uiValue) & 0x000F).ToString() + "." + (((uiValue) & 0xFF00) >> 8).ToString()), 1);
                        // During a search, each reply adds the sender's address and raw revision
                        // as an unselected entry. Duplicate replies from one address would add it
                        // twice.
                        DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = uiValue, bSelected = false });
                        bAddressToSearchWithReplyReceived = bDevAddr;
                    }
                    break;
                case 0x1F:          //debug registry depends on debug fw
                    // The raw number is stored as text without scaling.
                    DevReadBackData.sDebug = (uiValue).ToString();
                    break;
                case 0x13:          //set new address in debug firmware
                    if (bDevAddr == (Byte)uiValue)
                    {
                        bDevAddr = (Byte)uiValue;
                    }
                    else
                    {
                        bDevAddr = 0x00;
                    }
                    break;
                //the other registers are just responses to invalid commands or commands to not implemented registers
            }
        }

        // Update Calibration Datafrom DeviceRxMsgEventsBuf executed by execute message thread
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Register indices 17 and above are ignored, so the array is written only at indices 0
            // to 16. The modified array is assigned back through the property.
            if ((byte)bCalibrPointer < 17)
            {
                UInt16[] uiConstants = DevReadBackData.uiaCalibrationConstantsValues;
                uiConstants[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiConstants;
            }
        }


        /// <summary>
        /// Does nothing and returns false unless SerialCom has transmission enabled.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TCP3500_1048S101G.bSerialComEnabled)             //if transmission is enabled
            {
                if (bReadEndless && (ulReadInterval > 0))   //if endless reading is checked and interval is greater than 0
                {
                    // Starts tmrRead, and its ticks keep calling ReadAllData until bReadEndless is
                    // cleared. The log file is opened once here and stays open across ticks.
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)//if logging is enabled create file
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();                         //if plotting to chart is enabled activate measure function
                    // Reads once right away, so the first values do not wait a full interval.
                    ReadAllData();
                }
                else //one time read
                {
                    // One-shot path: the file is opened and closed around a single ReadAllData.
                    // The line logged is built from values received before this call, because the
                    // new replies are processed later.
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
            return false;
        }

        public void ReadDeviceDataStop()
        {
            // Zero goes through the ulReadInterval setter and also zeroes tmrRead's interval. The
            // timer turns itself off on its next tick once it sees bReadEndless false.
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
            {
                LogToFile.CloseFile();
            }
        }
        //Function to read all relevant adresses from device
        public void ReadAllData()
        {
            //update chart axes in GUI 
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            // Chart axes are redrawn from the time base and maximum left by the previous
            // UpdateChart call.
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            // Plotting and logging run before the new requests go out, so they use values decoded
            // from earlier replies. On the first call these are the initial zeros.
            UpdateChart();
            LogDataToFile();

            //Read Channel ADC Inputs
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 5, 0, 0);//Vin L12 
            // Channel numbers here are decimal, and UpdateReadValue matches them in hex; for
            // example, 16 is case 0x10 and 32 is case 0x20. Replies are handled later, one per
            // drain tick, so none of the values are ready when this method returns.
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 6, 0, 0);//Vin L23 
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 7, 0, 0);//Vin L31 
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 8, 0, 0);//Freq L12 
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 9, 0, 0);//Freq L23 
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 10, 0, 0);//Freq L31 
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 1, 0, 0);//Vout
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 2, 0, 0);//Iout
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 3, 0, 0);//Pout
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);//Vref DAC          
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 11, 0, 0); //Vint
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 16, 0, 0);//error indicators
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 17, 0, 0);
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 32, 0, 0);//Tamb
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 34, 0, 0);//Tsec
            
            //last error indicators soft alarm
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 18, 0, 0);//warning indicators
            //Control word
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, 0, 0);//Control word
            // Register 31 is case 0x1F in UpdateReadValue, which stores its raw value in sDebug.
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 31, 0, 0);//debug DoFloat registers

            //Read Status Word
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(bDevAddr);

        }

        //Read Vref, used to ClearErrors
        public string ReadVout()
        {
            // Requests register 4, then waits 200 ms and returns whatever uiVref holds. That is
            // the new value only if the reply was decoded during the wait.
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);//Vref DAC  
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        //Append one line of log file
        public void LogDataToFile()
        {
            // Column 0 gets the timestamp and columns 1 to 13 the monitor values. This fills
            // saLogFileData, which is separate from the saFileLogValues fields that
            // UpdateReadValue sets.
            if (bEnableLogToFile == true)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < this.saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch { }
                // The line is written even when copying the values threw partway, so it may hold a
                // mix of new and older entries.
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Enabling creates a fresh log object for the given path and extension. Disabling closes
        /// it and drops the reference, so logging can resume only through another EnableLog(true).
        /// </summary>
        public void EnableLog(bool bEnable, String path, String extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_1048S101G(path, extension);
                // If the file is not found, nothing is written and bEnableLogToFile keeps its
                // previous value.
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

        //Function to read firmware revision from device
        public void ReadFWrevision()
        {
            // Enables transmission first so the request can go out. sFWrev stays empty until a
            // register 0x15 reply is formatted into it.
            SerialCom_TCP3500_1048S101G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 21, 0, 0);  //Firmware revision
        }
        
        //new address to serial communication
        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the address this object sends to; nothing is sent to the device.
            bDevAddr = bAddress;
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
            // Packs the bit number as word index in the high byte and bit position in the low
            // byte. For example, bit 21 gives (1 << 8) | 5 = 0x0105.
            SerialCom_TCP3500_1048S101G.TxMsg_GetStatusWord(this.bDevAddr, (UInt16)((bBit / 16) << 8 | (bBit % 16)));  //calculation abit 16 bits wait 16x 
        }
        public void ResetAddress()
        {
            // Sent to bus address 0 rather than to bDevAddr, with the reset key as data.
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(0, 20, Device_TCP3500_1048S101G.DEV_ADDRESS_RESET_KEY, 0x80);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes before the request goes out, and only the low byte is
            // kept, so 300 becomes 44. The request itself goes to address 0 with the new address
            // as data.
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(0, 19, (UInt16)bDevAddr, 0x80);
        }
        public void ReadEeprom()
        {
            // Reads pass an empty array; the data comes back in replies that AddEepromData
            // appends.
            byte[] baStatus = new byte[0];
            EepromData.EepromContent.Clear();
                for (int i = 0; i < 8; i++)
                {
                    // Requests eight blocks starting at 0, 32, …, 224, with a count of 16 each,
                    // waiting 100 ms between requests. The table fills in reply order as the drain
                    // timer handles the replies.
                    SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, ((byte)(i * 32)), 16, baStatus, bCustomerOnly);
                    Thread.Sleep(100);
                }
        }
        /// <summary>
        /// Sends the table in blocks of 16 rows and returns false only when the table is empty.
        /// Rows past the last full block are not sent, so 40 rows send 2 blocks (32 rows).
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baStatus = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromDataCpy = new Eeprom();
                EepromDataCpy.EepromContent = EepromData.EepromContent;

                for (int j = 0; j < EepromDataCpy.EepromContent.Count / 16; j++)
                {
                    for (int i = 0; i < baStatus.Length; i++)
                    {
                        // sValDec is parsed as decimal. Text that is not a number from 0 to 255
                        // throws, and blocks already sent stay written.
                        baStatus[i] = Convert.ToByte(EepromDataCpy.EepromContent[i + (16 *j)].sValDec);
                    }

                    // When bCustomerOnly is set, the request flag is true whatever the caller
                    // passes. Otherwise the caller's bDebugCustomerOnly decides.
                    if (bCustomerOnly == true)
                    {
                        SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)(16 * j), (UInt16)(baStatus.Length / 2), baStatus, bCustomerOnly);
                    }
                    else
                    {
                        // Each block is written at start address 16 × j with a count of
                        // baStatus.Length / 2 = 8, and 16 × j stays within a byte for up to 16
                        // blocks.
                        SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)(16 * j), (UInt16)(baStatus.Length / 2), baStatus, bDebugCustomerOnly);
                    }
                    Thread.Sleep(100);
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Sends eight blocks of 32 bytes set to 0xFF, starting at 0, 32, …, 224, with a count of
        /// 16 per block and 100 ms between blocks.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baStatus = new byte[32];

            for (int i = 0; i < baStatus.Length; i++)
            {
                baStatus[i] = 0xFF;
            }
            for (int j = 0; j < 8; j++)
            {
                SerialCom_TCP3500_1048S101G.TxMsg_GetEepromData(bDevAddr, (byte)(32 * j), (UInt16)(baStatus.Length / 2), baStatus, bCustomerOnly);
                Thread.Sleep(100);
            }
        }

        public void ChartLogInit()
        {

        }

        // executive part of "Chart Apply" in DeviceViewSettings                            
        // uiChartIdx = chart index, iSeriesSourceValIdx = monitor reed back values serie = readback channel, bSeriesEnabled=true
        public void SetChartSeriesSource(UInt16 uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {            
                // uiChartIdx is 1-based, so valid values are 1 to 3, and 0 throws. The chart
                // restarts from time 0 and maximum 0.
                saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
                // Also removes the (-1, -1) starting point added in DeviceInitialize.
                saChartSeries[uiChartIdx - 1].series.Clear();
                saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
                saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
                saChartSeries[uiChartIdx - 1].uiMaxValue = 0;        
        }

        // executive part of readbacks chart update
        // Update monitor channels read back charts                          
        public void UpdateChart()
        {
            // Converts the read interval to seconds for the x axis, so 1000 ms gives 1.0.
            double uiTickInMs = ulReadInterval / 1000d;
            // Forces a full garbage collection on every call, which means once per read round.
            GC.Collect();

            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += uiTickInMs;
                // Appends the point (time, current monitor value). iSeriesSourceValIdx indexes
                // saMonitorReadBackValues and is cast to byte before use.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)(saChartSeries[0].iSeriesSourceValIdx)].uiVal));
                // Drops the oldest point once the series reaches uiSeriesLength. While that length
                // is still 0 from construction, each new point is removed again, so
                // SetSeriesLength must run before a chart keeps any data.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)(saChartSeries[0].iSeriesSourceValIdx)].uiVal)
                {
                    // The maximum only rises, to the value plus 1, truncated to UInt16. For
                    // example, 48 over a maximum of 0 gives 49; the maximum resets only in
                    // SetChartSeriesSource.
                    saChartSeries[0].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)(saChartSeries[0].iSeriesSourceValIdx)].uiVal + 1);
                }
            }

            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += uiTickInMs;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)(saChartSeries[1].iSeriesSourceValIdx)].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)(saChartSeries[1].iSeriesSourceValIdx)].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)(saChartSeries[1].iSeriesSourceValIdx)].uiVal + 1);
                }
            }

            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += uiTickInMs;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)(saChartSeries[2].iSeriesSourceValIdx)].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)(saChartSeries[2].iSeriesSourceValIdx)].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)(saChartSeries[2].iSeriesSourceValIdx)].uiVal + 1);
                }
            }
        }
        
        //samples in x (ms) long
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            // Length is points per range plus 10 %, in integer steps. For example, range 60 at
            // 1000 ms gives 60000 / 1000 = 60, then 60 × 110 / 100 = 66; with a 0 interval the old
            // length stays.
            if (ulReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)((uiChartRange * 1000) / (ulReadInterval) * 110 / 100);
            }
            UInt16 uiLenght = Convert.ToUInt16(saChartSeries[uiChartIdx - 1].series.Count);
            // Trims the oldest points down to the new length. If the series is already shorter,
            // the difference is negative and nothing is removed.
            for (int i = 0; i < (uiLenght - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }
        //read all calibration consts
        public void ReadCalibrationConsts()
        {

        }
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Only the low byte of the pointer is sent, so 256 would go out as register 0.
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);
        }
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer,UInt16 uiData)
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);

        }
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, 255, 0 , 0x80);    //calReg 255 = write to EEPROM
        }
        public void ReadAllCalibrationData()
        {
            //Read all calibration registers  0 - 16;
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                // Sends one read per element of the calibration array. UpdateCalibrationData
                // stores the replies, keeping only indices below 17.
                SerialCom_TCP3500_1048S101G.TxMsg_GetCalibrationData(bDevAddr, (byte)i, 0 , 0);
            }
        }

        //Timer for endless Reading Measurment Values from Device
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // IsEnabled follows bReadEndless, so clearing that flag stops the timer on its next
            // tick without a final read.
            tmrRead.IsEnabled = bReadEndless; //stop timer if endless Reading is aborted (check box)
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        public void Read(UInt16 uiVoltage)
        {
            // ulRun is cleared in the first pass, so the loop body runs once per call.
            UInt32 ulRun = 1;
   
            do
            {
                // Switches between 1024 and 200: a current value of 1024 sends 200, and any other
                // value sends 1024. The new value is not stored back anywhere.
                if (uiVoltage == 1024)// == 24V
                {
                    uiVoltage = 200; //12.5V
                }
                else
                {
                    uiVoltage = 1024;//24.0V
                }
                SerialCom_TCP3500_1048S101G.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                ulRun = 0;

            } while (ulRun == 1);
        }

        /// <summary>
        /// Ring buffer of DEV_RX_BUF_SIZE (20) slots. At most 19 events can wait unexecuted; a
        /// 20th is dropped. baData is stored as the reference passed in.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
             // One slot always stays unused so that full and empty can be told apart. For example,
             // with tail 0 the buffer is full when head reaches 19.
             if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                 return;
             saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
             saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
             saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
             // The new head is published only after the slot is filled, so the reader never sees a
             // half-written slot at the old head.
             bDeviceRxMsgEventsBufHead++;
             if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
             {
                 bDeviceRxMsgEventsBufHead = 0;
             }
        }
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {     
            // Once bRxMsgExecuteThreadEnable is false, the timer stops itself, and nothing in this
            // class restarts it.
            if (bRxMsgExecuteThreadEnable==true)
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
            // Stops both the reply drain and endless reading; the search timer is left as it is.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        public void ExecuteRxedMessages()
        {
            byte bCalRegIndex = 0;
            UInt16 uiVal = 0;
            UInt16 uiStatus;

            // Handles at most one event per call, which at the 10 ms tick is up to about 100
            // replies per second.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                switch (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                {
                    // The decoder returns the four debug words and puts the main status word into
                    // uiStatus.
                    case (int)(eRxMsgEvents.eEvtSendStatusWord):
                        UpdateDebugStatusWords(SerialCom_TCP3500_1048S101G.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus));
                        UpdateStatusWord(uiStatus);
                        break;
                    case (int)(eRxMsgEvents.eEvtSendChannelVal):   // watch out index 4 is subfunction                
                        // uiStatus goes to the status flags and to log field 14. bCalRegIndex is
                        // the register number that UpdateReadValue switches on.
                        uiVal = SerialCom_TCP3500_1048S101G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalRegIndex);
                        UpdateStatusWord(uiStatus);
                        if (bEnableLogToFile == true)
                        {
                            LogToFile.saFileLogValues[14].sVal = uiStatus.ToString();
                        }
                        // Passes the stored sender address so search replies record the device
                        // that actually answered.
                        UpdateReadValue(bCalRegIndex, uiVal, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress);
                        break;
                    case (int)(eRxMsgEvents.eEvtBldReply):
                    
                        // In single-device mode the reply is dropped when Bootloader is null. In
                        // broadcast mode it goes to BootloaderBroadcast with the sender's address.
                        if (Bootloader!=null ||BootloaderBroadcast!=null) /*check instantiate Bootloader without FlashMemo */
                        {
                            if (!bBroadCastEnabled)
                            {
                                if (Bootloader != null)
                                {
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            else
                            {
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                        }
                        break;
                    case (int)(eRxMsgEvents.eEvtSendEepromData):
                        byte[] baData;
                        byte bPage;
                        // bPage from the reply becomes the start address for the appended rows in
                        // AddEepromData.
                        baData = SerialCom_TCP3500_1048S101G.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bPage);
                        AddEepromData(baData, bPage);
                        UpdateStatusWord(uiStatus);
                        break;
                    case (int)(eRxMsgEvents.eEvtSendCalibrationData):   // watch out index 4 is subfunction
                        
                        // The calibration value is stored at the register index decoded from the
                        // reply, then the status flags are refreshed.
                        uiVal = SerialCom_TCP3500_1048S101G.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bCalRegIndex);
                        UpdateCalibrationData(uiVal, bCalRegIndex);
                        UpdateStatusWord(uiStatus);
                        break;

                }

                // The tail advances for every event, including IDs that no case handles, so an
                // unknown event cannot block the queue.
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

        public override void StopCommunication()
        {
            // Endless reading is stopped first, and the control is told to re-enable its read
            // controls, before the link goes down.
            if (bReadEndless)// Stop endless reading before stop communication
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP3500_1048S101G.EnableSerialCom(false);
            // Pending transmissions are discarded, so requests queued before this call are not
            // sent later.
            SerialCom_TCP3500_1048S101G.ResetTxBuffer();
            SerialCom_TCP3500_1048S101G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S101G.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Unlike StopCommunication, this leaves the TX buffer as it is and does not stop
            // endless reading. Errors while closing the log are swallowed.
            SerialCom_TCP3500_1048S101G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S101G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S101G.bWriteThreadEnable = false;
            try
            { 
                if (bEnableLogToFile == true)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }              
            
        }

        public override void EnableCommunication()
        {
            // SerialCom is enabled before the inherited enable logic runs.
            SerialCom_TCP3500_1048S101G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        public void SearchBus()
        {
            // Has no effect while a search is running. Otherwise it takes over the bus from all
            // devices and starts probing from address 0.
            if (bSearchEnabled == false)
            {
                // Stops every device's communication, then waits 500 ms before re-enabling it for
                // this device only.
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);

                EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;

                bAddressToSearch = 0;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :",1);

                // Clears the list, including this device's own entry; only devices that reply
                // during the search are listed again.
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // A request goes out only on ticks where SerialCom's bRxEnable is false, so probing
            // advances no faster than that flag allows.
            if (bSearchEnabled==true && SerialCom_TCP3500_1048S101G.bRxEnable == false)
            {
                if (bAddressToSearch < 128)
                {
                    // Asks the address for register 21, the firmware revision. UpdateReadValue
                    // turns each reply into a list entry while bSearchEnabled is true.
                    SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bAddressToSearch, 21, 0, 0);  //Firmware revision
                    bAddressToSearch++;
                    // Progress uses the next address. After address 0 it shows 1 × 100 / 127 = 0
                    // %, and after address 127 it shows 128 × 100 / 127 = 100 %.
                    ucDeviceTCP.UpdateProgressBar((UInt16)(bAddressToSearch * 100 / 127));

                }
                else if (bAddressToSearch < 150)
                {
                    // Counts ticks from 128 to 150 without sending, giving late replies about 22
                    // more ticks to arrive.
                    bAddressToSearch++;
                }
                else // waiting for remaining replies
                {
                    // While replies are still expected the timer keeps ticking and the search
                    // ends on a later tick.
                    if (SerialCom_TCP3500_1048S101G.NoMoreMessagesExpected() == false)
                    {
                        return;
                    }
                    // From here on, late firmware-revision replies update sFWrev instead of adding
                    // list entries.
                    bSearchEnabled = false;

                    tmrSearch.IsEnabled = false;  //stop timer if search is finished
                    ucDeviceTCP.UpdateStatusLog("", 1);
                    ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);    
                    ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                }              
            }
        }

        /// <summary>
        /// bControlWordBits must hold at least 16 entries, one per bit. The word is written to
        /// register 22 of every listed device, or only of bDevAddr.
        /// </summary>
        public void CreteControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            //CreteControlWordForAllDevices      new control word
            UInt16 uiControlWord = 0;

            for (int i = 0; i < 16; i++)
            {
                // Entry i sets bit i. For example, entries 0 and 3 true with the rest false give
                // 0x0009.
                uiControlWord = (UInt16)(uiControlWord | Convert.ToUInt16(bControlWordBits[i]) << i);           // Bit i of control word
            }

            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);

            if (bSetToAllDevices == true)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    // Addresses come from the list as strings and are parsed back to bytes. An
                    // entry that does not parse throws and stops the remaining writes.
                    SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(System.Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), 22, uiControlWord, 0x80);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_TCP3500_1048S101G.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            }

            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Shares DevicesConnectedList with the bus search, so a later search replaces these
            // manual entries.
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

        public void RunUpload() /* operation during Run Upload  */
        {
            // Stops communication on every managed device and clears the shared TX buffer after
            // each one before this device enables communication again.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048S101G.ResetTxBuffer();
            }
            // Broadcast mode is set before the branch below, so the upload goes through
            // BootloaderBroadcast.
            bBroadCastEnabled = true;
            
            EnableCommunication();

            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(this.bDevAddr);
            }
            else
            {
                //create list of addresses
                Byte[] bAddresses = new Byte[DevReadBackData.DevicesConnectedList.Count];
                // Addresses are sent in list order, parsed from their strings.
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    bAddresses[i] = System.Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(bAddresses);
            }
            
        }
        /// <summary>
        /// Communication stops before the loader is told to break. The broadcast flag is reset only
        /// when a single-device Bootloader exists, so the flag never selects a missing one.
        /// </summary>
        public void BreakUpload() /* operation during Break Upload  */
        {          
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
            if (Bootloader != null)
                bBroadCastEnabled = false;            
        }

        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            // Goes through the ulReadInterval setter, so tmrRead is retimed. An interval of 0 also
            // ends endless reading.
            this.ulReadInterval = ulSetReadInterval;
            if (this.ulReadInterval == 0)
            {
                this.bReadEndless = false;
            }
        }

        #endregion


    }
}
