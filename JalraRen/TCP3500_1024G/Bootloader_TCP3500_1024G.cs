/*
 * Drives a firmware upload to a device bootloader over the serial link as a polled state machine
 * run from a 1 ms DispatcherTimer. OpenHexFile must run first: it loads the hex file as text
 * lines, which are later sent as numbered packets, and reads the firmware revision bytes.
 * StartFWUpload then takes the line count as the packet count, resets the counters and enables
 * both timers. Each tick calls UploadFW, which sends a command through BldCommand and waits while
 * the 100 ms timeout timer counts toward bBldCmdTimeOuted. It then acts on the status word that
 * ReceivedBldReply or ReceivedBldPacket stored in uiBldStatus, writing progress and messages to
 * the UI controls.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

namespace JalraRen.TCP3500_1024G
{
    public class Bootloader_TCP3500_1024G
    {
        #region SerialMessage
        /// <summary>
        /// Reply handshake for the current command: BldCommand moves eNoReply to eWaitForReply, the
        /// receive methods move eWaitForReply to eReplyRxed, and UploadFW sets it back to eNoReply
        /// once it accepts a reply or decides to resend.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        };

        #region FlagsInMessage
        /// <summary>
        /// Command words passed to BldCommand. The read-status command is 0, the same word
        /// WriteDataToFlash sends, where a packet number and packet data go with it.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        #endregion

        #region ReplyMessage
        /// <summary>
        /// Status bits in a reply. UploadFW compares the whole word for equality, so extra bits
        /// matter: for example 0x0003 is neither READY nor CRC_FAIL and ends the upload during the
        /// write phase.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;
        #endregion

        #endregion
        byte _bDevAddr = 0;
        public byte bDevAddr
        {
            set { _bDevAddr = value; }
            get { return _bDevAddr; }
        }
        bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Last status word, taken big-endian from bytes 8 and 9 of a received frame.
        /// </summary>
        UInt16 uiBldStatus = 0;
        #region Bootloader_Info
        byte _bPacketSize = 0;
        public byte bPacketSize
        {
            set { _bPacketSize = value; }
            get { return _bPacketSize; }
        }
        UInt16 _bPageSize = 1024;
        public UInt16 bPageSize
        {
            set { _bPageSize = value; }
            get { return _bPageSize; }
        }
        /// <summary>
        /// Bootloader version, split from the two nibbles of byte 11 by ReceivedBldReply.
        /// </summary>
        byte bBldMajorVer = 0;
        byte bBldMinorVer = 0;

        #endregion

        UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// When true, ReceivedBldReply also parses the version byte; the jump-to-bootloader step
        /// clears it and the info step sets it again, and it stays set for every later step.
        /// </summary>
        bool bStatusOnlyReply = true;

        private bool _bUploadEnabled = false;
        public bool bUploadEnabled
        {
            set { _bUploadEnabled = value; }
            get { return _bUploadEnabled; }
        }
        /// <summary>
        /// Raised by tmrBldCmdTimeOut_Tick once a command's wait expires; BldTimeout clears it both
        /// when arming and when disarming.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// uiBldCmdTimeOut is the wait expressed in 100 ms timer ticks; uiBldCmdTimeOutTickCnt
        /// counts ticks since the wait was armed.
        /// </summary>
        UInt16 uiBldCmdTimeOutTickCnt = 0;
        UInt16 uiBldCmdTimeOut = 0;
        /// <summary>
        /// dtStart marks when the erase was acknowledged and dtInterval when the last progress dot
        /// was written during the erase wait.
        /// </summary>
        DateTime dtStart;
        DateTime dtInterval;
        UInt16 uiTickCounter;

        eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;
        /// <summary>
        /// tmrUpload runs one UploadFW step per tick; tmrBldCmdTimeOut only counts ticks while a
        /// command waits for its reply.
        /// </summary>
        public DispatcherTimer tmrUpload = null;
        public DispatcherTimer tmrBldCmdTimeOut = null;

        /// <summary>
        /// UI controls written by the upload steps; they must be assigned before StartFWUpload,
        /// because the first UploadFW tick already sets pbarLog, btnBreakUpload and the log.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        public Bootloader_TCP3500_1024G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            // Start followed by IsEnabled = false leaves the timer wired to its handler with a 1
            // ms interval but stopped until StartFWUpload enables it.
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides a requested wait by this 100 ms interval, so changing the
            // interval rescales every timeout count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            // The write phase checks this flag on every tick and switches to the break state once
            // it is false.
            bUploadEnabled = true;
        }
        #region Open Hex

        /// <summary>
        /// Upload phases in the order UploadFW walks them; eStateBreakUpload is entered only from
        /// the write phase when bUploadEnabled is cleared.
        /// </summary>
        enum eStateUpload
        {
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished};

        // hex file to load
        public byte[] baHexFileAsBinary;

        /// <summary>
        /// One entry per text line of the hex file; StartFWUpload takes the entry count as the
        /// packet count, and the write phase sends entry N as packet N.
        /// </summary>
        public byte[][] baHexFileAsString;

        public ulong hex_start_address = 0;

        public bool hexformat_32bit = false;


        /// <summary>
        /// Returns false with a fixed message when the text read fails; otherwise it also reads the
        /// binary image and its format flag, then builds the revision and date text from a 16-byte
        /// block at a fixed image address.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile bf_r = new BinaryFile();

            byte[] ba_buff;

            if (bf_r.ReadBinaryFileAsText(filename, out baHexFileAsString) == true)
            {
                bf_r.ReadBinaryFile(filename, out baHexFileAsBinary,out hexformat_32bit);
                // get fw rev. info
                ba_buff = bf_r.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
   
                // Bytes 1 and 3 of that block become the major and minor revision, kept in the
                // public properties as well as in the returned text.
                bFWrevMajor = ba_buff[1];
                bFWrevMinor = ba_buff[3];

                // Each date byte prints as unpadded hex, so 0x05 gives "5" and 0x1A gives "1A";
                // the dotted order is byte 9, byte 8, then bytes 6 and 7 joined with no separator.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + ba_buff[9].ToString("X") + "." + ba_buff[8].ToString("X") + "." + ba_buff[6].ToString("X") + ba_buff[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                 
                return true;
            }
            else
            {
                sAppInfo="No Application Info in hex file";
                return false;
            }
        }
        
        #endregion
        #region Firmware Revision
        byte _bFWrevMinor = 0;
        byte _bFWrevMajor = 0;
        public byte bFWrevMinor
        {
            set { _bFWrevMinor = value; }
            get { return _bFWrevMinor; }
        }
        public byte bFWrevMajor
        {
            set { _bFWrevMajor = value; }
            get { return _bFWrevMajor; }
        }
        #endregion

        UInt16 uiPacketIdx=0;
        UInt16 uiTotalPacketCount=0;
        UInt16 uiRepeatPacketCnt=0;
        UInt16 uiRepeatedPacketSum=0;
        UInt16 uiProgressVal = 0;
        
        /// <summary>
        /// Rewinds the step machine and clears the retry counters, then enables both timers so the
        /// first tmrUpload tick sends the jump-to-bootloader command. baHexFileAsString must
        /// already be loaded, since its length becomes the packet count. Always returns true.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            

            return true;

        }

        /// <summary>
        /// Stops both timers directly so no further step runs, and rewinds eState so the next
        /// StartFWUpload starts from the jump-to-bootloader step; eReplyStatus is left as it is
        /// until StartFWUpload resets it.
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
            // Stopping the timer before the step makes the 1 ms interval count from the end of
            // each step, which can block for seconds, rather than from its start.
            tmrUpload.Stop();

            // A false result ends the upload: tmrUpload stays stopped until StartFWUpload enables
            // it again.
            if (UploadFW() == false)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                // After a successful jump to the application the timer stays stopped, so the
                // eStateUploadFinished case runs only if UploadFW is called again.
                if (eState == eStateUpload.eStateUploadFinished) tmrUpload.Stop();
                else tmrUpload.Start();
            }
        }

        /// <summary>
        /// Static, so the current phase is shared by every instance of this class.
        /// </summary>
        static eStateUpload eState = eStateUpload.eStateJumpToBld;
        /// <summary>
        /// Performs one step of the current phase and returns false to abort. Most phases branch
        /// three ways on eReplyStatus: with no reply pending they send the phase command, while
        /// waiting they abort once the timeout flag is raised, and with a reply in they check
        /// uiBldStatus and either advance eState with eReplyStatus reset to eNoReply or abort.
        /// </summary>
        public bool UploadFW()
        {

            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // Resets the bar and locks the break button, which stays disabled
                            // until the erase wait completes.
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Disarming first clears any timeout flag left from an earlier run
                            // before the new command arms its own wait.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            bStatusOnlyReply = false;
                            UpdateStatusLog("Jumping to bootloader...", 0);
                            if (JumpToBld() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Accepts READY alone or combined with APP_WORD or NO_APP, that is
                            // 0x0001, 0x8001 or 0x0005.
                            if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                                (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                                (uiBldStatus == BLD_STATUS_READY)
                                )
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Blocks the UI thread for 3 seconds before the next tick issues
                                // the info request.
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                case eStateUpload.eStateGetBldInfo:
                    {


                        bStatusOnlyReply = true;

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);
                            if (GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Only an exact READY passes here, so 0x8001, which the previous step
                            // accepted, fails this step.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                // Each half point added here and during the erase wait is later
                                // kept as the base of the write-phase progress scale.
                                pbarLog.Value += 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                        }
                        break;
                    }
                case eStateUpload.eStateClearFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {

                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            if (ClearFlash() == false)
                            {
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                // Both timestamps start together, so the dots and the 12-second
                                // wait are measured from the moment the erase was acknowledged.
                                uiTickCounter = 0;
                                dtStart = System.DateTime.Now;
                                dtInterval = System.DateTime.Now;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                
                case eStateUpload.eStateClearingFlash:
                    {
                        // Adds a dot and half a progress point roughly once per second, so about a
                        // dozen dots and some 6 points accrue before status polling begins; the
                        // dots continue while that poll waits.
                        if ((System.DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value+=0.5;
                            dtInterval = DateTime.Now;
                        }

                        uiTickCounter++;

                        // No status request is sent until 12 seconds after the erase was
                        // acknowledged; from then on the usual send, wait and check sequence runs
                        // on each tick.
                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                        {
                            if (eReplyStatus == eBldMsgStatus.eNoReply)
                            {
                                if (GetBldStatusAndInfo() == false)
                                {
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                            {
                                if (bBldCmdTimeOuted == true)
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                if (uiBldStatus == BLD_STATUS_READY)
                                {
                                    UpdateStatusLog(Messages.sStatusSucces, 1);
                                    eState = eStateUpload.eStateWriteFlash;
                                    eReplyStatus = eBldMsgStatus.eNoReply;

                                    btnBreakUpload.IsEnabled=true;

                                    // The bar value at this point, truncated to an integer,
                                    // becomes the base of the write-phase scale; for example 6.5
                                    // gives 6.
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
                    }
                case eStateUpload.eStateWriteFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                            // Sends the hex line at uiPacketIdx with that index as its packet
                            // number. A failed send counts as a retry and resets eReplyStatus so
                            // the next tick resends; the count is shared with timeouts and CRC
                            // failures, is cleared only by a READY reply, and its third increment
                            // for one packet aborts.
                            if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiRepeatPacketCnt++;
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                // A timeout counts as a retry and returns to eNoReply, so the same
                                // packet is resent on the next tick.
                                uiRepeatPacketCnt++;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Index is advanced first and stepped back only on CRC_FAIL; any
                            // other non-READY status ends the upload.
                            uiPacketIdx++;

                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // Retries this packet needed are added to the total that is logged
                                // when the phase ends, and the count is then cleared.
                                uiRepeatedPacketSum += uiRepeatPacketCnt;
                                uiRepeatPacketCnt = 0;
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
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
                            // Scales progress from the base to 100: with base 6 and 101 packets,
                            // index 50 gives 6 + 50 * 94 / 100 = 53, and index 100, the packet
                            // count minus 1, gives exactly 100.
                            pbarLog.Value = uiProgressVal + (uiPacketIdx * (100-uiProgressVal)) / ((double)uiTotalPacketCount-1);

                            eReplyStatus = eBldMsgStatus.eNoReply;


                        }

                        // Stop transfer
                        if (bUploadEnabled == false)
                        {
                            // Checked on every tick of this phase after any reply handling; the
                            // break state then ends the upload on the following tick.
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        // Runs on every tick of this phase, whether or not a reply was just
                        // handled, and leaves the phase once the index reaches the packet count
                        // minus 1.
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            // succesfully done - packets transfer
                            UpdateStatusLog("Packet Transmitt Fail Count :"+uiRepeatedPacketSum, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }



                        break;
                    }
                case eStateUpload.eStateJumpToApp:
                    {
                        // Every tick of this phase blocks the UI thread for 100 ms, including the
                        // ticks spent waiting for the reply.
                        Thread.Sleep(100);
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Jumping to application...", 0);
                            if (JumpToApp() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // A status other than READY ends the upload.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                case eStateUpload.eStateUploadFinished:
                    {
                        // Rewinds to the first phase so a later call starts a fresh upload.
                        eState = eStateUpload.eStateJumpToBld;
                        break;
                    }
                case eStateUpload.eStateBreakUpload:
                    {

                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        
                        // Returning false makes tmrUpload_Tick also log the general failure
                        // message and leave the timer stopped.
                        return false;
                    }

            }
            return true;
        }

        /// <summary>
        /// Promotes the state to eReplyRxed only while a reply is awaited and bMsgRxedSuccesfully
        /// is set; in every other case, eNoReply included, it sets and reports eWaitForReply. The
        /// result is the enum value, 0 to 3.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;

            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Sends one bootloader command unless a reply is still pending. A successful send arms a
        /// 1000 ms wait, which is 10 ticks of 100 ms, so bBldCmdTimeOuted rises on the 11th tick,
        /// about 1.1 s later. While a reply is pending it only refreshes the state through
        /// WaitForReply and returns false without sending.
        /// </summary>
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP3500_1024G.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // eTxError matches no branch in UploadFW, so the step that sent must reset
                    // the state or return false.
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

        #region Commands
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]);
        }

        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        /// <summary>
        /// Accepts a frame only while a reply is pending and otherwise returns false with no state
        /// changed. The status is big-endian from bytes 8 and 9, so 0x80 and 0x01 give 0x8001; with
        /// bStatusOnlyReply set, byte 11 also supplies the version, so 0x12 gives 1.2. The frame
        /// needs at least 10 bytes, or 12 in that mode.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

                if (bStatusOnlyReply == false)
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    bBldMajorVer = (byte)((baRxData[11]>>4) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[11] & 0x0F);
                    
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
                return false;
        }
        /// <summary>
        /// Same acceptance rule and status decoding as ReceivedBldReply, without the version byte,
        /// so a 10-byte frame is enough.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            else
                return false;
        }

        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }
       
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(0, uiPacketNumber, baPacketData);
        }
        #endregion


        #region Utility

        /// <summary>
        /// Bitwise CRC-8, most significant bit first, with polynomial 0x07, initial value 0 and no
        /// final XOR over the first datalength bytes; a length of 0 returns 0. For the single byte
        /// 0x01 the bit loop shifts seven times to reach 0x80, then the eighth step gives 0x100 ^
        /// 0x07, which the mask turns into 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0x00;           // start with 0

            for (int i = 0; i < datalength; ++i)            // for each byte from array
            {
                crc ^= (int)(data[i]) & 0xFF;                // XOR byte into least sig. byte of crc

                for (int j = 0; j < 8; ++j)                 // Loop over each bit (8 iterations)
                {
                    if ((crc & 0x80) != 0)           // If the uppermost bit(MSB) is set...
                    {
                        crc <<= 1;                 //...then xor the crc with the polynomial
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // Bits shifted above bit 7 never reach the tested bit 7 or the low byte, so
                // masking once per byte keeps the result within 0 to 255.
                crc &= 0xFF;
            }                                  // End for each byte from array

            return crc;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, initial value 0xFFFF and no final XOR, feeding
        /// each byte into the high byte; a length of 0 returns 0xFFFF. The compound shift on a
        /// UInt16 truncates to 16 bits, so the bit pushed out of position 15 is dropped at each
        /// step.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;

            for (int i = 0; i < datalength; i++)                    // for each byte from array
            {
                crc ^= (UInt16)((data[i] & 0xFF) << 8);

                for (int j = 0; j < 8; j++)                 // Loop over each bit (8 iterations)
                {

                    if ((crc & 0x8000) != 0)           // If the uppermost bit(MSB) is set...
                    {
                        crc <<= 1;                 //...then xor the crc with the polynomial
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }                                  // End for each byte from array

            return crc;
        }
        #endregion


        /// <summary>
        /// A new_line of 1 ends the line; any other value leaves it open, so the next call's text,
        /// such as the success or failure message after "Jumping to bootloader...", lands on the
        /// same line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            
                if (new_line == 1) text += Environment.NewLine;
                tbLog.AppendText(text);
                tbLog.ScrollToEnd();         
        }



        public static void DoEvents()
        {
            // The synchronous Invoke at ApplicationIdle priority returns only after the dispatcher
            // has processed pending higher-priority work such as input and rendering.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Enabling converts milliseconds to timer ticks by integer division, for example 1000 /
        /// 100 = 10, clears the flag and the count and restarts the timer; disabling stops the
        /// timer and clears only the flag. Interval.Milliseconds is just the millisecond component
        /// of the TimeSpan, which equals the whole interval at the 100 ms setting.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false; ;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Raises bBldCmdTimeOuted once the count exceeds the limit, that is on tick limit + 1,
        /// then stops itself; UploadFW polls the flag while it waits for a reply.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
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
