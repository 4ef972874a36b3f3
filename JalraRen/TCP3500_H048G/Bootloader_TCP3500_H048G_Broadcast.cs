/*
 * Runs a firmware upload to one or more devices over a serial link as a state machine that a WPF
 * DispatcherTimer steps one call at a time. StartFWUpload records the target addresses and arms
 * the timers. Each upload tick then calls UploadFW, which jumps each device into its bootloader
 * one by one, broadcasts a status request, a flash erase and the hex file's packets to the global
 * address, and finally sends each device a jump command in turn. Replies come in from outside
 * through ReceivedBldReply, which marks the matching entry of saDevData; the broadcast states
 * combine those entries to decide when every device has answered. A second timer counts 100 ms
 * ticks to raise a command-timeout flag. Progress is written to the caller-supplied text box,
 * progress bar and button, which UploadFW uses directly, so they must be assigned before an upload
 * starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace JalraRen.TCP3500_H048G
{
    /// <summary>
    /// All upload state lives in instance fields except the current state eState, which is static
    /// and so shared by every instance of this class.
    /// </summary>
    public class Bootloader_TCP3500_H048G_Broadcast
    {
        #region Public Types
        //Serial command status and flow control
        public enum eBldMsgStatus
        {
            /// <summary>
            /// No command outstanding; in this state the next UploadFW call sends the state's
            /// command.
            /// </summary>
            eNoReply,
            /// <summary>
            /// A command was sent and its replies are still awaited.
            /// </summary>
            eWaitForReply,
            /// <summary>
            /// The numeric values matter: broadcast states AND the device states together starting
            /// from eReplyRxed (2). eWaitForReply (1) or eNoReply (0) on any device gives 0, while
            /// eTxError (3) leaves 2. So with three devices at Rxed, Rxed, Wait the result is 2
            /// &amp; 2 &amp; 1 = 0, and waiting goes on.
            /// </summary>
            eReplyRxed,
            /// <summary>
            /// Set when the serial transmit call returns false; the write state resets it to
            /// eNoReply so the packet is sent again.
            /// </summary>
            eTxError
        }

        /// <summary>
        /// Per-device record kept in saDevData and updated in place through the array index,
        /// because this is a struct and a local copy would not change the array.
        /// </summary>
        public struct sDeviceData
        {
            //Device Data
            public byte bDevAddr;
            //Device Data
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            public UInt16 uiBldStatus;
            public UInt16 uiLastPacketIdx;
            //Device Data
            public eBldMsgStatus eReplyStatus;
        }

        //Bootloader state
        private enum eStateUpload
        {
            /// <summary>
            /// States in the order UploadFW normally walks them; eStateBreakUpload is entered only
            /// from eStateWriteFlash when bUploadEnabled has been cleared.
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

        //Variables 
        private static eStateUpload eState;

        //hex file in text and bin format
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet; the row count becomes uiTotalPacketCount, and each row is sent
        /// unchanged as packet data.
        /// </summary>
        public byte[][] baHexFileAsString;
        public UInt64 hex_start_address = 0;
        /// <summary>
        /// Filled by BinaryFile.ReadBinaryFile in OpenHexFile and passed back to GetBytes when the
        /// version block is read.
        /// </summary>
        public bool hexformat_32bit = false; //Default is 16 bit address hex file format

        /// <summary>
        /// One entry per target address, rebuilt by StartFWUpload; per-device states index it with
        /// uiDevIdx, broadcast states loop over all of it.
        /// </summary>
        sDeviceData[] saDevData;

        //Variables
        bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// OR of every device's status word in the broadcast states, so one device setting any bit
        /// shows up in the combined value.
        /// </summary>
        UInt16 uiBldStatus = 0;
        /// <summary>
        /// Overall reply state used by the broadcast states; ReceivedBldReply ignores every reply
        /// unless this is eWaitForReply, even in the per-device states.
        /// </summary>
        private eBldMsgStatus eReplyStatus;

        #endregion

        #region 

        //variables to show properties
        private Byte[] _bDevAddr = new Byte[1];
        /// <summary>
        /// Replaced by the address array passed to StartFWUpload.
        /// </summary>
        public Byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }
        private Byte _bPacketSize = 0;
        public Byte bPacketSize
        {// 8 bit
            get { return _bPacketSize; }
            set { _bPacketSize = value; }
        }

        private UInt16 _bPageSize = 1024;
        public UInt16 bPageSize
        {
            get { return _bPageSize; }
            set { _bPageSize = value; }
        }
        /// <summary>
        /// Index of the packet most recently sent; ReceivedBldReply copies it into the device
        /// record and compares it with the index echoed in reply bytes 10 and 11.
        /// </summary>
        private UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// When true, reply bytes 10 and 11 are read as the bootloader major and minor version;
        /// when false, as an echoed packet index. Only eStateGetBldInfo sets it true.
        /// </summary>
        private bool bStatusOnlyReply = true;

        private bool _bUploadEnabled = false;
        /// <summary>
        /// Cleared by BreakUpload; eStateWriteFlash checks it after every step.
        /// </summary>
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Command codes sent as the command field of a bootloader frame.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        public const UInt16 BLD_BOOT_CONTROL = 0x04;
        public const UInt16 BLD_WRITE_PAGE = 0x02;
        public const UInt16 BLD_CLEAR_FLASH = 0x01;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x00;

        /// <summary>
        /// Status bits that a device ORs together in its reply; the bare value 0x0001 (READY alone)
        /// means the last command succeeded.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        //Global address Bootloader can decode all messages with this address as its own address
        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;

        //Bootloader running in the device can navigate the microcontroller to jump Application memory area
        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3335; //Jump to bootloader

        /// <summary>
        /// Sent in the packet-number field of the clear-flash command.
        /// </summary>
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        //timeout
        bool bBldCmdTimeOuted = false;
        /// <summary>
        /// Tick count since the timeout was armed, compared against uiBldCmdTimeOut, the limit in
        /// 100 ms ticks (for example 1500 ms gives 15).
        /// </summary>
        UInt16 uiBldCmdTimeOutTickCnt = 0;
        UInt16 uiBldCmdTimeOut = 0;
        /// <summary>
        /// BldTimeout compares its enable argument against these two values.
        /// </summary>
        const bool TMR_BLD_TIMEOUT_EN = true;
        const bool TMR_BLD_TIMEOUT_DIS = false;
        //version
        byte _bFWrevMinor = 0x00;
        byte _bFWrevMajor = 0x00;

        /// <summary>
        /// Firmware version read from the hex file by OpenHexFile.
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

        //Firmware state data
        UInt16 uiPacketIdx = 0;
        /// <summary>
        /// Equal to the number of hex rows, truncated to 16 bits.
        /// </summary>
        UInt16 uiTotalPacketCount = 0;

        /// <summary>
        /// Retries for the current packet or command; a count above 2, that is the third failure in
        /// a row, ends the upload.
        /// </summary>
        UInt16 uiRepeatPacketCnt = 0;
        /// <summary>
        /// Retries summed over all packets and logged when writing ends.
        /// </summary>
        UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value when packet writing starts; packet progress fills the remaining 100 -
        /// uiProgressVal.
        /// </summary>
        UInt16 uiProgressVal = 0;

        /// <summary>
        /// Index into saDevData for the per-device jump states; it is reset to 0 after the last
        /// device.
        /// </summary>
        UInt16 uiDevIdx = 0;

        /// <summary>
        /// dtStart marks the start of the erase wait, and dtInterval the last time a progress dot
        /// was printed.
        /// </summary>
        DateTime dtStart;
        DateTime dtInterval;
        UInt16 uiTickCounter = 0;

        //timebase
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// UI controls assigned by the caller; UploadFW and UpdateStatusLog use them without null
        /// checks.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion

        /// <summary>
        /// Creates both timers stopped; setting IsEnabled to false right after Start leaves each
        /// one off until StartFWUpload enables it.
        /// </summary>
        public Bootloader_TCP3500_H048G_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // A 1 ms interval, so the next state step follows almost as soon as the previous tick
            // handler returns.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // This 100 ms interval is the unit that BldTimeout divides timeout lengths by.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }


        /// <summary>
        /// Open the Hex File first for Uploading
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="sAppInfo"></param>
        /// <returns></returns>
        public bool OpenHexFile(string filename, out String sAppInfo)
        {//Opens Hex file and puts it in to hextext and hexbinary variables. 

            byte[] buffInfo;
            BinaryFile binfile = new BinaryFile();
            // Both reads must succeed; the text form supplies the packet rows and the binary form
            // the version block.
            if (binfile.ReadBinaryFileAsText(filename, out baHexFileAsString) && binfile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                // Reads 16 bytes at a fixed image address. Bytes 1 and 3 give the version, and
                // bytes 9, 8, 6 and 7 are printed as unpadded hex. For example 0x1A, 0x3, 0x20 and
                // 0x5 print as "1A.3.205".
                buffInfo = binfile.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
                bFWrevMajor = buffInfo[1];
                bFWrevMinor = buffInfo[3];

                //Display revision
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + System.Environment.NewLine +
                "    Firmware Date      : " +
                buffInfo[9].ToString("X") + "." + buffInfo[8].ToString("X") + "." + buffInfo[6].ToString("X") + buffInfo[7].ToString("X") + System.Environment.NewLine + System.Environment.NewLine;

                return true;
            }
            else
            {
                // On failure the out fields keep whatever BinaryFile left in them.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        #region Upload Firmware
        /// <summary>
        /// Starts firmware upload procedure
        /// </summary>
        /// <returns></returns>
        public bool StartFWUpload(byte[] bAddress)
        {
            // bAddress must hold at least one address, because the first tick reads
            // saDevData[uiDevIdx] at index 0.
            this.bDevAddr = bAddress;
            // A new array starts with every entry at eNoReply (value 0) and status 0, which is
            // what the first state expects.
            saDevData = new sDeviceData[bAddress.Length];

            for (int devCnt = 0; devCnt < bAddress.Length; devCnt++)
            {
                saDevData[devCnt].bDevAddr = bAddress[devCnt];
            }

            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // OpenHexFile must have succeeded first, because this reads baHexFileAsString.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            //Reset the message frame
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            //Reset the device count
            uiDevIdx = 0;
            return true;
        }

        /// <summary>
        /// Stops both timers and resets the state locally; nothing is sent to the devices.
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
        /// The timer is stopped while a step runs, so the 1 ms interval counts from the end of each
        /// step, and some steps block for up to 3 s.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            // A false return ends the upload here; the timer stays off until StartFWUpload runs
            // again.
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                // The finished state stops the timer; every other state restarts it for the next
                // step.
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
        /// Does one step per call and returns false to end the upload. Each communicating state has
        /// three phases: send while no reply is pending, then check the timeout flag and gather
        /// replies while waiting, then check the status and move on once a reply has arrived.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                // for broadcast
                case eStateUpload.eStateJumpToBld:
                    // Devices are jumped one at a time, so this state follows the chosen device's
                    // own reply state instead of the overall one.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        // Every record is cleared each time a new device is addressed, so older
                        // replies cannot count for this device.
                        for (int i = 0; i < saDevData.Length; i++)
                        {// reset reply and status data in array according to the number of devices
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // Stops any timeout still running; BldCommand arms a new 1000 ms timeout
                        // once the send succeeds.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // This must be set before sending, because ReceivedBldReply drops every
                        // reply while the overall state is anything else.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToBld(((byte)uiDevIdx)))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // With no reply before the timeout, the upload ends; while the flag is
                        // false the step just returns true and the next tick looks again.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false; // retransmit message
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Three status words are accepted: 0x0001, 0x0005 (with NO_APP) and 0x8001
                        // (with APP_WORD). A reply of 0x0003, which carries the CRC-fail bit, ends
                        // the upload.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY))
                            || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY))
                            || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Thread.Sleep blocks the dispatcher thread for 3 s before the next
                            // device, so the window does not repaint meanwhile.
                            System.Threading.Thread.Sleep(3000);

                            uiDevIdx++;
                            // With three devices, indices 0, 1 and 2 are jumped, and reaching 3
                            // moves on to the broadcast info request with all records cleared.
                            if (uiDevIdx == (UInt16)saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;

                                for (int i = 0; i < saDevData.Length; i++)
                                {// reset reply and status data in array according to the number of devices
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

                //Read Bootloader firmware information
                // for broadcast
                case eStateUpload.eStateGetBldInfo:
                    // Makes ReceivedBldReply store reply bytes 10 and 11 as the bootloader version
                    // instead of comparing them with a packet index.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // The broadcast call marks every device as waiting and arms a 1500 ms
                        // timeout; success is logged once the send works, before any reply has
                        // come.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false; // transmission error
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false; // retransmit message
                        }
                        else
                        {
                            // The AND decides whether every device has replied (see eReplyRxed),
                            // and the OR merges their status words; for example 0x0001 | 0x0005
                            // gives 0x0005.
                            eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
                            uiBldStatus = 0;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                eStatus = eStatus & saDevData[i].eReplyStatus;
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }

                            if (eStatus == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only the bare READY value passes here, so if any device also reports
                        // NO_APP the OR gives 0x0005 and the upload ends, though the jump step
                        // accepted that value.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString()
                                                             + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString()
                                                             + "." + saDevData[i].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }

                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {// reset reply and status data in array according to the number of devices
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                            // Small progress steps mark the stages before packet writing starts.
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
                        // ClearFlash returns true once the command is sent; eReplyStatus is then
                        // eWaitForReply.
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // This call must follow ClearFlash, because it replaces the 1500 ms
                            // timeout the broadcast just armed with 15000 ms: 150 ticks, so the
                            // flag is raised after about 15.1 s.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            // A transmit failure ends the upload without a log line from this
                            // state; the tick handler logs the general failure.
                            return false;
                        }
                    }
                    break;

                // for broadcast
                case eStateUpload.eStateClearingFlash:

                    // About once a second a dot is printed and progress rises by 0.5, so the 12 s
                    // wait adds about 6 points.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }

                    uiTickCounter++;
                    // Replies are not looked at until 12 s after the erase command, even if the
                    // devices answered sooner. With the 15 s timeout, that leaves about 3 s to see
                    // all replies.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false; // retransmit message
                            }
                            else
                            {
                                eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
                                for (int i = 0; i < saDevData.Length; i++)
                                { // find logic result of all devices
                                    eStatus = eStatus & saDevData[i].eReplyStatus;
                                    // uiBldStatus is not cleared in this state, so it still holds
                                    // the 0x0001 from eStateGetBldInfo and each device's status is
                                    // ORed into it.
                                    uiBldStatus |= saDevData[i].uiBldStatus;
                                }

                                if (eStatus == eBldMsgStatus.eReplyRxed)
                                {
                                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // 1 is BLD_STATUS_READY.
                            if (uiBldStatus == 1)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                // Only reply states are cleared here; eStateWriteFlash zeroes
                                // uiBldStatus before it gathers status again.
                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;

                                // The break button is enabled only for the packet-writing phase
                                // and again at the end.
                                btnBreakUpload.IsEnabled = true;
                                // Stores the progress reached so far, so packet progress is scaled
                                // over the remaining range.
                                uiProgressVal =(UInt16) pbarLog.Value;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                //Write firmware data 
                case eStateUpload.eStateWriteFlash:
                    byte[] baPacketData = new byte[bPacketSize];

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Stored so that replies can be matched against the index of this packet.
                        uiLastPacketIdx = uiPacketIdx;

                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // The packet number is the row index and the data is the row itself.
                        if (!WriteDataToFlash((UInt16)uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // BldCommandBroadcast left the state at eTxError; setting eNoReply
                            // makes the next tick send the same packet again. The third failure in
                            // a row ends the upload.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false; // transmission error
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // for broadcast

                        if (bBldCmdTimeOuted)
                        {
                            // After a timeout every record is cleared and uiPacketIdx is left
                            // unchanged, so the next tick sends the same packet again.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {// reset reply and status data in array according to the number of devices
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                            if (uiRepeatPacketCnt > 2)
                            {

                                return false; // packet failure, try to go back bootloader again
                            }
                            else
                            {// packet failure
                                // Stops the timeout timer and clears its flag before the resend.
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                // Blocks the dispatcher thread for half a second before the
                                // resend.
                                System.Threading.Thread.Sleep(500);
                            }


                        }

                        // This also runs right after a timeout. All devices are then eNoReply, so
                        // the AND gives 0 and eReplyStatus stays eNoReply for the resend.
                        eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            eStatus = eStatus & saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }

                        if (eStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first and then stepped back on a CRC failure, so
                        // that packet is sent again on the next tick. Any other status is logged
                        // as a failure and ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Adds this packet's retries to the total and starts the next packet
                            // with a count of 0.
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
                                return false; // transmission error
                            }
                        }
                        else
                        {
                            //Stop uploading
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // uiPacketIdx has already moved on here. For example, with uiProgressVal 7
                        // and 101 rows, index 50 gives 7 + 50 × 93 / 100 = 53.5.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1);
                        // Clears the reply states so the next tick sends the next packet.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every write step; eStateBreakUpload then logs and returns false
                    // on the next call.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    else if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        // Writing ends when the index reaches uiTotalPacketCount - 1, so with 101
                        // rows the packets sent are 0 through 99.
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);

                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;

                        for (int i = 0; i < saDevData.Length; i++)
                        {// reset reply and status data in array according to the number of devices
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }
                    break;

                //Jump to application memory address
                case eStateUpload.eStateJumpToApp:
                    // Each step in this state blocks the dispatcher thread for 100 ms.
                    System.Threading.Thread.Sleep(100);

                    // Same per-device pattern as eStateJumpToBld: send to one device, wait for its
                    // reply or timeout, then move to the next device.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {

                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        for (int i = 0; i < saDevData.Length; i++)
                        {// reset reply and status data in array according to the number of devices
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;

                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // Goes through BldCommand to this one device's address, with the device
                        // address in the packet-number field.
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
                            return false; // retransmit message
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts the same three status words as the jump into the bootloader.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY))
                            || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY))
                            || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            System.Threading.Thread.Sleep(500);

                            uiDevIdx++;
                            // After the last device the state becomes finished, and the tick
                            // handler then stops the timer.
                            if (uiDevIdx == (UInt16)saDevData.Length)
                            {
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

                //Uploading is finished
                case eStateUpload.eStateUploadFinished:
                    // Only reached if UploadFW is called again after finishing; it prepares the
                    // state for a new upload.
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                //Uploading is interrupted by user
                case eStateUpload.eStateBreakUpload:
                    // Returning false also makes the tick handler log its general failure message.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;

            }
            return true;
        }

        #endregion

        #region Bootloader Commands
        /// <summary>
        /// Wait for send message reply
        /// </summary>
        /// <returns></returns>
        public byte WaitForReply()
        {
            // Moves to eReplyRxed only when already waiting and bMsgRxedSuccesfully is true; in
            // every other case the state becomes eWaitForReply, including from eReplyRxed or
            // eNoReply.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }

            // Returned as a byte, and callers cast it back to the enum.
            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Checks for sent message
        /// --NON-BLOCKING--
        /// if no message has been sent then send message
        /// 
        /// if message sent then wait for reply
        /// 
        /// </summary>
        /// <param name="uiBldCmd"></param>
        /// <param name="uiPacketNumber"></param>
        /// <param name="baPacketData"></param>
        /// <returns></returns>
        public bool BldCommandBroadcast(UInt16 uiBldCmd, UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            // A command is sent whenever no reply is pending, whether the state is eNoReply,
            // eReplyRxed or eTxError.
            if (!(eReplyStatus == eBldMsgStatus.eWaitForReply))
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                // Every device is marked waiting before the send, so that ReceivedBldReply accepts
                // each device's answer.
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                // Sent to the global address, so every device takes it in one frame.
                if (SerialCom_TCP3500_H048G.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // 1500 ms is 15 ticks, so the flag is raised on the 16th tick, about 1.6 s
                    // after the send.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false; // no response from uart port.
                }

            }
            else
            {
                // If a reply is already pending, nothing is sent and false is returned, which the
                // caller cannot tell apart from a transmit failure.
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks for sent message
        /// --NON-BLOCKING--
        /// if no message has been sent then send message
        /// 
        /// if message sent then wait for reply
        /// 
        /// </summary>
        /// <param name="bDevIdx"></param>
        /// <param name="uiBootControl"></param>
        /// <param name="uiPacketNumber"></param>
        /// <param name="baPacketData"></param>
        /// <returns></returns>
        public bool BldCommand(byte bDevIdx, UInt16 uiBootControl, UInt16 uiPacketNumber, Byte[] baPacketData)
        {

            // Same send-or-wait rule as BldCommandBroadcast, applied to one device's reply state
            // only.
            if (!(saDevData[bDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply))
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP3500_H048G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // 1000 ms is 10 ticks, so the flag is raised about 1.1 s after the send.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // Marks only this device; the overall eReplyStatus is left unchanged.
                    saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eTxError;
                    return false; // no response from uart port.
                }
            }
            else
            {
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Jump to application area
        /// </summary>
        /// <returns></returns>
        public bool JumpToApp(byte bDevIdx)
        {
            // Sends to one device with its own address as the packet number and no data.
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }

        /// <summary>
        /// Jump to bootloader area
        /// </summary>
        /// <returns></returns>
        public bool JumpToBld(byte bDevIdx)
        {
            // Sends to one device with its own address as the packet number and no data.
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }

        /// <summary>
        /// Sends command for bootloader status and information
        /// </summary>
        /// <returns></returns>
        public bool GetBldStatusAndInfo()
        {
            // How the replies are read depends on bStatusOnlyReply, which the calling state sets.
            return BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new Byte[0]);
        }

        /// <summary>
        /// Checks received reply and ensure it was for this device.
        /// Updates to received bytes structure.
        /// </summary>
        /// <param name="baRxData"></param>
        /// <returns></returns>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            //Check Serial reply
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {// check if address is in the structure
                // The reply goes to the first entry with this address that is still waiting. If an
                // address is listed twice, a second reply fills the second entry.
                for (int i = 0; i < saDevData.Length; i++)
                {
                    if ((bRxAddr == saDevData[i].bDevAddr) && (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply))
                    {
                        //Update read values with operation done now. Possible value changes will be read last with update()
                        saDevData[i].uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                        if (!bStatusOnlyReply)
                        {
                            // Whether or not the echoed index matches uiLastPacketIdx, the device
                            // is marked as replied and true is returned, so the comparison does
                            // not change the result.
                            saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                            if (saDevData[i].uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true; // wrong packet number
                        }
                        // Status-only replies carry the bootloader version in bytes 10 and 11.
                        saDevData[i].bBldMajorVer = baRxData[10];
                        saDevData[i].bBldMinorVer = baRxData[11];
                        saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                        return true;
                    }
                }
            }
            // False when no reply is pending, the address is not listed, or that device has
            // already replied.
            return false;
        }

        /// <summary>
        /// Checks received reply and ensure it was for this device.
        /// Updates to received bytes structure.
        /// </summary>
        /// <param name="baRxData"></param>
        /// <returns></returns>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            //Check Serial reply
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                //Update read values with operation done now. Possible value changes will be read last with update()
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                // Single-target form that writes the overall fields directly; as in
                // ReceivedBldReply, a mismatched index still counts as a reply.
                if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;

                    return true;
                }
                eReplyStatus = eBldMsgStatus.eReplyRxed;

                return true; // wrong packet number
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Clears application area if bootloader is in bootloader area
        /// </summary>
        /// <returns></returns>
        public bool ClearFlash()
        {
            // The erase key goes in the packet-number field of the broadcast.
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new Byte[0]);
        }
        #region Flash Commands

        /// <summary>
        /// Write new firmware data
        /// </summary>
        /// <returns></returns>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            // Broadcast, so every device receives each packet in one frame.
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        #endregion

        #region CRC_Checks
        /// <summary>
        /// MSB-first CRC with polynomial 0x07. Masking to 8 bits after each byte drops the upper
        /// bits of the 0xFFFF start, so the result matches a start of 0xFF and always lies in 0 to
        /// 255.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
            int i, j;
            for (i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc ^= 0x07;
                    }
                    else
                        crc = crc << 1;
                }
                crc = crc & 0xFF;
            }
            return (crc);
        }

        /// <summary>
        /// MSB-first CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR; datalength
        /// must not exceed data.Length.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            int i, j;
            for (i = 0; i < datalength; i++)
            {
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else
                        crc = (UInt16)(crc << 1);
                }
            }
            return (crc);
        }
        #endregion

        #region Status Logging
        /// <summary>
        /// Updates status structure log
        /// </summary>
        /// <param name="text"></param>
        /// <param name="new_line"></param>
        public void UpdateStatusLog(String text, byte new_line)
        {
            // Only 1 adds a newline; other values leave the line open, so "Packet n..." and its
            // result appear on one line.
            if (new_line == 1) text += System.Environment.NewLine;
            // tbLog must be set, and because it is a WPF control this must run on the dispatcher
            // thread.
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }
        #endregion

        #region System Doevents

        /// <summary>
        /// Does system event
        /// </summary>
        public static void DoEvents()
        {
            // Invokes an empty action at ApplicationIdle priority and waits for it, so dispatcher
            // work queued at higher priority runs before it returns.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
            {
                return;
            }));
        }

        #endregion

        #region Timeouts
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // Converts milliseconds to 100 ms ticks: 15000 gives 150 and 1000 gives 10.
                // Interval.Milliseconds is only the millisecond part, so this relies on the
                // interval being nonzero and under one second.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                // A new timeout clears any flag left from an earlier command and restarts the
                // count.
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                // Clears the flag; the stale tick count is reset the next time a timeout is armed.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }

        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // The flag is raised on the first tick past the limit; for a limit of 15 that is the
            // 16th tick.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                // Stays true until BldTimeout is called again; UploadFW reads it in its waiting
                // phases.
                bBldCmdTimeOuted = true;
            }
        }
        #endregion
    }
}
