/*
 * Runs one pulse-load unit over a serial protocol. Requests leave through static
 * SerialCom_PULSE_LOAD calls. Received events are handed to AddRxedEvent, which stores them in a
 * fixed ring. A 10 ms dispatcher timer drains that ring in ExecuteRxedMessages, which decodes each
 * reply by channel into saMonitorReadBackValues, DevReadBackData and the log columns. A read timer
 * repeats ReadAllData while bReadEndless holds, a search timer polls bus addresses for firmware
 * replies, and a worker thread walks DevReadBackData.Sequences, sending each step's frequency,
 * duty and output mask once its delay has passed. Standby, inhibit and OVP each flip a flag,
 * rebuild the 16-bit control word from all the flags, write it, and then request it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Inherits bDevAddr, sDevName, ucDevice, saMonitorReadBackValues, bMultiViewSupported and
    /// bLastSelectedTab from Device_Template. Both constructors set bDevAddr before
    /// DeviceInitialize runs, because DeviceInitialize adds that address to the connected-device
    /// list.
    /// </summary>
    public class Device_PULSE_LOAD : Device_Template
    {
        /// <summary>
        /// One plotted trace of (time in seconds, value) points, whose values come from
        /// saMonitorReadBackValues[iSeriesSourceValIdx]. Because this is a struct, code changes
        /// saChartSeries[n].field in place through the array element; copying an element to a local
        /// and changing the local would leave the array untouched.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public short iSeriesSourceValIdx;
            /// <summary>
            /// A running x-axis time despite the ui prefix. UpdateChart adds ulReadInterval/1000 to
            /// it on each call, and SetChartSeriesSource resets it to 0.
            /// </summary>
            public double uiChartTimeBase;
            /// <summary>
            /// Point cap set by SetSeriesLength; it stays 0 until that method runs with a non-zero
            /// read interval.
            /// </summary>
            public ushort uiSeriesLength;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                this.series = _series;
                this.bSeriesEnabled = _bSeriesEnabled;
                this.iSeriesSourceValIdx = _iSeriesSourceValIdx;
                this.uiChartTimeBase = _uiChartTimeBase;
                this.uiMaxValue = 0;
                this.uiSeriesLength = 0;
            }
        }

        /// <summary>
        /// Three traces. This array is indexed 0 to 2, but SetChartSeriesSource and SetSeriesLength
        /// take a chart number from 1 to 3 and subtract 1.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[] { new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                                 new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) };

        /// <summary>
        /// Bound state shared with the view: the step list, the values last sent, the decoded
        /// readback strings, the status words and the connected-device list.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// Counts ticks for SequenceTimer_Tick only. The thread path measures time with a Stopwatch
        /// instead.
        /// </summary>
        private int sequenceTicksCount = 0;
        /// <summary>
        /// Index of the next step to send. SequenceGo does not reset it, so a new run resumes at
        /// the step after the last one sent rather than at step 0.
        /// </summary>
        private int positionInSequenceList = 0;
        /// <summary>
        /// Set by SequenceGo and cleared by SequenceStop; the PerforomSequence thread loops for as
        /// long as it stays true.
        /// </summary>
        private bool sequenceStarted = false;
        private bool GlobalSetPulseLoadOutp = false;

        public LogFile_PULSE_LOAD LogToFile = new LogFile_PULSE_LOAD();
        public EepromFile_PULSE_LOAD EepromFile = new EepromFile_PULSE_LOAD();
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        private bool _bCustomerOnly;

        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        private ucDevice_PULSE_LOAD ucDeviceTCP;

        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;

        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        public Bootloader_PULSE_LOAD Bootloader;
        public Bootloader_PULSE_LOAD_Broadcast BootloaderBroadcast;

        public Protocol_PULSE_LOAD.RxMessage[] saTxMessageBuf = new Protocol_PULSE_LOAD.RxMessage[DEV_TX_BUF_SIZE];

        private bool _bReadEndless;

        private bool _bLockThread = true;

        private bool _bRxMsgExecuteThreadEnable;
        private UInt32 _ulReadInterval;
        private bool _bStandByEn;
        private bool _bInhibitEn;
        private bool _b2PhaseEn;
        private bool _b2PhaseEnRequest;
        private bool _bClearErrorsAllConnectedPS;
        private bool _bOVPEn;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call sends false.
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;

        public bool _bEnableLogToFile;

        /// <summary>
        /// DispatcherTimer ticks run on the thread that owns the timer's dispatcher. tmrRead drives
        /// ReadAllData, tmrExecuteRxedData drains the receive ring, and tmrSearch probes bus
        /// addresses.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrRead = new System.Windows.Threading.DispatcherTimer();
        public System.Windows.Threading.DispatcherTimer tmrExecuteRxedData = new System.Windows.Threading.DispatcherTimer();
        private bool _bBroadCastEnabled;
        private bool _bSearchEnabled;
        public System.Windows.Threading.DispatcherTimer tmrSearch = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer sequenceSender = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Next bus address that tmrSearch_Tick probes. Past 127 it serves as a count of idle ticks
        /// instead.
        /// </summary>
        byte bAddressToSearch = 0;
        byte bAddressToSearchWithReplyReceived = 0;

        /// <summary>
        /// Tail is where ExecuteRxedMessages reads and Head is where AddRxedEvent writes. Equal
        /// values mean the ring is empty, and both indices wrap to 0 at DEV_RX_BUF_SIZE.
        /// </summary>
        public Byte bDeviceRxMsgEventsBufTail = 0;
        public Byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// One received message. ExecuteRxedMessages reads the channel code from baData[6] and the
        /// payload from index 8 onward, so baData needs at least 7 bytes, plus more for the
        /// channels that read further in.
        /// </summary>
        public struct sRxMsgEvent
        {
            public Byte bDevAddress;
            public Byte bEventID;
            public byte[] baData;
        }

        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal = 1,
            eEvtSendStatusWord = 2,
            eEvtBldWrite = 3,
            eEvtBldReply = 4,
            eEvtSendEepromData = 5,
            eEvtSendCalibrationData = 6,
            eEvtRxMsgEventCount,
        }

        public System.Threading.Thread RxMsgExecuteThread;

        public bool bEnable2ndCOM = false;

        public bool bCalibrationModeEnabled = false;

        /// <summary>
        /// Positions in saMonitorReadBackValues, matching the order in which DeviceInitialize
        /// builds that array. The log column for value n is n + 1.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVout = 0,
            tempOne = 1,
            tempTwo = 2,
            Freq = 3,
            Duty = 4,
            Output = 5,
        }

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
        /// Setting this retimes tmrRead straight away. ReadDeviceData only starts endless reading
        /// when the value is above 0, and SetSeriesLength only recomputes a length when it is
        /// non-zero.
        /// </summary>
        public UInt32 ulReadInterval
        {
            get
            {
                return _ulReadInterval;
            }
            set
            {
                _ulReadInterval = value;
                tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval);
            }
        }

        /// <summary>
        /// Clearing the flag also stops a running sequence, and any exception from SequenceStop is
        /// ignored. tmrExecuteRxedData_Tick sees the cleared flag on its next tick and stops the
        /// drain timer.
        /// </summary>
        public bool bRxMsgExecuteThreadEnable
        {
            get
            {
                return _bRxMsgExecuteThreadEnable;
            }
            set
            {
                _bRxMsgExecuteThreadEnable = value;
                if (value == false)
                {
                    try
                    {
                        SequenceStop();
                    }
                    catch { }
                }
            }
        }

        public bool bLockThread
        {
            get
            {
                return _bLockThread;
            }
            set
            {
                _bLockThread = value;
            }
        }

        public bool bStandByEn
        {
            get
            {
                return _bStandByEn;
            }
            set { _bStandByEn = value; }
        }

        public bool bInhibitEn
        {
            get
            {
                return _bInhibitEn;
            }
            set { _bInhibitEn = value; }
        }

        public bool b2PhaseEn
        {
            get
            {
                return _b2PhaseEn;
            }
            set { _b2PhaseEn = value; }
        }

        public bool b2PhaseEnRequest
        {
            get
            {
                return _b2PhaseEnRequest;
            }
            set { _b2PhaseEnRequest = value; }
        }

        public bool bOVPEn
        {
            get
            {
                return _bOVPEn;
            }
            set { _bOVPEn = value; }
        }

        public bool bOutputEnAllConnectedPS
        {
            get
            {
                return _bOutputEnAllConnectedPS;
            }
            set { _bOutputEnAllConnectedPS = value; }
        }

        public bool bClearErrorsAllConnectedPS
        {
            get
            {
                return _bClearErrorsAllConnectedPS;
            }
            set { _bClearErrorsAllConnectedPS = value; }
        }

        public bool bEnableLogToFile
        {
            get
            {
                return _bEnableLogToFile;
            }
            set { _bEnableLogToFile = value; }
        }

        public bool bCustomerOnly
        {
            get
            {
                return _bCustomerOnly;
            }
            set { _bCustomerOnly = value; }
        }

        public bool bBroadCastEnabled
        {
            get
            {
                return _bBroadCastEnabled;
            }
            set { _bBroadCastEnabled = value; }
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

        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public string[] sChartReadValues = { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };

        public string[] Intervals
        {
            get
            {
                return sReadIntervals;
            }
        }

        public string[] GetChartReadValues
        {
            get
            {
                return sChartReadValues;
            }
        }

        /// <summary>
        /// Packs OutputSet[0..15] into a 16-bit mask in which bit i is output i, then sends the
        /// step's frequency, its duty cast to byte, and the mask. For example, outputs 0, 2 and 15
        /// on give 1 + 4 + 32768 = 32773 (0x8005). A null or empty list sends nothing. Every step
        /// needs at least 16 outputs, and position must be a valid index.
        /// </summary>
        public void SequenceCycleDo(Int32 position)
        {
            bool[] states = new bool[16];
            if (DevReadBackData.Sequences != null)
            {
                if (DevReadBackData.Sequences.Count != 0)
                {
                    UInt16 outputs = 0;
                    for (int i = 0; i < states.Count(); i++)
                    {
                        // Adding is the same as OR here, because each i sets a different bit.
                        outputs += (UInt16)(Convert.ToUInt16(DevReadBackData.Sequences[position].OutputSet[i].OutputVal) << i);
                    }
                    SerialCom_PULSE_LOAD.TxMsg_WriteSuControlData(bDevAddr, DevReadBackData.Sequences[position].Freq, (byte)DevReadBackData.Sequences[position].Duty, outputs);
                }
            }
        }

        /// <summary>
        /// Writes every step as one ';'-separated row under a header: duty, frequency, outputs 0 to
        /// 9, output 15 under "GLOBAL ON", then LifeTimeInMils as the last field. If the file
        /// already exists, the method returns without writing and without reporting anything.
        /// </summary>
        public void ExportSequenceToCSV(string address)
        {
            if (DevReadBackData.Sequences != null)
            {
                if (DevReadBackData.Sequences.Count() != 0)
                {
                    if (!File.Exists(address))
                    {
                        using (StreamWriter sexc = File.CreateText(address))
                        {
                            sexc.WriteLine("Duty ;Frequency ;O1 ; O2 ;O3 ;O4 ;O5 ;O6 ;O7 ;O8 ;O9 ;O10;GLOBAL ON ;Delay ");
                            foreach (var item in DevReadBackData.Sequences)
                            {
                                sexc.Write(item.Duty.ToString() + ";" + item.Freq.ToString() + ";");
                                for (int i = 0; i < 10; i++)
                                {
                                    sexc.Write(item.OutputSet[i].OutputVal.ToString() + ";");
                                }
                                // Outputs 10 to 14 are not written. After a round trip through
                                // ImportSequenceFromCSV they come back false.
                                sexc.Write(item.OutputSet[15].OutputVal.ToString() + ";");
                                sexc.Write(item.LifeTimeInMils);
                                sexc.Write(Environment.NewLine);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the layout that ExportSequenceToCSV writes: field 0 is duty, 1 is frequency, 2 to
        /// 11 are outputs 0 to 9, 12 is output 15, and 13 is the delay. For example,
        /// "50;1000;True;False;False;False;False;False;False;False;False;False;True;200" gives duty
        /// 50, frequency 1000, outputs 0 and 15 on, and a delay of 200. The method returns null if
        /// the file is missing or any row fails to parse (too few fields, or a duty above 255). A
        /// file holding only the header gives an empty list.
        /// </summary>
        public List<Sequence> ImportSequenceFromCSV(string address)
        {
            List<Sequence> _sequences = new List<Sequence>();
            if (File.Exists(address))
            {
                using (StreamReader reader = new StreamReader(address))
                {
                    string nextline = string.Empty;
                    try
                    {
                        while ((nextline = reader.ReadLine()) != null)
                        {
                            // Skips blank lines and a literal "EOF" line. The next check skips any
                            // line containing "Duty", which is how the header row is dropped.
                            if ((nextline != "EOF") && (nextline != null) && (nextline != string.Empty))
                            {
                                if (!nextline.Contains("Duty"))
                                {
                                    string[] load = nextline.Split(';');
                                    byte _duty = Convert.ToByte(load[0]);
                                    uint _freq = Convert.ToUInt32(load[1]);
                                    uint _lifeInMib = Convert.ToUInt32(load[13]);
                                    List<Output> _outputs = new List<Output>();
                                    // All 16 slots are created first as off, so outputs 10 to 14,
                                    // which the file does not carry, exist and read false.
                                    for (int i = 0; i < 16; i++) { _outputs.Add(new Output(false)); }
                                    for (int i = 2; i < 12; i++)
                                    {
                                        // The match ignores case; any text other than "true"
                                        // counts as off.
                                        if (load[i].ToLower() == "true")
                                        {
                                            _outputs[i - 2] = new Output(true);
                                        }
                                        else { _outputs[i - 2] = new Output(false); }
                                    }
                                    if (load[12].ToLower() == "true") { _outputs[15] = new Output(true); } else { _outputs[15] = new Output(false); }
                                    Sequence sq = new Sequence(_duty, _outputs.ToList(), _freq, _lifeInMib);
                                    _sequences.Add(sq);
                                }
                            }
                        }
                        return _sequences;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Has no effect while a run is active. Otherwise it swaps the start and stop button states
        /// and starts a new thread running PerforomSequence, so the sends happen off the calling
        /// thread.
        /// </summary>
        public void SequenceGo()
        {
            if (sequenceStarted == false)
            {
                sequenceStarted = true;
                DevReadBackData.btnStartSeqnenceEnabled = false;
                DevReadBackData.btnStopSequenceEnabled = true;
                Thread performer = new Thread(new ThreadStart(PerforomSequence));
                performer.Priority = ThreadPriority.Normal;
                performer.Start();
            }
        }

        /// <summary>
        /// Only clears the flag and restores the buttons. The worker leaves its loop the next time
        /// it checks the flag, so a step that is already being sent completes.
        /// </summary>
        public void SequenceStop()
        {
            if (sequenceStarted == true)
            {
                sequenceStarted = false;
                DevReadBackData.btnStartSeqnenceEnabled = true;
                DevReadBackData.btnStopSequenceEnabled = false;
            }
        }

        private void SequenceTimer_Tick(object sender, EventArgs e)
        {
            if (DevReadBackData.Sequences[positionInSequenceList].LifeTimeInMils <= sequenceTicksCount)
            {
                SequenceCycleDo(positionInSequenceList);
                if ((positionInSequenceList - 1) == DevReadBackData.Sequences.Count())
                {
                    positionInSequenceList = 0;
                }
                else
                {
                    positionInSequenceList++;
                }
                sequenceTicksCount = 0;
            }
            else { sequenceTicksCount++; }
        }

        /// <summary>
        /// Each step waits its own LifeTimeInMils, timed from the previous send because the
        /// Stopwatch restarts after every send, and the index wraps to 0 after the last step. With
        /// delays of 100 and 300, step 0 goes out at about 100 ms, step 1 at about 400 ms, and step
        /// 0 again at about 500 ms.
        /// </summary>
        private void PerforomSequence()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            while (sequenceStarted == true)
            {
                if (DevReadBackData.Sequences[positionInSequenceList].LifeTimeInMils <= stopWatch.ElapsedMilliseconds)
                {
                    SequenceCycleDo(positionInSequenceList);
                    if ((positionInSequenceList + 1) == DevReadBackData.Sequences.Count())
                    {
                        positionInSequenceList = 0;
                    }
                    else
                    {
                        positionInSequenceList++;
                    }
                    stopWatch.Restart();
                }
            }
        }

        public void CreateOutputValue(bool[] outputs)
        {
        }

        /// <summary>
        /// Builds a step from the current SentDuty, SentFreq and SentDelay plus one Output per
        /// flag, and appends it only when Sequences exists. SequenceCycleDo and ExportSequenceToCSV
        /// both index output 15, so callers pass 16 flags.
        /// </summary>
        public void addToSequence(bool[] outputs)
        {
            UInt16 outputsInheader = 0;
            List<Output> outputsOfSequence = new List<Output>();
            for (int i = 0; i < outputs.Length; i++)
            {
                outputsInheader += (UInt16)(Convert.ToUInt16(outputs[i]) << i);
                outputsOfSequence.Add(new Output(outputs[i]));
            }
            Sequence sequence = new Sequence(DevReadBackData.SentDuty, outputsOfSequence, DevReadBackData.SentFreq, DevReadBackData.SentDelay);
            bool sssw = sequence.OutputSet[0].OutputVal;
            if (DevReadBackData.Sequences != null)
            {
                DevReadBackData.Sequences.Add(sequence);
            }
        }

        /// <summary>
        /// A null view is replaced by a default one. The typed reference kept in ucDeviceTCP is
        /// what SelectTab, GetSelectedTab, DoEvents and StopCommunication call through.
        /// </summary>
        public Device_PULSE_LOAD(ucDevice_PULSE_LOAD ucDev, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            DeviceInitialize();
            this.ucDevice = ucDev ?? new ucDevice_PULSE_LOAD();
            this.ucDeviceTCP = (ucDevice_PULSE_LOAD)this.ucDevice;
        }

        /// <summary>
        /// Passes this instance to the view it creates, so the view and the device refer to each
        /// other.
        /// </summary>
        public Device_PULSE_LOAD(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            this.bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            DeviceInitialize();
            this.ucDevice = new ucDevice_PULSE_LOAD(this, sDeviceName, bDevId, bDeviceAddress);
            this.ucDeviceTCP = (ucDevice_PULSE_LOAD)this.ucDevice;
        }

        /// <summary>
        /// Call once per instance; each call adds the tick handlers again, so a second call would
        /// make every tick run them twice. tmrRead and tmrSearch are started and then disabled,
        /// which leaves them stopped, while the drain timer keeps running every 10 ms.
        /// </summary>
        public void DeviceInitialize()
        {
            this.bMultiViewSupported = true;

            this.bRxMsgExecuteThreadEnable = true;

            this.saMonitorReadBackValues = new MonitorReadBackValue[] { new MonitorReadBackValue("Vout", 0, 0, false),
                                                                        new MonitorReadBackValue("tempOne", 0, 0, false),
                                                                        new MonitorReadBackValue("tempTwo", 0, 0, false),
                                                                        new MonitorReadBackValue("Freq", 0, 0, false),
                                                                        new MonitorReadBackValue("Duty", 0, 0, false),
                                                                        new MonitorReadBackValue("OutputInNumber", 0, 0, false), };

            this.tmrRead.Tick += new System.EventHandler(tmrRead_Tick);
            this.tmrRead.Interval = new System.TimeSpan(0, 0, 0, 1);
            this.tmrRead.Start();
            this.tmrRead.IsEnabled = false;

            this.tmrExecuteRxedData.Tick += new System.EventHandler(tmrExecuteRxedData_Tick);
            this.tmrExecuteRxedData.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            this.tmrExecuteRxedData.Start();
            this.tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timers' dispatcher, which is the
            // thread that created them, not a separate receive thread.
            this.tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            this.tmrSearch.Tick += new System.EventHandler(tmrSearch_Tick);
            this.tmrSearch.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            this.tmrSearch.Start();
            this.tmrSearch.IsEnabled = false;

            // Replaces the 1 s interval set above with the same value, and goes through the
            // property so _ulReadInterval matches tmrRead.
            ulReadInterval = 1000;

            this.saChartSeries[0].uiChartTimeBase = 0;
            this.saChartSeries[1].uiChartTimeBase = 0;
            this.saChartSeries[2].uiChartTimeBase = 0;
            // Each trace starts with a (-1, -1) placeholder point. SetChartSeriesSource clears it
            // when a source is chosen.
            this.saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            this.saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            this.saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // This unit's own address is listed first and marked selected. SearchBus and
            // ClearDeviceToUploadList remove it.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = this.bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }

        /// <summary>
        /// Also records the index in bLastSelectedTab, so the base class keeps the last tab the
        /// user chose.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            this.ucDeviceTCP.SelectTab(bIdx);
            this.bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        /// <summary>
        /// Only values from 9500 to 36500 inclusive are sent; anything else returns false and sends
        /// nothing. For example, 12000 is sent and 9000 is refused. The current clear-errors flag
        /// travels in the same message, which is how ClearErrors sends its request.
        /// </summary>
        public bool SetOutputVoltage(ushort uiVoltage, Boolean bSaveToEeprom)
        {
            if ((uiVoltage >= 9500) && (uiVoltage <= 36500))
            {
                SerialCom_PULSE_LOAD.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);

                return true;
            }

            return false;
        }

        public void SetOutputVoltageGlobal(ushort uiVoltage, Boolean bSaveToEeprom)
        {
        }

        /// <summary>
        /// Toggles the enable flag shared by all connected units and sends voltage 0 with the new
        /// flag, without saving to EEPROM. It then asks for a readback.
        /// </summary>
        public void SetStandByAllConnectedPS()
        {
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_PULSE_LOAD.TxMsg_SetOutputVoltage(this.bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Device_PULSE_LOAD.eReadbackValueIdx.Output, 0);
        }

        /// <summary>
        /// The control word is rebuilt from all the flags, so the write also carries the current
        /// inhibit, 2-phase request and OVP states. The call blocks for 100 ms between the write
        /// and the readback request. A later state reply can overwrite bStandByEn through
        /// UpdateStatusWord.
        /// </summary>
        public bool SetStandBy()
        {
            Byte[] w_cSendBuf = new Byte[2];
            UInt16 _uiCtlWordToMsg = 0;
            bStandByEn = !bStandByEn;
            _uiCtlWordToMsg = CreateControlWord(false);
            w_cSendBuf[0] = (Byte)(_uiCtlWordToMsg >> 8);      //the most significant byte
            w_cSendBuf[1] = (Byte)(_uiCtlWordToMsg & 0x00FF);  //the least significant byte
            SerialCom_PULSE_LOAD.TxMsg_WriteChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, w_cSendBuf, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, _uiCtlWordToMsg);
            return bStandByEn;
        }

        /// <summary>
        /// Same write, wait and readback steps as SetStandBy, with bInhibitEn toggled instead.
        /// </summary>
        public bool SetInhibit()
        {
            Byte[] w_cSendBuf = new Byte[2];
            UInt16 _uiCtlWordToMsg = 0;
            bInhibitEn = !bInhibitEn;
            _uiCtlWordToMsg = CreateControlWord(false);
            w_cSendBuf[0] = (Byte)(_uiCtlWordToMsg >> 8);      //the most significant byte
            w_cSendBuf[1] = (Byte)(_uiCtlWordToMsg & 0x00FF);  //the least significant byte
            SerialCom_PULSE_LOAD.TxMsg_WriteChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, w_cSendBuf, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, _uiCtlWordToMsg);
            return bInhibitEn;
        }

        public bool Set2Phase()
        {
            return true;
        }

        public bool SaveControlConfiguration()
        {
            return true;
        }

        /// <summary>
        /// Same write, wait and readback steps as SetStandBy, with bOVPEn toggled instead.
        /// </summary>
        public bool SetOVP()
        {
            Byte[] w_cSendBuf = new Byte[2];
            UInt16 _uiCtlWordToMsg = 0;
            bOVPEn = !bOVPEn;
            _uiCtlWordToMsg = CreateControlWord(false);
            w_cSendBuf[0] = (Byte)(_uiCtlWordToMsg >> 8);      //the most significant byte
            w_cSendBuf[1] = (Byte)(_uiCtlWordToMsg & 0x00FF);  //the least significant byte
            SerialCom_PULSE_LOAD.TxMsg_WriteChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, w_cSendBuf, 1);
            System.Threading.Thread.Sleep(100);
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord, _uiCtlWordToMsg);
            return bOVPEn;
        }

        /// <summary>
        /// Bit 0 is standby, bit 1 is inhibit, bit 2 is the 2-phase request, bit 3 is its inverse,
        /// bit 4 is OVP, and bit 15 is set when bSave is true. For example, standby and OVP on with
        /// no 2-phase request give 1 + 8 + 16 = 25 (0x0019), sent as bytes 0x00, 0x19. Exactly one
        /// of bits 2 and 3 is always set. The word uses b2PhaseEnRequest, not the b2PhaseEn that
        /// the status word reports.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            UInt16 uiCtlWordToMsg = 0;
            uiCtlWordToMsg |= Convert.ToUInt16(bStandByEn);
            uiCtlWordToMsg |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiCtlWordToMsg |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiCtlWordToMsg |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiCtlWordToMsg |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave) uiCtlWordToMsg |= 0x8000;
            return uiCtlWordToMsg;
        }

        /// <summary>
        /// Raises the clear-errors flag only for the duration of one SetOutputVoltage call,
        /// resending the current uiVref so the clear request travels with it. With no periodic
        /// reading (interval 0), it first handles one queued event and waits 200 ms. If uiVref lies
        /// outside the accepted range, nothing is sent. The method always returns true.
        /// </summary>
        public bool ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)
            {
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);
            bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Bit 5 is inhibit, bit 6 is standby, and bit 7 is 2-phase. For example, 0x0060 sets
        /// inhibit and standby and clears 2-phase. Because this overwrites the toggle flags, the
        /// next control word reflects the unit's reported state.
        /// </summary>
        public bool UpdateStatusWord(ushort uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;

            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);

            return true;
        }

        /// <summary>
        /// Needs at least 8 bytes, which are read as four big-endian pairs. For example, bytes
        /// 0x12, 0x34 become the word 0x1234.
        /// </summary>
        public void UpdateDebugStatusWords(Byte[] baStatus)
        {
            UInt16[] uiWords = new UInt16[4];

            for (int i = 0; i < 4; i++)
            {
                uiWords[i] = (UInt16)((baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
            }
            DevReadBackData.uiaDebugStatusWords = uiWords;
        }

        /// <summary>
        /// Adds one row per byte at addresses uiAddress + i. The hex text has no leading zero: 10
        /// becomes "A" and 5 becomes "5". A null array adds nothing.
        /// </summary>
        public void AddEepromData(Byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
                for (int i = 0; i < baStatus.Length; i++)
                {
                    this.EepromData.EepromContent.Add(new EepromData { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = baStatus[i].ToString() });
                }
        }

        /// <summary>
        /// Replaces rows by position in the list, so it expects row n to hold address n. Addresses
        /// beyond the current row count are ignored.
        /// </summary>
        public void UpdateEepromData(Byte bVal, Byte bAddress)
        {
            if (bAddress < this.EepromData.EepromContent.Count)
            {
                this.EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
            }
        }

        /// <summary>
        /// The table is cleared first, so it is left empty after any failure. Values are parsed as
        /// decimal bytes, and the hex and character columns are derived from them. A file with more
        /// than DEV_EEPROM_LENGTH_IN_BYTES entries, or any value outside 0 to 255, makes the method
        /// return false.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            this.EepromData.EepromContent.Clear();
            this.EepromFile.sFilePath = sFileName;
            if (this.EepromFile.OpenFile(false))
            {
                this.EepromFile.ReadData();
                if (EepromFile.uiDataCount > Device_PULSE_LOAD.DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < EepromFile.uiDataCount; i++)
                    {
                        try
                        {
                            this.EepromData.EepromContent.Add(new EepromData { sAddress = this.EepromFile.saAddress[i].ToString(), sValHex = Convert.ToByte(this.EepromFile.saValue[i]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(this.EepromFile.saValue[i])).ToString(), sValDec = this.EepromFile.saValue[i] });
                        }
                        catch (Exception)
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

        /// <summary>
        /// Writes the header, then one line per row. Only columns 0, 5 and 6 of the line template
        /// are filled, with the address, hex and decimal text; the character column is not written.
        /// An exception while writing returns false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            this.EepromFile.sFilePath = sFileName;
            if (this.EepromFile.OpenFile(true))
            {
                try
                {
                    this.EepromFile.WriteHeader();
                    for (int i = 0; i < this.EepromData.EepromContent.Count; i++)
                    {
                        this.EepromFile.saFileEepromLineValues[0].sVal = this.EepromData.EepromContent[i].sAddress;
                        this.EepromFile.saFileEepromLineValues[5].sVal = this.EepromData.EepromContent[i].sValHex;
                        this.EepromFile.saFileEepromLineValues[6].sVal = this.EepromData.EepromContent[i].sValDec;
                        this.EepromFile.WriteData();
                    }
                    this.EepromFile.CloseFile();
                    return true;
                }
                catch (Exception)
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
        /// Accepts pointers 0 to 16 only. Assigning the array back makes the property setter run
        /// again even though the reference is unchanged.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                UInt16[] uiaCalibrationConstantsTmp = DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibrationConstantsTmp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaCalibrationConstantsTmp;
            }
        }

        /// <summary>
        /// Returns false when serial communication is off. Endless mode needs both bReadEndless and
        /// a non-zero interval: it enables tmrRead, opens the log and reads once straight away.
        /// Otherwise it does a single read, with the log opened and closed around it.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_PULSE_LOAD.bSerialComEnabled)
            {
                if (this.bReadEndless && (this.ulReadInterval > 0))
                {
                    this.tmrRead.IsEnabled = true;
                    if (bEnableLogToFile)
                    {
                        this.LogToFile.OpenFile(true);
                    }
                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile)
                    {
                        this.LogToFile.OpenFile(true);
                    }
                    ReadAllData();

                    if (bEnableLogToFile)
                    {
                        this.LogToFile.CloseFile();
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
        /// With bReadEndless cleared, tmrRead disables itself on its next tick. Setting the
        /// interval to 0 also retimes the timer.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            this.ulReadInterval = 0;
            this.bReadEndless = false;
            if (bEnableLogToFile)
            {
                this.LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Writes the log row first and then queues seven read requests. Replies are decoded later
        /// by ExecuteRxedMessages, so each row holds the values decoded before this round of
        /// requests.
        /// </summary>
        public void ReadAllData()
        {
            LogDataToFile();
            ReadVout();
            ReadTempSensor1();
            ReadTempSensor2();
            ReadFreq();
            ReadDuty();
            ReadOutputs();
            ReadSUStatus();
        }

        /// <summary>
        /// Column 0 is the timestamp and columns 1 to 6 are the monitor values in eReadbackValueIdx
        /// order. An exception while filling is ignored, and the row is written with whatever was
        /// filled.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        this.LogToFile.saLogFileData[i + 1] = this.saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch { }
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// The header is written and logging switched on only when ExistFile reports the path.
        /// Disabling closes the file and drops the logger, so LogToFile is null until the next
        /// enable; the read and decode paths check bEnableLogToFile before touching it.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                this.LogToFile = new LogFile_PULSE_LOAD(path, extension);
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    this.bEnableLogToFile = true;
                }
            }
            else
            {
                this.bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;
            }
        }

        /// <summary>
        /// Clears the shown revision so an old value does not stay on screen. The eFwRev reply
        /// fills it again, but only while no bus search is running.
        /// </summary>
        public void ReadFWrevision()
        {
            SerialCom_PULSE_LOAD.EnableSerialCom(true);
            DevReadBackData.sFWrev = "";
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (byte)Protocol_PULSE_LOAD.RxMsgChannels.eFwRev, 0);
        }

        /// <summary>
        /// Each Read method here only queues one channel request. The answer arrives as an event
        /// and is decoded by channel in ExecuteRxedMessages.
        /// </summary>
        public void ReadVout()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eVout, 0);
        }
        public void ReadFreq()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eFrequency, 0);
        }
        public void ReadDuty()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eDuty, 0);
        }
        public void ReadTempSensor1()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eTamb, 0);
        }
        public void ReadTempSensor2()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eTsec, 0);
        }

        public void ReadOutputs()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eOutputWord, 0);
        }

        public void ReadSUStatus()
        {
            SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(this.bDevAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.eState, 0);
        }

        /// <summary>
        /// Changes only the address this object uses and sends nothing, unlike SetAddress.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public String GetDeviceInfo()
        {
            return ("Pulse Load: Freq: 0 ... 120kHz, Duty: 0 ... 100% " + Environment.NewLine +
                    " Modules: 10 pcs / 7.5Ohm " + Environment.NewLine +
                    " Max.power: 4800W(60V / 80A) " + Environment.NewLine +
                    " Operational Temperature: 0 – 50°C of case ");
        }

        /// <summary>
        /// Puts the word index in the high byte and the bit within that word in the low byte. For
        /// example, bit 21 gives word 1, bit 5, which is 0x0105.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            SerialCom_PULSE_LOAD.TxMsg_WriteDebugStatusWord(this.bDevAddr, (UInt16)(((bBit / 16) << 8) + (bBit % 16)));
        }

        public void ResetAddress()
        {
            //Cannot be implemented.
        }

        /// <summary>
        /// Changes the local address first, then sends the new value to the broadcast address
        /// rather than to a unit address. The first payload byte is 0 and the second is the
        /// address.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            this.bDevAddr = (byte)uiPSAddr;

            byte[] _baDataToSend = new byte[2];
            _baDataToSend[0] = 0x00;                      //reserved for the 16bit version of the message
            _baDataToSend[1] = this.bDevAddr;

            SerialCom_PULSE_LOAD.TxMsg_WriteChnannelVal(Protocol_PULSE_LOAD.cBroadcastAddr, (Byte)Protocol_PULSE_LOAD.RxMsgChannels.ePsAddress, _baDataToSend, 1);
        }

        /// <summary>
        /// Clears the table and sends one request per page: 256 / 32 gives 8 requests at offsets 0,
        /// 32, and so on up to 224, each with count 16. It blocks for 240 ms after each request,
        /// about 1.9 s in total.
        /// </summary>
        public void ReadEeprom()
        {
            Byte[] baReadData = new Byte[0];
            this.EepromData.EepromContent.Clear();
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES); i++)
            {
                SerialCom_PULSE_LOAD.TxMsg_ReadEepromData(this.bDevAddr, (Byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES * i), DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2, this.bCustomerOnly);
                Thread.Sleep(200);
                System.Threading.Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Sends the table in 16-byte chunks taken in list order, not by each row's sAddress. Chunk
        /// i goes to offset 16 * i with count 8, so 256 rows give 16 writes at offsets 0 to 240.
        /// Rows beyond the last full chunk of 16 are not sent. A sValDec that does not parse as a
        /// byte throws. An empty table returns false, and the call blocks for 100 ms per chunk.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baDataToWrite = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            //this is not the best method, since the full Eeprom content is put to RAM.
            if (this.EepromData.EepromContent.Count > 0)
            {
                //copy eeprom content to local variable
                Eeprom tmpEeprom = new Eeprom();
                tmpEeprom.EepromContent = this.EepromData.EepromContent;

                for (int i = 0; i < (tmpEeprom.EepromContent.Count / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); i++)
                {
                    for (int j = 0; j < baDataToWrite.Length; j++)
                    {
                        baDataToWrite[j] = Convert.ToByte(tmpEeprom.EepromContent[j + (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i].sValDec);
                    }
                    // When bCustomerOnly is set it takes precedence; otherwise the caller's flag
                    // decides.
                    if (this.bCustomerOnly)
                    {
                        SerialCom_PULSE_LOAD.TxMsg_WriteEepromData(this.bDevAddr, (Byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (UInt16)(baDataToWrite.Length / 2), baDataToWrite, this.bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_PULSE_LOAD.TxMsg_WriteEepromData(this.bDevAddr, (Byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (UInt16)(baDataToWrite.Length / 2), baDataToWrite, bDebugCustomerOnly);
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

        /// <summary>
        /// Sends 256 / 16 = 16 writes of sixteen 0xFF bytes at offsets 0, 16, and so on up to 240,
        /// pausing 80 ms after each. The local table is not changed.
        /// </summary>
        public void ClearEeprom()
        {
            Byte[] baDataToWrite = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            for (int i = 0; i < baDataToWrite.Length; i++)
            {
                baDataToWrite[i] = 0xFF;
            }
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2)); i++)
            {
                SerialCom_PULSE_LOAD.TxMsg_WriteEepromData(this.bDevAddr, (Byte)((DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2) * i), (UInt16)(baDataToWrite.Length / 2), baDataToWrite, this.bCustomerOnly);
                Thread.Sleep(40);
                System.Threading.Thread.Sleep(40);
            }
        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx runs from 1 to 3; 0 or a value above 3 throws. Clearing the points also
        /// removes the initial placeholder. A negative source index keeps the trace from updating,
        /// because UpdateChart requires an index of 0 or more.
        /// </summary>
        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            this.saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            this.saChartSeries[uiChartIdx - 1].series.Clear();
            this.saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            this.saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            this.saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Each enabled trace with a source advances its time by interval/1000 and appends the
        /// current value, then drops its oldest point once it passes its cap. Series 0 trims when
        /// its count reaches uiSeriesLength; series 1 and 2 trim when the count exceeds it. The
        /// maximum is stored as the value plus 1, truncated. For example, 23.7 gives 24, a later
        /// 23.9 leaves it at 24, and 24.2 raises it to 25.
        /// </summary>
        public void UpdateChart()
        {
            double _uiTimeIncrement = Convert.ToDouble(this.ulReadInterval) / 1000;

            System.GC.Collect();

            if (this.saChartSeries[0].bSeriesEnabled && (this.saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[0].uiChartTimeBase += _uiTimeIncrement;
                this.saChartSeries[0].series.Add(new KeyValuePair<double, double>(this.saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal));

                if (this.saChartSeries[0].series.Count >= this.saChartSeries[0].uiSeriesLength)
                {
                    this.saChartSeries[0].series.RemoveAt(0);
                }
                if (this.saChartSeries[0].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal)
                {
                    this.saChartSeries[0].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (this.saChartSeries[1].bSeriesEnabled && (this.saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[1].uiChartTimeBase += _uiTimeIncrement;
                this.saChartSeries[1].series.Add(new KeyValuePair<double, double>(this.saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal));

                if (this.saChartSeries[1].series.Count > this.saChartSeries[1].uiSeriesLength)
                {
                    this.saChartSeries[1].series.RemoveAt(0);
                }
                if (this.saChartSeries[1].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal)
                {
                    this.saChartSeries[1].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                }
            }

            if (this.saChartSeries[2].bSeriesEnabled && (this.saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                this.saChartSeries[2].uiChartTimeBase += _uiTimeIncrement;
                this.saChartSeries[2].series.Add(new KeyValuePair<double, double>(this.saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal));

                if (this.saChartSeries[2].series.Count > this.saChartSeries[2].uiSeriesLength)
                {
                    this.saChartSeries[2].series.RemoveAt(0);
                }
                if (this.saChartSeries[2].uiMaxValue < this.saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal)
                {
                    this.saChartSeries[2].uiMaxValue = (ushort)(this.saMonitorReadBackValues[this.saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                }
            }
        }

        /// <summary>
        /// The length is range * 1000 / interval, plus 10%, in integer steps. For example, a range
        /// of 60 at 500 ms gives 60000 / 500 = 120, and 120 * 110 / 100 = 132. With an interval of
        /// 0 the old length is kept. The oldest points are then removed until the count is no more
        /// than the length.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {
            if (this.ulReadInterval > 0)
            {
                this.saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)(uiChartRange * 1000 / this.ulReadInterval * 110 / 100);
            }
            int _uiSeriesLengthTmp = this.saChartSeries[uiChartIdx - 1].series.Count;
            for (int i = 0; i < _uiSeriesLengthTmp - this.saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
            {
                this.saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// Writes one constant and then requests the same pointer back. Pointers above 255 wrap
        /// when cast to byte.
        /// </summary>
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_PULSE_LOAD.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_PULSE_LOAD.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// Sends the frequency, duty and output mask currently held in DevReadBackData.
        /// </summary>
        public void WriteSUControl()
        {
            SerialCom_PULSE_LOAD.TxMsg_WriteSuControlData(this.bDevAddr, DevReadBackData.SentFreq, DevReadBackData.SentDuty,
                                                            DevReadBackData.OutputsSet);
        }

        /// <summary>
        /// Zeroes the bound values before sending them, so the view shows the same zeros that the
        /// unit receives.
        /// </summary>
        public void SetAllLow()
        {
            DevReadBackData.OutputsSet = 0x0000;
            DevReadBackData.SentDuty = 0;
            DevReadBackData.SentFreq = 0;
            SerialCom_PULSE_LOAD.TxMsg_WriteSuControlData(this.bDevAddr, DevReadBackData.SentFreq, DevReadBackData.SentDuty,
                                                            DevReadBackData.OutputsSet);
        }

        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            SerialCom_PULSE_LOAD.TxMsg_WriteCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_PULSE_LOAD.TxMsg_WriteCalibrationData(this.bDevAddr, 255, 0);
        }

        /// <summary>
        /// Toggles rather than only switching on, so calling it twice leaves calibration mode off.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            return bCalibrationModeEnabled;
        }

        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }

        /// <summary>
        /// Sends one request per entry in the bound array, using the entry index as the pointer.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_PULSE_LOAD.TxMsg_ReadCalibrationData(this.bDevAddr, (byte)i, 0);
            }
        }

        /// <summary>
        /// The timer turns itself off on the first tick after bReadEndless is cleared, so stopping
        /// endless reading only needs the flag.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            this.tmrRead.IsEnabled = this.bReadEndless;
            if (this.bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// The loop body runs once. It sends 200 when given 1024 and 1024 for any other input, with
        /// bStandByEn as the enable argument, and does not apply SetOutputVoltage's range check.
        /// </summary>
        public void Read(UInt16 uiVoltage)
        {
            UInt32 x = 1;
            do
            {
                if (uiVoltage == 1024) uiVoltage = 200; else uiVoltage = 1024;

                SerialCom_PULSE_LOAD.TxMsg_SetOutputVoltage(this.bDevAddr, uiVoltage, bStandByEn, this.bClearErrorsAllConnectedPS, this.bEnable2ndCOM, false);
            } while (--x > 0);
        }

        /// <summary>
        /// Producer side of the receive ring. The array reference is stored as is, so the caller
        /// must not reuse baData for a later message. With 19 events unread, a new one is
        /// dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Head + 1 equal to Tail means full. For example, with Tail 0 and Head 19, (19 + 1) %
            // 20 is 0, so the new event is dropped.
            if ((this.bDeviceRxMsgEventsBufHead + 1) % Device_PULSE_LOAD.DEV_RX_BUF_SIZE == this.bDeviceRxMsgEventsBufTail)
                return;
            this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].baData = baData;
            this.bDeviceRxMsgEventsBufHead++;
            if (this.bDeviceRxMsgEventsBufHead == Device_PULSE_LOAD.DEV_RX_BUF_SIZE)
            {
                this.bDeviceRxMsgEventsBufHead = 0;
            }
        }

        /// <summary>
        /// Once the flag is false the timer stops itself, and nothing in this class starts it
        /// again; setting the flag back to true does not resume draining.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (this.bRxMsgExecuteThreadEnable)
            {
                ExecuteRxedMessages();
            }
            else
            {
                tmrExecuteRxedData.Stop();
            }
        }

        /// <summary>
        /// Stops both timers without changing bReadEndless or bRxMsgExecuteThreadEnable.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            this.tmrExecuteRxedData.Stop();
            this.tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most one event per call, so at a 10 ms tick it drains about 100 events per
        /// second at most. Channel codes of 230 or more skip decoding but still use up the slot.
        /// The code is matched against the first 10 saChannels entries to find the event id; with
        /// no match the id stays 0 and goes to whichever case equals 0, if any.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte bRxedAddr = 0;
            byte bRxedEvent = 0;
            UInt16 uiRxedValue = 0;
            double dValue = 0;
            if (this.bDeviceRxMsgEventsBufHead != this.bDeviceRxMsgEventsBufTail)
            {
                if (this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    bRxedAddr = this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[6];
                    //the registered channels on PS FW
                    for (int i = 0; i < 10; i++)
                    {
                        if (bRxedAddr == Protocol_PULSE_LOAD.saChannels[i].bChannel_code)
                        {
                            bRxedEvent = Protocol_PULSE_LOAD.saChannels[i].bChannel_id;
                            break;
                        }
                    }

                    switch (bRxedEvent)
                    {
                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eVout:
                            byte bNumberOfBytesReceived;
                            // The division is done in integers before the conversion, so 1234
                            // becomes 123 and the fraction is dropped.
                            dValue = Convert.ToDouble(SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived) / 10);

                            this.saMonitorReadBackValues[(byte)Device_PULSE_LOAD.eReadbackValueIdx.eVout].uiVal = dValue;
                            this.DevReadBackData.uiVout = dValue.ToString();
                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[1].sVal = dValue.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eFrequency:
                            byte[] baFreqData = this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData;
                            // Byte 11 is the low byte, 10 is shifted by 8, 9 by 16, and byte 8 is
                            // added without a shift. For example, bytes 8 to 11 = 0x00, 0x01,
                            // 0x86, 0xA0 give 0xA0 + 0x8600 + 0x10000 = 100000. The result is
                            // shown as Freq.
                            uint period = baFreqData[11] + ((uint)baFreqData[10] << 8) + ((uint)baFreqData[9] << 16) + baFreqData[8];
                            this.DevReadBackData.Freq = period.ToString();
                            this.saMonitorReadBackValues[(byte)Device_PULSE_LOAD.eReadbackValueIdx.Freq].uiVal = period;

                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[4].sVal = period.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eTamb:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.saMonitorReadBackValues[(byte)Device_PULSE_LOAD.eReadbackValueIdx.tempOne].uiVal = uiRxedValue;
                            this.DevReadBackData.uiTamb = uiRxedValue.ToString();
                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[2].sVal = uiRxedValue.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eTsec:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.saMonitorReadBackValues[(byte)Device_PULSE_LOAD.eReadbackValueIdx.tempTwo].uiVal = uiRxedValue;

                            this.DevReadBackData.uiTsec = uiRxedValue.ToString();
                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[3].sVal = uiRxedValue.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eDuty:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.saMonitorReadBackValues[(byte)Device_PULSE_LOAD.eReadbackValueIdx.Duty].uiVal = uiRxedValue;
                            this.DevReadBackData.sDuty = uiRxedValue.ToString();
                            // The duty value is also written to uiFreqL2.
                            this.DevReadBackData.uiFreqL2 = uiRxedValue.ToString();
                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[5].sVal = uiRxedValue.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eOutputWord:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.DevReadBackData.uiOutputWord = uiRxedValue;

                            if (this.bEnableLogToFile == true)
                            {
                                // BitArray reads byte 0 as bits 0 to 7 and byte 1 as bits 8 to 15.
                                // Log columns 6 to 15 take bits 0 to 9. For example, 0x0205 sets
                                // bits 0, 2 and 9, so columns 6, 8 and 15 read True.
                                Byte[] uiOutWord = new Byte[2];
                                uiOutWord[0] = (Byte)uiRxedValue;
                                uiOutWord[1] = (Byte)(uiRxedValue >> 8);
                                BitArray carr = new BitArray(uiOutWord);
                                for (int i = 6; i < 16; i++)
                                {
                                    this.LogToFile.saFileLogValues[i].sVal = carr[i - 6].ToString();
                                }
                            }
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eControlWord:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.DevReadBackData.uiControlWord = uiRxedValue;
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eState:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            this.DevReadBackData.StateOfLoadWord = uiRxedValue;
                            UInt16 _uiStatusWord = uiRxedValue;
                            this.UpdateStatusWord(_uiStatusWord);
                            if (this.bEnableLogToFile == true)
                                this.LogToFile.saFileLogValues[16].sVal = uiRxedValue.ToString();
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.eFwRev:
                            // Bytes 8 and 9 form the revision in little-endian order. During a
                            // search the reply only adds a list entry under the event's source
                            // address; otherwise it fills the revision text shown for this unit.
                            uiRxedValue = (UInt16)((this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[8] & 0xFF) + ((this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData[9]) << 8));
                            if (this.bSearchEnabled == false)
                            {
                                this.DevReadBackData.sFWrev = SerialCom_PULSE_LOAD.RxMsg_SendFwValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            }
                            else
                            {
                                this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiRxedValue, bSelected = false });
                                this.bAddressToSearchWithReplyReceived = this.bDevAddr;
                            }
                            break;

                        case (byte)Protocol_PULSE_LOAD.RxMsgChannels.ePsAddress:
                            uiRxedValue = SerialCom_PULSE_LOAD.RxMsg_SendChannelValue(this.saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail].baData, out bNumberOfBytesReceived);
                            // A reply that matches the current address keeps it, and any other
                            // value sets the local address to 0.
                            if (this.bDevAddr == (byte)uiRxedValue)
                            {
                                this.bDevAddr = (byte)uiRxedValue;
                            }
                            else
                            {
                                this.bDevAddr = 0;
                            }
                            break;
                    }
                }
                // The tail advances for every event taken, decoded or not, so a message the switch
                // does not handle is still removed.
                this.bDeviceRxMsgEventsBufTail++;
                if (this.bDeviceRxMsgEventsBufTail == Device_PULSE_LOAD.DEV_RX_BUF_SIZE)
                {
                    this.bDeviceRxMsgEventsBufTail = 0;
                }
            }
        }

        public override void DoEvents()
        {
            this.ucDeviceTCP.DoEvents();
        }

        /// <summary>
        /// Stops endless reading first and calls the view's ReadBackEnable. It then empties the
        /// transmit buffer and clears the serial enable and the read and write thread flags. The
        /// receive drain timer keeps running.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
            SerialCom_PULSE_LOAD.ResetTxBuffer();
            SerialCom_PULSE_LOAD.EnableSerialCom(false);
            SerialCom_PULSE_LOAD.bReadThreadEnable = false;
            SerialCom_PULSE_LOAD.bWriteThreadEnable = false;
        }

        /// <summary>
        /// Switches off the same serial flags as StopCommunication, but leaves the transmit buffer
        /// as it is. Errors while closing the log are ignored.
        /// </summary>
        public override void Close()
        {
            SerialCom_PULSE_LOAD.EnableSerialCom(false);
            SerialCom_PULSE_LOAD.bReadThreadEnable = false;
            SerialCom_PULSE_LOAD.bWriteThreadEnable = false;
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
        /// Serial communication is switched on before the base class enables its part.
        /// </summary>
        public override void EnableCommunication()
        {
            SerialCom_PULSE_LOAD.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Does nothing while a search is already running. It stops all devices, waits 500 ms,
        /// enables communication, then starts probing from address 1. Clearing the list removes
        /// this unit's own entry, and firmware replies refill it while bSearchEnabled holds.
        /// </summary>
        public void SearchBus()
        {
            if ((this.bSearchEnabled == false) && (this.tmrSearch.IsEnabled == false))
            {
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();
                this.tmrSearch.IsEnabled = true;
                this.bSearchEnabled = true;
                bAddressToSearch = 1;
                DevReadBackData.DevicesConnectedList.Clear();

            }
        }

        /// <summary>
        /// Sends only while SerialCom_PULSE_LOAD.bRxEnable is false. Sends one FW revision request
        /// per tick to addresses 1 to 127, then idles 22 ticks (128 to 149, about 220 ms) for late
        /// replies. From 150 the timer keeps ticking until no more messages are expected, then
        /// the search flag clears and the timer stops.
        /// </summary>
        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            if (this.bSearchEnabled && (SerialCom_PULSE_LOAD.bRxEnable == false))
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_PULSE_LOAD.TxMsg_ReadChnannelVal(bAddressToSearch, (byte)Protocol_PULSE_LOAD.RxMsgChannels.eFwRev, 0);
                    bAddressToSearch = (byte)(bAddressToSearch + 1);
                }
                else
                {
                    if (bAddressToSearch < 150)
                    {
                        bAddressToSearch++;
                    }
                    else
                    {
                        if (SerialCom_PULSE_LOAD.NoMoreMessagesExpected() == true)
                        {
                            this.bSearchEnabled = false;
                            this.tmrSearch.IsEnabled = false;
                        }
                    }
                }
            }
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }

        public void ClearDeviceToUploadList()
        {
            this.DevReadBackData.DevicesConnectedList.Clear();
        }

        /// <summary>
        /// The count is cast to ushort.
        /// </summary>
        public ushort GetDeviceToUploadListCount()
        {
            return (ushort)DevReadBackData.DevicesConnectedList.Count();
        }

        /// <summary>
        /// Stops every device in DeviceManager, this one included, and empties the transmit buffer
        /// after each. With bBroadCastEnabled just set, the list path runs: each listed sAddress is
        /// parsed as a byte, which throws for text outside 0 to 255.
        /// </summary>
        public void RunUpload()
        {
            //stops comm on the other devices

            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_PULSE_LOAD.ResetTxBuffer();
            }
            this.bBroadCastEnabled = true;
            EnableCommunication();
            if (!bBroadCastEnabled)
            {    //runs the upload
                Bootloader.StartFWUpload(this.bDevAddr);
            }
            else
            {
                Byte[] uaDevAdresses = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                {
                    uaDevAdresses[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }
                BootloaderBroadcast.StartFWUpload(uaDevAdresses);
            }
        }

        /// <summary>
        /// Stops communication first, aborts whichever upload bBroadCastEnabled selects, then
        /// clears the flag.
        /// </summary>
        public void BreakUpload()
        {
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
            this.bBroadCastEnabled = false;
        }

        /// <summary>
        /// An interval of 0 also clears endless reading, so tmrRead switches itself off on its next
        /// tick.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                this.bReadEndless = false;
            }
        }

        /// <summary>
        /// Names come back in eReadbackValueIdx order, the same order as the values and log columns
        /// 1 to 6.
        /// </summary>
        public override string[] GetMonitorReadBackValuesNames()
        {
            String[] saNames = new String[saMonitorReadBackValues.Length];
            for (int i = 0; i < saNames.Length; i++)
            {
                saNames[i] = this.saMonitorReadBackValues[i].sValName;
            }
            return saNames;
        }
    }
}
