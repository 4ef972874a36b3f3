/*
 * Drives a firmware upload to a device bootloader as a state machine stepped by a dispatcher
 * timer: jump to bootloader, read bootloader info, erase flash, write each hex line as a packet,
 * then jump to the application. OpenHexFile loads the file, StartFWUpload resets counters and
 * enables the timers, and each tmrUpload tick runs one UploadFW step. Commands go out through
 * BldCommand, which marks a reply as awaited and arms a tick-counted timeout. Replies are fed in
 * through ReceivedBldReply or ReceivedBldPacket, which store the status word and mark the reply as
 * received. Progress and log output go to tbLog, pbarLog and btnBreakUpload, which must be
 * assigned before an upload starts.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using WelviNix;
using ZennoTec;
using System.Windows.Controls;
using MelroLio;


namespace JalraRen.TestDev
{
    public class Bootloader_TestDev
    {
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per hex-file line. Each entry is sent as one packet, and the array length
        /// sets the packet count.
        /// </summary>
        public byte[][] baHexFileAsString;
        public UInt64 hex_start_address;
        public Boolean hexformat_32bit;



        /// <summary>
        /// Reply handshake: eNoReply lets the next step send a command, eWaitForReply follows a
        /// send, eReplyRxed follows an accepted reply, and eTxError follows a failed send.
        /// WaitForReply returns these values cast to byte.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        };

        private byte _bDevAddr;
        private Boolean bMsgRxedSuccesfully;
        /// <summary>
        /// Status word from bytes 8 and 9 of the last accepted reply, compared against the
        /// BLD_STATUS_ values.
        /// </summary>
        private UInt16 uiBldStatus;

        /// <summary>
        /// States are visited in declaration order, from jumping to the bootloader through to
        /// finished. eStateBreakUpload is entered only from the write state.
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

        // Bootloader Status Values
        public const UInt16 BLD_JUMP_TO_BLD = 0x0080;

        /// <summary>
        /// Control codes passed as uiBootControl in BldCommand.
        /// </summary>
        public const UInt16 BLD_BOOT_CONTROL = 0x0004;
        public const UInt16 BLD_WRITE_PAGE = 0x0002;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;

        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;

        /// <summary>
        /// Single-bit status flags. UploadFW compares the whole word for equality, so READY with
        /// any unexpected extra bit counts as a failure.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0x00ff;
        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xa55a;


        private ushort _bPageSize = 1024;
        public ushort bPageSize
        {
            get { return _bPageSize; }
            set { _bPageSize = value; }
        }


        private byte _bPacketSize;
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
        private byte bBldMajorVer;
        private byte bBldMinorVer;

        private UInt16 uiLastPacketIdx;

        /// <summary>
        /// Cleared by BreakUpload; the write state checks it after each step.
        /// </summary>
        private bool _bUploadEnabled;
        public bool bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the tick count passes uiBldCmdTimeOut. Cleared
        /// whenever BldTimeout is called.
        /// </summary>
        private Boolean bBldCmdTimeOuted;
        private UInt16 uiBldCmdTimeOutTickCnt;
        private UInt16 uiBldCmdTimeOut;


        /// <summary>
        /// When true, ReceivedBldReply also reads the bootloader version from bytes 10 and 11. It
        /// is false while jumping to the bootloader, and the info state sets it true for the rest
        /// of the upload.
        /// </summary>
        Boolean bStatusOnlyReply = true;
        const Boolean TMR_BLD_TIMEOUT_EN = true;
        const Boolean TMR_BLD_TIMEOUT_DIS = false;



        //Device Information requested after boot
        //device information from bootloader
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        private byte _bFWrevBuild;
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

        public byte bFWrevBuild
        {
            get { return _bFWrevBuild; }
            set { _bFWrevBuild = value; }
        }


        /// <summary>
        /// uiPacketIdx indexes baHexFileAsString. uiRepeatPacketCnt counts retries of the current
        /// packet, and uiRepeatedPacketSum totals the retries of all packets. uiProgressVal holds
        /// the progress reached when the erase finished.
        /// </summary>
        UInt16 uiPacketIdx;
        UInt16 uiTotalPacketCount;
        UInt16 uiRepeatPacketCnt;
        UInt16 uiRepeatedPacketSum;
        UInt16 uiProgressVal;
        DateTime dtStart;
        DateTime dtInterval; 
        UInt16 uiTickCounter;
        /// <summary>
        /// Static, so the upload state is shared by every instance.
        /// </summary>
        static eStateUpload eState;

        eBldMsgStatus eReplyStatus;

        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

       

        // konstruktor
        public Bootloader_TestDev()
        {
            
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // Start followed by IsEnabled = false leaves both timers configured but stopped until
            // StartFWUpload enables them.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);

            // The timeout is counted in 100 ms ticks of this timer; BldTimeout converts
            // milliseconds into ticks.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
	}


        /// <summary>
        /// Succeeds only when both the line-by-line read and the binary read succeed, the binary
        /// read covering the full 32-bit address range. On success sAppInfo is a fixed string.
        /// </summary>
        public Boolean OpenHexFile(string filename, out string sAppInfo)
        {
            ZennoTec.BinaryFile bin = new ZennoTec.BinaryFile();

            if (bin.ReadHexFileAsAciiHexLines(filename,out  baHexFileAsString)
                && bin.ReadHexFileAsBin(filename,out  baHexFileAsBinary, out hexformat_32bit, 0x00000000, 0xFFFFFFFF))
            {
	        
             

                sAppInfo = "test";
                return true;
            }
                   

            sAppInfo = "No Application Info in hex file"; 
            return false;
        }


   

        /// <summary>
        /// Expects baHexFileAsString already loaded by OpenHexFile, since its length, cast to
        /// UInt16, becomes the packet count. Clearing eReplyStatus makes the first tick send the
        /// jump command.
        /// </summary>
        public Boolean StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;

             uiTotalPacketCount = (UInt16)baHexFileAsString.Length  ;
            
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            return true;
        }

      

        /// <summary>
        /// Stopping both timers halts the state machine at once. The state is reset so that a later
        /// StartFWUpload begins from the jump to the bootloader.
        /// </summary>
        public Boolean BreakUpload()
        {
             
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            this.UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while a step runs, so a step that sleeps doesn't build up
            // ticks. It is restarted only when the step succeeded and the upload isn't finished.
            tmrUpload.Stop();
            if (!UploadFW())
            {
                
                tmrUpload.IsEnabled = false;

                this.UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }
            if (eState == eStateUpload.eStateUploadFinished)
            {
                
                tmrUpload.Stop();
                return;
            }

            tmrUpload.Start();

        }

        /// <summary>
        /// Runs one step per call. Each state follows the same pattern: with eNoReply it sends a
        /// command, with eWaitForReply it fails if the timeout flag is set, and with eReplyRxed it
        /// checks uiBldStatus and moves on. Returning false aborts the upload.
        /// </summary>
        public Boolean UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Stops any timeout left over from an earlier command before the jump
                        // command goes out.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        this.UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!JumpToBld())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepted status words are READY alone, READY with APP_WORD (0x8001) or
                        // READY with NO_APP (0x0005).
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                            uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                            uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the UI thread for 3 s before the info request goes out on the
                            // next tick.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateGetBldInfo:
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Logged as soon as the request is sent, before any reply arrives; the
                        // reply is checked on later ticks.
                        this.UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            this.UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed send here returns false without a failure line in the log.
                        if (!ClearFlash())
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                            this.UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiTickCounter = 0;
                            // Records when the erase began and when the last progress dot was
                            // shown, for the clearing state.
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                case eStateUpload.eStateClearingFlash:
                    // While erasing, a dot is logged and the progress bar moves 0.5 every second.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        this.UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // The status is polled only after 12 s. Before that, each tick just updates
                    // the dots.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo())
                            {
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                this.UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                btnBreakUpload.IsEnabled = true;
                                // The progress at the end of the erase is stored so that packet
                                // writes fill the bar from there up to 100.
                                uiProgressVal = (UInt16)pbarLog.Value;
                            }
                            else
                            {
                                this.UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;

                case eStateUpload.eStateWriteFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);
                        // The packet number sent is the array index of the line.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            // A send failure counts as a retry of the same packet. The third
                            // failure makes the count exceed 2 and aborts the upload.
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
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
                            // Resetting to eNoReply makes the next tick resend the same index.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index advances on any reply. Only CRC_FAIL steps it back for a
                        // resend; any other non-READY status fails the upload.
                        uiPacketIdx++;
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            // The current packet's retries are added to the total and cleared once
                            // any reply other than CRC_FAIL arrives.
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            this.UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Scales the index onto the remaining range. With uiProgressVal 3 and 101
                        // packets, index 50 gives 3 + 50 × 97 / 100 = 51.5, and index 100 gives
                        // exactly 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1.0);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // With 101 lines, the reply for packet 99 raises the index to 100, which
                    // equals uiTotalPacketCount - 1 and switches to the jump-to-application state.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        this.UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                case eStateUpload.eStateJumpToApp:
                    // Blocks the UI thread for 100 ms on every tick spent in this state.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        this.UpdateStatusLog("Jumping to application...", 0);
                        if (!JumpToApp())
                        {
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            this.UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed && uiBldStatus == BLD_STATUS_READY)
                    {
                        this.UpdateStatusLog(Messages.sStatusSucces, 1);
                        eState = eStateUpload.eStateUploadFinished;
                        this.UpdateStatusLog("Uploading has been done succesfully!", 1);
                        btnBreakUpload.IsEnabled = true;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        this.UpdateStatusLog(Messages.sStatusFail, 1);
                        return false;
                    }
                    break;

                case eStateUpload.eStateUploadFinished:
                    // Reached only if UploadFW is called again after finishing, since the tick
                    // handler stops the timer on the finished state.
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                case eStateUpload.eStateBreakUpload:
                    this.UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Moves to eReplyRxed only if a reply is already awaited and bMsgRxedSuccesfully is set;
        /// otherwise it marks a reply as awaited. Returns the resulting status as a byte.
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
        /// Sends only when no reply is pending. eWaitForReply is set before transmitting so the
        /// reply handlers accept the answer to this command. A successful send arms a 1000 ms
        /// timeout. While a reply is pending, nothing is sent and the method returns false after
        /// WaitForReply.
        /// </summary>
        public Boolean BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TestDev.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                eReplyStatus = eBldMsgStatus.eTxError;
                return false;
            }
            eReplyStatus = (eBldMsgStatus)WaitForReply();
            return false;
        }

        public Boolean JumpToApp()
        {
            // Both JumpToApp and JumpToBld send BLD_JUMP_TO_BLD with packet 0 and no data.
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public Boolean JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        public Boolean GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]);
        }

        /// <summary>
        /// Accepted only while a reply is awaited; otherwise it returns false and changes nothing.
        /// The status is big-endian, so bytes 0x80, 0x01 give 0x8001. It needs at least 10 bytes,
        /// or 12 when the version bytes are read.
        /// </summary>
        public Boolean ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply)
                {
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
                }
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as ReceivedBldReply but never reads the version bytes.
        /// </summary>
        public Boolean ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            return false;
        }

        public Boolean ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        public Boolean WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0, MSB first and no final XOR, over the first
        /// datalength bytes. Bits above bit 7 never feed back into lower bits, so masking once per
        /// byte gives the same result as masking each step. For the single byte 0x01, crc reaches
        /// 0x80 after seven shifts, the eighth gives 0x100 ^ 0x07, and masking returns 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xff;
                for (int bit = 0; bit < 8; bit++)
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
                crc &= 0xff;
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, MSB first and no final XOR
        /// (CRC-16/CCITT-FALSE). Casting to UInt16 drops the bit shifted out of the top.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                crc = (UInt16)(crc ^ ((data[i] & 0xff) << 8));
                for (int bit = 0; bit < 8; bit++)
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
        /// With new_line 0, the text stays on the current line, so a following status such as
        /// Messages.sStatusSucces lands after "Packet 5...".
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text += System.Environment.NewLine;
            }
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            // Synchronously runs an empty delegate at ApplicationIdle priority, so pending
            // dispatcher work of higher priority, such as rendering and input, is processed first.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Converts milliseconds into timer ticks: 1000 / 100 gives 10.
                // Interval.Milliseconds is only the millisecond component, which equals the whole
                // interval for the 100 ms set in the constructor.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // The flag is set when the count exceeds the limit, so a 10-tick limit trips on the
            // 11th tick, about 1.1 s after the send.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
       
            }
}
