/*
 * Runs a firmware upload to one or more devices as a state machine stepped by a WPF
 * DispatcherTimer, where each tick runs one small step of UploadFW for the current eState.
 * OpenHexFile loads the image as one byte array per packet. StartFWUpload then records the device
 * addresses and enables the timers, and the steps run in this order: a jump to the bootloader for
 * each device in turn, a broadcast status read, a broadcast flash erase, one broadcast per packet,
 * and a jump to the application for each device in turn. Replies come in through ReceivedBldReply,
 * which marks the device's entry in saDevData, and UploadFW combines those entries to decide
 * whether a step has been answered. A second timer with a 100 ms tick sets bBldCmdTimeOuted when a
 * command's time limit passes, and UploadFW polls that flag while it waits. The UI fields tbLog,
 * pbarLog and btnBreakUpload must be assigned before an upload starts.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;



namespace GardeRex_Utility.TCP3500_1048S368G
{
    /// <summary>
    /// Keeps all upload progress in instance fields, apart from the static eState, so one instance
    /// drives one upload at a time and replies must be passed in through ReceivedBldReply.
    /// </summary>
    public class Bootloader_TCP3500_1048S368G_Broadcast
    {
        /// <summary>
        /// Reply state used for the whole session (eReplyStatus) and for each device. The explicit
        /// values matter because UploadFW combines device states with bitwise AND starting from
        /// eReplyRxed: 2 &amp; 2 stays 2, while 2 &amp; 1 (waiting) or 2 &amp; 0 gives 0.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3,
        }

        /// <summary>
        /// Steps of UploadFW in the order they normally run. eStateBreakUpload is entered only from
        /// eStateWriteFlash when bUploadEnabled is cleared, and reaching eStateUploadFinished makes
        /// the tick handler stop the timer.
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
        /// Record for one device, one per address given to StartFWUpload. ReceivedBldReply fills in
        /// the status word, the bootloader version and the reply state, and UploadFW resets them
        /// between steps.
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

        public byte[] baHexFileAsBinary = null;
        /// <summary>
        /// Holds one element per packet. StartFWUpload takes the packet count from its length, and
        /// eStateWriteFlash sends element uiPacketIdx as packet number uiPacketIdx.
        /// </summary>
        public byte[][] baHexFileAsString;

        private byte[] _bDevAddr = null;

        public ulong hex_start_address = 0;
        public bool hexformat_32bit = false;

        private bool bMsgRxedSuccesfully = false;

        /// <summary>
        /// Combined status for broadcast steps. UploadFW ORs together the status words of the
        /// devices, so one device reporting an extra flag makes the result differ from
        /// BLD_STATUS_READY.
        /// </summary>
        private ushort uiBldStatus = 0;

        private byte _bPacketSize = 0;
        private ushort _bPageSize = 1024;
        /// <summary>
        /// Packet number of the packet most recently sent in eStateWriteFlash; ReceivedBldReply
        /// copies it into the record of the device that replies.
        /// </summary>
        private ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Selects how ReceivedBldReply reads a reply. It is true during the status and info read,
        /// where byte 5 carries the bootloader version, and false in the other steps.
        /// </summary>
        private bool bStatusOnlyReply = true;
        /// <summary>
        /// Cleared by BreakUpload; eStateWriteFlash checks it on every tick after handling replies.
        /// </summary>
        private bool _bUploadEnabled = false;

        /// <summary>
        /// Command timeout state. BldTimeout sets uiBldCmdTimeOut as a number of timer ticks and
        /// clears the flag. tmrBldCmdTimeOut_Tick counts ticks in uiBldCmdTimeOutTickCnt and sets
        /// the flag once the count passes the limit.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;

        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;

        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// Counts failed attempts at the current packet, whether from a failed send, a timeout or a
        /// CRC failure. It is cleared only when a packet is acknowledged READY, at which point it
        /// is added to uiRepeatedPacketSum, the total that is logged at the end.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;

        /// <summary>
        /// Progress-bar value reached when the erase finishes; packet progress is spread over the
        /// rest of the bar, from this value up to 100.
        /// </summary>
        private ushort uiProgressVal = 0;

        /// <summary>
        /// Index into saDevData of the device handled by the one-device-at-a-time steps, which are
        /// the jump to the bootloader and the jump to the application.
        /// </summary>
        private ushort uiDevIdx = 0;

        /// <summary>
        /// Command words passed to TxMsg_WriteBootloader. BLD_READ_BOOT_STATUS (0) is also the
        /// command for data packets in WriteDataToFlash and the value used to clear status words.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x8000;
        public const ushort BLD_JUMP_TO_APP = 0x4000;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;


        /// <summary>
        /// Status word bits returned in replies. They are separate flags, so a reply can carry, for
        /// example, BLD_STATUS_APP_WORD | BLD_STATUS_READY = 0x8001.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        /// <summary>
        /// Address used by BldCommandBroadcast so that a single transmission serves every device.
        /// </summary>
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x0000;

        /// <summary>
        /// Readable names for the bEnable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Timing of the erase wait: dtStart marks when erasing began and dtInterval when the last
        /// progress dot was written.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;



        /// <summary>
        /// Created by StartFWUpload in the same order as the address array; that order decides
        /// which device is handled first in the one-device-at-a-time steps.
        /// </summary>
        private sDeviceData[] saDevData;

        public byte[] bDevAddr { get { return _bDevAddr; } set { _bDevAddr = value; } }

        /// <summary>
        /// Controls supplied by the owner of this object. UploadFW and UpdateStatusLog use them
        /// directly, so they must be set before StartFWUpload.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public System.Windows.Controls.TextBox tbLog;
        public System.Windows.Controls.ProgressBar pbarLog;
        public System.Windows.Controls.Button btnBreakUpload;


        public byte bPacketSize { get { return _bPacketSize; } set { _bPacketSize = value; } }
        public ushort bPageSize { get { return _bPageSize; } set { _bPageSize = value; } }
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; } }
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }
        public byte bFWrevBuild { get { return _bFWrevBuild; } set { _bFWrevBuild = value; } }

        private eBldMsgStatus eReplyStatus;

        public DispatcherTimer tmrBldCmdTimeOut;
        /// <summary>
        /// Current step of the upload. It is static, so every instance of this class shares one
        /// state.
        /// </summary>
        private static eStateUpload eState;

        /// <summary>
        /// Wires both timers and then disables them at once (setting IsEnabled to false stops a
        /// DispatcherTimer), so nothing runs until StartFWUpload enables them. The upload timer's 1
        /// ms interval lets steps follow each other as fast as the dispatcher allows.
        /// </summary>
        public Bootloader_TCP3500_1048S368G_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); //100ms
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        /// <summary>
        /// Open hex file.
        /// </summary>
        /// <returns>Application revision and date.</returns>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // Sixteen bytes read from the binary image at a fixed address; the revision and date
            // shown to the user come from them.
            byte[] baHexFileParmAsBinary; // application "parameters"

            BinaryFile bf = new BinaryFile();

            // Read file stream as text
            if (bf.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                /// Read file stream as binary
                bf.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);

                /// Get application parameters
                baHexFileParmAsBinary = bf.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
                // Only bytes 1, 3 and 5 are used for the revision parts; the build value is stored
                // in bFWrevBuild but is not part of the returned text.
                bFWrevMajor = baHexFileParmAsBinary[1];
                bFWrevMinor = baHexFileParmAsBinary[3];
                bFWrevBuild = baHexFileParmAsBinary[5];
                // Writes the date in hexadecimal as byte 9, a dot, byte 8, a dot, then bytes 6 and
                // 7 joined together. Format "X" drops leading zeros, so a byte 0x05 appears as 5.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + baHexFileParmAsBinary[9].ToString("X") + "." + baHexFileParmAsBinary[8].ToString("X") + "." + baHexFileParmAsBinary[6].ToString("X") + baHexFileParmAsBinary[7].ToString("X") + Environment.NewLine + Environment.NewLine;

                return true;
            }

            // Reached only when ReadBinaryFileAsText returns false.
            sAppInfo = "No Application Info in hex file";
            return false;
        }

        /// <summary>
        /// Start upload procedure.
        /// </summary>
        /// <param name="bAddress">Device addresses.</param>
        /// <returns>"Success" or "Fail"</returns>
        public bool StartFWUpload(byte[] bAddress)
        {

            bDevAddr = bAddress;
            // Creates one zero-initialised record per address, so every device starts with
            // eNoReply and status 0.
            saDevData = new sDeviceData[bAddress.Length];

            for (int idx = 0; idx < bAddress.Length; idx++)
            {
                saDevData[idx].bDevAddr = bAddress[idx];
            }

            /// Start FW upload automata
            eState = eStateUpload.eStateJumpToBld;

            bUploadEnabled = true;

            // Enabling the upload timer starts the state machine. The timeout timer enabled here
            // is stopped again by the first eStateJumpToBld tick, through BldTimeout, before any
            // command is sent.
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            // Sets the packet count from the data loaded by OpenHexFile, so that call must have
            // succeeded first. Writing stops when the packet index reaches this count minus one.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;

            uiPacketIdx = 0;
            uiDevIdx = 0;

            Protocol_TCP3500_1048S368G.ResetRxedMessageFrame();

            return true;
        }

        /// <summary>
        /// Stop upload procedure.
        /// </summary>
        /// <returns>"Success" or "Fail"</returns>
        public bool BreakUpload()
        {
            // Stops both timers directly, so no further tick runs. eState returns to
            // eStateJumpToBld so that a later StartFWUpload starts from the first step.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        private void tmrUpload_Tick(object sender, EventArgs e)
        {

            // Stopping the timer while UploadFW runs keeps a new tick from arriving during its
            // Thread.Sleep calls. The timer is restarted at the end unless the upload has finished
            // or failed.
            tmrUpload.Stop();


            // A false return ends the run: the upload timer stays stopped, and only a new
            // StartFWUpload starts it again.
            if (UploadFW() == false)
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
        /// Uploading bootloader
        /// </summary>
        /// <returns>True for success. Otherwise false</returns>
        /// 

        public bool UploadFW()
        {
            // Each call does one small step for eState and returns, and the timer calls it again.
            // Most steps have three phases keyed on a reply status: eNoReply sends the command,
            // eWaitForReply polls for the timeout (and, in broadcast steps, checks whether every
            // device has answered), and eReplyRxed checks the status word and moves on.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    // Only the current device's state is checked. Sending to this device resets
                    // every record to eNoReply, so the next device is also in eNoReply when its
                    // turn comes.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        //////progress bar /////////
                        pbarLog.Value = 0;
                        /////////////////
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int idx = 0; idx < saDevData.Length; idx++)
                        {
                            saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
                        }
                        // Stops any running timeout before the single-device command. BldCommand
                        // then restarts it with 1000 ms, which is a limit of 10 ticks, flagged on
                        // the 11th.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // The session state must be eWaitForReply before sending, because
                        // ReceivedBldReply ignores every reply otherwise.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // The device's address goes into the packet-number slot of the command,
                        // and the payload is empty.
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
                            // A device that does not answer its jump before the timeout ends the
                            // whole upload; this step has no retry.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The accepted status words are exactly 0x8001, 0x0005 and 0x0001; any
                        // other value, such as READY together with a failure bit, ends the upload.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s before the next device is addressed.
                            Thread.Sleep(3000);
                            uiDevIdx++;
                            // After the last device, every record is cleared ready for the
                            // broadcast status read.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                for (int idx = 0; idx < saDevData.Length; idx++)
                                {
                                    saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                                    saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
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
                    // Replies in this step carry the bootloader version, which ReceivedBldReply
                    // decodes only while this flag is true.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // Broadcasts a status read with a 2000 ms timeout; the success line that
                        // follows only means the transmission went out.
                        if (GetBldStatusAndInfo() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // If any device is still silent when the 2 s timeout expires, the step
                        // fails.
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Combines every device's reply state with AND and their status words with
                        // OR. With two devices, eReplyRxed & eWaitForReply is 0, so the step keeps
                        // waiting; once both are eReplyRxed the result stays 2 and the session
                        // moves on to eReplyRxed.
                        eBldMsgStatus eMsgStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = BLD_READ_BOOT_STATUS;
                        for (int idx = 0; idx < saDevData.Length; idx++)
                        {
                            eMsgStatus &= saDevData[idx].eReplyStatus;
                            uiBldStatus |= saDevData[idx].uiBldStatus;
                        }

                        if (eMsgStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The OR of all status words must be exactly 0x0001. If one device reports
                        // 0x0001 and another 0x0005, the combined 0x0005 fails the upload.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {

                            for (int idx = 0; idx < saDevData.Length; idx++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[idx].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[idx].bBldMajorVer.ToString() + "." + saDevData[idx].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int idx = 0; idx < saDevData.Length; idx++)
                            {
                                saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        //for Progress Bar
                        pbarLog.Value += 0.5;
                    }
                    break;
                case eStateUpload.eStateClearFlash:
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // ClearFlash broadcasts the erase and sets a 2000 ms timeout. On success
                        // that timeout is replaced by one of 15000 ms (150 ticks), and the erase
                        // wait starts timing from now. A failed send ends the upload without a log
                        // line.
                        if (ClearFlash() == true)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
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
                    // Once per second a dot is logged and the bar advances half a percent, so the
                    // user sees progress while the devices erase.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        //for Progress Bar
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    // Replies may arrive at any time but are only examined after 12 s. With the 15
                    // s timeout set on entry, this leaves roughly 3 s before bBldCmdTimeOuted is
                    // seen.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {

                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            eBldMsgStatus eMsgStatus = eBldMsgStatus.eReplyRxed;
                            for (int idx = 0; idx < saDevData.Length; idx++)
                            {
                                eMsgStatus &= saDevData[idx].eReplyStatus;
                                uiBldStatus |= saDevData[idx].uiBldStatus;
                            }
                            if (eMsgStatus == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // When every device reports READY after erasing, the break button is
                            // enabled again and the current bar value becomes the base for packet
                            // progress. The cast to ushort drops the fraction, so 5.5 becomes 5.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                for (int idx = 0; idx < saDevData.Length; idx++) saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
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
                    byte[] bLenData = new byte[bPacketSize];

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {

                        // Stores the packet number before sending, so ReceivedBldReply can record
                        // it with each device's reply.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // Sends element uiPacketIdx to every device as packet number uiPacketIdx,
                        // with a 2000 ms timeout.
                        if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx] ) == false)
                        {
                            /// Retry this packet 2 times                      
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // This count is shared with timeouts and CRC failures for the same
                            // packet; it reaches 3 on the third failed attempt, and that ends the
                            // upload.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On timeout every device is reset to eNoReply, so the next tick resends
                        // the same packet after a 500 ms pause.
                        if (bBldCmdTimeOuted == true)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int idx = 0; idx < saDevData.Length; idx++)
                            {
                                saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
                            }
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            Thread.Sleep(500);
                        }

                        // Every device is folded in, and any device still waiting or reset
                        // drives the result to 0. Once all have replied, eMsgStatus stays
                        // eReplyRxed and the packet counts as answered.
                        eBldMsgStatus eMsgStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = BLD_READ_BOOT_STATUS;
                        for (int idx = 0; idx < saDevData.Length; idx++)
                        {
                            eMsgStatus &= saDevData[idx].eReplyStatus;
                            // Only the status words of devices marked eReplyRxed are included in
                            // the combined value.
                            if (saDevData[idx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                uiBldStatus |= saDevData[idx].uiBldStatus;
                            }
                        }
                        if (eMsgStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }

                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index moves on first. A CRC failure steps it back so the same packet
                        // is resent. Any other non-READY status ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // An acknowledged packet adds its failed attempts to the running total
                            // and starts the next packet with a clean count.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // The same limit as for failed sends applies, counting every failure
                            // of this packet.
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
                        //for Progress Bar
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d);
                        // Clearing every reply state lets the next tick send the next packet, or
                        // the same packet again after a CRC failure.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int idx = 0; idx < saDevData.Length; idx++) saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    if (bUploadEnabled == false)
                    {
                        // The new state takes effect on the next UploadFW call, which logs the
                        // interruption and returns false.
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Checked after the increment, so writing ends when the index reaches the last
                    // element; elements 0 through count−2 are sent as packets.
                    if (uiPacketIdx == uiTotalPacketCount-1)

                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int idx = 0; idx < saDevData.Length; idx++)
                        {
                            saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
                        }

                    }


                    break;
                // Works like eStateJumpToBld: one device at a time, a single-device command with a
                // 1000 ms timeout, and the same three accepted status words. Every tick of this
                // step first sleeps 100 ms on the UI thread.
                case eStateUpload.eStateJumpToApp:
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int idx = 0; idx < saDevData.Length; idx++)
                        {
                            saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[idx].uiBldStatus = BLD_READ_BOOT_STATUS;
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
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) ||
                            (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            // Pauses briefly before the next device. After the last device the
                            // upload is reported done, and eStateUploadFinished makes the tick
                            // handler stop the timer.
                            Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int idx = 0; idx < saDevData.Length; idx++) saDevData[idx].eReplyStatus = eBldMsgStatus.eNoReply;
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
                    // Reached only if UploadFW is called again after finishing; it puts the
                    // machine back at its first step.
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Wait for received reply
        /// </summary>
        /// <returns>"1 - reply has been received"; "0 - no reply has been received"</returns>
        public byte WaitForReply()
        {
            // Moves the session from waiting to replied only when bMsgRxedSuccesfully is set; in
            // every other case it sets eWaitForReply, even from eNoReply or eReplyRxed. The
            // numeric enum value is returned so callers can cast it back.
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
        /// Send Bootloader command to all devices
        /// </summary>
        /// <param name="uiBldCmd">Bootloader command</param>
        /// <param name="uiPacketNumber">Packet number. When packet number is 0, tx data is not included in the message</param>
        /// <param name="baPacketData">Packet data</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Sends only when the session is not already waiting. Otherwise the call just polls
            // WaitForReply and returns false, so a second broadcast cannot go out before the first
            // is answered or times out.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                // Marks every device as waiting before the send so that ReceivedBldReply will
                // accept each device's answer.
                for (int idx = 0; idx < saDevData.Length; idx++)
                {
                    saDevData[idx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                // Sends to the global address with false as the final argument, whereas BldCommand
                // uses the device's own address and true.
                if (SerialCom_TCP3500_1048S368G.TxMsg_WriteBootloader(BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, false) == true)
                {
                    // 2000 ms over 100 ms ticks gives a limit of 20, and the timeout flag is set
                    // on the 21st tick.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 2000);
                    return true;
                }
                else
                {
                    // eTxError (3) records the failed send; eStateWriteFlash sets it back to
                    // eNoReply so the packet is tried again.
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
        /// Send Bootloader command to specific device
        /// </summary>
        /// <param name="bDevIdx">Device index</param>
        /// <param name="uiBldCmd">Bootloader command</param>
        /// <param name="uiPacketNumber">Packet number. When packet number is 0, tx data is not included in the message</param>
        /// <param name="baPacketData">Packet data</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool BldCommand(byte bDevIdx, ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Uses the same guard as the broadcast version, but on this device's own reply state;
            // the session-level state is left to the caller.
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP3500_1048S368G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true) == true)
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
                // A poll made while the device is waiting writes the session-level result of
                // WaitForReply into this device's record.
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        /// <summary>
        /// Jump to application
        /// </summary>
        /// <param name="bDevIdx">Device index</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool JumpToApp(byte bDevIdx)
        {
            // Passes the device's address as the packet number, with an empty payload.
            return BldCommand(bDevIdx, BLD_JUMP_TO_APP, saDevData[bDevIdx].bDevAddr, new byte[]{});
        }

        /// <summary>
        /// Jump to bootloader
        /// </summary>
        /// <param name="bDevIdx">Device index</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new byte[] { });
        }

        /// <summary>
        /// Get bootloader status and information
        /// </summary>
        /// <returns>True for success. Otherwise false</returns>
        public bool GetBldStatusAndInfo()
        {
            // Sends command 0 with packet number 0 and no data. UploadFW sets bStatusOnlyReply
            // first, so the replies are decoded as a status word plus a version.
            return BldCommandBroadcast(BLD_READ_BOOT_STATUS, BLD_READ_BOOT_STATUS, new byte[]{});
        }

        /// <summary>
        /// Received reply to data packet
        /// </summary>
        /// <param name="bRxAddr">Reply address</param>
        /// <param name="baRxData">Rx data</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            // Accepts replies only while the session is waiting. The first device whose address
            // matches and that is still waiting takes the reply, so a second reply from a device
            // that has already answered returns false.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int idx = 0; idx < saDevData.Length; idx++)
                {
                    if ((bRxAddr == saDevData[idx].bDevAddr) && (saDevData[idx].eReplyStatus == eBldMsgStatus.eWaitForReply))
                    {
                        // The status word is big-endian in bytes 0 and 1, so bytes 0x80 and 0x01
                        // give 0x8001.
                        saDevData[idx].uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                        if (bStatusOnlyReply == false)
                        {
                            saDevData[idx].uiLastPacketIdx = uiLastPacketIdx;
                            if (saDevData[idx].uiLastPacketIdx == ((((baRxData[4] & 0x7F) << 8) + baRxData[5])))
                            {
                                saDevData[idx].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            else
                            {
                                saDevData[idx].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                        else
                        {
                            // Byte 5 holds the version as two nibbles, so 0x23 gives major 2 and
                            // minor 3.
                            saDevData[idx].bBldMajorVer = (byte)((baRxData[5] >> 4) & 0x0F);
                            saDevData[idx].bBldMinorVer = (byte)(baRxData[5] & 0x0F);
                            saDevData[idx].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true;
                        }
                    }
                }
            }
            // Also returned for an unknown address and when no reply is expected.
            return false;
        }

        /// <summary>
        /// Received reply to data packet
        /// </summary>
        /// <param name="baRxData">Rx data</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Session-level version of ReceivedBldReply for a single reply: while the session is
            // waiting, it stores the big-endian status from bytes 0 and 1 in uiBldStatus and marks
            // the session replied.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                if (uiLastPacketIdx == ((((baRxData[4] & 0x7F) << 8) + baRxData[5])))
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
            return false;
        }

        /// <summary>
        /// Send command to clear application area of flash
        /// </summary>
        /// <returns>True for success. Otherwise false</returns>
        public bool ClearFlash()
        {
            // Broadcasts the erase with packet number 0 and no data.
            return BldCommandBroadcast(BLD_CLEAR_FLASH, 0, new byte[]{});
        }

        /// <summary>
        /// Write data to device flash
        /// </summary>
        /// <param name="uiPacketNumber">Packet number</param>
        /// <param name="baPacketData">Packet data</param>
        /// <returns>True for success. Otherwise false</returns>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // Data packets use command word 0; their packet number and payload set them apart from
            // a status read.
            return BldCommandBroadcast(BLD_READ_BOOT_STATUS, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise, most-significant-bit-first CRC-8 with polynomial 0x07 and initial value 0 over
        /// the first datalength bytes, which must not exceed the array length. Example: a single
        /// byte 0x01 is shifted left seven times to 0x80, the eighth shift gives 0x100 XOR 0x07 =
        /// 0x107, and the mask leaves 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int i;

            int crc = 0x00;
            crc = (crc & 0x00FF);

            for (int idx = 0; idx < datalength; idx++)
            {
                crc ^= (data[idx] & 0x00FF);
                for (i = 0; i < 0x8; i++)
                {
                    if ((crc & 0x0080) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;	// CRC8 ==> x^8 + x^2 + x + 1
                    }
                    else
                        crc <<= 1;
                }
                // Bits pushed above bit 7 inside the loop do not affect the bit-7 test, and this
                // mask removes them after each byte.
                crc &= 0x00FF;
            }

            return crc;
        }

        /// <summary>
        /// Most-significant-bit-first CRC-16 with polynomial 0x1021, initial value 0xFFFF and no
        /// final XOR. Each byte is XORed into the high byte, then eight shift steps follow, over
        /// the first datalength bytes.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {
            int i;
            ushort crcpoly = 0x1021;
            ushort crc = 0xffff;
            crc = (ushort)(crc & 0xFFFF);

            for (int idx = 0; idx < datalength; idx++)
            {
                crc ^= (ushort)((data[idx] & 0x00FF) << 8);
                for (i = 0; i < 0x8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // A compound shift on a ushort is truncated back to 16 bits, so the bit
                        // shifted out of bit 15 is dropped.
                        crc <<= 1;
                        crc ^= crcpoly;	// CRC16 ==> x^16 + x^12 + x^5 + 1
                    }
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }

        /// <summary>
        /// Passing 0 for new_line keeps the next text on the same line, which is how a step's
        /// description and its success or failure message end up on one log line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Invokes an empty delegate synchronously at ApplicationIdle priority on the application's
        /// dispatcher, so queued work of higher priority, such as rendering and input, runs before
        /// this returns.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(delegate { }));
        }

        /// <summary>
        /// Start/stop bootloader command timeout timer
        /// </summary>
        /// <param name="bEnable">True - timer start. False - timer stop</param>
        /// <param name="uiTimeOut1Ms">Timeout value in ms</param>
        private void BldTimeout(bool bEnable, ushort uiTimeOut1Ms)
        {
            // Converts the timeout into a tick limit using the milliseconds part of the timer
            // interval; at 100 ms, 15000 ms gives 150. Clearing the flag and count before Start
            // makes each command time its limit from zero.
            if (bEnable == TMR_BLD_TIMEOUT_EN)
            {
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (bEnable == TMR_BLD_TIMEOUT_DIS)
            {
                // Stopping leaves the tick count unchanged; the next enable resets it.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Bootloader command timeout timer tick event
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            // The flag is set once the count exceeds the limit, that is on tick limit + 1. The
            // timer then stops itself, so the flag stays set until BldTimeout clears it.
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
