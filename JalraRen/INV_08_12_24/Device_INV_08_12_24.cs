/*
 * Drives one device over a serial link from a WPF tool: user actions become requests sent through
 * the static TxMsg_ methods of SerialCom_INV_08_12_24, and replies become display values, log
 * lines, chart points, EEPROM rows and bootloader checks. The constructor taking a device name
 * installs Protocol_INV_08_12_24 and routes each parsed message to ExecuteRxedMessages. That
 * method looks up the channel code from data byte 6 in Protocol_INV_08_12_24.saChannels and
 * updates DevReadBackData, saMonitorReadBackValues and the log fields. Periodic reading runs on
 * the DispatcherTimer tmrRead: ReadDeviceData turns it on when bReadEndless is set, and each tick
 * first charts and logs the stored values, then sends a new batch of requests. EEPROM content is
 * kept as text rows in EepromData.EepromContent, filled from device replies or a file and written
 * back in 16-byte blocks; settings travel as a control word, followed in WriteSettings_new by the
 * under-voltage and CLPM level, all as big-endian words.
 */
namespace JalraRen.INV_08_12_24
{
    using GARDEREX_Library;
    using System;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows;
    using JalraRen.INV_08_12_24;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Controls.DataVisualization.Charting;
    using System.IO.Ports;
    using System.Diagnostics;

    /// <summary>
    /// Each instance serves one device address held in bDevAddr. Outgoing requests pass that
    /// address to the static TxMsg_ methods of SerialCom_INV_08_12_24, and ExecuteRxedMessages
    /// drops replies from any other sender. The timers, chart series, readback values, EEPROM rows
    /// and the event ring buffer all belong to that one address.
    /// </summary>
    public class Device_INV_08_12_24 : Device_Template
    {
        /// <summary>
        /// Eeprom Reading/Writing customer Only or All
        /// </summary>
        private bool _bCustomerOnly;

        /// <summary>
        /// GUI Marking for customer
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;

        /// <summary>
        /// GUI Marking for customer
        /// </summary>
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// List of Rx buffers which has been used
        /// </summary>
        public Protocol.RxMessage[] saTxMessageBuf = new Protocol.RxMessage[DEV_RX_BUF_SIZE];

        /// <summary>
        ///  Rx buffers count
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;

        /// <summary>
        /// Tx buffers count
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// DEV_EEPROM_LENGTH_IN_BYTES caps the number of rows ImportEepromTable accepts. ReadEeprom
        /// covers the same 256 bytes as 8 pages of DEV_EEPROM_PAGE_LENGTH_IN_BYTES (8 × 32 = 256).
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Read endless enabled
        /// </summary>
        private bool _bReadEndless;

        /// <summary>
        /// Read interval in ms
        /// </summary>
        private ushort _uiReadInterval;

        /// <summary>
        /// Output enable flag
        /// </summary>
        private bool bOutputEnabled;

        /// <summary>
        /// Stand By Enable flag
        /// </summary>
        private bool _bStandByEn;

        /// <summary>
        /// Inhibit Enable flag
        /// </summary>
        private bool _bInhibitEn;

        /// <summary>
        /// 2 phase Enable flag
        /// </summary>
        private bool _b2PhaseEn;

        /// <summary>
        /// send 2 phase Enable over COM request
        /// </summary>
        private bool _b2PhaseEnRequest;

        /// <summary>
        /// Do not Lock Thread when Eeprom Data Read- debug purpose only
        /// </summary>
        private bool _bLockThread = true;

        /// <summary>
        /// Clear Errors for all connected PS on same device address Enable flag
        /// </summary>
        private bool _bClearErrorsAllConnectedPS;

        /// <summary>
        /// Output enable flag
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;

        /// <summary>
        /// OVP Enable flag
        /// </summary>
        private bool _bOVPEn;

        /// <summary>
        /// PWM  Duty
        /// </summary>
        private byte bPwmDuty;

        /// <summary>
        /// Reverse Direction
        /// </summary>
        private bool bReverseDirection;

        /// <summary>
        /// Disable Fan
        /// </summary>
        private bool _bDisableFan;

        /// <summary>
        /// Log to file Enabled
        /// </summary>
        public bool _bEnableLogToFile;

        /// <summary>
        /// Allow broadcasting
        /// </summary>
        private bool _bBroadCastEnabled;

        /// <summary>
        /// Devices configuration data
        /// </summary>
        public byte[] baConfigData = new byte[7];

        /// <summary>
        /// Head and tail indices for saDeviceRxMsgEventsBuf. AddRxedEvent writes at the head and
        /// wraps it to 0 when it reaches DEV_RX_BUF_SIZE, so the head stays in 0..19.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;
        public byte bDeviceRxMsgEventsBufHead;
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[Device_INV_08_12_24.DEV_RX_BUF_SIZE];

        /// <summary>
        /// Thread for execute Eeprom Data
        /// </summary>
        public Thread RxMsgExecuteThread;

        /// <summary>
        /// Bootloader object
        /// </summary>
        public Bootloader_INV_08_12_24 Bootloader = new Bootloader_INV_08_12_24();

        /// <summary>
        /// Log To File
        /// </summary>
        public LogFile_INV_08_12_24 LogToFile = new LogFile_INV_08_12_24();
        /// <summary>
        /// Used by ImportEepromTable and ExportEepromTable, which each set sFilePath before
        /// opening, so this one instance is reused for every file.
        /// </summary>
        public EepromFile_INV_08_12_24 EepromFile = new EepromFile_INV_08_12_24();

        /// <summary>
        /// Enable 2nd COM port
        /// </summary>
        public bool bEnable2ndCOM;

        /// <summary>
        /// update Device Variables
        /// </summary>
        public bool bCalibrationModeEnabled;

        /// <summary>
        /// Passed as the bSaveToEeprom argument of SetOutputVoltage; Read always passes true in
        /// that position.
        /// </summary>
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Control word
        /// </summary>
        private ushort uiControlWord;

        /// <summary>
        /// Device user control
        /// </summary>
        private ucDevice_INV_08_12_24 ucDeviceINV;

        /// <summary>
        /// Read intervals to combobox
        /// </summary>
        public string[] sReadIntervals = new string[]
        {
            "once",
            "250",
            "500",
            "1000",
            "2000",
            "5000"
        };
        /// <summary>
        /// Debug Values to chart
        /// </summary>
        public string[] sChartReadValues =
    {
            "Vin L12",
            "Vin L23",
            "Vin L31",
            "Vout",
            "Iout",
            "Vint",
            "Freq L12",
            "Freq L23"
        };

        /// <summary>
        /// Enable,InputVoltage Selection and WriteSettings to eeprom
        /// </summary>
        public string[] sUsEuNetwrok = new string[]
        {
            "EU 50Hz",
            "US 60Hz"
        };

        /// <summary>
        /// Communication Interface Selection 
        /// </summary>
        public string[] sCommunicationIterface = new string[]
        {
            "Quick",
            "CAN (Service Only)",
            "USB",
        };

        /// <summary>
        /// Communication CAN Speed
        /// </summary>
        public string[] sCommunicationCANSpeed = new string[]
        {
            "NA"
        };


        /// <summary>
        /// Units binding
        /// </summary>
        public BindingData DevReadBackData = new BindingData();

        /// <summary>
        /// Timer to Read Devices Data
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Ticks every 10 ms once DeviceInitialize starts it. Parsed replies reach
        /// ExecuteRxedMessages through SerialCom's CanBeParsedByAddres event, not through this
        /// tick.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Eeprom Content
        /// </summary>
        public Eeprom EepromData = new Eeprom();



