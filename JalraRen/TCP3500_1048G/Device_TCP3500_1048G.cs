/*
 * Models one power supply unit on a shared serial bus and drives it through the static
 * SerialCom_TCP3500_1048G helpers. The setter methods build frames for output voltage, control
 * word, address, EEPROM and calibration, and ReadAllData requests every monitored channel in one
 * burst. Replies come in through AddRxedEvent, which queues them in a fixed ring. On each 10 ms
 * tick, tmrExecuteRxedData applies the oldest queued reply to DevReadBackData, the monitor values,
 * the log row or a bootloader. tmrRead repeats ReadAllData at ulReadInterval while bReadEndless is
 * set, and tmrSearch walks the bus addresses during a search. Many senders pause with
 * Thread.Sleep, which blocks the caller while replies are expected.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using System.Linq;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// The TCP3500-1048G power supply (3500 W, 48 V): the device behind ucDevice_TCP3500_1048G.
    /// Its protocol, channel table and screen follow those of Device_TCP3500_H048G.
    /// ChartSeries, MonitorReadBackValue, saMonitorReadBackValues and sReadIntervals come from
    /// Device_Template.
    /// </summary>
    public class Device_TCP3500_1048G : Device_Template
    {
        /// <summary>
        /// Assigned from outside. ExecuteRxedMessages passes bootloader replies to it only while
        /// bBroadCastEnabled is false, and only when it is not null.
        /// </summary>
        public Bootloader_TCP3500_1048G Bootloader;
        /// <summary>
        /// Gets bootloader replies together with the sender address while bBroadCastEnabled is set.
        /// RunUpload calls StartFWUpload on it without a null check, so it must be assigned before
        /// an upload starts.
        /// </summary>
        public Bootloader_TCP3500_1048G_Broadcast BootloaderBroadcast;
        /// <summary>
        /// EnableLog(true) replaces this instance with one built for the chosen path.
        /// ExecuteRxedMessages fills its saFileLogValues column by column, and LogDataToFile writes
        /// them out as one row.
        /// </summary>
        public LogFile_TCP3500_1048G LogToFile = new LogFile_TCP3500_1048G();
        /// <summary>
        /// Shared by ImportEepromTable and ExportEepromTable. Each of them sets sFilePath before
        /// opening, so the last call decides which file it points to.
        /// </summary>
        public EepromFile_TCP3500_1048G EepromFile = new EepromFile_TCP3500_1048G();
        /// <summary>
        /// Bound data for the screen: read-back strings, status and error words, calibration
        /// constants and debug words. It also holds the connected-unit list, which the search fills
        /// and which the control word broadcast and the upload use.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        /// <summary>
        /// The EEPROM view as a list with one row per byte. ReadEeprom replies, ImportEepromTable
        /// and the edit view fill it, and WriteEeprom sends it back.
        /// </summary>
        public Eeprom EepromData = new Eeprom();

        /// <summary>
        /// One series per chart on the screen. The array index is the 1-based chart number minus
        /// one, the convention used by SetChartSeriesSource and SetSeriesLength.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[3]{
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
            new ChartSeries(new ObservableCollection<KeyValuePair<double, double>>(), 0, 0, false),
        };

        /// <summary>
        /// Indexes into saMonitorReadBackValues; the screen lists the values in this order.
        /// </summary>
        public enum eReadbackValueIdx : int
        {
            /// <summary>
            /// Must keep the order of the names built in DeviceInitialize, because each value
            /// indexes saMonitorReadBackValues and chart series choose their source by it. eVinL12
            /// is 0 and eTsec is 12.
            /// </summary>
            eVinL12 = 0, eVinL23, eVinL31, eFreqL12, eFreqL23, eFreqL31, eTamb, eVout, eIout, ePout, eVint, eVref, eTsec
        }

        /// <summary>
        /// Stays false for single reads. tmrRead_Tick copies it into tmrRead.IsEnabled on every
        /// tick, so clearing it ends the read loop.
        /// </summary>
        private bool _bReadEndless = false;
        /// <summary>
        /// Read interval in ms. 0 is poll mode: ReadDeviceData then reads once, and SetSeriesLength
        /// keeps the old series length.
        /// </summary>
        private UInt32 _ulReadInterval;
        public bool bReadEndless { get { return this._bReadEndless; } set { this._bReadEndless = value; } }
        /// <summary>
        /// The setter also sets tmrRead.Interval, so a new interval retimes a running read loop at
        /// once. A value of 0 gives the timer a zero interval.
        /// </summary>
        public UInt32 ulReadInterval { get { return this._ulReadInterval; } set { this._ulReadInterval = value; tmrRead.Interval = TimeSpan.FromMilliseconds(this._ulReadInterval); } }

        /// <summary>
        /// Local copies of the control bits. The Set... methods toggle them and CreateControlWord
        /// packs them. UpdateStatusWord overwrites stand by, inhibit and 2 phase from each status
        /// reply, so the next toggle starts from the device state.
        /// </summary>
        private bool bStandByEn = false;
        private bool bInhibitEn = false;
        private bool b2PhaseEn = false;
        /// <summary>
        /// Only Set2Phase changes this flag. CreateControlWord sends it as the 2 phase bit and its
        /// inverse as the 3 phase bit, while a status reply overwrites b2PhaseEn but leaves this
        /// flag as it is.
        /// </summary>
        private bool b2PhaseEnRequest = false;
        /// <summary>
        /// Not taken from the status word; only SetOVP changes it.
        /// </summary>
        private bool bOVPEn = false;
        /// <summary>
        /// True only while ClearErrors runs. Every voltage frame carries it, so the clear request
        /// goes out together with the stored Vout reference.
        /// </summary>
        private bool bClearErrorsAllConnectedPS = false;
        /// <summary>
        /// Starts true, so the first SetStandByAllConnectedPS call sends the output disabled and
        /// the second sends it enabled.
        /// </summary>
        private bool bOutputEnAllConnectedPS = true;
        /// <summary>
        /// EnableLog sets it only when the log file exists. ReadDeviceData, LogDataToFile,
        /// ReadDeviceDataStop and Close check it before touching LogToFile.
        /// </summary>
        private bool bEnableLogToFile = false;
        private bool bCustomerOnly = false;     // EEPROM of the customer part only (field updater) or the whole EEPROM (factory)
        /// <summary>
        /// Toggled by EnableCalibrationMode and never read back from the unit. It starts false, so
        /// the first call sends the unlock code.
        /// </summary>
        private bool bCalibrationModeEnabled;

        /// <summary>
        /// True while a broadcast upload runs: SerialCom_TCP3500_1048G then passes every reply to this device.
        /// </summary>
        public bool bBroadCastEnabled = false;
        /// <summary>
        /// True while the bus search runs: SerialCom_TCP3500_1048G then passes every reply to this device.
        /// </summary>
        public bool bSearchEnabled = false;
        /// <summary>
        /// Next address tmrSearch asks. It counts 1..127 while requests go out, then up to 150 as
        /// idle ticks before the search can end.
        /// </summary>
        private byte bAddressToSearch;
        /// <summary>
        /// Set by the Monitor tab: the output voltage also goes out on the second COM port (COMport2).
        /// </summary>
        public bool bEnable2ndCOM = false;

        /// <summary>
        /// The ring keeps one slot empty to tell full from empty, so at most 19 replies wait at a
        /// time.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;
        /// <summary>
        /// 256 bytes in pages of 32 give ReadEeprom 8 requests. ClearEeprom writes in half pages of
        /// 16 bytes, which gives 16 writes.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        /// <summary>
        /// Writes use half of this, 16 bytes per frame, and the read and write length arguments are
        /// half of that again.
        /// </summary>
        public const ushort DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// A position in the raw frame, not a channel id. ExecuteRxedMessages reads the code at
        /// this position, then both maps it to an id and compares it with BOOTLOADER_CODE_MIN_HEX.
        /// </summary>
        private const byte QST_DATA = (byte)Protocol_TCP3500_1048G.eFrameData.PACKET_DATA_CHANNEL;     // channel code byte of a received frame
        private const byte BOOTLOADER_CODE_MIN_HEX = Protocol_TCP3500_1048G.CMD_CODE_GET_EEPROM_DATA_CUSTOMER;   // 0xE6: first code of the EEPROM/calibration/debug/bootloader channels
        /// <summary>
        /// UpdateCalibrationData drops replies whose pointer is at or above this count, so the
        /// pointer always stays inside the constants table.
        /// </summary>
        private const byte CALIBR_POINTER_MAX = (byte)Protocol_TCP3500_1048G.eCalibConstID.CALIBID_COUNT;
        /// <summary>
        /// Pointer that makes the unit store its constants; WriteCalibrationConstToEeprom sends it
        /// with data 0.
        /// </summary>
        private const byte CALIBR_POINTER_WRITE_2_EEPROM = (byte)Protocol_TCP3500_1048G.eCalibConstID.CALIBID_WRITE_TO_EEPROM;
        /// <summary>
        /// Pointer that EnableCalibrationMode writes to switch the calibration mode on or off.
        /// </summary>
        private const byte CALIBR_POINTER_CALIBRATION_MODE_ENABL = 0xFE;
        /// <summary>
        /// Passed as bSave to CreateControlWord, where it sets bit 15. The voltage methods pass it
        /// on as their bSaveToEeprom argument.
        /// </summary>
        private const bool SAVE_VOUT_TO_EEPROM = true;
        private const bool NO_SAVE_VOUT_TO_EEPROM = false;

        /// <summary>
        /// Repeats ReadAllData while endless reading runs. As a DispatcherTimer it ticks on the
        /// thread that created this device.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Drains the reply ring one event per tick on the same dispatcher thread.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();
        /// <summary>
        /// Sends one search request per tick while SearchBus has it enabled.
        /// </summary>
        public DispatcherTimer tmrSearch = new DispatcherTimer();

        /// <summary>
        /// Typed copy of ucDevice, set in the constructor, used for tab, chart, status log and
        /// progress calls.
        /// </summary>
        private ucDevice_TCP3500_1048G ucDeviceTCP;

        /// <summary>
        /// One queued reply: the sender address, the event id and the whole received frame, whose
        /// byte QST_DATA holds the channel code.
        /// </summary>
        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            public byte[] baData;
        }
        /// <summary>
        /// Replies queued by the serial read thread (AddRxedEvent) and applied on the UI thread
        /// (ExecuteRxedMessages). Head equal to tail means empty.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];
        /// <summary>
        /// Next slot to apply. Only ExecuteRxedMessages advances it, wrapping from 19 to 0.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        /// <summary>
        /// Next free slot. Only AddRxedEvent advances it, and it wraps from 19 to 0 like the tail.
        /// </summary>
        public byte bDeviceRxMsgEventsBufHead = 0;

        public Device_TCP3500_1048G(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            // Address and name are stored before DeviceInitialize, which puts bDevAddr into the
            // connected list.
            this.bDevAddr = bDeviceAddress;
            this.sDevName = sDeviceName;
            this.DeviceInitialize();

            // The control is built last, when the readback table, timers and series already exist,
            // and it gets this device as its owner.
            this.ucDevice = new ucDevice_TCP3500_1048G(this, sDeviceName, bDevId, bDeviceAddress);
            this.ucDeviceTCP = (ucDevice_TCP3500_1048G)this.ucDevice;
        }

        public void DeviceInitialize()
        {
            // bRxMsgExecuteThreadEnable must be true. Otherwise the first tmrExecuteRxedData tick
            // stops that timer and no reply is applied.
            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

            // The entry order must match eReadbackValueIdx. These names also feed
            // GetMonitorReadBackValuesNames and the chart source choice.
            saMonitorReadBackValues = new MonitorReadBackValue[] {
                new MonitorReadBackValue("Vin L12",  0,  0, false),
                new MonitorReadBackValue("Vin L23",  0,  0, false),
                new MonitorReadBackValue("Vin L31",  0,  0, false),
                new MonitorReadBackValue("Freq L12", 0,  0, false),
                new MonitorReadBackValue("Freq L23", 0,  0, false),
                new MonitorReadBackValue("Freq L31", 0,  0, false),
                new MonitorReadBackValue("Tamb",     0,  0, false),
                new MonitorReadBackValue("Vout",     0,  0, false),
                new MonitorReadBackValue("Iout",     0,  0, false),
                new MonitorReadBackValue("Pout",     0,  0, false),
                new MonitorReadBackValue("Vint",     0,  0, false),
                new MonitorReadBackValue("Vref",     0,  0, false),
                new MonitorReadBackValue("Tsec",     0,  0, false) };

            // The read timer is attached but stopped; ReadDeviceData enables it.
            this.tmrRead.Tick += new EventHandler(tmrRead_Tick);
            this.tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
            // Start sets IsEnabled to true, so the next line clears it again to keep the timer
            // attached but idle.
            this.tmrRead.Start();
            this.tmrRead.IsEnabled = false;

            this.tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            this.tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.tmrExecuteRxedData.Start();
            // With a 10 ms tick and one reply per tick, at most about 100 replies per second are
            // applied.
            this.tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread running this constructor, not a separate worker.
            this.tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

            this.tmrSearch.Tick += new EventHandler(tmrSearch_Tick);
            this.tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this.tmrSearch.Start();
            // Attached but stopped; only SearchBus enables it.
            this.tmrSearch.IsEnabled = false;

            // Goes through the property, so tmrRead.Interval is also set to 1000 ms.
            ulReadInterval = 1000;

            // Each series starts with one (-1, -1) point; SetChartSeriesSource clears it.
            for (int i = 0; i < saChartSeries.Length; ++i)
            {
                saChartSeries[i].uiChartTimeBase = 0;
                // The placeholder keeps each series non-empty until SetChartSeriesSource picks a
                // source.
                saChartSeries[i].series.Add(new KeyValuePair<double, double>(-1, -1));
            }
            // Until a search or ClearDeviceToUploadList empties it, the connected list holds only
            // this unit, marked as selected.
            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
        }

        public override void SelectTab(byte bIdx)
        {
            this.ucDeviceTCP.SelectTab(bIdx);
            // Stored after the screen has switched, so bLastSelectedTab follows the tab actually
            // requested.
            this.bLastSelectedTab = bIdx;
        }

        public override byte GetSelectedTab()
        {
            return this.ucDeviceTCP.GetSelectedTab();
        }

        public override string[] GetMonitorReadBackValuesNames()
        {
            // Names come in the order built in DeviceInitialize, which is the eReadbackValueIdx
            // order.
            return saMonitorReadBackValues.Select(v => v.sValName).ToArray();
        }

        /// <summary>
        /// Sets Vout in mV (10 - 50 V); values outside 9500..50500 are not sent.
        /// </summary>
        public bool SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Example: 48 V is 48000 and is sent. 9000 fails the check, nothing is sent and the
            // call returns false. The output enable argument is always true here.
            if ((uiVoltage >= 9500) && (uiVoltage <= 50500))
            {
                SerialCom_TCP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets Vout of every unit on the bus (address 255).
        /// </summary>
        public void SetOutputVoltageGlobal(ushort uiVoltage, bool bSaveToEeprom)
        {
            // Goes to the global address, so every unit takes it. Unlike SetOutputVoltage there is
            // no range check, and the second COM flag is not passed.
            SerialCom_TCP3500_1048G.TxMsg_SetOutputVoltageGlobal(Protocol_TCP3500_1048G.GLOBAL_ADDRESS, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom);
        }

        public void SetStandByAllConnectedPS()
        {
            // Toggled before sending. Since the flag starts true, the first call sends output off
            // with Vout 0 and the next call output on.
            bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;
            // Sent to bDevAddr. The status read that follows lets UpdateStatusWord refresh the
            // local flags once the reply is applied.
            SerialCom_TCP3500_1048G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, NO_SAVE_VOUT_TO_EEPROM);
            SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_STATUS, 0);
        }

        public bool SetStandBy()
        {
            // Toggles, then sends the whole word. The return value is the new local flag, not a
            // state confirmed by the unit.
            bStandByEn = !bStandByEn;
            WriteControlWord(CreateControlWord(NO_SAVE_VOUT_TO_EEPROM));
            return bStandByEn;
        }

        public bool SetInhibit()
        {
            // Same pattern as SetStandBy, for the inhibit bit.
            bInhibitEn = !bInhibitEn;
            WriteControlWord(CreateControlWord(NO_SAVE_VOUT_TO_EEPROM));
            return bInhibitEn;
        }

        /// <summary>
        /// Toggles 2 phase mode (2 out of 3 Vin); only the request flag goes into the control word.
        /// </summary>
        public bool Set2Phase()
        {
            // Both flags flip together. The return value is b2PhaseEn, which a later status reply
            // may overwrite, while the bit actually sent follows b2PhaseEnRequest.
            b2PhaseEn = !b2PhaseEn;
            b2PhaseEnRequest = !b2PhaseEnRequest;
            WriteControlWord(CreateControlWord(NO_SAVE_VOUT_TO_EEPROM));
            return b2PhaseEn;
        }

        /// <summary>
        /// Writes the control word (inhibit, stand by, 2 phase, OVP) with the save bit set.
        /// </summary>
        public bool SaveControlConfiguration()
        {
            // Sends the current bits again with bit 15 set, so the unit keeps them.
            WriteControlWord(CreateControlWord(SAVE_VOUT_TO_EEPROM));
            return true;
        }

        public bool SetOVP()
        {
            // Only this method changes the OVP bit; no reply updates it.
            bOVPEn = !bOVPEn;
            WriteControlWord(CreateControlWord(NO_SAVE_VOUT_TO_EEPROM));
            return bOVPEn;
        }

        /// <summary>
        /// Writes the control word high byte first and reads it back 100 ms later.
        /// </summary>
        private void WriteControlWord(UInt16 uiControlWordFlags)
        {
            byte[] baData = new byte[2];
            // High byte first. Example: 0x8019 goes out as 0x80 then 0x19.
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);
            // Written to bDevAddr only; CreateControlWordForAllDevices is the route to several
            // units.
            SerialCom_TCP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            // The 100 ms pause blocks the caller before the read-back request, which carries the
            // word just written as its third argument.
            System.Threading.Thread.Sleep(100);
            SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL, uiControlWordFlags);
        }

        /// <summary>
        /// Control word bits (Protocol_TCP3500_1048G.ePSControlWord): 0 stand by, 1 inhibit,
        /// 2 two phase, 3 three phase, 4 OVP enable, 15 save.
        /// </summary>
        private ushort CreateControlWord(bool bSave)
        {
            ushort uiControlWordFlags = 0;
            // Stand by takes bit 0 without a shift; every other bit is shifted to its enum
            // position.
            uiControlWordFlags |= Convert.ToUInt16(bStandByEn);
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(bInhibitEn) << (int)Protocol_TCP3500_1048G.ePSControlWord.PSCTRL_INHIBIT);
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(b2PhaseEnRequest) << (int)Protocol_TCP3500_1048G.ePSControlWord.PSCTRL_2PHASE_OP);
            // The 3 phase bit is always the inverse of the 2 phase request, so exactly one of the
            // two is set in every word sent.
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(!b2PhaseEnRequest) << (int)Protocol_TCP3500_1048G.ePSControlWord.PSCTRL_3PHASE_OP);
            uiControlWordFlags |= (ushort)(Convert.ToUInt16(bOVPEn) << (int)Protocol_TCP3500_1048G.ePSControlWord.PSCTRL_OVP_EN);
            if (bSave)
            {
                // Example with the positions listed above: stand by on, OVP on, 2 phase request
                // off and save give bits 0, 3, 4 and 15, which is 0x8019.
                uiControlWordFlags |= 0x8000;
            }
            return uiControlWordFlags;
        }

        /// <summary>
        /// Clears the error flags: the stored Vout reference is sent again with the clear bit.
        /// </summary>
        public bool ClearErrors()
        {
            // SetOutputVoltage reads this flag and puts it into the frame. It is cleared before
            // returning, so later voltage writes carry no clear request.
            this.bClearErrorsAllConnectedPS = true;
            if (ulReadInterval == 0)            // poll mode: nothing else refreshes uiVref
            {
                // ReadVout sends the request and waits 200 ms. ExecuteRxedMessages then applies
                // only the oldest queued reply, and the further 200 ms leave the timer time to
                // apply the rest.
                ReadVout();
                ExecuteRxedMessages();
                System.Threading.Thread.Sleep(200);
            }
            // The stored reference string is parsed to a number. If that value lies outside
            // 9500..50500, SetOutputVoltage sends nothing and no clear request goes out.
            SetOutputVoltage(Convert.ToUInt16(this.DevReadBackData.uiVref), false);
            this.bClearErrorsAllConnectedPS = false;
            return true;
        }

        /// <summary>
        /// Takes stand by, inhibit and 2 phase from the status word (bits 6, 5, 7), so the next
        /// toggle starts from the device state.
        /// </summary>
        public bool UpdateStatusWord(UInt16 uiStatus)
        {
            // The raw word is stored for the screen before its bits are split into the local
            // flags.
            this.DevReadBackData.uiStatusWord = uiStatus;
            // Each flag is the word shifted down by its enum position and masked with 1. With the
            // positions listed above, 0x0060 gives inhibit and stand by true and 2 phase false.
            this.bInhibitEn = Convert.ToBoolean((uiStatus >> (int)Protocol_TCP3500_1048G.ePSStatusWord.PSSTS_INHIBIT_SW) & 0x1);
            this.bStandByEn = Convert.ToBoolean((uiStatus >> (int)Protocol_TCP3500_1048G.ePSStatusWord.PSSTS_STANDBY) & 0x1);
            this.b2PhaseEn = Convert.ToBoolean((uiStatus >> (int)Protocol_TCP3500_1048G.ePSStatusWord.PSSTS_2PHASE) & 0x1);
            return true;
        }

        /// <summary>
        /// Puts the value edited in the EEPROM view into the EEPROM content.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            // Edits past the end of the loaded content are dropped. Otherwise the row is replaced
            // by a new one, not changed in place.
            if (bAddress >= EepromData.EepromContent.Count)
                return;
            // The ASCII column is the char whose code is the byte. Hex has no leading zero, so 10
            // shows as A.
            EepromData.EepromContent[bAddress] = new EepromData { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };
        }

        /// <summary>
        /// Appends the bytes of an EEPROM reply, labelled from uiAddress on.
        /// </summary>
        public void AddEepromData(byte[] baData, ushort uiAddress)
        {
            // A null reply adds nothing.
            if (baData == null)
                return;
            // Rows are appended in arrival order and labelled in decimal from uiAddress. The table
            // is in address order only if the page replies come back in request order.
            for (int i = 0; i < baData.Length; ++i)
            {
                EepromData.EepromContent.Add(new EepromData
                {
                    sAddress = (uiAddress + i).ToString(),
                    sValHex = baData[i].ToString("X"),
                    sValAscii = Convert.ToChar(baData[i]).ToString(),
                    sValDec = baData[i].ToString()
                });
            }
        }

        /// <summary>
        /// Reads an EEPROM table (CSV) into the EEPROM content: all or nothing.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            // Cleared before anything is read, so every failure path leaves an empty table.
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;

            if (EepromFile.OpenFile(false))
            {
                EepromFile.ReadData();
                // More than 256 rows rejects the whole file, with the content already cleared.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    EepromFile.CloseFile();
                    return false;
                }
                for (ushort i = 0; i < EepromFile.uiDataCount; ++i)
                {
                    try
                    {
                        // Convert.ToByte throws on text that is not a whole number in 0..255, such
                        // as 256. The catch then empties the content and returns false. Hex and
                        // ASCII are rebuilt from the decimal column, and the address text is
                        // copied as it is.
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
            EepromFile.CloseFile();
            return false;
        }

        /// <summary>
        /// Writes the EEPROM content as an EEPROM table (CSV).
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true))
            {
                try
                {
                    // Only the address, hex and decimal columns are filled per line. The ASCII
                    // column is not written, and ImportEepromTable rebuilds it from the decimal
                    // value.
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; ++i)
                    {
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eByteLoc].sVal = EepromData.EepromContent[i].sAddress;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eContentHex].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eContentDec].sVal = EepromData.EepromContent[i].sValDec;
                        // One line per row, in list order, using the values just placed into
                        // saFileEepromLineValues.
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

        public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
        {
            // Pointers at or above the constants count are dropped, so an out-of-range pointer
            // never indexes the array.
            if (bCalibrPointer >= CALIBR_POINTER_MAX)
                return;
            UInt16[] uiCalibrVals = DevReadBackData.uiaCalibrationConstantsValues;
            // Changes the array in place, then assigns it back.
            uiCalibrVals[bCalibrPointer] = uiValue;
            // Assigned back so the property setter raises the change notice.
            DevReadBackData.uiaCalibrationConstantsValues = uiCalibrVals;
        }

        /// <summary>
        /// Reads the device once, or endless at ulReadInterval when bReadEndless is set.
        /// </summary>
        public bool ReadDeviceData()
        {
            // Nothing is sent and false is returned while serial communication is off.
            if (!SerialCom_TCP3500_1048G.bSerialComEnabled)
                return false;
            // Endless mode needs a non-zero interval; with an interval of 0 the call falls back to
            // a single read.
            if (this.bReadEndless && ulReadInterval > 0)
            {
                // The timer repeats the read from here on; the first read runs at once below.
                this.tmrRead.IsEnabled = true;
                if (bEnableLogToFile)
                {
                    // The log stays open across cycles until ReadDeviceDataStop, EnableLog(false)
                    // or Close closes it.
                    LogToFile.OpenFile(true);
                }
                ReadAllData();
            }
            else
            {
                if (bEnableLogToFile)
                {
                    LogToFile.OpenFile(true);
                }
                // ReadAllData logs before it requests, so the single row written here holds the
                // values received before this call.
                ReadAllData();
                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }
            return true;
        }

        public void ReadDeviceDataStop()
        {
            // Goes through the property, so the timer interval becomes zero too. tmrRead_Tick then
            // sees bReadEndless false and disables the timer.
            ulReadInterval = 0;
            this.bReadEndless = false;
            if (bEnableLogToFile)
            {
                LogToFile.CloseFile();
            }
        }

        /// <summary>
        /// Charts and logs the replies received since the last cycle, then requests all values again.
        /// </summary>
        public void ReadAllData()
        {
            // The axes get the time reached so far and the largest value seen, before this cycle
            // adds new points.
            ucDeviceTCP.UpdateChart1Axis((ushort)this.saChartSeries[0].uiChartTimeBase, this.saChartSeries[0].uiMaxValue);
            ucDeviceTCP.UpdateChart2Axis((ushort)this.saChartSeries[1].uiChartTimeBase, this.saChartSeries[1].uiMaxValue);
            ucDeviceTCP.UpdateChart3Axis((ushort)this.saChartSeries[2].uiChartTimeBase, this.saChartSeries[2].uiMaxValue);

            // The points and the log row use the values applied since the last cycle. The first
            // cycle therefore shows the initial zeros.
            UpdateChart();
            LogDataToFile();

            // 19 channels per cycle, which is as many events as the reply ring can hold. The
            // replies are applied on later ticks of tmrExecuteRxedData.
            Protocol_TCP3500_1048G.eChannelID[] eaChannels = {
                Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L1, Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L2, Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L3,
                Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L1, Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L2, Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L3,
                Protocol_TCP3500_1048G.eChannelID.CHNID_VOUT, Protocol_TCP3500_1048G.eChannelID.CHNID_IOUT, Protocol_TCP3500_1048G.eChannelID.CHNID_POUT,
                Protocol_TCP3500_1048G.eChannelID.CHNID_VOUTSET, Protocol_TCP3500_1048G.eChannelID.CHNID_VINT,
                Protocol_TCP3500_1048G.eChannelID.CHNID_ERROR_INDICATOR1, Protocol_TCP3500_1048G.eChannelID.CHNID_ERROR_INDICATOR2,
                Protocol_TCP3500_1048G.eChannelID.CHNID_TEMPSENSOR0_AMBIENT, Protocol_TCP3500_1048G.eChannelID.CHNID_TEMPSENSOR2_SEC,
                Protocol_TCP3500_1048G.eChannelID.CHNID_WARNING_INDICATOR, Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL,
                Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_STATUS, Protocol_TCP3500_1048G.eChannelID.CHNID_DEBUG_STATUS_WORDS };
            foreach (Protocol_TCP3500_1048G.eChannelID eChannel in eaChannels)
            {
                // Each request is addressed to bDevAddr with 0 as its third argument.
                SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)eChannel, 0);
            }
        }

        /// <summary>
        /// Requests the Vout reference (set point) and returns the stored one 200 ms later.
        /// </summary>
        public string ReadVout()
        {
            // The reply lands in the CHNID_VOUTSET case of ExecuteRxedMessages, which keeps the
            // old uiVref when the unit answers 0xFFFF.
            SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VOUTSET, 0);
            System.Threading.Thread.Sleep(200);
            // The returned string is new only if ExecuteRxedMessages has applied the reply during
            // the sleep; otherwise it is the previous reference.
            return DevReadBackData.uiVref;
        }

        /// <summary>
        /// Writes one log row; ExecuteRxedMessages fills LogToFile.saFileLogValues as replies come in.
        /// </summary>
        public void LogDataToFile()
        {
            if (bEnableLogToFile)
            {
                // Writes whatever saFileLogValues holds. A column whose reply has not arrived
                // keeps its last value.
                LogToFile.WriteData();
            }
        }

        /// <summary>
        /// Enables or disables the CSV log of the read values; the file must exist.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable)
            {
                // Makes a new log object on every enable, using the given path and extension.
                LogToFile = new LogFile_TCP3500_1048G(path, extension);
                // If the file does not exist, no header is written and logging stays off.
                if (LogToFile.ExistFile(path))
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }
            }
            else
            {
                bEnableLogToFile = false;
                // Closes the current log object even if logging was never turned on.
                LogToFile.CloseFile();
            }
        }

        public void ReadFWrevision()
        {
            // Turns serial communication on before asking, so the request also goes out after
            // StopCommunication.
            SerialCom_TCP3500_1048G.EnableSerialCom(true);
            // Cleared so an old revision does not show until the reply arrives. During a search
            // the reply goes to the connected list instead.
            DevReadBackData.sFWrev = "";
            SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FW_REV, 0);
        }

        public void SetAddressForGUI(byte bAddress)
        {
            // Changes only the local address; no frame is sent to the unit.
            this.bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            // Fixed text; nothing is read from the unit.
            return Environment.NewLine + "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                   "   Output Voltage (adjustable):        10 - 50Vdc " + Environment.NewLine +
                   "   Output Current :                    73A         " + Environment.NewLine +
                   "   Nominal Output Power:               3500W (48V/73A) " + Environment.NewLine + Environment.NewLine +
                   "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                   "                                       0 - 70°C of ambient ";
        }

        /// <summary>
        /// Toggles a debug status bit: word index (bBit / 16) in the high byte, bit (bBit % 16) in the low byte.
        /// </summary>
        public void ChangeStatusWordBit(byte bBit)
        {
            // Example: bit 21 gives word 1 (21 / 16) and bit 5 (21 % 16), so 0x0105 is sent.
            SerialCom_TCP3500_1048G.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)(((byte)(bBit / 16) << 8) + (byte)(bBit % 16)));
        }

        /// <summary>
        /// Resets the address of every unit on the bus (key 0x3355 to address 255).
        /// </summary>
        public void ResetAddress()
        {
            byte[] baData = new byte[2];
            // The key goes out high byte first, to the global address, so every unit on the bus
            // gets it.
            baData[0] = (byte)(Protocol_TCP3500_1048G.DEV_ADDRESS_RESET_KEY >> 8);
            baData[1] = (byte)(Protocol_TCP3500_1048G.DEV_ADDRESS_RESET_KEY & 0xFF);
            SerialCom_TCP3500_1048G.TxMsg_WriteChnannelVal(Protocol_TCP3500_1048G.GLOBAL_ADDRESS, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_ADDRESS_RESET, baData, 0);
        }

        /// <summary>
        /// Assigns an address; the reply (ExecuteRxedMessages) keeps it only if the unit echoes it.
        /// </summary>
        public void SetAddress(UInt16 uiPSAddr)
        {
            // The local address changes before any reply. The cast keeps the low 8 bits, so 300
            // becomes 44.
            this.bDevAddr = (byte)uiPSAddr;
            byte[] baData = new byte[2];
            baData[0] = 0x00;
            baData[1] = this.bDevAddr;
            // Goes to the global address with the new address in the low data byte. If the reply
            // echoes a different value, ExecuteRxedMessages sets bDevAddr to 0.
            SerialCom_TCP3500_1048G.TxMsg_WriteChnannelVal(Protocol_TCP3500_1048G.GLOBAL_ADDRESS, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, baData, 1);
        }

        /// <summary>
        /// Requests the EEPROM page by page (8 x 32 bytes); the replies fill EepromData.
        /// </summary>
        public void ReadEeprom()
        {
            // Cleared first, because AddEepromData only ever appends.
            this.EepromData.EepromContent.Clear();
            for (int i = 0; i < DEV_EEPROM_LENGTH_IN_BYTES / DEV_EEPROM_PAGE_LENGTH_IN_BYTES; ++i)
            {
                // Start addresses are 0, 32, ..., 224. The length argument is half the page
                // length, 16.
                SerialCom_TCP3500_1048G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                // 240 ms between requests, about 1.9 s in all, during which the caller is blocked.
                System.Threading.Thread.Sleep(240);
            }
        }

        /// <summary>
        /// Writes the EEPROM content in 16-byte chunks, to the customer part only or to the whole EEPROM.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baData = new byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
            // With no content, nothing is sent and false is returned.
            if (EepromData.EepromContent.Count == 0)
                return false;
            // Only whole 16-byte chunks are sent. 256 rows give 16 writes at addresses 0, 16, ...,
            // 240.
            for (int i = 0; i < EepromData.EepromContent.Count / baData.Length; ++i)
            {
                for (int j = 0; j < baData.Length; ++j)
                {
                    // Each byte is parsed from the decimal column; a non-numeric or out-of-range
                    // entry throws here.
                    baData[j] = Convert.ToByte(EepromData.EepromContent[j + baData.Length * i].sValDec);
                }
                // The same buffer is refilled for each chunk. The length argument is 8, half of
                // 16, and the customer-only frame is used when either flag is true.
                SerialCom_TCP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(baData.Length * i), (ushort)(baData.Length / 2), baData, bCustomerOnly || bDebugCustomerOnly);
                // 100 ms pause per chunk, blocking the caller.
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Writes 0xFF to the whole EEPROM in 16-byte chunks.
        /// </summary>
        public void ClearEeprom()
        {
            // One 16-byte block of 0xFF, sent for every chunk.
            byte[] baData = Enumerable.Repeat((byte)0xFF, DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2).ToArray();
            for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / baData.Length); ++i)
            {
                // 16 writes at 0, 16, ..., 240, with the same length argument 8 as WriteEeprom.
                // Each is followed by an 80 ms pause.
                SerialCom_TCP3500_1048G.TxMsg_WriteEepromData(bDevAddr, (byte)(baData.Length * i), (ushort)(baData.Length / 2), baData, bCustomerOnly);
                System.Threading.Thread.Sleep(80);
            }
        }

        /// <summary>
        /// uiChartIdx is 1-based (1..3); iReadbackValueIdx is an eReadbackValueIdx.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // Chart numbers start at 1. Choosing a source restarts time at 0 and drops every
            // point, including the initial (-1, -1) placeholder.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            // A negative index makes UpdateChart skip this series.
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            // The maximum is reset so the axis scales to the new source.
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        /// <summary>
        /// Adds the current value of each enabled series; the X step is the read interval in seconds.
        /// </summary>
        public void UpdateChart()
        {
            // Example: a 500 ms interval gives a step of 0.5 s per point. In poll mode the step is
            // 0, so all points share one X value.
            double dblTimeBaseS = (double)ulReadInterval / 1000;
            for (int c = 0; c < saChartSeries.Length; ++c)
            {
                // A series needs both the enable flag and a source index of 0 or more.
                if (saChartSeries[c].bSeriesEnabled && (saChartSeries[c].iSeriesSourceValIdx >= 0))
                {
                    // Takes the latest value that ExecuteRxedMessages stored through
                    // SetReadBackValue.
                    double dblVal = saMonitorReadBackValues[saChartSeries[c].iSeriesSourceValIdx].uiVal;
                    saChartSeries[c].uiChartTimeBase += dblTimeBaseS;
                    saChartSeries[c].series.Add(new KeyValuePair<double, double>(saChartSeries[c].uiChartTimeBase, dblVal));
                    // Removes one oldest point per call once the count passes uiSeriesLength.
                    // SetSeriesLength trims any larger surplus.
                    if (saChartSeries[c].series.Count > saChartSeries[c].uiSeriesLength)
                    {
                        saChartSeries[c].series.RemoveAt(0);
                    }
                    if (saChartSeries[c].uiMaxValue < dblVal)
                    {
                        // The maximum is the integer part plus 1, so 48.3 gives 49 and the axis
                        // top stays above the point.
                        saChartSeries[c].uiMaxValue = (ushort)((ushort)dblVal + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Series length = range in s * 1000 / read interval in ms, plus 10 %.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            // In poll mode the length stays as it was; only the trimming below runs.
            if (ulReadInterval > 0)
            {
                // Integer division comes first. 60 s at 1000 ms gives 60, plus 10 % gives 66; at
                // 300 ms it gives 200, then 220.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((UInt32)uiChartRange * (UInt32)1000 / ulReadInterval) * 110 / 100);
            }
            // Points beyond the new length are removed from the oldest end at once.
            while (saChartSeries[uiChartIdx - 1].series.Count > saChartSeries[uiChartIdx - 1].uiSeriesLength)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        /// <summary>
        /// Writes a calibration constant and reads it back.
        /// </summary>
        public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // The pointer is cut to a byte before sending.
            SerialCom_TCP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            // The read-back reply reaches UpdateCalibrationData through ExecuteRxedMessages.
            SerialCom_TCP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
        {
            // Writes only, without the read-back that WriteCalibrationConst adds.
            SerialCom_TCP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }

        /// <summary>
        /// The unit stores its calibration constants to EEPROM.
        /// </summary>
        public void WriteCalibrationConstToEeprom()
        {
            // Uses the store pointer with data 0.
            SerialCom_TCP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, CALIBR_POINTER_WRITE_2_EEPROM, 0);
        }

        /// <summary>
        /// Toggles the calibration mode (unlock code 0xAA55 on, 0 off) and reads the debug status words.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            // Toggled locally without a read-back, so the local flag alone decides whether the
            // next call switches the mode on or off.
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            SerialCom_TCP3500_1048G.TxMsg_WriteCalibrationData(bDevAddr, CALIBR_POINTER_CALIBRATION_MODE_ENABL, (ushort)(bCalibrationModeEnabled ? 0xAA55 : 0));
            // The reply replaces DevReadBackData.uiaDebugStatusWords.
            SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_DEBUG_STATUS_WORDS, 0);
            return bCalibrationModeEnabled;
        }

        public void ReadAllCalibrationData()
        {
            // One request per entry of the constants array. Each reply updates its own slot
            // through UpdateCalibrationData.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; ++i)
            {
                SerialCom_TCP3500_1048G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Re-checked on every tick, so clearing bReadEndless stops the loop at the next tick
            // without touching the timer elsewhere.
            tmrRead.IsEnabled = this.bReadEndless;
            if (this.bReadEndless)
            {
                ReadAllData();
            }
        }

        /// <summary>
        /// Called from the serial read thread: queues a reply for ExecuteRxedMessages. A new
        /// event is dropped when the ring is full.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Full when the next head would meet the tail. Head 19 and tail 0 give (19 + 1) % 20 =
            // 0, so that event is dropped.
            if ((this.bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == this.bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            // Stores the array reference, not a copy.
            saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufHead].baData = baData;
            // The head moves only after all three fields of the slot are written.
            ++this.bDeviceRxMsgEventsBufHead;
            if (this.bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
            {
                this.bDeviceRxMsgEventsBufHead = 0;
            }
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Once bRxMsgExecuteThreadEnable is cleared the timer is stopped, and nothing in this
            // class starts it again.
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
        /// Applies the oldest queued reply: its channel code (frame byte 6) is looked up in
        /// Protocol_TCP3500_1048G.saChannels and the value goes to DevReadBackData, the monitor
        /// values and the log row.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            if (bDeviceRxMsgEventsBufHead == bDeviceRxMsgEventsBufTail)
                return;

            sRxMsgEvent sEvent = saDeviceRxMsgEventsBuf[this.bDeviceRxMsgEventsBufTail];
            // The frame byte at QST_DATA is the channel code; the loop below maps it to a channel
            // id.
            byte bData = sEvent.baData[QST_DATA];
            // Codes no channel has fall to the default case.
            byte bChannelId = (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_COUNT;
            UInt16 uiData = 0;
            double dblData = 0;
            // Linear search of the channel table; the first entry with a matching code wins.
            for (int i = 0; i < Protocol_TCP3500_1048G.saChannels.Length; ++i)
            {
                if (bData == Protocol_TCP3500_1048G.saChannels[i].bChannel_code)
                {
                    bChannelId = Protocol_TCP3500_1048G.saChannels[i].bChannel_id;
                    break;
                }
            }

            // The branch is chosen by the raw code; each switch below then compares the mapped id.
            if (bData < BOOTLOADER_CODE_MIN_HEX)            // regular PS channel
            {
                switch (bChannelId)
                {
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L1:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eVinL12, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVinL12, uiData.ToString());
                        // Input voltages, frequencies, power and temperatures are stored as the
                        // raw integer received.
                        DevReadBackData.uiVinL1 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L2:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eVinL23, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVinL23, uiData.ToString());
                        DevReadBackData.uiVinL2 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VIN_L3:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eVinL31, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVinL31, uiData.ToString());
                        DevReadBackData.uiVinL3 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L1:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eFreqL12, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eFreqL12, uiData.ToString());
                        DevReadBackData.uiFreqL1 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L2:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eFreqL23, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eFreqL23, uiData.ToString());
                        DevReadBackData.uiFreqL2 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FREQ_L3:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eFreqL31, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eFreqL31, uiData.ToString());
                        DevReadBackData.uiFreqL3 = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VOUT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // Vout is the raw value divided by the channel's uiUnit from the table.
                        // The monitor, log and screen all get this scaled double.
                        dblData = (double)uiData / (double)Protocol_TCP3500_1048G.saChannels[(int)Protocol_TCP3500_1048G.eChannelID.CHNID_VOUT].uiUnit;  // Vout in V
                        SetReadBackValue(eReadbackValueIdx.eVout, dblData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVout, dblData.ToString());
                        DevReadBackData.uiVout = dblData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_IOUT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // Same scaling as Vout, with the IOUT entry's unit.
                        dblData = (double)uiData / (double)Protocol_TCP3500_1048G.saChannels[(int)Protocol_TCP3500_1048G.eChannelID.CHNID_IOUT].uiUnit;  // Iout in A
                        SetReadBackValue(eReadbackValueIdx.eIout, dblData, LogFile_TCP3500_1048G.eFileLogValueIdx.eIout, dblData.ToString());
                        DevReadBackData.uiIout = dblData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VINT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // Same scaling as Vout, with the VINT entry's unit.
                        dblData = (double)uiData / (double)Protocol_TCP3500_1048G.saChannels[(int)Protocol_TCP3500_1048G.eChannelID.CHNID_VINT].uiUnit;  // Vint in V
                        SetReadBackValue(eReadbackValueIdx.eVint, dblData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVint, dblData.ToString());
                        DevReadBackData.uiVint = dblData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_POUT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.ePout, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.ePout, uiData.ToString());
                        DevReadBackData.uiPout = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_TEMPSENSOR0_AMBIENT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eTamb, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eTamb, uiData.ToString());
                        DevReadBackData.uiTamb = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_TEMPSENSOR2_SEC:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        SetReadBackValue(eReadbackValueIdx.eTsec, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eTsec, uiData.ToString());
                        DevReadBackData.uiTsec = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_VOUTSET:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // 0xFFFF (no value) keeps the last valid reference.
                        if (uiData != 0xFFFF)
                        {
                            SetReadBackValue(eReadbackValueIdx.eVref, uiData, LogFile_TCP3500_1048G.eFileLogValueIdx.eVref, uiData.ToString());
                            // uiVref is what ClearErrors sends back as the voltage reference.
                            DevReadBackData.uiVref = uiData.ToString();
                        }
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_ERROR_INDICATOR1:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // Error, warning and control words go only to DevReadBackData and the log,
                        // not to the monitor values or charts.
                        DevReadBackData.uiErrorIndicator1 = uiData;
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eError1].sVal = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_ERROR_INDICATOR2:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        DevReadBackData.uiErrorIndicator2 = uiData;
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eError2].sVal = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_WARNING_INDICATOR:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        DevReadBackData.uiWarningIndicator = uiData;
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eWarning1].sVal = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        DevReadBackData.uiControlWord = uiData;
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.ePSUControlWord].sVal = uiData.ToString();
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_STATUS:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eStatus].sVal = uiData.ToString();
                        // The status reply also refreshes the local stand by, inhibit and 2 phase
                        // flags through UpdateStatusWord.
                        UpdateStatusWord(uiData);
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FW_REV:
                        // Outside a search the reply sets the revision string on the screen.
                        if (bSearchEnabled == false)
                        {
                            DevReadBackData.sFWrev = SerialCom_TCP3500_1048G.RxMsg_SendFwValue(sEvent.baData, out bData);
                        }
                        else
                        {
                            // During a search each answering unit is listed (revision word: first two data bytes, low byte first).
                            uiData = (UInt16)(sEvent.baData[(int)Protocol_TCP3500_1048G.eFrameData.PACKET_DATABYTE1] + (sEvent.baData[(int)Protocol_TCP3500_1048G.eFrameData.PACKET_DATABYTE1 + 1] << 8));
                            // Example: data bytes 0x12 then 0x03 give revision 0x0312. Each
                            // answering unit also gets a status log line.
                            this.ucDeviceTCP.UpdateStatusLog("Device Address : " + sEvent.bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_1048G.RxMsg_SendFwValue(sEvent.baData, out bData), 1);
                            // Entries are added unselected, with the sender address as decimal
                            // text.
                            DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = sEvent.bDevAddress.ToString(), uiFwRevision = uiData, bSelected = false });
                        }
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT:
                        uiData = SerialCom_TCP3500_1048G.RxMsg_SendChannelValue(sEvent.baData, out bData);
                        // Only a reply that echoes the address set by SetAddress keeps it.
                        if (this.bDevAddr != (byte)uiData)
                        {
                            // Any value other than the address set by SetAddress resets the local
                            // address to 0.
                            this.bDevAddr = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
            else                // EEPROM, calibration, debug status and firmware upload replies
            {
                switch (bChannelId)
                {
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_RW_EEPROM_CUSTOM:
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_RW_EEPROM_STATIC:
                        {
                            ushort uiAddress;
                            // Gives back the data bytes and their start address, which label the
                            // appended rows.
                            byte[] baDataRxed = SerialCom_TCP3500_1048G.RxMsg_ReadEepromData(sEvent.baData, out bData, out uiAddress);
                            AddEepromData(baDataRxed, uiAddress);
                        }
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_CALIBRATION_DATA:
                        {
                            byte bCalibrPointer;
                            // Gives back the constant and its pointer; out-of-range pointers are
                            // dropped in UpdateCalibrationData.
                            uiData = SerialCom_TCP3500_1048G.RxMsg_ReadCalibrationData(sEvent.baData, out bData, out bCalibrPointer);
                            UpdateCalibrationData(uiData, bCalibrPointer);
                        }
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_DEBUG_STATUS_WORDS:
                        // The whole array is replaced on each reply.
                        DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_1048G.RxMsg_ReadDebugStatusWordValue(sEvent.baData, out bData);
                        break;
                    case (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_BOOTLOAD_MODE:
                        // A broadcast upload gets the sender address so it can tell the units apart.
                        if (!bBroadCastEnabled)
                        {
                            if (Bootloader != null)
                            {
                                // Single-unit upload: the bootloader gets the frame without the
                                // sender address.
                                Bootloader.ReceivedBldReply(sEvent.baData);
                            }
                        }
                        else if (BootloaderBroadcast != null)
                        {
                            BootloaderBroadcast.ReceivedBldReply(sEvent.bDevAddress, sEvent.baData);
                        }
                        break;
                    default:
                        break;
                }
            }

            // The slot is released even when no case matched, so an unknown reply does not block the queue.
            ++this.bDeviceRxMsgEventsBufTail;
            if (this.bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
            {
                this.bDeviceRxMsgEventsBufTail = 0;
            }
        }

        /// <summary>
        /// Stores a read value for the monitor/chart and its log column.
        /// </summary>
        private void SetReadBackValue(eReadbackValueIdx eIdx, double dblVal, LogFile_TCP3500_1048G.eFileLogValueIdx eLogIdx, string sLogVal)
        {
            // The monitor keeps a double, which UpdateChart reads; the log column gets the text
            // form.
            this.saMonitorReadBackValues[(int)eIdx].uiVal = dblVal;
            LogToFile.saFileLogValues[(int)eLogIdx].sVal = sLogVal;
        }

        public override void DoEvents()
        {
            // Forwards to the screen control.
            this.ucDeviceTCP.DoEvents();
        }

        public override void StopCommunication()
        {
            if (bReadEndless)
            {
                // Ends endless reading and closes the log first, then calls ReadBackEnable on the
                // screen.
                ReadDeviceDataStop();
                this.ucDeviceTCP.ReadBackEnable();
            }
            // Drops pending frames before serial communication is turned off.
            SerialCom_TCP3500_1048G.ResetTxBuffer();
            SerialCom_TCP3500_1048G.EnableSerialCom(false);
        }

        public override void Close()
        {
            // Serial communication goes off first. Any exception from closing the log is
            // swallowed.
            SerialCom_TCP3500_1048G.EnableSerialCom(false);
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

        public override void EnableCommunication()
        {
            // Serial communication is turned on before the base class step runs.
            SerialCom_TCP3500_1048G.EnableSerialCom(true);
            base.EnableCommunication();
        }

        /// <summary>
        /// Starts the bus search: tmrSearch asks addresses 1..127 for their firmware revision and
        /// the answering units fill DevReadBackData.DevicesConnectedList.
        /// </summary>
        public void SearchBus()
        {
            // A second call while a search runs is ignored.
            if (!bSearchEnabled && !tmrSearch.IsEnabled)
            {
                // Stops every device, this one included, and waits 500 ms before turning serial
                // communication back on.
                DeviceManager.StopCommunicationAllDevices();
                System.Threading.Thread.Sleep(500);
                EnableCommunication();
                tmrSearch.IsEnabled = true;
                bSearchEnabled = true;
                bAddressToSearch = 1;
                ucDeviceTCP.UpdateStatusLog("Searching Bus :", 1);
                // Clears the list, including this unit's own starting entry; only units that
                // answer are listed afterwards.
                DevReadBackData.DevicesConnectedList.Clear();
                ucDeviceTCP.UpdateProgressBar(0);
            }
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            // While SerialCom_TCP3500_1048G.bRxEnable is set the tick does nothing, so at most one
            // request goes out per 10 ms tick.
            if (this.bSearchEnabled && !SerialCom_TCP3500_1048G.bRxEnable)
            {
                // Addresses 1..127 are asked in turn, then 22 idle ticks (128..149) follow before
                // the end check.
                if (this.bAddressToSearch < 128)
                {
                    SerialCom_TCP3500_1048G.TxMsg_ReadChnannelVal(this.bAddressToSearch, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_FW_REV, 0);
                    ++this.bAddressToSearch;
                    // Progress uses the address after the increment: after asking 64, 65 * 100 /
                    // 127 = 51; after 127, 128 * 100 / 127 = 100.
                    ucDeviceTCP.UpdateProgressBar((ushort)(this.bAddressToSearch * 100 / 127));
                }
                else if (this.bAddressToSearch < 150)
                {
                    // Idle ticks after address 127 give the last units time to answer.
                    ++this.bAddressToSearch;
                }
                else
                {
                    // The timer keeps ticking while replies are still expected.
                    if (SerialCom_TCP3500_1048G.NoMoreMessagesExpected())
                    {
                        // The search ends only once NoMoreMessagesExpected returns true; until
                        // then the timer keeps ticking.
                        this.bSearchEnabled = false;
                        this.tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("", 1);
                        // Reports how many units were added to the connected list.
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count.ToString(), 1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the control word made of bControlWordBits[0..15] to this unit or to every unit in the list.
        /// </summary>
        public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
        {
            ushort uiControlWordFlags = 0;
            byte[] baData = new byte[2];
            // bControlWordBits needs at least 16 entries; entry i becomes bit i. Example: bits 0
            // and 4 give 0x0011, sent as 0x00 then 0x11.
            for (int i = 0; i < 16; ++i)
            {
                uiControlWordFlags |= (ushort)(Convert.ToUInt16(bControlWordBits[i]) << i);
            }
            baData[0] = (byte)(uiControlWordFlags >> 8);
            baData[1] = (byte)(uiControlWordFlags & 0xFF);

            ucDeviceTCP.UpdateStatusLog("--------------------", 1);
            ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
            if (bSetToAllDevices)
            {
                // Each listed address is parsed from decimal text. The frames go out back to back
                // with no pause and no read-back.
                for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; ++i)
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress, 1);
                    SerialCom_TCP3500_1048G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
                }
            }
            else
            {
                ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr.ToString(), 1);
                // Only this unit gets the word; the local flags are not updated.
                SerialCom_TCP3500_1048G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1048G.eChannelID.CHNID_PSU_CONTROL, baData, 1);
            }
            ucDeviceTCP.UpdateStatusLog("Setting control word done", 1);
        }

        public void AddDeviceToUploadList(byte bAddress)
        {
            // Added unselected, with revision 0, so RunUpload includes it.
            this.DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
        }

        public void ClearDeviceToUploadList()
        {
            // Clears the whole list, including this unit's own starting entry.
            this.DevReadBackData.DevicesConnectedList.Clear();
        }

        public UInt16 GetDeviceToUploadListCount()
        {
            // The count is cast to UInt16.
            return (UInt16)DevReadBackData.DevicesConnectedList.Count;
        }

        /// <summary>
        /// Stops every device and uploads to every unit in the upload list. The screen prepares
        /// the broadcast bootloader (btnTabUploadBrowse_Click sets bBroadCastEnabled); with the
        /// flag set SerialCom_TCP3500_1048G passes every unit's reply to this device.
        /// </summary>
        public void RunUpload()
        {
            for (int i = 0; i < DeviceManager.DevList.Count; ++i)
            {
                // Stops every device, this one included, and resets the tx buffer after each.
                DeviceManager.DevList[i].StopCommunication();
                SerialCom_TCP3500_1048G.ResetTxBuffer();
            }
            // Set before communication restarts, so replies from every unit reach this device. It
            // stays set after the upload starts.
            bBroadCastEnabled = true;
            EnableCommunication();
            byte[] baDeviceAddresess = new byte[DevReadBackData.DevicesConnectedList.Count];
            for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; ++i)
            {
                // Addresses are parsed from decimal text; a non-numeric entry throws.
                baDeviceAddresess[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
            }
            // BootloaderBroadcast must be assigned, or this call throws.
            BootloaderBroadcast.StartFWUpload(baDeviceAddresess);
        }

        /// <summary>
        /// Sets the read interval in ms; 0 is poll mode and ends endless reading.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            // Goes through the property, so tmrRead.Interval follows.
            ulReadInterval = ulSetReadInterval;
            // With 0, tmrRead_Tick disables the timer on its next tick.
            if (ulReadInterval == 0)
                this.bReadEndless = false;
        }
    }
}
