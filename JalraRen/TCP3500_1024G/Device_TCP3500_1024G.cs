/*
 * Models one device on a shared serial bus: it builds request frames through the static
 * SerialCom_TCP3500_1024G class and turns the replies into readback values, status flags, EEPROM
 * rows, calibration constants and chart points. Replies are queued by AddRxedEvent in a 20-slot
 * ring buffer, and ExecuteRxedMessages removes one of them on each 10 ms tick of
 * tmrExecuteRxedData, dispatching on the channel code in byte 6 of the frame. While bReadEndless
 * is set, tmrRead calls ReadAllData again and again; each pass first charts and logs the values
 * stored from earlier replies and only then queues fresh read requests. tmrSearch polls addresses
 * 1 to 127 for their firmware version, and the replies fill DevicesConnectedList, which the
 * control-word fan-out and the broadcast firmware upload then read.
 */
#region USING_DIRECTIVES
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls.DataVisualization.Converters;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using MelroLio;
using GardeRex_API;
using Microsoft.CSharp;
#endregion

namespace JalraRen.TCP3500_1024G
{
    /// <summary>
    /// Device_Template subclass whose flags, timers and buffers are all instance state, while every
    /// transmit goes through static SerialCom_TCP3500_1024G members shared by all devices. Methods
    /// that toggle a flag change the local copy first and then send it, so the local value is only
    /// a request until a status reply comes back through UpdateStatusWord.
    /// </summary>
    public class Device_TCP3500_1024G : Device_Template
    {
        #region public enums
        /// <summary>
        /// Positions in saMonitorReadBackValues. The order must match the array built in
        /// DeviceInitialize, because ExecuteRxedMessages writes each reply by this index. The log
        /// column of a value is its index plus one, since column 0 holds the timestamp.
        /// </summary>
        public enum eReadbackValueIdx : int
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
        /// eEvtRxMsgEventCount follows the seven event identifiers, so its value is 7, the number
        /// of events listed before it.
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        }
        #endregion
        #region customer specific content information
        /// <summary>
        /// Passed as the restriction flag with every EEPROM read, write and clear request. When it
        /// is set, WriteEeprom ignores its own argument and uses this flag instead.
        /// </summary>
        private bool _bCustomerOnly;
        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        #endregion

        #region public constants
        /// <summary>
        /// Wrap size of the reply ring buffer: the head and tail indices are reset to 0 when they
        /// reach this value. ReadEeprom also uses it as the size of a local buffer.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ReadEeprom divides this by the 32-byte page size to get 8 read requests, ClearEeprom
        /// divides it by 16 to get 16 write requests, and ImportEepromTable rejects any file with
        /// more entries than this.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        #endregion
        #region public objects
        /// <summary>
        /// Replaced by EnableLog(true) and set to null by EnableLog(false). Every other use in this
        /// class first checks bEnableLogToFile.
        /// </summary>
        public LogFile_TCP3500_1024G LogToFile = new LogFile_TCP3500_1024G();
        public EepromFile_TCP3500_1024G EepromFile = new EepromFile_TCP3500_1024G();
        /// <summary>
        /// Neither bootloader is assigned in this class. ExecuteRxedMessages checks them for null
        /// before it routes firmware-download replies to them.
        /// </summary>
        public Bootloader_TCP3500_1024G Bootloader;
        public Bootloader_TCP3500_1024G_Broadcast BootloaderBroadcast;
        #endregion

