/*
 * Runs a firmware upload to a device bootloader over SerialCom_TCP3500 as a state machine stepped
 * by a 1 ms DispatcherTimer on the dispatcher thread. OpenHexFile loads the image as rows of
 * packet data and reads a revision and date from it. StartFWUpload resets the counters and enables
 * the timers, and each tick then runs one step of UploadFW: jump to bootloader, status read, flash
 * clear, packet writes, jump to application. Every command goes through BldCommand, which marks
 * the exchange as waiting and arms a timeout counted by a second, 100 ms timer. ReceivedBldReply
 * or ReceivedBldPacket, when handed a reply, store its status word and mark it received, and the
 * next tick acts on it. tbLog, pbarLog and btnBreakUpload must be assigned before an upload
 * starts, since the steps write to them.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using WPFDL;

namespace JalraRen.TCP3500
{
    public class Bootloader_TCP3500
    {        
        /*******************************/
        /****** Class variables  *******/
        /*******************************/
        public enum eBldMsgStatus { eNoReply, eWaitForReply, eReplyRxed, eTxError };

        /// <summary>
        /// Byte image filled by BinaryFile.ReadBinaryFile; OpenHexFile reads the 16 bytes at
        /// 0x3F5FEE from it to get the revision and date.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One entry per packet: UploadFW sends row uiPacketIdx as the whole payload of a write
        /// command, and StartFWUpload takes the row count as uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address = 0;
        /// <summary>
        /// Set by ReadBinaryFile and passed on to GetBytes together with the image.
        /// </summary>
        public bool hexformat_32bit = false;

        /// <summary>
        /// Arguments for BldTimeout: true arms the reply timeout, false stops it.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        private byte _bDevAddr = 0x00;
        /// <summary>
        /// Read by WaitForReply; a waiting exchange moves to received there only while this is
        /// true.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;

        /// <summary>
        /// dtStart marks when the flash clear was acknowledged and bounds the 12 s wait; dtInterval
        /// marks the last progress dot.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter = 0;
        /// <summary>
        /// Status word from the latest accepted reply, built big-endian from its first two bytes;
        /// every state compares it against the BLD_STATUS_ values.
        /// </summary>
        private ushort uiBldStatus = 0x0000;

        /// <summary>
        /// Not read from any reply here; it is set through bPacketSize and is shown in the log
        /// after the status read.
        /// </summary>
        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;
        /// <summary>
        /// Compared with the packet index echoed in bytes 4 and 5 of a reply; both outcomes of that
        /// comparison mark the reply received.
        /// </summary>
        private ushort uiLastPacketIdx = 0x0000;
        /// <summary>
        /// Chooses how ReceivedBldReply reads a reply: false for the jump-to-bootloader reply, true
        /// from the status read onward, when byte 5 is read as the bootloader version.
        /// </summary>
        private bool bStatusOnlyReply = true;

        /// <summary>
        /// Runs UploadFW once per tick.
        /// </summary>
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// Counts 100 ms ticks toward the reply timeout armed by BldTimeout.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        /// <summary>
        /// Cleared by BreakUpload; while false, the packet write state switches to
        /// eStateBreakUpload.
        /// </summary>
        private bool _bUploadEnabled = false;
        /// <summary>
        /// uiBldCmdTimeOut is the limit in timer ticks and uiBldCmdTimeOutTickCnt the ticks counted
        /// since BldTimeout armed it; bBldCmdTimeOuted is set once the count passes the limit and
        /// cleared on each arm or stop.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;

        /// <summary>
        /// Handshake for the current command: eNoReply means send next, eWaitForReply means sent
        /// and awaiting a reply or timeout, eReplyRxed means uiBldStatus is ready to check,
        /// eTxError means the send failed.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// uiRepeatPacketCnt counts failed attempts on the current packet; uiRepeatedPacketSum
        /// totals them over written packets for the final log line.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value when writing begins; the write state spreads the packets over the
        /// range from it to 100.
        /// </summary>
        private ushort uiProgressVal = 0;
        private enum eStateUpload { eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash, eStateWriteFlash, eStateJumpToApp, eStateBreakUpload, eStateUploadFinished }
        /// <summary>
        /// Static, so every instance of this class shares one upload state; StartFWUpload and
        /// BreakUpload set it back to eStateJumpToBld.
        /// </summary>
        static private eStateUpload eState = eStateUpload.eStateJumpToBld;

        /**********************************************/
        /****************   Constants    **************/
        /**********************************************/
        //Commands
        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        public const ushort BLD_JUMP_TO_APP = 0x4000;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        /// <summary>
        /// Command words for BldCommand. WriteDataToFlash also sends 0, the same value as
        /// BLD_READ_BOOT_STATUS, but with a packet number and data.
        /// </summary>
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        //Statuses
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// Status bits, combined with OR: the jump-to-bootloader step accepts 0x0001, 0x8001
        /// (APP_WORD | READY) and 0x0005 (NO_APP | READY); later steps accept only 0x0001, and
        /// CRC_FAIL alone makes the write state resend the packet.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        /*******************************/
        /********* Properties **********/
        /*******************************/
        public byte bDevAddr { get { return _bDevAddr; } set { _bDevAddr = value; } }
        public byte bPacketSize { get { return _bPacketSize; } set { _bPacketSize = value; } }
        public ushort bPageSize { get { return _bPageSize; } set { _bPageSize = value; } }
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; } }
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }

        /*******************************/
        /****** Initialize Object ******/
        /*******************************/
        public Bootloader_TCP3500()
        {
            // Start followed by IsEnabled = false leaves both timers stopped with their handlers
            // and intervals set; StartFWUpload enables them.
            this.tmrUpload = new System.Windows.Threading.DispatcherTimer();
            this.tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // 100 ms per tick; BldTimeout divides its millisecond limit by this interval to get a
            // tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            this.bUploadEnabled = true;
        }

        /*******************************/
        /******** Public Methods *******/
        /*******************************/

        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] tempcheck;
            BinaryFile BinFile = new BinaryFile();

            // The return value depends on the text read alone; the revision and date are then
            // taken from the binary image.
            if (BinFile.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                BinFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // Reads 16 bytes at the fixed address 0x3F5FEE; byte 1 and byte 3 give the major
                // and minor revision, e.g. 2 and 5 show as 2.5.
                tempcheck = BinFile.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
                bFWrevMajor = tempcheck[1];
                bFWrevMinor = tempcheck[3];
                sAppInfo = "    Firmware Revision : " + (bFWrevMajor).ToString() + "." + (bFWrevMinor).ToString() + Environment.NewLine;
                // The date is printed from bytes 9, 8, 6 and 7 in hexadecimal without padding,
                // with bytes 6 and 7 joined; e.g. 0x1, 0x2, 0x3, 0x4 at 9, 8, 6, 7 print as
                // 1.2.34.
                sAppInfo += "    Firmware Date      : " + tempcheck[9].ToString("X") + "." + tempcheck[8].ToString("X") + "." + tempcheck[6].ToString("X") + tempcheck[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                // As an out parameter, sAppInfo must be assigned on this path too, so it carries
                // the failure text.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            // The timeout timer runs from here with whatever limit it last had, so it may set the
            // timed-out flag before any command; the first state stops it, and each send clears
            // the flag when it re-arms.
            tmrBldCmdTimeOut.IsEnabled = true;
            // eNoReply makes the first tick send the jump command.
            eReplyStatus = eBldMsgStatus.eNoReply;
            // Expects OpenHexFile to have filled baHexFileAsString; its row count fixes the last
            // packet index at uiTotalPacketCount - 1.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        public bool BreakUpload()
        {
            bUploadEnabled = false;
            // Disabling both timers ends the ticking at once; the reply status is left as it was,
            // and StartFWUpload resets it.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopped while the step runs and restarted after it, so the 1 ms interval counts from
            // the end of each step; a failed or finished upload leaves it stopped.
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                // A false return from any state, including eStateBreakUpload, ends here with this
                // message after the state's own log line.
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

        
        /// <summary>
        /// Each call performs one step. Within a state, eNoReply sends the command, eWaitForReply
        /// only checks the timeout flag, and eReplyRxed checks uiBldStatus and either moves to the
        /// next state with eNoReply or fails. The reply is marked received outside this method, by
        /// ReceivedBldReply or ReceivedBldPacket.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    {
                        //***** Send jump to bootloader command *****
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            eReplyStatus = eBldMsgStatus.eNoReply;       // clear response status        
                            // Stops any timeout left running, so a stale flag cannot fail the wait
                            // for this command; bStatusOnlyReply false makes ReceivedBldReply skip
                            // the version byte in the jump reply.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            bStatusOnlyReply = false;

                            UpdateStatusLog("Jumping to bootloader...", 0);

                            if (!JumpToBld())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                            //***** Wait for jump to bootloader reply *****
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                            //***** Check jump to bootloader reply *****
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Accepts READY alone or with APP_WORD or NO_APP, e.g. 0x8001 or
                            // 0x0005; any other word, including CRC or erase failure bits, fails
                            // the upload.
                            if (uiBldStatus == BLD_STATUS_READY || uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY))
                            {
                                //Bootloader ready
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Blocks the dispatcher thread for 3 s before the status read;
                                // ticks, rendering and input pause meanwhile.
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
                        //***** Send Get Bootloader Info *****
                        bStatusOnlyReply = true;
                        // bStatusOnlyReply is set on every tick of this state and is not cleared
                        // again during the upload, so later replies passed to ReceivedBldReply
                        // also have byte 5 read as a version.
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);

                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            // Logged as soon as the request is sent; the reply is checked on a
                            // later tick.
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                            //***** Wait for bootloader info reply *****
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                            //***** Check bootloader info reply *****
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Only plain READY (0x0001) passes here; a reply that also carries
                            // APP_WORD or NO_APP fails.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer + "." + bBldMinorVer, 1);
                                UpdateStatusLog("   Packet Size : " + bPacketSize + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                // Each completed setup step adds 0.5 to the progress bar.
                                pbarLog.Value = pbarLog.Value + 0.5;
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
                        // Clear Flash
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            // A send failure returns false without a log line of its own, so only
                            // the tick's failure message is shown.
                            if (ClearFlash())
                            {

                            }
                            else
                            {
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
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                // uiTickCounter counts ticks of the clearing state; dtStart starts
                                // the 12 s wait and dtInterval the first one-second dot interval.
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
                    }
                case eStateUpload.eStateClearingFlash:
                    {
                        // One dot and 0.5 of progress each time more than a second has passed
                        // since the last, so close to 11 dots before the 12 s mark, and more while
                        // the status is polled.
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value = pbarLog.Value + 0.5;
                            dtInterval = DateTime.Now;
                        }
                        uiTickCounter++;

                        // No status request is sent until 12 s after the clear was acknowledged;
                        // then the status is polled with the usual send, wait and check steps, and
                        // only READY moves on to writing.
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
                                    // Truncated to whole units, e.g. 6.5 becomes 6; the write
                                    // progress formula starts from this value.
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
                    }
                case eStateUpload.eStateWriteFlash:
                    {
                        byte[] baPacket = new byte[bPacketSize];

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                            // Row uiPacketIdx is sent as one write command, with the index as the
                            // packet number.
                            if (!WriteDataToFlash(uiPacketIdx, (byte[])baHexFileAsString[uiPacketIdx]))
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                // BldCommand left eTxError; resetting to eNoReply makes the next
                                // tick resend the same packet.
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiRepeatPacketCnt++;
                                // A packet is given up after three failed attempts. The counter is
                                // shared by send errors, timeouts and CRC failures, and it is only
                                // reset when a packet is written.
                                if (uiRepeatPacketCnt > 2) return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                // A timeout counts as a failed attempt and resets to eNoReply, so
                                // the same index is sent again on the next tick.
                                uiRepeatPacketCnt++;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                if (uiRepeatPacketCnt > 2) return false;
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // The index is advanced before the status is checked, so that a CRC
                            // failure can step it back and resend the same packet. Any other
                            // non-ready status ends the upload.
                            uiPacketIdx++;

                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // Retries are added to the running total only when a packet is
                                // written, then cleared for the next packet.
                                uiRepeatedPacketSum = (ushort)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                                uiRepeatPacketCnt = 0;
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                            {
                                uiPacketIdx--;
                                uiRepeatPacketCnt++;
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                if (uiRepeatPacketCnt > 2) return false;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            // Spreads the remaining range over the packets: with uiProgressVal 6
                            // and 101 rows, index 50 gives 6 + 50 × 94 / 100 = 53, and index 100
                            // gives 100.
                            pbarLog.Value = uiProgressVal + (uiPacketIdx * (100.0 - uiProgressVal) / (uiTotalPacketCount - 1));
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                        //Upload Break Event
                        if (bUploadEnabled == false)
                        {
                            // Checked on every write tick; eStateBreakUpload logs the interruption
                            // on the next tick and returns false, which leaves the timer stopped.
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        //Check for last packet
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            // Writing ends when the index reaches uiTotalPacketCount - 1, so with
                            // 101 rows packets 0 to 99 are sent before the jump to the
                            // application.
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }

                        break;
                    }
                case eStateUpload.eStateJumpToApp:
                    {
                        // Every tick in this state sleeps for 100 ms on the UI thread. A missing
                        // reply or a non-ready status ends the upload.
                        Thread.Sleep(100);
                        //***** Send jump to Application command *****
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
                            //***** Check jump to Application reply *****
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                //Jump Done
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
                        // Reached only if UploadFW is called again after finishing, since the tick
                        // handler stops at eStateUploadFinished; it rearms the first state.
                        eState = eStateUpload.eStateJumpToBld;                        
                        break;
                    }
                case eStateUpload.eStateBreakUpload:
                    {
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
                    }
            }//switch (eState)

            // Waiting, sending without error and state changes all return true; only failures and
            // the break return false.
            return true;
        }//public bool UploadFW()
        
        /// <summary>
        /// Moves the handshake on by one step: from waiting to received when bMsgRxedSuccesfully is
        /// true, and from any other status to waiting. The result is the enum as a byte: 0 no
        /// reply, 1 waiting, 2 received, 3 send error.
        /// </summary>
        public byte WaitForReply()
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                if (bMsgRxedSuccesfully == true)
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                }
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }

            return (byte)eReplyStatus;
        }

        //Commands
        public bool BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // A new command is sent only when no reply is pending; the status turns to waiting
            // before transmitting, so ReceivedBldReply and ReceivedBldPacket, which act only while
            // waiting, accept the reply. A call while waiting sends nothing and returns false.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP3500.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // Arms a 1000 ms limit, i.e. 10 ticks of the 100 ms timer; the timed-out flag
                    // is set on the 11th tick.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // eTxError matches none of the branches in UploadFW; the write state resets it
                    // to eNoReply, and the other states fail on a send error.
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
        /// Each command helper sends packet number 0 and an empty payload.
        /// </summary>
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

        public bool ReceivedBldReply(byte[] baRxData)
        {

            // Accepts a reply only while a command is waiting; otherwise it returns false and
            // changes nothing. The status is bytes 0 and 1 big-endian, e.g. 0x80, 0x01 gives
            // 0x8001, and baRxData needs at least six bytes, since byte 5 is read on both paths.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)//eBldMsgStatus.eWaitForReply
            {
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                if (bStatusOnlyReply == false)
                {
                    // Bytes 4 and 5 are read as a 15-bit packet index with the top bit of byte 4
                    // masked off.
                    if (uiLastPacketIdx == (ushort)(((baRxData[4] & 0x7F) << 8) + baRxData[5]))
                    {
                        eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                    else
                    {
                        eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                }
                else
                {
                    // Byte 5 holds the bootloader version as two nibbles, e.g. 0x23 gives major 2
                    // and minor 3.
                    bBldMajorVer = (byte)((byte)(0xF0 & baRxData[5]) >> 4);
                    bBldMinorVer = (byte)(0x0F & baRxData[5]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public bool ReceivedBldPacket(byte[] baRxData)
        {

            // Works like the jump path of ReceivedBldReply: while waiting, it stores the status
            // word and marks the reply received without reading a version; it also needs six
            // bytes.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)//eBldMsgStatus.eWaitForReply
            {
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                if (uiLastPacketIdx == (ushort)(((baRxData[4] & 0x7F) << 8) + baRxData[5]))
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }//public bool ClearFlash()

        /// <summary>
        /// Data packets use command word 0, with the packet index as the number and the file row as
        /// the payload.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(0, uiPacketNumber, baPacketData);
        }//public bool WriteDataToFlash()

        public int CRC8(byte[] data, int datalength)
        {
            // CRC-8 with polynomial 0x07, initial value 0, most significant bit first and no final
            // XOR, over the first datalength bytes; datalength must not exceed data.Length.
            int CRC = 0x0;

            for (int i = 0; i < datalength; i++)
            {
                CRC = CRC ^ (int)(0xff & data[i]);        // XOR byte into least sig. byte of crc
                // CRC is an int, so shifts can push bits above bit 7; only bit 7 is tested in the
                // loop, and the mask after each byte drops the rest.
                for (int j = 1; j <= 8; j++)                // Loop over each bit
                {
                    if ((CRC & 0x80) != 0)                    // If the MSB is set
                    {
                        CRC <<= 1;                            // Shift left and XOR 0x07
                        CRC ^= 0x07;
                    }
                    else                                    // Else MSB is not set
                    {
                        CRC <<= 1;                            // Just shift left
                    }
                }
                CRC &= 0xff;                            // Ensure CRC is only 8 bits
            }
            return CRC;
        }

        public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16 with polynomial 0x1021, initial value 0xFFFF, most significant bit first and
            // no final XOR (the CCITT-FALSE parameters); each byte is XORed into the high byte.
            ushort CRC = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                CRC = (ushort)(CRC ^ ((0xff & (data[i])) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x8000) != 0)
                    {
                        // The compound shift on a ushort keeps only the low 16 bits, so no mask is
                        // needed.
                        CRC <<= 1;
                        CRC ^= 0x1021;
                    }
                    else
                    {
                        CRC <<= 1;
                    }
                }
            }
            return (CRC);
        }

        //Tools
        public void UpdateStatusLog(string text, byte new_line)
        {
            //Add new line
            if (new_line == 1) text = text + Environment.NewLine;

            //Show for control
            tbLog.AppendText(text);
            // A new_line of 1 ends the entry, and any other value continues the line, as the
            // progress dots do; scrolling keeps the newest text visible. tbLog is a WPF control,
            // so it must be used from its dispatcher thread, where the DispatcherTimer handlers
            // run.
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Runs an empty delegate synchronously at ApplicationIdle priority, so it returns only
            // after the dispatcher has worked through queued work of higher priority, such as
            // rendering and input.
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.ApplicationIdle,       // ApplicationIdle: Specifies processing of when the application is idle
                new ThreadStart(delegate { })              // anonymous delegate
            );
        }//public static void DoEvents()
        
        /// <summary>
        /// Arming converts milliseconds to 100 ms ticks, e.g. 1000 gives 10, and clears the count
        /// and flag before starting; stopping also clears the flag, so only a timeout after the
        /// latest arm is seen.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // Interval.Milliseconds is the millisecond part of the interval, 100 here; a limit
                // under 100 ms yields 0 ticks, so the flag is set on the first tick.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            // The flag is set once the count exceeds the limit, so a limit of 10 times out on the
            // 11th tick, about 1.1 s after arming.
            uiBldCmdTimeOutTickCnt++;

            //If the specified time is passed, recept is timeouted
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
    }
}
