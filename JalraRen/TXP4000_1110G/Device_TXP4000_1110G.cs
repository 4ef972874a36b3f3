/*
 * Models one power supply on a serial link for a WPF front end: user actions become request frames
 * sent through static calls on SerialCom_TXP4000_1110G, and the replies come back later.
 * AddRxedEvent queues each reply in a fixed ring buffer. A 10 ms DispatcherTimer drains that
 * buffer one reply at a time through ExecuteRxedMessages. That method decodes each reply by its
 * channel code and writes the result into DevReadBackData, saMonitorReadBackValues, the EEPROM
 * table, the calibration constants or the bootloader. A second timer, tmrRead, repeats ReadAllData
 * every uiReadInterval while bReadEndless is set; each pass first charts and logs the values
 * already received, then requests new ones. The control-word setters build every bit from local
 * flags, while status-word replies overwrite three of those flags, and several setters sleep the
 * calling thread between a write and its read-back.
 */
#region Using
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GardeRex_Utilities;
#endregion

namespace JalraRen.TXP4000_1110G
{
    /// <summary>
    /// Each instance serves one addressed unit and has its own reply queue, read-back data, charts
    /// and log. The serial link is reached only through static members of SerialCom_TXP4000_1110G,
    /// so every instance shares it.
    /// </summary>
    public class Device_TXP4000_1110G : Device_Template
    {
        #region Public Constants

		public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

		/// <summary>
		/// Chooses the customer flag sent with the EEPROM read, write and clear requests below; in
		/// WriteEeprom, when it is false, the caller's bDebugCustomerOnly is sent instead.
		/// </summary>
		private bool _bCustomerOnly;

		/// <summary>
		/// Sets the capacity of the reply ring buffer saDeviceRxMsgEventsBuf and of the static
		/// saTxMessageBuf; because one slot always stays empty, at most 19 replies can wait at
		/// once.
		/// </summary>
		public const Byte DEV_RX_BUF_SIZE = 20;
        public const Byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ImportEepromTable rejects files with more than this many entries, and ClearEeprom writes
        /// 16 blocks of 16 bytes, which spans the same 256 addresses.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Named values for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        #endregion

        #region ObjectReferences

        /// <summary>
        /// This class never assigns it; while it is null, or while bBroadCastEnabled is true,
        /// bootloader replies in ExecuteRxedMessages are consumed and dropped.
        /// </summary>
        public Bootloader_TXP4000_1110G Bootloader;

        #endregion

        #region Properties
        /// <summary>
        /// EnableLog(true, ...) replaces this object and EnableLog(false, ...) sets it to null;
        /// apart from EnableLog itself, every use sits behind a bEnableLogToFile check.
        /// </summary>
        public LogFile_TXP4000_1110G LogToFile = new LogFile_TXP4000_1110G();
        /// <summary>
        /// Holds the path and parsed columns for EEPROM table import and export; ImportEepromTable
        /// and ExportEepromTable set sFilePath before each open.
        /// </summary>
        public EepromFile_TXP4000_1110G EepromFile = new EepromFile_TXP4000_1110G();


