/*
 * Drives a firmware upload to one device as a state machine stepped by a 1 ms dispatcher timer:
 * enter the bootloader, read its status and version, clear flash, wait for the erase, write the
 * rows of the loaded hex file as numbered packets, then send the final jump. Each step sends one
 * command through BldCommand and then waits across later ticks until the receive path calls
 * ReceivedBldReply or ReceivedBldPacket, or until a second 100 ms timer sets the timeout flag.
 * OpenHexFile must succeed first so the packet rows exist, and tbLog, pbarLog and btnBreakUpload
 * must be assigned before StartFWUpload, since the states write to them.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.TXP3500_1048G
{
    public class Bootloader_TXP3500_1048G
    {
        // internal bootloader control word bit definition
        public const UInt16 BLD_JUMP_TO_BLD = 0x0080;
        /// <summary>
        /// Control-word values passed to BldCommand: BOOT_CONTROL asks for status and version,
        /// WRITE_PAGE carries one packet and CLEAR_FLASH starts the erase.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x0004;
        public const UInt16 BLD_WRITE_PAGE = 0x0002;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;

        // internal bootloader status word bit definition
        public const UInt16 BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// Status bits read from bytes 8–9 of a reply. The states compare the whole word for
        /// equality instead of testing single bits, so 0x0003 (READY plus CRC_FAIL) matches neither
        /// READY nor CRC_FAIL.
        /// </summary>
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF;

        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Upload steps in their normal order; UploadFW moves forward one state when the reply to
        /// that state's command is accepted.
        /// </summary>
        private enum eStateUpload : int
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
        /// Progress of the current command: NoReply means the next tick sends it, WaitForReply
        /// means it is out and the tick checks the timeout, ReplyRxed means uiBldStatus holds the
        /// new status word. A failed send leaves TxError.
        /// </summary>
        public enum eBldMsgStatus : int
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Filled by OpenHexFile and read only there, to pull the application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet, indexed by packet number; its row count becomes uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;

        public UInt64 hex_start_address = 0;
        public Boolean hexformat_32bit = false;

        private byte _bDevAddr = 0;
        private bool bMsgRxedSuccesfully = false;

        // bootloader info
        private UInt16 uiBldStatus = 0;
        private byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;
        private UInt16 uiLastPacketIdx = 0;

        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        private static eStateUpload eState;
        private Bootloader_TXP3500_1048G.eBldMsgStatus eReplyStatus;
        /// <summary>
        /// dtStart marks the start of the erase wait and dtInterval the last progress dot.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter;
        public DispatcherTimer tmrUpload;

        /// <summary>
        /// Chooses how ReceivedBldReply reads bytes 10–11: false while entering the bootloader,
        /// true from the info state on, where they are taken as the bootloader version.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private bool _bUploadEnabled = false;

        public DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick limit passes and polled by UploadFW while a
        /// reply is awaited; BldTimeout clears it.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        private UInt16 uiBldCmdTimeOut = 0;

        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;

        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        /// <summary>
        /// Consecutive attempts at the current packet, reset on success; the third failure ends the
        /// upload. The total of these attempts goes into uiRepeatedPacketSum, which is logged at
        /// the end.
        /// </summary>
        private UInt16 uiRepeatPacketCnt = 0;
        private UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress-bar value when writing starts, used as the base of the write-phase scale.
        /// </summary>
        private UInt16 uiProgressVal = 0;

        #region Properties
        public byte bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        public byte bPacketSize
        {
            get { return _bPacketSize; }
            set { _bPacketSize = value; }
        }

        public UInt16 bPageSize
        {
            get { return _bPageSize; }
            set { _bPageSize = value; }
        }

        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        public byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        public byte bFWrevBuild
        {
            get { return _bFWrevBuild; }
            set { _bFWrevBuild = value; }
        }
        #endregion

        /// <summary>
        /// Both timers come out of the constructor idle: Start followed by IsEnabled = false stops
        /// them again until StartFWUpload enables them. The 100 ms interval is also the unit
        /// BldTimeout divides timeouts by.
        /// </summary>
        public Bootloader_TXP3500_1048G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }

        /// <summary>
        /// Reads the file twice, as packet rows and as binary, then takes 16 bytes at a fixed
        /// address as the application info block. Returns false, with a message in sAppInfo, when
        /// the text read fails, and then neither array is loaded.
        /// </summary>
        public Boolean OpenHexFile(string filename, out string sAppInfo)
        {
            Int32 iAppInfoStart = 0x3F5FEC;

            byte[] baReadMemInfo;

            BinaryFile h = new BinaryFile();

            if (h.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                h.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);

                baReadMemInfo = h.GetBytes(baHexFileAsBinary, (UInt32)iAppInfoStart, 16, hexformat_32bit);

                // Bytes 5, 7 and 9 form the revision, so values 1, 2 and 3 give "1.2.3".
                bFWrevMajor = baReadMemInfo[5];
                bFWrevMinor = baReadMemInfo[7];
                bFWrevBuild = baReadMemInfo[9];

                // The date parts are printed in hex without padding, in the order 17, 16, then 14
                // and 15 joined, so 0x05 shows as "5".
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + Environment.NewLine +
                            "    Firmware Date      : " + baReadMemInfo[17].ToString("X") + "." + baReadMemInfo[16].ToString("X") + "." + baReadMemInfo[14].ToString("X") + baReadMemInfo[15].ToString("X") + Environment.NewLine + Environment.NewLine;

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Needs a successful OpenHexFile, since the packet count comes from the row count (200
        /// rows give 200). Resets the retry counters and packet index and enables both timers, so
        /// the first tick enters eStateJumpToBld.
        /// </summary>
        public Boolean StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = Bootloader_TXP3500_1048G.eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = Bootloader_TXP3500_1048G.eBldMsgStatus.eNoReply;

            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        /// <summary>
        /// Stops both timers so no further tick runs and puts the state back to the start; clearing
        /// bUploadEnabled is also what the write state checks.
        /// </summary>
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;

            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return true;
        }

        /// <summary>
        /// The timer is stopped before UploadFW runs, because a step can block with Thread.Sleep,
        /// and is restarted only when the step returned true and the upload is not finished.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                if (eState == eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Stop();
                }
                else
                    tmrUpload.Start();
            }
        }

        /// <summary>
        /// Runs one step of the current state per call and returns false to end the upload or true
        /// to keep ticking. In most states the NoReply branch sends the command, WaitForReply
        /// watches the timeout flag, and ReplyRxed checks uiBldStatus and moves to the next state
        /// with NoReply.
        /// </summary>
        public Boolean UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Stops the timeout timer that StartFWUpload enabled; BldCommand restarts
                        // it with a fresh 1000 ms limit once the frame is sent.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {

                        // Accepted words are 0x8001 (READY with APP_WORD), 0x0005 (READY with
                        // NO_APP) and 0x0001 (READY alone); any other status ends the upload.
                        if (((uiBldStatus != (Bootloader_TXP3500_1048G.BLD_STATUS_READY | Bootloader_TXP3500_1048G.BLD_STATUS_APP_WORD))) &&
                            ((uiBldStatus != (Bootloader_TXP3500_1048G.BLD_STATUS_READY | Bootloader_TXP3500_1048G.BLD_STATUS_NO_APP))) &&
                            (uiBldStatus != (Bootloader_TXP3500_1048G.BLD_STATUS_READY)))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        eState = eStateUpload.eStateGetBldInfo;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Blocks the dispatcher thread for 3 s, so the window does not respond
                        // during it; the info request goes out on the next tick.
                        Thread.Sleep(3000);
                    }
                    break;


                case eStateUpload.eStateGetBldInfo:
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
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
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only the exact word 0x0001 is accepted here, so 0x8001, which was enough
                        // in the jump state, ends the upload.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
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
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed send returns false here without a log line of its own; the tick
                        // handler still logs the overall failure.
                        if (!ClearFlash())
                            return false;
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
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
                            // Starts the erase wait: dots are counted from dtInterval and the
                            // status poll from dtStart.
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearingFlash:
                    // Logs one dot and adds 0.5 to the progress bar each second of the wait.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // For the first 12 s each tick only updates the dots; afterwards the status
                    // request goes through the usual send, wait and reply cycle.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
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
                                btnBreakUpload.IsEnabled = true;
                                // The cast drops the fraction, so a bar at 6.5 keeps 6 as the base
                                // of the write phase.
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

                case eStateUpload.eStateWriteFlash:
                    byte[] baPage = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // The row at the packet index is the payload, and the packet number goes
                        // out with it.
                        if (!WriteDataToFlash(uiPacketIdx, (byte[])baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // The state stays NoReply, so the next tick resends the same packet;
                            // counts 1 and 2 allow a retry and 3 ends the upload.
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // A timeout counts toward the same three-attempt limit as a failed
                            // send, and the same packet is sent again.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                            else
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first and then stepped back on CRC_FAIL, which
                        // resends the same packet. Any other non-READY status ends the upload.
                        uiPacketIdx++;

                        if (uiBldStatus == (BLD_STATUS_READY))
                        {
                            // Retries used for this packet are added to the total before the
                            // per-packet count is cleared.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx--;
                            // A CRC_FAIL reply also counts toward the three-attempt limit for this
                            // packet.
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // With a base of 6, 101 rows and index 50: 6 + 50 × 94 / 100 = 53, so the
                        // bar reaches 100 when the index reaches the last row.
                        pbarLog.Value = uiProgressVal + uiPacketIdx * (100.0 - uiProgressVal) / (uiTotalPacketCount - 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // Checked on every tick of the write state; after BreakUpload the next run of
                    // eStateBreakUpload logs the interruption and returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // The state moves to the jump once the index equals count − 1, so with 101
                    // rows packets 0 to 99 are written.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :"+ uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                case eStateUpload.eStateJumpToApp:
                    // The reply is polled on later ticks, and the timeout is checked while the
                    // reply is awaited.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (!JumpToApp())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // On the exact READY word the state becomes finished; the tick handler
                        // then sees eStateUploadFinished and stops the timer.
                        if (uiBldStatus == (BLD_STATUS_READY))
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

                case eStateUpload.eStateUploadFinished:
                    // Returns to the first state so a later call starts over.
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        #region Bootloader message procedures

        /// <summary>
        /// When no reply is pending it starts waiting; while waiting it moves to ReplyRxed only if
        /// bMsgRxedSuccesfully is set. The new status comes back as a byte from 0 to 3.
        /// </summary>
        public byte WaitForReply()
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                if (bMsgRxedSuccesfully)
                    eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
            }
            else
                eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eWaitForReply;
            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Sends only one command at a time: while a reply is pending no frame goes out and false
        /// is returned.
        /// </summary>
        public Boolean BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // Set before sending, because both receive methods discard any frame that arrives
                // while the status is not WaitForReply.
                eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eWaitForReply;

                if (SerialCom_TXP3500_1048G.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData,
                                                                    true))
                {
                    // 1000 ms over the 100 ms tick gives a limit of 10, and the flag is set on the
                    // 11th tick, about 1.1 s after the send.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // Callers in UploadFW treat the false result as failure, or as a retry in the
                    // write state.
                    eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eTxError;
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
        /// Sends control word BLD_JUMP_TO_BLD with packet number 0 and no data; eStateJumpToApp
        /// handles the reply.
        /// </summary>
        public Boolean JumpToApp()
        {
            return BldCommand((UInt16)BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// Control word BLD_JUMP_TO_BLD, packet number 0 and no data; eStateJumpToBld checks the
        /// reply against its three accepted status words.
        /// </summary>
        public Boolean JumpToBld()
        {
            return BldCommand((UInt16)BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// The reply carries the status word and, with bStatusOnlyReply set, the bootloader version
        /// in bytes 10–11.
        /// </summary>
        public Boolean GetBldStatusAndInfo()
        {
            return BldCommand((UInt16)BLD_BOOT_CONTROL, 0, new byte[0]);

        }

        /// <summary>
        /// Called from the receive path with a raw frame, which is used only while a reply is
        /// awaited; otherwise it returns false and nothing changes.
        /// </summary>
        public Boolean ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // Big-endian status: byte 8 = 0x80 and byte 9 = 0x01 give 0x8001, READY with
                // APP_WORD.
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (!bStatusOnlyReply)
                {
                    if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                    {
                        eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                    else
                    {
                        eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                }
                else
                {
                    // Bytes 10 and 11 become the major and minor version shown in the info step's
                    // log.
                    bBldMajorVer = (byte)baRxData[10];
                    bBldMinorVer = (byte)baRxData[11];
                    eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Decodes the status from bytes 8–9 like ReceivedBldReply, but reads no version and masks
        /// the top bit of byte 10 when it reads the echoed index.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
                {
                    eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
                    return true;
                }

                else
                {
                    eReplyStatus = (eBldMsgStatus)eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
                return false;
        }

        public Boolean ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        /// <summary>
        /// Sends one row as a WRITE_PAGE command numbered by uiPacketNumber, and starts the reply
        /// wait when the send succeeds.
        /// </summary>
        public Boolean WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        #endregion

        /// <summary>
        /// CRC-8 with polynomial 0x07, start value 0, most significant bit first and no final XOR,
        /// over the first datalength bytes. For the single byte 0x01, seven shifts bring the bit up
        /// to 0x80 and the eighth shift XORs in 0x07, giving 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc;
            int i, j;

            crc = 0;
            for (i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;

                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // Left shifts can carry the value past 8 bits inside the bit loop; masking after
                // each byte keeps the result in 0–255.
                crc &= 0xFF;
            }

            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF and most significant bit first; an
        /// empty input returns 0xFFFF. The compound shift on UInt16 drops the bit shifted out of
        /// the top.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc;
            int i, j;

            crc = 0xFFFF;
            for (i = 0; i < datalength; i++)
            {
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));

                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Only new_line == 1 ends the line, so "Packet 5..." and the success or failure text that
        /// follows end up on one line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;

            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Runs an empty delegate synchronously at ApplicationIdle priority, so dispatcher work
        /// queued at higher priority, such as rendering, runs before this returns.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(delegate { }));
        }

        #region Bootloader timeout functions
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // The limit is the timeout divided by the tick interval, so 1000 ms over 100 ms
                // gives 10 ticks.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (!enable)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// The flag is set only once the count goes past the limit, and the timer then stops
        /// itself.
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
        #endregion
    }
}
