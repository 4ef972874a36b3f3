/*
 * Drives one power supply over a serial link. It sends commands and queries through the static
 * SerialCom_TCP3500 message methods, then folds the replies back into readback data, status flags,
 * charts, a log file, an EEPROM table and calibration values. Replies arrive as events through
 * AddRxedEvent into a 20-slot ring, and a 10 ms DispatcherTimer hands them one per tick to
 * ExecuteRxedMessages, which decodes each one and passes it to the Update methods. Cyclic reading
 * runs on a second timer: each tick calls ReadAllData, which first plots and logs the values
 * stored from earlier replies and then sends a new round of queries. Standby, inhibit, two-phase
 * and OVP are toggled locally and packed by CreateControlWord into a write of channel 22; the
 * first three are later overwritten from the status word of every reply that carries one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace GardeRex_Utility.TCP3500
{
    public class Device_TCP3500 : Device_Template
    {
        #region Definitions
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Capacity of the received-event ring saDeviceRxMsgEventsBuf; AddRxedEvent keeps one slot
        /// free, so at most 19 events can wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// Value that ResetAddress writes to channel 20.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;

        /// <summary>
        /// Total EEPROM size. ClearEeprom divides it by the page length to get 8 page writes, and
        /// ImportEepromTable rejects files with more entries than this.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;

        /// <summary>
        /// Page size for EEPROM transfers: ReadEeprom and ClearEeprom step by whole pages, while
        /// WriteEeprom sends half pages of 16 bytes.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        #endregion
        #region Events

        // Event Buffer
        // The Events from the Receiving Routine are queued in this Eventbuffer
        // The execution of the Events is done wit an DispatcherTimer
        public static Protocol_TCP3500.RxMessage[] saTxMessageBuf = new Protocol_TCP3500.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Storage for the ring of received events. bDeviceRxMsgEventsBufHead is the next slot
        /// AddRxedEvent fills, and bDeviceRxMsgEventsBufTail is the next slot ExecuteRxedMessages
        /// reads.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        public LogFile_TCP3500 LogToFile = new LogFile_TCP3500();
        public EepromFile_TCP3500 EepromFile = new EepromFile_TCP3500();

        /// <summary>
        /// When true together with a nonzero uiReadInterval, ReadDeviceData starts cyclic reading
        /// and each tmrRead tick keeps the timer running; clearing it makes the next tick disable
        /// the timer.
        /// </summary>
        private Boolean _bReadEndless = false;
        
        private Boolean _bLockThread = true;
        private Boolean _bStandByEn = false;
        private Boolean _bInhibitEn = false;
        private Boolean _b2PhaseEn = false;
        /// <summary>
        /// Requested two-phase state, encoded by CreateControlWord in bits 2 and 3; unlike
        /// _b2PhaseEn, it is never overwritten from the status word.
        /// </summary>
        private Boolean _b2PhaseEnRequest = false;
        /// <summary>
        /// Toggled by SetStandByAllConnectedPS and sent as the second argument of its zero-voltage
        /// message; it starts true.
        /// </summary>
        private Boolean _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// True only while ClearErrors sends its voltage message; every voltage message built here
        /// passes it along.
        /// </summary>
        private Boolean _bClearErrorsAllConnectedPS = false;
        private Boolean _bOVPEn = false;
        private Boolean _bCustomerOnly = false;

        public Boolean _bEnableLogToFile = false;

        private Boolean _bBroadCastEnabled = false;

        /// <summary>
        /// Read interval in milliseconds. Zero means no cyclic reading, and ClearErrors uses that
        /// to decide whether it must fetch Vref itself.
        /// </summary>
        private UInt16 _uiReadInterval = 0;

        /// <summary>
        /// Ring indices into saDeviceRxMsgEventsBuf, both kept in 0 to 19; equal values mean the
        /// ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        public String[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" };
        /// <summary>
        /// Offered through GetChartReadValues. Its order is not that of eReadbackValueIdx (position
        /// 3 here is Vout, while index 3 there is eFreqL12), so a position in this list does not
        /// name the same value as that number used as a source index in SetChartSeriesSource.
        /// </summary>
        public String[] sChartReadValues = { "Vin L12","Vin L23","Vin L31","Vout","Iout", "Vint", "Freq L12", "Freq L23"};

        #endregion
        #region Timer-Objects
        /// <summary>
        /// Cyclic read timer; its Tick runs ReadAllData on the dispatcher thread, and its interval
        /// is set through uiReadInterval.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Drains one received event every 10 ms on the dispatcher thread, and stops itself once
        /// bRxMsgExecuteThreadEnable is false.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        #endregion

        /// <summary>
        /// Indexes saMonitorReadBackValues, so the order must match that array's initializer entry
        /// by entry; LogDataToFile also writes the values to log columns 1 to 13 in this order.
        /// </summary>
        public enum eReadbackValueIdx : int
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
            eTsec,
            
            
        }

        /// <summary>
        /// Passed through unchanged as the last argument of every output-voltage message sent here.
        /// </summary>
        public Boolean bEnable2ndCOM = false;

        
        #region ReadBack

        /// <summary>
        /// Three chart slots, addressed as charts 1 to 3 by the chart methods, which take a 1-based
        /// index. Each starts disabled with source index 0 and an empty series, which
        /// DeviceInitialize seeds with one point.
        /// </summary>
        public  ChartSeries[] saChartSeries =
        {
            new ChartSeries(new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>>(),0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0,0, false),

        };

        /// <summary>
        /// State of one chart: the plotted points, the monitor value it plots, a running time axis,
        /// an on flag, a y-axis maximum and a point limit. Because this is a struct, changes
        /// persist only when made through the array element, as the code here does; a local copy
        /// would change alone, though it would still share the same series collection.
        /// </summary>
        public struct ChartSeries
        {
            public System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues; a negative value keeps UpdateChart from adding
            /// points.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Time of the newest point in seconds. UpdateChart advances it by uiReadInterval /
            /// 1000 on each call, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public Double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            /// <summary>
            /// Y-axis limit passed to the control's axis update. It only grows, to the largest
            /// plotted value plus one, until SetChartSeriesSource resets it.
            /// </summary>
            public UInt16 uiMaxValue;
            /// <summary>
            /// Maximum number of points, set by SetSeriesLength; UpdateChart removes the oldest
            /// point when the series grows past it.
            /// </summary>
            public UInt16 uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled)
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
        /// Readback values as strings and words (status, control, error, warning, firmware
        /// revision, calibration array). The Update methods write them, and ClearErrors and
        /// ReadVout read them back.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Numeric readback values that feed the charts and the log. UpdateReadValue scales Vout,
        /// Vint and Iout down by integer division before storing them, so these hold whole numbers
        /// even where DevReadBackData shows decimals.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = { 
                                                               new MonitorReadBackValue("Vin L12", 0, 0,false),
                                                               new MonitorReadBackValue("Vin L23", 0, 0,false),
                                                               new MonitorReadBackValue("Vin L31", 0, 0,false),
                                                               new MonitorReadBackValue("Freq L12", 0, 0, false),
                                                               new MonitorReadBackValue("Freq L23", 0, 0, false),
                                                               new MonitorReadBackValue("Freq L31", 0, 0, false),
                                                               new MonitorReadBackValue("Tamb", 0, 0, false),
                                                               new MonitorReadBackValue("Vout", 0, 0, false),
                                                               new MonitorReadBackValue("Iout", 0, 0, false),
                                                               new MonitorReadBackValue("Pout", 0, 0, false),
                                                               new MonitorReadBackValue("Vint", 0, 0, false),
                                                               new MonitorReadBackValue("Vref", 0, 0, false),
                                                               new MonitorReadBackValue("Tsec", 0, 0, false),
                                                               };
        #endregion 

        #region Eeprom
        /// <summary>
        /// EEPROM table. AddEepromData fills it from replies and ImportEepromTable from a file;
        /// WriteEeprom and ExportEepromTable read it. Rows are one byte each, and UpdateEepromData
        /// expects them in address order.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        
        #endregion 

        #region Bootloader
        /// <summary>
        /// These receive bootloader replies from ExecuteRxedMessages; bBroadCastEnabled decides
        /// which one gets each reply.
        /// </summary>
        public Bootloader_TCP3500 Bootloader;
        public Bootloader_TCP3500_Broadcast BootloaderBroadcast;
        public System.Threading.Thread RxMsgExecuteThread;
        #endregion

        #region GUI
        /// <summary>
        /// Same control as the base class ucDevice, held with its concrete type for the calls
        /// specific to this device.
        /// </summary>
        private ucDevice_TCP3500 ucDeviceTCP;
        #endregion

        public Boolean bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
           
        public UInt16 uiReadInterval 
        {
            get { return _uiReadInterval; }
            // Splits milliseconds into a TimeSpan's seconds and milliseconds, e.g. 1500 gives 1 s
            // and 500 ms; setting 0 gives a zero interval.
            set { _uiReadInterval = value; tmrRead.Interval = new System.TimeSpan(0, 0, 0, (Int32)_uiReadInterval / 1000, (Int32)_uiReadInterval % 1000); }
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
            set {_bBroadCastEnabled = value; }
        }

        public String[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public String[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }


        #region Constructors

        /// <summary>
        /// Wraps an existing control. DeviceInitialize runs before the control fields are set, and
        /// it does not use them.
        /// </summary>
        public Device_TCP3500(ucDevice_TCP3500 ucDev, Byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev;
            ucDeviceTCP = ucDev;
        }

        /// <summary>
        /// Creates its own control, passing itself, the name, id and address to it; the name and
        /// address are set before DeviceInitialize runs.
        /// </summary>
        public Device_TCP3500(String sDeviceName, Byte bDevId, Byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_TCP3500(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP3500)ucDevice;
        }

        /// <summary>
        /// Wires both timers and seeds the charts. Each constructor calls it once; a second call
        /// would attach the Tick handlers again, so every tick would run its handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable = true;

            // Timer for a cyclic Statusword query
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the read timer stopped until
            // ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            // Timer for Execution of the Events
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10); // Interval for Messagehandling is 10ms
            // Started and enabled at once, so received events are drained from construction on.
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns this timer's dispatcher, the thread on
            // which both timers' ticks run.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;


            // Goes through the setter, so _uiReadInterval becomes 1000 and the read timer's
            // interval 1 s.
            uiReadInterval = 1000;

            // Upper Chart
            saChartSeries[0].uiChartTimeBase = 0;

            saChartSeries[1].uiChartTimeBase = 0;

            saChartSeries[2].uiChartTimeBase = 0;
            // Each series starts with a placeholder point at (-1, -1); SetChartSeriesSource clears
            // it when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }

        #endregion

        #region Methods
        public override void SelectTab(Byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            // Records the tab in the base class field only after the control has switched.
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// Sets the Output Voltage (0 -130%)
        /// </summary>
        /// <param name="uiVoltage"></param>
        /// <returns></returns>
        public void SetOutputVoltage(UInt16 uiVoltage)
        {
            // Sends the set point with true in the position where SetStandByAllConnectedPS passes
            // its output-enable flag. The current clear-errors flag goes along too, and
            // ClearErrors raises it around its own call.
            SerialCom_TCP3500.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM);
        }

        public void SetStandByAllConnectedPS()
        {
            // The flag is flipped before sending, so successive calls alternate the value sent.
            // The status query afterwards goes to bDevAddr, and its reply refreshes the local
            // flags.
            bOutputEnAllConnectedPS =!bOutputEnAllConnectedPS;
            SerialCom_TCP3500.TxMsg_SetOutputVoltage(0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);
        }

        public Boolean SetStandBy()
        {
            UInt16 uiControlWord = 0;
            // Flipped first so CreateControlWord packs the new state. The returned value is this
            // local value until a status reply overwrites bStandByEn in UpdateStatusWord.
            bStandByEn = !bStandByEn;

            uiControlWord = CreateControlWord(false);

            // Write Channel 22 with the Standby Bit

            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 128);

            // Blocks the calling thread for 100 ms between the channel-22 write and the status
            // query; on the dispatcher thread this also holds back the timer that processes
            // replies.
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bStandByEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy, applied to the inhibit bit: flip, pack, write channel 22,
        /// wait 100 ms, query status.
        /// </summary>
        public Boolean SetInhibit()
        {

            UInt16 uiControlWord = 0;

            bInhibitEn = !bInhibitEn;

            uiControlWord = CreateControlWord(false);

            // Write Channel 22 with the Inhibit Bit
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bInhibitEn;
        }

        public Boolean Set2Phase()
        {
            UInt16 uiControlWord = 0;


            // Flips both the reported and the requested two-phase flags so they stay in step. Only
            // the requested one is packed into the control word; the reported one is later
            // rewritten from status bit 7.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest =!b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return b2PhaseEn;
        }

        /// <summary>
        /// Sends the current control word with bit 15 added, which CreateControlWord sets when
        /// bSave is true. No flag is flipped, and the result is always true.
        /// </summary>
        public Boolean SaveControlConfiguration()
        {

            UInt16 uiControlWord = 0;



            uiControlWord = CreateControlWord(true);

            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return true;
        }

        public Boolean SetOVP()
        {

            UInt16 uiControlWord = 0;

            
            
            // OVP goes out as bit 4 of the control word. bOVPEn is not read back from the status
            // word, so it keeps the local value.
            bOVPEn = !bOVPEn;

            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, uiControlWord, 0x80);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bOVPEn;
        }

        /// <summary>
        /// Packs the flags into a word: bit 0 standby, bit 1 inhibit, bit 2 two-phase request, bit
        /// 3 its complement, bit 4 OVP, bit 15 save. Example: standby on, inhibit off, request on
        /// and OVP off give 0x0005, or 0x8005 with bSave.
        /// </summary>
        private UInt16 CreateControlWord(Boolean bSave)
        {
            UInt16 uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bits 2 and 3 are always opposite, so exactly one of them is set in every word.
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            

            if (bSave)
            {
                uiControlWord |= 0x8000;
            }
            return uiControlWord;
        }

        /// <summary>
        /// Sends one output-voltage message carrying the clear-errors flag, using the stored Vref
        /// as the set point; the result is always true.
        /// </summary>
        public Boolean ClearErrors()
        {
            String sVref="";

            bClearErrorsAllConnectedPS = true;
            
            // Without cyclic reading the stored Vref may be old, so Vref is requested first. One
            // queued event is then processed directly instead of waiting for the 10 ms timer;
            // ExecuteRxedMessages takes only the oldest queued event.
            if (uiReadInterval == 0)
            {
                sVref = ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }

            // Parses the stored Vref string with Convert.ToUInt16, so it must hold whole decimal
            // text, and sends that number as the set point.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref));

            // Cleared again so later voltage messages go out without the clear-errors flag.
            bClearErrorsAllConnectedPS = false;

            return true;
        }

        /// <summary>
        /// Sets the Statusword-variable when the SendStatwordMessage-Event occurs
        /// </summary>
        /// <param name="uiStatus">Statusword</param>
        /// <returns></returns>
        public Boolean UpdateStatusWord(UInt16 uiStatus)
        {

            // Stores the whole word, then copies status bits 5, 6 and 7 into the inhibit, standby
            // and two-phase flags. Example: 0x0060 sets inhibit and standby and clears two-phase.
            // This is what resyncs the flags that the Set methods toggle locally.
            DevReadBackData.uiStatusWord = uiStatus;

            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);

            return true;
        }


        public void UpdateDebugStatusWords(Byte[] baStatus)
        {
            UInt16[] uiArray = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                // Joins the first eight bytes into four big-endian words, e.g. bytes 0x12 and 0x34
                // give 0x1234 as the first word; baStatus needs at least eight bytes.
                uiArray[i] = (UInt16)((baStatus[i*2] <<8) + baStatus[i*2+1]);    
            }
            DevReadBackData.uiaDebugStatusWords = uiArray;
        }


        /// <summary>
        /// Appends one table row per received byte, numbering rows from bAddress upward, e.g.
        /// bAddress 32 with three bytes gives rows 32, 33 and 34. The hex text is unpadded (10
        /// becomes "A"), and the ASCII column is the byte taken as a character code.
        /// </summary>
        public void AddEepromData(Byte[] baStatus, Byte bAddress)
        {
            for (int i = 0; i < baStatus.Length; i++)
            {
                EepromData.EepromContent.Add(new EepromData
                {
                    sAddress = (bAddress + i).ToString(),
                    sValHex = baStatus[i].ToString("X"),
                    sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                    sValDec = (baStatus[i]).ToString()
                });

            }
        }

        public void UpdateEepromData(Byte bVal, Byte bAddress)
        {
            // Uses bAddress as the list position and replaces that row in place. An address at or
            // past the current row count is ignored, so the table must already hold rows in
            // address order.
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
        /// Loads the table from a file and returns true on success. Every false result leaves the
        /// table empty: the rows are cleared first, and the error paths either add none or clear
        /// them again.
        /// </summary>
        public Boolean ImportEepromTable(String sFileName)
        {
            EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();

                // An entry count above the EEPROM size is refused before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        // Convert.ToByte throws for text that is not a whole number from 0 to 255,
                        // which sends control to the catch; the decimal column keeps the file's
                        // text as is.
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
                        // One bad value discards every row read so far.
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
        /// Writes a header and one line per table row. Returns false if the file cannot be opened
        /// or any write throws.
        /// </summary>
        public Boolean ExportEepromTable(String sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();

                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {                        
                        // Only fields 0, 5 and 6 of the line buffer (address, hex and decimal) are
                        // set per row; the other fields are not touched here.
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
            return false;
        }
        /// <summary>
        /// Per Message-Event the Value of the read-back value is set 
        /// </summary>
        /// <param name="bChannel"></param>
        /// <param name="uiValue"></param>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue)
        {
            // Maps the channel number of a reply onto the monitor array, the display strings and,
            // when logging, a log column; unlisted channels are ignored. ExecuteRxedMessages fills
            // log column 14 with the status word.
            switch (bChannel)
            {
                // VINA
                case 5:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiValue;
                    DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[1].sVal = uiValue.ToString();
                    break;

                // VINB
                case 6:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiValue;
                    DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[2].sVal = uiValue.ToString();
                    break;


                // VINC
                case 7:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiValue;
                    DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[3].sVal = uiValue.ToString();
                    break;

                // LINEAFREQ
                case 8:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = uiValue;
                    DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[4].sVal = uiValue.ToString();
                    break;


                // LINEBFREQ
                case 9:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiValue;
                    DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[5].sVal = uiValue.ToString();
                    break;

                // LINECFREQ
                case 10:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiValue;
                    DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[6].sVal = uiValue.ToString();
                    break;



                // VOUT
                case 1:
                    // Raw units are thousandths: 48500 gives 48 in the monitor array, by integer
                    // division, but 48.5 in the display and the log.
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = (uiValue) / 1000;
                    DevReadBackData.uiVout = ((Double)uiValue / 1000).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[8].sVal = ((Double)uiValue / 1000).ToString();
                    break;

                // IOUT
                case 2:
                    // Hundredths: 7312 gives 73 in the monitor array and 73.12 as text.
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = uiValue / 100;
                    DevReadBackData.uiIout = ((Double)uiValue / 100).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[9].sVal = ((Double)uiValue / 100).ToString();
                    break;

                // Vint
                case 11:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = uiValue / 1000;
                    DevReadBackData.uiVint = ((Double)uiValue / 1000).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[11].sVal = ((Double)uiValue / 1000).ToString();
                    break;

                // Pout
                case 3:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = uiValue;
                    DevReadBackData.uiPout = ((double)uiValue).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[10].sVal = ((double)uiValue).ToString();
                    break;

                // TAMB
                case 32:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = uiValue;
                    DevReadBackData.uiTamb = (uiValue).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                    break;

                // Tsec
                case 34:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = uiValue;
                    DevReadBackData.uiTsec = (uiValue).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                    break;

                // Vref
                case 4:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = uiValue;
                    DevReadBackData.uiVref = (uiValue).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                    break;

                // Error Indicator 1
                case 16:
                    DevReadBackData.uiErrorIndicator1 = uiValue;
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[15].sVal = uiValue.ToString();
                    break;

                // Warning Indicator 2
                case 18:
                    DevReadBackData.uiWarningIndicator = uiValue;
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[17].sVal = uiValue.ToString();
                    break;

                // Control Word
                case 22:
                    DevReadBackData.uiControlWord = uiValue;
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[18].sVal = uiValue.ToString();
                    break;
                

                //FW-Revision
                case 21:
                    // Shows the low byte as two nibbles, e.g. 0x23 becomes "2.3"; the high byte is
                    // dropped.
                    DevReadBackData.sFWrev = (((uiValue & 0xF0) >> 4)).ToString() + "." + (uiValue & 0xF).ToString();
                    break;

                //debug
                case 31:
                    DevReadBackData.sDebug = uiValue.ToString();
                    break;

                //address
                case 19:
                    // An address reply equal to bDevAddr keeps it; any other value sets bDevAddr
                    // to 0.
                    if (bDevAddr == (Byte)uiValue)
                        bDevAddr = (Byte)uiValue;
                    else
                        bDevAddr = 0;
                    break;

            }
        }

        public void UpdateCalibrationData(UInt16 uiValue, Byte bCalibrPointer)
        {
            // Stores one calibration value by pointer; pointers of 17 or more are ignored. The
            // array is fetched, changed and assigned back through the property.
            if (bCalibrPointer < 17)
            {
                UInt16[] uiArray = DevReadBackData.uiaCalibrationConstantsValues;
                uiArray[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiArray;
            }

        }

        /// <summary>
        /// Starts "only once" or cyclic data query by starting a DispatcherTimer
        /// Start the Timer with 0 ms, so that Communication starts right away
        /// </summary>
        /// <returns></returns>
        public Boolean ReadDeviceData()
        {
            // Returns false without sending anything when serial communication is off.
            if (SerialCom_TCP3500.bSerialComEnabled)
            {

                // Cyclic mode needs both the endless flag and a nonzero interval. Otherwise one
                // round is read, with the log file, if used, opened and closed around it.
                if (bReadEndless && uiReadInterval > 0)
                {

                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();

                    // Reads one round right away, because the timer's first tick comes only after
                    // one interval.
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    // ReadAllData logs the values stored before this round's replies arrive, so in
                    // this mode the logged row holds the previous values.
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

        public void ReadDeviceDataStop()
        {

            
            // The setter sets a zero interval, and the cleared endless flag makes the next tmrRead
            // tick disable the timer.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Reads all Variables.
        /// If a Variable is to be read in high frequent intervals, an extra read tag is created.
        /// </summary>
        public void ReadAllData()
        {
            // Charts and log use the values from earlier replies; the requests below refresh those
            // values only once ExecuteRxedMessages processes the replies.
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            UpdateChart();
            LogDataToFile();



            // Seventeen channel queries and one status query go out per round. If each yields one
            // reply event, draining them takes at least 180 ms at one event per 10 ms tick.
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 5, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 6, 0, 0  );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 7, 0, 0  );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 8, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 9, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 10, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 1, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 2, 0, 0     );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 3, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 11, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 16, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 32, 0, 0     );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 34, 0, 0      );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 18, 0, 0   );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 22, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 31, 0, 0    );
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, 0xffff );

            
        }

        /// <summary>
        /// In some cases, e.g. ClearErrors, the reading of the Statusword is not looped. The function below delivers the Vout
        /// </summary>
        /// <returns>Vout</returns>
        public String ReadVout()
        {
            // Queries channel 4, which UpdateReadValue stores as Vref, waits 200 ms and returns
            // whatever DevReadBackData.uiVref holds then. The new value lands only once
            // ExecuteRxedMessages handles the reply.
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 4, 0, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Writes all read-Values to the Logging-File
        /// </summary>
        public void LogDataToFile()
        {
            // Writes one row: column 0 is the current time and columns 1 to 13 are the monitor
            // values in eReadbackValueIdx order. An exception while copying is swallowed, and the
            // row is still written.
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

        /// <summary>
        /// Enabling replaces the log object and sets the flag only if the file check succeeds.
        /// Disabling clears the flag before closing and dropping the object; the other uses in this
        /// class test bEnableLogToFile before touching LogToFile.
        /// </summary>
        public void EnableLog(Boolean bEnable, String path, String extension)
        {
            if (bEnable)
            {

                LogToFile = new LogFile_TCP3500(path, extension);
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
        /// This Function sets the Com-Port and sends the Firmware-Revision-Tag to the selecter Device-Address
        /// The execution is sequenced by the Message-Handler, so that all outstanding message are executed correctly
        /// before this Function is called
        /// </summary>
        public void ReadFWrevision()
        {

            // Turns serial communication on and clears the shown revision, so the display stays
            // empty until UpdateReadValue decodes the reply to channel 21.
            SerialCom_TCP3500.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500.TxMsg_GetChnannelVal(bDevAddr, 21, 0, 0);

        }

        public void SetAddressForGUI(Byte bAddress)
        {
            // Changes only the local address; nothing is sent to the device.
            bDevAddr = (Byte)bAddress;
        }

        public String GetDeviceInfo()
        {
            // Returns fixed text that does not depend on any reading.
            String sInfoText = Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  "+
                                                     Environment.NewLine + Environment.NewLine +
                                 "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                                 "   Output Current :                    73A         " + Environment.NewLine +
                                 "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                                 "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                                 "                                       0 - 70°C of ambient ";

            return sInfoText;
        }


        public void ChangeStatusWordBit(Byte bBit)
        {
            // Splits a bit number into a high byte of bBit / 16 and a low byte of bBit % 16, e.g.
            // 35 becomes 0x0203, and sends it where ReadAllData sends 0xffff.
            SerialCom_TCP3500.TxMsg_GetStatusWord(bDevAddr, (UInt16)((UInt16)(((UInt16)(bBit / (Byte)0x10))<<8) + (UInt16)(bBit % 0x10)));
        }

        public void ResetAddress()
        {
            // Writes the reset key to channel 20, addressed to 0 rather than bDevAddr.
            SerialCom_TCP3500.TxMsg_GetChnannelVal(0, 20, DEV_ADDRESS_RESET_KEY, 0x80);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes before the message is sent, and only the low byte
            // survives, e.g. 300 becomes 44; the new address goes to channel 19 at address 0.
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500.TxMsg_GetChnannelVal(0, 19, (UInt16)bDevAddr, 0x80);
        }

        /// <summary>
        /// Clears the table and requests eight pages at offsets 0, 32, …, 224 with a count of 16,
        /// waiting 100 ms between requests. AddEepromData appends the replies in the order they are
        /// processed.
        /// </summary>
        public void ReadEeprom()
        {
            Byte[] baWriteBuff = new Byte[0];
            
            
            EepromData.EepromContent.Clear();

            for (int i = 0; i <8; i++)
            {
                SerialCom_TCP3500.TxMsg_GetEepromData(bDevAddr, (byte)(i*DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (UInt16)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2), baWriteBuff,bCustomerOnly);
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends the table in 16-byte chunks at offsets 0, 16, 32 and so on, each with a count of 8
        /// and 100 ms apart. Returns false for an empty table.
        /// </summary>
        public Boolean WriteEeprom(Boolean bDebugCustomerOnly)
        {
            Byte[] baWriteBuff = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];

            
            if (EepromData.EepromContent.Count > 0)
            {
                

                Eeprom tmpEepromData = new Eeprom();
                tmpEepromData.EepromContent = EepromData.EepromContent;
                // The chunk count uses integer division, so 256 rows give 16 chunks and 250 rows
                // give 15, leaving the last 10 rows unsent.
                for (int x = 0; x < (tmpEepromData.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2)); x++)
                {
                    for (int i = 0; i < baWriteBuff.Length; i++)
                    {
                        // Each row's decimal text is converted with Convert.ToByte, so it must
                        // hold a whole number from 0 to 255.
                        baWriteBuff[i] = Convert.ToByte(tmpEepromData.EepromContent[i + ((DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2) * x)].sValDec);
                    }

                    // When bCustomerOnly is set it is passed on, and the argument
                    // bDebugCustomerOnly has no effect.
                    if (bCustomerOnly)
                    {
                        SerialCom_TCP3500.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2) * x), (UInt16)(baWriteBuff.Length / 2), baWriteBuff, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP3500.TxMsg_GetEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2) * x), (UInt16)(baWriteBuff.Length / 2), baWriteBuff, bDebugCustomerOnly);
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
        /// Writes 0xFF over all eight pages, 32 bytes each at offsets 0 to 224, with a count of 16
        /// and 100 ms between pages; the local table is not changed.
        /// </summary>
        public void ClearEeprom()
        {
            Byte[] baWriteBuff = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES];

            for (int i = 0; i < baWriteBuff.Length; i++)
            {
                baWriteBuff[i] = 0xFF;
            }

            for (int x = 0; x < (DEV_EEPROM_LENGTH_IN_BYTES/DEV_EEPROM_PAGE_LENGTH_IN_BYTES); x++)
            {

                SerialCom_TCP3500.TxMsg_GetEepromData(bDevAddr, (byte)((byte)DEV_EEPROM_PAGE_LENGTH_IN_BYTES * x), (UInt16)(baWriteBuff.Length / 2), baWriteBuff, bCustomerOnly);
                System.Threading.Thread.Sleep(100);
            }


        }


        public void ChartLogInit()
        {
        }

        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            // The chart index is 1-based, 1 to 3. Restarts the chart with time base 0, no points
            // and maximum 0; a negative source index leaves the chart idle. The series length
            // keeps its value.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
                   

        }

        /// <summary>
        /// This Function adds the read-Values of the selected Read-Sources 
        /// to the chart series
        /// </summary>
        public void UpdateChart()
        {
            // Interval in seconds, e.g. 500 ms adds 0.5 to each time base; with interval 0, every
            // new point lands at the same time.
            Double dReadTime = (Double)((Double)uiReadInterval / (Double)1000);
            GC.Collect();
            // Chart 1
            if ((saChartSeries[0].bSeriesEnabled && !(saChartSeries[0].iSeriesSourceValIdx < 0)))
            {
                saChartSeries[0].uiChartTimeBase += dReadTime;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal));

                // Chart 1 trims when the count reaches the length, while charts 2 and 3 trim only
                // when it exceeds it, so chart 1 keeps one point fewer.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The maximum rises to the value cut to a whole number plus one, e.g. 48.6 gives
                // 49; it never falls here.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (UInt16)((UInt16)(saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal) + 1);
                }
            }
            // Chart 2
            if ((saChartSeries[1].bSeriesEnabled && !(saChartSeries[1].iSeriesSourceValIdx < 0)))
            {
                saChartSeries[1].uiChartTimeBase += dReadTime;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)((UInt16)(saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal) +1);
                }
            }

            // Chart 3
            if ((saChartSeries[2].bSeriesEnabled && !(saChartSeries[2].iSeriesSourceValIdx < 0)))
            {
                saChartSeries[2].uiChartTimeBase += dReadTime;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)((UInt16)(saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal) + 1);
                }
            }
        }

        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                // Covers uiChartRange seconds plus 10%, e.g. a 60 s range at 500 ms gives 60000 /
                // 500 = 120, times 110 / 100 = 132 points. With interval 0 the old length stays.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)((UInt32)(uiChartRange * 1000) / uiReadInterval * 110 / 100);
                
            }

            UInt16 uiSize = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;

            // The difference is computed as int, so when the series is shorter than the length it
            // is negative and nothing is removed; 150 points with length 132 removes the 18
            // oldest.
            for (int i = 0; i < (uiSize-saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                    saChartSeries[uiChartIdx - 1].series.RemoveAt(0);

        }


        public void ReadCalibrationConsts()
        {

        }
        /// <summary>
        /// Writes the Caibration data into the RAM
        /// </summary>
        /// <param name="uiCalibrPointer">Pointer for Calibration data</param>
        /// <param name="uiData">New Data</param>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Writes one value at the given pointer, which is cut to a byte.
            SerialCom_TCP3500.TxMsg_GetCalibrationData(bDevAddr,(Byte)uiCalibrPointer, uiData,0x80);
        }
        /// <summary>
        /// Writes the Caibration data into the RAM
        /// </summary>
        /// <param name="uiCalibrPointer">Pointer for Calibration data</param>
        /// <param name="uiData">New Data</param>
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Sends the same message as WriteCalibrationConst.
            SerialCom_TCP3500.TxMsg_GetCalibrationData(bDevAddr, (Byte)uiCalibrPointer, uiData,0x80);
        }

        /// <summary>
        /// Writes calibration data including data in EEPROM
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            // Uses pointer 255 with value 0 instead of a calibration entry.
            SerialCom_TCP3500.TxMsg_GetCalibrationData(bDevAddr, 255, 0,0x80);
        }
        /// <summary>
        /// Reads all calibration settings from RAM
        /// </summary>
        public void ReadAllCalibrationData()
        {
            // One request per array entry, with pointers counting from 0 and both value and flag
            // set to 0. UpdateCalibrationData accepts replies only for pointers below 17.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500.TxMsg_GetCalibrationData(bDevAddr, (Byte)i, 0,0);
            }

        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// The DispatcherTimer delivers the chance to read data cyclically
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer stays enabled only while bReadEndless holds, so ReadDeviceDataStop takes
            // effect on the next tick.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// Sends one set point, 200 when given 1024 and 1024 otherwise.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            // With u at 1, the pre-decrement ends the loop after one pass; a larger start value
            // would alternate the set point that many times.
            UInt32 u = 1;

            do
            {

                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;
                // Passes the current standby flag in the position where SetOutputVoltage passes
                // true.
                SerialCom_TCP3500.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM);

            } while (--u > 0);
           
        }


        /// <summary>
        /// Single-producer ring buffer of DEV_RX_BUF_SIZE (20) slots, drained one entry per 10 ms
        /// tick by ExecuteRxedMessages. Head equal to tail means empty, so a new event is dropped
        /// when the ring is full.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Checked before writing, so the slot at the tail is never overwritten, e.g. head 19
            // and tail 0 give (19 + 1) % 20 == 0, and the event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // Fill  Event-Structure
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;             
            // Holds the caller's array, not a copy, so the caller must not reuse it before the
            // event is processed.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;


            // Wraps the head from 20 back to 0.
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }


        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once the base flag is cleared the timer stops itself, and setting the flag again
            // does not restart it.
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
            // Stops both timers. ReadDeviceData can re-enable tmrRead, but nothing in this class
            // restarts tmrExecuteRxedData.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// This function checks, if a message, com from the thread, is pending/not realized
        /// e.g. the last check für the Statusword Udpate was not realized, sames as DVref and the Warning-Indicator
        /// </summary>
        public void ExecuteRxedMessages()
        {
            Byte bChannel = 0;
            UInt16 uiValue = 0;


            // Handles at most one event per call, the one at the tail, and advances the tail even
            // when the event ID is not recognized.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                UInt16 uiStatus;
                // Event IDs are eRxMsgEvents values stored as bytes; eEvtGetVout, eEvtBldWrite and
                // any other ID fall to the default and are discarded.
                switch (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                {
                    case (byte)eRxMsgEvents.eEvtSendStatusWord:
                        UpdateDebugStatusWords(SerialCom_TCP3500.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus));
                        UpdateStatusWord(uiStatus);
                        
                        break;

                    case (byte)eRxMsgEvents.eEvtSendChannelVal:
                        // The reply yields value, status word and channel. The status is applied
                        // before the value, and is logged in column 14 when logging is on.
                        uiValue = SerialCom_TCP3500.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bChannel);
                        UpdateStatusWord(uiStatus);
                        if (bEnableLogToFile)
                        LogToFile.saFileLogValues[14].sVal = uiStatus.ToString();
                        UpdateReadValue(bChannel, uiValue);
                        
                        break;

                    case (byte)eRxMsgEvents.eEvtBldReply:
                        // The broadcast bootloader gets the sender's address as well as the data;
                        // the single-device one gets only the data.
                        if (Bootloader != null || BootloaderBroadcast != null)
                            if (!bBroadCastEnabled)
                            {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            else
                            {
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                        break;

                    case (byte)eRxMsgEvents.eEvtSendEepromData:
                        // For EEPROM replies, the out value bChannel is the start address of the
                        // returned bytes.
                        AddEepromData(SerialCom_TCP3500.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bChannel), bChannel);
                        UpdateStatusWord(uiStatus);
                        break;

                    case (byte)eRxMsgEvents.eEvtSendCalibrationData:
                        // Here bChannel is the calibration pointer.
                        uiValue = SerialCom_TCP3500.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bChannel);
                        UpdateCalibrationData(uiValue, bChannel);
                        UpdateStatusWord(uiStatus);
                        break;

                    default:
                        break;

                }
                // Wraps the tail from 20 back to 0.
                bDeviceRxMsgEventsBufTail++;

                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }
        }
        #endregion

        #region Events from Base-Class
        /// <summary>
        /// Execute actions  "in the free time"
        /// </summary>
        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// If cyclic reading is running, it is stopped and the control's ReadBackEnable is called.
        /// Then serial communication is turned off and both thread flags of SerialCom_TCP3500 are
        /// cleared.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable(); 
            }
            SerialCom_TCP3500.EnableSerialCom(false);
            SerialCom_TCP3500.bReadThreadEnable = false;
            SerialCom_TCP3500.bWriteThreadEnable = false;
            

        }

        /// <summary>
        /// Same serial shutdown as StopCommunication, without stopping cyclic reading; a failure
        /// while closing the log file is swallowed.
        /// </summary>
        public override void Close()   // Free unmanaged objects
        {

            SerialCom_TCP3500.EnableSerialCom(false);

            SerialCom_TCP3500.bReadThreadEnable = false;
            SerialCom_TCP3500.bWriteThreadEnable = false;

            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch
            {
            }
        }

        public override void EnableCommunication()
        {
            // Serial communication is enabled before the base class runs its part.
            SerialCom_TCP3500.EnableSerialCom(true);
            base.EnableCommunication();
        }

        #endregion 
        #region MemberClasses
        
        /// <summary>
        /// One readback value for display, charts and log. uiVal is a Double, but UpdateReadValue
        /// writes only whole numbers into it.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public String sValName;
            public Double uiVal;
            public UInt16 uiChartIdx;
            public Boolean bShowInChart;

            public MonitorReadBackValue(String _sValName, Double _uiVal, UInt16 _uiChartIdx, Boolean _bShowInChart)
            {
                this.sValName = _sValName;
                this.uiVal = _uiVal;
                this.uiChartIdx = _uiChartIdx;
                this.bShowInChart = _bShowInChart;


            }

        }

        #endregion


        /// <summary>
        /// One queued reply: sender address, eRxMsgEvents ID and raw payload.
        /// </summary>
        public struct sRxMsgEvent
        {
            public Byte bDevAddress;
            public Byte bEventID;
            public Byte[] baData;
        }


        /// <summary>
        /// Implicit values 0 to 7, so eEvtRxMsgEventCount equals the number of IDs before it.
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
    }
}
