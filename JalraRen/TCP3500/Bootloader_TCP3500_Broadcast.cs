/*
 * Runs a firmware upload to one or more bootloader devices as a state machine stepped by a 1 ms
 * DispatcherTimer. Each tick calls UploadFW, which either sends a command or polls per-device
 * reply flags, until every reply has arrived or the timeout timer sets bBldCmdTimeOuted. Entering
 * and leaving the bootloader is addressed to each device in turn. Reading bootloader info,
 * clearing flash and writing packets are broadcast to the global address and wait for every listed
 * device. Replies come in from outside through ReceivedBldReply, which fills saDevData; UploadFW
 * combines those entries with a bitwise AND of reply states and an OR of status words. OpenHexFile
 * must run before StartFWUpload, and tbLog, pbarLog and btnBreakUpload must be assigned before the
 * first tick.
 */
using System;
using JalraRen;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.IO.Ports;

namespace JalraRen.TCP3500
{
    // State machine for bootloading process
    public class Bootloader_TCP3500_Broadcast
    {
        /// <summary>
        /// Upload phases in the order UploadFW walks them. eStateBreakUpload is entered only from
        /// the write phase after bUploadEnabled has been cleared. eStateUploadFinished hands back
        /// to eStateJumpToBld if the machine is stepped again.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        };


        /// <summary>
        /// Per-device record held in saDevData. Because saDevData is an array of structs, code
        /// writes fields through the indexed element, which changes the stored entry in place;
        /// writing to a copy in a local would be lost.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            /// <summary>
            /// Status word from this device's last reply, built big-endian from reply bytes 0 and
            /// 1.
            /// </summary>
            public ushort uiBldStatus;
            /// <summary>
            /// Packet index being written when this device's reply arrived, stamped by
            /// ReceivedBldReply.
            /// </summary>
            public ushort uiLastPacketIdx;
            /// <summary>
            /// Set to eWaitForReply when a command goes out and to eReplyRxed by ReceivedBldReply.
            /// </summary>
            public eBldMsgStatus eReplyStatus;
        };

        /// <summary>
        /// The numeric values matter because UploadFW aggregates devices with a bitwise AND that
        /// starts from eReplyRxed (2). 2 &amp; 2 stays 2, while 2 &amp; eWaitForReply (1) or 2
        /// &amp; eNoReply (0) gives 0. eTxError is 3, and 2 &amp; 3 gives 2.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        };

        #region Class Members
        /// <summary>
        /// Addresses passed to StartFWUpload, one per device, in the same order as saDevData.
        /// </summary>
        public byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        /// <summary>
        /// Read only to size the scratch buffer allocated in the write phase.
        /// </summary>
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

        /// <summary>
        /// Cleared to request a stop; the write phase checks it on each step. The constructor and
        /// StartFWUpload set it to true.
        /// </summary>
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

        /// <summary>
        /// Major and minor firmware revision, read from the hex file by OpenHexFile.
        /// </summary>
        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        #endregion

        #region Bootloader Constants
        // BootLoader protocol constants
        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        /// <summary>
        /// Command codes passed as uiBldCmd. BLD_READ_BOOT_STATUS (0) also serves as the write
        /// command: WriteDataToFlash sends it with a packet number and payload.
        /// </summary>
        public const ushort BLD_JUMP_TO_APP = 0x4000;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        /// <summary>
        /// Status bits reported by devices. In broadcast phases the words of all devices are ORed,
        /// so one device reporting CRC_FAIL sets that bit in the combined word.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;
        /// <summary>
        /// Destination for broadcast commands; every device in saDevData is then expected to
        /// answer.
        /// </summary>
        public const byte BLD_BROADCAST_GLOBAL_ADDRESS = 0x0;

        #endregion

        #region Private Properties

        // Vars for current FW update process
        public byte[] baHexFileAsBinary;    // current Hex-File as file of bytes
        /// <summary>
        /// One payload per packet, indexed by packet number; its length becomes uiTotalPacketCount.
        /// Filled by OpenHexFile.
        /// </summary>
        public byte[][] baHexFileAsString;

        public ulong hex_start_address = 0;
        /// <summary>
        /// Set by OpenHexFile from the binary read and passed back to GetBytes to locate the info
        /// block.
        /// </summary>
        public bool hexformat_32bit = false;
        

        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Combined status for broadcast phases: the OR of the replying devices' uiBldStatus words.
        /// </summary>
        private ushort uiBldStatus = 0;
        private byte[] _bDevAddr;
        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;
        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Chooses how ReceivedBldReply parses a reply. When true it reads the bootloader version
        /// (info phase); when false it stamps the current packet index (jump, clear and write
        /// phases).
        /// </summary>
        private bool bStatusOnlyReply = true;
        private bool _bUploadEnabled = false;

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut. UploadFW polls
        /// it and BldTimeout clears it.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Both values count ticks of the timeout timer, not milliseconds; see BldTimeout.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;

        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;

