/*
 * Runs a firmware upload to a device bootloader as a state machine driven by a WPF
 * DispatcherTimer. StartFWUpload resets the counters and enables both timers. Each tmrUpload tick
 * stops the timer, runs one UploadFW step and restarts the timer unless the step failed or the
 * upload finished. Each state sends a command through BldCommand, which marks eWaitForReply and
 * arms a tick-counted timeout. The receive side then calls ReceivedBldReply or ReceivedBldPacket
 * to store the status word and set eReplyRxed, which the next step checks. Hex lines loaded by
 * OpenHexFile go out one per packet, with retries.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;

using ZennoTec;

using System.Threading;

namespace JalraRen.LBC
{
    public class Bootloader_LBC
    {
        /// <summary>
        /// Reply state of the one command in flight; UploadFW branches on it in every state. The
        /// numeric values matter because WaitForReply returns the status cast to byte and
        /// BldCommand casts it back.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        }
        /// <summary>
        /// Upload steps, with the current one held in eState. UploadFW moves through JumpToBld,
        /// GetBldInfo, WriteFlash, JumpToApp and UploadFinished. ClearFlash leads through
        /// ClearingFlash to WriteFlash. BreakUpload is entered from WriteFlash once bUploadEnabled
        /// is cleared.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }

        public byte[] baHexFileAsBinary;

        /// <summary>
        /// One element per packet, filled by OpenHexFile. Its length sets uiTotalPacketCount, and
        /// eStateWriteFlash sends the element at uiPacketIdx.
        /// </summary>
        public byte[][] baHexFileAsString;

        public UInt64 hex_start_address;

        public bool hexformat_32bit;



        private byte _bDevAddr = 0;


        /// <summary>
        /// In this class it is read only to log the packet size and to size a buffer in
        /// eStateWriteFlash; it is set through bPacketSize.
        /// </summary>
        private byte _bPacketSize = 0;

        /// <summary>
        /// Read only by WaitForReply, where it lets a pending command be promoted to eReplyRxed.
        /// </summary>
        private bool bMsgRxedSuccesfully;
    


        private ushort _bPageSize = Constants.FIRST_PAGE_SIZE;

        private byte bBldMajorVer;
        private byte bBldMinorVer;

        private UInt16 uiLastPacketIdx;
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

        private bool _bUploadEnabled = false;
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Timeout bookkeeping shared by BldTimeout and tmrBldCmdTimeOut_Tick. uiBldCmdTimeOut is
        /// the limit in 100 ms ticks, the tick count rises by one per tick, and bBldCmdTimeOuted is
        /// set once the count passes the limit. UploadFW polls that flag while in eWaitForReply.
        /// </summary>
        private bool bBldCmdTimeOuted;
        private UInt16 uiBldCmdTimeOutTickCnt;
        private UInt16 uiBldCmdTimeOut;

        /// <summary>
        /// Named values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        
        /// <summary>
        /// Chooses how ReceivedBldReply parses a reply. It is false while jumping to the
        /// bootloader. From eStateGetBldInfo on it is true, and byte 12 is read as the bootloader
        /// version.
        /// </summary>
        private bool bStatusOnlyReply = true;

        private byte _bFWrevMinor;
        public byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        private byte _bFWrevMajor;
        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        /// <summary>
        /// uiPacketIdx is the next hex line to send and uiRepeatPacketCnt is the retry count of the
        /// current packet. uiRepeatedPacketSum totals the retries of packets that were not resent
        /// and is logged at the end. uiProgressVal is the progress bar value when writing began.
        /// </summary>
        private UInt16 uiPacketIdx;
        private UInt16 uiTotalPacketCount;
        private UInt16 uiRepeatPacketCnt;
        private UInt16 uiRepeatedPacketSum;
        private UInt16 uiProgressVal;

        /// <summary>
        /// dtStart marks when flash clearing was acknowledged, for the 12 s wait. dtInterval marks
        /// the last progress dot, for the one-second dot rhythm.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter;

        /// <summary>
        /// Both timers are public so the owner can stop or inspect them. Their ticks run on the
        /// dispatcher of the thread that constructed this object.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// Shared handshake between the sending side (BldCommand), the receive callbacks and
        /// UploadFW.
        /// </summary>
        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;
        /// <summary>
        /// Status word taken from bytes 9 and 10 of the last reply, high byte first. For example,
        /// bytes 0x80, 0x01 give 0x8001.
        /// </summary>
        private UInt16 uiBldStatus;

        //general
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;

        /// <summary>
        /// Command words passed to BldCommand. BLD_READ_BOOT_STATUS is 0, the same word
        /// WriteDataToFlash sends, so the two calls differ only in packet number and payload.
        /// </summary>
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// Status bits that can combine in uiBldStatus. For example, 0x0005 is READY plus NO_APP
        /// and 0x8001 is READY plus APP_WORD; eStateJumpToBld accepts both of these as well as
        /// 0x0001.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;

        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;





        /// <summary>
        /// Controls assigned by the owner. UpdateStatusLog and UploadFW use them directly, so they
        /// must be set before StartFWUpload.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        /// <summary>
        /// Static, so every instance of this class shares one upload state. StartFWUpload and
        /// BreakUpload reset it to eStateJumpToBld.
        /// </summary>
        private static eStateUpload eState;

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
        public Bootloader_LBC()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1); 
            // Setting IsEnabled to false right after Start leaves the timer stopped until
            // StartFWUpload enables it. The 1 ms interval lets steps follow each other as fast as
            // the dispatcher allows.
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // The 100 ms interval is the tick unit for command timeouts; BldTimeout divides by it.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }
        
        /// <summary>
        /// Reads the file through BinaryFile into baHexFileAsString, one element per packet. On
        /// success sAppInfo is set to a fixed text.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            ZennoTec.BinaryFile fileRead = new ZennoTec.BinaryFile();

            if (fileRead.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString))
            {
                sAppInfo = "test";

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
           
        }

        /// <summary>
        /// baHexFileAsString must already be loaded, because its length is read here. A count above
        /// 65535 wraps in the UInt16 cast. The method returns true in every case.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            _bDevAddr = bAddress;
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
        /// Stops both timers directly, so the eStateBreakUpload step never runs on this path. A
        /// later StartFWUpload starts again from the bootloader jump.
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
        /// Stopping the timer first keeps a slow step from overlapping the next tick; Thread.Sleep
        /// calls inside UploadFW block this thread. The timer restarts at the end only after a
        /// successful step that did not finish the upload.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (UploadFW() == false)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();              
                return;
            }

            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();

                return;
            }

            tmrUpload.Start();
        }

        /// <summary>
        /// Runs one step for eState and returns false to end the upload. Most states follow the
        /// same pattern. In eNoReply the step sends the command. In eWaitForReply it only checks
        /// for a timeout. In eReplyRxed it checks uiBldStatus, and on success it moves to the next
        /// state and resets eReplyStatus to eNoReply so that state's command is sent on the next
        /// tick.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any timeout left over from an earlier command before the jump
                        // arms a new one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is parsed without reading the version byte.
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
                        if ((uiBldStatus == 0x8001) || (uiBldStatus == 0x0005) || (uiBldStatus == 0x01))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread for 3 s before the next tick can run.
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
                    // Set on every tick of this state so the reply to the status read is parsed
                    // for the version nibbles.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                   
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (GetBldStatusAndInfo() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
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
                        if (uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            // After the info read, the upload goes straight to writing packets.
                            eState = eStateUpload.eStateWriteFlash;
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
                        if (uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);

                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            // Starts a fixed wait during which ticks only update the display. Dots
                            // appear every second and status polling begins after 12 s.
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
                    // Adds a dot and half a progress point per elapsed second, so the 12 s wait
                    // adds roughly 6 to the bar.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);

                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
             
                    // The status read is sent only after 12 s from the clear acknowledgement. From
                    // then on it uses the same send, wait and check pattern.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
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
                            if (uiBldStatus == 0x0001)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                btnBreakUpload.IsEnabled = true;

                                // Saved so that packet progress fills the range from this value up
                                // to 100.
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
                    byte[] baDataPacket = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);
                        // Sends the hex line at uiPacketIdx and uses the index as the packet
                        // number. A failed send counts as a retry and is tried again on the next
                        // tick, until retries exceed MAX_REPEAT_COUNT.
                        if (WriteDataToFlash(uiPacketIdx, (byte[])baHexFileAsString[uiPacketIdx]) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            if (uiRepeatPacketCnt > Constants.MAX_REPEAT_COUNT)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On timeout, eNoReply makes the next tick resend the same packet, and the
                        // retry count rises. Once retries exceed MAX_REPEAT_COUNT the method
                        // returns before the timeout is disabled.
                        if (bBldCmdTimeOuted == true)
                        {
                            uiRepeatPacketCnt++;

                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > Constants.MAX_REPEAT_COUNT)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances before the status is checked. A CRC-fail reply
                        // (0x0002), write-fail (0x0010) or erase-fail (0x0008) reply undoes the
                        // advance so the same packet is resent. Other non-ready statuses end
                        // the upload.
                        uiPacketIdx++;
                        
                        // The retry count is added to the total before it is cleared, on any
                        // reply that is not resent. A resent packet's retries are counted here
                        // on its next accepted reply.
                        if ((uiBldStatus != BLD_STATUS_CRC_FAIL) && (uiBldStatus != BLD_STATUS_WRITE_FAIL) && (uiBldStatus != BLD_STATUS_ERASE_FAIL))
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }

                        if (uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus == BLD_STATUS_CRC_FAIL) || (uiBldStatus == BLD_STATUS_WRITE_FAIL) || (uiBldStatus == BLD_STATUS_ERASE_FAIL))
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;

                            UpdateStatusLog(Messages.sStatusFail, 1);
                            
                            if (uiRepeatPacketCnt > Constants.MAX_REPEAT_COUNT)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Maps the packet index onto the rest of the bar. For example, with
                        // uiProgressVal 2, 101 lines and index 50, the result is 2 + 50*98/100 =
                        // 51.
                        pbarLog.Value = (uiProgressVal + uiPacketIdx * (100 - uiProgressVal) / (double)(uiTotalPacketCount - 1));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every tick in this state. A cleared bUploadEnabled diverts to
                    // eStateBreakUpload, which logs and returns false on the next tick.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // The check runs after the index advances. The state therefore changes once
                    // packets 0 to uiTotalPacketCount-2 have been accepted; with 101 lines, index
                    // 99 is the last one sent.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                case eStateUpload.eStateJumpToApp:
                    // Each tick in this state first blocks for 100 ms.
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
                    else if ((eReplyStatus == eBldMsgStatus.eReplyRxed) && (uiBldStatus == 0x0001))
                    {
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        eState = eStateUpload.eStateUploadFinished;
                        UpdateStatusLog("Uploading has been done succesfully!", 1);
                        btnBreakUpload.IsEnabled = true;

                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        UpdateStatusLog(Messages.sStatusFail, 1);
                        return false;
                    }
                    break;
                case eStateUpload.eStateUploadFinished:
                    // Reached only if UploadFW runs again after finishing, because tmrUpload_Tick
                    // stops at eStateUploadFinished. It returns the machine to the first state.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// BldCommand calls this while a command is pending. The status becomes eReplyRxed only if
        /// it is still eWaitForReply and bMsgRxedSuccesfully is set; otherwise it stays
        /// eWaitForReply. The result is the enum value as a byte.
        /// </summary>
        public byte WaitForReply()
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply && bMsgRxedSuccesfully)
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
        /// Sends only when no command is pending. eWaitForReply is set before transmitting because
        /// the receive callbacks accept a reply only in that state. A transmit failure sets
        /// eTxError and returns false. While a command is pending, nothing is sent and the method
        /// returns false.
        /// </summary>
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_LBC.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
                {
                    // Arms the timeout only after a successful send, so a failed send leaves no
                    // timer running.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, Constants.BLD_CMD_TIMEOUT_MS);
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
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        public bool JumpToApp()
        {
            byte[] baPacketData = new byte[0];
            return BldCommand(BLD_JUMP_TO_APP, 0, baPacketData);
        }

        public bool JumpToBld()
        {
            byte[] baPacketData = new byte[0];
            return BldCommand(BLD_JUMP_TO_BLD, 0, baPacketData);
        }

        /// <summary>
        /// Command 0x0000 with no payload. It also serves as the poll that ends the flash-clear
        /// wait.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            byte[] baPacketData = new byte[0];
            return BldCommand(BLD_READ_BOOT_STATUS, 0, baPacketData);
        }

        /// <summary>
        /// Accepts a reply frame only while a command is pending; otherwise it returns false and
        /// changes nothing. The frame must hold at least 13 bytes, or the indexing throws. In
        /// status-only mode byte 12 holds the version as two nibbles, so 0x23 reads as 2.3.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[9] << 8) + baRxData[10]);
                if (bStatusOnlyReply == false)
                {
                    UInt16 uiPacketNumber = uiLastPacketIdx;
                    UInt16 bytes_per_packet = (UInt16)(((baRxData[11] & 0x7F) << 8) + baRxData[12]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    bBldMajorVer = (byte)(((byte)(baRxData[12] >> 4)) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[12] & 0x0F);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the same status word from bytes 9 and 10 without reading version data. It accepts
        /// the frame only while a command is pending.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[9] << 8) + baRxData[10]);
                UInt16 uiPacketNumber = uiLastPacketIdx;
                UInt16 uiBytesPerPacket = (UInt16)(((baRxData[11] & 0x7F) << 8) + baRxData[12]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            else
            {
                return false;
            }
        }


        public bool ClearFlash()
        {
            byte[] baPacketData = new byte[0];
            return BldCommand(BLD_CLEAR_FLASH, 0, baPacketData);
        }

        /// <summary>
        /// Command word 0 carries the packet number and one hex line as payload.
        /// </summary>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(0, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise CRC-8 over the first datalength bytes, with polynomial 0x07, initial 0 and no
        /// final XOR. Bits above 8 are masked after each byte. For example, the single byte 0x01
        /// gives 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xff;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc ^= 7;
                    }
                    else
                        crc <<= 1;
                }
                crc &= 0xff;
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021 and initial 0xFFFF, most significant bit first, with no
        /// final XOR. The UInt16 compound shifts drop the top bit. For the ASCII bytes "123456789"
        /// it gives 0x29B1.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 65535;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                        crc <<= 1;
                }
            }
            return crc;
        }
        /// <summary>
        /// A new_line of 1 appends a line break; any other value keeps the text on the current
        /// line. Callers use this to put a step's text and its result on one line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Invoking an empty delegate at ApplicationIdle priority blocks until the dispatcher has
        /// handled all queued work of higher priority, including rendering.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() => { return; }));    // do nothing
        }

        /// <summary>
        /// Converts milliseconds to 100 ms ticks with integer division: 1000 gives 10 and 250 gives
        /// 2. Disabling stops the timer and clears the flag so the next command does not see a
        /// stale timeout.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;

            }
        }

        void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // The comparison is strict, so a limit of 10 sets the flag on the 11th tick.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }



    }//public class

}
