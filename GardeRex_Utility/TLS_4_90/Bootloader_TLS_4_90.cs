/*
 * Runs a firmware upload to a device bootloader as a state machine driven by a dispatcher timer.
 * The steps are: jump to the bootloader, read its info, erase flash, wait, send one packet per hex
 * line, then jump to the application. OpenHexFile must run before StartFWUpload because it fills
 * the packet lines. Each tmrUpload tick runs one UploadFW step. The receive handlers change
 * eReplyStatus from eWaitForReply to eReplyRxed and store the reply status. A second timer counts
 * 100 ms ticks and raises the command-timeout flag that the waiting branches check. eState is
 * static, so every instance shares one upload state.
 */
using ZennoTec;
using System;
using System.Threading;
using System.Windows.Threading;

namespace GardeRex_Utility.TLS_4_90
{
    public class Bootloader_TLS_4_90
    {
        #region [CLASS VARIABLES] 

        /// <summary>
        /// Handshake for the command in flight: eNoReply means the next tick sends a command,
        /// eWaitForReply is set by WaitForReply, and eReplyRxed is set by the receive handlers.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        };

        /// <summary>
        /// Upload steps, listed in the order UploadFW normally moves through them.
        /// eStateBreakUpload and eStateUploadFinished end a run.
        /// </summary>
        enum eStateUpload
        {
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished,
        };

        /// <summary>
        /// Whole image read from the hex file over the full 32-bit address range; OpenHexFile reads
        /// application info from it.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One entry per hex file line. Each entry is sent as one packet, and the entry count
        /// becomes the total packet count.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        public bool hexformat_32bit;

        private byte _bDevAddr;
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Reply status built from reply bytes 8 (high) and 9 (low), then tested against the
        /// BLD_STATUS_* bit values.
        /// </summary>
        private ushort uiBldStatus;
        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000;
        public const ushort BLD_JUMP_TO_APP = 0xFF;
        public const ushort BLD_JUMP_TO_BLD = 0x80;
        public const ushort BLD_RESTORE = 0x10;
        public const ushort BLD_BACK_UP = 0x08;
        public const ushort BLD_BOOT_CONTROL = 0x04;
        public const ushort BLD_WRITE_PAGE = 0x02;
        public const ushort BLD_CLEAR_FLASH = 0x01;
        public const ushort BLD_READ_BOOT_STATUS = 0x00;
        public const ushort BLD_HOLD_UP = 0xFF;
        /// <summary>
        /// Status values are single bits, so a reply can combine them; for example 0x8001 is
        /// APP_WORD together with READY.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BACK_UP_FAIL = 0x0020;
        public const ushort BLD_STATUS_RESTORE_FAIL = 0x0040;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;
        public const byte BLD_ACTION_UPLOAD = 0;
        public const byte BLD_ACTION_BACKUP = 1;
        public const byte BLD_ACTION_RESTORE = 2;
        public const byte BLD_ACTION_HOLD = 3;

        private byte _bPacketSize;
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private ushort uiLastPacketIdx;
        private bool _bUploadEnabled;

        /// <summary>
        /// Command-timeout state: uiBldCmdTimeOut is a limit in timer ticks, the tick count moves
        /// toward it, and the flag is raised once the count passes the limit.
        /// </summary>
        private bool bBldCmdTimeOuted;
        private ushort uiBldCmdTimeOutTickCnt;
        private ushort uiBldCmdTimeOut;
        /// <summary>
        /// Chooses how ReceivedBldReply reads a reply. When true, it also takes the bootloader
        /// version from byte 11. UploadFW sets it false for the jump and true from the info step
        /// on.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        private byte _bFWrevMinor;
        private byte _bFWrevMajor;

        private ushort uiPacketIdx;
        private ushort uiTotalPacketCount;
        private ushort uiRepeatPacketCnt;
        private ushort uiRepeatedPacketSum;
        private ushort uiProgressVal;
        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        private eBldMsgStatus eReplyStatus;
        /// <summary>
        /// Static, so all instances of this class read and advance the same upload state.
        /// </summary>
        private static eStateUpload eState;
        private ushort _bPageSize = 1024;



        #endregion

        #region [SERIAL PORT PARAMETERS] 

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
        #endregion