        #endregion

        #region Private members

        /// <summary>
        /// Clear-flash timing: dtStart marks when the erase command went out, and dtInterval marks
        /// when the last progress dot was printed.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;

        /// <summary>
        /// Next packet to send; it moves on only after every device reports READY.
        /// </summary>
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// Retries of the current packet; a count above 2 aborts the upload. Once the packet
        /// succeeds, the count is added into uiRepeatedPacketSum.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value, truncated to a whole number, when writing begins; write progress
        /// fills the rest up to 100.
        /// </summary>
        private ushort uiProgressVal = 0;

        /// <summary>
        /// Current device in the per-device jump phases; reset to 0 after the last device.
        /// </summary>
        private ushort uiDevIdx = 0;
        /// <summary>
        /// Aggregate reply state for broadcast commands. ReceivedBldReply and ReceivedBldPacket
        /// ignore replies unless it is eWaitForReply.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        #endregion

        #region DispatcherTimers
        /// <summary>
        /// Steps UploadFW; the constructor sets its interval to 1 ms.
        /// </summary>
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// 100 ms tick used to count down command timeouts.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;
        #endregion

        #region Controls
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public System.Windows.Controls.Button btnBreakUpload;
        #endregion
        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        private static eStateUpload eState;
        /// <summary>
        /// Built by StartFWUpload; its length sets how many replies each broadcast waits for.
        /// </summary>
        private sDeviceData[] saDevData;

        /// <summary>
        /// Creates and wires both timers but leaves them stopped, since setting IsEnabled to false
        /// right after Start stops each one. StartFWUpload enables them.
        /// </summary>
        public Bootloader_TCP3500_Broadcast()
        {
            // prepare timers
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // DispatcherTimer ticks run on the dispatcher thread that created the timer, so
            // UploadFW can touch tbLog, pbarLog and btnBreakUpload directly.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides the requested milliseconds by this interval, so changing it
            // rescales every timeout.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;

        }

        /// <summary>
        /// Loads the hex file twice: as packet rows for the upload, and as a flat binary image for
        /// the firmware info block. Returns false with a fixed message if either read fails.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binFile = new BinaryFile();

            if (binFile.ReadBinaryFileAsText(filename, out baHexFileAsString) && binFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                // Reads 16 bytes at a fixed image address. Bytes 1 and 3 give the revision, and
                // bytes 9, 8, 6 and 7 are printed in hex as the date.
                byte[] DATE_TIME = binFile.GetBytes(baHexFileAsBinary, 0x003F5FEE, 16, hexformat_32bit);
                bFWrevMajor = DATE_TIME[1];
                bFWrevMinor = DATE_TIME[3];
                // Date parts use ToString("X"), so leading zeros are dropped: 0x15 prints as 15
                // and 0x05 as 5.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine + 
                           "    Firmware Date      : " + DATE_TIME[9].ToString("X") + "." + DATE_TIME[8].ToString("X") + "." + DATE_TIME[6].ToString("X") + DATE_TIME[7].ToString("X") + Environment.NewLine +
                           Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Resets the counters and device list and enables both timers, so the first tick starts
        /// eStateJumpToBld at device 0. baHexFileAsString must already be filled, because its
        /// length becomes the packet count.
        /// </summary>
        public bool StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;
            // prepare device list
            saDevData = new sDeviceData[bAddress.Length];
            for (int i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }
            
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
             
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            uiDevIdx = 0;

            // Resets the protocol layer's received-frame state before the first command goes out.
            Protocol_TCP3500.ResetRxedMessageFrame();

            return true;
        }

