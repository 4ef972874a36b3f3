/*
 * Runs one power-supply test device over a serial protocol. Command methods pack flags or
 * setpoints into small big-endian payloads and pass them to static SerialCom_TestDev senders;
 * replies come back through AddRxedEvent into a 20-slot ring buffer. A 10 ms dispatcher timer
 * calls ExecuteRxedMessages, which takes at most one queued reply per call, looks up its channel
 * code, scales the raw value and stores it in saMonitorReadBackValues, DevReadBackData and, while
 * logging is on, the log fields. A second timer repeats ReadAllData: each pass first charts and
 * logs the values held from earlier replies, then asks for fresh ones. EEPROM contents move
 * between the device, an observable table and a file.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;


namespace JalraRen.TestDev
{
    /// <summary>
    /// Every outgoing message in this class is addressed with bDevAddr. Blocking Thread.Sleep calls
    /// after writes keep requests spaced, so callers wait 100 ms to about 2 s depending on the
    /// command.
    /// </summary>
    public class Device_TestDev : JalraRen.Device_Template
    {
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// When true, ClearEeprom and ReadEeprom send the customer-only flag as true. WriteEeprom
        /// then also sends true and ignores its own argument.
        /// </summary>
        private bool _bCustomerOnly;
        
        #region enums

        #region eReadbackValueIdx
        /// <summary>
        /// Positions in saMonitorReadBackValues. The order must match that array's initializer,
        /// which lists the same 15 names in the same order; ExecuteRxedMessages and the chart code
        /// index the array with these values.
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
            eTsec,
            eFanSpeed,
            eVmargin
        }

        #endregion

        #region eRxMsgEvents
        /// <summary>
        /// The last member equals the number of event kinds listed before it (7), so it can size a
        /// per-event table.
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

        #endregion

        #endregion

        #region structs

        #region ChartSeries
        /// <summary>
        /// One plotted trace. Because this is a struct, saChartSeries is changed through
        /// saChartSeries[n].field on the array element itself; copying an element into a local and
        /// changing that would leave the array untouched.
        /// </summary>
        public struct ChartSeries
        {
            /// <summary>
            /// Points as (seconds since the series was reset, value). DeviceInitialize seeds each
            /// series with a (-1, -1) point; SetChartSeriesSource clears it.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Used directly as the index into saMonitorReadBackValues (an eReadbackValueIdx
            /// value); a negative value makes UpdateChart skip the series.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Running x position in seconds, kept as a double so fractional steps such as 0.25 s
            /// add up without loss.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// One above the largest value plotted so far, truncated to ushort, passed to the UI as
            /// the axis maximum.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength; it stays 0 until that method runs with a nonzero
            /// read interval.
            /// </summary>
            public ushort uiSeriesLength;

            /// <summary>
            /// uiMaxValue and uiSeriesLength start at 0; the time base argument is a ushort but is
            /// stored in the double field.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }

        };

        #endregion

        #region MonitorReadBackValue
        /// <summary>
        /// Latest decoded reading for one monitor channel. uiVal is a double because some channels
        /// are stored scaled, for example Vout divided by its channel unit.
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
        };

        #endregion

        #region RxMessageEvent
        /// <summary>
        /// One received frame waiting to be decoded. baData holds the frame as given to
        /// AddRxedEvent; ExecuteRxedMessages reads the channel code from baData[6].
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// Ring size for saDeviceRxMsgEventsBuf. One slot stays unused so that head == tail means
        /// empty, giving 19 usable slots.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        #endregion

        #endregion

        #region fields for variables

        public Protocol_TestDev.RxMessage[] saTxMessageBuf = new Protocol_TestDev.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Ring storage: AddRxedEvent writes at bDeviceRxMsgEventsBufHead, ExecuteRxedMessages
        /// reads at bDeviceRxMsgEventsBufTail.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Holds the display values. ExecuteRxedMessages writes most of them as strings, and uiVref
        /// is also read back by ClearErrors and ReadVout.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
                
        /// <summary>
        /// ReadEeprom and ClearEeprom split these 256 bytes into pages: 256 / 32 = 8 read requests,
        /// or 256 / 16 = 16 clear writes. ImportEepromTable rejects files with more than 256
        /// entries.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// May be null. Bootloader replies are handed to it only when it is set and broadcast mode
        /// is off.
        /// </summary>
        public Bootloader_TestDev Bootloader;
        
        /// <summary>
        /// EnableLog(true) replaces this object and EnableLog(false) sets it to null, so code that
        /// uses it checks bEnableLogToFile first.
        /// </summary>
        public LogFile_TestDev LogToFile = new LogFile_TestDev();
        public EepromFile_TestDev EepromFile = new EepromFile_TestDev();
        /// <summary>
        /// Shared table that ReadEeprom replies fill through AddEepromData, that ImportEepromTable
        /// loads, and that ExportEepromTable and WriteEeprom read.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        
        /// <summary>
        /// True while periodic reading runs; tmrRead_Tick copies it into the read timer's
        /// IsEnabled.
        /// </summary>
        private bool _bReadEndless;
        private ushort _uiReadInterval;
        private bool _bLockThread = true;
        private bool _bStandByEn;
        private bool _bInhibitEn;
        private bool _b2PhaseEn;
        /// <summary>
        /// Source of control word bits 2 and 3. Unlike b2PhaseEn, status replies do not overwrite
        /// it.
        /// </summary>
        private bool _b2PhaseEnRequest;
        /// <summary>
        /// Passed in every output-voltage message; ClearErrors sets it true only for the length of
        /// one send.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn;
        private bool _bDisableFan;
        public bool _bEnableLogToFile;
        /// <summary>
        /// Output enable sent with SetStandByAllConnectedPS. It starts true, so the first call
        /// turns the outputs off.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// While true, bootloader replies are not forwarded to Bootloader.
        /// </summary>
        private bool _bBroadCastEnabled;

        // readee values and default values
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" };
        /// <summary>
        /// Eight chart labels. Their positions differ from eReadbackValueIdx (Vout is 3 here and 7
        /// there), so a label position cannot be used as iSeriesSourceValIdx unchanged.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// LogDataToFile writes these 15 values to log slots 1 to 15 in this order, after the
        /// timestamp in slot 0.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[15] 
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
            new MonitorReadBackValue("Tsec", 0, 0, false),
            new MonitorReadBackValue("FanSpeed", 0, 0, false),
            new MonitorReadBackValue("Vmargin", 0, 0, false),
        };

        /// <summary>
        /// Repeats ReadAllData at uiReadInterval. It is created disabled, and ReadDeviceData
        /// enables it only in endless mode.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Calls ExecuteRxedMessages every 10 ms, so at most 100 queued replies are decoded per
        /// second.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public Thread RxMsgExecuteThread;

        /// <summary>
        /// Traces for charts 1 to 3. Public chart methods take a 1-based chart number and subtract
        /// one.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] {new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)};

        /// <summary>
        /// Read position of the ring. It wraps at DEV_RX_BUF_SIZE, and when it equals the head the
        /// ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;
        public byte bDeviceRxMsgEventsBufHead;
        /// <summary>
        /// Passed through in every output-voltage message sent by this class.
        /// </summary>
        public bool bEnable2ndCOM;

        public bool bCalibrationModeEnabled;

        /// <summary>
        /// Named values for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// The same object as ucDevice, cast once so that ucDevice_TestDev members can be called
        /// without casting again.
        /// </summary>
        private ucDevice_TestDev ucDeviceTCP;
        #endregion
                      
                
        #region properties
        public bool bReadEndless
        {
            set { _bReadEndless = value; }
            get { return _bReadEndless; }
        }

        /// <summary>
        /// Example: 1500 ms becomes TimeSpan(0,0,0,1,500), which is 1.5 s. A value of 0 gives a
        /// zero interval; ReadDeviceData, ClearErrors and SetSeriesLength also read 0 as "no
        /// periodic reading".
        /// </summary>
        public ushort uiReadInterval
        {
            set 
            { 
                _uiReadInterval = value;
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
            get { return _uiReadInterval; }
        }

        public bool bLockThread
        {
            set { _bLockThread = value; }
            get { return _bLockThread; }
        }

        /// <summary>
        /// Toggled by SetStandBy and replaced by bit 6 of every status reply through
        /// UpdateStatusWord.
        /// </summary>
        public bool bStandByEn
        {
            set { _bStandByEn = value; }
            get { return _bStandByEn; }
        }

        /// <summary>
        /// Toggled by SetInhibit and replaced by bit 5 of every status reply.
        /// </summary>
        public bool bInhibitEn
        {
            set { _bInhibitEn = value; }
            get { return _bInhibitEn; }
        }

        /// <summary>
        /// Toggled by Set2Phase and replaced by bit 7 of every status reply; the control word is
        /// built from b2PhaseEnRequest instead.
        /// </summary>
        public bool b2PhaseEn
        {
            set { _b2PhaseEn = value; }
            get { return _b2PhaseEn; }
        }

        public bool b2PhaseEnRequest
        {
            set { _b2PhaseEnRequest = value; }
            get { return _b2PhaseEnRequest; }
        }

        public bool bOVPEn
        {
            set { _bOVPEn = value; }
            get { return _bOVPEn; }
        }

        public bool bDisableFan
        {
            set { _bDisableFan = value; }
            get { return _bDisableFan; }
        }

        public bool bOutputEnAllConnectedPS
        {
            set { _bOutputEnAllConnectedPS = value; }
            get { return _bOutputEnAllConnectedPS; }
        }

        public bool bClearErrorsAllConnectedPS
        {
            set { _bClearErrorsAllConnectedPS = value; }
            get { return _bClearErrorsAllConnectedPS; }
        }

        public bool bEnableLogToFile
        {
            set { _bEnableLogToFile = value; }
            get { return _bEnableLogToFile; }
        }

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

        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        #endregion



        #region Constructors

        /// <summary>
        /// constructor used to create class with a default device gui control
        /// </summary>
        public Device_TestDev(ucDevice_TestDev ucDev, byte bDeviceAddress)
        {
            // The address is set before DeviceInitialize so that it is ready for any later
            // message.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            // keep the given device gui control, or create one
            ucDevice = ucDev ?? new ucDevice_TestDev();
            // The cast holds only when ucDev is a ucDevice_TestDev or null; when it is null, a new
            // one is created.
            ucDeviceTCP = (ucDevice_TestDev)ucDevice;

        }

        /// <summary>
        /// constructor used to create class with device gui control and device timer
        /// only needed for controls then connected with device class
        /// </summary>
        /// <param name="sDeviceName">device name filled in class am connected gui control</param>
        public Device_TestDev(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();

            // The control gets this instance, so UI actions can call back into this device object.
            ucDevice = new ucDevice_TestDev(this, sDeviceName, bDevId, bDeviceAddress);

            ucDeviceTCP = (ucDevice_TestDev)ucDevice;
        }

        /// <summary>
        /// Call only once per instance. Each call adds another Tick handler and another (-1, -1)
        /// point to every series, so a second call would make each tick run its handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            //enable multiview
            bMultiViewSupported = true;

            // enable execution of msg queue
            bRxMsgExecuteThreadEnable = true;

            #region chart read tmer init
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the read timer configured but idle until
            // ReadDeviceData sets IsEnabled.
            tmrRead.Start();
            tmrRead.IsEnabled = false;
            #endregion

            #region msg event execute timer
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;

            // Raises the priority of the thread that owns the timer's Dispatcher, which is the
            // thread that constructed this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;
            #endregion

            // Goes through the property so that tmrRead.Interval is set as well: 1000 ms gives a 1
            // s interval.
            uiReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Placeholder point so that each chart has data before its source is chosen;
            // SetChartSeriesSource clears it.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

        }
        #endregion


        #region control select
        /// <summary>
        /// select own tab in window, called by window
        /// </summary>
        /// <param name="bIdx">tab page index</param>
        public override void SelectTab(byte bIdx)
        {
            // Switches the tab in the UI first, then records the index in bLastSelectedTab.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        #endregion

        #region Device Commands

        public void SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // Sends with output enable true and the current clear-errors flag. bSaveToEeprom
            // chooses whether the device stores the setpoint.
            SerialCom_TestDev.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
            
        }

        public void SetStandByAllConnectedPS()
        {
            // Flips the stored enable before sending, so consecutive calls turn the outputs off
            // and on in turn.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            
            // Sends 0 V together with the new enable state, then asks for the status channel 0x15
            // so that UpdateStatusWord refreshes the flags.
            SerialCom_TestDev.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x15, 00); /* read status */
        } 

        /// <summary>
        /// Toggles standby, writes the rebuilt control word to channel 0x13, waits, then asks for
        /// 0x13 again. The return value is the local toggled flag, not the device's confirmation.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            bStandByEn = !bStandByEn;

            // Builds all six control bits from the current fields, so any other flag changed
            // earlier is sent in this write too.
            uiControlWord = CreateControlWord(false);
            
            // High byte first. Example: standby on and everything else off gives 0x0001 | 0x0008
            // (bit 3, because the 2-phase request is off) = 0x0009, sent as {0x00, 0x09}.
            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);
            
            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            // Blocks the calling thread for 100 ms. If that thread owns the dispatcher timers, no
            // queued reply is decoded during the wait.
            System.Threading.Thread.Sleep(100);

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);
            
            return bStandByEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy, but toggles the inhibit flag, which is control word bit 1.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            bInhibitEn = !bInhibitEn;

            uiControlWord = CreateControlWord(false);

            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            System.Threading.Thread.Sleep(100);


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);

            return bInhibitEn;
        }
        
        /// <summary>
        /// Toggles both the displayed 2-phase flag and the request flag. Only the request reaches
        /// the control word, as the complementary pair of bits 2 and 3.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;

            uiControlWord = CreateControlWord(false);

            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            System.Threading.Thread.Sleep(100);


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);

            return b2PhaseEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy, but toggles the fan-disable flag, which is control word bit
        /// 5.
        /// </summary>
        public bool DisableFan()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            bDisableFan = !bDisableFan;

            uiControlWord = CreateControlWord(false);

            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            System.Threading.Thread.Sleep(100);


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);

            return bDisableFan;
        }

        /// <summary>
        /// Changes no flag. It resends the current control word with bit 15 set through
        /// CreateControlWord(true). It returns true in every case.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            uiControlWord = CreateControlWord(true);

            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            System.Threading.Thread.Sleep(100);


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);

            return true;
        }
        
        /// <summary>
        /// Same sequence as SetStandBy, but toggles the OVP flag, which is control word bit 4.
        /// </summary>
        public bool SetOVP()
        {
            byte[] buffer = new byte[2];
            ushort uiControlWord = 0;

            bOVPEn = !bOVPEn;

            uiControlWord = CreateControlWord(false);

            buffer[0] = (byte)(uiControlWord >> 8);
            buffer[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x13, buffer, 1);

            System.Threading.Thread.Sleep(100);


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, uiControlWord);

            return bOVPEn;
        }

        /// <summary>
        /// Bit layout: 0 standby, 1 inhibit, 2 2-phase requested, 3 2-phase not requested, 4 OVP, 5
        /// fan disabled, 15 save. Example: standby, request and OVP on with bSave gives 0x0001 |
        /// 0x0004 | 0x0010 | 0x8000 = 0x8015.
        /// </summary>
        private UInt16 CreateControlWord(Boolean bSave)
        {
            UInt16 uiTxVal = 0;

            uiTxVal |= Convert.ToUInt16(bStandByEn);
            uiTxVal |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);
            uiTxVal |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bits 2 and 3 are always opposites, so exactly one of them is set in every word.
            uiTxVal |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiTxVal |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);
            uiTxVal |= (ushort)(Convert.ToUInt16(bDisableFan) << 5);

            if (bSave)
            {
                uiTxVal |= 0x8000;
            }
            
            return uiTxVal;
        }

        public bool ClearErrors()
        {
            // The flag rides on the output-voltage message below and is cleared again before
            // returning.
            bClearErrorsAllConnectedPS = true;

            /* give 2nd device time to read new readback value */
            if (uiReadInterval == 0)
            {
                // With no periodic reading, Vref is requested first. ReadVout already waits 200
                // ms, and ExecuteRxedMessages then decodes only the oldest queued reply, which
                // need not be the Vref reply.
                this.ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }

            // Resends the last read Vref as the setpoint, so clearing errors leaves the output
            // voltage where it was.
            SetOutputVoltage(Convert.ToDouble(DevReadBackData.uiVref),false); //second device needs same voltage in case of broadcast of setting output voltage

            bClearErrorsAllConnectedPS = false;

            return true;
        }

        /// <summary>
        /// The duty is scaled by 10 before sending. Example: 45 becomes 450 = 0x01C2, sent as
        /// {0x01, 0xC2} to channel 0x18. In the default unchecked context, inputs above 6553 wrap
        /// (6554 gives 4).
        /// </summary>
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty *= 10;

            byte[] buffer = new byte[2];

            buffer[0] = (byte)(uiDuty >> 8);
            buffer[1] = (byte)(uiDuty & 0xFF);

                        
            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, 0x18, buffer, 1);

            return true;
        }


        /// <summary>
        /// Stores the word and takes three flags from it. Example: 0x00A0 has bits 5 and 7 set,
        /// giving inhibit true, standby false and 2-phase true. It returns true in every case.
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
        /// Needs at least 8 bytes; fewer throws IndexOutOfRangeException. The bytes are read as
        /// four big-endian words, for example {0x12, 0x34, ...} gives word 0 = 0x1234.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] uiaDebugStatusWords = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                uiaDebugStatusWords[i] = (ushort)((baStatus[2 * i] << 8) + baStatus[2 * i + 1]);
            }

            DevReadBackData.uiaDebugStatusWords = uiaDebugStatusWords;
        }
        #region EEPROM List

        /// <summary>
        /// Appends one table row per byte, with addresses counting up from uiAddress in decimal. A
        /// null array adds nothing. Nothing removes rows already present, so ReadEeprom clears the
        /// table before requesting pages.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    // Hex uses format "X", which has no leading zero (10 gives "A"). ASCII is the
                    // character whose code equals the byte.
                    this.EepromData.EepromContent.Add(new EepromData()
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
        /// Replaces the row whose index equals bAddress, so it assumes row index and EEPROM address
        /// match. Addresses beyond the current row count are ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                this.EepromData.EepromContent[bAddress] = new EepromData()
                    {
                        sAddress = (bAddress).ToString(),
                        sValHex = bVal.ToString("X"),
                        sValAscii = Convert.ToChar(bVal).ToString(),
                        sValDec = bVal.ToString()
                    };
            }
        }

        public Boolean ImportEepromTable(string sFileName)
        {
            // Clearing first means every failed import leaves the table empty.
            this.EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();

                // A file with more than 256 entries is rejected before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                // Each value string must parse as a byte (0 to 255). Example: "65" gives hex "41",
                // ASCII "A" and decimal "65", with the decimal text kept exactly as it is in the
                // file.
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        this.EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = EepromFile.saAddress[i],
                            sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                            sValDec = EepromFile.saValue[i]
                        });
                    }
                    catch 
                    {
                        // One bad value discards the rows already added and closes the file, so
                        // the import succeeds completely or leaves an empty table.
                        this.EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return false;
                    }
                }


                EepromFile.CloseFile();
                return true;
            }
            else
            {
                this.EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        /// <summary>
        /// Writes the header, then one line per table row. Only line slots 0 (address), 5 (hex) and
        /// 6 (decimal) are set from the row. It returns false if the file cannot be opened or if
        /// any write throws.
        /// </summary>
        public Boolean ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();

                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[i].sValDec;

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
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Only calibration pointers 0 to 0x12 are stored; larger ones are ignored. The array is
        /// assigned back through the property so that its setter runs after the element has
        /// changed.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 0x13)
            {
                ushort[] uiaCalibrConsts = DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibrConsts[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaCalibrConsts;
            }
        }

        public bool ReadDeviceData()
        {
            // Returns false at once when serial communication is off, and then starts no timer and
            // opens no log.
            if (SerialCom_TestDev.bSerialComEnabled == true)
            {
                // Endless mode needs both bReadEndless and a nonzero interval. The timer then
                // repeats ReadAllData, and the log stays open until ReadDeviceDataStop.
                if (bReadEndless && uiReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;

                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }

                    ChartLogInit();
                    
                    // An immediate first pass, so data is requested without waiting one timer
                    // interval.
                    ReadAllData();

                }
                else
                {
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    // One pass with the log opened and closed around it. ReadAllData logs before
                    // it sends requests, so this pass writes the values held from earlier replies.
                    ReadAllData();

                    if (bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
                    }
                }
                return true;                
            }
            else // device no longer available, communication stopped
            {
                return false;
            }  
        }

        public void ReadDeviceDataStop()
        {
            // Setting the property also sets the timer interval to zero. Clearing bReadEndless
            // makes the next tick disable the timer.
            this.uiReadInterval = 0;

            this.bReadEndless = false;
            
            // Closes the log file but leaves bEnableLogToFile set, so the next ReadDeviceData can
            // open it again.
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }
        
        /// <summary>
        /// read all monitor data 
        /// </summary>
        public void ReadAllData()
        {
            // The axes are updated from the series state left by the previous pass, before
            // UpdateChart adds this pass's point.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

                        
            // Charting and logging use the values decoded so far. The requests below only refresh
            // them for the next pass, because replies are decoded later by the 10 ms timer.
            UpdateChart();
            LogDataToFile();
            

            // The third argument is 0 for every read request in this pass. Each reply is matched
            // back to a value by its channel code in ExecuteRxedMessages.
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x04, 00); /* Vin L12 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x05, 00); /* Vin L23 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x06, 00); /* Vin L31 */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x07, 00); /* Freq L12 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x08, 00); /* Freq L23 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x09, 00); /* Freq L31 */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x00, 00); /* Vout */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x01, 00); /* Iout */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x02, 00); /* Pout */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x03, 00); /* Vref */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0A, 00); /* Vint */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0D, 00); /* ERR 1 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0E, 00); /* ERR 2 */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x16, 00); /* Tamb */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x17, 00); /* Tsec */


            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0F, 00); /* Warning Indicator */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x13, 00); /* Control Word */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x15, 00); /* Status */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x1B, 00); /* control flags */

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0B, 00); /* Fan speed */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x18, 00); /* Fan duty */
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x0C, 00); /* Vmargin */
        }
        
        public String ReadVout()
        {
            // Requests Vref, waits 200 ms and returns the uiVref string held at that moment. That
            // string is the new value only if the reply was decoded during the wait; otherwise it
            // is the previous one.
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x03, 00); /* Vref */

            System.Threading.Thread.Sleep(200);

            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// save monitor values in file 
        /// </summary>
        public void LogDataToFile()
        {
            if (this.bEnableLogToFile)
            {
                // Slot 0 gets the local timestamp and slots 1 to 15 the monitor values. An
                // exception while filling is swallowed and the row is still written with whatever
                // slots were filled.
                this.LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);

                try
                {
                    for (int i = 0; i < this.saMonitorReadBackValues.Length; i++ )
                    {
                        this.LogToFile.saLogFileData[i + 1] = this.saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch
                { 
                }
                this.LogToFile.WriteData();
            }
        }


        /// <summary>
        /// Enabling creates a new log object. Logging is switched on only when ExistFile(path)
        /// returns true; the header is written first.
        /// </summary>
        public void EnableLog(Boolean bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                this.LogToFile = new LogFile_TestDev(path, extension);

                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    this.bEnableLogToFile = true;
                }
            }
            else
            {
                this.bEnableLogToFile = false;

                LogToFile.CloseFile();
                // After this, LogToFile is null until logging is enabled again, so each use of it
                // must stay behind a bEnableLogToFile check.
                LogToFile = null;
            }
        }

        public void ReadFWrevision()
        {
            SerialCom_TestDev.EnableSerialCom(true);
            // Cleared so that the UI shows an empty revision until the reply to channel 0x12 is
            // decoded.
            DevReadBackData.sFWrev = "";
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x12, 0); /* read device software version */
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Every later message from this object goes to the new address. Replies are still
            // matched by channel code, not by this address.
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns fixed rating text; nothing is read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            String sInfo = Environment.NewLine +
                                "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                                "   Output Voltage (adjustable):        110Vdc " + Environment.NewLine +
                                "   Output Current :                    36A         " + Environment.NewLine +
                                "   Nominal Output Power:               4000W (110V/36A) " + Environment.NewLine + Environment.NewLine +
                                "   Operational Temperature:            -20...55°C of ambient ";

            return sInfo;
        }

        public void ChangeStatusWordBit(byte bBit)
        {
            // The bit number is split into word index (high byte) and bit within the word (low
            // byte). Example: bit 37 gives 37 / 16 = 2 and 37 % 16 = 5, so 0x0205 is sent.
            SerialCom_TestDev.TxMsg_WriteDebugStatusWord(this.bDevAddr, (ushort)((((ushort)(bBit / 16)) << 8) + (ushort)(bBit % 16)));
        }
        #endregion

        #region eeprom functions
        public void ReadEeprom()
        {
            // The table is emptied first because each page reply is appended by AddEepromData in
            // the order the replies are decoded.
            this.EepromData.EepromContent.Clear();

            for (int page = 0; page < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES) ; page++)
            {
                // Eight requests with start addresses 0, 32, ..., 224, each with the count
                // argument 32 / 2 = 16. The highest start address, 224, fits the byte cast.
                SerialCom_TestDev.TxMsg_ReadEepromData(bDevAddr, (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES * page), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                // Together with the next wait this gives 240 ms per page, so the whole read blocks
                // the caller for about 1.9 s.
                System.Threading.Thread.Sleep(200);

                
                System.Threading.Thread.Sleep(40);
            }
        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            // Chunks of 32 / 2 = 16 bytes. The same buffer is refilled for every chunk.
            byte[] CrntCtrlData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];

            // An empty table sends nothing and returns false.
            if (this.EepromData.EepromContent.Count > 0)
            {

                Eeprom eeprom = new Eeprom();

                eeprom.EepromContent = this.EepromData.EepromContent;

                // The chunk count uses integer division, so rows beyond a multiple of 16 are not
                // sent. Example: 250 rows give 15 chunks covering rows 0 to 239; 256 rows give 16
                // chunks with start addresses up to 240.
                for (int page = 0; page < (eeprom.EepromContent.Count / CrntCtrlData.Length); page++)
                {
                    for (int i = 0; i < CrntCtrlData.Length; i++)
                    {
                        // Each decimal text must parse as a byte; otherwise Convert.ToByte throws
                        // and the chunks that follow are not sent.
                        CrntCtrlData[i] = Convert.ToByte(eeprom.EepromContent[i + CrntCtrlData.Length * page].sValDec);
                    }

                    // The instance flag takes priority: when bCustomerOnly is set, the
                    // customer-only flag is sent as true whatever bDebugCustomerOnly says.
                    if (this.bCustomerOnly)
                    {
                        SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(CrntCtrlData.Length * page), (ushort)(CrntCtrlData.Length / 2), CrntCtrlData, this.bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(CrntCtrlData.Length * page), (ushort)(CrntCtrlData.Length / 2), CrntCtrlData, bDebugCustomerOnly);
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

        public void ClearEeprom()
        {
            // A 16-byte chunk filled with 0xFF is written over the whole 256-byte range.
            byte[] CrntCtrlData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];

            for (int i = 0; i < CrntCtrlData.Length; i++)
            {
                CrntCtrlData[i] = 0xFF;
            }
            

            // 256 / 16 = 16 writes at start addresses 0, 16, ..., 240, each with the count
            // argument 8, and 80 ms of blocking wait after each.
            for (int page = 0; page < (DEV_EEPROM_LENGTH_IN_BYTES / CrntCtrlData.Length); page++)
            {
                SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(CrntCtrlData.Length * page), (ushort)(CrntCtrlData.Length / 2), CrntCtrlData, this.bCustomerOnly);

                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }
        #endregion

        #region chart functions

        public void ChartLogInit()
        {

        }

        /// <summary>
        /// select the monitor value shown in a chart and reset its series collection
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // chartIdx is 1-based; 0 gives index -1 and throws IndexOutOfRangeException. Resetting
            // the time base together with the points restarts the x axis at zero.
            this.saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            this.saChartSeries[uiChartIdx - 1].series.Clear();

            this.saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;

            // A negative index disables plotting for this chart even when bSeriesEnabled is true.
            this.saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;

            // Resets the axis maximum so that it grows again from the new source's readings.
            this.saChartSeries[uiChartIdx - 1].uiMaxValue = 0; 

        }

        public void UpdateChart()
        {
            // Each call moves x on by one read interval in seconds. Example: 250 ms gives 0.25, so
            // four calls add 1.0 s.
            double dblXaxisIncrement = ((double)uiReadInterval / 1000);

            System.GC.Collect();
            
            
            // A series is plotted only when it is enabled and has a non-negative source. The byte
            // cast that follows relies on that non-negative index.
            if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {

                saChartSeries[0].uiChartTimeBase += dblXaxisIncrement;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Drops the oldest point once the count reaches the limit, and at most one point
                // per call.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                if(saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The cast truncates. Example: 53.7 gives (ushort)54.7 = 54. Readings that are
                    // all negative never raise the maximum above its starting 0.
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            // Same steps as chart 1, but the oldest point is dropped only once the count is above
            // uiSeriesLength.
            if (saChartSeries[1].bSeriesEnabled == true && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dblXaxisIncrement;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            // Same steps as chart 2, for the third chart.
            if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dblXaxisIncrement;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }


        /// <summary>
        /// calculates series collection length from range value and monitoring intervall
        /// and removes values exceeding the new length
        /// </summary>
        /// <param name="uiChartIdx"></param>
        /// <param name="uiChartRange"></param>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            ushort uiSeriesLength = 0;

            // With a zero interval the limit keeps its previous value, and only the trimming below
            // runs.
            if (uiReadInterval > 0)
            {
                 // Points needed for the visible range plus 10 %. Example: 60 s at 500 ms gives
                 // 60000 / 500 = 120, then 120 * 110 / 100 = 132.
                 saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000) / (uiReadInterval) * 110 / 100); // 10 % more values as needed
            }
            

            uiSeriesLength = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // Removes the oldest points above the new limit. Example: 200 points with a limit of
            // 132 removes 68. When the count is already within the limit, the difference is zero
            // or negative and nothing is removed.
            for (int i = 0; i < (uiSeriesLength - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++) 
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

#endregion

        #region technical view

        #region debug protocol
        public void ReadCalibrationConsts()
        {

        }

        public void WriteCalibrationConst(UInt16 uiCalibrPointer, ushort uiData)
        {
            // The pointer is truncated to a byte. The read request that follows makes the reply
            // pass through UpdateCalibrationData, so the displayed constant is updated from the
            // device.
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TestDev.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Writes without requesting a read-back, so the displayed constant is not refreshed here.
        /// </summary>
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, ushort uiData)
        {
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Asks the device to store its constants; no read-back is requested.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0x00); /*save calibration constants in Eeprom*/
        }

        /// <summary>
        /// Toggles the local flag, sends enable (0xAA15) or disable (0x0000) on calibration pointer
        /// 0xFE, then requests the control flags channel 0x1B. It returns the new state.
        /// </summary>
        public Boolean EnableCalibrationMode()
        {
            this.bCalibrationModeEnabled = !(this.bCalibrationModeEnabled);
            if (this.bCalibrationModeEnabled == true)
            {
                SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA15); /*enable calibration mode*/
                SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x1B, 00); /* control flags */
            }
            else if (this.bCalibrationModeEnabled == false)
            {
                SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0x0000); /*disable calibration mode*/
                SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, 0x1B, 00); /* control flags */
            }
            return this.bCalibrationModeEnabled;
        }

        /// <summary>
        /// Clears only the local flag and sends nothing, so the next EnableCalibrationMode call
        /// sends enable.
        /// </summary>
        public Boolean DisableCalibrationMode()
        {
            this.bCalibrationModeEnabled = false; 

            return this.bCalibrationModeEnabled;
        }
        /// <summary>
        /// read all calibration data 
        /// </summary>
        public void ReadAllCalibrationData()
        {

            // One read request per slot of uiaCalibrationConstantsValues, sent without any wait
            // between requests. The replies fill the slots through UpdateCalibrationData.
            for (int i = 0; i < this.DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TestDev.TxMsg_ReadCalibrationData(bDevAddr, (Byte)i, 00);
            }
        }
        #endregion
        #endregion

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer switches itself off on the first tick after bReadEndless becomes false, so
            // no separate stop call is needed.
            this.tmrRead.IsEnabled = bReadEndless;

            if (bReadEndless == true)
            {
                this.ReadAllData();
            }
        }

        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // At most 19 events wait between two drains; a twentieth event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % Device_TestDev.DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            // The slot is filled before head moves past it, so ExecuteRxedMessages never sees a
            // half-written entry at tail. baData keeps the caller's array.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead >= Device_TestDev.DEV_RX_BUF_SIZE) { bDeviceRxMsgEventsBufHead = 0; }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {

            // Decodes at most one queued reply per tick. Once bRxMsgExecuteThreadEnable is false
            // the timer stops itself, and nothing in this class starts it again.
            if (bRxMsgExecuteThreadEnable)
            {
                this.ExecuteRxedMessages();
            }
            else
            {
                this.tmrExecuteRxedData.Stop();
            }

            
        }

        /// <summary>
        /// Stops both timers, so no replies are decoded and no periodic reads are sent until the
        /// timers are started again.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        
        /// <summary>
        /// called from device timer or event function
        /// the next received serial port message is evaluated
        /// device values are updated and logged
        /// </summary>
        public void ExecuteRxedMessages()
        {
            // Decodes the oldest queued reply only, and leaves the queue unchanged when it is
            // empty.
            byte bChannelCode = 0;
            ushort uiValue = 0;

            byte bReadBackIdx = 0;

            byte bIdx;
            byte bAddress;

            double dblValue = 0;

            if (this.bDeviceRxMsgEventsBufHead != this.bDeviceRxMsgEventsBufTail)
            {
                // Byte 6 of the raw frame is the channel code that identifies the reply.
                bChannelCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];

                /* find readback name by channel code in readback index structure*/
                for (int i = 0; i < 30; i++)
                {
                    // Searches the first 30 entries of saChannels. An unmatched code leaves
                    // bReadBackIdx at 0, so the reply is handled as the property with id 0.
                    if (bChannelCode == Protocol_TestDev.saChannels[i].bChannel_code)
                    {
                        bReadBackIdx = Protocol_TestDev.saChannels[i].bChannel_id;
                        break;
                    }
                }

                // Codes below 0xE6 carry one channel value; higher codes carry EEPROM,
                // calibration, debug-status or bootloader frames, which have their own parsers.
                if (bChannelCode < 0xE6)
                {
                    switch (bReadBackIdx)
                    {
                        case (byte)Protocol_TestDev.ePropIds.ePropId_VinL1:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiValue;
                            this.DevReadBackData.uiVinL1 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVinL12].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_VinL2:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiValue;
                            this.DevReadBackData.uiVinL2 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVinL23].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_VinL3:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiValue;
                            this.DevReadBackData.uiVinL3 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVinL31].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FreqL1:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiValue;
                            this.DevReadBackData.uiFreqL1 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eFreqL12].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FreqL2:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiValue;
                            this.DevReadBackData.uiFreqL2 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eFreqL23].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FreqL3:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiValue;
                            this.DevReadBackData.uiFreqL3 = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eFreqL31].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Vout:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            // Raw counts are divided by the channel unit. Example: with a unit of
                            // 100, a raw 11000 becomes 110.0.
                            dblValue = ((double)uiValue / (double)Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Vout].uiUnit);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dblValue;
                            this.DevReadBackData.uiVout = dblValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVout].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Iout:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);

                            dblValue = ((double)uiValue / (double)Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Iout].uiUnit);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = dblValue;
                            this.DevReadBackData.uiIout = dblValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eIout].sVal = dblValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Vint:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            dblValue = ((double)uiValue / (double)Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Vint].uiUnit);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiValue;
                            this.DevReadBackData.uiVint = dblValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVint].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Pout:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiValue;
                            this.DevReadBackData.uiPout = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.ePout].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Tamb:
                            {
                                short iValue;
                                // The cast reads the 16-bit value as signed, so temperatures below
                                // zero come through. Example: 0xFFFB becomes -5.
                                iValue = (short)SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                                this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = iValue;
                                this.DevReadBackData.uiTamb = iValue.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eTamb].sVal = iValue.ToString();
                                }
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Tsec:
                            {
                                short iValue;
                                iValue = (short)SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                                this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = iValue;
                                this.DevReadBackData.uiTsec = iValue.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eTsec].sVal = iValue.ToString();
                                }
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Vref:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);

                            // A raw 0xFFFF is skipped, so the stored Vref and the setpoint that
                            // ClearErrors resends keep their previous values.
                            if (uiValue == 0xFFFF)
                                break;

                            dblValue = ((double)uiValue / (double)Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Vref].uiUnit);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = dblValue;
                            this.DevReadBackData.uiVref = dblValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVref].sVal = dblValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_ErrorIndicator1:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.DevReadBackData.uiErrorIndicator1 = uiValue;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eError1].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_ErrorIndicator2:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.DevReadBackData.uiErrorIndicator2 = uiValue;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eError2].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_WarningIndicator:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.DevReadBackData.uiWarningIndicator = uiValue;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eWarning1].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_ControlWord:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.DevReadBackData.uiControlWord = uiValue;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.ePSUControlWord].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Status:
                            {
                                ushort uiStatus = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                                this.DevReadBackData.uiStatusWord = uiStatus;
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eStatus].sVal = uiStatus.ToString();
                                }
                                UpdateStatusWord(uiStatus);
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FWrev:
                            uiValue = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            this.DevReadBackData.sFWrev = SerialCom_TestDev.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_SerialAddr:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            // When the reported address equals bDevAddr, it is kept. Any other
                            // value sets bDevAddr to 0, so later commands go to address 0 until
                            // SetAddressForGUI is called.
                            if (bDevAddr == (byte)uiValue)
                            {
                                bDevAddr = (byte)uiValue;
                            }
                            else
                            {
                                bDevAddr = 0;
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FanSpeedRpm:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            this.DevReadBackData.uiFanSpeedRpm = uiValue.ToString();
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanSpeed].uiVal = uiValue;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eFanRpm].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_FanSpeedDuty:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            // A raw 0xFFFF is skipped, so the stored duty keeps its previous
                            // value.
                            if (uiValue == 0xFFFF)
                                break;
                            // Integer division by the channel unit. Example: with a unit of 10, a
                            // raw 457 becomes 45.
                            uiValue /= Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_FanSpeedDuty].uiUnit;
                            this.DevReadBackData.uiFanSpeedDuty = uiValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eFanDuty].sVal = uiValue.ToString();
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_Vmargin:
                            uiValue = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            dblValue = (((double)uiValue) / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Vmargin].uiUnit);
                            this.saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmargin].uiVal = dblValue;
                            this.DevReadBackData.uiVmargin = dblValue.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)LogFile_TestDev.eFileLogValueIdx.eVmargin].sVal = uiValue.ToString();
                            }
                            break;
                    }
                }
                else
                {
                    switch (bReadBackIdx)
                    {
                        // Customer and debug EEPROM replies both append to the same table through
                        // AddEepromData, starting at the address carried in the frame.
                        case (byte)Protocol_TestDev.ePropIds.ePropId_EepromDataCustomer:
                        case (byte)Protocol_TestDev.ePropIds.ePropId_EepromDataDebug:
                            {
                                ushort uiAddress;
                                byte[] baData;

                                baData = SerialCom_TestDev.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress, out uiAddress);
                                
                                AddEepromData(baData, uiAddress);
                            }
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_CalibrationData:
                            // Pointers of 0x13 and above are dropped by UpdateCalibrationData.
                            uiValue = SerialCom_TestDev.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress, out bIdx);
                            UpdateCalibrationData(uiValue, bIdx);
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_DebugStatusWord:
                            this.DevReadBackData.uiaDebugStatusWords = SerialCom_TestDev.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAddress);
                            break;
                        case (byte)Protocol_TestDev.ePropIds.ePropId_BldReply:
                            // The raw frame goes to the bootloader only in point-to-point mode and
                            // only when one is attached; otherwise the reply is discarded.
                            if (bBroadCastEnabled == false)
                            {
                                if (Bootloader != null)
                                {
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;
                    }
                }

                // The tail moves on only after decoding. If a case throws, the same entry stays at
                // the tail and is read again on the next call.
                this.bDeviceRxMsgEventsBufTail++;
                if (this.bDeviceRxMsgEventsBufTail >= Device_TestDev.DEV_RX_BUF_SIZE) { this.bDeviceRxMsgEventsBufTail = 0; }
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Stops endless reading first and re-enables the UI's read-back control, then turns serial
        /// communication off. The reader and writer flags are static, so they are shared by every
        /// device object.
        /// </summary>
        public override void StopCommunication()
        {
            if (this.bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

            SerialCom_TestDev.EnableSerialCom(false);

            SerialCom_TestDev.bReadThreadEnable = false;
            SerialCom_TestDev.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Turns serial traffic off and closes the log, ignoring any error from closing. The timers
        /// are not stopped here; StopExecuteRxedMessage stops them.
        /// </summary>
        public override void Close()
        {
            SerialCom_TestDev.EnableSerialCom(false);
            SerialCom_TestDev.bReadThreadEnable = false;
            SerialCom_TestDev.bWriteThreadEnable = false;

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
            // Serial communication is enabled before the base class runs its own enabling.
            SerialCom_TestDev.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Rebuilds both interval lists from the port's baud rate. Example: 115200 baud gives
        /// "once", 500, 1000, 2000 and 5000; a baud rate of 1000 or lower leaves only "once".
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort uiIdx = 0;

            // The selection is cleared before the items, so no selected index points into an
            // emptied list.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1; 

            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();

            // Both lists start with "once". The loops below start at index 1, so the non-numeric
            // "once" is never passed to Convert.ToUInt16.
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiIdx]);
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiIdx++]);

            // Above 200000 baud every interval is offered.
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                // Above 100000 baud, intervals shorter than 500 ms are left out.
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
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
                // Above 1000 baud, only intervals of 2000 ms or more are offered.
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }

            // Selects "once" in the monitor list only; the debug list is left with no selection.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;

            base.UpdateReadInterval();
        }

    }



}
