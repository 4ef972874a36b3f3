/*
 * Drives one device over the serial protocol in SerialCom_MELVIVEX and mirrors its state into a
 * WPF control, a CSV log and three chart series. Commands go out right away through static TxMsg_*
 * calls. Replies come back as events that AddRxedEvent puts into a per-instance ring buffer. A 10
 * ms DispatcherTimer drains that buffer one event per tick in ExecuteRxedMessages, which decodes
 * each event by channel code and updates saMonitorReadBackValues, DevReadBackData, the log line
 * and the control. A second timer, tmrRead, repeats ReadAllData while bReadEndless is set.
 * ReadAllData charts and logs the values already collected before it sends new requests, so each
 * point reflects replies to the previous round.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Diagnostics;
using Microsoft.Win32;
using JalraRen;

namespace JalraRen.MELVIVEX
{
    /// <summary>
    /// Fields such as bDevAddr, sDevName, ucDevice and bLastSelectedTab are not declared in this
    /// class, yet its constructors and overrides assign and read them, so the base class holds that
    /// state.
    /// </summary>
    public class Device_MELVIVEX : Device_Template
    {
        /// <summary>
        /// The transmit buffer is static and shared by every Device_MELVIVEX instance, while the
        /// receive event buffer and its head and tail indices below belong to each instance.
        /// </summary>
        public static Protocol_MELVIVEX.RxMessage[] saTxMessageBuf = new Protocol_MELVIVEX.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// AddRxedEvent refuses an event when head + 1 would equal tail, so at most 19 of these 20
        /// slots ever hold unprocessed events.
        /// </summary>
        public Device_MELVIVEX.sRxMsgEvent[] saDeviceRxMsgEventsBuf = new Device_MELVIVEX.sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// SetOutputVoltage passes GUI_FOR_CUSTOMER as the third argument of
        /// TxMsg_SetOutputVoltage, while Read passes bStandByEn in that same position.
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Both ring indices wrap at this value and are bytes, so the size must stay within 255.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        /// <summary>
        /// Every SetPwmDuty call sends this flag along with the duty, so changing the duty never
        /// switches the output. Only EnableOutput flips it.
        /// </summary>
        private bool bOutputEnabled = false;
        private bool bReverseDirection = false;
        private byte bPwmDuty = 0;

        /// <summary>
        /// ImportEepromTable rejects any file with more rows than this length.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32; 
        /// <summary>
        /// Sent as the last argument of the EEPROM read, write and clear requests. In WriteEeprom,
        /// a true value here overrides the caller's flag.
        /// </summary>
        private bool _bCustomerOnly = false;
        /// <summary>
        /// EnableLog replaces this object when enabling and sets it to null when disabling. Every
        /// other use in this class is guarded by bEnableLogToFile.
        /// </summary>
        public LogFile_MELVIVEX LogToFile = new LogFile_MELVIVEX();
        public EepromFile_MELVIVEX EepromFile = new EepromFile_MELVIVEX();
        /// <summary>
        /// Stays null unless assigned from outside. ExecuteRxedMessages forwards firmware-revision
        /// and bootloader-write replies only when it is set.
        /// </summary>
        public Bootloader_MELVIVEX Bootloader;
        public Thread RxMsgExecuteThread;

        #region Properties
        private bool _bReadEndless = false;
        /// <summary>
        /// While true, tmrRead_Tick keeps tmrRead enabled and calls ReadAllData on each tick.
        /// Clearing it stops the repeat at the next tick, with no further read.
        /// </summary>
        public bool bReadEndless { get { return _bReadEndless; } set { _bReadEndless = value; } }

        private bool _bLockThread = true;
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

        private ushort _uiReadInterval = 0;
        /// <summary>
        /// Read interval in milliseconds. A value of 0 makes ReadDeviceData do a single read, makes
        /// UpdateChart stop advancing time, and makes SetSeriesLength keep the old length.
        /// </summary>
        public ushort uiReadInterval
        {
            get
            {
                return _uiReadInterval;
            }
            set
            {
                _uiReadInterval = value;
                // The milliseconds are split into whole seconds and a remainder for the TimeSpan.
                // For example, 2500 gives 2 s plus 500 ms, and 250 gives 0 s plus 250 ms.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }

        private bool _bStandByEn = false;
        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }

        private bool _bInhibitEn = false;
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }

        private bool _b2PhaseEn = false;
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }

        private bool _b2PhaseEnRequest = false;
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }

        private bool _bOutputEnAllConnectedPS = true;
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }

        private bool _bClearErrorsAllConnectedPS = false;
        /// <summary>
        /// SetOutputVoltage and Read both forward this flag to TxMsg_SetOutputVoltage.
        /// </summary>
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }

        private bool _bOVPEn = false;
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }

        private bool _bDisableFan = false;
        /// <summary>
        /// Only DisableFan reads this flag, and it just returns the value without sending anything.
        /// </summary>
        public bool bDisableFan { get { return _bDisableFan; } set { _bDisableFan = value; } }

        /// <summary>
        /// Must be false whenever LogToFile is null. Every log access except the one in EnableLog
        /// checks this flag first.
        /// </summary>
        public bool _bEnableLogToFile = false;
        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }

        private bool _bBroadCastEnabled = false;
        /// <summary>
        /// When true, ExecuteRxedMessages drops bootloader-write replies instead of handing them to
        /// Bootloader.
        /// </summary>
        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }

        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        /// <summary>
        /// Consumer index, advanced only by ExecuteRxedMessages. The producer index below is
        /// advanced only by AddRxedEvent. The ring is empty when the two are equal.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        #region Combo Items
        /// <summary>
        /// UpdateReadInterval always adds entry 0 and passes every later entry to Convert.ToUInt16,
        /// so every entry after the first must be numeric text in milliseconds.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }

        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23"  };
        public string[] GetChartReadValues { get { return sChartReadValues; } }
        public string[] sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB (Service Only)" };
        /// <summary>
        /// ParseControlWord selects from this list using bits 0 to 1 of the control word, and
        /// WriteSettings writes the chosen index back into those bits.
        /// </summary>
        public string[] sCommunicationCANSpeed = new string[] { "125", "250", "500" };
        public string[] sTempSensorList = new string[] { "NC", "PT1000", "KTY83/122", "KTY84/130", "KTY84/150", "NA", "NA", "Not Present" };
      
       public string[] sExtendedMessagesModeList = new string[] { "Disabled", "Enabled" };
        /// <summary>
        /// The steps of 50 match WriteConfig, which divides by 50, and ParseConfigData, which
        /// multiplies by 50. "No Change" fails to parse as a number, so WriteConfig sends 0xFF for
        /// it.
        /// </summary>
        public string[] sConfTimeoutAlarm = new string[] { "No Change", "50", "100", "150", "200", "250", "300", "350", "400", "450", "500","550", "600", "650", "700", "750", "800", "850", "900", "950", "1000" };
        public string[] sConfAccelerationTime = new string[] { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        public string[] sConfDecelerationTime = new string[] { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        public string[] sConfStopInversionTime = new string[] { "No Change", "0,1", "0,2", "0,3", "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0" };
        /// <summary>
        /// WriteConfig sends the position of the matched entry, so this order is the encoding of
        /// config byte 4. The last entry, "No Change", is sent as 0xFF.
        /// </summary>
        public string[] sConfTempSensor = new string[] { "Not present", "N.C.", "KTY83", "KTY84", "PT1000", "No Change"};
        /// <summary>
        /// WriteConfig puts the position of the matched entry in the upper nibble of config byte 7.
        /// The last entry, "No Change", becomes nibble 0xF.
        /// </summary>
        public string[] sConfPwmLineFreq = new string[] {"200", "250", "300", "350", "400", "480", "No Change"};

        /// <summary>
        /// Positions in these three lists become config2 bytes 0 to 2 in WriteConfig2. Each list's
        /// last entry, "No Change", is sent as 0xFF.
        /// </summary>
        public string[] sConf2EnableStatorMissingError = new string[] { "Disabled", "Enabled", "No Change" };
        public string[] sConf2LogicVoltageSourceSelection = new string[] { "Mainpower busbar", "External Aux V+", "No Change" };
        public string[] sConf2JoystickEnableInputBehaviour = new string[] { "Push button", "N.O. dry contact", "No Change"};

      
        public const bool SAVE_VOUT_TO_EEPROM = true;
        /// <summary>
        /// Passing SAVE_VOUT_TO_EEPROM asks the device to save to EEPROM; NOT_SAVE_VOUT_TO_EEPROM does not.
        /// </summary>
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        /// <summary>
        /// ParseConfigData and ParseConfigData2 both replace this with the array they receive, so
        /// it holds whichever config reply was decoded last.
        /// </summary>
        public byte[] baConfigData = new byte[8];

       
        #endregion
        #endregion

        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher thread of the thread that created this
        /// object. That is why the tick handlers can write to the UI control's combo boxes and text
        /// boxes directly.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Forwarded to TxMsg_SetOutputVoltage by both SetOutputVoltage and Read.
        /// </summary>
        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Flipped by EnableCalibrationMode and cleared by DisableCalibrationMode. It tracks the
        /// last mode requested, not a mode the device has confirmed.
        /// </summary>
        public bool bCalibrationModeEnabled = false;
        
        //**** Device broadcast messages ****/
        public enum eRxMsgEvents
        {
        
            /// <summary>
            /// The values follow declaration order from 0, so eEvtRxMsgEventCount equals 7, the
            /// number of entries before it.
            /// </summary>
            eEvtGetVout,                      // Received message 1 - Receive Vout voltage
            eEvtSendChannelVal,               // Received message 2 - Display channel value from receive buffer
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount               // Number of implemented Event reactions
        }


        /// <summary>
        /// These three hold the decoded control-word fields. ParseControlWord fills them from bits
        /// 8 to 9, bit 15 and bits 0 to 1, and CreateControlWord packs them back the same way.
        /// </summary>
        public ushort uiInputInterfaceSelection = 0;
        public ushort uiExtendedCANMsgEnabled = 0;
        public ushort uiCANBusSpeedSelection = 0;
        private ushort uiControlWord = 0;

        /// <summary>
        /// Three series for the three charts, each starting empty, disabled and at time 0.
        /// DeviceInitialize then adds a (-1, -1) placeholder point to each.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3] { new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false), new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false), new ChartSeries(new ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0, 0, false) };
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();


        /// <summary>
        /// The order of these twelve entries must match eReadbackValueIdx, because
        /// ExecuteRxedMessages, UpdateChart and LogDataToFile all index this array by those values.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[12] { new MonitorReadBackValue("Vout", 0, 0, false), new MonitorReadBackValue("Iout", 0, 0, false), new MonitorReadBackValue("Vin", 0, 0, false), new MonitorReadBackValue("Vmtr", 0, 0, false), new MonitorReadBackValue("Tamb", 0, 0, false), new MonitorReadBackValue("Ths", 0, 0, false), new MonitorReadBackValue("Tmtr", 0, 0, false), new MonitorReadBackValue("Tint", 0, 0, false), new MonitorReadBackValue("Vjstc1", 0, 0, false), new MonitorReadBackValue("Vjstc2", 0, 0, false), new MonitorReadBackValue("FanSpeed1", 0, 0, false), new MonitorReadBackValue("FanSpeed2", 0, 0, false) };

       
        #region Data structs and enums
        /// <summary>
        /// Indexes saMonitorReadBackValues. The same numbers serve as iSeriesSourceValIdx when a
        /// chart series picks its source.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVout = 0,
            eIout = 1,
            eVin = 2,
            eVmtr = 3,
            eTamb = 4,
            eThs = 5,
            eTmtr = 6,
            eTint = 7,
            eVjstc1 = 8,
            eVjstc2 = 9,
            eFanRpm1 = 10,
            eFanRpm2 = 11
        }

        /// <summary>
        /// baData stores the caller's array reference without copying it. ExecuteRxedMessages reads
        /// the channel code from baData[6] and, for firmware replies, also reads baData[7].
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// This is a struct, so code must change its fields through saChartSeries[i] in place,
        /// because a copy in a local would change only the copy. The series collection is a
        /// reference, so Add and Clear on it reach the chart.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Despite the ui prefix, this is a double holding elapsed seconds. UpdateChart adds
            /// uiReadInterval/1000 to it on each tick.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Chart axis maximum: the largest value plotted so far, truncated and increased by 1.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point cap for the series, set by SetSeriesLength. It is 0 until that method runs,
            /// and while it is 0 UpdateChart removes every point as soon as it adds it.
            /// </summary>
            public ushort uiSeriesLength;

            /// <summary>
            /// The time base comes in as a ushort and is stored as the double above. uiMaxValue and
            /// uiSeriesLength always start at 0.
            /// </summary>
            public ChartSeries(ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// dVal holds the latest scaled reading, written by ExecuteRxedMessages and read by
        /// UpdateChart and LogDataToFile.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public String sValName;
            public double dVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(String _sValName, double _dVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                dVal = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        #endregion
        /// <summary>
        /// DeviceInitialize runs before ucDevice is assigned, so it must not touch ucDeviceBPEU.
        /// When ucDev is null, a default control is created.
        /// </summary>
        public Device_MELVIVEX(ucDevice_MELVIVEX ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_MELVIVEX();
            ucDeviceBPEU = (ucDevice_MELVIVEX)ucDevice;
        }

        /// <summary>
        /// The control cast to its concrete type, so that methods can reach its named combo boxes,
        /// text boxes and chart methods.
        /// </summary>
        private ucDevice_MELVIVEX ucDeviceBPEU;

        /// <summary>
        /// Unlike the other constructor, this one also sets sDevName and builds the control itself,
        /// passing this device to it.
        /// </summary>
        public Device_MELVIVEX(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            ucDevice = new ucDevice_MELVIVEX(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceBPEU = (ucDevice_MELVIVEX)ucDevice;
        }
       

        /// <summary>
        /// Wires both timers and sets defaults. tmrRead ends up stopped until ReadDeviceData
        /// enables it, while tmrExecuteRxedData polls the receive ring every 10 ms from this point
        /// on.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            // Setting IsEnabled to false stops the timer that Start just began, so read ticks
            // don't fire until ReadDeviceData sets IsEnabled to true.
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread that created this object and not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Assigning through the property also rewrites tmrRead.Interval to 1 s and gives
            // UpdateChart a step of 1.0 s.
            uiReadInterval = 1000;

            // Clears the accumulated seconds and seeds each series with a (-1, -1) point, so every
            // chart starts with one point. SetChartSeriesSource later clears that point.
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
        }

        /// <summary>
        /// Switches the control's tab first, then records the index in bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceBPEU.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        /// <summary>
        /// Asks the control for its current tab instead of returning bLastSelectedTab, which can
        /// differ if the user changed tabs in the UI.
        /// </summary>
        public override byte GetSelectedTab()
        {
            return ucDeviceBPEU.GetSelectedTab();
        }

        /// <summary>
        /// Set PWM duty
        /// </summary>
        /// <param name="uiDuty"></param>
        /// <param name="bReverseDir"></param>
        /// <returns></returns>
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                SerialCom_MELVIVEX.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Send "enable/disable output" command with last selected PWM duty
        /// </summary>
        /// <param name="uiDuty"></param>
        /// <param name="bReverseDir"></param>
        /// <param name="bOutputEn"></param>
        /// <returns></returns>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                bOutputEnabled = !bOutputEnabled;
                bOutputEn = bOutputEnabled;
                SerialCom_MELVIVEX.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            else
            {
                bOutputEn = bOutputEnabled;
                return false;
            }
        }

        /// <summary>
        /// Returns true once the request is queued. No reply is checked.
        /// </summary>
        public bool setDebugWord(byte bDebugWord)
        {
            SerialCom_MELVIVEX.TxMsg_SetDebugWord(bDevAddr, bDebugWord);

            return true;
        }

        /// <summary>
        /// The device address and the current values of bClearErrorsAllConnectedPS and
        /// bEnable2ndCOM go with every call.
        /// </summary>
        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            SerialCom_MELVIVEX.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, GUI_FOR_CUSTOMER, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);//для одного платы - true(GUI_FOR_CUSTOMER)
        }

        

        /// <summary>
        /// Only reports bDisableFan. No command is sent.
        /// </summary>
        public bool DisableFan()
        {
            return bDisableFan;
        }

        /// <summary>
        /// Set fan speed - not implemented in device/driver yet
        /// </summary>
        /// <param name="uiDuty"></param>
        /// <returns></returns>
        public bool SetFanSpeed(ushort uiDuty)
        {
            uiDuty = (ushort)(uiDuty * 10);
            byte[] data = new byte[2];
            data[0] = (byte)(uiDuty >> 8);
            data[1] = (byte)(uiDuty & 0xFF);

            return true;
        }

        /// <summary>
        /// Appends one table row per byte, with consecutive decimal addresses starting at
        /// uiAddress. For example, byte 10 at address 32 gives address "32", hex "A" (no leading
        /// zero), decimal "10", and the character with code 10. A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData() { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = (baStatus[i]).ToString() });
                }
            }
        }

        /// <summary>
        /// Replaces the row at list position bAddress. This matches the device address only when
        /// the table was filled in order from address 0. Addresses beyond the current row count are
        /// ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal,byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData.EepromContent[bAddress] = new EepromData() { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = (bVal).ToString() };
            }
        }

        /// <summary>
        /// Import eeprom settings
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public bool ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // Files with more rows than the EEPROM length are refused as a whole.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                else
                {
                    int i = 0;
                    while (i < EepromFile.uiDataCount)
                    {
                        try
                        {
                            // Convert.ToByte throws for text that isn't a whole number from 0 to
                            // 255. The catch then discards all rows read so far.
                            EepromData.EepromContent.Add(new EepromData() { sAddress = EepromFile.saAddress[i], sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(), sValDec = (EepromFile.saValue[i]) });
                        }
                        catch
                        {
                            EepromData.EepromContent.Clear();
                            EepromFile.CloseFile();
                            return false;
                        }
                        i++;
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

        /// <summary>
        /// Export to csv file all data in table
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
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        EepromFile.saFileEepromLineValues[(int)FileEepromLineValues.eeeAddr].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[(int)FileEepromLineValues.eeeValue].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(int)FileEepromLineValues.eeeValueDec].sVal = EepromData.EepromContent[i].sValDec;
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
        /// Returns false and does nothing while serial communication is disabled. With bReadEndless
        /// set and a non-zero interval, it enables tmrRead and reads right away. Otherwise it does
        /// one round with the log opened and closed around it.
        /// </summary>
        public bool ReadDeviceData()
        {
            
            if (SerialCom_MELVIVEX.bSerialComEnabled)
            {
                if (bReadEndless && uiReadInterval > 0)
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
                    // In a single read, ReadAllData logs before it sends its requests, and the
                    // replies are decoded on later timer ticks. The line written here therefore
                    // holds the values from the previous round.
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    ReadAllData();
                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// tmrRead turns itself off at its next tick once bReadEndless is false. Setting the
        /// interval to 0 also rewrites tmrRead.Interval and stops chart time from advancing.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile)
                LogToFile.CloseFile();
        }

        /// <summary>
        /// Read all supported device read-back data. Send one read command for every read-back data.
        /// </summary>
        public void ReadAllData()
        {     
            ucDeviceBPEU.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase , saChartSeries[0].uiMaxValue);
            ucDeviceBPEU.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceBPEU.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();

            // The replies are matched by channel code in ExecuteRxedMessages, not by the order of
            // these requests.
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eVoutMainPower);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eIoutMainPower);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eVinMainPower);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eMainPowerPhaseCutVoltage);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eTamb);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eTherm);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eTint);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eTmotor);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eJoystick1Voltage);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eJoystick2Voltage);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eFanSpeedRpm1);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eFanSpeedRpm2);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eShutdownWord);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eWarningErrorIndicatorW1);
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eDebugStatusWord);
        }

        public string ReadVout()
        {
            // Blocks the calling thread, which freezes the UI if it runs on the UI thread, and
            // returns the last Vout.
            Thread.Sleep(200);
            // The text was last set by the Vout branch of ExecuteRxedMessages.
            return DevReadBackData.uiVout;
        }


        /// <summary>
        /// Column 0 is the current time. Columns 1 to 12 take saMonitorReadBackValues in
        /// eReadbackValueIdx order. Any exception while filling the columns is swallowed, and the
        /// line is still written with whatever was filled.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].dVal.ToString();
                }
                catch { }
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Enabling creates a new log object and sets the flag only when ExistFile reports the path
        /// exists. Otherwise logging stays off. Disabling clears the flag before closing and
        /// dropping the object, so guarded code no longer uses it.
        /// </summary>
        public void EnableLog(bool bEnable, string path,string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_MELVIVEX(path,extension);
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
        /// Turns serial communication on and blanks the stored revision. The reply sets sFWrev
        /// again in ExecuteRxedMessages.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_MELVIVEX.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eFWrevision);
        }

        /// <summary>
        /// Only changes the address sent with every later request from this object. Nothing is sent
        /// to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        #region Device Info
        /// <summary>
        /// Returns fixed text that doesn't depend on anything read from the device.
        /// </summary>
        public string GetDeviceInfo()
        {
            string str = System.Environment.NewLine
                        + "   Input Voltage :    8 - 32 Vdc   "
                        + System.Environment.NewLine + System.Environment.NewLine
                        + "   Output Current :                    800A         "
                        + System.Environment.NewLine
                        + "   Nominal Output Power:               20kW " + System.Environment.NewLine + System.Environment.NewLine
                        + "   Operational Temperature:            -20...70°C of ambient ";


            return str;
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Splits the word into interface bits 8 to 9, extended-message bit 15 and CAN speed bits 0
        /// to 1. For example, 0x8102 gives interface 1, extended 1 and speed 2. It also selects the
        /// matching combo entries, so it must run on the control's thread.
        /// </summary>
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            uiControlWord = uiControlWordReadBack;
            uiInputInterfaceSelection = (ushort)((uiControlWord >> 8) & 0x0003);
            uiExtendedCANMsgEnabled = (ushort)((uiControlWord >> 15) & 0x0001);
            uiCANBusSpeedSelection = (ushort)(uiControlWord & 0x0003);

            ucDeviceBPEU.cbTabInfoInputInterface.SelectedIndex = uiInputInterfaceSelection;
            ucDeviceBPEU.cbTabInfoCANBusSpeedSet.SelectedIndex = uiCANBusSpeedSelection;
        }

        /// <summary>
        /// Needs at least 8 bytes. It reverses WriteConfig's scaling: byte 0 is multiplied by 50,
        /// bytes 1 to 3 by 0.1, and byte 7 is split into nibbles. For example, byte 0 of 4 shows
        /// "200", byte 1 of 12 shows 1.2, and byte 7 of 0x35 selects frequency entry 3 with duty
        /// 50.
        /// </summary>
        public void ParseConfigData(byte[] baData)
        {
            baConfigData = baData;
            ucDeviceBPEU.tbtabInfoConfTimoutAlarm.Text = ((baConfigData[0]) * 50.0).ToString();
            ucDeviceBPEU.tbtabInfoConfAccelerationRamp.Text = (baConfigData[1] * 0.1).ToString();
            ucDeviceBPEU.tbtabInfoConfDecelrationRamp.Text = (baConfigData[2] * 0.1).ToString();
            ucDeviceBPEU.tbtabInfoConfStopInversionTime.Text = (baConfigData[3] * 0.1).ToString();
            ucDeviceBPEU.cbTabInfoConfTempSensor.SelectedIndex = baConfigData[4];
            ucDeviceBPEU.tbtabInfoConfMaxMotorTemp.Text = (baConfigData[5]).ToString();
            ucDeviceBPEU.tbtabInfoConfJoystickTimeout.Text = (baConfigData[6]).ToString();
            ucDeviceBPEU.cbTabInfoConfPwmLineFreq.SelectedIndex = (byte)((baConfigData[7] >> 4) & 0xF);
            // The lower nibble counts tens, so 5 is shown as 50.
            ucDeviceBPEU.tbtabInfoConfPwmLineDuty.Text = (((baConfigData[7]) & 0xF) * 10).ToString();
        }

        /// <summary>
        /// Needs at least 7 bytes. Bytes 0 to 2 select combo entries, byte 3 is shown as it is, and
        /// bytes 4 to 6 are multiplied by 0.02. For example, 150 shows 3.
        /// </summary>
        public void ParseConfigData2(byte[] baData)
        {
            baConfigData = baData;
            ucDeviceBPEU.cbTabEepromEnableStatorVoltage.SelectedIndex = baConfigData[0];
            ucDeviceBPEU.cbTabEepromLogicVoltageSourceSelection.SelectedIndex = baConfigData[1];
            ucDeviceBPEU.cbTabEepromJoystickEnableInputBehaviour.SelectedIndex = baConfigData[2];
            ucDeviceBPEU.tbtabEepromMaximumPermissableRate.Text = (baConfigData[3] * 1).ToString();
            ucDeviceBPEU.tbtabEepromMinimumJoystickInputVoltage.Text = (baConfigData[4] * 0.02).ToString();
            ucDeviceBPEU.tbtabEepromDeadBandVoltage.Text = (baConfigData[5] * 0.02).ToString();
            ucDeviceBPEU.tbtabEepromMaximumJoystickInputVoltage.Text = (baConfigData[6] * 0.02).ToString();
        }


        /// <summary>
        /// Packs the three fields back into the word, each masked to its width. For example,
        /// interface 1, extended 1 and speed 2 give 0x0100 | 0x8000 | 0x0002 = 0x8102.
        /// </summary>
        public void CreateControlWord()
        {
            uiControlWord = (ushort)((uiInputInterfaceSelection & 0x0003) << 8);
            uiControlWord |= (ushort)((uiExtendedCANMsgEnabled & 0x0001) << 15);
            uiControlWord |= (ushort)((uiCANBusSpeedSelection & 0x0003));
        }


        /// <summary>
        /// Stores the three selections and rebuilds the word. It sends the high byte first, so
        /// 0x8102 goes out as 0x81, 0x02. The reply to ReadSettings decodes it again through
        /// ParseControlWord.
        /// </summary>
        public void WriteSettings(ushort uiCommInterfaceId, ushort uiCommCANSpeedId,ushort uiExtendedCANMsgsSelection)
        {
            uiCANBusSpeedSelection = uiCommCANSpeedId;
            uiInputInterfaceSelection = uiCommInterfaceId;
            uiExtendedCANMsgEnabled = uiExtendedCANMsgsSelection;

            CreateControlWord();
            byte[] data = new byte[2];
            data[0] = (byte)(uiControlWord >> 8);
            data[1] = (byte)(uiControlWord & 0xFF);

            SerialCom_MELVIVEX.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eControlWord, data);
        }

        /// <summary>
        /// Needs at least 9 non-null strings and turns them into the 8 config bytes. Text that
        /// doesn't parse, including "No Change", becomes 0xFF, or nibble 0xF in byte 7. Fields 1 to
        /// 3 are rewritten in the caller's array with ',' in place of '.'.
        /// </summary>
        public void WriteConfig(string[] saConf)
        {
            byte[] data = new byte[8];
            try
            {
                // Integer division by 50, so "200" gives 4 and "225" also gives 4.
                data[0] = (byte)(Convert.ToUInt16(saConf[0]) / 50);
            }
            catch
            {
                data[0] = 0xFF;
            }
            if (saConf[1].Contains("."))
                saConf[1] = saConf[1].Replace(".", ",");
            try
            {
                // Rounding before the cast stops binary error from losing a step. For example, 1.2
                // / 0.1 evaluates to 11.999999999999998, which a plain cast would truncate to 11,
                // while rounding gives 12.
                data[1] = (byte)Math.Round(Convert.ToDouble(saConf[1]) / 0.1,1);
            }
            catch
            {
                data[1] = 0xFF;
            }
            if (saConf[2].Contains("."))
                saConf[2] = saConf[2].Replace(".", ",");
            try
            {
                data[2] = (byte)Math.Round(Convert.ToDouble(saConf[2]) / 0.1);
            }
            catch
            {
                data[2] = 0xFF;
            }

            if (saConf[3].Contains("."))
                saConf[3] = saConf[3].Replace(".", ",");
            try
            {
                data[3] = (byte)Math.Round(Convert.ToDouble(saConf[3]) / 0.1);
            }
            catch
            {
                data[3] = 0xFF;
            }


            // Sends the position of the matching entry. For example, "KTY84" gives 3. Text that
            // matches no entry leaves 0xFF from the loop's else branch.
            if (saConf[4] != sConfTempSensor[sConfTempSensor.Length - 1])
            {
                for (int i = 0; i < sConfTempSensor.Length; i++)
                {
                    if (saConf[4] == sConfTempSensor[i])
                    {
                        data[4] = (byte)i;
                        break;
                    }
                    else
                        data[4] = 0xFF;
                }
            }
            else
                data[4] = 0xFF;


            try
            {
                // Convert.ToByte throws for numbers over 255 or non-numeric text, which makes the
                // byte 0xFF.
                data[5] = (byte)(Convert.ToByte(saConf[5]));
            }
            catch
            {
                data[5] = 0xFF;
            }

            try
            {
                data[6] = (Convert.ToByte(saConf[6]));
            }
            catch
            {
                data[6] = 0xFF;
            }

            // The position of the matching frequency goes into the upper nibble. For example,
            // "350" gives 3, and no match or "No Change" gives 0x0F.
            if (saConf[7] != sConfPwmLineFreq[sConfPwmLineFreq.Length - 1])
            {
                for (int i = 0; i < sConfPwmLineFreq.Length; i++)
                {
                    if (saConf[7] == sConfPwmLineFreq[i])
                    {
                        data[7] = (byte)(i);
                        break;
                    }
                    else
                        data[7] = 0x0F;
                }
            }
            else
                data[7] = 0x0F;

            // Moves the frequency index into the upper nibble, so 3 becomes 0x30.
            data[7] = (byte)(data[7] << 4);
            try
            {
                // The lower nibble is the duty divided by 10. For example, "50" gives 5, so with
                // frequency 3 the byte is 0x35. Text that doesn't parse sets the lower nibble to
                // 0xF.
                data[7] = (byte)(data[7] | (Convert.ToByte(saConf[8]) / 10));
            }
            catch
            {
                data[7] = (byte)(data[7] | 0x0F);
            }

            // All 8 bytes go out on the config channel. ReadConfig's reply comes back through
            // ParseConfigData.
            SerialCom_MELVIVEX.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eConfigWord, data);


        }

        /// <summary>
        /// The reply arrives through the eConfigWord branch of ExecuteRxedMessages, which hands it
        /// to ParseConfigData.
        /// </summary>
        public void ReadConfig()
        {
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eConfigWord);
        }

        /// <summary>
        /// Same scheme as WriteConfig. Bytes 0 to 2 are positions in the three lists, byte 3 is an
        /// integer, and bytes 4 to 6 are voltages in 0.02 steps. Byte 7 is always sent as 0.
        /// </summary>
        public void WriteConfig2(string[] saConf)
        {
            byte[] data = new byte[8];
            if (saConf[0] != sConf2EnableStatorMissingError[sConf2EnableStatorMissingError.Length - 1])
            {
                for (int i = 0; i < sConf2EnableStatorMissingError.Length; i++)
                {
                    if (saConf[0] == sConf2EnableStatorMissingError[i])
                    {
                        data[0] = (byte)i;
                        break;
                    }
                    else
                        data[0] = 0xFF;
                }
            }
            else
                data[0] = 0xFF;

            if (saConf[1] != sConf2LogicVoltageSourceSelection[sConf2LogicVoltageSourceSelection.Length - 1])
            {
                for (int i = 0; i < sConf2LogicVoltageSourceSelection.Length; i++)
                {
                    if (saConf[1] == sConf2LogicVoltageSourceSelection[i])
                    {
                        data[1] = (byte)i;
                        break;
                    }
                    else
                        data[1] = 0xFF;
                }
            }
            else
                data[1] = 0xFF;

            if (saConf[2] != sConf2JoystickEnableInputBehaviour[sConf2JoystickEnableInputBehaviour.Length - 1])
            {
                for (int i = 0; i < sConf2JoystickEnableInputBehaviour.Length; i++)
                {
                    if (saConf[2] == sConf2JoystickEnableInputBehaviour[i])
                    {
                        data[2] = (byte)i;
                        break;
                    }
                    else
                        data[2] = 0xFF;
                }
            }
            else
                data[2] = 0xFF;



            try
            {
                // Dividing by 1 leaves the value unchanged, so the byte is the integer text
                // itself, or 0xFF if it doesn't parse.
                data[3] = (byte)(Convert.ToUInt16(saConf[3]) / 1);
            }
            catch
            {
                data[3] = 0xFF;
            }
            if (saConf[4].Contains("."))
                saConf[4] = saConf[4].Replace(".", ",");
            try
            {
                // Voltage in 0.02 steps. For example, "2,5" (or "2.5" after the replacement above)
                // gives 125.
                data[4] = (byte)Math.Round(Convert.ToDouble(saConf[4]) / 0.02,1);
            }
            catch
            {
                data[4] = 0xFF;
            }
            if (saConf[5].Contains("."))
                saConf[5] = saConf[5].Replace(".", ",");
            try
            {
                data[5] =(byte)Math.Round(Convert.ToDouble(saConf[5]) / 0.02);
            }
            catch
            {
                data[5] = 0xFF;
            }

            if (saConf[6].Contains("."))
                saConf[6] = saConf[6].Replace(".", ",");
            try
            {
                data[6] = (byte)Math.Round(Convert.ToDouble(saConf[6]) / 0.02);
            }
            catch
            {
                data[6] = 0xFF;
            }

            SerialCom_MELVIVEX.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eConfigWord2, data);
        }

        /// <summary>
        /// The reply is decoded through ParseConfigData2.
        /// </summary>
        public void ReadConfig2()
        {
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eConfigWord2);
        }

        /// <summary>
        /// The reply goes through ParseControlWord, which also selects the interface and CAN speed
        /// combo entries.
        /// </summary>
        public void ReadSettings()
        {
            SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eControlWord);
        }

        /// <summary>
        /// The high nibble of bBit goes in the upper byte and the low nibble in the lower byte. For
        /// example, 35 (0x23) gives 35/16 = 2 and 35%16 = 3, so 0x0203 is sent.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_MELVIVEX.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)((bBit / 0x10) << 8) + (ushort)(bBit % 0x10)));
        }
        #endregion

        #region EEPROM

        /// <summary>
        /// Clears the table, then sends 8 read requests at start addresses 0, 32, … 224, pausing
        /// 240 ms after each. AddEepromData adds rows only as ExecuteRxedMessages decodes replies
        /// on the dispatcher thread, so if this runs on that thread, no rows appear until the loop
        /// returns.
        /// </summary>
        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();
            for (int i = 0; i < 8; i ++)          
            {
                SerialCom_MELVIVEX.TxMsg_ReadEepromData(bDevAddr, (byte)(i * 32),16, bCustomerOnly);
                Thread.Sleep(200); //выдержка перед следующим запросом
                    Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Returns false when the table is empty. Otherwise it sends the rows in blocks of 16 bytes
        /// at offsets 16·x, with 8 passed as the length. Only whole blocks are sent, so 256 rows
        /// give 16 blocks at offsets 0 to 240, and a tail of fewer than 16 rows is not sent.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] bEepromBuf = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                    Eeprom EepromData2 = new Eeprom();
                    EepromData2.EepromContent =EepromData.EepromContent;
                    for (int x = 0; x < EepromData2.EepromContent.Count/16; x++)
                    {
                        for (int i = 0; i < bEepromBuf.Length; i++)
                        {
                            // Convert.ToByte throws for a decimal cell that isn't 0 to 255. The
                            // exception leaves the method after the earlier blocks have already
                            // gone out.
                            bEepromBuf[i] = Convert.ToByte(EepromData2.EepromContent[i+16*x].sValDec);
                        }
                        // The last argument is true whenever either bCustomerOnly or
                        // bDebugCustomerOnly is true.
                        if (bCustomerOnly)
                            SerialCom_MELVIVEX.TxMsg_WriteEepromData(bDevAddr, (byte)(16*x), (ushort)(bEepromBuf.Length / 2), bEepromBuf, bCustomerOnly);
                        else
                        SerialCom_MELVIVEX.TxMsg_WriteEepromData(bDevAddr, (byte)(16*x), (ushort)(bEepromBuf.Length / 2), bEepromBuf, bDebugCustomerOnly);
                        Thread.Sleep(100);
                    }
                    return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Writes 16 blocks of sixteen 0xFF bytes at offsets 0, 16, … 240, pausing 80 ms after
        /// each. The local table is left as it is.
        /// </summary>
        public void ClearEeprom()
        {
            byte[] bEepromBuf = new byte[16];
            for (int i = 0; i < bEepromBuf.Length; i++)
                bEepromBuf[i] = 255;
            for (int i = 0; i < 16; i++)
            {
                SerialCom_MELVIVEX.TxMsg_WriteEepromData(bDevAddr, (byte)(16*i), (ushort)(bEepromBuf.Length/2), bEepromBuf, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }
        #endregion

        #region Chart

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx counts from 1, so 1 to 3 are the valid values, and 0 gives index -1, which
        /// throws. It resets the time, points and maximum. A negative source index keeps the series
        /// enabled, but UpdateChart skips it. uiSeriesLength is not reset.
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
        /// On each call, every enabled series with a valid source advances its time by the read
        /// interval in seconds and adds one point. For example, at 500 ms the points fall at 0.5,
        /// 1.0, 1.5 s. Each series also updates its axis maximum.
        /// </summary>
        public void UpdateChart()
        {
            double dTime = (double)uiReadInterval / 1000.0;
            GC.Collect();
            if ((saChartSeries[0].bSeriesEnabled) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dTime;
                // The source index is cast to byte and used to index saMonitorReadBackValues, so
                // it must be below 12.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal));
                // Trimming happens after the add. Series 0 trims when the count reaches
                // uiSeriesLength, so it keeps at most uiSeriesLength − 1 points, while series 1
                // and 2 keep up to uiSeriesLength.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // For example, a value of 23.7 above a maximum of 20 sets the maximum to
                // (ushort)23.7 + 1 = 24. The maximum never falls until SetChartSeriesSource resets
                // it.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
            }

            if ((saChartSeries[1].bSeriesEnabled) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dTime;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
            }

            if ((saChartSeries[2].bSeriesEnabled) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dTime;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal + 1);
            }

        }

        /// <summary>
        /// Sets the point cap to the number of reads in the range plus 10%. For example, 60 s at
        /// 500 ms gives 60000 / 500 = 120, then 120 · 110 / 100 = 132. With a zero interval the old
        /// cap is kept. Then the oldest points are removed down to the cap.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uiChartRange * 1000) / uiReadInterval * 110 / 100);
            }

            ushort z = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // The difference is computed as an int, so when the series is shorter than the cap it
            // is negative and nothing is removed.
            for (int i = 0; i < (z - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }
        #endregion

        #region Calibration

        /// <summary>
        /// Read eeprom calibration constants.
        /// </summary>
        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// Write calibration constants to RAM
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer,ushort uiData)
        {
                // Sends the value, then requests the same pointer back so the reply shows what the
                // device holds. The pointer is truncated to a byte, so only 0 to 255 can be
                // addressed.
                SerialCom_MELVIVEX.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer,uiData);
                SerialCom_MELVIVEX.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer,uiData);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Same write as WriteCalibrationConst, but with no read-back request.
            SerialCom_MELVIVEX.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Save calibration constants to EEPROM
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_MELVIVEX.TxMsg_WriteCalibrationData(bDevAddr, 0xFF,0);
            
        }

        /// <summary>
        /// Enable/disable calibration mode. If calibration mode enabled PS reads and sends back non-calibrated voltage and current readbacks.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            // Flips the local flag first, then sends pointer 0xFE with 0xAA55 when turning on or 0
            // when turning off. Either way it asks for the debug status word. The return value is
            // the newly requested state.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            
            if (bCalibrationModeEnabled)
            {
                SerialCom_MELVIVEX.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eDebugStatusWord);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_MELVIVEX.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0x0);
                SerialCom_MELVIVEX.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_MELVIVEX.eChannelIdx.eDebugStatusWord);
            }


            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            // Only clears the local flag. Nothing is sent to the device.
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Read all calibration data
        /// </summary>
        public void ReadAllCalibrationData()
        {
            // Sends one read request per entry of uiaCalibrationConstantsValues, using the entry's
            // index as the pointer. Replies come back through the eCalibrationWord branch of
            // ExecuteRxedMessages.
            for (int idCalibrationWord = 0; idCalibrationWord < DevReadBackData.uiaCalibrationConstantsValues.Length; idCalibrationWord++)
            {
                SerialCom_MELVIVEX.TxMsg_ReadCalibrationData(bDevAddr, (byte)idCalibrationWord,0);
            }
        }

        #endregion

        #region Events
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Re-arms the timer only while bReadEndless is set, so clearing the flag stops the
            // loop at the next tick with no extra read.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }
        public void Read(UInt16 uiVoltage)
        {
            uint x = 1;
            do
            {
                // Sends once: 200 when given 1024, otherwise 1024.
                if (uiVoltage == 1024)
                    uiVoltage = 200;
                else
                    uiVoltage = 1024;
                // Unlike SetOutputVoltage, this passes bStandByEn in the third position and always
                // asks the device to save to EEPROM. The loop runs exactly once, because x starts
                // at 1.
                SerialCom_MELVIVEX.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, true);
            } while (--x > 0);
        }



        /// <summary>
        /// Producer side of the single-producer, single-consumer ring. The head wraps at
        /// DEV_RX_BUF_SIZE. There is no lock; when the ring is full the new event is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Full-ring check. For example, with head 19 and tail 0, (19 + 1) % 20 = 0 equals the
            // tail, so the event is dropped and the slot just before the tail stays free.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // Stores the caller's array reference. ExecuteRxedMessages reads it later, so the
            // caller must not reuse that array for another message.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            // Advances the head only after the slot is filled, so the consumer never sees a
            // half-written event as pending.
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }



        /// <summary>
        /// Handles at most one event per tick. At the nominal 10 ms that is about 100 events per
        /// second, so the 15 replies to one ReadAllData take at least about 150 ms to drain. When
        /// bRxMsgExecuteThreadEnable is cleared, the timer stops itself and stays stopped.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }

            else
                tmrExecuteRxedData.Stop();

        }

        /// <summary>
        /// Stops both timers outright. Unlike clearing bReadEndless, this also halts decoding of
        /// received events.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Decodes the single event at the tail, if there is one. baData[6] is the channel code.
        /// Codes below 0xE6 are channel values, and the rest are EEPROM, calibration, debug and
        /// bootloader replies. The tail then advances even when the code is unknown, so unknown
        /// messages never block the ring.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bStatus;
            byte bChannelCode = 0;
            byte bChannel = 0;
            ushort uiValue = 0;
            short siValue = 0;
            double dValue = 0;


            // Head equal to tail means the ring is empty. AddRxedEvent drops new events when the
            // ring is full.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {

                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
                {
                    bChannelCode = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]);
                    bChannel = 0xFF;
                    // Maps the code to a channel id by searching the first 25 entries of
                    // Protocol_MELVIVEX.saChannels. A code not found there leaves 0xFF, which
                    // matches no case, and the event is simply consumed.
                    for (int i = 0; i < 25; i++)
                    {
                        if (bChannelCode == Protocol_MELVIVEX.saChannels[i].bChannel_code)
                        {
                            bChannel = Protocol_MELVIVEX.saChannels[i].bChannel_id;
                            break;
                        }
                    }


                    switch (bChannel)
                    {
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eVinMainPower):
                            // The raw value is divided by the channel's uiUnit. For example, a raw
                            // 1234 with a uiUnit of 100 would store 12.34 in
                            // saMonitorReadBackValues, DevReadBackData and the log column.
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)uiValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eVinMainPower].uiUnit;
                            // Stores the scaled value, the same one DevReadBackData.uiVin
                            // holds.
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVin].dVal = dValue;
                            DevReadBackData.uiVin = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfVin].sVal = dValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eVoutMainPower):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)uiValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eVoutMainPower].uiUnit;
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].dVal = dValue;
                            DevReadBackData.uiVout = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfVout].sVal = dValue.ToString();

                            break;

                        case ((int)Protocol_MELVIVEX.eChannelIdx.eIoutMainPower):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)uiValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eIoutMainPower].uiUnit;
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].dVal = dValue;
                            DevReadBackData.uiIout = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfIout].sVal = dValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eMainPowerPhaseCutVoltage):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)uiValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eMainPowerPhaseCutVoltage].uiUnit;
                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVmtr].dVal = dValue;
                            DevReadBackData.uiVmtr = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfVmtr].sVal = dValue.ToString();
                            break;
                        // Temperatures are read as signed, so a raw 0xFFF6 becomes -10 before
                        // scaling. This branch scales by the eTamb channel's uiUnit, not
                        // eTmotor's.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eTmotor):
                            siValue = (short)SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)siValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eTamb].uiUnit;

                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTmtr].dVal = dValue;
                            DevReadBackData.uiTmtr = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfTmtr].sVal = dValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eTamb):
                            siValue = (short)SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)siValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eTamb].uiUnit;

                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].dVal = dValue;
                            DevReadBackData.uiTamb = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfTamb].sVal = dValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eTherm):
                            siValue = (short)SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)siValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eTherm].uiUnit;

                            saMonitorReadBackValues[(int)eReadbackValueIdx.eThs].dVal = dValue;
                            DevReadBackData.uiThs = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfThs].sVal = dValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eTint):
                            siValue = (short)SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            dValue = (double)siValue / (double)Protocol_MELVIVEX.saChannels[(int)Protocol_MELVIVEX.eChannelIdx.eTint].uiUnit;

                            saMonitorReadBackValues[(int)eReadbackValueIdx.eTint].dVal = dValue;
                            DevReadBackData.uiTint = dValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfTint].sVal = dValue.ToString();
                            break;
                        // Joystick readings are stored unscaled, exactly as the channel value
                        // arrives.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eJoystick1Voltage):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);


                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc1].dVal = uiValue;
                            DevReadBackData.uiVjstc1 = uiValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfVjstc1].sVal = uiValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eJoystick2Voltage):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);

                            saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc2].dVal = uiValue;
                            DevReadBackData.uiVjstc2 = uiValue.ToString();
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfVjstc2].sVal = uiValue.ToString();
                            break;
                        // Besides storing and logging the word, this updates the interface and CAN
                        // speed combos through ParseControlWord.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eControlWord):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            DevReadBackData.uiControlWord = uiValue;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfControlWord].sVal = uiValue.ToString();
                            ParseControlWord(uiValue);
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eShutdownWord):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            DevReadBackData.uiShutdownWord = uiValue;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfShutdownWord].sVal = uiValue.ToString();
                            break;
                        // The config payload is decoded by SerialCom_MELVIVEX and shown through
                        // ParseConfigData, which also replaces baConfigData.
                        case((int)Protocol_MELVIVEX.eChannelIdx.eConfigWord):
                            ParseConfigData(SerialCom_MELVIVEX.RxMsg_ReadConfigWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus));
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eConfigWord2):
                            ParseConfigData2(SerialCom_MELVIVEX.RxMsg_ReadConfigWord2Value(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus));
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eFWrevision):
                            uiValue = (ushort)((ushort)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                            // The revision text is stored, then handed to Bootloader only when one
                            // is assigned and it is waiting for a reply.
                            DevReadBackData.sFWrev = SerialCom_MELVIVEX.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            if (Bootloader != null)
                            {
                                if (Bootloader.eReplyStatus == Bootloader_MELVIVEX.eBldMsgStatus.eWaitForReply)
                                {
                                    Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev);

                                }
                            }
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eFanSpeedRpm1):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                                // The raw reading is halved before it is shown, charted and
                                // logged. For example, a raw 3000 becomes 1500.
                                uiValue /= 2;
                            DevReadBackData.uiFanSpeedRpm1 = uiValue.ToString();
                                saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm1].dVal = uiValue;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfFanSpeedRpm1].sVal = uiValue.ToString();
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eFanSpeedRpm2):
                                uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                                uiValue /= 2;
                            DevReadBackData.uiFanSpeedRpm2 = uiValue.ToString();
                                saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm2].dVal = uiValue;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfFanSpeedRpm2].sVal = uiValue.ToString();
                            break;
                        // Stored and logged as the raw word, with no scaling.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eWarningErrorIndicatorW1):
                            uiValue = SerialCom_MELVIVEX.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus);
                            DevReadBackData.uiErrorIndicator1 = uiValue;
                            if (bEnableLogToFile)
                                LogToFile.saFileLogValues[(int)LogFile_MELVIVEX.eLogFileLineValues.eLfErrorIndicationW1].sVal = uiValue.ToString();
                            break;

                    }

                }
                else
                {
                    // Same 25-entry lookup as above, for codes of 0xE6 and higher.
                    bChannelCode = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]);
                    bChannel = 0xFF;

                    for (int i = 0; i < 25; i++)
                    {
                        if (bChannelCode == Protocol_MELVIVEX.saChannels[i].bChannel_code)
                        {
                            bChannel = Protocol_MELVIVEX.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bChannel)
                    {
                        // Read and write replies are both appended to the table at the address the
                        // reply carries, through AddEepromData, which ignores a null data array.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eEepromRead):
                                AddEepromData(SerialCom_MELVIVEX.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus, out uiValue), uiValue);
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eEepromWrite):
                                AddEepromData(SerialCom_MELVIVEX.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus, out uiValue), uiValue);
                            break;
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eCalibrationWord):
                            
                                uiValue = (SerialCom_MELVIVEX.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel, out bStatus));
                            break;
                        case (int)(Protocol_MELVIVEX.eChannelIdx.eDebugStatusWord):
                            // Replaces the whole debug status array with the decoded reply.
                            // EnableCalibrationMode requests this after each mode change.
                            DevReadBackData.uiaDebugStatusWords = (SerialCom_MELVIVEX.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bStatus));
                            break;
                        // Bootloader-write replies reach Bootloader only when one is assigned and
                        // broadcast mode is off.
                        case ((int)Protocol_MELVIVEX.eChannelIdx.eBldWrite):
                            if (Bootloader != null)
                            {
                                if (!bBroadCastEnabled)
                                {
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                }
                            }
                            break;
                    }
                }

            // Wraps the tail at the buffer size, the same way AddRxedEvent wraps the head.
            bDeviceRxMsgEventsBufTail++;
            if (bDeviceRxMsgEventsBufTail == Device_MELVIVEX.DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufTail = 0;
            }



        }



        #endregion

        /// <summary>
        /// Passes straight through to the control.
        /// </summary>
        public override void DoEvents()
        {
            ucDeviceBPEU.DoEvents();
        }

        /// <summary>
        /// Stops endless reading and re-enables the control's read-back controls only when endless
        /// reading was active. The SerialCom_MELVIVEX flags are set through the type name, so
        /// disabling them affects every device that shares that class.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceBPEU.ReadBackEnable();
            }
            SerialCom_MELVIVEX.EnableSerialCom(false);
            SerialCom_MELVIVEX.bReadThreadEnable = false;
            SerialCom_MELVIVEX.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Same shutdown of the shared serial flags as StopCommunication, without stopping reads.
        /// Any exception while closing the log is swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_MELVIVEX.EnableSerialCom(false);
            SerialCom_MELVIVEX.bReadThreadEnable = false;
            SerialCom_MELVIVEX.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch { }
        }

        /// <summary>
        /// Turns serial communication on before the base class runs its own enabling steps.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_MELVIVEX.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Rebuilds both interval combos according to the port speed. "once" is always present.
        /// Above 200000 baud every interval is offered, above 100000 only 500 ms and up, and above
        /// 1000 only 2000 ms and up. For example, at 115200 the list is once, 500, 1000, 2000,
        /// 5000. Only the monitor combo is then reselected at index 0.
        /// </summary>
        public override void UpdateReadInterval()
        {
            ushort i = 0;
            ucDeviceBPEU.cbTabMonitorReadInterval.SelectedIndex = -1; //clear combobox
            ucDeviceBPEU.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceBPEU.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceBPEU.cbTabDebugReadInterval.Items.Clear();
            ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
            // The post-increment adds entry 0 and leaves i at 1, so the loops below skip "once",
            // which Convert.ToUInt16 could not parse.
            ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[i++]);
            if (COMport.BaudRate > 200000)
            {
                for (int x = i; x < sReadIntervals.Length; x++)
                {
                    ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                    ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
               }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int x = i; x < sReadIntervals.Length; x++)
                {
                    if (Convert.ToUInt16(sReadIntervals[x]) >= 500)
                    {
                        ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                        ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int x = i; x < sReadIntervals.Length; x++)
                {
                    if (Convert.ToUInt16(sReadIntervals[x]) >= 2000)
                    {
                        ucDeviceBPEU.cbTabMonitorReadInterval.Items.Add(sReadIntervals[x]);
                        ucDeviceBPEU.cbTabDebugReadInterval.Items.Add(sReadIntervals[x]);
                    }
                }
            }
            ucDeviceBPEU.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
        /// <summary>
        /// Returns a new array of the six tab captions on each call.
        /// </summary>
        public override string[] RenameTabs()
        {
            string[] s = new string[6] { "Info", "Monitor", "Upload", "Settings", "Calibration", "Debug" };

            return s;
        }
    }
}
