/*
 * Drives a device's bootloader over a serial link through four step-by-step jobs chosen by an
 * action code: uploading a hex file, backing up the firmware, restoring it, and holding the device
 * in its bootloader. StartFWUpload resets the chosen state machine and enables a 1 ms
 * DispatcherTimer. Each tick runs one step of UploadFW, BackUpFW, RestoreFW or HoldInBootloader,
 * and the loop stops on failure or completion. Each step sends a command through BldCommand or
 * BldCommand2 and then watches eReplyStatus, which the public Received* methods move to eReplyRxed
 * when a reply arrives; a second 100 ms timer sets a timeout flag if no reply comes. Progress and
 * results go to a TextBox, ProgressBar and Button supplied by the owner, so all of this runs on
 * the dispatcher thread that created the object.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GardeRex_Devices;
using WelviNix;
using System.Windows;

namespace JalraRen.BPEU2510
{
    //--------------------------------------------------------------------------
    // Class of Bootloader_BPEU2510
    //--------------------------------------------------------------------------
    public class Bootloader_BPEU2510
    {
        /// <summary>
        /// Handshake state of the single command in flight. BldCommand sends only when it is not
        /// eWaitForReply, ReceivedBldReply and ReceivedBldPacket accept a reply only while it is
        /// eWaitForReply, and every state machine branches on it.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply,           // nothing has been sent yet or needed to reset
            eWaitForReply,      // waiting for the reply
            eReplyRxed,         // reply is recieved
            /// <summary>
            /// Set by BldCommand when the serial send reports failure; the state branches test only
            /// the other three values, so callers act on BldCommand's false return instead.
            /// </summary>
            eTxError,           // sending has been failed
        }


        // Bootloader commands
        // Upper Bits
        public const ushort BLD_JUMP_TO_BLD = 0x0080;


        /// <summary>
        /// Control words sent as uiBootControl by the command helpers: JumpToBld and JumpToApp both
        /// send BLD_JUMP_TO_BLD, JumpToBldAndBackUp sends BLD_BACK_UP, JumpToBldAndRestore sends
        /// BLD_RESTORE and GetBldStatusAndInfo sends BLD_BOOT_CONTROL.
        /// </summary>
        public const ushort BLD_RESTORE = 0x0010;
        public const ushort BLD_BACK_UP = 0x0008;
        public const ushort BLD_BOOT_CONTROL = 0x0004;  // replaced by Jump to Bootloader Telegram
        // Lower Bits
        public const ushort BLD_WRITE_PAGE = 0x0002;
        /// <summary>
        /// BLD_CLEAR_FLASH is sent by ClearFlash, and BLD_WRITE_PAGE is sent by WriteDataToFlash
        /// together with the packet index and data.
        /// </summary>
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// BLD_HOLD_UP sets all eight low bits rather than a single flag; HoldUpInBootloader sends
        /// it with a 20 ms timeout.
        /// </summary>
        public const ushort BLD_HOLD_UP = 0x00FF;

        // Bootloader status
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// Status bits as parsed from bytes 8 and 9 of a reply. The state machines compare the
        /// whole word for equality, so READY is accepted alone. The jump steps also accept READY
        /// with NO_APP (0x0005) or with APP_WORD (0x8001). READY combined with any other flag, such
        /// as 0x0003, counts as failure.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BACK_UP_FAIL = 0x20;
        public const ushort BLD_STATUS_RESTORE_FAIL = 0x40;

        //Upper Bits
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        /// <summary>
        /// APP_WORD is the top bit of the status word, so READY combined with it reads as 0x8001.
        /// </summary>
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;

        // Extra 
        public const ushort BLD_JMP_TO_BLD_KEY = 13141; // 0x3355, 13,141
        public const ushort BLD_CLEAR_FLASH_KEY = 42330; // 0xA55A,  42330

        /// <summary>
        /// Action codes passed to StartFWUpload and kept in bAction; tmrUpload_Tick reads the same
        /// value on every tick to pick which of the four state machines to advance, and any other
        /// value makes StartFWUpload return false.
        /// </summary>
        public const byte BLD_ACTION_UPLOAD = 0;
        public const byte BLD_ACTION_BACKUP = 1;
        public const byte BLD_ACTION_RESTORE = 2;
        public const byte BLD_ACTION_HOLD = 3;

        /// <summary>
        /// BldTimeout divides this by the 100 ms interval of the timeout timer: 1000 / 100 = 10
        /// ticks. The flag is set on the eleventh tick, about 1.1 s after the send.
        /// </summary>
        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000;
        //--------------------------------------------------------------------------
        // Variables
        //--------------------------------------------------------------------------
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One ASCII hex record per element. Its Length becomes uiTotalPacketCount, and element i
        /// is sent as packet i in the write state, so OpenHexFile must succeed before an upload is
        /// started.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        /// <summary>
        /// Filled by OpenHexFile from the binary reader and handed back to GetBytes, so the
        /// app-info read uses the same addressing mode as the image.
        /// </summary>
        public Boolean hexformat_32bit = false;

        private byte _bDevAddr;
        /// <summary>
        /// Set only through bPacketSize and only printed in the log; the packet contents come from
        /// the hex lines.
        /// </summary>
        private byte _bPacketSize;
        private ushort _bPageSize = 0x400;

        /// <summary>
        /// WaitForReply promotes a pending command to eReplyRxed only while this is true.
        /// </summary>
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Last status word parsed by ReceivedBldReply or ReceivedBldPacket. ReceivedFwRevisions
        /// does not update it, so the revision steps see the value left by the preceding status
        /// check.
        /// </summary>
        private ushort uiBldStatus;
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private ushort uiLastPacketIdx;
        /// <summary>
        /// Cleared by BreakUpload; the write state checks it after each step and diverts to
        /// eStateBreakUpload when it is false.
        /// </summary>
        private bool _bUploadEnabled;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick when the tick budget runs out and cleared by BldTimeout;
        /// every waiting branch treats true as no reply.
        /// </summary>
        private bool bBldCmdTimeOuted;
        /// <summary>
        /// When true, ReceivedBldReply also copies bytes 10 and 11 into the bootloader version. The
        /// jump steps set it false; the upload info step sets it true, and it stays true for the
        /// later upload states.
        /// </summary>
        private bool bStatusOnlyReply = true;
        /// <summary>
        /// Text handed to ReceivedFwRevisions, printed by the revision steps of backup and restore.
        /// </summary>
        private string sAllFwRevisions = "";

        /// <summary>
        /// uiBldCmdTimeOut is the tick budget computed by BldTimeout, and uiBldCmdTimeOutTickCnt
        /// counts 100 ms ticks against it.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt;
        private ushort uiBldCmdTimeOut;
        /// <summary>
        /// Named values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        //buildInfo
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        private byte _bFWrevBuild;

        // Upload state machine 
        private ushort uiPacketIdx;
        /// <summary>
        /// Number of hex lines; the write loop ends when the packet index reaches this value minus
        /// one.
        /// </summary>
        private ushort uiTotalPacketCount;
        /// <summary>
        /// uiRepeatPacketCnt counts failed attempts for the current packet and aborts the upload
        /// once it exceeds 2; uiRepeatedPacketSum totals those attempts over all packets for the
        /// final log line.
        /// </summary>
        private ushort uiRepeatPacketCnt;
        private ushort uiRepeatedPacketSum;
        /// <summary>
        /// Truncated progress bar value at the moment writing begins; the write state spreads the
        /// rest of the bar, up to 100, across the packets.
        /// </summary>
        private ushort uiProgressVal;
        /// <summary>
        /// dtStart marks when a timed wait began, and dtInterval marks when the last progress dot
        /// was logged. The erase, backup, restore and hold waits all share both fields.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;
        /// <summary>
        /// Selected action code; it decides which state machine tmrUpload_Tick advances on each
        /// tick.
        /// </summary>
        private byte bAction;

        /// <summary>
        /// Handshake cycle: a state sends while eNoReply and checks for a timeout while
        /// eWaitForReply. On eReplyRxed it tests uiBldStatus and resets this to eNoReply before
        /// moving on.
        /// </summary>
        public eBldMsgStatus eReplyStatus;      // nothing has been sent yet or needed to reset

        // GUI Timers
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// tmrBldCmdTimeOut measures command timeouts, while tmrUpload drives the state machines.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;
        /// <summary>
        /// These UI elements must be assigned by the owner before a run starts, because the state
        /// machines and UpdateStatusLog use them directly.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;




        //--------------------------------------------------------------------------
        // Firmware upload state machine  and functions
        //--------------------------------------------------------------------------
        static eStateUpload eState;
        /// <summary>
        /// The current-state fields of all four machines are static, so every instance of this
        /// class shares them; there is one such field per action.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            /// <summary>
            /// eStateClearFlash sends the erase command; eStateClearingFlash then waits out the
            /// erase before polling the status again.
            /// </summary>
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            /// <summary>
            /// Entered from the write state when bUploadEnabled is false; its step logs a message
            /// and returns false, which ends the tick loop.
            /// </summary>
            eStateBreakUpload,
            eStateUploadFinished,
        }
        //--------------------------------------------------------------------------
        // Firmware backup state machine  and functions
        //--------------------------------------------------------------------------
        static eStateBackUp eStateFwBackUp;
        private enum eStateBackUp
        {
            eStateJumpToBldBackUp,
            /// <summary>
            /// Timed 12 s wait while the device builds the backup; no command is sent during it.
            /// </summary>
            eStateCreatingBackUp,
            eStateCheckBackUp,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateBackUpFinished,
        }
        //--------------------------------------------------------------------------
        // Firmware restore state machine  and functions
        //--------------------------------------------------------------------------

        static eStateRestore eStateFwRestore;
        private enum eStateRestore
        {
            eStateJumpToBldRestore,
            /// <summary>
            /// Timed 10 s wait, after which the restored image is checked with a status query.
            /// </summary>
            eStateRestoringFw,
            eStateCheckRestoredFw,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateRestoreFinished,
        }
        //--------------------------------------------------------------------------
        // Hold in bootloader state machine  and functions
        //--------------------------------------------------------------------------
        static eStateHold eStateHoldinBtl;
        private enum eStateHold
        {
            /// <summary>
            /// eStateTryToHold keeps resending the hold command until a READY reply arrives or 20 s
            /// pass.
            /// </summary>
            eStateHoldInit,
            eStateTryToHold,
            eStateHoldFinished,
        }

        /// <summary>
        /// Creates both timers stopped and wires their handlers; StartFWUpload enables them for a
        /// run.
        /// </summary>
        public Bootloader_BPEU2510()
        {
            // GUI timers
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // With a 1 ms interval, the next step follows almost at once, because the tick handler
            // restarts this timer after every step that is not final.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // For a DispatcherTimer, Start enables it and setting IsEnabled to false stops it
            // again, so the timer ends up idle until StartFWUpload.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // 100 ms is the unit BldTimeout divides by. The Milliseconds part of this interval
            // must stay nonzero, or that division throws.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;



            // Starts enabled so that the write loop runs until BreakUpload clears it.
            bUploadEnabled = true;
        }

        public byte bDevAddr { get => _bDevAddr; set => _bDevAddr = value; }
        public byte bPacketSize { get => _bPacketSize; set => _bPacketSize = value; }
        public ushort bPageSize { get => _bPageSize; set => _bPageSize = value; }
        public bool bUploadEnabled { get => _bUploadEnabled; set => _bUploadEnabled = value; }
        public byte bFWrevMinor { get => _bFWrevMinor; set => _bFWrevMinor = value; }
        public byte bFWrevMajor { get => _bFWrevMajor; set => _bFWrevMajor = value; }
        public byte bFWrevBuild { get => _bFWrevBuild; set => _bFWrevBuild = value; }


        //--------------------------------------------------------------------------
        // Hex file handling functions
        // Parse hexfile and get information from app_info info
        //--------------------------------------------------------------------------
        public bool OpenHexFile(String filename, out string sAppInfo)
        {

            // load file contents to the class public array
            ZennoTec.BinaryFile LoadBinaryFile = new ZennoTec.BinaryFile();


            // Both readers must succeed: the line reader supplies the packets and the binary
            // reader the image the app info is read from. A false from the line reader skips the
            // binary read. Whichever reader runs still assigns its out argument, so the public
            // arrays can be replaced even when this method returns false.
            if (LoadBinaryFile.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) == true
                && LoadBinaryFile.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, 0xFFFFFFFF) == true)
            {
                // get FW revision bytes

                byte[] baBldInfo = LoadBinaryFile.GetBytes(baHexFileAsBinary, 0x3EE04C, 16, hexformat_32bit);  // 0x3EE04C = APP_INFO_ADDR in bpeu2510 flash map
                // Major, minor and build are taken from bytes 5, 7 and 9 of the block read at
                // 0x3EE04C.
                bFWrevMajor = baBldInfo[5];
                bFWrevMinor = baBldInfo[7];
                bFWrevBuild = baBldInfo[9];
                // The date line prints bytes 17 and 16 separated by dots, then bytes 14 and 15
                // joined. Each is printed in hex without padding, so 0x05 appears as 5.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + System.Environment.NewLine +
                           "    Firmware Date      : " + baBldInfo[17].ToString("X") + "." + baBldInfo[16].ToString("X") + "." + baBldInfo[14].ToString("X") + baBldInfo[15].ToString("X") + 
System.Environment.NewLine + System.Environment.NewLine;
                return true;
            }
            // Returned whenever either reader fails, so the message also covers files that could
            // not be read.
            sAppInfo = "No Application Info in hex file";
            return false;
        }
       

        /// <summary>
        /// Starts one action on device bAddress. It stores the address and action, resets that
        /// action's state machine and eReplyStatus, and enables both timers; the first tmrUpload
        /// tick then runs the first step. For an unknown action it returns false without enabling
        /// anything.
        /// </summary>
        public bool StartFWUpload(byte bAddress, byte bRequiredAction)
        {
            bDevAddr = bAddress;
            bAction = bRequiredAction;
            if (bAction == BLD_ACTION_UPLOAD)
            {
                eState = eStateUpload.eStateJumpToBld;
                // Re-arms the write loop in case an earlier BreakUpload cleared the flag.
                bUploadEnabled = true;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;
                // Reads the hex line count, so OpenHexFile must have filled baHexFileAsString
                // first. The retry counters and packet index start from zero for each upload.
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

            return false;
        }


        /// <summary>
        /// Stops a run from the UI: it disables both timers so no further step runs, clears
        /// bUploadEnabled and rewinds the upload machine to its first state. The backup, restore
        /// and hold states are left alone; StartFWUpload resets them on the next start.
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

        /*
         Uploading up the new firmware state machine
        */
        private void tmrUpload_Tick(object sender, EventArgs e)
        {

            // The timer is stopped before the step, so a slow step, such as the 3 s sleep after
            // the jump, is not followed by queued ticks. It is restarted only when the step
            // succeeded and the run has not finished.
            tmrUpload.Stop();

            if (bAction == BLD_ACTION_UPLOAD)
            {
                // A false from the state machine ends the run: the timer is disabled and a general
                // failure message is logged after the machine's own failure line.
                if (!UploadFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("New firmware upload process failed...", 0);
                    tmrUpload.Stop();
              
                    return;
                }
                // Finished is tested right after the step that set it. The loop therefore halts
                // before the Finished case runs, and that case would otherwise rewind the machine.
                if (eState == eStateUpload.eStateUploadFinished) // eState 7
                {

                    tmrUpload.Stop();
                   
                    return;
                }

                // Continues the loop; the next step runs after the 1 ms interval.
                tmrUpload.Start();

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


                if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished) // eState 5
                {

                    tmrUpload.Stop();
                  
                    return;
                }

                tmrUpload.Start();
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
                if (eStateFwRestore == eStateRestore.eStateRestoreFinished) // eState 5
                {
                    tmrUpload.Stop();

                  
                    return;
                }

                tmrUpload.Start();
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                // The hold path adds no message of its own on failure, because HoldInBootloader
                // logs its failure line before returning false.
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
                tmrUpload.Start();
            }


        }
        //--------------------------------------------------------------------------
        // main upload state machine
        //--------------------------------------------------------------------------
        public bool UploadFW()
        {

            // Runs one upload step. Each sending state has three branches on eReplyStatus: send
            // when eNoReply, fail on a timeout while eWaitForReply, and check uiBldStatus when
            // eReplyRxed. Returning false ends the run, and returning true lets the next tick
            // continue.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Progress restarts at zero, and the break button stays locked until the
                        // erase has completed.
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Stops any running timeout and clears a stale timeout flag before the
                        // first command, since the timer enabled by StartFWUpload may already have
                        // set it.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is read for its status word only; no version bytes are
                        // taken from it.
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
                        // bBldCmdTimeOuted is set by the timeout timer when no reply came within
                        // the command's budget; for the 1000 ms commands that is about 1.1 s.
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The jump reply is accepted as 0x0001, 0x0005 or 0x8001, which is READY
                        // alone or READY with NO_APP or APP_WORD.
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s before the info request; no ticks, log
                            // updates or clicks are handled meanwhile.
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
                    // From here on, ReceivedBldReply also copies the bootloader version from each
                    // reply into bBldMajorVer and bBldMinorVer.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // This success message follows the send, not the reply; the reply branch
                        // logs success again.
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
                        else
                        {
                           
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only a bare READY (0x0001) is accepted here, unlike the jump step.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Adds half a percent for the info step; the erase dots add more
                            // before writing starts.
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

                        // A failed send returns false without a message of its own; tmrUpload_Tick
                        // then logs the general failure message.
                        if (!ClearFlash())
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
                        else
                        {
                          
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
                            // Starts the erase wait: dtStart times the 12 s total and dtInterval
                            // the one-second dots.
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
                    // About once a second a dot is logged and the bar moves by 0.5, so the 12 s
                    // wait adds roughly 6.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // No status is requested until 12 s have passed since the erase was
                    // acknowledged. Only then is the same info query sent and its reply awaited,
                    // and the dots keep coming in the meantime.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000)) //12 sec for nuvoton chip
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
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            else
                            {

                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Breaking becomes possible only once the write loop begins.
                                btnBreakUpload.IsEnabled = true;
                                // The truncated bar value becomes the base for write progress; for
                                // example, 0.5 from the info step plus 12 dots of 0.5 gives 6.5,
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
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

                        // Sends hex line uiPacketIdx with its index as the packet number. A failed
                        // send counts as a retry and leaves eNoReply, so the same packet is sent
                        // on the next tick. The third failure (count 3 > 2) aborts.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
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
                        if (bBldCmdTimeOuted == true)
                        {
                            // A timeout also counts as a retry of the same packet. eReplyStatus
                            // goes back to eNoReply so the next tick resends it, and the third
                            // retry aborts before the timeout is reset.
                            uiRepeatPacketCnt++;


                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first; a CRC failure below steps it back, so the
                        // same packet is sent again.
                        uiPacketIdx++;
                        // Retries of the packet just answered are added to the total logged at the
                        // end, and then the per-packet counter restarts, unless it is resent.
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)                            {
                            // The counter is not reset on a CRC failure, so send failures,
                            // timeouts and CRC failures of one packet all count toward the same
                            // limit.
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
                            // Any other status word ends the upload.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Progress = base + index × (100 − base) / (lines − 1). With base 6 and
                        // 101 lines, index 50 gives 6 + 50 × 94 / 100 = 53, and the final index
                        // 100 gives exactly 100. The double cast keeps the fraction, and the
                        // formula needs at least two lines.
                        pbarLog.Value = uiProgressVal + (uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // Checked after every write step, so a cleared bUploadEnabled takes effect
                    // before the next packet is sent.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // when the flow has been done
                    if (uiPacketIdx == uiTotalPacketCount-1)
                    {
           

           
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;
                case eStateUpload.eStateJumpToApp:
                    // This 100 ms pause runs on every tick in this state, including the waiting
                    // ticks, so each poll here blocks the UI for that long.
                    System.Threading.Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        // The device's reply must be a bare READY before the upload counts as
                        // done.
                        if (!JumpToApp())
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

                    // tmrUpload_Tick stops the loop as soon as eStateUploadFinished is set, so
                    // this rewind is reached only through a further direct call of UploadFW.
                    eState = eStateUpload.eStateJumpToBld;

                    break;

                case eStateUpload.eStateBreakUpload:
                    // Reached from the write state after bUploadEnabled was cleared. Returning
                    // false makes tmrUpload_Tick disable the timer and log its general failure
                    // message as well.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
         
                    return false;
            }
            return true;
        }
        //--------------------------------------------------------------------------
        // Backup state machine
        //--------------------------------------------------------------------------
        public bool BackUpFW()
        {

            // Runs one backup step. The sequence is: ask the device to jump to its bootloader and
            // back up, wait a fixed 12 s, confirm with a status query, then read the firmware
            // revisions.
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
                        // BLD_BACK_UP (0x0008) both enters the bootloader and requests the backup;
                        // its reply is accepted with the same three status words as the upload
                        // jump.
                        if (!JumpToBldAndBackUp())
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
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Starts the fixed backup wait and its dot clock.
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                            UpdateStatusLog("Creating Back-Up ...", 0);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateBackUp.eStateCreatingBackUp:
                    // Each dot adds 5 to the bar, so the 12 s wait adds about 60.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // No command is sent during the wait; after 12 s the machine moves to the
                    // check whatever the device is doing.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {

                        eStateFwBackUp = eStateBackUp.eStateCheckBackUp;

                    }
                    break;
                case eStateBackUp.eStateCheckBackUp:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Both messages are logged when the query is sent, before any reply has
                        // arrived.
                        UpdateStatusLog("Back-Up finished.", 1);
                        UpdateStatusLog("Checking back-up...", 0);
                        // bStatusOnlyReply is still false from the jump step, so this reply
                        // updates only uiBldStatus.
                        if (!GetBldStatusAndInfo())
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
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                    
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("Back-up is valid", 1);
                            eStateFwBackUp = eStateBackUp.eStateReadFwRevisions;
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
                case eStateBackUp.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions ...", 0);
                        // ReadFwRevisions sends a channel read through BldCommand2. Its answer
                        // arrives through ReceivedFwRevisions, which stores the text and marks the
                        // reply received without touching uiBldStatus.
                        if (!ReadFwRevisions())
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
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Because the revision reply leaves uiBldStatus unchanged, this test sees
                        // the READY from the check step.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eStateFwBackUp = eStateBackUp.eStateBackUpFinished;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            // Prints the revision text exactly as ReceivedFwRevisions stored it.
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
                    // Rewinds for a later run; tmrUpload_Tick stops on eStateBackUpFinished before
                    // this case runs.
                    eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                    break;
            }
            return true;
        }
        //--------------------------------------------------------------------------
        // Restore state machine
        //--------------------------------------------------------------------------
        public bool RestoreFW()
        {

            // Runs one restore step in the same order as the backup, with BLD_RESTORE (0x0010), a
            // 10 s wait and a check of the restored image before reading the revisions.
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
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eStateFwRestore = eStateRestore.eStateRestoringFw;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                            UpdateStatusLog("Restoring firmware ...", 0);
                            // Blocks the UI thread for 10 ms before the timed wait begins.
                            System.Threading.Thread.Sleep(10);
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
                        pbarLog.Value += 5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // The restore wait is 10 s rather than the 12 s of the backup and erase waits,
                    // so the bar gains about 50.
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
                        // bStatusOnlyReply is still false from the jump step here too, so only the
                        // status word is taken from the reply.
                        if (!GetBldStatusAndInfo())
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
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                    
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Restored firmware is valid", 1);
                            eStateFwRestore = eStateRestore.eStateReadFwRevisions;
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
                case eStateRestore.eStateReadFwRevisions:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Logged with a line break, unlike the matching backup message, so the
                        // later success appears on its own line.
                        UpdateStatusLog("Read Firmware revisions", 1);
                        if (!ReadFwRevisions())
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
                        else
                        {

                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // As in the backup, this sees the uiBldStatus left by the check step,
                        // since the revision reply does not change it.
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
        //--------------------------------------------------------------------------
        // Hold in bootloader state machine
        //--------------------------------------------------------------------------
        public bool HoldInBootloader()
        {

            // Polls the device with the hold command for up to 20 s and finishes as soon as a bare
            // READY reply arrives. The first step sends nothing; it only starts the clocks.
            switch (eStateHoldinBtl)
            {
                case eStateHold.eStateHoldInit:
                    UpdateStatusLog("Trying to hold bootloader...", 0);
                    dtStart = DateTime.Now;
                    dtInterval = DateTime.Now;
                    eStateHoldinBtl = eStateHold.eStateTryToHold;
                    break;
                case eStateHold.eStateTryToHold:
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;
                        dtInterval = DateTime.Now;
                    }

                    // After 20 s the state is set to finished, but the rest of this step still
                    // runs. A send or reply in the same tick can therefore log more messages
                    // before tmrUpload_Tick stops the loop.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(20000))
                    {
                        eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        UpdateStatusLog("  Device is not bootload mode !", 1);
                    
                    }

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // A failed send ends the hold attempt; a successful one leaves the machine
                        // waiting for a reply or timeout.
                        if (!HoldUpInBootloader())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {
                            // One dot per sent hold command, in addition to the once-a-second dots
                            // above.
                            UpdateStatusLog(".", 0);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            // A timeout here is not a failure: eReplyStatus returns to eNoReply
                            // and the next tick sends the hold command again, giving about one
                            // attempt per timer tick until 20 s pass.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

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
                            // Any reply other than a bare READY ends the hold attempt as a
                            // failure.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateHold.eStateHoldFinished:
                    // Nothing to do; tmrUpload_Tick stops the loop once this state is reached.
                    break;

            }
            return true;
        }

        //--------------------------------------------------------------------------
        // Wait for bootloader status function
        //--------------------------------------------------------------------------
        public byte WaitForReply()
        {
            // Returns the handshake state as a byte. It returns eReplyRxed (2) only when a command
            // is pending and bMsgRxedSuccesfully is set. Otherwise it forces and returns
            // eWaitForReply (1), even when the status was eNoReply or eTxError.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully == true)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return (byte)eReplyStatus;
            }

            eReplyStatus = eBldMsgStatus.eWaitForReply;
            return (byte)eReplyStatus;
        }



        //--------------------------------------------------------------------------
        // Bootloader command function
        //--------------------------------------------------------------------------
        public bool BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, ushort uiBldTimeout)
        {
            // Sends a command only when none is pending. While eWaitForReply it sends nothing,
            // calls WaitForReply and returns false, so false means either a failed send (eTxError)
            // or a command still pending.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // Set before the send, because ReceivedBldReply and ReceivedBldPacket accept a
                // reply only while the status is eWaitForReply.
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_BPEU2510.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // The timeout starts only after a successful send, using the caller's budget
                    // in milliseconds.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, uiBldTimeout);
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


        public bool BldCommand2()
        {
            // Same pending check as BldCommand, but it sends a channel read for channel 6 with a
            // fixed 1000 ms timeout. No send result is read, so it returns true whenever nothing
            // was pending.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 6, 0); //6 is FW rev letter for status only read
                BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                return true;
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }
        //--------------------------------------------------------------------------
        // Commands
        //--------------------------------------------------------------------------
        // Jump to the application 
        public bool JumpToApp()
        {
            // Sends BLD_JUMP_TO_BLD, the same control word, packet number 0 and empty data as
            // JumpToBld, so the two commands are identical on the wire.
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }
        // Jump to the bootloader
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
          
        }
        // Jump to the bootloader and back up 
        public bool JumpToBldAndBackUp() 
        {
            return BldCommand(BLD_BACK_UP, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }
        // Jump to the bootloader and restore 
        public bool JumpToBldAndRestore() 
        {
            return BldCommand(BLD_RESTORE, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }
        // Get bootloader version and other important info
        public bool GetBldStatusAndInfo()
        {
            // Sends BLD_BOOT_CONTROL (0x0004). Its reply supplies the status word and, when
            // bStatusOnlyReply is true, the bootloader version.
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }
        // Hold up in bootloader functions
        public bool HoldUpInBootloader()
        {
            // BldTimeout turns 20 ms into 20 / 100 = 0 ticks, so the first 100 ms timer tick
            // already flags a timeout. HoldInBootloader then sends the command again.
            return BldCommand(BLD_HOLD_UP, 0, new byte[0], 20);
        }
        // Read Firmware revisions
        public bool ReadFwRevisions()
        {
            return BldCommand2();
        }
        //--------------------------------------------------------------------------
        // Received Bootloader write, back-up , restore reply function
        //--------------------------------------------------------------------------
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Accepts a reply only while a command is pending; otherwise it returns false and
            // leaves all state untouched. The status word is big-endian in bytes 8 and 9, so 0x80,
            // 0x01 gives 0x8001. The array needs at least 10 bytes, or 12 when the version is
            // read.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((ushort)(baRxData[8] << 8) + baRxData[9]);
           

                // With bStatusOnlyReply false, only the status is taken; when it is true, bytes 10
                // and 11 are stored as the bootloader major and minor version.
                if (bStatusOnlyReply == false)
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }

                // Third or second byte of app_info
                bBldMajorVer = baRxData[10];
                bBldMinorVer = baRxData[11];


                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }
        //--------------------------------------------------------------------------
        // Received Bootloader Fw Revisions reply function
        //--------------------------------------------------------------------------
        public bool ReceivedFwRevisions(string sFwRev)
        {
                // Unlike the other reply handlers, this accepts the text in any state and always
                // marks a reply as received; uiBldStatus stays as it was.
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                sAllFwRevisions = sFwRev;
           
                return true;
            
        }
        //--------------------------------------------------------------------------
        // Received Bootloader Packet received function
        //--------------------------------------------------------------------------
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same status parsing as ReceivedBldReply, without the version bytes; the reply is
            // ignored unless a command is pending.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((ushort)(baRxData[8] << 8) + baRxData[9]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }
        //--------------------------------------------------------------------------
        // Clear flash function
        //--------------------------------------------------------------------------
        public bool ClearFlash()
        {
            // The acknowledgement of this command arrives at once; whether the erase completed is
            // checked later, after the 12 s wait in eStateClearingFlash.
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        //--------------------------------------------------------------------------
        // Write data to flash function
        //--------------------------------------------------------------------------
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // The packet number and data travel in the same BldCommand frame as the BLD_WRITE_PAGE
            // control word.
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, BLD_COMMAND_TIMEOUT_MS);
        }
        //--------------------------------------------------------------------------
        // Calculate 1 byte CRC 
        //--------------------------------------------------------------------------
        public int CRC8(byte[] data, int datalength)
        {
            // CRC-8 over the first datalength bytes, MSB first, with polynomial 0x07, start value
            // 0 and no final XOR. For the single byte 0x01, seven shifts move it to 0x80; the
            // eighth gives 0x100 ^ 0x07 = 0x107, masked to 0x07. A datalength beyond data.Length
            // throws.
            int Crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                Crc ^= (data[i] & 0xFF);
                for (int j = 0; j < 8; j++)
                {
                    if ((Crc & 0x80) != 0)
                    {
                        Crc <<= 1;
                        Crc ^= 0x07;

                    }
                    else
                        Crc <<= 1;
                }

                // Bits shifted above bit 7 never reach the 0x80 test, so masking once per byte is
                // enough.
                Crc &= 0xFF;
            }
            return Crc;
        }
        //--------------------------------------------------------------------------
        // Calculate 2 byte CRC
        //--------------------------------------------------------------------------
        public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16 over the first datalength bytes, MSB first, with start value 0xFFFF,
            // polynomial 0x1021 and no final XOR. These are the parameters commonly known as
            // CRC-16/CCITT-FALSE.
            ushort Crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                // Each byte is XORed into the high byte of the register before its eight shift
                // steps.
                Crc = (ushort)(Crc ^ ((data[i] & 0xFF) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((Crc & 0x8000) != 0)
                    {
                        // The compound shift converts back to ushort, so the bit shifted out of
                        // bit 15 is dropped before the polynomial XOR.
                        Crc <<= 1;
                        Crc ^= 0x1021;

                    }
                    else
                        Crc <<= 1;
                }
            }
            return Crc;
        }


        //--------------------------------------------------------------------------
        // Update status log function
        //--------------------------------------------------------------------------
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only new_line equal to 1 adds a line break. With 0, the next text continues on the
            // same line, which is how a "..." prompt gets its result appended.
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbLog.AppendText(text);
            // Keeps the newest text visible. tbLog must be set, and this must run on the thread
            // that owns it.
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Invokes an empty delegate synchronously at ApplicationIdle priority. The call
            // therefore returns only after the dispatcher has handled queued work of higher
            // priority, such as rendering and input.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(() => { /*This is intentional*/ }));
        }
        //--------------------------------------------------------------------------
        // Tick counter function 
        //--------------------------------------------------------------------------
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling converts milliseconds to a tick budget by integer division, so 1000 ms
            // gives 10 and 20 ms gives 0; it then clears the flag and counter and starts the
            // timer. Disabling stops the timer and clears the flag but keeps the counter, which
            // the next enable resets.
            if (enable == true)
            {
                // Interval.Milliseconds is only the millisecond part of the interval (100 here),
                // not its total length.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / (Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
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
        //----------------------------------------------------------------------
        // GUI timer handler, called every 100 ms
        //----------------------------------------------------------------------
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {

            // Counts 100 ms ticks and sets the flag once the count exceeds the budget, so a budget
            // of 10 trips on the eleventh tick and a budget of 0 on the first. The timer then
            // stops itself, so the flag stays set until BldTimeout clears it.
            uiBldCmdTimeOutTickCnt++;
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }

        }

    }
}
