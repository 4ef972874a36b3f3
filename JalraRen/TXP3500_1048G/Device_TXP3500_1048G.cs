/*
 * Controls one TXP3500_1048G power supply over a serial link and turns its replies into display,
 * chart, log and EEPROM table data. Commands go out at once through static SerialCom_TXP3500_1048G
 * TxMsg_ calls, but replies come back later: AddRxedEvent queues each frame in a small ring and a
 * 10 ms dispatcher timer calls ExecuteRxedMessages, which decodes one frame per tick into
 * saMonitorReadBackValues, DevReadBackData, the log columns, EepromData or the bootloader. Timed
 * monitoring is driven by tmrRead, whose tick calls ReadAllData; that method first charts and logs
 * the values already received, then requests the next set of channels. Control toggles keep local
 * flags, pack them into one word written to channel 19, and UpdateStatusWord later overwrites some
 * of those flags from the device's status word.
 */
using GardeRex_API;
using GardeRex_Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace JalraRen.TXP3500_1048G
{
    // PSM SPECIFIC
    /// <summary>
    /// Event handling 
    /// </summary>
    public class Device_TXP3500_1048G : Device_Template
    {
        #region Device specific variables for control and display

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Customer-only flag. When it is set, ReadEeprom and ClearEeprom forward it with every
        /// EEPROM message, and WriteEeprom forwards true and ignores its own bDebugCustomerOnly
        /// argument.
        /// </summary>
        bool _bCustomerOnly = false;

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

        /// <summary>
        /// One queued received frame: sender address, event id and the raw bytes.
        /// ExecuteRxedMessages reads the channel code from baData[6], so every stored frame must
        /// hold at least seven bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// Indices into saMonitorReadBackValues. The enum order must stay the same as that array's
        /// initializer, because ExecuteRxedMessages writes by enum value while UpdateChart and
        /// LogDataToFile read by position; for example eVout is 7, the eighth entry, named "Vout".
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
            eTsec,
            eFanSpeed,
            eVmargin
        }

        /// <summary>
        /// State of one chart line. Because this is a struct, the code changes it only through
        /// saChartSeries[i].field, which edits the array element in place; copying an element into
        /// a local variable and editing that would leave the chart unchanged. uiChartTimeBase is
        /// the running x value in seconds, uiMaxValue the y-axis ceiling, uiSeriesLength the point
        /// limit set by SetSeriesLength, and iSeriesSourceValIdx the index into
        /// saMonitorReadBackValues, where a negative value keeps UpdateChart from touching the
        /// series.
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
            /// uiMaxValue and uiSeriesLength start at 0, so until SetSeriesLength sets a length,
            /// UpdateChart removes a point after every point it adds.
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
        /// One monitored quantity: a display name and its latest decoded value. uiVal is a double
        /// so that scaled readings such as Vout, Iout and Vmargin keep their fraction.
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
        /// Size of the receive ring. One slot always stays empty so that head equal to tail means
        /// empty, which leaves room for at most 19 waiting events.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// DEV_EEPROM_LENGTH_IN_BYTES caps how many rows ImportEepromTable accepts.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        public Protocol_TXP3500_1048G.RxMessage[] saTxMessageBuf = new Protocol_TXP3500_1048G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Ring buffer filled by AddRxedEvent at bDeviceRxMsgEventsBufHead and emptied by
        /// ExecuteRxedMessages at bDeviceRxMsgEventsBufTail.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Objects for assignment in ucMonitor.xaml
        /// </summary>
        public Bootloader_TXP3500_1048G Bootloader;
        /// <summary>
        /// EnableLog replaces this object when logging is switched on and sets it to null when
        /// logging is switched off; the other methods check bEnableLogToFile before using it.
        /// </summary>
        public LogFile_TXP3500_1048G LogToFile = new LogFile_TXP3500_1048G();
        /// <summary>
        /// Reused by ImportEepromTable and ExportEepromTable, which set sFilePath before each open.
        /// </summary>
        public EepromFile_TXP3500_1048G EepromFile = new EepromFile_TXP3500_1048G();

        /// <summary>
        /// _bReadEndless and _uiReadInterval together decide timed reading: ReadDeviceData starts
        /// the timer only when both are set, and ReadDeviceDataStop clears both.
        /// </summary>
        bool _bReadEndless = false;
        UInt16 _uiReadInterval = 0;

        /// <summary>
        /// Control flags that CreateControlWord packs into the word written to channel 19.
        /// _bInhibitEn, _bStandByEn and _b2PhaseEn are also overwritten from the device's status
        /// word by UpdateStatusWord, and _bClearErrorsAllConnectedPS travels with every
        /// set-output-voltage message.
        /// </summary>
        bool _bStandByEn = false, _bInhibitEn = false, _b2PhaseEn = false, _bClearErrorsAllConnectedPS = false, _b2PhaseEnRequest = false,
        _bOVPEn = false, _bDisableFan = false;

        bool _bLockThread = true;

        /// <summary>
        /// Starts true; SetStandByAllConnectedPS flips it before sending, so its first call sends
        /// false.
        /// </summary>
        bool _bOutputEnAllConnectedPS = true;

        public bool _bEnableLogToFile = false;
        private bool _bBroadCastEnabled;

        /// <summary>
        /// Read interval choices in milliseconds. Index 0 must stay "once", because
        /// UpdateReadInterval adds it first without conversion and converts only the later entries
        /// to numbers.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// tmrRead paces timed reading and tmrExecuteRxedData drains the receive ring. Both are
        /// DispatcherTimers, so their ticks run on the dispatcher thread that created this object,
        /// and any Thread.Sleep on that thread, as in the command methods below, holds both ticks
        /// back.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Three chart lines, addressed 1 to 3 by SetChartSeriesSource and SetSeriesLength and 0 to
        /// 2 everywhere else; all start disabled with source index 0.
        /// </summary>
        public ChartSeries[] saChartSeries = {  new ChartSeries(
                                                        _series: new ObservableCollection<KeyValuePair<double, double>>(),
                                                        _iSeriesSourceValIdx: 0,
                                                        _uiChartTimeBase: 0,
                                                        _bSeriesEnabled: false
                                                        ),
                                                new ChartSeries(
                                                        _series: new ObservableCollection<KeyValuePair<double, double>>(),
                                                        _iSeriesSourceValIdx: 0,
                                                        _uiChartTimeBase: 0,
                                                        _bSeriesEnabled: false
                                                        ),
                                                new ChartSeries(
                                                        _series: new ObservableCollection<KeyValuePair<double, double>>(),
                                                        _iSeriesSourceValIdx: 0,
                                                        _uiChartTimeBase: 0,
                                                        _bSeriesEnabled: false
                                                        )
        };

        /// <summary>
        /// DevReadBackData holds the strings and words shown in the UI, written by
        /// ExecuteRxedMessages. EepromData.EepromContent holds one row per EEPROM byte for the
        /// table view, filled by reads, imports and edits.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Latest decoded value per quantity in eReadbackValueIdx order. ExecuteRxedMessages writes
        /// uiVal, UpdateChart reads it through a series' source index, and LogDataToFile copies all
        /// entries into log columns 1 to 15.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues =
                {
                    new MonitorReadBackValue("Vin L12",  0 ,0,  false),                                                   
                    new MonitorReadBackValue("Vin L23",  0 ,0,  false),
                    new MonitorReadBackValue("Vin L31",  0 ,0,  false),
                    new MonitorReadBackValue("Freq L12",  0 ,0,  false),
                    new MonitorReadBackValue("Freq L23",  0 ,0,  false),
                    new MonitorReadBackValue("Freq L31",  0 ,0,  false),
                    new MonitorReadBackValue("Tamb",  0 ,0,  false),
                    new MonitorReadBackValue("Vout",  0 ,0,  false),
                    new MonitorReadBackValue("Iout",  0 ,0,  false),
                    new MonitorReadBackValue("Pout",  0 ,0,  false),
                    new MonitorReadBackValue("Vint",  0 ,0,  false),
                    new MonitorReadBackValue("Vref",  0 ,0,  false),
                    new MonitorReadBackValue("Tsec",  0 ,0,  false),
                    new MonitorReadBackValue("FanSpeed",  0 ,0,  false),
                    new MonitorReadBackValue("Vmargin",  0 ,0,  false)
                };

        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }

        public UInt16 uiReadInterval
        {
            get { return _uiReadInterval; }
            set
            {
                _uiReadInterval = value;
                // Splits the milliseconds into whole seconds and the remainder for TimeSpan; for
                // example 2500 gives 2 s plus 500 ms. Setting 0 gives a zero interval, and
                // ReadDeviceData then does single reads only.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }

        public bool bLockThread
        {
            get { return _bLockThread; }
            set
            {
                _bLockThread = value;
            }
        }

        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set
            {
                _bStandByEn = value;
            }

        }
        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set
            {
                _bInhibitEn = value;


            }
        }
        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set
            {
                _b2PhaseEn = value;
            }
        }
        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set
            {
                _b2PhaseEnRequest = value;

            }
        }

        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set
            {
                _bOVPEn = value;
            }
        }

        public bool bDisableFan
        {
            get { return _bDisableFan; }
            set
            {
                _bDisableFan = value;
            }
        }

        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set
            {
                _bOutputEnAllConnectedPS = value;
            }
        }

        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set
            {
                _bClearErrorsAllConnectedPS = value;
            }
        }

        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set
            {
                _bEnableLogToFile = value;
            }
        }

        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set
            {
                _bCustomerOnly = value;
            }
        }

        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set
            {
                _bBroadCastEnabled = value;
            }
        }

        public string[] GetReadIntervals
        { get { return sReadIntervals; } }

        public string[] GetChartReadValues
        { get { return sChartReadValues; } }

        /// <summary>
        /// bEnable2ndCOM is forwarded with each set-output-voltage message; bCalibrationModeEnabled
        /// is the local view of calibration mode, toggled by EnableCalibrationMode.
        /// </summary>
        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;

        #endregion

        #region Device specific methods

        /// <summary>
        /// Values for the bSave argument of CreateControlWord; true sets bit 15 of the control
        /// word.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// The same control object as the base ucDevice, kept with its concrete type so the chart,
        /// tab and read-interval members can be called without casts.
        /// </summary>
        ucDevice_TXP3500_1048G ucDeviceTCP;

        /// <summary>
        /// Wraps an existing control. bDevAddr is set before DeviceInitialize and ucDevice after
        /// it, so initialization must not rely on the control.
        /// </summary>
        public Device_TXP3500_1048G(ucDevice_TXP3500_1048G ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev;
            ucDeviceTCP = ucDev;
        }

        /// <summary>
        /// Builds its own control and hands this device to it, so the control can call back into
        /// this object.
        /// </summary>
        public Device_TXP3500_1048G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_TXP3500_1048G(this, sDeviceName, bDevId, bDeviceAddress);
            // Both constructors set ucDeviceTCP, which SelectTab, GetSelectedTab,
            // ReadAllData, DoEvents, StopCommunication and UpdateReadInterval dereference.
            ucDeviceTCP = (ucDevice_TXP3500_1048G)ucDevice;


        }

        /// <summary>
        /// Sets up the two timers and seeds the chart series. Each constructor calls it once;
        /// calling it again would attach each tick handler a second time, since += adds another
        /// handler.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
            // Start followed by IsEnabled = false leaves the read timer configured but stopped
            // until ReadDeviceData enables it.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick); ;
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the operating-system thread that owns the timer's dispatcher,
            // which is the thread that created this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;
            // Goes through the property setter, which records 1000 ms for UpdateChart and
            // SetSeriesLength and sets the same 1 s timer interval again.
            uiReadInterval = 1000;


            /*
             CHART TIMEBASE INITIALIZATION
             */

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            /*
           initial KeyValuePair for chart data series
             */
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            // Each of the three series starts with one placeholder point at (-1, -1);
            // SetChartSeriesSource clears it when a source is picked.
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

        }

        public override void SelectTab(byte bIdx)
        {
            // Forwards to the control and remembers the index in bLastSelectedTab for the base
            // class.
            ucDeviceTCP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return (ucDeviceTCP.GetSelectedTab());
        }

        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            // The third argument is always true here, where SetStandByAllConnectedPS passes its
            // output-enable flag instead. The current bClearErrorsAllConnectedPS and bEnable2ndCOM
            // go with the message, which is how ClearErrors turns this into an error-clearing
            // write.
            SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        public void SetStandByAllConnectedPS()
        {
            // Flips the output-enable flag, sends it with a zero voltage and no save, then
            // requests channel 21, the status word, so UpdateStatusWord refreshes the local flags
            // when the reply is decoded.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);
        }

        public bool SetStandBy()
        {
            // Pattern shared by SetStandBy, SetInhibit, Set2Phase, DisableFan and SetOVP: flip one
            // local flag, rebuild the whole control word from all flags, send it big-endian to
            // channel 19, block for 100 ms, then request channel 19 back so the reply lands in
            // DevReadBackData.uiControlWord. The return value is the local flag, not a state the
            // device has confirmed.
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            bStandByEn = !bStandByEn;
            uiProtValue = CreateControlWord(NOT_SAVE_VOUT_TO_EEPROM);
            // High byte first: a control word of 0x0009 goes out as {0x00, 0x09}.
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);
            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return bStandByEn;
        }

        public bool SetInhibit()
        {
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            bInhibitEn = !bInhibitEn;
            uiProtValue = CreateControlWord(NOT_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);
            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            // Flips both the displayed 2-phase flag and the request flag; only the request flag
            // enters the control word, and b2PhaseEn is later overwritten from bit 7 of the status
            // word.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            uiProtValue = CreateControlWord(NOT_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);

            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return b2PhaseEn;
        }

        public bool DisableFan()
        {
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            bDisableFan = !bDisableFan;
            uiProtValue = CreateControlWord(NOT_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);
            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return bDisableFan;
        }

        public bool SaveControlConfiguration()
        {
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            // Sends the current flags unchanged with bit 15 set; with only standby on the word is
            // 0x0009, so 0x8009 goes out. Always returns true.
            uiProtValue = CreateControlWord(true);
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);
            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return true;
        }

        public bool SetOVP()
        {
            byte[] baData = new byte[2];
            UInt16 uiProtValue = 0;
            bOVPEn = !bOVPEn;
            uiProtValue = CreateControlWord(NOT_SAVE_VOUT_TO_EEPROM);
            baData[0] = (byte)(uiProtValue >> 8);
            baData[1] = (byte)(uiProtValue & 0xFF);
            // write value for channel in s_GenericMessage protocol
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, 19, baData, 1);
            System.Threading.Thread.Sleep(100);

            // read channel value
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, uiProtValue);

            return bOVPEn;
        }

        ushort CreateControlWord(bool bSave)
        {
            // Bit layout: 0 standby, 1 inhibit, 2 two-phase request, 3 the inverse of bit 2, 4
            // OVP, 5 fan disabled, 15 save. Bits 2 and 3 are never both set or both clear.
            // Example: inhibit and OVP on, two-phase request off gives 0x0002 | 0x0008 | 0x0010 =
            // 0x001A.
            ushort uiControlWord = 0;
            uiControlWord |= Convert.ToUInt16(bStandByEn);                  // 0
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);   // 1
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);   // 2
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);   // 3
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bDisableFan) << 5);
            if (bSave)
            {
                uiControlWord = (UInt16)(uiControlWord | 0x8000);  //save status word in nvm, bit15
            }
            return uiControlWord;
        }

        public bool ClearErrors()
        {
            // Resends the last known Vref as the output voltage while bClearErrorsAllConnectedPS
            // is true, then clears the flag again. With no timed read running it first requests
            // Vref, which ReadVout waits 200 ms for, decodes only the oldest queued event, and
            // sleeps 200 ms more. DevReadBackData.uiVref must hold a decimal number, or
            // Convert.ToUInt16 throws.
            bClearErrorsAllConnectedPS = true;
            if (uiReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }


        /// <summary>
        /// Method that reads device data in loop if endless is true or one time otherwise; in SydaRel.Control it is called on button click event
        /// </summary>
        public bool ReadDeviceData()
        {
            // Returns false without sending anything when serial communication is disabled.
            if (SerialCom_TXP3500_1048G.bSerialComEnabled)
            {
                if ((bReadEndless == true) && (uiReadInterval > 0))
                {
                    // Timed mode needs both bReadEndless and a non-zero interval. The first
                    // ReadAllData runs at once and tmrRead_Tick repeats it each interval; the log
                    // file stays open until ReadDeviceDataStop closes it.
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
                    // Single read: the log is opened and closed around one ReadAllData, so its row
                    // holds the values already in saMonitorReadBackValues, not the replies to the
                    // requests sent here.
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
        /// Stop reading data if endless
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Clearing both values lets the next tmrRead tick disable the timer; setting the
            // interval property to 0 also sets the timer's TimeSpan to zero.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Works in two halves. The view half uses values decoded from earlier replies: it rescales
        /// the three chart axes, appends points in UpdateChart and writes a log row. The model half
        /// then queues 22 channel read requests whose replies arrive later through AddRxedEvent and
        /// are decoded one per 10 ms tick, so chart and log lag one cycle. The ring holds at most
        /// 19 waiting events, and AddRxedEvent drops frames that arrive while it is full.
        /// </summary>
        public void ReadAllData()
        {
            // View Segment --------------------------------------------------------------
            ucDeviceTCP.UpdateChart1Axis((ushort)((double)saChartSeries[0].uiChartTimeBase), saChartSeries[0].uiMaxValue);
            // The time base is truncated to whole seconds for the axis, so 12.5 becomes 12.
            ucDeviceTCP.UpdateChart2Axis((ushort)((double)saChartSeries[1].uiChartTimeBase), saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)((double)saChartSeries[2].uiChartTimeBase), saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            // Model Segment -------------------------------------------------------------
            //Read L1 to L2 voltage
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 4, 0);
            //Read L2 to L3 voltage
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 5, 0);
            //Read L3 to L1 voltage
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
            //Read Grid Frequency on L1 to L2
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
            //Read Grid Frequency on L2 to L3
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 8, 0);
            //Read Grid Frequency on L3 to L1
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
            //Read output voltage
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
            //Read output current
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
            //Read output power
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);
            //Read Vref
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            //Read Vinternal voltage
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 10, 0);
            //Read error indicators
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 13, 0);
            // Second error indicator, stored by ExecuteRxedMessages in uiErrorIndicator2.
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 14, 0);
            //Read Board ambient temperature
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 22, 0);
            //Read Secondary temperature
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 23, 0);

            //Read warning indicator
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 15, 0);
            //Read control word
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);
            //Read status word
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);

            //Read Debug Status Word
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);

            //Get FanSpeed RPM
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 11, 0);

            //Get FanSpeed Duty
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0);

            //Get Vmargin
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
        }


        /// <summary>
        /// Method for testing calibration constants
        /// </summary>
        /// <returns></returns>
        public string ReadVout()
        {
            // Requests channel 3 (Vref), blocks 200 ms and returns DevReadBackData.uiVref. The
            // string holds the new value only if the reply was decoded within that time; otherwise
            // the previous value is returned.
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
            System.Threading.Thread.Sleep(200);

            return DevReadBackData.uiVref;
        }

        public void LogDataToFile()
        {
            // Column 0 is the current time and columns 1 to 15 the saMonitorReadBackValues in enum
            // order. Any exception while filling is swallowed, and the row is still written with
            // whatever columns were set before it.
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();

                }
                catch { }
                LogToFile.WriteData();
            }
        }

        public void EnableLog(bool bEnable, string path, string extension)
        {
            // Enabling builds a new log for path and extension; it writes the header and turns
            // logging on only when ExistFile(path) returns true, otherwise bEnableLogToFile keeps
            // its previous value. Disabling clears the flag first, then closes the file and drops
            // the object.
            if (bEnable)
            {
                LogToFile = new LogFile_TXP3500_1048G(path, extension);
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
        /// Method to show firmware revision on lbLogo control
        /// </summary>
        public void ReadFWrevision()
        {
            // Enables serial so the request can go out. Clearing sFWrev leaves the display empty
            // until the firmware-revision reply is decoded.
            SerialCom_TXP3500_1048G.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 18, 0);
        }

        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            // Fixed descriptive text with line breaks; nothing is read from the device.
            return System.Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  "

            + System.Environment.NewLine + System.Environment.NewLine +

            "   Output Voltage (adjustable):        10 - 50Vdc " + System.Environment.NewLine +

            "   Output Current :                    73A         " + System.Environment.NewLine +

            "   Nominal Output Power:               3500W (48V/73A) " + System.Environment.NewLine + System.Environment.NewLine +

            "   Operational Temperature:            -20...55°C of ambient ";
        }

        public void ChangeStatusWordBit(byte bBit)
        {
            // Packs a flat bit number into a word index in the high byte and a bit-within-word in
            // the low byte: bBit 21 gives 21 / 16 = 1 and 21 % 16 = 5, so 0x0105. Division binds
            // tighter than the shift, and the parentheses keep the addition outside the shift.
            SerialCom_TXP3500_1048G.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)(((ushort)bBit / 16 << 8) + (ushort)bBit % 16));
        }

        public void ReadEeprom()
        {
            byte[] array = new byte[0];
            // Clears the table, then sends eight read requests at start addresses 0x00, 0x20, up
            // to 0xE0, blocking 240 ms after each. The data arrive later as EEPROM replies and
            // AddEepromData appends them, so rows follow the order in which replies are decoded.
            EepromData.EepromContent.Clear();
            for (int i = 0; i < 8; i++)
            {
                SerialCom_TXP3500_1048G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 0x20), 0x10, bCustomerOnly);
                System.Threading.Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }
        }

        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] array = new byte[0x10];

            // Sends the table in blocks of 16 rows, block i starting at address 0x10 * i with
            // length argument array.Length / 2 = 8, and blocks 100 ms after each. 256 rows give 16
            // blocks, the last at 0xF0; rows beyond the last full block are not sent. Each sValDec
            // must parse as a byte, or Convert.ToByte throws. Returns false only for an empty
            // table.
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom model = new Eeprom();
                // Assigns the same list, not a copy, so model and EepromData see the same rows.
                model.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < model.EepromContent.Count / 16; i++)
                {
                    for (int j = 0; j < array.Length; j++)
                    {
                        array[j] = Convert.ToByte(model.EepromContent[j + 0x10 * i].sValDec);
                    }
                    // With the instance bCustomerOnly set, true is forwarded; otherwise the
                    // caller's bDebugCustomerOnly decides.
                    if (this.bCustomerOnly)
                        SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(0x10 * i), (ushort)(array.Length / 2), array, bCustomerOnly);
                    else
                        SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(0x10 * i), (ushort)(array.Length / 2), array, bDebugCustomerOnly);
                    System.Threading.Thread.Sleep(100);
                }
                return true;
            }

            return false;
        }

        public void ClearEeprom()
        {
            // Writes 0xFF to sixteen 16-byte blocks at 0x00 through 0xF0, with the same length
            // argument 8 as WriteEeprom and 80 ms between blocks; the local table is left
            // unchanged.
            byte[] array = new byte[0x10];//16

            for (int i = 0; i < array.Length; i++)
            {
                array[i] = 0xFF;
            }
            for (int j = 0; j < 0x10; j++)
            {
                SerialCom_TXP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(0x10 * j), (ushort)(array.Length / 2), array, bCustomerOnly);
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {

        }

        /// <summary>
        /// called from TXP3500_1048G.UIEventHandlers.Chart_OptionsChanged
        /// </summary>
        /// <param name="uiChartIdx"></param>
        /// <param name="iReadbackValueIdx"></param>
        /// <param name="bSeriesEnabled"></param>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based, 1 to 3; 0 would index -1 and throw. Picking a source restarts
            // the series: the time base, all points including the (-1, -1) seed, and the axis
            // maximum are reset.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // One read interval in seconds; at 500 ms each update moves the series 0.5 further
            // along x.
            double dTimestamp = uiReadInterval / 1000.0;

            // Forces a full garbage collection on every chart update, which is every ReadAllData
            // call.
            System.GC.Collect();
            /* Add new KeyValuePair to the current dta series, shift series to left by one and add new KeyValuePair */

            if ((saChartSeries[0].bSeriesEnabled == true) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                //timestamp
                saChartSeries[0].uiChartTimeBase += dTimestamp;
                //data
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(
                                                saChartSeries[0].uiChartTimeBase,
                                                saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal
                                                )
                                            );

                // Series 0 trims its oldest point when the count reaches uiSeriesLength, series 1
                // and 2 when the count goes past it.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The y maximum only grows: a value above it becomes the truncated value plus 1,
                // so 48.3 sets it to 49.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if ((saChartSeries[1].bSeriesEnabled == true) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                //timestamp
                saChartSeries[1].uiChartTimeBase += dTimestamp;
                //data
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(
                                                saChartSeries[1].uiChartTimeBase,
                                                saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal
                                                )
                                            );

                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if ((saChartSeries[2].bSeriesEnabled == true) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                //timestamp
                saChartSeries[2].uiChartTimeBase += dTimestamp;
                //data
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(
                                                saChartSeries[2].uiChartTimeBase,
                                                saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal
                                                )
                                            );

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

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            // Target length is the chart range in samples plus 10 percent, in integer arithmetic:
            // 60 s at 500 ms gives 60000 / 500 = 120, then 120 * 110 / 100 = 132. With an interval
            // of 0 the old length is kept.
            if (uiReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uiChartRange * 1000) / uiReadInterval) * 110 / 100);

            ushort uiChartLength = (ushort)saChartSeries[uiChartIdx - 1].series.Count;

            // The removal count is taken from the length before the loop, so the oldest points go
            // until the count equals uiSeriesLength; a series already shorter loses nothing, as
            // the difference is then zero or negative.
            for (int i = 0; i < (uiChartLength - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        #region Calibration constants

        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // Writes one constant and requests it back at once; the reply reaches
            // UpdateCalibrationData. The pointer is cast to byte, so 300 would address 44.
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_TXP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Same write without the readback.
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            // Uses pointer 0xFF with data 0, outside the 0 to 18 range that UpdateCalibrationData
            // stores.
            SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        public bool EnableCalibrationMode()
        {
            // Toggles the local flag, sends pointer 0xFE with 0xAA55 when entering or 0 when
            // leaving, then requests channel 27, the debug status words. The else-if test is
            // always true when reached. Returns the new local flag.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_TXP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0);
                SerialCom_TXP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, 27, 0);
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
            // One read request per element of uiaCalibrationConstantsValues, with the index as
            // pointer; replies arrive through the receive ring.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TXP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Method that calls ReadData in endless loop if uiReadInterval > 0, otherwise one time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Turns itself off as soon as bReadEndless is false, so clearing that flag stops timed
            // reading within one interval.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
                ReadAllData(); //tmrRead.IsEnabled should be false if button STOP is clicked -> than ReadAllData() will not be in loop
        }

        #endregion

        public void Read(ushort uiVoltage)
        {
            // The counter starts at 1, so the loop sends exactly one message. The voltage toggles:
            // 1024 becomes 200, anything else becomes 1024; the current bStandByEn goes in the
            // third argument and nothing is saved.
            uint xx = 1;
            do
            {
                if (uiVoltage == 1024) uiVoltage = 200; else uiVoltage = 1024;
                SerialCom_TXP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            } while (--xx > 0);
        }

        #region Message handling

        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // A new event is dropped when the ring is full.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // Writes at the head and then advances it with wrap-around. The array reference is
            // stored, not copied, so the caller must not reuse that array for a later frame before
            // ExecuteRxedMessages decodes it.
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
        /// Tail is the next event to decode and head the next free slot; equal indices mean empty,
        /// and both stay below DEV_RX_BUF_SIZE.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public System.Threading.Thread RxMsgExecuteThread;

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Runs every 10 ms while bRxMsgExecuteThreadEnable is true; once that flag is false
            // the timer stops itself and nothing here starts it again.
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
            // Stops both timers, so decoding and timed reading stay halted until something
            // restarts them.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        public void ExecuteRxedMessages()
        {
            byte bProtId = 0;
            byte bKomand = 0;
            UInt16 uiValue = 0;
            Int16 iValue = 0;
            double iValue1 = 0;


            // Decodes at most one event, the oldest, per call, then advances the tail. Byte 6 is
            // the channel code: codes below 0xE6 are channel-value replies, the rest carry EEPROM,
            // calibration, debug-status or bootloader data. The code is mapped to a channel id by
            // scanning the first 30 entries of saChannels; with no match bKomand stays 0 and the
            // switch takes whichever case has the value 0.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
                {
                    bProtId = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 30; i++)
                    {
                            if (bProtId == Protocol_TXP3500_1048G.saChannels[i].bChannel_code)
                            {
                                bKomand = Protocol_TXP3500_1048G.saChannels[i].bChannel_id;
                                break;
                            }
                    }

                    switch (bKomand)
                    {
                        case (byte)Protocol_TXP3500_1048G.EChannel.eVinL12:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Input voltage and frequency channels store the raw value in both
                                // the monitor array and the display string; the log columns for
                                // these are 1 to 6.
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL12].uiVal = uiVal;
                                DevReadBackData.uiVinL1 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[1].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eVinL23:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL23].uiVal = uiVal;
                                DevReadBackData.uiVinL2 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[2].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eVinL31:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVinL31].uiVal = uiVal;
                                DevReadBackData.uiVinL3 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[3].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eFreqL12:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL12].uiVal = uiVal;
                                DevReadBackData.uiFreqL1 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[4].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eFreqL23:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL23].uiVal = uiVal;
                                DevReadBackData.uiFreqL2 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[5].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eFreqL31:
                            {
                                ushort uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFreqL31].uiVal = uiVal;
                                DevReadBackData.uiFreqL3 = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[6].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eVout:
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Vout is divided by the channel's uiUnit in double arithmetic;
                                // with a uiUnit of 100, a raw 4850 becomes 48.5 for chart and
                                // display.
                                double dVal = (double)uiVal / Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.EChannel.eVout].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].uiVal = dVal;
                                DevReadBackData.uiVout = dVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[8].sVal = uiVal.ToString();
                                }
                            }
                            break;
                        case (byte)Protocol_TXP3500_1048G.EChannel.eIout:
                            {
                                // Iout is scaled the same way and the scaled value is also logged.
                                double iVal = ((double)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId) /
                            (double)Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.EChannel.eIout].uiUnit);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].uiVal = iVal;
                                DevReadBackData.uiIout = iVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[9].sVal = iVal.ToString(); }
                            }
                            break;
                        case (byte)Protocol_TXP3500_1048G.EChannel.eVint:
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                double dVal = (double)uiVal / Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.EChannel.eVint].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVint].uiVal = uiVal;
                                DevReadBackData.uiVint = dVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[11].sVal = uiVal.ToString();
                                }
                            }
                            break;
                        case (byte)Protocol_TXP3500_1048G.EChannel.ePout://02
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.ePout].uiVal = uiVal;
                                DevReadBackData.uiPout = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[10].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eTamb:
                            {
                                // Temperatures are signed: the raw word is reinterpreted as Int16,
                                // so 0xFFF6 becomes -10.
                                Int16 iVal = (Int16)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].uiVal = iVal;
                                DevReadBackData.uiTamb = iVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[7].sVal = iVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eTsec:
                            {
                                Int16 iVal = (Int16)SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eTsec].uiVal = iVal;
                                DevReadBackData.uiTsec = iVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[13].sVal = iVal.ToString(); }
                                break;
                            }
                        // Literal case 3 matches the channel requested for Vref; a reply of 65535
                        // is discarded and the previous value kept.
                        case 3: //Measure value of Vref
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                if (uiVal == 65535)
                                break;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVref].uiVal = uiVal;
                                DevReadBackData.uiVref = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[12].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eErrorIndicator1://0x0D
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Error and warning words go only to DevReadBackData and the log,
                                // not to the monitor array, so they cannot be charted.
                                DevReadBackData.uiErrorIndicator1 = uiVal;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[15].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eErrorIndicator2://0x0E
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                DevReadBackData.uiErrorIndicator2 = uiVal;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[16].sVal = uiVal.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eWarningIndicator://0x0F
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                DevReadBackData.uiWarningIndicator = uiVal;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[17].sVal = uiVal.ToString(); }
                                break;
                            }

                        case (byte)Protocol_TXP3500_1048G.EChannel.eControlWord://0x13
                            {
                                UInt16 uiStatus = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Readback of the word that the Set* methods write to channel 19.
                                DevReadBackData.uiControlWord = uiStatus;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[18].sVal = uiStatus.ToString(); }
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eStatusWord://0x15
                            {
                                UInt16 uiStatus = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                DevReadBackData.uiStatusWord = uiStatus;
                                UInt16 uiStatus1 = uiStatus;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[14].sVal = uiStatus.ToString(); }
                                // The status word also refreshes the local inhibit, standby and
                                // 2-phase flags through UpdateStatusWord, which stores the word
                                // once more.
                                UpdateStatusWord(uiStatus1);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eFwRev://0x12
                            {
                                UInt16 uiVal = (UInt16)(((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) +
                                ((UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8)));
                                // ReadFWrevision clears this string before the request, so the
                                // display shows the new revision once this reply is decoded.
                                DevReadBackData.sFWrev = SerialCom_TXP3500_1048G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eDevAdr://0x10
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Keeps bDevAddr only when the device reports the same address;
                                // any other value resets it to 0.
                                if (bDevAddr == (byte)uiVal)
                                    bDevAddr = (byte)uiVal;
                                else
                                    bDevAddr = 0;
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eFanSpeed://0x0B
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                DevReadBackData.uiFanSpeedRpm = uiVal.ToString();
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanSpeed].uiVal = uiVal;
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[19].sVal = uiVal.ToString(); }
                                break;
                            }

                        case (byte)Protocol_TXP3500_1048G.EChannel.eFanSpeedDuty://0x18
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // 0xFFFF is discarded; other values are divided by the channel's
                                // uiUnit in integer arithmetic, so fractions are cut.
                                if (uiVal == 0xFFFF) break;
                                uiVal = (UInt16)(uiVal / Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.EChannel.eFanSpeedDuty].uiUnit);
                                DevReadBackData.uiFanSpeedDuty = uiVal.ToString();
                                if (bEnableLogToFile) { LogToFile.saFileLogValues[20].sVal = uiVal.ToString(); }
                                break;
                            }

                        case (byte)Protocol_TXP3500_1048G.EChannel.eVmargin://0x0C
                            {
                                UInt16 uiVal = SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                // Scaled like Vout and stored in the monitor array, so it can be
                                // charted and logged.
                                double dVal = (double)uiVal / Protocol_TXP3500_1048G.saChannels[(byte)Protocol_TXP3500_1048G.EChannel.eVmargin].uiUnit;
                                saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmargin].uiVal = dVal;
                                DevReadBackData.uiVmargin = dVal.ToString();
                                if (bEnableLogToFile)
                                {
                                    LogToFile.saFileLogValues[21].sVal = uiVal.ToString();
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // Same code-to-id lookup for codes 0xE6 and above.
                    bProtId = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 30; i++)
                    {
                        if (bProtId == Protocol_TXP3500_1048G.saChannels[i].bChannel_code)
                        {
                            bKomand = Protocol_TXP3500_1048G.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bKomand)
                    {
                        case (byte)Protocol_TXP3500_1048G.EChannel.eEepromData1:
                            {
                                UInt16 uiAddress = 0;
                                // The reply carries its start address; AddEepromData appends its
                                // bytes with consecutive addresses from there.
                                AddEepromData(SerialCom_TXP3500_1048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId, out uiAddress), uiAddress);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eEepromData2:
                            {
                                UInt16 uiAddress = 0;
                                AddEepromData(SerialCom_TXP3500_1048G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId, out uiAddress), uiAddress);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eCalibrData:
                            {
                                byte bIdx = 0;
                                // Calibration replies carry an index and a value;
                                // UpdateCalibrationData ignores indices 19 and above.
                                uiValue = SerialCom_TXP3500_1048G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId, out bIdx);
                                UpdateCalibrationData(uiValue, bIdx);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eDebugStatusWord://0x1B
                            {
                                DevReadBackData.uiaDebugStatusWords = SerialCom_TXP3500_1048G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bProtId);
                                break;
                            }
                        case (byte)Protocol_TXP3500_1048G.EChannel.eBldReply://0x1D
                            {
                                // Bootloader replies are passed on only when a Bootloader is
                                // attached and broadcast is off; otherwise they are dropped.
                                if (Bootloader != null && !bBroadCastEnabled)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                break;
                            }
                    }
                }

                // The tail advances even for ids no case handles, so such a frame is consumed
                // instead of blocking the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }
            }


        }

        #endregion

        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            // Bit 5 is inhibit, bit 6 standby, bit 7 2-phase; 0x0060 sets inhibit and standby and
            // clears 2-phase. These flags feed the next CreateControlWord, so the device's state
            // replaces the local toggles. Always returns true.
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);
            return true;
        }

        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            // Needs at least 8 bytes; each pair is big-endian, so {0x12, 0x34, ...} yields 0x1234
            // as the first word.
            UInt16[] uiaStatus = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                uiaStatus[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiaStatus;
        }

        public bool SetFanSpeed(UInt16 uiDuty)
        {
            // uiDuty that can be accepted by the firmware is the uiDuty * 10. Thus if we want
            // to set 2500, the firmware will accents 25 000, if we want to set 6500 the firmware will
            // accept 65 000
            uiDuty = (UInt16)(uiDuty * 10);
            // The multiplication wraps at 16 bits, so 6600 gives 66000 - 65536 = 464. The result
            // is sent high byte first to the fan-duty channel; the method always returns true.
            byte[] baData = new byte[2];
            baData[0] = (byte)(uiDuty >> 8);
            baData[1] = (byte)(uiDuty & 0xFF);
            SerialCom_TXP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TXP3500_1048G.EChannel.eFanSpeedDuty, baData, 1);
            return true;
        }

        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            // A null array adds nothing. Each byte becomes one row with decimal address uiAddress
            // + i and hex without padding (0x0A shows "A"), character and decimal forms.
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    //save in struct EepromData for not updating all memory addresses all the time
                    //save adreses of changed data only
                    EepromData temp = new EepromData();
                    temp.sAddress = (uiAddress + i).ToString();
                    temp.sValHex = baStatus[i].ToString("X");    //1-char, 2-hex, 3-dec
                    temp.sValAscii = Convert.ToChar(baStatus[i]).ToString();
                    temp.sValDec = ((byte)baStatus[i]).ToString();

                    EepromData.EepromContent.Add(temp);
                }
            }
        }

        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // bAddress is a list position, not an address; positions match addresses only when the
            // table starts at 0 and has no gaps. Positions past the end are ignored.
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData temp = new EepromData();
                temp.sAddress = bAddress.ToString();
                temp.sValHex = bVal.ToString("X");    //1-char, 2-hex, 3-dec
                temp.sValAscii = Convert.ToChar(bVal).ToString();
                temp.sValDec = (bVal).ToString();

                EepromData.EepromContent[bAddress] = temp;
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // Clears the table, opens the file for reading and rejects files with more than 256
            // entries. Each value must parse as a byte; the first failure empties the table,
            // closes the file and returns false. Addresses and decimal strings are kept as written
            // in the file.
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
                        EepromData temp = new EepromData();
                        temp.sAddress = EepromFile.saAddress[i];
                        temp.sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X");    //1-char, 2-hex, 3-dec
                        temp.sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString();
                        temp.sValDec = EepromFile.saValue[i];

                        EepromData.EepromContent.Add(temp);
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

        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;

            // Writes a header, then one line per row, filling columns 0 (address), 5 (hex) and 6
            // (decimal) of the line template; the other columns keep whatever they held. Returns
            // false when the file cannot be opened or writing throws.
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

        // Calibration constants methods

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Only indices 0 to 18 are stored. The array is fetched, changed in place and assigned
            // back to DevReadBackData.
            if (bCalibrPointer < 19)
            {
                UInt16[] uiaCalibArray = DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibArray[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaCalibArray;
            }
        }

        public override void DoEvents()
        {
            // Delegates to the control.
            ucDeviceTCP.DoEvents();
        }

        #region Stop communication

        /// <summary>
        /// stop reading data if endless and before close
        /// </summary>
        public override void StopCommunication()
        {
            // If timed reading is running it is stopped and the readback controls are re-enabled;
            // then serial and the read and write thread flags are switched off.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_TXP3500_1048G.EnableSerialCom(false);

            SerialCom_TXP3500_1048G.bReadThreadEnable = false;
            SerialCom_TXP3500_1048G.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Same shutdown as StopCommunication without touching the UI; any exception from
            // closing the log is ignored.
            SerialCom_TXP3500_1048G.EnableSerialCom(false);

            SerialCom_TXP3500_1048G.bReadThreadEnable = false;
            SerialCom_TXP3500_1048G.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }
        }

        #endregion

        public override void EnableCommunication()
        {
            // Serial is enabled before the base class runs its part.
            SerialCom_TXP3500_1048G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        public override void UpdateReadInterval()
        {
            // Rebuilds both tabs' interval lists by baud rate: above 200000 all entries, above
            // 100000 only 500 ms and longer, above 1000 only 2000 ms and longer, otherwise just
            // "once". At 115200 baud the lists are once, 500, 1000, 2000 and 5000.
            UInt16 uiStart = 0;

            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;

            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();

            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiStart]);
            // The post-increment adds "once" and moves the start to index 1, so the numeric
            // conversions below never see "once".
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiStart++]);

            if (COMport.BaudRate > 200000)
            {
                for (int i = uiStart; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);

                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiStart; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) > 499)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {

                for (int i = uiStart; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) > 1999)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Selects "once", index 0, in the monitor list only; the debug list is left without a
            // selection.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }

        #endregion
    }
}
