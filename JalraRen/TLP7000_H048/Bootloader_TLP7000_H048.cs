/*
 * Drives a device firmware upload as a state machine ticked by a WPF DispatcherTimer. OpenHexFile
 * runs first and fills baHexFileAsString, whose lines become the packets. StartFWUpload then
 * resets counters and enables tmrUpload, whose handler calls UploadFW once per tick. In every
 * state UploadFW sends a command while eReplyStatus is eNoReply, watches bBldCmdTimeOuted while it
 * is eWaitForReply, and checks uiBldStatus once ReceivedBldReply or ReceivedBldPacket has set
 * eReplyRxed. A false return from UploadFW stops the timer and ends the upload.
 */
using System;
using System.Text;
using System.Windows.Threading;

namespace JalraRen.TLP7000_H048
{
    public class Bootloader_TLP7000_H048
    {

        #region Constants ========================================================================

        // Timings
        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000;

        // Command
        public const ushort BLD_JUMP_TO_APP = 0xFF;
        /// <summary>
        /// Command codes passed to BldCommand as uiBldCmd. Apart from BLD_JUMP_TO_APP and
        /// BLD_READ_BOOT_STATUS, each is a single bit.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x80;
        public const ushort BLD_RESTORE = 0x10;
        public const ushort BLD_BACK_UP = 0x08;
        public const ushort BLD_BOOT_CONTROL = 0x04;
        public const ushort BLD_WRITE_PAGE = 0x02;
        public const ushort BLD_CLEAR_FLASH = 0x01;
        public const ushort BLD_READ_BOOT_STATUS = 0x00;

        // Data 
        public const ushort BLD_HOLD_UP = 0xFF;

        // State
        public const ushort BLD_STATUS_READY = 0x01;
        /// <summary>
        /// Status values are single-bit flags that arrive together in one 16-bit word. UploadFW
        /// compares the word for equality, so a reply with any extra bit set fails a check that
        /// expects exactly BLD_STATUS_READY.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x02;
        public const ushort BLD_STATUS_NO_APP = 0x04;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x08;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x10;
        public const ushort BLD_STATUS_BACK_UP_FAIL = 0x20;
        public const ushort BLD_STATUS_RESTORE_FAIL = 0x40;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;

        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;   // Exchange with Obbetix_Lan_Event OBBETIX_JUMPKEY
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;     // Exchange with Obbetix_Lan_Event HOLDKEY

        /// <summary>
        /// Values meant for the action argument of StartFWUpload.
        /// </summary>
        public const byte BLD_ACTION_UPLOAD = 0x00;
        public const byte BLD_ACTION_BACKUP = 0x01;
        public const byte BLD_ACTION_RESTORE = 0x02;
        public const byte BLD_ACTION_HOLD = 0x03;
        #endregion

        #region Private Data =====================================================================
        private byte _bDevAddr;
        private byte _bPacketSize;
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private ushort uiLastPacketIdx;
        private bool _bUploadEnabled;
        /// <summary>
        /// Must be true for WaitForReply to move eWaitForReply on to eReplyRxed.
        /// </summary>
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Last status word from the device, taken big-endian from bytes 8 and 9 of a reply. Each
        /// state of UploadFW reads it once eReplyStatus is eReplyRxed.
        /// </summary>
        private ushort uiBldStatus;
        /// <summary>
        /// Selects how ReceivedBldReply parses a reply. It is false while jumping to the
        /// bootloader, and true from eStateGetBldInfo on, when byte 11 is read as the bootloader
        /// version.
        /// </summary>
        private bool bStatusOnlyReply = true;
        #endregion

        #region Public Data ======================================================================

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

        /// <summary>
        /// The default of 0x0400 is 1024 bytes.
        /// </summary>
        private ushort _bPageSize = 0x0400;   // empirical value

        public ushort bPageSize
        {
            get { return _bPageSize; }
            set { _bPageSize = value; }
        }
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }
        #endregion

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once uiBldCmdTimeOutTickCnt passes uiBldCmdTimeOut, and
        /// cleared by BldTimeout. UploadFW treats it as a missing reply.
        /// </summary>
        private bool bBldCmdTimeOuted;
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Timeout counted in ticks of tmrBldCmdTimeOut, not in milliseconds; BldTimeout works it
        /// out.
        /// </summary>
        private ushort uiBldCmdTimeOut;
        /// <summary>
        /// Readable values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        private byte _bFWrevMinor;

