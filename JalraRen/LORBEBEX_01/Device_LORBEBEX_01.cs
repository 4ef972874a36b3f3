/*
 * Models one three-module power device for the GUI: it sends commands and read requests through
 * the static SerialCom_LORBEBEX_01 methods and decodes the raw reply frames. Replies enter a
 * 20-slot ring through AddRxedEvent, and a 10 ms dispatcher timer calls ExecuteRxedMessages. That
 * method handles one frame per call, maps its channel code to a channel id and writes scaled
 * values into DevReadBackData and, when logging is on, into LogToFile. A second timer, tmrRead,
 * repeats ReadAllData while bReadEndless is set; each round first updates the three charts and the
 * log row, then sends four new read requests. Calibration words use a byte pointer split into
 * blocks of 48, one block for each of module indexes 1 to 3 and one at index 4 that feeds the Dsp
 * arrays. The EEPROM table is a list of per-byte rows that can be imported from, or exported to, a
 * file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// All state lives in instance fields shared by the command methods, the two timer handlers and
    /// the decoder. Both timers tick on the dispatcher of the thread that constructed the object,
    /// so polling and decoding run on that thread one after another. Every outgoing message is
    /// addressed with the inherited bDevAddr, so changing it through SetAddressForGUI redirects all
    /// later commands and requests.
    /// </summary>
    public class Device_LORBEBEX_01 : Device_Template
    {
        // Prototocol message parameters
        public const byte DEV_RX_BUF_SIZE = 0x14;
        /// <summary>
        /// Sizes saTxMessageBuf, which is allocated below with 20 entries.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 0x14;
        /// <summary>
        /// ImportEepromTable refuses a file whose data count is above these 256 bytes; ClearEeprom
        /// writes 16 blocks of 16 bytes, which also covers 256 addresses.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        public Protocol_LORBEBEX_01.RxMessage[] saTxMessageBuf = new Protocol_LORBEBEX_01.RxMessage[Device_LORBEBEX_01.DEV_TX_BUF_SIZE];
        /// <summary>
        /// Storage for the receive ring: AddRxedEvent writes the slot at bDeviceRxMsgEventsBufHead
        /// and ExecuteRxedMessages reads the slot at bDeviceRxMsgEventsBufTail, each index wrapping
        /// from 19 back to 0.
        /// </summary>
        public Device_LORBEBEX_01.sRxMsgEvent[] saDeviceRxMsgEventsBuf = new Device_LORBEBEX_01.sRxMsgEvent[Device_LORBEBEX_01.DEV_RX_BUF_SIZE];

        private bool bOutputEnabled;
        private bool bReverseDirection;
        private byte bPwmDuty;

        // GUI setup related
        private bool _bCustomerOnly;
        /// <summary>
        /// Values meant for bCustomerOnly, which ClearEeprom passes on to TxMsg_WriteEepromData;
        /// true marks the customer setup and false the internal one.
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;

        /// <summary>
        /// Replaced by EnableLog(true) and set to null by EnableLog(false), which clears
        /// bEnableLogToFile first. Every other log access in this class, apart from EnableLog
        /// itself, sits behind a bEnableLogToFile check, so that flag must stay false whenever this
        /// field is null.
        /// </summary>
        public LogFile_LORBEBEX_01 LogToFile = new LogFile_LORBEBEX_01();
        /// <summary>
        /// One file helper reused for both import and export; each of those calls sets sFilePath
        /// before opening it.
        /// </summary>
        public EepromFile_LORBEBEX_01 EepromFile = new EepromFile_LORBEBEX_01();

        /// <summary>
        /// Main state machine values; saState lists the same names in the same order, so (int)value
        /// indexes saState. LENGTH is 20, the number of real states, and equals saState.Length.
        /// </summary>
        public enum eMainState
        {
            UNIT_STATE_FIRST_START,
            UNIT_STATE_IDDLE,
            UNIT_STATE_CH1_PRIM_ON,
            UNIT_STATE_CH1_PRIM_OFF,
            UNIT_STATE_CH1_OUT_ON,
            UNIT_STATE_CH1_OUT_OFF,
            UNIT_STATE_CH2_PRIM_ON,
            UNIT_STATE_CH2_PRIM_OFF,
            UNIT_STATE_CH2_OUT_ON,
            UNIT_STATE_CH2_OUT_OFF,
            UNIT_STATE_CH3_PRIM_ON,
            UNIT_STATE_CH3_PRIM_OFF,
            UNIT_STATE_CH3_OUT_ON,
            UNIT_STATE_CH3_OUT_OFF,
            UNIT_STATE_HW_TEST,
            UNIT_STATE_STARTUP,
            UNIT_STATE_RUNNING,
            UNIT_STATE_LATCHED_FAULT,
            UNIT_STATE_DEBUG,
            UNIT_STATE_WAIT,
            LENGTH
        };

        /// <summary>
        /// Positions in saMonitorReadBackValues: DeviceInitialize creates its 39 entries in this
        /// order, and a chart's iSeriesSourceValIdx is one of these positions. Inserting or moving
        /// a member means changing that array in the same way.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVin12_1,
            eVin23_1,
            eVin31_1,
            eVout_1,
            eIout_1,
            eTsec_1,
            eVin12_2,
            eVin23_2,
            eVin31_2,
            eVout_2,
            eIout_2,
            eTsec_2,
            eVin12_3,
            eVin23_3,
            eVin31_3,
            eVout_3,
            eIout_3,
            eTsec_3,
            eTrtd_1,
            eTcontrol_1,
            eTrtd_2,
            eTcontrol_2,
            eRchim_1,
            eRchim_2,
            eRchim_3,
            eVchim_1,
            eVchim_2,
            eVchim_3,
            eVCal_1,
            eVCal_2,
            eVCal_3,
            eRelCounInput1,
            eRelCounInput2,
            eRelCounInput3,
            eRelCounOutput1,
            eRelCounOutput2,
            eRelCounOutput3,
            eCalWeek,
            eCalYear
        }

        /// <summary>
        /// Named event ids, with eEvtRxMsgEventCount equal to 7 as their count. The decoder in this
        /// class dispatches on byte 6 of each stored frame and does not read the stored bEventID.
        /// </summary>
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
        /// A value type: UpdateChart and SetChartSeriesSource change fields in place through
        /// saChartSeries[i].field, which works on the array element itself. Copying an element into
        /// a local variable and changing that copy would leave the array unchanged, while the
        /// series collection, being a reference, would still be shared.
        /// </summary>
        public struct ChartSeries
        {
            /// <summary>
            /// Points as (seconds, value) pairs; UpdateChart appends and trims them, and
            /// SetChartSeriesSource clears them.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// X coordinate of the newest point in seconds; UpdateChart adds uiReadInterval / 1000
            /// per point, so at 500 ms it goes 0.5, 1.0, 1.5. It is a double even though the
            /// constructor takes a ushort.
            /// </summary>
            public double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            /// <summary>
            /// Upper bound for the y axis: UpdateChart raises it to one above any larger value
            /// seen, and only SetChartSeriesSource lowers it, back to 0.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Point cap set by SetSeriesLength. It starts at 0, and while it is 0 each point
            /// UpdateChart appends to an empty series is removed again in the same call, so the
            /// chart stays empty until a cap is set.
            /// </summary>
            public ushort uiSeriesLength;
            /// <summary>
            /// Both counters start at 0; the ushort time base is widened to double.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx,
                                ushort _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// One series per chart; the chart numbers 1 to 3 used by SetChartSeriesSource and
        /// SetSeriesLength map to elements 0 to 2. All three start disabled with source index 0.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]{new ChartSeries( new ObservableCollection<KeyValuePair<double, double>>(),
                                                                   0, 0, false ),
                                                               new ChartSeries( new ObservableCollection<KeyValuePair<double, double>>(),
                                                                   0, 0, false ),
                                                               new ChartSeries( new ObservableCollection<KeyValuePair<double, double>>(),
                                                                   0, 0, false )};

        /// <summary>
        /// Target of all decoding: ExecuteRxedMessages and UpdateCalibrationData write formatted
        /// strings and word arrays here, and GetChimFlags and GetMonitorReadBackValues read them
        /// back.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// Table of EEPROM rows, one per byte. AddEepromData and ImportEepromTable append,
        /// UpdateEepromData replaces by position, and ExportEepromTable and WriteEeprom read it, so
        /// a row's position is expected to equal its byte address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        /// <summary>
        /// Display names indexed by (int)eMainState; keep the order matching that enum.
        /// </summary>
        static public string[] saState = new string[] 
	 	{ 
            "UNIT_STATE_FIRST_START",
            "UNIT_STATE_IDDLE",
            "UNIT_STATE_CH1_PRIM_ON",
            "UNIT_STATE_CH1_PRIM_OFF",
            "UNIT_STATE_CH1_OUT_ON",
            "UNIT_STATE_CH1_OUT_OFF",
            "UNIT_STATE_CH2_PRIM_ON",
            "UNIT_STATE_CH2_PRIM_OFF",
            "UNIT_STATE_CH2_OUT_ON",
            "UNIT_STATE_CH2_OUT_OFF",
            "UNIT_STATE_CH3_PRIM_ON",
            "UNIT_STATE_CH3_PRIM_OFF",
            "UNIT_STATE_CH3_OUT_ON",
            "UNIT_STATE_CH3_OUT_OFF",
            "UNIT_STATE_HW_TEST",
            "UNIT_STATE_STARTUP",
            "UNIT_STATE_RUNNING",
            "UNIT_STATE_LATCHED_FAULT",
            "UNIT_STATE_DEBUG",
            "UNIT_STATE_WAIT"
        };

        // Internal variables
        public bool[] module1ChimFlags { get { return _module1ChimFlags; } }
        public bool[] module2ChimFlags { get { return _module2ChimFlags; } }
        public bool[] module3ChimFlags { get { return _module3ChimFlags; } }
        /// <summary>
        /// When set together with a non-zero uiReadInterval, ReadDeviceData starts repeated
        /// polling. tmrRead_Tick copies this flag into the timer's IsEnabled, so clearing it stops
        /// the polling at the next tick.
        /// </summary>
        private bool _bReadEndless = false;
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        /// <summary>
        /// Polling period in milliseconds; 0 means no repeated polling, since ReadDeviceData starts
        /// the timer only when it is above 0.
        /// </summary>
        private ushort _uiReadInterval = 0;
        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }
            set
            {
                _uiReadInterval = value;
                // The milliseconds are split into whole seconds and a remainder for TimeSpan: 2500
                // gives 2 s and 500 ms. ReadDeviceDataStop sets it to 0 while also clearing
                // bReadEndless.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        private bool _bLockThread = true;
        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }

        private bool _bStandByEn;
        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }
        private bool _bInhibitEn;
        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }
        private bool _b2PhaseEn;
        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }
        private bool _b2PhaseEnRequest;
        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }

        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn = false;
        private bool _bDisableFan = false;
        /// <summary>
        /// Public backing field of bEnableLogToFile; the field and the property read and write the
        /// same flag.
        /// </summary>
        public bool _bEnableLogToFile = false;
        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set { _bOVPEn = value; }
        }
        public bool bDisableFan
        {
            get { return _bDisableFan; }
            set { _bDisableFan = value; }
        }
        /// <summary>
        /// While true, bootloader replies with channel id 14 are not handed to Bootloader;
        /// power-module replies with id 15 are passed on regardless.
        /// </summary>
        private bool _bBroadCastEnabled = false;
        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }

        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// Returns the live sReadIntervals array, not a copy, so a caller's changes affect
        /// UpdateReadInterval.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        /// <summary>
        /// Returns the live array of chart source captions.
        /// </summary>
        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }

        /// <summary>
        /// Local record of the master role; it starts false and SwitchMaster flips it before
        /// sending, so the first call sends 1.
        /// </summary>
        private bool bModuleMaster;

        /// <summary>
        /// The CHIM bytes are sent by ChimControl as 0 or 1. The toggle methods flip one of them,
        /// ZeroChimFlagsForMessage clears them and SetChimFlagsForMessage loads them from a
        /// module's status bits.
        /// </summary>
        public byte bChimSineEnabled;
        public byte bChim100REnabled;
        public byte bChimConnected;
        public byte bChimSingle;
        /// <summary>
        /// Set by SetChimFlagsForMessage and cleared by ZeroChimFlagsForMessage, but not part of
        /// the ChimControl payload.
        /// </summary>
        public byte bMeasurementInProcess;
        /// <summary>
        /// Read index of the receive ring, advanced only by ExecuteRxedMessages; equal to the head
        /// when the ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail;

        /// <summary>
        /// Four status bits per module, filled by GetChimFlags: bit 0 feeds bChimConnected, bit 1
        /// bChimSineEnabled, bit 2 bChim100REnabled and bit 3 bMeasurementInProcess when
        /// SetChimFlagsForMessage reads them.
        /// </summary>
        private bool[] _module1ChimFlags = new bool[4];
        private bool[] _module2ChimFlags = new bool[4];
        private bool[] _module3ChimFlags = new bool[4];
        /// <summary>
        /// Write index of the receive ring, advanced only by AddRxedEvent.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead;

        public Thread RxMsgExecuteThread;
        public bool bEnable2ndCOM;

        /// <summary>
        /// Per-block calibration mode flags, set by EnableCalibrationMode for module indexes 1 to 3
        /// and 4 (Dsp).
        /// </summary>
        public bool bCalibrationModeModule1Enabled;
        public bool bCalibrationModeModule2Enabled;
        public bool bCalibrationModeModule3Enabled;
        public bool bCalibrationModeDspEnabled;

        public const Boolean SAVE_VOUT_TO_EEPROM = true;
        public const Boolean NOT_SAVE_VOUT_TO_EEPROM = true;
        public ushort uiInputInterfaceSelection;
        public ushort uiExtendedCANMsgEnabled;
        public ushort uiCANBusSpeedSelection;
        private ushort uiControlWord;

        //GUI setup related
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        /// <summary>
        /// Eight captions for chart sources.
        /// </summary>
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] sCommunicationIterface = new string[] { "Quick","CAN (Service Only)" , "USB (Service Only)" };
        public string[] sCommunicationCANSpeed = new string[] { "125" , "250" , "500" };
        public string[] sTempSensorList = new string[] { "NC" , "PT1000" , "KTY83/122","KTY84/130","KTY84/150","NA", "NA","Not Present"}; 
        public string[] sExtendedMessagesModeList = new string[] { "Disabled" , "Enabled" }; 
        public string[] sConfTimeoutAlarm = new string[] { "No Change" , "50" , "100" , "150" , "200" , "250", "300", "350", "400", "450", "500", "550", "600", "650", "700", "750", "800", "850", "900", "950", "1000"  }; 
        public string[] sConfAccelerationTime = new string[] { "No Change" , "0,1" , "0,2" , "0,3" , "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0"  }; 
        public string[] sConfDecelerationTime = new string[] { "No Change" , "0,1" , "0,2" , "0,3" , "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0"  }; 
        public string[] sConfStopInversionTime = new string[] { "No Change" , "0,1" , "0,2" , "0,3" , "0,4", "0,5", "0,6", "0,7", "0,8", "0,9", "1,0", "1,1", "1,2", "1,3", "1,4", "1,5", "1,6", "1,7", "1,8", "1,9", "2,0"  }; 
        public string[] sConfTempSensor = new string[] { "Not present" , "N.C.", "KTY83" , "KTY84", "PT1000" , "No Change" }; 
        public string[] sConfPwmLineFreq = new string[] { "200" , "250" , "300" , "350", "400", "480", "No Change"}; 
        public string[] sConf2EnableStatorMissingError = new string[] { "Disabled" , "Enabled" ,"No Change"}; 
        public string[] sConf2LogicVoltageSourceSelection = new string[] { "Mainpower busbar" , "External Aux V+","No Change" }; 
        public string[] sConf2JoystickEnableInputBehaviour= new string[] { "Push button" , "N.O. dry contact" ,"No Change"}; 
        /// <summary>
        /// GetUploadPowerModuleAddr turns these names into 1, 2 or 3 and returns 0 for "All" or any
        /// other text; sPowerModuleUploadCalib is the same list without "All".
        /// </summary>
        public string[] sPowerModuleUpload = new string[] { "Module1", "Module2","Module3","All" }; 
        public string[] sPowerModuleUploadCalib = new string[] { "Module1", "Module2","Module3"}; 

        public byte[] baConfigData = new byte[8];

        /// <summary>
        /// Polling timer: DeviceInitialize leaves it configured but idle, ReadDeviceData enables
        /// it, and tmrRead_Tick keeps it enabled only while bReadEndless holds.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Drives ExecuteRxedMessages every 10 ms for as long as bRxMsgExecuteThreadEnable stays
        /// true.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// The same control as the inherited ucDevice, typed so that its chart, tab and
        /// read-interval members can be reached.
        /// </summary>
        private ucDevice_LORBEBEX_01 ucDeviceLORBEBEX;

        /// <summary>
        /// Set from outside this class; while null, replies with channel ids 14 and 15 are dropped
        /// by ExecuteRxedMessages.
        /// </summary>
        public Bootloader_LORBEBEX_01 Bootloader;
        public Bootloader_LORBEBEX_01_PowerModule BootloaderPowerModule;
        /// <summary>
        /// This constructor keeps ucDev, or builds a new control when none is passed, and sets
        /// ucDeviceLORBEBEX to it.
        /// </summary>
        public Device_LORBEBEX_01(ucDevice_LORBEBEX_01 ucDev, byte bDeviceAddress)
        {
            // DeviceInitialize runs before any control is assigned. That works because it only
            // touches arrays and timers, leaves tmrRead idle, and tmrExecuteRxedData's handler
            // does not use the control. The polling path through ReadAllData does use the control,
            // so polling must not start before the constructor finishes.
            bDevAddr = bDeviceAddress;
            DeviceInitialize();
            ucDevice = ucDev ?? new ucDevice_LORBEBEX_01();
            ucDeviceLORBEBEX = (ucDevice_LORBEBEX_01)ucDevice;
        }

        public Device_LORBEBEX_01(String sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            DeviceInitialize();
            // The control is built with this object, the name, the id and the address, so it can
            // call back into this device.
            ucDevice = new ucDevice_LORBEBEX_01(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceLORBEBEX = (ucDevice_LORBEBEX_01)ucDevice;
        }

        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            // Read by tmrExecuteRxedData_Tick on every tick; setting it false stops that timer,
            // and nothing in this class starts the timer again.
            bRxMsgExecuteThreadEnable = true;

            // 39 entries whose order must match eReadbackValueIdx: chart sources index this array,
            // and LogDataToFile writes entry i to log column i + 1. The strings are the names
            // returned by GetMonitorReadBackValuesNames.
            saMonitorReadBackValues = new MonitorReadBackValue[]{
                new MonitorReadBackValue("eVin12_1", 0.0, 0, false),
                new MonitorReadBackValue("eVin23_1", 0.0, 0, false),
                new MonitorReadBackValue("eVin31_1", 0.0, 0, false),
                new MonitorReadBackValue("eVout_1",  0.0, 0, false),
                new MonitorReadBackValue("eIout_1",  0.0, 0, false),
                new MonitorReadBackValue("eTsec_1",  0.0, 0, false),
                new MonitorReadBackValue("eVin12_2", 0.0, 0, false),
                new MonitorReadBackValue("eVin23_2", 0.0, 0, false),
                new MonitorReadBackValue("eVin31_2", 0.0, 0, false),
                new MonitorReadBackValue("eVout_2",  0.0, 0, false),
                new MonitorReadBackValue("eIout_2",  0.0, 0, false),
                new MonitorReadBackValue("eTsec_2",  0.0, 0, false),
                new MonitorReadBackValue("eVin12_3", 0.0, 0, false),
                new MonitorReadBackValue("eVin23_3", 0.0, 0, false),
                new MonitorReadBackValue("eVin31_3", 0.0, 0, false),
                new MonitorReadBackValue("eVout_3",  0.0, 0, false),
                new MonitorReadBackValue("eIout_3",  0.0, 0, false),
                new MonitorReadBackValue("eTsec_3",  0.0, 0, false),
                new MonitorReadBackValue("eTrtd_1",  0.0, 0, false),
                new MonitorReadBackValue("eTcontrol_1",  0.0, 0, false),
                new MonitorReadBackValue("eTrtd_2",  0.0, 0, false),
                new MonitorReadBackValue("eTcontrol_2",  0.0, 0, false),
                new MonitorReadBackValue("eRchim1",  0.0, 0, false),
                new MonitorReadBackValue("eRchim2",  0.0, 0, false),
                new MonitorReadBackValue("eRchim3",  0.0, 0, false),
                new MonitorReadBackValue("eVchim1",  0.0, 0, false),
                new MonitorReadBackValue("eVchim2",  0.0, 0, false),
                new MonitorReadBackValue("eVchim3",  0.0, 0, false),
                new MonitorReadBackValue("eVcal1",  0.0, 0, false),
                new MonitorReadBackValue("eVcal2",  0.0, 0, false),
                new MonitorReadBackValue("eVcal3",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounInput1",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounInput2",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounInput3",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounOutput1",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounOutput2",  0.0, 0, false),
                new MonitorReadBackValue("eRelCounOutput3",  0.0, 0, false),
                new MonitorReadBackValue("eCalWeek",  0.0, 0, false),
                new MonitorReadBackValue("eCalYear",  0.0, 0, false)
            };

            // Start followed by IsEnabled = false leaves the timer configured but stopped;
            // ReadDeviceData later sets IsEnabled to true to begin polling.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 000);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // The 10 ms period limits how fast queued replies are handled, because each tick
            // decodes at most one frame: 100 frames per second at best.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timers' dispatcher, which is the
            // thread that created this object, not a separate worker.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Goes through the property setter, which sets tmrRead.Interval to 1 s again.
            uiReadInterval = 1000;

            // Each x axis starts at time 0.
            saChartSeries[0].uiChartTimeBase = 0.0;
            saChartSeries[1].uiChartTimeBase = 0.0;
            saChartSeries[2].uiChartTimeBase = 0.0;

            // Each series starts with one placeholder point at (-1, -1); SetChartSeriesSource
            // clears it when a chart gets its source.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }

        /// <summary>
        /// Records the tab in the inherited bLastSelectedTab after the control has switched to it.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceLORBEBEX.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceLORBEBEX.GetSelectedTab();
        }

        /// <summary>
        /// Builds an eight-byte channel-4 write: the leading bytes 170 and 85, as in the other
        /// channel writes in this class, then the three input flags and the three output flags. The
        /// byte order differs from the parameter order: SetModules(true, false, false, true, false,
        /// false) sends {170, 85, 1, 0, 0, 0, 1, 0}.
        /// </summary>
        public void SetModules(bool bModule1In, bool bModule1Out, bool bModule2In, bool bModule2Out, bool bModule3In, bool bModule3Out)
        {
            byte[] ctrlCmd = new byte[]{170,
                                        85,
                                        Convert.ToByte(bModule1In),
                                        Convert.ToByte(bModule2In),
                                        Convert.ToByte(bModule3In),
                                        Convert.ToByte(bModule1Out),
                                        Convert.ToByte(bModule2Out),
                                        Convert.ToByte(bModule3Out)
                                       };         
            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 4, ctrlCmd, 0);
        }

        /// <summary>
        /// Channel-5 write of the two leading bytes followed by three bytes of 1.
        /// </summary>
        public void ClearFaults()
        {
            byte[] ctrlCmd = new byte[]{170,
                                        85,
                                        1,1,1};
            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 5, ctrlCmd, 0);
        }

        /// <summary>
        /// The returned value is this object's own flag after the flip, not a state read back from
        /// the device.
        /// </summary>
        public bool SwitchMaster()
        {
            bModuleMaster = !bModuleMaster;
            byte[] ctrlCmd = new byte[]{170,
                                        85,
                                        Convert.ToByte(bModuleMaster)};
            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 11, ctrlCmd, 0);
            return bModuleMaster;
        }

        /// <summary>
        /// Sets bChimSingle to 1 when it is 0 and leaves any other value as it is. It turns the
        /// zero-based module index into the one-based value that ChimControl sends, and asks for
        /// single mode by passing 1. ChimControl's parameter named bChimSingle hides this field, so
        /// the byte sent is the argument 1, and the field only decides the return value.
        /// </summary>
        public byte CHIMSingleEnable(byte bModuleIdx)
        {
            if (bChimSingle == 0)
            {
                bChimSingle = 1;
            }

            // Zero-based to one-based: 0 becomes module 1, and index 3 becomes 4, which
            // ChimControl sends to all three modules.
            bModuleIdx++;
            ChimControl(bModuleIdx, 1);
            return bChimSingle;
        }

        public void CHIMSingleTestEnable(byte bModuleIdx)
        {
            if (bChimSingle == 0)
            {
                bChimSingle = 1;
            }

            bChimSingle = Convert.ToByte(!Convert.ToBoolean(bChimSingle));
            // Forces the 100R byte to 1 for the message sent next.
            bChim100REnabled = 1;

            bModuleIdx++;
            ChimControl(bModuleIdx, 1);
        }

        /// <summary>
        /// Flips bChimSineEnabled between 0 and 1 (any non-zero value becomes 0), sends the CHIM
        /// bytes to the given module with the single byte 0, and returns the new value. The other
        /// CHIM bytes go out unchanged, so load them with SetChimFlagsForMessage or
        /// ZeroChimFlagsForMessage first when they must match the device.
        /// </summary>
        public byte CHIMSineEnable(byte bModuleIdx)
        {
            if (bChimSineEnabled == 0)
            {
                bChimSineEnabled = 1;
            }
            else
            {
                bChimSineEnabled = 0;
            }

            bModuleIdx++;
            // The sine, 100R and connect toggles pass 0 as the single byte, whereas
            // CHIMSingleEnable and CHIMSingleTestEnable pass 1.
            ChimControl(bModuleIdx, 0);
            return bChimSineEnabled;
        }
        /// <summary>
        /// Same toggle-and-send pattern as CHIMSineEnable, applied to bChim100REnabled.
        /// </summary>
        public byte CHIM100REnable(byte bModuleIdx)
        {
            if (bChim100REnabled == 0)
            {
                bChim100REnabled = 1;
            }
            else
            {
                bChim100REnabled = 0;
            }

            bModuleIdx++;
            ChimControl(bModuleIdx, 0);
            return bChim100REnabled;
        }
        /// <summary>
        /// Same toggle-and-send pattern, applied to bChimConnected.
        /// </summary>
        public byte CHIMConnect(byte bModuleIdx)
        {
            if (bChimConnected == 0)
            {
                bChimConnected = 1;
            }
            else
            {
                bChimConnected = 0;
            }
            bModuleIdx++;
            ChimControl(bModuleIdx, 0);
            return bChimConnected;
        }

        /// <summary>
        /// Copies bits 0 to 3 of status word 3 of the chosen module (0, 1 or 2) into that module's
        /// flag array; other numbers change nothing. Word 3 comes from frame bytes 35 and 36 in
        /// ExecuteRxedMessages, so the flags reflect the last decoded reply. Example: a word of
        /// 0x000A gives false, true, false, true.
        /// </summary>
        public void GetChimFlags(int module)
        {
            if (module == 0)
            {
                module1ChimFlags[0] = Convert.ToBoolean((DevReadBackData.uiaStatusWords1[3] & 0x0001));
                module1ChimFlags[1] = Convert.ToBoolean((DevReadBackData.uiaStatusWords1[3] >> 1) & 0x01);
                module1ChimFlags[2] = Convert.ToBoolean((DevReadBackData.uiaStatusWords1[3] >> 2) & 0x01);
                module1ChimFlags[3] = Convert.ToBoolean((DevReadBackData.uiaStatusWords1[3] >> 3) & 0x01);
            }
            if (module == 1)
            {
                module2ChimFlags[0] = Convert.ToBoolean((DevReadBackData.uiaStatusWords2[3] & 0x0001));
                module2ChimFlags[1] = Convert.ToBoolean((DevReadBackData.uiaStatusWords2[3] >> 1) & 0x01);
                module2ChimFlags[2] = Convert.ToBoolean((DevReadBackData.uiaStatusWords2[3] >> 2) & 0x01);
                module2ChimFlags[3] = Convert.ToBoolean((DevReadBackData.uiaStatusWords2[3] >> 3) & 0x01);
            }
            if (module == 2)
            {
                module3ChimFlags[0] = Convert.ToBoolean((DevReadBackData.uiaStatusWords3[3] & 0x0001));
                module3ChimFlags[1] = Convert.ToBoolean((DevReadBackData.uiaStatusWords3[3] >> 1) & 0x01);
                module3ChimFlags[2] = Convert.ToBoolean((DevReadBackData.uiaStatusWords3[3] >> 2) & 0x01);
                module3ChimFlags[3] = Convert.ToBoolean((DevReadBackData.uiaStatusWords3[3] >> 3) & 0x01);
            }
        }

        /// <summary>
        /// Clears the five CHIM bytes, so the next ChimControl call sends 0 for the sine, 100R and
        /// connected bytes.
        /// </summary>
        public void ZeroChimFlagsForMessage()
        {
            bChimSineEnabled = 0;
            bChim100REnabled = 0;
            bChimConnected = 0;
            bChimSingle = 0;
            bMeasurementInProcess = 0;
        }

        /// <summary>
        /// Loads the CHIM bytes from the flags of module 0, 1 or 2: bit 0 to bChimConnected, bit 1
        /// to bChimSineEnabled, bit 2 to bChim100REnabled and bit 3 to bMeasurementInProcess.
        /// Calling GetChimFlags for the same module first makes them match the last reply; other
        /// numbers change nothing.
        /// </summary>
        public void SetChimFlagsForMessage(int Modulenumber)
        {
            if (Modulenumber == 0)
            {
                bChimConnected = Convert.ToByte(module1ChimFlags[0]);
                bChimSineEnabled = Convert.ToByte(module1ChimFlags[1]);
                bChim100REnabled = Convert.ToByte(module1ChimFlags[2]);
                bMeasurementInProcess = Convert.ToByte(module1ChimFlags[3]);
            }
            if (Modulenumber == 1)
            {
                bChimConnected = Convert.ToByte(module2ChimFlags[0]);
                bChimSineEnabled = Convert.ToByte(module2ChimFlags[1]);
                bChim100REnabled = Convert.ToByte(module2ChimFlags[2]);
                bMeasurementInProcess = Convert.ToByte(module2ChimFlags[3]);
            }
            if (Modulenumber == 2)
            {
                bChimConnected = Convert.ToByte(module3ChimFlags[0]);
                bChimSineEnabled = Convert.ToByte(module3ChimFlags[1]);
                bChim100REnabled = Convert.ToByte(module3ChimFlags[2]);
                bMeasurementInProcess = Convert.ToByte(module3ChimFlags[3]);
            }
        }

        /// <summary>
        /// Sends the seven-byte channel-10 payload {170, 85, module, sine, 100R, connected,
        /// single}, where the last byte is this method's bChimSingle argument, not the field of
        /// that name. bMeasurementInProcess is not part of the payload.
        /// </summary>
        public void ChimControl(byte bModuleIdx, byte bChimSingle)
        {
            byte[] ucaData = new byte[7];
            byte ucSensElementIdx = 0;
            ucaData[ucSensElementIdx++] = 170;
            ucaData[ucSensElementIdx++] = 85;
            ucaData[ucSensElementIdx++] = bModuleIdx;
            ucaData[ucSensElementIdx++] = bChimSineEnabled;
            ucaData[ucSensElementIdx++] = bChim100REnabled;
            ucaData[ucSensElementIdx++] = bChimConnected;
            ucaData[ucSensElementIdx++] = bChimSingle;
            // Module values up to 3, including 0, go out in one message as given; any larger value
            // sends the same payload three times, with the module byte set to 1, 2 and 3.
            if (bModuleIdx <= 3)
            {
                // Running debug function of single module
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 10, ucaData, 0);
            }
            else
            {
                // The module byte sits at index 2, after the two leading bytes, and it is the only
                // byte that changes between the three sends.
                ucaData[2] = 1;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 10, ucaData, 0);
                ucaData[2] = 2;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 10, ucaData, 0);
                ucaData[2] = 3;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 10, ucaData, 0);
            }
        }

        public void SwitchToObbetixProtocol()
        {
            SerialCom_LORBEBEX_01.TxMsg_JumpToObbetixProtocol(bDevAddr);
        }
        // Eeprom control
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            // Appends one row per byte with consecutive decimal addresses; a null array appends
            // nothing, and no size or duplicate check is made. Hex has no leading zero: bytes 0x41
            // and 0x0A at address 32 give rows 32/41/A/65 and 33/A/line feed/10 (address, hex,
            // ASCII, decimal).
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData tmpRow = new EepromData();
                    tmpRow.sAddress = (uiAddress + i).ToString();
                    tmpRow.sValHex = ((byte)baStatus[i]).ToString("X");
                    tmpRow.sValAscii = ((char)baStatus[i]).ToString();
                    tmpRow.sValDec = ((byte)baStatus[i]).ToString();
                    this.EepromData.EepromContent.Add(tmpRow);
                }
            }
        }

        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // Replaces the row at position bAddress, which is address bAddress only when the table
            // was filled from address 0 in order. A position at or beyond the row count is
            // ignored, so this method never grows the table.
            if (bAddress < EepromData.EepromContent.Count)
            {
                EepromData tmpRow = new EepromData();
                tmpRow.sAddress = bAddress.ToString();
                tmpRow.sValHex = ((byte)bVal).ToString("X");
                tmpRow.sValAscii = ((char)bVal).ToString();
                tmpRow.sValDec = ((byte)bVal).ToString();
                EepromData.EepromContent[bAddress] = tmpRow;
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // Clearing first means that every failure below returns false with an empty table
            // rather than a partial one.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;

            // If the file cannot be opened, the table stays empty, the helper is closed and the
            // result is false.
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // get data count in file 
                // if it exceeds the EEPROM size, returns false
                if (EepromFile.uiDataCount > Device_LORBEBEX_01.DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                // Each value must parse as a decimal byte from 0 to 255. Text such as 300 or 0x10
                // makes Convert.ToByte throw, and the catch empties the table, closes the file and
                // returns false. The address text and the decimal text are kept exactly as read.
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        EepromData tmpRow = new EepromData();
                        tmpRow.sAddress = EepromFile.saAddress[i];
                        tmpRow.sValHex = ((byte)Convert.ToByte(EepromFile.saValue[i])).ToString("X");
                        tmpRow.sValAscii = ((char)Convert.ToByte(EepromFile.saValue[i])).ToString();
                        tmpRow.sValDec = EepromFile.saValue[i];
                        this.EepromData.EepromContent.Add(tmpRow);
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
            else
            {
                this.EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }

        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            // Writes the header, then one line per row with its address, hex and decimal text; the
            // ASCII column is not written. Returns false when the file cannot be opened or any
            // step throws.
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    // Writing data from buffer to file
                    for (int uiDataIdx = 0; uiDataIdx < (EepromData.EepromContent.Count); uiDataIdx++)
                    {
                        // The same line-value slots are overwritten for each row before WriteData
                        // emits that row.
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eByteLoc].sVal = EepromData.EepromContent[uiDataIdx].sAddress;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eContentHex].sVal = EepromData.EepromContent[uiDataIdx].sValHex;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eContentDec].sVal = EepromData.EepromContent[uiDataIdx].sValDec;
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
        // Device data control

        public bool ReadDeviceData()
        {
            // Returns false and sends nothing while serial communication is disabled. Repeated
            // mode (bReadEndless with an interval above 0) enables tmrRead, opens the log and
            // sends the first round at once; otherwise one round runs, with the log opened and
            // closed around it.
            if (SerialCom_LORBEBEX_01.bSerialComEnabled)
            {
                if (bReadEndless && uiReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;

                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }

                    ChartLogInit();

                    // Immediate first round; tmrRead delivers the later rounds one interval apart.
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                    {
                        LogToFile.OpenFile(true);
                    }
                    // ReadAllData logs before it sends requests, so the single row written here
                    // carries values decoded from earlier replies, not from the requests this call
                    // sends.
                    ReadAllData();

                    if (bEnableLogToFile)
                    {
                        LogToFile.CloseFile();
                    }

                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public void ReadDeviceDataStop()
        {
            // The setter also sets tmrRead's interval to zero; tmrRead_Tick then sees bReadEndless
            // false and disables the timer.
            uiReadInterval = 0;
            bReadEndless = false;

            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        public void ReadAllData()
        {
            // Each axis gets its current time base truncated to whole seconds (12.75 becomes 12)
            // and its current y bound, before UpdateChart adds the new point.
            ucDeviceLORBEBEX.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceLORBEBEX.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceLORBEBEX.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            // The chart and the log use values already decoded. The requests below produce replies
            // that ExecuteRxedMessages handles on later ticks, so each round shows the data of the
            // round before.
            UpdateChart();
            LogDataToFile();

            // Requests channels 0 to 3; ReadJustOneModule uses the same numbers 0 to 2 for single
            // modules.
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 0, 0x00);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 1, 0x00);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 2, 0x00);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 3, 0x00);
        }

        public void ReadCalVoutAndDatedata()
        {
            // The reply is decoded under channel id 7 into the three calibration voltages, the
            // year, the week and the hardware revision.
            SerialCom_LORBEBEX_01.TxMsg_ReadCalVoutAndDateData(bDevAddr, 7);
        }

        public void ReadCountersToggleRelaysData()
        {
            // The reply is decoded under channel id 8 into uiRelCounInput1 to 3 and
            // uiRelCounOutput1 to 3.
            SerialCom_LORBEBEX_01.TxMsg_ReadCountersToggleRelaysData(bDevAddr, 8);
        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the timestamp in the current culture's default format; column i + 1
                // holds entry i of saMonitorReadBackValues.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                try
                {
                    // If saLogFileData has fewer columns than needed, the exception is swallowed,
                    // and the row is still written with the columns filled so far.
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

        public void EnableLog(bool bEnable, string path, string extension)
        {
            // Enabling builds a new log object and turns logging on only when ExistFile(path) is
            // true, writing the header first; otherwise the flag keeps its previous value.
            // Disabling clears the flag before closing and dropping the object, so no guarded log
            // access can reach the null reference.
            if (bEnable == true)
            {
                LogToFile = new LogFile_LORBEBEX_01(path, extension);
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
            // Turns serial communication on first, then blanks the four revision strings so old
            // text disappears until the replies arrive. The reply on channel id 12 fills the DSP
            // revision, and the one on id 6 fills the three module revisions.
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            DevReadBackData.sFWrevDsp = "";
            DevReadBackData.sFWrevModule1 = "";
            DevReadBackData.sFWrevModule2 = "";
            DevReadBackData.sFWrevModule3 = "";
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
        }

        public void ReadSerialNumber()
        {
            // Requests channel 7 (calibration voltages, date and hardware revision) and channel 9
            // (serial number string).
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Only changes the local address, and nothing is sent now; every later command and
            // request goes to the new address.
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            string text;

            // Fixed text built from constants; it does not depend on any reading from the device.
            text = Environment.NewLine +
                     "   Input Voltage :    8 - 32 Vdc   " + Environment.NewLine +
                     Environment.NewLine +
                     "   Output Current :                    800A         " + Environment.NewLine +
                     "   Nominal Output Power:               20kW " + Environment.NewLine +
                     Environment.NewLine +
                     "   Operational Temperature:            -20...70°C of ambient ";
            return text;
        }

        public void ReadEeprom()
        {
            EepromData.EepromContent.Clear();

            UInt32 uiTimeout = 200;
            for (byte i = 0; i < Device_LORBEBEX_01.DEV_EEPROM_LENGTH_IN_BYTES / Device_LORBEBEX_01.DEV_EEPROM_PAGE_LENGTH_IN_BYTES; i++)
            {
                Thread.Sleep(200);

                Thread.Sleep((int)uiTimeout / 5);
            }
        }

        public Boolean WriteEeprom(Boolean bDebugCustomerOnly)
        {
            byte[] data = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom tmpBlock = new Eeprom();
                tmpBlock.EepromContent = EepromData.EepromContent;

                for (int i = 0; i < tmpBlock.EepromContent.Count / 16; i++)
                {
                    for (int j = 0; j < data.Length; j++)
                    {
                        data[j] = Convert.ToByte(tmpBlock.EepromContent[j + 16 * i].sValDec);
                    }

                    Thread.Sleep(100);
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
            // Sends 16 writes of 16 bytes of 0xFF at byte addresses 0, 16, ..., 240. Each write
            // passes half the array length (8) as the length argument and bCustomerOnly last. The
            // two 40 ms sleeps after each write block the calling thread for about 1.3 s in total.
            byte[] data = new byte[16];

            for (int j = 0; j < data.Length; j++)
            {
                data[j] = 0xff;
            }

            for (int i = 0; i < 16; i++)
            {
                SerialCom_LORBEBEX_01.TxMsg_WriteEepromData(bDevAddr, (byte)(i * 16), (UInt16)(data.Length / 2), data, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {

        }

        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            // Chart numbers are one-based: 1 to 3 select elements 0 to 2, and 0 gives index -1,
            // which throws. Choosing a new source restarts the chart: x goes back to 0, all points
            // including the placeholder are removed, and the y bound resets.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            // A negative index keeps UpdateChart from adding points even while the series is
            // enabled.
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // Seconds per point: 500 ms gives 0.5, so the nth point appended after a restart sits
            // at x = n × 0.5.
            Double dTimeBase = uiReadInterval / 1000.0;
            System.GC.Collect();

            // A series gets a point only when it is enabled and points at a non-negative readback
            // index.
            if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[0].uiChartTimeBase += dTimeBase;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase,
                                            saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // The y bound becomes the value plus 1 when a larger value appears: 230 raises it
                // to 231. It never shrinks here, so one spike keeps the axis tall until the source
                // changes.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase += dTimeBase;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase,
                                            saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal));

                // Drops the oldest point once the count exceeds uiSeriesLength, so at most that
                // many points stay.
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }
            if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase += dTimeBase;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase,
                                            saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal));

                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            // The cap is the visible range in points plus 10 %, in integer arithmetic: a 60 s
            // range at 500 ms gives 60000 / 500 = 120, then 120 * 11 / 10 = 132. With an interval
            // of 0 the cap stays as it was. The cast to ushort wraps results above 65535.
            if (uiReadInterval > 0)
            {
                // keep 10% more points than the visible range as a buffer 
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uiChartRange * 1000) / uiReadInterval) * 11 / 10);
            }

            // Then drops the oldest points until the count equals the new cap. When the series is
            // already within the cap, the loop bound is zero or negative and nothing is removed.
            ushort tmpSeriesLength = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < tmpSeriesLength - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public byte GetUploadPowerModuleAddr(String sName)
        {
            // Matches the names of sPowerModuleUpload by exact, case-sensitive comparison.
            if (sName == sPowerModuleUpload[0])
            {
                return 1;
            }
            else if (sName == sPowerModuleUpload[1])
            {
                return 2;
            }
            else if (sName == sPowerModuleUpload[2])
            {
                return 3;
            }
            return 0;
        }

        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData, byte bModuleIdx)
        {
            // Pointers run in blocks of 48 words: module 1 adds 0, module 2 adds 48, module 3 adds
            // 96 and module 4 adds 144, so module 2 word 5 becomes 53 and module 4 word 3 becomes
            // 147. A module index above 4 sends the pointer unchanged.
            if (bModuleIdx <= 4)
            {
                uiCalibrPointer = (ushort)(((bModuleIdx - 1) * 48) + uiCalibrPointer);
            }
            // The pointer is cast to a byte, so sums above 255 wrap.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, (Byte)uiCalibrPointer, uiData);
        }

        public bool WriteSerialNumber(string sSN)
        {
            // A serial number has 13 digits. The first 8 and the last 5 are each split into high
            // and low 16-bit halves, stored in DSP words 2-3 and 0-1. For "1234567800042",
            // 12345678 gives 188 and 24910, and 00042 gives 0 and 42. Non-digit text, or any other
            // length, writes nothing and returns false.
            if (sSN.Length == 13 && UInt64.TryParse(sSN, out _))
            {
                string sser1 = sSN.Substring(0, 8);
                string sser2 = sSN.Substring(8, 5);
                // The low part goes first: words 0 and 1 get the high and low halves of the last
                // five digits, and since five digits are at most 99999, word 0 is 0 or 1. Words 2
                // and 3 then get the halves of the first eight digits, and UpdateCalibrationData
                // rebuilds the text from the four words in that order.
                WriteCalibrationConst((UInt16)0, (UInt16)((Convert.ToUInt32(sser2)) / 65536), 4);
                WriteCalibrationConst((UInt16)1, (UInt16)((Convert.ToUInt32(sser2)) % 65536), 4);
                WriteCalibrationConst((UInt16)2, (UInt16)((Convert.ToUInt32(sser1)) / 65536), 4);
                WriteCalibrationConst((UInt16)3, (UInt16)((Convert.ToUInt32(sser1)) % 65536), 4);
                return true;
            }
            return false;
        }

        public void WriteVouts(double[] calibDataPreparation, bool setZero)
        {
            // If any of the first three values is above 48, an error box is shown and no voltage
            // is sent; the array must have at least three elements.
            if (calibDataPreparation[0] > 48 || calibDataPreparation[1] > 48 || calibDataPreparation[2] > 48)
            {
                MessageBox.Show("Please do check calibration values. \n Values will not be set ! ", "Incorrect voltage was set", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Pointers 151 to 153 fall in the 144-based block as words 7 to 9, which
                // UpdateCalibrationData divides by 20 for the VCal strings. The 250 ms sleeps
                // space out the writes and block the calling thread.
                voutOneSet(calibDataPreparation[0]);
                Thread.Sleep(250);
                voutTwoSet(calibDataPreparation[1]);
                Thread.Sleep(250);
                voutThreeSet(calibDataPreparation[2]);
            }
            // Runs whether or not the voltages were accepted: after 500 ms it writes 0 to pointer
            // 154, where ResetCountersOnly writes 1.
            if (setZero)
            {
                Thread.Sleep(500);
                SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 154, 0);
            }
        }
        public void voutOneSet(double vout1)
        {
            // Pointer 151 is word 7 of the 144-based block; voutTwoSet and voutThreeSet use 152
            // and 153, words 8 and 9.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 151, vout1);
        }
        public void voutTwoSet(double vout2)
        {
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 152, vout2);
        }
        public void voutThreeSet(double vout3)
        {
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 153, vout3);
        }

        public void ResetCountersOnly()
        {
            // Pointer 154, word 10 of the 144-based block, with value 1; WriteVouts writes 0 there
            // when setZero is true.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 154, 1);
        }

        public void WriteCalibrationConstDefault(Byte bModuleIdx)
        {
            // Per-block command pointers are the block base plus a fixed offset; this one is base
            // + 42 (42, 90, 138, 186). WriteCalibrationConstToEeprom uses base + 43, and
            // EnableCalibrationMode uses base + 41 to enable and base + 40 to disable. Module
            // indexes other than 1 to 4 send nothing.
            switch (bModuleIdx)
            {
                case 1:                    
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 42, 0);
                    break;
                case 2:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 90, 0);
                    break;
                case 3:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 138, 0);
                    break;
                case 4:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 186, 0);
                    break;
            }
        }

        public void WriteCalibrationConstToEeprom(Byte bModuleIdx)
        {
            // Base + 43 for each block: 43, 91, 139, 187; other indexes send nothing.
            switch (bModuleIdx)
            {
                case 1:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 43, 0);
                    break;
                case 2:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 91, 0);
                    break;
                case 3:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 139, 0);
                    break;
                case 4:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 187, 0);
                    break;
            }
        }

        public void ReadAllCalibrationData(Byte bModuleIdx)
        {
            // Sends one read request per element of the matching readback array, at pointer block
            // base + i; module 3 element 4 is pointer 100. Replies come back under channel id 13
            // and are stored by UpdateCalibrationData. Other module indexes send nothing.
            byte bCalibrPointer = 0;
            switch (bModuleIdx)
            {
                case 1:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule1.Length; i++)
                    {
                        // The byte cast wraps sums above 255.
                        bCalibrPointer = (byte)(((bModuleIdx - 1) * 48) + i);
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
                case 2:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule2.Length; i++)
                    {
                        bCalibrPointer = (byte)(((bModuleIdx - 1) * 48) + i);
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
                case 3:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule3.Length; i++)
                    {
                        bCalibrPointer = (byte)(((bModuleIdx - 1) * 48) + i);
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
                case 4:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesDsp.Length; i++)
                    {
                        bCalibrPointer = (byte)(((bModuleIdx - 1) * 48) + i);
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
            }
        }

        public void UpdateCalibrationData(UInt16[] uiValue, Byte bCalibrPointer)
        {
            // The pointer range picks the block: 0-47 module 1, 48-95 module 2, 96-143 module 3,
            // and 144-188 the Dsp arrays; 189 and above are ignored. The block base is subtracted,
            // so pointer 100 lands at module 3 index 4. uiValue[0] goes to the plain array and
            // uiValue[1] to the matching Eeprom array, and each array is assigned back after its
            // element is set.
            if (bCalibrPointer < 189)
            {
                UInt16[] uiaTmp;
                if (bCalibrPointer < 48)
                {
                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesModule1;
                    uiaTmp[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule1 = uiaTmp;

                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesEepromModule1;
                    uiaTmp[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule1 = uiaTmp;
                }
                else if (bCalibrPointer < 96)
                {
                    // Subtracting the base turns the pointer into an index within the 48-word
                    // arrays.
                    bCalibrPointer -= 48;
                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesModule2;
                    uiaTmp[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule2 = uiaTmp;

                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesEepromModule2;
                    uiaTmp[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule2 = uiaTmp;
                }
                else if (bCalibrPointer < 144)
                {
                    bCalibrPointer -= 96;
                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesModule3;
                    uiaTmp[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule3 = uiaTmp;

                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesEepromModule3;
                    uiaTmp[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule3 = uiaTmp;
                }
                else if (bCalibrPointer < 192)
                {
                    bCalibrPointer -= 144;
                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesDsp;
                    uiaTmp[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesDsp = uiaTmp;

                    uiaTmp = DevReadBackData.uiaCalibrationConstantsValuesEepromDsp;
                    uiaTmp[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromDsp = uiaTmp;
                    // Every Dsp word rebuilds the serial number from words 2-3 (eight digits) and
                    // 0-1 (five digits): words 0, 42, 188 and 24910 give "12345678" + "00042".
                    // Numbers wider than the pad print in full, and until all four words have
                    // arrived the text mixes new and old values.
                    DevReadBackData.sSNFromCalibData = ((((ulong)uiaTmp[2]) << 16) + uiaTmp[3]).ToString("00000000") + ((((ulong)uiaTmp[0]) << 16) + uiaTmp[1]).ToString("00000");

                    // Words 7 to 9 become the VCal strings: the word divided by 20 with two
                    // decimals, so 480 gives 24.00.
                    double val = uiaTmp[7];
                    double val2 = uiaTmp[8];
                    double val3 = uiaTmp[9];
                    DevReadBackData.uiVCal1FromCaliData = (val / 20).ToString("0.00");
                    DevReadBackData.uiVCal2FromCaliData = (val2 / 20).ToString("0.00");
                    DevReadBackData.uiVCal3FromCaliData = (val3 / 20).ToString("0.00");

                    // Word 4 holds the year in its high byte and the week in its low byte: 0x0A05
                    // gives year 10 and week 5.
                    UInt16 ProdYearWeek = uiaTmp[4];
                    UInt16 ProdYearFromCalib = (UInt16)(ProdYearWeek >> 8);
                    UInt16 ProdWeekFromCalib = (UInt16)(ProdYearWeek & 0xFF);
                    DevReadBackData.sProdYearFromCalibData = ProdYearFromCalib.ToString();
                    DevReadBackData.sProdWeekFromCalibData = ProdWeekFromCalib.ToString();
                }
            }
        }

        public bool EnableCalibrationMode(byte bModuleIdx, bool doEnable)
        {
            // Enabling writes block base + 41 and disabling writes base + 40 (module 1: 41/40, 2:
            // 89/88, 3: 137/136, 4: 185/184). The local flag is set before sending and then
            // returned; any other index sends nothing and returns false.
            switch(bModuleIdx)
            {
                case 1:
                    if (doEnable)
                    {
                        bCalibrationModeModule1Enabled = true;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 41, 0);
                    }
                    else
                    {
                        bCalibrationModeModule1Enabled = false;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 40, 0);
                    }
                    return bCalibrationModeModule1Enabled;
                case 2:
                    if (doEnable)
                    {
                        bCalibrationModeModule2Enabled = true;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 89, 0);
                    }
                    else
                    {
                        bCalibrationModeModule2Enabled = false;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 88, 0);
                    }
                    return bCalibrationModeModule2Enabled;
                case 3:
                    if (doEnable)
                    {
                        bCalibrationModeModule3Enabled = true;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 137, 0);
                    }
                    else
                    {
                        bCalibrationModeModule3Enabled = false;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 136, 0);
                    }
                    return bCalibrationModeModule3Enabled;
                case 4:
                    if (doEnable)
                    {
                        bCalibrationModeDspEnabled = true;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 185, 0);
                    }
                    else
                    {
                        bCalibrationModeDspEnabled = false;
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 184, 0);
                    }
                    return bCalibrationModeDspEnabled;
                default:
                    return false;
            }
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Copying bReadEndless into IsEnabled lets the flag alone control polling: clearing it
            // elsewhere stops the timer on this tick, with no read sent.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        //One module request 

        public void ReadJustOneModule(int uiModuleID)
        {
            // Indexes 0 to 2 request channels 0 to 2; any other value sends nothing.
            switch (uiModuleID)
            {
                case 0:
                    SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 0, 0x00);
                    break;
                case 1:
                    SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 1, 0x00);
                    break;
                case 2:
                    SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 2, 0x00);
                    break;
            }
        }

        /// <summary>
        /// One queued reply. baData is the whole received frame: ExecuteRxedMessages reads the
        /// channel code from byte 6 and the payload fields from byte 8 on.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress, bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// The slot keeps the caller's array reference, not a copy, so the caller must not refill
        /// that array for a later message. The head wraps from 19 to 0; an event that finds the
        /// ring full is dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // The ring is full when the next head would meet the tail: with the tail at 5, it is
            // full once the head is at 4, and slot 4 stays empty.
            if ((bDeviceRxMsgEventsBufHead + 1) % Device_LORBEBEX_01.DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == Device_LORBEBEX_01.DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // When the enable flag is false, the timer stops, and this class never starts it
            // again; StopExecuteRxedMessage stops it directly.
            if(bRxMsgExecuteThreadEnable)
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
            // Stops both timers. ReadDeviceData can restart tmrRead by setting IsEnabled, but
            // nothing in this class restarts tmrExecuteRxedData.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        public void ExecuteRxedMessages()       // Called from GUI
        {
            byte bChannel_code = 0, bChannel_id = 0;
            UInt16 uiData = 0;
            UInt32 uiData32 = 0;
            double retVoltage = 0;
            
            // Handles at most one frame per call and then advances the tail, whatever the channel
            // was, so unknown frames are consumed too. If a decode step throws, the tail is not
            // advanced, and the same frame is tried again on the next call.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)       // New data from FIFO present?
            {
                // Byte 6 below 230 marks the data channels decoded here; 230 and above go to the
                // calibration, debug and bootloader handling in the else branch. Channel id 3 has
                // a different meaning in the two branches.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bChannel_code = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]; // Byte containing channel code
                    bool bChannelFound = false;
                    // The code is mapped to a channel id through the first 16 entries of
                    // Protocol_LORBEBEX_01.saChannels, and the first match wins.
                    for (int i = 0; i < 16; i++)
                    {
                        if (bChannel_code == Protocol_LORBEBEX_01.saChannels[i].bChannel_code)
                        {
                            bChannel_id = Protocol_LORBEBEX_01.saChannels[i].bChannel_id;
                            bChannelFound = true;
                            break;
                        }
                    }
                    // A code with no table entry is skipped, but the frame is still consumed.
                    if (bChannelFound)
                    {
                        switch (bChannel_id)
                        {
                            case 0:
                                {
                                    UInt16[] uiTmp = new UInt16[4];
                                    // Module layout from byte 8: six big-endian 16-bit values
                                    // (three input voltages, output voltage, current,
                                    // temperature), a 32-bit Rchim at 20-23, Vchim at 24-25, two
                                    // status words at 26-29, then the state byte at 30 and the
                                    // shutdown state at 31. Status words 2 and 3 follow from bytes
                                    // 33-36, so a frame needs at least 37 bytes.
                                    int idx = /*DATA_BUFFER_POS*/8;
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    // Input voltages are the raw value / 20: 4800 gives 240.0.
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin12_1 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin12_1].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin23_1 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin23_1].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin31_1 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin31_1].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    // Output voltage and current are the raw value / 1000: 24000
                                    // gives 24.0.
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiVout_1 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vout_1].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiIout_1 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Iout_1].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    // Temperature is a signed 16-bit value / 100: raw 0xFF38 is
                                    // -200 as a short and gives -2, printed here without a fixed
                                    // format.
                                    retVoltage = (double)((short)uiData / 100.0);
                                    DevReadBackData.uiTsec_1 = retVoltage.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Tsec_1].sVal = retVoltage.ToString();
                                    }
                                    // Bytes 20 to 23 form a 32-bit value, most significant byte
                                    // first.
                                    uiData32 = (UInt32)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 24) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 16) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    DevReadBackData.uiRchim1 = uiData32.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Rchim1].sVal = uiData32.ToString();
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    // Decimal division by 10 keeps one exact decimal place: 123
                                    // gives 12.3. This value is not written to the log.
                                    decimal dVal = uiData;
                                    dVal = dVal / 10;
                                    DevReadBackData.uiVchim1 = dVal.ToString("0.0");
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[1] = uiData;

                                    // The status words are logged as one hex number with word 1 on
                                    // top: words 0x0004 and 0x0001 give 10004.
                                    uiData32 = (UInt32)((uiTmp[1] << 16) + uiTmp[0]);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.state1].sVal = uiData32.ToString("x");
                                    }

                                    // The state and shutdown state are single bytes stored as
                                    // numbers and logged in decimal.
                                    DevReadBackData.uiState1 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.mainState1].sVal = DevReadBackData.uiState1.ToString();
                                    }
                                    DevReadBackData.uiShutDownState1 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.shutdownState1].sVal = DevReadBackData.uiShutDownState1.ToString();
                                    }
                                    // Status words 2 and 3 come from the fixed bytes 33-34 and
                                    // 35-36, low byte first, unlike the fields above. Word 3 is
                                    // the one GetChimFlags reads.
                                    UInt16 uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);

                                    uiTmp[2] = uitmp;
                                    uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);
                                    uiTmp[3] = uitmp;
                                    // A new array is assigned on each frame, so a reference to the
                                    // previous status array keeps the old values.
                                    DevReadBackData.uiaStatusWords1 = uiTmp;
                                    
                                }
                                break;
                            case 1:
                                {
                                    UInt16[] uiTmp = new UInt16[4];
                                    // Same layout as module 1, written to the module 2 fields and
                                    // log columns.
                                    int idx = /*DATA_BUFFER_POS*/8;
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin12_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin12_2].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin23_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin23_2].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin31_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin31_2].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiVout_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vout_2].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiIout_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Iout_2].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((short)uiData / 100.0);
                                    DevReadBackData.uiTsec_2 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Tsec_2].sVal = retVoltage.ToString();
                                    }
                                    uiData32 = (UInt32)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 24) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 16) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    DevReadBackData.uiRchim2 = uiData32.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Rchim2].sVal = uiData32.ToString();
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    decimal dVal = uiData;
                                    dVal = dVal / 10;
                                    DevReadBackData.uiVchim2 = dVal.ToString("0.0");
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[1] = uiData;

                                    uiData32 = (UInt32)((uiTmp[1] << 16) + uiTmp[0]);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.state2].sVal = uiData32.ToString("x");
                                    }
                                    DevReadBackData.uiState2 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.mainState2].sVal = DevReadBackData.uiState2.ToString();
                                    }
                                    DevReadBackData.uiShutDownState2 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.shutdownState2].sVal = DevReadBackData.uiShutDownState2.ToString();
                                    }

                                    UInt16 uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);

                                    uiTmp[2] = uitmp;
                                    uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);
                                    uiTmp[3] = uitmp;
                                    DevReadBackData.uiaStatusWords2 = uiTmp;
                                }
                                break;
                            case 2:
                                {
                                    UInt16[] uiTmp = new UInt16[4];
                                    // Same layout as module 1, written to the module 3 fields and
                                    // log columns.
                                    int idx = /*DATA_BUFFER_POS*/8;
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin12_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin12_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin23_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin23_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 20.0);
                                    DevReadBackData.uiVin31_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vin31_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiVout_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Vout_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((double)uiData / 1000.0);
                                    DevReadBackData.uiIout_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Iout_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (double)((short)uiData / 100.0);
                                    DevReadBackData.uiTsec_3 = retVoltage.ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Tsec_3].sVal = retVoltage.ToString("0.0");
                                    }
                                    uiData32 = (UInt32)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 24) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 16) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt32)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    DevReadBackData.uiRchim3 = uiData32.ToString();
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Rchim3].sVal = uiData32.ToString();
                                    }
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    decimal dVal = uiData;
                                    dVal = dVal / 10;
                                    DevReadBackData.uiVchim3 = dVal.ToString("0.0");
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[1] = uiData;
                                    DevReadBackData.uiaStatusWords3 = uiTmp;

                                    uiData32 = (UInt32)((uiTmp[1] << 16) + uiTmp[0]);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.state3].sVal = uiData32.ToString("x");
                                    }

                                    DevReadBackData.uiState3 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.mainState3].sVal = DevReadBackData.uiState3.ToString();
                                    }
                                    DevReadBackData.uiShutDownState3 = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++];
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.shutdownState3].sVal = DevReadBackData.uiShutDownState3.ToString();
                                    }

                                    UInt16 uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);

                                    uiTmp[2] = uitmp;
                                    uitmp = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);
                                    uiTmp[3] = uitmp;
                                    DevReadBackData.uiaStatusWords3 = uiTmp;
                                }
                                break;
                            case 3:
                                {
                                    UInt16[] uiTmp = new UInt16[4];
                                    // DSP layout: the uiaStatusFaultDspWord pair comes high half
                                    // first (bytes 8-9 into element 1, bytes 10-11 into element
                                    // 0). Then come the global word at 12-13 and status word 4 at
                                    // 14-15, each in element 0 with element 1 cleared.
                                    int idx = /*DATA_BUFFER_POS*/8;
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[1] = uiData;

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;
                                    DevReadBackData.uiaStatusFaultDspWord = uiTmp;
                                    uiTmp = new UInt16[4];

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;
                                    uiTmp[1] = 0;

                                    DevReadBackData.uiaStatusGlobalDspWord = uiTmp;
                                    uiTmp = new UInt16[4];

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    uiTmp[0] = uiData;
                                    uiTmp[1] = 0;
                                    DevReadBackData.uiaStatusWords4 = uiTmp;

                                    // temperatures
                                    idx = /*DATA_BUFFER_POS + */16;
                                    // Two signed temperatures at bytes 16-17 and 18-19, in tenths:
                                    // raw 250 gives 25.0, and 0xFFF6 gives -1.0.
                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (short)(uiData);
                                    DevReadBackData.uiTrtd_1 = (retVoltage / 10.0).ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Trtd_1].sVal = (retVoltage / 10.0).ToString("0.0");
                                    }

                                    uiData = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++] << 8) + (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[idx++]));
                                    retVoltage = (short)(uiData);
                                    DevReadBackData.uiTcontroller_1 = (retVoltage / 10.0).ToString("0.0");
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Tcontroller_1].sVal = (retVoltage / 10.0).ToString("0.0");
                                    }

                                    // The main status is the single byte at index 29.
                                    DevReadBackData.uiMainStatus = (UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[29];
                                }
                                break;
                            case 12:
                                // Parsing of revision, serial number, calibration and counter
                                // replies is left to SerialCom_LORBEBEX_01; the channel code it
                                // returns through out is not used afterwards.
                                DevReadBackData.sFWrevDsp = SerialCom_LORBEBEX_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel_code);
                                break;
                            case 6:
                                {
                                    // Elements 0 to 2 of the result belong to modules 1 to 3.
                                    string[] saModuleRevisions = SerialCom_LORBEBEX_01.RxMsg_SendFwModuleValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel_code);
                                    DevReadBackData.sFWrevModule1 = saModuleRevisions[0];
                                    DevReadBackData.sFWrevModule2 = saModuleRevisions[1];
                                    DevReadBackData.sFWrevModule3 = saModuleRevisions[2];
                                }
                                break;
                            case 9:
                                DevReadBackData.sSN = SerialCom_LORBEBEX_01.RxMsg_ReadSerialNumber(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel_code);
                                break;
                            case 7:
                                {
                                    // Result order: three calibration voltages, year, week,
                                    // hardware revision.
                                    double[] daCalData = SerialCom_LORBEBEX_01.RxMsg_ReadCalVoutAndDateData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    DevReadBackData.uiVCal1 = daCalData[0].ToString();
                                    DevReadBackData.uiVCal2 = daCalData[1].ToString();
                                    DevReadBackData.uiVCal3 = daCalData[2].ToString();
                                    DevReadBackData.uiCalYear = daCalData[3].ToString();
                                    DevReadBackData.uiCalWeek = daCalData[4].ToString();
                                    DevReadBackData.hwRevision = daCalData[5].ToString();
                                }
                                break;
                            case 8:
                                {
                                    // Result order: input counters 1 to 3, then output counters 1
                                    // to 3.
                                    UInt32[] uiaCounters = SerialCom_LORBEBEX_01.RxMsg_ReadCountersToggleRelaysData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    DevReadBackData.uiRelCounInput1 = uiaCounters[0].ToString();
                                    DevReadBackData.uiRelCounInput2 = uiaCounters[1].ToString();
                                    DevReadBackData.uiRelCounInput3 = uiaCounters[2].ToString();
                                    DevReadBackData.uiRelCounOutput1 = uiaCounters[3].ToString();
                                    DevReadBackData.uiRelCounOutput2 = uiaCounters[4].ToString();
                                    DevReadBackData.uiRelCounOutput3 = uiaCounters[5].ToString();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // In this branch, a code without a table entry leaves bChannel_id at 0, which
                    // has no case below, so the frame is only consumed.
                    bChannel_code = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 16; i++)
                    {
                        if (bChannel_code == Protocol_LORBEBEX_01.saChannels[i].bChannel_code)
                        {
                            bChannel_id = Protocol_LORBEBEX_01.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    switch (bChannel_id)
                    {
                        case 13:
                            {
                                byte bCalibrPointer;
                                // Each reply names its own pointer, so replies may arrive in any
                                // order, and UpdateCalibrationData places each value by that
                                // pointer.
                                UInt16[] uiValue = SerialCom_LORBEBEX_01.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel_code, out bCalibrPointer);
                                UpdateCalibrationData(uiValue, bCalibrPointer);
                            }
                            break;
                        case 3:
                            {
                                DevReadBackData.uiaDebugStatusWords = SerialCom_LORBEBEX_01.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bChannel_code);
                            }
                            break;
                        case 14:
                            // Replies with id 14 go to Bootloader only while broadcast is off;
                            // replies with id 15 go to the power-module bootloader whenever it is
                            // set.
                            if (Bootloader != null && bBroadCastEnabled == false)
                            {
                                Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;
                        case 15:
                            if (BootloaderPowerModule != null)
                            {
                                BootloaderPowerModule.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Advances the tail and wraps it from 19 to 0 once the frame is handled.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == Device_LORBEBEX_01.DEV_RX_BUF_SIZE)
                {
                    bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }

        public string ConvertToText()
        {
            string result;
            result = "abc";
            return result;
        }

        public override void DoEvents()
        {
            ucDeviceLORBEBEX.DoEvents();
        }

        public override void StopCommunication()
        {
            // Stops polling first when it is running and calls the control's ReadBackEnable, then
            // turns off serial communication and the read and write thread flags.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceLORBEBEX.ReadBackEnable();
            }

            SerialCom_LORBEBEX_01.EnableSerialCom(false);
            SerialCom_LORBEBEX_01.bReadThreadEnable = false;
            SerialCom_LORBEBEX_01.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Same shutdown of serial communication as StopCommunication, without stopping the
            // polling timer; a failure while closing the log is ignored.
            SerialCom_LORBEBEX_01.EnableSerialCom(false);
            SerialCom_LORBEBEX_01.bReadThreadEnable = false;
            SerialCom_LORBEBEX_01.bWriteThreadEnable = false;
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch { }
        }

        public override void EnableCommunication()
        {
            // Serial communication is switched on before the base class's enable step runs.
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            base.EnableCommunication();
        }

        public override string[] GetMonitorReadBackValuesNames()
        {
            // Names in saMonitorReadBackValues order, one per entry.
            string[] sValNames = new string[saMonitorReadBackValues.Length];
            for (byte i = 0; i < sValNames.Length; i++)
            {
                sValNames[i] = saMonitorReadBackValues[i].sValName;
            }
            return sValNames;
        }

        public override string[] GetMonitorReadBackValues()
        {
            // Returns 18 strings: the input voltages of modules 1 and 2, paired by phase, then
            // output voltage, output current, temperature and Rchim for modules 1 to 3.
            return new string[]{DevReadBackData.uiVin12_1, DevReadBackData.uiVin12_2,
                                DevReadBackData.uiVin23_1, DevReadBackData.uiVin23_2,
                                DevReadBackData.uiVin31_1, DevReadBackData.uiVin31_2,
                                DevReadBackData.uiVout_1 , DevReadBackData.uiVout_2 , DevReadBackData.uiVout_3, 
                                DevReadBackData.uiIout_1, DevReadBackData.uiIout_2, DevReadBackData.uiIout_3,
                                DevReadBackData.uiTsec_1, DevReadBackData.uiTsec_2, DevReadBackData.uiTsec_3,
                                DevReadBackData.uiRchim1, DevReadBackData.uiRchim2, DevReadBackData.uiRchim3};
        }

        public override void UpdateReadInterval()
        {
            ushort uiIdx = 0;
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Clear();
            // "once" is always the first entry and is never parsed as a number, because the loops
            // below start after it; Convert.ToUInt16 would throw on that text.
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiIdx++]);

            // Faster links allow shorter intervals: above 200000 baud all entries are listed,
            // above 100000 only 500 ms or more, above 1000 only 2000 ms or more, and otherwise
            // just "once". At 115200 baud the list is once, 500, 1000, 2000, 5000.
            if (COMport.BaudRate > 200000)
            {
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    }
                }
            }
            // Selects the first entry, "once", after every rebuild.
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.SelectedIndex = 0;

            base.UpdateReadInterval();
        }

        public override string[] RenameTabs()
        {
            // Six tab captions in display order.
            return new string[] { "Info", "Monitor", "Upload","Settings", "Calibration","Debug"};
        }
    }
}
