/*
 * Drives a firmware upload to a device bootloader as a timer-driven state machine. OpenHexFile
 * loads the image both as rows and as a binary buffer, StartFWUpload resets the counters and
 * enables the timers, and each tmrUpload tick runs one UploadFW step. States send a bootloader
 * command through BldCommand, then poll on later ticks until ReceivedBldReply or ReceivedBldPacket
 * marks the reply received or tmrBldCmdTimeOut flags a timeout. eReplyStatus and uiBldStatus are
 * shared between the sending side and the receive handlers, while progress and messages go
 * straight to the assigned TextBox, ProgressBar and Button.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048G
{
    public class Bootloader_TCP3500_1048G
    {
        public byte[] baHexFileAsBinary;                                        // Bytearray U8 for binary (Motorola 32-bit)
        /// <summary>
        /// Each row is sent as one numbered packet in the write state, and StartFWUpload takes the
        /// row count as the packet total.
        /// </summary>
        public byte[][] baHexFileAsString;                                      // Bytearray U8 for text (Motorola 32-bit)
        public ulong hex_start_address = 0;
        /// <summary>
        /// Set by BinaryFile.ReadBinaryFile and passed back to GetBytes, so the application info is
        /// read with the matching address format.
        /// </summary>
        public bool hexformat_32bit = false;

        #region Protocol variables
        private byte _bDevAddr = 0;
        public byte bDevAddr { get { return _bDevAddr; } set { _bDevAddr = value; } }

        /// <summary>
        /// Command codes passed as uiBldCmd. Reading the boot status and writing a packet both use
        /// code 0; the status read goes with packet number 0 and an empty payload.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        public const ushort BLD_JUMP_TO_APP = 0x4000;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;

        // Boot status values
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// UploadFW compares uiBldStatus with whole values, not single bits: a jump-to-bootloader
        /// reply is accepted as 0x8001 (BLD_JUMP_TO_BLD + BLD_STATUS_READY), 0x0005 (READY +
        /// NO_APP) or 0x0001, and a packet reply of 0x0002 causes a resend.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        // DICT_Bool Timeoutcontrol
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        // DICT_Msgs rxing status
        public enum eBldMsgStatus
        {
            /// <summary>
            /// Per-command reply cycle: eNoReply before sending, eWaitForReply once BldCommand
            /// transmits, eReplyRxed when a receive handler takes the reply, and eTxError when the
            /// transmit call returns false.
            /// </summary>
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        };

        // DICT_Bootload UploadStates
        private enum eStateUpload
        {
            /// <summary>
            /// Steps run in declaration order from eStateJumpToBld to eStateJumpToApp;
            /// eStateBreakUpload is entered only from the write state, when bUploadEnabled has been
            /// cleared.
            /// </summary>
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        };

        // Flags
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Status word from the last accepted reply, built big-endian from bytes 8 and 9, so bytes
        /// 0x80 and 0x01 give 0x8001.
        /// </summary>
        private ushort uiBldStatus = 0;

        // Timing monitor
        private DateTime dtStart;
        /// <summary>
        /// dtStart marks when the erase wait began and dtInterval when the last progress dot was
        /// written; both are set when the erase request is acknowledged.
        /// </summary>
        private DateTime dtInterval;
        private ushort uiTickCounter;

        private byte _bPacketSize = 0;                  // byte size of the packet
        public byte bPacketSize { get { return _bPacketSize; } set { _bPacketSize = value; } }

        private ushort _bPageSize = 1024;
        public ushort bPageSize { get { return _bPageSize; } set { _bPageSize = value; } }

        private byte bBldMajorVer = 0;                  // Bootloader revision as read from the bootloader
        private byte bBldMinorVer = 0;                  // Bootloader revision as read from the bootloader

        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Selects how ReceivedBldReply parses a reply. It is false while jumping to the bootloader
        /// and true from the info step on, when byte 11 carries the bootloader version.
        /// </summary>
        private bool bStatusOnlyReply = true;

        // Upload monitoring
        private Bootloader_TCP3500_1048G.eBldMsgStatus eReplyStatus;
        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        private static eStateUpload eState;

        private bool _bUploadEnabled = false;
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; } }
        /// <summary>
        /// BldTimeout sets the limit in 100 ms ticks, tmrBldCmdTimeOut_Tick counts the ticks and
        /// sets bBldCmdTimeOuted, and the waiting branches of UploadFW poll that flag.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;

        private byte _bFWrevMinor = 0;                          // Minor version of the firmware
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }
        private byte _bFWrevMajor = 0;
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }

        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// uiPacketIdx is the row being written and uiRepeatPacketCnt counts failures of that row.
        /// uiRepeatedPacketSum totals the retries of rows that were written, and uiProgressVal is
        /// the progress bar value when writing started.
        /// </summary>
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        private ushort uiProgressVal = 0;


        /// <summary>
        /// UploadFW and UpdateStatusLog use these controls directly, so they must be assigned
        /// before an upload starts.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion

        #region Constructor
        public Bootloader_TCP3500_1048G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            // The 1 ms interval makes the next UploadFW step run as soon as the dispatcher is
            // free.
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // Setting IsEnabled to false right after Start leaves the timer stopped until
            // StartFWUpload enables it.
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // 100 ms is the tick unit that BldTimeout divides by, so a 1000 ms timeout becomes 10
            // ticks.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            // Stays true until BreakUpload clears it; the write state checks it on every tick.
            bUploadEnabled = true;
        }
        #endregion

        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile hexfile = new BinaryFile();

            // The row form is read first. Only if that succeeds is the binary form read and the
            // application info extracted; otherwise sAppInfo holds a fixed message and false is
            // returned.
            if (hexfile.ReadBinaryFileAsText(filename, out this.baHexFileAsString))
            {
                hexfile.ReadBinaryFile(filename, out this.baHexFileAsBinary, out hexformat_32bit);

                byte[] baAppInfo;
                // Takes 16 bytes at 0x3F5FEE of the binary image; bytes 1 and 3 become the major
                // and minor firmware revision.
                baAppInfo = hexfile.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);

                this.bFWrevMajor = baAppInfo[1];
                this.bFWrevMinor = baAppInfo[3];

                // Date bytes 9, 8, 6 and 7 are printed in hex without padding, so 0x12 shows as 12
                // and 0x05 as 5, and bytes 6 and 7 are joined with no separator.
                sAppInfo = "    Firmware Revision : " + this.bFWrevMajor.ToString()+"."+this.bFWrevMinor.ToString()+Environment.NewLine+
                           "    Firmware Date      : " + baAppInfo[9].ToString("X")+"."+baAppInfo[8].ToString("X")+"."+baAppInfo[6].ToString("X")+baAppInfo[7].ToString("X")+Environment.NewLine+Environment.NewLine;

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Upload f/w start function
        /// </summary>
        /// <param name="bAddress"></param>
        /// <returns></returns>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            // Resets to the first state with no pending reply, so the next tick begins by sending
            // the jump-to-bootloader command.
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // Requires OpenHexFile to have loaded rows. The count is cast to ushort, so more than
            // 65535 rows would wrap.
            uiTotalPacketCount = (ushort)this.baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        /// <summary>
        /// Break Upload
        /// </summary>
        /// <returns></returns>
        public bool BreakUpload()
        {
            bUploadEnabled = false;
            // Stopping tmrUpload ends the tick loop at once. The state returns to the start, so a
            // later StartFWUpload begins again from the jump to the bootloader.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the step and restarted only after the step returns true,
            // so each tick makes one UploadFW call and the 1 ms interval counts from the end of
            // that call.
            this.tmrUpload.Stop();

            if (UploadFW())
            {
                // Reaching eStateUploadFinished ends the loop, so the Finished case in UploadFW
                // runs only if UploadFW is called again.
                if (eState == eStateUpload.eStateUploadFinished)
                {
                    this.tmrUpload.Stop();
                }
                else
                {
                    this.tmrUpload.Start();
                }
            }
            else
            {
                // A false return stops the loop for good, and StartFWUpload is needed to try
                // again.
                this.tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                this.tmrUpload.Stop();
            }
        }

        /// <summary>
        /// CALLED WHILE PROCESSING AND UPDATING BUTTONS-CONTROLS AND THE LOG-WINDOWS
        /// </summary>
        /// <returns></returns>
        public bool UploadFW()
        {
            // Most states follow one pattern per tick. With eNoReply they send their command, and
            // with eWaitForReply they fail once bBldCmdTimeOuted is set. With eReplyRxed they
            // check uiBldStatus, then either move on with eNoReply or return false.
            switch (eState)
            {
                //jump to bootloader first
                case eStateUpload.eStateJumpToBld:
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // Progress is reset and the Break button disabled; the button is
                            // enabled again only once the erase has finished.
                            this.pbarLog.Value = 0;
                            this.btnBreakUpload.IsEnabled = false;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Stops the timeout timer that StartFWUpload enabled and clears any
                            // stale timeout flag before the first command goes out.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // Makes ReceivedBldReply take the packet-number branch for the jump
                            // reply instead of reading version nibbles.
                            this.bStatusOnlyReply = false;
                            UpdateStatusLog("Jumping to bootloader...", 0);
                            // eReplyStatus is eNoReply here, so JumpToBld returns false only when
                            // the transmit call fails.
                            if (!JumpToBld())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Three status words count as success. Any other value, including one
                            // carrying the CRC, erase or write fail bits, ends the upload.
                            if ((this.uiBldStatus == Bootloader_TCP3500_1048G.BLD_JUMP_TO_BLD + Bootloader_TCP3500_1048G.BLD_STATUS_READY) || (this.uiBldStatus == BLD_STATUS_READY + BLD_STATUS_NO_APP) || (this.uiBldStatus == BLD_STATUS_READY))
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Pauses 3000 ms on the dispatcher thread; the info request then
                                // goes out on the next tick.
                                System.Threading.Thread.Sleep(3000);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                //get boot info
                case eStateUpload.eStateGetBldInfo:
                    {
                        bStatusOnlyReply = true;    // only status reply messages counted as reply

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);

                            // Success is logged once when the request is sent and again once the
                            // reply has been checked.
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
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)            //check simpl reply (0x0001)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + this.bBldMajorVer.ToString() + "." + this.bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("   Packet Size : " + this.bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                // Adds 0.5 to the bar; the erase wait adds another 0.5 per second,
                                // and the total becomes the start of the write-progress range.
                                this.pbarLog.Value += 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                //clear flash
                case eStateUpload.eStateClearFlash:
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            // Unlike the other states, a transmit failure here returns false
                            // without logging a fail message.
                            if (!ClearFlash())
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
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_CLEAR_FLASH)                //check simpl reply (0x0001)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;

                                // These timestamps start the fixed erase wait in the next state.
                                this.uiTickCounter = 0;
                                this.dtStart = DateTime.Now;
                                this.dtInterval = DateTime.Now;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                //wait for erase finish
                case eStateUpload.eStateClearingFlash:
                    {
                        // A dot is logged and 0.5 added to progress whenever more than 1000 ms
                        // have passed since the last dot.
                        if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                        { 
                            UpdateStatusLog(".", 0);
                            this.pbarLog.Value += 0.5;
                            this.dtInterval = DateTime.Now;
                        }

                        this.uiTickCounter++;

                        // The bootloader is not polled until 12000 ms after the acknowledgement.
                        // Then a status read is sent, and a BLD_STATUS_READY reply ends the erase
                        // wait.
                        if (DateTime.Now - this.dtStart > TimeSpan.FromMilliseconds(12000))
                        {
                            if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                            {
                                if (!GetBldStatusAndInfo())
                                {
                                    this.UpdateStatusLog(Messages.sStatusFail, 1);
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
                            else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                if (uiBldStatus == BLD_STATUS_READY)
                                {
                                    this.UpdateStatusLog(Messages.sStatusSucces, 1);
                                    eState = eStateUpload.eStateWriteFlash;
                                    this.eReplyStatus = eBldMsgStatus.eNoReply;
                                    btnBreakUpload.IsEnabled = true;
                                    // The cast truncates, so a progress value of 6.5 gives 6 as
                                    // the base of the write-progress range.
                                    this.uiProgressVal = (ushort)pbarLog.Value;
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
                //write flash
                case eStateUpload.eStateWriteFlash:
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                            // Sends the current row with its index as the packet number.
                            if (!WriteDataToFlash(this.uiPacketIdx, this.baHexFileAsString[this.uiPacketIdx]))
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                // A transmit failure leaves eNoReply, so the same row is resent on
                                // the next tick; the third failure of that row ends the upload.
                                uiRepeatPacketCnt++;
                                if (this.uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                // A timeout counts as a failure of the row and resets the status
                                // to eNoReply, so the same row is sent again; BldTimeout(false)
                                // clears the flag before that resend.
                                this.uiRepeatPacketCnt++;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                if (this.uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                                else
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                }
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // The index is advanced first; a CRC-fail reply steps it back, so the
                            // same row is resent.
                            this.uiPacketIdx++;
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // Retries that ended in a written packet are added to the total;
                                // an aborted packet's retries are not.
                                this.uiRepeatedPacketSum += this.uiRepeatPacketCnt;
                                this.uiRepeatPacketCnt = 0;
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                            {
                                this.uiPacketIdx--;
                                uiRepeatPacketCnt++;
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                if (uiRepeatPacketCnt > 2) { return false; }
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            // Spreads the rows over the rest of the bar. With uiProgressVal 6 and
                            // 101 rows, index 50 gives 6 + 50 × 94 / 100 = 53, and index 100 gives
                            // 100.
                            this.pbarLog.Value = uiProgressVal + (double)(this.uiPacketIdx) * (100 - uiProgressVal) / (double)(this.uiTotalPacketCount - 1);
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                        // Checked on every tick, even while a reply is pending, so a cleared
                        // bUploadEnabled leaves the write loop at once.
                        if (bUploadEnabled == false)
                        {
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        // Writing ends when the index reaches uiTotalPacketCount - 1; with 101
                        // rows, that happens after the reply to row 99.
                        if (this.uiPacketIdx == this.uiTotalPacketCount - 1)
                        {
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }
                        break;
                    }
                //jump to app and activate new f/w
                case eStateUpload.eStateJumpToApp:
                    {
                        // Every tick in this state first pauses 100 ms on the dispatcher thread.
                        System.Threading.Thread.Sleep(100);
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Jumping to application...", 0);
                            if (!JumpToApp())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (this.uiBldStatus == Bootloader_TCP3500_1048G.BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }
                //upload finished
                case eStateUpload.eStateUploadFinished:
                    {
                        // Resets to the first state. This runs only if UploadFW is called after
                        // finishing, because the tick handler stops the timer at that point.
                        eState = eStateUpload.eStateJumpToBld;
                        break;
                    }
                //upload is interrupted by user  
                case eStateUpload.eStateBreakUpload:
                    {
                        // Returning false makes the tick handler stop the timer and log its own
                        // failure line as well.
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
                    }
            }
            return true;
        }


        /// <summary>
        /// Function returns the status of the TxBuffer-Message receiving
        /// </summary>
        /// <returns></returns>
        public byte WaitForReply()
        {
            // Promotes a waiting status to eReplyRxed only when bMsgRxedSuccesfully is set; in
            // every other case, including eNoReply and eReplyRxed, the status becomes
            // eWaitForReply. The resulting enum value is returned as a byte.
            if ((this.eReplyStatus == Bootloader_TCP3500_1048G.eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
                {this.eReplyStatus = eBldMsgStatus.eReplyRxed;}
            else 
                {this.eReplyStatus = eBldMsgStatus.eWaitForReply;}
            
            return (byte)this.eReplyStatus;
        }
        /// <summary>
        /// Function transmit messages to bootloader
        /// </summary>
        /// <param name="uiBldCmd"></param>
        /// <param name="uiPacketNumber"></param>
        /// <param name="baPacketData"></param>
        /// <returns></returns>
        public bool BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Only one command may be outstanding. While eWaitForReply is set, nothing is sent,
            // and false is returned after the status is re-evaluated by WaitForReply.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            { 
                this.eReplyStatus =  eBldMsgStatus.eWaitForReply;      
            
                if (SerialCom_TCP3500_1048G.TxMsg_WriteBootloader(this.bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // Arms the reply timeout for 1000 ms; if the transmit call fails, the status
                    // becomes eTxError instead and false is returned.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    this.eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else { this.eReplyStatus = (eBldMsgStatus)WaitForReply(); return false;   }
        }
        /// <summary>
        ///  jump to application function 
        /// </summary>
        /// <returns></returns>
        public bool JumpToApp()
        {
            return this.BldCommand(Bootloader_TCP3500_1048G.BLD_JUMP_TO_APP, 0, new byte[0]);
        }
        /// <summary>
        ///  jump to bootloader function 
        /// </summary>
        /// <returns></returns>
        public bool JumpToBld()
        {
            return this.BldCommand(Bootloader_TCP3500_1048G.BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        /// <summary>
        /// Function reads data from bootloader 
        /// </summary>
        /// <returns></returns>
        public bool GetBldStatusAndInfo()
        {
            return this.BldCommand(Bootloader_TCP3500_1048G.BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }
        /// <summary>
        /// Fn handling Rx data Msg. Monitor the received messages from serial port
        /// </summary>
        /// <param name="baRxData"></param>
        /// <returns></returns>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Replies are taken only while a command is waiting; otherwise the frame is ignored,
            // false is returned and uiBldStatus keeps its value.
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // The frame must hold at least 12 bytes, because bytes 8 to 11 are read.
                this.uiBldStatus = (ushort)(((ushort)baRxData[8]) << 8 | ((ushort)baRxData[9]));
                // When false, the packet number is compared; when true, byte 11 is read as the
                // bootloader version in two nibbles, so 0x23 gives major 2 and minor 3.
                if (!this.bStatusOnlyReply)
                {
                    // The packet number in bytes 10 and 11 keeps 15 bits (the top bit of byte 10
                    // is masked). The reply is marked received whether or not it matches
                    // uiLastPacketIdx.
                    if (this.uiLastPacketIdx == (ushort)(((ushort)(baRxData[10] & 0x7f)) << 8 | ((ushort)baRxData[11])))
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
                    //simple reply
                    bBldMajorVer = (byte)((byte)((byte)(baRxData[11] >> 4) & 0xf));
                    bBldMinorVer = (byte)(baRxData[11] & 0xf);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                    
                }
            }
            else { return false; }
        }
        /// <summary>
        /// Function handling data packets. Monitor the received messages from serial port
        /// </summary>
        /// <param name="baRxData"></param>
        /// <returns></returns>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same acceptance as the packet branch of ReceivedBldReply: while waiting, it stores
            // the status from bytes 8 and 9 and marks the reply received whatever packet number is
            // echoed; otherwise it returns false.
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                this.uiBldStatus = (ushort)(((ushort)baRxData[8]) << 8 | ((ushort)baRxData[9]));

                if (this.uiLastPacketIdx == (ushort)(((ushort)(baRxData[10] & 0x7f)) << 8 | ((ushort)baRxData[11])))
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
                return false;
            }
        }
        /// <summary>
        /// Function clear data from flash
        /// </summary>
        /// <returns></returns>
        public bool ClearFlash()
        {
            return this.BldCommand(Bootloader_TCP3500_1048G.BLD_CLEAR_FLASH, 0, new byte[0]);
        }
        /// <summary>
        /// Function writes data to flash
        /// </summary>
        /// <param name="uiPacketNumber"></param>
        /// <param name="baPacketData"></param>
        /// <returns></returns>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // Uses command code 0 with the row index as the packet number; the status reply from
            // the bootloader decides whether the row is resent.
            return this.BldCommand(0, uiPacketNumber, baPacketData);
        }
        /// <summary>
        /// Calculate CRC8 for data.
        /// </summary>
        /// <param name="data">data to be calculated</param>        
        /// <param name="datalength"> data length - how many data bytes to calculate</param>        
        /// <returns>calculated CRC</returns>
        public int CRC8(byte[] data, int datalength)
        { 
            // CRC-8 with polynomial 0x07, initial value 0, most significant bit first and no final
            // XOR; a datalength of 0 returns 0.
            int CRC8 = 0;

           	// Reads data[0] to data[datalength - 1], so a datalength beyond the array throws
           	// IndexOutOfRangeException.
           	for (int i = 0; i < datalength; i++)
			{
				CRC8 ^= (data[i] & 0xFF);

				for (int j = 0; j < 8; j++)
				{
					if ((CRC8 & 0x80) != 0)
                    {
                        CRC8 = (CRC8 << 1);
                        //XOR "with 7"
                        CRC8 ^= 7;
                    }
					else
                    {CRC8 = (CRC8 << 1);}
				}

                // Bits shifted past bit 7 never feed back into the low byte, so masking once per
                // byte is enough. Example: the single byte 0x01 shifts up to 0x80, then to 0x100 ^
                // 0x07 = 0x107, which masks to 0x07.
                CRC8 &= 0xFF;

            }
	        return CRC8;
        }
        /// <summary>
        /// Calculate CRC16 for data.
        /// </summary>
        /// <param name="data">data to be calculated</param>        
        /// <param name="datalength"> data length - how many data bytes to calculate</param>        
        /// <returns>calculated CRC</returns>
	    public ushort CRC16 (byte[] data, int datalength)
	    {
		    // CRC-16 with polynomial 0x1021, initial value 0xFFFF, most significant bit first and
		    // no final XOR; a datalength of 0 returns 0xFFFF. Each byte is XORed into the high
		    // byte, then shifted out bit by bit, with the ushort casts dropping bit 16.
		    ushort ucCrc = 0xffff;
		    for (int i=0;i<datalength;i++)
		    {
                ucCrc ^= (ushort)((data[i] & 0xFF) << 8);
                			
			    for (int j =0;j<8;j++)
			    {
				    if ((ucCrc & 0x8000) != 0)
					    {ucCrc = (ushort)(ucCrc << 1); ucCrc = (ushort)(((ushort)(ucCrc)) ^ (ushort)(0x1021));}
				    else
					   {ucCrc =(ushort)(ucCrc << 1);}
			    }
		    }
		    return ucCrc;
	    }
        /// <summary>
        /// Update textbox log 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="new_line"></param>
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only a value of 1 adds a line break, so a step message sent with 0 and the status
            // text sent after it with 1 end up on one log line.
            if (new_line == 1)
                text += Environment.NewLine;

            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        public static void DoEvents() 
        {
            // Invoking an empty delegate at ApplicationIdle priority blocks until the dispatcher
            // has handled all pending work of higher priority, such as rendering.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(delegate { }));
        }

        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // The limit is counted in timer ticks: 1000 ms / 100 ms gives 10, and
                // tmrBldCmdTimeOut_Tick sets the flag on the 11th tick, about 1.1 s after arming.
                // A timeout shorter than one interval gives 0, which trips on the first tick.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / (Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else
            {
                if (enable == false)
                {
                    // Stops counting and clears the flag but leaves the tick counter as it is; the
                    // next arming resets the counter.
                    tmrBldCmdTimeOut.Stop();
                    bBldCmdTimeOuted = false;
                }
            }
        }
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;

            // Once the count passes the limit, the timer stops itself and the counter resets, so
            // the flag stays set until BldTimeout is called again.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }


    }
}