        #region public members
        /// <summary>
        /// Read by tmrRead_Tick on every tick: clearing it disables the read timer at its next
        /// tick, after one last pass has been skipped.
        /// </summary>
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        /// <summary>
        /// Interval between periodic reads. A value of 0 makes ReadDeviceData take its one-shot
        /// path, and SetSeriesLength then keeps the existing series length.
        /// </summary>
        public uint ulReadInterval
        {
            get
            {
                return _ulReadInterval;
            }
            set
            {
                _ulReadInterval = value;
                // Sets the timer period at once, so a running endless read picks up the new
                // interval from its next tick.
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }
        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }
        /// <summary>
        /// Starts as true. SetStandByAllConnectedPS inverts it before each send, so the first call
        /// sends the output as disabled.
        /// </summary>
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
        /// <summary>
        /// Sent as the clear-errors flag with every output-voltage message. ClearErrors sets it
        /// only around its single SetOutputVoltage call and then resets it.
        /// </summary>
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }
        public bool _bEnableLogToFile = false;
        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }
        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// True from SearchBus until tmrSearch_Tick finishes the search. While it is set,
        /// firmware-version replies add entries to DevicesConnectedList instead of updating sFWrev.
        /// </summary>
        private bool _bSearchEnabled = false;
        /// <summary>
        /// Next address polled by tmrSearch_Tick. It runs from 1 to 127 for the requests and then
        /// counts on to 149 as extra wait ticks before the search checks whether it may finish.
        /// </summary>
        private byte bAddressToSearch = 1;
        private byte bAddressToSearchWithReplyReceived = 0;
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }
        public bool bSearchEnabled { get { return _bSearchEnabled; } set { _bSearchEnabled = value; } }
        /// <summary>
        /// Passed through to TxMsg_SetOutputVoltage in SetOutputVoltage, SetStandByAllConnectedPS
        /// and Read. The global voltage message does not take this flag.
        /// </summary>
        public bool bEnable2ndCOM;
        public bool bCalibrationModeEnabled;

        /// <summary>
        /// Returns the sReadIntervals array itself, not a copy, so a caller that changes an element
        /// also changes the public field.
        /// </summary>
        public string[] Intervals
        {
            get { return sReadIntervals; }

        }
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        #endregion

        #region UI

        /// <summary>
        /// The control this device drives. Chart axes, the status log, the progress bar and tab
        /// selection are all forwarded to it.
        /// </summary>
        private ucDevice_TCP3500_1024G ucDeviceTCP;

        #endregion

        #region private members
        private bool _bLockThread = true;
        private bool _bReadEndless = false;
        private uint _ulReadInterval = 1000;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bOVPEn = false;
        #endregion

        #region colections and buffers
        /// <summary>
        /// Read-interval choices for the UI. The numeric entries match the millisecond scale of
        /// ulReadInterval; "once" and "custom" are the two entries that are not numbers.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        /// <summary>
        /// Names of the values that can be charted. They are not in eReadbackValueIdx order (Vout
        /// is at position 3 here but at index 7 there), so a position in this list is not a monitor
        /// index.
        /// </summary>
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        /// <summary>
        /// All three DispatcherTimers raise Tick on the dispatcher thread that created them. A
        /// Thread.Sleep on that thread therefore also holds back reply processing, periodic reads
        /// and the bus search.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();
        public Protocol_TCP3500_1024G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1024G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// One queued reply. baData holds the whole frame by reference; byte 6 carries the channel
        /// code, and for firmware versions bytes 6 and 7 also form the value.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// It is sized by DEV_TX_BUF_SIZE but wraps at DEV_RX_BUF_SIZE. Both are 20, and the array
        /// must never be smaller than the wrap size.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_TX_BUF_SIZE];

        /// <summary>
        /// The tail is the next slot to process and the head the next free slot; the buffer is
        /// empty when they are equal. Only AddRxedEvent moves the head and only ExecuteRxedMessages
        /// moves the tail.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread;
        /// <summary>
        /// A struct, so the code changes fields through saChartSeries[i].field, which updates the
        /// array element in place. Copying an element into a local variable and changing that would
        /// leave the array unchanged.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Elapsed x-axis time in seconds. UpdateChart adds ulReadInterval/1000 to it on each
            /// call, so at 500 ms it grows by 0.5 per point.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Upper y-axis bound handed to the UI. It is one above the largest value seen after
            /// truncation to ushort; for example 27.6 gives 27 + 1 = 28.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Maximum number of points kept in the series, set by SetSeriesLength. While it is 0,
            /// UpdateChart removes each new point again right after adding it.
            /// </summary>
            public ushort uiSeriesLength;

            /// <summary>
            /// The ushort time base widens to double. The maximum and the length both start at 0.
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
        /// Three charts. SetChartSeriesSource and SetSeriesLength take a 1-based chart number and
        /// subtract one to get the index here.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
            new ChartSeries (new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries (new ObservableCollection<KeyValuePair<double, double>>(),0,0,false)
        };
        /// <summary>
        /// Bound readback state: string readings, status and control words, calibration constants
        /// and the list of connected devices.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();
        #endregion

        #region private constants
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;
        #endregion

        #region public constructors
        /// <summary>
        /// bDevAddr has to be set before DeviceInitialize, which adds this address to
        /// DevicesConnectedList. If no control is passed, a parameterless control is created
        /// instead.
        /// </summary>
        public Device_TCP3500_1024G(ucDevice_TCP3500_1024G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_1024G();
            base.ucDevice = ucDeviceTCP;
        }
        /// <summary>
        /// Instance Device_TCP3500_1024G
        /// </summary>
        public Device_TCP3500_1024G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            base.ucDevice = new ucDevice_TCP3500_1024G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP3500_1024G)base.ucDevice;

        }
        /// <summary>
        /// Sets up the monitor slots, wires the three timer handlers, resets the charts and records
        /// this device's own address. Only tmrExecuteRxedData is left running; the read and search
        /// timers stay idle until ReadDeviceData or SearchBus enables them.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;
            // Thirteen slots in the same order as eReadbackValueIdx. GetMonitorReadBackValuesNames
            // and LogDataToFile go through them in this order.
            saMonitorReadBackValues = new MonitorReadBackValue[]
            {
                new MonitorReadBackValue("Vin L12",0,0,false),
                new MonitorReadBackValue("Vin L23",0,0,false),
                new MonitorReadBackValue("Vin L31",0,0,false),
                new MonitorReadBackValue("Freq L12",0,0,false),
                new MonitorReadBackValue("Freq L23",0,0,false),
                new MonitorReadBackValue("Freq L31",0,0,false),
                new MonitorReadBackValue("Tamb",0,0,false),
                new MonitorReadBackValue("Vout",0,0,false),
                new MonitorReadBackValue("Iout",0,0,false),
                new MonitorReadBackValue("Pout",0,0,false),
                new MonitorReadBackValue("Vint",0,0,false),
                new MonitorReadBackValue("Vref",0,0,false),
                new MonitorReadBackValue("Tsec",0,0,false),
            };
            //read timer
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // Start followed by IsEnabled = false leaves the handler attached and the timer
            // stopped. The 1 s interval is replaced a few lines below when ulReadInterval is set.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 00);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            // Processing of queued replies begins as soon as the device is built, at one reply per
            // 10 ms tick.
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;



            // Raises the priority of the whole dispatcher thread that owns the timer, not only of
            // this timer's work.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Idle until SearchBus enables it. Each tick then handles at most one search address.
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            //default read interval
            ulReadInterval = 1000;
            // Every chart starts its time axis at 0.
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Each series starts with one (-1, -1) point. SetChartSeriesSource removes it when it
            // clears the series.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // Adds this device as the only selected entry. SearchBus clears the list before it
            // fills it with search results.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });

        }
        #endregion

        #region public methods
        /// <summary>
        /// Selects a tab by index
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            // bLastSelectedTab is stored in the base class so the chosen tab can be found again
            // later.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
        /// <summary>
        /// Sends the setpoint with the output enabled only when it lies in 9500–36500 inclusive,
        /// and returns whether anything was sent. For example, 28000 is sent and returns true,
        /// while 9499 or 36501 returns false and sends nothing.
        /// </summary>
        public bool SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            if (uiVoltage >= 9500 && uiVoltage <= 36500)
            {
                SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(
                    bDevAddr,
                    uiVoltage,
                    true,
                    bClearErrorsAllConnectedPS,
                    bEnable2ndCOM,
                    bSaveToEeprom);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sends to address 255 instead of bDevAddr, with no range check and without the
        /// second-port flag.
        /// </summary>
        public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltageGlobal(
                255,
                uiVoltage,
                true,
                bClearErrorsAllConnectedPS,
                bSaveToEeprom);
        }

        /// <summary>
        /// Sets or clears standby
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            // The flag is inverted before the send, so the message carries the new state. A
            // voltage of 0 goes with it, followed by a read request on channel 19 to refresh the
            // readback.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(
                        bDevAddr,
                        0,
                        bOutputEnAllConnectedPS,
                        bClearErrorsAllConnectedPS,
                        bEnable2ndCOM,
                        false);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);
        }
        /// <summary>
        /// Inverts standby, sends the complete control word to channel 17 and requests it back
        /// after a 100 ms blocking wait. The return value is the local flag, which a later status
        /// reply can overwrite through UpdateStatusWord (bit 6).
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            ushort uiControlWord = 0;

            bStandByEn = !bStandByEn;

            uiControlWord = CreateControlWord(false);

            // High byte first: a control word of 0x8009 is sent as 0x80, 0x09.
            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, 17, baData, 1);
            Thread.Sleep(100);         
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
            
            return bStandByEn;
        }
        /// <summary>
        /// Same sequence as SetStandBy but for the inhibit flag, which a status reply can overwrite
        /// through bit 5.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            ushort uiControlWord = 0;

            bInhibitEn = !bInhibitEn;

            uiControlWord = CreateControlWord(false);

            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, 17, baData, 1);
            Thread.Sleep(100);          
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
            
            return bInhibitEn;
        }
        /// <summary>
        /// Inverts both the state flag and the request flag, but only the request flag goes into
        /// the control word, as bits 2 and 3. The state flag is later set again from bit 7 of the
        /// status word.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            ushort uiControlWord = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiControlWord = CreateControlWord(false);

            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, 17, baData, 1);
            Thread.Sleep(100);           
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
            
            return b2PhaseEn;
        }
        /// <summary>
        /// Sends the current flags unchanged with bit 15 set. It returns true whether or not the
        /// device accepts the word.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            ushort uiControlWord = 0;
                       
            uiControlWord = CreateControlWord(true);

            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, 17, baData, 1);
            Thread.Sleep(100);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);

            return true;
        }
        /// <summary>
        /// Same sequence as SetStandBy for the OVP flag. No status bit updates this flag, so it
        /// changes only through this method.
        /// </summary>
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            ushort uiControlWord = 0;

            bOVPEn = !bOVPEn;

            uiControlWord = CreateControlWord(false);

            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);

            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, 17, baData, 1);
            Thread.Sleep(100);
            
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
            
            return bOVPEn;
        }
        /// <summary>
        /// Bit layout: 0 standby, 1 inhibit, 2 two-phase request, 3 the inverse of that request, 4
        /// OVP, 15 save. For example, standby on with everything else off gives 0x0001 | 0x0008 =
        /// 0x0009, and with bSave it gives 0x8009.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort uiControlWord = 0;

            uiControlWord |= Convert.ToUInt16(bStandByEn);
            uiControlWord |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiControlWord |= (ushort)(Convert.ToUInt16(!(b2PhaseEnRequest)) << 3);
            uiControlWord |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave)
            {
                uiControlWord |= (1 << 15);
            }
            return uiControlWord;
        }
        /// <summary>
        /// Resends the current voltage setpoint with the clear-errors flag set. When no periodic
        /// reading is running, it first requests the setpoint, waits, and processes one queued
        /// reply so that uiVref can be refreshed.
        /// </summary>
        public bool ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)
            {
                ReadVout();
                // Handles only the oldest queued event, which is not necessarily the setpoint
                // reply.
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }
            // uiVref holds a string, which is parsed here. If the parsed value lies outside the
            // range SetOutputVoltage accepts, nothing is sent, but the flag is still cleared.
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }
        /// <summary>
        /// Stores the word and copies bits 5, 6 and 7 into the inhibit, standby and two-phase
        /// flags. For example, 0x0060 sets inhibit and standby and clears two-phase.
        /// b2PhaseEnRequest is not changed here.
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
        /// Reads four big-endian words from the first eight bytes, so baStatus needs at least 8
        /// bytes. For example, bytes 0x12, 0x34 become 0x1234.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] uiStatus = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                uiStatus[i] = (ushort)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiStatus;
        }
        /// <summary>
        /// Adding all eeprom received data into eeprom list
        /// </summary>
        /// <param name="baStatus"></param>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = baStatus[i].ToString() });
                }
            }
        }

        /// <summary>
        /// Replaces the row whose list position equals the address. This matches the true address
        /// only when the list was filled in order starting at address 0. An address past the end of
        /// the list is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
            }
        }

        /// <summary>
        /// The table is cleared first, so every failure path leaves it empty. A file with more than
        /// 256 entries fails as a whole, and so does any entry whose value does not parse as a byte
        /// (0–255).
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    EepromFile.CloseFile();
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        // The address string is copied as it is. The decimal column keeps the
                        // file's own text, while the hex and ASCII columns are built from the
                        // parsed byte.
                        EepromData.EepromContent.Add(new EepromData { sAddress = EepromFile.saAddress[i], sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(), sValDec = EepromFile.saValue[i] });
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
            EepromData.EepromContent.Clear();
            EepromFile.CloseFile();
            return false;
        }
        /// <summary>
        /// Writes the header and then one line per row, filling only line columns 0, 5 and 6; the
        /// other columns keep whatever they held before. An exception returns false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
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
        /// Pointers 17 and above are dropped. The array is changed in place and then assigned back,
        /// so the property setter runs again with the same array.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                ushort[] referenz = DevReadBackData.uiaCalibrationConstantsValues;
                referenz[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = referenz;                
            }
        }
        /// <summary>
        /// Returns false without doing anything when the serial link is disabled. In endless mode
        /// the first read runs at once and tmrRead handles the rest; otherwise the log is opened
        /// and closed around a single ReadAllData pass.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TCP3500_1024G.bSerialComEnabled)
            {

                if (bReadEndless && (ulReadInterval > 0))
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

                    // One-shot pass: the row logged here holds the values from earlier replies,
                    // because the new requests have only just been queued.
                    ReadAllData();
                    if (bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Setting the interval to 0 also sets the read timer's period to zero. tmrRead_Tick sees
        /// bReadEndless cleared and disables the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }
        /// <summary>
        /// Redraws the axes and charts and logs the stored values before it queues 19 channel read
        /// requests. The data shown in one pass therefore comes from the replies to the previous
        /// pass.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();          
            LogDataToFile();
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 4, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 5, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 8, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 10, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 11, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 20, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 13, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 17, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0);
        }
        /// <summary>
        /// Blocks for 200 ms and returns whatever uiVref holds. When this runs on the dispatcher
        /// thread, the reply cannot be processed during the sleep, so the value returned is the one
        /// stored before the call.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_voltage_setpoint, 0);
            Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Column 0 gets the timestamp and columns 1 to 13 the monitor values, in order. An
        /// exception while copying is swallowed, and the row is written even if it is only partly
        /// filled.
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
        /// Enabling creates a new log object and sets the flag only when ExistFile(path) returns
        /// true; otherwise the flag is left as it was. Disabling clears the flag before it closes
        /// and drops the log, so other code stops using it first.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_1024G(path, extension);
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
        /// Clears sFWrev so the display stays empty until the reply arrives. The reply fills it
        /// only while no bus search is running.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TCP3500_1024G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_firmware_version, 0);
        }
        /// <summary>
        /// Changes only the local address that later requests use; nothing is sent to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }
        public string GetDeviceInfo()
        {
            return Environment.NewLine +
                   "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                   "   Output Voltage (adjustable):        10 - 32Vdc " + Environment.NewLine +
                   "   Output Current :                    125A         " + Environment.NewLine +
                   "   Nominal Output Power:               3500W (28V/125A) " + Environment.NewLine + Environment.NewLine +
                   "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                   "                                       0 - 70°C of ambient ";
        }
        /// <summary>
        /// Splits a flat bit number into a word index in the high byte and a bit position in the
        /// low byte. For example, bit 37 becomes word 2, bit 5, which is 0x0205.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500_1024G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)(((ushort)(bBit / 16)) << 8) + (ushort)(bBit % 16)));
        }

        /// <summary>
        /// Sends a fixed two-byte payload to channel 15 at address 255, with the final argument 0.
        /// </summary>
        public void ResetAddress()
        {
            byte[] baData = new byte[2];
            baData[0] = 0x33;
            baData[1] = 0x55;
            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(255, 15, baData, 0);
        }

        /// <summary>
        /// The local address changes before the request is sent. The ushort is truncated to a byte,
        /// so 300 becomes 44. The payload is 0x00 followed by the new address.
        /// </summary>
        public void SetAddress(ushort uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            byte[] baData = new byte[2];
            baData[0] = 0x00;
            baData[1] = bDevAddr;
            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(255, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_set_address, baData, 1);
        }
        /// <summary>
        /// Clears the table and sends 8 requests at offsets 0, 32, ..., 224, waiting 240 ms after
        /// each, so the calling thread is blocked for about 1.9 s. Rows appear only later, as
        /// AddEepromData handles the replies.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baData = new byte[DEV_RX_BUF_SIZE];
            EepromData.EepromContent.Clear();
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                SerialCom_TCP3500_1024G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32), 16, bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Sends only complete 16-row blocks, at offsets 16*i. For example, 250 rows give 15
        /// blocks, covering the first 240 rows. Each block waits 100 ms. Returns false for an empty
        /// table, and the decimal text of each row must parse as a byte.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] bWriteData = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromWriteData = new Eeprom();
                // Both objects share the same row list, so no copy is made.
                EepromWriteData.EepromContent = EepromData.EepromContent;
                for (int i = 0; i < EepromWriteData.EepromContent.Count / 16; i++)
                {
                    for (int j = 0; j < bWriteData.Length; j++)
                    {
                        bWriteData[j] = Convert.ToByte(EepromWriteData.EepromContent[j + 16 * i].sValDec);
                    }
                    // When bCustomerOnly is set, it overrides the caller's flag for every block.
                    if (bCustomerOnly)
                    {
                        SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(bWriteData.Length / 2), bWriteData, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(bWriteData.Length / 2), bWriteData, bDebugCustomerOnly);
                    }

                    Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes 16 blocks of sixteen 0xFF bytes, covering offsets 0 to 240, with an 80 ms wait
        /// after each block. The local table is not changed.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baClearData = new byte[16];
            for (int i = 0; i < baClearData.Length; i++)
            {
                baClearData[i] = 0xFF;
            }
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / 16); i++)
            {
                SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(baClearData.Length / 2), baClearData, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {

        }
        /// <summary>
        /// uiChartIdx is 1-based, so 0 or any value above 3 throws IndexOutOfRangeException. A
        /// negative iReadbackValueIdx keeps UpdateChart from plotting this chart. The series length
        /// cap is not reset.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }
        /// <summary>
        /// For each enabled chart with a valid source, advances its time by the read interval in
        /// seconds, appends the current monitor value, drops the oldest point once the cap is
        /// reached, and raises the axis maximum. With an interval of 0 the time does not advance.
        /// </summary>
        public void UpdateChart()
        {
            double uiReadLoopCycleTimeInSec = (double)ulReadInterval / 1000;
            // Runs a full garbage collection on every chart update, which means once per read
            // cycle.
            System.GC.Collect();
            //Add series to chart
            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += uiReadLoopCycleTimeInSec;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(int)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(int)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(int)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += uiReadLoopCycleTimeInSec;

                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(int)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(int)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(int)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += uiReadLoopCycleTimeInSec;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(int)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(int)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(int)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }
        /// <summary>
        /// Cap = range*1000 / interval * 110 / 100, using integer division, which adds 10 %
        /// headroom. For example, 60 s at 500 ms gives 60000/500 = 120, and 120*110/100 = 132. With
        /// an interval of 0 the old cap is kept, and the excess oldest points are then removed.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uint)(uiChartRange * 1000) / ulReadInterval * 110) / 100);
            }
            // The count is taken once before the loop because RemoveAt shrinks the list. If the
            // list is already within the cap, the loop bound is zero or negative and nothing is
            // removed.
            ushort series_count = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (series_count - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }
        public void ReadCalibrationConsts()
        {

        }
        /// <summary>
        /// Writes one constant and then requests it back. The reply passes through
        /// UpdateCalibrationData, which ignores pointers of 17 and above. The pointer is truncated
        /// to a byte.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TCP3500_1024G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);

        }
        /// <summary>
        /// Same write as WriteCalibrationConst but without requesting the value back.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);

        }
        /// <summary>
        /// Sends pointer 255 with data 0 instead of a table index.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 255, 0);
        }
        /// <summary>
        /// Inverts the local flag and sends pointer 254 with 0xAA55 when enabling or 0x0000 when
        /// disabling. Either way it then requests the debug status words, and it returns the new
        /// local flag.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 254, 0xAA55);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_debug_status, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 254, 0x0000);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_debug_status, 0);
            }
            return bCalibrationModeEnabled;
        }
        /// <summary>
        /// Clears only the local flag; nothing is sent to the device.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;            
            return bCalibrationModeEnabled;
        }
        /// <summary>
        /// Sends one read request per element of the constants array. The replies fill the array
        /// through UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_1024G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }

        }
        #endregion

        #region private methods
        /// <summary>
        /// Keeps the timer's enabled state equal to bReadEndless, so stopping takes effect on the
        /// next tick without calling Stop.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }
        /// <summary>
        /// Sends 200 when given 1024 and 1024 for any other value, using the local standby flag as
        /// the enable argument and never saving to EEPROM. The loop body runs once, because i
        /// becomes 2 after the first pass.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            uint i = 1;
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
                SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(
                bDevAddr,
                uiVoltage,
                bStandByEn,
                bClearErrorsAllConnectedPS,                
                bEnable2ndCOM,
                NO_SAVE_VOUT_TO_EEPROM);
                i++;
            } while (i == 1);  

        }
        #endregion
        
        /// <summary>
        /// At most DEV_RX_BUF_SIZE - 1 (19) events wait unconsumed; a new event is dropped when
        /// the ring is full.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Example: with head 19 and tail 0, (19 + 1) % 20 = 0 equals the tail, so the event is
            // dropped. The frame array is stored by reference.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }
        /// <summary>
        /// Clearing bRxMsgExecuteThreadEnable stops this timer at its next tick, and no further
        /// replies are processed after that.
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
        /// Stops both reply processing and periodic reading. Queued events stay in the ring buffer.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        /// <summary>
        /// Handles at most one queued event per call, and does nothing when the buffer is empty.
        /// Channel codes below 0xE6 go to the one-byte command table and higher codes to the
        /// two-byte table; in both cases the code is first mapped to an identifier by searching the
        /// first 27 entries of saChannels.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bDevChannel = 0;
            byte bDevChannelId = 0;
            ushort uiVal = 0;
            double uiChartVal = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                #region datalink 1-byte cmd rx items
                // Reads byte 6, so every queued frame must be at least 7 bytes long.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xe6)
                {
                    //asm_codes check
                    bDevChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // bDevChannelId starts at 0 and keeps that value if no table entry matches the
                    // code.
                    for (int asm_codes = 0; asm_codes < 27; asm_codes++)
                    {
                        if (bDevChannel == Protocol_TCP3500_1024G.saChannels[asm_codes].bChannel_code)
                        {
                            bDevChannelId = Protocol_TCP3500_1024G.saChannels[asm_codes].bChannel_id;
                            break;
                        }
                    }
                    switch (bDevChannelId)
                    {
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_vin_l1:
                            // Raw value, used unscaled. It is stored in the monitor slot, in the
                            // bound string and, while logging is on, in column index + 1.
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers1);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiVal;

                            DevReadBackData.uiVinL1 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL12 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_vin_l2:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers2);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiVal;

                            DevReadBackData.uiVinL2 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL23 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_vin_l3:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers3);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiVal;
                            DevReadBackData.uiVinL3 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVinL31 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_freq_l1_l2:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers4);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiVal;
                            DevReadBackData.uiFreqL1 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL12 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_freq_l2_l3:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers5);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiVal;
                            DevReadBackData.uiFreqL2 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL23 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_freq_l3_l1:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers6);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiVal;
                            DevReadBackData.uiFreqL3 = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eFreqL31 + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_voltage:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers7);
                            // Scaled by the unit of the channel table entry. The monitor and
                            // display get the scaled value, while the log gets the raw value.
                            uiChartVal = (double)uiVal / Protocol_TCP3500_1024G.saChannels[(byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_voltage].uiUnit;

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = uiChartVal;
                            DevReadBackData.uiVout = uiChartVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVout + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_current:
                            // Unlike the other channels, the output current is logged as the
                            // scaled value.
                            uiChartVal = (double)((double)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers8) / Protocol_TCP3500_1024G.saChannels[(byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_current].uiUnit);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = uiChartVal;
                            DevReadBackData.uiIout = uiChartVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eIout + 1].sVal = uiChartVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_vint:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers10);
                            uiChartVal = (double)uiVal / Protocol_TCP3500_1024G.saChannels[(byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_vint].uiUnit;

                            DevReadBackData.uiVint = uiChartVal.ToString();
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiChartVal;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVint + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_pout:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers9);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiVal;
                            DevReadBackData.uiPout = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.ePout + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_TAmb:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers20);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = uiVal;
                            DevReadBackData.uiTamb = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eTamb + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_T_sec:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers21);

                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = uiVal;

                            DevReadBackData.uiTsec = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eTsec + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_out_voltage_setpoint:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers15);


                            // A reply of 0xffff leaves the previous setpoint in place, so
                            // ClearErrors keeps using the last valid value.
                            if (uiVal == 0xffff)
                            {
                                break;
                            }
                            saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiVal;
                            DevReadBackData.uiVref = uiVal.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(byte)eReadbackValueIdx.eVref + 1].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_error_indicator_1:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers11);

                            DevReadBackData.uiErrorIndicator1 = uiVal;
                            if (bEnableLogToFile)
                            {
                                // The error, warning, control and status words use fixed log
                                // columns 14 to 18 instead of index + 1.
                                LogToFile.saFileLogValues[15].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_error_indicator_2:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers12);

                            DevReadBackData.uiErrorIndicator2 = uiVal;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[16].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_warning_indicator:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers13);

                            DevReadBackData.uiWarningIndicator = uiVal;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[17].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_control:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers17);

                            DevReadBackData.uiControlWord = uiVal;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[18].sVal = uiVal.ToString();
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_status:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers19);

                            DevReadBackData.uiStatusWord = uiVal;
                            ushort uiStatusWordTemp = uiVal;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[14].sVal = uiVal.ToString();
                            }
                            // Besides storing the word, this updates the inhibit, standby and
                            // two-phase flags from bits 5 to 7.
                            UpdateStatusWord(uiStatusWordTemp);
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_firmware_version:

                            // Builds the value from byte 6 as the low byte and byte 7 as the high
                            // byte; for example, 0x05 and 0x02 give 0x0205. Byte 6 is also the
                            // channel code that was matched above.
                            uiVal = (ushort)(((ushort)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0x00ff) + ((ushort)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // Outside a search the text becomes sFWrev. During a search the
                            // sender's address is logged and a new unselected entry is added, so
                            // duplicate replies give duplicate entries.
                            if (!bSearchEnabled)
                            {
                                DevReadBackData.sFWrev = (SerialCom_TCP3500_1024G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers));
                            }
                            else
                            {
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + (SerialCom_TCP3500_1024G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers)), 1);
                                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiVal, bSelected = false });
                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_set_address:
                            uiVal = (ushort)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers14);
                            // Keeps the local address when the reply echoes it and resets it to 0
                            // when it does not.
                            if (bDevAddr == (byte)uiVal)
                            {
                                bDevAddr = (byte)uiVal;
                            }
                            else
                            {
                                bDevAddr = 0;
                            }
                            break;
                    }
                }
                #endregion

                else
                {
                    #region datalink 2-byte cmd rx items

                    bDevChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int asm_codes = 0; asm_codes < 27; asm_codes++)
                    {
                        if (bDevChannel == Protocol_TCP3500_1024G.saChannels[asm_codes].bChannel_code)
                        {
                            bDevChannelId = Protocol_TCP3500_1024G.saChannels[asm_codes].bChannel_id;
                            break;
                        }
                    }
                    switch (bDevChannelId)
                    {
                        // Read and write replies both go to AddEepromData, so each acknowledged
                        // write also adds rows to the table.
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_read_eeprom:
                            AddEepromData(SerialCom_TCP3500_1024G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers22, out ushort uiAddress22), uiAddress22);
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_write_eeprom:
                            AddEepromData(SerialCom_TCP3500_1024G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers23, out ushort uiAddress23), uiAddress23);
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_read_calibration_data:
                            uiVal = SerialCom_TCP3500_1024G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers25, out byte bAddress);
                            UpdateCalibrationData(uiVal, bAddress);
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_debug_status:                           
                            DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_1024G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out byte baCmdVers24);
                            break;
                        case (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_firmware_download:
                            // In broadcast mode the reply goes to the broadcast bootloader
                            // together with the sender's address; otherwise it goes to the
                            // single-device bootloader.
                            if (Bootloader != null || BootloaderBroadcast != null)
                            {
                                if (!bBroadCastEnabled)
                                {
                                    if (Bootloader != null)
                                    {
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    }
                                }
                                else
                                {
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;

                    }
                    #endregion
                }
                // The tail moves only after the handler has returned, so an exception leaves the
                // same event at the front of the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Ends an endless read and re-enables readback in the UI. It then clears the transmit
        /// buffer and disables the static serial link and its read and write threads, which affects
        /// every device that shares them.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP3500_1024G.ResetTxBuffer();
            SerialCom_TCP3500_1024G.EnableSerialCom(false);
            SerialCom_TCP3500_1024G.bReadThreadEnable = false;
            SerialCom_TCP3500_1024G.bWriteThreadEnable = false;
        }
        /// <summary>
        /// Stops the shared serial link and closes the log. Errors from closing the log are
        /// swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP3500_1024G.EnableSerialCom(false);
            SerialCom_TCP3500_1024G.bReadThreadEnable = false;
            SerialCom_TCP3500_1024G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Re-enables the static serial link before the base class does its own enabling.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TCP3500_1024G.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// <summary>
        /// Ignored while a search is already running. It stops communication for all devices, waits
        /// 500 ms, re-enables the link and clears the device list, including this device's own
        /// entry, before tmrSearch begins polling at address 1.
        /// </summary>
        public void SearchBus()
        {
            if (!bSearchEnabled && !tmrSearch.IsEnabled)
            {
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);
                EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Skips ticks while SerialCom_TCP3500_1024G.bRxEnable is set, so addresses are polled
            // one at a time.
            if (bSearchEnabled && !SerialCom_TCP3500_1024G.bRxEnable)
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bAddressToSearch, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_firmware_version, 0);
                    bAddressToSearch++;
                    // The progress bar uses the address after the increment: after address 63 it
                    // shows 64*100/127 = 50, and after address 127 it shows 12800/127 = 100 with
                    // integer division.
                    ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch * 100) / 127));
                }
                else if (bAddressToSearch < 128 + 22)
                {
                    // 22 ticks of about 10 ms each that send nothing, giving late replies time to
                    // arrive.
                    bAddressToSearch++;
                }
                else
                {
                    // While replies are still expected the timer keeps ticking, so later firmware
                    // replies still go to the search list before the search ends.
                    if (!SerialCom_TCP3500_1024G.NoMoreMessagesExpected())
                    {
                        return;
                    }
                    bSearchEnabled = false;

                    tmrSearch.IsEnabled = false;
                    ucDeviceTCP.UpdateStatusLog("", 1);
                    ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                    ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                }
            }


        }
        /// <summary>
        /// Bit i of the word comes from element i, so the array must hold at least 16 values. For
        /// example, elements 0 and 15 set give 0x8001, sent as 0x80, 0x01. The fan-out parses each
        /// list address as a byte.
        /// </summary>
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiControlWord = 0;
            byte[] baData = new byte[2];
            for (int i = 0; i < 16; i++)
            {
                uiControlWord |= (ushort)(Convert.ToUInt16(bControlWordBits[i]) << i);
            }
            baData[0] = (byte)(uiControlWord >> 8);
            baData[1] = (byte)(uiControlWord & 0xff);
            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            if (bSetToAllDevices)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                                            SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_control, baData, 1);
                }

            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eChannelIdentifiers.en_control, baData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }
        /// <summary>
        /// The upload list is the same DevicesConnectedList that the bus search fills.
        /// </summary>
        public void AddDeviceToUploadList(byte bAddress)
        {
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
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
        /// Stops every managed device and clears the shared transmit buffer after each one. It then
        /// sets broadcast mode and re-enables the link, and hands the addresses from the device
        /// list to the broadcast bootloader. Replies reach that bootloader through
        /// ExecuteRxedMessages while bBroadCastEnabled is set.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1024G.ResetTxBuffer();
            }
            bBroadCastEnabled = true;
            EnableCommunication();
            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] baAddresses = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    baAddresses[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(baAddresses);
            }
        }
        /// <summary>
        /// Stops communication before aborting whichever bootloader matches the current mode, then
        /// leaves broadcast mode.
        /// </summary>
        public void BreakUpload()
        {
            if (!bBroadCastEnabled)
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

        /// <summary>
        /// An interval of 0 also ends endless reading, so the next tmrRead tick disables the timer.
        /// </summary>
        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }
        /// <summary>
        /// Returns the slot names in eReadbackValueIdx order, as a new array.
        /// </summary>
        public override string[] GetMonitorReadBackValuesNames()
        {
            string[] sMonitorReadBackValuesNames = new string[saMonitorReadBackValues.Length];
            for (int i = 0; i < sMonitorReadBackValuesNames.Length; i++)
            {
                sMonitorReadBackValuesNames[i] = saMonitorReadBackValues[i].sValName;
            }
            return sMonitorReadBackValuesNames;
        }
    }
}
