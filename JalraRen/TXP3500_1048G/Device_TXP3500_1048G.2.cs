/*
 * Drives one TXP3500_1048G power supply from a WPF GUI. GUI actions become request messages sent
 * through static SerialCom_TXP3500_1048G members. Replies come back through AddRxedEvent into a
 * 20-slot ring, and a 10 ms dispatcher timer drains that ring one entry per tick in
 * ExecuteRxedMessages. Each decoded reply updates DevReadBackData for display,
 * saMonitorReadBackValues for charts and, when logging is on, the log file fields. A second timer
 * repeats ReadAllData at uiReadInterval while bReadEndless is set. Control toggles rebuild a
 * 16-bit control word from the shared flags and write it to channel 19, while EEPROM and
 * calibration tables are filled from replies and written back in fixed-size blocks.
 */
#define GUI_FOR_POWER_STACK //allow fo typical PS (NGB, ext. reference, board VinReliefLimit, bootloader)
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Shapes;
using System.Windows.Threading;

#pragma warning disable 0168, 0169, 0219, 0414, 1998

namespace JalraRen.TXP3500_1048G
{
    /// <summary>
    /// Holds all per-device state as instance members: the reply ring, GUI flags, chart series and
    /// EEPROM table. Serial transport goes through static SerialCom_TXP3500_1048G members that
    /// every instance shares.
    /// </summary>
    public class Device_TXP3500_1048G : Device_Template
    {
        #region public properties

        #region public option variables
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Named values for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        /// <summary>
        /// Backing field of bCustomerOnly. Its value is passed to the EEPROM read, write and clear
        /// messages, and it decides which flag WriteEeprom sends.
        /// </summary>
        private bool _bCustomerOnly = false;

        #endregion 
        /// <summary>
        /// EnableLog(true) replaces this object and EnableLog(false) sets it to null. Every other
        /// use in this class is guarded by bEnableLogToFile, which EnableLog keeps in step.
        /// </summary>
        public LogFile_TXP3500_1048G LogToFile = new LogFile_TXP3500_1048G();
        public EepromFile_TXP3500_1048G EepromFile = new EepromFile_TXP3500_1048G();

        #region ReadParameter properties

        /// <summary>
        /// Cyclic reading runs only while this is true. tmrRead_Tick copies it into
        /// tmrRead.IsEnabled on each tick, so clearing it stops the timer at its next tick.
        /// </summary>
        private bool _bReadEndless = false;
        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }

        private bool _bLockThread = true;
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }
        
        private ushort _uiReadInterval = 0;
        /// <summary>
        /// Milliseconds between cyclic reads. A value of 0 means one-shot reading, and ClearErrors,
        /// SetSeriesLength and ReadDeviceData each treat 0 as a special case.
        /// </summary>
        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }
            set
            {
                _uiReadInterval = value; ;
                // Splits the milliseconds into whole seconds and a remainder, so 1500 gives 1 s
                // and 500 ms. A value of 0 gives a zero TimeSpan, but ReadDeviceData never enables
                // the timer with that interval.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        
        #endregion

        #region property combine more statuses from monitor tab and control tab
        
        /// <summary>
        /// These flags mirror the GUI switches. CreateControlWord packs them into the control word,
        /// and UpdateStatusWord overwrites the inhibit, standby and 2-phase flags from each status
        /// reply.
        /// </summary>
        private bool _bStandByEn = false;

        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }

        private bool _bInhibitEn = false;

        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }

        private bool _b2PhaseEn = false;

        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }

        /// <summary>
        /// Kept apart from b2PhaseEn: this flag is what the GUI asked for and is the only 2-phase
        /// input to CreateControlWord, while b2PhaseEn follows the device's status word.
        /// </summary>
        private bool _b2PhaseEnRequest = false;

        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }

        /// <summary>
        /// Output-enable flag sent by SetStandByAllConnectedPS. It starts true, and each call
        /// inverts it before sending.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }

        /// <summary>
        /// Passed as the clear-errors argument of every SetOutputVoltage message. ClearErrors
        /// raises it for exactly one message and then lowers it again.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;

        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }

        private bool _bOVPEn = false;

        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set { _bOVPEn = value; }
        }

        private bool _bDisableFan = false;

        public bool bDisableFan
        {
            get { return _bDisableFan; }
            set { _bDisableFan = value; }
        }

        #endregion

        #region property enableLogToFile

        public bool _bEnableLogToFile = false;

        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        #endregion

        #region property bCustomerOnly

        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }

        #endregion

        #region property bBroadCastEnabled

        /// <summary>
        /// When true, ExecuteRxedMessages does not forward bootloader replies to Bootloader.
        /// </summary>
        private bool _bBroadCastEnabled = false;

        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        #endregion
        
        #region Receive Buffer for Rx messages (TCP part)

        /// <summary>
        /// saTxMessageBuf is static and shared by every instance of this class.
        /// </summary>
        public static Protocol_TXP3500_1048G.RxMessage[] saTxMessageBuf = new Protocol_TXP3500_1048G.RxMessage[20];

        /// <summary>
        /// Ring of received replies: AddRxedEvent fills it at the head and ExecuteRxedMessages
        /// drains it at the tail. Equal head and tail means empty, and one slot is always left
        /// free, so at most 19 replies can wait at once.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[20];
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        #endregion

        #region specific settings

        public string[] GetReadIntervals  {  get { return sReadIntervals; } }
        public string[] GetChartReadValues { get { return sChartReadValues; } }

        #endregion
        #region device data structure

        /// <summary>
        /// Entry 0 is the one-shot choice. UpdateReadInterval relies on this order: it gives entry
        /// 0 to the monitor box and entry 1 to the debug box, then offers entries from index 2 on
        /// according to baud rate.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = {"Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};

        /// <summary>
        /// tmrRead drives the cyclic ReadAllData calls, and tmrExecuteRxedData drains the reply
        /// ring every 10 ms. Both tick on the dispatcher thread, so Thread.Sleep calls made on that
        /// thread in this class delay their ticks.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Passed unchanged in every SetOutputVoltage message this class sends.
        /// </summary>
        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;

        /// <summary>
        /// One chart trace. saChartSeries stores these structs in an array, so every change must go
        /// through saChartSeries[n].field; changing a local copy would leave the array unchanged.
        /// uiChartTimeBase is the running x position in seconds, uiMaxValue is the y-axis top, and
        /// uiSeriesLength is the number of points kept.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;

            /// <summary>
            /// uiMaxValue and uiSeriesLength start at 0. With a length of 0, UpdateChart keeps only
            /// the newest point until SetSeriesLength sets a real length.
            /// </summary>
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
        /// Three charts, indexed 0 to 2 here but 1 to 3 by SetChartSeriesSource and
        /// SetSeriesLength.
        /// </summary>
        public ChartSeries[] saChartSeries = 
        { 
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };
        /// <summary>
        /// Index into saMonitorReadBackValues. Its order must stay in step with that array's
        /// entries, because ExecuteRxedMessages and UpdateChart index the array by these values.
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
        /// uiVal holds the latest decoded reply. It is scaled by the channel unit for Vout, Iout
        /// and Vmargin and raw for the other values; UpdateChart and LogDataToFile read it.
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
        /// Fifteen entries in eReadbackValueIdx order. LogDataToFile writes them to log columns 1
        /// to 15 in this same order.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = 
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
            new MonitorReadBackValue("Vmargin", 0, 0, false)
        };

        /// <summary>
        /// Display values set from replies. Most are stored as strings, so numeric uses such as
        /// ClearErrors must parse them.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();
        public Bootloader_TXP3500_1048G Bootloader;
        /// <summary>
        /// Ring size used by AddRxedEvent and ExecuteRxedMessages for wrapping. It must not exceed
        /// the length of saDeviceRxMsgEventsBuf.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ReadEeprom reads 256 / 32 = 8 pages, and ImportEepromTable rejects files with more than
        /// 256 data lines.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        public System.Threading.Thread RxMsgExecuteThread;
        #endregion

        #endregion

        #region public enums

        /// <summary>
        /// Event IDs stored in sRxMsgEvent.bEventID. ExecuteRxedMessages dispatches on the channel
        /// byte at baData[6], not on this ID.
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
        }

        /// <summary>
        /// baData holds the raw reply frame. ExecuteRxedMessages reads byte 6 of it as the channel
        /// code, so a stored frame must have at least seven bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        #endregion

        #region public methods 

        //constructor - presentation form from host, device settings from device, actual version
        public Device_TXP3500_1048G(ucDevice_TXP3500_1048G ucDev, byte bDeviceAddress)
        {
            // The address is set before DeviceInitialize runs, and the control passed in serves as
            // both the base view and the typed one.
            bDevAddr = bDeviceAddress;
            
            DeviceInitialize();
            ucDevice = ucDev;
            ucDeviceTCP = ucDev;
        }

        /// <summary>
        /// Typed handle to the same control as ucDevice; this class reaches tabs, chart axes and
        /// read-interval boxes through it.
        /// </summary>
        ucDevice_TXP3500_1048G ucDeviceTCP;


        //constructor used when GUI_FOR_POWER_STACK defined
        public Device_TXP3500_1048G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            
            DeviceInitialize();

            // The control is built after DeviceInitialize and receives this instance, so its
            // constructor sees the timers already set up.
            ucDevice = new ucDevice_TXP3500_1048G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TXP3500_1048G)ucDevice;
        }

        /// <summary>
        /// Each constructor calls this once. A second call would attach the tick handlers again and
        /// add another placeholder point to each chart.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            //init timer rx data
            bRxMsgExecuteThreadEnable = true;
            //init timer tmrRead
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // Start followed by IsEnabled = false leaves tmrRead stopped. ReadDeviceData enables
            // it when cyclic reading begins.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // At every 10 ms tick, tmrExecuteRxedData_Tick handles one queued reply, so the ring
            // drains at up to about 100 replies per second.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // The timer's dispatcher belongs to the thread that built this object, so this raises
            // that thread's priority, not the priority of a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            // Set through the property, so tmrRead.Interval also becomes 1 s.
            uiReadInterval = 1000;
            //init values to be displayed in chart1
            
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Each series starts with a (-1, -1) point. SetChartSeriesSource clears it when a
            // source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }

        /// <summary>
        /// Records the tab in bLastSelectedTab after forwarding the selection to the control.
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

        //Controls
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Output enable is always sent as true here, along with the current clear-errors flag.
            // SetStandByAllConnectedPS is the only path in this class that can send a disable.
            SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        public void SetStandByAllConnectedPS()
        {
            //GUI switch standby at om layout
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            // Sends voltage 0 with the newly inverted enable flag, then requests channel 21 so its
            // reply refreshes the display.
            SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS,bEnable2ndCOM, false);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);
        }

        /// <summary>
        /// SetInhibit, Set2Phase, DisableFan and SetOVP follow the same pattern: toggle one flag,
        /// rebuild the whole control word from all flags, write it to channel 19 high byte first,
        /// wait 100 ms, then request channel 19 so the reply lands in
        /// DevReadBackData.uiControlWord. The return value is the local flag after toggling, not a
        /// state confirmed by the device.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;
            
            //realtime -> GUI switch standby
            bStandByEn = !bStandByEn;

            //write values from GUI
            uiControlWord = CreateControlWord(false);
            // Big-endian split: 0x8009, for example, becomes 0x80 followed by 0x09.
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            // The read request follows a 100 ms pause on the calling thread. During that pause
            // this thread runs no dispatcher ticks.
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return bStandByEn;
        }

        public bool SetInhibit()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;

            //realtime -> GUI switch inhibit
            bInhibitEn = !bInhibitEn;

            //write values from GUI
            uiControlWord = CreateControlWord(false);
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;

            //realtime -> GUI switch 2 phase
            b2PhaseEn = !b2PhaseEn; //realtime PS info
            // b2PhaseEn is toggled so the display changes at once, but the next status-word reply
            // overwrites it from bit 7. Only b2PhaseEnRequest reaches the control word.
            b2PhaseEnRequest = !b2PhaseEnRequest;// request from GUI we don't want to check PS status, we want to know only device request

            //write values from GUI
            uiControlWord = CreateControlWord(false);
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return b2PhaseEn;
        }

        public bool DisableFan()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;

            //realtime -> GUI switch fan
            bDisableFan = !bDisableFan;

            //write values from GUI
            uiControlWord = CreateControlWord(false);
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return bDisableFan;
        }

        /// <summary>
        /// Writes the current flags unchanged, with bit 15 set by CreateControlWord(true). It
        /// returns true whatever the device answers.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;

            //write values from GUI
            uiControlWord = CreateControlWord(true);
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return true;
        }

        public bool SetOVP()
        {
            byte[] temp = new byte[2];
            ushort uiControlWord = 0;

            //realtime -> GUI switch OVP protection
            bOVPEn = !bOVPEn;

            //write values from GUI
            uiControlWord = CreateControlWord(false);
            temp[0] = (byte)(uiControlWord >> 8);
            temp[1] = (byte)(uiControlWord & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, temp, 1);

            //next read the register to be sure the inverted is correct
            System.Threading.Thread.Sleep(100);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiControlWord);

            return bOVPEn;
        }

        /// <summary>
        /// Bit layout: 0 standby, 1 inhibit, 2 the 2-phase request, 3 the inverse of that request,
        /// 4 OVP, 5 fan disable, 15 save. Bits 2 and 3 are always opposite. Example: with only
        /// standby on and the request off, the word is 0x0001 | 0x0008 = 0x0009, or 0x8009 with
        /// bSave.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort uiControlWordToCreate = 0;

            uiControlWordToCreate |= Convert.ToUInt16(bStandByEn);
            uiControlWordToCreate = (ushort)(uiControlWordToCreate | (Convert.ToUInt16(bInhibitEn) << 1));
            uiControlWordToCreate = (ushort)(uiControlWordToCreate | (Convert.ToUInt16(b2PhaseEnRequest) << 2));
            uiControlWordToCreate = (ushort)(uiControlWordToCreate | (Convert.ToUInt16(!b2PhaseEnRequest) << 3));
            uiControlWordToCreate = (ushort)(uiControlWordToCreate | (Convert.ToUInt16(bOVPEn) << 4));
            uiControlWordToCreate = (ushort)(uiControlWordToCreate | (Convert.ToUInt16(bDisableFan) << 5));

            if (bSave == true)
            {
                uiControlWordToCreate |= 0x8000;
            }

            return uiControlWordToCreate;
        }
        /// <summary>
        /// Resends the value held in DevReadBackData.uiVref as the output voltage, with the
        /// clear-errors flag raised for that one message only. It always returns true.
        /// </summary>
        public bool ClearErrors()
        {
            string sReadbackVoltageBeforeClearingErrors = "";
            bClearErrorsAllConnectedPS = true;

            // Don't read the vref value when the device is reading cyclically.
            // With this wait to response we get better performance of the device.
            if (uiReadInterval == 0)
            {
                // ReadVout requests channel 3 and waits. ExecuteRxedMessages then handles one
                // queued reply, the oldest, which is the Vref reply only if nothing else was
                // waiting. After that, 200 ms more pass.
                sReadbackVoltageBeforeClearingErrors = ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }

            // Convert.ToUInt16 parses the stored string, so uiVref must hold a decimal number from
            // 0 to 65535 here, or the conversion throws.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);

            bClearErrorsAllConnectedPS = false;

            return true;
        }

        /// <summary>
        /// The duty is multiplied by 10 before sending: 55 becomes 550, sent to channel 24 as 0x02
        /// 0x26. The ushort product keeps only 16 bits, so inputs above 6553 wrap. Always returns
        /// true.
        /// </summary>
        public bool SetFanSpeed(ushort uiDuty)
        {
            byte[] bBuffer = new byte[2];

            uiDuty *= 10;
            bBuffer[0] = (byte)(uiDuty >> 8);
            bBuffer[1] = (byte)(uiDuty & 0xff);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 24, bBuffer, 1);

            return true;
        }

        /// <summary>
        /// Bits 5, 6 and 7 of the status word set inhibit, standby and 2-phase. For example, 0x0060
        /// sets inhibit and standby and clears 2-phase. All other bits only reach DevReadBackData.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);
             
            return true;
        }

        /// <summary>
        /// Joins eight bytes into four big-endian words, so bytes 0x12 0x34 give 0x1234. baStatus
        /// must hold at least eight bytes.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] tempStatus = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                tempStatus[i] = (ushort)((ushort)(baStatus[i*2] << 8) + baStatus[i*2+1]);
            }

            DevReadBackData.uiaDebugStatusWords = tempStatus;
        }

        /// <summary>
        /// Appends one table row per byte, numbering addresses upward from uiAddress; a null array
        /// adds nothing. Rows are appended in reply order, not placed by address, and ReadEeprom
        /// clears the table before reading.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData() { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = baStatus[i].ToString() });
                }
            }
        }

        /// <summary>
        /// Replaces a row in place only when bAddress falls inside the current table. Addresses
        /// beyond the table are ignored, not appended.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                //update vals only (in case the data is not in file now)
                EepromData.EepromContent[bAddress] = new EepromData() { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
            }
        }

        /// <summary>
        /// Empties the table before opening the file, so a failed import leaves it empty. Returns
        /// false when the file does not open, has more than 256 data lines, or holds a value that
        /// does not parse as a decimal byte.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            this.EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false) == true)
            {
                EepromFile.ReadData();

                //EepromFile.uiDataCount = number of lines in file - header line
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                // Each value is parsed with Convert.ToByte, so entries must be decimal numbers
                // from 0 to 255. The address column is copied as text without any check.
                for (int i = 0; i < EepromFile.uiDataCount; i++) //add exact count of bytes
                {
                    try
                    {
                        EepromData.EepromContent.Add(new EepromData() { sAddress = EepromFile.saAddress[i], sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(), sValDec = EepromFile.saValue[i] });
                    }
                    catch
                    {
                        // One bad line discards every row already added, so the table never ends
                        // up partly imported.
                        EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return false;
                    }
                }
                EepromFile.CloseFile();
                return true; //template file exist and is different
            }
            else
            {
                //not template file or wrong type of file
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        /// <summary>
        /// Writes a header, then one line per table row with address, hex and decimal text; the
        /// ASCII column is not written. An exception while writing makes it return false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true) == true)
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[(byte)LogFile_TXP3500_1048G.eEfi.eEEpromAddress].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[(byte)LogFile_TXP3500_1048G.eEfi.eEHex].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(byte)LogFile_TXP3500_1048G.eEfi.eEDec].sVal = EepromData.EepromContent[i].sValDec;
                        EepromFile.WriteData();
                    }
                    EepromFile.CloseFile();
                    return true; //template file exist and is different
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                //not template file or wrong type of file
                return false;
            }
        }

        /// <summary>
        /// Pointers at or past eMaxConstIdx are ignored. Otherwise the array is fetched, one slot
        /// is changed, and the array is assigned back.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < (byte)Protocol_TXP3500_1048G.eCalibration.eMaxConstIdx)
            {
                ushort[] tempData = DevReadBackData.uiaCalibrationConstantsValues;
                tempData[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = tempData;
            }
        }

        //read all data using serial communication with one device "method"
        public bool ReadDeviceData()
        {
            // Returns false without sending anything when serial communication is off. Cyclic mode
            // needs both bReadEndless and a non-zero interval. Otherwise one pass runs, and any
            // log file is opened and closed around it.
            if (SerialCom_TXP3500_1048G.bSerialComEnabled == true)
            {
                if (bReadEndless == true && uiReadInterval > 0)
                {
                    tmrRead.IsEnabled = true; //automaticaly disable when serial port is disabled, or device communication shoul be stoped explicitly
                    //open file, if user selected to generate log - here is the place to open it because it can change durin cyclic logging, thread will supervise changing
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.OpenFile(true); //generate complete file name
                    }

                    ChartLogInit();
                    // This first pass runs at once; later passes come from tmrRead_Tick.
                    ReadAllData();
                }
                else //not continuous , but one shot 
                {
                    if (bEnableLogToFile == true)
                    {
                        LogToFile.OpenFile(true); //generate complete file name
                    }

                    ReadAllData();

                    if (bEnableLogToFile == true)
                    {
                        LogToFile.CloseFile();//file no needed anymore - no cyclic reading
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
        /// Setting uiReadInterval to 0 through the property also gives tmrRead a zero interval.
        /// Clearing bReadEndless makes the next tick disable the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
            {
                LogToFile.CloseFile();//no needed anymore
            }
        }

        /// <summary>
        /// Charts and the log line are updated before the new requests go out. They therefore show
        /// values from replies already handled, one cycle behind the reads queued here. The replies
        /// to these requests are decoded later by ExecuteRxedMessages.
        /// </summary>
        public void ReadAllData()
        {
            // Axis updates use the time base and maximum left by the previous UpdateChart call.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();

            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 4, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 5, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 6, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 7, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 8, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 9, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 0, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 1, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 2, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 10, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 13, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 14, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 22, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 23, 0); ;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 15, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 11, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0);;
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);;

        }

        /// <summary>
        /// Requests channel 3, waits 200 ms on the calling thread, and returns whatever uiVref
        /// holds at that point. uiVref changes only after ExecuteRxedMessages handles the reply, so
        /// the returned string can still be the earlier value.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            System.Threading.Thread.Sleep(200);

            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Column 0 gets the current time and columns 1 to 15 get the uiVal of each monitor value.
        /// An exception while filling, for example from a shorter column array, is swallowed and
        /// the line is still written.
        /// </summary>
        public void LogDataToFile()  //values are already converted
        {
            if (bEnableLogToFile == true)
            {
                //write line - all values from data read back structure
                LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);

                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = Convert.ToString(saMonitorReadBackValues[i].uiVal);
                    }
                }
                catch
                {
                }



                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Turning logging on replaces LogToFile, writes the header and sets bEnableLogToFile only
        /// when the path exists; otherwise logging stays off. Turning it off closes the file and
        /// sets LogToFile to null.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {

            if (bEnable == true)
            {
                LogToFile = new LogFile_TXP3500_1048G(path, extension);
                if (LogToFile.ExistFile(path) == true)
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
        /// Enables serial communication itself, then empties sFWrev so the display changes only
        /// when the version reply arrives.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TXP3500_1048G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_TXP3500_1048G.eChannels_ID.eUCDversion, 0);
        }

        /// <summary>
        /// Changes only the address used in outgoing messages; nothing is sent. A later device-ID
        /// reply resets it to 0 if the IDs do not match.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns fixed rating text; nothing is read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            string info = Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                          "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                          "   Output Current :                    73A         " + Environment.NewLine +
                          "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                          "   Operational Temperature:            -20...55°C of ambient " ;
            return info;
        }

        /// <summary>
        /// Encodes a bit number as a word index in the high byte and a bit within that word in the
        /// low byte. For example, 21 gives (1 &lt;&lt; 8) + 5 = 0x0105.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TXP3500_1048G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((bBit / 16 << 8) + bBit % 16));
        }

        /// <summary>
        /// Requests 8 pages of 32 bytes at addresses 0, 32, ..., 224, each as 16 words, and waits
        /// 240 ms after each request. ExecuteRxedMessages adds the replies to the table through
        /// AddEepromData; this method adds nothing itself.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] temp = new byte[0];
            EepromData.EepromContent.Clear(); //clear if read again
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES/ DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)//read all eprom wordwise
            {
                SerialCom_TXP3500_1048G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (ushort)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2), bCustomerOnly);
                System.Threading.Thread.Sleep(200); //wait to serial port, because serial port will not give us "message ended" event (length of answer is unknown)

                System.Threading.Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Sends the table in 16-byte blocks at addresses 0, 16, 32 and so on. Only Count / 16
        /// whole blocks go out, so a 250-row table sends 15 blocks and leaves the last 10 rows
        /// unsent. Byte values come from each row's decimal text. Returns false without sending
        /// anything when the table is empty.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] temp = new byte[16]; //write 16 bytes (8 ushorts)
            
            // write eeprom only when was performed read first
            if (EepromData.EepromContent.Count > 0)
            {
                // tempData refers to the same collection, not a copy, so rows changed elsewhere
                // during the loop are seen here.
                Eeprom tempData = new Eeprom();
                tempData.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < tempData.EepromContent.Count / 16; i++)
                {
                    for (int j = 0; j < temp.Length; j++)
                    {
                        temp[j] = Convert.ToByte(tempData.EepromContent[j + 16 * i].sValDec);
                    }

                    // device memory locations (there are two parts PAGE1 and PAGE2) 
                    // and BootLoader can access only one of them at the time
                    if (bCustomerOnly == true)
                    {
                        //i increment 0, 16, 32, ... 
                        SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(temp.Length / 2), temp, bCustomerOnly);
                    }
                    else
                    {
                        // When bCustomerOnly is off, the caller's bDebugCustomerOnly chooses the
                        // memory part instead.
                        SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(temp.Length / 2), temp, bDebugCustomerOnly);
                    }
                
                    // A 100 ms pause per block on the calling thread, so 16 blocks take at least
                    // 1.6 s.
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
        /// Writes 0xFF to 16 blocks of 16 bytes at addresses 0 to 240, covering 256 bytes, with an
        /// 80 ms pause after each block.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] temp = new byte[16]; //write 16 bytes (8 ushorts)

            //write 16 bytes instead of 256
            for (int i = 0; i < temp.Length; i++) temp[i] = 0xFF;

            for (int i = 0; i < 16; i++)//write all eprom wordwise
            {

                SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(temp.Length / 2), temp, bCustomerOnly); //the response will update the screen sices response parsing include the table
                System.Threading.Thread.Sleep(40); // 20 because the 16 bytes === 32ms
                System.Threading.Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
            //do not modify x values, just "extend" y values, how many samples will the chart have (for 5s and 100ms - chart will have 50 samples)
        }

        /// <summary>
        /// uiChartIdx is 1-based: 1 to 3 select saChartSeries[0] to [2], and 0 or anything above 3
        /// falls outside the array. A negative source index keeps UpdateChart from plotting that
        /// chart. Resetting sets time and maximum to zero and drops all points, including the
        /// initial placeholder.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0; //time base is always from zero
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Each enabled chart with a source gets one point per call. x moves on by the read
        /// interval in seconds, so 500 ms adds 0.5, and y is the source's latest uiVal. With an
        /// interval of 0, every point lands at the same x.
        /// </summary>
        public void UpdateChart()
        {
            //here is actual driver specific chart modification, x = depend on input settigs (time/sample), y = serve function
            double dConvertTimeToSeconds = uiReadInterval / 1000.0; //

            //collect a garbage ;) (cyclic iterations and clearing otherwise to fast memory leak)
            GC.Collect();//the collection will be runed only when GC engine will decide that collect is needed

            if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += dConvertTimeToSeconds;//display "runtime sript" - knows, came from device, or is just counter converted to seconds
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));

                // Chart 1 trims when the count reaches uiSeriesLength, while charts 2 and 3 trim
                // only when it exceeds it. Once full, chart 1 therefore holds one point fewer.
                // Only one point is removed per call.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength) //update by realtime conditions - depens on 
                {
                    saChartSeries[0].series.RemoveAt(0);//delete older - scrolling time chart content with expected number of elements durin execution         
                }

                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The y-axis top only grows: it becomes the integer part of a larger value
                    // plus 1, so 48.7 gives 49. Only SetChartSeriesSource resets it.
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }


            }

            if (saChartSeries[1].bSeriesEnabled == true && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dConvertTimeToSeconds;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength) saChartSeries[1].series.RemoveAt(0);

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            
            if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dConvertTimeToSeconds;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) saChartSeries[2].series.RemoveAt(0);
                
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }

        /// <summary>
        /// Sets enough points to cover uiChartRange seconds plus 10% spare, using integer steps.
        /// For example, 60 s at 500 ms gives 60000 / 500 = 120, then 120 * 110 / 100 = 132. With an
        /// interval of 0 the length is left unchanged.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            //depend of update interval possible to have one shot display and "paralella history" or scrolled time chart...

            //scrolling time time chart
            if (uiReadInterval > 0) //problem with divide by zero, and till 0 not need to change the series (actual sample will have length of chart) just measure, and willbe resized if will be different than 0
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)( (uiChartRange * 1000) / uiReadInterval * 110/100);
            }

            ushort uiCount = (ushort)saChartSeries[uiChartIdx-1].series.Count;
            // uiCount - uiSeriesLength is computed as an int, so a series shorter than the length
            // gives a negative count and nothing is removed. Otherwise the surplus oldest points
            // go at once.
            for (int i = 0; i < (uiCount - saChartSeries[uiChartIdx-1].uiSeriesLength); i++) saChartSeries[uiChartIdx - 1].series.RemoveAt(0); //rm oldest samples

        }

        public void ReadCalibrationConsts()
        {
            //point of future specific implementation - there are read  back modified params (from eeprom or not) after PS switch on
        }

        /// <summary>
        /// The pointer is cut to a byte before sending. The following read request makes the reply
        /// update the stored constant through UpdateCalibrationData.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            //send write command and afterwards read command for verification
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TXP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Writes without a read-back, so this call does not refresh the stored constants.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }


        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, 0xff, 0);
        }

        /// <summary>
        /// Toggles the mode and writes the calibration marker, 0xAA55 when turning on and 0 when
        /// turning off, then requests channel 27. It returns the new local state.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled == true)
            {
                SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)Protocol_TXP3500_1048G.eCalibration.eCalibrationMarker, 0xAA55);
                    SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);
            }
            else if (bCalibrationModeEnabled == false)
            {
                SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)Protocol_TXP3500_1048G.eCalibration.eCalibrationMarker, 0x0000);
                    SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);
            }
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Only clears the local flag. No message is sent, so the device keeps whatever marker it
        /// last received.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Sends one read request per element of the stored constants array. Each reply fills its
        /// slot through UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TXP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        #endregion

        #region private methods

        //***************************************************************************
        // device events, read values timer INDIVIDUAL DEVICE BUTTON OR EVENT CALL!!!
        //***************************************************************************

        void tmrRead_Tick(object sender, EventArgs e)
        {
            // Copying bReadEndless into IsEnabled stops the timer on the first tick after cyclic
            // reading is switched off.
            tmrRead.IsEnabled = bReadEndless; //automaticaly disable when serial port is disabled, or device communication shoul be stoped explicitly
            if (bReadEndless == true)
            {
                ReadAllData();
            }
        }
        #endregion

        /// <summary>
        /// The loop body runs once, since --x takes 1 to 0. It sends 200 when given 1024 and 1024
        /// for any other value, with bStandByEn as the output-enable argument.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            uint x = 1;
            do
            {
                if (uiVoltage == 1024) uiVoltage = 200; else uiVoltage = 1024;
                SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS,bEnable2ndCOM, false);
            } while (--x > 0);
        }

        /// <summary>
        /// Stores a reply for ExecuteRxedMessages. The head wraps at 20; a new event is dropped
        /// when the ring is full.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Example: with the tail at 5, the ring is full when the head is 4, since (4 + 1) % 20
            // == 5. The data array is stored by reference.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Handles one reply per tick while bRxMsgExecuteThreadEnable is set. Once that flag is
        /// cleared, the timer stops itself and ExecuteRxedMessages no longer runs from here.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            
            
            if (bRxMsgExecuteThreadEnable == true)
            {
                //parse all received messages
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop(); //to be sure the timer is really disabled
            }
        }

        /// <summary>
        /// Stops both timers. Replies added afterwards stay in the ring until ExecuteRxedMessages
        /// is called directly, as ClearErrors does.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Takes at most one reply from the ring tail per call and returns at once when the ring is
        /// empty. Byte 6 of the frame is the channel code: below 230 it is a measured or status
        /// value; 230 and up it is an EEPROM, calibration, debug or bootloader reply. The code is
        /// mapped to a channel ID by searching the first 30 entries of saChannels; with no match,
        /// bIndexer stays 0 and the switch runs on ID 0.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bChannel;
            string sFwRev;
            ushort uiTempVal;
            short iTemperature;
            double dTemperature;
            byte bIndexer = 0;
    

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                ushort uiStatus;
                byte bRet;
                byte bCalibrPointer;
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    

                    bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    byte i;
                    for (i = 0; i < 30; i++)
                    {
                        if (bChannel == Protocol_TXP3500_1048G.saChannels[i].bChannel_code) 
                        { 
                            bIndexer = Protocol_TXP3500_1048G.saChannels[i].bChannel_id; 
                            break;
                        }
                    }
                    //event executer
                    switch ((Protocol_TXP3500_1048G.eChannels_ID)bIndexer)
                    {
                        //*************************************
                        //received PS values
                        //*************************************
                        case Protocol_TXP3500_1048G.eChannels_ID.eVinL12:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiTempVal; //or list of unsorted observablecollections
                            DevReadBackData.uiVinL1 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVIN1].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eVinL23:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiTempVal;
                            DevReadBackData.uiVinL2 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVIN2].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eVinL31:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiTempVal;
                            DevReadBackData.uiVinL3 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVIN3].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eInputFreqL12:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiTempVal;
                            DevReadBackData.uiFreqL1 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iFREQL1].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eInputFreqL23:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiTempVal;
                            DevReadBackData.uiFreqL2 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iFREQL2].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eInputFreqL31:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiTempVal;
                            DevReadBackData.uiFreqL3 = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iFREQL3].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eVout:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            // The raw count is divided by the channel's uiUnit for display and
                            // chart; if uiUnit were 100, 4800 would show as 48. The log field
                            // still gets the raw count.
                            dTemperature = ((double)uiTempVal / (double)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.eChannels_ID.eVout].uiUnit);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dTemperature;
                            DevReadBackData.uiVout = dTemperature.ToString(); 
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVOUT].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eIout:
                            // Unlike Vout, the log field here gets the scaled value.
                            dTemperature = ((double)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet)) / (double)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.eChannels_ID.eIout].uiUnit;
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = dTemperature;
                            DevReadBackData.uiIout = dTemperature.ToString(); 
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iIOUT].sVal = dTemperature.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eOutputPower:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            dTemperature = ((double)uiTempVal / (double)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.eChannels_ID.eOutputPower].uiUnit);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiTempVal;
                            DevReadBackData.uiVint = dTemperature.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVINT].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eEquipmentLoc:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiTempVal;
                            DevReadBackData.uiPout = uiTempVal.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iPOUT].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eTambient:
                            // The cast to short reads the 16-bit reply as signed, so 0xFFF6
                            // becomes -10.
                            iTemperature = (short)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = iTemperature;
                            DevReadBackData.uiTamb = iTemperature.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iTAMB].sVal = iTemperature.ToString();
                    break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eTSec:
                            iTemperature = (short)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = iTemperature;
                            DevReadBackData.uiTsec = iTemperature.ToString();
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iTSEC].sVal = iTemperature.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eVref:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            // 0xFFFF is skipped, so the previous Vref stays in every place it is
                            // stored.
                            if (uiTempVal != 0xFFFF)
                            {
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiTempVal;
                                DevReadBackData.uiVref = uiTempVal.ToString();
                                if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVREF].sVal = uiTempVal.ToString();
                            }
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eErrorIndicator1:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.uiErrorIndicator1 = uiTempVal;
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iERRORIND1].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eErrorIndicator2:
                             uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                             DevReadBackData.uiErrorIndicator2 = uiTempVal;
                             if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iERRORIND2].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eWarningIndicator:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.uiWarningIndicator = uiTempVal;
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iWARNIND].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eControlWord:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.uiControlWord = uiTempVal;
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iCONTROLWORD].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eStatusWord:
                            uiStatus = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.uiStatusWord = uiStatus;
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iSTATUSWORD].sVal = uiStatus.ToString();
                            // UpdateStatusWord stores the word again and refreshes the inhibit,
                            // standby and 2-phase flags from bits 5 to 7.
                            UpdateStatusWord(uiStatus);
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eUCDversion:
                            uiTempVal = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]&0x00FF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // The decoded text replaces sFWrev, which ReadFWrevision emptied
                            // before sending the request.
                            sFwRev = SerialCom_TXP3500_1048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.sFWrev = sFwRev;
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eDeviceID:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            // A reply whose ID differs from bDevAddr sets the address to 0; a
                            // matching reply leaves it as it was.
                            if (bDevAddr == (byte)uiTempVal) bDevAddr = (byte)uiTempVal; else bDevAddr = 0; //GUI address is valid only if board and GUI id's are same
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eFanSpeedRpm:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            DevReadBackData.uiFanSpeedRpm = uiTempVal.ToString();
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanSpeed].uiVal = uiTempVal;
                            if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iFAN1SPEED].sVal = uiTempVal.ToString();
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eFanSpeedDuty:
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            // 0xFFFF is skipped. Otherwise the duty is divided by uiUnit with
                            // integer division, so any remainder is dropped.
                            if (uiTempVal != 0xffff)
                            {
                                uiTempVal /= (ushort)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.eChannels_ID.eFanSpeedDuty].uiUnit; //duty in permils-> divide
                                DevReadBackData.uiFanSpeedDuty = uiTempVal.ToString();
                                if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iFAN1DUTY].sVal = uiTempVal.ToString();
                            }
                        break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eVmargin:
                        uiTempVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                        // Scaled by uiUnit for display and chart, while the log field gets the raw
                        // count, as with Vout.
                        dTemperature = ((double)uiTempVal / (double)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.eChannels_ID.eVmargin].uiUnit);
                        DevReadBackData.uiVmargin = dTemperature.ToString();
                        saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmargin].uiVal = dTemperature;

                        if (bEnableLogToFile == true) LogToFile.saFileLogValues[(int)LogFile_TXP3500_1048G.efi.iVMARGIN].sVal = uiTempVal.ToString();
                    break;
                    }
                  
                }
                else
                {
                    //************************
                    //EEPROM and other special values
                    //************************
                    bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 30; i++)
                    {
                        if (bChannel == Protocol_TXP3500_1048G.saChannels[i].bChannel_code) { bIndexer = Protocol_TXP3500_1048G.saChannels[i].bChannel_id; break; }
                    }
                    //event executer
                    ushort uiAddress = 0;
                    switch ((Protocol_TXP3500_1048G.eChannels_ID)bIndexer)
                    {
                        case Protocol_TXP3500_1048G.eChannels_ID.eReadEepromData:
                            // Read and save replies both append the returned bytes at the returned
                            // address; a null byte array adds nothing.
                            AddEepromData(SerialCom_TXP3500_1048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet, out uiAddress), uiAddress);
                            break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eSaveEepromData:
                            AddEepromData(SerialCom_TXP3500_1048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet, out uiAddress), uiAddress);
                            break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eCalibrationRead:
                            // The pointer comes from the reply itself, so each answer updates its
                            // own slot whatever the request order.
                            uiTempVal = SerialCom_TXP3500_1048G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet, out bCalibrPointer);
                            UpdateCalibrationData(uiTempVal, bCalibrPointer);
                            break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eReadDebugStatus:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TXP3500_1048G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bRet);
                            break;
                        case Protocol_TXP3500_1048G.eChannels_ID.eBldWrite:
                            // Bootloader replies are dropped when no bootloader is attached or
                            // while broadcast is on.
                            if (Bootloader != null)
                            {
                                if (bBroadCastEnabled == false)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;
                    }
                
                }

                // The tail advances after every frame, handled or unmatched, and wraps at 20.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Cyclic reading is stopped, and the read-back controls re-enabled, only if it was
        /// running. The serial flags are static members of SerialCom_TXP3500_1048G, so this turns
        /// communication off for every device that uses that class.
        /// </summary>
        public override void StopCommunication()
        {    
                if (bReadEndless == true)
                {
                    ReadDeviceDataStop();
                    ucDeviceTCP.ReadBackEnable();
                }
                SerialCom_TXP3500_1048G.EnableSerialCom(false);
                SerialCom_TXP3500_1048G.bReadThreadEnable = false;
                SerialCom_TXP3500_1048G.bWriteThreadEnable = false;
            

        }

        /// <summary>
        /// Same serial shutdown as StopCommunication, without touching the read timer. A failure
        /// while closing the log is swallowed, so Close always finishes.
        /// </summary>
        public override void Close()
        {
            

                SerialCom_TXP3500_1048G.EnableSerialCom(false);
                SerialCom_TXP3500_1048G.bReadThreadEnable = false;
                SerialCom_TXP3500_1048G.bWriteThreadEnable = false;
                try
                {
                    if (bEnableLogToFile == true) LogToFile.CloseFile();
                }
                catch
                {
                }
            
        }

        /// <summary>
        /// Serial communication is enabled before the base class's own handling runs.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TXP3500_1048G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        

        /// <summary>
        /// Rebuilds both interval boxes. The monitor box gets entry 0 and the debug box entry 1.
        /// The remaining entries, from index 2, depend on baud rate: above 200000 all of 500 to
        /// 5000; above 100000 those from 500 on, which is the same set; above 1000 only 2000 and
        /// 5000; otherwise none. Only the monitor box's selection is set back to its first item.
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort index = 0;

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();
            
            
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[index++]);
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[index++]);


            if (COMport.BaudRate > 200000)
            {
                for (int i = index; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = index; i < sReadIntervals.Length; i++)
                {
                    // These loops start past the one-shot entry, the only entry Convert.ToUInt16
                    // cannot parse.
                    if (System.Convert.ToUInt16(sReadIntervals[i]) < 500)
                        continue;
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = index; i < sReadIntervals.Length; i++)
                {
               if (System.Convert.ToUInt16(sReadIntervals[i]) < 2000)
                    continue;

                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();

        }
    }
}
