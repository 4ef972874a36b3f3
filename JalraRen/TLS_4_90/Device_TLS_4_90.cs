/*
 * Drives one TLS_4_90 unit made of several TCP4000_H090 sub-modules through the serial API. It
 * builds a sub-device object and view for each module at consecutive addresses, queues read and
 * write messages for them, and tracks whether each module answered. Three dispatcher timers share
 * the work: tmrRead starts full or fast read rounds while bReadEndless is set, tmrCom turns each
 * module's reply timestamps into an OK or Error state, and tmrComFlagTLS folds those states into
 * the unit's state and blinks the status text. Requests stamp LastTxComTimeTCP or LastTxComTimeTLS
 * first, and the later timeout checks compare reply times against those stamps. EEPROM tables move
 * between the bound Eeprom collection and CSV files through EepromFile_TLS_4_90.
 */
using GARDEREX_Library;
using GardeRex_API.Api_TLS_4_90;
using GardeRex_Devices.TLS_4_90;
using JalraRen;
using JalraRen.TLS_4_90;
using GardeRex_Utility.TLS_4_90;
using WelviNix;
using ZennoTec;
using MelroLio;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalraRen.TLS_4_90
{
    /// <summary>
    /// Holds the unit's module objects, timers, chart buffers and received-event ring. The base
    /// class supplies bDevAddr, sDevName, ucDevice and the communication hooks overridden below.
    /// </summary>
    public class Device_TLS_4_90 : Device_Template
    {
        // ------ VARIABLES/CONSTANTS/PROPERTIES ------

        #region Variables/Constants/Properties - PUBLIC
        public ushort uiExtendedCANMsgEnabled;
        public ushort uiCANBusSpeedSelection;
        public ushort uiEuUsNetwork;

        /// <summary>
        /// Time of the last request that WaitForOnceMessage armed. A module whose LastComTimeTCP is
        /// later than this, one second afterwards, is marked OK.
        /// </summary>
        public DateTime LastTxComTimeTLS;

        /// <summary>
        /// One entry per sub-module, filled by DeviceInitialize; module i uses address bDevAddr +
        /// i.
        /// </summary>
        public Device_TCP4000_H090[] TCP4000_H090_devices = new Device_TCP4000_H090[Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT];

        /// <summary>
        /// Number of read intervals a module may stay silent before tmrCom_Tick marks it Error.
        /// </summary>
        internal const int MSG_TIMEOUT_NUMBER = 3;

        public BindingData_TLS_4_90 DevReadBackDataTLS;
        /// <summary>
        /// Read-back values of all modules flattened in module order; also used as the column set
        /// for the log file.
        /// </summary>
        public ReadBackValue[] ReadBackValues;

        public GARDEREX_Library.Protocol.RxMessage[] saTxMessageBuf = new GARDEREX_Library.Protocol.RxMessage[20];
        /// <summary>
        /// Its length must equal DEV_RX_BUF_SIZE, because AddRxedEvent wraps its index at that value.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[20];

        /// <summary>
        /// Chooses between ReadAllData (true) and ReadFastData (false) on each tmrRead tick.
        /// </summary>
        public bool readAllDataRange = true;
        public Bootloader_TLS_4_90 Bootloader = new Bootloader_TLS_4_90();
        public EepromFile_TLS_4_90 eepromFile = new EepromFile_TLS_4_90();
        public Api_TLS_4_90 API_TLS_4_90 = new Api_TLS_4_90();

        private bool _bLockThread = true;

        public struct Vouts
        {
            public ushort uiNominalVoltage;
            public byte bBinVoutValue;
            public Vouts(ushort _uiNominalVoltage, byte _bBinVoutValue) { uiNominalVoltage = _uiNominalVoltage; bBinVoutValue = _bBinVoutValue; }
        }

        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public Boolean bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, Boolean _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        };

        #region Readings from converter
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        private bool _bReadEndless = false;

        public ushort uiReadInterval
        {
            get { return _uiReadInterval; }

            set
            {
                _uiReadInterval = value;
                // The value is taken as seconds, because the four-argument TimeSpan constructor is
                // days, hours, minutes, seconds. So 5 gives a 5-second tick and 0 a zero interval;
                // tmrCom_Tick and SetSeriesLength also use this value.
                tmrRead.Interval = new TimeSpan(0, 0, 0, (int)_uiReadInterval);
            }
        }

        private ushort _uiReadInterval;

        #endregion

        #region Live Monitor
        public string[] sReadIntervals = new string[] { "once", "5", "10", "15" };
        public string[] sReadFastIntervals = new string[] { "once", "1", "2", "4" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        #endregion

        #region Set Configuration
        public Boolean bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }

        private bool _bClearErrorsAllConnectedPS;
        public bool _bEnableLogToFile = false;
        #endregion

        #region Firmware Update
        public bool bEnable2ndCOM = false;
        #endregion

        #region Settings
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }
        private bool _bBroadCastEnabled = false;

        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public string[] GetReadFastIntervals
        {
            get { return sReadFastIntervals; }
        }
        #endregion

        #region CalibrationMode
        public bool bCalibrationModeEnabled = false;
        #endregion

        #region Sequences
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        #endregion

        #region Drop-down menu items
        public string[] sUsEuNetwrok = new string[] { "EU 50Hz", "US 60Hz" };
        public string[] sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB" };
        public string[] sCommunicationCANSpeed = new string[] { "NA" };
        #endregion

        #region Commands
        private bool bOutputEnabled = false;
        private bool bReverseDirection = false;
        private byte bPwmDuty = 0x00;
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        private bool _bCustomerOnly = GUI_FOR_CUSTOMER;
        #endregion

        #region ReceiveEvents
        /// <summary>
        /// Ring indices into saDeviceRxMsgEventsBuf. AddRxedEvent advances only the head, and
        /// nothing in this class changes the tail.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread = null;
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        };
        #endregion

        #region Charting
        /// <summary>
        /// Both sizes match the 20-slot receive and transmit buffers declared above.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// All three handlers run on the dispatcher thread that created the timers, so they can
        /// touch the views directly.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrCom = new DispatcherTimer();
        public DispatcherTimer tmrComFlagTLS = new DispatcherTimer();

        /// <summary>
        /// 256 bytes is also the row cap that EepromFile_TLS_4_90.ReadData applies.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Three chart slots, addressed 1 to 3 by SetChartSeriesSource and SetSeriesLength;
        /// DeviceInitialize adds a (-1, -1) point to each.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[]
        {
                new ChartSeries (new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                new ChartSeries (new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                new ChartSeries (new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false)
        };
        #endregion

        #region EEPROM
        /// <summary>
        /// Pairs each nominal output voltage with its binary code, 0 to 7 in table order.
        /// </summary>
        public Vouts[] saVouts = new Vouts[]
        {
                new Vouts (100,0),
                new Vouts (110,1),
                new Vouts (115,2),
                new Vouts (120,3),
                new Vouts (200,4),
                new Vouts (220,5),
                new Vouts (230,6),
                new Vouts (240,7)
        };
        public Eeprom EepromData = new Eeprom();
        #endregion

        #region Service
        public ushort uiOutVoltage;
        #endregion

        #endregion

        #region Private References - PRIVATE
        /// <summary>
        /// The base ucDevice, cast once to the concrete view so that its tab, status and button
        /// members can be used.
        /// </summary>
        private ucDevice_TLS_4_90 ucDeviceTLP;
        #endregion

        // ------ IMPLEMENTATION ------

        public Device_TLS_4_90(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            // The API must be initialised first, because DevReadBackDataTLS is taken from it and
            // handed to the view.
            API_TLS_4_90._Init(bDeviceAddress);
            API_TLS_4_90.SerialComRef.IsWPFApp = true;

            DevReadBackDataTLS = API_TLS_4_90.DevReadBackDataTLS;

            // The view must exist before DeviceInitialize runs, because that method places each
            // module's view into its contentUnits slots.
            ucDevice = new ucDevice_TLS_4_90(this, sDeviceName, bDevId, bDeviceAddress, API_TLS_4_90.DevReadBackDataTLS);
            ucDeviceTLP = (ucDevice_TLS_4_90)ucDevice;

            DeviceInitialize();
        }

        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            // Start the timers
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += tmrRead_Tick;
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start sets IsEnabled to true, so the next line stops the timer again. It stays wired
            // but idle until a read is started.
            tmrRead.Start();
            tmrRead.IsEnabled = false; // Start with Timer off

            tmrCom.Tick += tmrCom_Tick;
            tmrCom.Interval = TimeSpan.FromMilliseconds(500);
            tmrCom.Start();
            tmrCom.IsEnabled = false; // Start with Timer off

            // Only this timer is left running, so status colours update from construction on.
            tmrComFlagTLS.Tick += tmrComFlagTLS_Tick;
            tmrComFlagTLS.Interval = TimeSpan.FromMilliseconds(500);
            tmrComFlagTLS.Start();

            // This goes through the property setter, so tmrRead's interval is reset from this
            // value as well.
            uiReadInterval = 1000;
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                // Module i gets address bDevAddr + i cast to a byte. For example, base 250 with i
                // = 7 gives 257, which wraps to 1.
                byte bAddressTCP = (byte)(bDevAddr + i);
                Device_TCP4000_H090 TCP4000_H090_device = new Device_TCP4000_H090(this, API_TLS_4_90.DevReadBackDataTCPArray[i], bAddressTCP);
                TCP4000_H090_devices[i] = TCP4000_H090_device;

                TCP4000_H090_device.viewTCP4000_H090.txtAddressTCP.Text = bAddressTCP.ToString();
                TCP4000_H090_device.viewTCP4000_H090.txtNameTCP.Text = "Module TCP" + (i + 1).ToString();

                ucDeviceTLP.contentUnits[i].Content = TCP4000_H090_device.viewTCP4000_H090;
            }
            // Built after the loop because it reads every module's ReadBackValuesTCP.
            ReadBackValues = TCP4000_H090_devices.SelectMany(x => x.DevReadBackData.ReadBackValuesTCP).ToArray();
        }
        /// <summary>
        /// Runs every 500 ms. An Error state swaps the text between red and black on each tick, so
        /// it blinks; any other state shows green.
        /// </summary>
        private void tmrComFlagTLS_Tick(object sender, EventArgs e)
        {
            foreach (var module in TCP4000_H090_devices)
            {
                if (module.DevReadBackData.ComStateTCP == Protocol_TLS_4_90.eComState.Error)
                {
                    if (module.viewTCP4000_H090.txbComStateTCP.Foreground == Brushes.Black)
                    {
                        module.viewTCP4000_H090.txbComStateTCP.Foreground = Brushes.Red;
                    }
                    else
                    {
                        module.viewTCP4000_H090.txbComStateTCP.Foreground = Brushes.Black;
                    }
                }
                else
                {
                    module.viewTCP4000_H090.txbComStateTCP.Foreground = Brushes.Green;
                }
            }

            // The unit becomes OK only when every module is OK, and Error when any module is in
            // Error. With a mix of OK and None, it keeps its previous state.
            if (TCP4000_H090_devices.All(x => x.DevReadBackData.ComStateTCP == Protocol_TLS_4_90.eComState.OK))
            {
                DevReadBackDataTLS.ComStateTLS = Protocol_TLS_4_90.eComState.OK;
            }

            if (TCP4000_H090_devices.Any(x => x.DevReadBackData.ComStateTCP == Protocol_TLS_4_90.eComState.Error))
            {
                DevReadBackDataTLS.ComStateTLS = Protocol_TLS_4_90.eComState.Error;
            }


            if (DevReadBackDataTLS.ComStateTLS == Protocol_TLS_4_90.eComState.Error)
            {
                if (ucDeviceTLP.txbComStateTLS.Foreground == Brushes.Black)
                {
                    ucDeviceTLP.txbComStateTLS.Foreground = Brushes.Red;
                }
                else
                {
                    ucDeviceTLP.txbComStateTLS.Foreground = Brushes.Black;
                }
            }
            else
            {
                ucDeviceTLP.txbComStateTLS.Foreground = Brushes.Green;
            }
        }

        public override void SelectTab(byte bIdx)
        {
            ucDeviceTLP.SelectTab(bIdx);

            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTLP.GetSelectedTab();
        }
        public void ReadDeviceDataStop()
        {
            // Zeroing through the property also sets tmrRead's interval to zero before both timers
            // are stopped.
            uiReadInterval = 0;
            bReadEndless = false;

            tmrRead.Stop();
            tmrCom.Stop();

            DevReadBackDataTLS.IsumCnt = 0;
            DevReadBackDataTLS.PsumCnt = 0;

            // Modules go back to None with an empty time string, and UpdateAllPropertyChanged
            // refreshes the bound views.
            foreach (var module in TCP4000_H090_devices)
            {
                module.DevReadBackData.ComStateTCP = Protocol_TLS_4_90.eComState.None;
                module.DevReadBackData.LastComTimeStringTCP = string.Empty;
                module.DevReadBackData.UpdateAllPropertyChanged();
            }

            DevReadBackDataTLS.ComStateTLS = Protocol_TLS_4_90.eComState.None;
            DevReadBackDataTLS.LastComTimeStringTLS = string.Empty;
            DevReadBackDataTLS.UpdateAllPropertyChanged();

            // Both read buttons return to their idle label and are enabled again.
            ucDeviceTLP.btnTabMonitorRead.Content = "Read";
            ucDeviceTLP.btnTabMonitorRead.IsEnabled = true;
            ucDeviceTLP.btnTabMonitorReadFast.Content = "Read";
            ucDeviceTLP.btnTabMonitorReadFast.IsEnabled = true;
        }
        /// <summary>
        /// Arms a one-shot reply check. It stamps LastTxComTimeTLS now, then for each module of
        /// deviceTLS starts a task that waits one second and sets the module OK if a reply came
        /// after the stamp, and Error otherwise.
        /// </summary>
        public void WaitForOnceMessage(Device_TLS_4_90 deviceTLS)
        {
            LastTxComTimeTLS = DateTime.Now;

            foreach (var module in deviceTLS.TCP4000_H090_devices)
            {
                // Because the lambda is async, the Task completes at its first await and nothing
                // waits for it. The stamp is read from this object after the delay, so another
                // call within that second moves the comparison point for checks still pending.
                var myTask = new Task(async () =>
                {
                    await Task.Delay(1000);
                    module.DevReadBackData.ComStateTCP = (module.DevReadBackData.LastComTimeTCP > LastTxComTimeTLS) ?
                    Protocol_TLS_4_90.eComState.OK : Protocol_TLS_4_90.eComState.Error;
                });
                myTask.Start();
            }
        }
        private void tmrCom_Tick(object sender, EventArgs e)
        {
            // Timeout is uiReadInterval × MSG_TIMEOUT_NUMBER seconds; for example, 5 × 3 = 15 s.
            TimeSpan msgTimeOut = TimeSpan.FromSeconds((uiReadInterval) * MSG_TIMEOUT_NUMBER);

            foreach (var module in TCP4000_H090_devices)
            {
                // A module that was sent a request less than 100 ms ago keeps its state for this
                // tick.
                if (DateTime.Now - module.DevReadBackData.LastTxComTimeTCP > TimeSpan.FromMilliseconds(100))
                {
                    // A module is OK if its last reply is younger than the timeout, and Error
                    // otherwise.
                    if (DateTime.Now - module.DevReadBackData.LastComTimeTCP < msgTimeOut)
                    {
                        module.DevReadBackData.ComStateTCP = Protocol_TLS_4_90.eComState.OK;
                    }
                    else
                    {
                        module.DevReadBackData.ComStateTCP = Protocol_TLS_4_90.eComState.Error;
                    }
                }
            }
        }
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            tmrReadTickFnc();
        }
        /// <summary>
        /// Does nothing unless bReadEndless is set; readAllDataRange then picks the full or the
        /// fast read set.
        /// </summary>
        public void tmrReadTickFnc()
        {
            #region tmrRead - by Timer Tick
            if (bReadEndless == true)
            {
                if (readAllDataRange == true)
                {
                    ReadAllData();
                }
                else
                {
                    ReadFastData();
                }
            }
            #endregion
        }

        public void ReadAllData()
        {
            // Logging happens before the new requests go out, so each log row holds the values
            // from the previous round.
            if (bEnableLogToFile)
            {
                API_TLS_4_90.SerialComRef.LogToFile.WriteDataReadBackValues(ReadBackValues, "G");
            }
            DevReadBackDataTLS.IsumCnt = 0;
            DevReadBackDataTLS.PsumCnt = 0;

            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                // Stamping the send time makes tmrCom_Tick leave this module alone for the next
                // 100 ms.
                TCP4000_H090_devices[i].DevReadBackData.LastTxComTimeTCP = DateTime.Now;
                Protocol_TLS_4_90.eSubDeviceTCP eSubDevice = (Protocol_TLS_4_90.eSubDeviceTCP)i;
                // Queues 18 read requests per module, one for each channel below.
                API_TLS_4_90._TxMsg_Read_VOUT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_IOUT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_VIN_L1(eSubDevice);
                API_TLS_4_90._TxMsg_Read_VIN_L2(eSubDevice);
                API_TLS_4_90._TxMsg_Read_VIN_L3(eSubDevice);
                API_TLS_4_90._TxMsg_Read_FREQ_L1(eSubDevice);
                API_TLS_4_90._TxMsg_Read_FREQ_L2(eSubDevice);
                API_TLS_4_90._TxMsg_Read_FREQ_L3(eSubDevice);
                API_TLS_4_90._TxMsg_Read_VINT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_VREF(eSubDevice);
                API_TLS_4_90._TxMsg_Read_TempAmbient(eSubDevice);
                API_TLS_4_90._TxMsg_Read_TempSec(eSubDevice);
                API_TLS_4_90._TxMsg_Read_POUT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_PSUStatus(eSubDevice);
                API_TLS_4_90._TxMsg_Read_ErrorIndicator1(eSubDevice);
                API_TLS_4_90._TxMsg_Read_ErrorIndicator2(eSubDevice);
                API_TLS_4_90._TxMsg_Read_WarningIndicator(eSubDevice);
                API_TLS_4_90._TxMsg_Read_PSUControl(eSubDevice);
            }
        }
        /// <summary>
        /// Same flow as ReadAllData but without logging, sending only VOUT, IOUT and PSUStatus per
        /// module.
        /// </summary>
        public void ReadFastData()
        {
            DevReadBackDataTLS.IsumCnt = 0;
            DevReadBackDataTLS.PsumCnt = 0;

            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                TCP4000_H090_devices[i].DevReadBackData.LastTxComTimeTCP = DateTime.Now;
                Protocol_TLS_4_90.eSubDeviceTCP eSubDevice = (Protocol_TLS_4_90.eSubDeviceTCP)i;
                API_TLS_4_90._TxMsg_Read_VOUT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_IOUT(eSubDevice);
                API_TLS_4_90._TxMsg_Read_PSUStatus(eSubDevice);
            }
        }

        public void Read_FW_Informations()
        {
        }

        public void ClearAllPsuData()
        {
        }

        /// <summary>
        /// Moves the base address of the unit, the serial layer and every module; module i again
        /// gets bDevAddr + i.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
            API_TLS_4_90.SerialComRef.BaseDevAddr = bAddress;

            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                TCP4000_H090_devices[i].SetAddressForGUI((byte)(bDevAddr + i));
            }
        }

        /// <summary>
        /// Fills the EEPROM table from a file written by ExportEepromTable. A value that is not
        /// 0..255 fails the import.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            // The table is cleared before the file is opened, so a failed open or a bad row leaves
            // it empty or partly filled.
            EepromData.EepromContent.Clear();
            eepromFile.sFilePath = sFileName;
            if (!eepromFile.OpenFile(false))
                return false;
            try
            {
                eepromFile.ReadData();
                for (int i = 0; i < eepromFile.uiDataCount; i++)
                {
                    // Non-numeric text also makes Convert.ToByte throw, which lands in the catch
                    // and returns false.
                    byte bVal = Convert.ToByte(eepromFile.saValue[i]);
                    // Hex is unpadded (10 gives "A"), and the ASCII column is the character with
                    // that code.
                    EepromData.EepromContent.Add(new JalraRen.TLS_4_90.EepromData() { sAddress = eepromFile.saAddress[i], sValDec = bVal.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString() });
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on success and on failure, so a file that was opened is always closed.
                eepromFile.CloseFile();
            }
        }

        /// <summary>
        /// Appends the title, the column names and one row per table entry (address, hex, dec).
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            eepromFile.sFilePath = sFileName;
            if (!eepromFile.OpenFile(true))
                return false;
            eepromFile.WriteHeader();
            foreach (JalraRen.TLS_4_90.EepromData row in EepromData.EepromContent)
            {
                // Only the location, hex and decimal columns are set per row. The other four keep
                // whatever sVal the array holds, empty at start; the decimal column is the last
                // one, which ReadData later takes as the value.
                eepromFile.saFileEepromLineValues[(int)EepromFile_TLS_4_90.eFileEepromValueIdx.eByteLoc].sVal = row.sAddress;
                eepromFile.saFileEepromLineValues[(int)EepromFile_TLS_4_90.eFileEepromValueIdx.eContentHex].sVal = row.sValHex;
                eepromFile.saFileEepromLineValues[(int)EepromFile_TLS_4_90.eFileEepromValueIdx.eContentDec].sVal = row.sValDec;
                eepromFile.WriteData();
            }
            eepromFile.CloseFile();
            return true;
        }

        public string GetDeviceInfo()
        {
            // Fixed text block; nothing in it depends on read-back data.
            return Environment.NewLine +
                   "   Input Voltage (Line to Line):  3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine +
                   Environment.NewLine +
                   "   Output Voltage (adjustable):  30 - 100Vdc " + Environment.NewLine +
                   "   Output Current:                    180A         " + Environment.NewLine +
                   "   Nominal Output Power:          14kW – Low Line (90V/156A) " + Environment.NewLine +
                   "                                              16kW – High Line (90V/180A) " + Environment.NewLine +
                   Environment.NewLine +
                   "   Operational Temperature:      0 – 50°C of case " + Environment.NewLine +
                   "                                              0 - 70°C of ambient ";
        }


        #region Charting
        #region Log Function
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                API_TLS_4_90.SerialComRef.LogToFile = new LogFile_TLS_4_90(path, extension);
                API_TLS_4_90.SerialComRef.LogToFile.WriteHeaderReadBackValues(ReadBackValues);
            }
            bEnableLogToFile = bEnable;
        }

        public void ChartLogInit()
        {
        }
        #endregion
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            // uiChartIdx is 1-based, so 1 to 3 address slots 0 to 2. Because saChartSeries is an
            // array of structs, these indexed assignments change the stored element itself.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public void UpdateChart()
        {
            // Only forces a full garbage collection; the series are not touched.
            GC.Collect();
        }

        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            // Keeps 110 % of the points one range holds. For example, range 10 with uiReadInterval
            // 1000 gives 10 × 1000 / 1000 × 110 / 100 = 11. Integer steps truncate, and with an
            // interval of 0 the old length stays.
            if (uiReadInterval > 0)
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(uiChartRange * 1000 / uiReadInterval * 110 / 100);

            // Count is taken once before removing. If the series is no longer than the length, the
            // difference is zero or negative and nothing is removed; otherwise the oldest points
            // are dropped from the front.
            ushort SeriesCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < SeriesCount - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }
        #endregion

        #region Celibration Functions
        public void ReadCalibrationConsts()
        {
        }

        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
        }

        public void WriteCalibrationConstToEeprom()
        {
        }

        public Boolean EnableCalibrationMode()
        {
            // Flips the flag rather than setting it, so a second call turns calibration mode off;
            // the new state is returned.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            return bCalibrationModeEnabled;
        }
        public Boolean DisableCalibrationMode()
        {
            return bCalibrationModeEnabled = false;
        }

        public void ReadAllCalibrationData()
        {
        }
        #endregion

        public override void AddRxedEvent(byte bAddr, byte bEvent, Byte[] baData)
        {
            // Writes the event at the head and wraps the head to 0 after slot 19, without
            // consulting the tail.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;

            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        public override void DoEvents()
        {
            ucDeviceTLP.DoEvents();
        }
        /// <summary>
        /// Only ends the read cycle; Close is what switches the serial link off.
        /// </summary>
        public override void StopCommunication()
        {
            // Disable read commands
            ReadDeviceDataStop();
        }

        public override void Close()
        {
            API_TLS_4_90._EnableSerialCom(false);
        }

        public override void EnableCommunication()
        {
            // Turns the serial link on only if it is off, then marks the main window as connected
            // and re-announces the current address with this device's ID.
            if (SerialCom.bSerialComEnabled == false)
            {
                SerialCom.EnableSerialCom(true);
            }

            base.EnableCommunication();

            MainWindowBindingData.IsConnected = true;
            MainWindowBindingData.BtnConnectText = "Disconnect";
            base.CallChangeAddress(base.bDevAddr, ID);
        }

        public override void UpdateReadInterval()
        {
            base.UpdateReadInterval();
        }

        public bool SetOutputVoltage(double dVoltage, bool bSaveToEeprom)
        {
            // Accepts only values from 28000 to 102000 inclusive; anything else returns false and
            // sends nothing.
            if (dVoltage >= 28000 && dVoltage <= 102000)
            {
                #region Set all connected PS with a broadcast message
                // Starts at index 1 of DeviceManager.DevList and casts each entry, so every entry
                // from there on must be a Device_TLS_4_90. Each call restamps this object's
                // LastTxComTimeTLS before arming that device's module checks.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    var deviceTLS = (Device_TLS_4_90)DeviceManager.DevList[i];
                    WaitForOnceMessage(deviceTLS);
                }

                // One message to address 0xFF carries the clear-errors, second-COM and
                // save-to-EEPROM choices.
                API_TLS_4_90.SerialComRef.TxMsg_SetOutputVoltage(0xFF, dVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                #endregion
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Write_PSU_Control(bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            // Sends one PSU control write per module of this unit; Write_PSU_ControlGlobal instead
            // sends a single message to 0xFF.
            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                Protocol_TLS_4_90.eSubDeviceTCP eSubDevice = (Protocol_TLS_4_90.eSubDeviceTCP)i;
                API_TLS_4_90._TxMsg_Write_PSUControl
                    (
                    eSubDevice,
                    enStandByMode,
                    enSwInhibit,
                    isTwoPhaseOperation,
                    isThreePhaseOperation,
                    enSWOVP,
                    saveToEeprom
                    );
            }
        }

        public void Write_PSU_ControlGlobal(bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            API_TLS_4_90.SerialComRef.TxMsg_Control
                    (
                    0xFF,
                    enStandByMode,
                    enSwInhibit,
                    isTwoPhaseOperation,
                    isThreePhaseOperation,
                    enSWOVP,
                    saveToEeprom
                    );
        }

        public void Read_PSU_Control(Device_TLS_4_90 deviceTLS)
        {
            // The reply check is armed first so that replies to these requests count toward OK.
            // Requests go to each module's SubAddrTCP through this object's serial link, even when
            // deviceTLS is another unit.
            WaitForOnceMessage(deviceTLS);

            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                API_TLS_4_90.SerialComRef.TxMsg_ReadChnannelVal
                    (
                    deviceTLS.TCP4000_H090_devices[i].DevReadBackData.SubAddrTCP,
                    (byte)Protocol_TLS_4_90.eChannelID.CHNID_PSU_CONTROL,
                    GARDEREX_Library.Protocol.MsgPriority.Normal
                    );
            }
        }

        public void Read_PSU_ControlGlobal()
        {
            // Reads PSU control of every unit from DevList index 1 on, with the same cast
            // requirement as SetOutputVoltage.
            for (int i = 1; i < DeviceManager.DevList.Count; i++)
            {
                Read_PSU_Control((Device_TLS_4_90)DeviceManager.DevList[i]);
            }
        }

        public bool SetDeviceAddress(byte newBaseAddress)
        {
            // Assigns consecutive addresses from newBaseAddress, one broadcast per module with no
            // reply requested; for example, base 10 gives 10, 11, 12. Each message is followed by
            // a 200 ms sleep on the calling thread, and the result is true in every case.
            byte addressCount = newBaseAddress;
            byte[] addresses = new byte[2];

            foreach (var module in TCP4000_H090_devices)
            {
                addresses[0] = 0;
                addresses[1] = addressCount;

                API_TLS_4_90.SerialComRef.TxMsg_WriteChnannelVal
                    (
                    0xFF,
                    (byte)Protocol_TLS_4_90.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
                    addresses,
                    Protocol_TLS_4_90.NO_RESPONSE_REQUEST
                    );

                Thread.Sleep(200);
                // Byte arithmetic wraps, so 255 is followed by 0.
                addressCount++;
            }

            return true;
        }
    }
}
