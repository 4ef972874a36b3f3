/*
 * Drives an RC decade resistance device over a shared serial connection. A requested ohm value is
 * split by OtherCalc into two 16-bit active-low relay masks, which SendRelaysSetClickEVT sends in
 * a relay set/reset frame. Frames that the serial layer reports as parseable arrive through the
 * CanBeParsedByAddres handler in ExecuteRxedMessages, which decodes their switch bits back into
 * ohms, stores the value and optionally charts it. A semicolon-separated measurement table can be
 * loaded and stepped through, either by hand with SelectAndSend or on a sequencer thread that
 * sends one row after each wait. The device's readback values, masks, table and sequencer settings
 * all live in DevReadBackData, which the UI binds to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GARDEREX_Library;
using ZennoTec;
using WelviNix;
using Microsoft.Win32;
using System.Collections;
using GardeRex_Devices.RC_Decade;
using System.Linq;
using System.Threading;

namespace JalraRen.RC_Decade
{
    /// <summary>
    /// Device object for one RC decade at a bus address. It owns the readback binding data, the
    /// loaded measurement table, the sequencer thread and the chart data that ExecuteRxedMessages
    /// feeds.
    /// </summary>
    public class Device_RC_Decade : Device_Template
    {
        public GARDEREX_Library.Protocol.RxMessage[] saTxMessageBuf = new GARDEREX_Library.Protocol.RxMessage[20];
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[20];

        public const  bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        private int sequenceTicksCount;
        private int positionInSequenceList;
        private DispatcherTimer sequenceSender = new DispatcherTimer();
        private bool sequenceStarted = false;

        bool GlobalSetPulseLoadOutp;

        bool _bCustomerOnly;
        #region Input SMBus Data
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        /// <summary>
        /// Choices offered for the read interval; "once" and "custom" are not numbers, so callers
        /// must map them before the value reaches ulReadInterval.
        /// </summary>
        public string[]     sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        /// <summary>
        /// Message helper whose DevReadBackData.saReadBackValues receives decoded resistance
        /// readings; it is a different object from the DevReadBackData field further down.
        /// </summary>
        private GardeRex_Devices.RC_Decade.SerialComMessages_RC_Decade SerialCOM = new GardeRex_Devices.RC_Decade.SerialComMessages_RC_Decade();
        public Eeprom EepromData = new Eeprom();
        public DispatcherTimer tmrRead    = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();
        public LogFile_RC_Decade LogToFile = new LogFile_RC_Decade();
        private bool _bReadEndless = false;
        private bool _bRxMsgExecuteThreadEnable = false;
        private UInt32 _ulReadInterval;
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;
        private bool _bLockThread = true;
        public bool _bEnableLogToFile = false;
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bBroadCastEnabled = false;
        private bool _bSearchEnabled     = false;
        /// <summary>
        /// The sequencer blocks on this handle between steps; a Set call ends the current wait
        /// early, and otherwise each wait runs to its full timeout.
        /// </summary>
        public AutoResetEvent SequencerWaitHandle = new AutoResetEvent(false);
        private byte bAddressToSearch = 0;
        private byte bAddressToSearchWithReplyReceived = 0;
        #endregion

        #region MultiView

        #endregion

        #region Chart component


        /// <summary>
        /// Only the PSU1 chart data is created here; the PSU2 and PSU3 fields stay null until
        /// something assigns them.
        /// </summary>
        private WelviNix.ChartData device_RC_Decade_ChartDataPSU1 = new WelviNix.ChartData();
        public WelviNix.ChartData Device_RC_Decade_ChartDataPSU1
        {
            get { return device_RC_Decade_ChartDataPSU1; }
            set { device_RC_Decade_ChartDataPSU1 = value; }
        }

        private WelviNix.ChartData device_RC_Decade_ChartDataPSU3;
        public WelviNix.ChartData Device_RC_Decade_ChartDataPSU3
        {
            get { return device_RC_Decade_ChartDataPSU3; }
            set { device_RC_Decade_ChartDataPSU3 = value; }
        }

        private WelviNix.ChartData device_RC_Decade_ChartDataPSU2;
        public WelviNix.ChartData Device_RC_Decade_ChartDataPSU2
        {
            get { return device_RC_Decade_ChartDataPSU2; }
            set { device_RC_Decade_ChartDataPSU2 = value; }
        }

        /// <summary>
        /// Typed view of ucDevice, assigned in DeviceInitialize; SelectTab, InitializeCharts,
        /// btnSeparate and TableInitialize all dereference it.
        /// </summary>
        ucDevice_RC_Decade ucDeviceTCP;
        #endregion

        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;
        public Thread RxMsgExecuteThread;
        /// <summary>
        /// SequencerCycle keeps looping only while it runs on the thread stored here, so storing a
        /// new thread makes any older loop exit at its next check.
        /// </summary>
        public Thread threadForSequence;

        /// <summary>
        /// UI-facing state: the requested ValueInOhm, the relay masks Vysledok and Vysledok2, the
        /// measurement table with its selected row, and the sequencer settings.
        /// </summary>
        public GardeRex_Devices.RC_Decade.BindingData_RC_Decade DevReadBackData = new GardeRex_Devices.RC_Decade.BindingData_RC_Decade();
        public bool bReadEndless
        {
            set { _bReadEndless = value; }
            get { return _bReadEndless; }
        }
        /// <summary>
        /// The setter also pushes the value into tmrRead as milliseconds, so 500 gives a 0.5 s
        /// tick.
        /// </summary>
        public UInt32 ulReadInterval
        {
            set
            {
                _ulReadInterval = value;
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
            get { return _ulReadInterval; }
        }
        public bool bEnableLogToFile
        {
            set { _bEnableLogToFile = value; }
            get { return _bEnableLogToFile; }
        }

        public bool bEnable2ndCOM;

        public bool bBroadCastEnabled
        {
            set { _bBroadCastEnabled = value; }
            get { return _bBroadCastEnabled; }
        }

        public bool bSearchEnabled
        {
            set { _bSearchEnabled = value; }
            get { return _bSearchEnabled; }
        }

        public string[] Intervals
        {
            get { return sReadIntervals; }
        }

        public bool bCalibrationModeEnabled = false;
        public ZennoTec.ReadBackValue[] ReadBackValues;
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;
       

        /// <summary>
        /// Uses the given control, or a default one when it is null. This constructor neither
        /// installs the shared protocol nor subscribes to received messages, so incoming frames are
        /// not routed to this instance by it.
        /// </summary>
        public Device_RC_Decade(ucDevice_RC_Decade ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            ucDevice = ucDev ?? new ucDevice_RC_Decade();
            DeviceInitialize();


            // ReadBackValues aliases the SerialCOM array, so values written in ExecuteRxedMessages
            // show up here without copying.
            ReadBackValues = SerialCOM.DevReadBackData.saReadBackValues;
        }

        public Device_RC_Decade(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            // The control is built with a reference to this device before DeviceInitialize casts
            // ucDevice to the RC_Decade control type.
            ucDevice = new ucDevice_RC_Decade(this, sDeviceName,  bDevId, bDeviceAddress);
            DeviceInitialize();
            // Installs the RC_Decade protocol on the library-wide serial layer only when no
            // protocol has been set yet.
            if (GARDEREX_Library.SerialCom.protocol == null)
            {
                GARDEREX_Library.SerialCom.protocol = new GardeRex_Devices.RC_Decade.Protocol_RC_Decade();
            }
            else if (GARDEREX_Library.SerialCom.protocol.GetType() != typeof(GardeRex_Devices.RC_Decade.Protocol_RC_Decade))
            {
                // When a protocol of another type is active, the constructor returns before
                // subscribing and before ReadBackValues is assigned, so ReadBackValues stays null
                // and CreateChartDummyData would throw.
                return;
            }
            // Every instance built through this constructor subscribes, and this class never
            // removes the handler.
            SerialCom.CanBeParsedByAddres += SerialCom_CanBeParsedByAddres;
            ReadBackValues = SerialCOM.DevReadBackData.saReadBackValues;
        }

        void SerialCom_CanBeParsedByAddres(object sender, GARDEREX_Library.Protocol.RxMessage e)
        {
            // The cast throws InvalidCastException if the layer ever passes a message that is not
            // an RxMessage_RC_Decade.
            ExecuteRxedMessages((GardeRex_Devices.RC_Decade.Protocol_RC_Decade.RxMessage_RC_Decade)e);
        }

        /// <summary>
        /// Must run before any method that uses ucDeviceTCP; the cast throws if ucDevice is not a
        /// ucDevice_RC_Decade.
        /// </summary>
        public void DeviceInitialize()
        {
            // multi-view
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            ucDeviceTCP = (ucDevice_RC_Decade)ucDevice;
        }

        /// <summary>
        /// Moved from ucDevice_RC_Decade constructor since Device object should not contain richUserControl objects
        /// </summary>
        public void InitializeCharts()
        {
            // Enum.GetNames orders names by value, so removing the last entry drops the
            // highest-valued member from the list offered for charting.
            ObservableCollection<string> ReadBackItemList = new ObservableCollection<string>(Enum.GetNames(typeof(GardeRex_Devices.RC_Decade.Protocol_RC_Decade.eReadbackValueIdx)));
            ReadBackItemList.RemoveAt(ReadBackItemList.Count() - 1);

            // Without a chart manager nothing is set up, and the Add button handler is never
            // attached.
            if (DeviceChartManager != null)
            {
                DeviceChartManager.InitializeExistingChart("chartControlPSU1", ucDeviceTCP.chartControlPSU1, ReadBackItemList, new EventHandler(ChartControlPSU1_AddClicked), Device_RC_Decade_ChartDataPSU1);
            }
        }

        public List<string> ReturnReadBackValuesNames()
        {
            // Unlike InitializeCharts, this returns every enum name, including the last one.
            return Enum.GetNames(typeof(GardeRex_Devices.RC_Decade.Protocol_RC_Decade.eReadbackValueIdx)).ToList<string>();
        }

        public void addTestPoint()
        {
            // The empty property name raises a change notification that, by the
            // INotifyPropertyChanged convention, tells bindings that all properties may have
            // changed.
            CreateChartDummyData();
            OnPropertyChanged("");
        }

        #region Chart methods
        private void ChartControlPSU1_AddClicked(object sender, EventArgs e)
        {
            // Assumes the event sender is the chart control itself; any other sender throws on the
            // cast.
            DeviceChartManager.AddValueProcess((WelviNix.ChartUserControl)sender, device_RC_Decade_ChartDataPSU1, this, false);
        }

        public void TestMethod()
        {

        }

        public void btnSeparate()
        {
            // The "as" cast yields null when the chart's parent is not a Grid, and null is then
            // what gets passed on.
            DeviceChartManager.SeparateChartToOwnWindow(ucDeviceTCP.chartControlPSU1.Parent as Grid, ucDeviceTCP.chartControlPSU1);
        }

        /// <summary>
        /// Function to create a dummy chart value just for faster running specific RC_Decade already existing UI chart setup
        /// </summary>
        public void CreateChartDummyData()
        {
            Random rndRand = new Random();

                // Random.Next excludes its upper bound, so the test value lies between 5 and 104.
                ReadBackValues[0].Value = (double)rndRand.Next(5, 105);
        }
        #endregion

        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);
            // Records the tab so it can be restored later; the control does the actual switch.
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// The device's own port settings are handed to the library-wide connection, so the
        /// device's own connection is closed first, before the shared one opens the same port name.
        /// </summary>
        public void SendRelaysSetClickEVT()
        {
            if (COMport.Connected)
            {
                COMport.disconnect();
            }

            GARDEREX_Library.COM.PortName = COMport.PortName;
            GARDEREX_Library.COM.BaudRate = COMport.BaudRate;

            if (!GARDEREX_Library.COM.Connected)
            {
                // The manual-connection flag is set only when connect succeeds; on failure the
                // next steps may still run but nothing is sent unless serial communication is
                // enabled.
                if (GARDEREX_Library.COM.connect())
                    COMport.SetFlagConnectedManually(true);
            }

            if (!GARDEREX_Library.SerialCom.bSerialComEnabled)
            {
                GARDEREX_Library.SerialCom.EnableSerialCom(true);
            }

            // If enabling failed, no frame is sent and the call returns silently.
            if (GARDEREX_Library.SerialCom.bSerialComEnabled)
            {
                if (OtherCalc(DevReadBackData.ValueInOhm))
                {
                    // The two masks OtherCalc just stored in DevReadBackData go into the set/reset
                    // frame, with the final true passed through to the frame builder.
                    GARDEREX_Library.Protocol.TxMessage SerialComMessageToSend = SerialComMessages_RC_Decade.RS485_F165_RelaySetReset((byte)0x20, (byte)0x00, DevReadBackData.Vysledok, DevReadBackData.Vysledok2, true);
                    SerialCom.SendMessage(SerialComMessageToSend.baTxMessage, SerialComMessageToSend.bWaitReply);
                }

            }
        }
        /// <summary>
        /// Greedy split of an ohm value into 8-4-2-1 steps per decade, from 8,000,000 down to 1.
        /// Both masks start at all ones, and each step taken clears its own bit (active-low). Each
        /// "cislo / w &gt; 0" test means cislo &gt;= w, and a step is subtracted at most once, so
        /// UInt64 never underflows. For example, 1234 clears Res2 0x2000 (from the &gt;= 800 test),
        /// then Res1 bits 1000=0x2000, 200=0x0004, 20=0x0800, 10=0x0400 and 4=0x0100, giving Res1
        /// 0xD2FB and Res2 0xDFFF.
        /// </summary>
        public bool OtherCalc(UInt64 cislo)
        {
            Int64 Res1 = 0;
            Int64 Res2 = 0;
            Res1 = 65535;
            Res2 = 65535;


            // This bit is cleared for any value of at least 800, independent of the decade steps
            // below.
            if (cislo >= 800)
                Res2 = Res2 & ~(Int64)0x2000;

            // The steps from 8,000,000 down to 8000 use Res2 bits 12 down to 0 in order.
            if (cislo / 8000000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x1000;
                cislo = cislo - 8000000;
            }

            if (cislo / 4000000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0800;
                cislo = cislo - 4000000;
            }

            if (cislo / 2000000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0400;
                cislo = cislo - 2000000;
            }

            if (cislo / 1000000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0200;
                cislo = cislo - 1000000;
            }

            if (cislo / 800000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0100;
                cislo = cislo - 800000;
            }

            if (cislo / 400000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0080;
                cislo = cislo - 400000;
            }

            if (cislo / 200000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0040;
                cislo = cislo - 200000;
            }

            if (cislo / 100000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0020;
                cislo = cislo - 100000;
            }

            if (cislo / 80000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0010;
                cislo = cislo - 80000;
            }

            if (cislo / 40000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0008;
                cislo = cislo - 40000;
            }

            if (cislo / 20000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0004;
                cislo = cislo - 20000;
            }

            if (cislo / 10000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0002;
                cislo = cislo - 10000;
            }

            if (cislo / 8000 > 0)
            {
                Res2 = Res2 & ~(Int64)0x0001;
                cislo = cislo - 8000;
            }

            // From the 4000 step down, the bits go into Res1; 4000 to 800 use its top four bits,
            // 0x8000 to 0x1000.
            if (cislo / 4000 > 0)
            {
                Res1 = Res1 & ~(Int64)0x8000;
                cislo = cislo - 4000;
            }

            if (cislo / 2000 > 0)
            {
                Res1 = Res1 & ~(Int64)0x4000;
                cislo = cislo - 2000;
            }

            if (cislo / 1000 > 0)
            {
                Res1 = Res1 & ~(Int64)0x2000;
                cislo = cislo - 1000;
            }

            if (cislo / 800 > 0)
            {
                Res1 = Res1 & ~(Int64)0x1000;
                cislo = cislo - 800;
            }

            // Below 800 the Res1 bit positions are not in weight order (400=0x0002, 80=0x0020,
            // 40=0x0010, 20=0x0800, 1=0x0040); the wiring is fixed by these constants.
            if (cislo / 400 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0002;
                cislo = cislo - 400;
            }

            if (cislo / 200 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0004;
                cislo = cislo - 200;
            }

            if (cislo / 100 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0008;
                cislo = cislo - 100;
            }

            if (cislo / 80 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0020;
                cislo = cislo - 80;
            }

            if (cislo / 40 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0010;
                cislo = cislo - 40;
            }

            if (cislo / 20 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0800;
                cislo = cislo - 20;
            }

            if (cislo / 10 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0400;
                cislo = cislo - 10;
            }

            if (cislo / 8 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0200;
                cislo = cislo - 8;
            }

            if (cislo / 4 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0100;
                cislo = cislo - 4;
            }

            if (cislo / 2 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0080;
                cislo = cislo - 2;
            }

            // The largest value fully represented is 15 x 1,111,111 = 16,666,665; any larger input
            // selects every step, and whatever is left over is dropped.
            if (cislo / 1 > 0)
            {
                Res1 = Res1 & ~(Int64)0x0040;
                cislo = cislo - 1;
            }

            // Only bits within 0xFFFF are ever cleared, so the ushort cast keeps the whole mask.
            DevReadBackData.Vysledok = (ushort)Res1;
            DevReadBackData.Vysledok2 = (ushort)Res2;

            // Returns true on every path, so the check in SendRelaysSetClickEVT always lets the
            // send go ahead.
            return true;
        }

        /// <summary>
        /// Set Rc Decade Address for GUI
        /// </summary>
        /// <param name="bAddress"></param>
        public void SetAddressForGUI(byte bAddress) { bDevAddr = bAddress; }

        public string GetDeviceInfo()
        {
            return "RC Cascade  " + Environment.NewLine +
                   "  max X Ohm "+ Environment.NewLine +
                   "   " + Environment.NewLine +
                   "   ";
        }

        /// <summary>
        /// Cycle thought Rx buffer and initiate appropriate actions
        /// </summary>
        public void ExecuteRxedMessages(GARDEREX_Library.Protocol.RxMessage message)
        {
            // Only byte 6 of the frame is inspected as a code; codes of 230 and above are ignored
            // entirely. The frame needs at least 11 bytes, because bytes 7 to 10 are read below.
            byte bRxedCode = 0;
            byte bRxedChannelCode = 0;
            UInt16 usData16 = 0;

            GARDEREX_Library.Protocol.RxMessage buf = message;
            if (buf.baRxMessageData[6] < 230)
            {
                bRxedCode = buf.baRxMessageData[6];
                // The loop indexes saChannels up to eReadbackValueIdx.Count, so that table must
                // have at least that many entries.
                for (int i = 0; i < (int)Protocol_RC_Decade.eReadbackValueIdx.Count; i++)
                {
                    if (bRxedCode == Protocol_RC_Decade.saChannels[i].bChannel_code)
                    {
                        bRxedChannelCode = Protocol_RC_Decade.saChannels[i].bChannel_id;
                        break;
                    }
                }
                // The channel id stays 0 both when no entry matches the code and when the matching
                // entry's id is 0, so either case leads to the resistance decode.
                if (bRxedChannelCode == 0)
                {
                    // Swaps each byte pair, so BitArray bits 0-7 come from byte 8, bits 8-15 from
                    // byte 7, bits 16-23 from byte 10 and bits 24-31 from byte 9.
                    byte[] po = new byte[4] { buf.baRxMessageData[8], buf.baRxMessageData[7], buf.baRxMessageData[10], buf.baRxMessageData[9] };
                    // The decoded ohms go into readback slot 0, the same array ReadBackValues
                    // points to, and are then copied as Int32 into the UI-bound DataFromDevice.
                    SerialCOM.DevReadBackData.saReadBackValues[0].Value = GeOhmsValue(po, true);
                    DevReadBackData.DataFromDevice = Convert.ToInt32(SerialCOM.DevReadBackData.saReadBackValues[0].Value);
                                        

                    // The value is stored whether or not it is charted; it is charted only when
                    // the eResistance entry has been assigned to a chart.
                    if (DeviceChartManager.IsValueAssignedInChart(Protocol_RC_Decade.eReadbackValueIdx.eResistance.ToString()))
                    {
                        DeviceChartManager.AddValue_ToChart_Auto(Protocol_RC_Decade.eReadbackValueIdx.eResistance.ToString(), (double)SerialCOM.DevReadBackData.saReadBackValues[0].Value);
                        // Adds the value a second time, directly to the PSU1 data, with a constant
                        // key of 50.
                        DeviceChartManager.AddValue_ToChart(device_RC_Decade_ChartDataPSU1, new KeyValuePair<double, double>(50, (double)SerialCOM.DevReadBackData.saReadBackValues[0].Value), Protocol_RC_Decade.eReadbackValueIdx.eResistance.ToString());
                    }

                    if (bEnableLogToFile)
                    {
                        LogToFile.saFileLogValues[2].sVal = usData16.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Skips bits 0 to 2 and bit 14, then groups the remaining bits four at a time into
        /// decades, weighting them 1, 2, 4 and 8 times 10^decade; a cleared bit adds its weight.
        /// Bits 3-6 form the ones decade, 7-10 the tens, 11, 12, 13 and 15 the hundreds, and so on,
        /// so 4 bytes cover 7 decades.
        /// </summary>
        public Int64 GeOhmsValue(byte[] dataBytes)
        {
            BitArray b = new BitArray(dataBytes);
            byte boccurance = 0;
            byte bindex = 0;
            Int64 iResult = 0;
            for (int i = 3; i < b.Count; i++)
            {
                if (i != 14 && i != 0 && i != 1 && i !=2) //Just not needed 
                {
                    if (boccurance == 4)
                    {
                        boccurance = 0;
                        bindex++;
                    }
                    if (b[i] == false)
                    {
                        // Math.Pow gives exact doubles for these small powers, so Convert.ToInt64
                        // involves no rounding.
                        iResult += Convert.ToInt64(Math.Pow(2, boccurance) * Math.Pow(10, bindex));
                    }
                    boccurance++;
                }
                
            }

            return iResult;
        }
        /// <summary>
        /// Maps each active-low bit of the 4-byte, pair-swapped frame to a fixed ohm weight and
        /// sums the weights of the cleared bits, so all ones decodes to 0. Bits 16-20 give 800k,
        /// 1M, 2M, 4M and 8M; bits 21-23 add nothing; bit 24 gives 8000, bits 25-28 give 10k to
        /// 80k, and bits 29-31 give 100k, 200k and 400k. With only bits 17 and 25 cleared, the
        /// result is 1,010,000.
        /// </summary>
        public Int64 GeOhmsValue(byte[] dataBytes, bool justAddTrue)
        {
            BitArray b = new BitArray(dataBytes);
            byte boccurance = 0;
            byte bindex = 0;
            Int64 iResult = 0;
            for (int i = 0; i < b.Count; i++)
            {
                // Covers bits 16 to 23 except bit 21, which skips the shared counter entirely.
                // Bits 22 and 23 advance boccurance but add nothing.
                if (i > 15 && i < 25 && (i != 21 && i!= 24))
                {
                    if (boccurance == 4)
                    {
                        boccurance = 0;
                        bindex++;
                    }

                    if (b[i] == false)
                    {
                        // Bit 16 is reached with boccurance 0 and bindex 0, so 2^3 x 10^5 gives
                        // 800,000.
                        if (i == 16)
                        {
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance + 3) * Math.Pow(10, bindex + 5));
                        }
                        else if (i == 17)
                        {
                            // Bits 17 to 19 have boccurance 1 to 3, so 2^(boccurance-1) x 10^6
                            // gives 1M, 2M and 4M.
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance -1) * Math.Pow(10, bindex + 6));
                        }
                        else if (i == 18)
                        {
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance - 1) * Math.Pow(10, bindex + 6));
                        }
                        else if (i == 19)
                        {
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance - 1) * Math.Pow(10, bindex + 6));
                        }
                        else if (i == 20)
                        {
                            // By bit 20 the counter has wrapped (bindex 1, boccurance 0), so 2^3 x
                            // 10^6 gives 8,000,000.
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance + 3) * Math.Pow(10, bindex + 5));
                        }
                        else if (i != 21 && i != 22 && i != 23)
                        {
                            iResult += Convert.ToInt64(Math.Pow(2, boccurance) * Math.Pow(10, bindex + 4));
                        }
                    }
                    boccurance++;
                }
                // Bit 24 carries on the counter left by bits 22-23 (boccurance 3, bindex 1), so it
                // weighs 2^3 x 10^3 = 8000. Each following wrap then starts a new decade: bits
                // 25-28 weigh 10k to 80k and bits 29-31 weigh 100k to 400k.
                if( i > 23 && i != 21)
                {
                    if (boccurance == 4)
                    {
                        boccurance = 0;
                        bindex++;
                    }
                    if (b[i] == false)
                    {
                        iResult += Convert.ToInt64(Math.Pow(2, boccurance) * Math.Pow(10, bindex + 2));
                    }
                    boccurance++;
                }
                // The low two bytes use a fixed table instead of the counter: bits 0-7 weigh 4, 8,
                // 10, 20, 800, 1000, 2000, 4000, and bits 8-15 weigh 4, 400, 200, 100, 40, 80, 1,
                // 2.
                if( i >= 0 && i < 16)
                {
                    if (b[i] == false)
                    {
                        if (i == 0)
                        {
                            iResult += 4;
                        }
                        if (i == 1)
                        {
                            iResult += 8;
                        }
                        if (i == 2)
                        {
                            iResult += 10;
                        }
                        if (i == 3)
                        {
                            iResult += 20;
                        }
                        if (i == 4)
                        {
                            iResult += 800;
                        }
                        if (i == 5)
                        {
                            iResult += 1000;
                        }
                        if (i == 6)
                        {
                            iResult += 2000;
                        }
                        if (i == 7)
                        {
                            iResult += 4000;
                        }
                        if (i == 8)
                        {
                            iResult += 4;
                        }
                        if (i == 9)
                        {
                            iResult += 400;
                        }
                        if (i == 10)
                        {
                            iResult += 200;
                        }
                        if (i == 11)
                        {
                            iResult += 100;
                        }
                        if (i == 12)
                        {
                            iResult += 40;
                        }
                        if (i == 13)
                        {
                            iResult += 80;
                        }
                        if (i == 14)
                        {
                            iResult += 1;
                        }
                        if (i == 15)
                        {
                            iResult += 2;
                        }
                    }
                }
            }
            return iResult;
        }

        /// <summary>
        /// Called when user control is closed (Multi-view - detach)
        /// </summary>
        public override void StopCommunication()
        {
            // Turns off the library-wide serial communication, not anything owned only by this
            // device.
            GARDEREX_Library.SerialCom.EnableSerialCom(false);
        }

        /// <summary>
        /// Called on application closing
        /// </summary>
        public override void Close()
        {
            // Serial communication is turned off first. The log file is closed only when logging
            // is enabled, and any exception from closing it is swallowed so shutdown goes on.
            GARDEREX_Library.SerialCom.EnableSerialCom(false);
            try
            {
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when user control is opened (Multi-view - dock)
        /// </summary>
        public override void EnableCommunication()
        {
            // Serial communication is enabled before the base class runs its own enable logic.
            GARDEREX_Library.SerialCom.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// A zero interval also stops endless reading; any other value leaves bReadEndless as it
        /// was. Either way, the property setter updates tmrRead.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }

        public GardeRex_Devices.RC_Decade.EepromFile_RC_Decade EepromFile = new GardeRex_Devices.RC_Decade.EepromFile_RC_Decade();

        /// <summary>
        /// Loads a semicolon-separated file into a fresh table. Any line containing '#' is a
        /// header: '#', backslashes and quotes are stripped, and each name becomes a column. Names
        /// containing "Resistance", or equal to "id" in any case, become UInt64 columns, and all
        /// others become String columns. Any exception, such as a data line before any header, a
        /// non-numeric value, more fields than columns or a repeated column name, returns false and
        /// may leave a partly filled table. For example, "#id;Resistance;Note" followed by
        /// "1;1000;a" gives a single row.
        /// </summary>
        public bool TableInitialize(string filePath)
        {
            try
            {
                CsvFile csvFileForSeq = new CsvFile();
                csvFileForSeq.sFilePath = filePath;
                csvFileForSeq.OpenFile(false);
                String line = string.Empty;
                DevReadBackData.MeasurementTable = new System.Data.DataTable("MeasurementSteps");
                string[] tablePropertiesRead = null;
                while ((line = csvFileForSeq.swCsvFileRead.ReadLine()) != null)
                {
                    // The split happens before the header check, so header lines are split twice,
                    // and only the second split is used for them.
                    string[] parts = line.Split(';');
                    if (line.Contains("#"))
                    {
                        line = line.Replace("#", string.Empty);
                        line = line.Replace("\\",string.Empty);
                        line = line.Replace("\"",string.Empty);
                        tablePropertiesRead = line.Split(';');
                        for (int i = 0; i < tablePropertiesRead.Count(); i++)
                        {
                            if(tablePropertiesRead[i].ToString().Contains("Resistance"))
                            {
                                DevReadBackData.MeasurementTable.Columns.Add(tablePropertiesRead[i], typeof(UInt64));
                            }
                            else if (tablePropertiesRead[i].ToString().ToLower() == "id")
                            {
                                DevReadBackData.MeasurementTable.Columns.Add(tablePropertiesRead[i], typeof(UInt64));
                            }
                            else
                            {
                                DevReadBackData.MeasurementTable.Columns.Add(tablePropertiesRead[i], typeof(String));
                            }

                        }
                    }
                    else
                    {
                        DataRow row = DevReadBackData.MeasurementTable.NewRow();
                        // A line with fewer fields than columns leaves the remaining cells as
                        // DBNull.
                        for (int i = 0; i < parts.Count(); i++)
                        {
                            if (tablePropertiesRead[i].ToString().Contains("Resistance"))
                            {
                                row[i] = Convert.ToUInt64(parts[i]);
                            }
                            else if (tablePropertiesRead[i].ToString().ToLower() == "id")
                            {
                                row[i] = Convert.ToUInt64(parts[i]);
                            }
                            else
                            {
                                row[i] = Convert.ToString(parts[i]);
                            }

                        }
                        DevReadBackData.MeasurementTable.Rows.Add(row);
                    }
                }
                // A file with only a header, or an empty file, returns false and leaves
                // TableDefaultView and SelectedIndex unchanged.
                if (DevReadBackData.MeasurementTable.Rows.Count > 0)
                {
                    DevReadBackData.TableDefaultView = DevReadBackData.MeasurementTable.DefaultView;
                    DevReadBackData.SelectedIndex = 0;
                    ucDeviceTCP.SequenceTable.Focus();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the selection one row forward or back, wrapping at both ends, and sends that row's
        /// resistance. With 3 rows, going forward from index 2 gives 0, and going back from 0 gives
        /// 2. An empty table throws on the row access, and nothing here catches it.
        /// </summary>
        public void SelectAndSend(bool gonext)
        {
            if(gonext)
            {
                if(DevReadBackData.SelectedIndex < DevReadBackData.MeasurementTable.Rows.Count-1)
                {
                    DevReadBackData.SelectedIndex++;
                }
                else
                {
                    DevReadBackData.SelectedIndex = 0;
                }
            }
            else
            {
                if (DevReadBackData.SelectedIndex > 0)
                {
                    DevReadBackData.SelectedIndex--;
                }
                else
                {
                    DevReadBackData.SelectedIndex = DevReadBackData.MeasurementTable.Rows.Count - 1;
                }
            }
            // Unboxing requires column 1 to be one of the UInt64 columns (a "Resistance" or "id"
            // column); a String column throws InvalidCastException.
            UInt64 valInOhm = (UInt64)DevReadBackData.MeasurementTable.Rows[DevReadBackData.SelectedIndex].ItemArray[1];
            DevReadBackData.ValueInOhm = valInOhm;
            SendRelaysSetClickEVT();
        }

        public void SequencerCycle()
        {
            // The setting is multiplied by 1000 before use as a millisecond timeout, so a value of
            // 2 waits 2000 ms. The row selected at start is skipped, because the loop advances
            // before the first send.
            SequencerWaitHandle.WaitOne(DevReadBackData.TimeInMiliseconds_Sequencer*1000);
            // The loop ends when AutoNext is cleared or when another thread has replaced
            // threadForSequence. The check only runs after the current wait, so stopping can lag
            // by up to one full interval.
            while (DevReadBackData.AutoNext == true && Thread.CurrentThread == threadForSequence)
            {
                if(DevReadBackData.SelectedIndex < DevReadBackData.MeasurementTable.Rows.Count-1)
                {
                    DevReadBackData.SelectedIndex++;
                }
                else
                {
                    DevReadBackData.SelectedIndex = 0;
                }
                {
                    UInt64 valInOhm = (UInt64)DevReadBackData.MeasurementTable.Rows[DevReadBackData.SelectedIndex].ItemArray[1];
                    DevReadBackData.ValueInOhm = valInOhm;
                    // Runs the whole connect-and-send path on the sequencer thread, with its port
                    // handling and frame send, once for each step.
                    SendRelaysSetClickEVT();
                    SequencerWaitHandle.WaitOne(DevReadBackData.TimeInMiliseconds_Sequencer*1000);
                }
            }
        }

        public void Debug_StartSequencer()
        {
            // Toggles the sequencer. Starting sets the button text and creates a new thread, which
            // is a foreground thread by default; stopping only clears AutoNext and lets the
            // running loop finish its current wait.
            if (DevReadBackData.AutoNext == false)
            {
                DevReadBackData.AutoNext_Text = "Stop";
                DevReadBackData.AutoNext = true;
                threadForSequence = new Thread(() =>
                {
                    SequencerCycle();

                });
                threadForSequence.Start();
            }
            else
            {
                DevReadBackData.AutoNext_Text = "Start";
                DevReadBackData.AutoNext = false;
            }
        }

        public enum eRxMsgEvents : int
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
        /// Event record with a device address, an event id taken from eRxMsgEvents, and a data
        /// payload.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
    }

    #region Notify
    /// <summary>
    /// Raises PropertyChanged only when the whole collection is replaced; additions and removals
    /// are reported by the ObservableCollection itself.
    /// </summary>
    public class Eeprom : INotifyPropertyChanged
    {
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }

        }
    }

    /// <summary>
    /// Plain string properties without change notification, so edits made after binding are not
    /// pushed to the view.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }

    /// <summary>
    /// Plain data holder without change notification; a change to bSelected made in code does not
    /// refresh a bound view.
    /// </summary>
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public UInt16 uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }

    #endregion
}