        /// <summary>
        /// A value type, so the code edits entries through saChartSeries[n] directly; changing a
        /// copy held in a local would leave the array untouched. The series collection inside is a
        /// reference, so every copy sees the same points.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into saMonitorReadBackValues (see eReadbackValueIdx) whose dVal is plotted.
            /// UpdateChart skips the series while this index is negative.
            /// </summary>
            public short iSeriesSourceValIdx;
            /// <summary>
            /// X position in seconds of the newest point. UpdateChart adds uiReadInterval / 1000 on
            /// each update, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y axis ceiling handed to the control's UpdateChartNAxis methods. It only grows, to
            /// the truncated sample plus one, until SetChartSeriesSource resets it.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Largest number of points kept. SetSeriesLength sets it, and it starts at 0.
            /// </summary>
            public ushort uiSeriesLength;


            /// <summary>
            /// Takes the time base as ushort and widens it into the double field; the axis maximum
            /// and the length always start at 0.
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
        /// One entry per chart. Public methods that take a chart number use 1 for element 0, 2 for
        /// element 1 and 3 for element 2.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };
        /// <summary>
        /// Positions match the entries of saMonitorReadBackValues one for one (12 each). Casting a
        /// member to int therefore addresses that value in ExecuteRxedMessages, LogDataToFile and
        /// the chart sources.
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
            eVjstc1, eVjstc2,
            eFanRpm1, eFanRpm2,
        }

