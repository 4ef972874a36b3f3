/*
 * Drives a firmware upload to one or more devices as a state machine that a 1 ms WPF
 * DispatcherTimer steps one tick at a time. OpenHexFile must run first to load the packets, then
 * StartFWUpload builds the device table and enables both timers. Each UploadFW call sends a
 * command or inspects replies that ReceivedBldReply recorded per device between ticks. A second
 * timer counts 100 ms ticks and raises a time-out flag that the states poll. The states send the
 * bootloader jump to each device in turn, broadcast the status read, clear and packet writes to
 * all, then send the application jump to each device in turn.
 */
using System;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S545G 
{
    public class Bootloader_TCP3500_1048S545G_Broadcast
    {
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per packet, indexed by packet number; its length sets the packet count in
        /// StartFWUpload, and each entry is sent as-is by WriteDataToFlash.
        /// </summary>
        public byte[][] baHexFileAsString;

        public bool hexformat_32bit = false;

        private byte[] _bDevAddr;
        public byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set {_bDevAddr = value; }
        }

        /// <summary>
        /// Only read by WaitForReply; no code here sets it to true.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;

        /// <summary>
        /// Reply tracking for one device; elements of saDevData are changed in place through the
        /// array index, so the struct copy semantics do not lose updates.
        /// </summary>
        public struct sDeviceData 
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            public ushort uiBldStatus;
            public ushort uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus; 
        }

        /// <summary>
        /// OR of every device's reply status, rebuilt while collecting broadcast replies, so one
        /// device's extra bit makes the combined value differ from BLD_STATUS_READY.
        /// </summary>
        private ushort uiBldStatus = 0;
        private byte _bPacketSize = 0;
        public byte bPacketSize
        {
            get { return _bPacketSize; }
            set { _bPacketSize = value; }
        }

        /// <summary>
        /// Packet index of the write in flight; stored into each device's record when its reply is
        /// taken.
        /// </summary>
        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Selects how ReceivedBldReply parses a reply: true reads bootloader version nibbles,
        /// false reads the echoed packet index.
        /// </summary>
        private bool bStatusOnlyReply = true;

        private bool _bUploadEnabled = false;
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick when the tick count passes uiBldCmdTimeOut; cleared only by
        /// BldTimeout.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;

        private byte _bFWrevMinor = 0;
        public byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        private byte _bFWrevMajor = 0;
        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        private byte _bFWrevBuild = 0;
        public byte bFWrevBuild
        {
            get { return _bFWrevBuild; }
            set { _bFWrevBuild = value; }
        }

        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        public const ushort BLD_JUMP_TO_APP = 0x4000;

        public const ushort BLD_CLEAR_FLASH = 0x0001;

        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// Status bits are tested both by exact equality and by mask, so combinations such as
        /// 0x8001 (APP_WORD | READY) matter.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        /// <summary>
        /// Target address for the commands BldCommandBroadcast sends to all devices at once.
        /// </summary>
        public const byte BLD_BROADCAST_GLOBAL_ADDRESS = 0x0000;


        public System.Windows.Threading.DispatcherTimer tmrUpload;
        public System.Windows.Threading.DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;

        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;

        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// The numeric values are relied on: the states AND these together, and only eReplyRxed (2)
        /// survives an AND with another value that has bit 1 set.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        }

        /// <summary>
        /// Static, so the upload state is shared by every instance of this class while the other
        /// fields are per instance.
        /// </summary>
        private static eStateUpload eState;
        /// <summary>
        /// States run in declaration order from eStateJumpToBld to eStateUploadFinished;
        /// eStateBreakUpload is entered only from the write step.
        /// </summary>
        private enum eStateUpload    // Firmware upload 
        {
            eStateJumpToBld=0,
            eStateGetBldInfo=1,
            eStateClearFlash=2,
            eStateClearingFlash=3,
            eStateWriteFlash=4,
            eStateJumpToApp=5,
            eStateBreakUpload=6,
            eStateUploadFinished=7
        };

        /// <summary>
        /// One entry per target address, in the order passed to StartFWUpload; the entry index is
        /// the device index given to BldCommand.
        /// </summary>
        private sDeviceData[] saDevData;

        /// <summary>
        /// Progress bar value, truncated to a whole number, when the write step begins; packet
        /// progress is scaled over the rest up to 100.
        /// </summary>
        private ushort uiProgressVal = 0;
        /// <summary>
        /// Device handled by the jump states, which address one device at a time and advance this
        /// after each accepted reply.
        /// </summary>
        private ushort uiDevIdx = 0;
    
        private DateTime dtStart;
        private DateTime dtInterval;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        private ushort uiTickCounter;
        /// <summary>
        /// Class-wide reply state; ReceivedBldReply accepts replies only while this is
        /// eWaitForReply, so the states set it before each send.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        

        // Constructor
        public Bootloader_TCP3500_1048S545G_Broadcast()
        {
            // Start followed by IsEnabled = false leaves both timers wired up but idle until
            // StartFWUpload enables them.
            tmrUpload = new System.Windows.Threading.DispatcherTimer();
            tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // The 100 ms interval is the unit BldTimeout divides by, so a time-out given in
            // milliseconds becomes a count of these ticks.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;

        }

        /// <summary>
        /// Loads the hex file in both packet-text and binary form. It fills sAppInfo with the
        /// version and build date. Returns false when either read fails.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // The && short-circuits, so the binary read runs only when the text read succeeds, and
            // both must succeed before the version bytes are read.
            BinaryFile hexfile = new BinaryFile();
            if (hexfile.ReadBinaryFileAsText(filename, out baHexFileAsString) && hexfile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                // Reads 16 bytes at a fixed image address; hexformat_32bit, set by the binary read
                // just above, is passed on to GetBytes.
                byte[] baBuildDate = hexfile.GetBytes(baHexFileAsBinary, 0x3F5FEEu, 16, this.hexformat_32bit);

                // Version fields come from the odd bytes 1, 3 and 5 of that block.
                this.bFWrevMajor = baBuildDate[1];
                this.bFWrevMinor = baBuildDate[3];
                this.bFWrevBuild = baBuildDate[5];

                // Date parts print in hex with no padding, so a byte 0x05 shows as "5"; bytes 6
                // and 7 are joined with no separator. The build number is stored but not shown
                // here.
                sAppInfo = "    Firmware Revision : " + this.bFWrevMajor.ToString() + "." + this.bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + baBuildDate[9].ToString("X") + "." + baBuildDate[8].ToString("X") + "." + baBuildDate[6].ToString("X") + baBuildDate[7].ToString("X") + Environment.NewLine + Environment.NewLine;

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Requires OpenHexFile to have succeeded, since the packet count comes from
        /// baHexFileAsString, and tbLog, pbarLog and btnBreakUpload to be assigned, since the first
        /// tick writes to them. An empty address array leaves no entry at index 0 for the first
        /// step to read.
        /// </summary>
        public bool StartFWUpload(byte[] bAddress)
        {
            this.bDevAddr = bAddress;
            saDevData = new sDeviceData[bAddress.Length];

            for (int i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }

            // Starts every upload from the bootloader jump, whatever state a previous run ended
            // in.
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            /* Variable Init */
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            uiDevIdx = 0;
            // Clears any partly received frame in the protocol layer so that stale bytes from
            // earlier traffic do not become a reply in the new run.
            Protocol_TCP3500_1048S545G.ResetRxedMessageFrame();

            return true;
        }

        /// <summary>
        /// Stops both timers at once, so no further step runs; the static state is reset so the
        /// next StartFWUpload begins at the bootloader jump.
        /// </summary>
        public bool BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        private void tmrUpload_Tick(object sender, EventArgs e)
        {

            // The timer is stopped while a step runs and restarted only after it returns, so the
            // next step is scheduled only once this one, including any Thread.Sleep inside it, is
            // done.
            tmrUpload.Stop();
            if (!UploadFW())
            {
                // A failed step leaves the timer off; only a new StartFWUpload turns it back on.
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop(); 
            }
            else
            {
                // After the last application jump is accepted the state is eStateUploadFinished
                // and the timer stays off, ending the run.
                if (eState == eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Stop(); 
                }
                else
                {
                    tmrUpload.Start(); 
                }
            }
           
        }


        /// <summary>
        /// Runs one step of the upload per call. Returns false on any failure, which ends the
        /// upload. Replies arrive through ReceivedBldReply, which changes reply states between
        /// calls.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    // Each device goes through eNoReply, then eWaitForReply after the send, then
                    // eReplyRxed once ReceivedBldReply matches its address; every tick handles one
                    // of these three cases.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        // Clears every device's record, not only this one, each time a new device
                        // starts its jump.
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        
                        // Set before the send because ReceivedBldReply drops any reply that
                        // arrives while the class-wide status is not eWaitForReply.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // The device index is cast to byte, so at most 256 devices are addressable
                        // here.
                        if (!JumpToBld(((byte)uiDevIdx)))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // No reply yet: the tick does nothing until the flag set about 1 s after
                        // the send (BldCommand arms 1000 ms) ends the upload.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts READY alone (0x0001) or READY with APP_WORD (0x8001) or with
                        // NO_APP (0x0005); any other value, such as one with CRC_FAIL, ends the
                        // upload.
                        if ((saDevData[uiDevIdx].uiBldStatus == (Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_APP_WORD | Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == (Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_NO_APP | Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the calling thread for 3 s per device, so the UI and any
                            // dispatcher-timer work on that thread pause too.
                            System.Threading.Thread.Sleep(3000);    // wait some seconds for the bootloader to run
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // All devices have jumped; their records are cleared so the
                                // broadcast steps start from eNoReply.
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                    saDevData[i].uiBldStatus = 0;
                                }
                            }                                
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                // Uses the class-wide eReplyStatus, not a per-device one, because the status read
                // is broadcast to all devices at once.
                case eStateUpload.eStateGetBldInfo:
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // BldCommandBroadcast sets the class-wide and every device status to
                        // eWaitForReply and arms a 2000 ms time-out before this returns.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Combines all devices: the AND stays eReplyRxed (2) only if every
                        // device's status has bit 1 set, and any device still at eNoReply (0) or
                        // eWaitForReply (1) drops it to 0.
                        eBldMsgStatus LastReplyStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;

                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            LastReplyStatus &= saDevData[i].eReplyStatus;
                            // Example: replies 0x0001 and 0x0005 OR to 0x0005, which fails the
                            // READY equality test in the next tick.
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (LastReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Requires the combined status to be exactly READY, so every device must
                        // report 0x0001 with no APP_WORD or NO_APP bit.
                        if (uiBldStatus == Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)
                        {
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString() + "." + saDevData[i].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }

                            // Progress so far: 0.5 for the info step, to which the clearing dots
                            // add.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearFlash:
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // On success the broadcast leaves eReplyStatus at eWaitForReply, which the
                        // clearing step relies on.
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // Replaces the 2000 ms time-out armed by the broadcast with 15000 ms,
                            // which is 150 ticks of 100 ms.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000); // 15s
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            // Returns without a failure line; tmrUpload_Tick writes the general
                            // failure message.
                            return false;
                        }
                    }

                    break;

                case eStateUpload.eStateClearingFlash:
                    // About once per second a dot is logged and the bar gains 0.5, so about 12
                    // dots pass before replies are checked.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    // Replies recorded by ReceivedBldReply during the first 12 s are not looked at
                    // until this point; the 15 s time-out leaves about 3 s to complete the set.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))     // 12s
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            // uiBldStatus is not cleared in this step, so it still holds READY
                            // from the info step and the device statuses OR onto that value.
                            eBldMsgStatus LastReplyStatus = eBldMsgStatus.eReplyRxed;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                LastReplyStatus &= saDevData[i].eReplyStatus;
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }
                            if (LastReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;

                                btnBreakUpload.IsEnabled = true;

                                // Cast to ushort truncates, e.g. 0.5 plus 12 dots of 0.5 gives 6.5
                                // and stores 6.
                                uiProgressVal = (ushort)pbarLog.Value;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                case eStateUpload.eStateWriteFlash:
                    // Sized from bPacketSize; the packet actually sent is the entry in
                    // baHexFileAsString.
                    byte[] baPacketData = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Recorded before the send so ReceivedBldReply can store which packet a
                        // reply belongs to.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // A failed send sets eTxError inside BldCommandBroadcast; resetting to
                            // eNoReply makes the next tick resend the same packet.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            // The upload stops on the third failure of the same packet. The count
                            // is cleared when a written packet moves the index on.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On time-out the same packet is retried: all records go back to eNoReply,
                        // and the aggregation below then yields 0, so the status stays eNoReply
                        // and the next tick resends.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                                
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }

                            // The 500 ms pause before the retry blocks the calling thread.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            System.Threading.Thread.Sleep(500);
                        }

                        // Same all-devices AND and status OR as in the info step; the step waits
                        // until every device has replied.
                        eBldMsgStatus LastReplyStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;

                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            LastReplyStatus &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (LastReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first and then rolled back on a CRC fail. So a
                        // CRC_FAIL from any unit resends the packet, while any other non-READY status ends
                        // the upload.
                        uiPacketIdx++;

                        if (uiBldStatus == Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }


                        // Example: uiProgressVal 6, 101 packets, index 50 gives 6 + 50 * 94 / 100
                        // = 53.
                        pbarLog.Value = uiProgressVal + (((double)uiPacketIdx) * (100-uiProgressVal) / (uiTotalPacketCount - 1));
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        for (int i = 0; i < saDevData.Length; i++)
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // Checked after every write tick; once bUploadEnabled is false, the next tick
                    // runs eStateBreakUpload, which logs and returns false.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    else
                    {
                        // The write step ends when the index reaches uiTotalPacketCount - 1; with
                        // 101 packets that is after the packet at index 99 is accepted.
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;

                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                        }
                    }
                    break;


                case eStateUpload.eStateJumpToApp:
                    // Waits 100 ms on every tick of this state, also while polling for a reply.
                    System.Threading.Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);

                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // As with the bootloader jump, each device is addressed on its own with a
                        // 1000 ms time-out.
                        if (!JumpToApp(((byte)uiDevIdx)))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Same three accepted status values as the bootloader jump.
                        if ((saDevData[uiDevIdx].uiBldStatus == (Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_APP_WORD | Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == (Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_NO_APP | Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == Bootloader_TCP3500_1048S545G_Broadcast.BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            System.Threading.Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;

                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                
                // Not reached through tmrUpload_Tick, which stops the timer once this state is
                // set; a direct UploadFW call would reset the state to the bootloader jump.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;              
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the status as a byte: 2 (eReplyRxed) only when already waiting and
        /// bMsgRxedSuccesfully is set, otherwise sets and returns 1 (eWaitForReply).
        /// </summary>
        public byte WaitForReply()
        {
            if ((this.eReplyStatus == eBldMsgStatus.eWaitForReply) && (this.bMsgRxedSuccesfully))
            {
                this.eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            
            return (byte)this.eReplyStatus;
        }

        /// <summary>
        /// Sends only when not already waiting; a call made while waiting sends nothing, refreshes
        /// the status through WaitForReply and returns false.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                // Every device is marked waiting so ReceivedBldReply accepts one reply from each
                // address.
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                if (SerialCom_TCP3500_1048S545G.TxMsg_WriteBootloader(Bootloader_TCP3500_1048S545G_Broadcast.BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, false))
                {
                    // 2000 ms gives 20 ticks of 100 ms; the flag is raised on the 21st tick, about
                    // 2.1 s after the send.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 2000);
                    return true;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else
            {
                eReplyStatus = ((eBldMsgStatus)WaitForReply());
                return false;
            }
        }

        /// <summary>
        /// Unicast form of BldCommandBroadcast, keyed on one device's own reply status and using a
        /// 1000 ms time-out (10 ticks).
        /// </summary>
        public bool BldCommand(byte bDevIdx, ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;

                // Sends to the device's own address rather than the broadcast address; the boolean
                // argument differs from the broadcast call.
                if (SerialCom_TCP3500_1048S545G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else
            {
                saDevData[bDevIdx].eReplyStatus = ((eBldMsgStatus)WaitForReply());
                return false;
            }
        }

        public bool JumpToApp(byte bDevIdx)
        {
            // The device address goes in the packet-number argument; there is no payload.
            return BldCommand(bDevIdx, Bootloader_TCP3500_1048S545G_Broadcast.BLD_JUMP_TO_APP, (ushort)saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, Bootloader_TCP3500_1048S545G_Broadcast.BLD_JUMP_TO_BLD, (ushort)saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        public bool GetBldStatusAndInfo()
        {
            // Sent while bStatusOnlyReply is true, so each reply is parsed for bootloader version
            // nibbles.
            return BldCommandBroadcast(Bootloader_TCP3500_1048S545G_Broadcast.BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        /// <summary>
        /// Takes a reply only when the class-wide status and the matching device's status are both
        /// eWaitForReply, so a second reply from the same address, or one from an unknown address,
        /// returns false.
        /// </summary>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
                {
                    if (bRxAddr == saDevData[i].bDevAddr)
                    {
                        if (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Status is big-endian in bytes 0 and 1, e.g. 0x80, 0x01 gives 0x8001.
                            saDevData[i].uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                            if (!bStatusOnlyReply)
                            {
                                saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                                
                                // Echoed packet index is big-endian in bytes 4 and 5 with the top
                                // bit masked off, e.g. 0x80, 0x05 gives 5.
                                if (saDevData[i].uiLastPacketIdx == ((((baRxData[4]) & 0x7F) << 8) + baRxData[5]))
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                    return true;
                                }
                                else
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                    return true;
                                }
                            }
                            else
                            {
                                // Byte 5 carries the version as two nibbles, e.g. 0x23 gives major
                                // 2, minor 3.
                                saDevData[i].bBldMajorVer = (byte)((baRxData[5] >> 4) & 0x0F);
                                saDevData[i].bBldMinorVer = (byte)(baRxData[5] & 0x0F);
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool ClearFlash()
        {
            return BldCommandBroadcast(Bootloader_TCP3500_1048S545G_Broadcast.BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // Command word 0 marks a data packet; the packet number travels with it.
            return BldCommandBroadcast(0, uiPacketNumber, baPacketData);
        }


        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only the value 1 appends a line break; any other value leaves the text open so a
            // later status word lands on the same line.
            if (new_line == 1)
                text = text + Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Converts milliseconds to timer ticks by integer division by the 100 ms interval,
                // e.g. 15000 gives 150; the division drops remainders.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                // Re-arming clears the flag and count, so a new command always gets its full
                // time-out.
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if(!enable)
            {
                // Disabling also clears the flag, which ends the time-out checks until the next
                // send arms the timer.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            
            uiBldCmdTimeOutTickCnt++;
            // Strictly greater, so the flag is raised one tick after the count equals the limit:
            // 10 ticks arms about 1.1 s.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        
        }
    }
}
