/*
 * Runs a firmware upload to one or more bootloader devices as a timer-driven state machine on the
 * WPF dispatcher. OpenHexFile loads the image, and StartFWUpload takes the device addresses,
 * builds one sDeviceData per address and enables tmrUpload. Each tick of tmrUpload runs one
 * UploadFW step, in this order: jump each device to its bootloader in turn, broadcast a status
 * query, broadcast a flash erase, broadcast each data packet, then jump each device back. Each
 * reply given to ReceivedBldReply is stored in the matching sDeviceData, and the next UploadFW
 * step reads it. The shared eReplyStatus gates both sides: replies are accepted only while it is
 * eWaitForReply, and a new command goes out only when it is not, while tmrBldCmdTimeOut raises
 * bBldCmdTimeOuted for the waiting states to poll.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1024G
{
    /// <summary>
    /// All upload progress lives in instance fields except eState, which is static.
    /// </summary>
    public class Bootloader_TCP3500_1024G_Broadcast
    {
        //Bootbyte adressok
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        /// <summary>
        /// Broadcast by GetBldStatusAndInfo; with bStatusOnlyReply set, reply bytes 10 and 11 are
        /// read as the bootloader version instead of a packet index.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x04;
        /// <summary>
        /// Broadcast by WriteDataToFlash with the packet index in the packet-number field and the
        /// packet bytes as payload.
        /// </summary>
        public const UInt16 BLD_WRITE_PAGE = 0x02;
        /// <summary>
        /// Broadcast by ClearFlash with BLD_CLEAR_FLASH_KEY in the packet-number field.
        /// </summary>
        public const UInt16 BLD_CLEAR_FLASH = 0x01;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x00;
        //Status valuek
        public const UInt16 BLD_STATUS_READY = 0x01;
        /// <summary>
        /// In the write state this bit makes the same packet be resent instead of ending the
        /// upload.
        /// </summary>
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x02;
        /// <summary>
        /// Together with READY, this is one of the three status values both jump states accept from
        /// a device.
        /// </summary>
        public const UInt16 BLD_STATUS_NO_APP = 0x04;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x08;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x10;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        /// <summary>
        /// APP_WORD | READY (0x8001) is also accepted by both jump states.
        /// </summary>
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;
        //Egyéb value-k

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;

        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        /// <summary>
        /// Passed by ClearFlash in the packet-number field of the erase command.
        /// </summary>
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Passed as the enable argument of BldTimeout to arm the command timeout.
        /// </summary>
        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        /// <summary>
        /// Passed to BldTimeout to stop the timeout and clear the timed-out flag.
        /// </summary>
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Time the erase was sent; the clearing state checks replies only once 12 s have passed
        /// since this.
        /// </summary>
        private DateTime dtStart;
        /// <summary>
        /// Time of the last progress dot in the clearing state, moved forward each time a dot is
        /// written.
        /// </summary>
        private DateTime dtInterval;
        private UInt16 uiTickCounter;

        /// <summary>
        /// Whole image as read by ReadBinaryFile; OpenHexFile reads the revision and date block
        /// from it.
        /// </summary>
        public Byte[] baHexFileAsBinary; 
        /// <summary>
        /// One entry per packet; entry n is sent as the payload of packet n, and the entry count
        /// becomes uiTotalPacketCount.
        /// </summary>
        public Byte[][] baHexFileAsString;

        private Byte[] _bDevAddr;
        public Byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        public UInt64 hex_start_address = 0;
        /// <summary>
        /// Filled by ReadBinaryFile and passed back into GetBytes so the image is addressed in the
        /// same format.
        /// </summary>
        public bool hexformat_32bit = false;

        /// <summary>
        /// Read by WaitForReply as the condition for turning a pending wait into a received reply.
        /// </summary>
        private Boolean bMsgRxedSuccesfully = false;

        /// <summary>
        /// The values are also used as bit patterns: the status states AND them across devices, and
        /// only eReplyRxed (2) and eTxError (3) have bit 1 set.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        };
        /// <summary>
        /// Status of the current command for the whole upload; ReceivedBldReply drops every reply
        /// unless this is eWaitForReply.
        /// </summary>
        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;

        /// <summary>
        /// OR of the statuses of the devices that replied, compared against the BLD_STATUS_* bits
        /// by the status states.
        /// </summary>
        private UInt16 uiBldStatus = 0;

        private Byte _bPacketSize = 0x00;
        public Byte bPacketSize
        {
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
        /// Index of the packet last sent; it is copied into each replying device's record for
        /// comparison with the index echoed in the reply.
        /// </summary>
        private UInt16 uiLastPacketIdx = 0;

        /// <summary>
        /// Selects how ReceivedBldReply reads reply bytes 10 and 11: true stores them as bootloader
        /// major and minor version, false compares them with uiLastPacketIdx.
        /// </summary>
        private Boolean bStatusOnlyReply = true;

        private Boolean _bUploadEnabled = false;
        public Boolean bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Drives the state machine; each tick runs a single UploadFW step.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrUpload;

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
        };

        /// <summary>
        /// Static, so every instance of this class shares and moves the same upload state.
        /// </summary>
        private static eStateUpload eState = eStateUpload.eStateJumpToBld;

        /// <summary>
        /// Ticks every 100 ms while a command is pending and counts toward uiBldCmdTimeOut.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer tmrBldCmdTimeOut;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick when the tick limit is passed and cleared by BldTimeout;
        /// the waiting states poll it.
        /// </summary>
        private Boolean bBldCmdTimeOuted = false;
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        /// <summary>
        /// Tick limit worked out by BldTimeout, for example 1500 ms / 100 ms = 15 ticks.
        /// </summary>
        private UInt16 uiBldCmdTimeOut = 0;

        /// <summary>
        /// These controls must be assigned before StartFWUpload, because UploadFW writes to them on
        /// every step that logs or moves progress.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        private Byte _bFWrevMinor = 0x00;
        public Byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        private Byte _bFWrevMajor = 0x00;
        public Byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        /// <summary>
        /// Per-device record: the bootloader version and the status from the device's last reply,
        /// and whether that device's reply is pending.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;
            public byte bBldMajorVer;
            public byte bBldMinorVer;
            public UInt16 uiBldStatus;
            public UInt16 uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus;
        };
        /// <summary>
        /// One entry per address given to StartFWUpload, in the same order; uiDevIdx walks it
        /// during the jump states.
        /// </summary>
        private sDeviceData[] saDevData;



        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        /// <summary>
        /// Retries of the current packet; a third failure ends the upload.
        /// </summary>
        private UInt16 uiRepeatPacketCnt = 0;
        /// <summary>
        /// Sum of retries over all written packets, logged when the last packet is acknowledged.
        /// </summary>
        private UInt16 uiRepeatedPacketSum;
        /// <summary>
        /// Progress bar value when the write state begins; packet progress is scaled over the range
        /// from here to 100.
        /// </summary>
        private UInt16 uiProgressVal = 0;
        /// <summary>
        /// Device being handled by the one-at-a-time jump states.
        /// </summary>
        private UInt16 uiDevIdx = 0;

        public Bootloader_TCP3500_1024G_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // 1 ms interval, so the next UploadFW step runs almost as soon as the previous tick
            // restarts the timer.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            // Start sets IsEnabled to true, so clearing it on the next line leaves the timer wired
            // up but stopped until StartFWUpload enables it.
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;


            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides requested timeouts by this interval to get a tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);                 // 100 ms - 10 Hz
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;

        }

        /// <summary>
        /// Both reads must succeed, the text read first; if either fails, sAppInfo gets a fixed
        /// message and false is returned.
        /// </summary>
        public Boolean OpenHexFile(String filename, out string sAppInfo)
        {
            Byte[] Temp;

            BinaryFile fReadHexfile = new BinaryFile();

            if (fReadHexfile.ReadBinaryFileAsText(filename, out baHexFileAsString) && fReadHexfile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                // Reads 16 bytes from a fixed address in the image; byte 1 is the major revision,
                // byte 3 the minor revision, and bytes 6 to 9 make up the date.
                Temp = fReadHexfile.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);

                bFWrevMajor = Temp[1];
                bFWrevMinor = Temp[3];

                // The date parts are printed in hex with no zero padding, so a byte of 0x05 shows
                // as "5" and 0x1A shows as "1A".
                sAppInfo = "    Firmware Revision : " + Convert.ToString(bFWrevMajor) + "." + Convert.ToString(bFWrevMinor) + Environment.NewLine +
                            "    Firmware Date      : " + Convert.ToString(Temp[9], 16).ToUpper() + "." +
                                                            Convert.ToString(Temp[8], 16).ToUpper() + "." +
                                                            Convert.ToString(Temp[6], 16).ToUpper() +
                                                            Convert.ToString(Temp[7], 16).ToUpper() +
                            Environment.NewLine + Environment.NewLine;

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";

                return false;
            }
        }
        
        /// <summary>
        /// Precondition: OpenHexFile must have succeeded first, since the packet count is read from
        /// baHexFileAsString. Always returns true; success or failure is reported later through the
        /// log.
        /// </summary>
        public Boolean StartFWUpload(Byte [] bAddress)
        {
            UInt16 i;

            bDevAddr = bAddress;

            // Only the addresses are set here; version, status and reply fields start at their
            // default values.
            saDevData = new sDeviceData[bAddress.Length];
            for (i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }

            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            // Enabling tmrUpload starts the state machine at eStateJumpToBld on its next tick.
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            // Every entry is counted, but the write state stops after index count - 2 (see the
            // end-of-packets check in UploadFW).
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            Protocol_TCP3500_1024G.ResetRxedMessageFrame();

            uiDevIdx = 0;

            return true;
        }
        /// <summary>
        /// Stops both timers and resets the state, so the next StartFWUpload begins again with the
        /// jump to bootloader. The device records are left as they are.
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
        /// The timer is stopped before the step runs so that a slow step (several sleep for up to 3
        /// s) cannot overlap the next tick. It is restarted only when the step succeeded and the
        /// upload has not finished.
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

            else if (eState == eStateUpload.eStateUploadFinished)   // general stop point
            {
                tmrUpload.Stop();       // timer showld be stopped here bu process done 29 nov
            }

            else
            {
                tmrUpload.Start();
            }
        }
        /// <summary>
        /// Performs one step of the upload and returns false on any failure, which makes
        /// tmrUpload_Tick log a failure and stop. Each state sends a command, then on later ticks
        /// polls for replies or a timeout, then checks the statuses and moves on.
        /// </summary>
        public Boolean UploadFW()
        {
            switch (eState)
            {
                #region Jump to BLD state
                case eStateUpload.eStateJumpToBld:
                    // One device at a time: a device in eNoReply gets the command, a device in
                    // eWaitForReply is polled for timeout, and a device in eReplyRxed has its
                    // status checked.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        for (Int32 i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // Stops any leftover timeout from earlier; BldCommand arms a new 1000 ms
                        // (10 tick) timeout once the send succeeds.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                       
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        // Must be set before the send, because ReceivedBldReply ignores every
                        // reply unless the shared status is eWaitForReply.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToBld(Convert.ToByte(uiDevIdx)))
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
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)               // handles only one device only
                    {
                        // check for app avail
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            
                            // Sleeps on the dispatcher thread, so the UI and both timers stall for
                            // these 3 s while the device restarts.
                            Thread.Sleep(3000);  // Add delay untii all Device will wake-up after Jump to Boot Command
                            
                            // Once the last device is done, all records are cleared so the
                            // broadcast state starts from eNoReply for every device.
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;
                                for (Int32 i = 0; i < saDevData.Length; i++)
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
                #endregion
                #region Get Bld info state
                case eStateUpload.eStateGetBldInfo:
                    // Tells ReceivedBldReply to store reply bytes 10 and 11 as the bootloader
                    // version.
                    bStatusOnlyReply = true;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Logged as soon as the broadcast is sent, before any reply arrives.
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

                        // Starts from eReplyRxed (2) and ANDs in each device's status: 2 & 2 stays
                        // 2, but 2 & 1 (a device still waiting) gives 0, so the shared status
                        // moves to eReplyRxed only once every device has answered.
                        eBldMsgStatus eReply = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;

                        for (Int32 i = 0; i < saDevData.Length; i++)
                        {
                            eReply &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }

                        if (eReply == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Exact match: a device that reports 0x8001 makes the OR 0x8001, which is
                        // not READY, and the upload fails.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (Int32 i = 0; i < saDevData.Length; i++)
	                        {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString() + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString() + "." + saDevData[i].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;

                            eReplyStatus = eBldMsgStatus.eNoReply;

                            for (Int32 i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }

                            // Small fixed progress steps before the write state; the value reached
                            // here becomes part of uiProgressVal.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion
                #region Clear flash state
                case eStateUpload.eStateClearFlash:
                    // Replies to the erase command are read as packet acknowledgements, not as
                    // version data.
                    bStatusOnlyReply = false;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;

                            // Overrides the 1500 ms timeout that BldCommandBroadcast has just
                            // armed with 15000 ms, which is 150 ticks of 100 ms.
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
                #endregion
                #region Clearing flash state. Wait for clearing done.
                case eStateUpload.eStateClearingFlash:
                    // Writes a dot and adds 0.5 to progress about once per second while the erase
                    // runs.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // Replies are not checked until 12 s after the erase was sent;
                    // ReceivedBldReply still records any that arrive earlier, because the shared
                    // status stays eWaitForReply.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            eBldMsgStatus eReply = eBldMsgStatus.eReplyRxed;

                            for (Int32 i = 0; i < saDevData.Length; i++)
                            {
                                eReply &= saDevData[i].eReplyStatus;
                                // uiBldStatus is not cleared first, so the value is ORed into the
                                // one left by the info state, which had to be exactly READY to
                                // reach this point.
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }
                            
                            if (eReply == eBldMsgStatus.eReplyRxed)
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

                                btnBreakUpload.IsEnabled = true;
                                // The cast drops the fraction, so a bar at 7.5 gives a baseline of
                                // 7.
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
                #endregion
                #region Write new firmware to flash
                case eStateUpload.eStateWriteFlash:
                    // Packet data comes from baHexFileAsString; nothing else in this case reads
                    // the array built here.
                    UInt16 bDataSize = (UInt16)bPacketSize;
                    Byte[] baPacketData = new Byte[bDataSize];

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Stored before the send so ReceivedBldReply can copy it into the record
                        // of each device that answers.
                        uiLastPacketIdx = uiPacketIdx;

                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // From eNoReply a false return can only mean the send failed.
                        // BldCommandBroadcast then set eTxError, so the next line resets it to
                        // eNoReply and the same packet is sent again on the next tick.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            // The counter reaches 3 on the third failure of the same packet, and
                            // that failure ends the upload.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        eBldMsgStatus eReply;

                        // On timeout every record is reset to eNoReply, so the AND check below
                        // gives 0 and the state does not advance. uiPacketIdx is unchanged, so the
                        // next tick resends the same packet.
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

                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // Waits half a second on the dispatcher thread before the resend.
                            Thread.Sleep(500);
                        }

                        eReply = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;

                        for (Int32 i = 0; i < saDevData.Length; i++)
                        {
                            eReply &= saDevData[i].eReplyStatus;
                            // Only devices that answered add to the status, so a device that is
                            // still waiting cannot add failure bits.
                            if (saDevData[i].eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }
                        }

                        if (eReply == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Moved forward before the status check; the CRC_FAIL branch moves it back
                        // so the same packet is sent again.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Failure counts are added to the total only after the packet is
                            // written. The counter then restarts at zero for the next packet.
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
                            // Statuses other than READY and CRC_FAIL end the upload.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Progress runs from uiProgressVal to 100 over the packets. With
                        // uiProgressVal 7 and 101 entries, packet index 50 gives 7 + 50 * 93 / 100
                        // = 53.5, and index 100 gives 100.
                        pbarLog.Value = uiProgressVal + (((double)uiPacketIdx * (double)(100 - uiProgressVal)) / (((double)uiTotalPacketCount) - 1)); ;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every write step, so clearing bUploadEnabled while the timer is
                    // still running moves to the break state after the current step.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Runs after every write step. With 101 entries, packets 0 to 99 are sent, and
                    // acknowledging packet 99 sets the index to 100 and moves on to the jump to
                    // application.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;

                        for (Int32 i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }
                    break;
                #endregion
                #region Jump to APP state
                case eStateUpload.eStateJumpToApp:
                    // Sleeps 100 ms on every tick of this state, including the polling ticks.
                    Thread.Sleep(100);

                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        for (Int32 i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // As in the bootloader jump, clears any old timeout before BldCommand arms
                        // a new one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        // Set before the send so ReceivedBldReply will accept this device's reply.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToApp(Convert.ToByte(uiDevIdx)))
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
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)               // handles only one device only
                    {
                        // Same three accepted status values as the jump to bootloader.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // tmrUpload_Tick sees this state and does not restart the timer,
                                // which ends the upload.
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (Int32 i = 0; i < saDevData.Length; i++)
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
                #endregion
                #region Upload finished
                case eStateUpload.eStateUploadFinished:
                    // Runs only if UploadFW is called again after finishing; it resets the machine
                    // for another upload.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                #endregion
                #region Upload breaked
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    // Returning false makes tmrUpload_Tick log a failure and stop the timer.
                    return false;
                #endregion
            }
            return true;
        }

        /// <summary>
        /// Returns eReplyRxed only when a reply is pending and bMsgRxedSuccesfully is set.
        /// Otherwise it sets the shared status to eWaitForReply and returns 1. Callers store the
        /// byte back as an eBldMsgStatus.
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
        /// Sends a command to every device at once through address 0xFF. The shared status and
        /// every device record are set to eWaitForReply before the send, so each device's reply can
        /// be matched. A false return means either that the send failed (eReplyStatus becomes
        /// eTxError) or that a command is still pending, in which case nothing is sent.
        /// </summary>
        public Boolean BldCommandBroadcast(UInt16 uiBldCmd, UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                if (SerialCom_TCP3500_1024G.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // 1500 ms at the 100 ms tick is 15 ticks; the flag is raised on the 16th tick.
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
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;          // not a new command processing command
            }
        }

        /// <summary>
        /// Same as BldCommandBroadcast but aimed at one device's own address, and it sets only that
        /// device's record to waiting. The caller must set the shared eReplyStatus to eWaitForReply
        /// itself, or the reply will be dropped.
        /// </summary>
        public Boolean BldCommand(byte bDevIdx, UInt16 uiBootControl, UInt16 uiPacketNumber, Byte [] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500_1024G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    // 1000 ms gives 10 ticks of 100 ms.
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
                return false;          // not a new jump to boot command processing command
            }
        }

        /// <summary>
        /// Sends BLD_JUMP_TO_BLD to the device at bDevIdx, with its address in the packet-number
        /// field and no payload.
        /// </summary>
        public Boolean JumpToApp(Byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }
        /// <summary>
        /// Sends BLD_JUMP_TO_BLD to the device at bDevIdx, with its address in the packet-number
        /// field and no payload.
        /// </summary>
        public Boolean JumpToBld(Byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }

        public Boolean GetBldStatusAndInfo()
        {
            return BldCommandBroadcast(BLD_BOOT_CONTROL, 0x00, new Byte[0]);
        }

        /// <summary>
        /// Records one device's reply and returns true if it matched a device whose reply was
        /// pending. Replies are dropped when no command is pending, when the address is unknown, or
        /// when that device has already answered, so a second reply from the same device is
        /// ignored.
        /// </summary>
        public Boolean ReceivedBldReply(Byte bRxAddr, Byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
            	{
                    if ((bRxAddr == saDevData[i].bDevAddr) && (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply))
                    {
                        // Status is big-endian in bytes 8 and 9: 0x80 then 0x01 gives 0x8001.
                        saDevData[i].uiBldStatus = (UInt16)(((UInt16)baRxData[8] << 8) + (UInt16)baRxData[9]);
                        if (bStatusOnlyReply == false)
                        {
                            saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                            // Bytes 10 and 11 echo a packet index in the same byte order; both
                            // outcomes of the comparison mark the reply as received, so a mismatch
                            // does not block the upload.
                            if (saDevData[i].uiLastPacketIdx == (UInt16)(((UInt16)baRxData[10] << 8) + (UInt16)baRxData[11]))
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            else
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;   // broadcast error msg ignore
                                return true;
                            }
                        }
                        else
                        {
                            // In status-only mode the same bytes are the bootloader major and
                            // minor version, later printed by the info state.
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
        /// Single-reply version of ReceivedBldReply: it writes the shared uiBldStatus and
        /// eReplyStatus directly, with no per-device record.
        /// </summary>
        public Boolean ReceivedBldPacket(Byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)(((UInt16)baRxData[8] << 8) + (UInt16)baRxData[9]);
                if (uiLastPacketIdx == (UInt16)(((UInt16)baRxData[10] << 8) + (UInt16)baRxData[11]))
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;   // broadcast error msg ignore
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public Boolean ClearFlash()
        {
            // The key goes in the packet-number field and the command carries no payload.
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new Byte[0]);
        }

        public Boolean WriteDataToFlash(UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07, MSB first. Masking to 8 bits after each byte makes the start
        /// value act as 0xFF. With datalength 0 the loop never runs and the unmasked 0xFFFF is
        /// returned.
        /// </summary>
        public Int32 CRC8(Byte[] data, Int32 datalength)
        {
            Int32 i, j;
            Int32 crc = 0xFFFF;
            for (i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xff;
                for (j = 0; j < 8; j++)
                {
                    // Only bit 7 is tested, so bits above the low byte never affect the result
                    // before the mask clears them.
                    if ((crc & 0x80) != 00)
                    {
                        crc <<= 1;
                        crc ^= 0x07; /* x8 + x2 + x + 1 */
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                crc &= 0xff;
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF, MSB first and no final XOR (the
        /// CCITT-FALSE form). The ASCII string "123456789" gives 0x29B1.
        /// </summary>
        public UInt16 CRC16(Byte[] data, Int32 datalength)
        {

            Int32 i, j;
            UInt16 crc = 0xFFFF;
            for (i = 0; i < datalength; i++)
            {
                // Each data byte is XORed into the high byte of the register before its 8 shift
                // steps.
                crc = (UInt16)(crc ^ ((data[i] & 0xff) << 8));
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc <<= 1;
                        crc = (UInt16)(crc ^ 0x1021); /* x16 + x12 + x5 + 1 */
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
        /// new_line equal to 1 adds a line break after the text; any other value continues on the
        /// same line, as the "Packet n..." and status pairs do. Must run on the UI thread, as the
        /// TextBox is touched directly.
        /// </summary>
        public void UpdateStatusLog(String text, Byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Runs an empty delegate at ApplicationIdle priority and waits for it, so dispatcher work
        /// of higher priority, such as input and rendering, is processed first.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                                 new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Arms or stops the command timeout. When armed, the milliseconds are turned into 100 ms
        /// ticks (1500 gives 15, 15000 gives 150), and the flag and count are reset so earlier
        /// timeouts do not carry over.
        /// </summary>
        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Interval.Milliseconds is only the millisecond part of the interval, which for
                // the 100 ms interval is the whole value.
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
        /// The flag is raised on the tick that takes the count past the limit, so a limit of 15
        /// fires on the 16th tick, about 1.6 s after arming. The timer then stops itself until
        /// BldTimeout arms it again.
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