        /// <summary>
        /// A value type; ExecuteRxedMessages sets dVal through the array index so that the stored
        /// entry itself changes.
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
        /// store all read values data; 
        /// name should be same as in Protocol_INV_08_10_24.saChannels to allow get Unit value for the display
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
        {
            new MonitorReadBackValue("Vout", 0, 0,false),
            new MonitorReadBackValue("Iout", 0, 0,false),
            new MonitorReadBackValue("Vin", 0, 0,false),
            new MonitorReadBackValue("Vmtr", 0, 0,false),
            new MonitorReadBackValue("Tamb", 0,0,false),
            new MonitorReadBackValue("Ths", 0, 0,false),
            new MonitorReadBackValue("Tmtr", 0, 0,false),
            new MonitorReadBackValue("Tint", 0, 0,false),
            new MonitorReadBackValue("Vjstc1", 0, 0,false),
            new MonitorReadBackValue("Vjstc2", 0, 0,false),
            new MonitorReadBackValue("FanSpeed1", 0, 0,false),
            new MonitorReadBackValue("FanSpeed2", 0, 0,false)
        };
        /// <summary>
        /// One slot of the event ring buffer. baData holds the caller's array itself, since arrays
        /// are assigned by reference.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
        /// <summary>
        /// event's ID enumeration
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout,            // 0
            eEvtSendChannelVal,//    1
            eEvtSendStatusWord,//    2
            eEvtBldWrite,//          3
            eEvtBldReply,//          4
            eEvtSendEepromData,//    5
            eEvtSendCalibrationData,
            /// <summary>
            /// Its value, 7, equals the number of events listed above it.
            /// </summary>
            eEvtRxMsgEventCount,//     7 
        };
        public Device_INV_08_12_24(ucDevice_INV_08_12_24 ucDev, byte bDeviceAddress)
        {
            // This overload uses the passed control, sets no protocol and subscribes to no
            // messages.
            bDevAddr = bDeviceAddress;
            // DeviceInitialize touches only the timers and chart series, so it can run before the
            // control is assigned. tmrRead is left disabled, so ReadAllData, which calls into
            // ucDeviceINV, is not reached before the control exists.
            DeviceInitialize();
            ucDevice = ucDev;
            ucDeviceINV = ucDev;
        }

        /// <summary>
        /// Creates its own control bound to this device, installs Protocol_INV_08_12_24 as
        /// SerialCom's protocol, and routes every message SerialCom can parse to
        /// ExecuteRxedMessages.
        /// </summary>
        public Device_INV_08_12_24(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_INV_08_12_24(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceINV = (ucDevice_INV_08_12_24)ucDevice;

            SerialCom.protocol = new Protocol_INV_08_12_24();
            // Every instance built this way adds its own handler, and each handler then keeps only
            // messages whose sender address equals that instance's bDevAddr.
            SerialCom.CanBeParsedByAddres += new EventHandler<Protocol.RxMessage>(SerialCom_CanBeParsedByAddres);
        }

        /// <summary>
        /// Passes each message on unchanged; the address check happens in ExecuteRxedMessages.
        /// </summary>
        private void SerialCom_CanBeParsedByAddres(object sender, Protocol.RxMessage e)
        {
            ExecuteRxedMessages(e);
        }



        /// <summary>
        /// Initializes timers and chart series
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;
            // Start followed by IsEnabled = false leaves the handler attached but the
            // DispatcherTimer stopped. ReadDeviceData turns it on later by setting IsEnabled to
            // true.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;
            // Each call of DeviceInitialize subscribes both Tick handlers again; each constructor
            // calls it once.
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // The priority is set on the thread that owns the timer's dispatcher, which is the
            // thread creating this object. It therefore changes that whole thread, not only this
            // timer.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;
            // Goes through the property setter, so tmrRead.Interval becomes 1 s 0 ms and replaces
            // the interval set above.
            uiReadInterval = (ushort)1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Each chart starts with one point at (-1, -1); SetChartSeriesSource clears it when a
            // source is picked.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));



        }

        /// <summary>
        /// Selects a tab.
        /// </summary>
        /// <param name="bIdx">The b index.</param>
        public override void SelectTab(byte bIdx)
        {
            // The index is stored in bLastSelectedTab after the control has switched.
            ucDeviceINV.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }
        /// <summary>
        /// Gets the selected tab.
        /// </summary>
        /// <returns>System.Byte.</returns>
        public override byte GetSelectedTab()
        {
            // Asks the control for its current tab instead of returning bLastSelectedTab, so a tab
            // changed in the UI without SelectTab is still reported.
            byte btab = ucDeviceINV.GetSelectedTab();
            return btab;
        }

        /// <summary>
        /// Sets the pwm duty.
        /// </summary>
        /// <param name="uiDuty">Duty.</param>
        /// <param name="bReverseDir">if set to <c>true</c> [b reverse dir].</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {

            // Accepts 0..100 only; 101 or more returns false without changing the stored duty or
            // direction and without sending. The current bOutputEnabled goes into the message, so
            // changing the duty keeps the output on or off as it was.
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                SerialCom_INV_08_12_24.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);


                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables the output.
        /// </summary>
        /// <param name="uiDuty">Duty.</param>
        /// <param name="bReverseDir">if set to <c>true</c> [b reverse dir].</param>
        /// <param name="bOutputEn">bOutputEn.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            // Every accepted call flips bOutputEnabled before sending, so two calls with duty 50
            // switch the output on and then off. The out value always carries the state after the
            // call, and a rejected duty leaves that state unchanged.
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                bOutputEnabled = !bOutputEnabled;
                bOutputEn = bOutputEnabled;
                SerialCom_INV_08_12_24.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);


                return true;
            }
            else
            {
                bOutputEn = bOutputEnabled;
                return false;
            }
        }
        /// <summary>
        /// set Debug Word
        /// </summary>
        /// <param name="bDebugWord"></param>
        /// <returns></returns>
        public bool setDebugWord(byte bDebugWord)
        {

            // Returns true once the message is handed over; no reply is awaited or checked.
            SerialCom_INV_08_12_24.TxMsg_SetDebugWord(bDevAddr, bDebugWord);
            return true;

        }
        /// <summary>
        /// set Vout
        /// </summary>
        /// <param name="uiVoltage"></param>
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // The third argument is the constant true here, where Read passes bStandByEn. The
            // clear-errors and second-COM flags come from the device's current settings.
            SerialCom_INV_08_12_24.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }


        /// <summary>
        /// Disable Fan
        /// </summary>
        /// <returns></returns>
        public bool DisableFan()
        {
            // Only reports the bDisableFan flag; nothing is sent to the device.
            return bDisableFan;
        }
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty *= 10; //20kHz count*10 = 200000
            byte[] baFanSpreedVal = new byte[2] { (byte)((uiDuty >> 8) & 0xFF), (byte)(uiDuty & 0xFF) };
            return true;
        }
        /// <summary>
        /// add Eeprom Data
        /// </summary>
        /// <param name="baStatus"></param>
        /// <param name="uiAddress"></param>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {

            // A null array adds nothing. Each byte becomes one row with its decimal address,
            // uppercase hex without padding, its character and its decimal text, so byte 10 at
            // address 5 gives "5", "A", a newline character and "10". Rows are appended in arrival
            // order, so a row's position equals its address only when replies come in address
            // order from 0. UpdateEepromData and WriteEeprom both index rows by position.
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    this.EepromData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString(),
                    });
                }
            }
        }
        /// <summary>
        /// update Eeprom data
        /// </summary>
        /// <param name="bVal"></param>
        /// <param name="bAddress"></param>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {

            // bAddress is used as the list position, not matched against sAddress, and a position
            // at or beyond Count is ignored. The whole row object is replaced rather than its
            // fields edited.
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                this.EepromData.EepromContent[bAddress] = new EepromData()
                {
                    sAddress = (bAddress).ToString(),
                    sValHex = (bVal).ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = (bVal).ToString(),


                };
            }
        }
        /// <summary>
        /// import eeprom table
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared first, so every failing path below leaves it empty rather than
            // half filled.
            this.EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();    //reads and put in array
                // More than 256 rows rejects the whole file; exactly 256 is accepted.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    EepromFile.CloseFile();
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    // Convert.ToByte parses each value as decimal text and throws for text that is
                    // not a number or lies outside 0..255, such as "256". Any such row clears the
                    // table and fails the import. The address and decimal columns keep the file's
                    // text as read, while the hex and character columns are computed from the
                    // parsed byte.
                    try
                    {
                        this.EepromData.EepromContent.Add(new EepromData()
                        {
                            sAddress = EepromFile.saAddress[i],
                            sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                            sValDec = EepromFile.saValue[i],
                        });
                    }
                    catch
                    {
                        this.EepromData.EepromContent.Clear();
                        EepromFile.CloseFile();
                        return false;
                    }

                }
                EepromFile.CloseFile();
                return true;
            }
            // CloseFile is called here even though OpenFile failed.
            this.EepromData.EepromContent.Clear();
            EepromFile.CloseFile();
            return false;
        }
        /// <summary>
        /// export eeprom table
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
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
                catch
                {
                    return false;
                }
            }
            return false;

        }
        /// <summary>
        /// update clibration constants in USB memmory
        /// </summary>
        /// <param name="uiValue"></param>
        /// <param name="bCalibrPointer"></param>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Pointers 0..16 are stored and 17 and above are ignored. The array is fetched, one
            // element is set, and the array is assigned back through the property so that its
            // setter runs.
            if (bCalibrPointer < 17)
            {
                ushort[] uiaTmp = DevReadBackData.uiaCalibrationConstantsValues;
                uiaTmp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaTmp;
            }


        }

        /// <summary>
        /// read Device data
        /// </summary>
        public bool ReadDeviceData()
        {
            // With the serial link disabled, nothing happens and false is returned.
            if (SerialCom.bSerialComEnabled)
            {
                // Endless mode also needs a nonzero interval. ReadDeviceDataStop leaves the
                // interval at 0, so it must be set again before endless reading can restart.
                if (bReadEndless && uiReadInterval > 0)
                {
                    // Set the counter to enable reading
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ChartLogInit();
                    // The first batch of requests goes out at once instead of waiting one timer
                    // interval.
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }

                    // A single read opens the log, sends the requests and closes the log right
                    // away. LogDataToFile inside ReadAllData therefore writes values from replies
                    // that came in earlier, since the new replies arrive later.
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
        /// Read device data stop
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Setting the interval to 0 goes through the setter and makes tmrRead's interval zero.
            // With bReadEndless false, the next tick switches the timer off in tmrRead_Tick
            // without reading.
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }
        /// <summary>
        /// Reads all data.
        /// </summary>
        public void ReadAllData()
        {

            // The axes, charts and log are refreshed from values stored by earlier replies before
            // the new requests go out, so what is shown trails the requests by one read interval.
            // The time base is truncated to ushort, so 12.75 s gives 12.
            ucDeviceINV.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceINV.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceINV.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();
            #region read channel values 
            // Fifteen read requests follow, and ExecuteRxedMessages handles their replies one by
            // one as they arrive.
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Vout_ReadBackVal, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Iout_ReadBackVal, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Vin_ReadBackVal, 0x00);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Vmtr, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Tamb, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Ths, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Tint, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Tmtr, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Vjstc1, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Vjstc2, 0x00);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Fan1RPM, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Fan2RPM, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_ShutDown_Word, 0x00);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Error_Indicator, 0x00);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eCHI_Debug_Status_Word, 0x00);
            #endregion

        }

        /// <summary>
        /// Read Output voltage and return value to Functional check
        /// </summary>
        public string ReadVout()
        {
            // Sends nothing and blocks the calling thread for 200 ms, then returns whatever text
            // DevReadBackData.uiVout holds at that moment.
            Thread.Sleep(200);
            return DevReadBackData.uiVout;
        }


        /// <summary>
        /// Log data to file.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column eLFDI_Time gets the current time as text in the current culture. The 12
                // readback values follow in saMonitorReadBackValues order, starting at column
                // eLFDI_Vout. Any exception while filling is swallowed and the line is still
                // written. These columns live in saLogFileData, which is separate from the
                // saFileLogValues entries that ExecuteRxedMessages fills.
                LogToFile.saLogFileData[(int)eLogFileDataIndexes.eLFDI_Time] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + (int)eLogFileDataIndexes.eLFDI_Vout] = (saMonitorReadBackValues[i].dVal).ToString();
                    }
                }
                catch
                { }
                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enables the log.
        /// </summary>
        /// <param name="bEnable">enable.</param>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                // A new log object replaces the old one each time. Logging is switched on only
                // when ExistFile reports that the path exists; otherwise the flag keeps its
                // previous value.
                LogToFile = new LogFile_INV_08_12_24(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }

            }
            else
            {
                // The flag is cleared before LogToFile is set to null, and the other methods check
                // the flag before using LogToFile.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }

        }
        /// <summary>
        /// Reads the firmware revision.
        /// </summary>
        public void ReadFWrevision()
        {
            // The placeholder stays until a FW revision reply replaces it in ExecuteRxedMessages.
            DevReadBackData.sFWrev = "Not Read";
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_FW_Rev, 0x00);

        }
        /// <summary>
        /// Reads the hw revision.
        /// </summary>
        public void ReadHWRevision()
        {
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_HW_ID, 0x00);
        }

        /// <summary>
        /// Reads the product identifier.
        /// </summary>
        public void ReadProductID()
        {
            // Reset to 0, so the value shown until the reply arrives is 0.
            DevReadBackData.uiProductID = 0;
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Product_ID, 0x00);
        }
        /// <summary>
        /// Clear All psu Data Unit binding
        /// </summary>
        public void ClearAllPsuData()
        {
            // Resets the identification fields to their placeholder texts; readback values and
            // charts are left as they are.
            DevReadBackData.sFWrev = "Not Read";
            DevReadBackData.sProductID = "Not_Read";
            DevReadBackData.sbHW_HWRevision = "Not_Read";
            DevReadBackData.bHW_HWRevision = 0;
            DevReadBackData.FW_First = "0";
            DevReadBackData.FW_Second = "0";
            DevReadBackData.FW_Bootloader = "0";

        }

        public void SetCunterVoltage(Boolean value)
        {

            // Steps by 0.1 V within 10..22 V and wraps: an up step that would pass 22 jumps to 10,
            // and a down step that would go under 10 jumps to 22. For example, 21.95 up gives 10
            // and 10.05 down gives 22. Repeated 0.1 steps build up floating-point error, which
            // GetCunederVoltageConverted rounds away.
            if (value == true)
            {
                if (DevReadBackData.CunderVoltage + 0.1 <= 22)
                {
                    DevReadBackData.CunderVoltage = DevReadBackData.CunderVoltage + 0.1;
                }
                else if (DevReadBackData.CunderVoltage + 0.1 > 22)
                {
                    DevReadBackData.CunderVoltage = 10;

                }
            }
            else if (value == false)
            {
                if (DevReadBackData.CunderVoltage - 0.1 >= 10)
                {
                    DevReadBackData.CunderVoltage = DevReadBackData.CunderVoltage - 0.1;
                }
                else if (DevReadBackData.CunderVoltage - 0.1 < 10)
                {
                    DevReadBackData.CunderVoltage = 22;
                }
            }
        }
        /// <summary>
        /// Stores the received count scaled by 0.1, so 115 becomes 11.5 V, the inverse of
        /// GetCunederVoltageConverted.
        /// </summary>
        public void ReadCunderVoltage(ushort value)//main logic
        {
            if (value <= 22)
            {
                DevReadBackData.CunderVoltage = value * 0.1;
            }

            if (value >= 10)
            {
                DevReadBackData.CunderVoltage = value * 0.1;
            }

        }

        public void SetCLPMLevel(Boolean value)
        {

            // Steps by 1 within 30..60 and wraps: up from 60 gives 30, and down from 30 gives 60.
            // The sums are computed as int, so from 0, as left by ReadSettings_new, a down step
            // gives -1, which is under 30 and wraps to 60, while an up step gives 1.
            if (value == true)
            {
                if (DevReadBackData.CLPMLevel + 1 <= 60)
                {
                    DevReadBackData.CLPMLevel = (ushort)(DevReadBackData.CLPMLevel + 1);
                }
                else if (DevReadBackData.CLPMLevel + 1 > 60)
                {
                    DevReadBackData.CLPMLevel = 30;

                }
            }
            else if (value == false)
            {
                if (DevReadBackData.CLPMLevel - 1 >= 30)
                {
                    DevReadBackData.CLPMLevel = (ushort)(DevReadBackData.CLPMLevel - 1);
                }
                else if (DevReadBackData.CLPMLevel - 1 < 30)
                {
                    DevReadBackData.CLPMLevel = 60;
                }
            }
        }
        /// <summary>
        /// Stores the received level unchanged.
        /// </summary>
        public void ReadCLPMLevel(ushort value)//main logic
        {
            if (value <= 60)
            {
                DevReadBackData.CLPMLevel = value;
            }

            if (value >= 30)
            {
                DevReadBackData.CLPMLevel = value;
            }

        }
        /// <summary>
        /// WriteSettings_new sends this value as two big-endian bytes.
        /// </summary>
        public ushort GetCLPMLevel()
        {
            return DevReadBackData.CLPMLevel;
        }


        public double GetCunederVoltage()
        {
            return DevReadBackData.CunderVoltage;
        }

        public ushort GetCunederVoltageConverted()
        {
            // Converts volts to tenths of a volt. The value is rounded to the nearest count, so a
            // value that ends slightly under a tenth boundary after repeated 0.1 steps keeps its
            // count. For example, 11.4999999 gives 115.
            return (ushort)Math.Round(DevReadBackData.CunderVoltage / 0.1);
        }


        /// <summary>
        /// Sets the address for GUI.
        /// </summary>
        /// <param name="bAddress">The b address.</param>
        public void SetAddressForGUI(byte bAddress)
        {
            // Only changes bDevAddr. Every later request goes to the new address, and
            // ExecuteRxedMessages then accepts replies only from it.
            bDevAddr = bAddress;
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetDeviceInfo()
        {
            // Fixed text; nothing is read from the device.
            string sDevInfo = Environment.NewLine +
"   Input Voltage :                      10 - 32 V DC   " + Environment.NewLine +
"   Output Voltage :                     100 - 240 V AC        " + Environment.NewLine +
"   Operational Temperature:             -15...70°C of ambient ";
            return sDevInfo;
        }

        /// <summary>
        /// parse Control Word
        /// </summary>
        /// <param name="uiControlWordReadBack"></param>
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            // Bit 0 gives the EU/US flag, the bits from 2 up give the output voltage code, bit 15
            // gives the extended CAN flag, and bits 0 and 1 give the CAN speed. For example,
            // 0x001D gives EU/US 1, voltage code 7 (240 V in saVouts), extended CAN 0 and CAN
            // speed 1. The results go to the DevReadBackData reached through the control's device
            // reference.
            uiControlWord = uiControlWordReadBack;
            ucDeviceINV.device.DevReadBackData.EuUsNetwork = (ushort)((uiControlWord >> 0) & 0x1);
            ucDeviceINV.device.DevReadBackData.OutVoltage = (ushort)(uiControlWord >> 2);

            ucDeviceINV.device.DevReadBackData.ExtendedCANMsgEnabled = (ushort)((uiControlWord >> 15) & 0x1);
            ucDeviceINV.device.DevReadBackData.CANBusSpeedSelection = (ushort)((uiControlWord >> 0) & 0x3);

        }

        /// <summary>
        /// create Control Word
        /// </summary>
        /// <param name="bSaveToEeprom"></param>
        public void CreateControlWord(byte bSaveToEeprom)
        {
            // Bit 0 takes the EU/US flag, uiOutVoltage is shifted to bit 2 without masking, and
            // the save flag goes to bit 15. For example, EU/US 1, uiOutVoltage 6 and save 1 give
            // 0x0001 | 0x0018 | 0x8000 = 0x8019. Bit 1 is always 0.
            uiControlWord = (ushort)((uiEuUsNetwork & 0x1));
            uiControlWord |= (ushort)(uiOutVoltage << 2);
            uiControlWord |= (ushort)(((ushort)bSaveToEeprom & 0x1) << 15);

        }


        /// <summary>
        /// write Settings to eeprom
        /// </summary>
        /// <param name="uiEuUs"></param>
        /// <param name="bSaveToEeprom"></param>
        public void WriteSettings(ushort uiEuUs, bool bSaveToEeprom)
        {
            // uiOutVoltage is not set here and keeps its last stored value.
            uiEuUsNetwork = uiEuUs;
            CreateControlWord(Convert.ToByte(bSaveToEeprom));
            // A local array that hides the baConfigData field. The control word goes out
            // big-endian, so 0x8019 is sent as 0x80, 0x19.
            byte[] baConfigData = new byte[2];
            baConfigData[0] = (byte)(uiControlWord >> 8);
            baConfigData[1] = (byte)(uiControlWord);
            SerialCom_INV_08_12_24.TxMsg_WriteChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Control_Word, baConfigData, 0);
        }

        //Parse only UX input voltage
        public void WriteSettings_new(ushort uiEuUs, bool bSaveToEeprom, byte _uiOutVoltageIndex)
        {
            uiEuUsNetwork = uiEuUs;
            // The index selects a saVouts entry, and an index outside 0..7 throws
            // IndexOutOfRangeException before anything is sent. The entry's code, which equals its
            // position, goes into the control word.
            uiOutVoltage = saVouts[_uiOutVoltageIndex].bBinVoutValue;
            CreateControlWord(Convert.ToByte(bSaveToEeprom));
            byte[] baConfigData = new byte[6];
            baConfigData[0] = (byte)(uiControlWord >> 8);
            baConfigData[1] = (byte)(uiControlWord);



            // The payload is three big-endian words: the control word, the under-voltage in tenths
            // of a volt, and the CLPM level. For example, 11.5 V and level 45 give 0x00, 0x73,
            // 0x00, 0x2D after the two control word bytes.
            baConfigData[2] = (byte)((GetCunederVoltageConverted() >> 8) & 0xFF);
            baConfigData[3] = (byte)(GetCunederVoltageConverted() & 0xFF);
            baConfigData[4] = (byte)((GetCLPMLevel() >> 8) & 0xFF);
            baConfigData[5] = (byte)(GetCLPMLevel() & 0xFF);


            SerialCom_INV_08_12_24.TxMsg_WriteChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Control_Word, baConfigData, 0);
        }

        /// <summary>
        /// Read All Settings
        /// </summary>
        public void ReadSettings()
        {
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Control_Word, 0);
        }

        /// <summary>
        /// Read All Settings
        /// </summary>
        public void ReadSettings_new()
        {
            // Both values are zeroed before the request, so they read 0 until the control word
            // reply sets them through ReadCunderVoltage and ReadCLPMLevel.
            DevReadBackData.CLPMLevel = 0;
            DevReadBackData.CunderVoltage = 0;
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)eTxChannelIndexes.eChI_Control_Word, 0);
        }
        /// <summary>
        /// Change status word mode
        /// </summary>
        /// <param name="bBit"></param>
        public void ChangeStatusWordBit(byte bBit)
        {
            #region chech it
            // Packs the bit number as a word index in the high byte and a bit position in the low
            // byte: bit 21 gives 21 / 16 = 1 and 21 % 16 = 5, sent as 0x0105.
            SerialCom_INV_08_12_24.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)((bBit / 16) << 8) + (ushort)(bBit % 16)));
            #endregion
        }
        /// <summary>
        /// Reads the EEPROM.
        /// </summary>
        [Obsolete]
        public void ReadEeprom()
        {
            // Replies are appended through AddEepromData, so the table is emptied first to keep
            // row positions equal to addresses.
            this.EepromData.EepromContent.Clear();//clear to read once again
            for (int uiPageCount = 0; uiPageCount < 8; uiPageCount++)
            {
                // Requests pages at start addresses 0, 32, …, 224 with 16, half the page size, as
                // the length argument. The two sleeps block the calling thread for 240 ms per
                // page, about 1.9 s for all eight.
                SerialCom_INV_08_12_24.TxMsg_ReadEepromData(bDevAddr, (byte)(uiPageCount * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }
        /// <summary>
        /// Writes the EEPROM.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] bEepromArr = new byte[16];
            // An empty table returns false and sends nothing.
            if (this.EepromData.EepromContent.Count > 0)
            {

                Eeprom local = new Eeprom();
                local.EepromContent = this.EepromData.EepromContent;
                // Only whole blocks of 16 rows are sent, so 40 rows give two blocks (32 bytes) and
                // the last 8 rows are skipped. Each block's address is 16 × i, at most 240 for 256
                // rows, which fits the byte cast. Convert.ToByte throws on a row with bad decimal
                // text, and blocks sent before that row stay sent.
                for (int i = 0; i < (local.EepromContent.Count / 16); i++)
                {
                    for (int j = 0; j < bEepromArr.Length; j++)
                    {
                        bEepromArr[j] = Convert.ToByte(local.EepromContent[j + 16 * i].sValDec);
                    }

                    // The flag sent is true whenever bCustomerOnly is set, and otherwise it is the
                    // caller's bDebugCustomerOnly; in effect, bCustomerOnly OR bDebugCustomerOnly.
                    if (this.bCustomerOnly)
                    {
                        SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(bEepromArr.Length / 2), bEepromArr, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(bEepromArr.Length / 2), bEepromArr, bDebugCustomerOnly);
                    }
                    // A 100 ms pause follows each block, so 16 blocks block the calling thread for
                    // 1.6 s.
                    Thread.Sleep(100);
                }
                return true;


            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Clear Eeprom
        /// </summary>
        public void ClearEeprom()
        {
            // Fills 16 blocks of 16 bytes with 0xFF at addresses 0..240, the whole 256-byte space,
            // pausing 80 ms after each block. The customer-only flag comes from bCustomerOnly.
            byte[] bEepromArr = new byte[16];
            for (int j = 0; j < bEepromArr.Length; j++)//asign all 0xff
            {
                bEepromArr[j] = 0xFF;
            }

            for (int i = 0; i < 16; i++)
            {
                SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(bEepromArr.Length / 2), bEepromArr, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
        }
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // Chart numbers are 1-based, so 0 would index -1 and throw. Picking a source restarts
            // the time axis, drops all points including the initial (-1, -1), and resets the axis
            // maximum; uiSeriesLength is kept.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;

        }

        public void UpdateChart()
        {
            double d;
            // Each update advances a series by the read interval in seconds, so 250 ms adds 0.25.
            // After ReadDeviceDataStop the interval is 0, and new points all land at the same x
            // position.
            d = (double)uiReadInterval / 1000;
            GC.Collect();
            // A series is extended only when it is enabled and has a nonnegative source. The
            // newest point is added before the length check, so while uiSeriesLength is still 0,
            // each new point is removed right after it is added.
            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += d;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, (Double)(saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].dVal)));
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)//fix memory issue
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The axis maximum only rises. A sample of 231.4 above the current maximum sets it
                // to (ushort)(232.4) = 232.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += d;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, (Double)(saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].dVal)));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)//fix memory issue
                {
                    saChartSeries[1].series.RemoveAt(0);
                }

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
                }
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += d;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, (Double)(saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].dVal)));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)//fix memory issue
                {
                    saChartSeries[2].series.RemoveAt(0);
                }

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].dVal + 1);
                }


            }
        }

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                // Points to keep are range in seconds × 1000 / interval in ms, plus 10 %, all in
                // integer math. For example, 60 s at 500 ms gives 60000 / 500 = 120, then 120 ×
                // 110 / 100 = 132. With an interval of 0 the old length stays.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000) / uiReadInterval * 110 / 100);
            }
            ushort uiSeriesLength = (ushort)saChartSeries[uiChartIdx - 1].series.Count;

            // Drops the oldest points beyond the new length. The difference is computed as int, so
            // for a series already shorter the loop runs zero times.
            for (int i = 0; i < (uiSeriesLength - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        /// <summary>
        /// Read Calibration constants
        /// </summary>
        public void ReadCalibrationConsts()
        { }

        /// <summary>
        /// Write calibration const.
        /// </summary>
        /// <param name="uiCalibrPointer">The ui calibr pointer.</param>
        /// <param name="uiData">The ui data.</param>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // The read request for the same pointer, sent right after the write, makes the reply
            // update DevReadBackData through UpdateCalibrationData.
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_INV_08_12_24.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);

        }
        /// <summary>
        /// set Default calirbation constant
        /// </summary>
        /// <param name="uiCalibrPointer"></param>
        /// <param name="uiData"></param>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Writes without the read-back request that WriteCalibrationConst sends.
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Write calibration const to eeprom.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        /// <summary>
        /// Enable calibration const to eeprom
        /// </summary>
        /// <returns></returns>
        public bool EnableCalibrationMode()
        {
            // Toggles the flag and tells the device: enabling and disabling send different data to
            // calibration pointer 254, and both then request channel 0x0016. The new state is
            // returned.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)//enable
            {
                SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 254, 0xAA55);
                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, 0x0016, 0);
            }
            else if (bCalibrationModeEnabled == false)//disable
            {
                SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 254, 0);
                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, 0x0016, 0);
            }
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Disable calibration const to eeprom
        /// </summary>
        /// <returns></returns>
        public bool DisableCalibrationMode()
        {
            // Only clears the local flag; unlike EnableCalibrationMode, nothing is sent.
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;

        }
        /// <summary>
        /// ReadAll Calibration Data
        /// </summary>
        public void ReadAllCalibrationData()
        {
            // Sends one request per element of uiaCalibrationConstantsValues, for pointers 0 up to
            // its length minus one. Replies land through UpdateCalibrationData, which keeps only
            // pointers below 17.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_INV_08_12_24.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        /// <summary>
        /// tmr Read data
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer follows bReadEndless on every tick, so the first tick after the flag is
            // cleared stops the timer without reading.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// Read
        /// </summary>
        public void Read(ushort uiVoltage)
        {
            // The loop body runs once: _i starts at 1, and --_i makes it 0. The voltage
            // alternates: an input of 1024 sends 200, and any other input sends 1024, so 500 sends
            // 1024. The message uses bStandByEn and passes true for the flag SetOutputVoltage
            // calls bSaveToEeprom.
            uint _i = 1;
            do
            {
                if (uiVoltage == 1024)
                {
                    uiVoltage = 200;
                }
                else
                {
                    uiVoltage = 1024; //200*5.12
                }
                SerialCom_INV_08_12_24.TxMsg_SetOutputVoltage((byte)bDevAddr, uiVoltage, bStandByEn,
                    bClearErrorsAllConnectedPS, this.bEnable2ndCOM, true);
            }
            while (--_i > 0);
        }



        /// <summary>
        /// add Rxed events.
        /// </summary>
        /// <param name="bEvent">The b event.</param>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // This is a ring buffer of DEV_RX_BUF_SIZE slots of this instance. There is no full
            // check, so the 21st event without a consumer overwrites the oldest slot.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // The caller's array is kept by reference, so it must not be reused for a later
            // message.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            ++bDeviceRxMsgEventsBufHead;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
        }
        public void StopExecuteRxedMessage()
        {
            // Stops both timers, but the CanBeParsedByAddres handler stays subscribed, so replies
            // are still processed.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }


        /// <summary>
        /// Executes the rxed events.
        /// </summary>
        public void ExecuteRxedMessages(Protocol.RxMessage message)
        {



            Protocol.RxMessage rxMessage = message;
            // Messages from any other sender are ignored, including replies from an address used
            // before SetAddressForGUI changed bDevAddr.
            if (message.bSenderAddress == bDevAddr)
            {
                byte bChannelCode = 0;
                byte bChannelId = 0;
                ushort uiData = 0;
                double dData = 0;
                // Byte 6 holds the channel code. Codes under 0xE6 carry channel values; all other
                // codes go to the EEPROM, calibration, debug word and bootloader branch.
                if (rxMessage.baRxMessageData[6] < 0xE6) //no bit of address(not FF broadcast --commsnd)
                {
                    bChannelCode = rxMessage.baRxMessageData[6];
                    // Searches the first 25 entries of saChannels. The first match is handled and
                    // the method returns, and a code with no match does nothing.
                    for (int i = 0; i < 25; i++)
                    {

                        if (bChannelCode == Protocol_INV_08_12_24.saChannels[i].bChannel_code)
                        {
                            bChannelId = Protocol_INV_08_12_24.saChannels[i].bChannel_id;
                            switch (bChannelId)
                            {
                                case (byte)eRxChannelIndexes.eChI_VinL2_ReadBackVal:

                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType);
                                    // Raw counts are divided by the channel's uiUnit, so raw 2400
                                    // with a unit of 10 gives 240. The result is stored as a
                                    // number for charts and the log file line, as text for the
                                    // display, and, with logging on, as text in saFileLogValues.
                                    dData = (double)uiData / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_VinL2_ReadBackVal].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVin].dVal = dData;
                                    DevReadBackData.uiVin = dData.ToString();

                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vin].sVal = dData.ToString();
                                    }

                                    break;
                                case (byte)eRxChannelIndexes.eChI_Vout_ReadBackVal:

                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType1);
                                    dData = (double)uiData / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Vout_ReadBackVal].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].dVal = dData;
                                    DevReadBackData.uiVout = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vout].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Iout_ReadBackVal:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType2);
                                    dData = (double)uiData / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Iout_ReadBackVal].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].dVal = dData;
                                    DevReadBackData.uiIout = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Iout].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Vmtr_ReadBackVal:

                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType3);
                                    dData = (double)uiData / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Vmtr_ReadBackVal].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVmtr].dVal = dData;
                                    DevReadBackData.uiVmtr = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vmtr].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Tamb:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType4);
                                    // The raw word is reinterpreted as signed, so temperatures
                                    // below zero come out negative: 0xFFF6 is -10, which with a
                                    // unit of 10 gives -1.0.
                                    dData = (double)((short)uiData) / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Tamb].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].dVal = dData;
                                    DevReadBackData.uiTamb = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Tamb].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Ths:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType5);
                                    dData = (double)((short)uiData) / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Ths].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eThs].dVal = dData;
                                    DevReadBackData.uiThs = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Ths].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Tint:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType6);
                                    dData = (double)((short)uiData) / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Tint].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTint].dVal = dData;
                                    DevReadBackData.uiTint = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Tint].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Tmtr:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType7);
                                    dData = (double)((short)uiData) / (double)Protocol_INV_08_12_24.saChannels[(int)eRxChannelIndexes.eChI_Tamb].uiUnit;

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTmtr].dVal = dData;
                                    DevReadBackData.uiTmtr = dData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Tmtr].sVal = dData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Vjstc1:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType8);

                                    // Stored as raw counts without unit scaling.
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc1].dVal = uiData;
                                    DevReadBackData.uiVjstc1 = uiData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vjstc1].sVal = uiData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Vjstc2:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType9);

                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc2].dVal = uiData;
                                    DevReadBackData.uiVjstc2 = uiData.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vjstc2].sVal = uiData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eCHI_Control_Word:

                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType10);
                                    DevReadBackData.uiControlWord = uiData;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_ControlWord].sVal = uiData.ToString();
                                    }

                                    // ParseControlWord splits the word into the EU/US, output
                                    // voltage and CAN fields of DevReadBackData.
                                    ParseControlWord(uiData);

                                    uiData = (ushort)(rxMessage.baRxMessageData[11] + (byte)(rxMessage.baRxMessageData[12] << 8));// 11 is cnterr , 12 cnterr, 13clpm , 14clpm  
                                    ReadCunderVoltage(uiData);

                                    uiData = (ushort)(rxMessage.baRxMessageData[13] + (byte)(rxMessage.baRxMessageData[14] << 8));// 11 is cnterr , 12 cnterr, 13clpm , 14clpm  
                                    ReadCLPMLevel(uiData);

                                    break;
                                case (byte)eRxChannelIndexes.eChI_ShutDown_Word:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType11);
                                    DevReadBackData.uiShutdownWord = uiData;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_ShutdownWord].sVal = uiData.ToString();
                                    }

                                    break;
                                case (byte)eRxChannelIndexes.eChI_FW_Rev:

                                    uiData = (ushort)((rxMessage.baRxMessageData[6] & 0xFF) + (rxMessage.baRxMessageData[7] << 8));

                                    // The revision text is split on '-', so "1-2-3" sets the
                                    // first, second and bootloader parts to "1", "2" and "3". With
                                    // fewer parts, the IndexOutOfRangeException is swallowed, so
                                    // "1-2" updates the first two parts and leaves the bootloader
                                    // part as it was.
                                    DevReadBackData.sFWrev = SerialCom_INV_08_12_24.RxMsg_SendFwValue(rxMessage.baRxMessageData, out byte bDataType21);
                                    try
                                    {
                                        string[] buf = DevReadBackData.sFWrev.Split('-');
                                        DevReadBackData.FW_First = buf[0];
                                        DevReadBackData.FW_Second = buf[1];
                                        DevReadBackData.FW_Bootloader = buf[2];
                                    }
                                    catch
                                    {

                                    }
                                    if (Bootloader != null)
                                    {
                                        // The bootloader receives the revision only while it is
                                        // waiting for a reply.
                                        if (Bootloader.eReplyStatus == Bootloader_INV_08_12_24.eBldMsgStatus.eWaitForReply)
                                        {
                                            Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev);
                                        }

                                    }


                                    break;
                                case (byte)eRxChannelIndexes.eChI_Fan1RPM:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType13);
                                    // The received count is halved with integer division, so 3001
                                    // gives 1500.
                                    uiData = (ushort)(uiData / 2);
                                    DevReadBackData.uiFanSpeedRpm1 = uiData.ToString();
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm1].dVal = uiData;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_FanSpeed1].sVal = uiData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Fan2RPM:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType14);
                                    uiData = (ushort)(uiData / 2);
                                    DevReadBackData.uiFanSpeedRpm2 = uiData.ToString();
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm2].dVal = uiData;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_FanSpeed2].sVal = uiData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Error_Indicator:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType15);
                                    DevReadBackData.uiErrorIndicator1 = uiData;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_ErrorIndicator1].sVal = uiData.ToString();
                                    }
                                    break;
                                case (byte)eRxChannelIndexes.eChI_Product_ID:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType16);
                                    DevReadBackData.uiProductID = uiData;

                                    DevReadBackData.sProductID = DevReadBackData.uiProductID.ToString();
                                    try
                                    {
                                        // The flag marks that the product ID reply has arrived. A
                                        // null Bootloader throws here, and the catch absorbs it.
                                        Bootloader.bProdFlagRead = true;
                                    }
                                    catch
                                    {

                                    }


                                    break;
                                case (byte)eRxChannelIndexes.eChI_HW_ID:
                                    uiData = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rxMessage.baRxMessageData, out byte bDataType17);
                                    // The high byte is the FW revision and the low byte is the HW
                                    // revision, so 0x0312 gives 3 and 18.
                                    DevReadBackData.bHW_FWRevision = (byte)(uiData >> 8);//top byte


                                    DevReadBackData.bHW_HWRevision = (byte)(uiData & 0xFF);//low byte
                                    DevReadBackData.sbHW_HWRevision = DevReadBackData.bHW_HWRevision.ToString();

                                    Bootloader.bHWRevFlagRead = true;

                                    break;


                            }
                            try
                            {
                                // Runs after every matched channel. Once both the product ID and
                                // HW ID replies have arrived, in either order, FirmwareTestSec
                                // checks them and clears both flags, so each new pair of replies
                                // triggers one more check. The catch absorbs a null Bootloader.
                                if (Bootloader.bHWRevFlagRead && Bootloader.bProdFlagRead)
                                {

                                    FirmwareTestSec();

                                }
                            }
                            catch
                            {

                            }
                            return;
                        }
                    }
                }
                else//data from eeprom
                {
                    // In this branch the search stops at the first match and the switch runs after
                    // the loop, so a code that is not found leaves bChannelId at 0.
                    bChannelCode = rxMessage.baRxMessageData[6];
                    for (int i = 0; i < 25; i++)
                    {

                        if (bChannelCode == Protocol_INV_08_12_24.saChannels[i].bChannel_code)
                        {
                            bChannelId = Protocol_INV_08_12_24.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bChannelId)
                    {
                        case (byte)eRxChannelIndexes.eChI_Customer_Data:
                            // Customer and engineer replies both go into the same table, at the
                            // address each reply carries.
                            AddEepromData(SerialCom_INV_08_12_24.RxMsg_ReadEepromData(rxMessage.baRxMessageData, out byte bDataType22, out ushort uiEepromReadAddress), uiEepromReadAddress);
                            break;
                        case (byte)eRxChannelIndexes.eChI_Engineer_Data:
                            AddEepromData(SerialCom_INV_08_12_24.RxMsg_ReadEepromData(rxMessage.baRxMessageData, out byte bDataType23, out ushort uiEepromReadAddress1), uiEepromReadAddress1);

                            break;

                        case (byte)eRxChannelIndexes.eChI_Calibration_constants_read:
                            // The reply carries both the value and the calibration pointer it
                            // belongs to.
                            uiData = SerialCom_INV_08_12_24.RxMsg_ReadCalibrationData(rxMessage.baRxMessageData, out byte bDataType24, out byte bAddress);
                            UpdateCalibrationData(uiData, bAddress);
                            break;
                        case (byte)eRxChannelIndexes.eCHI_Debug_Status_Word:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_INV_08_12_24.RxMsg_ReadDebugStatusWordValue(rxMessage.baRxMessageData, out byte bDataType25);
                            break;
                        case (byte)eRxChannelIndexes.eChI_BootloaderReply:
                            if (Bootloader != null)
                            {
                                // Bootloader replies are ignored while broadcasting is enabled.
                                if (!bBroadCastEnabled)
                                {
                                    Bootloader.ReceivedBldReply(rxMessage.baRxMessageData);
                                }

                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Checks the loaded .hex against the device with dialogs. A product ID mismatch shows a
        /// message, logs it and ends the check. A matching ID with a different HW revision asks the
        /// user: No disables the upload button and Yes enables it. When both match, the button is
        /// left as it is. Both flags are cleared on every path, so the next check needs fresh
        /// replies.
        /// </summary>
        public void FirmwareTest()
        {


            if (Bootloader.iFWProductID != DevReadBackData.uiProductID)
            {

                MessageBox.Show("Product ID does not fit");

                ucDeviceINV.tbTabUploadStatusLog.AppendText(Environment.NewLine + "Firmware .hex Product ID does not match with Power Supply Product ID" +
                    Environment.NewLine + " Firmware cant be written");
                Bootloader.bHWRevFlagRead = false;
                Bootloader.bProdFlagRead = false;

            }
            else
            {
                if (Bootloader.iFWHWRevFW != DevReadBackData.bHW_HWRevision)
                {
                    MessageBoxResult mbe = MessageBox.Show("Difference between Unit Hardware Revision and .hex File has been found." + Environment.NewLine + "Would you like continue ? ", "Hardware Revision Difference Found", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    ucDeviceINV.tbTabUploadStatusLog.AppendText(Environment.NewLine + "Firmware .hex Hardware Revision does not match with Power Supply Hardware Revision");

                    if (mbe == MessageBoxResult.No)
                    {
                        ucDeviceINV.btnTabUploadUpload.IsEnabled = false;
                    }
                    else
                    {
                        ucDeviceINV.btnTabUploadUpload.IsEnabled = true;
                        ucDeviceINV.tbTabUploadStatusLog.AppendText(Environment.NewLine + " You allowed fimrware Upload ");
                    }
                }
            }
            Bootloader.bProdFlagRead = false;
            Bootloader.bHWRevFlagRead = false;
        }
        /// <summary>
        /// Called from ExecuteRxedMessages once both identification replies are in. It only logs a
        /// product ID mismatch, shows no dialog and leaves the upload button as it is. It clears
        /// both flags, so the next pair of replies runs it again.
        /// </summary>
        public void FirmwareTestSec()
        {

            if (Bootloader.iFWProductID != DevReadBackData.uiProductID)
            {
                ucDeviceINV.tbTabUploadStatusLog.AppendText(Environment.NewLine + "Firmware .hex Product ID does not match with Power Supply Product ID" +
                    Environment.NewLine + " Firmware cant be written");

            }
            else
            {
                ushort HW_RevFW = Bootloader.iFWHWRevFW;//hex fimrwanr HW
                byte HW_RevPSU = DevReadBackData.bHW_HWRevision;//psu  BCD format



            }
            Bootloader.bProdFlagRead = false;
            Bootloader.bHWRevFlagRead = false;
        }

        public override void DoEvents()
        {
            ucDeviceINV.DoEvents();

        }

        /// <summary>
        /// Debug mode to stop communication finish read 
        /// </summary>
        public override void StopCommunication()
        {
            // With endless reading active, reading is stopped first, which also closes the log,
            // and the control's readback UI is restored before the link goes down.
            if (bReadEndless)//update debug page 
            {
                ReadDeviceDataStop();
                ucDeviceINV.ReadBackEnable();
            }
            SerialCom.EnableSerialCom(false);
        }


        /// <summary>
        /// closes this instance.
        /// </summary>
        public override void Close()
        {
            // The link is disabled first, and any exception from closing the log is swallowed. The
            // timers keep running until StopExecuteRxedMessage is called.
            SerialCom.EnableSerialCom(false);
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }

        }

        /// <summary>
        /// Communication start
        /// </summary>
        public override void EnableCommunication()
        {
            // Enables the link only when it is off, so a second call does not enable it again.
            if (!SerialCom.bSerialComEnabled)
            {
                SerialCom.EnableSerialCom(true);
            }
            base.EnableCommunication(); // must be at the end
            MainWindowBindingData.IsConnected = true;
            MainWindowBindingData.BtnConnectText = "Disconnect";
            // Invoke has no null check, so CallChangeAddress must have a handler.
            CallChangeAddress.Invoke(bDevAddr, ID);
        }

        /// <summary>
        /// Updates the read interval.
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort ui = 0;
            // Selections are cleared before the items, so neither combo box points at a removed
            // item.
            ucDeviceINV.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceINV.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceINV.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceINV.cbTabDebugReadInterval.Items.Clear();
            ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[ui++]);
            ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[ui++]);
            // The faster the port, the shorter the intervals offered from index 2 on: above 200000
            // baud all of them, above 100000 only 500 ms or longer, above 1000 only 2000 ms or
            // longer, and at 1000 baud or less none. Entries from index 2 on are numeric, so
            // Convert.ToUInt16 never sees "once".
            if (COMport.BaudRate > 200000)
            {
                for (int i = ui; i < sReadIntervals.Length; i++)
                {
                    ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = ui; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = ui; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Only the monitor combo box gets a selection; the debug one stays at -1.
            ucDeviceINV.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }

        /// <summary>
        /// Read interval ms/10 value setter.
        /// </summary>
        /// <value>The read interval.</value>
        public ushort uiReadInterval
        {
            get
            {
                return _uiReadInterval;
            }
            set
            {
                _uiReadInterval = value;
                // The setter splits milliseconds into whole seconds and the remainder, so 2500
                // gives 2 s 500 ms and 0 gives a zero interval.
                tmrRead.Interval = new TimeSpan(0, 0, 0, (_uiReadInterval / 1000), (_uiReadInterval % 1000));
            }
        }

        /// <summary>
        /// Enable endless reading
        /// </summary>
        /// <value>The read endless.</value>
        public bool bReadEndless
        {
            get
            {
                return _bReadEndless;
            }
            set { _bReadEndless = value; }
        }

        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

        /// <summary>
        /// enable stand by
        /// </summary>
        /// <value>The b stand by en.</value>
        public bool bStandByEn
        {
            get
            {
                return _bStandByEn;
            }
            set { _bStandByEn = value; }
        }

        /// <summary>
        /// enable Inhibit
        /// </summary>
        /// <value>The b inhibit.</value>
        public bool bInhibitEn
        {
            get
            {
                return _bInhibitEn;
            }
            set { _bInhibitEn = value; }
        }
        /// <summary>
        /// enable 2 phase
        /// </summary>
        /// <value>The b stand by en.</value>
        public bool b2PhaseEn
        {
            get
            {
                return _b2PhaseEn;
            }
            set { _b2PhaseEn = value; }
        }

        /// <summary>
        /// send 2 phase en over COM
        /// </summary>
        /// <value>The b stand by en.</value>
        public bool b2PhaseEnRequest
        {
            get
            {
                return _b2PhaseEnRequest;
            }
            set { _b2PhaseEnRequest = value; }
        }



        /// <summary>
        /// Over Voltage Prot Enable
        /// </summary>
        /// <value><c>true</c> if [b ovP en]; otherwise, <c>false</c>.</value>
        public bool bOVPEn
        {
            get
            {
                return _bOVPEn;
            }
            set { _bOVPEn = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [b disable fan].
        /// </summary>
        /// <value><c>true</c> if [b disable fan]; otherwise, <c>false</c>.</value>
        public bool bDisableFan
        {
            get
            {
                return _bDisableFan;
            }
            set { _bDisableFan = value; }
        }


        /// <summary>
        /// Allway Output Enable
        /// </summary>
        /// <value><c>true</c> if [b output en all connected ps]; otherwise, <c>false</c>.</value>
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }

        /// <summary>
        /// Clear errors for all connected priducts Enable
        /// </summary>
        /// <value><c>true</c> if [b clear errors all connected ps]; otherwise, <c>false</c>.</value>
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether [enable log to file].
        /// </summary>
        /// <value><c>true</c> if [enable log to file]; otherwise, <c>false</c>.</value>
        public bool bEnableLogToFile
        {
            // Wraps the public field _bEnableLogToFile, which other code can also set directly.
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }



        /// <summary>
        /// Gets or sets a value indicating whether [b customer only].
        /// </summary>
        /// <value><c>true</c> if [b customer only]; otherwise, <c>false</c>.</value>
        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether [b broad cast enabled].
        /// </summary>
        /// <value><c>true</c> if [b broad cast enabled]; otherwise, <c>false</c>.</value>
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }

        /// <summary>
        /// Gets the get read intervals.
        /// </summary>
        /// <value>The get read intervals.</value>
        public string[] GetReadIntervals { get { return sReadIntervals; } }
        /// <summary>
        /// Gets the get chart read values.
        /// </summary>
        /// <value>The get chart read values.</value>
        public string[] GetChartReadValues { get { return sChartReadValues; } }
        /// <summary>
        /// Extended CAN Message Enabled
        /// </summary>
        public ushort uiExtendedCANMsgEnabled;
        /// <summary>
        /// CAN Bus speed selection
        /// </summary>
        public ushort uiCANBusSpeedSelection;
        /// <summary>
        /// Us or Eu Network flag
        /// </summary>
        public ushort uiEuUsNetwork;
        /// <summary>
        /// Output Voltage setting
        /// </summary>
        public ushort uiOutVoltage;//090225 to 240v


        /// <summary>
        /// Pairs a nominal output voltage with the code that CreateControlWord places at bit 2 of
        /// the control word.
        /// </summary>
        public struct Vouts
        {
            public ushort uiNominalVoltage;
            public byte bBinVoutValue;
            public Vouts(ushort _uiNominalVoltage, byte _bBinVoutValue)
            {
                this.uiNominalVoltage = _uiNominalVoltage;
                this.bBinVoutValue = _bBinVoutValue;
            }
        }

        /// <summary>
        /// WriteSettings_new picks an entry by position, and each code equals its position, so
        /// index 6 sends code 6 for 230 V.
        /// </summary>
        public Vouts[] saVouts = new Vouts[]
        {
            //-10,70_old&. Function Check    Regulation   21-feb  Voltage verification  17-jan Line Regulation    Load Regulation    ripple Noise   
            new Vouts(100, 0),//32.01,    100.66        100.92          100.91                 100.66            101.19            100.91            100.8
            new Vouts(110, 1),//35.64,    110.95        111.20          111.20                 110.96            111.52            111.18            111.11
            new Vouts(115, 2),//37.417,   116.28        116.54          116.53                 116.28            116.85            116.54            116.48
            new Vouts(120, 3),//41.307     119.98        120.26          120.26                 120.00             120.63            120.27           120.21
            new Vouts(200, 4),//100.66     200.16        200.44          200.44                 200.16            200.72            200.46            200.45
            new Vouts(220, 5),//113.29     220.90        221.20          220.08                 220.90            221.53            221.21            221.19
            new Vouts(230, 6),//118.16     230.79        231.06          231.05                 230.78            231.41            231.13            231.05
            new Vouts(240, 7),//122.51     239.90        240.19          240.15                 239.97            240.60            240.25            240.24
        };

    }
}
