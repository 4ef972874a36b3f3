/*
 * Talks to one device over a serial link. Requests go out through the static SerialCom_BPEU2510 Tx
 * methods. Each reply is handed to AddRxedEvent, queued in a 20-slot ring, and decoded by
 * ExecuteRxedMessages, one event per 10 ms tick of tmrExecuteRxedData. Decoded values land in
 * saMonitorReadBackValues, DevReadBackData, the log values, the calibration table, the EEPROM
 * table or the bootloader. When bReadEndless is set, tmrRead repeats ReadAllData every
 * uiReadInterval ms; each pass plots and logs the values decoded so far and then requests a fresh
 * set. EEPROM contents live in EepromData.EepromContent, filled from device replies or a file and
 * written back in 16-byte blocks.
 */
using SydaRel;
using MelroLio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Members used here without a declaration, such as bDevAddr, ucDevice, COMport, sDevName and
    /// bRxMsgExecuteThreadEnable, are inherited through Device_Template. Both timers are built by
    /// field initializers, so they tick on the dispatcher of the thread that constructs the
    /// instance. All reply decoding and chart updates therefore run on that thread.
    /// </summary>
    public class Device_BPEU2510 : Device_Template
    {

        /// <summary>
        /// May be null. ExecuteRxedMessages checks it before handing over a firmware revision or an
        /// eChWr reply.
        /// </summary>
        public Bootloader_BPEU2510 Bootloader;
        /// <summary>
        /// Read by tmrRead_Tick on every tick; clearing it stops the periodic reads at the next
        /// tick.
        /// </summary>
        private bool _bReadEndless;
        public bool bReadEndless { get => _bReadEndless; set => _bReadEndless = value; }

        private ushort _uiReadInterval;
        /// <summary>
        /// Milliseconds between periodic reads. It is also the time step UpdateChart adds per point
        /// and the divisor in SetSeriesLength. The setter splits it into seconds and milliseconds
        /// for tmrRead, e.g. 2500 becomes 2 s plus 500 ms. The value 0, set by ReadDeviceDataStop,
        /// gives a zero interval.
        /// </summary>
        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }
            set { _uiReadInterval = value; tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000); }
        }

        private bool _bLockThread = true;
        public bool bLockThread { get => _bLockThread; set => _bLockThread = value; }

        /// <summary>
        /// Of these flags, bClearErrorsAllConnectedPS goes into every output-voltage message,
        /// bStandByEn into the one sent by Read, and bDisableFan is what DisableFan returns.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bStandByEn;
        private bool _bInhibitEn;
        private bool _b2PhaseEn;
        private bool _b2PhaseEnRequest;
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn;
        private bool _bDisableFan;

        public bool bStandByEn { get => _bStandByEn; set => _bStandByEn = value; }
        public bool bInhibitEn { get => _bInhibitEn; set => _bInhibitEn = value; }
        public bool b2PhaseEn { get => _b2PhaseEn; set => _b2PhaseEn = value; }
        public bool b2PhaseEnRequest { get => _b2PhaseEnRequest; set => _b2PhaseEnRequest = value; }
        public bool bOVPEn { get => _bOVPEn; set => _bOVPEn = value; }
        public bool bDisableFan { get => _bDisableFan; set => _bDisableFan = value; }
        public bool bOutputEnAllConnectedPS { get => _bOutputEnAllConnectedPS; set => _bOutputEnAllConnectedPS = value; }
        public bool bClearErrorsAllConnectedPS { get => _bClearErrorsAllConnectedPS; set => _bClearErrorsAllConnectedPS = value; }
        public bool bEnableLogToFile { get => _bEnableLogToFile; set => _bEnableLogToFile = value; }

        /// <summary>
        /// EnableLog replaces this object and sets it to null when logging is switched off. Every
        /// use in this class is guarded by bEnableLogToFile, so that flag must stay false whenever
        /// this field is null.
        /// </summary>
        public LogFile_BPEU2510 LogToFile = new LogFile_BPEU2510();
        public bool _bEnableLogToFile;
        /// <summary>
        /// Shared by ImportEepromTable and ExportEepromTable, each of which sets sFilePath before
        /// opening.
        /// </summary>
        public EepromFile_BPEU2510 EepromFile = new EepromFile_BPEU2510();

        /// <summary>
        /// ReadEeprom and ClearEeprom always pass this flag to the device. WriteEeprom passes true
        /// when it is set and its own argument otherwise. GUI_FOR_CUSTOMER and
        /// GUI_FOR_RENVILIN_INTERNAL are the two values meant for it.
        /// </summary>
        private bool _bCustomerOnly;
        public bool bCustomerOnly { get => _bCustomerOnly; set => _bCustomerOnly = value; }
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Index 0 is the word "once" and the rest are millisecond counts. UpdateReadInterval
        /// parses only entries from index 2 onward as numbers, so only the first two may be
        /// non-numeric.
        /// </summary>
        public string[] sReadIntervals = new string[6] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = new string[8] { "Vin L12", "Vin L23",
                                                            "Vin L31", "Vout",
                                                            "Iout", "Vint", "Freq L12", "Freq L23" };

        /// <summary>
        /// Entry counts follow the control-word fields decoded in ParseControlWord: four interfaces
        /// for a 2-bit field, three CAN speeds for a 2-bit field, five sensors for a 3-bit field
        /// and two modes for a 1-bit flag.
        /// </summary>
        public string[] sCommunicationIterface = new string[4] { "Disable", "CAN",  "USB", "ANALOG" };
        public string[] sCommunicationCANSpeed = new string[3] { "125",  "250",  "500" };
        public string[] sTempSensorList = new string[5] { "NC", "PT1000", "KTY83/122", "KTY84/130", "KTY84/150" };
        public string[] sExtendedMessagesModeList = new string[2] { "Disabled", "Enabled" };

        public string[] GetReadIntervals { get => sReadIntervals; }
        public string[] GetChartReadValues { get => sChartReadValues; }

        /// <summary>
        /// tmrRead drives the periodic ReadAllData and tmrExecuteRxedData drains the receive ring.
        /// Both get their handlers and intervals in DeviceInitialize.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// Three charts, indexed 0 to 2 here but 1 to 3 by SetChartSeriesSource and
        /// SetSeriesLength. Each starts disabled, with source index 0 and a length cap of 0, so
        /// UpdateChart skips it until it is enabled.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),                 
                                                                          new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
                                                                          new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
                                                                         };
        /// <summary>
        /// Receives decoded readings as text, raw status and error words, the firmware revision,
        /// debug words and calibration constants.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();
        /// <summary>
        /// Element order must match eReadbackValueIdx. ExecuteRxedMessages indexes this array by
        /// that enum, and LogDataToFile writes its entries to log columns 1 to 12 in this order.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[12] { new MonitorReadBackValue("Vout",0,0,false),        new MonitorReadBackValue("Iout", 0, 0, false),
                                                                                                                              new MonitorReadBackValue("Vin", 0, 0, false),         new MonitorReadBackValue("Vmtr", 0, 0, false),
                                                                                                                              new MonitorReadBackValue("Tamb", 0, 0, false),        new MonitorReadBackValue("Ths", 0, 0, false),
                                                                                                                              new MonitorReadBackValue("Tmtr", 0, 0, false),        new MonitorReadBackValue("Tint", 0, 0, false),
                                                                                                                              new MonitorReadBackValue("Vjstc1", 0, 0, false),      new MonitorReadBackValue("Vjstc2", 0, 0, false),
                                                                                                                              new MonitorReadBackValue("FanSpeed1", 0, 0, false),   new MonitorReadBackValue("FanSpeed2", 0, 0, false)};
        public Protocol_BPEU2510.RxMessage[] saTxMessageBuf = new Protocol_BPEU2510.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Receive ring, filled at the head by AddRxedEvent and drained at the tail by
        /// ExecuteRxedMessages.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Positions in saMonitorReadBackValues; a chart's iSeriesSourceValIdx is used as an index
        /// into the same array.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVout,
            eIout,
            eVin,
            eVmtr,
            eTamb,
            eThs,
            eTmtr,
            eTint,
            eVjstc1,
            eVjstc2,
            eFanRpm1,
            eFanRpm2
        }
        public enum eRxMsgEvents
        {
            eEvtGetVout,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        }
        /// <summary>
        /// A struct, so its fields are changed in place through saChartSeries[i]; changing a local
        /// copy of an element would leave the array untouched. uiChartTimeBase holds elapsed
        /// seconds as a double, and uiMaxValue is the axis limit passed to the UpdateChartNAxis
        /// calls. uiSeriesLength is the point cap set by SetSeriesLength.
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
            /// The time base arrives as a ushort and is widened to double; the maximum and the
            /// length cap always start at 0.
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
        /// dVal holds the scaled reading written by ExecuteRxedMessages and read by UpdateChart and
        /// LogDataToFile.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double dVal;
            public ushort uiChartIdx;
            public bool bShowInChart;
            public MonitorReadBackValue(string _sValName, double _dVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                dVal = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        /// <summary>
        /// One received frame. ExecuteRxedMessages reads byte 6 as the channel code, so baData must
        /// hold at least seven bytes.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// The receive ring wraps its byte indices at DEV_RX_BUF_SIZE.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// ReadEeprom reads the 256 bytes as eight 32-byte pages, and ImportEepromTable refuses a
        /// file with more than 256 entries.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        byte bPwmDuty;
        /// <summary>
        /// The head is the next slot to fill and the tail the next one to decode; equal values mean
        /// the ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail, bDeviceRxMsgEventsBufHead;
        /// <summary>
        /// bOutputEnabled flips on each accepted EnableOutput call and is sent with every PWM
        /// message.
        /// </summary>
        bool bOutputEnabled, bReverseDirection;

        public Thread RxMsgExecuteThread;

        /// <summary>
        /// When true, eChWr replies are not passed on to Bootloader.
        /// </summary>
        public bool bBroadCastEnabled { get => _bBroadCastEnabled; set => _bBroadCastEnabled = value; }

        bool _bBroadCastEnabled;

        /// <summary>
        /// bEnable2ndCOM is sent with every output-voltage message. bCalibrationModeEnabled is the
        /// local state that EnableCalibrationMode toggles.
        /// </summary>
        public bool bEnable2ndCOM;
        public bool bCalibrationModeEnabled;
        /// <summary>
        /// SetOutputVoltage always puts SAVE_VOUT_TO_EEPROM in the third argument of
        /// TxMsg_SetOutputVoltage, whatever its own bSaveToEeprom parameter is.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Control-word fields as plain numbers. ParseControlWord sets them from a device reply and
        /// WriteSettings sets them from caller values.
        /// </summary>
        public ushort uiInputInterfaceSelection;
        public ushort uiExtendedCANMsgEnabled;
        public ushort uiCANBusSpeedSelection;
        public ushort uiTempSensorSelection;

        /// <summary>
        /// Bit layout: bits 0-1 CAN speed, 8-9 input interface, 10-12 temperature sensor, 15
        /// extended messages. CreateControlWord leaves every other bit 0.
        /// </summary>
        ushort uiControlWord;
        /// <summary>
        /// The same object as ucDevice, cast once so the device-specific combo boxes and chart
        /// methods can be reached.
        /// </summary>
        ucDevice_BPEU2510 ucDeviceTCP;

        /// <summary>
        /// This constructor keeps ucDev, or builds a new control when none is passed, and sets
        /// ucDeviceTCP to it.
        /// </summary>
        public Device_BPEU2510(ucDevice_BPEU2510 ucDev, byte bDeviceAddress)
        {
            // DeviceInitialize touches only the timers and chart series, so it can run before
            // ucDevice is assigned.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_BPEU2510();
            ucDeviceTCP = (ucDevice_BPEU2510)ucDevice;
        }


        public Device_BPEU2510(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // The new control receives this instance along with the name, id and address.
            ucDevice = new ucDevice_BPEU2510(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceTCP = (ucDevice_BPEU2510)ucDevice;
        }

        /// <summary>
        /// Each call attaches another Tick handler to both timers, so it must run once per
        /// instance; here that is done only from the constructors.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            // Starting tmrRead and then clearing IsEnabled leaves it stopped. ReadDeviceData
            // enables it when endless reading begins.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;


            // The receive timer runs from construction on, every 10 ms, and decodes one ring event
            // per tick.
            tmrExecuteRxedData.Tick += new System.EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns this timer's dispatcher, which is the
            // constructing thread.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;


            // Runs after the Tick handler is attached. Through the setter it sets tmrRead.Interval
            // to 1 s again.
            uiReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;


            // Each series starts with one point at (-1, -1), which SetChartSeriesSource removes
            // when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double,double>(-1.0,-1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1.0, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1.0, -1));


        }

        /// <summary>
        /// Records the tab in the inherited bLastSelectedTab only after the control has switched to
        /// it.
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
        /// Accepts a duty from 0 to 100. For anything larger nothing is sent and false is returned.
        /// The current output state goes along unchanged.
        /// </summary>
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                SerialCom_BPEU2510.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each accepted call flips bOutputEnabled, so two calls with duty 50 switch the output on
        /// and then off. A rejected duty keeps the state, reports it through bOutputEn and sends
        /// nothing.
        /// </summary>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                bOutputEnabled = !bOutputEnabled;
                bOutputEn = bOutputEnabled;

                SerialCom_BPEU2510.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            bOutputEn = bOutputEnabled;
            return false;
        }
        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool setDebugWord(byte bDebugWord)
        {
            SerialCom_BPEU2510.TxMsg_SetDebugWord(bDevAddr, bDebugWord);
            return true;
        }
        /// <summary>
        /// The caller's bSaveToEeprom goes in the last argument, after the error-clear and
        /// second-COM flags.
        /// </summary>
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_BPEU2510.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, SAVE_VOUT_TO_EEPROM, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        /// <summary>
        /// Reports the local flag only; no message is sent.
        /// </summary>
        public bool DisableFan()
        {
            return bDisableFan;
        }
        /// <summary>
        /// The duty is scaled by ten and split high byte first: 45 becomes 450 = 0x01C2, giving
        /// 0x01 and 0xC2. Returns true in every case.
        /// </summary>
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty *= 10;
            byte[] baDutyVals = new byte[2];
            baDutyVals[0] = (byte)(uiDuty >> 8);
            baDutyVals[1] = (byte)(uiDuty & 0xFF);

            return true;
        }
        /// <summary>
        /// Appends one row per byte. The address is uiAddress + i in decimal and the value is in
        /// unpadded hex, e.g. byte 10 at offset 0 of base 32 gives address "32" and hex "A". A null
        /// array adds nothing. Rows go in arrival order, so a row's list index equals its address
        /// only if pages arrive in order from address 0.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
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
        /// <summary>
        /// Treats the list index as the address and ignores an address at or past the current
        /// count. It therefore relies on the rows being in address order from 0.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
                EepromData.EepromContent[bAddress] = new EepromData()
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
        }

        /// <summary>
        /// The table is cleared first, so every failure leaves it empty. A file with more than 256
        /// entries is refused. Any value Convert.ToByte cannot parse, such as text or a number
        /// above 255, clears the table and returns false. Addresses and decimal text are kept
        /// exactly as written in the file.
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
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        /// <summary>
        /// Writes the header, then one line per row with fields 0, 5 and 6 taken from the row. The
        /// other fields of saFileEepromLineValues keep whatever they already hold. Any exception
        /// while writing turns into a false result.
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
                        EepromFile.saFileEepromLineValues[0].sVal = Convert.ToString(EepromData.EepromContent[i].sAddress);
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
        /// Accepts pointers 0 to 16 and ignores the rest. ExecuteRxedMessages calls it for each
        /// decoded calibration reply.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                var tmp = DevReadBackData.uiaCalibrationConstantsValues;
                tmp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = tmp;
            }

        }

        /// <summary>
        /// Returns false and does nothing when serial communication is off. In endless mode tmrRead
        /// is enabled and the log file stays open until ReadDeviceDataStop. Otherwise one pass is
        /// logged and the file is closed. Replies are decoded later by the receive timer, so a
        /// single pass logs the values decoded before it, not the answers to its own requests.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_BPEU2510.bSerialComEnabled)
            {
                if (bReadEndless && uiReadInterval > 0)
                {    //chart read back values
                    tmrRead.IsEnabled = true;

                    // The log is opened before the first ReadAllData, so the first pass of endless
                    // reading is already written.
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
        /// Clearing bReadEndless makes the next tmrRead tick disable the timer without one more
        /// read.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }
        /// <summary>
        /// The axes, chart and log use values already decoded. The fifteen read requests that
        /// follow can produce fifteen ring events, and at one event per 10 ms tick these take at
        /// least 150 ms to decode.
        /// </summary>
        public void ReadAllData()
        {
            ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChVmod, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChImod, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChVin, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChVmtr, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChTamb, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChThs, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChTint, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChTmtr, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChVjustControll1, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChVjustControll2, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChFanRpm1, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChFanRpm2, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChFaultRegister, 0);
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChErrorStatus1, 0);

            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChDebugSwReading, 0);

        }

        /// <summary>
        /// Blocks the calling thread for 200 ms and returns whatever Vout text is stored then. If
        /// the caller is the thread that runs tmrExecuteRxedData, no reply is decoded during the
        /// wait.
        /// </summary>
        public string ReadVout()
        {
            Thread.Sleep(200);
            return DevReadBackData.uiVout;
        }
        /// <summary>
        /// Column 0 is the current time and columns 1 to 12 are the monitor values in
        /// eReadbackValueIdx order. Exceptions while filling the row are swallowed, and the row is
        /// still written.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);

                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[1 + i] = saMonitorReadBackValues[i].dVal.ToString();
                }
                catch { }

                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enabling creates a new log object but turns logging on only when ExistFile reports the
        /// path; otherwise the flag keeps its previous value. Disabling clears the flag before
        /// closing and dropping the object, so the receive path stops touching it.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {

                LogToFile = new LogFile_BPEU2510(path, extension);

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
        /// The reply is handled under eChromVersion in ExecuteRxedMessages. That case fills sFWrev
        /// and hands it to Bootloader when Bootloader is waiting for a reply.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_BPEU2510.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChromVersion, 0);
        }

        /// <summary>
        /// Only the local address changes, and nothing is sent. Every later request goes to the new
        /// address.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Fixed text; it does not depend on anything read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            return Environment.NewLine +
                 "   Input Voltage :    8 - 16 Vdc   " + Environment.NewLine +
                Environment.NewLine +
                "   Output Current :                    400A         " + Environment.NewLine +
                "   Nominal Output Power:               4,8kW " + Environment.NewLine +
                Environment.NewLine +
                "   Operational Temperature:            -20...70°C of ambient ";
        }

        /// <summary>
        /// Example: 0x8D02 gives interface (0x8D02 &gt;&gt; 8) &amp; 3 = 1, extended flag bit 15 =
        /// 1, CAN speed 0x8D02 &amp; 3 = 2 and sensor (0x8D02 &gt;&gt; 10) &amp; 7 = 3. The combo
        /// boxes are set directly, so this must run on the control's thread, as it does from the
        /// receive timer.
        /// </summary>
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            uiControlWord = uiControlWordReadBack;
            uiInputInterfaceSelection = (ushort)((uiControlWord >> 8) & 0x3);
            uiExtendedCANMsgEnabled = (ushort)((uiControlWord >> 15) & 0x1);
            uiCANBusSpeedSelection = (ushort)(uiControlWord & 0x3);
            uiTempSensorSelection = (ushort)((uiControlWord >> 10) & 0x7);

            ucDeviceTCP.cbTabInfoInputInterface.SelectedIndex = uiInputInterfaceSelection;
            ucDeviceTCP.cbTabInfoTempSensorSelection.SelectedIndex = uiTempSensorSelection;
            ucDeviceTCP.cbTabInfoCANBusSpeedSet.SelectedIndex = uiCANBusSpeedSelection;
            ucDeviceTCP.cbTabInfoExtendedMessages.SelectedIndex = uiExtendedCANMsgEnabled;
        }

        /// <summary>
        /// The inverse of ParseControlWord. Each field is masked, so an out-of-range sensor 9 is
        /// stored as 9 &amp; 7 = 1. Interface 1, extended 1, CAN 2 and sensor 3 build 0x8D02.
        /// </summary>
        public void CreateControlWord()
        {
            uiControlWord = (ushort)((uiInputInterfaceSelection & 0x3) << 8);
            uiControlWord |= (ushort)((uiExtendedCANMsgEnabled & 0x1) << 15);
            uiControlWord |= (ushort)(uiCANBusSpeedSelection & 0x3);
            uiControlWord |= (ushort)((uiTempSensorSelection & 0x7) << 10);
        }

        /// <summary>
        /// Sends the word high byte first, so 0x8D02 goes out as 0x8D, 0x02. The local fields
        /// change before the device confirms anything; ReadSettings fetches the word the device
        /// actually holds.
        /// </summary>
        public void WriteSettings(ushort uiCommInterfaceId, ushort uiCommCANSpeedId, ushort uiExtendedCANMsgsSelection, ushort uiTempSensorId)
        {
            uiCANBusSpeedSelection = uiCommCANSpeedId;
            uiInputInterfaceSelection = uiCommInterfaceId;
            uiExtendedCANMsgEnabled = uiExtendedCANMsgsSelection;
            uiTempSensorSelection = uiTempSensorId;

            CreateControlWord();
            byte[] baWrData = new byte[2];
            baWrData[0] = (byte)(uiControlWord >> 8);
            baWrData[1] = (byte)(uiControlWord & 0xFF);
            SerialCom_BPEU2510.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChControlWord, baWrData, 0);
        }

        /// <summary>
        /// The reply reaches ParseControlWord through ExecuteRxedMessages, which updates both the
        /// fields and the combo boxes.
        /// </summary>
        public void ReadSettings()
        {
            SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChControlWord, 0);
        }

        /// <summary>
        /// Splits a bit number into the word index in the high byte and the bit position in the low
        /// byte. Bit 37 gives 37 / 16 = 2 and 37 % 16 = 5, sent as 0x0205.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_BPEU2510.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((bBit / 16) << 8) + (bBit % 16)));
        }


        /// <summary>
        /// Requests eight pages at start addresses 0, 32, ..., 224, each with count argument 16. It
        /// waits 240 ms after each request, so the caller is blocked for about two seconds.
        /// AddEepromData appends the replies as they are decoded. On the dispatcher thread they
        /// wait in the ring until this returns, and all eight fit in it.
        /// </summary>
        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();

            for (int i = 0; i < 8; i++)
            {
                SerialCom_BPEU2510.TxMsg_ReadEepromData(bDevAddr, (byte)((i) * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);

                Thread.Sleep(200);
                Thread.Sleep(40);

            }


        }

        /// <summary>
        /// Sends Count / 16 blocks of 16 bytes, taken from sValDec in list order, to addresses 0,
        /// 16, 32 and so on. Each message has count argument 8 and is followed by a 100 ms pause.
        /// 256 rows give 16 blocks; rows after the last full block of 16 are not sent. An empty
        /// table sends nothing and returns false. A value Convert.ToByte cannot parse throws out of
        /// the method.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {

            if (EepromData.EepromContent.Count > 0)
            {
                byte[] baReadbackData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
                Eeprom tmpEeprom = new Eeprom();
                tmpEeprom.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < (tmpEeprom.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); i++)
                {

                    for (int j = 0; j < baReadbackData.Length; j++)
                    {
                        // Row j + 16 * i is byte j of block i, so block 2 takes rows 32 to 47.
                        baReadbackData[j] = Convert.ToByte(tmpEeprom.EepromContent[j + DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2 * i].sValDec);
                    }
                    if (bCustomerOnly)
                    {
                        SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr,
                                                       (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2 * i),
                                                       (byte)(baReadbackData.Length / 2),
                                                       baReadbackData,
                                                       bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr,
                                                       (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2 * i),
                                                       (byte)(baReadbackData.Length / 2),
                                                       baReadbackData,
                                                       bDebugCustomerOnly);
                    }

                    Thread.Sleep(100);

                }
                return true;
            }
            else
                return false;


        }

        /// <summary>
        /// Writes sixteen 16-byte blocks of 255 to addresses 0, 16, ..., 240, covering all 256
        /// bytes. Each message has count argument 8, with 80 ms between blocks.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] baReadbackData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            for (int i = 0; i < baReadbackData.Length; i++)
            {
                baReadbackData[i] = 255;
            }

            for (int i = 0; i < DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2; i++)
            {
                SerialCom_BPEU2510.TxMsg_WriteEepromData(bDevAddr,
                                                         (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2 * i),
                                                         (byte)(baReadbackData.Length / 2),
                                                         baReadbackData,
                                                         bCustomerOnly);

                Thread.Sleep(40);
                Thread.Sleep(40);
            }

        }
        public void ChartLogInit()
        {

        }


        /// <summary>
        /// uiChartIdx runs from 1 to 3, and 0 would index -1 and throw. The series restarts with
        /// time 0, no points and maximum 0. A negative source index keeps UpdateChart from adding
        /// points to it.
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
        /// Each enabled series gets one point at its running time, which grows by uiReadInterval /
        /// 1000 s per call, e.g. 0.25 s at 250 ms. After the add, the oldest point is removed when
        /// the count is over uiSeriesLength; for the first chart this already happens at an equal
        /// count. While the cap is still 0, every new point is removed again. A new high raises the
        /// maximum to the truncated value plus one, so 12.7 gives 13.
        /// </summary>
        public void UpdateChart()
        {
            double dIncTimeSec = (double)uiReadInterval / 1000;
            GC.Collect();
            if ((saChartSeries[0].bSeriesEnabled) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dIncTimeSec;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal));

                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
            }
            if ((saChartSeries[1].bSeriesEnabled) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dIncTimeSec;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal));

                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
            }
            if ((saChartSeries[2].bSeriesEnabled) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dIncTimeSec;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, (double)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal + 1);
            }
        }

        /// <summary>
        /// The cap is range seconds × 1000 / interval × 110 / 100, leaving 10 % spare points. A 60
        /// s range at 500 ms gives 120, then 132. With an interval of 0 the cap stays unchanged.
        /// Surplus oldest points are then removed. The difference is computed as an int, so a
        /// series shorter than the cap loses nothing.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(uiChartRange * 1000 / uiReadInterval * 110 / 100);

            ushort uiChartSeriesN = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < (uiChartSeriesN - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
        }
        /// <summary>
        /// The read-back request right after the write makes the reply refresh the stored constant
        /// through UpdateCalibrationData.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_BPEU2510.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Writes without a read-back request, so the stored table is not refreshed.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 255, 0);
        }
        /// <summary>
        /// Each call flips the mode and writes pointer 254 with 0xAA55 when switching on and 0 when
        /// switching off. It then requests the debug status words, whose reply refreshes
        /// uiaDebugStatusWords. Returns the new mode.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;

            if (bCalibrationModeEnabled)
            {
                SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 254, 0xAA55);
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChDebugSwReading, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_BPEU2510.TxMsg_WriteCalibrationData(bDevAddr, 254, 0);
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_BPEU2510.eChannelIdx.eChDebugSwReading, 0);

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
        /// Sends one request per array element, with the pointer equal to the index.
        /// UpdateCalibrationData stores the replies but keeps only pointers 0 to 16.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_BPEU2510.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        /// <summary>
        /// Copying bReadEndless into IsEnabled stops the timer as soon as the flag is cleared,
        /// without one more read.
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
        /// Runs once: cnt starts at 1 and the loop test decrements it to 0. The voltage toggles,
        /// 1024 becoming 200 and any other value becoming 1024. bStandByEn goes in the argument
        /// where SetOutputVoltage passes SAVE_VOUT_TO_EEPROM.
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            uint cnt = 1;
            do
            {
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;
                SerialCom_BPEU2510.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, true);

            } while (--cnt > 0);
        }

        /// <summary>
        /// Stores the caller's array reference, not a copy, so that array must not be reused for a
        /// later frame.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // The ring has 20 slots. At most 19 events can be pending; a 20th is dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            // The head moves only after the slot is written, and the wrap keeps it within 0 to 19.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }
        /// <summary>
        /// Once the timer stops because bRxMsgExecuteThreadEnable is false, setting the flag again
        /// does not restart it.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (bRxMsgExecuteThreadEnable)
                ExecuteRxedMessages();
            else
                tmrExecuteRxedData.Stop();
        }

        /// <summary>
        /// Stops both timers; events still in the ring stay queued.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Decodes at most one event per call, the one at the tail. Byte 6 of the frame selects the
        /// path: codes below 230 are channel readings, and the rest are handled as EEPROM,
        /// calibration, debug or bootloader replies. The code is looked up in
        /// Protocol_BPEU2510.saChannels to find the channel id. A code that matches no case is
        /// skipped, but the event is still consumed.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bRxedMsgId = 0;
            byte bChannelIdx = 0;
            byte bChannelValAddr;
            byte bEepromAddr;
            ushort uiData = 0;
            double uiVoutVal;


            // Equal head and tail mean nothing is queued.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {

                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bRxedMsgId = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // A linear search; the outer break after the switch ends it at the first
                    // matching code.
                    for (int i = 0; i < (byte)Protocol_BPEU2510.eChannelIdx.eChCount; i++)
                    {
                        if (bRxedMsgId == Protocol_BPEU2510.saChannels[i].bChannel_code)
                        {
                            bChannelIdx = Protocol_BPEU2510.saChannels[i].bChannel_id;
                            switch (bChannelIdx)
                            {
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChVin:
                                    // A reading is the raw value divided by the channel's unit,
                                    // e.g. raw 1234 with a unit of 100 gives 12.34. The result
                                    // goes to the monitor array, to the display text and, while
                                    // logging, to a fixed column of saFileLogValues.
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    uiVoutVal = (double)uiData / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChVin].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVin].dVal = uiVoutVal;
                                    DevReadBackData.uiVin = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[3].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChVmod:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    uiVoutVal = (double)uiData / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChVmod].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVout].dVal = uiVoutVal;
                                    DevReadBackData.uiVout = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[1].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChImod:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    uiVoutVal = (double)uiData / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChImod].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eIout].dVal = uiVoutVal;
                                    DevReadBackData.uiIout = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[2].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChVmtr:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    uiVoutVal = (double)uiData / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChVmtr].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVmtr].dVal = uiVoutVal;
                                    DevReadBackData.uiVmtr = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[4].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChThs:
                                    // Temperatures are read as signed values: raw 0xFFF6 becomes
                                    // -10 before the division, so with a unit of 10 it gives -1.0.
                                    uiVoutVal = (double)(short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr) / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChThs].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eThs].dVal = uiVoutVal;
                                    DevReadBackData.uiThs = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[6].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChTamb:
                                    uiVoutVal = (double)(short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr) / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChTamb].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eTamb].dVal = uiVoutVal;
                                    DevReadBackData.uiTamb = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[5].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChTint:
                                    uiVoutVal = (double)(short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr) / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChTint].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eTint].dVal = uiVoutVal;
                                    DevReadBackData.uiTint = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[8].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChTmtr:
                                    uiVoutVal = (double)(short)SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr) / (double)(Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.eChannelIdx.eChTamb].uiUnit);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eTmtr].dVal = uiVoutVal;
                                    DevReadBackData.uiTmtr = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[7].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChVjustControll1:
                                    // Adjust-control readings are stored raw, without unit
                                    // scaling.
                                    uiVoutVal = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVjstc1].dVal = (uiVoutVal);
                                    DevReadBackData.uiVjstc1 = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[9].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChVjustControll2:
                                    uiVoutVal = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eVjstc2].dVal = (uiVoutVal);
                                    DevReadBackData.uiVjstc2 = uiVoutVal.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[10].sVal = uiVoutVal.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChControlWord:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    DevReadBackData.uiControlWord = uiData;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[11].sVal = uiData.ToString();

                                    // Also refreshes the settings fields and combo boxes from the
                                    // device's word.
                                    ParseControlWord(uiData);

                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChFaultRegister:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    DevReadBackData.uiShutdownWord = uiData;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[12].sVal = uiData.ToString();

                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChromVersion:
                                    uiData = (ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                    DevReadBackData.sFWrev = SerialCom_BPEU2510.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    // The revision goes to the bootloader only while that object
                                    // waits for a reply.
                                    if (Bootloader != null && Bootloader.eReplyStatus == Bootloader_BPEU2510.eBldMsgStatus.eWaitForReply)
                                        Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev);
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChFanRpm1:
                                    // Fan speeds are stored raw.
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    DevReadBackData.uiFanSpeedRpm1 = uiData.ToString();
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanRpm1].dVal = (uiData);
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[13].sVal = uiData.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChFanRpm2:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    DevReadBackData.uiFanSpeedRpm2 = uiData.ToString();
                                    saMonitorReadBackValues[(byte)eReadbackValueIdx.eFanRpm2].dVal = (uiData);
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[14].sVal = uiData.ToString();
                                    break;
                                case (byte)Protocol_BPEU2510.eChannelIdx.eChErrorStatus1:
                                    uiData = SerialCom_BPEU2510.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                                    DevReadBackData.uiErrorIndicator1 = uiData;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[15].sVal = uiData.ToString();
                                    break;

                            }
                            break;
                        }
                    }
                }
                else
                {
                    bRxedMsgId = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // If no code matches, bChannelIdx keeps its initial value 0.
                    for (int i = 0; i < (byte)Protocol_BPEU2510.eChannelIdx.eChCount; i++)
                    {
                        if (bRxedMsgId == Protocol_BPEU2510.saChannels[i].bChannel_code)
                        {
                            bChannelIdx = Protocol_BPEU2510.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    ushort uiEepromAddr;
                    switch (bChannelIdx)
                    {
                        case (byte)Protocol_BPEU2510.eChannelIdx.eChEepromData1:
                            // The reply supplies the start address, and each data byte becomes one
                            // appended row.
                            AddEepromData(SerialCom_BPEU2510.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr, out uiEepromAddr), uiEepromAddr);
                            break;
                        case (byte)Protocol_BPEU2510.eChannelIdx.eChEepromData2:
                            AddEepromData(SerialCom_BPEU2510.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr, out uiEepromAddr), uiEepromAddr);
                            break;
                        case (byte)Protocol_BPEU2510.eChannelIdx.eChCalibrationData:
                            uiData = SerialCom_BPEU2510.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr, out bEepromAddr);
                            UpdateCalibrationData(uiData, bEepromAddr);
                            break;
                        case (byte)Protocol_BPEU2510.eChannelIdx.eChDebugSwReading:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_BPEU2510.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannelValAddr);
                            break;
                        case (byte)Protocol_BPEU2510.eChannelIdx.eChWr:
                            {
                                // Bootloader replies are dropped when Bootloader is null or
                                // broadcast mode is on.
                                if (Bootloader != null)
                                    if (!bBroadCastEnabled)
                                        Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);

                            }
                            break;
                    }


                }
                // The tail moves only after decoding returns. An exception during decoding
                // therefore leaves the same event to be tried again on the next tick.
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
        /// Running periodic reads are stopped and the control is told through ReadBackEnable. The
        /// serial switches are used through the SerialCom_BPEU2510 type name, so they are static
        /// and affect every device that uses that class.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_BPEU2510.EnableSerialCom(false);
            SerialCom_BPEU2510.bReadThreadEnable = false;
            SerialCom_BPEU2510.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Unlike StopCommunication, this leaves periodic reads and the timers as they are. Errors
        /// while closing the log are ignored.
        /// </summary>
        public override void Close()
        {
            SerialCom_BPEU2510.EnableSerialCom(false);
            SerialCom_BPEU2510.bReadThreadEnable = false;
            SerialCom_BPEU2510.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Serial communication is switched on before the base class does its part.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_BPEU2510.EnableSerialCom(true); 
            base.EnableCommunication();
        }
        public override void UpdateReadInterval()
        {
            ushort uiReadInt = 0;
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceTCP.cbTabDebugReadInterval.Items.Clear();

            // After these two lines uiReadInt is 2, so the loops below never parse "once" or touch
            // "250".
            ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiReadInt++]);
            ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[uiReadInt++]);
            // The monitor list always starts with "once" and the debug list with "250". The
            // entries from index 2 ("500" up) are added by baud rate: above 100000 all of them,
            // above 1000 only 2000 and 5000, otherwise none. At 115200 baud the monitor list is
            // once, 500, 1000, 2000, 5000.
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiReadInt; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiReadInt; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }

                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = uiReadInt; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceTCP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceTCP.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }

                }
            }
            // Only the monitor list gets a selection; the debug list keeps the -1 set above.
            ucDeviceTCP.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }

    }
}
