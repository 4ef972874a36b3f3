/*
 * Manages one addressed device on the LBC serial bus. It turns UI actions into request messages
 * through SerialCom_LBC, and replies come back as events that AddRxedEvent stores in a 20-slot
 * ring buffer. A 10 ms dispatcher timer drains that buffer one event per tick in
 * ExecuteRxedMessages. That method maps each reply's command byte to a channel id and writes the
 * decoded value into saMonitorReadBackValues, the bound DevReadBackData, the EEPROM table, the
 * calibration array or a bootloader object. A second timer repeats ReadAllData at ulReadInterval
 * to chart and log the latest values and request new ones, and a third timer steps through bus
 * addresses during SearchBus. Commands wait only fixed sleeps, so their results become visible
 * after the reply has passed through the queue.
 */
using System.IO.Ports;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows;

namespace JalraRen.LBC
{
    public class Device_LBC : Device_Template
    {
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        bool _bCustomerOnly;
        /// <summary>
        /// Capacity of the received-event ring buffer; the head and tail indices wrap back to 0
        /// when they reach this value.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// 256 bytes are read as 256 / 32 = 8 page requests, and written or cleared in half-page
        /// chunks of 16 bytes, which gives 16 chunks.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Receives bootloader replies only while bBroadCastEnabled is false; ExecuteRxedMessages
        /// skips it when it is null.
        /// </summary>
        public Bootloader_LBC Bootloader;
        /// <summary>
        /// Receives bootloader replies, together with the sender address, while bBroadCastEnabled
        /// is true.
        /// </summary>
        public Bootloader_LBC_Broadcast BootloaderBroadcast;

        bool _bReadEndless;
        /// <summary>
        /// Read period in milliseconds. The value 0 makes ReadDeviceData do a single read instead
        /// of starting tmrRead.
        /// </summary>
        uint _ulReadInterval;

        /// <summary>
        /// Local mirrors of the control-word bits. The Set methods toggle them before sending, and
        /// UpdateStatusWord later overwrites inhibit, standby and 2-phase from the device's status
        /// word.
        /// </summary>
        bool _bStandByEn;
        bool _bInhibitEn;
        bool _b2PhaseEn;
        /// <summary>
        /// The control word carries this request bit, not b2PhaseEn, which UpdateStatusWord
        /// refreshes from status bit 7. The two flags can therefore differ after a status reply.
        /// </summary>
        bool _b2PhaseEnRequest;
        /// <summary>
        /// True only during ClearErrors, so the clear-errors flag goes out only with that one
        /// setpoint message.
        /// </summary>
        bool _bClearErrorsAllConnectedPS;
        bool _bOVPEn;

        /// <summary>
        /// Chooses which bootloader object gets bootloader replies. RunUpload sets it and
        /// BreakUpload clears it.
        /// </summary>
        bool _bBroadCastEnabled;
        bool _bSearchEnabled;
        /// <summary>
        /// Next address tmrSearch_Tick probes. It runs from 1 to 127, then keeps counting to 150 as
        /// idle ticks.
        /// </summary>
        byte bAddressToSearch;
        byte bAddressToSearchWithReplyReceived;

        public LogFile_LBC LogToFile = new LogFile_LBC();
        public EepromFile_LBC EepromFile = new EepromFile_LBC();

        /// <summary>
        /// Scaled reference value stored by the channel-3 reply and resent by ClearErrors as the
        /// output setpoint. It stays 0 until a valid reply has been processed.
        /// </summary>
        uint ulVref;
        public bool _bEnableLogToFile;

        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }
        /// <summary>
        /// Setting this also retimes tmrRead in milliseconds, so 250 gives a 250 ms tick.
        /// </summary>
        public uint ulReadInterval { get { return _ulReadInterval; } set { _ulReadInterval = value; tmrRead.Interval = (TimeSpan.FromMilliseconds(_ulReadInterval)); } }

