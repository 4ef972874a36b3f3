/*
 * Holds the state of one device instance: its protocol constants, UI-facing flags, read timers,
 * chart series, monitor values and the ring buffer of received events. The partial class's other
 * half fills and drains this state. AddRxedEvent writes into saDeviceRxMsgEventsBuf at the head
 * index, and ExecuteRxedMessages reads from the tail index and updates saMonitorReadBackValues and
 * DevReadBackData. UpdateChart then copies values from saMonitorReadBackValues into the three
 * saChartSeries. The private flags sit behind plain get/set properties, and only ulReadInterval
 * does anything extra when it is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;


namespace JalraRen
{
    namespace TCP3500_1024G
    {
        public partial class Device_TCP3500_1024G : Device_Template
        {
            public const bool GUI_FOR_CUSTOMER = true;
            public const bool GUI_FOR_RENVILIN_INTERNAL = false;

            /// <summary>
            /// Replies on the bootloader channel go here when bBroadCastEnabled is false, and to
            /// BootloaderBroadcast when it is true. Either field may be null, and
            /// ExecuteRxedMessages checks for that before passing a reply on.
            /// </summary>
            public Bootloader_TCP3500_1024G Bootloader;
            public Bootloader_TCP3500_1024G_Broadcast BootloaderBroadcast;
            public System.Threading.Thread RxMsgExecuteThread;

            private const bool SAVE_VOUT_TO_EEPROM = true;
            private const bool NO_SAVE_VOUT_TO_EEPROM = false;

            public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }
            public uint ulReadInterval
            {
                get
                {
                    return _ulReadInterval;
                }
                // A value of 0 stands for "no periodic reading". ClearErrors, ReadDeviceData and
                // SetSeriesLength test for 0 before using the interval.
                set
                {
                    _ulReadInterval = value;
                    // The read timer picks up the new interval at once, so callers only need to
                    // set this property. It is also set to 0 when reading stops.
                    tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
                }
            }
            public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

            public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }
            public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }
            /// <summary>
            /// Holds the 2-phase state that the device last reported in status-word bit 7.
            /// CreateControlWord builds the outgoing bits from b2PhaseEnRequest, not from this
            /// flag.
            /// </summary>
            public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }
            public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }
            public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }
            /// <summary>
            /// Starts true. SetStandByAllConnectedPS flips it before each send, so the first call
            /// sends "disabled".
            /// </summary>
            public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
            /// <summary>
            /// Is true only while ClearErrors runs, so that the voltage frame it sends carries the
            /// clear request. Every other send gets false.
            /// </summary>
            public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }

            private bool _bCustomerOnly = false;
            public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }
            public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

            public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }
            public bool bSearchEnabled { get { return _bSearchEnabled; } set { _bSearchEnabled = value; } }

            public string[] Intervals { get { return sReadIntervals; } }

            public string[] GetChartReadValues { get { return sChartReadValues; } }

            /// <summary>
            /// Because one slot is always kept empty to tell full from empty, the event ring holds
            /// at most 19 unread events.
            /// </summary>
            public const byte DEV_RX_BUF_SIZE = 20;
            public const byte DEV_TX_BUF_SIZE = 20;
            /// <summary>
            /// ReadEeprom reads eight pages of 32 bytes to cover these 256 bytes. WriteEeprom and
            /// ClearEeprom send 16-byte half pages instead.
            /// </summary>
            public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
            public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
            public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

            /// <summary>
            /// Held per unit, so each instance of the device class has its own buffer.
            /// </summary>
            public Protocol_TCP3500_1024G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_1024G.RxMessage[DEV_TX_BUF_SIZE];
            /// <summary>
            /// Per-instance ring buffer of received events, used with this instance's own head and
            /// tail indexes below.
            /// </summary>
            public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

            public LogFile_TCP3500_1024G LogToFile = new LogFile_TCP3500_1024G();
            public EepromFile_TCP3500_1024G EepromFile = new EepromFile_TCP3500_1024G();





            private bool _bReadEndless = false;
            private bool _bLockThread = true;

            private uint _ulReadInterval = 0;
            private bool _bStandByEn = false;
            private bool _bInhibitEn = false;
            private bool _b2PhaseEn = false;
            private bool _b2PhaseEnRequest = false;
            private bool _bOutputEnAllConnectedPS = true;
            private bool _bClearErrorsAllConnectedPS = false;
            private bool _bOVPEn = false;


            public bool _bEnableLogToFile = false;
            private bool _bBroadCastEnabled = false;
            private bool _bSearchEnabled = false;
            /// <summary>
            /// The next bus address that tmrSearch_Tick polls. It runs from 1 up to 150, and only 1
            /// to 127 are actually sent.
            /// </summary>
            private byte bAddressToSearch = 0;
            private byte bAddressToSearchWithReplyReceived = 0;

            /// <summary>
            /// The tail is the next slot ExecuteRxedMessages reads and the head is the next slot
            /// AddRxedEvent writes. When the two are equal the ring is empty. Only those two
            /// methods should move them.
            /// </summary>
            public byte bDeviceRxMsgEventsBufTail = 0;
            public byte bDeviceRxMsgEventsBufHead = 0;

            public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
            public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

            /// <summary>
            /// Each tick runs ReadAllData, and its interval follows ulReadInterval. It stops itself
            /// once bReadEndless is cleared.
            /// </summary>
            public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
            /// <summary>
            /// Drains the received-event ring one event per tick.
            /// </summary>
            public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();
            /// <summary>
            /// Steps the bus search one address per tick while a search is active.
            /// </summary>
            public System.Windows.Threading.DispatcherTimer tmrSearch = new System.Windows.Threading.DispatcherTimer();

            /// <summary>
            /// This value is passed unchanged into every output-voltage frame this instance sends,
            /// except the global one.
            /// </summary>
            public bool bEnable2ndCOM = false;

            public bool bCalibrationModeEnabled = false;

            /// <summary>
            /// Index 0 to 2 is the chart number minus one. DeviceInitialize seeds each series with
            /// a placeholder point at (-1, -1).
            /// </summary>
            public ChartSeries[] saChartSeries = { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), 
                                                   new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), 
                                                   new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) }; //start Data
            /// <summary>
            /// This is a struct, so callers change array elements in place through
            /// saChartSeries[i].field. Copying an element into a local and changing that would not
            /// update the chart state. The series collection itself is shared by reference.
            /// </summary>
            public struct ChartSeries
            {
                public ObservableCollection<KeyValuePair<double, double>> series;
                /// <summary>
                /// An index into saMonitorReadBackValues. UpdateChart skips the series while the
                /// index is negative.
                /// </summary>
                public Int16 iSeriesSourceValIdx;
                /// <summary>
                /// The x coordinate of the last point, in seconds. Each UpdateChart call adds
                /// ulReadInterval / 1000 to it.
                /// </summary>
                public double uiChartTimeBase;
                public bool bSeriesEnabled;
                /// <summary>
                /// Integer part of the largest value plotted so far, plus one. It only grows until
                /// SetChartSeriesSource resets it to 0.
                /// </summary>
                public UInt16 uiMaxValue;
                /// <summary>
                /// The point cap that SetSeriesLength computes. It stays 0 until that method runs
                /// with a nonzero read interval.
                /// </summary>
                public UInt16 uiSeriesLength;

                /// <summary>
                /// The time base arrives as ushort and is widened into the double field. The
                /// maximum value and length always start at 0.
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
            }//end Data

            public BindingData DevReadBackData = new BindingData();
            public Eeprom EepromData = new Eeprom();

            /// <summary>
            /// The order must match the entries of saMonitorReadBackValues, because
            /// ExecuteRxedMessages indexes that array with these values. LogDataToFile also writes
            /// the entries to log columns in this order.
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
            /// baData is the whole received frame. ExecuteRxedMessages reads the channel code from
            /// byte 6 and, for the firmware reply, a value from bytes 6 and 7.
            /// </summary>
            public struct sRxMsgEvent
            {
                public byte bDevAddress;
                public byte bEventID;
                public byte[] baData;
            }

            /// <summary>
            /// One entry per eReadbackValueIdx value, in the same order, for 13 entries. uiVal
            /// holds the latest reading, which is scaled by the channel unit for Vout, Iout and
            /// Vint and raw for the others.
            /// </summary>
            public MonitorReadBackValue[] saMonitorReadBackValues = {
                                                new MonitorReadBackValue("Vin L12",    0,  0,  false),
                                                new MonitorReadBackValue("Vin L23",    0,  0,  false),
                                                new MonitorReadBackValue("Vin L31",    0,  0,  false),
                                                new MonitorReadBackValue("Freq L12",   0,  0,  false),
                                                new MonitorReadBackValue("Freq L23",   0,  0,  false),
                                                new MonitorReadBackValue("Freq L31",   0,  0,  false),
                                                new MonitorReadBackValue("Tamb",       0,  0,  false),
                                                new MonitorReadBackValue("Vout",       0,  0,  false),
                                                new MonitorReadBackValue("Iout",       0,  0,  false),
                                                new MonitorReadBackValue("Pout",       0,  0,  false),
                                                new MonitorReadBackValue("Vint",       0,  0,  false),
                                                new MonitorReadBackValue("Vref",       0,  0,  false),
                                                new MonitorReadBackValue("Tsec",       0,  0,  false),
                                                                        };
            /// <summary>
            /// This is a struct, so updates must go through saMonitorReadBackValues[i].uiVal
            /// directly; a copy would not change the stored value.
            /// </summary>
            public struct MonitorReadBackValue
            {
                public string sValName;
                public double uiVal;
                public UInt16 uiChartIdx;
                public bool bShowInChart;

                public MonitorReadBackValue(string _sValName, double _uiVal, UInt16 _uiChartIdx, bool _bShowInChart)
                {
                    sValName = _sValName;
                    uiVal = _uiVal;
                    uiChartIdx = _uiChartIdx;
                    bShowInChart = _bShowInChart;
                }
            }
            /// <summary>
            /// Both constructors set this view. The tab, chart, status-log and progress-bar calls
            /// all go through it.
            /// </summary>
            private ucDevice_TCP3500_1024G ucDeviceTCP;
        }

    }
}
