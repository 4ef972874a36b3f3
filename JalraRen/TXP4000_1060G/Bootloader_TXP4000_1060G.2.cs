/*
 * Drives a firmware upload to a device bootloader over a serial link, and supplies a WPF converter
 * that labels control-word toggle buttons. A 1 ms DispatcherTimer calls UploadFW once per tick,
 * and UploadFW steps a state machine: jump to bootloader, read info, clear flash, wait for erase,
 * write each packet, then jump to the application. Each state sends one command through
 * BldCommand, which sets eReplyStatus to waiting and arms a 100 ms-tick timeout timer. The state
 * then advances only after ReceivedBldReply or ReceivedBldPacket sets eReplyStatus to received, or
 * fails when bBldCmdTimeOuted is raised. OpenHexFile must fill baHexFileAsString, and tbLog,
 * pbarLog and btnBreakUpload must be assigned before StartFWUpload.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Threading;

namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// Turns a UInt16 control word into the caption of a toggle button, with the converter
    /// parameter giving the bit index. The caption names the action that a click would take, so a
    /// set bit gives the "clear" or "disable" wording. For example, value 0x0011 with parameter "4"
    /// tests 0x0010, finds it set and returns "Disable OVP".
    /// </summary>
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            byte bResult;
            // If the parameter is missing or not a number, TryParse leaves bResult at 0, so the
            // standby bit is used.
            byte.TryParse((string)parameter, out bResult);

            // A null value throws here. Any type other than UInt16 gives the integer 0 rather than
            // a caption string.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 usControlWord = (UInt16)value;
                switch (bResult)
                {
                    case 0:     //Standby
                        if ((usControlWord & 0x0001) == 0x0001)
                        { return "Clear StandBy"; }
                        else { return "Set StandBy"; }
                    case 1:
                        if ((usControlWord & 0x0002) == 0x0002)
                        { return "Clear Inhibit"; }
                        else { return "Set Inhibit"; }
                    case 3:
                        if ((usControlWord & 0x0008) == 0x0008)
                        { return "Set 2-Phase"; }
                        else { return "Set 3-Phase"; }
                    case 4:
                        if ((usControlWord & 0x0010) == 0x0010)
                        { return "Disable OVP"; }
                        else { return "Enable OVP"; }
                    case 5:
                        if ((usControlWord & 0x0020) == 0x0020)
                        { return "En Fan Control"; }
                        else { return "Dis Fan Control"; }
                    // Bit index 2 and any index above 5 have no case and show "error".
                    default:
                        return "error";
                }
            }
            else { return 0; }
        }

        /// <summary>
        /// This is a one-way binding: edits in the target are never turned back into a control
        /// word.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
        #endregion
    }
    public class Bootloader_TXP4000_1060G
    {
        #region Constants
        //---------------------------------------//
        //Bootloader Control Commands
        //---------------------------------------//
        public const UInt16 BLD_JUMP_TO_BLD = 0x0080;
        /// <summary>
        /// Key values passed alongside the jump and clear-flash commands.
        /// </summary>
        public const UInt16 BLD_JMP_TO_BLD_KEY = 13141;
        /// <summary>
        /// Command codes passed as uiBootControl to BldCommand. BLD_READ_BOOT_STATUS is not sent by
        /// any method in this class.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x0004;
        public const UInt16 BLD_WRITE_PAGE = 0x0002;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;

        /// <summary>
        /// Status bits read from bytes 8–9 of a reply into uiBldStatus. The jump state accepts
        /// READY on its own or together with APP_WORD or NO_APP. Every later state requires exactly
        /// READY.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 42330; //0xA55A;
        /// <summary>
        /// Named arguments for the enable flag of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        #endregion

        #region Private Members
        private byte _bDevAddr = 0x00;
        /// <summary>
        /// Only WaitForReply reads this flag, and nothing in this class sets it to true.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Reply handshake for the command in flight. BldCommand moves it from eNoReply to
        /// eWaitForReply. A received frame moves it to eReplyRxed. The state machine resets it to
        /// eNoReply after acting on a reply. eTxError marks a failed send.
        /// </summary>
        public enum eBldMsgStatus { eNoReply, eWaitForReply, eReplyRxed, eTxError};

        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter;
        private UInt16 uiBldStatus = 0;
        /// <summary>
        /// Every state in UploadFW branches on this value, so a state only sends a new command
        /// while it is eNoReply.
        /// </summary>
        eBldMsgStatus eReplyStatus;
        
        private byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;

        byte bBldMajorVer = 0;
        byte bBldMinorVer = 0;
        UInt16 uiLastPacketIdx = 0;

        /// <summary>
        /// Chooses how ReceivedBldReply reads bytes 10–11. When true they hold the bootloader major
        /// and minor version. When false they hold an echoed packet index.
        /// </summary>
        private bool bStatusOnlyReply = true;

        //---------------------------------------//
        //Upload control
        //---------------------------------------//
        public DispatcherTimer tmrUpload = new DispatcherTimer();
      
        private bool _bUploadEnabled = false; 
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        //---------------------------------------//
        //Bootloader Command timeout
        //---------------------------------------//
        public DispatcherTimer tmrBldCmdTimeOut = new DispatcherTimer();
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut. Each waiting
        /// branch of UploadFW polls it to fail the current step.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        ushort uiBldCmdTimeOutTickCnt = 0;
        ushort uiBldCmdTimeOut = 0;

        //---------------------------------------//
        //Bootloader information
        //---------------------------------------//
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;
        #endregion

        #region Public Members
        public byte[] baHexFileAsBinary = null;
        public byte[][] baHexFileAsString = null;
        public ulong hex_start_address = 0;
        public bool hexformat_32bit = false;

         #endregion

        #region Private Members
        //---------------------------------------//
        //State Machine - Upload
        //---------------------------------------//
        enum eStateUpload { eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash, 
                                       eStateWriteFlash, eStateJumpToApp, eStateBreakUpload , eStateUploadFinished};
        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        static eStateUpload eState;

        UInt16 uiPacketIdx = 0;
        UInt16 uiTotalPacketCount = 0;
        UInt16 uiRepeatPacketCnt = 0;
        UInt16 uiRepeatedPacketSum = 0;
        UInt16 uiProgressVal = 0; 
        #endregion

        #region Properties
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
        public UInt16 bPageSize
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
        #endregion

        #region Public Methods
        public Bootloader_TXP4000_1060G()
        {
            tmrUpload.Tick += tmrUpload_Tick;
            // The interval is 1 ms, but the tick handler stops the timer while UploadFW runs, so
            // ticks never overlap.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // Start followed by IsEnabled = false leaves the timer wired but idle until
            // StartFWUpload enables it.
            tmrUpload.IsEnabled = false;


            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            // The timeout timer is also left idle. BldTimeout starts it each time a command is
            // sent.
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binaryFile = new BinaryFile();
            if (binaryFile.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                binaryFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // Reads 16 bytes of application info at a fixed address in the image. The revision
                // comes from bytes 5, 7 and 9. The date is printed from bytes 17, 16, 14 and 15,
                // each as hex.
                byte[] baInfo = binaryFile.GetBytes(baHexFileAsBinary, 0x3F5FEC, 16, hexformat_32bit);
                bFWrevMajor = baInfo[5];
                bFWrevMinor = baInfo[7];
                bFWrevBuild = baInfo[9];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + Environment.NewLine +
                                "    Firmware Date      : " + baInfo[17].ToString("X") + "." + baInfo[16].ToString("X") + "." + baInfo[14].ToString("X") + baInfo[15].ToString("X") + Environment.NewLine + Environment.NewLine;
               
                return true;
            }
            else
            {
                // sAppInfo is assigned on both paths, so callers can always display it.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        /// <summary>
        /// Resets counters and the state machine, then enables both timers so the next upload tick
        /// starts by jumping to the bootloader. baHexFileAsString must already be loaded, or
        /// reading its Length throws.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
  
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;

            eReplyStatus = eBldMsgStatus.eNoReply;
            // One packet per row of the text form of the hex file. Writing moves on once
            // uiPacketIdx reaches this count minus one.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            return true;
        }
        /// <summary>
        /// Stops both timers and rewinds the state so that a later StartFWUpload begins from the
        /// jump step.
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
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before the step runs and restarted only if the step succeeded
            // and the upload is not finished. A failure or completion therefore ends the ticking.
            tmrUpload.Stop();
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                this.UpdateStatusLog("New firmware upload process failed...", 0);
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
        /// Runs one step of the upload per call and returns false to abort. Most states follow the
        /// same three-way pattern: on eNoReply send the command, on eWaitForReply fail if the
        /// timeout flag is set, and on eReplyRxed check uiBldStatus and either advance eState or
        /// fail.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                #region eStateJumpToBld
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        // The break button stays disabled through jump, info and erase. It is
                        // re-enabled once erasing finishes.
                        btnBreakUpload.IsEnabled = false;

                        eReplyStatus = eBldMsgStatus.eNoReply;
                        this.BldTimeout(false, 0);
                        // Replies to the jump carry a packet index, not version bytes, in bytes
                        // 10–11.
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
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                            (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                            (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for three seconds after the jump is accepted,
                            // before the next tick reads bootloader info.
                            System.Threading.Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion
                #region eStateGetBldInfo
                case eStateUpload.eStateGetBldInfo:
                    // The info reply carries the bootloader version in bytes 10–11, and
                    // ReceivedBldReply stores it into bBldMajorVer and bBldMinorVer.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // This success line is logged as soon as the request is sent. The reply is
                        // checked on a later tick.
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(false, 0);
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
                            pbarLog.Value += .5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion
                #region eStateClearFlash
                case eStateUpload.eStateClearFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed send returns false without logging a failure line.
                        if (ClearFlash())
                        {
                        }
                        else
                            return false;
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply )
                    {
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(false, 0);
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
                            // Starts the erase wait. dtStart times the whole wait and dtInterval
                            // times the one-second progress dots.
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
                #endregion
                #region eStateClearingFlash
                // Waits 12 s after the clear-flash command was accepted before polling status.
                // Each second it logs a dot and adds 0.5 to the progress bar, so about 12 dots add
                // roughly 6.
                case eStateUpload.eStateClearingFlash:
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += .5;
                        dtInterval = DateTime.Now;
                    }
                    this.uiTickCounter++;
                    // Only after the 12 s have passed is a status request sent. Its reply must be
                    // exactly READY before writing starts.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if(!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (this.bBldCmdTimeOuted)
                            {
                                this.BldTimeout(false, 0);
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
                                this.btnBreakUpload.IsEnabled = true;
                                // Progress reached so far becomes the base from which packet
                                // writing scales to 100.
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
                #endregion
                #region eStateWriteFlash
                case eStateUpload.eStateWriteFlash:
                    byte[] baPacketToFlash = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog(("Packet " + uiPacketIdx + "..."), 0);
                        // A failed send stays in eNoReply, so the next tick resends the same
                        // packet index.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Three consecutive failures of one packet (count above 2) abort the
                            // upload. The counter resets once a packet is written.
                            this.uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // After a timeout the state returns to eNoReply with the same uiPacketIdx,
                        // so the packet is retried. A third retry in a row aborts.
                        if (this.bBldCmdTimeOuted)
                        {
                            this.uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            this.BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances before the status check; CRC fail steps it back so
                        // the same packet is resent; any other non-ready status ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Retries of the packet just acknowledged are added to the total that
                            // is logged at the end.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx--;
                            this.uiRepeatPacketCnt++;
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
                        // Scales the packet index linearly from uiProgressVal to 100. For example,
                        // with a base of 7 and 101 packets, index 50 gives 7 + 50 × 93 / 100 =
                        // 53.5.
                        pbarLog.Value = (uiProgressVal + ((double)uiPacketIdx) * (double)(100 - uiProgressVal) / (double)(uiTotalPacketCount - 1));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // BreakUpload clears bUploadEnabled. Checking it here lets the next tick run
                    // eStateBreakUpload, which returns false and stops the timer.
                    if (!this.bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Reaching count minus one ends writing and moves on to the
                    // jump-to-application command.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                #endregion
                #region eStateJumpToApp
                case eStateUpload.eStateJumpToApp:
                    // Blocks the UI thread for 100 ms on every tick spent in this state.
                    System.Threading.Thread.Sleep(100);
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
                        if (this.bBldCmdTimeOuted)
                        {
                            this.BldTimeout(false, 0);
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
                            this.btnBreakUpload.IsEnabled = true;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion
                #region eStateUploadFinished
                // Only reached if UploadFW is called again after completion. It rewinds to the
                // first state.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                #endregion
                #region eStateBreakUpload
                case eStateUpload.eStateBreakUpload:
                    this.UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
                #endregion
            }
            return true;
        }
        /// <summary>
        /// Returns eReplyRxed only if a command is already awaited and bMsgRxedSuccesfully is set.
        /// Otherwise it forces the waiting state. The enum is returned as a byte.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully == true)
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
        /// Sends one bootloader frame to bDevAddr and arms a 1000 ms timeout. With the 100 ms timer
        /// interval that is 10 ticks, so the flag is raised on the 11th tick. If a reply is already
        /// awaited, nothing is sent, WaitForReply updates the status and false is returned.
        /// </summary>
        public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TXP4000_1060G.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // A send failure leaves eTxError. No UploadFW branch handles eTxError, so the
                    // caller's false return is what ends the upload.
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
            // Sends BLD_JUMP_TO_BLD with packet number 0 and no data, the same frame that
            // JumpToBld sends.
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]);
        }
        /// <summary>
        /// Accepts a frame only while a command is awaited, and takes the status from big-endian
        /// bytes 8–9. With bStatusOnlyReply false, the big-endian index in bytes 10–11 is compared
        /// with uiLastPacketIdx. Both outcomes mark the reply as received and return true. Frames
        /// that arrive when no command is awaited are ignored with false.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + (UInt16)baRxData[9]);
                if (!this.bStatusOnlyReply)
                {
                    if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + (UInt16)baRxData[11]))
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
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same as ReceivedBldReply but always treats bytes 10–11 as a packet index, with the top
        /// bit of byte 10 masked off before the compare. Both outcomes of the compare mark the
        /// reply as received.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + (UInt16)baRxData[9]);
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + (UInt16)baRxData[11]))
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
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte [] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        /// <summary>
        /// CRC-8 with polynomial 0x07, starting at 0 and processing the most significant bit first.
        /// For example, {0x01} shifts seven times to 0x80, and the eighth shift XORs in 0x07,
        /// giving 0x07. datalength must not exceed data.Length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            byte crc = 0x00;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (byte)(data[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;          /*shift left by 1*/
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc <<= 1;   /*if leftmost bit is not 1, just perform left shift*/
                    }
                }
                crc &= 0xFF;
            }
            return (crc);
        }
        /// <summary>
        /// CRC-16 with polynomial 0x1021 and start value 0xFFFF, processed most significant bit
        /// first. Each byte is XORed into the high byte before eight shift steps. The cast back to
        /// UInt16 drops bits shifted past bit 15.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc = (UInt16)(crc ^ ((UInt16)(data[i]) << 8));
                for (int j = 0; j < 8; j++)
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
        /// <summary>
        /// A new_line value of 1 ends the line. Any other value leaves the cursor in place, so a
        /// following "success" or "fail" text lands on the same line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;
           
            this.tbLog.AppendText(text);
            this.tbLog.ScrollToEnd();
        }
        /// <summary>
        /// Synchronously queues an empty delegate at ApplicationIdle priority. The call returns
        /// only after the dispatcher has processed pending work of higher priority, such as
        /// rendering.
        /// </summary>
        static public void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(delegate { }));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The tick limit is the requested milliseconds divided by the millisecond part of the
        /// timer interval, which therefore must be nonzero. For example, 1000 / 100 gives 10.
        /// Disabling the timeout stops the timer and clears any pending timeout flag.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                this.uiBldCmdTimeOut = (UInt16)((UInt16)uiTimeOut1Ms / Convert.ToUInt16(this.tmrBldCmdTimeOut.Interval.Milliseconds));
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
        /// Counts ticks and, once the count exceeds the limit, stops the timer and raises
        /// bBldCmdTimeOuted for UploadFW to poll.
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
