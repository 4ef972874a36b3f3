/*
 * Uploads a firmware image to a device bootloader over a serial link as a state machine paced by a
 * 1 ms WPF timer. OpenHexFile loads the image and reads its revision bytes, and StartFWUpload
 * resets the counters and enables the timers; each tick then runs one step of UploadFW. Each step
 * sends one command through BldCommand, which sets eReplyStatus to eWaitForReply and arms a 100
 * ms-tick timeout. ReceivedBldReply or ReceivedBldPacket, called with an incoming frame, moves
 * eReplyStatus to eReplyRxed, and the next tick checks the status word. Output goes to tbLog,
 * pbarLog and btnBreakUpload, which must be assigned before uploading.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.LORBEBEX_01
{
    public class Bootloader_LORBEBEX_01_PowerModule1 
    {

        /// <summary>
        /// Handshake state of the command in flight; WaitForReply returns it cast to byte.
        /// </summary>
        public enum eBldMsgStatus 
        { 
            eNoReply=0,
            eWaitForReply=1, 
            eReplyRxed=2, 
            eTxError=3 
        }

        /// <summary>
        /// Upload steps, which UploadFW walks through from top to bottom; eStateBreakUpload is
        /// entered only when bUploadEnabled goes false during writing.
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
        /// Filled by BinaryFile.ReadBinaryFile in OpenHexFile, which then reads its revision block
        /// from it.
        /// </summary>
        public byte[] baHexFileAsBinary ;//array to store all bytes between keywords
       

        /// <summary>
        /// One byte array per packet. StartFWUpload takes its Length as the packet count, and the
        /// write step sends the element at uiPacketIdx, so it must be filled before StartFWUpload.
        /// </summary>
        public byte[][]    baHexFileAsString;

        public ulong hex_start_address = 0;

        /// <summary>
        /// Set by ReadBinaryFile and passed back to GetBytes so the block is read in the same
        /// format.
        /// </summary>
        public bool hexformat_32bit = false;

        /// <summary>
        /// Static, so every instance of this class reads and writes the same upload state.
        /// </summary>
        private static eStateUpload eState;

        private byte _bDevAddr=0x00;

        /// <summary>
        /// WaitForReply moves eWaitForReply to eReplyRxed only while this is true.
        /// </summary>
        private bool bMsgRxedSuccesfully=false;

        /// <summary>
        /// Status word from bytes 8 and 9 of the last reply, high byte first, compared with the
        /// BLD_STATUS_* values.
        /// </summary>
        private ushort uiBldStatus=0x00;

        private byte _bPacketSize=0x00;

        private ushort _bPageSize = 0x400;

        private byte bBldMajorVer = 0x00;

        private byte bBldMinorVer = 0x00;

        private ushort uiLastPacketIdx=0x00;
        
        /// <summary>
        /// Chooses how ReceivedBldReply reads bytes 10 and 11: as the bootloader version when true,
        /// otherwise as a packet number. The jump step clears it and the info step sets it.
        /// </summary>
        private bool bStatusOnlyReply = true;

        private bool _bUploadEnabled = false;

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut, and cleared by
        /// BldTimeout.
        /// </summary>
        private bool bBldCmdTimeOuted = false;

        /// <summary>
        /// Counts 100 ms timeout ticks since BldTimeout armed the timer.
        /// </summary>
        private ushort uiBldCmdTimeOutTickCnt = 0x00;

        /// <summary>
        /// Tick limit worked out by BldTimeout, e.g. 1000 ms / 100 ms = 10.
        /// </summary>
        private ushort uiBldCmdTimeOut = 0x00;

        private byte _bFWrevMinor = 0x00;

        private byte _bFWrevMajor = 0x00;

        private byte _bFWrevBuild = 0x00;

        public DispatcherTimer tmrUpload;

        public DispatcherTimer tmrBldCmdTimeOut;

        public TextBox tbLog;

	    public ProgressBar pbarLog;

        public Button btnBreakUpload;

        /// <summary>
        /// Packet sent next; it is also passed as the packet number in the write command.
        /// </summary>
        private ushort uiPacketIdx = 0;

        private ushort uiTotalPacketCount = 0;

        /// <summary>
        /// Failures of the current packet. Any reply other than a CRC failure adds it to
        /// uiRepeatedPacketSum, which is logged at the end.
        /// </summary>
        private ushort uiRepeatPacketCnt =0;

        private ushort uiRepeatedPacketSum = 0;

        /// <summary>
        /// Progress bar value when writing starts, used as the base for the write progress.
        /// </summary>
        private ushort uiProgressVal = 0;

        /// <summary>
        /// Both timers get their handler and interval, are started and then disabled. Setting
        /// IsEnabled to false stops a DispatcherTimer, so neither ticks until StartFWUpload enables
        /// them. The upload timer runs at 1 ms and the timeout timer at 100 ms.
        /// </summary>
        public Bootloader_LORBEBEX_01_PowerModule1()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;

           
        }
        
        /// <summary>
        /// Command codes passed as uiBootControl to BldCommand.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD =0x80;
        public const ushort BLD_BOOT_CONTROL =0x04;
        public const ushort BLD_WRITE_PAGE =0x02;
        public const ushort BLD_CLEAR_FLASH =0x01;
        public const ushort BLD_READ_BOOT_STATUS =0x00;
        public     byte bDevAddr
        {
            get
            {
                return _bDevAddr;
            }
            set
            {
                _bDevAddr = value;
            }
        }

        public byte bPacketSize
        {
            get
            {
                return _bPacketSize;
            }
            set
            {
                _bPacketSize =value;
            }
        }

        public ushort bPageSize
        {
            get
            {
                return _bPageSize;
            }
            set
            {
                _bPageSize = value;
            }
        }
        /// <summary>
        /// Status bits compared with uiBldStatus. The jump step accepts READY alone or together
        /// with APP_WORD or NO_APP, while the later steps need exactly READY.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x01;

        public const ushort BLD_STATUS_CRC_FAIL = 0x02;

        public const ushort BLD_STATUS_NO_APP  = 0x04;

        public const ushort BLD_STATUS_ERASE_FAIL = 0x08;

        public const ushort BLD_STATUS_WRITE_FAIL = 0x10;

        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;

        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF;

        public const ushort BLD_JMP_TO_BLD_KEY =    0x3355;

        public const ushort BLD_CLEAR_FLASH_KEY =   0xA55A;
        
        /// <summary>
        /// Readable values for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;

        private const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Time the clearing wait began, checked against the 12 s limit.
        /// </summary>
        private DateTime dtStart;

        /// <summary>
        /// Time the last progress dot was printed during the clearing wait.
        /// </summary>
        private DateTime dtInterval;

        private ushort uiTickCounter;
        public bool bUploadEnabled
        {
            get
            {
                return _bUploadEnabled;
            }
            set
            {
                _bUploadEnabled = value;
            }
        }

        public byte bFWrevMinor
        {
            get
            {
                return _bFWrevMinor;
            }
            set
            {
                _bFWrevMinor = value;
            }
        }

        public byte bFWrevMajor
        {
            get
            {
                return _bFWrevMajor;
            }
            set
            {
                _bFWrevMajor = value;
            }
        }

        public byte bFWrevBuild
        {
            get
            {
                return _bFWrevBuild;
            }
            set
            {
                _bFWrevBuild = value;
            }
        }
        /// <summary>
        /// Each state in UploadFW branches on this, the handshake state of the command in flight.
        /// </summary>
        private eBldMsgStatus eReplyStatus;
    
        /// <summary>
        /// Returns false with a fixed message when the file cannot be read. Otherwise it takes a
        /// 16-byte block at a fixed offset through GetBytes and stores bytes 5, 7 and 9 as the
        /// major, minor and build revision.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] r;
            BinaryFile file = new BinaryFile();
            if (file.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                r = file.GetBytes(baHexFileAsBinary, 0x3F5FEC, 16, hexformat_32bit);

                bFWrevMajor = r[5];
                bFWrevMinor = r[7];
                bFWrevBuild = r[9];
                // The last date part joins bytes 14 and 15 high byte first, e.g. 0x01 and 0x02
                // give 258.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor + "." + bFWrevMinor + "." + bFWrevBuild + System.Environment.NewLine + "    Firmware Date      : " + r[17] + "." + r[16] + "." + ((r[14] << 8) + r[15]) + System.Environment.NewLine + System.Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        /// <summary>
        /// Setting eReplyStatus to eNoReply with state eStateJumpToBld makes the first tick send
        /// the jump command. Enabling the timeout timer here is harmless because that first tick
        /// disables it again before sending. It returns true in every case, and baHexFileAsString
        /// must not be null because its Length is read.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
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
        /// Stops both timers directly, so the upload stops without a further UploadFW call.
        /// eReplyStatus is left as it is; StartFWUpload resets it.
        /// </summary>
        public bool BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState =eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        /// <summary>
        /// Stopping the timer first makes sure UploadFW runs only once at a time, even when a step
        /// sleeps on the UI thread. The timer is restarted only when the step succeeded and the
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
        /// Runs one step per call and returns false to end the upload. Each command state has the
        /// same shape: on eNoReply it sends the command, on eWaitForReply it fails if the timeout
        /// flag is set, and on eReplyRxed it checks uiBldStatus and moves on. eTxError has no
        /// branch, so that state only passes through.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value=0;
                        btnBreakUpload.IsEnabled=false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any earlier timeout before sending; BldCommand then arms a fresh
                        // 1000 ms one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The reply to the jump is not parsed as version bytes.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepted statuses are 0x8001, 0x0005 and 0x0001; any other value fails
                        // the upload.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread for 3 seconds, so the window and both
                            // timers are frozen until the info step runs.
                            System.Threading.Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateGetBldInfo:
                    // Set on every tick of this state, so the info reply is read as the bootloader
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
                        // Success is logged as soon as the request is sent, before any reply
                        // arrives.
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
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer + "." + bBldMinorVer, 1);
                            UpdateStatusLog("   Packet Size : "+bPacketSize.ToString()+" bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value = pbarLog.Value+0.5;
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
                        // A failed send returns without logging Fail here; the tick handler logs
                        // the general failure message.
                        if (!ClearFlash())
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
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
                            // Starts the clearing wait; both times begin now, so the first dot
                            // appears about a second later.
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
                    // Prints a dot and adds 0.5 to the progress each second, so about 11 dots and
                    // 5.5 are added before the 12 s poll.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds((1000)))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // No command is sent until 12 s have passed. After that the status is polled
                    // with GetBldStatusAndInfo, using the same handshake as the other steps.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds((12000)) )
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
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
                                btnBreakUpload.IsEnabled=true;
                                // The progress value is cut to a whole number, e.g. 6.5 becomes 6,
                                // and is used as the base for the write progress.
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
                    byte[] baWriteData = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // The packet number sent is the array index itself.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt ++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // The counter is tested after incrementing, so the third failure of
                            // one packet aborts the upload. It is reset to zero, and added to the
                            // total, once a reply other than a CRC failure arrives.
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            // A timeout counts as a failed try. The third one aborts; otherwise
                            // eNoReply makes the next tick send the same packet again.
                            uiRepeatPacketCnt ++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced before the status is checked. A CRC failure steps
                        // it back so the same packet is sent again, while any other non-ready
                        // status aborts the upload.
                        uiPacketIdx ++;
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0x00;
                        }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                                uiPacketIdx --;
                                uiRepeatPacketCnt ++;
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
                        // Scales the write progress from uiProgressVal to 100, e.g. base 6, 101
                        // packets and index 50 give 6 + 50 * 94 / 100 = 53.
                        pbarLog.Value = uiProgressVal +((double)uiPacketIdx *(100- uiProgressVal) / ((double)uiTotalPacketCount-1));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // Checked on every write tick, so clearing bUploadEnabled sends the state to
                    // eStateBreakUpload, which logs and returns false on the next tick.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Writing ends once the index reaches the count minus one, e.g. with 101
                    // arrays, packets 0 to 99 are sent.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;
                case eStateUpload.eStateJumpToApp:
                    // Sleeps 100 ms on the UI thread on every tick in this state.
                    System.Threading.Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (!JumpToApp())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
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
                            // The break button was disabled when the jump step started and is
                            // enabled again here.
                            btnBreakUpload.IsEnabled = true;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateUpload.eStateUploadFinished:
                    // If UploadFW is called again after finishing, the state goes back to the
                    // first step.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    // Returning false makes the tick handler stop the timer and log the failure
                    // message.
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Moves eWaitForReply to eReplyRxed only when bMsgRxedSuccesfully is set. Otherwise it
        /// sets eWaitForReply, which also turns eNoReply or eTxError into a wait.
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
        /// When no reply is pending, it sends the frame to bDevAddr and arms a 1000 ms timeout,
        /// which with 100 ms ticks trips on the 11th tick, about 1.1 s. When a reply is pending,
        /// nothing is sent: it calls WaitForReply and returns false.
        /// </summary>
        public bool BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_LORBEBEX_01.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // A failed send leaves the state at eTxError. UploadFW has no branch for that
                    // value, so the caller acts on the false return, ending the upload or resending.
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
        /// Like the other wrappers, it sends packet number zero and an empty payload.
        /// </summary>
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0x0000, new byte[0]);
        }

        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0x0000, new byte[0]);
        }


        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0x0000, new byte[0]);
        }

        /// <summary>
        /// Acts only while a reply is pending and returns false otherwise, dropping the frame. The
        /// frame needs at least 12 bytes. Status bytes 0x00 and 0x01 at positions 8 and 9 give 1,
        /// which is BLD_STATUS_READY.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply == false)
                {
                    if (uiLastPacketIdx == ((baRxData[10] << 8) + baRxData[11]))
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
                    // Stored for the info step, which logs them as major.minor.
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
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
        /// Reads the status the same way as ReceivedBldReply. The packet-number comparison masks
        /// the top bit of byte 10, and the reply is marked received whichever way the comparison
        /// goes.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (uiLastPacketIdx == (((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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

        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0x0000, new byte[0]);
        }

        /// <summary>
        /// uiPacketNumber goes into the frame as the packet number, and baPacketData as the
        /// payload.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise CRC-8 with polynomial 0x07, start value 0, most significant bit first and no
        /// final XOR. It returns 0 when datalength is 0, and datalength must not exceed
        /// data.Length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {

            int crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;
                for (int ii = 0; ii < 8; ii++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                // The int is masked after each byte because the left shifts carry bits above bit
                // 7.
                crc &= 0xFF;
            }

            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first and no
        /// final XOR. It returns 0xFFFF when datalength is 0. The compound shift on the ushort
        /// casts back implicitly, which drops bit 16.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {

            ushort crc = (ushort)0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc = (ushort)((crc ^ ((data[i] & 0xFF) << 8)));
                for (int ii = 0; ii < 8; ii++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }

            return crc;
        }


        /// <summary>
        /// A new_line of 1 adds a line break and any other value does not, so a step can print its
        /// label and then its result on the same line. tbLog must be set and used from its
        /// dispatcher thread.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>
        /// Synchronously invokes an empty delegate at ApplicationIdle priority, so it returns only
        /// after the dispatcher has processed the higher-priority work already queued, such as
        /// rendering.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.ApplicationIdle,
                new System.Threading.ThreadStart(delegate { }));
        }


        /// <summary>
        /// The limit in ticks is the timeout divided by the timer interval's Milliseconds
        /// component, e.g. 1000 / 100 = 10. A timeout of 0 gives a limit of 0, so the flag is set
        /// on the first tick.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / (Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0x00;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>
        /// The flag is set when the count passes the limit, so a limit of 10 trips on the 11th
        /// tick. The timer then stops, and the count is reset.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0x00;
                bBldCmdTimeOuted = true;
            }
        }

        /// <summary>
        /// Ignores sFwRev and marks a reply as received whatever the current handshake state is.
        /// </summary>
        public bool ReceivedFwRevisions(string sFwRev)
        {
            eReplyStatus = eBldMsgStatus.eReplyRxed;
            return true;
        }
    }
}
