/*
 * Runs a firmware upload to a device bootloader over a serial link as a state machine that a WPF
 * DispatcherTimer steps one tick at a time. OpenHexFile loads the image as an array of per-packet
 * byte arrays plus a binary copy, and StartFWUpload resets the counters and enables the timers.
 * Each tmrUpload tick calls UploadFW once, which either sends one bootloader command through
 * BldCommand or checks how the last one ended. Replies arrive through ReceivedBldReply or
 * ReceivedBldPacket, which store the status word and mark the reply received, while
 * tmrBldCmdTimeOut sets a flag when a command goes unanswered. Progress and messages go to tbLog,
 * pbarLog and btnBreakUpload, which UploadFW uses directly, so they must be assigned before an
 * upload starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace JalraRen.LORBEBEX_01
{   
    public class Bootloader_LORBEBEX_01
    {

        // Enumerations

        /// <summary>
        /// Bootloader Reply Message Statuses
        /// </summary>
        public enum eBldMsgStatus : int
        {
            /// <summary>
            /// eReplyStatus moves from NoReply to WaitForReply when BldCommand sends, then to
            /// ReplyRxed when a reply handler accepts a frame; each state of UploadFW sets it back
            /// to NoReply before the next command. TxError is set when sending fails.
            /// </summary>
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3,
        }

        /// <summary>
        /// Bootloader Htm Upload States
        /// </summary>
        private enum eStateUpload : int
        {
            /// <summary>
            /// On success the states run in declared order; BreakUpload is entered only from
            /// WriteFlash when bUploadEnabled is false, and UploadFinished is turned back into
            /// JumpToBld on the next UploadFW call.
            /// </summary>
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }

        /// <summary>
        /// Bootloader command control values
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        /// <summary>
        /// Control codes passed as uiBootControl to BldCommand, which forwards them in the
        /// bootloader write message.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x4;
        public const UInt16 BLD_WRITE_PAGE = 0x2;
        public const UInt16 BLD_CLEAR_FLASH = 0x1;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0;
        /// <summary>
        /// Status bits are compared with uiBldStatus as whole values, not tested one bit at a time,
        /// so READY together with APP_WORD must equal exactly 0x0001 | 0x8000 = 0x8001.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;
        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Named values for BldTimeout's enable argument and for comparisons with bBldCmdTimeOuted.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        // Variablesok

        private byte _bDevAddr = 0;
        public byte bDevAddr
        {
            set { _bDevAddr = value; }
            get { return (this._bDevAddr); }
        }

        /// <summary>
        /// Flag indicating whether the reply message (with expected Seq. Num.) 
        /// was received after Tx a message to ECU
        /// </summary>
        private bool bMsgRxedSuccesfully = false;

        /// <summary>
        /// Status from bootloader
        /// </summary>
        private UInt16 uiBldStatus = 0;

        /// <summary>
        /// Number of payload bytes in packet
        /// </summary>
        private byte _bPacketSize = 0;
        public byte bPacketSize
        {
            set { _bPacketSize = value; }
            get { return (this._bPacketSize); }
        }

        /// <summary>
        /// Size of flash page in bytes
        /// </summary>
        private UInt16 _bPageSize = 1024;
        public UInt16 bPageSize
        {
            set { _bPageSize = value; }
            get { return (this._bPageSize); }
        }

        /// <summary>
        /// Bootloader major revision
        /// </summary>
        private byte bBldMajorVer = 0;

        /// <summary>
        /// Bootloader minor revision
        /// </summary>
        private byte bBldMinorVer = 0;

        // Legutolso packet indexse

        private UInt16 uiLastPacketIdx = 0;

        /// <summary>
        /// When true, ReceivedBldReply reads bytes 10 and 11 of a reply as the bootloader major and
        /// minor version; when false it reads them as a packet index. It is false only while the
        /// jump-to-bootloader state is sending.
        /// </summary>
        private bool bStatusOnlyReply = true;

        /// <summary>
        /// the use wants to interrupt the upload
        /// </summary>
        private bool _bUploadEnabled = false;
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; }}

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut; each state in
        /// its WaitForReply branch reads it as the command timeout, and BldTimeout clears it.
        /// </summary>
        private bool bBldCmdTimeOuted = false;

        /// <summary>
        /// Bootloader Command Timeout timer
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// Tick counter for bootloader timeout
        /// </summary>
        private UInt16 uiBldCmdTimeOutTickCnt = 0;

        /// <summary>
        /// Timeout limit in ticks of tmrBldCmdTimeOut, computed by BldTimeout from a millisecond
        /// value.
        /// </summary>
        private UInt16 uiBldCmdTimeOut = 0;

        /// <summary>
        /// HTM waiting for reply at bootloader
        /// </summary>
        private eBldMsgStatus eReplyStatus;

        /// <summary>
        /// Bootloader timer timeout timer
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrUpload;

        // Htm Firmware revision
        private byte _bFWrevMinor = 0;
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }
        private byte _bFWrevMajor = 0;
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }
        private byte _bFWrevBuild = 0;
        public byte bFWrevBuild { get { return _bFWrevBuild; } set { _bFWrevBuild = value; } }

        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        private static eStateUpload eState ;

        /// <summary>
        /// Index into baHexFileAsString of the packet being written; advanced only after an
        /// accepted reply.
        /// </summary>
        private UInt16 uiPacketIdx = 0;

        /// <summary>
        /// Set to the number of entries in baHexFileAsString by StartFWUpload.
        /// </summary>
        private UInt16 uiTotalPacketCount = 0;

        /// <summary>
        /// Consecutive failures of the current packet; the upload aborts once it exceeds 2.
        /// </summary>
        private UInt16 uiRepeatPacketCnt = 0;

        /// <summary>
        /// Retries summed over all packets, reported when writing ends.
        /// </summary>
        private UInt16 uiRepeatedPacketSum = 0;

        /// <summary>
        /// Upload timing warning (speed)
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter;

        /// <summary>
        /// Progress bar value, truncated to a whole number, when flash clearing ends; the writing
        /// phase scales from it up to 100.
        /// </summary>
        private UInt16 uiProgressVal = 0;

        /// <summary>
        /// Each element is the payload of one packet, sent as-is by WriteDataToFlash.
        /// </summary>
        public byte[][] baHexFileAsString;

        public byte[] baHexFileAsBinary;

        public ulong hex_start_address = 0;

        public bool hexformat_32bit = false;

        public TextBox tbLog;

        public ProgressBar pbarLog;

        public Button btnBreakUpload;
        
        /// <summary>
        /// Initialize bootloader state to wait for bootloader entrance
        /// </summary>
        public Bootloader_LORBEBEX_01()
        {
            // Both timers tick on the dispatcher thread that creates this object, so their
            // handlers and UploadFW never run concurrently with each other.
            tmrUpload = new System.Windows.Threading.DispatcherTimer();
            tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1); // System timer resolution is 10ms
            tmrUpload.Start();
            // Start followed by IsEnabled = false leaves the timer configured but stopped;
            // StartFWUpload sets IsEnabled = true to run it.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); // System timer resolution is 10ms
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            // The flag is also set again by StartFWUpload, so an earlier BreakUpload does not
            // block a new upload.
            this.bUploadEnabled = true;            
        }

        public bool OpenHexFile(String filename, out String sAppInfo)
        {
            byte[] baAppInfo;

            // The text read fills baHexFileAsString and decides the result; the binary read is
            // only attempted after it succeeds, and its own outcome is not checked.
            BinaryFile bin = new BinaryFile();
            if (bin.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                bin.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // The app info block is taken from a fixed address in the binary image; bytes 5, 7
                // and 9 give the major, minor and build revision.
                baAppInfo = bin.GetBytes(baHexFileAsBinary, 0x3F4FEC, 16, hexformat_32bit);
                bFWrevMajor = baAppInfo[5];
                bFWrevMinor = baAppInfo[7];
                bFWrevBuild = baAppInfo[9];

                // The date bytes are printed in hexadecimal in the order 17, 16, then 14 and 15
                // joined with no separator.
                sAppInfo = "    Firmware Revision : " + this.bFWrevMajor.ToString() + "." + this.bFWrevMinor.ToString() + "." + this.bFWrevBuild.ToString()
                    + System.Environment.NewLine + "    Firmware Date      : "
                    + baAppInfo[17].ToString("X") + "." + baAppInfo[16].ToString("X") + "." + baAppInfo[14].ToString("X") + baAppInfo[15].ToString("X")
                    + System.Environment.NewLine + System.Environment.NewLine;

                return true;
            }
            // On failure the revision properties keep their previous values.
            sAppInfo = "No Application Info in hex file";
            return false;
        }

        public bool StartFWUpload(byte bAddress)
        {
            // Resets state and counters so a second upload starts from the jump to bootloader.
            // baHexFileAsString must already be loaded by OpenHexFile, or the Length read throws.
            this.bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // The cast to UInt16 keeps only the low 16 bits of the entry count.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        public bool BreakUpload()
        {
            // Stops both timers directly, so UploadFW runs no further; the next StartFWUpload
            // restarts from the jump to bootloader.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
       
        private void tmrUpload_Tick(Object sender, EventArgs e)
        {
            // The timer is stopped while UploadFW runs, so a slow step such as a Thread.Sleep does
            // not let ticks pile up, and it is restarted only when the step succeeded and the
            // upload is not finished.
            tmrUpload.Stop();

            // A false result ends the upload for good; nothing restarts the timer until
            // StartFWUpload is called.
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
                {
                    tmrUpload.Start();
                }
            }
        }

        public bool UploadFW()
        {
            // Each state follows the same pattern: in NoReply it sends a command, in WaitForReply
            // it only checks the timeout flag, and in ReplyRxed it checks uiBldStatus and either
            // moves on or fails. Returning false stops the upload; returning true keeps the timer
            // running.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
					
                    // Besides the first send, NoReply is also where a TxError from a failed send
                    // ends up failing, because JumpToBld then returns false.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any timeout flag left over from an earlier upload before the
                        // first command arms a new one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The reply to the jump command carries a packet index in bytes 10 and 11,
                        // not version bytes.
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
                        if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Three status values are accepted: READY alone (0x0001), READY with
                        // NO_APP (0x0005) and READY with APP_WORD (0x8001).
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                            (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                            (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread for 3 seconds before asking for
                            // bootloader info; no timer ticks or UI updates run meanwhile.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }

                    break;

                case eStateUpload.eStateGetBldInfo:
                    // From here on, ReceivedBldReply stores bytes 10 and 11 of each reply as the
                    // bootloader version.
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
                        if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Here only a plain READY status (0x0001) is accepted; the NO_APP and
                        // APP_WORD combinations allowed after the jump fail this step.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Each half step adds 0.5 to the progress bar; it is still at a small
                            // value when writing begins.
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
                        // ClearFlash returns false both on a send failure and when a reply is
                        // still awaited; either way the upload fails, with no status message
                        // logged.
                        if (ClearFlash() == true)
                        {
                            // nothing to do, wait for bootloader reply
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // A READY reply only confirms that the clear command was accepted; the
                        // clearing itself is then waited out in the ClearingFlash state.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // dtStart marks when clearing began, and dtInterval marks the last
                            // progress dot.
                            uiTickCounter = 0;
                            dtStart = DateTime.Now; // Upload timing warning (speed)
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
                    // Once a second a dot is logged and the progress bar gains 0.5, so a 12 second
                    // wait adds about 6.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // The bootloader is polled for status only after 12 seconds from dtStart;
                    // before that each tick only updates progress.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000)) // Upload timing warning (speed)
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
                            if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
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
                                // Stores the progress reached by the end of clearing; the writing
                                // phase scales from it.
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
                    // Sized from bPacketSize, which callers set.
                    byte[] baPacketData = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);								
                        // A send failure here does not end the upload at once: the status goes
                        // back to NoReply, so the next tick sends the same packet again until the
                        // repeat limit is passed.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // A packet may fail three times in a row (send error, timeout or CRC
                            // failure). The fourth failure aborts the upload. The counter is
                            // cleared whenever a reply other than CRC failure is received.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A timeout counts as a packet failure and clears the waiting status, so
                        // the packet is resent on the next tick.
                        if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
                        {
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
                        // The index is advanced before the status is checked. On a CRC failure it
                        // is stepped back so the same packet is resent. Any status other than
                        // READY or CRC_FAIL aborts the upload.
                        uiPacketIdx++;
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }

                        // Only READY and CRC_FAIL keep the upload going.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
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
                        // Progress rises linearly from uiProgressVal to 100 over the packets. For
                        // example, with uiProgressVal 7 and 101 entries, index 50 gives 7 + 50 ×
                        // 93 / 100 = 53.5, and index 100 gives 100.
                        pbarLog.Value = uiProgressVal + ((double)uiPacketIdx * (double)(100 - uiProgressVal) / (double)(uiTotalPacketCount - 1));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every WriteFlash tick, after any packet handling, so clearing the
                    // flag stops writing at a packet boundary; the next tick then logs the
                    // interruption and returns false.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // The move to jump to application happens as soon as the index equals the last
                    // entry's index, which it reaches after the reply to the entry before it.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" 
                            + uiRepeatedPacketSum +
                            "", 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;

                case eStateUpload.eStateJumpToApp:
                    // Blocks the dispatcher thread for 100 ms on every tick of this state,
                    // including the ticks spent waiting for a reply.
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
                        if (bBldCmdTimeOuted == TMR_BLD_TIMEOUT_EN)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // A reply with any status other than READY fails the upload.
                        if (uiBldStatus == BLD_STATUS_READY){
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
                // Reached only when UploadFW is called again after finishing, since the tick
                // handler stops the timer when it sees this state.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Returning false makes the tick handler also log that the upload process failed,
                // after this message.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This function is called after each transmitted message.
        /// It sets the Communication status to WaitingForReply, or to
        /// ReplyRxed when the reply message has already been received.
        /// </summary>
        /// <returns>New communication status</returns>
        public byte WaitForReply()
        {
            // Check timeout
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                if (this.bMsgRxedSuccesfully == true)
                {
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                }
            }
            else
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            // The status is returned as a byte, and BldCommand casts it back to eBldMsgStatus.
            return (byte)(this.eReplyStatus);
        }

        public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Only one command can be outstanding: while a reply is awaited nothing is sent, and
            // the call returns false.
            if ((this.eReplyStatus != eBldMsgStatus.eWaitForReply))
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
                // eReplyStatus is set to WaitForReply before sending, so a reply handled during
                // the send is not discarded.
                if (SerialCom_LORBEBEX_01.TxMsg_WriteBootloader(this.bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // Arms a 1500 ms timeout, which at the 100 ms tick interval is a limit of 15
                    // ticks.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                else
                {
                    this.eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }

            }
            else
            {
                // Returns false even when this call moves the status to ReplyRxed, so callers that
                // treat false as a failure see one here.
                this.eReplyStatus = (eBldMsgStatus)this.WaitForReply();
                return false;
            }
        }

        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// Sends the jump control code with packet number 0 and an empty payload.
        /// </summary>
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public bool GetBldStatusAndInfo()
        {
            // The reply to this command is handled by ReceivedBldReply; with bStatusOnlyReply true
            // it carries the bootloader version.
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]);
        }

        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // The status word is big-endian in bytes 8 and 9; replies that arrive when no
                // command is outstanding are ignored and return false.
                this.uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                // When a packet index is expected, the index in bytes 10 and 11 is compared with
                // uiLastPacketIdx, and both outcomes mark the reply received.
                if (!bStatusOnlyReply)
                {
                    if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                    {
                        this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                    else
                    {
                        this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                }
                else
                {
                    // Version bytes are stored only here; UploadFW logs them after the info reply.
                    this.bBldMajorVer = baRxData[10];
                    this.bBldMinorVer = baRxData[11];
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }

        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                this.uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                // The high bit of byte 10 is masked off before the 15-bit packet index is compared
                // with uiLastPacketIdx, and either outcome marks the reply received.
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
                {
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }

        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        
        /// <summary>
        /// CRC-8 with polynomial 0x07 and initial value 0, processing bits MSB first over the first
        /// datalength bytes; datalength must not exceed data.Length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int i, j, crc = 0x00;
            for (i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xFF);
                for (j = 0; j < 8; j++)
                {
                    // The shift happens in an int, so bit 8 can be set for a moment; the mask
                    // after the eight bit steps brings the value back to 8 bits.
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
                crc &= 0xFF;
            }  
            return crc;
        }

        /// <summary>
        /// CRC-16 with the CCITT polynomial 0x1021, initial value 0xFFFF and no final XOR,
        /// processing bits MSB first; each byte is XORed into the high byte of the register.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            int j;
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & (UInt16)0xFF) << 8);
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // The compound shift on a UInt16 truncates back to 16 bits, so the bit
                        // shifted out is dropped before the polynomial is applied.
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

        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only a new_line value of 1 adds a line break; any other value appends the text
            // unchanged.
            if( new_line == 1 ) text = text + System.Environment.NewLine;
            tbLog.AppendText(text);
            // Keeps the newest message in view after each append.
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Invokes an empty delegate synchronously at ApplicationIdle priority, so dispatcher
            // work of higher priority, such as rendering and input, runs before this returns.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // The limit is the timeout divided by the timer interval's millisecond part. For
                // example, 1500 / 100 = 15 ticks, and since the tick handler fires on a count
                // above the limit, the flag is set on the 16th tick, about 1.6 s after arming.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                // Restarting resets the timer's interval, so the first tick comes a full interval
                // after the command is sent.
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                // Disabling clears the flag as well, so a timeout seen by one state does not carry
                // over to the next command.
                tmrBldCmdTimeOut.Stop();
                this.bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            this.uiBldCmdTimeOutTickCnt++;
            // Once the limit is passed, the timer stops itself, so the flag stays set until
            // BldTimeout clears it.
            if (this.uiBldCmdTimeOutTickCnt > this.uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                this.uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }

        public bool ReceivedFwRevisions(string sFwRev)
        {
            // Marks a reply received regardless of the current status and without reading sFwRev.
            this.eReplyStatus = eBldMsgStatus.eReplyRxed;
            return true;
        }
    }
}
