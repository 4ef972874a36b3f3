/*
 * Drives one TCP3500_H048G power supply from a desktop GUI through SerialCom_TCP3500_H048G.
 * Control methods send frames at once, but replies arrive asynchronously. AddRxedEvent queues each
 * reply in a fixed ring buffer, and ExecuteRxedMessages, called by a 10 ms DispatcherTimer, drains
 * one entry per call. It decodes the entry by channel code into saMonitorReadBackValues,
 * DevReadBackData, the log slots and the EEPROM and calibration tables, or forwards it to the
 * bootloader objects. A second timer repeats ReadAllData for endless polling: it charts and logs
 * the values already stored, then requests a fresh set. A third timer sweeps bus addresses for
 * SearchBus and fills DevicesConnectedList, which the broadcast firmware upload and the all-device
 * control word writer reuse.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using System.Linq;

namespace JalraRen.TCP3500_H048G
{
    #region DEVICE_TCP3500_H048G 

    /// <summary>
    /// Most state sits in plain fields behind pass-through properties whose setters only store the
    /// value; ulReadInterval is the exception, because its setter also retimes tmrRead.
    /// </summary>
    public class Device_TCP3500_H048G : Device_Template
    {
        #region DEVICE_TCP3500_H048G_DATA

        #region BOOTLOADER
        /// <summary>
        /// Neither bootloader object is created in this class. ExecuteRxedMessages checks them for
        /// null before forwarding replies, but RunUpload and BreakUpload call them directly, so
        /// they must be assigned before an upload starts.
        /// </summary>
        public Bootloader_TCP3500_H048G Bootloader;
        public Bootloader_TCP3500_H048G_Broadcast BootloaderBroadcast;
        #endregion

        #region MONITOR_DATA_LOGGING

        /// <summary>
        /// EnableLog replaces this instance and sets it to null when logging is turned off; every
        /// other use in this class sits behind a bEnableLogToFile check.
        /// </summary>
        public LogFile_TCP3500_H048G LogToFile = new LogFile_TCP3500_H048G();

        #endregion

        #region EEPROM

        /// <summary>
        /// ImportEepromTable and ExportEepromTable set sFilePath before each OpenFile, so this one
        /// instance serves both directions.
        /// </summary>
        public EepromFile_TCP3500_H048G EepromFile = new EepromFile_TCP3500_H048G();

        #endregion

        #region DEVICE_TCP3500_H048G_UI_DATA

        /// <summary>
        /// Because ChartSeries is a struct, its fields must be changed through
        /// saChartSeries[i].field. Editing a local copy leaves the array untouched, though adding
        /// to the series collection through a copy still reaches the shared collection.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// UpdateChart uses this value directly as an index into saMonitorReadBackValues, so it
            /// follows eReadbackValueIdx numbering; a negative value skips the series.
            /// </summary>
            public Int16 iSeriesSourceValIdx;                                     // Value Idx selected to be added to the ChartSeries
            /// <summary>
            /// Holds elapsed seconds. UpdateChart adds ulReadInterval / 1000 per sample, for
            /// example 0.5 for a 500 ms interval, so after four samples the X value is 2.0.
            /// </summary>
            public double uiChartTimeBase;                                      // X/Time value in the Chart
            public bool bSeriesEnabled;                                         // Is Series Enabled
            /// <summary>
            /// Only grows: UpdateChart raises it when a sample exceeds it, and only
            /// SetChartSeriesSource sets it back to 0.
            /// </summary>
            public ushort uiMaxValue;                                           // Current max value for Y of the Chart
            /// <summary>
            /// Stays 0 until SetSeriesLength computes it from the chart range and the read
            /// interval.
            /// </summary>
            public ushort uiSeriesLength;                                       // X axis length

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// Three entries back charts 1 to 3. SetChartSeriesSource and SetSeriesLength take a
        /// 1-based chart number and subtract one.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3]{
                                             new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                             new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                             new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
        };
        private bool _bReadEndless = false;
        private UInt32 _ulReadInterval;
        public bool bReadEndless { get { return this._bReadEndless; } set { this._bReadEndless = value; } }
        /// <summary>
        /// The setter also retimes tmrRead. Elsewhere in this class an interval of 0 means poll
        /// mode: ReadDeviceData then does one pass only, ClearErrors reads Vout itself, and
        /// SetMonitorReadInterval ends endless reading.
        /// </summary>
        public UInt32 ulReadInterval { get { return this._ulReadInterval; } set { this._ulReadInterval = value; tmrRead.Interval = TimeSpan.FromMilliseconds(this._ulReadInterval); } }
        private bool _bLockThread = true;
        public bool bLockThread { get { return this._bLockThread; } set { this._bLockThread = value; } }
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        /// <summary>
        /// Only the request flag feeds control word bits 2 and 3. b2PhaseEn is overwritten from
        /// status bit 7 by UpdateStatusWord, so the two flags can differ.
        /// </summary>
        private bool _b2PhaseEnRequest = false;
        /// <summary>
        /// Forwarded as the clear-errors argument of the voltage messages; ClearErrors raises it
        /// only around its own SetOutputVoltage call.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;
        /// <summary>
        /// Starts true. SetStandByAllConnectedPS inverts it before sending, so its first call sends
        /// false.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bOVPEn = false;
        /// <summary>
        /// bStandByEn and bInhibitEn are also overwritten from status bits 6 and 5 by
        /// UpdateStatusWord, so the next status reply replaces a local toggle with what the unit
        /// reports.
        /// </summary>
        public bool bStandByEn { get { return this._bStandByEn; } set { this._bStandByEn = value; } }
        public bool bInhibitEn { get { return this._bInhibitEn; } set { this._bInhibitEn = value; } }
        public bool b2PhaseEn { get { return this._b2PhaseEn; } set { this._b2PhaseEn = value; } }
        public bool b2PhaseEnRequest { get { return this._b2PhaseEnRequest; } set { this._b2PhaseEnRequest = value; } }
        public bool bOVPEn { get { return this._bOVPEn; } set { this._bOVPEn = value; } }

        public bool bOutputEnAllConnectedPS { get { return this._bOutputEnAllConnectedPS; } set { this._bOutputEnAllConnectedPS = value; } }
        public bool bClearErrorsAllConnectedPS { get { return this._bClearErrorsAllConnectedPS; } set { this._bClearErrorsAllConnectedPS = value; } }
                   public bool _bEnableLogToFile = false;      // Enable log of readed parameters to file
        public bool bEnableLogToFile { get { return this._bEnableLogToFile; } set { this._bEnableLogToFile = value; } }

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        private bool _bCustomerOnly = false;   // To differentiate writing of EEPROM in the field by the updater application and writing of EEPROM by debug application in the factory mode

        public bool bCustomerOnly { get { return this._bCustomerOnly; } set { this._bCustomerOnly = value; } }

        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };

        public string[] GetReadIntervals { get { return this.sReadIntervals; } }

        /// <summary>
        /// These are labels only. Their order is not the order of eReadbackValueIdx: "Vout" is
        /// entry 3 here, while eVout is 7.
        /// </summary>
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"};

        public string[] GetChartReadValues { get { return this.sChartReadValues; } }

        private bool _bBroadCastEnabled = false;

        /// <summary>
        /// Property that returns true if communication with the unit is the broadcast communication
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return this._bBroadCastEnabled; }
            set { this._bBroadCastEnabled = value; }
        }

        private bool _bSearchEnabled = false;

        /// <summary>
        /// Property that returns true if communication bus search is enabled.
        /// </summary>
        public bool bSearchEnabled
        {
            get { return this._bSearchEnabled; }
            set { this._bSearchEnabled = value; }
        }

        /// <summary>
        /// The next address tmrSearch_Tick will query. After passing 127 it keeps counting up to
        /// 150, and those extra ticks serve as a wait for late replies.
        /// </summary>
        private byte bAddressToSearch;
        private byte bAddressToSearchWithReplyReceived;

        /// <summary>
        /// Calibration mode enabled or Normal operation mode (ADCs/DACs calibration)
        /// </summary>
        public bool bCalibrationModeEnabled;
        #endregion


        #endregion

        #region MONITOR

        /// <summary>
        /// Each value is a position in saMonitorReadBackValues, and ExecuteRxedMessages and
        /// UpdateChart index with it, so the enum and the array must keep the same order.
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
        }

        /// <summary>
        /// uiVal holds the scaled value for Vout and Iout and the raw decoded word for the other
        /// channels, as ExecuteRxedMessages stores it.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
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

        /// <summary>
        /// LogDataToFile writes these 13 values, in this order, into log columns 1 to 13.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = {
                                                                    new MonitorReadBackValue("Vin L12",  0,  0, false),
                                                                    new MonitorReadBackValue("Vin L23",  0,  0, false),
                                                                    new MonitorReadBackValue("Vin L31",  0,  0, false),
                                                                    new MonitorReadBackValue("Freq L12", 0,  0, false),
                                                                    new MonitorReadBackValue("Freq L23", 0,  0, false),
                                                                    new MonitorReadBackValue("Freq L31", 0,  0, false),
                                                                    new MonitorReadBackValue("Tamb",     0,  0, false),
                                                                    new MonitorReadBackValue("Vout",     0,  0, false),
                                                                    new MonitorReadBackValue("Iout",     0,  0, false),
                                                                    new MonitorReadBackValue("Pout",     0,  0, false),
                                                                    new MonitorReadBackValue("Vint",     0,  0, false),
                                                                    new MonitorReadBackValue("Vref",     0,  0, false),
                                                                    new MonitorReadBackValue("Tsec",     0,  0, false)
        
        };

        #endregion



        /// <summary>
        /// The ring keeps one slot empty to tell full from empty, so at most 19 events can wait at
        /// a time.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// Only AddRxedEvent moves the head and only ExecuteRxedMessages moves the tail; equal
        /// indices mean the queue is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        #region EEPROM_CONSTS
        /// <summary>
        /// ReadEeprom covers these 256 bytes as 8 requests 32 apart. WriteEeprom and ClearEeprom
        /// cover them as 16 blocks of 16 bytes.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;    // printed on label portion address between [128 - 159]
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        #endregion 

        /// <summary>
        /// ExecuteRxedMessages reads baData[QST_DATA] to choose a handler, and the FW_REV handler
        /// reads two bytes further on, so every queued frame must reach those indices.
        /// </summary>
        private const byte QST_DATA = (byte)Protocol_TCP3500_H048G.eFrameData.PACKET_DATA_CHANNEL;     // channel code byte of a received frame
        private const byte BOOTLOADER_CODE_MIN_HEX = Protocol_TCP3500_H048G.CMD_CODE_GET_EEPROM_DATA_CUSTOMER;   // 0xE6: first code of the EEPROM/calibration/debug/bootloader channels
        /// <summary>
        /// UpdateCalibrationData ignores any pointer at or above this count, so a reply can never
        /// write past the constants array.
        /// </summary>
        private const byte CALIBR_POINTER_MAX = (byte)Protocol_TCP3500_H048G.eCalibConstID.CALIBID_COUNT;
        private const byte CALIBR_POINTER_WRITE_2_EEPROM = (byte)Protocol_TCP3500_H048G.eCalibConstID.CALIBID_WRITE_TO_EEPROM;
        /// <summary>
        /// EnableCalibrationMode sends this pointer with WriteCalibrationData to switch the mode;
        /// it is not an index into the constants array.
        /// </summary>
        private const byte CALIBR_POINTER_CALIBRATION_MODE_ENABL = 0xFE;

        public Protocol_TCP3500_H048G.RxMessage[] saTxMessageBuf = new Protocol_TCP3500_H048G.RxMessage[DEV_TX_BUF_SIZE];

        /// <summary>
        /// Drives endless reading; DeviceInitialize leaves it disabled, and ReadDeviceData enables
        /// it.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Its 10 ms tick drains the receive ring one event at a time, which caps processing at
        /// about 100 replies per second.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// Paces the bus search at one step per 10 ms tick; SearchBus enables it, and
        /// tmrSearch_Tick disables it when the search ends.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Passed as bSave to CreateControlWord, where it sets bit 15, or as the save argument of
        /// TxMsg_SetOutputVoltage.
        /// </summary>
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Forwarded only to the single-unit TxMsg_SetOutputVoltage calls; the global voltage
        /// message does not take it.
        /// </summary>
        public bool bEnable2ndCOM = false;

        private ucDevice_TCP3500_H048G ucDeviceTCP;

        public Thread RxMsgExecuteThread;   
        /// <summary>
        /// One queued reply: the sender address, the event id passed by the caller and the received
        /// frame bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
        /// <summary>
        /// ExecuteRxedMessages chooses its handler from the channel code inside baData; bEventID is
        /// stored but not read in this class.
        /// </summary>
        public enum eRxMsgEvents : int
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

        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        public BindingData DevReadBackData = new BindingData();

        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// bDevAddr is set before DeviceInitialize because DeviceInitialize adds that address to
        /// DevicesConnectedList. A null ucDev is replaced by a control built without any device
        /// link.
        /// </summary>
        public Device_TCP3500_H048G(ucDevice_TCP3500_H048G ucDev, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.DeviceInitialize();
            this.ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_H048G();
            this.ucDevice = this.ucDeviceTCP;
        }

        /// <summary>
        /// Here the control is built with a reference to this device, and ucDeviceTCP is the same
        /// object cast to its concrete type.
        /// </summary>
        public Device_TCP3500_H048G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            this.DeviceInitialize();

            this.ucDevice = new ucDevice_TCP3500_H048G(this, sDeviceName, bDevId, bDeviceAddress);
            this.ucDeviceTCP = (ucDevice_TCP3500_H048G)this.ucDevice;
        }

        /// <summary>
        /// Calling Start and then setting IsEnabled to false leaves tmrRead and tmrSearch stopped
        /// but with their handlers attached, ready for ReadDeviceData and SearchBus to switch them
        /// on. The priority change applies to the thread that owns the timer's dispatcher, which is
        /// the creating thread. Each series gets a (-1, -1) placeholder point that
        /// SetChartSeriesSource later clears. A second call would attach every Tick handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            this.tmrRead.Tick += new EventHandler(tmrRead_Tick);
            this.tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            this.tmrRead.Start();
            this.tmrRead.IsEnabled = false;

            this.tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            this.tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.tmrExecuteRxedData.Start();
            this.tmrExecuteRxedData.IsEnabled = true;
            this.tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            this.tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            this.tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.tmrSearch.Start();
            this.tmrSearch.IsEnabled = false;

            // Assigning through the property also sets tmrRead to 1000 ms, which replaces the 1 s
            // interval set above.
            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
            // The device's own address starts the list as the selected entry; SearchBus clears the
            // whole list, including this entry.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }


        /// <summary>
        /// Show Chart tab in GUI
        /// </summary>
        /// <param name="bIdx"></param>
        public override void SelectTab(byte bIdx)
        {
            // The control switches tab first; bLastSelectedTab is then recorded for the base
            // class.
            this.ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return this.ucDeviceTCP.GetSelectedTab();
        }


        /// <summary>
        /// Used in Power Supply GUI
        /// </summary>
        /// <param name="uiVoltage"></param>
        /// <param name="bSaveToEeprom"></param>
        /// <returns></returns>
        public bool SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // The bounds are inclusive, so 9500 and 50500 are sent while 9499 returns false
            // without any frame. The output-enable argument is always true here.
            if ((uiVoltage >= 9500) && (uiVoltage <= 50500))
            {                                
                SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return true;
            }
            else
            {                
                return false;
            }
        }

        /// <summary>
        /// Set Output Voltage of all units connected to the Bus
        /// </summary>
        /// <param name="uiVoltage"></param>
        /// <param name="bSaveToEeprom"></param>
        public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Sends to address 255 with no range check and without the second COM flag, unlike
            // SetOutputVoltage.
            SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltageGlobal(255, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        /// <summary>
        /// All PS connected to the bus get stand by or unstand by
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            // The flag is inverted before sending, then a voltage-0 frame carries the new enable
            // state to bDevAddr only. The status request that follows makes the reply refresh the
            // local flags through UpdateStatusWord.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_STATUS, 0);
        }

        /// <summary>
        /// Enable or disable Stand By if output voltage not used 230Vdc. In that mode PFC and SEC output voltage is 0 volts.
        /// </summary>
        /// <returns></returns>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWordFlags = 0;

            // The pattern is: invert the flag, rebuild the whole control word, send it high byte
            // first, pause 100 ms, then request a readback. Example: if only standby becomes set,
            // the word is 0x0009, sent as 0x00, 0x09, because bit 3 is set whenever no 2-phase
            // request is pending.
            bStandByEn = !bStandByEn;
            uiControlWordFlags = CreateControlWord(NO_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
            return bStandByEn;
        }

        /// <summary>
        /// Enable or disable INHIBIT 
        /// </summary>
        /// <returns></returns>
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWordFlags = 0;

            // Same sequence as SetStandBy, with inhibit in control word bit 1. A later status
            // reply overwrites bInhibitEn from status bit 5.
            bInhibitEn = !bInhibitEn;
            uiControlWordFlags = CreateControlWord(NO_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
            return bInhibitEn;
        }

        /// <summary>
        /// Enable or disable 2 Phase mode (2 out of 3 Vin) if line to line voltage > 500Vac.
        /// </summary>
        /// <returns></returns>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWordFlags = 0;

            // Both flags are inverted, but only b2PhaseEnRequest feeds the control word. Example:
            // a request going from false to true moves the set bit from bit 3 to bit 2.
            this.b2PhaseEn = !this.b2PhaseEn;
            this.b2PhaseEnRequest = !this.b2PhaseEnRequest;
            uiControlWordFlags = CreateControlWord(NO_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
            return this.b2PhaseEn;
        }


        /// <summary>
        /// Write settings (HW control word e.g INH, stand by, 2phase enable and OVP enable)  to EEPROM (volatile) and also to FRAM 
        /// </summary>
        /// <returns></returns>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWordFlags = 0;

            // Nothing is inverted here: the current flags are sent again with bit 15 added.
            // Example: 0x0019 becomes 0x8019, sent as 0x80, 0x19.
            uiControlWordFlags = CreateControlWord(SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
            return true;
        }

        /// <summary>
        /// Enable or disable OverVoltage Protection (OVP). 
        /// PFC stage overvoltage stops working with a fault shutdown if Vout is !>= 58V 
        /// SEC stage overvoltage stops working with a fault shutdown if Vout is !>= 56V
        /// </summary>
        /// <returns></returns>
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            UInt16 uiControlWordFlags = 0;

            // OVP maps to control word bit 4; the false argument is the same value as
            // NO_SAVE_VOUT_TO_EEPROM, so bit 15 stays clear.
            bOVPEn = !bOVPEn;
            uiControlWordFlags = CreateControlWord(false);
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
            return bOVPEn;
        }

        /// <summary>
        /// Composes up unit control word of 16 bits.
        /// </summary>
        /// <returns>16 bit value</returns>
        private ushort CreateControlWord(bool bSave)
        {
            // Bits 2 and 3 always hold opposite values, so exactly one of them is set. Example:
            // standby on, inhibit off, no 2-phase request and OVP on gives 0x0001 | 0x0008 |
            // 0x0010 = 0x0019.
            ushort uiControlWordFlags = 0;
            uiControlWordFlags |= (ushort)Convert.ToUInt16(bStandByEn);                     // Bit 0:    0 - Output ON, 1 - Output OFF
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);              // Bit 1:    0 - Output ON, 1 - Inhibit
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);        // Bit 2:    2 to 3 Phase mode auto switch (1 - 2 Phase)
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);       // Bit 3:    2 to 3 Phase mode manual switch (1 - 3 Phase)
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(this.bOVPEn) << 4);             // Bit 4:    0 - disable, 1 - enable
            if (bSave)
            {
                uiControlWordFlags |= 0x8000;                   // BIT 15 - Save to EEPROM
            }

            return uiControlWordFlags;
        }

        /// <summary>
        /// Clear flags (OVT, OVP, OLP) and keeps them in mind. From Control Loop flags are cleared and Faulty Shutdown exits
        /// </summary>
        /// <returns></returns>
        public bool ClearErrors()
        {
            // The flag stays true only while SetOutputVoltage runs, so the clear request travels
            // in the voltage frame. In poll mode the setpoint is read first and one queued reply
            // is processed before the setpoint is sent back. If uiVref falls outside 9500 to
            // 50500, no frame is sent but true is still returned. A non-numeric uiVref makes
            // Convert.ToUInt16 throw.
            this.bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)            // poll mode
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(this.DevReadBackData.uiVref), false);
            this.bClearErrorsAllConnectedPS = false;
            return true;
        }

        public bool UpdateStatusWord(UInt16 uiStatus)
        {

            this.DevReadBackData.uiStatusWord = uiStatus;

            // Example: status 0x00A0 sets inhibit (bit 5) and 2-phase (bit 7) and clears standby
            // (bit 6).
            this.bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x1);
            this.bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x1);
            this.b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x1);

            return true;
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiStatus = new UInt16[4];

            for (int i = 0; i < 4; ++i)
            {
                // Each pair of bytes is read high byte first: 0x12, 0x34 gives 0x1234. An array
                // shorter than 8 bytes throws IndexOutOfRangeException.
                uiStatus[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[(i * 2) + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiStatus;
        }


        /// <summary>
        /// Puts in Eeprom content the values from Eeprom view
        /// </summary>
        /// <param name="bVal"></param>
        /// <param name="bAddress"></param>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // Only replaces an existing entry; an address at or beyond the current list length is
            // ignored. The hex text is not zero-padded, so 0x0A shows as "A".
            if (bAddress >= EepromData.EepromContent.Count)
                return;
            EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
        }

        /// <summary>
        /// Puts in Eeprom content the values from Eeprom view
        /// </summary>
        /// <param name="baStatus"></param>
        /// <param name="uiAddress"></param>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            // Appends in arrival order, and each entry's address text is uiAddress + i in decimal.
            // WriteEeprom later uses list position, not this text, to place each byte, so replies
            // are expected in address order.
            if (baStatus == null)
                return;
            for (int i = 0; i < baStatus.Length; ++i)
            {
                EepromData.EepromContent.Add(new EepromData
                {                    
                    sAddress = (uiAddress + i).ToString(),
                    sValHex = baStatus[i].ToString("X"),
                    sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                    sValDec = baStatus[i].ToString()
                });
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared first, so every failure path below leaves it empty.
            EepromData.EepromContent.Clear();        // Delete data if there is any
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // More than 256 rows is rejected outright.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                else
                {
                    for (ushort i = 0; i < EepromFile.uiDataCount; ++i)
                    {
                        // Convert.ToByte throws for text that is not a number from 0 to 255; the
                        // catch then empties the whole table, so a partial import is never kept.
                        try
                        {
                            EepromData.EepromContent.Add(new EepromData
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
                
            }
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            // Each row fills the address, hex and decimal slots of the line buffer before
            // WriteData. Any exception returns false.
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; ++i)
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

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Pointers come from reply frames, so out-of-range ones are dropped. The array is
            // assigned back through the property, so whatever the setter does also runs for this
            // in-place change.
            if (bCalibrPointer >= CALIBR_POINTER_MAX)
                return;
            UInt16[] uiCalibrVals = DevReadBackData.uiaCalibrationConstantsValues;
            uiCalibrVals[bCalibrPointer] = uiValue;
            DevReadBackData.uiaCalibrationConstantsValues = uiCalibrVals;
        }

        /// <summary>
        /// Starts timer for read of device .
        /// Set bEnableLogToFile = true to log readed parameters to *.csv file.
        /// </summary>
        /// <returns></returns>
        public bool ReadDeviceData()
        {
            // Nothing is sent unless serial communication is enabled. Endless mode needs both
            // bReadEndless and a non-zero interval. Otherwise one pass runs, with the log opened
            // and closed around it. That single pass logs the values stored before its own
            // requests, because their replies are processed later.
            if (SerialCom_TCP3500_H048G.bSerialComEnabled)
            {
                if (this.bReadEndless && ulReadInterval > 0)
                {
                    this.tmrRead.IsEnabled = true;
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
                    
                    ReadAllData();    
                    
                    if (bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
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
        /// Stops reading of device 
        /// Set bEnableLogToFile = true to log readed parameters to *.csv file.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Setting the interval to 0 goes through the property. Clearing bReadEndless makes the
            // next tmrRead_Tick disable the timer.
            ulReadInterval = 0;
            this.bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        public void ReadAllData()
        {
            // Charts and the log are updated before the requests go out, so each pass shows the
            // replies processed since the previous pass, not the values it is asking for.
            ucDeviceTCP.UpdateChart1Axis((ushort)this.saChartSeries[0].uiChartTimeBase, this.saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)this.saChartSeries[1].uiChartTimeBase, this.saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)this.saChartSeries[2].uiChartTimeBase, this.saChartSeries[2].uiMaxValue);

            UpdateChart();
            LogDataToFile();

            // 19 channel reads are queued per pass; each reply comes back through AddRxedEvent and
            // is decoded in ExecuteRxedMessages.
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L1,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L2,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L3,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L1,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L2,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L3,            0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUT,                0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_IOUT,                0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_POUT,                0);

            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUTSET,                0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VINT,               0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_ERROR_INDICATOR1,    0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_ERROR_INDICATOR2,    0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_TEMPSENSOR0_AMBIENT,               0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_TEMPSENSOR2_SEC,               0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_WARNING_INDICATOR,  0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL,  0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_STATUS,         0);
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_DEBUG_STATUS_WORDS, 0);
        }

        public string ReadVout()
        {
            // The returned text is whatever uiVref holds after 200 ms. It changes only once
            // ExecuteRxedMessages handles the reply, and a DispatcherTimer cannot tick on a thread
            // that is sleeping, so a call on the timer's own thread returns the earlier value.
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUTSET, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }


        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Slot 0 takes the timestamp and slots 1 to 13 take saMonitorReadBackValues in
                // array order. If the log array is shorter, the exception is swallowed and the
                // partly filled row is still written.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; ++i)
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
        /// Enable or disable log of data read from the device.
        /// </summary>
        /// <param name="bEnable">Enable or disable log</param>
        /// <param name="path">Directory PATH</param>
        /// <param name="extension">*.csv</param>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            // A fresh log object is created on every enable. The header is written and logging
            // switched on only when ExistFile confirms the path; otherwise bEnableLogToFile keeps
            // its old value.
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_H048G(path, extension);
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

        public void ReadFWrevision()
        {
            // sFWrev is emptied so the GUI shows nothing until the reply arrives. Outside a bus
            // search, the FW_REV handler fills it again.
            SerialCom_TCP3500_H048G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";                                // Reset value
            SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FW_REV, 0);
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the local address; nothing is sent to the unit.
            this.bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            return Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                   "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                   "   Output Current :                    73A         " + Environment.NewLine +
                   "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                   "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                   "                                       0 - 70°C of ambient ";
        }

 
        public void ChangeStatusWordBit(byte bBit)
        {
            // The bit number is split into a word index (high byte) and a bit within that word
            // (low byte). Example: bit 37 gives 37 / 16 = 2 and 37 % 16 = 5, sent as 0x0205.
            SerialCom_TCP3500_H048G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((byte)(bBit / 16) << 8) + (byte)(bBit % 16)));

        }


        public void ResetAddress()
        {
            // Sends a fixed two-byte payload to address 0xFF on the address-reset channel; no
            // local state changes.
            byte[] baData = new byte[2];
            baData[0] = 0x33;
            baData[1] = 0x55;
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(0xFF, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_ADDRESS_RESET, baData, 0);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address is taken first. The ADDRESS_ASSIGNMENT reply then keeps it if the
            // echoed value matches, or sets it to 0 if not. The byte cast truncates, so 300
            // becomes 44.
            this.bDevAddr = (byte)uiPSAddr;
            byte[] baData = new byte[2];
            baData[0] = 0x00;
            baData[1] = this.bDevAddr;
            SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(0xFF, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, baData, 1);
        }

        public void ReadEeprom()
        {
            // The table is cleared because replies append through AddEepromData. There are 256 /
            // 32 = 8 requests at start addresses 0, 32 … 224, each asking for a count of 16, with
            // 240 ms between requests.
            this.EepromData.EepromContent.Clear();
                for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; ++i)
                {
                    SerialCom_TCP3500_H048G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                    System.Threading.Thread.Sleep(200);
                    System.Threading.Thread.Sleep(40);
                }
        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            // Each block holds 16 bytes, written at address 16 × i with a count argument of 8. The
            // number of blocks is Count / 16, so 256 entries give 16 writes, while 250 entries
            // give 15 and leave the last 10 unwritten. A bad sValDec makes Convert.ToByte throw
            // out of this method. When bCustomerOnly is true it overrides the parameter.
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromDataToMod = new Eeprom();
                EepromDataToMod.EepromContent = this.EepromData.EepromContent;
                for (int i = 0; i < EepromDataToMod.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2); ++i)
                {
                    for (int j = 0; j < baData.Length; ++j)
                    {
                        baData[j] = Convert.ToByte(EepromDataToMod.EepromContent[j + (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i].sValDec);
                    }
                    if (bCustomerOnly)
                    {
                        SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(baData.Length / 2), baData, bCustomerOnly); 
                    }
                    else
                    {
                        SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(baData.Length / 2), baData, bDebugCustomerOnly);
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

        public void ClearEeprom()
        {
            // Fills 256 / 16 = 16 blocks with 0xFF at addresses 0, 16 … 240, pausing 80 ms after
            // each write.
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            for (int i = 0; i < baData.Length; ++i)
            {
                baData[i] = 0xFF;
            }
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); ++i)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteEepromData(bDevAddr, (byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                System.Threading.Thread.Sleep(40);

                System.Threading.Thread.Sleep(40);
            }


        }


        public void ChartLogInit()
        {
           
        }

        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based: chart 1 uses slot 0, and chart 0 throws
            // IndexOutOfRangeException. Clearing the series also removes the (-1, -1) placeholder.
            // The X time and the Y maximum restart at 0, while uiSeriesLength is kept.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // The step is in seconds: 1000 ms gives 1.0 per call. With an interval of 0 every
            // point shares the same X.
            double uiTimeBaseMs = (double)ulReadInterval / (double)1000;
            GC.Collect();
            // A series is fed only when it is enabled and has a non-negative source index; each
            // call adds one point and removes at most one.
            if (saChartSeries[0].bSeriesEnabled && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {                
                saChartSeries[0].uiChartTimeBase += uiTimeBaseMs;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Series 0 trims when its count reaches the length, series 1 and 2 only when the
                // count exceeds it. With a length of 132, series 0 therefore settles at 131 points
                // and the others at 132.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {                    
                    saChartSeries[0].series.RemoveAt(0);
                    
                   
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    // The new maximum is the sample truncated to ushort plus one: 48.7 gives 49. A
                    // sample equal to the current maximum leaves it unchanged.
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (saChartSeries[1].bSeriesEnabled && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                
                saChartSeries[1].uiChartTimeBase += uiTimeBaseMs;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {                    
                    saChartSeries[1].series.RemoveAt(0);                    
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (saChartSeries[2].bSeriesEnabled && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                
                saChartSeries[2].uiChartTimeBase += uiTimeBaseMs;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {                    
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }

        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                // Length = range × 1000 / interval, plus 10 %. Example: a 60 s range at 500 ms
                // gives 60000 / 500 = 120, then 120 × 110 / 100 = 132 points. With an interval of
                // 0 the length is left as it was.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((UInt32)uiChartRange * (UInt32)1000 / ulReadInterval) * 110 / 100);
            }
            // The count is captured before the loop, so exactly count − length of the oldest
            // points are removed: 200 points with length 132 loses 68. When the count is already
            // within the length, the loop does not run.
            UInt16 uiSeriesCount = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < uiSeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength; ++i)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }


        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // The read that follows the write makes the unit report the stored value, which the
            // CALIBRATION_DATA handler puts into the constants array.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TCP3500_H048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Unlike WriteCalibrationConst, no readback follows, so the displayed constant stays
            // as it was.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);    // write default calib to FRAM and not set local variables of control - DAC ch calib
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Pointer CALIBR_POINTER_WRITE_2_EEPROM with data 0 acts as a command, not as a
            // constant index.
            SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, CALIBR_POINTER_WRITE_2_EEPROM, 0);       // stores in FRAM constants from local variables and also to Eeprom
        }

        public bool EnableCalibrationMode()
        {
            // The flag is inverted first, and its new value chooses between the unlock frame and
            // the lock frame. Either way the debug status words are then requested so the display
            // shows the unit's state.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, CALIBR_POINTER_CALIBRATION_MODE_ENABL, 0xAA55);      // Code to unlock calibr (0xAA) and to enable it or not (0x55) - in that mode all calibr DAC constants are set to default values for all channels
                SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_DEBUG_STATUS_WORDS, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_TCP3500_H048G.TxMsg_WriteCalibrationData(bDevAddr, CALIBR_POINTER_CALIBRATION_MODE_ENABL, 0);      // Code to lock calibr and to to normal operation
                SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_DEBUG_STATUS_WORDS, 0);
            }

            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            // Changes only the local flag; the unit stays in whatever mode it was last sent.
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // One request per constants slot, with the pointer cast to byte. Replies fill the
            // slots through UpdateCalibrationData.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; ++i)
            {
                SerialCom_TCP3500_H048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }
        #region READ_EVENT

        /// <summary>
        /// Event triggered if tmrRead is enabled in Timer Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrRead_Tick(object sender, EventArgs e)
        {        
            // Clearing bReadEndless elsewhere turns the timer off at its next tick, so endless
            // reading ends within one interval.
            tmrRead.IsEnabled = this.bReadEndless;      // while testing set this to false, not to have many readings in log file, ReadBackConstantlyOn should be also false
            if (this.bReadEndless == true)
            {
                ReadAllData(); 
            }
        }

        #endregion

        public void Read(ushort uiVoltage)
        {
            // The loop body runs exactly once. An input of 1024 sends 200, and any other input
            // sends 1024. bStandByEn is passed as the third argument, and nothing is saved to
            // EEPROM.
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
                SerialCom_TCP3500_H048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);  // Eeprom save ignored - 0
            } while (false);
        }

        #region RXED_EVENTS

        // Called from transmition thread
        /// <summary>
        /// Loads received messages into a device buffer for later execution.
        /// </summary>
        /// <param name="bAddr">Device address</param>
        /// <param name="bEvent">One of six eEvents</param>
        /// <param name="baData">Data received with request replay</param>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Load data for later execution; a new event is dropped when the ring is full
            if ((this.bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == this.bDeviceRxMsgEventsBufTail)
                return;
            // The ring is full when advancing the head would meet the tail: with head 19 and tail
            // 0, (19 + 1) % 20 = 0, so the event is dropped. The data array is stored as the
            // caller's reference.
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bEventID    = bEvent;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].baData      = baData;
            // The wrap is done by compare-and-reset, so the head stays from 0 to 19.
            ++this.bDeviceRxMsgEventsBufHead;
            if (this.bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                this.bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once bRxMsgExecuteThreadEnable is false the timer is stopped; nothing in this class
            // starts it again.
            if (bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();
            }
        }

        public void StopExecuteRxedMessage()
        {
            // Stops both the reply draining and endless reading. The search timer is left as it
            // is.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        // Called from GUI thread
        public void ExecuteRxedMessages()
        {
            // Handles at most one queued event per call, so a burst of 19 replies takes 19 timer
            // ticks. Channel codes below BOOTLOADER_CODE_MIN_HEX are measurement and control
            // channels; the rest are EEPROM, calibration, debug and bootloader replies.
            byte bData = 0;
            byte bChannelId = 0;
            UInt16 uiData = 0;
            double dblData = 0;
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                if (saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[QST_DATA] < BOOTLOADER_CODE_MIN_HEX)            // regular PS
                {
                    bData = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[QST_DATA];
                    // The code is mapped to a channel id through the protocol table. If no entry
                    // matches, bChannelId stays 0 and the switch handles it as channel id 0.
                    for (int i = 0; i < Protocol_TCP3500_H048G.saChannels.Length; ++i)
                    {
                        if (bData == Protocol_TCP3500_H048G.saChannels[i].bChannel_code)
                        {
                            bChannelId = Protocol_TCP3500_H048G.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bChannelId)
                    {
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L1:
                            {
                                // RxMsg_SendChannelValue decodes the data word from the frame; its
                                // out byte overwrites bData, which is not used again in this call.
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiData;
                                DevReadBackData.uiVinL1 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[1].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L2:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiData;
                                DevReadBackData.uiVinL2 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[2].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VIN_L3:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiData;
                                DevReadBackData.uiVinL3 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[3].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L1:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = uiData;
                                DevReadBackData.uiFreqL1 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[4].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L2:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiData;
                                DevReadBackData.uiFreqL2 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[5].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FREQ_L3:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiData;
                                DevReadBackData.uiFreqL3 = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[6].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUT:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);   
                                // Only Vout is scaled, by the channel's uiUnit, for the chart and
                                // the display; the log slot receives the raw word.
                                dblData = (double)uiData / (double)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUT].uiUnit;  // VOUT in Volt
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = dblData;
                                DevReadBackData.uiVout = dblData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[8].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_IOUT:
                            {
                                // Iout is scaled by its channel uiUnit, and the log, unlike the
                                // Vout log slot, receives the scaled value.
                                dblData = (double)SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData) / (double)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.eChannelID.CHNID_IOUT].uiUnit;  // IOUT in Ampers
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = dblData;
                                DevReadBackData.uiIout = dblData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[9].sVal = dblData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VINT:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);   
                                // The display gets Vint scaled by its uiUnit, while the chart
                                // array and the log keep the raw word.
                                dblData = (double)uiData / (double)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.eChannelID.CHNID_VINT].uiUnit;  // VINT in Volt
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = uiData;
                                DevReadBackData.uiVint = dblData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[11].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_POUT:
                            {
                                
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = (double)uiData;
                                DevReadBackData.uiPout = uiData.ToString();                                
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[10].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_TEMPSENSOR0_AMBIENT:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = uiData;
                                DevReadBackData.uiTamb = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[7].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_TEMPSENSOR2_SEC:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                this.saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = uiData;
                                DevReadBackData.uiTsec = uiData.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[13].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUTSET:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                // A reply of 0xFFFF leaves the stored setpoint and its log slot
                                // unchanged.
                                if (uiData != 0xFFFF)
                                {
                                    this.saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = uiData;
                                    DevReadBackData.uiVref = uiData.ToString();
                                    if (bEnableLogToFile) { LogToFile.saFileLogValues[12].sVal = uiData.ToString(); }
                                }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_ERROR_INDICATOR1:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                DevReadBackData.uiErrorIndicator1 = uiData;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[15].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_ERROR_INDICATOR2:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                DevReadBackData.uiErrorIndicator2 = uiData;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[16].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_WARNING_INDICATOR:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                DevReadBackData.uiWarningIndicator = uiData;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[17].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                DevReadBackData.uiControlWord = uiData;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[18].sVal = uiData.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_STATUS:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    
                                DevReadBackData.uiStatusWord = uiData;
                                UInt16 uiStatusWord = uiData;
                                if(bEnableLogToFile) { LogToFile.saFileLogValues[14].sVal = uiData.ToString(); }
                                // The word was stored above, and UpdateStatusWord stores it again
                                // and also refreshes the inhibit, standby and 2-phase flags from
                                // bits 5 to 7.
                                UpdateStatusWord(uiStatusWord);
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FW_REV:
                            {
                                // The revision word is read from the data bytes after channel code
                                // and control byte, low byte first, unlike the control word, which
                                // is sent high byte first. Example: data bytes 0x05, 0x01 give 0x0105.
                                uiData = (UInt16)(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[QST_DATA + 2] & 0xFF);
                                uiData += (UInt16)(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[QST_DATA + 3] << 8);
                                // Outside a search the reply sets the displayed revision. During a
                                // search each reply adds an unselected entry for the replying
                                // address and a line in the status log.
                                if (bSearchEnabled == false)
                                {
                                    DevReadBackData.sFWrev = SerialCom_TCP3500_H048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);    // FW revision
                                }                                     
                                else
                                {
                                    this.ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_H048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData), 1);
                                    DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiData, bSelected = false });
                                    this.bAddressToSearchWithReplyReceived = bDevAddr;
                                }
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT:
                            {
                                uiData = SerialCom_TCP3500_H048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                                // The echoed address decides the outcome: if it equals the address
                                // SetAddress stored, the address is kept; any other value resets
                                // bDevAddr to 0.
                                if (this.bDevAddr == (byte)uiData)              // chnage address on success
                                {
                                    this.bDevAddr = (byte)uiData;
                                }
                                else
                                {
                                    this.bDevAddr = 0;
                                }
                            }
                            break;
                        default:
                            {

                            }
                            break;
                    }
                }
                else                // Bootloader message reply
                {
                    // The same code-to-id lookup as above, here for EEPROM, calibration, debug and
                    // bootloader channels.
                    bData = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[QST_DATA];
                    for (int i = 0; i < Protocol_TCP3500_H048G.saChannels.Length; ++i)
                    {
                        if (bData == Protocol_TCP3500_H048G.saChannels[i].bChannel_code)
                        {
                            bChannelId = Protocol_TCP3500_H048G.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannelId)
                    {
                        // Both EEPROM areas append through AddEepromData with the start address
                        // decoded from the frame.
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_RW_EEPROM_CUSTOM:
                            {
                                ushort uiAddress;
                                byte[] baDataRxed = SerialCom_TCP3500_H048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData, out uiAddress);
                                AddEepromData(baDataRxed, uiAddress);
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_RW_EEPROM_STATIC:
                            {
                                ushort uiAddress;
                                byte[] baDataRxed = SerialCom_TCP3500_H048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData, out uiAddress);
                                AddEepromData(baDataRxed, uiAddress);
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_CALIBRATION_DATA:
                            {
                                byte bCalibrPointer;
                                // The decoder returns the value and its pointer, and
                                // UpdateCalibrationData drops pointers at or above
                                // CALIBR_POINTER_MAX.
                                uiData = SerialCom_TCP3500_H048G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData, out bCalibrPointer);
                                UpdateCalibrationData(uiData, bCalibrPointer);
                            }
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_DEBUG_STATUS_WORDS:        // Not received if 0x24 with no data
                            {
                                DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_H048G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bData);
                            }   
                            break;
                        case (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_BOOTLOAD_MODE:        // Fw update messages
                            {
                                // Without broadcast only Bootloader receives the frame; with
                                // broadcast, BootloaderBroadcast receives the replying address as
                                // well.
                                if ((Bootloader != null) || (BootloaderBroadcast != null))
                                {
                                    if (bBroadCastEnabled == false)
                                    {
                                        if (Bootloader != null)
                                        {
                                            Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                        }
                                    }
                                    else
                                    {
                                        BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData);
                                    }

                                }
                            }
                            break;
                        default:
                            {

                            }
                            break;
                    }
                }


                // The tail moves only after the handler returns. If a handler throws, the same
                // event is handed over again on the next call.
                ++this.bDeviceRxMsgEventsBufTail;
                if (this.bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    this.bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }
        #endregion 

        public override void DoEvents()
        {
            this.ucDeviceTCP.DoEvents();
        }

        public override void StopCommunication()
        {
            // Endless reading is stopped first and the control is told, then the transmit buffer
            // is emptied and serial I/O and both worker flags are switched off.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                this.ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TCP3500_H048G.ResetTxBuffer();
            SerialCom_TCP3500_H048G.EnableSerialCom(false);
            SerialCom_TCP3500_H048G.bReadThreadEnable = false;
            SerialCom_TCP3500_H048G.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Unlike StopCommunication, this leaves the transmit buffer and endless reading as
            // they are. Errors while closing the log are swallowed.
            SerialCom_TCP3500_H048G.EnableSerialCom(false);
            SerialCom_TCP3500_H048G.bReadThreadEnable = false;
            SerialCom_TCP3500_H048G.bWriteThreadEnable = false;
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

        public override void EnableCommunication()
        {
            // Serial I/O is enabled before the base class step, so anything the base class sends
            // can already go out.
            SerialCom_TCP3500_H048G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Initiates address search. Set flag bSearchEnabled and tmrSearch is enabled.
        /// Tmr element is executed when bSearchEnabled = true and sets bSearchEnabled = false when all addresses are looked for.
        /// Old address + new address are stored in two variables: bAddressToSearch and bAddressToSearchWithReplyReceived.
        /// Copy of devices connected to the bus are stored in: DevReadBackData.DevicesConnectedList
        /// </summary>
        public void SearchBus()
        {
            // A search starts only when neither the flag nor the timer is active. It stops every
            // device, waits 500 ms, re-enables communication, starts at address 1 and empties
            // DevicesConnectedList.
            if (!bSearchEnabled)
            {
                if (!tmrSearch.IsEnabled)
                {
                    DeviceManager.StopCommunicationAllDevices();
                    System.Threading.Thread.Sleep(500);
                    EnableCommunication();
                    tmrSearch.IsEnabled = true;
                    bSearchEnabled = true;
                    bAddressToSearch = 1;                                           // Start search with address 1 and search to the last (127) address (addr 0 is only for broadcast)
                    ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                    DevReadBackData.DevicesConnectedList.Clear();
                    ucDeviceTCP.UpdateProgressBar(0);
                }
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Only ticks where SerialCom's bRxEnable is false advance the search, so one request
            // goes out per such tick.
            if (this.bSearchEnabled && !SerialCom_TCP3500_H048G.bRxEnable)
            {
                if (this.bAddressToSearch < 128)     // I2C address from 0 to 127 where 127 is broadcast
                {
                    SerialCom_TCP3500_H048G.TxMsg_ReadChnannelVal(this.bAddressToSearch, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_FW_REV, 0);    // Send message to read device FW rev from the current address. Device address 0 is not used for search as it is used to enable communication with device (power up) too!
                    ++this.bAddressToSearch;
                    // Progress is address × 100 / 127 in integer math: after address 1 the counter
                    // is 2, giving 1 %; after address 127 it is 128, giving 12800 / 127 = 100 %.
                    ucDeviceTCP.UpdateProgressBar((ushort)(this.bAddressToSearch * 100 / 127));
                }
                else if(this.bAddressToSearch < 150)
                {
                    // Counts from 128 to 150 without sending, which gives 22 more eligible ticks
                    // for replies before completion is checked.
                    ++this.bAddressToSearch;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected, so late
                    // firmware-revision replies are still added to the list before the search ends.
                    if (SerialCom_TCP3500_H048G.NoMoreMessagesExpected())
                    {
                        this.bSearchEnabled = false;
                        this.tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", 1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
                
            }

          
        }   


        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiControlWordFlags = 0;
            byte[] baData = new byte[2];
            // Element i becomes bit i, so the array must hold at least 16 values. Example: only
            // elements 0 and 15 true gives 0x8001, sent as 0x80, 0x01.
            for (int i = 0; i < 16; ++i)
            {
                uiControlWordFlags |= (ushort)(Convert.ToUInt16(bControlWordBits[i]) << (byte)i);
            }

            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);

            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            if (bSetToAllDevices)
            {                
                // Each address is parsed from its sAddress text with Convert.ToByte; text that is
                // not a number from 0 to 255 throws and stops the loop.
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; ++i)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_TCP3500_H048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_H048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Appends an unselected entry with revision 0, with the address as decimal text for
            // RunUpload to parse.
            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }

        public void ClearDeviceToUploadList()
        {
            // Also removes the device's own entry added by DeviceInitialize.
            this.DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            // LINQ Count cast to UInt16.
            return (UInt16)(DevReadBackData.DevicesConnectedList.Count<ConnectedDevice>());
        }

        public void RunUpload()
        {                     
            // Every listed device is stopped, and the transmit buffer is emptied after each stop.
            for (int i = 0; i < DeviceManager.DevList.Count; ++i)            // Because comm for the devices are disabled it is needed to disable them
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_H048G.ResetTxBuffer();
            }
            bBroadCastEnabled = true;                //  Have to be here - before CommunicationEnable (SerialCom_TCP3500_H048G.cbBaud.SelectedIndex = SerialCom_TCP3500_H048G.uiFlashBaud;) because baudrate is changed in CommunicationEnable
            EnableCommunication();                   // Have to be here after BroadCast Enable to set correct FW Upload baudrate
            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else            // All devices connected to uppload list
            {
                // Each list entry's sAddress is parsed into a byte and BootloaderBroadcast
                // receives the array in list order; an empty list gives an empty array.
                byte[] baDeviceAddresess = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; ++i)
                {
                    baDeviceAddresess[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(baDeviceAddresess);
            }
        }

        public void BreakUpload()
        {
            // The flag chooses which bootloader to stop, after communication has stopped.
            // Broadcast is then cleared for either path.
            if (!bBroadCastEnabled)             // Normal upload - only to device selected
            {
                StopCommunication();
                Bootloader.BreakUpload();
            }
            else                                // Broadcast upload
            {
                StopCommunication();
                BootloaderBroadcast.BreakUpload();
            }
            this.bBroadCastEnabled = false;
        }

        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {    
            // Assigning through the property also retimes tmrRead. An interval of 0 turns endless
            // reading off, so the next tick stops the timer.
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
                this.bReadEndless = false;
        }
    }
    #endregion


}