        public byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }

        private byte _bFWrevMajor;

        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }


        #region States
        /// <summary>
        /// Enum that think about state of bootloader.
        /// </summary>
        public enum eBldMsgStatus
        {
            /// <summary>
            /// WaitForReply returns these as the bytes 0 to 3. UploadFW has no branch for eTxError,
            /// so a state that sits in it does nothing and returns true on each tick.
            /// </summary>
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        /// <summary>
        /// Enum that think about state in the state machine of firmware update on site of bootloader.
        /// </summary>
        enum eStateUpload
        {
            /// <summary>
            /// UploadFW visits these in declaration order up to eStateUploadFinished.
            /// eStateBreakUpload is entered only from eStateWriteFlash, when bUploadEnabled is
            /// false.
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
        #endregion

        #region Public Methods
        
        /// <summary>
        /// Creates both timers stopped: Start followed by IsEnabled = false leaves each one
        /// configured but not ticking until StartFWUpload enables it.
        /// </summary>
        public Bootloader_TLP7000_H048()  // Constructor
        {
            // Create new timers
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            // Add event handler for timer ticks
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // Ticks run on the dispatcher thread, so each UploadFW step, including its
            // Thread.Sleep calls, blocks that thread while it runs.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // The 100 ms tick is the unit in which BldTimeout counts a command timeout.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);  // Enable when needed
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            // Allow upload
            bUploadEnabled = true;
        }

        /// <summary>
        /// Filled by OpenHexFile. baHexFileAsString holds one byte array per hex-file line, and
        /// eStateWriteFlash sends each line as one packet.
        /// </summary>
        public byte[] baHexFileAsBinary;
        public byte[][] baHexFileAsString;
        public bool hexformat_32bit;
        public ulong hex_start_address = 0;

        /// <summary>
        /// Open file data.
        /// </summary>
        /// <param name="filename"> Full path + name of file.</param>
        /// <param name="sAppInfo"> Output string info about file.</param>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // Reads the file twice through ZennoTec.BinaryFile, first as ASCII lines and then as a
            // binary image, and takes a 16-byte info block from the fixed address 0x003F6000 of
            // the image. When the line read fails, it returns false with a fixed message and
            // leaves the binary fields untouched.
            byte[] baAppInfoBlock;
            ZennoTec.BinaryFile FileHex = new ZennoTec.BinaryFile();

            if (FileHex.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString))
            {
                FileHex.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, 0xFFFFFFFF);
                baAppInfoBlock = FileHex.GetBytes(baHexFileAsBinary, 0x003F6000, 0x10, hexformat_32bit);

                // The revision major and minor come from bytes 1 and 3 of the info block and are
                // kept for callers.
                bFWrevMajor = baAppInfoBlock[1];
                bFWrevMinor = baAppInfoBlock[3];

                // Date bytes 9, 8, 6 and 7 are printed with ToString("X"), which drops a leading
                // zero, so the byte 0x05 prints as 5, not 05.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine
                            + "    Firmware Date      : " + baAppInfoBlock[9].ToString("X") + "." + baAppInfoBlock[8].ToString("X") + "." +
                                        baAppInfoBlock[6].ToString("X") + baAppInfoBlock[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Start upload bootloader.
        /// </summary>
        /// <param name="bAddress"> Selected modul.</param>
        /// <param name="action"> Selected command for bootloader.</param>
        public bool StartFWUpload(byte bAddress, byte action)
        {
            // Requires that OpenHexFile has succeeded, because baHexFileAsString is read here, and
            // its line count is cast to ushort, so more than 65535 lines wraps the total. Resets
            // eState, the reply status and all packet counters, so the next tick of tmrUpload
            // sends the jump-to-bootloader command. Returns true in every case.
            bDevAddr = bAddress;

            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;

            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

            // Initial packet numbers
            uiTotalPacketCount = (ushort)baHexFileAsString.Length; 
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            return true;
        }

        /// <summary>
        /// Brakes bootloader.
        /// </summary>
        /// <remarks>Stop Bootloader.</remarks>
        public bool BreakUpload()
        {
            // Stops both timers at once, so UploadFW does not run again, and puts eState back to
            // eStateJumpToBld for a fresh start. Clearing bUploadEnabled also sends
            // eStateWriteFlash to eStateBreakUpload if a tick still runs.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        /// <summary>
        /// Visualisation of the data sending via serial communication.
        /// </summary>
        /// <remarks>More details in documentation for Bootloader_TLP7000_H048. </remarks>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while UploadFW runs, so a long step such as the 3 s sleep
            // cannot be overlapped by another tick. It is restarted only when the step succeeded
            // and the upload is not finished.
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }
                

            // eStateJumpToApp sets eStateUploadFinished on success, so the timer stops here. The
            // eStateUploadFinished case of UploadFW runs only if UploadFW is called again.
            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
                return;
            }
            tmrUpload.Start();
        }

        /// <summary>
        /// Bootloader statemachine.
        /// </summary>
        /// <remarks>More details in documentation for Bootloader_TLP7000_H048. </remarks>
        public bool UploadFW()
        {
            // Runs one step for the current eState and returns false on any failure. On eReplyRxed
            // each state resets eReplyStatus to eNoReply before it moves on, so the next state
            // starts by sending its own command.
            switch (eState)
            {
                // Bootloader has to be in standby mode - waiting for new firmware
                case eStateUpload.eStateJumpToBld:
                    {
                        // Start all Bootloader messages with null
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

                            // The reply to the jump is parsed by the branch of ReceivedBldReply
                            // that does not read the bootloader version.
                            bStatusOnlyReply = false;

                            UpdateStatusLog("Jumping to bootloader...", 0);

                            if (!JumpToBld())
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                            

                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Echo not received -> break
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Check status
                            if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == 5 || uiBldStatus == BLD_STATUS_READY)
                            {
                                // Three words are accepted: 0x8001 (BLD_STATUS_APP_WORD |
                                // BLD_STATUS_READY), 5, which equals BLD_STATUS_READY |
                                // BLD_STATUS_NO_APP, and plain BLD_STATUS_READY. The following
                                // sleep blocks the dispatcher thread for the full 3 s, so no timer
                                // ticks are handled meanwhile.
                                UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);

                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // The device needs to wait before the status and info request is sent
                                System.Threading.Thread.Sleep(3000);
                            }
                            else
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                // Get the bootloader status and info
                case eStateUpload.eStateGetBldInfo:
                    {
                        // From here on, ReceivedBldReply reads bBldMajorVer and bBldMinorVer from
                        // the reply.
                        bStatusOnlyReply = true;

                        if (eReplyStatus == Bootloader_TLP7000_H048.eBldMsgStatus.eNoReply)
                        {

                            UpdateStatusLog("Reading bootloader info...", 0);

                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }

                            UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Echo not received -> break
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Check status
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);

                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                            else
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                // Start to clearing application part of flash memory
                case eStateUpload.eStateClearFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);

                            if (!ClearFlash())
                                return false;
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Echo not received -> break
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Resets the erase timing. dtStart marks the start of the 12 s
                                // wait, and dtInterval paces the progress dots.
                                uiTickCounter = 0;
                                dtStart = DateTime.Now;
                                dtInterval = DateTime.Now;
                            }
                            else
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                // Waitingfor status after clearing 
                case eStateUpload.eStateClearingFlash:
                    {
                        // Logs a dot at most once per second while waiting.
                        if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            dtInterval = DateTime.Now;
                        }

                        uiTickCounter++;
                        // No status request is sent until 12 s after the erase was accepted. Only
                        // then does this state run the usual send, wait and check phases with a
                        // status read.
                        if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                        {

                            if (eReplyStatus == eBldMsgStatus.eNoReply)
                            {
                                if (!GetBldStatusAndInfo())
                                {
                                    UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                            {
                                // Echo not received -> break
                                if (bBldCmdTimeOuted == true)
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                // Check status
                                if (uiBldStatus == BLD_STATUS_READY)
                                {
                                    UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);
                                    eState = eStateUpload.eStateWriteFlash;
                                    eReplyStatus = eBldMsgStatus.eNoReply;
                                }
                                else
                                {
                                    UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                    return false;
                                }
                            }
                        }
                    }
                    break;

                // Starts writing the packets
                case eStateUpload.eStateWriteFlash:
                    {
                        byte[] baPacketData = new byte[bPacketSize];

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            //Update visual feedback for user
                            UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

                            // Write packet
                            if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                            {
                                // A send failure counts toward the same retry limit as timeouts
                                // and CRC errors. It leaves eReplyStatus at eNoReply, so the same
                                // packet is sent again on the next tick.
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                uiRepeatPacketCnt += 1;
                                // The third failure of one packet aborts, because the count goes
                                // 1, then 2, then 3, and only 3 is greater than 2.
                                if (uiRepeatPacketCnt > 2)
                                    return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Echo not received 
                            if (bBldCmdTimeOuted == true)
                            {
                                uiRepeatPacketCnt += 1;
                                // Setting eNoReply makes the next tick resend the same packet,
                                // because uiPacketIdx has not moved.
                                eReplyStatus = eBldMsgStatus.eNoReply;

                                if (uiRepeatPacketCnt > 2)
                                    return false;

                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // The index is advanced before the status is checked. The CRC
                            // branch below undoes the advance.
                            uiPacketIdx++;

                            // Check status
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // The retries spent on this packet are added to the total reported
                                // at the end, and the per-packet count starts over.
                                uiRepeatedPacketSum += uiRepeatPacketCnt;
                                uiRepeatPacketCnt = 0;
                                UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                            {
                                uiPacketIdx--;
                                uiRepeatPacketCnt += 1;
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);

                                if (uiRepeatPacketCnt > 2)
                                    return false;
                            }
                            else
                            {
                                // Any other status is logged as a failure and aborts the upload.
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }

                            // Clearing the reply status lets the next tick send the packet at the
                            // current index.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                        // Checked on every tick of this state, so clearing bUploadEnabled ends the
                        // loop at the next tick through eStateBreakUpload.
                        if (bUploadEnabled == false)
                        {
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        // Finish
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            // The loop ends once the index reaches uiTotalPacketCount - 1, before
                            // that index is sent. With 3 lines, packets 0 and 1 are written, and
                            // the index reaching 2 moves the machine to eStateJumpToApp.
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }
                    }
                    break;

                // It's necessary to jump to app because bootsatus after upload is clear
                case eStateUpload.eStateJumpToApp:
                    {
                        // The 100 ms pause runs on every tick of this state, including the ticks
                        // spent waiting for the reply.
                        System.Threading.Thread.Sleep(100);

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Jumping to application...", 0);

                            if (!JumpToApp())
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                            
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // Echo not received -> break
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                            else
                            {
                                UpdateStatusLog(ZennoTec.Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                // Upload Is finished
                case eStateUpload.eStateUploadFinished:
                    {
                        // Returns to the first state, so a later UploadFW call begins a new
                        // sequence.
                        eState = eStateUpload.eStateJumpToBld;
                    }
                    break;

                // User break uploading
                case eStateUpload.eStateBreakUpload:
                    {
                        // Returning false makes tmrUpload_Tick stop the timer and also log its
                        // general failure line.
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Return value of reply.
        /// </summary>
        /// <remarks>If eWaitForReply from last message has come and was success. </remarks>
        public byte WaitForReply()
        {
            // Moves eWaitForReply to eReplyRxed only when bMsgRxedSuccesfully is set. Every other
            // case, including eNoReply and eReplyRxed, is forced to eWaitForReply. Returns the
            // numeric enum value, so 2 means a reply arrived.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply && bMsgRxedSuccesfully == true)
            {
                // Reply Receiwed
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;

            return (byte)eReplyStatus;
        }
        #endregion
        #region Bootloader Commands ==============================================================

        /// <summary>
        /// uiPacketIdx is the next hex line to send, uiRepeatPacketCnt counts failures of the
        /// current packet, and uiRepeatedPacketSum totals the retries over the whole upload.
        /// </summary>
        ushort uiPacketIdx;
        ushort uiTotalPacketCount;
        ushort uiRepeatPacketCnt;
        ushort uiRepeatedPacketSum;
        ushort uiProgressVal;

        DateTime dtStart;
        DateTime dtInterval;
        ushort uiTickCounter;
        eBldMsgStatus eReplyStatus;
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// Static, so every instance of the class reads and writes the same upload state.
        /// </summary>
        static eStateUpload eState;

        /// <summary> Send command to bootloader.</summary>
        /// <remarks> More details in documentation for Bootloader_TLP7000_H048. </remarks>
        public bool BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            return false;
        }

        /// <summary> Send command to jump in to application section.</summary>
        /// <remarks> <see cref="OBBETIX_SignalConverter_SET::BLD_COMMAND::BL_COMMAND_JMP_TO_APP"/> in file OBBETIX_SignalConverterSW\OBBETIX_St_LC_Common\OBBETIX_Set_Private\OBBETIX_SignalConverter_SET_Main.h. </remarks>
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_APP, 0x0000, new byte[0]);
        }

        /// <summary> Send command to jump in to bootloader section.</summary>
        /// <remarks> <see cref="OBBETIX_SignalConverter_SET::BLD_COMMAND::BL_COMMAND_JMP_TO_BLD"/> in file OBBETIX_SignalConverterSW\OBBETIX_St_LC_Common\OBBETIX_Set_Private\OBBETIX_SignalConverter_SET_Main.h. </remarks>
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0x0000, new byte[0]);
        }

        /// <summary> Get bootloader status and upload firmware info.</summary>
        /// <remarks> <see cref="OBBETIX_SignalConverter_SET::BLD_COMMAND::BL_COMMAND_READ_STATUS_AND_INFO"/> in file OBBETIX_SignalConverterSW\OBBETIX_St_LC_Common\OBBETIX_Set_Private\OBBETIX_SignalConverter_SET_Main.h. </remarks>
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(Bootloader_TLP7000_H048.BLD_READ_BOOT_STATUS, 0x0000, new byte[0]);
        }

        /// <summary> Data received from device.</summary>
        /// <param name="baRxData"> Data received via LAN_PACKET_STRUCT<see cref="OBBETIX_SignalConverter_SET::LAN_PACKET_STRUCT"/>. </param>
        /// <returns> Returns True if data are uploaded on output.</returns>
        /// <remarks> <see cref="OBBETIX_SignalConverterSW/OBBETIX_St_LC_Common/OBBETIX_Set_Private/OBBETIX_SignalConverter_SET_Main.h - class OBBETIX_SignalConverter_SET - LAN_PACKET_STRUCT"/>. </remarks>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Ignored, with a false return, unless a reply is awaited. The reply must be at least
            // 12 bytes long. Setting eReplyRxed lets the next UploadFW tick check the status.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // Big-endian: the bytes 0x00 and 0x01 give 1, which is BLD_STATUS_READY.
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                if (bStatusOnlyReply == false)
                {
                    ushort uiPacketIdx = uiLastPacketIdx;

                    ushort uiProtocolVer = (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);


                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    // Byte 11 holds the bootloader version as two nibbles, so 0x23 gives major 2
                    // and minor 3.
                    bBldMajorVer = (byte)((baRxData[11] >> 4) & 0xf);
                    bBldMinorVer = (byte)(baRxData[11] & 0xf);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }

        /// <summary> Data received from device.</summary>
        /// <param name="baRxData"> Data received via LAN_PACKET_STRUCT <see cref="OBBETIX_SignalConverter_SET::LAN_PACKET_STRUCT"/>. </param>
        /// <returns> Returns True if data are uploaded on output.</returns>
        /// <remarks> More details in documentation for Bootloader_TLP7000_H048. </remarks>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Uses the same guard and status parsing as ReceivedBldReply but reads no version.
            // Returns true when the reply was accepted.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                ushort uiPacketIdx = uiLastPacketIdx;

                ushort uiBldPacketIdx = (ushort)(((baRxData[10] & 0x7f) << 8) + baRxData[11]);

                eReplyStatus = eBldMsgStatus.eReplyRxed;

                return true;
            }
            return false;
        }

        /// <summary> Clearing from bootloader.</summary>
        /// <remarks> <see cref="OBBETIX_SignalConverter_SET::BLD_COMMAND::BL_COMMAND_ERASE_FLASH"/> in file OBBETIX_SignalConverterSW\OBBETIX_St_LC_Common\OBBETIX_Set_Private\OBBETIX_SignalConverter_SET_Main.h. </remarks>
        public bool ClearFlash()
        {
            return BldCommand(Bootloader_TLP7000_H048.BLD_CLEAR_FLASH, 0x0000, new byte[0]);
        }

        /// <summary> Write packet data in to device flash.</summary>
        /// <param name="uiPacketNumber"> Packet number in file.</param>
        /// <param name="baPacketData"> Packet data.</param>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(Bootloader_TLP7000_H048.BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary> CRC8 calculation in 'C' langueage i.e. compatible with 8-bit microcontroller</summary>
        /// <param name="data"> arary of bytes to calculate</param>
        /// <returns>CRC8 value</returns>
        /// <remarks> Calculation is fully compatible with 1-wire CRC8  </remarks>
        public int CRC8(byte[] data, int datalength)
        {
            // Bitwise CRC over the first datalength bytes, so datalength must not exceed
            // data.Length. It starts at 0 and XORs each byte in, then eight times shifts left and
            // XORs 0x07 whenever bit 7 was set. For the single byte 0x01, seven plain shifts reach
            // 0x80, and the eighth gives 0x100 ^ 0x07, masked to 0x07.
            var crc = 0;

            for (var j = 0; j < datalength; j++)
            {
                crc ^= data[j] & 0xFF;
                for (var i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (crc << 1) ^ 0x07;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // The mask after each byte drops bits shifted above bit 7, keeping crc a single
                // byte for the next XOR.
                crc &= 0xFF;
            }
            return crc;
        }

        /// <summary> CRC16 calculation in 'C' langueage</summary>
        /// <param name="data"> arary of bytes to calculate</param>
        /// <returns>CRC16 value</returns>
        /// <remarks> Compatible with function <see cref="OBBETIX_SignalConverter_SET::BLD::CRC16"/> in file OBBETIX_SignalConverterSW\OBBETIX_St_LC_Common\OBBETIX_Set_Private\OBBETIX_SignalConverter_SET_Main.h. </remarks>
        public ushort CRC16(byte[] data, int datalength)
        {
            // MSB-first CRC with initial value 0xFFFF and polynomial 0x1021, the
            // CRC-16/CCITT-FALSE parameters. Each byte is XORed into the high byte before eight
            // shift steps.
            var crc = 0xFFFF;

            for (var j = 0; j < datalength; j++)
            {
                crc ^= (data[j] & 0xFF) << 8;

                for (var i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // crc is not masked inside the loop, but bits pushed above bit 15 never
                        // shift back down. The 0x8000 test and the final ushort cast look only at
                        // the low 16 bits, so the extra bits do not change the result.
                        crc = (crc << 1) ^ 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return (ushort)crc;
        }
        #endregion

        #region Event Handlers ==================================================================

        /// <summary>
        /// Status log line of the upload.
        /// </summary>
        /// <param name="text"> Text of the status.</param>
        /// <param name="new_line"> 1 - text ends with new line.</param>
        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only new_line == 1 appends Environment.NewLine; any other value leaves the text as
            // given.
            if (new_line == 1)
                text += Environment.NewLine;
        }


        /// <summary>
        /// Timeout of bootloader.
        /// </summary>
        /// <param name="enable"> Enabled / disebled.</param>
        /// <param name="uiTimeOut1Ms"> Set timeout.</param>
        /// <remarks>Set timeout of bootloader.</remarks>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling converts milliseconds into ticks using Interval.Milliseconds, which is only
            // the milliseconds component and equals the whole interval while it stays under one
            // second. 1000 ms over the 100 ms interval gives 10. The handler fires when the count
            // exceeds 10, so the flag is set on the 11th tick, about 1.1 s. Disabling stops the
            // timer and clears the flag, so an old timeout cannot fail the next command.
            if (enable == true)
            {
                // Setting timeout 
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));

                // Clear flags
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;

                // Start timer
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                // Stop Timer
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// Timer visualization.
        /// </summary>
        /// <remarks>More details in documentation for Bootloader_TLP7000_H048. </remarks>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            // Counts ticks. Once the count passes uiBldCmdTimeOut, it stops its timer and raises
            // bBldCmdTimeOuted for the eWaitForReply branches of UploadFW to see.
            uiBldCmdTimeOutTickCnt += 1;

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
