/*
 * Models one power supply on a serial bus for the host GUI. User actions become request frames
 * sent through the static SerialCom_TXP4000_1060G transport. Reply frames queued by AddRxedEvent
 * are decoded by ExecuteRxedMessages into DevReadBackData, saMonitorReadBackValues, the log
 * columns, the EEPROM table and the calibration constants. Two dispatcher timers drive the flow:
 * tmrExecuteRxedData handles at most one queued reply per 10 ms tick, and tmrRead, while endless
 * reading is on, calls ReadAllData, which charts and logs the values already received before it
 * sends the next round of requests. Control toggles flip local flags, pack them into a control
 * word, write it and read it back, and status-word replies later overwrite those flags from device
 * bits. Several methods pace their frames with Thread.Sleep, which blocks the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using JalraRen;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// One instance exists per bus address. All instances share the static SerialCom_TXP4000_1060G
    /// members and the static saTxMessageBuf, while each keeps its own reply ring, timers and
    /// readback state.
    /// </summary>
    public class Device_TXP4000_1060G : Device_Template
    {
        #region MemberVariables

        public const Boolean GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Also used as the modulus when AddRxedEvent and ExecuteRxedMessages wrap the head and
        /// tail indices, so changing it resizes the ring and moves the wrap point together.
        /// </summary>
        public const byte  DEV_RX_BUF_SIZE = 20;
        public const byte  DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ImportEepromTable rejects any file with more entries than this.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// ReadEeprom steps its request offsets by this page length, giving offsets 0, 32, 64 up to
        /// 224 over its eight requests.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
                
        /// <summary>
        /// Set from outside this class. While it is null, ExecuteRxedMessages drops bootloader
        /// replies.
        /// </summary>
        public Bootloader_TXP4000_1060G Bootloader;

        // devices that support multi-view will use these attributes to communicate using the serial port in a continuous thread
        // sub-class implementation here
        public Thread RxMsgExecuteThread;

        /// <summary>
        /// Passed as the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// When true, WriteEeprom ignores its bDebugCustomerOnly argument and sends true instead.
        /// ReadEeprom and ClearEeprom pass this value straight through.
        /// </summary>
        private bool _bCustomerOnly = false;

        // Read back
        public LogFile_TXP4000_1060G     LogToFile = new LogFile_TXP4000_1060G();
        /// <summary>
        /// Reused by both import and export; each call overwrites sFilePath before it opens the
        /// file.
        /// </summary>
        public EepromFile_TXP4000_1060G  EepromFile = new EepromFile_TXP4000_1060G();

        // settings
        private bool _bReadEndless                  = false;
        private bool _bLockThread                   = true;        
        /// <summary>
        /// A value of 0 means no periodic reading. In that case ClearErrors requests Vref itself
        /// before it resends it.
        /// </summary>
        private UInt16 _uiReadInterval              = 0;
        private bool _bStandByEn                    = false;
        private bool _bInhibitEn                    = false;
        private bool _b2PhaseEn                     = false;
        /// <summary>
        /// Kept apart from _b2PhaseEn because CreateControlWord encodes the request, while
        /// UpdateStatusWord overwrites _b2PhaseEn from status bit 7. The two can therefore differ
        /// until the device reports back.
        /// </summary>
        private bool _b2PhaseEnRequest              = false;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call sends false.
        /// </summary>
        private bool _bOutputEnAllConnectedPS       = true;
        /// <summary>
        /// Raised only inside ClearErrors, so that the single SetOutputVoltage frame it sends
        /// carries the clear-errors argument. It is lowered right after that frame.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS    = false;
        private bool _bOVPEn                        = false;
        private bool _bDisableFan                   = false;
        public bool _bEnableLogToFile               = false;
        /// <summary>
        /// While true, ExecuteRxedMessages does not forward bootloader replies to Bootloader.
        /// </summary>
        private bool _bBroadCastEnabled             = false;

        // array of incoming messages from serial port
        public static Protocol_TXP4000_1060G.RxMessage[] saTxMessageBuf = new Protocol_TXP4000_1060G.RxMessage[DEV_TX_BUF_SIZE];

        /// <summary>
        /// Ring indices: AddRxedEvent writes at the head and ExecuteRxedMessages reads at the tail.
        /// When both are equal the ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Slots are reused in place. Each add overwrites the address, the ID and the data
        /// reference of the head slot.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Index 0, "once", is not a number; the other entries are milliseconds. UpdateReadInterval
        /// takes indices 0 and 1 before its loops and only parses entries from index 2 on.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// Both timers tick on the dispatcher of the thread that constructed this object. A
        /// Thread.Sleep on that thread therefore also delays their ticks.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new DispatcherTimer();
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Forwarded unchanged in every TxMsg_SetOutputVoltage call made by this class.
        /// </summary>
        public bool bEnable2ndCOM = false;

        /// <summary>
        /// Slots 0 to 2 serve chart numbers 1 to 3. SetChartSeriesSource and SetSeriesLength
        /// subtract 1 from the chart number, so chart number 0 would index -1 and throw.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3]
        {
            new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false)
        };


        /// <summary>
        /// A value type. Every change goes through saChartSeries[i].field, which writes into the
        /// array element; copying an element into a local would change only the copy.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// X position in seconds of the newest point. UpdateChart adds the read interval on
            /// each call, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Upper axis bound handed to the chart. It only grows in UpdateChart and returns to 0
            /// in SetChartSeriesSource.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Stays 0 until SetSeriesLength computes it from the chart range and the read
            /// interval.
            /// </summary>
            public ushort uiSeriesLength;

            /// <summary>
            /// The axis maximum and the series length always start at 0 here, whatever the caller
            /// passes.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// One queued reply. AddRxedEvent fills it and ExecuteRxedMessages consumes it at the tail.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            /// <summary>
            /// Whole reply frame. Byte 6 holds the channel code that ExecuteRxedMessages dispatches
            /// on, so frames need at least seven bytes.
            /// </summary>
            public byte[] baData;
        }

        /// <summary>
        /// Stored as bEventID, but ExecuteRxedMessages chooses its handler from frame byte 6, not
        /// from this ID.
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

            // enumerating number of different events
            eEvtRxMsgEventCount,
        }

        //log data
        public struct MonitorReadBackValue
        {
            public string sValName;
            /// <summary>
            /// Holds the scaled value for Vout, Iout and Vmargin and the raw value for the others.
            /// UpdateChart plots it and LogDataToFile logs it.
            /// </summary>
            public double uiVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                this.sValName = _sValName;
                this.uiVal = _uiVal;
                this.uiChartIdx = _uiChartIdx;
                this.bShowInChart = _bShowInChart;
            }
        }

        //log data
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
                                                                  {
                                                                    new MonitorReadBackValue("Vin L12", 0, 0, false ),   // eVinL12 = 0,
                                                                    new MonitorReadBackValue("Vin L23", 0, 0, false ),   // eVinL23 = 1,          
                                                                    new MonitorReadBackValue("Vin L31", 0, 0, false ),   // eVinL31 = 2,          
                                                                    new MonitorReadBackValue("Freq L12", 0, 0, false ),   // eFreqL12 = 3,          
                                                                    new MonitorReadBackValue("Freq L23", 0, 0, false ),   // eFreqL23 = 4,          
                                                                    new MonitorReadBackValue("Freq L31", 0, 0, false ),   // eFreqL31 = 5,          
                                                                    new MonitorReadBackValue("Tamb", 0, 0, false ),   // eTamb = 6,          
                                                                    new MonitorReadBackValue("Vout", 0, 0, false ),   // eVout = 7,          
                                                                    new MonitorReadBackValue("Iout", 0, 0, false ),   // eIout = 8,          
                                                                    new MonitorReadBackValue("Pout", 0, 0, false ),   // ePout = 9,          
                                                                    new MonitorReadBackValue("Vint", 0, 0, false ),   // eVint = 10,          
                                                                    new MonitorReadBackValue("Vref", 0, 0, false ),   // eVref = 11,          
                                                                    new MonitorReadBackValue("Tsec", 0, 0, false ),   // eTsec = 12,          
                                                                    new MonitorReadBackValue("FanSpeed", 0 ,0, false ),   // eFanSpeed = 13,          
                                                                    new MonitorReadBackValue("Vmargin", 0 ,0, false ),   // eVmargin = 14,                                                                              
                                                                  };

        // Filled structure with read back data
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Rows for the EEPROM view. UpdateEepromData treats the list position as the address, and
        /// WriteEeprom sends rows in list order, so the list is expected to run contiguously from
        /// address 0.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Local mirror only. EnableCalibrationMode toggles it, and DisableCalibrationMode clears
        /// it without sending anything.
        /// </summary>
        public bool bCalibrationModeEnabled = false;


        /// <summary>
        /// The position of each member must match the order of saMonitorReadBackValues, because
        /// ExecuteRxedMessages and UpdateChart index that array with these values cast to byte.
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



        public bool bReadEndless                    { get { return _bReadEndless; } set { _bReadEndless = value; } }
        /// <summary>
        /// Setting this also retunes tmrRead, so a new interval applies to the next tick without
        /// restarting reading.
        /// </summary>
        public UInt16 uiReadInterval
        {
            get { return _uiReadInterval; }

            set
            {
                _uiReadInterval = value;
                // The five-argument TimeSpan takes days, hours, minutes, seconds and milliseconds.
                // For example, 2500 becomes 2 s plus 500 ms, and 0 gives a zero interval.
                tmrRead.Interval = new TimeSpan(0, 0, 0, uiReadInterval / 1000, uiReadInterval % 1000);
            }
        }
        public bool bLockThread                     { get { return _bLockThread; } set { _bLockThread = value; } }
        public bool bStandByEn                      { get { return _bStandByEn; } set { _bStandByEn = value; } }
        public bool bInhibitEn                      { get { return _bInhibitEn; } set { _bInhibitEn = value; } }
        public bool b2PhaseEn                       { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }
        public bool b2PhaseEnRequest                { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }
        public bool bOVPEn                          { get { return _bOVPEn; } set { _bOVPEn = value; } }
        public bool bDisableFan                     { get { return _bDisableFan; } set { _bDisableFan = value; } }        
        public bool bOutputEnAllConnectedPS         { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
        public bool bClearErrorsAllConnectedPS      { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }
        public bool bEnableLogToFile                { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }
        public bool bCustomerOnly                   { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }
        public bool bBroadCastEnabled               { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }
        public string[] GetReadIntervals            { get { return sReadIntervals; } }
        public string[] GetChartReadValues          { get { return sChartReadValues; } }

        

        #endregion





        /// <summary>
        /// Adopts an existing control when one is given. Otherwise it falls back to a control built
        /// with the parameterless constructor, which receives no reference to this device.
        /// </summary>
        public Device_TXP4000_1060G(ucDevice_TXP4000_1060G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            // Runs before ucDevice is set. This works because DeviceInitialize touches only the
            // timers and the chart series, not the control.
            DeviceInitialize();

            ucDevice = ucDev ?? new ucDevice_TXP4000_1060G();
            // The cast keeps a typed reference, so later calls reach control members such as the
            // read-interval combo boxes and the chart-axis updates without casting again.
            ucDeviceTCP = (ucDevice_TXP4000_1060G)ucDevice;
        }


        /// <summary>
        /// Constructor for the device class. Initializes its GUI objects.
        /// </summary>
        /// <param name="sDeviceName">Name of the device</param>
        /// <param name="bDevId">Unique identifier of the device specified by the GUI</param>
        /// <param name="bDeviceAddress">Address on bus (not a unique/device ID)</param>
        public Device_TXP4000_1060G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            // Perform custom operations upon initialization
            DeviceInitialize();

            // The control gets this instance, its name, its ID and its address, and is created
            // after DeviceInitialize has started the timers.
            ucDevice = new ucDevice_TXP4000_1060G(this, sDeviceName, bDevId, bDeviceAddress);

            ucDeviceTCP = (ucDevice_TXP4000_1060G)ucDevice;
        }
        /// <summary>
        /// Typed view of ucDevice, set by both constructors. Every UI call in this class goes
        /// through it.
        /// </summary>
        ucDevice_TXP4000_1060G ucDeviceTCP;




        /// <summary>
        /// Function to initialize device-specific variables
        /// </summary>
        public void DeviceInitialize()
        {
            // Flags read by the base class. The first one lets this device take part in the
            // continuous multi-view reading, and the second keeps tmrExecuteRxedData_Tick
            // processing replies.
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start sets IsEnabled to true and the next line sets it back to false. The net result
            // is a stopped timer with its handler attached, which ReadDeviceData later enables.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // Handles at most one reply per tick, so a full 19-event backlog needs about 190 ms to
            // clear.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the OS priority of the dispatcher thread that owns the timer, which is the
            // constructing thread and not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;


            //init
            uiReadInterval = 1000;
            // Time bases start at 0, and each series gets a placeholder point at (-1, -1) until
            // SetChartSeriesSource clears it.
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>( -1, -1));
            saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>( -1, -1));
            saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>( -1, -1));
        }


        /// <summary>
        /// Method to select a TabControl object (at the underlying technology layer; eg. WPF).
        /// Can be overridden for technology-specific changes.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
                        // call child form's WPF internals to set the selected tab
            ucDeviceTCP.SelectTab(bIdx);
            // Remembered in the base-class field so the selection can be restored later without
            // asking the control.
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            // Delegates to the control, which holds the actual tab state.
            return ucDeviceTCP.GetSelectedTab();
        }





        public bool SetOutputVoltage(UInt16 uiVoltage, Boolean bSaveToEeprom)
        {
            // Values outside 10000 to 60000 return false before any frame is sent; 9999 and 0 are
            // both rejected. The read-back value in Vref is what ClearErrors feeds in here.
            if ((uiVoltage < 10000) || (uiVoltage > 60000))
                return false;

            // The third argument is fixed to true here, while SetStandByAllConnectedPS and Read
            // pass other flags in the same position. bClearErrorsAllConnectedPS is true only
            // during ClearErrors.
            SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
            return true;
        }




        public void SetStandByAllConnectedPS()
        {
            // Flipped before sending, so the frame carries the new state.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            // Calls the transport directly with voltage 0, so the range check in SetOutputVoltage
            // does not apply.
            SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            // Requests the status word, whose reply goes through UpdateStatusWord and refreshes
            // the local standby, inhibit and two-phase flags.
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eStatusWord, 0);

        }


        /// <summary>
        /// Enable/Disable power supply
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            // Toggles the local flag first so CreateControlWord encodes the new state. The return
            // value is this local flag, not a device confirmation.
            bStandByEn = !bStandByEn;
            uiControlWord = CreateControlWord(false);

            // Big-endian split with the high byte first. A control word of 0x0019 becomes {0x00,
            // 0x19}.
            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            // Blocks the calling thread for 100 ms between the write and the read-back. If that is
            // the dispatcher thread, no timer tick runs and no reply is processed during the wait.
            Thread.Sleep(100);
            // The control-word reply later lands in DevReadBackData.uiControlWord through
            // ExecuteRxedMessages.
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return bStandByEn;
        }


        /// <summary>
        /// Same write-then-read sequence as SetStandBy, driven by the inhibit flag in bit 1.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            bInhibitEn = !bInhibitEn;
            uiControlWord = CreateControlWord(false);

            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return bInhibitEn;
        }



        public bool Set2Phase()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            // Both flags flip together. Only the request flag reaches the control word, while
            // b2PhaseEn is later overwritten by status bit 7.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);

            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return b2PhaseEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy, with the fan-disable flag in bit 5.
        /// </summary>
        public bool DisableFan()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            bDisableFan = !bDisableFan;
            uiControlWord = CreateControlWord(false);

            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return bDisableFan;
        }








        /// <summary>
        /// Sends the current flags unchanged, with bit 15 set through CreateControlWord(true). No
        /// local flag is toggled.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            // With only standby set and no two-phase request, this gives 0x0009 | 0x8000 = 0x8009.
            uiControlWord = CreateControlWord(true);

            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);
            
            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return true;
        }

        /// <summary>
        /// Same sequence as SetStandBy, with the OVP flag in bit 4.
        /// </summary>
        public bool SetOVP()
        {
            byte[] baVal = new byte[2];
            UInt16 uiControlWord = 0;

            bOVPEn = !bOVPEn;
            uiControlWord = CreateControlWord(false);

            baVal[0] = (byte)(uiControlWord >> 8);
            baVal[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, baVal, 1);
            Thread.Sleep(100);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, uiControlWord);
            return bOVPEn;
        }




        /// <summary>
        /// Bit 0 is standby, bit 1 inhibit, bit 4 OVP, bit 5 fan disable and bit 15 save. Bits 2
        /// and 3 always carry the two-phase request and its complement, so exactly one of them is
        /// set. For example, standby and OVP on with no request gives 0x0001 | 0x0008 | 0x0010 =
        /// 0x0019.
        /// </summary>
        private UInt16 CreateControlWord(Boolean bSave)
        {
            UInt16 uiControlWord = 0;
            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1); 
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2); 
            // The complement makes the single-phase choice explicit, so even an all-false state
            // produces a nonzero word (0x0008).
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3); 
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4); 
            uiControlWord |= (UInt16)(Convert.ToUInt16(bDisableFan) << 5); 
            if (bSave)
                uiControlWord |= 0x8000;

            return uiControlWord;
        }


        public bool ClearErrors()
        {
            string sVref = "";
            // Raised so the SetOutputVoltage frame below carries the clear-errors argument. The
            // target voltage is the current Vref, so the setpoint itself is not changed.
            bClearErrorsAllConnectedPS = true;

            //read Vref for not read mode
            if (uiReadInterval == 0)
            {
                // Without periodic reading, Vref may be stale, so it is requested here. ReadVout
                // already waits 200 ms before returning.
                sVref = ReadVout();
                // Processes only the oldest queued reply, which is the Vref reply only if nothing
                // else was waiting.
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }

            // uiVref is a string, so this parse throws on an empty or non-numeric value. A parsed
            // value outside 10000 to 60000 makes SetOutputVoltage send nothing.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            // Lowered right after the single send so later voltage frames do not carry the
            // clear-errors argument.
            bClearErrorsAllConnectedPS = false;
            return true;
        }


        public bool SetFanSpeed(UInt16 uiDuty)
        {
            // Scales the duty by 10 before sending. For example, 55 becomes 550 and is sent as
            // {0x02, 0x26}. The ushort arithmetic wraps for inputs above 6553.
            uiDuty *= 10;
            byte[] baVal = new byte[2];
            baVal[0] = (byte)(uiDuty >> 8);
            baVal[1] = (byte)(uiDuty & 0xff);
            // The readback of this channel divides by its unit in ExecuteRxedMessages, which turns
            // the scaled value back into a duty.
            SerialCom_TXP4000_1060G.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedDutyControl, baVal, 1);
                        
            return true;
        }


        /// <summary>
        /// Status bit 5 is inhibit, bit 6 standby and bit 7 two-phase; these differ from the
        /// control-word bit positions. For example, 0x0060 sets inhibit and standby and clears
        /// two-phase.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;

            // Overwrites the flags that the toggle methods flipped locally, so the next toggle
            // starts from the device-reported state.
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);
           
            return true;
        }


        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiDebugStatusWords = new UInt16[4];
            // Needs at least 8 bytes. Each pair is read big-endian, so {0x12, 0x34, ...} gives
            // 0x1234 as word 0.
            for (int i = 0; i < 4; i++)
                uiDebugStatusWords[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);

            DevReadBackData.uiaDebugStatusWords = uiDebugStatusWords;
        }









        /// <summary>
        /// Updates eeprom data array. New set of records shall be Added to array 
        /// </summary>
        /// <param name="uiAddress"> Eeporom data address</param>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            // A null array adds nothing. Otherwise each byte becomes one row with the address
            // uiAddress + i.
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    // Hex has no padding and ASCII is the char with the byte's code. At uiAddress
                    // 32 the bytes {0x41, 0x05} give rows (32, "41", "A", "65") and (33, "5", a
                    // control character, "5").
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


        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // Replaces a row only if one already exists at that position. The position is taken as
            // the address, so the table must be filled contiguously from address 0.
            if(bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[(int)bAddress] = new EepromData()
                {
                    sAddress = (bAddress).ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
        }




        public bool ImportEepromTable(string sFileName)
        {
            // Cleared first, so every failure path below leaves an empty table.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false) == true)
            {
                EepromFile.ReadData();

                // Checked after the whole file is read, so a 257-entry file is read completely and
                // then rejected.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    EepromFile.CloseFile();
                    return false;
                }

                for(int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                
                        // sAddress is copied as text without checking. The value must parse as a
                        // byte from 0 to 255, from which the hex and ASCII columns are rebuilt.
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
                        // One bad value, such as "256" or "abc", discards every row imported so
                        // far.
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
                { 
                    // An open failure also clears the table and closes the file handle.
                    EepromData.EepromContent.Clear();
                    EepromFile.CloseFile();
                    return false;
                }

            }
        }

        public bool ExportEepromTable(string sFileName)
        {

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true) == true)
            {
                try
                {
                    // The header is written before the rows, one WriteData call per table row in
                    // list order.
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        // Only the address, hex and decimal columns are filled in per line; the
                        // ASCII text is not exported.
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TXP4000_1060G.eveeprom_value.ADDRESS].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TXP4000_1060G.eveeprom_value.HEX_VALUE].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TXP4000_1060G.eveeprom_value.DECIMAL_VALUE].sVal = EepromData.EepromContent[i].sValDec;
                        EepromFile.WriteData();
                    }
                    EepromFile.CloseFile();
                    return true;
                }
                catch
                {
                    // Any exception while writing returns false.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Pointers 19 and above are ignored, and the array must have at least 19 elements for
            // pointer 18.
            if(bCalibrPointer < 19)
            {
                UInt16[] uiArr = DevReadBackData.uiaCalibrationConstantsValues;
                // Changes the element in the array read from DevReadBackData and then assigns that
                // array back to the same member.
                uiArr[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiArr;
            }
        }



        public bool ReadDeviceData()
        {
            // Nothing is sent while the shared serial transport is disabled.
            if (SerialCom_TXP4000_1060G.bSerialComEnabled == false)
                return false;

            // Endless mode needs a nonzero interval. An interval of 0 with bReadEndless set still
            // takes the single-read branch.
            if (bReadEndless == true && uiReadInterval > 0)
            {
                // Enabling the timer starts the periodic ticks. The first tick comes one interval
                // later, so ReadAllData is called once right away.
                tmrRead.IsEnabled = true;
                if (bEnableLogToFile == true)
                    LogToFile.OpenFile(true);

                ChartLogInit();
                ReadAllData();
            }
            else
            {
                if (bEnableLogToFile == true)
                    LogToFile.OpenFile(true);

                // ReadAllData logs the values stored before it sends its requests, so a single
                // read logs the previous results and closes the file before the new replies
                // arrive.
                ReadAllData();

                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            return true;
        }


        public void ReadDeviceDataStop()
        {
            // Going through the property also sets tmrRead to a zero interval. The next tick sees
            // bReadEndless false and disables the timer.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
                LogToFile.CloseFile();
        }


        /// <summary>
        /// Works in two phases: it redraws the chart axes and the series and logs the current
        /// values, then it sends 22 read requests. Charts and logs therefore show the answers to
        /// the previous round.
        /// </summary>
        public void ReadAllData()
        {
            // Update Chart axis
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            // Must run before the requests so that each tick records the data already decoded, not
            // half-updated values.
            UpdateChart();
            LogDataToFile();// log data if logging is enabled
        


            // Sent back to back without waiting. The ring holds at most 19 pending events, so any
            // replies beyond that which arrive before the 10 ms handler drains them are dropped.
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L1, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L2, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L3, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L1, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L2, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L3, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vdc, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Iout, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Pout, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eReferenceVoltage, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vint, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eErrorIndicator1, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eErrorIndicator2, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eSC_Tamb, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eSC_Tsec, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eWarningIndicator, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eStatusWord, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDebugStatusWords, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedRpm, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedDutyControl, 0);
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eMarginVout, 0);
        }



        /// <summary>
        /// Returns whatever uiVref holds after the wait. That string changes only when
        /// ExecuteRxedMessages handles the Vref reply, so it may still be the earlier value.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eReferenceVoltage, 0);
            // Blocks the caller for 200 ms. On the dispatcher thread this also holds back the
            // timer that would process the reply.
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }





        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the timestamp, and columns 1 to 15 follow the order of
                // saMonitorReadBackValues.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    // Exceptions while filling, for example when the log array is shorter, are
                    // swallowed, and the line is still written with what was filled.
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch
                {
                }
                // Reached whenever logging is enabled, even after a swallowed exception.
                LogToFile.WriteData();
            }
        }


        /// <summary>
        /// Create log and enable logging 
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                // Each enable creates a new log object, which replaces any earlier one.
                this.LogToFile = new LogFile_TXP4000_1060G(path, extension);

                // Logging turns on only if ExistFile reports the path. Otherwise the new object is
                // kept but bEnableLogToFile stays unchanged.
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // The flag is cleared before the close, so methods that check the flag skip the
                // log after the reference is set to null.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                // Disabling requires a non-null LogToFile, so two disables in a row without an
                // enable between them throw on CloseFile.
                this.LogToFile = null;
            }

        }


        public void ReadFWrevision()
        {
            SerialCom_TXP4000_1060G.EnableSerialCom(true);
            // Blanked so the view stays empty until the firmware reply is decoded into sFWrev.
            DevReadBackData.sFWrev = "";
            SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFirmwareVersion, 0);
        }




        /// <summary>
        /// Changes only the address used for later frames; nothing is sent to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }


        /// <summary>
        /// Fixed text that does not depend on any readback.
        /// </summary>
        public string GetDeviceInfo()
        {
            string sDeviceInfo =
                        Environment.NewLine + 
                        "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine  +
                        Environment.NewLine +
                        "   Output Voltage (adjustable):        10 - 60Vdc " + Environment.NewLine  +
                        "   Output Current :                    67A         " + Environment.NewLine  +
                        "   Nominal Output Power:               4000W (60V/67A) " + Environment.NewLine  +
                        Environment.NewLine +
                        "   Operational Temperature:            -20...55°C of ambient "
                        ;
            return sDeviceInfo;
        }



        public void ChangeStatusWordBit(byte bBit)
        {
            // Packs a flat bit number into two bytes, with bBit / 16 in the high byte and bBit %
            // 16 in the low byte. For example, bit 37 is sent as 0x0205.
            SerialCom_TXP4000_1060G.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)((UInt16)((bBit / 16) << 8) + bBit % 16));  

        }




        public void ReadEeprom()
        {
            byte[] baReadEepromData = new byte[0];

            // Cleared first, because replies are appended by AddEepromData in arrival order with
            // the address taken from each reply.
            EepromData.EepromContent.Clear();

            for (int i = 0; i < 8; i++ )
            {
                // Eight requests at offsets 0, 32 up to 224, each with a length argument of 16.
                SerialCom_TXP4000_1060G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)16, bCustomerOnly);
                // Two sleeps add up to 240 ms per request, so the loop blocks the caller for about
                // 1.9 s.
                Thread.Sleep(200);
                Thread.Sleep(40);
            }

        }


        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baWriteEepromData = new byte[16];
            
            // An empty table returns false without sending.
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom eeprom = new Eeprom();
                eeprom.EepromContent = this.EepromData.EepromContent;
                
                // Only full 16-row chunks are sent. A 256-row table gives 16 chunks at offsets 0
                // to 240, while a 40-row table gives two chunks and leaves its last 8 rows unsent.
                for (int i = 0; i < eeprom.EepromContent.Count / 16; i++)
                {
                    for (int k = 0; k < baWriteEepromData.Length; k++)
                    {
                        // The list position, not sAddress, decides the target offset. A decimal
                        // value that does not parse as a byte throws partway, after earlier chunks
                        // were already sent.
                        baWriteEepromData[k] = Convert.ToByte(eeprom.EepromContent[k + 16 * i].sValDec); 
                    }
                    // bCustomerOnly overrides the caller's flag only when it is true.
                    if (bCustomerOnly)
                    {
                        // The count argument is Length / 2, which is 8 for the 16-byte chunk.
                        SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)(baWriteEepromData.Length / 2), baWriteEepromData, bCustomerOnly);
                    }
                    else
                    { 
                        SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)(baWriteEepromData.Length / 2), baWriteEepromData, bDebugCustomerOnly);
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
            byte[] baWriteEepromData = new byte[16];
            for (int i = 0; i < baWriteEepromData.Length; i++)
                baWriteEepromData[i] = 0xFF;


            // Sixteen chunks of sixteen 0xFF bytes at offsets 0 to 240 cover 256 bytes, with 80 ms
            // between frames.
            for (int i = 0; i < 16; i++)
            {
                SerialCom_TXP4000_1060G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (UInt16)(baWriteEepromData.Length / 2), baWriteEepromData, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }

        }


        public void ChartLogInit()
        {
 
        }


        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx counts from 1. The series is reset: the time base and the axis maximum go
            // to 0, and the points, including the placeholder, are removed.
            saChartSeries[(uiChartIdx - 1)].uiChartTimeBase = 0;
            saChartSeries[(uiChartIdx - 1)].series.Clear();
            saChartSeries[(uiChartIdx - 1)].bSeriesEnabled = bSeriesEnabled;
            // A negative index makes UpdateChart skip this series. Otherwise it indexes
            // saMonitorReadBackValues, so it must follow eReadbackValueIdx.
            saChartSeries[(uiChartIdx - 1)].iSeriesSourceValIdx = iReadbackValueIdx; // Registers the value to the respective chart
            saChartSeries[(uiChartIdx - 1)].uiMaxValue = 0;
        }


        public void UpdateChart()
        {

            // Interval in seconds: 500 ms gives 0.5, so the fourth point after a reset sits at x =
            // 2.0. With uiReadInterval 0, every point gets the same x.
            double uiReadIntervalInMs = this.uiReadInterval / 1000.0;

            System.GC.Collect();

            // A series is drawn only when it is enabled and has a source index of 0 or more.
            if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += uiReadIntervalInMs;
                // Appends the latest stored value, which is the reply to the previous round of
                // requests.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));

                // Removes at most one oldest point per call. Series 0 trims once Count reaches
                // uiSeriesLength, so for a length of at least 1 it settles at uiSeriesLength - 1
                // points.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    saChartSeries[0].series.RemoveAt(0);

                // The maximum rises to the value plus 1, truncated. A reading of 48.3 over a
                // maximum of 0 gives 49, and it never falls here.
                if (this.saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    this.saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }


            if (saChartSeries[1].bSeriesEnabled == true && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += uiReadIntervalInMs;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));

                // Series 1 and 2 trim only when Count exceeds uiSeriesLength, so they settle at
                // uiSeriesLength points.
                if(saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);

                if (this.saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    this.saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }


            if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += uiReadIntervalInMs;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);

                if (this.saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    this.saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
           }
        }



        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if(uiReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uint)(uiChartRange * 1000) / uiReadInterval * 110 / 100);

            ushort uiSeriesCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;

            // The difference is computed as int, so a series shorter than the length gives a
            // negative bound and nothing is removed. Count is captured once before the loop.
            for (int i = 0; i < (uiSeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }



        public void ReadCalibrationConsts()
        {
        }


        /// <summary>
        /// The pointer is cast to byte, so values above 255 wrap. The write is followed by a read
        /// of the same pointer so the view shows what the device now holds.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TXP4000_1060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);

        }


        /// <summary>
        /// Writes without reading back, so the view keeps its old value until a later calibration
        /// read.
        /// </summary>
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }


        public void WriteCalibrationConstToEeprom()
        {
            // Uses the pointer slot 0xFF with a zero value instead of a constant index. No
            // read-back follows.
            SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)0xFF, 0);
        }



        public bool EnableCalibrationMode()
        {
            // Flipped before sending, so the frame matches the new state and the return value
            // reports it.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled == true)
            {
                // Entering sends 0xAA55 on pointer 0xFE and leaving sends 0x0000 on the same
                // pointer. Both are followed by a debug-status request, so the view can show the
                // resulting state.
                SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)0xFE, (UInt16)0xAA55);
                SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDebugStatusWords, 0);
            }
            else
                if (bCalibrationModeEnabled == false)
                {
                    SerialCom_TXP4000_1060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)0xFE, (UInt16)0x0000);
                    SerialCom_TXP4000_1060G.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDebugStatusWords, 0);

                }
            return bCalibrationModeEnabled;
        }



        /// <summary>
        /// Changes only the local flag, without telling the device.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                // One request per element, using the element index as the pointer. Replies with
                // pointers of 19 and above are discarded by UpdateCalibrationData.
                SerialCom_TXP4000_1060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }

        }

        #region Threads



        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer follows bReadEndless, so clearing that flag stops reading at the next tick
            // rather than right away.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless == true)
                ReadAllData();

            
        }





        /// <summary>
        /// Sends the setpoint once, 200 when 1024 is given and 1024 otherwise.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            UInt32 ui = 1;

            // The countdown starts at 1, so the body runs once.
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;
                // The third argument comes from bStandByEn, and no range check applies, so 200 is
                // sent as it is.
                SerialCom_TXP4000_1060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);

            } while (--ui > 0) ;
        }



 

        #endregion

        /// <summary>
        /// Writes at the head and advances it with wrap at DEV_RX_BUF_SIZE (20). At most 19
        /// events wait; a twentieth is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // The full test leaves one slot empty. With tail 5 and head 4, or tail 0 and head 19,
            // the new event is dropped without notice.
            if ((bDeviceRxMsgEventsBufHead + 1) % Device_TXP4000_1060G.DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // The event buffer, head and tail are per instance.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // Stores the caller's array reference, so later changes the caller makes to that array
            // show up when the event is decoded.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            // Advanced only after the slot is written, so the tail never reaches a half-filled
            // slot.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == Device_TXP4000_1060G.DEV_RX_BUF_SIZE )
                bDeviceRxMsgEventsBufHead = 0;
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once the flag is false, the timer stops, and nothing in this handler starts it
            // again.
            if (bRxMsgExecuteThreadEnable == true)
            { 
                ExecuteRxedMessages();
            }
            else
                tmrExecuteRxedData.Stop();
        }

          
        public void StopExecuteRxedMessage()
        {
            // Stops both timers. Later replies stay queued or are dropped when the ring fills, and
            // ReadDeviceData re-enables only tmrRead.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most the single oldest event per call and advances the tail by one. The timer
        /// tick and ClearErrors are its callers here.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bChannelId = 0;
            byte bChannelCode = 0;
            byte bLoopCount;
            UInt16 uiVal = 0;
            short iVal = 0;
            Double dVal = 0;



                if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
                {
                    // Channel codes below 230 are value channels decoded to numbers. Codes of 230
                    // and above go to the EEPROM, calibration, debug and bootloader branch further
                    // down.
                    if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                    {
                        bChannelCode = (byte)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        // Maps the code to a channel ID over the first 30 entries of saChannels.
                        // If none matches, bChannelId keeps its initial 0 and the switch runs with
                        // ID 0.
                        for (bLoopCount = 0; bLoopCount < 30; bLoopCount++)
                        {
                            if (bChannelCode == Protocol_TXP4000_1060G.saChannels[bLoopCount].bChannel_code)
                            {
                                bChannelId = Protocol_TXP4000_1060G.saChannels[bLoopCount].bChannel_id;
                                break;
                            }
                        }

                        switch (bChannelId)
                        {
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L1:
                                // Value channels fill up to three places: the monitor array that
                                // charts and LogDataToFile use, the DevReadBackData text for the
                                // view, and the log column when logging is on.
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVinL12].uiVal = uiVal;
                                DevReadBackData.uiVinL1 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVinL12].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L2:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVinL23].uiVal = uiVal;
                                DevReadBackData.uiVinL2 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVinL23].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Vin_L3:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVinL31].uiVal = uiVal;
                                DevReadBackData.uiVinL3 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVinL31].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L1:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eFreqL12].uiVal = uiVal;
                                DevReadBackData.uiFreqL1 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eFreqL12].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L2:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eFreqL23].uiVal = uiVal;
                                DevReadBackData.uiFreqL2 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eFreqL23].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eAC_Freq_L3:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eFreqL31].uiVal = uiVal;
                                DevReadBackData.uiFreqL3 = uiVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eFreqL31].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vdc:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                // Scaled by the channel's unit. With a unit of 100, a raw 4800
                                // becomes 48 in the monitor array and the view, while the log
                                // column gets the raw 4800.
                                dVal = (double)uiVal / Protocol_TXP4000_1060G.saChannels[(byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vdc].uiUnit;
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVout].uiVal = dVal;
                                DevReadBackData.uiVout = dVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVout].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Iout:
                                // Iout is scaled in all three places, including the log column.
                                dVal = ((double)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount) / (double)Protocol_TXP4000_1060G.saChannels[(byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Iout].uiUnit);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eIout].uiVal = dVal;
                                DevReadBackData.uiIout = ((double)dVal).ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eIout].sVal = dVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Pout:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.ePout].uiVal = uiVal;
                                DevReadBackData.uiPout = ((double)uiVal).ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.ePout].sVal = ((double)uiVal).ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vint:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                dVal = (double)uiVal / Protocol_TXP4000_1060G.saChannels[(byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDC_Vint].uiUnit;
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVint].uiVal = uiVal;
                                DevReadBackData.uiVint = dVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVint].sVal = ((double)uiVal).ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eSC_Tamb:
                                // The cast to short makes the temperatures signed, so a raw 0xFFF6
                                // becomes -10.
                                iVal = (short)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eTamb].uiVal = iVal;
                                DevReadBackData.uiTamb = iVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eTamb].sVal = iVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eSC_Tsec:
                                iVal = (short)SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eTsec].uiVal = iVal;
                                DevReadBackData.uiTsec = iVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eTsec].sVal = iVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eReferenceVoltage:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                // A value of 0xFFFF is ignored, so the last good Vref stays in
                                // place for ClearErrors.
                                if (uiVal != 0xFFFF)
                                {
                                    saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVref].uiVal = uiVal;
                                    DevReadBackData.uiVref = uiVal.ToString();
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVref].sVal = uiVal.ToString();
                                }
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eErrorIndicator1:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiErrorIndicator1 = (ushort)uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eErrorInd1].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eErrorIndicator2:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiErrorIndicator2 = (ushort)uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eErrorInd2].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eWarningIndicator:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiWarningIndicator = (ushort)uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eWarningInd].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eControlWord:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiControlWord = (UInt16)uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eControlWord].sVal = uiVal.ToString();
                                break;
                            // Stored and then passed to UpdateStatusWord, which re-stores it and
                            // refreshes the local standby, inhibit and two-phase flags.
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eStatusWord:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiStatusWord = uiVal;
                                UInt16 ui = (UInt16)uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eStatusWord].sVal = uiVal.ToString();
                                UpdateStatusWord(ui);
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFirmwareVersion:
                                uiVal = (UInt16)((UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                // The firmware text comes from its own decoder, not from the
                                // numeric value.
                                DevReadBackData.sFWrev = SerialCom_TXP4000_1060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);  
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eMarginCfg:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                // Keeps bDevAddr when it equals the low byte of the value and
                                // otherwise sets it to 0x00, so later frames from this object go
                                // to address 0.
                                if (bDevAddr == (byte)uiVal)
                                    bDevAddr = (byte)uiVal;
                                else
                                    bDevAddr = 0x00;
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedRpm:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                DevReadBackData.uiFanSpeedRpm = ((double)uiVal).ToString();
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eFanSpeed].uiVal = uiVal;
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eFanSpeedRpm].sVal = uiVal.ToString();
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedDutyControl:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                // A value of 0xFFFF leaves the shown duty unchanged. Otherwise the
                                // value is divided by the unit with integer division, so a raw 555
                                // over a unit of 10 gives 55.
                                if(uiVal != 0xFFFF)
                                {
                                    uiVal /= Protocol_TXP4000_1060G.saChannels[(byte)SerialCom_TXP4000_1060G.eReadbackChannels.eFanSpeedDutyControl].uiUnit;
                                    DevReadBackData.uiFanSpeedDuty = uiVal.ToString();
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eFanSpeedDuty].sVal = uiVal.ToString();
                                }
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eMarginVout:
                                uiVal = SerialCom_TXP4000_1060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLoopCount);
                                // Same pattern as Vout: the scaled value goes to the monitor array
                                // and the view, and the raw value goes to the log column.
                                dVal = (double)uiVal / Protocol_TXP4000_1060G.saChannels[(byte)SerialCom_TXP4000_1060G.eReadbackChannels.eMarginVout].uiUnit;
                                saMonitorReadBackValues[(byte)Device_TXP4000_1060G.eReadbackValueIdx.eVmargin].uiVal = dVal;
                                DevReadBackData.uiVmargin = dVal.ToString();
                                if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(byte)LogFile_TXP4000_1060G.eLogValues.eVmargin].sVal = ((double)uiVal).ToString();
                                break;
                                 
                        }
                    }
                    else
                    {

                        // Same code-to-ID lookup as above, for the channel codes of 230 and above.
                        bChannelCode = (byte)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        for (bLoopCount = 0; bLoopCount < 30; bLoopCount++)
                        {
                            if (bChannelCode == Protocol_TXP4000_1060G.saChannels[bLoopCount].bChannel_code)
                            {
                                bChannelId = Protocol_TXP4000_1060G.saChannels[bLoopCount].bChannel_id;
                                break;
                            }
                        }

                        byte bCbl;
                        UInt16 uiDebugAddress;
                        switch (bChannelId)
                        {
                            // Both EEPROM reply channels append their bytes at the address carried
                            // in the reply itself.
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eEepromRead1:
                                AddEepromData(SerialCom_TXP4000_1060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCbl, out uiDebugAddress), uiDebugAddress);
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eEepromRead2:
                                AddEepromData(SerialCom_TXP4000_1060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCbl, out uiDebugAddress), uiDebugAddress);
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDebugAndCalibrationData:
                                byte bCalibrPointer;
                                UInt16 uiCalibrVal;
                                // Values flow through UpdateCalibrationData, which ignores
                                // pointers of 19 and above.
                                uiCalibrVal = SerialCom_TXP4000_1060G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCbl, out bCalibrPointer);
                                UpdateCalibrationData(uiCalibrVal, bCalibrPointer);
                                break;
                            case (byte)SerialCom_TXP4000_1060G.eReadbackChannels.eDebugStatusWords:
                                DevReadBackData.uiaDebugStatusWords = SerialCom_TXP4000_1060G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bCbl);
                                break;
                            // Forwarded only when a bootloader is attached and broadcast is off.
                            // Otherwise the reply is consumed and discarded.
                            case (byte)Protocol_TXP4000_1060G.eChannels.eBldProtocol:
                                if (Bootloader != null)
                                {
                                    if (bBroadCastEnabled != true)
                                    {
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    }
                                }
                                break;
                        }
                    }
                    // Reached only when decoding returns normally. An exception leaves the tail in
                    // place, so the same event is decoded again on the next tick.
                    bDeviceRxMsgEventsBufTail++;
                    if (bDeviceRxMsgEventsBufTail == Device_TXP4000_1060G.DEV_RX_BUF_SIZE)
                        bDeviceRxMsgEventsBufTail = 0;
                }
        }



        /// <summary>
        /// Lets the device user control process pending events.
        /// </summary>
        public override void DoEvents()
        {
            // Delegates so that pending UI work is handled by the control's own dispatcher
            // handling.
            ucDeviceTCP.DoEvents();
        }



        #region Overriden Methods



        public override void StopCommunication()
        {
            // Endless reading is stopped first and the control's read-back controls are
            // re-enabled, before the transport goes down.
            if (bReadEndless == true)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

            // These members are static, so this also stops communication for every other device
            // object that shares the transport.
            SerialCom_TXP4000_1060G.EnableSerialCom(false);
            SerialCom_TXP4000_1060G.bReadThreadEnable = false;
            SerialCom_TXP4000_1060G.bWriteThreadEnable = false;
        }


        /// <summary>
        /// Stops the shared transport like StopCommunication but leaves the timers running. Errors
        /// from closing the log are swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_TXP4000_1060G.EnableSerialCom(false);
            SerialCom_TXP4000_1060G.bReadThreadEnable = false;
            SerialCom_TXP4000_1060G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            catch
            { }
        }


        public override void EnableCommunication()
        {
            // The shared transport is enabled before the base class runs its own enabling steps.
            SerialCom_TXP4000_1060G.EnableSerialCom(true);

            base.EnableCommunication();

        }


        public override void UpdateReadInterval()
        {
            // Post-incremented twice below, so the Monitor box gets "once", the Debug box gets
            // "250", and the loops start at index 2.
            ushort usLoopCount = 0;
            // Selection is cleared before the items are removed, and both lists are rebuilt from
            // scratch for the current baud rate.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;     //To prevent The bug of mising element containing error: Selectio0
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;     //To prevent The bug of mising element containing error: Selectio0
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();  // In Case we have multiple USB connections
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();  // In Case we have multiple USB connections
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[usLoopCount++]);     // Always support for slow speed
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[usLoopCount++]);     // Always support for slow speed
            
            // Above 200000 baud, both boxes get 500, 1000, 2000 and 5000. Because every entry from
            // index 2 is at least 500, the branch above 100000 adds the same list.
            if (COMport.BaudRate > 200000)
            {
                for (int i = usLoopCount; i < this.sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else
                if (COMport.BaudRate > 100000)
                {
                    for (int i = usLoopCount; i < this.sReadIntervals.Length; i++)
                    {
                        if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                        {
                            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                           
                        }
                            
                    }
                }
                else
                    if (COMport.BaudRate > 1000)
                    {
                        // Between 1001 and 100000 baud only 2000 and 5000 are added. At 1000 baud
                        // or less, each box keeps its single first entry.
                        for (int i = usLoopCount; i < this.sReadIntervals.Length; i++)
                        {
                            if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                            {
                                ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                                ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                            }
                        }
                    }
            // Only the Monitor box gets a selection here; the Debug box stays unselected.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;

            // Runs after the lists are rebuilt so that the base class sees the new items.
            base.UpdateReadInterval();
        }



        #endregion
    }



}
