/*
 * Drives a firmware upload to a device bootloader as a timer-driven state machine: OpenHexFile
 * loads the image both as rows and as a flat binary and reads its revision, StartFWUpload arms the
 * timers and resets the counters, and tmrUpload_Tick calls UploadFW once per tick until it fails
 * or finishes. Each step sends at most one command through BldCommand, which marks eReplyStatus as
 * waiting and starts a tick-counted timeout. When a reply frame is passed to ReceivedBldReply or
 * ReceivedBldPacket, it stores the status word and marks the reply received, and the next tick
 * acts on it. The normal order is jump to bootloader, read info, erase, write the rows, then jump
 * to the application. Messages and progress go to the WPF controls assigned to tbLog, pbarLog and
 * btnBreakUpload, so these must be set before an upload starts.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;


namespace JalraRen.TCP4000_H090
{       
    public class Bootloader_TCP4000_H090
    {
        #region PUBLIC ENUMERATIONS...
        /// <summary>
        /// Handshake state of the current command. eNoReply means nothing is pending and the next
        /// step may send. eWaitForReply means a command went out, eReplyRxed means a reply has been
        /// parsed into uiBldStatus, and eTxError means the transmit call failed. WaitForReply
        /// returns these as the numbers 0 to 3.
        /// </summary>
        public enum eBldMsgStatus { eNoReply = 0, eWaitForReply, eReplyRxed, eTxError };
        #endregion

        #region BOOTLOADER CONTROL COMMANDS...
        /// <summary>
        /// Command codes passed as uiBldCmd to the transmit call. BLD_READ_BOOT_STATUS is zero and
        /// is also the code WriteDataToFlash sends along with a row of data.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD					                        = 0x8000;
        public const ushort BLD_JUMP_TO_APP					                        = 0x4000;
        public const ushort BLD_CLEAR_FLASH                                         = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS                                    = 0x0000;
        #endregion

        #region BOOTLOADER STATUS...
        /// <summary>
        /// Bits of the status word read from reply bytes 8 and 9. UploadFW compares the whole word
        /// rather than single bits, so 0x0001 passes as ready but 0x0003 does not.
        /// </summary>
        public const ushort BLD_STATUS_READY                                        = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL                                     = 0x0002;
        public const ushort BLD_STATUS_NO_APP                                       = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL                                   = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL                                   = 0x0010;
        public const ushort BLD_STATUS_APP_WORD                                     = 0x8000;
        #endregion

        #region TIMEOUT CONSTANTS...
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        #endregion

        #region PUBLIC VARIBLES...
        /// <summary>
        /// Both are filled by OpenHexFile: the flat image is used to read the app info area, and
        /// the rows are sent one per packet by the write step. StartFWUpload takes the packet count
        /// from the number of rows.
        /// </summary>
        public byte[] baHexFileAsBinary;
        public byte[][] baHexFileAsString;
        public byte bDevAddr
        {
            set { _bDevAddr = value; }
            get { return _bDevAddr; }
        }

        /// <summary>
        /// Logged after the bootloader info read; this class never sets it itself.
        /// </summary>
        public byte bPacketSize
        {
            set { _bPacketSize = value; }
            get { return _bPacketSize; }
        }

        public UInt16 bPageSize
        {
            set { _bPageSize = value; }
            get { return _bPageSize; }
        }

        /// <summary>
        /// Cleared by BreakUpload. The write step checks it on each tick and moves to
        /// eStateBreakUpload when it is false.
        /// </summary>
        public bool bUploadEnabled
        {
            set { _bUploadEnabled = value; }
            get { return _bUploadEnabled; }
        }
        /// <summary>
        /// Set by OpenHexFile from bytes 1 and 3 of the app info area.
        /// </summary>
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

        #region PRIVATE VARIBLES...
        public UInt64 hex_start_address = 0;
        public bool hexformat_32bit = false;
        private byte _bDevAddr = 0;
        private bool bMsgRxedSuccesfully = false;        
        /// <summary>
        /// The last status word parsed from a reply; each state compares it once eReplyStatus is
        /// eReplyRxed.
        /// </summary>
        private  ushort uiBldStatus = 0x0000;   
        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;
        /// <summary>
        /// Filled from the high and low nibbles of reply byte 11 when bStatusOnlyReply is true.
        /// </summary>
        private byte bBldMajorVer = 0, bBldMinorVer = 0;   
        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Selects how ReceivedBldReply parses a frame: true reads the bootloader version nibbles,
        /// false reads the packet index. The jump step sets it false, the info step sets it true,
        /// and it stays true for the rest of the upload.
        /// </summary>
        private bool bStatusOnlyReply = true;    
        private bool _bUploadEnabled = false;
        /// <summary>
        /// Timeout bookkeeping. BldTimeout sets the limit in 100 ms ticks and clears the flag and
        /// the count. tmrBldCmdTimeOut_Tick counts the ticks and raises the flag, and every state
        /// that waits for a reply checks that flag.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;        
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        /// <summary>
        /// Write-step counters: the index of the row being sent, the number of rows, the
        /// consecutive failures on the current row, and the failure total, which is added to on
        /// each successful row and logged at the end.
        /// </summary>
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// The progress bar value reached before writing starts, truncated to a whole number; the
        /// write step scales the remaining range up to 100 from it.
        /// </summary>
        private ushort uiProgressVal = 0;
        private eBldMsgStatus eReplyStatus;
        /// <summary>
        /// The start of the erase wait and the time of the last progress dot, both set when the
        /// erase command is acknowledged.
        /// </summary>
        DateTime dtStart, dtInterval;
        UInt16 uiTickCounter = 0;
        #endregion

        #region TIMER INITIALIZATIONS...
        /// <summary>
        /// tmrUpload steps the state machine; tmrBldCmdTimeOut counts command timeouts.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        #endregion

        #region GUI VARIABLES...
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion

        #region STATIC VARIABLES...
        /// <summary>
        /// Static, so all instances of this class share one upload state; StartFWUpload and
        /// BreakUpload both reset it to eStateJumpToBld.
        /// </summary>
        private static eStateUpload eState;
        #endregion

        #region CONSTRUCTOR...
        /// <summary>
        /// Creates both timers with their handlers wired but idle: Start followed by IsEnabled =
        /// false leaves them stopped at intervals of 1 ms and 100 ms until StartFWUpload enables
        /// them.
        /// </summary>
        public Bootloader_TCP4000_H090()
        {
            tmrUpload = new System.Windows.Threading.DispatcherTimer();
            tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = TimeSpan.FromMilliseconds(1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = TimeSpan.FromMilliseconds(100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }
        #endregion

        #region FILE HANDLING AND FW LOADING (OPEN, CLOSE)...
        /// <summary>
        /// Reads the file twice, first as rows and then as a flat image; the second read runs only
        /// if the first succeeds, and both must succeed. On success it asks binFile.GetBytes for 16
        /// bytes at the app info address. It takes bytes 1 and 3 as the major and minor revision
        /// and builds the date line from bytes 9, 8, 6 and 7 in hex. Format X drops leading zeros,
        /// so 0x03 prints as 3. On failure sAppInfo carries the message and false is returned.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binFile = new BinaryFile();

            if (binFile.ReadBinaryFileAsText(filename, out baHexFileAsString) && binFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                byte[] AppInfo = binFile.GetBytes(baHexFileAsBinary, 0x3F5FEEu, 16, hexformat_32bit); //App Information Area
                bFWrevMajor = AppInfo[1];
                bFWrevMinor = AppInfo[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() +
                             Environment.NewLine + "    Firmware Date      : " + AppInfo[9].ToString("X") + "." +
                                                                                AppInfo[8].ToString("X") + "." +
                                                                                AppInfo[6].ToString("X") +
                                                                                AppInfo[7].ToString("X") +
                                                            Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        #endregion

        #region UPLOAD HANDLING...
        /// <summary>
        /// Resets the shared state and the counters and enables both timers, so the first step runs
        /// on the next upload tick. OpenHexFile must have succeeded first, because the packet count
        /// is the row count of baHexFileAsString. Always returns true.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0; 
            return true;
        }

        /// <summary>
        /// Stops both timers and resets the shared state, so no further step runs and the next
        /// StartFWUpload begins again from the bootloader jump. Always returns true.
        /// </summary>
        public bool BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!",1);
            return true;
        }

        #endregion


        #region UPLOAD FIRMWARE (STATE MACHINE)...
        /// <summary>
        /// Stops its own timer while one step runs and restarts it afterwards, so steps run one at
        /// a time, one per tick. A false result logs the failure and leaves the timer stopped.
        /// Reaching eStateUploadFinished also leaves it stopped, so the upload ends without a
        /// further tick.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...",0);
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
        /// Runs one upload step per call. Most states follow the same pattern, driven by
        /// eReplyStatus. With no reply pending, the state sends its command; while waiting, it only
        /// checks the timeout flag. Once a reply is in, it compares uiBldStatus and either moves on
        /// with eReplyStatus reset to eNoReply or returns false. A false return ends the upload
        /// through tmrUpload_Tick.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                //# INITIAL BOOT: BOOT INFO IS AVAILABLE. APP INFO IS NOT. JUMP TO BOOT.
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Progress restarts here, and the abort button stays disabled until
                        // writing begins.
                        pbarLog.Value = 0;                        
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(false, 0);
                        // The reply to the jump command is parsed for a packet index, not for the
                        // version nibbles.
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
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Three status words count as success here: ready alone (0x0001), ready
                        // with the app word (0x8000 + 0x0001 = 0x8001) and ready with no
                        // application (0x0004 + 0x0001 = 0x0005). Any other word fails the upload.
                        if (uiBldStatus == (BLD_STATUS_APP_WORD + BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP + BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces,1);
                    
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            
                            // Blocks the dispatcher thread for 3 s before the next tick sends the
                            // info request; meanwhile no timer fires and the window does not
                            // redraw.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    break;
                // # CHECK BOOT STATUS AND INFO...
                case eStateUpload.eStateGetBldInfo:
                    // Set on every tick of this state, so the info reply is parsed for the version
                    // nibbles in byte 11.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...",0);
                        // Success is logged once the request is sent, and again when the ready
                        // reply arrives.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                        else
                        {
                           
                            UpdateStatusLog(Messages.sStatusSucces,1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {                            
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                        
                            UpdateStatusLog(Messages.sStatusSucces,1);
                    
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            
                            // Each progress step before writing adds 0.5, here and in the erase
                            // wait.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    break;
                // # SEND CLEAR FLASH COMMAND...
                case eStateUpload.eStateClearFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed send ends the upload without a failure line from this state;
                        // tmrUpload_Tick still logs the overall failure.
                        if (!ClearFlash())
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces,1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...",0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Starts the erase wait clock: dtStart bounds the 12 s wait and
                            // dtInterval paces the progress dots.
                            uiTickCounter = 0x0000;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    break;
                // # WAIT FOR FLASH CLEARING...
                case eStateUpload.eStateClearingFlash:
                    // Throughout the erase wait, a dot and 0.5 on the bar are added about once per
                    // second; during the first 12 s nothing else happens.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".",0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }

                    uiTickCounter++;

                    // After 12 s the state polls the bootloader with a status request and waits
                    // for a ready word, handling the send, the timeout and the reply as the other
                    // states do.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail,1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(false, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces,1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                btnBreakUpload.IsEnabled = true;
                                // The cast truncates, so 6.5 becomes 6, and the write step uses
                                // that as its starting point.
                                uiProgressVal = (ushort)pbarLog.Value;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail,1);
                                return false;
                            }
                        }
                    }
                    break;
                // # WRITE DATA TO FLASH MEMORY...
                case eStateUpload.eStateWriteFlash:
                    byte[] baPacket = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                            UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                            // Sends the row at uiPacketIdx together with that index; the index
                            // advances only when a reply arrives.
                            if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                            {
                                UpdateStatusLog(Messages.sStatusFail,1);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiRepeatPacketCnt++;
                                // Three failures in a row on one packet end the upload; the
                                // counter resets only when a READY reply arrives.
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return false;
                                }
                            }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A timeout counts as a failed try toward the same limit as send and CRC
                        // failures. The flag is cleared and the same row is resent on the next
                        // tick, until the third consecutive failure ends the upload.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }

                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail,1);
                        }                                                
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances first and is stepped back on a CRC failure. A CRC
                        // failure therefore resends the same row, while a ready reply moves on to
                        // the next.
                        uiPacketIdx++;

                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // The failures spent on this row are added to the total before the
                            // counter resets; a row that needed two retries adds 2.
                            uiRepeatedPacketSum = (UInt16)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces,1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail,1);                            
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Any other status word, such as a write-failure bit, ends the upload
                            // at once.
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }

                        // Maps the row index onto the rest of the bar. With uiProgressVal 6 and
                        // 101 rows, index 50 gives 6 + 50 × 94 / 100 = 53, and index 100 gives
                        // 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1.0);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // When bUploadEnabled is false, this step switches to eStateBreakUpload, whose
                    // next call logs the interruption and returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;                        
                        return true;
                    }

                    // Writing ends once the index reaches the last row index. With 101 rows,
                    // packets 0 to 99 are sent and the state then moves to the jump to the
                    // application.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                // # SEND JUMP TO APP COMMAND...
                case eStateUpload.eStateJumpToApp:
                    // Waits 100 ms on every tick of this state, including while a reply is
                    // pending, blocking the dispatcher each time.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...",0);
                        if (!JumpToApp())
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {                            
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateUploadFinished;
                            UpdateStatusLog("Uploading has been done succesfully!",1);
                            btnBreakUpload.IsEnabled = true;
                            
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail,1);
                            return false;
                        }
                    }
                    break;
                // Reached only if UploadFW is called again after finishing, since tmrUpload_Tick
                // stops on the finished state; it rearms the first state.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                //# UPLOAD HAS BEEN ABORTED...
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!",1);
                    return false;
                    
            }
            return true;
        }        
        #endregion


        #region RECEIVING-TRANSMITTING AND PROCESSING MESSAGES...
        /// <summary>
        /// Moves a waiting command to eReplyRxed only when bMsgRxedSuccesfully is true. In every
        /// other case it sets eWaitForReply, even when starting from eNoReply or eTxError. Returns
        /// the new state as its enum number.
        /// </summary>
        public byte WaitForReply()
        {           
            if (eReplyStatus == eBldMsgStatus.eWaitForReply && bMsgRxedSuccesfully == true)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            return (byte)(eReplyStatus);
        }

        /// <summary>
        /// Sends a command only when none is pending, setting eReplyStatus to eWaitForReply before
        /// the transmit call. A successful send starts a 1000 ms timeout, which BldTimeout turns
        /// into 10 ticks of 100 ms. A failed send leaves eTxError and returns false. If a command
        /// is already pending, nothing is sent, WaitForReply updates the state, and the result is
        /// false.
        /// </summary>
        public bool BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP4000_H090.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(true, 1000);
                    return true;
                }
                else eReplyStatus = eBldMsgStatus.eTxError;

                return false;
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
            }

            return false;
        }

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
        /// Parses a frame only while a command is pending; otherwise it ignores the frame and
        /// returns false. The frame needs at least 12 bytes. Bytes 8 and 9 form the status word
        /// high byte first, so 0x80, 0x01 give 0x8001.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {                
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);                
                
                if (bStatusOnlyReply == false)
                {
                    // Bytes 10 and 11 give a packet index with its top bit masked off, so 0x80,
                    // 0x05 read as 5. The reply is marked received whether or not this index
                    // equals uiLastPacketIdx.
                    if (uiLastPacketIdx == (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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
                    // Byte 11 packs the bootloader version into two nibbles, so 0x12 gives major 1
                    // and minor 2.
                    bBldMajorVer = (byte)((baRxData[11]>>4) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[11] & 0x0F);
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
        /// Parses the status word and the index the same way as ReceivedBldReply but has no version
        /// branch, so bStatusOnlyReply has no effect here.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if(eReplyStatus==eBldMsgStatus.eWaitForReply)
            {                
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                if (uiLastPacketIdx == (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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
        }

        /// <summary>
        /// Sends the row with command code 0 and its packet index as uiPacketNumber, whereas the
        /// other commands send index 0 and an empty array.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_READ_BOOT_STATUS, uiPacketNumber, baPacketData);
        }
        #endregion


        #region CRC ALGORITHMS...
        /// <summary>
        /// Bitwise CRC over the first datalength bytes, most significant bit first, with polynomial
        /// 0x07, start value 0 and no final XOR. Masking with 0xFF keeps the int in byte range
        /// after each shift. Empty input returns 0 and the single byte 0x01 returns 0x07.
        /// datalength must not exceed data.Length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0x00;

            for (int j = 0; j < datalength; j++)
            {
                crc ^= data[j] & 0xFF;

                for (int i = 0; i < 8; i++)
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
                    crc &= 0xFF;
                }
            }
            return crc;
        }
        /// <summary>
        /// The same bit loop on 16 bits, with polynomial 0x1021 and start value 0xFFFF. Each byte
        /// enters the high half, and the compound shift on UInt16 drops the bit carried out. Empty
        /// input returns 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;

            for (int j = 0; j < datalength; j++)
            {
                crc = (UInt16)(crc ^ ((data[j] & 0xFF) << 8));

                for (int i = 0; i < 8; i++)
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
        #endregion

        #region UTILITIES FOR UPLOAD (DoEvents FOR SLEEP BEHAVIOUR)...
        /// <summary>
        /// Appends the text to tbLog and scrolls to the end. new_line 1 ends the line, while any
        /// other value leaves it open, so a step message and its result appear on one line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;

            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Invokes an empty delegate at ApplicationIdle priority, so the call returns only after
        /// the dispatcher has worked through its higher-priority queue, such as input and
        /// rendering.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
        #endregion
        
        #region TIMEOUT MECHANISM RELATED METHODS...
        /// <summary>
        /// With enable set, it converts the timeout from milliseconds to ticks using the
        /// milliseconds part of the timer interval (1000 / 100 = 10), clears the flag and the
        /// count, and starts the timer. Otherwise it stops the timer and clears the flag, leaving
        /// the count as it is.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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
        #endregion

        #region TIMER EVENTS...
        /// <summary>
        /// Raises the timeout flag and stops the timer once the count passes the limit, so a limit
        /// of 10 fires on the 11th tick, about 1.1 s after the send.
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
        #region ENUMERATIONS...
        /// <summary>
        /// Upload steps in the order UploadFW normally passes through them; eStateBreakUpload is
        /// entered only from the write step.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash,
            eStateWriteFlash, eStateJumpToApp, eStateBreakUpload, eStateUploadFinished
        }
        #endregion
    }
}
