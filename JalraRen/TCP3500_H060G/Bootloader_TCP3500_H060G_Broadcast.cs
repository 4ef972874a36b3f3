/*
 * Runs a firmware upload to one or more devices as a state machine stepped by a WPF
 * DispatcherTimer. OpenHexFile loads the image both as text rows (one row per packet) and as
 * binary, and reads the application revision from the binary. StartFWUpload records the target
 * addresses in saDevData and resets the counters, and each tmrUpload tick then calls UploadFW for
 * one step. The steps are: jump each device to its bootloader one at a time, broadcast an info
 * request, broadcast a flash clear, broadcast every packet, then send the jump command to each
 * device in turn. Replies reach ReceivedBldReply, which fills the per-device records that the
 * states combine, and a 100 ms timeout timer raises bBldCmdTimeOuted for the states to poll. The
 * tbLog, pbarLog and btnBreakUpload controls must be assigned before an upload starts, because the
 * states and UpdateStatusLog use them directly.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Threading;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Keeps the whole upload session in instance fields, except eState, which is static and so is
    /// one position shared by every instance.
    /// </summary>
    public class Bootloader_TCP3500_H060G_Broadcast
    {
        //Bootloader commands
        public const ushort BLD_JUMP_TO_BLD = 0x0080; //128
        /// <summary>
        /// Sent by GetBldStatusAndInfo as a broadcast with packet number 0; the replies carry the
        /// bootloader version in bytes 10 and 11.
        /// </summary>
        public const ushort BLD_BOOT_CONTROL = 0x0004;
        public const ushort BLD_WRITE_PAGE = 0x0002;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        //BLD response masks
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// The states compare the combined status word for exact equality with BLD_STATUS_READY, so
        /// any extra bit counts as failure; CRC_FAIL alone gets a resend, and only in the write
        /// state.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        /// <summary>
        /// The jump states also accept APP_WORD or NO_APP when combined with READY, so the exact
        /// words 0x8001, 0x0005 and 0x0001 are all accepted there.
        /// </summary>
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        //BLD broadcast address
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF; //255

        //BLD jump keys - used as packet number
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;  //13141
        //BLD Clear Flash keys - used as packet number
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;  //42330

        /// <summary>
        /// Passed as the enable argument of BldTimeout; TMR_BLD_TIMEOUT_DIS stops the timeout timer
        /// and clears the flag.
        /// </summary>
        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;

        //uptade firmware to the devices
        //FW upload private datas
        private Boolean bMsgRxedSuccesfully = false;
        /// <summary>
        /// Bitwise OR of every device's status word, rebuilt by the broadcast wait branches. For
        /// example, 0x0001 | 0x0003 gives 0x0003, which is not READY.
        /// </summary>
        private UInt16 uiBldStatus = 0;
        private Byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;
        /// <summary>
        /// Packet number of the write in flight, set before sending so that a reply can be matched
        /// against bytes 10–11.
        /// </summary>
        private UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// When true, ReceivedBldReply reads reply bytes 10 and 11 as the bootloader major/minor
        /// version; when false, as a packet index.
        /// </summary>
        private Boolean bStatusOnlyReply = true;
        private Boolean _bUploadEnabled = false;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut, and cleared
        /// only by BldTimeout.
        /// </summary>
        private Boolean bBldCmdTimeOuted = false;
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        private UInt16 uiBldCmdTimeOut = 0;
        private Byte[] _bDevAddr;
        private Byte _bFWrevMinor = 0;
        private Byte _bFWrevMajor = 0;
        /// <summary>
        /// Index into baHexFileAsString and packet number sent with the write. uiRepeatPacketCnt
        /// counts failures on the current packet, and the third failure aborts the upload.
        /// </summary>
        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        private UInt16 uiRepeatPacketCnt = 0;
        private UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value (truncated to an integer) at the end of flash clearing; the write
        /// state spreads the rest up to 100 over the packets.
        /// </summary>
        private UInt16 uiProgressVal = 0;
        /// <summary>
        /// Device handled by the per-device jump states; it advances only after that device replies
        /// with an accepted status.
        /// </summary>
        private UInt16 uiDevIdx = 0;
        //firmware upload states
        private enum eStateUpload
        {
            /// <summary>
            /// States run in declaration order: per-device jump, broadcast info, clear, wait for
            /// clear, packet writes, per-device jump back. Break and finished are the exits.
            /// </summary>
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }

        /// <summary>
        /// Static, so a second instance would see and move the same state.
        /// </summary>
        static eStateUpload eState;

        //firmware upload timout and tick event definition
        private DateTime dtStart;
        /// <summary>
        /// Time of the last progress dot during clearing; dtStart marks when the clear was sent.
        /// </summary>
        private DateTime dtInterval;
        private UInt16 uiTickCounter;

        /// <summary>
        /// Overall reply status for broadcast commands, separate from each device's own
        /// eReplyStatus in saDevData.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
        /// <summary>
        /// The wait branches fold these values with bitwise AND from eReplyRxed (2). Any device
        /// still at eWaitForReply (1) or eNoReply (0) makes the result 0, so the state keeps
        /// waiting.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError,
        }

        /// <summary>
        /// The binary image is read only for the app-info bytes. baHexFileAsString holds one row
        /// per packet, and its length sets uiTotalPacketCount.
        /// </summary>
        public byte[] baHexFileAsBinary;
        public byte[][] baHexFileAsString;

        public ulong hex_start_address = 0;
        /// <summary>
        /// Filled by ReadBinaryFile and passed back to GetBytes so the address lookup uses the same
        /// format.
        /// </summary>
        public Boolean hexformat_32bit = false;

        /// <summary>
        /// tmrUpload drives UploadFW; tmrBldCmdTimeOut counts command timeouts.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;


        /// <summary>
        /// Must be set by the owner before any upload or log call; UpdateStatusLog calls AppendText
        /// on it without a check.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;

        public Button btnBreakUpload;

        public byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }
        public Byte bPacketSize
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

        public Byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        public Byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }

        /// <summary>
        /// One reply record per target address. Because saDevData is an array of structs, fields
        /// are updated in place through saDevData[i].field.
        /// </summary>
        public struct sDeviceData
        {
            public Byte bDevAddr;
            public Byte bBldMajorVer;
            public Byte bBldMinorVer;
            public ushort uiBldStatus;
            public ushort uiLastPacketIdx;
            public eBldMsgStatus eReplyStatus;
        }

        /// <summary>
        /// Created by StartFWUpload; before that it is null, so UploadFW and the command methods
        /// need StartFWUpload to have run first.
        /// </summary>
        private sDeviceData[] saDevData;

        /// <summary>
        /// Both timers are started and then disabled right away, which leaves them stopped with
        /// their handlers and intervals ready for StartFWUpload to enable.
        /// </summary>
        public Bootloader_TCP3500_H060G_Broadcast()
        {
            //initialize the timers
            tmrUpload = new System.Windows.Threading.DispatcherTimer();
            tmrBldCmdTimeOut = new System.Windows.Threading.DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // A 1 ms interval means the next step runs as soon as the dispatcher is free;
            // tmrUpload_Tick stops and restarts the timer around each step.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides millisecond timeouts by this 100 ms interval to get a tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;

        }
        //Open Hex file
        public Boolean OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] baAppInfo;
            BinaryFile bf = new BinaryFile();
            //read hex as binary into byte array and get app info from there
            if (bf.ReadBinaryFileAsText(filename, out this.baHexFileAsString) && bf.ReadBinaryFile(filename, out this.baHexFileAsBinary, out hexformat_32bit))
            {
                // Takes 16 bytes at a fixed image address. Bytes 1 and 3 give the major/minor
                // revision, and bytes 9, 8, 6 and 7 are printed in hex as the date. "X" has no
                // padding, so 0x05 prints as "5".
                baAppInfo = bf.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);

                this.bFWrevMajor = baAppInfo[1];
                this.bFWrevMinor = baAppInfo[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + baAppInfo[9].ToString("X") + "." + baAppInfo[8].ToString("X") + "." + baAppInfo[6].ToString("X") + baAppInfo[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        //start firmware upload
        public Boolean StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;

            saDevData = new sDeviceData[bAddress.Length];

            //reset device reply statuses
            for (int i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }

            // Starts the state machine from the first state and enables both timers; the first
            // tmrUpload tick performs the first send.
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;

            //reset bldloader message status
            eReplyStatus = eBldMsgStatus.eNoReply;

            // The row count is cast to UInt16, so the file must hold fewer than 65536 rows.
            uiTotalPacketCount = (UInt16)(this.baHexFileAsString.Length);
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            // Called before the first command goes out, so that command starts from a reset
            // receive frame in Protocol_TCP3500_H060G.
            Protocol_TCP3500_H060G.ResetRxedMessageFrame();
            uiDevIdx = 0;
            return true;
        }
        //interupt firmware upload
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }
        //firmware upload timer tick
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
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
        //firmware upload
        public Boolean UploadFW()
        {
            switch (eState)
            {
                //start upload, step 0, jump to bootloader
                case eStateUpload.eStateJumpToBld:
                    // Jump-to-bootloader is sent to one device at a time (uiDevIdx). A device
                    // still at eNoReply gets every record reset and the command sent.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        //reset all devices reply status
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        //stop cmd timeout
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to bootloader...", 0);
                        //set broadcated message to waitforreplay and request get bootloader info
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // Passes the array index, not the bus address; BldCommand looks up the
                        // address in saDevData.
                        if (!this.JumpToBld((byte)uiDevIdx))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // Nothing happens while waiting until ReceivedBldReply marks this device
                        // eReplyRxed or the timeout flag is raised.
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts only the three exact words READY|APP_WORD (0x8001), READY|NO_APP
                        // (0x0005) or READY (0x0001).
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s before the next device, and no timer
                            // ticks run during the sleep.
                            Thread.Sleep(3000);
                            uiDevIdx++;

                            //if all devices has jumped to bootloader then the upload process can go further
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateGetBldInfo;
                                uiDevIdx = 0;

                                //reset all devices reply status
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
                //get bootloader info
                case eStateUpload.eStateGetBldInfo:
                    // The info replies carry the version in bytes 10–11, so ReceivedBldReply must
                    // store them as the version rather than as a packet index.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        // Broadcast to address 0xFF; on success BldCommandBroadcast puts the
                        // overall and every per-device status to eWaitForReply with a 1500 ms
                        // timeout.
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Reports that the request was sent; the replies are checked in the next
                        // branches.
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
                            //check if get info reply message has been received
                            eBldMsgStatus eReplyStatusAll = eBldMsgStatus.eReplyRxed;
                            uiBldStatus = 0;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                eReplyStatusAll &= saDevData[i].eReplyStatus;

                                //combine the status replays
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }

                            if (eReplyStatusAll == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The combined word must be exactly READY, so any device reporting NO_APP
                        // or a fault bit here stops the upload.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            //show bootloader version
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr.ToString()+" - Bootloader firmware revision :" + saDevData[i].bBldMajorVer.ToString() + "." + saDevData[i].bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("", 1);
                            }

                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            //reset all devices reply status
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                            // Each 0.5 step is truncated away when uiProgressVal is taken later,
                            // so only whole units carry into the write phase.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                //clear flash area of the device
                case eStateUpload.eStateClearFlash:
                    // Clear-flash replies are read as packet-index replies. The key goes in the
                    // packet-number field of the broadcast.
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (ClearFlash())
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            // Replaces the 1500 ms timeout that BldCommandBroadcast just started.
                            // 15000 / 100 = 150 ticks, and the flag rises on tick 151, about 15.1
                            // s.
                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15 * 1000);
                            //Timestamp start of flash clearing process
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            // The caller logs the general failure message when this returns false.
                            return false;
                        }
                    }
                    break;
                //wait for flash clear reply
                case eStateUpload.eStateClearingFlash:
                    //show waiting status
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // Replies are not checked for the first 12 s, though ReceivedBldReply still
                    // records them as they arrive. With the 15 s timeout, the check has about 3 s
                    // to succeed.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            //check if flash clear reply has been received
                            eBldMsgStatus eReplyStatusAll = eBldMsgStatus.eReplyRxed;
                            // Unlike the other wait branches, uiBldStatus is not cleared first. It
                            // still holds READY from the info stage, and the new words are ORed
                            // onto it.
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                eReplyStatusAll &= saDevData[i].eReplyStatus;

                                //combine the status replays
                                uiBldStatus |= saDevData[i].uiBldStatus;
                            }

                            if (eReplyStatusAll == eBldMsgStatus.eReplyRxed)
                            {
                                eReplyStatus = eBldMsgStatus.eReplyRxed;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                // Only the reply statuses are reset; the per-device status words
                                // are rebuilt by the write wait branch.
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                //reset all devices reply status
                                for (int i = 0; i < saDevData.Length; i++)
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                
                                // The break button is enabled only for the packet phase.
                                btnBreakUpload.IsEnabled = true;

                                // Fixes the starting point for the packet progress formula; for
                                // example, 7.5 becomes 7.
                                uiProgressVal = (UInt16)(pbarLog.Value);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;
                //write packet to flash
                case eStateUpload.eStateWriteFlash:
                    byte[] baPacketData = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Records the packet number before sending so ReceivedBldReply can copy it
                        // into each device record.
                        uiLastPacketIdx = uiPacketIdx;
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // Sends one text row as the payload, with its index as the packet number.
                        // A send failure resets the status so the next tick resends the same row,
                        // and the third failure aborts.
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

                        // On timeout, every record is reset and the same packet is resent on a
                        // later tick; the third timeout aborts. The fold below then sees all
                        // eNoReply and leaves eReplyStatus at eNoReply.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            //reset all devices reply status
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
                                Thread.Sleep(500);
                            }
                        }
                        //check if write to flash message rxed from all devices
                        eBldMsgStatus eReplyStatusAll = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            eReplyStatusAll &= saDevData[i].eReplyStatus;

                            //combine the status replays
                            uiBldStatus |= saDevData[i].uiBldStatus;
                        }

                        if (eReplyStatusAll == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Advances first, then steps back on a CRC failure. For example, a
                        // combined 0x0003 (READY|CRC_FAIL) resends the same packet.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Adds this packet's retries to the total reported at the end, then
                            // resets the count for the next packet.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                   
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            //decrement packet IDX to get the last packet again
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

                        // Example: uiProgressVal 7, uiTotalPacketCount 101, uiPacketIdx 50 gives 7
                        // + 50 × 93 / 100 = 53.5. At index 100 the bar reaches exactly 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        //reset all devices reply status
                        for (int i = 0; i < saDevData.Length; i++)
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // A cleared bUploadEnabled moves to the break state, whose next step logs the
                    // interruption and returns false.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // The write loop ends once uiPacketIdx equals uiTotalPacketCount - 1, so the
                    // row at that last index is never sent.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        //reset all devices reply status
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }
                    break;
                //jump to App
                case eStateUpload.eStateJumpToApp:
                    // Pauses 100 ms on every step of this state, including the steps that only
                    // wait.
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;

                        eReplyStatus = eBldMsgStatus.eNoReply;
                        //reset all devices reply status
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr.ToString() + " - Jumping to application...", 0);
                        //set broadcated message to waitforreplay and request get bootloader info
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        // JumpToApp sends the same command word, packet number and empty payload
                        // as JumpToBld, one device at a time.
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
                        // Uses the same three accepted status words as the jump-to-bootloader
                        // state.
                        if ((saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            
                            Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                // tmrUpload_Tick sees this state and stops the upload timer.
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;

                                //reset all devices reply status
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
                //Upload finished, reset state machine here
                case eStateUpload.eStateUploadFinished:
                    // Reached only if UploadFW is called again after finishing; it rewinds the
                    // machine for a new run.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    // Returning false makes tmrUpload_Tick log the failure message and stop the
                    // timer.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }

            return true;
        }
        //bootloader commands
        public byte WaitForReply()
        {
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

        /// <summary>
        /// Sends only when no broadcast is pending. It marks the overall and every per-device
        /// status as waiting before transmitting to 0xFF, so replies that arrive straight away are
        /// accepted.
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

                // 1500 ms / 100 ms gives 15 ticks, and the flag rises on tick 16.
                if (SerialCom_TCP3500_H060G.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // Start cmd timeout, no need for broadcast, > 1000mS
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
                // With a broadcast already pending, nothing is sent and false is returned, which
                // the callers treat as a send failure.
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        /// <summary>
        /// Per-device version of the broadcast command: it tracks only saDevData[bDevIdx] and sends
        /// to that entry's address with a 1000 ms timeout (flag on tick 11).
        /// </summary>
        public Boolean BldCommand(byte bDevIdx, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TCP3500_H060G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    //start cmd timeout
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
                // Calling WaitForReply here also overwrites the class-wide eReplyStatus.
                saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        //bootloader commands
        public Boolean JumpToApp(byte bDevIdx)
        {
            // The device's own address is sent in the packet-number field.
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, (ushort)saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }

        public Boolean JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, (ushort)saDevData[bDevIdx].bDevAddr, new Byte[0]);
        }

        public Boolean GetBldStatusAndInfo()
        {
            return BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new Byte[0]);
        }

        /// <summary>
        /// Accepts a reply only while a broadcast or jump is pending, and only for the first entry
        /// with this address that is still waiting. Bytes 8–9 are the big-endian status, so 0x80,
        /// 0x01 gives 0x8001.
        /// </summary>
        public Boolean ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
                {
                    //just handle that replay which was requested
                    if ((bRxAddr == saDevData[i].bDevAddr) && (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply))
                    {
                        saDevData[i].uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                        //check if status only reply required
                        if (!bStatusOnlyReply)
                        {
                            saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                            // Both outcomes of the index comparison mark the reply as received;
                            // the write state decides whether to resend from the status word
                            // alone.
                            if (saDevData[i].uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                            else
                            {
                                //retramit will happen
                                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                                return true;
                            }
                        }
                        else
                        {
                            // Stored for the version lines logged in the info stage.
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
        /// Single-device variant that writes the shared uiBldStatus and eReplyStatus directly. It
        /// reads the same byte positions as ReceivedBldReply and ignores the sender address.
        /// </summary>
        public Boolean ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                //check if status only reply required
                if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11]))
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    //retramit will happen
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
        /// The clear key goes in the packet-number field, the same slot the write command uses for
        /// the packet index.
        /// </summary>
        public Boolean ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new Byte[0]);
        }

        /// <summary>
        /// uiPacketNumber goes out as the packet number in the broadcast frame, and its reply is
        /// matched against uiLastPacketIdx.
        /// </summary>
        public Boolean WriteDataToFlash(UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        //crc routine for device communication
        public int CRC8(Byte[] data, int datalength)
        {
            int crc = 0xFFFF;

            for (int j = 0; j < datalength; j++)
            {
                crc ^= (byte)(data[j]);

                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                crc &= 0xFF;
            }

            return crc;
        }

        /// <summary>
        /// MSB-first CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR (the
        /// CCITT-FALSE parameters). Empty input returns 0xFFFF, and datalength beyond data.Length
        /// throws.
        /// </summary>
        public UInt16 CRC16(Byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;

            for (int j = 0; j < datalength; j++)
            {
                crc = (UInt16)(crc ^ ((UInt16)(data[j]) << 8));

                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }
        //Status log
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            this.tbLog.AppendText(text);
            this.tbLog.ScrollToEnd();
        }
        //refresh main UI components
        public static void DoEvents()
        {
            App.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Converts milliseconds to 100 ms ticks with TimeSpan.Milliseconds, the millisecond
        /// component. The timer interval must therefore have a non-zero millisecond part, or the
        /// division throws.
        /// </summary>
        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                this.bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if(!enable)
            {
                tmrBldCmdTimeOut.Stop();
                this.bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Counts ticks after BldTimeout enables the timer. When the count passes the limit, it
        /// stops the timer and leaves bBldCmdTimeOuted set until the next BldTimeout call.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            if(uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }
    }
}