        private bool _bLockThread = true;
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }

        /// <summary>
        /// Starts true. SetStandByAllConnectedPS flips it before sending, so its first call sends
        /// output disabled.
        /// </summary>
        bool _bOutputEnAllConnectedPS = true;
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }
        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }
        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }
        public bool bSearchEnabled { get { return _bSearchEnabled; } set { _bSearchEnabled = value; } }

        public String[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }
        public string[] GetChartReadValues { get { return sChartReadValues; } }

        /// <summary>
        /// Repeats ReadAllData while bReadEndless holds. Its interval follows ulReadInterval.
        /// </summary>
        public DispatcherTimer tmrRead= new DispatcherTimer();
        /// <summary>
        /// Runs ExecuteRxedMessages every 10 ms, which handles at most one queued event per tick,
        /// so at most 100 events per second.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData= new DispatcherTimer();
        /// <summary>
        /// Advances the bus search by one step per 10 ms tick while enabled.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// One chart trace: points keyed by elapsed seconds, the saMonitorReadBackValues index it
        /// plots (negative means none), the running time base, the y-axis maximum and the point
        /// cap.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double,double>> series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// uiMaxValue and uiSeriesLength start at 0. With a cap of 0, UpdateChart removes a
            /// point each time it adds one, so the trace cannot grow until SetSeriesLength sets a
            /// cap.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled)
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
        /// Three traces. SetChartSeriesSource and SetSeriesLength address them as 1 to 3, and each
        /// maps to index minus one here.
        /// </summary>
        public ChartSeries[] saChartSeries = 
            {   new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false), 
                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
                new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false)
        };

        /*******************************************************
        * structure for monitor read values
        * ATTENTION: please keep order synchronous with ucDevice_GUI.xaml
        *******************************************************/
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Row table for the device EEPROM. ReadEeprom refills it from replies, ImportEepromTable
        /// loads it from a file, and WriteEeprom sends its sValDec column.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Latest decoded value of one monitored quantity. ExecuteRxedMessages writes it, and
        /// UpdateChart and LogDataToFile read it.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public String sValName;
            public Double uiVal;
            public UInt16 uiChartIdx;
            public Boolean bShowInChart;
            public MonitorReadBackValue(String _sValName, Double _uiVal, UInt16 _uiChartIdx, Boolean _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        };

        /// <summary>
        /// The order must match eReadbackValueIdx, because replies are stored by enum index.
        /// LogDataToFile also writes these values to log slots 1 to 13 in this order.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues =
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
                new MonitorReadBackValue("Tsec",0,0,false)
            };
        

        /// <summary>
        /// Index into saMonitorReadBackValues, from eVinL12 = 0 to eTsec = 12.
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
            eTsec
        };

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
        };


        /// <summary>
        /// One queued reply. baData holds the array reference given to AddRxedEvent, and its byte 6
        /// selects the handler in ExecuteRxedMessages.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        public static byte recievedMessagesCountInReply = 0;
        public Protocol_LBC.RxMessage[] saTxMessageBuf = new Protocol_LBC.RxMessage[DEV_RX_BUF_SIZE];
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        
        /// <summary>
        /// Tail is the next event to process and head the next free slot. Both wrap at
        /// DEV_RX_BUF_SIZE, and they are equal when nothing is pending.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;
        public byte bDeviceRxMsgEventsBufHead;

        public Thread RxMsgExecuteThread;
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Local state only. EnableCalibrationMode flips it and sends the matching command, while
        /// DisableCalibrationMode clears it without sending anything.
        /// </summary>
        public bool bCalibrationModeEnabled;
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        ucDevice_LBC ucDeviceTCP;
        /// <summary>
        /// bDevAddr must be set before DeviceInitialize, which records that address as the first,
        /// selected entry of DevicesConnectedList. A null control is replaced by a default
        /// ucDevice_LBC before it is cast for the UI calls.
        /// </summary>
        public Device_LBC(ucDevice_LBC ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_LBC();
            ucDeviceTCP = (ucDevice_LBC)ucDevice;
        }
        /// <summary>
        /// Builds its own control, passing itself, the name, the id and the address. The name and
        /// address are set first for the same ordering reason as in the other constructor.
        /// </summary>
        public Device_LBC(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();

            ucDevice = new ucDevice_LBC(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_LBC)ucDevice;
        }
        /// <summary>
        /// Wires the three timers and seeds the chart and device list. Both constructors call it,
        /// so calling it again would attach the tick handlers a second time.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;
           
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Started and then disabled, so tmrRead is ready but does not tick until
            // ReadDeviceData sets IsEnabled.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the dispatcher thread, which is the thread that runs every
            // timer handler here.
            tmrExecuteRxedData.Dispatcher.Thread.Priority= ThreadPriority.Highest; 

            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;
        
            // Goes through the property, so both the field and tmrRead's interval become 1000 ms.
            ulReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // Each trace gets a (-1, -1) point, which stays until SetChartSeriesSource clears that
            // trace.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }
      
        /// <summary>
        /// Forwards to the control and also stores the index in bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab= bIdx;
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }
        /// <summary>
        /// Sends only setpoints from 28000 to 102000 inclusive and returns false for anything else,
        /// sending nothing. The output-enable argument is always true here.
        /// </summary>
        public bool SetOutputVoltage(double dVoltage, Boolean bSaveToEeprom)
        {
            if (dVoltage >= 28000 && dVoltage <= 102000)
            {
                SerialCom_LBC.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM,bSaveToEeprom);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Sends to address 255 with no range check, and without the second-COM flag that
        /// SetOutputVoltage passes.
        /// </summary>
        public void SetOutputVoltageGlobal(double dVoltage, Boolean bSaveToEeprom)
        {
            SerialCom_LBC.TxMsg_SetOutputVoltageGlobal(255, dVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }
        /// <summary>
        /// Toggles the output-enable flag and sends setpoint 0 with it to this device's address. It
        /// then requests channel 0x13 so the status word refreshes.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
                bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
                SerialCom_LBC.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x13, 0);
        }
        /// <summary>
        /// Toggle pattern shared by SetInhibit, Set2Phase and SetOVP: flip the local flag, rebuild
        /// the whole control word, write it to channel 0x11, wait 100 ms and request 0x11 back. The
        /// return value is the new local flag, not a confirmed device state.
        /// </summary>
        public bool SetStandBy()
        {
            byte[] baData = new byte[2];
            ushort i;
            bStandByEn = !bStandByEn;
            i = CreateControlWord(false);
            // The word is sent high byte first; 0x8019 becomes baData[0] = 0x80 and baData[1] =
            // 0x19.
            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);
            SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            // The 100 ms pause separates the write from the readback request. The reply is handled
            // later, when ExecuteRxedMessages dequeues it.
            System.Threading.Thread.Sleep(100);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, i);
            return bStandByEn;
        }
        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            ushort i;
            bInhibitEn = !bInhibitEn;
            i = CreateControlWord(false);
            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);
            SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, i);
            return bInhibitEn;
        }
        /// <summary>
        /// Both the status mirror and the request bit are flipped, but only the request bit reaches
        /// the control word.
        /// </summary>
        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            ushort i;
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            i = CreateControlWord(false);
            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);
            SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            System.Threading.Thread.Sleep(100);

            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, i);
            return b2PhaseEn;
        }
        /// <summary>
        /// Sends the current flags unchanged, with bit 15 set by CreateControlWord(true); no local
        /// flag is toggled.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            ushort i;
            i = CreateControlWord(true);
            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);
            SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, i);
            return (true);
        }
        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            ushort i;
            bOVPEn = !bOVPEn;
            i = CreateControlWord(false);
            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);
            SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, i);
            return bOVPEn;
        }
        /// <summary>
        /// Packs the mirrors as bit 0 standby, bit 1 inhibit, bit 2 2-phase request, bit 3 its
        /// complement, bit 4 OVP, and bit 15 when saving. For example, standby and OVP on, inhibit
        /// and request off gives 0x0001 | 0x0008 | 0x0010 = 0x0019, or 0x8019 with bSave.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 iControlWord=0;
            iControlWord |= Convert.ToUInt16(bStandByEn);
            iControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            iControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            // Bit 3 is always the inverse of bit 2, so exactly one of them is set in every word.
            iControlWord |= (UInt16)((Convert.ToUInt16(!b2PhaseEnRequest)) << 3);
            iControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave)
                iControlWord |= 0x8000;
            return (iControlWord);
        }
        /// <summary>
        /// Resends the last known reference as the setpoint with the clear-errors flag raised.
        /// Without periodic reads it first requests channel 0x03 and processes one queued event so
        /// that ulVref can be refreshed.
        /// </summary>
        public bool ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            // If no valid reference reply has arrived, ulVref is 0. SetOutputVoltage then rejects
            // it and nothing is sent.
            SetOutputVoltage(Convert.ToDouble(ulVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }
        /// <summary>
        /// Status bit 5 is inhibit, bit 6 standby and bit 7 2-phase; 0x00A0 sets inhibit and
        /// 2-phase and clears standby. It always returns true.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x0001);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x0001);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x0001);
            return true;
        }
        /// <summary>
        /// Needs at least 8 bytes and builds 4 big-endian words; bytes 0x12, 0x34 become word 0 =
        /// 0x1234.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] TempArray = new UInt16[4];
            for (int i = 0; i < 4; i++)
            {
                TempArray[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = TempArray;
        }
        /// <summary>
        /// Appends one row per byte, addressed uiAddress + i, so replies must arrive in address
        /// order for rows to line up with addresses. Hex is written without padding (0x0A shows as
        /// "A"), and a null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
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
        }
        /// <summary>
        /// Uses the address as the row index, so it assumes rows start at address 0. An address at
        /// or beyond the current row count is ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
        }
        /// <summary>
        /// Clears the table first, so any failure leaves it empty. It returns false if the file
        /// does not open, holds more than 256 entries, or has a value that does not convert to a
        /// byte.
        /// </summary>
        public Boolean ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;

                // Each value is read as a decimal string. The ASCII and hex columns are derived
                // from it, and the address column is taken as written in the file.
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        EepromData.EepromContent.Add(new EepromData
                        {
                            sAddress = EepromFile.saAddress[i],
                            sValHex=(Convert.ToByte(EepromFile.saValue[i])).ToString("X"),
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
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
    /// <summary>
    /// Writes a header, then one line per row with the address in slot 0, hex in slot 5 and decimal
    /// in slot 6. Any exception while writing returns false.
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
            else
        {
            return false;
        }
    }
    /// <summary>
    /// Accepts pointers 0 to 16 and ignores others. It assigns the array back through the
    /// DevReadBackData property rather than only changing an element in place.
    /// </summary>
    public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                ushort[] uiaTempArray = DevReadBackData.uiaCalibrationConstantsValues;
                uiaTempArray[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaTempArray;
            }
        }
        /// <summary>
        /// Does nothing and returns false unless serial communication is enabled. With endless
        /// reading and a nonzero interval it enables tmrRead, opens the log and reads once at once.
        /// Otherwise it opens the log, reads once and closes it again.
        /// </summary>
        public bool ReadDeviceData()
        {
            if( SerialCom_LBC.bSerialComEnabled)
            {
                if (bReadEndless && ulReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                        LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                        LogToFile.OpenFile(true);
                    ReadAllData();
                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }
                return true;
            }
            return false;
          
        }
        /// <summary>
        /// Does not stop tmrRead directly. Its next tick sees bReadEndless false and disables
        /// itself, and the interval property also sets the timer interval to 0.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }
        /// <summary>
        /// Charts and logs the values stored by replies since the previous call, then queues new
        /// requests, so the plotted and logged data lag the requests by one cycle.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            // Nineteen read requests per cycle. Each reply is decoded only when the 10 ms timer
            // reaches it in the queue.
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x04,0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x05, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x06, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x07, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x08, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x09, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x00, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x01, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x02, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x03, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x0A, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x0B, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x0C, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x14, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x15, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x0D, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x11, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x13, 0);
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x18, 0);
        }
        /// <summary>
        /// Requests channel 0x03 and waits 200 ms. It returns whatever DevReadBackData.uiVref
        /// holds, which changes only once ExecuteRxedMessages has processed the reply.
        /// </summary>
        public String ReadVout()
        {
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x03, 0);
            System.Threading.Thread.Sleep(200);
            return DevReadBackData.uiVref;
        }
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Slot 0 holds the timestamp and slots 1 to 13 the readback values. An exception
                // while filling slots is swallowed, and the line is written anyway.
                LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch { }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enabling builds a new log object, and it writes the header and turns logging on only
        /// when ExistFile reports the path. Disabling closes the log and drops the reference; the
        /// log paths here check bEnableLogToFile before touching it.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_LBC(path, extension);   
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
            return;
        }
        /// <summary>
        /// Enables serial communication and blanks the revision so the old text is not shown while
        /// the 0x10 request is outstanding. The reply fills sFWrev when no search is running.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_LBC.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x10, 0);
        }
        /// <summary>
        /// Changes only the local address; nothing is sent to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }
        /// <summary>
        /// Returns fixed text; no device is queried.
        /// </summary>
        public String GetDeviceInfo()
        {
            return Environment.NewLine + "   Input Voltage (Line to Line) :      3 x 180 - 528Vac / 47-63Hz  " + Environment.NewLine
            + Environment.NewLine +  "   Output Voltage (adjustable):        30 - 100Vdc " + Environment.NewLine
            + "   Output Current :                    39A / 45A         " + Environment.NewLine
            + "   Nominal Output Power:               3500W – Low Line (90V/39A) " + Environment.NewLine
            + "                                       4000W – High Line (90V/45A) " + Environment.NewLine
            + Environment.NewLine +  "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine
            + "                                       0 - 70°C of ambient "; 
        }
        /// <summary>
        /// Encodes a bit number as word index in the high byte and bit-in-word in the low byte; bit
        /// 35 gives (2 &lt;&lt; 8) + 3 = 0x0203.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_LBC.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((bBit / 16 << 8) + bBit % 16));
        }
        /// <summary>
        /// Sends a fixed two-byte pattern to channel 0xF at address 0xFF rather than to this
        /// device's address.
        /// </summary>
        public void ResetAddress()
        {
            byte[] baData = new byte[2];
            baData[0] = 0x33;
            baData[1] = 0x55;
            SerialCom_LBC.TxMsg_WriteChnannelVal(0xFF, 0xF, baData, 0);
        }
        /// <summary>
        /// Adopts the new address locally before sending, with the new address in the low byte to
        /// address 0xFF. The 0xE reply handler keeps it only if the echoed low byte matches.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            bDevAddr = (byte)uiPSAddr;
            byte[] baData = new byte[2];
            baData[0] = 0x00;
            baData[1] = bDevAddr;
            SerialCom_LBC.TxMsg_WriteChnannelVal(0xFF, 0xE, baData, 1);
        }
        /// <summary>
        /// Clears the table, then asks for 8 pages at start addresses 0, 32, ... 224 with a count
        /// argument of 16, spaced 240 ms apart. Replies rebuild the table through AddEepromData.
        /// </summary>
        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();
            for (int i = 0; i < Device_LBC.DEV_EEPROM_LENGTH_IN_BYTES / Device_LBC.DEV_EEPROM_PAGE_LENGTH_IN_BYTES; i++)
            {
                SerialCom_LBC.TxMsg_ReadEepromData(bDevAddr, (byte)(i * Device_LBC.DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(Device_LBC.DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2),bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }
        } 
        /// <summary>
        /// Sends the table in 16-entry chunks at addresses 0, 16, ... with a count argument of 8,
        /// pausing 100 ms between chunks. Count / 16 truncates, so with 256 rows 16 chunks go out,
        /// and rows beyond the last full chunk are not sent.
        /// </summary>
        public Boolean WriteEeprom(Boolean bDebugCustomerOnly)
        {
            byte[] baDataSend = new byte[Device_LBC.DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom TempEepromData = new Eeprom();
     
                TempEepromData.EepromContent = EepromData.EepromContent;
                for (int j = 0; j < TempEepromData.EepromContent.Count / baDataSend.Length; j++)
                {
                    for (int i = 0; i < baDataSend.Length; i++)
                    {
                        // A row whose decimal text does not convert to a byte throws out of this
                        // method, after earlier chunks have already been sent.
                        baDataSend[i] = Convert.ToByte(TempEepromData.EepromContent[i + baDataSend.Length * j].sValDec);
                    }
                    // A customer-only instance always passes its own flag, which is true here, and
                    // otherwise the caller's flag decides.
                    if (bCustomerOnly)
                        SerialCom_LBC.TxMsg_WriteEepromData(bDevAddr, (byte)(baDataSend.Length * j), (ushort)(baDataSend.Length / 2), baDataSend, bCustomerOnly);
                    else SerialCom_LBC.TxMsg_WriteEepromData(bDevAddr, (byte)(baDataSend.Length * j), (ushort)(baDataSend.Length / 2), baDataSend, bDebugCustomerOnly);
                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Fills a 16-byte chunk with 0xFF and writes it 256 / 16 = 16 times at addresses 0 to 240,
        /// spaced 80 ms apart.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] TempArray = new byte[Device_LBC.DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];
            for (int i = 0; i < TempArray.Length; i++)
            {
                TempArray[i] = 0xFF;
            }
            for (int i = 0; i < Device_LBC.DEV_EEPROM_LENGTH_IN_BYTES / TempArray.Length; i++)
            {
                SerialCom_LBC.TxMsg_WriteEepromData(bDevAddr, (byte)(i * TempArray.Length), (ushort)(TempArray.Length / 2),TempArray,bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }
        public void ChartLogInit()
        {

        }
        /// <summary>
        /// The chart index is 1-based, so chart 1 edits saChartSeries[0]. It restarts the time
        /// base, drops every point and resets the axis maximum.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }
        /// <summary>
        /// For each enabled trace with a source index, it advances time by the read interval, adds
        /// the current value, trims the oldest point and raises the axis maximum.
        /// </summary>
        public void UpdateChart()
        {
            // A 500 ms interval moves each trace 0.5 s per call, and an interval of 0 stacks
            // points at the same time.
            double dIntervalInSeconds = ulReadInterval / 1000.0;
            // Forces a full garbage collection on every chart update.
            GC.Collect();
            if ((saChartSeries[0].bSeriesEnabled)&&(saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dIntervalInSeconds;
                saChartSeries[0].series.Add(new KeyValuePair<double, Double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                // Trace 0 trims once its count reaches the cap, while traces 1 and 2 trim only
                // when the count exceeds it.
                if (saChartSeries[0].series.Count>=saChartSeries[0].uiSeriesLength)
                    saChartSeries[0].series.RemoveAt(0);
                // The maximum grows only, to the truncated value plus one; 48.7 gives 49. It drops
                // back to 0 only in SetChartSeriesSource.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
            }

            if ((saChartSeries[1].bSeriesEnabled) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dIntervalInSeconds;
                saChartSeries[1].series.Add(new KeyValuePair<double, Double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal) + 1);
            }
            if ((saChartSeries[2].bSeriesEnabled) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dIntervalInSeconds;
                saChartSeries[2].series.Add(new KeyValuePair<double, Double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
            }
        }
        /// <summary>
        /// Sets a trace's point cap from a time range in seconds, then removes the oldest points
        /// beyond it. With an interval of 0 the previous cap is kept and only the trimming runs.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                // Adds 10% headroom; a 60 s range at 500 ms gives 60000 / 500 = 120 points, then
                // 120 * 110 / 100 = 132.
                saChartSeries[uiChartIdx-1].uiSeriesLength = (ushort)(uiChartRange*1000 / ulReadInterval*110/100);

            }
            ushort uiTemp = Convert.ToUInt16(saChartSeries[uiChartIdx-1].series.Count);
            // The bound is computed once before the loop. If the count is already at or below the
            // cap, the difference is zero or negative and nothing is removed.
            for (int i = 0; i < uiTemp- saChartSeries[uiChartIdx-1].uiSeriesLength;i++)
            {
                saChartSeries[uiChartIdx-1].series.RemoveAt(0);
            }
        }
        public void ReadCalibrationConsts()
        {
         
        }
        /// <summary>
        /// Writes a constant and at once requests it back. The reply passes through
        /// UpdateCalibrationData.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer,UInt16 uiData)
        {
            SerialCom_LBC.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_LBC.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_LBC.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Pointer 0xFF with value 0 is the store command, not a table entry.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_LBC.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }
        /// <summary>
        /// Flips the local flag and sends pointer 0xFE with the enable or disable value. It then
        /// requests channel 0x18 so the debug status words refresh.
        /// </summary>
        public Boolean EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_LBC.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x18, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_LBC.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0x0000);
                SerialCom_LBC.TxMsg_ReadChnannelVal(bDevAddr, 0x18, 0);
            }
            return (bCalibrationModeEnabled);
        }
        public Boolean DisableCalibrationMode()
        {
                bCalibrationModeEnabled=false;
            return(bCalibrationModeEnabled);
        }
        /// <summary>
        /// Requests each constant by index, one message per element of the current calibration
        /// array.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_LBC.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        /// <summary>
        /// Syncs the timer's enabled state to bReadEndless, so clearing that flag stops the timer
        /// on its next tick.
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
        /// Swaps the setpoint between 1024 and 200 (1024 becomes 200, anything else becomes 1024)
        /// and sends it once. The loop body runs exactly once, and bStandByEn is passed as the
        /// output-enable argument.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            uint Interval=1;
            do
            {
                if (uiVoltage == 1024) uiVoltage = 200;
                else uiVoltage = 1024;
                SerialCom_LBC.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM,false);
                Interval = 0;
            }
            while (Interval == 1) ;
        }

        /// <summary>
        /// Head equal to tail means empty, so at most 19 unread events can be told apart; a 20th
        /// is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }
        /// <summary>
        /// Once the enable flag is false the timer stops and stays stopped, because nothing here
        /// restarts it.
        /// </summary>
        void tmrExecuteRxedData_Tick(object sender, EventArgs e)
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
        /// Stops both the reply-processing and periodic-read timers.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }
        /// <summary>
        /// Handles only the event at the tail, so each call consumes at most one reply. Replies
        /// that arrive faster than 100 per second pile up until the buffer is full.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bCommandCode = 0;
            byte bChannelCode = 0;
            UInt16 uiRetVal=0;
            double dValue = 0;
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {

                // Command bytes below 230 are channel-value replies. Bytes from 230 up go to the
                // second switch, which handles EEPROM, calibration, debug words and bootloader
                // replies.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bCommandCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // Linear search of the first 27 channel entries. If none matches, bChannelCode
                    // stays 0 and the event is decoded by the case for channel id 0.
                    for (int i = 0; i < 27; i++)
                    {
                        if (bCommandCode == Protocol_LBC.saChannels[i].bChannel_code)
                        {
                            bChannelCode = Protocol_LBC.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bChannelCode)
                    {
                        case 4:
                            byte bStatus;
                            // Each channel case stores the raw or unit-scaled value in
                            // saMonitorReadBackValues, a formatted string in DevReadBackData and,
                            // when logging, a string in its log column.
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVinL12)].uiVal = uiRetVal;
                            DevReadBackData.uiVinL1 = (uiRetVal).ToString("0.0");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[1].sVal = uiRetVal.ToString();
                            break;
                        case 5:
                            byte bStatus1;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus1);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVinL23)].uiVal = uiRetVal;
                            DevReadBackData.uiVinL2 = (uiRetVal).ToString("0.0");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[2].sVal = uiRetVal.ToString();
                            break;
                        case (byte)6:
                            byte bStatus2;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus2);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVinL31)].uiVal = uiRetVal;
                            DevReadBackData.uiVinL3 = (uiRetVal).ToString("0.0");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[3].sVal = uiRetVal.ToString();
                            break;
                        case (byte)7:
                            byte bStatus3;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus3);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eFreqL12)].uiVal = uiRetVal;
                            DevReadBackData.uiFreqL1 = (uiRetVal).ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[4].sVal = uiRetVal.ToString();
                            break;
                        case (byte)8:
                            byte bStatus4;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus4);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eFreqL23)].uiVal = uiRetVal;
                            DevReadBackData.uiFreqL2 = (uiRetVal).ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[5].sVal = uiRetVal.ToString();
                            break;
                        case (byte)9:
                            byte bStatus5;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus5);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eFreqL31)].uiVal = uiRetVal;
                            DevReadBackData.uiFreqL3 = (uiRetVal).ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[6].sVal = uiRetVal.ToString();
                            break;
                        case (byte)0:
                            byte bStatus6;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus6);
                            // Divides the raw value by the channel's unit; raw 4800 with a unit of
                            // 100 gives 48.00, stored as 48.00 for the chart and "48.00" for the
                            // display.
                            dValue = (uiRetVal / (double)Protocol_LBC.saChannels[0].uiUnit);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVout)].uiVal = dValue;
                            DevReadBackData.uiVout = (dValue).ToString("0.00");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[8].sVal = uiRetVal.ToString();
                            break;
                        case (byte)1:
                            byte bStatus7;
                            dValue = ((double)(SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus7) / (double)Protocol_LBC.saChannels[1].uiUnit));
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eIout)].uiVal = dValue;
                            DevReadBackData.uiIout = (dValue).ToString("0.00");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[9].sVal = dValue.ToString();
                            break;
                        case 10:
                            byte bStatus8;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus8);
                            dValue = uiRetVal / (double)Protocol_LBC.saChannels[10].uiUnit;
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVint)].uiVal = dValue;
                            DevReadBackData.uiVint = (dValue).ToString("0.00");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[11].sVal = uiRetVal.ToString();
                            break;
                        case (byte)2:
                            byte bStatus9;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus9);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.ePout)].uiVal = uiRetVal;
                            DevReadBackData.uiPout = (uiRetVal).ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[10].sVal = uiRetVal.ToString();
                            break;
                        case 20:
                            byte bStatus10;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus10);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eTamb)].uiVal = uiRetVal;
                            DevReadBackData.uiTamb = (uiRetVal).ToString("0.0");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[7].sVal = uiRetVal.ToString();
                            break;
                        case 21:
                            byte bStatus11;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus11);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eTsec)].uiVal = uiRetVal;
                            DevReadBackData.uiTsec = (uiRetVal).ToString("0.0");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[13].sVal = uiRetVal.ToString();
                            break;
                        case (byte)3:
                            byte bStatus12;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus12);
                            // A raw value of 0xFFFF is skipped, so it changes neither ulVref nor
                            // the display.
                            if (uiRetVal == 0xFFFF)
                                break;
                            // ulVref is the raw value multiplied by 1000 over the unit. With a
                            // unit of 100 the factor is 10, so raw 4800 is stored as 48000, which
                            // is inside SetOutputVoltage's accepted range.
                            ulVref = (uint)(uiRetVal * (1000 / Protocol_LBC.saChannels[3].uiUnit));
                            dValue = (uiRetVal / (double)Protocol_LBC.saChannels[3].uiUnit);
                            saMonitorReadBackValues[(byte)(eReadbackValueIdx.eVref)].uiVal = uiRetVal;
                            DevReadBackData.uiVref = (dValue).ToString("0.00");
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[12].sVal = uiRetVal.ToString();
                            break;
                        case (byte)11:
                            byte bStatus13;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus13);
                            DevReadBackData.uiErrorIndicator1 = uiRetVal;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[15].sVal = uiRetVal.ToString();
                            break;

                        case (byte)12:
                            byte bStatus14;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus14);
                            DevReadBackData.uiErrorIndicator2 = uiRetVal;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[16].sVal = uiRetVal.ToString();
                            break;
                        case (byte)13:
                            byte bStatus15;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus15);
                            DevReadBackData.uiWarningIndicator = uiRetVal;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[17].sVal = uiRetVal.ToString();
                            break;
                        case (byte)0x11:
                            byte bStatus16;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus16);
                            DevReadBackData.uiControlWord = uiRetVal;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[18].sVal = uiRetVal.ToString();
                            break;
                        case (byte)0x13:
                            byte bStatus17;
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus17);
                            DevReadBackData.uiStatusWord = uiRetVal;
                            UInt16 uiStatus = uiRetVal;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[14].sVal = uiRetVal.ToString();
                            // Refreshes the inhibit, standby and 2-phase mirrors from the same
                            // word that was just stored.
                            UpdateStatusWord(uiStatus);
                            break;
                        case (byte)0x10:
                            // Combines byte 6 as the low byte and byte 7 as the high byte. The
                            // result is stored only as the firmware revision of devices found
                            // during a search.
                            uiRetVal = (UInt16)(((UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]) & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            if (!bSearchEnabled)
                            {
                                byte bStatus25;
                                DevReadBackData.sFWrev = SerialCom_LBC.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus25);
                            }
                            else
                            {
                                byte bStatus25;
                                ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_LBC.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus25), 1);
                                // During a search, each firmware reply adds the sender's address,
                                // unselected, to the device list used for uploads and broadcast
                                // control words.
                                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiRetVal, bSelected = false });

                                bAddressToSearchWithReplyReceived = bDevAddr;
                            }
                            break;
                        // The device echoes the address in the low byte. A match keeps bDevAddr,
                        // and any other value sets it to 0.
                        case 0xE:
                            uiRetVal = SerialCom_LBC.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            if (bDevAddr == ((byte)(uiRetVal & 0xFF)))
                            {
                                bDevAddr = (byte)(uiRetVal & 0xFF);
                            }
                            else bDevAddr = 0;
                            break;
                    }
                }
                else
                {
                    bCommandCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 27; i++)
                    {
                        if (bCommandCode == Protocol_LBC.saChannels[i].bChannel_code)
                        {
                            bChannelCode = Protocol_LBC.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    byte bAskedNumber;
                    UInt16 uiPointer;
                    switch (bChannelCode)
                    {
                        // Both EEPROM reply channels append the returned bytes at the pointer the
                        // reply carries.
                        case 0x16:
                            AddEepromData(SerialCom_LBC.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAskedNumber, out uiPointer), uiPointer);
                            break;
                        case 0x17:
                            AddEepromData(SerialCom_LBC.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAskedNumber, out uiPointer), uiPointer);
                            break;
                        case 0x19:
                            byte bCalibrPointer;
                            // The reply carries its own pointer, and UpdateCalibrationData ignores
                            // pointers above 16.
                            uiRetVal = SerialCom_LBC.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAskedNumber, out bCalibrPointer);
                            UpdateCalibrationData(uiRetVal, bCalibrPointer);
                            break;
                        case 0x18:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_LBC.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bAskedNumber);
                            break;
                        // With broadcast off, replies go to Bootloader if it exists. With
                        // broadcast on, they go to BootloaderBroadcast with the sender address,
                        // and byte 12 of the reply is copied into
                        // Protocol_LBC.recievedMessagesCountInReply.
                        case 0x1A:
                            if (Bootloader != null || BootloaderBroadcast!=null)
                            {
                                if (bBroadCastEnabled == false)
                                {
                                    if (Bootloader != null)
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                                else
                                {
                                    BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    Protocol_LBC.recievedMessagesCountInReply = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[12];
                                }
                            }
                            break;
                    }
                }
                // The tail advances after every event, handled or not, so an unknown channel id is
                // discarded instead of blocking the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }
        }
        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();
        }
        /// <summary>
        /// Ends periodic reading and re-enables the UI read control first, then empties the
        /// transmit buffer, disables serial communication and clears both thread-enable flags.
        /// </summary>
        public override void StopCommunication()
        {
            // Stop reading
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_LBC.ResetTxBuffer();
            SerialCom_LBC.EnableSerialCom(false);
            SerialCom_LBC.bReadThreadEnable = false;
            SerialCom_LBC.bWriteThreadEnable = false;
        }
        /// <summary>
        /// Shuts the serial link like StopCommunication, but keeps the transmit buffer and closes
        /// the log, ignoring any error from closing it.
        /// </summary>
        public override void Close()
        {
            SerialCom_LBC.EnableSerialCom(false);
            SerialCom_LBC.bReadThreadEnable = false;
            SerialCom_LBC.bWriteThreadEnable = false;
            try
            {
                if(bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch { }
        }

        /// <summary>
        /// Serial communication is enabled before the base class runs its own enabling.
        /// </summary>
        public override void EnableCommunication()
        {
           SerialCom_LBC.EnableSerialCom(true);
           base.EnableCommunication();
        }

        /// <summary>
        /// Ignored while a search is already running. It stops every device, waits 500 ms,
        /// re-enables communication, clears the device list (including the entry added at
        /// construction) and starts probing at address 1.
        /// </summary>
        public void SearchBus()
        {
            if (!bSearchEnabled && !tmrSearch.IsEnabled)
            {
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();
                this.tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :",1);
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // Ticks do nothing while SerialCom_LBC.bRxEnable is true, so the probe rate follows
            // the serial layer rather than the 10 ms interval alone.
            if (bSearchEnabled && SerialCom_LBC.bRxEnable == false )
            {
                    if (bAddressToSearch < 128)
                    {
                        SerialCom_LBC.TxMsg_ReadChnannelVal(bAddressToSearch, 0x10, 0);
                        bAddressToSearch++;
                        // Progress is the next address as a share of 127; after address 63 it
                        // reads 64 * 100 / 127 = 50.
                        ucDeviceTCP.UpdateProgressBar((UInt16)(bAddressToSearch * 100 / 127));
                    }
                    else if (bAddressToSearch < 150)
                    {
                        // Addresses 128 to 149 send nothing, which gives 22 extra ticks for
                        // replies before completion is checked.
                        bAddressToSearch++;
                    }
                    else
                    {
                        // The timer keeps ticking while replies are still expected, so late firmware
                        // replies are still added to the list before the search ends.
                        if (SerialCom_LBC.NoMoreMessagesExpected())
                        {
                            bSearchEnabled = false;
                            this.tmrSearch.IsEnabled = false;
                            ucDeviceTCP.UpdateStatusLog("", 1);
                            ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                            ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                        }
                    }
            }
        }
        /// <summary>
        /// Bit j of the word comes from element j, so the array needs at least 16 entries. The word
        /// goes high byte first to channel 0x11 of every listed address, or only to this device.
        /// </summary>
        public void CreateControlWordForAllDevices(Boolean[] bControlWordBits,Boolean bSetToAllDevices)
        {
            ushort i=0;
            byte[] baData = new byte[2];
            for(int j=0;j<16;j++)
            {
                i = (ushort)(i |Convert.ToUInt16(bControlWordBits[j])<<j);
            }

            baData[0] = (byte)((i >> 8) & 0xFF);
            baData[1] = (byte)(i & 0xFF);

            ucDeviceTCP.UpdateStatusLog("--------------------",1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            if (bSetToAllDevices == true)
            {
                
                for (int k = 0; k < DevReadBackData.DevicesConnectedList.Count; k++)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[k].sAddress, 1);
                    // List addresses are parsed back from their decimal strings, so every entry
                    // must hold a number from 0 to 255.
                    SerialCom_LBC.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[k].sAddress), 0x11, baData, 1);
                } 
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                SerialCom_LBC.TxMsg_WriteChnannelVal(bDevAddr, 0x11, baData, 1);
            }
                ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }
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
            return ((ushort)DevReadBackData.DevicesConnectedList.Count());
        }
        /// <summary>
        /// Stops every managed device and empties the transmit buffer, then turns broadcast on and
        /// re-enables communication. It starts the broadcast upload with the list addresses in list
        /// order and enables the break button.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_LBC.ResetTxBuffer();
            }
            bBroadCastEnabled = true;
            EnableCommunication();

            if (bBroadCastEnabled == false)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                byte[] TempArray = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    TempArray[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(TempArray);
                ucDeviceTCP.btnBreakUpload.IsEnabled = true;
            }
        }
        /// <summary>
        /// Stops communication, tells whichever bootloader is active to break, then clears the
        /// broadcast flag so later bootloader replies route to Bootloader.
        /// </summary>
        public void BreakUpload()
        {
            if (bBroadCastEnabled == false)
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
        /// An interval of 0 also ends endless reading, so tmrRead disables itself on its next tick.
        /// </summary>
        public void SetMonitorReadInterval(uint ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
                bReadEndless = false;
        }
    }
}
