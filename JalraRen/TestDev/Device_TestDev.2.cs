/*
 * Runs one TestDev power supply over the static SerialCom_TestDev calls. UI actions and two
 * dispatcher timers send requests. Replies come back as events that AddRxedEvent queues and
 * ExecuteRxedMessages decodes one at a time into DevReadBackData, the monitor value table, the log
 * columns, the EEPROM table and the calibration array. tmrRead repeats ReadAllData, which first
 * refreshes the three charts and the log row from values already stored and only then queues a
 * read for each channel, so each cycle shows answers from earlier cycles. Control toggles flip a
 * local flag, pack every flag into one control word, write it, pause 100 ms and ask for it back.
 * The receive queue is a 20-slot ring whose head only AddRxedEvent moves and whose tail only
 * ExecuteRxedMessages moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;//17022017_0010 added
using System.Collections.ObjectModel; //14062017_0013 added

//150112_0002---------------------------------------
using System.Windows;                   // For use dispacher threading
using System.Windows.Data;              //161115_0088 Added for data grid
using System.Threading;                 // For wait
using System.IO;                        //05022015_001 added to write log to file
using System.Windows.Threading;//25022016_003 added

namespace JalraRen.TestDev
{
    /// <summary>
    /// Each instance owns its own UI control, two timers, receive queue, chart series and readback
    /// tables. The serial link is reached only through static SerialCom_TestDev members, so
    /// enabling or disabling it affects every device that uses the same class.
    /// </summary>
    public class Device_TestDev : Device_Template
    {


        //Device Constants and Variables ------------------------------------------------
        public const byte
            DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// Sizes the static saTxMessageBuf below.
        /// </summary>
        public const byte
            DEV_TX_BUF_SIZE = 20;
        public const UInt16
            DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16
            DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// ReadEeprom walks the 256-byte EEPROM in 256 / 32 = 8 pages, asking for 32 / 2 = 16 per
        /// request at byte offsets 0, 32, 64 … 224.
        /// </summary>
        public const UInt16
            DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        public const bool 
            GUI_FOR_CUSTOMER = true;
        public const bool 
            GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Passed as the customer-only argument to every EEPROM read, write and clear request; in
        /// WriteEeprom a true value here overrides the caller's own flag.
        /// </summary>
        private bool _bCustomerOnly = false;

        /// <summary>
        /// EnableLog replaces this object and sets it to null on disable. The other readers in this
        /// class check bEnableLogToFile before touching it.
        /// </summary>
        public LogFile_TestDev LogToFile = new LogFile_TestDev();
        /// <summary>
        /// Used only by ImportEepromTable and ExportEepromTable, which set sFilePath before each
        /// open.
        /// </summary>
        public EepromFile_TestDev EepromFile = new EepromFile_TestDev();

        /// <summary>
        /// Cleared by ReadDeviceDataStop; tmrRead_Tick copies it into tmrRead.IsEnabled, so
        /// clearing it stops cyclic reading at the next tick.
        /// </summary>
        bool _bReadEndless = false;
        bool _bLockThread = true;
        UInt16 _uiReadInterval = 0;
        /// <summary>
        /// These flags mirror the device's control settings locally. The Set… toggles flip one of
        /// them before CreateControlWord packs them all, and UpdateStatusWord overwrites standby,
        /// inhibit and 2-phase from every status word reply.
        /// </summary>
        bool _bStandByEn = false;
        bool _bInhibitEn = false;
        bool _b2PhaseEn = false;
        /// <summary>
        /// CreateControlWord packs this request flag, not b2PhaseEn. b2PhaseEn is later set from
        /// bit 7 of the status word, so the two can differ until a status reply arrives.
        /// </summary>
        bool _b2PhaseEnRequest = false;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call flips it to false and sends the
        /// output-disabled request.
        /// </summary>
        bool _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// True only while ClearErrors runs, so the one SetOutputVoltage call it makes carries the
        /// clear-errors flag; every other voltage request sends false.
        /// </summary>
        bool _bClearErrorsAllConnectedPS = false;
        bool _bOVPEn = false;
        bool _bDisableFan = false;
        public bool _bEnableLogToFile = false;


        /// <summary>
        /// When true, debug data replies are decoded but not forwarded to Bootloader.
        /// </summary>
        bool _bBroadCastEnabled = false;

        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }

        public UInt16 uiReadInterval
        {
            get { return _uiReadInterval; }
            // Stores milliseconds and splits them into seconds and milliseconds for the timer. For
            // example, 1500 gives TimeSpan(0,0,0,1,500), and 0 gives a zero interval. UpdateChart
            // and SetSeriesLength also read this value, so changing it rescales the chart time
            // step.
            set
            {
                _uiReadInterval = value;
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

        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// Returns the live array, not a copy. UpdateReadInterval treats its first entry as a label
        /// and parses every later entry as milliseconds.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }

        /// <summary>
        /// May be null; ExecuteRxedMessages checks it before forwarding debug data replies.
        /// </summary>
        public Bootloader_TestDev Bootloader;
        public Thread RxMsgExecuteThread;
        /// <summary>
        /// Static, so one buffer is shared by every Device_TestDev instance.
        /// </summary>
        public static Protocol_TestDev.RxMessage[] saTxMessageBuf = new Protocol_TestDev.RxMessage[DEV_TX_BUF_SIZE];

        /// <summary>
        /// Tail and head index saDeviceRxMsgEventsBuf. Equal values mean the queue is empty. Head
        /// moves only in AddRxedEvent and tail only in ExecuteRxedMessages, and both wrap from
        /// DEV_RX_BUF_SIZE back to 0.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        //chart and monitor vars

        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12","Freq L23"};
        /// <summary>
        /// Drives cyclic reading through tmrRead_Tick. A DispatcherTimer ticks on the dispatcher of
        /// the thread that created it, so ReadAllData runs on that thread.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Drains the receive queue, one event per 10 ms tick, so at most about 100 replies per
        /// second are decoded this way.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();


        /// <summary>
        /// Kept in an array and always changed through saChartSeries[i].field, which alters the
        /// array element in place. Copying an element into a local variable would change only the
        /// copy, although series itself is a shared collection object either way.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;//read value index used for chart series
            /// <summary>
            /// Seconds since the series was last reset. Each UpdateChart call advances it by
            /// uiReadInterval / 1000, and ReadAllData passes it, truncated to ushort, as the x-axis
            /// extent.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Upper y-axis bound: the highest value seen, truncated to ushort, plus one.
            /// SetChartSeriesSource resets it to 0.
            /// </summary>
            public UInt16 uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength; 0 until that method runs.
            /// </summary>
            public UInt16 uiSeriesLength;//length for axis calculation;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// Three charts, indexed 0 to 2 here, while the public chart methods take 1-based chart
        /// numbers and subtract one.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
            {
                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),

                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),

                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            };

        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();


        /// <summary>
        /// Positions in saMonitorReadBackValues, which lists its entries in the same order.
        /// ExecuteRxedMessages writes those slots by literal number and LogDataToFile writes them
        /// as log columns 1 onward, so any reorder must change all three together.
        /// </summary>
        public enum eReadbackValueIdx
        {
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
            eTsec = 12,
            eFanSpeed = 13,
            eVmargin=14


        }

        /// <summary>
        /// uiVal is a double despite its prefix, and holds whatever ExecuteRxedMessages stores for
        /// that channel: a scaled value for Vout, Iout, Vref and Vmargin, and the raw or
        /// sign-converted reply for the others.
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
        /// Fifteen entries, one per eReadbackValueIdx member and in the same order; UpdateChart
        /// reads a value by the index a series holds.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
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


        //chart and monitor vars END ---------------------------------------------------


        public const bool
            SAVE_VOUT_TO_EEPROM = true;
        /// <summary>
        /// Passed as the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        public const bool
            NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Forwarded unchanged on every SetOutputVoltage request.
        /// </summary>
        public bool
            bEnable2ndCOM = false;
        /// <summary>
        /// Toggled by EnableCalibrationMode and forced false by DisableCalibrationMode.
        /// </summary>
        public bool
            bCalibrationModeEnabled = false;


        /// <summary>
        /// One queued reply. baData is the whole received frame; ExecuteRxedMessages reads the
        /// channel code from byte 6 and hands the frame to the SerialCom_TestDev decoders.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }


        /// <summary>
        /// Each instance has its own queue. bDevAddress is stored with each entry but is not
        /// checked when the entry is executed.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount,

        }


        /// <summary>
        /// Points to the same object as the base ucDevice, cast once so TestDev-specific members
        /// such as the chart and combo box calls need no casts later.
        /// </summary>
        private ucDevice_TestDev ucDeviceTCP;//derived from User Control but will be needed always so let's declare it already in the class
        
        //Using this constructor when we are opening device as window, has to be created in include.cs
        public Device_TestDev(ucDevice_TestDev ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();

            // A null control argument gets a default ucDevice_TestDev, so ucDeviceTCP is never
            // null after construction.
            ucDevice = ucDev ?? new ucDevice_TestDev();
            ucDeviceTCP = (ucDevice_TestDev)ucDevice;

        }
        
        //constructor for working with tab device content creation
        public Device_TestDev(string sDeviceName, Byte bDevId, Byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // Passes this device to the new control, so the control and device refer to each
            // other.
            ucDevice = new ucDevice_TestDev(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TestDev)ucDevice;


        }

        /// <summary>
        /// Runs from both constructors before the UI control exists. This is safe because the only
        /// timer left running, tmrExecuteRxedData, reaches ExecuteRxedMessages, which does not use
        /// the control.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;


            //create timer for execute messages with display and add it to RunningInstances list for using same Dispacher
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            // Start followed by IsEnabled = false leaves tmrRead stopped but with its handler
            // attached; ReadDeviceData later sets IsEnabled to true to begin cyclic reading.
            tmrRead.IsEnabled = false;


            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread that constructed this device.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;


            // Goes through the property setter, so tmrRead.Interval is rewritten to 1 s here.
            uiReadInterval = 1000;
            //init chart values;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Each series starts with one placeholder point at (-1, -1); SetChartSeriesSource
            // clears it when a chart source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }



        /****************************************
        // UI
        //***************************************/
        //20170420_2 added to support tabbed GUI
        public override void SelectTab(byte bIdx)
        {
            // Forwards to the control and records the index in the base class's bLastSelectedTab.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }


        public void SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {

            // Always sends output-enable true, together with the current clear-errors and
            // second-port flags.
            SerialCom_TestDev.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);


        }
        /// <summary>
        /// Flips the shared output-enable flag, sends it with a 0 V set point, then asks for the
        /// status word so standby, inhibit and 2-phase are refreshed from the device's reply.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TestDev.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeStatusWord), 0);
        }
        /// <summary>
        /// Returns the locally toggled flag, not a confirmed device state; the control word
        /// read-back only updates DevReadBackData.uiControlWord when its reply is decoded.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            bStandByEn = !bStandByEn;//
            uiControlWord = CreateControlWord(false);
            // The control word goes out high byte first. For example, standby on with 2-phase
            // request off gives 0x0009, sent as {0x00, 0x09}.
            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);


            // The 100 ms pause separates the write from the read-back request. When this runs on
            // the dispatcher thread, it also holds off both timers for that time.
            Thread.Sleep(100);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);


            return bStandByEn;
        }

        public bool SetInhibit()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            // Same write, pause and read-back sequence as SetStandBy, with the inhibit bit toggled
            // instead.
            bInhibitEn = !bInhibitEn;
            uiControlWord = CreateControlWord(false);
            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);


            Thread.Sleep(100);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);


            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            // Flips both the reported state and the request flag together; only the request goes
            // into the control word, and bit 7 of the next status word overwrites b2PhaseEn.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);

            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);

            Thread.Sleep(100);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);


            return b2PhaseEn;
        }

        public bool DisableFan()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            // Toggles the fan-disable bit (bit 5 of the control word) and uses the same write,
            // pause and read-back sequence.
            bDisableFan = !bDisableFan;
            uiControlWord = CreateControlWord(false);

            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);


            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);

            Thread.Sleep(100);

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);

            return bDisableFan;
        }

        /// <summary>
        /// Sends the current flags unchanged but with bit 15 set by CreateControlWord(true); it
        /// always returns true whatever the device answers.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            uiControlWord = CreateControlWord(true);

            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);


            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);

            Thread.Sleep(100);

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);

            return true;
        }

        public bool SetOVP()
        {
            byte[] baValue = new byte[2];
            UInt16 uiControlWord = 0;
            // Toggles bit 4 of the control word and follows the same sequence as the other
            // toggles.
            bOVPEn = !bOVPEn;
            uiControlWord = CreateControlWord(false);

            baValue[0] = (byte)((uiControlWord >> 8) & 0x00FF);
            baValue[1] = (byte)(uiControlWord & 0x00FF);

            SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), baValue, 1);

            Thread.Sleep(100);

            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), uiControlWord);


            return bOVPEn;
        }


        /// <summary>
        /// Packs the flags into bits: 0 standby, 1 inhibit, 2 2-phase request, 3 its inverse, 4
        /// OVP, 5 fan disabled, and 15 when bSave is set. For example, standby and OVP on with
        /// 2-phase off gives 1 + 8 + 16 = 0x0019, or 0x8019 when saving.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {

            UInt16 uiControlWord = 0;

            uiControlWord = Convert.ToUInt16(bStandByEn);
            uiControlWord = (ushort)(uiControlWord | (Convert.ToUInt16(bInhibitEn) << 1));
            uiControlWord = (ushort)(uiControlWord | (Convert.ToUInt16(b2PhaseEnRequest) << 2));
            // Bits 2 and 3 are always opposite, so exactly one of them is set in every word.
            uiControlWord = (ushort)(uiControlWord | (Convert.ToUInt16(!b2PhaseEnRequest) << 3));
            uiControlWord = (ushort)(uiControlWord | (Convert.ToUInt16(bOVPEn) << 4));
            uiControlWord = (ushort)(uiControlWord | (Convert.ToUInt16(bDisableFan) << 5));

            if (bSave)
            {
                uiControlWord = (ushort)(uiControlWord | 0x8000);
            }

            return uiControlWord;
        }

        public bool ClearErrors()
        {
            string sVref="";
            // Set before the voltage request and cleared after it, so only this one
            // SetOutputVoltage call carries the clear-errors flag.
            bClearErrorsAllConnectedPS = true;
            //must read out status word otherwise faults are not recognized in SetOutput function
            if (uiReadInterval == 0)
            {
                // Without cyclic reading nothing else refreshes Vref. ReadVout queues a request,
                // and ExecuteRxedMessages then decodes one queued event before the further 200 ms
                // pause.
                sVref = ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);

            }

            // Parses the Vref text stored by the last decoded Vref reply and resends it as the set
            // point along with the clear-errors flag.
            SetOutputVoltage(Convert.ToDouble(DevReadBackData.uiVref), false);

            bClearErrorsAllConnectedPS = false;
            return true;


        }

        public bool SetFanSpeed(ushort uiDuty)
        {
            // The duty is scaled by ten before sending; 55 becomes 550, sent as {0x02, 0x26}.
            // Being ushort arithmetic, values above 6553 wrap: 6554 becomes 65540 − 65536 = 4.
            uiDuty = (ushort)(uiDuty * 10);

        byte[] baValue = new byte[2];

        baValue[0] = (byte)((uiDuty >> 8) & 0x00FF);
        baValue[1] = (byte)(uiDuty & 0x00FF);
        // Written on the CalPS2 channel; the eeCalPS2 reply case divides by that channel's unit to
        // show the duty again.
        SerialCom_TestDev.TxMsg_WriteChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeCalPS2), baValue, 1);
            return true;
        }

        /// <summary>
        /// Stores the whole word and takes inhibit from bit 5, standby from bit 6 and 2-phase from
        /// bit 7; other bits are kept only in DevReadBackData. It always returns true.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;

            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x0001);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x0001);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x0001);
            return true;
        }


        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            // Needs at least 8 bytes. Each pair is read big-endian, so {0x12, 0x34, …} makes the
            // first word 0x1234.
            UInt16[] uiaStatusWords = new UInt16[4];
            for (int x1 = 0; x1 < 4; x1++)
            {
                uiaStatusWords[x1] = (UInt16)((baStatus[x1 * 2] << 8) + (baStatus[(x1 * 2) + 1]));
            }

            DevReadBackData.uiaDebugStatusWords = uiaStatusWords;
        }

        /// <summary>
        /// Appends one row per byte, numbering addresses upward from uiAddress in decimal. For
        /// example, address 32 with byte 0x41 gives "32", "41", "A", "65". Hex is not zero-padded,
        /// so 0x0A shows as "A". A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
                for (int x = 0; x < baStatus.Length; x++)
                {

                    EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = (uiAddress + x).ToString(),
                            sValHex = baStatus[x].ToString("X"),
                            sValAscii = Convert.ToChar(baStatus[x]).ToString(),
                            sValDec = baStatus[x].ToString(),
                        }

                        );


                }

        }

        /// <summary>
        /// Replaces a row by list position, so the address matches the row only when the table was
        /// filled from address 0 in order; an address at or beyond the current count is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] =
                        new EepromData()
                        {
                            sAddress = (bAddress).ToString(),
                            sValHex = bVal.ToString("X"),
                            sValAscii = Convert.ToChar(bVal).ToString(),
                            sValDec = bVal.ToString(),
                        };

            }

        }

        public bool ImportEepromTable(string sFileName)
        {

            // The table is cleared first, so every failure path leaves it empty.
            EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();

                // A file with more than 256 entries is rejected before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }

                // Each value is parsed as a byte. A non-number such as "abc" or an out-of-range
                // value such as "256" throws, and the catch empties the table and returns false.
                for (int x = 0; x < EepromFile.uiDataCount; x++)
                {
                    try
                    {
                        EepromData.EepromContent.Add(
                            new EepromData()
                            {
                                sAddress = EepromFile.saAddress[x],//as is
                                sValHex = Convert.ToByte(EepromFile.saValue[x]).ToString("X"),//should be the same in rows
                                sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[x])).ToString(),
                                sValDec = EepromFile.saValue[x],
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
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }


        }
        /// <summary>
        /// Writes the header, then one line per table row with the address, hex and decimal
        /// columns; the ASCII column is not written. Any exception during writing returns false.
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
                        EepromFile.saFileEepromLineValues[(int)ucDevice_TestDev.eEepromCol.eeColAddress].sVal = EepromData.EepromContent[x].sAddress;
                        EepromFile.saFileEepromLineValues[(int)ucDevice_TestDev.eEepromCol.eeColValHex].sVal = EepromData.EepromContent[x].sValHex;
                        EepromFile.saFileEepromLineValues[(int)ucDevice_TestDev.eEepromCol.eeColValDec].sVal = EepromData.EepromContent[x].sValDec;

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

        /// <summary>
        /// Pointers at or above eCalConstNotValid are ignored. Valid ones overwrite one element of
        /// the array held in DevReadBackData, which is then assigned back.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < (uint)ucDevice_TestDev.eCalibrationConstPointer.eCalConstNotValid)
            {
                UInt16[] uiCalibrationConstantsValues = DevReadBackData.uiaCalibrationConstantsValues;
                uiCalibrationConstantsValues[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiCalibrationConstantsValues;
            }
        }

        public bool ReadDeviceData()
        {
            // Returns false and sends nothing while the serial link is disabled.
            if (SerialCom_TestDev.bSerialComEnabled)
            {
                // Cyclic reading needs both bReadEndless and a nonzero interval; otherwise a
                // single pass is made.
                if (bReadEndless && (uiReadInterval > 0))
                {
                    tmrRead.IsEnabled = true;
                    // The log is opened in append mode, so repeated runs add rows to the same
                    // file.
                    if (bEnableLogToFile) LogToFile.OpenFile(true);//bAppendToFile = true
                    ChartLogInit();
                    // Runs one pass at once; tmrRead repeats it at uiReadInterval until
                    // bReadEndless is cleared.
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ReadAllData();

                    // In one-shot mode the log closes right after the requests are queued, and the
                    // row already written holds values decoded before this call.
                    if (bEnableLogToFile) LogToFile.CloseFile();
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
            // Setting the interval to 0 through the property also zeroes tmrRead.Interval, makes
            // ClearErrors read Vref itself, makes UpdateChart's time step 0 and stops
            // SetSeriesLength from recomputing lengths.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile) LogToFile.CloseFile();

        }


        void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer turns itself off on the first tick after bReadEndless is cleared, so no
            // extra pass runs.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless) ReadAllData();
        }

        public void ReadAllData()
        {
            // The time base is truncated for the axis: 12.5 s becomes 12.
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            


            // The chart and log are refreshed before the new requests go out, so they show values
            // from replies already decoded, not from this pass.
            UpdateChart();//updating chart data
            LogDataToFile();
            // Queues 22 read requests. The receive ring holds at most 19 unprocessed events, so if
            // replies arrive faster than the 10 ms ticks drain them, AddRxedEvent discards the
            // surplus.
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVinL12), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVinL23), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVinL31), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeFreqL12), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeFreqL23), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeFreqL31), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVout), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeIout), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eePout), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVref), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVint), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeErrorIndicator1), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeErrorIndicator2), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeTamb), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeTsec), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeWarningIndicator), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeControlWord), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeStatusWord), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeDebugStatusWord), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeFanSpeed), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeCalPS2), 0);
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVoutMargin), 0);
        }

        public string ReadVout()
        {

            // The reply is decoded only when a queued event is executed. If this runs on the
            // thread that owns tmrExecuteRxedData, no reply is processed during the 200 ms sleep,
            // and the string returned is the previously stored value.
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeVref), 0);
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 holds the timestamp and columns 1 to 15 hold the monitor values in
                // eReadbackValueIdx order.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int x = 0; x < saMonitorReadBackValues.Length; x++)
                    {
                        LogToFile.saLogFileData[x + 1] = saMonitorReadBackValues[x].uiVal.ToString();
                    }
                }
                catch
                {
                }
                LogToFile.WriteData();
            }
        }

        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                // Creates a new log object. Logging is switched on, and the header written, only
                // when ExistFile reports the path; otherwise the enable flag is left as it was.
                LogToFile = new LogFile_TestDev(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // Clears the flag before closing so the other log writers in this class stop using
                // the object, which is then set to null.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }




        public void ReadFWrevision()
        {
            // Enables the serial link itself and blanks the revision text; the eePartName reply
            // case fills sFWrev again when it is decoded.
            SerialCom_TestDev.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eePartName), 0);//fw rev


        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the local address; nothing is sent to the device.
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns fixed rating text; nothing is read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            string sDevInfo =
                         Environment.NewLine +
                         "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine +
                         Environment.NewLine +
                         "   Output Voltage (adjustable):        110Vdc " + Environment.NewLine +
                         "   Output Current :                    36A         " + Environment.NewLine +
                         "   Nominal Output Power:               4000W (110V/36A) " + Environment.NewLine +
                         Environment.NewLine +
                         "   Operational Temperature:            -20...55°C of ambient ";
            return sDevInfo;
        }


        //260512_0491 added
        public void ChangeStatusWordBit(byte bBit)
        {

            // Splits the bit number into word and bit position. For example, bit 21 becomes word
            // 21 / 16 = 1 in the high byte and bit 21 % 16 = 5 in the low byte, which sends
            // 0x0105.
            SerialCom_TestDev.TxMsg_WriteDebugStatusWord(bDevAddr,
                           (ushort)(((bBit / 16) << 8) + (bBit % 16)));


        }

        //310512_0492 added
        public void ReadEeprom()
        {

             byte[] yEepromData = new byte[0];
             // The table is cleared so that the eeEepromData reply cases, which append rows in
             // arrival order, rebuild it from address 0.
             EepromData.EepromContent.Clear();
             for (int x = 0; x < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; x++)
                {
                    // Each page request asks for half a page's length at byte offset x × 32. The
                    // 240 ms of sleeps per page make the full read block the calling thread for
                    // about 1.9 s.
                    SerialCom_TestDev.TxMsg_ReadEepromData(bDevAddr, (byte)(x * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2, bCustomerOnly);
                    Thread.Sleep(200);

                    Thread.Sleep(40);
                }
     }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baCalibrationData = new byte[16];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom LocalEeepromData = new Eeprom();
                LocalEeepromData.EepromContent = EepromData.EepromContent;
                // Sends the table in 16-byte blocks at offsets 0, 16 … 240. Count / 16 is integer
                // division, so a 256-row table gives 16 blocks and rows past the last full block
                // are not sent.
                for (int x = 0; x < LocalEeepromData.EepromContent.Count / 16; x++)
                {

                    for (int y = 0; y < baCalibrationData.Length; y++)//280512_0403
                    {

                        // Each row's decimal text is parsed as a byte; a value that does not parse
                        // throws out of this method.
                        baCalibrationData[y] = Convert.ToByte(LocalEeepromData.EepromContent[y + 16 * x].sValDec);
                    }
                    
                    // The instance-wide bCustomerOnly takes priority: when it is set, the caller's
                    // bDebugCustomerOnly is ignored.
                    if (bCustomerOnly)
                    {
                        SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (UInt16)(baCalibrationData.Length / 2), baCalibrationData, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (UInt16)(baCalibrationData.Length / 2), baCalibrationData, bDebugCustomerOnly);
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

        public void ClearEeprom()
        {
            byte[] baEepromData = new byte[16];
            // Every block is filled with 0xFF; 16 blocks of 16 bytes cover all 256 EEPROM bytes.
            // The local table is not changed.
            for (int x1 = 0; x1 < baEepromData.Length; x1++) baEepromData[x1] = 0xFF;

            for (int x = 0; x < 16; x++)
            {
                SerialCom_TestDev.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (UInt16)(baEepromData.Length / 2), baEepromData, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                Thread.Sleep(40);


            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx is 1-based, so 1 to 3 select the three charts and 0 indexes element −1 and
        /// throws. Clearing the points and resetting the time base and maximum restarts the chart
        /// from zero.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            // A negative source index keeps UpdateChart from adding points to this series.
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }




        public void UpdateChart()
        {
            // Each point advances the time base by one read interval in seconds: 500 ms gives 0.5.
            double dChartTimeStep = Convert.ToDouble(uiReadInterval) / 1000;

            // Forces a full garbage collection on every chart update, which is every read cycle.
            System.GC.Collect();

            // A series is updated only when enabled and given a source index; the value is read
            // from saMonitorReadBackValues at that index.
            if (saChartSeries[0].bSeriesEnabled && (saChartSeries[0].iSeriesSourceValIdx >= 0))//bRead active and series source selected
            {
                saChartSeries[0].uiChartTimeBase = saChartSeries[0].uiChartTimeBase + dChartTimeStep;

                // Adds one point at the advanced time base with the value last decoded for the
                // chosen source.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>
                    (saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                //in each cycle remove the first(oldest) experimental values if it is more than chart length
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {

                    // For this series the oldest point is dropped once the count reaches
                    // uiSeriesLength.
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The maximum only grows. A value of 230.7 above the old maximum is truncated
                    // to 230, then raised to 231.
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal);//update y axis max according to highest value in series
                    saChartSeries[0].uiMaxValue++;
                }


            }

            if (saChartSeries[1].bSeriesEnabled && (saChartSeries[1].iSeriesSourceValIdx >= 0))//bRead active and series source selected
            {
                // Same steps as the first series, except that the oldest point is dropped only
                // when the count exceeds uiSeriesLength.
                saChartSeries[1].uiChartTimeBase = saChartSeries[1].uiChartTimeBase + dChartTimeStep;

                saChartSeries[1].series.Add(new KeyValuePair<double, double>
                    (saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                //in each cycle remove the first(oldest) experimental values if it is more than chart length
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength) saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal);//update y axis max according to highest value in series
                    saChartSeries[1].uiMaxValue++;
                }


            }

            if (saChartSeries[2].bSeriesEnabled && (saChartSeries[2].iSeriesSourceValIdx >= 0))//bRead active and series source selected
            {
                // Same steps as the second series.
                saChartSeries[2].uiChartTimeBase = saChartSeries[2].uiChartTimeBase + dChartTimeStep;

                saChartSeries[2].series.Add(new KeyValuePair<double, double>
                    (saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                //in each cycle remove the first(oldest) experimental values if it is more than chart length
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength) saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal);//update y axis max according to highest value in series
                    saChartSeries[2].uiMaxValue++;
                }

            }
        }

        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                // Points needed to span the chart range plus ten percent. For a 60 s range at 500
                // ms: 60 × 1000 / 500 = 120, then 120 × 110 / 100 = 132. With a zero interval the
                // old length is kept.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(uiChartRange * 1000 / uiReadInterval * 110 / 100);

            }

            UInt16 uiSeriesLength = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;
            // The count is captured once, so the loop removes exactly count − length of the oldest
            // points: 150 points with a limit of 132 drop 18. When the difference is zero or
            // negative, nothing is removed.
            for (int x = 0; x < uiSeriesLength - saChartSeries[uiChartIdx - 1].uiSeriesLength; x++) saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        public void ReadCalibrationConsts()
        {
        }
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Writes the constant, then queues a read-back so the reply updates the calibration
            // array through UpdateCalibrationData.
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TestDev.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Writes only; no read-back is requested.
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstToEeprom()
        {
            // Sends the save pointer with data 0; no read-back is requested.
            SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)ucDevice_TestDev.eCalibrationConstPointer.eCalConstSaveToEeprom, 0);
        }
        public bool EnableCalibrationMode()
        {

            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            // The flag is toggled first, and the value written at the measurement pointer follows
            // the new state. Each branch then asks for the debug status word.
            if (bCalibrationModeEnabled)
            {
                SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)ucDevice_TestDev.eCalibrationConstPointer.eCalConstTempCalMeasurment, 0xAA55);
                SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeDebugStatusWord), 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_TestDev.TxMsg_WriteCalibrationData(bDevAddr, (byte)ucDevice_TestDev.eCalibrationConstPointer.eCalConstTempCalMeasurment, 0x0000);
                SerialCom_TestDev.TxMsg_ReadChnannelVal(bDevAddr, (byte)(Protocol_TestDev.eChannels.eeDebugStatusWord), 0);
            }

            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {

            // Clears only the local flag; nothing is sent to the device.
            bCalibrationModeEnabled = false;

            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // Requests one constant per array slot, using the slot number as the pointer, so the
            // array length sets how many requests go out.
            for (int x = 0; x < DevReadBackData.uiaCalibrationConstantsValues.Length; x++)
            {
                SerialCom_TestDev.TxMsg_ReadCalibrationData(bDevAddr, (byte)x, 0);
            }
        }

        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // A twentieth waiting event is dropped, so head never moves onto tail.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // The slot is filled before head advances, because ExecuteRxedMessages treats every
            // slot between tail and head as ready. The entry holds the same array object the
            // caller passed.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            // Wraps from 20 back to 0.
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;


        }

        void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // When bRxMsgExecuteThreadEnable is false, the timer stops itself and needs Start
            // again to resume.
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
        /// Stops both timers; ExecuteRxedMessages can still be called directly, as ClearErrors
        /// does.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }


        /// <summary>
        /// Decodes at most one queued event per call, the oldest, and then advances tail; an empty
        /// queue does nothing.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bChannelCode = 0;
            byte bChannelID = 0;
            UInt16 uiReadData = 0;
            Int16 iReadData = 0;
            double dReadData = 0;
            byte bDataLenght;
            byte bCalibrPointer;


            //execute one received message
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {


                // Byte 6 holds the channel code, so every frame must be at least 7 bytes long.
                // Codes below 0xE6 go to the single-value channels here; all others go to the
                // EEPROM, calibration and debug branch below.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)//without channel (type of message)
                {
                    bChannelCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];

                    // Maps the channel code to a channel id by scanning
                    // Protocol_TestDev.saChannels. With no match, bChannelID keeps its starting
                    // value of 0.
                    for (int x = 0; x < (byte)Protocol_TestDev.eChannels.eeChannelListLenth; x++)
                    {
                        if (bChannelCode == Protocol_TestDev.saChannels[x].bChannel_code)
                        {
                            bChannelID = Protocol_TestDev.saChannels[x].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannelID)
                    {
                        case (byte)Protocol_TestDev.eChannels.eeVinL12:
                            uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                            // Input voltages and frequencies are stored raw, both as monitor
                            // values and as text.
                            saMonitorReadBackValues[0].uiVal = uiReadData;
                            DevReadBackData.uiVinL1 = uiReadData.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVinL1].sVal = uiReadData.ToString();
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeVinL23:
                            uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                            saMonitorReadBackValues[1].uiVal = uiReadData;
                            DevReadBackData.uiVinL2 = uiReadData.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVinL2].sVal = uiReadData.ToString();
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeVinL31:
                            uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                            saMonitorReadBackValues[2].uiVal = uiReadData;
                            DevReadBackData.uiVinL3 = uiReadData.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVinL3].sVal = uiReadData.ToString();
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeFreqL12:
                            uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                            saMonitorReadBackValues[3].uiVal = uiReadData;
                            DevReadBackData.uiFreqL1 = uiReadData.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeFreqL1].sVal = uiReadData.ToString();
                            break;
                    case (byte)Protocol_TestDev.eChannels.eeFreqL23:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        saMonitorReadBackValues[4].uiVal = uiReadData;
                        DevReadBackData.uiFreqL2 = uiReadData.ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeFreqL2].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeFreqL31:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        saMonitorReadBackValues[5].uiVal = uiReadData;
                        DevReadBackData.uiFreqL3 = uiReadData.ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeFreqL3].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeVout:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        // Scaled by the channel's unit; with a unit of 100, raw 11000 becomes 110.
                        // The log column keeps the raw number, while the monitor and display get
                        // the scaled one.
                        dReadData = (double)uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeVout].uiUnit;
                        saMonitorReadBackValues[7].uiVal = dReadData;
                        DevReadBackData.uiVout = (dReadData).ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVout].sVal = (uiReadData).ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeIout:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        dReadData = (double)((double)uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeIout].uiUnit);
                        saMonitorReadBackValues[8].uiVal = dReadData;
                        DevReadBackData.uiIout = ((double)dReadData).ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeIout].sVal = ((double)dReadData).ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeVint:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        dReadData = (double)uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeVint].uiUnit;
                        saMonitorReadBackValues[10].uiVal = uiReadData;
                        DevReadBackData.uiVint = ((double)dReadData).ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVint].sVal = ((uiReadData)).ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eePout:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        saMonitorReadBackValues[9].uiVal = uiReadData;
                        DevReadBackData.uiPout = ((double)uiReadData).ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eePout].sVal = ((double)uiReadData).ToString();
                        break;
                        case (byte)Protocol_TestDev.eChannels.eeTamb:
                        // Temperatures are reinterpreted as signed 16-bit, so raw 0xFFF6 becomes
                        // −10.
                        iReadData = (Int16)SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        saMonitorReadBackValues[6].uiVal = iReadData;
                        DevReadBackData.uiTamb = iReadData.ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeTamb].sVal = iReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeTsec:
                        iReadData = (Int16)SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        saMonitorReadBackValues[12].uiVal = iReadData;
                        DevReadBackData.uiTsec = iReadData.ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeTsec].sVal = iReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeVref:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        // A reply of 0xFFFF is ignored and the previous Vref stays in place, which
                        // ClearErrors later resends.
                        if (uiReadData != 0xFFFF)
                        {
                            dReadData = ((double)uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeVref].uiUnit);
                            saMonitorReadBackValues[11].uiVal = dReadData;
                            DevReadBackData.uiVref = dReadData.ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVref].sVal = dReadData.ToString();
                        }
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeStatusWord:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiStatusWord = uiReadData;
                        UInt16 Status = uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeStatusWord].sVal = uiReadData.ToString();
                        // The status word is stored and then split into the standby, inhibit and
                        // 2-phase flags.
                        UpdateStatusWord(Status);
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeControlWord:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiControlWord = (UInt16)uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeControlWord].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeErrorIndicator1:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiErrorIndicator1 = uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeErrorIndicator1].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeErrorIndicator2:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiErrorIndicator2 = uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeErrorIndicator2].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeWarningIndicator:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiWarningIndicator = uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeWarningIndicator].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eePartName:
                        // The firmware revision text comes from RxMsg_SendFwValue; the value
                        // computed here from bytes 6 and 7 is not used afterward.
                        uiReadData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0x00FF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                        DevReadBackData.sFWrev = SerialCom_TestDev.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeFanSpeed:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        DevReadBackData.uiFanSpeedRpm = (uiReadData).ToString();
                        saMonitorReadBackValues[13].uiVal = uiReadData;
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeFanSpeedRpm].sVal = uiReadData.ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeCalPS2:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        // A reply of 0xFFFF is ignored. Other replies are divided by the channel
                        // unit with integer division, so any fraction is dropped.
                        if (uiReadData != 0xFFFF)
                        {
                            uiReadData = (UInt16)(uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeCalPS2].uiUnit);
                            DevReadBackData.uiFanSpeedDuty = (uiReadData).ToString();
                            if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeFanSpeed].sVal = uiReadData.ToString();
                        }
                        break;
                        case (byte)Protocol_TestDev.eChannels.eeVoutMargin:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        dReadData = (double)uiReadData / Protocol_TestDev.saChannels[(byte)Protocol_TestDev.eChannels.eeVoutMargin].uiUnit;
                        saMonitorReadBackValues[14].uiVal = dReadData;
                        DevReadBackData.uiVmargin = (dReadData).ToString();
                        if (bEnableLogToFile) LogToFile.saFileLogValues[(byte)ucDevice_TestDev.eLogFileHeadre.eeVoutMargin].sVal = (uiReadData).ToString();
                        break;
                    case (byte)Protocol_TestDev.eChannels.eeAddress:
                        uiReadData = SerialCom_TestDev.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);
                        // A reply equal to the current address keeps it; any other value sets
                        // bDevAddr to 0.
                        if (bDevAddr == (byte)uiReadData) bDevAddr = (byte)uiReadData;
                        else bDevAddr = 0;
                        break;
                    default:
                            break;
                    }
                }
                else
                {

                    // Same channel-code lookup as above, this time for the non-value channels.
                    bChannelCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int x = 0; x < (byte)Protocol_TestDev.eChannels.eeChannelListLenth; x++)
                    {
                        if (bChannelCode == Protocol_TestDev.saChannels[x].bChannel_code)
                        {
                            bChannelID = Protocol_TestDev.saChannels[x].bChannel_id;
                            break;
                        }
                    }
                    switch (bChannelID)
                    {
                        case (byte)Protocol_TestDev.eChannels.eeEepromData1:
                            // Both EEPROM data channels append decoded bytes at the address the
                            // decoder returns; rows land in the order replies arrive.
                            AddEepromData(SerialCom_TestDev.RxMsg_ReadEepromData(
                                                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght, out uiReadData), uiReadData);
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeEepromData2:
                            AddEepromData(SerialCom_TestDev.RxMsg_ReadEepromData(
                                                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght, out uiReadData), uiReadData);
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeDebugCalibrationData:
                            // The decoder returns the value and its pointer; UpdateCalibrationData
                            // stores it only for valid pointers.
                            uiReadData = SerialCom_TestDev.RxMsg_ReadCalibrationData(
                                    saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght, out bCalibrPointer);
                            UpdateCalibrationData(uiReadData, bCalibrPointer);
                            break;
                        case (byte)Protocol_TestDev.eChannels.eeDebugStatusWord:
                            // The debug status words are replaced by the array the decoder
                            // returns.
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TestDev.RxMsg_ReadDebugStatusWordValue(
                                        saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDataLenght);



                            break;

                        case (byte)Protocol_TestDev.eChannels.eeDebugData:
                            // Bootloader replies are forwarded only when a bootloader is attached
                            // and broadcast is off; otherwise the frame is dropped.
                            if (Bootloader != null)
                            {
                                if (!bBroadCastEnabled)
                                {
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                                else
                                {

                                }
                                
                            }
                            
                            break;
                       
                        default:
                            break;

                    }
                }





                // Tail advances after every decoded event, including unknown channels, so one bad
                // frame cannot block the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }



        }

        public override void DoEvents() //sometimes muste be executed as short variant to prevent program stopping in cyclic read loop
        {
            ucDeviceTCP.DoEvents();
        }



        public override void StopCommunication()
        {
            // An active cyclic read is stopped first and the control is told reading has ended,
            // before the shared serial link and its read and write thread flags are turned off.
            if (bReadEndless)//this may be too complicated process for fw design because it stops comunication of all slaves but if there is not it will be valid master command
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();//indicate stopped reading
            }


            SerialCom_TestDev.EnableSerialCom(false);
            SerialCom_TestDev.bReadThreadEnable = false;
            SerialCom_TestDev.bWriteThreadEnable = false;


        }

        /// <summary>
        /// Turns off the shared serial link and its thread flags, then closes the log; any error
        /// from closing is ignored.
        /// </summary>
        public override void Close()
        {
            SerialCom_TestDev.EnableSerialCom(false);
            SerialCom_TestDev.bReadThreadEnable = false;
            SerialCom_TestDev.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile) LogToFile.CloseFile();
            }
            catch
            { }
        }

        public override void EnableCommunication()
        {
            // The serial link is enabled before the base class's own enabling runs.
            SerialCom_TestDev.EnableSerialCom(true);
            base.EnableCommunication();
        }
        public override void UpdateReadInterval()
        {
            // Rebuilds both interval lists to suit the port's baud rate, since slower links get
            // only longer intervals.
            UInt16 uiReadIntervalIndex = 0;
            //set read interval according to available items
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;

            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();

            // The first entry goes only to the monitor list and the second only to the debug list.
            // The loops below start at the third entry, so every value they parse is numeric.
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiReadIntervalIndex++]);
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiReadIntervalIndex++]);

            // Above 200000 baud every interval is offered. Above 100000 only 500 ms and longer are
            // offered, so 115200 gets 500, 1000, 2000 and 5000. Above 1000 only 2000 and 5000 are
            // offered. At 1000 baud or less, no further intervals are added.
            if (COMport.BaudRate > 200000)
            {
                for (int x = uiReadIntervalIndex; x < sReadIntervals.Length; x++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
                }

            }
            else if (COMport.BaudRate > 100000)
            {
                for (int x = uiReadIntervalIndex; x < sReadIntervals.Length; x++)
                {
                    if ((Convert.ToUInt16(sReadIntervals[x])) >= Convert.ToUInt16(500))
                    {

                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int x = uiReadIntervalIndex; x < sReadIntervals.Length; x++)
                {
                    if ((Convert.ToUInt16(sReadIntervals[x])) >= Convert.ToUInt16(2000))
                    {

                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
                    }
                }
            }
            // Only the monitor list gets a selection back; the debug list is left unselected
            // before the base class runs.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();

        }

    }

}
