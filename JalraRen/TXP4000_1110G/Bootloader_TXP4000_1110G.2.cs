/*
 * Uploads firmware from a hex file to a device bootloader over the serial link. OpenHexFile loads
 * the file as per-line packets plus a binary image and reads the firmware revision from that
 * image. StartFWUpload arms two DispatcherTimers, and each upload tick then runs one step of the
 * UploadFW state machine: jump to bootloader, read info, clear flash, wait, write every packet,
 * jump to application. Commands go out through BldCommand, which marks the exchange as waiting and
 * starts a one-second timeout. ReceivedBldReply and ReceivedBldPacket store the status word and
 * mark the reply received. The fields eReplyStatus, uiBldStatus and bBldCmdTimeOuted carry every
 * handshake between the send, receive and timer paths.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Threading;

using System.Text;



namespace JalraRen.TXP4000_1110G
{
    public class Bootloader_TXP4000_1110G
    {
        #region Bootloader Variables
        public byte[] baHexFileAsBinary; // Hexadecimal values from text
        /// <summary>
        /// Each element holds one line's bytes and is sent unchanged as one WRITE_PAGE packet whose
        /// packet number is the line index.
        /// </summary>
        public byte[][] baHexFileAsString; // Texts from line
        #endregion

        #region Bootloader commands

        public const ushort BLD_JUMP_TO_BLD = 0x0080;    // Jumping to the bootloader
        public const ushort BLD_BOOT_CONTROL = 0x0004;    // Bootloader control command
        public const ushort BLD_WRITE_PAGE = 0x0002;     // Write page into application memory
        public const ushort BLD_CLEAR_FLASH = 0x0001;    // Start to clear program area
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;    // Cmd for read bootloader status - reply

        #endregion

        #region Bootloader status

        public const ushort BLD_STATUS_READY = 0x0001;    // Bootloader is ready waiting for messages
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;    // Application CRC calculation was failed
        public const ushort BLD_STATUS_NO_APP = 0x0004;    // Application not available 
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;    // Application erasing process failed
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;    // Page write process failed
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;    // Bootloader is ready waiting;no addressWaiting for only packets
        public const ushort BLD_STATUS_APP_WORD = 0x8000;    // Valid firmware exists
       

        #endregion

        #region Bootloader constatns

        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;
        #endregion



        #region Bootloader message status

        /// <summary>
        /// Tracks one command exchange. It goes eNoReply → eWaitForReply when BldCommand sends,
        /// then → eReplyRxed when a reply is parsed, and the state machine sets it back to eNoReply
        /// once the reply is handled. eTxError is set when transmitting fails.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply,
            eWaitForReply,
            eReplyRxed,
            eTxError,
            
        }
        #endregion

        #region Bootloader tasks

        /// <summary>
        /// The states run in declaration order from eStateJumpToBld to eStateUploadFinished.
        /// eStateBreakUpload is entered only from the write stage, when bUploadEnabled has been
        /// cleared.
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
        #endregion


        #region Bootloader variables
        
        const bool TMR_BLD_TIMEOUT_EN = true;
        const bool TMR_BLD_TIMEOUT_DIS = false;

        // For speed of clearing
        private DateTime dtStart;
        /// <summary>
        /// In the clearing stage, dtInterval paces a progress dot once per second, and dtStart
        /// times the 12-second wait before the status is polled.
        /// </summary>
        private DateTime dtInterval;
        private ushort uiTickCounter;

        // For device communication
        private byte _bDevAddr = 0;
        private bool bMsgRxedSuccesfully = false;
        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;
        /// <summary>
        /// The status word from reply bytes 8 (high) and 9 (low). Each stage compares it with
        /// values built from the BLD_STATUS flags, e.g. 0x0001 is ready.
        /// </summary>
        private ushort uiBldStatus = 0;
        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;
        private ushort uiLastPacketIdx = 0;
      
        // For application info
        private bool bStatusOnlyReply = true;
        /// <summary>
        /// BreakUpload clears this flag. The write stage checks it after every step and switches to
        /// eStateBreakUpload when it is false.
        /// </summary>
        private bool _bUploadEnabled = false;
        //For setting the time out
        private bool bBldCmdTimeOuted = false;
        /// <summary>
        /// uiBldCmdTimeOutTickCnt counts timeout-timer ticks, and uiBldCmdTimeOut is the tick limit
        /// that BldTimeout derives from milliseconds.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;
        
        // For task management
        private ushort uiPacketIdx = 0;
        /// <summary>
        /// The number of lines in the hex file, set by StartFWUpload; it is the denominator for
        /// progress and sets the point at which writing ends.
        /// </summary>
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// Failures of the packet currently being sent; it resets only after that packet is
        /// acknowledged as ready. On the third failure the upload aborts.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        /// <summary>
        /// The sum of all per-packet retry counts, logged once writing ends.
        /// </summary>
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value, truncated to a whole number, at the moment writing starts; the write
        /// stage scales packet progress into the range from this value to 100.
        /// </summary>
        private ushort uiProgressVal = 0;
        

        public ulong hex_start_address=0;
        /// <summary>
        /// Set by BinaryFile.ReadBinaryFile in OpenHexFile and passed back to GetBytes so the image
        /// is read in the same address format.
        /// </summary>
        public bool hexformat_32bit=false;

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

        public ushort bPageSize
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

        /// <summary>
        /// tmrUpload runs one state-machine step per tick. tmrBldCmdTimeOut counts 100 ms ticks to
        /// raise bBldCmdTimeOuted.
        /// </summary>
        public DispatcherTimer tmrUpload; 
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// The constructor does not assign tbLog, pbarLog or btnBreakUpload; the owner must set
        /// them before an upload, because UploadFW and UpdateStatusLog use them directly.
        /// </summary>
        public TextBox tbLog;
        public System.Windows.Controls.ProgressBar pbarLog;
        public Button btnBreakUpload;
        
        /// <summary>
        /// Because this field is static, every instance of the class shares one upload state.
        /// </summary>
        private static eStateUpload eState = eStateUpload.eStateJumpToBld;
        #endregion
        #region Bootloader Functions
                
        /// <summary>
        /// Both timers are wired and given intervals, then left disabled (Start followed by
        /// IsEnabled = false), so nothing runs until StartFWUpload enables them.
        /// </summary>
        public Bootloader_TXP4000_1110G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            this.tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            this.tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1); // 1msec
            this.tmrUpload.Start();
            this.tmrUpload.IsEnabled = false;

            this.tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            this.tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); // 100msec
            this.tmrBldCmdTimeOut.Start();
            this.tmrBldCmdTimeOut.IsEnabled = false;
            this.bUploadEnabled = true;

        }


        /// <summary>
        /// Reads the file twice: once as text lines for the packets, and once as a binary image
        /// from which 16 bytes at a fixed address supply the revision and date. It returns false
        /// only when the text read fails.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] ba6bytes;
            BinaryFile BFile = new BinaryFile();

            // Read binary values from hex file into array
            if (BFile.ReadBinaryFileAsText(filename, out this.baHexFileAsString))
            {

                BFile.ReadBinaryFile(filename, out this.baHexFileAsBinary, out this.hexformat_32bit); 
                // Bytes 5, 7 and 9 of this block are used as the major, minor and build numbers,
                // and bytes 14 to 17 are used for the date.
                ba6bytes = BFile.GetBytes(this.baHexFileAsBinary, 4153324, 16,this.hexformat_32bit);
                
                this.bFWrevMajor = ba6bytes[5];
                this.bFWrevMinor = ba6bytes[7];
                this.bFWrevBuild = ba6bytes[9];

                // The date bytes are printed in hex in the order 17, 16, then 14 and 15 joined
                // with no separator. The "X" format drops leading zeros, so 0x05 prints as "5".
                sAppInfo = "    Firmware Revision : " + this.bFWrevMajor + "." + this.bFWrevMinor + "." + this.bFWrevBuild + Environment.NewLine
                    + "    Firmware Date      : " + ba6bytes[17].ToString("X") + "." + ba6bytes[16].ToString("X") + "." + ba6bytes[14].ToString("X") + ba6bytes[15].ToString("X") + Environment.NewLine + Environment.NewLine;
                
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }

        }

        /// <summary>
        /// Requires a prior successful OpenHexFile, since baHexFileAsString is read here. It resets
        /// the state machine, reply status and packet counters, then enables both timers, and it
        /// always returns true.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            this.bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            this.bUploadEnabled = true;
            
            this.tmrUpload.IsEnabled = true;
            this.tmrBldCmdTimeOut.IsEnabled = true;

            this.eReplyStatus = eBldMsgStatus.eNoReply;
            
            // The cast to ushort wraps a file of more than 65535 lines.
            this.uiTotalPacketCount = (ushort)this.baHexFileAsString.Length;

            this.uiRepeatedPacketSum = 0;
            this.uiRepeatPacketCnt = 0;
            this.uiPacketIdx = 0;


            return true;
        }

        /// <summary>
        /// Disables both timers at once, so no further state-machine step runs, and resets the
        /// state so the next start begins with the jump to the bootloader.
        /// </summary>
        public bool BreakUpload()
        {
            this.bUploadEnabled = false;
            this.tmrUpload.IsEnabled = false;
            this.tmrBldCmdTimeOut.IsEnabled = false;

            eState = eStateUpload.eStateJumpToBld;
            
            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return true;

        }

        #endregion

        #region Bootloader task


        /// <summary>
        /// The timer is stopped while UploadFW runs, so the next 1 ms interval counts from the end
        /// of this step. It is restarted only when the step succeeded and the upload has not
        /// finished.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            this.tmrUpload.Stop();

            if (!this.UploadFW())
            {
                this.tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                this.tmrUpload.Stop();

            }
            else
            {
                if (eState == eStateUpload.eStateUploadFinished)
                {
                    this.tmrUpload.Stop();
                }
                else
                {
                    this.tmrUpload.Start();
                }
            }
        }
        /// <summary>
        /// Runs one step per call. In each stage, eNoReply sends the stage's command, eWaitForReply
        /// checks for a timeout, and eReplyRxed checks uiBldStatus and advances. Returning false
        /// aborts the upload; tmrUpload_Tick then logs the failure and stops.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:

                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.pbarLog.Value = 0;
                        this.btnBreakUpload.IsEnabled = false;
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any timeout left over from an earlier run before the first
                        // command is sent.
                        this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // With this flag false, ReceivedBldReply does not overwrite the bootloader
                        // version fields from the reply.
                        this.bStatusOnlyReply = false;

                        UpdateStatusLog("Jumping to bootloader...", 0);

                        if (!this.JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted == true)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);                            
                            UpdateStatusLog(Messages.sStatusFail, 1);                           
                            
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Built from the status flags: 0x8001 is ready plus valid firmware, 0x05
                        // is ready plus no application, and 0x01 is ready alone. Any of these
                        // means the bootloader is running.
                        if ((this.uiBldStatus == 0x8001) || (this.uiBldStatus == 0x05)||(this.uiBldStatus == 0x01))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            // The Thread.Sleep that follows runs on the dispatcher thread, so the
                            // window and both timers are frozen for those 3 s.
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Needed to waiting the response from the bootloader because it seem old in some cases
                            System.Threading.Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }

                    break;

                case eStateUpload.eStateGetBldInfo:

                    // From here on, ReceivedBldReply treats reply bytes 10 and 11 as the
                    // bootloader major and minor version. The flag stays true for the rest of the
                    // upload.
                    this.bStatusOnlyReply = true;
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!this.GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted == true)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (this.uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + this.bBldMajorVer + "." + this.bBldMinorVer, 1);
                            UpdateStatusLog("   Packet Size : " + this.bPacketSize + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Each half step on the bar marks a stage. The clearing stage adds
                            // another half step per second.
                            this.pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);

                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearFlash:

                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed ClearFlash returns false without logging here; tmrUpload_Tick
                        // logs the overall failure.
                        if (this.ClearFlash())
                        {

                        }
                        else
                        {
                            return false;
                        }

                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted == true)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (this.uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Resetting both timestamps starts the 12-second clearing wait and the
                            // one-second dot pacing from this moment.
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

                case eStateUpload.eStateClearingFlash:
                    // Adds one dot and half a progress step for each second the flash erase runs.
                    if ((DateTime.Now - this.dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {

                        UpdateStatusLog(".", 0);
                        this.pbarLog.Value += 0.5;
                        this.dtInterval = DateTime.Now;
                    }

                    this.uiTickCounter++;
                    // No status is requested during the first 12 seconds. After that, a ready
                    // status (0x0001) is taken to mean the erase has finished.
                    if ((DateTime.Now - this.dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!this.GetBldStatusAndInfo())
                            {

                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (this.bBldCmdTimeOuted == true)
                            {
                                this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            else
                            {

                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (this.uiBldStatus == 0x0001)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                this.btnBreakUpload.IsEnabled = true;
                                // The cast drops the fraction, so a bar at 6.5 gives a base of 6
                                // for the write stage.
                                this.uiProgressVal = (ushort)this.pbarLog.Value;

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

                    byte[] ba = new byte[this.bPacketSize];


                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + this.uiPacketIdx + "...", 0);
                        // The packet number sent is the line index, and the data is that line's
                        // bytes.
                        if (!this.WriteDataToFlash(this.uiPacketIdx, this.baHexFileAsString[this.uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Leaving eReplyStatus at eNoReply makes the next tick resend the same
                            // packet. The upload aborts on the third failure, when the count
                            // reaches 3.
                            this.uiRepeatPacketCnt++;
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A timed-out packet is also resent from eNoReply. It counts toward the
                        // same limit of three failures, which is shared with send and CRC
                        // failures.
                        if (this.bBldCmdTimeOuted == true)
                        {
                            this.uiRepeatPacketCnt++;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            else
                            {
                                this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                            }
                        }
                        else
                        {

                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances first. A CRC fail undoes the step so the same
                        // packet is resent; any other status except ready ends the upload.
                        this.uiPacketIdx++;
                        if (this.uiBldStatus == 0x0001)
                        {
                            // Adds this packet's retries to the total before the counter is
                            // cleared for the next packet.
                            this.uiRepeatedPacketSum += this.uiRepeatPacketCnt;
                            this.uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);


                        }
                        else if (this.uiBldStatus == 0x0002)  // CRC fail
                        {
                            this.uiPacketIdx--;
                            this.uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }

                        }
                        else
                        {

                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // For example, with a base of 6 and 101 lines, after packet index 50 is
                        // acknowledged the bar shows 6 + 50 × 94 / 100 = 53.
                        this.pbarLog.Value = this.uiProgressVal + (Double)this.uiPacketIdx * (100 - this.uiProgressVal) / (this.uiTotalPacketCount - 1d);
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    if (!this.bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Writing ends when the index reaches the last line index, so packets 0 to
                    // total − 2 are sent. For example, with 100 lines the state switches after
                    // packet 98 is acknowledged and the index becomes 99.
                    if (this.uiPacketIdx == (this.uiTotalPacketCount-1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + this.uiRepeatedPacketSum, 1);
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;

                    }


                    break;


                case eStateUpload.eStateJumpToApp:

                    // This blocks the dispatcher thread for 100 ms on every tick spent in this
                    // stage.
                    Thread.Sleep(100);
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (!this.JumpToApp())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted == true)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (this.uiBldStatus == 0x0001)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateUploadFinished;
                            UpdateStatusLog("Uploading has been done succesfully!", 1);
                            this.btnBreakUpload.IsEnabled = true;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }

                    break;


                case eStateUpload.eStateUploadFinished:
                    // The next upload starts from the first stage. tmrUpload_Tick has already
                    // stopped the timer on reaching the finished state.
                    eState = eStateUpload.eStateJumpToBld; // Reinitialize task after uploading
                    break;

                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);

                    return false;

                default:
                    break;

            }
            return true;
        }

        /// <summary>
        /// Promotes a pending exchange to eReplyRxed only when bMsgRxedSuccesfully is true.
        /// Otherwise it sets eWaitForReply, and any status that was not waiting becomes waiting. It
        /// returns the enum value as a byte.
        /// </summary>
        public byte WaitForReply()
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply && this.bMsgRxedSuccesfully == true)
            {
                this.eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            return (byte)eReplyStatus;

        }

        #endregion

        #region Bootloader commands

        /// <summary>
        /// Sends a command only when no reply is pending. On success it arms a 1000 ms timeout,
        /// which is 10 timer ticks. While a reply is pending it only refreshes the status through
        /// WaitForReply and returns false.
        /// </summary>
        public bool BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (this.eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                this.eReplyStatus = eBldMsgStatus.eWaitForReply;
                // On a failed send, eTxError replaces the waiting status, so no reply is accepted
                // for this command.
                if (SerialCom_TXP4000_1110G.TxMsg_WriteBootloader(this.bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true)) 
                {
                    this.BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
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
                this.eReplyStatus = (eBldMsgStatus)this.WaitForReply();
                return false;
            }
        }

        public bool JumpToApp()
        {
            return this.BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public bool JumpToBld()
        {
            return this.BldCommand(Bootloader_TXP4000_1110G.BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// Sends BOOT_CONTROL with no data. The reply carries the status word, and, when
        /// bStatusOnlyReply is true, the bootloader version in bytes 10 and 11.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return this.BldCommand(Bootloader_TXP4000_1110G.BLD_BOOT_CONTROL, 0, new byte[0]);
        }

        /// <summary>
        /// Accepts a reply only while a command is waiting, so late or unexpected replies are
        /// dropped with a false return. The buffer needs at least 12 bytes, because indices 8 to 11
        /// are read.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // The status is big-endian. For example, byte 8 = 0x80 and byte 9 = 0x01 give
                // 0x8001.
                this.uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]); 
                 
                if (!this.bStatusOnlyReply)
                {
                    if (this.uiLastPacketIdx == (ushort)((baRxData[10] << 8) + baRxData[11]))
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
                    this.bBldMajorVer = baRxData[10];
                    this.bBldMinorVer = baRxData[11];
                    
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
        /// Same acceptance rule as ReceivedBldReply: it acts only while waiting and needs at least
        /// 12 bytes. It ignores bStatusOnlyReply, so it never sets the version fields.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                this.uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                // The top bit of byte 10 is masked off, so the packet number is read as 15 bits.
                if (this.uiLastPacketIdx == (ushort)(((baRxData[10] & 0x7f) << 8) + baRxData[11]))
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

        public bool ClearFlash()
        {
            return this.BldCommand(Bootloader_TXP4000_1110G.BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return this.BldCommand(Bootloader_TXP4000_1110G.BLD_WRITE_PAGE, uiPacketNumber,baPacketData);
        }

        #endregion

        #region CRC calculation

        /// <summary>
        /// Computes a bitwise, MSB-first CRC-8 with polynomial 0x07 and initial value 0 over the
        /// first datalength bytes; datalength must not exceed data.Length. For example, the single
        /// byte 0x01 shifts up to 0x80 after 7 rounds, and the 8th round gives 0x100 ^ 0x07, which
        /// is masked to 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int uCrc = 0;

            for (int i = 0; i < datalength; i++)
            {
                uCrc ^= (data[i] & 0xFF);

                for (int b = 0; b < 8; b++)
                {
                    if ((uCrc & 0x80) != 0)
                    {
                        uCrc <<= 1;
                        uCrc ^= 7;
                    }
                    else
                    {
                        uCrc <<= 1;
                    }

                }
                // The int accumulator grows past 8 bits on each shift, so it is masked back after
                // every byte.
                uCrc = (uCrc & 0xFF); // clear high byte
            }
            return uCrc;
        }

        /// <summary>
        /// Computes an MSB-first CRC-16 with polynomial 0x1021, initial value 0xFFFF and no final
        /// XOR (the CCITT-FALSE variant) over the first datalength bytes. Shifting the UInt16 drops
        /// bit 15 on its own, so no mask is needed.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 wCrc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                wCrc ^= (UInt16)((data[i] & 0x00FF) << 8);

                for (int j = 0; j < 8; j++)
                {
                    if ((wCrc & 0x8000) != 0)
                    {
                        wCrc <<= 1;
                        wCrc ^= 0x1021;
                    }
                    else
                    {
                        wCrc <<= 1;
                    }
                }
            }
            return wCrc;
        }




        #endregion

        #region Log status text
        // Update status log
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only the value 1 ends the line. Any other value leaves the text open, so a following
            // status such as "Success" is appended on the same line.
            if (new_line == 1) text += Environment.NewLine;
            this.tbLog.AppendText(text);
            this.tbLog.ScrollToEnd();
        }
        // Refresh window
        public static void DoEvents()
        {
            // Synchronously invokes an empty delegate at ApplicationIdle priority, so queued work
            // of higher priority, such as rendering, runs before the call returns.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
        #endregion

        #region Timer stuffs
        // Bootloader command timout controller
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling converts milliseconds into ticks of the timeout timer and clears the flag
            // and counter; disabling stops the timer and clears the flag.
            if (enable)
            {
                // Interval.Milliseconds is only the millisecond part of the interval, so this
                // relies on the 100 ms interval. For example, 1000 / 100 gives a limit of 10
                // ticks.
                this.uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(this.tmrBldCmdTimeOut.Interval.Milliseconds));
                this.bBldCmdTimeOuted = false;
                this.uiBldCmdTimeOutTickCnt = 0;
                this.tmrBldCmdTimeOut.Start();
            }
            else if (!enable)
            {
                this.tmrBldCmdTimeOut.Stop();
                this.bBldCmdTimeOuted = false;
            }
        }

         /// <summary>
         /// The flag is raised on the first tick past the limit. With a limit of 10, that is the
         /// 11th tick, about 1.1 s after the command.
         /// </summary>
         private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            this.uiBldCmdTimeOutTickCnt++;
            if (this.uiBldCmdTimeOutTickCnt > this.uiBldCmdTimeOut)
            {
                this.tmrBldCmdTimeOut.Stop();
                this.uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }
        #endregion

    }

}
