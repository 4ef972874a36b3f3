/*
 * Drives a firmware upload to one or more bootloader devices from the WPF UI thread. A 1 ms
 * DispatcherTimer calls the UploadFW state machine once per tick, and a 100 ms timer counts down
 * command timeouts. OpenHexFile loads the image as per-line packets plus a binary copy, then
 * StartFWUpload builds the per-device table and arms the timers. The machine sends each device a
 * jump-to-bootloader command one at a time, then broadcasts a status read, a flash clear and every
 * data packet, and finally sends each device a jump-to-application command. Replies arrive through
 * ReceivedBldReply, which fills the per-device entries; each state folds those entries into the
 * shared eReplyStatus and uiBldStatus before it advances, retries or fails. The log TextBox,
 * progress bar and break button must be assigned before the first tick because the states write to
 * them.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using ZennoTec;

namespace JalraRen.TCP3500_1048S368G
{
    /// <summary>
    /// Keeps all upload state in fields shared by the timer handlers, the reply entry points and
    /// the command helpers. eState is static, so every instance also shares one state position.
    /// </summary>
    public class Bootloader_TCP3500_1048S368G_Broadcast
    {
        /// <summary>
        /// Binary image from the hex file; in this class only OpenHexFile reads it, to extract the
        /// application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per hex-file line. Each element is sent unchanged as one write packet,
        /// and the element count sets uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        /// <summary>
        /// Filled by the hex reader and passed back to GetBytes alongside the info address.
        /// </summary>
        public bool hexformat_32bit;
        #region Public Parameter
        /// <summary>
        /// Address array given to StartFWUpload; saDevData holds its own copy of each address byte.
        /// </summary>
        private byte[] _bDevAddr;
        public byte[] bDevAddr
        {
            get => _bDevAddr;
            set => _bDevAddr = value;
        }
        /// <summary>
        /// Read by WaitForReply: a waiting status is promoted to eReplyRxed there only while this
        /// is true.
        /// </summary>
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Status words of all devices OR'd together by the gathering loops. It equals
        /// BLD_STATUS_READY only when no device reported any other bit; for example 0x0001 | 0x0002
        /// gives 0x0003, which fails the check.
        /// </summary>
        private ushort uiBldStatus;
        private byte _bPacketSize;
        public byte bPacketSize
        {
            get => _bPacketSize;
            set => _bPacketSize = value;
        }

        private ushort _bPageSize = 1024;
        public ushort bPageSize
        {
            get => _bPageSize;
            set => _bPageSize = value;
        }

        /// <summary>
        /// Index of the packet being written; ReceivedBldReply copies it into the replying device's
        /// entry.
        /// </summary>
        private ushort uiLastPacketIdx;

        private bool _bUploadEnabled;
        public bool bUploadEnabled
        {
            get => _bUploadEnabled;
            set => _bUploadEnabled = value;
        }

        /// <summary>
        /// Set by the timeout tick once the armed interval has elapsed, and cleared whenever
        /// BldTimeout arms or disarms the timer. The waiting states poll it.
        /// </summary>
        private bool bBldCmdTimeOuted;
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Timeout length in ticks of the 100 ms timer, computed by BldTimeout from milliseconds.
        /// </summary>
        private ushort uiBldCmdTimeOut;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        private byte _bFWrevBuild;

        #region BootloaderCommandDefinitions
        /// <summary>
        /// Command words. The jump commands are single high bits, and 0 serves as the status read.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        public const ushort BLD_JUMP_TO_APP = 0x4000;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        // Bootloader return status
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// Status bits combine. The jump states accept READY alone or together with NO_APP or
        /// APP_WORD, and the write phase resends a packet on CRC_FAIL.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;
        /// <summary>
        /// Address 0 is used for every broadcast; WriteDataToFlash also passes this value as its
        /// command word.
        /// </summary>
        public const byte BLD_BROADCAST_GLOBAL_ADDRESS = 0x0000;

        #endregion BootloaderCommandDefinitions
        #endregion Public Parameter

        public byte bFWrevMinor
        {
            get => _bFWrevMinor;
            set => _bFWrevMinor = value;
        }
        public byte bFWrevMajor
        {
            get => _bFWrevMajor;
            set => _bFWrevMajor = value;
        }
        public byte bFWrevBuild
        {
            get => _bFWrevBuild;
            set => _bFWrevBuild = value;
        }
        /// <summary>
        /// Selects how ReceivedBldReply parses a reply. True also reads the bootloader version from
        /// byte 5; false records the current packet index instead. The info phase sets it true, and
        /// the jump and clear phases set it false, which the write phase inherits.
        /// </summary>
        private bool bStatusOnlyReply = true;

        private ushort uiPacketIdx;
        private ushort uiTotalPacketCount;
        /// <summary>
        /// Retry count for the current packet. Exceeding 2 (a third failure) aborts the upload; a
        /// successful packet adds the count to uiRepeatedPacketSum before resetting it.
        /// </summary>
        private ushort uiRepeatPacketCnt;
        private ushort uiRepeatedPacketSum;
        /// <summary>
        /// Progress bar value when writing starts, truncated to a whole number; write progress is
        /// scaled from this value up to 100.
        /// </summary>
        private ushort uiProgressVal;
        /// <summary>
        /// dtStart marks when the clear command was sent, and dtInterval marks the last progress
        /// dot printed while clearing.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;
        /// <summary>
        /// Position in saDevData for the phases that address devices one at a time.
        /// </summary>
        private ushort uiDevIdx;

        /// <summary>
        /// Reply state of a command. The numeric values matter because the gathering loops combine
        /// them with bitwise AND.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0x00,
            eWaitForReply = 0x01,
            eReplyRxed = 0x02,
            eTxError = 0x03
        }
        /// <summary>
        /// Upload phases in the order UploadFW normally walks them; eStateBreakUpload and
        /// eStateUploadFinished end the run.
        /// </summary>
        private enum eStateUpload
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
        /// <summary>
        /// Shared status of the current broadcast or wait. ReceivedBldReply only accepts a reply
        /// while this is eWaitForReply.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        private static eStateUpload eState;
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        /// <summary>
        /// Per-device entry. Because this is a struct, the code updates entries through
        /// saDevData[i] directly; changing a copy held in a local would leave the array unchanged.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            public ushort uiBldStatus;
            public ushort uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus;
        }
        private sDeviceData[] saDevData;
        /// <summary>
        /// Wires both timers and leaves them stopped. Start followed by IsEnabled = false stops
        /// each timer again, so neither ticks until StartFWUpload enables them.
        /// </summary>
        public Bootloader_TCP3500_1048S368G_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += tmrUpload_Tick;
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);//1 ms
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);//100 ms
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }
        /// <summary>
        /// Reads the hex file twice, once as per-line packets and once as a binary image, and both
        /// reads must succeed. If either fails, the out string holds a fixed message and the method
        /// returns false.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            ZennoTec.BinaryFile bf = new ZennoTec.BinaryFile();
            if (bf.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString)
                && bf.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0u, uint.MaxValue))
            {
                // Takes 16 bytes at a fixed image address: bytes 1, 3 and 5 give the major, minor
                // and build revision.
                byte[] bInfo = bf.GetBytes(baHexFileAsBinary, 4153326u, 16u, hexformat_32bit);
                bFWrevMajor = bInfo[0x01];
                bFWrevMinor = bInfo[0x03];
                bFWrevBuild = bInfo[0x05];
                // The build byte is stored in bFWrevBuild but left out of this text.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor + "." + bFWrevMinor + Environment.NewLine ;               
                // Bytes 9, 8, 6 and 7 are printed in hex without padding, so a byte 0x05 appears
                // as 5.
                sAppInfo += "    Firmware Date      : "+ bInfo[0x09].ToString("X") + "." + bInfo[0x08].ToString("X") + "." + bInfo[0x06].ToString("X") + bInfo[0x07].ToString("X") + Environment.NewLine ;
                sAppInfo += Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        /// <summary>
        /// Requires a successful OpenHexFile first, because the packet count comes from
        /// baHexFileAsString. Resets the counters, points the machine at eStateJumpToBld with
        /// device index 0, and enables both timers, so the first upload step follows about 1 ms
        /// later.
        /// </summary>
        public bool StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;
            saDevData = new sDeviceData[bAddress.Length];
            for (int i = 0; i < (bAddress.Length); i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // The count is cast to ushort, so a file with more than 65535 lines wraps it.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            uiDevIdx = 0;
            Protocol_TCP3500_1048S368G.ResetRxedMessageFrame();
            return true;
        }
        /// <summary>
        /// Stops both timers, so no further UploadFW steps run, and rewinds eState to the first
        /// phase. It returns true in every case.
        /// </summary>
        public bool BreakUpload()
        {
            //break the upload
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld; 
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
        /// <summary>
        /// Stops the timer while UploadFW runs, so the 1 ms interval restarts only after the step
        /// returns, including its Thread.Sleep pauses. A false result logs the failure and leaves
        /// the timer stopped. Reaching eStateUploadFinished also leaves it stopped, so that case in
        /// UploadFW only runs if UploadFW is called again.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if(UploadFW()==false)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }
            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
            }
            else
            {
                tmrUpload.Start();
            }
        }
        /// <summary>
        /// Runs one step of the upload per call and returns false only on a failure that ends the
        /// upload. Each phase follows the same pattern. In eNoReply it sends a command; in
        /// eWaitForReply it checks the timeout flag and gathers the device replies; in eReplyRxed
        /// it checks the gathered status and moves on.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    // Per-device phase: uiDevIdx selects the device, and the next device is
                    // addressed only after the current one has answered with an accepted status.
                    if(saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Disarming first also clears any timed-out flag left over from the
                        // previous device or run.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr + " - Jumping to bootloader...", 0);
                        // The shared status must be eWaitForReply before sending, because
                        // ReceivedBldReply ignores replies otherwise, even though this command is
                        // tracked per device.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (JumpToBld((byte)uiDevIdx) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);//disable timeout
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The accepted statuses are 0x8001, 0x0005 and 0x0001. Any other value,
                        // such as one carrying a CRC or erase failure bit, ends the upload.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)
                            || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)
                            || saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // When called from the timer tick, this blocks the UI dispatcher for 3
                            // s before the next device is addressed.
                            Thread.Sleep(3000);
                            uiDevIdx++;
                            // After the last device, the entries are cleared so the broadcast
                            // phase starts with every device at eNoReply.
                            if(uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                                {
                                    saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                                    saDevData[iDevIdx].uiBldStatus = 0;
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
                case eStateUpload.eStateGetBldInfo:
                    // Info replies carry the bootloader version, so the reply parser must read
                    // byte 5 in this phase.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (GetBldStatusAndInfo() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Success here only means the broadcast was sent; the replies are checked
                        // on later ticks.
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);//disable timeout
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        else
                        {
                            // Starting from eReplyRxed (2), ANDing each device's status keeps 2
                            // only if every device has that bit set. With two devices at 2 and 1
                            // the result is 0, so the phase keeps waiting. uiBldStatus is rebuilt
                            // from zero on each pass.
                            eBldMsgStatus eDevMsgStatus = eBldMsgStatus.eReplyRxed;
                            uiBldStatus = 0;
                            for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                            {
                                eDevMsgStatus &= saDevData[iDevIdx].eReplyStatus;
                                uiBldStatus |= saDevData[iDevIdx].uiBldStatus;
                            }
                            if (eDevMsgStatus == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Requires the combined status to be exactly READY, so a device still
                        // reporting the application word (0x8001) fails here.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[iDevIdx].bDevAddr + " - Bootloader firmware revision :" + saDevData[iDevIdx].bBldMajorVer + "." + saDevData[iDevIdx].bBldMinorVer, 1);
                                UpdateStatusLog("", 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                            {
                                saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[iDevIdx].uiBldStatus = 0;
                            }
                            // Progress reaches 0.5 after the info phase; the clear phase then adds
                            // 0.5 per second.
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
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (ClearFlash() == false)
                        {
                            // A failed broadcast ends the upload without a status line, and the
                            // shared status is left at eTxError.
                            return false;
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                        eState = eStateUpload.eStateClearingFlash;
                        // Replaces the 2 s timeout armed by ClearFlash with 15 s (150 ticks of 100
                        // ms), which outlasts the fixed 12 s wait below.
                        BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                        uiTickCounter = 0;
                        dtStart = DateTime.Now;
                        dtInterval = DateTime.Now;
                    }
                    break;
                case eStateUpload.eStateClearingFlash:
                    // Prints a dot and adds 0.5 to the progress bar about once a second, so
                    // roughly 12 dots and 6 percent accumulate before replies are examined.
                    if (((DateTime.Now) - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;// 1ms base counter
                    // Replies that arrive during the first 12 s are stored by ReceivedBldReply but
                    // examined only after this fixed wait. A devices still missing then are given
                    // until the 15 s timeout.
                    if (((DateTime.Now) - dtStart) > TimeSpan.FromMilliseconds(12 * 1000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);//disable timeout
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            else
                            {
                                // Same AND gathering as the info phase, but uiBldStatus is not
                                // reset first, so it keeps the READY bit left from that phase.
                                eBldMsgStatus eDevMsgStatus = eBldMsgStatus.eReplyRxed;
                                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                                {
                                    eDevMsgStatus &= saDevData[iDevIdx].eReplyStatus;
                                    uiBldStatus |= saDevData[iDevIdx].uiBldStatus;
                                }
                                if (eDevMsgStatus == eBldMsgStatus.eReplyRxed)
                                {
                                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                                {
                                    saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                                }
                                // The break button is enabled only while packets are being
                                // written.
                                btnBreakUpload.IsEnabled = true;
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
                    // One packet per round trip: send, wait for every device, then advance or
                    // resend.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            // Resets the eTxError left by the failed send, so the next tick
                            // resends the same packet until a third failure ends the upload.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2) return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On timeout the shared and per-device statuses are reset so the next tick
                        // resends the same packet, and the third timeout ends the upload. The
                        // gathering below then finds every device at eNoReply and leaves the
                        // status at eNoReply.
                        if (bBldCmdTimeOuted == true)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                            {
                                saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[iDevIdx].uiBldStatus = 0;
                            }
                            if (uiRepeatPacketCnt > 2)
                                return false;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);//disable timeout
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // Pauses 500 ms before the resend.
                            Thread.Sleep(500);
                        }
                        eBldMsgStatus eDevMsgStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                        {
                            eDevMsgStatus &= saDevData[iDevIdx].eReplyStatus;
                            uiBldStatus |= saDevData[iDevIdx].uiBldStatus;
                        }
                        if (eDevMsgStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced before the status check. A CRC failure steps it
                        // back so the same packet is resent; any other non-ready status ends the
                        // upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2) return false;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Maps packet progress onto the bar from uiProgressVal to 100. For
                        // example, with uiProgressVal 6 and 201 packets, index 100 gives 6 + 100 *
                        // 94 / 200 = 53, and index 200 gives 100.
                        pbarLog.Value = uiProgressVal + ((double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                        {
                            saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                    } 
                    // Clearing bUploadEnabled during writing diverts to eStateBreakUpload. That
                    // state's next call logs the interruption and returns false, which stops the
                    // timer.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // The phase ends when the index reaches uiTotalPacketCount - 1, so the packets
                    // written are those at indexes 0 through uiTotalPacketCount - 2.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                        {
                            saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[iDevIdx].uiBldStatus = 0;
                        }
                    }
                    break;
                case eStateUpload.eStateJumpToApp:
                    // Every tick in this phase first blocks for 100 ms.
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr + " - Jumping to application...", 0);
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (JumpToApp((byte)uiDevIdx) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);//disable timeout
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Same accepted statuses as the jump to the bootloader; each accepted
                        // device is followed by a 500 ms pause.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)
                            || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)
                            || saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            Thread.Sleep(500);
                            uiDevIdx++;
                            // After the last device the run is complete: uiDevIdx and the entries
                            // are reset and the break button is enabled again.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                                {
                                    saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eNoReply;
                                    saDevData[iDevIdx].uiBldStatus = 0;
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
                case eStateUpload.eStateUploadFinished:
                    // Reached only if UploadFW is called after the tick handler has stopped the
                    // timer; it rewinds the state for another run.
                    eState = eStateUpload.eStateJumpToBld;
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
        /// Promotes the shared status to eReplyRxed only when it is already eWaitForReply and
        /// bMsgRxedSuccesfully is set; otherwise it sets it to eWaitForReply. It changes the shared
        /// eReplyStatus and returns it as a byte, which BldCommand stores into a device entry.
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
        /// <summary>
        /// Sends one command to global address 0 for all devices, but only when the shared status
        /// is not eWaitForReply. It then marks the shared status and every device as waiting, so
        /// ReceivedBldReply accepts each reply. It arms a 2 s timeout of 20 ticks, raised on the
        /// 21st tick at about 2.1 s. A failed send sets the shared status to eTxError. Called while
        /// waiting, it sends nothing and returns false.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                {
                    saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }
                if (SerialCom_TCP3500_1048S368G.TxMsg_WriteBootloader(BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, false) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 2000);//set timeout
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
        /// <summary>
        /// Sends one command to a single device by its address, with a 1 s timeout of 10 ticks. It
        /// is guarded by that device's own status rather than the shared one. Called while that
        /// device is waiting, it sends nothing, and the entry takes the shared status returned by
        /// WaitForReply.
        /// </summary>
        public bool BldCommand(byte bDevIdx, ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500_1048S368G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);//set timeout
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
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }
        
        /// <summary>
        /// The device address travels in the packet number field, with an empty payload.
        /// </summary>
        public bool JumpToApp(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_APP, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }
        /// <summary>
        /// Same layout as JumpToApp, with the jump-to-bootloader command word.
        /// </summary>
        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }
        /// <summary>
        /// Broadcast status read; the value 0 is both the command word and the packet number.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return BldCommandBroadcast(BLD_READ_BOOT_STATUS, BLD_READ_BOOT_STATUS, new byte[0]);
        }
        /// <summary>
        /// Accepts a reply only while the shared status is eWaitForReply. It credits the first
        /// entry whose address matches bRxAddr and that is still waiting, so a repeat reply from
        /// the same device is ignored. The status word is big-endian in bytes 0 and 1; for example
        /// 0x80, 0x01 gives 0x8001. In status-only mode byte 5 holds the version as two nibbles, so
        /// 0x23 gives 2.3. Returns false when no waiting entry matched.
        /// </summary>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int iDevIdx = 0; iDevIdx < saDevData.Length; iDevIdx++)
                {
                    if (bRxAddr == saDevData[iDevIdx].bDevAddr && saDevData[iDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        saDevData[iDevIdx].uiBldStatus = (ushort)(((ushort)baRxData[0] << 8) + (ushort)baRxData[1]);
                        if(bStatusOnlyReply == false)
                        {
                            saDevData[iDevIdx].uiLastPacketIdx = uiLastPacketIdx;
                            saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true;
                        }
                        else
                        {
                            saDevData[iDevIdx].bBldMajorVer = (byte)((baRxData[5] >> 4) & 0x0F);
                            saDevData[iDevIdx].bBldMinorVer = (byte)(baRxData[5] & 0x0F);
                            saDevData[iDevIdx].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the big-endian status from bytes 0 and 1 straight into the shared uiBldStatus and
        /// marks the shared status received. Unlike ReceivedBldReply, it ignores the sender and
        /// updates no device entry.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)(((ushort)baRxData[0] << 8) + (ushort)baRxData[1]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Broadcast erase with packet number 0 and no payload; UploadFW then replaces its 2 s
        /// timeout with 15 s.
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        /// <summary>
        /// Broadcasts one packet with command word 0 and the packet index as packet number. The
        /// reply check in UploadFW treats the CRC-fail bit as a request to resend.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_BROADCAST_GLOBAL_ADDRESS, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Computes an MSB-first CRC-8 with polynomial 0x07 and initial value 0 over the first
        /// datalength bytes. Masking to 0xFF after each byte drops the bits the int shifts carry
        /// above bit 7. For example, the single byte 0x01 shifts up to 0x80 after seven rounds and
        /// on the eighth becomes 0x100 ^ 0x07, masked to 0x07. A length of 0 returns 0, and a
        /// length beyond the array throws.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0x0;
            int extract;

            for (int j = 0; j < datalength; j++)
            {
                extract = data[j] & 0xFF;
                crc = crc ^ extract;
                for (int i = 8; i > 0; i--)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                crc = crc & 0xFF;
            }
            return crc;
        }
        /// <summary>
        /// Computes an MSB-first CRC-16 with polynomial 0x1021 and initial value 0xFFFF. Empty
        /// input returns 0xFFFF, and the casts to ushort drop the bit shifted out of the top.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {
                // Shift binds tighter than XOR, so each data byte is XORed into the high byte of
                // the register.
                crc = (ushort)(crc ^ (data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)(((crc) << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)((crc) << 1);
                    }
                }
            }
            return crc;
        }
        /// <summary>
        /// Appends to the log box and scrolls to the end. Only new_line equal to 1 adds a line
        /// break, which lets the states build one line from a message and a later status word.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }
        /// <summary>
        /// Queues an empty delegate at ApplicationIdle priority and blocks until it runs, so
        /// pending rendering and input are processed first. Requires Application.Current to be set.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
            {
            }));
        }

        #region TimeOutTimer

        /// <summary>
        /// Arming converts milliseconds to ticks of the 100 ms timer by integer division, so 2000
        /// ms gives 20 and 150 ms gives 1, then restarts the count. Disarming stops the timer. Both
        /// branches clear bBldCmdTimeOuted, so a timeout from an earlier wait does not carry into
        /// the next one.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// The flag is raised on the first tick where the count exceeds uiBldCmdTimeOut, which is
        /// the 21st tick for a value of 20, about 2.1 s. The timer then stops itself.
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
        #endregion TimeOutTimer
    }
}
