using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.LORBEBEX_01
{
    /// <summary> Object for controlling the device bootloader </summary>
    public class Bootloader_LORBEBEX_01_PowerModule1
    {
        #region /* Public */
        /// <summary> bDevAddr /// </summary> 
        public byte bDevAddr { get { return _bDevAddr; } set { _bDevAddr = value; } }
        /// <summary> bPacketSize byte count /// </summary> 
        public byte bPacketSize { get { return _bPacketSize; } set { _bPacketSize = value; } }
        /// <summary> bPageSize byte count /// </summary> 
        public ushort bPageSize { get { return _bPageSize; } set { _bPageSize = value; } }
        /// <summary> bUploadEnabled  /// </summary> 
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; } }
        /// <summary> bFWrevMinor /// </summary> 
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }
        /// <summary> bFWrevMajor /// </summary> 
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }
        /// <summary> bFWrevBuild /// </summary> 
        public byte bFWrevBuild { get { return _bFWrevBuild; } set { _bFWrevBuild = value; } }
        /// <summary> Holds the HEX file as one single line of byte array.</summary> 
        public byte[] baHexFileAsBinary;
        /// <summary> Holds the HEX file as a byte array separated in pages.</summary> 
        public byte[][] baHexFileAsString;
        /// <summary> Holds the HEX file address parameter </summary> 
        public ulong hex_start_address;
        /// <summary> 1 = 32bit Addressing (linear) | 0 = 16-bit Addressing (segmented) </summary> 
        public bool hexformat_32bit;
        /// <summary> Holds the bootloader message status </summary> 
        public enum eBldMsgStatus
        {
            /// <summary>
            /// The order gives the values 0 to 3. WaitForReply returns them cast to byte, and
            /// BldCommand casts them back.
            /// </summary>
            eNoReply,       ///< no reply
            eWaitForReply,  ///< wait for reply
            eReplyRxed,     ///< rx reply
            eTxError,       ///< tx error
        }
        #endregion

        #region /* Bootloader Definitions */
        /// <summary> Bootloader definitions</summary> 
        public const ushort BLD_JUMP_TO_BLD = 0x0080;
        public const ushort BLD_BOOT_CONTROL = 0x0004;
        public const ushort BLD_WRITE_PAGE = 0x0002;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        public const ushort BLD_STATUS_READY = 0x00000001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x00000002;
        public const ushort BLD_STATUS_NO_APP = 0x00000004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x00000008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x00000010;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x00004000;
        public const ushort BLD_STATUS_APP_WORD = 0x00008000;
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 255;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x335A; // 13141
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A; // 42330
        #endregion

        #region /* Private */
        /// <summary> DevAddr</summary> 
        private byte _bDevAddr;
        /// <summary> bPacketSize byte count /// </summary> 
        private byte _bPacketSize;
        /// <summary> page size in byte count </summary> 
        private ushort _bPageSize = 1024;
        /// <summary> If set to TRUE, the reply holds the status and the bootloader version </summary> 
        private bool bStatusOnlyReply = true; //By default set to Status Only
        /// <summary> bootloader major revision number </summary> 
        private byte bBldMajorVer;
        /// <summary> bootloader minor revision number </summary> 
        private byte bBldMinorVer;
        /// <summary> Last packet index holder </summary> 
        private ushort uiLastPacketIdx;
        /// <summary> Message received successfully flag </summary> 
        private bool bMsgRxedSuccesfully;
        /// <summary> bUploadEnabled </summary> 
        private bool _bUploadEnabled = false;
        /// <summary> bBldCmdTimeOuted </summary> 
        private bool bBldCmdTimeOuted;
        /// <summary> uiBldCmdTimeOutTickCnt </summary> 
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary> uiBldCmdTimeOut </summary> 
        private ushort uiBldCmdTimeOut;
        /// <summary> const to enable </summary> 
        private const bool TMR_BLD_TIMEOUT_EN = true;
        /// <summary> const to disable </summary> 
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary> user app revision minor number</summary> 
        private byte _bFWrevMinor;
        /// <summary> user app revision major number</summary> 
        private byte _bFWrevMajor;
        /// <summary> user app revision bulid number</summary> 
        private byte _bFWrevBuild;
        /// <summary> Packetcounter</summary> 
        private ushort uiPacketIdx;
        /// <summary> uiTotalPacketCount</summary> 
        private ushort uiTotalPacketCount;
        /// <summary> uiRepeatPacketCnt</summary> 
        private ushort uiRepeatPacketCnt;
        /// <summary> uiRepeatedPacketSum</summary> 
        private ushort uiRepeatedPacketSum;
        /// <summary> uiProgressVal</summary> 
        private ushort uiProgressVal;
        /// <summary> dtStart</summary> 
        private DateTime dtStart;
        /// <summary> dtInterval</summary> 
        private DateTime dtInterval;
        /// <summary> tmrUpload</summary> 
        public DispatcherTimer tmrUpload;
        /// <summary> tmrBldCmdTimeOut</summary> 
        public DispatcherTimer tmrBldCmdTimeOut;
        /// <summary> uiTickCounter</summary> 
        private ushort uiTickCounter;
        /// <summary> Holds the status of the Bootloader</summary> 
        private ushort uiBldStatus;
        /// <summary> Holds the bootloaders last message status</summary> 
        private eBldMsgStatus eReplyStatus;
        /// <summary> Bootloader communication status </summary> 
        private enum eStateUpload
        {
            eStateJumpToBld,    // 0
            eStateGetBldInfo,   // 1
            eStateClearFlash,   // 2
            eStateClearingFlash,// 3
            eStateWriteFlash,   // 4
            eStateJumpToApp,    // 5
            eStateBreakUpload,  // 6
            eStateUploadFinished// 7
        }
        /// <summary> Reference to the TextBox of log </summary>
        public TextBox tbLog;
        /// <summary> Reference to the ProgressBar</summary>
        public ProgressBar pbarLog;
        /// <summary> Holds the actual FW Uploader state machine status</summary> 
        private static eStateUpload eState;
        /// <summary> Holds the break upload button</summary> 
        public Button btnBreakUpload;
        #endregion

        #region ///CONSTRUCTOR
        /// <summary>
        /// Object for controling firmware upload - constructor 
        /// </summary>
        public Bootloader_LORBEBEX_01_PowerModule1()
        {
            //Create timer for period polls
            this.tmrUpload = new DispatcherTimer();
            //Create Bootloader command time out timer
            this.tmrBldCmdTimeOut = new DispatcherTimer();

            // The handlers are attached before the timers are started. Setting IsEnabled to false
            // right after Start leaves both timers created but idle until StartFWUpload enables
            // them.
            this.tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            this.tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1); //1ms
            this.tmrUpload.Start();
            this.tmrUpload.IsEnabled = false;
            this.tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            this.tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); //100ms timeout
            this.tmrBldCmdTimeOut.Start();
            this.tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }
        #endregion

        #region ///PUBLIC METHODS
        /// <summary> 
        /// Reads a HEX file from storage and select parameter values
        /// </summary>
        /// <param name="filename">The name of the HEX file</param>
        /// <param name="sAppInfo">App version, date and etc.</param>
        /// <returns> True if successful, false if not</returns>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            ZennoTec.BinaryFile oBLDFile = new ZennoTec.BinaryFile();
            byte[] baAppInfo;
            //To get all the hex file content
            if (!oBLDFile.ReadHexFileAsBin(filename, out this.baHexFileAsBinary, out this.hexformat_32bit, 0, UInt32.MaxValue))
            {
                //if the return byte is false, we set the string with empty value                
                sAppInfo = "No Application Info in hex file";
                // On failure, baHexFileAsBinary and the firmware revision properties are not
                // updated from this file.
                return false;
            }
            else //if app file can be read we can continue
            {
                uint uiAppEntry = 0x003F5FEC; // User application entry 4153324
                uint uiAppInfoOffset = 16;
                //To select application info from the hex at 16 offset from the begining
                baAppInfo = oBLDFile.GetBytes(this.baHexFileAsBinary, uiAppEntry, uiAppInfoOffset, hexformat_32bit);
                //Store Firmware revision data locally                
                bFWrevMajor = baAppInfo[5]; //Firmware Revision
                bFWrevMinor = baAppInfo[7]; //Firmware Revision Minor
                bFWrevBuild = baAppInfo[9]; //Firmware Build Number                                
                sAppInfo =
                    "    Firmware Revision : "
                    + bFWrevMajor.ToString() + "."
                    + bFWrevMinor.ToString() + "."
                    + bFWrevBuild.ToString() + System.Environment.NewLine;
                sAppInfo +=
                    "    Firmware Date      : "
                    + baAppInfo[17].ToString() + "."//Month
                    + baAppInfo[16].ToString() + "." //Day
                    + (((baAppInfo[14] << 8) + baAppInfo[15]).ToString()) //Year
                    + System.Environment.NewLine + System.Environment.NewLine;
                return true;
            }
        }
        /// <summary> 
        /// Start firmware upload - State Machine
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            // Clearing the reply status makes the first tick in eStateJumpToBld send the jump
            // command instead of waiting.
            eReplyStatus = eBldMsgStatus.eNoReply;
            //Calculate the total packet count to transfer
            uiTotalPacketCount = (ushort)(this.baHexFileAsString.Length);
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }
        /// <summary> 
        /// Break firmware upload
        /// </summary>
        public bool BreakUpload()
        {
            // Clearing the flag and disabling both timers stops the state machine at once.
            // eReplyStatus is left as it was.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            this.UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
        /// <summary> 
        /// Main state machine tick
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while a step runs, so a slow step (Thread.Sleep calls of up to
            // 3 s) cannot pile up further ticks. It is restarted only when the machine is to keep
            // running.
            tmrUpload.Stop();
            // On failure the timer stays stopped, so the upload halts until StartFWUpload is
            // called again.
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                this.UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }
            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
                return;
            }
            // Restarting gives the next step after about 1 ms.
            tmrUpload.Start();
            return;
        }
        /// <summary> 
        /// Starts the Firmware upload state machine
        /// </summary>
        public bool UploadFW()
        {            
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld: //jump to bootlaoder
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.pbarLog.Value = 0;
                        this.btnBreakUpload.IsEnabled = false;
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                        this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is parsed as status only. eStateGetBldInfo sets the flag
                        // back to true, so the version bytes are read from then on.
                        this.bStatusOnlyReply = false;
                        this.UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!this.JumpToBld())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {                        
                        // Accepts READY alone or together with either the app-present or no-app
                        // bit, so a device with or without an application can enter the
                        // bootloader. Later states accept only a status of exactly 1.
                        if (this.uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)
                            || this.uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)
                            || this.uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s before the info request. Timer ticks
                            // and log updates are held off for that time.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateGetBldInfo:
                    this.bStatusOnlyReply = true;
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Reading bootloader info...", 0);
                        if (!this.GetBldStatusAndInfo())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        this.UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Any bit besides READY, such as an app or CRC flag, counts as failure
                        // here.
                        if (uiBldStatus == 1)
                        {
                            this.UpdateStatusLog("   Bootloader firmware revision :"
                                + this.bBldMajorVer.ToString() + "."
                                + this.bBldMinorVer.ToString(), 1);
                            this.UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() 
                                + " bytes ", 1);
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;                            
                            this.pbarLog.Value = this.pbarLog.Value + 0.5;
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateClearFlash:
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (!this.ClearFlash())
                        {
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == 1)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            this.UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            this.uiTickCounter = 0;
                            this.dtStart = DateTime.Now;
                            this.dtInterval = DateTime.Now;
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateClearingFlash:
                    //while waiting for flash erase we need to add some dots
                    //...to show something on log window
                    if (DateTime.Now - this.dtInterval
                         > TimeSpan.FromMilliseconds(1000))
                    {
                        this.UpdateStatusLog(".", 0);
                        this.pbarLog.Value = this.pbarLog.Value + 0.5;
                        this.dtInterval = DateTime.Now;
                    }
                    this.uiTickCounter++;
                    //Waiting for finishing clear
                    if (DateTime.Now - this.dtStart >
                        TimeSpan.FromMilliseconds(12000))
                    {
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!this.GetBldStatusAndInfo())
                            {
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (this.bBldCmdTimeOuted)
                            {
                                this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            /*Erase Condition Sucess*/
                            if (uiBldStatus == 1)
                            {
                                this.UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                this.eReplyStatus = eBldMsgStatus.eNoReply;
                                // The break button is enabled only once writing starts. Jumping,
                                // reading info and erasing cannot be interrupted from the UI.
                                this.btnBreakUpload.IsEnabled = true;
                                // The progress value reached at the end of the erase becomes the
                                // base of the write-phase scale. The cast to ushort drops any half
                                // step.
                                this.uiProgressVal = (ushort)(this.pbarLog.Value);
                            }
                            else
                            {
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;
                case eStateUpload.eStateWriteFlash:
                    // Begin the state machine to send the hex file to the device            
                    // First we need to send the initialize
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Packet " + this.uiPacketIdx.ToString() + "...", 0);
                        // uiPacketIdx moves forward only when a reply arrives. After a send
                        // failure or a timeout, the next tick sends the same page again with the
                        // same index.
                        if (!this.WriteDataToFlash(this.uiPacketIdx, this.baHexFileAsString[this.uiPacketIdx]))
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            this.uiRepeatPacketCnt++;
                            // A send failure counts as a retry, and the third failure for the same
                            // packet aborts the upload. The counter is cleared only once a reply
                            // is received.
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.uiRepeatPacketCnt++;
                            // Going back to eNoReply makes the next tick resend the same packet.
                            // The retry limit is checked first, so the third timeout aborts
                            // without stopping the timeout timer.
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index moves forward before the status is checked. A status of 2
                        // (BLD_STATUS_CRC_FAIL alone) undoes this, so the same page is sent again.
                        // Any other status that is not 1 is logged as failed and aborts the
                        // upload.
                        this.uiPacketIdx++;
                        // The retries for the packet just answered are added to the running total
                        // before the counter is cleared. Retries caused by a status of 2 are
                        // counted in the sum at the next reply with another status.
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            this.uiRepeatedPacketSum = (ushort)(this.uiRepeatedPacketSum + this.uiRepeatPacketCnt);
                            this.uiRepeatPacketCnt = 0;
                        }
                        if (uiBldStatus == 1)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == 2)
                        {
                            this.uiPacketIdx--;
                            this.uiRepeatPacketCnt++;
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            if (this.uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        //Calculate and refresh progress bar
                        this.pbarLog.Value = (uiProgressVal 
                            + ((double)this.uiPacketIdx * (100 - uiProgressVal) / ( this.uiTotalPacketCount - 1)));
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // BreakUpload clears this flag. Going to eStateBreakUpload makes the next tick
                    // log the interruption and return false, which stops the timer.
                    if (!this.bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // The write phase ends when uiPacketIdx reaches uiTotalPacketCount - 1, and
                    // the state moves on to jumping to the application.
                    if (this.uiPacketIdx == this.uiTotalPacketCount - 1)
                    {
                        this.UpdateStatusLog("Packet Transmitt Fail Count :" + this.uiRepeatedPacketSum.ToString(), 1);
                        this.eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                case eStateUpload.eStateJumpToApp:                    
                    //give extra time to previous transfers
                    Thread.Sleep(100);
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Jumping to application...", 0);
                        if (!this.JumpToApp())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if(this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only a status of exactly BLD_STATUS_READY completes the upload. Any
                        // other reply fails the upload.
                        if(this.uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateUploadFinished;
                            this.UpdateStatusLog("Uploading has been done succesfully!", 1);
                            this.btnBreakUpload.IsEnabled = true;
                            this.eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // Reset so that a later tick starts again from the bootloader jump.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    this.UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }
        /// <summary> 
        /// Ckeck if the reply is ready by a variable
        /// </summary>
        /// <returns> The reply status after the check</returns>
        public byte WaitForReply()
        {
            // The reply counts as received only when bMsgRxedSuccesfully is set as well. Otherwise
            // the status is forced to eWaitForReply, including from eNoReply.
            if ((this.eReplyStatus == eBldMsgStatus.eWaitForReply) && this.bMsgRxedSuccesfully)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply; //lets wait a little bit more
            }
            return (byte)eReplyStatus;
        }
        //Bootloader messaging and member methods
        /// <summary> 
        /// Write bootloader command to the microcontroller
        /// </summary>        
        /// <param name="uiBootControl">The command we want to write into the bootloader</param>
        /// <param name="uiPacketNumber">The page number we want to write to</param>
        /// <param name="baPacketData">The data what we want to send</param>
        /// <returns>If true, the command has been written, if false, the write failed</returns>
        /// <sender /> This message is sent from the computer
        public bool BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Only one command can be outstanding. While a reply is awaited, nothing is sent and
            // false is returned after checking for the reply.
            if (this.eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // The wait state is set before transmitting, so a reply handled as soon as the
                // send returns is accepted by ReceivedBldReply or ReceivedBldPacket.
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_LORBEBEX_01.TxMsg_WriteBootloader(this.bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    this.BldTimeout(TMR_BLD_TIMEOUT_EN, 1000); //1sec
                    return true;
                }
                else
                {
                    // eTxError matches none of the reply branches in UploadFW.
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else
            {
                this.eReplyStatus = (eBldMsgStatus)this.WaitForReply();
                return false;
            }
        }
        /// <summary> 
        /// Write bootloader<Jump to App> command to the microcontroller.
        /// </summary>
        /// <returns>If true, the command has been written, if false, the write failed.</returns>
        /// <sender /> It is sent from the computer
        public bool JumpToApp()
        {
            return this.BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        /// <summary> 
        /// Write bootloader<Jump to bootloader> command to the microcontroller.
        /// </summary>
        /// <returns>if true, the command has been written, if false, the write failed.</returns>
        /// <sender /> It is sent from the computer
        public bool JumpToBld()
        {
            return this.BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        /// <summary> 
        /// Write bootloader <Get Boot Status And Info> command to the microcontroller.
        /// </summary>
        /// <returns>if true, the command has been written, if false, the write failed.</returns>
        /// <sender /> It is sent from the computer
        public bool GetBldStatusAndInfo()
        {
            return this.BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]);
        }
        /// <summary> 
        /// This method reads the received <bootloader readBootStatus cmd> 
        /// data and store inside the class model variables
        /// </summary>
        /// <param name="baRxData">byte array to parse </param>
        /// <sender /> It is sent from the node
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Replies are taken only while a command is awaited. A reply arriving after a timeout
            // or a state reset is dropped and returns false.
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // The status is big-endian in bytes 8 and 9. For example, 0x80 and 0x01 give
                // 0x8001, which is BLD_STATUS_APP_WORD | BLD_STATUS_READY. baRxData must hold at
                // least 10 bytes, or 12 when the version is read.
                this.uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (!this.bStatusOnlyReply)
                {
                    ushort uiPorgressCount = this.uiLastPacketIdx; 
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    // The bootloader version is read from bytes 10 and 11 only when
                    // bStatusOnlyReply is set. The state machine sets that flag from
                    // eStateGetBldInfo onwards.
                    this.bBldMajorVer = baRxData[10];
                    this.bBldMinorVer = baRxData[11];
                    this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }
        /// <summary> 
        /// This method reads the received <bootloader writeFlash cmd> 
        /// reply data and store inside the class model variables.
        /// </summary>
        /// <param name="baRxData">byte array to parse </param>
        /// <sender /> It is sent from the bootloader
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                this.uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                ushort uiPorgressCount = this.uiLastPacketIdx;
                ushort uiResponse = (UInt16)(((baRxData[10] & 127) << 8) + (baRxData[11]));
                this.eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }
        /// <summary> 
        /// Write bootloader<Clear EEPROM> command to the microcontroller.
        /// </summary> 
        /// <returns>if true, the command has been written, if false, the write failed. </returns>
        /// <sender /> It is sent from the computer
        public bool ClearFlash()
        {
            return this.BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }
        /// <summary> 
        /// Write bootloader <Write Page To EEPROM> command to the microcontroller
        /// </summary>
        /// <param name="uiPacketNumber">The page number we want to write to</param>
        /// <param name="baPacketData">The data what we want to send</param>
        /// <sender /> It is sent from the computer
        /// <returns>if true, the command has been written, if false, the write failed.</returns>        
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return this.BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        /// <summary> 
        /// This method calculates a CRC8 of the data given
        /// </summary>
        /// <param name="data">The data what we want to know the CRC8 of</param>
        /// <param name="datalength">The data length</param>
        /// <see cref="CRC8">http://www.csgnetwork.com/crc8calc.html</see>        
        /// <returns>The CRC8 value.</returns>
        /// <sender>This is not part of the bootloader protocol, it is from an older one-wire protocol</sender>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            // CRC-8 with initial value 0 and polynomial 0x07, shifted MSB first. Only
            // data[0..datalength-1] is used, so datalength must not exceed data.Length.
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                // The int shift can carry into bit 8 during the inner loop. Masking after each
                // byte keeps the result in 0 to 255.
                crc &= 0xFF;
            }
            return crc;
        }
        /// <summary> 
        /// This method calculates a CRC16 of the data given
        /// </summary>
        /// <param name="data">The data what we want to know the CRC16 of</param>
        /// <param name="datalength">The data length</param>
        /// <see cref="CRC16">http://www.csgnetwork.com/crc16calc.html</see>        
        /// <returns>The CRC16 value.</returns>
        /// <sender>This is not part of the bootloader protocol, it is from a frequency converter one-wire protocol</sender>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            // CRC-16 with initial value 0xFFFF and polynomial 0x1021, shifted MSB first, with no
            // final XOR. The UInt16 shift drops the carried-out top bit by itself.
            UInt16 crc = 0xFFFF;
            for (int j = 0; j < datalength; j++)
            {
                crc = (UInt16)(crc ^ ((UInt16)(data[j] & 0xFF) << 8));
                for (int i = 0; i < 8; i++)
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
        /// Updates the main logwindows with a string
        /// </summary>
        /// <param name="text">The text to be shown in the Log windows</param>
        /// <results>The updated log window</results>        
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only 1 adds a line break. Other values let the next text continue on the same line,
            // which is how the "...", dots and status results are joined. This must run on the UI
            // thread, because it touches the TextBox.
            if (new_line == 1) text += System.Environment.NewLine;
            this.tbLog.AppendText(text);
            this.tbLog.ScrollToEnd();
        }
        /// <summary>        
        /// EBOOT_DATA EEPROM erasing needs longer time so let eBoot do it
        /// that is why further requests are denied without this delay
        /// </summary>
        /// <remarks> It might be improved with periodic get request using timer </remarks>        
        public static void DoEvents()
        {
            //It needs thread for work this way
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.ApplicationIdle,
                new ThreadStart(delegate { }));
        }
        #endregion

        #region ///PRIVATE METHODS
        /// <summary> 
        /// Disable/Enable bootloader time out and set the period value in ms
        /// </summary>
        /// <param name="enable">TMR_BLD_TIMEOUT_EN....</param>
        /// <param name="uiTimeOut1Ms">gives the time out period in 1x ms</param>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // The limit is counted in ticks of tmrBldCmdTimeOut. For example, 1000 ms / 100 ms
                // gives 10, and the flag is set on the 11th tick, about 1.1 s after the send.
                // Interval.Milliseconds is only the millisecond part of the TimeSpan, so the
                // interval must be between 1 and 999 ms, or the division misbehaves or throws.
                this.uiBldCmdTimeOut =
                    (ushort)(uiTimeOut1Ms /
                    (Convert.ToUInt16(this.tmrBldCmdTimeOut.Interval.Milliseconds)));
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
        /// Bootloader command time out timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            this.uiBldCmdTimeOutTickCnt++;
            // Uses strictly greater than, so the timeout fires one tick after uiBldCmdTimeOut
            // ticks have passed. The timer then stops itself and does not fire again until
            // BldTimeout enables it.
            if (this.uiBldCmdTimeOutTickCnt > this.uiBldCmdTimeOut)
            {
                this.tmrBldCmdTimeOut.Stop();
                this.uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }
        /// <summary> 
        /// This method handles the received <GetFwRevisions> 
        /// reply and marks the reply as received.
        /// </summary>
        /// <param name="sFwRev">firmware revision string</param>
        /// <sender /> It is sent from the bootloader
        public bool ReceivedFwRevisions(string sFwRev)
        {
            this.eReplyStatus = eBldMsgStatus.eReplyRxed;
            return true;
        }
        #endregion

    }//class
}//namespace
