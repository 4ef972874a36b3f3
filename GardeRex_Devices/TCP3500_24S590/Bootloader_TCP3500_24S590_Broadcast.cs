/*
 * Runs a firmware upload to one or more devices as a state machine driven by a 1 ms WPF
 * DispatcherTimer, one step per tick. OpenHexFile loads the image, StartFWUpload records the
 * target addresses and starts the timer, and each tick calls UploadFW. UploadFW jumps each device
 * into its bootloader in turn, then broadcasts a status read, a flash erase and the page writes,
 * then jumps each device on again. Commands mark reply slots as waiting and arm a 100 ms-tick
 * timeout; ReceivedBldReply fills the slots and later ticks poll them.
 */
using System;
using System.Text;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.Windows;
using ZennoTec;

namespace GardeRex_Devices.TCP3500_24S590
{
    /// <summary>
    /// Holds the loaded image, per-device reply state and two timers. The timer handlers run on the
    /// dispatcher thread that created the timers and touch tbLog, pbarLog and btnBreakUpload
    /// directly, so those must be assigned before the first tick.
    /// </summary>
    public class Bootloader_TCP3500_24S590_Broadcast
    {
        /// <summary>
        /// Full binary image from OpenHexFile; here only a 16-byte header is read from it.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per line of the hex file; each element is sent as one packet, and the
        /// element count becomes uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        public UInt64 hex_start_address;
        public Boolean hexformat_32bit;
        private byte[] _bDevAddr;
        private byte _bPacketSize;
        private UInt16 _bPageSize = 1024;
        private UInt16 uiLastPacketIdx;
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Chooses what ReceivedBldReply stores: false keeps the status word and uiLastPacketIdx,
        /// true also takes the bootloader version from reply bytes 10 and 11. Only the status-read
        /// phase sets it true.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private UInt16 uiBldStatus;
        private Boolean _bUploadEnabled;
        /// <summary>
        /// Raised by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut, cleared by
        /// both branches of BldTimeout, and polled by UploadFW while it waits for replies.
        /// </summary>
        private Boolean bBldCmdTimeOuted;
        private UInt16 uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Timeout limit in ticks of tmrBldCmdTimeOut, converted from milliseconds by BldTimeout.
        /// </summary>
        private UInt16 uiBldCmdTimeOut;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        public const ushort BLD_JUMP_TO_BLD = 0x80;
        public const ushort BLD_BOOT_CONTROL = 0x04;
        public const ushort BLD_WRITE_PAGE = 0x02;
        public const ushort BLD_CLEAR_FLASH = 0x01;
        public const ushort BLD_READ_BOOT_STATUS = 0x00;
        /// <summary>
        /// Status bits in the reply word; they combine, e.g. 0x8001 is APP_WORD together with
        /// READY.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x01;
        public const ushort BLD_STATUS_CRC_FAIL = 0x02;
        public const ushort BLD_STATUS_NO_APP = 0x04;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x08;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x10;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;
        private UInt16 uiPacketIdx;
        private UInt16 uiTotalPacketCount;
        /// <summary>
        /// Consecutive failed attempts for the current packet; when it passes 2, that is on the
        /// third failure, the upload aborts. It is added to uiRepeatedPacketSum and reset when a
        /// packet succeeds.
        /// </summary>
        private UInt16 uiRepeatPacketCnt;
        private UInt16 uiRepeatedPacketSum;
        /// <summary>
        /// Whole-number progress value reached when the erase finished; write progress is scaled
        /// from here up to 100.
        /// </summary>
        private UInt16 uiProgressVal;
        /// <summary>
        /// dtStart marks when the erase began, because replies are only checked after 12 s;
        /// dtInterval marks the last one-second progress step.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter;
        /// <summary>
        /// Index into saDevData for the per-device jump phases, advanced after each accepted reply
        /// and reset to 0 when such a phase ends.
        /// </summary>
        private UInt16 uiDevIdx;
        /// <summary>
        /// The numeric values 0 to 3 matter. UploadFW joins the device states with bitwise AND,
        /// starting from eReplyRxed (2). 2 &amp; 2 stays 2, but a single eWaitForReply (1) or
        /// eNoReply (0) drops the result to 0.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,     // default wait state
            eWaitForReply,
            eReplyRxed,
            eTxError
        }
        public System.Windows.Threading.DispatcherTimer tmrUpload;
        public System.Windows.Threading.DispatcherTimer tmrBldCmdTimeOut;
        public System.Windows.Controls.TextBox tbLog;
        public System.Windows.Controls.ProgressBar pbarLog;
        public System.Windows.Controls.Button btnBreakUpload;
        /// <summary>
        /// Static, so all instances of this class share one upload state.
        /// </summary>
        private static eStateUpload eState;
        private enum eStateUpload
        {
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }
        /// <summary>
        /// Combined reply state for broadcast commands. ReceivedBldReply accepts no reply unless
        /// this is eWaitForReply, even in the per-device phases.
        /// </summary>
        private eBldMsgStatus eReplyStatus;

