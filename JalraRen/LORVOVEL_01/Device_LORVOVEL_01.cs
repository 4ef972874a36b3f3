/*
 * Controls one power supply over a serial protocol and mirrors its replies into bindable read-back
 * data, charts and a log file. Commands such as set-points, control-word toggles, EEPROM pages,
 * calibration constants and bus probes go out through SerialCom_LORVOVEL_01. Replies come back
 * through AddRxedEvent into a 20-slot ring buffer. The 10 ms tmrExecuteRxedData timer drains that
 * buffer one frame per tick in ExecuteRxedMessages, which decodes each frame by its channel code
 * and updates the cached values and flags. tmrRead repeats ReadAllData for endless reads, and
 * tmrSearch probes addresses 1 to 127. Most setters write first, then request a read-back that
 * later corrects local state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Shapes;
using System.Windows.Controls.DataVisualization.Charting;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Each instance owns its own receive ring buffer, timers, chart series and read-back data,
    /// while every message in or out passes through SerialCom_LORVOVEL_01.
    /// </summary>
    public class Device_LORVOVEL_01 : Device_Template
    {
        /// Declarations area-begin
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// With the 32-byte page length below, this gives the 8 page requests in ReadEeprom.
        /// ImportEepromTable also rejects files with more entries than this.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// ReadEeprom and ClearEeprom pass this to the protocol calls as given. When it is true,
        /// WriteEeprom sends true whatever its own argument is.
        /// </summary>
        private bool _bCustomerOnly = false;

        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Bootloader replies go to exactly one of these two objects, chosen by bBroadCastEnabled
        /// in ExecuteRxedMessages. Nothing in this class assigns either one, and a reply that
        /// arrives while both are null is dropped.
        /// </summary>
        public Bootloader_LORVOVEL_01 Bootloader = null;
        public Bootloader_LORVOVEL_01_Broadcast BootloaderBroadcast = null;

        /// dev data
        public struct ChartSeries
        {
            /// <summary>
            /// ChartSeries is a value type held in the saChartSeries array, so the code updates it
            /// through saChartSeries[i].field. Copying an element into a local and changing that
            /// copy would leave the array untouched. The series collection itself is a reference,
            /// so any copy shares it.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues, in eReadbackValueIdx order. UpdateChart plots
            /// only when it is 0 or more, and a value of 14 or more throws there.
            /// </summary>
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Running x position in seconds. UpdateChart adds ulReadInterval / 1000 per point,
            /// e.g. 0.25 per point at 250 ms. It is a double even though the constructor takes a
            /// ushort.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;

            /// <summary>
            /// Axis maximum, one above the largest value seen since SetChartSeriesSource reset it
            /// to 0. Between resets it only grows.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength. While it is 0, UpdateChart removes the oldest
            /// point right after each add, so the series holds at most one point.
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

        /// Thread logic variables
        private bool _bReadEndless = false;
        /// <summary>
        /// Milliseconds between endless reads. At 0 only single reads happen, because
        /// ReadDeviceData starts the timer only when this is above 0.
        /// </summary>
        private uint _ulReadInterval = 0;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        /// <summary>
        /// Kept apart from _b2PhaseEn. CreateControlWord encodes this request, while read-back
        /// replies overwrite only _b2PhaseEn, through UpdateControlWord.
        /// </summary>
        private bool _b2PhaseEnRequest = false;
        /// <summary>
        /// ClearErrors raises this only around its own voltage write, so that one message carries
        /// the clear-errors flag. SetOutputVoltageGlobal and SetStandByAllConnectedPS send whatever
        /// value it holds at the time of the call.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;

        private bool _bLockThread = true;
        /// <summary>
        /// This public field and the bEnableLogToFile property hold the same value. Logging code
        /// everywhere checks it before it touches LogToFile.
        /// </summary>
        public bool _bEnableLogToFile = false;
        /// <summary>
        /// Chooses which bootloader receives replies and which one BreakUpload breaks. RunUpload
        /// sets it to true.
        /// </summary>
        private bool _bBroadCastEnabled = false;
        private bool _bSearchEnabled = false;
        /// <summary>
        /// Next address tmrSearch_Tick will probe. Probes are sent for 1 to 127, and the counter
        /// then runs on to 150 as a wait before the search ends.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;


        /// TxMessage Buffer that holds Tx Msg should be filled with Length, To add, from etc
        public Protocol_LORVOVEL_01.RxMessage[] saTxMessageBuf = new Protocol_LORVOVEL_01.RxMessage[20];

        /// tx/rx buffers
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread = null;

        /// <summary>
        /// Passed unchanged with every SetOutputVoltage and SetStandByAllConnectedPS message.
        /// </summary>
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Local view of calibration mode. EnableCalibrationMode toggles it and sends the matching
        /// command, while DisableCalibrationMode clears it without sending anything.
        /// </summary>
        public bool bCalibrationModeEnabled = false;


        /// trying to have the same struct or tx and rx, will need another tail and head for tx
        public struct sRxMsgEvent
        {
            /// <summary>
            /// One queued reply. ExecuteRxedMessages dispatches on baData[6], the channel code, and
            /// never reads bEventID. bDevAddress is used for search results and for broadcast
            /// bootloader replies.
            /// </summary>
            public byte bDevAddress;
            public byte bEventID;
            /// <summary>
            /// The whole received frame as handed to AddRxedEvent. Decoding needs at least 7 bytes,
            /// and firmware replies also read index 7.
            /// </summary>
            public byte[] baData;
        }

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
        /// Backing storage for the ring buffer. Its length must equal DEV_RX_BUF_SIZE, because the
        /// indexes wrap at that constant, not at the array length.
        /// </summary>
        public Device_LORVOVEL_01.sRxMsgEvent[] saDeviceRxMsgEventsBuf = new Device_LORVOVEL_01.sRxMsgEvent[20];

        /// <summary>
        /// Positions in saMonitorReadBackValues. DeviceInitialize builds that array in exactly this
        /// order, so reordering either one breaks the decoding in ExecuteRxedMessages and the chart
        /// sources.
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
            eIoutB1 = 8,
            eIoutB2 = 9,
            ePout = 10,
            eVint = 11,
            eVref = 12,
            eTsec = 13
        }



        /// mostly UI related
        public LogFile_LORVOVEL_01 LogToFile = new LogFile_LORVOVEL_01();
        public EepromFile_LORVOVEL_01 EepromFile = new EepromFile_LORVOVEL_01();

        /// <summary>
        /// tmrRead_Tick reads this on every tick to decide whether the timer keeps running.
        /// </summary>
        public bool bReadEndless
        {
            get
            {
                return _bReadEndless;
            }

            set
            {
                _bReadEndless = value;
            }
        }

        public uint ulReadInterval
        {
            get
            {
                return _ulReadInterval;
            }

            // Also retimes tmrRead at once, even while it runs. ReadDeviceDataStop sets 0 here
            // together with clearing bReadEndless, and the next tick then disables the timer.
            set
            {
                _ulReadInterval = value;
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }
        public bool bLockThread
        {
            get
            {
                return _bLockThread;
            }

            set
            {
                _bLockThread = value;
    
            }
        }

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
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call sends the output flag as false.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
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
        public bool bBroadCastEnabled
        {
            get
            {
                return _bBroadCastEnabled;
            }

            set
            {
                _bBroadCastEnabled = value;
            }
        }
        public bool bSearchEnabled
        {
            get
            {
                return _bSearchEnabled;
            }

            set
            {
                _bSearchEnabled = value;
            }
        }


        /// <summary>
        /// GetReadIntervals returns this very array, not a copy, so callers can change its entries.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        /// <summary>
        /// Chart source names. Their order differs from eReadbackValueIdx (Vout is fourth here but
        /// index 7 there), so a position in this list is not itself an iSeriesSourceValIdx.
        /// </summary>
        public string[] sChartReadValues = {  "Vin L12", "Vin L23", "Vin L31",
                                              "Vout", "Iout", "Vint", "Freq L12", "Freq L23",
        };
        public string[] GetReadIntervals
        {
            get
            {
                return sReadIntervals;
            }
        }
        public string[] GetChartReadValues
        {
            get
            {
                return sChartReadValues;
            }
        }

        /// dispatch timers
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// chart series
        public ChartSeries[] saChartSeries = { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0,false),
                                             new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0,false),
                                             new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0,false)
        };
    
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

        /// Vref of device, used to calculate a vout from adc counts
        private UInt32 ulVref = 0;

        /// <summary>
        /// Typed view of the base ucDevice. Both constructors cast to this type, so ucDevice must
        /// be a ucDevice_LORVOVEL_01.
        /// </summary>
        private ucDevice_LORVOVEL_01 ucDeviceTCP = null;
        /// Declarations area-end
        /// 
        /// Constructor and Init Area-Begin
        public Device_LORVOVEL_01(ucDevice_LORVOVEL_01 ucDev, byte bDeviceAddress)
        {
            // The address is set before DeviceInitialize, because initialisation adds this address
            // as the first, selected entry of DevicesConnectedList. A null view is replaced by a
            // default one, built after initialisation.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_LORVOVEL_01();
            ucDeviceTCP = (ucDevice_LORVOVEL_01)ucDevice;
        }

        /// <summary>
        /// Builds its own view after initialisation and passes itself to it, so the view can reach
        /// the timers, chart series and read-back data already created.
        /// </summary>
        public Device_LORVOVEL_01(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();

            ucDevice = new ucDevice_LORVOVEL_01(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_LORVOVEL_01)ucDevice;
        }

        /// Constructor and Init Area-End

        public void DeviceInitialize()
        {
            // Must run only once per instance: each call adds one more handler to all three timers
            // and one more entry to DevicesConnectedList.
            bMultiViewSupported = true;
            /// must be set to true if the class constructor has threads that use this var and you want them to execute; if false will not execute
            bRxMsgExecuteThreadEnable = true;

            // Fourteen entries in eReadbackValueIdx order. ExecuteRxedMessages, UpdateChart and
            // LogDataToFile all index this array by that order.
            saMonitorReadBackValues = new MonitorReadBackValue[] {
                new MonitorReadBackValue("Vin L12",     (double)0.0,    0,false),       
                new MonitorReadBackValue("Vin L23",     (double)0.0,    0,false),       
                new MonitorReadBackValue("Vin L31",     (double)0.0,    0,false),       

                new MonitorReadBackValue("Freq L12",    (double)0.0,    0,false),       
                new MonitorReadBackValue("Freq L23",    (double)0.0,    0,false),       
                new MonitorReadBackValue("Freq L31",    (double)0.0,    0,false),       

                new MonitorReadBackValue("Tamb",        (double)0.0,    0,false),       
                new MonitorReadBackValue("Vout",        (double)0.0,    0,false),       
                new MonitorReadBackValue("IoutB1",      (double)0.0,    0,false),  
                new MonitorReadBackValue("IoutB2",      (double)0.0,    0,false),       
                new MonitorReadBackValue("Pout",        (double)0.0,    0,false),       
                new MonitorReadBackValue("Vint",        (double)0.0,    0,false),       
                new MonitorReadBackValue("Vref",        (double)0.0,    0,false),       
                new MonitorReadBackValue("Tsec",        (double)0.0,    0,false),       
            };

            /// Read timer, reading all data
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the timer configured but stopped.
            // ReadDeviceData enables it for endless reads.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            /// Exectue Rx Data
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // One queued reply is decoded every 10 ms, so roughly 100 replies per second at most
            // are handled. A burst waits in the ring buffer, which drops anything beyond 19
            // pending events.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            ///run this thread with highest priority
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            /// Search Bus
            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            // Stays stopped until SearchBus enables it. Each 10 ms tick sends at most one probe.
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            // Set through the property, so tmrRead's interval also becomes 1000 ms.
            ulReadInterval = 1000;      // in ms  miliseconds 1000 = 1 second
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Placeholder point so each series has content before any source is chosen.
            // SetChartSeriesSource clears it.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }

        /// <summary>
        /// Names come out in saMonitorReadBackValues order, so position i names the value at
        /// eReadbackValueIdx i.
        /// </summary>
        public override string[] GetMonitorReadBackValuesNames()
        {
            string[] sMonitorReadBackValNames = new string[saMonitorReadBackValues.Length];

            for (int i = 0; i < sMonitorReadBackValNames.Length; i++)
            {
                sMonitorReadBackValNames[i] = saMonitorReadBackValues[i].sValName;
            }

            return sMonitorReadBackValNames;
        }

        /// UI related area
        public override void SelectTab(byte bIdx)
        {
            // bLastSelectedTab records the requested index, not an index read back from the view.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            /// or return 0..3 as read backs, control, debug, etc
            return ucDeviceTCP.GetSelectedTab();
        }

        /// device related logic
        public bool SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // Accepts 9500 to 36500 inclusive and sends nothing outside that range: 9499 returns
            // false, 9500 is sent. The value goes out as given, with a fixed true in the argument
            // slot where SetStandByAllConnectedPS passes its output flag. The current clear-errors
            // and second-port flags go with it.
            if (dVoltage < 9500)
            {
                /// Can not go that low
                return false;
            }

            if (dVoltage > 36500)
            {
                /// Can not go that high;
                return false;
            }

            /// as is a command hit ir directly
            SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
            return true;
        }

        /// <summary>
        /// Sent to address 0xFF, the address ResetAddress and SetAddress also write to. There is no
        /// range check here, unlike SetOutputVoltage.
        /// </summary>
        public void SetOutputVoltageGlobal(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            /// as is a command hit it directly
            SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltageGlobal(0xFF, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        /// <summary>
        /// Toggles the shared output flag and sends it with a set-point of 0 to this device's
        /// address. It then queues a status-word read, whose reply updates
        /// DevReadBackData.uiStatusWord.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_LORVOVEL_01.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);

            /// read back status word
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.estatusWord, 0);
        }

        /// <summary>
        /// Toggles stand-by locally, writes the full control word, waits 100 ms, then queues a
        /// control-word read. When that reply is decoded, UpdateControlWord overwrites bStandByEn
        /// with the device's bit 0. The value returned here is therefore only the requested state.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWord = 0;

            bStandByEn = (bStandByEn == true) ? false : true;

            uiControlWord = CreateControlWord(false);
            // High byte first: 0x0019 becomes {0x00, 0x19}. SetInhibit, Set2Phase, SetOVP and
            // SaveControlConfiguration pack their words the same way.
            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, uiControlWord);
            return bStandByEn;
        }

        /// <summary>
        /// Same sequence as SetStandBy, for bit 1, with a 500 ms wait between the write and the
        /// read-back request.
        /// </summary>
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWord = 0;

            bInhibitEn = (bInhibitEn == true) ? false : true;

            uiControlWord = CreateControlWord(false);
            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            System.Threading.Thread.Sleep(500);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, uiControlWord);
            return bInhibitEn;
        }

        /// <summary>
        /// Toggles both the cached state and the request. Only b2PhaseEnRequest reaches the control
        /// word, as bit 2 with its complement in bit 3. The later read-back resets b2PhaseEn from
        /// the device's bit 2.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWord = 0;

            b2PhaseEn = (b2PhaseEn == true) ? false : true;
            b2PhaseEnRequest = (b2PhaseEnRequest == true) ? false : true;

            uiControlWord = CreateControlWord(false);
            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, uiControlWord);

            return b2PhaseEn;
        }

        /// <summary>
        /// Sends the current flags with bit 15 set and nothing toggled. No read-back is queued.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWord = 0;

            uiControlWord = CreateControlWord(true);
            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            return true;
        }

        /// <summary>
        /// Same toggle, write, wait and read sequence, for bit 4. UpdateControlWord does not decode
        /// bit 4, so bOVPEn keeps the locally toggled value.
        /// </summary>
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWord = 0;

            bOVPEn = (bOVPEn == true) ? false : true;

            uiControlWord = CreateControlWord(false);
            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, uiControlWord);
            return bOVPEn;
        }

        /// <summary>
        /// Bit layout: 0 stand-by, 1 inhibit, 2 two-phase request, 3 its inverse, 4 OVP, 15 save.
        /// Example: stand-by and OVP on with the request off gives 0x0001 | 0x0008 | 0x0010 =
        /// 0x0019, or 0x8019 with bSave. Bits 2 and 3 are never both set or both clear.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiCtrlWord = 0;

            uiCtrlWord |= (UInt16)(Convert.ToInt32(bStandByEn));             // 0x0001
            uiCtrlWord |= (UInt16)(Convert.ToInt32(bInhibitEn) << 1);        // 0x0002
            uiCtrlWord |= (UInt16)(Convert.ToInt32(b2PhaseEnRequest) << 2);  // 0x0004
            uiCtrlWord |= (UInt16)(Convert.ToInt32(!b2PhaseEnRequest) << 3); // 0x0008
            uiCtrlWord |= (UInt16)(Convert.ToInt32(bOVPEn) << 4);            // 0x0010

            if (bSave)                                                  // For save pages first bit should be set 1
            {
                uiCtrlWord |= 0x8000;
            }

            return uiCtrlWord;
        }

        /// <summary>
        /// With no periodic reads running, it first requests Vref, decodes one queued reply and
        /// waits 200 ms, so ulVref may be fresh. The reply decoded is whichever event is at the
        /// tail, not necessarily Vref. It returns true even when SetOutputVoltage rejects the
        /// value.
        /// </summary>
        public bool ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;

            /// need here an update at least for the Vref
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }

            // Example: a raw Vref of 2800 with a uiUnit of 100 gives ulVref = 2800 * (1000 / 100)
            // = 28000, inside the accepted range.
            SetOutputVoltage((double)ulVref, false);

            bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Called for control-word replies. It copies the word into DevReadBackData.uiStatusWord
        /// and decodes bits 0 to 2 into the cached flags. Bits 3 and 4 and b2PhaseEnRequest are
        /// left as they were.
        /// </summary>
        public bool UpdateControlWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 1) & 0x1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 0) & 0x1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 2) & 0x1);

            return true;
        }

        /// <summary>
        /// Packs eight bytes into four big-endian words: {0x12, 0x34, ...} gives 0x1234 first.
        /// Fewer than eight bytes throws. The array is replaced whole rather than edited in place.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiaStatusWords = new UInt16[4];

            uiaStatusWords[0] = (UInt16)((baStatus[0] << 8) + baStatus[1]);
            uiaStatusWords[1] = (UInt16)((baStatus[2] << 8) + baStatus[3]);
            uiaStatusWords[2] = (UInt16)((baStatus[4] << 8) + baStatus[5]);
            uiaStatusWords[3] = (UInt16)((baStatus[6] << 8) + baStatus[7]);
            DevReadBackData.uiaDebugStatusWords = uiaStatusWords;
        }

        /// <summary>
        /// Appends one row per byte, with consecutive addresses from uiAddress. Pages must arrive
        /// in order to keep each row's list index equal to its address. Hex has no padding (10
        /// shows as A), and the ASCII column is the byte taken as a character, control codes
        /// included. A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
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
        /// Replaces, rather than edits, the row at list index bAddress, and only if that row
        /// exists. An index beyond the list is ignored. It assumes list index equals EEPROM
        /// address.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if ((bAddress) < EepromData.EepromContent.Count)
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

        /// <summary>
        /// Clears the table, then loads one row per file entry. A file with more than 256 entries
        /// returns false before any row is added. Any value that Convert.ToByte cannot turn into
        /// 0..255 (e.g. "256" or "x") empties the table, closes the file and returns false. A file
        /// that fails to open also leaves the table empty.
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
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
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

            EepromData.EepromContent.Clear();
            EepromFile.CloseFile();

            return false;
        }

        /// <summary>
        /// Writes the header, then one line per row with address, hex and decimal; the ASCII column
        /// is not written. Returns false if the file does not open or if any write throws.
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
                        EepromFile.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromAddress].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromValHex].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromValDec].sVal = EepromData.EepromContent[i].sValDec;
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
        /// The pointer must be below the calibration count; otherwise the value is ignored. The
        /// array from DevReadBackData is edited, then assigned back through the property.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < (byte)Protocol_LORVOVEL_01.eCalibrationPointersEvents.eEvtCalibrationCount)
            {
                UInt16[] uiaBuff = DevReadBackData.uiaCalibrationConstantsValues;
                uiaBuff[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaBuff;
            }
        }
        /// Communication logic area
        /// 
        /// High Level (functions like read from where the data to be read)
        public bool ReadDeviceData()
        {
            // Returns false and does nothing while serial communication is off. Endless mode needs
            // both bReadEndless and a non-zero interval; otherwise one read runs, with the log
            // file opened and closed around it. ReadAllData logs before it sends requests, so a
            // single read logs values from earlier replies.
            if (SerialCom_LORVOVEL_01.bSerialComEnabled)
            {
                /// if read is endless start and endless timer
                if (bReadEndless && ulReadInterval > 0)
                {
                    // Enabling the timer starts the repeat, and tmrRead_Tick keeps it running only
                    // while bReadEndless stays true. The first read runs now, not after one
                    // interval.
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
                    /// if read interval is single read one time only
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

            return false;
        }

        public void ReadDeviceDataStop()
        {
            // Setting the interval through the property also retimes tmrRead. Clearing
            // bReadEndless makes the next tick disable the timer without reading.
            ulReadInterval = 0;
            bReadEndless = false;

            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// The reply is decoded by the eDebugGPIOStatusWord case in ExecuteRxedMessages into
        /// DevReadBackData.uiaDebugGpioStatus.
        /// </summary>
        public void ReadGPIOData()
        {
            SerialCom_LORVOVEL_01.TxMsg_ReadGPIOStatusWordValue(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eDebugGPIOStatusWord, 0);
        }

        public void ReadAllData()
        {
            /// update chart every read
            ushort uiRange = 0;
            // Chart axes, chart points and the log row are refreshed from values already received,
            // and only then are the 20 new requests queued. Each cycle therefore shows the
            // previous cycle's replies. The time base is truncated to a whole number for the axis
            // range, e.g. 12.75 becomes 12.
            uiRange = (ushort)saChartSeries[0].uiChartTimeBase;
            ucDeviceTCP.UpdateChart1Axis(uiRange, saChartSeries[0].uiMaxValue);

            uiRange = (ushort)saChartSeries[1].uiChartTimeBase;
            ucDeviceTCP.UpdateChart2Axis(uiRange, saChartSeries[1].uiMaxValue);

            uiRange = (ushort)saChartSeries[2].uiChartTimeBase;
            ucDeviceTCP.UpdateChart3Axis(uiRange, saChartSeries[2].uiMaxValue);

            UpdateChart();

            LogDataToFile();

            // Replies arrive later through AddRxedEvent and are decoded one per 10 ms tick, so the
            // cached values change over the following ticks.
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.evinL1, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.evinL2, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.evinL3, 0);

            /// freq        
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.efreqL1, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.efreqL2, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.efreqL3, 0);

            /// vout calculated, iout1, iout2
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eVout_calc, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eIout1, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eIout2, 0);

            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.ePout, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eVref, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eVInt, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eErrorIndicator1, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.eErrorIndicator2, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.ethermistorTamb, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.ethermistorTsec, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.ewarningIndicator, 0);

            /// Status 
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.estatusWord, 0);
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.edebugChannelStatuswords, 0);
        }

        /// <summary>
        /// Requests Vref, sleeps 200 ms, then returns the cached DevReadBackData.uiVref, which
        /// changes only when ExecuteRxedMessages decodes the reply. If the caller runs on the
        /// timers' thread, the sleep holds back that decoding, so the returned text comes from an
        /// earlier reply.
        /// </summary>
        public string ReadVout()
        {
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (UInt16)Protocol_LORVOVEL_01.eChannelIdx.eVref, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }


        /// Device data logging to file
        public void LogDataToFile()
        {
            // Column 0 holds the timestamp, and columns 1 to 14 follow saMonitorReadBackValues
            // order. If the log array is shorter than 15, the copy stops at the exception, and the
            // row is still written with whatever columns were filled.
            if (bEnableLogToFile)
            {
                /// log all data to file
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
        /// Enabling builds a new log object and turns logging on only if ExistFile reports the
        /// path; otherwise logging stays off. Disabling closes the file and sets the object to
        /// null.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_LORVOVEL_01(path, extension);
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

        /// Secondary functions
        /// If there is some functionality that is other than read all data, write or log, add it here (example fw version)
        /// reads device fw verison
        public void ReadFWrevision()
        {
            // Turns serial communication on itself and clears the shown revision so that a stale
            // value disappears, then requests the firmware channel. Unless a bus search is
            // running, the reply fills sFWrev.
            SerialCom_LORVOVEL_01.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (UInt16)Protocol_LORVOVEL_01.eChannelIdx.enumberOfFirmware, 0);
        }

        /// <summary>
        /// Changes only the address used for later messages. Nothing is sent to the device, unlike
        /// SetAddress.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Fixed text; nothing here is read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            string sDev = Environment.NewLine +
                "   Input Voltage (Line to Line) :" + "    3 x 360 - 440ac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                "   Output Voltage" + "                      28/24 Vdc " + Environment.NewLine +
                "   Output Current :" + "                    76/10,4 A " + Environment.NewLine +
                "   Nominal Output Power:"  +"               2200/250W " + Environment.NewLine + Environment.NewLine +
                "   Operational Temperature:" + "            ";
                            
            return sDev;
        }

        /// <summary>
        /// The value is passed before the pin in this call.
        /// </summary>
        public void ChangeGpioPinValue(UInt16 uiPin, UInt16 uiValue)
        {
            SerialCom_LORVOVEL_01.TxMsg_WriteGpioStatusWordValue(bDevAddr, uiValue, uiPin);
        }

        public void EnableDebugMode(bool flag)
        {
            SerialCom_LORVOVEL_01.TxMsg_DebugEnable(bDevAddr, flag);
        }

        /// <summary>
        /// Queues a fresh request but reads the words cached from an earlier reply, returning bit
        /// 15 of word 2. Before any reply has been decoded it returns false.
        /// </summary>
        public bool ReturnBoolDebugStatusInfo()
        {
            SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (UInt16)Protocol_LORVOVEL_01.eChannelIdx.edebugChannelStatuswords, 0);
            if (DevReadBackData.uiaDebugStatusWords != null)
            {
                if ((DevReadBackData.uiaDebugStatusWords[2] & 0x8000) > 0)
                    return true;
                else return false;
            }
            return false;
        }

        /// <summary>
        /// Splits the bit number into a word index (high byte) and a bit within that word (low
        /// byte): bit 35 gives 35 / 16 = 2 and 35 % 16 = 3, sent as 0x0203.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_LORVOVEL_01.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)((((byte)((UInt16)bBit / 16)) << 8) + (UInt16)((UInt16)bBit % 16)));
        }

        /// <summary>
        /// Written to address 0xFF with two fixed data bytes and flag 0. The local bDevAddr is left
        /// unchanged.
        /// </summary>
        public void ResetAddress()
        {
            byte[] bArray = new byte[2];
            bArray[0] = 0x33;
            bArray[1] = 0x55;

            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(0xFF, (UInt16)Protocol_LORVOVEL_01.eChannelIdx.ewriteAddress, bArray, 0);
        }

        /// <summary>
        /// Updates bDevAddr first, then writes the new address to 0xFF as {0, address}. Only the
        /// low byte of uiPSAddr is kept, so 300 becomes 44.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            byte[] bArray = new byte[2];
            bArray[0] = 0;
            bArray[1] = bDevAddr;
            SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(0xFF, (UInt16)Protocol_LORVOVEL_01.eChannelIdx.eAddress, bArray, 1);
        }

        /// Eeprom functions
        public void ReadEeprom()
        {
            // Clears the table and requests 8 pages of 32 bytes at offsets 0, 32, ..., 224,
            // passing half the page length as the count. AddEepromData appends the replies in
            // arrival order, so the table fills only as ExecuteRxedMessages drains them. The 240
            // ms per page blocks the caller for about two seconds.
            byte[] baData = new byte[0];

            EepromData.EepromContent.Clear();

            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                SerialCom_LORVOVEL_01.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                ///  this needed here for successD execution;
                System.Threading.Thread.Sleep(200);
                /// not really needed; in case the PS is busy; 10 will be just 10 ms enought for
                System.Threading.Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Writes whole pages only: Count / PAGE_LENGTH_IN_BYTES of them, so rows past the last
        /// full page are not sent. Each byte comes from the decimal column, and a value outside
        /// 0..255 makes Convert.ToByte throw partway through. An empty table returns false.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] dataBuff = new byte[Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom eepromData = new Eeprom();
                /// Copy Data buffer for future operations like fill new array with 255
                eepromData.EepromContent = EepromData.EepromContent;

                for (int j = 0; j < (eepromData.EepromContent.Count / Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES); j++)
                {
                    for (int i = 0; i < dataBuff.Length; i++)
                    {
                        dataBuff[i] = Convert.ToByte(eepromData.EepromContent[i + Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES * j].sValDec);
                    }

                    // The flag sent works out to bCustomerOnly OR bDebugCustomerOnly: true
                    // whenever the instance flag is true, and the argument otherwise.
                    if (bCustomerOnly == true)
                    {
                        SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES * j), (UInt16)(dataBuff.Length / 2), dataBuff, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES * j), (UInt16)(dataBuff.Length / 2), dataBuff, bDebugCustomerOnly);
                    }
                    // 100 ms pause between page writes.
                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites every page on the device with 0xFF but does not touch the local table. A
        /// following ReadEeprom is needed to see the result.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] dataBuff = new byte[Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES];

            for (int i = 0; i < dataBuff.Length; i++)
            {
                dataBuff[i] = 0xFF;
            }

            // Page count here comes from Protocol_LORVOVEL_01's constants, not this class's DEV_
            // constants; each page takes 80 ms.
            for (int j = 0; j < (Protocol_LORVOVEL_01.EEPROM_LENGHT_IN_BYTES / Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES); j++)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteEepromData(bDevAddr, (byte)(Protocol_LORVOVEL_01.PAGE_LENGTH_IN_BYTES * j), (UInt16)(dataBuff.Length / 2), dataBuff, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                /// not really needed; in case the PS is busy; 10 will be just 10 ms enought for 
                System.Threading.Thread.Sleep(40);
            }
        }

        /// Simple chart
        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx counts from 1, so slot 1 is saChartSeries[0], and 0 or anything above 3
        /// throws. Points (including the initial placeholder), time and maximum are reset, but
        /// uiSeriesLength is kept. A negative source index keeps the slot from plotting.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // Seconds per point, e.g. 250 ms gives 0.25.
            double fReadInter = ((double)ulReadInterval / 1000);

            System.GC.Collect();

            // A slot plots only when it is enabled and its source is non-negative. The three
            // blocks do the same steps for slots 0, 1 and 2.
            if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase = saChartSeries[0].uiChartTimeBase + fReadInter;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase,
                                                                                            (double)saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    saChartSeries[0].series.RemoveAt(0);

                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }
            if (saChartSeries[1].bSeriesEnabled == true && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {

                saChartSeries[1].uiChartTimeBase = saChartSeries[1].uiChartTimeBase + fReadInter;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, (double)(saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
            }
            if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase = saChartSeries[2].uiChartTimeBase + fReadInter;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase,
                                                                                            (double)(saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }

        /// <summary>
        /// Keeps enough points for uiChartRange seconds plus 10%: a 60 s range at 1000 ms gives
        /// 60000 / 1000 * 110 / 100 = 66. With a zero interval the length stays as it was. Surplus
        /// old points are then removed; when the series is already shorter, the difference is
        /// negative and nothing is removed.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((((uint)(uiChartRange * 1000)) / ulReadInterval) * 110 / 100);          // 10% longer series in order to not display the front rolling part
            }

            ushort uiActualCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (uiActualCount - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        /// calibration logic
        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// Writes, then at once requests the same pointer, so the eCalibrationData reply updates
        /// that entry. Pointers above 255 are cut to their low byte.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_LORVOVEL_01.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Write only, with no read-back request.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Sends the save pointer with data 0. No read-back is requested.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)Protocol_LORVOVEL_01.eCalibrationPointersEvents.eEvtSaveCalibrationData, 0);
        }

        /// <summary>
        /// Toggles the local flag and sends enable or disable to match it. It then requests the
        /// debug status words, and returns the new local state.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled == true)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)(Protocol_LORVOVEL_01.eCalibrationPointersEvents.eEvtCalibrationModeEnable), (UInt16)Protocol_LORVOVEL_01.eCalibModeStatus.eCalibModeEnable);
                SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.edebugChannelStatuswords, 0);
            }
            else if (bCalibrationModeEnabled == false)
            {
                SerialCom_LORVOVEL_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)(Protocol_LORVOVEL_01.eCalibrationPointersEvents.eEvtCalibrationModeEnable), (UInt16)Protocol_LORVOVEL_01.eCalibModeStatus.eCalibModeDisable);
                SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.edebugChannelStatuswords, 0);
            }
            return bCalibrationModeEnabled;

        }

        /// <summary>
        /// Clears only the local flag. Nothing is sent, so the device stays in whatever mode it was
        /// in.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// One request per array element, for pointers 0 to Length - 1. Each reply is stored
        /// through UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_LORVOVEL_01.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        /// low level (functions like message generation, crc, etc)
        /// Thread specific area... 
        /// read timer 
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer disables itself on the first tick after bReadEndless goes false, and that
            // tick does not read.
            tmrRead.IsEnabled = bReadEndless;

            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        /// Overrided functions area begin
        /// threading of RxMsgExecuteThread
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Stores the caller's array reference, not a copy, at this instance's head. When the
            // buffer is full the new event is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // Example: with head 19 and tail 0, (19 + 1) % 20 = 0 equals the tail, so the event
            // was dropped above. With tail 5, the event goes into slot 19 and the head wraps to 0.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // bRxMsgExecuteThreadEnable comes from the base class. Once it is false the timer
            // stops itself, and only DeviceInitialize starts it.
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
        /// Stops reply decoding and periodic reads. Events already queued stay in the ring buffer.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// common callback for both bus (there is no bus id involved)
        /// take the msg event data and command and execute it ... free of charge if no event in buffer
        public void ExecuteRxedMessages()
        {
            // Handles at most one queued reply per call, the one at the tail. The tail advances
            // even when no case matches, so unrecognised frames are discarded. The low-code branch
            // extracts a 16-bit value per channel and updates the monitor array, DevReadBackData
            // and the log row. The other branch hands the frame to the EEPROM, calibration, debug
            // or bootloader handling.
            byte bChannel_eventcode = 0;
            byte bChannel_id = 0;
            // Receives an output that nothing here reads.
            byte waste;

            // Only element 1 is used, as the out target for the calibration pointer.
            byte[] lBaRxData = new byte[2];
            UInt16 lUiRxData = 0;
            /// all full data in uint16
            double lDbRxData = 0;
            /// converted all data send to gui

            /// event channel buffer Tail - Head
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                /// channel codes below 230 carry plain channel read back values
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bChannel_eventcode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // The search covers the first 29 entries of Protocol_LORVOVEL_01.saChannels, so
                    // that table must hold at least 29. A code with no match leaves bChannel_id at
                    // 0 and is dispatched as whichever eChannelIdx member has value 0.
                    for (int i = 0; i < 29; i++)
                    {
                        if (bChannel_eventcode == Protocol_LORVOVEL_01.saChannels[i].bChannel_code)
                        {
                            bChannel_id = Protocol_LORVOVEL_01.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannel_id)
                    {
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.evinL1:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVinL12)].uiVal = lUiRxData;
                            DevReadBackData.uiVinL1 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVin1)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.evinL2:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVinL23)].uiVal = lUiRxData;
                            DevReadBackData.uiVinL2 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVin2)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.evinL3:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVinL31)].uiVal = lUiRxData;
                            DevReadBackData.uiVinL3 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVin3)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.efreqL1:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eFreqL12)].uiVal = lUiRxData;
                            DevReadBackData.uiFreqL1 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eFreq1)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.efreqL2:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eFreqL23)].uiVal = lUiRxData;
                            DevReadBackData.uiFreqL2 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eFreq2)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.efreqL3:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eFreqL31)].uiVal = lUiRxData;
                            DevReadBackData.uiFreqL3 = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eFreq3)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eVout_calc:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            // Scaled by the channel's uiUnit for display and charting, while the
                            // log gets the raw count. With a uiUnit of 100, a raw 2750 shows as
                            // 27.5 and is logged as 2750.
                            lDbRxData = (double)lUiRxData / (double)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eVout_calc].uiUnit);

                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVout)].uiVal = lDbRxData;

                            DevReadBackData.uiVout = lDbRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVout)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eIout1:
                            lDbRxData = (double)(SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste) / (double)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eIout2].uiUnit));

                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eIoutB1)].uiVal = lDbRxData;

                            DevReadBackData.uiIoutB1 = lDbRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eIout1)].sVal = lDbRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eIout2:
                            lDbRxData = (double)(SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste) / (double)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eIout2].uiUnit));

                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eIoutB2)].uiVal = lDbRxData;
                            DevReadBackData.uiIoutB2 = lDbRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eIout2)].sVal = lDbRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eVInt:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            // Same split as Vout: scaled for display and the chart, raw in the
                            // log.
                            lDbRxData = (double)lUiRxData / (double)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eVInt].uiUnit);

                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVint)].uiVal = lDbRxData;
                            DevReadBackData.uiVint = lDbRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVint)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.ePout:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.ePout)].uiVal = lUiRxData;
                            DevReadBackData.uiPout = lUiRxData.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.ePout)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.ethermistorTamb:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eTamb)].uiVal = lUiRxData;
                            DevReadBackData.uiTamb = lUiRxData.ToString();
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eTemp1)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.ethermistorTsec:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eTsec)].uiVal = lUiRxData;
                            DevReadBackData.uiTsec = lUiRxData.ToString();

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eTemp2)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eVref:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);

                            if (lUiRxData == 0xFFFF)
                            {
                                /// discard the value, as the ps was busy and meesage was not sent 
                                break;
                            }

                            // 1000 / uiUnit is integer division and runs first, so a uiUnit that
                            // does not divide 1000 loses precision: 3 gives 333. The display value
                            // below uses floating-point division and two decimals.
                            ulVref = (uint)(lUiRxData * (1000 / (int)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eVref].uiUnit)));
                            lDbRxData = (double)lUiRxData / (double)(Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eVref].uiUnit);

                            saMonitorReadBackValues[(int)(eReadbackValueIdx.eVref)].uiVal = lDbRxData;
                            DevReadBackData.uiVref = lDbRxData.ToString("0.00");
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eVref)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eErrorIndicator1:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);

                            DevReadBackData.uiErrorIndicator1 = lUiRxData;

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eErrorIndicator1)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eErrorIndicator2:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);

                            DevReadBackData.uiErrorIndicator2 = lUiRxData;

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eErrorIndicator2)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.ewarningIndicator:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);

                            DevReadBackData.uiWarningIndicator = lUiRxData;

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eWarningIndicator)].sVal = lUiRxData.ToString();
                            }
                            break;

                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);

                            DevReadBackData.uiControlWord = lUiRxData;
                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eControlWordIndicator)].sVal = lUiRxData.ToString();
                            }
                            // Refreshes the cached stand-by, inhibit and two-phase flags from the
                            // device, undoing any local toggle the device did not take.
                            UpdateControlWord(lUiRxData);

                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.estatusWord:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            DevReadBackData.uiStatusWord = lUiRxData;

                            if (bEnableLogToFile)
                            {
                                LogToFile.saFileLogValues[(int)(LogFile_LORVOVEL_01.eFileLogValueType.eStatusWordIndicator)].sVal = lUiRxData.ToString();
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.enumberOfFirmware:
                            // Raw revision word, low byte from index 6 and high byte from index 7.
                            // It is stored only in search results; outside a search the display
                            // text comes from RxMsg_SendFwValue.
                            lUiRxData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // During a bus search, every firmware reply adds a line to the status
                            // log and a row with its source address to DevicesConnectedList.
                            if (bSearchEnabled == false)
                            {
                                DevReadBackData.sFWrev = SerialCom_LORVOVEL_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            }
                            else
                            {
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString()
                                    + "         Fw Rev: " + SerialCom_LORVOVEL_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste), (ushort)upLabelLog.eConsole);
                                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice() { sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = lUiRxData, bSelected = false });
                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }
                            break;
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eAddress:
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            // A reply equal to the current address keeps it; any other value sets
                            // bDevAddr to 0.
                            if (bDevAddr == (byte)lUiRxData)
                            {
                                bDevAddr = (byte)lUiRxData;
                            }
                            else
                            {
                                bDevAddr = 0x00;
                            }

                            break;
                    }
                }
                else /// eeprom, calibration, debug and bootloader replies
                {
                    /// get the array length
                    bChannel_eventcode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // Same code-to-id lookup as the low-code branch. An unmatched code leaves
                    // bChannel_id at 0 here too.
                    for (int i = 0; i < 29; i++)
                    {
                        if (bChannel_eventcode == Protocol_LORVOVEL_01.saChannels[i].bChannel_code)
                        {
                            bChannel_id = Protocol_LORVOVEL_01.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannel_id)
                    {
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eEepromRead:
                            // EEPROM replies append rows starting at the address returned through
                            // lUiRxData. Raw and normal reads are handled alike.
                            AddEepromData(SerialCom_LORVOVEL_01.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste, out lUiRxData), lUiRxData);
                            break;

                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eEepromReadRaw:
                            AddEepromData(SerialCom_LORVOVEL_01.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste, out lUiRxData), lUiRxData);
                            break;

                        ///calibration pointers
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eCalibrationData:
                            // The calibration pointer comes back through lBaRxData[1] and selects
                            // the entry to update.
                            lUiRxData = SerialCom_LORVOVEL_01.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste, out lBaRxData[1]);
                            UpdateCalibrationData(lUiRxData, lBaRxData[1]);

                            break;

                        ///debug and gpio stats
                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.edebugChannelStatuswords:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_LORVOVEL_01.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            break;

                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eDebugGPIOStatusWord:
                            DevReadBackData.uiaDebugGpioStatus = SerialCom_LORVOVEL_01.RxMsg_ReadGPIOStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out waste);
                            break;

                        case (byte)Protocol_LORVOVEL_01.eChannelIdx.eFirmwareOperation:
                            // In broadcast mode the source address is passed as well, so
                            // BootloaderBroadcast can tell the devices apart. With neither loader
                            // set, the reply is dropped.
                            if (Bootloader != null || BootloaderBroadcast != null)
                            {
                                if (bBroadCastEnabled == false)
                                {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                                else
                                {
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;
                    }
                }

                /// advance the buffer tail
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }

            }
        }
        /// Thread specific area... 


        // extended base class
        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        public override void StopCommunication()
        {
            // Endless reading is stopped first and the view's read-back controls re-enabled.
            // Pending transmits are then dropped, serial traffic is disabled and the read and
            // write thread flags are cleared.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }

            SerialCom_LORVOVEL_01.ResetTxBuffer();

            ///stop serial comm
            SerialCom_LORVOVEL_01.EnableSerialCom(false);

            /// stop the threads
            SerialCom_LORVOVEL_01.bReadThreadEnable = false;
            SerialCom_LORVOVEL_01.bWriteThreadEnable = false;
        }


        // in case the main app window is closed
        public override void Close()
        {
            // Same shutdown as StopCommunication, without clearing the transmit buffer or stopping
            // endless reads. Any exception from closing the log is swallowed.
            SerialCom_LORVOVEL_01.EnableSerialCom(false);
            SerialCom_LORVOVEL_01.bReadThreadEnable = false;
            SerialCom_LORVOVEL_01.bWriteThreadEnable = false;

            /// close the file if logging
            try
            {
                if (bEnableLogToFile == true)
                {
                    LogToFile.CloseFile();
                }

            }
            catch { }
        }

        public override void EnableCommunication()
        {
            // Serial traffic is enabled before the base class runs its own enabling.
            SerialCom_LORVOVEL_01.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// Overrided functions area end

        public void SearchBus()
        {
            // Starts only when no search is running. It stops every device's communication, waits
            // 500 ms, re-enables communication, clears the device list and lets tmrSearch probe
            // from address 1. The firmware case in ExecuteRxedMessages collects the results.
            if (!bSearchEnabled && !tmrSearch.IsEnabled)
            {
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep((int)(500));
                EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 0x01;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", (ushort)(upLabelLog.eConsole));
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Steps only while SerialCom_LORVOVEL_01.bRxEnable is false, so one 10 ms tick may send
            // nothing.
            if (bSearchEnabled && SerialCom_LORVOVEL_01.bRxEnable == false)
            {
                // Addresses 1 to 127 get one firmware request each. Progress after the increment
                // is address * 100 / 127: 64 gives 50 and 128 gives 100.
                if (bAddressToSearch < 128)
                {
                    SerialCom_LORVOVEL_01.TxMsg_ReadChnannelVal(bAddressToSearch, (ushort)Protocol_LORVOVEL_01.eChannelIdx.enumberOfFirmware, 0);
                    bAddressToSearch++;
                    ucDeviceTCP.UpdateProgressBar((ushort)(bAddressToSearch * 100 / 127));
                }
                else if (bAddressToSearch >= 128 && bAddressToSearch < 150)
                {
                    // 22 idle steps (128 to 149) that send nothing and only delay the end check.
                    bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so late firmware
                    // replies still join the list before the search ends.
                    if (SerialCom_LORVOVEL_01.NoMoreMessagesExpected() == true)
                    {
                        bSearchEnabled = false;
                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", (ushort)upLabelLog.eConsole);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), (ushort)upLabelLog.eConsole);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", (ushort)upLabelLog.eConsole);
                    }
                }

            }
        }

        /// <summary>
        /// Element i of bControlWordBits sets bit i, so the array needs at least 16 entries;
        /// elements 0 and 4 true give 0x0011, sent as {0x00, 0x11}. In all-devices mode each listed
        /// address string must parse as a byte, or Convert.ToByte throws after the earlier devices
        /// were already written.
        /// </summary>
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWord = 0;
            byte[] baData = new byte[2];

            for (int i = 0; i < 16; i++)
            {
                uiControlWord = (UInt16)(uiControlWord | (UInt16)(Convert.ToInt32(bControlWordBits[i]) << ((byte)i)));    // i index is power two like, 1. 2, 4, 8, etc
            }

            baData[0] = (byte)(uiControlWord >> 8 & 0xFF);
            baData[1] = (byte)(uiControlWord >> 0 & 0xFF);
            ucDeviceTCP.UpdateStatusLog("--------------------", (ushort)upLabelLog.eConsole);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", (ushort)upLabelLog.eConsole);
            if (bSetToAllDevices)
            {
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, (ushort)upLabelLog.eConsole);
                    SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(System.Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), (ushort)upLabelLog.eConsole);
                SerialCom_LORVOVEL_01.TxMsg_WriteChnannelVal(bDevAddr, (ushort)Protocol_LORVOVEL_01.eChannelIdx.econtrolWord, baData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", (ushort)upLabelLog.eConsole);
        }
        /// Broadcast
        public void AddDeviceToUploadList(byte bAddress)
        {
            // Entries added here are what RunUpload turns into the broadcast address list.
            // Duplicates are not filtered.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice()
            {
                sAddress = bAddress.ToString(),
                uiFwRevision = 0,
                bSelected = false
            });
        }

        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            return (UInt16)(DevReadBackData.DevicesConnectedList.Count());
        }

        /// <summary>
        /// Stops every device's communication and clears the transmit buffer, switches this
        /// instance to broadcast mode and re-enables communication. It then hands
        /// BootloaderBroadcast the listed addresses in list order, so BootloaderBroadcast must be
        /// set before this call.
        /// </summary>
        public void RunUpload()
        {
            int i;
            for (i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_LORVOVEL_01.ResetTxBuffer();
            }

            // ok to add a new variable for broadcast like GUI BroadCast = 1/0 , than variable from parent = current address  
            bBroadCastEnabled = true;

            EnableCommunication();

            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] baAddressesToReceive = new byte[DevReadBackData.DevicesConnectedList.Count];

                for (i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    baAddressesToReceive[i] = System.Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(baAddressesToReceive);
            }
        }

        /// <summary>
        /// Communication is stopped before the loader chosen by bBroadCastEnabled is told to break.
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
            // Cleared so later bootloader replies route to the single-device loader, only when
            // one exists, so the next Upload never selects a missing one.
            if (Bootloader != null)
                bBroadCastEnabled = false;
        }
        /// Out of Broadcast
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            // Applies the interval to tmrRead through the property. A value of 0 also ends endless
            // reading, and the next tick disables the timer.
            ulReadInterval = ulSetReadInterval;

            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }

    }
}
