/*
 * Models one TCP3500 supply on a serial link. Requests go out through the static SerialCom_TCP3500
 * methods. Replies are queued by AddRxedEvent in a ring buffer and applied by ExecuteRxedMessages,
 * which a 10 ms dispatcher timer calls for one event per tick. From there they reach the readback
 * bindings, chart series, EEPROM table and log file. When bReadEndless is set, tmrRead calls
 * ReadAllData each interval. ReadAllData plots and logs the values already held before it sends
 * new requests, so each reply appears in the chart and log one cycle later. The control-word
 * setters and UpdateStatusWord share the standby, inhibit and 2-phase flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GardeRex_API;
using System.Threading;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// Per-device object: holds the address, the two timers, the reply queue and the state that the
    /// paired ucDevice_TCP3500 control reads and drives.
    /// </summary>
    public class Device_TCP3500 : Device_Template
    {
        #region Constants

        public const Boolean GUI_FOR_CUSTOMER = true;
        public const Boolean GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Backs bCustomerOnly. ReadEeprom and ClearEeprom pass it with every EEPROM request, and
        /// when it is true WriteEeprom uses it instead of the caller's flag.
        /// </summary>
        private Boolean _bCustomerOnly = false;

        /// <summary>
        /// Size of the reply ring saDeviceRxMsgEventsBuf. Because one slot is kept empty to tell
        /// full from empty, at most 19 events wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        public TCP3500.Protocol_TCP3500.RxMessage[] saTxMessageBuf = new TCP3500.Protocol_TCP3500.RxMessage[DEV_TX_BUF_SIZE];

        // address 'm' key to reset the device to default address - SAME AS IN PROGRAMMER UTILITY !!!!
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;

        // eeprom length needed for data stored for the batch programming
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        /// <summary>
        /// ReadEeprom and ClearEeprom step through the EEPROM in 8 blocks of this size, at offsets
        /// 0, 32, … 224, which covers the 256 bytes of DEV_EEPROM_LENGTH_IN_BYTES.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        /// <summary>
        /// Half of the 256-byte EEPROM length, i.e. 128.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = DEV_EEPROM_LENGTH_IN_BYTES / 2;


        #endregion

        /// <summary>
        /// ExecuteRxedMessages hands bootloader replies to this object when bBroadCastEnabled is
        /// false, and to BootloaderBroadcast when it is true; both stay null until set from
        /// outside.
        /// </summary>
        public Bootloader_TCP3500 Bootloader = null;
        public Bootloader_TCP3500_Broadcast BootloaderBroadcast = null;

        /// <summary>
        /// EnableLog replaces this instance when logging is switched on and sets it to null when
        /// logging is switched off. Every use in this class is guarded by bEnableLogToFile.
        /// </summary>
        public LogFile_TCP3500    LogToFile = new LogFile_TCP3500();
        /// <summary>
        /// Shared by ImportEepromTable and ExportEepromTable. Each call sets sFilePath before
        /// opening, so only one import or export can use it at a time.
        /// </summary>
        public EepromFile_TCP3500 EepromFile = new EepromFile_TCP3500();
        #region Private object constants & variables

        private bool     _bReadEndless               = false;
        /// <summary>
        /// Read period in milliseconds behind uiReadInterval. Zero turns ReadDeviceData into a
        /// single read, and UpdateChart and SetSeriesLength then leave the time base and series
        /// length unchanged.
        /// </summary>
        private UInt16   _uiReadInterval             = 0;  // 0 = disabled (ms)      
    
        private bool     _bLockThread             = true;  

        /// <summary>
        /// Local copies of the control-word bits. The setters toggle them before CreateControlWord
        /// packs them, and UpdateStatusWord overwrites standby, inhibit and 2-phase from each
        /// status reply.
        /// </summary>
        private bool     _bStandByEn              = false;
        private bool     _bInhibitEn              = false;
        private bool     _b2PhaseEn               = false;
        /// <summary>
        /// Bits 2 and 3 of the control word come from this request flag, not from _b2PhaseEn, which
        /// only mirrors status bit 7.
        /// </summary>
        private bool     _b2PhaseEnRequest        = false;
        /// <summary>
        /// Sent with every output-voltage message. ClearErrors raises it for one SetOutputVoltage
        /// call only.
        /// </summary>
        private bool     _bClearErrorsAllConnectedPS = false;
        private bool     _bOVPEn                  = false;        
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call toggles it to false and sends
        /// the output disabled.
        /// </summary>
        private bool     _bOutputEnAllConnectedPS   = true;


        public bool      _bEnableLogToFile        = false;
        private bool     _bBroadCastEnabled       = false;

        #endregion
        #region Public constants

        /// <summary>
        /// Choices the UI offers through GetReadIntervals.
        /// </summary>
        public String[]   sReadIntervals   = new String[]{"once", "250", "500", "1000", "2000", "5000"};
        /// <summary>
        /// Names the UI offers for chart sources through GetChartReadValues; their order differs
        /// from eReadbackValueIdx.
        /// </summary>
        public String[] sChartReadValues = new String[]{"Vin L12", "Vin L23", "Vin L31",
                                                        "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};

        /// <summary>
        /// Indexes saMonitorReadBackValues. The order must match that 13-entry array, and
        /// LogDataToFile writes entry i into log column i + 1.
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
        }

        /// <summary>
        /// The channels by the names UpdateReadValue and the requests use; each value is the
        /// SerialCom_TCP3500.eChannelID byte sent on the wire (the numbers ReadAllData sends).
        /// Nothing requests eOptionsWord and its case does nothing: it takes the one indicator
        /// channel no other member uses.
        /// </summary>
        public enum eChannel
        {
            eVout = SerialCom_TCP3500.eChannelID.CHNID_VOUT,
            eIout = SerialCom_TCP3500.eChannelID.CHNID_IOUT,
            ePout = SerialCom_TCP3500.eChannelID.CHNID_POUT,
            eVref = SerialCom_TCP3500.eChannelID.CHNID_VREF,
            eVinL1 = SerialCom_TCP3500.eChannelID.CHNID_VIN_L1,
            eVinL2 = SerialCom_TCP3500.eChannelID.CHNID_VIN_L2,
            eVinL3 = SerialCom_TCP3500.eChannelID.CHNID_VIN_L3,
            eFreqL1 = SerialCom_TCP3500.eChannelID.CHNID_FREQ_L1,
            eFreqL2 = SerialCom_TCP3500.eChannelID.CHNID_FREQ_L2,
            eFreqL3 = SerialCom_TCP3500.eChannelID.CHNID_FREQ_L3,
            eVint = SerialCom_TCP3500.eChannelID.CHNID_VINT,
            eStatusWord = SerialCom_TCP3500.eChannelID.CHNID_ERROR_INDICATOR1,
            eOptionsWord = SerialCom_TCP3500.eChannelID.CHNID_ERROR_INDICATOR2,
            eWarningIndicator = SerialCom_TCP3500.eChannelID.CHNID_WARNING_INDICATOR,
            eSetAddress = SerialCom_TCP3500.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eFWrevision = SerialCom_TCP3500.eChannelID.CHNID_FW_REV,
            eControlWord = SerialCom_TCP3500.eChannelID.CHNID_PSU_CONTROL,
            eDebug = SerialCom_TCP3500.eChannelID.CHNID_RSVD_TEST,
            eTamb = SerialCom_TCP3500.eChannelID.CHNID_TEMP_SENSOR0_AMBIENT,
            eTsec = SerialCom_TCP3500.eChannelID.CHNID_TEMP_SENSOR2_SECONDARY,
        }

        /// <summary>
        /// Calibration pointers: eCalibrLast is the count of constants (the 17 slots of
        /// uiaCalibrationConstantsValues).
        /// </summary>
        public enum eCalibr
        {
            eCalibrLast = SerialCom_TCP3500.eCalibConstID.CALIBID_COUNT,
        }

        #endregion
        #region Public Messages & Events

        /// <summary>
        /// Event IDs that AddRxedEvent stores and ExecuteRxedMessages switches on. eEvtGetVout,
        /// eEvtBldWrite and eEvtRxMsgEventCount do nothing there, so such events are only dequeued.
        /// </summary>
        public enum eRxMsgEvents 
        {
            eEvtGetVout             = 0,
            eEvtSendChannelVal      = 1,
            eEvtSendStatusWord      = 2,
            eEvtBldWrite            = 3,
            eEvtBldReply            = 4,
            eEvtSendEepromData      = 5,
            eEvtSendCalibrationData = 6,
            eEvtRxMsgEventCount     = 7,
        }

        /// <summary>
        /// One queued reply. baData holds the raw payload array as received; the SerialCom_TCP3500
        /// RxMsg_ parsers decode it when the event is executed.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte   bDevAddress;
            public byte   bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// The setter also retimes tmrRead by splitting milliseconds into seconds and milliseconds;
        /// for example, 2500 becomes 2 s + 500 ms. Setting the value does not start or stop the
        /// timer.
        /// </summary>
        public UInt16 uiReadInterval { get { return _uiReadInterval; } set { _uiReadInterval = value; tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);} }
        public Device_TCP3500.sRxMsgEvent[] saDeviceRxMsgEventsBuf = new Device_TCP3500.sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Drives endless reading. DeviceInitialize leaves it disabled, ReadDeviceData enables it,
        /// and tmrRead_Tick disables it again once bReadEndless is false.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Polls the reply ring every 10 ms. It runs for the whole life of the object unless
        /// bRxMsgExecuteThreadEnable is cleared or StopExecuteRxedMessage is called.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();

        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }

        /// <summary>
        /// Ring indices: head is the next slot AddRxedEvent writes and tail is the next slot
        /// ExecuteRxedMessages reads. Equal values mean the ring is empty.
        /// </summary>
        public byte       bDeviceRxMsgEventsBufTail;
        public byte       bDeviceRxMsgEventsBufHead;

        public Thread     RxMsgExecuteThread = null;

        public bool       bLockThread             { get  { return _bLockThread; }        set  { _bLockThread = value; } }

        public bool       bStandByEn            { get  { return _bStandByEn; }           set  { _bStandByEn = value; } }
        public bool       bInhibitEn            { get  { return _bInhibitEn; }           set  { _bInhibitEn = value; } }
        public bool       b2PhaseEn             { get  { return _b2PhaseEn; }            set  { _b2PhaseEn = value; } }
        public bool       b2PhaseEnRequest      { get  { return _b2PhaseEnRequest; }     set  { _b2PhaseEnRequest = value; } }
        public bool       bOVPEn                { get  { return _bOVPEn; }               set  { _bOVPEn = value; } }

        public bool       bOutputEnAllConnectedPS   { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }

        public bool       bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS= value; } }

        /// <summary>
        /// Passed through to every TxMsg_SetOutputVoltage call in this class.
        /// </summary>
        public bool       bEnable2ndCOM = false;

        public bool       bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }
        public bool       bCustomerOnly    { get { return _bCustomerOnly; }    set { _bCustomerOnly = value; } }

        public bool       bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }

        public String[]  GetReadIntervals { get { return sReadIntervals; } }
        public String[]  GetChartReadValues { get { return sChartReadValues; } }


        /// <summary>
        /// One chart trace. Because this is a struct, code must change it through
        /// saChartSeries[i].field; changes made to a copied local would be lost.
        /// </summary>
        public struct ChartSeries
        {
            /// <summary>
            /// Points as (time in seconds, value). DeviceInitialize seeds each series with a (-1,
            /// -1) point, and SetChartSeriesSource removes it when it clears the series.
            /// </summary>
            public ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues. A negative value makes UpdateChart skip this
            /// trace.
            /// </summary>
            public Int16  iSeriesSourceValIdx;
            /// <summary>
            /// Running time in seconds. UpdateChart adds uiReadInterval/1000 per call, and
            /// SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            /// <summary>
            /// Y-axis top passed to the control. UpdateChart raises it to the sample value + 1
            /// whenever a sample exceeds it.
            /// </summary>
            public UInt16  uiMaxValue;
            /// <summary>
            /// Point capacity set by SetSeriesLength. It stays 0 until that method runs with a
            /// nonzero read interval.
            /// </summary>
            public UInt16  uiSeriesLength;
            
            public ChartSeries(ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> _series,
                               Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled
                                ) 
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
        /// Three traces, for charts 1 to 3. SetChartSeriesSource and SetSeriesLength take the
        /// 1-based chart number and subtract 1.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] {new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false)};

        /// <summary>
        /// Display-side readback values. Most of them are formatted strings written by
        /// UpdateReadValue, UpdateStatusWord and the calibration and debug updates.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// EEPROM rows shown in the UI. Reads append to it, import replaces it, and WriteEeprom and
        /// ExportEepromTable take their bytes from it.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        public struct MonitorReadBackValue
        {
            public String sValName;
            /// <summary>
            /// Latest numeric value; UpdateChart plots it and LogDataToFile writes it.
            /// </summary>
            public double  uiVal;
            public UInt16  uiChartIdx;
            public Boolean bShowInChart;

            public MonitorReadBackValue(String _sValName, double _uiVal, UInt16 _uiChartIdx, Boolean _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }


        }
        /// <summary>
        /// Slot k must hold the value named by eReadbackValueIdx k. UpdateReadValue writes these
        /// slots, and UpdateChart and LogDataToFile read them by position.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[13]{new MonitorReadBackValue("Vin L12", 0, 0, false), //eVinL12
                                                                                             new MonitorReadBackValue("Vin L23", 0, 0, false), //eVinL23
                                                                                             new MonitorReadBackValue("Vin L31", 0, 0, false), //eVinL31
                                                                                             new MonitorReadBackValue("Freq L12", 0, 0, false), //eFreqL12
                                                                                             new MonitorReadBackValue("Freq L23", 0, 0, false), //eFreqL23
                                                                                             new MonitorReadBackValue("Freq L31", 0, 0, false), //eFreqL31
                                                                                             new MonitorReadBackValue("Tamb", 0, 0, false), //eTamb
                                                                                             new MonitorReadBackValue("Vout", 0, 0, false), //eVout
                                                                                             new MonitorReadBackValue("Iout", 0, 0, false), //eIout
                                                                                             new MonitorReadBackValue("Pout", 0, 0, false), //ePout
                                                                                             new MonitorReadBackValue("Vint", 0, 0, false), //eVint
                                                                                             new MonitorReadBackValue("Vref", 0, 0, false), //eVref
                                                                                             new MonitorReadBackValue("Tsec", 0, 0, false), //eTsec
                                                                                            };




        #endregion

        /// <summary>
        /// The control this device drives for tabs and chart axes. Both constructors set it
        /// together with the base ucDevice.
        /// </summary>
        private ucDevice_TCP3500 ucDeviceTCP;
        #region Public constructors

        /// <summary>
        /// Uses the given control, or a parameterless ucDevice_TCP3500 when ucDev is null. The
        /// timers are set up before the control is bound.
        /// </summary>
        public Device_TCP3500(ucDevice_TCP3500 ucDev, byte bDeviceAddress)
        {
            bDevAddr        = bDeviceAddress;

            DeviceInitialize();

            ucDeviceTCP     = ucDev ?? new ucDevice_TCP3500();
            ucDevice        = ucDeviceTCP;
        }

        /// <summary>
        /// Creates its own control and passes this device to it, so the control can call back into
        /// the object it belongs to.
        /// </summary>
        public Device_TCP3500(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            DeviceInitialize();

            ucDevice = new ucDevice_TCP3500(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_TCP3500)ucDevice;
        }



        #endregion

        /// <summary>
        /// Both constructors call this. Calling it again would add a second Tick handler to each
        /// timer, so every tick would run its handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable  = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            // Start followed by IsEnabled = false leaves the timer configured but stopped until
            // ReadDeviceData enables it.
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the dispatcher running both timers,
            // which is the thread that built this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            // Goes through the property, so tmrRead's interval is set again to 1000 ms.
            uiReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Placeholder points, so each chart starts with one entry before any source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

        }


        #region Public methods

        /// <summary>
        /// Remembers the tab in the base field bLastSelectedTab after switching the control.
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

        /// <summary>
        /// Always sends with the output enabled, together with the current clear-errors and
        /// second-COM flags.
        /// </summary>
        public void SetOutputVoltage(UInt16 uiVoltage)
        {
            SerialCom_TCP3500.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM);
        }
        /// <summary>
        /// Flips the shared output-enable flag and sends voltage 0 with it. No device address goes
        /// into that message, while the status request after it goes to bDevAddr only.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;

            SerialCom_TCP3500.TxMsg_SetOutputVoltage(0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);
        }
        /// <summary>
        /// The value returned is the requested state. When the status reply is handled,
        /// UpdateStatusWord overwrites bStandByEn with the state the device reports.
        /// </summary>
        public Boolean SetStandBy()
        {
            UInt16 uiVal = 0;

            bStandByEn = !bStandByEn;

            uiVal = CreateControlWord(false);

            // The last argument is 128 on every write in this class (control word, address,
            // calibration) and 0 on plain reads.
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, uiVal, 128); //write control word
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);//read status world after 100ms delay
           
            return bStandByEn;
        }
        public Boolean SetInhibit()
        {
            UInt16 uiVal = 0;

            bInhibitEn = !bInhibitEn;

            uiVal = CreateControlWord(false);

            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, uiVal, 128); //write control word
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);//read status world after 100ms delay

            return bInhibitEn;
        }
        /// <summary>
        /// Toggles the reported flag and the request flag together. Only the request flag reaches
        /// the control word, through bits 2 and 3.
        /// </summary>
        public Boolean Set2Phase()
        {
            UInt16 uiVal = 0;

            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;

            uiVal = CreateControlWord(false);

            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, uiVal, 128); //write control word
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);//read status world after 100ms delay
            return b2PhaseEn;
        }
        /// <summary>
        /// Resends the current flags unchanged, with bit 15 set by CreateControlWord(true).
        /// </summary>
        public Boolean SaveControlConfiguration()
        {
            UInt16 uiVal = 0;

            uiVal = CreateControlWord(true);


            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, uiVal, 128); //write control word
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);//read status world after 100ms delay

            return true;
        }
        public Boolean SetOVP()
        {
            UInt16 uiVal = 0;

            bOVPEn = !bOVPEn;

            uiVal = CreateControlWord(false);

            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, uiVal, 128); //write control word
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);//read status world after 100ms delay
            return bOVPEn;
        }

        /// <summary>
        /// Packs the flags: bit 0 standby, bit 1 inhibit, bit 2 2-phase request, bit 3 its inverse,
        /// bit 4 OVP, bit 15 save. Bits 2 and 3 are complements, so exactly one of them is set. For
        /// example, standby on, inhibit off, request off and OVP on give 0x0019, and 0x8019 with
        /// bSave.
        /// </summary>
        UInt16 CreateControlWord(Boolean bSave)
        {
            UInt16 uiVal = 0;

            uiVal |= Convert.ToUInt16(bStandByEn);
            uiVal |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiVal |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiVal |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiVal |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave)
                uiVal |= 0x8000;

            return uiVal;
        }

        /// <summary>
        /// Sends the last Vref readback back as the output voltage while the clear-errors flag is
        /// raised for that one message. If uiVref is text Convert.ToUInt16 cannot parse, it throws
        /// before the flag is lowered, and the flag stays true for later messages.
        /// </summary>
        public Boolean ClearErrors()
        {
                bClearErrorsAllConnectedPS = true;

                // Without endless reading, Vref is requested and waited for here. ReadVout sleeps
                // 200 ms, then one queued event, the oldest, is executed, followed by another 200
                // ms pause.
                if (uiReadInterval == 0)
                {
                    ReadVout();
                    ExecuteRxedMessages();
                    System.Threading.Thread.Sleep(200);
                }

                SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref));
                bClearErrorsAllConnectedPS = false;
                return true;
        }

        #endregion
        #region Public methods called after received messages

        /// <summary>
        /// Copies status bits 5, 6 and 7 into inhibit, standby and 2-phase; for example, 0x0060
        /// sets inhibit and standby and clears 2-phase. The 2-phase request flag and OVP are left
        /// alone, so the next control word still carries them.
        /// </summary>
        public Boolean UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);
            return true;
        }
        /// <summary>
        /// Builds four 16-bit words from the first 8 bytes, high byte first; for example, bytes
        /// 0x12, 0x34 become 0x1234. A shorter array throws IndexOutOfRangeException.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            ushort[] uiaStatus = new ushort[4];

            for (int i = 0; i < 4; i++)
            {
                uiaStatus[i] = (ushort)((baStatus[2*i] << 8) + baStatus[2*i+1]);
            }

            DevReadBackData.uiaDebugStatusWords = uiaStatus;
            
        }
        /// <summary>
        /// Appends one row per byte. The row address is bAddress + offset computed as an int, so it
        /// does not wrap: 250 + 10 gives "260". Hex is written without padding, so 10 shows as "A".
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {
            for (int i = 0; i < baStatus.Length; i++)
            {
                this.EepromData.EepromContent.Add(new EepromData() { sAddress = (bAddress + i).ToString("D"), sValHex = (baStatus[i]).ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = (baStatus[i]).ToString("D") });
            }
        }

        /// <summary>
        /// Treats the row index as the EEPROM address, which holds when the rows were filled in
        /// address order from 0. An address past the last row is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
                this.EepromData.EepromContent[(int)bAddress] = new EepromData() { sAddress = bAddress.ToString("D"), sValHex = (bVal).ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = (bVal).ToString("D") };

        }

        /// <summary>
        /// The table is cleared first, so every false return leaves it empty. The decimal column
        /// keeps the file text as read, and the hex and ASCII columns are derived from it by
        /// Convert.ToByte.
        /// </summary>
        public Boolean ImportEepromTable(String sFileName)
        {
            EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false) == true)
            {

                EepromFile.ReadData();

                // More than 256 entries is rejected before any row is added.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;

                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        this.EepromData.EepromContent.Add(new EepromData() { sAddress = EepromFile.saAddress[i],
                                                                             sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), 
                                                                             sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(), 
                                                                             sValDec = EepromFile.saValue[i] });
                    }
                    catch (Exception)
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
        /// Writes one line per table row. Only columns 0, 5 and 6 of saFileEepromLineValues
        /// (address, hex, decimal) are refreshed per row; the other columns keep whatever they last
        /// held.
        /// </summary>
        public Boolean ExportEepromTable(String sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true) == true)
            {
                try
                {
                    EepromFile.WriteHeader();

                    for (int i = 0; i < this.EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[i].sValDec;

                        EepromFile.WriteData();
                    }

                    EepromFile.CloseFile();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }


        /// <summary>
        /// Routes a channel value to the monitor slot, the display binding and, when logging, the
        /// log column. Vout and Vint are divided by 1000 and Iout by 100. The monitor slot gets
        /// integer division while the display gets a double: a raw Vout of 48250 charts as 48 and
        /// shows as "48.25".
        /// </summary>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue)
        {
            switch ((eChannel)bChannel)
            {
                case eChannel.eVinL1:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiValue;
                    DevReadBackData.uiVinL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVinL12].sVal= uiValue.ToString();
                    break;
                case eChannel.eVinL2:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiValue;
                    DevReadBackData.uiVinL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVinL23].sVal = uiValue.ToString();
                    break;
                case eChannel.eVinL3:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiValue;
                    DevReadBackData.uiVinL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVinL31].sVal = uiValue.ToString();
                    break;
                case eChannel.eFreqL1:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = uiValue;
                    DevReadBackData.uiFreqL1 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eFreqL12].sVal = uiValue.ToString();
                    break;
                case eChannel.eFreqL2:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiValue;
                    DevReadBackData.uiFreqL2 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eFreqL23].sVal = uiValue.ToString();
                    break;
                case eChannel.eFreqL3:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiValue;
                    DevReadBackData.uiFreqL3 = uiValue.ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eFreqL31].sVal = uiValue.ToString();
                    break;
                case eChannel.eVout:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = uiValue/1000;
                    DevReadBackData.uiVout = ((double)uiValue / 1000).ToString(); 
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVout].sVal = ((double)uiValue / 1000).ToString();
                    break;
                case eChannel.eIout:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = uiValue/100;
                    DevReadBackData.uiIout = ((double)uiValue / 100).ToString(); 
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eIout].sVal = ((double)uiValue / 100).ToString();
                    break;
                case eChannel.eVint:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = uiValue/1000;
                    DevReadBackData.uiVint = ((double)uiValue / 1000).ToString();
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVint].sVal = ((double)uiValue / 1000).ToString();
                    break;
                case eChannel.ePout:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = uiValue;
                    DevReadBackData.uiPout = ((double)uiValue).ToString();
                    
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.ePout].sVal = ((double)uiValue).ToString();
                    break;
                case eChannel.eTamb:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = uiValue;
                    DevReadBackData.uiTamb = uiValue.ToString();
                    
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eTamb].sVal = uiValue.ToString();
                    break;
                case eChannel.eTsec:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = uiValue;
                    DevReadBackData.uiTsec = uiValue.ToString();
               
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eTsec].sVal = uiValue.ToString();
                    break;
                case eChannel.eVref:
                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = uiValue;
                    DevReadBackData.uiVref = uiValue.ToString();
              
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVref].sVal = uiValue.ToString();
                    break;
                // The status and warning indicators, the control word, the FW revision, the debug
                // value and the address reply update bindings or the address only, never
                // saMonitorReadBackValues, so they cannot be charted.
                case eChannel.eStatusWord:
                    DevReadBackData.uiErrorIndicator1 = uiValue;
                    
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eError1].sVal = uiValue.ToString();

                    break;
                case eChannel.eOptionsWord:
           

                    break;
                case eChannel.eWarningIndicator:
                    DevReadBackData.uiWarningIndicator = uiValue;
                   
                    if (bEnableLogToFile) 
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eWarning1].sVal = uiValue.ToString();
                    break;

                case eChannel.eControlWord:
                    DevReadBackData.uiControlWord = uiValue;
                    if (bEnableLogToFile)
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.ePSUControlWord].sVal = uiValue.ToString();
                    break;
                case eChannel.eFWrevision:
                    // Uses only the low byte: the high nibble gives the major number and the low
                    // nibble the minor, so 0x23 shows as "2.3".
                    DevReadBackData.sFWrev = ((uiValue & 0xF0) >> 4).ToString() + "." + (uiValue & 0x0F).ToString();
                    break;
                case eChannel.eDebug:
                    DevReadBackData.sDebug = uiValue.ToString();
                    break;
                // A reply equal to the current address keeps it; any other value resets bDevAddr
                // to 0.
                case eChannel.eSetAddress:
                    if (bDevAddr == (byte)uiValue)
                        bDevAddr = (byte)uiValue;
                    else
                        bDevAddr = 0x00;
                    break;
                default:
                    break;

            }
        }
        /// <summary>
        /// Pointers from eCalibrLast upward are dropped. The array is fetched, changed in one slot
        /// and assigned back to DevReadBackData.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < (byte)eCalibr.eCalibrLast)
            {
                UInt16[] uiValues = DevReadBackData.uiaCalibrationConstantsValues;
                uiValues[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiValues;
            }
        }


        #endregion

        /// <summary>
        /// Returns false without sending anything when serial communication is disabled. Endless
        /// mode needs both bReadEndless and a nonzero interval; otherwise one read is done with the
        /// log opened and closed around it.
        /// </summary>
        public Boolean ReadDeviceData()
        {
            if (!SerialCom_TCP3500.bSerialComEnabled)
            {
                return false;
            }
            if (bReadEndless && (uiReadInterval > 0))
            {
                // Turns tmrRead on; each later tick calls ReadAllData until bReadEndless is
                // cleared.
                tmrRead.IsEnabled = true;
                if (bEnableLogToFile) // open file only once before reading data endless
                    LogToFile.OpenFile(true);

                ChartLogInit();
                ReadAllData();
            }
            else
            {
                if (bEnableLogToFile)
                    LogToFile.OpenFile(true);
              
                ReadAllData();

                if (bEnableLogToFile) // close the file - no reading endlesslly is opened
                    LogToFile.CloseFile();
            }

            return true;
        }


        /// <summary>
        /// Setting the interval to 0 also zeroes tmrRead's interval. With bReadEndless false, the
        /// next tick disables the timer without reading.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // disable continious reading
            uiReadInterval = 0;
            bReadEndless = false;

            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }
        /// <summary>
        /// The values plotted and logged here come from replies to earlier requests. The requests
        /// sent at the end update them only when ExecuteRxedMessages later handles the replies.
        /// </summary>
        public void ReadAllData()
        {

            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            UpdateChart();

            LogDataToFile();

            // Seventeen channel reads in a fixed order, followed by a status-word request with
            // 0xFFFF; replies are queued and handled one per 10 ms tick.
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 5, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 6, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 7, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 8, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 9, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 10, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 1, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 2, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 3, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 4, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 11, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 16, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 32, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 34, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 18, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 22, 0, 0);
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, 31, 0, 0);
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr, 0xFFFF);
        }
        /// <summary>
        /// Returns DevReadBackData.uiVref as it stands after the pause. It holds the new value only
        /// if the reply has already been executed from the ring by then.
        /// </summary>
        public String ReadVout()
        {
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, (byte)eChannel.eVref, 0, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }
        /// <summary>
        /// Column 0 gets the current time and columns 1 to 13 the monitor values in
        /// eReadbackValueIdx order. Any exception while filling is ignored, and the row is still
        /// written.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[(int)LogFile_TCP3500.eFileLogValueIdx.eTime] = Convert.ToString(DateTime.Now);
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
        /// Enabling turns logging on only when ExistFile(path) succeeds, and then writes the header
        /// at once. Disabling closes the file and drops the logger.
        /// </summary>
        public void EnableLog(Boolean bEnable, String path,string extension)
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
        /// Clears the shown revision first, so the UI stays blank until the reply is handled.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_TCP3500.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500.TxMsg_GetChnannelVal((byte)bDevAddr, (byte)eChannel.eFWrevision, 0, 0);
        }
        /// <summary>
        /// Changes only the address this object talks to; nothing is sent to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }
        public String GetDeviceInfo()
        {
            return System.Environment.NewLine +
                   "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + System.Environment.NewLine + System.Environment.NewLine +
                   "   Output Voltage (adjustable):        10 - 50Vdc " + System.Environment.NewLine +
                   "   Output Current :                    73A         " + System.Environment.NewLine +
                   "   Nominal Output Power:               3500W (48V/73A) " + System.Environment.NewLine + System.Environment.NewLine +
                   "   Operational Temperature:            0 – 55°C of case " + System.Environment.NewLine +
                   "                                       0 - 70°C of ambient ";
        }

        /// <summary>
        /// Splits a bit number into byte and bit: the high byte gets bBit / 16 and the low byte
        /// bBit % 16. For example, bit 21 becomes 0x0105. ReadAllData puts 0xFFFF in the same
        /// argument.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_TCP3500.TxMsg_GetStatusWord((byte)bDevAddr , (UInt16)((((bBit/16)<<8) + (bBit % 16))));
        }
        /// <summary>
        /// Sent to address 0 with DEV_ADDRESS_RESET_KEY as the value and the write flag 128.
        /// </summary>
        public void ResetAddress()
        {
            SerialCom_TCP3500.TxMsg_GetChnannelVal(0, 20, DEV_ADDRESS_RESET_KEY, 128);
        }
        /// <summary>
        /// Takes only the low byte of uiPSAddr, so 0x0105 becomes address 5. It stores the address
        /// locally and then sends it to address 0.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500.TxMsg_GetChnannelVal(0, (byte)eChannel.eSetAddress, bDevAddr, 128);
        }
        /// <summary>
        /// Clears the table and sends 8 block requests 100 ms apart. Replies are appended by
        /// AddEepromData in the order they are executed, which UpdateEepromData relies on for its
        /// address-to-index mapping.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baAddress = new byte[0];
            EepromData.EepromContent.Clear();

            for (int i = 0; i < 8; i++)
            {
                SerialCom_TCP3500.TxMsg_GetEepromData((byte)bDevAddr, (byte)(i*32), (ushort)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES/ 2), baAddress, bCustomerOnly);
                Thread.Sleep(100);
            }


        }
        /// <summary>
        /// Sends the table in blocks of 16 bytes at offsets 16 * i. Count / 16 drops a trailing
        /// partial block: 250 rows send 15 blocks, i.e. 240 bytes. Returns false only for an empty
        /// table.
        /// </summary>
        public Boolean WriteEeprom(Boolean bDebugCustomerOnly)
        {


            byte[] baData = new byte[16];

            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom tempEeprom = new Eeprom();

                // Shares the same collection instead of copying it, so rows edited during the loop
                // are seen.
                tempEeprom.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < (tempEeprom.EepromContent.Count/16); i++)
                {
                    for (int j = 0; j < baData.Length; j++)
                    {
                        baData[j] = Convert.ToByte(tempEeprom.EepromContent[j + 16 *i].sValDec);
                    }

                    // A set bCustomerOnly forces customer-only mode; otherwise the caller's flag
                    // decides.
                    if (bCustomerOnly)
                         SerialCom_TCP3500.TxMsg_GetEepromData((byte)bDevAddr, (byte)(16 * i), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                    else
                        SerialCom_TCP3500.TxMsg_GetEepromData((byte)bDevAddr, (byte)(16 * i), (ushort)(baData.Length / 2), baData, bDebugCustomerOnly);

                    Thread.Sleep(100);

                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// clear whole eeprom - full SPI address and EEprom write
        /// </summary>
        public void ClearEeprom()
        {
            // Writes 0xFF to all 256 bytes as 8 blocks of 32, pausing 100 ms after each block.
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES];
            for (int j = 0; j < baData.Length; j++)
            {
                baData[j] = 0xFF;
            }

            for (int i = 0; i < 8; i++)
            {
                SerialCom_TCP3500.TxMsg_GetEepromData((byte)bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                Thread.Sleep(100);

            }
        }
        public void ChartLogInit()
        {
        }
        /// <summary>
        /// Chart numbers are 1 to 3; passing 0 indexes -1 and throws. Clearing the series also
        /// removes the placeholder point, and the time base and axis maximum restart from 0.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();

            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {

            // Seconds per read, e.g. 500 ms gives 0.5. With an interval of 0 the time axis does
            // not advance.
            double dLoopTime = (((double)uiReadInterval) / 1000);
            System.GC.Collect();

            if ( (saChartSeries[0].bSeriesEnabled == true) && (saChartSeries[0].iSeriesSourceValIdx >= 0) )
            {
                saChartSeries[0].uiChartTimeBase += dLoopTime;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)));
                // Chart 1 trims when the count reaches uiSeriesLength, while charts 2 and 3 trim
                // when it exceeds it, so chart 1 keeps one point fewer.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // The axis top becomes sample + 1 only when a sample exceeds it: a value of 48
                // over a max of 40 gives 49. It never shrinks here.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal+1);
            }

            if ((saChartSeries[1].bSeriesEnabled == true) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dLoopTime;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal+1);
            }

            if ((saChartSeries[2].bSeriesEnabled == true) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dLoopTime;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, (double)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (UInt16)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal+1);
            }

        }

        /// <summary>
        /// Capacity is the range in seconds times readings per second plus 10 %: 60 s at 500 ms
        /// gives 60 × 1000 / 500 = 120, then 132. With an interval of 0 the old length stays.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (uiReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)((((UInt32)uiChartRange) * 1000 / uiReadInterval) * 110/100);

            
            // Removes the oldest points above the new capacity. The difference is computed as an
            // int, so when the series is already short enough it is negative or zero and nothing
            // is removed.
            UInt16 nLenghtToLarge = (UInt16)saChartSeries[uiChartIdx-1].series.Count;
            for (int i = 0; i < (nLenghtToLarge - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }


        }
        
        public void ReadCalibrationConsts()
        {

        }

        /// <summary>
        /// This method and WriteCalibrationConstDefault send the same message with the write flag
        /// 128.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500.TxMsg_GetCalibrationData((byte)bDevAddr, (byte)uiCalibrPointer, uiData, 128);
        }
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500.TxMsg_GetCalibrationData((byte)bDevAddr, (byte)uiCalibrPointer, uiData, 128);
        }
        /// <summary>
        /// Uses pointer 255 (DEV_EEPROM_LENGTH_IN_BYTES - 1) with value 0 instead of a constant
        /// slot.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_TCP3500.TxMsg_GetCalibrationData((byte)bDevAddr, (byte)(DEV_EEPROM_LENGTH_IN_BYTES-1), 0, 128);
        }
        /// <summary>
        /// Sends one read request per slot of uiaCalibrationConstantsValues; replies come back
        /// through UpdateCalibrationData.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500.TxMsg_GetCalibrationData((byte)bDevAddr, (byte)i, 0, 0);
            }
        }
        /// <summary>
        /// Keeps the timer enabled only while bReadEndless holds, so clearing that flag stops
        /// reading on the next tick.
        /// </summary>
        void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }
        /// <summary>
        /// The loop body runs once: i goes from 1 to 2 and the i == 1 test fails. It sends 200 when
        /// given 1024 and 1024 for any other value, with output enable taken from bStandByEn.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            UInt32 i = 1;
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;

                SerialCom_TCP3500.TxMsg_SetOutputVoltage(uiVoltage,bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM);
                i++;
            }
            while (i == 1);

        }

        #region Received messages & events handle methods

        /// <summary>
        /// Stores one received event at the head and wraps the head at DEV_RX_BUF_SIZE.
        /// ExecuteRxedMessages reads head == tail as empty, so a new event is dropped when the
        /// ring is full.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // Stores the caller's array reference, so the payload must not be reused by the caller
            // before the event is executed.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;

            // Wraps the head, e.g. from 19 back to 0.
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Once bRxMsgExecuteThreadEnable is false the timer stops, and it stays stopped even if
        /// the flag is set again.
        /// </summary>
        void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (bRxMsgExecuteThreadEnable)
                ExecuteRxedMessages();
            else
                tmrExecuteRxedData.Stop();
        }

        /// <summary>
        /// Stops both timers; queued replies remain in the ring unprocessed.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most the single oldest event per call. The tail advances after the switch
        /// whatever the event type, so unknown or ignored IDs are still consumed.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            UInt16 uiStatusWord = 0;
            byte   bCalibrPointer = 0;
            UInt16 uiCalibrationValue = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                switch ((eRxMsgEvents)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID))
                {
                    case eRxMsgEvents.eEvtSendStatusWord:
                        UpdateDebugStatusWords(SerialCom_TCP3500.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatusWord));
                        UpdateStatusWord(uiStatusWord);
                        break;
                    case eRxMsgEvents.eEvtSendChannelVal:

                        // Besides the value and status, the parser returns the channel byte
                        // through the out argument named bCalibrPointer, and that byte selects the
                        // case in UpdateReadValue.
                        UInt16 uiValue = SerialCom_TCP3500.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatusWord, out bCalibrPointer);
                
                        UpdateStatusWord(uiStatusWord);
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eStatus].sVal = uiStatusWord.ToString();
                        UpdateReadValue(bCalibrPointer, uiValue);
                        break;
                    case eRxMsgEvents.eEvtBldWrite:
                        break;
                    case eRxMsgEvents.eEvtBldReply:
                        // Broadcast mode passes the sender address with the payload; otherwise
                        // only the payload is passed.
                        if ((Bootloader != null) || (BootloaderBroadcast != null))
                        {
                            if (bBroadCastEnabled == false)
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            else
                                BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                        }
                        break;
                    case eRxMsgEvents.eEvtSendEepromData:
                        byte bAddress;
                        // The parser returns the data bytes and their start address, and
                        // AddEepromData appends them as rows.
                        AddEepromData(SerialCom_TCP3500.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatusWord, out bAddress), bAddress);
                        UpdateStatusWord(uiStatusWord);
                        break;
                    case eRxMsgEvents.eEvtSendCalibrationData:
                        uiCalibrationValue = SerialCom_TCP3500.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatusWord, out bCalibrPointer);
                        UpdateCalibrationData(uiCalibrationValue, bCalibrPointer);
                        UpdateStatusWord(uiStatusWord);
                        break;
                }

                bDeviceRxMsgEventsBufTail++; //next

                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;

            }

        }

        #endregion

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Ends endless reading and re-enables the control's readback UI before disabling serial
        /// communication and clearing both serial thread flags.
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
        /// Like StopCommunication but without touching endless reading. It also closes an open log,
        /// ignoring any exception from CloseFile.
        /// </summary>
        public override void Close()
        {

            SerialCom_TCP3500.EnableSerialCom(false);

            SerialCom_TCP3500.bReadThreadEnable = false;
            SerialCom_TCP3500.bWriteThreadEnable = false;
            try
            {
            if (bEnableLogToFile)
                LogToFile.CloseFile();
            }
            catch { }
        }

        /// <summary>
        /// Enables serial communication before the base class runs its own enabling.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_TCP3500.EnableSerialCom(true);
            base.EnableCommunication();
        }
    }
}
