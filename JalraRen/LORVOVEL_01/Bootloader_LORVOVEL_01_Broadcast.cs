/*
 * Runs a firmware upload to one or more devices as a state machine that a 1 ms DispatcherTimer
 * advances one step per tick. Each step of UploadFW sends a bootloader command, watches for its
 * reply, or checks the reply's status word. Jump commands go to one device at a time by address;
 * status, clear and page-write commands go to the broadcast address, and all devices must answer
 * before the stage moves on. ReceivedBldReply records each reply in the matching saDevData entry,
 * and a second 100 ms timer raises bBldCmdTimeOuted when a command waits too long. OpenHexFile has
 * to load the packets before StartFWUpload, which reads their count.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// This handles the firmware uploading.
    /// It use a timer to accomplish the following steps:
    ///     1. Jump to bootloader
    ///     2. Read bootloader status and got the information about the bootloader firmware
    ///     3. Clear databank in order to make room for the new firmware
    ///     4. Write firmware to databank of the device
    ///     5. Jump to application 
    /// </summary>
    public class Bootloader_LORVOVEL_01_Broadcast
    {
        /// <summary>
        /// Stages that UploadFW walks through in declaration order during a normal run.
        /// eStateBreakUpload is entered only from the write stage when bUploadEnabled has been
        /// cleared. The tick handler stops the timer on seeing eStateUploadFinished.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld,        // jump to bootloader
            eStateGetBldInfo,       // read bootloader version info
            eStateClearFlash,       // start to clear flash
            eStateClearingFlash,    // wait until it will be cleared  
            eStateWriteFlash,       // write the application
            eStateJumpToApp,        // reset the microcontroller in order to get the application.
            eStateBreakUpload,      // if user had a change of mind
            eStateUploadFinished,   // uploading has been done
        }
        /// <summary>
        /// The numeric values matter: eNoReply is 0, eWaitForReply 1, eReplyRxed 2 and eTxError 3.
        /// The broadcast stages combine device states with a bitwise AND, so reordering these
        /// members changes how those stages detect that every device has answered.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply,               // no msg expected
            eWaitForReply,          // reply messafge not arrived yet
            eReplyRxed,             // reply message arrived
            eTxError,               // at sending the command has cropped an error.
        }
        /// <summary>
        /// One record per target device. ReceivedBldReply fills the status word, the version bytes
        /// and the reply state. This per-device eReplyStatus is separate from the shared
        /// eReplyStatus field that the broadcast stages use.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            public UInt16 uiBldStatus;
            public ushort uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus;
        }
        /// <summary>
        /// Being static, this stage is shared by every instance of the class.
        /// </summary>
        private static eStateUpload eState;
        // COMMAND IDs
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        /// <summary>
        /// Command sent by GetBldStatusAndInfo. Its replies are read as version bytes because
        /// bStatusOnlyReply is true during that stage.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x04;
        public const UInt16 BLD_WRITE_PAGE = 0x02;
        public const UInt16 BLD_CLEAR_FLASH = 0x01;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0;

        // STATUS bits
        public const UInt16 BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// The broadcast stages accept only a combined status exactly equal to BLD_STATUS_READY.
        /// The jump stages also accept READY together with APP_WORD or NO_APP. In the write stage,
        /// a set CRC_FAIL bit resends the packet instead of aborting.
        /// </summary>
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;  // indicates the status structure is valid

        // keys
        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;                   // slave broadcast address
        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;            // key to pass to boot control field 
        /// <summary>
        /// ClearFlash sends this key in the packet-number field of the clear command.
        /// </summary>
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;			// key to pass to boot control

        /// <summary>
        /// dtStart marks when flash clearing began. dtInterval marks when the last progress dot was
        /// printed. Both are set when the clear command is accepted.
        /// </summary>
        DateTime dtStart, dtInterval;
        UInt16 uiTickCounter;

        /// <summary>
        /// One entry per address passed to StartFWUpload, in the same order. uiDevIdx walks this
        /// array in the jump stages.
        /// </summary>
        Bootloader_LORVOVEL_01_Broadcast.sDeviceData[] saDevData;

        /// <summary>
        /// baHexFileAsString holds one element per packet. Its length becomes uiTotalPacketCount,
        /// and the write stage sends element uiPacketIdx as packet number uiPacketIdx.
        /// </summary>
        public byte[] baHexFileAsBinary;
        public byte[][] baHexFileAsString;
        public ulong hex_start_address = 0;
        /// <summary>
        /// Filled by ReadBinaryFile and passed to GetBytes so the app-info bytes are read with the
        /// matching address width.
        /// </summary>
        public Boolean hexformat_32bit = false;

        private byte[] _bDevAddr;
        /// <summary>
        /// WaitForReply turns a waiting shared status into eReplyRxed only while this is true.
        /// </summary>
        private Boolean bMsgRxedSuccesfully = false;
        /// <summary>
        /// In the broadcast stages this is the OR of every device's status word, so a bit set by
        /// any single device shows in it. ReceivedBldPacket also writes it directly.
        /// </summary>
        private UInt16 uiBldStatus = 0;
        private byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;
        /// <summary>
        /// Packet number of the command most recently sent. ReceivedBldReply copies it into the
        /// record of each device that answers.
        /// </summary>
        private UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// True only in the bootloader-info stage. ReceivedBldReply then reads reply bytes 10 and
        /// 11 as major and minor version instead of a packet number.
        /// </summary>
        private Boolean bStatusOnlyReply = true;  // current txed command is status reading, so on;y status datas are in response
        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Shared reply state for broadcast commands. The jump stages work on the per-device states
        /// instead, but still set this to waiting, because ReceivedBldReply ignores every reply
        /// unless it is waiting.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        // Upload FW
        private Boolean _bUploadEnabled = false;
        /// <summary>
        /// bBldCmdTimeOuted is raised by the 100 ms timer once uiBldCmdTimeOutTickCnt passes
        /// uiBldCmdTimeOut, a limit counted in ticks. BldTimeout clears both the flag and the
        /// count.
        /// </summary>
        private Boolean bBldCmdTimeOuted = false;
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        private UInt16 uiBldCmdTimeOut = 0;
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        /// <summary>
        /// uiPacketIdx is the packet being written. uiRepeatPacketCnt counts retries of that
        /// packet, and a third retry aborts the upload. uiRepeatedPacketSum totals the retries of
        /// all packets and is logged at the end.
        /// </summary>
        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        private UInt16 uiRepeatPacketCnt = 0;
        private UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// UploadFW and UpdateStatusLog use these controls without null checks, so they need to be
        /// assigned before the upload starts.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        /// <summary>
        /// Progress-bar value, truncated to an integer, when writing began. Write progress is
        /// scaled from this value up to 100.
        /// </summary>
        private UInt16 uiProgressVal = 0;
        /// <summary>
        /// Index into saDevData of the device being handled by the jump stages.
        /// </summary>
        private UInt16 uiDevIdx = 0;

        /// <summary>
        /// Creates both timers with their handlers, leaves both stopped, and sets bUploadEnabled.
        /// StartFWUpload is what enables them.
        /// </summary>
        public Bootloader_LORVOVEL_01_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // With a 1 ms interval, the state machine runs about as often as the dispatcher
            // allows.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // Setting IsEnabled false right after Start leaves the timer stopped until
            // StartFWUpload enables it.
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides by this 100 ms interval, so a limit of 1500 ms becomes 15 ticks.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        public byte[] bDevAddr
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
        public Boolean bUploadEnabled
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

        /// <summary>
        /// Reads the file twice: as text, into the packet array, and as binary, from which 16
        /// app-info bytes are taken at a fixed address. Bytes 1 and 3 give the firmware revision,
        /// and bytes 9, 8, 6 and 7 are shown as the date. If the text read fails, the method
        /// returns false with a message and the binary read is skipped.
        /// </summary>
        public Boolean OpenHexFile(String filename, out String sAppInfo)
        {
            BinaryFile bf = new BinaryFile();
            byte[] baHexFileAppInfo;
            if (bf.ReadBinaryFileAsText(filename, out baHexFileAsString) == true)
            {
                bf.ReadBinaryFile(filename, out baHexFileAsBinary,out hexformat_32bit);
                baHexFileAppInfo = bf.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16,hexformat_32bit);
                bFWrevMajor = baHexFileAppInfo[1];
                bFWrevMinor = baHexFileAppInfo[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                   "    Firmware Date      : " + baHexFileAppInfo[9].ToString("X") + "." + baHexFileAppInfo[8].ToString("X") + "." + baHexFileAppInfo[6].ToString("X") + baHexFileAppInfo[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        } 

        /// <summary>
        /// Builds a device record for each address, resets the packet counters and the stage, and
        /// enables both timers. From there, the upload timer's ticks drive the process.
        /// baHexFileAsString must already be loaded, because its Length is read here.
        /// </summary>
        public Boolean StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;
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
            // The write stage ends when uiPacketIdx reaches this count minus one.
            uiTotalPacketCount = (ushort)(baHexFileAsString.Length);
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            // Called before the first command goes out, so no earlier frame is carried into this
            // upload.
            Protocol_LORVOVEL_01.ResetRxedMessageFrame();
            uiDevIdx = 0;

            return true;
        }
        /// <summary>
        /// Stops both timers at once and puts the stage back at the jump to the bootloader, so a
        /// later StartFWUpload starts from the beginning. The cleared bUploadEnabled is the flag
        /// the write stage checks.
        /// </summary>
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
        /// <summary>
        /// The timer is stopped while UploadFW runs, so a long step, including its Thread.Sleep
        /// calls, cannot overlap the next tick. It is restarted only if the step succeeded and the
        /// upload is not finished.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if (UploadFW() == false)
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
        /// Runs one step of the current stage per call and returns false only on a failure that
        /// ends the upload. Each stage has three substeps: send the command when nothing is
        /// pending, fail on timeout while waiting, and check the status once every expected reply
        /// is in.
        /// </summary>
        public Boolean UploadFW()
        {
            switch (eState)
            {
                // Devices are switched into the bootloader one at a time, tracked by
                // saDevData[uiDevIdx].eReplyStatus instead of the shared state.
                case eStateUpload.eStateJumpToBld:

                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // All records are cleared before the first device's command. Later devices
                        // therefore find their own state at eNoReply when uiDevIdx reaches them.
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // Stops any running timeout; BldCommand starts a new 1000 ms one after
                        // sending.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : "+saDevData[uiDevIdx].bDevAddr.ToString()+" - Jumping to bootloader...", 0);
                        // ReceivedBldReply drops every reply unless the shared state is waiting,
                        // so this is set even though this stage follows the per-device state.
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
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The accepted status words are exactly 0x0001 (READY), 0x0005 (READY with
                        // NO_APP) and 0x8001 (READY with APP_WORD). Any other word, such as 0x0003
                        // with CRC_FAIL set, ends the upload.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Holds the dispatcher thread for 3 s before the next device is
                            // addressed.
                            System.Threading.Thread.Sleep(3000);
                            uiDevIdx++;
                            // With three addresses, this passes after index 2 as uiDevIdx becomes
                            // 3. The records are then cleared for the broadcast stages.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                    saDevData[i].uiBldStatus = 0;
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
                    // Makes ReceivedBldReply store reply bytes 10 and 11 as the bootloader
                    // version.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // Sends one broadcast. BldCommandBroadcast marks the shared state and
                        // every device as waiting and starts a 1500 ms timeout. The success logged
                        // here means only that the command was sent.
                        if (GetBldStatusAndInfo() == false)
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
                        // Starts from eReplyRxed (2) and ANDs in each device. States {2, 2, 1}
                        // give 0 and keep waiting; {2, 2, 2} stay 2. ORing the status words means
                        // that words 0x0001 and 0x0003 combine to 0x0003, which fails the check
                        // below.
                        eBldMsgStatus eAllAnswered = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            eAllAnswered &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (eAllAnswered == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The combined word must be exactly READY, so an APP_WORD or NO_APP bit
                        // from any device fails here even though the jump stages accept those
                        // bits.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString() + "." + saDevData[i].bBldMinorVer.ToString(), 1);                                
                                UpdateStatusLog("", 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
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
                    // Clearing replies carry a packet number rather than version bytes.
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (ClearFlash() == true)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // Replaces the 1500 ms limit that BldCommandBroadcast has just set:
                            // 15000 / 100 gives 150 ticks, so the timeout flag rises once the
                            // count passes 150, after about 15 s.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateClearingFlash:
                    // Once a second, a progress dot is printed and the bar advances by half a
                    // point.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // 5000 × 2.4 is 12000 ms, so replies are not examined until 12 s after the
                    // clear started. Replies that arrive earlier are already stored per device by
                    // ReceivedBldReply and are counted here.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(5000 * 2.4))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            eBldMsgStatus eAllAnswered = eBldMsgStatus.eReplyRxed;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                eAllAnswered &= saDevData[i].eReplyStatus;
                                // uiBldStatus is not reset in this stage, so the OR builds on the
                                // READY word left from the info stage.
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }
                            if (eAllAnswered == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                // The break button stays enabled from here until the jump to the
                                // application disables it.
                                btnBreakUpload.IsEnabled = true;
                                // With the bar at 6.5, this stores 6, the starting point for write
                                // progress.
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
                case eStateUpload.eStateWriteFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Recorded before sending, so ReceivedBldReply can copy the number of the
                        // packet each reply belongs to.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // A failed send leaves the same packet pending, and the next tick
                            // resends it. The third failure in a row ends the upload.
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
                        // On timeout, every device is reset and the timer is stopped. After a 500
                        // ms pause, the AND below then yields 0, the shared state stays eNoReply,
                        // and the next tick resends the same packet.
                        if (bBldCmdTimeOuted == true)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            else
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        eBldMsgStatus eAllAnswered = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            // Every device is AND-ed in. One still waiting (1) or reset (0) clears
                            // the result, so the stage waits until every device has replied.
                            eAllAnswered &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }
                        if (eAllAnswered == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Advanced before the status is checked; a CRC failure steps it back so
                        // the same packet is sent again.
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
                        // Spreads the rest of the bar over the packets. With uiProgressVal 6 and
                        // 101 packets, index 50 gives 6 + 50 × 94 / 100 = 53, and index 100
                        // reaches 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // Checked on every tick of this stage, so clearing bUploadEnabled takes effect
                    // between packets.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Also checked on the tick that just advanced uiPacketIdx. Reaching the limit
                    // logs the summed retries and clears the records for the jump to the
                    // application.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }
                    break;
                // Mirrors the jump to the bootloader, one device at a time, with a 100 ms pause at
                // the start of every tick.
                case eStateUpload.eStateJumpToApp:
                    System.Threading.Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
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
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            System.Threading.Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // The tick handler stops the timer when it sees this stage;
                                // uiDevIdx goes back to 0 for a later upload.
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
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
                    // Reached only if UploadFW runs again after finishing; it rearms the first
                    // stage.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    // Returning false makes the tick handler stop the timer and log a failure
                    // after the interruption message.
                    return false;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Turns a waiting shared state into eReplyRxed only when bMsgRxedSuccesfully is set. Any
        /// other state, including eReplyRxed or eTxError, becomes eWaitForReply. The new state is
        /// returned as a byte.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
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
        /// Sends one command to the broadcast address so that every device gets it at once. If the
        /// shared state is already waiting, nothing is sent and false is returned after
        /// WaitForReply updates that state. UploadFW calls this only when the shared state is
        /// eNoReply.
        /// </summary>
        public bool BldCommandBroadcast(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // Every device is marked as waiting before the send, so ReceivedBldReply accepts a
                // reply from each of them.
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }
                if (SerialCom_LORVOVEL_01.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
                {
                    // 1500 ms at the 100 ms tick is a limit of 15 ticks.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                else
                {
                    // A failed send leaves the shared status at eTxError; the write stage sets it
                    // back to eNoReply to resend.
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
        /// Per-device form of BldCommandBroadcast, sent to saDevData[bDevIdx].bDevAddr with a 1000
        /// ms limit (10 ticks). It does not change the shared state; the jump stages set that
        /// themselves.
        /// </summary>
        public bool BldCommand(byte bDevIdx,UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_LORVOVEL_01.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true) == true)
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
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }
        /// <summary>
        /// Sends BLD_JUMP_TO_BLD to one device, with that device's address in the packet-number
        /// field and no data.
        /// </summary>
        public bool JumpToApp(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }
        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }
        /// <summary>
        /// Broadcast BLD_BOOT_CONTROL with packet number 0 and no data.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {
            return  BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new byte[0]);
        }
        /// <summary>
        /// Ignores every reply unless the shared state is waiting. Otherwise it serves the first
        /// record whose address matches and which is still waiting. A duplicate reply, or one from
        /// an unknown address, returns false. The status word is big-endian in bytes 8 and 9, so
        /// 0x80 and 0x01 give 0x8001. baRxData needs at least 12 bytes.
        /// </summary>
        public bool ReceivedBldReply(Byte bRxAddr,Byte[] baRxData)
        {
            if(eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for(int i = 0;i < saDevData.Length;i++)
                {
                    if (bRxAddr == saDevData[i].bDevAddr && saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        saDevData[i].uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                        // In the non-info stages, the record takes the current packet number and
                        // is marked as replied.
                        if (bStatusOnlyReply == false)
                        {
                            saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                            if (saDevData[i].uiLastPacketIdx == ((ushort)((baRxData[10] << 8) + baRxData[11])))
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            else
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                        else
                        {
                            saDevData[i].bBldMajorVer = baRxData[10];
                            saDevData[i].bBldMinorVer = baRxData[11];
                            saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true;
                        }
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Single-reply form: it writes the shared status word and the shared state directly and
        /// leaves the per-device records untouched. It returns false when nothing is pending.
        /// </summary>
        public bool ReceivedBldPacket(Byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (uiLastPacketIdx == ((ushort)((baRxData[10] << 8) + baRxData[11])))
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
        /// <summary>
        /// The clear key travels in the packet-number field.
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new byte[0]);
        }
        /// <summary>
        /// The packet index doubles as the packet number that replies echo in bytes 10 and 11.
        /// </summary>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        /// <summary>
        /// Uses an MSB-first CRC-8 with polynomial 0x07, masked to 8 bits after each byte. Bits
        /// above bit 7 never shift back down, so the 0xFFFF start acts as 0xFF. With datalength 0
        /// the loop never runs and 0xFFFF is returned.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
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
                    {
                        crc <<= 1;
                    }
                }
                crc &= 0xFF;
            }
            return crc;
        }
        /// <summary>
        /// Uses an MSB-first CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR,
        /// the CRC-16/CCITT-FALSE parameters. A datalength of 0 returns 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                // Each data byte enters the high byte of the register, and the compound shift
                // drops bit 15 when the value is cast back to UInt16.
                crc ^= (UInt16)((UInt16)(data[i] & 0xFF) << 8);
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
        /// new_line 1 ends the line. Any other value leaves it open, so "Packet 3..." and the
        /// status that follows share one line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }
        /// <summary>
        /// Invokes an empty delegate at ApplicationIdle priority. The synchronous Invoke returns
        /// only after pending work of higher priority, such as rendering and input, has run.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                                  new System.Threading.ThreadStart(delegate { }));
        }
        /// <summary>
        /// Converts milliseconds into ticks of the timeout timer: 1500 / 100 = 15.
        /// Interval.Milliseconds is only the millisecond component of the interval, which equals
        /// the whole interval at 100 ms. Disabling stops the timer and clears the flag.
        /// </summary>
        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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
        /// The flag rises on the tick after the limit, the 16th tick for a limit of 15, about 1.6
        /// s. The timer then stops itself until BldTimeout starts it again.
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
