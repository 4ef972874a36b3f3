/*
 * Drives one power supply model from a WPF view: it owns an API object for the serial link, a user
 * control that shows the data, three chart series and a ring buffer of received events. A
 * DispatcherTimer ticks at uiReadInterval, and while bReadEndless is set each tick calls
 * ReadAllData. ReadAllData redraws the chart axes, appends a point to each enabled series from the
 * shared ReadBackValues, logs a row if logging is on, and then queues a batch of read requests.
 * Settings go out as a 16-bit control word built from uiEuUsNetwork, uiOutVoltage and a save flag.
 * The read interval choices shown in the view are filtered by the port's baud rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDEREX_Library;
using JalraRen;
using GardeRex_API;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ZennoTec;

namespace JalraRen.TLP7000_H048
{
    /// <summary>
    /// Device object for one address. It keeps GUI state and forwards commands to API_TLP7000_H048.
    /// It inherits bDevAddr, ucDevice and the communication hooks from Device_Template, and
    /// overrides several of them.
    /// </summary>
    public class Device_TLP7000_H048 : Device_Template
    {
        //----------------- Variables ----------------------------------------
        public struct Vouts
        {
            /// <summary>
            /// Nominal output voltage in volts, as listed in saVouts.
            /// </summary>
            public UInt16 uiNominalVoltage;
            /// <summary>
            /// Binary code 0 to 7 that goes with the nominal voltage in saVouts.
            /// </summary>
            public byte bBinVoutValue;

            public Vouts(UInt16 _uiNominalVoltage, byte _bBinVoutValue)
            {
                uiNominalVoltage = _uiNominalVoltage;
                bBinVoutValue = _bBinVoutValue;
            }
        };

        public struct ChartSeries
        {
            /// <summary>
            /// Points as (time in seconds, value). The view binds this collection, so adding or
            /// removing points updates the chart.
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into ReadBackValues that feeds this series. UpdateChart skips the series while
            /// this is negative.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Running x-axis position in seconds. UpdateChart adds uiReadInterval/1000 to it on
            /// every sample, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling: one above the largest sample seen, cast to UInt16. It only grows
            /// until SetChartSeriesSource resets it.
            /// </summary>
            public UInt16 uiMaxValue;
            /// <summary>
            /// Point limit set by SetSeriesLength. It starts at 0, so a series is trimmed hard
            /// until a length is set.
            /// </summary>
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base comes in as UInt16 and widens to double. Max value and length always
            /// start at 0.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        };

        //Communication
        bool bOutputEnabled = false;
        /// <summary>
        /// Direction flag for the device. Nothing in this class reads or writes it.
        /// </summary>
        bool bReverseDirection = false;
        /// <summary>
        /// Duty value for the device. Nothing in this class reads or writes it.
        /// </summary>
        byte bPwmDuty = 0;

        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        bool _bCustomerOnly = false;

        /// <summary>
        /// Slot count of saDeviceRxMsgEventsBuf. AddRxedEvent wraps its head index back to 0 when
        /// it reaches this value.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Full EEPROM size. It is passed to the table import as the expected length.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Fixed array of DEV_TX_BUF_SIZE message slots. It is allocated here and not indexed in
        /// this class.
        /// </summary>
        public GARDEREX_Library.Protocol.RxMessage[] saTxMessageBuf = new GARDEREX_Library.Protocol.RxMessage[DEV_TX_BUF_SIZE];

        /// <summary>
        /// Backing field for bReadEndless. The timer tick copies it into tmrRead.IsEnabled.
        /// </summary>
        bool _bReadEndless = false;
        /// <summary>
        /// Read period in milliseconds. Set it through uiReadInterval so the timer interval stays
        /// in step.
        /// </summary>
        UInt16 _uiReadInterval = 0;

        bool _bBroadCastEnabled;
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        };

        bool _bStandByEn = false;
        bool _bInhibitEn = false;
        bool _b2PhaseEn = false;
        bool _b2PhaseEnRequest = false;
        bool _bClearErrorsAllConnectedPS = false;
        bool _bOVPEn = false;
        bool _bDisableFan = false;
        //Logfilefunctions
        public bool _bEnableLogToFile = false;
        /// <summary>
        /// Ring read index. Only the head moves here, so consumers must advance the tail
        /// themselves.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Next slot AddRxedEvent writes. It wraps to 0 at DEV_RX_BUF_SIZE.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;
        /// <summary>
        /// Ring of received events, filled by AddRxedEvent.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// Event IDs in order from 0. eEvtRxMsgEventCount is the number of real events, not an
        /// event.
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

        public Thread RxMsgExecuteThread = null;

        public bool bEnable2ndCOM = false;
        /// <summary>
        /// Toggled by EnableCalibrationMode and cleared by DisableCalibrationMode.
        /// </summary>
        public bool bCalibrationModeEnabled = false;
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        public bool bReadEndless
        {
            set { _bReadEndless = value; }
            get { return _bReadEndless; }
        }
        /// <summary>
        /// Milliseconds between timer ticks. The setter splits the value into seconds and
        /// milliseconds for the TimeSpan, so 1500 becomes 1 s 500 ms. A value of 0 gives a zero
        /// interval.
        /// </summary>
        public UInt16 uiReadInterval
        {
            set
            {
                _uiReadInterval = value;
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
            get { return _uiReadInterval; }
        }
        /// <summary>
        /// Starts true.
        /// </summary>
        bool _bLockThread = true;
        public bool bLockThread
        {
            set { _bLockThread = value; }
            get { return _bLockThread; }
        }

        public bool bStandByEn
        {
            set { _bStandByEn = value; }
            get { return _bStandByEn; }
        }
        public bool bInhibitEn
        {
            set { _bInhibitEn = value; }
            get { return _bInhibitEn; }
        }
        public bool b2PhaseEn
        {
            set { _b2PhaseEn = value; }
            get { return _b2PhaseEn; }
        }
        public bool b2PhaseEnRequest
        {
            set { _b2PhaseEnRequest = value; }
            get { return _b2PhaseEnRequest; }
        }
        public bool bOVPEn
        {
            set { _bOVPEn = value; }
            get { return _bOVPEn; }
        }
        public bool bDisableFan
        {
            set { _bDisableFan = value; }
            get { return _bDisableFan; }
        }
        public bool bOutputEnAllConnectedPS
        {
            set { _bOutputEnAllConnectedPS = value; }
            get { return _bOutputEnAllConnectedPS; }
        }
        public bool bClearErrorsAllConnectedPS
        {
            set { _bClearErrorsAllConnectedPS = value; }
            get { return _bClearErrorsAllConnectedPS; }
        }
        /// <summary>
        /// Starts true, unlike the other flags, which start false.
        /// </summary>
        bool _bOutputEnAllConnectedPS = true;
        public bool bEnableLogToFile
        {
            set { _bEnableLogToFile = value; }
            get { return _bEnableLogToFile; }
        }
        public bool bCustomerOnly
        {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }
        public bool bBroadCastEnabled
        {
            set { _bBroadCastEnabled = value; }
            get { return _bBroadCastEnabled; }
        }

        //Bootloader
        public Bootloader_TLP7000_H048 Bootloader = new Bootloader_TLP7000_H048();
        public EepromFile eepromFile = new EepromFile();

        /// <summary>
        /// Owns the serial link. The second constructor initializes it with the device address, and
        /// ReadBackValues points at its readback data.
        /// </summary>
        public GardeRex_API.Api_TLP7000_H048.Api_TLP7000_H048 API_TLP7000_H048 = new GardeRex_API.Api_TLP7000_H048.Api_TLP7000_H048();

        public UInt16 uiExtendedCANMsgEnabled = 0;
        public UInt16 uiCANBusSpeedSelection = 0;
        public UInt16 uiEuUsNetwork = 0;
        public UInt16 uiOutVoltage = 0;

        /// <summary>
        /// Shares its array with API_TLP7000_H048.SerialComRef.DevReadBackData, so UpdateChart and
        /// logging see the latest decoded values. Only the second constructor sets it.
        /// </summary>
        public ReadBackValue[] ReadBackValues;

        /// <summary>
        /// The first entry means a single read. UpdateReadInterval parses the others as whole
        /// seconds, so they must stay numeric.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "1", "2", "5" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        public string[] sUsEuNetwrok = new string[] { "EU 50Hz", "US 60Hz" };
        public string[] sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB" };
        /// <summary>
        /// Single placeholder entry.
        /// </summary>
        public string[] sCommunicationCANSpeed = new string[] { "NA" };
        public string[] GetReadIntervals { get { return sReadIntervals; } }
        public string[] GetChartReadValues { get { return sChartReadValues; } }

        /// <summary>
        /// Periodic read trigger. DeviceInitialize starts it but leaves it disabled, and the tick
        /// handler re-enables it only while bReadEndless holds.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Exactly three series, matched to the three chart axes updated in ReadAllData. Chart
        /// indices from the view are 1-based.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[] {
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(),0,0,false) };

        /// <summary>
        /// Lookup of nominal voltage to binary code. Entries are in ascending voltage order with
        /// codes 0 to 7.
        /// </summary>
        public Vouts[] saVouts = new Vouts[8] {
            new Vouts(100,0),
            new Vouts(110,1),
            new Vouts(115,2),
            new Vouts(120,3),
            new Vouts(200,4),
            new Vouts(220,5),
            new Vouts(230,6),
            new Vouts(240,7)};

        /// <summary>
        /// Typed copy of ucDevice, so the class can call the TLP-specific view methods.
        /// </summary>
        ucDevice_TLP7000_H048 ucDeviceTLP;
        /// <summary>
        /// Last word built by CreateControlWord. WriteSettings sends it high byte first.
        /// </summary>
        UInt16 uiControlWord = 0;

        public Eeprom EepromData = new Eeprom();

        //---------------- Constructor ---------------------------------------

        public Device_TLP7000_H048(ucDevice_TLP7000_H048 ucDev, byte bDeviceAddress)
            : base()
        {
            // The address must be set before DeviceInitialize, which does not read it, and before
            // any view is attached.
            bDevAddr = bDeviceAddress;

            // Timers and chart seeds are set up before the view reference exists.
            DeviceInitialize();

            // Takes an existing view. This path does not initialize API_TLP7000_H048 or set
            // ReadBackValues.
            ucDevice = ucDev;
            ucDeviceTLP = ucDev;
        }

        public Device_TLP7000_H048(string sDeviceName, byte bDevId, byte bDeviceAddress)
            : base()
        {
            // Stored on the base first, then passed to the API's _Init.
            bDevAddr = bDeviceAddress;

            sDevName = sDeviceName;

            DeviceInitialize();

            // The API must be initialized before the view is built, because the view takes its
            // DevReadBackData.
            API_TLP7000_H048._Init(bDeviceAddress);

            API_TLP7000_H048.SerialComRef.IsWPFApp = true;
            // Creates the view and passes it this device and the API's readback data. The cast on
            // the next line gives the typed reference.
            ucDevice = new ucDevice_TLP7000_H048(this, sDeviceName, bDevId, bDeviceAddress, API_TLP7000_H048.SerialComRef.DevReadBackData);
            ucDeviceTLP = (ucDevice_TLP7000_H048)ucDevice;
            // Aliases the API's readback array instead of copying it, so decoded replies show up
            // here directly.
            ReadBackValues = API_TLP7000_H048.SerialComRef.DevReadBackData.ReadBackValues;
        }

        /// <summary>
        /// Shared set-up for both constructors. It subscribes the tick handler, stops the timer,
        /// sets a 1 s interval and seeds each series with one point.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;

            bRxMsgExecuteThreadEnable = true;

            // Subscribing again on a second call would make each tick run ReadAllData twice.
            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            tmrRead.Start();
            // Start followed by IsEnabled = false leaves the timer stopped. Turning it on later
            // only needs IsEnabled = true.
            tmrRead.IsEnabled = false;

            // Goes through the property setter, so tmrRead.Interval also becomes 1 s.
            uiReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
                        // Seeds each series with a (-1, -1) point. SetChartSeriesSource clears it
                        // when a source is chosen.
                        saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
        }

        public override void SelectTab(byte bIdx)
        {
            // The view switches tabs first, then the index is recorded on the base for later
            // restore.
            ucDeviceTLP.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTLP.GetSelectedTab();
        }
        public bool setDebugWord(byte bDebugWord)
        {
            // Always true; the argument is not used.
            bool bRetVal = true;
            return bRetVal;
        }

        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
        }

        public void FanSet()
        {
        }

        public void SetFanSpeed(UInt16 uiDuty)
        {
            // Turns percent into per mille, so 55 becomes 550. UInt16 arithmetic wraps for inputs
            // above 6553.
            uiDuty *= 10; //convert from % to promil
            byte[] baData;

            baData = new byte[2];

            // Big-endian split: 550 is 0x0226, giving the bytes 0x02 then 0x26.
            baData[0] = (byte)(uiDuty >> 8);
            baData[1] = (byte)(uiDuty >> 0);
        }

        /// <summary>
        /// Appends one row per byte, numbering addresses from uiAddress. A null array adds nothing.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    // Hex is unpadded, so 10 shows as "A". The ASCII column is the character with
                    // that code, and the address is decimal.
                    EepromData.EepromContent.Add
                      (new EepromData()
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
        /// Uses the list position as the address. Addresses past the end of the list are ignored,
        /// not appended.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
            {
                // Replaces the whole row object. Assigning to an index of an ObservableCollection
                // raises a replace notification, so bound views refresh.
                EepromData.EepromContent[bAddress] =
                  (new EepromData()
                  {
                      sAddress = (bAddress).ToString(),
                      sValHex = bVal.ToString("X"),
                      sValAscii = Convert.ToChar(bVal).ToString(),
                      sValDec = bVal.ToString()
                  });
            }
        }
        /// <summary>
        /// Fills the API's readback EEPROM content, not EepromData. It passes the 256-byte length
        /// so the table can be checked against it.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            // Returns whatever EepromTable reports for the file.
            return EepromTable.ImportEepromTable(sFileName, API_TLP7000_H048.SerialComRef.DevReadBackData.EepromContent, eepromFile, DEV_EEPROM_LENGTH_IN_BYTES);
        }

        /// <summary>
        /// Writes the API's readback EEPROM content under the fixed title string.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            return EepromTable.ExportEepromTable(sFileName, API_TLP7000_H048.SerialComRef.DevReadBackData.EepromContent, eepromFile, "EEPROM Table BCL25-700");
        }

        //---------------- functions -----------------------------------------
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
        }

        /// <summary>
        /// True only when the shared COM link is connected and serial communication is enabled. No
        /// read request is sent here.
        /// </summary>
        public bool ReadDeviceData()
        {
            return (GARDEREX_Library.COM.Connected && GARDEREX_Library.SerialCom.bSerialComEnabled) ? true : false;
        }

        /// <summary>
        /// Zeroing the interval goes through the setter and zeroes tmrRead.Interval. Clearing the
        /// flag makes the next tick disable the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
        }

        /// <summary>
        /// The chart and the log use the ReadBackValues present at this tick, before this tick's
        /// read requests go out.
        /// </summary>
        public void ReadAllData()
        {
                      // Axis limits are pushed before UpdateChart adds the new sample, so a new
                      // maximum only reaches the axis on the next call.
                      ucDeviceTLP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTLP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTLP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            if (bEnableLogToFile)
            {
                // Appends one row of the current readback values. EnableLog must have created
                // LogToFile first.
                API_TLP7000_H048.SerialComRef.LogToFile.WriteDataReadBackValues(ReadBackValues, "G");
            }
            
            // Queues read requests for every monitored quantity, one call each. Replies update
            // ReadBackValues through the API.
            API_TLP7000_H048._TxMsg_Read_OutpVoltage();
            API_TLP7000_H048._TxMsg_Read_OutpCurrent();
            API_TLP7000_H048._TxMsg_Read_SetIout();
            API_TLP7000_H048._TxMsg_Read_SetVout();
            API_TLP7000_H048._TxMsg_Read_OutpPower();
            API_TLP7000_H048._TxMsg_Read_Temperatures();
            API_TLP7000_H048._TxMsg_Read_InputVolages();
            API_TLP7000_H048._TxMsg_Read_InputFrequences();
            API_TLP7000_H048._TxMsg_Read_InputCurrents();
            API_TLP7000_H048._TxMsg_Read_InputPower();
            API_TLP7000_H048._TxMsg_Read_StandbyOutput();
            API_TLP7000_H048._TxMsg_Read_Vmargin();
            API_TLP7000_H048._TxMsg_Read_PSU_Control();
            API_TLP7000_H048._TxMsg_Read_VbusIpfc();
            API_TLP7000_H048._TxMsg_Read_OverallStatus();
            API_TLP7000_H048._TxMsg_Read_DetailedStatus();
            API_TLP7000_H048._TxMsg_Read_ErrorStatus();
            API_TLP7000_H048._TxMsg_Read_WarningStatus();
        }

        public void ReadVout()
        {
        }
        public void Read_FW_Informations()
        {
            // Requests the firmware revision through the API.
            API_TLP7000_H048._TxMsg_Read_FW_Revision();
        }

        public void ClearAllPsuData()
        {
        }

        /// <summary>
        /// Keeps the base address and the serial layer's address equal, so later requests and reply
        /// matching use the new address.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
            API_TLP7000_H048.SerialComRef.bDevAddr = bAddress;
        }

        /// <summary>
        /// Returns the device informations to be shown in Splashscreen
        /// </summary>
        public string GetDeviceInfo()
        {
            string sDevInfo;

            sDevInfo = Environment.NewLine + "   Input Voltage (Line to Line):  3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                                             "   Output Voltage (adjustable):  38.4 - 52.8Vdc " + Environment.NewLine +
                                             "   Output Current:                    73A/146A         " + Environment.NewLine +
                                             "   Nominal Output Power:          3500W – Low Line (48V/73A) " + Environment.NewLine +
                                             "                                              7000W – High Line (48V/146A) " + Environment.NewLine + Environment.NewLine +
                                             "   Operational Temperature:      0 – 40°C of water " + Environment.NewLine +
                                             "                                               0 - 50°C of ambient ";
            return sDevInfo;
        }
        /// <summary>
        /// Example: network 1, voltage code 3, save 1 gives 0x0001 | 0x000C | 0x8000 = 0x800D.
        /// </summary>
        public void CreateControlWord(byte bSaveToEeprom)
        {
            // Bit 0 is the EU/US network, the voltage code occupies bits 2 and up and bit 15 is the save flag.
            uiControlWord = (UInt16)(uiEuUsNetwork & 0x1);
            // uiOutVoltage is not masked. The UInt16 cast drops any bits shifted past bit 15, and
            // values of 0x2000 or more reach bit 15.
            uiControlWord |= (UInt16)(uiOutVoltage << 2);
            // Only bit 0 of the save argument counts, so 2 acts like 0.
            uiControlWord |= (UInt16)((bSaveToEeprom & 0x1) << 15);
        }

        /// <summary>
        /// Only the network value comes from the argument. The voltage code is whatever
        /// uiOutVoltage already holds.
        /// </summary>
        public void WriteSettings(UInt16 uiEuUs, bool bSaveToEeprom)
        {
            byte[] baBuffer;

            uiEuUsNetwork = uiEuUs;
            // The bool becomes 0 or 1 for the save bit.
            CreateControlWord(Convert.ToByte(bSaveToEeprom));

            baBuffer = new byte[2];

            // High byte first. 0x800D is sent as 0x80 then 0x0D.
            baBuffer[0] = (byte)(uiControlWord >> 8);
            baBuffer[1] = (byte)(uiControlWord);

            // Writes to the eGlobSettings channel, which maps to the PSU control channel ID, with
            // offset 0.
            API_TLP7000_H048.SerialComRef.TxMsg_WriteChnannelVal((byte)DeviceCommandsChannelIdx.eGlobSettings, baBuffer, 0);
        }

        public void ReadSettings_new()
        {
        }

        /// <summary>
        /// Enabling opens a new log object and writes the header before the flag is set, so
        /// ReadAllData's first row follows the header. Disabling only clears the flag.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                API_TLP7000_H048.SerialComRef.LogToFile = new GardeRex_Devices.TLP7000_H048.LogFile_TLP7000_H048(path, extension);
                API_TLP7000_H048.SerialComRef.LogToFile.WriteHeaderReadBackValues(ReadBackValues);
            }
            bEnableLogToFile = bEnable;
        }

        public void ChartLogInit()
        {
    
        }

        /// <summary>
        /// uiChartIdx is 1-based; 1 to 3 select saChartSeries[0] to [2]. Resetting the time, points
        /// and maximum makes the chart restart from zero for the new source.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // Each field is written through the array element because ChartSeries is a struct. A
            // local copy would change only the copy.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Adds one sample to each series that is enabled with a non-negative source. The time step
        /// is uiReadInterval/1000 seconds, so 2000 ms gives 2.0. The oldest point is dropped once
        /// the count passes uiSeriesLength.
        /// </summary>
        public void UpdateChart()
        {
            double uiCharTimeInc = uiReadInterval / 1000.0;

            if ((saChartSeries[0].bSeriesEnabled == true) && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += uiCharTimeInc;

                saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, ReadBackValues[saChartSeries[0].iSeriesSourceValIdx].Value));

                // Here the trim happens when the count reaches the length, so with length 66 this
                // series keeps at most 65 points.
                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                if (saChartSeries[0].uiMaxValue < ReadBackValues[saChartSeries[0].iSeriesSourceValIdx].Value)
                {
                    // The new ceiling is the sample plus 1, cast to UInt16. A sample of 52.3 gives
                    // 53.
                    saChartSeries[0].uiMaxValue = (UInt16)(ReadBackValues[saChartSeries[0].iSeriesSourceValIdx].Value + 1);
                }
            }
            if ((saChartSeries[1].bSeriesEnabled == true) && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += uiCharTimeInc;

                saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, ReadBackValues[saChartSeries[1].iSeriesSourceValIdx].Value));

                // With length 66 this series keeps at most 66 points.
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                {
                    saChartSeries[1].series.RemoveAt(0);
                }
                if (saChartSeries[1].uiMaxValue < ReadBackValues[saChartSeries[1].iSeriesSourceValIdx].Value)
                {
                    saChartSeries[1].uiMaxValue = (UInt16)(ReadBackValues[saChartSeries[1].iSeriesSourceValIdx].Value + 1);
                }
            }
            if ((saChartSeries[2].bSeriesEnabled == true) && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += uiCharTimeInc;

                saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, ReadBackValues[saChartSeries[2].iSeriesSourceValIdx].Value));

                // With length 66 this series keeps at most 66 points.
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                {
                    saChartSeries[2].series.RemoveAt(0);
                }
                if (saChartSeries[2].uiMaxValue < ReadBackValues[saChartSeries[2].iSeriesSourceValIdx].Value)
                {
                    saChartSeries[2].uiMaxValue = (UInt16)(ReadBackValues[saChartSeries[2].iSeriesSourceValIdx].Value + 1);
                }
            }
        }

        /// <summary>
        /// Point count covering uiChartRange seconds at the current read interval, plus 10%
        /// headroom. The steps are integer: 60 s at 1000 ms gives 60000/1000 = 60, then 60*110/100
        /// = 66.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            // A zero interval would divide by zero, so the old length is kept. The trim below
            // still runs.
            if (uiReadInterval > 0)
            {
                // The uint cast keeps range*1000 from wrapping in 16 bits. The final UInt16 cast
                // truncates very long ranges.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((uint)uiChartRange * 1000) / uiReadInterval * 110 / 100);
            }

            // Drops the oldest points at once, so a shorter range takes effect without waiting for
            // new samples.
            while (saChartSeries[uiChartIdx - 1].series.Count > saChartSeries[uiChartIdx - 1].uiSeriesLength)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
        }
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
        }

        public void WriteCalibrationConstToEeprom()
        {
        }

        /// <summary>
        /// Toggles instead of setting, so a second call turns calibration mode off. Returns the new
        /// state.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            return bCalibrationModeEnabled;
        }
        public bool DisableCalibrationMode()
        {
            // Always returns false.
            return (bCalibrationModeEnabled = false);
        }

        public void ReadAllCalibrationData()
        {

        }

        #region Trigger ticks

        /// <summary>
        /// Copying bReadEndless into IsEnabled makes the timer stop after this tick once endless
        /// reading is cleared.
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
        /// Writes at the head and advances it, wrapping at DEV_RX_BUF_SIZE. The tail is not
        /// checked, so a full ring overwrites unconsumed events. baData is stored by reference, so
        /// the caller must not reuse that array.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            ++bDeviceRxMsgEventsBufHead;

            if (bDeviceRxMsgEventsBufHead >= DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void Assign_Rx_FWData(byte[] baRxMessageData, byte ctrlStatus)
        {

        }
        #endregion

        public override void DoEvents()
        {
            // Forwarded to the view.
            ucDeviceTLP.DoEvents();
        }

        /// <summary>
        /// Stops endless reading first and re-enables the view's readback controls, then turns off
        /// the API's serial communication.
        /// </summary>
        public override void StopCommunication()
        {
            if (_bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTLP.ReadBackEnable();
            }
            API_TLP7000_H048._EnableSerialCom(false);
        }

        public override void Close()
        {
            // Only turns off the API's serial communication. Reading and the timer state are left
            // as they are.
            API_TLP7000_H048._EnableSerialCom(false);
        }

        /// <summary>
        /// Turns on the shared serial layer only if it is off, runs the base enable, updates the
        /// main window's connection state, then re-applies the address and ID.
        /// </summary>
        public override void EnableCommunication()
        {
            if (SerialCom.bSerialComEnabled == false)
            {
                SerialCom.EnableSerialCom(true);
            }
            base.EnableCommunication();

            MainWindowBindingData.IsConnected = true;
            MainWindowBindingData.BtnConnectText = "Disconnect";
            CallChangeAddress(bDevAddr, ID);
        }

        /// <summary>
        /// Rebuilds the interval combo box from the baud rate. "once" is always offered. Above 200k
        /// all entries are listed. Above 100k entries of at least 250 ms are listed, which is all
        /// of them. Above 1k only "2" and "5" pass the 2000 ms test. At 1k or below only "once"
        /// remains.
        /// </summary>
        public override void UpdateReadInterval()
        {
            UInt16 uiIdx = 0;

            // Clears the selection before clearing the items, so no selection change points at a
            // removed item.
            ucDeviceTLP.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceTLP.cbTabMonitorReadInterval.Items.Clear();
            // Adds "once" and moves uiIdx to 1, so the numeric parsing below never sees that text.
            ucDeviceTLP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[uiIdx++]);

            if (COMport.BaudRate > 200000) // >200k     all allowed
            {
                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    ucDeviceTLP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 100000) // >100k not smaller 0.25 sec
            {

                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    // Entries are seconds, converted to milliseconds for the threshold. "1" gives
                    // 1000, which passes 250.
                    if (Convert.ToUInt16(sReadIntervals[i]) * 1000 >= 250)
                        ucDeviceTLP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            else if (COMport.BaudRate > 1000) // >1k not smaller 2 sec
            {

                for (int i = uiIdx; i < sReadIntervals.Length; i++)
                {
                    // "1" gives 1000, which fails the 2000 threshold. "2" and "5" pass.
                    if (Convert.ToUInt16(sReadIntervals[i]) * 1000 >= 2000)
                        ucDeviceTLP.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                }
            }
            //else: only single readouts allowed due quiet large size of rxed messages

            ucDeviceTLP.cbTabMonitorReadInterval.SelectedIndex = 0;
 
            // Runs after index 0 ("once") is selected, so the base works with the rebuilt list.
            base.UpdateReadInterval();
        }
    }

    /// <summary>
    /// Channels Device_TLP7000_H048 writes; each value is an index into Protocol_TLP7000_H048.saChannels.
    /// The settings word goes to the PSU control channel.
    /// </summary>
    public enum DeviceCommandsChannelIdx
    {
        /// <summary>
        /// WriteSettings casts this value to byte, so the channel ID must fit in 0 to 255.
        /// </summary>
        eGlobSettings = (int)GardeRex_Devices.TLP7000_H048.Protocol_TLP7000_H048.eChannelID.CHNID_RW_PSU_CONTROL
    }
}