        /// <summary>
        /// Each timer is started and then set IsEnabled = false, which for a DispatcherTimer leaves
        /// it stopped. No ticks occur until StartFWUpload enables them. Uploads step every 1 ms;
        /// timeout ticks come every 100 ms.
        /// </summary>
        public Bootloader_TLS_4_90()
        {
            // initiate packeteric uart timer
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += tmrUpload_Tick;
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        /// <summary>
        /// Returns false and the fixed message when the hex lines cannot be read; in that case the
        /// binary image is not read again. On success it reads 16 bytes at a fixed image address.
        /// Bytes 1 and 3 give the firmware revision, and bytes 9, 8, 6 and 7 are printed as hex
        /// without padding, so 0x05 shows as "5" and 0x0A as "A".
        /// </summary>
        public Boolean OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] ba;
            BinaryFile bf = new BinaryFile();

            if (bf.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) == true)
            {
                bf.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, UInt32.MaxValue);
                ba = bf.GetBytes(baHexFileAsBinary, 0x3F7270, 0x10, hexformat_32bit);
                bFWrevMajor = ba[1];
                bFWrevMinor = ba[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine + "    Firmware Date      : " + ba[9].ToString("X") + "." + ba[8].ToString("X") + "." + ba[6].ToString("X") + ba[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        #region [ FW Upload ]
        /// <summary>
        /// Resets the retry counters and the packet index and starts both timers. The packet total
        /// is the number of hex lines cast to ushort, so more than 65535 lines would wrap.
        /// </summary>
        public Boolean StartFWUpload(byte bAddress, byte action)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        /// <summary>
        /// Stops both timers and resets the state, so a later StartFWUpload begins again at the
        /// bootloader jump. The cleared bUploadEnabled flag is read only in the write-flash state.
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
        /// The timer is stopped before the step so a long step, such as the sleeps in UploadFW,
        /// cannot queue another tick into itself. A failed step leaves the timer stopped; only an
        /// unfinished, successful step restarts it.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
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
                return;
            }
            else
            {
                tmrUpload.Start();
            }
        }

