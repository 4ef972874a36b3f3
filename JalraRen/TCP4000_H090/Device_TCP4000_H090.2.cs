/*
 * Drives one power supply on a shared serial bus: GUI actions become request messages sent through
 * the static SerialCom_TCP4000_H090 class, and replies come back through AddRxedEvent into a fixed
 * ring buffer. A 10 ms dispatcher timer drains one buffered reply per tick through
 * ExecuteRxedMessages, which decodes it into DevReadBackData, saMonitorReadBackValues, log slots,
 * the EEPROM grid, calibration constants or a bootloader. Read calls therefore only queue
 * requests, and their values appear on later ticks. A second timer repeats ReadAllData for endless
 * monitoring, a third walks bus addresses for SearchBus, and several setters block with
 * Thread.Sleep between a write and its readback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Inherits bDevAddr and ucDevice from Device_Template; both constructors set them before
    /// anything is sent.
    /// </summary>
    public class Device_TCP4000_H090 : Device_Template
    {
        #region Device Variable Definition

        #region TxRx buffer size
        /// <summary>
        /// Also sizes saDeviceRxMsgEventsBuf; AddRxedEvent keeps one slot empty to tell a full
        /// buffer from an empty one, so at most 19 events can wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        #endregion
        #region Device access definition
        /// <summary>
        /// ImportEepromTable refuses files with more entries than this, and ClearEeprom erases it
        /// in 16-byte blocks (256 / 16 = 16 writes).
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// ReadEeprom requests memory one page of this size at a time: 8 pages at offsets 0, 32,
        /// ..., 224 together cover the 256 bytes.
        /// </summary>
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        #endregion

        /// <summary>
        /// Static, so a single array is shared by every instance of this class rather than held per
        /// device.
        /// </summary>
        static public Protocol_TCP4000_H090.RxMessage[] saTxMessageBuf = new Protocol_TCP4000_H090.RxMessage[DEV_RX_BUF_SIZE];

        
        /// <summary>
        /// State of one chart plot: its points, which monitor value feeds it, the running x
        /// position in seconds, the y-axis top and the point limit that UpdateChart trims to.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<Double, Double>> series;
            public short iSeriesSourceValIdx;
            public Double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;
            /// <summary>
            /// The time base arrives as a ushort but is stored as Double because UpdateChart adds
            /// fractional steps such as 0.25 to it; uiSeriesLength starts at 0, which makes
            /// UpdateChart drop each new point until SetSeriesLength sets a limit.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<Double, Double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0; //0 = we don't know the max
                uiSeriesLength = 0;
            }
        }
        /// <summary>
        /// One entry per chart, addressed elsewhere by a 1-based chart number (entry 0 is chart 1);
        /// all three start disabled with source index 0.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] {  
            new ChartSeries(new ObservableCollection<KeyValuePair<Double,double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<Double,double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<Double,double>>(), 0, 0, false)
        };
        /// <summary>
        /// EnableLog replaces this object when enabling and sets it to null when disabling; the
        /// other uses in this class check bEnableLogToFile first.
        /// </summary>
        public LogFile_TCP4000_H090 LogToFile = new LogFile_TCP4000_H090();
        /// <summary>
        /// Reused for both import and export; each of those calls sets sFilePath before opening.
        /// </summary>
        public EepromFile_TCP4000_H090 EepromFile = new EepromFile_TCP4000_H090();

        /// <summary>
        /// List of event which can occur due to a receival of a message by the serial port
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout=0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        };
        /// <summary>
        /// Event structure to transfer the device address, the event id and the data
        /// </summary>
        public struct sRxMsgEvent
        {
            /// <summary>
            /// Address the reply came from; during a bus search this value, not bDevAddr, is what
            /// gets listed as a found device.
            /// </summary>
            public byte bDevAddress;
            public byte bEventID;
            /// <summary>
            /// Raw reply bytes: ExecuteRxedMessages reads the message kind at
            /// C_TCP4000.uiControlOffsetIndex, and for firmware replies the revision from bytes 6
            /// and 7.
            /// </summary>
            public byte[] baData;
        };
        /// <summary>
        /// datatype used by the rx buffer
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        /// Device event message buffer tail, points to the last received event message
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Device event message buffer head, points to the next free place to write a new received event message
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;


        /// <summary>
        /// Sets if the monitor value should be read endless or must be read one time
        /// each time the read function is called
        /// </summary>
        private bool _bReadEndless = false;
        /// <summary>
        /// Checked on every tmrRead tick: once it is false the tick switches the timer off, so
        /// clearing this flag is enough to end endless reading.
        /// </summary>
        public bool bReadEndless 
        {
            get { return _bReadEndless; }           
            set { _bReadEndless = value; }
        }

        /// <summary>
        /// Lock thread on RX functions 
        /// </summary>
        private bool _bLockThread = true;
        public bool bLockThread 
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }
        
        /// <summary>
        /// set monitor read interval in endless read monitor mode for TCP4000_H090
        /// </summary>
        private uint _ulReadInterval = 0;
        /// <summary>
        /// Milliseconds between endless reads. The setter also retimes tmrRead, which must already
        /// exist when it runs. Zero means one-shot reading in ReadDeviceData and ClearErrors, and
        /// UpdateChart turns the value into the x step, e.g. 500 gives 0.5 per point.
        /// </summary>
        public uint ulReadInterval
        {
            get { return _ulReadInterval; }
            set { _ulReadInterval = value; tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval); }
        }
        /// <summary>
        /// Only exposed as a list here; SetMonitorReadInterval takes the numeric value.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }
        /// <summary>
        /// UpdateChart indexes saMonitorReadBackValues with a series' source index, and that array
        /// follows eReadbackValueIdx order, where Vout is 7 rather than 3 as in this list.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] GetChartReadValues { get { return sChartReadValues; } }



        /// <summary>
        /// StanBy variables
        /// </summary>
        private bool _bStandByEn = false;
        /// <summary>
        /// Local standby flag: SetStandBy toggles it and sends it as control-word bit 0, and
        /// UpdateStatusWord overwrites it from status bit 6 when a status reply arrives.
        /// </summary>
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

        /// <summary>
        /// Inhibit
        /// </summary>
        private bool _bInhibitEn = false;
        /// <summary>
        /// Sent as control-word bit 1 and refreshed from status bit 5.
        /// </summary>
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
        /// 2 Phases
        /// </summary>
        private bool _b2PhaseEn = false;
        /// <summary>
        /// Reported two-phase state, refreshed from status bit 7; CreateControlWord does not send
        /// this flag but b2PhaseEnRequest.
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
        /// <summary>
        /// Requested phase mode, sent as control-word bit 2 with its inverse in bit 3; only
        /// Set2Phase changes it, so status replies never correct it.
        /// </summary>
        private bool _b2PhaseEnRequest = false;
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

        /// <summary>
        /// OVP variables
        /// </summary>
        private bool _bOVPEn = false;
        /// <summary>
        /// Control-word bit 4; no status reply refreshes it, so it reflects only the SetOVP
        /// toggles.
        /// </summary>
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

        private bool _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// Passed as the output-enable argument by SetStandByAllConnectedPS, which toggles it
        /// before sending; starts true.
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
        private bool _bClearErrorsAllConnectedPS = false;
        /// <summary>
        /// Sent with every output-voltage message; ClearErrors raises it for exactly one send and
        /// lowers it afterwards.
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
        /// Enable_log monitor value to file
        /// </summary>
        public bool _bEnableLogToFile = false;
        /// <summary>
        /// Gates all log writes: besides LogDataToFile, each decoded reply in ExecuteRxedMessages
        /// fills its log slot only while this is true.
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

        /// <summary>
        /// customer only or debug
        /// </summary>
        private bool _bCustomerOnly = false;
        /// <summary>
        /// Customer-part selector passed to EEPROM reads, writes and clears; when true, WriteEeprom
        /// ignores its own argument and sends true.
        /// </summary>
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
        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// Chooses which bootloader receives replies in ExecuteRxedMessages; RunUpload sets it and
        /// BreakUpload clears it.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        private bool _bSearchEnabled = false;
        /// <summary>
        /// True while a bus search runs; it also changes what a firmware-revision reply does,
        /// adding the responder to DevicesConnectedList instead of setting sFWrev.
        /// </summary>
        public bool bSearchEnabled
        {
            get { return _bSearchEnabled; }
            set { _bSearchEnabled = value; }
        }
        /// <summary>
        /// Next bus address tmrSearch_Tick will query; after 127 it keeps counting to 150 as a
        /// short wait before the search may finish.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;
        public DispatcherTimer tmrRead = new DispatcherTimer(); //To read the links periodically
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer(); //To Execute periodically Rxed Messages
        /// <summary>
        /// Search stepper, enabled only between SearchBus and the end of the search.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Toggled by EnableCalibrationMode; DisableCalibrationMode clears it without sending
        /// anything.
        /// </summary>
        public bool bCalibrationModeEnabled = false;
        /// <summary>
        /// Raw value of the last valid Vref reply times 1000 / channel unit; 0 until such a reply
        /// arrives, in which case ClearErrors cannot send because 0 is below SetOutputVoltage's
        /// 30000 minimum.
        /// </summary>
        private uint ulVref = 0;
        
        public BindingData DevReadBackData = new BindingData(); 
        public Eeprom EepromData = new Eeprom();    
        /// <summary>
        /// Latest decoded value per monitored quantity in eReadbackValueIdx order;
        /// ExecuteRxedMessages fills it, UpdateChart plots from it and LogDataToFile writes it to
        /// log slots 1 to 13.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[] {
            new MonitorReadBackValue("Vin L12", (double)0, 0, false),
            new MonitorReadBackValue("Vin L23", (double)0, 0, false), 
            new MonitorReadBackValue("Vin L31", (double)0, 0, false), 
            new MonitorReadBackValue("Freq L12", (double)0, 0, false), 
            new MonitorReadBackValue("Freq L23", (double)0, 0, false), 
            new MonitorReadBackValue("Freq L31", (double)0, 0, false), 
            new MonitorReadBackValue("Tamb", (double)0, 0, false), 
            new MonitorReadBackValue("Vout", (double)0, 0, false), 
            new MonitorReadBackValue("Iout", (double)0, 0, false), 
            new MonitorReadBackValue("Pout", (double)0, 0, false), 
            new MonitorReadBackValue("Vint", (double)0, 0, false), 
            new MonitorReadBackValue("Vref", (double)0, 0, false), 
            new MonitorReadBackValue("Tsec", (double)0, 0, false), 
        };
        /// <summary>
        /// Positions in saMonitorReadBackValues and, offset by one, in the log slots; the slots
        /// after eTsec + 1, eVref + 3 to eVref + 7 (14 to 18), carry the status, error, warning and
        /// control words.
        /// </summary>
        public enum eReadbackValueIdx
        {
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
        };

        /// <summary>
        /// uiVal holds either the raw reply (Vin, Freq, Pout, Tamb, Tsec, Vref) or the reply
        /// divided by its channel unit (Vout, Iout, Vint).
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public Double uiVal;
            public ushort uiChartIdx;
            public bool bShowInChart;
            public MonitorReadBackValue(string _sValName, Double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        #endregion
        /// <summary>
        /// This are the device specifiy threads.
        /// </summary>
        public Bootloader_TCP4000_H090 Bootloader;
        public Bootloader_TCP4000_H090_Broadcast BootloaderBroadcast;
        public Thread RxMsgExecuteThread;
        private ucDevice_TCP4000_H090 ucDeviceTCP;

        #region Device Management functions
        /// <summary>
        /// Wraps an existing UI control; bDevAddr is set before DeviceInitialize because
        /// DeviceInitialize lists bDevAddr as the first connected device.
        /// </summary>
        public Device_TCP4000_H090(ucDevice_TCP4000_H090 ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev;
            ucDeviceTCP = ucDev;
        }
        /// <summary>
        /// Creates its own UI control and passes itself to it, so control and device refer to each
        /// other; ucDevice and ucDeviceTCP then hold the same object.
        /// </summary>
        public Device_TCP4000_H090(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_TCP4000_H090(this, sDeviceName, bDevId, bDeviceAddress);     //(the motherClass is the one of the active ucDevice)      
            ucDeviceTCP = (ucDevice_TCP4000_H090)ucDevice;
        }
        /// <summary>
        /// Wires the three timers and seeds the charts and the device list. Tick handlers are
        /// attached with +=, so calling this twice on one instance would run every handler twice
        /// per tick.
        /// </summary>
        public void DeviceInitialize()
        {
            //Special  task for threads to be setted in the init:          
            bMultiViewSupported = true;
            // tmrExecuteRxedData_Tick stops its timer for good as soon as this becomes false.
            bRxMsgExecuteThreadEnable = true;
            tmrRead.Tick += (new EventHandler(this.tmrRead_Tick));
            tmrRead.Interval = new TimeSpan(0,0,0,1,0);
            // Start followed by IsEnabled = false leaves the read timer idle; ReadDeviceData
            // switches it on for endless reading.
            tmrRead.Start();
            tmrRead.IsEnabled = false;
            
            tmrExecuteRxedData.Tick += (new EventHandler(this.tmrExecuteRxedData_Tick));
            // Drains at most one queued reply per 10 ms tick, so at most about 100 replies per
            // second.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // The dispatcher's thread is the one that created these timers, so this raises the
            // priority of that whole thread, not only of this timer.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;
            
            tmrSearch.Tick += (new EventHandler(this.tmrSearch_Tick));
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;


            //interval read 1s
            ulReadInterval = 1000;

            //Init:
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // Each chart starts with one placeholder point at (-1, -1); SetChartSeriesSource
            // clears it when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<Double, Double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<Double, Double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<Double, Double>(-1, -1));

            // Initialize and setup the Devices Data , refresh with the number 
            //of connected devices
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice
            {
                sAddress = bDevAddr.ToString(),
                uiFwRevision = 0,
                bSelected = true
            });
        }
        public override void SelectTab(byte bIdx)
        {
            // The tab index is recorded only after the control has been asked to switch.
            ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
		#endregion


        /// <summary>
        /// Only one of the following to bool Parameters can be true
        /// either the customer part is true or the internal part
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;
        
        /******************************** Actions on GUI ***************************************/
        /// <summary>
        /// Set the manual output voltage
        /// </summary>
        /// <param name="dVoltage">output voltage</param>
        /// <returns></returns>
        public bool SetOutputVoltage(Double dVoltage, bool bSaveToEeprom)
        {   
            // Accepts 30000 to 100000 inclusive; anything else, including NaN because both
            // comparisons are then false, returns false and sends nothing. The third argument sits
            // where SetStandByAllConnectedPS passes its output-enable flag, and is always true
            // here.
            if (!(dVoltage >= 30000 && dVoltage <= 100000))
                return false;
            SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
            return true;
        }

        /// <summary>
        /// Set the manual output voltage for all PS
        /// </summary>
        /// <param name="dVoltage">output voltage</param>
        /// <returns></returns>
        public void  SetOutputVoltageGlobal(Double dVoltage, bool bSaveToEeprom)
        {
            // Sent to address 255 instead of bDevAddr, and without the range check that
            // SetOutputVoltage applies.
            SerialCom_TCP4000_H090.TxMsg_SetOutputVoltageGlobal(255, dVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        /// <summary>
        /// enable the output flag for all PS
        /// </summary>
        /// <returns></returns>
        public void SetStandByAllConnectedPS()
        {
            // Toggled first so the message carries the new state; the voltage argument is 0, and
            // the status-word read that follows lets the reply refresh the flags through
            // UpdateStatusWord.
            this.bOutputEnAllConnectedPS = !this.bOutputEnAllConnectedPS;
            SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_STATUS_WORD, 0);
        }

        /// <summary>
        /// This function set StanBy Bit in status word
        /// </summary>
        public bool SetStandBy()
        {
            // SetInhibit, Set2Phase, SetOVP and SaveControlConfiguration follow the same steps:
            // change a local flag, rebuild the whole control word from all flags, send it high
            // byte first, wait 100 ms, then request the control word back so its reply lands in
            // DevReadBackData.uiControlWord. The return value is the local flag, not a
            // confirmation from the device.
            byte[] baTemp = new byte[2] { 0x00, 0x00 };
            ushort uiControlWord = 0;

            this.bStandByEn = !this.bStandByEn;
            uiControlWord = CreateControlWord(false);
            // Big-endian split: 0x8019 is sent as 0x80 then 0x19.
            baTemp[0] = (byte)(uiControlWord >> 8);
            baTemp[1] = (byte)(uiControlWord & 0x00FF);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, baTemp, 1);
            // Blocks the caller; on the dispatcher thread this also holds off tmrExecuteRxedData,
            // so no reply is processed during the wait.
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, uiControlWord);
            return (this.bStandByEn);
        }

        /// <summary>
        /// This function set bits EnableDC2
        ///   bit0,1 will be mirrored to ControlWord
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baTemp = new byte[2] { 0x00, 0x00 };
            ushort uiControlWord = 0;

            // Only inhibit changes, but the other four flag bits are sent again with their current
            // local values.
            this.bInhibitEn = !this.bInhibitEn;
            uiControlWord = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWord >> 8);
            baTemp[1] = (byte)(uiControlWord & 0x00FF);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, baTemp, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, uiControlWord);
            return (this.bInhibitEn);

        }

         /// <summary>
         /// This function set bits EnableDouble/SinglePhaseMode
         ///   DC is the CurrentPhaseMode
         /// </summary>
        public bool Set2Phase()
        {
            byte[] baTemp = new byte[2] { 0x00, 0x00 };
            ushort uiControlWord = 0;

            // Both the reported and the requested phase flags flip; only b2PhaseEnRequest reaches
            // the control word, and a later status reply may reset b2PhaseEn from bit 7.
            this.b2PhaseEn = !this.b2PhaseEn;
            this.b2PhaseEnRequest = !this.b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWord >> 8);
            baTemp[1] = (byte)(uiControlWord & 0x00FF);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, baTemp, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, uiControlWord);
            return (this.b2PhaseEn);
        }

        /// <summary>
        /// This function saves all phase settings
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baTemp = new byte[2] { 0x00, 0x00 };
            ushort uiControlWord = 0;

            // Same word as the toggling setters plus bit 15; no flag changes, and the method
            // always returns true.
            uiControlWord = CreateControlWord(true);
            baTemp[0] = (byte)(uiControlWord >> 8);
            baTemp[1] = (byte)(uiControlWord & 0x00FF);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, baTemp, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, uiControlWord);
            return true;
        }
        
        /// <summary>
        /// This function set OVP in status word
        /// </summary>
        public bool SetOVP()
        {
            byte[] baTemp = new byte[2] { 0x00, 0x00 };
            ushort uiControlWord = 0;

            // OVP is never read back from the status word, so repeated calls alternate purely on
            // this local value.
            this.bOVPEn = !this.bOVPEn;
            uiControlWord = CreateControlWord(false);
            baTemp[0] = (byte)(uiControlWord >> 8);
            baTemp[1] = (byte)(uiControlWord & 0x00FF);
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, baTemp, 1);
            Thread.Sleep(100);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, uiControlWord);
            return (this.bOVPEn);
        }

        /// <summary>
        /// This Function create the contorl word regarding the device state flags
        /// </summary>
        /// <returns></returns>
        private ushort CreateControlWord(bool bSave)
        {
            // Bit layout: 0 standby, 1 inhibit, 2 two-phase requested, 3 its inverse, 4 OVP, 15
            // save; bits 2 and 3 are always opposite. Example: standby on, inhibit off, request
            // off, OVP on gives 0x0001 | 0x0008 | 0x0010 = 0x0019, and with bSave 0x8019.
            ushort uiControlWord = 0;
            
            uiControlWord |= (Convert.ToUInt16(this.bStandByEn));
            uiControlWord |= (ushort)(Convert.ToUInt16(this.bInhibitEn) << 1);
            uiControlWord |= (ushort)(Convert.ToUInt16(this.b2PhaseEnRequest) << 2);
            uiControlWord |= (ushort)(Convert.ToUInt16(!this.b2PhaseEnRequest) << 3);
            uiControlWord |= (ushort)(Convert.ToUInt16(this.bOVPEn) << 4);

            //Saves nearly all settings to the Control Word
            if (bSave == true)
            {
                uiControlWord |= 0x8000;
            }
            return uiControlWord;
        }
        /// <summary>
        /// This Function allows to clear the errors
        /// </summary>
        /// <returns></returns>
        public bool ClearErrors()
        {
            // Raised for the single voltage send below, then cleared even when that send is
            // refused.
            this.bClearErrorsAllConnectedPS = true;
            // With no endless reading, a fresh Vref read is requested, then ExecuteRxedMessages
            // runs once and the thread waits another 200 ms; each ExecuteRxedMessages call handles
            // only the oldest queued event.
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }
            // Resends the last reference as the output voltage with the clear flag set; e.g.
            // ulVref 90000 is sent, while ulVref 0 fails the range check and the method returns
            // false.
            bool bSent = SetOutputVoltage(Convert.ToDouble(ulVref), false);
            this.bClearErrorsAllConnectedPS = false;
            return bSent;
        }
        /// <summary>
        /// This function updated all the Bool vars of the Control and Status words
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            // Stores the raw word, then reads bits 5, 6 and 7; shifts bind tighter than &, so
            // uiStatus >> 5 & 1 is bit 5. Example: 0x00A0 gives inhibit true, standby false,
            // two-phase true. OVP and b2PhaseEnRequest are not touched, and the result is always
            // true.
            this.DevReadBackData.uiStatusWord = uiStatus;

            //Update bools from ControlWord and StatusWord            
            this.bInhibitEn = Convert.ToBoolean(uiStatus >> 5 & 1);
            this.bStandByEn = Convert.ToBoolean(uiStatus >> 6 & 1);
            this.b2PhaseEn = Convert.ToBoolean(uiStatus >> 7 & 1);

            return true;
        }
        /// <summary>
        /// This function updates all debug status word for specific device 
        /// each time reading of status word debug is finished 
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            
                // Needs at least 8 bytes; pairs are read big-endian, so 0x12, 0x34 become 0x1234
                // in slot 0, and the new array replaces the old one whole.
                ushort[] uiDebugStatusWords = new ushort[4] { 0, 0, 0, 0 };

                for (int i = 0; i < 4; i++)
                {
                    uiDebugStatusWords[i] = (ushort)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
                }
                this.DevReadBackData.uiaDebugStatusWords = uiDebugStatusWords;
        }

        /// <summary>
        /// Add data to Data Grid of eeprom
        /// </summary>
        /// <param name="baStatus"> data which has been read</param>
        /// <param name="uiAddress">the address which data has been read from</param>
       public void AddEepromData(byte[] baStatus,ushort uiAddress)
        {
            // Null data adds nothing. Rows are appended, so a row's position equals its address
            // only when pages arrive in address order from 0 after a clear, which UpdateEepromData
            // relies on.
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    // Hex has no padding (10 gives "A"), and the ASCII column shows the raw byte
                    // as a char, control codes included.
                    EepromData.EepromContent.Add
                        (new EepromData{
                            sAddress = ((uiAddress + i)).ToString(),
                            sValHex = baStatus[i].ToString("X"),
                            sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                            sValDec = baStatus[i].ToString()
                        });
                }
            }
        }
       /// <summary>
       /// //Update Eeprom data which has been written
       /// </summary>
       /// <param name="bVal">data to write</param>
       /// <param name="bAddress">address to write to</param>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // The row is found by position, treating position as the address; an address at or
            // beyond the row count is ignored.
            if (bAddress < EepromData.EepromContent.Count)
                EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
        }
			 /// <summary>
       /// Import user eeprom data as to data 2DG
       /// </summary>
       /// <param name="sFileName">file path</param>
       /// <returns></returns>                
        public Boolean ImportEepromTable(string sFileName)
        {
            // Cleared up front, so any failure below leaves an empty grid.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                // ReadData fills saAddress, saValue and uiDataCount; more than 256 entries is
                // refused after the grid has already been cleared.
                EepromFile.ReadData();
                // Eeprom size is 256 Bytes For this device , so when read size is bigger--> error
               if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;
                
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Each value must parse as a byte: "256" or "abc" throws, and the catch
                    // discards every row added so far, so the import is all or nothing. sValDec
                    // keeps the file's text, so "007" shows as decimal "007" and hex "7".
                    try
                    {
                        EepromData.EepromContent.Add
                         (new EepromData
                          {
                              sAddress = EepromFile.saAddress[i],
                              sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                              sValAscii =Convert.ToChar(
                                         Convert.ToByte(EepromFile.saValue[i])).ToString(),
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
        /// Export datagrid eeprom table
        /// </summary>
        /// <param name="sFileName">file name</param>
        /// <returns></returns>
        public Boolean ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    // For each row, address, hex and decimal go into slots 0, 5 and 6 of one
                    // reusable line buffer before it is written; other slots are not set here. Any
                    // exception returns false.
                    EepromFile.WriteHeader();                    
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[i].sAddress;//address
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[i].sValHex;//val hex
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[i].sValDec;//val dec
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

        /// <summary>
        /// Update the matching Calibration struct var (class Calibration) each time reading 
        /// one of the Calibrations
        /// </summary>
        /// <param name="uiValue">Calibration data</param>
        /// <param name="bCalibrPointer">poiter of the calibration constant</param>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Pointers 17 and above are ignored. The array is read, changed in place and then
            // assigned back through the property.
            if (bCalibrPointer < 17)
            {
                ushort[] uiTep = DevReadBackData.uiaCalibrationConstantsValues;
                uiTep[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiTep;
            }
        }

        /// <summary>
        /// This Fucntion controls the way that the data values are read
        /// </summary>
        /// <returns></returns>
        public bool ReadDeviceData()
        {
            // Nothing is sent while serial communication is off; true means only that the requests
            // were queued.
            if (false == SerialCom_TCP4000_H090.bSerialComEnabled)
            {
                return false;
            }

            // Endless mode needs both the flag and a non-zero interval; the first read runs at
            // once so data does not wait a full interval, and the timer repeats it afterwards.
            if (bReadEndless == true && ulReadInterval != 0)
            {
                tmrRead.IsEnabled = true;
                if (bEnableLogToFile == true)
                    LogToFile.OpenFile(true);
                ChartLogInit();
                ReadAllData();
            }
            else
            {
                // One-shot mode. ReadAllData logs before it sends its requests, so the row written
                // here holds values from earlier replies, not from this read.
                if (bEnableLogToFile == true)
                    LogToFile.OpenFile(true);
                ReadAllData();
                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            return true;
        }
        /// <summary>
        /// This Fucntion stops reading
        /// </summary>
        /// <returns></returns>
        public void ReadDeviceDataStop()
        {
            // Setting 0 through the property also zeroes tmrRead's interval; with bReadEndless
            // false the next tick switches the timer off.
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
                LogToFile.CloseFile();
        }

        /// <summary>
        /// This function defines which data to read from the device
        /// and the way this data will be read 
        /// NOTE: read data are displayed in an event of rx 
        /// and not here, So don't expect to see the read data
        /// values in the GUI here direclty after reading!              
        /// </summary>
        public void ReadAllData()
        {
            // Axes and chart are updated from values already received; the time base is truncated
            // to ushort, so 12.5 s shows as 12.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();

            LogDataToFile();

            // Nineteen read requests are queued in this order; ExecuteRxedMessages decodes their
            // replies one per tick, and they feed the next chart point and log row.
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VIN_L12, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VIN_L23, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VIN_L31, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_FREQ_L12, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_FREQ_L23, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_FREQ_L31, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VOUT, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_IOUT, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_POUT, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VREF, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VINT, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_ERROR_INDICATOR1, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_ERROR_INDICATOR2, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_TAMB, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_TSEC, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_WARNING_INDICATOR, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_STATUS_WORD, 0);
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_DEBUG_STATUS_WORD, 0);
        }
        /// <summary>
        /// Read Vref function used for clearing error
        /// </summary>
        /// <returns></returns>
        public String ReadVout()
        {
            // Requests the Vref channel and, after 200 ms, returns DevReadBackData.uiVref as it
            // stands then; that text changes only once the reply has been executed.
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bDevAddr, C_TCP4000.SEND_VREF, 0);
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }
        #region Log Functions
        /// <summary>
        /// Log data to file,(if EnableLogToFile was on, log to file is on)
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile == true)
            {
                // Slot 0 holds the local time in the current culture's format, slots 1 to 13 the
                // monitor values in eReadbackValueIdx order. A failure while copying is swallowed
                // and the row is still written.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < this.saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                }
                catch { }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enable log to file, if enabled auto create new file each time reading all data is finished
        /// </summary>
        /// <param name="bEnable"></param>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                // The new log object replaces the old one before the directory check, and the flag
                // is set only when ExistFile succeeds, so a missing directory leaves logging off.
                LogToFile = new LogFile_TCP4000_H090(path, extension);
                if (LogToFile.ExistFile(path)) //directory exist
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // LogToFile ends up null; the other uses in this class check bEnableLogToFile
                // first.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }

        #endregion

        public void ReadFWrevision()
        {
            SerialCom_TCP4000_H090.EnableSerialCom(true);
            // Cleared so the display stays empty until the reply; with no search running, that
            // reply sets sFWrev again.
            DevReadBackData.sFWrev = "";
            SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.SEND_FW_REVISION, 0);
        }
        
        public void SetAddressForGUI(byte bAddress)
        {
            // Local only; nothing is sent to the device.
            bDevAddr=bAddress;   
        }

        public string GetDeviceInfo()
        {
            string sDeviceInfo = Environment.NewLine+"   Input Voltage (Line to Line) :      3 x 180 - 528Vac / 47-63Hz  " +  Environment.NewLine +
                                                       Environment.NewLine+
                                 "   Output Voltage (adjustable):        30 - 100Vdc "+ Environment.NewLine +
                                 "   Output Current :                    39A / 45A         "+ Environment.NewLine +
                                 "   Nominal Output Power:               3500W – Low Line (90V/39A) "+ Environment.NewLine +
                                 "                                       4000W – High Line (90V/45A) "+ Environment.NewLine + Environment.NewLine +
                                 "   Operational Temperature:            0 – 55°C of case "+ Environment.NewLine +
                                 "                                       0 - 70°C of ambient ";

            return sDeviceInfo;
        }
        #region  debug function
                /// <summary>
        /// Change specific bit in 2 bytes status word register (debug)
        /// </summary>
        /// <param name="bBit"></param>
        public void ChangeStatusWordBit(byte bBit)
        {

            // The bit number is split into high byte bBit / 16 and low byte bBit % 16, e.g. bit 21
            // gives 0x0105.
            SerialCom_TCP4000_H090.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)(((UInt16)(bBit / 16) << 8) + (UInt16)(bBit % 16)));
        }

        /// <summary>
        /// Low level function used in debug and generic menu to check the own functionality of the device and SW
        /// this function resets the device address to a preparameterized value if pressed two times
        /// </summary>
        public void ResetAddress()
        {
            byte[] baTemp = new byte[2];
            baTemp[0] = 0x33;
            baTemp[1] = 0x55;
            // Sent to address 0xFF rather than bDevAddr, with a fixed two-byte payload.
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(0xFF, C_TCP4000.RESET_ADDRESSING, baTemp, 0);
        }

        /// <summary>
        /// This function sets the device address
        /// </summary>
        /// <param name="uiPSAddr">device address</param>
        public void SetAddress(ushort uiPSAddr)
        {
            // The local address changes before sending and is truncated to a byte (300 becomes
            // 44); the payload is 0x00 then the address, sent to 0xFF.
            this.bDevAddr = (byte)uiPSAddr;
            byte[] baBuffer = new byte[2];
            baBuffer[0] = 0x00;
            baBuffer[1] = this.bDevAddr;
            SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(0xFF, C_TCP4000.ADDRESS_PS, baBuffer, 1);
        }
        /// <summary>
        /// read the whole eeprom
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baData = new byte[0];
            // Cleared first because AddEepromData appends the page replies as they are decoded.
            EepromData.EepromContent.Clear();
            
            for (int i = 0; i < 8; i++)
            {
                // Each page is requested from offset i * 32 with a length argument of 16, half the
                // page length; 8 pages span 256 bytes. The two sleeps add up to 240 ms per page,
                // about 1.9 s blocked in total.
                SerialCom_TCP4000_H090.TxMsg_ReadEepromData(this.bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES),DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2, this.bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
            
        }
        
        /// <summary>
        /// write the whole eeprom
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baData = new byte[16];
            // An empty grid returns false and sends nothing.
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom _temp = new Eeprom();
                    _temp.EepromContent = EepromData.EepromContent;
                    // Only whole 16-row blocks are sent: 40 rows send blocks at 0 and 16 and leave
                    // the last 8 unsent. Block x starts at byte offset 16 * x with a length
                    // argument of 8.
                    for (int x = 0; x < (_temp.EepromContent.Count / 16) ; x++)
                    {
                        for (int i = 0; i < baData.Length; i++)
                        {
                            // sValDec must parse as a byte, otherwise Convert.ToByte throws out of
                            // this method after earlier blocks have already been sent.
                            baData[i] = Convert.ToByte(_temp.EepromContent[i + 16 * x].sValDec);
                        }
                        // With bCustomerOnly set, the caller's flag is ignored and true is sent;
                        // otherwise the caller's flag is sent.
                        if (bCustomerOnly == true)
                            SerialCom_TCP4000_H090.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                        else
                            SerialCom_TCP4000_H090.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baData.Length / 2), baData, bDebugCustomerOnly);
                        Thread.Sleep(100);
                    }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// clear the whole eeprom
        /// </summary>
        public void ClearEeprom()
        {          
            byte[] baData = new byte[16];
            for (int i = 0; i < baData.Length; i++) baData[i] = 0xFF;

            // Sixteen blocks of 16 bytes, all 0xFF, at offsets 0, 16, ..., 240, with an 80 ms
            // pause after each.
            for (int x = 0; x < (DEV_EEPROM_LENGTH_IN_BYTES / 16); x++)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }
        #endregion

        #region Chart
        public void ChartLogInit()
        {
        }

        /// <summary>
        /// Assign the chart idx to the SeriesSourceValueIdx
        /// </summary>
        /// <param name="uiChartIdx"> 1 for series 1 ,2 for series 2 and 3 for series 3</param>
        /// <param name="iReadbackValueIdx">  chart readback value index which one to chart it eg: 0 means vin L12 chart1</param>
        /// <param name="bSeriesEnabled">watch the chart or not</param>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based, so only 1 to 3 are valid; 0 gives index -1 and throws. The
            // plot restarts at time 0 with no points and an unknown maximum, while uiSeriesLength
            // is kept.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            double dbTimeBaseInc;
            // X step in seconds from the millisecond interval, e.g. 250 gives 0.25; with interval
            // 0 each new point lands on the same x.
            dbTimeBaseInc = (double)(this.ulReadInterval) / 1000;
            GC.Collect();
            // A series takes a point only when it is enabled and its source is non-negative; the
            // source picks an entry of saMonitorReadBackValues.
            if ((saChartSeries[0].bSeriesEnabled == true) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dbTimeBaseInc;
                saChartSeries[0].series.Add(new KeyValuePair<Double, Double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Series 0 drops its oldest point once the count reaches uiSeriesLength; with
                // length 0 the new point is removed at once, so the plot stays empty.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    saChartSeries[0].series.RemoveAt(0);
                // A new maximum is stored as the truncated value plus one, e.g. 47.8 gives 48, so
                // the axis top sits above the peak.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }
            if ((saChartSeries[1].bSeriesEnabled == true) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dbTimeBaseInc;
                saChartSeries[1].series.Add(new KeyValuePair<Double, Double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                // Series 1 and 2 trim only when the count exceeds uiSeriesLength, so each keeps up
                // to that many points.
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }

            if ((saChartSeries[2].bSeriesEnabled == true) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dbTimeBaseInc;
                saChartSeries[2].series.Add(new KeyValuePair<Double, Double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }

        /// <summary>
        /// Set the chart series according to the chart range, moreover fit the value to fit the range
        /// number of series = range / read interval
        /// </summary>
        /// <param name="uiChartIdx">chart idx</param>
        /// <param name="uiChartRange">chart range</param>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            // The range is in seconds: range * 1000 / interval points, plus 10% in integer math.
            // Example: range 60 with interval 500 gives 120, then 132. With interval 0 the old
            // length stays.
            if(ulReadInterval != 0)
                saChartSeries[uiChartIdx-1].uiSeriesLength = (ushort)(((uiChartRange * 1000) / (uint)ulReadInterval)*110/100); //Add 10% for memory
            // The count is taken once, so the loop removes count - length of the oldest points,
            // e.g. 150 points with length 132 loses 18; a shorter series is untouched because the
            // bound is then negative.
            ushort uiChartCount=(ushort)saChartSeries[uiChartIdx-1].series.Count;
            for(int i=0;i<(uiChartCount-saChartSeries[uiChartIdx-1].uiSeriesLength);i++)
             saChartSeries[uiChartIdx-1].series.RemoveAt(0);
        }
        #endregion
        #region Calibration Functions

        public void ReadCalibrationConsts()
        {
        }
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
                // The readback lets the reply update
                // DevReadBackData.uiaCalibrationConstantsValues; the pointer is cast to a byte.
                SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
                SerialCom_TCP4000_H090.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Write only; no readback is requested.
            SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void  WriteCalibrationConstToEeprom()
        {
            // Uses the fixed pointer 255 with value 0 instead of a calibration index.
            SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(this.bDevAddr,255, 0);
        }
       
        public bool EnableCalibrationMode()
        {
            // Toggles rather than only enabling: the new state decides whether the fixed value or
            // 0 goes to pointer 254, and the debug status words are reread either way.
            this.bCalibrationModeEnabled = !this.bCalibrationModeEnabled;
            if (bCalibrationModeEnabled == true)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(this.bDevAddr, 254, 43605);
                SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.SEND_DEBUG_STATUS_WORD, 0);
            }
            else if (bCalibrationModeEnabled == false)
            {
                SerialCom_TCP4000_H090.TxMsg_WriteCalibrationData(this.bDevAddr, 254, 0);
                SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(this.bDevAddr, C_TCP4000.SEND_DEBUG_STATUS_WORD, 0);
            }
            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            // Local only; the device is not told.
            this.bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // One request per array slot; the replies come back through CALIBRATION_READ and
            // UpdateCalibrationData.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP4000_H090.TxMsg_ReadCalibrationData(this.bDevAddr,(byte)i,0);
            }        
        }
        #endregion
        #region Other functions and Events
        /// <summary>
        /// This function is the timer tick event for endless
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Follows bReadEndless on each tick, so the timer stops itself once endless reading
            // ends.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless == true)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// This function reads demo values, it is very useful during debug phase
        /// to simulate other functions like plotting charts with 0-1023 level, etc
        /// </summary>
        /// <param name="uiVoltage"></param>
        public void Read(ushort uiVoltage)
        {
            // A count of 1 makes the loop body run once. The value alternates: 1024 sends 200 and
            // anything else sends 1024, with no range check and bStandByEn in the output-enable
            // position.
            UInt32 uiTake0 = 0x1;
            // Sends the alternated output value once.
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;

                SerialCom_TCP4000_H090.TxMsg_SetOutputVoltage(bDevAddr, (Double)uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                
            } while (--uiTake0 > 0);
        }
        
        /// <summary>
        /// add rxed event to message buffer to be execute it later in ExecuteRxedMessages
        /// </summary>
        /// <param name="bAddr">device address</param>
        /// <param name="bEvent">event id</param>
        /// <param name="baData">data</param>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            //buffer full: drop the new event
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            //event type(ID)
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            // Full means head is one slot behind tail: with head 19 and tail 0, (19 + 1) % 20 = 0,
            // so the new event is dropped. The array reference is stored as given.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            //head will point next free element that should be filled with a event
            bDeviceRxMsgEventsBufHead++;
            // Wraps to 0 after slot 19; ExecuteRxedMessages advances the tail the same way.
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// this function is the timer tick event of the tmr 
        /// that calls ExecuteRxedMessages periodically
        /// </summary>
        
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once execution is disabled, the timer is stopped and nothing here restarts it.
            if (bRxMsgExecuteThreadEnable == true)
                ExecuteRxedMessages();
            else
                tmrExecuteRxedData.Stop();
        }
        /// <summary>
        /// Stops reply draining and endless reading; events already queued stay in the buffer.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        /// <summary>
        /// This function is the device rx interpreter
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bMessageType = 0;
            byte bSearchedMessageIndex = 0;
            byte bIndex0 = 0x00;
            ushort uiSetDeviceRatingData = 0;
            Double d = 0;

            // Handles only the oldest pending event, at the tail; an empty buffer (head equal to
            // tail) does nothing.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                // Control bytes below STD_CH are single-channel values; the rest go to the EEPROM,
                // calibration, debug and bootloader cases. In both paths the code is mapped to a
                // channel id through Protocol_TCP4000_H090.saChannels, and with no match the id
                // stays 0.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[C_TCP4000.uiControlOffsetIndex] < C_TCP4000.STD_CH)
                {
                    bMessageType = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[C_TCP4000.uiControlOffsetIndex]; //Save the data inside messagearray, and the index on the RxMessageBuf      
                    for (int i = 0; i < C_TCP4000.uiNrOfSupportedCh; i++) //Save the data inside messagearray, and the index on the RxMessageBuf   
                    {
                        if (bMessageType == Protocol_TCP4000_H090.saChannels[i].bChannel_code)
                        {
                            bSearchedMessageIndex = Protocol_TCP4000_H090.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bSearchedMessageIndex)
                    {
                        case C_TCP4000.SEND_VIN_L12:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[0].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiVinL1 = uiSetDeviceRatingData.ToString("0.0");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVinL12 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_VIN_L23:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[1].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiVinL2 = uiSetDeviceRatingData.ToString("0.0");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVinL23 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_VIN_L31:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[2].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiVinL3 = uiSetDeviceRatingData.ToString("0.0");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVinL31 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_FREQ_L12:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[3].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiFreqL1 = uiSetDeviceRatingData.ToString();
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eFreqL12 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_FREQ_L23:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[4].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiFreqL2 = uiSetDeviceRatingData.ToString();
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eFreqL23 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_FREQ_L31:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[5].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiFreqL3 = uiSetDeviceRatingData.ToString();
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eFreqL31 + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_VOUT:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            // Vout is divided by its channel unit for display and chart, e.g. raw
                            // 9000 with unit 100 gives 90.00, while the log receives the raw
                            // number.
                            d = (Double)((Double)uiSetDeviceRatingData / (Double)Protocol_TCP4000_H090.saChannels[C_TCP4000.SEND_VOUT].uiUnit);
                            saMonitorReadBackValues[7].uiVal = d;
                            DevReadBackData.uiVout = d.ToString("0.00");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVout + 1].sVal = ((Double)uiSetDeviceRatingData).ToString();
                            break;
                        case C_TCP4000.SEND_IOUT:
                            // Unlike Vout, Iout's log slot receives the scaled value.
                            d = (Double)(((Double)SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0) / (Double)Protocol_TCP4000_H090.saChannels[C_TCP4000.SEND_IOUT].uiUnit));
                            saMonitorReadBackValues[8].uiVal = d;
                            DevReadBackData.uiIout = ((Double)d).ToString("0.00");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eIout + 1].sVal = d.ToString();
                            break;
                        case C_TCP4000.SEND_VINT:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            d = (Double)((Double)uiSetDeviceRatingData / (Double)Protocol_TCP4000_H090.saChannels[C_TCP4000.SEND_VINT].uiUnit);
                            saMonitorReadBackValues[10].uiVal = d;
                            DevReadBackData.uiVint = ((Double)d).ToString("0.00");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVint + 1].sVal = ((Double)uiSetDeviceRatingData).ToString();
                            break;
                        case C_TCP4000.SEND_POUT:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            // Pout is kept raw everywhere.
                            saMonitorReadBackValues[9].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiPout = ((Double)uiSetDeviceRatingData).ToString();
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.ePout + 1].sVal = ((Double)uiSetDeviceRatingData).ToString();
                            break;
                        case C_TCP4000.SEND_TAMB:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[6].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiTamb = uiSetDeviceRatingData.ToString("0.0");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eTamb + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_TSEC:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            saMonitorReadBackValues[12].uiVal = uiSetDeviceRatingData;
                            DevReadBackData.uiTsec = uiSetDeviceRatingData.ToString("0.0");
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eTsec + 1].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_VREF:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            // 0xFFFF counts as no reading and leaves everything unchanged.
                            if (uiSetDeviceRatingData != 0xffff)
                            // Here we define the new reference voltage, based on data coming from the device, then define the unit 
                            {
                                // Integer math divides 1000 by the unit first, so unit 100 gives
                                // factor 10 and raw 9000 becomes 90000, inside SetOutputVoltage's
                                // range; a unit above 1000 makes the factor 0. The monitor value
                                // stays raw while the display is scaled.
                                ulVref = (uint)(uiSetDeviceRatingData * (1000/(uint)Protocol_TCP4000_H090.saChannels[C_TCP4000.SEND_VREF].uiUnit)); //For ClearError
                                d = (Double)((Double)uiSetDeviceRatingData / (Double)Protocol_TCP4000_H090.saChannels[C_TCP4000.SEND_VREF].uiUnit);
                                saMonitorReadBackValues[11].uiVal = uiSetDeviceRatingData;
                                DevReadBackData.uiVref = d.ToString("0.00");
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 1].sVal = uiSetDeviceRatingData.ToString();
                            }
                            break;
                        case C_TCP4000.SEND_ERROR_INDICATOR1:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData,out bIndex0);
                            // The raw error, warning and control words go to log slots eVref + 4
                            // to eVref + 7, that is 15 to 18, after the status word at 14.
                            DevReadBackData.uiErrorIndicator1 = uiSetDeviceRatingData;
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 4].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_ERROR_INDICATOR2:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            DevReadBackData.uiErrorIndicator2 = uiSetDeviceRatingData;
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 5].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_WARNING_INDICATOR:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            DevReadBackData.uiWarningIndicator = uiSetDeviceRatingData;
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 6].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.WRITE_CONTROL_WORD:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            DevReadBackData.uiControlWord = uiSetDeviceRatingData;
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 7].sVal = uiSetDeviceRatingData.ToString();
                            break;
                        case C_TCP4000.SEND_STATUS_WORD:
                            uiSetDeviceRatingData =SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);

                            DevReadBackData.uiStatusWord=uiSetDeviceRatingData;
                            ushort uiIndx=uiSetDeviceRatingData;
                            if (bEnableLogToFile == true)
                                LogToFile.saFileLogValues[(int)eReadbackValueIdx.eVref + 3].sVal = uiSetDeviceRatingData.ToString();
                            // UpdateStatusWord stores the word again and refreshes inhibit,
                            // standby and two-phase.
                            UpdateStatusWord(uiIndx);
                            break;
                        case C_TCP4000.SEND_FW_REVISION:
                            // Little-endian: byte 6 is low and byte 7 high, so 0x05, 0x02 gives
                            // 0x0205 = 517.
                            uiSetDeviceRatingData = (ushort)(((ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0x0FF)) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // Outside a search the reply sets this device's revision text; during
                            // a search it lists the replying address, taken from the event, as
                            // unselected.
                            if (bSearchEnabled == false)
                            {
                                DevReadBackData.sFWrev = SerialCom_TCP4000_H090.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            }
                            else
                            {
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress + "         Fw Rev: " + SerialCom_TCP4000_H090.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0), 1);
                                DevReadBackData.DevicesConnectedList.Add(
                                new ConnectedDevice
                                {
                                    sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(),                                                        
                                    uiFwRevision = uiSetDeviceRatingData,
                                    bSelected = false
                                });
                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }
                            break;
                        case C_TCP4000.ADDRESS_PS:
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            // A matching reply keeps bDevAddr and any other value resets it to 0,
                            // e.g. address 5 with reply 7 gives 0.
                            if (bDevAddr == (byte)uiSetDeviceRatingData)
                                bDevAddr = (byte)uiSetDeviceRatingData;
                            else
                                bDevAddr = 0;
                            break;
                    } 
                }
                else
                {
                    bMessageType = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[C_TCP4000.uiControlOffsetIndex];
                    for (byte i = 0; i < C_TCP4000.uiNrOfSupportedCh; i++)
                    {
                        if (bMessageType == Protocol_TCP4000_H090.saChannels[i].bChannel_code)
                        {
                            bSearchedMessageIndex = Protocol_TCP4000_H090.saChannels[i].bChannel_id;
                            break;
                        }
                    }     

                    switch (bSearchedMessageIndex)
                    {
                        case C_TCP4000.EEPROM_RENVILIN_PART_READ:
                            // Both EEPROM parts go into the same grid, at the start address the
                            // parser returns.
                            AddEepromData(SerialCom_TCP4000_H090.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0, out uiSetDeviceRatingData), uiSetDeviceRatingData);
                            break;
                        case C_TCP4000.EEPROM_CUSTOMER_PART_READ:
                            AddEepromData(SerialCom_TCP4000_H090.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0, out uiSetDeviceRatingData), uiSetDeviceRatingData);
                            break;
                        case C_TCP4000.CALIBRATION_READ:
                            // bSearchedMessageIndex is reused here to receive the calibration
                            // pointer.
                            uiSetDeviceRatingData = SerialCom_TCP4000_H090.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0, out bSearchedMessageIndex);
                            UpdateCalibrationData(uiSetDeviceRatingData, bSearchedMessageIndex);
                            break;
                        case C_TCP4000.SEND_DEBUG_STATUS_WORD:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TCP4000_H090.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bIndex0);
                            break;
                        case C_TCP4000.SEND_BOOT_REPLY:
                            if (Bootloader != null || BootloaderBroadcast !=null)
                            {
                                // Chosen by bBroadCastEnabled: single mode passes only the data,
                                // broadcast mode also the replying address.
                                if (bBroadCastEnabled == false)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                else
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;
                    }                       
                }
                // The tail advances even when no case matched, so an unknown message cannot block
                // the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }
        }
        /// <summary>
        /// Calls the DoEvents of the device GUI to execute messages in the que
        /// </summary>
        public override void DoEvents()
        {

            {
                ucDeviceTCP.DoEvents();
            }
        }
        #endregion
        #region message queue functions

        public override void StopCommunication()
        {
            // Endless reading is stopped first, and ucDeviceTCP.ReadBackEnable is then called.
            if(bReadEndless==true)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            // The serial class is static, so clearing its buffer and closing the port affect every
            // device using it.
            SerialCom_TCP4000_H090.ResetTxBuffer();
            SerialCom_TCP4000_H090.EnableSerialCom(false); //Close serial port when Stop Comnm of the Device
            SerialCom_TCP4000_H090.bReadThreadEnable = false;
            SerialCom_TCP4000_H090.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Same shutdown as StopCommunication without the TX buffer reset, plus closing an open
            // log; log errors are swallowed.
            SerialCom_TCP4000_H090.EnableSerialCom(false);
            SerialCom_TCP4000_H090.bReadThreadEnable = false;
            SerialCom_TCP4000_H090.bWriteThreadEnable = false;
            try
            {
                if(bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            catch { }
        }

        public override void EnableCommunication()
        {
            // The port is opened before the base class runs its own enabling.
            SerialCom_TCP4000_H090.EnableSerialCom(true);
            base.EnableCommunication();
        }

        #endregion
        #region Search Bus
        public void SearchBus()
        {
            // Ignored while a search runs. Other devices are stopped and 500 ms pass before this
            // one reopens the port; the list is emptied because each reply adds an entry.
            if (bSearchEnabled == false && tmrSearch.IsEnabled==false)
            {
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);
                this.EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1; //Start with 1 , 0 is preserved to broadcast
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Sends nothing while bRxEnable is true, so each step waits for that flag to clear.
            if (bSearchEnabled == true && SerialCom_TCP4000_H090.bRxEnable ==false)
            {
                // One address per tick, 1 to 127. Progress uses the incremented value: after
                // address 1 it shows 2 * 100 / 127 = 1, after address 127 it shows 12800 / 127 =
                // 100.
                if (bAddressToSearch < 128) //Search for 127 devices
                {
                    SerialCom_TCP4000_H090.TxMsg_ReadChnannelVal(bAddressToSearch, C_TCP4000.SEND_FW_REVISION, 0);
                    bAddressToSearch++;
                    ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch * 100) / 127));
                }
                else if (bAddressToSearch < 150)
                {
                    // Addresses 128 to 149 only count up, giving at least 22 idle ticks before the
                    // finish check.
                    bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so later revision
                    // replies are still added to the list before the search ends.
                    if (SerialCom_TCP4000_H090.NoMoreMessagesExpected() == true)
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
        #endregion

        #region Upload specific Device Functions
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiControlWord = 0;
            byte[] bData = new byte[2];

            for (int i = 0; i < C_TCP4000.uiControlWordBitsCount; i++)
            {
                // Element i becomes bit i for uiControlWordBitsCount bits, so the array must hold
                // at least that many; no local flag changes and no readback is requested.
                uiControlWord |= (ushort)(Convert.ToUInt16(bControlWordBits[i]) << i);
            }
            bData[0] = (byte)(uiControlWord >> 8);
            bData[1] = (byte)(uiControlWord & 0x00FF);

            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            // Each listed address is parsed with Convert.ToByte, so a non-numeric entry or one
            // above 255 throws mid-loop after earlier devices were written.
            if (bSetToAllDevices == true)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + this.DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), C_TCP4000.WRITE_CONTROL_WORD, bData, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + this.bDevAddr.ToString(), 1);
                SerialCom_TCP4000_H090.TxMsg_WriteChnannelVal(bDevAddr, C_TCP4000.WRITE_CONTROL_WORD, bData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }
        #endregion

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Listed unselected, with revision 0.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(),  uiFwRevision = 0, bSelected = false });
        }

        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }
        public ushort GetDeviceToUploadListCount()
        {
            return (ushort)DevReadBackData.DevicesConnectedList.Count();
        }
        /// <summary>
        /// Run the firmware upload to the devices in the connected list
        /// </summary>
        public void RunUpload()
        {    
            
            // Every device is stopped and the shared TX buffer cleared before this device reopens
            // the port.
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();             
                SerialCom_TCP4000_H090.ResetTxBuffer();
            }
            bBroadCastEnabled = true;           
           
            this.EnableCommunication();
            if (bBroadCastEnabled == false)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                // Every listed address, selected or not, goes to the broadcast bootloader.
                byte[] bAddr = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    bAddr[i] = Convert.ToByte( DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(bAddr);
            }
        }
        
        public void BreakUpload()
        {
            if (bBroadCastEnabled == false)
            {
                this.StopCommunication();
                Bootloader.BreakUpload();
            }
            else
            {
                // Communication is stopped before breaking the upload. Broadcast is cleared
                // afterwards only when a single-device Bootloader exists.
                this.StopCommunication();
                BootloaderBroadcast.BreakUpload();
            }
            if (Bootloader != null)
                bBroadCastEnabled = false;
        }

        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            // Zero also ends endless reading, so tmrRead stops at its next tick; a non-zero value
            // leaves bReadEndless as it was.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }  

    }
}
