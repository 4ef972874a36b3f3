/*
 * Models one TCP3500_H060G power supply on a serial bus for the GUI. User actions become request
 * messages sent through the static SerialCom_TCP3500_H060G helpers, and replies are decoded into
 * readings, status flags, EEPROM rows and calibration constants kept in DevReadBackData and
 * saMonitorReadBackValues. Requests go out without waiting for an answer. Replies enter a 20-slot
 * ring buffer through AddRxedEvent, and a 10 ms dispatcher timer drains one slot per tick through
 * ExecuteRxedMessages. A second timer repeats ReadAllData at ulReadInterval, which also feeds the
 * three chart series and the log file from the latest values, and a third timer scans bus
 * addresses 1 to 127 for firmware-revision replies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalraRen;
using System.Timers;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using JalraRen.TCP3500_H060G;


namespace JalraRen.TCP3500_H060G
{
    //--------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------
    //--------------------------------------------------------------------------------------------------
        
        /// <summary>
        /// Device TCP3500_H060 functions.
        /// </summary>
            
        public class Device_TCP3500_H060G : Device_Template
        {
            public const bool GUI_FOR_CUSTOMER = true;
            public const bool GUI_FOR_RENVILIN_INTERNAL = false;
            /// <summary>
            /// Passed as the last argument of the EEPROM read, clear and customer-mode write
            /// requests. It decides which EEPROM area or access mode those messages select.
            /// </summary>
            private bool _bCustomerOnly = false;

            /// <summary>
            /// File handling functions.
            /// </summary>
            public LogFile_TCP3500_H060G LogToFile = new LogFile_TCP3500_H060G();
            /// <summary>
            /// Used only by ImportEepromTable and ExportEepromTable. Its path is overwritten with
            /// the chosen file name on each call.
            /// </summary>
            public EepromFile_TCP3500_H060G EepromFile = new EepromFile_TCP3500_H060G();

            /// <summary>
            /// Size of the array used for device Rx message queuing.
            /// </summary>
            public const byte DEV_RX_BUF_SIZE = 20;
            /// <summary>
            /// Size of the array used for device Tx message queuing.
            /// </summary>
            public const byte DEV_TX_BUF_SIZE = 20;
            /// <summary>
            /// Total number of bytes in EEPROM memory
            /// </summary>
            public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
            /// <summary>
            /// Total number of bytes in EEPROM memory of one RenviLin part.
            /// </summary>
            public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
            /// <summary>
            /// Size of one page in EEPROM of one RenviLin part.
            /// </summary>
            public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

            /// <summary>
            /// Thread for execution of received messages.
            /// </summary>
            public System.Threading.Thread RxMsgExecuteThread;

            /// <summary>
            /// Status, whether reading of data from device is automatically reading again after specified interval or not. 
            /// Used by timer. 
            /// </summary>
            private bool _bReadEndless = false;
            /// <summary>
            /// Read by ReadDeviceData, tmrRead_Tick and StopCommunication. It is cleared by
            /// ReadDeviceDataStop and by SetMonitorReadInterval(0). Once it is false, the next read
            /// tick disables the read timer.
            /// </summary>
            public bool bReadEndless
            {
                set { _bReadEndless = value; }
                get { return _bReadEndless; }
            }
            /// <summary>
            /// Interval in what Device should be read. 
            /// </summary>
            private uint _ulReadInterval = 0;
            /// <summary>
            /// The setter pushes the value into tmrRead straight away, in milliseconds. Zero means
            /// no periodic reading: ClearErrors then fetches Vref itself, SetSeriesLength keeps the
            /// old length, and UpdateChart advances the time axis by 0.
            /// </summary>
            public uint ulReadInterval
            {
                set
                {
                    _ulReadInterval = value;
                    tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
                }
                get { return _ulReadInterval; }
            }
            /// <summary>
            /// Status, whether main thread for execution of Received messages is running or not. 
            /// </summary>/// 
            private bool _bLockThread = true;
            public bool bLockThread
            {
                set
                {
                    _bLockThread = value;
                }
                get { return _bLockThread; }
            }


            /// <summary>
            /// This and the next flags are the GUI's copy of control-word bits. The Set methods
            /// toggle a flag before CreateControlWord reads it. Status-word replies (channel 19)
            /// overwrite bStandByEn, bInhibitEn and b2PhaseEn from bits 6, 5 and 7, but they leave
            /// bOVPEn and b2PhaseEnRequest alone.
            /// </summary>
            private bool _bStandByEn = false;
            public bool bStandByEn
            {
                get { return _bStandByEn; }
                set { _bStandByEn = value; }
            }

            private bool _bInhibitEn = false;
            public bool bInhibitEn
            {
                get { return _bInhibitEn; }
                set { _bInhibitEn = value; }
            }

            private bool _b2PhaseEn = false;
            public bool b2PhaseEn
            {
                get { return _b2PhaseEn; }
                set { _b2PhaseEn = value; }
            }

            /// <summary>
            /// CreateControlWord uses this flag, not b2PhaseEn. It sets bit 2 when the flag is true
            /// and bit 3 when it is false, so exactly one of the two bits is set.
            /// </summary>
            private bool _b2PhaseEnRequest = false;
            public bool b2PhaseEnRequest
            {
                get { return _b2PhaseEnRequest; }
                set { _b2PhaseEnRequest = value; }
            }

            private bool _bOVPEn = false;
            public bool bOVPEn
            {
                get { return _bOVPEn; }
                set { _bOVPEn = value; }
            }


            /// <summary>
            /// Starts true. SetStandByAllConnectedPS flips it before it is sent, so the first call
            /// sends false.
            /// </summary>
            private bool _bOutputEnAllConnectedPS = true;
            public bool bOutputEnAllConnectedPS
            {
                get { return _bOutputEnAllConnectedPS; }
                set { _bOutputEnAllConnectedPS = value; }
            }

            /// <summary>
            /// True only while ClearErrors runs. It rides along in every set-output-voltage
            /// message, so a voltage set during that window also carries the clear request.
            /// </summary>
            private bool _bClearErrorsAllConnectedPS = false;
            public bool bClearErrorsAllConnectedPS
            {
                get { return _bClearErrorsAllConnectedPS; }
                set { _bClearErrorsAllConnectedPS = value; }
            }


            /// <summary>
            /// Options for saving output voltage to EEPROM.
            /// </summary>
            private const bool SAVE_VOUT_TO_EEPROM = true;
            private const bool NO_SAVE_VOUT_TO_EEPROM = false;
            /// <summary>
            /// Set by EnableLog and checked by each decoded reply and by LogDataToFile. It decides
            /// whether values are copied into the log record.
            /// </summary>
            public bool _bEnableLogToFile = false;
            public bool bEnableLogToFile
            {
                set { _bEnableLogToFile = value; }
                get { return _bEnableLogToFile; }
            }

            /// <summary>
            /// Decides which bootloader object receives firmware-update replies in
            /// ExecuteRxedMessages. RunUpload sets it and BreakUpload clears it.
            /// </summary>
            private bool _bBroadCastEnabled = false;
            public bool bBroadCastEnabled
            {
                set { _bBroadCastEnabled = value; }
                get { return _bBroadCastEnabled; }
            }

            /// <summary>
            /// While true, firmware-revision replies are added to the connected-device list and the
            /// status log instead of filling sFWrev.
            /// </summary>
            private bool _bSearchEnabled = false;
            public bool bSearchEnabled
            {
                set { _bSearchEnabled = value; }
                get { return _bSearchEnabled; }
            }

            public bool bCustomerOnly
            {
                set { _bCustomerOnly = value; }
                get { return _bCustomerOnly; }
            }

            /// <summary>
            /// Second COM port is enabled.
            /// </summary>
            public bool bEnable2ndCOM = false;

            /// <summary>
            /// Custom User Control of this device.
            /// </summary>
            private ucDevice_TCP3500_H060G ucDeviceTCP;

            /// <summary>
            /// Used by RunUpload, BreakUpload and the firmware-update reply case. That case checks
            /// that one of the two is non-null, and bBroadCastEnabled picks which one gets the
            /// reply.
            /// </summary>
            public Bootloader_TCP3500_H060G Bootloader;
            public Bootloader_TCP3500_H060G_Broadcast BootloaderBroadcast;

            /// <summary>
            /// Settable read intervals in combobox.
            /// </summary>
            public string[] GetReadIntervals
            {
                get { return sReadIntervals; }
            }
            /// <summary>
            /// Next bus address the search timer probes. It counts 1 to 127 while sending, then
            /// keeps counting to 150 as a grace period before the search may end.
            /// </summary>
            private byte bAddressToSearch = 0;
            private byte bAddressToSearchWithReplyReceived = 0;
            /// <summary>
            /// Labels for the read-interval combobox. Apart from "once" and "custom", each entry is
            /// a whole number of milliseconds.
            /// </summary>
            public string[] sReadIntervals =
            {
                "once",
                "250",
                "500",
                "1000",
                "2000",
                "5000",
                "custom",
            };
            /// <summary>
            /// Selectable chart values in combobox.
            /// </summary>
            public string[] GetChartReadValues
            {
                get { return sChartReadValues; }
            }
            /// <summary>
            /// Labels for the chart-source combobox. iSeriesSourceValIdx indexes
            /// saMonitorReadBackValues in eReadbackValueIdx order, not this list.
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
            /// Variable for modbus protocol implementation.
            /// Stores some Device Information.
            /// </summary>
            /// 
            public static TCP3500_H060G.Protocol_TCP3500_H060G.RxMessage[] saTxMessageBuf = new TCP3500_H060G.Protocol_TCP3500_H060G.RxMessage[DEV_TX_BUF_SIZE];
            
            /// <summary>
            /// Queue with function return messages.
            /// </summary>
            public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
            /// <summary>
            /// Index to end of Device Received messages queue.
            /// </summary>
            public byte bDeviceRxMsgEventsBufTail = 0;
            /// <summary>
            /// Index to head (start) of Device Received messages queue.
            /// </summary>
            public byte bDeviceRxMsgEventsBufHead = 0;

            /// <summary>
            /// Structure that describes charts data series.
            /// </summary>
            public struct ChartSeries
            {
                //historical data
                public ObservableCollection<KeyValuePair<double, double>> series;
                //index for readback values
                public short iSeriesSourceValIdx;
                /// <summary>
                /// Time base 
                /// </summary>
                public double uiChartTimeBase;
                /// <summary>
                /// Chart trace is enabled.
                /// </summary>
                public bool bSeriesEnabled;
                /// <summary>
                /// Maximum value in series for scaling.
                /// </summary>
                public ushort uiMaxValue;
                /// <summary>
                /// Maximum number of points in series.
                /// </summary>
                public ushort uiSeriesLength;

                /// <summary>
                /// uiMaxValue and uiSeriesLength start at 0. SetSeriesLength must run before the
                /// trimming in UpdateChart keeps a useful number of points. ChartSeries is a struct
                /// held in an array, so callers change fields through saChartSeries[i]; changing a
                /// local copy would not reach the array.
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
            /// These are possible chart series sources
            /// </summary>
            public enum eReadbackValueIdx
            {
                /// Input voltage L1-L2
                eVinL12 = 0,
                /// Input voltage L2-L3
                eVinL23 = 1,
                /// Input voltage L3-L1
                eVinL31 = 2,
                /// Input frequency L1
                eFreqL12 = 3,
                /// Input frequency L2
                eFreqL23 = 4,
                /// Input frequency L3
                eFreqL31 = 5,
                /// Converter ambient temperature.
                eTamb = 6,
                /// Output Voltage
                eVout = 7,
                /// Output Current
                eIout = 8,
                ///Output power
                ePout =9,
                ///Secondary Side Internal Voltage
                eVint = 10,
                /// Digital reference voltage
                eVref = 11,
                /// Secondary Converter Temperature
                eTsec = 12

            }

            /// <summary>
            /// Received message events.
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
                eEvtRxMsgEventCount = 7,
            }

            /// <summary>
            /// Received message event queue item.
            /// </summary>
            public struct sRxMsgEvent
            {
                /// <summary>
                /// Sender address as given to AddRxedEvent. During a bus search, this is the
                /// address reported for each device that answers.
                /// </summary>
                public byte bDevAddress;
                public byte bEventID;
                /// <summary>
                /// Raw reply bytes. ExecuteRxedMessages reads byte 6 as the channel or function
                /// code, and the firmware-revision case also reads byte 7, so a queued array needs
                /// at least 8 bytes for that case.
                /// </summary>
                public byte[] baData;
            }

            /// <summary>
            /// Monitor fields in tab.
            /// </summary>
            public struct MonitorReadBackValue
            {
                /// <summary>
                /// One entry per monitored quantity. uiVal holds the latest decoded value, scaled
                /// for Vout, Iout and Vint and raw for the rest. UpdateChart and LogDataToFile read
                /// it.
                /// </summary>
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
            /// Array that holds chart series objects.
            /// </summary>
            public ChartSeries[] saChartSeries = new ChartSeries[3]
            {
                new ChartSeries (new ObservableCollection <KeyValuePair<double,double>> (), 0, 0, false),
                new ChartSeries (new ObservableCollection <KeyValuePair<double,double>> (), 0, 0, false),
                new ChartSeries (new ObservableCollection <KeyValuePair<double,double>> (), 0, 0, false),
            };

            /// <summary>
            /// Holds the latest readings as text, the status, error and control words, debug words,
            /// the calibration array and the connected-device list. The reply decoder writes all of
            /// these.
            /// </summary>
            public BindingData DevReadBackData = new BindingData();
            /// <summary>
            /// Array of monitor fields in tab with description and chart properties
            /// </summary>
            public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[13]
            {
                new MonitorReadBackValue("Vin L12", 0, 0, false),
                new MonitorReadBackValue("Vin L23", 0, 0, false),
                new MonitorReadBackValue("Vin L31", 0, 0, false),                
                new MonitorReadBackValue("Freq L12", 0 ,0, false),
                new MonitorReadBackValue("Freq L23", 0 ,0, false),
                new MonitorReadBackValue("Freq L31", 0 ,0, false),
                new MonitorReadBackValue("Tamb", 0, 0, false),
                new MonitorReadBackValue("Vout", 0, 0, false),
                new MonitorReadBackValue("Iout", 0, 0, false),                
                new MonitorReadBackValue("Pout", 0 ,0, false),                
                new MonitorReadBackValue("Vint", 0, 0, false),
                new MonitorReadBackValue("Vref", 0, 0, false),
                new MonitorReadBackValue("Tsec", 0, 0, false),

            };

            /// <summary>
            /// EEPROM table with one row per byte. Replies, file import and UpdateEepromData fill
            /// it; WriteEeprom and ExportEepromTable read it.
            /// </summary>
            public Eeprom EepromData = new Eeprom();

            /// <summary>
            /// Dispatcher timer for device monitor periodical reading.
            /// </summary>
            public DispatcherTimer tmrRead = new DispatcherTimer();
            /// <summary>
            /// Dispatcher timer for device received messages executing.
            /// </summary>
            public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
            /// <summary>
            /// Dispatcher timer for device searching over the bus.
            /// </summary>
            public DispatcherTimer tmrSearch = new DispatcherTimer();

            /// <summary>
            /// Constructor.
            /// </summary>
            public Device_TCP3500_H060G(ucDevice_TCP3500_H060G ucDev, Byte bDeviceAddress)
            {
                // The address is set before DeviceInitialize, because that method puts bDevAddr
                // into the connected-device list.
                bDevAddr = bDeviceAddress;
                DeviceInitialize();
                // Uses the supplied control, or creates an empty one when null is passed, so
                // ucDeviceTCP is never null after construction.
                ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_H060G();
                ucDevice = ucDeviceTCP;

            }
            public Device_TCP3500_H060G(string sDeviceName, Byte bDevId, Byte bDeviceAddress)
            {
                // This constructor creates the control and passes this object to it. The cast
                // below keeps a typed reference next to the base-class ucDevice field.
                bDevAddr = bDeviceAddress;
                sDevName = sDeviceName;
                DeviceInitialize();
                ucDevice = new ucDevice_TCP3500_H060G(this, sDeviceName, bDevId, bDeviceAddress);
                
                // Keep specific User Control object.
                ucDeviceTCP = (ucDevice_TCP3500_H060G)ucDevice;

            }
            /// <summary>
            /// This function returns Device info.
            /// </summary>
            /// <returns></returns>
            public string GetDeviceInfo()
            {
                // Fixed description text, not read from the device.
                string sDeviceDescroption = Environment.NewLine +
                "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                "   Output Voltage (adjustable):        19 - 61Vdc " + Environment.NewLine +
                "   Output Current :                    73A         " + Environment.NewLine +
                "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                "                                       0 - 70°C of ambient ";

                return sDeviceDescroption;
            }
            

            /// <summary>
            /// This function initializes device for first use. 
            /// This function is called after Device is created.
            /// </summary>
            public void DeviceInitialize()
            {
                // Tells the base class that multi-view is supported and that received-message
                // execution is active. tmrExecuteRxedData_Tick checks the second flag on each
                // tick.
                bMultiViewSupported = true;
                bRxMsgExecuteThreadEnable = true;

                // Timer for periodical device message transmitting - reading of monitor device values.
                tmrRead.Tick += new EventHandler(tmrRead_Tick);
                // Started and then disabled at once, because setting IsEnabled to false stops a
                // DispatcherTimer. The read timer is configured but idle until ReadDeviceData
                // enables it.
                tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
                tmrRead.Start();
                tmrRead.IsEnabled = false;


                #region Threads

                // Create timer for execution of thread execution - executions theads are not used. All commands are send without waiting response.
                tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
                // Drains at most one queued reply per 10 ms tick, which is roughly 100 replies a
                // second. This timer runs from construction on.
                tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
                tmrExecuteRxedData.Start();
                tmrExecuteRxedData.IsEnabled = true;
              
                // A DispatcherTimer created this way belongs to the dispatcher of the constructing
                // thread. This line therefore raises that thread's priority, not a separate worker
                // thread.
                tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

                tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
                // Probes one address per 10 ms tick once SearchBus enables it. It stays stopped
                // until then.
                tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
                tmrSearch.Start();
                tmrSearch.IsEnabled = false;

                #endregion
                //Default setting of read interval
                ulReadInterval = 1000;

                #region Init Chart properties

                // Each series gets a (-1, -1) placeholder point. The time base starts at 0 and
                // then advances by one read interval per chart update.
                saChartSeries[0].uiChartTimeBase = 0;
                saChartSeries[1].uiChartTimeBase = 0;
                saChartSeries[2].uiChartTimeBase = 0;

                saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
                #endregion

                // The device's own address goes into the list as the only selected entry.
                // SearchBus and ClearDeviceToUploadList later clear the list.
                ConnectedDevice connectedDevice = new ConnectedDevice();
                connectedDevice.sAddress = bDevAddr.ToString();
                connectedDevice.uiFwRevision = 0;
                connectedDevice.bSelected = true;
                DevReadBackData.DevicesConnectedList.Add(connectedDevice);

            }

            

            public override void SelectTab(byte bIdx)
            {
                // The control does the selection. The index is also stored in the base-class field
                // bLastSelectedTab.
                ucDeviceTCP.SelectTab(bIdx);
                bLastSelectedTab = bIdx;
            }

            public override byte GetSelectedTab()
            {
                return ucDeviceTCP.GetSelectedTab();
            }
            /// <summary>
            /// This function sets output voltage of Controller. Check limits of Vout, because it is very risky
            /// for PSU as it could cause damage and voiding of warranty.
            /// </summary>
            /// <param name="uiVoltage"></param>
            /// 
            public bool SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
            {
                bool success = true;
                // Nothing is sent outside 19000 - 61000, and the method returns false. These
                // bounds are 1000 times the 19 - 61 Vdc span quoted by GetDeviceInfo. The third
                // argument is fixed at true, unlike SetStandByAllConnectedPS, which passes its
                // toggled flag there.
                if (uiVoltage >= 19000 && uiVoltage <= 61000)
                {
                    SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                }
                else
                {
                    success = false;
                }
                return success;
            }

            public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
            {
                // Sent to address 255 with no range check. The device's own address is not used.
                SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltageGlobal(255, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
            }
            public void SetStandByAllConnectedPS()
            {
                // Toggled before sending. Voltage 0 is sent with the new flag in the slot where
                // SetOutputVoltage passes true. A status-word read (channel 19) follows so the
                // reply updates the flags.
                bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
                SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);
            }

            public bool SetStandBy()
            {
                byte[] baMsg = new byte[2];
                UInt16 uiControlWord = 0;

                // Flips the flag first so CreateControlWord sees the new state. The return value
                // is the local flag, not a confirmed device state; a later status-word reply can
                // change it.
                bStandByEn = !bStandByEn;
                #region generating control word
                uiControlWord = CreateControlWord(false);
                #endregion generating control word
                // Control word goes out big-endian: high byte first. For example, 0x0009 is sent
                // as 0x00, 0x09.
                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                // Pause between the write and the read-back of channel 17. If this runs on the
                // dispatcher thread, replies are not drained during the pause, because the drain
                // timer ticks on that same thread.
                Thread.Sleep(100);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
                return bStandByEn;
            }

            public bool SetInhibit()
            {
                byte[] baMsg = new byte[2];
                UInt16 uiControlWord = 0;

                bInhibitEn = !bInhibitEn;
                #region generating control word
                uiControlWord = CreateControlWord(false);
                #endregion generating control word
                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                Thread.Sleep(100);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
                return bInhibitEn;
            }

            public bool Set2Phase()
            {
                byte[] baMsg = new byte[2];
                UInt16 uiControlWord = 0;

                // Both flags are flipped. Only b2PhaseEnRequest reaches the control word; a later
                // status-word reply resets b2PhaseEn from bit 7.
                b2PhaseEn = !b2PhaseEn;
                b2PhaseEnRequest = !b2PhaseEnRequest;
                #region generating control word
                uiControlWord = CreateControlWord(false);
                #endregion generating control word
                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                Thread.Sleep(100);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
                return b2PhaseEn;
            }

            public bool SaveControlConfiguration()
            {
                byte[] baMsg = new byte[2];
                UInt16 uiControlWord = 0;

                #region generating control word
                // Same word as the toggle methods, with no flag changed, plus bit 15 set by
                // passing true. The method returns true whatever the device answers.
                uiControlWord = CreateControlWord(true);
                #endregion generating control word
                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                Thread.Sleep(100);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
                return true;
            }

            public bool SetOVP()
            {
                byte[] baMsg = new byte[2];
                UInt16 uiControlWord = 0;

                // OVP has no bit in the decoded status word, so this flag is never refreshed from
                // the device; only this method changes it.
                bOVPEn = !bOVPEn;
                #region generating control word
                uiControlWord = CreateControlWord(false);
                #endregion generating control word
                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                Thread.Sleep(100);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, uiControlWord);
                return bOVPEn;
            }

            private ushort CreateControlWord(bool bSave)
            {
                // Bit layout: bit 0 standby, bit 1 inhibit, bit 2 two-phase request, bit 3 its
                // inverse, bit 4 OVP, and bit 15 only when saving. Example: with standby on and
                // everything else off, bits 0 and 3 give 0x0009, or 0x8009 with bSave.
                ushort uiControlWord = 0;
                // Control word composition
                uiControlWord |= Convert.ToUInt16(bStandByEn);
                uiControlWord |= (ushort)(Convert.ToUInt16(bInhibitEn) << 1);
                uiControlWord |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
                uiControlWord |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
                uiControlWord |= (ushort)(Convert.ToUInt16(bOVPEn) << 4);

                if (bSave)
                {
                    uiControlWord |= 0x8000;
                }                
                return uiControlWord;
            }

            /// <summary>
            /// This function clears status words / errors. 
            /// </summary>
            public bool ClearErrors()
            {
                // Resends the current reference voltage with the clear flag set, which carries the
                // clear request. With no periodic reading (interval 0), Vref is requested first
                // and one queued reply is processed. If uiVref is outside 19000 - 61000,
                // SetOutputVoltage sends nothing.
                string sVref = "";
                bClearErrorsAllConnectedPS = true;

                if (ulReadInterval == 0)
                {
                    sVref = ReadVout();
                    ExecuteRxedMessages();
                    Thread.Sleep(200);
                }
                SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
                bClearErrorsAllConnectedPS = false;
                return true;
            }

            public bool UpdateStatusWord(ushort uiStatus)
            {
                DevReadBackData.uiStatusWord = uiStatus;
                // Decodes status bits 5, 6 and 7 into inhibit, standby and two-phase. Example:
                // 0x0060 sets inhibit and standby and clears two-phase.
                bInhibitEn = Convert.ToBoolean((uiStatus & (1 << 5)) >> 5);
                bStandByEn = Convert.ToBoolean((uiStatus & (1 << 6)) >> 6);
                b2PhaseEn = Convert.ToBoolean((uiStatus & (1 << 7)) >> 7);
                return true;
            }

            public void UpdateDebugStatusWords(byte[] baStatus)
            {
                UInt16[] uiArr = new UInt16[4];
                for (int i = 0; i < 4; i++)
                {
                    // Packs 8 bytes, big-endian in pairs, into 4 words. baStatus needs at least 8
                    // bytes. Example: bytes 0x12, 0x34 become 0x1234.
                    uiArr[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
                }
                DevReadBackData.uiaDebugStatusWords = uiArr;
            }

            public void AddEepromData(byte[] baStatus, ushort uiAddress)
            {
                if (baStatus != null)
                {
                    // Appends one row per byte, numbered from uiAddress. Example: uiAddress 32
                    // with 16 bytes gives rows "32" to "47". Hex has no zero padding (0x0A becomes
                    // "A"). A null array adds nothing.
                    for (int i = 0; i < baStatus.Length; i++)
                    {
                        EepromData tmp = new EepromData();

                        tmp.sAddress = (uiAddress + i).ToString();
                        tmp.sValHex = baStatus[i].ToString("X");
                        tmp.sValAscii = (Convert.ToChar(baStatus[i])).ToString();
                        tmp.sValDec = baStatus[i].ToString();
                        this.EepromData.EepromContent.Add(tmp);
                    }
                }
            }

            public void UpdateEepromData(byte bVal, byte bAddress)
            {
                // The address is used as a list index, so this only works while row positions
                // match addresses. That holds when pages were appended in order from 0.
                // Out-of-range addresses are ignored.
                if (bAddress < this.EepromData.EepromContent.Count)
                {
                    EepromData tmp = new EepromData();
                    tmp.sAddress = bAddress.ToString();
                    tmp.sValHex = bVal.ToString("X");
                    tmp.sValAscii = (Convert.ToChar(bVal)).ToString();
                    tmp.sValDec = bVal.ToString();
                    this.EepromData.EepromContent[bAddress] = tmp;
                }
            }

            public bool ImportEepromTable(string sFileName)
            {
                // The table is emptied before the file opens, so a failed import leaves it empty,
                // not in its previous state.
                this.EepromData.EepromContent.Clear();
                this.EepromFile.sFilePath = sFileName;
                if (this.EepromFile.OpenFile(false))
                {
                    this.EepromFile.ReadData();
                    // Files with more than 256 values are rejected whole and nothing is loaded.
                    if (this.EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    {
                        return false;
                    }
                    else
                    {
                        for (int x = 0; x < this.EepromFile.uiDataCount; x++)
                        {
                            try
                            {
                                EepromData tmpData = new EepromData();
                                tmpData.sAddress = this.EepromFile.saAddress[x];
                                // Each value must parse as a byte (0 - 255). One bad value clears
                                // the whole table, closes the file and returns false. The decimal
                                // column keeps the file text as it was read.
                                tmpData.sValHex = Convert.ToByte(this.EepromFile.saValue[x]).ToString("X");
                                tmpData.sValAscii = (Convert.ToChar(Convert.ToByte(this.EepromFile.saValue[x]))).ToString();
                                tmpData.sValDec = this.EepromFile.saValue[x];
                                this.EepromData.EepromContent.Add(tmpData);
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

            public bool ExportEepromTable(string sFileName)
            {
                this.EepromFile.sFilePath = sFileName;
                if (this.EepromFile.OpenFile(true))
                {
                    try
                    {
                        // Fills only columns 0, 5 and 6 of the line record (address, hex,
                        // decimal), writing one line per table row. The remaining columns keep
                        // whatever they held before.
                        this.EepromFile.WriteHeader();
                        for (int x = 0; x < this.EepromData.EepromContent.Count; x++)
                        {
                            this.EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[x].sAddress;
                            this.EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[x].sValHex;
                            this.EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[x].sValDec;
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

            public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
            {
                // Only pointers 0 - 16 are stored; others are dropped. The element is changed in
                // place and the same array reference is assigned back to the property.
                if (bCalibrPointer < 17)
                {
                    ushort[] uiaTmp = this.DevReadBackData.uiaCalibrationConstantsValues;
                    uiaTmp[bCalibrPointer] = uiValue;
                    this.DevReadBackData.uiaCalibrationConstantsValues = uiaTmp;
                }
            }
            /// <summary>
            /// This function starts Periodical reading of device data.
            /// </summary>
            public bool ReadDeviceData()
            {
                // Returns false without sending anything when serial communication is off.
                if (SerialCom_TCP3500_H060G.bSerialComEnabled)
                {
                    #region check if value to loge file check boax is enabled or not for continuous reading - and enables logging for filr depen
                    // Endless mode with a nonzero interval enables the read timer and reads once
                    // straight away, leaving the log open for later ticks. Otherwise a single read
                    // runs, with the log opened and closed around it.
                    if (bReadEndless && ulReadInterval != 0)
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
                    #endregion check if value to loge file check boax is enabled or not for continuous reading - and enables logging for filr depen
                    return true;
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// This function stops/disables periodical reading of device data.
            /// </summary>
            public void ReadDeviceDataStop()
            {
                // Setting the interval through the property also sets the timer interval to zero.
                // Clearing bReadEndless makes the next timer tick disable the timer.
                ulReadInterval = 0;
                bReadEndless = false;
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }

            /// <summary>
            /// This function reads all device data from it.
            /// </summary>
            public void ReadAllData()
            {
                // Chart axes, chart points and the log record are updated from values already
                // decoded before any new request goes out. So each cycle charts and logs the
                // replies to the previous cycle's requests.
                ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
                ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
                ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

                UpdateChart();

                LogDataToFile();

                #region monitor tab

                // Monitor tab -> Channel values

                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 4, 0);
                // Arguments are channel ids as used in the ExecuteRxedMessages switch: 4 - 9 input
                // voltages and frequencies, 0 Vout, 1 Iout, 2 Pout, 3 Vref, 10 Vint, 11 - 13 error
                // and warning registers, 17 control word, 19 status word, 20 and 21 temperatures,
                // 24 debug words.
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 5, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 7, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 8, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
                #region Readback values                
               
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 0, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 1, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 2, 0);               
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 10, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 11, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 12, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 20, 0);
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 21, 0);
                #endregion
                // Channels -> error indicator 1, error indicator 2 register, warning indicator register
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 13, 0);

                // Control word status 1
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 17, 0);
                // Status word
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 19, 0);
                // Debug status words
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0);
                #endregion monitor tab
            }

            public string ReadVout()
            {
                // Returns whatever uiVref holds after 200 ms. The new value is only there if the
                // reply was drained meanwhile, which cannot happen when this runs on the
                // dispatcher thread.
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 3, 0);
                Thread.Sleep(200);
                return DevReadBackData.uiVref;
            }

            public void LogDataToFile()
            {
                if (bEnableLogToFile)
                {
                    // Slot 0 holds the timestamp, and slots 1 - 13 hold the 13 monitor values in
                    // eReadbackValueIdx order. A failure while copying is swallowed, and the
                    // record is still written.
                    LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);                    
                    try
                    {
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
                if (bEnable)
                {
                    // Logging is switched on only if ExistFile reports the path exists. Otherwise
                    // a new log object is kept but the flag stays false.
                    this.LogToFile = new LogFile_TCP3500_H060G(path, extension);                    
                    if (LogToFile.ExistFile(path))
                    {
                        LogToFile.WriteHeader();
                        bEnableLogToFile = true;
                    }
                }
                else
                {
                    bEnableLogToFile = false;
                    this.LogToFile.CloseFile();
                    this.LogToFile = null;
                }
            }

            public void ReadFWrevision()
            {
                // Turns the serial link on first, then clears the old revision text so the reply
                // to channel 16 fills it. During a bus search the reply goes to the device list
                // instead.
                SerialCom_TCP3500_H060G.EnableSerialCom(true);
                DevReadBackData.sFWrev = "";
                SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 16, 0);
            }
            /// <summary>
            /// This function changes device Modbus address in GUI only.
            /// </summary>
            /// <param name="bAddress"></param>
            public void SetAddressForGUI(byte bAddress)
            {
                bDevAddr = bAddress;
            }

            /// <summary>
            /// This function changes device statusWord bit.
            /// </summary>
            /// <param name="bBit"></param>
            public void ChangeStatusWordBit(byte bBit)
            {
                // Bit number split into word index (high byte) and bit within the word (low byte).
                // Example: bit 37 gives (2 << 8) + 5 = 0x0205.
                SerialCom_TCP3500_H060G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)((bBit / 16) << 8) + (ushort)(bBit % 16)));
            }

            /// <summary>
            /// This function resets device Modbus address in real device memory.
            /// </summary>
            public void ResetAddress()
            {
                byte[] baMsg = new byte[2];
                // Fixed two-byte payload sent to broadcast address 0xFF on channel 15, so every
                // device on the bus receives it.
                baMsg[0] = 0x33;
                baMsg[1] = 0x55;
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(0xFF, 15, baMsg, 0);
            }

            /// <summary>
            /// This function changes device Modbus address in real device memory.
            /// </summary>
            /// <param name="uiPSAddr"></param>
            public void SetAddress(UInt16 uiPSAddr)
            {
                // The local address changes before the request goes out. Values above 255 are cut
                // to a byte (300 becomes 44). The new address is sent to broadcast 0xFF on channel
                // 14 in the low byte.
                this.bDevAddr = (byte)uiPSAddr;
                byte[] baMsg = new byte[2];
                baMsg[0] = 0;
                baMsg[1] = this.bDevAddr;
                SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(0xFF, 14, baMsg, 1);
            }

            public void ReadEeprom()
            {
                byte[] baMsg = new byte[0];
                this.EepromData.EepromContent.Clear();
                // 256 / 32 gives 8 requests at start addresses 0, 32, ..., 224, each asking for 16
                // units, with 240 ms between requests. Replies append rows through AddEepromData
                // in the order they are drained.
                for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; i++)
                {
                    SerialCom_TCP3500_H060G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2, bCustomerOnly);
                    System.Threading.Thread.Sleep(200);
                    System.Threading.Thread.Sleep(40);
                }
            }

            public bool WriteEeprom(bool bDebugCustomerOnly)
            {
                byte[] inp = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];

                if (this.EepromData.EepromContent.Count > 0)
                {
                    Eeprom tmpEepromData = new Eeprom();
                    tmpEepromData.EepromContent = this.EepromData.EepromContent;

                    // The table is sent in 16-row chunks at start addresses 0, 16, ..., 240, each
                    // carrying a count of 8. A count that is not a multiple of 16 leaves the last
                    // partial chunk unsent (250 rows send 15 chunks). Convert.ToByte throws on a
                    // decimal cell outside 0 - 255.
                    for (int i = 0; i < tmpEepromData.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2); i++)
                    {
                        for (int x = 0; x < inp.Length; x++)
                        {
                            inp[x] = Convert.ToByte(tmpEepromData.EepromContent[x + DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2 * i].sValDec);
                        }
                        // Customer-only mode forces its own flag. Otherwise the caller's
                        // bDebugCustomerOnly picks the access mode.
                        if (bCustomerOnly)
                        {
                            SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)((i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2)),
                                (ushort)(inp.Length / 2), inp, bCustomerOnly);
                        }
                        else
                        {

                            SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)((i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2)),
                                (ushort)(inp.Length / 2), inp, bDebugCustomerOnly);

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
                byte[] inp = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2];
                for (int i = 0; i < inp.Length; i++)
                    inp[i] = 0xFF;
                // 256 / 16 gives 16 writes of sixteen 0xFF bytes at start addresses 0, 16, ...,
                // 240, with 80 ms between writes.
                for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2); i++)
                {
                    SerialCom_TCP3500_H060G.TxMsg_WriteEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES/2), (ushort)(inp.Length / 2), inp, bCustomerOnly);
                    System.Threading.Thread.Sleep(40);

                    System.Threading.Thread.Sleep(40);
                }
            }

            /// <summary>
            /// Empty body, so the call in ReadDeviceData has no effect.
            /// </summary>
            public void ChartLogInit()
            {
            }

            public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
            {
                // uiChartIdx is 1-based (1 - 3), and 0 would index out of range. The series is
                // emptied and its time axis and scale restart at 0.
                saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
                saChartSeries[uiChartIdx - 1].series.Clear();
                saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
                saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
                saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
            }

            public void UpdateChart()
            {
                // Seconds per chart step. Example: an interval of 500 ms moves each point 0.5 s to
                // the right.
                double dInterval = (double)ulReadInterval / 1000;
                GC.Collect();
                if (saChartSeries[0].bSeriesEnabled)
                {
                    if (saChartSeries[0].iSeriesSourceValIdx >= 0)
                    {
                        saChartSeries[0].uiChartTimeBase = saChartSeries[0].uiChartTimeBase + dInterval;
                        // The source index points into saMonitorReadBackValues, so it must be 0 -
                        // 12. A negative index turns off plotting for that series.
                        saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));

                        if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                        {
                            saChartSeries[0].series.RemoveAt(0);
                        }
                        if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                        {
                            // The scale is raised to the value plus one, cut to a whole number:
                            // 48.2 gives 49. It only ever rises, until SetChartSeriesSource resets
                            // it.
                            saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                        }
                    }
                }

                if (saChartSeries[1].bSeriesEnabled)
                {
                    if (saChartSeries[1].iSeriesSourceValIdx >= 0)
                    {
                        saChartSeries[1].uiChartTimeBase = saChartSeries[1].uiChartTimeBase + dInterval;
                        saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));

                        if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                            saChartSeries[1].series.RemoveAt(0);
                        if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                        {
                            saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                        }
                    }
                }

                if (saChartSeries[2].bSeriesEnabled)
                {
                    if (saChartSeries[2].iSeriesSourceValIdx >= 0)
                    {
                        saChartSeries[2].uiChartTimeBase = saChartSeries[2].uiChartTimeBase + dInterval;
                        saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));

                        if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                            saChartSeries[2].series.RemoveAt(0);
                        if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                        {
                            saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                        }
                    }
                }
            }

            public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
            {
                if (ulReadInterval != 0)
                {
                    // Length is the range in seconds divided by the read interval, plus 10 %,
                    // using integer division. Example: 60 s at 500 ms gives 60000 / 500 = 120,
                    // then 120 * 110 / 100 = 132 points.
                    saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(((uiChartRange * 1000) / (ulReadInterval)) *110/100);
                }
                ushort csize = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
                // Removes the oldest points until the count fits the new length. When the series
                // is already shorter, the bound is negative and nothing is removed.
                for (int i = 0; i < csize - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
                    saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }

            /// <summary>
            /// Read Calibration Constants.
            /// </summary>
            public void ReadCalibrationConsts()
            {
            }

            /// <summary>
            /// Write Single Calibration Constant.
            /// </summary>
            public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
            {
                // Write followed by read-back. The calibration reply (case 25) then updates the
                // displayed constant.
                SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
                SerialCom_TCP3500_H060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            }

            /// <summary>
            /// Write Single Calibration Constant to be default value -> Not saved into EEPROM in device.
            /// </summary>
            public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
            {
                SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            }

            /// <summary>
            /// Write Whole Calibration Constants array to EEPROM.
            /// </summary>
            public void WriteCalibrationConstToEeprom()
            {
                // Pointer 0xFF with data 0 is the request this method uses for saving the whole
                // set. No read-back follows.
                SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0x0000);
            }

            /// <summary>
            /// This function read all calibration data single or as a block needed for Project.
            /// </summary>
            public void ReadAllCalibrationData()
            {
                
                // One request per element of the calibration array. Replies fill the array through
                // UpdateCalibrationData in whatever order they are drained.
                for (int i = 0; i < this.DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
                {
                    SerialCom_TCP3500_H060G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
                }
            }

            public bool bCalibrationModeEnabled = false;
            public bool EnableCalibrationMode()
            {
                //Toggles Calibration mode
                bCalibrationModeEnabled = !bCalibrationModeEnabled;

                if (bCalibrationModeEnabled)
                {
                    // Entering sends pointer 254 with 0xAA55, and leaving sends 254 with 0. Each
                    // is followed by a debug status-word read so the display shows the device's
                    // state.
                    SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 254, 0xAA55);
                    SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0); // Peek Control Status
                }
                else if (!bCalibrationModeEnabled)
                {
                    SerialCom_TCP3500_H060G.TxMsg_WriteCalibrationData(bDevAddr, 254, 0);
                    SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bDevAddr, 24, 0); // Peek Control Status
                }

                return bCalibrationModeEnabled;
            }

            public bool DisableCalibrationMode()
            {
                //Disable Calibration mode
                bCalibrationModeEnabled = false;
                // Only the local flag is cleared. No message goes to the device, unlike the toggle
                // in EnableCalibrationMode.
                return bCalibrationModeEnabled;
            }

            

        #region User using -> Timer read and interface response functions
            /// <summary>
            /// Read device according to set read interval.
            /// </summary>
            private void tmrRead_Tick(object sender, EventArgs e)
            {

                // Each tick re-reads only while endless mode is on. Otherwise the timer disables
                // itself, so stopping takes effect within one interval.
                if (bReadEndless)
                {
                    tmrRead.IsEnabled = bReadEndless;

                    ReadAllData();
                }
                else
                {
                    tmrRead.IsEnabled = bReadEndless;
                }
                
                
            }
            #endregion

            #region User using -> Simple Fast cycling Write
            public void Read(ushort uiVoltage)
            {
                while (true)
                {
                    // Alternates the set-point between 0x400 and 200 and sends it once.
                    if (uiVoltage == 0x400) { uiVoltage = 200; } else { uiVoltage = 0x400; }
                    // Sends one set-point change, with bStandByEn in the third slot. It goes
                    // straight to the transmit helper, so the 19000 - 61000 check of
                    // SetOutputVoltage does not apply. Example: 0x400 in sends 200, and any other
                    // value sends 0x400.
                    SerialCom_TCP3500_H060G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                    break;
                }
            }
        #endregion

        /// <summary>
        /// Event handler for Rxed messages searching for specific command and call executing function for this message.
        /// </summary>
        /// <param name="bEvent"></param>
        /// <param name="baData"></param>
        
        #region Execute Rxed messages thread
            public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
            {
                // Producer side of the ring buffer. The slot at head is filled and head advances,
                // wrapping from 19 to 0. baData is stored by reference, so the caller must not
                // reuse that array for a later reply. A new event is dropped when the ring is full.
                if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                    return;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
                bDeviceRxMsgEventsBufHead++;
                if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufHead = 0;
            }

            private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
            {
                // Once the base-class flag is false, the drain timer stops itself. Nothing here
                // restarts it.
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
            /// Executing thread for Received messages.
            /// </summary>
            public void StopExecuteRxedMessage()
            {
                // Stops both the drain timer and the read timer. The search timer is left as it
                // is.
                tmrExecuteRxedData.Stop();
                tmrRead.Stop();
            }
            
            /// <summary>
            /// Consumer side of the ring buffer: handles at most the one event at tail, and does
            /// nothing when head equals tail (empty). The tail moves on after handling, even when
            /// no case matched.
            /// </summary>
            public void ExecuteRxedMessages()
            {
                byte bCode = 0;
                byte bChannel_code = 0;
                byte bReaded = 0;
                ushort uiReaded = 0;
                double dReaded = 0;
                
                if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
                {

                    #region Different functions Receive section
                    // Byte 6 splits replies into two groups: codes below 0xE6 are channel values,
                    // and the rest are EEPROM, calibration, debug and bootloader replies.
                    if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
                    {
                        bCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        // The raw code is mapped to a channel id through the protocol table. The
                        // first matching entry wins. With no match the id stays at 0.
                        for (int i = 0; i < Protocol_TCP3500_H060G.saChannels.Length; i++)
                        {
                            if (bCode == Protocol_TCP3500_H060G.saChannels[i].bChannel_code)
                            {
                                bChannel_code = Protocol_TCP3500_H060G.saChannels[i].bChannel_id;
                                break;
                            }
                        }
                        switch (bChannel_code)
                        {
                            case 4: // Vin L1
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVinL12].uiVal = uiReaded;
                                    DevReadBackData.uiVinL1 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[1].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 5: // Vin L2
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVinL23].uiVal = uiReaded;
                                    DevReadBackData.uiVinL2 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[2].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 6: // Vin L3
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVinL31].uiVal = uiReaded;
                                    DevReadBackData.uiVinL3 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[3].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 7: // Frequency L1
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eFreqL12].uiVal = uiReaded;
                                    DevReadBackData.uiFreqL1 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[4].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 8: // Frequency L2
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eFreqL23].uiVal = uiReaded;
                                    DevReadBackData.uiFreqL2 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[5].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 9: // Frequency L3
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eFreqL31].uiVal = uiReaded;
                                    DevReadBackData.uiFreqL3 = uiReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[6].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 0: // Vout - Output voltage
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    // Vout is scaled by the unit of protocol table entry 0. For
                                    // example, a raw 4800 with a unit of 100 gives 48.0. The log
                                    // slot gets the unscaled value, while Iout below logs its
                                    // scaled one.
                                    dReaded = (double)uiReaded / Protocol_TCP3500_H060G.saChannels[0].uiUnit;
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVout].uiVal = dReaded;
                                    DevReadBackData.uiVout = dReaded.ToString();
                                    if (bEnableLogToFile) // Add data to log 
                                        LogToFile.saFileLogValues[8].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 1: // IOut - Output current
                                {
                                    // Iout uses the unit of protocol table entry 1, and Vint uses
                                    // entry 10. Both index the table by position, not by channel
                                    // id.
                                    dReaded = (double)((double)SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded) / Protocol_TCP3500_H060G.saChannels[1].uiUnit);

                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eIout].uiVal = dReaded;
                                    DevReadBackData.uiIout = ((double)dReaded).ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[9].sVal = dReaded.ToString();
                                    break;
                                }
                            case 10: //Vint - Secondary side internal voltage
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    dReaded = (double)uiReaded / Protocol_TCP3500_H060G.saChannels[10].uiUnit;
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVint].uiVal = dReaded;
                                    DevReadBackData.uiVint = dReaded.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[11].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 2: // Pout - Output power
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.ePout].uiVal = uiReaded;
                                    DevReadBackData.uiPout = uiReaded.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[10].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 20: // Ambient Temperature
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eTamb].uiVal = uiReaded;
                                    DevReadBackData.uiTamb = uiReaded.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[7].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 21: // Secondary converter temperature
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    saMonitorReadBackValues[(ushort)eReadbackValueIdx.eTsec].uiVal = uiReaded;
                                    DevReadBackData.uiTsec = uiReaded.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[13].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 3://Vref - Digital reference voltage
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    // A reply of 0xFFFF leaves the previous Vref untouched. That
                                    // keeps ClearErrors and ReadVout from picking it up.
                                    if (uiReaded != 0xFFFF)
                                    {
                                        saMonitorReadBackValues[(ushort)eReadbackValueIdx.eVref].uiVal = uiReaded;
                                        DevReadBackData.uiVref = uiReaded.ToString();
                                        if (bEnableLogToFile)
                                            LogToFile.saFileLogValues[12].sVal = uiReaded.ToString();
                                    }
                                    break;
                                }
                            case 11: //Error indicator 1 register
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    DevReadBackData.uiErrorIndicator1 = uiReaded;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[15].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 12: // error indicator 2 register
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    DevReadBackData.uiErrorIndicator2 = uiReaded;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[16].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 13: // warning indicator register
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    DevReadBackData.uiWarningIndicator = uiReaded;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[17].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 17: // Control status
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    DevReadBackData.uiControlWord = uiReaded;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[18].sVal = uiReaded.ToString();
                                    break;
                                }
                            case 19: // Status Word
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    DevReadBackData.uiStatusWord = uiReaded;
                                    ushort uiControlStatus = uiReaded;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[14].sVal = uiReaded.ToString();
                                    // The status word is also decoded into the standby, inhibit
                                    // and two-phase flags, which keeps the toggle methods in step
                                    // with the device.
                                    UpdateStatusWord(uiControlStatus);
                                    break;
                                }
                            case 16: // FW rev
                                {
                                    // Revision number read little-endian from bytes 6 (low) and 7
                                    // (high). Example: 0x05, 0x01 gives 0x0105.
                                    uiReaded = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] & 0xFF) + (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                    
                                        // Outside a search, the revision text goes to sFWrev.
                                        // During a search, the sender is logged and added
                                        // unselected to the connected-device list with this
                                        // revision.
                                        if (!this.bSearchEnabled)
                                        {
                                            DevReadBackData.sFWrev = SerialCom_TCP3500_H060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData,
                                                out bReaded);
                                        }
                                        else
                                        {
                                            ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_H060G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded), 1);

                                            ConnectedDevice connectedDevice = new ConnectedDevice();
                                            connectedDevice.sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString();
                                            connectedDevice.uiFwRevision = uiReaded;
                                            connectedDevice.bSelected = false;
                                            DevReadBackData.DevicesConnectedList.Add(connectedDevice);

                                            bAddressToSearchWithReplyReceived = bDevAddr;
                                        }
                                    break;
                                }
                            case 14: // address
                                {
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    // The address stays only if the reply repeats the current
                                    // address; any other reply sets it to 0.
                                    if (bDevAddr == (byte)uiReaded)
                                        bDevAddr = (byte)uiReaded;
                                    else
                                        bDevAddr = 0;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        bCode = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        for (int i = 0; i < Protocol_TCP3500_H060G.saChannels.Length; i++)
                        {
                            if (bCode == Protocol_TCP3500_H060G.saChannels[i].bChannel_code)
                            {
                                bChannel_code = Protocol_TCP3500_H060G.saChannels[i].bChannel_id;
                                break;
                            }
                        }
                        // In this group, a code with no table match leaves the id at 0, which
                        // matches no case, so the event is simply consumed.
                        switch (bChannel_code)
                        {
                            case 22: // eeprom data access
                                {
                                    ushort uiAddress;

                                    // Cases 22 and 23 handle their replies the same way: the
                                    // decoded bytes are appended to the EEPROM table starting at
                                    // the address the reply carries.
                                    AddEepromData(SerialCom_TCP3500_H060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded, out uiAddress),
                                        uiAddress);
                                    break;
                                }
                            case 23: // power reset
                                {
                                    ushort uiAddress;
                                    AddEepromData(SerialCom_TCP3500_H060G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded, out uiAddress),
                                        uiAddress);
                                    break;
                                }
                            case 25: // Calibration data
                                {
                                    // bCode is reused to receive the calibration pointer from the
                                    // reply. UpdateCalibrationData ignores pointers of 17 and
                                    // above.
                                    uiReaded = SerialCom_TCP3500_H060G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded, out bCode);
                                    UpdateCalibrationData(uiReaded, bCode);
                                    break;
                                }
                            case 24: // StatusWords
                                {

                                    DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_H060G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bReaded);
                                    break;
                                }
                            case 26: // FW update
                                {
                                    if (Bootloader != null || BootloaderBroadcast != null)
                                    {

                                        // The same flag that RunUpload set picks the target.
                                        // Broadcast replies also pass the sender address so the
                                        // broadcast loader can tell devices apart.
                                        if (!bBroadCastEnabled)
                                        {
                                            Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                        }
                                        else
                                        {
                                            BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                    #endregion
                    // Wraps from 19 back to 0, matching the head wrap in AddRxedEvent.
                    bDeviceRxMsgEventsBufTail++;
                    if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                        bDeviceRxMsgEventsBufTail = 0;
                }
            }

            #endregion //Execute Rxed message thread

            public override void DoEvents()
            {
                // Delegates to the control.
                ucDeviceTCP.DoEvents();
            }


            /// <summary>
            /// Functions for closing communication, or use of ports.
            /// </summary>
            public override void StopCommunication()
            {
                // Endless reading is stopped first and the control's read-back controls
                // re-enabled. Then pending transmissions are discarded and the link and its read
                // and write loops are switched off.
                if (bReadEndless)
                {
                    ReadDeviceDataStop();
                    ucDeviceTCP.ReadBackEnable();
                }
                
                SerialCom_TCP3500_H060G.ResetTxBuffer();
                SerialCom_TCP3500_H060G.EnableSerialCom(false);
                SerialCom_TCP3500_H060G.bReadThreadEnable = false;
                SerialCom_TCP3500_H060G.bWriteThreadEnable = false;
            }

            public override void Close()
            {
                // Same shutdown as StopCommunication, without stopping reads or clearing the
                // transmit buffer. An error while closing the log is swallowed.
                SerialCom_TCP3500_H060G.EnableSerialCom(false);
                SerialCom_TCP3500_H060G.bReadThreadEnable = false;
                SerialCom_TCP3500_H060G.bWriteThreadEnable = false;

                try
                {
                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }
                catch
                {
                    // do nothing
                }
            }

            public override void EnableCommunication()
            {
                // Opens the serial link before the base-class enable runs.
                SerialCom_TCP3500_H060G.EnableSerialCom(true);
                base.EnableCommunication();
            }

            public void SearchBus()
            {
                // Starts only when no search is running. Every device's communication is stopped,
                // then after 500 ms this device's link is opened again. Probing starts at address
                // 1 with an empty device list.
                if (!bSearchEnabled && !tmrSearch.IsEnabled)
                {
                    DeviceManager.StopCommunicationAllDevices();
                    //------------------------------------------------------------
                    Thread.Sleep(500);
                    EnableCommunication();
                    tmrSearch.IsEnabled = true;
                    bSearchEnabled = true;
                    bAddressToSearch = 0x1;
                    ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                    DevReadBackData.DevicesConnectedList.Clear();
                    ucDeviceTCP.UpdateProgressBar(0);
                }
            }
            private void tmrSearch_Tick(object sender, EventArgs e)
            {
                // Waits while the link is still receiving, so probes are paced by replies, not
                // only by the 10 ms tick.
                if (bSearchEnabled && !SerialCom_TCP3500_H060G.bRxEnable)
                {
                    if (bAddressToSearch < 0x80)
                    {
                        SerialCom_TCP3500_H060G.TxMsg_ReadChnannelVal(bAddressToSearch, 16, 0); // search for all devices over the bus
                        bAddressToSearch++;
                        // Progress uses the already-incremented address. Example: after probing 64
                        // the bar shows 65 * 100 / 127 = 51, and after 127 it reaches 100.
                        ucDeviceTCP.UpdateProgressBar((ushort)((bAddressToSearch * 100) / 127));
                    }
                    else
                    {
                        // Addresses 128 - 150 are only counted, giving about 23 extra ticks for
                        // late replies before completion is checked.
                        if (bAddressToSearch < 150)
                        {
                            bAddressToSearch++;
                        }
                        else
                        {
                            // The timer keeps ticking while replies are still expected.
                            if (SerialCom_TCP3500_H060G.NoMoreMessagesExpected())
                            {
                                // The search ends only after the serial helper reports no
                                // outstanding replies. The list count printed here is the number
                                // of devices that answered.
                                bSearchEnabled = false;
                                tmrSearch.IsEnabled = false;
                                ucDeviceTCP.UpdateStatusLog("", 1);
                                ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count, 1);
                                ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// This function enables WR of all control word bits.
            /// </summary>
            /// <param name="bControlWordBits"></param>
            public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
            {
                UInt16 uiControlWord = 0;
                byte[] baMsg = new byte[2];
                
                // Control word composition
                for (int i = 0; i < 16; i++)
                {
                    // bControlWordBits needs at least 16 entries, and entry i becomes bit i.
                    // Example: entries 0 and 4 true give 0x0011, sent as 0x00, 0x11.
                    uiControlWord |= (UInt16)((Convert.ToUInt16(bControlWordBits[i])) << i);
                }

                baMsg[0] = (byte)(uiControlWord >> 8);
                baMsg[1] = (byte)(uiControlWord & 0xFF);
                ucDeviceTCP.UpdateStatusLog("--------------------", 1);
                ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
                if (bSetToAllDevices)
                {
                    // Each address string in the connected-device list must parse as a byte. Every
                    // listed device gets the same word on channel 17.
                    for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                    {
                        ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                        SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), 17, baMsg, 1);
                    }
                }
                else
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr, 1);
                    SerialCom_TCP3500_H060G.TxMsg_WriteChnannelVal(bDevAddr, 17, baMsg, 1);
                }
                ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
            }

            public void AddDeviceToUploadList (byte bAddress)
            {
                // Upload-list entries are added unselected with revision 0. The list is the same
                // one that bus search fills.
                ConnectedDevice connectedDevice = new ConnectedDevice();
                connectedDevice.sAddress = bAddress.ToString();
                connectedDevice.uiFwRevision = 0;
                connectedDevice.bSelected = false;
                DevReadBackData.DevicesConnectedList.Add(connectedDevice);
            }

            public void ClearDeviceToUploadList()
            {
                DevReadBackData.DevicesConnectedList.Clear();
            }

            public UInt16 GetDeviceToUploadListCount()
            {
                return (UInt16)DevReadBackData.DevicesConnectedList.Count();
            }

            /// <summary>
            /// This function starts upload algorithm in BootLoader class.
            /// </summary>
            public void RunUpload()
            {
                // Every device's communication is stopped and the shared transmit buffer cleared
                // before the upload starts.
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_TCP3500_H060G.ResetTxBuffer();
                }

                bBroadCastEnabled = true;

                EnableCommunication();
                if (!bBroadCastEnabled)
                {
                    Bootloader.StartFWUpload(bDevAddr);
                }
                else
                {

                    // Converts each listed address string to a byte for the broadcast loader. That
                    // loader needs to be assigned at this point.
                    byte[] addressArray = new byte[DevReadBackData.DevicesConnectedList.Count];
                    {
                        for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                        {
                            addressArray[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                        }
                    }
                    BootloaderBroadcast.StartFWUpload(addressArray);
                }
            }

            public void BreakUpload()
            {
                // Communication stops before the loader is told to break. bBroadCastEnabled is
                // then cleared so later firmware-update replies route to the single-device loader.
                if (!bBroadCastEnabled)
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

        #region Capital letter Setabale parameters

        public void SetMonitorReadInterval(uint ulSetReadInterval)
            {
                // Goes through the property, so the read timer interval changes at once. Setting 0
                // also ends endless reading, and the next read tick then disables the timer.
                ulReadInterval = ulSetReadInterval;

                if (ulReadInterval == 0)
                {
                    bReadEndless = false;
                }
        }
        #endregion
    }
}