        /// <summary>
        /// Most states follow the same three-way pattern. On eNoReply the step sends a command; on
        /// eWaitForReply it fails if the timeout flag is set; on eReplyRxed it checks uiBldStatus
        /// and either advances or fails. Returning false ends the run through tmrUpload_Tick.
        /// </summary>
        public Boolean UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply) // jump to
                    {
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout(false, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (JumpToBld() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if(eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The jump succeeds on READY alone or READY combined with APP_WORD or
                        // NO_APP. For example 0x8001 passes, but 0x0003 (READY with CRC_FAIL)
                        // fails.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the calling thread for 3 s before the info step. On a
                            // dispatcher timer this also holds up that thread's message loop.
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
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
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
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Only an exact READY value passes here; any extra status bit fails the
                        // step.
                        if ((uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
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
                        if (ClearFlash() == false)
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(false, 0);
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
                    // Logs one dot per elapsed second while the erase runs.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        dtInterval = DateTime.Now;
                    }

                    ++uiTickCounter;
                    // For the first 12 s after the erase is acknowledged, ticks only print dots.
                    // After that the bootloader status is polled until a reply arrives.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12 * 1000))  // at least 10 sec need to passed
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }

                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(false, 0);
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
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);
                        // If the send fails, eReplyStatus stays eNoReply, so the next tick sends
                        // the same packet again. The third failure ends the upload because the
                        // counter must exceed 2.
                        if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            uiRepeatPacketCnt++;
                            // After a timeout the state goes back to eNoReply so the same packet
                            // is sent again; the third timeout for one packet aborts.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                            BldTimeout(false, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances before the status is checked. Only the CRC branch
                        // steps it back to resend. Any other non-READY status ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Retries for this packet are added to the running total reported at
                            // the end. The per-packet counter restarts at 0.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--; //repeat the packet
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
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked after reply handling, so a break request takes effect at the next
                    // write-state tick.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload; //break upload
                        return true;
                    }

                    if (uiPacketIdx == (uiTotalPacketCount-1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                case eStateUpload.eStateJumpToApp:
                    // Each tick in this state first pauses the thread for 100 ms.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (JumpToApp() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(false, 0);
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
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                // tmrUpload_Tick stops the timer once this state is reached. This reset happens
                // only if UploadFW is called again directly.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                // Returning false makes the tick handler log the failure and leave the upload
                // timer stopped.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Promotes to eReplyRxed only when a reply is awaited and bMsgRxedSuccesfully is set.
        /// Every other case, including eNoReply and eReplyRxed, becomes eWaitForReply. The enum's
        /// number is returned: 1 for waiting, 2 for received.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully == true))
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            return (byte)eReplyStatus;
        }


        public Boolean BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            return false;
        }

        /// <summary>
        /// The jump, status and erase commands all use packet number 0 and an empty payload.
        /// </summary>
        public Boolean JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]);
        }

        public Boolean JumpToBld()
        {
           return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public Boolean GetBldStatusAndInfo()
        {
            return BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        /// <summary>
        /// Ignored with false unless a reply is awaited. Status is big-endian, so bytes 0x80, 0x01
        /// give 0x8001. In status-only mode byte 11 holds the version as nibbles, so 0x23 gives
        /// 2.3. The array needs at least 12 bytes to reach byte 11.
        /// </summary>
        public Boolean ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply == false)
                {
                    ushort tmp = uiLastPacketIdx;
                    tmp = (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    bBldMajorVer = (byte)(((byte)(baRxData[11] >> 0x4)) & 0xF);
                    bBldMinorVer = (byte)(baRxData[11] & 0xF);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes the status the same way as ReceivedBldReply but never reads the version,
        /// whatever bStatusOnlyReply is.
        /// </summary>
        public Boolean ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                    ushort tmp = uiLastPacketIdx;
                    tmp = (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
            }
            return false;
        }

        public Boolean ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        /// <summary>
        /// The packet number passed in is the line index, so packets are numbered from 0 in file
        /// order.
        /// </summary>
        public Boolean WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }
        #endregion


        #region [ CRC calculations]

        /// <summary>
        /// Bitwise CRC-8, MSB first, polynomial 0x07, start value 0, and no final XOR. It covers
        /// the first datalength bytes, which must not exceed the array length. Empty input gives 0.
        /// For example {0x01} shifts to 0x80 after seven rounds, and the eighth gives 0x107 ^
        /// 0x100, which is 0x07.
        /// </summary>
        public Int32 CRC8(byte[] data, Int32 datalength)
        {
            Int32 crc = 0x00;

            for (Int32 j = 0; j < datalength; j++)
            {
                crc = crc ^ (data[j] & 0xFF);
                for (Int32 i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else { crc = crc << 1; }
                }
                // The left shifts work in a 32-bit int, so the value is masked back to 8 bits
                // after each byte.
                crc = (Int32)(crc & 0xFF);
            }
            return crc;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF, MSB first, and no final XOR.
        /// Each byte is XORed into the high byte before its eight shift rounds. Zero-length input
        /// returns 0xFFFF unchanged.
        /// </summary>
        public UInt16 CRC16(byte[] data, Int32 datalength)
        {
            UInt16 crc = 0xFFFF;
            for (Int32 j = 0; j < datalength; j++)
            {
                crc = (UInt16)(crc ^ ((data[j] & 0xFF) << 8));
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else { crc = (UInt16)(crc << 1); }
                }
            }
            return crc;
        }
        #endregion

        #region [TOOL FUNCTIONS ]
        /// <summary>
        /// Callers pass 0 for a progress prefix such as "Packet 3..." and 1 for the status text
        /// that completes that line. A newline is appended only for 1.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;
        }

        private void BldTimeout(Boolean enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                // Converts milliseconds to timer ticks: 1000 ms over a 100 ms interval gives 10.
                // Interval.Milliseconds is only the millisecond part of the TimeSpan, and a zero
                // interval would throw on the division.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                // Disabling stops the tick count and clears the flag, so a timeout left over from
                // an earlier command is not seen by the next one.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            ++uiBldCmdTimeOutTickCnt;
            // The comparison is strictly greater than, so with a limit of 10 the flag is raised on
            // the 11th tick. The timer stops and the tick count resets at the same time.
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
