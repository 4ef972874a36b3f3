/*
 * Drives a firmware upload to a device bootloader from a WPF window. OpenHexFile loads the hex
 * file as rows, one per packet, and as a binary image from which the firmware revision is read.
 * StartFWUpload then arms a 1 ms DispatcherTimer, and each tick runs one step of the UploadFW
 * state machine: jump to bootloader, read bootloader info, erase flash and wait, write each row,
 * then jump to the application. Each step sends a command through BldCommand and polls the shared
 * eReplyStatus, which ReceivedBldReply or ReceivedBldPacket set to eReplyRxed when given a
 * received frame, while a 100 ms timer raises a command-timeout flag. Progress and messages go to
 * tbLog, pbarLog and btnBreakUpload, which must be assigned before an upload starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace JalraRen.LORVOVEL
{
    public class Bootloader_LORVOVEL
    {
        /// <summary>
        /// Steps in the order UploadFW walks them; eStateBreakUpload is entered only when
        /// bUploadEnabled is found cleared during writing, and eStateUploadFinished is where the
        /// tick handler stops the timer.
        /// </summary>
        enum eStateUpload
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

        #region Variables & Constants
        #region communication
        /// <summary>
        /// Command codes passed as uiBldCmd to BldCommand; reading status and writing flash both
        /// send code 0, differing in packet number and payload.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// Status values are bit flags read from bytes 8 and 9 of a reply and can combine, e.g.
        /// 0x8001 is APP_WORD plus READY and 0x0005 is READY plus NO_APP, both accepted by the
        /// jump-to-bootloader step.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        /// <summary>
        /// eNoReply lets the next tick send, eWaitForReply means a command is outstanding,
        /// eReplyRxed means a reply was parsed into uiBldStatus, and eTxError means the send
        /// failed.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        public byte bDevAddr
        {
            set { _bDevAddr = value; }
            get { return _bDevAddr; }
        }
        private byte _bDevAddr = 0;
        /// <summary>
        /// Checked by WaitForReply; only when true does a repeated BldCommand call turn a pending
        /// wait into eReplyRxed.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Status word of the last reply, built big-endian from bytes 8 and 9 by the receive
        /// handlers and compared with the BLD_STATUS values by each state.
        /// </summary>
        private UInt16 uiBldStatus = 0;

        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// dtStart marks when the erase was acknowledged, for the 12 s wait; dtInterval marks the
        /// last printed dot, for the one-second dot cadence.
        /// </summary>
        private DateTime dtStart, dtInterval;
        private UInt16 uiTickCounter;
        #endregion communication

        /// <summary>
        /// Static, so every instance shares one upload state.
        /// </summary>
        private static eStateUpload eState;
        public DispatcherTimer tmrUpload = new DispatcherTimer();
        public DispatcherTimer tmrBldCmdTimeOut = new DispatcherTimer();
        public TextBox tbLog;
        public ProgressBar pbarLog;

        //Packet Size, Rows and Page Size in bytes
        byte _bPacketSize = 0;
        /// <summary>
        /// Logged once bootloader info is read, and sizes the buffer allocated in the write state.
        /// </summary>
        public byte bPacketSize
        {
            set { _bPacketSize = value; }
            get { return _bPacketSize; }
        }
        private ushort _bPageSize = 1024;
        public ushort bPageSize
        {
            set { _bPageSize = value; }
            get { return _bPageSize; }
        }
        //Bootloader Version
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;

        //Hex Related Variables
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// Filled by BinaryFile.ReadBinaryFileAsText; its length sets uiTotalPacketCount, and row N
        /// is sent as packet N.
        /// </summary>
        public byte[][] baHexFileAsString;

        //Variables To Update Page Boundaries
        private UInt16 uiLastPacketIdx = 0;

        /// <summary>
        /// False only while the jump-to-bootloader reply is expected, so ReceivedBldReply reads a
        /// packet number; once true it reads version nibbles from byte 11 instead. The info state
        /// sets it true and it stays true for clearing, writing and the application jump.
        /// </summary>
        bool bStatusOnlyReply = true;

        bool _bUploadEnabled = false;
        public bool bUploadEnabled
        {
            set { _bUploadEnabled = value; }
            get { return _bUploadEnabled; }
        }

        public Button btnBreakUpload;

        /// <summary>
        /// uiBldCmdTimeOut is the tick limit set by BldTimeout, uiBldCmdTimeOutTickCnt counts 100
        /// ms ticks, and bBldCmdTimeOuted is raised when the count passes the limit and polled by
        /// each state while waiting.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        ushort uiBldCmdTimeOutTickCnt = 0;
        ushort uiBldCmdTimeOut = 0;
        //Application Vertion
        byte _bFWrevMinor = 0;
        public byte bFWrevMinor
        {
            set { _bFWrevMinor = value; }
            get { return _bFWrevMinor; }
        }
        byte _bFWrevMajor = 0;
        public byte bFWrevMajor
        {
            set { _bFWrevMajor = value; }
            get { return _bFWrevMajor; }
        }
        /// <summary>
        /// uiPacketIdx is the row to send next; uiRepeatPacketCnt counts failures of the current
        /// packet (send error, timeout or CRC fail) and ends the upload on the third;
        /// uiRepeatedPacketSum totals retries for the final log; uiProgressVal is the bar value
        /// when writing began.
        /// </summary>
        UInt16 uiPacketIdx = 0;
        UInt16 uiTotalPacketCount = 0;

        UInt16 uiRepeatPacketCnt = 0;
        UInt16 uiRepeatedPacketSum = 0;
        UInt16 uiProgressVal = 0;
        public UInt64 hex_start_address = 0;   // Store hex file base address
        public bool hexformat_32bit = false;   // 16-Bit Hex Format = False, 32-Bit Hex Format = True
        #endregion Variables & Constants

        #region Bootloader Function
        /// <summary>
        /// Both timers are wired and left stopped, since setting IsEnabled to false after Start
        /// stops them; nothing runs until StartFWUpload enables them. The 1 ms upload interval
        /// makes the next step run almost at once after each one.
        /// </summary>
        public Bootloader_LORVOVEL()
        {
            //Initialize timer
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0,0,0,0,1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            //Timer for bootloader command time out control
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }

        //open hex file & read all in to baHexFile Structure
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] ba;  //App information as text
            BinaryFile bf = new BinaryFile();

            // Rows are read first; only if that succeeds is the binary image read and the version
            // block taken from it, otherwise the binary fields keep their old contents and
            // sAppInfo holds a failure message.
            if( bf.ReadBinaryFileAsText(filename, out baHexFileAsString) == true)
            {
                bf.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);

                // Get actual stored in hex file firmware version from the first package
                ba = bf.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
                // Sixteen bytes are read from a fixed address of the image, using the 16/32-bit
                // format flag just returned; byte 1 is the major and byte 3 the minor revision.
                bFWrevMajor = ba[1];
                bFWrevMinor = ba[3];
                // Date bytes 9, 8, 6 and 7 are printed in hex without padding, so 0x07 shows as 7,
                // and bytes 6 and 7 are joined with no separator.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                "    Firmware Date      : " + ba[9].ToString("X") + "." + ba[8].ToString("X") + "." + ba[6].ToString("X") + ba[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        //Start The state machine. ok
        public bool StartFWUpload(byte bAddress)
        {
            // Resets the machine to its first step and arms both timers; the timeout flag and
            // bStatusOnlyReply are reset by the first state itself.
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            // OpenHexFile must have succeeded first, since the packet count comes from
            // baHexFileAsString.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }
        //stop firmware upload ok
        public bool BreakUpload()
        {
            // Stops both timers directly so no further step runs, and rewinds the state so a later
            // StartFWUpload begins with the jump to bootloader; nothing is sent to the device.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
        //Upload timer tick
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps a step from overlapping the next tick while it sleeps or waits;
            // the timer restarts only when the step succeeds and the upload isn't finished, and a
            // false result stops it until StartFWUpload.
            tmrUpload.Stop();
            if (UploadFW() != true)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
            }
            else
            {
                tmrUpload.Start();
            }
        }
        //Upload FW state machine
        public bool UploadFW()
        {
            // Each state runs in three phases chosen by eReplyStatus: with nothing pending it
            // sends its command, while waiting it only checks the timeout flag, and once a reply
            // is in it checks uiBldStatus and moves on or fails. eTxError matches no phase, so
            // outside the write state the false from the failed send is what ends the upload.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any timeout left from a previous run; JumpToBld re-arms it for
                        // 1000 ms when the send succeeds.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS,0);
                        bStatusOnlyReply = false;
                        //Update log
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        //Jump to bootloader
                        if (JumpToBld() != true)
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
                        // Accepted replies are 0x8001 and 0x0005 here and plain 0x0001 below; any
                        // other status fails the upload.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD + 1)) || (uiBldStatus == 0x0005))//Ignore hex file error
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // The sleep runs on the dispatcher thread, so the window doesn't
                            // repaint for these three seconds before the info request.
                            Thread.Sleep(3000);
                        }
                        //Ignored FW hex file error
                        else if (uiBldStatus == 1)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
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
                    // Set on every pass through this state, so the info reply and all later
                    // replies are parsed for the version nibbles.
                    bStatusOnlyReply = true;
                    //Update log
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // Success here only means the request went out; the reply is judged on a
                        // later tick.
                        if (GetBldStatusAndInfo() != true)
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
                        // On ready, the version parsed by ReceivedBldReply is logged and the bar
                        // gains half a point, the first of the small steps that form the baseline
                        // for writing.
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
                        // A failed send ends the upload here without a log line.
                        if (ClearFlash() != true)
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
                        // The ready reply only acknowledges the erase command; the timestamps
                        // start the fixed wait in the next state before the bootloader is polled
                        // again.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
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
                    //One second interval to print dots
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        // Runs on every tick of the clearing phase, polling included, so about one
                        // dot and half a bar point per second, roughly five and a half points over
                        // the 12 s wait.
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // No status request goes out until 12 s after the erase was acknowledged; then
                    // the bootloader is polled once, and a timeout fails the upload rather than
                    // polling again.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (GetBldStatusAndInfo() != true)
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
                                btnBreakUpload.IsEnabled = true;
                                // The bar value becomes the baseline for packet progress,
                                // truncated to a whole number, e.g. 6.5 becomes 6.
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
                    //Packet buffer
                    byte[] baPacketData = new byte[bPacketSize];

                    // The row at uiPacketIdx is sent as packet uiPacketIdx. A failed send resets
                    // the reply status so the next tick sends the same row again; the third
                    // failure of a packet ends the upload.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        //Packet
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        //Get data for packet and write it
                        if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) != true)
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
                        // A timeout counts as a failure of the same packet; the status goes back
                        // to eNoReply so the row is resent, and the third failure returns before
                        // the timeout is cleared.
                        if (bBldCmdTimeOuted == true)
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
                        // The index is advanced before the status is checked, so a CRC fail reply
                        // (0x0002) must step it back to resend the same packet; any other
                        // non-ready status ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Retries of a packet are added to the running total once it is
                            // written, and the per-packet count is cleared so the next packet gets
                            // its own three tries.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            //Packet succesfully written
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == 0x0002)
                        {
                            //Repeat the packet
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
                        // Progress runs from the baseline to 100 over the rows, e.g. baseline 6,
                        // 201 rows and index 100 give 6 + 100 * 94 / 200 = 53, and index 200 gives
                        // exactly 100; after a CRC fail the index and bar stay put.
                        pbarLog.Value = uiProgressVal + ((double)uiPacketIdx * ((double)(100-uiProgressVal)) / (double)(uiTotalPacketCount-1));
                        // Back to eNoReply so the next tick sends the current row, whether new or
                        // repeated.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    //Break upload if desired by user
                    if (bUploadEnabled == false)
                    {
                        // bUploadEnabled is public and cleared by BreakUpload; when found false
                        // here, the next pass logs the interruption and returns false, which stops
                        // the tick.
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    //Check whether all packets are uploaded
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        // Writing ends when the index reaches the last row's index, so rows 0 to
                        // count-2 are sent and the last row never is; with a single row the
                        // machine goes straight to the application jump.
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;
                case eStateUpload.eStateJumpToApp:
                    // Pauses 100 ms on every tick of this state, including while waiting for the
                    // reply.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        //Update log
                        UpdateStatusLog("Jumping to application...", 0);
                        //Send message for jump to app
                        if (JumpToApp() != true)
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
                            // The tick handler sees eStateUploadFinished after this pass and stops
                            // the timer.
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
                    // Reached only if UploadFW is called again after finishing; it rewinds to the
                    // first step.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    // Returning false makes the tick handler also log the generic failure line and
                    // stop.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Shared by the state machine, BldCommand, WaitForReply and both receive handlers.
        /// </summary>
        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;

        public byte WaitForReply()
        {
            // Promotes a pending wait to eReplyRxed only when bMsgRxedSuccesfully is set; in every
            // other case, including eNoReply and eReplyRxed, it forces eWaitForReply, returned as
            // a byte for BldCommand to cast back.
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
        //Bootloader command
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Only one command may be outstanding: while one is pending, a call sends nothing,
            // re-checks the wait through WaitForReply and returns false. Otherwise the status is
            // set to waiting before transmitting so the receive handlers accept the reply, and a
            // successful send arms the 1000 ms timeout.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_LORVOVEL.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
                {
                    //Timeout control enabled, time out is 1000ms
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
        //Application starting
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]);
        }
        //Jump to Bootlader applies reset thus communication setting will lost we need to update it.
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        //Read Bootloader info
        public bool GetBldStatusAndInfo()
        {
            // Used for the info request and for polling after the erase; it sends code 0 with an
            // empty payload, whereas WriteDataToFlash sends code 0 with a row.
            return BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }
        //Fill related data with received reply
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Unless a command is waiting, it returns false and changes nothing. Bytes 8 and 9
            // form the status big-endian, e.g. 0x80 and 0x01 give 0x8001; the frame needs at least
            // 12 bytes, since byte 11 is read on both paths.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply == false)
                {
                    // Bytes 10 and 11 form a packet number with the top bit of byte 10 dropped,
                    // e.g. 0x81 and 0x02 give 0x0102; both outcomes of the comparison mark the
                    // reply received.
                    if (uiLastPacketIdx == ((UInt16)(((UInt16)(baRxData[10] & 0x7F) << 8) + baRxData[11])))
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
                    // Byte 11 holds the bootloader version as two nibbles, e.g. 0x23 gives 2.3.
                    bBldMajorVer = (byte)((baRxData[11] >> 4) & 0x0F);
                    bBldMinorVer = (byte)((baRxData[11]) & 0x0F);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }
        //Fill related data with received packet
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same status and packet-number parsing as ReceivedBldReply without the version
            // branch, so packet replies never touch bBldMajorVer or bBldMinorVer.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (uiLastPacketIdx == ((UInt16)(((UInt16)(baRxData[10] & 0x7F) << 8) + baRxData[11])))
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
        //Clear Flash
        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        //Get information for package and transmit it
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Each hex row goes out as the payload of command 0 with its row index as the packet
            // number.
            return BldCommand(0x00, uiPacketNumber, baPacketData);
            
        }
        //Checksum
        public int CRC8(byte[] data, int datalength)
        {
            // MSB-first CRC-8 with polynomial 0x07, initial value 0 and no final XOR over the
            // first datalength bytes; e.g. the single byte 0x01 gives 0x07. Bits shifted above bit
            // 7 don't matter, since only bit 7 is tested and the mask after each byte drops them.
            var key = 0x07;
            var crc = 0;
            for (var byte_offset = 0; byte_offset < datalength; byte_offset++)
            {
                crc ^= data[byte_offset] & 0xFF;
                for (var bits = 0; bits < 8; bits++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1; crc ^= key;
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
        public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16 with the CCITT-FALSE parameters (initial 0xFFFF, polynomial 0x1021, MSB
            // first, no final XOR), so "123456789" gives 0x29B1. Each byte is XORed into the high
            // byte, and the compound shift on a ushort truncates back to 16 bits, so no mask is
            // needed.
            ushort crc = 0xFFFF;
            for (var byte_offset = 0; byte_offset < datalength; byte_offset++)
            {
                crc = (ushort)(crc ^ ((data[byte_offset] & 0xFF) << 8));
                for (var bits = 0; bits < 8; bits++)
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
        //Update upload status
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Any new_line other than 1 leaves the text on the current line, which is how dots and
            // result words join a step's message.
            if( new_line == 1)
            text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }
        //Update update window
        public static void DoEvents()
        {
            // Blocks until the dispatcher has run everything queued above idle priority, such as
            // rendering and input, so the window updates during a long-running handler.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(delegate { }));
        }
        //Bootloader command time out
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // The limit is the timeout divided by the tick's millisecond component: 1000 / 100
                // gives 10, and since the tick raises the flag only once the count exceeds it,
                // that happens on the 11th tick, about 1.1 s after sending.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                // Disabling clears the flag but leaves the tick count, which the next enable
                // resets.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }
        //Bootloader command time out timer tick
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            // Once the count passes the limit, the timer stops itself and raises the flag that the
            // waiting state polls; the flag stays up until BldTimeout clears it.
            uiBldCmdTimeOutTickCnt++;
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
        #endregion Bootloader Functions
    }
}