        /// <summary>
        /// Disables both timers, so UploadFW is not stepped again, and returns the state to
        /// eStateJumpToBld for a later start.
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
        /// The timer is stopped while UploadFW runs and restarted only afterwards, so the 1 ms
        /// interval is counted from the end of each step. A false return stops stepping and logs a
        /// failure. Reaching eStateUploadFinished stops the timer without a failure message.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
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
        /// One step of the upload, run once per tick. Each phase has three sub-steps keyed by reply
        /// state: eNoReply sends, eWaitForReply checks the timeout and whether all devices have
        /// answered, and eReplyRxed checks status and moves on. Returning false aborts; returning
        /// true keeps going.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld: // 0
                    // The jump phase addresses devices one at a time by uiDevIdx, so it checks
                    // only that device's entry.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Resets every entry before each device's jump, including devices already
                        // handled; uiDevIdx alone records which device is next.
                        for (int j = 0; j < saDevData.Length; j++)
                        {
                            saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[j].uiBldStatus = 0;
                        }
                        // Stops any timeout left from the previous command. BldCommand restarts it
                        // at 1000 ms (10 ticks) once the jump is sent.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // The aggregate must read eWaitForReply, or ReceivedBldReply discards this
                        // device's answer.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!(JumpToBld((byte)uiDevIdx)))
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
                        // Accepts only the exact status words 0x8001, 0x0005 or 0x0001; any other
                        // bit, such as a CRC or erase failure, fails the upload.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                            saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                            saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s after each device answers; the log and
                            // progress bar don't redraw during that time.
                            System.Threading.Thread.Sleep(3000);
                            uiDevIdx++;
                            // Example: with three addresses uiDevIdx goes 0, 1, 2. The third
                            // success makes it 3, which moves to the info phase with uiDevIdx back
                            // at 0.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                // clear list again
                                for (int j = 0; j < saDevData.Length; j++)
                                    {
                                        saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                                        saDevData[j].uiBldStatus = 0;
                                    }
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateGetBldInfo: // 1
                    // Set on every tick so ReceivedBldReply extracts the bootloader version from
                    // replies.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // BldCommandBroadcast marks the aggregate and every device as waiting and
                        // starts a 1500 ms (15 tick) timeout. Success here means the command was
                        // sent, not that replies arrived.
                        if (!(GetBldStatusAndInfo()))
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
                        eBldMsgStatus temp = eBldMsgStatus.eReplyRxed;
                        // Rebuilt each tick from the device entries, so the OR reflects only the
                        // current replies.
                        uiBldStatus = 0;
                        for (int j = 0; j < saDevData.Length; j++)
                        {
                            // Example with two devices, one replied (2) and one waiting (1): 2 & 2
                            // = 2, then 2 & 1 = 0, so the phase keeps waiting. Once both are 2,
                            // the result stays 2.
                            temp = temp & saDevData[j].eReplyStatus;
                            uiBldStatus = (ushort)(uiBldStatus | saDevData[j].uiBldStatus);
                        }
                        if (temp == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Requires the combined word to be exactly READY, so every device must
                        // report only that bit. Example: 0x0001 from one device and 0x0005 from
                        // another OR to 0x0005, which fails.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int j = 0; j < saDevData.Length; j++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[j].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[j].bBldMajorVer.ToString() + "." +
                                                                                                                               saDevData[j].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }
                                                                                     
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // clear list again
                            for (int j = 0; j < saDevData.Length; j++)
                            {
                                saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[j].uiBldStatus = 0;
                            }
                            // This half point, plus those added while erasing, ends up in
                            // uiProgressVal as the base for the write phase.
                            pbarLog.Value += 0.5;

                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // Sends the erase once; eStateClearingFlash then waits for replies. If the
                // aggregate is not eNoReply on entry, this tick does nothing.
                case eStateUpload.eStateClearFlash:  // 2
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A false result adds no log line here; the tick handler then reports the
                        // overall failure.
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // Replaces the 1500 ms timeout set by the broadcast with 15000 ms,
                            // which is 150 ticks of 100 ms.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else return false;
                    }
                    break;
                case eStateUpload.eStateClearingFlash: // 3
                    // About once a second, logs a dot and advances the bar by 0.5.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // Replies are not examined until 12 s after the erase went out, though
                    // ReceivedBldReply still records them meanwhile. With the 15 s timeout, a
                    // reply still missing when it expires fails the upload.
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
                            eBldMsgStatus temp = eBldMsgStatus.eReplyRxed;
                            for (int j = 0; j < saDevData.Length; j++)
                            {
                                temp = temp & saDevData[j].eReplyStatus;
                                uiBldStatus = (ushort)(uiBldStatus | saDevData[j].uiBldStatus);
                            }
                            if (temp == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Same exact-READY rule as the info phase, applied to every device's
                            // erase reply.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Clears only the reply states; the uiBldStatus fields are
                                // overwritten by the next replies.
                                for (int j = 0; j < saDevData.Length; j++)
                                    saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                                btnBreakUpload.IsEnabled = true;
                                // Example: 0.5 from the info phase plus 12 dots of 0.5 gives 6.5,
                                // stored as 6, so writing fills the bar from 6 to 100.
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
                // Broadcasts packets one at a time; the next packet is sent only after every
                // device has answered the current one.
                case eStateUpload.eStateWriteFlash://4
                    byte[] baTemp = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // ReceivedBldReply stamps this value into each device's entry as the
                        // packet it answered.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // A failed send leaves uiPacketIdx unchanged, so the next tick resends the
                        // same packet. A retry count of 3 (above 2) aborts.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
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
                        // On timeout the retry count rises and every device is reset to eNoReply.
                        // The aggregation below then cannot complete, and the next tick resends
                        // the same packet.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int j = 0; j < saDevData.Length; j++)
                            {
                                saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[j].uiBldStatus = 0;
                            }
                            if (uiRepeatPacketCnt > 2)
                                return false;
                            else
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                // Pauses 500 ms on the UI thread before the resend.
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        eBldMsgStatus temp = eBldMsgStatus.eReplyRxed;
                        // Reset each tick and rebuilt from devices that have replied, so only real
                        // replies contribute status bits.
                        uiBldStatus = 0;
                        for (int j = 0; j < saDevData.Length; j++)
                        {
                            // Every device enters the AND. One still waiting or reset turns temp
                            // into 0, so the aggregate becomes eReplyRxed only when all devices
                            // have replied; their statuses are combined.
                            temp = temp & saDevData[j].eReplyStatus;
                            if (saDevData[j].eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                uiBldStatus = (ushort)(uiBldStatus | saDevData[j].uiBldStatus);
                            }
                        }
                        if (temp == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Advanced before the status check and stepped back on CRC failure, so
                        // only a READY result keeps the increment.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            uiRepeatedPacketSum = (ushort)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--;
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
                        // update progress bar
                        pbarLog.Value = uiProgressVal + ((double)uiPacketIdx * (100 - uiProgressVal)/ (double)(uiTotalPacketCount-1));
                        
                        // The bar set just above is uiProgressVal + uiPacketIdx × (100 −
                        // uiProgressVal) / (uiTotalPacketCount − 1). Example: base 6, 101 packets,
                        // index 50 gives 6 + 50 × 94 / 100 = 53. Resetting all states to eNoReply
                        // makes the next tick send the packet at uiPacketIdx.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int j = 0; j < saDevData.Length; j++)
                            saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                        
                    }
                    // Checked on every write step, so a stop request takes effect between packets.
                    // The next step, if any, logs the interruption and returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Writing ends once uiPacketIdx reaches uiTotalPacketCount − 1, so packets 0
                    // to total − 2 are the ones sent; for example, 101 rows send packets 0 to 99.
                    // The test runs right after a send and after each increment.
                    if (uiPacketIdx == uiTotalPacketCount - 1) // Uploading complete
                    {
                        // Logs the retries summed over all packets.
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(),1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int j = 0; j < saDevData.Length; j++)
                         {
                             saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                             saDevData[j].uiBldStatus = 0;
                         }
                    }
                    break;

                // Mirrors the jump-to-bootloader phase device by device. It sleeps 100 ms on every
                // tick and pauses 500 ms after each device succeeds.
                case eStateUpload.eStateJumpToApp: //5
                    System.Threading.Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int j = 0; j < saDevData.Length; j++)
                        {
                            saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[j].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!(JumpToApp( (byte)uiDevIdx)))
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
                        // Same three accepted status words as when entering the bootloader.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                            saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                            saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            System.Threading.Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // The tick handler sees this state and stops the timer, so the
                                // finished case below runs only if UploadFW is called again.
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int j = 0; j < saDevData.Length; j++)
                                    saDevData[j].eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                // Rearms the machine for a new upload.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Reached on the step after bUploadEnabled was cleared in the write phase.
                // Returning false makes the tick handler log a failure and stop.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Moves the class-wide state from eWaitForReply to eReplyRxed only while
        /// bMsgRxedSuccesfully is set; any other state, including eReplyRxed, becomes
        /// eWaitForReply. Returns the new value as a byte, which callers cast back.
        /// </summary>
        public byte WaitForReply()
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply && bMsgRxedSuccesfully)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
            return (byte)eReplyStatus;
        }

        #region BootLoading Functions

        /// <summary>
        /// When no broadcast is pending, first marks the aggregate and every device as waiting, so
        /// ReceivedBldReply accepts answers. It then transmits and starts a 1500 ms timeout; a
        /// failed send leaves eTxError. If a broadcast is pending, it sends nothing, polls
        /// WaitForReply and returns false.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int j = 0; j < saDevData.Length; j++)
                {
                    saDevData[j].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }
                
                if (SerialCom_TCP3500.TxMsg_WriteBootloader(BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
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
                eReplyStatus = (eBldMsgStatus)this.WaitForReply();
                return false;
            }
        }
        /// <summary>
        /// Per-device form of BldCommandBroadcast: sends to that device's own address with a 1000
        /// ms timeout. On a repeat call it stores WaitForReply's result, which also changes the
        /// class-wide state, into the device entry.
        /// </summary>
        public bool BldCommand(byte bDevIdx, ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr , uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);

                    return true;
                }
                else
                {
                    saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }
            }
            else
            {
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)this.WaitForReply();
                return false;
            }
        }
        public bool JumpToApp(byte bDevIdx)
        {
            // The packet-number argument carries the device's address.
            return BldCommand(bDevIdx, BLD_JUMP_TO_APP, saDevData[bDevIdx].bDevAddr, new byte[] { }); // force program reset
        }
        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[] { }); // force program reset
        }

        /// <summary>
        /// Broadcast status read. Replies carry the bootloader version, which is parsed because the
        /// info phase sets bStatusOnlyReply.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return BldCommandBroadcast(BLD_READ_BOOT_STATUS, 0, new byte[] { });
        }

        /// <summary>
        /// Records a reply in the first waiting entry whose address equals bRxAddr and returns
        /// true. Returns false if the class-wide state is not eWaitForReply or no entry matches.
        /// baRxData needs at least 6 bytes; for example, bytes 0x00, 0x01 give status 0x0001.
        /// </summary>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
           
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int j = 0; j < saDevData.Length; j++)
                {
                    {
                        if ((bRxAddr == saDevData[j].bDevAddr) && saDevData[j].eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            saDevData[j].uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                            if (!bStatusOnlyReply)
                            {
                                saDevData[j].uiLastPacketIdx = uiLastPacketIdx;
                                // Bytes 4 and 5 carry a 15-bit packet index, with the top bit
                                // masked off. Both outcomes of this comparison mark the device as
                                // answered.
                                if (saDevData[j].uiLastPacketIdx == (ushort)(((baRxData[4] & 0x7F) << 8) + baRxData[5]))
                                {
                                    saDevData[j].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                    return true;
                                }
                                else
                                {
                                    saDevData[j].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                    return true;
                                }
                            }
                            else
                            {
                                // Example: byte 5 = 0x23 gives major 2 and minor 3.
                                saDevData[j].bBldMajorVer = (byte)((baRxData[5] >> 4) & 0x0f);
                                saDevData[j].bBldMinorVer = (byte)(baRxData[5] & 0x0f);
                                saDevData[j].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Single-device form of ReceivedBldReply that writes the class-wide status and reply state
        /// directly. The packet-index comparison leads to eReplyRxed either way.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                if (uiLastPacketIdx == (ushort)(((baRxData[4] & 0x7F) << 8) + baRxData[5]))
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

        /// <summary>
        /// Broadcast erase; the caller then extends the timeout to 15 s.
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, 0, new byte[] { });
        }
        /// <summary>
        /// Sends one packet under command code 0, with its packet number and payload.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_READ_BOOT_STATUS, uiPacketNumber, baPacketData);
        }

        #endregion
        #region Checksum Functions
        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0, MSB first and no final XOR. Only the first
        /// datalength bytes are used, so datalength must not exceed data.Length. Example: {0x01}
        /// gives 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xFF);
                for (int j = 0; j < 8; j++)
                {
                    if (0 != (crc & 0x80))
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // Drops bits shifted past bit 7, keeping crc within 0 to 255 between bytes.
                crc &= 0xFF;
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, MSB first and no final XOR, which
        /// are the CRC-16/CCITT-FALSE parameters. The ushort compound shift discards bit 16. With
        /// datalength 0 it returns 0xFFFF.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc = (ushort)(crc ^ ((data[i] & 0xFF) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if (0 != (crc & 0x8000))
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

        /// <summary>
        /// Appends a newline only when new_line is exactly 1; 0 keeps the line open so a step
        /// message and its later result share one line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Synchronously invokes an empty action at ApplicationIdle priority, so the dispatcher
        /// first processes its pending higher-priority work, such as rendering.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(delegate { }));
        }

        /// <summary>
        /// Enabling converts milliseconds to ticks of the 100 ms timer (1500 gives 15, 15000 gives
        /// 150), clears the flag and restarts counting from zero. Disabling stops the timer and
        /// clears the flag.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Interval.Milliseconds is only the milliseconds component of the interval. It
                // equals the whole interval here because the interval is under one second.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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

        /// <summary>
        /// The flag is set on the first tick where the count exceeds the limit, so a 15-tick
        /// timeout fires on tick 16, about 1.6 s after starting.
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

    }
}
