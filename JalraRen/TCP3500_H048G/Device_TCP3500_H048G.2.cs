/*
 * Drives one power-supply unit over a shared serial link. Public methods build request frames and
 * pass them to the static SerialCom_TCP3500_H048G sender. Replies enter through AddRxedEvent into
 * a 20-slot ring buffer, and ExecuteRxedMessages drains one entry per call. Each entry is decoded
 * by its channel code into saMonitorReadBackValues, DevReadBackData, the log columns and the
 * EEPROM and calibration tables. Three DispatcherTimers pace the work: tmrExecuteRxedData drains
 * replies every 10 ms, tmrRead repeats ReadAllData while bReadEndless holds, and tmrSearch walks
 * the bus addresses. The control-word setters toggle a flag, rebuild the word, write it, sleep and
 * then request it back, so the reply refreshes the stored word.
 */
using System;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using System.Linq;

using System.Collections.ObjectModel;
using System.Threading;
using System.Collections.Generic;

namespace JalraRen.TCP3500_H048G
{
	/// <summary>
	/// Fields such as bDevAddr, ucDevice, sDevName, bLastSelectedTab, bMultiViewSupported and
	/// bRxMsgExecuteThreadEnable are used here but not declared in this class, so they come from
	/// Device_Template.
	/// </summary>
	public class Device_TCP3500_H048G : Device_Template
    {
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Both rings have 20 slots. AddRxedEvent always keeps one slot empty to tell "full" from
        /// "empty", so at most 19 received events can wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;   
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ImportEepromTable rejects a file with more than 256 entries. ReadEeprom divides this
        /// value by 32 and so issues 8 block requests.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Static, so one array is shared by every instance of this class.
        /// </summary>
        public static Protocol_TCP3500_H048G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_H048G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Ring storage filled by AddRxedEvent at bDeviceRxMsgEventsBufHead and consumed by
        /// ExecuteRxedMessages at bDeviceRxMsgEventsBufTail.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Named values for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Assigned from outside the class. ExecuteRxedMessages hands eNoReply frames to this
        /// object when bBroadCastEnabled is false and to BootloaderBroadcast when it is true.
        /// RunUpload and BreakUpload call them directly, so the instance that matches the current
        /// mode must be set before an upload starts.
        /// </summary>
        public Bootloader_TCP3500_H048G Bootloader;
        public Bootloader_TCP3500_H048G_Broadcast BootloaderBroadcast;
        public Thread RxMsgExecuteThread;
        
    /// <summary>
    /// EnableLog(true) replaces this object and EnableLog(false) sets it to null. Every use of it
    /// must therefore stay behind a bEnableLogToFile check.
    /// </summary>
    public LogFile_TCP3500_H048G LogToFile = new LogFile_TCP3500_H048G();
    /// <summary>
    /// Used as the file reader and writer by ImportEepromTable and ExportEepromTable. Its sFilePath
    /// is set just before each OpenFile.
    /// </summary>
    public EepromFile_TCP3500_H048G EepromFile = new EepromFile_TCP3500_H048G();

    /// <summary>
    /// The base ucDevice cast once to the concrete panel type, so the chart, status-log and
    /// progress calls below need no cast.
    /// </summary>
    private ucDevice_TCP3500_H048G ucDeviceTCP;
                
        #region Manage public properties of this device
        //*******************************************************************
        //*******************************************************************
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
		
        /// <summary>
        /// Zero means "read once": ReadDeviceData then does a single pass, SetMonitorReadInterval
        /// clears bReadEndless, and SetSeriesLength keeps its previous length.
        /// </summary>
        public UInt32 ulReadInterval
        {
            get { return _ulReadInterval; }
            set 
            { 
                _ulReadInterval = value;
                // The timer is retimed on every set, so tmrRead always follows the current
                // interval. A value of 0 gives a zero-length interval.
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
		
		/// <summary>
		/// SetStandBy toggles this flag, and UpdateStatusWord overwrites it from bit 6 of every
		/// status reply. It therefore ends up showing what the device last reported.
		/// </summary>
		public bool bStandByEn
        {
            get { return _bStandByEn; }
            set 
            { 
				_bStandByEn = value;
            }
        }
        
		/// <summary>
		/// SetInhibit toggles this flag, and UpdateStatusWord overwrites it from bit 5 of each
		/// status reply.
		/// </summary>
		public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set 
            { 
				_bInhibitEn = value;
            }
        }
        
		/// <summary>
		/// Refreshed from bit 7 of each status reply. CreateControlWord does not read this flag; it
		/// encodes b2PhaseEnRequest.
		/// </summary>
		public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set 
            { 
				_b2PhaseEn = value;

            }
        }


	/// <summary>
	/// This is the only flag that feeds bits 2 and 3 of the control word. Only Set2Phase changes
	/// it, and status replies never refresh it, so it can drift apart from b2PhaseEn.
	/// </summary>
	public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set 
            { 
				_b2PhaseEnRequest = value;

            }
        }
		
		/// <summary>
		/// Sets bit 4 of the control word. Only SetOVP toggles it.
		/// </summary>
		public bool bOVPEn
        {
            get { return _bOVPEn; }
            set 
            { 
				_bOVPEn = value;
            }
        }
		
		/// <summary>
		/// Starts true. SetStandByAllConnectedPS flips it and sends it as the output-enable
		/// argument of a zero-voltage frame.
		/// </summary>
		public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
		 
