/*
 * Drives one power-supply unit at a bus address. Outgoing requests are built by the static
 * SerialCom_TCP3500_1048S545G class, and replies come back as events that AddRxedEvent pushes into
 * a 20-slot ring. A 10 ms dispatcher timer drains that ring one event per tick through
 * ExecuteRxedMessages, which passes channel values, status words, EEPROM pages, calibration values
 * and bootloader replies to the matching Update/Add method or bootloader object. Those methods
 * write the shared state: saMonitorReadBackValues for charts and the log, the bound
 * DevReadBackData for display, and the local control flags. A second timer repeats ReadAllData,
 * which first plots and logs the values already received and then queues fresh requests; a third
 * timer probes addresses 0 to 127 during a bus search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Threading;
using GardeRex_Devices;


namespace JalraRen.TCP3500_1048S545G
{    
    public class Device_TCP3500_1048S545G : Device_Template
    {
        public const bool GUI_FOR_CUSTOMER = true;
        public const bool GUI_FOR_RENVILIN_INTERNAL = false;
        /// <summary>
        /// Backs bCustomerOnly, which ReadEeprom and ClearEeprom pass to TxMsg_GetEepromData. In
        /// WriteEeprom a true value takes precedence over the caller's bDebugCustomerOnly argument.
        /// </summary>
        private bool _bCustomerOnly;
       

        /// <summary>
        /// The receive ring has 20 slots, but one always stays empty so that a full ring can be
        /// told apart from an empty one. At most 19 events can therefore wait at once.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        public const byte DEV_TX_BUF_SIZE = 20;
        /// <summary>
        /// Sent as the data word with eResetBusAddress in ResetAddress.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;
        /// <summary>
        /// ReadEeprom divides this by the page length: 256 / 32 gives 8 page requests, at offsets
        /// 0, 32, ..., 224. ImportEepromTable also rejects files listing more than 256 entries.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;
        /// <summary>
        /// Readable names for the bSaveToEeprom argument of SetOutputVoltage.
        /// </summary>
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;
        /// <summary>
        /// One queued reply. bEventID is compared against eRxMsgEvents, and bDevAddress is the
        /// address the reply came from. baData is stored as the array reference it was given, so
        /// the sender must not refill that array before ExecuteRxedMessages has consumed the event.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
        /// <summary>
        /// Values run from 0 to 6 in declaration order, and eEvtRxMsgEventCount equals the number
        /// of real events. ExecuteRxedMessages acts on SendStatusWord, SendChannelVal, BldReply,
        /// SendEepromData and SendCalibrationData. Any other ID falls to its default case and is
        /// simply dequeued.
        /// </summary>
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,          
            eEvtSendCalibrationData,
            eEvtRxMsgEventCount
        }

        /// <summary>
        /// State of one chart. series holds (seconds, value) points. iSeriesSourceValIdx selects an
        /// entry of saMonitorReadBackValues; a negative index stops plotting. uiChartTimeBase is a
        /// double that accumulates the x position in seconds. uiMaxValue tracks the peak plus one
        /// for the axis, and uiSeriesLength caps the point count. Because this is a struct, the
        /// code edits saChartSeries[i].field directly; copying an element into a local variable
        /// would change only the copy.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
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
        /// Latest numeric value of one measured quantity. Its position in saMonitorReadBackValues
        /// is given by eReadbackValueIdx, and UpdateChart and LogDataToFile read uiVal from that
        /// position.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double uiVal;
            public UInt16 uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _uiVal, UInt16 _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                uiVal = _uiVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;
            }
        }
        /// <summary>
        /// These numbers must match the order of the saMonitorReadBackValues initializer.
        /// LogDataToFile writes entry i to log column i + 1, so Vout (7) lands in column 8;
        /// reordering the enum or the array changes both the chart sources and the log layout.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVinL12=0,
            eVinL23=1,
            eVinL31=2,
            eFreqL12=3,
            eFreqL23=4,
            eFreqL31=5,
            eTamb=6,
            eVout=7,
            eIout=8,
            ePout=9,
            eVint=10,
            eVref=11,
            eTsec=12
        }

        /// <summary>
        /// Not created here. ExecuteRxedMessages hands bootloader replies to this object when
        /// bBroadCastEnabled is false; if the object is null, those replies are dropped.
        /// </summary>
        public Bootloader_TCP3500_1048S545G Bootloader;
        /// <summary>
        /// Receives bootloader replies, together with the sender address, while bBroadCastEnabled
        /// is true. RunUpload starts the upload through this object.
        /// </summary>
        public Bootloader_TCP3500_1048S545G_Broadcast BootloaderBroadcast;
        public Protocol_TCP3500_1048S545G.RxMessage [] saTxMessageBuf = new Protocol_TCP3500_1048S545G.RxMessage[DEV_TX_BUF_SIZE];
        /// <summary>
        /// Ring storage for received events. AddRxedEvent writes at the head, and
        /// ExecuteRxedMessages reads at the tail.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        /// When this is true, tmrRead keeps re-arming itself. tmrRead_Tick copies the flag into
        /// IsEnabled on every tick, so clearing it stops polling at the next tick.
        /// </summary>
        private bool _bReadEndless;
        private bool _bLockThread = true;
        /// <summary>
        /// Poll period in milliseconds. Zero also means "read once": ReadDeviceData starts
        /// continuous reading only when the value is above 0, and ClearErrors refreshes Vref itself
        /// when it is 0.
        /// </summary>
        private UInt32 _ulReadInterval;
        
        /// <summary>
        /// Starts true. SetStandByAllConnectedPS flips it before sending, so the first call sends
        /// "output disabled".
        /// </summary>
        private bool _bOutputEnAllConnectedPS = true;
        /// <summary>
        /// The standby, inhibit and 2-phase flags are overwritten from bits 6, 5 and 7 of every
        /// status word reply in UpdateStatusWord, so a toggle acts on the state last reported by
        /// the device. bOVPEn and b2PhaseEnRequest change only locally.
        /// </summary>
        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;
        /// <summary>
        /// True only while ClearErrors runs. During that time SetOutputVoltage sends it with the
        /// voltage message.
        /// </summary>
        private bool _bClearErrorsAllConnectedPS = false;
        private bool _bOVPEn = false;

        public bool _bEnableLogToFile;
        /// <summary>
        /// EnableLog(true) replaces this object and EnableLog(false) sets it to null. Every use
        /// outside EnableLog is guarded by bEnableLogToFile, which is false in that null case.
        /// </summary>
        public LogFile_TCP3500_1048S545G LogToFile = new LogFile_TCP3500_1048S545G();
        /// <summary>
        /// Reused by ImportEepromTable and ExportEepromTable. Each call sets sFilePath before
        /// opening the file.
        /// </summary>
        public EepromFile_TCP3500_1048S545G EepromFile = new EepromFile_TCP3500_1048S545G();
        
        /// <summary>
        /// Decides which bootloader object receives bootloader replies. RunUpload sets it to true.
        /// </summary>
        private bool _bBroadCastEnabled;
        /// <summary>
        /// While this is true, eFwRev replies are recorded as search hits in DevicesConnectedList
        /// instead of updating sFWrev.
        /// </summary>
        private bool _bSearchEnabled;
        /// <summary>
        /// Next address to probe during a search. Values 0 to 127 are probed, 128 to 149 are idle
        /// ticks, and 150 starts the wait for outstanding replies.
        /// </summary>
        private byte bAddressToSearch;
        /// <summary>
        /// Set to the source address of the latest eFwRev reply seen during a search.
        /// </summary>
        private byte bAddressToSearchWithReplyReceived;
                
        /// <summary>
        /// Both indices stay in the range 0 to 19. Equal indices mean the ring is empty.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;        
        
        public Thread RxMsgExecuteThread;
        
        public bool bReadEndless{ get { return _bReadEndless; } set { _bReadEndless = value; } }
        /// <summary>
        /// The setter also reprograms tmrRead, so for example 250 gives a 250 ms tick.
        /// ReadDeviceDataStop sets the interval to 0 through this setter.
        /// </summary>
        public UInt32 ulReadInterval { get { return _ulReadInterval; } set {_ulReadInterval = value; tmrRead.Interval = TimeSpan.FromMilliseconds(_ulReadInterval); } }      

        public bool bLockThread { get { return _bLockThread; } set { _bLockThread = value; } }
        
        public bool bStandByEn { get { return _bStandByEn; } set { _bStandByEn = value; } }
        public bool bInhibitEn { get { return _bInhibitEn; } set { _bInhibitEn = value; } }
        public bool b2PhaseEn { get { return _b2PhaseEn; } set { _b2PhaseEn = value; } }
        public bool b2PhaseEnRequest { get { return _b2PhaseEnRequest; } set { _b2PhaseEnRequest = value; } }
        public bool bOVPEn { get { return _bOVPEn; } set { _bOVPEn = value; } }
        public bool bOutputEnAllConnectedPS { get { return _bOutputEnAllConnectedPS; } set { _bOutputEnAllConnectedPS = value; } }
        public bool bClearErrorsAllConnectedPS { get { return _bClearErrorsAllConnectedPS; } set { _bClearErrorsAllConnectedPS = value; } }

        public bool bEnableLogToFile { get { return _bEnableLogToFile; } set { _bEnableLogToFile = value; } }

        public bool bCustomerOnly { get { return _bCustomerOnly; } set { _bCustomerOnly = value; } }

        /// <summary>
        /// Passed unchanged to every TxMsg_SetOutputVoltage call in this class.
        /// </summary>
        public bool bEnable2ndCOM=false;

        public string [] GetReadIntervals {get{ return sReadIntervals;} }
        public string[] GetChartReadValues { get{ return sChartReadValues; } }

        public bool bBroadCastEnabled { get { return _bBroadCastEnabled; } set { _bBroadCastEnabled = value; } }
        
        public bool bSearchEnabled { get { return _bSearchEnabled; } set { _bSearchEnabled = value; } } 

        public string[] sReadIntervals = new string[]{"once","250", "500", "1000","2000", "5000","custom"};
        /// <summary>
        /// Its order differs from eReadbackValueIdx: Vout is at position 3 here and 7 there. A
        /// position in this list is therefore not directly usable as iSeriesSourceValIdx.
        /// </summary>
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        /// <summary>
        /// DispatcherTimer ticks run on the thread of the dispatcher that created the timer, so the
        /// three handlers never overlap one another. A handler that sleeps delays the other two.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Three charts. They are indexed 0 to 2 here but addressed with a 1-based uiChartIdx in
        /// SetChartSeriesSource and SetSeriesLength.
        /// </summary>
        public ChartSeries[] saChartSeries =  new ChartSeries[]{ new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false), 
                                                                    new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
                                                                     new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false) }; 

        /// <summary>
        /// Holds the display strings, status words, calibration array and device list. The Update
        /// methods write it and ClearErrors reads uiVref from it.
        /// </summary>
        public BindingData DevReadBackData= new BindingData();

        /// <summary>
        /// EepromContent holds one row per byte. UpdateEepromData treats a row's list index as its
        /// EEPROM address.
        /// </summary>
        public Eeprom EepromData = new Eeprom();
        

        /// <summary>
        /// Many methods call into this view without a null check. Both constructors set it, the
        /// first falling back to a new view when given null.
        /// </summary>
        private ucDevice_TCP3500_1048S545G ucDeviceTCP;
        /// <summary>
        /// Initial values are all 0. Each entry is overwritten by UpdateReadValue when the matching
        /// channel reply arrives.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues = new MonitorReadBackValue[] {new MonitorReadBackValue("Vin L12",0,0,false), 
                                                                                            new MonitorReadBackValue("Vin L23",0,0,false),
                                                                                            new MonitorReadBackValue("Vin L31",0,0,false),
                                                                                            new MonitorReadBackValue("Freq L12",0,0,false),
                                                                                            new MonitorReadBackValue("Freq L23",0,0,false),
                                                                                            new MonitorReadBackValue("Freq L31",0,0,false),
                                                                                            new MonitorReadBackValue("Tamb",0,0,false),
                                                                                            new MonitorReadBackValue("Vout", 0, 0,false),
                                                                                            new MonitorReadBackValue("Iout",0,0,false),
                                                                                            new MonitorReadBackValue("Pout", 0, 0,false), 
                                                                                            new MonitorReadBackValue("Vint", 0, 0,false),
                                                                                            new MonitorReadBackValue("Vref",0,0,false),
                                                                                            new MonitorReadBackValue("Tsec",0,0,false)
        };


        /// <summary>
        /// bDevAddr is set before DeviceInitialize because DeviceInitialize records the address in
        /// the first DevicesConnectedList entry. The fallback view is built without a reference to
        /// this device, unlike the view in the other constructor.
        /// </summary>
        public Device_TCP3500_1048S545G(ucDevice_TCP3500_1048S545G ucDev, byte bDeviceAddress):base()
        {
            bDevAddr = bDeviceAddress;           

            DeviceInitialize();
          
            ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_1048S545G();
            ucDevice = ucDeviceTCP;
        }

        /// <summary>
        /// The view is built after DeviceInitialize and receives this device, so it sees timers,
        /// lists and the address already in place.
        /// </summary>
        public Device_TCP3500_1048S545G(string sDeviceName, byte bDevId, byte bDeviceAddress)
            : base()
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;

            DeviceInitialize();

            ucDeviceTCP = new ucDevice_TCP3500_1048S545G(this, sDeviceName, bDevId, bDeviceAddress);
            ucDevice = ucDeviceTCP;
        }

        /// <summary>
        /// Each call subscribes the three Tick handlers again. Calling it a second time would make
        /// each tick run its handler twice.
        /// </summary>
        public void DeviceInitialize()
        {
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            tmrRead.Tick += new EventHandler(tmrRead_Tick);
            tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start followed by IsEnabled = false leaves the timer configured but stopped.
            // ReadDeviceData later sets IsEnabled to true.
            tmrRead.Start();
            tmrRead.IsEnabled = false;

            tmrExecuteRxedData.Tick += new System.EventHandler(tmrExecuteRxedData_Tick);
            // The drain timer starts running at once, dequeuing up to one event every 10 ms, or
            // about 100 per second.
            tmrExecuteRxedData.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // This raises the priority of the whole thread that owns the timer's dispatcher, not
            // only this timer's callbacks.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;

            tmrSearch.Tick += new System.EventHandler(tmrSearch_Tick);
            tmrSearch.Interval = new System.TimeSpan(0, 0, 0, 0, 10);
            tmrSearch.Start();
            // Kept stopped until SearchBus enables it.
            tmrSearch.IsEnabled = false;
            
            // Goes through the property, so the tmrRead interval set above becomes 1000 ms.
            ulReadInterval = 1000;

            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;

            // Each series starts with a placeholder point at (-1, -1). SetChartSeriesSource clears
            // it when a source is chosen.
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

            // Seeds the device list with this unit's own address, marked selected. SearchBus and
            // ClearDeviceToUploadList clear this entry again.
            ConnectedDevice cd = new ConnectedDevice();

            cd.sAddress = bDevAddr.ToString();
            cd.uiFwRevision = 0;
            cd.bSelected = true;

            DevReadBackData.DevicesConnectedList.Add(cd);
            
        }

        public override void SelectTab(byte bIdx)
        {
            ucDeviceTCP.SelectTab(bIdx);

            // bLastSelectedTab is kept on the base class as well as in the view.
            bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceTCP.GetSelectedTab();
        }

        public void SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
        {
            // The second argument is fixed to true. The current clear-errors flag is passed along,
            // which lets ClearErrors attach its request to this message.
            SerialCom_TCP3500_1048S545G.TxMsg_SetOutputVoltage(uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        public void SetStandByAllConnectedPS()
        {
            // The flag flips before the send. Starting from true, the first call sends false, the
            // second sends true, and so on.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            SerialCom_TCP3500_1048S545G.TxMsg_SetOutputVoltage(0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
            // The status word request lets UpdateStatusWord refresh the local flags from the
            // device's reply.
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);
        }


        /// <summary>
        /// Flips the local flag, rebuilds the whole control word from all flags, writes it, waits
        /// 100 ms and requests the status word. The return value is the requested state; the
        /// confirmed state arrives later through UpdateStatusWord.
        /// </summary>
        public bool SetStandBy()
        {
            UInt16 uiControlWord = 0;
            
            bStandByEn = !bStandByEn;
            uiControlWord = CreateControlWord(false);
           
            
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
            // Blocks the calling thread for 100 ms between the write and the status request.
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bStandByEn;
        }


        /// <summary>
        /// Follows the same pattern as SetStandBy, but for the inhibit flag, which becomes bit 1 of
        /// the word.
        /// </summary>
        public bool SetInhibit()
        {
            UInt16 uiControlWord = 0;

            bInhibitEn = !bInhibitEn;
            uiControlWord = CreateControlWord(false);


            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return bInhibitEn;
        }  
        
        public bool Set2Phase()
        {
            UInt16 uiControlWord = 0;
           
                // Both flags flip together. CreateControlWord encodes only b2PhaseEnRequest, in
                // bits 2 and 3, while b2PhaseEn is later replaced by status bit 7.
                b2PhaseEn = !b2PhaseEn;
                b2PhaseEnRequest = !b2PhaseEnRequest;
                uiControlWord = CreateControlWord(false);
            
           
                SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
                Thread.Sleep(100);
                SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return b2PhaseEn;
        }

        /// <summary>
        /// Sends the current flags with bit 15 set and flips no flag. It returns true whatever the
        /// device replies.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            UInt16 uiControlWord = 0;

            uiControlWord = CreateControlWord(true);

            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);

            return true;
        }

        public bool SetOVP()
        {
            UInt16 uiControlWord = 0;

            bOVPEn = !bOVPEn;
            uiControlWord = CreateControlWord(false);

            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
            Thread.Sleep(100);
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);


            return bOVPEn;
        }


        /// <summary>
        /// Bit 0 is standby, bit 1 inhibit, bit 2 the 2-phase request, bit 3 its inverse, bit 4
        /// OVP, and bit 15 save. For example, standby on, inhibit off, request off, OVP on and save
        /// on gives 0x0001 | 0x0008 | 0x0010 | 0x8000 = 0x8019. Exactly one of bits 2 and 3 is
        /// always set.
        /// </summary>
        private UInt16 CreateControlWord(bool bSave)
        {
            UInt16 uiControlWord = (UInt16)(0);

            uiControlWord |=Convert.ToUInt16( bStandByEn );
            uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);
            uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
            uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);
            uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);
            if (bSave == true)
                uiControlWord |= 1 << 15;

            return uiControlWord;
        }
        /// <summary>
        /// Sets the flag so that the next SetOutputVoltage carries the clear request, then sends
        /// the read-back Vref as the setpoint, so the output setting stays as it was. The flag is
        /// reset afterwards, so only this one message carries it.
        /// </summary>
        public bool ClearErrors()
        {
            bClearErrorsAllConnectedPS = true;
            // In one-shot mode no poll keeps Vref current, so it is requested here.
            // ExecuteRxedMessages processes only the oldest pending event, which is not
            // necessarily the Vref reply.
            if (ulReadInterval == 0)
            {
                ReadVout();
                ExecuteRxedMessages();
                Thread.Sleep(200);
            }
            SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);

            bClearErrorsAllConnectedPS = false;

            return true;
        }

        /// <summary>
        /// Copies status bits into the local flags: bit 5 is inhibit, bit 6 standby and bit 7
        /// 2-phase. For example, 0x00A0 sets inhibit true, standby false and 2-phase true. It
        /// returns true in every case.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            DevReadBackData.uiStatusWord = uiStatus;
            bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 1);
            bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 1);
            b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 1);

            return true;
        }

        /// <summary>
        /// Reads four big-endian 16-bit words from the first 8 bytes; a shorter array throws
        /// IndexOutOfRangeException. For example, bytes 0x12, 0x34 give the word 0x1234.
        /// </summary>
        public void UpdateDebugStatusWords(byte[] baStatus)
        {
            UInt16[] uiaTemp = new UInt16[4];

            for (int i = 0; i < 4; i++)
            {
                uiaTemp[i] = (UInt16)(baStatus[i * 2] << 8);
                uiaTemp[i] += baStatus[i * 2 + 1];
            }

            DevReadBackData.uiaDebugStatusWords = uiaTemp;
        }


        /// <summary>
        /// Appends one row per byte, with address bAddress + i computed as an int, so 224 + 31
        /// gives "255" with no byte wrap. For example, start 32 with bytes {0x41, 0x0A} gives rows
        /// "32"/"41"/"65" and "33"/"A"/"10"; hex is not zero-padded. Rows go in arrival order, so
        /// the index matches the address only when pages arrive in ascending order from 0.
        /// </summary>
        public void AddEepromData(byte[] baStatus, byte bAddress)
        {

            for (int i = 0; i < baStatus.Length; i++)
            {
                EepromData EepromData_temp = new EepromData();

                EepromData_temp.sAddress = (bAddress + i).ToString();
                EepromData_temp.sValHex = baStatus[i].ToString("X");
                // Convert.ToChar on a byte yields the character with that code, so control bytes
                // appear as non-printing characters.
                EepromData_temp.sValAscii = Convert.ToChar(baStatus[i]).ToString();
                EepromData_temp.sValDec = baStatus[i].ToString();

                this.EepromData.EepromContent.Add(EepromData_temp);
            }

        }

        /// <summary>
        /// Replaces the row at index bAddress with a fresh object. An address at or beyond the
        /// current row count is ignored, so nothing is added to a short table.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {

            if (bAddress < this.EepromData.EepromContent.Count)
            {
                EepromData EepromData_temp = new EepromData();

                EepromData_temp.sAddress = bAddress.ToString();
                EepromData_temp.sValHex = bVal.ToString("X");
                EepromData_temp.sValAscii = Convert.ToChar(bVal).ToString();
                EepromData_temp.sValDec = bVal.ToString();

                this.EepromData.EepromContent[(int)bAddress] = EepromData_temp;
            }
        }

        public bool ImportEepromTable(string sFileName)
        {

            // The table is cleared before the file is opened, so any failed import leaves it
            // empty.
            this.EepromData.EepromContent.Clear();

            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false) == true)
            {
                EepromFile.ReadData();

                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    return false;

                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        EepromData EepromData_temp = new EepromData();

                        EepromData_temp.sAddress = EepromFile.saAddress[i];
                        // Convert.ToByte parses the file's decimal text. Non-numeric text or a
                        // value above 255 throws, which the catch below turns into an empty table
                        // and a false result. For example, "200" yields hex "C8", while sValDec
                        // keeps the text exactly as read.
                        EepromData_temp.sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X");
                        EepromData_temp.sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString();
                        EepromData_temp.sValDec = EepromFile.saValue[i];

                        this.EepromData.EepromContent.Add(EepromData_temp);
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

        /// <summary>
        /// Writes the header, then one line per table row. Only columns 0, 5 and 6 of
        /// saFileEepromLineValues (address, hex, decimal) are set per row; the other columns keep
        /// whatever they already hold. An exception while writing returns false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;

       
            if (EepromFile.OpenFile(true) == true)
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
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Stores one channel reading in up to three places: the numeric monitor array used by
        /// charts and the log, the display string in DevReadBackData, and a per-channel column of
        /// saFileLogValues while logging is on. Inside this method bDevAddr is the parameter, the
        /// address the reply came from, not the field. Unknown channels reach the default case and
        /// change nothing.
        /// </summary>
        public void UpdateReadValue(byte bChannel, UInt16 uiValue,byte bDevAddr)
        {
            switch (bChannel)
            {
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L12_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiValue;
                       
                        DevReadBackData.uiVinL1 = uiValue.ToString();
                        
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[1].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L23_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiValue;
                      
                        DevReadBackData.uiVinL2 = uiValue.ToString();
                        
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[2].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L31_Value:
                    {

                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiValue;
                       
                        DevReadBackData.uiVinL3 = uiValue.ToString();
                        
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[3].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L12_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal =  uiValue;
                       
                        DevReadBackData.uiFreqL1 =  uiValue.ToString();
                       
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[4].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L23_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiValue;
                      
                        DevReadBackData.uiFreqL2 = uiValue.ToString();
                      
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[5].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L31_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiValue;
                       
                        DevReadBackData.uiFreqL3 = uiValue.ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[6].sVal = uiValue.ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vout_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal = uiValue/1000;
                        
                        // Vout and Vint are divided by 1000.0 for display and Iout by 100.0. For
                        // example, a raw Vout of 48250 displays as "48.25".
                        DevReadBackData.uiVout = (uiValue / 1000.0).ToString();
                        
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[8].sVal = (uiValue / 1000.0).ToString();

                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Iout_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = uiValue / 100;
                       
                        DevReadBackData.uiIout = (uiValue/100.0).ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[9].sVal = (uiValue / 100.0).ToString();
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vint_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = uiValue /1000;
                        
                        DevReadBackData.uiVint = (uiValue / 1000.0).ToString();
                                                

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[11].sVal = (uiValue / 1000.0).ToString();
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Pout_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = uiValue;
                        
                        DevReadBackData.uiPout =  uiValue.ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[10].sVal = uiValue.ToString();
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Tamb_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = uiValue;
                        
                        DevReadBackData.uiTamb = uiValue.ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[7].sVal = uiValue.ToString();
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G. eChannel.eChannel_Tsec_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = uiValue;
                       
                        DevReadBackData.uiTsec = uiValue.ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[13].sVal = uiValue.ToString();
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vref_Value:
                    {
                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal =  uiValue;

                        DevReadBackData.uiVref = uiValue.ToString();

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[12].sVal = uiValue.ToString();
                        break;
                    }
                // The error, warning and control words keep their raw numeric value and are not
                // added to the monitor array, so they are never charted.
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ErrorIndicator1:
                    {
                        DevReadBackData.uiErrorIndicator1 = uiValue;

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[15].sVal = uiValue.ToString();

                        break;
                    }

                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ErrorIndicator2:
                    {
                        DevReadBackData.uiErrorIndicator2 = uiValue;

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[16].sVal = uiValue.ToString();

                        break;
                    }

                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_WarningIndicator:
                    {
                        DevReadBackData.uiWarningIndicator = uiValue;

                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[17].sVal = uiValue.ToString();

                        break;
                    }

                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord:
                    {
                        DevReadBackData.uiControlWord = uiValue;
                       
                        if (bEnableLogToFile)
                            LogToFile.saFileLogValues[18].sVal = uiValue.ToString();

                        break;
                    }

                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eFwRev:
                    {
                        if (bSearchEnabled == false)
                        {
                            // The revision is split into three parts: the high nibble of the low
                            // byte, the low nibble of the low byte, and the high byte. For
                            // example, 0x0312 formats as "1.2.3".
                            DevReadBackData.sFWrev =(((uiValue & 0xf0) >> 4)).ToString() + "." + ((uiValue & 0x0f)).ToString() + "." + (((uiValue & 0xff00) >> 8)).ToString();
                        }
                        else
                        {

                            // During a search each reply becomes a new unselected list entry
                            // holding the raw revision and the replying address. Two replies from
                            // the same address would add two entries.
                            ucDeviceTCP.UpdateStatusLog("Device Address : " + bDevAddr.ToString() + "         Fw Rev: " + (((uiValue & 0xf0) >> 4)).ToString() + "." + ((uiValue & 0x0f)).ToString() + "." + (((uiValue & 0xff00) >> 8)).ToString() , 1);

                            ConnectedDevice cd = new ConnectedDevice();
                            
                            cd.sAddress = bDevAddr.ToString();
                            cd.uiFwRevision = uiValue;
                            cd.bSelected = false;

                            DevReadBackData.DevicesConnectedList.Add(cd);
                            
                            bAddressToSearchWithReplyReceived = bDevAddr;
                        }
                        break;
                    }
                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eDebugChan:
                    {
                        DevReadBackData.sDebug = uiValue.ToString();
                        break;
                    }

                case (byte)SerialCom_TCP3500_1048S545G.eChannel.eSelectedBusAddress:
                    {
                        
                        if (bDevAddr == (byte)uiValue)
                        {
                            bDevAddr = (byte)uiValue;
                        }
                        else
                        {
                            bDevAddr = 0;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Pointers 0 to 16 are accepted and higher ones are ignored; the array must hold at least
        /// 17 elements. The array is fetched, changed and assigned back so that the property setter
        /// runs.
        /// </summary>
        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {

            if (bCalibrPointer < 17)
            {
                UInt16[] uiaTemp = DevReadBackData.uiaCalibrationConstantsValues;
                uiaTemp[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaTemp;
            }          
        }
        /// <summary>
        /// Returns false without sending anything when serial communication is disabled. In
        /// continuous mode it enables tmrRead and performs the first read at once. Otherwise it
        /// reads once and closes the log straight away.
        /// </summary>
        public bool ReadDeviceData()
        {
            if (SerialCom_TCP3500_1048S545G.bSerialComEnabled == false)
                return false;

            if (bReadEndless == true && ulReadInterval >0) // continous reading
            {
                tmrRead.IsEnabled = true;
                if (bEnableLogToFile)
                    LogToFile.OpenFile(true);
                ChartLogInit();
                ReadAllData();
            }
            else // reading once
            {
                if (bEnableLogToFile)
                    LogToFile.OpenFile(true);
                ReadAllData();
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }

            return true;
        }

        /// <summary>
        /// tmrRead is not stopped here. Its next tick sees bReadEndless false, disables itself and
        /// skips the read.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
            
            if(bEnableLogToFile)
                LogToFile.CloseFile();
           
        }

        /// <summary>
        /// Charts and the log are updated before the new requests go out. The data plotted and
        /// logged on each call is therefore what arrived since the previous call. The requests for
        /// 18 channels plus the status word produce up to 19 replies, which the 10 ms drain needs
        /// at least 190 ms to process.
        /// </summary>
        public void ReadAllData()
        {
            // Each axis is sized from the time base and peak reached by the earlier UpdateChart
            // call. The double time base is truncated to whole seconds by the UInt16 cast.
            ucDeviceTCP.UpdateChart1Axis((UInt16)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((UInt16)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((UInt16)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);
            UpdateChart();
            LogDataToFile();


            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L12_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L23_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vin_L31_Value, 0, 0);        
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L12_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L23_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Freq_L31_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vout_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Iout_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Pout_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vref_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vint_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ErrorIndicator1, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ErrorIndicator2, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Tamb_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Tsec_Value, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_WarningIndicator, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, 0, 0);
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eDebugChan, 0, 0);


            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, 0xffff);
        }

        /// <summary>
        /// Requests the Vref channel, waits 200 ms and returns the string currently held in uiVref.
        /// That string changes only when ExecuteRxedMessages processes the reply.
        /// </summary>
        public string ReadVout()
        {

            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_Vref_Value, 0, 0);
            Thread.Sleep(200);

            return DevReadBackData.uiVref;
        }
        /// <summary>
        /// Column 0 gets the current time, and columns 1 to 13 get the monitor values in
        /// eReadbackValueIdx order. An exception while filling is swallowed, and WriteData still
        /// writes whatever was filled.
        /// </summary>
        public void LogDataToFile()
        {
            
            if(bEnableLogToFile)
            {
                LogToFile.saLogFileData[0] = Convert.ToString(System.DateTime.Now);

                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                    {
                        LogToFile.saLogFileData[i + 1] =  saMonitorReadBackValues[i].uiVal.ToString();
                    }
                }
                catch { }

                LogToFile.WriteData();
            }
        }
        /// <summary>
        /// Enabling always replaces the log object, but sets the header and the flag only when
        /// ExistFile reports the path as existing. Disabling clears the flag before closing, so
        /// guarded code stops touching the object before it is set to null.
        /// </summary>
        public void EnableLog(bool bEnable,string path, string extension)
        {
            if (bEnable == true)
            {
                LogToFile = new LogFile_TCP3500_1048S545G(path, extension);

                if (LogToFile.ExistFile(path) == true)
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
            // Serial communication is enabled first so that the request can go out. sFWrev is
            // cleared so the old revision is not shown while the reply is pending.
            SerialCom_TCP3500_1048S545G.EnableSerialCom(true);
           
            DevReadBackData.sFWrev = "";
            
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eFwRev, 0, 0);
      
        }
        /// <summary>
        /// Changes only the local address; nothing is sent to the device.
        /// </summary>
        public void SetAddressForGUI(byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            string sInfo = "";

            sInfo = Environment.NewLine +
                     "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine +
                     System.Environment.NewLine +
                     "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                     "   Output Current :                    73A         " + Environment.NewLine +
                     "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + System.Environment.NewLine +
            
                     "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                     "                                       0 - 70°C of ambient ";
         

            return sInfo;
        }

        /// <summary>
        /// Encodes a bit number as a 16-bit argument, with bBit / 16 in the high byte and bBit % 16
        /// in the low byte. For example, bit 21 gives (1 &lt;&lt; 8) + 5 = 0x0105.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit) 
        {
            SerialCom_TCP3500_1048S545G.TxMsg_GetStatusWord(bDevAddr, (UInt16)(((bBit / 16) << 8) + (bBit % 16)));
        }

        public void ResetAddress()
        {
            // Sent to bus address 0 rather than this unit's address.
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(0, (byte)SerialCom_TCP3500_1048S545G.eChannel.eResetBusAddress, DEV_ADDRESS_RESET_KEY, 0x80);
        }

        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes before the message is sent. The message goes to address 0
            // and carries the new address as its data.
            bDevAddr = (byte)uiPSAddr;
            SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(0, (byte)SerialCom_TCP3500_1048S545G.eChannel.eSelectedBusAddress, bDevAddr, 0x80);
        }

        /// <summary>
        /// Clears the table, then asks for each 32-byte page at offsets 0, 32, ..., 224, waiting
        /// 100 ms between requests. The rows are filled later, as replies are drained through
        /// AddEepromData.
        /// </summary>
        public void ReadEeprom()
        {
            byte[] baData = new byte[0];

            EepromData.EepromContent.Clear();
            for (int i =0;i< (DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES);i++)
            {
                SerialCom_TCP3500_1048S545G.TxMsg_GetEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), 16, baData, bCustomerOnly);
                Thread.Sleep(100);
            }


        }

        /// <summary>
        /// Sends the table in blocks of 16 rows at offsets 0, 16, 32 and so on, waiting 100 ms
        /// after each. Only full blocks are sent: with 40 rows, Count / 16 = 2 blocks covering rows
        /// 0 to 31. Each sValDec is parsed by Convert.ToByte, so text that is not a byte value
        /// throws. It returns false only for an empty table.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            Byte[] baDataByte = new byte[16];

            if (EepromData.EepromContent.Count>0)
            {
                Eeprom TempEeprom = new Eeprom();
                TempEeprom.EepromContent = EepromData.EepromContent;

                for (int j = 0; j < (TempEeprom.EepromContent.Count / 16); j++)
                {
                    for (int i = 0; i < baDataByte.Length; i++)
                    {
                        baDataByte[i] = Convert.ToByte(TempEeprom.EepromContent[i + 16*j].sValDec);
                    }
                    if (bCustomerOnly == true)
                    {
                        SerialCom_TCP3500_1048S545G.TxMsg_GetEepromData(bDevAddr, (byte)(16 * j), (UInt16)(baDataByte.Length / 2), baDataByte, bCustomerOnly);
                    }
                    else
                    {
                        SerialCom_TCP3500_1048S545G.TxMsg_GetEepromData(bDevAddr, (byte)(16 * j), (UInt16)(baDataByte.Length / 2), baDataByte, bDebugCustomerOnly);
                    }
                    Thread.Sleep(100);
                }
                return true;
            }

            return false;
        }

        public void ClearEeprom()
        {


            // Eight writes of 32 bytes of 0xFF at offsets 0, 32, ..., 224, waiting 100 ms after
            // each, cover all 256 bytes.
            Byte[] baDataByte = new byte[32];

            for (int i =0;i<baDataByte.Length;i++)
            {
                baDataByte[i] = 0xff;
            }
            for (int j=0;j<8;j++)
            {
                SerialCom_TCP3500_1048S545G.TxMsg_GetEepromData(bDevAddr, (byte)(32 * j), (UInt16)(baDataByte.Length / 2), baDataByte, bCustomerOnly);
                Thread.Sleep(100);
            }

        }

        public void ChartLogInit()
        {
        }

        /// <summary>
        /// uiChartIdx is 1-based, from 1 to 3. The series is emptied, including the (-1, -1)
        /// placeholder, and its time base and peak restart from 0. A negative iReadbackValueIdx
        /// leaves the series enabled but unplotted.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx,Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }


        /// <summary>
        /// Each call adds one point to every enabled chart with a non-negative source, advancing
        /// its x value by the poll period in seconds. For example, at 500 ms the points fall at
        /// 0.5, 1.0, 1.5 and so on. While uiSeriesLength is still 0, every added point is followed
        /// by a removal, so the series never grows.
        /// </summary>
        public void UpdateChart()
        {
            double dReadIntervalInSeconds = ulReadInterval/1000.0;

                    GC.Collect();

                    if (saChartSeries[0].bSeriesEnabled == true && saChartSeries[0].iSeriesSourceValIdx>=0)
                    {                        
                        saChartSeries[0].uiChartTimeBase += dReadIntervalInSeconds;
                        saChartSeries[0].series.Add(new KeyValuePair<double, double>(saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal));
                        if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                        {
                            saChartSeries[0].series.RemoveAt(0);
                        }

                        // Whenever the reading exceeds the stored peak, the peak becomes the
                        // reading plus one, truncated to ushort. For example, a reading of 48 sets
                        // the peak to 49.
                        if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal)
                            saChartSeries[0].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                    }
                    if (saChartSeries[1].bSeriesEnabled == true && saChartSeries[1].iSeriesSourceValIdx>=0)
                    {                        
                        saChartSeries[1].uiChartTimeBase += dReadIntervalInSeconds;
                        saChartSeries[1].series.Add(new KeyValuePair<double, double>(saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal));
                        if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                        {
                            saChartSeries[1].series.RemoveAt(0);
                        }
                        if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal)
                            saChartSeries[1].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);

                    }
                    if (saChartSeries[2].bSeriesEnabled == true && saChartSeries[2].iSeriesSourceValIdx>=0)
                    {
                        saChartSeries[2].uiChartTimeBase += dReadIntervalInSeconds;
                        saChartSeries[2].series.Add(new KeyValuePair<double, double>(saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal));
                        if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                        {
                            saChartSeries[2].series.RemoveAt(0);
                        }
                        if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal)
                            saChartSeries[2].uiMaxValue = (ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                    }
        }
        

        /// <summary>
        /// Sets the point cap to the chart range in seconds divided by the poll period, plus 10
        /// percent. For example, 60 s at 500 ms gives 60000 / 500 = 120, then 120 * 110 / 100 =
        /// 132. With a period of 0 the cap is left unchanged. Surplus oldest points are then
        /// removed; a series of 200 points loses 68.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)((UInt32)(uiChartRange * 1000) / ulReadInterval * 110 / 100);
            }

            UInt16 uiOldestIndex = (UInt16)saChartSeries[uiChartIdx - 1].series.Count;

            // The bound is computed as an int, so when the series is already shorter than the cap
            // the loop runs zero times.
            for (int i = 0; i < (uiOldestIndex - saChartSeries[uiChartIdx - 1].uiSeriesLength); i++)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }

        }

        public void ReadCalibrationConsts()
        {
        }

        /// <summary>
        /// The final argument 0x80 is the same one the control-word writes use. The read requests
        /// in ReadAllCalibrationData pass 0 instead.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S545G.TxMsg_GetCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            SerialCom_TCP3500_1048S545G.TxMsg_GetCalibrationData(this.bDevAddr, (byte)uiCalibrPointer, uiData, 0x80);
        }

        public void WriteCalibrationConstToEeprom()
        {
           SerialCom_TCP3500_1048S545G.TxMsg_GetCalibrationData(this.bDevAddr, (byte)0xff, 0, 0x80);
        }

        /// <summary>
        /// Sends one request per array element, with no delay between them. UpdateCalibrationData
        /// later ignores replies for pointers 17 and above.
        /// </summary>
        public void ReadAllCalibrationData()
        {
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_TCP3500_1048S545G.TxMsg_GetCalibrationData(this.bDevAddr, (byte)i, 0, 0);
            }
        }            
        
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The enable state is copied from the flag first. Once bReadEndless is cleared, this
            // tick disables the timer and the read below is skipped.
            tmrRead.IsEnabled = bReadEndless;

            if(bReadEndless)
            ReadAllData();
        }



        public void Read(UInt16 uiVoltage)
        {
            UInt32 uiX = 1;

            do
            {
                if (uiVoltage == 1024)
                {
                    uiVoltage = 200;
                }
                else
                {
                    uiVoltage = 1024;
                }

                SerialCom_TCP3500_1048S545G.TxMsg_SetOutputVoltage(uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                uiX++;
            } while (uiX == 1);
        }
        /// <summary>
        /// Producer side of the ring buffer. Only the head moves here and only the tail moves in
        /// ExecuteRxedMessages; the index wraps from 19 back to 0. A full ring drops the new event.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // For example, with the head at 19 and the tail at 0, (19 + 1) % 20 = 0 equals the
            // tail, so the event is discarded.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // The array reference itself is queued, not a copy of its bytes.
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                bDeviceRxMsgEventsBufHead = 0;
            }

        }

        /// <summary>
        /// Processes at most one event per tick. Once bRxMsgExecuteThreadEnable is false the timer
        /// stops itself, and nothing in this class restarts it.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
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
            /// Stops draining and polling. Events already queued stay in the ring until
            /// ExecuteRxedMessages runs again.
            /// </summary>
            public void StopExecuteRxedMessage()
            {
                tmrExecuteRxedData.Stop();
                tmrRead.Stop();
            }

           /// <summary>
           /// Handles only the event at the tail, then advances the tail. Unknown IDs, and
           /// bootloader replies that have no bootloader object, are therefore consumed and
           /// discarded. An empty ring (head equal to tail) does nothing.
           /// </summary>
           public void ExecuteRxedMessages()
           {
                byte bChannel = 0;
                UInt16 uiValue = 0;
                UInt16 uiStatus = 0;
                byte bCalibrPointer = 0;
                
                if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
                 {
                    switch (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bEventID)
                    {
                       case (byte)eRxMsgEvents.eEvtSendStatusWord:
                            {

                                // The status reply yields both the debug words and the main status
                                // word; the local flags are refreshed from the main word.
                                UpdateDebugStatusWords(SerialCom_TCP3500_1048S545G.RxMsg_SendStatusWord(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus));
                                UpdateStatusWord(uiStatus);

                                break;
                            }
                        case (byte)eRxMsgEvents.eEvtSendChannelVal:
                            {
                                    // Every channel reply also carries a status word, so each
                                    // polled value refreshes the local flags. That status word
                                    // also goes into log column 14.
                                    uiValue = SerialCom_TCP3500_1048S545G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out uiStatus, out bChannel);
                                    UpdateStatusWord(uiStatus);
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[14].sVal = uiStatus.ToString();

                                    UpdateReadValue(bChannel, uiValue, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress);

                                    break;
                             }

                                 
                        case (byte)eRxMsgEvents.eEvtBldReply:
                            {

                                if (Bootloader != null || BootloaderBroadcast != null)
                                {
                                    // Which object gets the reply is chosen by bBroadCastEnabled.
                                    // The broadcast object also receives the sender address.
                                    if (!bBroadCastEnabled)
                                    {
                                        if(Bootloader!= null)
                                            Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    }
                                    else
                                    {
                                        BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                    }
                                }

                                break;
                            }
                        case (byte)eRxMsgEvents.eEvtSendEepromData:
                            {
                                // For EEPROM replies the bChannel out value carries the page's
                                // start address, which AddEepromData uses to number the rows.
                                AddEepromData(SerialCom_TCP3500_1048S545G.RxMsg_SendEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, 
                                                                                               out uiStatus , out bChannel), bChannel);

                                UpdateStatusWord(uiStatus);

                                break;
                            }
                        case (byte)eRxMsgEvents.eEvtSendCalibrationData:
                            {
                                // The out pointer selects the slot in the calibration array;
                                // UpdateCalibrationData ignores pointers from 17 upward.
                                uiValue = SerialCom_TCP3500_1048S545G.RxMsg_SendCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData,out uiStatus, out bCalibrPointer);
                                UpdateCalibrationData(uiValue, bCalibrPointer);
                                UpdateStatusWord(uiStatus);
                                break;
                            }
                        default:
                            break;
                    }

                    bDeviceRxMsgEventsBufTail++;
                    if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    {
                        bDeviceRxMsgEventsBufTail = 0;
                    }
                }

           }


        //-----GUI updates ---

        public override void DoEvents()
        {
            ucDeviceTCP.DoEvents();

            
        }

        /// <summary>
        /// Continuous reading is stopped first, and the view's ReadBackEnable is called. The serial
        /// calls below act on the static SerialCom_TCP3500_1048S545G class, so disabling it and
        /// clearing its transmit buffer and thread flags affects every device using that class.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                ReadDeviceDataStop();
                ucDeviceTCP.ReadBackEnable();
            }
           
            
            SerialCom_TCP3500_1048S545G.EnableSerialCom(false);
            SerialCom_TCP3500_1048S545G.ResetTxBuffer();           

            SerialCom_TCP3500_1048S545G.bReadThreadEnable = false ;
            SerialCom_TCP3500_1048S545G.bWriteThreadEnable = false ;
        }
        /// <summary>
        /// Shuts down the shared serial layer like StopCommunication, but leaves its transmit
        /// buffer as it is. Errors while closing the log are swallowed.
        /// </summary>
        public override void Close()
        {
            SerialCom_TCP3500_1048S545G.EnableSerialCom(false);

            SerialCom_TCP3500_1048S545G.bReadThreadEnable = false;
            SerialCom_TCP3500_1048S545G.bWriteThreadEnable = false;

            try
            {
                if (bEnableLogToFile)
                    LogToFile.CloseFile();
            }
            catch { }
        }
        public override void EnableCommunication()
        {
            // The serial layer is enabled before the base class is called.
            SerialCom_TCP3500_1048S545G.EnableSerialCom(true);

            base.EnableCommunication();

        }
        /// <summary>
        /// Does nothing while a search is already running. Otherwise it stops communication on all
        /// devices, waits 500 ms, re-enables only this one and starts probing from address 0. The
        /// device list, including this unit's own entry, is emptied so it holds only search hits.
        /// </summary>
        public void SearchBus()
        {
            if (bSearchEnabled == false)
            {
                DeviceManager.StopCommunicationAllDevices();
                Thread.Sleep(500);
                this.EnableCommunication();

                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 0;
                
                ucDeviceTCP.UpdateStatusLog("Searching Bus :",1);

                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // A probe goes out only on ticks where SerialCom reports bRxEnable as false; other
            // ticks pass without advancing.
            if (bSearchEnabled == true && SerialCom_TCP3500_1048S545G.bRxEnable == false)
            {
                if (bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bAddressToSearch, (byte)SerialCom_TCP3500_1048S545G.eChannel.eFwRev, 0, 0);
                    bAddressToSearch++;

                    // Progress is the next address times 100 / 127. After probing address 0 it
                    // shows 0, and after address 127 it shows 128 * 100 / 127 = 100 in integer
                    // arithmetic.
                    ucDeviceTCP.UpdateProgressBar((UInt16)((bAddressToSearch * 100) / (128 -1)));

                }
                else if (bAddressToSearch < 150)
                {
                    // Addresses 128 to 149 send nothing, giving 22 extra ticks, at least 220 ms,
                    // for late replies before the final phase.
                    bAddressToSearch++;

                }
                else
                {
                    // While replies are still expected the timer keeps ticking, so later eFwRev
                    // replies are still added as search results before the search ends.
                    if (SerialCom_TCP3500_1048S545G.NoMoreMessagesExpected() == false)
                    {
                        return;
                    }
                    // Clearing both the flag and the timer ends the search. eFwRev replies after
                    // this point update sFWrev instead of the list.
                    bSearchEnabled = false;
                    tmrSearch.IsEnabled = false;

                    ucDeviceTCP.UpdateStatusLog("", 1);
                    ucDeviceTCP.UpdateStatusLog("Search Results :"+DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                    ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);

                }
            }
        }

        /// <summary>
        /// Builds a word from the first 16 bools, with bit i taken from element i; a shorter array
        /// throws. For example, only elements 0 and 3 true gives 0x0009. The word goes to every
        /// listed address, parsed from sAddress with Convert.ToByte, or only to this unit's
        /// address.
        /// </summary>
        public void CreteControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            UInt16 uiControlWord = 0;
           
           for (int i = 0;i<16;i++)
           {
               uiControlWord = (UInt16)(uiControlWord | Convert.ToUInt16(bControlWordBits[i]) << i);
           }

           ucDeviceTCP.UpdateStatusLog("--------------------", 1);
           ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);

           if (bSetToAllDevices == true)
           {
               for (int i2 = 0; i2 < DevReadBackData.DevicesConnectedList.Count; i2++)
               {
                   ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i2].sAddress, 1);

                   SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i2].sAddress), (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
               }
           }
           else
           {
               ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);

               SerialCom_TCP3500_1048S545G.TxMsg_GetChnannelVal(bDevAddr, (byte)SerialCom_TCP3500_1048S545G.eChannel.eChannel_ControlWord, uiControlWord, 0x80);
           }

           ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        
        }

        /// <summary>
        /// Appends an unselected entry with revision 0 and does not check for duplicates. RunUpload
        /// sends to every address in the list.
        /// </summary>
        public void AddDeviceToUploadList(byte bAddress)
        {
            ConnectedDevice cd = new ConnectedDevice();

            cd.sAddress = bAddress.ToString();
            cd.uiFwRevision = 0;
            cd.bSelected = false;

            DevReadBackData.DevicesConnectedList.Add(cd);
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
        /// Stops every registered device and clears the shared transmit buffer after each one.
        /// Because bBroadCastEnabled is set to true just before the check, the broadcast path is
        /// taken, using the addresses in DevicesConnectedList in list order.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; i++)
            {
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048S545G.ResetTxBuffer();
            }
            
            this.bBroadCastEnabled = true;
            this.EnableCommunication();


            if (bBroadCastEnabled == false)
            {

                Bootloader.StartFWUpload(this.bDevAddr);
            }
            else
            {
                Byte[] baDeviceAddr = new byte[DevReadBackData.DevicesConnectedList.Count];
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++ )
                {
                    // Each sAddress must parse as a byte; otherwise Convert.ToByte throws before
                    // the upload starts.
                    baDeviceAddr[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                }

                BootloaderBroadcast.StartFWUpload(baDeviceAddr);
            }
        }

        /// <summary>
        /// Stops communication before telling the active bootloader object to abort. Which object
        /// that is depends on bBroadCastEnabled.
        /// </summary>
        public void BreakUpload()
        {
            if (bBroadCastEnabled == false)
            {
                StopCommunication();
                Bootloader.BreakUpload();
            }else
            {
                StopCommunication();
                BootloaderBroadcast.BreakUpload();
            }
            // Cleared only when a single-unit bootloader exists, so later bootloader replies are
            // routed to it and a later Break never selects a missing one.
            if (Bootloader != null)
                bBroadCastEnabled = false;
        }

        /// <summary>
        /// A period of 0 also ends continuous mode, so tmrRead disables itself on its next tick.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            ulReadInterval = ulSetReadInterval;
            if (ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }
    }
}
