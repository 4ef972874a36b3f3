/*
 * Runs a device bootloader over a serial link as four tick-driven state machines: uploading
 * firmware from a hex file, backing up, restoring, and holding the device in its bootloader.
 * StartFWUpload records the action and enables tmrUpload. Each tick of that timer runs one step of
 * the matching machine and starts the timer again unless the step failed or the machine reached
 * its finished state. Steps send commands through BldCommand, which marks eReplyStatus as waiting
 * and arms a timeout counted by tmrBldCmdTimeOut; the public Received* methods set eReplyRxed when
 * reply data arrives, and the machine reads uiBldStatus on a later tick. Progress and messages go
 * to the tbLog, pbarLog and btnBreakUpload controls, which every machine step uses.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using ZennoTec;

namespace JalraRen.INV_08_12_24
{



    /// <summary>
    /// The four machine state variables are static, so every instance shares them, while reply
    /// status, counters and timers belong to each instance.
    /// </summary>
    public class Bootloader_INV_08_12_24
    {
        /*===============================================================================================================*/
        #region Variables

        private byte _bDevAddr;
        private byte _bPacketSize;
        private ushort _bPageSize = 1024;
        /// <summary>
        /// WaitForReply moves a pending command to eReplyRxed only while this is true.
        /// </summary>
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Status word of the last reply, big-endian from reply bytes 8 and 9. The machines compare
        /// it as a whole word against BLD_STATUS_* combinations, not bit by bit.
        /// </summary>
        private ushort uiBldStatus;
        /// <summary>
        /// Bootloader version bytes, filled by ReceivedBldReply only while bStatusOnlyReply is
        /// true.
        /// </summary>
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private ushort uiLastPacketIdx;
        private bool _bUploadEnabled;
        /// <summary>
        /// Chooses how ReceivedBldReply reads reply bytes 10 and 11. Jump steps set it to false,
        /// and the bootloader-info step sets it to true so that those bytes are read as the
        /// bootloader version.
        /// </summary>
        bool bStatusOnlyReply = true;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick when the pending command has waited past its limit; the
        /// machines check it only while eReplyStatus is eWaitForReply.
        /// </summary>
        private bool bBldCmdTimeOuted;
        /// <summary>
        /// Ticks of tmrBldCmdTimeOut counted since the current command was sent.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Limit in ticks of tmrBldCmdTimeOut, not in milliseconds; BldTimeout converts the
        /// caller's milliseconds into ticks.
        /// </summary>
        private ushort uiBldCmdTimeOut;
        /// <summary>
        /// Named values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Revision text handed in through ReceivedFwRevisions and printed at the end of a back-up
        /// or restore.
        /// </summary>
        string sAllFwRevisions = "";
        #endregion Variables
        /*===============================================================================================================*/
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
        /// <summary>
        /// These firmware fields are filled by OpenHexFile from the version block read out of the
        /// hex image.
        /// </summary>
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
        public ushort iFWProductID
        {
            get { return _iFWProductID; }
            set { _iFWProductID = value; }
        }
        public ushort iFWHWRevFW
        {
            get { return _iFWHWRevFW; }
            set { _iFWHWRevFW = value; }
        }
        public bool bHWRevFlagRead
        {
            get { return _bHWRevFlagRead; }
            set { _bHWRevFlagRead = value; }
        }
        public bool bProdFlagRead
        {
            get { return _bProdFlagRead; }
            set { _bProdFlagRead = value; }
        }
        #endregion Properties
        /*===============================================================================================================*/
        #region Public Constants
        public const UInt16 BLD_COMMAND_TIMEOUT_MS = 1000;
        /// <summary>
        /// Command codes, sent as the boot-control word through BldCommand.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        public const UInt16 BLD_RESTORE = 0x10;
        public const UInt16 BLD_BACK_UP = 0x08;
        public const UInt16 BLD_BOOT_CONTROL = 0x04;
        public const UInt16 BLD_WRITE_PAGE = 0x02;
        public const UInt16 BLD_CLEAR_FLASH = 0x01;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x00;
        public const UInt16 BLD_HOLD_UP = 0xFF;

        /// <summary>
        /// Status bits of the reply word. Replies are accepted only when the word equals one of a
        /// few fixed combinations, such as 32769 for APP_WORD plus READY.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 1;
        public const UInt16 BLD_STATUS_CRC_FAIL = 2;
        public const UInt16 BLD_STATUS_NO_APP = 4;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 8;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 16;
        public const UInt16 BLD_STATUS_BACK_UP_FAIL = 32;
        public const UInt16 BLD_STATUS_RESTORE_FAIL = 64;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 16384;
        public const UInt16 BLD_STATUS_APP_WORD = 32768;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const UInt16 BLD_JMP_TO_BLD_KEY = 13141;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Action codes passed to StartFWUpload; tmrUpload_Tick dispatches on the stored value to
        /// pick the state machine.
        /// </summary>
        public const byte BLD_ACTION_UPLOAD = 0x00;
        public const byte BLD_ACTION_BACKUP = 0x01;
        public const byte BLD_ACTION_RESTORE = 0x02;
        public const byte BLD_ACTION_HOLD = 0x03;
        #endregion Public Constants
        /*===============================================================================================================*/
        #region Variables
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One entry per line of the hex file. Each entry is sent as one packet, and the entry
        /// count sets the total packet count for an upload.
        /// </summary>
        public byte[][] baHexFileAsString;
        public UInt64 hex_start_address;
        public bool hexformat_32bit;

        /// <summary>
        /// OpenHexFile copies its FW_First, FW_Bootloader, sProductID and bHW_HWRevision values
        /// into the info text.
        /// </summary>
        public BindingData loadedBindingData;
        /// <summary>
        /// Index of the packet to send next. It is also sent as the packet number.
        /// </summary>
        private ushort uiPacketIdx;
        private ushort uiTotalPacketCount;
        /// <summary>
        /// Failures of the current packet in a row; a third failure ends the upload.
        /// </summary>
        private ushort uiRepeatPacketCnt;
        /// <summary>
        /// Sum of the retries over all packets, reported at the end of writing.
        /// </summary>
        private ushort uiRepeatedPacketSum;
        /// <summary>
        /// Progress bar value when packet writing starts, so the packets fill the range from here
        /// up to 100.
        /// </summary>
        private ushort uiProgressVal;
        /// <summary>
        /// Start and last-dot times for the timed waits while erasing, backing up, restoring and
        /// holding.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;


        /// <summary>
        /// Stored by StartFWUpload. It selects which machine tmrUpload_Tick runs.
        /// </summary>
        private byte bAction;

        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher thread, which lets the machines touch the
        /// WPF controls directly. While a step sleeps, that thread is blocked.
        /// </summary>
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// Runs at 100 ms; BldTimeout uses that interval as the unit for command timeouts.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;

        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion Variables
        /*===============================================================================================================*/
        #region Enums
        public enum eBldMsgStatus { eNoReply, eWaitForReply, eReplyRxed, eTxError };
        static eStateUpload eState;
        enum eStateUpload
        {
            /// <summary>
            /// Upload order: jump to bootloader, read bootloader info, request erase, wait for the
            /// erase, write packets, jump to application, then finished. eStateBreakUpload is
            /// entered when bUploadEnabled is cleared during writing.
            /// </summary>
            eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash, eStateWriteFlash, eStateJumpToApp, eStateBreakUpload, eStateUploadFinished
        }
        static eStateBackUp eStateFwBackUp;
        enum eStateBackUp
        {
            /// <summary>
            /// Back-up order: send the back-up command, wait 12 s, check status, read firmware
            /// revisions, finished.
            /// </summary>
            eStateJumpToBldBackUp, eStateCreatingBackUp, eStateCheckBackUp, eStateReadFwRevisions, eStateJumpToApp,  eStateBackUpFinished
        }
        static eStateRestore eStateFwRestore;
        enum eStateRestore
        {
            /// <summary>
            /// Restore order: send the restore command, wait 10 s, check status, read firmware
            /// revisions, finished.
            /// </summary>
            eStateJumpToBldRestore, eStateRestoringFw, eStateCheckRestoredFw, eStateReadFwRevisions, eStateJumpToApp, eStateRestoreFinished
        }
        static eStateHold eStateHoldinBtl;
        enum eStateHold
        {
            /// <summary>
            /// Hold order: initialise the timers, then repeat hold-up commands until a ready reply
            /// or 20 s have passed.
            /// </summary>
            eStateHoldInit, eStateTryToHold, eStateHoldFinished
        }
        /// <summary>
        /// Only one command can be pending at a time, and all machines share this status.
        /// </summary>
        public eBldMsgStatus eReplyStatus;
        #endregion Enums

        /*===============================================================================================================*/
        #region New Bootloader Constructor
        public Bootloader_INV_08_12_24()
        {

            // Both timers are built here and left stopped.
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // A 1 ms interval, so a new machine step runs almost as soon as the previous one ends.
            tmrUpload.Interval = new System.TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // Start followed by IsEnabled = false leaves the timer stopped; StartFWUpload enables
            // it.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // This 100 ms interval is the tick unit that BldTimeout divides command timeouts by.
            tmrBldCmdTimeOut.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }


        #endregion New Bootloader Constructor
        /*===============================================================================================================*/
        #region New Bootloader Methods

        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // Both reads must succeed: the file read as ASCII hex lines gives the packets, and the
            // file read as binary over the full 32-bit address range gives the image.
            ZennoTec.BinaryFile FileManagement = new ZennoTec.BinaryFile();
            if (FileManagement.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString)
                && FileManagement.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0x00, 0xFFFFFFFF))
            {
                byte[] baAppVersionInfo;
                // The address and the length are passed as given. The result holds the version
                // block that the following lines pick apart.
                baAppVersionInfo = FileManagement.GetBytes(baHexFileAsBinary, 4145132, 16, hexformat_32bit);
                // Major, minor and build come from the odd positions 5, 7 and 9 of the block.
                bFWrevMajor = baAppVersionInfo[5];
                bFWrevMinor = baAppVersionInfo[7];
                bFWrevBuild = baAppVersionInfo[9];
                // Big-endian: bytes 0x01 and 0x2C give product ID 300. The hardware revision and
                // the year are built the same way.
                iFWProductID = (ushort)((baAppVersionInfo[0] << 8) + baAppVersionInfo[1]);
                iFWHWRevFW = (ushort)((baAppVersionInfo[18] << 8) + baAppVersionInfo[19]);
                ushort year = (ushort)((baAppVersionInfo[14] << 8) + baAppVersionInfo[15]);

                sAppInfo =
                            "    Firmware Revision : " + bFWrevMajor + "." + bFWrevMinor + "." + bFWrevBuild + System.Environment.NewLine +
                            "    Firmware Date      : " + baAppVersionInfo[17] + "." + baAppVersionInfo[16] + "." + year + System.Environment.NewLine +
                            "    Firmware Product ID : " + iFWProductID + System.Environment.NewLine +
                            "    Firmware HW Revision : " + iFWHWRevFW + System.Environment.NewLine + "Reading product information: " + System.Environment.NewLine +
                            "    Firmware Revision: " + loadedBindingData.FW_First + System.Environment.NewLine +
                            "    Bootloader Revision: " + loadedBindingData.FW_Bootloader + System.Environment.NewLine +
                            "    Product ID: " + loadedBindingData.sProductID + System.Environment.NewLine +
                            "    HW Revision: " + loadedBindingData.bHW_HWRevision + System.Environment.NewLine +
                            System.Environment.NewLine + System.Environment.NewLine;
                return true;
            }
            else
            {
                // The out parameter must be assigned on every path, so failure returns fixed text.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        /// <summary>
        /// Returns false, with no timer touched, for any action code other than the four BLD_ACTION
        /// values. Only the upload branch sets bUploadEnabled and resets the packet counters.
        /// </summary>
        public bool StartFWUpload(byte bAddress, byte bRequiredAction)
        {
            bDevAddr = bAddress;
            bAction = bRequiredAction;
            if (bAction == BLD_ACTION_UPLOAD)
            {
                eState = eStateUpload.eStateJumpToBld;
                bUploadEnabled = true;
                tmrUpload.IsEnabled = true;
                // The jump step of upload, back-up and restore stops this timer again through
                // BldTimeout before sending, so its count starts fresh with that command.
                tmrBldCmdTimeOut.IsEnabled = true;

                eReplyStatus = eBldMsgStatus.eNoReply;
                // A file of 501 lines gives a total of 501; the write step ends once the index
                // reaches 500.
                uiTotalPacketCount = (ushort)baHexFileAsString.Length;
                uiRepeatedPacketSum = 0;
                uiRepeatPacketCnt = 0;
                uiPacketIdx = 0;
                return true;
            }
            else if (bAction == BLD_ACTION_BACKUP)
            {
                eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;

                return true;

            }
            else if (bAction == BLD_ACTION_RESTORE)
            {
                eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;
                return true;
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                eStateHoldinBtl = eStateHold.eStateHoldInit;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;
                return true;
            }

            else
                return false;//Fehler
        }
        /// <summary>
        /// Stops both timers at once, so no further machine step runs. eReplyStatus keeps its
        /// value, and the next upload starts at the jump step.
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
        /// Stopping first and starting again at the end makes the 1 ms interval count from the end
        /// of each step, including any sleep inside it.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if (bAction == BLD_ACTION_UPLOAD)
            {
                // A false result means the machine already logged the failing step. Here the timer
                // is left stopped and a general failure line is added.
                if (!UploadFW())
                {//some prob occurs; stop upload proccess
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("New firmware upload process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }
                else if (eState == eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
                tmrUpload.Start();
            }
            else if (bAction == BLD_ACTION_BACKUP)
            {
                if (!BackUpFW())
                {//some prob occurs; stop upload proccess
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware back-up process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }
                else if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
                tmrUpload.Start();

            }
            else if (bAction == BLD_ACTION_RESTORE)
            {
                if (!RestoreFW())
                {//some prob occurs; stop restore proccess
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware restore process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }
                else if (eStateFwRestore == eStateRestore.eStateRestoreFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
                tmrUpload.Start();
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                // HoldInBootloader logs its own failure, so this branch only stops the timer.
                if (!HoldInBootloader())
                {//stop tmr
                    tmrUpload.IsEnabled = false;
                    tmrUpload.Stop();
                    return;
                }
                else if (eStateHoldinBtl == eStateHold.eStateHoldFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
                tmrUpload.Start();
            }
        }
        #region FwUpdate

        /// <summary>
        /// Each state runs in three phases chosen by eReplyStatus: with eNoReply it sends a
        /// command, with eWaitForReply it fails if the timeout flag is set, and with eReplyRxed it
        /// checks uiBldStatus and moves on or fails. Returning false ends the upload.
        /// </summary>
        public bool UploadFW()
        {

            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // The break button stays disabled during the jump and the erase and is
                        // enabled again once writing starts.
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears a timeout flag left over from an earlier run before the first
                        // command is sent.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply carries a packet index in bytes 10 and 11, not a version.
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
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts the status words 32769, 5 and 1, that is READY alone or READY
                        // with APP_WORD or NO_APP.
                        if (
                     uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                     uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                     uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread, and with it the UI, for 5 s before the
                            // next step asks for bootloader info.
                            Thread.Sleep(5000);
                        }

                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateGetBldInfo:

                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // Success is logged once the request is sent; the reply is judged on a
                        // later tick.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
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
                        // From here on, a reply is accepted only when the status word is exactly
                        // READY.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer + "." + bBldMinorVer, 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value = pbarLog.Value + 0.5;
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

                        // A failed send returns without logging a step failure; tmrUpload_Tick
                        // logs the general failure.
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
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            // The erase reply only confirms the request. The next state waits for
                            // the erase to finish.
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
                // Waits 12 s after the erase request, printing a dot and adding 0.5 to the bar
                // about once a second, then polls the status on each tick until a reply comes
                // back.
                case eStateUpload.eStateClearingFlash:
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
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
                                // Cast to ushort drops the fraction, so a bar value of 6.5 is
                                // stored as 6.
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
                case eStateUpload.eStateWriteFlash:
                    byte[] baPacketLocal = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                        // Sends the hex line at the current index, with the index as packet
                        // number. The index is not advanced, so a failed send is repeated on the
                        // next tick.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Three failed sends of the same packet in a row end the upload. The
                            // count is reset when a ready reply is received.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A timeout counts as one more failure of the same packet, and eNoReply
                        // lets the next tick resend it.
                        if (bBldCmdTimeOuted)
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
                        // The index is advanced before the status check; the CRC-fail branch steps
                        // it back so the same packet is sent again.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // The retry count is added to the total and cleared only on a ready
                            // reply, so CRC fails of the same packet add up to the limit below.
                            uiRepeatedPacketSum = (ushort)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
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
                            // Any other status, such as a write or erase failure, ends the upload.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Integer product, then floating-point division through the 1d. For
                        // example, uiProgressVal 6, total 501 and index 250 give 6 + 250 * 94 /
                        // 500 = 53.
                        pbarLog.Value = uiProgressVal + (uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every write tick; the break state logs the interruption and ends
                    // the upload on the next tick.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }


                    // Writing ends when the index reaches the last line, so the line at that index
                    // is not sent. With 501 lines, packets 0 to 499 go out.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;
                case eStateUpload.eStateJumpToApp:
                    // Runs on every tick in this state, so each pass blocks the dispatcher thread
                    // for 100 ms. A timeout or a non-ready reply ends the upload.
                    Thread.Sleep(100);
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
                // tmrUpload_Tick stops the timer on this state, so this reset to the jump step
                // only runs if UploadFW is called again.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                // Returning false makes tmrUpload_Tick stop the timer and log the general failure
                // after this line.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;

            }

            return true;
        }

        /// <summary>
        /// Uses the same three-phase pattern as UploadFW, with the back-up command in place of the
        /// jump and a fixed wait in place of packet writing.
        /// </summary>
        public bool BackUpFW()
        {
            switch (eStateFwBackUp)
            {
                case eStateBackUp.eStateJumpToBldBackUp:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        // The back-up command is sent with no data and a 1000 ms reply limit.
                        if (!JumpToBldAndBackUp())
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
                        if (
                     uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                     uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                     uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            dtStart = System.DateTime.Now;
                            dtInterval = System.DateTime.Now;
                            UpdateStatusLog("Creating Back-Up ...", 0);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // Only waits 12 s, adding a dot and 5 to the bar about once a second, so the bar
                // gains roughly 60. No command is sent in this state.
                case eStateBackUp.eStateCreatingBackUp:
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        eStateFwBackUp = eStateBackUp.eStateCheckBackUp;
                    }
                    break;
                case eStateBackUp.eStateCheckBackUp:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Back-Up finished.", 1);
                        UpdateStatusLog("Checking back-up...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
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
                            UpdateStatusLog("Back-up is valid", 1);
                            eStateFwBackUp = eStateBackUp.eStateReadFwRevisions;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value = pbarLog.Value + 0.5;
                        }


                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // ReadFwRevisions sends through BldCommand2. The reply comes back through
                // ReceivedFwRevisions, which sets eReplyRxed without updating uiBldStatus, so the
                // READY check below sees the status of the previous reply.
                case eStateBackUp.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions ...", 0);

                        if (!ReadFwRevisions())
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
                            eStateFwBackUp = eStateBackUp.eStateBackUpFinished;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, 1);
                            UpdateStatusLog(" Firmware Back-up done! ", 1);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateBackUp.eStateBackUpFinished:

                    // As in UploadFW, this reset only runs if BackUpFW is called again after the
                    // tick has stopped.
                    eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                    break;

            }

            return true;
        }
        /// <summary>
        /// Mirrors BackUpFW with the restore command and a 10 s wait in place of 12 s.
        /// </summary>
        public bool RestoreFW()
        {
            switch (eStateFwRestore)
            {
                case eStateRestore.eStateJumpToBldRestore:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);

                        if (!JumpToBldAndRestore())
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
                        if (
                     uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                     uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                     uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eStateFwRestore = eStateRestore.eStateRestoringFw;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            dtStart = System.DateTime.Now;
                            dtInterval = System.DateTime.Now;
                            UpdateStatusLog("Restoring firmware ...", 0);
                            // A 10 ms pause on the dispatcher thread after the restore command is
                            // accepted.
                            Thread.Sleep(10);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateRestore.eStateRestoringFw:
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(10000))
                    {
                        eStateFwRestore = eStateRestore.eStateCheckRestoredFw;
                    }
                    break;
                case eStateRestore.eStateCheckRestoredFw:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Restoring finished.", 1);
                        UpdateStatusLog("Checking restored fw...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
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
                            UpdateStatusLog("   Restored firmware is valid", 1);
                            eStateFwRestore = eStateRestore.eStateReadFwRevisions;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value = pbarLog.Value + 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateRestore.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions", 1);

                        if (!ReadFwRevisions())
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
                            eStateFwRestore = eStateRestore.eStateRestoreFinished;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, 1);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateRestore.eStateRestoreFinished:

                    eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                    break;

            }

            return true;
        }
        /// <summary>
        /// Sends hold-up commands over and over for up to 20 s. A timeout only leads to another
        /// send, while a reply that is not READY ends the action with false.
        /// </summary>
        public bool HoldInBootloader()
        {
            switch (eStateHoldinBtl)
            {
                case eStateHold.eStateHoldInit:
                    // The init step only logs and sets the timers; the first hold-up command goes
                    // out on the next tick.
                    UpdateStatusLog("Trying to hold bootloader...", 0);
                    dtStart = System.DateTime.Now;
                    dtInterval = System.DateTime.Now;
                    eStateHoldinBtl = eStateHold.eStateTryToHold;
                    break;



                case eStateHold.eStateTryToHold:

                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 5;
                        dtInterval = DateTime.Now;
                    }

                    // After 20 s the state is set to finished, but the rest of this tick still
                    // runs. tmrUpload_Tick then sees the finished state and stops.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(20000))//20sec timeout with finishing try to hold
                    {
                        eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        UpdateStatusLog("  Device is not bootload mode !", 1);
                    }
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // HoldUpInBootloader uses a 20 ms limit, which BldTimeout turns into 0
                        // ticks. The first timeout tick, about 100 ms later, sets the flag, and
                        // the command is sent again.
                        if (!HoldUpInBootloader())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        UpdateStatusLog(".", 0);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // A timeout here is not an error: eNoReply makes the next tick send
                            // another hold-up command.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("  Device is in bootload mode", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eStateHoldinBtl = eStateHold.eStateHoldFinished;

                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateHold.eStateHoldFinished:
                    break;
            }

            return true;
        }
        /// <summary>
        /// Called by BldCommand while a command is pending. It returns eReplyRxed only when
        /// bMsgRxedSuccesfully is true; otherwise the status stays eWaitForReply. The byte result
        /// is the enum value.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }

            return (byte)(eReplyStatus);
        }
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        private byte _bFWrevBuild;
        private ushort _iFWProductID;
        private ushort _iFWHWRevFW;
        private bool _bProdFlagRead;
        private bool _bHWRevFlagRead;
        /// <summary>
        /// With no command pending, it sends one frame to bDevAddr and arms the timeout in
        /// milliseconds. With one pending, it sends nothing, updates the status through
        /// WaitForReply and returns false, which the machines treat as a failed send.
        /// </summary>
        public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, UInt16 uiBldTimeout)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // eWaitForReply is set before the send because the Received* methods ignore data
                // unless this status is already set.
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_INV_08_12_24.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true)==true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, uiBldTimeout);
                    return true;
                }
                else
                {
                    // eTxError tells the machines that no command is pending.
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
        /// Same pending check as BldCommand, but it sends a channel read to bDevAddr with fixed
        /// arguments and a 1000 ms timeout. The send result is not checked, so this always returns
        /// true when it sends.
        /// </summary>
        public bool BldCommand2()
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
                BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                return true;

            }
            else
            {

                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }
        public bool JumpToApp()
        {
            // Each wrapper passes an empty payload and a timeout in milliseconds: 1000 becomes 10
            // ticks, 3000 becomes 30, and 20 becomes 0.
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], 1000);
        }
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], 1000);
        }
        public bool JumpToBldAndBackUp()
        {
            return BldCommand(BLD_BACK_UP, 0, new byte[0], 1000);
        }
        public bool JumpToBldAndRestore()
        {
            return BldCommand(BLD_RESTORE, 0, new byte[0], 1000);
        }
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0], 1000);
        }
        public bool HoldUpInBootloader()
        {

            return BldCommand(BLD_HOLD_UP, 0, new byte[0], 20);
        }
        public bool ReadFwRevisions()
        {
            return BldCommand2();
        }
        /// <summary>
        /// Ignores data unless a command is pending. The array must hold at least 12 bytes. Bytes
        /// 0x80 and 0x01 at positions 8 and 9 give status 32769.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply == false)
                {

                    // The index goes into a local of the same name, so the field uiPacketIdx keeps
                    // its value.
                    UInt16 uiPacketIdx = (ushort)((baRxData[10] << 8) + baRxData[11]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Marks a reply as received whatever the current status is, and keeps the text for the
        /// revision log line.
        /// </summary>
        public bool ReceivedFwRevisions(string sFwRev)
        {
            eReplyStatus = eBldMsgStatus.eReplyRxed;
            sAllFwRevisions = sFwRev;
            return true;
        }
        /// <summary>
        /// Same as ReceivedBldReply, except that the top bit of byte 10 is masked off when the
        /// packet index is read into a local variable.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {

            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                UInt16 uiPacketIdx = (ushort)((((baRxData[10] & 0x7F) << 8) + baRxData[11]));
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;

            }
            return false;
        }
        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0], 3000);
        }
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, 1000);
        }

        #endregion FwUpdate
        #region CRC
        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0, MSB first and no final XOR. The byte array
        /// {0x01} gives 0x07: the bit shifts to 0x80 after seven steps, and the eighth shift XORs
        /// in 7. datalength must not exceed the array length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int iCounter = 0;
            int crc = 0;
            while (iCounter < datalength)
            {
                crc = crc ^ (int)(data[iCounter] & 0xFF);
                for (int i = 0; i < 8; i++)
                    if ((crc & 0x80) != 0)
                    {
                        // Bits shifted above bit 7 never reach the lower bits and are removed by
                        // the mask after each byte.
                        crc = crc << 1;
                        crc = crc ^ 7;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                crc = crc & 0xFF;
                iCounter++;
            }
            return crc;
        }
        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, MSB first and no final XOR, the
        /// parameters known as CRC-16/CCITT-FALSE; the ASCII text "123456789" gives 0x29B1.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            int iCounter = 0;
            UInt16 crc = 0xFFFF;
            while (iCounter < datalength)
            {
                crc = (UInt16)(crc ^ (UInt16)((data[iCounter] & 0xFF) << 8));
                for (int i = 0; i < 8; i++)
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (UInt16)(crc << 1);
                    }
                iCounter++;
            }
            return crc;
        }
        #endregion CRC
        /*===============================================================================================================*/
        #region Actions
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only new_line 1 ends the line. Any other value keeps the text on the same line, so a
            // step message and its later success or failure text appear together. It touches the
            // TextBox, so it has to run on the dispatcher thread.
            if (new_line == 1)
                text = text + Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }
        /// <summary>
        /// Runs an empty delegate synchronously at ApplicationIdle priority, so queued dispatcher
        /// work of higher priority is processed before it returns.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                                                  new Action(delegate { }));
        }
        #endregion Actions
        #region Timeout Methods
        void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // Integer division by the 100 ms interval: 1000 ms gives 10 ticks, 150 gives 1 and
                // 20 gives 0. Enabling also clears the flag and restarts the count.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                // Disabling stops the timer and clears the flag but leaves the tick count, which
                // the next enable resets.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // The check is strictly greater, so a limit of 10 sets the flag on the 11th tick,
            // about 1.1 s after arming, and a limit of 0 sets it on the first tick. The flag stays
            // set until BldTimeout is called again.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
        #endregion Timeout Methods

        #endregion New Bootloader Methods
    }
}
