/*
 * Models one power supply on a serial link: UI actions change local control flags, pack them into
 * a control word or setpoint and hand them to the static SerialCom_TXP4000_1060G senders, usually
 * followed by a read-back request. Replies arrive as events through AddRxedEvent into a 20-slot
 * ring buffer, and tmrExecuteRxedData drains one event every 10 ms through ExecuteRxedMessages.
 * That method decodes each event by its channel code into saMonitorReadBackValues,
 * DevReadBackData, the log fields, the EEPROM table or the calibration constants. In continuous
 * mode tmrRead calls ReadAllData each interval, which first charts and logs the values already
 * received and only then sends the next batch of read requests. EEPROM contents can be read,
 * written, cleared, imported from a file and exported to a file through the EepromData table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.Ports;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
namespace JalraRen.TXP4000_1060G
{
	#region 4000W DeviceClass
	/// <summary>
	/// Overrides the Device_Template hooks for tab selection, received events, communication start
	/// and stop, and closing. The many Thread.Sleep calls below block whichever thread calls the
	/// method.
	/// </summary>
	public class Device_TXP4000_1060G : Device_Template
		{
		#region 4000W Init and properties

		public const bool GUI_FOR_CUSTOMER = true;
          
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
          
        /// <summary>
        /// ReadEeprom and ClearEeprom pass this flag as it is; WriteEeprom passes true when it is
        /// set and its own bDebugCustomerOnly argument otherwise.
        /// </summary>
        private bool _bCustomerOnly;

        private bool _bLockThread = true;
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

        /// <summary>
        /// Ring size for saDeviceRxMsgEventsBuf; because AddRxedEvent keeps one slot free to tell
        /// full from empty, at most 19 events wait at a time.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// One queued receive event; baData is the raw frame, and ExecuteRxedMessages reads byte 6
        /// of it as the channel code that picks the decoder.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData ;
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

        public Protocol_TXP4000_1060G.RxMessage[] saTxMessageBuf = new Protocol_TXP4000_1060G.RxMessage[DEV_RX_BUF_SIZE];
        /// <summary>
        /// Ring storage, written at bDeviceRxMsgEventsBufHead by AddRxedEvent and read at
        /// bDeviceRxMsgEventsBufTail by ExecuteRxedMessages.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// ImportEepromTable rejects files with more than 256 entries, and ReadEeprom requests 256
        /// / 32 = 8 blocks at offsets 0, 32, ..., 224.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        public Bootloader_TXP4000_1060G Bootloader;

        /// <summary>
        /// With a non-zero uiReadInterval this makes ReadDeviceData start tmrRead; tmrRead_Tick
        /// copies it into the timer's IsEnabled, so clearing it stops periodic reads at the next
        /// tick.
        /// </summary>
        private bool _bReadEndless;
        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }

        private ushort _uiReadInterval;
        /// <summary>
        /// Read interval in milliseconds; the setter also retimes tmrRead, and UpdateChart and
        /// SetSeriesLength use the value for the chart time step and point cap. Zero stands for no
        /// periodic reading: ReadDeviceData then reads once, and ClearErrors fetches Vref itself.
        /// </summary>
        public ushort uiReadInterval 
        {                  
            get { return _uiReadInterval; } 
            set 
            { 
                _uiReadInterval = value;
                // Splits milliseconds into whole seconds and a remainder, e.g. 2500 gives 2 s plus
                // 500 ms, and 250 gives 0 s plus 250 ms.
                tmrRead.Interval = new TimeSpan(0, 0, 0/*Minutes*/, _uiReadInterval / 1000/*Seconds*/, _uiReadInterval % 1000/*Milliseconds*/);
            } 
        }


        /// <summary>
        /// Index 0 is the non-numeric "once"; UpdateReadInterval always adds it first and converts
        /// every later entry with Convert.ToUInt16, so entries after the first must stay numeric
        /// strings.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" };
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        /// <summary>
        /// The order here differs from eReadbackValueIdx (Vout is entry 3 here but index 7 there),
        /// so a position in this list is not directly a readback index.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }

        /// <summary>
        /// bStandByEn, bInhibitEn, bOVPEn and bDisableFan are the local copies packed by
        /// CreateControlWord, and the toggle methods flip them before sending. bStandByEn and
        /// bInhibitEn are also overwritten from status-word bits 6 and 5 whenever a status-word
        /// reply is decoded.
        /// </summary>
        private bool _bStandByEn;
        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } } 

        private bool _bInhibitEn;
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }

        /// <summary>
        /// Holds the phase state read back from status-word bit 7; Set2Phase flips it locally, but
        /// the next status-word reply replaces it.
        /// </summary>
        private bool _b2PhaseEn;
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }

        /// <summary>
        /// This flag, not b2PhaseEn, goes into the control word: when set it gives bit 2, when
        /// clear bit 3.
        /// </summary>
        private bool _b2PhaseEnRequest;
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }

        private bool _bOVPEn;
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }

        private bool _bDisableFan;
        public bool bDisableFan { get { return _bDisableFan; } set { _bDisableFan = value; } }

        /// <summary>
        /// Starts true, and SetStandByAllConnectedPS flips it before sending, so the first call
        /// sends output-enable false.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }

        /// <summary>
        /// Passed to every setpoint message; ClearErrors sets it only around its own
        /// SetOutputVoltage call and clears it again afterwards.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS;
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }

        /// <summary>
        /// Gates every use of LogToFile in this class, which matters because EnableLog(false) sets
        /// LogToFile to null.
        /// </summary>
        public bool _bEnableLogToFile;
        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }

        /// <summary>
        /// Replaced with a new instance for the given path and extension by EnableLog(true).
        /// </summary>
        public LogFile_TXP4000_1060G LogToFile = new LogFile_TXP4000_1060G();

        /// <summary>
        /// Shared by ImportEepromTable and ExportEepromTable; each sets sFilePath before opening.
        /// </summary>
        public EepromFile_TXP4000_1060G EepromFile = new EepromFile_TXP4000_1060G();

        /// <summary>
        /// While set, bootloader replies are not forwarded to Bootloader.
        /// </summary>
        private bool _bBroadCastEnabled;
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }

        /// <summary>
        /// Ring indexes: equal values mean empty; AddRxedEvent advances the head and
        /// ExecuteRxedMessages the tail, each wrapping from 20 back to 0.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;
	    public byte bDeviceRxMsgEventsBufHead;

        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        /// <summary>
        /// Passed unchanged to every TxMsg_SetOutputVoltage call in this class.
        /// </summary>
        public bool bEnable2ndCOM;

        /// <summary>
        /// Stays disabled after DeviceInitialize; ReadDeviceData enables it for continuous reading.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();

        /// <summary>
        /// Ticks every 10 ms and handles one queued event per tick, so at most about 100 events a
        /// second are decoded.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        public System.Threading.Thread RxMsgExecuteThread;

        /// <summary>
        /// A value type: fields must be changed through saChartSeries[i].field, since a copied
        /// element would take the change and leave the array as it was. uiChartTimeBase is the
        /// accumulated x position in seconds, uiMaxValue the y-axis top and uiSeriesLength the
        /// point cap set by SetSeriesLength.
        /// </summary>
        public struct ChartSeries
        {
            public System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base arrives as UInt16 but is stored as double, so UpdateChart can add
            /// fractional steps such as 0.25 s.
            /// </summary>
            public ChartSeries(System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// One entry per chart; callers use 1-based chart numbers, which SetChartSeriesSource and
        /// SetSeriesLength turn into indexes 0 to 2.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
            new ChartSeries(new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>>(),
                                                        0,
                                                        0,
                                                        false),
            new ChartSeries(new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>>(),
                                                        0,
                                                        0,
                                                        false),
            new ChartSeries( new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>>(),
                                                        0,
                                                        0,
                                                        false)
        };

        #endregion

        /// <summary>
        /// Display-side copy of decoded values, mostly as strings; ExecuteRxedMessages writes it,
        /// and ClearErrors and ReadVout read uiVref from it.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();

        /// <summary>
        /// uiVal is a double despite its prefix and holds either a raw channel count or a
        /// unit-scaled value, depending on the case in ExecuteRxedMessages.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public UInt16 uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, 
                                        double _uiVal,
                                        UInt16 _uiChartIdx,
                                        bool _bShowInChart)            
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }

        /// <summary>
        /// Indexes saMonitorReadBackValues, so members and array entries must stay in the same
        /// order; LogDataToFile writes them in this order to log columns 1 to 15.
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
            eVmargin,            
        }

        /// <summary>
        /// Fifteen entries in eReadbackValueIdx order; each uiVal starts at 0.0 and is overwritten
        /// as replies are decoded.
        /// </summary>
        public Device_TXP4000_1060G.MonitorReadBackValue[] saMonitorReadBackValues = new Device_TXP4000_1060G.MonitorReadBackValue[]
        {
            new Device_TXP4000_1060G.MonitorReadBackValue("Vin L12", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vin L23", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vin L31", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Freq L12", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Freq L23", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Freq L31", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Tamb", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vout", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Iout", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Pout", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vint", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vref", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Tsec", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("FanSpeed", 0.0, 0, false),
            new Device_TXP4000_1060G.MonitorReadBackValue("Vmargin", 0.0, 0, false),
        };

        /// <summary>
        /// Row table of EEPROM bytes, filled by AddEepromData, UpdateEepromData and
        /// ImportEepromTable, and read by WriteEeprom and ExportEepromTable.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Typed view of the inherited ucDevice, used for chart axes, tabs and the read-interval
        /// combo boxes.
        /// </summary>
        ucDevice_TXP4000_1060G ucDeviceTCP;

        /// <summary>
        /// Values for the bSaveToEeprom parameter of SetOutputVoltage and for the last argument of
        /// TxMsg_SetOutputVoltage.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Uses the given control or a new default one. DeviceInitialize runs first; tmrRead, which
        /// calls ReadAllData and so needs ucDeviceTCP, stays disabled until ReadDeviceData enables
        /// it.
        /// </summary>
        public Device_TXP4000_1060G(ucDevice_TXP4000_1060G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_TXP4000_1060G();
            ucDeviceTCP = (ucDevice_TXP4000_1060G)ucDevice;
        }

        /// <summary>
        /// Builds its own control and passes this instance, the name, the id and the address to it.
        /// </summary>
        public Device_TXP4000_1060G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {         
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            DeviceInitialize();

            ucDevice = new ucDevice_TXP4000_1060G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TXP4000_1060G)ucDevice;
        }

        /// <summary>
        /// Subscribes the timer handlers, so a second call would attach each handler twice. tmrRead
        /// is started and at once disabled, leaving it stopped, while tmrExecuteRxedData runs from
        /// here on and raises the priority of the thread that owns its dispatcher. Each series gets
        /// a (-1, -1) point that stays until SetChartSeriesSource clears it.
        /// </summary>
        public void DeviceInitialize()
        {
			this.bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0/*Minutes*/, 1/*Seconds*/, 0/*Milliseconds*/);
            tmrRead.Start();
            this.tmrRead.IsEnabled = false;

            this.tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            this.tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0/*Minutes*/, 0/*Seconds*/, 10/*Milliseconds*/);
            this.tmrExecuteRxedData.Start();
            this.tmrExecuteRxedData.IsEnabled = true;
            this.tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Goes through the setter, so tmrRead's interval is set to one second again.
            this.uiReadInterval = 1000;
            this.saChartSeries[0].uiChartTimeBase = 0;
            this.saChartSeries[1].uiChartTimeBase = 0;
            this.saChartSeries[2].uiChartTimeBase = 0; //init the whole time base to zero so the charts can start at 0 seconds

            this.saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1,-1));
            this.saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1,-1));
            this.saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1,-1));
        }

        /// <summary>
        /// Also records the tab in bLastSelectedTab.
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

        /// <summary>
        /// Accepts 10000 to 60000 inclusive: 24000 is sent with output enabled, while 9999 or 60001
        /// returns false and sends nothing. True only means the value passed the check and was
        /// handed to TxMsg_SetOutputVoltage, not that the device accepted it.
        /// </summary>
        public bool SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            if ((uiVoltage >= 10000) && (uiVoltage <= 60000 ))
            {
                SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr,
                                                               uiVoltage,
                                                               true,
                                                               this.bClearErrorsAllConnectedPS,
                                                               this.bEnable2ndCOM,
                                                               bSaveToEeprom);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls TxMsg_SetOutputVoltage directly, so setpoint 0 bypasses SetOutputVoltage's range
        /// check; the flipped flag goes out as output enable. Channel 21 is then requested so the
        /// status word shows the change.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;

            SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr,
                                                           0,
                                                           bOutputEnAllConnectedPS,
                                                           this.bClearErrorsAllConnectedPS,
                                                           this.bEnable2ndCOM,
                                                           false);

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);
        }

        /// <summary>
        /// Same pattern as the other control toggles: flip the local flag, rebuild the whole
        /// control word from all flags, send it high byte first to channel 19, wait, and request
        /// channel 19 back. Example: standby on, everything else off and b2PhaseEnRequest clear
        /// gives bits 0 and 3, 0x0009, sent as 0x00, 0x09. The returned flag is the local state;
        /// the device's answer arrives later through ExecuteRxedMessages.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;
            bStandByEn = !bStandByEn;

            uiCtrlWord = CreateControlWord(false);
            // Big-endian split: 0x8016 would give baData[0] = 0x80 and baData[1] = 0x16.
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            // The read-back reply is decoded later by ExecuteRxedMessages; if this runs on the UI
            // thread, the Sleep above also holds off both dispatcher timers for its 100 ms.
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);

            return bStandByEn;
        }

        /// <summary>
        /// Toggles bit 1 of the control word, with the same send, wait and read-back sequence as
        /// SetStandBy.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;
            bInhibitEn = !bInhibitEn;

            uiCtrlWord = CreateControlWord(false);
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);

            return bInhibitEn;
        }

        /// <summary>
        /// Flips both phase flags, but only b2PhaseEnRequest affects the word sent; b2PhaseEn is
        /// replaced by status-word bit 7 on the next status reply.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;
            
            b2PhaseEn = !b2PhaseEn;

            b2PhaseEnRequest = !b2PhaseEnRequest; //inverted, because b2PhaseEnRequest==1 means 2Phase, but is displayed as 3Phase in GUI

            uiCtrlWord = CreateControlWord(false);
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);            
            
            return b2PhaseEn;
        }

        /// <summary>
        /// Toggles bit 5; the local flag is returned, not the device reply.
        /// </summary>
        public bool DisableFan()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;
            bDisableFan = !bDisableFan;

            uiCtrlWord = CreateControlWord(false);
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);

            return bDisableFan;
        }

        /// <summary>
        /// Sends the current flags unchanged with bit 15 set; no flag is toggled and the result is
        /// always true.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;

            uiCtrlWord = CreateControlWord(true);
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);

            return true;
        }

        /// <summary>
        /// Toggles bit 4, with the same sequence as SetStandBy.
        /// </summary>
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            UInt16 uiCtrlWord = 0;
            bOVPEn = !bOVPEn;

            uiCtrlWord = CreateControlWord(false);
            baData[0] = (byte)((uiCtrlWord >> 8) & 0x00FF);
            baData[1] = (byte)((uiCtrlWord >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100); //wait until immediate change is done

            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiCtrlWord);

            return bOVPEn;
        }

        /// <summary>
        /// Bit layout: 0 standby, 1 inhibit, 2 b2PhaseEnRequest, 3 its inverse, 4 OVP, 5 fan
        /// disable, 15 save. Bits 2 and 3 are always opposite, so exactly one of them is set.
        /// Example: inhibit, OVP and b2PhaseEnRequest set gives 2 + 16 + 4 = 0x0016, and with bSave
        /// 0x8016.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiCtrlWord = 0;
            uiCtrlWord |= Convert.ToUInt16(bStandByEn);
            uiCtrlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiCtrlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiCtrlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiCtrlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            uiCtrlWord |= (UInt16)(Convert.ToUInt16(bDisableFan) << 5);
            
            if(bSave == true)
            {
                uiCtrlWord |= 0x8000;
            }

            return uiCtrlWord;
        }

        /// <summary>
        /// Resends the last known Vref as the setpoint with the clear-errors flag raised, then
        /// lowers the flag. With no periodic reading (interval 0) it first requests Vref, waits,
        /// decodes only the oldest queued event and waits again; otherwise it uses the stored
        /// value. uiVref is a string, so a non-numeric value makes Convert.ToUInt16 throw before
        /// the flag is reset, and a value outside 10000 to 60000 is not sent. Returns true whenever
        /// it completes.
        /// </summary>
        public bool ClearErrors()
        {
            //Output on , clear all errors
            bClearErrorsAllConnectedPS = true;

            if (uiReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(this.DevReadBackData.uiVref), false);//Set Output to actual value, don't store in eeprom

            bClearErrorsAllConnectedPS = false;

            return true;
        }

        /// <summary>
        /// Scales the duty value by ten before sending it to channel 24: 55 becomes 550, sent as
        /// 0x02, 0x26. The UInt16 multiply wraps above 6553, e.g. 7000 becomes 4464. Always returns
        /// true.
        /// </summary>
        public bool SetFanSpeed(UInt16 uiDuty)
        {
            uiDuty *= 10;

            byte[] baData = new byte[2];
            baData[0] = (byte)((uiDuty >> 8) & 0x00FF);
            baData[1] = (byte)((uiDuty >> 0) & 0x00FF);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, 24, baData, 1);
            return true;
        }

        /// <summary>
        /// Reads bits 5, 6 and 7 into inhibit, standby and two-phase. Example: 0x00A0 sets bits 5
        /// and 7, so inhibit and two-phase become true and standby false.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            this.DevReadBackData.uiStatusWord = uiStatus;
            this.bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x0001);
            this.bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x0001);
            this.b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x0001);
            return true;
        }

        /// <summary>
        /// Joins eight bytes into four big-endian words, e.g. 0x12, 0x34 gives 0x1234; fewer than
        /// eight bytes throws IndexOutOfRangeException.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiStatus = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                uiStatus[i] = (UInt16)((UInt16)(baStatus[(i * 2) + 0] << 8) + (UInt16)(baStatus[(i * 2) + 1]));                
            }
            this.DevReadBackData.uiaDebugStatusWords = uiStatus;
        }

        /// <summary>
        /// Appends one row per byte, numbered from uiAddress; hex has no padding, so 0x0A appears
        /// as "A", and the ASCII column holds the raw character even for control bytes. A null
        /// array adds nothing. Nothing is replaced, so repeated replies for one address add
        /// duplicate rows unless the table is cleared first, as ReadEeprom does.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    this.EepromData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = (baStatus[i]).ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Treats the row index as the address, which holds when the table was filled from address
        /// 0 upwards without gaps; an index past the end is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                    this.EepromData.EepromContent[bAddress] = new EepromData()
                    {
                        sAddress = bAddress.ToString(),
                        sValHex = bVal.ToString("X"),
                        sValAscii = Convert.ToChar(bVal).ToString(),
                        sValDec = (bVal).ToString()
                    };
            }
        }

        /// <summary>
        /// The table is cleared first, so any failure leaves it empty, and files with more than 256
        /// entries return false. Each value is parsed with Convert.ToByte; text that is not a
        /// number from 0 to 255 throws, which clears the table, closes the file and returns false.
        /// sValDec keeps the file's text, so "065" becomes hex "41", character 'A' and decimal
        /// "065".
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            this.EepromData.EepromContent.Clear();
            this.EepromFile.sFilePath = sFileName;

            if (this.EepromFile.OpenFile(false))
            {
                this.EepromFile.ReadData();

                if (this.EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                for (int uiLineCount = 0; uiLineCount < this.EepromFile.uiDataCount; uiLineCount++)
                {
                    try
                    {
                        this.EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = this.EepromFile.saAddress[uiLineCount],
                            sValHex = Convert.ToByte(this.EepromFile.saValue[uiLineCount]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(this.EepromFile.saValue[uiLineCount])).ToString(),
                            sValDec = this.EepromFile.saValue[uiLineCount],
                        }
                        );
                    }
                    catch
                    {
                        this.EepromData.EepromContent.Clear();
                        this.EepromFile.CloseFile();
                        return false;
                    }
                }
                this.EepromFile.CloseFile();

                return true;

            }

            this.EepromData.EepromContent.Clear();
            this.EepromFile.CloseFile();
            return false;
        }

        /// <summary>
        /// Writes a header and then one line per table row, filling line fields 0, 5 and 6 with
        /// address, hex and decimal; the other fields are not set here. An exception while writing
        /// returns false, and an OpenFile failure returns false at once.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            bool bRet = false;
            this.EepromFile.sFilePath = sFileName;
            int iLineCount = 0;

            if (this.EepromFile.OpenFile(true))
            {
                try
                {
                    this.EepromFile.WriteHeader();
                    for (iLineCount = 0; iLineCount < this.EepromData.EepromContent.Count; iLineCount++)
                    {
                        this.EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[iLineCount].sAddress;
                        this.EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[iLineCount].sValHex;
                        this.EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[iLineCount].sValDec;
                        this.EepromFile.WriteData();
                    }
                    this.EepromFile.CloseFile();
                    bRet = true;

                }
                catch
                {
                    bRet = false;
                }
            }
            else
            {
                return false;
            }

            return bRet;
        }

        /// <summary>
        /// Pointers 19 and above are ignored. The value is written into the array taken from the
        /// property and the same array is assigned back, so the property setter runs.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 19)
            {
                UInt16[] tmpVal = this.DevReadBackData.uiaCalibrationConstantsValues;

                tmpVal[bCalibrPointer] = uiValue;
                this.DevReadBackData.uiaCalibrationConstantsValues = tmpVal;
            }
        }

        /// <summary>
        /// Returns false and does nothing while serial communication is off. Continuous mode needs
        /// bReadEndless and a non-zero interval: it enables tmrRead, opens the log for the whole
        /// run and does a first read at once. Otherwise one read cycle runs with the log opened and
        /// closed around it.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TXP4000_1060G.bSerialComEnabled)
            {                
                if (bReadEndless && this.uiReadInterval > 0)
                {
                    this.tmrRead.IsEnabled = true;

                    if (this.bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    
                    ChartLogInit();
                    ReadAllData();                    
                }
                else
                {
                    
                    if (this.bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }

                    // ReadAllData logs before it sends requests, so a single read logs the values
                    // from earlier replies, not the ones requested here.
                    ReadAllData();

                    if (this.bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
                    }            

                }
      
                return true;
            }

            return false;
        }

        /// <summary>
        /// Zero goes through the setter, so tmrRead gets a zero interval; clearing bReadEndless
        /// makes the next tick disable the timer without reading.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            this.uiReadInterval = 0;
            this.bReadEndless = false;
            if(this.bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Chart axes, chart points and the log row use values already decoded from earlier
        /// replies; only after that are 22 new read requests sent, so each cycle shows what the
        /// previous cycle asked for. The axis time base is cast to UInt16, dropping fractions:
        /// 12.75 s becomes 12.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((UInt16)this.saChartSeries[0].uiChartTimeBase, this.saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)this.saChartSeries[1].uiChartTimeBase, this.saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)this.saChartSeries[2].uiChartTimeBase, this.saChartSeries[2].uiMaxValue);

            UpdateChart();
            LogDataToFile();

            //Read ChannelValues                   
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 4, 0); //Vin L1
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 5, 0); //Vin L2
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 6, 0); //Vin L3
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 7, 0); //Freq L1
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 8, 0); //Freq L2
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 9, 0); //Freq L3
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 0, 0); //Vout
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 1, 0); //Iout
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 2, 0); //Pout
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 3, 0); //Vref
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 10, 0); //Vint
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 13, 0); //Error 1
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 14, 0); //Error 2
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 22, 0); //Tamb
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 23, 0); //Tsec
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 15, 0); //Warning
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 19, 0); //Control word
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 21, 0); //Status word            
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 27, 0); //Debug Status word
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 11, 0); //FanSpeed
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 24, 0); //FanDutyCycle
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 12, 0); //Vmargin
            
        }

        /// <summary>
        /// IsEnabled is refreshed from bReadEndless on each tick, so clearing that flag stops the
        /// timer without one more read.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            this.tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// Requests channel 3 and waits 200 ms, but the sleep decodes nothing: the string returned
        /// is whatever ExecuteRxedMessages last stored in uiVref. ClearErrors calls
        /// ExecuteRxedMessages after it.
        /// </summary>
        public string ReadVout()
        {
           SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 3, 0); //Vref
                   
           System.Threading.Thread.Sleep(200);
           return DevReadBackData.uiVref;
        }    

        /// <summary>
        /// Column 0 is the current time and columns 1 to 15 are the saMonitorReadBackValues in
        /// eReadbackValueIdx order. An exception while filling is swallowed and the row is still
        /// written with whatever columns were filled. Nothing happens while logging is off, which
        /// also keeps a null LogToFile from being touched.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                this.LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        this.LogToFile.saLogFileData[i + 1] = this.saMonitorReadBackValues[i].uiVal.ToString();
                    }
                    
                }
                catch
                {

                }
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// On enable a new log object is made, but the header and flag are set only if
        /// ExistFile(path) returns true; otherwise logging stays off. On disable the flag is
        /// cleared before LogToFile is closed and dropped, and every other use of LogToFile in this
        /// class checks the flag first.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                LogToFile = new LogFile_TXP4000_1060G(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    this.LogToFile.WriteHeader();
                    this.bEnableLogToFile = true;
                }

            }
            else
            {
                this.bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }

        /// <summary>
        /// Turns serial communication on and blanks sFWrev until the channel 18 reply fills it
        /// through RxMsg_SendFwValue.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TXP4000_1060G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(this.bDevAddr, 18, 0); //Product Info (Fw rev)             
        }

        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            return Environment.NewLine +
                "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " +
                    Environment.NewLine +
                    Environment.NewLine +
                    "   Output Voltage (adjustable):        10 - 60Vdc " +
                    Environment.NewLine +
                    "   Output Current :                    67A         " +
                    Environment.NewLine +
                    "   Nominal Output Power:               4000W (60V/67A) " +
                    Environment.NewLine +
                    Environment.NewLine +
                    "   Operational Temperature:            -20...55°C of ambient ";
        }
        
        /// <summary>
        /// Encodes a bit number as the word index in the high byte and the bit within that word in
        /// the low byte: bit 37 gives 37 / 16 = 2 and 37 % 16 = 5, so 0x0205.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteDebugStatusWord(this.bDevAddr, (UInt16)(((UInt16)(bBit / 16) << 8) + ((UInt16)(bBit % 16))));
        }

        /// <summary>
        /// Clears the table and sends 8 block requests, pausing 240 ms after each; rows are
        /// appended in the order the replies are decoded.
        /// </summary>
        public void ReadEeprom()
        {
            this.EepromData.EepromContent.Clear();

            //Read Eeprom Data: from GUI this is done in block of 32 Bytes, because the TXP4000 protocol supports frames of 32 Bytes (max) of EEPROM payload.
            //The EEPROM datas are filled with the AddEepromData() in SerialCom
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                // The offset byte reaches at most 7 × 32 = 224, and the count passed is half the
                // 32-byte page, 16.
                SerialCom_TXP4000_1060G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }                                          
        }
        
        /// <summary>
        /// Sends the table in blocks of 16 rows, block i covering rows 16i to 16i+15 at start
        /// address 16i with a count of 8. Only whole blocks go out: 250 rows give 15 blocks and
        /// leave the last 10 rows unsent. Each sValDec must parse as a byte, or Convert.ToByte
        /// throws partway through, after earlier blocks have been sent. An empty table returns
        /// false and sends nothing.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] bEepromDataArray = new byte[(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)];
            
            if (this.EepromData.EepromContent.Count > 0)
            {
                Eeprom TmpEepromFile = new Eeprom();
                TmpEepromFile.EepromContent = this.EepromData.EepromContent;

                for (int i = 0; i < (TmpEepromFile.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); i++)
                {
                    for (int k = 0; k < bEepromDataArray.Length; k++)
                    {
                        bEepromDataArray[k] = Convert.ToByte(TmpEepromFile.EepromContent[k + (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i].sValDec);
                    }

                    // When bCustomerOnly is set, true is passed; otherwise the caller's
                    // bDebugCustomerOnly decides.
                    if (bCustomerOnly)
                    {
                        SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(bEepromDataArray.Length / 2), bEepromDataArray, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(bEepromDataArray.Length / 2), bEepromDataArray, bDebugCustomerOnly);
                    }

                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends 16 blocks of 16 bytes of 0xFF with 80 ms between blocks; EepromData is not
        /// touched.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] bEepromDataArray = new byte[(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)];

            for (int i = 0; i < bEepromDataArray.Length; i++)
            {
                bEepromDataArray[i] = 0xFF;
            }

            for (int i = 0; i < (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2); i++)
            {
                // Offsets run 0, 16, ..., 240, so every one of the 256 bytes is covered.
                SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(bEepromDataArray.Length / 2), bEepromDataArray, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// Chart numbers are 1-based; 0 or anything above 3 throws IndexOutOfRangeException. Resets
        /// the time base, the points (including the (-1, -1) seed) and the axis maximum; a negative
        /// source index leaves the series idle in UpdateChart.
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
        /// For each enabled series with a non-negative source index: advance its time base by the
        /// read interval in seconds, append (time, current value), trim the oldest point against
        /// uiSeriesLength, and raise the axis maximum to the truncated value plus one. Example at
        /// 500 ms: points land at 0.5, 1.0, 1.5 s, and a value of 48.7 truncates to 48 and sets the
        /// maximum to 49. The maximum only grows until SetChartSeriesSource resets it, and with
        /// interval 0 all points share one x value. A full garbage collection is forced on every
        /// call.
        /// </summary>
        public void UpdateChart()
        {
            double fTimeJump = ((double)this.uiReadInterval / 1000);
            GC.Collect();

            if (saChartSeries[0].bSeriesEnabled)
            {
                if (saChartSeries[0].iSeriesSourceValIdx >= 0)
                {
                    this.saChartSeries[0].uiChartTimeBase += fTimeJump;
                    this.saChartSeries[0].series.Add(new KeyValuePair<double, double>(this.saChartSeries[0].uiChartTimeBase,
                                                                                      saMonitorReadBackValues[(byte)this.saChartSeries[0].iSeriesSourceValIdx].uiVal));
                    
                    if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    {
                        this.saChartSeries[0].series.RemoveAt(0);
                    }
                    if (this.saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)this.saChartSeries[0].iSeriesSourceValIdx].uiVal) //find max. value to set axis
                    {
                        this.saChartSeries[0].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)this.saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }

            if (saChartSeries[1].bSeriesEnabled)
            {
                if (saChartSeries[1].iSeriesSourceValIdx >= 0)
                {
                    this.saChartSeries[1].uiChartTimeBase += fTimeJump;
                    this.saChartSeries[1].series.Add(new KeyValuePair<double, double>(this.saChartSeries[1].uiChartTimeBase,
                                                                                      saMonitorReadBackValues[(byte)this.saChartSeries[1].iSeriesSourceValIdx].uiVal));
                    if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    {
                        this.saChartSeries[1].series.RemoveAt(0);
                    }
                    if (this.saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)this.saChartSeries[1].iSeriesSourceValIdx].uiVal) //find max. value to set axis
                    {
                        this.saChartSeries[1].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)this.saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }

            if (saChartSeries[2].bSeriesEnabled)
            {
                if (saChartSeries[2].iSeriesSourceValIdx >= 0)
                {
                    this.saChartSeries[2].uiChartTimeBase += fTimeJump;
                    this.saChartSeries[2].series.Add(new KeyValuePair<double, double>(this.saChartSeries[2].uiChartTimeBase,
                                                                                      saMonitorReadBackValues[(byte)this.saChartSeries[2].iSeriesSourceValIdx].uiVal));
                    if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    {
                        this.saChartSeries[2].series.RemoveAt(0);
                    }
                    if (this.saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)this.saChartSeries[2].iSeriesSourceValIdx].uiVal) //find max. value to set axis
                    {
                        this.saChartSeries[2].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[(byte)this.saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }
        } 

        /// <summary>
        /// Cap = range in seconds × 1000 / interval, plus 10 %, in integer steps: 60 s at 500 ms
        /// gives 120, then 132. With interval 0 the old cap stays. Points above the cap are then
        /// removed from the front, e.g. 150 points with cap 132 lose the oldest 18, while fewer
        /// points than the cap lose none.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (this.uiReadInterval > 0)
            {
                this.saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((UInt32)(uiChartRange * 1000) / this.uiReadInterval) * 110 / 100);
            }
            UInt16 uilength = (UInt16)this.saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (uilength - this.saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                this.saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// The pointer is cast to byte, so 300 would become 44. A read of the same pointer follows,
        /// and its reply reaches UpdateCalibrationData through ExecuteRxedMessages.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData); //if Vout, this writes to RAM only
            SerialCom_TXP4000_1060G.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Write only, without the read-back that WriteCalibrationConst adds.
        /// </summary>
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData); //if Vout, this writes to RAM only
        }

        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)0xFF, (UInt16)0x0000); //writes to eeprom        
        }

        /// <summary>
        /// Local mode flag: EnableCalibrationMode toggles it and tells the device, while
        /// DisableCalibrationMode only clears it.
        /// </summary>
        public bool bCalibrationModeEnabled;
        /// <summary>
        /// Toggles rather than only enabling: each call flips the mode, sends the matching marker
        /// to pointer 0xFE and requests the debug status word. The else branch is reached exactly
        /// when the flag is false.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            if (bCalibrationModeEnabled == true)
            {
                SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)0xFE, (UInt16)0xAA55); //write calibr. data valid to RAM
                SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0); //Debug Status word
            }
            else if (bCalibrationModeEnabled == false)
            {
                SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)0xFE, (UInt16)0x0000); //write calibr. data invalid to RAM
                SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0); //Debug Status word
            }

            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Changes only the local flag; nothing is sent, so the device keeps its mode.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// One request per element of the calibration array; UpdateCalibrationData ignores replies
        /// for pointers 19 and above.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < this.DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TXP4000_1060G.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)i, 0);
            }
        }

        /// <summary>
        /// The loop body runs once: uiRepeat starts at 1 and the pre-decrement reaches 0. An input
        /// of 1024 sends 200 and any other value sends 1024, with bStandByEn as the output flag and
        /// no EEPROM save, bypassing SetOutputVoltage's range check.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            UInt32 uiRepeat = 1;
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
                SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr,
                                                               uiVoltage,
                                                               bStandByEn,
                                                               this.bClearErrorsAllConnectedPS,
                                                               this.bEnable2ndCOM,
                                                               NOT_SAVE_VOUT_TO_EEPROM);
            }while(--uiRepeat > 0);
        }

        /// <summary>
        /// Producer side of the ring, paired with ExecuteRxedMessages. One slot stays empty: with
        /// tail 0 and head 19, (19 + 1) % 20 is 0, so the event is dropped, and 19 events are the
        /// most that can wait.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // The payload array is kept by reference, so it must stay unchanged until the event is
            // executed. When the ring is full the new event is dropped.
            if ((this.bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == this.bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].baData = baData;
            // Head wraps at DEV_RX_BUF_SIZE.
            this.bDeviceRxMsgEventsBufHead++;

            if (this.bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                this.bDeviceRxMsgEventsBufHead = 0;
            }
        }

        /// <summary>
        /// When bRxMsgExecuteThreadEnable is false the timer stops itself, and setting the flag
        /// back later does not restart it; Start must be called again.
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
        /// Stops both timers; decoding and periodic reading stay off until the timers are started
        /// again.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            this.tmrExecuteRxedData.Stop();
            this.tmrRead.Stop();
        }

        /// <summary>
        /// Decodes at most one event per call, the one at the tail, and then advances the tail.
        /// Byte 6 of the frame is the channel code, looked up in the first eSupSaleaeNumber entries
        /// of saChannels; if none match, bChannelID stays 0 and is dispatched like the channel
        /// whose id is 0. Codes below 0xE6 go to the channel-value decoders keyed by ePaCmd, the
        /// rest to the EEPROM, calibration, debug and bootloader decoders keyed by
        /// eListofSupportedChannels. The frame must hold at least seven bytes.
        /// </summary>
        public void ExecuteRxedMessages()
        {          
            byte bTmpDataLength = 0;
            byte bChannelID = 0;
            UInt16 uiData = 0;
            Int16 iData = 0;
            double dData = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                
                    // bTmpDataLength first holds the channel code from byte 6 and is then reused
                    // for the decoders' out parameter.
                    if (saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
                    {
                        bTmpDataLength = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6];
                        for (int i = 0; i < (int)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupSaleaeNumber; i++)
                        {
                            if (bTmpDataLength == Protocol_TXP4000_1060G.saChannels[i].bChannel_code)
                            {
                                bChannelID = Protocol_TXP4000_1060G.saChannels[i].bChannel_id;
                                break;
                            }
                        }

                        // Log columns set here in saFileLogValues: 1 to 6 input voltages and
                        // frequencies, 7 Tamb, 8 Vout, 9 Iout, 10 Pout, 11 Vint, 12 Vref, 13 Tsec,
                        // 14 status, 15 to 17 error and warning words, 18 control word, 19 fan
                        // speed, 20 duty, 21 Vmargin.
                        switch (bChannelID)
                        {
                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVinL1:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiData;
                                this.DevReadBackData.uiVinL1 = uiData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[1].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVinL2:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiData;
                                this.DevReadBackData.uiVinL2 = uiData.ToString();
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[2].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVinL3:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiData;
                                this.DevReadBackData.uiVinL3 = uiData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[3].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eFreqL1:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiData;
                                this.DevReadBackData.uiFreqL1 = uiData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[4].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eFreqL2:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiData;
                                this.DevReadBackData.uiFreqL2 = uiData.ToString();
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[5].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eFreqL3:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiData;
                                this.DevReadBackData.uiFreqL3 = uiData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[6].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVout:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                // Vout is divided by the channel's uiUnit for the monitor and
                                // binding values, while the log keeps the raw count; with a unit
                                // of 100, raw 4800 would show as 48 and log as 4800.
                                dData = (double)uiData / (double)Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.ePaCmd.eVout].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = (double)dData;
                                this.DevReadBackData.uiVout = dData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[8].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eIout:
                                // Iout is scaled before storing, so the monitor, binding and log
                                // all hold the scaled value.
                                dData = (double)((double)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength) / (double)Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.ePaCmd.eIout].uiUnit);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = dData;
                                this.DevReadBackData.uiIout = ((double)dData).ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[9].sVal = dData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.ePout:
                                // Pout is stored unscaled everywhere.
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiData;
                                this.DevReadBackData.uiPout = ((double)uiData).ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[10].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVinternal:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                // The binding gets the scaled Vint, but saMonitorReadBackValues
                                // and the log get the raw count, so chart and log show the raw
                                // value.
                                dData = (double)uiData / (double)Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.ePaCmd.eVinternal].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiData;
                                this.DevReadBackData.uiVint = dData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[11].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVreferenceInternal:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                // 0xFFFF leaves the previous Vref untouched, and ClearErrors
                                // resends that stored value as the setpoint.
                                if (uiData != 0xFFFF)
                                {
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiData;
                                    this.DevReadBackData.uiVref = uiData.ToString();
                                    if (this.bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[12].sVal = uiData.ToString();
                                    }
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eWarningIndication1:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiErrorIndicator1 = uiData;
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[15].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eWarningIndication2:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiErrorIndicator2 = uiData;
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[16].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eWarningIndication3:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiWarningIndicator = uiData;
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[17].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eActiveCtlReg:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiControlWord = uiData; //Control Word
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[18].sVal = uiData.ToString();
                                }
                                break;

                            // The word is stored here and again by UpdateStatusWord, which also
                            // refreshes the inhibit, standby and two-phase flags from bits 5 to 7.
                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eStatusWord:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiStatusWord = uiData;
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[14].sVal = uiData.ToString(); //Status Word
                                }
                                UInt16 uiStatus = 0;
                                uiStatus = uiData;
                                this.UpdateStatusWord(uiStatus);
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eProductInformation:
                                uiData = (UInt16)((UInt16)(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                this.DevReadBackData.sFWrev = SerialCom_TXP4000_1060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eDevAddress:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                // Keeps the address when the reply echoes it and sets it to 0
                                // otherwise.
                                if(this.bDevAddr == (byte)uiData)
                                {
                                    this.bDevAddr = (byte)uiData;
                                }
                                else
                                {
                                    this.bDevAddr = 0;
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eFanSpeed:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                this.DevReadBackData.uiFanSpeedRpm = uiData.ToString();
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanSpeed].uiVal = (double)uiData;
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[19].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eFanDutyCycle:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                // 0xFFFF is skipped; otherwise integer division by the channel
                                // unit drops any remainder.
                                if (uiData != 0xFFFF)
                                {
                                    uiData /=Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.ePaCmd.eFanDutyCycle].uiUnit;
                                    this.DevReadBackData.uiFanSpeedDuty = uiData.ToString();
                                 
                                    if (this.bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[20].sVal = uiData.ToString();
                                    }
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eVmargin:
                                uiData = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                dData = (double)uiData / (double)Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.ePaCmd.eVmargin].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmargin].uiVal = dData;
                                this.DevReadBackData.uiVmargin = dData.ToString(); 
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[21].sVal = uiData.ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eTempAmbient:
                                // The 16-bit value is taken as signed, so 0xFFF6 becomes -10.
                                iData = (Int16)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = iData;
                                this.DevReadBackData.uiTamb = ((Int16)iData).ToString();
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[7].sVal = ((Int16)iData).ToString();
                                }
                                break;

                            case (byte)Protocol_TXP4000_1060G.ePaCmd.eSecondaryTemp:
                                iData = (Int16)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = iData;
                                this.DevReadBackData.uiTsec = ((Int16)iData).ToString();
                                if (this.bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[13].sVal = ((Int16)iData).ToString();
                                }
                                break;

                            default:
                                break;
                        }

                    }
                    else
                    {
                        // Same code lookup as above; these events carry EEPROM blocks, calibration
                        // values, debug status words or bootloader replies.
                        bTmpDataLength = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6];
                        for (int i = 0; i < (int)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupSaleaeNumber; i++)
                        {
                            if (bTmpDataLength == Protocol_TXP4000_1060G.saChannels[i].bChannel_code)
                            {
                                bChannelID = Protocol_TXP4000_1060G.saChannels[i].bChannel_id;
                                break;
                            }
                        }

                        byte bRetVal1 = 0;
                        UInt16 uiEepromAddress = 0;

                        switch (bChannelID)
                        {
                            case (byte)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupHwInfo:
                                // Hardware-info and EEPROM replies are both appended to the EEPROM
                                // table at the address the decoder returns.
                                this.AddEepromData(SerialCom_TXP4000_1060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength, out uiEepromAddress), uiEepromAddress);                     
                                break;

                            case (byte)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupEepr:
                                this.AddEepromData(SerialCom_TXP4000_1060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength, out uiEepromAddress), uiEepromAddress);
                                break;

                            case (byte)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupRefVolts:
                                // The cast to Int16 and back to UInt16 keeps all 16 bits; bRetVal1
                                // is the calibration pointer that picks the array slot.
                                iData = (Int16)SerialCom_TXP4000_1060G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength, out bRetVal1);
                                this.UpdateCalibrationData((UInt16)iData, bRetVal1);
                                break;

                            case (byte)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupDebugStatusWord:
                                this.DevReadBackData.uiaDebugStatusWords = SerialCom_TXP4000_1060G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bTmpDataLength);
                                break;

                            case (byte)Protocol_TXP4000_1060G.eListofSupportedChannels.eSupBld:
                                // Forwarded only when a bootloader is attached and broadcast is
                                // off; otherwise the reply is dropped.
                                if (Bootloader != null)
                                {
                                    if (!bBroadCastEnabled)
                                    {
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                    }
                                }
                                
                                break;

                            default:
                                break;
                        }
                    }
            
                // Wraps from 19 back to 0, like the head in AddRxedEvent.
                this.bDeviceRxMsgEventsBufTail++;

                if (this.bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    this.bDeviceRxMsgEventsBufTail = 0;
                }
            }            
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Ends continuous reading first and calls ReadBackEnable on the control, then turns off
        /// serial communication and its read and write thread flags. Those flags are static on
        /// SerialCom_TXP4000_1060G, so they apply to every device using that class.
        /// </summary>
        public override void StopCommunication()
        {
            if (this.bReadEndless)
            {
                this.ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

            SerialCom_TXP4000_1060G.EnableSerialCom(false);
            SerialCom_TXP4000_1060G.bReadThreadEnable = false;
            SerialCom_TXP4000_1060G.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Same shutdown of the static serial flags as StopCommunication, without stopping periodic
        /// reading; errors while closing the log are swallowed.
        /// </summary>
        public override void Close()
        {          
            SerialCom_TXP4000_1060G.EnableSerialCom(false);
            SerialCom_TXP4000_1060G.bReadThreadEnable = false;
            SerialCom_TXP4000_1060G.bWriteThreadEnable = false;

            try
            {
                if (this.bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Serial communication is turned on before the base class runs its part.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TXP4000_1060G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Rebuilds both interval lists from sReadIntervals according to the port's baud rate,
        /// clearing the selections before the items. Example: at 115200 baud the lists hold once,
        /// 500, 1000, 2000 and 5000; at 9600 they hold once, 2000 and 5000. Only the monitor list
        /// gets index 0 ("once") selected at the end; the debug list is left with no selection.
        /// </summary>
        public override void UpdateReadInterval()
        {
            UInt16 uiEntryOffset = 0;

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;

            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();

            // The loops below start after "once", so Convert.ToUInt16 only sees numeric strings.
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(this.sReadIntervals[uiEntryOffset]);
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(this.sReadIntervals[uiEntryOffset++]);

            // From index 1 on: above 200000 baud all entries are added, above 100000 those of 500
            // ms or more, and above 1000 those of 2000 ms or more. At 1000 baud or less none are
            // added.
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiEntryOffset; i < this.sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(this.sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(this.sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiEntryOffset; i < this.sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(this.sReadIntervals[i]) >= 500)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(this.sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(this.sReadIntervals[i]);
                    }
                }
            }

            else if (COMport.BaudRate > 1000)
            {
                for (int i = uiEntryOffset; i < this.sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(this.sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(this.sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(this.sReadIntervals[i]);
                    }
                }
            }


            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval(); //reset the checkbox            
        }
              
    }
        #endregion
}
