/*
 * Drives one device with three modules and a DSP through the static SerialCom_LORBEBEX_01
 * transport. Public methods build request frames, such as channel reads, writes starting with 0xAA
 * 0x55, calibration pointer writes and EEPROM blocks, and send them to bDevAddr. AddRxedEvent
 * queues replies in a ring of events held by each instance. A 10 ms DispatcherTimer takes one
 * event per tick in ExecuteRxedMessages and decodes it into DevReadBackData, the log columns or
 * the calibration arrays, or passes it to a bootloader. A second timer repeats ReadAllData every
 * uiReadInterval while bReadEndless is set, feeding the three chart series and the log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.IO.Ports;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;

namespace JalraRen.LORBEBEX_01
{
    public class Device_LORBEBEX_01 : Device_Template
    {
        private bool bOutputEnabled = false;
        private bool bReverseDirection = false;
        private byte bPwmDuty = 0;
        private bool _bCustomerOnly = false;

        /// <summary>
        /// public functions and parameters
        /// </summary> 
        public LogFile_LORBEBEX_01 LogToFile = new LogFile_LORBEBEX_01();
        /// <summary>
        /// Shared by import and export. Each call sets sFilePath before opening, so one device
        /// cannot run the two at the same time.
        /// </summary>
        public EepromFile_LORBEBEX_01 EepromFile = new EepromFile_LORBEBEX_01();
        private bool _bReadEndless = false;
        private bool _bLockThread = true;
        /// <summary>
        /// Stays 0 until DeviceInitialize sets 1000; ReadDeviceDataStop puts it back to 0.
        /// </summary>
        private ushort _uiReadInterval = 0;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        private bool _bDisableFan = false;
        public bool _bEnableLogToFile = false;
        private bool _bBroadCastEnabled = false;
        private bool bModuleMaster = false;
        /// <summary>
        /// These four bytes go into every ChimControl frame, whichever CHIM method changed one of
        /// them. Each method toggles its byte between 0 and 1.
        /// </summary>
        private byte bChimSineEnabled = 0;
        private byte bChim100REnabled = 0;
        private byte bChimConnected = 0;
        private byte bChimSingle = 0;

        /// <summary>
        /// Replies on the bootloader channels reach these objects only when they are assigned;
        /// while they are null, those replies are consumed and dropped.
        /// </summary>
        public Bootloader_LORBEBEX_01 Bootloader;
        public Bootloader_LORBEBEX_01_PowerModule BootloaderPowerModule;
        public Thread RxMsgExecuteThread = null;

        /// <summary>
        /// Ring indices for saDeviceRxMsgEventsBuf. AddRxedEvent moves the head,
        /// ExecuteRxedMessages moves the tail, and both wrap at DEV_TX_BUF_SIZE. One slot always
        /// stays empty so that full can be told from empty, which means at most 19 events wait at
        /// once.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// ReadDeviceData reads it to choose between continuous and single reads, and tmrRead_Tick
        /// reads it on every tick. StopCommunication uses it to decide whether continuous reading
        /// must be stopped first.
        /// </summary>
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }

        /// <summary>
        /// Besides setting the timer, this value is the time step in UpdateChart and the divisor in
        /// SetSeriesLength. Changing it during a run keeps the old series length until
        /// SetSeriesLength is called again.
        /// </summary>
        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }
            set
            {
                _uiReadInterval = value;
                // Converts milliseconds to a TimeSpan. For example, 2500 gives 2 s plus 500 ms.
                // Setting 0 leaves the DispatcherTimer with a zero interval.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }

        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }

        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }

        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }

        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }

        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }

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

        /// <summary>
        /// EnableLog sets this only after the header has been written, and clears it before
        /// LogToFile is closed and set to null.
        /// </summary>
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        /// <summary>
        /// Passed unchanged as the last argument of every EEPROM write in ClearEeprom.
        /// </summary>
        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }

        /// <summary>
        /// While this is true, ExecuteRxedMessages does not pass BLD_CURR_WRITE replies to
        /// Bootloader; the power-module bootloader is not affected.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// Hides the base property of the same name and returns this class's array; code using the
        /// base type still gets the base array.
        /// </summary>
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }
        

        /// <summary>
        /// This field hides the base sReadIntervals and has no "custom" entry, so
        /// UpdateReadInterval can convert every entry after "once" with ToUInt16. Code holding a
        /// Device_Template reference still sees the base array.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = new string[] {
            "Vin L12",
            "Vin L23",
            "Vin L31",
            "Vout",
            "Iout",
            "Vint",
            "Freq L12",
            "Freq L23"
        };
        public string[] sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB (Service Only)" };
        public string[] sCommunicationCANSpeed = new string[] { "125", "250", "500" };
        public string[] sTempSensorList = new string[] { "NC", "PT1000", "KTY83/122", "KTY84/130", "KTY84/150", "NA", "NA", "Not Present" };
        public string[] sExtendedMessagesModeList = new string[] { "Disabled", "Enabled" };

        /// <summary>
        /// Entry 0 means no change, and entry n stands for n × 50; for example, index 4 is "200".
        /// </summary>
        public string[] sConfTimeoutAlarm = new string[] {
            "No Change","50", "100","150", "200","250", "300","350", "400","450", "500","550", "600","650", "700","750", "800","850", "900","950", "1000"
        };
        /// <summary>
        /// Same layout in steps of 0,1, written with a decimal comma: index n is n × 0,1, so index
        /// 12 is "1,2". The next two lists follow it exactly.
        /// </summary>
        public string[] sConfAccelerationTime = new string[] {
            "No Change","0,1", "0,2","0,3", "0,4","0,5", "0,6","0,7", "0,8","0,9", "1,0","1,1", "1,2","1,3", "1,4","1,5", "1,6","1,7", "1,8","1,9", "2,0"
        };
        public string[] sConfDecelerationTime = new string[] {
            "No Change","0,1", "0,2","0,3", "0,4","0,5", "0,6","0,7", "0,8","0,9", "1,0","1,1", "1,2","1,3", "1,4","1,5", "1,6","1,7", "1,8","1,9", "2,0"
        };
        public string[] sConfStopInversionTime = new string[] {
            "No Change","0,1", "0,2","0,3", "0,4","0,5", "0,6","0,7", "0,8","0,9", "1,0","1,1", "1,2","1,3", "1,4","1,5", "1,6","1,7", "1,8","1,9", "2,0"
        };
        /// <summary>
        /// From here on, "No Change" is the last entry instead of the first, so its index differs
        /// from list to list: 5 here, 6 for the PWM frequencies and 2 for each of the three lists
        /// after that.
        /// </summary>
        public string[] sConfTempSensor = new string[] {
            "Not present","N.C.", "KTY83","KTY84","PT1000","No Change"
        };
        public string[] sConfPwmLineFreq = new string[] {
            "200","250", "300","350", "400","480","No Change"
        };
        public string[] sConf2EnableStatorMissingError = new string[] {
            "Disabled","Enabled","No Change"
        };
        public string[] sConf2LogicVoltageSourceSelection = new string[] {
            "Mainpower busbar","External Aux V+","No Change"
        };
        public string[] sConf2JoystickEnableInputBehaviour = new string[] {
            "Push button","N.O. dry contact","No Change"
        };
        /// <summary>
        /// GetUploadPowerModuleAddr turns the first three names into 1, 2 and 3, and "All" into 0.
        /// </summary>
        public string[] sPowerModuleUpload = new string[] {
            "Module1", "Module2", "Module3", "All"
        };
        public string[] sPowerModuleUploadCalib = new string[] {
            "Module1", "Module2", "Module3"
        };

        public byte[] baConfigData = new byte[8];
        /// <summary>
        /// Both timers are created with the object, so they belong to the dispatcher of the thread
        /// that constructs the device, and their Tick handlers run on that thread.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// This struct hides the base ChartSeries and is the element type of saChartSeries. Its
        /// fields are changed through the array index, which updates the stored element; changing a
        /// local copy would have no effect.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase,bool _bSeriesEnabled)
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
        /// The members follow saMonitorReadBackValues one for one, 39 in all. For example, eIout_2
        /// is 10 and selects the entry named "eIout_2".
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVin12_1 = 0,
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
        };

        /// <summary>
        /// Indexes 0 to 2 are charts 1 to 3; SetChartSeriesSource and SetSeriesLength take the
        /// 1-based chart number and subtract 1.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[] {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false)
        };

        public bool bEnable2ndCOM = false;

        /// <summary>
        /// These calibration-mode flags are kept only on the GUI side; EnableCalibrationMode flips
        /// one of them and sends the matching open or close command.
        /// </summary>
        public bool bCalibrationModeModule1Enabled = false;
        public bool bCalibrationModeModule2Enabled = false;
        public bool bCalibrationModeModule3Enabled = false;
        public bool bCalibrationModeDspEnabled = false;

        public ushort uiInputInterfaceSelection = 0;
        public ushort uiExtendedCANMsgEnabled = 0;
        public ushort uiCANBusSpeedSelection = 0;

        private ushort uiControlWord = 0;
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Hides the base MonitorReadBackValue and stores its value as dVal. UpdateChart reads dVal
        /// through a chart's source index, and LogDataToFile writes every dVal into log columns 1
        /// onward, in array order.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double dVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _dVal, ushort _uiChartIdx,bool _bShowInChart)
            {
                sValName = _sValName;
                dVal = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }

        /// <summary>
        /// The display names here are written eRchim1, eVcal1 and so on, without the underscore
        /// used in eReadbackValueIdx, but the order is the same.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[]
        {
            new MonitorReadBackValue("eVin12_1",   0,0,false),
            new MonitorReadBackValue("eVin23_1",   0,0,false),
            new MonitorReadBackValue("eVin31_1",   0,0,false),
            new MonitorReadBackValue("eVout_1",    0,0,false),
            new MonitorReadBackValue("eIout_1",    0,0,false),
            new MonitorReadBackValue("eTsec_1",    0,0,false),

            new MonitorReadBackValue("eVin12_2",   0,0,false),
            new MonitorReadBackValue("eVin23_2",   0,0,false),
            new MonitorReadBackValue("eVin31_2",   0,0,false),
            new MonitorReadBackValue("eVout_2",    0,0,false),
            new MonitorReadBackValue("eIout_2",    0,0,false),
            new MonitorReadBackValue("eTsec_2",    0,0,false),

            new MonitorReadBackValue("eVin12_3",   0,0,false),
            new MonitorReadBackValue("eVin23_3",   0,0,false),
            new MonitorReadBackValue("eVin31_3",   0,0,false),
            new MonitorReadBackValue("eVout_3",    0,0,false),
            new MonitorReadBackValue("eIout_3",    0,0,false),
            new MonitorReadBackValue("eTsec_3",    0,0,false),

            new MonitorReadBackValue("eTrtd_1",    0,0,false),
            new MonitorReadBackValue("eTcontrol_1",0,0,false),
            new MonitorReadBackValue("eTrtd_2",    0,0,false),
            new MonitorReadBackValue("eTcontrol_2",0,0,false),

            new MonitorReadBackValue("eRchim1",    0,0,false),
            new MonitorReadBackValue("eRchim2",    0,0,false),
            new MonitorReadBackValue("eRchim3",    0,0,false),

            new MonitorReadBackValue("eVchim1",    0,0,false),
            new MonitorReadBackValue("eVchim2",    0,0,false),
            new MonitorReadBackValue("eVchim3",    0,0,false),

            new MonitorReadBackValue("eVcal1",     0,0,false),
            new MonitorReadBackValue("eVcal2",     0,0,false),
            new MonitorReadBackValue("eVcal3",     0,0,false),

            new MonitorReadBackValue("eRelCounInput1",  0,0,false),
            new MonitorReadBackValue("eRelCounInput2",  0,0,false),
            new MonitorReadBackValue("eRelCounInput3",  0,0,false),

            new MonitorReadBackValue("eRelCounOutput1",  0,0,false),
            new MonitorReadBackValue("eRelCounOutput2",  0,0,false),
            new MonitorReadBackValue("eRelCounOutput3",  0,0,false),

            new MonitorReadBackValue("eCalWeek",    0,0,false),
            new MonitorReadBackValue("eCalYear",    0,0,false)
        };

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// public and private variables
        /// </summary>

        public const byte DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// Sizes both the static saTxMessageBuf and the ring of received events below.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Static, so one array is shared by every instance of this class.
        /// </summary>
        public static Protocol_LORBEBEX_01.RxMessage[] saTxMessageBuf = new Protocol_LORBEBEX_01.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Each element is a struct, so AddRxedEvent writes the fields of the stored slot directly
        /// through the index.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_TX_BUF_SIZE];
        /// <summary>
        /// ReadEeprom walks only the first DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART bytes, while
        /// ClearEeprom writes the full 0x100.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32; //bytes     

        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = true;
        /// <summary>
        /// //Constructor for Device used in Bootloader methods
        /// </summary>
        public Device_LORBEBEX_01(ucDevice_LORBEBEX_01 ucDev, byte bDeviceAddress)
        {
            // Setting bDevAddr raises PropertyChanged, but CallChangeAddress is not assigned yet,
            // so no callback runs. An address of 0 equals the default and changes nothing.
            bDevAddr = bDeviceAddress;
           
            DeviceInitialize();
            // A null ucDev gets a new default control. The cast that follows requires the control
            // to be a ucDevice_LORBEBEX_01.
            ucDevice = ucDev ?? new ucDevice_LORBEBEX_01();
            ucDeviceLORBEBEX = (ucDevice_LORBEBEX_01)ucDevice;
        }

        private ucDevice_LORBEBEX_01 ucDeviceLORBEBEX;
        /// <summary>
        /// The user control is built with a reference to this device after DeviceInitialize, so the
        /// timers already exist when the control starts using the device.
        /// </summary>
        public Device_LORBEBEX_01(string sDeviceName, byte bDevId,  byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            
            DeviceInitialize();
            ucDevice = new ucDevice_LORBEBEX_01(this, sDeviceName, bDevId, bDeviceAddress);            
            ucDeviceLORBEBEX = (ucDevice_LORBEBEX_01)ucDevice;
        }
        

        /// <summary>
        /// Call this once per instance: each call adds another Tick handler to both timers, so a
        /// second call would run each handler twice per tick.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;            

            // tmrRead_Tick is attached before the timer starts; the handler itself decides on each
            // tick whether reading continues.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            // Start followed by IsEnabled=false leaves periodic reading disabled until
            // ReadDeviceData turns it on.
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // This raises the priority of the dispatcher thread that owns the timer, which is the
            // UI thread that created this object.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            // Goes through the property, which sets tmrRead to 1 s again. The same value is also
            // what UpdateChart and SetSeriesLength use.
            uiReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            // Each series starts with a single placeholder point at (-1,-1).
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }
        
        public override void SelectTab(byte bIdx)
        {
            // The index is stored only after the control has switched, so bLastSelectedTab follows
            // what the control was asked to show.
            ucDeviceLORBEBEX.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return (byte) ucDeviceLORBEBEX.GetSelectedTab();
        }

        public void SetModules(bool bModule1In, bool bModule1Out, bool bModule2In, bool bModule2Out, bool bModule3In, bool bModule3Out)
        {
            // Eight bytes: the two marker bytes, then 0 or 1 for each flag. Convert.ToByte maps
            // true to 1 and false to 0.
            byte[] data = new byte[8];
            byte i = 0;
            // Every write frame begins with the 0xAA 0x55 marker, followed by its payload. Here
            // the order is all three inputs, then all three outputs, which differs from the order
            // of the parameters.
            data[i++] = 0xAA;
            data[i++] = 0x55;
            data[i++] = System.Convert.ToByte(bModule1In);
            data[i++] = System.Convert.ToByte(bModule2In);
            data[i++] = System.Convert.ToByte(bModule3In);
            data[i++] = System.Convert.ToByte(bModule1Out);
            data[i++] = System.Convert.ToByte(bModule2Out);
            data[i++] = System.Convert.ToByte(bModule3Out);
            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 4, data, 0);
        }

        public void ClearFaults()
        {
            // All three payload bytes are fixed at 1, so this method always sends the same frame,
            // on channel 5.
            byte[] data = new byte[5];
            byte i = 0;
            data[i++] = 0xAA;
            data[i++] = 0x55;            
            data[i++] = 1;
            data[i++] = 1;
            data[i++] = 1;

            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 5, data, 0);            
        }

        public bool SwitchMaster()
        {
            // The state is toggled locally before sending, with no confirmation from the device,
            // so a lost frame leaves the GUI and the device out of step.
            bModuleMaster = !bModuleMaster;

            byte[] data = new byte[3];
            byte i = 0;
            data[i++] = 0xAA;
            data[i++] = 0x55;
            data[i++] = System.Convert.ToByte(bModuleMaster);
            
            SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal(bDevAddr, 11, data, 0);

            return bModuleMaster;
        }

        public byte CHIMSingleEnable(byte bModuleIdx)
        {
            // A value of 0 is forced to 1 before the inversion, so the result is always 0.
            // bChimSingle stays 0 after the first call.
            if( bChimSingle == 0 )
                bChimSingle = 1;

            bChimSingle = System.Convert.ToByte( !System.Convert.ToBoolean( bChimSingle ) );

            // The UI index is 0-based, while the device expects modules 1–3. Index 3 or above
            // becomes 4 or more, which ChimControl sends to all three modules.
            bModuleIdx++;
            ChimControl( bModuleIdx, 1 );

            return bChimSingle;
        }

        public byte CHIMSineEnable( byte bModuleIdx )
        {
            // Any non-zero value becomes 0, and 0 becomes 1. Example: 0 goes to 1, so the next
            // frame carries 1 in its sine byte.
            bChimSineEnabled = System.Convert.ToByte( !System.Convert.ToBoolean( bChimSineEnabled ) );

            bModuleIdx++;
            ChimControl( bModuleIdx, 0);

            return bChimSineEnabled;
        }

        public byte CHIM100REnable( byte bModuleIdx )
        {
            // 0xFF is treated as off, so the toggle turns it on. Without this test,
            // ToBoolean(0xFF) would be true and the toggle would give 0.
            if( bChim100REnabled == 0xFF )
                bChim100REnabled = 0;

            bChim100REnabled = System.Convert.ToByte( !System.Convert.ToBoolean( bChim100REnabled ) );

            bModuleIdx++;
            ChimControl( bModuleIdx, 0 );

            return bChim100REnabled;
        }

        public byte CHIMConnect( byte bModuleIdx )
        {
            // Same rule as CHIM100REnable: 0xFF counts as off and becomes 1.
            if( bChimConnected == 0xFF )
                bChimConnected = 0;

            bChimConnected = System.Convert.ToByte( !System.Convert.ToBoolean( bChimConnected ) );

            bModuleIdx++;
            ChimControl( bModuleIdx, 0 );

            return bChimConnected;
        }

        /// <summary>
        /// The parameter bChimSingle hides the field with the same name. The frame carries the
        /// argument, not the toggled field.
        /// </summary>
        public void ChimControl( byte bModuleIdx , byte bChimSingle)
        {
            byte[] data = new byte[7];
            byte i = 0;
            data[i++] = 0xAA;
            data[i++] = 0x55;
            // After the marker, the payload is the module number, then the sine, 100R and
            // connected bytes as they stand after any toggle, then the single byte passed in.
            data[i++] = bModuleIdx;
            data[i++] = bChimSineEnabled;
            data[i++] = bChim100REnabled;
            data[i++] = bChimConnected;
            data[i++] = bChimSingle;

            // Module numbers 0 to 3 are sent as they are, and anything higher is repeated once for
            // each of modules 1, 2 and 3.
            if( bModuleIdx <= 3)
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal( bDevAddr, 10, data, 0 );
            else
            {
                // data is reused for all three frames, and only byte 2 changes between them.
                data[2] = 1;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal( bDevAddr, 10, data, 0 );
                data[2] = 2;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal( bDevAddr, 10, data, 0 );
                data[2] = 3;
                SerialCom_LORBEBEX_01.TxMsg_WriteChnannelVal( bDevAddr, 10, data, 0 );
            }
        }

        public void SwitchToTelroTo()
        {            
            SerialCom_LORBEBEX_01.TxMsg_JumpToTelroTo(bDevAddr);
        }

        /// <summary>
        /// Appends one row per byte without clearing the table, numbering the rows on from
        /// uiAddress in decimal. Example: uiAddress 16 with three bytes gives rows 16, 17 and 18. A
        /// null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus,ushort uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    // sValAscii comes from Convert.ToChar, which maps each byte to the character
                    // with the same code, so control bytes give unprintable characters.
                    EepromData.EepromContent.Add(new EepromData
                    {
                        sAddress = ( uiAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString()
                    });
                }
            }
        }

        public void UpdateEepromData(byte bVal,byte bAddress)
        {
            // The address is used as a list index, so it only matches when the table was filled
            // contiguously from address 0. Updates beyond the current count are ignored.
            if (bAddress < EepromData.EepromContent.Count)
            {
                // Replaces the whole row object rather than changing its fields.
                EepromData.EepromContent[bAddress] = new EepromData
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
        }

        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared before the file is opened, so every failure path leaves it
            // empty.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            // If OpenFile fails, the table stays empty, the file is closed and false is returned.
            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();

                // A table longer than 256 entries is rejected before the file is closed, and the
                // content cleared above stays empty.
                if (EepromFile.uiDataCount > 256)
                    return false;

                // Each row keeps the address text from the file without checking it, but the value
                // must parse as a byte from 0 to 255. Any other value throws inside the loop,
                // which clears the table, closes the file and returns false.
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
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
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    EepromFile.WriteHeader();
                    // Rows are written in table order after a single header, one WriteData call
                    // each.
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        // Only the address (column 0), hex (column 5) and decimal (column 6) are
                        // set for each line; the other columns keep their earlier values.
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
        /// Returns false without sending anything when serial communication is disabled.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_LORBEBEX_01.bSerialComEnabled)
            {
                // Continuous reading needs a non-zero interval; otherwise a single read is made.
                // For a single read the log file is opened and closed around it, while in
                // continuous mode it stays open until ReadDeviceDataStop.
                if (bReadEndless && uiReadInterval > 0)
                {
                    // tmrRead_Tick repeats ReadAllData from now on; this first call makes the
                    // first read happen at once rather than one interval later.
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    // A single read writes at most one log line: the file is opened, ReadAllData
                    // logs values decoded from earlier replies, and the file is closed again.
                    if (bEnableLogToFile) LogToFile.OpenFile(true);
                    ReadAllData();
                    if (bEnableLogToFile) LogToFile.CloseFile();
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// tmrRead is not stopped here; tmrRead_Tick disables it on its next tick. Because the
        /// interval is now 0, ReadDeviceData will only make single reads until a non-zero interval
        /// is set again.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile) LogToFile.CloseFile();
        }

        /// <summary>
        /// Charts and the log use values decoded from earlier replies. The four read requests are
        /// sent afterwards, so their answers appear on the next tick.
        /// </summary>
        public void ReadAllData()
        {
            //Update Axis
            ucDeviceLORBEBEX.UpdateChart1Axis( (ushort)saChartSeries[0].uiChartTimeBase, (ushort)saChartSeries[0].uiMaxValue );
            // The axes are set from each series' time base and maximum before UpdateChart adds
            // this update's point, so every axis trails the newest data by one step.
            ucDeviceLORBEBEX.UpdateChart2Axis( (ushort)saChartSeries[1].uiChartTimeBase, (ushort)saChartSeries[1].uiMaxValue );
            ucDeviceLORBEBEX.UpdateChart3Axis( (ushort)saChartSeries[2].uiChartTimeBase, (ushort)saChartSeries[2].uiMaxValue );

            //Data
            UpdateChart();
            LogDataToFile();
            // The replies come back through AddRxedEvent and are decoded by channel code in
            // ExecuteRxedMessages, not in the order they were sent.
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
        }

        public void ReadCalVoutAndDatedata()
        {
            SerialCom_LORBEBEX_01.TxMsg_ReadCalVoutAndDateData(bDevAddr, 7);
        }

        public void ReadCountersToggleRelaysData()
        {
            SerialCom_LORBEBEX_01.TxMsg_ReadCountersToggleRelaysData(bDevAddr, 8);
        }

        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Column 0 is the current time, and columns 1 to 39 hold the dVal of each
                // monitored value. If saLogFileData is shorter, the catch stops filling it, but
                // WriteData still writes the line.
                LogToFile.saLogFileData[0] = System.Convert.ToString(DateTime.Now);
                try
                {
                    for (int i = 0; i < (int)saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i+1] = saMonitorReadBackValues[i].dVal.ToString();
                    }
                }
                catch { }
                LogToFile.WriteData();                
            }
        }

        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                // The log is enabled only if the file exists once it has been created; otherwise
                // the flag stays false.
                LogToFile = new LogFile_LORBEBEX_01(path,extension);
                if ( LogToFile.ExistFile(path) )
                {

                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }                
            }
            else
            { 
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                // After disabling, LogToFile is null, so anything that later uses it with the flag
                // still true would fail.
                LogToFile = null;
            }
        }

        public void ReadFWrevision()
        {
            // Serial communication is switched on first. The four revision strings are emptied so
            // the view shows blanks until the firmware replies are decoded.
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            DevReadBackData.sFWrevDsp = "";
            DevReadBackData.sFWrevModule1 = "";
            DevReadBackData.sFWrevModule2 = "";
            DevReadBackData.sFWrevModule3 = "";
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 12, 0 );
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal(bDevAddr, 6, 0 );
        }

        public void ReadSerialNumber()
        {
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            SerialCom_LORBEBEX_01.TxMsg_ReadChnannelVal( bDevAddr, 9, 0 );
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Goes through the bDevAddr setter, so a different address raises PropertyChanged and
            // calls CallChangeAddress.
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            // Fixed text; nothing is read from the device.
            string sInfo =
                System.Environment.NewLine + 
                "   Input Voltage :    8 - 32 Vdc   " + System.Environment.NewLine + System.Environment.NewLine +
                "   Output Current :                    800A         " + System.Environment.NewLine +
                "   Nominal Output Power:               20kW " + System.Environment.NewLine + System.Environment.NewLine +
                "   Operational Temperature:            -20...70°C of ambient ";

            return sInfo;
            
        }

        public void ReadEeprom()
        {
            byte[] data = new byte[0];

            EepromData.EepromContent.Clear();

            // Walks the 128-byte part in 16-byte blocks, which makes 8 iterations of 240 ms each,
            // about 2 s blocking the calling thread.
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART / 16); i++)
            {
                Thread.Sleep(200);
                Thread.Sleep(40);
            }                                    
        }        
        
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] data = new byte[16];
            // An empty table returns false at once.
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom eepromData = new Eeprom();
                eepromData.EepromContent = EepromData.EepromContent;
                // Only whole 16-byte blocks are processed, so a remainder of 1–15 bytes is
                // ignored. A non-numeric sValDec throws.
                for (int i = 0; i < (eepromData.EepromContent.Count / 16); i++)
                {
                    for (int j = 0; j < data.Length; j++)
                    {
                        // Block i, byte j is row j + 16 × i; for example, block 2, byte 3 is row
                        // 35. A row whose sValDec is not a number from 0 to 255 makes
                        // Convert.ToByte throw.
                        data[j] = Convert.ToByte(eepromData.EepromContent[j + (16 * i)].sValDec);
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
            // The same 16-byte buffer filled with 0xFF is sent for every block.
            byte[] data = new byte[16];
            
            //clear - fill data 
            for (int j = 0; j < data.Length; j++)
                data[j] = 0xFF;

            //write cleared data into eeprom
            for (int i = 0; i < (0x100 / 16); i++)
            {   
                // Clears 256 bytes in 16 blocks of 16 bytes each, filled with 0xFF. The length
                // argument is 8, half the byte count, which suggests it is counted in 16-bit
                // words.
                SerialCom_LORBEBEX_01.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * i), (ushort)(data.Length / 2), data, bCustomerOnly);
                // Two 40 ms pauses follow each block, so the 16 blocks hold the calling thread for
                // about 1.3 s.
                Thread.Sleep(40);
                Thread.Sleep(40);
            }            
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// Clears the points, including the placeholder from DeviceInitialize, and resets the time
        /// base and the maximum. uiSeriesLength is kept, so the earlier length still limits the new
        /// series. A negative iReadbackValueIdx leaves the chart empty, because UpdateChart skips
        /// it.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx,short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // Chart indexes are 1-based here, while saChartSeries is 0-based.
            saChartSeries[uiChartIdx-1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx-1].series.Clear();
            saChartSeries[uiChartIdx-1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx-1].iSeriesSourceValIdx = iReadbackValueIdx;            
            saChartSeries[uiChartIdx-1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {            
            // Every enabled series advances its time axis by the read interval in seconds.
            // Example: 250 ms adds 0.25 per tick.
            double dTimeDiff = (double)uiReadInterval / 1000;

            // Runs a full garbage collection on every update, on the dispatcher thread that drives
            // the charts.
            GC.Collect();
            
            // A negative source index means no value is selected for that chart.
            if( saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0 )
            {
                // The time base grows by the same step on every update, whether or not the value
                // changed, so the x axis counts read ticks multiplied by the interval rather than
                // measured time.
                saChartSeries[0].uiChartTimeBase+=dTimeDiff;
                // The source index must be below 39, the length of saMonitorReadBackValues, or the
                // lookup throws.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].dVal));
                // Chart 1 trims at Count >= length, while charts 2 and 3 trim at Count > length,
                // so chart 1 keeps one point fewer. With the default length of 0, each added point
                // is removed again immediately.
                if ( saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength )
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // The (byte) cast leaves the valid indexes 0 to 38 unchanged.
                if ( saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                {
                    // The axis maximum only grows and is one above the truncated peak. For
                    // example, a peak of 47.3 sets 48. Values above 65534 wrap when converted to
                    // ushort.
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal + 1);
                }                
            }

            if ( saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[1].uiChartTimeBase+=dTimeDiff;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].dVal));

                // At most one point is removed per update, so after the length is reduced, only
                // SetSeriesLength brings the count down at once.
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);

                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal + 1);
                }
            }

            if ( saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
            {
                saChartSeries[2].uiChartTimeBase+=dTimeDiff;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].dVal));

                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);

                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal)
                {
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal + 1);
                }
            }
        }

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)         //prevent divide by zero
            {
                // Series length = range in ms / read interval, plus 10%. Example: range 60 s at
                // 500 ms gives 60000/500 = 120, and 120*110/100 = 132 points. The multiplication
                // is done in uint so it does not overflow a ushort first.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uint)uiChartRange * 1000) / uiReadInterval * 110 / 100);
            }

            // Removes the oldest points until the count fits the new length. When the series is
            // already shorter, the loop bound is zero or negative and nothing is removed.
            ushort dataLength = (ushort)(saChartSeries[uiChartIdx - 1].series.Count);

            // uiChartIdx is 1-based, and 0 would underflow the array index.
            for( int i = 0; i < dataLength - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++ )
                saChartSeries[uiChartIdx-1].series.RemoveAt(0);
        }

        public byte GetUploadPowerModuleAddr(string sName)
        {
            // Names are compared exactly, including case; "All" and any unknown name return 0.
            if( sName == sPowerModuleUpload[0] )
                return (byte)1;
            else if (sName == sPowerModuleUpload[1])
                return (byte)2;
            else if (sName == sPowerModuleUpload[2])
                return (byte)3;
            else
                return 0;
        }

        public void ReadCalibrationConsts()
        {
        }
        
        public void  WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData, byte bModuleIdx)
        {
            // For modules 1–4 the pointer becomes an offset within that module's 48-word block.
            // Example: module 4, offset 2 gives 3*48+2 = 146. An index above 4 sends the pointer
            // unchanged, and index 0 would wrap when converted to a byte.
            if( bModuleIdx <= 4 )
                uiCalibrPointer = (ushort)(( bModuleIdx  - 1) *  48 + uiCalibrPointer);
            
            // Each write is followed at once by a read of the same pointer, so the reply updates
            // the displayed value and the EEPROM value.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer);
        }

        public bool WriteSerialNumber( string sSN )
        {
            // The input must be exactly 13 digits: 8 for the serial number and 5 for the
            // production part. Each part is split into its high and low 16-bit words and written
            // to DSP slots 0–3, which are absolute pointers 144–147. Non-numeric text makes
            // Convert throw.
            if ( sSN.Length == 13)
            {
                string sSNval = sSN.Substring(0, 8);
                string sProdDateVal = sSN.Substring(8, 5);
                // Example: "1234567812345" splits into 12345678 and 12345. 12345678 / 0x10000 is
                // 188 with a remainder of 24910, so slots 2 and 3 get 188 and 24910, and slots 0
                // and 1 get 0 and 12345.
                WriteCalibrationConst(0, (ushort)( Convert.ToUInt32(sProdDateVal ) / 0x10000 ), 4);
                WriteCalibrationConst(1, (ushort)(Convert.ToUInt32(sProdDateVal) % 0x10000), 4);
                WriteCalibrationConst(2, (ushort)(Convert.ToUInt32(sSNval) / 0x10000), 4);
                WriteCalibrationConst(3, (ushort)(Convert.ToUInt32(sSNval) % 0x10000), 4);
                // WriteCalibrationConst already reads back each pointer it writes, so these four
                // requests read pointers 144 to 147 a second time.
                SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, 144 ); //SerialNumberData
                SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, 145 ); //SerialNumberData
                SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, 146 ); //serialNumber0
                SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, 147 ); //serialNumber1

                return true;                
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// calibDataPreparation needs at least three elements; they are checked, then sent in order
        /// to pointers 0x97, 0x98 and 0x99.
        /// </summary>
        public void WriteVouts(double[] calibDataPreparation,bool setZero)
        {
            // Any voltage above 48 cancels all three writes. Even so, setZero still sends the 0x9A
            // write afterwards.
            if (calibDataPreparation[0] > 48 || calibDataPreparation[1] > 48 || calibDataPreparation[2] > 48)
            {
                MessageBox.Show("Please do check calibration values. \n Values will not be set ! ", "Incorrect voltage was set", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The 250 ms pauses space out the three calibration-voltage frames sent to the
                // device.
                voutOneSet(calibDataPreparation[0]);
                Thread.Sleep(250);

                voutTwoSet(calibDataPreparation[1]);
                Thread.Sleep(250);

                voutThreeSet(calibDataPreparation[2]);
            }

            if (setZero)
            {
                // A 500 ms pause separates the voltage frames from the 0x9A write.
                Thread.Sleep(500);

                // 0x9A is the same command that ResetCountersOnly sends.
                SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 0x9A, 0);
            }              

        }

        public void voutOneSet(double vout1)
        {
            // 0x97 to 0x99 are pointers 151 to 153, inside the 144-and-up range that
            // UpdateCalibrationData stores in the DSP arrays, at slots 7 to 9.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 0x97, vout1);   //const_91_VCalStat1;
        }

        public void voutTwoSet(double vout2)
        {
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 0x98, vout2);   //const_92_VCalStat2;
        }

        public void voutThreeSet(double vout3)
        {
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationVoltages(bDevAddr, 0x99, vout3);   //const_93_VCalStat3;
        }

        public void ResetCountersOnly()
        {
            //Clear Counters button
            byte const_92_clrCtrsAndNVCalVolt = 0x9A;
            // 0x9A is pointer 154, which is DSP slot 10 in UpdateCalibrationData's layout; the
            // data word is 0.
            SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, const_92_clrCtrsAndNVCalVolt, 0);
        }

        public void WriteCalibrationConstDefault(byte bModuleIdx)
        {
            // Any index other than 1 to 4 sends nothing.
            switch (bModuleIdx)
            {
                case 1:
                    // Each module block has its own fixed command pointers: 40/41 close and open
                    // calibration mode, 42 loads factory defaults and 43 saves to EEPROM. The next
                    // blocks add 48 each time (88–91, 136–139, 184–187).
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 42, 0);               //factory calib module1
                    break;
                case 2:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 90, 0);               //factory calib module2
                    break;
                case 3:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 138, 0);              //factory calib module3
                    break;
                case 4:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 186, 0);              //factory calib DSP                    
                    break;
            }
        }

        public void WriteCalibrationConstToEeprom(byte bModuleIdx)
        {
            // Each save pointer is one above that module's default pointer in
            // WriteCalibrationConstDefault; indexes outside 1 to 4 send nothing.
            switch (bModuleIdx)
            {
                case 1:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 43, 0);   //Save to eeprom module1
                    break;
                case 2:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 91, 0);   //Save to eeprom module2
                    break;
                case 3:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 139, 0);  //Save to eeprom module3
                    break;
                case 4:
                    SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 187, 0);  //Save to eeprom DSP                    
                    break;
            }
        }
       
        public void ReadAllCalibrationData(byte bModuleIdx)
        {
            // One read request is sent per array element. Example: module 3 with i = 5 reads
            // pointer 2 × 48 + 5 = 101. Indexes outside 1 to 4 send nothing. The byte cast holds
            // pointers up to 255, which module 4 stays within while its array has at most 112
            // elements.
            byte bCalibrPointer = 0;
            switch (bModuleIdx)
            {
                case 1:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule1.Length; i++)
                    {
                        // Reads each constant of the module's 48-word block, one request per array
                        // element, starting at (module-1)*48.
                        bCalibrPointer = (byte)(( bModuleIdx  - 1) *  48 + i);
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;

                case 2:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule2.Length; i++)
                    {
                        bCalibrPointer = (byte)(( bModuleIdx  - 1) *  48 + i);
                        
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
                case 3:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesModule3.Length; i++)
                    {
                        bCalibrPointer = (byte)(( bModuleIdx  - 1) *  48 + i);
                        
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
                case 4:
                    for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValuesDsp.Length; i++)
                    {
                        bCalibrPointer = (byte)(( bModuleIdx  - 1) *  48 + i);
                        
                        SerialCom_LORBEBEX_01.TxMsg_ReadCalibrationData(bDevAddr, bCalibrPointer);
                    }
                    break;
            }
        }

        public void UpdateCalibrationData(ushort[] uiValue,byte bCalibrPointer)
        {
            // Pointers map to blocks of 48: 0–47 for module 1, 48–95 for module 2, 96–143 for
            // module 3, and 144–188 for the DSP. Each block updates the live value (uiValue[0])
            // and the EEPROM value (uiValue[1]). The arrays are reassigned to themselves so that
            // their property setters run.
            if( bCalibrPointer <= 188)
            {
                if (bCalibrPointer < 48)//setting value
                {
                    ushort[] updArr = DevReadBackData.uiaCalibrationConstantsValuesModule1;
                    updArr[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule1 = updArr;

                    updArr = DevReadBackData.uiaCalibrationConstantsValuesEepromModule1;
                    updArr[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule1 = updArr;
                }
                else if (bCalibrPointer < 96)
                {
                    // Example: pointer 50 becomes slot 2 of module 2.
                    bCalibrPointer -= 48;
                    ushort[] updArr = DevReadBackData.uiaCalibrationConstantsValuesModule2;
                    updArr[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule2 = updArr;

                    updArr = DevReadBackData.uiaCalibrationConstantsValuesEepromModule2;
                    updArr[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule2 = updArr;
                }
                else if (bCalibrPointer < 144)
                {
                    bCalibrPointer -= 96;
                    ushort[] updArr = DevReadBackData.uiaCalibrationConstantsValuesModule3;
                    updArr[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesModule3 = updArr;

                    updArr = DevReadBackData.uiaCalibrationConstantsValuesEepromModule3;
                    updArr[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromModule3 = updArr;
                }
                else if (bCalibrPointer < 192)
                {
                    // Example: pointer 146 becomes DSP slot 2.
                    bCalibrPointer -= 144;
                    ushort[] updArr = DevReadBackData.uiaCalibrationConstantsValuesDsp;
                    updArr[bCalibrPointer] = uiValue[0];
                    DevReadBackData.uiaCalibrationConstantsValuesDsp = updArr;

                    updArr = DevReadBackData.uiaCalibrationConstantsValuesEepromDsp;
                    updArr[bCalibrPointer] = uiValue[1];
                    DevReadBackData.uiaCalibrationConstantsValuesEepromDsp = updArr;

                    // Calibration slots 2–3 form the 8-digit serial part and slots 0–1 the 5-digit
                    // production part; this matches how WriteSerialNumber splits a 13-character
                    // string. Example: slots [0]=0, [1]=12345, [2]=0x0098, [3]=0x9680 give
                    // "10000000" + "12345".
                    DevReadBackData.sSNFromCalibData = (((ulong)updArr[2] << 16) + updArr[3]).ToString("00000000") + (((ulong)updArr[0] << 16) + updArr[1]).ToString("00000");
                    // The production date shown is DSP slot 4 as a plain decimal number.
                    DevReadBackData.sProdDateFromCalibData = updArr[4].ToString(); 
                }                
            }
        }

        public bool EnableCalibrationMode(byte bModuleIdx)
        {
            switch (bModuleIdx)
            {
                case 1:
                    // Calibration mode is toggled locally. The open or close command is chosen
                    // from the new state, and that state is returned to the caller.
                    bCalibrationModeModule1Enabled = !bCalibrationModeModule1Enabled;
                    if (bCalibrationModeModule1Enabled)
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 41, 0);   //open module calib
                    else
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 40, 0);   //close module calib
                    return bCalibrationModeModule1Enabled;
                case 2:
                    bCalibrationModeModule2Enabled = !bCalibrationModeModule2Enabled;
                    if (bCalibrationModeModule2Enabled)
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 89, 0);   //open module calib
                    else
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 88, 0);   //close module calib
                    return bCalibrationModeModule2Enabled;
                case 3:
                    bCalibrationModeModule3Enabled = !bCalibrationModeModule3Enabled;
                    if (bCalibrationModeModule3Enabled)
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 137, 0);   //open module calib
                    else
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 136, 0);   //close module calib
                    return bCalibrationModeModule3Enabled;
                case 4:
                    bCalibrationModeDspEnabled = !bCalibrationModeDspEnabled;
                    if (bCalibrationModeDspEnabled)
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 185, 0);  //open dsp calib
                    else
                        SerialCom_LORBEBEX_01.TxMsg_WriteCalibrationData(bDevAddr, 184, 0);  //close dsp calib
                    return bCalibrationModeDspEnabled;
                default:
                    // An unknown index changes no flag and sends nothing.
                    return false;
            }
            
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Clearing bReadEndless stops the timer on its next tick without any further read.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                ReadAllData();
            }
        }

        public void Read(ushort uiVoltage )
        {              
        }

        public override void AddRxedEvent( byte bAddr, byte bEvent, byte[] baData)
        {
            // The head index wraps at DEV_TX_BUF_SIZE; an event that finds the ring full is dropped.
            // The ring buffer and its head and tail indices belong to each instance.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_TX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            // baData is stored by reference, so the caller must not reuse that array for another
            // frame before ExecuteRxedMessages has processed this one. Example: with the head at
            // 19, the event goes into slot 19 and the head wraps to 0.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_TX_BUF_SIZE) bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// ExecuteRxedMessages dispatches on the channel code in byte 6 of baData, not on the
        /// stored bEventID. eEvtRxMsgEventCount is the number of events, 7.
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal = 1,
            eEvtSendStatusWord = 2,
            eEvtBldWrite = 3,
            eEvtBldReply = 4,
            eEvtSendEepromData = 5,
            eEvtSendCalibrationData = 6,

            eEvtRxMsgEventCount
        }

        /// <summary>
        /// baData holds the whole received frame; byte 6 is the channel code that
        /// ExecuteRxedMessages switches on.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {            
            // Once bRxMsgExecuteThreadEnable is false, the timer stops itself, and setting the
            // flag back to true does not restart it.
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
            // Stops both timers, so no more events are decoded and no more reads are sent.
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        public void ExecuteRxedMessages()
        {
            // WordsArr is allocated once per call and reused by every status-word assignment in
            // that call.
            byte bDevAddr, bEventID;
            byte bChannelCode = 0;
            byte bChannel_id = 0;
            ushort uiTmp = 0;
            short iTmp = 0;
            uint ulTmp = 0;
            decimal dcTmp = 0;
            double dTmp;
            ushort[] WordsArr = new ushort[4];
            
            // Head equal to tail means the ring is empty. Only one event is taken per call, so
            // with the 10 ms timer at most about 100 replies a second are handled; events of a
            // burst that finds the ring full are dropped.
            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {
                // Replies with a channel code below 230 carry measurement, firmware,
                // serial-number, calibration-voltage or counter payloads and are decoded in place;
                // codes of 230 and above go to the calibration, debug and bootloader handlers in
                // the else branch. Byte 6 of every queued frame must exist, so a frame shorter
                // than 7 bytes throws here.
                if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bChannelCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    // Searches saChannels in order up to GROUP_MAX. The first entry with this code
                    // is decoded, and the break after the switch ends the search.
                    for (int i = 0; i < (int)Protocol_LORBEBEX_01.ChannelIds.GROUP_MAX; i++)
                    {
                        if (bChannelCode == Protocol_LORBEBEX_01.saChannels[i].bChannel_code)
                        {
                            // The switch works on the matched entry's bChannel_id, not on the code
                            // taken from the frame.
                            bChannel_id = Protocol_LORBEBEX_01.saChannels[i].bChannel_id;

                            switch (bChannel_id)
                            {
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.VIN12_1:
                                    // Payload layout, big-endian starting at byte 8: three input
                                    // voltages in 1/20 V units, Vout and Iout in 1/1000 units, a
                                    // signed temperature in 1/100 units, a 32-bit Rchim, Vchim in
                                    // 1/10 units, two status words, then state and shutdown-state
                                    // bytes. Example: bytes 0x01 0x2C give 300, and 300/20 = 15.0
                                    // V.
                                    int j = 8;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]<<8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin12_1 = dTmp.ToString("0.0");
                                    // Log columns: module 1 uses 1 to 9 plus 33 for Rchim, module
                                    // 2 uses 10 to 18 plus 34, module 3 uses 19 to 27 plus 35, and
                                    // the DSP temperatures use 28 and 29.
                                    if(bEnableLogToFile) LogToFile.saFileLogValues[1].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin23_1 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[2].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin31_1 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[3].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    // Vout and Iout are shown with one decimal, so a raw 12345
                                    // becomes 12.345 and then "12.3".
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiVout_1 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[4].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiIout_1 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[5].sVal = dTmp.ToString("0.0");
                                    // The signed cast keeps below-zero temperatures. For example,
                                    // 0xFF38 becomes -200, and -200/100 = -2 degrees.
                                    iTmp = (short)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)iTmp/100;
                                    // Module 1 shows and logs the temperature in the default
                                    // format, such as "-2" or "23.45", while modules 2 and 3 show
                                    // one decimal.
                                    DevReadBackData.uiTsec_1 = dTmp.ToString();
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[6].sVal = dTmp.ToString();
                                    // The bytes are assembled most significant first: b0<<24 |
                                    // b1<<16 | b2<<8 | b3. If b0 is 0x80 or more, the int shift
                                    // goes negative before the uint cast, but the cast keeps the
                                    // same bit pattern.
                                    ulTmp = (uint)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 24) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 16) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    DevReadBackData.uiRchim1 = ulTmp.ToString();
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[33].sVal = ulTmp.ToString();
                                    // Vchim is divided in decimal arithmetic, so a raw 1234 gives
                                    // 123.4. It is shown but not logged.
                                    ulTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dcTmp = (decimal)ulTmp / 10;
                                    DevReadBackData.uiVchim1 = dcTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[1] = uiTmp;
                                    // The second status word forms the high half of the logged
                                    // 32-bit hex value. For example, words 0x0001 and 0x0002 log
                                    // as "20001".
                                    ulTmp = ((uint)WordsArr[1] << 16) + WordsArr[0];
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[9].sVal = ulTmp.ToString("x");
                                    // Offsets so far: the three inputs at 8 to 13, Vout 14 to 15,
                                    // Iout 16 to 17, temperature 18 to 19, Rchim 20 to 23, Vchim
                                    // 24 to 25 and the two status words 26 to 29. The state is
                                    // therefore byte 30 and the shutdown state byte 31. Byte 32 is
                                    // not read, and the frame must be at least 37 bytes long.
                                    DevReadBackData.uiState1 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[7].sVal = DevReadBackData.uiState1.ToString();
                                    DevReadBackData.uiShutDownState1 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[8].sVal = DevReadBackData.uiShutDownState1.ToString();
                                    // The last two status words are read little-endian from fixed
                                    // offsets 33 to 36, not big-endian from the running index j,
                                    // so their position in the frame does not depend on the fields
                                    // before them.
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);
                                    WordsArr[2] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);
                                    WordsArr[3] = uiTmp;
                                    // The same WordsArr instance is stored for each module and
                                    // overwritten on later calls. Every property that holds it
                                    // therefore shows the most recent contents, unless its setter
                                    // makes a copy.
                                    DevReadBackData.uiaStatusWords1 = WordsArr;                                            
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.VIN12_2:
                                    // Same layout as module 1; only the DevReadBackData members
                                    // and the log columns differ.
                                    j = 8;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin12_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[10].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin23_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[11].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin31_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[12].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiVout_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[13].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiIout_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[14].sVal = dTmp.ToString("0.0");
                                    iTmp = (short)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)iTmp / 100;
                                    // Module 2 shows one decimal but logs the value in the default
                                    // format.
                                    DevReadBackData.uiTsec_2 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[15].sVal = dTmp.ToString();
                                    ulTmp = (uint)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 24) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 16) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    DevReadBackData.uiRchim2 = ulTmp.ToString();
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[34].sVal = ulTmp.ToString();
                                    ulTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dcTmp = (decimal)ulTmp / 10;
                                    DevReadBackData.uiVchim2 = dcTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;                                            
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[1] = uiTmp;                                            
                                    ulTmp = ((uint)WordsArr[1] << 16) + WordsArr[0];
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[18].sVal = ulTmp.ToString("x");
                                    DevReadBackData.uiState2 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[16].sVal = DevReadBackData.uiState2.ToString();
                                    DevReadBackData.uiShutDownState2 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[17].sVal = DevReadBackData.uiShutDownState2.ToString();
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);
                                    WordsArr[2] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);        
                                    WordsArr[3] = uiTmp;
                                    DevReadBackData.uiaStatusWords2 = WordsArr;
                                    break;

                                case (byte)Protocol_LORBEBEX_01.ChannelIds.VIN12_3:
                                    j = 8;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin12_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[19].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin23_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[20].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 20;
                                    DevReadBackData.uiVin31_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[21].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiVout_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[22].sVal = dTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)uiTmp / 1000;
                                    DevReadBackData.uiIout_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[23].sVal = dTmp.ToString("0.0");
                                    iTmp = (short)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)iTmp / 100;
                                    DevReadBackData.uiTsec_3 = dTmp.ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[24].sVal = dTmp.ToString("0.0");
                                    ulTmp = (uint)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 24) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 16) +
                                            (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    DevReadBackData.uiRchim3 = ulTmp.ToString();
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[35].sVal = ulTmp.ToString();
                                    ulTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dcTmp = (decimal)ulTmp / 10;
                                    DevReadBackData.uiVchim3 = dcTmp.ToString("0.0");
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[1] = uiTmp;
                                    // Module 3 assigns uiaStatusWords3 here with two words filled,
                                    // and again below with all four, so its setter runs twice.
                                    DevReadBackData.uiaStatusWords3 = WordsArr;
                                    ulTmp = ((uint)WordsArr[1] << 16) + WordsArr[0];
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[27].sVal = ulTmp.ToString("x");
                                    DevReadBackData.uiState3 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[25].sVal = DevReadBackData.uiState3.ToString();
                                    DevReadBackData.uiShutDownState3 = (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[26].sVal = DevReadBackData.uiShutDownState3.ToString();
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[34] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[33]);
                                    WordsArr[2] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[36] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[35]);
                                    WordsArr[3] = uiTmp;
                                    DevReadBackData.uiaStatusWords3 = WordsArr;                                            
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.DSP:
                                    j = 8;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    // In the DSP frame the first word read goes into index 1 and
                                    // the second into index 0, so the fault word has its high word
                                    // first.
                                    WordsArr[1] = uiTmp;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;
                                    DevReadBackData.uiaStatusFaultDspWord = WordsArr;

                                    // Bytes 8 to 11 hold the two words of uiaStatusFaultDspWord,
                                    // 12 to 13 the global word and 14 to 15 the fourth status
                                    // word, so j has already reached 16 before it is set below.
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;
                                    WordsArr[1] = 0;
                                    DevReadBackData.uiaStatusGlobalDspWord = WordsArr;
                                    uiTmp = (ushort)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    WordsArr[0] = uiTmp;
                                    WordsArr[1] = 0;
                                    DevReadBackData.uiaStatusWords4 = WordsArr;                                           
                                    
                                    // The temperatures start at fixed offset 16, whatever the
                                    // value of j after the status words. The displayed value is
                                    // divided by 10, while the logged value keeps the raw units of
                                    // 0.1.
                                    j = 16;
                                    iTmp= (short)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)iTmp; 
                                    // Example: a raw 235 is shown as "23.5" and logged as "235.0".
                                    DevReadBackData.uiTrtd_1 = (dTmp/10).ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[28].sVal = dTmp.ToString("0.0");
                                    iTmp = (short)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++] << 8) +
                                            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[j++]);
                                    dTmp = (double)iTmp;
                                    DevReadBackData.uiTcontroller_1 = (dTmp/10).ToString("0.0");
                                    if (bEnableLogToFile) LogToFile.saFileLogValues[29].sVal = dTmp.ToString("0.0");
                               
                                    break; 
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.FW_REV:
                                    // The sender address returned through the out parameter
                                    // overwrites the local bDevAddr, which hides the field of the
                                    // same name.
                                    DevReadBackData.sFWrevDsp = SerialCom_LORBEBEX_01.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDevAddr);
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.MODULE_FW_REV:
                                    string[] stmp = new string[3];
                                    // The returned array needs at least three entries, one for
                                    // each module.
                                    stmp = SerialCom_LORBEBEX_01.RxMsg_SendFwModuleValue( saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDevAddr );
                                    DevReadBackData.sFWrevModule1 = stmp[0];
                                    DevReadBackData.sFWrevModule2 = stmp[1];
                                    DevReadBackData.sFWrevModule3 = stmp[2];
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.SERIAL_NO:
                                    DevReadBackData.sSN = SerialCom_LORBEBEX_01.RxMsg_ReadSerialNumber( saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bDevAddr ); 
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.VOUT_AND_DATE:
                                    byte[] bTmpArr = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData;
                                    // The returned array needs at least five entries.
                                    double[] dTmpArr = SerialCom_LORBEBEX_01.RxMsg_ReadCalVoutAndDateData( bTmpArr );
                                    // Order of the returned array: three calibration voltages,
                                    // then year, then week.
                                    DevReadBackData.uiVCal1 = dTmpArr[0].ToString();//eCONST_61_VOLTAGE_OUTPUT_CALIBRATION_CONSTS_3
                                    DevReadBackData.uiVCal2 = dTmpArr[1].ToString();//eCONST_62_VOLTAGE_OUTPUT_CALIBRATION_CONSTS_4
                                    DevReadBackData.uiVCal3 = dTmpArr[2].ToString();//eCONST_63_VOLTAGE_OUTPUT_CALIBRATION_CONSTS_5
                                    DevReadBackData.uiCalYear = dTmpArr[3].ToString();//eCONST_01_PROD_YEAR
                                    DevReadBackData.uiCalWeek = dTmpArr[4].ToString();//eCONST_45_PROD_DATE_WEEK                                   
                                    break;
                                case (byte)Protocol_LORBEBEX_01.ChannelIds.COUNTERS:
                                    // Six counters: the inputs of modules 1 to 3, then the outputs
                                    // of modules 1 to 3.
                                    uint[] uiTmpArr = SerialCom_LORBEBEX_01.RxMsg_ReadCountersToggleRelaysData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    DevReadBackData.uiRelCounInput1 = uiTmpArr[0].ToString();
                                    DevReadBackData.uiRelCounInput2 = uiTmpArr[1].ToString(); 
                                    DevReadBackData.uiRelCounInput3 = uiTmpArr[2].ToString(); 
                                    DevReadBackData.uiRelCounOutput1 = uiTmpArr[3].ToString();
                                    DevReadBackData.uiRelCounOutput2 = uiTmpArr[4].ToString();
                                    DevReadBackData.uiRelCounOutput3 = uiTmpArr[5].ToString();                                    
                                    break;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // For codes from 230 up, only the channel id is found here; the reply
                    // functions of SerialCom_LORBEBEX_01 or the bootloaders parse the payload.
                    bChannelCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < (int)Protocol_LORBEBEX_01.ChannelIds.GROUP_MAX; i++)
                    {
                        if (bChannelCode == Protocol_LORBEBEX_01.saChannels[i].bChannel_code)
                        {
                            bChannel_id = Protocol_LORBEBEX_01.saChannels[i].bChannel_id;
                            break;
                        }
                    }
                    // When no channel code matched, bChannel_id keeps its initial value 0, and the
                    // switch runs whichever case equals id 0, if there is one.
                    switch (bChannel_id)
                    {
                        case (byte)Protocol_LORBEBEX_01.ChannelIds.CAL_POINT:
                            // The calibration reply returns the pointer through bEventID, and
                            // UpdateCalibrationData uses that pointer to choose the module array
                            // and the slot in it.
                            UpdateCalibrationData(SerialCom_LORBEBEX_01.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData,out bDevAddr,out bEventID), bEventID);
                            break;
                        case (byte)Protocol_LORBEBEX_01.ChannelIds.DEBUG:
                            DevReadBackData.uiaDebugStatusWords = SerialCom_LORBEBEX_01.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData,out bDevAddr);
                            break;
                        // With no Bootloader assigned, the reply is consumed and dropped.
                        case (byte)Protocol_LORBEBEX_01.ChannelIds.BLD_CURR_WRITE:
                            if (Bootloader != null)
                            {
                                // While broadcast is enabled, replies to the main bootloader are
                                // ignored, so during a broadcast upload no per-device
                                // acknowledgement reaches it.
                                if (!bBroadCastEnabled)
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;

                        case (byte)Protocol_LORBEBEX_01.ChannelIds.BLD_POWER_CURR_WRITE:
                            if (BootloaderPowerModule != null)
                            {
                                // The power-module bootloader receives its replies whether or not
                                // broadcast is enabled.
                                BootloaderPowerModule.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                            }
                            break;
                    }
                }
                // The tail advances after every processed event, including frames whose channel
                // code matched no entry, so an unknown reply is consumed and discarded and does
                // not block the queue.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_TX_BUF_SIZE) bDeviceRxMsgEventsBufTail = 0;
            }
        }

        public override void DoEvents()
        {
            ucDeviceLORBEBEX.DoEvents();
        }

        public override void StopCommunication()
        {
            // Continuous reading is stopped first so the timer does not send requests after the
            // port is disabled.
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceLORBEBEX.ReadBackEnable();
            }
            // bReadThreadEnable and bWriteThreadEnable are cleared as well, while this device's
            // tmrExecuteRxedData keeps running.
            SerialCom_LORBEBEX_01.EnableSerialCom(false);
            SerialCom_LORBEBEX_01.bReadThreadEnable = false;
            SerialCom_LORBEBEX_01.bWriteThreadEnable = false;
        }

        public override void Close()
        {
            // Unlike StopCommunication, this stops neither continuous reading nor the timers;
            // StopExecuteRxedMessage does that.
            SerialCom_LORBEBEX_01.EnableSerialCom(false);
            SerialCom_LORBEBEX_01.bReadThreadEnable = false;
            SerialCom_LORBEBEX_01.bWriteThreadEnable = false;
            try
            {
                // Exceptions during close are swallowed so that shutdown finishes.
                if (bEnableLogToFile) LogToFile.CloseFile();
            }
            catch { }
        }

        public override void EnableCommunication()
        {
            SerialCom_LORBEBEX_01.EnableSerialCom(true);
            // The base implementation does nothing.
            base.EnableCommunication();            
        }

        public override string[] GetMonitorReadBackValuesNames()
        {
            // Returns 39 names in saMonitorReadBackValues order, matching eReadbackValueIdx.
            string[] sNames = new string[saMonitorReadBackValues.Length];
            for (int i = 0; i < sNames.Length; i++)
            {
                sNames[i] = saMonitorReadBackValues[i].sValName;
            }
            return sNames;

        }

        /// <summary>
        /// Returns 18 strings: the Vin12, Vin23 and Vin31 values of modules 1 and 2 side by side,
        /// then Vout, Iout, Tsec and Rchim for all three modules.
        /// </summary>
        public override string[] GetMonitorReadBackValues()
        {
           // This list is grouped differently from saMonitorReadBackValues, so the positions in
           // the two arrays do not match.
           string[] sVals = new string[] {
               DevReadBackData.uiVin12_1,
               DevReadBackData.uiVin12_2,
               DevReadBackData.uiVin23_1,
               DevReadBackData.uiVin23_2,
               DevReadBackData.uiVin31_1,
               DevReadBackData.uiVin31_2,

               DevReadBackData.uiVout_1,
               DevReadBackData.uiVout_2,
               DevReadBackData.uiVout_3,

               DevReadBackData.uiIout_1,
               DevReadBackData.uiIout_2,
               DevReadBackData.uiIout_3,

               DevReadBackData.uiTsec_1,
               DevReadBackData.uiTsec_2,
               DevReadBackData.uiTsec_3,

               DevReadBackData.uiRchim1,
               DevReadBackData.uiRchim2,
               DevReadBackData.uiRchim3
           };
            return sVals;
        }

        public override void UpdateReadInterval()
        {
            ushort j = 0;
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Clear();
            // Index 0, "once", is always offered. Example: at 115200 baud the list is once, 500,
            // 1000, 2000 and 5000; at 9600 it is once, 2000 and 5000.
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[j++]);
            // The interval options are limited by baud rate: above 200000 all of them, above
            // 100000 only 500 ms and up, above 1000 only 2000 ms and up, and otherwise only
            // "once".
            if (COMport.BaudRate > 200000)
            {
                for (int i = j; i < sReadIntervals.Length; i++)
                {
                    ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = j; i < sReadIntervals.Length; i++)
                {
                    if( Convert.ToUInt16(sReadIntervals[i]) >= 500 )
                        ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = j; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000 )
                        ucDeviceLORBEBEX.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            // Afterwards the first entry, "once", is selected.
            ucDeviceLORBEBEX.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }

        public override string[] RenameTabs()
        {
            string[] sNames = new string[] { "Info" ,"Monitor" ,"Upload" ,"Settings" ,"Calibration" ,"Debug" };
            return sNames;
        }
    }
}