        /// <summary>
        /// While true, each tmrRead tick re-arms the timer and reads again; clearing it makes the
        /// next tick disable the timer.
        /// </summary>
        public bool bReadEndless 
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        /// <summary>
        /// Read period in milliseconds. The value 0 acts as the once mode: ClearErrors tests for
        /// it, ReadDeviceData and SetSeriesLength require more than 0, and UpdateChart uses it as
        /// the time step.
        /// </summary>
        public ushort uiReadInterval
        {
            get
            { 
                return _uiReadInterval;
            }

            set
            {
                _uiReadInterval = value;
                // The millisecond count is split into the seconds and milliseconds fields of
                // TimeSpan(days, hours, minutes, seconds, milliseconds), so 2500 gives 2 s and 500
                // ms; the new period applies to tmrRead at once, even while it runs.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        public bool bLockThread 
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }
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
        /// <summary>
        /// b2PhaseEn mirrors bit 7 of the device status word, while b2PhaseEnRequest is what
        /// CreateControlWord encodes into bits 2 and 3; Set2Phase toggles both together.
        /// </summary>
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
        /// <summary>
        /// Enable flag sent with the broadcast in SetStandByAllConnectedPS; it starts true, so the
        /// first call sends it as false.
        /// </summary>
        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        /// <summary>
        /// Passed as the clear-errors argument of every TxMsg_SetOutputVoltage call in this class;
        /// ClearErrors raises it for a single send and lowers it again.
        /// </summary>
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
		public bool bCustomerOnly
		{
			get { return _bCustomerOnly; }
			set { _bCustomerOnly = value; }
		}
        /// <summary>
        /// When true, ExecuteRxedMessages does not pass bootloader replies on to Bootloader.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }
        #endregion

        #region Properties (only for get)

        /// <summary>
        /// Returns the array itself, not a copy, so a caller that changes an entry changes what
        /// UpdateReadInterval offers.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
   
        #endregion

        #region private varables

        private bool _bReadEndless;
        private ushort _uiReadInterval;
        private bool _bLockThread = true;
        private bool _bStandByEn;
        private bool _bInhibitEn;
        private bool _b2PhaseEn;
        private bool _b2PhaseEnRequest;
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn;
        private bool _bDisableFan;
        private bool _bOutputEnAllConnectedPS = true;
        public bool _bEnableLogToFile;
        /// <summary>
        /// Entry 0 is the text "once"; the rest are decimal millisecond strings that
        /// UpdateReadInterval parses with Convert.ToUInt16, which is why its loops start at index
        /// 1.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        /// <summary>
        /// Display names for chart selection, in an order that differs from
        /// saMonitorReadBackValues; UpdateChart uses iSeriesSourceValIdx as an index into
        /// saMonitorReadBackValues, not into this list.
        /// </summary>
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        private bool _bBroadCastEnabled;
        /// <summary>
        /// Typed view of ucDevice, set in both constructors; all chart, tab and combo box work goes
        /// through it.
        /// </summary>
        private ucDevice_TXP4000_1110G ucDeviceTCP;
        #endregion

        #region Delegates


        #endregion

        #region Variables

        /// <summary>
        /// The values follow the order of saMonitorReadBackValues from 0 to 14, so a member cast to
        /// int indexes that array.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVinL12 = 0,
            eVinL23 ,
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
        /// <summary>
        /// Drives cyclic reading; DeviceInitialize leaves it disabled and ReadDeviceData enables
        /// it.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Decodes one queued reply every 10 ms, so up to about 100 replies per second are handled.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// One chart trace. The code changes elements through saChartSeries[i].field, which alters
        /// the array element in place; copying an element into a local first would change only the
        /// copy.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Running x position in seconds; each UpdateChart pass advances it by uiReadInterval /
            /// 1000.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling, kept at one above the largest value seen, truncated to ushort;
            /// SetChartSeriesSource resets it to 0.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength. While it is 0, each point UpdateChart adds
            /// pushes out the oldest one, so the trace keeps a constant count.
            /// </summary>
            public ushort uiSeriesLength;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// Three traces, one per chart; index 0 is chart 1, because SetChartSeriesSource and
        /// SetSeriesLength subtract 1 from the chart number.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false), new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) };


        /// <summary>
        /// Read-back values shown by the control, held as strings for measurements and as ushort
        /// for the indicator and control words; ExecuteRxedMessages is the main writer.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Static, so a single array is shared by every instance of this class.
        /// </summary>
        public static Protocol_TXP4000_1110G.RxMessage[] saTxMessageBuf = new Protocol_TXP4000_1110G.RxMessage[DEV_RX_BUF_SIZE];
        /// <summary>
        /// EEPROM table with one row per byte; UpdateEepromData and WriteEeprom treat the row index
        /// as the address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        /// <summary>
        /// Latest decoded value of one monitored channel. uiVal holds the scaled value for some
        /// channels and the raw count for others, as each case in ExecuteRxedMessages decides.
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
        /// The order must match eReadbackValueIdx and the column offset of 1 used by LogDataToFile,
        /// because ExecuteRxedMessages writes each slot by a fixed index.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[] { new MonitorReadBackValue("Vin L12",      0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vin L23",      0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vin L31",      0,        0,                    false),
                                                                                             new MonitorReadBackValue("Freq L12",     0,        0,                    false),
                                                                                             new MonitorReadBackValue("Freq L23",     0,        0,                    false),
                                                                                             new MonitorReadBackValue("Freq L31",     0,        0,                    false),
                                                                                             new MonitorReadBackValue("Tamb",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vout",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Iout",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Pout",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vint",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vref",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("Tsec",         0,        0,                    false),
                                                                                             new MonitorReadBackValue("FanSpeed",     0,        0,                    false),
                                                                                             new MonitorReadBackValue("Vmargin",      0,        0,                    false),
        };
#region eComErrorInd
        public enum eRxMsgEvents
        {
            eEvtGetVout             = 0,    
            eEvtSendChannelVal      = 1,
            eEvtSendStatusWord      = 2,
            eEvtBldWrite            = 3,
            eEvtBldReply            = 4,
            eEvtSendEepromData      = 5,
            eEvtSendCalibrationData = 6,
            eEvtRxMsgEventCount     = 7
        }

        /// <summary>
        /// One queued reply: device address, event id and the raw frame, whose byte 6 holds the
        /// channel code used for dispatch.
        /// </summary>
        public struct sRxMsgEvent
        {
            public Byte bDevAddress;
            public Byte bEventID;
            public Byte[] baData;
        }


        /// <summary>
        /// Ring buffer of received replies: AddRxedEvent writes at the head, ExecuteRxedMessages
        /// consumes at the tail, and head == tail means empty.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        public Byte bDeviceRxMsgEventsBufTail = 0;
        public Byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread;
        /// <summary>
        /// Passed on with every TxMsg_SetOutputVoltage call in this class.
        /// </summary>
        public Boolean bEnable2ndCOM = false; //Default is disabled.
        #endregion

        /// <summary>
        /// EnableCalibrationMode flips this flag before it sends, so the flag tracks what was
        /// requested rather than what the device confirmed.
        /// </summary>
        public bool bCalibrationModeEnabled = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the given control, or creates one, and sets ucDeviceTCP to it.
        /// </summary>
        public Device_TXP4000_1110G(ucDevice_TXP4000_1110G ucDev, Byte bDeviceAddress)
        {
            // DeviceInitialize runs before ucDeviceTCP is set. It leaves tmrRead disabled, and the
            // timer it does run, tmrExecuteRxedData, never touches the control.
            bDevAddr = bDeviceAddress;     // Just for testing with existing code: assign user set device address from GUI
            DeviceInitialize();
            // A null argument gets a new control from the parameterless constructor; the cast
            // below requires ucDevice to be of this control type.
            ucDevice = ucDev ?? new ucDevice_TXP4000_1110G();
            ucDeviceTCP = (ucDevice_TXP4000_1110G)ucDevice;
        }
   
        public Device_TXP4000_1110G(string sDeviceName, Byte bDevId, Byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;     // Just for testing with existing code: assign user set device address from GUI
            sDevName = sDeviceName;
            DeviceInitialize();
            // The control receives this device, so the two hold references to each other.
            ucDevice = new ucDevice_TXP4000_1110G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TXP4000_1110G)ucDevice;
        }
        /// <summary>
        /// Call it once per instance: each call adds another Tick handler to both timers, so a
        /// second call would run each handler twice per tick.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable = true;
          
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
            // Start followed by IsEnabled = false leaves the timer wired up but stopped until
            // ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns this timer's dispatcher, which is the
            // thread that created this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Goes through the setter, so tmrRead.Interval is rewritten from this value.
            uiReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;      
            saChartSeries[1].uiChartTimeBase = 0;      
            saChartSeries[2].uiChartTimeBase = 0;      
            
