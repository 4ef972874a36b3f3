/*
 * Acts as the host-side model of one serial power supply. It keeps the device state, builds
 * request frames through the static SerialCom_LORVOVEL class and decodes the replies. Replies come
 * in through AddRxedEvent into a per-instance ring buffer. ExecuteRxedMessages removes one entry
 * per 10 ms tmrExecuteRxedData tick and writes the decoded values into saMonitorReadBackValues,
 * DevReadBackData, the log fields and the flag properties. When bReadEndless is set, tmrRead calls
 * ReadAllData each ulReadInterval; it draws the chart and logs what earlier replies left before it
 * sends new requests. Control, EEPROM, calibration, bus search and firmware upload requests share
 * this same asynchronous reply path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.LORVOVEL
{
    /// <summary>
    /// LORVOVEL Power Supply class,
    /// derived from the more general class Device_Template
    /// that defines generic serial messaging functionality
    /// for all serial Power Supplies.
    /// </summary>
    public class Device_LORVOVEL : Device_Template
    {
        //****************************************************************************************************
        // Disable Debug UI - GUI CUSTOMER XOR GUI INTERNAL
        //****************************************************************************************************
        public const bool GUI_FOR_CUSTOMER = true;                  // true:    Customer GUI with all unavailable features hidden.
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;        // false:   Debug GUI. All available serial commands are available on that GUI. 
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        //****************************************************************************************************
        // Constants
        //****************************************************************************************************
    
        // Buffer Sizes
        public const byte DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// Sizes the static saTxMessageBuf array, which no code in this class reads or writes.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Sets two limits. ImportEepromTable rejects a file with more rows than this, and
        /// ClearEeprom divides it by the 16-byte frame size to send 256 / 16 = 16 frames.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// EEPROM writes are always sent in frames of half this value, 16 data bytes each, so
        /// WriteEeprom and ClearEeprom keep each frame below the stated 32-byte page limit.
        /// </summary>
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;        // Writing to eeprom lengths over 32 byte result in eeprom reset values

        //****************************************************************************************************
        // Constructor
        //****************************************************************************************************
        public Device_LORVOVEL(ucDevice_LORVOVEL ucDev, byte bDeviceAddress)
        {
            // bDevAddr must be set before DeviceInitialize, because DeviceInitialize adds this
            // address to DevicesConnectedList as its first, selected entry.
            this.bDevAddr = bDeviceAddress;
            this.DeviceInitialize();
            // ucDevice is the base-class reference and ucDeviceTCP is the same control typed as
            // ucDevice_LORVOVEL. Both must point at the same object, because chart, tab, status
            // log and progress calls go through ucDeviceTCP.
            this.ucDevice = ucDev;
            this.ucDeviceTCP = ucDev;
        }

        /// <summary>
        /// Unlike the other constructor, this one creates its own control and passes itself in, so
        /// the control can call back into this device object.
        /// </summary>
        public Device_LORVOVEL(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            this.DeviceInitialize();
            this.ucDevice = new ucDevice_LORVOVEL(this, sDeviceName, bDevId, bDeviceAddress);
            // The cast always succeeds, because ucDevice was assigned a ucDevice_LORVOVEL on the
            // line above.
            this.ucDeviceTCP = (ucDevice_LORVOVEL)this.ucDevice;
        }
 
        //****************************************************************************************************
        // Public Members
        //****************************************************************************************************
        public Bootloader_LORVOVEL Bootloader;
        /// <summary>
        /// Neither bootloader object is created here. bBroadCastEnabled decides which of the two
        /// receives bootloader replies in ExecuteRxedMessages and which one RunUpload and
        /// BreakUpload use.
        /// </summary>
        public Bootloader_LORVOVEL_Broadcast BootloaderBroadcast;
        /// <summary>
        /// EnableLog replaces this instance and sets it to null on disable. Every other use is
        /// guarded by bEnableLogToFile, which EnableLog clears before it sets the reference to
        /// null.
        /// </summary>
        public LogFile_LORVOVEL LogToFile = new LogFile_LORVOVEL();
        /// <summary>
        /// ImportEepromTable and ExportEepromTable share this one file object and overwrite its
        /// sFilePath on each call.
        /// </summary>
        public EepromFile_LORVOVEL EepromFile = new EepromFile_LORVOVEL();
        /// <summary>
        /// Passed with every EEPROM read and write frame. When it is true, WriteEeprom sends it
        /// instead of the flag given by the caller.
        /// </summary>
        private bool _bCustomerOnly = false;
        private ucDevice_LORVOVEL ucDeviceTCP;

        /// <summary>
        /// tmrRead_Tick copies this flag into tmrRead.IsEnabled on every tick. Clearing it
        /// therefore stops cyclic reading after the next tick, with no other call needed.
        /// </summary>
        public bool bReadEndless
        {
            get
            {
                return this._bReadEndless;
            }
            set
            {
                this._bReadEndless = value;
            }
        }

        /// <summary>
        /// The setter reprograms tmrRead at once. The same value is also the chart time step in
        /// UpdateChart and the divisor in SetSeriesLength, and ClearErrors treats 0 as no cyclic
        /// read. Example: 500 gives a 500 ms timer and 0.5 s per chart point.
        /// </summary>
        public uint ulReadInterval
        {
            get
            {
                return this._ulReadInterval;
            }
            set
            {
                this._ulReadInterval = value;
                this.tmrRead.Interval = TimeSpan.FromMilliseconds((double)this._ulReadInterval);
            }
        }

        public bool bLockThread
        {
            get
            {
                return this._bLockThread;
            }
            set
            {
                this._bLockThread = value;
            }
        }

        /// <summary>
        /// bStandByEn, bInhibitEn and b2PhaseEn are flipped locally by the Set methods. They are
        /// also overwritten by UpdateStatusWord whenever a status word reply is decoded, so the
        /// device's reported state replaces a local toggle.
        /// </summary>
        public bool bStandByEn
        {
            get
            {
                return this._bStandByEn;
            }
            set
            {
                this._bStandByEn = value;
            }
        }

        public bool bInhibitEn
        {
            get
            {
                return this._bInhibitEn;
            }
            set
            {
                this._bInhibitEn = value;
            }
        }

        public bool b2PhaseEn
        {
            get
            {
                return this._b2PhaseEn;
            }
            set
            {
                this._b2PhaseEn = value;
            }
        }

        /// <summary>
        /// Kept apart from b2PhaseEn because only Set2Phase changes it. It alone drives
        /// control-word bits 2 and 3, while b2PhaseEn is overwritten from status bit 7.
        /// </summary>
        public bool b2PhaseEnRequest
        {
            get
            {
                return this._b2PhaseEnRequest;
            }
            set
            {
                this._b2PhaseEnRequest = value;
            }
        }

        /// <summary>
        /// Goes into control-word bit 4 through CreateControlWord.
        /// </summary>
        public bool bOVPEn
        {
            get
            {
                return this._bOVPEn;
            }
            set
            {
                this._bOVPEn = value;
            }
        }

        /// <summary>
        /// Starts as true, so the first SetStandByAllConnectedPS call sends output disabled. Each
        /// later call alternates.
        /// </summary>
        public bool bOutputEnAllConnectedPS
        {
            get
            {
                return this._bOutputEnAllConnectedPS;
            }
            set
            {
                this._bOutputEnAllConnectedPS = value;
            }
        }

        /// <summary>
        /// True only inside ClearErrors. Every voltage frame sent meanwhile by SetOutputVoltage or
        /// SetOutputVoltageGlobal carries the flag set.
        /// </summary>
        public bool bClearErrorsAllConnectedPS
        {
            get
            {
                return this._bClearErrorsAllConnectedPS;
            }
            set
            {
                this._bClearErrorsAllConnectedPS = value;
            }
        }

        public bool bEnableLogToFile
        {
            get
            {
                return this._bEnableLogToFile;
            }
            set
            {
                this._bEnableLogToFile = value;
            }
        }

        public bool bCustomerOnly
        {
            get
            {
                return this._bCustomerOnly;
            }
            set
            {
                this._bCustomerOnly = value;
            }
        }

        /// <summary>
        /// Chooses between Bootloader and BootloaderBroadcast for replies and uploads. RunUpload
        /// sets it and BreakUpload clears it.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get
            {
                return this._bBroadCastEnabled;
            }
            set
            {
                this._bBroadCastEnabled = value;
            }
        }

        /// <summary>
        /// While true, MFRRevision replies are treated as search hits and added to
        /// DevicesConnectedList, not stored as this device's firmware string.
        /// </summary>
        public bool bSearchEnabled
        {
            get
            {
                return this._bSearchEnabled;
            }
            set
            {
                this._bSearchEnabled = value;
            }
        }
        // variables of the parent class are not available to outside
        // therefore create a property
        public string[] GetReadIntervals
        {
            get
            {
                return this.sReadIntervals;
            }
        }

        public string[] GetChartReadValues
        {
            get
            {
                return this.sChartReadValues;
            }
        }

        private bool _bReadEndless = false;         // user setting to continuously read back values.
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
        /// Next bus address that tmrSearch_Tick probes. Addresses 1 to 127 are sent, 128 to 149 are
        /// idle ticks, and 150 means waiting for the last replies.
        /// </summary>
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;

        // Rx Message Thread Buffer
        public static Protocol_LORVOVEL.RxMessage[] saTxMessageBuf = new Protocol_LORVOVEL.RxMessage[Device_LORVOVEL.DEV_TX_BUF_SIZE];
        /// <summary>
        /// Each Device_LORVOVEL instance has its own array, matching the per-instance head and
        /// tail indexes below.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[Device_LORVOVEL.DEV_RX_BUF_SIZE];
        /// <summary>
        /// Ring-buffer indexes. The buffer is empty when head equals tail, and one slot always
        /// stays unused, so at most DEV_RX_BUF_SIZE - 1 = 19 events wait at once.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        // UI Strings
        public string[] sReadIntervals = new string[7] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] sChartReadValues = new string[8] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        // Threads
        public Thread RxMsgExecuteThread;

        // Timers
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Each tick decodes at most one queued event, so a full buffer of 19 replies takes about
        /// 190 ms to drain at the 10 ms interval.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// Drives SearchBus one address per tick. It stays disabled except while a search runs.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        // Misc
        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;
        /// <summary>
        /// Last valid Vref reply scaled by 1000 / uiUnit of the Vref channel. ClearErrors resends
        /// it as the output voltage. Example: with a uiUnit of 100, raw 2800 gives 28000, which
        /// lies inside SetOutputVoltage's 9500 to 36500 range.
        /// </summary>
        private uint ulVref = 0;

        //****************************************************************************************************
        // ENUMs
        //****************************************************************************************************
        // Readback Value Indexes
        public enum eReadbackValueIdx
        {
            /// <summary>
            /// Indexes saMonitorReadBackValues, whose initializer names must stay in this order.
            /// Log columns use index + 1, because LogDataToFile puts the timestamp in column 0;
            /// eTsec + 1 gives the 13 entries.
            /// </summary>
            eVinL12,        // Dimensioning of saReadbackValues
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

        // threadable Rx Messages
        public enum eRxMsgEvents
        {
            eEvtGetVout,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,

            eEvtRxMsgEventCount     // Dimensioning of saDeviceRxMsgEventsBuf
        };

        //****************************************************************************************************
        // Structures
        //****************************************************************************************************
        // Received message event
        public struct sRxMsgEvent
        {
            /// <summary>
            /// baData holds the raw received frame, and byte 6 carries the channel code that
            /// ExecuteRxedMessages switches on.
            /// </summary>
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        };

        // Chart
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// A double here, while the constructor takes a ushort. UpdateChart adds fractional
            /// seconds to it.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Holds the plotted value plus one, truncated to ushort, and serves as the chart axis
            /// maximum in ReadAllData.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Remains 0 until SetSeriesLength runs. At 0, UpdateChart trims each enabled series to
            /// a single point.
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
        };

        /// <summary>
        /// Every code path changes these entries through saChartSeries[i].field on the array
        /// element itself. A copy of the struct into a local would leave the array unchanged.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };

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

        // Data Storage

        // Chart Update
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// EepromContent holds one row per EEPROM byte, with address, hex, ASCII and decimal text.
        /// WriteEeprom sends the decimal text, and ExportEepromTable writes address, hex and
        /// decimal.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[(int)Device_LORVOVEL.eReadbackValueIdx.eTsec + 1]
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
            new MonitorReadBackValue("Tsec", 0, 0, false)
        };

        //****************************************************************************************************
        //****************************************************************************************************
        //**** FUNCTIONS
        //****************************************************************************************************
        //****************************************************************************************************
        //----------------------------------------------------------------------------------------------------
        // Device Initialize
        //----------------------------------------------------------------------------------------------------
        public void DeviceInitialize()
        {
            // Starting a DispatcherTimer and then setting IsEnabled to false leaves it stopped,
            // with its handler and interval kept. Only tmrExecuteRxedData keeps running after this
            // method returns.
            this.bMultiViewSupported = true;
            this.bRxMsgExecuteThreadEnable = true;

            // Timers
            this.tmrRead.Tick += new EventHandler(this.tmrRead_Tick);
            this.tmrRead.Interval = new System.TimeSpan(0, 0, 0, 1, 0); // 1s
            this.tmrRead.Start();
            this.tmrRead.IsEnabled = false;

            this.tmrExecuteRxedData.Tick += new EventHandler(this.tmrExecuteRxedData_Tick);
            this.tmrExecuteRxedData.Interval = new System.TimeSpan(0, 0, 0, 0, 10); // 10ms
            this.tmrExecuteRxedData.Start();
            this.tmrExecuteRxedData.IsEnabled = true;
            // Raises the OS priority of the thread that owns the timer's dispatcher, which is the
            // thread that created the timer.
            this.tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            this.tmrSearch.Tick += new EventHandler(this.tmrSearch_Tick);
            this.tmrSearch.Interval = new System.TimeSpan(0, 0, 0, 0, 10); // 10ms
            this.tmrSearch.Start();
            this.tmrSearch.IsEnabled = false;

            // Goes through the property setter, so tmrRead ends up at 1000 ms, the same as the
            // interval set above.
            this.ulReadInterval = 1000;

            // chart
            this.saChartSeries[0].uiChartTimeBase = 0;
            this.saChartSeries[1].uiChartTimeBase = 0;
            this.saChartSeries[2].uiChartTimeBase = 0;
            // Each series starts with a (-1, -1) point. SetChartSeriesSource clears that point
            // when a source is chosen.
            this.saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            this.saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            this.saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // The device lists its own address as a selected entry. SearchBus and
            // ClearDeviceToUploadList later clear the list.
            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = this.bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }
        //----------------------------------------------------------------------------------------------------


        //----------------------------------------------------------------------------------------------------
        // Get  Monitor Read Back Values Names
        //----------------------------------------------------------------------------------------------------
        public override string[] GetMonitorReadBackValuesNames()
        {
            // Returns the 13 display names in eReadbackValueIdx order, so a UI index maps straight
            // onto saMonitorReadBackValues.
            string[] names = new string[this.saMonitorReadBackValues.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = (string)this.saMonitorReadBackValues[i].sValName;
            }
            return names;
        }
        //----------------------------------------------------------------------------------------------------

        //******************** SelectTab **********************
        public override void SelectTab(byte bIdx)
        {
            // Stores the index in bLastSelectedTab after forwarding it, while GetSelectedTab asks
            // the control each time.
            this.ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }

        //**************** GetSelectedTab *************
        public override byte GetSelectedTab()
        {
            return this.ucDeviceTCP.GetSelectedTab();
        }

        ////****************************************************************************************************
        ////
        ////****************************************************************************************************
        public bool SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // Sends only when the value lies in 9500 to 36500 inclusive; otherwise nothing is sent
            // and the method returns false. In ClearErrors an ulVref of 0, meaning no Vref reply
            // has been decoded yet, falls outside the range and sends nothing.
            if (dVoltage >= 9500 && dVoltage <= 36500)
            {
                SerialCom_LORVOVEL.TxMsg_SetOutputVoltage(this.bDevAddr, dVoltage, true, this.bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return true;
            }
            else
            {
                return false;
            }
        }

        //----------------------------------------------------------------------------------------------------
        // Set VOUT Global
        //----------------------------------------------------------------------------------------------------
        /// <summary>
        /// SetOutputVoltageGlobal - Set VOUT Global
        /// </summary>
        /// <param name="uiVoltage">Voltage</param>
        /// <param name="bSaveToEeprom">Save to eeprom flag. If it is necessary to write the variable to the eeprom, call the function with the eeprom flage true.</param>
        public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Addressed to 255, not to bDevAddr, and sent with no range check, unlike
            // SetOutputVoltage.
            SerialCom_LORVOVEL.TxMsg_SetOutputVoltageGlobal(255, uiVoltage, true, this.bClearErrorsAllConnectedPS, bSaveToEeprom); 
        }

        //****************************************************************************************************
        // void  SetStandByAllConnectedPS()
        // 
        // Set output enable 
        //****************************************************************************************************
        public void SetStandByAllConnectedPS()
        {
            // Flips the shared enable flag and sends voltage 0 with that flag to bDevAddr, without
            // saving to EEPROM. It then requests the status word, so UpdateStatusWord refreshes
            // the local flags when the reply is decoded.
            this.bOutputEnAllConnectedPS = !this.bOutputEnAllConnectedPS;
            SerialCom_LORVOVEL.TxMsg_SetOutputVoltage(this.bDevAddr, 0, this.bOutputEnAllConnectedPS, this.bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eStatusWord, 0);
        }

        //****************************************************************************************************
        // bool SetStandBy()
        // 
        // Set output enable 
        //****************************************************************************************************
        public bool SetStandBy()
        {
            byte[] bVal = new byte[2];
            ushort uiValue = 0;

            this.bStandByEn = !this.bStandByEn;
            // Encodes all current control flags, not just standby, and splits the word high byte
            // first. Example: standby alone set and no 2-phase request gives 0x0009, sent as
            // {0x00, 0x09}. The 100 ms sleep blocks the caller before the read-back request, and
            // the returned flag is the local toggle; the device's answer arrives later through the
            // status word.
            uiValue = CreateControlWord(false);
            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, uiValue);

            return this.bStandByEn;
        }


        //****************************************************************************************************
        // bool SetInhibit()
        // 
        // Set inhibit 
        //****************************************************************************************************
        public bool SetInhibit()
        {
            byte[] bVal = new byte[2];
            ushort uiValue = 0;

            // Follows the SetStandBy sequence, only with the inhibit flag flipped, so bit 1 of the
            // encoded word changes.
            this.bInhibitEn = !this.bInhibitEn;
            uiValue = CreateControlWord(false);
            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, uiValue);

            return this.bInhibitEn;
        }

        //****************************************************************************************************
        // bool Set2Phase()
        // 
        // Set2Phase
        //****************************************************************************************************
        public bool Set2Phase()
        {
            byte[] bVal = new byte[2];
            ushort uiValue = 0;

            // Flips both 2-phase flags. The control word uses only the request flag, so bits 2 and
            // 3 swap, while b2PhaseEn may later be replaced from status bit 7.
            this.b2PhaseEn = !this.b2PhaseEn;
            this.b2PhaseEnRequest = !this.b2PhaseEnRequest;
            uiValue = CreateControlWord(false);
            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, uiValue);

            return this.b2PhaseEn;
        }


        //****************************************************************************************************
        // bool SaveControlConfiguration()
        // 
        // Save control configuration.
        //****************************************************************************************************
        public bool SaveControlConfiguration()
        {
            byte[] bVal = new byte[2];
            ushort uiValue = 0;

            // Sends the current flags unchanged with bit 15 set, and returns true whether or not
            // the device accepts the frame.
            uiValue = CreateControlWord(true);
            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, uiValue);

            return true;
        }

        //****************************************************************************************************
        // bool SetOVP()
        // 
        // SetOVP
        //****************************************************************************************************
        public bool SetOVP()
        {
            byte[] bVal = new byte[2];
            ushort uiValue = 0;

            // Follows the SetStandBy sequence with the OVP flag flipped, which changes bit 4.
            this.bOVPEn = !this.bOVPEn;
            uiValue = CreateControlWord(false);
            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, uiValue);

            return this.bOVPEn;
        }

        //****************************************************************************************************
        // ushort CreateControlWord()
        //****************************************************************************************************
        ushort CreateControlWord(bool bSave)
        {
            // Bit layout: 0 standby, 1 inhibit, 2 set when 2-phase is requested, 3 set when it is
            // not, 4 OVP, 15 save. Bits 2 and 3 are always opposite. Example: all flags true with
            // bSave gives 1 + 2 + 4 + 16 + 0x8000 = 0x8017.
            ushort uiValue = 0;

            // Standby
            uiValue = Convert.ToUInt16(this.bStandByEn);

            // Inhibit
            uiValue = (ushort)(uiValue | (Convert.ToUInt16(this.bInhibitEn) << 1));

            // 2PhaseEn
            uiValue = (ushort)(uiValue | (Convert.ToUInt16(this.b2PhaseEnRequest) << 2));

            // 2PhaseDis
            uiValue = (ushort)(uiValue | (Convert.ToUInt16(!this.b2PhaseEnRequest) << 3));

            // OVP disable
            uiValue = (ushort)(uiValue | (Convert.ToUInt16(this.bOVPEn) << 4));

            // SAVE
            if (bSave == true) uiValue = (ushort)(uiValue | 0x8000);

            return uiValue;
        }

        //****************************************************************************************************
        // bool ClearErrors()
        // 
        // ClearErrors
        //****************************************************************************************************
        public bool ClearErrors()
        {
            // bClearErrorsAllConnectedPS is raised around the voltage send, so that frame carries
            // the clear-errors flag. Without cyclic reading, a Vref request is sent first. The one
            // ExecuteRxedMessages call decodes only the oldest queued event, so ulVref changes
            // here only if the Vref reply is at the tail. The method returns true even when
            // SetOutputVoltage rejects ulVref.
            string sVal = "";

            this.bClearErrorsAllConnectedPS = true;
            // Read Vout if readback is not cyclic in this moment.
            if (this.ulReadInterval == 0)
            {
                sVal = this.ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }

            // Set Vout to last setting.
            SetOutputVoltage((double)ulVref, false);
            this.bClearErrorsAllConnectedPS = false;
            return true;
        }

        public bool UpdateStatusWord(ushort uiStatus)
        {
            // Reads bit 5 as inhibit, bit 6 as standby and bit 7 as 2-phase. Example: 0x00A0 gives
            // inhibit true, standby false and 2-phase true. Always returns true.
            this.DevReadBackData.uiStatusWord = uiStatus;
            this.bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            this.bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            this.b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);
            return true;
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            // Combines byte pairs high byte first into DEVICE_DEBUG_STATUS_WORD_COUNT words, so
            // baStatus needs at least twice that many bytes. Example: {0x12, 0x34} gives 0x1234.
            ushort[] uiaStatus = new ushort[Protocol_LORVOVEL.DEVICE_DEBUG_STATUS_WORD_COUNT];

            for (int x = 0; x < Protocol_LORVOVEL.DEVICE_DEBUG_STATUS_WORD_COUNT; x++)
            {
                uiaStatus[x] = (ushort)((baStatus[(x*2)] << 8) + (baStatus[(x * 2) + 1]));
            }
            this.DevReadBackData.uiaDebugStatusWords = uiaStatus;
        }

        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            // Appends one row per byte, numbering addresses from uiAddress upward, and ignores a
            // null array. Since it appends, ReadEeprom clears the table first, and rows follow the
            // order in which replies arrive.
            if (baStatus != null)
            {
                for (int x = 0; x < baStatus.Length; x++)
                {
                    this.EepromData.EepromContent.Add(new EepromData { sAddress = (uiAddress + x).ToString(), sValHex = baStatus[x].ToString("X"), sValAscii = System.Convert.ToChar(baStatus[x]).ToString(), sValDec = baStatus[x].ToString() });
                }
            }
        }

        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // Assumes the row index equals the EEPROM address. An address beyond the current row
            // count is ignored, not appended.
            if (bAddress < this.EepromData.EepromContent.Count)
                this.EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = System.Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
        }
        //**********************************************
        //** ImportEepromTable
        //**********************************************
        /// <summary>
        /// Import Data From CSV File.
        /// </summary>
        /// <param name="sFileName">Path to csv file.</param>
        /// <returns>true if success, false otherwise.</returns>
        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared first, so any failure leaves it empty. Each value must parse as
            // a decimal byte from 0 to 255; any other value throws, and the catch clears the
            // table, closes the file and returns false. Addresses and decimal text are kept
            // exactly as read from the file.
            this.EepromData.EepromContent.Clear();   // Clear before it can be filled again.
            this.EepromFile.sFilePath = sFileName;
            if (this.EepromFile.OpenFile(false) == true)
            {
                this.EepromFile.ReadData();
                // A file with more than 256 data rows is rejected before any row is added.
                if (this.EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    // Above this value, the table does not have enough space available for more Eeprom entries.
                    // At most 256 Bytes can be stored in an AT34C02 Eeprom device.
                    return false;
                }
                else
                {
                    for (int x = 0; x < this.EepromFile.uiDataCount; x++)
                    {
                        try
                        {
                            this.EepromData.EepromContent.Add(new EepromData { sAddress = this.EepromFile.saAddress[x], sValHex = Convert.ToByte(this.EepromFile.saValue[x]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(this.EepromFile.saValue[x])).ToString(), sValDec = this.EepromFile.saValue[x] });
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
            }
            else
            {
                this.EepromData.EepromContent.Clear();
                this.EepromFile.CloseFile();
                return false;
            }
        }


        //**********************************************
        //** ExportEepromTable
        //**********************************************
        /// <summary>
        /// Export Eeprom Table to csv File.
        /// </summary>
        /// <param name="sFileName">Path to the file which has to be opened/written.</param>
        /// <returns>true if success, false otherwise.</returns>
        public bool ExportEepromTable(string sFileName)
        {

            // Writes a header, then one line per table row with address, hex and decimal; the
            // ASCII column is not exported. Any exception while writing makes the method return
            // false.
            this.EepromFile.sFilePath = sFileName;

            if (this.EepromFile.OpenFile(true) == true)
            {
                try
                {
                    this.EepromFile.WriteHeader();

                    for (int x = 0; x < this.EepromData.EepromContent.Count; x++)
                    {
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORVOVEL.eFileHeaderEepromLine.eFileHeaderEepromLine_Address].sVal = this.EepromData.EepromContent[x].sAddress;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORVOVEL.eFileHeaderEepromLine.eFileHeaderEepromLine_ValueHex].sVal = this.EepromData.EepromContent[x].sValHex;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORVOVEL.eFileHeaderEepromLine.eFileHeaderEepromLine_ValueDecimal].sVal = this.EepromData.EepromContent[x].sValDec;
                        this.EepromFile.WriteData();
                    }
                    this.EepromFile.CloseFile();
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

        //****************************************************************************************************
        // void UpdateCalibrationData()
        //****************************************************************************************************
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Only pointers 0 to 16 are stored, and others are dropped. The array is changed in
            // place and then assigned back to the same property, so that property's setter runs.
            if (bCalibrPointer < 17)
            {
                ushort[] myArr = this.DevReadBackData.uiaCalibrationConstantsValues;
                myArr[bCalibrPointer] = uiValue;
                this.DevReadBackData.uiaCalibrationConstantsValues = myArr;
            }
        }

        //*************************************************
        //** bool ReadDeviceData()
        //*************************************************
        public bool ReadDeviceData()
        {
            // Nothing is sent unless serial communication is enabled. The cyclic branch turns on
            // tmrRead and leaves the log open until ReadDeviceDataStop. The single-shot branch
            // opens, reads and closes the log in one go, so the row it writes holds values from
            // replies decoded before this call.
            if (SerialCom_LORVOVEL.bSerialComEnabled == true)
            {
                if (this.bReadEndless == true && this.ulReadInterval != 0)
                {
                    this.tmrRead.IsEnabled = true;
                    if (this.bEnableLogToFile == true) LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (this.bEnableLogToFile == true) LogToFile.OpenFile(true);
                    ReadAllData();
                    if (this.bEnableLogToFile == true) LogToFile.CloseFile();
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
            // Setting the interval to 0 goes through the setter and reprograms tmrRead. Clearing
            // bReadEndless makes the next tick disable the timer.
            this.ulReadInterval = 0;
            this.bReadEndless = false;
            if (this.bEnableLogToFile == true) LogToFile.CloseFile();
        }

        //*********** ReadGPIOData ***************
        public void ReadGPIOData()
        {
            SerialCom_LORVOVEL.TxMsg_ReadGPIOStatusWordValue(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eGpio, 0);
        }

        //*************************************************
        //** ReadAllData()
        //*************************************************
        public void ReadAllData()
        {
            //*** Fill/update Chart
            this.ucDeviceTCP.UpdateChart1Axis((ushort)this.saChartSeries[0].uiChartTimeBase, this.saChartSeries[0].uiMaxValue);
            this.ucDeviceTCP.UpdateChart2Axis((ushort)this.saChartSeries[1].uiChartTimeBase, this.saChartSeries[1].uiMaxValue);
            this.ucDeviceTCP.UpdateChart3Axis((ushort)this.saChartSeries[2].uiChartTimeBase, this.saChartSeries[2].uiMaxValue);
            // Chart and log are filled before the requests go out, so each cycle shows the values
            // decoded from the previous cycle's replies.
            UpdateChart();
            LogDataToFile();
            // Channels
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVinL12, 0);
            // Nineteen read requests are queued in this order, and each reply is decoded on a
            // later tmrExecuteRxedData tick, one event per tick.
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVinL23, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVinL31, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eFreqL12, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eFreqL23, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eFreqL31, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVout, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eIout, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.ePout, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVref, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVint, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eErrorIndicator1, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eErrorIndicator2, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eTamb, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eTSec, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eWarningIndicator, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, 0);
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eStatusWord, 0);

            // Debug Status Word
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eDebugStatusWord, 0);
        }

        //********** ReadVout ************
        public string ReadVout()
        {
            // Returns the Vref text stored from an earlier decoded reply. The reply to this
            // request only shows up if the tick handler runs during the 200 ms sleep.
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eVref, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }
        //**********************************************************************************************************************************************
        //** LogDataToFile()
        //**********************************************************************************************************************************************
        public void LogDataToFile()
        {
            // Column 0 holds the timestamp and columns 1 to 13 hold the readback values in enum
            // order. An exception while filling is swallowed and the row is still written.
            if (this.bEnableLogToFile == true)
            {
                this.LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);
                try
                {
                    for (int x = 0; x < this.saMonitorReadBackValues.Length; x++)
                    {
                        this.LogToFile.saLogFileData[x + 1] = (this.saMonitorReadBackValues[x].uiVal).ToString();
                    }
                }
                catch
                {
                }
                
                this.LogToFile.WriteData();
            }
        }

        //**********************************************************************************************************************************************
        //** EnableLog()
        //**********************************************************************************************************************************************
        public void EnableLog(bool bEnable, string path, string extension)
        {
            // Logging turns on only if ExistFile reports the path as present; otherwise
            // bEnableLogToFile keeps its old value. On disable the flag is cleared before the file
            // is closed and the reference set to null, so guarded uses skip the null object.
            if (bEnable == true)
            {
                LogToFile = new LogFile_LORVOVEL(path, extension);
                if (LogToFile.ExistFile(path) == true)
                {
                    LogToFile.WriteHeader();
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

        //*************************************************
        //** ReadFWrevision()
        //* Description: Reads Firmware revision.
        //*************************************************
        public void ReadFWrevision()
        {
            // sFWrev is emptied before the request, so it stays empty until the MFRRevision reply
            // is decoded.
            SerialCom_LORVOVEL.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eMFRRevision, 0);
        }

        //****************************************************************************************************
        // void SetAddressForGUI()
        //
        // Set Addr
        //****************************************************************************************************
        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the address used for later frames; nothing is sent to the device.
            this.bDevAddr = bAddress;
        }
        //****************************************************************************************************
        //
        // string  GetDeviceInfo()
        //
        //****************************************************************************************************
        public string GetDeviceInfo()
        {
            // Returns fixed specification text; nothing is read from the device.
            string sInfo = System.Environment.NewLine +
                "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + System.Environment.NewLine +
                System.Environment.NewLine + 
                "   Output Voltage (adjustable):        10 - 32Vdc " + System.Environment.NewLine +
                "   Output Current :                    125A         " + System.Environment.NewLine +
                "   Nominal Output Power:               3500W (28V/125A) " + System.Environment.NewLine +
                System.Environment.NewLine + 
                "   Operational Temperature:            0 – 55°C of case " + System.Environment.NewLine +
                "                                       0 - 70°C of ambient ";
            return sInfo;
        }
        //****************************************************************************************************
        //
        // void  ChangeGpioPinValue()
        //
        //****************************************************************************************************
        public void ChangeGpioPinValue(ushort uiPin, ushort uiValue)
        {
            // The frame takes the value before the pin number, the reverse of this method's
            // parameters.
            SerialCom_LORVOVEL.TxMsg_WriteGpioStatusWordValue(this.bDevAddr, uiValue, uiPin);
        }

        //****************************************************************************************************
        //
        // void  EnableDebugMode()
        //
        //****************************************************************************************************
        public void EnableDebugMode(bool flag)
        {
               SerialCom_LORVOVEL.TxMsg_DebugEnable(this.bDevAddr, flag);
        }

        //****************************************************************************************************
        //
        // bool  ReturnBoolDebugStatusInfo()
        //
        //****************************************************************************************************
        public bool ReturnBoolDebugStatusInfo()
        {
            // The request is sent, but the check runs at once on words stored from an earlier
            // reply. The result is bit 15 of debug word 2, or false while no words have been
            // received.
            SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eDebugStatusWord, 0);

            if (DevReadBackData.uiaDebugStatusWords != null)
            {
                if ((DevReadBackData.uiaDebugStatusWords[2] & 0x8000) > 0)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }

        //****************************************************************************************************
        //
        // void  ChangeStatusWordBit()
        //
        //****************************************************************************************************
        public void ChangeStatusWordBit(byte bBit)
        {
            // Splits a flat bit number into word index (high byte) and bit within that word (low
            // byte). Example: bit 35 gives 35 / 16 = 2 and 35 % 16 = 3, sent as 0x0203.
            SerialCom_LORVOVEL.TxMsg_WriteDebugStatusWord(this.bDevAddr, (ushort)(((bBit / 16) << 8) + ((bBit % 16))));
        }

        //****************************************************************************************************
        //
        // void  ResetAddress()
        //
        //****************************************************************************************************
        public void ResetAddress()
        {
            byte[] baTmp = new byte[2];
            baTmp[0] = 0x33;
            baTmp[1] = 0x55;
            // Sent to the broadcast address, not bDevAddr, so every device on the bus receives it.
            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal((byte)Protocol_LORVOVEL.eBroadcast.eBSAddr, (byte)Protocol_LORVOVEL.eChannel.eResetAddress, baTmp, 0);
        }

        //****************************************************************************************************
        //
        // void  SetAddress()
        //
        //****************************************************************************************************
        public void SetAddress(ushort uiPSAddr)
        {
            // The local address changes before sending, and the value is truncated to a byte: 300
            // becomes 44. The frame is broadcast with payload {0x00, address}, and the eSetAddress
            // reply handler later keeps the address or sets it to 0.
            this.bDevAddr = (byte) uiPSAddr;
            byte[] baTmp = new byte[2];
            baTmp[0] = 0x00;
            baTmp[1] = this.bDevAddr;

            SerialCom_LORVOVEL.TxMsg_WriteChnannelVal((byte)Protocol_LORVOVEL.eBroadcast.eBSAddr, (byte)Protocol_LORVOVEL.eChannel.eSetAddress, baTmp, 1);
        }
  
        //****************************************************************************************************
        //
        // void  ReadEeprom()
        // 
        // For all addresses
        //****************************************************************************************************
        public void ReadEeprom()
        {
            // Eight requests start at 0, 32, …, 224, each asking for a count of 16. Each is
            // followed by 240 ms of blocking sleep, about 1.9 s in total. Replies add rows through
            // AddEepromData as they are decoded.
            this.EepromData.EepromContent.Clear(); // remove old content
            for (int x = 0; x < 8; x++)
            {
                SerialCom_LORVOVEL.TxMsg_ReadEepromData(this.bDevAddr, (byte)(x * 32), (ushort) 16, this.bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40); // wait until the serialcom reads all data before the next frame will be sent.
            }
        }

        //****************************************************************************************************
        //
        // bool  WriteEeprom()
        // Write whole eeprom.
        //****************************************************************************************************
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            if (this.EepromData.EepromContent.Count > 0)
            {
                Eeprom tempEepromContent = new Eeprom();
                tempEepromContent.EepromContent = this.EepromData.EepromContent;
                // Sends Count / 16 frames, rounded down, so rows past the last full block of 16
                // are not written. Example: 40 rows send 2 frames at addresses 0 and 16. Each
                // frame has a count field of 8, and a non-numeric sValDec throws out of the
                // method.
                for (int y = 0; y < (tempEepromContent.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); y++)
                {
                    for (int x = 0; x < baData.Length; x++)
                    {
                        baData[x] = Convert.ToByte(tempEepromContent.EepromContent[x + ((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * y)].sValDec);
                    }

                    // bCustomerOnly, when true, overrides the caller's flag; otherwise the
                    // caller's bDebugCustomerOnly is sent.
                    if (bCustomerOnly == true)
                    {
                        SerialCom_LORVOVEL.TxMsg_WriteEepromData(this.bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * y), (ushort)(baData.Length / 2), baData, this.bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_LORVOVEL.TxMsg_WriteEepromData(this.bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * y), (ushort)(baData.Length / 2), baData, bDebugCustomerOnly);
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

        //****************************************************************************************************
        //
        // void  ClearEeprom()
        // Clear whole eeprom.
        //****************************************************************************************************
        public void ClearEeprom()
        {
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            // Set All Bytes to 0xff because 0xff is the standard eeprom value and there may not be parametrized addresses after clearing the eeprom.
            for (int x = 0; x < baData.Length; x++)
                baData[x] = 0xff;

            // Sends 16 frames of 0xFF at addresses 0, 16, …, 240, with 80 ms between frames. The
            // local table is not changed.
            for (int x = 0; x < (DEV_EEPROM_LENGTH_IN_BYTES / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); x++)
            {
                SerialCom_LORVOVEL.TxMsg_WriteEepromData(this.bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * x), (ushort)(baData.Length / 2), baData, this.bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        
        }

        //****************************
        //** ChartLogInit()
        //****************************
        public void ChartLogInit()
        {
           
        }

        //********** SetChartSeriesSource()
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based (1 to 3). Choosing a source resets the time base, clears all
            // points including the seed point, and resets the maximum; a negative source index
            // makes UpdateChart skip the series.
            this.saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            this.saChartSeries[uiChartIdx - 1].series.Clear();
            this.saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            this.saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            this.saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }
        //****************************
        //** UpdateChart()
        //****************************
        public void UpdateChart()
        {
            // The time step is the read interval in seconds, for example 250 ms gives 0.25 per
            // point. A full garbage collection is forced on every call.
            double uiTimeStep = (ulReadInterval / 1000.000);

            System.GC.Collect();
            if (this.saChartSeries[0].bSeriesEnabled && (this.saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[0].uiChartTimeBase += uiTimeStep;
                this.saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)this.saChartSeries[0].uiChartTimeBase, this.saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Series 0 drops its oldest point once the count reaches uiSeriesLength, after the
                // new point has been added.
                if (this.saChartSeries[0].series.Count >= this.saChartSeries[0].uiSeriesLength) this.saChartSeries[0].series.RemoveAt(0);
                if (this.saChartSeries[0].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The axis maximum only grows and stores value + 1, truncated. Example: 27.6
                    // gives 28.
                    this.saChartSeries[0].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (this.saChartSeries[1].bSeriesEnabled && (this.saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[1].uiChartTimeBase += uiTimeStep;
                this.saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)this.saChartSeries[1].uiChartTimeBase, this.saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal));
                // Series 1 drops its oldest point only when the count exceeds uiSeriesLength after
                // adding.
                if (this.saChartSeries[1].series.Count > this.saChartSeries[1].uiSeriesLength) this.saChartSeries[1].series.RemoveAt(0);
                if (this.saChartSeries[1].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    this.saChartSeries[1].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (this.saChartSeries[2].bSeriesEnabled && (this.saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[2].uiChartTimeBase += uiTimeStep;
                this.saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)this.saChartSeries[2].uiChartTimeBase, this.saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal));
                // Series 2 is trimmed the same way as series 1, only when the count exceeds
                // uiSeriesLength.
                if (this.saChartSeries[2].series.Count > this.saChartSeries[2].uiSeriesLength) this.saChartSeries[2].series.RemoveAt(0);
                if (this.saChartSeries[2].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    this.saChartSeries[2].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }

        }


        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (this.ulReadInterval != 0)
            {
                // Length = range in ms / read interval, plus 10 %, using integer steps. Example:
                // 60 s at 500 ms gives 60000 / 500 = 120, then 120 * 110 / 100 = 132. With
                // interval 0 the old length is kept.
                this.saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uint)(uiChartRange * 1000) / this.ulReadInterval * 110 / 100);        // This is a worst case length calculation. If the datasources have different update rates, the length is less than calculated here.
            }
            ushort series_count = (ushort)(this.saChartSeries[uiChartIdx - 1].series.Count);
            // Removes the oldest surplus points. When the series is already shorter, the int
            // difference is negative and nothing is removed.
            for (int x = 0; x < (series_count - this.saChartSeries[uiChartIdx - 1].uiSeriesLength); x++) this.saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        // SerialCommunication.
        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // The read-back request makes the device's stored value arrive through
            // UpdateCalibrationData.
            SerialCom_LORVOVEL.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_LORVOVEL.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Writes without a read-back, so the displayed constant is not refreshed.
            SerialCom_LORVOVEL.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Sends the save-to-EEPROM pointer with data 0.
            SerialCom_LORVOVEL.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)Protocol_LORVOVEL.eCalibrationPointer.eCalibrationPointer_SaveToEeprom, 0);
        }

        public bool EnableCalibrationMode()
        {
            // Toggles local state and sends 0xAA55 when turning on, 0x0000 when turning off.
            // Either way the debug status word is requested afterwards, so
            // ReturnBoolDebugStatusInfo can see the new state.
            this.bCalibrationModeEnabled = !this.bCalibrationModeEnabled;
            if (this.bCalibrationModeEnabled == true)
            {
                SerialCom_LORVOVEL.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)Protocol_LORVOVEL.eCalibrationPointer.eCalibrationPointer_Mode, 0xAA55);
                SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eDebugStatusWord, 0);
            }
            else if (this.bCalibrationModeEnabled == false)
            {
                SerialCom_LORVOVEL.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)Protocol_LORVOVEL.eCalibrationPointer.eCalibrationPointer_Mode, 0x0000);
                SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eDebugStatusWord, 0);
            }
            return this.bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            // Clears only the local flag; nothing is sent to the device.
            this.bCalibrationModeEnabled = false;
            return this.bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // Sends one request per array element, using the element index as the calibration
            // pointer. UpdateCalibrationData stores replies only for pointers below 17.
            for (int x = 0; x < this.DevReadBackData.uiaCalibrationConstantsValues.Length; x++)
            {
                SerialCom_LORVOVEL.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)x, 0);
            }
        }

        //*************** tmrRead_Tick ************
        //** This is the Timer Tick event handler for
        //** the RefreshThread timer.
        //*****************************************       
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Check, if the function should run cyclic
            this.tmrRead.IsEnabled = this.bReadEndless;

            // The timer disables itself once bReadEndless is false, so clearing that flag is
            // enough to stop cyclic reads.
            if(this.bReadEndless == true)
            {
                ReadAllData();
            }
        }

        //*************** AddRxedEvent ************
        //** Stores a received message event.
        //*****************************************
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // The head advances on every received event. If the buffer is full, so that the next
            // head would meet the tail, the new event is dropped and unread entries are kept.
            byte bNextHead = (byte)((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE);
            if (bNextHead == bDeviceRxMsgEventsBufTail) return;
            // The array reference is stored without a copy, so later changes by the caller would
            // show up when the event is decoded. Example of a full buffer: head 19 and tail 0 give
            // next head 0, which equals the tail, so the event is dropped.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }

        /********** tmrExecuteRxedData_Tick ************
        ** This is the Timer Tick event handler for
        ** the SerialCom Rx Execute thread timer.
        ***********************************************/
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once the enable flag is false the timer stops itself. This handler does not restart
            // it.
            if (this.bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }
            else
            {
                this.tmrExecuteRxedData.Stop();
            }
        }

        public void StopExecuteRxedMessage()
        {
            this.tmrExecuteRxedData.Stop();
            this.tmrRead.Stop();
        }
        /******** ExecuteRxedMessages ********
        * Description: GUI Background worker to execute the received data messages.
        *************************************/
        public void ExecuteRxedMessages()
        {
            // Decodes exactly one event, the one at the tail, per call. Byte 6 of the frame is the
            // channel code: codes below 0xE6 hold single values read with RxMsg_SendChannelValue,
            // and the rest hold block data such as EEPROM, calibration, debug, GPIO and bootloader
            // frames.
            byte[] baData;
            byte bChannelCode = 0;
            byte bChannelId = 0;
            byte bCalibrationPointer = 0;
            ushort uiAddress = 0;
            ushort uiData = 0;
            double outVal = 0;

            // Stack Empty?
            if (this.bDeviceRxMsgEventsBufHead == this.bDeviceRxMsgEventsBufTail) return;
            if (saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
            {
            // Get message.
                bChannelCode = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6];

            // Linear search of the channel table. If no entry matches, bChannelId keeps its
            // initial 0 and the switch runs whichever case equals 0.
            for (int x = 0; x < Protocol_LORVOVEL.SERIALCOM_CHANNEL_COUNT; x++)
            {
                if (bChannelCode == Protocol_LORVOVEL.saChannels[x].bChannel_code)
                {
                    bChannelId = Protocol_LORVOVEL.saChannels[x].bChannel_id;
                    break;
                }
            }

            switch (bChannelId)
            {
                case ((byte)Protocol_LORVOVEL.eChannel.eVinL12):
                    {
                        // Raw values are stored unscaled in the readback array and the bound
                        // string, and logged in column enum index + 1.
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL12].uiVal = uiData;
                        this.DevReadBackData.uiVinL1 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL12 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eVinL23):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL23].uiVal = uiData;
                        this.DevReadBackData.uiVinL2 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL23 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eVinL31):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL31].uiVal = uiData;
                        this.DevReadBackData.uiVinL3 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVinL31 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eFreqL12):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL12].uiVal = uiData;
                        this.DevReadBackData.uiFreqL1 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL12 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eFreqL23):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL23].uiVal = uiData;
                        this.DevReadBackData.uiFreqL2 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL23 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eFreqL31):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL31].uiVal = uiData;
                        this.DevReadBackData.uiFreqL3 = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eFreqL31 + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eTamb):
                        {
                            uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                            this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eTamb].uiVal = uiData;
                            this.DevReadBackData.uiTamb = uiData.ToString();
                            if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eTamb + 1].sVal = uiData.ToString();
                            break;
                        }
                case ((byte)Protocol_LORVOVEL.eChannel.eVout):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        // Vout is divided by the channel's uiUnit for display and chart, while the
                        // log keeps the raw number. Example: with a uiUnit of 100, raw 2800 shows
                        // 28 and logs 2800.
                        outVal = (double)((double)uiData / (double)Protocol_LORVOVEL.saChannels[(byte)Protocol_LORVOVEL.eChannel.eVout].uiUnit);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVout].uiVal = outVal;
                        this.DevReadBackData.uiVout = outVal.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVout + 1].sVal = ((double)uiData).ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eIout):
                    {
                        // Iout is also scaled by uiUnit, but here the log gets the scaled value.
                        outVal = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        outVal = (double)(((double)outVal)/ (double)Protocol_LORVOVEL.saChannels[(byte)Protocol_LORVOVEL.eChannel.eIout].uiUnit);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eIout].uiVal = outVal;
                        this.DevReadBackData.uiIout = ((double)outVal).ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eIout + 1].sVal = outVal.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eVint):
                    {
                        // Vint follows the Vout pattern: scaled for display, raw in the log.
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        outVal = (double)((double)uiData / (double)Protocol_LORVOVEL.saChannels[(byte)Protocol_LORVOVEL.eChannel.eVint].uiUnit);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVint].uiVal = outVal;
                        this.DevReadBackData.uiVint = outVal.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVint + 1].sVal = ((double)uiData).ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.ePout):
                    {
                        // Pout is kept unscaled everywhere.
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.ePout].uiVal = uiData;
                        this.DevReadBackData.uiPout = ((double)uiData).ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.ePout + 1].sVal = ((double)uiData).ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eTSec):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eTsec].uiVal = uiData;
                        this.DevReadBackData.uiTsec = uiData.ToString();
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eTsec + 1].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eVref):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        // The value 0xFFFF is treated as no reading, and everything is left
                        // unchanged. A valid value updates ulVref for ClearErrors and shows with
                        // two decimals.
                        if (uiData != 0xffff)
                        {
                            this.ulVref = (uint)(uiData * (1000 / Protocol_LORVOVEL.saChannels[(byte)Protocol_LORVOVEL.eChannel.eVref].uiUnit));
                            outVal = (double)((double)uiData / (double)Protocol_LORVOVEL.saChannels[(byte)Protocol_LORVOVEL.eChannel.eVref].uiUnit);
                            this.saMonitorReadBackValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVref].uiVal = outVal;
                            this.DevReadBackData.uiVref = outVal.ToString("0.00");
                            if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[(int)Device_LORVOVEL.eReadbackValueIdx.eVref + 1].sVal = uiData.ToString();
                        }
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eErrorIndicator1):
                    {

                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.DevReadBackData.uiErrorIndicator1 = uiData;
                        // Error, warning and control values go to fixed log columns 15 to 18,
                        // after the 13 value columns; the status word uses column 14.
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[15].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eErrorIndicator2):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.DevReadBackData.uiErrorIndicator2 = uiData;
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[16].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eWarningIndicator):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.DevReadBackData.uiWarningIndicator = uiData;
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[17].sVal = uiData.ToString();
                        break;
                    }
               case ((byte)Protocol_LORVOVEL.eChannel.eControlWord):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.DevReadBackData.uiControlWord = uiData;
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[18].sVal = uiData.ToString();
                        break;
                    }
                case ((byte)Protocol_LORVOVEL.eChannel.eStatusWord):
                    {
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        this.DevReadBackData.uiStatusWord = uiData;
                        ushort ssData = uiData;
                        if (this.bEnableLogToFile == true) LogToFile.saFileLogValues[14].sVal = uiData.ToString();

                        // uiStatusWord is stored again inside UpdateStatusWord, which also
                        // refreshes the inhibit, standby and 2-phase flags from the same word.
                        this.UpdateStatusWord(ssData);
                        break;
                    }
            
               case ((byte)Protocol_LORVOVEL.eChannel.eMFRRevision):
                    {
                        // The revision number takes byte 6 as low byte and byte 7 as high byte.
                        // Byte 6 is also the channel code read above.
                        uiData = (ushort)((saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6] & 0xff) + (saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[7] << 8));
                        if (this.bSearchEnabled ==  false)
                        {
                            this.DevReadBackData.sFWrev = SerialCom_LORVOVEL.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        }
                        else
                        {
                            // During a search the sender address recorded in the event is logged
                            // and added as an unselected device, instead of overwriting this
                            // device's firmware string.
                            this.ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_LORVOVEL.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode), 1);
                            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiData, bSelected = false });
                            this.bAddressToSearchWithReplyReceived = this.bDevAddr;
                        }
                        break;
                    }

                case ((byte)Protocol_LORVOVEL.eChannel.eSetAddress):
                    {
                        // Keeps bDevAddr when the echoed low byte matches it and sets it to 0
                        // otherwise.
                        uiData = SerialCom_LORVOVEL.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                        if (this.bDevAddr == (byte)uiData)
                            this.bDevAddr = (byte)uiData;
                        else
                            this.bDevAddr = 0;
                        break;
                    }

                default:
                        break;
                }
            }
            else
            {
                // get the received message
                bChannelCode = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6];

                for (int x = 0; x < Protocol_LORVOVEL.SERIALCOM_CHANNEL_COUNT; x++)
                {
                    if (bChannelCode == Protocol_LORVOVEL.saChannels[x].bChannel_code)
                    {
                        bChannelId = Protocol_LORVOVEL.saChannels[x].bChannel_id;
                        break;
                    }
                }

                switch (bChannelId)
                {
                    case ((byte)Protocol_LORVOVEL.eChannel.eEepromReceived):
                        {
                            // Both received and transmitted EEPROM frames append rows at the
                            // address taken from the frame.
                            baData = SerialCom_LORVOVEL.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode, out uiAddress);
                            AddEepromData(baData, uiAddress);
                            break;
                        }
                    case ((byte)Protocol_LORVOVEL.eChannel.eEepromTransmitted):
                        {
                            baData = SerialCom_LORVOVEL.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode,  out uiAddress);
                            AddEepromData(baData, uiAddress);
                            break;
                        }
                    case ((byte)Protocol_LORVOVEL.eChannel.eCalibrationPointerReceived):
                        {
                            uiData = SerialCom_LORVOVEL.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode, out bCalibrationPointer);
                            UpdateCalibrationData(uiData, bCalibrationPointer);
                            break;
                        }
                    case ((byte)Protocol_LORVOVEL.eChannel.eDebugStatusWord):
                        {
                            // Replaces the whole debug word array with the decoded one.
                            this.DevReadBackData.uiaDebugStatusWords = SerialCom_LORVOVEL.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                            break;
                        }
                    case ((byte)Protocol_LORVOVEL.eChannel.eGpio):
                        {
                            this.DevReadBackData.uiaDebugGpioStatus = SerialCom_LORVOVEL.RxMsg_ReadGPIOStatusWordValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bChannelCode);
                            break;
                        }
                    case ((byte)Protocol_LORVOVEL.eChannel.eOperation):
                        {
                            //**** BL Reply received ?
                            if (this.Bootloader != null  || this.BootloaderBroadcast != null)
                            {
                                // bBroadCastEnabled picks the receiver. The single-device
                                // bootloader gets the frame alone; the broadcast one also gets the
                                // sender address.
                                if (this.bBroadCastEnabled == false)
                                {
                                    this.Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                }
                                else
                                {
                                    this.BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            // The tail advances after every event, including unmatched channels, so a frame that
            // is not recognised is consumed and never retried.
            this.bDeviceRxMsgEventsBufTail++;
            if (this.bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE) this.bDeviceRxMsgEventsBufTail = 0;
        }

        //****************************************************************************
        //*** DoEvents()
        //*******************************************************************************
        public override void DoEvents()
        {
            this.ucDeviceTCP.DoEvents();
        }

        ///*********************** StopCommunication *******************
        public override void StopCommunication()
        {
            // Stop serial com
            if (this.bReadEndless == true)
            {
                // Cyclic reading is stopped and the control's read-back UI re-enabled first. The
                // serial flags below are static, so they stop communication for every device
                // instance.
                this.ReadDeviceDataStop();
                this.ucDeviceTCP.ReadBackEnable();
            }

            SerialCom_LORVOVEL.ResetTxBuffer();
            SerialCom_LORVOVEL.EnableSerialCom(false);
            SerialCom_LORVOVEL.bReadThreadEnable = false;
            SerialCom_LORVOVEL.bWriteThreadEnable = false;

        }

        //********************** Close *****************
        public override void Close()
        {
            // Same serial shutdown as StopCommunication, without resetting the transmit buffer.
            // Errors while closing the log are ignored.
            SerialCom_LORVOVEL.EnableSerialCom(false);
            SerialCom_LORVOVEL.bReadThreadEnable = false;
            SerialCom_LORVOVEL.bWriteThreadEnable = false;
            //***************************************
            try
            {
                if (this.bEnableLogToFile == true) LogToFile.CloseFile();
            }
            catch
            {
            }
            //***************************************
        }

        //******************* EnableCommunication *****************
        public override void EnableCommunication()
        {
            // Serial communication is enabled before the base class runs its own enabling steps.
            SerialCom_LORVOVEL.EnableSerialCom(true);
            base.EnableCommunication();
        }

        //**************** SearchBus *****************
        public void SearchBus()
        {
            // Search Procedure is not already active.
            if (this.bSearchEnabled == false && this.tmrSearch.IsEnabled == false)
            {
                // Runs only when no search is active. Every device is stopped, the calling thread
                // sleeps 500 ms, and then only this device's communication is enabled. Clearing
                // the list also removes the own-address entry added at start-up.
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);
                this.EnableCommunication();
                this.tmrSearch.IsEnabled = true;
                this.bSearchEnabled = true;
                this.bAddressToSearch = 1;
                this.ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                this.DevReadBackData.DevicesConnectedList.Clear();
                this.ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        //****************** tmrSearch_Tick ************
        //** This is the Timer Tick event handler for
        //** the search thread timer.
        void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Tx Can be started, when Rx Fifo empty.
            if (SerialCom_LORVOVEL.bRxEnable == false  && this.bSearchEnabled == true)
            {
                // A probe is sent only when bRxEnable is false. Progress is computed after the
                // increment, so probing address 63 shows 64 * 100 / 127 = 50 %, and address 127
                // shows 100 %.
                if (this.bAddressToSearch < 128)
                {
                    SerialCom_LORVOVEL.TxMsg_ReadChnannelVal(this.bAddressToSearch, (byte)Protocol_LORVOVEL.eChannel.eMFRRevision, 0);
                    this.bAddressToSearch++;
                    this.ucDeviceTCP.UpdateProgressBar((ushort)(this.bAddressToSearch * 100 / 127));
                }
                else if (this.bAddressToSearch < 150)
                {
                    // Addresses 128 to 149 take 22 idle ticks and send nothing, which gives late
                    // replies time to arrive.
                    this.bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while replies are still pending, so late
                    // MFRRevision replies are still added to the connected list before the
                    // search ends.
                    if (SerialCom_LORVOVEL.NoMoreMessagesExpected() == true)
                    {
                        this.bSearchEnabled = false;
                        this.tmrSearch.IsEnabled = false;
                        this.ucDeviceTCP.UpdateStatusLog("", 1);
                        this.ucDeviceTCP.UpdateStatusLog("Search Results :" + this.DevReadBackData.DevicesConnectedList.Count, 1);
                        this.ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
            }
        }

        //**************** CreateControlWordForAllDevices **************
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiValue = 0;
            byte[] bVal = new byte[2];
            for (int x = 0; x < 16; x++)
            {
                // bControlWordBits needs at least 16 entries, and entry x becomes bit x. Example:
                // entries 0 and 15 true give 0x8001, sent as {0x80, 0x01}.
                uiValue = (ushort)(uiValue | (Convert.ToUInt16(bControlWordBits[x]) << x));
            }

            bVal[0] = (byte)((uiValue & 0xFF00) >> 8);
            bVal[1] = (byte)(uiValue & 0x00FF);
            this.ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            this.ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            
            if (bSetToAllDevices == true)
            {
                // Writes to every listed address, parsed from its text, whether or not the entry
                // is selected.
                for (int x = 0; x < this.DevReadBackData.DevicesConnectedList.Count; x++)
                {
                    this.ucDeviceTCP.UpdateStatusLog("Device Address :" + this.DevReadBackData.DevicesConnectedList[x].sAddress, 1);
                    SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(Convert.ToByte(this.DevReadBackData.DevicesConnectedList[x].sAddress), (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
                }
            }
            else
            {
                this.ucDeviceTCP.UpdateStatusLog("Device Address :" + this.bDevAddr, 1);
                SerialCom_LORVOVEL.TxMsg_WriteChnannelVal(this.bDevAddr, (byte)Protocol_LORVOVEL.eChannel.eControlWord, bVal, 1);
            }
            this.ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }
        //
        //  GUI Methods for Upload List Multi View
        //

        //**************** AddDeviceToUploadList **************
        public void AddDeviceToUploadList(byte bAddress)
        {
            // Added entries start unselected with firmware revision 0.
            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }
        //**************** ClearDeviceToUploadList **************
        public void ClearDeviceToUploadList()
        {
            this.DevReadBackData.DevicesConnectedList.Clear();
        }
        //**************** GetDeviceToUploadListCount **************
        public UInt16 GetDeviceToUploadListCount()
        {
            return (ushort)(this.DevReadBackData.DevicesConnectedList.Count());
        }

        //**************** RunUpload **************
        public void RunUpload()
        {
            for (int x = 0; x < DeviceManager.DevList.Count; x++)
            {
                // Every device in DeviceManager.DevList is stopped, and the shared transmit buffer
                // is reset after each one.
                DeviceManager.DevList[x].StopCommunication();
                SerialCom_LORVOVEL.ResetTxBuffer();                
            }

            // Setting the flag here routes later bootloader replies in ExecuteRxedMessages to
            // BootloaderBroadcast.
            this.bBroadCastEnabled = true;

            this.EnableCommunication();
             
            if(this.bBroadCastEnabled == false)
            {
                this.Bootloader.StartFWUpload(this.bDevAddr);
                
            }
            else
            {
                // The address array includes every entry in DevicesConnectedList in list order,
                // regardless of bSelected. Each sAddress must parse as a byte.
                byte[] SelectedAddress = new byte[this.DevReadBackData.DevicesConnectedList.Count];
                for (int x = 0; x < this.DevReadBackData.DevicesConnectedList.Count; x++)
                {
                    SelectedAddress[x] = Convert.ToByte(this.DevReadBackData.DevicesConnectedList[x].sAddress);
                }

                this.BootloaderBroadcast.StartFWUpload(SelectedAddress);
            }
        }

        //**************** BreakUpload **************
        public void BreakUpload()
        {
            // Communication is stopped before the matching bootloader is told to abort. Clearing
            // the flag afterwards sends later bootloader replies to Bootloader.
            if (this.bBroadCastEnabled == false )
            {
                StopCommunication();
                this.Bootloader.BreakUpload();
            }
            else
            {
                StopCommunication();
                this.BootloaderBroadcast.BreakUpload();
            }
            this.bBroadCastEnabled = false;
        }

        //**************** SetMonitorReadInterval **************
        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            // The setter reprograms tmrRead. An interval of 0 also clears bReadEndless, so the
            // next tick stops the timer.
            this.ulReadInterval = ulSetReadInterval;
            if (this.ulReadInterval == 0) this.bReadEndless = false;
        }
    }
}