        /// <summary>
        /// Reply tracking for one target address. As a struct it is changed in place through
        /// saDevData[i]; editing a copied local would leave the array unchanged.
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

        public byte[] bDevAddr
        {
            get
            {
                return _bDevAddr;
            }
            set
            {
                _bDevAddr = value;
            }
        }

        public byte bPacketSize
        {
            get
            {
                return _bPacketSize;
            }
            set
            {
                _bPacketSize = value;
            }
        }

        public UInt16 bPageSize
        {
            get
            {
                return _bPageSize;
            }
            set
            {
                _bPageSize = value;
            }
        }

        public Boolean bUploadEnabled
        {
            get
            {
                return _bUploadEnabled;
            }
            set
            {
                _bUploadEnabled = value;
            }
        }

        public byte bFWrevMinor
        {
            get
            {
                return _bFWrevMinor;
            }
            set
            {
                _bFWrevMinor = value;
            }
        }

        public byte bFWrevMajor
        {
            get
            {
                return _bFWrevMajor;
            }
            set
            {
                _bFWrevMajor = value;
            }
        }

        /// <summary>
        /// One entry per address given to StartFWUpload, in the same order; uiDevIdx and the
        /// broadcast joins walk it.
        /// </summary>
        sDeviceData[] saDevData;

        /// <summary>
        /// Both timers end up stopped here, since Start followed by IsEnabled = false turns them
        /// off until StartFWUpload enables them. Handlers are attached only here, so repeated
        /// uploads reuse the same timers.
        /// </summary>
        public Bootloader_TCP3500_24S590_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // 1 ms between steps. The tick handler stops the timer while a step runs, so the real
            // pace is each step's duration plus this interval.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // This 100 ms interval is the unit BldTimeout divides by when it converts milliseconds
            // to ticks.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }

        /// <summary>
        /// Reads the hex file twice: as text lines for the packets and as a binary image for the
        /// header. It then builds a revision and date summary. If either read fails, the &amp;&amp;
        /// skips the rest, sAppInfo gets the error message and false is returned.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] baHexFileAsBinaryHeader;
            BinaryFile hexFile = new BinaryFile();

