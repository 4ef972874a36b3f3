/*
 * Drives a device bootloader over a serial bus from a WPF window: it uploads a firmware image read
 * from a hex file, or asks the device to back up, restore or stay in its bootloader, and reports
 * progress in a TextBox and a ProgressBar. StartFWUpload records the action and enables a 1 ms
 * DispatcherTimer whose tick runs one step of the matching state machine (UploadFW, BackUpFW,
 * RestoreFW or HoldInBootloader). A step usually sends one command through BldCommand, and later
 * ticks watch two things: eReplyStatus, which the Received... methods set to eReplyRxed when a
 * reply is handed in, and bBldCmdTimeOuted, which a second 100 ms timer raises when no reply comes
 * in time. OpenHexFile has to run before an upload, because the upload sends the rows it loads as
 * packets.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Each instance holds the links to the UI controls and the timers, but the four state-machine
    /// positions are static fields, so starting an action on one instance resets the position that
    /// every instance sees. tbLog, pbarLog and btnBreakUpload must be assigned before any action
    /// starts, because the state machines write to them on the first tick.
    /// </summary>
    public class Bootloader_BPEU2510
    {
        /// <summary>
        /// Handshake for one command. eNoReply lets the next tick send, BldCommand moves it to
        /// eWaitForReply, a reply handler moves it to eReplyRxed, and the state machine sets it
        /// back to eNoReply once it has acted on the reply. eTxError marks a failed send. The
        /// numeric values matter because WaitForReply returns them cast to a byte.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        //Timer constants for backup and restore process
        private DateTime dtStart;
        /// <summary>
        /// Start time and last-dot time for the timed waits (flash clearing, back-up, restore,
        /// hold). Each phase sets both when it begins. A dot and a progress step are added whenever
        /// more than 1000 ms have passed since dtInterval, and the phase ends after a fixed span
        /// from dtStart.
        /// </summary>
        private DateTime dtInterval;
        /// <summary>
        /// Incremented on every tick of the timed waits and reset only when flash clearing starts.
        /// As a ushort it wraps back to 0 after 65535.
        /// </summary>
        private ushort uiTickCounter = 0;

        //Process constants
        private byte bAction = 0;
        public ulong hex_start_address = 0;
        /// <summary>
        /// Set by the binary file reader in OpenHexFile and passed to GetBytes when the application
        /// info block is read.
        /// </summary>
        public bool hexformat_32bit = false;

        #region Device global variables from PB2_topology.exe

        /// <summary>
        /// Whole image as bytes. Within this class it is read only in OpenHexFile, to pull out the
        /// application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet. StartFWUpload uses its length as the packet count, and the write
        /// state sends row uiPacketIdx as packet number uiPacketIdx. It is null until OpenHexFile
        /// has been called, so starting an upload before that throws NullReferenceException at the
        /// Length read.
        /// </summary>
        public byte[][] baHexFileAsString;
        private byte _bDevAddr = 0;

        //InCsharp_PB2Tool
        private bool bMsgRxedSuccesfully = false; // used to indicate reception of messages from the network
        /// <summary>
        /// Status word from the last bootloader reply, built high byte first from reply bytes 8 and
        /// 9. For example, bytes 0x80 and 0x01 give 0x8001, which is BLD_STATUS_APP_WORD |
        /// BLD_STATUS_READY. The state machines test it for exact equality, so any extra bit counts
        /// as a failure.
        /// </summary>
        private ushort uiBldStatus = 0;

        #endregion

        #region Bootloader features from serial2bus

        /// <summary>
        /// Written only through the bPacketSize property and logged after the upload reads the
        /// bootloader info.
        /// </summary>
        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;

        /// <summary>
        /// Filled from reply bytes 10 and 11 while bStatusOnlyReply is true, and logged in the
        /// upload's bootloader-info step.
        /// </summary>
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;
        /// <summary>
        /// Shared between the tick-driven state machines, BldCommand and the reply handlers.
        /// ReceivedBldReply and ReceivedBldPacket accept a reply only while this is eWaitForReply.
        /// </summary>
        public eBldMsgStatus eReplyStatus;

        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Chooses how ReceivedBldReply treats bytes 10 and 11: when true they are stored as the
        /// bootloader version. Every jump step sets it false. The upload sets it true from its
        /// bootloader-info step onward, and back-up and restore leave it false throughout.
        /// </summary>
        private bool bStatusOnlyReply = true;

        //Bootloader SureCross limitations
        //PollRate            0 6 18 44 83 136
        //TimeOut            10 50 200 400 600 800

        public const UInt16 BLD_COMMAND_TIMEOUT_MS = 1000;

        /// <summary>
        /// Command codes sent as the boot-control word through BldCommand. Each wrapper method
        /// further down passes one of them, and BLD_HOLD_UP is the command the hold action polls
        /// with.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x0080;
        public const UInt16 BLD_RESTORE = 0x0010;
        public const UInt16 BLD_BACK_UP = 0x0008;
        public const UInt16 BLD_BOOT_CONTROL = 0x0004;
        public const UInt16 BLD_WRITE_PAGE = 0x0002;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        public const UInt16 BLD_HOLD_UP = 0x00FF;

        /// <summary>
        /// Single-bit status flags, so combined states are bitwise ORs. For example,
        /// BLD_STATUS_NO_APP | BLD_STATUS_READY is 0x0005.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BACK_UP_FAIL = 0x0020;
        public const UInt16 BLD_STATUS_RESTORE_FAIL = 0x0040;

        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        //state enums
        private enum eStateUpload
        {
            /// <summary>
            /// Upload order: JumpToBld, GetBldInfo, ClearFlash, ClearingFlash, WriteFlash,
            /// JumpToApp, then UploadFinished. eStateBreakUpload is entered from the write state
            /// when bUploadEnabled is false.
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

        private enum eStateBackUp
        {
            /// <summary>
            /// Back-up order: send the back-up command, wait a fixed 12 s by the clock, ask for
            /// status, read the revision string, then finish.
            /// </summary>
            eStateJumpToBldBackUp,
            eStateCreatingBackUp,
            eStateCheckBackUp,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateBackUpFinished
        }

        // State variables for restore action
        private enum eStateRestore
        {
            /// <summary>
            /// Restore follows the back-up pattern, with the restore command and a fixed 10 s wait.
            /// </summary>
            eStateJumpToBldRestore,
            eStateRestoringFw,
            eStateCheckRestoredFw,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateRestoreFinished
        }

        //From beltupload.cc
        public const byte BLD_ACTION_UPLOAD = 0;
        /// <summary>
        /// Action codes stored in bAction. StartFWUpload and tmrUpload_Tick pick the state machine
        /// by them. Any other value makes StartFWUpload return false and leaves both timers
        /// untouched.
        /// </summary>
        public const byte BLD_ACTION_BACKUP = 1;
        public const byte BLD_ACTION_RESTORE = 2;
        public const byte BLD_ACTION_HOLD = 3;

        // State variables for hold action
        private enum eStateHold
        {
            /// <summary>
            /// Hold keeps polling the device from eStateTryToHold until it answers READY or 20 s
            /// pass. eStateHoldFinished stays set until StartFWUpload resets the state to
            /// eStateHoldInit.
            /// </summary>
            eStateHoldInit,
            eStateTryToHold,
            eStateHoldFinished
        }

        #endregion

        #region Bootloader BPEU2510 global variables

        /// <summary>
        /// Static, so this position is shared by every instance of the class. StartFWUpload resets
        /// the position for the chosen action before it enables the step timer.
        /// </summary>
        private static eStateUpload eState = eStateUpload.eStateJumpToBld;
        private static eStateBackUp eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
        private static eStateRestore eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
        private static eStateHold eStateHoldinBtl = eStateHold.eStateHoldInit;

        /// <summary>
        /// Readable names for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Step timer: each tick runs one state-machine step. DispatcherTimer ticks run on the UI
        /// thread, so a Thread.Sleep inside a step also freezes the window and delays the ticks of
        /// the timeout timer.
        /// </summary>
        public DispatcherTimer tmrUpload = new DispatcherTimer();

        //Timers
        public DispatcherTimer tmrBldCmdTimeOut = new DispatcherTimer();

        //UI elements
        public TextBox tbLog;
        /// <summary>
        /// Progress bar the state machines add to. The upload's write step sets it directly on a
        /// scale that ends at 100.
        /// </summary>
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        //Process control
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
        /// <summary>
        /// Cleared by BreakUpload. The upload's write state reads it on each tick, after handling
        /// any reply.
        /// </summary>
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        //Process variables
        private UInt16 uiPacketIdx = 0;
        /// <summary>
        /// Row count of baHexFileAsString cast to ushort, so more than 65535 rows would wrap.
        /// </summary>
        private UInt16 uiTotalPacketCount = 0;
        /// <summary>
        /// Failures of the current packet (send error, timeout or CRC-fail reply). The upload
        /// aborts once this passes 2, so a packet is tried at most three times. A reply that is not
        /// a CRC failure adds it to uiRepeatedPacketSum and clears it.
        /// </summary>
        private UInt16 uiRepeatPacketCnt = 0;
        /// <summary>
        /// Retries summed over the whole upload. It is logged when the index reaches the last
        /// packet position.
        /// </summary>
        private UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Whole-number progress at the moment writing starts. The write step spreads the span from
        /// this value up to 100 across the packets.
        /// </summary>
        private UInt16 uiProgressVal = 0;
        private bool _bUploadEnabled = false;
        /// <summary>
        /// Raised by tmrBldCmdTimeOut_Tick when the tick budget runs out, and cleared by
        /// BldTimeout. Steps in eWaitForReply check it on every tick.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        /// <summary>
        /// Tick budget: the timeout in milliseconds divided by the timeout timer's 100 ms interval.
        /// </summary>
        private UInt16 uiBldCmdTimeOut = 0;

        //Application Info
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;
        /// <summary>
        /// Revision text handed in through ReceivedFwRevisions. The back-up and restore revision
        /// steps log it.
        /// </summary>
        private string sAllFwRevisions = "";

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

        /// <summary>
        /// Wires both timer handlers. Calling Start and then setting IsEnabled to false leaves each
        /// timer stopped, because IsEnabled on a DispatcherTimer mirrors Start and Stop. Nothing
        /// runs until StartFWUpload enables the timers again. bUploadEnabled starts out true.
        /// </summary>
        public Bootloader_BPEU2510()
        {
           tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
           // A 1 ms interval lets steps follow each other as fast as the dispatcher allows. The
           // pace is set mainly by reply waits and the timed waits.
           tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
           tmrUpload.Start();
           tmrUpload.IsEnabled = false;

           tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
           // 100 ms is the unit BldTimeout divides every timeout by, so all timeouts are counted
           // in whole 100 ms ticks.
           tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
           tmrBldCmdTimeOut.Start();
           tmrBldCmdTimeOut.IsEnabled = false;

           bUploadEnabled = true;
        }

        #region FW Upload

        ///Read raw binary of active page
        public Boolean OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] baAppInfo;
            Boolean valid;

            // Reads the file twice. The first read takes text rows, which become the upload
            // packets. The second, done only when the text read returns true, takes the binary
            // image and the 32-bit format flag.
            BinaryFile bin = new BinaryFile(); // Convert to ascii hex array
            if (bin.ReadBinaryFileAsText(filename, out baHexFileAsString) != false)
            {
                bin.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // Takes 0x10 bytes starting at address 0x3EDFEC of the image. The revision is read
                // from bytes 5, 7 and 9 of this block.
                baAppInfo = bin.GetBytes(baHexFileAsBinary, 0x3EDFEC, 0x10, hexformat_32bit);
                bFWrevMajor = baAppInfo[5];     // Not available in binary 32-bit intel hex
                bFWrevMinor = baAppInfo[7];     // Not available in binary 32-bit intel hex
                bFWrevBuild = baAppInfo[9];     // Not available in binary 32-bit intel hex
                // Revision bytes are printed in decimal. Date bytes are printed in hex without
                // padding, so 0x05 shows as 5 and 0x12 as 12. Byte 17 comes first, then byte 16,
                // then bytes 14 and 15 run together with no separator.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + Environment.NewLine +
                    "    Firmware Date      : " + baAppInfo[16 + 1].ToString("X") + "." + baAppInfo[16].ToString("X") + "." + baAppInfo[14].ToString("X") + baAppInfo[15].ToString("X") + Environment.NewLine +
                    Environment.NewLine;
                valid = true;
            }
            else
            {
                // An out parameter must be assigned on every path, so the failure path also
                // supplies a message.
                sAppInfo = "No Application Info in hex file";
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Records the address and action, resets the chosen state machine to its first state,
        /// clears eReplyStatus and enables both timers, then returns true. An unknown action
        /// returns false and starts nothing. Only the upload branch resets the packet counters and
        /// reads baHexFileAsString.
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
                tmrBldCmdTimeOut.IsEnabled = true;

                eReplyStatus = eBldMsgStatus.eNoReply;
                uiTotalPacketCount = (ushort)baHexFileAsString.Length;      //Number of packets in hex file

                //Reset Process control status counters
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
        /// Disables both timers at once, so no further step runs. It resets only the upload
        /// position, logs the interruption and returns true in every case.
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
        /// Runs one step of the selected bootloader action
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a long step, such as the 3 s sleep, from overlapping
            // with the next tick. Restarting at the end means the 1 ms interval counts from the
            // end of each step. A false result or a finished state leaves the step timer stopped;
            // the timeout timer is not touched here.
            tmrUpload.Stop();

            if (bAction == BLD_ACTION_UPLOAD)
            {
                if (UploadFW() != true)
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("New firmware upload process failed...", 0);
                    tmrUpload.Stop();
                }
                else
                {
                    if (eState == eStateUpload.eStateUploadFinished )
                        tmrUpload.Stop();
                    else
                        tmrUpload.Start();
                }
            }
            
            else if (bAction == BLD_ACTION_BACKUP)
            {
                if (BackUpFW() != true)
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware back-up process failed...", 0);
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished)
                        tmrUpload.Stop();
                    else
                        tmrUpload.Start();
                }
            }

            else if (bAction == BLD_ACTION_RESTORE)
            {
                if (RestoreFW() != true)
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware restore process failed...", 0);
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateFwRestore == eStateRestore.eStateRestoreFinished)
                        tmrUpload.Stop();
                    else
                        tmrUpload.Start(); 
                }
            }
            
            else if (bAction == BLD_ACTION_HOLD)
            {
                // A failed hold step stops here without a log line, because HoldInBootloader
                // writes its own failure message.
                if (HoldInBootloader() != true)
                {
                    tmrUpload.IsEnabled = false;
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateHoldinBtl == eStateHold.eStateHoldFinished)
                        tmrUpload.Stop();
                    else
                        tmrUpload.Start();
                }
            }
            
        }

        /// <summary>
        /// State machine by upload state
        /// </summary>
        public bool UploadFW()
        {
            // Each call performs one step. Command states share a pattern: in eNoReply the command
            // is sent; in eWaitForReply the upload fails once bBldCmdTimeOuted is set; in
            // eReplyRxed uiBldStatus is checked, and only the expected value moves the state on
            // and clears eReplyStatus. A false return aborts the action in tmrUpload_Tick.
            switch (eState)
            {
                //Jump to bootloader
                case eStateUpload.eStateJumpToBld:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;   //It is not possible to break firmware upload after jump to bootloader
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        // StartFWUpload enables the timeout timer before any command is sent, so
                        // it may be counting down a stale budget. This call stops it and clears
                        // the flag until BldCommand arms a fresh timeout.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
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
                        // Accepts exactly READY, APP_WORD | READY (0x8001) or NO_APP | READY
                        // (0x0005). A status of 0x0003 (READY plus CRC_FAIL), for example, fails.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread, and with it both timers, for 3 s before the
                            // next step can run.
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

                    // Set before the status request is sent, so ReceivedBldReply reads the
                    // bootloader version from bytes 10 and 11 of this reply.
                    bStatusOnlyReply = true;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);

                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Logged as soon as the request is sent, before any reply has arrived.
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

                            // Progress after this step is 0.5, because the jump step reset the bar
                            // to 0.
                            pbarLog.Value += 0.5;   //2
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

                        // A send failure aborts here without a log line of its own; tmrUpload_Tick
                        // adds the general failure message.
                        if (!ClearFlash())
                            return false;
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

                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Begins the fixed wait in eStateClearingFlash, timed from dtStart.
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

                    // For the first 12 s after dtStart no command goes out; each second only adds
                    // a dot and 0.5 progress. After that, the step polls for status like the other
                    // command states until READY arrives.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;   //18
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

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
                                btnBreakUpload.IsEnabled = true;     //Enable break firmware upload
                                // The cast truncates the fraction, so a bar at 6.5 gives a base of
                                // 6 for the write step's scale.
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
                    byte[] baPacketDataFlash = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                        // Row uiPacketIdx goes out with its index as the packet number. On a send
                        // failure eReplyStatus is reset, so the same row is sent again on the next
                        // tick until the retry limit is reached.
                        if(!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                    }

                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A missed reply counts as a failure of the current row and resets the
                        // status, so the same row is sent again on the next tick.
                        if (bBldCmdTimeOuted)
                        {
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
                        // The index advances on any reply. A CRC failure moves it back for a
                        // resend, and any other non-READY status is logged and aborts the
                        // upload.
                        uiPacketIdx++;
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            // Only a reply that is not a CRC failure adds this row's retries to
                            // the total and starts the next row's count at 0.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }

                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            // Undoes the increment above so the same row is sent again. The retry
                            // count keeps any earlier failures of this row.
                            uiPacketIdx--;//repeat
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Maps the packet index onto the span from uiProgressVal to 100. With a
                        // base of 6 and 161 rows, index 80 gives 6 + 80 * 94 / 160 = 53, and index
                        // 160 gives 100.
                        pbarLog.Value = uiProgressVal + (double)(uiPacketIdx) * (100-uiProgressVal) / (uiTotalPacketCount-1); //strat:20

                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Tested after the reply handling in the same tick. The move to
                    // eStateJumpToApp therefore happens on the tick that brings the index to
                    // uiTotalPacketCount - 1, the same point at which the bar reaches 100.
                    if (uiPacketIdx == (uiTotalPacketCount) - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);

                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;

                case eStateUpload.eStateJumpToApp:
                    // This sleep runs on every tick spent in this state, including each tick spent
                    // waiting for the reply.
                    Thread.Sleep(100);      // Solution for crc fail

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
                            // Enabled again so the button is usable for the next run, after the
                            // jump step disabled it.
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

                // Reached only if UploadFW is called again after finishing, because tmrUpload_Tick
                // stops the timer as soon as this state is set. It rearms the machine for a new
                // upload.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // The false return makes tmrUpload_Tick also log its general upload-failed line
                // after this message.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }

            return true;
        }


        /// <summary>
        /// State machine by back-up state
        /// </summary>
        public bool BackUpFW()
        {
            // Uses the same command pattern as UploadFW. Once the back-up command is acknowledged,
            // the machine sends nothing for 12 s, then asks for status and finally reads the
            // revision string.
            switch (eStateFwBackUp)
            {
                //Jump to bootloader
                case eStateBackUp.eStateJumpToBldBackUp:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;   //It is not possible to break Firmware Back-up after jump to bootloader
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;

                        UpdateStatusLog("Jumping to bootloader...", 0);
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
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
                            eReplyStatus = eBldMsgStatus.eNoReply;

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

                    // Adds 5 per second, so the roughly 11 or 12 dots of the 12 s wait bring the
                    // bar to about 55 or 60 before the check.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;   //23
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    //Wait for Back-Up is finished
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        eStateFwBackUp = eStateBackUp.eStateCheckBackUp;
                    }
                    break;

                case eStateBackUp.eStateCheckBackUp:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Back-Up finished.", 1);
                        UpdateStatusLog("Checking back-up...", 0);

                        // bStatusOnlyReply is still false here, so ReceivedBldReply does not
                        // overwrite the bootloader version with bytes from this reply.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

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

                            pbarLog.Value += 0.5;       //24.5
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                //Read FW revision state
                case eStateBackUp.eStateReadFwRevisions:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Read Firmware revisions ...", 0);

                        // ReadFwRevisions sends a channel read instead of a bootloader command.
                        // Its answer comes back through ReceivedFwRevisions, which leaves
                        // uiBldStatus untouched, so the READY test below sees the status from the
                        // back-up check.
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
                    // Like the finished upload state, this runs only on a direct call after
                    // completion, and it rearms the back-up for another run.
                    eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                    break;
            }
            return true;
        }


        /// <summary>
        /// State machine by restore state
        /// </summary>
        public bool RestoreFW() 
        {
            // Mirrors BackUpFW, using the restore command and a 10 s wait. Progress rises by 5 per
            // second during the wait and by 0.5 after the check.
            switch (eStateFwRestore)
            {
                //Jump to bootloader
                case eStateRestore.eStateJumpToBldRestore:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;   //It is not possible to break Restore FwAfter jump to bootloader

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
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            eStateFwRestore = eStateRestore.eStateRestoringFw;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;

                            UpdateStatusLog("Restoring firmware ...", 0);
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

                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;   //20
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    //Wait for Restore is finished
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(10000))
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

                            pbarLog.Value += 0.5;       //20.5
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }

                    break;

                //Read FW revision state
                case eStateRestore.eStateReadFwRevisions:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Unlike the back-up step, this line ends with a newline, so the success
                        // or failure word appears on the next line.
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
                    // Reached only on a direct call after completion, and it rearms the restore
                    // for another run.
                    eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                    break;
            }
            return true;
        }
        #endregion

        #region Bootloader Hold only

        // BPEU2510;PB2_BPPE_WRelay:18; TCT = ON ---> hold bootlloader
        //          Packet11; PowerOnDelay = 1 [sec];   BootTime = 19 [sec]
        /// <summary>
        /// State machine by hold state
        /// </summary>
        public bool HoldInBootloader()
        {
            // Sends no jump command. In eStateTryToHold, each tick with no pending request sends
            // BLD_HOLD_UP with a 20 ms timeout. BldTimeout turns that into a budget of 0 ticks, so
            // the first 100 ms timeout tick flags it and the request goes out again. Timeouts are
            // not failures here, so the device is polled about ten times a second until it answers
            // READY or 20 s pass.
            switch (eStateHoldinBtl)
            {
                case eStateHold.eStateHoldInit:
                    UpdateStatusLog("Trying to hold bootloader...", 0);
                    dtStart = DateTime.Now;
                    dtInterval = DateTime.Now;
                    eStateHoldinBtl = eStateHold.eStateTryToHold;
                    break;

                case eStateHold.eStateTryToHold:                             // Expectation of redundancy node starting bootloader
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;
                        dtInterval = DateTime.Now;
                    }
                    //Device is not in bootload mode after 20s
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(20000))
                    {
                        // Setting the finished state makes tmrUpload_Tick stop after this step.
                        // The reply checks below still run in this same tick.
                        eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        UpdateStatusLog("  Device is not bootload mode !", 1);
                    }
                    // Device is not in bootload mode
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        if (!HoldUpInBootloader())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Every poll sent also adds a dot, on top of the once-per-second dots
                        // above.
                        UpdateStatusLog(".", 0);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // Clearing the status lets the next tick send another poll instead of
                            // failing.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed) // Device in bootload mode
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

        #endregion

        #region Serial communication with fragmentation of messages to transmitt or receive

        //returns 0 - serial port not busy
        //returns 1 - serial port busy waiting for reply
        //returns 2 - reply with message
        //returns 3 - transmitt error
        public byte WaitForReply()
        {
            // Only eWaitForReply (1) or eReplyRxed (2) can result. The status becomes eReplyRxed
            // when a reply was pending and bMsgRxedSuccesfully is true, and eWaitForReply in every
            // other case, including when it was eNoReply or eTxError.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;

            return (Byte)eReplyStatus;
        }

        #region CommandBldcore functions

        //return true -> command sent, reply needed
        //return false -> nothing sent
        //baPacketData -> can be zero length
        //TimeOut = uiBldTimeout * 1ms
        public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, UInt16 uiBldTimeout)
        {
            // Sends only when no reply is pending, and marks the status busy before transmitting.
            // While a reply is pending it sends nothing, refreshes the status through WaitForReply
            // and returns false.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply; //Serial port is busy waiting for reply
                if (SerialCom_BPEU2510.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // The timeout starts only after a successful send; on failure eTxError is left
                    // set for the caller to clear.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, uiBldTimeout);
                    return true;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eTxError; //Transmitt error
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
        /// Uses the same busy check as BldCommand, but passes 6 and 0 to TxMsg_ReadChnannelVal and
        /// arms a fixed 1000 ms timeout. It does not check the send result, so it returns true
        /// whenever no reply was pending.
        /// </summary>
        public bool BldCommand2()
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply; //Serial port is busy waiting for reply
                SerialCom_BPEU2510.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
                BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                return true;
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

      #region Bootloader commands

      public bool JumpToApp()
      {
        return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      public bool JumpToBld()
      {
        return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      public bool JumpToBldAndBackUp()
      {
        return BldCommand(BLD_BACK_UP, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      public bool JumpToBldAndRestore()
      {
        return BldCommand(BLD_RESTORE, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      /// <summary>
      /// Status request. During the upload's bootloader-info step, the reply to it also carries the
      /// bootloader version.
      /// </summary>
      public bool GetBldStatusAndInfo()
      {
        return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      /// <summary>
      /// 20 ms is shorter than one 100 ms timeout tick, so the timeout fires on the first tick
      /// after the send. HoldInBootloader depends on this to poll again.
      /// </summary>
      public bool HoldUpInBootloader()
      {
        return BldCommand(BLD_HOLD_UP, 0, new byte[0], 20);
      }

      public bool ReadFwRevisions()
      {
        return BldCommand2();
      }

      //Handles a bootloader reply; returns false if no reply was expected
      public bool ReceivedBldReply(byte[] baRxData)
      {
        // A reply that arrives while no command is pending is dropped and false is returned. The
        // array must hold at least 12 bytes, because bytes 8 to 11 are read.
        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
        {
          // High byte first: bytes 0x00 and 0x05 give 0x0005.
          uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

          if (bStatusOnlyReply == false)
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
        else
          return false;
      }

      /// <summary>
      /// Sets eReplyRxed even when no request is pending, and leaves uiBldStatus as it was.
      /// </summary>
      public bool ReceivedFwRevisions(string sFwRev)
      {
        eReplyStatus = eBldMsgStatus.eReplyRxed;
        sAllFwRevisions = sFwRev;
        return true;
      }

      //Handles a reply to a written packet; returns false if no reply was expected
      public bool ReceivedBldPacket(byte[] baRxData)
      {
        // Works like ReceivedBldReply but never touches the version fields. Byte 10 is masked with
        // 0x7F before the 16-bit index is built, so its top bit is ignored: bytes 0x80 and 0x03
        // give index 3.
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
        else
          return false;
      }

      public bool ClearFlash()
      {
        // The clear command's reply only opens the upload's fixed 12 s clearing wait; status is
        // asked for again after that wait.
        return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0], BLD_COMMAND_TIMEOUT_MS);
      }

      public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
      {
        // The row's bytes go out as the packet payload. The 1000 ms timeout becomes 10 ticks, and
        // the flag rises on the 11th tick, about 1.1 s after sending.
        return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, BLD_COMMAND_TIMEOUT_MS);
      }

            #endregion

            #region CRC

            /// <summary>
            /// Bitwise CRC-8 with polynomial 0x07, initial value 0, most significant bit first and
            /// no final XOR. Bits above bit 7 build up during the eight shifts but never come back
            /// down to the 0x80 test, so masking once per byte is enough. Example: data {0x01}
            /// gives 0x07. datalength must not exceed data.Length.
            /// </summary>
            public int CRC8(byte[] data, int datalength) //CRC8
            {
                int crc = 0;
                for (int i = 0; i < datalength; i++)
                {
                    crc = crc ^ (data[i] & 0xFF);
                    for (int j = 0; j < 8; j++)
                    {
                        if ((crc & 0x80) != 0)
                        {
                            crc <<= 1;
                            crc = crc ^ 0x07;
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

            /// <summary>
            /// Bitwise CRC-16 with polynomial 0x1021 and initial value 0xFFFF, most significant bit
            /// first and no final XOR. Each byte is XORed into the high half. The shift on a UInt16
            /// drops the bit carried out, so no mask is needed. Example: data {0x00} gives 0xE1F0.
            /// </summary>
            public UInt16 CRC16(byte[] data, int datalength) // CRC 16
            {
                UInt16
                    crc;

                crc = 0xFFFF;
                for (int i = 0; i < datalength; i++)
                {
                    crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));
                    for (int j = 0; j < 8; j++)
                    {
                        if ((crc & 0x8000) != 0)
                        {
                            // the polynomial coefficients from the CRC-CCITT standard
                            crc <<= 1;
                            crc = (UInt16)(crc ^ 0x1021);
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
        #endregion

        /// <summary>
        /// Appends to tbLog and scrolls to the end, so it must run on the UI thread. A new_line of
        /// 1 ends the line. Any other value leaves the line open for the next call, which is how a
        /// step's "..." line receives its success or failure word.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }


        /// <summary>
        /// Runs an empty delegate synchronously at ApplicationIdle priority, so the dispatcher
        /// first works through pending work of higher priority, such as rendering and input, before
        /// the call returns. Application.Current must be set.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        #endregion

        #region BootloaderTimeoutHandler
        /// <summary>
        /// Enabling sets the tick budget from the timer's 100 ms interval. For 1000 ms the budget
        /// is 10, and because the tick handler fires when the count passes the budget, the flag
        /// rises on the 11th tick, about 1.1 s. Timeouts below 100 ms give a budget of 0 and fire
        /// on the first tick. Disabling stops the timer and clears the flag but leaves the tick
        /// count, which the next enable resets.
        /// </summary>
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Interval.Milliseconds is only the millisecond component of the TimeSpan. An
                // interval of a whole second would give 0 here, and the division would throw
                // DivideByZeroException.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / (Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else
                if (!enable)
                {
                    tmrBldCmdTimeOut.Stop();
                    bBldCmdTimeOuted = false;
                }
        }

        /// <summary>
        /// The timer stops itself once the count passes the budget, so each armed timeout raises
        /// the flag once.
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
    }
}