            // Each trace starts with a placeholder point at (-1, -1); SetChartSeriesSource removes
            // it when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));  
        }
        /// <summary>
        /// Stores the index in bLastSelectedTab after the control has switched tabs.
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

        #endregion

        #region Methods, SetProperties and GetProperties

        /// <summary>
        /// The clear-errors and second-port arguments come from the current field values, so
        /// ClearErrors must raise its flag before calling this.
        /// </summary>
        public void SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // Bit 0 true - enables output, always called from GUI
            // Bit 1 read from setup.ini, should be false all the time. 
            // Bit 2 internal variable to enable output: bOutputEnAllConnectedPS . If true, broadcast.//use existing boolean and flip it here to reactivate。
            // bit 3 internal variable, bClearErrorsAllConnectedPS
            // bit 4 to save the Vout into Eeprom
            SerialCom_TXP4000_1110G.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }
        /// <summary>
        /// Each call flips the broadcast enable flag and sends a 0 V setpoint that carries it, then
        /// requests the status word on channel 21.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            // Follow broadcast
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TXP4000_1110G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);

            // makes the value updated
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 21, (ushort)0); // read back status word

        }
        /// <summary>
        /// Toggles the local flag, rebuilds the whole control word from all flags, writes it to
        /// channel 19, waits 100 ms, then requests channel 19 back. It returns the new local flag,
        /// not a value confirmed by the device.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            bStandByEn = !bStandByEn;
            usControl = CreateControlWord(false);
            baData[0] = (byte)(usControl >> 8);                 // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);             // Value Low Byte

            // The write carries every control bit at once, so whatever the other local flags hold
            // is written to the device as well.
            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            // Gives the device time before the read-back request, and blocks the calling thread
            // for the whole wait.
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);

            return bStandByEn;
        }
        /// <summary>
        /// Same write, wait and read-back sequence as SetStandBy, applied to bit 1.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            bInhibitEn = !bInhibitEn;
            usControl = CreateControlWord(false);
            baData[0] = (byte)(usControl >> 8);               // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);           // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);

            return bInhibitEn;
        }
        /// <summary>
        /// Flips both the status mirror and the request flag; only the request flag reaches the
        /// control word, through bits 2 and 3.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            usControl = CreateControlWord(false);
            baData[0] = (byte)(usControl >> 8);                 // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);             // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);

            return b2PhaseEn;
        }
        /// <summary>
        /// Same sequence as SetStandBy, applied to bit 5.
        /// </summary>
        public bool DisableFan()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            bDisableFan = !bDisableFan;
            usControl = CreateControlWord(false);
            baData[0] = (byte)(usControl >> 8);                 // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);             // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);


            return bDisableFan;
        }
        /// <summary>
        /// Sends the current flags unchanged, with bit 15 set by CreateControlWord(true), and
        /// always returns true.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            usControl = CreateControlWord(true);
            baData[0] = (byte)(usControl >> 8);                 // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);             // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);

            return true;
        }
        /// <summary>
        /// Same sequence as SetStandBy, applied to bit 4.
        /// </summary>
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            ushort usControl = 0;
            bOVPEn = !bOVPEn;
            usControl = CreateControlWord(false);
            baData[0] = (byte)(usControl >> 8);                 // Value High Byte
            baData[1] = (byte)(usControl & 0x00ff);             // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, usControl);

            return bOVPEn;
        }
        /// <summary>
        /// Packs the local flags into the control word. Bits 2 and 3 are complements, so exactly
        /// one of them is set. Example: standby on, inhibit off, request off, OVP on and fan not
        /// disabled give 0x0001 | 0x0008 | 0x0010 = 0x0019, or 0x8019 when bSave is true.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort usControlWord = 0;

            // enable checkbox
            usControlWord |= Convert.ToUInt16(bStandByEn);//Bit 0 Default value 0b0 (disable) 0x0001
            usControlWord |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);//Bit 1 Default value 0b0 (disable) 0x0002
            usControlWord |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);//Bit 2 1 3Ph, 0 1Ph 0x0004
            usControlWord |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);//Bit 3 0 3Ph, 1 1Ph 0x0008
            usControlWord |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);            //0x0010
            usControlWord |= (ushort)(Convert.ToUInt16(bDisableFan) << 5);      //0x0020

            // Bit 15 is set only on the path from SaveControlConfiguration.
            if(bSave)
                usControlWord |= 0x8000;

            return usControlWord;
        }

        /// <summary>
        /// Sends the present reference voltage back with the clear-errors flag raised, so the
        /// setpoint stays the same while errors are cleared; always returns true.
        /// </summary>
        public bool ClearErrors()
        {
            // Read Vout Value
            // Force transimitt
            bClearErrorsAllConnectedPS = true;

            // With no cyclic reading, uiVref may not be current, so Vref is requested, one queued
            // reply is decoded and the thread waits before the value is used.
            if (uiReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                // Wait for Tx
                Thread.Sleep(200);//make sure Vout values opdated
            }
            
            SetOutputVoltage(Convert.ToDouble(DevReadBackData.uiVref), false);        // Write device, force clear errors
            bClearErrorsAllConnectedPS = false;
            return true;
        }
        /// <summary>
        /// Multiplies the duty by 10 before sending it on channel 24, so 45 goes out as 450
        /// (0x01C2, bytes 0x01 then 0xC2). The ushort product wraps for inputs above 6553.
        /// </summary>
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty *= 10;
            byte[] baData = new byte[2];
            baData[0] = (byte)(uiDuty >> 8);                 // Value High Byte
            baData[1] = (byte)(uiDuty & 0x00ff);             // Value Low Byte

            SerialCom_TXP4000_1110G.TxMsg_WriteChnannelVal(bDevAddr, 24, baData, 1);

            return true;
        }
        /// <summary>
        /// Bits 5, 6 and 7 of the status word overwrite the inhibit, standby and 2-phase flags.
        /// Example: 0x00A0 sets bits 5 and 7, so inhibit and 2-phase become true and standby false.
        /// These are the same flags the control-word setters toggle.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn  = Convert.ToBoolean(uiStatus >> 5 & 1);
            bStandByEn  = Convert.ToBoolean(uiStatus >> 6 & 1);
            b2PhaseEn   = Convert.ToBoolean(uiStatus >> 7 & 1);
            return true;
        }
        /// <summary>
        /// Reads four big-endian words from the first eight bytes, so a first pair of 0x12, 0x34
        /// gives 0x1234; an array shorter than eight bytes throws IndexOutOfRangeException.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] usaStatusWords = new ushort[4]{0, 0, 0 ,0};
            for (int i = 0; i < 4; i++)
            {
                usaStatusWords[i] = (ushort)((ushort)(baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
         
            DevReadBackData.uiaDebugStatusWords = usaStatusWords;
        }
        /// <summary>
        /// Appends one row per byte, numbering addresses from uiAddress, so a block at 32 with 16
        /// bytes adds addresses 32 to 47. Hex text has no padding (0x0A gives "A"), and a null
        /// array adds nothing. Rows are appended in arrival order, so the row index matches the
        /// address only when replies arrive in ascending order from 0.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for(int i=0; i< baStatus.Length; i++)
                {
                    EepromData sEepromFileTXP4000_1110G = new EepromData();
                    sEepromFileTXP4000_1110G.sAddress = (uiAddress + i).ToString();
                    sEepromFileTXP4000_1110G.sValHex = baStatus[i].ToString("X");
                    sEepromFileTXP4000_1110G.sValAscii = Convert.ToChar(baStatus[i]).ToString();
                    sEepromFileTXP4000_1110G.sValDec = baStatus[i].ToString();                    
                    this.EepromData.EepromContent.Add(sEepromFileTXP4000_1110G);
                }
            }
        }
        /// <summary>
        /// Replaces the row at index bAddress, treating the index as the address; an index at or
        /// beyond the row count is ignored, so this never grows the table.
        /// </summary>
        public void UpdateEepromData(Byte bVal, Byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                EepromData sEepromFileTXP4000_1110G = new EepromData();
                sEepromFileTXP4000_1110G.sAddress = (bAddress).ToString();
                sEepromFileTXP4000_1110G.sValHex = bVal.ToString("X");
                sEepromFileTXP4000_1110G.sValAscii = Convert.ToChar(bVal).ToString();
                sEepromFileTXP4000_1110G.sValDec = bVal.ToString();
                this.EepromData.EepromContent[bAddress] = sEepromFileTXP4000_1110G;
            }       
        }
        /// <summary>
        /// All or nothing: the table is cleared first. A failed open, more than 256 entries, or a
        /// value that Convert.ToByte cannot parse as a decimal from 0 to 255 leaves the table empty
        /// and returns false.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            this.EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            // Open file for reading
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData(); // line reading
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    EepromFile.CloseFile();
                    return false;
                }
                for (int uiDataLength = 0; uiDataLength < EepromFile.uiDataCount; uiDataLength++)
                {
                    try
                    {
                        EepromData sEepromFileTXP4000_1110G = new EepromData();
                        // The address text is taken from the file unchanged; only the value is
                        // parsed.
                        sEepromFileTXP4000_1110G.sAddress = EepromFile.saAddress[uiDataLength];
                        sEepromFileTXP4000_1110G.sValHex = Convert.ToByte(EepromFile.saValue[uiDataLength]).ToString("X");
                        sEepromFileTXP4000_1110G.sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[uiDataLength])).ToString();
                        sEepromFileTXP4000_1110G.sValDec = EepromFile.saValue[uiDataLength];
                        this.EepromData.EepromContent.Add(sEepromFileTXP4000_1110G);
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
            this.EepromData.EepromContent.Clear();
            EepromFile.CloseFile();
            return false;
        }
        /// <summary>
        /// Writes the header, then one line per row with address, hex and decimal in columns 0, 5
        /// and 6 of the line buffer; the other columns keep whatever the buffer already holds.
        /// Returns false if the file cannot be opened or a write throws.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int uiDataLength = 0; uiDataLength < this.EepromData.EepromContent.Count; uiDataLength++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal                   = this.EepromData.EepromContent[uiDataLength].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal                   = this.EepromData.EepromContent[uiDataLength].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal                   = this.EepromData.EepromContent[uiDataLength].sValDec;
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
        /// Pointers 0 to 18 are stored and larger ones are ignored. The array is assigned back
        /// through the property so that its setter runs again after the element changes.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 19){
                ushort[] tempArray = DevReadBackData.uiaCalibrationConstantsValues;
                tempArray[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = tempArray;
            }
        }
        /// <summary>
        /// Returns false and does nothing while the serial link is disabled. Endless mode enables
        /// tmrRead, opens the log and reads once right away; otherwise a single read runs with the
        /// log opened and closed around it.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TXP4000_1110G.bSerialComEnabled)
            {
                if (bReadEndless && uiReadInterval > 0) // uiRefreshInterval == 0: read only once
                {

                    tmrRead.IsEnabled = true;
                    if(bEnableLogToFile)
                        LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else 
                {
                    if(bEnableLogToFile)
                        LogToFile.OpenFile(true);
                    // ReadAllData logs the values already held before it sends new requests, so
                    // the replies to this read are not part of this log row.
                    ReadAllData();
                    if(bEnableLogToFile)
                        LogToFile.CloseFile();
                 }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Setting the interval to 0 also rewrites tmrRead.Interval, and clearing bReadEndless
        /// makes the next tick disable the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval  = 0;
            bReadEndless    = false;
            if(bEnableLogToFile)
                LogToFile.CloseFile();
        }
        /// <summary>
        /// Charts and logs the values decoded so far, then queues one request per channel. Replies
        /// arrive later through the ring buffer, so each pass records the answers to the previous
        /// pass. Each call sends twenty-two requests, more than the 19 replies the queue can hold;
        /// AddRxedEvent drops any reply that arrives while 19 are still waiting.
        /// </summary>
        public void ReadAllData()
        {
            
            
            // The axis calls come first, so each chart's range reflects the time base and maximum
            // from the previous pass.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);       // Chart refresh
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase , saChartSeries[1].uiMaxValue);       // Chart refresh
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);       // Chart refresh
            UpdateChart();                                                                                              // Charts in use updated in saChartSeries 
            LogDataToFile();
            
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 4, (ushort)0);       // Vinac_p1
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 5, (ushort)0);       // Vinac_p2 
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 6, (ushort)0);       // Vinac_p3
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 7, (ushort)0);       // Fac_p1
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 8, (ushort)0);       // Fac_p2
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 9, (ushort)0);       // Fac_p3

            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 0, (ushort)0);       // Vout
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 1, (ushort)0);       // Iout
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 2, (ushort)0);       // Pout
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 3, (ushort)0);       // Vref

            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 10, (ushort)0);      // Vint                     
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 13, (ushort)0);      // Error indicator H            
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 14, (ushort)0);      // Error indicator L            
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 22, (ushort)0);      // Tamb			            
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 23, (ushort)0);      // Tsec           
            
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 15, (ushort)0);      //  Warning indicator
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 19, (ushort)0);      //  Control word
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 21, (ushort)0);      //  Status word
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 27, (ushort)0);      //  calibrationmode enabled read
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 11, (ushort)0);      // Fan speed        
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 24, (ushort)0);      // Fan duty

            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 12, (ushort)0);      // Vmargin
        }
        /// <summary>
        /// Requests channel 3, the reference value, waits 200 ms on the calling thread and returns
        /// whatever uiVref holds then; the string changes only after ExecuteRxedMessages has
        /// decoded the reply.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 3, (ushort)0);    // DevReadBackData.uiVref

            // Force update
            Thread.Sleep(200);
  
            return DevReadBackData.uiVref;
        }
        /// <summary>
        /// Column 0 gets the current time and columns 1 to 15 get saMonitorReadBackValues in array
        /// order. Any exception while filling, such as a shorter data array, is swallowed and the
        /// row is written as it stands.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++) LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                }
                catch
                { }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enabling replaces the log object, then writes the header and sets the flag only if
        /// ExistFile(path) reports true; otherwise the flag keeps its previous value. Disabling
        /// clears the flag, closes the file and drops the object.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TXP4000_1110G(path, extension);
                if(LogToFile.ExistFile(path))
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
        /// Turns the shared serial link on, clears the shown revision and requests channel 18; case
        /// 18 in ExecuteRxedMessages fills sFWrev later.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TXP4000_1110G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 18, 0);
        }
        /// <summary>
        /// Changes only the address used by later requests; nothing is sent.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            return Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " +
                    Environment.NewLine + Environment.NewLine + "   Output Voltage (adjustable):        110Vdc " +
                    Environment.NewLine + "   Output Current :                    36A         " +
                    Environment.NewLine + "   Nominal Output Power:               4000W (110V/36A) " +
                    Environment.NewLine + Environment.NewLine + "   Operational Temperature:            -20...55°C of ambient ";
        }
        /// <summary>
        /// Encodes a bit number as high byte bBit / 16 and low byte bBit % 16, so bit 21 becomes
        /// 0x0105.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            ushort usStatusWordDebug = 0;
            usStatusWordDebug = (ushort)((ushort)(bBit / 16 << 8) + (ushort)(bBit % 16));
            SerialCom_TXP4000_1110G.TxMsg_WriteDebugStatusWord(bDevAddr, usStatusWordDebug);
        }
        /// <summary>
        /// Clears the table, then requests eight blocks at addresses 0, 32, up to 224, each with
        /// count 16, waiting 240 ms after each one. AddEepromData adds the rows as the replies are
        /// decoded.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baData = new byte[0];//dummy
            // Address, responsible part -> manufacturer or customer
            this.EepromData.EepromContent.Clear();

            for (byte i = 0; i < 8; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32), (byte)16, bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }
        /// <summary>
        /// Sends the table in 16-byte blocks at addresses 0, 16, 32 and so on, waiting 100 ms
        /// between blocks, with a length argument of 8, half the block. Rows past the last whole
        /// block of 16 are not sent, so 40 rows send two blocks. Each sValDec must parse with
        /// Convert.ToByte, and an empty table returns false.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baData = new byte[16];//dummy
            if (this.EepromData.EepromContent.Count > 0)
            {
                Eeprom eTempEepromData = new Eeprom();
                eTempEepromData.EepromContent = this.EepromData.EepromContent; 
                // Then, send 16 bytes data, until all 256 byte block written
                // Need for loop which goes 16 x        
                for (int i1 = 0; i1 < (eTempEepromData.EepromContent.Count / 16); i1++)
                {
                    for (int i2 = 0; i2 < baData.Length; i2++)
                    {
                        baData[i2] = Convert.ToByte(eTempEepromData.EepromContent[i2 + (16 * i1)].sValDec);     // Write new data from memory stored data table.
                    }
                    // A customer-only session always sends true; otherwise the caller's flag
                    // decides.
                    if (bCustomerOnly)
                    {
                        SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(0 + (16 * i1)), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(0 + (16 * i1)), (ushort)(baData.Length / 2), baData, bDebugCustomerOnly);
                    }

                    Thread.Sleep(100);

                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes 0xFF in 16 blocks of 16 bytes, covering addresses 0 to 255, with 80 ms between
        /// blocks and the bCustomerOnly flag; the local table is left unchanged.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baData = new byte[16];//dummy
            for (int i = 0; i < baData.Length; i++)
            {
                baData[i] = 0xff;
            }
            
            for (int i = 0; i < 16; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_WriteEepromData(bDevAddr, (byte)(0 + (16 * i)), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        #region Chart Functions
        public void ChartLogInit()
        {
        }
        /// <summary>
        /// Chart numbers start at 1. Choosing a source restarts the time base, clears the points
        /// including the placeholder, and resets the axis maximum; an iReadbackValueIdx below 0
        /// stops UpdateChart from adding points.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // No scaling is needed
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;      
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }
        /// <summary>
        /// For each enabled trace with a source index of 0 or more, UpdateChart advances the time
        /// by the interval in seconds, appends the source's current value, drops the oldest point
        /// past the length limit and raises the maximum. Example: an interval of 500 gives a 0.5 s
        /// step, and a value of 110.4 above the old maximum sets it to 111.
        /// </summary>
        public void UpdateChart()
        {
            double time_element = (double)uiReadInterval / 1000;
            System.GC.Collect();
            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += time_element;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    saChartSeries[0].series.RemoveAt(0);
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += time_element;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += time_element;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }

        /// <summary>
        /// Converts a range in seconds to a point count with 10 % headroom: 60 s at 500 ms gives
        /// 60000 / 500 = 120, then 120 * 11 / 10 = 132. With an interval of 0 the old length stays.
        /// The oldest excess points are then removed; if the trace is shorter than the limit, the
        /// loop bound is negative and nothing is removed.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                // Convert uiChartRange to uiSeriesLength
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uint)uiChartRange * 1000 / (uint)uiReadInterval) * 11 / 10);
            }

            // Modifying local and global values
            ushort uiChartLength = (ushort)saChartSeries[uiChartIdx - 1].series.Count;

            for (int i = 0; i < (uiChartLength - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }
        #endregion

        #region Calibration functions
        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// Writes one constant and at once requests it back; the reply reaches
        /// UpdateCalibrationData through ExecuteRxedMessages. Pointers above 255 wrap when cast to
        /// byte.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        { 
                SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
                SerialCom_TXP4000_1110G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Writes the constant without requesting it back.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Sends pointer 0xFF with data 0 instead of a constant slot.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        //enable/disable calibration mode by sending codeword to control register
        public bool EnableCalibrationMode()
        {
            // Flips the local flag first, then sends pointer 0xFE with 0xAA55 to enable or 0 to
            // disable, and requests channel 27 in both cases; returns the flipped flag.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            if (bCalibrationModeEnabled)    // enable calibration mode
            {
                SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 27, (ushort)0);
            }
            else if (!bCalibrationModeEnabled)      // disable calibration mode
            {
                SerialCom_TXP4000_1110G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, (ushort)0);
                SerialCom_TXP4000_1110G.TxMsg_ReadChnannelVal(bDevAddr, 27, (ushort)0);
            }

            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Only clears the local flag; nothing is sent to the device.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;

            return bCalibrationModeEnabled;
        }

        // read out all calibration data for documentation purpose...
        public void ReadAllCalibrationData()
        {
            // Sends one request per slot of uiaCalibrationConstantsValues; UpdateCalibrationData
            // drops replies for slots 19 and above.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TXP4000_1110G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, (ushort)0);
            } 
        }
        #endregion

        #endregion

        #region Event Handlers
        /// <summary>
        /// Re-arms itself only while bReadEndless holds, so ReadDeviceDataStop ends the cycle at
        /// the next tick without stopping the timer directly.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrRead.IsEnabled   = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }

        }
        /// <summary>
        /// Stores the reply array by reference and advances the head, wrapping at DEV_RX_BUF_SIZE
        /// (19 goes to 0). The buffer array, head and tail are fields of each instance.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // A twentieth waiting event is dropped, so head never moves onto tail.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }
        /// <summary>
        /// Once bRxMsgExecuteThreadEnable is false the timer stops itself, and nothing here
        /// restarts it.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            /*Used to execute received messages in sequential order and select timing (in the timer interval) to prevent blocking the communication thread*/
            if(bRxMsgExecuteThreadEnable)
                ExecuteRxedMessages();
            else
                tmrExecuteRxedData.Stop();
        }

        /// <summary>
        /// ReadDeviceData enables tmrRead again, but nothing in this class restarts
        /// tmrExecuteRxedData.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Decodes at most one queued reply per call, taken from the tail. Byte 6 of the frame is
        /// the channel code: below 230 it is a measured or status channel, otherwise EEPROM,
        /// calibration, debug or bootloader data. The code is mapped to a channel id through the
        /// first 30 entries of saChannels, and the id selects the case; if no entry matches, bChID
        /// keeps its initial 0.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            Byte bChIdx = 0;
            Byte bChID = 0;
            ushort usChValue = 0;
            short usTemp = 0;
            double dCalcValue = 0;
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)                             // Way to check if the buffer is empty -> true, empty -> don't do anything 
            {
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)              // UPDATE Channel Value saBckTable405025SY base index of data ...... < 230
                {
                    byte bCodeIdx                       = 0;                                        // Which part of the int was written and must be resolved
                    bCodeIdx                            = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i2 = 0; i2 < 30; i2++)                                                     // Index through the chanel adresses in protocol.cs 
                    {
                        if (bCodeIdx == (byte)Protocol_TXP4000_1110G.saChannels[i2].bChannel_code)      // If the code read from memory in the current processed buffer matches the one in the index of this loop
                        {
                            bChID                       = Protocol_TXP4000_1110G.saChannels[i2].bChannel_id; // Save channel adress (example "E_INPUT_VL1_V") into the buffer
                            break;
                        }                    
                    }

                    // Each case decodes the value and stores it in saMonitorReadBackValues, in
                    // DevReadBackData and, when logging is on, in the log column named in that
                    // case.
                    switch (bChID)
                    {
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_VL1_V:
                            // The input voltages and frequencies are stored unscaled in every
                            // target.
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[0].uiVal = (double)usChValue;
                            DevReadBackData.uiVinL1                 = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[1].sVal = usChValue.ToString();
                            break;      
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_VL2_V:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[1].uiVal = (double)usChValue;
                            DevReadBackData.uiVinL2                 = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[2].sVal = usChValue.ToString();
                            break;        
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_VL3_V:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[2].uiVal = (double)usChValue;
                            DevReadBackData.uiVinL3                 = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[3].sVal = usChValue.ToString();
                            break;      
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_f_L1:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[3].uiVal = (double)usChValue;
                            DevReadBackData.uiFreqL1            = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[4].sVal = usChValue.ToString();
                            break;      
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_f_L2:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[4].uiVal = (double)usChValue;
                            DevReadBackData.uiFreqL2            = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[5].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_INPUT_f_L3:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[5].uiVal = (double)usChValue;
                            DevReadBackData.uiFreqL3            = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[6].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_OUTPUT_V:
                            usChValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);

                            // Scaled by the uiUnit of the saChannels entry at the channel id, so a
                            // raw 11000 with a uiUnit of 100 would show 110; the log keeps the raw
                            // count.
                            dCalcValue = (double)usChValue / (double)Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_OUTPUT_V].uiUnit;
                            saMonitorReadBackValues[7].uiVal = (double)dCalcValue;
                            DevReadBackData.uiVout = (dCalcValue).ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[8].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_OUTPUT_I:
                            // Unlike Vout, the current is logged as the scaled value.
                            dCalcValue = (double)((double)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx) / (double)Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_OUTPUT_I].uiUnit);
                            saMonitorReadBackValues[8].uiVal = (double)dCalcValue;
                            DevReadBackData.uiIout = (dCalcValue).ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[9].sVal = dCalcValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_P_OUT:
                            usChValue = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // Power is stored unscaled.
                            saMonitorReadBackValues[9].uiVal = (double)usChValue;
                            DevReadBackData.uiPout = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[10].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PRIM_INT_V:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // The display gets the scaled value, while the monitor slot and the
                            // log keep the raw count.
                            dCalcValue                  = (double)usChValue / (double)Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_PRIM_INT_V].uiUnit;
                            saMonitorReadBackValues[10].uiVal = (double)usChValue;
                            DevReadBackData.uiVint = dCalcValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[11].sVal = (usChValue).ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_TAMB:
                            // The raw ushort is read as signed, so 0xFFF6 becomes -10.
                            usTemp                      = (short)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            saMonitorReadBackValues[6].uiVal = (double)usTemp;
                            DevReadBackData.uiTamb = usTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[7].sVal = usTemp.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_TSEC_OUT_DIV2_MOT:
                            usTemp                      = (short)SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);//MOT
                            saMonitorReadBackValues[12].uiVal = (double)usTemp;
                            DevReadBackData.uiTsec = usTemp.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[13].sVal = usTemp.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_VREF_PSU_Value_V:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // A raw 0xFFFF is skipped, so the previous reference value stays in
                            // place.
                            if (usChValue == 0xFFFF) // overriden...
                                break;
                            dCalcValue                  = (double)usChValue / (double)Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_VREF_PSU_Value_V].uiUnit;
                            saMonitorReadBackValues[11].uiVal = (double)dCalcValue;
                            DevReadBackData.uiVref = dCalcValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[12].sVal = dCalcValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_ERROR_INDICATOR_H:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            DevReadBackData.uiErrorIndicator1 = usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_ERROR_INDICATOR_L:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            DevReadBackData.uiErrorIndicator2 = usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_WARNING_INDICATOR:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            DevReadBackData.uiWarningIndicator = usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_CONTROL_WORD:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            DevReadBackData.uiControlWord = usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = usChValue.ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_STATUS_WORD:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            DevReadBackData.uiStatusWord = usChValue;
                            ushort temp = usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = usChValue.ToString();
                            UpdateStatusWord(temp);
                            break;                      
                        // Channel 18, the firmware revision, is matched by its number; the
                        // revision text comes from RxMsg_SendFwValue.
                        case 18:
                            usChValue                   = (ushort)(((ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xff) )  +  (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            DevReadBackData.sFWrev = SerialCom_TXP4000_1110G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            break; 
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_ADDRESS:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // The reported address is kept only if it equals the current one; any
                            // other value sets the address to 0.
                            if (bDevAddr == (byte)usChValue)
                                bDevAddr = (byte)usChValue;
                            else
                                bDevAddr = 0x00;
                            break;

                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_fan_speed_RPM_MOT://for DM
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // Fan speed is stored unscaled.
                            DevReadBackData.uiFanSpeedRpm = usChValue.ToString();
                          
                            saMonitorReadBackValues[13].uiVal = (double)usChValue;
                            if (bEnableLogToFile) LogToFile.saFileLogValues[19].sVal = usChValue.ToString();
                            break;
                            
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_fan_speed_duty:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            // A raw 0xFFFF is skipped, so the previous duty stays on display.
                            if (usChValue == 0xFFFF) // overriden...
                                break;
                            // Integer division by the channel's uiUnit, so the displayed duty is
                            // truncated.
                            usChValue /= Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_fan_speed_duty].uiUnit;
                            DevReadBackData.uiFanSpeedDuty = usChValue.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[20].sVal = (usChValue).ToString();
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_MARGIN_V:
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            dCalcValue                  = (double)usChValue / (double)Protocol_TXP4000_1110G.saChannels[(byte)Protocol_TXP4000_1110G.ValueChannel.E_MARGIN_V].uiUnit;
                            saMonitorReadBackValues[14].uiVal = (double)dCalcValue;
                            DevReadBackData.uiVmargin = (dCalcValue).ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[21].sVal = usChValue.ToString();
                            break;
                         default:
                            break;
                    }
                }
                else
                {
                    byte bCodeIdx = 0;
                    bCodeIdx = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i2 = 0; i2 < 30; i2++)
                    {
                        if (bCodeIdx == (byte)Protocol_TXP4000_1110G.saChannels[i2].bChannel_code)
                        {
                            bChID = Protocol_TXP4000_1110G.saChannels[i2].bChannel_id;
                            break;
                        }
                    }
                    switch (bChID)
                    {
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_EEPROM_PS_BASE_ADDR:
                            // Both EEPROM areas append through AddEepromData, using the start
                            // address returned in usChValue.
                            AddEepromData(SerialCom_TXP4000_1110G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx, out usChValue), usChValue);
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_EEPROM_CUSTOMER_BASE_ADDR:
                            AddEepromData(SerialCom_TXP4000_1110G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx, out usChValue), usChValue);
                            break;

                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_Calibration_Data:
                            // Returns the value and sets bChIdx to the slot of the constant.
                            usChValue                   = SerialCom_TXP4000_1110G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx, out bChIdx);
                            UpdateCalibrationData(usChValue, bChIdx);
                            break;
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_PS_DEBUG_STATUS_WORDS:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TXP4000_1110G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCodeIdx);
                            break;
                        // Bootloader pass for challenge
                        case (int)Protocol_TXP4000_1110G.ValueChannel.E_BLWRITE:
                            // Bootloader replies are passed on only when a bootloader is attached
                            // and broadcast is off; otherwise they are consumed and dropped.
                            if (Bootloader != null && !bBroadCastEnabled)
                            {                             
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // The tail advances after every branch, so even an unhandled reply is consumed; it
                // wraps from 19 to 0.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }
        #endregion

        #region Base methods
        /// <summary>
        /// If endless reading is active, it is stopped and the control's read-back is enabled
        /// again. The shared serial link and its read and write thread flags are then switched off,
        /// which affects every device that uses SerialCom_TXP4000_1110G.
        /// </summary>
        public override void StopCommunication()
        {
            if (_bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TXP4000_1110G.EnableSerialCom(false);
            SerialCom_TXP4000_1110G.bReadThreadEnable = false;
            SerialCom_TXP4000_1110G.bWriteThreadEnable = false;
        }
        /// <summary>
        /// Like StopCommunication but does not stop the read cycle; it tries to close the log and
        /// ignores any exception.
        /// </summary>
        public override void Close()
        {
            SerialCom_TXP4000_1110G.EnableSerialCom(false);
            SerialCom_TXP4000_1110G.bReadThreadEnable = false;
            SerialCom_TXP4000_1110G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch {}
        }
        /// <summary>
        /// Turns the shared serial link on before the base class step runs.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TXP4000_1110G.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// <summary>
        /// Rebuilds both read-interval lists from the baud rate: above 200000 all entries, above
        /// 100000 those of 500 ms or more, above 1000 those of 2000 ms or more, otherwise only
        /// "once". Example: 115200 gives once, 500, 1000, 2000 and 5000.
        /// </summary>
        public override void UpdateReadInterval()
        { 
            // Write items
            ushort SelectedIdx = 0;

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();
                
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[SelectedIdx]);
            // Post-increment: index 0 goes to the debug list and SelectedIdx becomes 1, so the
            // loops skip "once", which Convert.ToUInt16 could not parse.
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[SelectedIdx++]);
            
            if ((COMport.BaudRate) > 200000)//921600)
            {
                for (int i = SelectedIdx; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }      
            }
            else if ((COMport.BaudRate) > 100000)//115200)
            {
                for (int i = SelectedIdx; i < sReadIntervals.Length; i++)
                {
                    if(Convert.ToUInt16(sReadIntervals[i])  >= 500)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if ((COMport.BaudRate) > 1000)//9600)
            {
                for (int i = SelectedIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }       
            
            // Only the monitor list gets a selection; the debug list stays at -1.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
#endregion
    }
   
}