            if (hexFile.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString)
                && hexFile.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, UInt32.MaxValue))
            {
                // Takes 16 bytes at a fixed address of the image. Bytes 1 and 3 become the
                // revision, and bytes 9, 8, 6 and 7 become the date text.
                baHexFileAsBinaryHeader = hexFile.GetBytes(baHexFileAsBinary, 0x3F670E, 16, hexformat_32bit);
                bFWrevMajor = baHexFileAsBinaryHeader[1];
                bFWrevMinor = baHexFileAsBinaryHeader[3];
                // The revision prints in decimal and the date bytes in unpadded hex, so 0x05 shows
                // as "5" and 0x12 as "12". The last two date bytes are joined with no separator.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                "    Firmware Date      : " + baHexFileAsBinaryHeader[9].ToString("X") + "." + baHexFileAsBinaryHeader[8].ToString("X") + "." + baHexFileAsBinaryHeader[6].ToString("X") + baHexFileAsBinaryHeader[7].ToString("X") + Environment.NewLine +
                Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = Messages.sAppInfoError;
                return false;
            }
        }

        /// <summary>
        /// Prepares a new upload to the given addresses and enables both timers; the work itself
        /// happens on later ticks. OpenHexFile must have succeeded first, as
        /// baHexFileAsString.Length is read here. The method returns true in every case.
        /// </summary>
        public bool StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;
            // New slots start zeroed, so each begins as eNoReply with status 0.
            saDevData = new sDeviceData[bAddress.Length];
            for (int i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // Narrowed to 16 bits, so a file with more than 65535 lines would wrap the count.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            Protocol_TCP3500_24S590.ResetRxedMessageFrame();
            uiDevIdx = 0;
            return true;
        }

        /// <summary>
        /// Clears bUploadEnabled, stops both timers, puts eState back to the first phase and logs
        /// the interruption.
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

        /// <summary>
        /// Runs one UploadFW step per tick. A false result stops the timer and logs failure, and
        /// eStateUploadFinished stops it without restarting; any other result restarts it for the
        /// next step.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps ticks from queuing while a step runs, and a step can take
            // seconds because of Thread.Sleep.
            tmrUpload.Stop();
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }
            if (eState == eStateUpload.eStateUploadFinished) { tmrUpload.Stop(); return; }
            tmrUpload.Start();
        }

        /// <summary>
        /// Advances the upload by one step according to eState and the reply states, and returns
        /// false to abort. A phase typically spends one tick sending, several ticks polling the
        /// replies or bBldCmdTimeOuted, and one tick judging the status words before it moves on.
        /// </summary>
        public bool UploadFW()
        {
            // begin with stay in bootloader
            switch (eState)
            {
                // Devices enter the bootloader one at a time through uiDevIdx, each with its own
                // BldCommand.
                case eStateUpload.eStateJumpToBld:
                    // eNoReply for the current device means its command has not been sent yet.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears every slot, including those already handled, so no status word is
                        // left over from an earlier run.
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // Stops any running timeout and clears its flag before the new command
                        // arms a fresh one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // Set before sending, because ReceivedBldReply ignores all replies unless
                        // this class-level state is eWaitForReply.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToBld(Convert.ToByte(uiDevIdx)))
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
                        // bootloader mode exist
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                           (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                           (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            // Reached only when the status word is exactly READY, READY with
                            // NO_APP, or READY with APP_WORD. For example, 0x8001 passes, while
                            // 0x0003 (READY with CRC_FAIL) aborts the upload.
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Pauses the dispatcher thread for 3 s before the next device is
                            // addressed; no tick of either timer runs meanwhile.
                            Thread.Sleep(3000);
                            uiDevIdx++;
                            // After the last address the phase moves to the broadcast status read,
                            // with uiDevIdx and every slot reset.
                            if(uiDevIdx == saDevData.Length)
                            {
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

                // From here on commands are broadcast, and all device slots are judged together.
                case eStateUpload.eStateGetBldInfo:
                    // Makes ReceivedBldReply also store the bootloader version bytes for this
                    // command.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {                    // send command to read bootloader status
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Logged as soon as the broadcast has been sent, before any device has
                        // replied.
                        UpdateStatusLog(Messages.sStatusSucces, 1);

                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {             // wait for reply
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // The AND-join reaches eReplyRxed only once every device has answered.
                        // uiBldStatus is rebuilt each tick as the OR of all status words, so an
                        // error bit from any device shows in the combined value.
                        eBldMsgStatus eStatusJoin;
                        uiBldStatus = 0;
                        eStatusJoin = eBldMsgStatus.eReplyRxed;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            eStatusJoin &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (eStatusJoin == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {                  // reply rx finished, wait for new command
                        // The combined word must equal READY alone. With devices reporting 0x0001
                        // and 0x8001, the OR is 0x8001 and the phase fails.
                        if (uiBldStatus == BLD_STATUS_READY)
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
                            // The erase phase keeps adding to the progress bar from this value.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                // The erase command is broadcast once, and its key travels in the packet-number
                // field.
                case eStateUpload.eStateClearFlash:
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // Replaces the 1500 ms timeout armed by BldCommandBroadcast with 15000
                            // ms, i.e. 150 ticks of 100 ms.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else { return false; }
                    }

                    break;

                case eStateUpload.eStateClearingFlash:
                    // About once per second adds a dot to the log and 0.5 to the progress bar, so
                    // roughly 12 dots and 6 points before replies are checked.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // Nothing is polled during the first 12 s. The 15 s timeout then leaves about
                    // 3 s in which the replies must complete.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            // Same AND-join as the status phase, but here uiBldStatus is ORed onto
                            // its current value instead of starting from 0.
                            eBldMsgStatus eStatusJoin;
                            eStatusJoin = eBldMsgStatus.eReplyRxed;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                eStatusJoin &= saDevData[i].eReplyStatus;
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }
                            if (eStatusJoin == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // The erase must leave the combined status at exactly READY. Packet
                            // writing then starts and the Break button is re-enabled.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                               }
                                btnBreakUpload.IsEnabled = true;
                                // Truncates the bar value, e.g. 6.5 becomes 6, as the base for
                                // write progress.
                                uiProgressVal = (UInt16)pbarLog.Value;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                // Each packet goes through send, reply polling and evaluation before the next
                // index is sent.
                case eStateUpload.eStateWriteFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Recorded so that the replies to this packet store its index in each
                        // device slot.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // A third failed send aborts the upload; otherwise the next tick
                            // retries the same index.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On timeout every slot returns to eNoReply, so the next tick resends the
                        // same uiPacketIdx; the third timeout aborts.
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
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // After the timeout path the join below finds all slots at eNoReply,
                            // so the state stays eNoReply.
                            Thread.Sleep(500);
                        }
                        eBldMsgStatus eStatusJoin;
                        uiBldStatus = 0;
                        eStatusJoin = eBldMsgStatus.eReplyRxed;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            eStatusJoin &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (eStatusJoin == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first and stepped back below if the packet has to
                        // be resent.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            // A set CRC_FAIL bit, e.g. a combined 0x0003, resends the same packet
                            // for up to three tries. Any other word that is not READY aborts the
                            // upload.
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
                        // Scales progress from uiProgressVal up to 100 over the packet count. With
                        // uiProgressVal 6, 101 packets and index 50, the bar shows 6 + 50 * 94 /
                        // 100 = 53.
                        pbarLog.Value = uiProgressVal + (Convert.ToDouble(uiPacketIdx) * (100 - uiProgressVal) / (Convert.ToDouble(uiTotalPacketCount - 1)));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                    }
                    // BreakUpload clears this flag; the next tick then runs eStateBreakUpload,
                    // which returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // The phase ends when the index reaches uiTotalPacketCount - 1, so with 10 hex
                    // lines the indices 0 to 8 are written.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }
                    break;

                // As in the bootloader jump phase, each device is addressed in turn and must
                // answer with one of the accepted status words.
                case eStateUpload.eStateJumpToApp:
                    // Every tick in this phase pauses 100 ms first.
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        // Must be set before the send so that ReceivedBldReply accepts this
                        // device's answer.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToApp(Convert.ToByte(uiDevIdx)))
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
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            // Pauses 500 ms before the next device.
                            Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // After the last device, the tick handler sees this state and
                                // stops tmrUpload without restarting it.
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;

                                eReplyStatus = eBldMsgStatus.eNoReply;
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

                // Reached only if UploadFW is called again after finishing, and just resets to the
                // first phase.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Returning false makes the tick handler stop the timer and log its general
                // failure line as well.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Moves eReplyStatus to eReplyRxed only when it is already eWaitForReply and
        /// bMsgRxedSuccesfully is set. Any other state, including eNoReply and eTxError, becomes
        /// eWaitForReply. The result is returned as a byte, which callers cast back.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Sends one command to the global address and marks the class state and every device slot
        /// as waiting, so ReceivedBldReply tracks each device's reply separately. If a broadcast is
        /// already pending, nothing is sent: WaitForReply updates the state and false is returned.
        /// </summary>
        public Boolean BldCommandBroadcast(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }
                if (SerialComMessages_TCP3500_24S590.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // 1500 ms is 15 ticks, so bBldCmdTimeOuted is raised on the 16th tick, about
                    // 1.6 s after sending.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                else
                {
                    // A failed send sets eTxError at class level, while the device slots stay
                    // eWaitForReply.
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }            
        }
        
        /// <summary>
        /// Sends to a single device: only the slot at bDevIdx is marked waiting, and the frame goes
        /// to that slot's address. The class-level eReplyStatus is not touched here, so the caller
        /// must set it to eWaitForReply itself.
        /// </summary>
        public Boolean BldCommand(byte bDevIdx, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialComMessages_TCP3500_24S590.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // 1000 ms is 10 ticks, so the timeout flag is raised on the 11th tick.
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
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        public Boolean JumpToApp(byte bDevIdx)
        {
            // Sends to the slot at bDevIdx with the device address in the packet-number field and
            // no payload, and returns BldCommand's result.
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        public Boolean JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        /// <summary>
        /// Broadcasts the boot-control command with packet number 0 and no payload; the replies to
        /// it carry the bootloader version.
        /// </summary>
        public Boolean GetBldStatusAndInfo()
        {
            return BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new byte[0]);
        }

        /// <summary>
        /// Stores a reply from bRxAddr in the first slot with that address that is still waiting,
        /// and returns true only then. Replies are ignored while the class state is not
        /// eWaitForReply, and a repeated reply is ignored because the slot is no longer waiting.
        /// baRxData needs at least 10 bytes, or 12 when bStatusOnlyReply is true.
        /// </summary>
        public Boolean ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
                {
                    if (bRxAddr == saDevData[i].bDevAddr)
                    {
                        if (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Big-endian status word from bytes 8 and 9: bytes 0x80 and 0x01 give
                            // 0x8001.
                            saDevData[i].uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                            if (bStatusOnlyReply == false)
                            {
                                saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            else
                            {
                                saDevData[i].bBldMajorVer = baRxData[10];
                                saDevData[i].bBldMinorVer = baRxData[11];
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// While a reply is awaited, sets the class-level uiBldStatus and eReplyStatus from one
        /// frame, bypassing the device slots, and returns true; otherwise returns false. baRxData
        /// needs at least 10 bytes.
        /// </summary>
        public Boolean ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Broadcasts the erase command, with the key in the packet-number field.
        /// </summary>
        public Boolean ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new byte[0]);
        }

        /// <summary>
        /// Broadcasts one page-write packet with its index; the payload is one line of
        /// baHexFileAsString.
        /// </summary>
        public Boolean WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise CRC-8 with polynomial 0x07, most significant bit first, over the first
        /// datalength bytes. Only the low byte ever feeds the result, because bit 7 picks the
        /// branch and the value is masked after each byte, so the 0xffff start acts as 0xFF. When
        /// datalength is 0, 0xffff is returned.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int i, j, h;
            int crc = 0xffff;

            for (i = 0; i < datalength; i++)
            {
                crc = crc ^ (data[i] & 0xFF);
                for (j = 0; j < 8; j++)
                {
                    h = ((crc & 0x80) & 0xff);
                    if (!(h == 0))
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                crc = crc & 0xFF;
            }
            return crc;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, most significant bit first, start value 0xFFFF
        /// and no final XOR; each byte enters the high half. When datalength is 0, 0xFFFF is
        /// returned.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            int i, j;
            UInt16 crc = 0xffff;

            for (i = 0; i < datalength; ++i)
            {
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (UInt16)(crc << 1);
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Appends text to tbLog and scrolls to the end. new_line 1 adds a line break, and any
        /// other value continues the line, which is how "Packet n..." and its result share a line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text = text + Environment.NewLine;
            }
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Blocks until the dispatcher has run all work queued above ApplicationIdle priority, by
        /// invoking an empty delegate at that priority.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { ; }));
        }

        /// <summary>
        /// Arms or stops the reply timeout. Enabling divides the milliseconds by the timer interval
        /// in integer arithmetic (1500 / 100 = 15), resets the tick count and flag, and starts the
        /// timer. Disabling stops the timer and clears the flag.
        /// </summary>
        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // Uses only the Milliseconds part of Interval, which is 100 with the interval set
                // in the constructor.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Counts timeout ticks. Once the count exceeds uiBldCmdTimeOut, the timer stops itself and
        /// raises bBldCmdTimeOuted for UploadFW to see.
        /// </summary>
        void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
    }
}