		/// <summary>
		/// ClearErrors sets this true only around its SetOutputVoltage call, so the clear-errors
		/// flag goes out in that one frame. SetOutputVoltage, SetOutputVoltageGlobal,
		/// SetStandByAllConnectedPS and Read all pass its current value.
		/// </summary>
		public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
           set { _bClearErrorsAllConnectedPS = value; }
        }
		 
        /// <summary>
        /// Gates every log write and log close in this class. ExecuteRxedMessages also checks it
        /// before filling saFileLogValues.
        /// </summary>
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        /// <summary>
        /// Selects the EEPROM area for ReadEeprom and ClearEeprom. When it is true, WriteEeprom
        /// uses it in place of its own argument.
        /// </summary>
        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }

        /// <summary>
        /// RunUpload sets this true and BreakUpload sets it back to false. It decides which
        /// bootloader object receives eNoReply frames and upload commands.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// While true, firmware-revision replies are added to the connected-device list and the
        /// status log instead of setting sFWrev.
        /// </summary>
        public bool bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set { _bSearchEnabled = value; }
        }
        //*******************************************************************
        //*******************************************************************
        #endregion

        #region Backing fields for properties
        //*******************************************************************
        //*******************************************************************
        private bool _bCustomerOnly = false;

        /// <summary>
        /// Backing fields. Most start false; _bLockThread and _bOutputEnAllConnectedPS start true.
        /// </summary>
        private bool 	_bReadEndless = false;    
        private bool    _bLockThread = true;
        /// <summary>
        /// Starts at 0, but DeviceInitialize sets the property to 1000 during construction.
        /// </summary>
        private UInt32  _ulReadInterval = 0;
        private bool    _bStandByEn = false;
        private bool    _bInhibitEn = false;
        private bool    _b2PhaseEn = false;
        private bool    _b2PhaseEnRequest = false;
		private bool 	_bOutputEnAllConnectedPS = true;
		private bool 	_bClearErrorsAllConnectedPS = false;
		private bool    _bOVPEn = false;
        public bool     _bEnableLogToFile = false;
        private bool    _bBroadCastEnabled = false;
        private bool    _bSearchEnabled = false;
        /// <summary>
        /// Scan cursor for tmrSearch_Tick. Values 1 to 127 are polled, 128 to 149 are counted-out
        /// wait ticks, and 150 ends the scan once no replies are pending.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;
        //*******************************************************************
        //*******************************************************************
        #endregion

        #region Add additional data here
        //*******************************************************************
        //*******************************************************************
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Head is the next slot to write and tail is the next slot to read. Equal indices mean the
        /// ring is empty; head one slot behind tail, modulo 20, means it is full.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Returned through GetReadIntervals. Apart from "once" and "custom", each entry is a
        /// number of milliseconds written as text.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        /// <summary>
        /// Eight entries in an order different from eReadbackValueIdx; for example, index 3 is
        /// "Vout" here but eFreqL12 there. An index into this list cannot be used directly as a
        /// monitor index.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }
        public string[] GetChartReadValues { get { return sChartReadValues; } }

        /// <summary>
        /// All three are DispatcherTimers, so their Tick handlers run on the dispatcher thread that
        /// created them. Any Thread.Sleep on that thread delays them.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();

        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Passed unchanged to TxMsg_SetOutputVoltage by SetOutputVoltage, SetStandByAllConnectedPS
        /// and Read.
        /// </summary>
        public bool bEnable2ndCOM = false;

        /// <summary>
        /// Toggled by EnableCalibrationMode and cleared without sending anything by
        /// DisableCalibrationMode.
        /// </summary>
        public bool bCalibrationModeEnabled = false;

        /// <summary>
        /// Three chart slots. The chart numbers 1 to 3 used by SetChartSeriesSource and
        /// SetSeriesLength map to array indices 0 to 2.
        /// </summary>
        public ChartSeries[] saChartSeries = { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) };

         //--------- Device read back data instance ---------------
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// EepromContent is filled in reply order by AddEepromData. UpdateEepromData and
        /// WriteEeprom treat the list index as the EEPROM address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        //---------------------------------------------------------

        //Monitor reads but usualy only Voltage Vout and Current Iout are relevant (usualy for update perpose Vout and Vref) Tamb and Status are usualy readed manually.
        public MonitorReadBackValue[] saMonitorReadBackValues = {new MonitorReadBackValue("Vin L12", 0, 0, false)                     
                                                                 , new MonitorReadBackValue("Vin L23", 0, 0, false)
																 , new MonitorReadBackValue("Vin L31", 0, 0, false)
																 , new MonitorReadBackValue("Freq L12", 0, 0, false)
																 , new MonitorReadBackValue("Freq L23", 0, 0, false)
																 , new MonitorReadBackValue("Freq L31", 0, 0, false)
																 , new MonitorReadBackValue("Tamb", 0, 0, false)
                                                                 , new MonitorReadBackValue("Vout", 0, 0, false)
																 , new MonitorReadBackValue("Iout", 0, 0, false)
																 , new MonitorReadBackValue("Pout", 0, 0, false)
																 , new MonitorReadBackValue("Vint", 0, 0, false)
																 , new MonitorReadBackValue("Vref", 0, 0, false)
                                                                 , new MonitorReadBackValue("Tsec", 0, 0, false)
                                                                };
        /// <summary>
        /// Indices into saMonitorReadBackValues. That array's entries must stay in this order, and
        /// LogDataToFile writes them to log columns 1 to 13 in the same order.
        /// </summary>
        public enum eReadbackValueIdx { eVinL12 = 0, eVinL23, eVinL31, eFreqL12, eFreqL23, eFreqL31, eTamb, eVout, eIout, ePout, eVint, eVref, eTsec };

        /// <summary>
        /// This is a struct, so every change is made through saChartSeries[i].field. Copying an
        /// element into a local and editing the local would leave the array unchanged.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues. UpdateChart feeds the series only when this is
            /// non-negative and bSeriesEnabled is true.
            /// </summary>
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Elapsed time in seconds, kept as a double. UpdateChart adds the read interval in
            /// seconds to it on each pass.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling: the integer part of the largest sample seen, plus 1. It only ever
            /// grows until SetChartSeriesSource resets it.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Maximum number of points kept. It stays 0 until SetSeriesLength runs, and with 0
            /// every point UpdateChart adds is removed again at once.
            /// </summary>
            public ushort uiSeriesLength;
          
            /// <summary>
            /// The ushort time base is widened to the double field. The maximum and the length
            /// always start at 0.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;//same index as MonitorReadBackValue it is source of data
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        public struct MonitorReadBackValue
        {
            public string sValName;
            /// <summary>
            /// For Vout and Iout this holds the value divided by the channel's uiUnit. For every
            /// other channel it holds the raw received word.
            /// </summary>
            public double uiVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;//char 0 means not in use at the moment
                bShowInChart = _bShowInChart;
            }
        }

        
        /// <summary>
        /// Event IDs stored in sRxMsgEvent.bEventID. ExecuteRxedMessages dispatches on the channel
        /// code in baData[6], not on this ID.
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,    // 0
            eEvtSendChannelVal,   // 1
            eEvtSendStatusWord,   // 2
            eEvtBldWrite,       // 3
            eEvtBldReply,       // 4
            eEvtSendEepromData,   // 5
            eEvtSendCalibrationData,//6                                            
            eEvtRxMsgEventCount
        };

        /// <summary>
        /// One queued reply. baData is stored by reference, so the caller must not reuse that array
        /// after queuing it.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            /// <summary>
            /// Byte 6 holds the channel code used for dispatch. The firmware-revision case also
            /// reads byte 7.
            /// </summary>
            public byte[] baData;
        };
        //*******************************************************************
        //*******************************************************************
        #endregion
        
        #region class constructor/destructor
        //*******************************************************************
        //*******************************************************************
        public Device_TCP3500_H048G(ucDevice_TCP3500_H048G ucDev, byte bDeviceAddress)
        {
            // The address is set before DeviceInitialize because initialization adds a
            // connected-list entry built from bDevAddr.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            // With no panel given, a default panel is created so that ucDeviceTCP is never null
            // after construction.
            ucDevice = ucDev ?? new ucDevice_TCP3500_H048G();
            ucDeviceTCP = (ucDevice_TCP3500_H048G)ucDevice;
        }

        public Device_TCP3500_H048G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
			sDevName = sDeviceName;
            DeviceInitialize();
            // The panel is built after DeviceInitialize and receives this device, so it sees the
            // timers and the data objects already set up.
            ucDevice = new ucDevice_TCP3500_H048G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP3500_H048G)ucDevice;
        }
        
        //*******************************************************************
        //*******************************************************************
        #endregion        

        #region Methods

        public void DeviceInitialize()
        {
            // Marks this device for multi-view display in the base class.
            bMultiViewSupported = true;
            // Must be true, or the first tmrExecuteRxedData tick stops that timer instead of
            // draining replies.
            bRxMsgExecuteThreadEnable = true;

            //Timer initialization
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // This one-second default is replaced moments later when ulReadInterval is set to
            // 1000.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start sets IsEnabled to true, and setting it false stops the timer again. tmrRead is
            // therefore wired but idle until ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick+=new EventHandler(tmrExecuteRxedData_Tick);
            // The reply drain runs every 10 ms and handles one ring entry per tick, so about 100
            // replies per second at most.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // This raises the priority of the thread that owns the timer's dispatcher, which is
            // the creating thread, not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Wired up but left stopped; SearchBus enables it.
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false; 
            
            // Set through the property so tmrRead.Interval also becomes 1000 ms.
            ulReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // Each series starts with a placeholder point at (-1, -1). SetChartSeriesSource
            // removes it when it clears the series.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
            
            //Adding current device to connected list   
            DevReadBackData.DevicesConnectedList.Add(
            new ConnectedDevice()
            {
                sAddress = bDevAddr.ToString(),
                uiFwRevision = 0,
                bSelected = true
            });
        }        
		
		/// <summary>
		/// The chosen tab is also recorded in bLastSelectedTab.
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
        /// Accepts 9500 to 50500 inclusive. For example, 48000 is sent with output enable true and
        /// returns true, while 51000 sends nothing and returns false.
        /// </summary>
        public bool SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            if (((uiVoltage >= 9500) && (uiVoltage <=50500))) 
            {
                SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// Goes to address 0xff without the range check SetOutputVoltage applies, and without
        /// bEnable2ndCOM.
        /// </summary>
        public void SetOutputVoltageGlobal(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltageGlobal(0xff, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        /// <summary>
        /// The flag is flipped before sending, so the frame carries the new state. The follow-up
        /// status request lets the reply refresh the flags through UpdateStatusWord.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlStatus, 0);
        }
        
        /// <summary>
        /// Toggles standby, writes the whole control word big-endian, then requests it back. For a
        /// word of 0x0009 the bytes are [0x00, 0x09]. The 100 ms sleep blocks the calling thread.
        /// The return value is the toggled local flag, not a state confirmed by the device.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baValue = new byte[2];
            UInt16 ulControlWord = 0;

            bStandByEn = !bStandByEn;
            
            ulControlWord = CreateControlWord(false);
            baValue[0] = (byte)(ulControlWord>>8);
            baValue[1] = (byte)(ulControlWord&0xff);
            
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, ulControlWord);
            
            return bStandByEn;
        }
                
        /// <summary>
        /// Same write, wait and read-back sequence as SetStandBy, applied to the inhibit flag (bit
        /// 1).
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baValue = new byte[2];
            UInt16 ulControlWord = 0;

            bInhibitEn = !bInhibitEn;
            
            ulControlWord = CreateControlWord(false);
            baValue[0] = (byte)(ulControlWord>>8);
            baValue[1] = (byte)(ulControlWord&0xff);
            
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baValue, 1);            
            Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, ulControlWord);
            
            return bInhibitEn;
        }
                
        /// <summary>
        /// Both 2-phase flags are flipped together. Only b2PhaseEnRequest reaches the word, and a
        /// later status reply may overwrite b2PhaseEn through bit 7.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baValue = new byte[2];
            UInt16 ulControlWord = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            
            ulControlWord = CreateControlWord(false);
            baValue[0] = (byte)(ulControlWord>>8);
            baValue[1] = (byte)(ulControlWord&0xff);
            
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, ulControlWord);

            return b2PhaseEn;
        }
        
        /// <summary>
        /// Toggles nothing. It resends the current flags with bit 15 set through
        /// CreateControlWord(true), and always returns true.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baValue = new byte[2];
            UInt16 ulControlWord = 0;
            
            ulControlWord = CreateControlWord(true);
            baValue[0] = (byte)(ulControlWord>>8);
            baValue[1] = (byte)(ulControlWord&0xff);
            
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baValue, 1);
            Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, ulControlWord);

            return true;
        }
		
		/// <summary>
		/// Same sequence as SetStandBy for the OVP flag (bit 4).
		/// </summary>
		public bool SetOVP()
        {
            byte[] baValue = new byte[2];
            UInt16 ulControlWord = 0;

            bOVPEn = !bOVPEn;
            
            ulControlWord = CreateControlWord(false);
            baValue[0] = (byte)(ulControlWord>>8);
            baValue[1] = (byte)(ulControlWord&0xff);
            
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baValue, 1);            
            Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, ulControlWord);
            
            return bOVPEn;
        }
			
		/// <summary>
		/// Packs the local flags into the 16-bit control word. Bits 2 and 3 are always opposite, so
		/// exactly one of them is set. Example: standby true, inhibit false, request false, OVP
		/// true gives bits 0, 3 and 4, which is 0x0019; with bSave it is 0x8019.
		/// </summary>
		private UInt16 CreateControlWord(bool bSave)
		{
			UInt16 ulControlWord = 0;
			ulControlWord |= Convert.ToUInt16(bStandByEn);									//Bit 0 - Address 0x11
			ulControlWord |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);					//Bit 1 - Address 0x11
			ulControlWord |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);				//Bit 2 - Address 0x11
			ulControlWord |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);			//Bit 3 - Address 0x11
			ulControlWord |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);						//Bit 4 - Address 0x11
			// The int result of 1 << 15 is narrowed back to ushort by the compound assignment.
			if (bSave) ulControlWord |= (1 << 15);											//Bit 15 - Address 0x11
			
			return ulControlWord;
		}

        /// <summary>
        /// In one-shot mode (interval 0) it first requests Vref and processes one queued reply. It
        /// then resends the stored Vref with the clear-errors flag set. If the stored Vref is
        /// outside 9500 to 50500, SetOutputVoltage sends nothing, yet the method still returns
        /// true.
        /// </summary>
        public bool ClearErrors()
        {
            string sR1;
            bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)
            {
                // Sleeps 200 ms inside the call. ExecuteRxedMessages then handles only the oldest
                // queued entry, which need not be the Vref answer.
                sR1 = ReadVout();                
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);                
            }
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }
		
        /// <summary>
        /// Reads bits 5, 6 and 7 of the status word. Example: 0x00A0 gives inhibit true, standby
        /// false and 2-phase true. It always returns true.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);
        
            return true;
        }

        /// <summary>
        /// Needs at least 8 bytes and builds four big-endian words; for example, bytes 0x12, 0x34
        /// become 0x1234. The whole array is replaced rather than edited in place.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] uiaTempStatus = new ushort[4];

            for (int i = 0; i < 4; i++)
            {
                uiaTempStatus[i] = (ushort)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiaTempStatus;
        }

        /// <summary>
        /// Appends one row per byte with consecutive addresses. For example, uiAddress 32 with 16
        /// bytes adds rows "32" to "47". Hex is unpadded (10 shows as "A"), and a null block adds
        /// nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++ )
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
        /// Replaces a row by list position, so it depends on rows having been loaded from address 0
        /// in order. Positions past the end are ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData()
                    {
                        sAddress = (bAddress).ToString(),
                        sValHex = bVal.ToString("X"),
                        sValAscii = Convert.ToChar(bVal).ToString(),
                        sValDec = bVal.ToString()
                    };
            }
        }

        /// <summary>
        /// The table is cleared first, so any failure leaves it empty.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {            
            EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // More than 256 entries is rejected before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                // Each value is parsed with Convert.ToByte, so text that is not a number from 0 to
                // 255, such as "300", throws. The catch then empties the table and returns false.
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
                //not able to read eeprom data from file
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
        
        /// <summary>
        /// Returns false when the file cannot be opened or any write throws.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int x = 0; x < EepromData.EepromContent.Count; x++)
                    {
                        // Only columns 0, 5 and 6 are set per row; the other columns keep whatever
                        // values saFileEepromLineValues already holds.
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[x].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[x].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[x].sValDec;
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
            return false;
        }

        /// <summary>
        /// Accepts pointers 0 to 16 only; anything larger is ignored. The array is edited and then
        /// assigned back to the same property, so its setter runs.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                UInt16[] TempData = DevReadBackData.uiaCalibrationConstantsValues;
                TempData[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = TempData; //force to write to binding address  
            }
        }

        /// <summary>
        /// Does nothing and returns false unless the serial link is enabled.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TCP3500_H048G.bSerialComEnabled)
            {
                // Endless mode needs both bReadEndless and a non-zero interval. The first pass
                // runs at once and tmrRead_Tick repeats it, while the log stays open until
                // ReadDeviceDataStop.
                if (bReadEndless && ulReadInterval != 0)
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    // One-shot mode opens the log, runs one pass and closes it again. That row
                    // holds the values from earlier replies, because ReadAllData logs before it
                    // sends its requests.
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ReadAllData();
                    if (bEnableLogToFile) LogToFile.CloseFile();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting the interval to 0 through the property also zeroes tmrRead's interval. Clearing
        /// bReadEndless makes the next tick disable the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            this.ulReadInterval = 0;
            this.bReadEndless = false;
            if (bEnableLogToFile) LogToFile.CloseFile();
        }

        /// <summary>
        /// Redraws axes, adds chart points and writes a log row from the current values first, then
        /// sends 19 read requests. Charts and logs therefore show the replies from the previous
        /// pass.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            //--------------------------------------------------            

            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL1, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL2, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL3, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL1, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL2, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL3, 0);

            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVout, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlIout, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlPout, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVref, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVint, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlErr1Ind, 0);

            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlErr2Ind, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlTamb, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlTsecinl, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlWarnInd, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlStatus, 0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlDebugStatus, 0);
        }

        /// <summary>
        /// Despite its name, it requests and returns the Vref value. When called on the timers'
        /// dispatcher thread, the 200 ms sleep also blocks the reply drain, so the returned string
        /// can be the value from before this request.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlVref, 0); 
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Column 0 holds the timestamp and columns 1 to 13 hold the 13 monitor values in
        /// eReadbackValueIdx order.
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
                            // An index error from a shorter log array is swallowed by the catch
                            // below, and the partly filled row is still written.
                            LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                        }
                    }
                    catch { }
                    LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Enabling creates a new log object but sets bEnableLogToFile only if ExistFile reports
        /// the path exists; the header is written in that case. Disabling closes the file and drops
        /// the object.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_H048G(path, extension);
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
        /// Enables the link, then blanks sFWrev so an old revision is not shown until the reply
        /// arrives.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TCP3500_H048G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eFWrevision, 0); 
        }

        /// <summary>
        /// Changes only the address used for later frames; nothing is sent.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns fixed text only; it is not read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            string info = Environment.NewLine
                + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine
                + "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine
                + "   Output Current :                    73A         " + Environment.NewLine
                + "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine
                + "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine
                + "                                       0 - 70°C of ambient ";
            return info;
        }

        /// <summary>
        /// Splits the bit number into a word index (high byte) and a bit within the word (low
        /// byte). For example, bBit 37 gives 2 and 5, sent as 0x0205.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500_H048G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((ushort)(bBit / 16) << 8) + (ushort)(bBit % 16)));
        }

        /// <summary>
        /// Sent to address 0xff with a fixed two-byte payload.
        /// </summary>
        public void ResetAddress()
        {
            byte[] bTempbaValue = new byte[2];
            bTempbaValue[0] = 0x33;
            bTempbaValue[1] = 0x55;
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(0xff, (byte)Protocol_TCP3500_H048G.Channels.eChnlTCP_AM_RESET, bTempbaValue, 0);
        }

        /// <summary>
        /// The local address is changed before sending, and the value is truncated to a byte, so
        /// 300 becomes 44. The frame goes to address 0xff with payload [0x00, address].
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            this.bDevAddr = (byte)uiPSAddr;
            byte[] bTempbaValue = new byte[2];
            bTempbaValue[0] = 0x00;
            bTempbaValue[1] = (byte)bDevAddr;
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(0xff, (byte)Protocol_TCP3500_H048G.Channels.eChnlTCP_AM_Write, bTempbaValue, 1);
        }

        /// <summary>
        /// Empties the table, then requests 8 blocks at start addresses 0, 32, and so on up to 224.
        /// Replies are appended through AddEepromData in the order they arrive. The two sleeps add
        /// up to 240 ms per block, about 1.9 s of blocking in total.
        /// </summary>
        public void ReadEeprom()
        {
            #region clear previous (old) recorded data
            byte[] baNumberOfbytes = new byte[0];
            EepromData.EepromContent.Clear();
            #endregion

            #region put new data into list
            
            for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / 32; i++)
            {
                SerialCom_TCP3500_H048G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32), 16, this.bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }
            
            #endregion
        }

        /// <summary>
        /// Sends the table in 16-byte chunks at offsets 0, 16, 32 and so on. The chunk count uses
        /// integer division, so 250 rows give 15 chunks and the last 10 rows are not sent. An empty
        /// table sends nothing and returns false.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baTxdata = new byte[16];
            if (this.EepromData.EepromContent.Count > 0)
            {
                // The new Eeprom shares the same content list, so nothing is copied.
                Eeprom data = new Eeprom();

                data.EepromContent = this.EepromData.EepromContent;
                for (int i = 0; i < data.EepromContent.Count / 16; i++)
                {
                    for (int x = 0; x < baTxdata.Length; x++)
                    {
                        // Each sValDec is parsed with Convert.ToByte, and nothing here catches a
                        // parse failure.
                        baTxdata[x] = Convert.ToByte(data.EepromContent[x + 16 * i].sValDec);
                    }
                    // A true bCustomerOnly always wins; otherwise the caller's bDebugCustomerOnly
                    // selects the area. The length argument is 16 / 2 = 8.
                    if (this.bCustomerOnly == true)
                    {
                        SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxdata.Length / 2), baTxdata, this.bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxdata.Length / 2), baTxdata, bDebugCustomerOnly);
                    }
                    System.Threading.Thread.Sleep(100);
                }
                return true;          
            }
            else
            {
                return false;
            }                  
        }
        
        /// <summary>
        /// Writes 16 chunks of sixteen 255 bytes at offsets 0 to 240, covering 256 bytes, with 80
        /// ms of sleep after each chunk.
        /// </summary>
        public void ClearEeprom()
        {
			byte[] baTxdata = new byte[16];

            for (int p = 0; p < baTxdata.Length; p++ )
            {
                baTxdata[p] = 255;
            }
            for (int i = 0; i < 16; i++)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baTxdata.Length/2), baTxdata, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }


        public void ChartLogInit()
        {            
        }

        /// <summary>
        /// uiChartIdx must be 1 to 3; 0 or 4 gives an index outside saChartSeries. The series
        /// restarts with time 0, no points (the placeholder too) and maximum 0.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {                        
            // Seconds per sample: a 500 ms interval gives 0.5, and one-shot mode (0) adds no time.
            double dReadTime = ulReadInterval / 1000.0;
            //--------------------------------------------
            System.GC.Collect();
            //--------------------------------------------

            if(saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                // Time advances only for enabled series that have a source.
                saChartSeries[0].uiChartTimeBase += dReadTime;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength) saChartSeries[0].series.RemoveAt(0);
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // Example: a sample of 48.3 sets the maximum to 49. Negative indices never
                    // reach here because of the check above.
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dReadTime;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                // Drops the oldest point once the series exceeds its length, so the window moves
                // forward one sample per pass.
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength) saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dReadTime;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }
                
        /// <summary>
        /// Length = range × 1000 / interval × 110 / 100 in integer math. For example, 60 s at 500
        /// ms gives 120, then 132. The length is left unchanged when the interval is 0.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (ulReadInterval != 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000 / ulReadInterval) * 110 / 100); //how many samples per window depends on chart time base range and read interval 
            }
            ushort tmpSeriesCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // Removes the oldest points until the count fits the new length. When the series is
            // already shorter, the loop bound is negative and nothing is removed.
            for (int i = 0; i < tmpSeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++) saChartSeries[uiChartIdx - 1].series.RemoveAt(0); //if too many samples in memory remove part of them if chart x range enlarged  
        }
        //calibration methods
        public void ReadCalibrationConsts()
        {            
        }
        //write calibration coefficient to calibration pointer
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // Writes the constant, then requests the same pointer, so the reply updates the
            // calibration table through UpdateCalibrationData.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TCP3500_H048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Write only; unlike WriteCalibrationConst, it requests no read-back.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Sends pointer 0xFF with data 0, with no read-back.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }
        //changing FW state to calibration mode 
        public bool EnableCalibrationMode()
        {
            // The flag is flipped first. Enabling sends 0xAA55 to pointer 0xFE and disabling sends
            // 0 there. Both paths then request the debug status, so the reply refreshes
            // uiaDebugStatusWords.
            bCalibrationModeEnabled = !bCalibrationModeEnabled; //no repeated checking in this mode, it is hard to write semaphore when to check it and it is not needed    
            if (bCalibrationModeEnabled == true)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlDebugStatus, 0);                
            }
            else if (bCalibrationModeEnabled == false)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0);	                
                SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlDebugStatus, 0);
            }                       
            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            // Clears only the local flag and sends nothing, so the next EnableCalibrationMode call
            // sends the enable frame again.
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // Sends one request per calibration slot. Replies for pointers 17 and above are
            // ignored by UpdateCalibrationData.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_H048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        //-------------------even handlers-----------------
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer copies bReadEndless on each tick, so clearing that flag stops tmrRead at
            // its next tick without an explicit Stop.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        public void Read(ushort uiVoltage)
        {                    
            // uiEnd starts at 1 and the pre-decrement reaches 0 after one pass, so the body runs
            // exactly once.
            UInt32 uiEnd=1;
            do 
            {
                // Sends once, alternating between 1024 and 200.
                if (uiVoltage == 1024) uiVoltage = 200; else uiVoltage = 1024;
                // Unlike SetOutputVoltage there is no range check, and the output-enable argument
                // is the standby flag.
                SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            } while (--uiEnd > 0);
        }

        /// <summary>
        /// Example: with head 19 and tail 0, (19 + 1) % 20 is 0, which equals the tail, so the
        /// event is dropped. The slot is filled completely before head advances, and head wraps
        /// from 20 back to 0.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // A new event is dropped when the ring is full.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {            
            // Once bRxMsgExecuteThreadEnable is cleared, the timer stops itself and stays stopped
            // until something restarts it.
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
        /// Stops both the reply drain and the periodic read. Nothing in this class restarts
        /// tmrExecuteRxedData afterwards.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most one queued reply per call. Channel codes below 0xE6 are decoded as word
        /// values by the first switch. Higher codes go to the second switch for EEPROM,
        /// calibration, debug status and bootloader frames.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bTempChnCode = 0;
            byte bTempChnId = 0;
            byte bReceivedAddr;
            ushort uiTempReceivedWord;
            
            double dTemp;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)//if condition to prevent run out of index greater then 19 when execution is faster then data inpud (16 index would be fine?) should not happen but safe guard is fine
            {//so RxMsg_Buff is not empty, can handle more then one stored msg if  insted of if
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xe6)//channel code >= danger!!!
                {                    
                    // A linear search over saChannels maps the wire code to a channel id. If no
                    // entry matches, bTempChnId keeps its starting value 0.
                    bTempChnCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < (byte)Protocol_TCP3500_H048G.Channels.eChnlCount; i++)
                    {
                        if (bTempChnCode == Protocol_TCP3500_H048G.saChannels[i].bChannel_code)
                        {
                            bTempChnId = Protocol_TCP3500_H048G.saChannels[i].bChannel_id;
                            break;
                        }
                    }                    
                    
                    switch (bTempChnId)
                    {
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL1:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            // Input voltages, frequencies, power, temperatures and Vref are stored
                            // as raw words; only Vout and Iout are scaled.
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiVinL1 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[1].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL2:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiVinL2 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[2].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVinL3:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiVinL3 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[3].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL1:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiFreqL1 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[4].sVal = uiTempReceivedWord.ToString();
                            break;                           

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL2:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiFreqL2 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[5].sVal = uiTempReceivedWord.ToString();
                            break;                           

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlFreqL3:

                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiFreqL3 = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[6].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVout: 						
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            // Divided by the channel's uiUnit; for example, a word of 4800 with a
                            // uiUnit of 100 gives 48. The log column receives the raw word, not
                            // the scaled value.
                            dTemp = (double)((double)uiTempReceivedWord / (double)Protocol_TCP3500_H048G.saChannels[(byte)Protocol_TCP3500_H048G.Channels.eChnlVout].uiUnit);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dTemp;
                            DevReadBackData.uiVout = dTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[8].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlIout:
                            // Scaled the same way as Vout, but here the log column receives the
                            // scaled value.
                            dTemp = (double)((double)SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr) / (double)Protocol_TCP3500_H048G.saChannels[(byte)Protocol_TCP3500_H048G.Channels.eChnlIout].uiUnit);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = dTemp;
							DevReadBackData.uiIout = ((double)dTemp).ToString();	
                            if (bEnableLogToFile) LogToFile.saFileLogValues[9].sVal = dTemp.ToString();
                            break;
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVint:                 
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            // The display string is scaled, while the monitor value and the log
                            // keep the raw word.
                            dTemp = ((double)uiTempReceivedWord / (double)Protocol_TCP3500_H048G.saChannels[(byte)Protocol_TCP3500_H048G.Channels.eChnlVint].uiUnit);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiVint = dTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[11].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlPout:                          
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiPout = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[10].sVal = uiTempReceivedWord.ToString();
                            break;
                               
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlTamb:
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiTamb = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[7].sVal = uiTempReceivedWord.ToString();
                            break;
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlTsecinl:
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = uiTempReceivedWord;
                            DevReadBackData.uiTsec = uiTempReceivedWord.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[13].sVal = uiTempReceivedWord.ToString();
                            break;                        

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlVref:                          
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            // A reply of 0xFFFF leaves the stored Vref, its monitor value and its
                            // log column unchanged.
                            if (uiTempReceivedWord != 0xFFFF)
                            {
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiTempReceivedWord;
                                DevReadBackData.uiVref = uiTempReceivedWord.ToString();
                                if (bEnableLogToFile) LogToFile.saFileLogValues[12].sVal = uiTempReceivedWord.ToString();
                            }
                            break;            

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlErr1Ind:
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            DevReadBackData.uiErrorIndicator1 = uiTempReceivedWord;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = uiTempReceivedWord.ToString();
                            break;
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlErr2Ind:   
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            DevReadBackData.uiErrorIndicator2 = uiTempReceivedWord;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = uiTempReceivedWord.ToString();
                            break;
                        
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlWarnInd:                    
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            DevReadBackData.uiWarningIndicator = uiTempReceivedWord;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = uiTempReceivedWord.ToString();
                            break;
                        
                    case (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord:                
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            DevReadBackData.uiControlWord = (uiTempReceivedWord);
                            if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = uiTempReceivedWord.ToString();
                            break;
                               

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlStatus:
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            DevReadBackData.uiStatusWord =  uiTempReceivedWord;
                            UInt16 uiTempTest = uiTempReceivedWord;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = uiTempReceivedWord.ToString();
                            // Also refreshes the inhibit, standby and 2-phase flags from the
                            // reported bits.
                            UpdateStatusWord(uiTempTest);

                            break; 

                        case (byte)Protocol_TCP3500_H048G.Channels.eFWrevision:
                            // The word is built with its low byte from baData[6] and its high byte
                            // from baData[7].
                            uiTempReceivedWord = (ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xff);
                            uiTempReceivedWord += (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7]) << 8);
                            // Outside a bus search the revision string goes to sFWrev. During a
                            // search, every reply appends the replying address to the status log
                            // and the connected list.
                            if (bSearchEnabled == false)
                            {
                                DevReadBackData.sFWrev = SerialCom_TCP3500_H048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            }
                            else
                            {
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_H048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr), 1);     
                                DevReadBackData.DevicesConnectedList.Add(
                                    new ConnectedDevice()
                                    {
                                        sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(),
                                        uiFwRevision = uiTempReceivedWord,
                                        bSelected = false
                                    });
                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }                          
                            break;

                        case ((byte)Protocol_TCP3500_H048G.Channels.eChnlTCP_AM_Read):
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            // Keeps bDevAddr only if the reply matches it, and sets it to 0
                            // otherwise. Example: with bDevAddr 5, a reply of 5 keeps 5 and a
                            // reply of 7 sets 0.
                            if (bDevAddr == (byte)uiTempReceivedWord) bDevAddr = (byte)uiTempReceivedWord;
                            else bDevAddr = 0;
                            break;

                        default:
                            break;


                    }
                    
                }
                else
                {
                    bTempChnCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < (byte)Protocol_TCP3500_H048G.Channels.eChnlCount; i++)
                    {
                        if (bTempChnCode == Protocol_TCP3500_H048G.saChannels[i].bChannel_code)
                        {
                            bTempChnId = Protocol_TCP3500_H048G.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    
                    switch (bTempChnId)
                    {
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlEepromAddr:
                            // Replies from both EEPROM areas are appended to the same table at the
                            // address the reply carries.
                            var data = SerialCom_TCP3500_H048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr, out ushort uiTempAddr);
                            AddEepromData(data, uiTempAddr);
                            break;
                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlEepromCustomAddr:
                            var data1 = SerialCom_TCP3500_H048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr, out uiTempAddr);
                            AddEepromData(data1, uiTempAddr);
                            break;

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlCalibrationAddr:
                            // The reply carries both the value and its pointer, and
                            // UpdateCalibrationData ignores pointers above 16.
                            uiTempReceivedWord = SerialCom_TCP3500_H048G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr, out byte bPointer);
                            UpdateCalibrationData(uiTempReceivedWord, bPointer);
                            break;

                        case (byte)Protocol_TCP3500_H048G.Channels.eChnlDebugStatus:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_H048G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReceivedAddr);
                            break;

                        case (byte)Protocol_TCP3500_H048G.Channels.eNoReply:                            
                            // Either bootloader object being set lets the frame through. The one
                            // that matches bBroadCastEnabled is the one called.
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

                        default:
                            break;


                    }

                }

                // The tail moves on only after the entry has been handled, and wraps from 20 back
                // to 0.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            // Forwarded to the panel.
            ucDeviceTCP.DoEvents();
        }
        
        public override void StopCommunication()
        {
            // An endless read is stopped first, and the panel's read-back control is switched back
            // on.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

                // The sender is static, so this clears pending frames and disables the link for
                // every device that uses it, not just this one.
                SerialCom_TCP3500_H048G.ResetTxBuffer();
                SerialCom_TCP3500_H048G.EnableSerialCom(false);
                SerialCom_TCP3500_H048G.bReadThreadEnable = false;
                SerialCom_TCP3500_H048G.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Same link shutdown as StopCommunication, but without clearing the transmit buffer.
            // The log is closed and any error from closing is ignored.
            SerialCom_TCP3500_H048G.EnableSerialCom(false);
            SerialCom_TCP3500_H048G.bReadThreadEnable = false;
            SerialCom_TCP3500_H048G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile) LogToFile.CloseFile();
            }
            catch{}
        }

        public override void EnableCommunication()
        {
            // The serial link is enabled before the base class step runs.
            SerialCom_TCP3500_H048G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        ///#######################
        /// Search Bus
        ///#######################
        public void SearchBus()
        {
            // Runs only when no search is active. Every device is stopped, then after 500 ms this
            // device re-enables the link and scanning starts at address 1. The connected list is
            // cleared, including this device's own entry.
            if (bSearchEnabled==false && tmrSearch.IsEnabled==false)
            {
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();            
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :",1);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }


        private void tmrSearch_Tick(object sender, EventArgs e)
        {                        
            // One request is sent per tick, and only while the link reports bRxEnable false. This
            // paces the scan to one outstanding request at a time.
            if (bSearchEnabled && SerialCom_TCP3500_H048G.bRxEnable == false)
            {
                // Addresses 1 to 127 are polled for their firmware revision.
                if (bAddressToSearch < 128)                                 //address of interest
                {                    
                    SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bAddressToSearch, (byte)Protocol_TCP3500_H048G.Channels.eFWrevision, 0);                    
                    bAddressToSearch++;
                    // Progress is cursor × 100 / 127 in integer math. After address 64 the cursor
                    // is 65, giving 51; after 127 it is 128, giving 100.
                    ucDeviceTCP.UpdateProgressBar((ushort)(bAddressToSearch * 100 / 127));
                }
                else if (bAddressToSearch < 150)	                        //wait for last message answer
                {                    
					// 22 more idle ticks are counted so late replies can still be queued before
					// the end check runs.
					bAddressToSearch++; 
                }
                else
                {
                    // The timer keeps ticking while messages are still expected.
                    if (SerialCom_TCP3500_H048G.NoMoreMessagesExpected())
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
        /// The array needs at least 16 entries, and entry i sets bit i. For example, entries 0 and
        /// 4 true give 0x0011, sent as [0x00, 0x11]. The word goes either to every listed address
        /// or to this device only.
        /// </summary>
        public void CreateControlWordForAllDevices(bool [] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWordBuf = 0;
            byte[] baControlWordBufValToSend = new byte[2];

            for(int i=0; i<16 ; i++)
            {
                uiControlWordBuf = uiControlWordBuf |= (ushort)(Convert.ToUInt16(bControlWordBits[i]) << i);             
            }

            baControlWordBufValToSend[0] = (byte)(uiControlWordBuf >> 8);
            baControlWordBufValToSend[1] = (byte)(uiControlWordBuf & 0xff);
            
            ucDeviceTCP.UpdateStatusLog("--------------------",1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :",1);
            if(bSetToAllDevices)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {                    
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);            

                    // Each sAddress string is parsed back to a byte, so every entry must hold a
                    // number from 0 to 255.
                    SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baControlWordBufValToSend, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :"+bDevAddr, 1);            
                SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.Channels.eChnlControlWord, baControlWordBufValToSend, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }
        
        public void AddDeviceToUploadList(byte bAddress)
        {
            // Entries added this way are unselected and carry firmware revision 0.
            DevReadBackData.DevicesConnectedList.Add(
            new ConnectedDevice()
            {
                sAddress = bAddress.ToString(),
                uiFwRevision = 0,
                bSelected = false
            });
        }

        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            // The count is narrowed to UInt16.
            return  (UInt16)DevReadBackData.DevicesConnectedList.Count();
        }

        public void RunUpload()
        {
            // Every device in the manager is stopped, and the shared transmit buffer is cleared
            // after each one.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_H048G.ResetTxBuffer();                
            }
            // bBroadCastEnabled is set true just before the test below, so the broadcast branch is
            // the one taken.
            bBroadCastEnabled = true;
            EnableCommunication();      
            if (bBroadCastEnabled == false)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[]  baTempPSAddr = new byte[DevReadBackData.DevicesConnectedList.Count];

                for(int i=0;i<DevReadBackData.DevicesConnectedList.Count; i++)                
                {
                    // Every connected-list address is collected in list order. Each sAddress must
                    // parse as a byte.
                    baTempPSAddr[i] = (byte)Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }

                BootloaderBroadcast.StartFWUpload(baTempPSAddr);            
            }
        }

        public void BreakUpload()
        {                        
            // Communication is stopped before the matching bootloader is told to break. Broadcast
            // mode is then cleared on both paths.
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
            // Setting 0 also ends endless reading; any other value leaves bReadEndless as it was.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }    
        #endregion
    }     
}
