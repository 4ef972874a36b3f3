/*
 * Drives a firmware upload to a device bootloader as a state machine that a 1 ms DispatcherTimer
 * steps one state at a time. The steps are: enter the bootloader, read its status, erase flash,
 * send each packet of the loaded hex file, then jump to the application. Each command goes through
 * BldCommand, which marks a reply as awaited and arms a 1 s timeout counted by a 100 ms timer.
 * Frames passed to ReceivedBldReply or ReceivedBldPacket set the status word that UploadFW checks
 * on later ticks. OpenHexFile must run before StartFWUpload, and tbLog, pbarLog and btnBreakUpload
 * must be assigned first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows;

namespace GardeRex_Utility.TestDev
{
    public class Bootloader_TestDev
    {
        //----------COMMANDS--------
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        /// <summary>
        /// GetBldStatusAndInfo sends this command to read the status word and the bootloader
        /// version.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x04; //bootc0..1       
        public const UInt16 BLD_WRITE_PAGE = 0x02;
        public const UInt16 BLD_CLEAR_FLASH = 0x01;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x00;

        //-----------Bios status bits-----------
        public const UInt16 BLD_STATUS_READY = 0x01;
        /// <summary>
        /// These status bits are ORed together in a reply's status word. The upload states compare
        /// the whole word for equality, so READY combined with an unexpected bit counts as a
        /// failure.
        /// </summary>
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x02;
        public const UInt16 BLD_STATUS_NO_APP = 0x04;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x08;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x10;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;

        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        //----------- Timeout timer settings
        private const bool TMR_BLD_TIMEOUT_EN = true;
        /// <summary>
        /// Named flags passed as the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Filled by OpenHexFile. The first holds the whole file as bytes; the second holds one
        /// byte array per packet, and each array is sent as one write-page command with its array
        /// index as the packet number.
        /// </summary>
        public byte[] baHexFileAsBinary;
        public byte[][] baHexFileAsString;

        byte _bDevAddr = 0x00;
        /// <summary>
        /// Device address sent with every command; StartFWUpload sets it.
        /// </summary>
        public byte bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        /// <summary>
        /// Reply lifecycle of the current command: BldCommand sets eWaitForReply, an accepted frame
        /// sets eReplyRxed, and the state that reads the status resets it to eNoReply. eTxError
        /// marks a failed send.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0x00,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }
        bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Status word from bytes 8–9 of the last accepted reply, high byte first.
        /// </summary>
        UInt16 uiBldStatus = 0;
        byte _bPacketSize = 0;
        UInt16 _bPageSize = 1024;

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

        byte bBldMajorVer = 0;
        byte bBldMinorVer = 0;

        UInt16 uiLastPacketIdx = 0;

        public UInt64 hex_start_address = 0x00;
        public bool hexformat_32bit = false;

        /// <summary>
        /// When true, bytes 10–11 of a reply are read as the bootloader major and minor version.
        /// The jump-to-bootloader step clears it and the info step sets it, so it stays true for
        /// every later command of the run.
        /// </summary>
        bool bStatusOnlyReply = true;

        bool _bUploadEnabled = false;

        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Timeout bookkeeping: BldTimeout sets the tick limit, the 100 ms timer counts the ticks,
        /// and the states read bBldCmdTimeOuted while they wait.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        UInt16 uiBldCmdTimeOutTickCnt = 0;
        UInt16 uiBldCmdTimeOut = 0;

        byte _bFWrevMinor = 0;
        byte _bFWrevMajor = 0;
        byte _bFWrevBuild = 0;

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

        /// <summary>
        /// Write-phase counters. uiPacketIdx is the next packet to send. uiRepeatPacketCnt counts
        /// failed tries of that packet, and the upload aborts once it exceeds 2.
        /// uiRepeatedPacketSum adds up those tries each time a reply other than a CRC failure
        /// arrives.
        /// </summary>
        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        private UInt16 uiRepeatPacketCnt = 0;
        private UInt16 uiRepeatedPacketSum = 0;

        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// dtStart marks the start of the erase wait and dtInterval the time of the last progress
        /// dot. uiProgressVal keeps the progress value reached before writing begins.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter = 0;
        private UInt16 uiProgressVal = 0;

        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;

        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        /// <summary>
        /// Calling Start and then setting IsEnabled = false leaves both timers stopped with their
        /// handlers attached; StartFWUpload enables them later. The 100 ms interval is the unit
        /// that BldTimeout divides by.
        /// </summary>
        public Bootloader_TestDev()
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

            bUploadEnabled =  true;
        }
        #region read_bin_hex_files
        /// <summary>
        /// Success depends only on the text read into baHexFileAsString. The binary read also sets
        /// hexformat_32bit, but its return value does not affect the result. On success sAppInfo is
        /// the fixed text "test".
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binary_f = new BinaryFile();

            if (binary_f.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                binary_f.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                sAppInfo = "test";
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        #endregion
        #region firmware_upload_main_function
        /// <summary>
        /// Requires OpenHexFile to have filled baHexFileAsString, whose length becomes the packet
        /// count. Resets the state and the retry counters, then enables both timers so that the
        /// next tmrUpload tick begins the upload. Returns true.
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
        /// Stops both timers and rewinds the state, so a later StartFWUpload starts again from the
        /// jump to the bootloader. eReplyStatus stays as it is until StartFWUpload resets it.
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
        /// Runs one UploadFW step per tick. The timer is stopped while the step runs, so the 1 ms
        /// interval counts from the end of each step, and some steps sleep for seconds. It is
        /// restarted only if the step succeeded and the upload has not finished.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (!UploadFW())
            {
                // After a failure no more steps run until StartFWUpload enables the timer again.
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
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
        #endregion
        #region firmware_upload_state_machine
        /// <summary>
        /// The states run in declaration order from eStateJumpToBld to eStateJumpToApp;
        /// eStateBreakUpload and eStateUploadFinished are end states.
        /// </summary>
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
        /// Static, so all instances share one upload state.
        /// </summary>
        private static eStateUpload eState = eStateUpload.eStateJumpToBld;

        /// <summary>
        /// Performs one step of the current state and returns false to end the upload as failed.
        /// Most states follow one pattern: with no reply pending, send the command; while waiting,
        /// fail once the command timeout fires; once a reply is in, check the status word, move to
        /// the next state and reset eReplyStatus to eNoReply.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                //------------Entering bootloader----------
                case eStateUpload.eStateJumpToBld:
                    
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any timeout left from an earlier run; BldCommand arms a fresh one
                        // when it sends the jump command.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // Makes ReceivedBldReply treat bytes 10–11 as a packet index rather than a
                        // version.
                        bStatusOnlyReply = false;                       

                        UpdateStatusLog("Jumping to bootloader...",0);
                        if (!JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // Only the timeout ends the wait here. A reply is noticed on a later tick,
                        // once a received frame has set eReplyRxed.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }                        
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts READY on its own (0x0001), READY with APP_WORD (0x8001), or
                        // READY with NO_APP (0x0005). Any other word fails.
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {                                                                                                                      
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s; the info request is sent on the next
                            // tick.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }                            
                break;
            //----------------Getting bootloader info-----------
                case eStateUpload.eStateGetBldInfo:                   
                    // Set on every tick of this state, before the request goes out, so the reply's
                    // bytes 10–11 fill bBldMajorVer and bBldMinorVer.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...",0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Logged as soon as the request has been sent, before any reply arrives.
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
                //---------------Clearing flash-------------
                case eStateUpload.eStateClearFlash:                    
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...",0);
                        // A failed send returns false without its own status line; the tick
                        // handler then logs the overall failure.
                        if(ClearFlash() == false)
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
                            UpdateStatusLog("Clearing (it can takes few seconds)...",0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Starts the erase wait. The next state sends its status request only
                            // after 12 s have passed since dtStart.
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
                //------------Wait for clearing-------------
                case eStateUpload.eStateClearingFlash:
                    // About once a second this logs a dot and raises progress by 0.5, so the 12 s
                    // wait adds about 6 to the bar.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".",0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // bStatusOnlyReply is still true from the info step, so this status reply also
                    // overwrites the version fields.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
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
                                // The progress reached so far becomes the base for write progress,
                                // cut to a whole number: 6.5 becomes 6.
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
                //---------------Writing data into flash---------
                case eStateUpload.eStateWriteFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...",0);
                        // Sends the baHexFileAsString row at uiPacketIdx, using that index as its
                        // packet number.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {                            
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // A failed send counts as a try. Resetting eReplyStatus makes the next
                            // tick send the same packet again, and the third failure ends the
                            // upload.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // A timed-out packet is retried the same way: eNoReply makes the next
                            // tick resend it, and the upload aborts once the count passes 2.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;                            
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index moves forward first. On a CRC failure it is stepped back
                        // below, so the same packet is sent again.
                        uiPacketIdx++;
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            // Tries are added to the running sum only when the reply is not a CRC
                            // failure; then the count for the next packet starts again at zero.
                            uiRepeatedPacketSum = (UInt16)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                        }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx = (UInt16)(uiPacketIdx - 1);
                            uiRepeatPacketCnt = (UInt16)(uiRepeatPacketCnt + 1);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }                            
                        else
                        {
                            // Any other non-READY status (write fail, erase fail, ...) fails the
                            // upload.
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                        // Spreads the write phase over the part of the bar above the base value.
                        // With base 6, 101 packets and uiPacketIdx 50, the bar shows 6 + 50 × 94 /
                        // 100 = 53. The 1d keeps the division in floating point.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // If bUploadEnabled is cleared, the state switches to eStateBreakUpload, whose
                    // next step logs the interruption and returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // The write phase ends once uiPacketIdx reaches uiTotalPacketCount - 1, and
                    // the total retry count is logged.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum,1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                 break;
                //---------------Jumping into application----------
                case eStateUpload.eStateJumpToApp:
                    // Pauses 100 ms on the UI thread on every tick of this state.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...",0);
                        if(!JumpToApp())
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
                //---------------Uploading is finished...
                case eStateUpload.eStateUploadFinished:
                    // Reached only if UploadFW runs again after finishing, because tmrUpload_Tick
                    // stops the timer once it sees eStateUploadFinished. It rewinds to the first
                    // state.
                    eState = eStateUpload.eStateJumpToBld;
                break;

                case eStateUpload.eStateBreakUpload:
                    // Returns false, so after this message the tick handler stops the timer and
                    // logs a failed upload.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }
        #endregion
        #region bootloader_commands
        /// <summary>
        /// Moves a pending command to eReplyRxed only while it is waiting and bMsgRxedSuccesfully
        /// is set; in every other case it sets eWaitForReply. Returns the new status as a byte.
        /// </summary>
        public byte WaitForReply()
        {

            if (eReplyStatus == eBldMsgStatus.eWaitForReply &&  bMsgRxedSuccesfully)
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
        /// Sends one command if none is pending and returns true when the send succeeds.
        /// eWaitForReply is set before sending because ReceivedBldReply and ReceivedBldPacket
        /// accept frames only while waiting. A failed send sets eTxError. A call while a reply is
        /// still pending sends nothing, runs WaitForReply and returns false.
        /// </summary>
        public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TestDev.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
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
        /// <summary>
        /// Sends BLD_JUMP_TO_BLD with packet number 0 and no payload; eStateJumpToApp checks the
        /// reply for READY.
        /// </summary>
        public bool JumpToApp()
        {            
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// Sends BLD_BOOT_CONTROL with no payload. The reply carries the status word and, when
        /// bStatusOnlyReply is set, the bootloader version.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]);            
        }

        /// <summary>
        /// Accepts a frame only while a reply is awaited; otherwise it returns false and changes
        /// nothing. The status word is bytes 8–9, high byte first: bytes 0x00 and 0x01 give 0x0001,
        /// which is READY. The frame must hold at least 12 bytes, or the index access throws.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                // Both branches of the packet-index comparison mark the reply as received and
                // return true.
                if (!bStatusOnlyReply)
                {
                    if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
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
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else return false;
        }
        /// <summary>
        /// Uses the same acceptance rule as ReceivedBldReply but never reads a version. Bit 7 of
        /// byte 10 is masked off before the index is formed, so bytes 0x81 and 0x05 give 0x0105.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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
        #endregion
        #region SW checksums
        /// <summary>
        /// Bitwise CRC-8 over the first datalength bytes: polynomial 0x07, initial value 0, most
        /// significant bit first, no final XOR. Example: a single byte 0x01 shifts seven times to
        /// 0x80, then the eighth shift gives 0x100 ^ 0x07, masked to 0x07. Bits above bit 7 never
        /// feed back into the low byte, so masking once per byte is enough. datalength 0 returns 0.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crcValue = 0x00;
            for (int i = 0; i < datalength; i++)
            {
                crcValue = crcValue ^ (int)data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crcValue & 0x80) != 0)
                    {
                        crcValue = crcValue << 1;
                        crcValue = crcValue ^ 0x07;
                    }
                    else
                    {
                        crcValue = crcValue << 1;
                    }
                }
                crcValue = crcValue & 0xFF;
            }
            return crcValue;
        }
        /// <summary>
        /// Bitwise CRC-16: polynomial 0x1021, initial value 0xFFFF, most significant bit first, no
        /// final XOR. Each byte is XORed into the high byte before its eight shifts. datalength 0
        /// returns 0xFFFF, and a datalength beyond data.Length throws.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crcValue = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {

                crcValue = (UInt16)(crcValue ^ ((UInt16)(data[i] & 0xFF) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((crcValue & 0x8000) != 0)
                    {
                        crcValue = (UInt16)(crcValue << 1);
                        crcValue = (UInt16)(crcValue ^ 0x1021);
                    }
                    else
                    {
                        crcValue = (UInt16)(crcValue << 1);
                    }
                }
            }
            return crcValue;
        }
        #endregion
        #region logging_and_delay
        /// <summary>
        /// Only new_line == 1 ends the line, so a step's "..." message and its later success or
        /// fail text share one log line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();            
        }

        /// <summary>
        /// Blocks until the dispatcher has handled everything queued above ApplicationIdle
        /// priority, such as rendering and input.
        /// </summary>
        public static void DoEvents()
        {
            // Swap to the app's UI thread (which allows us to update the UI while
            // within this function).
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
        #endregion
        #region command_timeout
        /// <summary>
        /// Enabling turns a timeout in milliseconds into a number of timer ticks (1000 / 100 = 10)
        /// and restarts the count; disabling stops the timer and clears the flag.
        /// Interval.Milliseconds is only the millisecond part of the interval (100 here), so that
        /// part must not be zero.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if(!enable)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// The flag is set when the count goes past the limit, so a limit of 10 fires on the 11th
        /// tick, about 1.1 s after arming. The timer then stays stopped until BldTimeout arms it
        /// again.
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
        #endregion
    }
}
