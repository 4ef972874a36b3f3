/*
 * Drives a device bootloader through four step-by-step procedures: firmware upload, back-up,
 * restore and holding the device in bootload mode. StartFWUpload picks the procedure and enables
 * two DispatcherTimers. Each tick of tmrUpload runs one step of the chosen state machine. A step
 * sends a command through BldCommand or BldCommand2, checks whether the wait has timed out, or
 * checks the reply. Replies come in from outside through ReceivedBldReply, ReceivedBldPacket or
 * ReceivedFwRevisions, which set the shared eReplyStatus and uiBldStatus fields that the next step
 * reads, while tmrBldCmdTimeOut sets bBldCmdTimeOuted when a reply is late. The caller must assign
 * tbLog, pbarLog and btnBreakUpload before starting, and must load a hex file with OpenHexFile
 * before an upload, because its ASCII lines become the packets.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.MELVIVEX
{
    public class Bootloader_BPEU2509
    {
        /// <summary>
        /// Binary image of the hex file filled by OpenHexFile; in this class it is read only to
        /// extract the application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One entry per ASCII line of the hex file; entry i is sent unchanged as packet i during
        /// an upload, and the entry count becomes uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        /// <summary>
        /// Set by the binary read and passed back to GetBytes, so the info block is looked up with
        /// the same address format the file was read with.
        /// </summary>
        public bool hexformat_32bit;

        /// <summary>
        /// Target address used by every command that BldCommand and BldCommand2 send; StartFWUpload
        /// overwrites it on each start.
        /// </summary>
        private byte _bDevAddr;

        /// <summary>
        /// Handshake state of the one command in flight: eNoReply lets the next step send,
        /// BldCommand sets eWaitForReply before transmitting, the Received handlers set eReplyRxed,
        /// and a failed transmit leaves eTxError, which makes the calling step return false.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        // Receive msg status flag
        private bool bMsgRxedSuccesfully;

        // Bootloader status
        private ushort uiBldStatus;

        /// <summary>
        ///  Bootloader command timeout  in ms;
        /// </summary>
        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000;

        /// <summary>
        ///  Bootloader control to jump to bootloader
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x0080;

        /// <summary>
        ///  Bootloader control to restore 
        /// </summary>
        public const ushort BLD_RESTORE = 0x0010;

        /// <summary>
        /// Create Back-Up
        /// </summary>
        public const ushort BLD_BACK_UP = 0x0008;

        /// <summary>
        /// Bootloader control for rebooting to applicatin without uploading
        /// </summary>
        public const ushort BLD_BOOT_CONTROL = 0x0004;
        /// <summary>
        /// Bootloader control for programming flash
        /// </summary>
        public const ushort BLD_WRITE_PAGE = 0x0002;
        /// <summary>
        /// Bootloader control for clearing flash
        /// </summary>
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        /// <summary>
        /// Bootloader control for reading bootloader status and device info
        /// </summary>
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;

        /// <summary>
        /// Bootloader control for holding device in bootload mode
        /// </summary>
        public const ushort BLD_HOLD_UP = 0x00FF;

        /// <summary>
        /// Bootloader status message value
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x0001; // Bootloader yeady for programming
        /// <summary>
        /// Every status test in the state machines compares uiBldStatus for equality, not by
        /// masking bits, so a reply such as 0x0003 (READY together with CRC_FAIL) matches neither
        /// READY nor CRC_FAIL.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002; // Application CRC error
        public const ushort BLD_STATUS_NO_APP = 0x0004;   // Lower flash memory empty
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;   // Lower flash memory erase failed
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;   // Lower flash memory write failed
        public const ushort BLD_STATUS_BACK_UP_FAIL = 0x0020;   // Back-up failed
        public const ushort BLD_STATUS_RESTORE_FAIL = 0x0040;   // Restore failed

        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000; // Uploading via broadcast, we will need to loop all global addresses
        /// <summary>
        /// Accepted only in the three jump-to-bootloader steps, and only in the combination
        /// APP_WORD | READY, which is 0x8001.
        /// </summary>
        public const ushort BLD_STATUS_APP_WORD = 0x8000;     // Non-NPF application used by BP-EU2509

        /// <summary>
        /// Special address used for only two case:
        /// 1. Start ivorking with broadcast address :we know only global address;
        /// 2. Start using non-NPF application  ( BP-EU 2509), the production recordin just upload the application ,and stay at bootloader mode
        /// </summary>
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF;

        /// <summary>
        /// Key for jump to bootloader
        /// </summary>
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        /// <summary>
        /// Key for clear flash
        /// </summary>
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Actions to do byy boootloader module : 0:Upload application, 1:BackUp application, 2: Restore aoolication bacup
        /// </summary>
        public const byte BLD_ACTION_UPLOAD = 0;
        public const byte BLD_ACTION_BACKUP = 1;
        public const byte BLD_ACTION_RESTORE = 2;
        /// <summary>
        /// StartFWUpload and tmrUpload_Tick test bAction against exactly these four values; the
        /// hold action runs HoldInBootloader.
        /// </summary>
        public const byte BLD_ACTION_HOLD = 3;

        /// <summary>
        /// Max Data Count of One Packet
        /// </summary>
        private byte _bPacketSize;
        /// <summary>
        /// Bootloader firmware major revision number
        /// </summary>
        private byte bBldMajorVer;
        /// <summary>
        /// Bootloader firmware minor revision number
        /// </summary>
        private byte bBldMinorVer;
        /// <summary>
        /// Last packet index reported by the bootloader
        /// </summary>
        private ushort uiLastPacketIdx;
        /// <summary>
        /// Application Firmware minor revision number
        /// </summary>
        private byte _bFWrevMinor;
        /// <summary>
        /// Application Firmware major revision number
        /// </summary>
        private byte _bFWrevMajor;
        /// <summary>
        /// Application Firmware build revision number
        /// </summary>
        private byte _bFWrevBuild;

        /// <summary>
        /// Cleared by BreakUpload; the write step checks it after every tick and switches to
        /// eStateBreakUpload when it is false.
        /// </summary>
        private bool _bUploadEnabled;
        /// <summary>
        /// Set by the timeout tick once the tick count passes the limit, and cleared by BldTimeout
        /// both when arming and when disarming; the eWaitForReply branches poll it.
        /// </summary>
        private bool bBldCmdTimeOuted;
        /// <summary>
        /// Counted in ticks of tmrBldCmdTimeOut (100 ms each), not in milliseconds; BldTimeout
        /// resets it when arming.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Tick limit computed by BldTimeout; for example, 1000 ms becomes 10 ticks, and the flag
        /// is raised on the 11th tick, about 1.1 s after the send.
        /// </summary>
        private ushort uiBldCmdTimeOut;

        /// <summary>
        /// Names for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        // States of operation
        private enum eStateUpload
        {
            /// <summary>
            /// A successful upload runs these steps in the listed order up to eStateUploadFinished;
            /// the write step enters eStateBreakUpload only when bUploadEnabled is false.
            /// </summary>
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }

        /// <summary>
        /// The back-up runs these steps in the listed order, except that eStateJumpToApp is never
        /// assigned by BackUpFW.
        /// </summary>
        private enum eStateBackUp
        {
            eStateJumpToBldBackUp,
            eStateCreatingBackUp,
            eStateCheckBackUp,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateBackUpFinished
        }
        /// <summary>
        /// The restore runs in the same pattern as the back-up, and RestoreFW likewise never
        /// assigns eStateJumpToApp.
        /// </summary>
        private enum eStateRestore
        {
            eStateJumpToBldRestore,
            eStateRestoringFw,
            eStateCheckRestoredFw,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateRestoreFinished
        }
        /// <summary>
        /// Init records the start times, TryToHold repeats the hold command until READY arrives or
        /// 20 s pass, and Finished makes the tick stop.
        /// </summary>
        private enum eStateHold
        {
            eStateHoldInit,
            eStateTryToHold,
            eStateHoldFinished
        }

        /// <summary>
        /// These four are static, so every instance of the class shares the same step variables;
        /// the reply status, timers and packet counters remain per instance.
        /// </summary>
        private static eStateUpload eState;
        private static eStateBackUp eStateFwBackUp;
        private static eStateRestore eStateFwRestore;
        private static eStateHold eStateHoldinBtl;

        // Upload process
        private ushort uiPacketIdx;
        /// <summary>
        /// Number of hex lines, truncated to ushort; the write step stops once the packet index
        /// reaches this value minus one.
        /// </summary>
        private ushort uiTotalPacketCount;
        /// <summary>
        /// Failed attempts for the current packet; a value above 2, meaning the third failure, ends
        /// the upload.
        /// </summary>
        private ushort uiRepeatPacketCnt;
        /// <summary>
        /// Retries summed over all packets that were accepted, logged when writing ends.
        /// </summary>
        private ushort uiRepeatedPacketSum;

        /// <summary>
        /// Ticks every 1 ms, but its handler stops it while a step runs and restarts it afterwards,
        /// so steps never overlap.
        /// </summary>
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// Ticks every 100 ms while a reply is awaited, advancing the counter behind
        /// bBldCmdTimeOuted.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// The state machines and UpdateStatusLog use these controls directly, so they must be
        /// assigned before StartFWUpload.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        /// <summary>
        /// dtStart marks the start of a fixed wait, such as the 12 s after clearing flash;
        /// dtInterval paces the progress dots to one per second.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;

        /// <summary>
        /// Progress bar value when writing starts; write progress is spread from here up to 100.
        /// </summary>
        private ushort uiProgressVal;

        /// <summary>
        /// Selects which state machine tmrUpload_Tick steps; set only by StartFWUpload.
        /// </summary>
        private byte bAction;
        /// <summary>
        /// Selects how ReceivedBldReply reads reply bytes 10 and 11: false stores a packet index,
        /// true stores the bootloader major and minor version. The jump steps set it to false, and
        /// only the upload info step sets it back to true.
        /// </summary>
        private bool bStatusOnlyReply = true;

        /// <summary>
        /// Filled by ReceivedFwRevisions and logged at the end of a back-up or restore.
        /// </summary>
        private string sAllFwRevisions = "";

        /// <summary>
        /// Shared between the state machines, which advance on it, and the Received handlers, which
        /// are called from outside and set eReplyRxed.
        /// </summary>
        public eBldMsgStatus eReplyStatus;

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
        UInt16 _bPageSize = 1024;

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
            set {  _bFWrevMajor = value; }
        }

        public byte bFWrevBuild
        {
            get { return _bFWrevBuild; }
            set {  _bFWrevBuild = value; }
        }

        // Contructor
        public Bootloader_BPEU2509()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += tmrUpload_Tick;
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            // Setting IsEnabled to false stops a DispatcherTimer again, so both timers stay idle
            // until StartFWUpload enables them.
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            // Must stay between 1 and 999 ms, because BldTimeout divides by the Milliseconds
            // component of this interval, which is 0 for whole seconds.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }
        // Open Hex file, read it as binary an ascii
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // The ASCII lines become the upload packets; the binary image is used only to read the
            // application info block. Returns false when either read fails.
            byte[] baAppInfo;
            UInt16 uiYear;
            ZennoTec.BinaryFile BinFile = new ZennoTec.BinaryFile();

            // The && means the binary read runs only if the ASCII read succeeded; both must
            // succeed before the info block is read.
            if (BinFile.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString)
                && BinFile.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, UInt32.MaxValue))
            {
                // Update firmware info
                baAppInfo = BinFile.GetBytes(baHexFileAsBinary, 4120556, 16, hexformat_32bit);
                // Application firmware revision
                bFWrevMajor = baAppInfo[5];
                bFWrevMinor = baAppInfo[7];
                bFWrevBuild = baAppInfo[9];
                // The year is stored big-endian in bytes 14 and 15; for example, bytes 0x01 and
                // 0x02 give 258.
                uiYear = (UInt16)((baAppInfo[14] << 8) + baAppInfo[15]);
                // The revision is shown as major.minor.build; the date is built from the bytes of
                // the info block in day, month, year order.
                sAppInfo =
                    "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + System.Environment.NewLine +
                    "    Firmware Date      : " + baAppInfo[17].ToString() + "." + baAppInfo[16].ToString() + "." + uiYear.ToString() + System.Environment.NewLine +
                    System.Environment.NewLine;
                return true;
            }
            else
            {
                // On false, baHexFileAsString holds whatever the ASCII read left in it, and
                // StartFWUpload reads its Length for an upload, so callers should not start an
                // upload after a false return.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        // Start firmware upload
        public bool StartFWUpload(byte bAddress, byte bRequiredAction)
        {
            // bDevAddr and bAction are stored before the action is checked, so an unknown action
            // still overwrites them, even though it returns false with no timer enabled.
            bDevAddr = bAddress;
            bAction = bRequiredAction;
            if (bAction == BLD_ACTION_UPLOAD)
            {
                eState = eStateUpload.eStateJumpToBld;
                bUploadEnabled = true;

                // Each branch resets its own state machine to the first step and sets eReplyStatus
                // to eNoReply, so the first tick sends the opening command.
                tmrUpload.IsEnabled = true;
                // The timeout timer starts here with the count left over from earlier use; the
                // first step stops it with BldTimeout(false), and BldCommand later arms it with a
                // fresh count.
                tmrBldCmdTimeOut.IsEnabled = true;

                eReplyStatus = eBldMsgStatus.eNoReply;
                // The cast to ushort wraps for more than 65535 lines; for example, 70000 lines
                // would give 4464.
                uiTotalPacketCount = (ushort)(baHexFileAsString.Length);
                uiRepeatedPacketSum = 0;
                uiRepeatPacketCnt = 0;
                // Retry counts and the packet index start from zero on every upload, so a new
                // upload starts from the first hex line.
                uiPacketIdx = 0;

                return true;
            }
            else if (bAction == BLD_ACTION_BACKUP)
            {
                // Back-up, restore and hold use no packet counters; only their step variable and
                // the reply status are reset.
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

            // Unknown action: no timer is enabled and no state is reset.
            return false;

        }

        // Break upload
        public bool BreakUpload()
        {
            // Turning both timers off means no further step runs, so the device receives no
            // command and eStateBreakUpload is not reached through the tick; the next
            // StartFWUpload resets eReplyStatus.
            bUploadEnabled = false;

            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;

            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return true;
        }

        // Upload timer tick event
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the 1 ms timer from firing again while a step runs; the timer
            // is restarted at the end only when the step succeeded and the action is not finished.
            tmrUpload.Stop();
            if (bAction == BLD_ACTION_UPLOAD)
            {
                // A false return from any step ends the action: the timer stays off and one
                // failure line is logged here, in addition to what the step itself logged.
                if (!UploadFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("New firmware upload process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }

                // eStateUploadFinished is set by the final reply check; stopping here leaves
                // eState on that value until StartFWUpload or another UploadFW call resets it.
                if (eState == eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
            }
            else if (bAction == BLD_ACTION_BACKUP)
            {
                if (!BackUpFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware back-up process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }

                if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
            }
            else if (bAction == BLD_ACTION_RESTORE)
            {
                if (!RestoreFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware restore process failed...", 0);
                    tmrUpload.Stop();
                    return;
                }

                if (eStateFwRestore == eStateRestore.eStateRestoreFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                // A false return from the hold procedure adds no log line here, because
                // HoldInBootloader logs the failure itself.
                if (!HoldInBootloader())
                {
                    tmrUpload.IsEnabled = false;
                    tmrUpload.Stop();
                    return;
                }

                if (eStateHoldinBtl == eStateHold.eStateHoldFinished)
                {
                    tmrUpload.Stop();
                    return;
                }
            }
            else
            {
                // Any other bAction value returns without restarting the timer, which leaves it
                // stopped.
                return;
            }

            // Reached only after a successful step of an unfinished action, which schedules the
            // next step 1 ms later.
            tmrUpload.Start();
        }

        #region "UPLOADING FIRMWARE"
        // Upload firmaware
        public bool UploadFW()
        {
            // Each call performs one step. With eNoReply it sends the step's command, which moves
            // the status to eWaitForReply; with eWaitForReply it only checks the timeout flag;
            // with eReplyRxed it checks uiBldStatus, and on success moves to the next state and
            // resets to eNoReply so the next state sends. A false return ends the upload.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Stops the timeout timer and clears a flag left over from an earlier run
                        // before the first command goes out.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The reply to the jump command is read with bytes 10 and 11 as a packet
                        // index rather than as a version.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", (byte)0);

                        // Send message
                        if (!JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // Outside the write step there is no retry: the first timeout ends the
                        // upload.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts plain READY (0x0001), READY with APP_WORD (0x8001) or READY with
                        // NO_APP (0x0005); any other status fails the upload.
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // The info request is sent on the next tick, after this 3 s pause; the
                            // pause also holds the dispatcher thread, so no log or progress update
                            // is drawn during it.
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
                    // Set on every tick of this step and never cleared again during the upload, so
                    // this reply and later replies have bytes 10 and 11 read as the bootloader
                    // version.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", (byte)0);
                        // Send message
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {
                            // Logged as soon as the request has been sent; the reply itself is
                            // checked on later ticks.
                            UpdateStatusLog(Messages.sStatusSucces, 1);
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
                        // Only plain READY is accepted here; READY combined with APP_WORD or
                        // NO_APP fails at this point.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // These version bytes came from reply bytes 10 and 11, because
                            // bStatusOnlyReply was true when the reply arrived.
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);                            

                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Fixed small step; the wait for clearing and the packet writes add
                            // the rest of the progress.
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
                        UpdateStatusLog("Start to clearing application part of flash memory ...", (byte)0);
                        // Send message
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
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            // An accepted clear command starts a fixed wait instead of polling
                            // straight away; eReplyStatus goes back to eNoReply so the status
                            // request can be sent once the wait ends.
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Update bootloader process tasks
                            uiTickCounter = 0;
                            dtStart = System.DateTime.Now;
                            dtInterval = System.DateTime.Now;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearingFlash:
                    // One dot and +0.5 progress per second; over the 12 s wait, that is about 11
                    // or 12 dots and roughly 6 points of progress.
                    if (System.DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", (byte)0);
                        pbarLog.Value += 0.5;
                        dtInterval = System.DateTime.Now;
                    }
                    // uiTickCounter only counts ticks spent here. No status request is sent until
                    // 12 s have passed since the clear command was accepted; before that, ticks
                    // only draw dots.
                    uiTickCounter++;
                    // Wait to clearing
                    if (System.DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        // Send message
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // bStatusOnlyReply is still true, so this reply is read as status plus
                            // bootloader version.
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, (byte)1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, (byte)1);
                                return false;
                            }
                        }

                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // The break button is enabled only once packet writing begins, and
                                // stays enabled until the upload ends.
                                btnBreakUpload.IsEnabled = true;
                                // Truncated to a whole number; for example, 6.5 becomes 6, which
                                // is the base that write progress is scaled from.
                                uiProgressVal = (ushort)pbarLog.Value;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, (byte)1);
                                return false;
                            }
                        }
                    }
                    break;

                case eStateUpload.eStateWriteFlash:
                    byte[] baTxDataBytes = new byte[bPacketSize];

                    // Sends the hex line at the current index; the index moves only when a reply
                    // arrives, so a reset to eNoReply makes the next tick resend the same line.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", (byte)0);
                        //  Send packet 
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            // In this branch a false return means the transmit failed, because the
                            // status was eNoReply. Resetting from eTxError to eNoReply allows a
                            // resend, and after three failures (counter 3 > 2) the upload ends.
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A timeout counts as a failed attempt and the packet is resent on the
                        // next tick; on the third failure the upload returns false before the
                        // timeout state is cleared.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;

                            eReplyStatus = eBldMsgStatus.eNoReply;

                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {

                        // The index is advanced before the status is checked; the CRC branch below
                        // steps it back.
                        uiPacketIdx++;

                        // Any reply other than CRC_FAIL closes this packet's retries: they are
                        // added to the total, and the per-packet count restarts at zero.
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }

                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);

                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            // The index was advanced above, so stepping it back makes the next
                            // tick resend the same packet. uiRepeatPacketCnt is kept, so the third
                            // failure of the same packet ends the upload.
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Any status other than READY or CRC_FAIL ends the upload.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // The double constant makes this a floating-point division. With a base of
                        // 6 and 101 lines, after index 50 the value is 6 + 50 * 94 / 100 = 53, and
                        // it reaches 100 when the index reaches the last index checked below.
                        pbarLog.Value = uiProgressVal + ((uiPacketIdx) * (100 - uiProgressVal) / (uiTotalPacketCount - 1d));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked after the packet work of every tick, so a break request takes effect
                    // on the next tick through eStateBreakUpload.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Break upload if total number of packets transmitted
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), (byte)1);
                        // Clears any pending status, so the first tick of the next step sends its
                        // command.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                case eStateUpload.eStateJumpToApp:
                    // Runs on every tick of this step, so the step repeats about every 100 ms. A
                    // reply timeout or a status other than READY ends the upload.
                    Thread.Sleep(100);

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        // Send message
                        if (!JumpToApp())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            // Reaching this state makes tmrUpload_Tick stop the timer for good.
                            eState = eStateUpload.eStateUploadFinished;
                            UpdateStatusLog("Uploading has been done succesfully!", 1);
                            btnBreakUpload.IsEnabled = true;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    break;


                // Reached only if UploadFW is called again after finishing; it puts the machine
                // back at the first step.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Returns false, so tmrUpload_Tick also logs the failure line and leaves the timer
                // stopped.
                case eStateUpload.eStateBreakUpload:

                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }

            return true;
        }

        #endregion

        #region "BACK UP FIRMWARE"
        //  Back up firmware
        public bool BackUpFW()
        {
            // Follows the same send, wait and check handshake as UploadFW. After the device
            // accepts the back-up command, it waits a fixed 12 s without polling, then sends one
            // status check, then reads firmware revisions through BldCommand2, whose reply arrives
            // through ReceivedFwRevisions.
            switch (eStateFwBackUp)
            {
                case eStateBackUp.eStateJumpToBldBackUp:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // Stays false for the whole back-up, so the later status reply has bytes
                        // 10 and 11 stored as a packet index.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", (byte)0);

                        // Send message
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
                        // Accepts the same three status combinations as the jump step of the
                        // upload.
                        if (uiBldStatus == (Bootloader_BPEU2509.BLD_STATUS_APP_WORD | Bootloader_BPEU2509.BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == Bootloader_BPEU2509.BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            dtStart = System.DateTime.Now;
                            dtInterval = System.DateTime.Now;
                            UpdateStatusLog("Creating Back-Up ...", (byte)0);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;


                case eStateBackUp.eStateCreatingBackUp:
                    if (System.DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", (byte)0);
                        // +5 per second; over the 12 s wait, that is about 11 or 12 steps, leaving
                        // the bar near 55 to 60.
                        pbarLog.Value += 5;

                        dtInterval = System.DateTime.Now;
                    }
                    uiTickCounter++;

                    // Wait 
                    if (System.DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        // Moves on without sending anything; nothing checks the reply status
                        // during the wait.
                        eStateFwBackUp = eStateBackUp.eStateCheckBackUp;
                    }
                    break;


                case eStateBackUp.eStateCheckBackUp:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Logged when the status check is sent, before any reply has been checked.
                        UpdateStatusLog("Back-Up finished.", (byte)1);
                        UpdateStatusLog("Checking back-up...", (byte)0);

                        // Send message
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only plain READY confirms the back-up.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("Back-up is valid", (byte)1);

                            eStateFwBackUp = eStateBackUp.eStateReadFwRevisions;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;


                // ReceivedFwRevisions does not update uiBldStatus, so the READY test below sees
                // the status left by the previous check step.
                case eStateBackUp.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions ...", (byte)0);

                        // Send message
                        if (!ReadFwRevisions())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);

                            eStateFwBackUp = eStateBackUp.eStateBackUpFinished;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, (byte)1);

                            UpdateStatusLog(" Firmware Back-up done! ", (byte)1);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;

                // Reached only on a later call after finishing; it puts the back-up machine back
                // at its first step.
                case eStateBackUp.eStateBackUpFinished:
                    eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                    break;
            }                                            

            return true;
        }

        #endregion

        // Restore Firmware
        public bool RestoreFW()
        {
            // Mirrors BackUpFW with the restore command and a 10 s wait. It logs the revisions at
            // the end, but not a completion message.
            switch (eStateFwRestore)
            {
                case eStateRestore.eStateJumpToBldRestore:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // As in the back-up, this stays false, so status replies in this procedure
                        // are read with bytes 10 and 11 as a packet index.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", (byte)0);

                        // Send message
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
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            eStateFwRestore = eStateRestore.eStateRestoringFw;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            dtStart = System.DateTime.Now;
                            dtInterval = System.DateTime.Now;
                            UpdateStatusLog("Restoring firmware ...", (byte)0);
                            Thread.Sleep(10);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;


                case eStateRestore.eStateRestoringFw:
                    if (System.DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", (byte)0);
                        pbarLog.Value += 5;

                        dtInterval = System.DateTime.Now;
                    }
                    // The fixed wait here is 10 s, compared with 12 s for the back-up; the step
                    // moves to the check without sending anything.
                    uiTickCounter++;

                    // Wait 
                    if (System.DateTime.Now - dtStart > TimeSpan.FromMilliseconds(10000))
                    {
                        eStateFwRestore = eStateRestore.eStateCheckRestoredFw;
                    }
                    break;

                case eStateRestore.eStateCheckRestoredFw:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Restoring finished.", (byte)1);
                        UpdateStatusLog("Checking restored fw...", (byte)0);

                        // Send message
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                        }                        
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only plain READY confirms the restored firmware.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Restored firmware is valid", (byte)1);

                            eStateFwRestore = eStateRestore.eStateReadFwRevisions;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;


                case eStateRestore.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions", (byte)1);

                        // Send message
                        if (!ReadFwRevisions())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // As in the back-up, this tests the status left by the previous check
                        // step, because the revisions handler does not change uiBldStatus.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);

                            eStateFwRestore = eStateRestore.eStateRestoreFinished;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, (byte)1);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }
                    break;


                // Reached only on a later call after finishing; it returns the restore machine to
                // its first step.
                case eStateRestore.eStateRestoreFinished:

                    eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                    break;
            }

            return true;
        }

        // Hold in bootloader
        public bool HoldInBootloader()
        {
            // Repeats the hold command until a READY reply arrives or 20 s pass. A timeout here is
            // not a failure: the status goes back to eNoReply and the command is resent on the
            // next tick.
            switch (eStateHoldinBtl)
            {
                case eStateHold.eStateHoldInit:
                    // Sends nothing in this step; it only records the start times, so the first
                    // command goes out on the next tick.
                    UpdateStatusLog("Trying to hold bootloader...", 0);
                    dtStart = System.DateTime.Now;
                    dtInterval = System.DateTime.Now;
                    eStateHoldinBtl = eStateHold.eStateTryToHold;
                    break;

                case eStateHold.eStateTryToHold:

                    if (System.DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", (byte)0);
                        pbarLog.Value += 5;
                        dtInterval = System.DateTime.Now;
                    }

                    // Wait 
                    if (System.DateTime.Now - dtStart > TimeSpan.FromMilliseconds(20000))
                    {
                        // The rest of this tick still runs after the limit is reached, so one more
                        // hold command can go out before the tick handler stops.
                        eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        UpdateStatusLog("  Device is not bootload mode !", 1);
                    }


                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Send message
                        if (!HoldUpInBootloader())
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                        else
                        {
                            // A dot is logged for each hold command sent, so the log grows by
                            // roughly one dot per attempt.
                            UpdateStatusLog(".", (byte)0);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // The hold timeout is 20 ms, which BldTimeout turns into 0 ticks, so
                            // the flag is raised on the first 100 ms tick and the command is then
                            // resent.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only plain READY ends the hold early; any other status fails the action.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("  Device is in bootload mode", (byte)1);
                            UpdateStatusLog(Messages.sStatusSucces, (byte)1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, (byte)1);
                            return false;
                        }
                    }

                    break;
                case eStateHold.eStateHoldFinished:

                    break;
            }

            return true;
        }

        #region "BOOTLOADER COMMANDS"
        // Wait for reply for sending command
        public byte WaitForReply()
        {
            // Moves to eReplyRxed only if a reply is pending and bMsgRxedSuccesfully is set;
            // otherwise the status becomes eWaitForReply. The byte value is cast back to the enum
            // by the callers.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }

            return (byte)eReplyStatus;
        }

        // Send command
        public bool BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, ushort uiBldTimeout)
        {
            // While a reply is pending, nothing is sent and false is returned; the state machines
            // call this only in the eNoReply branch, so in practice it transmits.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
            else
            {
                // Set before transmitting, so ReceivedBldReply already accepts a reply that
                // arrives during the call.
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_BPEU2509.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // The timeout is armed only after a successful transmit, starting the tick
                    // count from zero.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, uiBldTimeout);
                    return true;
                }
                else
                {
                    // Every step except writing returns false on this value; the write step resets
                    // it to eNoReply and retries.
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
        }


        /// <summary>
        /// Uses the same pending guard as BldCommand, but sends a channel read, ignores its result
        /// and always arms a 1000 ms (10 tick) timeout; the reply is expected through
        /// ReceivedFwRevisions.
        /// </summary>
        public bool BldCommand2()
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 0x00000006, 0);
                BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                return true;
            }
        }

        /// <summary>
        ///  Bootloader command for jump to application
        /// </summary>
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        ///  Bootlloader command for jump to bootloader
        /// </summary>
        public bool JumpToBld()
        {
            // Sent with packet number 0 and an empty payload; the status in the reply decides
            // whether the jump step succeeds.
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        ///  Bootlloader command for jump to bootloader and Backup firmware
        /// </summary>
        public bool JumpToBldAndBackUp()
        {
            // One command both enters the bootloader and starts the back-up; the back-up jump step
            // checks the reply to it.
            return BldCommand(BLD_BACK_UP, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        ///  Bootlloader command for jump to bootloader and Restore firmware
        /// </summary>
        public bool JumpToBldAndRestore()
        {
            // One command both enters the bootloader and starts the restore; the restore jump step
            // checks the reply to it.
            return BldCommand(BLD_RESTORE, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        ///  Bootlloader command for reading status and device info
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public bool HoldUpInBootloader()
        {
            // 1000 / 50 gives 20 ms, and BldTimeout's integer division gives 20 / 100 = 0 ticks,
            // so this command times out after the first 100 ms timeout tick.
            return BldCommand(BLD_HOLD_UP, 0, new byte[0], (BLD_COMMAND_TIMEOUT_MS / 50));
        }

        /// <summary>
        ///  Command for reading firmware revisions
        /// </summary>
        public bool ReadFwRevisions()
        {
            return BldCommand2();
        }

        /// <summary>
        ///  Received reply from bootloader
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Accepted only while a reply is pending; otherwise the data is ignored and false is
            // returned. The array must hold at least 12 bytes.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // The status is big-endian in bytes 8 and 9; for example, 0x80, 0x01 gives 0x8001,
                // which is APP_WORD | READY.
                uiBldStatus = (ushort)((ushort)(baRxData[8] << 8) + (ushort)(baRxData[9]));
                if (!bStatusOnlyReply)
                {
                    uiLastPacketIdx = ((ushort)((ushort)(baRxData[10] << 8) + (ushort)(baRxData[11])));
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    // Version bytes are stored only in this branch, which the upload info step
                    // selects.
                    bBldMajorVer = (baRxData[10]);
                    bBldMinorVer = (baRxData[11]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///  Received fw revisions from bootloader
        /// </summary>
        public bool ReceivedFwRevisions(string sFwRev)
        {
            // Marks a reply as received even when no command is pending, and leaves uiBldStatus
            // unchanged.
            eReplyStatus = (eBldMsgStatus.eReplyRxed);
            sAllFwRevisions = sFwRev;
            return true;
        }

        /// <summary>
        ///  Received reply from bootloader
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Reads the same status field as ReceivedBldReply, but always reads a packet index,
            // whatever bStatusOnlyReply says.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((ushort)(baRxData[8] << 8) + (ushort)(baRxData[9]));
                // The top bit of byte 10 is masked off; for example, 0x81, 0x05 gives 0x0105,
                // which is 261.
                uiLastPacketIdx = ((ushort)((ushort)((baRxData[10] & 0x7F) << 8) + (ushort)(baRxData[11])));
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///  Bootlloader command for clear flash
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        ///  Bootloader command for writing a packet to flash memory
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // The packet number is the hex line index, and the payload is that line's bytes
            // exactly as read.
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, BLD_COMMAND_TIMEOUT_MS);
        }
        #endregion

        #region "CHECK SUM CALCULATIONS"
        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0 and no final XOR, processed most significant
        /// bit first over the first datalength bytes. A datalength of 0 returns 0, and the single
        /// byte 0x01 gives 0x07.
        /// </summary>
        public int CRC8(byte[] data, Int32 datalength)
        {
            int i;
            byte j;
            int crc = 0;

            for (i = 0; i < datalength; i++)
            {
                crc = crc ^ (data[i] & 0xFF);
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                        crc = crc << 1;
                }
                // Bits shifted above bit 7 never affect the 0x80 test, so masking once per byte
                // keeps the result in 0 to 255.
                crc = crc & 0xFF;
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF and no final XOR, processed most
        /// significant bit first; a datalength of 0 returns 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, Int32 datalength)
        {
            int i;
            byte j;
            int crc = 0xFFFF;

            for (i = 0; i < datalength; i++)
            {
                crc = crc ^ ((data[i] << 8) & 0xFF00); ;
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x1021;
                    }
                    else
                        crc = crc << 1;
                }
            }
            // Bits above bit 15 build up in the int but never affect the 0x8000 test, and this
            // cast drops them.
            return (UInt16)crc;
        }
        #endregion

        #region "FOR GUI INTERFACE"
        // Form update
        public void UpdateStatusLog(string text, byte new_line)
        {
            // A new_line value of 1 ends the line; any other value leaves it open, which lets a
            // step log "X..." and later finish the same line with the success or failure text.
            if (new_line == 1)
            {
                text = text + System.Environment.NewLine;
            }
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Runs an empty delegate synchronously at ApplicationIdle priority, so queued work of
            // higher priority, such as rendering, is processed before the call returns.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                    new Action(delegate { }));
        }
        #endregion

        #region "FOR BOOTLOADING COMMAND TIME OUT"
        /// <summary>
        /// Arming converts milliseconds to whole 100 ms ticks, resets the count and starts the
        /// timer; disarming stops the timer and clears the flag, but leaves the count as it is.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // Integer division truncates; for example, 1000 ms gives 10 ticks and 150 ms gives
                // 1 tick.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16((tmrBldCmdTimeOut.Interval.Milliseconds)));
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

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;

            // Strictly greater than, so a limit of n ticks raises the flag on tick n + 1; the
            // timer then stops itself until BldTimeout arms it again.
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
