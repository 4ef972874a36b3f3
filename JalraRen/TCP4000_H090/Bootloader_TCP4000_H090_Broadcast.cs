/*
 * Runs a firmware upload to several bus units, one step per tick of a WPF dispatcher timer.
 * OpenHexFile loads the packet rows and revision bytes, and StartFWUpload records the unit list
 * and arms the state machine in UploadFW. Jumps are sent to each unit with BldCommand and tracked
 * in that unit's sDeviceData entry; info, erase and packet writes go out once through
 * BldCommandBroadcast and finish only when CollectReplies sees every entry answered. Replies are
 * fed in through ReceivedBldReply, which fills the matching entry. A second 100 ms timer counts
 * ticks toward bBldCmdTimeOuted, which the states poll to fail a step or repeat it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Uploads firmware to several TCP4000-H090 units on the bus: the jumps to the bootloader and
    /// to the application go to each unit by address, the bootloader info, the erase and the
    /// packets go once to the global address and every listed unit must answer. Written after the
    /// broadcast bootloaders of the TCP3500 units (same bootloader channel 26 frame), with the
    /// reply layout of Bootloader_TCP4000_H090. tbLog, pbarLog and btnBreakUpload must be set
    /// before StartFWUpload.
    /// </summary>
    public class Bootloader_TCP4000_H090_Broadcast
    {
        #region PUBLIC ENUMERATIONS...
        /// <summary>
        /// eReplyRxed (2) is the only value whose bit 1 survives an AND with eNoReply (0) and
        /// eWaitForReply (1), so AND-ing all units tells whether every unit has answered.
        /// </summary>
        public enum eBldMsgStatus { eNoReply = 0, eWaitForReply, eReplyRxed, eTxError };

        /// <summary>
        /// Per-unit record: bDevAddr is set once by StartFWUpload, ResetDevReplies clears
        /// eReplyStatus and uiBldStatus between steps, and ReceivedBldReply fills the status and
        /// either the versions or the echoed packet index.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            /// <summary>
            /// Big-endian word taken from reply bytes 8 and 9.
            /// </summary>
            public ushort uiBldStatus;
            public ushort uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus;
        }
        #endregion

        #region BOOTLOADER CONTROL COMMANDS...
        // The control travels in one byte of the channel 26 frame (SerialCom TxMsg_WriteBootloader).
        public const ushort BLD_JUMP_TO_BLD                                         = 0x80;
        /// <summary>
        /// BLD_BOOT_CONTROL requests status and info; the other controls are sent with a packet
        /// number, and the erase also needs its key.
        /// </summary>
        public const ushort BLD_BOOT_CONTROL                                        = 0x04;
        public const ushort BLD_WRITE_PAGE                                          = 0x02;
        public const ushort BLD_CLEAR_FLASH                                         = 0x01;
        public const ushort BLD_READ_BOOT_STATUS                                    = 0x00;
        public const ushort BLD_CLEAR_FLASH_KEY                                     = 0xA55A;
        /// <summary>
        /// Taken from the protocol class so that one frame reaches every listed unit at once.
        /// </summary>
        public const byte BLD_BROADCAST_GLOBAL_ADDRESS                              = Protocol_TCP4000_H090.GLOBAL_ADDRESS;
        #endregion

        #region BOOTLOADER STATUS...
        /// <summary>
        /// Broadcast steps compare the OR of all units' words with READY exactly, so any extra bit
        /// on any unit fails the step, except CRC_FAIL during writes, which repeats the packet.
        /// </summary>
        public const ushort BLD_STATUS_READY                                        = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL                                     = 0x0002;
        public const ushort BLD_STATUS_NO_APP                                       = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL                                   = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL                                   = 0x0010;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD                             = 0x4000;
        public const ushort BLD_STATUS_APP_WORD                                     = 0x8000;
        #endregion

        #region TIMEOUT CONSTANTS...
        /// <summary>
        /// Values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        #endregion

        #region PUBLIC VARIBLES...
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet, indexed by uiPacketIdx; the number of rows sets uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        public UInt64 hex_start_address = 0;
        public bool hexformat_32bit = false;
        public byte[] bDevAddr
        {
            set { _bDevAddr = value; }
            get { return _bDevAddr; }
        }

        public byte bPacketSize
        {
            set { _bPacketSize = value; }
            get { return _bPacketSize; }
        }

        public bool bUploadEnabled
        {
            set { _bUploadEnabled = value; }
            get { return _bUploadEnabled; }
        }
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
        /// <summary>
        /// Both arrays stay empty until StartFWUpload replaces them with the given list.
        /// </summary>
        private byte[] _bDevAddr = new byte[0];
        private sDeviceData[] saDevData = new sDeviceData[0];
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// OR of every unit's status word, written by CollectReplies only once all units have
        /// replied.
        /// </summary>
        private ushort uiBldStatus = 0x0000;
        private byte _bPacketSize = 0;
        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Chooses how ReceivedBldReply reads byte 11: true only in the info step, where it holds
        /// the version.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private bool _bUploadEnabled = false;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut; BldTimeout
        /// clears it.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        /// <summary>
        /// Index of the next row to send; CRC retries step it back.
        /// </summary>
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// Tries on the current packet; the total over all packets goes to uiRepeatedPacketSum.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// Bar value when writes start; write progress scales from here to 100.
        /// </summary>
        private ushort uiProgressVal = 0;
        private ushort uiDevIdx = 0;
        /// <summary>
        /// Shared reply phase. Jump steps also set it to waiting, because ReceivedBldReply ignores
        /// every reply unless it is eWaitForReply.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        /// <summary>
        /// dtStart marks the erase start; dtInterval paces the one-second progress dots.
        /// </summary>
        DateTime dtStart, dtInterval;
        #endregion

        #region TIMER INITIALIZATIONS...
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        #endregion

        #region GUI VARIABLES...
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion

        private eStateUpload eState;

        #region CONSTRUCTOR...
        /// <summary>
        /// Both timers get their handlers and are started and then disabled, so they stay idle
        /// until StartFWUpload enables them.
        /// </summary>
        public Bootloader_TCP4000_H090_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // A 1 ms tick; the handler stops the timer while UploadFW runs, so two steps never
            // overlap.
            tmrUpload.Interval = TimeSpan.FromMilliseconds(1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // The timeout counts in these 100 ms ticks; BldTimeout divides its milliseconds by
            // this interval.
            tmrBldCmdTimeOut.Interval = TimeSpan.FromMilliseconds(100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }
        #endregion

        #region FILE HANDLING AND FW LOADING (OPEN, CLOSE)...
        /// <summary>
        /// Both reads must succeed; the text rows become packets and the binary image only supplies
        /// the revision and date shown to the user.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binFile = new BinaryFile();

            // Each row of baHexFileAsString is one packet; the revision block is read from the
            // binary image, as Bootloader_TCP4000_H090 does.
            if (binFile.ReadBinaryFileAsText(filename, out baHexFileAsString) && binFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                // The 32-bit flag from ReadBinaryFile tells GetBytes how to address the image.
                byte[] AppInfo = binFile.GetBytes(baHexFileAsBinary, 0x3F5FEEu, 16, hexformat_32bit); //App Information Area
                // The major revision is byte 1 and the minor is byte 3 of the 16 read.
                bFWrevMajor = AppInfo[1];
                bFWrevMinor = AppInfo[3];
                // The date is bytes 9, 8, then 6 and 7 joined, each printed in hex without
                // padding, so 0x03 shows as "3".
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
        /// One entry per listed address; OpenHexFile must have succeeded first.
        /// </summary>
        public bool StartFWUpload(byte[] baAddress)
        {
            // A new array zeroes every entry, so each unit starts at eNoReply (0) with status 0.
            bDevAddr = baAddress;
            saDevData = new sDeviceData[baAddress.Length];
            for (int i = 0; i < baAddress.Length; i++)
            {
                saDevData[i].bDevAddr = baAddress[i];
            }

            // The run always begins with the per-unit jump, whatever state the last run ended in.
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            // Must come after OpenHexFile; a null row array throws here.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            uiDevIdx = 0;
            // Clears the protocol's received-frame state before the first command goes out.
            Protocol_TCP4000_H090.ResetRxedMessageFrame();
            return true;
        }

        /// <summary>
        /// Stops both timers at once, so no further step runs, and leaves the state ready for a new
        /// StartFWUpload.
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
        #endregion

        #region UPLOAD FIRMWARE (STATE MACHINE)...
        /// <summary>
        /// The timer stays stopped while a step runs and is restarted only after a successful step
        /// that did not reach eStateUploadFinished.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            // Any false from UploadFW ends the run with a failure line; the units keep whatever
            // state they reached.
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else if (eState != eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Start();
            }
        }

        /// <summary>
        /// Runs one step for the current state and returns false to end the upload. Most states
        /// have three phases: eNoReply sends, eWaitForReply polls the timeout or collects replies,
        /// and eReplyRxed checks the status and moves on.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                // # EACH UNIT BY ADDRESS: JUMP TO BOOT.
                case eStateUpload.eStateJumpToBld:
                    // Jump phases follow the current unit's own entry rather than the shared
                    // eReplyStatus.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        // Breaking is blocked through the jumps and the erase and allowed again
                        // when the packet writes start.
                        btnBreakUpload.IsEnabled = false;
                        // Stops any timeout still running; BldCommand starts a new 1000 ms one
                        // when the frame goes out.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // Set before sending so that ReceivedBldReply accepts this unit's answer.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToBld((byte)uiDevIdx))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // A reply changes the unit's entry directly through ReceivedBldReply, so
                        // this branch only has to watch for the timeout.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Any of the three READY forms passes, since a unit may report an
                        // application or none.
                        if (IsReadyStatus(saDevData[uiDevIdx].uiBldStatus))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Gives the unit time to settle in the bootloader.
                            Thread.Sleep(3000);

                            uiDevIdx++;
                            // For example, with three addresses the index goes 0, 1, 2 and then
                            // reaches 3, and the broadcast info step starts with every entry
                            // cleared.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                ResetDevReplies();
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // # BROADCAST: CHECK BOOT STATUS AND INFO...
                case eStateUpload.eStateGetBldInfo:
                    // Info replies carry the bootloader version in byte 11 rather than a packet
                    // number.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // The broadcast sets eReplyStatus to waiting, so the next tick takes the
                        // wait branch.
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
                        // Leaves eReplyStatus waiting until every unit has replied; only then does
                        // the check below run.
                        CollectReplies();
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Needs the OR of all units to be exactly READY; a unit that also reports
                        // the app or no-app bit fails here.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString() + "." + saDevData[i].bBldMinorVer.ToString(), 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            ResetDevReplies();
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // # BROADCAST: SEND CLEAR FLASH COMMAND...
                case eStateUpload.eStateClearFlash:
                    // Erase and write replies carry a packet number in bytes 10 and 11.
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (!ClearFlash())
                        {
                            return false;
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                        eState = eStateUpload.eStateClearingFlash;
                        // The erase takes far longer than a packet: 15 s to answer.
                        BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                        // Reset together so that the wait state can time both the total erase and
                        // the one-second dots.
                        dtStart = DateTime.Now;
                        dtInterval = DateTime.Now;
                    }
                    break;
                // # WAIT FOR FLASH CLEARING OF ALL UNITS...
                case eStateUpload.eStateClearingFlash:
                    // Each second prints a dot and adds 0.5, so the 12 s wait adds about 6 to the
                    // bar.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }

                    // Replies are stored by ReceivedBldReply all along but are only collected
                    // after 12 s. The 15000 ms timeout is 150 ticks and fires on tick 151, about
                    // 15.1 s.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            CollectReplies();
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                ResetDevReplies();
                                btnBreakUpload.IsEnabled = true;
                                // Stored as a whole number, so a bar at 6.5 starts the write scale
                                // at 6.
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
                // # BROADCAST: WRITE DATA TO FLASH MEMORY...
                case eStateUpload.eStateWriteFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Records which row this send belongs to.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // A failed send leaves eTxError, so the state is reset to eNoReply and the
                        // same row is sent again next tick; the third failure ends the upload.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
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
                        // On a timeout every entry is cleared and the same row goes out again,
                        // with the third timeout on one row ending the upload.
                        if (bBldCmdTimeOuted)
                        {
                            // The packet is sent again; three timeouts on one packet end the upload.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            ResetDevReplies();
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            // Stops the timer and clears the flag so that the next send arms a
                            // fresh 1500 ms timeout.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                        else
                        {
                            CollectReplies();
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index moves on before the status check; the CRC branch steps it back
                        // so the same row is repeated.
                        uiPacketIdx++;

                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Adds this packet's extra tries to the run total before the count is
                            // reset.
                            uiRepeatedPacketSum = (ushort)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            // A CRC failure on any unit sends the same packet again.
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

                        // Example: uiProgressVal 7 and 101 rows give 7 + 50 × 93 / 100 = 53.5
                        // after index 50, and exactly 100 at index 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1.0);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        ResetDevReplies();
                    }

                    // Moves to the break state when bUploadEnabled is false; that state's false
                    // return ends the run through the tick handler.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // The step ends when the index reaches the row count minus one, so 101 rows
                    // send packets 0 to 99 before the jumps to the application.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        uiDevIdx = 0;
                        ResetDevReplies();
                    }
                    break;
                // # EACH UNIT BY ADDRESS: JUMP TO APP...
                case eStateUpload.eStateJumpToApp:
                    // Runs on every tick in this state and blocks the UI thread each time.
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // The jump goes to one unit by its address, like the jump to the
                        // bootloader.
                        if (!JumpToApp((byte)uiDevIdx))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (IsReadyStatus(saDevData[uiDevIdx].uiBldStatus))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            Thread.Sleep(500);

                            uiDevIdx++;
                            // After the last unit the state becomes finished, the tick handler
                            // stops re-arming the timer, and the Break button is enabled again.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                ResetDevReplies();
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateUploadFinished:
                    // Only reached if UploadFW is called again after finishing; it prepares a new
                    // jump to the bootloader.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                //# UPLOAD HAS BEEN ABORTED...
                case eStateUpload.eStateBreakUpload:
                    // Returning false lets the tick handler stop the timer and log the failure
                    // line.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A jump is answered with READY, alone or with the app or no-app bit.
        /// </summary>
        private static bool IsReadyStatus(ushort uiStatus)
        {
            // Examples: 0x8001 and 0x0005 pass, while 0x0003 fails because of the CRC bit.
            return uiStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiStatus == BLD_STATUS_READY;
        }

        /// <summary>
        /// The broadcast counts as answered once every listed unit has replied; the status words
        /// of all units are OR-ed, so the result is READY only when each unit reports READY.
        /// </summary>
        private void CollectReplies()
        {
            // eReplyRxed (2) AND eWaitForReply (1) is 0, so one waiting unit keeps the result from
            // matching. For example, status words 0x0001 and 0x0003 OR to 0x0003, which the caller
            // rejects.
            eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
            ushort uiStatus = 0;
            for (int i = 0; i < saDevData.Length; i++)
            {
                eStatus &= saDevData[i].eReplyStatus;
                uiStatus |= saDevData[i].uiBldStatus;
            }
            if (eStatus == eBldMsgStatus.eReplyRxed)
            {
                uiBldStatus = uiStatus;
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
        }

        /// <summary>
        /// Run after each broadcast step and on retries, so that earlier replies never count toward
        /// the next command.
        /// </summary>
        private void ResetDevReplies()
        {
            for (int i = 0; i < saDevData.Length; i++)
            {
                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                saDevData[i].uiBldStatus = 0;
            }
        }
        #endregion

        #region RECEIVING-TRANSMITTING AND PROCESSING MESSAGES...
        /// <summary>
        /// Becomes eReplyRxed only when a reply is already pending and bMsgRxedSuccesfully is set;
        /// otherwise it forces eWaitForReply. Callers cast the returned byte back to the enum.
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
        /// Sends one frame to the global address and marks every unit as waiting; while a reply
        /// is pending nothing is sent and false is returned.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Every entry is marked waiting before sending, so CollectReplies waits for all units
            // and not only those that answer first.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                if (SerialCom_TCP4000_H090.TxMsg_WriteBootloader(BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // 1500 ms is 15 ticks, and the flag is set on the 16th, about 1.6 s.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                else eReplyStatus = eBldMsgStatus.eTxError;

                return false;
            }
            else
            {
                // A call while a reply is pending sends nothing and returns false.
                eReplyStatus = (eBldMsgStatus)WaitForReply();
            }
            return false;
        }

        /// <summary>
        /// Sends one frame to the unit at bDevIdx by its own address.
        /// </summary>
        public bool BldCommand(byte bDevIdx, ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Only the entry at bDevIdx is touched; the shared eReplyStatus is set by the caller.
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP4000_H090.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // 1000 ms is 10 ticks, and the flag is set on the 11th.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eTxError;

                return false;
            }
            else
            {
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
            }
            return false;
        }

        /// <summary>
        /// Same control as JumpToBld: the unit's current state decides the way it jumps.
        /// </summary>
        public bool JumpToApp(byte bDevIdx)
        {
            // The unit's own address travels in the packet-number field.
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }

        public bool GetBldStatusAndInfo()
        {
            // Sent with packet number 0 and no data.
            return BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new byte[0]);
        }

        public bool ClearFlash()
        {
            // The key travels in the packet-number field.
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new byte[0]);
        }

        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // The row bytes go as they are, and the row index is the packet number the units echo
            // back.
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Takes a channel 26 reply from a listed unit that is still waiting. Bytes 8 and 9 hold
        /// the big-endian status; a status-only reply packs the bootloader version in byte 11
        /// (major high nibble, minor low nibble), any other reply echoes the packet number in
        /// bytes 10 (low 7 bits) and 11. A packet-number mismatch still counts as a reply.
        /// </summary>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            // Only the first listed unit with this address that is still waiting takes the reply,
            // so repeats from a unit already answered are ignored. Example: bytes 8 to 11 of 0x80,
            // 0x01, 0x81, 0x05 give status 0x8001 and packet index 0x105 (261).
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
                {
                    if (bRxAddr == saDevData[i].bDevAddr && saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        saDevData[i].uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                        if (bStatusOnlyReply == false)
                        {
                            saDevData[i].uiLastPacketIdx = (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                        }
                        else
                        {
                            // Byte 0x23 gives version 2.3.
                            saDevData[i].bBldMajorVer = (byte)((baRxData[11] >> 4) & 0x0F);
                            saDevData[i].bBldMinorVer = (byte)(baRxData[11] & 0x0F);
                        }
                        saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region UTILITIES FOR UPLOAD...
        /// <summary>
        /// new_line equal to 1 ends the text with a line break; any other value continues the same
        /// line, as in "Packet 5..." followed by the result.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;

            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Invokes an empty delegate at ApplicationIdle priority, which returns only after the
            // dispatcher has run the pending work of higher priority.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
        #endregion

        #region TIMEOUT MECHANISM RELATED METHODS...
        /// <summary>
        /// Enabling resets the tick count and the flag and restarts the timer; disabling stops it
        /// and clears the flag, which leaves the last limit in place.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Counted in ticks of the 100 ms timer: 1500 ms gives 15 ticks.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// The flag is set on the tick after the count passes the limit, so a limit of n ticks
        /// times out after n + 1 ticks; the timer then stops until BldTimeout starts it again.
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
        /// The states run in the listed order except eStateBreakUpload, which is entered only from
        /// the write step.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash,
            eStateWriteFlash, eStateJumpToApp, eStateBreakUpload, eStateUploadFinished
        }
        #endregion
    }
}
