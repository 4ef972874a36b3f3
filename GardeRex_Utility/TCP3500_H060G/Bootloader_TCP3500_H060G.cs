/*
 * Drives a firmware upload to a device bootloader over a serial link, as a state machine that a 1
 * ms DispatcherTimer steps once per tick. OpenHexFile loads the image as an array of packets, plus
 * a binary copy that supplies the version info. StartFWUpload resets the counters and enables the
 * timers. Each tick then runs UploadFW once, which moves through jump to bootloader, read info,
 * clear flash, wait, write packets and jump to application. Every command goes out through
 * BldCommand, which marks a reply as pending and arms a timeout; a receive path calls
 * ReceivedBldReply or ReceivedBldPacket to store the device status, and later ticks act on it
 * through the shared fields eReplyStatus, uiBldStatus and bBldCmdTimeOuted.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO.Ports;

namespace JalraRen.TCP3500_H060G
{
    public class Bootloader_TCP3500_H060G
    {
        /// <summary>
        /// Lifecycle of the single outstanding command. eNoReply means the next UploadFW pass sends
        /// it, eWaitForReply means it is pending, eReplyRxed means a receive call has stored
        /// uiBldStatus, and eTxError means the serial send failed.
        /// </summary>
        public enum eBldMsgStatus : int 
        { 
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        }

        /// <summary>
        /// Steps in the order UploadFW walks them. Each step advances only after a reply with an
        /// accepted status; eStateClearingFlash also waits a fixed time before it polls.
        /// </summary>
        private enum eStateUpload: int 
        { 
            eStateJumpToBld = 0,
            eStateGetBldInfo = 1,
            eStateClearFlash = 2,
            eStateClearingFlash = 3,
            eStateWriteFlash = 4,
            eStateJumpToApp = 5,
            eStateBreakUpload = 6,
            eStateUploadFinished = 7
        }

        private byte _bDevAddr = 0;
        /// <summary>
        /// WaitForReply moves a pending command to eReplyRxed only while this flag is true.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Status word taken from bytes 8 and 9 of the latest reply and compared against the
        /// BLD_STATUS_ values in UploadFW.
        /// </summary>
        private UInt16 uiBldStatus = 0;
        private byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;
        private UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// Chooses how ReceivedBldReply reads byte 11: false treats it as part of a packet index,
        /// true splits it into bootloader version nibbles.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private bool _bUploadEnabled = false;

        /// <summary>
        /// Set by the timeout timer once a pending command has waited past its limit; every wait
        /// branch in UploadFW fails or retries when it is set.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        UInt16 uiBldCmdTimeOutTickCnt = 0;
        /// <summary>
        /// Number of 100 ms timeout ticks allowed, computed by BldTimeout from a millisecond
        /// budget.
        /// </summary>
        UInt16 uiBldCmdTimeOut = 0;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;

        DateTime dtStart;
        DateTime dtInterval;
        UInt16 uiPacketIdx = 0;
        UInt16 uiTotalPacketCount = 0;
        /// <summary>
        /// Consecutive failed tries of the current packet; the third consecutive failure aborts the
        /// upload.
        /// </summary>
        UInt16 uiRepeatPacketCnt = 0;
        /// <summary>
        /// Running total of retries over all packets, logged when writing ends.
        /// </summary>
        UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value, truncated to a whole number, at the moment packet writing starts;
        /// write progress is scaled from here up to 100.
        /// </summary>
        UInt16 uiProgressVal =0;
        UInt16 uiTickCounter = 0;

        private eBldMsgStatus eReplyStatus;
        /// <summary>
        /// Static, so all instances of this class share one upload state.
        /// </summary>
        static eStateUpload eState;
        public byte bDevAddr
        {
            get { return this._bDevAddr; }
            set { this._bDevAddr = value; }
        }
        public byte bPacketSize
        {
            get { return this._bPacketSize; }
            set { this._bPacketSize = value; }
        }
        public UInt16 bPageSize
        {
            get { return this._bPageSize; }
            set { this._bPageSize = value; }
        }

         public bool bUploadEnabled
        {
            get { return this._bUploadEnabled; }
            set { this._bUploadEnabled = value; }
        }
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        /// <summary>
        /// The log box, progress bar and break button are written by UploadFW and UpdateStatusLog
        /// without null checks, so they must be assigned before StartFWUpload.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One element per packet; its length is the packet count, and UploadFW sends element i as
        /// packet number i.
        /// </summary>
        public byte[][] baHexFileAsString;
        public byte bFWrevMinor
        {
            get { return this._bFWrevMinor; }
            set { this._bFWrevMinor = value; }
        }

        public byte bFWrevMajor
        {
            get { return this._bFWrevMajor; }
            set { this._bFWrevMajor = value; }
        }
        public UInt64 hex_start_address = 0;
        /// <summary>
        /// Set by OpenHexFile from the binary read and passed back when application info is
        /// extracted.
        /// </summary>
        public Boolean hexformat_32bit = false;

        /// <summary>
        /// Command codes passed to BldCommand; READ_BOOT_STATUS is also the code WriteDataToFlash
        /// sends along with packet data.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// Status bits. UploadFW compares whole words, such as BLD_STATUS_APP_WORD |
        /// BLD_STATUS_READY = 0x8001, so any extra set bit counts as failure.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        const Boolean TMR_BLD_TIMEOUT_EN = true;
        const Boolean TMR_BLD_TIMEOUT_DIS = false;


        
        /// <summary>
        /// Creates both timers stopped: Start followed by IsEnabled = false leaves them wired to
        /// their handlers but idle until StartFWUpload enables them. The upload timer fires every 1
        /// ms; the timeout timer fires every 100 ms, which BldTimeout divides into.
        /// </summary>
        public Bootloader_TCP3500_H060G()
        {
            tmrUpload = new System.Windows.Threading.DispatcherTimer();
            tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();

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
        /// Returns false with a message in sAppInfo when the text read fails. Otherwise it also
        /// reads the binary image and takes 16 bytes at a fixed address as application info. The
        /// revision comes from bytes 1 and 3. The date string joins bytes 9 and 8 with dots, then
        /// bytes 6 and 7, each in unpadded hex, so 0x05 prints as 5. Must succeed before
        /// StartFWUpload, which reads baHexFileAsString.Length.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] bAppInfo;
            BinaryFile file_hex = new BinaryFile();
            if (file_hex.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                // read file but dont write application info to struct
                file_hex.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                bAppInfo = file_hex.GetBytes(baHexFileAsBinary, (uint)0x3F5FEE, 16, this.hexformat_32bit);
                bFWrevMajor = bAppInfo[1];
                bFWrevMinor = bAppInfo[3];

                sAppInfo = "    Firmware Revision : " + this.bFWrevMajor.ToString() + "." + this.bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + bAppInfo[9].ToString("X") + "." + 
                                                         bAppInfo[8].ToString("X") + "." + 
                                                         bAppInfo[6].ToString("X") + 
                                                         bAppInfo[7].ToString("X")+ Environment.NewLine + Environment.NewLine; 
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Resets the packet counters, sets the jump-to-bootloader step with no reply pending and
        /// enables both timers, so the next tick sends the first command. Returns true in every
        /// case.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            this.bDevAddr = bAddress;            
            eState = eStateUpload.eStateJumpToBld;
            this.bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            this.eReplyStatus = eBldMsgStatus.eNoReply;
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        /// <summary>
        /// Clears bUploadEnabled, stops both timers and rewinds the state, so no further step runs
        /// until StartFWUpload is called again.
        /// </summary>
        public bool BreakUpload()
        {
            this.bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);            
            return true;
        }
        /// <summary>
        /// Stops the timer while UploadFW runs, so the 1 ms interval counts from the end of each
        /// step, including the 3 s sleep after the bootloader jump. The timer restarts only when
        /// the step succeeded and the upload is not finished; a false return ends the upload with a
        /// log line.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if (UploadFW() == false)
            {
                // stop upload
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();    
            }
            else
            {
                // repeat upload with next packages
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
        /// Runs one step per call. Most states key on eReplyStatus: with no reply pending the state
        /// sends its command; while waiting, a set bBldCmdTimeOuted fails the step; once a reply is
        /// in, uiBldStatus is checked and the step either advances eState and resets to eNoReply or
        /// returns false. Returning true with the state unchanged means try again on the next tick.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // Resets the progress bar, disables the break button until flash is
                            // cleared, and stops the timeout timer that StartFWUpload enabled.
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // Replies to the jump go through the packet-index branch of
                            // ReceivedBldReply.
                            bStatusOnlyReply = false;
                            UpdateStatusLog("Jumping to bootloader...", 0);
                            if (this.JumpToBld() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Accepts exactly 0x8001, 0x0005 or 0x0001; any other word, including
                            // READY with other bits set, fails.
                            if (uiBldStatus == (Bootloader_TCP3500_H060G.BLD_STATUS_APP_WORD | Bootloader_TCP3500_H060G.BLD_STATUS_READY) ||
                                uiBldStatus == (Bootloader_TCP3500_H060G.BLD_STATUS_NO_APP | Bootloader_TCP3500_H060G.BLD_STATUS_READY) ||
                                uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Blocks the UI thread for 3 s before the info request, because
                                // this code runs inside a DispatcherTimer tick.
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;
                case eStateUpload.eStateGetBldInfo:
                    {
                        // From here on, ReceivedBldReply reads byte 11 as the bootloader version.
                        bStatusOnlyReply = true;
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);
                            if (this.GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // First progress step, before the clearing phase adds its own.
                                pbarLog.Value = pbarLog.Value + 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;
                case eStateUpload.eStateClearFlash:
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            // A failed erase send returns false without writing its own failure
                            // line.
                            if (ClearFlash() == false)
                            {
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Both clocks start when the erase command is acknowledged:
                                // dtInterval drives the once-per-second dot and progress step, and
                                // dtStart drives the 12 s wait before polling.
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
                    }
                    break;
                case eStateUpload.eStateClearingFlash:
                    {
                        // Each elapsed second adds a dot and 0.5 to the progress bar, so the 12 s
                        // wait adds roughly 6.
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value = pbarLog.Value + 0.5;
                            dtInterval = DateTime.Now; ;
                        }

                        uiTickCounter++;

                        // Before 12 s have passed, each tick only updates the display; after that,
                        // status is polled with the normal send, wait and check pattern.
                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                        {
                            if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                            {
                                if (GetBldStatusAndInfo() == false)
                                {
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                            {
                                if (bBldCmdTimeOuted == true)
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
                                {
                                    UpdateStatusLog(Messages.sStatusSucces, 1);
                                    eState = eStateUpload.eStateWriteFlash;
                                    eReplyStatus = eBldMsgStatus.eNoReply;
                                    btnBreakUpload.IsEnabled = true;
                                    // The whole-number progress at the end of clearing becomes the
                                    // base value for the write phase.
                                    uiProgressVal = (UInt16)pbarLog.Value;
                                }
                                else
                                {
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                        }
                    }
                    break;
                case eStateUpload.eStateWriteFlash:
                    {
                        byte[] baPacket = new byte[this.bPacketSize];
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // The packet line and its result share one log line, because this call
                            // adds no newline.
                            UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

                            // A send failure, including eTxError, resets to eNoReply so the same
                            // packet is sent again on the next tick.
                            if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                uiRepeatPacketCnt++;
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // A timeout counts as a retry of the same packet and clears the
                            // pending state so it is resent.
                            if (bBldCmdTimeOuted == true)
                            {
                                uiRepeatPacketCnt++;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                if (uiRepeatPacketCnt > 2)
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
                            // The index advances before the status is checked. CRC_FAIL undoes the
                            // advance so the same packet is resent, up to three consecutive
                            // failures; any status other than READY or CRC_FAIL aborts.
                            uiPacketIdx++;
                            if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
                            {
                                // On success, this packet's retries are added to the total and the
                                // count is cleared.
                                uiRepeatedPacketSum += uiRepeatPacketCnt;
                                uiRepeatPacketCnt = 0;
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_CRC_FAIL)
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
                            // Scales progress from the base to 100 over indices 0 to total-1. With
                            // base 6 and 101 packets, index 50 gives 6 + 50*94/100 = 53, and index
                            // 100 gives exactly 100.
                            pbarLog.Value = uiProgressVal + (((double)uiPacketIdx * (double)(100 - uiProgressVal)) / ((double)uiTotalPacketCount - 1));
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                        // Checked on every pass through this state, so clearing bUploadEnabled
                        // moves to eStateBreakUpload, which fails the upload on the next tick.
                        if (this.bUploadEnabled == false)
                        {
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        // Writing ends when a reply moves the index to total-1. With two or more
                        // elements, elements 0 through total-2 are sent and the element at total-1
                        // is not.
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }
                    }
                    break;
                case eStateUpload.eStateJumpToApp:
                    {

                        // Pauses 100 ms on every pass through this state, blocking the UI thread.
                        System.Threading.Thread.Sleep(100);
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Jumping to application...", 0);
                            if (this.JumpToApp() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == Bootloader_TCP3500_H060G.BLD_STATUS_READY)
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
                    }
                    break;
                // tmrUpload_Tick stops the timer on reaching this state, so this branch runs only
                // if UploadFW is called again; it rewinds the machine to the start.
                case eStateUpload.eStateUploadFinished:
                    {
                        eState = eStateUpload.eStateJumpToBld;
                    }
                    break;

                // Reached only from the write state after bUploadEnabled is cleared; the false
                // return makes tmrUpload_Tick stop and log a failure.
                case eStateUpload.eStateBreakUpload:
                    {
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Called by BldCommand when a command is already pending. Moves to eReplyRxed only if
        /// bMsgRxedSuccesfully is set and otherwise stays at eWaitForReply. Returns the new status
        /// as a byte, which BldCommand casts back.
        /// </summary>
        public byte WaitForReply()
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply && this.bMsgRxedSuccesfully == true)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return (byte)eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                return (byte)eBldMsgStatus.eWaitForReply;
            }
        }

        //Main big function to tell bootloader functions
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Sends only when no command is pending. It marks eWaitForReply first, because the
            // receive handlers act only in that status, then arms a 1000 ms timeout (10 ticks of
            // 100 ms). A failed send leaves eTxError and returns false. If a command is already
            // pending, nothing is sent, the status is refreshed through WaitForReply and false is
            // returned; UploadFW sends only from its no-reply branches.
            if (this.eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500_H060G.TxMsg_WriteBootloader(this.bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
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
                this.eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        //Interface functions
        public bool JumpToApp()
        {
            // Each wrapper sends one command with packet number 0 and no data; the result reports
            // whether the send succeeded, not the device's reply.
            return BldCommand(Bootloader_TCP3500_H060G.BLD_JUMP_TO_APP, 0, new byte[0]);
        }

        public bool JumpToBld()
        {
            return BldCommand(Bootloader_TCP3500_H060G.BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public bool GetBldStatusAndInfo()
        {
            return BldCommand(Bootloader_TCP3500_H060G.BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        //Reply of commands that are read only. Parse message to read return value and status of firmware
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Returns false and changes nothing unless a command is pending, so a reply with
            // nothing outstanding is dropped. Needs at least 12 bytes. Bytes 8 and 9 form the
            // status big-endian, so 0x80, 0x01 becomes 0x8001.
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                //read status of module firmware and packet number in reply message.
                uiBldStatus = (UInt16)((baRxData[8] << 8) + (baRxData[9]));

                if (bStatusOnlyReply == false)
                {
                    // The packet index is 15 bits because the top bit of byte 10 is masked, so
                    // 0x81, 0x02 gives 0x0102 = 258. Whether or not it equals uiLastPacketIdx, the
                    // reply is marked received and true is returned.
                    if (this.uiLastPacketIdx == ((((UInt16)(baRxData[10] & 0x7F)) << 8) + (UInt16)(baRxData[11])))
                    {
                        this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                    else
                    {
                        this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                        //Packet number is wrong, need to try other transmitt for correctin packet index
                        return true;
                    }
                }
                else
                {//Get Status Info return values
                    // The high nibble of byte 11 is the major version and the low nibble the
                    // minor, so 0x23 gives 2.3.
                    bBldMajorVer = (byte)(((byte)baRxData[11] >> 4) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[11] & 0x0F);
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        //Reply of commands that are writing flash
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same parsing as the packet-index branch of ReceivedBldReply, independent of
            // bStatusOnlyReply, and it also drops replies when no command is pending.
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                //read status of module firmware and packet number in reply message.
                uiBldStatus = (UInt16)((baRxData[8] << 8) + (baRxData[9]));
                if (this.uiLastPacketIdx == ((((UInt16)(baRxData[10] & 0x7F)) << 8) + (UInt16)(baRxData[11])))
                {
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    //Packet number is wrong, need to try other transmitt for correctin packet index
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the erase command; UploadFW detects completion later through the status poll in
        /// eStateClearingFlash.
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommand(Bootloader_TCP3500_H060G.BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        /// <summary>
        /// Sends command code 0, the same code as the status read, together with the packet number
        /// and that packet's bytes.
        /// </summary>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(Bootloader_TCP3500_H060G.BLD_READ_BOOT_STATUS, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise CRC-8 with polynomial 0x07, start value 0, most significant bit first, over the
        /// first datalength bytes. Bits shifted above bit 7 never reach the 0x80 test, so masking
        /// once per byte is enough. For the single byte 0x01, seven shifts bring it to 0x80, and
        /// the eighth gives 0x100 ^ 0x07, masked to 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int CRC = 0;
            for (int i = 0; i < datalength; i++)
            {
                CRC = CRC ^ (data[i] & 0xFF);
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x80) != 0)
                    {
                        CRC = CRC << 1;
                        CRC = CRC ^ 0x07;
                    }
                    else
                    {
                        CRC <<= 1;
                    }
                }
                CRC &= 0xFF;
            }
            return CRC;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021 and start value 0xFFFF. Each byte is fed into the
        /// high half, most significant bit first, with no final XOR. The compound shifts on UInt16
        /// drop bit 15 at each step. A zero length returns 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 CRC = 0XFFFF;
            for (int i = 0; i < datalength; i++)
            {
                CRC = (UInt16)(CRC ^ (UInt16)((data[i] & 0xFF) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 0x8000) != 0)
                    {
                        CRC <<= 1;
                        CRC ^= 0x1021;
                    }
                    else
                    {
                        CRC <<= 1;
                    }
                }
            }
            return CRC;
        }
        
        /// <summary>
        /// new_line 1 ends the line; any other value appends inline, so a following status word
        /// lands on the same line. Scrolls so the newest text stays visible.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Synchronously invokes an empty delegate at ApplicationIdle priority on the application
        /// dispatcher, so it returns only after queued dispatcher work of higher priority has run.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (ThreadStart)delegate { });
        }
        #region bootloader command timeout timer
        /// <summary>
        /// Enabling converts the millisecond budget to timer ticks: 1000 / 100 gives 10, and the
        /// tick handler flags a timeout when its count exceeds that, on the eleventh tick, about
        /// 1.1 s. The division uses only the Milliseconds component of the interval, so the
        /// interval must stay between 1 and 999 ms. Both enabling and disabling clear the timeout
        /// flag.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if ((enable == true))
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();

            }
            else if ((enable == false))
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Counts 100 ms ticks and, once past the limit, stops itself and sets bBldCmdTimeOuted,
        /// which UploadFW sees on its next pass.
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
