/*
 * Drives one power supply unit over a serial link by sending it control-word, output-voltage, fan,
 * EEPROM and calibration messages through the static SerialCom_TXP4000_1110G members, and by
 * handling its replies. Replies are queued by AddRxedEvent into a fixed ring. A 10 ms dispatcher
 * timer drains that ring one entry at a time, routing each frame by its channel code into bound
 * readback text, the monitor array, the log columns or the EEPROM and calibration tables. A second
 * timer, enabled by ReadDeviceData, calls ReadAllData on every poll. ReadAllData first charts and
 * logs the monitor values left by earlier replies and then requests fresh ones, so each chart
 * point and log line lags one poll behind its request. The control flags are shared state: the Set
 * methods toggle them locally to build the control word, and status-word replies overwrite three
 * of them.
 */
using System;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization;
using WPFDL;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace JalraRen.TXP4000_1110G
{
    public class Device_TXP4000_1110G : Device_Template
    {
        public Protocol_TXP4000_1110G.RxMessage[] saTxMessageBuf = new Protocol_TXP4000_1110G.RxMessage[Device_TXP4000_1110G.DEV_RX_BUF_SIZE];

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Sizes the reply ring saDeviceRxMsgEventsBuf. The head and tail indices are bytes that
        /// wrap back to 0 when they reach this value, and one slot always stays empty so that a
        /// full ring can be told apart from an empty one.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// The TX buffer size is kept equal to the RX buffer size.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = Device_TXP4000_1110G.DEV_RX_BUF_SIZE;

        /// <summary>
        /// ReadEeprom requests 256 / 32 = 8 pages of this total. ClearEeprom and WriteEeprom work
        /// in half-page blocks of 16 bytes, and ImportEepromTable rejects a file with more entries
        /// than this length.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Readable names for the bSaveToEeprom argument of SetOutputVoltage, which passes that
        /// argument straight into the voltage message.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// When true, ReadEeprom and ClearEeprom address the customer part of the memory.
        /// WriteEeprom sends true whenever this is set and uses its own bDebugCustomerOnly argument
        /// only when this is false.
        /// </summary>
        private bool _bCustomerOnly = false;

        /// <summary>
        /// Reply ring shared by the two ends. AddRxedEvent fills the slot at the head index and
        /// ExecuteRxedMessages consumes the slot at the tail index. Each slot keeps a reference to
        /// the received frame, not a copy of its bytes.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];



        /* device specific items */
        public LogFile_TXP4000_1110G LogToFile = new LogFile_TXP4000_1110G();
        /// <summary>
        /// Used only by the EEPROM import and export. Both set sFilePath just before opening, so
        /// whichever call ran last decides the path.
        /// </summary>
        public EepromFile_TXP4000_1110G EepromFile = new EepromFile_TXP4000_1110G();
       
        private bool _bReadEndless = false;
        /// <summary>
        /// Continuous polling needs this flag and a uiReadInterval above 0 together. tmrRead_Tick
        /// keeps the timer enabled only while it is true, and StopCommunication checks it to decide
        /// whether a running poll must be stopped first.
        /// </summary>
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }


        /// <summary>
        /// Has no initializer, so it stays null until something assigns it. Bootloader replies in
        /// ExecuteRxedMessages are forwarded only when it is non-null.
        /// </summary>
        public Bootloader_TXP4000_1110G Bootloader;

        public System.Threading.Thread RxMsgExecuteThread;

        private bool _bLockThread = true;
        private ushort _uiReadInterval = 0; // in ms
        /// <summary>
        /// Zero means read once. The same value sets the poll timer period, the X step of every
        /// chart point and the sample count in SetSeriesLength, and ClearErrors treats 0 as "no
        /// fresh Vref is arriving".
        /// </summary>
        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }
            set { _uiReadInterval = value;
                // Milliseconds are split into whole seconds and remainder. For example, 2500 gives
                // 2 s and 500 ms.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }

        /* data from control Word */
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        /// <summary>
        /// Only the request flag goes into the control word. b2PhaseEn is what Set2Phase returns
        /// and what UpdateStatusWord overwrites from status bit 7, so the two flags are toggled
        /// together but are set from different sources.
        /// </summary>
        private bool _b2PhaseEnRequest = false;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call flips it to false and sends the
        /// voltage message with output disabled. The next call enables output again.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// Passed in every SetOutputVoltage message. ClearErrors sets it to true for its single
        /// send and then sets it back to false.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        private bool _bDisableFan = false;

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

        /// <summary>
        /// Gates every log write in this class. EnableLog sets it to true only after the log file
        /// is confirmed to exist. While it is false, LogToFile may be null, so each log access
        /// checks this flag first.
        /// </summary>
        public bool _bEnableLogToFile = false;
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// When true, bootloader replies from the ring are consumed without being passed to
        /// Bootloader.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// Ring indices: head equal to tail means empty, and head one slot behind tail, modulo 20,
        /// means full. Only AddRxedEvent moves the head and only ExecuteRxedMessages moves the
        /// tail.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Index 0 is the read-once entry and is not numeric. UpdateReadInterval parses the others
        /// as milliseconds.
        /// </summary>
        public string[] sReadIntervals = new string[] {"once","250","500","1000","2000","5000"};
        /// <summary>
        /// Returns the array itself rather than a copy, so a caller that edits an entry also
        /// changes the choices UpdateReadInterval offers. Every entry after index 0 must stay a
        /// number that Convert.ToUInt16 can parse.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        /// <summary>
        /// Names in this list are ordered differently from saMonitorReadBackValues. For example,
        /// "Vout" is at position 3 here but index 7 there, so a position in this list cannot be
        /// passed as a monitor index.
        /// </summary>
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};


        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }

        

        /// <summary>
        /// Both are DispatcherTimers, so their Tick handlers run on the dispatcher thread that
        /// created them. Any Thread.Sleep on that thread delays polling and reply draining alike.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Passed through unchanged in every output-voltage message. bCalibrationModeEnabled is the
        /// local state that EnableCalibrationMode toggles and DisableCalibrationMode clears.
        /// </summary>
        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;

         /// <summary>
         /// A struct, so saChartSeries entries must be changed through the array index, as in
         /// saChartSeries[0].uiMaxValue = …. Changing a copied element would discard the change,
         /// while the series collection inside is shared by reference.
         /// </summary>
         public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues. A negative value makes UpdateChart skip this
            /// series entirely.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// X position of the latest point in seconds. It is a double even though the
            /// constructor takes a ushort, so fractional steps such as 0.25 s accumulate.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            /// <summary>
            /// Stays 0 until SetSeriesLength runs. At 0, UpdateChart removes every point right
            /// after adding it, so an enabled chart shows nothing until a length is set.
            /// </summary>
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// Charts 1 to 3 in the UI map to entries 0 to 2. All start disabled with source index 0
        /// until SetChartSeriesSource configures them.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {

            new ChartSeries(
                new ObservableCollection<KeyValuePair<double, double>>(),
                0, 0, false),

            new ChartSeries(
                new ObservableCollection<KeyValuePair<double, double>>(),
                0, 0, false),
            new ChartSeries(
                new ObservableCollection<KeyValuePair<double, double>>(),
                0, 0, false),

        };
 
        /// <summary>
        /// One monitored quantity. uiVal is a double, so scaled channels such as Vout keep their
        /// fraction.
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

        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Filled by ExecuteRxedMessages and read by UpdateChart and LogDataToFile. Each position
        /// must stay in step with eReadbackValueIdx, because replies are written by enum index.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
        {
            new MonitorReadBackValue("Vin L12",           0 ,0,false),
            new MonitorReadBackValue("Vin L23",           0 ,0,false),
            new MonitorReadBackValue("Vin L31",           0 ,0,false),
            new MonitorReadBackValue("Freq L12",          0 ,0,false),
            new MonitorReadBackValue("Freq L23",          0 ,0,false),
            new MonitorReadBackValue("Freq L31",          0 ,0,false),
            new MonitorReadBackValue("Tamb",              0 ,0,false),
            new MonitorReadBackValue("Vout",              0 ,0,false),
            new MonitorReadBackValue("Iout",              0 ,0,false),
            new MonitorReadBackValue("Pout",              0 ,0,false),
            new MonitorReadBackValue("Vint",              0 ,0,false),
            new MonitorReadBackValue("Vref",              0 ,0,false),
            new MonitorReadBackValue("Tsec",              0 ,0,false),
            new MonitorReadBackValue("FanSpeed",          0 ,0,false),
            new MonitorReadBackValue("Vmargin",           0 ,0,false),
        };
       
        

         /// <summary>
         /// This order is the index into saMonitorReadBackValues, and the log column is this index
         /// plus 1.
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
            eTsec,
            eFanSpeed,
            eVmargin,
        };
         /// <summary>
         /// Channel ids produced by the saChannels lookup in ExecuteRxedMessages and passed as the
         /// channel argument of the read and write requests. They also index
         /// Protocol_TXP4000_1110G.saChannels directly when a unit is read, so table position and
         /// id must agree. Declaration order does not matter, only the values do.
         /// </summary>
         enum eRxChannelList
         {
             eVin_LineL1 = 4,
             eVin_LineL2 = 5,
             eVin_LineL3 = 6,
             eVref = 3,
             eVin_FreqL1 = 7,
             eVin_FreqL2 = 8,
             eVin_FreqL3 = 9,
             eVout = 0,
             eIout = 1,
             ePout = 2,
             eVint = 10,
             eFanRPM = 11,
             eVMargin = 12,
             eErrorIndicator1 = 13,
             eErrorIndicator2 = 14,
             eWarninfIndicator = 15,
             eBldAddress = 16,
             eDebugStatusWords = 27,
             eEepromData = 25,
             eEepromDataCustomer = 26,
             eControlWord = 19,
             eTamb = 22,
             eStatusWord = 21,
             eFanSpeed = 24,
             eTsec = 23,
            /// <summary>
            /// This shares value 27 with eDebugStatusWords. The reply is routed by whichever switch
            /// handles 27, and that is the debug-status case.
            /// </summary>
            eCalibrationMode = 27,
            eCalibrationTable = 28,
             eBldWrite = 29,
             eFwRev = 18,
             eChannelCount = 30,
         };

        public enum eRxMsgEvents   
        {
            eEvtGetVout,            //reply message from power supply
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,           //Bootloader (loader mode) broadcast read write enable/disable
            eEvtBldReply,           //reply from bootloader in loader mode
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount,

        };

        /// <summary>
        /// One queued reply. The channel code sits at baData index 6, and the RxMsg_ helpers
        /// extract the value and sender address from the same frame.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// The same object as the base ucDevice, cast once here so that device-specific members
        /// such as the chart axes and the interval combo boxes can be reached.
        /// </summary>
        private ucDevice_TXP4000_1110G ucDeviceTCP;  

        /********************************************************************************************/
        /* Public Functions */
        /********************************************************************************************/
        /* Constructors */

        ///<summary>
        ///class constructor for AC/DC device 
        /// </summary>
        /// <param name="ucDev"> reference to gui device, it does not have deviceId in it</param>
        /// <param name="bDeviceAddress">device I2C address (MSB bit not set i.e. is 7bit address)</param>
        public Device_TXP4000_1110G(ucDevice_TXP4000_1110G ucDev, byte bDeviceAddress)
        {
            // The address is stored before DeviceInitialize. When no control is supplied, a
            // default one is created, and the cast below cannot fail because ucDevice was just
            // assigned an object of that type.
            bDevAddr = bDeviceAddress;
            
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_TXP4000_1110G();
            ucDeviceTCP = (ucDevice_TXP4000_1110G)ucDevice;
            
        }

        ///<summary>
        ///class constructor for AC/DC device 
        /// </summary>
        /// <param name="sDeviceName">device name e.g. "TXP"</param>
        /// <param name="bDevId">0/1 for the two devices that can be connected</param>
        /// <param name="bDeviceAddress">device I2C address (MSB bit not set i.e. is 7bit address)</param>
        public Device_TXP4000_1110G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            
            sDevName = sDeviceName;
            
            DeviceInitialize();
            // The control receives this device so it can call back into it, together with the
            // name, id and address it displays.
            ucDevice = new ucDevice_TXP4000_1110G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TXP4000_1110G)ucDevice;
           
        }

        //Device Initialization
        public void DeviceInitialize()
        {
           
            /* inicijalizacija template dijela device klase */
            bMultiViewSupported = true;
            // tmrExecuteRxedData_Tick checks this on every tick and stops its timer once the flag
            // becomes false.
            bRxMsgExecuteThreadEnable = true;

            /* inicijalizacija device dijela device klase */
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // The timer is started and then immediately disabled, so it only runs once
            // ReadDeviceData enables it.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // At one message per 10 ms tick, draining the 22 replies that ReadAllData requests
            // takes at least 220 ms. At the 250 ms interval, that leaves little slack before the
            // next poll.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0,10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // This raises the priority of the dispatcher thread that owns the timer, which is the
            // UI thread, not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            // Goes through the setter, so the 1 s interval set above is replaced by the same 1000
            // ms derived from this value.
            uiReadInterval = 1000;

            // Every series starts at time 0 with a single placeholder point at (-1, -1).
            // SetChartSeriesSource clears that point when a source is chosen.
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

               //second entry to initiate chart
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }
       
        public override void SelectTab(byte bIdx)
        {
            // The UI is switched first and only then is the index recorded in the base
            // bLastSelectedTab.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
       
        public void SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // The third argument is always true here, while SetStandByAllConnectedPS passes
            // bOutputEnAllConnectedPS in that position. Error clearing follows whatever
            // bClearErrorsAllConnectedPS holds at the moment of the call.
            SerialCom_TXP4000_1110G.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        public void SetStandByAllConnectedPS()
        {
            // This toggles the shared output-enable flag and sends voltage 0 together with it,
            // then asks for the status word so the GUI can follow.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TXP4000_1110G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eStatusWord, 0);
        }
        
        /// <summary>
        /// Control-word toggles all follow the same pattern: flip one local flag, rebuild the whole
        /// word from all flags, send it as two bytes, wait, then request the word back. The return
        /// value is the local flag, not the device's confirmation. The reply only updates
        /// DevReadBackData.uiControlWord and does not change any flag.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
            
            // Starting from defaults, with no flag set and no 2-phase request, enabling standby
            // gives 0x0001 | 0x0008 = 0x0009. That is sent as bytes 0x00 and 0x09.
            bStandByEn = !bStandByEn;
            uiControlData = CreateControlWord(false);
            // The word is sent high byte first.
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);
          
            // The 100 ms pause gives the write time to land before the control word is read back.
            // It blocks the calling thread.
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, uiControlData);
            return bStandByEn;
        }

        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
            
            // With all other flags at their defaults, enabling inhibit gives 0x0002 | 0x0008 =
            // 0x000A.
            bInhibitEn = !bInhibitEn;

            uiControlData = CreateControlWord(false);
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
            
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);
            System.Threading.Thread.Sleep(100);
            // Channel 19 here is the same value as eRxChannelList.eControlWord, so this reads back
            // the control word like the other toggles do.
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlData);
            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
            
            // From defaults, the request flips to true, so bit 2 turns on and bit 3 turns off: the
            // word 0x0008 becomes 0x0004.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;

           

            uiControlData = CreateControlWord(false);
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
           
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, uiControlData);
            return b2PhaseEn;
        }

        public bool DisableFan()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
            
            // From defaults, disabling the fan gives 0x0020 | 0x0008 = 0x0028.
            bDisableFan = !bDisableFan;
            uiControlData = CreateControlWord(false);
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
            
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, uiControlData);
            return bDisableFan;
        }

        /// <summary>
        /// No flag is toggled. The current flags are sent with bit 15 added, so the defaults give
        /// 0x8008. The method always returns true.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
          
            uiControlData = CreateControlWord(true);
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
            
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, uiControlData);
            return true;
        }

        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            ushort uiControlData = 0;
            
            // From defaults, enabling OVP gives 0x0010 | 0x0008 = 0x0018.
            bOVPEn = !bOVPEn;

            uiControlData = CreateControlWord(false);
            baData[0] = (Byte)(uiControlData >> 8);
            baData[1] = (Byte)(uiControlData & 0xFF);
            
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, baData, 1);

            System.Threading.Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, uiControlData);
            return bOVPEn;
        }

        /// <summary>
        /// Control word bits are laid out as follows. Bit 0 is standby, bit 1 is inhibit, bit 2 is
        /// the 2-phase request, and bit 3 is its complement. Bit 4 is OVP, bit 5 is fan disable,
        /// and bit 15 asks the unit to save. For example, standby and OVP set with no 2-phase
        /// request give 0x0019.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort uiControlData = 0;
            uiControlData |= Convert.ToUInt16(bStandByEn);
            uiControlData |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlData |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bit 3 is always the inverse of bit 2, so exactly one of the two is set.
            uiControlData |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlData |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);
            uiControlData |= (ushort)(Convert.ToUInt16(bDisableFan) << 5);

            if(bSave)
            {
                // Bit 15 is set only by SaveControlConfiguration.
                uiControlData |= 0x8000;
            }
            
            return uiControlData;
        }
        public bool ClearErrors()
        {
            string sVref = "";
            bClearErrorsAllConnectedPS = true;
            // With no periodic polling Vref may be stale, so it is requested, one queued reply is
            // processed, and the code waits. The voltage is then re-sent with the clear flag set.
            if(uiReadInterval==0)
            {
              sVref = ReadVout();
              ExecuteRxedMessages();
              System.Threading.Thread.Sleep(200);
            }
              // DevReadBackData.uiVref holds text, so it must parse as a number. The clear flag is
              // only true during this one send.
              SetOutputVoltage(Convert.ToDouble(DevReadBackData.uiVref), false);
              bClearErrorsAllConnectedPS = false;
              return true;
        }

        /// <summary>
        /// The value is packed high byte first, like the control word. For example, a duty of 75
        /// becomes 750, sent as 0x02 and 0xEE. Only the eFanSpeed reply handler scales it back. The
        /// method always returns true.
        /// </summary>
        public bool SetFanSpeed(ushort uiDuty)
        {
            // Duty is sent in tenths. For example, 50 is sent as 500. Inputs above 6553 wrap
            // around in the ushort.
            uiDuty = (ushort)(uiDuty *10);
            byte[] baData = new byte[2];
            baData[0] = (Byte)(uiDuty >> 8);
            baData[1] = (Byte)(uiDuty & 0xFF);

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, (byte)eRxChannelList.eFanSpeed, baData,1);
          return true;
        }

        /// <summary>
        /// Called from the status-word reply handler. For example, status 0x0060 sets inhibit (bit
        /// 5, 0x20) and standby (bit 6, 0x40) and clears 2-phase, while b2PhaseEnRequest is left
        /// untouched.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;

            // Status bits 5, 6 and 7 mirror inhibit, standby and 2-phase. This overwrites the
            // local toggles, so the next control word is built from the unit's state.
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);

            return true;
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            // This expects at least 8 bytes and reads them as four big-endian words. For example,
            // bytes 0x12 0x34 give 0x1234.
            ushort[] usaStatus = new ushort[4];

            for(int i=0; i<usaStatus.Length; i++)
            {
                 usaStatus[i] = (ushort)((baStatus[i*2]<<8) + baStatus[i*2+1]);
            }

            DevReadBackData.uiaDebugStatusWords = usaStatus;
        }

        /// <summary>
        /// Rows are appended in arrival order, not placed by address, so the table's order follows
        /// the order in which pages arrive. The hex text has no leading zero: 10 becomes "A" and
        /// 255 becomes "FF". A null payload adds nothing.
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
        /// Replaces a row in place, which assumes the row position equals the byte address, as it
        /// does after a full 256-byte read. Addresses beyond the current row count are ignored.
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
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                // Values are parsed as decimal text, so "200" becomes hex "C8" and ASCII 'È'. The
                // address and the decimal text are copied from the file exactly as written.
                EepromFile.ReadData();
                // A file with more than 256 entries is rejected, but the earlier Clear has already
                // emptied the table, and the file stays open.
                if(EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }		
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Any value that does not parse as a byte empties the whole table, so an
                    // import is all or nothing.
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
                // A file that cannot be opened still leaves the table empty, and CloseFile is
                // called on this path too.
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
        /// <summary>
        /// Each row becomes one line with the address in column 0, hex in column 5 and decimal in
        /// column 6. Import recomputes hex and ASCII from the single value it reads, so only the
        /// address and the value have to survive the round trip.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    // Only columns 0, 5 and 6 of the line buffer are filled. The other columns
                    // keep whatever they held before.
                    for (uint i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = EepromData.EepromContent[(int)i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = EepromData.EepromContent[(int)i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = EepromData.EepromContent[(int)i].sValDec;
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
                return false;
        }

        /// <summary>
        /// Called for every calibration-table reply. Pointers at 19 or above, such as the 254 and
        /// 255 command pointers, never reach the array.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Only pointers 0 to 18 are accepted. The array is reassigned so the binding sees a
            // set.
            if(bCalibrPointer < 19)
            {
                ushort[] tmp = DevReadBackData.uiaCalibrationConstantsValues;
                tmp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = tmp;
            }
        }
        
        /* device specific functions */
        public bool ReadDeviceData()
        {
            // Returns false and sends nothing while serial communication is disabled. In endless
            // mode the first poll runs at once and the log file stays open until
            // ReadDeviceDataStop. In single mode the log line is written from the values of
            // earlier replies, because ReadAllData logs before it requests.
            if (SerialCom_TXP4000_1110G.bSerialComEnabled)
            {
                // Continuous reading needs an interval above 0. Otherwise a single poll is done,
                // with the log opened and closed around it.
                if (bReadEndless && (uiReadInterval>0))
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
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Setting the interval to 0 also sets the timer period to 0 through the setter. The next
        /// tick sees bReadEndless false and disables the timer. A later endless read needs a
        /// non-zero interval set again.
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
        /// The order is fixed: axes, chart and log use the current monitor values, and only then
        /// are 22 channel reads requested. Their replies are applied later by ExecuteRxedMessages,
        /// so this poll's chart point and log line show the previous poll's data.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_LineL1, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_LineL2, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_LineL3, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_FreqL1, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_FreqL2, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVin_FreqL3, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVout, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eIout, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.ePout, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVref, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVint, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eErrorIndicator1, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eErrorIndicator2, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eTamb, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eTsec, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eWarninfIndicator, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eControlWord, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eStatusWord, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eCalibrationMode, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eFanRPM, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eFanSpeed, 0);
             SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVMargin, 0);
           
        }
        /// <summary>
        /// Requests the eVref channel and returns the stored Vref text after 200 ms. The text
        /// changes only when ExecuteRxedMessages processes the reply, so the value returned can be
        /// the earlier one.
        /// </summary>
        public string ReadVout()
        {
          SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eVref, 0);
          System.Threading.Thread.Sleep(200);
          return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Writes to saLogFileData, a different array from the saFileLogValues slots that
        /// ExecuteRxedMessages fills. The empty catch means that if saLogFileData is shorter, the
        /// line is still written with whatever fit.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the timestamp and monitor value i goes to column i+1. This needs
                // saLogFileData to have at least 16 slots.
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

        /// <summary>
        /// When enabled, a new LogFile_TXP4000_1110G replaces the current one. The header is
        /// written and logging switches on only when ExistFile confirms the path, otherwise the
        /// flag keeps its previous value.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TXP4000_1110G(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // LogToFile becomes null here, so it must be recreated by EnableLog(true) before
                // any further logging.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }

      
        /// <summary>
        /// Serial communication is switched on first, and the shown revision is blanked so that the
        /// UI stays empty until the eFwRev reply fills it through RxMsg_SendFwValue.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TXP4000_1110G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eFwRev, 0);
         }

        /// <summary>
        /// Every later message from this device, and the eBldAddress reply check, use this new
        /// address.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }
        
        public string GetDeviceInfo()
        {
            string sDeviceInfo = Environment.NewLine
                + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine
                + "   Output Voltage (adjustable):        110Vdc " + Environment.NewLine
                + "   Output Current :                    36A         " + Environment.NewLine
                + "   Nominal Output Power:               4000W (110V/36A) " + Environment.NewLine + Environment.NewLine
                + "   Operational Temperature:            -20...55°C of ambient ";
            return sDeviceInfo;
        }

        /// <summary>
        /// The largest input, 255, gives 0x0F0F, so the word index in the high byte stays between 0
        /// and 15.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            // Encodes a bit number 0 to 255 as word index in the high byte and bit in the low
            // byte. For example, bit 37 gives 0x0205.
            SerialCom_TXP4000_1110G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((bBit / 16) << 8) + bBit % 16));
        }


        /// <summary>
        /// Page start addresses run 0, 32, …, 224 and all fit in a byte. At 240 ms per page, the
        /// eight requests block the calling thread for about 1.9 s.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baData = new byte[] { };

            EepromData.EepromContent.Clear();
            // This requests 8 pages of 32 bytes, 256 in all. The length argument is 16, half the
            // page, so it is presumably counted in words. Replies arrive asynchronously through
            // AddEepromData.
            for (int i = 0; i < 8; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
    
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }
        /// <summary>
        /// tmpData shares the same collection object, so the loop reads the live table. A table
        /// with fewer than 16 rows sends nothing but still returns true. For example, 10 rows give
        /// 10 / 16 = 0 blocks.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom tmpData = new Eeprom();
                tmpData.EepromContent = EepromData.EepromContent;

                // Data is written in 16-byte blocks, and a remainder smaller than 16 bytes is not
                // sent. For example, 256 entries give 16 blocks.
                for (int i = 0; i < tmpData.EepromContent.Count / baData.Length; i++)
                {
                    for (int j = 0; j < baData.Length; j++)
                    {
                        // sValDec must parse as a byte or this throws. The byte address is block ×
                        // 16, so it wraps above 255.
                        baData[j] = Convert.ToByte(tmpData.EepromContent[j + baData.Length * i].sValDec);
                    }
                    if (bCustomerOnly)
                    {
                        SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(baData.Length * i), (byte)(baData.Length / 2), baData, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(baData.Length * i), (byte)(baData.Length / 2), baData, bDebugCustomerOnly);
                    }
                   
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
        /// Sixteen 16-byte blocks at 80 ms each block the caller for about 1.3 s. Only
        /// bCustomerOnly decides which memory part is cleared.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];

            for (int i = 0; i < baData.Length; i++)
                baData[i] = 255;

            // This covers 256 / 16 = 16 blocks, filling them with 0xFF. The customer flag selects
            // which part of the device memory is addressed.
            for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / baData.Length; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(baData.Length * i), (byte)(baData.Length / 2), baData,bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
            
        }
        
        public void ChartLogInit()
        {
        }

        /// <summary>
        /// The chart index is 1-based, and 0 underflows to an invalid array index.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {


            // The source, enable flag, time base and maximum all reset together, and the
            // placeholder point is cleared. uiSeriesLength is kept, so an earlier SetSeriesLength
            // call still applies.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
          
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

       
        public void UpdateChart()
        {
            // The X step is the poll interval in seconds, so the time axis assumes every tick
            // arrives on time.
            double dtNewTime = ((double)uiReadInterval / 1000);
            GC.Collect();
          
            // The source index is cast to byte for the array access. The >= 0 check above is what
            // keeps a negative index from being cast into a large one.
            if (saChartSeries[0].bSeriesEnabled && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase = saChartSeries[0].uiChartTimeBase + dtNewTime;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Series 0 trims at length or more, while series 1 and 2 trim only above it, so
                // series 0 holds one point fewer.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                  
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The axis maximum only grows, as the value plus 1 truncated to ushort. It is
                    // reset by SetChartSeriesSource.
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            } 

            if (saChartSeries[1].bSeriesEnabled && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                // At a 500 ms interval the X values go 0.5, 1.0, 1.5 and so on. They restart at 0
                // only when SetChartSeriesSource resets the time base.
                saChartSeries[1].uiChartTimeBase = saChartSeries[1].uiChartTimeBase + dtNewTime;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                // For example, a reading of 109.7 truncates to 109 and stores 110. A later 109.9
                // is not above 110, so the maximum stays there.
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (saChartSeries[2].bSeriesEnabled && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase = saChartSeries[2].uiChartTimeBase + dtNewTime;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }

        }

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {

            if (uiReadInterval > 0)
            {
                // The series holds the chart range plus 10 % worth of samples. For example, 60 s
                // at 500 ms gives 120 × 110 / 100 = 132 points. With interval 0 the previous
                // length is kept.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uint)uiChartRange * 1000 / uiReadInterval) * 110 / 100);
            }
            // The count is taken once, so the loop removes exactly count minus length of the
            // oldest points. For example, 150 points against a length of 132 removes 18.
            ushort uiSeriesCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;

            // If the series is already shorter than the length, the difference is negative and
            // nothing is removed.
            for (int i = 0; i < (uiSeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // The value is written and the same pointer is requested straight back, so the reply
            // updates uiaCalibrationConstantsValues through UpdateCalibrationData. The pointer is
            // truncated to a byte, so 256 wraps to 0.
            SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TXP4000_1110G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Writes the value with no read-back, so the displayed calibration table does not
            // change until it is read again.
            SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Sends pointer 255 with data 0 and requests no reply.
            SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr,255, 0);
        }

        public bool EnableCalibrationMode()
        {
            // The returned value is the local toggle. Both branches request the eCalibrationMode
            // channel afterwards, and that reply is handled by whichever case shares its channel
            // value.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            if (bCalibrationModeEnabled)
            {
                // Writing to pointer 254 switches calibration mode on with this key and off with
                // 0. Pointer 255 in WriteCalibrationConstToEeprom is a separate command.
                SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, 254, 43605);
                SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eCalibrationMode, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, 254, 0);
                SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eRxChannelList.eCalibrationMode, 0);
            }
            return bCalibrationModeEnabled;

            
        }

        public bool DisableCalibrationMode()
        {
            
            // Only the local flag is cleared and nothing is sent. The next EnableCalibrationMode
            // call therefore flips the flag to true and sends the enable key.
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
          
            // One request per array element, each with data 0. The replies come back as
            // calibration-table frames and are written by UpdateCalibrationData.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_ReadCalibrationData(bDevAddr, (Byte)i, 0);
            }

          
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer stops itself once bReadEndless is cleared.
            tmrRead.IsEnabled = bReadEndless;
            
            if (bReadEndless)
            {
                // Runs on the dispatcher thread, so the 22 requests are sent between UI events and
                // reply draining.
                ReadAllData();
            }
        }
        /// <summary>
        /// Producer side of the ring of DEV_RX_BUF_SIZE entries. At most 19 events wait between
        /// two drains; a twentieth event is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // With head 19 and tail 0, (19 + 1) % 20 = 0 equals the tail, so the event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // The data array is stored by reference. ExecuteRxedMessages later reads index 6 and
            // beyond, so the frame must hold at least 7 bytes.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }
       
        /// <summary>
        /// When the flag is false the timer is stopped rather than just skipped, so later ticks do
        /// not run.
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
        /// Both timers stop, but entries already queued stay in the ring until ExecuteRxedMessages
        /// runs again.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        public void ExecuteRxedMessages()
        {
            byte bChannel = 0;
            byte bChannelIdx = 0;
            ushort uiReadValue = 0;
            Int16 iiReadValue = 0;
            double dVal = 0;
            //helper variables
            byte bAddressRxl ;
            byte bIdx;
            ushort uiAddressEE;
            ushort uiStatusWord;
            
            // Head equal to tail means the ring is empty. Only one entry is handled per call, so
            // one 10 ms timer tick drains at most one message.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                // Entries with a channel byte below 230 carry a single channel value and go
                // through the first switch. Higher codes carry EEPROM, debug, calibration or
                // bootloader payloads and go through the second switch.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)        // put it into rx buffer
                {
                    // The lookup scans only the first 30 entries of saChannels, which must
                    // therefore hold every channel code this device can reply with.
                    bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // The channel code from the frame is turned into a channel id by a linear
                    // search of the first 30 table entries. If no entry matches, bChannelIdx stays
                    // 0 and the frame is handled as the Vout channel.
                    for (byte i = 0; i < 30; i++)
                    {
                        if (bChannel == Protocol_TXP4000_1110G.saChannels[i].bChannel_code)
                        {
                            bChannelIdx = Protocol_TXP4000_1110G.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannelIdx)
                    {
                       
                        case (byte)eRxChannelList.eVin_LineL1:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiReadValue;
                            DevReadBackData.uiVinL1 = uiReadValue.ToString();
                            // Monitor value i is logged in column i + 1, so Vin L12 at index 0
                            // goes to column 1.
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL12 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVin_LineL2:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiReadValue;
                            DevReadBackData.uiVinL2 = uiReadValue.ToString();;
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL23 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVin_LineL3:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiReadValue;
                            DevReadBackData.uiVinL3 = uiReadValue.ToString();;
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL31 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVin_FreqL1:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = uiReadValue;
                            DevReadBackData.uiFreqL1 = uiReadValue.ToString();;
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL12 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVin_FreqL2:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiReadValue;
                            DevReadBackData.uiFreqL2 = uiReadValue.ToString();;
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL23 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVin_FreqL3:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiReadValue;
                            DevReadBackData.uiFreqL3 = uiReadValue.ToString();;
                            if(bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL31 + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVout:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            // Raw counts are divided by the channel's unit to get engineering
                            // units. For example, a raw value of 1100 with a unit of 10 gives
                            // 110.0.
                            dVal = (double)uiReadValue / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eVout].uiUnit;
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = dVal;
                            DevReadBackData.uiVout = dVal.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVout + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eIout:
                            dVal = ((double)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl) / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eIout].uiUnit);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = dVal;
                            DevReadBackData.uiIout = dVal.ToString();;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eIout + 1].sVal = (dVal).ToString();
                            break;
                        case (byte)eRxChannelList.eVint:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            dVal = (double)uiReadValue / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eVint].uiUnit;
                            // The monitor array and the log store the raw count here, while the
                            // bound text shows the scaled value.
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = uiReadValue;
                            DevReadBackData.uiVint = dVal.ToString();;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVint + 1].sVal = (uiReadValue).ToString();
                            break;
                      
                        case (byte)eRxChannelList.ePout:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = uiReadValue;
                            DevReadBackData.uiPout = uiReadValue.ToString();;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.ePout + 1].sVal = (uiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eTamb:
                            // The cast makes the raw value signed, so 0xFFF6 reads as -10 for both
                            // temperatures.
                            iiReadValue = (Int16)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = iiReadValue;
                            DevReadBackData.uiTamb = iiReadValue.ToString();;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eTamb + 1].sVal = (iiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eTsec:
                            iiReadValue = (Int16)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = iiReadValue;
                            DevReadBackData.uiTsec = iiReadValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eTsec + 1].sVal = (iiReadValue).ToString();
                            break;
                        case (byte)eRxChannelList.eVref:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            
                            // A raw value of 0xFFFF is treated as "no value", so the previous Vref
                            // is kept.
                            if (uiReadValue != 0xFFFF)
                            {
                                //not all power supplies have this
                                dVal = (double)uiReadValue / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eVref].uiUnit;
                                saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = dVal;
                                DevReadBackData.uiVref = dVal.ToString();
                                if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVref + 1].sVal = (dVal).ToString();
                            }
                            
                            break;
                        // Non-monitor channels use fixed log columns: status word 14, error
                        // indicators 15 and 16, warning 17, control word 18, fan rpm 19, fan duty
                        // 20 and Vmargin 21.
                        case (byte)eRxChannelList.eErrorIndicator1:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            DevReadBackData.uiErrorIndicator1 = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = (uiReadValue).ToString();
                            break;

                        case (byte)eRxChannelList.eErrorIndicator2:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            DevReadBackData.uiErrorIndicator2 = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = (uiReadValue).ToString();
                            break;

                        case (byte)eRxChannelList.eWarninfIndicator:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            DevReadBackData.uiWarningIndicator = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = (uiReadValue).ToString();
                            break;

                        case (byte)eRxChannelList.eControlWord:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            // Only the readback text is updated. Unlike the status word, this
                            // reply leaves the local control flags unchanged.
                            DevReadBackData.uiControlWord = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = (uiReadValue).ToString();
                            break;

                        case (byte)eRxChannelList.eStatusWord:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            DevReadBackData.uiStatusWord = uiReadValue;
                            uiStatusWord = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = (uiReadValue).ToString();
                            // This is the path by which the device's real inhibit, standby and
                            // 2-phase state replaces the locally toggled flags.
                            UpdateStatusWord(uiStatusWord);
                            break;

                        case (byte)eRxChannelList.eFwRev://fw version
                            // These two bytes give a little-endian word that is overwritten by
                            // nothing and not used afterwards. The shown revision text comes from
                            // RxMsg_SendFwValue.
                            uiReadValue = (ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF);
                            uiReadValue +=  (ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7]<<8);
                            DevReadBackData.sFWrev = SerialCom_TXP4000_1110G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            break;

                     
                        case (byte)eRxChannelList.eBldAddress:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            
                            // The address is kept only when the reply echoes the current address.
                            // Any other reply sets the address to 0.
                            if (bDevAddr == (byte)uiReadValue)
                            {
                                bDevAddr = (byte)uiReadValue;
                            }
                            else
                            {
                                bDevAddr = 0;
                            }
                            break;

                        // The fan RPM reply fills the monitor slot named FanSpeed, while the duty
                        // reply below only updates bound text and log column 20.
                        case (byte)eRxChannelList.eFanRPM:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            DevReadBackData.uiFanSpeedRpm = uiReadValue.ToString();;
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanSpeed].uiVal = uiReadValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[19].sVal = (uiReadValue).ToString();
                            break;

                        case (byte)eRxChannelList.eFanSpeed:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            // A raw value of 0xFFFF means no duty reading. Otherwise the duty is
                            // scaled down by the channel unit, the inverse of the ×10 applied in
                            // SetFanSpeed.
                            if (uiReadValue != 0xFFFF)
                            {
                                uiReadValue = (ushort)(uiReadValue / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eFanSpeed].uiUnit);
                                DevReadBackData.uiFanSpeedDuty = uiReadValue.ToString();
                                if (bEnableLogToFile) LogToFile.saFileLogValues[20].sVal = (uiReadValue).ToString();
                            }
                            break;

                        case (byte)eRxChannelList.eVMargin:
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            dVal = ((double)uiReadValue / Protocol_TXP4000_1110G.saChannels[(byte)eRxChannelList.eVMargin].uiUnit);
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVmargin].uiVal = dVal;
                            DevReadBackData.uiVmargin = dVal.ToString();;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[21].sVal = (uiReadValue).ToString();

                            break;
                    }
                }
                else
                {
                    // Frames at code 230 or above use the same lookup, but their payloads are
                    // parsed by the specialised RxMsg_ helpers instead of as one channel value.
                    bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (byte i = 0; i < 30; i++)
                    {
                        if (bChannel == Protocol_TXP4000_1110G.saChannels[i].bChannel_code)
                        {
                            bChannelIdx = Protocol_TXP4000_1110G.saChannels[i].bChannel_id;
                            break;
                        }
                    }


                    switch (bChannelIdx)
                    {
                        
                        case (byte)eRxChannelList.eEepromData:
                        case (byte)eRxChannelList.eEepromDataCustomer:
                            // Both EEPROM parts feed the same table. The byte address parsed from
                            // the frame becomes the first row's address label.
                            AddEepromData(SerialCom_TXP4000_1110G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl, out uiAddressEE),uiAddressEE);
                            break;
                        case (byte)eRxChannelList.eDebugStatusWords:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TXP4000_1110G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl);
                            break;
                        case (byte)eRxChannelList.eCalibrationTable:
                            // The helper returns the value and puts the table pointer in bIdx,
                            // which UpdateCalibrationData range-checks.
                            uiReadValue = SerialCom_TXP4000_1110G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddressRxl, out bIdx);
                            UpdateCalibrationData(uiReadValue, bIdx);
                         
                        break;

                        case (byte)eRxChannelList.eBldWrite:
                            
                            if(Bootloader != null)
                            {
                                if (!bBroadCastEnabled)
                                {
                                    // The full raw frame is handed over, so the bootloader parses
                                    // its own reply format.
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                                else
                                {
                                }
                            }
                            break;
                        }
                   
                    
                }
                // The tail advances and wraps even when the channel was not recognised, so an
                // unknown frame is dropped rather than left blocking the ring.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            // Delegates to the control, which owns the UI message pumping.
            ucDeviceTCP.DoEvents();
        }

        public override void StopCommunication()
        {
            // A running endless poll is stopped first and the control's readback controls are
            // re-enabled, so the UI does not stay in polling mode.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            // These members are reached through the type name, so they are static. Disabling them
            // affects every device instance that uses this serial class.
            SerialCom_TXP4000_1110G.EnableSerialCom(false);
            SerialCom_TXP4000_1110G.bReadThreadEnable = false;
            SerialCom_TXP4000_1110G.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Unlike StopCommunication, this leaves the timers running and only closes the log.
            // Errors from the close are swallowed so that shutdown continues.
            SerialCom_TXP4000_1110G.EnableSerialCom(false);
            SerialCom_TXP4000_1110G.bReadThreadEnable = false;
            SerialCom_TXP4000_1110G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile) LogToFile.CloseFile();
            }
            catch
            {

            }
        }
        public override void EnableCommunication()
        {
            // Serial communication is switched on before the base class runs its own enabling.
            SerialCom_TXP4000_1110G.EnableSerialCom(true);
            base.EnableCommunication();
        }
        public override void UpdateReadInterval()
        {
            ushort uiIdx = 0;
            // Selection is cleared before the items are removed, so no stale index points at a
            // removed entry while the list is rebuilt.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();
            //read once 
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiIdx]);
            // The post-increment adds "once" to both boxes and leaves uiIdx at 1. That way the
            // loops never pass "once" to Convert.ToUInt16, which cannot parse it.
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiIdx++]);
            // Faster read intervals are offered only at higher baud rates. Above 200000 all are
            // offered, above 100000 only 500 ms and up, and above 1000 only 2000 ms and up. At
            // 1000 baud or less only "once" remains.
            if (COMport.BaudRate > 200000)
            {
                for (ushort i = uiIdx; i < sReadIntervals.Length; i ++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                // For example, 115200 baud offers once, 500, 1000, 2000 and 5000, while 9600 baud
                // offers only once, 2000 and 5000.
                for (ushort i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (ushort i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Only the monitor box gets a default selection, "once". The debug box is left with no
            // selection.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
    }
}
