/*
 * Controls one TCP3500 24S590 power supply from a WPF user interface. It wraps an API object that
 * sends the requests and fills the binding data, and it drives four dispatcher timers for periodic
 * readback, communication timeout, a blinking status label and bus search. Readings go into three
 * chart series and an optional log file, while the remaining methods send setpoints, control bits,
 * calibration data, EEPROM writes, address changes and firmware uploads. The API, this class and
 * the user control all share one DevReadBackData object. The constructor creates the timers before
 * DeviceInitialize attaches handlers, and periodic reads run only while bReadEndless is set.
 */
using static GARDEREX_Library.Protocol;
using GardeRex_Devices.TCP3500_24S590;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace JalraRen.TCP3500_24S590
{
    /// <summary>
    ///  Defines a device instance of TCP3500 24S590.
    /// </summary>
    public class Device_TCP3500_24S590 : Device_Template
    {
        /// <summary>
        /// Max number of the message retries if the device isn't answering with this amount of retries it will stop talking.
        /// </summary>
        internal const int MSG_TIMEOUT_NUMBER = 3;
        /// <summary>
        /// Chooses the request set in tmrReadTickFnc: true sends the full ReadAllData list and
        /// false sends the three ReadFastData requests.
        /// </summary>
        public bool readAllDataRange;
        /// <summary>
        /// Taken from the API in the constructor, so it holds what the API fills from device
        /// replies and what the user control binds to.
        /// </summary>
        public BindingData_TCP3500_24S590 DevReadBackData;
        public BindingData_Calibration CalReadBackData;
        private bool bOutputEnabled;
        private bool bReverseDirection;
        private byte bPwmDuty;
        public Bootloader_TCP3500_24S590 Bootloader;
        public Bootloader_TCP3500_24S590_Broadcast BootloaderBroadcast;
        public LogFile_TCP3500_24S590 LogToFile;
        public JalraRen.EepromFile eepromFile;
        /// <summary>
        /// True - new board, new gui - GUI for the customer.
        /// </summary>
        public const bool GUI_FOR_CUSTOMER = true;
        /// <summary>
        /// False - Old board, new gui - GUI for the RenviLin application.Acts the same as board CP2400_12L470
        /// </summary>
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Passed unchanged to every EEPROM write in ClearEeprom.
        /// </summary>
        public bool _bCustomerOnly;
        /// <summary>
        /// Size of the receiver message queue for device.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// Size of the transmit queue for the device.
        /// </summary>
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// EEPROM size of the device.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        /// <summary>
        /// Page length of the EEPROM of the device.
        /// </summary>
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        /// <summary>
        /// Owns the serial communication object (SerialComRef) through which every request in this
        /// class is sent.
        /// </summary>
        public GardeRex_API.Api_TCP3500_24S590.Api_TCP3500_24S590 API_TCP3500_24S590;
        /// <summary>
        /// Gates tmrReadTickFnc: while false, read timer ticks send nothing.
        /// </summary>
        private bool _bReadEndless;
        private bool _bLockThread;
        /// <summary>
        /// Read period in milliseconds, used as the tmrRead interval, the chart time step and the
        /// base of the communication timeout.
        /// </summary>
        private ushort _uiReadInterval;
        private bool _bClearErrorsAllConnectedPS;
        public bool _bEnableLogToFile;
        private bool _bBroadCastEnabled;
        /// <summary>
        /// Index of the next free slot in saDeviceRxMsgEventsBuf; AddRxedEvent advances it and
        /// wraps it to 0 at DEV_RX_BUF_SIZE.
        /// </summary>
        public Byte bDeviceRxMsgEventsBufTail;
        public Byte bDeviceRxMsgEventsBufHead;
        public System.Threading.Thread RxMsgExecuteThread;
        /// <summary>
        /// Option texts, apparently for the user control's selection lists; only their contents are
        /// set in this class.
        /// </summary>
        public string[] sReadIntervals;
        public string[] sReadFastIntervals;
        public string[] sUsEuNetwrok;
        public string[] sCommunicationIterface;
        public string[] sCommunicationCANSpeed;
        /// <summary>
        /// Drives periodic reads; its interval always follows uiReadInterval through that
        /// property's setter.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead;
        /// <summary>
        /// Runs tmrCom_Tick every 500 ms to decide whether communication has timed out.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrCom;
        public System.Windows.Threading.DispatcherTimer tmrComFlagTLS;
        /// <summary>
        /// Ticks every 10 ms during a bus search and polls one address per tick.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrSearch;
        public bool bEnable2ndCOM;
        public bool bCalibrationModeEnabled;
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        public ushort uiExtendedCANMsgEnabled;
        public ushort uiCANBusSpeedSelection;
        public ushort uiEuUsNetwork;
        public ushort uiOutVoltage;
        /// <summary>
        /// Same array as DevReadBackData.ReadBackValues; chart series pick their values from it by
        /// iSeriesSourceValIdx, and the log writes all of it.
        /// </summary>
        public ZennoTec.ReadBackValue[] ReadBackValues;

        /// <summary>
        /// Three chart series, indexed 0 to 2, while the public methods take a chart number from 1
        /// to 3.
        /// </summary>
        public ChartSeries[] saChartSeries;

        /// <summary>
        /// Pairs a nominal output voltage with a binary code; saVouts maps 100, 110, 115, 120, 200,
        /// 220, 230 and 240 to codes 0 to 7 in order.
        /// </summary>
        public struct Vouts
        {
            public ushort uiNominalVoltage;
            public byte bBinVoutValue;

            public Vouts(ushort _uiNominalVoltage, byte _bBinVoutValue)
            {
                uiNominalVoltage = _uiNominalVoltage;
                bBinVoutValue = _bBinVoutValue;
            }
        }

        /// <summary>
        /// A struct, so fields are changed in place only through the array element, as in
        /// saChartSeries[0].uiMaxValue = 0; changing a local copy would leave the array unchanged.
        /// </summary>
        public struct ChartSeries
        {
            public System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// Elapsed chart time in seconds, increased by uiReadInterval / 1000 for each point
            /// added.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Upper limit for the chart axis; UpdateChart raises it to one above any larger
            /// reading.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Largest number of points the series keeps; it is 0 until SetSeriesLength computes
            /// it.
            /// </summary>
            public ushort uiSeriesLength;


            /// <summary>
            /// Takes the time base as a ushort and stores it as a double; the maximum value and the
            /// series length both start at 0.
            /// </summary>
            public ChartSeries(System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;

                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }
        public Vouts[] saVouts;
        private ucDevice_TCP3500_24S590 ucDeviceTLP;
        public GardeRex_Devices.Eeprom EepromData;

        public bool bReadEndless
        {
            get
            {
                return _bReadEndless;
            }
            set
            {
                _bReadEndless = value;
            }
        }
        /// <summary>
        /// Setting this also sets tmrRead.Interval, so tmrRead must exist first; a value of 0 also
        /// sets a zero timer interval.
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
                tmrRead.Interval = TimeSpan.FromMilliseconds(_uiReadInterval);
            }
        }
        public bool bClearErrorsAllConnectedPS
        {
            get
            {
                return _bClearErrorsAllConnectedPS;
            }
            set
            {
                _bClearErrorsAllConnectedPS = value;
            }
        }
        public bool bEnableLogToFile
        {
            get
            {
                return _bEnableLogToFile;
            }
            set
            {
                _bEnableLogToFile = value;
            }
        }
        /// <summary>
        /// Bootloader broadcast mode enabled
        /// </summary>
        public bool bBroadCastEnabled
        {
            get
            {
                return _bBroadCastEnabled;
            }
            set
            {
                _bBroadCastEnabled = value;
            }
        }
        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }
        public string[] GetReadFastIntervals
        {
            get { return sReadFastIntervals; }
        }
        /// <summary>
        /// Holds DEV_TX_BUF_SIZE (20) entries.
        /// </summary>
        public RxMessage[] saTxMessageBuf = new RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// One received event: the sender address, the event ID and its payload bytes, as stored by
        /// AddRxedEvent.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }

        /// <summary>
        /// Receiver message queue for device.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        ///  Device instance of TCP3500 24S590.
        /// </summary>
        /// <param name="sDeviceName">Name of the device.</param>
        /// <param name="bDevId">The integer number to identify the device.</param>
        /// <param name="bDeviceAddress">The device address. If it's bigger than 127, the device will communicate with the base address without a serial number, and the address will be changed to the rest.</param>
        public Device_TCP3500_24S590(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            // New devices start in full read mode.
            readAllDataRange = true;
            Bootloader = new Bootloader_TCP3500_24S590();
            BootloaderBroadcast = new Bootloader_TCP3500_24S590_Broadcast();
            LogToFile = new LogFile_TCP3500_24S590();
            eepromFile = new JalraRen.EepromFile();

            API_TCP3500_24S590 = new GardeRex_API.Api_TCP3500_24S590.Api_TCP3500_24S590();
            _bLockThread = true;
            sReadIntervals = new string[] { "once", "1", "2", "3", "5", "10" };
            sReadFastIntervals = new string[] { "once", "1", "2", "4" };
            sUsEuNetwrok = new string[] { "EU 50Hz", "US 60Hz" };
            sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB" };
            sCommunicationCANSpeed = new string[] { "NA" };

            tmrRead = new System.Windows.Threading.DispatcherTimer();
            tmrCom = new System.Windows.Threading.DispatcherTimer();
            tmrComFlagTLS = new System.Windows.Threading.DispatcherTimer();
            tmrSearch = new System.Windows.Threading.DispatcherTimer();

            // Each series gets its own empty collection, source index 0, time base 0 and is
            // disabled until SetChartSeriesSource enables it.
            saChartSeries = new ChartSeries[]
            {new ChartSeries( new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0,0,false),
             new ChartSeries( new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0,0,false),
             new ChartSeries( new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<double, double>>(), 0,0,false)
            };

            saVouts = new Vouts[]
            {
                new Vouts(100, 0),
                new Vouts(110, 1),
                new Vouts(115, 2),
                new Vouts(120, 3),

                new Vouts(200, 4),
                new Vouts(220, 5),
                new Vouts(230, 6),
                new Vouts(240, 7),
            };

            this.EepromData = new GardeRex_Devices.Eeprom();
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;
            // _Init runs before DevReadBackData and CalReadBackData are taken from the API, and
            // the user control receives those same objects, so all three parts share one set of
            // readback data.
            API_TCP3500_24S590._Init(bDeviceAddress);
            API_TCP3500_24S590.SerialComRef.IsWPFApp = true;
            DevReadBackData = API_TCP3500_24S590.DevReadBackData;
            CalReadBackData = API_TCP3500_24S590.CalReadBackData;
            ReadBackValues = DevReadBackData.ReadBackValues;
            ucDevice = new ucDevice_TCP3500_24S590(this, sDeviceName, bDevId, bDeviceAddress, API_TCP3500_24S590.DevReadBackData, API_TCP3500_24S590.CalReadBackData);
            ucDeviceTLP = (ucDevice_TCP3500_24S590)ucDevice;
            // Bootloader replies from the serial layer go to the broadcast bootloader, which
            // RunUpload uses.
            API_TCP3500_24S590.SerialComRef.BldRxDelegate = BootloaderBroadcast.ReceivedBldReply;
            // Runs last because it uses the timers, DevReadBackData and the chart series created
            // above.
            DeviceInitialize();
        }
        /// <summary>
        /// Initializes all the fields of the Device_TCP3500_24S590 class
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            // Each timer is started and then set to IsEnabled = false, which for a DispatcherTimer
            // stops it again, so tmrRead, tmrCom and tmrSearch stay idle until enabled elsewhere.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrCom.Tick += new EventHandler(tmrCom_Tick);
            tmrCom.Interval = TimeSpan.FromMilliseconds(500);
            tmrCom.Start();
            tmrCom.IsEnabled = false;

            // This timer is left running, so the communication status label is updated every 500
            // ms from construction onward.
            tmrComFlagTLS.Tick += new EventHandler(tmrComFlag_Tick);
            tmrComFlagTLS.Interval = TimeSpan.FromMilliseconds(500);
            tmrComFlagTLS.Start();

            tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            tmrSearch.IsEnabled = false;

            // Sets the default read period to 1000 ms, which also sets tmrRead to 1 s through the
            // property setter.
            uiReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Gives each series a (-1, -1) placeholder point; SetChartSeriesSource clears it when
            // a real source is chosen.
            saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>(-1, -1));
            // The device's own address is the first entry and the only one selected, so an upload
            // started without a search targets this device.
            DevReadBackData.DevicesConnectedList.Add(new BindingData_TCP3500_24S590.ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = string.Empty, bSelected = true });
        }
        /// <summary>
        /// Is used to display if any kind of message has been received in the current connection.
        /// </summary>
        private void tmrComFlag_Tick(object sender, EventArgs e)
        {
            // In the Error state the label switches between red and black on each 500 ms tick, so
            // it blinks. Every other state, None included, shows green.
            if (DevReadBackData.ComState == GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.Error)
            {
                if (ucDeviceTLP.txbComState.Foreground == System.Windows.Media.Brushes.Black)
                {
                    ucDeviceTLP.txbComState.Foreground = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    ucDeviceTLP.txbComState.Foreground = System.Windows.Media.Brushes.Black;
                }
            }
            else
            {
                ucDeviceTLP.txbComState.Foreground = System.Windows.Media.Brushes.Green;
            }
        }
        /// <summary>
        /// Selects the device from the multiview tabs.
        /// </summary>
        /// <param name="bIdx">Index of the tab.</param>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceTLP.SelectTab(bIdx);
            // Remembers the tab so the base class can restore it.
            bLastSelectedTab = bIdx;
        }
        /// <summary>
        /// Get current selected tab Index.
        /// </summary>
        public override byte GetSelectedTab()
        {
            return ucDeviceTLP.GetSelectedTab();
        }
        /// <summary>
        /// Stops all the timers.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            // Setting the interval to 0 also gives tmrRead a zero interval; the timers are stopped
            // explicitly as well.
            uiReadInterval = 0;
            bReadEndless = false;
            tmrRead.Stop();
            tmrCom.Stop();
            DevReadBackData.ComState = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.None;
            DevReadBackData.LastComTimeString = string.Empty;
            // Clearing the state and the time text and raising all property changes resets the
            // status shown in the UI.
            DevReadBackData.UpdateAllPropertyChanged();

            ucDeviceTLP.btnTabMonitorRead.Content = "Read";
            ucDeviceTLP.btnTabMonitorRead.IsEnabled = true;
            ucDeviceTLP.btnTabMonitorReadFast.Content = "Read";
            ucDeviceTLP.btnTabMonitorReadFast.IsEnabled = true;
        }
        /// <summary>
        /// Makes sure that the communication has been established by reading back the data once. 
        /// </summary>
        /// <param name="device">Device_TCP3500_24S590 instance</param>
        public void WaitForOnceMessage(Device_TCP3500_24S590 device)
        {
            // Runs on a task so the caller is not blocked. It records the start time, waits 1 s,
            // then sets OK if the device's LastComTime is later than the start time and Error if
            // it is not. For example, a reply 300 ms after the start gives OK.
            System.Threading.Tasks.Task tMyTask = new System.Threading.Tasks.Task(async () =>
            {
                DateTime LastTxComTime = DateTime.Now;
                await System.Threading.Tasks.Task.Delay(1000);
                device.DevReadBackData.ComState = device.DevReadBackData.LastComTime > LastTxComTime ? GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.OK : GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.Error;
            });
            tMyTask.Start();
        }
        /// <summary>
        /// This function is to make sure that communication times out when it expects to and changes the icon to red.
        /// </summary>
        private void tmrCom_Tick(object sender, EventArgs e)
        {
            // Allows three read periods without a reply: with uiReadInterval 1000 the timeout is
            // 3000 ms.
            TimeSpan TimeOut = TimeSpan.FromMilliseconds(uiReadInterval * MSG_TIMEOUT_NUMBER);

            // Skips the check within 100 ms after a send, so replies to the requests just sent
            // have time to arrive before the state is judged.
            if ((DateTime.Now - DevReadBackData.LastTxComTime) > TimeSpan.FromMilliseconds(100))
            {
                DevReadBackData.ComState = (DateTime.Now - DevReadBackData.LastComTime) < TimeOut ? GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.OK : GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.eComState.Error;
            }
        }
        /// <summary>
        /// MonitorReadInterval function sets the time interval for getting data.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrReadTickFnc();
        }
        public void tmrReadTickFnc()
        {
            // Nothing is sent unless endless reading is on, even while tmrRead is ticking.
            if (bReadEndless)
            {
                if (readAllDataRange)
                {
                    ReadAllData();
                }
                else
                {
                    ReadFastData();
                }
            }
        }
        /// <summary>
        ///  Reads and logs all relevant information from the device. 
        /// </summary>
        public void ReadAllData()
        {
            // Axes are updated from the series state before this tick's point is added.
            ucDeviceTLP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTLP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTLP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

            // The chart and the log use the values already held in ReadBackValues, before this
            // tick's requests go out.
            UpdateChart();
            LogDataToFile(ReadBackValues);

            // Marks the send time, which tmrCom_Tick uses for its 100 ms grace period.
            DevReadBackData.LastTxComTime = DateTime.Now;

            // Sends fourteen read requests: input, output, internal and reference values, two
            // temperatures, output power, status, error, warning and control registers.
            API_TCP3500_24S590._TxMsg_Read_VIN_L1();
            API_TCP3500_24S590._TxMsg_Read_FREQ_L1();
            API_TCP3500_24S590._TxMsg_Read_VOUT();
            API_TCP3500_24S590._TxMsg_Read_IOUT();
            API_TCP3500_24S590._TxMsg_Read_VINT();
            API_TCP3500_24S590._TxMsg_Read_VREF();
            API_TCP3500_24S590._TxMsg_Read_TempAmbient();
            API_TCP3500_24S590._TxMsg_Read_TempSec();
            API_TCP3500_24S590._TxMsg_Read_POUT();
            API_TCP3500_24S590._TxMsg_Read_PSUStatus();
            API_TCP3500_24S590._TxMsg_Read_ErrorIndicator1();
            API_TCP3500_24S590._TxMsg_Read_ErrorIndicator2();
            API_TCP3500_24S590._TxMsg_Read_WarningIndicator();
            API_TCP3500_24S590._TxMsg_Read_PSUControl();
        }
        /// <summary>
        /// Same sequence as ReadAllData without file logging, and with only output voltage, output
        /// current and status requested.
        /// </summary>
        public void ReadFastData()
        {
            ucDeviceTLP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTLP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTLP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();


            DevReadBackData.LastTxComTime = DateTime.Now;

            API_TCP3500_24S590._TxMsg_Read_VOUT();
            API_TCP3500_24S590._TxMsg_Read_IOUT();
            API_TCP3500_24S590._TxMsg_Read_PSUStatus();
        }
        /// <summary>
        ///  Reads software version info. 
        /// </summary>
        public void Read_FW_Informations()
        {

        }
        /// <summary>
        ///  Clears all PSU data for the next threshold. 
        /// </summary>
        public void ClearAllPsuData()
        {
        }
        /// <summary>
        /// Sets the device address
        /// </summary>
        /// <param name="bAddress">New device address</param>
        public void SetAddressForGUI(byte bAddress)
        {
            // Keeps the address consistent in three places: the base class field, the API and the
            // serial layer's base address.
            bDevAddr = bAddress;
            API_TCP3500_24S590.SetDevAddr(bAddress);
            API_TCP3500_24S590.SerialComRef.BaseDevAddr = bAddress;
        }
        /// <summary>
        /// Gets the device info in string format.
        /// </summary>
        /// <returns>The device info in string format.</returns>
        public string GetDeviceInfo()
        {
            // Returns fixed text that does not depend on device replies.
            string DevInfo = Environment.NewLine;
            DevInfo += "   Input Voltage (Line to Line):\t\t2 x 340 - 528Vac / 47 - 63Hz" + Environment.NewLine + Environment.NewLine;
            DevInfo += "   Output Voltage (adjustable):\t\t10 - 32Vdc" + Environment.NewLine;
            DevInfo += "   Output Current:\t\t\t125A" + Environment.NewLine;
            DevInfo += "   Nominal Output Power:\t\t3500W (28V/125A) " + Environment.NewLine + Environment.NewLine;
            DevInfo += "   Operational Temperature:\t\t0 – 55°C of case " + Environment.NewLine;
            DevInfo += "   \t\t\t\t\t0 - 70°C of ambient ";

            return DevInfo;
        }
        public void ChartLogInit()
        {
        }
        /// <summary>
        /// uiChartIdx is 1-based (1 to 3). Also clears existing points, including the placeholder,
        /// and resets the time base and axis maximum. A negative iReadbackValueIdx stops
        /// UpdateChart from adding points to that series.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }
        public void UpdateChart()
        {
            // Converts the read period to seconds; for example 500 ms gives a step of 0.5 on the
            // chart's time axis.
            double interval = uiReadInterval / 1000.0;
            // A series gets a point only when it is enabled and has a non-negative source index.
            if ((saChartSeries[0].bSeriesEnabled == true) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += interval;

                // The source index is cast to byte and used to index ReadBackValues.
                saChartSeries[0].series.Add(new System.Collections.Generic.KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, (double)ReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].Value));
                // Drops the oldest point when the count reaches the length limit, so the series
                // scrolls.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }

                // The axis maximum only grows: a reading of 24 with a maximum of 0 sets it to 25,
                // and later smaller readings leave it unchanged.
                if (saChartSeries[0].uiMaxValue < ReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].Value)
                {
                    saChartSeries[0].uiMaxValue = (UInt16)(ReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].Value + 1);
                }
            }
            if ((saChartSeries[1].bSeriesEnabled == true) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += interval;

                saChartSeries[1].series.Add(new System.Collections.Generic.KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, (double)ReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].Value));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }

                if (saChartSeries[1].uiMaxValue < ReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].Value)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)(ReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].Value + 1);
                }

            }
            if ((saChartSeries[2].bSeriesEnabled == true) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += interval;

                saChartSeries[2].series.Add(new System.Collections.Generic.KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, (double)ReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].Value));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }

                if (saChartSeries[2].uiMaxValue < ReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].Value)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)(ReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].Value + 1);
                }

            }
        }
        /// <summary>
        /// uiChartIdx is 1-based. The length covers uiChartRange seconds plus 10% margin. For
        /// example, a range of 60 at 1000 ms gives (60000 / 1000) * 110 / 100 = 66 points. At a 0
        /// interval the length is left unchanged.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (uiReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uiChartRange * 1000) / (uint)uiReadInterval) * 110 / 100);
            }
            ushort cnt = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // Removes the oldest points beyond the new length; when the series is already short
            // enough, the difference is zero or negative and nothing is removed.
            for (int i = 0; i < (cnt - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }
        /// <summary>
        /// Reads the calibration constants 
        /// </summary>
        public void ReadCalibrationConsts()
        {

        }
        /// <summary>
        /// Writes one calibration constant and then requests it back, so CalReadBackData shows the
        /// value the device holds.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            API_TCP3500_24S590.SerialComRef.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            API_TCP3500_24S590.SerialComRef.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        /// <summary>
        /// Writes without reading back.
        /// </summary>
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            API_TCP3500_24S590.SerialComRef.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstToEeprom()
        {
            // Uses pointer 0xFF with data 0 rather than a constant index.
            API_TCP3500_24S590.SerialComRef.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
        }

        /// <summary>
        /// Toggles the flag on each call and returns the new state. Both branches send pointer
        /// 0xFE, with 0xAA55 when enabling and 0x00 when disabling, then request channel 0x18 at
        /// high priority.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                API_TCP3500_24S590.SerialComRef.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0xAA55);
                API_TCP3500_24S590.SerialComRef.TxMsg_ReadChnannelVal(bDevAddr, 0x18, MsgPriority.High);
            }
            else if (!bCalibrationModeEnabled)
            {
                API_TCP3500_24S590.SerialComRef.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0x00);
                API_TCP3500_24S590.SerialComRef.TxMsg_ReadChnannelVal(bDevAddr, 0x18, MsgPriority.High);
            }
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Only clears the local flag; nothing is sent to the device.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            return bCalibrationModeEnabled = false;
        }
        /// <summary>
        /// Reads all calibration data.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            // Sends one read request per entry in uiaCalibrationConstantsValues, using the loop
            // index as the calibration pointer.
            for (int i = 0; i < CalReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                API_TCP3500_24S590.SerialComRef.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }
        /// <summary>
        /// Stores the event at the head of the 20-slot ring buffer, then advances the head and
        /// wraps it from 20 to 0. The tail is not read or changed here.
        /// </summary>
        public override void AddRxedEvent(Byte bAddr, Byte bEvent, Byte[] baData)
        {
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
        /// Used to refresh the GUI.
        /// </summary>
        public override void DoEvents()
        {
            ucDeviceTLP.DoEvents();
        }
        /// <summary>
        /// Stops read back.
        /// </summary>
        public override void StopCommunication()
        {
            // Same as ReadDeviceDataStop, so the timers stop and the read buttons are reset.
            ReadDeviceDataStop();
        }
        /// <summary>
        /// Is used when closing software instance.
        /// </summary>
        public override void Close()
        {
            API_TCP3500_24S590._EnableSerialCom(false);
        }
        /// <summary>
        /// Enables communication with the device.
        /// </summary>
        public override void EnableCommunication()
        {
            // Enables the shared serial port only if it is not on already, then calls the base
            // class and marks the main window as connected.
            if (!GARDEREX_Library.SerialCom.bSerialComEnabled)
            {
                GARDEREX_Library.SerialCom.EnableSerialCom(true);
            }
            base.EnableCommunication();
            JalraRen.MainWindowBindingData.IsConnected = true;
            JalraRen.MainWindowBindingData.BtnConnectText = "Disconnect";
            // Re-applies this device's address and ID after connecting.
            CallChangeAddress(bDevAddr, ID);
        }

        /// <summary>
        /// Each enable creates a new log file object. The header is written, and logging turned on,
        /// only when ExistFile reports true for the path; otherwise the flag stays unchanged.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                LogToFile = new LogFile_TCP3500_24S590(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeaderReadBackValues(ReadBackValues);
                    bEnableLogToFile = true;
                }
            }
            else
            {
                // The flag is cleared before the file is closed and released, so LogDataToFile no
                // longer touches LogToFile once it is null.
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }
        /// <summary>
        /// Writes one row of all readback values, marked "G", only while logging is enabled.
        /// </summary>
        public void LogDataToFile(ZennoTec.ReadBackValue[] ReadBackValues)
        {
            if (bEnableLogToFile)
            {
                LogToFile.WriteDataReadBackValues(ReadBackValues, "G");
            }
        }

        public override void UpdateReadInterval()
        {
            base.UpdateReadInterval();
        }

        /// <summary>
        ///  Change output voltage of the device transmitted by CAN interface. 
        /// </summary>
        /// <param name="dVoltage">Voltage to set in mV.</param>
        /// <param name="bSaveToEeprom">True = value changed it saved to EEPROM, False - not saved to EEEPROM.</param>
        public bool SetOutputVoltage(ushort dVoltage, bool bSaveToEeprom, bool isWriteGlobal)
        {
            // Accepts 9500 to 32500 mV inclusive. For example, 24000 is sent and the method
            // returns true, while 33000 sends nothing and returns false.
            if ((dVoltage >= 9500) && (dVoltage <= 32500))
            {
                if (isWriteGlobal)
                {
                    // Starts a reply check for each device from index 1 on. Those entries must be
                    // of this device type for the cast to succeed.
                    for (int i = 1; i < JalraRen.DeviceManager.DevList.Count; i++)
                    {
                        WaitForOnceMessage((Device_TCP3500_24S590)JalraRen.DeviceManager.DevList[i]);
                    }

                    // The global write goes to address 0xFF and passes the clear-errors and
                    // second-COM flags along with the EEPROM choice.
                    API_TCP3500_24S590.SerialComRef.TxMsg_SetOutputVoltage(0xFF, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                }
                else
                {
                    // Starts the 1 s reply check for this device before sending, so the status
                    // reflects whether the device answers.
                    WaitForOnceMessage(this);

                    API_TCP3500_24S590.SerialComRef.TxMsg_SetOutputVoltage(bDevAddr, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);

                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same structure as SetOutputVoltage: the global path checks the other devices and sends
        /// to 0xFF, and the local path checks this device and sends to bDevAddr.
        /// </summary>
        public void Write_PSU_Control(bool isWriteGlobal, bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            if (isWriteGlobal)
            {
                for (int i = 1; i < JalraRen.DeviceManager.DevList.Count; i++)
                {
                    WaitForOnceMessage((Device_TCP3500_24S590)JalraRen.DeviceManager.DevList[i]);
                }

                API_TCP3500_24S590.SerialComRef.TxMsg_Control(0xFF, enStandByMode, enSwInhibit, isTwoPhaseOperation, isThreePhaseOperation, enSWOVP, saveToEeprom);
            }
            else
            {
                WaitForOnceMessage(this);

                API_TCP3500_24S590.SerialComRef.TxMsg_Control(bDevAddr, enStandByMode, enSwInhibit, isTwoPhaseOperation, isThreePhaseOperation, enSWOVP, saveToEeprom);
            }

        }
        public void Read_PSU_Control(bool isWriteGlobal)
        {
            if (isWriteGlobal)
            {
                for (int i = 1; i < JalraRen.DeviceManager.DevList.Count; i++)
                {
                    WaitForOnceMessage((Device_TCP3500_24S590)JalraRen.DeviceManager.DevList[i]);
                }
                // Requests channel 17 at low priority from address 0xFF, or from this device in
                // the local branch.
                API_TCP3500_24S590.SerialComRef.TxMsg_ReadChnannelVal(0xFF, 17, MsgPriority.Low);
            }
            else
            {
                WaitForOnceMessage(this);
                API_TCP3500_24S590.SerialComRef.TxMsg_ReadChnannelVal(bDevAddr, 17, MsgPriority.Low);
            }

        }

        /// <summary>
        ///  Changes the device address through CAN interface.
        /// </summary>
        /// <param name="newDevAddress">Value of the new address. </param>
        public bool SetDeviceAddress(byte newDevAddress)
        {
            // Sends a two-byte value, 0 followed by the new address, to channel 14 at address
            // 0xFF. It always returns true, whether or not any device answers.
            byte[] baVal = new byte[2];
            baVal[0] = 0;
            baVal[1] = newDevAddress;
            API_TCP3500_24S590.SerialComRef.TxMsg_WriteChnannelVal(0xFF, 14, baVal, 1);
            return true;
        }

        /// <summary>
        ///  Adds a device to be uploaded in the devices list. 
        /// </summary>
        /// <param name="bAddress">Address of the device in the communication bus.</param>
        public void AddDeviceToUploadList(byte bAddress)
        {
            // Unlike the constructor's own entry, added devices start unselected with an empty
            // firmware revision.
            DevReadBackData.DevicesConnectedList.Add(new BindingData_TCP3500_24S590.ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = string.Empty, bSelected = false });
        }
        /// <summary>
        /// Clears all devices to be uploaded in the upload devices list.
        /// </summary>
        public void ClearDeviceToUploadList()
        {
            DevReadBackData.DevicesConnectedList.Clear();
        }
        public bool bSearchEnabled
        {
            get
            {
                return _bSearchEnabled;
            }
            set
            {
                _bSearchEnabled = value;
            }
        }
        /// <summary>
        /// Next address to poll; SearchBus resets it to 1 and tmrSearch_Tick advances it.
        /// </summary>
        byte bAddressToSearch;
        bool _bSearchEnabled;
        /// <summary>
        ///  Starts searching the Serial Communication Bus.
        /// </summary>
        public void SearchBus()
        {
            // Does nothing while a search is already running, so a second call cannot restart the
            // scan.
            if (bSearchEnabled == false && !tmrSearch.IsEnabled)
            {
                JalraRen.DeviceManager.StopCommunicationAllDevices();
                // Blocks the calling thread for 500 ms between stopping all devices and
                // reconnecting.
                System.Threading.Thread.Sleep(500);
                EnableCommunication();

                DevReadBackData.DevicesConnectedList.Clear();
                // Starts at address 1 with an empty list, so the results contain only devices that
                // answer during this search.
                bAddressToSearch = 0x01;
                ucDeviceTLP.UpdateStatusLog("Searching Bus :");
                ucDeviceTLP.UpdateProgressBar(0);
                bSearchEnabled = true;
                DevReadBackData.SearchConnectedDevices = true;
                // Enabling the 10 ms search timer starts the polling in tmrSearch_Tick.
                tmrSearch.IsEnabled = true;
            }
        }
        /// <summary>
        /// tmrSearch_Tick (timer) polls one bus address per tick and displays the search results when all addresses have been polled.
        /// </summary>
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            if (bSearchEnabled == true)
            {
                // Addresses 1 to 127 each get one read request for channel 0x10. The progress bar
                // uses the next address: after polling 127 it shows 128 * 100 / 127 = 100.
                if (bAddressToSearch < 128)
                {
                    API_TCP3500_24S590.SerialComRef.TxMsg_ReadChnannelVal(bAddressToSearch, 0x10, MsgPriority.High);
                    bAddressToSearch++;
                    ucDeviceTLP.UpdateProgressBar((ushort)(bAddressToSearch * 100 / 127));
                }
                else if (bAddressToSearch < 128 + 22)
                {
                    // Ticks 128 to 149 send nothing, which gives about 220 ms at 10 ms per tick
                    // for late replies before the pending check.
                    bAddressToSearch++;
                }
                else
                {
                    // The timer keeps ticking while messages are pending. Once none are pending,
                    // the flags clear and the timer stops.
                    if (SerialComMessages_TCP3500_24S590.NoMoreMessagesExpected() == false)
                    {
                        return;
                    }
                    // The search state and the timer are cleared only after no more messages are
                    // expected.
                    bSearchEnabled = false;
                    DevReadBackData.SearchConnectedDevices = false;
                    tmrSearch.IsEnabled = false;
                    ucDeviceTLP.UpdateStatusLog("");
                    ucDeviceTLP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString());
                    ucDeviceTLP.UpdateStatusLog("Searching Finished.");
                    ucDeviceTLP.UpdateStatusLog("");
                    // Prints each found device with the address and firmware revision that the
                    // reply handling stored in the list.
                    foreach (var device in DevReadBackData.DevicesConnectedList)
                    {
                        ucDeviceTLP.UpdateStatusLog(" Device address: " + device.sAddress + ",  FW version: " + device.uiFwRevision);
                    }
                }
            }
        }
        public ushort GetDeviceToUploadListCount()
        {
            return (ushort)DevReadBackData.DevicesConnectedList.Count();
        }
        public void RunUpload()
        {
            // Stops every device in the manager's list and resets the shared transmit buffer, so
            // no queued request goes out during the upload.
            for (int i = 0; i < JalraRen.DeviceManager.DevList.Count; i++)
            {
                JalraRen.DeviceManager.DevList[i].StopCommunication();
                SerialComMessages_TCP3500_24S590.ResetTxBuffer();
            }

            bBroadCastEnabled = true;
            EnableCommunication();

            if (!bBroadCastEnabled)
            {
                Bootloader.StartFWUpload(bDevAddr);
            }
            else
            {
                // Converts each list entry's address text to a byte; Convert.ToByte throws for
                // text that is not a number from 0 to 255.
                byte[] baDevicesConnectedAdresses = new byte[DevReadBackData.DevicesConnectedList.Count()];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count(); i++)
                {
                    baDevicesConnectedAdresses[i] = System.Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                // Uploads to every address in the connected list, including the entry the
                // constructor adds for this device.
                BootloaderBroadcast.StartFWUpload(baDevicesConnectedAdresses);
            }
        }
        /// <summary>
        /// Loads the content of the file to be uploaded and fills the EepromPage table.
        /// </summary>
        /// <returns>True if reading ended successfully and false if unsuccessful.</returns> 
        public bool ImportEepromTable(string sFileName)
        {
            bool bResult;
            // Fills the device's EEPROM content from the file using a length of 256, which equals
            // DEV_EEPROM_LENGTH_IN_BYTES.
            bResult = JalraRen.EepromTable.ImportEepromTable(sFileName, API_TCP3500_24S590.SerialComRef.DevReadBackData.EepromContent, eepromFile, 256);
            return bResult;
        }
        /// <summary>
        /// Saves the eeprom table in text format. 
        /// </summary>
        /// <param name="sFileName">The name of the file with which the eeprom table will be created.</param>
        /// <returns>True if saved successfully and false if save was unsuccessful.</returns>
        public bool ExportEepromTable(string sFileName)
        {
            bool bResult;
            // Writes the EEPROM content currently held in DevReadBackData to the file, with a
            // fixed table title.
            bResult = JalraRen.EepromTable.ExportEepromTable(sFileName, API_TCP3500_24S590.SerialComRef.DevReadBackData.EepromContent, eepromFile, "EEPROM Table TCP3500-24S590");
            return bResult;
        }
        /// <summary>
        /// Clears eeprom table from the memory.
        /// </summary>
        public void ClearEeprom()
        {
            // A 16-byte block with every byte set to 0xFF.
            byte[] Clear = new byte[16];
            for (var i = 0; i < Clear.Length; i++)
            {
                Clear[i] = 0xFF;
            }

            // Sixteen writes at offsets 0, 16, up to 240 cover all 256 EEPROM bytes.
            for (int i = 0; i < 16; i++)
            {
                API_TCP3500_24S590.SerialComRef.TxMsg_WriteEepromData(bDevAddr, (ushort)(16 * i), (ushort)(Clear.Length), Clear, _bCustomerOnly);
                // Together these two calls pause for 80 ms after each write and block the calling
                // thread, so clearing takes at least 1.28 s.
                System.Threading.Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }
    }
}
